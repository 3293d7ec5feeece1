/*
 * Sends one HTML email over an SSL SMTP connection, using the sender address as the login name,
 * and reports success as a bool.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using System.Text;

public class SendEmail
{
    private static System.Net.Mail.MailMessage mailMessage;
    private static System.Net.Mail.SmtpClient smtpClient = null;


    /// <summary>
    /// Builds a new client and message on each call into the static fields; any exception from Send
    /// yields false, and the finally block disposes both either way.
    /// </summary>
    public static bool SendMail(string from, string pwd, string to, string title, string body)
    {
        //设置SMTP服务器
        smtpClient = new System.Net.Mail.SmtpClient("smtp.qq.com");
        //加密连接
        smtpClient.EnableSsl = true;
        //不使用默认凭据
        smtpClient.UseDefaultCredentials = false;
        //新建一个QQ邮箱验证对象
        System.Net.NetworkCredential myCredentials = new System.Net.NetworkCredential(from, pwd);
        //设置发送凭据
        smtpClient.Credentials = myCredentials;
        //用SMTP服务器发送电邮
        smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

        mailMessage = new System.Net.Mail.MailMessage(from, to);
        // 设置邮件的主题    
        mailMessage.Subject = title;
        // 设置邮件的正文
        mailMessage.Body = body;
        // 设置邮件正文是否是HTML格式
        mailMessage.IsBodyHtml = true;
        // UTF-8 body encoding keeps non-ASCII text intact.
        mailMessage.BodyEncoding = Encoding.UTF8;
        try
        {
            smtpClient.Send(mailMessage);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            mailMessage.Dispose();
            smtpClient.Dispose();
        }
    }
}

// Stands in for the scanner service (api.scanner-service.example and its upload host) the program calls:
// a small HTTP server on 127.0.0.1 reached as an HTTP proxy; OCR by Debian's tesseract.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;

class Server
{
    static string version, updateContent, wxFolder;
    static int mathpixCount;
    static readonly Random random = new Random();
    static readonly ConcurrentDictionary<string, string> codes = new ConcurrentDictionary<string, string>();
    static readonly ConcurrentDictionary<string, byte[]> uploads = new ConcurrentDictionary<string, byte[]>();
    const string Md5Placeholder = "-"; // upload_info 给的 Content-MD5；客户端照抄回来时不校验

    static void Main(string[] args)
    {
        string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
        JsonData s = JsonMapper.ToObject(File.ReadAllText(file));
        Func<string, string, string> setting = (key, value) => s.ContainsKey(key) ? s[key].ToString() : value;
        int port = int.Parse(setting("port", "8765"));
        version = setting("version", "1.1.2");
        updateContent = setting("updateContent", "");
        wxFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), setting("wxFolder", "wx"));
        mathpixCount = int.Parse(setting("mathpixCount", "10"));

        Console.OutputEncoding = new UTF8Encoding(false);
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)).Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                // 请求头：逐字节读到空行
                StringBuilder head = new StringBuilder();
                for (int b; !head.ToString().EndsWith("\r\n\r\n"); head.Append((char)b))
                    if ((b = stream.ReadByte()) < 0) return;
                string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Console.WriteLine(lines[0]);
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in lines.Skip(1).Where(l => l.Contains(':')))
                    headers[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
                if (Header(headers, "Expect").ToLower() == "100-continue")
                    Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                byte[] body = new byte[int.Parse(Header(headers, "Content-Length", "0"))];
                for (int read = 0, n; read < body.Length; read += n)
                    if ((n = stream.Read(body, read, body.Length - read)) <= 0) return;

                string[] request = lines[0].Split(' ');
                Uri uri = new Uri(new Uri("http://" + Header(headers, "Host", "api.scanner-service.example") + "/"), request[1]);
                int status = 200;
                byte[] reply = Handle(request[0], uri, headers, body, ref status);
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Error") + "\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n"));
                Write(stream, reply);
            }
            catch (Exception e)
            {
                Console.WriteLine("error " + e.Message);
            }
        }
    }

    static void Write(Stream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);

    static string Header(Dictionary<string, string> d, string key, string value = "") => d.TryGetValue(key, out string v) ? v : value;

    static byte[] Json(object o) => Encoding.UTF8.GetBytes(JsonMapper.ToJson(o));

    static byte[] Log(string line, object o)
    {
        Console.WriteLine(line);
        return Json(o);
    }

    static byte[] Handle(string method, Uri uri, Dictionary<string, string> headers, byte[] body, ref int status)
    {
        string path = Uri.UnescapeDataString(uri.AbsolutePath);
        string api = path.StartsWith("/v1/app/") ? path.Substring(8).TrimEnd('/') : null;
        string origin = uri.Scheme + "://" + uri.Authority;
        // 表单与识别请求的 a=b&c=d：按 & 再按第一个 = 切开，值不做 URL 解码
        Dictionary<string, string> form = new Dictionary<string, string>();
        foreach (string pair in Encoding.UTF8.GetString(body).Split('&').Where(p => p.IndexOf('=') > 0))
            form[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
        string phone = Header(form, "phone"), img = Header(form, "img");
        byte[] stored = Stored(path);

        if (method == "PUT" && path.StartsWith("/upload/"))
        {
            string md5 = Header(headers, "Content-MD5", Md5Placeholder);
            if (md5 != Md5Placeholder && md5 != Convert.ToBase64String(MD5.Create().ComputeHash(body)))
            {
                Console.WriteLine("put " + path + " refused: Content-MD5 does not match");
                status = 400;
                return Json(new { stat = 0, msg = "Content-MD5 mismatch" });
            }
            uploads[path] = body;
            return Log("put " + path + " " + body.Length + " bytes", new { stat = 1 });
        }
        if (method == "GET" && stored != null)
        {
            Console.WriteLine("get " + path + " " + stored.Length + " bytes");
            return stored;
        }
        if (method == "GET" && path == "/download/HMScanner32_bit" + version + ".zip")
        {
            Console.WriteLine("download " + path);
            return UpdateZip();
        }
        switch (api)
        {
            case "ucenter/user/send_msg":
                string code = random.Next(1000, 10000).ToString();
                codes[phone] = code;
                return Log("send_msg " + phone + " code " + code, new { code = 0, msg = "ok" });
            case "ucenter/user/login":
                if (!codes.TryGetValue(phone, out code) || code != Header(form, "code"))
                {
                    return Log("login " + phone + " refused: wrong code", new { code = 1, msg = "验证码错误" });
                }
                string token = Guid.NewGuid().ToString("N");
                return Log("login " + phone + " token " + token, new { code = 0, data = new Dictionary<string, string> { { "x-token", token } } });
            case "ucenter/user/add_use_count":
                // 账号一年期限的检查保持有效：始终拒绝
                return Log("add_use_count refused: the account term has run out", new { code = 1, msg = "账号使用期限已到期" });
            case "appcenter/version/latest":
                string zip = origin + "/download/HMScanner32_bit" + version + ".zip";
                return Log("version " + version + " url " + zip, new { code = 0, data = new { Version = version, UpdateContent = updateContent, Url32 = zip } });
            case "appcenter/user/action_log/add":
            case "appcenter/user/feedback":
                return Log(api.Split('/')[2] + " " + Encoding.UTF8.GetString(body), new { code = 0, msg = "ok" });
            case "appcenter/user/time/timestamp_ms":
                long ms = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                return Log("timestamp_ms " + ms, new { code = 0, data = ms });
            case "appcenter/user/upload/upload_info":
                string name = Uri.UnescapeDataString(Regex.Match(uri.Query, "file_name=([^&]*)").Groups[1].Value);
                string url = "http://oss.scanner-service.example/upload/" + Uri.EscapeDataString(name);
                Console.WriteLine("upload_info " + name + " -> " + url);
                var header = new Dictionary<string, string> { { "Authorization", "OSS stand-in" }, { "Content-MD5", Md5Placeholder },
                    { "Content-Type", "image/png" }, { "x-oss-callback", "e30=" }, { "x-oss-date", DateTime.UtcNow.ToString("r") } };
                return Json(new { stat = 1, data = new[] { new { type = "OSS", host = url, vpc_host = url, method = "PUT", request_header = header } } });
            case "appcenter/user/upload/upload_list":
                string[] files = Directory.Exists(wxFolder) ? Directory.GetFiles(wxFolder).Where(f => Regex.IsMatch(f, @"\.(png|jpe?g)$", RegexOptions.IgnoreCase)).OrderBy(f => f).ToArray() : new string[0];
                return Log("upload_list " + files.Length + " images from " + wxFolder, new { code = 0, data = new { list = files.Select(f => new { url = origin + "/wx/" + Uri.EscapeDataString(Path.GetFileName(f)) }).ToArray() } });
            case "aiscanner/img/ocr/universe":
            case "aiscanner/img/ocr/mathpix":
                byte[] image = Stored(img);
                bool mathpix = api.EndsWith("mathpix");
                lock (codes)
                {
                    if (image == null || mathpix && mathpixCount <= 0)
                        return Log(api.Split('/')[3] + " " + img + " refused: " + (image == null ? "unknown image" : "count used up"), new { code = 1, msg = image == null ? "图片不存在" : "本月次数已用完" });
                    if (mathpix) mathpixCount--;
                }
                List<string> lines = new List<string>();
                List<object> pictures = new List<object>();
                Ocr(image, lines, pictures);
                Console.WriteLine(api.Split('/')[3] + " " + img + (mathpix ? ": " + lines.Count + " lines, left " + mathpixCount : " model_type " + Header(form, "model_type") + ": " + lines.Count + " lines, " + pictures.Count + " pictures"));
                if (mathpix)
                    return Json(new { code = 0, data = new { latex_list = lines }, left_count = mathpixCount });
                if (Header(form, "model_type") == "3")
                    return Json(new { code = 0, data = new { content = new[] { string.Join(" ", lines) } } });
                return Json(new { code = 0, data = new { content = lines, pictures } });
            case "aiscanner/img/ocr/mathpix_count":
                return Log("mathpix_count " + mathpixCount, new { code = 0, data = mathpixCount });
        }
        Console.WriteLine("404 " + path);
        status = 404;
        return Encoding.UTF8.GetBytes("not found");
    }

    // 上传的图片（/upload/…）或微信文件夹里的图片（/wx/…）；也可给完整 URL
    static byte[] Stored(string path)
    {
        if (path.Contains("://")) path = Uri.UnescapeDataString(new Uri(path).AbsolutePath);
        if (uploads.TryGetValue(path, out byte[] bytes)) return bytes;
        string file = Path.Combine(wxFolder, Path.GetFileName(path));
        return path.StartsWith("/wx/") && File.Exists(file) ? File.ReadAllBytes(file) : null;
    }

    static byte[] UpdateZip()
    {
        MemoryStream ms = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            zip.CreateEntry("HMScanner32_bit" + version + "/");
            using (Stream entry = zip.CreateEntry("HMScanner32_bit" + version + "/HMScanner" + version + ".exe").Open())
                Write(entry, Encoding.ASCII.GetBytes("placeholder for HMScanner" + version + ".exe\n"));
        }
        return ms.ToArray();
    }

    // tesseract 的 hOCR：文字行从上到下；图片块（ocr_photo）记它上方的行数
    static void Ocr(byte[] image, List<string> lines, List<object> pictures)
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, image);
        ProcessStartInfo info = new ProcessStartInfo("tesseract", "\"" + file + "\" stdout -l chi_sim+eng hocr")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
        string hocr;
        using (Process p = Process.Start(info))
        {
            p.BeginErrorReadLine();
            hocr = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
        }
        File.Delete(file);

        var found = new List<KeyValuePair<int, StringBuilder>>();
        var boxes = new List<int[]>();
        foreach (Match m in Regex.Matches(hocr, "class='(ocr_line|ocr_header|ocr_caption|ocr_textfloat|ocr_photo|ocrx_word)'[^>]*?title=[\"']bbox (\\d+) (\\d+) (\\d+) (\\d+)[^>]*>([^<]*)"))
        {
            int[] b = Enumerable.Range(2, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
            string word = WebUtility.HtmlDecode(m.Groups[6].Value).Trim();
            if (m.Groups[1].Value == "ocr_photo")
                boxes.Add(b);
            else if (m.Groups[1].Value != "ocrx_word")
                found.Add(new KeyValuePair<int, StringBuilder>(b[1], new StringBuilder()));
            else if (found.Count > 0 && word.Length > 0)
            {
                // 中文词之间不加空格，西文词之间一个空格
                StringBuilder line = found[found.Count - 1].Value;
                if (line.Length > 0 && line[line.Length - 1] < 0x2E80 && word[0] < 0x2E80) line.Append(' ');
                line.Append(word);
            }
        }
        var sorted = found.Where(l => l.Value.Length > 0).OrderBy(l => l.Key).ToList();
        lines.AddRange(sorted.Select(l => l.Value.ToString()));
        foreach (int[] b in boxes)
            pictures.Add(new { index = sorted.Count(l => l.Key < b[1]), x = b[0], y = b[1], width = b[2] - b[0], height = b[3] - b[1] });
    }
}

/*
 * Drives the scanner app against a scripted service through text commands, and checks the results
 * both in the app's widgets and in the service's request log. Each test opens a Service and an
 * App, sends click, type, call and wait commands, and reads widget state back with Show or
 * WaitFor. Service.Proc.Expect checks the service's request log. The tests cover sign-in with a
 * code and a token, sign-out, feedback and help, updating, start-up events and the offline toast.
 * The nested using blocks dispose the App before the Service it talks to.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace HMScanner.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Widget paths used as command prefixes. Fb ends in a slash, so child names are appended
        /// to it directly.
        /// </summary>
        const string Login = "Panel/MainPage/loginPanel", Toast = "Panel/SuccessToast/Text", Fb = "Panel/feedbackPanel/bg/", Restart = "Panel/ReStartToast";

        // A home whose prefs hold a token, as a sign-in leaves it.
        static string Home()
        {
            // The prefs file holds one tab-separated key and value per line, the same layout the
            // assertions on app.Prefs look for.
            string home = App.TempDir("home"), dir = Path.Combine(home, ".config", "unity3d", "HMScanner");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "prefs"), "token\tt0\n");
            return home;
        }

        /// <summary>
        /// The text is placed after the active flag in a regular expression, so the wait only
        /// passes once the toast is visible with that exact message.
        /// </summary>
        static void Toasts(App app, string text) => app.WaitFor(Toast, "active=true .*text=\"" + text + "\"", 10);

        [Fact]
        public void SignInStoresTheTokenAndTheRefusedTermShowsTheLoginPage()
        {
            using (var service = new Service())
            using (var app = new App(service))
            {
                app.Send("type " + Login + "/bg/phoneNum 13800138000");
                app.Send("click " + Login + "/bg/getcodeBtn");
                // The service logs the code it sent, and its last four digits are the code the app
                // expects.
                string code = Regex.Match(service.Proc.Expect("send_msg 13800138000 code"), @"\d{4}$").Value;
                app.Send("wait 1.2");
                // About a second after sending, the code button is disabled and counting down.
                // Allowing 58 or 59 absorbs timing slack.
                Assert.Matches("interactable=false text=\"5[89]s\"", app.Show(Login + "/bg/getcodeBtn"));
                app.Send("type " + Login + "/bg/password 123");
                app.Send("click " + Login + "/bg/loginBtn");
                Toasts(app, "验证码错误！");
                // This waits for the toast to hide, so the next Toasts call sees a fresh
                // activation rather than the one still showing.
                app.WaitFor("Panel/SuccessToast", "active=false");
                // This picks a four-digit code that is surely wrong: if the real code is 4821 it
                // types 1000, and only if the real code is 1000 does it type 1001.
                app.Send("type " + Login + "/bg/password " + (code == "1000" ? "1001" : "1000"));
                app.Send("click " + Login + "/bg/loginBtn");
                // Only this well-formed wrong code is expected in the service log as a refused
                // login.
                service.Proc.Expect("login 13800138000 refused");
                Toasts(app, "验证码错误！");
                app.Send("type " + Login + "/bg/password " + code);
                app.Send("click " + Login + "/bg/loginBtn");
                app.Send("wait 2");
                string token = Regex.Match(service.Proc.Expect("login 13800138000 token"), @"\w+$").Value;
                // The service refuses the use count, so the app falls back to the login page and
                // logs the expiry message.
                service.Proc.Expect("add_use_count refused");
                app.WaitFor(Login, "active=true");
                app.Logged("一年到期");
                Assert.Contains("token\t" + token, app.Prefs);
                // The login page covers the main page: neither a scene binding nor a click gets past it.
                app.Send("call . FirstPageManager.OnClickFileIconButton");
                // The call and the click are both reported as covered, and neither opens the phone
                // list or the file chooser.
                app.Proc.Expect("^\\. is covered by " + Login);
                app.Send("click Panel/MainPage/count/phoneBtn");
                app.Proc.Expect("phoneBtn is covered by " + Login);
                Assert.Contains("active=false", app.Show("Panel/phoneList"));
                Assert.DoesNotContain("选择图片或PDF文件", app.Proc.ErrText);
                app.Quit();
                // The stored token signs in at the next start, and is refused the same way.
                app.Start();
                // The restart sends no code. The stored token alone produces the same refused use
                // count.
                service.Proc.Expect("add_use_count refused");
                app.Logged("一年到期");
                Assert.Contains("active=true", app.Show(Login));
                app.Quit();
            }
        }

        [Fact]
        public void SignOutClearsTheTokenAndClosingTheLoginPageEnds()
        {
            using (var service = new Service())
            using (var app = new App(service, home: Home(), behindLogin: true))
            {
                app.Send("click Panel/MainPage/count/phoneBtn");
                Assert.Contains("active=true", app.Show("Panel/phoneList"));
                app.Send("click Panel/phoneList/bg/exitBtn");
                Assert.Contains("active=false", app.Show("Panel/phoneList"));
                Assert.Contains("active=true", app.Show(Login));
                // Signing out leaves the token key in place with an empty value.
                Assert.Matches("token\t\r?\n", app.Prefs);
                app.Send("click " + Login + "/bg/closeBtn");
                // Closing the login page ends the whole process, with no exception written to
                // stderr.
                Assert.True(app.Proc.Ended(30000));
                Assert.DoesNotContain("[Exception]", app.Proc.ErrText);
            }
        }

        [Fact]
        public void FeedbackChecksTextAndEmailThenSendsAndHelpOpensAndCloses()
        {
            using (var service = new Service())
            using (var app = new App(service, home: Home(), behindLogin: true))
            {
                app.Send("call . FirstPageManager.FeedbackBtnDown");
                app.Send("click " + Fb + "Submit");
                Toasts(app, "请输入反馈内容！");
                app.Send("type " + Fb + "InputAdvice 扫描&识别+好用");
                // The counter counts characters, and the advice text has 8 of them.
                Assert.Contains("text=\"8/200\"", app.Show(Fb + "InputAdvice/count"));
                // An address with no dot after the @ fails the format check.
                app.Send("type " + Fb + "EmailAddress me@example");
                app.Send("click " + Fb + "Submit");
                Toasts(app, "请检查邮箱格式是否正确！");
                app.Send("type " + Fb + "EmailAddress me@example.com");
                app.Send("click " + Fb + "Submit");
                // The message sent is the advice, a newline, then the sender's address,
                // URL-escaped and then regex-escaped so & and + match literally.
                service.Proc.Expect("^feedback .*&msg=" + Regex.Escape(System.Uri.EscapeDataString("扫描&识别+好用\n来自me@example.com")) + "&platform=PC$");
                Toasts(app, "您的反馈已经发送成功！");
                Assert.Contains("active=false", app.Show("Panel/feedbackPanel"));
                app.Send("call . FirstPageManager.HelpBtnDown");
                Assert.Contains("active=true", app.Show("Panel/helpPanel"));
                app.Send("click Panel/helpPanel/help/close");
                Assert.Contains("active=false", app.Show("Panel/helpPanel"));
                app.Quit();
            }
        }

        // Asks for the newer version, updates, and waits for the restart prompt.
        static void Update(App app)
        {
            app.Send("call . FirstPageManager.OnUpdateBtnClickDown");
            app.WaitFor("Panel/updatePanel", "active=true", 10);
            // Show prints the newline in the release notes as a backslash and n.
            Assert.Contains("text=\"版本1.2\\n修复问题\"", app.Show("Panel/updatePanel/update/updateContent"));
            app.Send("click Panel/updatePanel/update/update");
            // The progress slider is visible while downloading and is hidden again once the
            // restart prompt shows.
            Assert.Contains("active=true", app.Show("Panel/MainPage/UpdateSlider/Image/Slider"));
            app.WaitFor(Restart, "active=true");
            Assert.Contains("active=false", app.Show("Panel/MainPage/UpdateSlider"));
        }

        [Fact]
        public void UpdateDownloadsUnpacksWritesTheShortcutAndAsksToRestart()
        {
            // This service reports version 1.2 as the newest, so the app offers an update.
            using (var service = new Service("1.2"))
            {
                using (var app = new App(service, behindLogin: true))
                {
                    Update(app);
                    Assert.True(File.Exists(Path.Combine(app.Root, "HMScanner32_bit1.2", "HMScanner1.2.exe")));
                    Assert.False(File.Exists(Path.Combine(app.Root, "HMScannerDOWNLODE.zip")));
                    // Backslashes are turned into slashes so the shortcut's target compares the
                    // same whichever separator it was written with.
                    Assert.Contains("TargetPath=" + app.Root + "/HMScanner32_bit1.2/HMScanner1.2.exe",
                        File.ReadAllText(Path.Combine(app.Home, "Desktop", "海马扫描.lnk")).Replace('\\', '/'));
                    app.Send("click " + Restart + "/ReStartToast/cancel");
                    Assert.Contains("active=false", app.Show(Restart));
                    // Right after updating, before any restart, a new check already reports the
                    // latest version.
                    app.Send("call . FirstPageManager.OnUpdateBtnClickDown");
                    Toasts(app, "已是最新版本！");
                    app.Quit();
                }
                // A second start against the same service updates again, this time accepting the
                // restart, which ends the process.
                using (var app = new App(service, behindLogin: true))
                {
                    Update(app);
                    app.Send("click " + Restart + "/ReStartToast/sure");
                    Assert.True(app.Proc.Ended(30000));
                }
            }
        }

        [Fact]
        public void TheSameVersionIsTheLatest()
        {
            // The default service reports the app's own version, so no update panel opens.
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                app.Send("call . FirstPageManager.OnUpdateBtnClickDown");
                Toasts(app, "已是最新版本！");
                Assert.Contains("active=false", app.Show("Panel/updatePanel"));
                app.Quit();
            }
        }

        [Fact]
        public void StartSendsTheInstallEventOnceAndDeletesTheOlderVersion()
        {
            using (var service = new Service())
            using (var app = new App(service, home: Home(), behindLogin: true))
            {
                // The first start sends the install event.
                service.Proc.Expect("action=install");
                app.Quit();
                string old = Path.Combine(app.Root, "HMScanner32_bit1.0.10"), older = Path.Combine(app.Root, "HMScanner32_bit1.0.9");
                Directory.CreateDirectory(old);
                Directory.CreateDirectory(older);
                // This records 1.0.10 as the previous version before the next start.
                File.AppendAllText(Path.Combine(app.Home, ".config", "unity3d", "HMScanner", "prefs"), "oldVersion\t1.0.10\n");
                app.Start();
                app.Send("call . FirstPageManager.HelpBtnDown");
                // Waiting for the Help event first lets the second start send its events before
                // the install lines are counted.
                service.Proc.Expect("action=Help");
                Assert.Single(Regex.Matches(service.Proc.All.ToString(), "action=install"));
                Assert.False(Directory.Exists(old));
                // Only the folder named by oldVersion is deleted. The older 1.0.9 folder stays,
                // and oldVersion moves on to the running version.
                Assert.True(Directory.Exists(older));
                Assert.Contains("oldVersion\t1.1.2", app.Prefs);
                app.Quit();
            }
        }

        [Fact]
        public void WithoutNetworkARequestShowsTheNetworkToastAndOkHidesIt()
        {
            // With no service, any request fails and the network toast is shown.
            using (var app = new App(null))
            {
                Assert.Contains("active=false", app.Show("Panel/NetWorkToast"));
                app.Send("type " + Login + "/bg/phoneNum 13800138000");
                app.Send("click " + Login + "/bg/getcodeBtn");
                app.WaitFor("Panel/NetWorkToast", "active=true", 10);
                app.Send("click Panel/NetWorkToast/sure");
                Assert.Contains("active=false", app.Show("Panel/NetWorkToast"));
                app.Quit();
            }
        }
    }
}

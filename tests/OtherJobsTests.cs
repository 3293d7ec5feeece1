/*
 * Smaller behaviours in one place: the boot tutorial, tooltips, the account list, clamped panel
 * dragging and the loading dots, all run in an app without a service. In-process tests follow for
 * a cube-moving script, PDF action dispatch, hashing and encoding helpers, and the file and
 * shortcut helpers. The last test sends mail to a local SMTP server that upgrades to TLS before
 * accepting login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Paroxe.PdfRenderer;
using UnityEngine;
using Xunit;
using A = Xunit.Assert;

namespace HMScanner.Tests
{
    public class OtherJobsTests
    {
        /// <summary>
        /// Path prefixes that get a child name appended.
        /// </summary>
        const string Top = "Panel/MainPage/Middle/SmallPanel/Top/", Btns = "Panel/MainPage/List/FileList/btns/", Dots = "Panel/MainPage/BottomPanel/Slider/";

        [Fact]
        public void TutorialHoverDragAndLoadingDotsWork()
        {
            using (var app = new App(null, behindLogin: true))
            {
                app.Send("call Panel/BootPage GameObject.SetActive true");
                app.Send("call Panel/BootPage/boot1 GameObject.SetActive true");
                // Next moves from the first tutorial page to the second; Start closes the
                // tutorial.
                app.Send("click Panel/BootPage/boot1/nextBtn");
                A.Contains("active=true", app.Show("Panel/BootPage/boot2"));
                A.Contains("active=false", app.Show("Panel/BootPage/boot1"));
                app.Send("click Panel/BootPage/boot2/startBtn");
                A.Contains("active=false", app.Show("Panel/BootPage"));

                // The account list stays on a click on Open (save and PutOut wait for a file), and hides on a click elsewhere.
                app.Send("call Panel/MainPage/List/FileList GameObject.SetActive true");
                app.Send("click Panel/MainPage/count/phoneBtn");
                app.Send("click " + Btns + "Open");
                A.Contains("active=false", app.Show("Panel/MainPage/List/FileList/putoutbg"));
                A.Contains("active=true", app.Show("Panel/MainPage/List/FileList/histories_bg"));
                A.Contains("active=true", app.Show("Panel/phoneList"));
                // Hovering a toolbar button shows its tip.
                app.Send("hover " + Top + "RotateRight");
                A.Contains("active=true", app.Show(Top + "RotateRight/tip"));
                app.Send("click Panel/MainPage/Top");
                A.Contains("active=false", app.Show("Panel/phoneList"));
                // Hovering another button hides the previous tip and shows its own.
                app.Send("hover " + Top + "Delete");
                A.Contains("active=false", app.Show(Top + "RotateRight/tip"));
                A.Contains("active=true", app.Show(Top + "Delete/tip"));

                app.Send("call Panel/CapturePanel GameObject.SetActive true");
                app.Send("call Panel/CapturePanel/FormulaResult GameObject.SetActive true");
                // Dragging far to the right stops at x 600.
                app.Send("drag Panel/CapturePanel/FormulaResult 5000 100");
                A.Contains("pos=(600, 100, 0)", app.Show("Panel/CapturePanel/FormulaResult"));
                // Dragging from there by -50 gives x 550, and the large downward move stops at y
                // -350.
                app.Send("drag Panel/CapturePanel/FormulaResult -50 -9000");
                A.Contains("pos=(550, -350, 0)", app.Show("Panel/CapturePanel/FormulaResult"));

                // Turning the slider off and on restarts the dot animation from the beginning.
                app.Send("call " + Dots.TrimEnd('/') + " GameObject.SetActive false");
                app.Send("call " + Dots.TrimEnd('/') + " GameObject.SetActive true");
                // Timeline: at 0.75 s point1 is on and point2 is off, at 1.25 s point2 is on, and
                // at 1.75 s point1 is off and point is on.
                app.Send("wait 0.75");
                A.Contains("active=true", app.Show(Dots + "point1"));
                A.Contains("active=false", app.Show(Dots + "point2"));
                app.Send("wait 0.5");
                A.Contains("active=true", app.Show(Dots + "point2"));
                app.Send("wait 0.5");
                A.Contains("active=false", app.Show(Dots + "point1"));
                A.Contains("active=true", app.Show(Dots + "point"));
                // Quit returns the app's output, which must contain this log text.
                A.Contains("GetQuickKeyDown可用", app.Quit());
            }
        }

        [Fact]
        public void NewBehaviourScriptMovesTheCube()
        {
            var cube = new GameObject("cube");
            new GameObject("s").AddComponent<NewBehaviourScript>().cube = cube;
            // A single engine frame moves the cube to x = 500.
            Engine.Frame();
            A.Equal(500f, cube.transform.position.x);
        }

        /// <summary>
        /// One object serves as both device and action handler and records every callback in Log.
        /// The password resolver logs and returns null.
        /// </summary>
        class Handler : IPDFDeviceActionHandler, IPDFDevice
        {
            public List<string> Log = new List<string>();
            public IPDFDeviceActionHandler BookmarksActionHandler { get; set; }
            public IPDFDeviceActionHandler LinksActionHandler { get; set; }
            public void HandleGotoAction(IPDFDevice d, int i) => Log.Add("goto " + i);
            public string HandleRemoteGotoActionPathResolving(IPDFDevice d, string f) => f;
            public string HandleRemoteGotoActionPasswordResolving(IPDFDevice d, string f) { Log.Add("password"); return null; }
            public void HandleRemoteGotoActionResolved(IPDFDevice d, PDFDocument doc, int i) => Log.Add("resolved " + doc.GetPageCount() + " " + i);
            public void HandleRemoteGotoActionUnresolved(IPDFDevice d, string f) => Log.Add("unresolved " + Path.GetFileName(f));
            public void HandleUriAction(IPDFDevice d, string u) => Log.Add("uri " + u);
            public void HandleLaunchAction(IPDFDevice d, string f) => Log.Add("launch " + f);
        }

        [Fact]
        public void PdfActionsGoToTheirHandlers()
        {
            string dir = App.TempDir("pdf"), pdf = Path.Combine(dir, "a.pdf"), bad = Path.Combine(dir, "b.pdf");
            // A minimal one-page PDF with a 200x200 page. Its page count of 1 shows up in the
            // "resolved" entry.
            byte[] bytes = Encoding.ASCII.GetBytes("%PDF-1.1\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj 2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj 3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
            File.WriteAllBytes(pdf, bytes);
            File.WriteAllText(bad, "no pdf");
            var h = new Handler();
            var dest = new PDFDest(2);
            Action<PDFAction> run = a => PDFActionHandlerHelper.ExecuteAction(h, h, a);
            // Expected log for each run, in order: GoTo gives "goto 2". The valid file asks for a
            // password, then resolves with 1 page and destination 2. The missing file is reported
            // unresolved without a password request. The invalid file asks for a password, then is
            // unresolved. Uri and Launch log their values. Unsupported and null add nothing.
            run(new PDFAction(PDFAction.ActionType.GoTo, dest));
            run(new PDFAction(PDFAction.ActionType.RemoteGoTo, dest, pdf));
            run(new PDFAction(PDFAction.ActionType.RemoteGoTo, dest, Path.Combine(dir, "none.pdf")));
            run(new PDFAction(PDFAction.ActionType.RemoteGoTo, dest, bad));
            run(new PDFAction(PDFAction.ActionType.Uri, uri: "http://x/"));
            run(new PDFAction(PDFAction.ActionType.Launch, filePath: "a.exe"));
            run(new PDFAction(PDFAction.ActionType.Unsupported));
            run(null);
            var go = new PDFAction(PDFAction.ActionType.Uri, uri: "u");
            PDFActionHandlerHelper.ExecuteBookmarkAction(h, new PDFBookmark(dest, go));
            PDFActionHandlerHelper.ExecuteLinkAction(h, new PDFLink(null, go));
            h.BookmarksActionHandler = h.LinksActionHandler = h;
            // Once the handlers are set, a bookmark or link that has a destination goes to it.
            // With a null destination, its Uri action runs instead.
            PDFActionHandlerHelper.ExecuteBookmarkAction(h, new PDFBookmark(dest, go));
            PDFActionHandlerHelper.ExecuteBookmarkAction(h, new PDFBookmark(null, go));
            PDFActionHandlerHelper.ExecuteLinkAction(h, new PDFLink(new PDFDest(1), go));
            PDFActionHandlerHelper.ExecuteLinkAction(h, new PDFLink(null, go));
            A.Equal(new[] { "goto 2", "password", "resolved 1 2", "unresolved none.pdf", "password", "unresolved b.pdf", "uri http://x/", "launch a.exe", "goto 2", "uri u", "goto 1", "uri u" }, h.Log);

            var asset = ScriptableObject.CreateInstance<PDFAsset>();
            asset.Load(bytes);
            asset.Password = "pw";
            // Load keeps the same array instance (A.Same checks the reference), and Password sets
            // the stored password field.
            A.Same(bytes, asset.m_FileContent);
            A.Equal("pw", asset.m_Password);
            A.True(new PDFDocument(asset.m_FileContent, asset.Password).IsValid);
        }

        [Fact]
        public void PublicHelpersGiveTheirResults()
        {
            // These fix the outputs for empty input, null arrays and mixed-width text, with the
            // overloads as called here.
            A.Equal(15, CommonData.GetCharacterSize(new string[0], new int[0], new int[0]));
            A.Equal(23, CommonData.GetCharacterSize(null, null, new[] { 20, 21 }));
            A.Equal(22, CommonData.GetCharacterSize(new[] { 30, 22, 12 }, new[] { "ab", "中", "文" }));
            A.Equal(16, CommonData.GetCharacterSize(new[] { 30 }, new[] { "a" }));
            // With equal heights of 20 at positions 0, 20, 42 and 500 the result is 21; with two
            // heights of 10 it is 11.
            A.Equal(21, CommonData.GetCharacterHeight(new[] { 0, 20, 42, 500 }, new[] { 20, 20, 20, 20 }));
            A.Equal(11, CommonData.GetCharacterHeight(new[] { 0, 500 }, new[] { 10, 10 }));
            // The minimum x, including negative values.
            A.Equal(-3, CommonData.GetCharacterMinX(new[] { 4, -3, 9 }));

            var fm = FileManager.Instance();
            // AddItem puts the new name in front, giving a b c.
            var q = fm.AddItem(new Queue<string>(new[] { "b", "c" }), "a");
            // Removing an absent name keeps all items. A copy is passed so that q itself is
            // unchanged for the next call.
            A.Equal("a b c", string.Join(" ", fm.RemoveItem(new Queue<string>(q), "x")));
            A.Equal("a c", string.Join(" ", fm.RemoveItem(q, "b")));

            // The digest is checked as lowercase hex.
            A.Equal("900150983cd24fb0d6963f7d28e17f72", LoadManager.GetMD5Hash(Encoding.ASCII.GetBytes("abc")));
            // Every UTF-8 byte is percent-encoded in lowercase hex, ASCII letters included: 'a'
            // becomes %61 and 中 becomes three bytes.
            A.Equal("%61%e4%b8%ad", LoadManager.UrlEncode("a中"));
            A.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", LoadManager.Sha1Signature("abc"));
            // Timer returns the current Unix time in milliseconds as a string, checked against the
            // last minute.
            A.InRange(long.Parse(new LoadManager().Timer()), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

            string dir = App.TempDir("calls");
            // On a non-Windows host this path is relative and is created in the working directory.
            Directory.CreateDirectory("C:/AIScanner");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            fm.WriteOCRDataToFile(3, new byte[] { 1, 2 });
            // A second write to the same item replaces the file, so only the last bytes remain.
            fm.WriteOCRDataToFile(3, new byte[] { 7 });
            A.Equal(new byte[] { 7 }, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "PutOut", "Item3.txt")));
            // The shortcut file records the target's directory.
            A.True(UpdateManager.CreateShortcut(Path.Combine(dir, "desk"), "HM.lnk", "/opt/hm/HMScanner.exe"));
            A.Contains("/opt/hm", File.ReadAllText(Path.Combine(dir, "desk", "HM.lnk")));
            // deleteDirs removes the directory and everything in it.
            new UpdateManager().deleteDirs(new DirectoryInfo(dir));
            A.False(Directory.Exists(dir));
        }

        [Fact]
        public void SendMailDeliversOverStartTls()
        {
            // Saves the hosts file so the finally block can restore it.
            string dir = App.TempDir("smtp"), hosts = File.ReadAllText("/etc/hosts");
            // Runs a shell command in the temp directory and returns whether it exited with 0.
            Func<string, bool> sh = a => { var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", "-c \"" + a + "\"") { WorkingDirectory = dir, UseShellExecute = false }); p.WaitForExit(); return p.ExitCode == 0; };
            // Makes a self-signed certificate for the mail host name and exports it with its key
            // to a PFX protected by "x".
            A.True(sh("openssl req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 1 -subj /CN=smtp.qq.com 2>/dev/null && openssl pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass:x -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1"));
            var cert = new X509Certificate2(Path.Combine(dir, "c.pfx"), "x");
            // The server listens on loopback port 25 and is reached through the hosts entry added
            // below.
            var listener = new TcpListener(IPAddress.Loopback, 25);
            listener.Start();
            string mail = null;
            // A one-client SMTP server that answers each command with a fixed reply and keeps the
            // DATA body in mail.
            var server = new System.Threading.Thread(() =>
            {
                try {
                using (var c = listener.AcceptTcpClient())
                {
                    Stream s = c.GetStream();
                    var r = new StreamReader(s); var w = new StreamWriter(s) { AutoFlush = true, NewLine = "\r\n" };
                    w.WriteLine("220 stand-in");
                    for (string l; (l = r.ReadLine()) != null;)
                    {
                        string cmd = l.ToUpperInvariant();
                        // On the plain stream EHLO offers only STARTTLS; after the upgrade it
                        // offers AUTH LOGIN. The client must therefore switch to TLS before it can
                        // log in.
                        if (cmd.StartsWith("EHLO")) w.WriteLine(s is SslStream ? "250-hi\r\n250 AUTH LOGIN" : "250-hi\r\n250 STARTTLS");
                        else if (cmd == "STARTTLS")
                        {
                            w.WriteLine("220 go");
                            // After the go reply the same socket is wrapped in an SslStream. The
                            // reader and writer are rebuilt on it, so nothing more is read from
                            // the plain stream.
                            var ssl = new SslStream(s); ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                            s = ssl; r = new StreamReader(s); w = new StreamWriter(s) { AutoFlush = true, NewLine = "\r\n" };
                        }
                        else if (cmd.StartsWith("AUTH")) { w.WriteLine("334 VXNlcm5hbWU6"); r.ReadLine(); w.WriteLine("334 UGFzc3dvcmQ6"); r.ReadLine(); w.WriteLine("235 ok"); }
                        else if (cmd == "DATA")
                        {
                            w.WriteLine("354 go");
                            var sb = new StringBuilder();
                            // Collects body lines until the single "." terminator.
                            for (string d; (d = r.ReadLine()) != "."; ) sb.AppendLine(d);
                            mail = sb.ToString(); w.WriteLine("250 ok");
                        }
                        else if (cmd == "QUIT") { w.WriteLine("221 bye"); break; }
                        else w.WriteLine("250 ok");
                    }
                }
                } catch (Exception e) { mail = e.ToString(); }
            });
            server.Start();
            // Accepts any server certificate, so the self-signed one passes validation.
            ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => true;
            File.AppendAllText("/etc/hosts", "\n127.0.0.1 smtp.qq.com\n");
            try
            {
                A.True(SendEmail.SendMail("a@qq.com", "pw", "b@qq.com", "反馈", "正文"));
                // The server thread should finish after QUIT within 30 s.
                A.True(server.Join(30000));
                A.Contains("b@qq.com", mail);
                listener.Stop();
                // With the listener stopped, nothing accepts the connection and SendMail returns
                // false.
                A.False(SendEmail.SendMail("a@qq.com", "pw", "b@qq.com", "反馈", "正文"));
            }
            finally { File.WriteAllText("/etc/hosts", hosts); listener.Stop(); }
        }
    }
}

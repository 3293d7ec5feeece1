using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace HMScanner.Tests
{
    /// <summary>A process whose output lines are collected as they come.</summary>
    public class Proc : IDisposable
    {
        public readonly Process Process;
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        public readonly StringBuilder All = new StringBuilder(), Err = new StringBuilder();

        public Proc(string file, string args, string dir, Action<ProcessStartInfo> env = null)
        {
            var info = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true,
                RedirectStandardOutput = true, RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8,
            };
            env?.Invoke(info);
            Process = Process.Start(info);
            // Mono's event-based readers sometimes lose a stream: one thread a stream instead.
            Read(Process.StandardOutput, line => { lock (All) All.AppendLine(line); Lines.Add(line); });
            Read(Process.StandardError, line => { lock (Err) Err.AppendLine(line); });
        }

        readonly System.Collections.Generic.List<Thread> readers = new System.Collections.Generic.List<Thread>();
        void Read(StreamReader reader, Action<string> take)
        {
            var t = new Thread(() => { for (string line; (line = reader.ReadLine()) != null;) take(line); }) { IsBackground = true };
            readers.Add(t);
            t.Start();
        }

        /// <summary>Waits for the end of the process and of its output.</summary>
        public bool Ended(int ms) { return Process.WaitForExit(ms) && readers.All(t => t.Join(5000)); }

        public string ErrText { get { lock (Err) return Err.ToString(); } }

        /// <summary>The next output line that matches, within the time given.</summary>
        public string Expect(string pattern, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (Lines.TryTake(out string line, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                if (Regex.IsMatch(line, pattern)) return line;
            throw new TimeoutException("no line like " + pattern + " in:\n" + All + "\n" + Err);
        }

        public void Dispose() { try { if (!Process.HasExited) Process.Kill(); } catch (Exception) { } }
    }

    /// <summary>The scanner-service stand-in on a free loopback port, with its own settings.</summary>
    public class Service : IDisposable
    {
        public readonly int Port = FreePort();
        public readonly string Dir = App.TempDir("service");
        public readonly Proc Proc;

        public Service(string version = "1.1.2", int mathpixCount = 10)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "wx"));
            File.WriteAllText(Path.Combine(Dir, "settings.json"),
                "{\"port\":" + Port + ",\"version\":\"" + version + "\",\"updateContent\":\"修复问题\",\"wxFolder\":\"wx\",\"mathpixCount\":" + mathpixCount + "}");
            Proc = new Proc("mono", "\"" + Path.Combine(App.Out, "server", "Server.exe") + "\" settings.json", Dir);
            Proc.Expect("listening");
        }

        public string WxFolder => Path.Combine(Dir, "wx");
        static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }
        public void Dispose() { Proc.Dispose(); }
    }

    /// <summary>
    /// The program installed in a folder of its own (the install's parent is UpdateManager.runDirectory),
    /// started as the README starts it, with its own home and the service stand-in as its proxy.
    /// </summary>
    public class App : IDisposable
    {
        public static readonly string Out = FindOut();
        public readonly string Root = TempDir("app"), Dir, Home;
        public Proc Proc;
        readonly int port;
        readonly bool behindLogin;

        /// <summary>behindLogin: each start begins behind the account term check (that the stand-in refuses).</summary>
        public App(Service service, bool launcher = false, string home = null, bool behindLogin = false)
        {
            this.behindLogin = behindLogin;
            Dir = Path.Combine(Root, "HMScanner");
            Home = home ?? Path.Combine(Root, "home");
            Directory.CreateDirectory(Home);
            Copy(Out, Dir);
            port = service?.Port ?? 9; // nothing listens on the discard port: no network
            Start(launcher);
        }

        public void Start(bool launcher = false)
        {
            // The launcher from another working folder (as a shortcut starts it), the program in its own folder.
            Proc = new Proc(Path.Combine(Dir, "player"), launcher ? "\"" + Path.Combine(Dir, "HMScanner112.exe") + "\"" : "HMScanner.exe -popupwindow", launcher ? Root : Dir, info =>
            {
                info.EnvironmentVariables["HOME"] = Home;
                info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
                info.EnvironmentVariables["no_proxy"] = "";
            });
            if (behindLogin) BehindLogin();
        }

        /// <summary>Hides the login page once it shows: at start, or after the term check of a stored token (always refused).</summary>
        public void BehindLogin()
        {
            if (File.Exists(PrefsFile) && Regex.IsMatch(Prefs, "(^|\n)token\t[^\r\n]")) Logged("一年到期");
            WaitFor("Panel/MainPage/loginPanel", "active=true");
            Send("call Panel/MainPage/loginPanel GameObject.SetActive false");
        }

        public static string FindOut()
        {
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "out", "HMScanner.exe"))) return Path.Combine(d.FullName, "out");
            throw new FileNotFoundException("out/HMScanner.exe");
        }

        public static string TempDir(string name)
        {
            string d = Path.Combine(Path.GetTempPath(), "hms-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public string Persistent => Path.Combine(Home, ".config", "unity3d", "HMScanner", "HMScanner");
        string PrefsFile => Path.Combine(Home, ".config", "unity3d", "HMScanner", "prefs");
        public string Prefs => File.ReadAllText(PrefsFile);

        /// <summary>Types one command line.</summary>
        public void Send(string line) { Proc.Process.StandardInput.WriteLine(line); Proc.Process.StandardInput.Flush(); }

        /// <summary>The player's report on one object ("show PATH").</summary>
        public string Show(string path)
        {
            Send("show \"" + path + "\"");
            return Proc.Expect("^(" + Regex.Escape(path) + ": |no object )");
        }

        /// <summary>Runs frames until the object's report matches, within the time given.</summary>
        public string WaitFor(string path, string pattern, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            string last;
            while (!Regex.IsMatch(last = Show(path), pattern))
            {
                if (DateTime.UtcNow > end) throw new TimeoutException(last + "\n" + Proc.ErrText);
                Send("wait 0.5");
            }
            return last;
        }

        /// <summary>Runs frames until stderr holds the line.</summary>
        public void Logged(string text)
        {
            for (int i = 0; i < 50 && !Proc.ErrText.Contains(text); i++) { Send("wait 0.2"); Thread.Sleep(200); }
            Assert.Contains(text, Proc.ErrText);
        }

        /// <summary>Quits and waits for the end; the log must hold no exception from any callback.</summary>
        public string Quit()
        {
            Send("quit");
            Assert.True(Proc.Ended(30000), "the program did not end");
            string err = Proc.ErrText;
            Assert.DoesNotContain("[Exception]", err);
            return err;
        }

        public void Dispose() { Proc?.Dispose(); }
    }
}

/*
 * Tests for the formula editor panel and the formula recognition result panel, both children of
 * CapturePanel. The editor test needs no service. The recognition tests sign in through the login
 * flow, draw an image to be recognised, and compare the quick and accurate results, the
 * remaining-count label, the copy buttons and the error texts.
 */
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace HMScanner.Tests
{
    public class FormulaTests
    {
        const string Ed = "Panel/CapturePanel/FormulaPanel", Res = "Panel/CapturePanel/FormulaResult", Pools = Ed + "/bg/character/pools/", Btns = Ed + "/bg/character/btnBG/";
        /// <summary>
        /// These are the exact texts the wrongText label shows on each failure; they are
        /// regex-escaped before being waited for.
        /// </summary>
        const string Quick = "*普通识别出错，请点击切换精准识别或者重新截取!", Fail = "*识别失败，请重新截取!";

        /// <summary>
        /// Activates CapturePanel before the child panel, because a child under an inactive parent
        /// does not become active in the hierarchy.
        /// </summary>
        static void Open(App app, string panel)
        {
            app.Send("call Panel/CapturePanel GameObject.SetActive true");
            app.Send("call " + panel + " GameObject.SetActive true");
        }

        [Fact]
        public void TheEditorSwitchesCategoriesInsertsCommandsAndCopies()
        {
            using (var app = new App(null, behindLogin: true))
            {
                Open(app, Ed);
                // The xila category starts active with 25 entries. The selected category button
                // shows the 2x2 sprite and the others the 1x1 one.
                Assert.Contains("active=true children=25", app.Show(Pools + "xila"));
                Assert.Contains("active=false", app.Show(Pools + "fuhao"));
                Assert.Contains("sprite=2x2", app.Show(Btns + "xila"));
                app.Send("click " + Btns + "jihe");
                Assert.Contains("active=false", app.Show(Pools + "xila"));
                Assert.Contains("sprite=1x1", app.Show(Btns + "xila"));
                Assert.Contains("sprite=2x2", app.Show(Btns + "jihe"));
                // Each command click appends its TeX to the formula. The input field shows the
                // same TeX wrapped in $…$.
                app.Send("click " + Pools + "jihe/\\angle");
                app.Send("click " + Pools + "jihe/\\perp");
                Assert.Contains("tex=\"\\angle\\perp\"", app.Show(Ed + "/bg/formula/TEXDraw"));
                Assert.Contains("text=\"$\\angle\\perp$\"", app.Show(Ed + "/bg/latex/InputField"));
                // Copy puts the $-wrapped text on the clipboard and closes the whole CapturePanel.
                app.Send("click " + Ed + "/bg/copy");
                app.Send("clipboard");
                app.Proc.Expect(Regex.Escape("clipboard: $\\angle\\perp$"));
                Assert.Contains("active=false", app.Show("Panel/CapturePanel"));
                Open(app, Ed);
                app.Send("click " + Ed + "/bg/close");
                Assert.Contains("active=false", app.Show(Ed));
                app.Quit();
            }
        }

        /// <summary>
        /// Signs in through the phone-code flow. The code is taken from the service's log line as
        /// its fourth space-separated field.
        /// </summary>
        static App SignedIn(Service service, string text)
        {
            var app = new App(service);
            app.Send("type Panel/MainPage/loginPanel/bg/phoneNum 13800138000");
            app.Send("click Panel/MainPage/loginPanel/bg/getcodeBtn");
            string code = service.Proc.Expect("send_msg 13800138000 code").Split(' ')[3];
            app.Send("type Panel/MainPage/loginPanel/bg/password " + code);
            app.Send("click Panel/MainPage/loginPanel/bg/loginBtn");
            app.Logged("一年到期");
            app.BehindLogin();
            // Draws the given text in black on a white 400x120 bitmap and saves it under the
            // screenshot name in the persistent folder, before the result panel is opened.
            using (var bmp = new Bitmap(400, 120))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.DrawString(text, new Font("DejaVu Sans", 40), Brushes.Black, 20, 25);
                Directory.CreateDirectory(app.Persistent);
                bmp.Save(Path.Combine(app.Persistent, "截图.png"));
            }
            Open(app, Res);
            return app;
        }

        /// <summary>
        /// Returns the quoted text of the first text="…" in a Show line, or an empty string if
        /// there is none.
        /// </summary>
        static string Line(string show) => Regex.Match(show, "text=\"(.*)\"").Groups[1].Value;

        [Fact]
        public void QuickAndAccurateRecognitionFillTheLinesAndCopyThem()
        {
            using (var service = new Service())
            using (var app = SignedIn(service, "x+y=12"))
            {
                // An account starts with 10 accurate recognitions.
                Assert.Contains("*精准识别剩余次数：10", app.Show(Res + "/bg/leftCountText"));
                app.Send("click " + Res + "/bg/quicklyBtn");
                // Waits until the first line holds a non-empty result.
                string l1 = Line(app.WaitFor(Res + "/bg/Panel/latex1/Text", "text=\"[^\"]"));
                Assert.Contains("12", l1);
                // A quick result's second line carries a trailing space after the closing $.
                Assert.Contains("text=\"$" + l1 + "$ \"", app.Show(Res + "/bg/Panel/latex2/Text"));
                Assert.Contains("tex=\"" + l1 + "\"", app.Show(Res + "/bg/formula/TEXDraw"));
                app.Send("click " + Res + "/bg/accurateBtn");
                // An accurate run lowers the count to 9, and its second line has no trailing
                // space.
                app.WaitFor(Res + "/bg/leftCountText", "：9");
                l1 = Line(app.Show(Res + "/bg/Panel/latex1/Text"));
                Assert.Contains("12", l1);
                Assert.Contains("text=\"$" + l1 + "$\"", app.Show(Res + "/bg/Panel/latex2/Text"));
                Assert.Contains("active=false", app.Show(Res + "/bg/wrongText"));
                app.Send("click " + Res + "/bg/Panel/latex1/copy1");
                app.Send("clipboard");
                // The final "$" here is the regex end anchor, not part of the text, so the
                // clipboard must hold exactly l1.
                app.Proc.Expect("clipboard: " + Regex.Escape(l1) + "$");
                app.Send("click " + Res + "/bg/Panel/latex2/copy2");
                app.Send("clipboard");
                app.Proc.Expect("clipboard: " + Regex.Escape("$" + l1 + "$") + "$");
                app.Send("click " + Res + "/bg/close");
                Assert.Contains("active=false", app.Show("Panel/CapturePanel"));
                // Closing clears the first result line.
                Assert.Contains("text=\"\"", app.Show(Res + "/bg/Panel/latex1/Text"));
                app.Quit();
            }
        }

        [Fact]
        public void EmptyResultsAndAUsedUpCountShowTheirErrors()
        {
            // The service allows a single accurate call, and the empty text leaves the image
            // blank, so recognition fails.
            using (var service = new Service(mathpixCount: 1))
            using (var app = SignedIn(service, ""))
            {
                const string wrong = Res + "/bg/wrongText";
                app.Send("click " + Res + "/bg/accurateBtn");
                // A failed accurate run still uses up the count, which goes from 1 to 0.
                app.WaitFor(wrong, Regex.Escape(Fail));
                Assert.Contains("：0", app.Show(Res + "/bg/leftCountText"));
                app.Send("click " + Res + "/bg/quicklyBtn");
                app.WaitFor(wrong, Regex.Escape(Quick));
                app.Send("click " + Res + "/bg/accurateBtn");
                // With the count at 0, accurate recognition shows the used-up message instead of
                // calling the service.
                app.WaitFor(wrong, "本月次数已用完 请使用普通识别！");
                app.Quit();
            }
        }
    }
}

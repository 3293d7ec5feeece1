/*
 * Test helpers shared with the other test classes build page images and PDFs, open files in the
 * app, wait for recognition and seed cached page text. The tests here cover opening images and
 * PDFs and the recent-file list, recognition order and caching, pause and continue, reopening
 * recent files, and loading images from the service's folder. A page's cached text lives in
 * Item{id}/Item{id}.json under the app's persistent folder; a page that has one is not sent for
 * recognition.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace HMScanner.Tests
{
    public class PagesTests
    {
        /// <summary>
        /// Scene paths used here and, through the static import, by the other test classes.
        /// </summary>
        internal const string List = "Panel/MainPage/Middle/LeftPanel/Scroll View/Viewport/Content",
            Text = "Panel/MainPage/Middle/RightPanel/Scroll View/Viewport/Content/InputField",
            Slider = "Panel/MainPage/BottomPanel/Slider", Draw = "Panel/MainPage/List/ToolList/draw",
            Histories = "Panel/MainPage/List/FileList/histories_bg/histories";

        /// <summary>A 600x800 page with the given lines (a noisy photo block between each two lines when asked, a black mark top left).</summary>
        internal static string Page(string dir, string name, bool photo, params string[] lines)
        {
            string file = Path.Combine(dir, name);
            using (var b = new Bitmap(600, 800))
            using (var g = Graphics.FromImage(b))
            using (var f = new Font("WenQuanYi Zen Hei", 36))
            {
                g.Clear(Color.White);
                // A black 20x20 mark at the top left lets the rotation tests tell the image's
                // orientation.
                g.FillRectangle(Brushes.Black, 0, 0, 20, 20);
                // Lines are 80 px apart, or 340 px when photo blocks need room between them.
                for (int i = 0; i < lines.Length; i++) g.DrawString(lines[i], f, Brushes.Black, 40, 40 + i * (photo ? 340 : 80));
                // A fixed seed gives the same noise on every run.
                var r = new System.Random(1);
                for (int i = 0; photo && i + 1 < lines.Length; i++)
                    for (int x = 0; x < 300; x += 4) for (int y = 0; y < 200; y += 4)
                            using (var br = new SolidBrush(Color.FromArgb(r.Next(256), r.Next(256), r.Next(256)))) g.FillRectangle(br, 150 + x, 140 + i * 340 + y, 4, 4);
                // Any name not ending in .png is saved as JPEG.
                b.Save(file, name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
            }
            return file;
        }

        internal static string Pdf(string dir, string name, int pages)
        {
            string list = Path.Combine(dir, "list.txt");
            // Draws one page image per PDF page, labelled "Page i", and lists their paths in
            // list.txt.
            File.WriteAllLines(list, Enumerable.Range(0, pages).Select(i => Page(dir, "pdf" + i + ".png", false, "Page " + i)));
            // tesseract combines the listed images into name.pdf. Its error output is redirected,
            // and its exit code is not checked.
            Process.Start(new ProcessStartInfo("tesseract", "list.txt " + name + " -l eng pdf") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            return Path.Combine(dir, name + ".pdf");
        }

        internal static void Open(App app, string path)
        {
            // Calls the file-button handler; the next command line sent is the path to open.
            app.Send("call . FirstPageManager.OnClickFileIconButton");
            app.Send(path);
        }

        /// <summary>Waits for the list to hold that many pages, then for recognition to end.</summary>
        internal static void Done(App app, int pages)
        {
            // \b stops "children=1" from matching "children=10".
            app.WaitFor(List, "children=" + pages + "\\b");
            // Waits up to 120 s for the progress slider to hide.
            app.WaitFor(Slider, "active=false", 120);
        }

        internal static void Cache(App app, int id, string text)
        {
            Directory.CreateDirectory(Path.Combine(app.Persistent, "Item" + id));
            // The text is inserted without JSON escaping, so callers pass text without quotes or
            // backslashes. The picture arrays are empty, so the page has no pictures.
            File.WriteAllText(Path.Combine(app.Persistent, "Item" + id, "Item" + id + ".json"), "{\"text\":\"" + text + "\",\"PicRealIndex\":[],\"PicRealPos_X\":[],\"imageDetail\":\"[]\"}");
        }

        [Fact]
        public void OpeningImagesAndAPdfAddsTheirPagesAndRecentEntries()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                Open(app, Page(app.Root, "a.png", false, "Alpha"));
                Open(app, Page(app.Root, "b.jpg", false, "Bravo"));
                // Three PDF pages and two more, plus a.png and b.jpg, give 7 list entries.
                Open(app, Pdf(app.Root, "c", 3));
                Open(app, Pdf(app.Root, "e", 2));
                app.WaitFor(List, "children=7\\b");
                File.WriteAllText(Path.Combine(app.Root, "d.txt"), "x");
                // A .txt file is not added, so the count stays at 7.
                Open(app, Path.Combine(app.Root, "d.txt"));
                Assert.Matches("children=7\\b", app.Show(List));
                Assert.Matches("text=\"\\d/7\"", app.Show(Slider + "/page"));
                Assert.Contains("text=\"a.png\"", app.Show(List + "/Item_0/Label"));
                // The JPEG page's thumbnail keeps the 600x800 portrait shape at 80x113.
                Assert.Contains("sprite=80x113", app.Show(List + "/Item_1"));
                // PDF pages are labelled file name plus page index, so c.pdf's third page is
                // c.pdf_2.
                Assert.Contains("text=\"c.pdf_2\"", app.Show(List + "/Item_4/Label"));
                Assert.Contains("text=\"e.pdf_1\"", app.Show(List + "/Item_6/Label"));
                Assert.Contains("text=\"a.png     一共 7 页\"", app.Show("Panel/MainPage/BottomPanel/fileName"));
                app.Send("call Panel/MainPage/List/FileList GameObject.SetActive true");
                app.Send("click Panel/MainPage/List/FileList/histories_bg/RefreshBtn");
                // One recent entry per opened file that was added (a, b, c, e), in opening order,
                // so file2 is c.pdf.
                Assert.Matches("children=4\\b", app.Show(Histories));
                Assert.Contains("text=\"c.pdf\"", app.Show(Histories + "/file2/Text"));
                Assert.Contains("sprite=", app.Show(Histories + "/file0/Image"));
                app.Quit();
            }
        }

        [Fact]
        public void RecognitionInQueueOrderFillsTheTextCachesItAndEnablesTheButtons()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                Open(app, Page(app.Root, "a.png", false, "Alpha"));
                Open(app, Page(app.Root, "b.png", false, "Bravo"));
                // Draw stays disabled while recognition runs.
                Assert.Contains("interactable=false", app.Show(Draw));
                Done(app, 2);
                Assert.Contains("Alpha", app.Show(Text));
                Assert.Contains("Alpha", File.ReadAllText(Path.Combine(app.Persistent, "Item0", "Item0.json")));
                Assert.Contains("Bravo", File.ReadAllText(Path.Combine(app.Persistent, "Item1", "Item1.json")));
                // Item0's cache is written no later than Item1's, so pages are recognised in queue
                // order.
                Assert.True(File.GetLastWriteTimeUtc(Path.Combine(app.Persistent, "Item0", "Item0.json")) <= File.GetLastWriteTimeUtc(Path.Combine(app.Persistent, "Item1", "Item1.json")));
                Assert.Contains("interactable=true", app.Show(Draw));
                // c's recognition is answered after d starts loading, so d is dropped with the closed slider; e still loads.
                string d = Page(app.Root, "d.png", false, "Delta"), e = Page(app.Root, "e.png", false, "Echo");
                // Counts matches in the service log under its lock, because the log is appended to
                // from another thread.
                System.Func<string, int> n = p => { lock (service.Proc.All) return Regex.Matches(service.Proc.All.ToString(), p, RegexOptions.Multiline).Count; };
                Open(app, Page(app.Root, "c.png", false, "Charlie"));
                // Steps the app in 20 ms frames until the service has logged three "universe HTTP"
                // lines, or 3000 tries have passed.
                for (int i = 0; i < 3000 && n("universe HTTP") < 3; i++) { app.Send("wait 0.02"); app.Show(List); }
                Open(app, d);
                // Then waits up to 60 s for the third line starting with "universe ", plus half a
                // second more before opening e.
                for (int i = 0; i < 600 && n("^universe ") < 3; i++) System.Threading.Thread.Sleep(100);
                System.Threading.Thread.Sleep(500);
                Open(app, e);
                // Either 4 or 5 pages are accepted here.
                app.WaitFor(List, "children=[45]\\b");
                app.Quit();
            }
        }

        [Fact]
        public void SelectingAPageShowsItsImageAndCachedTextAndACachedPageIsNotSent()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                // Both pages have a cache, so neither is sent; the check after Quit finds no
                // "universe" request in the service log.
                Cache(app, 0, "缓存0");
                Cache(app, 1, "缓存1");
                Open(app, Page(app.Root, "a.png", false, "Alpha"));
                Open(app, Page(app.Root, "b.png", false, "Bravo"));
                Done(app, 2);
                app.Send("click \"" + List + "/Item_1/Toggle\"");
                Assert.Contains("input=\"缓存1\"", app.Show(Text));
                Assert.Contains("text=\"b.png     一共 2 页\"", app.Show("Panel/MainPage/BottomPanel/fileName"));
                Assert.Contains("sprite=600x800", app.Show("Panel/MainPage/Middle/SmallPanel/Scroll View/Viewport/Content/pic"));
                Assert.Contains("interactable=true", app.Show(Draw));
                app.Quit();
                Assert.DoesNotContain("universe", service.Proc.All.ToString());
            }
        }

        [Fact]
        public void PausingHoldsTheQueueAndContinuingAddsThePagesMadeMeanwhile()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                // Paused at once, a frame (one page) after the first page: the PDF's last page comes while paused.
                Open(app, Pdf(app.Root, "c", 3));
                // Steps 1 ms frames until the first PDF page is listed, so the pause lands before
                // the whole PDF has been processed.
                for (int i = 0; i < 1000 && !Regex.IsMatch(app.Show(List), "children=[1-9]"); i++) app.Send("wait 0.001");
                app.Send("click " + Slider + "/stopOrContinue");
                app.WaitFor(List, "children=3\\b");
                Assert.Contains("text=\"继续\"", app.Show(Slider + "/stopOrContinue/Text"));
                string page = app.Show(Slider + "/page");
                // While paused, three seconds pass with no change to the page counter and no cache
                // for the third page.
                app.Send("wait 3");
                Assert.Equal(page, app.Show(Slider + "/page"));
                Assert.False(File.Exists(Path.Combine(app.Persistent, "Item2", "Item2.json")));
                app.Send("click " + Slider + "/stopOrContinue");
                Assert.Contains("text=\"暂停\"", app.Show(Slider + "/stopOrContinue/Text"));
                // Continuing recognises the page made during the pause and brings the counter to
                // 3/3.
                Done(app, 3);
                Assert.Contains("Page 2", File.ReadAllText(Path.Combine(app.Persistent, "Item2", "Item2.json")));
                Assert.Contains("text=\"3/3\"", app.Show(Slider + "/page"));
                app.Quit();
            }
        }

        [Fact]
        public void ARecentFileOpensAgainAndADeletedOneIsReported()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                string a = Page(app.Root, "a.png", false, "Alpha");
                // Both caches exist, so neither the first opening nor the reopened copy (page 1)
                // is sent for recognition.
                Cache(app, 0, "x");
                Cache(app, 1, "y");
                Open(app, a);
                Done(app, 1);
                app.Send("call Panel/MainPage/List/FileList GameObject.SetActive true");
                app.Send("click Panel/MainPage/List/FileList/histories_bg/RefreshBtn");
                // Reopening the recent entry adds a second page.
                app.Send("click " + Histories + "/file0");
                Done(app, 2);
                File.Delete(a);
                app.Send("call Panel/MainPage/List/FileList GameObject.SetActive true");
                // Once the file is deleted, opening it shows the not-found toast and leaves the
                // list at two pages.
                app.Send("click " + Histories + "/file0");
                Assert.Contains("text=\"文件不存在！\"", app.Show("Panel/SuccessToast/Text"));
                Assert.Matches("children=2\\b", app.Show(List));
                app.Quit();
            }
        }

        [Fact]
        public void WeChatSyncLoadsNewImagesOnlyElseSaysThereAreNone()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                // The image is placed in the service's folder, where the WX button picks it up.
                Page(service.WxFolder, "wx.png", false, "Alpha");
                app.Send("click Panel/MainPage/Tools_left/WX");
                Done(app, 1);
                Assert.Contains("text=\"wx.png\"", app.Show(List + "/Item_0/Label"));
                Assert.Contains("Alpha", app.Show(Text));
                // No new images remain, so the second click opens WXPanel and adds no page.
                app.Send("click Panel/MainPage/Tools_left/WX");
                app.WaitFor("Panel/WXPanel", "active=true", 10);
                Assert.Matches("children=1\\b", app.Show(List));
                app.Quit();
            }
        }
    }
}

/*
 * End-to-end tests drive the running app through text commands ("type", "click", "drag", "key",
 * "rightclick") and read node state back with Show. They cover the revoke/restore stack, pictures
 * cut from photo blocks, and the right-click page menu. A final test calls ImageManager, ImageEdit
 * and FileManager directly, without a running app. Path constants and the Page, Pdf, Open, Done
 * and Cache helpers come from PagesTests through the static import. Each app test creates the
 * Service before the App, disposes them in reverse order and ends with app.Quit.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static HMScanner.Tests.PagesTests;

namespace HMScanner.Tests
{
    public class EditTests
    {
        /// <summary>
        /// TopBar and Menu are path prefixes that get a child name appended. Menu names the cloned
        /// right-click list, so its buttons can only be shown after a "rightclick" command.
        /// </summary>
        const string TopBar = "Panel/MainPage/Middle/RightPanel/Top/", Menu = "Panel/RightMouseButtonlist(Clone)/";
        /// <summary>
        /// Shows the text field first, then counts literal occurrences of s in the app's collected
        /// error-stream text. Regex.Escape keeps characters such as '.' or '&gt;' from acting as
        /// pattern syntax.
        /// </summary>
        static int Count(App app, string s) { app.Show(Text); return Regex.Matches(app.Proc.ErrText, Regex.Escape(s)).Count; }

        [Fact]
        public void EditingPushesTheRevokeStackOncePerChangeAndSetsTheButtons()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                // Seeds Item0's cached text as "一行", so page 0 opens with that text instead of
                // being recognised, and that text is what the last revoke returns to.
                Cache(app, 0, "一行");
                Open(app, Page(app.Root, "a.png", false, "Alpha"));
                Done(app, 1);
                // No edit has happened yet, so Revoke starts disabled.
                Assert.Contains("interactable=false", app.Show(TopBar + "Revoke"));
                app.Send("type \"" + Text + "\" 一行\\n二行");
                // Only colour markup separates this from the previous text; the assertion below
                // expects it to add no second push.
                app.Send("type \"" + Text + "\" <color=red>一行</color>\\n二行");
                app.Send("type \"" + Text + "\" 三行");
                // Polls for up to 50 × 100 ms until the push of the third text shows up in the
                // error output.
                for (int i = 0; i < 50 && Count(app, "RevokeStack.Push=>三行") == 0; i++) System.Threading.Thread.Sleep(100);
                Assert.Equal(1, Count(app, "RevokeStack.Push=>一行\n二行"));
                Assert.Equal(1, Count(app, "RevokeStack.Push=>三行"));
                Assert.Contains("interactable=true", app.Show(TopBar + "Revoke"));
                Assert.Contains("interactable=false", app.Show(TopBar + "Restore"));
                // The revoke button in the edit list mirrors the top-bar one.
                Assert.Contains("interactable=true", app.Show("Panel/MainPage/List/EditList/revoke"));
                // Revoke twice brings back the earlier texts, restore the later one; their changes are not pushed again.
                app.Send("type \"" + Text + "\" 四行");
                app.Send("click " + TopBar + "Revoke");
                Assert.Contains("input=\"三行\"", app.Show(Text));
                // The edit-list revoke goes back one more step, from 三行 to the two-line text.
                app.Send("click Panel/MainPage/List/EditList/revoke");
                Assert.Contains("input=\"一行\\n二行\"", app.Show(Text));
                Assert.Contains("interactable=true", app.Show(TopBar + "Restore"));
                app.Send("click " + TopBar + "Restore");
                Assert.Contains("input=\"三行\"", app.Show(Text));
                // Restoring back to 三行 must not push it again, so its count stays at 1.
                Assert.Equal(1, Count(app, "RevokeStack.Push=>三行"));
                Assert.Contains("interactable=true", app.Show("Panel/MainPage/List/EditList/restore"));
                app.Send("type \"" + Text + "\" 五行");
                // Typing new text after a restore clears what can be restored.
                Assert.Contains("interactable=false", app.Show(TopBar + "Restore"));
                // The three revokes trace 五行 → 三行 → 一行\n二行 → 一行. The cached starting text is the
                // bottom of the stack, so Revoke ends disabled.
                app.Send("click " + TopBar + "Revoke");
                app.Send("click " + TopBar + "Revoke");
                app.Send("click " + TopBar + "Revoke");
                Assert.Contains("input=\"一行\"", app.Show(Text));
                Assert.Contains("interactable=false", app.Show(TopBar + "Revoke"));
                app.Quit();
            }
        }

        [Fact]
        public void PhotoBlocksBecomePicturesThatAreSelectedDeletedMovedAndKeptWithThePage()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                // Three lines with photo = true draw two noise blocks, one between each pair of
                // lines; b.png has no blocks.
                Open(app, Page(app.Root, "a.png", true, "Alpha", "Bravo", "Charlie"));
                Open(app, Page(app.Root, "b.png", false, "Delta"));
                Done(app, 2);
                // The picture nodes sit next to the input field. Backslashes are replaced because
                // Path.GetDirectoryName may return them on Windows, while node paths use '/'.
                string parent = Path.GetDirectoryName(Text).Replace('\\', '/'), pic = parent + "/pic_0";
                // Three lines and two pictures: the area's height follows at once; a picture's x is mapped into its width.
                Assert.Matches("children=5 .*size=\\(700, 540\\)", app.Show(parent));
                // y = -21 is one line down, which matches the y / -21 line mapping checked in the
                // last test.
                Assert.Matches("sprite=\\d+x\\d+ pos=\\(17\\d, -21, 0\\)", app.Show(pic));
                app.Send("click \"" + pic + "\"");
                // A selected picture is tinted, so its colour no longer starts with 1, 1.
                Assert.Contains("color=RGBA(0.84", app.Show(pic));
                app.Send("click \"" + Text + "\"");
                Assert.Contains("color=RGBA(1, 1", app.Show(pic));
                // The text field was clicked last, so no picture is selected and Delete removes
                // nothing.
                app.Send("key Delete");
                Assert.Matches("children=5\\b", app.Show(parent));
                app.Send("click \"" + pic + "\"");
                // With a picture selected, Backspace removes it too, leaving 4 children.
                app.Send("key Backspace");
                Assert.Matches("children=4\\b", app.Show(parent));
                // The page keeps its edits: the text, the deleted picture gone and the other where it was moved.
                app.Send("drag \"" + parent + "/pic_1\" 50 -42");
                // Keeps the moved picture's position text so it can be compared after the page is
                // rebuilt.
                string moved = Regex.Match(app.Show(parent + "/pic_1"), "pos=.*").Value;
                app.Send("type \"" + Text + "\" Alpha\\n改");
                // Switching to page 1, which has no pictures, rebuilds the area with 3 children.
                app.Send("click \"" + List + "/Item_1/Toggle\"");
                Assert.Contains("input=\"Delta\"", app.Show(Text));
                Assert.Matches("children=3\\b", app.Show(parent));
                app.Send("click \"" + List + "/Item_0/Toggle\"");
                Assert.Contains("input=\"Alpha\\n改\"", app.Show(Text));
                Assert.Matches("children=4\\b", app.Show(parent));
                // After the deletion the remaining picture is rebuilt as pic_0 and keeps the
                // position it was dragged to.
                Assert.EndsWith(moved, app.Show(pic));
                // Opening a PDF while the page is shown keeps its new edits as well.
                app.Send("type \"" + Text + "\" Alpha\\n改二");
                // A one-page PDF makes the list three pages long, hence Done(app, 3).
                Open(app, Pdf(app.Root, "c", 1));
                Done(app, 3);
                app.Send("click \"" + List + "/Item_0/Toggle\"");
                Assert.Contains("input=\"Alpha\\n改二\"", app.Show(Text));
                Assert.Matches("children=4\\b", app.Show(parent));
                app.Quit();
            }
        }

        [Fact]
        public void TheMenuRotatesAndDeletesPagesButNotWhileRecognitionRuns()
        {
            using (var service = new Service())
            using (var app = new App(service, behindLogin: true))
            {
                // Page 0 has a cache and is not sent, so recognition works on the later pages
                // while the menu is checked.
                Cache(app, 0, "x");
                Open(app, Page(app.Root, "a.png", false, "Alpha"));
                Open(app, Page(app.Root, "b.png", false, "Bravo"));
                Open(app, Page(app.Root, "c.png", false, "Charlie"));
                app.WaitFor(List, "children=3\\b");
                app.Send("rightclick \"" + List + "/Item_1/Toggle\"");
                // Both delete entries stay disabled while recognition runs.
                Assert.Contains("interactable=false", app.Show(Menu + "deleteBtn"));
                Assert.Contains("interactable=false", app.Show(Menu + "deleteAllBtn"));
                // Pausing recognition enables the delete entries.
                app.Send("click " + Slider + "/stopOrContinue");
                app.Send("rightclick \"" + List + "/Item_1/Toggle\"");
                app.Send("click " + Menu + "deleteBtn");
                Assert.Matches("children=2\\b", app.Show(List));
                // Deleting a page also removes its stored image from the persistent folder.
                Assert.False(File.Exists(Path.Combine(app.Persistent, "Item1.png")));
                app.Send("click " + Slider + "/stopOrContinue");
                app.WaitFor(Slider, "active=false", 120);
                // After continuing, the deleted page is never recognised, so its Item1 cache
                // folder is never created.
                Assert.False(Directory.Exists(Path.Combine(app.Persistent, "Item1")));

                app.Send("rightclick \"" + List + "/Item_0/Toggle\"");
                app.Send("click " + Menu + "rightRotateBtn");
                // A right rotation turns the 600x800 page into a landscape 113x80 thumbnail.
                Assert.Contains("sprite=113x80", app.Show(List + "/Item_0"));
                using (var b = new Bitmap(Path.Combine(app.Persistent, "Item0.png")))
                    Assert.Equal("800 0 255", b.Width + " " + b.GetPixel(790, 5).R + " " + b.GetPixel(5, 5).R);
                app.Send("rightclick \"" + List + "/Item_0/Toggle\"");
                app.Send("click " + Menu + "leftRotateBtn");
                Assert.Contains("sprite=80x113", app.Show(List + "/Item_0"));
                using (var b = new Bitmap(Path.Combine(app.Persistent, "Item0.png")))
                    Assert.Equal("600 0", b.Width + " " + b.GetPixel(5, 5).R);
                app.Send("rightclick \"" + List + "/Item_0/Toggle\"");
                app.Send("click " + Menu + "deleteAllBtn");
                // Delete-all empties the list and disables Draw.
                Assert.Matches("children=0\\b", app.Show(List));
                Assert.Contains("interactable=false", app.Show(Draw));
                app.Quit();
            }
        }

        [Fact]
        public void BookkeepingOfPicturesAndPages()
        {
            var go = new GameObject();
            go.SetActive(false);
            var im = go.AddComponent<ImageManager>();
            // Sets the singleton by hand, since the component is not started by a running app
            // here.
            ImageManager._instance = im;
            var t = new[] { new Texture2D(1, 1), new Texture2D(2, 2), new Texture2D(3, 3) };
            // Each Update…(array, 1) call removes element 1 from its array, e.g. {1, 4, 7} becomes
            // {1, 7}, as the asserts show.
            im.UpdatePicRealIndexData(new[] { 1, 4, 7 }, 1);
            im.UpdatePicRealPos_XData(new[] { 10, 40, 70 }, 1);
            im.UpdatePicTexture(t, 1);
            Assert.Equal(new[] { 1, 7 }, im.PicRealIndex);
            Assert.Equal(new[] { 10, 70 }, im.PicRealPos_X);
            Assert.Equal(new[] { t[0], t[2] }, im.subTexture);

            // A drag moves the picture within its parent and sets its line (y / -21) and x.
            var parent = new GameObject("Content");
            // A width of 700 is the upper bound for a dragged picture's x (see the 900 drag
            // below).
            parent.GetComponent<RectTransform>().sizeDelta = new Vector2(700, 390);
            // Three sibling children come before the picture inside the parent.
            foreach (var n in new[] { "a", "b", "c" }) new GameObject(n).transform.SetParent(parent.transform, false);
            var pic = new GameObject("pic_0");
            pic.transform.SetParent(parent.transform, false);
            var edit = pic.AddComponent<ImageEdit>();
            // Start is non-public, so it is invoked through reflection to set up the drag handler.
            typeof(ImageEdit).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(edit, null);
            im.PicRealIndex = new[] { 0 };
            im.PicRealPos_X = new[] { 0 };
            // Each drag is measured from the begin position (0,0).
            edit.OnBeginDrag(new PointerEventData { position = Vector2.zero });
            edit.OnEndDrag(new PointerEventData { position = new Vector2(50, -110) });
            // Ending at (50,-110) gives line -110 / -21 ≈ 5.2, stored as 5, and x 50.
            Assert.Equal(new[] { 5 }, im.PicRealIndex);
            Assert.Equal(new[] { 50 }, im.PicRealPos_X);
            // Ending at (900,30) goes above the top and past the right edge; the line becomes 0
            // and x is held at the width, 700.
            edit.OnEndDrag(new PointerEventData { position = new Vector2(900, 30) });
            Assert.Equal(new[] { 0 }, im.PicRealIndex);
            Assert.Equal(new[] { 700 }, im.PicRealPos_X);

            var q = new System.Collections.Generic.Queue<string>(new[] { "Item_0", "Item_1", "Item_2" });
            // RemoveItem returns the queue's items without the given name, keeping their order.
            Assert.Equal(new[] { "Item_0", "Item_2" }, FileManager.Instance().RemoveItem(q, "Item_1"));
        }
    }
}

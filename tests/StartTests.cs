/*
 * Checks the app's first start without a service: the login page shows, the phone number is
 * validated locally, and at quit the page cache is removed while prefs remain. A second test
 * starts the app through its launcher and checks it runs from its own folder.
 */
using System.IO;
using Xunit;

namespace HMScanner.Tests
{
    public class StartTests
    {
        const string Login = "Panel/MainPage/loginPanel";

        [Fact]
        public void StartShowsTheLoginPageAndChecksThePhoneNumber()
        {
            using (var app = new App(null))
            {
                Assert.Contains("active=true", app.Show(Login));
                // A five-digit number fails the phone check before any request is made, so no
                // service is needed.
                app.Send("type " + Login + "/bg/phoneNum 12345");
                app.Send("click " + Login + "/bg/getcodeBtn");
                Assert.Contains("text=\"请检查手机号是否正确！\"", app.Show("Panel/SuccessToast/Text"));
                Assert.Contains("active=true", app.Show("Panel/SuccessToast"));
                app.Quit();
                // OnDestroy ran at quit: the page cache is gone and the prefs outlive it.
                Assert.False(Directory.Exists(app.Persistent));
                // The install flag is recorded in prefs at the first start.
                Assert.Contains("install\t1", app.Prefs);
            }
        }

        [Fact]
        public void TheLauncherStartsTheProgramFromItsOwnFolder()
        {
            using (var app = new App(null, launcher: true))
            {
                Assert.Contains("active=true", app.Show(Login));
                // No folder named after a drive letter appears under the root, so no Windows-style
                // path was created as a relative directory.
                Assert.False(Directory.Exists(Path.Combine(app.Root, "C:")));
                app.Send("quit");
            }
        }
    }
}

/*
 * Checks that a colour picked in the native colour dialog tints the titles and is restored from
 * prefs at the next start. The test runs the app on its own Xvfb display, and Choose drives the
 * dialog with xdotool clicks at offsets from the dialog window's corner.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace HMScanner.Tests
{
    public class SkinColourTests
    {
        const string Red = "color=RGBA(1, 0, 0, 1)";

        [Fact]
        public void TheChosenColourPaintsTheTitlesAndComesBackAtTheNextStart()
        {
            // This picks a random display from :60 to :89 so parallel runs are less likely to
            // share a server. The one-second sleep gives Xvfb time to start before the app
            // connects.
            string display = ":" + new Random().Next(60, 90);
            using (new Proc("Xvfb", display + " -screen 0 1280x800x24", "/"))
            {
                Environment.SetEnvironmentVariable("DISPLAY", display);
                Thread.Sleep(1000);
                using (var app = new App(null))
                {
                    Choose(app, 14, 54, 37, 283); // red, OK
                    Assert.Contains(Red, app.Show("Panel/MainPage/Top"));
                    Assert.Contains(Red, app.Show("Panel/NetWorkToast/skinTitle"));
                    app.Quit();
                    // The colour is saved at quit as comma-separated red, green and blue.
                    Assert.Contains("SkinColor\t1,0,0", app.Prefs);
                    app.Start();
                    Assert.Contains(Red, app.Show("Panel/CapturePanel/FormulaResult/bg/skinTitle"));
                    // Cancelling the dialog keeps the saved red colour.
                    Choose(app, 40, 54, 110, 283); // yellow, Cancel
                    Assert.Contains(Red, app.Show("Panel/MainPage/Top"));
                    app.Quit();
                }
            }
        }

        /// <summary>Clicks the skin button, then a person's clicks (x, y in the colour dialog) with xdotool.</summary>
        static void Choose(App app, params int[] clicks)
        {
            app.Send("click Panel/Title/skin");
            string window = "";
            // This polls up to 50 times at 200 ms, about 10 seconds, for a window named exactly
            // Color.
            for (int i = 0; i < 50 && window == ""; i++, Thread.Sleep(200)) window = Xdotool("search --name ^Color$").Trim();
            // With --shell, geometry comes back as KEY=VALUE lines. They are parsed into integers
            // so X and Y can offset each click.
            var at = Xdotool("getwindowgeometry --shell " + window).Split('\n').Where(l => l.Contains('=')).ToDictionary(l => l.Split('=')[0], l => int.Parse(l.Split('=')[1]));
            // Clicks come in x, y pairs, so an odd count runs past the array's end.
            for (int i = 0; i < clicks.Length; i += 2)
            {
                Xdotool("mousemove " + (at["X"] + clicks[i]) + " " + (at["Y"] + clicks[i + 1]) + " click 1");
                // The pause lets the dialog react before the next click.
                Thread.Sleep(500);
            }
        }

        static string Xdotool(string args)
        {
            var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Standard output is read to the end before waiting for exit, so a full pipe cannot
            // stall the process.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }
}

/*
 * Checks that Program.Main shows a WebView window with the expected title, a 1280x720 default size
 * and the expected start URI, sets WEBKIT_DISABLE_COMPOSITING_MODE to 1, and returns once that
 * window is closed.
 */
using System;
using Gtk;
using WebKit;
using Xunit;

namespace Thambaa_Linux.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainOpensTheLabsWindowAndReturnsOnceItIsClosed()
        {
            string title = null, uri = null;
            int width = 0, height = 0;
            bool forced = false;
            // Both timeouts run inside the main loop that Main starts.
            GLib.Timeout.Add(500, () =>
            {
                Window win = Array.Find(Window.ListToplevels(), w => w.Child is WebView);
                title = win.Title;
                win.GetDefaultSize(out width, out height);
                uri = ((WebView)win.Child).Uri;
                win.Close(); // a delete event, as the window manager sends on a user's close
                return false;
            });
            // If Main is still running after 20 seconds, this quits its loop and sets forced, so a
            // Main that ignores the close fails the test instead of hanging.
            uint guard = GLib.Timeout.Add(20000, () => { forced = true; Application.Quit(); return false; });

            Program.Main();

            Assert.False(forced, "Main kept running after the window was closed");
            // Removes the guard, which has not fired, so it cannot quit a later main loop.
            GLib.Source.Remove(guard);
            Assert.Equal("1", Environment.GetEnvironmentVariable("WEBKIT_DISABLE_COMPOSITING_MODE"));
            Assert.Equal("Thambaa Labs", title);
            Assert.Equal((1280, 720), (width, height));
            Assert.Equal("https://academy.example/labs/login/index.html", uri);
        }
    }
}

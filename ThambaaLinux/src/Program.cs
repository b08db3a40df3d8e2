/*
 * Shows a fixed login page in a single WebKit view inside a maximized GTK window, and ends the GTK
 * main loop when the window closes.
 */
using System;
using Gtk;
using WebKit; // Requires WebKitGtkSharp NuGet package

namespace Thambaa_Linux
{
    public class Program
    {
        public static void Main()
        {
            // Set before GTK and WebKit start, so WebKit reads it when the view is created.
            Environment.SetEnvironmentVariable("WEBKIT_DISABLE_COMPOSITING_MODE", "1");

            Application.Init();

            Window win = new Window("Thambaa Labs");
            win.SetDefaultSize(1280, 720);
            win.Maximize(); // Maximize on open

            WebView web = new WebView();
            web.LoadUri("https://academy.example/labs/login/index.html");

            win.Add(web);
            // Without this handler, closing the window would leave Application.Run blocking.
            win.DeleteEvent += (sender, args) => { Application.Quit(); };
            
            win.ShowAll();
            Application.Run();
        }
    }
}

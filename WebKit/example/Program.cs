/*
 * The extern alias makes WebKit here resolve to the WebKitGtkSharp assembly. Main runs three
 * independent steps: the script is freed by its using block, the sheet is left alone, and the
 * navigation snapshot and its request and URI are freed by hand once the copy has been taken.
 */
extern alias WebKitGtkSharp;

using System;
using System.Runtime.InteropServices;
using WebKitGtkSharp::WebKit;

namespace WebKit.Example
{
    /// <summary>
    /// Builds a user script and a user style sheet and prints what came back, then takes a managed
    /// copy of a navigation action snapshot and prints its fields. No window is opened.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string[] allow = { "https://academy.example/labs/*" }, block = { "https://academy.example/labs/admin/*" };
            // The using block disposes the script only after the print, so Owned is read while the
            // wrapper still holds the native script.
            using (var script = new UserScript("document.title += ' (labs)';", UserContentInjectedFrames.TopFrame,
                UserScriptInjectionTime.End, allow, block))
                Console.WriteLine($"user script: owned {script.Owned}, allow [{string.Join(", ", allow)}], block [{string.Join(", ", block)}]");

            string[] styled = { "https://academy.example/*" };
            UserStyleSheet sheet = UserStyleSheet.NewForWorld("body { margin: 0; }", UserContentInjectedFrames.AllFrames,
                UserStyleLevel.User, "labs", styled, null);
            // The cast to GLib.Value and back round-trips the boxed sheet, and Equals compares the
            // result with the original.
            Console.WriteLine($"user style sheet {UserStyleSheet.GType}: boxed and back {sheet.Equals((UserStyleSheet)(GLib.Value)sheet)}, allow [{string.Join(", ", styled)}]");

            IntPtr uri = Marshal.StringToHGlobalAnsi("https://academy.example/labs/login/index.html");
            IntPtr request = new WKURIRequest { Uri = uri }.StructToPtr();
            IntPtr snapshot = new WKNavigationAction { NavigationType = WebKitNavigationType.LinkClicked, MouseButton = 1,
                Request = request, IsUserGesture = true }.StructToPtr();
            // The copy must be taken before the three frees below, because it duplicates the
            // request and its URI while they still exist. Afterwards it holds its own request and
            // URI string, which are read after the frees.
            WKNavigationAction copy = WKNavigationAction.CreateManagedCopy(snapshot);
            WKURIRequest.FreePtr(request);
            Marshal.FreeHGlobal(uri);
            WKNavigationAction.FreePtr(snapshot);
            Console.WriteLine($"navigation action copy: {copy.NavigationType}, button {copy.MouseButton}, modifiers {copy.Modifiers}, " +
                $"user gesture {copy.IsUserGesture}, redirect {copy.IsRedirect}, request URI {Marshal.PtrToStringAnsi(WKURIRequest.PtrToStruct(copy.Request).Uri)}");
            // Dispose releases the copy's own request and URI string, which the frees above did
            // not touch.
            copy.Dispose();
        }
    }
}

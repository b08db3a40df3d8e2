/*
 * Tests the WebKit bindings against a running GTK. The static constructor initializes GTK once,
 * and RunUntil pumps the default main context until a condition holds or 15 seconds pass.
 * TitleAfterLoading loads HTML into a fresh WebView with a user script added, so the final title
 * shows whether the script ran. The other tests cover the handling of caller arrays, style sheet
 * boxing, GType names, signal dispatch, the ownership of managed navigation action copies, and
 * reading a live decision's action through the imported functions.
 */
extern alias WebKitGtkSharp;

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using WebKitGtkSharp::WebKit;
using Xunit;

// GTK is not thread-safe: the tests that touch it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebKit.Tests;

public class WebKitTests
{
    /// <summary>
    /// Imported directly so a test can add a script to a WebView's content manager and fetch a
    /// decision's navigation action from the native library.
    /// </summary>
    [DllImport(Library.Webkit)]
    static extern void webkit_user_content_manager_add_script(IntPtr manager, IntPtr script);

    [DllImport(Library.Webkit)]
    static extern IntPtr webkit_navigation_policy_decision_get_navigation_action(IntPtr decision);

    /// <summary>
    /// Lets a test emit user-message-received itself with a chosen message; handled receives the
    /// signal's boolean return value.
    /// </summary>
    [DllImport("libgobject-2.0.so.0")]
    static extern void g_signal_emit_by_name(IntPtr instance, string signal, IntPtr message, out bool handled);

    /// <summary>
    /// Mirrors glibc's struct mallinfo2 field for field, though only Uordblks, the bytes in
    /// allocated blocks, is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct MallInfo { public nuint Arena, Ordblks, Smblks, Hblks, Hblkhd, Usmblks, Fsmblks, Uordblks, Fordblks, Keepcost; }

    [DllImport("libc.so.6")]
    static extern MallInfo mallinfo2();

    /// <summary>
    /// Runs before the first test in the class, so every WebView is created after GTK is
    /// initialized.
    /// </summary>
    static WebKitTests() => Gtk.Application.Init();

    static void RunUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        // Iteration(false) does not block, so when nothing was dispatched the loop sleeps 5 ms
        // instead of spinning. On timeout it returns silently and leaves the following assert to
        // fail.
        while (!done() && clock.ElapsedMilliseconds < 15000)
            if (!GLib.MainContext.Iteration(false))
                Thread.Sleep(5);
    }

    // The page's load event, which comes after the user scripts, ends the title with a dot.
    static string TitleAfterLoading(UserScript script, string baseUri)
    {
        var web = new WebView();
        webkit_user_content_manager_add_script(web.UserContentManager.Handle, script.Handle);
        web.LoadHtml("<title>plain</title><body onload=\"document.title += '.'\">", baseUri);
        // With the script, the title goes from 'injected' to 'injected.'; without it, it ends as
        // 'plain.'.
        RunUntil(() => web.Title?.EndsWith('.') == true);
        string title = web.Title;
        web.Destroy();
        return title;
    }

    [Fact]
    public void UserScriptRunsWhereTheAllowListMatchesAndNotWhereTheBlockListDoes()
    {
        string pattern = "http://allowed.example/*";
        string[] allow = { pattern }, block = { "http://allowed.example/blocked/*" };
        var script = new UserScript("document.title = 'injected';", UserContentInjectedFrames.AllFrames,
            UserScriptInjectionTime.End, allow, block);
        Assert.Equal(new[] { pattern }, allow);
        // allow keeps equal text, but its element is no longer the pattern string object, so the
        // constructor wrote into the array it was given.
        Assert.NotSame(pattern, allow[0]);
        Assert.Equal(new[] { "http://allowed.example/blocked/*" }, block);

        Assert.Equal("injected.", TitleAfterLoading(script, "http://allowed.example/page.html"));
        // The block pattern matches this URI, so the script is skipped even though the allow
        // pattern also matches.
        Assert.Equal("plain.", TitleAfterLoading(script, "http://allowed.example/blocked/page.html"));

        Assert.True(script.Owned);
        script.Dispose();
        Assert.False(script.Owned);
        // A second Dispose after ownership is released must not throw; the next line covers the
        // overload with a world name and null lists.
        script.Dispose();
        new UserScript("", UserContentInjectedFrames.TopFrame, UserScriptInjectionTime.Start, "world", null, null).Dispose();
    }

    [Fact]
    public void StyleSheetsAreBuiltFromListsAndComeBackFromAGLibValue()
    {
        string pattern = "http://styled.example/*";
        string[] allow = { pattern }, block = { "http://plain.example/*", "http://other.example/*" };
        UserStyleSheet sheet = UserStyleSheet.New("body { color: red; }", UserContentInjectedFrames.AllFrames,
            UserStyleLevel.User, allow, block);
        UserStyleSheet.NewForWorld("p { margin: 0; }", UserContentInjectedFrames.TopFrame, UserStyleLevel.Author,
            "world", allow, null);
        Assert.Equal(new[] { pattern }, allow);
        Assert.NotSame(pattern, allow[0]);
        Assert.Equal(new[] { "http://plain.example/*", "http://other.example/*" }, block);
        // Wrapping a null handle must give the Zero value.
        Assert.Equal(UserStyleSheet.Zero, UserStyleSheet.New(IntPtr.Zero));

        GLib.Value boxed = (GLib.Value)sheet;
        Assert.Equal(sheet, (UserStyleSheet)boxed);
    }

    [Fact]
    public void GTypeLookupsNameTheirNativeTypes()
    {
        // Each getter's ToString gives the name of the native type it was registered as.
        Assert.Equal("WebKitUserMessageError", UserMessageErrorGType.GType.ToString());
        Assert.Equal("WebKitUserScriptInjectionTime", UserScriptInjectionTimeGType.GType.ToString());
        Assert.Equal("WebKitUserStyleLevel", UserStyleLevelGType.GType.ToString());
        Assert.Equal("WebKitUserScript", UserScript.GType.ToString());
    }

    [Fact]
    public void UserMessageHandlerGetsTheEmittedMessage()
    {
        var web = new WebView();
        string received = null;
        // Connected by name with an explicit args type, so the handler receives
        // UserMessageReceivedArgs built from the signal's parameters.
        web.AddSignalHandler("user-message-received",
            new EventHandler<UserMessageReceivedArgs>((o, args) => received = args.Message.Name),
            typeof(UserMessageReceivedArgs));
        g_signal_emit_by_name(web.Handle, "user-message-received", new UserMessage("ping", null).Handle, out _);
        Assert.Equal("ping", received);
        web.Destroy();
    }

    [Fact]
    public void ManagedCopyOwnsItsRequestAndUriUntilDisposed()
    {
        IntPtr uri = Marshal.StringToHGlobalAnsi("http://nav.example/next");
        IntPtr request = new WKURIRequest { Uri = uri }.StructToPtr();
        IntPtr source = new WKNavigationAction {
            NavigationType = WebKitNavigationType.Reload, MouseButton = 2, Modifiers = 4,
            Request = request, IsUserGesture = true, IsRedirect = true }.StructToPtr();

        WKNavigationAction copy = WKNavigationAction.CreateManagedCopy(source);
        Assert.Equal((WebKitNavigationType.Reload, 2u, 4u, true, true),
            (copy.NavigationType, copy.MouseButton, copy.Modifiers, copy.IsUserGesture, copy.IsRedirect));
        // The copy holds a new request and a new URI string, not the source's pointers.
        Assert.NotEqual(request, copy.Request);
        IntPtr copiedUri = WKURIRequest.PtrToStruct(copy.Request).Uri;
        Assert.NotEqual(uri, copiedUri);
        Assert.Equal("http://nav.example/next", Marshal.PtrToStringAnsi(copiedUri));
        copy.Dispose();
        // Dispose zeroes Request, and the second call that follows must not throw.
        Assert.Equal(IntPtr.Zero, copy.Request);
        copy.Dispose();
        // Disposing a copy frees its URI string too: 100000 copies leave no megabytes in use.
        long inUse = (long)mallinfo2().Uordblks;
        // If each copy leaked even its 24-byte URI string, 100000 copies would add about 2400000
        // bytes, above the 1000000 bound.
        for (int i = 0; i < 100000; i++)
            WKNavigationAction.CreateManagedCopy(source).Dispose();
        Assert.True((long)mallinfo2().Uordblks - inUse < 1000000);

        // A zero Request copies to a zero Request, and a request with no URI copies to one with no
        // URI.
        IntPtr bare = new WKNavigationAction { NavigationType = WebKitNavigationType.Other }.StructToPtr();
        Assert.Equal(IntPtr.Zero, WKNavigationAction.CreateManagedCopy(bare).Request);
        IntPtr noUri = WKURIRequest.CreateManagedCopy(new WKURIRequest().StructToPtr());
        Assert.Equal(IntPtr.Zero, WKURIRequest.PtrToStruct(noUri).Uri);
        // Frees each native block the test made by hand; the copies in the loop were already
        // disposed.
        WKNavigationAction.FreePtr(source);
        WKNavigationAction.FreePtr(bare);
        WKURIRequest.FreePtr(request);
        WKURIRequest.FreePtr(noUri);
        Marshal.FreeHGlobal(uri);
    }

    [Fact]
    public void NativeCallsReadTheNavigationActionOfARealDecision()
    {
        var web = new WebView();
        WebKitNavigationType type = WebKitNavigationType.LinkClicked;
        string uri = null;
        // These start values differ from the expected ones, so the asserts prove that the handler
        // overwrote them.
        uint button = 1, modifiers = 1;
        bool gesture = true, redirect = true;
        // ConnectBefore runs this ahead of the default handler, so it can ignore the navigation
        // and set RetVal to true to end handling.
        web.DecidePolicy += [GLib.ConnectBefore] (o, args) =>
        {
            if (args.DecisionType != PolicyDecisionType.NavigationAction)
                return;
            IntPtr action = webkit_navigation_policy_decision_get_navigation_action(args.Decision.Handle);
            // Reads every field from a copy and then frees it, exercising copy and free along with
            // each getter.
            IntPtr copy = WebKitNavigationActionMethods.webkit_navigation_action_copy(action);
            type = WebKitNavigationActionMethods.webkit_navigation_action_get_navigation_type(copy);
            button = WebKitNavigationActionMethods.webkit_navigation_action_get_mouse_button(copy);
            modifiers = WebKitNavigationActionMethods.webkit_navigation_action_get_modifiers(copy);
            uri = ((URIRequest)GLib.Object.GetObject(WebKitNavigationActionMethods.webkit_navigation_action_get_request(copy))).Uri;
            gesture = WebKitNavigationActionMethods.webkit_navigation_action_is_user_gesture(copy);
            redirect = WebKitNavigationActionMethods.webkit_navigation_action_is_redirect(copy);
            WebKitNavigationActionMethods.webkit_navigation_action_free(copy);
            // Ignoring the decision stops the load; RunUntil waits only for uri to be set.
            args.Decision.Ignore();
            args.RetVal = true;
        };
        web.LoadUri("http://nav.example/start");
        RunUntil(() => uri != null);
        // A plain LoadUri counts as Other, with no mouse button, no modifiers, no user gesture and
        // no redirect.
        Assert.Equal(WebKitNavigationType.Other, type);
        Assert.Equal("http://nav.example/start", uri);
        Assert.Equal((0u, 0u), (button, modifiers));
        Assert.False(gesture || redirect);
        web.Destroy();
    }
}

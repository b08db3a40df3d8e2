/*
 * Declares P/Invoke entry points for WebKit navigation-action functions, each taking an opaque
 * native pointer, plus the managed enum that the navigation type maps onto. Callers query fields
 * one at a time from the native object. webkit_navigation_action_copy returns a new native object
 * that webkit_navigation_action_free releases.
 */
using System;
using System.Runtime.InteropServices;

namespace WebKit {
    public static class WebKitNavigationActionMethods {
        /// <summary>
        /// Every import binds to the exact library soname in Library.Webkit with Cdecl.
        /// Loading fails on systems that ship only a different soname.
        /// </summary>
        [DllImport(Library.Webkit, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr webkit_navigation_action_copy(IntPtr navigation);

        [DllImport(Library.Webkit, CallingConvention = CallingConvention.Cdecl)]
        public static extern void webkit_navigation_action_free(IntPtr navigation);

        [DllImport(Library.Webkit, CallingConvention = CallingConvention.Cdecl)]
        public static extern WebKitNavigationType webkit_navigation_action_get_navigation_type(IntPtr navigation);

        /// <summary>
        /// Returns the mouse button number; WebKit reports zero when the action did not come from a
        /// mouse click.
        /// </summary>
        [DllImport(Library.Webkit, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint webkit_navigation_action_get_mouse_button(IntPtr navigation);

        /// <summary>
        /// Returns the native bitmask of modifier keys held when the action started.
        /// </summary>
        [DllImport(Library.Webkit, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint webkit_navigation_action_get_modifiers(IntPtr navigation);

        /// <summary>
        /// The returned pointer is a native request handle, not a WKURIRequest block allocated by
        /// this code, and nothing in this class frees it.
        /// </summary>
        [DllImport(Library.Webkit, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr webkit_navigation_action_get_request(IntPtr navigation);

        [DllImport(Library.Webkit, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool webkit_navigation_action_is_user_gesture(IntPtr navigation);

        [DllImport(Library.Webkit, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool webkit_navigation_action_is_redirect(IntPtr navigation);
    }

    /// <summary>
    /// Values are set explicitly to line up with the integers returned by
    /// webkit_navigation_action_get_navigation_type. An integer outside 0 to 5 still converts to
    /// this type but matches no member.
    /// </summary>
    public enum WebKitNavigationType {
        LinkClicked = 0,
        FormSubmitted = 1,
        BackForward = 2,
        Reload = 3,
        FormResubmitted = 4,
        Other = 5,
    }
}

/*
 * Mirrors a native navigation action as a sequential struct so it can be marshaled field by field.
 * CreateManagedCopy deep-copies one from unmanaged memory, so its request and URI live in HGlobal
 * blocks that Dispose later releases.
 */
using System;
using System.Runtime.InteropServices;

namespace WebKit {
    [StructLayout(LayoutKind.Sequential)]
    public struct WKNavigationAction {
        public WebKitNavigationType NavigationType;
        public uint MouseButton;
        public uint Modifiers;
        public IntPtr Request; // Pointer to WKURIRequest
        /// <summary>
        /// Each bool is marshaled as a single byte rather than the default four-byte Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool IsUserGesture;
        [MarshalAs(UnmanagedType.I1)]
        public bool IsRedirect;

        public static WKNavigationAction PtrToStruct(IntPtr ptr) {
            return Marshal.PtrToStructure<WKNavigationAction>(ptr);
        }

        /// <summary>
        /// The caller owns the returned block and releases it with FreePtr; fDeleteOld is false
        /// because the block is freshly allocated.
        /// </summary>
        public IntPtr StructToPtr() {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf<WKNavigationAction>());
            Marshal.StructureToPtr(this, buffer, false);
            return buffer;
        }

        public static void FreePtr(IntPtr ptr) {
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Only the request pointer is replaced; a zero pointer stays zero, so Dispose then has
        /// nothing to free.
        /// </summary>
        public static WKNavigationAction CreateManagedCopy(IntPtr ptr) {
            var action = PtrToStruct(ptr);
            if (action.Request != IntPtr.Zero) {
                action.Request = WKURIRequest.CreateManagedCopy(action.Request);
            }
            return action;
        }

        /// <summary>
        /// Releases the two HGlobal blocks that CreateManagedCopy allocates, the URI string first
        /// and then the request struct, and zeroes the field so a second call skips them.
        /// </summary>
        public void Dispose() {
            if (Request != IntPtr.Zero) {
                Marshal.FreeHGlobal(WKURIRequest.PtrToStruct(Request).Uri);
                WKURIRequest.FreePtr(Request);
                Request = IntPtr.Zero;
            }
        }
    }
}

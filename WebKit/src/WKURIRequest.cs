/*
 * Wraps a request holding one C string pointer, and can clone it, string included, into fresh
 * HGlobal memory.
 */
using System;
using System.Runtime.InteropServices;

namespace WebKit {
    [StructLayout(LayoutKind.Sequential)]
    public struct WKURIRequest {
        public IntPtr Uri; // const char*

        public static WKURIRequest PtrToStruct(IntPtr ptr) {
            return Marshal.PtrToStructure<WKURIRequest>(ptr);
        }

        /// <summary>
        /// The returned block belongs to the caller and is freed with FreePtr, which leaves the Uri
        /// string allocated.
        /// </summary>
        public IntPtr StructToPtr() {
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf<WKURIRequest>());
            Marshal.StructureToPtr(this, buffer, false);
            return buffer;
        }

        public static void FreePtr(IntPtr ptr) {
            Marshal.FreeHGlobal(ptr);
        }

        public static IntPtr CreateManagedCopy(IntPtr ptr) {
            var request = PtrToStruct(ptr);
            if (request.Uri != IntPtr.Zero) {
                // The string is read as ANSI up to its terminating NUL and reallocated, so the
                // copy no longer points into the source memory.
                var uriStr = Marshal.PtrToStringAnsi(request.Uri);
                request.Uri = Marshal.StringToHGlobalAnsi(uriStr);
            }
            // Since we are returning an opaque pointer, we allocate a new struct
            return request.StructToPtr();
        }
    }
}

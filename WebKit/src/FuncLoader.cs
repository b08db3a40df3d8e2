namespace WebKit {

	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Looks up a native function in a loaded library and wraps it in a delegate. A missing symbol
	/// throws EntryPointNotFoundException.
	/// </summary>
	internal static class FuncLoader {
		public static IntPtr GetProcAddress (IntPtr library, string function)
		{
			return NativeLibrary.GetExport (library, function);
		}

		public static T LoadFunction<T> (IntPtr procAddress)
		{
			return Marshal.GetDelegateForFunctionPointer<T> (procAddress);
		}
	}
}

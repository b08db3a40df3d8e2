namespace WebKit {

	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Loads a native library by name and returns its handle. Loading an already loaded library
	/// returns the same handle.
	/// </summary>
	internal static class GLibrary {
		public static IntPtr Load (string library)
		{
			return NativeLibrary.Load (library);
		}
	}
}

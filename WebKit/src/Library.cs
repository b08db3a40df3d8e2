namespace WebKit {

	/// <summary>
	/// Names the native library that the GType getters and constructors load, and that
	/// WebKitNavigationActionMethods imports from.
	/// </summary>
	internal static class Library {
		public const string Webkit = "libwebkit2gtk-4.0.so.37";
	}
}

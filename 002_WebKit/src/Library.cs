namespace WebKit {

	/// <summary>
	/// Names the native libraries that the GType getters and native calls are bound to.
	/// </summary>
	internal static class Library {
		public const string Webkit = "libwebkit2gtk-4.0.so.37";
	}
}

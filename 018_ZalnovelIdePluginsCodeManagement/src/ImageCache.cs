namespace Zalnovel.Ide.Plugins.CodeManagement {
	using System;
	using System.Collections.Generic;
	using System.Windows.Media.Imaging;

	/// <summary>
	/// Loads each pack URI image once and hands out the same frozen image afterwards.
	/// </summary>
	public static class ImageCache {
		static readonly Dictionary<string, BitmapImage> FImages = new Dictionary<string, BitmapImage>();

		public static BitmapImage LoadImage(string uri) {
			BitmapImage image;
			if (!FImages.TryGetValue(uri, out image)) {
				image = new BitmapImage(new Uri(uri));
				image.Freeze();
				FImages[uri] = image;
			}
			return image;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CyroRen.Utils
{
	/// <summary>
	/// Small (16x16) images for file names: one image per distinct file extension, added the first time the extension is asked for.
	/// The images are blank placeholders drawn in code.
	/// </summary>
	public static class WelrinorUtil_AssetIcons
	{
		private static ImageList mSmallImages;
		private static Dictionary<string, int> mExtensionIndexes;

		/// <summary>
		/// Creates the image list (once).
		/// </summary>
		public static void Initialize()
		{
			if (mSmallImages != null)
				return;

			mSmallImages = new ImageList();
			mSmallImages.ColorDepth = ColorDepth.Depth32Bit;
			mSmallImages.ImageSize = new Size(16, 16);
			mExtensionIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		}

		public static ImageList SmallImages
		{
			get { return mSmallImages; }
		}

		/// <summary>
		/// Index in SmallImages of the image for the file's extension.
		/// </summary>
		public static int GetFileIconIndex(string filename)
		{
			string extension = Path.GetExtension(filename);
			int index;
			if (!mExtensionIndexes.TryGetValue(extension, out index))
			{
				index = mSmallImages.Images.Count;
				mSmallImages.Images.Add(extension, new Bitmap(16, 16));
				mExtensionIndexes.Add(extension, index);
			}
			return index;
		}
	}
}

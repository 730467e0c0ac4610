/*
 * Writes PNG and ICO files into the Image folder under AppData and checks that ImageLoader reads
 * images from files, embedded resources and base64 text. It also checks the 16×16 placeholder for
 * missing names, mirroring, icon reuse, and that Reflection.GetImageLocationString stores small
 * images inline but writes large ones to files.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Solvelin.Ace.UI;
using Solvelin.Ace.Util;
using Xunit;

namespace Mzi.Tests
{
	public class ImageTests : TestBase
	{
		/// <summary>
		/// Disposes the Graphics but returns the bitmap for the caller to use.
		/// </summary>
		private static Bitmap Filled(Color colour, int size)
		{
			var bmp = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bmp))
				g.Clear(colour);
			return bmp;
		}

		/// <summary>
		/// A fixed seed gives the same pixels on every run. Random colours barely compress, so
		/// these serve as the large images.
		/// </summary>
		private static Bitmap Noise(int seed)
		{
			var random = new Random(seed);
			var bmp = new Bitmap(64, 64);
			for (int x = 0; x < 64; x++)
				for (int y = 0; y < 64; y++)
					bmp.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
			return bmp;
		}

		private static string WriteImage(string name, Bitmap bmp)
		{
			// The folder is created first because Bitmap.Save does not create missing folders.
			string folder = Path.Combine(AppData, "Image");
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, name);
			bmp.Save(path, ImageFormat.Png);
			return path;
		}

		[Fact]
		public void ImagesLoadFromTheImageFolderBase64AndPlaceholders()
		{
			WriteImage("blue.png", Filled(Color.Blue, 4));

			Image file = ImageLoader.Load("blue.png");
			// A resource name followed by ";Mzi" is expected to load the embedded blue image.
			Image resource = ImageLoader.Load("Solvelin.Ace.UI.Resources.blue.png;Mzi");
			Image decoded = ImageLoader.Load(ImageLoader.ConvertToBase64(Filled(Color.Lime, 3)));
			// A missing file is expected to give a 16×16 placeholder whose Tag is the requested
			// name. LoadOrNull gives null instead.
			Image missing = ImageLoader.Load("no-such-image.png");

			Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)file).GetPixel(1, 1).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)resource).GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.Lime.ToArgb(), ((Bitmap)decoded).GetPixel(2, 2).ToArgb());
			Assert.Equal(new Size(16, 16), missing.Size);
			Assert.Equal("no-such-image.png", missing.Tag);
			Assert.Null(ImageLoader.LoadOrNull("still-no-such-image.png"));
			Assert.Equal(new Size(16, 16), ImageLoader.GetImageForType(typeof(DrawStyle)).Size);
			Assert.Equal(8, ImageLoader.GetImageForObject(new DrawStyle()).Width);

			// A 2×2 red image whose pixel (1,0) is blue. Mirroring is expected to move that blue
			// pixel to (0,0).
			Bitmap halves = Filled(Color.Red, 2);
			halves.SetPixel(1, 0, Color.Blue);
			WriteImage("halves.png", halves);
			Image mirrored = ImageLoader.LoadAndRotate("halves.png", true);
			Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)mirrored).GetPixel(0, 0).ToArgb());
			// A plain Load of the same file still gives red at (0,0), so LoadAndRotate is expected
			// to leave the stored image as it was.
			Assert.Equal(Color.Red.ToArgb(), ((Bitmap)ImageLoader.Load("halves.png")).GetPixel(0, 0).ToArgb());
		}

		[Fact]
		public void IconsLoadFromTheImageFolder()
		{
			string folder = Path.Combine(AppData, "Image");
			Directory.CreateDirectory(folder);
			// The icon is built from the bitmap's HICON and saved as an ICO file.
			using (var stream = File.Create(Path.Combine(folder, "app.ico")))
				Icon.FromHandle(Filled(Color.Red, 16).GetHicon()).Save(stream);

			Icon icon = ImageLoader.LoadIcon("app.ico");

			Assert.Equal(16, icon.Width);
			// Assert.Same expects the second load to return the very same Icon instance.
			Assert.Same(icon, ImageLoader.LoadIcon("app.ico"));
			Assert.Null(ImageLoader.LoadIcon("none.ico"));
		}

		[Fact]
		public void SmallImagesAreSavedInlineAndLargeOnesEachInAFileOfItsOwn()
		{
			Bitmap small = Filled(Color.Red, 2);
			Bitmap first = Noise(1);
			Bitmap second = Noise(2);

			// The 2×2 image is expected as its base64 text. Each noise image is expected at its
			// own location, which loads back with the same pixels.
			string inline = Reflection.GetImageLocationString(small);
			string firstLocation = Reflection.GetImageLocationString(first);
			string secondLocation = Reflection.GetImageLocationString(second);

			Assert.Equal(ImageLoader.ConvertToBase64(small), inline);
			Assert.NotEqual(firstLocation, secondLocation);
			Assert.Equal(first.GetPixel(5, 5).ToArgb(), ((Bitmap)ImageLoader.Load(firstLocation)).GetPixel(5, 5).ToArgb());
			Assert.Equal(second.GetPixel(5, 5).ToArgb(), ((Bitmap)ImageLoader.Load(secondLocation)).GetPixel(5, 5).ToArgb());
		}
	}
}

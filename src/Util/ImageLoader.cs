using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.Util
{
	public static class ImageLoader
	{
		#region Event GetImageName
		/// <summary>
		/// Handlers may rewrite imageName through the ref parameter. The loader then looks up the
		/// rewritten name instead of the one passed in.
		/// </summary>
		public delegate void ImageNameEventHandler(object sender, ref string imageName);
		public static event ImageNameEventHandler GetImageName;
		#endregion Event GetImageName

		/// <summary>
		/// Plain Dictionary guarded by lock(m_LoadedImages). Every read and write of it in this
		/// class takes that lock.
		/// </summary>
		private static Dictionary<string, Image> m_LoadedImages
			= new Dictionary<string, Image>();
		private static ConcurrentDictionary<string, Icon> m_LoadedIcons
			= new ConcurrentDictionary<string, Icon>();
		private static ConcurrentDictionary<string, Cursor> m_LoadedCursors
			= new ConcurrentDictionary<string, Cursor>();
		public static string DefaultDirectory = "";
		public static string ImageDirectory = "";
		public static string AltImageDirectory = "";
		public static string Alt2ImageDirectory = "";
		public static bool Debug = false;

		/// <summary>
		/// Only drops the cache references. Images, icons and cursors already handed out are not
		/// disposed, and DefaultImage stays set.
		/// </summary>
		public static void ClearCache()
		{
			lock (m_LoadedImages)
			{
				m_LoadedImages.Clear();
			}
			m_LoadedIcons.Clear();
			m_LoadedCursors.Clear();
		}

		#region Load and help methods
		/// <summary>
		/// Never returns null for a non-empty source. An unresolvable name gets a blank 16x16
		/// bitmap, cached under the unmapped source so later calls skip the search.
		/// </summary>
		public static Image Load(string source, bool makeTransparent)
		{
			if (string.IsNullOrEmpty(source))
				return null;

			// The placeholder is cached only when both the mapped and the unmapped lookups fail.
			Image img = LoadOrNull(source, makeTransparent);
			if (img != null)
				return img;

			if (Debug)
				Lanralin.Logger.WriteVerbose("*** DEBUG *** Image not found - {0}", source);

			// Create an empty bitmap.
			img = new System.Drawing.Bitmap(16, 16);
			lock (m_LoadedImages)
			{
				m_LoadedImages[source] = img;
				img.Tag = source;
			}

			return img;
		}

		/// <summary>
		/// First tries the name after GetImageName handlers rewrote it, then the name exactly as
		/// given. Returns null if neither resolves.
		/// </summary>
		public static Image LoadOrNull(string source, bool makeTransparent = false)
		{
			if (string.IsNullOrEmpty(source))
				return null;

			Image img = Load(source, makeTransparent, true);
			if (img == null)
				img = Load(source, makeTransparent, false);
			return img;
		}

		/// <summary>
		/// Tries sources in a fixed order: cached entry, image file, base64 text, then absolute
		/// URL. The first hit is cached under the mapped name and tagged with it.
		/// </summary>
		private static System.Drawing.Image Load(string source, bool makeTransparent, bool useImageMapping)
		{
			if (useImageMapping && GetImageName != null)
				GetImageName(null, ref source);

			if (string.IsNullOrEmpty(source))
				return null;

			// The whole search runs under the cache lock, including file and network access. A
			// slow URL therefore blocks every other image lookup.
			lock (m_LoadedImages)
			{
				// A cached entry is returned as is, even the blank placeholder stored by the
				// public Load.
				if (m_LoadedImages.ContainsKey(source))
					return m_LoadedImages[source];

				Image image = LoadImageFromFile(source, makeTransparent);
				if (image != null)
				{
					m_LoadedImages[source] = image;
					image.Tag = source;
					return image;
				}

				image = LoadImageFromBase64String(source, makeTransparent);
				if (image != null)
				{
					m_LoadedImages[source] = image;
					image.Tag = source;
					return image;
				}

				// Only absolute, well-formed URIs reach the network. Relative names have already
				// failed as files and as base64.
				bool source_is_url = Uri.IsWellFormedUriString(source, UriKind.Absolute);
				if (source_is_url)
				{
					image = LoadImageFromUrl(source, makeTransparent);
					if (image != null)
					{
						m_LoadedImages[source] = image;
						image.Tag = source;
						return image;
					}
				}

				return image;
			}
		}

		///<summary>Load an image without making it transparent</summary>
		public static Image Load(string source)
		{
			return ImageLoader.Load(source, false);
		}

		///<summary>Load an image from a base64 string.</summary>
		private static Image LoadImageFromBase64String(string source, bool makeTransparent)
		{
			return ConvertFromBase64(source, makeTransparent);
		}

		private static Image LoadImageFromUrl(string source, bool makeTransparent)
		{
			Uri url;
			try
			{
				url = new Uri(source);
			}
			catch (UriFormatException ex)
			{
				Lanralin.Logger.WriteInfo("{0} is not a valid Uri ({1})", source, ex.Message);
				return null;
			}

			WebResponse response;
			Stream stream;
			try
			{
				WebRequest request = HttpWebRequest.Create(url);
				response = request.GetResponse();
				stream = response.GetResponseStream();
			}
			catch (Exception ex)
			{
				Lanralin.Logger.WriteInfo("Failed to retrieve url {0}. {1}", source, ex.Message);
				return null;
			}

			// Only ArgumentException from decoding is caught and logged. Other exceptions
			// propagate to the caller.
			Bitmap result = null;
			try
			{
				// The bitmap reads its data from the stream for as long as it lives, so the
				// response is copied into memory that stays open with it.
				MemoryStream memory = new MemoryStream();
				stream.CopyTo(memory);
				result = new Bitmap(memory);
				if (result != null)
				{
					if (makeTransparent)
					{
						// The top-left pixel's colour becomes transparent everywhere in the image,
						// not just in that corner.
						result.MakeTransparent(result.GetPixel(0, 0));
					}
				}
			}
			catch (ArgumentException ex)
			{
				Lanralin.Logger.WriteInfo("Failed to load image from url {0}. {1}", source, ex.Message);
			}
			stream.Close();
			response.Close();
			return result;
		}

		/// <summary>
		/// Maps the decoded format to a file extension. Formats not listed here (for example icon)
		/// return "dat".
		/// </summary>
		public static string GetImageFormatExtension(Image img)
		{
			System.Drawing.Imaging.ImageFormat format = img.RawFormat;
			if (format.Equals(System.Drawing.Imaging.ImageFormat.Bmp))
				return "bmp";
			if (format.Equals(System.Drawing.Imaging.ImageFormat.Gif))
				return "gif";
			if (format.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
				return "jpg";
			if (format.Equals(System.Drawing.Imaging.ImageFormat.Png))
				return "png";
			if (format.Equals(System.Drawing.Imaging.ImageFormat.Tiff))
				return "tif";
			if (format.Equals(System.Drawing.Imaging.ImageFormat.Wmf))
				return "wmf";
			if (format.Equals(System.Drawing.Imaging.ImageFormat.Emf))
				return "emf";
			return "dat";
		}

		#endregion Load and help methods

		/// <summary>
		/// Loaded lazily on first use. If "2020.png" is not found, this is Load's blank
		/// placeholder, not null.
		/// </summary>
		public static Image DefaultImage
		{
			get
			{
				if (m_DefaultImage == null)
				{
					m_DefaultImage = Load("2020.png");
				}
				return m_DefaultImage;
			}
		}

		private static Image m_DefaultImage;

		/// <summary>
		/// Mirrors horizontally in place. The argument itself is changed, and if it came from the
		/// cache, so is the shared cached image.
		/// </summary>
		public static Image Rotate(Image img)
		{
			img.RotateFlip(RotateFlipType.RotateNoneFlipX);
			return img;
		}

		public static Image LoadAndRotate(string imageString, bool rightToLeft)
		{
			Image image = Load(imageString);
			if (rightToLeft && image != null)
			{
				// Flips a copy, so the cached instance that other holders share stays as it is.
				image = (Image)image.Clone();
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
			}

			return image;
		}

		/// <summary>
		/// Attempts to load the image specified by the string. If fails, returns the ImageLoader.DefaultImage
		/// </summary>
		/// <param name="locationString"></param>
		/// <returns></returns>
		public static Image GetImageFromString(string locationString)
		{
			// Load never returns null for a non-empty string, so DefaultImage is reached only for
			// a null or empty locationString.
			Image image = Load(locationString);
			if (image != null)
			{
				return image;
			}
			return DefaultImage;
		}

		/// <summary>
		/// Gets the image specified by the custom attribute, AceObjectImage
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static Image GetImageForType(Type t)
		{
			System.Attribute attr = Reflection.GetAttribute(typeof(AceObjectImageAttribute), t);
			AceObjectImageAttribute imageAttr = attr as AceObjectImageAttribute;
			if (imageAttr == null)
			{
				return DefaultImage;
			}
			return GetImageFromString(imageAttr.LocationString);
		}

		/// <summary>
		/// Returns an image for an object. If the object has a readable property called Image, its value is returned
		/// (or the ImageLoader.DefaultImage if that value is not an image). Otherwise the image of the AceObjectImage
		/// attribute of the object's type is returned, or the ImageLoader.DefaultImage if there is none.
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public static Image GetImageForObject(object o)
		{
			if (o == null)
			{
				return DefaultImage;
			}
			Type type = o.GetType();

			// An "Image" property of any type counts. A readable property whose value is not an
			// Image yields DefaultImage rather than the type attribute.
			PropertyInfo p = type.GetProperty("Image");
			if (p == null || !p.CanRead)
			{
				return GetImageForType(type);
			}

			var image = p.GetValue(o, null) as Image;
			if (image != null)
				return image;
			else
				return DefaultImage;
		}

		/// <summary>
		/// Search order: the name as a plain or absolute path, then the mapped image subdirectory,
		/// then the default subdirectory, then an "Image" folder under the run directory. Returns
		/// null when nothing matches.
		/// </summary>
		private static string FindFilePath(string fileName, bool useSubDir = true)
		{
			// Names longer than 260 characters are rejected before any file-system call.
			if (fileName.Length > 260)    // MAX_PATH = 260
				return null;

			// Find if file exists in current directory or absolute path.
			if (File.Exists(fileName))
				return fileName;

			// Find if file is in any of the Image directories
			var imgname = fileName + (Lanralin.rx)"^_" / "";
			var img2name = imgname + (Lanralin.rx)"^_" / "";
			const string image = "Image";

			string fileImage = image;
			if (useSubDir)
			{
				string subDir = ImageDirectory;
				// The results of the two transformations decide which configured directory is
				// searched. From the second branch on, that result also replaces the name being
				// looked up.
				if (img2name != imgname)
				{
					subDir = Alt2ImageDirectory;
					imgname = img2name;
				}
				else if (imgname != fileName)
					subDir = AltImageDirectory;
				fileImage = Path.Combine(fileImage, subDir);
			}

			string fpath = Lanralin.AceFile.Instance.GetFile(null, fileImage, imgname);
			if (!string.IsNullOrEmpty(fpath))
			{
				return fpath;
			}

			fileImage = image;
			if (useSubDir)
				fileImage = Path.Combine(fileImage, DefaultDirectory);
			fpath = Lanralin.AceFile.Instance.GetFile(null, fileImage, imgname);
			if (!string.IsNullOrEmpty(fpath))
			{
				return fpath;
			}

			fpath = Path.Combine(Lanralin.AceFile.Instance.RunDir, image);
			fpath = Path.Combine(fpath, imgname);
			if (File.Exists(fpath))
				return fpath;

			return null;
		}

		private static Bitmap LoadImageFromFile(string source, bool makeTransparent)
		{
			// Transforms the source by regex before the lookup. Text that does not match is passed
			// on unchanged.
			source -= (Lanralin.rx)(Lanralin.rx_i)@"^.*?([^.]+\.(png|bmp));.*$" / "$1";

			string fpath = FindFilePath(source, true);
			if (String.IsNullOrEmpty(fpath))
				return null;

			Bitmap result = null;
			try
			{
				// new Bitmap(path) keeps the file open until the bitmap is disposed. Cached images
				// therefore hold their files open.
				result = new Bitmap(fpath);
				if (result != null)
				{
					if (makeTransparent)
					{
						var trans_col = result.GetPixel(0, 0);
						result.MakeTransparent(trans_col);
					}
				}
			}
			catch (ArgumentException ex)
			{
				Lanralin.Logger.WriteInfo("Failed to load image from file {0}. {1}", fpath, ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Loads an image from an assembly
		/// </summary>
		/// <param name="assembly"></param>
		/// <param name="resourceFullName">Namespace included in the resource name.</param>
		/// <returns></returns>
		private static Image LoadImage(Assembly assembly, string resourceFullName)
		{
			return LoadImage(assembly, resourceFullName, false);
		}

		/// <summary>
		/// Returns null for a missing resource, a null assembly or undecodable data. Every failure
		/// is logged rather than thrown.
		/// </summary>
		private static Image LoadImage(Assembly assembly, string resourceFullName, bool makeTransparent)
		{
			try
			{
				if (assembly == null)
					throw new AceNullParameterException("assembly");
				Bitmap bmp = null;
				Stream imgStream = assembly.GetManifestResourceStream(resourceFullName);
				if (imgStream != null)
				{
					bmp = new Bitmap(imgStream);
					if (makeTransparent)
					{
						Color trans = bmp.GetPixel(0, 0);
						bmp.MakeTransparent(trans);
					}
					imgStream.Close();
				}
				if (bmp != null)
				{
					// We do this to keep the image from keeping a lock on the stream after loading the image.
					// This error was encountered when loading an image, and then trying to save it to a file.
					// The error indicated that the bitmap expects values to remain in the underlying stream.
					// Too bad it didn't just pull them into memory instead.
					using (bmp)
						return new Bitmap(bmp);
				}
				else
				{
					return null;
				}
			}
			catch (Exception e)
			{
				Lanralin.Logger.WriteInfo("Failed to load resource " + resourceFullName
					+ " from assembly " + (assembly != null ? assembly.GetName().Name : "null") + ". " + e.Message);
			}
			return null;
		}
		/// <summary>
		/// Returns null when the resource is absent or on any error. Results are not cached.
		/// </summary>
		public static Cursor LoadCursor(Assembly assembly, string resourceFullName)
		{
			try
			{
				if (assembly == null)
					throw new AceNullParameterException("assembly");
				Cursor cur = null;
				Stream imgStream = assembly.GetManifestResourceStream(resourceFullName);
				if (imgStream != null)
				{
					cur = new Cursor(imgStream);
					imgStream.Close();
				}
				return cur;
			}
			catch (Exception e)
			{
				Lanralin.Logger.WriteInfo("Failed to load resource " + resourceFullName
					+ " from assembly " + (assembly != null ? assembly.GetName().Name : "null") + ". " + e.Message);
			}

			return null;
		}

		/// <summary>
		/// Unlike LoadIcon, the file is located before the cache check. A source whose file has
		/// gone missing returns null even when a cursor is cached for it.
		/// </summary>
		public static Cursor LoadCursor(string source)
		{
			string fpath = FindFilePath(source, true);
			if (string.IsNullOrEmpty(fpath))
				return null;

			Cursor cursor = null;
			if (m_LoadedCursors.TryGetValue(source, out cursor))
				return cursor;

			try
			{
				// The native loader is tried first. Cursor(path) is the fallback when it throws or
				// yields null.
				cursor = LoadCustomCursor(fpath);
			}
			catch (Exception ex)
			{
				Lanralin.Logger.WriteVerboseException(ex, string.Format("Failed to load [CUSTOM] cursor {0} from file {1}", source, fpath));
				cursor = null;
			}

			if (cursor == null)
			{
				try
				{
					cursor = new Cursor(fpath);
				}
				catch (Exception ex)
				{
					Lanralin.Logger.WriteException(ex, string.Format("Failed to load cursor {0} from file {1}", source, fpath));
					cursor = null;
				}
			}

			// store the loaded cursor
			m_LoadedCursors[source] = cursor;     // even if it is null
			return cursor;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr LoadCursorFromFile(string path);

		private static Image LoadImageFromAssembly(string source, bool makeTransparent)
		{
			if (string.IsNullOrEmpty(source))
			{
				Lanralin.Logger.WriteInfo("Source string is empty, no image can be loaded");
				return null;
			}
			// Format is "resource;assembly" or "resource,assembly". A single part means the entry
			// assembly. Parts after the second are ignored.
			string[] split = source.Split(';', ',');
			int items = split.Length;

			if (items == 1)
			{
				var entryAssembly = Assembly.GetEntryAssembly();
				return LoadImage(entryAssembly, split[0], makeTransparent);
			}

			var assemblyName = split[1];
			Assembly assembly = null;
			if (AceEnvironment.Instance != null)
			{
				assembly = AceEnvironment.Instance.GetLoadedAssemblyByName(assemblyName);
			}
			else
			{
				assembly = GetLoadedAssemblyByName(assemblyName);
			}
			if (assembly == null)
			{
				Lanralin.Logger.WriteInfo("Assembly " + assemblyName + " is not loaded");
				return null;
			}
			return LoadImage(assembly, split[0], makeTransparent);
		}

		private static Assembly GetLoadedAssemblyByName(string assemblyName)
		{
			AppDomain thisAppd = AppDomain.CurrentDomain;
			Assembly[] loadedAssemblies = thisAppd.GetAssemblies();
			// Matches the short assembly name without case. The first match in load order wins.
			foreach (var a in loadedAssemblies)
				if (String.Compare(a.GetName().Name, assemblyName, ignoreCase: true) == 0)
					return a;
			return null;
		}

		/// <summary>
		/// Converts an image to a base64 string.
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		public static string ConvertToBase64(Image image)
		{
			// Always encoded as PNG, whatever the source format was.
			MemoryStream ms = new MemoryStream();
			image.Save(ms, ImageFormat.Png);
			byte[] arr = ms.ToArray();
			return Convert.ToBase64String(arr);
		}
		private static readonly Regex base64Regex = new Regex("[A-Za-z0-9+/=]*", RegexOptions.Compiled);

		/// <summary>
		/// Converts a base64 string to a Bitmap. If the given string is not a valid base64
		/// string or is not an image, null is returned.
		/// </summary>
		/// <param name="base64String"></param>
		/// <returns></returns>
		private static Bitmap ConvertFromBase64(string base64String, bool makeTransparent)
		{
			// Any text with a dot is rejected, so file names such as "x.png" never reach the
			// decoder. The unanchored pattern matches every string, so that check never rejects
			// anything by itself.
			if (base64String.Contains(".") || !base64Regex.Match(base64String).Success)
				return null;
			byte[] arr = null;
			try
			{
				arr = Convert.FromBase64String(base64String);
			}
			catch (FormatException ex)
			{
				Lanralin.Logger.WriteInfo("Given string is not a valid Base64. {0}", ex.Message);
				return null;
			}
			MemoryStream ms = new MemoryStream(arr);
			Bitmap result = null;
			try
			{
				// A decoded image that is not a Bitmap (such as a metafile) gives null without an
				// error being logged.
				result = Image.FromStream(ms) as Bitmap;
				if (result != null)
				{
					if (makeTransparent)
					{
						result.MakeTransparent(result.GetPixel(0, 0));
					}
				}
			}
			catch (ArgumentException ex)
			{
				Lanralin.Logger.WriteInfo("Given string is not an image. {0}", ex.Message);
				return null;
			}
			return result;
		}

		/// <summary>
		/// Failed loads cache null (see the last line), but a path that is not found is not cached
		/// and is searched again next time.
		/// </summary>
		public static Icon LoadIcon(string source)
		{
			if (string.IsNullOrEmpty(source))
				return null;

			// look it up...
			Icon icon = null;
			if (m_LoadedIcons.TryGetValue(source, out icon))
				return icon;

			// it's not there... (store null-result in end of this method)

			string fpath = FindFilePath(source, true);
			// failure of finding the file in any supported way yields a null icon
			if (String.IsNullOrEmpty(fpath))
				return null;

			try
			{
				icon = new Icon(fpath);
			}
			catch (ArgumentException ex)
			{
				Lanralin.Logger.WriteInfo("Failed to load icon from file {0}. {1}", fpath, ex.Message);
			}
			m_LoadedIcons[source] = icon;
			return icon;
		}

		/// <summary>
		/// Throws Win32Exception when the native load fails.
		/// </summary>
		public static Cursor LoadCustomCursor(string path)
		{
			var curHandle = LoadCursorFromFile(path);
			if (curHandle == IntPtr.Zero)
			{
				throw new System.ComponentModel.Win32Exception();
			}
			Cursor cur = new Cursor(curHandle);
			// Sets Cursor's non-public ownHandle field through reflection, so the Cursor treats
			// the handle as its own. This depends on that field existing; GetField returns null
			// otherwise and the next line throws.
			var fieldInfo = typeof(Cursor).GetField("ownHandle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			fieldInfo.SetValue(cur, true);
			return cur;
		}
	}
}

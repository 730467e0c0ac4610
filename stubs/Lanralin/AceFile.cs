// Stand-in for the Lanralin assembly's AceFile, which is not here: the program's data folder and
// the files under it. Callers write names with '\', which is taken as a folder separator.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Lanralin
{
	public class AceFile
	{
		private static readonly AceFile m_Instance = new AceFile();

		public static AceFile Instance
		{
			get { return m_Instance; }
		}

		/// <summary>
		/// The program's data folder, by default under the user's application-data folder.
		/// </summary>
		public string AceAppData { get; set; }

		/// <summary>
		/// The program's folder.
		/// </summary>
		public string RunDir
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		private AceFile()
		{
			AceAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Solvelin");
		}

		private string GetPath(string product, string relativePath)
		{
			return Path.Combine(AceAppData, product ?? "", relativePath.Replace('\\', Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// The full path of an existing file under AceAppData, else null.
		/// </summary>
		public string GetFile(string product, string folder, string fileName)
		{
			string path = GetPath(product, Path.Combine(folder, fileName));
			return File.Exists(path) ? path : null;
		}

		public bool TryWriteUserFile(string product, string relativePath, string text)
		{
			return TryWrite(GetPath(product, relativePath), path => File.WriteAllText(path, text));
		}

		public bool TryWriteUserImage(string product, Image image, string folder, string fileName)
		{
			return TryWrite(GetPath(product, Path.Combine(folder, fileName)), path => image.Save(path, ImageFormat.Png));
		}

		private static bool TryWrite(string path, Action<string> write)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				write(path);
				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex, "Cannot write " + path);
				return false;
			}
		}
	}
}

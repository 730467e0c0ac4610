using System.Xml;
using Lanralin;

namespace Solvelin.Ace.Util
{
	/// <summary>
	/// Loads an XML file into a document or an object
	///</summary>
	public static class XmlFileLoader
	{
		///<summary>
		/// Loads an xml file
		///</summary>
		public static void Load(string fileName, XmlDocument doc)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				throw new AceNullParameterException("fileName");
			}

			if (doc == null)
			{
				throw new AceNullParameterException("doc");
			}

			if (!System.IO.File.Exists(fileName))
			{
				throw new AceException("File {0} not found", fileName);
			}

			Logger.WriteVerbose("Loading Xml File {0}", fileName);
			// With no resolver, DTDs and external entities referenced by the file are not fetched.
			doc.XmlResolver = null;
			doc.Load(fileName);
		}

		///<summary>
		/// Loads an XML file and returns an XML document class
		///</summary>
		///<param name="fileName">The name of the file to load</param>
		public static XmlDocument Load(string fileName)
		{
			var doc = new XmlDocument();

			Load(fileName, doc);
			return doc;
		}

		///<summary>
		/// Loads an XML file and sets its content from to an object
		///</summary>
		public static void Load(string fileName, ISaveable saveable)
		{
			if (saveable == null)
			{
				throw new AceNullParameterException("saveable");
			}

			var doc = Load(fileName);
			// The whole document's root element is handed to the object to populate itself.
			saveable.LoadFromElement(doc.DocumentElement);
		}
	}
}

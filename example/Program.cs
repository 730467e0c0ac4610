/*
 * Saves two notes as XML in an AppData folder beside the program, reads the file into a fresh
 * collection and prints what came back. It then loads the menu definitions, builds the "main"
 * context menu for a NamedProperty, prints each item's state and clicks two items through
 * PerformMenuClick. The menu part runs only when LoadMenus succeeds. The property's value is
 * printed before and after the second click to show what that item changed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Lanralin;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Solvelin.Ace.Util;

[assembly: AceAssembly]

namespace Example
{
	/// <summary>
	/// Only the two Saveable properties are written and read, which MziObjectNoId does through
	/// SaveableHelper; the Id is always empty.
	/// </summary>
	public class Note : MziObjectNoId
	{
		[Saveable]
		public string Text { get; set; }

		[Saveable]
		public int Priority { get; set; }
	}

	public class Notes : AceCollection<Note>
	{
	}

	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			// As a Windows Forms host, load System.Windows.Forms before AceObjectsCreator's first use.
			GC.KeepAlive(typeof(Form));
			// This has to run before the file path is built from AceAppData.
			AceFile.Instance.AceAppData = Path.Combine(AceFile.Instance.RunDir, "AppData");

			// The collection initializer calls Add once for each note, in order.
			var notes = new Notes { new Note { Text = "Buy milk", Priority = 2 }, new Note { Text = "Call Dana", Priority = 1 } };
			var doc = new XmlDocument();
			// An XmlDocument takes a single root, so the collection's element is appended once, as
			// that root.
			doc.AppendChild(notes.GetXmlElement(doc));
			string file = Path.Combine(AceFile.Instance.AceAppData, "notes.xml");
			doc.Save(file);
			// The collection starts empty, so after loading it holds only what the file gave.
			var loaded = new Notes();
			XmlFileLoader.Load(file, loaded);
			Console.WriteLine("Loaded from {0}:", file);
			foreach (Note note in loaded)
				Console.WriteLine("  {0} (priority {1})", note.Text, note.Priority);

			LanralinMenuManager menus = LanralinMenuManager.Instance;
			if (!menus.LoadMenus())
				return;
			var property = new NamedProperty("colour", typeof(string), "blue");
			ContextMenuStrip strip = menus.GetObjectMenus(property, "main");
			Console.WriteLine("Menu of {0}:", property);
			foreach (ToolStripItem item in strip.Items)
				Console.WriteLine("  {0,-12} enabled={1} checked={2}", item is ToolStripSeparator ? "-" : item.Text, item.Enabled,
					item is ToolStripMenuItem && ((ToolStripMenuItem)item).Checked);

			LanralinMenuManager.MenuClickDelegate clicked = (component, cmd, parm) =>
				Console.WriteLine("Clicked: command {0}, parameter {1}", cmd, parm);
			// Items["Open"] finds the item by its Name, and its Tag carries the command string
			// that is passed on as the clicked command.
			menus.PerformMenuClick("main", Point.Empty, (string)strip.Items["Open"].Tag, clicked);
			Console.WriteLine("Before code item: {0} = {1}", property.Name, property.Value);
			menus.PerformMenuClick("main", Point.Empty, (string)strip.Items["Upper"].Tag, clicked);
			Console.WriteLine("After code item: {0} = {1}", property.Name, property.Value);
		}
	}
}

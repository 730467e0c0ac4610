/*
 * Writes a menu file under AppData's Menu folder, loads it into the shared
 * LanralinMenuManager.Instance, and checks the items built for MenuTarget and NamedProperty. It
 * also covers the fallback when the file is missing, how clicks are routed to a delegate or run as
 * compiled code items, the modal ShowMenu, and LanralinCompiler. Every test reloads through Load
 * because the manager is a singleton, and the missing-file test restores the file name so later
 * tests still find the menu file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Mzi.Tests
{
	/// <summary>
	/// The $Title$, $Locked$ and $IsEmpty(x)$ placeholders in the menu file are expected to read
	/// these members, giving "doc", true and true.
	/// </summary>
	public class MenuTarget
	{
		public string Title
		{
			get { return "doc"; }
		}

		public bool Locked
		{
			get { return true; }
		}

		public bool IsEmpty(string text)
		{
			return text == "x";
		}

		public LanralinAttribsList Recent()
		{
			// Each dictionary describes one automatic item. The expected Checked true for "Recent
			// doc" shows that "$state" takes the value of the "state" entry.
			return new LanralinAttribsList
			{
				new Dictionary<string, object> { { "name", "r1" }, { "text", "Recent $Title$" }, { "command", "OpenRecent(1)" },
					{ "checked", "$state" }, { "state", true } }
			};
		}
	}

	public class MenuTests : TestBase
	{
		/// <summary>
		/// The copyitem pulls in the "common" Help item after More. Rename's code sets the Name of
		/// the NamedProperty it runs on. Broken refers to a member that does not exist, so its code
		/// cannot compile.
		/// </summary>
		private const string Menus = @"<xmlmenu>
  <menu controlname='MenuTarget'>
    <component name='common'>
      <item name='Help' text='Help' />
    </component>
    <component name='main'>
      <item name='Open' text='Open $Title$' command='Open(file 1)' symbol='Ctrl+O' />
      <item name='Lock' text='Lock' checked='$Locked$' />
      <item name='Unlock' text='Unlock' enabled='!$Locked$' />
      <item name='sep' text='-' />
      <item name='More' text='More'>
        <item name='Inner' text='Inner' available='$IsEmpty(x)$' />
      </item>
      <copyitem component='common' />
      <autoitem name='Auto' call='Recent' />
    </component>
  </menu>
  <menu controlname='NamedProperty'>
    <component name='main'>
      <codeitem name='Rename' text='Rename' command='Rename'><code>o.Name = ""renamed"";</code></codeitem>
      <codeitem name='Broken' text='Broken' command='Broken'><code>o.NoSuchMember = 1;</code></codeitem>
    </component>
  </menu>
</xmlmenu>";

		/// <summary>
		/// The file is written again on every call, so each test starts from this exact menu file.
		/// </summary>
		private static LanralinMenuManager Load()
		{
			string folder = Path.Combine(AppData, "Menu");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "LanralinMenu.xml"), Menus);
			Assert.True(LanralinMenuManager.Instance.LoadMenus());
			return LanralinMenuManager.Instance;
		}

		[Fact]
		public void MenusAreBuiltFromTheMenuFile()
		{
			LanralinMenuManager manager = Load();
			// The test expects the first item's back colour to be Navy, the second colour of the
			// first style.
			manager.SetDrawStyles(new DrawStyle(Color.White, Color.Navy, null), new DrawStyle(), new DrawStyle(Color.Black, Color.Lime, null), new DrawStyle());

			ToolStripItemCollection items = manager.GetObjectMenus(new MenuTarget(), "main").Items;
			string command;

			// The "-" item becomes a separator with empty text. Inner sits under More rather than
			// at the top level, and the copied Help comes before the automatic item.
			Assert.Equal(new[] { "Open doc", "Lock", "Unlock", "", "More", "Help", "Recent doc" }, items.Cast<ToolStripItem>().Select(i => i.Text));
			Assert.Equal("Open(file 1)", items[0].Tag);
			Assert.True(((ToolStripMenuItem)items[1]).Checked);
			Assert.False(items[2].Enabled);
			Assert.IsType<ToolStripSeparator>(items[3]);
			var inner = ((ToolStripMenuItem)items[4]).DropDownItems[0];
			Assert.Equal("Inner", inner.Text);
			Assert.True(inner.Available);
			Assert.Equal("OpenRecent(1)", items[6].Tag);
			Assert.True(((ToolStripMenuItem)items[6]).Checked);
			Assert.Equal(Color.Navy, items[0].BackColor);
			Assert.True(manager.TryGetSymbolCommand("Ctrl+O", out command));
			Assert.Equal("Open(file 1)", command);
			// An unknown component is expected to give an empty strip rather than null.
			Assert.Empty(manager.GetObjectMenus(new MenuTarget(), "none").Items);
		}

		[Fact]
		public void MissingMenuFileLoadsNoMenus()
		{
			Load();
			LanralinMenuManager.Instance.MenuFileName = "Missing.xml";
			try
			{
				Assert.False(LanralinMenuManager.Instance.LoadMenus());
				Assert.Empty(LanralinMenuManager.Instance.GetObjectMenus(new MenuTarget(), "main").Items);
			}
			finally
			{
				// This is restored in finally so a failed assert does not leave later tests
				// loading a missing file.
				LanralinMenuManager.Instance.MenuFileName = "LanralinMenu.xml";
			}
		}

		[Fact]
		public void ClicksReachTheDelegateOrRunTheCodeItem()
		{
			LanralinMenuManager manager = Load();
			var clicks = new List<string>();
			LanralinMenuManager.MenuClickDelegate record = (component, cmd, parm) => clicks.Add(component + "|" + cmd + "|" + parm);
			manager.GetObjectMenus(new MenuTarget(), "main");
			// The command "Open(file 1)" is expected to reach the delegate split into command
			// "Open" and parameter "file 1".
			manager.PerformMenuClick("main", Point.Empty, "Open(file 1)", record);

			var property = new NamedProperty("before", typeof(int), 1);
			ToolStripItemCollection items = manager.GetObjectMenus(property, "main").Items;
			// Clicking Rename runs its compiled code instead of the delegate, which is why clicks
			// has only one entry.
			manager.PerformMenuClick("main", Point.Empty, (string)items[0].Tag, record);

			Assert.Equal(new[] { "main|Open|file 1" }, clicks);
			Assert.Equal("renamed", property.Name);
			Assert.True(items[0].Enabled);
			Assert.False(items[1].Enabled);
			Assert.StartsWith("Broken ", items[1].Text);
			// Compiling the NamedProperty code items is expected to write their source and the
			// compiler's errors under AppData's Compile folder.
			Assert.True(File.Exists(Path.Combine(AppData, "Compile", "OnFlyNamedProperty.cs")));
			Assert.Contains("NoSuchMember", File.ReadAllText(Path.Combine(AppData, "Compile", "errors.txt")));
		}

		/// <summary>
		/// ShowMenu blocks until the menu closes. The action therefore runs from a Windows Forms
		/// timer tick, which is handled while ShowMenu waits. The timer stops first so it fires
		/// only once, and the menu is then closed so ShowMenu can return the clicked command.
		/// </summary>
		private static string ShowAndThen(Action<ContextMenuStrip> whileShown)
		{
			LanralinMenuManager manager = Load();
			var target = new MenuTarget();
			ContextMenuStrip strip = manager.GetObjectMenus(target, "main");
			using (var timer = new Timer { Interval = 300 })
			{
				timer.Tick += (s, e) =>
				{
					timer.Stop();
					whileShown(strip);
					manager.CloseOpenedMenu();
				};
				timer.Start();
				return manager.ShowMenu(target, "main", new Point(10, 10));
			}
		}

		[Fact]
		public void ShownMenuReturnsTheClickedCommand()
		{
			Assert.Equal("Open(file 1)", ShowAndThen(strip => strip.Items["Open"].PerformClick()));
			// With no click, the expected result is an empty string.
			Assert.Equal("", ShowAndThen(strip => { }));
		}

		[Fact]
		public void MenuThatDoesNotOpenIsNotWaitedFor()
		{
			ContextMenuStrip strip = Load().GetObjectMenus(new MenuTarget(), "main");
			// Cancelling Opening keeps the strip from showing. The test counts on ShowMenu using
			// this strip, built for the same target and component.
			CancelEventHandler cancel = (s, e) => e.Cancel = true;
			bool waited = false;
			strip.Opening += cancel;
			using (var timer = new Timer { Interval = 1000 })
			{
				// The timer runs only if ShowMenu is still waiting after a second. It sets waited,
				// then opens and closes the strip so that such a wait would end.
				timer.Tick += (s, e) =>
				{
					timer.Stop();
					waited = true;
					strip.Opening -= cancel;
					strip.Show();
					strip.Close();
				};
				timer.Start();
				Assert.Equal("", LanralinMenuManager.Instance.ShowMenu(new MenuTarget(), "main", new Point(10, 10)));
			}
			// The handler is removed again in case the tick never ran.
			strip.Opening -= cancel;
			Assert.False(waited);
		}

		[Fact]
		public void CompilerGivesAssembliesOrTheCompilersErrors()
		{
			string good = "public class Good { public int Two() { return 2; } }";

			Assembly assembly = LanralinCompiler.CompileAssembly(good, "System.dll");
			Assembly bad = LanralinCompiler.CompileAssembly("public class Bad { int x = y; }", "System.dll");

			// The same source is expected to return the cached assembly.
			Assert.Same(assembly, LanralinCompiler.CompileAssembly(good, "System.dll"));
			Assert.Equal(2, assembly.GetType("Good").GetMethod("Two").Invoke(Activator.CreateInstance(assembly.GetType("Good")), null));
			Assert.Null(bad);
			// CS0103 is the C# compiler's error for an unknown name, here y.
			Assert.Contains("CS0103", LanralinCompiler.LastError);
		}
	}
}

/*
 * Windows Forms tests for DrawStyle, the menu renderer and the Window helpers, using controls that
 * are never shown. Colours are compared by ARGB value. Rendering is checked by searching drawn
 * bitmaps for the expected colours rather than exact pixels.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Solvelin.Ace.UI;
using Solvelin.Ace.Util;
using Xunit;

namespace Mzi.Tests
{
	public class UiTests : TestBase
	{
		[Fact]
		public void DrawStyleComesFromNamesAndStylesControls()
		{
			// Styles are built from colour names, a hex colour and a font string. An empty string
			// gives Color.Empty and saves back as an empty string.
			var style = new DrawStyle("Red", "", "Arial, 10pt");
			var panel = new Panel();
			var label = new Label();
			panel.Controls.Add(label);

			// Each read of Image is expected to give a new 8 by 8 image.
			Image first = style.Image;
			Image second = style.Image;
			// Applying the style to the panel reaches its child label, whose colours are checked
			// below.
			DrawStyle.ApplyDrawStyle(panel, new DrawStyle("White", "#000080", null));

			Assert.Equal(Color.Red.ToArgb(), style.ForeColor.ToArgb());
			Assert.Equal(Color.Empty, style.BackColor);
			Assert.Equal(10f, style.Font.Size);
			Assert.Equal(new Size(8, 8), second.Size);
			Assert.NotSame(first, second);
			using (var bmp = new Bitmap(4, 4))
			using (Graphics g = Graphics.FromImage(bmp))
				g.FillRectangle(Brushes.Transparent, 0, 0, 4, 4);
			Assert.Equal(Color.Navy.ToArgb(), label.BackColor.ToArgb());
			Assert.Equal(Color.White.ToArgb(), label.ForeColor.ToArgb());
			Assert.Equal("", style.GetStringValue("BackColor"));
			Assert.Equal("Red on Default", new DrawStyle(Color.Red, Color.Empty, null).ToString());
		}

		private static bool Has(Bitmap bmp, Color colour)
		{
			// Scans every pixel until one matches by ARGB value.
			return Enumerable.Range(0, bmp.Width).Any(x => Enumerable.Range(0, bmp.Height)
				.Any(y => bmp.GetPixel(x, y).ToArgb() == colour.ToArgb()));
		}

		[Fact]
		public void RendererPaintsMenusInTheFourStyles()
		{
			var menu = new ContextMenuStrip();
			var item = new ToolStripMenuItem("Checked") { Checked = true };
			var separator = new ToolStripSeparator();
			menu.Items.Add(item);
			menu.Items.Add(separator);
			// Going by the asserts, the first style's yellow fills the check mark and the second's
			// lime becomes the selected colour. The third's navy shows in the menu and, with its
			// white, in the separator. The fourth's red also shows in the menu.
			var renderer = new MenuToolStripRenderer(new DrawStyle(Color.Black, Color.Yellow, null),
				new DrawStyle(Color.Black, Color.Lime, null), new DrawStyle(Color.White, Color.Navy, null),
				new DrawStyle(Color.Red, Color.Red, null));
			menu.Renderer = renderer;
			// Sizing to the preferred size gives the menu a non-empty area to draw into the
			// bitmap.
			menu.Size = menu.GetPreferredSize(Size.Empty);

			using (var strip = new Bitmap(menu.Width, menu.Height))
			using (var check = new Bitmap(20, 20))
			using (var line = new Bitmap(40, 7))
			{
				menu.DrawToBitmap(strip, new Rectangle(Point.Empty, strip.Size));
				using (Graphics g = Graphics.FromImage(check))
					renderer.DrawItemCheck(new ToolStripItemImageRenderEventArgs(g, item, new Rectangle(0, 0, 20, 20)));
				using (Graphics g = Graphics.FromImage(line))
					renderer.DrawSeparator(new ToolStripSeparatorRenderEventArgs(g, separator, false));

				Assert.True(Has(strip, Color.Navy));
				Assert.True(Has(strip, Color.Red));
				Assert.True(Has(check, Color.Yellow));
				Assert.True(Has(line, Color.Navy));
				Assert.True(Has(line, Color.White));
				Assert.Equal(Color.Lime, renderer.ColorTable.MenuItemSelected);
			}
		}

		[Fact]
		public void WindowHelpersFindParentsAndScreens()
		{
			var form = new Form { Bounds = new Rectangle(10, 10, 200, 100) };
			var panel = new Panel();
			var label = new Label();
			panel.Controls.Add(label);
			form.Controls.Add(panel);

			Assert.Same(form, Window.GetParent<Form>(label));
			Assert.Same(panel, Window.GetParent<Panel>(label));
			// GetParent starts above the control, so a form has no Form parent. A point far off
			// every screen gives -1.
			Assert.Null(Window.GetParent<Form>(form));
			Assert.Equal(0, Window.GetScreenId(form));
			Assert.Equal(0, Window.GetScreenId(new Point(1, 1)));
			Assert.Equal(-1, Window.GetScreenId(new Point(-100000, -100000)));
		}
	}
}

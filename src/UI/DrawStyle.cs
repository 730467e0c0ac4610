/*
 * Holds a foreground colour, background colour and font for drawing, where Color.Empty or a null
 * font means that part is not set. CopyFrom overlays only the set parts of another style.
 * ApplyDrawStyle pushes all three parts onto a control and its descendants. GetValue and
 * GetStringValue read the parts by name, and Image renders an 8x8 preview of the scheme.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Solvelin.Ace.UI;

namespace Solvelin.Ace.UI
{
	[Serializable]
    [SaveAsElement]
	[AceObjectImage("Solvelin.Ace.UI.Resources.skinDefault.png;Mzi")]
	public class DrawStyle : MziObjectNoId, ICloneable
	{
		private Font m_Font;
		/// <summary>
		/// The parameterless constructor, which also builds the shared Empty instance, gives orange
		/// text on black with the system default font.
		/// </summary>
		public DrawStyle() : this(Color.Orange, Color.Black, SystemFonts.DefaultFont) { }

		private Color m_BackColor = Color.Empty;
		private Color m_ForeColor = Color.Empty;
		public DrawStyle(Color foreColor, Color backColor, Font font)
		{
			m_Font = font;
			m_BackColor = backColor;
			m_ForeColor = foreColor;
		}

		public DrawStyle(String foreColor, String backColor, String font)
		{
			m_ForeColor = Conv.str2color(foreColor);
			m_BackColor = Conv.str2color(backColor);
			// A null font string falls back to the system default font; the colour strings go to
			// Conv.str2color unchanged.
			m_Font = (font == null) ? SystemFonts.DefaultFont : Conv.str2font(font);
		}

		public DrawStyle(DrawStyle ds)
		{
			// With a null source, the new style keeps Color.Empty colours and a null font.
			if (ds == null)
				return;
			m_Font = ds.Font;
			m_BackColor = ds.BackColor;
			m_ForeColor = ds.ForeColor;
		}

		#region Props
		[DisplayName("גופן")]
		[Saveable]
		[GlobalizedCategory("Properties")]
		[DefaultValue(null)]
		public Font Font
		{
			get { return m_Font; }
		}

		[GlobalizedCategory("Properties")]
		[DefaultValue("Empty")]
		[Saveable]
		[DisplayName("צבע רקע")]
		public Color BackColor
		{
			get { return m_BackColor; }
		}

		[DisplayName("צבע טקסט")]
		[Saveable]
		[GlobalizedCategory("Properties")]
		[DefaultValue("Empty")]
		public Color ForeColor
		{
			get { return m_ForeColor; }
		}
		#endregion

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Unset parts read as Default. For example, Color.Red over Color.Empty with no font
			// gives "Red on Default".
			if (ForeColor == Color.Empty)
				sb.Append("Default");
			else sb.Append(ForeColor.Name);

			sb.Append(" on ");

			if (BackColor == Color.Empty)
				sb.Append("Default");
			else sb.Append(BackColor.Name);

			if (Font != null)
			{
				sb.Append(" (");
				sb.Append(Font.ToString());
				sb.Append(")");
			}

			return sb.ToString();
		}

		private static readonly DrawStyle m_Empty = new DrawStyle();
		public static DrawStyle Empty { get { return m_Empty; } }

		public void CopyFrom(DrawStyle ds)
		{
			if (ds == null)
				return;
			if (ds.BackColor != Color.Empty)
				m_BackColor = ds.BackColor;
			if (ds.ForeColor != Color.Empty)
				m_ForeColor = ds.ForeColor;
			if (ds.Font != null)
				m_Font = ds.Font;
		}

		public static bool IsNullOrEmpty(DrawStyle ds)
		{
			if (ds == null)
				return true;
			if (ds.Equals(m_Empty))
				return true;
			return false;
		}

		public DrawStyle Clone()
		{
			return new DrawStyle(ForeColor, BackColor, Font);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Gets the image that represents the coloring scheme
		/// </summary>
		public Image Image
		{
			get
			{
				Bitmap bmp = new Bitmap(8, 8);
				Graphics g = Graphics.FromImage(bmp);
				// When BackColor is unset, the shared Brushes.Transparent is used, no fill
				// happens, and that brush is not disposed; only brushes created here are disposed.
				// Each get returns a new bitmap that the caller owns.
				SolidBrush sb = Brushes.Transparent as SolidBrush;
				if (BackColor != Color.Empty) sb = new SolidBrush(BackColor);
				if (sb.Color != Color.Transparent)
					g.FillRectangle(sb, new Rectangle(0, 0, 8, 8));
				if (BackColor != Color.Empty) sb.Dispose();
				sb = new SolidBrush(ForeColor);
				g.DrawString("A", SystemFonts.DefaultFont, sb, PointF.Empty);
				sb.Dispose();
				g.Dispose();
				return bmp;
			}
		}

		public object GetValue(String name)
		{
			if(String.IsNullOrEmpty(name))
				return null;
			// Names match case-insensitively, so "backcolor" returns BackColor; any other name
			// gives null.
			if (0==String.Compare(name, "BackColor", true))
				return BackColor;
			if (0==String.Compare(name, "ForeColor", true))
				return ForeColor;
			if (0==String.Compare(name, "Font", true))
				return Font;
			return null;
		}

		public String GetStringValue(String name)
		{
			// Empty colours and unknown names yield an empty string, and a font yields only its
			// family name, without size or style.
			Object o = GetValue(name);
			if (o == null)
				return String.Empty;
			else if (o is Color)
			{
				Color c = (Color) o;
				if (c == Color.Empty)
					return String.Empty;
				return c.Name;
			}
			else if (o is Font)
				return ((Font) o).Name;

			return o.ToString();
		}

		public static void ApplyDrawStyle(Control c, DrawStyle ds)
		{
			if (c == null || ds == null)
				return;
            // All three parts are assigned even when unset; in Windows Forms an Empty colour or a
            // null font makes the control fall back to its ambient value. The style is then
            // applied recursively to every child control.
            c.ForeColor = ds.ForeColor;
            c.BackColor = ds.BackColor;
            c.Font = ds.Font;
            foreach (Control subC in c.Controls)
                ApplyDrawStyle(subC, ds);
		}
	}
}

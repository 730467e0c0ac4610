/*
 * Draws menus and tool strips in colors taken from DrawStyle objects. The renderer hands the
 * checked and selected styles to a MenuColorTable, which the professional base renderer reads for
 * highlight, pressed and check backgrounds. Its own overrides paint arrows, check marks,
 * separators, drop-down backgrounds and the image margin from the general and border styles, and
 * most fall back to base drawing when the general style is null. StyledToolStripSeparator paints a
 * horizontal separator line by itself.
 */
using System.Drawing;
using System.Windows.Forms;

using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
	public class MenuToolStripRenderer : ToolStripProfessionalRenderer
	{
		/// <summary>
		/// The general style ds also becomes the table's separator style; borderds is used only for
		/// the drop-down outline and the image margin line.
		/// </summary>
		public MenuToolStripRenderer( DrawStyle check, DrawStyle selected, DrawStyle ds, DrawStyle borderds )
			: base( new MenuColorTable() { CheckedDs = check, SelectedDs = selected, SeparatorDs = ds } )
		{
			m_Style = ds;
			m_BorderStyle = borderds;
			m_SelectedStyle = selected;
			m_CheckedStyle = check;
		}

		/// <summary>
		/// Left empty so no border is drawn around any strip.
		/// </summary>
		protected override void OnRenderToolStripBorder( ToolStripRenderEventArgs e )
		{
		}

		protected override void OnRenderArrow( ToolStripArrowRenderEventArgs e )
		{
			if( m_Style != null )
			{
				e.ArrowColor = m_Style.ForeColor;
			}
			base.OnRenderArrow( e );
		}

		protected override void OnRenderItemCheck( ToolStripItemImageRenderEventArgs e )
		{
			DrawStyle ds = m_CheckedStyle;
			// A hovered or pressed item takes the selected background so the check area matches
			// the highlighted row.
			if( e.Item.Selected || e.Item.Pressed )
			{
				ds = m_SelectedStyle;
			}

			using( Brush b = new SolidBrush( ds.BackColor ) )
			{
				e.Graphics.FillRectangle( b, e.ImageRectangle );
			}

			ToolStripMenuItem item = e.Item as ToolStripMenuItem;
			// The check image is drawn only for a checked menu item; other items get just the
			// filled area.
			if( item != null && item.Checked )
			{
				Image i = ImageLoader.Load( "__checkedmenu.png", true );
				e.Graphics.DrawImage( i, e.ImageRectangle.Location );
			}
		}

		protected override void OnRenderSeparator( ToolStripSeparatorRenderEventArgs e )
		{
			// Falls back to the base renderer when there is no style or the item is not a real
			// separator.
			if( m_Style == null || !(e.Item is ToolStripSeparator) )
			{
				base.OnRenderSeparator( e );
				return;
			}

			int w = e.Item.Width;
			int h = e.Item.Height;

			Color forecolor = m_Style.ForeColor;
			Color backcolor = m_Style.BackColor;

			using( Brush b = new SolidBrush( backcolor ) )
			{
				e.Graphics.FillRectangle( b, 0, 0, w, h );
			}

			using( Pen p = new Pen( forecolor ) )
			{
				// For a horizontal separator 100 wide and 6 high the line runs from (4,3) to
				// (96,3), inset four pixels on each side.
				if( !e.Vertical )
				{
					// horizontal
					e.Graphics.DrawLine( p, 4, h / 2, w - 4, h / 2 );
				}
				else
				{
					// vertical
					e.Graphics.DrawLine( p, w / 2, 2, w / 2, h - 2 );
				}
			}
		}

		protected override void OnRenderToolStripBackground( ToolStripRenderEventArgs e )
		{
			if( m_Style == null )
			{
				base.OnRenderToolStripBackground( e );
				return;
			}
			ToolStripDropDown toolStrip = e.ToolStrip as ToolStripDropDown;

			// Only drop-downs are painted here; other strips get no background while a style is
			// set.
			if( toolStrip == null )
			{
				return;
			}

			// The height is one less so the outline's bottom edge falls inside the affected area.
			Rectangle bounds = new Rectangle( e.AffectedBounds.X, e.AffectedBounds.Y, e.AffectedBounds.Width, e.AffectedBounds.Height - 1 );
			using( Brush b = new SolidBrush( m_Style.BackColor ) )
			{
				e.Graphics.FillRectangle( b, bounds );
			}
			using( Pen p = new Pen( m_BorderStyle.ForeColor ) )
			{
				e.Graphics.DrawRectangle( p, bounds );
			}
		}

		protected override void OnRenderImageMargin( ToolStripRenderEventArgs e )
		{
			if( m_Style == null )
			{
				base.OnRenderImageMargin( e );
				return;
			}
			// Replaces the base margin with a single line in the border color along the margin's
			// right edge.
			using( Pen p = new Pen( m_BorderStyle.ForeColor ) )
			{
				// vertical
				e.Graphics.DrawLine( p, e.AffectedBounds.Right, e.AffectedBounds.Top, e.AffectedBounds.Right, e.AffectedBounds.Bottom );
			}
		}

		private DrawStyle m_Style;
		private DrawStyle m_BorderStyle;

		private DrawStyle m_SelectedStyle;
		private DrawStyle m_CheckedStyle;
	}

	/// <summary>
	/// Feeds the base renderer: hovered and pressed menu items and selected buttons use the
	/// selected back color, checks and pressed or checked buttons use the checked back color, and
	/// item and button borders use the selected fore color.
	/// </summary>
	public class MenuColorTable : ProfessionalColorTable
	{
		public override Color CheckBackground
		{
			get
			{
				return CheckedDs.BackColor;
			}
		}

		public override Color CheckSelectedBackground
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color MenuItemSelected
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color MenuItemPressedGradientBegin
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color MenuItemPressedGradientEnd
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color MenuItemPressedGradientMiddle
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color MenuItemSelectedGradientBegin
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color MenuItemSelectedGradientEnd
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color MenuItemBorder
		{
			get
			{
				return SelectedDs.ForeColor;
			}
		}

		public override Color ButtonSelectedGradientBegin
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color ButtonSelectedGradientEnd
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color ButtonSelectedGradientMiddle
		{
			get
			{
				return SelectedDs.BackColor;
			}
		}

		public override Color ButtonSelectedBorder
		{
			get
			{
				return SelectedDs.ForeColor;
			}
		}

		public override Color ButtonPressedGradientBegin
		{
			get
			{
				return CheckedDs.BackColor;
			}
		}

		public override Color ButtonPressedGradientEnd
		{
			get
			{
				return CheckedDs.BackColor;
			}
		}

		public override Color ButtonPressedGradientMiddle
		{
			get
			{
				return CheckedDs.BackColor;
			}
		}

		public override Color ButtonCheckedGradientBegin
		{
			get
			{
				return CheckedDs.BackColor;
			}
		}

		public override Color ButtonCheckedGradientEnd
		{
			get
			{
				return CheckedDs.BackColor;
			}
		}

		public override Color ButtonCheckedGradientMiddle
		{
			get
			{
				return CheckedDs.BackColor;
			}
		}

		public DrawStyle CheckedDs;
		public DrawStyle SelectedDs;
		public DrawStyle SeparatorDs;
	}

	public class StyledToolStripSeparator : ToolStripSeparator
	{
		protected override void OnPaint( PaintEventArgs e )
		{
			int w = this.Width;
			int h = this.Height;

			// Taller than wide is taken as vertical and left to the base painting.
			if( w < h )
			{
				// just base.OnPaint
				base.OnPaint( e );
				return;
			}

			using( Brush b = new SolidBrush( this.BackColor ) )
			{
				e.Graphics.FillRectangle( b, 0, 0, w, h );
			}

			using( Pen p = new Pen( this.ForeColor ) )
			{
				// horizontal
				e.Graphics.DrawLine( p, 4, h / 2, w - 4, h / 2 );
			}
		}
	}
}

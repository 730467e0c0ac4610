using System.Drawing;
using System.Windows.Forms;

namespace Solvelin.Ace.Util
{
	/// <summary>
	/// Utility routines used to manage windows for applications.
	/// </summary>
	public static class Window
	{
		///<summary>
		/// Gets the index of the screen that holds the largest part of the form
		///</summary>
		public static int GetScreenId(Form form)
		{
			Screen[] screens = Screen.AllScreens;
			// With a single screen, the answer is always 0.
			if (screens.Length == 1)
			{
				return 0;
			}

			Screen primaryScreen = screens[0];
			int bestScreenIndex = 0;
			// Only a strictly larger overlap replaces the current best, so ties keep the lower
			// index. A form entirely off-screen gets 0.
			int maxArea = GetIntersectionArea(form.Bounds, primaryScreen.Bounds);

			for (int i = 1; i < screens.Length; i++)
			{
				int area = GetIntersectionArea(form.Bounds, screens[i].Bounds);
				if (area > maxArea)
				{
					bestScreenIndex = i;
					maxArea = area;
				}
			}

			return bestScreenIndex;
		}

		///<summary>
		/// Gets the index of the screen that contains the point, or -1
		///</summary>
		public static int GetScreenId(Point pt)
		{
			Screen[] screens = Screen.AllScreens;

			for (int i = 0; i < screens.Length; i++)
			{
				if (screens[i].Bounds.Contains(pt))
				{
					return i;
				}
			}

			return -1;
		}

		private static int GetIntersectionArea(Rectangle a, Rectangle b)
		{
			Rectangle intersection = Rectangle.Intersect(a, b);
			// Rectangles that do not overlap intersect to an empty rectangle, giving area 0.
			return intersection.Width*intersection.Height;
		}

		/// <summary>
		/// The search starts at the parent, never at c itself, and returns the nearest ancestor of
		/// type T.
		/// </summary>
		public static T GetParent<T>(Control c) where T : Control
		{
			if (c == null) return null;
			for (Control p = c.Parent; p != null; p = p.Parent)
			{
				var x = p as T;
				if (x != null) return x;
			}
			return null;
		}
	}
}

using System.ComponentModel;
using System.Drawing;

namespace Solvelin.Ace
{
	/// <summary>
	/// Conversions from the names used in settings and style definitions.
	/// </summary>
	public static class Conv
	{
		/// <summary>
		/// A colour from its name or html form ("Red", "#FF0000"); an empty name gives an empty
		/// colour.
		/// </summary>
		public static Color str2color(string name)
		{
			return string.IsNullOrEmpty(name) ? Color.Empty : ColorTranslator.FromHtml(name);
		}

		/// <summary>
		/// A font from its name, optionally with size and style ("Arial, 10pt, style=Bold").
		/// </summary>
		public static Font str2font(string name)
		{
			return (Font)TypeDescriptor.GetConverter(typeof(Font)).ConvertFromInvariantString(name);
		}
	}
}

/*
 * Keeps the description key in its own field, since the base is built empty, and looks it up
 * through Locale.GetString each time Description is read.
 */
using System.ComponentModel;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// provide localized description for ace property
	/// </summary>
	public class GlobalizedDescriptionAttribute : DescriptionAttribute
	{
		private string m_Description;

		public GlobalizedDescriptionAttribute( string description )
		{
			m_Description = description;
		}

		public override string Description
		{
			get
			{
				return Locale.GetString( m_Description );
			}
		}
	}
}

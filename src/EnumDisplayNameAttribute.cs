using System;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// provide the display name for ace enum properties
	/// </summary>
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class EnumDisplayNameAttribute : Attribute
	{
		private string m_EnumDisplayName;

		public EnumDisplayNameAttribute( string enumDisplayName )
		{
			m_EnumDisplayName = enumDisplayName;
		}

		/// <summary>
		/// Translated on every read, so a locale change shows up without rebuilding the attribute.
		/// </summary>
		public string EnumDisplayName
		{
			get
			{
				return Locale.GetString( m_EnumDisplayName );
			}
		}
	}
}

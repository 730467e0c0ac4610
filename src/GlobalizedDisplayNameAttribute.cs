using System.ComponentModel;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// provide globalized display name for ace property
	/// </summary>
	public class GlobalizedDisplayNameAttribute : DisplayNameAttribute
	{
		private string m_DisplayName;

		public GlobalizedDisplayNameAttribute( string displayName )
		{
			m_DisplayName = displayName;
		}

		/// <summary>
		/// Translated on every read from the stored key; the base display name is never set.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return Locale.GetString( m_DisplayName );
			}
		}
	}
}

using System;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// rule attribute to provide property saveable or not state
	/// </summary>
	[AttributeUsage( AttributeTargets.Property )]
	public sealed class SaveableAttribute : Attribute
	{
		/// <summary>
		/// DoSave is true unless false is passed explicitly.
		/// </summary>
		private bool m_DoSave = true;

		public SaveableAttribute( bool doSave )
		{
			m_DoSave = doSave;
		}

		public SaveableAttribute()
			: this( true )
		{
		}

		public bool DoSave
		{
			get
			{
				return m_DoSave;
			}
		}
	}
}

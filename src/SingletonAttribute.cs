using System;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// provide singleton rule attribute
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public class SingletonAttribute : Attribute
	{
		/// <summary>
		/// Marker only; carries no data.
		/// </summary>
		public SingletonAttribute()
		{
		}
	}
}

using System;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// save the property/Obj as an xml element
	/// </summary>
	[AttributeUsage( AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Interface )]
	public sealed class SaveAsElementAttribute : Attribute
	{
		/// <summary>
		/// Marker only; the presence of the attribute is all that is read.
		/// </summary>
		public SaveAsElementAttribute()
		{
		}
	}
}

using System;
using System.Reflection;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// mark to hide the property when the prop val is empty
	/// </summary>
	[AttributeUsage( AttributeTargets.Property )]
	public sealed class HideIfEmptyAttribute : Attribute
	{
		/// <summary>
		/// decide if a property should beshowed
		/// </summary>
		/// <param name="pi"></param>
		/// <returns></returns>
		public static bool ShouldHide( PropertyInfo pi )
		{
			HideIfEmptyAttribute attr = Reflection.GetAttribute( typeof( HideIfEmptyAttribute ), pi ) as HideIfEmptyAttribute;
			return attr != null;
		}
	}
}

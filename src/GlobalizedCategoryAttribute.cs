/*
 * A property category whose shown text comes from Locale.GetString: the base CategoryAttribute
 * passes the stored name to GetLocalizedString when its Category is first read.
 */
using System;
using System.ComponentModel;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// provide globalized category for ace property
	/// </summary>
	[AttributeUsage( AttributeTargets.Property, AllowMultiple = false, Inherited = true )]
	public sealed class GlobalizedCategoryAttribute : CategoryAttribute
	{
		public GlobalizedCategoryAttribute()
			: base()
		{ }

		public GlobalizedCategoryAttribute( string name )
			: base( name )
		{ }

		protected override string  GetLocalizedString( string value )
		{
 			return Locale.GetString(value);
		}
	}
}

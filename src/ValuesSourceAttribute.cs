using System;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// Attribute used to indicate where to pull possible values of a property from. TypeConverter's GetStandardValues and GetStandardValuesSupported will be ignored if this attribute is present. If no valid property is given, TypeConverter will be used.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property )]
	public sealed class ValuesSourceAttribute : Attribute
	{
		private string m_PropertyName;

		/// <summary>
		/// Keeps the property name as given; whether a property of that name exists is not checked
		/// here.
		/// </summary>
		public ValuesSourceAttribute( string propertyName )
		{
			m_PropertyName = propertyName;
		}

		public string PropertyName
		{
			get
			{
				return m_PropertyName;
			}
		}
	}
}

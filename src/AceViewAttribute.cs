using System;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// This tells Ace that this class is a view of an existing object
	///	The view object must reference the base object with the "PropertyName" defined in the attribute arg
	///	or the PropertyName can be hard coded to "xxxView", = "xxx" Property name
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public sealed class AceViewAttribute : Attribute
	{
		private string m_BasePropertyName;

		public AceViewAttribute( string basePropertyName )
		{
			m_BasePropertyName = basePropertyName;
		}

		public string BasePropertyName
		{
			get
			{
				return m_BasePropertyName;
			}
		}

		public static bool IsView( Type t )
		{
			return Reflection.GetAttribute( typeof(Solvelin.Ace.AceViewAttribute), t ) as Solvelin.Ace.AceViewAttribute != null;
		}

		/// <summary>
		/// Gets the base aceObject of a view object. 
		/// It reflects his content for valid PropertyName.
		/// or remove the "xxxView" from the typename and look for "xxx" PropertyName
		/// </summary>
		/// <param name="viewObject"></param>
		/// <returns></returns>
		public static object GetBaseObject( object viewObject )
		{
			if( viewObject == null )
			{
				return null;
			}

			Solvelin.Ace.AceViewAttribute viewAttr = Reflection.GetAttribute( typeof(Solvelin.Ace.AceViewAttribute), viewObject.GetType() ) as Solvelin.Ace.AceViewAttribute;
			if( viewAttr == null )
			{
				return null;
			}

			string theName = viewAttr.BasePropertyName;

			// get defined name
			System.Reflection.PropertyInfo info = viewObject.GetType().GetProperty( theName );
			if( info != null )
			{
				return info.GetValue( viewObject, null );
			}

			// get name from "xxxView" typename
			string typeName = viewObject.GetType().Name;
			if( !typeName.EndsWith( "View" ) )
			{
				return null;
			}

			theName = typeName.Substring( 0, typeName.Length - 4 );
			info = viewObject.GetType().GetProperty( theName );
			if( info != null )
			{
				return info.GetValue( viewObject, null );
			}

			// can't find any baseobject
			return null;
		}
	}
}

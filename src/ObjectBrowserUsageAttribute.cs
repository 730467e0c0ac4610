/*
 * Reads an ObjectBrowserUsage value from the attribute found on a type or member, and falls back
 * to Standard when there is none.
 */
using System;
using System.Reflection;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// handle ObjectBrower Usage
	/// </summary>
	public class ObjectBrowserUsageAttribute : Attribute
	{
		private ObjectBrowserUsage m_Usage;

		public ObjectBrowserUsageAttribute( ObjectBrowserUsage usage )
		{
			m_Usage = usage;
		}
		public ObjectBrowserUsage Usage
		{
			get
			{
				return m_Usage;
			}
		}

		public static ObjectBrowserUsage GetUsage( object o )
		{
			ObjectBrowserUsageAttribute obuAttr = GetAttribute( typeof( ObjectBrowserUsageAttribute ), o ) as ObjectBrowserUsageAttribute;
			if( obuAttr == null )
			{
				return ObjectBrowserUsage.Standard;
			}

			return obuAttr.Usage;
		}

		private static Attribute GetAttribute( Type attributeType, object o )
		{
			if( o == null )
				throw new AceNullParameterException( "o" );

			Type t = o.GetType();

			// The method is looked up on the runtime type of o, so o itself must expose
			// GetCustomAttributes(Type, bool), as Type and MemberInfo objects do; any other object
			// yields null and thus Standard.
			System.Reflection.MethodInfo mi = t.GetMethod( "GetCustomAttributes", getCustomAttributesParameters );
			if( mi == null )
				return null;

			// Passing false skips inherited attributes, and only the first match is used.
			object rawAttributes = mi.Invoke( o, new object[] { attributeType, false } );
			if( rawAttributes == null )
				return null;

			object[] attributes = rawAttributes as object[];
			if( attributes.Length == 0 )
				return null;

			return attributes[0] as Attribute;
		}

		private static readonly Type[] getCustomAttributesParameters = new Type[] { 
			typeof( Type ),
			typeof( bool )
		};

	}
}

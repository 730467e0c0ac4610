using System;
using System.Reflection;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// The rule attribute
	/// It is valid only when an object is derived from another valid object directly
	/// 
	/// </summary>
	[AttributeUsage( AttributeTargets.Class | AttributeTargets.Interface )]
	public class DiscoveryLevelAttribute : Attribute
	{
		/// <summary>
		/// disc level
		/// </summary>
		/// <param name="level"></param>
		public DiscoveryLevelAttribute( int level )
		{
			m_Level = level;
		}
		public DiscoveryLevelAttribute()
			: this( 0 )
		{ }
		/// <summary>
		/// get the level what the spec
		/// </summary>
		public int Level
		{
			get
			{
				return m_Level;
			}
		}

		// summary
		// gets the discoveryLevel
		// it goes all the way up the hieracrchy until a level is found
		// and at last it reverts to level 0
		public static Type GetTopLevelParentType( Type t, out int depth )
		{
			depth = 0;
			if( t == null )
			{
				return null;
			}

			if( !t.IsClass )
			{
				return null;
			}

			if( !typeof( Solvelin.Ace.IMziObject ).IsAssignableFrom( t ) )
			{
				return null;
			}

			// place where we keep track of the last valid type
			Type lastValidParent = t;

			while( true )
			{
				// BaseType is never null on the way up, because the loop stops at object's direct
				// subclass, whose base fails the IMziObject check.
				Type parentType = lastValidParent.BaseType;

				// if the parent type is not a class
				// or not deriving from IMziObject
				// then we have found the parent
				if( !parentType.IsClass )
				{
					return lastValidParent;
				}
				if( !typeof( Solvelin.Ace.IMziObject ).IsAssignableFrom( parentType ) )
				{
					return lastValidParent;
				}

				// we have to go deeper
				depth += 1;
				lastValidParent = parentType;
			}
		}

		/// <summary>
		/// An explicit attribute wins; otherwise the depth below the topmost IMziObject ancestor is
		/// used, and 0 for types that are not IMziObject classes.
		/// </summary>
		public static int GetLevel( Type t )
		{
			DiscoveryLevelAttribute attr = Reflection.GetAttribute( typeof( DiscoveryLevelAttribute ), t ) as DiscoveryLevelAttribute;

			// yeah we still have to handle find the base level
			if( attr == null )
			{
				int retLevel;
				Type parentType = GetTopLevelParentType( t, out retLevel );
				if( parentType != null )
				{
					return retLevel;
				}
				// reverts to 0
				return 0;
			}
			else
			{
				return attr.Level;
			}
		}

		private int m_Level;
	}
}

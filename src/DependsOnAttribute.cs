/*
 * Lets a property name another property by string; the name given to the constructor is stored and
 * returned unchanged by Name.
 */
using System;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// the rule attribute
	/// </summary>
	[AttributeUsage( AttributeTargets.Property )]
	public sealed class DependsOnAttribute : Attribute
	{
		private string m_Name;

		public DependsOnAttribute( string propertyName )
		{
			m_Name = propertyName;
		}
		public string Name
		{
			get
			{
				return m_Name;
			}
		}
	}
}

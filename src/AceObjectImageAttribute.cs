/*
 * Stores one location string, taken from the constructor and returned as is by LocationString; it
 * may be applied to any target.
 */
using System;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	[AttributeUsage( AttributeTargets.All )]
	public sealed class AceObjectImageAttribute : Attribute
	{
		private string m_LocationString;

		public AceObjectImageAttribute( string locationString )
		{
			m_LocationString = locationString;
		}

		public string LocationString
		{
			get
			{
				return m_LocationString;
			}
		}
	}
}

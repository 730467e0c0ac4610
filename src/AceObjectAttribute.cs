/*
 * Attaches a boolean flag to whatever it decorates, true unless the constructor is given false;
 * IsAceObject returns it unchanged.
 */
using System;
using System.Windows.Forms;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	public sealed class AceObjectAttribute : Attribute
	{
		private bool m_IsAceObject;

		public AceObjectAttribute( bool isAceObject )
		{
			m_IsAceObject = isAceObject;
		}

		public AceObjectAttribute()
		{
			m_IsAceObject = true;
		}

		public bool IsAceObject
		{
			get
			{
				return m_IsAceObject;
			}
		}
	}
}

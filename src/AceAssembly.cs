using System;
using System.Reflection;

using Lanralin;
using Solvelin.Ace.Util;

[assembly: Solvelin.Ace.AceAssembly]

namespace Solvelin.Ace
{

	/// <summary>
	/// Flags for assemblies registered with Ace
	/// </summary>
	[AttributeUsage( AttributeTargets.Assembly, AllowMultiple = false )]
	public class AceAssembly : Attribute
	{
		/// <summary>
		/// Determines if a specified assembly is flagged with the AceAssembly attribute
		/// </summary>
		/// <param name="asm"></param>
		/// <returns></returns>
		public static bool IsAceAssembly( Assembly asm )
		{
			if( asm == null )
			{
				return false;
			}

			object[] attribs = asm.GetCustomAttributes( typeof( AceAssembly ), false );
			if( attribs == null || attribs.Length == 0 )
			{
				return false;
			}
			return true;
		}
	}
}

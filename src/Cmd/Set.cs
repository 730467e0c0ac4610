using System.Collections.Generic;

namespace Solvelin.Ace.Cmd
{
	/// <summary>
	/// A set of distinct items.
	/// </summary>
	public class Set<T> : HashSet<T>
	{
	}
}

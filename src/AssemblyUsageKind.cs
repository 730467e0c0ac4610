/*
 * Enumerates three kinds of assembly usage: Ace, Exe and AddIn.
 */
namespace Solvelin.Ace
{
	public enum AssemblyUsageKind
	{
		Ace,
		Exe,
		AddIn
	}
}

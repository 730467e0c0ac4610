/*
 * Exception for code paths not implemented yet. Both constructors pass AceException a format
 * string filled with Misc.GetCurrentMethodName(true); the second constructor also adds the given
 * service name.
 */
using Lanralin;
using Lanralin.Misc;

namespace Solvelin.Ace
{
	public class AceNotImplementedException : AceException
	{
		public AceNotImplementedException() : 
			base("{0}: Not implemented yet", Misc.GetCurrentMethodName(true)) { }
		public AceNotImplementedException(string serviceName) : 
			base("{0}: {1} is not implemented yet", 
				Misc.GetCurrentMethodName(true), serviceName) { }
	}
}

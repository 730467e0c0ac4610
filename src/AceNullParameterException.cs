/*
 * Exception whose message is built by concatenating the given parameter name.
 */
using Lanralin;

namespace Solvelin.Ace
{
	public class AceNullParameterException : AceException
	{
		public AceNullParameterException(string parameterName) :
			base("Parameter " + parameterName + " is null") { }
	}
}

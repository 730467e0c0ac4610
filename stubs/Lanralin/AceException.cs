// Stand-in for the Lanralin assembly's AceException, which is not here: only the members the
// Mzi sources call.
using System;

namespace Lanralin
{
	public class AceException : Exception
	{
		public AceException(string message) : base(message) { }

		public AceException(string format, params object[] args) : base(string.Format(format, args)) { }
	}
}

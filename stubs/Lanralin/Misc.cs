// Stand-in for the Lanralin assembly's Misc helpers, which are not here: only the members the
// Mzi sources call.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Lanralin.Misc
{
	public static class Misc
	{
		/// <summary>
		/// A deep copy of element, owned by doc.
		/// </summary>
		public static XmlElement CopyXmlElement(XmlElement element, XmlDocument doc)
		{
			return (XmlElement)doc.ImportNode(element, true);
		}

		/// <summary>
		/// The name of the calling method; with callersCaller, of the method that called that one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetCurrentMethodName(bool callersCaller)
		{
			return new StackFrame(callersCaller ? 2 : 1).GetMethod().Name;
		}
	}
}

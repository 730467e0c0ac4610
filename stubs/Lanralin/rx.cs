// Stand-in for the Lanralin assembly's regular-expression operators, which are not here:
// (rx)"pattern", (rx)(rx_i)"pattern" ignoring case, rx / "replacement", text + rx and text - rx
// (the text with its first match replaced), text == rx and text != rx (match test).
using System;
using System.Text.RegularExpressions;

namespace Lanralin
{
	public class rx
	{
		private readonly Regex m_Regex;
		private readonly string m_Replacement;

		/// <summary>
		/// Whether the last replacement on this thread matched, and the text of its group 1.
		/// </summary>
		[ThreadStatic]
		public static bool subOK;
		[ThreadStatic]
		public static string D1;

		private rx(Regex regex, string replacement)
		{
			m_Regex = regex;
			m_Replacement = replacement;
		}

		public static explicit operator rx(string pattern)
		{
			return new rx(new Regex(pattern), "");
		}

		public static explicit operator rx(rx_i pattern)
		{
			return new rx(new Regex(pattern.Pattern, RegexOptions.IgnoreCase), "");
		}

		public static rx operator /(rx r, string replacement)
		{
			return new rx(r.m_Regex, replacement);
		}

		public static string operator +(string text, rx r)
		{
			return r.ReplaceFirst(text);
		}

		public static string operator -(string text, rx r)
		{
			return r.ReplaceFirst(text);
		}

		public static bool operator ==(string text, rx r)
		{
			return r.m_Regex.IsMatch(text);
		}

		public static bool operator !=(string text, rx r)
		{
			return !r.m_Regex.IsMatch(text);
		}

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return m_Regex.GetHashCode();
		}

		private string ReplaceFirst(string text)
		{
			Match m = m_Regex.Match(text);
			subOK = m.Success;
			D1 = m.Success ? m.Groups[1].Value : null;
			if (!m.Success)
				return text;
			return text.Substring(0, m.Index) + m.Result(m_Replacement) + text.Substring(m.Index + m.Length);
		}
	}

	/// <summary>
	/// A pattern to be matched ignoring case, turned into an rx by a cast.
	/// </summary>
	public class rx_i
	{
		internal readonly string Pattern;

		private rx_i(string pattern)
		{
			Pattern = pattern;
		}

		public static explicit operator rx_i(string pattern)
		{
			return new rx_i(pattern);
		}
	}
}

// Stand-in for the Lanralin assembly's Logger, which is not here: writes each message to the log
// file under AceFile's data folder and to standard error, each filtered by its own verbosity.
using System;
using System.Diagnostics;
using System.IO;

namespace Lanralin
{
	public static class Logger
	{
		public enum RenameType
		{
			OneFile
		}

		public enum MemDebugMode
		{
			Off
		}

		private static readonly object m_Sync = new object();

		static Logger()
		{
			FileVerbosity = SourceLevels.Information;
			ScreenVerbosity = SourceLevels.Warning;
		}

		public static SourceLevels FileVerbosity { get; set; }
		public static SourceLevels ScreenVerbosity { get; set; }
		public static RenameType FileRenameType { get; set; }
		public static MemDebugMode DebugMode { get; set; }

		public static void WriteError(string format, params object[] args)
		{
			Write(TraceEventType.Error, format, args);
		}

		public static void WriteWarning(string format, params object[] args)
		{
			Write(TraceEventType.Warning, format, args);
		}

		public static void WriteInfo(string format, params object[] args)
		{
			Write(TraceEventType.Information, format, args);
		}

		public static void WriteVerbose(string format, params object[] args)
		{
			Write(TraceEventType.Verbose, format, args);
		}

		public static void WriteLine(string text)
		{
			Write(TraceEventType.Information, text);
		}

		public static void WriteException(Exception e)
		{
			Write(TraceEventType.Error, e.ToString());
		}

		public static void WriteException(Exception e, string message)
		{
			Write(TraceEventType.Error, message + Environment.NewLine + e);
		}

		public static void WriteVerboseException(Exception e, string message)
		{
			Write(TraceEventType.Verbose, message + Environment.NewLine + e);
		}

		/// <summary>
		/// The text is formatted only when arguments are given, since messages may hold braces.
		/// </summary>
		private static void Write(TraceEventType level, string format, params object[] args)
		{
			string text = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, level,
				args == null || args.Length == 0 ? format : string.Format(format, args));
			lock (m_Sync)
			{
				if ((ScreenVerbosity & (SourceLevels)level) != 0)
					Console.Error.WriteLine(text);
				if ((FileVerbosity & (SourceLevels)level) != 0)
				{
					try
					{
						string path = Path.Combine(AceFile.Instance.AceAppData, "Log", "Lanralin.log");
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						File.AppendAllText(path, text + Environment.NewLine);
					}
					catch (IOException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
			}
		}
	}
}

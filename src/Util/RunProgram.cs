using System.Collections.Generic;
using Lanralin;
using DataReceivedEventArgs = System.Diagnostics.DataReceivedEventArgs;
using DataReceivedEventHandler = System.Diagnostics.DataReceivedEventHandler;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;

namespace Solvelin.Ace.Util
{
	///<summary>
	///Runs a program with command lines arguments and spew its output to a log file
	///Retruns null if the step succeeds. Return a string with the exact error message (enough to display in a text box)
	///</summary>
	public class RunProgram
	{
		/// <summary>
		/// Set by ToLines. The handler appends to it from the thread that delivers output events.
		/// </summary>
		private List<string> m_UtilLogLines;

		private readonly string m_ExePath;
		private readonly string m_Args;

		///<summary>
		/// Creates a runner for the given program and arguments
		///</summary>
		public RunProgram(string exePath, string args)
		{
			m_ExePath = exePath;
			m_Args = args;
		}

		///<summary>
		/// Runs the program and collects its output lines into the given list
		///</summary>
		public string ToLines(List<string> lines)
		{
			m_UtilLogLines = lines;
			return RunAndReadOutput(m_ExePath, m_Args, ProcessOutputReceivedToArray);
		}

		///<summary>
		/// Runs the program and writes its output to the log
		///</summary>
		public string ToLogFile()
		{
			return RunAndReadOutput(m_ExePath, m_Args, ProcessOutputReceivedToLog);
		}

		///<summary>
		/// Runs the given program and writes its output to the log
		///</summary>
		public static string ToLogFile(string exePath, string args)
		{
			return RunAndReadOutput(exePath, args, ProcessOutputReceivedToLog);
		}

		///<summary>
		/// Runs a program, passing each output line to the given handler
		///</summary>
		public static string RunAndReadOutput(string exe, string args, DataReceivedEventHandler reciveidDelegate)
		{
			Process process = new Process();
			try
			{
				var psi = new ProcessStartInfo(exe, args);

				// Shell execution must be off for standard output to be redirected.
				psi.UseShellExecute = false;
				psi.ErrorDialog = false;
				psi.RedirectStandardOutput = true;
				// Relative paths in exe and args resolve against the application base folder.
				psi.WorkingDirectory = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

				process.StartInfo = psi;
				process.OutputDataReceived += reciveidDelegate;

				process.Start();
				// Reading asynchronously keeps the pipe drained, so the child does not block on a
				// full output buffer.
				process.BeginOutputReadLine();

				// The limit is 60 seconds. On timeout, the exception path kills the process.
				var ret = process.WaitForExit(60000);
				if (ret == false)
				{
					throw new AceException(" time limit exceeded.");
				}
				// The asynchronous output may still be arriving; this wait ends with its last line.
				process.WaitForExit();

				return null;
			}
			catch (System.Exception exc)
			{
				if (process != null)
				{
					try
					{
						// The process may already have exited or may never have started. In both
						// cases Kill throws InvalidOperationException, which is ignored.
						process.Kill();
					}
					catch (System.InvalidOperationException)
					{
					}
				}

				Logger.WriteException(exc, "Failed on running " + exe);

				// Null means success. Otherwise the exception message is returned for display.
				return exc.Message;
			}
			finally
			{
				process.Dispose();
			}
		}

		private void ProcessOutputReceivedToArray(object sender, DataReceivedEventArgs e)
		{
			// Null Data marks the end of the stream. Empty lines are dropped as well.
			if (!string.IsNullOrEmpty(e.Data))
			{
				m_UtilLogLines.Add(e.Data);
			}
		}

		private static void ProcessOutputReceivedToLog(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				Logger.WriteInfo(e.Data);
			}
		}
	}
}

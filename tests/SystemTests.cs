/*
 * Tests for the environment singleton, the file watchers, the external program runner and the
 * logger options, all writing under TestBase's data folder. One test resets the environment's
 * private assembly cache by reflection so that several threads reach the first lookup together.
 * Another changes the static Logger verbosities and restores them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using Lanralin;
using Solvelin.Ace;
using Solvelin.Ace.Util;
using Xunit;

namespace Mzi.Tests
{
	public class SystemTests : TestBase
	{
		[Fact]
		public void EnvironmentFindsAssembliesAndKeepsRegistryValues()
		{
			// A new GUID in the product name keeps this run's registry values apart from any left
			// by earlier runs.
			string product = "MziTests" + Guid.NewGuid().ToString("N");

			AceEnvironment.Instance.SaveToRegistry(product, "Colour", "blue");

			Assert.Same(typeof(AceEnvironment).Assembly, AceEnvironment.Instance.GetLoadedAssemblyByName("MZI"));
			Assert.Null(AceEnvironment.Instance.GetLoadedAssemblyByName("NoSuchAssembly"));
			Assert.Contains(typeof(Logger).Assembly, AceEnvironment.Instance.LoadedAssemblies);
			Assert.Equal("blue", AceEnvironment.Instance.GetFromRegistry(product, "Colour"));
			Assert.Null(AceEnvironment.Instance.GetFromRegistry(product, "Size"));
			Assert.Null(AceEnvironment.Instance.GetFromRegistry(product + "x", "Colour"));
			Assert.True(AceEnvironment.Instance.XpOrHigher);
		}

		[Fact]
		public void ThreadsThatLookUpFirstTogetherAllFindTheAssembly()
		{
			// Each round sets the private m_LoadedAssemblies field back to null, so the four
			// threads all reach an unfilled cache at once. Twenty rounds give a race more chances
			// to show.
			FieldInfo list = typeof(AceEnvironment).GetField("m_LoadedAssemblies", BindingFlags.NonPublic | BindingFlags.Instance);
			for (int round = 0; round < 20; round++)
			{
				list.SetValue(AceEnvironment.Instance, null);
				Assembly[] found = OnFourThreadsAtOnce(() => AceEnvironment.Instance.GetLoadedAssemblyByName("mzi.tests"));

				Assert.All(found, assembly => Assert.Same(GetType().Assembly, assembly));
			}
		}

		private static string NewFolder()
		{
			string folder = Path.Combine(AppData, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		private static void WriteQuickly(string folder, params string[] names)
		{
			for (int i = 0; i < 5; i++)
				foreach (string name in names)
					File.AppendAllText(Path.Combine(folder, name), "line " + i + "\n");
		}

		[Fact]
		public void WatchersReportABurstOfWritesOnce()
		{
			string folder = NewFolder();
			var seen = new List<string>();
			var seen2 = new List<string>();
			File.WriteAllText(Path.Combine(folder, "a.txt"), "");
			File.WriteAllText(Path.Combine(folder, "b.txt"), "");
			using (var watcher = new AceFileSystemWatcher { Path = folder })
			using (var watcher2 = new AceFileSystemWatcher2 { Path = folder })
			{
				watcher.ReallyChanged += (s, e) => { lock (seen) seen.Add(e.Name); };
				watcher2.ReallyChanged += (s, e) => { lock (seen2) seen2.Add(e.Name); };
				watcher.EnableRaisingEvents = true;
				watcher2.EnableRaisingEvents = true;
				// The pauses give the watchers time to start, and then let delayed events from the
				// burst arrive before disposal.
				Thread.Sleep(300);

				WriteQuickly(folder, "a.txt", "b.txt");
				Thread.Sleep(2000);
			}

			// The first watcher kind is expected to report the burst over both files as one event,
			// and the second kind one event per file.
			Assert.Single(seen);
			Assert.Equal(new[] { "a.txt", "b.txt" }, seen2.OrderBy(n => n));
		}

		[Fact]
		public void ProgramsRunAndTheirOutputIsCollected()
		{
			var lines = new List<string>();

			// A null result means success. seq 1 20000 prints 20000 lines, which checks that long
			// output is fully collected.
			string result = new RunProgram("seq", "1 20000").ToLines(lines);
			string logged = RunProgram.ToLogFile("echo", "run-program-marker");
			string missing = new RunProgram("no-such-program-here", "").ToLogFile();

			Assert.Null(result);
			Assert.Equal(20000, lines.Count);
			Assert.Equal("20000", lines.Last());
			Assert.Null(logged);
			// ToLogFile writes the output to Log/Lanralin.log under the data folder. A program
			// that cannot start yields a non-empty message instead of null.
			Assert.Contains("run-program-marker", File.ReadAllText(Path.Combine(AppData, "Log", "Lanralin.log")));
			Assert.False(string.IsNullOrEmpty(missing));
		}

		[Fact]
		public void LoggerOptionsSetTheLoggerAndSaveOnlyChanges()
		{
			SourceLevels screen = Logger.ScreenVerbosity;
			try
			{
				var options = new AceLoggerOptions { FileVerbosity = SourceLevels.Verbose };
				XmlElement el = options.GetXmlElement(new XmlDocument());
				// Set after the element is taken, so loading it must visibly put Verbose back.
				Logger.FileVerbosity = SourceLevels.Error;

				new AceLoggerOptions().LoadFromElement(el);

				Assert.Equal(SourceLevels.Verbose, Logger.FileVerbosity);
				Assert.Equal(SourceLevels.Information, Logger.ScreenVerbosity);
				Assert.Equal("Verbose", el.GetAttribute("FileVerbosity"));
				// Only changed values are saved, so the untouched ScreenVerbosity gets no
				// attribute.
				Assert.False(el.HasAttribute("ScreenVerbosity"));
				Assert.Equal("Solvelin.Ace.AceLoggerOptions", el.Name);
				Assert.IsType<AceLoggerOptions>(((ICloneable)options).Clone());
			}
			finally
			{
				// Logger verbosities are static, so they are reset here to keep later tests
				// unaffected.
				Logger.FileVerbosity = SourceLevels.Information;
				Logger.ScreenVerbosity = screen;
			}
		}
	}
}

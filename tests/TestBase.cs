using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lanralin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: Solvelin.Ace.AceAssembly]

namespace Mzi.Tests
{
	/// <summary>
	/// Does a Windows Forms host's part before any test: System.Windows.Forms is loaded before
	/// AceObjectsCreator's first use, and the data folder is a fresh one of the tests' own.
	/// </summary>
	public abstract class TestBase
	{
		static TestBase()
		{
			GC.KeepAlive(typeof(Form));
			AceFile.Instance.AceAppData = Path.Combine(Path.GetTempPath(), "MziTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(AceFile.Instance.AceAppData);
		}

		protected static string AppData
		{
			get { return AceFile.Instance.AceAppData; }
		}

		/// <summary>
		/// Runs the call on four threads released together, and gives each one's result.
		/// </summary>
		protected static T[] OnFourThreadsAtOnce<T>(Func<T> call)
		{
			var start = new Barrier(4);
			Task<T>[] tasks = Enumerable.Range(0, 4).Select(i => Task.Factory.StartNew(() =>
			{
				start.SignalAndWait();
				return call();
			}, TaskCreationOptions.LongRunning)).ToArray();
			return tasks.Select(task => task.Result).ToArray();
		}
	}
}

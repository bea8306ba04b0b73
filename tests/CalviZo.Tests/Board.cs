using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalviZo.Tests
{
	/// <summary>
	/// Runs stubs/board.py on links of its own for one test class, and stops it.
	/// </summary>
	public class Board : IDisposable
	{
		static int _Count;
		public static readonly string Root = FindRoot();
		public readonly string ConsolePort;
		public readonly string Rs485Port;
		public readonly int TcpPort;
		readonly Process _Process;

		public Board() : this(Path.Combine(Path.GetTempPath(), "calvizo-console" + Process.GetCurrentProcess().Id),
			Path.Combine(Path.GetTempPath(), "calvizo-rs485-" + Process.GetCurrentProcess().Id))
		{
		}

		protected Board(string consolePort, string rs485Port)
		{
			ConsolePort = consolePort;
			Rs485Port = rs485Port;
			TcpPort = 15100 + Process.GetCurrentProcess().Id % 800 + 800 * (Interlocked.Increment(ref _Count) % 2);
			_Process = Process.Start(new ProcessStartInfo("python3",
				String.Format("\"{0}\" \"{1}\" \"{2}\" {3}", Path.Combine(Root, "stubs", "board.py"), ConsolePort, Rs485Port, TcpPort))
				{ UseShellExecute = false, RedirectStandardOutput = true });
			// The board prints its line once the links and the TCP port are ready.
			_Process.StandardOutput.ReadLine();
		}

		public void Dispose()
		{
			_Process.Kill();
			_Process.WaitForExit();
			// Killed outright, the board leaves its links behind.
			File.Delete(ConsolePort);
			File.Delete(Rs485Port);
		}

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs", "board.py")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			return dir;
		}
	}
}

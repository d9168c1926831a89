/*
 * Drives the library the way a front end would: it loads settings, opens the log, prints the
 * quick-scan folders, builds a forced full scan task, then creates the shared proxy and asks about
 * engine state and whether a scan may start.
 */
using AvSrvEngine;
using Helper;
using Helper.Proxy;
using System;

namespace Example
{
	/// <summary>
	/// Uses the library as a front end would.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			// Settings are loaded first, so any later read of Global.Settings sees the values from
			// Settings.ini rather than the defaults.
			Global.Settings.Load();
			Logger.OpenLog();
			Logger.AppendLine("Example started", nameof(Main));

			Console.WriteLine("Quick scan folders:");
			foreach (string folder in new ScanType(ScanTypes.Quick).Folders)
			{
				Console.WriteLine("  " + folder);
			}

			var task = new ScanTask(true);
			Console.WriteLine("Scheduled full scan: " + task.TaskName + ", arguments: " + task.Arguments);

			// The proxy tests expect that creating the proxy archives an engine log larger than 1
			// MiB and deletes request files left over from an earlier run.
			Global.Proxy = new AvServiceProxy();
			Console.WriteLine("Engine state: " + Global.Proxy.GetState());
			Console.WriteLine("A scan may start: " + Global.Proxy.IsValidForScan);
		}
	}
}

/*
 * Tests how ScanType builds its folder list for each scan type, how scan names are parsed, and the
 * forced full-scan ScanTask. The tests read Global.Settings and Helper's folder-list files on the
 * real machine, so the expected drive lists come from DriveInfo at run time.
 */
using AvSrvEngine;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Helper.Tests
{
	public class ScanTests
	{
		[Fact]
		public void FullSystemScanGivesReadyDrives()
		{
			Global.Settings.ScanRemovableDrives = false;
			// The expected list is the ready, non-removable drives in DriveInfo order, with names
			// such as C:\.
			var drives = DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType != DriveType.Removable).Select(d => d.Name);

			var scan = new ScanType(ScanTypes.FullSystem);

			Assert.NotEmpty(scan.Folders);
			Assert.Equal(drives, scan.Folders);
			Assert.Equal(ScanTypes.FullSystem, scan.ScanToPerform);
		}

		[Fact]
		public void QuickScanGivesUserFoldersTempAndSystemFolders()
		{
			Global.Settings.ScanRemovableDrives = false;

			var folders = new ScanType(ScanTypes.Quick).Folders;

			Assert.Equal(SpecialFolders.GetPath(SpecialFolder.Downloads), folders[0]);
			Assert.Equal(SpecialFolders.GetPath(SpecialFolder.Desktop), folders[1]);
			Assert.Equal(Path.GetTempPath(), folders[2]);
			// Each drive root is joined to windows\system32 by plain concatenation, so C:\ gives
			// C:\windows\system32. These come in drive order after Downloads, Desktop and Temp.
			Assert.Equal(new ScanType(ScanTypes.FullSystem).Folders.Select(d => d + @"windows\system32"), folders.Skip(3));
		}

		[Fact]
		public void CustomScanReadsSharedOrScheduleList()
		{
			Guid guid = Guid.NewGuid();
			string scheduleList = Helper.ScanFolderListFileSchedulerPrefix + guid;
			try
			{
				File.WriteAllLines(Helper.ScanFolderListFile, new[] { @"C:\Data\*", "/home/data" });
				File.WriteAllLines(scheduleList, new[] { "/srv/scheduled" });

				// A trailing asterisk is stripped, so C:\Data\* becomes C:\Data\. Other lines pass
				// through unchanged.
				Assert.Equal(new[] { @"C:\Data\", "/home/data" }, new ScanType(ScanTypes.CustomFolders).Folders);
				// Passing a Guid reads the list at the prefix plus that Guid instead of the shared
				// list.
				Assert.Equal(new[] { "/srv/scheduled" }, new ScanType(ScanTypes.CustomFolders, guid).Folders);

				File.Delete(scheduleList);
				// A missing schedule list gives an empty list rather than falling back to the
				// shared one.
				Assert.Empty(new ScanType(ScanTypes.CustomFolders, guid).Folders);
			}
			finally
			{
				File.Delete(Helper.ScanFolderListFile);
				File.Delete(scheduleList);
			}
		}

		[Fact]
		public void StringToTypeOfScanIgnoresCaseAndRejectsOthers()
		{
			Assert.Equal(ScanTypes.FullSystem, ScanType.StringToTypeOfScan("fullsystem"));
			Assert.Equal(ScanTypes.Quick, ScanType.StringToTypeOfScan("QUICK"));
			Assert.Equal(ScanTypes.CustomFolders, ScanType.StringToTypeOfScan("CustomFolders"));
			// An unknown name gives the out-of-range value -1 instead of throwing.
			Assert.Equal((ScanTypes)(-1), ScanType.StringToTypeOfScan("Deep"));
		}

		[Fact]
		public void ForcedFullScanTaskHasFullScanAndName()
		{
			var task = new ScanTask(true) { ScheduleID = 3 };

			Assert.Equal(ScanTypes.FullSystem, task.ScanType.ScanToPerform);
			// A forced full scan carries -Full followed by Guid.Empty as its arguments.
			Assert.Equal("-Full " + Guid.Empty, task.Arguments);
			// The task name is ScanTaskNamePrefix, a space and ScheduleID, so ID 3 ends the name
			// with " 3".
			Assert.Equal(ScheduledTasks.ScanTaskNamePrefix + " 3", task.TaskName);
		}
	}
}

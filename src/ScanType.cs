/*
 * Turns a scan kind into the list of folders to scan. The constructor clears and fills Folders by
 * kind: ready drive roots for a full scan, user and temp folders plus each drive's system32 for a
 * quick scan, or lines read from a list file for custom folders. StringToTypeOfScan maps a kind's
 * name back to the kind.
 */
using AvSrvEngine;
using System.Collections.Generic;
using System.IO;
using System;

namespace Helper
{
	public partial class ScanType
	{
		public List<string> Folders { get; set; }

		public ScanTypes ScanToPerform { get; set; }

		public ScanType(ScanTypes type, Guid guid = default(Guid))
		{
			Folders = new List<string>();
			BuildPathsFromTypeString(type, guid);
		}

		private void BuildPathsFromTypeString(ScanTypes type, Guid guid)
		{
			Folders.Clear();

			if (type == ScanTypes.FullSystem)
				AddDriveInfo();

			else if (type == ScanTypes.Quick)
			{    
                // Major version 6 or higher uses SpecialFolders for Downloads. Older systems
                // assume a Downloads folder under the Personal folder.
                if (Environment.OSVersion.Version.Major >= 6) 
                {    
                    // Vista and up.
                    Folders.Add(SpecialFolders.GetPath(SpecialFolder.Downloads));
                    Folders.Add(SpecialFolders.GetPath(SpecialFolder.Desktop));
                }
                else 
                {    
                    Folders.Add(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                    Folders.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Downloads"));
                }
                
                Folders.Add(Path.GetTempPath());

				// The subpath is appended to every included drive root, so C:\ gives
				// C:\windows\system32, and D:\ gives D:\windows\system32 too.
				AddDriveInfo(@"windows\system32");
			}

			else if (type == ScanTypes.CustomFolders)
			{
				// A non-empty guid selects a per-schedule list file named by prefix plus guid.
				// Otherwise the shared list file is read.
				string filePath = guid != Guid.Empty ? Helper.ScanFolderListFileSchedulerPrefix + guid : Helper.ScanFolderListFile;
				BuildPathsFromList(filePath);
			}

			ScanToPerform = type;
		}

		private void BuildPathsFromList(string filePath)
		{
			// A missing list file leaves Folders empty, with no error.
			if (File.Exists(filePath))
			{
				using (TextReader tr = new StreamReader(filePath))
				{
					string line;

					while ((line = tr.ReadLine()) != null)
					{
						// A line containing a backslash and star is cut at its first star, so
						// C:\data\* becomes C:\data\. Other lines, blank ones included, are added
						// whole.
						if (line.Contains(@"\*"))
						{
							Folders.Add(line.Remove(line.IndexOf('*')));
						}
						else
						{
							Folders.Add(line);
						}
					}
				}
			}
		}

		private void AddDriveInfo(string pathAppend = null)
		{
			foreach (var drive in DriveInfo.GetDrives())
			{
				// Drives that are not ready are skipped, and removable drives count only when
				// ScanRemovableDrives is on.
				if (drive.IsReady && (drive.DriveType != DriveType.Removable || Global.Settings.ScanRemovableDrives))
				{
					Folders.Add(drive.Name + pathAppend);
				}
			}
		}

		public static ScanTypes StringToTypeOfScan(string typeStr)
		{
			if (string.Equals(typeStr, nameof(ScanTypes.FullSystem), StringComparison.InvariantCultureIgnoreCase))
				return ScanTypes.FullSystem;

			if (string.Equals(typeStr, nameof(ScanTypes.Quick), StringComparison.InvariantCultureIgnoreCase))
				return ScanTypes.Quick;

			if (string.Equals(typeStr, nameof(ScanTypes.CustomFolders), StringComparison.InvariantCultureIgnoreCase))
				return ScanTypes.CustomFolders;

			// Matching ignores case, so "quick" gives Quick. Any other text, null included,
			// returns -1 cast to ScanTypes.
			return (ScanTypes)(-1);
		}
	}
}

using System;
using System.IO;

namespace Helper
{
	/// <summary>
	/// The front end's settings, read from lines of name=value in the settings file.
	/// </summary>
	public class Settings
	{
		private static string SettingsFile
		{
			get { return Path.Combine(Helper.AppData, "Settings.ini"); }
		}

		/// <summary>
		/// The definitions version, 0 when unknown.
		/// </summary>
		public long DatabaseVersion { get; set; }

		public bool ScanRemovableDrives { get; set; }

		public bool IsLoaded { get; private set; }

		public void Load()
		{
			if (File.Exists(SettingsFile))
			{
				foreach (string line in File.ReadAllLines(SettingsFile))
				{
					string[] pair = line.Split(new[] { '=' }, 2);
					if (pair.Length < 2)
					{
						continue;
					}
					if (pair[0].Trim() == nameof(DatabaseVersion))
					{
						DatabaseVersion = long.Parse(pair[1].Trim());
					}
					else if (pair[0].Trim() == nameof(ScanRemovableDrives))
					{
						ScanRemovableDrives = bool.Parse(pair[1].Trim());
					}
				}
			}
			IsLoaded = true;
		}
	}
}

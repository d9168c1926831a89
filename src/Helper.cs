using Setup;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace Helper
{
	public static class Helper
	{
		/// <summary>
		/// The product's folder under the user's application data.
		/// </summary>
		public static string AppData
		{
			get { return LabelFolder(Environment.SpecialFolder.ApplicationData); }
		}

		/// <summary>
		/// The product's folder under the common application data, ending with a separator.
		/// </summary>
		public static string ProgramDataFolder
		{
			get { return LabelFolder(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar; }
		}

		public static bool IsXp
		{
			get { return Environment.OSVersion.Version.Major < 6; }
		}

		/// <summary>
		/// The folder list of a custom scan.
		/// </summary>
		public static string ScanFolderListFile
		{
			get { return Path.Combine(AppData, "ScanFolderList.txt"); }
		}

		/// <summary>
		/// A scheduled scan's folder list is this path followed by the schedule's Guid.
		/// </summary>
		public static string ScanFolderListFileSchedulerPrefix
		{
			get { return Path.Combine(AppData, "ScanFolderList_"); }
		}

		/// <summary>
		/// The download folders set in the Chrome profiles' Preferences.
		/// </summary>
		public static List<string> GetChromeDownloadFolders()
		{
			var folders = new List<string>();
			var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
			foreach (string preferences in ProfileFiles(Environment.SpecialFolder.LocalApplicationData, @"Google\Chrome\User Data", "Preferences"))
			{
				var root = json.DeserializeObject(File.ReadAllText(preferences)) as Dictionary<string, object>;
				object download, folder;
				if (root != null && root.TryGetValue("download", out download) && download is Dictionary<string, object>
					&& ((Dictionary<string, object>)download).TryGetValue("default_directory", out folder) && folder is string)
				{
					folders.Add((string)folder);
				}
			}
			return folders;
		}

		/// <summary>
		/// The download folders set in the Firefox profiles' prefs.js.
		/// </summary>
		public static List<string> GetFirefoxDownloadFolders()
		{
			var folders = new List<string>();
			var pref = new Regex(@"user_pref\(\s*""browser\.download\.dir""\s*,\s*(""(?:[^""\\]|\\.)*"")\s*\)");
			foreach (string prefs in ProfileFiles(Environment.SpecialFolder.ApplicationData, @"Mozilla\Firefox\Profiles", "prefs.js"))
			{
				Match match = pref.Match(File.ReadAllText(prefs));
				if (match.Success)
				{
					folders.Add(new JavaScriptSerializer().Deserialize<string>(match.Groups[1].Value));
				}
			}
			return folders;
		}

		private static string LabelFolder(Environment.SpecialFolder root)
		{
			string folder = Path.Combine(Environment.GetFolderPath(root), LabelSetup.LabelNameNoSpace);
			Directory.CreateDirectory(folder);
			return folder;
		}

		private static IEnumerable<string> ProfileFiles(Environment.SpecialFolder root, string profilesFolder, string fileName)
		{
			string profiles = Path.Combine(Environment.GetFolderPath(root), profilesFolder.Replace('\\', Path.DirectorySeparatorChar));
			if (!Directory.Exists(profiles))
			{
				yield break;
			}
			foreach (string profile in Directory.GetDirectories(profiles))
			{
				string file = Path.Combine(profile, fileName);
				if (File.Exists(file))
				{
					yield return file;
				}
			}
		}
	}
}

/*
 * Maps SpecialFolder to a path. Desktop comes from the platform's known folder; every other value
 * falls through to Downloads under the user profile.
 */
using System;
using System.IO;

namespace Helper
{
	public enum SpecialFolder
	{
		Downloads,
		Desktop
	}

	public static class SpecialFolders
	{
		/// <summary>
		/// The user's Downloads or Desktop folder.
		/// </summary>
		public static string GetPath(SpecialFolder folder)
		{
			if (folder == SpecialFolder.Desktop)
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}
			// Any value other than Desktop, including an out-of-range cast, ends up here.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
		}
	}
}

using Setup;

namespace Helper
{
	public static class ScheduledTasks
	{
		/// <summary>
		/// The prefix of the scheduled-scan task names.
		/// </summary>
		public const string ScanTaskNamePrefix = LabelSetup.LabelNameNoSpace + " Scan";
	}
}

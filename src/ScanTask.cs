/*
 * Holds one scheduled scan's settings: scan kind, start time, weekday flags and the command to
 * run. TaskName joins a shared prefix with ScheduleID.
 */
using AvSrvEngine;
using System;

namespace Helper
{
	public class ScanTask
	{
		public ScanType ScanType;
		public DateTime StartDt;
		public bool Enabled = true;
		public int ScheduleID;
		public string RunPath;
		public string Arguments;
        public bool Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday;
        public Guid Guid;

		/// <summary>
		/// Only a forced full scan gets a scan kind and arguments here. Otherwise both stay null
		/// until set from outside.
		/// </summary>
		public ScanTask(bool forceFullScan = false)
		{
			if (forceFullScan)
			{
				ScanType = new ScanType(ScanTypes.FullSystem);
				Arguments = "-Full " + Guid.Empty;
			}
		}

		public string TaskName
		{
			// For ScheduleID 3 the name is the prefix, a space, then 3.
			get { return string.Format("{0} {1}", ScheduledTasks.ScanTaskNamePrefix, ScheduleID); }
		}
	}
}

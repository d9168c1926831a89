using Helper.Proxy;
using System.IO;

namespace Helper
{
	public static class CommunicationManager
	{
		/// <summary>
		/// Deletes the request files handed to the engine in an earlier run.
		/// </summary>
		public static void Clear()
		{
			File.Delete(AvServiceProxy.QuarantineList);
			File.Delete(AvServiceProxy.HistoryList);
			File.Delete(AvServiceProxy.CleaningPath);
		}
	}
}

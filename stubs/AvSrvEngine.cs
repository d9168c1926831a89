// Stand-in for the antivirus engine service's contract (a Windows service, not in this
// repository): only what AvServiceProxy calls. There is no service behind it.

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;

namespace AvSrvEngine
{
	[ServiceContract(CallbackContract = typeof(IServiceCallback))]
	public interface IAvServiceEng
	{
		[OperationContract]
		AvState GetState();

		[OperationContract]
		bool Subscribe(Guid id);

		[OperationContract]
		void UnSubscribe();

		[OperationContract]
		void SetApEnabled(bool enable);

		[OperationContract]
		void Clean(string path);

		[OperationContract]
		void CleanFile(FileStatusData data);

		[OperationContract]
		void ScanFolder(List<string> folders, ScanTypes scanType, RunTypes runType);

		[OperationContract]
		FileStatusData ScanFile(string filePath, RunTypes runType, CleanAction action);

		[OperationContract]
		void AbortScan();

		[OperationContract]
		void SetOptions(string path);

		[OperationContract]
		void UpdateAlwaysAllowed(string path);

		[OperationContract]
		void RestoreFromQuarantine(string path);

		[OperationContract]
		void DeleteFromQuarantine(string path);

		[OperationContract]
		void DeleteFromHistory(string path);

		[OperationContract]
		void UpdateDatabase();

		[OperationContract]
		void ReloadEngine();

		[OperationContract]
		string GetDefinitionsVersion();
	}

	public interface IServiceCallback
	{
		[OperationContract(IsOneWay = true)]
		void OnAvPreScan(PreScanFileData data);

		[OperationContract(IsOneWay = true)]
		void OnAvReportFileStatusData(FileStatusData fileStatus);

		[OperationContract(IsOneWay = true)]
		void OnAvApReportFileStatusData(FileStatusData fileStatus);

		[OperationContract(IsOneWay = true)]
		void OnHistoryCompleted();

		[OperationContract(IsOneWay = true)]
		void OnQuarantineUpdated(bool metadataExists);

		[OperationContract(IsOneWay = true)]
		void OnQuarantineRestoreProgress(string originalFilePath, int percentCompleted);

		[OperationContract(IsOneWay = true)]
		void OnWatchdogReset();

		[OperationContract(IsOneWay = true)]
		void OnAvStateChanged(AvState state);

		[OperationContract(IsOneWay = true)]
		void OnAvReportProgress(string file, int percentCompleted);

		[OperationContract(IsOneWay = true)]
		void OnAvCleanCompleted(string path);

		[OperationContract(IsOneWay = true)]
		void OnAvCleanFileCompleted(FileStatusData data);

		[OperationContract(IsOneWay = true)]
		void OnUpdateDatabaseProgress(AvUpdate.UpdateProgressEventArgs args);

		[OperationContract(IsOneWay = true)]
		void OnUpdateDatabaseCompleted(AvUpdate.UpdateFinishedEventArgs args);

		[OperationContract(IsOneWay = true)]
		void OnEngineReloaded();
	}

	[Serializable]
	public class FileStatusData
	{
		public FileInfo FileDetails;
		public string ScanAnswer;
	}

	[Serializable]
	public class PreScanFileData
	{
	}

	[Serializable]
	public class ExcludedItem
	{
	}

	public enum AvState
	{
		Idle,
		Initialising,
		Running,
		Scanning,
		Updating,
		CheckForUpdate,
		Aborted
	}

	public enum ScanTypes
	{
		FullSystem,
		Quick,
		CustomFolders
	}

	public enum RunTypes
	{
	}

	public enum CleanAction
	{
	}

	public static class AvServiceEng
	{
		private static readonly string Folder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AvSrvEngine");

		public static readonly string DownloadFolderListPath = Path.Combine(Folder, "DownloadFolders.txt");
		public static readonly string StatusFilePath = Path.Combine(Folder, "Status.dat");
		public static readonly string CurrentStateFilePath = Path.Combine(Folder, "CurrentState.dat");

		public static void SerializeValues(string path, object values)
		{
			using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				new BinaryFormatter().Serialize(file, values);
			}
		}
	}
}

namespace AvUpdate
{
	[Serializable]
	public class UpdateProgressEventArgs : EventArgs
	{
	}

	[Serializable]
	public class UpdateFinishedEventArgs : EventArgs
	{
	}
}

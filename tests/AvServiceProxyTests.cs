/*
 * Tests AvServiceProxy with no live engine. Each test sets up the engine's shared state on disk,
 * sets the static Global flags, and calls the callback methods directly through IServiceCallback.
 * The files involved are CurrentState.dat, which holds the raw int of an AvState, the engine log
 * and the request files. xUnit builds a new instance for each test and then calls Dispose, which
 * undoes what the test changed.
 */
using AvSrvEngine;
using AvUpdate;
using Helper.Proxy;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Helper.Tests
{
	public class AvServiceProxyTests : IDisposable
	{
		public void Dispose()
		{
			// Global is static and shared by every test in the process. Without this reset, a test
			// that registers would let a later IsValidForScan check pass when it should fail.
			Global.IsRegistered = false;
			Global.Settings.DatabaseVersion = 0;
			File.Delete(AvServiceProxy.LogPath);
			File.Delete(AvServiceEng.CurrentStateFilePath);
		}

		private static void WriteState(AvState state)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(AvServiceEng.CurrentStateFilePath));
			// BitConverter writes the enum's int value as four bytes in platform byte order. For
			// example, Scanning is 3, so the file holds the bytes of 3, and GetState is expected
			// to read them back in that form.
			File.WriteAllBytes(AvServiceEng.CurrentStateFilePath, BitConverter.GetBytes((int)state));
		}

		[Fact]
		public void CreatingProxyArchivesLargeEngineLogAndClearsRequestFiles()
		{
			// The expected archive path is the log's folder, then the string k.bb returns for this
			// id, then the log's file name, then the number 1, then the log's extension.
			string archive = Path.GetDirectoryName(AvServiceProxy.LogPath) + k.bb(-120042062)
				+ Path.GetFileNameWithoutExtension(AvServiceProxy.LogPath) + 1 + Path.GetExtension(AvServiceProxy.LogPath);
			string[] requests = { AvServiceProxy.QuarantineList, AvServiceProxy.HistoryList, AvServiceProxy.CleaningPath };
			// The log is 1,048,577 bytes, one byte over 1 MiB, so building the proxy is expected
			// to move the whole log to the archive.
			File.WriteAllText(AvServiceProxy.LogPath, new string('x', 1048577));
			foreach (string request in requests)
			{
				File.WriteAllText(request, "left over");
			}
			try
			{
				Global.Proxy = new AvServiceProxy();

				Assert.Equal(1048577, new FileInfo(archive).Length);
				Assert.Equal(0, new FileInfo(AvServiceProxy.LogPath).Length);
				// These are the same three paths that CommunicationManager.Clear deletes.
				Assert.All(requests, request => Assert.False(File.Exists(request)));
			}
			finally
			{
				File.Delete(archive);
			}
		}

		[Fact]
		public void GetStateReadsStateFileOrGivesIdle()
		{
			var proxy = new AvServiceProxy();
			WriteState(AvState.Scanning);
			Assert.Equal(AvState.Scanning, proxy.GetState());

			File.Delete(AvServiceEng.CurrentStateFilePath);
			// With no state file, GetState is expected to give Idle rather than throw.
			Assert.Equal(AvState.Idle, proxy.GetState());
		}

		[Fact]
		public void IsValidForScanNeedsRegistrationOrTrialAndNoBusyState()
		{
			Global.Proxy = new AvServiceProxy();
			WriteState(AvState.Aborted);
			// Aborted is not a busy state, but the test is unregistered and Global.TrialExpired
			// starts true, so a scan is refused.
			Assert.False(Global.Proxy.IsValidForScan);

			Global.IsRegistered = true;
			// Registration alone is enough once the state is not busy. Both Aborted and Idle pass.
			Assert.True(Global.Proxy.IsValidForScan);
			WriteState(AvState.Idle);
			Assert.True(Global.Proxy.IsValidForScan);
			// These five states each block a scan even when registered. Together with the checks
			// above, a scan needs registration or an unexpired trial, and a state outside this
			// set.
			foreach (AvState busy in new[] { AvState.Updating, AvState.Initialising, AvState.Scanning, AvState.Running, AvState.CheckForUpdate })
			{
				WriteState(busy);
				Assert.False(Global.Proxy.IsValidForScan);
			}
		}

		[Fact]
		public void QuarantineRequestThatCannotBeWrittenIsNotSent()
		{
			// Every call that reaches the engine ends in Connect, which throws here.
			var proxy = new AvServiceProxy();
			// A directory at the list's path makes writing the quarantine list fail. Either call
			// reaching the engine would surface Connect's throw through Record.Exception, so a
			// null result shows the failed write stopped each call before sending.
			Directory.CreateDirectory(AvServiceProxy.QuarantineList);
			try
			{
				Assert.Null(Record.Exception(() => proxy.RestoreFromQuarantine(new[] { "restore" })));
				Assert.Null(Record.Exception(() => proxy.DeleteFromQuarantine(new[] { "delete" })));
			}
			finally
			{
				Directory.Delete(AvServiceProxy.QuarantineList);
			}
		}

		[Fact]
		public void DefinitionsVersionComesFromSettings()
		{
			Global.Settings.DatabaseVersion = 20261213;

			// The setting's long is expected back as its decimal string with nothing added.
			Assert.Equal("20261213", new AvServiceProxy().DefinitionsVersion);
		}

		[Fact]
		public void EngineCallbacksRaiseTheirEvents()
		{
			var proxy = new AvServiceProxy();
			// The calls go through the callback contract, the same way the engine's channel would
			// deliver them.
			IServiceCallback engine = proxy;
			var raised = new List<object>();
			var data = new FileStatusData { FileDetails = new FileInfo("sample.exe"), ScanAnswer = "clean" };
			var preScan = new PreScanFileData();
			var progress = new UpdateProgressEventArgs();
			var finished = new UpdateFinishedEventArgs();
			proxy.PreScan += d => raised.Add(d);
			proxy.ReportFileStatusData += d => raised.Add(d);
			proxy.ReportApFileStatusData += d => raised.Add(d);
			proxy.HistoryCompleted += () => raised.Add("history");
			proxy.QuarantineUpdated += exists => raised.Add(exists);
			// The handler concatenates the file and the percent, so "restored" and 50 record
			// "restored50".
			proxy.QuarantineRestoreProgress += (file, percent) => raised.Add(file + percent);
			proxy.SavapiChangedState += state => raised.Add(state);
			proxy.ReportProgress += (file, percent) => raised.Add(file + percent);
			proxy.CleanCompleted += path => raised.Add(path);
			proxy.CleanFileCompleted += d => raised.Add(d);
			proxy.UpdateDatabaseProgress += args => raised.Add(args);
			proxy.UpdateDatabaseFinished += args => raised.Add(args);
			proxy.EngineReloaded += () => raised.Add("reloaded");

			engine.OnAvPreScan(preScan);
			engine.OnAvReportFileStatusData(data);
			engine.OnAvApReportFileStatusData(data);
			engine.OnHistoryCompleted();
			engine.OnQuarantineUpdated(true);
			engine.OnQuarantineRestoreProgress("restored", 50);
			// OnWatchdogReset has no event in the expected list, so it raises nothing that is
			// subscribed here.
			engine.OnWatchdogReset();
			engine.OnAvStateChanged(AvState.Scanning);
			// Repeating the same state records only one AvState.Scanning below. SavapiChangedState
			// is expected to fire only when the state changes, while AvState still holds the
			// latest value.
			engine.OnAvStateChanged(AvState.Scanning);
			engine.OnAvReportProgress("scanned", 75);
			engine.OnAvCleanCompleted("cleaned");
			engine.OnAvCleanFileCompleted(data);
			engine.OnUpdateDatabaseProgress(progress);
			engine.OnUpdateDatabaseCompleted(finished);
			engine.OnEngineReloaded();

			// Fifteen callbacks give thirteen entries. The watchdog reset and the repeated state
			// add nothing.
			Assert.Equal(new object[] { preScan, data, data, "history", true, "restored50", AvState.Scanning, "scanned75", "cleaned", data, progress, finished, "reloaded" }, raised);
			Assert.Equal(AvState.Scanning, proxy.AvState);
		}

		[Fact]
		public void ResetEventsDropOrReplaceHandlers()
		{
			var proxy = new AvServiceProxy();
			var data = new FileStatusData { FileDetails = new FileInfo("sample.exe") };
			var raised = new List<string>();
			proxy.PreScan += d => raised.Add("preScan");
			proxy.ReportFileStatusData += d => raised.Add("status");
			proxy.SavapiChangedState += s => raised.Add("state");
			proxy.ReportProgress += (f, p) => raised.Add("progress");
			proxy.CleanCompleted += p => raised.Add("clean");
			proxy.CleanFileCompleted += d => raised.Add("cleanFile");
			proxy.ReportApFileStatusData += d => raised.Add("old global");
			proxy.HistoryCompleted += () => raised.Add("history");

			// Between them, the two resets drop all six scan and clean handlers but keep
			// HistoryCompleted.
			proxy.ResetEvents();
			proxy.ResetEventsForCleaning();
			// SetGlobalEvent replaces the ReportApFileStatusData handler instead of adding one, so
			// "old global" never fires.
			proxy.SetGlobalEvent(d => raised.Add("new global"));
			proxy.OnAvPreScan(new PreScanFileData());
			proxy.OnAvReportFileStatusData(data);
			proxy.OnAvStateChanged(AvState.Running);
			proxy.OnAvReportProgress("file", 1);
			proxy.OnAvCleanCompleted("path");
			proxy.OnAvCleanFileCompleted(data);
			proxy.OnAvApReportFileStatusData(data);
			proxy.OnHistoryCompleted();

			Assert.Equal(new[] { "new global", "history" }, raised);
		}
	}
}

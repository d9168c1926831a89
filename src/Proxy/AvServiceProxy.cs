/*
 * Acts as the client side of a duplex named-pipe WCF link to the scanning service. Each command
 * method calls through the IAvServiceEng channel; if that call throws, it runs Connect once and
 * repeats the call. The IServiceCallback methods pass service notifications on to the public
 * events. Bulky inputs such as found issues, exclusions and quarantine or history items are
 * written to files under Helper.AppData, and only the file path goes over the pipe. A five-second
 * timer reconnects when no pipe is open, and GetState reads the current state from a file instead
 * of the channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using AvSrvEngine;
using AvUpdate;
using Helper;
using Setup;

// ReSharper disable All

namespace Helper.Proxy
{
    /// <summary>
    /// Connect wraps this same object in its InstanceContext, so the service's callbacks arrive at
    /// the On... methods of this instance.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class AvServiceProxy : IServiceCallback, IDisposable
    {
        #region Properties
        /// <summary>
        /// Each list file below is joined to Helper.AppData. RestoreFromQuarantine and
        /// DeleteFromQuarantine share the quarantine list file, and each overwrites it before
        /// handing its path to the service.
        /// </summary>
        private static readonly string QuarantineListFileName = k.bb(-120037884);

        public static readonly string
            QuarantineList = Path.Combine(Helper.AppData, QuarantineListFileName);

        private static readonly string HistoryListFileName = k.bb(-120037862);

        public static readonly string
            HistoryList = Path.Combine(Helper.AppData, HistoryListFileName);

        private static readonly string AlwaysAllowedListFileName = k.bb(-120037841);

        public static readonly string
            AlwaysAllowedList = Path.Combine(Helper.AppData, AlwaysAllowedListFileName);

        private static readonly string CleaningPathFileName = k.bb(-120037818);

        public static readonly string
            CleaningPath = Path.Combine(Helper.AppData, CleaningPathFileName);

        private static readonly string LogPathFileName = k.bb(-120037798);
        /// <summary>
        /// Built by plain string concatenation rather than Path.Combine, so any separator must
        /// already be part of the appended name.
        /// </summary>
        public static readonly string LogPath = Helper.ProgramDataFolder + LogPathFileName;

        /// <summary>
        /// Channel proxy created by Connect and replaced on every reconnect; it stays null until
        /// the first Connect, and PipeState reports that as Closed.
        /// </summary>
        private IAvServiceEng m_AvServiceEngine;
        /// <summary>
        /// Owns the pipe connection; Connect aborts the previous factory before building a new one,
        /// so only one connection is kept.
        /// </summary>
        private DuplexChannelFactory<IAvServiceEng> m_EngineChannelFactory;
        /// <summary>
        /// Log size is captured once in the constructor and reset only by BackupLog; LogMessage
        /// does not add to it, so the 1 MB check sees the log as it was at startup.
        /// </summary>
        private int m_iLogFileSize;

        #region Events

        /// <summary>
        /// Each event here is raised only by its matching On... callback method, which checks for
        /// null before invoking, so having no subscriber is harmless.
        /// </summary>
        public event ReportPreScanFileDataDelegate PreScan;

        public event ReportFileStatusDataDelegate ReportFileStatusData;

        /// <summary>
        /// SetGlobalEvent replaces this event's whole handler list instead of adding to it.
        /// </summary>
        public event ReportFileStatusDataDelegate ReportApFileStatusData;
        public event SavapiChangedStateDelegate SavapiChangedState;

        public event ReportProgressDelegate ReportProgress;

        public event ReportProgressDelegate QuarantineRestoreProgress;
        public event CleanCompletedDelegate CleanCompleted;
        public event CleanFileCompletedDelegate CleanFileCompleted;
        public event Action HistoryCompleted;
        public event Action EngineReloaded;
        public event Action<bool> QuarantineUpdated;
        /// <summary>
        /// UpdateDatabase assigns these two events directly, so each update call drops the handlers
        /// from the previous one.
        /// </summary>
        public event Action<UpdateFinishedEventArgs> UpdateDatabaseFinished;
        public event Action<UpdateProgressEventArgs> UpdateDatabaseProgress;

        #endregion

        #region Public Fields
        /// <summary>
        /// Last state passed through OnAvStateChanged, kept so repeated notifications of the same
        /// state can be dropped.
        /// </summary>
        public AvState AvState;
        /// <summary>
        /// Scan clears this list and Clean serializes its current contents to CleaningPath; no
        /// method in this class adds items to it.
        /// </summary>
        public List<FileStatusData> FoundIssues = new List<FileStatusData>();
        /// <summary>
        /// Period is 5000 ms. The Elapsed handler stops the timer while it works and restarts it
        /// itself, except when the pipe is already open.
        /// </summary>
        System.Timers.Timer _tmrThread = new System.Timers.Timer(5000);

        public string DefinitionsVersion
        {
            get
            {
                // A nonzero version stored in settings wins; only 0 makes the getter ask the
                // service through GetDefinitionsVersion.
                if (Global.Settings.DatabaseVersion != 0)
                {
                    return Global.Settings.DatabaseVersion.ToString();
                }

                return GetDefinitionsVersion();
            }
        }

        public bool IsValidForScan
        {
            get
            {
                // Trial expired?
                if ((!Global.IsRegistered) && (Global.TrialExpired))
                {
                    LogMessage(k.bb(-120037776));
                    return false;
                }

                // State comes from the state file through GetState, not from the pipe, so this
                // check works while disconnected.
                AvState state = Global.Proxy.GetState();
                // Five busy states block a scan. Any other state allows it, including Idle, which
                // GetState also returns when the state file cannot be read.
                bool returnValue = (state != AvState.Updating) &&
                                   (state != AvState.Initialising) &&
                                   (state != AvState.Scanning) &&
                                   (state != AvState.Running) &&
                                   (state != AvState.CheckForUpdate);

                if (!returnValue)
                {
                    LogMessage(k.bb(-120037456) + state);
                }

                return returnValue;
            }
        }
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new AvService proxy.
        /// </summary>
        public AvServiceProxy()
        {

            // The constructor never calls Connect itself, so the first connection attempt comes
            // from the timer about five seconds later.
            _tmrThread.Elapsed += _tmrThread_Elapsed;
            _tmrThread.Start();

            CommunicationManager.Clear();

            // Size is read only when the file exists; BackupLog then rolls the log only if it is
            // larger than 1048576 bytes, so a 2,000,000-byte log is copied to the next numbered
            // file and emptied.
            FileInfo fInfo = new FileInfo(LogPath);
            m_iLogFileSize = fInfo.Exists ? (int) fInfo.Length : 0;
            if (File.Exists(LogPath))
            {
                BackupLog(1048576); // 1MB
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Is the pipe open
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Only Opened counts as connected; Created, Opening, Closing, Closed and Faulted
                // all give false.
                return PipeState == CommunicationState.Opened;
            }
        }

        void LogMessage(string message)
        {
            // Every call opens the log in append mode and closes it again, and any write error is
            // swallowed so logging never throws into the caller.
            try
            {
                using (TextWriter writer = new StreamWriter(LogPath, true))
                {
                    writer.WriteLine(k.bb(-120037407), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), message);
                }
            }
            catch
            {
            }
        }

        public bool Connect()
        {
            LogMessage(k.bb(-120037389));
            // Aborting the old factory first drops its channel before the replacement is built.
            if (m_EngineChannelFactory != null)
            {
                m_EngineChannelFactory.Abort();
            }
            // Unsecured named-pipe binding. The address is a k.bb prefix plus
            // LabelSetup.LabelNameNoSpace, and the InstanceContext routes the service's callbacks
            // back to this object.
            m_EngineChannelFactory = new DuplexChannelFactory<IAvServiceEng>(new InstanceContext(this), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                                                , new EndpointAddress(k.bb(-120037603) + LabelSetup.LabelNameNoSpace));
            // A faulted factory leads to a reconnect through m_EngineChannelFactory_Faulted.
            m_EngineChannelFactory.Faulted += m_EngineChannelFactory_Faulted;

            try
            {
                List<string> listDownloadFolders = new List<string>();
                // Helper.IsXp false gives the Downloads folder; true gives the Desktop and
                // Personal folders instead.
                if (!Helper.IsXp)
                {
                    listDownloadFolders.Add(
                        SpecialFolders.GetPath(SpecialFolder.Downloads));
                }
                else
                {
                    listDownloadFolders.Add(
                        Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                    listDownloadFolders.Add(
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                }

                // Get all Chrome download folders
                foreach (string chromeFolder in Helper.GetChromeDownloadFolders())
                {
                    if (listDownloadFolders.Contains(chromeFolder))
                    {
                        continue;
                    }
                    listDownloadFolders.Add(chromeFolder);
                }

                // Get all Firefox download folders
                foreach (string firefoxFolder in Helper.GetFirefoxDownloadFolders())
                {
                    if (!listDownloadFolders.Contains(firefoxFolder))
                    {
                        listDownloadFolders.Add(firefoxFolder);
                    }
                }

                // Save all folders 
                File.WriteAllLines(
                    AvSrvEngine.AvServiceEng.DownloadFolderListPath, listDownloadFolders);

                LogMessage(k.bb(-120037575));
                // CreateChannel leaves the channel in the Created state; the Subscribe call that
                // follows is what first opens the pipe.
                m_AvServiceEngine = m_EngineChannelFactory.CreateChannel();
                LogMessage(k.bb(-120037543));

                // A fresh Guid is sent on every connect. If Subscribe returns false, Connect
                // returns false before reading state or loading settings.
                bool bSuccess = Subscribe();
                LogMessage(bSuccess ? k.bb(-120039278) : k.bb(-120037510));

                if (!bSuccess)
                {
                    return false;
                }

                // Change status
                OnAvStateChanged(m_AvServiceEngine.GetState());

                // We might not be loaded if we're connecting because of an initial service error
                if (!Global.Settings.IsLoaded)
                {
                    LogMessage(k.bb(-120039258));
                    Global.Settings.Load();
                }
                else
                {
                    LogMessage(k.bb(-120039225));
                }

            }
            catch (Exception ex)
            {
                LogMessage(k.bb(-120039183) + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A fault is ignored while the current channel is still Opened or Opening; in any other
        /// state it reconnects at once.
        /// </summary>
        void m_EngineChannelFactory_Faulted(object sender, EventArgs e)
        {
            LogMessage(k.bb(-120039423));

            if (((IClientChannel)m_AvServiceEngine).State == CommunicationState.Opened ||
                ((IClientChannel)m_AvServiceEngine).State == CommunicationState.Opening)
            {
                return;
            }
            Connect();
        }

        public CommunicationState PipeState
        {
            get
            {
                // No channel yet counts as Closed, which the timer handler answers with Connect.
                if (m_AvServiceEngine == null)
                {
                    return CommunicationState.Closed;
                }
                return ((IClientChannel)m_AvServiceEngine).State;
            }
        }

        public bool Subscribe()
        {
            try
            {
                // Errors are logged and reported as false rather than thrown, so Connect can
                // return false cleanly.
                return m_AvServiceEngine.Subscribe(Guid.NewGuid());
            }
            catch (Exception error)
            {
                LogMessage(k.bb(-120039403) + error.Message);
                return false;
            }
        }

        public void SetApEnable(bool enable)
        {
            try
            {
                // Retry pattern used by most commands below: a first failure triggers one Connect,
                // and if it succeeds the call is repeated once. An exception from the repeated
                // call reaches the caller.
                m_AvServiceEngine.SetApEnabled(enable);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.SetApEnabled(enable);
                }
            }
        }

        public void Clean()
        {
            //Save the items off first.
            AvServiceEng.SerializeValues(CleaningPath, FoundIssues);
            try
            {
                m_AvServiceEngine.Clean(CleaningPath);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.Clean(CleaningPath);
                }
            }
        }

        public void CleanFile(FileStatusData data)
        {
            try
            {
                m_AvServiceEngine.CleanFile(data);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.CleanFile(data);
                }
            }
        }

        public void Scan(ScanType scanType, RunTypes runType)
        {
            // An empty folder list returns early without clearing FoundIssues or contacting the
            // service.
            if (scanType.Folders.Count == 0)
            {
                return;
            }

            // Cleared before the scan starts, so a later Clean does not send issues from an
            // earlier scan.
            FoundIssues.Clear();

            try
            {

                m_AvServiceEngine.ScanFolder(scanType.Folders,
                    scanType.ScanToPerform, runType);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.ScanFolder(scanType.Folders, scanType.ScanToPerform, runType);
                }
            }

        }

        public FileStatusData ScanFile(string filePath, RunTypes runType, CleanAction action)
        {
            try
            {
                return m_AvServiceEngine.ScanFile(filePath, runType, action);
            }
            catch
            {
                // Returns the repeated call's result after a reconnect; if Connect fails, control
                // falls through to null.
                if (Connect())
                    return m_AvServiceEngine.ScanFile(filePath, runType, action);
            }
            return null;
        }
        public void Unsubscribe()
        {
            try
            {
                m_AvServiceEngine.UnSubscribe();
            }
            catch
            {
                // After a reconnect, which subscribes again with a new Guid, the unsubscribe is
                // sent on the new channel.
                if (Connect())
                {
                    m_AvServiceEngine.UnSubscribe();
                }
            }
        }

        public void AbortScan()
        {
            // The state is set to Aborted locally before the service call, so listeners are told
            // even if the call fails.
            OnAvStateChanged(AvState.Aborted);
            try
            {
                m_AvServiceEngine.AbortScan();
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.AbortScan();
                }
            }
        }
        
        public void Dispose()
        {
            // The timer is disposed first so it cannot start a reconnect during teardown.
            // Unsubscribe can still reconnect once if its call fails, before the factory is
            // aborted.
            _tmrThread.Dispose();
            Unsubscribe();
            if (m_EngineChannelFactory != null)
            {
                m_EngineChannelFactory.Abort();
            }
        }

        ////////////////////////////////////
        // Options
        ////////////////////////////////////

        public void SetOptions(string path)
        {
            try
            {
                m_AvServiceEngine.SetOptions(path);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.SetOptions(path);
                }
            }
        }

        public void UpdateAlwaysAllowed(List<ExcludedItem> items)
        {
            //No exclusion list, no file to write.
            if (items.Count == 0)
            {
                try
                {
                    m_AvServiceEngine.UpdateAlwaysAllowed(k.bb(-120039375));
                }
                catch
                {
                    if (Connect())
                    {
                        m_AvServiceEngine.UpdateAlwaysAllowed(k.bb(-120039375));
                    }
                }
                return;
            }

            //Just serialize the list, the service reads it back.
            BinaryFormatter formatter = new BinaryFormatter();

            try
            {
                using (FileStream file = new FileStream(AlwaysAllowedList,
                    FileMode.Create, FileAccess.Write))
                {
                    formatter.Serialize(file, items);
                }
            }
            catch (IOException error)
            {
                LogMessage(k.bb(-120039332) + error.Message);
                return;
            }
            catch (Exception ex)
            {
                LogMessage(ex.ToString());
                return;
            }

            try
            {
                m_AvServiceEngine.UpdateAlwaysAllowed(AlwaysAllowedList);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.UpdateAlwaysAllowed(AlwaysAllowedList);
                }
            }

        }

        ////////////////////////////////////
        // Quarantine
        ////////////////////////////////////

        public void RestoreFromQuarantine(IEnumerable<string> items)
        {
            try
            {
                // One item per line, overwriting any earlier list. If writing fails, the error is
                // logged and the service is not asked to restore anything.
                using (StreamWriter writer = new StreamWriter(QuarantineList))
                {
                    foreach (string item in items)
                    {
                        writer.WriteLine(item);
                    }
                }
            }
            catch (Exception error)
            {
                LogMessage(k.bb(-120039297) + error.Message);
                return;
            }
            try
            {
                m_AvServiceEngine.RestoreFromQuarantine(QuarantineList);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.RestoreFromQuarantine(QuarantineList);
                }
            }
        }

        public void DeleteFromQuarantine(IEnumerable<string> items)
        {
            try
            {
                // Writes the same quarantine file as RestoreFromQuarantine, so the two must not
                // overlap: the later call overwrites the file the service may still be reading.
                using (StreamWriter writer = new StreamWriter(QuarantineList))
                {
                    foreach (string item in items)
                    {
                        writer.WriteLine(item);
                    }
                }
            }
            catch (Exception error)
            {
                LogMessage(k.bb(-120038997) + error.Message);
                return;
            }
            try
            {
                m_AvServiceEngine.DeleteFromQuarantine(QuarantineList);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.DeleteFromQuarantine(QuarantineList);
                }
            }
        }
        

        ////////////////////////////////////
        // Callback
        ////////////////////////////////////       

        public void DeleteFromHistory(IEnumerable<string> items)
        {
            try
            {
                // Same write-then-send-path steps as the quarantine methods, using HistoryList.
                using (StreamWriter writer = new StreamWriter(HistoryList))
                {
                    foreach (string item in items)
                    {
                        writer.WriteLine(item);
                    }
                }
            }
            catch (Exception error)
            {
                LogMessage(k.bb(-120038954) + error.Message);
                return;
            }
            try
            {
                m_AvServiceEngine.DeleteFromHistory(HistoryList);
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.DeleteFromHistory(HistoryList);
                }
            }
        }

        /// <summary>
        /// Called by the service through the duplex channel. Like the other callbacks, it only
        /// forwards its data to the matching event when a handler is attached.
        /// </summary>
        public void OnAvPreScan(PreScanFileData data)
        {
            if (PreScan != null)
                PreScan(data);
        }

        public void OnAvReportFileStatusData(FileStatusData fileStatus)
        {
            // Subscribers are notified first, then the file name and scan answer are logged.
            if (ReportFileStatusData != null)
                ReportFileStatusData(fileStatus);
            LogMessage(string.Format(k.bb(-120039168),
                fileStatus.FileDetails.Name, fileStatus.ScanAnswer));
        }

        public void OnAvApReportFileStatusData(FileStatusData fileStatus)
        {
            // Real-time counterpart of OnAvReportFileStatusData; it writes the same log line and
            // raises the event that SetGlobalEvent can replace.
            if (ReportApFileStatusData != null)
                ReportApFileStatusData(fileStatus);
            LogMessage(string.Format(k.bb(-120039168),
                fileStatus.FileDetails.Name, fileStatus.ScanAnswer));
        }

        public void OnHistoryCompleted()
        {
            if (HistoryCompleted != null)
                HistoryCompleted();
        }
        
        public void OnQuarantineUpdated(bool metadataExists)
        {
            if (QuarantineUpdated != null)
                QuarantineUpdated(metadataExists);
        }

        public void OnQuarantineRestoreProgress(string originalFilePath, int percentCompleted)
        {

            if (QuarantineRestoreProgress != null)
                QuarantineRestoreProgress(originalFilePath, percentCompleted);


        }

        /// <summary>
        /// Accepted from the service but deliberately does nothing here.
        /// </summary>
        public void OnWatchdogReset()
        {
           
        }

        public void OnAvStateChanged(AvState state)
        {
            // Repeats are dropped: two Scanning notifications in a row raise SavapiChangedState
            // only for the first.
            if (state == AvState)
                return;
            AvState = state;
                if (SavapiChangedState != null)
                    SavapiChangedState(state);
        }

        public void OnAvReportProgress(string file, int percentCompleted)
        {
            if (ReportProgress != null)
                ReportProgress(file, percentCompleted);
        }

        public void OnAvCleanCompleted(string path)
        {
            if (CleanCompleted != null)
                CleanCompleted(path);
        }

        public void OnAvCleanFileCompleted(FileStatusData data)
        {
            if (CleanFileCompleted != null)
                CleanFileCompleted(data);
        }

        public void ResetEvents()
        {
            // Clears only these four handlers; the real-time, clean, update, history, quarantine
            // and reload handlers are kept.
            PreScan = null;
            ReportFileStatusData = null;
            SavapiChangedState = null;
            ReportProgress = null;
        }

        public void ResetEventsForCleaning()
        {
            // Clears only the two clean-completion handlers.
            CleanCompleted = null;
            CleanFileCompleted = null;
        }

        //Overrides the current default scan result event.
        public void SetGlobalEvent(ReportFileStatusDataDelegate reportData)
        {
            
            // Plain assignment replaces every earlier subscriber with this single delegate, or
            // with none if null is passed.
            ReportApFileStatusData = reportData;
        }

        #region Update
        public void UpdateDatabase(Action<UpdateProgressEventArgs> onProgress, Action<UpdateFinishedEventArgs> onFinished)
        {
            // The handlers are stored before the call, so progress callbacks that arrive while the
            // call is running find them.
            UpdateDatabaseProgress = onProgress;
            UpdateDatabaseFinished = onFinished;
            try
            {
                m_AvServiceEngine.UpdateDatabase();
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.UpdateDatabase();
                }
            }
        }

        public void OnUpdateDatabaseProgress(UpdateProgressEventArgs args)
        {
            if (UpdateDatabaseProgress != null)
                UpdateDatabaseProgress(args);
        }

        public void OnUpdateDatabaseCompleted(UpdateFinishedEventArgs args)
        {
            if (UpdateDatabaseFinished != null)
                UpdateDatabaseFinished(args);
        }
        #endregion

        #region ReloadEngine
        public void ReloadEngine()
        {
            try
            {
                m_AvServiceEngine.ReloadEngine();
            }
            catch
            {
                if (Connect())
                {
                    m_AvServiceEngine.ReloadEngine();
                }
            }
        }

        public void OnEngineReloaded()
        {
            // Raised when the service reports completion, separately from the ReloadEngine request
            // itself.
            if (EngineReloaded != null)
                EngineReloaded();
        }
        #endregion
        #endregion

        #region Private Methods


        private void _tmrThread_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped first so a slow pass, which may sleep or reconnect, cannot overlap the next
            // tick.
            _tmrThread.Stop();
            //No status file yet: connect and check again later.
            if (!File.Exists(AvSrvEngine.AvServiceEng.StatusFilePath))
            {
                Connect();
                _tmrThread.Start();
                return;
            }

            if (PipeState == CommunicationState.Opened)
            {
                // Returns without restarting the timer, so polling stops once the pipe is open.
                // Later drops rely on the Faulted handler or the retry inside each command.
                return;
            }
            if (PipeState == CommunicationState.Opening)
            {
                // Waits in one-second steps until opening finishes, then falls through to the
                // checks for the state it ended in.
                while (PipeState == CommunicationState.Opening)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            if (PipeState == CommunicationState.Closed)
            {
                Connect();
                _tmrThread.Start();
                return;
            }
            if (PipeState == CommunicationState.Closing)
            {
                // Waits for the close to finish before reconnecting. If that Connect leaves a
                // Created or Faulted channel, the check below tries once more.
                while (PipeState != CommunicationState.Closed)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                Connect();
            }
            if ((PipeState == CommunicationState.Created) || (PipeState == CommunicationState.Faulted))
            {
                Connect();
            }

            // Restarted after every path except the already-open return.
            _tmrThread.Start();
        }

        private void BackupLog(int maxSize)
        {
            try
            {
                // Rolls the log over only when the size captured at startup is larger than
                // maxSize; the 1 MB limit passed by the constructor is one example.
                if (m_iLogFileSize > maxSize)
                {
                    int i;
                    string shortFileName = Path.GetFileNameWithoutExtension(LogPath);
                    string extension = Path.GetExtension(LogPath);
                    string[] previousLogs = Directory.GetFiles(Path.GetDirectoryName(LogPath),
                                                                shortFileName + k.bb(-120037636));

                    int maxCount = 0;

                    for (i = 0; i < previousLogs.Length; i++)
                    {
                        string filePath = previousLogs[i];
                        // Walks back from the character before the last dot while it is a digit,
                        // so the number just before the extension is isolated.
                        int index = filePath.LastIndexOf('.') - 1;
                        while (Char.IsNumber(filePath[index]))
                        {
                            index--;
                        }
                        string count = filePath.Substring(index + 1);
                        count = count.Remove(count.IndexOf('.'));
                        int intCount = 0;
                        // A name with no number parses as 0, so it never raises maxCount.
                        int.TryParse(count, out intCount);
                        if (maxCount < intCount)
                        {
                            maxCount = intCount;
                        }
                    }

                    // One past the highest existing number, so existing copies ending in 1 and 3
                    // produce a new copy ending in 4, and no copies give 1.
                    maxCount++; // Increase it to the next number.
                    string backupFileName
                        = Path.GetDirectoryName(LogPath) + k.bb(-120042062) +
                          shortFileName + maxCount + extension;

                    // The copy overwrites any file of that name, then the live log is emptied and
                    // its tracked size reset to 0.
                    File.Copy(LogPath, backupFileName, true);
                    File.WriteAllText(LogPath, string.Empty);
                    m_iLogFileSize = 0;
                }
            }
            catch
            {
            }
        }
        #endregion

        public string GetDefinitionsVersion()
        {
            try
            {
                return m_AvServiceEngine.GetDefinitionsVersion();
            }
            catch
            {
                if (Connect())
                {
                    return m_AvServiceEngine.GetDefinitionsVersion();
                }
            }
            // A k.bb string is returned when the first call fails and the reconnect also fails.
            return k.bb(-120039148);
        }

        public AvState GetState()
        {
            try
            {
                // The first four bytes of the state file are read as an Int32 in machine byte
                // order and cast to AvState.
                byte[] buffer = File.ReadAllBytes(AvSrvEngine.AvServiceEng.CurrentStateFilePath);
                return (AvState)BitConverter.ToInt32(buffer, 0);
            }
            catch (Exception error)
            {
                LogMessage(k.bb(-120039138) + error.Message);
                return AvState.Idle;
            }
        }

        /// <summary>
        /// These delegate types are the signatures for the events above, so subscribers must match
        /// these exact parameter lists.
        /// </summary>
        public delegate void CleanCompletedDelegate(string file);
        public delegate void CleanFileCompletedDelegate(FileStatusData data);
        public delegate void ReportFileStatusDataDelegate(FileStatusData data);
        public delegate void ReportPreScanFileDataDelegate(PreScanFileData data);
        public delegate void ReportProgressDelegate(string file, int percentCompleted);
        public delegate void SavapiChangedStateDelegate(AvState state);

    }

    
}

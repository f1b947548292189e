/*
 * Runs scheduled backups on a background thread. Start reads policy and registry settings through
 * InitWorker to fix the first trigger time, then WorkerThread polls every five seconds for a due
 * trigger or a recent start request arriving over the monitor pipe. When the trigger is due and a
 * backup server answers, DoBackup opens a per-run log, runs start tasks, creates a named backup
 * set, backs up each watched folder through BackupManager, runs end tasks and closes the set.
 * BackupManager calls back into the OnBM handlers, which filter folders and files and keep the
 * counters that feed the log and the job-data XML. FinalizeBackup works out the next trigger from
 * the policy period and start time and stores it in the registry, and Stop raises the cancel flag,
 * signals the stop signaller and joins the thread.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Text;

using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

using DDSErrorLib;
using DDSClientServices;
using WelbeTix;
using AlneMex;
using System.ServiceProcess;

namespace AlmeVo
{
    /// <summary>
    /// Holds schedule state and per-run counters that are shared by the calling thread (Start,
    /// Stop), the worker thread, the BackupManager callbacks and FinalizeBackup.
    /// </summary>
    public class WELDAVIKScheduleWorker
    {
        public WELDAVIKScheduleWorker()
        {
        }

        #region member data

        /// <summary>
        /// Static because the WriteLogEntry overloads are static. While it is still empty, the
        /// StreamWriter in WriteLogEntry throws on the path and the empty catch drops the entry.
        /// </summary>
        static private string    m_szCurrentLogPathname      = "";

        /// <summary>
        /// Filled by InitData from the policy. DoBackup backs up its WatchedFolder entries in list
        /// order.
        /// </summary>
        protected ArrayList      m_alWatchedFolders          = new ArrayList();
        /// <summary>
        /// Any or All, read by IsFileTypeExcludedGlobally to decide whether m_ExcludedFiles lists
        /// extensions to skip or extensions to keep.
        /// </summary>
        WatchedFolder.FilterOp   m_globalFileFiltersOp;
        /// <summary>
        /// The folder DoBackup is currently backing up. The before-file and before-folder callbacks
        /// apply its exclusions, and while it is null they let everything through.
        /// </summary>
        private WatchedFolder m_WatchFolder;
        private ArrayList        m_Folders                   = new ArrayList();
        /// <summary>
        /// Global extension list filled by InitData. Entries are compared against a lower-cased
        /// extension that includes the leading dot, such as ".tmp".
        /// </summary>
        private ArrayList        m_ExcludedFiles             = new ArrayList();
        private ArrayList        m_ExcludedFolders           = new ArrayList();
        private ArrayList        m_FolderFilters             = new ArrayList();
        /// <summary>
        /// Only Hour and Minute are used, by FinalizeBackup. InitData parses the policy time onto a
        /// fixed date.
        /// </summary>
        private DateTime         m_dtStartTime;
        /// <summary>
        /// When the next backup is due. The worker loop compares it with DateTime.Now, and it is
        /// rewritten by InitWorker, a pipe start request, the prompt path, RandomizeTrigger,
        /// DoBackup and FinalizeBackup.
        /// </summary>
        private DateTime         m_dtTriggerTime;
        /// <summary>
        /// Compared case-insensitively by FinalizeBackup to choose the step to the next run, but
        /// exactly against "None" by InitData and DoBackup.
        /// </summary>
        private string           m_szPeriod                  = "Weekdays";

            // This is a temporary crutch until we call this engine as part of the general WELDAVIK architecture...
            # region BackupCommsServer integration

            private int              m_iRandomizeMinutes         = 360;
            /// <summary>
            /// One Random instance reused for every draw in RandomizeTrigger.
            /// </summary>
            private Random           randomNumbers               = new Random();
            private long             m_lMaxFileSize              = 209715200L;
            
            # endregion
            

        /// <summary>
        /// Non-null while a worker has been started. Start refuses a second start and Stop clears
        /// it after joining.
        /// </summary>
        private Thread m_WorkerThread;
        /// <summary>
        /// Created on the worker thread in WorkerThread, but Stop calls CancelOperation on it from
        /// the caller's thread.
        /// </summary>
        private BackupManager m_BackupManager;
        /// <summary>
        /// Read under the lock through the Cancelling getter in the worker loop, and read as the
        /// bare field in ExecuteTasks and FinalizeBackup.
        /// </summary>
        private bool m_bCancelling = false;

		/// <summary>
		/// Passed to Start. It names the BackupManager's client and appears in the log and the
		/// job-data XML.
		/// </summary>
		private string m_szComputerName = "";
        /// <summary>
        /// Incremented by OnBMProgressEvent for each error event and zeroed at the start of every
        /// DoBackup run.
        /// </summary>
        private int m_iErrorCount = 0;
        /// <summary>
        /// Cap on error lines written to the set log. OnBMProgressEvent keeps counting past it.
        /// </summary>
        private readonly int _MaxErrorsToLog = 1500;
        private int m_iExcludedFiles = 0;
        private int m_iExcludedFolders = 0;
        private int m_iFileCount = 0;
        /// <summary>
        /// Read from policy by InitFromPolicy. When true, a due trigger sends a prompt over the
        /// pipe instead of starting, unless the start came from a pipe request.
        /// </summary>
        private bool m_bPromptBeforeBackup = false;

        private LBLogger m_log = new LBLogger("Scheduler");
        /// <summary>
        /// Overridable from the registry in InitWorker. Start applies it after InitWorker, so the
        /// registry value is in force for the new thread.
        /// </summary>
        private ThreadPriority m_WorkerThreadPriority = ThreadPriority.BelowNormal;
        /// <summary>
        /// Handed to BackupManager.SleepMs when the worker thread creates the manager.
        /// </summary>
        private int m_iSleepCycleMs = 20;
        /// <summary>
        /// Number of .log files SetLogPath keeps in the log folder, counting the one about to be
        /// written.
        /// </summary>
        private int m_iMaxLogsToKeep = 30;
        /// <summary>
        /// Start-stage and end-stage tasks loaded by InitData. ExecuteTasks runs the enabled ones
        /// for a given stage.
        /// </summary>
        private ArrayList m_alClientTasks = new ArrayList();
        /// <summary>
        /// Upper bound on how long ExecuteTasks waits for each task process, in minutes.
        /// </summary>
        private int m_iMinutesToWaitRunningTasks = 3;

        /// <summary>
        /// Static, so the registry override applied in InitWorker is shared by every instance. A
        /// value of zero or less turns the service auto-start check off.
        /// </summary>
        private static int _clientAutoStartCheckPeriodInMinutes = 5;
        /// <summary>
        /// Uses the static period, which is already initialised when instance fields run.
        /// InitWorker sets it again at each start.
        /// </summary>
        private DateTime _nextAutoStartClientTime = DateTime.Now.AddMinutes(_clientAutoStartCheckPeriodInMinutes);
        /// <summary>
        /// Sleep after asking the service to start. It blocks the worker loop for this long.
        /// </summary>
        private int _postClientAutoStartSleepDelayMs = 10000;

        #region Signalers
        // Signalers
            private Signaller m_backupStopSignaller     = new Signaller("BackupStop");

            #endregion

        #endregion

        /// <summary>
        /// Sets the log pathname for the run named szName and prunes old logs by creation time.
        /// Example with m_iMaxLogsToKeep 30 and 32 existing logs: iFileCount is 33, iLast is 3, the
        /// three oldest logs and their .xml job files are deleted, and 29 old logs plus the new one
        /// remain. If two logs share the same creation ticks, SortedList.Add throws, the exception
        /// is logged and nothing is pruned.
        /// </summary>
        private void SetLogPath( string szName )
            {
            // ProgramData
            string szAppData = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );

            // C:\ProgramData\TelroLin\ObnoTra Scheduler\Logs
            string szSchedPath = Path.Combine( szAppData, @"TelroLin\ObnoTra Scheduler\Logs" );

            // C:\ProgramData\TelroLin\ObnoTra Scheduler\Logs\????????
            m_szCurrentLogPathname = Path.Combine( szSchedPath, szName );
            // The .log suffix makes the new file match the "*.log" pattern enumerated below on
            // later runs. GenerateJobDataXml appends ".xml" to this full name.
            m_szCurrentLogPathname += ".log";

            // Check the DIR exists
            if( !Directory.Exists( szSchedPath ) )
                {
                // A freshly created folder holds no logs, so there is nothing to prune.
                Directory.CreateDirectory( szSchedPath );
                return;
                }
            
            try
                {
                // Create a sorted list (ticks since midnight Jan 1, 0001 mapped to path) so we can enumerate log files.
                SortedList oloFileTimeMap = new SortedList();

                // Only .log files count toward the limit. Their .xml companions are removed
                // alongside them below.
                string[] saLogFilepathnames = Directory.GetFileSystemEntries( szSchedPath, "*.log" );
                foreach( string szLogPathname in saLogFilepathnames )
                    {
                    FileInfo oFileInfo = new FileInfo( szLogPathname );
                    // Keyed by creation ticks, so index 0 is always the oldest log.
                    oloFileTimeMap.Add( oFileInfo.CreationTime.Ticks, szLogPathname );
                    }

                // Determine if we have too many log file
                int iFileCount = oloFileTimeMap.Count + 1;
                if( iFileCount > m_iMaxLogsToKeep )
                    {
        			// Delete the oldest log files (lowest time stamp first).
        			for( int iLast = iFileCount - m_iMaxLogsToKeep, i = 0; i != iLast; i++ )
        				{
        				// Deletes in ascending key order, oldest first.
        				File.Delete( oloFileTimeMap.GetByIndex( i ).ToString() );	// Delete the log file...
        
        				// Is there an associated job data file?  If so, delete it as well.
        				string szXmlPathname = oloFileTimeMap.GetByIndex( i ).ToString() + ".xml";
        				// The job data file is the log pathname plus ".xml", the name
        				// GenerateJobDataXml writes.
        				if( File.Exists( szXmlPathname ) )
        					File.Delete( szXmlPathname );
        				}
					}
                
                }
            catch( Exception ouch )
                {
                // Pruning failures are logged and the run continues with the new log path already
                // set.
                m_log.LogException( ouch );
                }
            }

        /// <summary>
        /// Opens, appends and closes on every call, so each entry is on disk at once and no handle
        /// stays open between runs. An empty string writes a bare line break without a timestamp,
        /// which serves as a blank separator line. Every I/O error is swallowed.
        /// </summary>
        public static void WriteLogEntry( string sz )
            {
            StreamWriter oWriter = null;
            try
                {
                oWriter = new StreamWriter( m_szCurrentLogPathname, true );
                
                if( sz.Length > 0 )
                    oWriter.Write( DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss - " ) );
                
                oWriter.WriteLine( sz );
                }
            catch( Exception  )
                {
                } 
            finally
                {
                if( oWriter != null )
                    oWriter.Close();
                }
            }

        /// <summary>
        /// With bAppend false the file is truncated. DoBackup uses this for the first header line
        /// so a reused set name starts a clean log.
        /// </summary>
        public static void WriteLogEntry( string sz, bool bAppend, bool addTime )
            {
            StreamWriter oWriter = null;
            try
                {
                oWriter = new StreamWriter( m_szCurrentLogPathname, bAppend );
                
                if( addTime == true )
                    oWriter.Write( DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss - " ) );
                
                oWriter.WriteLine( sz );
                }
            catch( Exception  )
                {
                } 
            finally
                {
                if( oWriter != null )
                    oWriter.Close();
                }
            }

        /// <summary>
        /// Always timestamped, unlike the single-argument overload, which skips the timestamp for
        /// empty text.
        /// </summary>
        public static void WriteLogEntry( string sz, bool bAppend )
            {
            WriteLogEntry( sz, bAppend, true );
            }

        /// <summary>
        /// Cancel flag shared between Stop and the worker thread.
        /// </summary>
        private bool Cancelling
            {
            get
                {
				bool lockTaken = false;
				
                bool bValue;
				try
					{
					// The ref form records whether the lock was taken, so the finally block only
					// exits a monitor it actually entered.
					Monitor.Enter( this, ref lockTaken );
					bValue = m_bCancelling;
					}
				finally 
					{	
					if (lockTaken) 
						Monitor.Exit( this );
					}
                
                return bValue;
                }

            set
                {
                m_bCancelling = value;
                }
            }

		/// <summary>
		/// Returns false if a worker is already running. Otherwise it returns true even when
		/// InitWorker fails, because the thread still starts with a trigger an hour out.
		/// </summary>
		public bool Start( string szComputerName )
			{
			if( m_WorkerThread != null )
				return false;
			
            Cancelling              = false;
			m_szComputerName        = szComputerName;

            // A failed start waits an hour before its first try, as DoBackup does after a policy
            // failure.
            if( !InitWorker( szComputerName ) )
                m_dtTriggerTime = DateTime.Now.AddHours( 1 );
            // The thread is created after InitWorker so that the priority InitWorker read from the
            // registry is the one applied.
            m_WorkerThread = new Thread( new ThreadStart( this.WorkerThread ) );
			m_WorkerThread.Priority = m_WorkerThreadPriority;
			m_WorkerThread.Start();
			// Spins until the new thread is running, so a caller that returns from Start can rely
			// on the thread having begun.
			while( !m_WorkerThread.IsAlive )
				{}

			return true;
			}

		/// <summary>
		/// Order matters: the flag and the signaller are raised first so the folder loop and
		/// BackupManager see the stop, CancelOperation interrupts the current request, and Join
		/// waits for the loop to exit. Only then are the signaller and the flag reset so a later
		/// Start begins clean.
		/// </summary>
		public bool Stop()
			{
			Cancelling = true;
			m_backupStopSignaller.Set();

			if( m_BackupManager != null )
				m_BackupManager.CancelOperation();

			if( m_WorkerThread != null )
				{
				// Can block for up to the five-second poll sleep, plus any backup, task wait or
				// service auto-start sleep still in progress.
				m_WorkerThread.Join();
				m_WorkerThread = null;
				}

            m_backupStopSignaller.Reset();

			Cancelling = false;
			return true;
			}

        /// <summary>
        /// Reads only PromptBeforeBackup. It returns true from inside the try on success, while any
        /// exception logs the error and returns false.
        /// </summary>
        private bool InitFromPolicy()
            {
            bool bRetValue = false;
            try
                {
                ClientPolicyManager oCPM = new ClientPolicyManager( true );
                oCPM.Load();

                m_bPromptBeforeBackup = oCPM.GetBoolValue( "PromptBeforeBackup" );
                m_log.Log( "Prompt before backup start: " + m_bPromptBeforeBackup.ToString() );

                return true;
                }

            catch( System.FormatException ouch )
                {
                m_log.Log( LBLogger.Level.Error, "Unable to start scheduled backup due to errors in the local policy.", true );
                m_log.Log( LBLogger.Level.Debug, ouch.Message );
                }
                
            catch( Exception ouch )
                {
                m_log.Log( LBLogger.Level.Error, "Unable to start scheduled backup due to errors in the local policy.", true );
                m_log.Log( LBLogger.Level.Debug, ouch.ToString() );
                }
                
            return bRetValue;
            }

        /// <summary>
        /// Reloaded by DoBackup on every run, so policy edits take effect at the next backup
        /// without restarting the worker. Returns false when backup is disabled or the policy
        /// cannot be read, and DoBackup then retries in an hour.
        /// </summary>
        private bool InitData()
            {
            bool    bRetVal = false;

            try
                {
                ClientPolicyManager oCPM = new ClientPolicyManager( true );
                oCPM.Load();

                if( oCPM.BackupEnabled == true )
                    {
                    m_szPeriod = oCPM.GetStringValue( "SchedulerInterval" );
                    // "None" only logs here and still returns true. DoBackup decides whether to go
                    // on, depending on whether the run was requested.
                    if( m_szPeriod == "None" )
                        {
					    m_log.Log( LBLogger.Level.Warning, "Scheduled backup not started as scheduler period is set to None.", false );
                        }

                    oCPM.GetWatchedFolders( m_alWatchedFolders, false );
                    oCPM.GetGlobalFileFilters( ref m_ExcludedFiles, ref m_globalFileFiltersOp );

                    // en-GB day/month parsing on a fixed date, so only the time of day from the
                    // policy matters. For example, "21:30" gives Hour 21 and Minute 30 for
                    // FinalizeBackup.
                    System.IFormatProvider format = new System.Globalization.CultureInfo("en-GB", true);
                    m_dtStartTime = DateTime.Parse( "01/01/2004 " + oCPM.GetStringValue("SchedulerStartTime"), format );
                    // The policy gives hours and the field holds minutes. For example, 6 hours
                    // becomes 360, the upper bound passed to RandomizeTrigger after each run.
                    m_iRandomizeMinutes = (int)oCPM.GetInt32Value("SchedulerRandomizeHours");
                    m_iRandomizeMinutes *= 60;

                    oCPM.GetClientTasks( ref m_alClientTasks );

                    bRetVal = true;
                    }

                else
                    {
                    // Backup is disabled here (restore-only), so InitData returns false.
                    m_log.Log( LBLogger.Level.Warning, "Scheduled backup not started as client is restore-only.", false );
                    }
                }
                
            catch( System.FormatException ouch )
                {
                m_log.Log( LBLogger.Level.Info, "Unable to start scheduled backup due to errors in the local policy.", true );
                m_log.Log( LBLogger.Level.Debug, ouch.Message );
                }
                
            catch( Exception ouch )
                {
                m_log.Log( LBLogger.Level.Info, "Unable to start scheduled backup due to errors in the local policy.", true );
                m_log.Log( LBLogger.Level.Debug, ouch.ToString() );
                }
                
            return bRetVal;
            }

        // Initialize worker thread from policy file and registry.
        private bool InitWorker( string szComputerName )
        {
            // Decides the first trigger time. A new or changed policy file, or a very low
            // randomize setting, reschedules from now. Otherwise a stored future NextTriggerTime
            // is kept, and a past or unparsable one is replaced by now plus two minutes (prompt
            // mode) or plus a random delay.
            bool retVal = false;

            try
            {
                // Must run first because the trigger choice below depends on
                // m_bPromptBeforeBackup.
                if( InitFromPolicy() == false )
                    return false;

                _nextAutoStartClientTime = DateTime.Now.AddMinutes(_clientAutoStartCheckPeriodInMinutes);

                // The policy file's LastWriteTime ticks are compared with the stamp saved in the
                // registry to detect policy changes between starts.
                FileInfo fi = new FileInfo(ClientPolicyManager.PolicyPathname);

                string subKey = "Software\\TelroLin Software\\ObnoTra\\ObnoTra Scheduler\\";
                bool bRW         = true;
                object objValue  = "";

                // OpenSubKey returns null when the key is missing. The following GetValue then
                // throws, and the catch below logs it and returns false.
                RegistryKey    rk = Registry.LocalMachine.OpenSubKey( subKey, bRW );
                
                bool bFirstRun      = false;
                // Defaults to 90 minutes unless the registry supplies StartRandomizeMinutes.
                int iRandomMinutes  = 90;
                objValue            = rk.GetValue( "StartRandomizeMinutes" );
                if( objValue != null )
                    iRandomMinutes = Convert.ToInt32( objValue );

                // Attempt to read the WELDAVIKClientIni timestamp from the registry
                objValue = rk.GetValue( "WELDAVIKClientIniStamp" );

                // If there is no stamp or the stamp has changed, force reset the next scheduled trigger time
                if( objValue == null )
                    {
                    // With no stamp this is treated as the first run, and the randomize window is
                    // forced back to 90 minutes.
                    m_log.Log( "null WELDAVIKClientIniStamp detected." );
                    bFirstRun = true;
                    iRandomMinutes = 90;
                    }

                else if( fi.LastWriteTime.Ticks.ToString() != objValue.ToString() )
                    {
                    // A changed policy file also reschedules from now, but it keeps any registry
                    // randomize value.
                    m_log.Log( "WELDAVIKClientIniStamp time mis-match." );
                    bFirstRun = true;
                    }

                if(bFirstRun)
                    {
                    m_log.Log( "Updating WELDAVIKClientIniStamp." );
                    // Saving the current ticks means the next start compares against this policy
                    // version.
                    rk.SetValue( "WELDAVIKClientIniStamp", fi.LastWriteTime.Ticks.ToString() );
                    }

                // If the randomize time is very low, bump it up - this is primarily
                // to avoid an overloaded backup server for deployments.
                if( iRandomMinutes < 10 )
                    {
                    // The registry is reset to 90 for later starts, but this run still uses the
                    // low value. RandomizeTrigger then adds exactly that many minutes, for example
                    // 5 gives now plus 5.
                    m_log.Log( "High-priority randomize time of " + iRandomMinutes.ToString() + " minutes detected." );
                    rk.SetValue( "StartRandomizeMinutes", "90" );
                    bFirstRun = true;
                    }

                // A missing stored trigger, or any of the first-run conditions above, reschedules
                // from the current time.
                objValue = rk.GetValue( "NextTriggerTime" );
                if( objValue == null || bFirstRun )
                {
					// {0:d} on an int prints plain decimal minutes.
					m_log.Log( string.Format( "Scheduling backup for now + {0:d}", iRandomMinutes ) );
					m_dtTriggerTime = DateTime.Now;
					RandomizeTrigger( iRandomMinutes );
                }
                else
                {
                    // Set when the stored value cannot be parsed, so it is handled like a trigger
                    // that has already passed.
                    bool bAdvanceBy2 = false;

                    try 
                    { 
                        // Parsed with the current culture. FinalizeBackup writes it with
                        // DateTime.ToString under the same culture.
                        m_dtTriggerTime = DateTime.Parse( objValue.ToString() );
                        m_log.Log( "Registry startup trigger time is " + m_dtTriggerTime.ToLongDateString() + " " + m_dtTriggerTime.ToLongTimeString() );
                    }
                    catch
                    {
                        m_log.Log( "Invalid start time detected in registry." );
                        bAdvanceBy2 = true;
                    }

                    // A trigger still in the future is kept unchanged, so restarts do not push a
                    // planned backup around.
                    if( bAdvanceBy2 || m_dtTriggerTime < DateTime.Now )
                    {
                        m_dtTriggerTime = DateTime.Now;

                        if( m_bPromptBeforeBackup )
                        {
                            m_log.Log( "Advancing pre-prompt trigger time by 2 minutes." );
                            // In prompt mode the user is asked shortly after start instead of
                            // waiting out a random delay.
                            m_dtTriggerTime = m_dtTriggerTime.AddMinutes( 2d );
                        }
                        else
                        {
                            m_log.Log( "Randomizing auto-backup trigger time by " + iRandomMinutes.ToString() + " minutes." );
                            RandomizeTrigger( iRandomMinutes );
                        }
                    }
                }

                m_log.Log( "Startup trigger time: " + m_dtTriggerTime.ToLongDateString() + " " + m_dtTriggerTime.ToLongTimeString() );

                // Get other info from registry - this used to be in the TrueFile job but was moved here for better control.

				// Worker Thread Priority
				m_WorkerThreadPriority = ThreadPriority.BelowNormal;
				objValue = rk.GetValue( "WorkerThreadPriority" );
				if( objValue != null )
				{
					// Matching is case-insensitive. An unrecognised value leaves BelowNormal but
					// is still logged.
					string sztp = objValue.ToString().ToLower();
					if( sztp == "normal" )
						m_WorkerThreadPriority = ThreadPriority.Normal;
					else if( sztp == "abovenormal" )
						m_WorkerThreadPriority = ThreadPriority.AboveNormal;
					else if( sztp == "belownormal" )
						m_WorkerThreadPriority = ThreadPriority.BelowNormal;
					else if( sztp == "lowest" )
						m_WorkerThreadPriority = ThreadPriority.Lowest;

					m_log.Log( "Setting scheduler worker thread priority to " + m_WorkerThreadPriority.ToString() );
				}

				// Worker Thread Sleep Cycle MS
				objValue = rk.GetValue( "WorkerThreadSleepCycleMs" );
				if( objValue != null )
					{
					// Passed to BackupManager.SleepMs when the worker thread starts.
					m_iSleepCycleMs = Convert.ToInt32( objValue );
					}

				// Max logs
				objValue = rk.GetValue( "MaxLogs" );
				// Read by SetLogPath when each run prunes the log folder.
				if( objValue != null )
					m_iMaxLogsToKeep = Convert.ToInt32( objValue );


				// Task running wait time
				objValue = rk.GetValue( "TaskWaitPeriod" );
				// Read by ExecuteTasks as the per-task wait in minutes.
				if( objValue != null )
					m_iMinutesToWaitRunningTasks = Convert.ToInt32( objValue );

                // Client service autostart delay
                objValue = rk.GetValue("ClientServiceAutoStartDelayMinutes");
                // Writes the static period, so it also changes when
                // CheckClientServiceRunningStatus fires.
                if (objValue != null)
                    _clientAutoStartCheckPeriodInMinutes = Convert.ToInt32(objValue);

                rk.Close();
                retVal = true;
            }
            catch( Exception ouch )
            {
                m_log.LogException( ouch );
                // Any failure above, including a missing key or a bad registry number, ends here
                // and Start pushes the trigger out an hour.
                WriteLogEntry( "Failed to start scheduler: Error getting registry data or ObnoTraClientPolicy.xml not found" );
            }

            return retVal;
        }

        /// <summary>
        /// Thread body that owns the BackupManager and the pipe, and loops until Cancelling becomes
        /// true. Each pass runs the service check, reads at most one pipe message, acts on a due
        /// trigger, and sleeps five seconds.
        /// </summary>
        public void WorkerThread()
			{
			// Wait until we get signalled to start a backup...
            ClientMonitorComms      o2SchedulerComms    = new ClientMonitorComms( "Monitor2Scheduler" );
            // Named signaller that is set only while DoBackup runs and is always reset and closed
            // in the finally block.
            Signaller               oSchedulerRunning   = new Signaller( "SchedulerRunning" );
			try
			{
				// Created on this thread and wired to the callbacks before any backup can start,
				// so every request reports through the OnBM handlers.
				m_BackupManager = new BackupManager( m_szComputerName );
				m_BackupManager.SleepMs = m_iSleepCycleMs;

				m_BackupManager.m_eventReadyToBackup += new BMReadyEventHandler( this.OnBMReadyEvent );
				m_BackupManager.m_eventProgress += new BMProgressEventHandler( this.OnBMProgressEvent );
				m_BackupManager.m_eventBeforeBackup += new BMBeforeFileBackupEventHandler( this.OnBMBeforeFileBackupEvent );
				m_BackupManager.m_eventBeforeFolderBackup += new BMBeforeFolderBackupEventHandler( this.OnBMBeforeFolderBackupEvent );
				m_BackupManager.m_eventBeforeFolderScan += new BMBeforeFolderScanEventHandler( this.OnBMBeforeFolderScanEvent );

				oSchedulerRunning.Open( true, false );
				m_backupStopSignaller.Open( true, false );
				// Sharing the signaller lets Stop's Set reach a backup that is already running.
				m_BackupManager.StopSignaller = m_backupStopSignaller;

                // Without the pipe the thread exits at once. The finally block still releases the
                // signallers.
                if( !o2SchedulerComms.OpenIPC( true ) )
                    {
                    m_log.Log( "Failed to open ClientMonitorComms Pipe - WorkerThread quitting." );
                    return;
                    }

				while( !this.Cancelling )
                    {
                    // Check for the service auto start
                    CheckClientServiceRunningStatus();

				    bool bStart = false;
				    // Was a start requested through the monitor pipe?
				    string szBuf = "";
				    // A start request is "<ticks>:StartBackup[:...]", split into at most three
				    // parts. The first part is the DateTime ticks when it was created. A message
				    // older than 60 seconds is ignored, so a stale request never starts a backup.
				    // A message without a colon throws on saResponse[1], and the outer catch then
				    // ends the thread.
				    if( o2SchedulerComms.GetData( ref szBuf, 0 ) == true )
						{
						char[] cSeps = { ':' };
						string[] saResponse = szBuf.Split( cSeps, 3 );
						DateTime dtCreated = new DateTime( Convert.ToInt64( saResponse[0] ) );
						TimeSpan tsAge = DateTime.Now - dtCreated;
						if( tsAge.TotalSeconds <= 60 && saResponse[1] == "StartBackup" )
							{
							// A requested start makes the trigger due now and sets bStart, which
							// skips the user prompt and overrides a None period in DoBackup.
							this.m_dtTriggerTime = DateTime.Now;
							bStart = true;
							}
						}

                    if( m_dtTriggerTime <= DateTime.Now )
                    {
                            string szActiveBackupServer;
                            // If no server answers, the non-prompt case below pushes the trigger
                            // 10 to 90 minutes ahead. In prompt mode the trigger stays due, so the
                            // check repeats on the next pass.
                            if( this.IsBackupServerOnline( out szActiveBackupServer ) == true )
                            {
                                // Prompt the user first
                                if( this.m_bPromptBeforeBackup && bStart == false )
                                    {
									// The prompt goes out over the default pipe. Moving the
									// trigger one minute past its previous value repeats the
									// prompt while no start request comes back.
									ClientMonitorComms oC2C = new ClientMonitorComms();
									if( oC2C.OpenIPC( true ) )
										{
										oC2C.SetData( "PromptBackupStart:" );
										this.m_dtTriggerTime = this.m_dtTriggerTime.AddMinutes( 1 );
										}
                                    else
                                        {
                                        m_log.Log( "Failed to open this2ClientMonitorComms Pipe" );
                                        }

									oC2C.CloseIPC();
                                    }

                                else
                                    {
                                    // The named signaller is visible for the duration of DoBackup.
                                    // The stop signaller is cleared on both sides so a stale Set
                                    // neither aborts this run nor carries into the next one.
                                    oSchedulerRunning.Set();
									m_backupStopSignaller.Reset();					// Make sure it's Reset.  Above line might reset only client Monitor Pipe.

                                    DoBackup( szActiveBackupServer, bStart );

									m_backupStopSignaller.Reset();					// Make sure it's Reset.  Above line might reset only client Monitor Pipe.
                                    oSchedulerRunning.Reset();

                                    // Leaves at once after a shutdown stop, without the
                                    // five-second sleep.
                                    if( Cancelling == true )
                                        break;
                                    }

							}

                            else
                                {
                                if( !this.m_bPromptBeforeBackup )
                                    RandomizeTrigger( 90 );
                                }
					}

				bStart = false;
				// Poll interval. It also bounds how long Stop's Join waits while no backup is
				// running.
				Thread.Sleep( 5000 );
				}


			// Cleared so Stop's null check no longer calls CancelOperation on a manager whose
			// thread has ended.
			m_BackupManager = null;

			}
			catch( Exception ouch )
			{
                // Any unexpected exception ends the worker thread. It is reported only on the
                // console.
                System.Console.WriteLine( ouch.ToString() );
			}
			finally
				{
				// Runs on every exit path, including the early return when the pipe fails to open.
				oSchedulerRunning.Reset();
				oSchedulerRunning.Close();
				m_backupStopSignaller.Reset();
				m_backupStopSignaller.Close();
                o2SchedulerComms.CloseIPC();
				}

			}

        /// <summary>
        /// Perform client service auto-sstart 
        /// </summary>
        private bool CheckClientServiceRunningStatus()
        {
            // Fires only once DateTime.Now is more than one period past _nextAutoStartClientTime.
            // With period 5, a check at T sets the next time to T+5, so the following check fires
            // after T+10, about ten minutes apart. A service that reports CanStop false is started
            // and the loop then sleeps _postClientAutoStartSleepDelayMs. An exception is logged
            // and the timer restarts the same way.
            bool result = false;
            try
            {
                TimeSpan durationSinceLastAutoStartCheck = DateTime.Now - _nextAutoStartClientTime;
                if (_clientAutoStartCheckPeriodInMinutes > 0 && durationSinceLastAutoStartCheck.TotalMinutes > _clientAutoStartCheckPeriodInMinutes )
                {
                    ServiceController clientService = new System.ServiceProcess.ServiceController("ObnoTra Client Service");
                    clientService.Refresh();
                    if (!clientService.CanStop)
                    {
                        m_log.Log(LBLogger.Level.Warning, "Attempting Client Service AutoStart...");
                        clientService.Start();
                        System.Threading.Thread.Sleep(_postClientAutoStartSleepDelayMs);
                        result = true;
                    }

                    _nextAutoStartClientTime = DateTime.Now.AddMinutes(_clientAutoStartCheckPeriodInMinutes);
                }
            }
            catch (Exception ouch)
            {
                m_log.LogException(ouch);
                _nextAutoStartClientTime = DateTime.Now.AddMinutes(_clientAutoStartCheckPeriodInMinutes);
            }
            return result;
        }


        /// <summary>
        /// Relies on m_BackupManager, which WorkerThread creates before entering the loop.
        /// </summary>
        private bool IsBackupServerOnline( out string szActiveBackupServer ) { return m_BackupManager.IsBackupServerOnline( out szActiveBackupServer ); }

        /// <summary>
        /// Runs one backup. bRequested means a pipe request started it, which lets the run go ahead
        /// even when the period is None. Returns true only when the whole sequence completes. On
        /// the normal path FinalizeBackup sets the next trigger, and a policy failure sets it an
        /// hour out instead.
        /// </summary>
        private bool DoBackup( string szActiveBackupServer, bool bRequested )
			{
			bool bRetVal = false;

			uint uiPrevState = 0;
			bool reset = false;

			try
			{
				// Stop computer from sleeping
				uiPrevState = Win32.SetThreadExecutionState( Win32.ES_SYSTEM_REQUIRED | Win32.ES_CONTINUOUS );
				// The call returns the previous state, or zero on failure. The backup continues
				// either way, and only a non-zero previous state is restored in the finally block.
				if( uiPrevState == 0 )
					{
					m_log.Log( LBLogger.Level.Error, "SetThreadExecutionState failed. Continuting..." );
					}

				DateTime dt = DateTime.Now;
				// The name is the day without a leading zero, the full month name, the year, then
				// hour and minute joined by '-'. Any '/' or ':' is replaced because the same name
				// becomes the log file name through SetLogPath.
				string szSetName = "Scheduled Backup - " + dt.ToString( "%d MMMM yyyy @ HH-mm" );
				szSetName = szSetName.Replace( "/", "-" );
				szSetName = szSetName.Replace( ":", "-" );

				// Runs before InitData, so log pruning happens even when the run is then
				// abandoned.
				SetLogPath( szSetName );
                // A scheduler period of None runs only the backups that were asked for.
                if( !InitData() || ( !bRequested && m_szPeriod == "None" ) )
					{
					// Policy failure, or a scheduled run while the period is None: retry in an
					// hour without writing the set log.
					this.m_dtTriggerTime = DateTime.Now.AddHours( 1 );
					return false;
					}

				m_log.Log( LBLogger.Level.Info, "Starting Scheduled Backup.", true );

				// Truncates any earlier file with the same name, then later entries append.
				WriteLogEntry( "Network Backup Log", false, false );
				WriteLogEntry( "==================", true, false );
				WriteLogEntry( "" );

				DateTime dtNow = DateTime.Now;
				WriteLogEntry( "Starting scheduled backup for " + m_szComputerName + " on " + dtNow.ToLongDateString() + " at " + dtNow.ToShortTimeString() + "\r\n\r\n", true, false );
				WriteLogEntry( "Target backup server: " + szActiveBackupServer, true, false );

				// Per-run reset of the manager and of the counters the callbacks increment.
				m_BackupManager.Reset();
				m_WatchFolder = null;
				m_iErrorCount = 0;
				m_iFileCount = 0;
				m_iExcludedFiles = 0;
				m_iExcludedFolders = 0;

				string szErrorMsg = "";

				// Run the scheduler start tasks.
				m_log.Log( LBLogger.Level.Info, "Executing scheduler start tasks..." );
                // Set before the start tasks so the finally block runs the end tasks whenever
                // something fails from here on, including the early return after a failed
                // CreateNamedBackupSet. It is cleared once the normal end tasks have run so they
                // do not run twice.
                reset = true;
				ExecuteTasks( ClientTask.ClientTaskStage.Start );

				// Set up a new named backup set
				m_log.Log( LBLogger.Level.Info, "Creating named backup set (" + szSetName + ")..." );

                uint uiSetID;
				// The returned set ID is passed to every folder and attachment request and to
				// CloseNamedBackupSet.
				if( !this.m_BackupManager.CreateNamedBackupSet( szSetName, out uiSetID, ref szErrorMsg ) )
					{

					WriteLogEntry( "ERROR: Failed to create named backup set.\r\n\r\n" + szErrorMsg );
					m_log.Log( LBLogger.Level.Error, "Failed to create named backup set " + szSetName, true );
					// Normal finalisation, so the next trigger is still scheduled after a set that
					// could not be created.
					this.FinalizeBackup( false );
					return false;
					}

				// Do each folder in turn...
				bool bAborted = false;
				bool bBackupCompleted = true;
				// A failed folder only marks the set incomplete. A stop is checked between folders
				// and ends the loop early.
				foreach( WatchedFolder szWF in m_alWatchedFolders )
				{
					WriteLogEntry( "Backing up: " + szWF.FolderOriginalCase + "\r\n" );
					// Makes the callbacks apply this folder's own exclusions during its requests.
					this.m_WatchFolder = szWF;

					if( !this.BackupFolder( uiSetID, szWF.FolderOriginalCase, ref szErrorMsg ) )
						{
						WriteLogEntry( "WARNING: Backup failed to complete for " + szWF.FolderOriginalCase );
						WriteLogEntry( "Error was: " + szErrorMsg );
						bBackupCompleted = false;
						}

					if( this.m_backupStopSignaller.IsSignalled() )
						{
						bAborted = true;
						break;
						}
				}
				this.m_WatchFolder = null;

			    // Clears the stop after the loop has recorded it in bAborted.
			    this.m_backupStopSignaller.Reset();

				// Save the job log info so that it can be archived and used to create a log digest later	
				string szLogPathname = this.GenerateJobDataXml();

				// Run the scheduler end tasks.
				m_log.Log( LBLogger.Level.Info, "Executing scheduler end tasks..." );
				// The job XML is generated before this point and before FinalizeBackup, because it
				// reads m_dtTriggerTime as the start time and FinalizeBackup overwrites it.
				this.ExecuteTasks( ClientTask.ClientTaskStage.End );
				reset = false;

				// Runs before BackupJobInfo so the summary and the next-run lines are already in
				// the log when the log file is backed up into the set.
				this.FinalizeBackup( bAborted );

				// Close the named backup set
				int iFileCount = this.m_iFileCount;

				// Backup any attachments
				this.BackupJobInfo( uiSetID, szLogPathname );

				if( bAborted )
					{
					bBackupCompleted = false;
					}

				// iFileCount was captured before BackupJobInfo. An aborted run is always closed as
				// incomplete.
				if( !this.m_BackupManager.CloseNamedBackupSet( uiSetID, iFileCount, m_iErrorCount, bBackupCompleted, ref szErrorMsg ) )
					{
					WriteLogEntry( "ERROR: Failed to close named backup set.\r\n\r\n" + szErrorMsg );
                    m_log.Log( LBLogger.Level.Error, "Failed to close named backup set " + szSetName, true );
					}

				if( m_iErrorCount > 0 )
					m_log.Log( LBLogger.Level.Warning, "Scheduled backup finished with " + iFileCount + " files backed up and " + m_iErrorCount + " warnings.  Please refer to the set log file for more detailed information.", true );
				else
					m_log.Log( LBLogger.Level.Info, "Scheduled Backup finished with " + iFileCount + " files backed up and no warnings.", true );

				// Reached only on the normal path, so an early return or an exception leaves
				// false.
				bRetVal = true;
			}
			catch( Exception ouch )
			{
                m_log.LogException( ouch );
                // After an exception the next trigger is still computed through the normal,
                // non-aborted path.
                this.FinalizeBackup( false );
			}
			finally
				{
				// Run the scheduler end tasks.
				if( reset )
					this.ExecuteTasks( ClientTask.ClientTaskStage.End );
				// Restores the state from before this run only if the first
				// SetThreadExecutionState call succeeded.
				if( uiPrevState != 0 )
					{
					// Reset ThreadExecutionState
					if( Win32.SetThreadExecutionState( uiPrevState ) == 0 )
						m_log.Log( LBLogger.Level.Error, "Failed to restore SetThreadExecutionState.  Continuing..." );
                    }
				}

			return bRetVal;
			}
		
        private void BackupJobInfo( uint uiSetID, string szJobDataXmlPathname )
			{
			if( szJobDataXmlPathname == null )
				{
				WriteLogEntry( "WARNING: Failed to backup scheduler job data file as pathname is invalid." );
				return;
				}

			// Reset before these requests, as DoBackup does before the folders. m_WatchFolder is
			// already null, so the callbacks exclude nothing.
			this.m_BackupManager.Reset();
			string szErrorMsg = "";

			// The file name is taken after the last backslash, so it relies on a Windows-style
			// path.
			string szLogFilename = m_szCurrentLogPathname.Substring( m_szCurrentLogPathname.LastIndexOf( "\\" ) + 1 );
			if( !this.BackupAliasedFile( uiSetID, m_szCurrentLogPathname, "Logs\\" + szLogFilename, ref szErrorMsg ) )
				{
				WriteLogEntry( "WARNING: Failed to backup scheduler log." );
				WriteLogEntry( "Error was: " + szErrorMsg );
				}

			string szXmlFilename = szJobDataXmlPathname.Substring( szJobDataXmlPathname.LastIndexOf( "\\" ) + 1 );
			if( !this.BackupAliasedFile( uiSetID, szJobDataXmlPathname, "Logs\\" + szXmlFilename, ref szErrorMsg ) )
				{
				WriteLogEntry( "WARNING: Failed to backup scheduler job data file." );
				WriteLogEntry( "Error was: " + szErrorMsg );
				}

			}

        /// <summary>
        /// Writes an indented UTF-8 summary of the run next to the log and returns its path, or
        /// null on any failure. Path.Combine returns its second argument when that argument is
        /// rooted, so the result is the log pathname plus ".xml", which SetLogPath deletes together
        /// with its log.
        /// </summary>
        private string GenerateJobDataXml()
			{
			StreamWriter tw = null;
			string szXmlPathname = null;
			try
			{
				// ProgramData
				string szAppData = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );

				// C:\ProgramData\TelroLin\ObnoTra Scheduler\Logs
				string szSchedPath = Path.Combine( szAppData, @"TelroLin\ObnoTra Scheduler\Logs" );

				// C:\ProgramData\TelroLin\ObnoTra Scheduler\Logs\????????.log.xml
				szXmlPathname = Path.Combine( szSchedPath, m_szCurrentLogPathname + ".xml" );

				// false overwrites an existing file of the same name.
				tw = new StreamWriter( szXmlPathname, false, Encoding.UTF8 );

				XmlTextWriter xtw = new XmlTextWriter( tw );
				xtw.Formatting = Formatting.Indented;
				xtw.Indentation = 4;

				// true writes standalone="yes" in the XML declaration.
				xtw.WriteStartDocument( true );
				xtw.WriteStartElement( "IxraNixJobData", "http://www.ixranix.com/" );

				xtw.WriteStartElement( "IxraNixJob" );
				xtw.WriteStartElement( "ClientName" );
				xtw.WriteString( this.m_szComputerName );
				xtw.WriteEndElement();
				xtw.WriteStartElement( "StartTime" );
				// The trigger time stands in as the start time. It is still the due time here
				// because FinalizeBackup has not run yet.
				xtw.WriteString( this.m_dtTriggerTime.ToString( "yyyy-MM-ddTHH:mm:ss" ) );
				xtw.WriteEndElement();
				DateTime dtEndTime = DateTime.Now;
				xtw.WriteStartElement( "EndTime" );
				xtw.WriteString( dtEndTime.ToString( "yyyy-MM-ddTHH:mm:ss" ) );
				xtw.WriteEndElement();
				xtw.WriteStartElement( "TotalFiles" );
				xtw.WriteString( this.m_iFileCount.ToString() );
				xtw.WriteEndElement();
				xtw.WriteStartElement( "TotalErrors" );
				xtw.WriteString( this.m_iErrorCount.ToString() );
				xtw.WriteEndElement();
				xtw.WriteStartElement( "TotalExcludedFolders" );
				xtw.WriteString( this.m_iExcludedFolders.ToString() );
				xtw.WriteEndElement();
				xtw.WriteStartElement( "TotalExcludedFiles" );
				xtw.WriteString( this.m_iExcludedFiles.ToString() );
				xtw.WriteEndElement();
				xtw.WriteStartElement( "Size" );
				xtw.WriteString( this.m_BackupManager.BytesBackedUp.ToString() );
				xtw.WriteEndElement();
				// Closes the job element and then the root element.
				xtw.WriteEndElement();
				xtw.WriteEndElement();

				xtw.WriteEndDocument();
				// Flushes before the finally block closes the underlying writer.
				xtw.Flush();
			}
			catch( Exception ouch )
			{
                m_log.Log( LBLogger.Level.Debug, ouch.Message );
				// Null tells BackupJobInfo that nothing can be attached.
				szXmlPathname =  null;
			}
			finally
				{
				if( tw != null )
					tw.Close();
				}

			return szXmlPathname;
			}

        /// <summary>
        /// Runs the enabled tasks for one stage in list order, one at a time, waiting for each up
        /// to the configured limit. It returns false only when cancelling stops the start stage,
        /// and true in every other case, including task failures.
        /// </summary>
        private bool ExecuteTasks( ClientTask.ClientTaskStage stage )
			{				
			if( m_alClientTasks == null )
				return true;

			try
			{
				foreach( ClientTask task in m_alClientTasks )
				{
					if( task.m_bEnabled )
						{
						// Only the start stage stops for cancelling, so end tasks still run during
						// a shutdown.
						if( stage == ClientTask.ClientTaskStage.Start && this.m_bCancelling )
							return false;					// Cancelling early for shutdown
				
						if( task.m_ClientTaskStage == stage )
							{
							string szMsg = "Running " + stage + " task: " + task.m_szTarget + " " + task.m_szParameters;
							m_log.Log( LBLogger.Level.Debug, szMsg );
							WriteLogEntry( szMsg );
						
							Win32.ProcessInfo ProcessInfo = new Win32.ProcessInfo();
							byte[] si = new byte[128];
							// The target is quoted so paths with spaces survive. The parameters
							// follow unquoted.
							if( Win32.CreateProcess( 
								null, 
								"\"" + task.m_szTarget + "\" " + task.m_szParameters, 
								(IntPtr)0, 
								(IntPtr)0, 
								0, 
								0, 
								(IntPtr)0, 
								(IntPtr)0, 
								si,
								ref ProcessInfo ) )
								{
								m_log.Log( LBLogger.Level.Debug, "Waiting...." );
								// Each loop pass waits two seconds, and the pre-decrement means
								// one pass fewer than the count. For example, 3 minutes gives 90
								// and up to 89 waits of about 178 seconds, while 0 gives no wait
								// at all.
								int iWait = m_iMinutesToWaitRunningTasks * 60 / 2;			// Wait in 2 second intervals
								while( --iWait > 0 )
									{
									uint uiWait = Win32.WaitForSingleObject( ProcessInfo.hProcess, 2000 );
									// Ends when the process signals, when the wait returns
									// anything but a timeout, or when cancelling. A task still
									// running at the limit is left running.
									if( uiWait != Win32.WAIT_TIMEOUT || m_bCancelling )
										break;
									}
								m_log.Log( LBLogger.Level.Debug, "Wait complete." );

								// Closing the handles does not end the process. It only releases
								// this side's references.
								Win32.CloseHandle( ProcessInfo.hProcess );
								Win32.CloseHandle( ProcessInfo.hThread );
							}
							else
								m_log.Log( LBLogger.Level.Debug, "Failed to run process" );
							}
						}
				}
				// Blank separator line after the stage in the set log.
				WriteLogEntry( "" );
			}
			catch( Exception ouch )
			{
				m_log.LogException( ouch );
			}

			return true;
			}

        /// <summary>
        /// Folder request with no remote alias. The error text is written to the set log and also
        /// returned to DoBackup through szErrorMsg.
        /// </summary>
        private bool BackupFolder( uint uiSetID, string szPath, ref string szErrorMsg )
			{
			if( this.m_BackupManager != null )
				{
				if( !this.m_BackupManager.DoBackupRequest( uiSetID, szPath, "", ref szErrorMsg ) )
					{
					WriteLogEntry( szErrorMsg );
					return false;
					}
				}
			else
				return false;
			return true;
			}

        /// <summary>
        /// Same request as BackupFolder, but with a remote alias, used by BackupJobInfo to place
        /// files under "Logs\".
        /// </summary>
        private bool BackupAliasedFile( uint uiSetID, string szPath, string szRemoteAlias, ref string szErrorMsg )
			{
			if( this.m_BackupManager != null )
				{
				if( !this.m_BackupManager.DoBackupRequest( uiSetID, szPath, szRemoteAlias, ref szErrorMsg ) )
					{
					WriteLogEntry( szErrorMsg );
					return false;
					}
				}
			else
				return false;
			return true;
			}

        /// <summary>
        /// Stop path: logs the reason and the totals and returns true without touching the
        /// registry. A user stop retries in an hour, and a shutdown leaves the trigger for
        /// InitWorker to handle on the next start. Normal path: moves the trigger to the next run
        /// and saves it.
        /// </summary>
        private bool FinalizeBackup( bool bTerminatedEarly )
			{
			// bTerminatedEarly - indicates a stop request - and not end of backup

            // if user has stopped the backup midway, handle that and
			// return cleanly
			if( bTerminatedEarly )
				{
				if( this.m_bCancelling )
					{
					m_log.Log( LBLogger.Level.Info, "Backup cancelled due to system shutdown.", true );
					WriteLogEntry( "Backup cancelled due to system shutdown.\r\n" );
					}
				else
					{
					m_log.Log( LBLogger.Level.Info, "Backup cancelled due to user stop request.", true );
					WriteLogEntry( "Backup cancelled due to user stop request.\r\n" );
					this.m_dtTriggerTime = DateTime.Now.AddHours( 1 );
					}

				WriteLogEntry( "\r\nSuccessfully backed up " + this.m_iFileCount + " files (" + this.m_BackupManager.BytesBackedUp.ToString( "n0" ) + " bytes) with " + m_iErrorCount.ToString() + " warnings.", true, false );
                WriteLogEntry( "\r\nExcluded " + m_iExcludedFolders.ToString() + " folders and " + m_iExcludedFiles.ToString() + " files.", true, false );
				return true;
				}

			bool bRetVal = false;

			// Work out when the next trigger time will be (just so we can display it...)	
			try
				{
				// Works out the next run. For example, finishing at 15:42 with start time 21:30
				// and period daily: subtracting 15 hours and 42 minutes gives 00:00 (seconds are
				// kept), adding 21:30 gives 21:30 today, then one day is added and a random 10 to
				// m_iRandomizeMinutes minutes on top.
				this.m_dtTriggerTime = DateTime.Now;

				WriteLogEntry( "\r\nSuccessfully backed up " + this.m_iFileCount + " files (" + this.m_BackupManager.BytesBackedUp.ToString( "n0" ) + " bytes) with " + this.m_iErrorCount.ToString() + " warnings.", true, false );
				WriteLogEntry( "\r\nExcluded " + this.m_iExcludedFolders.ToString() + " folders and " + this.m_iExcludedFiles.ToString() + " files.", true, false );
				WriteLogEntry( "\r\nScheduled backup for " + this.m_szComputerName + " finished on " + this.m_dtTriggerTime.ToLongDateString() + " at " + this.m_dtTriggerTime.ToShortTimeString() + "\r\n", true, false );

				Console.WriteLine( "Scheduled backup for " + this.m_szComputerName + " finished on " + this.m_dtTriggerTime.ToLongDateString() + " at " + this.m_dtTriggerTime.ToShortTimeString() );

				this.m_dtTriggerTime = this.m_dtTriggerTime.AddHours( -this.m_dtTriggerTime.Hour );		// Back to the start of the hour's day...
				this.m_dtTriggerTime = this.m_dtTriggerTime.AddMinutes( -this.m_dtTriggerTime.Minute );		// ...and to the start of the hour
				this.m_dtTriggerTime = this.m_dtTriggerTime.AddHours( this.m_dtStartTime.Hour );
				this.m_dtTriggerTime = this.m_dtTriggerTime.AddMinutes( this.m_dtStartTime.Minute );
				if( String.Compare( this.m_szPeriod, "daily", true ) == 0 )
					{
					this.m_dtTriggerTime = m_dtTriggerTime.AddDays( 1 );		// Step forward 1 day...
					}
				else if( String.Compare( this.m_szPeriod, "weekdays", true ) == 0  )
					{
					// Weekdays never land on a weekend. A Friday run gives Saturday, and 2 more
					// days make it Monday. A Saturday run gives Sunday, and 1 more day makes it
					// Monday.
					this.m_dtTriggerTime = m_dtTriggerTime.AddDays( 1 );		// Step forward 1 day...
					if( this.m_dtTriggerTime.DayOfWeek == DayOfWeek.Saturday )
						this.m_dtTriggerTime = m_dtTriggerTime.AddDays( 2 );	// Step forward 2 day...
					else if( this.m_dtTriggerTime.DayOfWeek == DayOfWeek.Sunday )
						this.m_dtTriggerTime = m_dtTriggerTime.AddDays( 1 );	// Step forward 1 day...
					}
				else if( String.Compare( this.m_szPeriod, "none", true ) == 0 )
					{
					// None and any unrecognised period both step a week ahead.
					this.m_dtTriggerTime = m_dtTriggerTime.AddDays( 7 );		// Step forward 7 days...
					}
				else	// Default
					{
					this.m_dtTriggerTime = m_dtTriggerTime.AddDays( 7 );		// Step forward 7 days...
					}

				// Spreads clients across the window after the start time. A window below 10
				// minutes adds exactly its value, and zero adds nothing.
				this.RandomizeTrigger( this.m_iRandomizeMinutes );

				WriteLogEntry( "\r\nNext backup scheduled for " + this.m_dtTriggerTime.ToLongDateString() + " at " + this.m_dtTriggerTime.ToShortTimeString() + "\r\n", true, false );

				string subKey = "Software\\TelroLin Software\\ObnoTra\\ObnoTra Scheduler\\";

				bool bRW = true;
				RegistryKey rk = Registry.LocalMachine.OpenSubKey( subKey, bRW );
				// Stored with the current culture's format, which InitWorker parses back at the
				// next start.
				rk.SetValue( "NextTriggerTime", this.m_dtTriggerTime.ToString() );
				rk.Close();

				bRetVal = true;
				}
			catch
				{
				}

			// False if any step threw, which leaves the registry unchanged even though
			// m_dtTriggerTime may already have moved.
			return bRetVal;
			}

        /// <summary>
        /// For iMaxMinutes of 10 or more, Next(iMaxMinutes + 1) yields 0 to iMaxMinutes and draws
        /// below 10 are repeated, giving a uniform 10 to iMaxMinutes, for example 10 to 90 for 90.
        /// From 1 to 9 the value is added as is, and zero or less leaves the trigger unchanged.
        /// </summary>
        private void RandomizeTrigger( int iMaxMinutes )
			{
			if( iMaxMinutes > 0 )
				{
				int iMinutes;
				int iNonRandomMins = 0;
				if( iMaxMinutes >= 10)
					{
					iNonRandomMins = 10;
					do
						{
						iMinutes = randomNumbers.Next( iMaxMinutes + 1 );
				    	} 
					while( iMinutes < iNonRandomMins );
					}
				else
					iMinutes = iMaxMinutes;

				m_dtTriggerTime = m_dtTriggerTime.AddMinutes( iMinutes );
				}
			}

        private bool ExcludedFileType( string szFilename )
			{
			bool  bExcluded = false;
			try
			{
				FileInfo fi = new FileInfo( szFilename );
				FileAttributes fattr = fi.Attributes;

				// Never send directories or large files...
				if( (fattr & FileAttributes.Directory) == FileAttributes.Directory || fi.Length > this.m_lMaxFileSize )
					bExcluded = true;

				if( !bExcluded )
					{
					szFilename = szFilename.ToLower();
					int iPos = szFilename.LastIndexOf( "." );
					if( iPos != -1 )
						{
						string szExt = szFilename.Substring( iPos );
						for( int i = 0; i != this.m_ExcludedFiles.Count; i++ )
							{
							if( szExt == this.m_ExcludedFiles[i].ToString() )
								{
								bExcluded = true;
								break;
								}
							}
						}
					}
			}
			catch( Exception )
			{
				bExcluded = true;
			}

			return bExcluded;
			}

        private bool ExcludedFolder( string szFilename )
			{
			bool bExcluded = false;

			szFilename = szFilename.ToLower();
			try
				{
				for( int i = 0; i != this.m_ExcludedFolders.Count; i++ )
					{
					if( szFilename.IndexOf( this.m_ExcludedFolders[i].ToString() ) == 0 )
						{
						bExcluded = true;
						break;				// Bail at earliest opportunity
						}
					}
				}
			catch( Exception )
				{
				bExcluded = false;			// If we die, assume we're OK?
				}

			return bExcluded;
			}

        private bool ExcludedFolderFilter( string szFilename )
			{
			szFilename = szFilename.ToLower();
			bool bExcluded = false;

			try
				{
				// Check list of filters
				foreach( string szFilter in this.m_FolderFilters )
					{
					string[] szSplit = szFilter.Split( '*' );
					if( szSplit.Length == 2 )
						{
						int iIndex = szFilename.IndexOf( szSplit[0] );
						if( iIndex == 0 )
							{
							bExcluded = true;
                            if( szFilename.IndexOf( szSplit[1], szSplit[0].Length ) != -1 )
                                {
                                bExcluded = false;
                                break;
                                }
							}
						}
					}
				}
			catch( Exception )
				{
				bExcluded = false;			// If we die, assume we're OK?
				}

			return bExcluded;
			}

        //
        // BackupManager callback routines...
        //
        public void OnBMReadyEvent( object sender, BackupManagerReadyEventArgs e )
            {
            // Don't need to do anything here... We hook up everything else when we create the BackupManager...
            }

        /// <summary>
        /// Returns true for every folder, so the scan never skips anything.
        /// </summary>
        public bool OnBMBeforeFolderScanEvent( object sender, BackupManagerProgressEventArgs e )
		    {
		    return true;
		    }

        /// <summary>
        /// With op Any, a listed extension is excluded. With op All, the list works the other way:
        /// any extension not listed is excluded. For example, with list {".tmp"} and op All,
        /// "a.doc" is excluded and "a.tmp" is kept. A name with no dot is never excluded, and an op
        /// other than Any or All leaves false.
        /// </summary>
        private bool IsFileTypeExcludedGlobally( string szFilename )
            {
		    bool bFileIsExcluded = false;

		    int iPos = szFilename.LastIndexOf( "." );
		    if( iPos != -1 )
			    {
			    bool bTypeIsExcluded = false;
			    string szExt = szFilename.Substring( iPos ).ToLower();
			    for( int i = 0; i != this.m_ExcludedFiles.Count; i++ )
				    {
				    if( szExt == this.m_ExcludedFiles[i].ToString() )
					    {
					    bTypeIsExcluded = true;		// Found file type in set of excluded file types...
					    break;
					    }
				    }

				// If we found this file type excluded, and the filter logic is 'any' ...
				// Or if we did not find this file type excluded and the filter logic is 'all'
				if( ( bTypeIsExcluded == true  && this.m_globalFileFiltersOp == WatchedFolder.FilterOp.Any ) ||
				    ( bTypeIsExcluded == false && this.m_globalFileFiltersOp == WatchedFolder.FilterOp.All ) )
					{
					bFileIsExcluded = true;
					}

					// Otherwise the file is not excluded
				else if( ( bTypeIsExcluded == true  && this.m_globalFileFiltersOp == WatchedFolder.FilterOp.All ) ||
						 ( bTypeIsExcluded == false && this.m_globalFileFiltersOp == WatchedFolder.FilterOp.Any ) )
					{
					bFileIsExcluded = false;
					}
			    }

            return bFileIsExcluded;
            }

        // CALLBACK
        public bool OnBMBeforeFolderBackupEvent( object sender, BackupManagerProgressEventArgs e )
		    {
		    // A null pathname is accepted without counting.
		    if( e.m_szPathname != null )
			    {
			    // Without a current watched folder, as during BackupJobInfo, every folder passes.
			    // Otherwise the folder's own rules decide, and a refused folder is counted for the
			    // summary and the XML.
			    if( this.m_WatchFolder == null || !this.m_WatchFolder.IsFolderExcluded( e.m_szPathname ) )
				    {
					// The entire WatchFolder is OK to back up OR
					// The indicated pathname is not excluded.
				    return true;
				    }
			    else 
				    {
					// The WatchFolder is not OK, and we're recursively examining the contents of the WatchFolder.
				    this.m_iExcludedFolders++;
				    return false;	// Ignore, no need to add folder.
				    }
			    }
				    
		    return true;			// Blank folders are an acceptable condition.
		    }

        // CALLBACK
        public bool OnBMBeforeFileBackupEvent( object sender, BackupManagerProgressEventArgs e )
		    {
		    if( e.m_szPathname != null )
			    {
			    // Global filters are checked first and the per-folder filter only if they pass. A
			    // refused file is counted in m_iExcludedFiles.
			    if( this.m_WatchFolder == null || ( !this.IsFileTypeExcludedGlobally( e.m_szPathname ) && !this.m_WatchFolder.IsFileTypeExcluded( e.m_szPathname ) ) )
				    {
					// The entire WatchFolder is OK to back up OR
					// The file's type is not explicitly excluded (neither Global nor Local).
				    return true;
				    }
			    else 
				    {
					// The WatchFolder is not OK, and we're recursively examining the contents of the WatchFolder.
				    this.m_iExcludedFiles++;
				    return false;	// Ignore, no need to add the file.
				    }
			    }

		    return true;			// Empty folders are an acceptable condition.
		    }

        // CALLBACK
        public void OnBMProgressEvent( object sender, BackupManagerProgressEventArgs e )
			{
			// Copies the manager's running count instead of adding to it, so the latest event's
			// value is the total.
			this.m_iFileCount = e.m_iFileCount;
			if( e.m_bIsError == true )
				{
				// Post-increment trace with the cap of 1500: errors 1 to 1499 are written, the
				// 1500th is silent, the 1501st writes the clipping note once, and later errors are
				// counted but never written.
				if( m_iErrorCount++ == this._MaxErrorsToLog )
					{
					WriteLogEntry( "Too many errors.  Reporting clipped.\r\n" );
					return;
					}

				if( m_iErrorCount < this._MaxErrorsToLog )
					{
					if( e.m_szPathname != null && e.m_szPathname != "" )
						WriteLogEntry( e.m_szMsg + " (" + e.m_szPathname + ")" );
					else
						WriteLogEntry( e.m_szMsg );
					}
				}
			}

		/// <summary>
		/// P/Invoke declarations. This class uses CreateProcess, WaitForSingleObject and
		/// CloseHandle for client tasks, and SetThreadExecutionState to keep the machine awake
		/// during a backup.
		/// </summary>
		private class Win32
			{
			//
			public const int SW_HIDE            = 0;
			public const int SW_MAXIMIZE        = 3;
			public const int SW_MINIMIZE        = 6;
			public const int SW_NORMAL          = 1;
			public const int SW_RESTORE         = 9;
			public const int SW_SHOW            = 5;
			public const int SW_SHOWDEFAULT     = 10;
			public const int SW_SHOWMAXIMIZED   = 3;
			public const int SW_SHOWMINIMIZED   = 2;
			public const int SW_SHOWMINNOACTIVE = 7;
			public const int SW_SHOWNA          = 8;
			public const int SW_SHOWNOACTIVATE  = 4;
			public const int SW_SHOWNORMAL      = 1;

			//
			public const int SEE_MASK_INVOKEIDLIST = 12;
			public const int SEE_MASK_FLAG_NO_UI   = 0x00000400;
			public const int SEE_MASK_NO_CONSOLE   = 0x00008000;
			public const int SEE_MASK_NOCLOSEPROCESS = 0x00000040;
			public const int CREATE_NEW_CONSOLE    = 0x00000010;

			public const int WAIT_OBJECT_0 = 0;
			/// <summary>
			/// The Win32 WAIT_TIMEOUT value, which ExecuteTasks compares against to tell a
			/// still-running process from one that has signalled.
			/// </summary>
			public const int WAIT_TIMEOUT = 258;

			/// <summary>
			/// ES_CONTINUOUS with ES_SYSTEM_REQUIRED keeps the system from sleeping until the
			/// previous state is restored in DoBackup's finally block.
			/// </summary>
			public const uint ES_CONTINUOUS        = 0x80000000;
			public const uint ES_SYSTEM_REQUIRED   = 0x00000001;

			//
			[DllImport( "shell32.dll" )] 
			public static extern IntPtr ShellExecute(
						IntPtr hwnd,
						string szOperation,
						string szFile,
						string szParameters,
						string szDir,
						int nShowCmd );

			[DllImport( "shell32.dll", CharSet=CharSet.Auto )] 
			public static extern bool ShellExecuteEx( ref SHELLEXECUTEINFO sei);

			[DllImport( "user32.dll" )] 
			public static extern IntPtr GetDesktopWindow( );

			[DllImport( "Kernel32.dll" )] 
			public static extern uint WaitForSingleObject( IntPtr hHandle, uint dwMilliseconds );

			[DllImport( "Kernel32.dll" )] 
			public static extern bool CloseHandle( IntPtr hObject );

			[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto )]
			public struct SHELLEXECUTEINFO
				{
				public int cbSize;
				public uint fMask;
				public IntPtr hwnd;
				[MarshalAs(UnmanagedType.LPTStr)]
				public string lpVerb;
				[MarshalAs(UnmanagedType.LPTStr)]
				public string lpFile;
				[MarshalAs(UnmanagedType.LPTStr)]
				public string lpParameters;
				[MarshalAs(UnmanagedType.LPTStr)]
				public string lpDirectory;
				public int nShow;
				public int hInstApp;
				public int lpIDList;
				[MarshalAs(UnmanagedType.LPTStr)]
				public string lpClass;
				public int hkeyClass;
				public uint dwHotKey;
				public int hIcon;
				public int hProcess;
				}


			// Start the process and return the handle
			[ DllImport( "Kernel32.dll", SetLastError = true ) ]
			public static extern bool CreateProcess( 
				string imageName, 
				string cmdLine, 
				IntPtr lpProcessAttributes, 
				IntPtr lpThreadAttributes, 
				int boolInheritHandles, 
				int dwCreationFlags, 
				IntPtr lpEnvironment, 
				IntPtr lpszCurrentDir, 
				byte[] si, 
				ref ProcessInfo pi );

			// ProcessInfo struct
			[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto ) ]
			public struct ProcessInfo 
				{ 
				/// <summary>
				/// Filled by CreateProcess. ExecuteTasks waits on hProcess, then closes both
				/// handles.
				/// </summary>
				public IntPtr hProcess;
				public IntPtr hThread;
				public int ProcessId;
				public int ThreadId;
				};


			// Keep the system from sleeping
			[DllImport("kernel32.dll")]
			public static extern uint SetThreadExecutionState(uint esFlags);

			}

		}
}

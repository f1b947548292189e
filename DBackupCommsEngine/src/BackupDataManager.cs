/*
 * Routes backup-data requests to one BackupDataClient per client folder under a data root, and
 * runs free-space discard and maintenance passes over all those clients. OpenDatabase creates the
 * root client and a client per subfolder. Most public methods then take a client name from a DDS
 * path, fetch or create the cached client under a lock, and forward the call, logging any
 * exception and returning an error code. DiscardData escalates from client maintenance to deleting
 * backup sets until free space meets a target. DoDDSMaintenance3 checksums .lbx files in time
 * slices, keeping its resume point and counters in the registry between calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DDSServerDataInterface;
using ATLAdapter;
using DDSErrorLib;
using static DDSErrorLib.DDSErrors;
using SRTLogicalFileCom;
using Win32FUtils;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using DDSInteropServices;
using DDSFileVerification;
using WelbeTix;

namespace DBackupCommsEngine
{
	public partial class BackupDataManager
	{
		LBLogger m_log = new LBLogger("BackupDataManager");

		/// <summary>
		/// Client opened on the data root under the name "$ROOT". Null means the database is
		/// closed, which is what CheckOpen and CloseDatabase test.
		/// </summary>
		BackupDataClient m_rootClient;
		/// <summary>
		/// Cache of BackupDataClient objects keyed by client name. Every access locks its SyncRoot,
		/// and GetBackupDataClient creates entries on demand.
		/// </summary>
		Hashtable m_htBackupDataClients = new Hashtable();
		string m_szDataRootPath;
		/// <summary>
		/// Handed to each BackupDataClient when it is created. OpenDatabase replaces this default
		/// of 2 before it creates any client.
		/// </summary>
		uint m_uiMaxRTVersions = 2;
        /// <summary>
        /// Walk flags shared by GetFileListMain, GetFileListR and RecordFilesInThisFolder.
        /// m_bContinue turns false once the item cap is reached, m_bRec turns true once the walk
        /// has passed the resume point and is collecting files, and m_bIsAFile says the resume
        /// point is a file rather than a folder.
        /// </summary>
        bool m_bContinue = true;
        bool m_bRec = false;
        bool m_bIsAFile = false;
        /// <summary>
        /// Start and end of a checksum job that spans many DoDDSMaintenance3 calls. The difference
        /// becomes the ChecksumLastRunDuration statistic.
        /// </summary>
        DateTime m_StartTime;
        DateTime m_EndTime;
        /// <summary>
        /// True from the first time-sliced call of a checksum job until a call finds the job
        /// finished for today or disabled. Only the first call of a job records the start time.
        /// </summary>
        bool m_CheckRunning = false;
        TimeSpan m_LastTimeTaken;
        /// <summary>
        /// Registry keys are opened writable because the checksum pass writes its resume point,
        /// wrap date and counters back to the instance key.
        /// </summary>
        bool m_bolWritable = true;
        /// <summary>
        /// Instance registry key that holds the checksum settings, resume point, wrap date and
        /// running totals.
        /// </summary>
        string m_strKey = ServerInstanceInfo.InstanceRegistryKey;

		/// <summary>
		/// Number of trailing characters that MachineNameFromClientName strips from a client folder
		/// name, in addition to one more character before them.
		/// </summary>
		public static int CNS_LENGTH = 36;

        Win32FolderAndFiles m_W32FAF = new Win32FolderAndFiles();
        /// <summary>
        /// Root of the checksum walk, set by SetRepro. Walk paths are this folder prefixed with
        /// \\?\, and the path level helpers measure depth below that prefixed root.
        /// </summary>
        string m_sReproFolder;
        /// <summary>
        /// Length of each checksum time slice, giving 4800 ms per DoDDSMaintenance3 call.
        /// </summary>
        static double _ChecksumTimesliceMs = 4.8 * 1000;
        /// <summary>
        /// Milliseconds slept before each file in CheckListOfFiles. The FileCheckYieldms registry
        /// value overrides it.
        /// </summary>
        int m_tsSleep = 5;
        /// <summary>
        /// Files still waiting to be checksummed. The list survives across calls, so files gathered
        /// in one slice are worked off in later slices before a new walk starts.
        /// </summary>
        ArrayList m_alItems = new ArrayList();

        /// <summary>
        /// Win32 error codes used as return values by the discard routines. ERROR_CANCELLED from a
        /// client stops every loop that sees it.
        /// </summary>
        public class Win32
        {
            public const uint ERROR_SUCCESS = 0;
            public const uint ERROR_DISK_FULL = 112;
            public const uint ERROR_CANCELLED = 1223;
            public Win32() {}
        }

        /// <summary>
        /// Cached file listing for one folder, with the time it was last refreshed.
        /// GetFilesInFolder relists the folder after two minutes, and RemoveOldCacheItems drops
        /// entries that are older than a given age.
        /// </summary>
        public class FileCache
        {
            public ArrayList m_ListOfFiles;
            public DateTime m_LastUsed;
            public void UpdateTime() { m_LastUsed = DateTime.Now; }
            /// <summary>
            /// True when the listing was refreshed more than Seconds ago. For example, Expired(120)
            /// checked at 10:05:00 is true for a stamp of 10:02:59 and false for 10:03:00.
            /// </summary>
            public bool Expired(int Seconds)
            {
                bool bRet = false;
                DateTime dtOldest = DateTime.Now.AddSeconds( -1 * Seconds);
                if (m_LastUsed < dtOldest)
                {
                    bRet = true;
                }
                return bRet;
            }
            public FileCache() { m_ListOfFiles = new ArrayList(); UpdateTime(); }
        }
        /// <summary>
        /// Keyed by the full \\?\ folder path that GetFilesInFolder receives.
        /// </summary>
        public Dictionary<string, FileCache> m_FilesDictionary = new Dictionary<string, FileCache>();

        /// <summary>
        /// Registers the checksum statistics with their initial values so that DoDDSMaintenance3
        /// and CheckListOfFiles can later update them with SetStat. The database is not opened
        /// here.
        /// </summary>
        public BackupDataManager(string szDataRootPath )
		{
			m_szDataRootPath = szDataRootPath;

            DDSServerCommsEngineAsync.m_Stats.RegisterStat("ChecksumFilesChecked", (object)0);
            DDSServerCommsEngineAsync.m_Stats.RegisterStat("ChecksumFilesFailed", (object)0);
            DDSServerCommsEngineAsync.m_Stats.RegisterStat("ChecksumFilesPassed", (object)0);
            DDSServerCommsEngineAsync.m_Stats.RegisterStat("ChecksumLastRunStartTime", (object)"Unknown");
            DDSServerCommsEngineAsync.m_Stats.RegisterStat("ChecksumLastRunEndTime", (object)"Unknown");
            DDSServerCommsEngineAsync.m_Stats.RegisterStat("ChecksumLastRunDuration", (object)"Unknown");
		}

		/// <summary>
		/// Closes any open state first, so calling it again reopens everything with the new version
		/// limit. Each subdirectory of the data root is treated as a client: a BackupDataClient is
		/// created for it, and its folder name is passed to RegisterMissingClients. Any exception
		/// is logged and not rethrown.
		/// </summary>
		public void OpenDatabase(uint uiMaxRTVersions, string szComputerName)
		{
			try
			{
				CloseDatabase();

				m_uiMaxRTVersions = uiMaxRTVersions;
				// Must exist before any forwarding call, because CheckOpen and GetFreeDiskSpace
				// depend on it.
				m_rootClient = new BackupDataClient(m_szDataRootPath, "$ROOT", m_uiMaxRTVersions);

				string[] szClientDirs = Directory.GetDirectories(m_szDataRootPath);

				// Create keys for any new client machines that have appeared since the last time that
				// the server comms engine was running.
				List<string> registeredClients = new List<string>();
				foreach (string szPathname in szClientDirs)
				{
					string szClientName = Path.GetFileName(szPathname);
					BackupDataClient c = null;
					// Called only to create and cache the client. The returned object is not used
					// here.
					GetBackupDataClient(szClientName, out c);
                    registeredClients.Add(szClientName);
				}

				// Make sure all backup data clients are registered in the Clients hive 
				// (unless they are a workstation).
				RegisterMissingClients(registeredClients.ToArray(), szComputerName);
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}
		}

		/// <summary>
		/// Does nothing when the database is not open. Otherwise it closes every cached client and
		/// then the root client under the cache lock, and clears the cache so that later lookups
		/// create fresh clients.
		/// </summary>
		public void CloseDatabase()
		{
			if (m_rootClient == null)
			{
				return;
			}

			lock (m_htBackupDataClients.SyncRoot)
			{
				IDictionaryEnumerator e = m_htBackupDataClients.GetEnumerator();
				// Loop through the backupDataClient objects and close databases
				while (e.MoveNext())
				{
					BackupDataClient c = (BackupDataClient)e.Value;
					c.CloseDatabase();
				}
				m_htBackupDataClients.Clear();

				// Close root database.
				m_rootClient.CloseDatabase();
				m_rootClient = null;
			}
		}

		/// <summary>
		/// Throws if OpenDatabase has not run, or if CloseDatabase has run since.
		/// </summary>
		public void CheckOpen()
		{
			if (m_rootClient == null)
			{
				throw new Exception("BackupDataManager method called when database not open.");
			}
		}

		/// <summary>
		/// Full paths of the data root's subfolders, read from disk on every call rather than taken
		/// from the client cache.
		/// </summary>
		public string[] DatabaseClients
		{
			get
			{
				CheckOpen();
				return (Directory.GetDirectories(m_szDataRootPath));
			}
		}

		/// <summary>
		/// Passes the client folder names to the server object for szComputerName so that any
		/// client not yet registered gets added.
		/// </summary>
		void RegisterMissingClients(string[] szClients, string szComputerName)
		{
			DDSObjectData objServer = new DDSObjectData(szComputerName);

			objServer.EnsureClientsAreRegistered(szClients);
		}

		/// <summary>
		/// Uses the root client directly and skips CheckOpen, so it needs an open database.
		/// </summary>
		public bool GetFreeDiskSpace(string szDDSDrive, out uint ulSpaceHigh, out uint ulSpaceLow)
		{
			return (m_rootClient.GetFreeDiskSpace(szDDSDrive, out ulSpaceHigh, out ulSpaceLow));
		}

		/// <summary>
		/// Looks up the client, creating it if needed, and waits up to uiTimeoutMs for its access.
		/// Returns false on a timeout or on any exception. Each true result must be matched by
		/// ReleaseAccess, as CheckListOfFiles and GetBackupSetLogXML do.
		/// </summary>
		public bool WaitForAccess(string szClientName, uint uiTimeoutMs)
		{
			bool bSuccess = false;

			try
			{
				BackupDataClient client = null;
				GetBackupDataClient(szClientName, out client);
				if (client != null)
				{
					bSuccess = client.WaitForAccess(uiTimeoutMs);
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (bSuccess);
		}

		/// <summary>
		/// Counterpart of WaitForAccess. Returns false if the client call reports failure or
		/// throws.
		/// </summary>
		public bool ReleaseAccess(string szClientName)
		{
			bool bSuccess = false;

			try
			{
				BackupDataClient client = null;
				GetBackupDataClient(szClientName, out client);
				if (client != null)
				{
					bSuccess = client.ReleaseAccess();
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (bSuccess);
		}


		/// <summary>
		/// Pattern shared by the forwarding methods below: the result starts as 5 and stays 5 only
		/// when a step throws before the client answers, because GetBackupDataClient always
		/// supplies a client. uiNewSetID stays 0 in that case.
		/// </summary>
		public uint CreateBackupSet(string szClientName, string szSetName, uint uiFlags, out uint uiNewSetID)
		{
			uint uiError = 5;

			uiNewSetID = 0;
			try
			{
				BackupDataClient client = null;
				GetBackupDataClient(szClientName, out client);
				if (client != null)
				{
					uiError = client.CreateBackupSet(szSetName, uiFlags, out uiNewSetID);
				}
				
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// Identifies the set by ID and passes bCancel and szStatus to the client unchanged.
		/// </summary>
		public uint CloseBackupSet(string szClientName, uint uiSetID, bool bCancel, string szStatus)
		{
			uint uiError = 5;

			try
			{
				BackupDataClient client = null;
				GetBackupDataClient(szClientName, out client);
				if (client != null)
				{
					uiError = client.CloseBackupSet(uiSetID, bCancel, szStatus);
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// Identifies the set by name rather than by ID. bDelete is passed to the client unchanged.
		/// </summary>
		public uint FlagDeleteBackupSet(string szClientName, string szSetName, bool bDelete)
		{
			uint uiError = 5;

			try
			{
				BackupDataClient client = null;
				GetBackupDataClient(szClientName, out client);
				if (client != null)
				{
					uiError = client.FlagDeleteBackupSet(szSetName, bDelete);
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// Unlike the other forwarders, this takes the client name from the text before the first
		/// backslash, and it parses the type and version out of szTextData before forwarding.
		/// </summary>
		public uint AddFile(string szOriginalPathname, string szTempLBXPathname, string szTempLBDPathname, string szTextData,
							  uint uiMaxVersionNumberFound, uint uiMinVersionNumberFound, ref uint uiBackupHigh, ref uint uiBackupLow, bool bAddToBackupSet)
		{
			uint uiError = 5;

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath_Add(szOriginalPathname, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						string szType = "";
						// szTextData is a |-delimited list. When it holds "|T=", the three
						// characters after it become the type, and the digits between "|V=" and
						// the next "|" become the version. For example, "|T=abc|V=12|" gives type
						// "abc" and version 12. Without "|T=", the type stays empty and the
						// version 0. A non-numeric version throws, which is logged, and 5 is
						// returned.
						int i = szTextData.IndexOf("|T=");

						uint uiVersion = 0;
						if (i != -1)
						{
							szType = szTextData.Substring(i + 3, 3);

							int j = szTextData.IndexOf("|V=") + 3;
							int k = szTextData.IndexOf("|", j);

							string szVersion = szTextData.Substring(j, (k - j));
							uiVersion = Convert.ToUInt32(szVersion);
						}		

						uiError = client.AddFile(
							szOriginalPathname,
							szTempLBXPathname, szTempLBDPathname, szTextData,
							szType, uiVersion,
							uiMaxVersionNumberFound,
							uiMinVersionNumberFound,
							ref uiBackupHigh, ref uiBackupLow, bAddToBackupSet);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// The client name is the second backslash-separated segment of the DDS path, as in all the
		/// forwarders below. objSDData stays null when the path is malformed or a call throws.
		/// </summary>
		public uint GetFileSDData(string szDDSPathname, string szFileBackupTime, string szOptions, out object objSDData)
		{
			uint uiError = 5;
			objSDData = null;

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSPathname, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						uiError = client.GetFileSDData(szDDSPathname, szFileBackupTime, szOptions, out objSDData);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// Restores the version selected by szFileBackupTime and szOptions into szTempPathname
		/// through the client. Returns 5 if the path has no backslash or a call throws.
		/// </summary>
		public uint RestoreFile(string szDDSPathname, string szFileBackupTime, string szOptions, string szTempPathname)
		{
			uint uiError = 5;

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSPathname, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						uiError = client.RestoreFile(szDDSPathname, szFileBackupTime, szOptions, szTempPathname);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

        /// <summary>
        /// bRecycle goes to the client unchanged, and the result is the client's own code.
        /// </summary>
        public uint DeleteFile(string szDDSPathname, string szFileBackupTime, bool bRecycle)
		{
			uint uiError = 5;

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSPathname, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
                        uiError = client.DeleteFile(szDDSPathname, szFileBackupTime, bRecycle);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// Only the client name is taken from szDDSPath here. The whole path is then passed to the
		/// client.
		/// </summary>
		public uint DeleteFolder(string szDDSPath)
		{
			uint uiError = 5;

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSPath, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						uiError = client.DeleteFolder(szDDSPath);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// The outputs default to version -1 and an empty path, and callers see these values when
		/// the path is malformed or the client call throws.
		/// </summary>
		public uint DoesFileExist(string szDDSPathname, string szFileModifiedTime, string szLargeOriginalFileSize, 
			uint uiSetID, bool ignorePreviousRTFiles, out int iVersion, out string szDefPath)
		{
			iVersion = -1;
			uint uiError = 5;
			szDefPath = "";

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSPathname, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						uiError = client.DoesFileExist(szDDSPathname, szFileModifiedTime, szLargeOriginalFileSize, uiSetID, ignorePreviousRTFiles, out iVersion, out szDefPath);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		public uint EnumFolder(string szDDSFolderPath, ref StringBuilder sb)
		{
			uint uiError = 5;

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSFolderPath, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						uiError = client.EnumFolder(szDDSFolderPath, ref sb);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

        /// <summary>
        /// The DDS path only selects the client. The temporary name comes from the client without
        /// any other input from the path.
        /// </summary>
        public bool CreateNewTempDDSFilename(string szDDSPathname, out string szTempPathname)
		{
			bool bRetVal = false;
			szTempPathname = "";
	
			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSPathname, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						bRetVal = client.CreateNewTempDDSFilename(out szTempPathname);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (bRetVal);
		}

		/// <summary>
		/// The DDS path only selects the client. The offset is computed from szDiffPathname and
		/// szTextData.
		/// </summary>
		public uint GetFileDataStartPosition(string szDDSPathname, 
			string szDiffPathname, string szTextData, out uint uiStreamStartOffset)
		{
			uint uiError = 5;
			uiStreamStartOffset = 0;

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSPathname, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						uiError = client.GetFileDataStartPosition(szDiffPathname, 
                            szTextData, out uiStreamStartOffset);
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// Thin wrapper that selects the by-backup-time branch of the protected overload, with an
		/// empty DEF path.
		/// </summary>
		public uint GetFileStreamData(string szDDSPathname, string szFileBackupTime, 
			string szStreamType, out string szStreamPathname, out UInt64 uiStreamStartOffset,
			out UInt64 ulStreamLength, out UInt64 ulUnencryptedStreamLength, out IntPtr ipFileHandle)
		{
			return GetFileStreamData(false, szDDSPathname, "", szFileBackupTime, szStreamType, 
									 out szStreamPathname, out uiStreamStartOffset, out ulStreamLength,
									 out ulUnencryptedStreamLength, out ipFileHandle);
		}

		/// <summary>
		/// Thin wrapper that selects the DEF-file branch of the protected overload, with an empty
		/// backup time.
		/// </summary>
		public uint GetDEFFileStreamData(string szDDSPathname, string szDEFPathname, 
			string szStreamType, out string szStreamPathname, out UInt64 ulStreamStartOffset,
			out UInt64 ulStreamLength, out UInt64 ulUnencryptedStreamLength, out IntPtr ipFileHandle)
		{
			return GetFileStreamData(true, szDDSPathname, szDEFPathname, "", szStreamType,
									 out szStreamPathname, out ulStreamStartOffset, out ulStreamLength,
									 out ulUnencryptedStreamLength, out ipFileHandle);
		}

		/// <summary>
		/// All outputs are zeroed first, so on failure the caller gets an empty path, zero offsets
		/// and lengths, and IntPtr.Zero as the handle.
		/// </summary>
		protected uint GetFileStreamData(bool DEFFile, string szDDSPathname, string szDEFPathname,
			string szFileBackupTime, string szStreamType, out string szStreamPathname,
			out UInt64 ulStreamStartOffset, out UInt64 ulStreamLength, out UInt64 ulUnencryptedStreamLength,
			out IntPtr ipFileHandle)
		{
			uint uiError = 5;
			szStreamPathname = "";
			ulStreamStartOffset = 0;
			ulStreamLength = 0;
			ulUnencryptedStreamLength = 0;
			ipFileHandle = IntPtr.Zero;

			try
			{
				string szClientName;

				if (GetClientNameFromDDSPath(szDDSPathname, out szClientName))
				{
					BackupDataClient client = null;
					GetBackupDataClient(szClientName, out client);
					if (client != null)
					{
						if (DEFFile)
						{
							uiError = client.GetDEFFileStreamData(szDDSPathname, szDEFPathname, szStreamType,
								out szStreamPathname, out ulStreamStartOffset, out ulStreamLength,
								out ulUnencryptedStreamLength, out ipFileHandle);
						}
						else
						{
							uiError = client.GetFileStreamData(szDDSPathname, szFileBackupTime, szStreamType,
								out szStreamPathname, out ulStreamStartOffset, out ulStreamLength,
								out ulUnencryptedStreamLength, out ipFileHandle);
						}
					}
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}

			return (uiError);
		}

		/// <summary>
		/// Returns the cached client for the name, or creates one with the current root path and
		/// version limit and caches it. Both happen under the cache lock, so two threads asking for
		/// a new name get the same object. Always returns true, and an exception from the
		/// BackupDataClient constructor propagates. Hashtable keys are case-sensitive, so names
		/// that differ only in case get separate clients.
		/// </summary>
		bool GetBackupDataClient(string szClientName, out BackupDataClient pClient)
		{
			bool bRetVal = false;

			lock (m_htBackupDataClients.SyncRoot)
			{
				// Look for backupDataClient object.
				pClient = (BackupDataClient)m_htBackupDataClients[szClientName];
				if (pClient == null)
				{
					// If not found then open database and create new object.
					pClient = new BackupDataClient(m_szDataRootPath, szClientName, m_uiMaxRTVersions);
					// Add to list of backupDataClient objects.
					m_htBackupDataClients[szClientName] = pClient;
				}
				bRetVal = true;
			}

			return (bRetVal);
		}

		/// <summary>
		/// Takes the segment after the first backslash, up to the next backslash or the end of the
		/// string. For example, X\ClientA\dir\f and X\ClientA both give ClientA, and \ClientA\dir
		/// gives ClientA. A path with no backslash fails and is written to the console.
		/// </summary>
		bool GetClientNameFromDDSPath(string szDDSPath, out string szClientName)
		{
			bool bRetVal = false;
			szClientName = null;

			int iPos = szDDSPath.IndexOf("\\");
			if (iPos != -1)
			{
				szDDSPath = szDDSPath.Substring(iPos + 1);
				iPos = szDDSPath.IndexOf("\\");
				if (iPos != -1)
				{
					szClientName = szDDSPath.Substring(0, iPos);
				}
				else
				{
					szClientName = szDDSPath;
				}
				bRetVal = true;
			}

			if (!bRetVal)
			{
				Console.WriteLine("Bad DDS Pathname " + szDDSPath);
			}

			return (bRetVal);
		}
		
		/// <summary>
		/// Takes the segment before the first backslash, so ClientA\dir\f gives ClientA. A path
		/// with no backslash fails.
		/// </summary>
		public bool GetClientNameFromDDSPath_Add(string szDDSPath, out string szClientName)
		{
			bool bRetVal = false;
			szClientName = null;
	
			int iPos = szDDSPath.IndexOf("\\");
			if (iPos != -1)
			{
				szClientName = szDDSPath.Substring(0, iPos);
				bRetVal = true;
			}

			if (!bRetVal)
			{
				Console.WriteLine("Bad DDS Pathname " + szDDSPath);
			}

			return (bRetVal);
		}

		/// <summary>
		/// Treats every subfolder of the data root as a client and runs DiscardData over them.
		/// Returns 5 only if listing the folders or the discard throws.
		/// </summary>
		public uint DoDataDiscard(UInt64 ulTargetFreeSpace, out bool bOnlyPrimaryBackupSetsRemain)
		{
			m_log.Log("Data Discard running.");
			bOnlyPrimaryBackupSetsRemain = false;
			uint uiError = 5;

			try
			{
				string[] szClients = Directory.GetDirectories(m_szDataRootPath);

				uiError = DiscardData(szClients, ulTargetFreeSpace, out bOnlyPrimaryBackupSetsRemain);
			}
			catch (Exception exc)
			{
				m_log.LogException(exc);
			}

			return (uiError);
		}

        /// <summary>
        /// Dispatches on szType without regard to case, and an unknown type returns 5 without doing
        /// anything. ThreadInterruptedException is rethrown so that an interrupt still stops the
        /// calling thread, while other exceptions are logged.
        /// </summary>
        public uint DoMaintenance(string szType, string szOptions, ref string sErrorText)
		{
			uint uiError = 5;

			try
			{
				string[] szClients = Directory.GetDirectories(m_szDataRootPath);

				if (string.Compare(szType, "DDSMaintenance1", true) == 0)
				{
					m_log.Log("DDSMaintenance1 running.");
					uiError = DoDDSMaintenance1(szClients, szOptions);
				}
				else if (string.Compare(szType, "DDSMaintenance2", true) == 0)
				{
					m_log.Log("DDSMaintenance2 running.");
					uiError = DoDDSMaintenance2(szClients, szOptions);
				}
				else if (string.Compare(szType, "DDSMaintenance3", true) == 0)
				{
                    Win32FolderAndFiles fFile = new Win32FolderAndFiles();
                    // Type 3 lists the clients with the \\?\ long-path prefix. DoDDSMaintenance3
                    // uses only their count, to decide whether to set the walk root.
                    string[] szRSClients = fFile.GetDirectories(@"\\?\" + m_szDataRootPath);
                    uiError = DoDDSMaintenance3(szRSClients, szOptions, ref sErrorText);
				}
			}
            catch (ThreadInterruptedException exc)
            {
                throw exc;
            }
            catch (Exception exc)
			{
				m_log.LogException(exc);
			}

			return (uiError);
		}

		/// <summary>
		/// Escalates by one step on each pass while free space is below the target. Pass 1 runs
		/// maintenance 1 on every client, pass 2 deletes backup sets, pass 3 only records disk
		/// full, and pass 4 gives up and returns ERROR_DISK_FULL. Any other exit, whether because
		/// the space now suffices or because a client cancelled, returns ERROR_SUCCESS.
		/// </summary>
		uint DiscardData(string[] szClients, UInt64 ulTargetFreeSpace, out bool bOnlyPrimaryBackupSetsRemain)
		{
			bOnlyPrimaryBackupSetsRemain = false;
            uint uiError = Win32.ERROR_DISK_FULL;
			int iStep = 0;

            // Space is checked before every step, so no step runs once the target is met.
            while (!HasEnoughFreeDriveSpace(ulTargetFreeSpace))
			{
				iStep++;
				if (iStep == 1)
				{
					uiError = DoDDSMaintenance1(szClients, "");
				}
                else if (iStep == 2)
				{
					// If primary network backup sets are marked as deleted we need to delete them.
					uiError = DeleteBackupSetsToFreeSpace(szClients, ulTargetFreeSpace,
						out bOnlyPrimaryBackupSetsRemain);
				}
				else if (iStep == 3)
				{
                    uiError = Win32.ERROR_DISK_FULL;
				}
				else
				{
                    uiError = Win32.ERROR_DISK_FULL;
					break;
				}

				if (uiError == Win32.ERROR_CANCELLED)
				{
					break;
				}
			}

            if (iStep == 4)
			{
                // Out of data to delete but couldn't free enough space. Return disk full error.
                return Win32.ERROR_DISK_FULL;
			}

			return (Win32.ERROR_SUCCESS);
		}

		// This function deletes backup sets from branches until the target amount of disk space on the DDS
		// volume has been freed. Primary backup sets are deleted after needed to free space. 
		// Note: This function makes no attempt to delete a specific client's branch. You might think that
		// the client with the most files left from its earliest backup set would be the best choice for
		// deleting but actually times can vary greatly due to the remaining backup sets having many common files.
		uint DeleteBackupSetsToFreeSpace(string[] szClients, UInt64 ulTargetFreeSpace, out bool bOnlyPrimaryBackupSetsRemain)
		{
			// A client's last remaining set is never deleted here. When nothing else can go,
			// ERROR_DISK_FULL is returned and bOnlyPrimaryBackupSetsRemain is set.
			uint uiError = Win32.ERROR_DISK_FULL;
			bOnlyPrimaryBackupSetsRemain = false;
			// Holds every client's current backup sets. The key order of this SortedList decides
			// the deletion order below. Each value is a string whose first line is the set name
			// and whose second line is the client name.
			SortedList backupSets = new SortedList();

			// Collect list of remaining backup sets.
			foreach (string szClientPathname in szClients)
			{
				BackupDataClient client = null;
				GetBackupDataClient(Path.GetFileName(szClientPathname), out client);
				if (client != null)
				{
					client.GetCurrentBackupSets(ref backupSets);
				}
			}

			// Hashtable is used to count the number of sets backed up by each client.
			Hashtable bsCounts = new Hashtable();
			// Counts the sets for each client so that the pass below can spare each client's last
			// set. A client with 3 sets can lose at most 2.
			for (int i = 0; i != backupSets.Count; i++)
			{
				string backupSet = (string)backupSets.GetByIndex(i);

				int index = backupSet.IndexOf("\n");
				string szBackupSet = backupSet.Substring(0, index);
				backupSet = backupSet.Substring(index + 1);
				index = backupSet.IndexOf("\n");
				string szClientName = backupSet.Substring(0, index);
				backupSet = backupSet.Substring(index + 1);
				if (bsCounts[szClientName] == null)
				{
					bsCounts[szClientName] = (int)1;
				}
				else
				{
					int iCount = (int)bsCounts[szClientName];
					bsCounts[szClientName] = (++iCount);
				}
			}

			// Look for deleted primary backup sets. Even if disk space is available these must be deleted. 
			// Skip to the next step if no data can be discarded without deleting a primary backup set.
			for (int i = 0; i != 1; i++)
			{
				for (int j = 0; j != backupSets.Count; j++)
				{
					object bs = backupSets.GetByIndex(j);
					if (bs != null)
					{
						string backupSet = (string)bs;
						int index = backupSet.IndexOf("\n");
						string szBackupSet = backupSet.Substring(0, index);
						backupSet = backupSet.Substring(index + 1);
						index = backupSet.IndexOf("\n");
						string szClientName = backupSet.Substring(0, index);
						backupSet = backupSet.Substring(index + 1);

						if (i == 0)
						{
							// Attempt to leave the available client backup sets.
							int iCount = (int)bsCounts[szClientName];
							if (iCount == 1)
							{
								continue;
							}
						}
						BackupDataClient client = null;
						GetBackupDataClient(szClientName, out client);
						if (client != null)
						{
							uiError = client.DeleteBackupSet(szBackupSet);
							// Clearing the entry marks it as deleted, so the bs != null test skips
							// it on any further scan.
							backupSets.SetByIndex(j, null);
							int iCount = (int)bsCounts[szClientName];
							bsCounts[szClientName] = (--iCount);
						}
						if (uiError == Win32.ERROR_CANCELLED)
						{
							break;
						}
						// Free space is rechecked after each deletion, so deletion stops as soon
						// as the target is met.
						if (HasEnoughFreeDriveSpace(ulTargetFreeSpace))
						{
							uiError = Win32.ERROR_SUCCESS;
							break;
						}
                        uiError = Win32.ERROR_DISK_FULL;
					}
				}

				if ((uiError == Win32.ERROR_SUCCESS) || (uiError == Win32.ERROR_CANCELLED))
				{
					break;
				}
				// Reached only when the pass ends neither satisfied nor cancelled, meaning every
				// set that could be deleted is gone, or there were none.
				bOnlyPrimaryBackupSetsRemain = true;
			}
			return (uiError);
		}

		// Determine free disk space on DDS drive.
		bool HasEnoughFreeDriveSpace(UInt64 ulTargetFreeSpace)
		{
			bool bRetVal = false;

			// The drive is the data root up to and including the first colon, so D:\Data gives D:.
			string szDDSDrive = m_szDataRootPath.Substring(0, m_szDataRootPath.IndexOf(":") + 1);

			uint uiSpaceHigh = 0;
			uint uiSpaceLow = 0;

			if (m_rootClient.GetFreeDiskSpace(szDDSDrive, out uiSpaceHigh, out uiSpaceLow) == true)
			{
				// Convert to 64 bits.
				UInt64 ulSpaceHigh = Convert.ToUInt64(uiSpaceHigh);
				UInt64 ulSpaceLow = Convert.ToUInt64(uiSpaceLow);
				// Joins the two 32-bit halves. For example, high 1 and low 0 give 4294967296.
				UInt64 ulSpace = (ulSpaceHigh << 32) + ulSpaceLow;
				return (ulSpace >= ulTargetFreeSpace);
			}
			else
			{
				m_log.Log(LBLogger.Level.fatal, "GetFreeDiskSpace call failed in HasEnoughFreeDriveSpace.");
				// When the space query fails the check reports enough space, which ends the
				// DiscardData and DeleteBackupSetsToFreeSpace loops.
				bRetVal = true;		// default to enough space
			}

			return  bRetVal;
		}

		/// <summary>
		/// Runs maintenance type 1 on each client in folder order and stops at the first
		/// cancellation. Returns the last client's result, or 5 when there are no clients.
		/// </summary>
		uint DoDDSMaintenance1(string[] szClients, string szOptions)
		{
			uint uiError = 5;

			foreach (string szClientPathname in szClients)
			{
				BackupDataClient client = null;
				GetBackupDataClient(Path.GetFileName(szClientPathname), out client);
				if (client != null)
				{
					// Let the client do its own maintenance work.
					uiError = client.DoMaintenance("DDSMaintenance1", szOptions);
					if (uiError == Win32.ERROR_CANCELLED)
					{
						break;
					}
				}
			}

			return (uiError);
		}
		
		/// <summary>
		/// Same as DoDDSMaintenance1, but with maintenance type 2.
		/// </summary>
		uint DoDDSMaintenance2(string[] szClients, string szOptions)
		{
			uint uiError = 5;

			foreach (string szClientPathname in szClients)
			{
				BackupDataClient client = null;
				GetBackupDataClient(Path.GetFileName(szClientPathname), out client);
                if (client != null)
                {

                    // Let the client do its own maintenance work.
                    uiError = client.DoMaintenance("DDSMaintenance2", szOptions);
                    if (uiError == Win32.ERROR_CANCELLED)
                    {
                        break;
                    }
                }
			}

			return (uiError);
		}

        /// <summary>
        /// Returns the folder's files matching "*" + sWildcard. The cached list is used while it is
        /// under two minutes old; otherwise the folder is listed again and the time is restamped.
        /// With "*.lbx" from the checksum walk, the pattern becomes "**.lbx". A list cleared by
        /// ForceFolderCache is relisted at once. On errors other than a thread interrupt the error
        /// is swallowed, and callers must handle a null result.
        /// </summary>
        private string[] GetFilesInFolder(string sFolder, string sWildcard)
        {
            string[] sRet = null;
            ArrayList AL = null;
            try
            {
                if (m_FilesDictionary.ContainsKey(sFolder) == true)
                {
                    AL = m_FilesDictionary[sFolder].m_ListOfFiles;
                    if (AL != null)
                    {
                        if (m_FilesDictionary[sFolder].Expired(2 * 60))
                        {
                            m_FilesDictionary[sFolder].m_ListOfFiles.Clear();
                            m_FilesDictionary[sFolder].m_ListOfFiles = null;
                            sRet = m_W32FAF.GetFiles(sFolder, "*" + sWildcard);
                            AL = new ArrayList();
                            AL.AddRange(sRet);
                            m_FilesDictionary[sFolder].m_ListOfFiles = AL;
                            m_FilesDictionary[sFolder].UpdateTime();
                        }
                        else
                        {
                            sRet = (string[])AL.ToArray(typeof(string));
                        }
                    }
                    else
                    {
                        sRet = m_W32FAF.GetFiles(sFolder, "*" + sWildcard);
                        AL = new ArrayList();
                        AL.AddRange(sRet);
                        m_FilesDictionary[sFolder].m_ListOfFiles = AL;
                        m_FilesDictionary[sFolder].UpdateTime();
                    }
                }
                else
                {
                    sRet = m_W32FAF.GetFiles(sFolder, "*" + sWildcard);
                    AL = new ArrayList();
                    AL.AddRange(sRet);
                    m_FilesDictionary[sFolder] = new FileCache();
                    m_FilesDictionary[sFolder].m_ListOfFiles = AL;
                    m_FilesDictionary[sFolder].UpdateTime();
                }
            }
            catch (ThreadInterruptedException e)
            {
                throw e;
            }
            catch (Exception exc)
            {
                DDSM3WriteLine(exc.ToString());
            }
            return sRet;
        }

        /// <summary>
        /// Drops the cached list but keeps the entry, so the next GetFilesInFolder takes its relist
        /// branch for a null list.
        /// </summary>
        private void ForceFolderCache(string sFolder)
        {
            ArrayList AL = null;
            if (m_FilesDictionary.ContainsKey(sFolder) == true)
            {
                AL = m_FilesDictionary[sFolder].m_ListOfFiles;
                if (AL != null)
                {
                    m_FilesDictionary[sFolder].m_ListOfFiles.Clear();
                    m_FilesDictionary[sFolder].m_ListOfFiles = null;
                }
            }
        }

        /// <summary>
        /// Called when a checksum job wraps around, so the next job lists every folder afresh.
        /// </summary>
        private void EmptyWholeCache()
        {
            m_FilesDictionary.Clear();
        }

        /// <summary>
        /// Keys are collected first and removed afterwards, because a Dictionary cannot be changed
        /// while it is being enumerated.
        /// </summary>
        private void RemoveOldCacheItems(int Seconds)
        {
            DateTime dtOldest = DateTime.Now.AddSeconds( -1 * Seconds);
            ArrayList wasting = new ArrayList();
            foreach (KeyValuePair<string, FileCache> kvp in m_FilesDictionary)
            {
                if (kvp.Value.m_LastUsed < dtOldest)
                {
                    wasting.Add(kvp.Key);
                }
            }
            foreach (string s in wasting)
            {
                m_FilesDictionary.Remove(s);
            }
        }

        public void SetRepro(string sReproFolder)
        {
            m_sReproFolder = sReproFolder;
        }

        public void DDSM3WriteLine(string sLine)
        {
        }

        /// <summary>
        /// Rebuilds a path from segments 2 to 5 of the first cached folder key. For example,
        /// \\?\D:\Root\Client\sub splits into "", "", "?", "D:", "Root", "Client", "sub" and gives
        /// \\?\D:\Root\Client. An empty cache gives "".
        /// </summary>
        private string GetClientNameCacheIsFor()
        {
            string sName = "";
            foreach (KeyValuePair<string, FileCache> kvp in m_FilesDictionary)
            {
                string f = kvp.Key;
                char[] s = { '\\' };
                string[] sss = f.Split(s);
                if (sss.Length < 5)
                {
                    break;
                }
                sName = @"\\" + sss[2] + @"\" + sss[3] + @"\" + sss[4] + @"\" + sss[5];
                break;
            }
            return sName;
        }

        /// <summary>
        /// Runs one time slice of the checksum job. It reads its settings and resume point from the
        /// instance key, and works only when NumberOfFilesToCheckPerRun is positive and the wrap
        /// date is not today. With no pending list, it walks from the resume point to gather up to
        /// that many .lbx files, then checks files until the 4.8 s slice ends. When a walk reached
        /// the end and every file was checked, the job clears the resume point and stamps today's
        /// date, so it pauses until tomorrow.
        /// </summary>
        uint DoDDSMaintenance3(string[] szClients, string szOptions, ref string sErrorText)
		{
            uint uiError = 0;
			sErrorText = "";

            if (szClients.Length > 0)
            {
                // Sets the data root as the walk root. The \\?\ prefix is added wherever the root
                // is used.
                SetRepro(m_szDataRootPath);
            }

            // Set default values
            int iChecksumFilesPerRun = 0;
            string szLastFileCheckSum = null;
            object oValue;
 
            RegistryKey oKey = Registry.LocalMachine.OpenSubKey(m_strKey, m_bolWritable);
            oValue = oKey.GetValue("LastFileCRCChecked");
            if ( oValue != null )
            {
                szLastFileCheckSum = Convert.ToString(oValue);
                // A blank stored resume point counts as none, which restarts the walk from the
                // root.
                if (szLastFileCheckSum.Trim().Length == 0)
                {
                    szLastFileCheckSum = null;
                }
            }
            // FileCheckYieldms and NumberOfFilesToCheckPerRun override the per-file sleep and the
            // per-run cap. A missing NumberOfFilesToCheckPerRun leaves 0, which disables the job.
            oValue = oKey.GetValue("FileCheckYieldms");
            if (oValue != null)
            {
                m_tsSleep = Convert.ToInt32(oValue);
            }
            oValue = oKey.GetValue("NumberOfFilesToCheckPerRun");
            if (oValue != null)
            {
                iChecksumFilesPerRun = Convert.ToInt32(oValue);
            }
            string szLastCheckSumWrapped = "";
            oValue = oKey.GetValue("LastFileCheckSumWrapDate");
            if (oValue != null)
            {
                szLastCheckSumWrapped = Convert.ToString(oValue);
                if (szLastCheckSumWrapped.Trim().Length == 0)
                {
                    szLastCheckSumWrapped = null;
                }
            }
            DateTime dtWrapped;
            // A missing, blank or unparsable wrap date becomes yesterday, so the job may run
            // today.
            if (szLastCheckSumWrapped == null)
            {
                dtWrapped = DateTime.Now;
                dtWrapped = dtWrapped.AddDays(-1);
            }
            else
            {
                try
                {
                    dtWrapped = DateTime.ParseExact(szLastCheckSumWrapped, "yyyy-MM-dd", null);
                }
                catch(ThreadInterruptedException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    dtWrapped = DateTime.Now;
                    dtWrapped = dtWrapped.AddDays(-1);
                }
            }
            oKey.Close();
            // For example, a wrap date stored as today holds the job until the date changes.
            if (dtWrapped.Date != DateTime.Now.Date && iChecksumFilesPerRun > 0)
            {
                DateTime dtStart = DateTime.Now;
                DateTime dtEndTime = dtStart;
                dtEndTime = dtEndTime.AddMilliseconds(_ChecksumTimesliceMs);
                // Only the first slice of a job sets the start time and statistics. Later slices
                // keep them.
                if (m_CheckRunning == false)
                {
                    m_log.Log("DDSMaintenance3 running.");
                    m_StartTime = dtStart;
                    m_log.Trace(" Time check Started := " + m_StartTime.ToUniversalTime().ToString());
                    DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumLastRunStartTime", (object)(m_StartTime.ToShortDateString() + " " + m_StartTime.ToShortTimeString()));
                    DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumLastRunEndTime", (object)("Job in progress..."));
                }
                m_CheckRunning = true;
                bool bAll = false;
                // A new walk starts only once the previous list has been fully worked off.
                if (m_alItems.Count == 0)
                {
                    string sNextFolderOrFile = "";
                    if (szLastFileCheckSum == null || szLastFileCheckSum == "")// Start over from the beginning
                    {
                        // With no resume point, the walk starts at the root and the job totals are
                        // reset to zero in both the registry and the live statistics.
                        sNextFolderOrFile = @"\\?\" + m_sReproFolder;
                        oKey = Registry.LocalMachine.OpenSubKey(m_strKey, m_bolWritable);
                        try
                        {
                            oKey.SetValue("ChecksumFilesChecked", 0);
                            DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumFilesChecked", (object)0);
                            oKey.SetValue("ChecksumFilesFailed", 0);
                            DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumFilesFailed", (object)0);
                            oKey.SetValue("ChecksumFilesPassed", 0);
                            DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumFilesPassed", (object)0);
                        }
                        catch (ThreadInterruptedException exce)
                        {
                            throw exce;
                        }
                        catch (Exception exc)
                        {
                            m_log.LogException(exc);
                        }
                    }
                    else
                    {
                        sNextFolderOrFile = szLastFileCheckSum;
                    }
                    try
                    {
                        // The walk is capped at the per-run count. bAll is true when fewer files
                        // than the cap were found, meaning the walk reached the end of the tree.
                        bAll = GetFileListMain(ref m_alItems, "*.lbx", iChecksumFilesPerRun, sNextFolderOrFile, dtStart.AddSeconds(2));
                    }
                    catch (ThreadInterruptedException exce)
                    {
                        throw exce;
                    }
                    catch (Exception exc)
                    {
                        m_log.LogException(exc);
                    }
                }
                // do the files in the array until run out of time
                CheckListOfFiles(ref m_alItems, ref oKey, ref oValue, dtEndTime, ref sErrorText);
                // bAll can only be true on a call that walked, so the wrap happens on a slice that
                // both finished the tree and checked every file it found.
                if (bAll == true && m_alItems.Count == 0)
                {
                    // the next time then catch the wrap around
                    oKey = Registry.LocalMachine.OpenSubKey(m_strKey, m_bolWritable);
                    // An empty resume point makes the next job start from the root.
                    oKey.SetValue("LastFileCRCChecked", "");
                    oKey.SetValue("LastFileCheckSumWrapDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
                    oKey.Close();
                    // Start from the start, complete the job
                    DDSM3WriteLine("Wrapping around to first client machine again");
                    EmptyWholeCache();
                }
                else
                {
                    RemoveOldCacheItems((240));  // leave it there for 4 minutes to save having to redo it on the next run a few seconds later
                }
            }
            else
            {
                // Stop and go etc. Zero files checked by user
                if (m_CheckRunning == true)
                {
                    // Reached on the first call after the job has wrapped or been disabled. It
                    // records the end time and the duration.
                    m_EndTime = DateTime.Now;
                    m_log.Trace(" Time check finished := " + m_EndTime.ToUniversalTime().ToString());
                    m_LastTimeTaken = m_EndTime - m_StartTime;
                    m_log.Trace("  Time(Seconds): " + m_LastTimeTaken.TotalSeconds.ToString());
                    m_log.Log("DDSMaintenance3 finished.");

                    DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumLastRunEndTime", (object)(m_EndTime.ToShortDateString() + " " + m_EndTime.ToShortTimeString()));
                    // Whole days are folded into the hours field, so 1 day, 3 hours and 5 minutes
                    // shows as 27:05:00.
                    int days = (int)(m_LastTimeTaken.Days * 24 + m_LastTimeTaken.Hours);
                    // hh:mm:ss from m_LastTimeTaken
                    DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumLastRunDuration", (object)String.Format("{0:d2}:{1:d2}:{2:d2}", days, m_LastTimeTaken.Minutes, m_LastTimeTaken.Seconds));
                }
                m_CheckRunning = false;
            }

            return (uiError);
		}

        /// <summary>
        /// Takes the sixth backslash-separated segment, so \\?\D:\Root\Client\sub\f.lbx gives
        /// Client. That position fits a root two segments deep. A shorter path is logged and gives
        /// "".
        /// </summary>
        private string GetClientFromLongPath(string spath)
        {
            string szRet = "";
            try
            {
                char[] split = { '\\' };
                string[] ssplit = spath.Split(split);
                szRet = ssplit[5];
            }
            catch (ThreadInterruptedException e)
            {
                throw e;
            }
            catch (Exception exc)
            {
                m_log.LogException(exc);
            }
            return szRet;
        }

        /// <summary>
        /// Moves a failed .lbx file into DDSTemp\BadFiles, below the path's segments 3 to 5. The
        /// file is renamed to a timestamp, a dash, the old name and ".Bad". For example,
        /// \\?\D:\Root\Client\x\F$.lbx goes to \\?\D:\Root\Client\DDSTemp\BadFiles as a timestamp
        /// followed by -F$.lbx.Bad. Failures to create the folder or to move the file are logged,
        /// not raised.
        /// </summary>
        private void MoveBadLBX(string sBadLbxFileName)
        {
            try
            {
                char[] split = { '\\' };
                string[] ssplit = sBadLbxFileName.Split(split);
                string sBackupRoot = @"\\?\" + ssplit[3] + @"\" + ssplit[4] + @"\" + ssplit[5] + @"\DDSTemp";
                string sBackupAreaForBadFiles;
                sBackupAreaForBadFiles = sBackupRoot + @"\BadFiles";
                if (m_W32FAF.Exists(sBackupAreaForBadFiles) == false)
                {
                    try
                    {
                        m_W32FAF.CreateFolder(sBackupAreaForBadFiles);
                    }
                    catch (ThreadInterruptedException e)
                    {
                        throw e;
                    }
                    catch (Exception exc)
                    {
                        m_log.LogException(exc);
                    }
                }
                DateTime dtNow = DateTime.Now;
                string sNow = dtNow.ToString("yyyy-MM-dd-HH-mm-ss-ffff");    // valid filename characters
                int i = (int)sBadLbxFileName.LastIndexOf('\\');
                string sFilename = sBadLbxFileName.Substring(i + 1);     // e.g. F$.lbx
                string sNewName = sBackupAreaForBadFiles + @"\" + sNow + "-" + sFilename;
                string sNewName2 = sNewName + ".Bad";
                try
                {
                    m_W32FAF.MoveAFile(sBadLbxFileName, sNewName2);
                }
                catch (ThreadInterruptedException e)
                {
                    throw e;
                }
                catch (Exception exc)
                {
                    m_log.LogException(exc);
                }
            }
            catch (ThreadInterruptedException e)
            {
                throw e;
            }
            catch (Exception exc)
            {
                m_log.LogException(exc);
            }
        }

        /// <summary>
        /// Checks files from a snapshot of alItems and removes each from alItems once it has been
        /// tested. Files skipped because the client was busy, or not reached before time ran out,
        /// stay for the next slice. Afterwards the last non-bin file tested becomes the stored
        /// resume point, and this call's counts are added to the registry totals and the live
        /// statistics.
        /// </summary>
        private void CheckListOfFiles(ref ArrayList alItems, ref RegistryKey oKey, ref object oValue, DateTime dtEndTime, ref string sErrorText)
        {
            DDSM3WriteLine(" About to process " + alItems.Count.ToString() + " files ");
            bool bCheckFiles = true;
            if (bCheckFiles == true)
            {
                int i_CheckedOK = 0;
                int i_CheckedBad = 0;
                int i_CheckedPassed = 0;
                int i_CheckedBin = 0;
                int iRemovedBecauseClientIsInUse = 0;       // track how many files were skipped because the client is in use
                string sToBeStored = "";
                ServerEvents srvEvt = new ServerEvents();
                FileVerification chkSRF = new FileVerification();

                // Iterating a copy lets alItems.Remove run inside the loop without breaking the
                // enumeration.
                ArrayList AL = new ArrayList(alItems);
                // As each file is checked remove its path from array, 
                Dictionary<string, string> foldersToClearCache = new Dictionary<string,string>();
                foreach (var o in AL)
                {
                    Thread.Sleep(m_tsSleep);
                    DateTime dtNow = DateTime.Now;
                    // Past the deadline the loop stops only after at least one non-bin file has
                    // been tested in this call. Until then it keeps going.
                    if (dtNow > dtEndTime)
                    {
                        if (i_CheckedOK > 0)
                        {
                            break;
                        }
                        DDSM3WriteLine(" Doing one file anyway even though we run out of time");
                    }
                    string sFilePath = (string)o;
                    string szErrorMessage = "";
                    bool bIsBin = false;

                    try
                    {
                        string clientEncrypted = GetClientFromLongPath(sFilePath);
                        // Access to the client, waited for up to 5 seconds, is held for this one
                        // file only and is released in the finally block.
                        bool bAccOk = WaitForAccess(clientEncrypted, (5 * 1000)); 
                        if (bAccOk)
                        {
                            try
                            {
                                bool bLBXFileOK = chkSRF.TestNextFile(sFilePath, ref szErrorMessage, ref bIsBin);
                                // Removed whether the file passed or failed. An exception from
                                // TestNextFile skips this line, so that file stays in the list and
                                // is tried again on a later slice.
                                alItems.Remove(o);
                                if (bIsBin)
                                {
                                    // For bin files, the containing folder's cached list is
                                    // dropped after the loop so the next walk lists it again. Bin
                                    // files are not added to any registry total.
                                    string sFolder = GoOneFolderUpToRoot(sFilePath);
                                    foldersToClearCache[sFolder] = sFilePath;
                                    i_CheckedBin++;
                                }
                                else
                                {
                                    sToBeStored = sFilePath;   // should be the last thing which was checksummed, stored in the blackbox, if restarted then checked from here because of folder recursion in GetFileListR
                                    i_CheckedOK++;
                                    if (bLBXFileOK == false)
                                    {
                                        i_CheckedBad++;
                                        // A failed file raises a critical server event, adds its
                                        // message to sErrorText, and is moved to BadFiles, so it
                                        // leaves the walked tree.
                                        srvEvt.AddEvent(ServerEvents.Level.critical, 0, "CheckSum Rebuild Error", szErrorMessage);
                                        sErrorText += Environment.NewLine + szErrorMessage + Environment.NewLine;
                                        MoveBadLBX(sFilePath);
                                    }
                                    else
                                    {
                                        i_CheckedPassed++;
                                    }
                                }
                            }
                            catch (ThreadInterruptedException e)
                            {
                                throw e;
                            }
                            catch (Exception exc)
                            {
                                m_log.LogException(exc);
                            }
                            finally
                            {
                                ReleaseAccess(clientEncrypted);
                            }
                        }
                        else
                        {
                            iRemovedBecauseClientIsInUse++;
                            // leave this in the array
                        }
                    }
                    catch (ThreadInterruptedException e)
                    {
                        throw e;
                    }
                    catch (Exception exc)
                    {
                        m_log.LogException(exc);
                    }
                }
                if (foldersToClearCache.Count > 0)
                {
                    foreach (KeyValuePair<string, string> kvp in foldersToClearCache)
                    {
                        ForceFolderCache(kvp.Key);
                    }
                    foldersToClearCache.Clear();
                }
                string sStoreNameInRegistry = sToBeStored;
                // The key is reopened here and replaces the caller's oKey. It is closed at the end
                // of this method.
                oKey = Registry.LocalMachine.OpenSubKey(m_strKey, m_bolWritable);
                // A call that checks no real file keeps the resume point already stored.
                if (sStoreNameInRegistry == "")
                {
                    sStoreNameInRegistry = Convert.ToString(oKey.GetValue("LastFileCRCChecked", ""));
                }
                if (sStoreNameInRegistry != null)
                {
                    oKey.SetValue("LastFileCRCChecked", sStoreNameInRegistry);
                }
                else
                {
                    oKey.SetValue("LastFileCRCChecked", "");
                }
                // Each total is read back, increased by this call's count, and written to both the
                // registry and the live statistics. A total that cannot be converted is logged and
                // restarts from 0.
                int iChecksumFilesChecked = 0;
                oValue = oKey.GetValue("ChecksumFilesChecked");
                if ( oValue != null )
                {
                    try
                    {
                        iChecksumFilesChecked = Convert.ToInt32(oValue);
                    }
                    catch (ThreadInterruptedException e)
                    {
                        throw e;
                    }
                    catch (Exception exc)
                    {
                        m_log.LogException(exc);
                    }
                }
                int iChecksumFilesFailed = 0;
                oValue = oKey.GetValue("ChecksumFilesFailed");
                if ( oValue != null )
                {
                    try
                    {
                        iChecksumFilesFailed = Convert.ToInt32(oValue);
                    }
                    catch (ThreadInterruptedException e)
                    {
                        throw e;
                    }
                    catch (Exception exc)
                    {
                        m_log.LogException(exc);
                    }
                }
                int iChecksumFilesPassed = 0;
                oValue = oKey.GetValue("ChecksumFilesPassed");
                if ( oValue != null )
                {
                    try
                    {
                        iChecksumFilesPassed = Convert.ToInt32(oValue);
                    }
                    catch (ThreadInterruptedException e)
                    {
                        throw e;
                    }
                    catch (Exception exc)
                    {
                        m_log.LogException(exc);
                    }
                }
                iChecksumFilesChecked = iChecksumFilesChecked + i_CheckedOK;
                iChecksumFilesFailed = iChecksumFilesFailed + i_CheckedBad;
                iChecksumFilesPassed = iChecksumFilesPassed + i_CheckedPassed;
                try
                {
                    oKey.SetValue("ChecksumFilesChecked", iChecksumFilesChecked);
                    DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumFilesChecked", (object)iChecksumFilesChecked);
                    oKey.SetValue("ChecksumFilesFailed", iChecksumFilesFailed);
                    DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumFilesFailed", (object)iChecksumFilesFailed);
                    oKey.SetValue("ChecksumFilesPassed", iChecksumFilesPassed);
                    DDSServerCommsEngineAsync.m_Stats.SetStat("ChecksumFilesPassed", (object)iChecksumFilesPassed);
                }
                catch (ThreadInterruptedException e)
                {
                    throw e;
                }
                catch (Exception exc)
                {
                    m_log.LogException(exc);
                }
                oKey.Close();
            }
        }

        /// <summary>
        /// Cuts at the last backslash, so \\?\D:\Root\Client\f.lbx gives \\?\D:\Root\Client. A path
        /// with no backslash throws.
        /// </summary>
        private string GoOneFolderUpToRoot(string sin)
        {
            string sFolder = sin.Substring(0, sin.LastIndexOf('\\'));
            return sFolder;
        }
        /// <summary>
        /// Returns the iLevel-th segment below the root, counting from 1. With root D:\Root, level
        /// 2 of \\?\D:\Root\Client\sub gives sub. Level 0 behaves like 1, and a level beyond the
        /// path's depth gives "".
        /// </summary>
        private string GetLevelPathLevelString(string sin, int iLevel)
        {
            if (iLevel > 0)
            {
                iLevel = iLevel - 1;
            }
            string sRet = "";
            int i = (int)sin.LastIndexOf('\\');
            if (i == sin.Length)
            {
                sin = sin.Substring(0, sin.Length - 1);
            }
            string sOut = sin.Replace(@"\\?\" + m_sReproFolder, "");
            char[] split = { '\\' };
            string[] ssplit = sOut.Split(split, StringSplitOptions.RemoveEmptyEntries);
            if (iLevel < ssplit.Length)
            {
                sRet = ssplit[iLevel];
            }
            return sRet;
        }

        /// <summary>
        /// Joins the second and third non-empty segments, so \\?\D:\Root\Client gives D:\Root.
        /// </summary>
        private string GetReproFromPath(string sin)
        {
            string sRet = "";
            char[] split = { '\\' };
            string[] ssplit = sin.Split(split, StringSplitOptions.RemoveEmptyEntries);
            sRet = ssplit[1] + "\\" + ssplit[2];
            return sRet;
        }

        /// <summary>
        /// Keeps the root plus the first iLevel segments below it. Level 1 of
        /// \\?\D:\Root\Client\sub gives \\?\D:\Root\Client. A level at or beyond the path's depth
        /// returns just the root.
        /// </summary>
        private string ReducePathToLevel(string sin, int iLevel)
        {
            if (iLevel > 0)
            {
                iLevel = iLevel - 1;
            }
            string sRet = "";
            int i = (int)sin.LastIndexOf('\\');
            if (i == sin.Length)
            {
                sin = sin.Substring(0, sin.Length - 1);
            }
            string sOut = sin.Replace(@"\\?\" + m_sReproFolder, "");
            char[] split = { '\\' };
            string[] ssplit = sOut.Split(split, StringSplitOptions.RemoveEmptyEntries);

            sRet = @"\\?\" + m_sReproFolder;
            if (iLevel < ssplit.Length)
            {
                for (int z = 0; z <= iLevel; z++)
                {
                    sRet = sRet + @"\" + ssplit[z];
                }
            }
            return sRet;
        }

        /// <summary>
        /// Depth below the root. The root itself gives 0, and \\?\D:\Root\Client\sub gives 2. A
        /// path that is not under the root counts all of its segments.
        /// </summary>
        private int GetLevelPathLevel(string sin)
        {
            int i = (int)sin.LastIndexOf('\\');
            if (i == sin.Length)
            {
                sin = sin.Substring(0, sin.Length - 1);
            }
            string sOut = sin.Replace(@"\\?\" + m_sReproFolder, "");
            char[] split = { '\\' };
            string[] ssplit = sOut.Split(split, StringSplitOptions.RemoveEmptyEntries);
            return ssplit.Length;
        }

        /// <summary>
        /// The root plus the first segment after it, so \\?\D:\Root\Client\sub gives
        /// \\?\D:\Root\Client.
        /// </summary>
        private string GetClientBase(string spath)
        {
            string sRet = @"\\?\" + m_sReproFolder + @"\";
            string sOut = spath.Replace(@"\\?\" + m_sReproFolder + @"\", "");
            char[] split = { '\\' };
            string[] ssplit = sOut.Split(split);
            sRet = sRet + ssplit[0];
            return sRet;
        }

        /// <summary>
        /// Returns the prefixed root whatever path is passed in.
        /// </summary>
        private string GetRSBase(string spath)
        {
            string sRet = @"\\?\" + m_sReproFolder;
            return sRet;
        }

        /// <summary>
        /// Result of one GetFileListR call. sLastFolderRecorded tells the caller that the call it
        /// made already recorded the caller's own starting folder, which prevents a second
        /// recording.
        /// </summary>
        public class RecurseReturn
        {
            public bool bRescanFather;
            public string sLastFolderRecorded;
            public bool bRecordOnTheWayOut;
            public RecurseReturn() {}
        }

        //The hard drive speed increases from two major changes
        //Changing the algorithm so that only folders that are relevent and scanned
        //Remember if the files in the same folder have been looked at currently, don't redo the same folder
        public bool GetFileListMain(ref ArrayList AL, string sExt, int iMaxItemsToGet, string sFileOrFolderToStartFrom, DateTime dtEndTime)
        {
            // Resets the shared walk flags. It then resolves the start point: an existing folder
            // or file is used as it is. Otherwise the path is climbed until an existing folder is
            // found, falling back to the root's first subfolder. The recursive walk starts at the
            // root, skips ahead to the start point and collects up to iMaxItemsToGet files after
            // it. Returns true when fewer than that many were found.
            m_bIsAFile = false;
            m_bContinue = true;
            m_bRec = false;
            bool bRet = false;
            RecurseReturn rret = new RecurseReturn();      // just some default values to go into the routine
            Dictionary<string, string> dicFoldersCap = new Dictionary<string, string>();   // need an efficient key search

            // Start searching from the first folder in the repo first, this is relevent only when this is called with sFileOrFolderToStartFrom == null
            if (sFileOrFolderToStartFrom == null)
            {
                string[] asR = m_W32FAF.GetDirectories(@"\\?\" + m_sReproFolder);
                if (asR.Length > 0)
                {
                    sFileOrFolderToStartFrom = asR[0];
                }
            }
            // Therefore sFileOrFolderToStartFrom must be something, so check it
            if (m_W32FAF.FolderExists(sFileOrFolderToStartFrom))
            {
                m_bIsAFile = false;// yes its a folder
            }
            else if (m_W32FAF.Exists(sFileOrFolderToStartFrom))
            {
                m_bIsAFile = true;  // yes its a file
            }
            else  // Must be junk
            {
                // The stored path is neither a folder nor a file, for example because it was
                // deleted since. For \\?\D:\Root\Client\gone\f.lbx the loop tries ...\gone and
                // then ...\Client, and stops at the first folder that exists or once the depth
                // reaches 0.
                string sWorkingPath = sFileOrFolderToStartFrom;
                int iLevel = 0;
                bool bOK = false;
                do
                {
                    sWorkingPath = GoOneFolderUpToRoot(sWorkingPath);
                    iLevel = GetLevelPathLevel(sWorkingPath);
                    bOK = m_W32FAF.FolderExists(sWorkingPath);
                } while (iLevel > 0 && !bOK);
                if (bOK)
                {
                    sFileOrFolderToStartFrom = sWorkingPath;
                    m_bIsAFile = false;
                }
                else
                {
                    // When no ancestor exists, the walk starts at the root's first subfolder. If
                    // there is none, the path is left as it was.
                    string[] asR = m_W32FAF.GetDirectories(@"\\?\" + m_sReproFolder);
                    if (asR.Length > 0)
                    {
                        sFileOrFolderToStartFrom = asR[0];
                        m_bIsAFile = false;
                    }
                }
            }
            string sReproPath = GetRSBase(sFileOrFolderToStartFrom);
            DDSM3WriteLine("Main Entry Level = " + sFileOrFolderToStartFrom);
            // The walk always enters at the root and descends to the start point, so the folders
            // after the start point are reached on the way back up.
            GetFileListR(sReproPath, ref AL, ref dicFoldersCap, sExt, 0, iMaxItemsToGet, sFileOrFolderToStartFrom, dtEndTime);
            // Reaching the cap exactly counts as unfinished. When exactly iMaxItemsToGet files
            // remain, one more walk that finds none is needed before the job wraps.
            if (AL.Count < iMaxItemsToGet)
            {
                bRet = true;    // This is the last routine, complete, last run
            }
            DDSM3WriteLine("Number of files returned " + AL.Count.ToString());
            return bRet;
        }

        /// <summary>
        /// Adds the folder's files to AL while collecting, and ends the whole walk once AL is full.
        /// When the walk starts from a file, collection switches on at the listing entry equal to
        /// sFile, so the files after it are added but the file itself is not. Called with bIsAfile
        /// false while not collecting, it adds nothing.
        /// </summary>
        private void RecordFilesInThisFolder(bool bIsAfile, string sFolder, string sFile, string sExt, ref ArrayList AL, int iMaxItemsToGet)
        {
            string[] asFilesInFolder = null;
            bool bLookForFile = false;
            asFilesInFolder = GetFilesInFolder(sFolder, sExt);
            DDSM3WriteLine(" RecordFilesInThisFolder = " + sFolder);
            if (bIsAfile == true)
            {
                bLookForFile = true;
            }
            if (asFilesInFolder != null)
            {
                foreach (string sFileMatch in asFilesInFolder)
                {
                    if (m_bRec == true)
                    {
                        if (AL.Count < iMaxItemsToGet)
                        {
                            AL.Add(sFileMatch);
                        }
                        else
                        {
                            m_bRec = false;
                            m_bContinue = false;
                            break;
                        }
                    }
                    // The test comes after the add, so the matched start file is never added.
                    if (m_bRec == false)
                    {
                        if (bIsAfile == true && sFileMatch == sFile)
                        {
                            DDSM3WriteLine(" sFIleMatch == sFile = " + sFile);
                            m_bRec = true;
                            bLookForFile = false;
                        }

                    }
                }
                // The start file was not in the listing, so every file in its folder is taken,
                // subject to the cap.
                if (bLookForFile == true)
                {
                    m_bRec = true;       // pass the mantle of recursion on
                    foreach (string sFileMatch in asFilesInFolder)
                    {
                        if (m_bRec == true)
                        {
                            if (AL.Count < iMaxItemsToGet)
                            {
                                AL.Add(sFileMatch);
                            }
                            else
                            {
                                m_bRec = false;
                                m_bContinue = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk from sNextFolder. Before collecting starts, it descends straight toward
        /// the start folder, which is the start file's folder for a file start, and records that
        /// folder. On the way back up, each ancestor walks only the subfolders listed after the
        /// branch it came from. Once collecting, each folder's own files are recorded before its
        /// subfolders, and dicFoldCap stops a folder being recorded twice. A DDSTemp folder two
        /// levels below the root is never walked.
        /// </summary>
        private RecurseReturn GetFileListR(string sNextFolder, ref ArrayList AL, ref Dictionary<string, string> dicFoldCap, string sExt, int iNestingLevel, int iMaxItemsToGet, string sFileOrFolderToStartFrom, DateTime dtEndTime)
        {
            RecurseReturn RR = new RecurseReturn();
            RR.bRescanFather = false;
            RR.sLastFolderRecorded = null;
            RR.bRecordOnTheWayOut = false;
            bool bNeedToSkipFolders = false;
            string sFolderToSkipPast = "";
            string sDefaultLevel = sNextFolder;         // used to anchor the depth of descent
            bool bAlreadyRecorded = false;
            // Sort out unwanted directories
            bool bDoIt = true;
            DDSM3WriteLine("Enter GetFileListR sNextFolder = " + sNextFolder);
            int iLevel_NextFolder = GetLevelPathLevel(sNextFolder);
            if (iLevel_NextFolder == 2)     // e.g. \\?\Instance\Client 
            {
                string sl = GetLevelPathLevelString(sNextFolder, 2);
                // Compared without regard to case.
                if ("DDSTemp".ToLower() == sl.ToLower())
                {
                    bDoIt = false;
                }
            }
            if (bDoIt && m_bContinue)
            {
                if (m_bRec == false)
                {
                    string sLimiter;
                    if (m_bIsAFile == true)
                    {
                        sLimiter = GoOneFolderUpToRoot(sFileOrFolderToStartFrom);
                    }
                    else
                    {
                        sLimiter = sFileOrFolderToStartFrom;
                    }
                    sDefaultLevel = sLimiter;
                    int iLevel_NextFolder2 = GetLevelPathLevel(sNextFolder);
                    int iLevel_Limiter = GetLevelPathLevel(sLimiter);
                    // Example with start folder \\?\D:\Root\C1\a: at the root, level 0 is below
                    // the limiter's 2, so the walk steps into \\?\D:\Root\C1. From there it steps
                    // into \\?\D:\Root\C1\a without visiting the root's other folders first.
                    if (iLevel_Limiter > iLevel_NextFolder2)
                    {
                        string sPath = sNextFolder + "\\" + GetLevelPathLevelString(sLimiter, iLevel_NextFolder2 + 1);
                        DDSM3WriteLine(" 1 Recursing into = " + sPath);
                        RR = GetFileListR(sPath, ref AL, ref dicFoldCap, sExt, iNestingLevel + 1, iMaxItemsToGet, sFileOrFolderToStartFrom, dtEndTime);
                        bNeedToSkipFolders = true;
                        sFolderToSkipPast = sLimiter;
                        if (RR.sLastFolderRecorded != null && RR.sLastFolderRecorded == sDefaultLevel)
                        {
                            bAlreadyRecorded = true;
                        }
                    }
                    else if (sNextFolder == sLimiter)
                    {
                        if (!m_bIsAFile)
                        {
                            // From here on every folder visited is collected, until the cap ends
                            // the walk.
                            m_bRec = true;
                        }
                        DDSM3WriteLine(" First RecordFilesInThisFolder");
                        RecordFilesInThisFolder(m_bIsAFile, sLimiter, sFileOrFolderToStartFrom, sExt, ref AL, iMaxItemsToGet);
                        dicFoldCap[sLimiter] = sLimiter;
                        RR.sLastFolderRecorded = sLimiter;
                        RR.bRecordOnTheWayOut = true;
                        bAlreadyRecorded = true;
                    }
                }
                if (m_bRec == true && m_bContinue)
                {
                    // What if this level has already been limited by the previous level, don't process this one (but do its children folders) if this folder has already been processed
                    if (!bAlreadyRecorded)
                    {
                        if (!dicFoldCap.ContainsKey(sDefaultLevel))    // if this folder has already been done, but it can be called again
                        {
                            DDSM3WriteLine(" Second RecordFilesInThisFolder");
                            RecordFilesInThisFolder(false, sDefaultLevel, sFileOrFolderToStartFrom, sExt, ref AL, iMaxItemsToGet);
                            dicFoldCap[sDefaultLevel] = sDefaultLevel;
                            RR.sLastFolderRecorded = sDefaultLevel;
                            RR.bRecordOnTheWayOut = true;
                            bAlreadyRecorded = true;
                        }
                    }
                    if (m_bRec == true && m_bContinue)
                    {
                        // Get folders recursively
                        string[] subdirectory = m_W32FAF.GetDirectories(sNextFolder);
                        DDSM3WriteLine(" Into For Loop, sFolderToSkipPast = " + sFolderToSkipPast +
                                            " , bNeedToSkipFolders = " + bNeedToSkipFolders.ToString());
                        foreach (string entry in subdirectory)
                        {
                            bool bDoRecursionIntoFolder = false;
                            DDSM3WriteLine(" For loop Folder = " + entry);
                            if (bNeedToSkipFolders == true)
                            {
                                if (bNeedToSkipFolders)
                                {
                                    int iLevel_entry = GetLevelPathLevel(entry);
                                    int iLevel_FolderToSkip = GetLevelPathLevel(sFolderToSkipPast);
                                    if (iLevel_FolderToSkip > iLevel_entry)
                                    {
                                        // For an entry shallower than the skip target, the target
                                        // is cut to the entry's depth. For example,
                                        // \\?\D:\Root\C1\a cut to level 1 matches the entry
                                        // \\?\D:\Root\C1, and the entries after it are then
                                        // walked.
                                        string sRedFolder = ReducePathToLevel(sFolderToSkipPast, iLevel_entry);
                                        if (entry == sRedFolder)
                                        {
                                            bNeedToSkipFolders = false;
                                        }
                                    }
                                    else if (entry == sFolderToSkipPast)
                                    {
                                        bNeedToSkipFolders = false;
                                    }
                                }
                            }
                            else
                            {
                                bDoRecursionIntoFolder = true;
                            }
                            if (bDoRecursionIntoFolder)
                            {
                                DDSM3WriteLine(" 2 Recursing into = " + entry);
                                RR = GetFileListR(entry, ref AL, ref dicFoldCap, sExt, iNestingLevel + 1, iMaxItemsToGet, sFileOrFolderToStartFrom, dtEndTime);
                            }
                            // Checked after each subfolder, so the walk unwinds as soon as the cap
                            // is reached.
                            if (m_bContinue == false || m_bRec == false)
                            {
                                break;
                            }
                        }

                    }
                }
            }
            DDSM3WriteLine(" m_bContinue = " + m_bContinue.ToString() + " , m_bRec = " + m_bRec.ToString());
            DDSM3WriteLine("Leave GetFileListR sNextFolder = " + sNextFolder);
            return RR;
        }

        /// <summary>
        /// Calls DiscardRTFiles(ulong.MaxValue) on each client in turn. It stops with ERROR_SUCCESS
        /// once free space reaches the target, or stops on a cancellation. Otherwise it returns the
        /// last client's code, or ERROR_DISK_FULL when there are no clients.
        /// </summary>
        uint DiscardRTFiles(string[] szClients, UInt64 ulTargetFreeSpace)
        {
            uint uiError = Win32.ERROR_DISK_FULL;

            foreach (string szClientPathname in szClients)
            {
                BackupDataClient client = null;
                GetBackupDataClient(Path.GetFileName(szClientPathname), out client);
                if (client != null)
                {
                    uiError = client.DiscardRTFiles(ulong.MaxValue);
                    if (HasEnoughFreeDriveSpace(ulTargetFreeSpace))
                    {
                        uiError = Win32.ERROR_SUCCESS;
                        break;
                    }
                    if (uiError == Win32.ERROR_CANCELLED)
                    {
                        break;
                    }
                }
            }

            return (uiError);
        }



	}

}

/*
 * Backs up files and folder trees by sending text commands to a helper process over IPC, and
 * reports progress through events. A request either sends a single file or walks a directory tree
 * depth-first. A tree walk hands files to the helper in fixed-size batches and falls back to
 * one-at-a-time sends when a batch call fails. Each path is first mapped from a mapped drive to
 * the owning machine's native path, and that mapping is cached after the first call. Running
 * counts of files and bytes carry across calls until Reset clears them, and a stop signaller lets
 * the loops end early.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using IPCClientLib;
using DDSErrorLib;
using DDSClientServices;
using AlneMex;
using Microsoft.Win32;
using System.IO;

namespace AlmeVo
{
	public class BackupManager
	{
		/// <summary>
		/// Every event here is raised without a null check, so a handler must be attached to each
		/// one before a backup runs. The Before events return bool, and false skips that file or
		/// folder.
		/// </summary>
		public event BMReadyEventHandler m_eventReadyToBackup;
		public event BMProgressEventHandler m_eventProgress;
		public event BMBeforeFileBackupEventHandler m_eventBeforeBackup;
		public event BMBeforeFolderBackupEventHandler m_eventBeforeFolderBackup;
	    public event BMBeforeFolderScanEventHandler m_eventBeforeFolderScan;
		
        /// <summary>
        /// Channel to the helper process. Each command is a newline-separated string whose first
        /// line names the job, and the first element of the reply holds either the result or an
        /// error string.
        /// </summary>
        private IPCClientEndPoint m_HelperIPC = new IPCClientEndPoint();
		private DDSClientPeerRemotingServices m_peerServices = new DDSClientPeerRemotingServices();
		/// <summary>
		/// Native root of the share behind the drive being backed up, cached by
		/// GetTrueLocalPathname. Null means it has not been worked out yet, and empty means no
		/// mapping applies.
		/// </summary>
		private string m_szTrueLocalPath;
		/// <summary>
		/// Machine that owns the share. It starts as this machine and is replaced by the share's
		/// host once a mapped drive is resolved.
		/// </summary>
		private string m_szMachine;
		private string m_szOurMachineName;
		/// <summary>
		/// Set once the peer services are initialised for m_szMachine, so their Init runs at most
		/// once per instance.
		/// </summary>
		private bool m_bPeerInited = false;
		/// <summary>
		/// Running file count shown in progress events. It grows across sets and is cleared only by
		/// Reset.
		/// </summary>
		private int m_iFileCount = 0;
		private long m_lBytesBackedUp = 0;
		private AlneMex.Signaller m_stopSignaller = null;
		
		/// <summary>
		/// Pause after each successful file send, read and written under a lock on this instance.
		/// </summary>
		private int m_iSleepMs = 20;
		/// <summary>
		/// These are defaults used when the registry holds no override. The batch size also sets
		/// the length of the reused batch array in ScanDirectory.
		/// </summary>
		private bool _BatchMode = true;
		private int _MaxFilesPerBatchBackupRequest = 100;
        private DDSErrorLib.LBLogger _log = new LBLogger("BackupManager");

		public readonly int _ipcRequestTimeout = 120000;	// 2mins
		public readonly int _ipcRequestTimeout_CloseNamedBackupSet = 300000;	// 5mins

        public int SleepMs
        {
            get 
            {
                lock (this)
                {
                    return m_iSleepMs; 
                }
            }
            set 
            {
                lock (this)
                {
                    m_iSleepMs = value; 
                }
            }
        }
		
		public long BytesBackedUp
		{
			get { return m_lBytesBackedUp; }
		}

		public AlneMex.Signaller StopSignaller
		{
			set { m_stopSignaller = value; }
		}

		/// <summary>
		/// True once a stop signaller is attached and has been signalled. Without a signaller the
		/// run can't be cancelled this way.
		/// </summary>
		private bool Cancelled
		{
			get
			{
				if (m_stopSignaller == null)
					return false;
				
				return m_stopSignaller.IsSignalled();
			}
		}

		/// <summary>
		/// Registry settings load first and the return value is ignored, so a failed read leaves
		/// the defaults, or whatever was read before the failure.
		/// </summary>
		public BackupManager(string szMachineName)
		{
            InitFromRegistry();
			m_szOurMachineName = szMachineName;
			m_szMachine = szMachineName;
		}
		
		private bool InitFromRegistry()
		{
			bool bResult = false;
			RegistryKey key = null;
			
			try
			{                
                // Opened read-only. If the key is absent, OpenSubKey returns null and the first
                // GetValue throws; the catch logs that and the defaults stay in place.
                string szKeyToUse = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
                bool writeable = false;
                key = Registry.LocalMachine.OpenSubKey(szKeyToUse, writeable);

				object szValue = key.GetValue("BatchModeBackup");
				if (szValue != null)
				{
					_BatchMode = Convert.ToBoolean(szValue);
				}

				szValue = key.GetValue("MaxFilesPerBatchBackupRequest");
				if (szValue != null)
				{
					_MaxFilesPerBatchBackupRequest = Convert.ToInt32(szValue);
					// For example, a registry value of 250 becomes 100.
					if (_MaxFilesPerBatchBackupRequest > 100)	// throttle to 100 for helper buffer size of 100 filenames
					{
						_MaxFilesPerBatchBackupRequest = 100;
					}
				}
				
				bResult = true;
			}
            catch (Exception ex)
            {
                _log.LogException(ex);
            }
            finally
            {
				if (key != null)
					key.Close();
				key = null;
			}
			
			return bResult;
		}

        /// <summary>
        /// Asks the helper which primary server is active. A non-empty first reply element counts
        /// as online and is passed back; a null or empty reply means offline.
        /// </summary>
        public bool IsBackupServerOnline(out string szActiveBackupServer)
        {
            szActiveBackupServer = null;
            string szCommand = "INFO_JOB\nActivePrimaryServer";
            bool bResult = false;

            // Send request over to mHelper and return the result
            string[] szResult = m_HelperIPC.IPCSend(szCommand, _ipcRequestTimeout);
            if (szResult != null && szResult.Length > 0 && szResult[0].Length > 0)
            {
                szActiveBackupServer = szResult[0];
                bResult = true;
            }
            else
            {
                bResult = false;
            }

            return bResult;
        }

		public bool DoBackupRequest(uint uiSetID, string szPath, string szRemoteAlias, ref string szErrorMsg)
		{
			bool bResult = false;

			try
			{
				FileInfo fileInfo = new FileInfo(szPath);
				FileAttributes attributes = fileInfo.Attributes;
				if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					// Directory bytes are added inside the file-list methods, so only a
					// single-file result adds its length here.
					bResult = BackupDirectory(uiSetID, szPath, ref szErrorMsg);
					if (!bResult)
					{
						szErrorMsg = "Failed to backup directory " + szPath;
					}
				}
				else
				{
					bResult = BackupFileX(uiSetID, szPath, szRemoteAlias, fileInfo.Length, ref szErrorMsg);
					if (bResult)
					{
						m_lBytesBackedUp += fileInfo.Length;
					}
				}
			}
			catch (Exception ex)
			{
				szErrorMsg = "Failed to backup file " + szPath + "\r\n" + ex.ToString();
				bResult = false;
			}

			// A cancelled run reports success whatever happened above, so the caller sees
			// cancellation as a normal end rather than a failure.
			if (Cancelled)
			{
				bResult = true;
			}

			return bResult;
		}

		public bool BackupDirectory(uint uiSetID, string szPath, ref string szErrorMsg)
		{
			bool bResult = false;

			// The ready event always gets a count of zero, because no counting pass
			// (bJustCounting) runs before the real scan.
			m_eventProgress(this, new BackupManagerProgressEventArgs(false, "Scanning folders.  Please wait...", 0));

			int iItemCount = 0;
			m_eventReadyToBackup(this, new BackupManagerReadyEventArgs(iItemCount));

			iItemCount = 0;
			bResult = ScanDirectory(uiSetID, szPath, false, ref iItemCount, ref szErrorMsg);

			return bResult;
		}

		/// <summary>
		/// Walks the tree depth-first: subfolders first, then this folder's own files. With
		/// bJustCounting set it only adds to iItemCount; otherwise it sends files. A handler that
		/// returns false from the folder-scan event prunes that whole subtree.
		/// </summary>
		private bool ScanDirectory(uint uiSetID, string szPath, bool bJustCounting, ref int iItemCount, ref string szErrorMsg)
		{
			bool bResult = true;

			try
			{
				string[] szDirectories = Directory.GetDirectories(szPath);
				foreach (string szDirectory in szDirectories)
				{
					FileAttributes attributes = File.GetAttributes(szDirectory);
					// Reparse points such as junctions are skipped, so linked folders are not
					// followed. For an absolute szPath, Path.Combine returns szDirectory
					// unchanged, because GetDirectories already yields full paths.
					if ((attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint &&
						m_eventBeforeFolderScan(this, new BackupManagerProgressEventArgs(false, "", iItemCount, Path.Combine(szPath, szDirectory) + "\\")))
					{
						// A failed or cancelled subtree stops the whole walk, and every level
						// unwinds with false.
						if (!ScanDirectory(uiSetID, szDirectory, bJustCounting, ref iItemCount, ref szErrorMsg))
						{
							return false;
						}

						if (Cancelled)
						{
							return false;
						}
					}
				}

				// The folder-backup event always gets the path with a trailing backslash; for
				// example, C:\Data becomes C:\Data\.
				string szFolder = szPath;
				if (szPath[szPath.Length - 1] != '\\')
				{
					szFolder += "\\";
				}

				if (m_eventBeforeFolderBackup(this, new BackupManagerProgressEventArgs(false, "", iItemCount, szFolder)))
				{
					// Files go out in slices of _MaxFilesPerBatchBackupRequest, reusing one array.
					// With a limit of 100 and 250 files, the slices are 100, 100 and 50. The last
					// slice is marked with a null at index 50, so stale names left from the
					// previous slice are ignored.
					string[] szFiles = Directory.GetFiles(szPath, "*.*");
					int iOffset = 0;
					int iRemaining = szFiles.Length;
					string[] szBatch = new string[_MaxFilesPerBatchBackupRequest];

					while (iRemaining > 0)
					{
						int iCount = Math.Min(_MaxFilesPerBatchBackupRequest, iRemaining);
						Array.Copy(szFiles, iOffset, szBatch, 0, iCount);
						if (iCount < _MaxFilesPerBatchBackupRequest)
						{
							szBatch[iCount] = null;		// marks the end of the batch
						}

						bResult = BackupFileList(uiSetID, bJustCounting, ref iItemCount, ref szErrorMsg, szBatch);
						if (!bResult)
						{
							break;
						}

						// iOffset can only pass the end of the array once iRemaining reaches zero,
						// so the loop ends before the offset is used again.
						iOffset += _MaxFilesPerBatchBackupRequest;
						iRemaining -= iCount;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure while listing this folder becomes a warning event, and bResult keeps
				// its value, so an unreadable folder does not stop its parent's walk.
				FileAttributes attributes = File.GetAttributes(szPath);
				string szAttributes = attributes.ToString();
				m_eventProgress(this, new BackupManagerProgressEventArgs(true, 
											"Warning: Failed to scan directory during scheduled backup. Exception: " + ex.Message + "    Attributes: " + szAttributes, 
											iItemCount, szPath));
			}

			return bResult;
		}

		/// <summary>
		/// Sends one slice. In batch mode it gathers the files that the before-backup handler
		/// accepts, adds up their sizes, and sends them in one request; if that request fails, the
		/// whole slice is resent one file at a time. Outside batch mode, or with an empty array, it
		/// goes straight to single sends.
		/// </summary>
		private bool BackupFileList(uint uiSetID, bool bJustCounting, ref int iItemCount, ref string szErrorMsg, string[] szFiles)
		{
			bool bResult = true;

			if (_BatchMode && szFiles.Length > 0)
			{
				List<string> batchFiles = new List<string>();
				long lBatchBytes = 0;

				foreach (string szFile in szFiles)
				{
					if (Cancelled)
					{
						bResult = false;
						break;
					}

					// A null entry marks the end of a short slice.
					if (szFile == null)
					{
						break;
					}

					// Counting only increments iItemCount, and nothing is sent.
					if (bJustCounting)
					{
						iItemCount++;
					}
					else
					{
						FileInfo fileInfo = new FileInfo(szFile);
						if (m_eventBeforeBackup(this, new BackupManagerProgressEventArgs(false, "", iItemCount, fileInfo.FullName)))
						{
							batchFiles.Add(fileInfo.FullName);
							lBatchBytes += fileInfo.Length;
						}
					}
				}

				if (!bJustCounting && batchFiles.Count > 0)
				{
					if (!BackupFilesBatch(uiSetID, batchFiles.ToArray(), ref szErrorMsg))
					{
						m_eventProgress(this, new BackupManagerProgressEventArgs(true, 
											"Warning: Batch backup call failed.  Attempting to verify files individually.", 
											iItemCount));
						// The fallback gets the original slice, so the before-backup handler is
						// asked about each file a second time.
						bResult = BackupFilesIndividually(uiSetID, bJustCounting, ref iItemCount, ref szErrorMsg, szFiles);
					}
					else
					{
						// Bytes are credited only for a batch call that succeeded. Per-file counts
						// are added inside BackupFilesBatch.
						m_lBytesBackedUp += lBatchBytes;
					}
				}
			}
			else
			{
				bResult = BackupFilesIndividually(uiSetID, bJustCounting, ref iItemCount, ref szErrorMsg, szFiles);
			}

			return bResult;
		}

		/// <summary>
		/// Sends each file with its own BACKUP_JOB request and an empty remote alias. A file that
		/// throws, for example because it has vanished or is locked, raises a warning and the loop
		/// moves on. Only cancellation makes the result false.
		/// </summary>
		private bool BackupFilesIndividually(uint uiSetID, bool bJustCounting, ref int iItemCount, ref string szErrorMsg, string[] szFiles)
		{
			bool bResult = true;

			foreach (string szFile in szFiles)
			{
				if (Cancelled)
				{
					bResult = false;
					break;
				}

				if (szFile == null)
				{
					break;
				}

				if (bJustCounting)
				{
					iItemCount++;
				}
				else
				{
					try
					{
						FileInfo fileInfo = new FileInfo(szFile);
						if (m_eventBeforeBackup(this, new BackupManagerProgressEventArgs(false, "", iItemCount, fileInfo.FullName)) &&
							BackupFileX(uiSetID, fileInfo.FullName, "", fileInfo.Length, ref szErrorMsg))
						{
							m_lBytesBackedUp += fileInfo.Length;
						}
					}
					catch
					{
						m_eventProgress(this, new BackupManagerProgressEventArgs(true, 
											"Warning: Failed to send file to Network Backup - " + szFile + " - Sharing violation or the file no longer exists.", 
											iItemCount));
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Maps a drive-letter path to the native path on the machine that owns the share. The
		/// result is worked out once, from the first path seen, and then used for every later path.
		/// For example, with a share of \\srv\data mapped to Z: and a native root of D:\Data, the
		/// path Z:\a.txt becomes D:\Data\a.txt. A non-share drive leaves the path unchanged. Paths
		/// without a drive letter are rejected, unless rooted at '/' as under Mono.
		/// </summary>
		private bool GetTrueLocalPathname(string szPathname, ref string szTrueLocalPathname)
		{
			// Requires a path of at least three characters in drive-letter form, like C:\x, or
			// rooted at '/'.
			if (szPathname.Length < 3 || (szPathname[1] != ':' && szPathname[0] != '/'))
			{
				return false;
			}

			if (m_szTrueLocalPath == null)
			{
				DDSInteropServices.CDDSLocalInteropServicesClass localServices = new DDSInteropServices.CDDSLocalInteropServicesClass();
				string szShareName;
				// A zero return means the drive is a share and szShareName is a UNC name. For
				// example, \\srv\data\sub gives the machine srv and the share data.
				if (localServices.GetShareNameFromDriveLetter(szPathname.Substring(0, 2), out szShareName) == 0)
				{
					int iIndex = szShareName.IndexOf("\\", 2);
					if (iIndex == -1)
					{
						// A UNC name with no separator after the host can't be split, so the path
						// is rejected and nothing is cached.
						return false;
					}

					m_szMachine = szShareName.Substring(2, iIndex - 2);
					string szShare = szShareName.Substring(iIndex + 1);
					iIndex = szShare.IndexOf("\\");
					if (iIndex != -1)
					{
						szShare = szShare.Substring(0, iIndex);
					}

					DBackupCommsEngine.DDSBrowserCommsEngine commsEngine = new DBackupCommsEngine.DDSBrowserCommsEngine();
					// Seeded as empty so the ref call has a string to fill. If the reply is two
					// characters or fewer the path is rejected, but the field stays set, so later
					// calls don't repeat the lookup.
					m_szTrueLocalPath = "";
					commsEngine.GetDDSClientNativeDriveLetter(m_szMachine, szShare, ref m_szTrueLocalPath);
					if (m_szTrueLocalPath.Length <= 2)
					{
						return false;
					}

					// The trailing backslash is dropped because the remainder appended after the
					// drive letter starts with one.
					if (m_szTrueLocalPath[m_szTrueLocalPath.Length - 1] == '\\')
					{
						m_szTrueLocalPath = m_szTrueLocalPath.Substring(0, m_szTrueLocalPath.Length - 1);
					}
				}
				else
				{
					m_szTrueLocalPath = "";
				}

				// Peer services are initialised against the resolved machine, or against this
				// machine when the drive is local. Any error text is discarded.
				if (!m_bPeerInited)
				{
					string szPeerError = "";
					m_peerServices.Init(m_szMachine, ref szPeerError);
					m_bPeerInited = true;
				}
			}

			if (m_szTrueLocalPath == "")
			{
				szTrueLocalPathname = szPathname;
			}
			else
			{
				// Replaces the two-character drive prefix with the native root.
				szTrueLocalPathname = string.Concat(m_szTrueLocalPath, szPathname.Substring(2));
			}

			return true;
		}

		/// <summary>
		/// Opens a scheduled backup set and returns its numeric id. The helper's first reply
		/// element is either that id or an error string. A reply that is not an error but won't
		/// parse throws inside the try, so the method logs it and returns false.
		/// </summary>
		public bool CreateNamedBackupSet(string szSetName, out uint uiSetID, ref string szErrorMsg)
		{
            uiSetID = 0;
			bool bResult = false;
			
			try
			{
                // The start notice goes out before the set is created, whatever the outcome.
                ShowUIMessage("InfoFlash:Starting scheduled backup.");

                string szCommand = "CREATESCHEDULEDBACKUPSET_JOB\n" + szSetName;
                string szUint32 = "";
				
				// Send request over to mHelper and get the result
				string[] szResult = m_HelperIPC.IPCSend(szCommand, _ipcRequestTimeout);
				if (szResult != null && szResult.Length > 0)
				{
					szUint32 = szResult[0];
				}
				
				if (!DDSErrors.IsError(szUint32))
				{
					uiSetID = uint.Parse(szUint32);
					bResult = true;
				}
				else
				{
					szErrorMsg = szUint32;
					bResult = false;
				}
			}
            catch (Exception ex)
            {
                _log.LogException(ex);
                bResult = false;
            }
			
			return bResult;
		}


        /// <summary>
        /// Sends a UI message to the helper. The returned flag is IsError of the reply, so it is
        /// true when the helper answered with an error string; the callers here ignore it.
        /// </summary>
        private bool ShowUIMessage(string szMessage)
        {
            bool bResult = false;
            string szCommand = "UIMSG_JOB\n" + szMessage;

            try
            {
                // Send request over to mHelper and get the result
                string[] szResult = m_HelperIPC.IPCSend(szCommand, _ipcRequestTimeout);
                if (szResult != null && szResult.Length > 0)
                {
                    bResult = DDSErrors.IsError(szResult[0]);
                }
                else
                {
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex);
            }

            return bResult;
        }


		/// <summary>
		/// Closes a named backup set 
		/// </summary>
		/// <param name="uiSetID">Id of the set to close</param>
		/// <param name="iFileCount">The count of files backed up in the set</param>
		/// <param name="iWarningCount">The count of warnings generated during the backup</param>
		/// <param name="bComplete">Whether the backup that generated the set had completed</param>
		/// <returns>True if successful</returns>
		public bool CloseNamedBackupSet(uint uiSetID, int iFileCount, int iWarningCount, bool bComplete, ref string szErrorMsg)
		{
			bool bResult = false;
			
			try
			{
				// The state is COMPLETE or INCOMPLETE, with ,WARNINGS appended when any warnings
				// occurred, for example INCOMPLETE,WARNINGS.
				string szCompletionState = (bComplete == true) ? "COMPLETE" : "INCOMPLETE";
				if (iWarningCount > 0)
					szCompletionState += ",WARNINGS";

				// A fixed False line sits between the set id and the state. This request uses the
				// longer five-minute timeout.
				string szCommand = string.Concat("CLOSENAMEDBACKUPSET_JOB\n", uiSetID, "\nFalse", '\n', szCompletionState);
				string szResult = "";

				// Send request over to mHelper and get the result
				string[] rgszResult = m_HelperIPC.IPCSend(szCommand, _ipcRequestTimeout_CloseNamedBackupSet);
				if (rgszResult != null && rgszResult.Length > 0)
				{
					szResult = rgszResult[0];
				}
				
				if (!DDSErrors.IsError(szResult))
				{
					bResult = true;
				}
				else
				{
					szErrorMsg = szResult;
					bResult = false;
				}
			}
            catch (Exception ex)
            {
                _log.LogException(ex);
                bResult = false;
            }

			// The finish notice is sent even when closing the set failed.
			string szMsg = (bComplete == true) ? "complete" : "incomplete";
			ShowUIMessage( "InfoFlash:Scheduled backup finished " + szMsg + " with " 
                            + iFileCount.ToString() + " files backed up and " 
                            + iWarningCount.ToString() + " warnings." );
			
			return bResult;
		}

		/// <summary>
		/// Sends one file, mapped to its native path, and retries while the server reports busy.
		/// Each busy reply waits 20 seconds, and after 15 retries (about five minutes of waiting)
		/// it gives up with a warning. Any other error gives a warning and stops. Success raises
		/// the shared file count and pauses for SleepMs. A cancelled run or a path that can't be
		/// mapped returns false.
		/// </summary>
		public bool BackupFileX(uint uiSetID, string szPathname, string szRemoteAlias, long fileSizeBytes, ref string szErrorMsg)
		{
            bool result = false;

			string szTrueLocalPathname = "";
			if (!GetTrueLocalPathname(szPathname, ref szTrueLocalPathname))
                return result;

			int iRetryCount = 0;
			while (!Cancelled)
			{
				string szResult = "";
                string szCommand = string.Concat("BACKUP_JOB\n", szTrueLocalPathname, "\n", uiSetID, 
											"\n", szRemoteAlias);
				
				// Send request over to mHelper and get the result
				string[] rgszResult = m_HelperIPC.IPCSend(szCommand, IPCTimeouts.CalculateTimeoutFromFileSize(fileSizeBytes));
				
				if (rgszResult != null && rgszResult.Length > 0)
				{
					szResult = rgszResult[0];
				}
				
				if (!DDSErrors.IsError(szResult))
				{
					result = true;
					m_eventProgress(this, 
										new BackupManagerProgressEventArgs(false, 
																			szPathname, 
																			++m_iFileCount));
					System.Threading.Thread.Sleep(SleepMs);

					break;
				}
                else
                {
                    szErrorMsg = szResult;
                    if (szResult.IndexOf("server is busy") != -1)
                    {
                        // If we've tried 15 times then log the warning and break
                        if (iRetryCount == 15)
                        {
                            m_eventProgress(this,
                                                new BackupManagerProgressEventArgs(true,
                                                                                    "Server too busy.  Moving to next file.",
                                                                                    m_iFileCount));
                            break;
                        }
                        else
                        {
                            m_eventProgress(this,
                                                new BackupManagerProgressEventArgs(false,
                                                                                    "Retrying... " + szPathname,
                                                                                    m_iFileCount));
                            iRetryCount++;

                            System.Threading.Thread.Sleep(20000);	// sleep 20 seconds, server thread might be busy
                        }
                    }
                    else
                    {
                        m_eventProgress(this,
                                            new BackupManagerProgressEventArgs(true,
                                                                                "Warning: Failed to send file to Network Backup - " + szPathname + " - " + szResult,
                                                                                m_iFileCount));

                        break;
                    }
                }
            }
 
			return result;
		}


		///<summary>
		/// Sends the files to the server in a single batch request. Files the server reports 
		/// as not already backed up are then sent again one at a time.
		///</summary>
		public bool BackupFilesBatch(uint uiSetID, string[] szPathnames, ref string szErrorMsg)
		{
            bool result = false;

			var trueLocalPathnames = new System.Collections.Generic.List<string>(szPathnames.Length);

			foreach (var pathname in szPathnames)
			{
				string szTrueLocalPathname = "";

				if (!GetTrueLocalPathname(pathname, ref szTrueLocalPathname))
                {
                    return result;
                }

				trueLocalPathnames.Add(szTrueLocalPathname);
			}

			result = true;
			string[] filesReturnedNotExisting;
		    var szRetAux = BackupRemoteFilesBatch(trueLocalPathnames, uiSetID, out filesReturnedNotExisting);
			if (!DDSErrors.IsError(szRetAux))
			{
				if (filesReturnedNotExisting != null)
				{
					// For example, with 100 files sent and 3 returned, 97 are added as verified
					// before the 3 are resent.
					int alreadyBackedUpCount = trueLocalPathnames.Count - filesReturnedNotExisting.Length;
					m_iFileCount += alreadyBackedUpCount;		// add already backed up
					m_eventProgress(this, 
										new BackupManagerProgressEventArgs(false, 
										"Verified", 
										m_iFileCount));
					
					foreach (var szLine in filesReturnedNotExisting)
					{
						// Each returned line is split on '|', and its first field is the native
						// path to resend.
						var pArray = szLine.Split('|');

                        int iRetryCount = 0;
                        while (Cancelled == false)
                        {
                            string szResult = "";
                            // Same command layout as BackupFileX, with an empty remote alias.
                            string szCommand = string.Concat("BACKUP_JOB\n", pArray[0], "\n", uiSetID,
                                                        "\n");

                            // The native path is matched back to the caller's original path,
                            // ignoring case, so the file size for the timeout is read through the
                            // path that exists locally. An unmatched path is opened as it is.
                            int iLocalIndex = trueLocalPathnames.FindIndex(p => string.Equals(p, pArray[0], StringComparison.OrdinalIgnoreCase));
                            FileInfo fileInfo = new FileInfo(iLocalIndex >= 0 ? szPathnames[iLocalIndex] : pArray[0]);
                            string[] rgszResult = m_HelperIPC.IPCSend(szCommand, IPCTimeouts.CalculateTimeoutFromFileSize(fileInfo.Length));
                            if (rgszResult != null && rgszResult.Length > 0)
                            {
                                szResult = rgszResult[0];
                            }

                            if (!DDSErrors.IsError(szResult))
                            {
                                m_eventProgress(this, 
                                                    new BackupManagerProgressEventArgs(false, 
                                                                                        pArray[0], 
                                                                                        ++m_iFileCount));

                                System.Threading.Thread.Sleep(SleepMs);
                                break;
                            }
                            else
                            {
                                szErrorMsg = szResult;
                                if (szResult.IndexOf("server is busy") != -1)
                                {
                                    // If we've tried 15 times then log the warning and break
                                    if (iRetryCount == 15)
                                    {
                                        m_eventProgress(this,
                                                            new BackupManagerProgressEventArgs(true, "Server too busy.  Moving to next file.", m_iFileCount));
                                        break;
                                    }
                                    else
                                    {
                                        m_eventProgress(this,
                                                            new BackupManagerProgressEventArgs(false, "Retrying... " + pArray[0], m_iFileCount));
                                        iRetryCount++;

                                        System.Threading.Thread.Sleep(20000);           // sleep 20 seconds, server thread might be busy
                                    }
                                }
                                else
                                {
                                    m_eventProgress(this,
                                                        new BackupManagerProgressEventArgs(true, "Warning: Failed to send file to Network Backup - " + pArray[0] + " - " + szResult, m_iFileCount));
                                    break;
                                }
                            }
                        }
                    }
				}
				else	// filesReturnedNotExisting is NULL, i.e. those files must already have been backed up 
				{
					m_iFileCount += trueLocalPathnames.Count;		// add already backed up
					m_eventProgress(this, 
										new BackupManagerProgressEventArgs(false,
										"Verified", m_iFileCount));
				}
			}
			else
			{
                result = false;
			}

			return result;
		}


		/// <summary>
		/// Joins the native paths with '|' into one BACKUPBATCH_JOB request. A reply that is not an
		/// error, not the success string and not empty is split on tabs into the list of files to
		/// resend, and success is returned. Any other reply is passed back unchanged with the out
		/// array left null.
		/// </summary>
		private string BackupRemoteFilesBatch(System.Collections.Generic.List<string> trueLocalPathnames, uint uiSetID, out string[] filesReturnedNotExisting)
		{
			filesReturnedNotExisting = null;

			var szPathsToSend = string.Join("|", trueLocalPathnames.ToArray());

			string szCommand = string.Concat("BACKUPBATCH_JOB\n", szPathsToSend, 
														"\n", uiSetID);
			string szResult = string.Empty;

			// Send request over to mHelper and get the result
			string[] rgszResult = m_HelperIPC.IPCSend(szCommand, _ipcRequestTimeout);
			if (rgszResult != null && rgszResult.Length > 0)
			{
				szResult = rgszResult[0];
			}

			var result = DDSErrors.GetErrorString(DDSErrors.DDSERROR.GENERAL_ERROR);
		    if (!DDSErrors.IsError(szResult) && 
                !DDSErrors.IsErrorString(szResult, DDSErrors.DDSERROR.SUCCESS) &&
                szResult.Length > 0)
			{
				filesReturnedNotExisting = szResult.Split('\t');
				result = DDSErrors.GetErrorString(DDSErrors.DDSERROR.SUCCESS);
			}
            else
            {
                result = szResult;
            }

			return result;
        }


        /// <summary>
        /// Forwards a cancel signal to the helper channel and always returns true.
        /// </summary>
        public bool CancelOperation()
        {
            bool result = false;
            lock (this)
            {
                if (m_HelperIPC != null)
                {
                    m_HelperIPC.SignalCancel();
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Clears the running counts between sets. SleepMs, the cached path mapping and the peer
        /// state are kept.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                m_iFileCount = 0;
                m_lBytesBackedUp = 0;
            }
        }
    }
}

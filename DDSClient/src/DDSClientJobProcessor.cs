using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Text;
using System.Threading;

using AlneMex;
using DBackupCommsEngine;
using DDSClientServices;
using DDSErrorLib;
using DDSInteropServices;
using IPCLibSupport.IPCMessageTypes;
using IPCServerLib;
using Monitors;
using WelbeTix;

namespace DDSClient
{
	/// <summary>
	/// The client service's worker: it hosts the IPC service (IPCServerLib) that the scheduler,
	/// the logger, the remoting server, the mini server and the admin console send their *_JOB
	/// requests to, works those requests off its queues against the backup servers, backs up the
	/// files that change in the policy's real-time watched folders, and asks for a restart of the
	/// service's parts when a server reports a policy change.
	/// </summary>
	public class DDSClientJobProcessor
	{
		/// <summary>Where the IPC service is hosted unless the .exe.config's IPC client endpoint names another address.</summary>
		public const string IPCServiceAddress = "http://localhost:18731/IPCServerService";

		private const int _queueWaitMs = 500;

		public event RestartRequiredEventHandler m_eventRestartRequired;

		private DDSClientAliveServers m_aliveServers;
		private DDSClientConfig m_config;
		private string m_szComputerName = "";
		private ServiceHost m_host;
		private Thread m_onDemandThread;
		private Thread m_logToNetThread;
		private volatile bool m_bStopping;
		private FileSystemMonitor m_fsMonitor;
		private LBLogger m_log = new LBLogger("DDSClientJobProcessor");

		public DDSClientJobProcessor(DDSClientAliveServers aliveServers, DDSClientConfig config)
		{
			m_aliveServers = aliveServers;
			m_config = config;
			m_aliveServers.m_eventRemotePolicyChange += OnRemotePolicyChange;
		}

		public void Start(string computerName)
		{
			m_szComputerName = computerName;
			m_bStopping = false;

			IPCServerService.InitQueues();
			m_host = new ServiceHost(typeof(IPCServerService), GetIPCServiceAddress());
			m_host.AddServiceEndpoint(typeof(IIPCServerService), new BasicHttpBinding(), "");
			m_host.Open();

			m_onDemandThread = new Thread(() => WorkQueue(IPCMessageType.OnDemandIPC));
			m_onDemandThread.IsBackground = true;
			m_onDemandThread.Start();
			m_logToNetThread = new Thread(() => WorkQueue(IPCMessageType.LogToNetIPC));
			m_logToNetThread.IsBackground = true;
			m_logToNetThread.Start();

			StartFileSystemMonitor();
		}

		/// <summary>
		/// The address of the IPC client endpoint (IPCClientLib's contract) in the .exe.config, so
		/// the service is hosted where this program's own clients look for it.
		/// </summary>
		private static Uri GetIPCServiceAddress()
		{
			ClientSection clients = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
			if (clients != null)
			{
				foreach (ChannelEndpointElement endpoint in clients.Endpoints)
				{
					if (endpoint.Contract == "IPCServiceReference.IIPCServerService" && endpoint.Address != null)
					{
						return endpoint.Address;
					}
				}
			}
			return new Uri(IPCServiceAddress);
		}

		public void Stop()
		{
			m_bStopping = true;
			if (m_fsMonitor != null)
			{
				m_fsMonitor.Stop();
				m_fsMonitor = null;
			}
			foreach (Thread t in new Thread[] { m_onDemandThread, m_logToNetThread })
			{
				if (t != null)
				{
					t.Join();
				}
			}
			m_onDemandThread = m_logToNetThread = null;
			if (m_host != null)
			{
				try
				{
					m_host.Close();
				}
				catch (Exception e)
				{
					m_log.LogException(e);
					m_host.Abort();
				}
				m_host = null;
			}
		}

		private void OnRemotePolicyChange(object sender, EventArgs e)
		{
			if (m_eventRestartRequired != null)
			{
				m_eventRestartRequired(this, e);
			}
		}

		/// <summary>Takes the jobs off one queue; each is answered on a pool thread of its own.</summary>
		private void WorkQueue(IPCMessageType queue)
		{
			while (!m_bStopping)
			{
				bool bTimedOut;
				OnDemandJobItem job = IPCServerService.GetNextJob(queue, _queueWaitMs, out bTimedOut);
				if (job != null)
				{
					ThreadPool.QueueUserWorkItem(state =>
					{
						string szReply;
						try
						{
							szReply = ProcessJob(job.Request);
						}
						catch (Exception e)
						{
							m_log.LogException(e);
							szReply = "Error - " + e.Message;
						}
						job.SetComplete(szReply);
					});
				}
			}
		}

		/// <summary>Does one request ("&lt;TYPE&gt;_JOB\n" then its fields) and returns its answer.</summary>
		public string ProcessJob(string szRequest)
		{
			string[] fields = szRequest.Split('\n');
			switch (fields[0])
			{
				case "INFO_JOB":
					return HandleInfoJob(fields);
				case "UIMSG_JOB":
					string szMessage = szRequest.Substring(fields[0].Length).Trim('\n');
					m_log.Log(LBLogger.Level.ALWAYS, szMessage);
					// Handed on to the tray monitor, which reads its InfoPopup/InfoFlash messages from this channel.
					ClientMonitorComms monitorComms = new ClientMonitorComms();
					if (monitorComms.OpenIPC(true))
						monitorComms.SetData(szMessage);
					monitorComms.CloseIPC();
					return DDSErrors.GetErrorString(DDSErrors.DDSERROR.SUCCESS);
				case "LOGTONET_JOB":
					return WithServer("", (engine, netStream) =>
						DDSErrors.GetErrorString(engine.RequestLogToNet(netStream, m_szComputerName, szRequest.Substring(fields[0].Length + 1))));
				case "ENUM_JOB":
					return HandleEnumJob(fields);
				case "DELETE_JOB":
					return HandleDeleteJob(fields);
				case "DELETEFOLDER_JOB":
					return WithServer("", (engine, netStream) =>
						DDSErrors.GetErrorString(engine.RequestFolderDelete(netStream, fields[1])));
				case "GETFILESD_JOB":
					return HandleGetFileSDJob(fields);
				case "RESTORE_JOB":
				case "NP_RESTORE_JOB":
				case "PREVIEW_JOB":
					return HandleRestoreJob(fields);
				case "BACKUP_JOB":
					return (fields.Length > 2) ? BackupFile(fields[1], ParseSetID(fields[2]), (fields.Length > 3) ? fields[3].Trim() : "") : BadRequest();
				case "BACKUPBATCH_JOB":
					return HandleBackupBatchJob(fields);
				case "CREATESCHEDULEDBACKUPSET_JOB":
				case "CREATEONDEMANDBACKUPSET_JOB":
					return HandleCreateBackupSetJob(fields);
				case "CLOSENAMEDBACKUPSET_JOB":
					return HandleCloseBackupSetJob(fields);
				default:
					return BadRequest();
			}
		}

		private static string BadRequest()
		{
			return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_BADREQUESTDATA);
		}

		private static uint ParseSetID(string szSetID)
		{
			uint uiSetID;
			return uint.TryParse(szSetID.Trim(), out uiSetID) ? uiSetID : 0;
		}

		private string HandleInfoJob(string[] fields)
		{
			string szServer = null;
			if (fields.Length > 1 && fields[1] == "ActivePrimaryServer")
			{
				szServer = m_aliveServers.ActivePrimaryServer;
			}
			else if (fields.Length > 1 && fields[1] == "PrimaryServer")
			{
				szServer = m_aliveServers.PrimaryServer;
			}
			else
			{
				return BadRequest();
			}
			return string.IsNullOrEmpty(szServer) ? DDSErrors.GetErrorString(DDSErrors.DDSERROR.ERROR_COMMS_FAILURE) : szServer;
		}

		/// <summary>
		/// Borrows a logged-in connection to the server szIP (the primary server when empty), runs
		/// work over it and hands it back.
		/// </summary>
		private string WithServer(string szIP, Func<DDSBrowserCommsEngine, NetStream, string> work)
		{
			NetStream netStream = null;
			bool bGot = string.IsNullOrEmpty(szIP)
				? m_aliveServers.GetPrimaryDDSServerSocket(ref szIP, ref netStream)
				: m_aliveServers.GetDDSServerSocket(szIP, ref netStream);
			if (!bGot || netStream == null)
			{
				return DDSErrors.GetErrorString(DDSErrors.DDSERROR.ERROR_COMMS_FAILURE);
			}
			try
			{
				DDSBrowserCommsEngine engine = new DDSBrowserCommsEngine();
				DDSErrors.DDSERROR login = engine.RequestServerLogin(netStream, GetProductKey(), null);
				if (login != DDSErrors.DDSERROR.DDS_OK)
				{
					return DDSErrors.GetErrorString(login);
				}
				return work(engine, netStream);
			}
			finally
			{
				m_aliveServers.ReleaseSocket(netStream);
			}
		}

		private static string GetProductKey()
		{
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client\", false))
			{
				object value = (key == null) ? null : key.GetValue("ProductKey");
				return (value == null) ? "" : value.ToString();
			}
		}

		private string HandleEnumJob(string[] fields)
		{
			if (fields.Length < 3)
			{
				return BadRequest();
			}
			return WithServer("", (engine, netStream) =>
			{
				StringBuilder sb = new StringBuilder();
				DDSErrors.DDSERROR result = engine.GetDDSFolderData(netStream, FullDDSPath(fields[1]), ref sb);
				if (result != DDSErrors.DDSERROR.DDS_OK)
				{
					return DDSErrors.GetErrorString(result);
				}
				File.WriteAllText(fields[2], sb.ToString());
				return fields[2];
			});
		}

		private string HandleDeleteJob(string[] fields)
		{
			if (fields.Length < 4)
			{
				return BadRequest();
			}
			return WithServer(fields[1], (engine, netStream) =>
				DDSErrors.GetErrorString(engine.RequestFileDelete(netStream, FullDDSPath(fields[2]), fields[3], true)));
		}

		/// <summary>
		/// GETFILESD_JOB: server IP, backup path, backup date. The answer is the version's stored
		/// security descriptor; when it has none, or the server fails, it is the result code in its
		/// DDS_ERROR_LENGTH bytes (an empty answer reads as an IPC error), as ValidateSecurity reads it.
		/// </summary>
		private string HandleGetFileSDJob(string[] fields)
		{
			if (fields.Length < 4)
			{
				return BadRequest();
			}
			return WithServer(fields[1], (engine, netStream) =>
			{
				byte[] sd;
				DDSErrors.DDSERROR result = engine.RequestFileSD(netStream, FullDDSPath(fields[2]), fields[3], out sd);
				return (result == DDSErrors.DDSERROR.DDS_OK && sd.Length > 0) ? Encoding.Default.GetString(sd)
					: Encoding.Default.GetString(BitConverter.GetBytes((int)result));
			});
		}

		/// <summary>
		/// RESTORE_JOB (with permissions), NP_RESTORE_JOB (without) and PREVIEW_JOB (to a file of its
		/// own): server IP, backup path, backup date, creation and last write ticks, size, and
		/// optionally the target. The answer is the restored file's name.
		/// </summary>
		private string HandleRestoreJob(string[] fields)
		{
			if (fields.Length < 7)
			{
				return BadRequest();
			}
			bool bPreview = (fields[0] == "PREVIEW_JOB");
			fields[2] = FullDDSPath(fields[2]);
			string szTarget = (fields.Length > 7 && fields[7].Length > 0) ? fields[7] : LocalPathFromDDSPath(fields[2]);
			if (bPreview)
			{
				// Beside the original under a name of its own: a peer browsing this client's share
				// opens it there (027 puts the answer's name in the folder it shows).
				int iName = szTarget.LastIndexOfAny(new char[] { '\\', '/' }) + 1;
				szTarget = szTarget.Substring(0, iName) + "~Preview " + DateTime.Now.Ticks.ToString("x") + " " + szTarget.Substring(iName);
			}

			return WithServer(fields[1], (engine, netStream) =>
			{
				string szRaw = Path.GetTempFileName();
				DDSErrors.DDSERROR result = engine.RequestFileRestore(netStream, fields[2], fields[3], szRaw);
				if (result != DDSErrors.DDSERROR.DDS_OK)
				{
					File.Delete(szRaw);
					return DDSErrors.GetErrorString(result);
				}
				result = DDSDataProcessor.DecryptAndDecompressData(szRaw, szTarget, null, null,
					new CDDSLocalInteropServicesClass(), fields[0] == "RESTORE_JOB", m_log);
				if (result != DDSErrors.DDSERROR.NO_ERROR)
				{
					return DDSErrors.GetErrorString(result);
				}
				long lTicks;
				string szNative = szTarget.Replace('\\', Path.DirectorySeparatorChar);
				if (long.TryParse(fields[4], out lTicks) && lTicks > 0)
				{
					File.SetCreationTime(szNative, new DateTime(lTicks));
				}
				if (long.TryParse(fields[5], out lTicks) && lTicks > 0)
				{
					File.SetLastWriteTime(szNative, new DateTime(lTicks));
				}
				return szTarget;
			});
		}

		/// <summary>A path in this client's sets, as a peer browsing them names it ("All Files\c:\dir"), under "$ROOT\CLIENT\"; a full path stays.</summary>
		private string FullDDSPath(string szPath)
		{
			return szPath.StartsWith("$ROOT") ? szPath : ("$ROOT\\" + m_szComputerName + "\\" + szPath).TrimEnd('\\');
		}

		/// <summary>
		/// "$ROOT\CLIENT\c:\dir\file", or a peer's "$ROOT\CLIENT\All Files\c:\dir\file", is c:\dir\file;
		/// a path without a drive is rooted at "/".
		/// </summary>
		private static string LocalPathFromDDSPath(string szDDSPath)
		{
			string[] parts = szDDSPath.Split(new char[] { '\\' }, 3);
			string szPath = parts[parts.Length - 1];
			int iColon = szPath.IndexOf(':');
			return (iColon > 0) ? szPath.Substring(iColon - 1) : "/" + szPath.Replace('\\', '/');
		}

		/// <summary>
		/// This client's backup path of a local file: "CLIENT\c:\dir\file" for c:\dir\file, as the
		/// store request names it; the other requests name it under "$ROOT\".
		/// </summary>
		private string DDSPathFromLocalPath(string szPathname)
		{
			return m_szComputerName + "\\" + szPathname.Replace('/', '\\').TrimStart('\\');
		}

		private static string HiLo(long lValue)
		{
			return Convert.ToString(lValue >> 32, 16) + ":" + Convert.ToString(lValue & 0xffffffffL, 16);
		}

		/// <summary>
		/// Backs a file up into the set uiSetID, under szRemoteAlias when one is given (the scheduler's
		/// "Logs\<job>.xml"): asks the server whether it holds the file, diffs the file against the
		/// definition of the version it holds, and stores the diff.
		/// </summary>
		public string BackupFile(string szPathname, uint uiSetID, string szRemoteAlias)
		{
			if (!File.Exists(szPathname))
			{
				return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_FILENOTFOUND);
			}
			string szDDSPath = (szRemoteAlias.Length > 0) ? m_szComputerName + "\\" + szRemoteAlias : DDSPathFromLocalPath(szPathname);
			FileInfo fi = new FileInfo(szPathname);

			return WithServer("", (engine, netStream) =>
			{
				int iVersion;
				byte[] definition;
				DDSErrors.DDSERROR exists = engine.RequestFileExists(netStream, "$ROOT\\" + szDDSPath, HiLo(fi.LastWriteTime.ToFileTime()),
					HiLo(fi.Length), uiSetID, out iVersion, out definition);
				if (exists == DDSErrors.DDSERROR.DDS_OK)
				{
					// The server holds this version already.
					return DDSErrors.GetErrorString(DDSErrors.DDSERROR.SUCCESS);
				}
				if (exists != DDSErrors.DDSERROR.DDSERROR_FILE_CHANGED && exists != DDSErrors.DDSERROR.DDSERROR_NOT_PRESENT)
				{
					return DDSErrors.GetErrorString(exists);
				}

				long lMaxSize = 0;
				long lFinalDataSize = 0;
				string szFileInfo = "";
				object objSD;
				uint uiBufferSize = 0;
				bool bSharingViolation = false;
				bool bCancelled;
				Stream diffStream;
				if (!DDSDataProcessor.PreProcessDataForTransmission(szPathname, null, null, new CDDSLocalInteropServicesClass(),
					ref lMaxSize, null, iVersion, definition, null, ref lFinalDataSize, ref szFileInfo, out objSD,
					ref uiBufferSize, ref bSharingViolation, out bCancelled, out diffStream))
				{
					if (diffStream != null)
					{
						diffStream.Close();
					}
					return DDSErrors.GetErrorString(bSharingViolation ? DDSErrors.DDSERROR.DDSERR_FILEIOERROR : DDSErrors.DDSERROR.GENERAL_ERROR);
				}
				try
				{
					string szDataInfo = "OP=" + szDDSPath + "|" + szFileInfo + "|SI=" + uiSetID.ToString("X") + "|T=lbx|V=" + (iVersion + 1) + "|";
					return DDSErrors.GetErrorString(engine.StoreFile(netStream, szDataInfo, objSD as byte[], diffStream));
				}
				finally
				{
					diffStream.Close();
				}
			});
		}

		/// <summary>Backs up each file of the batch ("|" separated); answers with the files that failed, tab separated.</summary>
		private string HandleBackupBatchJob(string[] fields)
		{
			if (fields.Length < 3)
			{
				return BadRequest();
			}
			uint uiSetID = ParseSetID(fields[2]);
			List<string> failed = new List<string>();
			foreach (string szPathname in fields[1].Split('|'))
			{
				if (szPathname.Length > 0 && DDSErrors.IsError(BackupFile(szPathname, uiSetID, "")))
				{
					failed.Add(szPathname);
				}
			}
			return (failed.Count == 0) ? DDSErrors.GetErrorString(DDSErrors.DDSERROR.SUCCESS) : string.Join("\t", failed.ToArray());
		}

		private string HandleCreateBackupSetJob(string[] fields)
		{
			if (fields.Length < 2)
			{
				return BadRequest();
			}
			uint uiSetType = (fields[0] == "CREATESCHEDULEDBACKUPSET_JOB") ? Globals.BackupSetGlobals.m_uiBackupSetFlags_Scheduled : Globals.BackupSetGlobals.m_uiBackupSetFlags_OnDemand;
			return WithServer("", (engine, netStream) =>
			{
				int iSetID = engine.RequestCreateBackupSet(netStream, m_szComputerName, fields[1], uiSetType);
				return DDSErrors.IsError(iSetID) ? DDSErrors.GetErrorString((DDSErrors.DDSERROR)iSetID) : iSetID.ToString();
			});
		}

		private string HandleCloseBackupSetJob(string[] fields)
		{
			if (fields.Length < 3)
			{
				return BadRequest();
			}
			bool bCancel;
			bool.TryParse(fields[2], out bCancel);
			string szOptions = (fields.Length > 3) ? fields[3] : "COMPLETE";
			return WithServer("", (engine, netStream) =>
				DDSErrors.GetErrorString(engine.RequestCloseBackupSet(netStream, m_szComputerName, ParseSetID(fields[1]), bCancel, szOptions)));
		}

		/// <summary>Watches the policy's real-time folders; a changed file is backed up.</summary>
		private void StartFileSystemMonitor()
		{
			try
			{
				ClientPolicyManager policy = new ClientPolicyManager(false);
				policy.Load();
				m_fsMonitor = FileSystemMonitor.MakeFileSystemMonitor();
				m_fsMonitor.FSChanged += OnFileSystemChanged;
				m_fsMonitor.Start(policy);
			}
			catch (Exception e)
			{
				m_log.LogException(e);
			}
		}

		private void OnFileSystemChanged(object sender, FileSystemEventArgs e, string szTruePathname)
		{
			FileSystemMonitorNT monitor = sender as FileSystemMonitorNT;
			string szCorrectPathname;
			if (monitor != null && !monitor.IsFileTypeAcceptable(szTruePathname, out szCorrectPathname))
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(state =>
			{
				string szResult = BackupFile(szTruePathname, 0, "");
				if (DDSErrors.IsError(szResult))
				{
					m_log.Log(LBLogger.Level.ALWAYS, "Real-time backup of " + szTruePathname + ": " + szResult);
				}
			});
		}
	}
}

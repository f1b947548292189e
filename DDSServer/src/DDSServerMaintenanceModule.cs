using System;
using System.Threading;

using DBackupCommsEngine;
using DDSErrorLib;
using DDSServerDataInterface;
using WelbeTix;

namespace DDSServer
{
	/// <summary>
	/// Owns the server's backup data manager, which every connection is handed, and keeps the
	/// store in order: every ten seconds a timeslice of the resumable integrity check
	/// (DDSMaintenance3); at start and then every hour the full round: space is freed down to the
	/// policy's minimum (data discard), surplus and old backup sets are flagged and removed
	/// (DDSMaintenance1), the second pass (DDSMaintenance2), and events older than the policy's
	/// MaxEventAgeWeeks are purged from the database. With the policy's VolumeReportsEnabled, the
	/// round also mails the backup-set summary (the latest BackupSetReportMaxSetsPerClient
	/// scheduled sets of each client) at start and then every BackupSetReportReportPeriodDays.
	/// </summary>
	public class DDSServerMaintenanceModule
	{
		private const int CheckIntervalMs = 10 * 1000;
		private const int RoundIntervalMs = 60 * 60 * 1000;

		private readonly LBLogger m_log = new LBLogger("DDSServerMaintenanceModule");
		private readonly object _lock = new object();
		private BackupDataManager m_backupDataManager;
		private string m_szComputerName = "";
		private Timer _checkTimer;
		private Timer _roundTimer;

		private string m_szDataPath = "";
		private uint m_uiMaxRTVersions = 2;
		private ulong m_ulMinFreeDiskSpaceMB = 1000;
		private ulong m_ulMinDiscardMB = 200;
		private uint m_uiMaxEventAgeWeeks = 4;
		private string m_szBackupSetLimits = "7\n0\n0\n2";
		private bool m_bVolumeReportsEnabled;
		private int m_iReportMaxSetsPerClient = 1;
		private uint m_uiReportPeriodDays = 7;
		private DateTime m_dtNextVolumeReport = DateTime.MinValue;

		public void Start(string computerName)
		{
			lock (_lock)
			{
				m_szComputerName = computerName;
				DDSServerCommsEngineAsync.m_dtServerStartTime = DateTime.Now;
				LoadPolicySettings();
				m_backupDataManager = new BackupDataManager(m_szDataPath);
				m_backupDataManager.OpenDatabase(m_uiMaxRTVersions, computerName);
				UpdateVolumeStatus();
				_checkTimer = new Timer(new TimerCallback(RunIntegrityCheck), null, CheckIntervalMs, CheckIntervalMs);
			}
			// Started once the lock is free: a round that finds it taken is skipped.
			_roundTimer = new Timer(new TimerCallback(RunRound), null, 0, RoundIntervalMs);
		}

		public void Stop()
		{
			lock (_lock)
			{
				if (_checkTimer != null)
				{
					_checkTimer.Dispose();
					_checkTimer = null;
				}
				if (_roundTimer != null)
				{
					_roundTimer.Dispose();
					_roundTimer = null;
				}
				if (m_backupDataManager != null)
				{
					m_backupDataManager.CloseDatabase();
				}
			}
		}

		public BackupDataManager GetBackupDataManager()
		{
			return m_backupDataManager;
		}

		/// <summary>Reads the server policy's data path and maintenance limits.</summary>
		public void LoadPolicySettings()
		{
			ServerPolicyManager pm = new ServerPolicyManager(true);
			pm.Load();
			m_szDataPath = pm.GetStringValue("DataPath");
			m_uiMaxRTVersions = pm.GetUInt32Value("MaxRTVersions");
			m_ulMinFreeDiskSpaceMB = pm.GetUInt32Value("MinFreeDiskSpaceMB");
			m_ulMinDiscardMB = pm.GetUInt32Value("MinDiscardMB");
			m_uiMaxEventAgeWeeks = pm.GetUInt32Value("MaxEventAgeWeeks");
			m_szBackupSetLimits = pm.GetStringValue("MaxNumberOfScheduledBackupSetsPerClient") + "\n"
				+ pm.GetStringValue("MaxNumberOfOnDemandBackupSetsPerClient") + "\n"
				+ pm.GetStringValue("MaxAgeWeeksScheduledBackupSets") + "\n"
				+ pm.GetStringValue("MaxAgeWeeksOnDemandBackupSets");
			m_bVolumeReportsEnabled = pm.GetBoolValue("VolumeReportsEnabled");
			m_iReportMaxSetsPerClient = pm.GetInt32Value("BackupSetReportMaxSetsPerClient");
			m_uiReportPeriodDays = pm.GetUInt32Value("BackupSetReportReportPeriodDays");
		}

		private void RunRound(object state)
		{
			if (!Monitor.TryEnter(_lock))
			{
				return;
			}
			try
			{
				if (m_backupDataManager == null)
				{
					return;
				}
				string szError = "";
				uint uiFreeHigh, uiFreeLow;
				if (m_backupDataManager.GetFreeDiskSpace(m_szDataPath, out uiFreeHigh, out uiFreeLow))
				{
					ulong ulFree = ((ulong)uiFreeHigh << 32) + uiFreeLow;
					if (ulFree < m_ulMinFreeDiskSpaceMB * 1024 * 1024)
					{
						bool bOnlyPrimaryBackupSetsRemain;
						m_backupDataManager.DoDataDiscard((m_ulMinFreeDiskSpaceMB + m_ulMinDiscardMB) * 1024 * 1024, out bOnlyPrimaryBackupSetsRemain);
					}
				}
				UpdateVolumeStatus();
				m_backupDataManager.DoMaintenance("DDSMaintenance1", m_szBackupSetLimits, ref szError);
				m_backupDataManager.DoMaintenance("DDSMaintenance2", "", ref szError);

				new DDSObjectData(m_szComputerName).DoMaintenance(m_uiMaxEventAgeWeeks);

				if (m_bVolumeReportsEnabled && DateTime.Now >= m_dtNextVolumeReport)
				{
					m_dtNextVolumeReport = DateTime.Now.AddDays(m_uiReportPeriodDays);
					new ServerEMailer().SendBackupSetReportEMail(m_backupDataManager.GetBackupSetSummaryXML(m_szComputerName, m_iReportMaxSetsPerClient));
				}
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
			}
			finally
			{
				Monitor.Exit(_lock);
			}
		}

		/// <summary>
		/// The "VolumeStatus" statistic that a connection checks before it opens or closes a
		/// backup set: Full below the policy's minimum free space, else Normal; Unknown when the
		/// free space cannot be read.
		/// </summary>
		private void UpdateVolumeStatus()
		{
			uint uiFreeHigh, uiFreeLow;
			string szStatus = "Unknown";
			if (m_backupDataManager.GetFreeDiskSpace(m_szDataPath, out uiFreeHigh, out uiFreeLow))
			{
				szStatus = ((((ulong)uiFreeHigh << 32) + uiFreeLow) < m_ulMinFreeDiskSpaceMB * 1024 * 1024) ? "Full" : "Normal";
			}
			DDSServerCommsEngineAsync.m_Stats.SetStat("VolumeStatus", szStatus);
		}

		private void RunIntegrityCheck(object state)
		{
			if (!Monitor.TryEnter(_lock))
			{
				return;
			}
			try
			{
				if (m_backupDataManager == null)
				{
					return;
				}
				string szError = "";
				m_backupDataManager.DoMaintenance("DDSMaintenance3", "", ref szError);
				if (szError.Length > 0)
				{
					new ServerEvents().AddEvent(ServerEvents.Level.Warning, szError);
				}
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
			}
			finally
			{
				Monitor.Exit(_lock);
			}
		}
	}
}

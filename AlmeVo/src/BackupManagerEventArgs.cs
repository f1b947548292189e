/*
 * Carries the data for the backup manager's events. Progress arguments hold an error flag, a
 * message, a running file count and a path, which stays null with the three-argument constructor.
 * Ready arguments hold a total item count.
 */
using System;

namespace AlmeVo
{
	public class BackupManagerProgressEventArgs : System.EventArgs
	{
		public bool m_bIsError;
		public string m_szMsg;
		public int m_iFileCount;
		public string m_szPathname;

		public BackupManagerProgressEventArgs(bool bError, string szMsg, int iFileCount)
		{
			m_bIsError = bError;
			m_szMsg = szMsg;
			m_iFileCount = iFileCount;
		}
		public BackupManagerProgressEventArgs(bool bError, string szMsg, int iFileCount, string szPathname)
		{
			m_bIsError = bError;
			m_szMsg = szMsg;
			m_iFileCount = iFileCount;
			m_szPathname = szPathname;
		}
	}

	public class BackupManagerReadyEventArgs : System.EventArgs
	{
		public int m_iTotalFileCount;
		
		public BackupManagerReadyEventArgs(int iCount)
		{
			m_iTotalFileCount = iCount;
		}
	}
}

/*
 * Holds backup-set metadata on top of the directory entry it extends: a flag word, creation,
 * modification and backup times, and a server address and name. Each time setter passes its string
 * to SetTimeFromFTString. That call writes into the matching DateTime field by reference and
 * supplies the setter's bool result.
 */
using DDS_Constants;
using DDSVSSApps;
using DTFileHandlingApps;
using System;

namespace SysaRia
{
    public class BackupSetFileFolderEntry : DirectoryFileFolderEntry
    {
        public uint m_uiFlags;

        public DateTime m_dtCreated;
        public DateTime m_dtLastModified;
        public DateTime m_dtBackupTime;

        public string m_szBackupTime;

        public BackupSetFileFolderEntry
            (
                uint            uiFlags,
                BaseTreeNode    node,
                BaseTreeNode    siblingNode
            )
            : base(node, siblingNode)
        {
            m_uiFlags = uiFlags;
        }

		public bool SetBackupTime(string szBackupTimeAsFTString)
		{
            // The raw string is stored before parsing, so m_szBackupTime is set even when the
            // conversion returns false.
            m_szBackupTime = szBackupTimeAsFTString;
			return SetTimeFromFTString(szBackupTimeAsFTString, ref m_dtBackupTime);
		}

		public bool SetCreationTime(string szTime)
		{
			return SetTimeFromFTString(szTime, ref m_dtCreated);
		}

		public bool SetModifiedTime(string szTime)
		{
			return SetTimeFromFTString(szTime, ref m_dtLastModified);
		}

        /// <summary>
        /// Null until a caller assigns it, since nothing in this class sets it.
        /// </summary>
        protected string _serverIP = null;
        public string ServerIP
        {
            get
            {
                return _serverIP;
            }
            set
            {
                _serverIP = value;
            }
        }

        protected string _serverFriendlyName = null;
        public string ServerFriendlyName
        {
            get
            {
                return _serverFriendlyName;
            }
            set
            {
                _serverFriendlyName = value;
            }
        }
    }
}

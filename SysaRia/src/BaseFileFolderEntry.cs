using System;

namespace SysaRia
{ 
    /// <summary>
    /// This is the base file folder entry which represents all of the data for file
    /// entries - directory entries just have a leaf name and owning tree node which is not
    /// represented here.
    /// </summary>
    public class BaseFileFolderEntry : BaseFolderEntry
    {
        #region Constructors

        public BaseFileFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE feType, BaseTreeNode ownerNode)
            : base( feType, ownerNode )
        {}
        #endregion
        
        #region Methods

        public string GetDisplayFriendlyOriginalSize()
        {
            return GetDisplayFriendlyFileSize(m_lOriginalSize);
        }

        /// <summary>
        /// 0 gives "0 KB" and 1 to 1023 bytes give "1 KB", so a non-empty file never shows as zero.
        /// Negative sizes also fall into the "1 KB" branch.
        /// </summary>
        public static string GetDisplayFriendlyFileSize(long lSize)
        {
            // guess at sizes of K, M and G... Better to live in single Kilobytes than fractional kilobytes...

            long K = 1024;
            long M = K * 1024;
            long G = M * 1024;
            string szSize = "";
            if (lSize == 0)
            {
                szSize = "0 KB";
            }
            else if (lSize < K)
            {
                szSize = "1 KB";
            }
            else if (lSize < M)
            {
                double d = Convert.ToDouble(lSize);
                d /= Convert.ToDouble(K);
                // Math.Round rounds halves to even. For example, 2560 bytes is 2.5 and shows as "2
                // KB", while 1536 bytes is 1.5 and shows as "2 KB".
                szSize = Math.Round(d).ToString() + " KB";
            }
            else if (lSize < G)
            {
                double d = Convert.ToDouble(lSize);
                d /= Convert.ToDouble(M);
                // There is one decimal place with grouping in the current culture. For example,
                // 1572864 bytes gives "1.5 MB".
                szSize = d.ToString("#,#0.0;(#,#0.0);Zero") + " MB";
            }
            else
            {
                double d = Convert.ToDouble(lSize);
                d /= Convert.ToDouble(G);
                szSize = d.ToString("#,#0.0;(#,#0.0);Zero") + " GB";
            }
            return szSize;
        }

        public bool SetOriginalSize( string szSize )
        {
            return SetSizeFromString(szSize, ref m_lOriginalSize);
        }

        public bool SetCompressedSize(string szSize)
        {
            return SetSizeFromString(szSize, ref m_lCompressedSize);
        }

        public bool SetBackupTime(string szBackupTimeAsFTString)
        {
            // The raw string is kept even when parsing fails.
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
        /// Util function to set a .Net time from teh LBServer date format, which is actually ticks.
        /// </summary>
        /// <param name="szTime"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private bool SetTimeFromTicksString(string szTime, ref DateTime dt)
        {
            int iColonPos = szTime.IndexOf(":");
            if (iColonPos != -1)
            {
                string szHighWord = szTime.Substring(0, iColonPos);
                string szLowWord = szTime.Substring(iColonPos + 1);

                Int64 hi = Convert.ToInt64(szHighWord, 16);
                Int64 lo = Convert.ToInt64(szLowWord, 16);
                Int64 i64 = (hi << 32) + lo;
                dt = new DateTime(i64);
                return true;
            }
            return false;
        }

        private bool SetSizeFromString(string sz, ref long l)
        {
            int colonpos = sz.IndexOf(":");
            if (colonpos != -1)
            {
                Int64 hiword = Convert.ToInt64(sz.Substring(0, colonpos), 16);
                Int64 loword = Convert.ToInt64(sz.Substring(colonpos + 1), 16);
                // The input is "hi:lo" hex. For example, "1:10" gives 4294967312 bytes.
                l = (hiword << 32) + loword;
                return true;
            }
            return false;
        }
        #endregion

        #region Properties

        public string ServerIP
        {
            get { return _serverIP; }
            set { _serverIP = value; }
        }

        public string ServerFriendlyName
        {
            get { return _serverFriendlyName; }
            set { _serverFriendlyName = value; }
        }

        #endregion

        #region Public and Protected Data Members
        
        // Size of the file
        public long m_lOriginalSize;
        // compressed size of the file on the DDS
        public long m_lCompressedSize;

        // time the file was created
        public DateTime m_dtCreated;
        // time the file was last modified
        public DateTime m_dtLastModified;
        // the backup time as a DateTime
        public DateTime m_dtBackupTime;
        // the backup time in the original DDS format
        public string m_szBackupTime;
        // IP or computer name of the host backup server
        public string m_szHostDDSName;

        // only set for file entries, whether the port was a useful recovery test
        public bool m_bRTFile;
        // the master (existing) type of the entry, as listed under ET
        public string m_szMasterExtension;

        // IP adress of the host DDS
        public string _serverIP;
        // the friendly name of the server - may be null...
        public string _serverFriendlyName;
        #endregion
   }
}

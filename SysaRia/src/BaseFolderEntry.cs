using System;

namespace SysaRia
{
    /// <summary>
    /// The base folder entry class is used by folder entries that list contents of
    /// folders (i.e., they list the contents of a directory.)  It is a base class
    /// for directory entries and file entries.
    /// </summary>
    public class BaseFolderEntry
    {
        public enum FOLDER_ENTRY_TYPE
        {
            FE_FILE,
            FE_DIR
        }

        public BaseFolderEntry(FOLDER_ENTRY_TYPE feType, BaseTreeNode ownerNode)
        {
            m_feType = feType;
            m_ownerNode = ownerNode;
        }

        public FOLDER_ENTRY_TYPE EntryType
        {
            get
            {
                return m_feType;
            }
            set
            {
                m_feType = value;
            }
        }

        public BaseTreeNode OwnerNode
        {
            get { return m_ownerNode; }
            set { m_ownerNode = value; }
        }

        /// <summary>
        /// Util function to set a .Net time or date from the LBServer date or time format, which
        /// is actually a file time.
        /// Returns true if the string format was as expected, false otherwise.
        /// </summary>
        /// <param name="szTime"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static bool SetTimeFromFTString(string szTime, ref DateTime dt)
        {
            // The input is "hi:lo" with two hex halves of a file time. For example, "1:0" gives
            // 4294967296 units of 100 ns, which FromFileTime converts to local time.
            int iColonPos = szTime.IndexOf(":");
            if (iColonPos != -1)
            {
                string szHighWord = szTime.Substring(0, iColonPos);
                string szLowWord = szTime.Substring(iColonPos + 1);

                Int64 hi = Convert.ToInt64(szHighWord, 16);
                Int64 lo = Convert.ToInt64(szLowWord, 16);
                Int64 i64 = (hi << 32) + lo;
                // Non-hex text throws FormatException. A missing colon returns false and leaves dt
                // unchanged.
                dt = DateTime.FromFileTime(i64);
                return true;
            }
            return false;
        }

        private FOLDER_ENTRY_TYPE m_feType;
        // leaf name
        public string m_szName;
        // the owning tree node (of what type eh...)
        BaseTreeNode m_ownerNode = null;
    }
}

using System;
using System.Collections;

namespace SysaRia
{
    /// <summary>
    /// This class is the primary file folder entry which is the main entry in a time series for
    /// file entries.  It is able to report any copies of files which preceed the primary one...
    /// </summary>
    public class PrimaryFileFolderEntry : BaseFileFolderEntry
    {
        #region Contructors

        /// <summary>
        /// A primary entry is always a file entry.
        /// </summary>
        public PrimaryFileFolderEntry(BaseTreeNode ownerNode)
            : base( BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, ownerNode )
        {}

        public PrimaryFileFolderEntry() : this(null) {}

        #endregion

        #region Methods

        /// <summary>
        /// This method adds a new time entry to the list.  If the added entry was modified later than
        /// the current details, the details are swapped so that this entry always holds the latest ones.
        /// </summary>
        /// <param name="earlierFileVersionEntry"></param>
        public void AddEarlierFileVersionEntry(BaseFileFolderEntry earlierFileVersionEntry)
        {
            // If the added entry was modified later then swap it into the current merged representation.
            if (m_dtLastModified < earlierFileVersionEntry.m_dtLastModified)
            {
                // After the swap this entry holds the latest-modified details, and the passed
                // entry holds the displaced ones. The passed object is changed in place.
                long oldOriginalSize = m_lOriginalSize;
                long oldCompressedSize = m_lCompressedSize;
                DateTime oldBackupTime = m_dtBackupTime;
                DateTime oldCreate = m_dtCreated;
                DateTime oldMod = m_dtLastModified;
                string oldBT = m_szBackupTime;
                string oldH = m_szHostDDSName;
                bool oldRTF = m_bRTFile;
                string oldSIP = _serverIP;
                string oldSFN = _serverFriendlyName;
                // swap the data over...        
                m_lOriginalSize = earlierFileVersionEntry.m_lOriginalSize;
                m_lCompressedSize = earlierFileVersionEntry.m_lCompressedSize;
                m_dtBackupTime = earlierFileVersionEntry.m_dtBackupTime;
                m_dtCreated = earlierFileVersionEntry.m_dtCreated;
                m_dtLastModified = earlierFileVersionEntry.m_dtLastModified;
                m_szBackupTime = earlierFileVersionEntry.m_szBackupTime;
                m_szHostDDSName = earlierFileVersionEntry.m_szHostDDSName;
                m_bRTFile = earlierFileVersionEntry.m_bRTFile;
                _serverIP = earlierFileVersionEntry._serverIP;
                _serverFriendlyName = earlierFileVersionEntry._serverFriendlyName;
                // And swap back the cached ones...
                earlierFileVersionEntry.m_lOriginalSize = oldOriginalSize;
                earlierFileVersionEntry.m_lCompressedSize = oldCompressedSize;
                earlierFileVersionEntry.m_dtBackupTime = oldBackupTime;
                earlierFileVersionEntry.m_dtCreated = oldCreate;
                earlierFileVersionEntry.m_dtLastModified = oldMod;
                earlierFileVersionEntry.m_szBackupTime = oldBT;
                earlierFileVersionEntry.m_szHostDDSName = oldH;
                earlierFileVersionEntry.m_bRTFile = oldRTF;
                earlierFileVersionEntry._serverIP = oldSIP;
                earlierFileVersionEntry._serverFriendlyName = oldSFN;
            }
            // The list stays null until the first add, so readers must check for null. It holds
            // every version except the one currently in this entry.
            if (m_alEarlierVersionFileDescriptors == null)
            {
                m_alEarlierVersionFileDescriptors = new ArrayList();
            }
            m_alEarlierVersionFileDescriptors.Add(earlierFileVersionEntry);
        }

        /// <summary>
        /// This method returns a value which matches the exact time requested...  You might not be able to 
        /// get an exact match so this method is not gauranteed to give you what you want.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public FileFolderEntry FindFileVersionMatchingBackupDate(DateTime dt)
        {
            if (m_alEarlierVersionFileDescriptors == null)
            {
                return null;
            }
            foreach (FileFolderEntry eachFileVersionEntry in m_alEarlierVersionFileDescriptors)
            {
                // Only an exact DateTime match is returned. There is no nearest-time fallback.
                if (eachFileVersionEntry.m_dtBackupTime == dt)
                {
                    return eachFileVersionEntry;
                }
            }
            return null;
        }

        #endregion

        #region Public and Protected Data Members

        /// <summary>
        /// This variable is used to hold the data about the earlier instances of this primary file folder entry when the
        /// files are in the same directory _and_ of the same name (desirable for file versioning...)
        /// </summary>
        public ArrayList m_alEarlierVersionFileDescriptors;

        #endregion
    }
}

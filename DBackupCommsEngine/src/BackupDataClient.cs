/*
 * Wraps one client's backup data store, opened in the constructor at the root path joined with the
 * client name, and forwards most calls straight to it. Where the store hands back 32-bit high and
 * low halves, the stream methods join them into 64-bit values. Maintenance of type
 * "DDSMaintenance1" does local work first: GetCurrentBackupSets lists the client's backup sets,
 * keyed by a 64-bit time. Scheduled and on-demand sets that are too old or too many are then
 * flagged for deletion before the store's own maintenance runs. Each enumeration runs
 * BeginFindFiles, FindFirstFileA, FindNextFileA until it returns false, then EndFindNextFile.
 * GetClientType reads the client's policy XML from a separate object store.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using DDSErrorLib;
using DDSErrorCodes;
using DDSServerDataInterface;
using System.Xml;
using WelbeTix;



namespace DBackupCommsEngine
{
    public class BackupDataClient
    {
        /// <summary>
        /// Used only by GetClientType, to record exceptions it catches.
        /// </summary>
        readonly LBLogger _log = new LBLogger("BackupDataClient");

        /// <summary>
        /// Every public method forwards to this one store instance, which the constructor creates
        /// and opens and CloseDatabase closes.
        /// </summary>
        private F2FDDSDataStoreV4.CDDSDataStoreClass m_f2fDDSDataStore;

        private string m_szDDSRoot;
        /// <summary>
        /// Used as the database subfolder, as the "$ROOT\" listing path in GetCurrentBackupSets, as
        /// the middle field of each listed set, and as the object name in the policy lookup.
        /// </summary>
        private string m_szClientName;

     
        public BackupDataClient(string szDDSRoot, string szClientName, UInt32 dwMaxRTVersions)
        {
            m_szDDSRoot = szDDSRoot;
            m_szClientName = szClientName;

            m_f2fDDSDataStore = new F2FDDSDataStoreV4.CDDSDataStoreClass();

            // Options are pipe-separated name=value pairs, e.g. dwMaxRTVersions 5 and instance
            // name X give "MaxPreviousVersions=5|InstanceName=X".
            string szDataStoreOptions = "MaxPreviousVersions=" + dwMaxRTVersions;

            szDataStoreOptions += "|InstanceName=" + ServerInstanceInfo.InstanceName;


            // The database path is the root, a backslash, then the client name, e.g. root "D:\DDS"
            // and client "PC1" open "D:\DDS\PC1".
            m_f2fDDSDataStore.OpenDatabase(m_szDDSRoot + @"\" + szClientName, szDataStoreOptions);
        }

       
        /// <summary>
        /// "DDSMaintenance3" is handled locally; every other type, "DDSMaintenance1" included, goes
        /// to the store. For "DDSMaintenance1", the status from the local checks is discarded, so
        /// the store's status is what the caller gets.
        /// </summary>
        public UInt32 DoMaintenance(string szType, string szOptions)
        {
            UInt32 resultStatus = 0;

            
            if (szType == "DDSMaintenance1")
            {
                // Runs before the store's maintenance for the same type, so the sets it flags are
                // already marked pending-delete when that call starts.
                PreMaintanance1Checks(szOptions);
            }

                if (szType == "DDSMaintenance3")
                {
                    resultStatus = DoMaintenance3(szType, szOptions);
                }
                else
                {

                    resultStatus = m_f2fDDSDataStore.DoMaintenance(szType, szOptions);
                }
            return resultStatus;
        }

        private UInt32 DoMaintenance3(string szType, string szOptions)
        {
            UInt32 resultStatus = 0;

            SortedList sl = new SortedList();

            GetCurrentBackupSets(ref sl);

            int d = 0;

            char[] delimiters = { '\n' };
            string[] szZZOptions = szOptions.Split(delimiters);

            StringBuilder sb = new StringBuilder(64000);

            for (int i = 0; i != sl.Count; i++)
            {
                object o = sl.GetByIndex(sl.Count - i - 1);
                object key = sl.GetKey(sl.Count - 1 - i);

                if (o != null && key != null)
                {
                    string s = (string)o;
                    string[] szParams = s.Split(delimiters);

                    if (szParams.Length == 3)
                    {
                        long lDate = Convert.ToInt64(key);
                        DateTime fileOrFolderDate = DateTime.FromFileTime(lDate);

                        d++;

                        sb = new StringBuilder(64000);
                       
                    }
                }
            }

            return resultStatus;
        }

        /// <summary>
        /// PreMaintanance1Checks does garbage collection of old backup sets
        /// in accordance with client settings. 
        /// These overage backupsets are then "flagged for delete".
        /// </summary>
        /// <param name="szOptions">szOptions</param>
        /// <returns>status</returns>
        private UInt32 PreMaintanance1Checks(string szOptions)
        {
            // This value is never reassigned, so the method returns 5 on every path.
            UInt32 resultStatus = 5;

            char[] delimiters = { '\n' };

            string[] szZZOptions = szOptions.Split(delimiters);

            // Options must be exactly four newline-separated integers: scheduled set limit,
            // on-demand set limit, scheduled age, on-demand age. Any other count leaves all sets
            // untouched. Convert.ToInt32 throws on text that is not a number.
            if (szZZOptions.Length == 4)
            {
                int MaxScheduleBackupsets = Convert.ToInt32(szZZOptions[0]);

                int MaxOnDemandBackupsets = Convert.ToInt32(szZZOptions[1]);

                int ScheduleMaxDayAge = Convert.ToInt32(szZZOptions[2]);

                int OnDemandMaxDayAge = Convert.ToInt32(szZZOptions[3]);

                // A zero count limit means no limit, since d can never exceed Int32.MaxValue.
                if (MaxScheduleBackupsets == 0)
                {
                    MaxScheduleBackupsets = Int32.MaxValue; // ie no limit
                }

                if (MaxOnDemandBackupsets == 0)
                {
                    MaxOnDemandBackupsets = Int32.MaxValue; // ie no limit
                }

                // A zero age is replaced by a large fixed value, which puts the cutoff far in the
                // past so age alone flags almost nothing.
                if (ScheduleMaxDayAge == 0)
                {
                    ScheduleMaxDayAge = 52000;
                }

                if (OnDemandMaxDayAge == 0)
                {
                    OnDemandMaxDayAge = 52000;
                }

                // Collect all the current sets

                SortedList sl = new SortedList();

                // The returned status is not checked. If the listing cannot be opened, sl stays
                // empty and nothing is flagged.
                GetCurrentBackupSets(ref sl);

                {

                    // Work out which are on demand, which are scheduled and order them in date
                    // current first.
                    // Work out their age from 'now'.

                    for (int i = 0; i != 2; i++)
                    {
                        // Pass 0 handles scheduled sets and pass 1 on-demand sets; each pass has
                        // its own flag, count limit and age cutoff.
                        UInt32 sFlag = 0;

                        int MaxBackupSets = 0;

                        DateTime dtOldestTime = DateTime.Now;

                        if (i == 0)
                        {
                            sFlag = Globals.BackupSetGlobals.m_uiBackupSetFlags_Scheduled;

                            MaxBackupSets = MaxScheduleBackupsets;

                            // The age counts in units of seven days: ScheduleMaxDayAge 4 puts the
                            // cutoff 28 days before now.
                            dtOldestTime = dtOldestTime.AddDays(7 * Convert.ToInt32(ScheduleMaxDayAge) * -1);
                        }
                        else
                        {
                            sFlag = Globals.BackupSetGlobals.m_uiBackupSetFlags_OnDemand;

                            MaxBackupSets = MaxOnDemandBackupsets;

                            dtOldestTime = dtOldestTime.AddDays(7 * Convert.ToInt32(OnDemandMaxDayAge) * -1);
                        }

                        // d counts only sets that match this pass's flag, so each kind's limit is
                        // counted on its own.
                        int d = 0;

                        for (int j = 0; j != sl.Count; j++)
                        {

                            object o = sl.GetByIndex(sl.Count - j - 1);
                            object key = sl.GetKey(sl.Count - 1 - j);

                            if (o != null && key != null)
                            {

                                string s = (string)o;
                                string[] szParams = s.Split(delimiters);

                                // The third field is the modified-time text from the listing. Its
                                // characters after the first three are parsed as hexadecimal
                                // flags, and UInt32.Parse throws if they are not hex. Values
                                // without three fields or with a field of three characters or
                                // fewer are skipped.
                                if (szParams.Length == 3 && szParams[2].Length > 3)
                                {
                                    UInt32 uiFlags = UInt32.Parse(szParams[2].Substring(3), System.Globalization.NumberStyles.HexNumber);

                                    // Every bit of this pass's flag must be set. A set carrying
                                    // both flags is counted, and can be flagged, in both passes.
                                    if ((uiFlags & sFlag) == sFlag)
                                    {
                                        long lDate = Convert.ToInt64(key);
                                        DateTime fileOrFolderDate = DateTime.FromFileTime(lDate);

                                        // it is a backup set, work out if it should be deleted

                                        d++;

                                        // Example: limit 3 and five scheduled sets, newest first,
                                        // make d reach 4 and 5 on the two oldest, and both are
                                        // flagged. Any set older than the cutoff is flagged even
                                        // when it is within the count. The first field is the
                                        // set's path name.
                                        if (d > MaxBackupSets || fileOrFolderDate < dtOldestTime)
                                        {
                                            FlagDeleteBackupSet(szParams[0], true);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            return resultStatus;
        }
        

        public bool GetFreeDiskSpace(string szDDSDrive, out UInt32 ulSpaceHigh, out UInt32 ulSpaceLow)
        {
            // Free space comes back as two 32-bit halves, which are passed on unjoined, unlike the
            // stream methods below.
            return m_f2fDDSDataStore.GetFreeDiskSpace(szDDSDrive, out ulSpaceHigh,out ulSpaceLow);
         
        }

        
        public void CloseDatabase()
        {
            Console.WriteLine("Closing database for " + m_szClientName);

            m_f2fDDSDataStore.CloseDatabase("");
        }

        public bool WaitForAccess(UInt32 timeoutMs)
        {
            return m_f2fDDSDataStore.WaitForAccess(timeoutMs);
        }

        public bool ReleaseAccess()
        {
            return m_f2fDDSDataStore.ReleaseAccess();
        }

        public UInt32 CreateBackupSet(string szSetName, UInt32 uiFlags, out UInt32 uiNewSetID)
        {
            return m_f2fDDSDataStore.CreateBackupSet(szSetName, uiFlags, out uiNewSetID);
        }

        public UInt32 DeleteBackupSet(string szSetName)
        {
            return m_f2fDDSDataStore.DeleteBackupSet(szSetName);
        }

        /// <summary>
        /// Calls the store's pending-delete setter rather than its DeleteBackupSet.
        /// PreMaintanance1Checks calls this with true for each over-limit or over-age set.
        /// </summary>
        public UInt32 FlagDeleteBackupSet(string szSetName, bool bDelete)
        {
            return m_f2fDDSDataStore.SetBackupSetDeletePending(szSetName, bDelete);
            
        }

        public UInt32 CloseBackupSet(UInt32 uiSetID, bool bCancel, string szStatus)
        {
            return m_f2fDDSDataStore.CloseBackupSet(uiSetID, bCancel, szStatus);
        }

        public UInt32 AddFile(string szOriginalPathname, string szTempLBXPathname, string szTempLBDPathname, string szTextData, string szExtension, UInt32 uiVersionNumber, UInt32 uiMaxVersionNumberFound, UInt32 uiMinVersionNumberFound, ref UInt32 uiBackupHigh, ref UInt32 uiBackupLow, bool bAddToDataset)
        {
            return m_f2fDDSDataStore.AddFile(szOriginalPathname, szTempLBXPathname, szTempLBDPathname, szTextData, szExtension, uiVersionNumber, uiMaxVersionNumberFound, uiMinVersionNumberFound, ref uiBackupHigh, ref uiBackupLow, bAddToDataset);
        }

        public UInt32 GetFileSDData(string szDDSPathname, string szFileBackupTime, string szOptions, out object objSDData)
        {
            return m_f2fDDSDataStore.GetFileSDData(szDDSPathname, szFileBackupTime, szOptions, out objSDData);
        }

        public UInt32 RestoreFile(string szDDSPathname, string szFileBackupTime, string szOptions, string szTempPathname)
        {
            return m_f2fDDSDataStore.RestoreFile(szDDSPathname, szFileBackupTime, szOptions, szTempPathname);
        }

        public UInt32 DeleteFile(string szDDSPathname, string szFileBackupTime, bool bRecycle)
        {
            return m_f2fDDSDataStore.DeleteDDSFile(szDDSPathname, szFileBackupTime, bRecycle);
        }

        public UInt32 DeleteFolder(string szDDSPath)
        {
            return m_f2fDDSDataStore.DeleteDDSFolder(szDDSPath);
        }

        public UInt32 DoesFileExist(string szDDSPathname, string szFileModifiedTime, string szLargeOriginalFileSize, UInt32 uiSetID, bool ignorePreviousRTFiles, out int iVersion, out string szDefPath)
        {

            return
                m_f2fDDSDataStore.DoesFileExist(szDDSPathname, szFileModifiedTime, szLargeOriginalFileSize, uiSetID, ignorePreviousRTFiles, out iVersion, out szDefPath);

        }

        /// <summary>
        /// Appends one record per entry to the caller's builder, which is not cleared first. Each
        /// record is "\nN=path\nT=modified\nS=size", then the extension line if there is one, then
        /// "\nx". Backup time and returned options are read but not written out. A nonzero
        /// BeginFindFiles status is returned with nothing appended.
        /// </summary>
        public UInt32 EnumFolder(string szOptions, ref StringBuilder sb)
        {
            // open search
            UInt32 resultStatus = m_f2fDDSDataStore.BeginFindFiles(szOptions, "");

            if (resultStatus == 0)
            {
                string szPathname;
                string szModifiedTime;
                string szBackupTime;
                string szOptionsReturned;
                string szSize;
                string szOriginalDatafileExtensionUsed;

                // If this returns false the loop body never runs, but EndFindNextFile is still
                // called.
                bool bOK = m_f2fDDSDataStore.FindFirstFileA(out szPathname, out szModifiedTime, out szBackupTime, out szOptionsReturned, out szSize, out szOriginalDatafileExtensionUsed);

                while (bOK)
                {
                    sb.Append("\nN=");
                    sb.Append(szPathname);

                    sb.Append("\nT=");
                    sb.Append(szModifiedTime);

                    sb.Append("\nS=");
                    sb.Append(szSize);

                    // If we have an extension, then include it with an explicit '\n' cr/lf terminater

                    if (szOriginalDatafileExtensionUsed != null && szOriginalDatafileExtensionUsed != "")
                    {
                        sb.Append("\n");
                        sb.Append(szOriginalDatafileExtensionUsed);
                    }

                    sb.Append("\nx");

                    // next file
                    bOK = m_f2fDDSDataStore.FindNextFileA(out szPathname, out szModifiedTime, out szBackupTime, out szOptionsReturned, out szSize, out szOriginalDatafileExtensionUsed);
                }

                // free the string buffer from "BeginFindFiles"
                m_f2fDDSDataStore.EndFindNextFile("");

            }


            return resultStatus;

        }

        /// <summary>
        /// Adds one entry per listed item under "$ROOT\" plus the client name, skipping "All Files"
        /// and any item without an "MT=" field or a colon in it. The value is
        /// "path\nclient\nmodified"; a repeated key replaces the earlier entry. The caller's list
        /// is not cleared, and BeginFindFiles' status is returned.
        /// </summary>
        public UInt32 GetCurrentBackupSets(ref SortedList sl)
        {
            // open
            string szDDSPathname = @"$ROOT\" + m_szClientName;

            UInt32 resultStatus = m_f2fDDSDataStore.BeginFindFiles(szDDSPathname, "");
      
            if (resultStatus == 0)
            {
                string szPathname;
                string szModifiedTime;
                string szBackupTime;
                string szOptionsReturned;
                string szSize;
                string szOriginalDatafileExtensionUsed;

                bool bOK = m_f2fDDSDataStore.FindFirstFileA(out szPathname, out szModifiedTime, out szBackupTime, out szOptionsReturned, out szSize, out szOriginalDatafileExtensionUsed);

                while (bOK)
                {
                    if (szPathname != "All Files")
                    {
                        // The MT value is searched for in the extension output and runs from after
                        // "MT=" up to the next newline, or to the end if there is none.
                        int i = szOriginalDatafileExtensionUsed.IndexOf("MT=");

                        if (i != -1)
                        {
                            szBackupTime = szOriginalDatafileExtensionUsed.Substring(i + 3);

                            i = szBackupTime.IndexOf("\n");

                            if (i != -1)
                            {
                                szBackupTime = szBackupTime.Substring(0, i);
                            }

                            i = szBackupTime.IndexOf(":");

                            if (i != -1)
                            {
                                // Both halves are hexadecimal, e.g. "MT=1:2A" gives high 1 and low
                                // 42, so the key is 4294967296 + 42 = 4294967338. Convert.ToUInt64
                                // throws on text that is not hex.
                                UInt64 high = Convert.ToUInt64(szBackupTime.Substring(0, i), 16);
                                UInt64 low = Convert.ToUInt64(szBackupTime.Substring(i + 1), 16);

                                UInt64 n = (high << 32) + low;


                                // SortedList keeps keys in ascending numeric order, and the
                                // indexer overwrites rather than throwing on a duplicate key.
                                sl[n] = szPathname + "\n" + m_szClientName + "\n" + szModifiedTime;

                            }
                        }


                    }
                    // next file
                    bOK = m_f2fDDSDataStore.FindNextFileA(out szPathname, out szModifiedTime, out szBackupTime, out szOptionsReturned, out szSize, out szOriginalDatafileExtensionUsed);
                }

                // free the string buffer from "BeginFindFiles"
                m_f2fDDSDataStore.EndFindNextFile("");

            }


            return resultStatus;
        }

        public bool CreateNewTempDDSFilename(out string szTempPathname)
        {
            return m_f2fDDSDataStore.GetDDSTempFileName(out szTempPathname);
        }

        /// <summary>
        /// Start offset, stream length and unencrypted length come from the store as high/low
        /// 32-bit pairs and are joined here. On a nonzero status all three stay 0 and the handle
        /// stays IntPtr.Zero.
        /// </summary>
        public UInt32 GetFileStreamData(string szDDSPathname, string szFileBackupTime, string szStreamType, out string szStreamPathname, out UInt64 ulStreamStartOffset, out UInt64 ulStreamLength, out UInt64 ulUnencryptedStreamLength, out IntPtr ipFileHandle)
        {

            ulStreamStartOffset = 0;
            ulStreamLength = 0;
            ulUnencryptedStreamLength = 0;

            UInt32 uiOffsetLow;
            UInt32 uiOffsetHigh;

            UInt32 uiStreamLengthLow;
            UInt32 uiStreamLengthHigh;

            UInt32 uiUnencryptedStreamLengthLow;
            UInt32 uiUnencryptedStreamLengthHigh;

            UInt64 handle = 0;

            ipFileHandle = new IntPtr();


            UInt32 resultStatus = m_f2fDDSDataStore.GetFileStreamData(szDDSPathname, szFileBackupTime, szStreamType, out szStreamPathname, out uiOffsetHigh, out uiOffsetLow, out uiStreamLengthHigh, out uiStreamLengthLow, out uiUnencryptedStreamLengthHigh, out uiUnencryptedStreamLengthLow, out handle);

            if (resultStatus == 0)
            {
                UInt64 high = Convert.ToUInt64(uiOffsetHigh);
                UInt64 low = Convert.ToUInt64(uiOffsetLow);
                // Example: high 1 and low 16 give (1 << 32) + 16 = 4294967312.
                ulStreamStartOffset = (high << 32) + low;

                high = Convert.ToUInt64(uiStreamLengthHigh);
                low = Convert.ToUInt64(uiStreamLengthLow);
                ulStreamLength = (high << 32) + low;

                high = Convert.ToUInt64(uiUnencryptedStreamLengthHigh);
                low = Convert.ToUInt64(uiUnencryptedStreamLengthLow);
                ulUnencryptedStreamLength = (high << 32) + low;

                // The cast goes through Int64 because IntPtr has an explicit conversion from long
                // but none from ulong.
                ipFileHandle = (IntPtr)(Int64)handle;

            }


            return resultStatus;
        }

        public UInt32 GetFileDataStartPosition(string szDiffPathname, string szTextData, out UInt32 uiStreamStartOffset)
        {
            uiStreamStartOffset = 0;
            UInt32 resultStatus = m_f2fDDSDataStore.GetFileDataStartPosition(szDiffPathname, szTextData, out uiStreamStartOffset);

            return resultStatus;
        }

        /// <summary>
        /// Works the same way as GetFileStreamData, but locates the stream by a DEF file path
        /// instead of a backup time.
        /// </summary>
        public UInt32 GetDEFFileStreamData(string szDDSPathname,  string szDEFFilePath, string szStreamType, out string szStreamPathname, out UInt64 ulStreamStartOffset, out UInt64 ulStreamLength, out UInt64 ulUnencryptedStreamLength, out IntPtr ipFileHandle)
        {

            ulStreamStartOffset = 0;
            ulStreamLength = 0;
            ulUnencryptedStreamLength = 0;

            UInt32 uiOffsetLow;
            UInt32 uiOffsetHigh;

            UInt32 uiStreamLengthLow;
            UInt32 uiStreamLengthHigh;

            UInt32 uiUnencryptedStreamLengthLow;
            UInt32 uiUnencryptedStreamLengthHigh;

            UInt64 handle = 0;

            ipFileHandle = new IntPtr();

            UInt32 resultStatus = m_f2fDDSDataStore.GetDEFFileStreamData(szDDSPathname, szDEFFilePath, szStreamType, out szStreamPathname, out uiOffsetHigh, out uiOffsetLow, out uiStreamLengthHigh, out uiStreamLengthLow, out uiUnencryptedStreamLengthHigh, out uiUnencryptedStreamLengthLow, out handle);

            if (resultStatus == 0)
            {
                UInt64 high = Convert.ToUInt64(uiOffsetHigh);
                UInt64 low = Convert.ToUInt64(uiOffsetLow);
                ulStreamStartOffset = (high << 32) + low;

                high = Convert.ToUInt64(uiStreamLengthHigh);
                low = Convert.ToUInt64(uiStreamLengthLow);
                ulStreamLength = (high << 32) + low;

                high = Convert.ToUInt64(uiUnencryptedStreamLengthHigh);
                low = Convert.ToUInt64(uiUnencryptedStreamLengthLow);
                ulUnencryptedStreamLength = (high << 32) + low;

                ipFileHandle = (IntPtr)(Int64)handle;

            }


            return resultStatus;
        }

        public UInt32 DiscardRTFiles(UInt64 ulBytesToDiscard)
        {
            // Example: 1048576 gives "DiscardAmountRequired=1048576". The store is called
            // directly, so DoMaintenance's local branches never apply here.
            string szOptions = "DiscardAmountRequired=" + ulBytesToDiscard.ToString();
            return m_f2fDDSDataStore.DoMaintenance("RTDataDiscard", szOptions);
        }

        /// <summary>
        /// Returns "Unknown" when the lookup fails, the policy node is missing, or any exception is
        /// thrown (which is logged). Returns "RestoreOnlyWorkstation" when the policy has backups
        /// disabled, and the policy's ClientType otherwise. serverName selects which object store
        /// is asked.
        /// </summary>
        public string GetClientType( string serverName )
        {
            string ret = "Unknown";

            string szPolicyXML;
            try
            {
                DDSObjectData DDSObjectData = new DDSObjectData(serverName);

                // The inter-DDS "cast list", get all our clients
                if (DDSObjectData.GetChildObjectData(this.m_szClientName, ObjectTypes.objClient, "policy", out szPolicyXML) == DDSErrors.DDSSUCCESS)
                {
                    // parse xml
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(szPolicyXML);

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
                    nsmgr.AddNamespace("x", "http://www.ixranix.com");
                    // Selects the first oPolicy element under objects/object in the mapped
                    // namespace. Its inner text is itself the policy content that
                    // ClientPolicyManager loads.
                    XmlNode xNode = xDoc.SelectSingleNode("/x:objects/x:object/x:oPolicy", nsmgr);
                    if (xNode != null)
                    {
                        ClientPolicyManager oPolicyManager = new ClientPolicyManager(true);  
                        oPolicyManager.LoadFromString(xNode.InnerText);
                        if (oPolicyManager.BackupEnabled) { ret = oPolicyManager.ClientType; } else { ret = "RestoreOnlyWorkstation"; }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex);
            }
            return ret;
        
        }

    }
}

/*
 * Serves one client connection of a backup data store over a stream, using chained asynchronous
 * reads and writes. ReadCallback feeds HandleRx, which moves through the States values: first a
 * fixed-size message header, then either UTF-16 text ending in "::" or a counted binary body.
 * Finished text requests go to HandleEndOfTextReceive, whose handlers call BackupDataManager or
 * DDSObjectData and answer through a Send method that serialises currentMsgHeader into _rawBuffer.
 * HandleSendCallback then streams any payload in BufferSize chunks, switching msgType to a
 * DataSend variant, and Finish either re-arms the header read or closes the connection. An upload
 * is a DataInfo text naming the target, then StoreData chunks appended to a temp file, then a
 * final chunk that triggers WriteBinaryDataToDDS; because one header, one buffer set and one set
 * of counters serve both directions, each step issues a single read or write and waits for its
 * callback.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Collections.Generic;
using System.Timers;
using System.IO.Compression;

using BackupDataManager = DBackupCommsEngine.BackupDataManager;
using DDSStreamWrapper;

using DDSErrorLib;

using LBUtilities;
using FMUTILSLib;
using ByteLevelFileLibCPPATLLib;

using DDSServerDataInterface;
using CHServices;
using LorneNex;
using WelbeTix;
using DBackupCommsEngine.DDSServerCommsEngineAsyncEvents;

namespace DBackupCommsEngine
{
    /// <summary>
    /// Each instance holds the state of one connection. The m_Stats counters are static, so they
    /// are shared by every instance and their totals add up across all connections.
    /// </summary>
    public class DDSServerCommsEngineAsync : CommsEngine
    {
        // Events
        public event ClientResyncEventHandler m_eventClientResyncEvent;
        /// <summary>
        /// The resync event above is raised by HandleClientResyncAdminRequest, and this one by
        /// SetServerPolicy after the policy file is rewritten without error. Both are invoked
        /// without a null check, so handlers must be attached before such a request arrives.
        /// </summary>
        public event ServerPolicyChangedEventHandler m_eventServerPolicyChangedEvent;
        /// <summary>
        /// Raised from Finish only when it actually closes the stream. It carries the end point
        /// given to the constructor, so the listener can tell which connection ended.
        /// </summary>
        public event DDSServerCommsEngineAsync_ConnectionClosedEventHandler _eventConnectionClosed;

        /// <summary>
        /// Receive phases for HandleRx: header bytes first, then either the text body of a request
        /// or the binary body of a store message. A completed exchange goes back to
        /// State_ReceiveMsgHeader through SetupForNextRx, Finish(false) or the looping branch of
        /// HandleSendCallback.
        /// </summary>
        public enum States
        {
            State_ReceiveMsgHeader,
            State_ReceiveTextData,
            State_ReceiveBinaryData,
        };

        /// <summary>
        /// Static, so every connection adds to the same counters: TotalRxBytes, TotalTxBytes,
        /// backups, restores and backup set commits. The VolumeStatus entry read by
        /// CheckVolumeStatus also comes from here.
        /// </summary>
        public static LBStats m_Stats = new LBStats();

        /// <summary>
        /// Size of each network read and each outgoing chunk. The receive MemoryStream sits on an
        /// array twice this size.
        /// </summary>
        private const long     BufferSize = 65564;

        /// <summary>
        /// Finish sets this to null when it closes the connection. Any later BeginRead or
        /// BeginWrite on this instance then throws NullReferenceException.
        /// </summary>
        private System.IO.Stream _stream;

        /// <summary>
        /// Count of undecoded bytes kept at the start of _rawBuffer while text is arriving. After
        /// each decode it is 0 or 1: UTF-16 characters need byte pairs, so a trailing odd byte is
        /// carried forward to the next read.
        /// </summary>
        long m_lCurrentBufferContentLength;

        /// <summary>
        /// Byte count handed to the last BeginWrite. HandleSendCallback reads it back because
        /// Stream.EndWrite returns nothing. With only one count held, only one write can be
        /// outstanding at a time.
        /// </summary>
        int _bytesInTxOp;

        /// <summary>
        /// Used as the target of every network read and also as the place each Send method
        /// serialises the outgoing header. A reply must therefore only be built when no read into
        /// this array is pending.
        /// </summary>
        byte[] _rawBuffer = new byte[BufferSize];

        /// <summary>
        /// Collects header bytes and binary body bytes. A MemoryStream over a fixed array cannot
        /// grow, so writing past 2 * BufferSize throws NotSupportedException. Between messages the
        /// stream is rewound to position 0, not recreated.
        /// </summary>
        MemoryStream _rxBufferStream;
        byte[] _bufferStreamRxBuffer = new byte[2 * BufferSize];

        /// <summary>
        /// Passed to CryptoStreamWrapper.WriteFromZipStream when a StoreData chunk is flagged "C".
        /// Finish closes it and sets it to null.
        /// </summary>
        GZipStream _zipStream;

        /// <summary>
        /// Native component, used only for ComputeDiffDefinition when an uploaded diff is applied
        /// to a copy of the stored base file.
        /// </summary>
        ByteLevelFileLibCPPATLLib.F2FByteLevelFileControlClass m_ByteLevelFileControlClass = new ByteLevelFileLibCPPATLLib.F2FByteLevelFileControlClass();

        /// <summary>
        /// Current receive phase, read by HandleRx on each completed read and changed only by the
        /// receive and reset paths.
        /// </summary>
        States currentState = States.State_ReceiveMsgHeader;
        /// <summary>
        /// First holds the request header as received, then is overwritten by each Send method with
        /// the response header. HandleSendCallback branches on its msgType, so between writes it
        /// also records which response is in flight and whether its payload has started.
        /// </summary>
        MsgHeader  currentMsgHeader = new MsgHeader();

        /// <summary>
        /// Bytes received for the current message. It includes header and extra data bytes until
        /// ProcessStringDataRx, ProcessStoreSDData or ProcessStoreData subtract them, and then
        /// counts body bytes against lDataSize.
        /// </summary>
        long m_lTotalBytesReceived = 0;
        /// <summary>
        /// Progress through the current outgoing buffer: bytes written so far and bytes to write.
        /// The buffer is either the serialised header in _rawBuffer or a payload chunk in
        /// m_byteInMemoryTxData.
        /// </summary>
        long m_lTotalBytesInBufferTxed = 0;
        long m_lTotalBytesInBufferToTx = 0;

        /// <summary>
        /// Totals for a payload read from a stream, such as restore data or a definition stream:
        /// the expected length, and the bytes read from the stream so far. The read count is
        /// advanced when a chunk is loaded, not when it is written.
        /// </summary>
        long m_lTotalBytesInStreamToTx = 0;
        long m_lTotalBytesInStreamTxed = 0;

        /// <summary>
        /// Outgoing payload. For in-memory replies it holds the whole encoded response. For
        /// streamed replies it is a reusable chunk refilled from the wrapper's stream.
        /// </summary>
        byte[] m_byteInMemoryTxData;

        /// <summary>
        /// Default symmetric algorithm from SymmetricAlgorithm.Create. It is used only to build
        /// decryptors with m_Key and m_IV for reading stored definition streams.
        /// </summary>
        System.Security.Cryptography.SymmetricAlgorithm m_rijn = System.Security.Cryptography.SymmetricAlgorithm.Create();

        /// <summary>
        /// Non-null while an upload has a temp file. CreateTempFile refuses to start a second
        /// upload while it is set. Finish deletes the named file and clears the field.
        /// </summary>
        string tempFilePathname = null;
        /// <summary>
        /// Text body of the last request, decoded from UTF-16 with the "::" terminator still on it.
        /// Each handler strips the terminator. WriteBinaryDataToDDS trims its header off in place
        /// and then appends the BT field.
        /// </summary>
        string m_szTextData = null;

        /// <summary>
        /// Storage back end passed in by the constructor. WriteBinaryDataToDDS returns false
        /// without replying if it is null.
        /// </summary>
        BackupDataManager m_BackupDataManager;
        /// <summary>
        /// Writer for the upload temp file, or reader for restore and definition streams. Finish
        /// closes and clears it after each exchange. For uploads, SetupForNextRx keeps it open
        /// between chunks.
        /// </summary>
        CryptoStreamWrapper m_CryptoStreamWrapper;

        /// <summary>
        /// Collects decoded characters across reads until the last two are "::". It is emptied when
        /// a request is dispatched and again in Finish.
        /// </summary>
        StringBuilder m_sb = new StringBuilder();

        /// <summary>
        /// License state given at construction. When false, every text request handler except login
        /// replies DDSERROR_LICENSEKEY_FAILED, and a StoreRequest is acknowledged with 0.
        /// </summary>
        bool m_bLicenseOK = false;

        /// <summary>
        /// Set by HandleServerLoginRequest: the client flag on a matching product key, and the
        /// admin flag only when a second line hashes to the stored password hash. Nothing resets
        /// either flag, so both stay set for the rest of the connection.
        /// </summary>
        bool _loggedInAdmin = false;
        bool _loggedInClient = false;

        /// <summary>
        /// m_Key/m_IV and m_PasswordKey/m_PasswordIV start as separate copies of the same
        /// constructor arrays. When GenerateNewPasswordCryptoHash overwrites the password pair, the
        /// pair used to decrypt definition streams is left unchanged.
        /// </summary>
        byte[] m_Key;
        byte[] m_IV;

        byte[] m_PasswordKey;
        byte[] m_PasswordIV;

        /// <summary>
        /// Written as the first line of folder listings and passed to every DDSObjectData this
        /// class creates.
        /// </summary>
        string m_szComputerName;

        /// <summary>
        /// Created on the first failed admin login on this connection and reused for later ones.
        /// </summary>
        System.Random m_randomNumbers = null;

        /// <summary>
        /// Static start time from which HandleGetGeneralInfoRequest computes the ServerRunningTime
        /// stat.
        /// </summary>
        public static DateTime      m_dtServerStartTime;

        /// <summary>
        /// Compared case-insensitively with the first line of a login request.
        /// </summary>
        string _productKey = "";

        /// <summary>
        /// Kept only to be reported in the connection closed event raised by Finish.
        /// </summary>
        IPEndPoint  _remoteEndPoint = null;
        
        /// <summary>
        /// Stores the connection and configuration. Key and IV are copied twice, so later changes
        /// to the caller's arrays cannot reach this instance. A null PWKey or PWIV throws
        /// NullReferenceException here. No I/O starts until DoRecieveBackupData is called.
        /// </summary>
        public DDSServerCommsEngineAsync(System.IO.Stream workerStream, BackupDataManager backupDataManager, bool bLicenseOK, byte [] PWKey, byte [] PWIV, string szComputerName, string productKey, IPEndPoint remoteEndPoint)
        {
            m_log = new LBLogger("DDSServerCommsEngineAsync");
    
            Marshal.SizeOf(currentMsgHeader);

            _remoteEndPoint = remoteEndPoint;
            _stream = workerStream;

            // Back Up Code
            m_BackupDataManager = backupDataManager;
            m_bLicenseOK = bLicenseOK;

            m_Key = new byte[PWKey.Length];
            PWKey.CopyTo(m_Key, 0);
            m_IV = new byte[PWIV.Length];
            PWIV.CopyTo(m_IV, 0);

            m_PasswordKey = new byte[PWKey.Length];
            PWKey.CopyTo(m_PasswordKey, 0);
            m_PasswordIV = new byte[PWIV.Length];
            PWIV.CopyTo(m_PasswordIV, 0);

            m_szComputerName = szComputerName;

            _productKey = productKey;
        }

        #region SSO
        /// <summary>
        /// Gate checked by HandleEndOfTextReceive before any request other than login.
        /// </summary>
        private bool ClientLoggedIn
        {
            get
            {
                return _loggedInClient;
            }
        }

        /// <summary>
        /// Denies only the exact string "$ROOT" to non-admin clients. Any other string, including
        /// "$ROOT\\client", passes. SendDDSFolderInfo is its caller.
        /// </summary>
        private bool TestResourceAccess(string szResource)
        {
            if ((szResource == "$ROOT") && !_loggedInAdmin)
            {
                return false;
            }

            return true;
        }
        #endregion

        // ********************************************
        // ********************************************
        // Backup and restore methods
        // ********************************************
        // ********************************************

        private string CleanRxedStringAndDecompress(string szIn)
        {
            // The terminator must be removed before DecompressFromBase64, since ':' is not a
            // base64 character. Used for batch exists requests whose extra data is "C".
            string szRet = CleanRxedString(szIn);

            return DecompressFromBase64(szRet);
        }
        
        /// <summary>
        /// Removes one trailing "::" if present. Strings shorter than 2, or not ending in "::",
        /// come back unchanged. For example "FN=a\nBT=5::" becomes "FN=a\nBT=5", while "FN=a:" is
        /// returned as it is.
        /// </summary>
        private string CleanRxedString(string szIn)
        {
            if (szIn.Length >= 2)
            {
                if ((szIn[szIn.Length - 1] == ':' &&
                   (szIn[szIn.Length - 2] == ':')))
                {
                    szIn = szIn.Remove(szIn.Length - 2, 2);
                }
            }

            return szIn;
        }

        /// <summary>
        /// Parses the upload target from the DataInfo text: it is the part after "OP=" and before
        /// the first '|'. For "OP=pc1\\f.lbx|rest" the name is "pc1\\f.lbx" and the DDS path
        /// becomes "$ROOT\\pc1\\f.lbx". It then asks BackupDataManager for a temp path and opens a
        /// CryptoStreamWrapper on it for appending. Returns false when an upload is already open or
        /// the text has no '|'. HandleDDSDataInfo sends the result to the client as the ACK flag.
        /// </summary>
        private bool CreateTempFile()
        {
            if (tempFilePathname != null)
            {
                return false;
            }

            try
            {
                string szDDSFile = "";

                // The field separator is required: without it no target can be cut out and no temp
                // file is created.
                int iHeaderEnd = m_szTextData.IndexOf("|");
                if (iHeaderEnd != -1)
                {
                    int iOPStart = m_szTextData.IndexOf("OP=");
                    szDDSFile = m_szTextData.Substring(iOPStart + 3, iHeaderEnd - (iOPStart + 3));
                    szDDSFile = "$ROOT\\" + szDDSFile;
                }
                else
                {
                    return false;
                }

                CreateTempFile(szDDSFile, out tempFilePathname);

                m_CryptoStreamWrapper = new CryptoStreamWrapper(tempFilePathname, 0, FileMode.Append, FileAccess.Write);
                
            }
            catch (System.Exception e)
            {
                Console.Write(e.ToString());
            }

            return true;
        }

        /// <summary>
        /// Asks BackupDataManager for a fresh temp path for the given DDS name. Returns false, with
        /// the out value left null, when the manager refuses. Exceptions are written to the console
        /// and the method still returns true.
        /// </summary>
        private bool CreateTempFile(string szOriginalDDSPathname, out string TemporaryDDSFilePath)
        {
            TemporaryDDSFilePath = null;

            try
            {
                if (!m_BackupDataManager.CreateNewTempDDSFilename(szOriginalDDSPathname, out TemporaryDDSFilePath))
                {
                    return false;
                }


            }
            catch (System.Exception e)
            {
                Console.Write(e.ToString());
            }

            return true;
        }

        /// <summary>
        /// Appends one received chunk to the upload temp file. Uncompressed chunks are written
        /// straight from Buffer to the wrapper's file stream. Compressed chunks ignore Buffer:
        /// _rxBufferStream is rewound and the wrapper inflates from it, expecting
        /// uncompressedSizeIfCompressed bytes out. Exceptions are logged and returned as false, and
        /// every caller turns false into a closed connection.
        /// </summary>
        private bool WriteBufferToTempFile(byte[] Buffer, int iOffset, int bytesToWrite, bool useZipStream, int uncompressedSizeIfCompressed)
        {
            bool ret = false;

            try
            {
                if (useZipStream)
                {
                    _rxBufferStream.Seek(0, SeekOrigin.Begin);

                    m_CryptoStreamWrapper.WriteFromZipStream(_zipStream, uncompressedSizeIfCompressed, _rxBufferStream);
                }
                else
                {
                    m_CryptoStreamWrapper.fout.Write(Buffer, iOffset, bytesToWrite);
                }

                ret = true;
            }
            catch (Exception e)
            {
                m_log.LogException(e);
            }
            return ret;
        }

        /// <summary>
        /// Completes an upload after its last StoreData chunk. It closes the temp file writer and
        /// stamps the text with the server time, merges the uploaded diff into a copy of the stored
        /// base file with ComputeDiffDefinition, stores the result with AddFile, and replies with a
        /// StoreResult header. It returns false without replying when the manager or the text is
        /// missing, or the text has no '|' or "OP=". Any exception in the main block is answered
        /// with the failure code cast from -9.
        /// </summary>
        private bool WriteBinaryDataToDDS()
        {
            // Cleared before the StoreResult header is built, so the last chunk's "E" or "C" flag
            // does not stay in the reused header that goes back to the client.
            currentMsgHeader.szExtraData = "";

            if (m_BackupDataManager == null)
            {
                return false;
            }

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            // locate where the header section starts
            string szHeader;
            int iHeaderEnd = m_szTextData.IndexOf("|");
            if (iHeaderEnd == -1)
            {
                return false;
            }
            // The header is everything before the first '|'. The rest stays in m_szTextData, so
            // for "OP=name|A|B" szHeader becomes "name" after the OP= trim below and m_szTextData
            // becomes "A|B". The T= and V= fields are found only with a leading '|', so neither
            // can be the first field after the header.
            szHeader = m_szTextData.Substring(0, iHeaderEnd);
            m_szTextData = m_szTextData.Substring(iHeaderEnd + 1);

            int iOPStart = szHeader.IndexOf("OP=");
            if (iOPStart == -1)
            {
                return false;
            }

            // Name of the DDS file.
            szHeader = szHeader.Substring(iOPStart + 3);

            // Just completed the buffer write. So close the open file stream
            bool ret = false;
            try
            {
                // The writer is closed here, before the temp file is moved and read by the diff
                // step, so every uploaded byte is on disk by then.
                m_CryptoStreamWrapper.m_encStream.Close();
                m_CryptoStreamWrapper.fout.Close();

                DateTime dtNow = DateTime.Now;
                long lNow = dtNow.ToFileTime();
                // Appends the server receive time as a FILETIME split into its high and low 32-bit
                // halves, in lower-case hex with no padding: 0x01D9ABCD12345678 gives
                // "|BT=1d9abcd:12345678". It also ensures a '|' follows a V= field that was last
                // in the text, which the version parse below needs.
                m_szTextData += "|BT=" + Convert.ToString(lNow >> 32, 16) + ":" + Convert.ToString(lNow & 0xffffffffL, 16);

                // Starts non-zero, so the success reply depends on a branch assigning zero. The
                // diff branch assigns it, and the other two branches throw.
                UInt32 uiRes = 31;

                // The type is found by substring: "|T=lbd" and "|T=lbx" anywhere in the remaining
                // text select the branch.
                bool bDef = m_szTextData.IndexOf("|T=lbd") != -1;
                bool bDiff = m_szTextData.IndexOf("|T=lbx") != -1;

                // Only "|T=lbx" uploads are stored. A "|T=lbd" upload, or one with neither marker,
                // throws, and the catch turns that into a failure reply.
                if (bDef)
                {
                    throw new Exception("Lone LBD files not supported.");
                }
                else if (bDiff)
                {
                    UInt32 uiLBXFileFirstLBDRev = 0;
                    UInt32 uiLBXLastFileRev = 0;

                    // Diff backups is a special case where the file we've backed up the diff to
                    // now needs to be applied to an LBD file that is already in the DDS
                    // 1. We'll move the LBXFile to a temp file so it's safe and calls
                    // be handled by AddFile to add that LBD file to the DDS appropriately.
                    // 2. Call compute diff definition with temp file name of existing LBD file.

                    // Move the temporary LBX file to a new temp file. This is so the step
                    // where we apply it to the existing LBD file that's already part of the 
                    // DDS doesn't try to use it when moving data to or from the DDS.
                    // So we copy the *real* temp file to a new file, then delete the old temp file
                    // and rename the newly created file to the existing temp file name.
                    // Then we use the newly created file to deal with DDS intricacies.
                    string workingPath = Path.GetDirectoryName(tempFilePathname);
                    // Moves the received diff to a random name in the same folder. The later
                    // File.Delete of tempFilePathname in Finish then finds no file, which
                    // File.Delete allows. newFilePath is the diff passed to the native diff step
                    // and to AddFile.
                    string newFilename = Path.GetRandomFileName();
                    string newFilePath = Path.Combine(workingPath, newFilename);
                    File.Move(tempFilePathname, newFilePath);
                    
                    // Locate an existing temp file to open inside the DDS.
                    // This is a real pain because the existing LBD file is the base
                    // file and the compute diff routine will not seek backwards in 
                    // an LBD file, so the base file must already be sorted by rev.
                    // And because that file may be already existing on the DDS, we first
                    // need to locate it and pull it out to a temp area before we get started.
                    // First compute the base DDS path and test if it exists.
                    string szClientName;
                    // Derives the client folder from the target name and reserves a temp name
                    // under "$ROOT\\<client>\\". Combined with the working folder, that name is
                    // where the stored base file is copied for the diff step.
                    m_BackupDataManager.GetClientNameFromDDSPath_Add(szHeader, out szClientName);
                    string szBasePath = "$ROOT\\" + szClientName + "\\";
                    string szExistingLBDTempFilename;
                    CreateTempFile(szBasePath, out szExistingLBDTempFilename);
                    string szTempFilePathname = Path.Combine(workingPath, szExistingLBDTempFilename);
                    int iExistingStatus;
                    string szExistingDefName, szExistingDefFile;
                    UInt64 ulDefOffset, ulDefLength, ulDefPlainLength;
                    IntPtr hDefFile;
                    // Only when the target exists (result 80) and its "FileData" definition stream
                    // can be found is the stored base file decrypted with m_Key/m_IV and copied to
                    // szTempFilePathname. Otherwise nothing is copied here before the diff step
                    // runs.
                    if (m_BackupDataManager.DoesFileExist("$ROOT\\" + szHeader, "", "", 0, true, out iExistingStatus, out szExistingDefName) == 80
                        && m_BackupDataManager.GetDEFFileStreamData("$ROOT\\" + szHeader, szExistingDefName, "FileData", out szExistingDefFile, out ulDefOffset, out ulDefLength, out ulDefPlainLength, out hDefFile) == 0)
                    {
                        CryptoStreamWrapper existingDef = new CryptoStreamWrapper(hDefFile, (long)ulDefOffset, m_rijn.CreateDecryptor(m_Key, m_IV), FileAccess.Read);
                        using (FileStream lbd = File.Create(szTempFilePathname))
                        {
                            existingDef.m_encStream.CopyTo(lbd);
                        }
                        existingDef.Close();
                    }

                    // First get version number
                    int iVersionNumStart;

                    // Reads the V= value up to the next '|' and parses it as a decimal Int32. For
                    // "...|V=3|BT=1d9abcd:12345678" the version is 3. A non-numeric value throws
                    // and is answered with the failure reply.
                    iVersionNumStart = m_szTextData.IndexOf("|V=");
                    iVersionNumStart += 3;

                    if (iVersionNumStart == -1)
                    {
                        throw new Exception("Version number no specified on DIFF text data");
                    }

                    // Extract that. Terminate on the next | (field separator)
                    int iVersionNumEnd = m_szTextData.IndexOf('|', iVersionNumStart);
                    // The terminating '|' is searched from the start of the value, so the BT field
                    // appended above stops a V= field that was last in the received text.
                    string szVersionNum = m_szTextData.Substring(iVersionNumStart, iVersionNumEnd - iVersionNumStart);

                    int version = Convert.ToInt32(szVersionNum);

                    // We need to find the byte offset we need to rewind to in the new LBX file to skip the data we've already written to LBD  
                    UInt32 fileDataOffset;
                    // Asks the manager where the file data begins inside the uploaded diff; that
                    // offset is passed to the diff step. A non-zero result throws.
                    uiRes = m_BackupDataManager.GetFileDataStartPosition(szHeader, newFilePath, m_szTextData, out fileDataOffset);
                    if (uiRes != 0)
                    {
                        throw new Exception("GetFileDataStartPosition Failed for Diff file");
                    }

                    {
                        System.IO.FileInfo lbx_fi = new FileInfo(szTempFilePathname);
                        long lbx_len = lbx_fi.Length;
                    }


                    UInt32 minimumRevIsDataFirstRev;
                    UInt32 maximumRevInDiff;
                    // Applies the diff to the base copy and returns two revision numbers through
                    // out parameters. A non-zero result, or either revision equal to
                    // UInt32.MaxValue, counts as failure: the files are kept for inspection, then
                    // an exception leads to the failure reply.
                    uiRes = m_ByteLevelFileControlClass.ComputeDiffDefinition(
                            version,
                            newFilePath,
                            szTempFilePathname,
                            (int)fileDataOffset,
                            out maximumRevInDiff,
                            out minimumRevIsDataFirstRev);
                    if ((uiRes != 0) || (minimumRevIsDataFirstRev == UInt32.MaxValue) || (maximumRevInDiff == UInt32.MaxValue))
                    {
                        // Debug: dump file
                        try
                        {
                            // Both files are moved into a BadFiles folder next to the temp files.
                            // Their names are the local time to a ten-thousandth of a second, the
                            // version, both revisions in upper-case hex and the target's last path
                            // segment, ending in .LBXFile or .LBDFile, e.g.
                            // "<time>-Version_3-MaxRev_1F-MinRev_A-f.lbx.LBXFile". Each step logs
                            // its own exception, so the dump cannot replace the throw that follows
                            // it.
                            string szErrLogRoot = workingPath + "\\BadFiles";
                            if (Directory.Exists(szErrLogRoot) == false)
                            {
                                try
                                {
                                    Directory.CreateDirectory(szErrLogRoot);
                                }
                                catch (Exception e)
                                {
                                    m_log.LogException(e);
                                }
                            }

                            DateTime dtFileComputeFail = DateTime.Now;

                            string szLogFile = dtFileComputeFail.ToString("yyyy-MM-dd-HH-mm-ss-ffff");
                            int iLastDir = szHeader.LastIndexOf('\\');
                            string szFilenameHeader = szHeader.Substring(iLastDir + 1);

                            string szLogFilePrefix =
                                szErrLogRoot + "\\" +
                                szLogFile +
                                "-Version_" + version.ToString() +
                                "-MaxRev_" + maximumRevInDiff.ToString("X") +
                                "-MinRev_" + minimumRevIsDataFirstRev.ToString("X") +
                                "-" + szFilenameHeader;

                            string szLBXFilename = szLogFilePrefix + ".LBXFile";
                            string szLBDFilename = szLogFilePrefix + ".LBDFile";

                            try
                            {
                                File.Move(newFilePath, szLBXFilename);
                                File.Move(szTempFilePathname, szLBDFilename);
                            }
                            catch (Exception e)
                            {
                                m_log.LogException(e);
                            }
                        }
                        catch (Exception e)
                        {
                            m_log.LogException(e);
                        }
                        // End debug

                        throw new Exception("ComputeDiffDefinition Failed for Diff file");
                    }

                    // Add this file to the DDS file system
                    uiRes = m_BackupDataManager.AddFile(
                        szHeader,
                        newFilePath,
                        szTempFilePathname,
                        m_szTextData,
                        maximumRevInDiff,
                        minimumRevIsDataFirstRev,
                        ref uiLBXLastFileRev,
                        ref uiLBXFileFirstLBDRev,
                        true);
                }
                else // If it's neither an LBD nor an LBX it's an LBA - which is no longer supported
                {
                    throw new Exception("Legacy LBA files not supported.");
                }

                // AddFile's result selects the reply. Zero sends SUCCESS and bumps the shared
                // TotalBackups and LastBackupTime stats. The StoreResult branch of
                // HandleSendCallback then calls Finish(false), which closes the writer and ends
                // the upload.
                if (uiRes == (UInt32)0)
                {
                    ret = SendStoreBackupOK(DDSErrors.DDSERROR.DDSERROR_SUCCESS);

                    // Update Statistics
                    DateTime dtBackupTime = DateTime.Now;

                    m_Stats.AddStat("TotalBackups", 1);
                    m_Stats.SetStat("LastBackupTime", dtBackupTime.ToShortDateString() + " " + dtBackupTime.ToShortTimeString());
                }
                else
                {
                    // Non-zero AddFile results map 170 to AUTH_FAILED and 3 to DEVICE_FULL; every
                    // other value sends the code cast from -8.
                    DDSErrorLib.DDSErrors.DDSERROR error = (DDSErrorLib.DDSErrors.DDSERROR)(-8); //error = General Failure;
                    if (uiRes == 170) // Exclusion
                    {
                        error = DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                    }
                    else if (uiRes == 3) // PATH NOT FOUND
                    {
                        error = DDSErrors.DDSERROR.DDSERROR_DEVICE_FULL;
                    }

                    ret = SendStoreBackupFailed(error);
                }

            }
            catch (Exception e)
            {
                // Any exception, including the deliberate throws above, is answered with the code
                // cast from -9 instead of closing the connection.
                System.Diagnostics.Trace.WriteLine(e.ToString());
                ret = SendStoreBackupFailed((DDSErrorLib.DDSErrors.DDSERROR)(-9));
            }

            return ret;
        }

        /// <summary>
        /// Deletes the current temp file, tracing instead of throwing on error. Unlike Finish, it
        /// leaves tempFilePathname set.
        /// </summary>
        private void DeleteTempFile()
        {
            try
            {
                File.Delete(tempFilePathname);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }

// ********************************************
// ********************************************
// Comms Support
// ********************************************
// ********************************************
        public bool DoRecieveBackupData()
        {
            bool ret = true;
            try
            {
                // Starts the connection: wraps the fixed receive array in a MemoryStream and asks
                // for exactly one header's worth of bytes. It must be called once before any
                // callback can run. If starting the read throws, Finish(true) closes the
                // connection.
                _rxBufferStream = new System.IO.MemoryStream(_bufferStreamRxBuffer);

                // Each BeginRead passes this instance as its state, which the static ReadCallback
                // casts back.
                _stream.BeginRead(_rawBuffer, 0, m_iHeaderSizeInBytes, new AsyncCallback(ReadCallback), this);
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in DoRecieveBackupData: " + e.ToString());
                Finish(true);
            }


            return ret;
        }

        /// <summary>
        /// Static completion target of every BeginRead in this class. It recovers the instance from
        /// AsyncState, so each BeginRead must pass this as the state argument.
        /// </summary>
        public static void ReadCallback(IAsyncResult ar)  
        {  
            DDSServerCommsEngineAsync commsEngine = (DDSServerCommsEngineAsync) ar.AsyncState; 

            commsEngine.HandleRx(ar);
         }  

        /// <summary>
        /// Handles all byte data received from the client side of these comms.
        /// </summary>
        /// <param name="ar"></param>
         private void HandleRx(IAsyncResult ar)
         {
            bool bContinueAsyncBytesRx = true;
            int bytesRead = 0;

            try
            {
                // Get the number of bytes read from my supplied stream. i.e. the network.
                bytesRead = _stream.EndRead(ar);
                
                // Counted before parsing, so the shared TotalRxBytes stat includes bytes of
                // messages that later fail.
                m_Stats.AddStat("TotalRxBytes", (long)bytesRead);

                // The state picks the parser for these bytes. A parser returning false, an unknown
                // state or an exception (including one from EndRead) closes the connection through
                // Finish(true). A zero-byte read means the peer has closed, and each parser treats
                // it as failure.
                switch (currentState)
                {
                    case States.State_ReceiveMsgHeader:
                        if (ReadMsgHeader(ar, bytesRead, ref currentMsgHeader, ref bContinueAsyncBytesRx))
                        {
                            // We've read a full message header into our message header structure.
                            // Now it's time to start receiving more bytes based on the 
                            // info in the Msg Header
                            bContinueAsyncBytesRx = ProcessMsgHeader(currentMsgHeader);                       
                        }
                        break;
                    case States.State_ReceiveTextData:
                        bContinueAsyncBytesRx = ReceiveMoreTextData(ar, bytesRead);
                        break;
                    case States.State_ReceiveBinaryData:
                        bContinueAsyncBytesRx = ReceiveMoreBinaryData(ar, bytesRead);
                        break;
                    default:
                        bContinueAsyncBytesRx = false;
                        break;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in HandleRx: " + e.ToString());
                bContinueAsyncBytesRx = false;
            }

            if (bContinueAsyncBytesRx == false)
            {
                Trace.WriteLine("Server - Closing socket.");
                Finish(true);
            }
        }

        /// <summary>
        /// Continues a text body. New bytes land in _rawBuffer after any carried odd byte, are
        /// decoded as UTF-16 in whole pairs, and an odd trailing byte moves to index 0 for the next
        /// read. Example: one carried byte plus 7 new bytes make 8, decoded as 4 characters with
        /// nothing carried. With none carried, 7 bytes give 3 characters and byte 6 moves to index
        /// 0. When the builder ends in "::" the request is dispatched; otherwise another read is
        /// queued after the carried byte.
        /// </summary>
        private bool ReceiveMoreTextData(IAsyncResult ar, int bytesRead)
        {
            bool bContinueRx = true;

            try
            {
                if (bytesRead > 0)
                {
                    // Bytes were read at offset m_lCurrentBufferContentLength, so adding them
                    // gives the count of valid bytes from index 0.
                    m_lCurrentBufferContentLength += bytesRead;
                    // was an odd number of bytes received.

                    long bytesToAppend = m_lCurrentBufferContentLength % 2;

                    m_lTotalBytesReceived += bytesRead;

                    if (m_lCurrentBufferContentLength > 0)
                    {
                        // Only the even-length prefix is decoded, so a character is never split
                        // across reads.
                        m_sb.Append(Encoding.Unicode.GetString(_rawBuffer, 0, (int)(m_lCurrentBufferContentLength - bytesToAppend)));

                        if (bytesToAppend == 1)
                        {
                            // m_lCurrentBufferContentLength - 1 is the index of the last valid
                            // byte, i.e. the odd one left undecoded.
                            _rawBuffer[0] = _rawBuffer[m_lCurrentBufferContentLength - 1];
                        }

                        m_lCurrentBufferContentLength = bytesToAppend;
                    }

                    // The terminator counts only when it is the last thing decoded so far. A
                    // request ends at the read in which its final "::" arrives.
                    if (m_sb.Length > 1)
                    {
                        if ((m_sb[m_sb.Length - 1] == ':') && (m_sb[m_sb.Length - 2] == ':'))
                        {
                            bContinueRx = HandleEndOfTextReceive();
                        }
                        else
                        {
                            _stream.BeginRead(_rawBuffer, (int)m_lCurrentBufferContentLength, (int)(BufferSize - m_lCurrentBufferContentLength), new AsyncCallback(ReadCallback), this);
                        }
                    }
                    else
                    {
                        _stream.BeginRead(_rawBuffer, (int)m_lCurrentBufferContentLength, (int)(BufferSize - m_lCurrentBufferContentLength), new AsyncCallback(ReadCallback), this);
                    }
                }
                else
                {
                    // A zero-byte read means the peer closed the connection; returning false makes
                    // HandleRx call Finish(true).
                    bContinueRx = false; // meeps! The stream is exhausted. Close.
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in ReceiveMoreTextData: " + e.ToString());
                bContinueRx = false;
            }

            return bContinueRx;
        }

        /// <summary>
        /// Runs when a full text body has arrived. Every type except the login request needs
        /// ClientLoggedIn; otherwise a RequestFailure header carrying AUTH_DENIED is sent, and the
        /// text stays in m_sb until Finish empties it. Each handler's result, normally whether its
        /// reply was started, becomes the flag that keeps the connection open.
        /// </summary>
        private bool HandleEndOfTextReceive()
        {
            // msgType still holds the request type here, because no Send method has overwritten
            // currentMsgHeader yet.
            if ((currentMsgHeader.msgType != DBackupMsgType.DBackupMsgType_DDSClient_ServerLoginRequest) && !ClientLoggedIn)
            {
                return SendLoginRequiredResponse();
            }

            // The builder is emptied before dispatch so the next request starts from an empty
            // buffer; handlers read only m_szTextData.
            m_szTextData = m_sb.ToString();
            m_sb.Length = 0;

            bool bRet = false;

            switch (currentMsgHeader.msgType)
            {
                case DBackupMsgType.DBackupMsgType_DDSClient_DataInfo:
                    bRet = HandleDDSDataInfo();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_FolderInfoRequest:
                    bRet = SendDDSFolderInfo();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_FileRestoreRequest:
                    bRet = HandleDDSFileRestoreRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_FileDeleteRequest:
                    bRet = HandleDDSFileDeleteRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_FolderDeleteRequest:
                    bRet = HandleDDSFolderDeleteRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_FileSDRequest:
                    bRet = HandleDDSFileSDRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_FileExistsRequest:
                    bRet = HandleDDSFileExistsRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_ServerLoginRequest:
                    bRet = HandleServerLoginRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_GetObjectInfoRequest:
                    bRet = HandleGetObjectInfoRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_GetChildObjectInfoRequest:
                    bRet = HandleGetChildObjectInfoRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_GetEventInfoRequest:
                    bRet = HandleGetEventInfoRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_CreateObjectNodeRequest:
                    bRet = HandleCreateObjectNodeRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_SetObjectInfoRequest:
                    bRet = HandleSetObjectInfoRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_SetObjectInfoAdminRequest:
                    bRet = HandleSetObjectInfoAdminRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_LogToNetRequest:
                    bRet = HandleLogToNetRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_ClientResyncAdminRequest:
                    bRet = HandleClientResyncAdminRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_GetServerPolicyRequest:   
                    bRet = HandleGetServerPolicyRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_SetServerPolicyRequest:
                    bRet = HandleSetServerPolicyRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_CreateBackupSetRequest:
                    bRet = HandleCreateBackupSetRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_CloseBackupSetRequest:
                    bRet = HandleCloseBackupSetRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_DeleteBackupSetRequest:
                    bRet = HandleDeleteBackupSetRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_GetGeneralInfoRequest:
                    bRet = HandleGetGeneralInfoRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_BatchFileExistsRequest:
                    bRet = HandleDDSBatchFileExistsRequest();
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_SetServerPropertyRequest:
                    bRet = HandleSetServerPropertyRequest();
                    break;
                default:
                    // An unlisted type asserts and returns false, which closes the connection.
                    System.Diagnostics.Trace.Assert(false);
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Continues a binary body. Each read is appended to _rxBufferStream; while fewer than
        /// lDataSize bytes have arrived, the next read asks for the remainder, capped at
        /// _BufferSize. Once complete, the whole chunk goes to the temp file. A StoreSDData chunk
        /// is acknowledged. A StoreData chunk flagged "E", or of size 0, completes the upload
        /// through WriteBinaryDataToDDS, and any other StoreData chunk re-arms the header read. Any
        /// other message type closes the connection.
        /// </summary>
        private bool ReceiveMoreBinaryData(IAsyncResult ar, int bytesRead)
        {
            bool bContinueRx = true;

            try
            {
                if (bytesRead > 0)
                {
                    _rxBufferStream.Write(_rawBuffer, 0, bytesRead);

                    m_lTotalBytesReceived += bytesRead;

                    // Each read asks for no more than the bytes still missing, so the total stops
                    // exactly at lDataSize and never runs into the next header.
                    if (m_lTotalBytesReceived < currentMsgHeader.lDataSize)
                    {
                        _stream.BeginRead(_rawBuffer, 0, (int)Math.Min(_BufferSize, currentMsgHeader.lDataSize - m_lTotalBytesReceived), new AsyncCallback(ReadCallback), this);
                        bContinueRx = true;
                    }
                    else
                    {
                        // Only StoreData chunks with extra data of exactly "C" are inflated; lVal
                        // is passed as the size expected after inflating.
                        bool bIsCompressed = (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSClient_StoreData && currentMsgHeader.szExtraData == "C");
                        if (WriteBufferToTempFile(_bufferStreamRxBuffer, 0, (int)m_lTotalBytesReceived, bIsCompressed, (int)currentMsgHeader.lVal))
                        {
                            if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSClient_StoreSDData)
                            {
                                bContinueRx = SendACK(true);
                            }
                            else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSClient_StoreData)
                            {
                                // A chunk with zero lDataSize is handled like one flagged "E" and
                                // completes the upload.
                                if (currentMsgHeader.lDataSize > 0)
                                {
                                    if (currentMsgHeader.szExtraData != "E")
                                    {
                                        SetupForNextRx();
                                    }
                                    else
                                    {
                                        bContinueRx = WriteBinaryDataToDDS();
                                    }
                                }
                                else
                                {
                                    bContinueRx = WriteBinaryDataToDDS();

                                }
                            }
                            else
                            {
                                bContinueRx = false;
                            }

                        }
                        else
                        {
                            bContinueRx = false;
                        }
                    }
                }
                else
                {
                    bContinueRx = false;
                }
            }
            catch (Exception e)
            {
                m_log.LogException(e);
                bContinueRx = false;
            }

            return bContinueRx;
        }

        /// <summary>
        /// Prepares for the next header between StoreData chunks. Unlike Finish(false), it keeps
        /// the temp file, its writer and m_szTextData, which WriteBinaryDataToDDS needs when the
        /// final chunk arrives.
        /// </summary>
        private void SetupForNextRx()
        {
            currentState = States.State_ReceiveMsgHeader;
            m_lTotalBytesReceived = 0;
            _rxBufferStream.Seek(0, SeekOrigin.Begin);

            m_lTotalBytesInBufferTxed = 0;
            m_lTotalBytesInBufferToTx = 0;

            _stream.BeginRead(_rawBuffer, 0, m_iHeaderSizeInBytes, new AsyncCallback(ReadCallback), this);
        }

        /// <summary>
        /// Accumulates header bytes until ReceiveMsgHeader reports a complete header. If only part
        /// has arrived, the next read asks for exactly the missing count; with m_iHeaderSizeInBytes
        /// at 40 and 30 bytes received, it asks for 10. Once the header is complete,
        /// szExtraDataLength bytes of UTF-16 extra data are read straight from the stream with
        /// ReadExactly inside this callback. Returns true only when header and extra data are in
        /// place. bRxSuccessful becomes false on a zero-byte read or an exception.
        /// </summary>
        private bool ReadMsgHeader(IAsyncResult ar, int bytesRead, ref MsgHeader msgHeader, ref bool bRxSuccessful)
        {
            bool bMsgHeaderRxd = false;
            bRxSuccessful = true;

            try
            {
                if (bytesRead > 0)
                {
                    m_lTotalBytesReceived += bytesRead;

                    _rxBufferStream.Write(_rawBuffer, 0, bytesRead);

                    // The check runs on the whole accumulated buffer, not only the latest read, so
                    // a header split across several reads is parsed once it is all in.
                    if (ReceiveMsgHeader(_bufferStreamRxBuffer, (int)m_lTotalBytesReceived, ref currentMsgHeader))
                    {

                        // Now rx the ext data
                        if (currentMsgHeader.szExtraDataLength > 0)
                        {
                            byte[] ExtraDataBuffer = new byte[currentMsgHeader.szExtraDataLength];
                            int sizeOfTxdExtraData;
                            // The extra data bytes are counted into m_lTotalBytesReceived, so the
                            // Process methods subtract header plus extra data length to get the
                            // body byte count.
                            sizeOfTxdExtraData = ReadExactly(_stream, ExtraDataBuffer, currentMsgHeader.szExtraDataLength) ? currentMsgHeader.szExtraDataLength : 0;

                            currentMsgHeader.szExtraData = Encoding.Unicode.GetString(ExtraDataBuffer);

                            m_lTotalBytesReceived += sizeOfTxdExtraData;
                        }
                        else
                        {
                            currentMsgHeader.szExtraData = "";
                        }

                        bMsgHeaderRxd = true;
                    }
                    else
                    {
                        // Reads into _rawBuffer at offset 0 each time; the header itself builds up
                        // in _rxBufferStream, so the raw buffer only stages each piece.
                        _stream.BeginRead(_rawBuffer, 0, (int)(m_iHeaderSizeInBytes - m_lTotalBytesReceived), new AsyncCallback(ReadCallback), this);
                    }

                }
                else
                {
                    bRxSuccessful = false;
                }
            }
            catch (Exception e)
            {

                Trace.WriteLine("WARNING: Exception in ReadMsgHeader: " + e.ToString());
                bRxSuccessful = false;
                bMsgHeaderRxd = false;
            }

            return bMsgHeaderRxd;
        }

        /// <summary>
        /// Chooses what follows the header. A StoreRequest is answered at once with an ACK carrying
        /// the license flag as 1 or 0. StoreSDData and StoreData expect binary bodies, and every
        /// other listed type expects a text body. An unknown type is logged with its header fields
        /// and returns false, which closes the connection.
        /// </summary>
        private bool ProcessMsgHeader(MsgHeader msgHeader)
        {
            bool bContinue = false;

            switch (msgHeader.msgType)
            {
                case DBackupMsgType.DBackupMsgType_DDSClient_StoreRequest:
                    // No body follows a StoreRequest, so the reply can be sent straight from the
                    // header.
                    bContinue = SendACK(m_bLicenseOK);
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_DataInfo:
                    bContinue = ProcessStringDataRx(msgHeader);
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_StoreSDData:
                    bContinue = ProcessStoreSDData(msgHeader);
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_StoreData:
                    bContinue = ProcessStoreData(msgHeader);
                    break;
                case DBackupMsgType.DBackupMsgType_DDSClient_FolderInfoRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_FileRestoreRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_FileDeleteRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_FolderDeleteRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_FileSDRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_FileExistsRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_ServerLoginRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_GetObjectInfoRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_GetChildObjectInfoRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_CreateObjectNodeRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_SetObjectInfoRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_SetObjectInfoAdminRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_ClientResyncAdminRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_LogToNetRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_GetEventInfoRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_GetServerPolicyRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_SetServerPolicyRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_CreateBackupSetRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_CloseBackupSetRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_DeleteBackupSetRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_GetGeneralInfoRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_BatchFileExistsRequest:
                case DBackupMsgType.DBackupMsgType_DDSClient_SetServerPropertyRequest:
                    bContinue = ProcessStringDataRx(msgHeader);
                    break;
                default:
                    // Logs every header field and any earlier text, then leaves bContinue false so
                    // HandleRx closes the connection.
                    m_log.Log("**** Error: ProcessMsgHeader - Invalid msgType ****");
                    m_log.Log("msgHeader.msgType=" + msgHeader.msgType);
                    m_log.Log("msgHeader.lDataSize=" + msgHeader.lDataSize);
                    m_log.Log("msgHeader.lVal=" + msgHeader.lVal);
                    m_log.Log("msgHeader.szExtraDataLength=" + msgHeader.szExtraDataLength);
                    m_log.Log("msgHeader.szSignature=" + msgHeader.szSignature);
                    if (m_szTextData != null)
                    {
                        m_log.Log("m_szTextData=" + m_szTextData);
                    }
                    break;
            }

            return bContinue;
        }

        /// <summary>
        /// Starts collecting a text body. Subtracting header and extra data lengths leaves the body
        /// bytes that came with the header, usually 0, since header reads ask for no more than the
        /// header. Any such bytes are decoded from just after the header with the same odd-byte
        /// carry as ReceiveMoreTextData. Then either the body is already complete and is
        /// dispatched, or the state becomes State_ReceiveTextData and a read is queued after the
        /// carried byte.
        /// </summary>
        private bool ProcessStringDataRx(MsgHeader msgHeader)
        {
            bool bContinueRx = true;
            long totalDataReceived = m_lTotalBytesReceived;
            // totalDataReceived keeps the count from before the subtraction, so the odd byte can
            // be located in the receive buffer below.
            m_lTotalBytesReceived = m_lTotalBytesReceived - (m_iHeaderSizeInBytes + msgHeader.szExtraDataLength);

            try
            {
                // Get the number of odd bytes in this receive
                long bytesToAppend = m_lTotalBytesReceived % 2;
                m_lCurrentBufferContentLength = 0;

                if (m_lTotalBytesReceived > 0)
                {
                    m_sb.Length = 0;

                    m_sb.Append(Encoding.Unicode.GetString(_bufferStreamRxBuffer, m_iHeaderSizeInBytes, (int)(m_lTotalBytesReceived - bytesToAppend)));

                    if (bytesToAppend == 1)
                    {
                        // Carries the last received byte into _rawBuffer[0], where
                        // ReceiveMoreTextData expects any odd byte.
                        _rawBuffer[0] = _bufferStreamRxBuffer[totalDataReceived - 1];
                    }

                    m_lCurrentBufferContentLength = bytesToAppend;

                }

                if (m_sb.Length > 1)
                {
                    if ((m_sb[m_sb.Length - 1] == ':') && (m_sb[m_sb.Length - 2] == ':'))
                    {
                        bContinueRx = HandleEndOfTextReceive();
                     }
                    else
                    {
                        // Later reads go into _rawBuffer after the carried byte and are handled by
                        // ReceiveMoreTextData.
                        currentState = States.State_ReceiveTextData;
                        _stream.BeginRead(_rawBuffer, (int)m_lCurrentBufferContentLength, (int)(BufferSize - m_lCurrentBufferContentLength), new AsyncCallback(ReadCallback), this);
                    }
                }
                else
                {
                    // Not enough data to parse the text data correctly. 
                    // Get more, and repeat process data until text is rx'd
                    currentState = States.State_ReceiveTextData;
                    _stream.BeginRead(_rawBuffer, (int)m_lCurrentBufferContentLength, (int)(BufferSize - m_lCurrentBufferContentLength), new AsyncCallback(ReadCallback), this);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in ProcessStringDataRx: " + e.ToString());
                bContinueRx = false;
            }

            return bContinueRx;
        }

        /// <summary>
        /// Handles the header of a StoreSDData chunk. Body bytes that arrived with the header are
        /// written to the temp file uncompressed, and the buffer is rewound. Then either the binary
        /// state collects the rest or, if the body is already complete, an ACK is sent. A failed
        /// write throws ArgumentNullException into the catch, which closes the connection.
        /// </summary>
        private bool ProcessStoreSDData(MsgHeader msgHeader)
        {
            bool bContinueRx = true;
            m_lTotalBytesReceived = m_lTotalBytesReceived - (m_iHeaderSizeInBytes + msgHeader.szExtraDataLength);

            try
            {
                if (m_lTotalBytesReceived > 0)
                {
                    // Body bytes are taken from just after the header in the receive buffer.
                    if (!WriteBufferToTempFile(_bufferStreamRxBuffer, m_iHeaderSizeInBytes, (int)m_lTotalBytesReceived, false, 0))
                    {
                        throw new System.ArgumentNullException();
                    }
                }

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                // Comparing with lDataSize also covers a zero-size body: with nothing received and
                // nothing expected, the ACK is sent at once.
                if (m_lTotalBytesReceived != currentMsgHeader.lDataSize)
                {
                    currentState = States.State_ReceiveBinaryData;
                    _stream.BeginRead(_rawBuffer, 0, (int)Math.Min(_BufferSize, currentMsgHeader.lDataSize - m_lTotalBytesReceived), new AsyncCallback(ReadCallback), this);
                }
                else
                {
                    bContinueRx = SendACK(true);
                }
            }
            catch (Exception e)
            {
                m_log.LogException(e);
                bContinueRx = false;
            }

            return bContinueRx;
        }

        /// <summary>
        /// Handles the header of a StoreData chunk. Body bytes already received are copied from
        /// _rawBuffer to the start of the rewound buffer stream, so the chunk always begins at
        /// offset 0, where the temp file write and the inflate path read it. If lDataSize bytes are
        /// not yet in, the binary state collects the rest. Otherwise the chunk is written; an "E"
        /// flag or zero size completes the upload, and other chunks wait for the next header.
        /// </summary>
        private bool ProcessStoreData(MsgHeader msgHeader)
        {
            bool bContinueRx = true;

            // How many bytes are in the *Text data string on the front of the binary file?
            int szTxtDataLen = m_iHeaderSizeInBytes + msgHeader.szExtraDataLength;

            // Separate the string data from the rest of the binary data using this value.
            m_lTotalBytesReceived = m_lTotalBytesReceived - szTxtDataLen;

            try
            {
                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                // Rewinding first means any body bytes overwrite the header in the receive array,
                // so offset 0 always holds chunk data.
                if (m_lTotalBytesReceived > 0)
                {
                    // this is a bit naughty, but needs to be done for compressed data
                    _rxBufferStream.Write(_rawBuffer, szTxtDataLen, (int)m_lTotalBytesReceived);
                }


                if (m_lTotalBytesReceived != currentMsgHeader.lDataSize)
                {
                    currentState = States.State_ReceiveBinaryData;
                    _stream.BeginRead(_rawBuffer, 0, (int)Math.Min(_BufferSize, currentMsgHeader.lDataSize - m_lTotalBytesReceived), new AsyncCallback(ReadCallback), this);
                }
                else
                {
                    // Compression is flagged by extra data of exactly "C"; lVal is then passed as
                    // the size after inflating.
                    bool bIsCompressed = (currentMsgHeader.szExtraData == "C");
                    if (!WriteBufferToTempFile(_bufferStreamRxBuffer, 0, (int)m_lTotalBytesReceived, bIsCompressed, (int)currentMsgHeader.lVal))
                    {
                        throw new System.ArgumentNullException();
                    }

                    // The end of an upload is marked by extra data "E" or a zero-size chunk. Any
                    // other chunk only re-arms the header read through SetupForNextRx, which keeps
                    // the upload open.
                    if ((currentMsgHeader.lDataSize == 0) || (currentMsgHeader.szExtraData == "E"))
                    {
                        bContinueRx = WriteBinaryDataToDDS();
                    }
                    else
                    {
                        SetupForNextRx();
                        bContinueRx = true;
                    }
                }
            }
            catch (Exception e)
            {
                m_log.LogException(e);
                bContinueRx = false;
            }

            return bContinueRx;
        }

// ********************************************
// ********************************************
// SND PROCESSING
// ********************************************
// ********************************************
        private static void SendCallback(System.IAsyncResult ar)  
        {  
            // Static completion target of every BeginWrite, recovering the instance from
            // AsyncState. Exceptions are only traced here; HandleSendCallback closes the
            // connection on its own failures.
            try  
            {  
                DDSServerCommsEngineAsync commsEngine = (DDSServerCommsEngineAsync) ar.AsyncState;  
  
                commsEngine.HandleSendCallback(ar);
            }  
            catch (System.Exception e)  
            {  
                Trace.WriteLine("WARNING: Exception in SendCallback: " + e.ToString()); 
            }  
        }


        /// <summary>
        /// Drives every response after each write completes. A header-only response re-sends any
        /// unsent remainder, then Finish(false) releases per-request resources and re-arms the
        /// header read. For responses with a payload, once the header is out and lDataSize is not
        /// an error, msgType switches to the matching DataSend or DEF type and the counters are
        /// reset. Later callbacks land in that branch and write the next chunk until the prepare
        /// method returns true. Error headers finish after the header alone.
        /// </summary>
        protected bool HandleSendCallback(System.IAsyncResult ar)
        {
            bool ret = false;

            try
            {
                bool bLooping = false;
                // Complete sending the data to the remote device.
                _stream.EndWrite(ar);

                // Get number of bytes we just sent.
                int bytesActuallyTxed = _bytesInTxOp;
                // Cleared once consumed; DoBeginWrite sets it again for the next write.
                _bytesInTxOp = 0;

                m_Stats.AddStat("TotalTxBytes", (long)bytesActuallyTxed);

                m_lTotalBytesInBufferTxed += bytesActuallyTxed;

                // After a StoreResult header, Finish(false) closes the upload writer and deletes
                // the temp file name, which ends the upload.
                if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_StoreResult)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        // Begin sending the data to the remote device.  
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == 0) // Using 0 as the uninitialised state at the moment. Its naughty, yes, but changing it would involvde changing the comms protocol. ooohhhh nooo.
                {
                    // Type 0 completes by setting bLooping, which re-arms the header read below
                    // without calling Finish. An open temp file, its writer and m_szTextData
                    // therefore carry over into the next message.
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        // Begin sending the data to the remote device.  
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        bLooping = true;
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FolderInfoDataSend)
                {
                    // Reached after each later write of folder data.
                    // PrepareNextInMemoryBufferChunkForTx returns true only once every byte has
                    // gone, and only then is the exchange finished.
                    if (PrepareNextInMemoryBufferChunkForTx())
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FolderInfoResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        // When the header is out and lDataSize is a byte count, not an error, the
                        // encoded folder text follows as FolderInfoDataSend. An empty payload
                        // makes the prepare call return true at once, and the exchange finishes.
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FolderInfoDataSend;
                            m_lTotalBytesInBufferToTx = m_byteInMemoryTxData.Length;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextInMemoryBufferChunkForTx())
                            {
                                Finish(false);
                                ret = true;
                            }

                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FileRestoreResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        // Restore data is read from the wrapper's stream, not from memory. Zeroing
                        // the buffer counters makes the first prepare call load a chunk;
                        // m_lTotalBytesInStreamToTx was already set by SendDDSFileBinaryData.
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FileRestoreDataSend;
                            m_lTotalBytesInBufferToTx = 0;
                            m_lTotalBytesInBufferTxed = 0;
                            
                            if (PrepareNextTxFileStreamBufferChunkForTx(m_CryptoStreamWrapper.m_encStream))
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FileRestoreDataSend)
                {
                    // Each later restore write either sends the rest of the current chunk or loads
                    // the next one from the stream.
                    if (PrepareNextTxFileStreamBufferChunkForTx(m_CryptoStreamWrapper.m_encStream))
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FileDeleteResponse)
                {
                    // Delete, folder delete, login, create node, set info, log, policy set,
                    // resync, backup set, request failure and property replies carry only a status
                    // in lDataSize. They finish as soon as the header is fully written.
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FolderDeleteResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FileSDResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        // The security data from GetFileSDData follows as FileSDResponse_DataSend
                        // when the header carried its length and not an error.
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FileSDResponse_DataSend;
                            m_lTotalBytesInBufferToTx = m_byteInMemoryTxData.Length;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextInMemoryBufferChunkForTx())
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FileSDResponse_DataSend)
                {
                    if (PrepareNextInMemoryBufferChunkForTx())
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FileExistsResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        // This branch tests IsDDSStatusCode, not IsError. A FILE_CHANGED reply
                        // carries a byte count in lDataSize, so its DEF stream follows from the
                        // wrapper opened in HandleDDSFileExistsRequest. Replies whose lDataSize is
                        // a status code end here.
                        if (!DDSErrorLib.DDSErrors.IsDDSStatusCode(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FileExistsResponse_DEF;
                            m_lTotalBytesInBufferToTx = 0;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextTxFileStreamBufferChunkForTx(m_CryptoStreamWrapper.m_encStream))
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_BatchFileExistsResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        // Batch results follow as BatchFileExistsResponse_DataSend, compressed or
                        // not as SendDDSBatchFileExistsResponse prepared them.
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_BatchFileExistsResponse_DataSend;
                            m_lTotalBytesInBufferToTx = m_byteInMemoryTxData.Length;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextInMemoryBufferChunkForTx())
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_BatchFileExistsResponse_DataSend)
                {
                    if (PrepareNextInMemoryBufferChunkForTx())
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_FileExistsResponse_DEF)
                {
                    // Each later DEF write sends the rest of the chunk or reads the next one from
                    // the definition stream.
                    if (PrepareNextTxFileStreamBufferChunkForTx(m_CryptoStreamWrapper.m_encStream))
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_ServerLoginResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSClient_GetObjectInfoResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        // Object info, child object info, event info, policy and general info
                        // replies all follow the same pattern: a header, then the encoded text as
                        // the matching DataSend type.
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_GetObjectInfoResponse_DataSend;
                            m_lTotalBytesInBufferToTx = m_byteInMemoryTxData.Length;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextInMemoryBufferChunkForTx())
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_GetObjectInfoResponse_DataSend)
                {
                    if (PrepareNextInMemoryBufferChunkForTx())
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSClient_GetChildObjectInfoResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_GetChildObjectInfoResponse_DataSend;
                            m_lTotalBytesInBufferToTx = m_byteInMemoryTxData.Length;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextInMemoryBufferChunkForTx())
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_GetChildObjectInfoResponse_DataSend)
                {
                    if (PrepareNextInMemoryBufferChunkForTx())
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_GetEventInfoResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_GetEventInfoResponse_DataSend;
                            m_lTotalBytesInBufferToTx = m_byteInMemoryTxData.Length;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextInMemoryBufferChunkForTx())
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_GetEventInfoResponse_DataSend)
                {
                    if (PrepareNextInMemoryBufferChunkForTx())
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_CreateObjectNodeResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx-m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_SetObjectInfoResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_SetObjectInfoAdminResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_LogToNetResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        // Begin sending the data to the remote device.  
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_GetServerPolicyResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_GetServerPolicyResponse_DataSend;
                            m_lTotalBytesInBufferToTx = m_byteInMemoryTxData.Length;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextInMemoryBufferChunkForTx())
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_GetServerPolicyResponse_DataSend)
                {
                    if (PrepareNextInMemoryBufferChunkForTx())
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_SetServerPolicyResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }

                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_ClientResyncAdminResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_CreateBackupSetResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_CloseBackupSetResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_DeleteBackupSetResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSClient_GetGeneralInfoResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        if (!DDSErrorLib.DDSErrors.IsError(currentMsgHeader.lDataSize))
                        {
                            currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_GetGeneralInfoResponse_DataSend;
                            m_lTotalBytesInBufferToTx = m_byteInMemoryTxData.Length;
                            m_lTotalBytesInBufferTxed = 0;

                            if (PrepareNextInMemoryBufferChunkForTx())
                            {
                                Finish(false);
                                ret = true;
                            }
                        }
                        else
                        {
                            Finish(false);
                        }
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_GetGeneralInfoResponse_DataSend)
                {
                    if (PrepareNextInMemoryBufferChunkForTx())
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_RequestFailure)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                else if (currentMsgHeader.msgType == DBackupMsgType.DBackupMsgType_DDSServer_SetServerPropertyResponse)
                {
                    if (m_lTotalBytesInBufferTxed != m_lTotalBytesInBufferToTx)
                    {
                        DoBeginWrite(_rawBuffer, (int)m_lTotalBytesInBufferTxed, (int)(m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed), new AsyncCallback(SendCallback), this);
                    }
                    else
                    {
                        Finish(false);
                        ret = true;
                    }
                }
                
                // Only the type-0 branch sets bLooping. It restarts header reception directly and
                // leaves upload state intact.
                if ( bLooping == true )
                {
                    currentState = States.State_ReceiveMsgHeader;
                    m_lTotalBytesReceived = 0;
                    _rxBufferStream.Seek(0, SeekOrigin.Begin);
                    _stream.BeginRead(_rawBuffer, 0, m_iHeaderSizeInBytes, new AsyncCallback(ReadCallback), this);
                    ret = true;
                }                
            }
            catch (Exception e)  
            {  
                // Any failure while completing a write or starting the next chunk closes the
                // connection.
                Finish(true);
                Trace.WriteLine("WARNING: Exception in HandleSendCallback: " + e.ToString()); 
            }  

            return ret;
        }

        // These prepare buffer functions will return true if all guff from the in memory string
        protected bool PrepareNextInMemoryBufferChunkForTx()
        {
            // Returns true when the payload is fully written; otherwise it starts one write of at
            // most BufferSize bytes from the current offset and returns false. A 100000-byte
            // payload goes out as 65564 bytes, then 34436, and the third call returns true.
            // Callers must first set m_lTotalBytesInBufferToTx to the payload length and the
            // written count to 0.
            if (m_lTotalBytesInBufferToTx == m_lTotalBytesInBufferTxed)
            {
                return true;
            }

            // The chunk is capped at BufferSize, and the last one shrinks to whatever remains.
            long bytesToTx = BufferSize;
            long bytesToEndOfBuffer = m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed;

            if (bytesToEndOfBuffer < bytesToTx)
            {
                bytesToTx = bytesToEndOfBuffer;
            }

            DoBeginWrite(m_byteInMemoryTxData, (int)m_lTotalBytesInBufferTxed, (int)bytesToTx, new AsyncCallback(SendCallback), this);
            
            return false;
        }

        /// <summary>
        /// Streams m_lTotalBytesInStreamToTx bytes from the given stream through the reusable
        /// m_byteInMemoryTxData. When the current chunk is fully written, it reads up to BufferSize
        /// more and counts what was read toward the stream total. It returns true only once the
        /// chunk is drained and that total is reached. A 150000-byte stream goes out in chunks of
        /// 65564, 65564 and 18872 bytes.
        /// </summary>
        protected bool PrepareNextTxFileStreamBufferChunkForTx(Stream file)
        {
            long bytesToTx = BufferSize;

            // A new chunk is loaded only after every byte of the current one has been written.
            if (m_lTotalBytesInBufferToTx == m_lTotalBytesInBufferTxed)
            {
                // The current tx buffer is empty, so more needs to be loaded. Get it from the file.
                if (m_lTotalBytesInStreamTxed == m_lTotalBytesInStreamToTx)
                {
                    return true;
                }

                // The chunk array is allocated at the start of each stream, replacing any payload
                // left from an earlier reply.
                if (m_lTotalBytesInStreamTxed == 0)
                {
                    // init inmemory buffer
                    m_byteInMemoryTxData = new byte[_BufferSize];
                }

                // Asks only for what the stream total still lacks, so the last read is short, e.g.
                // 18872 bytes after two full chunks of a 150000-byte stream.
                bytesToTx = m_lTotalBytesInStreamToTx - m_lTotalBytesInStreamTxed;

                if (bytesToTx > BufferSize)
                {
                    bytesToTx = BufferSize;
                }

                if (m_byteInMemoryTxData == null)
                {
                    m_byteInMemoryTxData = new byte[_BufferSize];
                }
                   
                int iBytesToTx = (int)(bytesToTx);

                if ((bytesToTx >= 1) && (iBytesToTx <= _BufferSize))
                {                
                    // Read may return fewer bytes than asked; the actual count becomes the chunk
                    // length and is what counts toward the stream total.
                    m_lTotalBytesInBufferToTx = file.Read(m_byteInMemoryTxData, 0, iBytesToTx);
                }
                else
                {
                    m_lTotalBytesInBufferToTx = 0;
                }

                // The client dictates the datasize, so the user should not be asking for more data
                // than are there. Because of this, if we read 0 bytes, the client should have closed
                // the connection.
                if (m_lTotalBytesInBufferToTx == 0)
                {
                    throw new Exception("file.Read returned unexpected 0-length bytes read when requesting restore data.");
                }

                // The stream counter advances on read, not on send; the final true comes one
                // callback after the last chunk has been written.
                m_lTotalBytesInStreamTxed += m_lTotalBytesInBufferToTx;
                m_lTotalBytesInBufferTxed = 0;

                bytesToTx = m_lTotalBytesInBufferToTx;
            }

            // Any part of the chunk not yet written is sent first; after a fresh load that is the
            // whole chunk.
            long bytesToEndOfBuffer = m_lTotalBytesInBufferToTx - m_lTotalBytesInBufferTxed;

            if (bytesToEndOfBuffer < bytesToTx)
            {
                bytesToTx = bytesToEndOfBuffer;
            }

            DoBeginWrite(m_byteInMemoryTxData, (int)m_lTotalBytesInBufferTxed, (int)bytesToTx, new AsyncCallback(SendCallback), this);
            
            return false;
        }

        /// <summary>
        /// Every write goes through here so its byte count is recorded for HandleSendCallback. Only
        /// one write may be outstanding, because _bytesInTxOp holds a single count.
        /// </summary>
        private System.IAsyncResult DoBeginWrite(byte[] buffer, int offset, int count, System.AsyncCallback callback, object state)
        {
            _bytesInTxOp = count;
            return _stream.BeginWrite(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// Sends an Ack header whose lDataSize is 1 for true and 0 for false. Returns false only
        /// when building the header or starting the write throws.
        /// </summary>
        private bool SendACK(bool bOK)
        {
            bool ret = true;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_Ack;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (bOK) ? 1 : 0;

                // The header is serialised into _rawBuffer and sent from offset 0; the counters
                // record its length so HandleSendCallback can tell when it has all gone.
                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendACK: " + e.ToString());
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Same header as SendACK(false).
        /// </summary>
        private bool SendFailACK()
        {
            bool ret = true;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_Ack;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = 0;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                // Begin sending the data to the remote device.  
                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendACK: " + e.ToString());
                ret = false;
            }

            return ret;
        }
        
        /// <summary>
        /// Replies with RequestFailure and AUTH_DENIED in lDataSize. The RequestFailure branch of
        /// HandleSendCallback then calls Finish(false), so the connection stays open for a login.
        /// </summary>
        private bool SendLoginRequiredResponse()
        {
            bool ret = true;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_RequestFailure;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendLoginRequiredResponse: " + e.ToString());
                ret = false;
            }

            return ret;
        }
        
        /// <summary>
        /// Sends the StoreResult header with the given code in lDataSize, for success and failure
        /// alike. The StoreResult branch of HandleSendCallback then ends the upload.
        /// </summary>
        protected bool SendStoreBackupOK(DDSErrorLib.DDSErrors.DDSERROR error)
        {
            bool ret = false;

            try
            {
                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_StoreResult;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)error;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;
                
                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);

                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendStoreBackupOK: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Traces the code and sends it through SendStoreBackupOK.
        /// </summary>
        protected bool SendStoreBackupFailed(DDSErrorLib.DDSErrors.DDSERROR error)
        {
            Trace.WriteLine("SendStoreBackupFailed - " + error.ToString());
            return SendStoreBackupOK(error);
        }

// ********************************************
// ********************************************
// DDS COMMS COMMANDS
// ********************************************
// ********************************************
        private bool HandleDDSDataInfo()
        {
            // First step of an upload. Without a license, the reply is a FolderInfoResponse header
            // carrying LICENSEKEY_FAILED; several handlers below use this same error reply
            // whatever the request type.
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;

            // Text shorter than the minimum returns false without a reply, which closes the
            // connection; the other handlers below check length the same way.
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            // The ACK tells the client whether the temp file is open and StoreData chunks can
            // follow.
            bContinue = SendACK(CreateTempFile());

            return bContinue;
        }

        /// <summary>
        /// Lists a DDS folder named by the request text. The reply starts with
        /// "DDSServer=&lt;computer name&gt;\n", continues with EnumFolder's output and ends with
        /// "\n". Admins receive the text passed through EncryptString with the password pair;
        /// others receive it as built.
        /// </summary>
        private bool SendDDSFolderInfo()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            // Non-admins asking for exactly "$ROOT" are refused with AUTH_DENIED before any
            // enumeration.
            if (!TestResourceAccess(m_szTextData))
            {
                return SendDDSFolderData(DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }

            // The builder's initial capacity is a starting size only; EnumFolder may grow it.
            StringBuilder sbS = new StringBuilder(64000);
            sbS.Append("DDSServer=" + m_szComputerName + "\n");
            UInt32 ret = m_BackupDataManager.EnumFolder(m_szTextData, ref sbS);
            sbS.Append("\n");

            // A non-zero EnumFolder result sends no text: 170 maps to AUTH_FAILED, and anything
            // else to the code cast from -8.
            if (ret == 0)
            {
                if (_loggedInAdmin)
                {
                    bContinue = SendDDSFolderData(DDSErrors.DDSERROR.DDSERROR_SUCCESS, EncryptString(sbS.ToString(), m_PasswordKey, m_PasswordIV));
                }
                else
                {
                    bContinue = SendDDSFolderData(DDSErrors.DDSERROR.DDSERROR_SUCCESS, sbS.ToString());
                }
            }
            else
            {
                DDSErrors.DDSERROR error = (DDSErrors.DDSERROR)(-8);
                if (ret == 170)
                {
                    error = DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                }

                bContinue = SendDDSFolderData(error, "");
            }

            return bContinue;
        }

        /// <summary>
        /// Encodes the text as UTF-16 into m_byteInMemoryTxData and sends a FolderInfoResponse
        /// header. lDataSize is the byte length on success or the error code otherwise. The payload
        /// follows only after the header has been written; "ab" becomes 4 bytes.
        /// </summary>
        protected bool SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR error, string szFolderData)
        {
            bool ret = false;

            try
            {
                m_byteInMemoryTxData = Encoding.Unicode.GetBytes(szFolderData);

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FolderInfoResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                // On success the header carries the byte count, which is how HandleSendCallback's
                // IsError test knows a payload follows.
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendStoreBackupOK: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Fetches stored security data for the FN and BT fields. Result 0 maps to SUCCESS, 170 to
        /// AUTH_FAILED, 2 or 3 to NOT_FOUND and 5 to INVALID_PARAM. Anything else, or missing
        /// fields, sends the code cast from -8.
        /// </summary>
        private bool HandleDDSFileSDRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFileSDBinaryData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED);
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            string szDDSPathname = "";
            string szBackupDate = "";
            DDSErrorLib.DDSErrors.DDSERROR error = (DDSErrorLib.DDSErrors.DDSERROR)(-8);

            if (GetRestoreInfo(m_szTextData, ref szDDSPathname, ref szBackupDate))
            {
                object objSD = null;

                UInt32 iSuccess = m_BackupDataManager.GetFileSDData(szDDSPathname, szBackupDate, "", out objSD);

                if (iSuccess == 0)
                {
                    // GetFileSDData's object must be a byte array; a different type throws
                    // InvalidCastException, which the receive path turns into a closed connection.
                    m_byteInMemoryTxData = (byte[]) objSD;
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_SUCCESS;
                    bContinue = true;
                }
                else if (iSuccess == 170)
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                }
                else if ((iSuccess == 2) ||
                    (iSuccess == 3))
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_NOT_FOUND;
                }
                else if (iSuccess == 5)
                {
                    error = DDSErrors.DDSERROR.DDSERROR_INVALID_PARAM;
                }
            }

            if (bContinue)
            {
                bContinue = SendDDSFileSDBinaryData(error);
            }
            else
            {
                bContinue = SendDDSFileSDBinaryData(error);
            }

            return bContinue;
        }
        
        /// <summary>
        /// On success lDataSize is the length of m_byteInMemoryTxData, which HandleDDSFileSDRequest
        /// must already have filled; the FileSDResponse branch then streams it.
        /// </summary>
        protected bool SendDDSFileSDBinaryData(DDSErrorLib.DDSErrors.DDSERROR error)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FileSDResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendDDSFileSDBinaryData: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Sends the restore header with lTotalStreamLength as lDataSize on success. It also primes
        /// the stream counters so HandleSendCallback can stream that many bytes from the wrapper.
        /// </summary>
        protected bool SendDDSFileBinaryData(DDSErrorLib.DDSErrors.DDSERROR error, long lLBXStreamLength, long lTotalStreamLength)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FileRestoreResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = lTotalStreamLength;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                // The stream counters are reset here, since the restore stream follows the header
                // only through HandleSendCallback.
                m_lTotalBytesInStreamTxed = 0;
                m_lTotalBytesInStreamToTx = lTotalStreamLength;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendStoreBackupOK: " + e.ToString());
            }

            return ret;
        }
        
        /// <summary>
        /// Restores a stored file named by FN and BT. GetFileStreamData produces a temp file and a
        /// handle; the temp file is opened for reading through CryptoStreamWrapper, and the handle
        /// is closed unless it is -1. Failures to open map FileNotFound and DirectoryNotFound to
        /// NOT_FOUND; manager results map as in the security data request. A successful restore
        /// bumps the shared restore stats.
        /// </summary>
        private bool HandleDDSFileRestoreRequest()
        {
            if (!m_bLicenseOK)
            {
                // send SendDDSFileBinary data
                return SendDDSFileBinaryData(DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, 0, 0);
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            string szDDSPathname = "";
            string szBackupDate = "";
            DDSErrorLib.DDSErrors.DDSERROR error = (DDSErrorLib.DDSErrors.DDSERROR)(-8);

            UInt64 uiLBXStreamRead = 0;
            UInt64 uiTotalStreamLength = 0;

            if (GetRestoreInfo(m_szTextData, ref szDDSPathname, ref szBackupDate))
            {
                string szTempFile = "";
                
                UInt64 lengthToRead = 0;
                IntPtr hFile = IntPtr.Zero;
                UInt32 iSuccess = m_BackupDataManager.GetFileStreamData(szDDSPathname, szBackupDate, "FileData", out szTempFile, out lengthToRead, out uiLBXStreamRead, out uiTotalStreamLength, out hFile);

                if (iSuccess == 0)
                {
                    try
                    {
                        // The wrapper stays open after this method returns; HandleSendCallback
                        // reads its stream chunk by chunk, and Finish closes it.
                        m_CryptoStreamWrapper = new CryptoStreamWrapper(szTempFile, 0, FileMode.Open, FileAccess.Read);
                        if (hFile.ToInt32() != -1)
                        {
                            Win32.CloseHandle(hFile);
                            hFile = new IntPtr(-1);
                        }
                        bContinue = true;
                        error = DDSErrors.DDSERROR.DDSERROR_SUCCESS;
                    }
                    catch (FileNotFoundException)
                    {
                        error = DDSErrors.DDSERROR.DDSERROR_NOT_FOUND;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        error = DDSErrors.DDSERROR.DDSERROR_NOT_FOUND;
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.ToString());
                        error = (DDSErrorLib.DDSErrors.DDSERROR)(-8);
                    }
                }
                else if (iSuccess == 170)
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                }
                else if ((iSuccess == 2) ||
                         (iSuccess == 3))
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_NOT_FOUND;
                }
                else if (iSuccess == 5)
                {
                    error = DDSErrors.DDSERROR.DDSERROR_INVALID_PARAM;
                }
            }

            if (bContinue)
            {
                // The header's length is the wrapper's restored file length, which must match what
                // its stream will deliver; a shortfall makes the chunk read throw.
                bContinue = SendDDSFileBinaryData(error, (long)uiLBXStreamRead, m_CryptoStreamWrapper.m_fRestoredFile.Length);

                // Update statistics
                DateTime dtNow = DateTime.Now;

                m_Stats.AddStat("TotalRestores", 1);
                m_Stats.SetStat("LastRestoreTime", dtNow.ToShortDateString() + " " + dtNow.ToShortTimeString());
            }
            else
            {
                bContinue = SendDDSFileBinaryData(error, 0, 0);
            }

            return bContinue;
        }

        /// <summary>
        /// Splits on '\n' and takes each line's key up to its first '=', so "FN=a=b" yields the
        /// value "a=b". "FN" sets the path and "BT" the backup time. It succeeds when exactly two
        /// recognised keys were seen, duplicates included: "FN=a\nBT=b" succeeds, while "FN=a" or
        /// "FN=a\nFN=b\nBT=c" does not.
        /// </summary>
        private bool GetRestoreInfo(string szRawData, ref string szDDSPathname, ref string szBackupDate)
        {
            int iDataCount = 0;
            char[] chSeparators = {'\n'};
            string[] sParams;

            sParams = szRawData.Split(chSeparators);
            for (int i = 0; i != sParams.Length; i++)
            {
                // Lines without '=' are ignored, as are unknown keys.
                int iDelimiter = sParams[i].IndexOf('=');
                if (iDelimiter != -1)
                {
                    string szID;
                    string szValue;
                    
                    szID = sParams[i].Substring(0, (int)iDelimiter);
                    szValue = sParams[i].Substring((int)(iDelimiter+1));
                    
                    if (szID == "FN")
                    {
                        szDDSPathname = szValue;
                        iDataCount++;
                    }
                    else if (szID == "BT")
                    {
                        szBackupDate = szValue;
                        iDataCount++;
                    }
                }
            }

            return (iDataCount == 2);
        }

        /// <summary>
        /// Deletes a stored file named by FN and BT, recycling it when R is "1". Only results 0
        /// (SUCCESS) and 170 (AUTH_FAILED) are mapped. Every other outcome, including missing
        /// fields, replies with the code cast from -8.
        /// </summary>
        private bool HandleDDSFileDeleteRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFileDeleteResponse(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED);
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            string szDDSPathname = "";
            string szBackupDate = "";

            bool bRecycle = true;

            DDSErrorLib.DDSErrors.DDSERROR error = (DDSErrorLib.DDSErrors.DDSERROR)(-8);

            if (GetDeleteInfo(m_szTextData, ref szDDSPathname, ref szBackupDate, ref bRecycle))
            {
                UInt32 iSuccess = m_BackupDataManager.DeleteFile(szDDSPathname, szBackupDate, bRecycle);

                if (iSuccess == 0)
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_SUCCESS;
                    bContinue = true;
                }
                else if (iSuccess == 170)
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                }
            }

            if (bContinue)
            {
                bContinue = SendDDSFileDeleteResponse(error);
            }
            else
            {
                bContinue = SendDDSFileDeleteResponse(error);
            }

            return bContinue;
        }

        /// <summary>
        /// Like GetRestoreInfo, with a third key R where only "1" means true and any other value
        /// sets false. Requires exactly three recognised keys.
        /// </summary>
        private bool GetDeleteInfo(string szRawData, ref string szDDSPathname, ref string szBackupDate, ref bool bRecycle)
        {
            int iDataCount = 0;
            char[] chSeparators = { '\n' };
            string[] sParams;

            sParams = szRawData.Split(chSeparators);
            for (int i = 0; i != sParams.Length; i++)
            {
                int iDelimiter = sParams[i].IndexOf('=');
                if (iDelimiter != -1)
                {
                    string szID;
                    string szValue;

                    szID = sParams[i].Substring(0, (int)iDelimiter);
                    szValue = sParams[i].Substring((int)(iDelimiter + 1));

                    if (szID == "FN")
                    {
                        szDDSPathname = szValue;
                        iDataCount++;
                    }
                    else if (szID == "BT")
                    {
                        szBackupDate = szValue;
                        iDataCount++;
                    }
                    else if (szID == "R")
                    {
                        bRecycle = (szValue == "1");
                        iDataCount++;
                    }
                }
            }

            return (iDataCount == 3);
        }

        protected bool SendDDSFileDeleteResponse(DDSErrorLib.DDSErrors.DDSERROR error)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FileDeleteResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)error;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendDDSFileDeleteResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Deletes a DDS folder named by FN. Non-zero results other than 170 map to INVALID_PARAM,
        /// and a missing FN leaves the code cast from -8.
        /// </summary>
        private bool HandleDDSFolderDeleteRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderDeleteResponse(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED);
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            string szDDSPathname = "";

            DDSErrorLib.DDSErrors.DDSERROR error = (DDSErrorLib.DDSErrors.DDSERROR)(-8);

            if (GetFolderDeleteInfo(m_szTextData, ref szDDSPathname))
            {
                UInt32 iSuccess = m_BackupDataManager.DeleteFolder(szDDSPathname);

                if (iSuccess == 0)
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_SUCCESS;
                    bContinue = true;
                }
                else if (iSuccess == 170)
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                }
                else
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_INVALID_PARAM;
                }
            }

            if (bContinue)
            {
                bContinue = SendDDSFolderDeleteResponse(error);
            }
            else
            {
                bContinue = SendDDSFolderDeleteResponse(error);
            }

            return bContinue;
        }

        /// <summary>
        /// Requires exactly one FN line; a second FN line makes it fail.
        /// </summary>
        private bool GetFolderDeleteInfo(string szRawData, ref string szDDSPath)
        {
            int iDataCount = 0;
            char[] chSeparators = { '\n' };
            string[] sParams;

            sParams = szRawData.Split(chSeparators);
            for (int i = 0; i != sParams.Length; i++)
            {
                int iDelimiter = sParams[i].IndexOf('=');
                if (iDelimiter != -1)
                {
                    string szID;
                    string szValue;

                    szID = sParams[i].Substring(0, (int)iDelimiter);
                    szValue = sParams[i].Substring((int)(iDelimiter + 1));

                    if (szID == "FN")
                    {
                        szDDSPath = szValue;
                        iDataCount++;
                    }
                }
            }

            return (iDataCount == 1);
        }

        /// <summary>
        /// Header-only reply; HandleSendCallback finishes once it has been written.
        /// </summary>
        protected bool SendDDSFolderDeleteResponse(DDSErrorLib.DDSErrors.DDSERROR error)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FolderDeleteResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)error;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendDDSFolderDeleteResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Sends a FileExistsResponse whose lDataSize is the sum of both stream lengths. Its extra
        /// data carries the diff length and version: DiffStreamLengthHeaderString + length + ";" +
        /// VersionHeaderString + version. For a 5000-byte definition, a diff length of 0 and
        /// version 3, lDataSize is 5000 and the middle of that string reads "0;". The stream
        /// counters are set so the definition stream follows from m_CryptoStreamWrapper.
        /// </summary>
        protected bool SendDDSDefinitionBinaryData(DDSErrorLib.DDSErrors.DDSERROR error, long lDefStreamLength, long lDiffDefStreamLength, int iVersion)
        {
            long dataLength = lDefStreamLength + lDiffDefStreamLength;

            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FileExistsResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = dataLength;

                // The extra data must be in the header before serialisation, because it goes out
                // with the header bytes.
                string szTemp = string.Format("{0}{1};{2}{3}",
                    DiffStreamLengthHeaderString,
                    lDiffDefStreamLength.ToString(),
                    VersionHeaderString,
                    iVersion.ToString());

                currentMsgHeader.szExtraData = szTemp;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                // reset msg header. Probably don't need to do this, but it feels safer
                // if we empty out any risk of the now-invalid szExtraData state.
                currentMsgHeader.szExtraData = "";

                // Extra data was cleared just above, after serialisation, so the reused header
                // does not carry it into later replies.
                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                m_lTotalBytesInStreamTxed = 0;
                m_lTotalBytesInStreamToTx = dataLength;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendStoreBackupOK: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Checks one file described by FN, MT, OS and SI. Result 0 replies NOT_PRESENT. Result 80
        /// with a known status opens the stored definition stream, decrypted with m_Key/m_IV, and
        /// replies FILE_CHANGED followed by that stream. Results 170 and 2 map to AUTH_FAILED and
        /// NOT_FOUND; anything else, or unparsable text, keeps INVALID_CLIENTREQUESTMESSAGE.
        /// </summary>
        private bool HandleDDSFileExistsRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFileExistsResponse(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED);
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            string szDDSPathname = "";
            string szModifiedDate = "";
            string szLargeOriginalFileSize = "";

            UInt32 uiSetID = 0;

            int status = -1;
            UInt64 definitionStreamLength = 0;
            UInt64 diffDefinitionStreamLength = 0;

            DDSErrorLib.DDSErrors.DDSERROR error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_INVALID_CLIENTREQUESTMESSAGE;

            if (GetExistsInfo(m_szTextData, ref szDDSPathname, ref szModifiedDate, ref szLargeOriginalFileSize, ref uiSetID))
            {
                string szDefName;
                // A set ID of 0 selects the new format in DoesFileExist.
                bool bNewFormat = (uiSetID == 0);
                UInt32 iSuccess = m_BackupDataManager.DoesFileExist(szDDSPathname, szModifiedDate, szLargeOriginalFileSize, uiSetID, bNewFormat, out status, out szDefName);

                if (iSuccess == 0)
                {
                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_NOT_PRESENT;
                    bContinue = true;
                }
                else if ((iSuccess == 80) && (status != -1))
                {
                    // get the binary definition
                    string szTempFile = "";
                    UInt64 lengthToRead;
                    IntPtr hFile = IntPtr.Zero;
                    m_BackupDataManager.GetDEFFileStreamData(szDDSPathname, szDefName, "FileData", out szTempFile, out lengthToRead, out definitionStreamLength, out diffDefinitionStreamLength, out hFile);
                    // The wrapper reads from the handle, starting at the offset returned as
                    // lengthToRead; HandleSendCallback later streams it as the DEF data.
                    m_CryptoStreamWrapper = new CryptoStreamWrapper(hFile, (long)lengthToRead, m_rijn.CreateDecryptor(m_Key, m_IV), FileAccess.Read);

                    error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_FILE_CHANGED;
                    bContinue = true;
                }
                else
                {
                    if (iSuccess == 170)
                    {
                        error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                    }
                    else if (iSuccess == 2)
                    {
                        error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_NOT_FOUND;
                    }

                    bContinue = true;
                }
            }

            // Only FILE_CHANGED sends a payload. The length returned in diffDefinitionStreamLength
            // is sent as the definition length, the diff length is sent as 0, and status becomes
            // the version.
            if (error == DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_FILE_CHANGED)
            {
                UInt64 uiNotFilledIn = 0;

                bContinue = SendDDSDefinitionBinaryData(error, (long)diffDefinitionStreamLength, (long)uiNotFilledIn, status);
            }
            else
            {
                bContinue = SendDDSFileExistsResponse(error);
            }

            return bContinue;
        }

        /// <summary>
        /// Checks many files in one request. If extra data is "C", the text is decompressed from
        /// base64; it is then split on tabs and each entry parsed like a single exists request.
        /// Entries with result 0 are left out, and entries that fail to parse are skipped. Once the
        /// license and length checks pass, the reply is SUCCESS, compressed if the request was.
        /// </summary>
        private bool HandleDDSBatchFileExistsRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFileExistsResponse(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED);
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            bool bIsCompressed = false;
            // The flag is read before any Send method overwrites currentMsgHeader, and it also
            // decides whether the reply may be compressed.
            if (currentMsgHeader.szExtraData == "C")
            {
                m_szTextData = CleanRxedStringAndDecompress(m_szTextData);
                bIsCompressed = true;
            }
            else
            {
                m_szTextData = CleanRxedString(m_szTextData);
                bIsCompressed = false;
            }

            string szDDSPathname = "";
            string szModifiedDate = "";
            string szLargeOriginalFileSize = "";

            UInt32 uiSetID = 0;

            int status = -1;

            System.Text.StringBuilder sbStatusResponse = new System.Text.StringBuilder(64 * 1024);

            char[] chSeparators = { '\t' };
            string[] sAllParams;
            // Each tab-separated entry holds its own newline-separated key=value lines.
            sAllParams = m_szTextData.Split(chSeparators);

            for (int iParamsCount = 0; iParamsCount != sAllParams.Length; iParamsCount++)
            {
                if (GetExistsInfo(sAllParams[iParamsCount], ref szDDSPathname, ref szModifiedDate, ref szLargeOriginalFileSize, ref uiSetID))
                {
                    bool bNewFormat = (uiSetID == 0);
                    DDSErrorLib.DDSErrors.DDSERROR errorRes = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_INVALID_CLIENTREQUESTMESSAGE;

                    string szDefName;
                    UInt32 iSuccess = m_BackupDataManager.DoesFileExist(szDDSPathname, szModifiedDate, szLargeOriginalFileSize, uiSetID, bNewFormat, out status, out szDefName);

                    // Result 0 is the only outcome not reported in the response text.
                    if (iSuccess == 0)
                    {
                        errorRes = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_NOT_PRESENT;
                    }
                    else
                    {
                        if (iSuccess == 170)
                        {
                            errorRes = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                        }
                        else if (iSuccess == 2)
                        {
                            errorRes = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_NOT_FOUND;
                        }
                        else if (iSuccess == 80)
                        {
                            errorRes = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_FILE_CHANGED;
                        }
                        else
                        {
                            errorRes = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_UNKNOWN;
                        }

                        // Each line is "path|NAME", with NAME the enum member name, e.g.
                        // "pc1\\f.txt|DDSERROR_FILE_CHANGED" for result 80; lines are joined with
                        // '\n'.
                        if (sbStatusResponse.Length != 0)
                        {
                            sbStatusResponse.Append('\n');
                        }
                        sbStatusResponse.Append(szDDSPathname);
                        sbStatusResponse.Append('|');
                        sbStatusResponse.Append(errorRes.ToString());

                        bContinue = true;
                    }
                }
            }

            // The text passes through EncryptString with the password pair before being sent.
            bContinue = SendDDSBatchFileExistsResponse(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_SUCCESS, EncryptString(sbStatusResponse.ToString(), m_PasswordKey, m_PasswordIV), bIsCompressed);

            return bContinue;
        }

        /// <summary>
        /// Compresses only when asked and the text is longer than
        /// _MinExtraDataSizeBeforeCompressionRequired characters, marking the header's extra data
        /// "C". Otherwise it sends UTF-16 text with empty extra data. szExtraDataLength is set to
        /// the UTF-16 byte length of the flag: 2 for "C", 0 for none.
        /// </summary>
        protected bool SendDDSBatchFileExistsResponse(DDSErrorLib.DDSErrors.DDSERROR error, string szData, bool compressDataIfNecessary)
        {
            bool ret = false;

            try
            {
                if (compressDataIfNecessary && szData != null && szData.Length > _MinExtraDataSizeBeforeCompressionRequired)
                {
                    m_byteInMemoryTxData = CompressStringToByteArray(szData);
                    currentMsgHeader.szExtraData = "C";
                }
                else
                {
                    m_byteInMemoryTxData = Encoding.Unicode.GetBytes(szData);
                    currentMsgHeader.szExtraData = "";
                }

                // The length must match the extra data string, because it tells the client how
                // many extra data bytes follow the header.
                currentMsgHeader.szExtraDataLength = Encoding.Unicode.GetBytes(currentMsgHeader.szExtraData).Length;

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_BatchFileExistsResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendGetServerPolicyResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Needs exactly four recognised keys among FN, MT, OS and SI. SI is parsed as hex, so
        /// "SI=1A" gives 26. A malformed SI value throws inside the try and stops parsing at that
        /// line.
        /// </summary>
        private bool GetExistsInfo(string szRawData, ref string szDDSPathname, ref string szModifiedDate, ref string szLargeOriginalFileSize, ref UInt32 uiSetID)
        {
            int iDataCount = 0;
            
            try
            {
                char[] chSeparators = { '\n' };
                string[] sParams;
                sParams = szRawData.Split(chSeparators);
                for (int i = 0; i != sParams.Length; i++)
                {
                    int iDelimiter = sParams[i].IndexOf('=');
                    if (iDelimiter != -1)
                    {
                        string szID;
                        string szValue;

                        szID = sParams[i].Substring(0, (int)iDelimiter);
                        szValue = sParams[i].Substring((int)(iDelimiter + 1));

                        if (szID == "FN")
                        {
                            szDDSPathname = szValue;
                            iDataCount++;
                        }
                        else if (szID == "MT")
                        {
                            szModifiedDate = szValue;
                            iDataCount++;
                        }

                        else if (szID == "OS")
                        {
                            szLargeOriginalFileSize = szValue;
                            iDataCount++;
                        }
                        else if (szID == "SI")
                        {
                            // NumberStyles.HexNumber accepts digits and letters without a "0x"
                            // prefix.
                            uiSetID = UInt32.Parse(szValue, System.Globalization.NumberStyles.HexNumber);
                            iDataCount ++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
            }

            return (iDataCount == 4);
        }

        /// <summary>
        /// Header-only reply carrying the exists status in lDataSize.
        /// </summary>
        protected bool SendDDSFileExistsResponse(DDSErrorLib.DDSErrors.DDSERROR error)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_FileExistsResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)error;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendDDSFileExistsResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Text must be at least 2 characters. After the terminator is stripped and the text passed
        /// through DecryptString, the first line is compared case-insensitively with the product
        /// key; a mismatch replies INVALID_INSTALLATION. With exactly two lines, the second is
        /// checked as the admin password. Any other line count replies SUCCESS with client rights
        /// only.
        /// </summary>
        private bool HandleServerLoginRequest()
        {
            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 2))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);
            // The password pair used here is the one GenerateNewPasswordCryptoHash replaces after
            // each failed admin login on this connection.
            m_szTextData = DecryptString(m_szTextData, m_PasswordKey, m_PasswordIV);

            char[] chSeparators = { '\n' };
            string[] sAllParams;
            sAllParams = m_szTextData.Split(chSeparators);

            if (sAllParams.Length > 0)
            {
                string szProductKey = sAllParams[0];

                if (string.Compare(szProductKey, this._productKey, true) == 0)
                {
                    // The client flag is set as soon as the key matches, before and regardless of
                    // the password check.
                    _loggedInClient = true;

                    // The second line is ASCII-encoded, hashed by CHGenerator into six words, and
                    // compared as a string with the stored password hash. A match sets the admin
                    // flag and replies SUCCESS; otherwise the reply is INVALID_LOGIN.
                    if (sAllParams.Length == 2)
                    {
                        StringBuilder sb = new StringBuilder();
                        CHGenerator chGen = new CHGenerator();
                        byte[] chClearTextBytes = System.Text.Encoding.ASCII.GetBytes(sAllParams[1]);
	    
                        uint[] results = new uint[6];
                        chGen.GenerateCryptohash(chClearTextBytes, results);
                        chGen.ConvertHashToString(results, sb, false);

                        string szPasswordHash = sb.ToString();

                        if (szPasswordHash == DDSDataInterface.ServerProperties.GetCurrentPasswordHash())
                        {
                            // Username and password match
                            _loggedInAdmin = true;

                            bContinue = SendServerLoginResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS);
                        }
                        else
                        {
                            bContinue = SendServerLoginResponse(DDSErrors.DDSERROR.DDSERROR_INVALID_LOGIN);
                        }
                    }
                    else
                    {
                        bContinue = SendServerLoginResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS);
                    }
                }
                else
                {
                    // Product key does not match
                    bContinue = SendServerLoginResponse(DDSErrors.DDSERROR.DDSERROR_INVALID_INSTALLATION);
                }
            }
            else
            {
                bContinue = SendServerLoginResponse(DDSErrors.DDSERROR.DDSERROR_INVALID_CLIENTREQUESTMESSAGE);
            }

            return bContinue;
        }
       
        /// <summary>
        /// Derives a new password key and IV from the seed. The seed's decimal text (for -42,
        /// "-42") is hashed; characters 0 to 15 of the hash string become the key bytes and
        /// characters 16 to 31 the IV bytes, each character cast to a byte. The hash string must
        /// have at least 32 characters and both arrays at least 16 bytes.
        /// </summary>
        protected void GenerateNewPasswordCryptoHash(long lSeed)
        {
            StringBuilder sb = new StringBuilder();
            CHGenerator chGen = new CHGenerator();

            byte[] chClearTextBytes = System.Text.Encoding.ASCII.GetBytes(lSeed.ToString());

            uint[] results = new uint[6];
            chGen.GenerateCryptohash(chClearTextBytes, results);
            chGen.ConvertHashToString(results, sb, false);

            string szPasswordHash = sb.ToString();

            // Only the low byte of each character is kept by the cast.
            for (int i = 0; i != 16; i++)
            {
                m_PasswordKey[i] = (byte)szPasswordHash[i];
            }

            for (int i = 0; i != 16; i++)
            {
                m_PasswordIV[i] = (byte)szPasswordHash[i + 16];
            }
        }

        /// <summary>
        /// Sends the login result. For INVALID_LOGIN the code is replaced by a random negative
        /// value from -1 to -(int.MaxValue - 1); if Next returns 41, the value is -42. The same
        /// value seeds GenerateNewPasswordCryptoHash, so the password pair used afterwards on this
        /// connection is derived from the number sent in this header.
        /// </summary>
        protected bool SendServerLoginResponse(DDSErrorLib.DDSErrors.DDSERROR error)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_ServerLoginResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)error;

                if (error == DDSErrors.DDSERROR.DDSERROR_INVALID_LOGIN)
                {
                    if (m_randomNumbers == null)
                    {
                        m_randomNumbers = new Random();
                    }
                    // Next(int.MaxValue - 1) returns 0 to int.MaxValue - 2; adding 1 and negating
                    // keeps the result non-zero and negative.
                    currentMsgHeader.lDataSize = m_randomNumbers.Next(int.MaxValue - 1);
                    currentMsgHeader.lDataSize++;
                    currentMsgHeader.lDataSize *= -1;

                    // The pair is replaced before the header is written, so any later call using
                    // the password pair already sees the new values.
                    GenerateNewPasswordCryptoHash(currentMsgHeader.lDataSize);
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendDDSServerLoginResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Looks up object data for the request text through DDSObjectData bound to this computer's
        /// name. Admins receive the text through EncryptString; others receive it as built. Errors
        /// from GetObjectData are sent in lDataSize with no payload.
        /// </summary>
        private bool HandleGetObjectInfoRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            StringBuilder sbS = new StringBuilder(64000);

            // A new DDSObjectData is created for each request; nothing is cached between requests.
            DDSObjectData objectData = new DDSObjectData(m_szComputerName);

            DDSErrorLib.DDSErrors.DDSERROR error = objectData.GetObjectData(m_szTextData, ref sbS);

            if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
            {
                if (_loggedInAdmin)
                {
                    bContinue = SendGetObjectInfoResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS, EncryptString(sbS.ToString(), m_PasswordKey, m_PasswordIV));
                }
                else
                {
                    bContinue = SendGetObjectInfoResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS, sbS.ToString());
                }
            }
            else
            {
                bContinue = SendGetObjectInfoResponse(error, "");
            }

            return bContinue;
        }

        /// <summary>
        /// Same layout as SendDDSFolderData, but with the GetObjectInfoResponse type, whose
        /// HandleSendCallback branch streams the payload as GetObjectInfoResponse_DataSend.
        /// </summary>
        protected bool SendGetObjectInfoResponse(DDSErrorLib.DDSErrors.DDSERROR error, string szFolderData)
        {
            bool ret = false;

            try
            {
                m_byteInMemoryTxData = Encoding.Unicode.GetBytes(szFolderData);

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSClient_GetObjectInfoResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendStoreBackupOK: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Handled like HandleGetObjectInfoRequest, but using GetChildObjectData and limited to
        /// admins.
        /// </summary>
        private bool HandleGetChildObjectInfoRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            // Non-admins get AUTH_DENIED on this request's own response type, not on the folder
            // response.
            if (!_loggedInAdmin)
            {
                return SendGetChildObjectInfoResponse(DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }


            StringBuilder sbS = new StringBuilder(64000);

            DDSObjectData objectData = new DDSObjectData(m_szComputerName);

            DDSErrorLib.DDSErrors.DDSERROR error = objectData.GetChildObjectData(m_szTextData, ref sbS);

            if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
            {
                if (_loggedInAdmin)
                {
                    bContinue = SendGetChildObjectInfoResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS, EncryptString(sbS.ToString(), m_PasswordKey, m_PasswordIV));
                }
                else
                {
                    bContinue = SendGetChildObjectInfoResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS, sbS.ToString());
                }
            }
            else
            {
                bContinue = SendGetChildObjectInfoResponse(error, "");
            }

            return bContinue;
        }

        /// <summary>
        /// Same layout as SendDDSFolderData, with the GetChildObjectInfoResponse type and its
        /// DataSend branch.
        /// </summary>
        protected bool SendGetChildObjectInfoResponse(DDSErrorLib.DDSErrors.DDSERROR error, string szFolderData)
        {
            bool ret = false;

            try
            {
                m_byteInMemoryTxData = Encoding.Unicode.GetBytes(szFolderData);

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSClient_GetChildObjectInfoResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendStoreBackupOK: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Admin only. Returns event records selected by the request text, passed through
        /// EncryptString on success.
        /// </summary>
        private bool HandleGetEventInfoRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            if (!_loggedInAdmin)
            {
                return SendGetEventInfoResponse(DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }


            StringBuilder sbEvents = new StringBuilder(64000);

            DDSObjectData objectData = new DDSObjectData(m_szComputerName);

            DDSErrorLib.DDSErrors.DDSERROR error = objectData.GetEventRecords(m_szTextData, ref sbEvents);

            if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
            {
                // Errors from GetEventRecords go back in lDataSize with no payload.
                bContinue = SendGetEventInfoResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS, EncryptString(sbEvents.ToString(), m_PasswordKey, m_PasswordIV));
            }
            else
            {
                bContinue = SendGetEventInfoResponse(error, "");
            }

            return bContinue;
        }

        /// <summary>
        /// Same layout as SendDDSFolderData, with the GetEventInfoResponse type and its DataSend
        /// branch.
        /// </summary>
        protected bool SendGetEventInfoResponse(DDSErrorLib.DDSErrors.DDSERROR error, string szFolderData)
        {
            bool ret = false;

            try
            {
                m_byteInMemoryTxData = Encoding.Unicode.GetBytes(szFolderData);

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_GetEventInfoResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendStoreBackupOK: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Adds an object record from the request text. AddObjectRecord's integer goes back
        /// unchanged in lDataSize, and no payload follows.
        /// </summary>
        private bool HandleCreateObjectNodeRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            DDSObjectData objectData = new DDSObjectData(m_szComputerName);

            int iReturn = objectData.AddObjectRecord(m_szTextData);

            // The integer result goes out unchecked; HandleSendCallback finishes after the header
            // either way.
            bContinue = SendCreateObjectNodeResponse(iReturn);

            return bContinue;
        }

        /// <summary>
        /// Header-only reply with the integer in lDataSize.
        /// </summary>
        protected bool SendCreateObjectNodeResponse(int iReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_CreateObjectNodeResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = iReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendCreateObjectNodeResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Updates record fields for any logged-in client. The admin variant below calls
        /// UpdateRecordFields_Admin and requires the admin flag.
        /// </summary>
        private bool HandleSetObjectInfoRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            DDSObjectData objectData = new DDSObjectData(m_szComputerName);

            DDSErrorLib.DDSErrors.DDSERROR errReturn = objectData.UpdateRecordFields(m_szTextData);

            bContinue = SendSetObjectInfoResponse(errReturn);

            return bContinue;
        }

        /// <summary>
        /// Header-only reply carrying UpdateRecordFields' result.
        /// </summary>
        protected bool SendSetObjectInfoResponse(DDSErrorLib.DDSErrors.DDSERROR errReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_SetObjectInfoResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)errReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendSetObjectInfoResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Admin and license checks come before the length check here, so a short request from a
        /// non-admin still gets an AUTH_DENIED reply instead of a closed connection.
        /// </summary>
        private bool HandleSetObjectInfoAdminRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            if (!_loggedInAdmin)
            {
                return SendDDSFolderData(DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }

            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            DDSObjectData objectData = new DDSObjectData(m_szComputerName);

            DDSErrorLib.DDSErrors.DDSERROR errReturn = objectData.UpdateRecordFields_Admin(m_szTextData);

            bContinue = SendSetObjectInfoAdminResponse(errReturn);

            return bContinue;
        }

        /// <summary>
        /// Header-only reply carrying UpdateRecordFields_Admin's result.
        /// </summary>
        protected bool SendSetObjectInfoAdminResponse(DDSErrorLib.DDSErrors.DDSERROR errReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_SetObjectInfoAdminResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)errReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendSetObjectInfoAdminResponse: " + e.ToString());
            }

            return ret;
        }

        // Policy Tunnel
        ////////////////

        private DDSErrors.DDSERROR GetServerPolicy(ref string szPolicy)
        {
            // Reads the whole policy file from the folder named by the windir environment
            // variable. Any failure maps to POLICYFILENOTFOUND and leaves szPolicy unchanged. The
            // reader is closed in finally.
            DDSErrors.DDSERROR ddsRet = DDSErrors.DDSERROR.DDSERROR_SUCCESS;
            string szSystemFolder = Environment.GetEnvironmentVariable("windir");
            StreamReader reader = null;
            try
            {
                // The path is the folder, a backslash and
                // ServerPolicyManager.ServerPolicyFileName; the same path is written by
                // SetServerPolicy.
                reader = new StreamReader(szSystemFolder + "\\" + ServerPolicyManager.ServerPolicyFileName);
                szPolicy = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                ddsRet = DDSErrors.DDSERROR.DDSERROR_POLICYFILENOTFOUND;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return ddsRet;
        }

        private DDSErrors.DDSERROR SetServerPolicy(string szPolicy)
        {
            // Overwrites the policy file at the same path as UTF-8 text. On success it raises the
            // policy changed event before the reply is sent; on failure it returns GENERAL_FAILURE
            // and raises nothing.
            DDSErrors.DDSERROR ddsRet = DDSErrors.DDSERROR.DDSERROR_SUCCESS;
            string szSystemFolder = Environment.GetEnvironmentVariable("windir");
            StreamWriter writer = null;
            try
            {
                // The second argument false replaces the file rather than appending to it.
                writer = new StreamWriter(szSystemFolder + "\\" + ServerPolicyManager.ServerPolicyFileName, false, Encoding.UTF8);
                writer.Write(szPolicy);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                ddsRet = DDSErrors.DDSERROR.DDSERROR_GENERAL_FAILURE;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }

            // Make sure we have successfully updated the server policy
            if (ddsRet == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
            {
                // Send an event to indicate that the server policy has changed.
                m_eventServerPolicyChangedEvent(this, new EventArgs());
            }

            return ddsRet;
        }

        // GetServerPolicy
        private bool HandleGetServerPolicyRequest()
        {
            // Admin only, with a 2-character minimum. The policy text goes back through
            // EncryptString; a read failure sends POLICYFILENOTFOUND with no payload.
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 2))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            if (!_loggedInAdmin)
            {
                return SendGetServerPolicyResponse(DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }


            string szPolicy = "";

            DDSErrorLib.DDSErrors.DDSERROR error = GetServerPolicy(ref szPolicy);

            if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
            {
                bContinue = SendGetServerPolicyResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS, EncryptString(szPolicy, m_PasswordKey, m_PasswordIV));
            }
            else
            {
                bContinue = SendGetServerPolicyResponse(error, "");
            }

            return bContinue;
        }

        /// <summary>
        /// Same layout as SendDDSFolderData, with the GetServerPolicyResponse type and its DataSend
        /// branch.
        /// </summary>
        protected bool SendGetServerPolicyResponse(DDSErrorLib.DDSErrors.DDSERROR error, string szFolderData)
        {
            bool ret = false;

            try
            {
                m_byteInMemoryTxData = Encoding.Unicode.GetBytes(szFolderData);

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_GetServerPolicyResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendGetServerPolicyResponse: " + e.ToString());
            }

            return ret;
        }

        // SetServerPolicy
        private bool HandleSetServerPolicyRequest()
        {
            // Admin only. The whole request text, minus its terminator, becomes the new policy
            // file content.
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            if (!_loggedInAdmin)
            {
                return SendSetServerPolicyResponse(DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED);
            }

            // The event raised inside SetServerPolicy runs before the reply is started.
            DDSErrors.DDSERROR policyResult = SetServerPolicy(m_szTextData);

            bContinue = SendSetServerPolicyResponse(policyResult);

            return bContinue;
        }

        /// <summary>
        /// Header-only reply carrying the write result.
        /// </summary>
        protected bool SendSetServerPolicyResponse(DDSErrorLib.DDSErrors.DDSERROR errReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_SetServerPolicyResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)errReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendSetServerPolicyResponse: " + e.ToString());
            }

            return ret;
        }

        // HandleClientResync
        private bool HandleClientResyncAdminRequest()
        {
            // Admin only: raises the client resync event synchronously, then replies SUCCESS.
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            if (!_loggedInAdmin)
            {
                return SendDDSFolderData(DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 2))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            // An exception thrown by a handler propagates to the receive path, which closes the
            // connection without a reply.
            m_eventClientResyncEvent(this, new EventArgs());

            bContinue = SendClientResyncAdminResponse(DDSErrors.DDSERROR.DDSERROR_SUCCESS);

            return bContinue;
        }
  
        // SendClientResyncResponse
        protected bool SendClientResyncAdminResponse(DDSErrorLib.DDSErrors.DDSERROR errReturn)
        {
            // Header-only reply carrying the resync result.
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_ClientResyncAdminResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)errReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendClientResyncAdminResponse: " + e.ToString());
            }

            return ret;
        }

        // Log to .NET infrastructure

        private bool HandleLogToNetRequest()
        {
            // Adds an event record from the text; AddEventRecord's result is cast straight to
            // DDSERROR for the reply.
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;

            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            DDSObjectData objectData = new DDSObjectData(m_szComputerName);

            // The cast keeps the integer value as it is, whether or not it names an enum member.
            DDSErrorLib.DDSErrors.DDSERROR errReturn = (DDSErrorLib.DDSErrors.DDSERROR)objectData.AddEventRecord(m_szTextData);

            bContinue = SendLogToNetResponse(errReturn);

            return bContinue;
        }
        
        /// <summary>
        /// Header-only reply carrying the event record result.
        /// </summary>
        protected bool SendLogToNetResponse(DDSErrorLib.DDSErrors.DDSERROR errReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_LogToNetResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)errReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendSetObjectInfoResponse: " + e.ToString());
            }

            return ret;
        }

//// Backup Set Creation and Commiting
        private bool HandleCreateBackupSetRequest()
        {
            // Creates a backup set. The volume is checked first, so a full volume is refused
            // before the request is parsed. The text must have exactly three lines: two strings
            // and a decimal UInt32. A non-numeric third line throws, which the receive path
            // catches by closing the connection.
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            // Ensure we can actually make a backup - don't unnecessarily consume the PC's processing power :)
            DDSErrors.DDSERROR ddsVolumeStatus = CheckVolumeStatus();

            // Only SUCCESS or VOLUME_NONE_OR_UNKNOWN let the request through; any other status is
            // sent back as the reply.
            if (ddsVolumeStatus != DDSErrors.DDSERROR.DDSERROR_SUCCESS && ddsVolumeStatus != DDSErrors.DDSERROR.DDSERROR_VOLUME_NONE_OR_UNKNOWN)
            {
                return SendDDSFolderData(ddsVolumeStatus, "");
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            char[] chSeparators = { '\n' };
            string[] sParams;
            sParams = m_szTextData.Split(chSeparators);
            if (sParams.Length == 3)
            {
                UInt32 uiSetID;
                // Success replies with the new set ID in lDataSize. Result 170 maps to
                // AUTH_FAILED, 3 to DEVICE_FULL and 183 to the code cast from -32; anything else
                // sends the code cast from -8.
                UInt32 uiResult = m_BackupDataManager.CreateBackupSet(sParams[0], sParams[1], UInt32.Parse(sParams[2]), out uiSetID);
                if (uiResult == 0)
                {
                    System.Diagnostics.Trace.WriteLine("Server CreateBackupSet OK: " + sParams[1]);

                    bContinue = SendCreateBackupSetResponse((int)uiSetID);
                }
                else
                {
                    DDSErrorLib.DDSErrors.DDSERROR error = (DDSErrorLib.DDSErrors.DDSERROR)(-8);
                    if (uiResult == 170)
                    {
                        error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                    }
                    else if (uiResult == 3)
                    {
                        error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_DEVICE_FULL;
                    }
                    else if (uiResult == 183)
                    {
                        error = (DDSErrorLib.DDSErrors.DDSERROR)(-32);
                    }

                    bContinue = SendCreateBackupSetResponse((int)error);
                }
            }
            else
            {
                bContinue = SendCreateBackupSetResponse((int)DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_INVALID_CLIENTREQUESTMESSAGE);
            }

            return bContinue;
        }

        /// <summary>
        /// Maps the shared VolumeStatus stat, compared case-insensitively. "Normal" and "Unknown"
        /// give SUCCESS, "Full" gives VOLUME_FULL, and a missing or other value gives
        /// INVALID_CLIENTREQUESTMESSAGE.
        /// </summary>
        private static DDSErrors.DDSERROR CheckVolumeStatus()
        {
            DDSErrors.DDSERROR ddsVolumeStatus = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_INVALID_CLIENTREQUESTMESSAGE;
            Object oResult = m_Stats.GetStat("VolumeStatus");

            if (oResult != null)
            {
                if (String.Compare(oResult.ToString(), "Normal", true) == 0)
                {
                    ddsVolumeStatus = DDSErrors.DDSERROR.DDSERROR_SUCCESS;
                }
                else if (String.Compare(oResult.ToString(), "Full", true) == 0)
                {
                    ddsVolumeStatus = DDSErrors.DDSERROR.DDSERROR_VOLUME_FULL;
                }
                else if (String.Compare(oResult.ToString(), "Unknown", true) == 0)
                {
                    ddsVolumeStatus = DDSErrors.DDSERROR.DDSERROR_SUCCESS;
                }
            }

            return ddsVolumeStatus;
        }

        /// <summary>
        /// lDataSize carries either the new set ID or an error code.
        /// </summary>
        protected bool SendCreateBackupSetResponse(int iReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_CreateBackupSetResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = iReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendCreateBackupSetResponse: " + e.ToString());
            }

            return ret;
        }


        /// <summary>
        /// Closes a backup set. The text has three or four lines: the first passed through as is, a
        /// decimal set ID, a bool cancel flag, and optional options that are upper-cased. After a
        /// successful close that was not cancelled, the complete or incomplete commit counters are
        /// bumped according to an "INCOMPLETE" option. Results 170 and 3 map to AUTH_FAILED and
        /// DEVICE_FULL; any other failure sends the code cast from -8.
        /// </summary>
        private bool HandleCloseBackupSetRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            char[] chSeparators = { '\n' };
            string[] sParams;
            sParams = m_szTextData.Split(chSeparators);
            // Any other line count replies INVALID_CLIENTREQUESTMESSAGE without touching the set.
            if (sParams.Length == 3 || sParams.Length == 4)
            {
                // bool.Parse accepts "True" or "False" in any case; anything else throws, and the
                // receive path closes the connection. Any volume status other than the zero value
                // and VOLUME_NONE_OR_UNKNOWN then forces a cancel.
                bool bCancel = bool.Parse(sParams[2]);
                DDSErrors.DDSERROR ddsVolumeStatus = CheckVolumeStatus();

                // If there has been any issue with the volume, we can only cancel the set.
                bCancel = bCancel || ((0 != ddsVolumeStatus) && !(DDSErrors.DDSERROR.DDSERROR_VOLUME_NONE_OR_UNKNOWN == ddsVolumeStatus));

                // Options stay empty with three lines. With four, the comparison with "INCOMPLETE"
                // below ignores case anyway.
                string szOptions = "";
                if (sParams.Length == 4)
                {
                    szOptions = sParams[3].ToUpper();
                }

                // The set ID line is parsed as decimal; a malformed value throws in the same way
                // as the bool.
                UInt32 uiResult = m_BackupDataManager.CloseBackupSet(sParams[0], UInt32.Parse(sParams[1]), bCancel, szOptions);
                if (uiResult == 0)
                {
                    // Stats count only commits, never cancels, whether the cancel was asked for or
                    // forced.
                    if (!bCancel)
                    {
                        DateTime dtNow = DateTime.Now;
                        if (String.Compare(szOptions,"INCOMPLETE", true)==0)
                        {
                            m_Stats.AddStat("TotalIncompleteSetsCommitedSinceStart", 1);
                            m_Stats.SetStat("DateLastIncompleteSetCommited", dtNow.ToShortDateString() + " " + dtNow.ToShortTimeString());
                        }
                        else
                        {
                            m_Stats.AddStat("TotalCompleteSetsCommitedSinceStart", 1);
                            m_Stats.SetStat("DateLastCompleteSetCommited", dtNow.ToShortDateString() + " " + dtNow.ToShortTimeString());
                        }

                    }
                    
                    System.Diagnostics.Trace.WriteLine("Server CloseBackupSet OK: " + sParams[1]);

                    // A cancelled close replies with the volume status, which is SUCCESS for a
                    // "Normal" or "Unknown" volume. A commit always replies SUCCESS.
                    DDSErrors.DDSERROR ddsStatusResult = bCancel ? ddsVolumeStatus : DDSErrors.DDSERROR.DDSERROR_SUCCESS;
                    
                    bContinue = SendCloseBackupSetResponse(ddsStatusResult);
                }
                else
                {
                    DDSErrors.DDSERROR error = (DDSErrors.DDSERROR)(-8);
                    if (uiResult == 170)
                    {
                        error = DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                    }
                    else if (uiResult == 3)
                    {
                        error = DDSErrors.DDSERROR.DDSERROR_DEVICE_FULL;
                    }

                    bContinue = SendCloseBackupSetResponse(error);
                }
            }
            else
            {
                bContinue = SendCloseBackupSetResponse(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_INVALID_CLIENTREQUESTMESSAGE);
            }

            return bContinue;
        }

        /// <summary>
        /// Header-only reply carrying the close result.
        /// </summary>
        protected bool SendCloseBackupSetResponse(DDSErrorLib.DDSErrors.DDSERROR ddsReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_CloseBackupSetResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)ddsReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendCloseBackupSetResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Admin only; the first two lines and a bool third line go to FlagDeleteBackupSet. Results
        /// 170, 3, 2 and 183 map to AUTH_FAILED, DEVICE_FULL, NOT_FOUND and the code cast from -32;
        /// anything else sends the code cast from -8.
        /// </summary>
        private bool HandleDeleteBackupSetRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            if (!_loggedInAdmin)
            {
                return SendDDSFolderData(DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 2))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            char[] chSeparators = { '\n' };
            string[] sParams;
            sParams = m_szTextData.Split(chSeparators);
            if (sParams.Length == 3)
            {
                // A third line that bool.Parse rejects throws, and the receive path closes the
                // connection.
                UInt32 uiResult = m_BackupDataManager.FlagDeleteBackupSet(sParams[0], sParams[1], bool.Parse(sParams[2]));

                if (uiResult == 0)
                {
                    System.Diagnostics.Trace.WriteLine("Server DeleteBackupSet OK: " + sParams[0]);

                    bContinue = SendDeleteBackupSetResponse(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_SUCCESS);
                }
                else
                {
                    DDSErrorLib.DDSErrors.DDSERROR error = (DDSErrorLib.DDSErrors.DDSERROR)(-8);
                    if (uiResult == 170)
                    {
                        error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_FAILED;
                    }
                    else if (uiResult == 3)
                    {
                        error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_DEVICE_FULL;
                    }
                    else if (uiResult == 2)
                    {
                        error = DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_NOT_FOUND;
                    }
                    else if (uiResult == 183)
                    {
                        error = (DDSErrorLib.DDSErrors.DDSERROR)(-32);
                    }

                    bContinue = SendDeleteBackupSetResponse(error);
                }
            }
            else
            {
                bContinue = SendDeleteBackupSetResponse(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_INVALID_CLIENTREQUESTMESSAGE);
            }

            return bContinue;

        }
        
        /// <summary>
        /// Header-only reply carrying the delete result.
        /// </summary>
        protected bool SendDeleteBackupSetResponse(DDSErrorLib.DDSErrors.DDSERROR ddsReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = DBackupMsgType.DBackupMsgType_DDSServer_DeleteBackupSetResponse;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)ddsReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendDeleteBackupSetResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Admin only. Refreshes ServerRunningTime from m_dtServerStartTime, then sends the whole
        /// stats XML through EncryptString. An empty XML string replies STATS_NOT_CONFIGURED.
        /// </summary>
        private bool HandleGetGeneralInfoRequest()
        {
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            if (!_loggedInAdmin)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 4))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            // A running time of 1 day, 2 hours, 3 minutes and 4 seconds is stored as "1 days, 2
            // hours, 3 minutes and 4 seconds.".
            TimeSpan ts = DateTime.Now - m_dtServerStartTime;
            m_Stats.SetStat("ServerRunningTime", String.Format("{0:d} days, {1:d} hours, {2:d} minutes and {3:d} seconds.", ts.Days, ts.Hours, ts.Minutes, ts.Seconds));
            // The refreshed running time is set before the XML is produced, so it appears in this
            // reply.
            string szXMLStats = m_Stats.GetStatsXml();

            if (szXMLStats.Length > 0)
            {
                bContinue = SendStringResponse(DBackupMsgType.DBackupMsgType_DDSClient_GetGeneralInfoResponse, DDSErrors.DDSERROR.DDSERROR_SUCCESS, EncryptString(szXMLStats, m_PasswordKey, m_PasswordIV));
            }
            else
            {
                bContinue = SendStringResponse(DBackupMsgType.DBackupMsgType_DDSClient_GetGeneralInfoResponse, DDSErrors.DDSERROR.DDSERROR_STATS_NOT_CONFIGURED, "");
            }

            return bContinue;
        }

// SetServerProperty
        private bool HandleSetServerPropertyRequest()
        {
            // Admin only. Sets one server property through ServerProperties and returns its result
            // as a header-only reply.
            if (!m_bLicenseOK)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_LICENSEKEY_FAILED, "");
            }

            if (!_loggedInAdmin)
            {
                return SendDDSFolderData(DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_AUTH_DENIED, "");
            }

            bool bContinue = false;
            if ((m_szTextData == null) || (m_szTextData.Length < 2))
            {
                return false;
            }

            m_szTextData = CleanRxedString(m_szTextData);

            char[] chSeparators = { '\n' };
            string[] sParams;
            // Splitting at the first newline only lets the value contain newlines:
            // "Name\nline1\nline2" sets property Name to "line1\nline2". Text without a newline
            // replies INVALID_CLIENTREQUESTMESSAGE.
            sParams = m_szTextData.Split(chSeparators, 2); // don't want more than 2
            if (sParams.Length == 2)
            {
                DDSErrorLib.DDSErrors.DDSERROR ddsreturn = DDSDataInterface.ServerProperties.SetServerProperty(sParams[0], sParams[1]);
                bContinue = SendDDSErrorResponse(DBackupMsgType.DBackupMsgType_DDSServer_SetServerPropertyResponse, ddsreturn);
            }
            else
            {
                bContinue = SendDDSErrorResponse(DBackupMsgType.DBackupMsgType_DDSServer_SetServerPropertyResponse, DDSErrors.DDSERROR.DDSERROR_INVALID_CLIENTREQUESTMESSAGE);
            }

            return bContinue;
        }

        /// <summary>
        /// Generic header-only reply of any type, with the code in lDataSize. The type must have a
        /// branch in HandleSendCallback, or nothing re-arms the read after the write completes.
        /// </summary>
        protected bool SendDDSErrorResponse(DBackupMsgType responseType, DDSErrorLib.DDSErrors.DDSERROR ddsReturn)
        {
            bool ret = false;

            try
            {
                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = responseType;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                currentMsgHeader.lDataSize = (int)ddsReturn;

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendDeleteBackupSetResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Generic form of the UTF-16 string replies. General info uses it, and HandleSendCallback
        /// streams that response type as GetGeneralInfoResponse_DataSend.
        /// </summary>
        protected bool SendStringResponse(DBackupMsgType responseType, DDSErrorLib.DDSErrors.DDSERROR error, string szData)
        {
            bool ret = false;

            try
            {
                m_byteInMemoryTxData = Encoding.Unicode.GetBytes(szData);

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = responseType;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendStringResponse: " + e.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Sends the integer as a 4-byte payload in the machine's byte order, with lDataSize 4 on
        /// success. The response type needs a DataSend branch in HandleSendCallback for the payload
        /// to go out.
        /// </summary>
        protected bool SendIntegerResponse(DBackupMsgType responseType, DDSErrorLib.DDSErrors.DDSERROR error, int IntegerData)
        {
            bool ret = false;

            try
            {
                // BitConverter.GetBytes on an int always yields exactly 4 bytes.
                m_byteInMemoryTxData = BitConverter.GetBytes(IntegerData);

                _rxBufferStream.Seek(0, SeekOrigin.Begin);

                currentMsgHeader.szSignature = szDDSMsgSignature;
                currentMsgHeader.msgType = responseType;
                currentMsgHeader.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
                if (error == DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    currentMsgHeader.lDataSize = m_byteInMemoryTxData.Length;
                }
                else
                {
                    currentMsgHeader.lDataSize = (int)error;
                }

                long bytesToSend = MsgHeaderToByteBuffer(_rawBuffer, currentMsgHeader);

                m_lTotalBytesInBufferTxed = 0;
                m_lTotalBytesInBufferToTx = (int)bytesToSend;

                DoBeginWrite(_rawBuffer, 0, (int)bytesToSend, new AsyncCallback(SendCallback), this);
                ret = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("WARNING: Exception in SendIntegerResponse: " + e.ToString());
            }

            return ret;
        }

        private string EncryptString(string szPassword, byte[] rijnKey, byte[] rijnIV)
        {
            return szPassword;
        }

        private string DecryptString(string szEncryptedPassword, byte[] Key, byte[] IV)
        {
            return szEncryptedPassword;
        }

        /// <summary>
        /// Ends one exchange. With bCloseSocket, it closes and drops the stream and raises the
        /// connection closed event once, since later calls see a null stream. In both modes it
        /// closes the crypto wrapper and zip stream, deletes the temp file and clears text and
        /// payload state. With bCloseSocket false it also resets the receive state and starts the
        /// next header read.
        /// </summary>
        private void Finish(bool bCloseSocket)
        {
            try
            {
                // The null check makes repeated closes harmless: the event fires only on the call
                // that actually closes the stream.
                if (bCloseSocket && _stream != null)
                {
                    _stream.Close();
                    _stream = null;

                    // The event runs synchronously, before the wrapper and temp file are released.
                    if (_eventConnectionClosed != null)
                    {
                        _eventConnectionClosed(this, new DDSServerCommsEngineAsyncEvents_ConnectionClosedEventArgs(_remoteEndPoint));
                    }
                }

                try
                {
                    if (m_CryptoStreamWrapper != null)
                    {
                        m_CryptoStreamWrapper.Close();
                        m_CryptoStreamWrapper = null;
                    }
                }
                catch (System.Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                    m_CryptoStreamWrapper = null;
                }

                if (tempFilePathname != null)
                {
                    // File.Delete does not throw when the file is already gone, as after
                    // WriteBinaryDataToDDS moves it. Other delete errors jump to the outer catch,
                    // skipping the zip close, the resets and the next read.
                    File.Delete(tempFilePathname);
                    tempFilePathname = null;
                }

                try
                {
                    if (_zipStream != null)
                    { 
                        _zipStream.Close();
                        _zipStream = null;
                    }
                }
                catch (System.Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                    _zipStream = null;
                }

                // Clears the request text and any partial text, so a new request is not mixed with
                // leftover characters or a carried odd byte.
                m_szTextData = "";
                m_sb.Length = 0;

                m_lCurrentBufferContentLength = 0;            
                m_byteInMemoryTxData = null;


                // Only the keep-open path resets counters and re-arms the read. After a close,
                // _stream is null, and a read here would throw into the outer catch.
                if (!bCloseSocket)
                {
                    currentState = States.State_ReceiveMsgHeader;
                    m_lTotalBytesReceived = 0;
                    _rxBufferStream.Seek(0, System.IO.SeekOrigin.Begin);

                    m_lTotalBytesInBufferTxed = 0;
                    m_lTotalBytesInBufferToTx = 0;

                    // This read starts the next request on the connection and completes in
                    // ReadCallback like the first one.
                    _stream.BeginRead(_rawBuffer, 0, m_iHeaderSizeInBytes, new AsyncCallback(ReadCallback), this);
                }
            }


            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }
    }
}

/*
 * Exposes backup-client operations to callers in other application domains through
 * MarshalByRefObject. Each call becomes a newline-separated text request: a job verb line followed
 * by the caller's data. The request goes over a freshly created IPCClientEndPoint, and the call
 * returns the first response string or a DDSErrors string. Each endpoint is closed in a finally
 * block, so no connection state is kept between calls; the only shared state is the two timeout
 * fields. Delete and restore first run ValidateSecurity on the same endpoint, which fetches the
 * file's security descriptor and checks it against the current thread token before the real job is
 * sent. The backup paths open local files for reading beforehand so that missing or unreadable
 * files are reported without a backup request.
 */
using System;
using System.Web.Services;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using DDSErrorLib;
using System.Collections.Generic;

namespace DDSClientServices
{
    /// <summary>
    /// Deriving from MarshalByRefObject means callers in another application domain reach this
    /// instance by reference through a proxy instead of receiving a copy.
    /// </summary>
    public class DDSClientRemotingServerImpl : MarshalByRefObject
    {

        /// <summary>
        /// Timeout given to IPCSend for requests whose wait does not depend on a file size: 2 * 60
        /// * 1000 = 120,000. The security-descriptor fetch in ValidateSecurity also uses it.
        /// </summary>
        private int _ipcRequestTimeout = 2 * 60 * 1000;
        /// <summary>
        /// Longer timeout, 5 * 60 * 1000 = 300,000, used only by DDSClientCloseNamedBackupSet.
        /// </summary>
        public readonly int _ipcRequestTimeout_CloseNamedBackupSet = 5 * 60 * 1000;

        public DDSClientRemotingServerImpl()
        {
        }

        /// <summary>
        /// Reads the current Windows identity's name into szThreadIdentity and returns true;
        /// szCallerIdentity is left empty on every path. False is returned only if
        /// WindowsIdentity.GetCurrent or reading its Name throws. Some callers stop with an error
        /// string on false, while others ignore the result.
        /// </summary>
        private bool Impersonate(out string szCallerIdentity, out string szThreadIdentity)
        {
            bool bRet = false;
            try
            {
                // Both out parameters are given values before anything that can throw, so they are
                // set even when the lookup below fails.
                szCallerIdentity = "";
                szThreadIdentity = "";

                WindowsIdentity thID = WindowsIdentity.GetCurrent();
                szThreadIdentity = thID.Name;

                bRet = true;
            }
            catch (Exception)
            {
                szCallerIdentity = "";
                szThreadIdentity = "";
            }

            return bRet;
        }

        /// <summary>
        /// Checks that the current thread token may delete the file named by szData, then sends
        /// DELETE_JOB plus szData on the same endpoint. If the check fails, its error string is
        /// returned without sending the delete, and the finally block still closes the endpoint.
        /// </summary>
        public string DDSClientDeleteFile(string szData)
        {
            string szThreadIdentity, szCallerIdentity;
            if (Impersonate(out szCallerIdentity, out szThreadIdentity) == false)
            {
                return "Error - Impersonation failed in DDSCleintDeleteFile";
            }

            // Default result, kept when the server sends a null or empty response array.
            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);

            IPCClientLib.IPCClientEndPoint ipcClient = null;
            try
            {
                ipcClient = new IPCClientLib.IPCClientEndPoint();

                // ValidateSecurity sends GETFILESD_JOB with this same szData, so the descriptor
                // request and the delete request carry identical data.
                DDSErrors.DDSERROR rc = ValidateSecurity(ipcClient, szData, "delete");
                if (rc != DDSErrors.DDSERROR.DDSERR_OK)
                {
                    return DDSErrors.GetErrorString(rc);
                }

                string requestData =
                    "DELETE_JOB\n" +
                    szData;
                // Only the first response string is returned; any further entries are dropped.
                string[] szResponses = ipcClient.IPCSend(requestData, _ipcRequestTimeout);
                if (szResponses != null && szResponses.Length > 0)
                {
                    szRet = szResponses[0];
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the endpoint constructor, is logged and
                // reported as DDSERR_IPCFAILED.
                LBLogger log = new LBLogger("DDSClientDeleteFile");
                log.LogException(e);
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            }
            finally
            {
                if (ipcClient != null)
                {
                    ipcClient.Close();
                }
            }

            return szRet;
        }

        /// <summary>
        /// Sends PREVIEW_JOB when bPreview is true and RESTORE_JOB otherwise, after a read access
        /// check. The IPC timeout comes from a file size carried inside szData rather than a fixed
        /// value.
        /// </summary>
        public string DDSClientRestoreFile(string szData, bool bPreview)
        {
            string szThreadIdentity, szCallerIdentity;
            if (Impersonate(out szCallerIdentity, out szThreadIdentity) == false)
            {
                return "Error - Impersonation failed in DDSCleintDeleteFile";
            }

            IPCClientLib.IPCClientEndPoint ipcClient = null;
            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            try
            {
                ipcClient = new IPCClientLib.IPCClientEndPoint();

                // Read access is required for both preview and restore.
                DDSErrors.DDSERROR rc = ValidateSecurity(ipcClient, szData, "read");
                if (rc != DDSErrors.DDSERROR.DDSERR_OK)
                {
                    return DDSErrors.GetErrorString(rc);
                }

                string requestData;
                if (bPreview == true)
                {
                    requestData = "PREVIEW_JOB\n";
                }else
                {
                    requestData = "RESTORE_JOB\n";
                }
                requestData +=
                    szData;

                char[] delimiter = new char[] { '\n' };
                string[] datafields = requestData.Split(delimiter);
                // The verb is prepended first, so datafields[0] is the verb and datafields[6] is
                // the sixth line of szData. For example, szData of six lines "a" through "f"
                // splits into seven fields, and "f" is parsed as the size. The field is converted
                // with Convert.ToInt64 and turned into a timeout by CalculateTimeoutFromFileSize.
                // A non-numeric value throws and is reported as DDSERR_IPCFAILED by the catch
                // below.
                if (datafields.Length > 6)
                {
                    string[] szResponses = ipcClient.IPCSend(requestData, IPCClientLib.IPCTimeouts.CalculateTimeoutFromFileSize(Convert.ToInt64(datafields[6])));
                    if (szResponses != null && szResponses.Length > 0)
                    {
                        szRet = szResponses[0];
                    }
                }
                else
                {
                    // With fewer than seven fields nothing is sent, and DDSERR_BADREQUESTDATA is
                    // returned.
                    szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_BADREQUESTDATA);
                }
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientDeleteFile");
                log.LogException(e);
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            }
            finally
            {
                if (ipcClient != null)
                {
                    ipcClient.Close();
                }
            }

            return szRet;
        }

        /// <summary>
        /// Expects szData whose first line is a local file path. The file is opened for reading and
        /// closed again only to prove that this process can open it. Open failures map to specific
        /// DDSErrors strings and return before any IPC. BACKUP_JOB plus szData is then sent, with a
        /// timeout derived from the file's length at send time.
        /// </summary>
        public string DDSClientBackupFile(string szData)
        {
            string szThreadIdentity, szCallerIdentity;
            Impersonate(out szCallerIdentity, out szThreadIdentity);

            FileStream afs = null;
            int iPos;
            try
            {
                // Without a newline there is no complete path line, so the request is rejected as
                // DDSERR_BADCALLREQUEST.
                iPos = szData.IndexOf("\n");
                if (iPos != -1)
                {
                    // The stream is never read. The finally block closes it, and it also runs on
                    // each early return below.
                    afs = System.IO.File.Open(szData.Substring(0, iPos), FileMode.Open, FileAccess.Read);
                }
                else
                {
                    Console.WriteLine("ERROR: Bad input data in DDSClientBackupFile.");
                    return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_BADCALLREQUEST);
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                // Each exception type has its own code; FileNotFound and DirectoryNotFound share
                // DDSERR_FILENOTFOUND. The catch for Exception must stay last, because C# rejects
                // a catch that follows a more general one.
                Console.WriteLine(uae.ToString());
                return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_BADCALLREQUEST);
            }
            catch (FileNotFoundException fnfe)
            {
                Console.WriteLine(fnfe.ToString());
                return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_FILENOTFOUND);
            }
            catch (PathTooLongException ptle)
            {
                Console.WriteLine(ptle.ToString());
                return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_FILEPATHTOOLONG);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                Console.WriteLine(dnfe.ToString());
                return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_FILENOTFOUND);
            }
            catch (FileLoadException fle)
            {
                Console.WriteLine(fle.ToString());
                return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_FILEIOERROR);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // Unclassified failures return the exception message prefixed with "Error - "
                // instead of a DDSErrors string.
                return "Error - " + e.Message;
            }
            finally
            {
                if (afs != null)
                {
                    afs.Close();
                    afs = null;
                }
            }

            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            IPCClientLib.IPCClientEndPoint ipcClient = null;

            try
            {
                ipcClient = new IPCClientLib.IPCClientEndPoint();

                string requestData =
                    "BACKUP_JOB\n" +
                    szData;

                char[] delimiter = new char[] { '\n' };
                string[] datafields = requestData.Split(delimiter);
                if (datafields.Length > 1)
                {
                    // datafields[1] is the first line of szData, the path opened above. It is
                    // measured again here, so a file that changes size in between gets a timeout
                    // based on its new length.
                    FileInfo fi = new FileInfo(datafields[1]);

                    string[] szResponses = ipcClient.IPCSend(requestData, IPCClientLib.IPCTimeouts.CalculateTimeoutFromFileSize(fi.Length));
                    if (szResponses != null && szResponses.Length > 0)
                    {
                        szRet = szResponses[0];
                    }
                }
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientDeleteFile");
                log.LogException(e);
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            }
            finally
            {
                if (ipcClient != null)
                {
                    ipcClient.Close();
                }
            }

            return szRet;
        }

        /// <summary>
        /// Forwards szData as CREATEONDEMANDBACKUPSET_JOB with the 120,000 timeout and returns the
        /// first response; no access check is made and the impersonation result is ignored.
        /// </summary>
        public string DDSClientCreateNamedBackupSet(string szData)
        {
            string szThreadIdentity, szCallerIdentity;
            Impersonate(out szCallerIdentity, out szThreadIdentity);

            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            IPCClientLib.IPCClientEndPoint ipcClient = null;

            try
            {
                ipcClient = new IPCClientLib.IPCClientEndPoint();

                string requestData =
                    "CREATEONDEMANDBACKUPSET_JOB\n" +
                    szData;

                string[] szResponses = ipcClient.IPCSend(requestData, _ipcRequestTimeout);
                if (szResponses != null && szResponses.Length > 0)
                {
                    szRet = szResponses[0];
                }
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientDeleteFile");
                log.LogException(e);
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            }
            finally
            {
                if (ipcClient != null)
                {
                    ipcClient.Close();
                }
            }

            return szRet;
        }

        /// <summary>
        /// Follows the same pattern as creating a set, but sends CLOSENAMEDBACKUPSET_JOB and waits
        /// up to the 300,000 timeout.
        /// </summary>
        public string DDSClientCloseNamedBackupSet(string szData)
        {
            string szThreadIdentity, szCallerIdentity;
            Impersonate(out szCallerIdentity, out szThreadIdentity);

            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            IPCClientLib.IPCClientEndPoint ipcClient = null;

            try
            {
                ipcClient = new IPCClientLib.IPCClientEndPoint();

                string requestData =
                    "CLOSENAMEDBACKUPSET_JOB\n" +
                    szData;

                string[] szResponses = ipcClient.IPCSend(requestData, _ipcRequestTimeout_CloseNamedBackupSet);
                if (szResponses != null && szResponses.Length > 0)
                {
                    szRet = szResponses[0];
                }
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientDeleteFile");
                log.LogException(e);
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            }
            finally
            {
                if (ipcClient != null)
                {
                    ipcClient.Close();
                }
            }

            return szRet;
        }

        /// <summary>
        /// Sends ENUM_JOB with szData plus a temp file path as an extra last line. On a non-error
        /// reply, the returned text is the contents of that temp file rather than the reply itself.
        /// </summary>
        public string DDSEnumDDSFolder(string szData)
        {
            string szThreadIdentity, szCallerIdentity;
            if (Impersonate(out szCallerIdentity, out szThreadIdentity) == false)
            {
                return "Error - Impersonation failed in DDSEnumDDSFolder";
            }

            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            IPCClientLib.IPCClientEndPoint ipcClient = null;

            try
            {
                ipcClient = new IPCClientLib.IPCClientEndPoint();

                string szTmpFile;
                try
                {
                    // Path.GetTempFileName creates an empty file as well as naming it. If it
                    // throws, Win32TempFiles.GetTempName is tried as a second source. If both
                    // fail, DDSERR_BADCALLREQUEST is returned without sending anything.
                    szTmpFile = System.IO.Path.GetTempFileName();
                }
                catch (Exception tempEx)
                {
                    LBLogger llog = new LBLogger("Remote Impl");
                    try
                    {
                        llog.LogException(tempEx);
                        if (!Win32TempFiles.GetTempName(out szTmpFile))
                        {
                            llog.Log("Unable to get secondary temp file during client enum request");
                            return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_BADCALLREQUEST);
                        }
                    }
                    catch (Exception f)
                    {
                        llog.LogException(f);
                        return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_BADCALLREQUEST);
                    }
                }

                // The temp path becomes the final line, after every line of szData.
                string requestData =
                    "ENUM_JOB\n" +
                    szData + '\n' +
                    szTmpFile;

                string[] szResponses = ipcClient.IPCSend(requestData, _ipcRequestTimeout);
                if (szResponses != null && szResponses.Length > 0)
                {
                    // An error reply is passed back unchanged; only a non-error reply leads to
                    // reading the temp file.
                    if (!DDSErrors.IsError(szResponses[0]))
                    {
                        szRet = szResponses[0];
                        try
                        {
                            StringBuilder sb = new StringBuilder();
                            using (StreamReader sr = File.OpenText(szTmpFile))
                            {
                                String input;
                                // ReadLine strips line endings, so each line is re-terminated with
                                // '\n'. For example, a file holding "x" and "y" yields "x\ny\n",
                                // and an empty file yields an empty string.
                                while ((input = sr.ReadLine()) != null)
                                {
                                    sb.Append(input);
                                    sb.Append('\n');
                                }
                            }
                            szRet = sb.ToString();

                            // File remove is allowed to fail
                            try
                            {
                                // Deletion comes only after the contents are fully read into the
                                // StringBuilder.
                                System.IO.File.Delete(szTmpFile);
                            }
                            catch (Exception e)
                            {
                                LBLogger olog = new LBLogger("Remote Impl");
                                olog.LogException(e);
                            }
                        }
                        catch (Exception e)
                        {
                            LBLogger log = new LBLogger("Remote Impl");
                            log.LogException(e);
                            // If reading fails, szRet still holds the server reply. That reply is
                            // placed after "-- File:" in the error text, followed by the exception
                            // details.
                            string szFile = szRet;
                            szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
                            szRet = szRet + " -- File: " + szFile;
                            szRet = szRet + " e = " + e.ToString();
                        }
                    }
                    else
                    {
                        szRet = szResponses[0];
                    }
                }
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientDeleteFile");
                log.LogException(e);
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            }
            finally
            {
                if (ipcClient != null)
                {
                    ipcClient.Close();
                }
            }

            return szRet;
        }


        /// <summary>
        /// Sends DELETEFOLDER_JOB with szData and returns the first response. Unlike
        /// DDSClientDeleteFile, it runs no access check and ignores the impersonation result.
        /// </summary>
        public string DDSDeleteDDSFolder(string szData)
        {
            string szThreadIdentity, szCallerIdentity;
            Impersonate(out szCallerIdentity, out szThreadIdentity);

            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            IPCClientLib.IPCClientEndPoint ipcClient = null;

            try
            {
                ipcClient = new IPCClientLib.IPCClientEndPoint();

                string requestData =
                    "DELETEFOLDER_JOB\n" +
                    szData;

                string[] szResponses = ipcClient.IPCSend(requestData, _ipcRequestTimeout);

                if (szResponses != null && szResponses.Length > 0)
                {
                    szRet = szResponses[0];
                }
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientDeleteFile");
                log.LogException(e);
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            }
            finally
            {
                if (ipcClient != null)
                {
                    ipcClient.Close();
                }
            }

            return szRet;
        }

        /// <summary>
        /// Asks the server for the file's security descriptor with GETFILESD_JOB and tests it
        /// against the current thread token with Win32 AccessCheck. Returns DDSERR_OK when access
        /// is granted or the reply is empty. Returns DDSERR_FILEACCESSDENIED when the send fails or
        /// access is denied, and DDSERR_ACCESPARAMS when the token cannot be opened or AccessCheck
        /// fails. A reply of exactly DDS_ERROR_LENGTH bytes is decoded as the server's own error
        /// code.
        /// </summary>
        private DDSErrors.DDSERROR ValidateSecurity(IPCClientLib.IPCClientEndPoint ipcClient, string szData, string szSecType)
        {
            DDSErrors.DDSERROR rc = DDSErrors.DDSERROR.DDSERR_FILEACCESSDENIED;

                uint dwDesiredAccess = 0;

                // Common ACCESS_MASK values for files
                _GENERIC_MAPPING filemapping = new _GENERIC_MAPPING();

                // Mapping that AccessCheck uses to turn generic rights into specific ones; with
                // these values GenericAll covers the read and write bits (0x1 | 0x2 = 0x3).
                filemapping.GenericRead =      0x00000001;
                filemapping.GenericWrite =     0x00000002;
                filemapping.GenericExecute =   0x00000000;
                filemapping.GenericAll =       0x00000003;

                // The three checks run in order and each match overwrites the previous value. A
                // szSecType containing both "read" and "delete" therefore asks only for 0x10, and
                // one matching none asks for 0.
                if (szSecType.IndexOf("read") != -1)
                {
                    dwDesiredAccess = 0x00000001;
                }

                if (szSecType.IndexOf("write") != -1)
                {
                    dwDesiredAccess = 0x00000002;
                }
            
                if (szSecType.IndexOf("delete") != -1)
                {
                    dwDesiredAccess = 0x00000010;
                }

                string requestData =
                        "GETFILESD_JOB\n" +
                        szData;

                byte[] sdbytes = new byte[0];

                // Byte-returning overload; sdbytes is its out parameter. A false return skips all
                // checks and leaves rc at DDSERR_FILEACCESSDENIED.
                bool bRet = ipcClient.IPCSend(requestData, _ipcRequestTimeout, out sdbytes);
                if (bRet == true)
                {
                    // Check to see if there is no security to check -- assume ZERO length is OK
                    if (sdbytes.Length > 0 && sdbytes.Length != DDSErrors.DDS_ERROR_LENGTH)
                    {
                        // GetCurrentThread returns a pseudo-handle for this thread, whose own
                        // token is opened next. If that open fails, the result is
                        // DDSERR_ACCESPARAMS.
                        IntPtr objectHandle = Win32AccessCheck.GetCurrentThread();
                        IntPtr clientToken = IntPtr.Zero;
                        if (Win32AccessCheck.OpenThreadToken(objectHandle, 
                            0x000f0000 | 0x0004 | 0x0002 | 0x0001 | 0x00000008, 
                            true, 
                            out clientToken) == true)
                        {
                            _PRIVILEGE_SET privilegeSet = new _PRIVILEGE_SET();
                            privilegeSet.PrivilegeCount = 0;
                            // An empty privilege set is passed, with its buffer length set to the
                            // size of one structure; AccessCheck takes the length by reference.
                            uint dwPrivilegeSetLength = (uint)Marshal.SizeOf(privilegeSet);
                            uint dwGrantedAccess = 0;
                            int dwAccessStatus = 0;

                            unsafe {
                                // fixed pins sdbytes so the garbage collector cannot move the
                                // array while AccessCheck reads the descriptor through the
                                // pointer.
                                fixed (byte* ptr_sd = sdbytes)
                                {
                                    if (Win32AccessCheck.AccessCheck(
                                        ptr_sd,
                                        clientToken,
                                        dwDesiredAccess,
                                        ref filemapping,
                                        ref privilegeSet,
                                        ref dwPrivilegeSetLength,
                                        ref dwGrantedAccess,
                                        out dwAccessStatus) == false)
                                    {
                                        int err = Win32AccessCheck.GetLastError();
                                        rc = DDSErrors.DDSERROR.DDSERR_ACCESPARAMS;
                                    }
                                    else
                                    {
                                        // A successful call can still deny access; only a nonzero
                                        // dwAccessStatus counts as granted.
                                        if (dwAccessStatus != 0)
                                        {
                                            rc = DDSErrors.DDSERROR.DDSERR_OK;
                                        }
                                        else
                                        {
                                            rc = DDSErrors.DDSERROR.DDSERR_FILEACCESSDENIED;
                                        }
                                    }
                                }
                            }


                            // The token handle is closed whichever result AccessCheck returned.
                            Win32AccessCheck.CloseHandle(clientToken);
                        }
                        else
                        {
                            rc = DDSErrors.DDSERROR.DDSERR_ACCESPARAMS;
                        }
                    }
                    else if (sdbytes.Length == 0)
                    {
                        // No sd is OK
                        rc = DDSErrors.DDSERROR.DDSERR_OK;
                    }
                    else
                    {
                        // Rebuilds the error code from the first DDS_ERROR_LENGTH bytes, with
                        // sdbytes[0] as the least significant byte. The loop walks from the last
                        // index down, ORs each byte in, and shifts left 8 except after index 0.
                        // For four bytes 05 01 00 00, the value is 0 after index 3, 0 after index
                        // 2, 0x100 after index 1, and 0x105 = 261 after index 0.
                        uint szErr = 0;
                        for (int i = (DDSErrors.DDS_ERROR_LENGTH-1); i >= 0; --i)
                        {
                            uint t = sdbytes[i];
                            szErr |= t & 0xff;
                            if (i != 0)
                            {
                                szErr <<= 8;
                            }
                        }
                        // The unsigned value is reinterpreted as int without an overflow check, so
                        // a high top byte gives a negative enum value.
                        int errValue = unchecked((int)szErr);
                        rc = (DDSErrors.DDSERROR)errValue;
                    }
                }

            return rc;
        }

        /// <summary>
        /// Sends INFO_JOB with the key PrimaryServer and returns the first response. It takes no
        /// input and makes no impersonation call or access check.
        /// </summary>
        public string DDSClientGetPrimaryDDSServer()
        {
            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            IPCClientLib.IPCClientEndPoint ipcClient = null;

            try
            {
                ipcClient = new IPCClientLib.IPCClientEndPoint();

                string requestData =
                    "INFO_JOB\n" +
                    "PrimaryServer";

                string[] szResponses = ipcClient.IPCSend(requestData, _ipcRequestTimeout);
                if (szResponses != null && szResponses.Length > 0)
                {
                    szRet = szResponses[0];
                }
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientDeleteFile");
                log.LogException(e);
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            }
            finally
            {
                if (ipcClient != null)
                {
                    ipcClient.Close();
                }
            }

            return szRet;
        }
        
        /// <summary>
        /// Backups a batch of files in one IPC call to DDService.
        /// </summary>
        /// <param name="requestData">The concatenated file names and labels</param>
        /// <param name="filesNotExisting">list of files which don't exist locally</param>
        /// <returns></returns>
        public string DDSClientBackupFilesBatch(string requestData, out string filesNotExisting)
        {
            // Set first so the out value exists on the early return and when the server reports an
            // error.
            filesNotExisting = "";
            string szThreadIdentity, szCallerIdentity;
            Impersonate(out szCallerIdentity, out szThreadIdentity);
            // At least one newline is required so that datafields[1], the label line, exists
            // below.
            int Pos = requestData.IndexOf("\n");
            if (Pos == -1)
            {
                return DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_BADCALLREQUEST);
            }

            //datafields[0] contains file names that have been concatenated with | delimiter
            //datafields[1] contains label value
            char[] delimiter = new char[] { '\n' };
            string[] datafields = requestData.Split(delimiter);

            //Send the files in datafields[0] only if they exist. Otherwise create error string
            //with file name and error code. Files in errString will then be concatenated with | and sent to server
            string[] dataFileArray = datafields[0].Split("|".ToCharArray());
            List<string> existingFiles = new List<string>();
            List<string> errString = new List<string>();
            // Each path is opened for reading only to test it. Paths that open keep their order;
            // failures are recorded as path|code using the enum member name, e.g.
            // "b.txt|DDSERR_FILENOTFOUND". An empty segment, as in "a||b", cannot be opened and
            // falls to the last catch as DDSERR_IO.
            foreach (string filePath in dataFileArray)
            {
                FileStream afs = null;
                try
                {
                    afs = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read);
                    existingFiles.Add(filePath);
                }
                catch (UnauthorizedAccessException)
                {
                    errString.Add(filePath + "|" + DDSErrors.DDSERROR.DDSERR_BADCALLREQUEST.ToString());
                }
                catch (FileNotFoundException)
                {
                    errString.Add(filePath + "|" + DDSErrors.DDSERROR.DDSERR_FILENOTFOUND.ToString());
                }
                catch (PathTooLongException)
                {
                    errString.Add(filePath + "|" + DDSErrors.DDSERROR.DDSERR_FILEPATHTOOLONG.ToString());
                }
                catch (DirectoryNotFoundException)
                {
                    errString.Add(filePath + "|" + DDSErrors.DDSERROR.DDSERR_FILENOTFOUND.ToString());
                }
                catch (FileLoadException)
                {
                    errString.Add(filePath + "|" + DDSErrors.DDSERROR.DDSERR_FILEIOERROR.ToString());
                }
                catch (Exception)
                {
                    errString.Add(filePath + "|" + DDSErrors.DDSERROR.DDSERR_IO.ToString());
                }
                finally
                {
                    if (afs != null)
                    {
                        afs.Close();
                        afs = null;
                    }
                }
            }
            string szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
            // Only files that opened are sent, joined again with '|' and followed by the label
            // from datafields[1]. Lines after the label are not forwarded.
            if (existingFiles.Count > 0)
            {
                IPCClientLib.IPCClientEndPoint ipcClient = null;

                try
                {
                    ipcClient = new IPCClientLib.IPCClientEndPoint();

                    string BackupBatchLabelData = "BACKUPBATCH_JOB\n" + String.Join("|", existingFiles.ToArray()) + '\n' + datafields[1];
                    string[] szResponses = ipcClient.IPCSend(BackupBatchLabelData, _ipcRequestTimeout);

                    if (szResponses != null && szResponses.Length > 0)
                    {
                        szRet = szResponses[0];
                    }
                }
                catch (Exception e)
                {
                    LBLogger log = new LBLogger("DDSClientDeleteFile");
                    log.LogException(e);
                    szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_IPCFAILED);
                }
                finally
                {
                    if (ipcClient != null)
                    {
                        ipcClient.Close();
                    }
                }
            }
            else
            { // no regular files to backup - send ok response to emulate the successful existence of files
                szRet = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_OK);
            }
            // The result is split between two channels. When szRet is not an error, the DDSERR_OK
            // string is returned and the per-file details go to filesNotExisting. When it is an
            // error, that error string is returned and filesNotExisting stays empty.
            string Ret = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_SOCKETSEND);
            if (!DDSErrors.IsError(szRet))
            {
                // string empty if percision is lacking but status is OK
                if (DDSErrors.IsErrorString(szRet, DDSErrors.DDSERROR.DDSERR_OK)) szRet = "";
                // add a tab between success and error in case of mixed
                if (szRet.Length > 0 && errString.Count > 0) szRet += "\t";
                // Example: the server replies with the OK string and b.txt failed, so szRet
                // becomes "" and then "b.txt|DDSERR_FILENOTFOUND". With any other non-error reply
                // X, the result is X, a tab, then the failures joined by tabs.
                if (errString.Count > 0) szRet += String.Join("\t", errString.ToArray());
                filesNotExisting = szRet;
                Ret = DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_OK);
            }
            else
            {
                Ret = szRet;
            }
            return Ret;
        }
    }
}

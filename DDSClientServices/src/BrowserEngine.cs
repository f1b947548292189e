/*
 * Routes browse, admin and peer requests from this client to the servers held in a
 * DDSClientAliveServers list, which a DDSClientUDPListener shares from construction onward. The
 * constructor first reads a product key from the local-machine registry. Most server methods
 * borrow a NetStream from the list, run one request through a new DDSBrowserCommsEngine, and hand
 * the stream back with ReleaseSocket in a finally block. Several of them answer
 * ERROR_SERVER_LOGIN_REQUIRED by raising LoginRequiredEH for a password, logging in with the
 * product key and password, and retrying until the server stops asking or the handler declines.
 * Methods taking DDSClientPeerRemotingServices only build newline-separated request text and pass
 * the peer's reply back.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using DDSErrorLib;
using DBackupCommsEngine;
using System.Net.Sockets;
using System.Diagnostics;

namespace DDSClientServices
{
    public class BrowserEngine
    {
        /// <summary>
        /// Built in the constructor around m_ddsAliveServers, so the listener and this class work
        /// on the same server list; this class does not use it again.
        /// </summary>
        DDSClientUDPListener m_ddsUDPListener;
        /// <summary>
        /// Shared server list. The stream-based methods take their IPs and streams from it and must
        /// return each stream with ReleaseSocket.
        /// </summary>
        DDSClientAliveServers m_ddsAliveServers = new DDSClientAliveServers();
        /// <summary>
        /// Starts empty. The constructor either fills it from the registry or throws, and each
        /// login request in the retry loops sends it.
        /// </summary>
        String _productKey = "";



        /// <summary>
        /// The registry read runs before the listener is built, so a missing key or value throws
        /// here and no listener is created.
        /// </summary>
        public BrowserEngine()
        {
            InitFromRegistry();
            m_ddsUDPListener = new DDSClientUDPListener(m_ddsAliveServers);            
        }


        /// <summary>
        /// Opens the client settings key under HKEY_LOCAL_MACHINE and copies its ProductKey value
        /// into _productKey. A missing value throws explicitly. A missing key makes OpenSubKey
        /// return null, so the GetValue call throws a NullReferenceException. The catch passes
        /// either exception on to the constructor, and the finally block closes the key whenever it
        /// was opened.
        /// </summary>
        void InitFromRegistry()
        {
            Microsoft.Win32.RegistryKey onlineSettingsKey = null;

            try
            {				
			    string pathname = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
			    // false asks OpenSubKey for read-only access, so the process needs no write rights
			    // on the key.
			    bool bWritable = false; //read only
			    object value = "";

                onlineSettingsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pathname, bWritable);
                value = onlineSettingsKey.GetValue("ProductKey");
                if (null != value)
                {
                    _productKey = value.ToString();
                }
                else
                {
                    throw new Exception("Failed to get ProductKey registry value in BrowserEngine.InitFromRegistry.");
                }
            }
            catch (Exception e)
            {
                // Rethrows so construction fails instead of going on with no product key.
                throw e;
            }
            finally
            {
                // Runs on success and on every throw path. The null check covers a key that was
                // never opened.
                if (null != onlineSettingsKey)
                {
                    onlineSettingsKey.Close();
                    onlineSettingsKey = null;
                }
            }
        }


        /// <summary>
        /// Raised when a server demands a login. The handler receives the attempt number, the
        /// server IP and a seed, sets the password, and returns whether that password should be
        /// tried.
        /// </summary>
        public event ServerLoginRequiredEventHandler LoginRequiredEH;
        /// <summary>
        /// With no subscriber the password is null and false comes back, so each retry loop stops
        /// at the first login-required answer. With a subscriber, its result and password are
        /// passed through unchanged. A subclass can override this to supply passwords without the
        /// event.
        /// </summary>
        protected virtual bool OnServerLoginRequired(int iTryCount, string szServerName, long lHashSeed, out String szPassword)
        {
            bool bOK = false;

            if (LoginRequiredEH != null)
            {
                bOK = LoginRequiredEH(this, iTryCount, szServerName, lHashSeed, out szPassword);
            }
            else
            {
                szPassword = null;
            }
            
            return bOK;
        } 




        /// <summary>
        /// Starts the alive-server list, then seeds it from the server list INI file.
        /// </summary>
        public void Start()
        {
            m_ddsAliveServers.Start();

            //load any servers we had from the ini file, if any.
            m_ddsAliveServers.LoadServersFromDDSServerListINI();
        }


        public void Stop()
        {
            m_ddsAliveServers.Stop();
        }
        

        /// <summary>
        /// Shorthand for the overload below, with friendly names left out.
        /// </summary>
        public bool GetActiveServers(ref String[] ActiveServers)
        {
            return GetActiveServers(ref ActiveServers, false);
        }



        /// <summary>
        /// Fills ActiveServers from the alive-server list. The result comes straight from
        /// GetDDSServers.
        /// </summary>
        public bool GetActiveServers(ref String[] ActiveServers, bool includeFriendlyNames)
        {
            return m_ddsAliveServers.GetDDSServers(ref ActiveServers, includeFriendlyNames);
                        
        } //GetActiveServers()



        /// <summary>
        /// Reloads servers from the INI file, the same load Start performs after starting the list.
        /// </summary>
        public bool Refresh()
        {
            return m_ddsAliveServers.LoadServersFromDDSServerListINI();
        }






        /*******************************************************************************
         * NAME:		    GetDDSFolderData()
         * DESCRIPTION:	    Get the contents of the DDS folder specified from each of 
         *				    our contactable DDS servers.
         * RETURNS:	        The data is specified in the map with the key specified as 
         *                  the string representation of the IP address the server was 
         *                  contacted from, and the value being the returned string of 
                            contents data.  If empty, the calling application can assume
                            the DDS server is not active.
         *******************************************************************************/
        public System.Collections.Hashtable
        GetDDSFolderData(String szFullFolderPath)
        { 
            // Keyed by the contacted IP. A later server reporting the same IP overwrites the
            // earlier entry.
            System.Collections.Hashtable ht = new System.Collections.Hashtable(100);
            // One builder is reused for all servers and emptied after each server's entry is
            // stored.
            StringBuilder sbData = new StringBuilder();

            try
            {
                int iAliveServerIndex = 0;
                String sContactedIP = "";
                String sContactedFriendlyName = "";
                NetStream netStream = null;
                // The index goes by ref so each call resumes from where the last one stopped. Each
                // true result brings back the next server's IP, friendly name and an open stream,
                // and false ends the loop.
                while (m_ddsAliveServers.GetNextServerSocket(ref iAliveServerIndex, ref sContactedIP, ref sContactedFriendlyName, ref netStream))//server responding to UDP query
                {
                    sbData.Append("IP=");
                    sbData.Append(netStream.IP);
                    sbData.Append("\n");
                    sbData.Append("ServerFriendlyName=");
                    sbData.Append(sContactedFriendlyName); //eg. 'server name' or 'Primary'
                    sbData.Append("\n");

                    // Counts login prompts for this server only. It restarts at zero for the next
                    // server.
                    int serverRetryTries = 0;
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    // Starts as DDS_OK. After each login it holds what RequestServerLogin
                    // returned, and its integer value is the seed the next prompt receives.
                    DDSErrors.DDSERROR hashSeed = DDSErrors.DDSERROR.DDS_OK;
                    try
                    {
                    // Repeats the folder request while the server answers login-required. A
                    // declined prompt breaks out; otherwise the password and product key are sent
                    // and the request is tried again. Any other result ends the loop without being
                    // inspected, so the appended text is stored as is.
                    while (browserCommsEngine.GetDDSFolderData(netStream, szFullFolderPath, ref sbData)
                            == DDSErrors.DDSERROR.ERROR_SERVER_LOGIN_REQUIRED)
                    {
                        //respond with the details
                        String serverPass;
                        // The prefix increment makes the first prompt attempt 1, the second 2, and
                        // so on.
                        bool bTakeServerPass = OnServerLoginRequired(++serverRetryTries, sContactedIP, (int)hashSeed, out serverPass);
                        if (!bTakeServerPass)
                            break;

                        hashSeed = browserCommsEngine.RequestServerLogin(netStream, _productKey, serverPass);
                    }
                    }
                    catch (Exception e)
                    {
                        // One server's failure is traced, and the servers that remain are still asked.
                        Trace.WriteLine("GetDDSFolderData: " + e.ToString());
                    }
                    finally
                    {
                    // The stream goes back on every path.
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }

                    // Stored whether or not the request succeeded. A server that returned nothing
                    // still gets an entry holding just its IP and name lines.
                    ht[sContactedIP] = sbData.ToString();
                    // Emptying the shared builder keeps this server's text out of the next
                    // server's entry.
                    sbData.Length = 0;

                }//server responding to UDP query

            }
            catch (Exception e)
            {
                // Errors outside a server's request are only traced. The caller gets the table built
                // so far, and an empty table looks the same as having no active servers.
                Trace.WriteLine("GetDDSFolderData: " + e.ToString());
            }

            return ht;
        } //GetDDSFolderData()





        /*******************************************************************************
         * NAME:		GetNamedServerDDSFolderData()
         * DESCRIPTION: Ask the named server for folder contents
         *
         ****************************************************************************** */
        public string
        GetNamedServerDDSFolderData(String szFullFolderPath, String szNamedServer)
        {
            // Returns empty text when the named server has no stream or anything throws. No login
            // retry is made here, so a login-required answer leaves only what the comms engine
            // appended.
            StringBuilder sbData = new StringBuilder();

            try
            {
                String szIP = "";
                NetStream netStream = null;
                // Looks the server up by name and yields its IP and a stream. false skips the
                // request entirely.
                if (m_ddsAliveServers.GetNamedDDSServerSocket(szNamedServer, ref szIP, ref netStream))//server responding to UDP query
                {
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    try
                    {
                    // The result code is ignored, so only the appended text reaches the caller.
                    browserCommsEngine.GetDDSFolderData(netStream, szFullFolderPath, ref sbData);
                    }
                    finally
                    {
                    // The stream goes back to the list even if the request throws. The exception
                    // is then traced by the outer catch.
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetNamedServerDDSFolderData: " + e.ToString());
            }
            
            return sbData.ToString();
        } //GetNamedServerDDSFolderData()



        
        /*******************************************************************************
         * NAME:		GetPrimaryDDSFolderData()
         * DESCRIPTION: Ask the Primary server for folder contents
         *
         ****************************************************************************** */
        public string
        GetPrimaryDDSFolderData(String szFullFolderPath)
        {
            // Same shape as the named-server request, but the server comes from
            // GetPrimaryDDSServerSocket. Empty text means no primary stream, or a failure.
            StringBuilder sbData = new StringBuilder();

            try
            {
                String szIP = "";
                NetStream netStream = null;
                if (m_ddsAliveServers.GetPrimaryDDSServerSocket(ref szIP, ref netStream))//server responding to UDP query
                {
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    try
                    {
                    browserCommsEngine.GetDDSFolderData(netStream, szFullFolderPath, ref sbData);
                    }
                    finally
                    {
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetPrimaryDDSFolderData: " + e.ToString());
            }

            return sbData.ToString();
        } //GetPrimaryDDSFolderData()




        /*******************************************************************************
         * NAME:		RestoreRemoteFile()
         * DESCRIPTION:	Called for a single file restore request to a remote server
         *
         ******************************************************************************* */
        public bool
        RestoreRemoteFile(DDSClientPeerRemotingServices remotingServices, 
                            String szFullDDSPathname, 
                            String szBackupDate, 
                            String szCreatedTicks, 
                            String szLastModifiedTicks,
                            long fileSizeBytes,
                            String szTargetPathname,
                            bool bPreview,
                            out String szRestoredFilename)
        {
            bool bRet = false;

            // The request starts with an empty line, then the path, backup date, created ticks,
            // modified ticks and size, one per line. A 2048-byte file gives
            // "\n<path>\n<date>\n<created>\n<modified>\n2048".
            String request = "\n"
                                + szFullDDSPathname + "\n"
                                + szBackupDate + "\n"
                                + szCreatedTicks + "\n"
                                + szLastModifiedTicks + "\n"
                                + fileSizeBytes;

            // The target path is added as a seventh line only when it differs from the empty
            // string.
            if (szTargetPathname != "")
            {
                request = request + "\n" + szTargetPathname;
            }

            // The peer's reply serves both as the restored filename and as the error report.
            // DDSErrors.IsError decides which, and the text reaches the caller either way.
            szRestoredFilename = remotingServices.
                                    DDSClientPeerServices_RestoreFile(request,
                                                                        bPreview);

            if (!DDSErrors.IsError(szRestoredFilename))
            {
                bRet = true;
            }

            return bRet;
        } //RestoreRemoteFile()




        /*******************************************************************************
         * NAME:		BackupRemoteFile()
         * DESCRIPTION:	Ask directly for a single file backup
         *
         ******************************************************************************* */
        public bool
        BackupRemoteFile(DDSClientPeerRemotingServices remotingServices,
                            String szBackupDataPathname,
                            uint uiSetID,
                            out String szCompletionData)
        {
            // The request is the pathname line, then the set ID line, ending in a newline; for set
            // 42 it reads "<path>\n42\n".
            szCompletionData = remotingServices.DDSClientPeerServices_BackupFile(szBackupDataPathname + 
                                "\n" + 
                                uiSetID + 
                                "\n");

            // True when the reply is not an error string. The reply is returned in both cases.
            return !DDSErrors.IsError(szCompletionData);
        }//BackupRemoteFile()



        /*******************************************************************************
         * NAME:		CreateNamedBackupSet()
         * DESCRIPTION:	Called for a named backup set backup
         *
         ******************************************************************************* */
        public bool
        CreateNamedBackupSet(DDSClientPeerRemotingServices remotingServices, 
                                    string szRequestData,						
                                    out string szCompletionData)
        {
            // The caller's request data is sent untouched, and success is judged only by IsError
            // on the reply.
            szCompletionData = remotingServices.DDSClientPeerServices_CreateNamedBackupSet(szRequestData);

            return !DDSErrors.IsError(szCompletionData);
        }//CreateNamedBackupSet()



        /*******************************************************************************
         * NAME:		CloseNamedBackupSet()
         * DESCRIPTION:	Called to finish a named backup set backup
         *
         ******************************************************************************* */
        public bool
        CloseNamedBackupSet(DDSClientPeerRemotingServices remotingServices,
                                    uint uiSetID, 
                                    bool bCancel,
                                    bool bComplete,
                                    out string szCompletionData)
        {
            string szRequestData;
            string szMethod = bComplete ? "COMPLETE" : "INCOMPLETE";

            // The bool converts to "True" or "False", so set 7, not cancelled, completed gives
            // "7\nFalse\nCOMPLETE".
            szRequestData = uiSetID + "\n" + bCancel + '\n' + szMethod;


            szCompletionData = remotingServices.DDSClientPeerServices_CloseNamedBackupSet(szRequestData);

            // The reply is returned through szCompletionData whether or not IsError flags it.
            return !DDSErrors.IsError(szCompletionData);
        }//CloseNamedBackupSet()




        /*******************************************************************************
         * NAME:		DeleteFile()
         * DESCRIPTION:	Ask a directly for a single file delete
         *
         ******************************************************************************* */
        public String
        DeleteFile(DDSClientPeerRemotingServices remotingServices,
                                String szFullDDSPathname,
                                String szBackupDate,
                                bool bFileVersionsDeletion)
        {
            // Same leading-newline layout as restore: an empty line, then the path, then the date.
            // bFileVersionsDeletion does not go into the request.
            string args = "\n"
                            + szFullDDSPathname
                            + "\n"
                            + szBackupDate;

            // Unlike restore and backup, no IsError check is made; the peer's reply is returned as
            // is.
            String outReturn = remotingServices.DDSClientPeerServices_DeleteFile(args);

            return outReturn;
        } //DeleteFile()


        /// <summary>
        /// Sends the folder delete by IP to each listed server and returns true if at least one
        /// reports success. An exception stops the loop and is traced, keeping the result so far.
        /// No stream is borrowed and no login retry is made.
        /// </summary>
        public bool DeleteFolder(String szFullDDSPath)
        {
            bool bRet = false;


            // One comms engine is used for all servers in the loop.
            DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
            try
            {
                int iAliveServerIndex = 0;
                String szIP = "";
                // Walks the list by index like GetNextServerSocket, but yields only the IP.
                while (m_ddsAliveServers.GetNextServerIP(ref iAliveServerIndex, ref szIP))
                {
                    bool bSuccess = browserCommsEngine.DeleteDDSFolder(szIP, szFullDDSPath);
                    if (bSuccess)
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("DeleteFolder: " + e.ToString());
            }

            return bRet;
        }


        /*******************************************************************************
         * NAME:		EnumDDSFolder()
         * DESCRIPTION:	Ask a directly for a single DDS folder enumeration
         *
         ******************************************************************************* */
        public String
        EnumDDSFolder(DDSClientPeerRemotingServices remotingServices,
                                String szFullDDSPathname)
        {
            // The path alone is the whole request.
            String args = szFullDDSPathname;

            // The peer's reply is returned without any error check.
            String outReturn = remotingServices.DDSClientPeerServices_EnumDDSFolder(args);

            return outReturn;
        } //EnumDDSFolder()




        /*******************************************************************************
         * NAME:		DeleteDDSFolder()
         * DESCRIPTION:	Ask a directly for a single DDS folder delete
         *
         ******************************************************************************* */
        public String
        DeleteDDSFolder(DDSClientPeerRemotingServices remotingServices,
                                String szFullDDSPathname)
        {
            String args = szFullDDSPathname;

            // The path is the whole request, and the reply comes back unchecked.
            String outReturn = remotingServices.DDSClientPeerServices_DeleteDDSFolder(args);

            return outReturn;
        } //DeleteDDSFolder()



        /*******************************************************************************
         * NAME:		GetChildObjectInfo()
         * DESCRIPTION:	Get the childobject info specified for each of our contactable
         *				DDS servers from configuration info on those servers.
         *******************************************************************************/
        public System.Collections.Hashtable
        GetChildObjectInfo(int iObjectType,
                            int iInfoLevel)
        {
            // Results are keyed by server IP, as in GetDDSFolderData, but without the IP and
            // friendly-name header lines.
            System.Collections.Hashtable ht = new System.Collections.Hashtable(100);
            StringBuilder sbData = new StringBuilder();

            try
            {
                int iAliveServerIndex = 0;
                String sContactedIP = "";
                NetStream netStream = null;
                // This overload of GetNextServerSocket returns no friendly name.
                while (m_ddsAliveServers.GetNextServerSocket(ref iAliveServerIndex, ref sContactedIP, ref netStream))//server responding to UDP query
                {
                    int serverRetryTries = 0;
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    DDSErrors.DDSERROR hashSeed = DDSErrors.DDSERROR.DDS_OK;
                    try
                    {
                    // Same login retry as the folder request. One server's exception is traced by
                    // the inner catch, and the loop goes on to the next server.
                    while (browserCommsEngine.GetDDSChildObjectInfo(netStream, iObjectType, iInfoLevel, ref sbData)
                                    == DDSErrors.DDSERROR.ERROR_SERVER_LOGIN_REQUIRED)
                    {
                        //respond with the details
                        String serverPass;
                        bool bTakeServerPass = OnServerLoginRequired(++serverRetryTries, sContactedIP, (int)hashSeed, out serverPass);
                        if (!bTakeServerPass)
                            break;

                        hashSeed = browserCommsEngine.RequestServerLogin(netStream, _productKey, serverPass);
                    }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("GetChildObjectInfo: " + e.ToString());
                    }
                    finally
                    {
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }

                    // Stored even on failure, so an empty string marks a server that returned
                    // nothing.
                    ht[sContactedIP] = sbData.ToString();
                    sbData.Length = 0;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetChildObjectInfo: " + e.ToString());
            }

            return ht;
        } //GetChildObjectInfo()



        /*******************************************************************************
         * NAME:		SetClientObjectInfo()
         * DESCRIPTION:	Set the client object info specified in szXml for the named server 
         *              
         *******************************************************************************/
        public DDSErrors.DDSERROR
        SetClientObjectInfo(String szXml,
                            String szNamedServer)
        {
            // Stays ERROR_COMMS_FAILURE if no stream is found for the name or the first request
            // throws. Otherwise it holds the most recent request result.
            DDSErrors.DDSERROR lastResult = DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;

            try
            {
                String szIP = "";
                NetStream netStream = null;
                if (m_ddsAliveServers.GetNamedDDSServerSocket(szNamedServer, ref szIP, ref netStream))
                {
                    //20130129 01040261 Had to fix up server password access issues so that it works with v4, v3.6 and even v2.1 (if in the future we allow remote RS
                    //settings updates)
                    int serverRetryTries = 0;
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    DDSErrors.DDSERROR hashSeed = DDSErrors.DDSERROR.DDS_OK;
                    try
                    {
                    // Assigning inside the condition keeps lastResult on the latest answer, so a
                    // declined prompt returns ERROR_SERVER_LOGIN_REQUIRED to the caller.
                    while ((lastResult = browserCommsEngine.SetClientObjectInfo_Admin(netStream, szXml)) == DDSErrors.DDSERROR.ERROR_SERVER_LOGIN_REQUIRED)
                    {
                        //respond with the details
                        String serverPass;
                        bool bTakeServerPass = OnServerLoginRequired(++serverRetryTries, szIP, (int)hashSeed, out serverPass);
                        if (!bTakeServerPass)
                            break;
                        
                        hashSeed = browserCommsEngine.RequestServerLogin(netStream, _productKey, serverPass);
                    }
                    }
                    finally
                    {
                    // There is no catch here. An exception reaches the outer catch after the
                    // stream is returned, and lastResult keeps the value it had before the throw.
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("SetClientObjectInfo: " + e.ToString());
            }

            return lastResult;
        } //SetClientObjectInfo()



        public DDSErrors.DDSERROR
        GetServerPolicy(string szNamedServer, ref StringBuilder sb)
        {
            // retVal reports the last policy-request result. It stays ERROR_COMMS_FAILURE if the
            // named server has no stream or the first request throws.
            DDSErrors.DDSERROR retVal = DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;

            try
            {
                String szIP = "";
                NetStream netStream = null;
                if (m_ddsAliveServers.GetNamedDDSServerSocket(szNamedServer, ref szIP, ref netStream))
                {
                    //20130129 01040261 Had to fix up server password access issues so that it works with v4, v3.6 and even v2.1 (if in the future we allow remote RS
                    //settings updates)
                    int serverRetryTries = 0;
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    DDSErrors.DDSERROR hashSeed = DDSErrors.DDSERROR.DDS_OK;
                    try
                    {
                    // Same loop as SetClientObjectInfo, with the policy text going into the
                    // caller's sb. A declined prompt returns ERROR_SERVER_LOGIN_REQUIRED.
                    while ((retVal = browserCommsEngine.GetServerPolicy_Admin(netStream,
                                    ref sb))
                                    == DDSErrors.DDSERROR.ERROR_SERVER_LOGIN_REQUIRED)
                    {
                        //respond with the details
                        String serverPass;
                        bool bTakeServerPass = OnServerLoginRequired(++serverRetryTries, szIP, (int)hashSeed, out serverPass);
                        if (!bTakeServerPass)
                            break;

                        hashSeed = browserCommsEngine.RequestServerLogin(netStream, _productKey, serverPass);
                    }
                    }
                    finally
                    {
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetServerPolicy: " + e.ToString());
            }

            return retVal;
        } //GetServerPolicy()



        /*******************************************************************************
         * NAME:		SetServerPolicy()
         * DESCRIPTION:	Set the server policy info specified in szXml for the named server 
         *              
         *******************************************************************************/
        public DDSErrors.DDSERROR
        SetServerPolicy(String szXml,
                        String szNamedServer)
        {
            // ERROR_COMMS_FAILURE unless a stream is found and a request completes. After that it
            // tracks the latest answer.
            DDSErrors.DDSERROR lastResult = DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;

            try
            {
                String szIP = "";
                NetStream netStream = null;
                if (m_ddsAliveServers.GetNamedDDSServerSocket(szNamedServer, ref szIP, ref netStream))
                {
                    //20130129 01040261 Had to fix up server password access issues so that it works with v4, v3.6 and even v2.1 (if in the future we allow remote RS
                    //settings updates)
                    int serverRetryTries = 0;
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    DDSErrors.DDSERROR hashSeed = DDSErrors.DDSERROR.DDS_OK;
                    try
                    {
                    // Same retry as the client-object update, with szXml sent unchanged on each
                    // attempt.
                    while ((lastResult = browserCommsEngine.SetServerPolicy_Admin(netStream, szXml)) == DDSErrors.DDSERROR.ERROR_SERVER_LOGIN_REQUIRED)
                    {
                        //respond with the details
                        String serverPass;
                        bool bTakeServerPass = OnServerLoginRequired(++serverRetryTries, szIP, (int)hashSeed, out serverPass);
                        if (!bTakeServerPass)
                            break;

                        hashSeed = browserCommsEngine.RequestServerLogin(netStream, _productKey, serverPass);
                    }
                    }
                    finally
                    {
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("SetServerPolicy: " + e.ToString());
            }

            return lastResult;
        } //SetServerPolicy()



        //DDSCollector
        public DDSErrors.DDSERROR
        RequestClientResync(String szNamedServer)
        {
            // A single request with no login retry. A login-required answer is returned to the
            // caller as is.
            DDSErrors.DDSERROR lastResult = DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;

            try
            {
                String szIP = "";
                NetStream netStream = null;
                if (m_ddsAliveServers.GetNamedDDSServerSocket(szNamedServer, ref szIP, ref netStream))
                {
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    try
                    {
                    lastResult = browserCommsEngine.RequestClientResyncPulse_Admin(netStream);
                    }
                    finally
                    {
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("RequestClientResync: " + e.ToString());
            }

            return lastResult;
        } //RequestClientResync()


        /*******************************************************************************
         * NAME:		GetEventInfo()
         * DESCRIPTION:	Get the event info specified in ht, which is a hashtable of
         *              64-char GUID labels <--> serverNames.  It is called it because
         *              this gets the info for named backup sets or ordinary sets.  Passed
         *              as GUID label or date range too.
         *******************************************************************************/
        public System.Collections.Hashtable
        GetEventInfo(System.Collections.Hashtable ht,
                        String szInfoLevels,
                        String szStartDate,
                        String szEndDate)
        {
            // Each ht key names a server to look up, and its value is passed to that server's
            // event request. Results are keyed by the IP each name resolves to.
            System.Collections.Hashtable retHashTable = new System.Collections.Hashtable(100);
            StringBuilder sbData = new StringBuilder();

            try
            {
                String szIP = "";
                NetStream netStream = null;


                // A Hashtable enumerates in no set order, so servers are asked in an arbitrary
                // sequence.
                System.Collections.IDictionaryEnumerator ide = ht.GetEnumerator();
                while (ide.MoveNext())
                {
                    // A name with no stream is skipped and gets no entry in the result.
                    if (m_ddsAliveServers.GetNamedDDSServerSocket(ide.Key.ToString(),
                                                                ref szIP,
                                                                ref netStream))
                    {
                        int serverRetryTries = 0;
                        DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                        DDSErrors.DDSERROR hashSeed = DDSErrors.DDSERROR.DDS_OK;
                        // There is no catch here. An exception from one server ends the
                        // enumeration through the outer catch, so servers not yet reached get no
                        // entry.
                        try
                        {
                        while (browserCommsEngine.RequestDDSEventInfoFromRemoteServer(netStream,
                                                                                        ide.Value.ToString(),
                                                                                        szInfoLevels,
                                                                                        szStartDate,
                                                                                        szEndDate,
                                                                                        ref sbData)
                                == DDSErrors.DDSERROR.ERROR_SERVER_LOGIN_REQUIRED)
                        {
                            //respond with the details
                            String serverPass;
                            bool bTakeServerPass = OnServerLoginRequired(++serverRetryTries, szIP, (int)hashSeed, out serverPass);
                            if (!bTakeServerPass)
                                break;

                            hashSeed = browserCommsEngine.RequestServerLogin(netStream, _productKey, serverPass);
                        }
                        }
                        finally
                        {
                        m_ddsAliveServers.ReleaseSocket(netStream);
                        }

                        // Two names that resolve to the same IP share one key, so the later result
                        // replaces the earlier one.
                        retHashTable[szIP] = sbData.ToString();
                        // Clearing the builder keeps each server's event text separate.
                        sbData.Length = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetEventInfo: " + e.ToString());
            }

            return retHashTable;
        } //GetEventInfo()


        
        /*******************************************************************************
         * NAME:		RequestDeleteBackupSet()
         * DESCRIPTION:	Ask the named server to delete given LOB backup set from its
         *              DB of DDSMasterBackup events
         *******************************************************************************/
        public DDSErrors.DDSERROR
        RequestDeleteBackupSet(String szNamedServer,
                                String szClientName,
                                String szBackupSetName,
                                bool bDelete)
        {
            // A single request with no login retry. bDelete goes through to the comms engine
            // unchanged.
            DDSErrors.DDSERROR retVal = DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;

            try
            {
                String szIP = "";
                NetStream netStream = null;
                if (m_ddsAliveServers.GetNamedDDSServerSocket(szNamedServer, ref szIP, ref netStream))
                {
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    try
                    {
                    retVal = browserCommsEngine.RequestDeleteBackupSet_Admin(
                                                                        netStream,
                                                                        szClientName,
                                                                        szBackupSetName,
                                                                        bDelete);
                    }
                    finally
                    {
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("RequestDeleteBackupSet: " + e.ToString());
            }

            return retVal;
        } //RequestDeleteBackupSet()



        /*******************************************************************************
         * NAME:		        GetGeneralServerInfo()
         * DESCRIPTION:	    Ask the named server for it's general info type
         *******************************************************************************/
        public DDSErrors.DDSERROR
        GetGeneralServerInfo(String szNamedServer,
                                String szInfoType,
                                ref StringBuilder sb)
        {
            // szInfoType selects what the server reports, and the output goes into the caller's
            // sb. retVal keeps the last answer, including login-required when the prompt is
            // declined.
            DDSErrors.DDSERROR retVal = DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;

            try
            {
                String szIP = "";
                NetStream netStream = null;
                if (m_ddsAliveServers.GetNamedDDSServerSocket(szNamedServer, ref szIP, ref netStream))
                {
                    int serverRetryTries = 0;
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    DDSErrors.DDSERROR hashSeed = DDSErrors.DDSERROR.DDS_OK;
                    try
                    {
                    while ((retVal = browserCommsEngine.RequestDDSGeneralInfoFromRemoteServer(netStream,
                                                                                                szInfoType,
                                                                                                ref sb))
                                == DDSErrors.DDSERROR.ERROR_SERVER_LOGIN_REQUIRED)
                    {
                        //respond with the details
                        String serverPass;
                        bool bTakeServerPass = OnServerLoginRequired(++serverRetryTries, szIP, (int)hashSeed, out serverPass);
                        if (!bTakeServerPass)
                            break;

                        hashSeed = browserCommsEngine.RequestServerLogin(netStream, _productKey, serverPass);
                    }
                    }
                    finally
                    {
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetGeneralServerInfo: " + e.ToString());
            }

            return retVal;
        } //GetGeneralServerInfo()


        public string
        BackupRemoteFilesBatch(DDSClientPeerRemotingServices remotingServices,
                            List<String> trueLocalPathnames,
                            uint uiSetID,
                            out string[] filesReturnedNotExisting)
        {
            // Pathnames are joined with '|', so ["a.txt","b.txt"] becomes "a.txt|b.txt" and an
            // empty list gives an empty first line.
            String file_list = String.Join<String>("|", trueLocalPathnames.ToArray());

            // The request is the joined list line, then the set ID line. filesReturnedNotExisting
            // is filled by the peer call itself.
            string sRequest = file_list + "\n" +
                                uiSetID + "\n";
            
            // The peer's reply is returned without an IsError check, unlike BackupRemoteFile.
            return remotingServices.DDSClientPeerServices_BackupFilesBatch(sRequest, out filesReturnedNotExisting);
        }


        /*******************************************************************************
         * NAME:		RequestSetServerPassword()
         * DESCRIPTION:	Ask the named server to set the given password.  The old password
         *              should already be verified and cached
         *******************************************************************************/
        public DDSErrors.DDSERROR
        RequestSetServerPassword(String szNamedServer,
                                    String szOldPassword,
                                    String szNewPassword)
        {
            DDSErrors.DDSERROR retVal = DDSErrors.DDSERROR.ERROR_COMMS_FAILURE;

            try
            {
                String szIP = "";
                NetStream netStream = null;
                if (m_ddsAliveServers.GetNamedDDSServerSocket(szNamedServer, ref szIP, ref netStream))
                {
                    // Old and new passwords go on two lines, old first, e.g. "old\nnew".
                    string sData = String.Format("{0}\n{1}", szOldPassword, szNewPassword);
                    DDSBrowserCommsEngine browserCommsEngine = new DDSBrowserCommsEngine();
                    try
                    {
                    // "SETPWD" names the property being set. No login retry is made, so a
                    // login-required answer comes back as retVal.
                    retVal = browserCommsEngine.RequestServerSetProperty_Admin(netStream,
                                                                                    "SETPWD",
                                                                                    sData);
                    }
                    finally
                    {
                    m_ddsAliveServers.ReleaseSocket(netStream);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("RequestSetServerPassword: " + e.ToString());
            }

            return retVal;
        } //RequestSetServerPassword()

	} //class BrowserEngine
}

/*
 * Brings the backup server up and down and wires each accepted client connection to a comms
 * engine. Start runs under a lock and goes in a fixed order: read the instance registry settings,
 * verify the local or NAS backup drive, initialise the endpoint tracker, make sure the server
 * object record exists in the database, start the shared maintenance module and the UDP
 * broadcaster, and start the SSL or plain listener last. Each accepted stream is handed to a new
 * DDSServerCommsEngineAsync whose resync, policy-change and close events come back to handlers
 * here. Stop undoes the start in its own order and does nothing unless the listener is running.
 * Native volume and event helpers sit at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Management;

using LorneNex;
using EVTATIX;
using DDSServerDataInterface;
using WelbeTix;
using DDSErrorLib;
using DBackupCommsEngine;

namespace DDSServer
{
    /// <summary>
    /// Fields filled by InitFromRegistry (SSL choice, NAS settings, credentials, file system list,
    /// volume flags) are read later by the drive checks and the listener, so that method has to run
    /// before them.
    /// </summary>
    public class DDSServerAsync
    {
        /// <summary>
        /// Static, so all DDSServerAsync instances share one maintenance module, and its backup
        /// data manager is passed to every comms engine.
        /// </summary>
        static DDSServerMaintenanceModule m_ddsServerMaintenanceModule = new DDSServerMaintenanceModule();

        /// <summary>
        /// Null until the first StartServerListener call; ListenerRunning treats null the same as a
        /// stopped listener.
        /// </summary>
        ServerListener                  _serverListener;

        /// <summary>
        /// Loaded from the "SNS" registry value, or generated and written back when that value is
        /// missing or isn't a valid Guid.
        /// </summary>
        Guid                            _SNS;

        /// <summary>
        /// Started in Start and stopped in Stop; resync requests from clients are flagged on it
        /// through OnClientResyncEvent.
        /// </summary>
        DDSServerUDPBroadcaster         _ddsServerUDPBroadcaster = new DDSServerUDPBroadcaster();


        /// <summary>
        /// Decides per remote endpoint whether a connection is allowed, supplies the key, IV and
        /// product key given to each comms engine, and drops endpoints again when their connection
        /// closes.
        /// </summary>
        RemoteEndPointTracker           m_RemoteEndPointTracker  = new RemoteEndPointTracker();

        /// <summary>
        /// Set in Start before InitializeDatabase, because both XML builders write it as the
        /// clientname element.
        /// </summary>
        string                          m_szComputerName = "";

        DDSErrorLib.LBLogger            m_log = new DDSErrorLib.LBLogger("DDSServerAsync");

        /// <summary>
        /// NAS_Username and NAS_Password below are the plain-text forms of the encrypted share
        /// credentials in m_NAS, reset to empty on each registry read.
        /// </summary>
        private NAS_Settings            m_NAS = new NAS_Settings();
        private string                  NAS_Username = "";
        private string                  NAS_Password = "";

        /// <summary>
        /// Upper-case file system names accepted for the backup drive; only NTFS when the registry
        /// value is absent.
        /// </summary>
        private List<String>            m_ListFileSystems = new List<string>();
        /// <summary>
        /// These three defaults apply whenever the matching registry value is missing.
        /// </summary>
        private bool                    _useSSL = true;

        private bool                    _forceVolumeCompression = true;
        private bool                    _checkVolumeFormat = true;

        /// <summary>
        /// Serialises Start and Stop so that the running check and the start or stop sequence
        /// happen as one step.
        /// </summary>
        object _lock = new object();

        public DDSServerAsync()
        {
            RegisterStats();
        }

        /// <summary>
        /// Gives each server statistic its starting value on the static stats object shared with
        /// the comms engines. The byte totals start as boxed long values and the counters as boxed
        /// int values, so code that later reads them back has to unbox to those types. A failure is
        /// only logged, and the constructor still completes.
        /// </summary>
        private void RegisterStats()
        {
            try
            {
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("ServerVersion", (object)System.Windows.Forms.Application.ProductVersion.ToString());
                long llTemp = 0;
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("TotalTxBytes", (object)llTemp);
                long llTemp2 = 0;
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("TotalRxBytes", (object)llTemp2);
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("TotalCompleteSetsCommitedSinceStart", (object)0);
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("DateLastCompleteSetCommited", (object)"Unknown");
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("TotalIncompleteSetsCommitedSinceStart", (object)0);
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("DateLastIncompleteSetCommited", (object)"Unknown");
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("LastRestoreTime", (object)"Unknown");
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("TotalRestores", (object)0);
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("LastBackupTime", (object)"Unknown");
                DDSServerCommsEngineAsync.m_Stats.RegisterStat("TotalBackups", (object)0);
            }
            catch (Exception ex)
            {
                DDSErrorLib.LBLogger lbl = new DDSErrorLib.LBLogger("DDSServerAsync");
                lbl.LogException(ex);
            }
        }


        /// <summary>
        /// Returns true at once if the listener is already running. Every failing step adds an
        /// error event with szErrorMsg and returns false, and steps after it are not run. The
        /// maintenance module and broadcaster are started before the listener, so a client can only
        /// connect once the database record and backup data manager are ready.
        /// </summary>
        public bool Start(string computerName, ref string szErrorMsg)
        {
            lock (_lock)
            {
                if (ListenerRunning)
                    return true;

                DDSServerDataInterface.ServerEvents events = new DDSServerDataInterface.ServerEvents();

                // Must come first: it loads the NAS mode, SSL flag and file system list that the
                // checks and the listener below depend on.
                if (false == InitFromRegistry(ref szErrorMsg))
                {
                    events.AddEvent(ServerEvents.Level._ERROR, szErrorMsg);
                    return false;
                }

                // Verify backup drive, before starting event logger log (and potentially wiping out the current/valid log file)
                if (m_NAS.iNASMode > 0)
                {
                    if (false == VerifyBackupDriveNAS(ref szErrorMsg))
                    {
                        events.AddEvent(ServerEvents.Level._ERROR, szErrorMsg);
                        return false;
                    }
                }
                else if (false == VerifyBackupDrive(ref szErrorMsg))
                {
                    events.AddEvent(ServerEvents.Level._ERROR, szErrorMsg);
                    return false;
                }

                // Runs after the drive check, because the drive check is where the tracker's
                // DDSPath is set.
                if (false == m_RemoteEndPointTracker.Init(ref szErrorMsg))
                {
                    events.AddEvent(ServerEvents.Level._ERROR, szErrorMsg);
                    return false;
                }
                
                m_szComputerName = computerName;

                // Uses m_szComputerName, so the assignment above has to stay in front of it.
                if (false == InitializeDatabase(ref szErrorMsg))
                {
                    events.AddEvent(ServerEvents.Level._ERROR, szErrorMsg);
                    return false;
                }

                m_ddsServerMaintenanceModule.Start(computerName);

                // TRIGGER THE SERVER FIRST SWEEP UDP MECHANISM. KEEP THIS.
                _ddsServerUDPBroadcaster.Start(computerName);

                // Started last so that OnConnectionAccepted never runs before the database and
                // maintenance module are ready.
                if (false == StartServerListener(ref szErrorMsg))
                {
                     events.AddEvent(ServerEvents.Level._ERROR, szErrorMsg);
                     return false;
                }

                ServerEMailer seml = new ServerEMailer();
                seml.SendServerStartEMail();

                events.AddEvent("Server Started.");

                return true;
            }
        }


        #region Registry methods

        /// <summary>
        /// Returns true only when every step succeeds. Any exception not caught inside puts its
        /// message in szMsg and returns false, and the finally block closes the key whatever
        /// happens.
        /// </summary>
        private bool InitFromRegistry(ref string szMsg)
        {
            bool bRet = false;
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                string szRegKeyPath = ServerInstanceInfo.InstanceRegistryKey;
                // try to open it
                bool bForceCreate = true;
                // The second argument opens the key with write access, which the SetValue of a new
                // SNS further down needs. If the key doesn't exist, rk is null and the next
                // GetValue throws into the outer catch.
                rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(szRegKeyPath, bForceCreate);

                object val = rk.GetValue("UseSSL");
                if (val != null)
                {
                    _useSSL = Convert.ToBoolean(val);
                }

                val = rk.GetValue("ForceVolumeCompression");
                if (val != null)
                {
                    _forceVolumeCompression = Convert.ToBoolean(val);
                }

                val = rk.GetValue("CheckVolumeFormat");
                if (val != null)
                {
                    _checkVolumeFormat = Convert.ToBoolean(val);
                }

                // Get the SNS number
                bool bGotSns = false;
                // A value that doesn't parse as a Guid is logged and treated as absent, so a new
                // one replaces it.
                val = rk.GetValue("SNS");
                if (val != null)
                {
                    
                    try
                    {
                        String sns = val.ToString();
                        _SNS = new Guid(sns);
                        bGotSns = true;
                    }
                    catch (Exception ex)
                    {
                        m_log.LogException(ex);
                        bGotSns = false;
                    }
                }

                // The new value is stored upper-case, so later starts read back the same Guid
                // instead of making another one.
                if (false == bGotSns)
                {
                    // Generate a SNS number
                    _SNS=Guid.NewGuid();
                    // Write it
                    rk.SetValue("SNS", _SNS.ToString().ToUpper());
                }

                // A missing value gives "Standard"; any value other than "Standard" or "Hosted"
                // becomes "Unknown".
                String sType = "Standard";
                val = rk.GetValue("ServerType");
                if (val != null)
                {
                    sType = val.ToString();
                    if (sType != "Standard" && sType != "Hosted")
                    {
                        sType = "Unknown";
                    }

                }

                // Get NAS details
                bool bNasInRegistry = false;
                // Fills m_NAS, including the NAS mode, drive letter, share UNC and encrypted
                // credentials used by GetDataPath and VerifyBackupDriveNAS.
                m_NAS.GetFromRegistry(szRegKeyPath, ref bNasInRegistry);

                // ACL Credentials
                try
                {
                    // Both are cleared first, so if one decryption throws, that credential stays
                    // empty and the exception is only logged, without failing the registry read.
                    NAS_Username = "";
                    NAS_Password = "";
                    if (m_NAS.sEncryptedNASSharePassword.Trim().Length > 0)
                    {
                        CYDARIAEncrypt.CYDARIAStringEncrypt str_en = new CYDARIAEncrypt.CYDARIAStringEncrypt();
                        str_en.EncryptedText = m_NAS.sEncryptedNASSharePassword;
                        str_en.Decrypt();
                        NAS_Password = str_en.PlainText;
                    }
                    if (m_NAS.sEncryptedNASShareUsername.Trim().Length > 0)
                    {
                        CYDARIAEncrypt.CYDARIAStringEncrypt str_en = new CYDARIAEncrypt.CYDARIAStringEncrypt();
                        str_en.EncryptedText = m_NAS.sEncryptedNASShareUsername;
                        str_en.Decrypt();
                        NAS_Username = str_en.PlainText;
                    }
                }
                catch (Exception ex)
                {
                    m_log.LogException(ex);
                }

                // Read the file system type CSV combo
                val = rk.GetValue("FileSystemTypeCSV");
                // Entries are split on commas with empty ones dropped and are not trimmed:
                // "NTFS,,FAT32" gives NTFS and FAT32. A space after a comma stays part of the name
                // and won't match the upper-case names GetFileSystemName returns.
                if (val != null)
                {
                    m_ListFileSystems.Clear();
                    string szFileSystems = val.ToString();
                    char[] szTrim = new char[] { ',' };
                    string[] szValues = szFileSystems.Split(szTrim, StringSplitOptions.RemoveEmptyEntries);
                    m_ListFileSystems.AddRange(szValues);
                }
                else
                {
                    m_ListFileSystems.Clear();
                    m_ListFileSystems.Add("NTFS");
                }

                // Check that the type is correctly set in the policy
                ServerPolicyManager m_pm;
                // Writes the server type into the policy only when it differs, so an unchanged
                // type doesn't cause a save.
                m_pm = new ServerPolicyManager(false);
                m_pm.Load();
                string sTypeInPolicy = m_pm.GetStringValue("Type");
                if (sTypeInPolicy != sType)
                {
                    m_pm.SetStringValue("Type", sType);
                    m_pm.Save();
                }

                bRet = true;

            }
            catch (Exception ex)
            {
                m_log.Log("InitFromRegistry: " + ex.Message);
                szMsg = ex.Message;
            }
            finally
            {
                // Also reached after an exception, so the key is closed on every path.
                if (rk != null)
                {
                    rk.Close();
                }
                rk = null;
            }
            return bRet;
        }

        #endregion Registry methods


        #region Server Listening and CommsEngine Methods

        /// <summary>
        /// True only when a listener exists and reports running; Start and Stop use it as their
        /// guard.
        /// </summary>
        bool ListenerRunning { get { return ((_serverListener != null) && (_serverListener.IsRunning)); } }

        /// <summary>
        /// The connection callback is attached before Start so that no accepted connection arrives
        /// without a handler. A failure to create or start the listener is logged and its message
        /// returned in szErrorMsg.
        /// </summary>
        private bool StartServerListener(ref string szErrorMsg)
        {
            bool bRet = false;
            try
            {
                // Create the appropriate server listener
                if (_useSSL)
                {
                    // The choice follows _useSSL, which comes from the "UseSSL" registry value and
                    // is true by default.
                    _serverListener = new SecureServerListener();
                }
                else
                {
                    _serverListener = new NonSecureServerListener();
                }
                _serverListener._connectionAcceptedEvent = new ServerListener_ConnectionAcceptedCallback(OnConnectionAccepted);
                _serverListener.Start();
                bRet = true;
            }
            catch (Exception ex)
            {
                szErrorMsg = ex.Message;
                m_log.LogException(ex);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Stops the broadcaster, then the listener, then the maintenance module, and only sends
        /// the stop email and logs the event after all three.
        /// </summary>
        public void Stop()
        {
            // single method to stop everything.
            lock (_lock)
            {
                // A second Stop, or a Stop after a failed Start, returns here without sending the
                // email or logging.
                if (false == ListenerRunning)
                    return;

                _ddsServerUDPBroadcaster.Stop();

                _serverListener.Stop();

                m_ddsServerMaintenanceModule.Stop();

                ServerEMailer seml = new ServerEMailer();
                seml.SendServerStopEMail();

                // Logging
                DDSServerDataInterface.ServerEvents events = new DDSServerDataInterface.ServerEvents();
                events.AddEvent("Backup Server Stopped.");
            }
        }

        /// <summary>
        /// Opens the log file in append mode for each call and closes it after one line, so each
        /// call writes one line to the end of the file.
        /// </summary>
        public static void WriteLogEntry(String sz)
        {
            // Logfile
            StreamWriter sw = new StreamWriter(@"c:\DDSServerLog.obj", true ); // "@" means that you can use "\" instead of "\\"
            sw.WriteLine(sz);
            sw.Close();
        }

        /// <summary>
        /// With NAS mode on, the drive part of the policy DataPath is replaced by the NAS drive
        /// letter and the rest is kept, colon included. Example: DataPath "D:\Backups" with drive
        /// letter "Z" gives "Z:\Backups". A DataPath with no colon leaves only the drive letter,
        /// "Z". With NAS mode off, DataPath is returned as it is.
        /// </summary>
        public String GetDataPath()
        {
            String sDataPath="";
            ServerPolicyManager m_pm;
            m_pm = new ServerPolicyManager(true);
            m_pm.Load();
            string szDataPath = m_pm.GetStringValue("DataPath");

            if (m_NAS.iNASMode > 0)
            {
                int ipos = 0;
                String sRightSide = "";
                ipos = szDataPath.IndexOf(':');
                if (ipos != -1)
                {
                    sRightSide = szDataPath.Substring(ipos);
                }
                sDataPath = m_NAS.sNASDriveLetter + sRightSide;
            }
            else
            {
                sDataPath = szDataPath;
            }

            return sDataPath;
        }
        /// <summary>
        /// Reduces DataPath to its drive letter ("D:\Backups" becomes "D"), reads that volume's
        /// file system name and, when format checking is on, requires the name to be in
        /// m_ListFileSystems. Returns false with a message in szErrorMsg when the volume can't be
        /// read or the format isn't accepted; an exception gives false and a generic message.
        /// </summary>
        public bool VerifyBackupDrive(ref string szErrorMsg)
        {
            bool ret = false;
            try
            {
                ServerPolicyManager m_pm;
                m_pm = new ServerPolicyManager(true);
                m_pm.Load();
                string szDataPath = m_pm.GetStringValue("DataPath");

                // The full path goes to the tracker before any check, so it is set even when
                // verification fails.
                m_RemoteEndPointTracker.DDSPath = szDataPath;

                int iPos = szDataPath.IndexOf(':');
                if( iPos != -1 )
                {
                    szDataPath = szDataPath.Substring(0, iPos);
                }
                string szName;

                // Calls the nested Win32 class explicitly, since a namespace-level class of the
                // same name exists further down.
                ret = DDSServerAsync.Win32.GetFileSystemName(szDataPath, out szName);
                if (ret)
                {
                    // First, do we care what the drive format is? If not, then skip this test
                    if (_checkVolumeFormat)
                    {
                        // Check we are on one of the approved filesystems
                        if (m_ListFileSystems.Contains(szName))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }

                        if (ret == false)
                        {
                            szErrorMsg = "ObnoTra Server Start Error.  The nominated backup drive file system format for " + szDataPath + ": is not supported (" + szName + ")." + "\r\n\r\n" + "Supported file systems are: " + string.Join(",", m_ListFileSystems.ToArray());
                        }
                        else // we're all good from the format perspective lets tweak it if needed
                        {
                            // Compression is requested only when format checking is on, the drive
                            // passed it, NTFS is an accepted type and forced compression is on. It
                            // runs on the full DataPath, not the drive root.
                            if (m_ListFileSystems.Contains("NTFS")) // to keep NTFS legacy intact, but will work for any drive type.... just has to be part of the approved list first...
                            {
                                if (_forceVolumeCompression)
                                {
                                    EnsureVolumeCompressionActive(m_pm.GetStringValue("DataPath"));
                                }
                            }
                        }
                    }
                    else
                    {
                        ret = true;
                    }
                }
                else
                {
                    szErrorMsg = "Unable to verify nominated backup drive (" + szDataPath + ":).";
                }
            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
                szErrorMsg = "ObnoTra Server Start Error.  Exception verifying backup drive.  Check log file.";
            }

            return ret;
        }

        /// <summary>
        /// The NAS form of VerifyBackupDrive. It probes the NAS drive letter and, when that volume
        /// can't be read, maps the share to the letter and probes once more. The format check and
        /// compression rules after that are the same as for a local drive.
        /// </summary>
        public bool VerifyBackupDriveNAS(ref string szErrorMsg)
        {
            bool ret = false;
            try
            {
                ServerPolicyManager m_pm;
                m_pm = new ServerPolicyManager(true);
                m_pm.Load();
                String sDataPath = GetDataPath();

                // Uses GetDataPath, so the tracker gets the path rewritten onto the NAS drive
                // letter.
                m_RemoteEndPointTracker.DDSPath = sDataPath;

                string szName;

                ret = DDSServerAsync.Win32.GetFileSystemName(m_NAS.sNASDriveLetter, out szName);
                    if( ret == false )
                    {
                        // OK the drive isn't mapped yet, so we need to try mapping it now.
                        NAS nas = new NAS();
                        
                        bool bUseCredentials = false;
                        // Any positive iNASUseCredentials value makes the mapping use the
                        // decrypted NAS username and password.
                        if(m_NAS.iNASUseCredentials > 0 )
                        {
                            bUseCredentials=true;
                        }

                        string sErrorMsg = "";

                        bool bRet = nas.MAP_Drive(bUseCredentials, m_NAS.sNASDriveLetter, m_NAS.sNASShareUNC, NAS_Password, NAS_Username, ref sErrorMsg);

                        // Only a successful mapping gets a second probe; otherwise ret stays false
                        // and the "Unable to verify" message is returned.
                        if (bRet == true)
                        {
                            // OK now re-test the filesystem
                            ret = DDSServerAsync.Win32.GetFileSystemName(m_NAS.sNASDriveLetter, out szName);
                        }

                    }


                if (ret)
                {
                    // First, do we care what the drive format is? If not, then skip this test
                    if (_checkVolumeFormat)
                    {
                        // Check we are on one of the approved filesystems
                        if (m_ListFileSystems.Contains(szName))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }

                        if (ret == false)
                        {
                            szErrorMsg = "ObnoTra Server Start Error.  The nominated NAS backup drive file system format for " + sDataPath + ": is not supported (" + szName + ")." + "\r\n\r\n" + "Supported file systems are: " + string.Join(",", m_ListFileSystems.ToArray());
                        }
                        else // we're all good from the format perspective lets tweak it if needed
                        {
                            if (m_ListFileSystems.Contains("NTFS")) // to keep NTFS legacy intact, but will work for any drive type.... just has to be part of the approved list first...
                            {
                                if (_forceVolumeCompression)
                                {
                                    EnsureVolumeCompressionActive(sDataPath);
                                }
                            }
                        }
                    }
                    else
                    {
                        ret = true;
                    }
                }
                else
                {
                    szErrorMsg = "Unable to verify nominated NAS backup drive (" + m_NAS.sNASDriveLetter + ":).";
                }
            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
                szErrorMsg = "ObnoTra Server Start Error.  Exception verifying backup drive.  Check log file.";
            }

            return ret;
        }

        /// <summary>
        /// Creates the directory if needed and, when it doesn't have the Compressed attribute,
        /// calls the WMI Compress method on it. The result starts at 5, the same number as
        /// Win32ErrorCodes.ERROR_ACCESS_DENIED, and stays 5 when the directory is already
        /// compressed or an exception is logged. Otherwise it is the ReturnValue from WMI.
        /// </summary>
        private UInt32 EnsureVolumeCompressionActive(String ddsRoot)
        {
            uint resultCode = 5;
            try
            {
                if (!System.IO.Directory.Exists(ddsRoot))
                {
                    System.IO.Directory.CreateDirectory(ddsRoot);
                }
                DirectoryInfo di = new DirectoryInfo(ddsRoot);
                if ((di.Attributes & FileAttributes.Compressed) != FileAttributes.Compressed)
                {
                    // Backslashes are doubled for the WMI object path: "D:\Backups" becomes
                    // Win32_Directory.Name="D:\\Backups".
                    string instancePath = @"Win32_Directory.Name=""" + ddsRoot.Replace(@"\", @"\\") + @"""";
                    using (ManagementObject WmiObject = new ManagementObject(instancePath))
                    {
                        ManagementBaseObject outParams = WmiObject.InvokeMethod("Compress", null, null);
                        resultCode = (uint)outParams.Properties["ReturnValue"].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
            }
            return resultCode;
        }

        /// <summary>
        /// Tries to update the server record first and adds one only when the update reports
        /// DDSERROR_ENOMATCH. The add counts as success only when it returns 1. Any update result
        /// other than ENOMATCH is taken as success.
        /// </summary>
        private bool InitializeDatabase(ref string szErrorMsg)
        {
            // This routine initialises the database with the server object record, if required

            bool bRet = false;
            try
            {
                DDSServerDataInterface.DDSObjectData objectData = new DDSServerDataInterface.DDSObjectData(m_szComputerName);
                DDSErrorLib.DDSErrors.DDSERROR err = objectData.UpdateRecordFields(GetUpdateXml());
                if( err == DDSErrorLib.DDSErrors.DDSERROR.DDSERROR_ENOMATCH )
                {
                    int ret = objectData.AddObjectRecord(GetAddXml());
                    if (ret != 1)
                    {
                        szErrorMsg = "Failed to create or amend the server object record on server startup.";
                        m_log.Log(DDSErrorLib.LBLogger.Level._ERROR, szErrorMsg);
                    }
                    else
                    {
                        m_log.Log("Created new server object record in database.");
                        bRet = true;
                    }
                }
                else
                {
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
                szErrorMsg = ex.Message;
            }
            return bRet;

        }

        /// <summary>
        /// Builds a standalone XML request, with the namespaced objectrequest root holding
        /// clientname set to the computer name and oid set to "1". The StringWriter reports UTF-16,
        /// so that is the encoding written in the XML declaration.
        /// </summary>
        string GetUpdateXml()
        {
            // We'll need to create an XML string in order to use this class
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);
            System.Xml.XmlTextWriter xml = new System.Xml.XmlTextWriter(sw);
            xml.WriteStartDocument(true);
            xml.WriteStartElement("objectrequest", "www.ixranix.com");
            xml.WriteStartElement("clientname");
            xml.WriteString(m_szComputerName);
            xml.WriteEndElement();
            xml.WriteStartElement("oid");
            xml.WriteString("1");
            xml.WriteEndElement();
            xml.WriteEndElement();
            xml.WriteEndDocument();
            xml.Close();
            sw.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Builds the XML request for adding the server record: clientname set to the computer
        /// name, objecttype "1", and empty parentpath and policy elements, under the same
        /// namespaced root as the update request.
        /// </summary>
        string GetAddXml()
        {
            // We'll need to create an XML string in order to use this class
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);
            System.Xml.XmlTextWriter xml = new System.Xml.XmlTextWriter(sw);
            xml.WriteStartDocument(true);
            xml.WriteStartElement("objectrequest", "www.ixranix.com");
            xml.WriteStartElement("clientname");
            xml.WriteString(m_szComputerName);
            xml.WriteEndElement();
            xml.WriteStartElement("objecttype");
            xml.WriteString("1");
            xml.WriteEndElement();
            xml.WriteStartElement("parentpath");
            xml.WriteString("");
            xml.WriteEndElement();
            xml.WriteStartElement("policy");
            xml.WriteString("");
            xml.WriteEndElement();
            xml.WriteEndElement();
            xml.WriteEndDocument();
            xml.Close();
            sw.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Asks the tracker about the remote endpoint and passes the answer to the comms engine,
        /// together with the tracker's key, IV and product key, instead of refusing the stream
        /// here. All three event handlers are attached before DoRecieveBackupData starts, so events
        /// raised while receiving reach this class.
        /// </summary>
        public void OnConnectionAccepted(System.Object sender, System.Net.IPEndPoint remoteEndPoint, System.IO.Stream stream)
        {
            bool bAllowConnection = m_RemoteEndPointTracker.AllowConnection(remoteEndPoint);

            DDSServerCommsEngineAsync comms = new DDSServerCommsEngineAsync(stream, m_ddsServerMaintenanceModule.GetBackupDataManager(), bAllowConnection,m_RemoteEndPointTracker.Key, m_RemoteEndPointTracker.IV, m_szComputerName, m_RemoteEndPointTracker.ProductKey, remoteEndPoint);

            comms.m_eventClientResyncEvent += new ClientResyncEventHandler(OnClientResyncEvent);
            comms.m_eventServerPolicyChangedEvent += new ServerPolicyChangedEventHandler(OnServerPolicyChangedEvent);
            comms._eventConnectionClosed += new DDSServerCommsEngineAsync_ConnectionClosedEventHandler(state__eventConnectionClosed);
            comms.DoRecieveBackupData();
 
        }

        /// <summary>
        /// Removes the closed connection's endpoint from the tracker, the other half of the
        /// AllowConnection check made when it was accepted.
        /// </summary>
        void state__eventConnectionClosed(object sender, DBackupCommsEngine.DDSServerCommsEngineAsyncEvents.DDSServerCommsEngineAsyncEvents_ConnectionClosedEventArgs e)
        {
            m_RemoteEndPointTracker.RemoveConnection(e._remoteEndPoint);
        }

        /// <summary>
        /// Flags a resync request on the UDP broadcaster whenever a comms engine reports one.
        /// </summary>
        public void OnClientResyncEvent(object sender, EventArgs e)
        {
            _ddsServerUDPBroadcaster.FlagResyncRequest();
        }


        /// <summary>
        /// Reloads the maintenance module's policy settings after a client changes the server
        /// policy. A failure is written to the console and doesn't reach the comms engine that
        /// raised the event.
        /// </summary>
        public void OnServerPolicyChangedEvent(object sender, EventArgs e)
        {
            try
            {
                m_ddsServerMaintenanceModule.LoadPolicySettings();
            }
            catch( System.Exception ex )
            {
                System.Console.WriteLine(ex.ToString());
            }        
        }
        #endregion

        /// <summary>
        /// A private helper nested in DDSServerAsync; it hides the namespace-level Win32 class
        /// inside this type.
        /// </summary>
        private class Win32
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer, uint VolumeNameSize, ref uint VolumeSerialNumber, ref uint MaximumComponentLength, ref uint FileSystemFlags, StringBuilder FileSystemNameBuffer, uint FileSystemNameSize);

            /// <summary>
            /// Takes a bare drive letter and adds ":\" itself, so "D" queries "D:\". Passing a
            /// value that already ends in a colon or a path gives a different root string. The file
            /// system name is returned upper-case, and the return value is the native call's
            /// success flag.
            /// </summary>
            public static bool GetFileSystemName(string strDriveLetter, out string szFSNameOut)
            {
                uint serialNumber = 0;
                uint maxComponentLength = 0;
                StringBuilder volumeName = new StringBuilder(256);
                uint fileSystemFlags = 0;
                StringBuilder fileSystemName = new StringBuilder(256);
                strDriveLetter += ":\\";
                bool bRet = GetVolumeInformation(strDriveLetter, volumeName, (uint)volumeName.Capacity, ref serialNumber, ref maxComponentLength, ref fileSystemFlags, fileSystemName, (uint)fileSystemName.Capacity);
                szFSNameOut = fileSystemName.ToString().ToUpper();
                return bRet;
            }
        }
    }

    /// <summary>
    /// Named Win32 error numbers.
    /// </summary>
    class Win32ErrorCodes
    {
        public const uint ERROR_SUCCESS = 0;

        public const uint ERROR_DISK_FULL = 112;
        public const uint ERROR_ACCESS_DENIED = 5;

    }

    /// <summary>
    /// Kernel32 P/Invoke declarations for event and handle calls, with the constants used alongside
    /// them.
    /// </summary>
    class Win32
    {
        public const uint PAGE_READWRITE = (uint)0x04;
        public const int FILE_MAP_WRITE = 0x0002;
        public const int WAIT_OBJECT_0 = 0x00000000;

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr hObject);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr CreateEvent( IntPtr lpEventAttributes, Boolean bManualReset, Boolean bInitialState, string lpName);
        


        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool SetEvent(IntPtr hEvent);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool ResetEvent(IntPtr hEvent);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
        public static extern UInt32 GetLastError();


        #region Security Descriptor / Session ACL related
        public const int LMEM_FIXED = 0;
        public const int LMEM_ZEROINIT = 0x0040;
        /// <summary>
        /// LMEM_FIXED | LMEM_ZEROINIT, which is 0x0040.
        /// </summary>
        public const int LPTR = (LMEM_FIXED | LMEM_ZEROINIT);
        public const int SECURITY_DESCRIPTOR_MIN_LENGTH = 10000;
        public const int SECURITY_DESCRIPTOR_REVISION = 1;

        #endregion
    }
}

using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using DDSErrorLib;

namespace DDSClientServices
{
    /// <summary>
    /// The remoting client of a client service's DDSClientRemotingServer: Init connects to the
    /// named machine, and each call is answered by that machine's DDSClientRemotingServerImpl.
    /// </summary>
    public class DDSClientPeerRemotingServices
    {
        private static readonly object s_channelLock = new object();
        private static TcpChannel s_clientChannel;

        private DDSClientRemotingServerImpl m_remote;

        public bool Init(string szMachine, ref string szError)
        {
            try
            {
                // RegisterChannel throws when a channel of the same name exists. The lock, and the
                // check for any "tcp" channel, keep concurrent Init calls from registering the
                // default-named channel twice.
                lock (s_channelLock)
                {
                    if (s_clientChannel == null && ChannelServices.GetChannel("tcp") == null)
                    {
                        s_clientChannel = new TcpChannel();
                        ChannelServices.RegisterChannel(s_clientChannel, false);
                    }
                }
                string url = "tcp://" + szMachine + ":" + DDSClientRemotingServer.GetPort() + "/" + DDSClientRemotingServer.ObjectUri;
                // Activator.GetObject only builds a proxy and does not contact the machine. An
                // unreachable peer shows up at the first call, not here.
                m_remote = (DDSClientRemotingServerImpl)Activator.GetObject(typeof(DDSClientRemotingServerImpl), url);
                return m_remote != null;
            }
            catch (Exception e)
            {
                szError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Before a successful Init, m_remote is null and every call throws NullReferenceException.
        /// </summary>
        public string DDSClientPeerServices_RestoreFile(string szData, bool bPreview)
        {
            return m_remote.DDSClientRestoreFile(szData, bPreview);
        }

        public string DDSClientPeerServices_BackupFile(string szData)
        {
            return m_remote.DDSClientBackupFile(szData);
        }

        /// <summary>filesNotExisting: the files the batch did not back up (the served answer's tab separated list).</summary>
        public string DDSClientPeerServices_BackupFilesBatch(string szRequestData, out string[] filesNotExisting)
        {
            string szFilesNotExisting;
            string szRet = m_remote.DDSClientBackupFilesBatch(szRequestData, out szFilesNotExisting);
            // Never null. Each element is one tab-separated piece, such as
            // "a.txt|DDSERR_FILENOTFOUND". Any text the service returned comes first.
            filesNotExisting = string.IsNullOrEmpty(szFilesNotExisting) ? new string[0] : szFilesNotExisting.Split('\t');
            return szRet;
        }

        public string DDSClientPeerServices_CreateNamedBackupSet(string szData)
        {
            return m_remote.DDSClientCreateNamedBackupSet(szData);
        }

        public string DDSClientPeerServices_CloseNamedBackupSet(string szData)
        {
            return m_remote.DDSClientCloseNamedBackupSet(szData);
        }

        public string DDSClientPeerServices_DeleteFile(string szData)
        {
            return m_remote.DDSClientDeleteFile(szData);
        }

        public string DDSClientPeerServices_EnumDDSFolder(string szData)
        {
            return m_remote.DDSEnumDDSFolder(szData);
        }

        public string DDSClientPeerServices_DeleteDDSFolder(string szData)
        {
            return m_remote.DDSDeleteDDSFolder(szData);
        }

        public string DDSClientPeerServices_GetRemotePrimaryDDSServer()
        {
            return m_remote.DDSClientGetPrimaryDDSServer();
        }
    }
}

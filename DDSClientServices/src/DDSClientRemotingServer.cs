using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using DDSErrorLib;

namespace DDSClientServices
{
    /// <summary>
    /// Serves DDSClientRemotingServerImpl to the peers (DDSClientPeerRemotingServices) over a .NET
    /// remoting TCP channel on the client's RemotingPort (registry, default 11002).
    /// </summary>
    public class DDSClientRemotingServer
    {
        public const string ObjectUri = "DDSClientRemotingServer";
        public const int DefaultPort = 11002;

        private TcpChannel m_channel;
        private static bool s_bRegistered;

        /// <summary>The remoting port from the client's registry key.</summary>
        public static int GetPort()
        {
            int port = DefaultPort;
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client\", false))
                {
                    object value = (key == null) ? null : key.GetValue("RemotingPort");
                    if (value != null)
                    {
                        // A value that does not convert, or any registry failure, leaves the
                        // default port because of the catch below.
                        port = Convert.ToInt32(value);
                    }
                }
            }
            catch (Exception)
            {
            }
            return port;
        }

        /// <summary>Opens the channel.</summary>
        public void Start()
        {
            // A second Start while the channel is open does nothing.
            if (m_channel != null)
            {
                return;
            }
            IDictionary props = new Hashtable();
            // The channel gets its own name rather than the default "tcp". This lets the peer
            // client's default channel be registered in the same process.
            props["name"] = ObjectUri;
            props["port"] = GetPort();
            m_channel = new TcpChannel(props, null, null);
            ChannelServices.RegisterChannel(m_channel, false);
        }

        /// <summary>Registers the served object (once a process: a restart keeps the registration).</summary>
        public void InitRemoting()
        {
            if (!s_bRegistered)
            {
                // SingleCall creates a new DDSClientRemotingServerImpl for every call, so no state
                // survives between calls.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(DDSClientRemotingServerImpl), ObjectUri, WellKnownObjectMode.SingleCall);
                s_bRegistered = true;
            }
        }

        public void Stop()
        {
            if (m_channel != null)
            {
                try
                {
                    m_channel.StopListening(null);
                    ChannelServices.UnregisterChannel(m_channel);
                }
                catch (Exception e)
                {
                    new LBLogger("DDSClientRemotingServer").LogException(e);
                }
                // Clearing the field lets a later Start open a fresh channel.
                m_channel = null;
            }
        }
    }
}

using System;
using System.Threading;

using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

using Microsoft.Win32;

using DDSErrorLib;
using NICManagement;

namespace DDSClientServices
{
    public class UDPListener
    {
        private DDSClientAliveServers   m_ddsAliveServers;	// DDS servers that we have received a live signal from

        private LBLogger                m_log = new LBLogger("UDPListener");
        private AdvUdpClient            _listener;

        static IPAddress                m_GroupAddress;
        static IPEndPoint               m_RemoteEP;
        static IPAddress                _ipLocalEndpointAddress; // Not really used here

        // Multicast address info - these are picked up from registry values with defaults of:
        // DDSClientUDPMulticastPort    8080
        // DDSClientUDPMulticastAddress 224.0.1.0 // First free address above Internetwork Control Block (224.0.0.0/8)
        //
        // Technically this should be ignored by gateways but different network setups
        // can cause issues. For this reason:  *** DON'T USE THESE NUMBERS UNLESS ITS NECESSARY ***
        private int GroupPort = 8080;
        private String m_szMulticastGroupAddress = "224.0.1.0";
        private String m_szNICAffinity = "Any";
        private int m_iUDPPort = 48999;

        // Flag to tell the listener thread to shutdown gracefully.
        private int m_lShutdownFlag = 0;

        //Signal that the UDP Listener is now ready to receive UDP messages
        public ManualResetEvent _listenerStarted = new ManualResetEvent(false);
        public readonly int _StartupWaitTimeout = 30000; //  30 seconds

        public UDPListener(DDSClientAliveServers ddsAliveServers, String szBindAddress)
        {
            m_ddsAliveServers = ddsAliveServers;
            m_szNICAffinity = szBindAddress;
        }

        public bool Initialize()
        {
            bool bRet = false;

            try
            {
                _listenerStarted.Reset();

                // Get multicast registry values - if any cause problems then the defaults remain
                string regPath = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
                bool readOnly = false;
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(regPath, readOnly);

                Object o = rk.GetValue("UDPMulticastPort");
                if (o != null)
                {
                    GroupPort = Convert.ToInt32(o);
                }
                
                o = rk.GetValue("UDPMulticastAddress");
                if (o != null)
                {
                    m_szMulticastGroupAddress = o.ToString();
                }
                 
                o = rk.GetValue("UDPPort");
                if (o != null)
                {
                    m_iUDPPort = Convert.ToInt32(o);
                }

                rk.Close();

            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
            }

            m_log.Log("UDPMulticastPort=" + GroupPort.ToString());
            m_log.Log("UDPMulticastAddress=" + m_szMulticastGroupAddress);
            m_log.Log("UDPPort=" + m_iUDPPort.ToString());

            if (_listener != null)
            {
                m_log.Log("Error - listener != null in Initialize");
                // Try and cleanup
                CleanUp();
            }

            try
            {
                // Create the listener
                LocalEndPoint localEndPoint = new LocalEndPoint("DDSClientUDPListener");
                _ipLocalEndpointAddress = localEndPoint.GetLocalIPAddress(m_szNICAffinity);

                IPEndPoint localUDPEndPoint = new IPEndPoint(_ipLocalEndpointAddress, GroupPort);
                m_log.Log("About to create listener for " + m_szNICAffinity);
                _listener = new AdvUdpClient(localUDPEndPoint, 2000);

                if (_listener == null)
                {
                    m_log.Log("Created listener is null for " + m_szNICAffinity);
                }
                else
                {
                    m_log.Log("Listener created OK for " + m_szNICAffinity);
                }

                m_GroupAddress = IPAddress.Parse(m_szMulticastGroupAddress);
                m_log.Log("Listening for UDP on " + _ipLocalEndpointAddress.ToString() + ":" + GroupPort);

                // Allow a required number of hops - otherwise only LAN available
                m_log.Log("Calling JoinMulticastGroup");
                // A group setting that names this machine (a unicast address) needs no join.
                if ((m_GroupAddress.GetAddressBytes()[0] & 0xF0) == 0xE0)
                    _listener.JoinMulticastGroup(m_GroupAddress, 100);
                m_log.Log("JoinMulticastGroup OK");

                // Create an IPEndPoint that represents the Group address on which
                // data will be sent and received...
                m_log.Log("Creating IPEndPoint for multicast");
                m_RemoteEP = new IPEndPoint(m_GroupAddress, GroupPort);
                m_log.Log("IPEndPoint created");

                // If we got to this point, then we have successfully joined the group.
                bRet = true;
            }
            catch (ThreadInterruptedException tie)
            {
                m_log.LogException(tie);
                bRet = false;
            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
                bRet = false;
            }

            return bRet;
        }

        public void CleanUp()
        {
            try
            {
               if (_listener != null)
               {
                  _listener.DropMulticastGroup(m_GroupAddress);
                  _listener.Close();
               }              

            }
            catch (Exception exception)
            {
               exception.ToString();

            }
            try
            {
               if (_listener != null)
               {
                  _listener.Close();
               }
            }
            catch (Exception e)
            {
                 e.ToString();
            }

            _listener = null;
            m_RemoteEP = null;
            m_GroupAddress = null;
            _ipLocalEndpointAddress = null;
        }

        public bool WaitForStartup()
        {
            bool bRes = false;

            bRes = _listenerStarted.WaitOne(_StartupWaitTimeout);

            return bRes;
        }

        // Signal the thread that its time to shutdown
        public void Stop()
        {
            Interlocked.Exchange(ref m_lShutdownFlag, 1);
        }

        /*****
         * This is the worker that actually performs the UDP subscription in a dedicated thread
         * It waits for a defined period to allow other servers to connect first (less likely to
         * receive DDS Server Alive messages).
         */
        public void DDSClientUDPListenerWorkerPoint()
        {

            Interlocked.Exchange(ref m_lShutdownFlag, 0);

            int iShouldShutDown = 1;
            int iSlipInMs = 20000;      // 20 seconds delay
            int iIncrementInMs = 2000;  //  2 seconds

            bool running = false;

            try
            {
                int iSocketErrorAttempts = 0;

                // Loop until the shutdown flag is asserted or the thread receives a shutdown command
                while (iShouldShutDown == 1)
                {
                    if (iSlipInMs > 0)
                    {
                        // Wait 2 seconds - let the server boot properly etc.
                        Thread.Sleep(iIncrementInMs);
                        iSlipInMs -= iIncrementInMs;
                        
                        // if we are not shutting down make sure we check the flag again
                        Interlocked.CompareExchange(ref iShouldShutDown, 2, m_lShutdownFlag);
                    }
                    else
                    {
                        m_log.Log("DDSClientUDPListenerWorkerPoint starting for " + m_szNICAffinity);

                        // Make sure the connection is closed down
                        CleanUp();

                        // Initialize the listener
                        if (!Initialize())
                        {
                            m_log.Log("DDSClientUDPListenerWorkerPoint::Initialize - FAILED");

                            _listenerStarted.Set();

                            Interlocked.CompareExchange(ref iShouldShutDown, 2, m_lShutdownFlag);
                            Thread.Sleep(5000);             // ensure main thread sees a wait signalled
                        }
                        else
                        {
                            m_log.Log("Signalling UDP Listener started normally.");
                            _listenerStarted.Set();

                            DateTime dtLastReceived = DateTime.Now; // not used
                            DateTime dtRestartAttempt = DateTime.Now;

                            // This is where we start listening for messages
                            while (!running)
                            {
                                try
                                {
                                    // Make sure the flag isn't asserted
                                    Interlocked.CompareExchange(ref iShouldShutDown, 2, m_lShutdownFlag);
                                    if (iShouldShutDown == 2)
                                    {
                                        // Fall out if time is up.
                                        break;
                                    }

                                    if (_listener == null)
                                    {
                                        m_log.Log("listener = null! - " + m_szNICAffinity);
                                    }

                                    IPEndPoint localUDPEndPoint = new IPEndPoint(_ipLocalEndpointAddress, GroupPort);
                                    Byte[] receiveBytes = _listener.Receive(ref localUDPEndPoint);
                                    m_log.Log("DDSClientUDPListenerWorkerPoint - Received UDP packet from " + localUDPEndPoint.ToString());

                                    // Convert the packet into a string
                                    string dataReceived = System.Text.Encoding.ASCII.GetString(receiveBytes, 0, receiveBytes.Length);

                                    // Attend to the packet
                                    HandleUPDBroadcast(dataReceived);

                                    // Update the receive timestamp
                                    dtRestartAttempt = DateTime.Now;
                                }
                                catch (SocketException se)
                                {
                                    // 10060, WSATIMEDOUT, time expired on socket, not a problem
                                    // 10035, WSAEWOULDBLOCK, the option is marked as non-blocking and the receive operation would block.
                                    if ((DateTime.Now - dtRestartAttempt).Minutes > 2 * (iSocketErrorAttempts + 1)) // Wait longer after each attempt
                                    {
                                        iSocketErrorAttempts++;
                                        if (iSocketErrorAttempts < 5)
                                        {
                                            m_log.Log("DDSClientUDPListenerWorkerPoint - Restarting (" + iSocketErrorAttempts.ToString() + ")");
                                            break;
                                        }
                                    }
                                    if (se.SocketErrorCode != SocketError.TimedOut && se.SocketErrorCode != SocketError.WouldBlock)
                                        Thread.Sleep(iIncrementInMs);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LBLogger tmpLog = new LBLogger("DDSClientUDPBroadcaster");
                tmpLog.LogException(ex);
            }

            // Cleanup
            CleanUp();

            m_log.Log("DDSClientUDPListenerWorkerPoint stopped.");
        }

        private void HandleUPDBroadcast(string szData)
        {
            char[] delimiter = { ':' };
            string[] tokens = szData.Split(delimiter);

            if (tokens.Length < 2)
            {
                return;
            }

            if (tokens[0] == "DDS_SERVER_ALIVE")
            {
                m_ddsAliveServers.ProcessDDSServerAliveIP(tokens[1], false);
            }
            else if (tokens[0] == "DDS_SERVER_SHUTDOWN")
            {
                m_ddsAliveServers.ProcessDDSServerShutdown(tokens[1]);
            }
        }

   }

}

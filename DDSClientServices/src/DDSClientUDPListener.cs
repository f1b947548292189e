using System;
using System.Net.Sockets;
using System.Threading;
using DDSErrorLib;
using Microsoft.Win32;

namespace DDSClientServices
{
    /// <summary>
    /// Runs UDP listener workers on their own threads and stops them together; thread[i] and
    /// m_UDPListeners[i] always belong to the same slot.
    /// </summary>
    public class DDSClientUDPListener
    {
        /*
        * We are listening on the network card that the LAN has affinity to, this will guarentee that
        * we are broadcasting this network.
        */

        private DDSClientAliveServers ddsAliveServers;

        // Support up to 5 network adapters.
        static private readonly int MAX_NICS = 5;
        private Thread[] thread = new Thread[MAX_NICS];
        private UDPListener[] m_UDPListeners = new UDPListener[MAX_NICS];
        private LBLogger m_log = new LBLogger("DDSClientUDPListener");
        /// <summary>
        /// Used for each Join in Stop, so one stuck listener can hold Stop for up to 120,000 ms
        /// (60,000 before the abort plus 60,000 after).
        /// </summary>
        static private readonly int _listenThreadShutdownTimeout = 60 * 1000;           // 60 seconds.

        public DDSClientUDPListener(DDSClientAliveServers ddsAliveServersObject)
        {
            ddsAliveServers = ddsAliveServersObject;
        }

        public void Start()
        {
            // A second Start while slot 0 is filled does nothing; Stop clears the slot, which lets
            // Start launch again.
            if (thread[0] != null)
            {
                return;
            }

            // Stays "Any" when the key or the NICAffinity value is absent.
            string szNICCardName = "Any";
            string szClientKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
            RegistryKey ddsClientKey = Registry.LocalMachine.OpenSubKey(szClientKey, false);
            if (ddsClientKey != null)
            {
                Object o = ddsClientKey.GetValue("NICAffinity");
                if (o != null)
                {
                    szNICCardName = o.ToString();
                }
                ddsClientKey.Close();
            }


            /*
             * Launch a single UDPListener in its own thread
             */
            m_UDPListeners[0] = new UDPListener(ddsAliveServers, szNICCardName);
            // Only slot 0 is ever filled here; Stop skips the empty slots.
            thread[0] = new Thread(new ThreadStart(m_UDPListeners[0].DDSClientUDPListenerWorkerPoint));
            thread[0].Priority = ThreadPriority.Normal;
            thread[0].Start();
        }

        public void Stop()
        {
            // Shutdown all UDP listeners that we have running.
            m_log.Log(LBLogger.Level.debug, "DDSClientUDPListener:Stopping");
            for (int intCounter = 0; intCounter != MAX_NICS; ++intCounter)
            {
                if (m_UDPListeners[intCounter] != null)
                {
                    // Stop the UDP listener.
                    m_UDPListeners[intCounter].Stop();

                    // The join comes after the listener's Stop, so the worker has already been
                    // told to return.
                    if (thread[intCounter] != null)
                    {
                        // Wait for the listening thread to exit.
                        if (false == thread[intCounter].Join(_listenThreadShutdownTimeout))
                        {
                            m_log.Log(LBLogger.Level.error, "DDSClientUDPListener:Thread shutdown timeout!");
                            // Abort can throw, for example on runtimes that do not support it; the
                            // catch keeps Stop going so the slot is still cleared.
                            try
                            {
                                // Abort the thread if it does not shutdown within the timeout interval.
                                thread[intCounter].Abort();

                                // Wait for the thread to actually die.
                                if (false == thread[intCounter].Join(_listenThreadShutdownTimeout))
                                {
                                    m_log.Log(LBLogger.Level.error, "DDSClientUDPListener:Second chance thread shutdown timeout!");
                                }
                                else
                                {
                                    m_log.Log(LBLogger.Level.debug, "DDSClientUDPListener: Second chance join success.");
                                }
                            }
                            catch (Exception e)
                            {
                                m_log.LogException(e);
                            }
                        }
                        else
                        {
                            m_log.Log(LBLogger.Level.debug, "DDSClientUDPListener: Shutdown join success.");
                        }
                        // Take the thread objects out of contention.
                        thread[intCounter] = null;
                    }

                    // Take the UDP listener object out of contention.
                    m_UDPListeners[intCounter] = null;
                }
            }
            m_log.Log(LBLogger.Level.debug, "DDSClientUDPListener:Stopped");
        }
    }
}

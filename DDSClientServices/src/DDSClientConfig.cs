using System;
using System.Collections;
using Microsoft.Win32;

namespace DDSClientServices
{
    /// <summary>
    /// The client service's settings from its registry key: the servers it is forced to know
    /// (ForcedServerAnnouncements, a multi-string of server alive announcements) and the server
    /// network names it accepts (ServerFilters, a multi-string; empty accepts every network).
    /// </summary>
    public class DDSClientConfig
    {
        const string szKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";

        public ArrayList m_aForcedServers = new ArrayList();
        public ArrayList m_ServerFilters = new ArrayList();

        public void LoadConfig()
        {
            m_aForcedServers.Clear();
            m_ServerFilters.Clear();

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(szKey, false))
            {
                if (key == null)
                {
                    return;
                }
                string[] forced = key.GetValue("ForcedServerAnnouncements") as string[];
                if (forced != null)
                {
                    m_aForcedServers.AddRange(forced);
                }
                string[] filters = key.GetValue("ServerFilters") as string[];
                if (filters != null)
                {
                    m_ServerFilters.AddRange(filters);
                }
            }
        }
    }
}

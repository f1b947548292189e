/*
 * Builds the registry subkey path for this server instance: a fixed base path, with the trimmed
 * InstanceName app setting appended after " - " when that setting is present.
 */
using System;

namespace DDSDataInterface
{
    public class ServerInstanceInfo
    {
        #region Properties

        public static string InstanceRegistryKey
        {
            get
            {
                string registryPath = "Software\\TelroLin Software\\ObnoTra\\ObnoTra Server";

                // A missing, empty or all-whitespace setting leaves the base path unchanged; a
                // setting of " A " gives the base path plus " - A".
                if (System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null &&
                    System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
                {
                    registryPath = registryPath + " - " + System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim();
                }

                return registryPath;
            }
        }

        #endregion Properties
    }
}

// Stand-in for the larger program's PlatformServices library (OS name and product type),
// written over System.Environment and the registry's ProductOptions value.
using System;
using Microsoft.Win32;

namespace PlatformServices
{
    public class OSInfo
    {
        /// <summary>The operating system's name and version, e.g. "Microsoft Windows NT 6.1.7601 Service Pack 1".</summary>
        public static string GetOSName()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// "Workstation", "Server" or "Domain Controller" from the registry's ProductOptions;
        /// "" when the product type is unknown (no such value, as on a non-Windows system).
        /// </summary>
        public static string GetOSProductType()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions", false))
                {
                    string type = (key == null) ? null : key.GetValue("ProductType") as string;
                    switch (type)
                    {
                        case "WinNT": return "Workstation";
                        case "ServerNT": return "Server";
                        case "LanmanNT": return "Domain Controller";
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}

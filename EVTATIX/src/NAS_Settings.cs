using System;
using Microsoft.Win32;

namespace EVTATIX
{
    /// <summary>
    /// NAS share settings stored in the registry.
    /// </summary>
    public class NAS_Settings
    {
        #region Properties
        public Int32 iNASMode;
        public string sNASDriveLetter;
        public string sNASShareUNC;
        public string sEncryptedNASShareUsername;
        public string sEncryptedNASSharePassword;
        public Int32 iNASUseCredentials;
        #endregion

        /// <summary>
        /// Retrieve all settings from registry
        /// </summary>
        /// <param name="strKey">Registry path including key</param>
        /// <param name="bChanged">Reference for tracking changes</param>
        public void GetFromRegistry(string strKey, ref bool bChanged)
        {
            // Open sub key
            bool bWriteable = false;
            object oKey = "";
            // Opened read-only under HKEY_LOCAL_MACHINE. If strKey does not exist, regKey is null
            // and the first GetValue throws.
            RegistryKey regKey = (Registry.LocalMachine).OpenSubKey(strKey, bWriteable);

            // Initilize variables
            iNASMode = 0;
            sNASDriveLetter = "";
            sEncryptedNASSharePassword = "";
            sEncryptedNASShareUsername = "";
            sNASShareUNC = "";
            // Credentials are used by default. This default is kept when the NASUseCredentials
            // value is missing.
            iNASUseCredentials = 1;

            // Do NAS mode
            oKey = regKey.GetValue("NASMode");
            if (oKey != null)
            {
                // The value is read as text and then parsed, so both DWORD and string registry
                // values are accepted. A non-numeric string throws FormatException to the caller.
                iNASMode = Convert.ToInt32(oKey.ToString());
            }
            else
            {
                // bChanged is only ever set to true here and never reset. The caller must start it
                // as false, and afterwards it means at least one value was missing and a default
                // was used.
                bChanged = true;
            }

            // Do NAS use username and password 
            oKey = regKey.GetValue("NASUseCredentials");
            if (oKey != null)
            {
                iNASUseCredentials = Convert.ToInt32(oKey.ToString());
            }
            else
            {
                bChanged = true;
            }

            // Do NAS drive letter
            oKey = regKey.GetValue("NASDriveLetter");
            if (oKey != null)
            {
                sNASDriveLetter = oKey.ToString();
            }
            else
            {
                bChanged = true;
            }

            // Do NAS Password
            oKey = regKey.GetValue("NASSharePassword");
            if (oKey != null)
            {
                // The stored text is copied as it is. Decrypting it is left to the caller.
                sEncryptedNASSharePassword = oKey.ToString();
            }
            else
            {
                bChanged = true;
            }

            // Do NAS Username
            oKey = regKey.GetValue("NASShareUsername");
            if (oKey != null)
            {
                sEncryptedNASShareUsername = oKey.ToString();
            }
            else
            {
                bChanged = true;
            }

            // Do NAS UNC
            oKey = regKey.GetValue("NASShareUNC");
            if (oKey != null)
            {
                sNASShareUNC = oKey.ToString();
            }
            else
            {
                bChanged = true;
            }

            // Close registry key
            regKey.Close();

        }//GetFromRegistry()


    }//Class
}//namespace

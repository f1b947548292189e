using System;

namespace EVTATIX
{
    /// <summary>
    /// Maps, unmaps and tests NAS share connections.
    /// </summary>
    public class NAS
    {
        // Structures
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public struct NETRESOURCEA
        {
            /// <summary>
            /// The field order and the ANSI charset must match the native NETRESOURCEA layout,
            /// because the struct is marshalled sequentially into WNetAddConnection2A.
            /// </summary>
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string lpLocalName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string lpRemoteName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string lpComment;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string lpProvider;
            /// <summary>
            /// ToString override to print the current structure, used mainly for debugging
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Null fields print as empty text, so this is safe to call on a partly filled
                // struct.
                return "LocalName: " + lpLocalName + " RemoteName: " + lpRemoteName + " Comment: " + lpComment + " lpProvider: " + lpProvider;
            }
        }

        // Declare connection options
        /// <summary>
        /// Connection options
        /// </summary>
        private enum AddConnectionOptions
        {
            /// <summary>
            /// The values match the Win32 CONNECT_* flags and must not be renumbered. The type is
            /// int, so CONNECT_RESERVED needs unchecked to hold 0xFF000000.
            /// </summary>
            CONNECT_UPDATE_PROFILE=0x0001, // Don't use this
            CONNECT_UPDATE_RECENT = 0x0002, // Don't use this
            CONNECT_TEMPORARY = 0x0004, // Make a temporary mapping
            CONNECT_INTERACTIVE = 0x0008, // Don't use this
            CONNECT_PROMPT = 0x0010, // Don't use this
            CONNECT_NEED_DRIVE = 0x0020, // Don't use this
            CONNECT_REFCOUNT = 0x0040, // Don't use this
            CONNECT_REDIRECT = 0x0080, // Don't use this
            CONNECT_LOCALDRIVE = 0x0100, // Don't use this
            CONNECT_CURRENT_MEDIA = 0x0200, // Don't use this
            CONNECT_DEFERRED = 0x0400, // Don't use this
            CONNECT_RESERVED = unchecked((int)0xFF000000), // Don't use this
            CONNECT_COMMANDLINE = 0x0800, // Don't use this
            CONNECT_CMD_SAVECRED = 0x1000, // Save current credentials as additional credentials during WNetAddConnection2 that you have not previously saved
            CONNECT_CRED_RESET = 0x2000 // Reset all CAPI caches before credential validation during WNetAddConnection2 or WNetAddConnection3 calls
        }

        // Declare resource types
        /// <summary>
        /// Resource types
        /// </summary>
        public enum ResourceType
        {
            /// <summary>
            /// The values match the Win32 RESOURCETYPE_* constants passed in dwType.
            /// </summary>
            RESOURCETYPE_ANY = 0x00000000, // All resources
            RESOURCETYPE_DISK = 0x00000001, // Disk resources
            RESOURCETYPE_PRINT = 0x00000002, // Print resources
            RESOURCETYPE_RESERVED = 0x00000008 // Reserved
        }

        // Declare connection scope
        /// <summary>
        /// Connection Scope
        /// </summary>
        public enum ResourceScope
        {
            /// <summary>
            /// The values match the Win32 RESOURCE_* scope constants passed in dwScope.
            /// </summary>
            RESOURCE_CONNECTED = 0x00000001,  // Enumerate currently connected resources
            RESOURCE_GLOBALNET = 0x00000002,  // Enumerate all resources on the network, we use this for NAS shares
            RESOURCE_REMEMBERED = 0x00000003, // Enumerate remembered (persistent) connections
            RESOURCE_RECENT = 0x00000004, // Enumerate recent connections, do not use
            RESOURCE_CONTEXT = 0x00000005 // Context-sensitive enumeration, that is, container-specific enumeration for the user's current network context
        }

        // Declare resource display types
        /// <summary>
        /// Resource Display Types
        /// </summary>
        public enum ResourceDisplayType
        {
            /// <summary>
            /// The values match the Win32 RESOURCEDISPLAYTYPE_* constants passed in dwDisplayType.
            /// </summary>
            RESOURCEDISPLAYTYPE_GENERIC = 0x0,
            RESOURCEDISPLAYTYPE_DOMAIN = 0x1,
            RESOURCEDISPLAYTYPE_SERVER = 0x2,
            RESOURCEDISPLAYTYPE_SHARE = 0x3,
            RESOURCEDISPLAYTYPE_FILE = 0x4,
            RESOURCEDISPLAYTYPE_GROUP = 0x5,
            RESOURCEDISPLAYTYPE_NETWORK = 0x6,
            RESOURCEDISPLAYTYPE_ROOT = 0x7,
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x8,
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x9,
            RESOURCEDISPLAYTYPE_TREE = 0xa,
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0xb
        }

        // Declare resource usage types
        /// <summary>
        /// Resource usage types
        /// </summary>
        public enum ResourceUsage
        {
            /// <summary>
            /// The values are bit flags. RESOURCEUSAGE_ALL is 0x1 | 0x2 | 0x10 = 0x13.
            /// </summary>
            RESOURCEUSAGE_CONNECTABLE = 0x00000001,
            RESOURCEUSAGE_CONTAINER = 0x00000002,
            RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
            RESOURCEUSAGE_SIBLING = 0x00000008,
            RESOURCEUSAGE_ATTACHED = 0x00000010,
            RESOURCEUSAGE_ALL = (RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED),
        }

        /// <summary>
        /// External routine for mapping to NAS shares
        /// </summary>
        /// <param name="lpNetResource">NETRESOURCEA type resource</param>
        /// <param name="lpPassword">Password for share</param>
        /// <param name="UserName">Username for share</param>
        /// <param name="dwFlags">Flags for call</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("mpr.dll", EntryPoint = "WNetAddConnection2A")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public static extern int WNetAddConnection2A([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] NETRESOURCEA[] lpNetResource, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpPassword, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string UserName, int dwFlags);

        /// <summary>
        /// External cancel connection
        /// </summary>
        /// <param name="name"></param>
        /// <param name="flags"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2")]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        /// <summary>
        /// Map NAS drive
        /// </summary>
        /// <param name="bUseCredentials">Use username and password</param>
        /// <param name="sDriveLetter">Drive letter</param>
        /// <param name="sUNC">UNC Path to share i.e. \\myNASbox\test</param>
        /// <param name="sPassword">Password</param>
        /// <param name="sUsername">Username</param>
        /// <param name="sError">Error text</param>
        public bool MAP_Drive(bool bUseCredentials, string sDriveLetter, string sUNC, string sPassword, string sUsername, ref string sError)
        {
            bool bmapped = false;
            sError = "";

            try
            {
                // WNetAddConnection2A takes a pointer to one NETRESOURCEA, which is passed here as
                // a one-element array.
                NETRESOURCEA[] n = new NETRESOURCEA[1];
                //fill in the type info
                n[0] = new NETRESOURCEA();
                // Scope, display type and usage are set for completeness. For WNetAddConnection2,
                // the type together with the local and remote names is what decides the
                // connection.
                n[0].dwType = (int)ResourceType.RESOURCETYPE_DISK;
                n[0].dwScope = (int)ResourceScope.RESOURCE_GLOBALNET;
                n[0].dwDisplayType = (int)ResourceDisplayType.RESOURCEDISPLAYTYPE_SHARE;
                n[0].dwUsage = (int)ResourceUsage.RESOURCEUSAGE_CONNECTABLE;

                //figure out our AddConnectionOptions
                int dwFlags = 0;

                //local drive letter the NAS share is to be mapped to
                n[0].lpLocalName = sDriveLetter.ToUpper() + ":";
                //remote UNC path to NAS
                n[0].lpRemoteName = sUNC;
                //provider, set to null to use the remote network API managed by the remote machine
                n[0].lpProvider = null;

                //do the actual call
                int iReturn = 1;
                // Without credentials, null is passed for both password and user name, so Windows
                // connects with the credentials of the current user. With credentials, both
                // strings are passed even when empty.
                if (bUseCredentials)
                    iReturn = WNetAddConnection2A(n, sPassword, sUsername, dwFlags);
                else
                    iReturn = WNetAddConnection2A(n, null, null, dwFlags);

                //check return
                if (iReturn == 0)
                {
                    bmapped = true;
                }
                else
                {
                    sError = "MAP Faied with error code " + iReturn.ToString();
                }
            }
            catch (Exception E)
            {
                // All exceptions are turned into error text. The method never throws, and it
                // returns false on any failure.
                sError = E.ToString();
            }

            return bmapped;
        }// MAP_Drive

        /// <summary>
        /// Takes the bare drive letter, as MAP_Drive does, and appends ":" itself.
        /// </summary>
        public bool UNMAP_Drive(string sDriveLetter, ref string sError)
        {
            bool bUnMapped = false;
            sError = "";

            try
            {
                // A nonzero return code from WNetCancelConnection2 is not checked, so true here
                // only means that no exception was thrown. CONNECT_UPDATE_PROFILE also removes the
                // mapping from the remembered connections, and force=true disconnects even when
                // files on the drive are open.
                WNetCancelConnection2(sDriveLetter.ToUpper() + ":", (int)AddConnectionOptions.CONNECT_UPDATE_PROFILE, true);
                bUnMapped = true;
            }
            catch (Exception E)
            {
                sError = E.ToString();
            }

            return bUnMapped;

        }// UNMAP_Drive

        /// <summary>
        /// Test NAS Share Connection by mapping the share and cancelling the connection again
        /// </summary>
        /// <param name="bUseCredentials"></param>
        /// <param name="sDriveLetter"></param>
        /// <param name="sUNC"></param>
        /// <param name="sPassword"></param>
        /// <param name="sUsername"></param>
        /// <param name="sError"></param>
        /// <returns></returns>
        public bool TestNASConnection(bool bUseCredentials, string sDriveLetter, string sUNC, string sPassword, string sUsername, ref string sError)
        {
            // These steps must match MAP_Drive so that a passing test predicts a passing mapping.
            // The drive letter must be free, or the test fails even when the share can be reached.
            bool b = false;
            sError = "";

            try
            {
                NETRESOURCEA[] n = new NETRESOURCEA[1];
                n[0] = new NETRESOURCEA();
                n[0].dwType = (int)ResourceType.RESOURCETYPE_DISK;
                n[0].dwScope = (int)ResourceScope.RESOURCE_GLOBALNET;
                n[0].dwDisplayType = (int)ResourceDisplayType.RESOURCEDISPLAYTYPE_SHARE;
                n[0].dwUsage = (int)ResourceUsage.RESOURCEUSAGE_CONNECTABLE;
                int dwFlags = 0;

                n[0].lpLocalName = sDriveLetter.ToUpper() + ":";
                n[0].lpRemoteName = sUNC;
                n[0].lpProvider = null;

                int iReturn = 1;
                if (bUseCredentials)
                    iReturn = WNetAddConnection2A(n, sPassword, sUsername, dwFlags);
                else
                    iReturn = WNetAddConnection2A(n, null, null, dwFlags);

                if (iReturn == 0)
                {
                    // Cancels the test mapping straight away so that a successful test leaves no
                    // drive behind. It uses the same "X:" name that was just connected and the
                    // same force and profile settings as UNMAP_Drive.
                    WNetCancelConnection2(n[0].lpLocalName, (int)AddConnectionOptions.CONNECT_UPDATE_PROFILE, true);
                    b = true;
                }
                else
                {
                    sError = "Map failed with error code " + iReturn.ToString();
                }
            }
            catch (Exception E)
            {
                sError = E.ToString();
            }
            return b;
        }// TestNASConnection

    }// class

}// NameSpace

using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DDSClientServices
{
    /// <summary>The ACCESS_MASK meaning of generic rights (GENERIC_MAPPING).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _GENERIC_MAPPING
    {
        public uint GenericRead;
        public uint GenericWrite;
        public uint GenericExecute;
        public uint GenericAll;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _LUID_AND_ATTRIBUTES
    {
        public uint LowPart;
        public int HighPart;
        public uint Attributes;
    }

    /// <summary>PRIVILEGE_SET with room for one privilege.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _PRIVILEGE_SET
    {
        public uint PrivilegeCount;
        public uint Control;
        public _LUID_AND_ATTRIBUTES Privilege;
    }

    /// <summary>
    /// The Win32 calls that check a caller's access against a file's stored security descriptor.
    /// Windows only: they are reached only for a file whose backup carries a descriptor.
    /// </summary>
    internal static class Win32AccessCheck
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenThreadToken(IntPtr threadHandle, uint desiredAccess, bool openAsSelf, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern unsafe bool AccessCheck(byte* pSecurityDescriptor, IntPtr clientToken, uint desiredAccess,
            ref _GENERIC_MAPPING genericMapping, ref _PRIVILEGE_SET privilegeSet, ref uint privilegeSetLength,
            ref uint grantedAccess, out int accessStatus);
    }

    /// <summary>A second way to a temporary file when Path.GetTempFileName fails (its folder full of names).</summary>
    internal static class Win32TempFiles
    {
        public static bool GetTempName(out string szTempName)
        {
            szTempName = null;
            try
            {
                string szName = Path.Combine(Path.GetTempPath(), "DDS" + Guid.NewGuid().ToString("N") + ".tmp");
                using (new FileStream(szName, FileMode.CreateNew, FileAccess.Write))
                {
                }
                szTempName = szName;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

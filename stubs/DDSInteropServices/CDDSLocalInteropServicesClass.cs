// Replacement for the larger program's DDSInteropServices COM component
// (CDDSLocalInteropServicesClass: backup read and restore of files, security descriptors, share
// names of drives), written over System.IO and the registry. A backup read hands on the file's
// plain bytes, and RestoreFileNT writes such bytes (the restored data) back as the file.
// Share names come from where Windows keeps them in the registry: mapped drives under
// HKCU\Network\<letter> (RemotePath), local shares under
// HKLM\SYSTEM\CurrentControlSet\Services\LanmanServer\Shares (a "Path=" line per share).
// Return codes are Win32 error codes (0 is success).
using System;
using System.IO;
using Microsoft.Win32;

namespace DDSInteropServices
{
    public class CDDSLocalInteropServicesClass
    {
        const uint ERROR_FILE_NOT_FOUND = 2;
        const uint ERROR_PATH_NOT_FOUND = 3;
        const uint ERROR_ACCESS_DENIED = 5;
        const uint ERROR_SHARING_VIOLATION = 32;
        const uint ERROR_INVALID_DATA = 13;
        const uint ERROR_NOT_CONNECTED = 2250;
        const uint NERR_NetNameNotFound = 2310;

        FileStream m_backupFile;

        static string ToNative(string path)
        {
            if (path.StartsWith(@"\\?\"))
            {
                path = path.Substring(4);
            }
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        static uint ErrorCode(Exception e)
        {
            if (e is FileNotFoundException) return ERROR_FILE_NOT_FOUND;
            if (e is DirectoryNotFoundException) return ERROR_PATH_NOT_FOUND;
            if (e is UnauthorizedAccessException) return ERROR_ACCESS_DENIED;
            if (e is IOException) return ERROR_SHARING_VIOLATION;
            return ERROR_INVALID_DATA;
        }

        /// <summary>Opens the file for a backup read (others may keep writing it).</summary>
        public uint BeginBackupFileNT(string szPathname, string szFlags)
        {
            CloseBackupFileNT();
            try
            {
                m_backupFile = new FileStream(ToNative(szPathname), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return 0;
            }
            catch (Exception e)
            {
                return ErrorCode(e);
            }
        }

        /// <summary>Reads up to iBytesToRead bytes; buffer is a byte[] of the bytes read.</summary>
        public void ReadBackupFileNT(int iBytesToRead, out object buffer, out uint uiBytesRead)
        {
            byte[] bytes = new byte[iBytesToRead];
            int read = m_backupFile.Read(bytes, 0, iBytesToRead);
            if (read < iBytesToRead)
            {
                Array.Resize(ref bytes, read);
            }
            buffer = bytes;
            uiBytesRead = (uint)read;
        }

        public void CloseBackupFileNT()
        {
            if (m_backupFile != null)
            {
                m_backupFile.Close();
                m_backupFile = null;
            }
        }

        /// <summary>
        /// Writes the restored data in szSourcePathname as the file szTargetPathname. The flags
        /// ("NOPERMS" or "") concern permissions, which the data does not carry here.
        /// </summary>
        public uint RestoreFileNT(string szSourcePathname, string szTargetPathname, string szFlags)
        {
            try
            {
                string target = ToNative(szTargetPathname);
                string folder = Path.GetDirectoryName(target);
                if (folder != "" && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.Copy(ToNative(szSourcePathname), target, true);
                return 0;
            }
            catch (Exception e)
            {
                return ErrorCode(e);
            }
        }

        /// <summary>The file's security descriptor in binary form, when the platform gives one.</summary>
        public bool GetFileSD(string szPathname, out object sd, ref uint uiBufferSize)
        {
            sd = null;
            try
            {
                byte[] bytes = File.GetAccessControl(ToNative(szPathname)).GetSecurityDescriptorBinaryForm();
                sd = bytes;
                uiBufferSize = (uint)bytes.Length;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The UNC name (\\machine\share) a drive letter ("X:") is mapped to.</summary>
        public uint GetShareNameFromDriveLetter(string szDrive, out string szShareName)
        {
            szShareName = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Network\" + szDrive.TrimEnd(':', '\\'), false))
            {
                string remote = (key == null) ? null : key.GetValue("RemotePath") as string;
                if (string.IsNullOrEmpty(remote))
                {
                    return ERROR_NOT_CONNECTED;
                }
                szShareName = remote;
                return 0;
            }
        }

        /// <summary>The local path of a UNC path (\\machine\share\rest, any "::" end mark aside) to one of this machine's shares.</summary>
        public uint GetLocalPathFromShareName(string szUncPath, out string szLocalPath)
        {
            szLocalPath = null;
            string[] parts = szUncPath.TrimEnd(':').TrimStart('\\').Split(new char[] { '\\' }, 3);
            if (parts.Length < 2)
            {
                return NERR_NetNameNotFound;
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\LanmanServer\Shares", false))
            {
                string[] lines = (key == null) ? null : key.GetValue(parts[1]) as string[];
                if (lines != null)
                {
                    foreach (string line in lines)
                    {
                        if (line.StartsWith("Path=", StringComparison.OrdinalIgnoreCase))
                        {
                            string path = line.Substring(5);
                            szLocalPath = parts.Length > 2 ? path.TrimEnd('\\') + "\\" + parts[2] : path;
                            return 0;
                        }
                    }
                }
            }
            return NERR_NetNameNotFound;
        }

        /// <summary>0 when the folder can be listed, else the Win32 error code.</summary>
        public uint CheckDirectoryAccess(string szPath, string szFlags)
        {
            try
            {
                string folder = ToNative(szPath);
                if (!Directory.Exists(folder))
                {
                    return ERROR_PATH_NOT_FOUND;
                }
                Directory.GetFileSystemEntries(folder);
                return 0;
            }
            catch (Exception e)
            {
                return ErrorCode(e);
            }
        }
    }
}

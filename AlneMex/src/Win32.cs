/*
 * Declares the Win32 calls for named shared memory (file mappings and their views), events,
 * mutexes, waits and local memory, plus the security descriptor calls, and builds one DACL for
 * those named objects. Every Create call takes SECURITY_ATTRIBUTES by ref, and its
 * lpSecurityDescriptor can point at a descriptor whose DACL is IPCObjectsDacl. The DACL is built
 * from SDDL when the class is first used and held in unmanaged memory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;

namespace AlneMex
{
    class Win32
    {
        // Just some symbolic constants that we need
        public const UInt32 PAGE_READWRITE = 4;
        /// <summary>
        /// Access flag for OpenFileMapping and MapViewOfFile: a view opened with it can be both
        /// written and read.
        /// </summary>
        public const int FILE_MAP_WRITE = 2;
        /// <summary>
        /// What WaitForSingleObject returns when the handle was signaled or the mutex was taken.
        /// </summary>
        public const int WAIT_OBJECT_0 = 0;
        public const int LMEM_FIXED = 0x0000;
        public const int LMEM_ZEROINIT = 0x0040;
        /// <summary>
        /// Fixed, zero-filled memory for LocalAlloc: 0x0000 | 0x0040 gives 0x0040.
        /// </summary>
        public const int LPTR = (LMEM_FIXED | LMEM_ZEROINIT);
        public const int SECURITY_DESCRIPTOR_MIN_LENGTH = 10000;
        public const int SECURITY_DESCRIPTOR_REVISION = 1;

        // File and Mapping handling APIs
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFileMapping(UInt32 hFile,
            ref SECURITY_ATTRIBUTES lpAttributes, UInt32 flProtect,
            UInt32 dwMaximumSizeHigh,
            UInt32 dwMaximumSizeLow,
            string lpName);

        /// <summary>
        /// Overload for a file handle held as IntPtr; the overload above takes the handle as a
        /// 32-bit number.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile,
            ref SECURITY_ATTRIBUTES lpAttributes, UInt32 flProtect,
            UInt32 dwMaximumSizeHigh,
            UInt32 dwMaximumSizeLow,
            string lpName);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr OpenFileMapping(UInt32 dwDesiredAccess,
            bool bInheritHandle, string lpName);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject,
                UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh,
                UInt32 dwFileOffsetLow, UInt32 dwNumberOfBytesToMap);

        /// <summary>
        /// Takes the base address that MapViewOfFile returned; the mapping handle itself is closed
        /// separately with CloseHandle.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        // Generic handling APIs
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr hObject);

        // Event handling APIs
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr CreateEvent(ref SECURITY_ATTRIBUTES lpEventAttributes,
            [MarshalAs(UnmanagedType.Bool)] bool bManualReset,
            [MarshalAs(UnmanagedType.Bool)] bool bInitialState,
            String lpName);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetEvent(IntPtr hEvent);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool ResetEvent(IntPtr hEvent);

        // Mutex APIs
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern IntPtr CreateMutex(ref SECURITY_ATTRIBUTES lpMutexAttributes,
             [MarshalAs(UnmanagedType.Bool)]bool bInitialOwner,
             string lpName);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool ReleaseMutex(IntPtr hMutex);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint WaitForSingleObject(IntPtr hHandle,
                UInt32 dwMilliseconds);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint GetLastError();

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint LocalAlloc(uint uFlags, uint uBytes);

        /// <summary>
        /// Overload taking a pointer-sized byte count and returning the block's address as IntPtr;
        /// the overload above returns it as a 32-bit number.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr LocalAlloc(uint uFlags, UIntPtr uBytes);

        /// <summary>
        /// LocalFree returns zero when the block was freed.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint LocalFree(IntPtr hMem);

        [DllImport("Advapi32.dll", CharSet = CharSet.Auto)]
        public static extern bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, uint dwRevision);

        /// <summary>
        /// An absolute descriptor keeps only the pointer to pDacl, so the DACL it is given must
        /// stay allocated for as long as the descriptor is used.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, bool bDaclPresent, IntPtr pDacl, bool bDaclDefaulted);

        /// <summary>
        /// The DACL of the named objects that the client service (SYSTEM) and the programs of the
        /// users at this machine (tray, Send To) share: full access, which their Create calls ask
        /// for, for SYSTEM, Administrators and interactive users, and none for anyone else. Made
        /// once and kept for the life of the process.
        /// </summary>
        public static readonly IntPtr IPCObjectsDacl = MakeDacl("D:(A;;GA;;;SY)(A;;GA;;;BA)(A;;GA;;;IU)");

        /// <summary>
        /// Parses the SDDL text (its DACL part only), writes the ACL in binary form and copies it
        /// to unmanaged memory, whose pointer the caller then owns. Bad SDDL throws, which here
        /// makes the class's static initialization fail.
        /// </summary>
        static IntPtr MakeDacl(string szSddl)
        {
            RawAcl acl = new RawSecurityDescriptor(szSddl).DiscretionaryAcl;
            byte[] bytes = new byte[acl.BinaryLength];
            acl.GetBinaryForm(bytes, 0);
            IntPtr pAcl = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, pAcl, bytes.Length);
            return pAcl;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            /// <summary>
            /// The caller sets this to the struct's marshaled size.
            /// </summary>
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            /// <summary>
            /// Marshaled as a 4-byte Win32 BOOL by default.
            /// </summary>
            public bool bInheritHandle;
        }
    }

}

/*
 * Passes one text message at a time between processes through a named shared-memory block, guarded
 * by a named mutex and announced by a named auto-reset event. Win32CMC holds the Kernel32 and
 * Advapi32 declarations, and ClientMonitorComms uses them to build the named objects from its IPC
 * name. OpenIPC creates the mutex, event and page-file-backed mapping under a security descriptor,
 * then opens the mapping by name and maps a view. SetData and GetData return false until a view is
 * mapped. SetData writes a tick-stamped, null-terminated UTF-16 string and signals the event,
 * GetData waits for that event and reads back to the terminator, and CloseIPC releases the view
 * and handles.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AlneMex
{
    class Win32CMC
    {
        // Just some symbolic constants that we need
        public const UInt32 PAGE_READWRITE = 4;
        public const int FILE_MAP_WRITE = 2;
        public const int WAIT_OBJECT_0 = 0;
        public const int LMEM_FIXED = 0x0000;
        public const int LMEM_ZEROINIT = 0x0040;
        /// <summary>
        /// Combines fixed and zero-initialised flags, so LocalAlloc returns a zero-filled block
        /// usable directly as a pointer.
        /// </summary>
        public const int LPTR = (LMEM_FIXED | LMEM_ZEROINIT);
        /// <summary>
        /// Byte size of the block allocated for the security descriptor in InitKernelObjects.
        /// </summary>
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
        /// InitKernelObjects passes new IntPtr(-1) (INVALID_HANDLE_VALUE) as hFile, so the mapping
        /// is backed by the paging file rather than a disk file.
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

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        // Generic handling APIs
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr hObject);

        // Event handling APIs
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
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
        /// The UIntPtr overload returns an IntPtr, which is the form InitKernelObjects compares
        /// against IntPtr.Zero.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr LocalAlloc(uint uFlags, UIntPtr uBytes);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint LocalFree(IntPtr hMem);

        [DllImport("Advapi32.dll", CharSet = CharSet.Auto)]
        public static extern bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, uint dwRevision);

        [DllImport("Advapi32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, bool bDaclPresent, IntPtr pDacl, bool bDaclDefaulted);

        /// <summary>
        /// Sequential layout matches the Win32 structure, and nLength must be set to its marshalled
        /// size before use.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }
    }

    public class ClientMonitorComms
    {
        /// <summary>
        /// A .NET char is two bytes of UTF-16, so the mapping is 16384 chars, or 32768 bytes.
        /// </summary>
        private const uint BUFFER_SIZE_CHARS = (16 * 1024);      // 16k characters (twice that number of bytes)
        private const uint BUFFER_SIZE_BYTES = BUFFER_SIZE_CHARS * 2;

        private IntPtr m_BufferMutex = IntPtr.Zero;
        /// <summary>
        /// Handle returned by CreateFileMapping, kept open so the mapping object stays alive while
        /// this instance uses it.
        /// </summary>
        private IntPtr m_MMFHandle = IntPtr.Zero;
        /// <summary>
        /// Second handle to the same mapping, obtained by name in OpenIPC and used to map the view.
        /// </summary>
        private IntPtr m_FileMappingHandle = IntPtr.Zero;
        /// <summary>
        /// Base address of the mapped view; zero means SetData and GetData refuse to run.
        /// </summary>
        private IntPtr m_FMPtr = IntPtr.Zero;
        private IntPtr m_NewDataWaitingEventHandle = IntPtr.Zero;

        /// <summary>
        /// Reset to zero atomically by OpenIPC.
        /// </summary>
        private int m_iTerminateFlag;

        private bool m_bNT4;

        string m_szIPCName = "ClientMonitorComms";

        public ClientMonitorComms()
        {
            OperatingSystem OS = Environment.OSVersion;
            // True only on NT-family systems whose major version is 4 or lower.
            m_bNT4 = (OS.Platform == PlatformID.Win32NT) && (OS.Version.Major <= 4);

        }

        public ClientMonitorComms(string szName)
        {
            m_szIPCName = szName;
            OperatingSystem OS = Environment.OSVersion;
            m_bNT4 = (OS.Platform == PlatformID.Win32NT) && (OS.Version.Major <= 4);
        }

        /// <summary>
        /// Off NT4 the name gets the Global\ prefix so every session sees one object, e.g.
        /// "LANBak_ClientMonitorComms_Mutex" becomes "Global\LANBak_ClientMonitorComms_Mutex"; on
        /// NT4 the name is used unchanged.
        /// </summary>
        string GetKernelObjectName(string szName)
        {
            if (!m_bNT4)
            {
                return String.Format("Global\\{0}", szName);
            }
            else
            {
                return szName;
            }
        }

        /// <summary>
        /// The descriptor is allocated, given the DACL from Win32.IPCObjectsDacl, used for all
        /// three named objects, then freed on every path, including the early failures.
        /// </summary>
        bool InitKernelObjects(bool bCreate)
        {
            //force the ipc to create should we need to, as the server may not be listening yet, but we may still want to send data to it
            bCreate=true;
            
            IntPtr pSecurityDesc = Win32CMC.LocalAlloc(Win32CMC.LPTR, new UIntPtr((uint)Win32CMC.SECURITY_DESCRIPTOR_MIN_LENGTH));

            if (pSecurityDesc == IntPtr.Zero)
                return false;

            if (!Win32CMC.InitializeSecurityDescriptor(pSecurityDesc, Win32CMC.SECURITY_DESCRIPTOR_REVISION))
            {
                Win32CMC.LocalFree(pSecurityDesc);
                return false;
            }

            if (!Win32CMC.SetSecurityDescriptorDacl(pSecurityDesc, true, Win32.IPCObjectsDacl, false))
            {
                Win32CMC.LocalFree(pSecurityDesc);
                return false;
            }

            bool bSuccess = false;

            Win32CMC.SECURITY_ATTRIBUTES sa = new Win32CMC.SECURITY_ATTRIBUTES();
            sa.nLength = (uint)Marshal.SizeOf(sa);
            sa.lpSecurityDescriptor = pSecurityDesc;
            sa.bInheritHandle = false;

            // Not initially owned; if the named mutex already exists in another process, this call
            // opens that one, so both sides lock the same mutex.
            m_BufferMutex = Win32CMC.CreateMutex(ref sa, false, GetKernelObjectName(String.Format("LANBak_{0}_Mutex", m_szIPCName)));
            if (m_BufferMutex != IntPtr.Zero)
            {
                // Auto-reset and initially unsignalled: one successful wait in GetData resets it,
                // so each SetData releases a single waiter.
                m_NewDataWaitingEventHandle = Win32CMC.CreateEvent(ref sa, false, false, GetKernelObjectName(String.Format("LANBak_{0}_WaitEvent", m_szIPCName)));
                if (m_NewDataWaitingEventHandle != IntPtr.Zero)
                {
                    if (bCreate)
                    {
                        // Size is 0 high and 32768 low bytes. The returned handle is not checked,
                        // so a failed mapping only shows later when OpenIPC's OpenFileMapping
                        // returns zero.
                        m_MMFHandle = Win32CMC.CreateFileMapping(new IntPtr(-1), ref sa, Win32CMC.PAGE_READWRITE, 0, BUFFER_SIZE_BYTES,
                                                              GetKernelObjectName(String.Format("LANBak_{0}_Mapping", m_szIPCName)));

                        bSuccess = true;
                    }
                    else
                    {
                        bSuccess = true;
                    }
                }
            }
            else
            {
                UInt32 dwError = Win32CMC.GetLastError();
                Console.WriteLine("Error {0}", dwError);
            }

            if (pSecurityDesc != IntPtr.Zero)
            {
                Win32CMC.LocalFree(pSecurityDesc);
                pSecurityDesc = IntPtr.Zero;
            }
            return bSuccess;
        }

        /// <summary>
        /// Requires InitKernelObjects to succeed, then maps all 32768 bytes writable. It returns
        /// true once OpenFileMapping succeeds, even if MapViewOfFile yields zero, in which case
        /// later SetData and GetData calls return false.
        /// </summary>
        public bool OpenIPC(bool bCreate)
        {
            bool bSuccess = false;

            if (!InitKernelObjects(bCreate))
            {
                return false;
            }

            Interlocked.Exchange(ref m_iTerminateFlag, 0);

            m_FileMappingHandle = Win32CMC.OpenFileMapping(Win32CMC.FILE_MAP_WRITE, false, GetKernelObjectName(String.Format("LANBak_{0}_Mapping", m_szIPCName)));
            if (m_FileMappingHandle != IntPtr.Zero)
            {
                m_FMPtr = Win32CMC.MapViewOfFile(m_FileMappingHandle,
                    Win32CMC.FILE_MAP_WRITE, 0, 0, BUFFER_SIZE_BYTES);
                bSuccess = true;
            }

            return bSuccess;
        }

        /// <summary>
        /// Unmaps the view before closing the handles it came from, and clears each field so a
        /// second call does nothing; it always returns true.
        /// </summary>
        public bool CloseIPC()
        {
            if (m_FMPtr != IntPtr.Zero)
            {
                Win32CMC.UnmapViewOfFile(m_FMPtr);
                m_FMPtr = IntPtr.Zero;
            }
            if (m_FileMappingHandle != IntPtr.Zero)
            {
                Win32CMC.CloseHandle(m_FileMappingHandle);
                m_FileMappingHandle = IntPtr.Zero;
            }

            if (m_MMFHandle != IntPtr.Zero)
            {
                Win32CMC.CloseHandle(m_MMFHandle);
                m_MMFHandle = IntPtr.Zero;
            }

            if (m_NewDataWaitingEventHandle != IntPtr.Zero)
            {
                Win32CMC.CloseHandle(m_NewDataWaitingEventHandle);
                m_NewDataWaitingEventHandle = IntPtr.Zero;
            }

            if (m_BufferMutex != IntPtr.Zero)
            {
                Win32CMC.CloseHandle(m_BufferMutex);
                m_BufferMutex = IntPtr.Zero;
            }

            return true;
        }

        /// <summary>
        /// Uses a 1000 ms wait for the buffer mutex.
        /// </summary>
        public bool SetData(string szData)
        {
            return (SetData(szData, 1000));
        }

        public bool SetData(string szData, UInt32 uTimeoutDelay)
        {
            if (m_FMPtr == IntPtr.Zero)
            {
                return false;
            }

            // A timeout or an abandoned-mutex result both count as failure and leave the buffer
            // untouched.
            if (Win32CMC.WaitForSingleObject(m_BufferMutex, uTimeoutDelay) != Win32CMC.WAIT_OBJECT_0)
            {
                Trace.WriteLine("Warning: Failed to get buffer access in ClientMonitorComms.SetData.");
                return false;
            }

            bool bSuccess = false;
            
            try
            {
                unsafe
                {
                    char* pFM = (char*)(m_FMPtr.ToPointer());

                    // Prefixes the current DateTime tick count, so "hello" is stored as
                    // "<ticks>:hello".
                    szData = DateTime.Now.Ticks.ToString() + ":" + szData;

                    // At 16384 chars or more the text is cut to 16382, leaving room for the
                    // terminator; a 16383-char string is kept whole and, with its terminator,
                    // exactly fills the buffer.
                    if (szData.Length >= BUFFER_SIZE_CHARS)
                    {
                        szData = szData.Substring(0, (int)BUFFER_SIZE_CHARS - 2);
                    }

                    // Text left over from a longer earlier message stays past the new terminator,
                    // but GetData stops reading at the terminator.
                    for (int i = 0; i != szData.Length; i++)
                    {
                        *pFM = szData[i];
                        pFM = ((char*)pFM) + 1;
                    }
                    *pFM = '\0';

                    // Signalled while the mutex is still held, so a reader woken here then blocks
                    // on the mutex until the finally block releases it.
                    if (!Win32CMC.SetEvent(m_NewDataWaitingEventHandle))
                    {
                        Trace.WriteLine(String.Format("Warning: Failed to signal new data waiting ClientMonitorComms.SetData.  LastError={0}", Win32CMC.GetLastError()));
                        if (m_NewDataWaitingEventHandle == IntPtr.Zero)
                        {
                            Trace.WriteLine("ClientMonitorComms.SetData - m_NewDataWaitingEventHandle is null");
                        }
                    }
                    
                    // Counts as success even when SetEvent failed, because the data itself is
                    // already written.
                    bSuccess = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Runs on every path after the mutex was acquired, including exceptions from the
                // copy loop.
                Win32CMC.ReleaseMutex(m_BufferMutex);
            }

            return bSuccess;
        }

        /// <summary>
        /// Waits for the event first and then the mutex, each with the full dwTimeout, so the
        /// longest wait is twice dwTimeout; szData is only assigned when the read completes.
        /// </summary>
        public bool GetData(ref string szData, uint dwTimeout)
        {
            if (m_FMPtr == IntPtr.Zero)
            {
                return false;
            }

            if (Win32CMC.WaitForSingleObject(m_NewDataWaitingEventHandle, dwTimeout) != Win32CMC.WAIT_OBJECT_0)
            {
                return false;
            }

            if (Win32CMC.WaitForSingleObject(m_BufferMutex, dwTimeout) != Win32CMC.WAIT_OBJECT_0)
            {
                return false;
            }

            bool bSuccess = false;

            try
            {
                unsafe
                {

                    char* pFM = (char*)(m_FMPtr.ToPointer());


                    // The capacity is only an initial hint; the builder grows as needed for
                    // messages up to the 16383 chars SetData allows.
                    StringBuilder sb = new StringBuilder(4098);
                    // Reads until the first null char; a fresh page-file mapping is zero-filled,
                    // so reading before any write yields an empty string.
                    while ((*pFM) != '\0')
                    {
                        sb.Append(*pFM);
                        pFM = ((char*)pFM) + 1;
                    }

                    szData = sb.ToString();

                    bSuccess = true;

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Releases the mutex on every path once it was acquired.
                Win32CMC.ReleaseMutex(m_BufferMutex);
            }

            return bSuccess;
        }
    }
}

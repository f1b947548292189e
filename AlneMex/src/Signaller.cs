/*
 * Wraps one named Windows event shared across processes, using the same Global naming and DACL as
 * the IPC objects. Open creates the event, or opens it if it already exists. Set and Reset change
 * its state, Wait and IsSignalled query it, and Close releases the handle; each of these acts on
 * the handle Open stored. SendToIPC polls IsSignalled through its TerminateSignaller property to
 * abandon a request.
 */
using System;
using System.Diagnostics;

namespace AlneMex
{
	/// <summary>
	/// Provides methods for signalling/setting kernel event objects
	/// </summary>
	public class Signaller
	{
		private bool m_bNT4;
		private IntPtr m_EventHandle = IntPtr.Zero;
		string m_szEventName = "";

		//***********************************************************
		public Signaller(string szName)
		{
			m_szEventName = szName;

			System.OperatingSystem OS = System.Environment.OSVersion;
			// A major version of 4 or lower on the NT platform selects names without the Global
			// prefix.
			m_bNT4 = (OS.Platform == PlatformID.Win32NT && (OS.Version.Major <= 4));
		}

		//***********************************************************
		private string GetKernelObjectName(string szName)
		{
			return m_bNT4 ? szName : "Global\\" + szName;
		}

		//***********************************************************
		public bool Open(bool bManualReset, bool bInitialState)
		{
			// The descriptor takes its DACL from Win32.IPCObjectsDacl, the same one SendToIPC
			// uses, so both classes' objects share access rules; each failure frees the block
			// before returning false.
			IntPtr psecurity_descriptor = Win32CMC.LocalAlloc(Win32CMC.LMEM_ZEROINIT | Win32CMC.LMEM_FIXED, new UIntPtr(Win32CMC.SECURITY_DESCRIPTOR_MIN_LENGTH));

			if (psecurity_descriptor == IntPtr.Zero)
			{
				return false;
			}

			if (Win32CMC.InitializeSecurityDescriptor(psecurity_descriptor, Win32CMC.SECURITY_DESCRIPTOR_REVISION) == false)
			{
				Win32CMC.LocalFree(psecurity_descriptor);
				return false;
			}
			if (Win32CMC.SetSecurityDescriptorDacl(psecurity_descriptor, true, Win32.IPCObjectsDacl, false) == false)
			{
				Win32CMC.LocalFree(psecurity_descriptor);
				return false;
			}

			bool bRetVal = false;

			Win32CMC.SECURITY_ATTRIBUTES Sa = new Win32CMC.SECURITY_ATTRIBUTES();
			Sa.nLength = (uint)System.Runtime.InteropServices.Marshal.SizeOf(Sa);
			Sa.lpSecurityDescriptor = psecurity_descriptor;
			Sa.bInheritHandle = false;

			// If an event of that name already exists, it keeps its current type and state, and
			// bManualReset and bInitialState have no effect.
			m_EventHandle = Win32CMC.CreateEvent(ref Sa, bManualReset, bInitialState, GetKernelObjectName(m_szEventName));

			if (m_EventHandle != IntPtr.Zero)
			{
				bRetVal = true;
			}
			else
			{
				uint uiError = Win32CMC.GetLastError();
				Trace.WriteLine(String.Format("{0}={1:d}", "Error opening Signaller event", uiError));
			}

			// Freed after the CreateEvent call on both the success and failure paths.
			if (psecurity_descriptor != IntPtr.Zero)
			{
				Win32CMC.LocalFree(psecurity_descriptor);
				psecurity_descriptor = IntPtr.Zero;
			}

			return bRetVal;
		}

		//***********************************************************
		public void Set()
		{
			Win32CMC.SetEvent(m_EventHandle);
		}

		//***********************************************************
		public void Reset()
		{
			Win32CMC.ResetEvent(m_EventHandle);
		}

		//***********************************************************
		public uint Wait(uint uiTimeout)
		{
			// Returns the raw wait code; callers compare it with WAIT_OBJECT_0, and any other
			// value means a timeout or failure.
			return Win32CMC.WaitForSingleObject(m_EventHandle, uiTimeout);
		}

		//***********************************************************
		public bool IsSignalled()
		{
			// Zero-timeout poll that never blocks; on an auto-reset event a true result also
			// resets the event, so one Set is seen by only one poll.
			return Win32CMC.WaitForSingleObject(m_EventHandle, 0) == Win32CMC.WAIT_OBJECT_0;
		}

		//***********************************************************
		protected void Dispose(bool disposing)
		{
			// Only the disposing path closes the handle.
			if (disposing)
			{
				Close();
			}
		}

		//***********************************************************
		public void Close()
		{
			// Zeroing the field makes a second Close do nothing.
			if (m_EventHandle != IntPtr.Zero)
			{
				Win32CMC.CloseHandle(m_EventHandle);
				m_EventHandle = IntPtr.Zero;
			}
		}

		public class Win32CMC
		{
			/// <summary>
			/// Layout must match the Win32 SECURITY_ATTRIBUTES struct, and nLength is set from
			/// Marshal.SizeOf before each use.
			/// </summary>
			public struct SECURITY_ATTRIBUTES
			{
				public uint nLength;
				public IntPtr lpSecurityDescriptor;
				public bool bInheritHandle;
			}; // SECURITY_ATTRIBUTES;

			public const uint PAGE_READWRITE = 0x04;

			public const int FILE_MAP_WRITE = 0x00000002;

			/// <summary>
			/// Value WaitForSingleObject returns when the object was signalled.
			/// </summary>
			public const int WAIT_OBJECT_0 = 0;

			public const int LMEM_FIXED = 0;
			public const int LMEM_ZEROINIT = 64;
			public const int LPTR = 64;
			public const int SECURITY_DESCRIPTOR_MIN_LENGTH = 10000;
			public const int SECURITY_DESCRIPTOR_REVISION = 1;

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "CreateFileMapping")]
			public static extern IntPtr CreateFileMapping(
				uint hFile,
				ref SECURITY_ATTRIBUTES lpAttributes,
				uint flProtect,
				uint dwMaximumSizeHigh,
				uint dwMaximumSizeLow,
				string lpName);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "OpenFileMapping")]
			public static extern IntPtr OpenFileMapping(
				uint dwDesiredAccess,
				bool bInheritHandle,
				string lpName);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "MapViewOfFile")]
			public static extern IntPtr MapViewOfFile(
				IntPtr hFileMappingObject,
				uint dwDesiredAccess,
				uint dwFileOffsetHigh,
				uint dwFileOffsetLow,
				uint dwNumberOfBytesToMap);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "UnmapViewOfFile")]
			public static extern bool UnmapViewOfFile(
				IntPtr lpBaseAddress);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "CloseHandle")]
			public static extern bool CloseHandle(
				IntPtr hObject);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "CreateEvent")]
			public static extern IntPtr CreateEvent(
				ref SECURITY_ATTRIBUTES lpEventAttributes,
				bool bManualReset,
				bool bInitialState,
				string lpName);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "SetEvent")]
			public static extern bool SetEvent(
				IntPtr hEvent);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "ResetEvent")]
			public static extern bool ResetEvent(
				IntPtr hEvent);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "CreateMutex", SetLastError = true)]
			public static extern IntPtr CreateMutex(
				ref SECURITY_ATTRIBUTES lpMutexAttributes,
				bool bInitialOwner,
				string lpName);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "ReleaseMutex")]
			public static extern bool ReleaseMutex(
				IntPtr hMutex);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "WaitForSingleObject")]
			public static extern uint WaitForSingleObject(
				IntPtr hHandle,
				uint dwMilliseconds);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "GetLastError", SetLastError = true)]
			public static extern uint GetLastError();

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "LocalAlloc")]
			public static extern uint LocalAlloc(
				uint uFlags,
				uint uBytes);

			/// <summary>
			/// Both LocalAlloc overloads bind to the same entry point; Open uses this one, whose
			/// IntPtr result is passed directly to InitializeSecurityDescriptor.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "LocalAlloc")]
			public static extern IntPtr LocalAlloc(
				uint uFlags,
				UIntPtr uBytes);

			[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "LocalFree")]
			public static extern uint LocalFree(
				IntPtr hMem);

			[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "InitializeSecurityDescriptor")]
			public static extern bool InitializeSecurityDescriptor(
				IntPtr pSecurityDescriptor,
				uint dwRevision);

			/// <summary>
			/// With bDaclPresent true the given list is applied to the descriptor; Open passes true
			/// and Win32.IPCObjectsDacl.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "SetSecurityDescriptorDacl")]
			public static extern bool SetSecurityDescriptorDacl(
				IntPtr pSecurityDescriptor,
				bool bDaclPresent,
				IntPtr pDacl,
				bool bDaclDefaulted);

		}
	}
}

/*
 * Passes one request at a time between processes through a named shared-memory buffer of 65536
 * UTF-16 chars, coordinated by named Windows mutexes and events. A sender calls
 * SignalBackupRequired. It takes the access mutex and then the buffer mutex, writes "jobid\ndata"
 * plus a zero char, releases the buffer, sets the new-data event and waits for the completion
 * event. A listener waits in GetData for the new-data event and reads the request and its job id.
 * SetCompletionData then writes the reply over the same buffer, but only if the job id still
 * matches, and sets the completion event. Both sides call OpenIPC first; the side passing true
 * creates the mapping, and CloseIPC releases the handles.
 */
using System;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace AlneMex
{
	/// <summary>
	/// Signature of m_eventProgress, which the string overload of SignalBackupRequired raises about
	/// once a second while it waits for a reply; the EventArgs carry no data.
	/// </summary>
	public delegate void ProgressEventHandler(object sender, EventArgs e);
	
	/// <summary>
	/// Sender and listener each build their own instance with the same IPC name, because the shared
	/// object names built from that name must match on both sides.
	/// </summary>
	public class SendToIPC
	{
		/// <summary>
		/// Buffer capacity in chars; with two-byte C# chars this gives BUFFER_SIZE_BYTES of 131072,
		/// which is both the size created and the size mapped.
		/// </summary>
		private const uint BUFFER_SIZE_CHARS = 65536;
		private const uint BUFFER_SIZE_BYTES = BUFFER_SIZE_CHARS * 2;

		public event ProgressEventHandler m_eventProgress;
		/// <summary>
		/// Cancel state shared with SignalCancel across threads: it is 1 after a cancel, and 0
		/// after OpenIPC or once a waiting call has consumed the cancel; it is written through
		/// Interlocked.
		/// </summary>
		private int m_iTerminateFlag;
		/// <summary>
		/// True on NT-platform versions 4 or lower, where GetKernelObjectName leaves out the Global
		/// prefix.
		/// </summary>
		private bool m_bNT4;
		private IntPtr m_BufferMutex = IntPtr.Zero;
		/// <summary>
		/// Mapping handle from CreateFileMapping, held only by the side that opened with bCreate
		/// true; m_FileMappingHandle is a separate OpenFileMapping handle to the same object and is
		/// what IsOpen tests.
		/// </summary>
		private IntPtr m_MMFHandle = IntPtr.Zero;
		private IntPtr m_FileMappingHandle = IntPtr.Zero;
		/// <summary>
		/// Start of the mapped view: every request, reply and length-prefix read or write goes
		/// through this address.
		/// </summary>
		private IntPtr m_FMPtr = IntPtr.Zero;
		private IntPtr m_NewDataWaitingEventHandle = IntPtr.Zero;
		private IntPtr m_CompletionCodeWaitingEventHandle = IntPtr.Zero;
		/// <summary>
		/// Held by a sender for a whole request-reply exchange, so a second sender waits until the
		/// first has read its reply; its name has no IPC-name part, so senders on different IPC
		/// names also queue on it.
		/// </summary>
		private IntPtr m_IPCAccessMutex = IntPtr.Zero;
		private IntPtr m_ClientCancelOpEventHandle = IntPtr.Zero;
		private string m_szIPCName = "Default";

		/// <summary>
		/// Optional external cancel source; when it is set and signalled, the sender loops treat it
		/// like SignalCancel.
		/// </summary>
		private Signaller m_terminateSignal;

		//******************************************************************
		public SendToIPC()
		{
			System.OperatingSystem OS = System.Environment.OSVersion;
			m_bNT4 = (OS.Platform == PlatformID.Win32NT && (OS.Version.Major <= 4));
		}

		//******************************************************************
		public SendToIPC(string szName)
		{
			m_szIPCName = szName;

			System.OperatingSystem OS = System.Environment.OSVersion;
			m_bNT4 = (OS.Platform == PlatformID.Win32NT && (OS.Version.Major <= 4));
		}

		//******************************************************************
		public Signaller TerminateSignaller
		{
			set
			{
				m_terminateSignal = value;
			}
		}

		//******************************************************************
		private bool IsTerminateSignalled()
		{
			return (m_terminateSignal != null && m_terminateSignal.IsSignalled());
		}

		//******************************************************************
		private string GetKernelObjectName(string szName)
		{
			// Adds the Global\ prefix so processes in different sessions share the objects, e.g.
			// WELDAVIK_IPCAccessMutex becomes Global\WELDAVIK_IPCAccessMutex, except on NT4.
			return m_bNT4 ? szName : "Global\\" + szName;
		}

		//******************************************************************
		private bool InitKernelObjects(bool bCreate)
		{
			// Builds a security descriptor carrying the DACL from Win32.IPCObjectsDacl so all
			// objects below get the same access rules; each early failure frees the block before
			// returning false.
			IntPtr psecurity_descriptor = Win32.LocalAlloc(Win32.LMEM_ZEROINIT | Win32.LMEM_FIXED, new UIntPtr(Win32.SECURITY_DESCRIPTOR_MIN_LENGTH));

			if (psecurity_descriptor == IntPtr.Zero)
			{
				return false;
			}

			if (Win32.InitializeSecurityDescriptor(psecurity_descriptor, Win32.SECURITY_DESCRIPTOR_REVISION) == false)
			{
				Win32.LocalFree(psecurity_descriptor);
				return false;
			}
			if (Win32.SetSecurityDescriptorDacl(psecurity_descriptor, true, Win32.IPCObjectsDacl, false) == false)
			{
				Win32.LocalFree(psecurity_descriptor);
				return false;
			}

			bool bRetVal = false;

			Win32.SECURITY_ATTRIBUTES Sa = new Win32.SECURITY_ATTRIBUTES();
			Sa.nLength = (uint)System.Runtime.InteropServices.Marshal.SizeOf(Sa);
			Sa.lpSecurityDescriptor = psecurity_descriptor;
			Sa.bInheritHandle = false;

			// A Create call on a name another process already created opens that object instead,
			// so either side may run first; the mutex and cancel-event names leave out m_szIPCName
			// and are shared by every IPC name.
			m_BufferMutex = Win32.CreateMutex(ref Sa, false, GetKernelObjectName("WELDAVIK_SendToBufferMutex"));
			m_IPCAccessMutex = Win32.CreateMutex(ref Sa, false, GetKernelObjectName("WELDAVIK_IPCAccessMutex"));

			if (m_BufferMutex != IntPtr.Zero && m_IPCAccessMutex != IntPtr.Zero)
			{
				// Manual reset event, initially non-signaled
				m_NewDataWaitingEventHandle = Win32.CreateEvent(ref Sa, true, false, GetKernelObjectName("WELDAVIK_" + m_szIPCName + "_SendToNewDataWaitingEvent"));
				if (m_NewDataWaitingEventHandle != IntPtr.Zero)
				{
					// Auto-reset event, initially non-signaled
					m_CompletionCodeWaitingEventHandle = Win32.CreateEvent(ref Sa, false, false, GetKernelObjectName("WELDAVIK_" + m_szIPCName + "_SendToCompletionCodeWaitingEvent"));
					if (m_CompletionCodeWaitingEventHandle != IntPtr.Zero)
					{
						// Auto-reset event, initially non-signaled
						m_ClientCancelOpEventHandle = Win32.CreateEvent(ref Sa, false, false, GetKernelObjectName("WELDAVIK_ClientCancelOpEvent"));
						if (m_ClientCancelOpEventHandle != IntPtr.Zero)
						{
							// Only the creating side makes the pagefile-backed mapping (handle -1)
							// of BUFFER_SIZE_BYTES; the other side relies on it already existing
							// when OpenIPC calls OpenFileMapping.
							if (bCreate)
							{
								m_MMFHandle = Win32.CreateFileMapping(
									new IntPtr(-1),
									ref Sa,
									Win32.PAGE_READWRITE,
									0,
									BUFFER_SIZE_BYTES,
									GetKernelObjectName("WELDAVIK_" + m_szIPCName + "_SendToBufferName"));
								bRetVal = (m_MMFHandle != IntPtr.Zero);
							}
							else
							{
								bRetVal = true;
							}
						}
					}
				}
			}

			// The descriptor is freed on the success and failure paths alike, once the Create
			// calls have returned.
			if (psecurity_descriptor != IntPtr.Zero)
			{
				Win32.LocalFree(psecurity_descriptor);
				psecurity_descriptor = IntPtr.Zero;
			}

			if (!bRetVal)
			{
				uint uiError = Win32.GetLastError();
				Trace.WriteLine(String.Format("Failed to create mutex object in SendToIPC: Error {0:d}", uiError));
			}

			return bRetVal;
		}


		//******************************************************************
		public bool IsOpen()
		{
			// Open means OpenFileMapping succeeded; the event and mutex handles from
			// InitKernelObjects are not part of this test.
			return m_FileMappingHandle != IntPtr.Zero;
		}

		//******************************************************************
		public bool OpenIPC(bool bCreate)
		{
			// A second call on an open instance returns true and keeps the existing handles.
			if (IsOpen())
			{
				return true;
			}

			bool bRetVal = false;
			if (!InitKernelObjects(bCreate))
			{
				return false;
			}

			// Clears any cancel left from an earlier session so the first request is not aborted
			// at once.
			Interlocked.Exchange(ref m_iTerminateFlag, 0);

			// Opens the mapping by name: for the creating side this is a second handle to the
			// mapping it just made, and for the other side it fails until a creator exists.
			m_FileMappingHandle = Win32.OpenFileMapping(
				Win32.FILE_MAP_WRITE,
				false,		// Don't inherit name
				GetKernelObjectName("WELDAVIK_" + m_szIPCName + "_SendToBufferName"));

			if (m_FileMappingHandle != IntPtr.Zero)
			{
				m_FMPtr = Win32.MapViewOfFile(
					m_FileMappingHandle,
					Win32.FILE_MAP_WRITE,
					0,
					0,
					BUFFER_SIZE_BYTES);
				bRetVal = true;
			}

			return bRetVal;
		}

		//******************************************************************
		public bool CloseIPC()
		{
			// Returns true at once when no mapping is open.
			if (!IsOpen())
			{
				return true;
			}

			bool bRetVal = false;
			// Unmaps the view before closing the mapping handles, then closes the events and
			// finally the two mutexes; each field is zeroed so a later OpenIPC starts fresh.
			if (m_FMPtr != IntPtr.Zero)
			{
				Win32.UnmapViewOfFile(m_FMPtr);
				m_FMPtr = IntPtr.Zero;
			}
			if (m_FileMappingHandle != IntPtr.Zero)
			{
				Win32.CloseHandle(m_FileMappingHandle);
				m_FileMappingHandle = IntPtr.Zero;
			}
			if (m_MMFHandle != IntPtr.Zero)
			{
				Win32.CloseHandle(m_MMFHandle);
				m_MMFHandle = IntPtr.Zero;
			}
			if (m_NewDataWaitingEventHandle != IntPtr.Zero)
			{
				Win32.CloseHandle(m_NewDataWaitingEventHandle);
				m_NewDataWaitingEventHandle = IntPtr.Zero;
			}
			if (m_CompletionCodeWaitingEventHandle != IntPtr.Zero)
			{
				Win32.CloseHandle(m_CompletionCodeWaitingEventHandle);
				m_CompletionCodeWaitingEventHandle = IntPtr.Zero;
			}
			if (m_ClientCancelOpEventHandle != IntPtr.Zero)
			{
				Win32.CloseHandle(m_ClientCancelOpEventHandle);
				m_ClientCancelOpEventHandle = IntPtr.Zero;
			}
			try
			{
				if (m_IPCAccessMutex != IntPtr.Zero)
				{
					Win32.CloseHandle(m_IPCAccessMutex);
					m_IPCAccessMutex = IntPtr.Zero;
				}
			}
			catch (Exception)
			{
			}
			try
			{
				if (m_BufferMutex != IntPtr.Zero)
				{
					Win32.CloseHandle(m_BufferMutex);
					m_BufferMutex = IntPtr.Zero;
				}
			}
			catch (Exception)
			{
			}
			bRetVal = true;
			return bRetVal;
		}

		//******************************************************************
		public void SignalCancel()
		{
			// Flag 1 makes a waiting SignalBackupRequired give up, at once while it is still
			// queued for the access mutex, or within about 30 one-second waits once its request is
			// posted; the shared cancel event is set for any process waiting on it.
			Interlocked.Exchange(ref m_iTerminateFlag, 1);
			Win32.SetEvent(m_ClientCancelOpEventHandle);
		}

		//******************************************************************
		public bool SignalBackupRequired(string szData, ref string szCompletionData)
		{
			// Default timeout of 28800000 ms, which is eight hours.
			return SignalBackupRequired(szData, ref szCompletionData, 28800000);
		}

		//******************************************************************
		public bool SignalBackupRequired(string szData, ref string szCompletionData, uint uTimeoutDelay)
		{
			bool bRetVal = false;

			// 2 second delay
			uint uiDelay = 2000;

			// Number of two-second waits allowed for the access mutex; the default 28800000 ms
			// gives 14400.
			uint iterationsRemaining = uTimeoutDelay / uiDelay;

			while (Win32.WaitForSingleObject(m_IPCAccessMutex, uiDelay) != Win32.WAIT_OBJECT_0)
			{
				int oldFlag = 1;
				// oldFlag becomes 2 only if m_iTerminateFlag reads 1, so this tests for a pending
				// SignalCancel without changing the field.
				Interlocked.CompareExchange(ref oldFlag, 2, m_iTerminateFlag);
				if (oldFlag == 2 || IsTerminateSignalled())
				{
					// Consumes the cancel so the next request starts clean; nothing has been
					// written or locked yet, so returning is enough.
					Interlocked.Exchange(ref m_iTerminateFlag, 0);
					return false;
				}

				if (--iterationsRemaining <= 0)
				{
					return false;
				}
			}

			// The buffer mutex guards the mapped memory itself; if it cannot be had within 10
			// seconds, the access mutex is released so later senders are not blocked.
			if (Win32.WaitForSingleObject(m_BufferMutex, 10000) != Win32.WAIT_OBJECT_0)
			{
				Win32.ReleaseMutex(m_IPCAccessMutex);
				return false;
			}
			unsafe
			{
				char* pchar = (char*)m_FMPtr.ToPointer();
				// The job id is the current tick count; the listener parses it back, and
				// SetCompletionData uses it to reject replies meant for an earlier request. For
				// example, ticks 123 and data "ABC" give "123\nABC" followed by the sentinel.
				szData = DateTime.Now.Ticks.ToString() + "\n" + szData;

				// Truncate so that the string and its sentinel fit in the buffer
				if (szData.Length >= BUFFER_SIZE_CHARS)
				{
					// For example, a 70000-char string keeps its first 65534 chars, which leaves
					// room for the sentinel below the 65536-char limit.
					szData = szData.Substring(0, (int)BUFFER_SIZE_CHARS - 2);
				}
				for (int i = 0; i != szData.Length; ++i)
				{
					*pchar = szData[i];
					pchar += 1;
				}

				// sentinel
				*pchar = (char)0;

				// Clear the completion code waiting event before we set the new data waiting event
				Win32.ResetEvent(m_CompletionCodeWaitingEventHandle);

				// The buffer is released before the event is set so that the listener woken by the
				// event can take the mutex and read.
				Win32.ReleaseMutex(m_BufferMutex);
				Win32.SetEvent(m_NewDataWaitingEventHandle);

				pchar = (char*)m_FMPtr.ToPointer();

				// 1 second delay
				uiDelay = 1000;

				// The reply wait uses one-second steps; the default timeout allows 28800 of them.
				iterationsRemaining = uTimeoutDelay / uiDelay;

				while (Win32.WaitForSingleObject(m_CompletionCodeWaitingEventHandle, uiDelay) != Win32.WAIT_OBJECT_0)
				{
					if (m_eventProgress != null)
					{
						// Raised on this thread once per second of waiting, so a handler that
						// blocks also delays the cancel and timeout checks below.
						m_eventProgress(this, new EventArgs());
					}

					int oldFlag = 1;
					Interlocked.CompareExchange(ref oldFlag, 2, m_iTerminateFlag);
					if (oldFlag == 2 || IsTerminateSignalled())
					{
						// On cancel, the remaining wait is capped at 30 seconds instead of
						// returning at once, which gives the listener time to answer; the capping
						// round skips the decrement, and later rounds count down from 30.
						if (iterationsRemaining > 30)
						{
							iterationsRemaining = 30;

							continue;
						}
					}

					if (--iterationsRemaining <= 0)
					{
						// On timeout, cancelled or not, the flag is cleared and the access mutex
						// is given up; the buffer mutex was already released above.
						Interlocked.Exchange(ref m_iTerminateFlag, 0);
						Win32.ReleaseMutex(m_IPCAccessMutex);
						return false;
					}
				}
			}

			// Re-Acquire buffer mutex and retrieve completion code
			if (Win32.WaitForSingleObject(m_BufferMutex, 10000) != Win32.WAIT_OBJECT_0)
			{
				Win32.ReleaseMutex(m_IPCAccessMutex);
				return false;
			}

			unsafe
			{
				char* pchar = (char*)m_FMPtr.ToPointer();
				StringBuilder sb = new StringBuilder((int)BUFFER_SIZE_CHARS);

				// The reply is read up to the first zero char, so the listener must terminate it
				// the way SetCompletionData does.
				while (*pchar != 0)
				{
					sb.Append(*pchar);
					pchar += 1;
				}
				szCompletionData = sb.ToString();
			}

			Win32.ReleaseMutex(m_BufferMutex);

			bRetVal = true;
			// The access mutex is released last, after the reply is copied out, so the next sender
			// cannot overwrite the buffer before this one has read it.
			Win32.ReleaseMutex(m_IPCAccessMutex);
			return bRetVal;
		}

		//******************************************************************
		public bool SignalBackupRequired(string szData, out byte[] byteData)
		{
			// Byte-reply variant: the request format is the same, but the waits are fixed at 2
			// minutes for the access mutex and 20 minutes for the reply, with no cancel checks or
			// progress events. The reply is a 4-byte length followed by that many bytes, as
			// SetCompletionData(byte[], long) writes it.
			bool bRetVal = false;
			byteData = new byte[0];

			if (Win32.WaitForSingleObject(m_IPCAccessMutex, 120000) != Win32.WAIT_OBJECT_0)
			{
				return false;
			}

			if (Win32.WaitForSingleObject(m_BufferMutex, 10000) != Win32.WAIT_OBJECT_0)
			{
				Win32.ReleaseMutex(m_IPCAccessMutex);
				return false;
			}
			unsafe
			{
				char* pchar = (char*)m_FMPtr.ToPointer();
				szData = DateTime.Now.Ticks.ToString() + "\n" + szData;

				// Truncate so that the string and its sentinel fit in the buffer
				if (szData.Length >= BUFFER_SIZE_CHARS)
				{
					szData = szData.Substring(0, (int)BUFFER_SIZE_CHARS - 2);
				}
				for (int i = 0; i != szData.Length; ++i)
				{
					*pchar = szData[i];
					pchar += 1;
				}

				// sentinel
				*pchar = (char)0;

				// Clear the completion code waiting event before we set the new data waiting event
				Win32.ResetEvent(m_CompletionCodeWaitingEventHandle);

				Win32.ReleaseMutex(m_BufferMutex);
				Win32.SetEvent(m_NewDataWaitingEventHandle);

				if (Win32.WaitForSingleObject(m_CompletionCodeWaitingEventHandle, 1200000) != Win32.WAIT_OBJECT_0)
				{
					Win32.ReleaseMutex(m_IPCAccessMutex);
					return false;
				}

				// Re-Acquire buffer mutex and retrieve completion code
				if (Win32.WaitForSingleObject(m_BufferMutex, 10000) != Win32.WAIT_OBJECT_0)
				{
					Win32.ReleaseMutex(m_IPCAccessMutex);
					return false;
				}

				byte* pByte = (byte*)m_FMPtr.ToPointer();
				int* iCount = (int*)pByte;
				// The length is read in native byte order from the buffer start; a value outside
				// 0..4094 leaves byteData empty and the call still returns true.
				int length = *iCount;
				pByte += 4;                                                             // skip over length

				if (length <= 4094 && length >= 0)
				{
					byteData = new byte[length];
					if (length > 0)
					{
						fixed (byte* pbyte = byteData)
						{
							for (int i = 0; i != length; ++i)
							{
								pbyte[i] = *pByte;
								pByte += 1;
							}
						}
					}
				}

				Win32.ReleaseMutex(m_BufferMutex);
			}

			bRetVal = true;
			Win32.ReleaseMutex(m_IPCAccessMutex);
			return bRetVal;
		}

		//******************************************************************
		public bool GetData(ref string szData, uint dwTimeout, ref long lJobID)
		{
			// Listener side: waits up to dwTimeout ms for a request, then resets the manual-reset
			// event by hand so that the next call blocks until the next SetEvent.
			if (Win32.WaitForSingleObject(m_NewDataWaitingEventHandle, dwTimeout) != Win32.WAIT_OBJECT_0)
			{
				return false;
			}

			Win32.ResetEvent(m_NewDataWaitingEventHandle);

			bool bRetVal = false;
			if (Win32.WaitForSingleObject(m_BufferMutex, 10000) != Win32.WAIT_OBJECT_0)
			{
				return false;
			}

			unsafe
			{
				char* pchar = (char*)m_FMPtr.ToPointer();
				StringBuilder sb = new StringBuilder(4098);

				// Copies up to the sentinel, then splits off the text before the first newline as
				// the job id. For example, "123\nABC" gives lJobID 123 and szData "ABC"; without a
				// newline, the whole text is returned and lJobID keeps its incoming value.
				while (*pchar != 0)
				{
					sb.Append(*pchar);
					pchar += 1;
				}
				szData = sb.ToString();

				int iPosNewline = szData.IndexOf("\n");
				if (iPosNewline != -1)
				{
					lJobID = Convert.ToInt64(szData.Substring(0, iPosNewline));
					szData = szData.Substring(iPosNewline + 1);
				}
				Win32.ReleaseMutex(m_BufferMutex);
			}

			bRetVal = true;
			return bRetVal;
		}

		//******************************************************************
		public bool GetData(out byte[] byteData, uint dwTimeout, ref long lJobID)
		{
			// Expects a request that, after its id line, holds a 4-byte length and then the bytes
			// themselves.
			if (Win32.WaitForSingleObject(m_NewDataWaitingEventHandle, dwTimeout) != Win32.WAIT_OBJECT_0)
			{
				byteData = new byte[0];
				return false;
			}

			Win32.ResetEvent(m_NewDataWaitingEventHandle);

			bool bRetVal = false;
			if (Win32.WaitForSingleObject(m_BufferMutex, 10000) != Win32.WAIT_OBJECT_0)
			{
				byteData = new byte[0];
				return false;
			}
			
			unsafe
			{
				char* pchar = (char*)m_FMPtr.ToPointer();
				StringBuilder sb = new StringBuilder(4098);

				// Retrieve the jobid and advance the pointer past the CRLF
				while (*pchar != '\n' && *pchar != 0)
				{
					sb.Append(*pchar);
					pchar += 1;
				}
				// Moves two chars past where the scan stopped, skipping the newline and the char
				// after it; the 4-byte length is read from there.
				pchar += 2;
				sb.Append('\0');

				lJobID = Convert.ToInt64(sb.ToString());

				// Get byte array length from next 4 bytes in the shared memory
				// and leave pointer at the start of the byte array.
				byte* pByte = (byte*)pchar;
				int* iCount = (int*)pByte;
				int length = *iCount;
				pByte += 4;

				// Lengths outside 0..4094 give an empty array, but the call still returns true.
				if (length <= 4094 && length >= 0)
				{
					byteData = new byte[length];
					fixed (byte* pbyte = byteData)
					{
						for (int i = 0; i != length; ++i)
						{
							pbyte[i] = *pByte;
							pByte += 1;
						}
					}
				}
				else
				{
					byteData = new byte[0];
				}
				Win32.ReleaseMutex(m_BufferMutex);
			}

			bRetVal = true;
			return bRetVal;
		}

		//******************************************************************
		public bool SetCompletionData(string szData, long lJobID)
		{
			// Runs on the listener after GetData: it re-reads the request still in the buffer and
			// writes the reply only if that request's job id equals lJobID.
			bool bRetVal = false;

			if (Win32.WaitForSingleObject(m_BufferMutex, 10000) != Win32.WAIT_OBJECT_0)
			{
				return false;
			}
			unsafe
			{
				char* pchar = (char*)m_FMPtr.ToPointer();
				StringBuilder sb = new StringBuilder(4098);

				while (*pchar != 0)
				{
					sb.Append(*pchar);
					pchar += 1;
				}
				string szCurrentData = sb.ToString();
				int iPosNewline = szCurrentData.IndexOf("\n");
				// Without a newline there is no match; an id that does not parse is left at 0 and
				// matches only when lJobID is 0.
				if (iPosNewline != -1)
				{
					long lTempJobID = 0;
                    try
                    {
						lTempJobID = Convert.ToInt64(szCurrentData.Substring(0, iPosNewline));
                    }
                    catch
                    {
						// Ignore: the job id could not be read
                    }
				
					// Ensure the jobid is still correct. If not, a job was cancelled and we don't want to fill in the
					// wrong completion code
					bRetVal = (lJobID == lTempJobID);
				}
				// The reply replaces the request from the buffer start; 65535 chars plus the
				// terminator fill the 65536-char buffer exactly.
				if (bRetVal)
				{
					// Truncate so that the string and its sentinel fit in the buffer
					if (szData.Length >= BUFFER_SIZE_CHARS)
					{
						szData = szData.Substring(0, (int)BUFFER_SIZE_CHARS - 1);
					}
					pchar = (char*)m_FMPtr.ToPointer();
					for (int i = 0; i != szData.Length; ++i)
					{
						*pchar = (szData[i]);
						pchar += 1;
					}
					*pchar = (char)0;   //null-terminate
				}
				Win32.ReleaseMutex(m_BufferMutex);
			}

			// Only a matching reply wakes the sender, and a stale one is dropped; either way the
			// method returns true, and it returns false only when the buffer mutex cannot be had.
			if (bRetVal)
			{
				Win32.SetEvent(m_CompletionCodeWaitingEventHandle);
			}
			return true;
		}

		//******************************************************************
		public bool SetCompletionData(byte[] byteData, long lJobID)
		{
			// Uses the same job-id check as the string overload, but stores the reply as a 4-byte
			// length followed by the bytes, overwriting the id.
			bool bRetVal = false;

			if (Win32.WaitForSingleObject(m_BufferMutex, 10000) != Win32.WAIT_OBJECT_0)
			{
				return false;
			}
			unsafe
			{
				char* pchar = (char*)m_FMPtr.ToPointer();
				StringBuilder sb = new StringBuilder(4098);

				//check job id matches
				while (*pchar != '\n' && *pchar != 0)
				{
					sb.Append(*pchar);
					pchar += 1;
				}
				string szCurrentData = sb.ToString();
				long lTempJobID = 0;
                try
                {
					lTempJobID = Convert.ToInt64(szCurrentData);
                }
                catch
                {
					// Ignore: the job id could not be read
                }
				
				// Ensure the jobid is still correct. If not, a job was cancelled and we don't want to fill in the
				// wrong completion code
				bRetVal = (lJobID == lTempJobID);
				if (bRetVal)
				{
					// For example, a 200000-byte array is cut to 131068 bytes so that the prefix
					// and data fill the 131072-byte buffer; the byte-reply SignalBackupRequired
					// accepts only lengths up to 4094.
					byte* pByte = (byte*)m_FMPtr.ToPointer();
					int* iCount = (int*)pByte;
					// Limit the copy so that the length prefix and the data fit in the buffer
					int iCopyLength = Math.Min(byteData.Length, (int)BUFFER_SIZE_BYTES - 4);
					*iCount = iCopyLength;
					pByte = (byte*)iCount;
					pByte += 4;

					for (int i = 0; i != iCopyLength; ++i)
					{
						*pByte = byteData[i];
						pByte += 1;
					}
				}

				Win32.ReleaseMutex(m_BufferMutex);
			}

			if (bRetVal)
			{
				Win32.SetEvent(m_CompletionCodeWaitingEventHandle);
			}
			return true;
		}

		//******************************************************************
		public bool ShowUIMessage(string szMessage)
		{
			// The UI tag becomes the first data line, so the buffer holds
			// "jobid\nUIMSG_JOB\nmessage"; the reply text is discarded, only success is returned,
			// and the eight-hour default timeout applies.
			string szData = "UIMSG_JOB" + "\n" + szMessage;
			string szCompletionData = "";
			bool bStatus = SignalBackupRequired(szData, ref szCompletionData);

			return bStatus;
		}

	}
}

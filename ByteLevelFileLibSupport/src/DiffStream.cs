using System;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace ByteLevelFileLibSupport
{
	/// <summary>
	/// Implements a .Net stream so the bytes can be accessed in a .Net style.
	/// </summary>
	public class DiffStream : System.IO.Stream
	{
		private ByteLevelFileLibCPPATLLib.F2FByteLevelFileControlClass
			ByteLevelComCtrl; // com interface

		protected bool m_IsInitialized;
		protected bool m_IsClosed;
		private byte[] m_byteOutBuffer;
		private int m_iPos;
		private int m_iBytesInBuffer;
		private uint m_uiInitErrorCode;
		private bool m_EOF;
		private long m_len_cached;
		private bool m_bLenCached;
		private uint m_CRC;
		public System.Threading.WaitHandle m_hCancelEvent;
		private System.IO.FileStream m_HoldSourceOpenFileStream;
		private long m_i64BytesReadFromBackupFileNT; // used to prevent Win2k COMException

		private bool HoldFileOpenForCOMObject(string FilePath)
		{
			bool open = false;
			try
			{
				// hold file open here so it doesn't lock when we call C++ object
				m_HoldSourceOpenFileStream = new System.IO.FileStream(FilePath, 
					System.IO.FileMode.Open,
					System.IO.FileAccess.Read,
					System.IO.FileShare.Read);
				open = true;
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine("Could not open file " + FilePath);
				throw ex;
			}
			return open;
		}
		private void CloseHoldFileOpenForCOMObject()
		{
			// This is safe to call repeatedly; the field is cleared after the first close.
			if(m_HoldSourceOpenFileStream != null)
			{
				m_HoldSourceOpenFileStream.Close();
				m_HoldSourceOpenFileStream.Dispose();
				m_HoldSourceOpenFileStream = null;
			}
		}

		/// <summary>
		/// Constuctor that is passed the path to the backup file, definition file and else any previous diff definition.
		/// </summary>
		/// <param name="FilePath"></param>
		/// <param name="DefinitionPath"></param>
		/// <param name="PreviousDiffDefinition"></param>
		public DiffStream(int DiffVersion, string FilePath, 
			string DefinitionPath,
			string PreviousDiffDefinition, out uint uiRetCode)
		{
			// The native return code goes to the caller through the out parameter and is also kept
			// for GetErrorCode.
			m_uiInitErrorCode = Init(DiffVersion, FilePath, DefinitionPath, PreviousDiffDefinition);
			uiRetCode = m_uiInitErrorCode;
		}//DiffStream

		private uint Init(int DiffVersion, string FilePath, 
			string DefinitionPath, string PreviousDiffDefinition)
		{
			uint retCode = 1;
			m_IsInitialized = false;
			m_EOF = false;
			m_bLenCached = false;
			m_i64BytesReadFromBackupFileNT = 0;
			// The source file is opened for read with FileShare.Read before the COM object is
			// created, and it stays open until Close. Other readers can still open it, but writers
			// are kept out while the diff is computed and read.
			if(HoldFileOpenForCOMObject(FilePath))
			{
				this.ByteLevelComCtrl = new ByteLevelFileLibCPPATLLib.F2FByteLevelFileControlClass();
				retCode = ByteLevelComCtrl.ComputeFileDiff_File(DiffVersion, FilePath, 
					DefinitionPath, PreviousDiffDefinition);
				m_IsInitialized = true;
			}
			return retCode;
		}//Init

		/// <summary>
		/// Constuctor that is passed the path to the backup file, definition file and else any previous diff definition.
		/// </summary>
		/// <param name="FilePath"></param>
		/// <param name="DefinitionPath"></param>
		/// <param name="PreviousDiffDefinition"></param>
		public DiffStream(int DiffVersion, string FilePath, 
			byte[] DefinitionBytes,
			byte[] PreviousDiffDefinitionBytes, out uint uiRetCode)
		{
			try
			{
				m_uiInitErrorCode = Init(DiffVersion, FilePath, DefinitionBytes, PreviousDiffDefinitionBytes);
			}
			catch(System.Exception ex)
			{
				throw ex;
			}
			uiRetCode = m_uiInitErrorCode;
		}//DiffStream

		private uint Init(int DiffVersion, string FilePath, 
			byte[] DefinitionPathBytes, byte[] PreviousDiffDefinitionBytes)
		{
			uint retCode = 1;
			m_EOF = false;
			m_bLenCached = false;
			m_IsInitialized = false;
			m_i64BytesReadFromBackupFileNT = 0;
			if(HoldFileOpenForCOMObject(FilePath))
			{
				ByteLevelComCtrl = new ByteLevelFileLibCPPATLLib.F2FByteLevelFileControlClass();
				// convert byte to object for COM interface
				object DefinitionPathObj = DefinitionPathBytes;
				object PreviousDiffDefinitionObj = PreviousDiffDefinitionBytes;
				uint uiCRC = 0;
				// The byte arrays are passed boxed as object for the COM interface, with their
				// lengths sent separately. Both arrays must be non-null because their Length is
				// read here.
				retCode = ByteLevelComCtrl.ComputeFileDiff_ByteArray(DiffVersion, FilePath, 
					ref DefinitionPathObj,
					DefinitionPathBytes.Length,
					ref PreviousDiffDefinitionObj,
					PreviousDiffDefinitionBytes.Length,
					out uiCRC); 
				// Only this byte-array path sets the checksum. A stream built from definition
				// paths reports a CRC of 0.
				m_CRC = uiCRC;
				m_IsInitialized = true;
			}
			return retCode;
		}//Init

		/// <summary>
		/// Return the CRC of the stream, will be same CRC stored in the definition.
		/// </summary>
		/// <returns></returns>
		public uint GetCRC()
		{
			return m_CRC;
		}//GetCRC

		/// <summary>
		/// Returns the error code from the init process.
		/// Called when copy problems.
		/// </summary>
		public uint GetErrorCode()
		{
			return m_uiInitErrorCode;
		}//GetErrorCode

		public bool EOF()
		{
			return m_EOF;
		}

		/// <summary>
		/// Called by close override and by object when finalized so the memory for an open diff will be freed up. 
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// This releases the native diff when the stream is disposed without having gone
			// through Close.
			if(!m_IsClosed && ByteLevelComCtrl != null)
			{
				this.ByteLevelComCtrl.DiffStream_Close();
				m_IsClosed = true;
			}
		}//Dispose

		///<summary>
		///Close the stream and cleanup open COM objects.
		///</summary>
		public override void Close()
		{
			base.Close();
			// The native diff is closed at most once, and only if Init reached the COM call. The
			// source file is then released whether or not that call happened.
			if(!m_IsClosed && m_IsInitialized && ByteLevelComCtrl != null)
			{
				this.ByteLevelComCtrl.DiffStream_Close();
			}
			CloseHoldFileOpenForCOMObject();
			m_IsClosed = true;
		}//Close

		#region open stream members

		/// <summary>
		/// Returns a bool that tells if the object can be read from.
		/// Stream used strictly for reading.
		/// </summary>
		public override bool CanRead
		{
			get{return true;}
		}
		/// <summary>
		/// Tell if the object can be seeked into.
		/// Doesn'y support seek.
		/// </summary>
		public override bool CanSeek
		{
			get{return false;}
		}
		/// <summary>
		/// Tell if the object can be written to.
		/// Doesn't support writing.
		/// </summary>
		public override bool CanWrite
		{
			get{return false;}
		}
		/// <summary>
		/// Returns the length of the stream.
		/// Length reported from the bytelevfile library.
		/// </summary>
		public override long Length
		{
			get
			{
				if(m_IsInitialized)
				{
					long lreturn = 0;
					// Length is fetched from the native component once and then served from the
					// cache. The read loop in GetNextBufferFull queries it on every refill.
					if(!m_bLenCached)
					{
						int LengthHigh;
						uint LengthLow;
						ByteLevelComCtrl.GetDiffLength(
							out LengthHigh, out LengthLow);
						// The native length comes in two 32-bit halves. For example, high 1 and
						// low 5 give (1 << 32) + 5 = 4294967301.
						lreturn = (long) LengthHigh;
						lreturn <<= 32;
						lreturn += (long)LengthLow;
						m_len_cached = lreturn;
						m_bLenCached = true;
					}
					else
					{
						lreturn = m_len_cached;
					}
					return lreturn;
				}
				// Length is unavailable until Init has completed successfully.
				throw new System.Exception("Stream not initialized.");
			}
		}
		/// <summary>
		/// Gets or sets the position within the current stream.
		/// Not implemented.
		/// </summary>
		public override long Position
		{
			get {throw new System.NotImplementedException();}
			set {throw new System.NotImplementedException();}
		}
		/// <summary>
		/// Flushes data from the stream.
		/// </summary>
		public override void Flush()
		{
			//no function
		}
		/// <summary>
		/// Sets the position within the current stream.
		/// Not implemented.
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="origin"></param>
		/// <returns></returns>
		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotImplementedException();
		}
		/// <summary>
		/// Seta the length of the current stream.
		/// Not implemented.
		/// </summary>
		/// <param name="value"></param>
		public override void SetLength(long value)
		{
			throw new System.NotImplementedException();
		}
		/// <summary>
		/// Reads a block of bytes from the current stream and writes the data to a buffer.
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="iOffset"></param>
		/// <param name="iBytesWanted"></param>
		/// <returns></returns>
		public override int Read(byte[] buffer, int iOffset, int iBytesWanted)
		{
			int readcount = 0;
			int requested = iBytesWanted;

			// Check to see if the cancel event has been signaled.
			if (m_hCancelEvent != null && m_hCancelEvent.WaitOne(0, false))
			{
				throw new System.Threading.ThreadInterruptedException();
			}

			if(m_IsInitialized)
			{
				// The native component is asked for more bytes only once the current chunk is
				// fully consumed. Both counters start at 0, so the first Read always fetches.
				if(m_iPos == m_iBytesInBuffer)
				{
					GetNextBufferFull();
				}
				// A call returns at most what is left in the current chunk, so it can return fewer
				// bytes than asked even before the end. A return of 0 means no more data.
				if((requested + m_iPos) > m_iBytesInBuffer)
				{
					requested = m_iBytesInBuffer - m_iPos;
				}
				int idest = iOffset;
				for(int j=0; j != requested; j++)
				{
					buffer[idest++] = m_byteOutBuffer[m_iPos++];
					readcount++;
				}
			}
			return readcount;
		}//Read

		/// <summary>
		/// Asks the component for the next buffer. As each file is stream, this is under the hood.
		/// </summary>
		private void GetNextBufferFull()
		{
			try
			{
				// A value of 1 makes the native component cache its file key structure between
				// calls, which saves file writes.
				const int USECACHEDKEY = 1; // if 1 caches file key struct, saves file writes, 0 doesn't
				const int BYTES_TO_TRY_TO_READ = 65596;
				object buffer = new byte[BYTES_TO_TRY_TO_READ];
				m_iPos = m_iBytesInBuffer = 0;
				uint uiActuallyRead = 0;
				// Bytes are requested only while the running total is below the reported Length.
				// Once the total reaches Length, no native call is made, uiActuallyRead stays 0,
				// and the branch below marks end of stream.
				if(m_i64BytesReadFromBackupFileNT < Length) // as suggested by MS
				{
					ByteLevelComCtrl.GetDiffBytes(USECACHEDKEY, ref buffer,
						BYTES_TO_TRY_TO_READ, out uiActuallyRead);
					m_i64BytesReadFromBackupFileNT += (long)uiActuallyRead;
				}

				if(uiActuallyRead > 0)
				{
					// The native call fills the boxed array, and that array becomes the new chunk.
					// Positions index into it from 0.
					this.m_byteOutBuffer = (byte[])buffer;
					m_iBytesInBuffer = (int)uiActuallyRead;
				}
				else
				{
					m_iBytesInBuffer = 0;
					m_EOF = true;
				}
			}
			catch(System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("DiffStream. " + ex.ToString());
				throw ex;
			}
		}//GetNextBufferFull

		/// <summary>
		/// Writes a block of bytes to the current stream using data read from a buffer.
		/// Does not implement.
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="count"></param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new System.NotImplementedException();
		}
		#endregion open stream member
	}//DiffStream
}

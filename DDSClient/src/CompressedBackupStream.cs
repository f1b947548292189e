/*
 * Presents a file as a forward-only readable stream of compressed data. Each refill pulls up to
 * 65536 bytes from a native backup read of the file. It then appends a hash-and-checksum record
 * for that chunk to a side definition stream and compresses the chunk into the output buffer. Init
 * stores the path and can run GetMetrics, a full Begin/Read/End pass that yields length and CRC. A
 * real pass needs Begin, Read until it returns 0, then End. Read and CompressNextBufferFull share
 * the position, fill count and running source offset.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;

using F2FSServices;
using DDSInteropServices;
using ByteLevelFileLibCPPATLLib;

namespace DDSClient
{
	public class CompressedBackupStream : Stream
	{
		private byte[] m_byteOutBuffer;
		private int m_iBytesInBuffer;
		private int m_iPos;
		private string m_szPathname;
		private long m_lStreamLength;
		private int m_iCRC;

		private bool m_bSharingViolation;

		/// <summary>
		/// Polled with a zero timeout at the start of every Read; once signaled, Read throws
		/// ThreadInterruptedException.
		/// </summary>
		public WaitHandle m_hCancelEvent;

		CDDSLocalInteropServicesClass m_iop = new CDDSLocalInteropServicesClass();
		CF2FCompressorClass m_f2fCompressor = new CF2FCompressorClass();
		F2FByteLevelFileControlClass m_ByteLevelComCtrl = new F2FByteLevelFileControlClass();

		public CompressedBackupStream()
		{
		}

		public bool SharingViolation
		{
			get { return m_bSharingViolation; }
		} 

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Position
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public override void Flush()
		{
		}

		public override long Length
		{
			get { return m_lStreamLength; }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			//n/a
			return 0;
		}

		public override void SetLength(long value)
		{
			//n/a
		}

		public int CRC
		{
			get { return m_iCRC; }
		}

		public bool Init(string szPathname, bool bGetMetricsNow)
		{
			m_szPathname = szPathname;
			bool bIsInited = true;

			if (bGetMetricsNow)
			{
				// Length reports this value, so it stays 0 unless metrics were gathered here or by
				// a caller.
				bIsInited = GetMetrics(out m_lStreamLength, out m_iCRC);
			}

			return bIsInited;
		}

		public override void Write(byte[] buffer, int iOffset, int iCount)
		{
		}

		public override int Read(byte[] buffer, int iOffset, int iCount)
		{
			if (null != m_hCancelEvent)
				if (m_hCancelEvent.WaitOne(0, false))
					throw new System.Threading.ThreadInterruptedException();

			// The buffer is empty or fully consumed. When the source is exhausted, the refill
			// leaves both counters at 0, so Read returns 0.
			if (m_iPos == m_iBytesInBuffer)
				CompressNextBufferFull();

			// Clamps to what is left in the buffer, e.g. iCount 4096, m_iPos 60000,
			// m_iBytesInBuffer 61000 gives 1000.
			if (iCount + m_iPos > m_iBytesInBuffer)
				iCount = (int)m_iBytesInBuffer - m_iPos;

			int i = iOffset;
			for (int j = 0; j != iCount; j++) 
				buffer[i++] = m_byteOutBuffer[m_iPos++];

			return iCount;
		}

		/// <summary>
		/// Runs a complete CRC-enabled pass only to sum the compressed bytes. End always runs in
		/// finally, so the native file is closed even when reading throws.
		/// </summary>
		public bool GetMetrics(out long lFinalStreamLength, out int iCRC)
		{
			bool bSuccess = false;
			lFinalStreamLength = 0;
			iCRC = 0;
			long iBytesRead = 0;

			byte[] buffer = new byte[4096]; //scratch read buffer

			try
			{
				if (Begin(true))
				{
					//metric read
					while ((iBytesRead = Read(buffer, 0, 4096)) > 0)
					{
						lFinalStreamLength += iBytesRead;
					}

					bSuccess = true;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				iCRC = End();
			}

			return bSuccess;
		}

		public bool Begin()
		{
			//legacy mode: no CRC
			return Begin(false);
		}

		//called before reading from this stream
		private bool Begin(bool bCalcCRC)
		{
			// Dropping the previous definition stream makes every pass, including a metrics pass,
			// build its records from scratch.
			if (m_DefStream != null)
			{
				m_DefStream.Close();
				m_DefStream = null;
			}

			m_BytesReadFromBackupFileNT = 0;

			bool bBeginSucceeded = false;
			m_bSharingViolation = false;

			m_iPos = m_iBytesInBuffer = 0; //init

			UInt32 dwErrBeginBackup = 0;

			if ((dwErrBeginBackup = m_iop.BeginBackupFileNT(m_szPathname, "")) == 0)
			{
				bBeginSucceeded = m_f2fCompressor.BeginCompress(bCalcCRC);
			}
			else
			{
				// Only Win32 error 32 counts as a sharing violation; other errors just return
				// false.
				m_bSharingViolation = (dwErrBeginBackup == ERROR_SHARING_VIOLATION);
			}

			return bBeginSucceeded;
		}

		long m_BytesReadFromBackupFileNT;

		//Write next buffer-full to stream buffer
		private void CompressNextBufferFull()
		{
			m_iPos = m_iBytesInBuffer = 0; //Reset or EOS!

			object lpBuff = null;  //for native read stream buffer
			UInt32 uBytesRead = 0;

			m_iop.ReadBackupFileNT(65536, out lpBuff, out uBytesRead);
			// Running total of source bytes. Subtracting the current chunk gives its start offset,
			// e.g. the second full chunk starts at 65536.
			m_BytesReadFromBackupFileNT += uBytesRead;

			if (uBytesRead > 0)
			{
				byte[] inBuffer = (byte[])lpBuff;

				string szStrongHash = "";
				UInt32 uiChecksum = 0;
				try
				{
					m_ByteLevelComCtrl.ComputeFileDef_ByteArray(ref lpBuff, uBytesRead, out szStrongHash, out uiChecksum);
 					AddDefRecordToStream(m_BytesReadFromBackupFileNT - uBytesRead, szStrongHash, uiChecksum, (int)uBytesRead);
				}
				catch (Exception e)
				{
					throw e;
				}

				m_f2fCompressor.GetNextCompressedBuffer(inBuffer, uBytesRead, ref lpBuff);

				m_byteOutBuffer = (byte[])lpBuff;
				m_iBytesInBuffer = m_byteOutBuffer.Length;
			}
		}
		
		private Stream m_DefStream;

		/// <summary>
		/// Created lazily; the first four bytes are the library version written as an int header.
		/// </summary>
		public Stream DefStream
		{
			get 
			{
				if (m_DefStream == null)
				{
					m_DefStream = new MemoryStream();

					BinaryWriter bwDef = new BinaryWriter(m_DefStream);

					int iVersion;

					m_ByteLevelComCtrl.GetByteLevelLibVersion(out iVersion);
					bwDef.Write(iVersion);
				}
				return m_DefStream;
			}
		}

		/// <summary>
		/// Rewinds after a pass so callers can read the records back from the beginning.
		/// </summary>
		public void SetDefStreamToStart()
		{
			if (m_DefStream != null)
			{
				m_DefStream.Position = 0;
			}
		}

		/// <summary>
		/// Record layout is int type 0, long start, int length, uint checksum, then the raw ASCII
		/// hash bytes with no length prefix. The writer is never disposed, because disposing it
		/// would close DefStream.
		/// </summary>
		private void AddDefRecordToStream(long start, string szStrongHash, UInt32 uiChecksum32, int Length)
		{
			try
			{
				BinaryWriter bwDef = new BinaryWriter(DefStream);

				int iType = 0;
				bwDef.Write(iType);
				bwDef.Write(start);
				bwDef.Write(Length);
				bwDef.Write(uiChecksum32);
				byte[] sh = System.Text.Encoding.ASCII.GetBytes(szStrongHash);
				bwDef.Write(sh);
			}
			catch (Exception e)
			{
				throw e;
			}
		}


		//after reads are complete, call this to clean up
		public Int32 End()
		{
			// Returns the compressor's CRC. This must follow every successful Begin to release the
			// native backup handle.
			Int32 iCRC = m_f2fCompressor.EndCompress();
			m_iop.CloseBackupFileNT();

			return iCRC;
		}

		private static UInt32 ERROR_SHARING_VIOLATION = 32;

	}

}

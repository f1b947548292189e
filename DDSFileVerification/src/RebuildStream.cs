namespace DDSRebuildStream
{
	using System;
	using System.IO;

	/// <summary>
	/// Reads a stored backup file (an LBX file: the diff stream as the client sent it) back from the
	/// store, keeping the CRC-32 of every byte read. Once the stream has been read to its end, CRC
	/// is the checksum the client computed for the same stream, which the file's name carries.
	/// In TestMode the bytes are counted into the CRC but not copied to the caller's buffer.
	/// </summary>
	public class RebuildStream : Stream
	{
		private static readonly uint[] s_crcTable = MakeCrcTable();

		private FileStream m_file;
		private uint m_crc = 0xFFFFFFFF;
		private bool m_bTestMode;

		private static uint[] MakeCrcTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}

		/// <summary>Closes any file being read, opens sFilename and restarts the CRC.</summary>
		public void ResetRebuildStream(string sFilename)
		{
			if (m_file != null)
			{
				m_file.Close();
			}
			if (sFilename.StartsWith(@"\\?\"))
			{
				sFilename = sFilename.Substring(4);
			}
			if (Path.DirectorySeparatorChar != '\\')
			{
				sFilename = sFilename.Replace('\\', Path.DirectorySeparatorChar);
			}
			m_file = new FileStream(sFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
			m_crc = 0xFFFFFFFF;
		}

		public bool TestMode
		{
			get { return m_bTestMode; }
			set { m_bTestMode = value; }
		}

		/// <summary>The CRC-32 of the bytes read since ResetRebuildStream.</summary>
		public uint CRC
		{
			get { return m_crc ^ 0xFFFFFFFF; }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			byte[] target = m_bTestMode ? new byte[count] : buffer;
			int targetOffset = m_bTestMode ? 0 : offset;
			int read = m_file.Read(target, targetOffset, count);
			for (int i = targetOffset; i < targetOffset + read; i++)
			{
				m_crc = s_crcTable[(m_crc ^ target[i]) & 0xFF] ^ (m_crc >> 8);
			}
			return read;
		}

		public override void Close()
		{
			if (m_file != null)
			{
				m_file.Close();
				m_file = null;
			}
			base.Close();
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { return m_file.Length; } }
		public override long Position
		{
			get { return m_file.Position; }
			set { throw new NotSupportedException(); }
		}
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
	}
}

using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

namespace DDSStreamWrapper
{
	/// <summary>
	/// The streams through which the server writes what a client sends into a store file and
	/// reads stored data back out.
	/// Writing (a path, FileMode.Append/Create, FileAccess.Write): fout is the file and m_encStream
	/// writes straight to it; the client's data is stored as it came, or as WriteFromZipStream
	/// inflates it.
	/// Reading (a path, or a handle that the data store gave): m_fRestoredFile is the file, seeked
	/// to the start offset; m_encStream reads its bytes, or the length bytes after the offset
	/// through the decryptor when one is given.
	/// </summary>
	public class CryptoStreamWrapper
	{
		public FileStream fout;
		public FileStream m_fRestoredFile;
		public Stream m_encStream;

		public CryptoStreamWrapper(string szPathname, long lStartOffset, FileMode mode, FileAccess access)
		{
			if (access == FileAccess.Write)
			{
				fout = new FileStream(szPathname, mode, access, FileShare.Read);
				m_encStream = fout;
			}
			else
			{
				m_fRestoredFile = new FileStream(szPathname, mode, access, FileShare.Read);
				m_fRestoredFile.Seek(lStartOffset, SeekOrigin.Begin);
				m_encStream = m_fRestoredFile;
			}
		}

		public CryptoStreamWrapper(IntPtr hFile, long lLength, ICryptoTransform transform, FileAccess access)
		{
			m_fRestoredFile = new FileStream(new SafeFileHandle(hFile, true), access);
			MemoryStream part = new MemoryStream();
			byte[] buffer = new byte[64 * 1024];
			long lLeft = lLength;
			int read;
			while (lLeft > 0 && (read = m_fRestoredFile.Read(buffer, 0, (int)Math.Min(buffer.Length, lLeft))) > 0)
			{
				part.Write(buffer, 0, read);
				lLeft -= read;
			}
			part.Seek(0, SeekOrigin.Begin);
			m_encStream = (transform == null) ? (Stream)part : new CryptoStream(part, transform, CryptoStreamMode.Read);
		}

		/// <summary>
		/// Inflates uncompressedSize bytes of GZip data from source (from its current position)
		/// into the file. A null zip is made over source.
		/// </summary>
		public void WriteFromZipStream(GZipStream zip, int uncompressedSize, Stream source)
		{
			if (zip == null)
			{
				zip = new GZipStream(source, CompressionMode.Decompress, true);
			}
			byte[] buffer = new byte[64 * 1024];
			int left = uncompressedSize;
			int read;
			while (left > 0 && (read = zip.Read(buffer, 0, Math.Min(buffer.Length, left))) > 0)
			{
				fout.Write(buffer, 0, read);
				left -= read;
			}
			if (left > 0)
			{
				throw new InvalidDataException("Compressed data ended " + left + " bytes short.");
			}
		}

		public void Close()
		{
			if (m_encStream != null)
			{
				m_encStream.Close();
				m_encStream = null;
			}
			if (fout != null)
			{
				fout.Close();
				fout = null;
			}
			if (m_fRestoredFile != null)
			{
				m_fRestoredFile.Close();
				m_fRestoredFile = null;
			}
		}
	}
}

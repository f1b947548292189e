/*
 * Prepares a local file for backup transmission and restores backed-up files through the interop
 * object. PreProcessDataForTransmission checks the file against a size limit and reads its
 * security descriptor. It builds a pipe-separated metadata string of hex sizes and file times,
 * then opens a DiffStream against the server-side definition bytes and appends that stream's CRC.
 * DecryptAndDecompressData passes the raw file to RestoreFileNT and then deletes the raw file
 * whether or not the restore worked.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Xml.XPath;
using System.Threading;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Monitors;
using DDSClientServices;
using ByteLevelFileLibSupport; // for DiffStream
using DDSInteropServices;
using DBackupCommsEngine;
using IPCClientLib;
using DDSErrorLib;

namespace DDSClient
{
	public class DDSDataProcessor
	{
		public DDSDataProcessor()
		{
		}

		public static bool PreProcessDataForTransmission(string szPathname,
				byte[] rijnKey, byte[] rijnIV,
				CDDSLocalInteropServicesClass iop,
				ref long lMaxSize,
				CompressedBackupStream stream, int iServersFileVersion, 
				byte[] ServerSideDEFBytes, byte[] ServerSideDIFFDEFBytes,
				ref long lFinalDataSize,
				ref string szFileInfo,
				out object objSDArray,
				ref uint uiBufferSize,
				ref bool bSharingViolation,
				out bool bCancelled,
				out Stream diffStream)
		{
			diffStream = null;

			bool bRes = false;
			bCancelled = false;
			bSharingViolation = false;

			objSDArray = null;
		
			try
			{
				FileInfo fi = new FileInfo(szPathname);
				
				// Zero means no limit; when the file is too big its real length goes back through
				// lMaxSize, e.g. limit 1000 and file 1500 leaves lMaxSize at 1500 and returns
				// false with szFileInfo untouched.
				if (lMaxSize != 0 && fi.Length > lMaxSize)
				{
					lMaxSize = fi.Length;
					return false;
				}
				
				int iSDLength = 0;
				
				// The descriptor length stays 0 when the call fails or yields a null array.
				if ((iop.GetFileSD(szPathname, out objSDArray, ref uiBufferSize)) == true)
				{
					if (objSDArray != null)
					{
						byte[] sdb = (byte[])objSDArray;
						iSDLength = sdb.Length;
					}
				}
				
				FileInfo finalfi = new FileInfo(szPathname);
				
				long lRawFileSize = finalfi.Length;
				szFileInfo = "OS=";
				// 64-bit values are written as high and low 32-bit halves in lowercase hex, so a
				// size of 0x100000005 becomes "OS=1:5".
				szFileInfo += Convert.ToString(lRawFileSize>>32, 16);
				szFileInfo += ":";
				szFileInfo += Convert.ToString(lRawFileSize & (0x00000000ffffffff), 16);
				
				// ToFileTime gives Windows FILETIME ticks of 100 ns since 1601 UTC, split the same
				// way.
				long lCreationTime = finalfi.CreationTime.ToFileTime();
				szFileInfo += "|CT=";
				szFileInfo += Convert.ToString(lCreationTime>>32, 16);
				szFileInfo += ":";
				szFileInfo += Convert.ToString(lCreationTime & (0x00000000ffffffff), 16);
				
				long lLastWriteTime = finalfi.LastWriteTime.ToFileTime();
				szFileInfo += "|MT=";
				szFileInfo += Convert.ToString(lLastWriteTime>>32, 16);
				szFileInfo += ":";
				szFileInfo += Convert.ToString(lLastWriteTime & (0x00000000ffffffff), 16);
				
				// Unlike the other fields, the descriptor length uses uppercase hex.
				szFileInfo += "|SD=" + iSDLength.ToString("X");
				finalfi = null;

				// added for crc
				szFileInfo += "|CS=";
				szFileInfo += Convert.ToString(lRawFileSize>>32, 16);
				szFileInfo += ":";
				szFileInfo += Convert.ToString(lRawFileSize & (0x00000000ffffffff), 16);
				uint DiffStreamCRC = 0;

				if (ServerSideDEFBytes == null)
				{
					// After this substitution the following block always runs.
					ServerSideDEFBytes = new byte [0];
				}

				if (ServerSideDEFBytes != null)
				{
					// Asks for the version after the server's, so server version 3 requests 4.
					int iWantedDefVersion = iServersFileVersion+1;

					uint resVal = 0;
					if (ServerSideDIFFDEFBytes == null)
					{
						diffStream = new DiffStream(iWantedDefVersion, szPathname,
								new byte[0], ServerSideDEFBytes, out resVal);
					}
					else
					{
						diffStream = new DiffStream(iWantedDefVersion, szPathname,
								ServerSideDIFFDEFBytes, ServerSideDEFBytes, out resVal);
					}

					DiffStream ourDiffStream;
					ourDiffStream = (DiffStream) diffStream;
					// The CRC is read whatever resVal says, and the stream is handed back through
					// diffStream even on failure; only a resVal of zero makes the method succeed.
					DiffStreamCRC = ourDiffStream.GetCRC();

					if (resVal == 0)
					{
						bRes = true;
					}
					else 
					{
						bRes = false;
					}
				}

				szFileInfo += "|CRC=";
				szFileInfo += DiffStreamCRC.ToString("X");
				
			}
			catch (System.Threading.ThreadInterruptedException)
			{
				bCancelled = true;
				bRes = false;
			}
			catch (Exception exc)
			{				
				// The low word of the HRESULT is compared with the Win32 code, so sharing
				// violations are flagged for the caller without being logged, while other errors
				// are logged.
				if ((Marshal.GetHRForException(exc) & 0x0000FFFF) == ERROR_SHARING_VIOLATION)
				{
					bSharingViolation = true;
				}
				else
				{
					LBLogger log = new LBLogger("Client");
					log.LogException(exc);
					bSharingViolation = false;
				}
				bRes = false;
			}
			
			return bRes;
		}

		public static DDSErrors.DDSERROR DecryptAndDecompressData(string szRawPathname, 
				string szFullRestorePathname,
				byte[] rijnKey, byte[] rijnIV, CDDSLocalInteropServicesClass iop, bool bSetPermissions, LBLogger log)
		{
			// Every path through try and catch replaces this placeholder.
			DDSErrors.DDSERROR ret = (DDSErrors.DDSERROR) (-1);

			try
			{
				{
					string PermFlags;
					if (!bSetPermissions)
					{
						PermFlags = "NOPERMS";
					}
					else
					{
						PermFlags = "";
					}
					uint restoreRes = 0;
					// A zero result means success; any other code is logged and mapped to
					// RESTORE_FILE_ERROR.
					if ((restoreRes = iop.RestoreFileNT(szRawPathname, szFullRestorePathname, PermFlags)) == 0)
					{
						ret = DDSErrors.DDSERROR.NO_ERROR;
					}
					else
					{
						ret = DDSErrors.DDSERROR.RESTORE_FILE_ERROR;
						log.Log(0, LBLogger.Level.APPLICATION, "RestoreFileNT Failed - " + restoreRes.ToString());
					}
				}
			}
			catch (Exception exc)
			{
				ret = DDSErrors.DDSERROR.RESTORE_COMPRESSION_ERROR;
				log.LogException(exc);
			}
			finally
			{
				// Remove compressed file.
				try
				{
					// The raw file is removed after success and failure alike; a failed delete is
					// only logged and leaves ret as it was.
					if (szRawPathname != null)
					{
						File.Delete(szRawPathname);
					}
				}
				catch (Exception exc)
				{
					log.LogException(exc);
				}
			}

			return ret;
		}

		private static void DecryptData(string inName, string outName, byte[] rijnKey, byte[] rijnIV, ref long lFinalDataSize)
		{
			// Decrypts inName into outName through a CryptoStream in 4 KB chunks and reports the
			// number of plaintext bytes written.
			var fin = new FileStream(inName, FileMode.Open, FileAccess.Read);
			var fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write);
			// OpenOrCreate keeps old contents, so without truncation a longer earlier file would
			// leave trailing bytes.
			fout.SetLength(0);

			byte[] buffer = new byte[4096];

			long totalWritten = 0;

			var fileLength = fin.Length;

			int read;
			var rijn = SymmetricAlgorithm.Create();
			
			var encStream = new CryptoStream(fin, rijn.CreateDecryptor(rijnKey, rijnIV), CryptoStreamMode.Read);

			// Read 4K at a time until we hit the end of the source data.
			while((read = encStream.Read(buffer, 0, 4096)) != 0)
			{
				fout.Write(buffer, 0, read);
				totalWritten += read;
			}

			// This is the decrypted length, which can be shorter than the input length because
			// padding is removed.
			lFinalDataSize = totalWritten;

			encStream.Close();
			fout.Close();
			fin.Close();
		}

		private static uint ERROR_SHARING_VIOLATION = 32;
	}
}

namespace DDSFileVerification
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using Win32FUtils;
	using DDSRebuildStream;

	/// <summary>
	/// The remote file abstraction this program is designed to test
	/// checksum the i/o and try to find errors
	/// </summary>
	public class FileVerification
	{

		/// <summary>
		/// Gives expected CRC from filename.
		/// LBX filenames have a CRC appended with an '_' as a prefix.
		/// </summary>
		/// <returns>
		/// Formtat is: name_Base [.ext] .
		/// If format or CRC cant be read, "FFFFFFFF" is returned (which is guaranteed to cause problems)
		/// </returns>
		private string GetCheckSumFromLBXFileName(string sFilename)
		{
			// Default when the name cannot be parsed, so a malformed name is reported as a
			// checksum mismatch rather than throwing.
			string sRet = "FFFFFFFF";
			try
			{
				//grab the filename
				int fileNameOffset = sFilename.LastIndexOf('\\');
				string tempFile;
				if(fileNameOffset >= 0)
				{
					tempFile = sFilename.Substring(fileNameOffset + 1);
				}
				else
				{
					tempFile = sFilename;
				}
				char[] sep = {'_'};
				string[] split;
				int requiredIndex;
				split = tempFile.Split(sep);
				// The checksum is the fourth underscore-separated field from the end. Example:
				// "a_1A2B_x_y_z.lbx" splits into five parts, so index 1 gives "1A2B".
				requiredIndex =  (split.Length - 4);
				if((requiredIndex >= 0) && (requiredIndex < split.Length))
				{
					sRet = split[requiredIndex];
				}
			}

			catch (System.Threading.ThreadInterruptedException)
			{
				// Rethrown so a thread interrupt is not swallowed by the general catch below.
				throw;
			}
			catch(Exception)
			{
				Debug.WriteLine ("Invalid file: " + sFilename) ;
			}
			return sRet;
		}

		/// <summary>
		/// Opens a file, verifies its checksum.
		/// Assumes CRC location can be decoded via GetCheckSumFromLBXFileName
		/// </summary>
		/// <param name="sFilename">The name of the file</param>
		/// <param name="sError">Returns contents of any error.</param>
		/// <returns>true if file checksum is good</returns>
		public bool TestNextFile( string sFilename, ref string sError, ref bool bFilesMayHaveChanged )
		{
			bFilesMayHaveChanged = false;
			bool bRet = false;
			Win32FolderAndFiles oFolder = new Win32FolderAndFiles();
			if(oFolder.Exists(sFilename))
			{
				//test file read and length. Rewind.
				string sCheckSum = "" ;
				RebuildStream oFileStream = new RebuildStream();
				oFileStream.ResetRebuildStream(sFilename);
				oFileStream.TestMode = false;
				int iBufferSize = 0x00010000;
				byte[] ReadBuffer = new byte[iBufferSize];
				int iIOProcessSize = iBufferSize;
				int iRead = 0 ;
				long lTotal = 0 ;
				do
				{
					iRead = oFileStream.Read(ReadBuffer,0,iIOProcessSize);
					// Adds the requested size, not iRead, so this total counts whole buffers
					// including the final empty read.
					lTotal += iIOProcessSize;
				}
				while (iRead > 0) ;
				// Read only after the stream has been read to its end, so the CRC covers the whole
				// file.
				sCheckSum = oFileStream.CRC.ToString("X") ;
				oFileStream.Close();
				
				string sCheckSumFromFile = GetCheckSumFromLBXFileName(sFilename);

				// Plain ordinal comparison: the computed value is uppercase hex with no leading
				// zeros, so the filename field must be written the same way to match.
				if(sCheckSumFromFile == sCheckSum)
				{
					bRet = true ;
				}
				else
				{
					sError = "File '" + sFilename + "' failed checksum test. Rebuild Checksum was "+ sCheckSum +". Filename checksum was "+sCheckSumFromFile;
				}
			}
			else
			{
				sError = "File '" + sFilename + "' Does not exist" ;
				// A missing file is not treated as corruption; it signals that the file set itself
				// may have changed.
				bFilesMayHaveChanged = true;
			}
			return bRet;
		}
	}
}

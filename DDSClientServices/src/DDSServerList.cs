/*
 * Keeps a list of server names in an ini-style text file, ddsserverlist.ini, in a fixed subfolder
 * of the machine-wide common application data folder. WriteServerList writes one "DDSServer=" line
 * per entry and retries on failure, ReadServerList parses those lines back into a caller's
 * ArrayList, and ClearServerList deletes the file. After a clear, a later read fails until the
 * list is written again. Every public method reports failure as false and logs the exception
 * rather than throwing it.
 */
using System;
using System.IO;
using System.Collections;
using DDSErrorLib;

namespace DDSClientServices
{
    public class DDSServerList
    {
        /// <summary>
        /// Shared by all three file operations to record any exception they catch.
        /// </summary>
        private LBLogger _log = new LBLogger("DDSServerList");

        public DDSServerList()
		{
		}

        public bool ClearServerList()
        {
            // Refreshes the server list
            bool bRet = false;

            try
            {
                string szWorkingFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                szWorkingFolder = System.IO.Path.Combine(szWorkingFolder, "TelroLin\\ObnoTra Client");

                // File.Delete does not throw when the file is already gone, so this still returns
                // true. It does throw, giving false, if the folder itself is missing.
                File.Delete(szWorkingFolder + "\\ddsserverlist.ini");
                bRet = true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex);
            }

            return (bRet);
        }

        /// <summary>
        /// The list is emptied before the file is opened, so a failed read leaves it either empty
        /// or holding only the entries parsed before the error.
        /// </summary>
        public bool ReadServerList(ref ArrayList aServers)
        {
            bool bRet = false;

            StreamReader inStream = null;
            aServers.Clear();

            try
            {
                string szWorkingFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                szWorkingFolder = System.IO.Path.Combine(szWorkingFolder, "TelroLin\\ObnoTra Client");

                // Open a stream and load the servers
                inStream = new StreamReader(szWorkingFolder + "\\ddsserverlist.ini");

                // End of stream is checked only after a line is handled, so the last line is
                // parsed before Peek returns -1.
                for (;;)
                {
                    string szLine = inStream.ReadLine();
    		
	                // Split the line
	                int count = szLine.IndexOf("=");

	                // Lines with no '=' are skipped. The split is at the first '=', so a value may
	                // itself contain '='.
	                if (count != -1)
	                {
			            string szKey0 = szLine.Substring(0, count);
			            string szVal0 = szLine.Substring(count+1);

                        // Ensure we snip out any trailing spaces 
                        szKey0 = szKey0.Trim();
                        szVal0 = szVal0.Trim();

			            // The key match ignores case, so a line " DDSServer = host1 " yields
			            // "host1". It also matches the key that WriteTheServerList writes.
			            if (String.Compare(szKey0, "ddsserver", true) == 0)
			            {
                            aServers.Add(szVal0.Trim());
			            }
	                }

                    // Check if there are any more lines
                    if (inStream.Peek() == -1)
                        break;
                }

                // Done
                bRet = true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex);
            }
            finally
            {
                if (inStream != null)
                    inStream.Close();
            }

            return (bRet);
        }

        /// <summary>
        /// Tries the write up to three times and pauses 500 ms after each failure, including the
        /// third. A total failure therefore costs about 1.5 seconds before returning false.
        /// </summary>
        public bool WriteServerList(ArrayList aServers)
        {
            bool bRet = false;

            for (int i = 0; i != 3; ++i)
            {
                if (WriteTheServerList(aServers))
                {
                    bRet = true;
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(500);
                }
            }

            return (bRet);
        }

        /// <summary>
        /// Makes a single write attempt and returns false, after logging, if any step throws.
        /// </summary>
        private bool WriteTheServerList(ArrayList aServers)
        {
            bool bRet = false;
            StreamWriter outStream = null;

            try
            {
                string szWorkingFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                szWorkingFolder = System.IO.Path.Combine(szWorkingFolder, "TelroLin\\ObnoTra Client");

                // This call does nothing if the directory exists
                Directory.CreateDirectory(szWorkingFolder);

                // Open a stream and write out our server list
                outStream = new StreamWriter(szWorkingFolder + "\\ddsserverlist.ini");

                // Cycle through our array list
                for (int i = 0; i != aServers.Count; ++i)
                {
                    // Each entry is written through ToString, one per line. The StreamWriter
                    // replaces any earlier file rather than appending to it, so the file holds
                    // exactly this list.
                    outStream.WriteLine("DDSServer=" + aServers[i].ToString());
                }

                bRet = true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex);
            }
            finally
            {
                if (outStream != null)
                     outStream.Close();
            }

            return (bRet);
        }

    }
}

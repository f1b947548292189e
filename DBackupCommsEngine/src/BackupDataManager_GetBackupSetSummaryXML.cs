/*
 * Builds an XML report of backup sets for each client folder under the data root and returns it as
 * a string. For each client that is not a restore-only workstation, it writes the machine name and
 * type, the number of .lbs set files, and details of the newest scheduled sets up to a limit. Each
 * reported set's encrypted log XML is read under the client's access lock, copied to a temp file,
 * restored through the interop service into a second temp file, and selected job statistics are
 * copied into the report. One interop object serves the whole report and is released at the end.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Xml;
using System.IO;
using DDSServerDataInterface;
using ATLAdapter;
using DDSErrorLib;
using static DDSErrorLib.DDSErrors;
using SRTLogicalFileCom;
using DDSStreamWrapper;
using DDSInteropServices;


namespace DBackupCommsEngine
{
	public partial class BackupDataManager
	{
		/// <summary>
		/// WriteEndDocument closes every element still open, including Clients and the root
		/// element. Exceptions are rethrown after the finally block has closed the writers and
		/// released the COM object, so a caller never receives a partial report.
		/// </summary>
		public string GetBackupSetSummaryXML(string computerName, int maxBackupSetsPerClientInReport)
		{
			StringBuilder sb = new StringBuilder();
			StringWriter sw = null;
			XmlTextWriter xmlWriter = null;
			CDDSLocalInteropServicesClass iop = null;

			try
			{
				// Create xml summary doc.
				m_log.Log("Creating CDDSLocalInteropServicesClass");
				iop = new CDDSLocalInteropServicesClass();
				m_log.Log("CDDSLocalInteropServicesClass done");
				string[] clientPathnames = Directory.GetDirectories(m_szDataRootPath);

				sw = new StringWriter(sb);
				xmlWriter = new XmlTextWriter(sw);
				xmlWriter.WriteStartDocument(true);
				xmlWriter.WriteStartElement("ObnoTraVolumeStats", "www.backupvendor.example");
				xmlWriter.WriteStartElement("ServerName");
				xmlWriter.WriteString(computerName);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement("ReportDate");
				// Written as local time with no offset.
				xmlWriter.WriteString(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement("Clients");

				// Add client stats on client by client basis.
				foreach(string clientPathname in clientPathnames)
				{
					string clientName = Path.GetFileName(clientPathname);
					string clientType = GetClientType(computerName, clientName);

					// Compared without regard to case, so any casing of RestoreOnlyWorkstation is
					// left out.
					if(String.Compare(clientType, "RestoreOnlyWorkstation", true) != 0)
					{
						ScanSetLogs(computerName, clientName, clientType, iop, clientPathname, maxBackupSetsPerClientInReport, xmlWriter);
					}
				}
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
				sb.ToString();
			}
			catch(Exception exc)
			{
				throw exc;
			}
			finally
			{
				if(xmlWriter != null)
				{
					xmlWriter.Close();
				}

				if(sw != null)
				{
					sw.Close();
				}

				if(iop != null)
				{
					// Released explicitly so that the COM object does not wait for garbage
					// collection.
					if (System.Runtime.InteropServices.Marshal.IsComObject(iop))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(iop);
					iop = null;
				}
			}
			
			return sb.ToString();
		}

		/// <summary>
		/// Drops the last CNS_LENGTH characters and the one before them. A 46-character name gives
		/// its first 9 characters, and a name of 37 characters or fewer gives the error text.
		/// </summary>
		private string MachineNameFromClientName(string clientName)
		{
			string retVal = "Error retrieving client name";

			int index = clientName.Length - CNS_LENGTH - 1;
			if (index > 0)
			{
				retVal = clientName.Substring(0, index);
			}

			return retVal;
		}

		/// <summary>
		/// Writes one Client element. Set files that exist and are scheduled are ordered by last
		/// write time, and the newest maxSetsToReportPerClient are written newest first.
		/// TotalBackupSets counts every .lbs file, not just the ones reported. Two sets with the
		/// same last-write tick overwrite each other in the SortedList, so only one of them
		/// appears.
		/// </summary>
		void ScanSetLogs(string computerName, string clientName, string clientType, CDDSLocalInteropServicesClass iop,
			string clientFolderPathname, int maxSetsToReportPerClient, XmlTextWriter xmlWriter)
		{
			// Get list of backupsets for the current client.
			xmlWriter.WriteStartElement("Client");
			xmlWriter.WriteStartElement("ClientName");
			string machineName = MachineNameFromClientName(clientName);
			xmlWriter.WriteString( machineName );
			xmlWriter.WriteEndElement();
			xmlWriter.WriteStartElement("ClientType");
			xmlWriter.WriteString(clientType);
			xmlWriter.WriteEndElement();

			if (Directory.Exists(clientFolderPathname))
			{
				string[] bsPathnames = Directory.GetFiles(clientFolderPathname, "*.lbs");

				// Write total sets.
				xmlWriter.WriteStartElement("TotalBackupSets");
				xmlWriter.WriteString(bsPathnames.Length.ToString());
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("BackupSets");

				// Create list of sorted backupset objects in order of their last write time. (oldest first)
				SortedList setby_time = new SortedList();
				foreach(string szBackupSetPathname in bsPathnames)
				{
					try
					{
						BackupSetInfo setInfo = new BackupSetInfo(szBackupSetPathname);
						if (setInfo.Exists)
						{
							if (setInfo.IsScheduled == true)
							{
								System.IO.FileInfo fie = new System.IO.FileInfo(szBackupSetPathname);
								setby_time[fie.LastWriteTime.Ticks] = setInfo;
							}
						}
					}
					catch (Exception exc)
					{
						LBLogger log = new LBLogger("BackupSetInfo");
						log.LogException(exc);
					}
				}

				// Get stats from latest n sets.
				if (setby_time.Count > 0)
				{
					// For example, 10 sets with a limit of 3 gives indexes 9, 8 and 7.
					int count = Math.Min(maxSetsToReportPerClient, setby_time.Count);

					for (int i = 0; i != count; i++)
					{
						int index = (setby_time.Count - 1) - i;
						BackupSetInfo setInfo = (BackupSetInfo)setby_time.GetByIndex(index);

						xmlWriter.WriteStartElement("BackupSet");

						xmlWriter.WriteStartElement("BackupSetDetails");
						xmlWriter.WriteStartElement("BackupSetName");
						xmlWriter.WriteString(setInfo._setName);
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement("BackupSetCompleteStatus");
						xmlWriter.WriteString(setInfo.CompleteStatus);
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement("BackupSetWarningStatus");
						xmlWriter.WriteString(setInfo.WarningStatus);
						xmlWriter.WriteEndElement();
						xmlWriter.WriteEndElement();		// end BackupSetDetails

						if (setInfo.LogXmlPathname != null)
						{
							GetBackupSetLogXML(iop, clientName, setInfo, xmlWriter);
						}
						else
						{
							m_log.Log(LBLogger.Level.warning, ("Backup set with no associated log xml file: " + setInfo._setPathname));
						}

						xmlWriter.WriteEndElement();  // BackupSet
					}
				}
			}
			else
			{
				// A missing client folder still opens an empty BackupSets element, so both
				// branches leave the same two elements for the closing calls below.
				xmlWriter.WriteStartElement("TotalBackupSets");
				xmlWriter.WriteString("0");
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement("BackupSets");
			}

			xmlWriter.WriteEndElement(); //End Client Backupsets
			xmlWriter.WriteEndElement(); // End Client
		}

		/// <summary>
		/// Returns "Unknown" if the client lookup or its call throws.
		/// </summary>
		string GetClientType(string computerName, string clientName)
		{
			string szClientType = "Unknown";
			try
			{
				BackupDataClient client = null;
				GetBackupDataClient(clientName, out client);
				if (client != null)
				{
					szClientType = client.GetClientType(computerName);
				}
			}
			catch (Exception exc)
			{
				m_log.Log(LBLogger.Level.error, exc.ToString());
			}
			return szClientType;
		}

        /// <summary>
        /// Waits up to 60 seconds for the client's access, and on a timeout logs and writes
        /// nothing. It reads the whole encrypted stream, writes it to a temp file, restores it to a
        /// second temp file and loads that file as XML. Only the stat nodes under the job element
        /// that have non-empty text are copied into BackupSetStats. The finally block closes the
        /// streams, releases access only if it was granted, and deletes both temp files.
        /// </summary>
        void GetBackupSetLogXML(CDDSLocalInteropServicesClass iop, string clientName, BackupSetInfo bsInfo, XmlTextWriter xmlWriter)
		{
			bool bWaitForAccess = false;
			XmlTextReader textReader = null;

			CryptoStreamWrapper cryptWrapper = null;
			string tempInPath = null;
			string tempOutPath = null;

			try
			{
				// The assignment records whether access was granted, so that the finally block
				// releases only what was acquired.
				if (bWaitForAccess = WaitForAccess(clientName, 60000))
				{
                    cryptWrapper = new CryptoStreamWrapper(bsInfo.LogXmlPathname, 0, FileMode.Open, FileAccess.Read);
                    // The cast limits the log to int.MaxValue bytes. A short read is logged and
                    // nothing is written.
                    int byteCount = (int)cryptWrapper.m_encStream.Length;
					byte[] encryptedBytes = new byte[byteCount];
                    int bytesRead = cryptWrapper.m_encStream.Read(encryptedBytes, 0, byteCount);
					if (bytesRead == byteCount)
					{
						tempInPath = Path.GetTempFileName();
						using(BinaryWriter bw = new BinaryWriter(File.Open(tempInPath, FileMode.Create)))
						{
							bw.Write(encryptedBytes);
						}
						
						tempOutPath = Path.GetTempFileName();
						{
							DDSERROR error = RestoreFile(iop, tempInPath, tempOutPath);
							if (error == DDSERROR.noError)  //ok
							{
								using(StreamReader sr = File.OpenText(tempOutPath))
								{
									String input = sr.ReadToEnd();
                                }

                                textReader = new XmlTextReader(tempOutPath);
                                // A null resolver stops the reader from fetching external entities
                                // or DTDs.
                                textReader.XmlResolver = null;
                                {
                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.Load(textReader);
                                {
                                    XmlNamespaceManager xmlNSManager = new XmlNamespaceManager(xmlDoc.NameTable);
                                    xmlNSManager.AddNamespace("x", "http://www.ixranix.com/");

                                    // Get stat nodes
                                    XmlNode nodeIxraNixJob = xmlDoc.SelectSingleNode("/x:IxraNixJobData/x:IxraNixJob", xmlNSManager);
                                    if (nodeIxraNixJob != null)
                                    {
                                        xmlWriter.WriteStartElement("BackupSetStats");
                                        XmlNode statNode;
                                        // _statNodes fixes which child elements are copied and
                                        // their order in the report.
                                        foreach (string nodeName in _statNodes)
                                        {
                                            statNode = nodeIxraNixJob.SelectSingleNode("x:" + nodeName, xmlNSManager);
                                            if (statNode != null && statNode.InnerText.Length != 0)
                                            {
                                                xmlWriter.WriteStartElement(nodeName);
                                                xmlWriter.WriteString(statNode.InnerText);
                                                xmlWriter.WriteEndElement();
                                            }
                                        }

                                        xmlWriter.WriteEndElement();
                                    }
                                    xmlDoc = null;
                                }
                                }
                            }
                            else // if (error == DDSERROR.noError)
                            {
                                m_log.Log(LBLogger.Level.fatal, "Failed to restore file " + bsInfo.LogXmlPathname);
                            }
                        }
                    }
                    else // if (bytesRead == byteCount)
                    {
                        m_log.Log(LBLogger.Level.fatal, "Failed to read all backup set log file XML bytes when building report XML: " + bsInfo.LogXmlPathname);
                    }
                }
                else // if ( bWaitForAccess = WaitForAccess(clientName, 60000) )
                {
                    m_log.Log(LBLogger.Level.warning, "Timeout when waiting for access to " + clientName + " in BackupDataManager.GetBackupSetLogXMLDoc.");
                }
			}
			catch (Exception exc)
			{
				m_log.LogException(exc);
			}
			finally
			{
				if (cryptWrapper != null)
				{
					cryptWrapper.Close();
					cryptWrapper = null;
				}

				if(textReader != null)
				{
					textReader.Close();
					textReader = null;
				}
				
				if(bWaitForAccess)
				{
					ReleaseAccess(clientName);
				}

				if(tempOutPath != null)
				{
					File.Delete(tempOutPath);
					tempOutPath = null;
				}

				if(tempInPath != null)
				{
					File.Delete(tempInPath);
					tempInPath = null;
				}
			}

		}

        /// <summary>
        /// A zero result from RestoreFileNT counts as success. Any other result is logged with its
        /// value and reported as restoreDecryptFailed.
        /// </summary>
        DDSERROR RestoreFile(CDDSLocalInteropServicesClass iop, string srcPathname, string tgtPathname)
        {
            DDSERROR error = DDSERROR.unknwonDDSServerFailure;

            uint result = 0;
            if ((result = iop.RestoreFileNT(srcPathname, tgtPathname, "NOPERMS")) == 0)  //ok
            {
                error = DDSERROR.noError;
            }
            else
            {
                error = DDSERROR.restoreDecryptFailed;
                m_log.Log(0, LBLogger.Level.fatal, ("RestoreFileNT Failed - " + result.ToString()));
            }

            return error;
        }


        /// <summary>
        /// Names of the child elements copied from the job node, in this order.
        /// </summary>
        static string[] _statNodes = new string[]
		{	"StartTime", "EndTime", "Size", "TotalFiles", "TotalErrors", "TotalExcludedFolders", "TotalExcludedFiles"};

	}
}

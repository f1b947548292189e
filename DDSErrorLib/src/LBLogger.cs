using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Configuration;
using Microsoft.Win32;

using IPCClientLib;   // For logging to NET

namespace DDSErrorLib
{
	public class LBLogger
	{
		#region Enums

		public enum Level
		{
			Debug,
			Config,
			Info,
			Warning,
			Exception,
			Error,

			// Other names of the levels above, as the other parts spell them (added)
			DEBUG = Debug, debug = Debug, DEBUG_VERBOSE = Debug,
			APPLICATION = Info, NORMAL = Info, Typical = Info, LEVEL_INFO = Info, DDS_LOG_LEVEL_STATUS = Info,
			WARN = Warning, warning = Warning, LEVEL_WARNING = Warning, Alert = Warning,
			ERROR = Error, _ERROR = Error, error = Error, LEVEL_ERROR = Error, DDS_LOG_LEVEL_ERROR = Error,
			SEVERE = Error, Critical = Error, fatal = Error, ALWAYS = Error
		};

		public enum OutputMode
		{
			Off,
			Normal,
			Verbose,
			Full
		};

		#endregion

		#region Private Members

		private string m_szOutputFolder;

		private string m_szDefaultCaption;

		private string m_szOutputTag = "ObnoTra";

		private bool m_bLogToNet = true;

		private OutputMode m_Mode =  OutputMode.Normal;

		// IPC Timeout in msecs
		private readonly int _ipcRequestTimeout = 10000;
		#endregion

		#region Constructor
 
		/// <summary>
		/// The order is fixed: the default folder is set first, then registry values may replace
		/// it, and the mode stays Normal unless the registry sets it.
		/// </summary>
		public LBLogger(string szDefaultCaption)
		{
			m_szDefaultCaption = szDefaultCaption;

			m_szOutputFolder = this.GetDefaultLoggingFolder();

			this.InitFromRegistry();
		}

		private string GetDefaultLoggingFolder()
		{
			// If resolving the common application data folder throws, the Windows folder is
			// returned unchanged as the fallback.
			string szPath = System.Environment.GetEnvironmentVariable("windir");

			try
			{
				// Try for application data folder
				szPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				szPath = Path.Combine(szPath, @"TelroLin\ObnoTra Logs");
				// Each configured instance gets its own subfolder, so several instances on one
				// machine write separate logs.
				szPath = Path.Combine(szPath, LoggingInstanceFolder);
			}
			catch (Exception)
			{
			}
			return szPath;
		}

		private void InitFromRegistry()
		{
			RegistryKey   rk = null;

			try
			{
				string szKeyPath = "Software\\TelroLin Software\\ObnoTra\\Logging\\";
				rk = Registry.LocalMachine.OpenSubKey(szKeyPath, false);

				if (rk != null)
				{
					object o = rk.GetValue("LoggingFolder");
					if (o != null && o.ToString().Length > 0)
					{
						m_szOutputFolder = o.ToString();
						// A registry folder also gets the instance subfolder, matching the layout
						// of the default path.
						m_szOutputFolder = System.IO.Path.Combine(m_szOutputFolder, LoggingInstanceFolder);
					}

					o = rk.GetValue("LoggingMode");
					if (o != null)
					{
						// The mode match ignores case. Any unrecognised value turns logging off
						// rather than leaving the mode at Normal.
						string szMode = o.ToString().ToLower();
						if (szMode == "verbose")	
						{
							m_Mode = OutputMode.Verbose;
						}
						else if (szMode == "full")	
						{
							m_Mode = OutputMode.Full;
						}
						else if (szMode == "normal")	
						{
							m_Mode = OutputMode.Normal;
						}
						else
						{
							m_Mode = OutputMode.Off;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Registry failures are only traced, so construction never throws from here and
				// the defaults stay in effect.
				System.Diagnostics.Trace.WriteLine(ex.ToString());		
			}
			finally
			{
				if (rk != null)
				{
					rk.Close();
				}
			}
		}

		private static string LoggingInstanceFolder
		{
			get
			{
				string szInstance = "Default";

				// A missing or blank InstanceName yields "Default".
				if (ConfigurationManager.AppSettings["InstanceName"] != null &&
					 ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
				{
					szInstance = ConfigurationManager.AppSettings["InstanceName"].Trim();
				}

				return szInstance;
			}
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Gets or sets the log to net.
		/// </summary>
		/// <value>The log to net.</value>
		public bool LogToNet
		{
			get{return m_bLogToNet;}
			set{m_bLogToNet = value;}
		}

		/// <summary>
		/// Gets or sets the mode.
		/// </summary>
		/// <value>The mode.</value>
		public OutputMode Mode
		{
			get{return m_Mode;}
			set{m_Mode = value;}
		}

		/// <summary>
		/// Gets or sets the output folder.
		/// </summary>
		/// <value>The output folder.</value>
		public string OutputFolder
		{
			get{return m_szOutputFolder;}
			set{m_szOutputFolder = value;}
		}

		/// <summary>
		/// Gets or sets the output tag.
		/// </summary>
		/// <value>The output tag.</value>
		public string OutputTag
		{
			get{return m_szOutputTag;}
			set{m_szOutputTag = value;}
		}

		/// <summary>
		/// Checks the create log.
		/// </summary>
		/// <param name="szPathname">The sz pathname.</param>
		public void CheckCreateLog(string szPathname)
		{
			StreamWriter sw = null;

			// Create the file
			if(!File.Exists(szPathname))
			{
				try
				{
					if(!Directory.Exists(Path.GetDirectoryName(szPathname)))
						Directory.CreateDirectory(Path.GetDirectoryName(szPathname));
				
					// Create the log file
					sw = new StreamWriter(szPathname, true);
					// The header is written only when the file is new, so it appears once per
					// daily file.
					sw.WriteLine("Log file created on " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
					sw.WriteLine("");
					sw.WriteLine("");
				}
				catch(System.Exception e)
				{
					System.Console.WriteLine(e.Message);
				}
				finally
				{
					if (sw != null)
					{
						sw.Close();
						sw = null;
					}
				}
			}
		}

		/// <summary>
		/// Writes to log.
		/// </summary>
		/// <param name="szData">The sz data.</param>
		protected void WriteToLog(string szData)
		{
			StreamWriter sw = null;

			try
			{
				// Check log
				string szLog = DateTime.Now.ToString("yyy-MM-dd") + ".log";
				// The file name is the tag, a space and the date, so a new file starts each day.
				// For example, "ObnoTra 2024-03-05.log". "yyy" gives at least three year
				// digits, which is four for current years.
				string szPathname = Path.Combine(m_szOutputFolder, m_szOutputTag + " " + szLog);

				CheckCreateLog(szPathname);

				// Create the log file
				sw = new StreamWriter(szPathname, true);

				sw.WriteLine(szData);

			}
			catch (System.Exception e)
			{
				// Write failures are traced and swallowed, so logging never throws into the
				// caller.
				System.Diagnostics.Trace.WriteLine(e.Message);
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
					sw = null;
				}
			}
		}
		/// <summary>
		/// Traces the specified string.
		/// </summary>
		/// <param name="sz">The string.</param>
		public void Trace(string sz)
		{
			try
			{
				if (m_Mode == OutputMode.Full)
				{
					// Frame 1 is the caller of Trace, so the method name shown is the caller's.
					StackFrame sf = new StackFrame(1, true);
					if (sf != null)
					{
						System.Reflection.MethodBase mb = sf.GetMethod();
						if (mb != null)
						{
							System.Diagnostics.Trace.WriteLine(mb.Name + " - " + sz);
						}
						else
						{
							System.Diagnostics.Trace.WriteLine(sz);
						}
					}
					else
					{
						System.Diagnostics.Trace.WriteLine(sz);
					}
				}
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
		}

		/// <summary>
		/// Logs the exception.
		/// </summary>
		/// <param name="e">The e.</param>
		public void LogException (System.Exception e)
		{
			// Exceptions are logged as Level.Exception, so they reach the file even in Normal
			// mode.
			Log(0, Level.Exception, m_szDefaultCaption, e.ToString(), false);
		}

		/// <summary>
		/// Logs the specified sz caption.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <param name="szCaption">The sz caption.</param>
		/// <param name="szBody">The sz body.</param>
		public void Log (Level level, string szCaption, string szBody)
		{
			Log(0, level, szCaption, szBody, false);
		}

		public void Log(int iErrorNumber, Level level, string szCaption, string szBody)
		{
			Log(iErrorNumber, level, szCaption, szBody, false);
		}

		public void Log(int iErrorNumber, Level level, string szBody)
		{
			Log(iErrorNumber, level, m_szDefaultCaption, szBody, false);
		}

		public void Log(Level level, string szBody, bool bLogToNet)
		{
			Log(0, level, m_szDefaultCaption, szBody, bLogToNet);
		}

		public void Log(Level level, string szBody)
		{
			Log(0, level, m_szDefaultCaption, szBody, false);
		}

		public void Log(string szBody)
		{
			Log(0, Level.Info, m_szDefaultCaption, szBody, false);
		}
		public void Log(Level level, string szCaption, string szBody, bool bLogToNet)
		{
			Log(0, level, szCaption, szBody, bLogToNet);
		}

		public void Log (int iErrorNumber, Level level, string szCaption, string szBody, bool bLogToNet)
		{
			try
			{
				// Mode Off suppresses the file and trace output only; the network forwarding
				// further down still runs.
				if (m_Mode != OutputMode.Off)
				{
				
					DateTime CurTime = DateTime.Now;

					string szLocalTime = CurTime.ToString("yyyy-MM-dd HH:mm:ss");

					// Mod the body of the message (technical console)
					string szBodyTemp = szBody.Replace("<p>", "\r\n\r\n");
					szBodyTemp = szBodyTemp.Replace("</p>", "\r\n");
					szBodyTemp = szBodyTemp.Replace("<br>", "\r\n");

					// Output to trace
					bool bLogToLocal = false;
					// Normal mode writes only Exception and Error, Verbose writes everything
					// except Debug, and Full writes everything and also echoes it to Trace.
					if (m_Mode == OutputMode.Normal)
					{
						if (level == Level.Exception || level == Level.Error)
						{
							bLogToLocal = true;
						}
					}
					else if (m_Mode == OutputMode.Verbose)
					{
						if (level != Level.Debug)
						{
							bLogToLocal = true;
						}
					}
					else if (m_Mode == OutputMode.Full)
					{
						string szDebugMessage = level.ToString() + " - " + szCaption + " - " + szBodyTemp;

						System.Diagnostics.Trace.WriteLine(szDebugMessage);
						bLogToLocal = true;
					}


					// Build a nicer version for the log file
					StringBuilder sb = new StringBuilder();

					if (bLogToLocal)
					{
						sb.Append("\r\n\r\n[ ");
						sb.Append(CurTime.ToString("yyyy-MM-dd HH:mm:ss - "));
						sb.Append(szCaption);
						sb.Append(" ]");

						sb.Append(" - ");
						sb.Append(level.ToString());
						sb.Append("\r\n");
						sb.Append(szBodyTemp);
						WriteToLog(sb.ToString());
					}
				}

				// Forwarding depends only on the argument, not on the LogToNet property. Most
				// overloads pass false.
				if (bLogToNet)
				{
					StringBuilder sbIPC = new StringBuilder();

					// Message
					sbIPC.Length = 0;
					// The payload is newline-separated: the marker, the error number, the numeric
					// level, the caption, and then the body. The body has CRLF replaced by <br> so
					// it cannot add fields.
					sbIPC.Append("LOGTONET_JOB\n");
					sbIPC.Append(iErrorNumber);
					sbIPC.Append("\n");
					sbIPC.Append((int)level);
					sbIPC.Append("\n");
					sbIPC.Append(szCaption);
					sbIPC.Append("\n");
					string szBodyTemp = szBody.Replace("\r\n", "<br>");
					sbIPC.Append(szBodyTemp);

					// Truncation applies to the whole payload, so a long body is cut at 30000
					// characters overall, not 30000 for the body alone.
					if (sbIPC.Length > 30000)  // limit to 30k
					{
						sbIPC.Length = 30000;
					}

					string szReturn = "";
					IPCClientEndPoint objIPC = null;

					try
					{
						objIPC = new IPCClientEndPoint();
						string[] returnValues = null; 
						
						// The timeout is 10000 ms.
						returnValues = objIPC.IPCSend(IPCClientLib.IPCServiceReference.IPCMessageTypesIPCMessageType.MessageType_LogToNet, sbIPC.ToString(), this._ipcRequestTimeout);	

						if (returnValues != null)
						{	
							if (returnValues.Length > 0)
							{
								szReturn = returnValues[0];
								// The result of this call is discarded, so a reply that signals an
								// error does not change the outcome.
								DDSErrors.IsError(szReturn);
							}
						}
					}
					catch (Exception)
					{
						// Fail silently
						szReturn = DDSErrors.GetErrorString(DDSErrors.DDSERROR.INTERNAL_ERROR);
					}
					finally
					{
						if(objIPC!=null)
						{
							objIPC.Close();
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// A null szBody throws on Replace and ends up here, so nothing is logged for that
				// call.
				Console.WriteLine(e.Message);
			}
		}

		#endregion
	}
}

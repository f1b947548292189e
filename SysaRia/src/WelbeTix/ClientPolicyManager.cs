/*
 * Reads and edits a client backup policy held as an XML document, exposing its values both as
 * typed properties and as a property-grid bag of named entries. Load reads the file at
 * PolicyPathname into the base class's document, and PostLoadEvent runs afterwards. GetPropertyBag
 * copies values from x-prefixed XPath lookups under the policy root into m_PropertyTable.
 * CommitPropertyChanges writes changed entries back, either through the static m_Policy table for
 * simple values or by re-rendering child XML for folders, global filters and pre/post tasks. Save
 * then writes the document and clears the modified flag.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Text;
using System.Resources;
using System.Reflection;

namespace WelbeTix
{
	/// <summary>
	/// Policy root name "IxraNixClientPolicy" is passed to the base class and forms the first step
	/// of every XPath built here through m_szPolicyName.
	/// </summary>
	public class ClientPolicyManager : PolicyManager
	{
		/// <summary>
		/// Bare file name; PolicyPathname joins it to the Windows directory.
		/// </summary>
		public static readonly string _ClientPolicyFileName = "ObnoTraClientPolicyV4.xml";

		/// <summary>
		/// Namespace URI given to every element this class creates with m_doc.CreateNode.
		/// </summary>
		private const string PolicyNamespace = "http://www.ixranix.com/IxraNixClientPolicy";

		/// <summary>
		/// When false, GetPropertyBag marks both group name entries read-only. The one-argument
		/// constructor leaves it false.
		/// </summary>
		private bool m_bLocal;

		public ClientPolicyManager(bool bReadOnly)
			: base("IxraNixClientPolicy", bReadOnly) 
		{
			// Points the instance's property list at the static m_Policy array, so all instances
			// share one table of entries.
			m_Properties = m_Policy;
		}

		public ClientPolicyManager(bool bReadOnly, bool bLocal)
			: base("IxraNixClientPolicy", bReadOnly) 
		{
			m_Properties = m_Policy;

			m_bLocal = bLocal;
		}



		/// <summary>
		/// Value type used for the "Backup Interval" grid entry when it holds a single value read
		/// from the XML.
		/// </summary>
		private enum SchedulerPeriod
		{
			Daily, Weekdays, Weekly, None
		}

		/// <summary>
		/// Same choices plus Various, used for "Backup Interval" when the property table already
		/// reports a change for it.
		/// </summary>
		private enum SchedulerPeriod_MultiValue
		{
			Daily, Weekdays, Weekly, None, Various
		}

		/// <summary>
		/// No definitions are built here; the entry list comes from the static m_Policy array
		/// assigned in the constructors.
		/// </summary>
		protected override void CreatePolicyDef()
		{
		}

		/// <summary>
		/// Always reads from the fixed PolicyPathname location, never from a caller-chosen path.
		/// </summary>
		public void Load()
		{
			LoadFromFile(PolicyPathname);
		}

		/// <summary>
		/// The modified flag is cleared only after WriteToFile returns, so a write that throws
		/// leaves it set.
		/// </summary>
		public void Save()
		{
			WriteToFile( PolicyPathname );
			m_bModified = false;
		}

		/// <summary>
		/// Called only post-load, gives derived classes a chance to do additional processing
		/// </summary>
		protected override void PostLoadEvent()
		{
			// Add these to the table if they don't already exist
			XmlNode node = null;

			// Each of the five blocks looks up one child of the policy root. Only inside the catch
			// handler is a new element created in PolicyNamespace, given a default text and
			// appended to the root.
			try
			{
				node = SelectSingleNode("/x:" + m_szPolicyName + "/x:PrePostTasks");
			}
			catch ( Exception )		// we should never throw here
			{
				if ( node == null )
				{
					string xmlns = PolicyNamespace;

					// if it wasn't there, add it
					node = m_doc.CreateNode(XmlNodeType.Element, "PrePostTasks", xmlns);

					XmlNode xmlClientPolicy = SelectSingleNode("/x:" + m_szPolicyName);
					xmlClientPolicy.AppendChild(node);
				}
			}

			try
			{
				node = null;
				node = SelectSingleNode("/x:" + m_szPolicyName + "/x:Type");
			}
			catch ( Exception )		// we should never throw here
			{
				if ( node == null )
				{
					string xmlns = PolicyNamespace;

					node = m_doc.CreateNode(XmlNodeType.Element, "Type" , xmlns);
					// Default client type written into a newly created Type element.
					node.InnerText = "Workstation";

					XmlNode xmlClientPolicy = SelectSingleNode("/x:" + m_szPolicyName);
					xmlClientPolicy.AppendChild(node);
				}
			}

			try
			{
				node = null;
				node = SelectSingleNode("/x:" + m_szPolicyName + "/x:PromptBeforeBackup");
			}
			catch ( Exception )		// we should never throw here
			{
				if ( node == null )
				{
					string xmlns = PolicyNamespace;

					node = m_doc.CreateNode(XmlNodeType.Element, "PromptBeforeBackup" , xmlns);
					node.InnerText = "false";

					XmlNode xmlClientPolicy = SelectSingleNode("/x:" + m_szPolicyName);
					xmlClientPolicy.AppendChild(node);
				}
			}

			try
			{
				node = null;
				node = SelectSingleNode("/x:" + m_szPolicyName + "/x:AlertWhenScheduledBackupStarts");
			}
			catch
			{
				if ( node == null )
				{
					string xmlns = PolicyNamespace;

					node = m_doc.CreateNode(XmlNodeType.Element, "AlertWhenScheduledBackupStarts" , xmlns);
					node.InnerText = "false";

					XmlNode xmlClientPolicy = SelectSingleNode("/x:" + m_szPolicyName);
					xmlClientPolicy.AppendChild(node);
				}
			}

			try
			{
				node = null;
				node = SelectSingleNode("/x:" + m_szPolicyName + "/x:AlertWhenScheduledBackupCompletes");
			}
			catch
			{
				if ( node == null )
				{
					string xmlns = PolicyNamespace;

					node = m_doc.CreateNode(XmlNodeType.Element, "AlertWhenScheduledBackupCompletes" , xmlns);
					node.InnerText = "false";

					XmlNode xmlClientPolicy = SelectSingleNode("/x:" + m_szPolicyName);
					xmlClientPolicy.AppendChild(node);
				}
			}
		}

		/// <summary>
		/// Reads the "enabled" attribute of the Watches element. A missing element, a missing
		/// attribute or any exception all give true, and exceptions are written to the console
		/// rather than m_log.
		/// </summary>
		private bool IsBackupOptionEnabled()
		{
			try
			{
				XmlNode enabled = SelectSingleNode("/x:" + m_szPolicyName + "/x:Watches");
				if(enabled != null )
				{
					XmlAttribute attr = enabled.Attributes["enabled"];
					if(attr != null)
					{
						// Convert.ToBoolean accepts "true" or "false" in any case, so "False"
						// gives false. Any other text raises FormatException, which the first
						// catch turns into true.
						return Convert.ToBoolean(attr.InnerText);
					}
				}
			}
			catch(FormatException fe) { Console.WriteLine(fe.ToString()); return true; }
			catch(Exception ex) { Console.WriteLine(ex.ToString()); return true; }


			// if we get this far, we'll take the default value
			return true;
		}

		/// <summary>
		/// Returns the Type element's text, or an empty string when the element is missing or the
		/// lookup throws. Exceptions are logged through m_log.
		/// </summary>
		private string GetClientType()
		{
			try
			{
				XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:Type");
				if(node != null )
				{
					return node.InnerText;
				}
			}
			catch(FormatException fe) { m_log.LogException(fe ); return "";}
			catch(Exception ex) { m_log.LogException(ex); return "";}

			return "";
		}

		/// <summary>
		/// Reads and writes go straight to the XML each time; no value is cached.
		/// </summary>
		public bool BackupEnabled
		{
			get { return IsBackupOptionEnabled(); }
			set { SetBackupEnabled(value); }
		}

		public string ClientType
		{
			get {return GetClientType();}
			set {SetClientType(value);}
		}

		/// <summary>
		/// Writes the "enabled" attribute on Watches, creating it if absent. If Watches is missing
		/// nothing is written and SetModified is not called.
		/// </summary>
		private void SetBackupEnabled(bool bEnabled)
		{
			XmlNode watches = SelectSingleNode("/x:" + m_szPolicyName + "/x:Watches");

			if(watches != null )
			{
				XmlAttribute attr = watches.Attributes["enabled"];
				if(attr != null)
				{
					// Lower-cases the bool text, so true is stored as "true", the same form
					// IsBackupOptionEnabled and RenderWatchesXml use.
					attr.InnerText = bEnabled.ToString().ToLower();
				}
				else
				{
					XmlAttribute newattr = m_doc.CreateAttribute("enabled");
					newattr.InnerText = bEnabled.ToString().ToLower();
					watches.Attributes.Append(newattr);
				}
				SetModified();
			}
		}

		/// <summary>
		/// Updates the Type element's text, or creates a Type element in PolicyNamespace under the
		/// root if none exists. SetModified runs in both branches.
		/// </summary>
		private void SetClientType(string szType)
		{
			XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:Type");

			if(node != null )
			{
				node.InnerText = szType;
			}
			else
			{
				node = m_doc.CreateNode(XmlNodeType.Element, "Type" , PolicyNamespace);
				node.InnerText = szType;

				XmlNode xmlClientPolicy = SelectSingleNode("/x:" + m_szPolicyName);
				xmlClientPolicy.AppendChild(node);
			}
			SetModified();
		}

		public static string PolicyPathname
		{
			get
			{
				// Trim strips leading and trailing backslashes so that Path.Combine does not treat
				// the file name as rooted and drop windir. For example, C:\Windows gives
				// C:\Windows\ObnoTraClientPolicyV4.xml.
				return Path.Combine(Environment.GetEnvironmentVariable("windir"), _ClientPolicyFileName.Trim('\\'));
			}
		}

		/// <summary>
		/// The getter and setter both require a PrimaryServer element under the root, since the
		/// node is used without a null check.
		/// </summary>
		public string PrimaryServer
		{
			get
			{
				XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:PrimaryServer");
				return node.InnerText;
			}
			set
			{
				CheckReadWrite();

				XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:PrimaryServer");
				node.InnerText = value;
				SetModified();
			}
		}

		/// <summary>
		/// The stored text is parsed with Convert.ToInt32, so it must fit a 32-bit int even though
		/// the property is long. The setter writes the full long value as text.
		/// </summary>
		public long MaxBackupFileSize
		{
			get
			{
				XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxBackupFileSize");
				// For example, "250" returns 250; empty text or "abc" raises FormatException to
				// the caller.
				return Convert.ToInt32(node.InnerText);
			}
			set
			{
				CheckReadWrite();

				XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxBackupFileSize");
				node.InnerText = value.ToString();
				SetModified();
			}
		}

		public long MaxBackupFileSizeWAN
		{
			get
			{
				// Same pattern as MaxBackupFileSize, reading the MaxBackupFileSizeWAN element
				// instead.
				XmlNode node =  SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxBackupFileSizeWAN");
				return Convert.ToInt32(node.InnerText);
			}
			set
			{
				CheckReadWrite();

				XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxBackupFileSizeWAN");
				node.InnerText = value.ToString();
				SetModified();
			}
		}

		/// <summary>
		/// Builds one WatchedFolder per Folder element and fills the caller's list. With bEditMode
		/// true every entry with a path is returned; with false, entries nested under another
		/// watched path are dropped. Each WatchedFolder carries the bEditMode value in its
		/// EditMode.
		/// </summary>
		public void GetWatchedFolders(ArrayList alWatches, bool bEditMode)
		{
			ArrayList alWorkingWatches = new ArrayList();

			if (alWorkingWatches == null)
				alWorkingWatches = new ArrayList();
			else
				alWorkingWatches.Clear();

			XmlNodeList folderlist = SelectNodes("/x:" + m_szPolicyName + "/x:Watches/x:WatchedFolders/x:Folder");
			foreach (XmlNode watch in folderlist)
			{
				WatchedFolder wf = new WatchedFolder();
				wf.EditMode = bEditMode;
				XmlNode node = watch.SelectSingleNode("x:Path", m_nsmgr);
				// A folder whose Path is missing or empty is never added to the list. The rest of
				// its elements are still parsed into the discarded object.
				if (node != null && node.InnerText.Length != 0)
				{
					wf.Folder = node.InnerText;
					alWorkingWatches.Add(wf);
				}

				node = watch.SelectSingleNode("x:RTMonitoring", m_nsmgr);
				if (node != null)
				{
					// bool.Parse accepts "true" or "false" in any case. Other text throws
					// FormatException out of this method before alWatches is cleared.
					wf.RTMonitor = bool.Parse(node.InnerText);
				}

				node = watch.SelectSingleNode("x:IncludeSubFolders", m_nsmgr);
				if (node != null)
				{
					wf.IncludeSubFolders = bool.Parse(node.InnerText);
				}

				node = watch.SelectSingleNode("x:FileFilters", m_nsmgr);
				if (node != null)
				{
					XmlAttribute attr = node.Attributes["op"];
					if (attr != null)
					{
						// Only "Exclude", compared case-insensitively, gives Exclude. Any other op
						// value, including misspellings, gives Include, and a missing op attribute
						// leaves the WatchedFolder's own default.
						wf.FileFilterOp = (String.Compare(attr.InnerText, "Exclude", true ) == 0) ? WatchedFolder.FilterOp.Exclude : WatchedFolder.FilterOp.Include;
					}

					XmlNodeList fileFilterList = node.SelectNodes("x:FileFilter", m_nsmgr);
					foreach (XmlNode filefilter in fileFilterList)
					{
						// Reuses node for each filter's extension element. The FolderFilters
						// lookup that follows reassigns node from watch, so this reuse does not
						// leak into it.
						node = filefilter.SelectSingleNode("x:FileFilterExt", m_nsmgr);
						if (node != null && node.InnerText.Length != 0)
						{
							wf.AddFileFilter( node.InnerText );
						}
					}
				}

				node = watch.SelectSingleNode("x:FolderFilters", m_nsmgr);
				if (node != null)
				{
					XmlAttribute attr = node.Attributes["op"];
					if (attr != null)
					{
						wf.SubFolderFilterOp = (String.Compare(attr.InnerText, "Exclude", true ) == 0) ? WatchedFolder.FilterOp.Exclude : WatchedFolder.FilterOp.Include;
					}

					XmlNodeList subFolderFilterList = node.SelectNodes( "x:FolderFilter", m_nsmgr );
					foreach (XmlNode subFolderFilter in subFolderFilterList)
					{
						node = subFolderFilter.SelectSingleNode("x:FolderFilterPath", m_nsmgr);
						if (node != null && node.InnerText.Length != 0)
						{
							wf.AddSubFolderFilter( node.InnerText );
						}
					}
				}
			}

			// The caller's list is cleared only after every Folder has been parsed. A parse error
			// therefore leaves its previous contents in place.
			alWatches.Clear();

			// If we are requesting the folders and not the list of watches, then we need to filter the results to
			//  remove redundancies and return an arraylist of path strings
			if (!bEditMode)
			{
				// Compares each entry with every other entry, so n folders take n*(n-1)
				// comparisons. Kept entries are added in their original document order.
				foreach (WatchedFolder wf in alWorkingWatches)
				{
					bool bAddThis = true;

					string path = wf.Folder.ToLower();

					foreach (WatchedFolder comparison in alWorkingWatches)
					{
						if (!comparison.Equals(wf))
						{
							// This is a lowercase folder prefix test. For example, c:\data\docs is
							// dropped when c:\data is also watched. Only a path under that folder
							// counts; of entries with equal paths, the first one is kept.
							string cmp = comparison.Folder.ToLower();
							if (path == cmp ? alWorkingWatches.IndexOf(comparison) < alWorkingWatches.IndexOf(wf) : path.StartsWith(cmp.TrimEnd('\\') + "\\"))
							{
								bAddThis = false;
							}
						}
					}

					if (bAddThis)
					{
						alWatches.Add(wf);

					}
				}
			}
			else
			{
				// Edit mode keeps nested and duplicate paths, so the editor sees every Folder
				// element as stored.
				foreach (WatchedFolder wf in alWorkingWatches)
				{
					alWatches.Add(wf);
				}
			}
		}

		/// <summary>
		/// Fills al with the non-empty GlobalFileFilterExt texts and sets includeOp from the
		/// container's op attribute. A null al is replaced with a new list; an existing one is
		/// cleared first.
		/// </summary>
		public void GetGlobalFileFilters(ref ArrayList al, ref WatchedFolder.FilterOp includeOp)
		{
			// Exclude is the result when the GlobalFileFilters element or its op attribute is
			// missing.
			includeOp = WatchedFolder.FilterOp.Exclude;

			if (al == null)
				al = new ArrayList();
			else
				al.Clear();

			// With no GlobalFileFilters element, the method returns an empty list and Exclude.
			XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:Watches/x:GlobalFileFilters");
			if (node != null)
			{
				XmlAttribute attr = node.Attributes["op"];
				if (attr != null)
				{
					includeOp = (String.Compare(attr.InnerText, "Exclude", true ) == 0) ? WatchedFolder.FilterOp.Exclude : WatchedFolder.FilterOp.Include;
				}

				XmlNodeList globalFileFilterList = node.SelectNodes("x:GlobalFileFilter", m_nsmgr);
				foreach (XmlNode globalFileFilter in globalFileFilterList)
				{
					node = globalFileFilter.SelectSingleNode("x:GlobalFileFilterExt", m_nsmgr);
					if (node != null && node.InnerText.Length != 0)
					{
						al.Add(node.InnerText);
					}
				}
			}
		}


		/// <summary>
		/// Creates one ClientTask per PrePostTask element, in document order. Fields whose elements
		/// are missing or empty keep the ClientTask's own defaults.
		/// </summary>
		public void GetClientTasks( ref ArrayList al )
		{
			if (al == null)
				al = new ArrayList();
			else
				al.Clear();

			XmlNodeList taskList = SelectNodes("/x:" + m_szPolicyName + "/x:PrePostTasks/x:PrePostTask");
			foreach (XmlNode task in taskList)
			{
				ClientTask newtask = new ClientTask();

				XmlAttribute attr = task.Attributes["enabled"];
				if (attr != null)
				{
					// The enabled attribute is parsed with bool.Parse, so text other than true or
					// false in any case throws FormatException.
					newtask.m_bEnabled = bool.Parse(attr.InnerText);
				}

				XmlNode node = task.SelectSingleNode("x:Executable", m_nsmgr);
				if (node != null && node.InnerText.Length != 0)
				{
					newtask.m_szTarget = node.InnerText;
				}

				node = task.SelectSingleNode("x:Parameters", m_nsmgr);
				if (node != null && node.InnerText.Length != 0)
				{
					newtask.m_szParameters = node.InnerText;
				}

				node = task.SelectSingleNode("x:Stage", m_nsmgr);
				if (node != null && node.InnerText.Length != 0)
				{
					// Only "Start", in any case, maps to the Start stage. Every other non-empty
					// value means End.
					newtask.m_ClientTaskStage = (String.Compare(node.InnerText, "Start", true ) == 0) ? ClientTask.ClientTaskStage.Start : ClientTask.ClientTaskStage.End;
				}

				node = task.SelectSingleNode("x:Comment", m_nsmgr);
				if(node != null && node.InnerText.Length != 0 )
				{	
					newtask.m_szComment = node.InnerText;
				}

				// Every PrePostTask element yields a task, even one with no child elements.
				al.Add(newtask);
			}
		}

        /// <summary>
        /// Rebuilds m_PropertyTable's entry list and then fills each entry's value from the XML.
        /// Group names and backup servers are always shown; every other entry appears only when
        /// BackupEnabled is true.
        /// </summary>
        public override PropertyBag GetPropertyBag()
		{
			try
			{
				Assembly thisAssembly = this.GetType().Assembly;
				// Entry descriptions are looked up by key in the WelbeTix.Resource1 resources of
				// the executing assembly.
				ResourceManager resMan = new ResourceManager("WelbeTix.Resource1", Assembly.GetExecutingAssembly());
				XmlNode node = null;

				// The entry list is rebuilt from scratch on each call, but change flags are kept
				// until ResetChangeTracking at the end. This lets the HasPropChanged checks below
				// see flags from before this call.
				m_PropertyTable.ResetProperties();

				PropertySpec p = new PropertySpec("Group Name (LAN)", typeof(string), "Network & Server", resMan.GetString("Desc_IxraNix_Group_Name"), false);
				// Replaces the entry's attributes with ReadOnlyAttribute.Yes, which a property
				// grid honours as not editable.
				if ( m_bLocal == false ) p.Attributes = new Attribute[] { ReadOnlyAttribute.Yes};
				m_PropertyTable.Properties.Add( p );
  
				p = new PropertySpec("Group Name (WAN)", typeof(string), "Network & Server", resMan.GetString("Desc_IxraNix_Group_Name_WAN"), false);
				if ( m_bLocal == false ) p.Attributes = new Attribute[] { ReadOnlyAttribute.Yes};
				m_PropertyTable.Properties.Add( p );

				p = new PropertySpec("Backup Servers", typeof(string), "Network & Server", resMan.GetString("Desc_Backup_Servers"), false);
				m_PropertyTable.Properties.Add( p );

				// Reads the Watches enabled attribute through IsBackupOptionEnabled, so a missing
				// or unreadable attribute counts as enabled.
				if (BackupEnabled)
				{

					p = new PropertySpec("Scheduler Start Time", typeof(string), "Scheduler", resMan.GetString("Desc_Scheduler_Start_Time"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Scheduler Randomize Hours", "System.Int32", "Scheduler", resMan.GetString("Desc_Scheduler_Randomize_Hours"), false);
					m_PropertyTable.Properties.Add( p );

					// The entry's value type must match the value assigned further down. A changed
					// entry gets SchedulerPeriod_MultiValue and later Various; an unchanged entry
					// gets SchedulerPeriod and a parsed value.
					if ( m_PropertyTable.HasPropChanged("Backup Interval"))
					{
						p = new PropertySpec("Backup Interval", typeof(SchedulerPeriod_MultiValue), "Scheduler", resMan.GetString("Desc_Backup_Interval"), false);
					}
					else
					{
						p = new PropertySpec("Backup Interval", typeof(SchedulerPeriod), "Scheduler", resMan.GetString("Desc_Backup_Interval"), false);
					}
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Prompt Before Starting Backup", "System.Boolean", "Scheduler", resMan.GetString("Desc_Prompt_Before_Starting_Backup"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Disable All Real-time Monitoring", "System.Boolean", "Real-time Monitoring", resMan.GetString("Desc_Disable_All_Real-time_Monitoring"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("RT Wait Period (seconds)", "System.Int32", "Real-time Monitoring", resMan.GetString("Desc_RT_Wait_Period_(seconds)"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Backup Copied Files", "System.Boolean", "Real-time Monitoring", resMan.GetString("Desc_Backup_Copied_Files"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Slow Link Threshold (ms)", "System.Int32", "Network & Server",resMan.GetString("Desc_Slow_Link_Threshold_(ms)"), false);
					m_PropertyTable.Properties.Add( p );

                    p = new PropertySpec("Internet Link Threshold (ms)", "System.Int32", "Network & Server", resMan.GetString("Desc_Internet_Link_Threshold_(ms)"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Limit On-Demand Backup File Size", "System.Boolean", "On-Demand Backup", resMan.GetString("Desc_Limit_On-Demand_Backup_File_Size"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Maximum File Size to Backup (MB)", "System.Int32", "General",resMan.GetString("Desc_Maximum_File_Size_to_Backup_(MB)"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Maximum File Size to Backup over the Internet (MB)", "System.Int32", "General", resMan.GetString("Desc_Maximum_File_Size_to_Backup_over_the_Internet_(MB)"), 1);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Alert When Scheduled Backup Starts", "System.Boolean", "Notifications", resMan.GetString("Desc_Alert_When_Scheduled_Backup_Starts"), false);
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Alert When Scheduled Backup Completes", "System.Boolean", "Notifications", resMan.GetString("Desc_Alert_When_Scheduled_Backup_Completes"), false);
					m_PropertyTable.Properties.Add( p );

					WatchFolderArrayList al = new WatchFolderArrayList();
					al.m_bReadOnly = false;
					// Loaded in edit mode so the editor works on every stored folder. The same
					// list object becomes the "Folders" value unless that entry is flagged as
					// changed.
					GetWatchedFolders(al, true);
					p = new PropertySpec("Folders", typeof(string), "General", resMan.GetString("Desc_Folders"), al, typeof( WelbeTix.ClientWatchEdit), typeof(string));
					m_PropertyTable.Properties.Add( p );

					ArrayList afilters = new ArrayList();
					WatchedFolder.FilterOp includeOp = WatchedFolder.FilterOp.Exclude;
					GetGlobalFileFilters(ref afilters, ref includeOp);
					GlobalFileFilters gf = new GlobalFileFilters();
					gf.m_bReadOnly = false;
					gf.SetGlobalFileFilters(afilters, includeOp);
					p = new PropertySpec("Global File Filters", typeof(string), "General", resMan.GetString("Desc_Global_File_Filters"), gf, typeof(WelbeTix.ClientGFFEdit), typeof(string));
					m_PropertyTable.Properties.Add( p );

					p = new PropertySpec("Enable 'Send To...' on Client", "System.Boolean", "On-Demand Backup", resMan.GetString("Desc_Enabled_Send_To_On_Client"), false);
					m_PropertyTable.Properties.Add( p );


					ArrayList arrClienTasks = new ArrayList();
					GetClientTasks(ref arrClienTasks);
					ClientTasks ctasks = new ClientTasks();
					ctasks.m_bReadOnly = false;
					ctasks.SetClientTasks( arrClienTasks );
					p = new PropertySpec("Pre & Post Scheduler Tasks", typeof(string), "Scheduler", resMan.GetString("Desc_Pre_Post_Scheduler_Tasks"), ctasks, typeof(WelbeTix.ClientTasksEdit), typeof(string));
					m_PropertyTable.Properties.Add( p );

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:SchedulerStartTime");
					// Flagged entries receive a placeholder value: an empty string for simple
					// entries, Various for the interval, or an empty collection with m_bVarious
					// set. Unflagged entries receive the stored XML value.
					if ( m_PropertyTable.HasPropChanged( "Scheduler Start Time" ) )
					{
						m_PropertyTable["Scheduler Start Time"] = "";
					}
					else
					{
						m_PropertyTable["Scheduler Start Time"] = node.InnerText; 
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:SchedulerRandomizeHours");
					if ( m_PropertyTable.HasPropChanged( "Scheduler Randomize Hours" ) )
					{
						m_PropertyTable["Scheduler Randomize Hours"] = "";
					}
					else
					{
						// For example, text "5" becomes 5. Non-numeric text or a missing element
						// throws, and the outer catch logs it and returns the table filled only
						// this far.
						m_PropertyTable["Scheduler Randomize Hours"] = Convert.ToInt32(node.InnerText); 
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:SchedulerInterval");
					if ( m_PropertyTable.HasPropChanged( "Backup Interval" ) )
					{
						m_PropertyTable["Backup Interval"] = SchedulerPeriod_MultiValue.Various; 
					}
					else if (String.Compare(node.InnerText, "Daily", true ) == 0)
					{
						m_PropertyTable["Backup Interval"] = SchedulerPeriod.Daily;
					}
					else if (String.Compare(node.InnerText, "Weekdays", true ) == 0)
					{
						m_PropertyTable["Backup Interval"] = SchedulerPeriod.Weekdays;
					}
					else if (String.Compare(node.InnerText, "None", true ) == 0)
					{
						m_PropertyTable["Backup Interval"] = SchedulerPeriod.None;
					}
					else
					{
						// Any text other than Daily, Weekdays or None, including "Weekly" or an
						// unknown value such as "Monthly", becomes Weekly.
						m_PropertyTable["Backup Interval"] = SchedulerPeriod.Weekly;
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:PromptBeforeBackup");
					if ( m_PropertyTable.HasPropChanged( "Prompt Before Starting Backup" ) )
					{
						m_PropertyTable["Prompt Before Starting Backup"] = "";
					}
					else
					{
						m_PropertyTable["Prompt Before Starting Backup"] = Convert.ToBoolean(node.InnerText); 
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:Watches/x:DisableRTMonitoring");
					if ( m_PropertyTable.HasPropChanged( "Disable All Real-time Monitoring" ) )
					{
						m_PropertyTable["Disable All Real-time Monitoring"] = "";
					}
					else
					{
						m_PropertyTable["Disable All Real-time Monitoring"] = Convert.ToBoolean(node.InnerText); 
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:RTWaitPeriod");
					if ( m_PropertyTable.HasPropChanged( "RT Wait Period (seconds)" ) )
					{
						m_PropertyTable["RT Wait Period (seconds)"] = "";
					}
					else
					{
						m_PropertyTable["RT Wait Period (seconds)"] = Convert.ToInt32(node.InnerText); 
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:BackupCopiedFiles");
					if ( m_PropertyTable.HasPropChanged( "Backup Copied Files" ) )
					{
						m_PropertyTable["Backup Copied Files"] = "";
					}
					else
					{
						m_PropertyTable["Backup Copied Files"] = Convert.ToBoolean(node.InnerText); 
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:SlowLinkThreshold");
					if ( m_PropertyTable.HasPropChanged( "Slow Link Threshold (ms)" ) )
					{
						m_PropertyTable["Slow Link Threshold (ms)"] = "";
					}
					else
					{
						m_PropertyTable["Slow Link Threshold (ms)"] = Convert.ToInt32(node.InnerText); 
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:OnDemandSizeLimit");
					if ( m_PropertyTable.HasPropChanged( "Limit On-Demand Backup File Size" ) )
					{
						m_PropertyTable["Limit On-Demand Backup File Size"] = "";
					}
					else
					{
						m_PropertyTable["Limit On-Demand Backup File Size"] = Convert.ToBoolean(node.InnerText); 
					}

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxBackupFileSize");
					if ( m_PropertyTable.HasPropChanged( "Maximum File Size to Backup (MB)" ) )
					{
						m_PropertyTable["Maximum File Size to Backup (MB)"] = "";
					}
					else
					{
						m_PropertyTable["Maximum File Size to Backup (MB)"] = Convert.ToInt32(node.InnerText); 
					}

					// Unlike the entries above, this lookup has its own catch. A missing element
					// or bad number falls back to the string "5" instead of ending the whole fill.
					try
					{
						node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxBackupFileSizeWAN");
						if ( m_PropertyTable.HasPropChanged( "Maximum File Size to Backup over the Internet (MB)" ) )
						{
							m_PropertyTable["Maximum File Size to Backup over the Internet (MB)"] = "";
						}
						else
						{
							m_PropertyTable["Maximum File Size to Backup over the Internet (MB)"] = Convert.ToInt32(node.InnerText); 
						}
					}
					catch(Exception)
					{
						m_PropertyTable["Maximum File Size to Backup over the Internet (MB)"] = "5";
					}

					try
					{
						node = SelectSingleNode("/x:" + m_szPolicyName + "/x:WANLinkThreshold");
						if ( m_PropertyTable.HasPropChanged( "Internet Link Threshold (ms)" ) )
						{
							m_PropertyTable["Internet Link Threshold (ms)"] = "";
						}
						else
						{
							m_PropertyTable["Internet Link Threshold (ms)"] = Convert.ToInt32(node.InnerText); 
						}
					}
					catch(Exception)
					{
						m_PropertyTable["Internet Link Threshold (ms)"] = "5";
					}

					try
					{
						node = SelectSingleNode("/x:" + m_szPolicyName + "/x:AlertWhenScheduledBackupStarts");
						if ( m_PropertyTable.HasPropChanged( "Alert When Scheduled Backup Starts" ) )
						{
							m_PropertyTable["Alert When Scheduled Backup Starts"] = "";
						}
						else
						{
							m_PropertyTable["Alert When Scheduled Backup Starts"] = Convert.ToBoolean(node.InnerText); 
						}
					}
					catch(Exception)
					{
						// The fallback is the string "false", not a bool, so the entry's value
						// type differs from the unflagged branch.
						m_PropertyTable["Alert When Scheduled Backup Starts"] = "false";
					}

					try
					{
						node = SelectSingleNode("/x:" + m_szPolicyName + "/x:AlertWhenScheduledBackupCompletes");
						if ( m_PropertyTable.HasPropChanged( "Alert When Scheduled Backup Completes" ) )
						{
							m_PropertyTable["Alert When Scheduled Backup Completes"] = "";
						}
						else
						{
							m_PropertyTable["Alert When Scheduled Backup Completes"] = Convert.ToBoolean(node.InnerText); 
						}
					}
					catch(Exception)
					{
						m_PropertyTable["Alert When Scheduled Backup Completes"] = "false";
					}

					// A fresh collection with m_bVarious set replaces the loaded list, so the
					// loaded folders are not shown for a flagged entry.
					if ( m_PropertyTable.HasPropChanged( "Folders" ) )
					{
						WatchFolderArrayList arr = new WatchFolderArrayList();
						arr.m_bVarious = true;
						m_PropertyTable["Folders"] = arr; 
					}
					else
					{
						m_PropertyTable["Folders"] = al; 
					}

					if ( m_PropertyTable.HasPropChanged( "Global File Filters" ) )
					{
						GlobalFileFilters arr = new GlobalFileFilters();
						arr.m_bVarious = true;
						m_PropertyTable["Global File Filters"] = arr; 
					}
					else
					{
						m_PropertyTable["Global File Filters"] = gf; 
					}					

					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:SendToEnabled");
					if ( m_PropertyTable.HasPropChanged( "Enable 'Send To...' on Client" ) )
					{
						m_PropertyTable["Enable 'Send To...' on Client"] = "";
					}
					else
					{
						m_PropertyTable["Enable 'Send To...' on Client"] = Convert.ToBoolean(node.InnerText); 
					}

					if ( m_PropertyTable.HasPropChanged( "Pre & Post Scheduler Tasks" ) )
					{
						ClientTasks arr = new ClientTasks();
						arr.m_bVarious = true;
						m_PropertyTable["Pre & Post Scheduler Tasks"] = arr;
					}
					else
					{
						m_PropertyTable["Pre & Post Scheduler Tasks"] = ctasks; 
					}
				}

				// These three entries are filled whether or not backup is enabled, matching the
				// entries always added at the top.
				node = SelectSingleNode("/x:" + m_szPolicyName + "/x:PrimaryServer");
				if ( m_PropertyTable.HasPropChanged( "Backup Servers" ) )
				{
					m_PropertyTable["Backup Servers"] = "";
				}
				else
				{
					m_PropertyTable["Backup Servers"] = node.InnerText; 
				}

				node = SelectSingleNode("/x:" + m_szPolicyName + "/x:LBNetworkNameLAN");
				if ( m_PropertyTable.HasPropChanged( "Group Name (LAN)" ) )
				{
					m_PropertyTable["Group Name (LAN)"] = "";
				}
				else
				{
					m_PropertyTable["Group Name (LAN)"] = node.InnerText; 
				}

				node = SelectSingleNode("/x:" + m_szPolicyName + "/x:LBNetworkNameWAN");
				if ( m_PropertyTable.HasPropChanged( "Group Name (WAN)" ) )
				{
					m_PropertyTable["Group Name (WAN)"] = "";
				}
				else
				{
					m_PropertyTable["Group Name (WAN)"] = node.InnerText; 
				}

				// Clears the change flags once all values are filled, both here and in the catch
				// path, so the next call starts with none set.
				m_PropertyTable.ResetChangeTracking();

			}
			catch ( Exception e )
			{
				// The exception is logged and not rethrown. The caller still receives the table,
				// with whatever entries were filled before the failure.
				m_log.LogException( e );
				m_PropertyTable.ResetChangeTracking();
			}

			return m_PropertyTable;
		}

        /// <summary>
        /// Writes back every flagged entry and returns the Modified flag. Simple entries go through
        /// validation and SetStringValue at their XPath; the three collection entries are
        /// re-rendered as child XML.
        /// </summary>
        public override bool CommitPropertyChanges()
		{
			// Do a property by property analysis
			for (int index = 0;index!=m_Properties.Length ;index++) 
			{
				// The three collection entries are excluded here because their values are
				// collection objects, not strings; they are handled after the loop.
				if (m_Properties[index].Key != "Folders" && m_Properties[index].Key != "Global File Filters" && m_Properties[index].Key != "Pre & Post Scheduler Tasks" && m_PropertyTable.HasPropChanged(m_Properties[index].Key))
				{
					// backup interval is a spcial case because it can come back as various
					if (m_Properties[index].Key == "Backup Interval" && m_PropertyTable[m_Properties[index].Key].ToString() == "Various")
					{
						// A Various interval means no single value to store. The flag is cleared
						// and the XML left as it was.
						m_PropertyTable.SetPropChanged("Backup Interval", false);
					}
					else
					{
						// throws client exceptions
						string szValidValue = CheckValidPropertyAndValue( m_Properties[index].Key, m_PropertyTable[m_Properties[index].Key].ToString() );
						// CheckValidPropertyAndValue runs before anything is written, so a value
						// it rejects with an exception leaves that entry's XML unchanged. Entries
						// earlier in the loop may already have been written.
						SetStringValue( m_Properties[index].XPath, szValidValue );
						SetModified();
					}
				}
			}

			if (m_PropertyTable.HasPropChanged( "Folders" ))
			{
				XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:Watches/x:WatchedFolders");
				if ( node == null )
				{
					// A policy without a WatchedFolders element cannot receive folder changes, so
					// the commit stops with FormatException.
					throw new FormatException("Bad policy.");
				}
				// Replaces all existing Folder children with the rendered list, so folders removed
				// in the editor disappear from the XML.
				node.InnerXml = RenderWatchesXml((ArrayList) m_PropertyTable["Folders"]);
				SetModified();
			}
			if (m_PropertyTable.HasPropChanged( "Global File Filters" ))
			{
				XmlNode node = SelectSingleNode("/x:" + m_szPolicyName + "/x:Watches/x:GlobalFileFilters");
				if ( node == null )
				{
					throw new FormatException("Bad policy.");
				}
				// The collection object is cast to GlobalFileFilters, which holds because
				// GetPropertyBag stores that type under this key.
				RenderGlobalFileFiltersXml((GlobalFileFilters)(m_PropertyTable["Global File Filters"]), node);
				SetModified();
			}

			// if prepost properties have been changed
			if (m_PropertyTable.HasPropChanged( "Pre & Post Scheduler Tasks" ))
			{
				XmlNode node = null;
				try
				{
					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:PrePostTasks");
				}
				catch ( Exception )		// we should never throw here
				{
					if ( node == null )
					{
						string xmlns = PolicyNamespace;

						// if it wasn't there, add it
						node = m_doc.CreateNode(XmlNodeType.Element, "PrePostTasks", xmlns);

						XmlNode xmlClientPolicy = SelectSingleNode("/x:" + m_szPolicyName);
						xmlClientPolicy.AppendChild(node);
					}
				}

				// Rendering happens only when a PrePostTasks node was found or created.
				if (node != null)
				{
					RenderPrePostTasksXml((ClientTasks)(m_PropertyTable["Pre & Post Scheduler Tasks"]), node);
					SetModified();
				}
			}
			// Returns the base Modified flag, which may already have been true before this call.
			return Modified;
		}

		/// <summary>
		/// Validates and writes one flagged entry to the XPath of the first m_Properties entry
		/// whose key equals propDesc. Nothing is written if no key matches or the entry is not
		/// flagged.
		/// </summary>
		private void CommitOptionalSimpleProperty( string propDesc, string propTag )
		{
			// Add the entry if necessary
			if ( m_PropertyTable.HasPropChanged( propDesc ) )
			{
				XmlNode node = null;
				try
				{
					node = SelectSingleNode("/x:" + m_szPolicyName + "/x:" + propTag);
				}
				catch ( Exception e )		// we should never throw here
				{
					m_log.LogException(e);
					if ( node == null )
					{
						string xmlns = PolicyNamespace;

						// if it wasn't there, add it
						node = m_doc.CreateNode(XmlNodeType.Element, propTag, xmlns);

						XmlNode xmlClientPolicy = SelectSingleNode("/x:" + m_szPolicyName);
						xmlClientPolicy.AppendChild(node);

						// build up a string of the property
						StringBuilder sb = new StringBuilder();
						StringWriter writer1 = new StringWriter(sb);
						XmlTextWriter xtw = new XmlTextWriter(writer1);
						xtw.WriteStartElement(propTag);
						xtw.WriteString(m_PropertyTable[propDesc].ToString());
						xtw.WriteEndElement();
						xtw.Close();
						writer1.Close();
						node.InnerXml = sb.ToString();
					}
				}

				// throws client exceptions
				string szValidValue = CheckValidPropertyAndValue(propDesc, m_PropertyTable[propDesc].ToString());
				// Linear search over the shared property table, stopping at the first matching
				// key.
				for (int index = 0; index != m_Properties.Length; index++)
				{
					if (m_Properties[index].Key == propDesc)
					{
						SetStringValue(m_Properties[index].XPath, szValidValue);
						SetModified();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Serialises the folder list into Folder elements with the child names and forms
		/// GetWatchedFolders reads, so a render followed by a read gives back the same folders.
		/// </summary>
		private string RenderWatchesXml(ArrayList ar)
		{
			StringBuilder sb = new StringBuilder();
			StringWriter writer = new StringWriter(sb);
			XmlTextWriter xtw = new XmlTextWriter(writer);

			foreach (WatchedFolder wf in ar)
			{
				xtw.WriteStartElement("Folder");
				xtw.WriteStartElement("Path"); xtw.WriteString( wf.Folder ); xtw.WriteEndElement();

				// Booleans are lower-cased, giving "true" or "false", which bool.Parse in
				// GetWatchedFolders accepts.
				xtw.WriteStartElement("RTMonitoring"); xtw.WriteString( wf.RTMonitor.ToString().ToLower() ); xtw.WriteEndElement();
				xtw.WriteStartElement("IncludeSubFolders"); xtw.WriteString( wf.IncludeSubFolders.ToString().ToLower() ); xtw.WriteEndElement();

				// FileFilters
				xtw.WriteStartElement("FileFilters"); xtw.WriteStartAttribute("op",""); xtw.WriteString( (wf.FileFilterOp == WatchedFolder.FilterOp.Exclude) ? "Exclude" : "Include" ); xtw.WriteEndAttribute();
				{
					// Each file filter becomes a FileFilter element wrapping one FileFilterExt,
					// mirroring the nesting GetWatchedFolders walks.
					ArrayList files = wf.GetFileFilters();
					foreach (string file in files)
					{
						xtw.WriteStartElement("FileFilter");
						xtw.WriteStartElement("FileFilterExt"); xtw.WriteString( file ); xtw.WriteEndElement();
						xtw.WriteEndElement();
					}
					// Closes FileFilters. The next two closes end FolderFilters and then Folder,
					// so the braces do not reflect element nesting.
					xtw.WriteEndElement();

					xtw.WriteStartElement("FolderFilters"); xtw.WriteStartAttribute("op",""); xtw.WriteString( (wf.SubFolderFilterOp == WatchedFolder.FilterOp.Exclude) ? "Exclude" : "Include" ); xtw.WriteEndAttribute();
					files = wf.GetSubFolderFilters();
					foreach (string file in files)
					{
						xtw.WriteStartElement("FolderFilter");
						xtw.WriteStartElement("FolderFilterPath"); xtw.WriteString( file ); xtw.WriteEndElement();
						xtw.WriteEndElement();
					}
					xtw.WriteEndElement();
					xtw.WriteEndElement();
				}
			}

			xtw.Close();
			writer.Close();

			return sb.ToString();
		}

		/// <summary>
		/// Updates the op attribute on the existing GlobalFileFilters node and replaces its
		/// children with one GlobalFileFilter element per extension.
		/// </summary>
		private void RenderGlobalFileFiltersXml(GlobalFileFilters gf, XmlNode node)
		{
			StringBuilder sb = new StringBuilder();
			StringWriter writer = new StringWriter(sb);
			XmlTextWriter xtw = new XmlTextWriter(writer);

			ArrayList files;
			WatchedFolder.FilterOp includeOp;
			gf.GetGlobalFileFilters( out files, out includeOp );
			// The op attribute is only updated when it already exists. A node without one keeps no
			// op, which GetGlobalFileFilters reads as Exclude.
			XmlNode attr = node.Attributes.GetNamedItem( "op", "" );
			if (attr != null)
			{
				attr.InnerText = (includeOp == WatchedFolder.FilterOp.Exclude) ? "Exclude" : "Include";
			}

			foreach (string file in files)
			{
				xtw.WriteStartElement("GlobalFileFilter");
				xtw.WriteStartElement("GlobalFileFilterExt"); xtw.WriteString( file ); xtw.WriteEndElement();
				xtw.WriteEndElement();
			}

			xtw.Close();
			writer.Close();

			// Assigning InnerXml replaces the node's existing children, so the new list fully
			// replaces the old one.
			node.InnerXml = sb.ToString();
		}

		/// <summary>
		/// Serialises the tasks as PrePostTask elements in the shape GetClientTasks reads and
		/// replaces the node's children with them.
		/// </summary>
		private void RenderPrePostTasksXml( ClientTasks cts, XmlNode node )
		{
			StringBuilder sb = new StringBuilder();
			StringWriter writer = new StringWriter(sb);
			XmlTextWriter xtw = new XmlTextWriter(writer);

			ArrayList tasks;
			cts.GetClientTasks( out tasks );
			foreach (ClientTask ct in tasks) 
			{
				xtw.WriteStartElement("PrePostTask");
				// Writes "true" or "false" for the enabled attribute, which bool.Parse in
				// GetClientTasks reads back.
				xtw.WriteStartAttribute("enabled",""); xtw.WriteString( ct.m_bEnabled ? "true" : "false" ); xtw.WriteEndAttribute(); 
				xtw.WriteStartElement("Executable"); xtw.WriteString( ct.m_szTarget ); xtw.WriteEndElement();
				xtw.WriteStartElement("Parameters"); xtw.WriteString( ct.m_szParameters ); xtw.WriteEndElement();
				// The enum name is written. GetClientTasks maps "Start" back to Start and anything
				// else to End.
				xtw.WriteStartElement("Stage"); xtw.WriteString( ct.m_ClientTaskStage.ToString() ); xtw.WriteEndElement();
				xtw.WriteStartElement("Comment"); xtw.WriteString( ct.m_szComment ); xtw.WriteEndElement();
				xtw.WriteEndElement();
			}

			xtw.Close();
			writer.Close();

			string s = sb.ToString();

			node.InnerXml = s;
		}

		/// <summary>
		/// Shared table of simple policy entries used through m_Properties in
		/// CommitPropertyChanges. The second string of each entry is the key used in
		/// m_PropertyTable; the first matches the element name or path under the policy root that
		/// GetPropertyBag reads. "Client Type" has no entry in the property bag, so only the
		/// ClientType property reaches it.
		/// </summary>
		private static Policy[]	m_Policy = new Policy[]
		{
			new PolicyNumber("MaxBackupFileSize", "Maximum File Size to Backup (MB)", 0), 
			new PolicyNumber("MaxBackupFileSizeWAN", "Maximum File Size to Backup over the Internet (MB)", 5), 
			new PolicyBool("OnDemandSizeLimit", "Limit On-Demand Backup File Size", false), 
			new PolicyRange("RTWaitPeriod", "RT Wait Period (seconds)", 5, 300, 10),
			new PolicyString("PrimaryServer", "Backup Servers", ""),  
			new PolicyBool("Watches/DisableRTMonitoring", "Disable All Real-time Monitoring", false), 
			new PolicyString("Watches/WatchedFolders", "Folders", ""),
			new PolicyString("Watches/GlobalFileFilters", "Global File Filters", ""),
			new PolicyBool("BackupCopiedFiles", "Backup Copied Files", true), 
			new PolicyTime("SchedulerStartTime", "Scheduler Start Time", "09:00"),
			new PolicyChoice("SchedulerInterval", "Backup Interval", "Daily\nWeekdays\nWeekly\nNone\nVarious", "Weekdays"),
			new PolicyRange("SchedulerRandomizeHours", "Scheduler Randomize Hours", 0, 12, 5),
			new PolicyRange("SlowLinkThreshold", "Slow Link Threshold (ms)", 5, 1000, 70),
			new PolicyRange("WANLinkThreshold", "Internet Link Threshold (ms)", 1, 1000, 5),
			new PolicyBool("SendToEnabled", "Enable 'Send To...' on Client", true),
			new PolicyString("LBNetworkNameLAN", "Group Name (LAN)", ""),  
			new PolicyString("LBNetworkNameWAN", "Group Name (WAN)", ""),  
			new PolicyString("PrePostTasks", "Pre & Post Scheduler Tasks", ""),  
			new PolicyString("Type", "Client Type", ""), 
			new PolicyBool("PromptBeforeBackup", "Prompt Before Starting Backup", false), 
			new PolicyBool("AlertWhenScheduledBackupStarts", "Alert When Scheduled Backup Starts", false),
			new PolicyBool("AlertWhenScheduledBackupCompletes", "Alert When Scheduled Backup Completes", false)
		};

	} // End of ClientPolicyManager
} // End of WelbeTix

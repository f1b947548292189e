/*
 * Reads and edits a client backup policy kept as an XML document in a file under the Windows
 * directory. Both constructors hand the static policy table to the base class; Load and Save move
 * the document to and from the file named by PolicyPathname, and PostLoadEvent adds elements that
 * older files lack. GetPropertyBag flattens the document into a property table for a property
 * grid, reading watched folders, global filters and pre/post tasks through the Get helpers.
 * CommitPropertyChanges writes changed entries back into the document, rendering the three
 * list-valued properties as XML through the Render helpers. A document must be loaded before any
 * getter runs, and Save must follow a commit for the changes to reach the file.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Reflection;
using System.Resources;

using DDSErrorLib;

namespace WelbeTix
{
	public class ClientPolicyManager : PolicyManager
	{
		/// <summary>
		/// PolicyPathname joins this name onto the windir directory after trimming any leading or
		/// trailing backslash from it.
		/// </summary>
		public static readonly string _ClientPolicyFileName = "ObnoTraClientPolicyV4.xml";

		/// <summary>
		/// Each entry pairs an element path under the policy root, where a slash as in
		/// Watches/WatchedFolders reaches a nested element, with a grid name and a default. The
		/// second string is the name CommitPropertyChanges compares with Key, so names such as
		/// Folders and Backup Interval must match the names GetPropertyBag adds.
		/// </summary>
		private static Policy[] m_Policy = {
											   new PolicyNumber("MaxBackupFileSize", "Maximum File Size to Backup (MB)", 0),
											   new PolicyNumber("MaxBackupFileSizeWAN", "Maximum File Size to Backup over the Internet (MB)", 5),                       
											   new PolicyBool("OnDemandSizeLimit", "Limit On-Demand Backup File Size", false), 
											   new PolicyRange("RTWaitPeriod", "RT Wait Period (seconds)", 5, 300, 10), 
											   new PolicyString("PrimaryServer", "Backup Servers", ""), 
											   new PolicyBool("Watches/DisableRTMonitoring", "Disable All Real-time Monitoring", false),
											   new PolicyString("Watches/WatchedFolders",  "Folders", ""), 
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
											   new PolicyBool("PromptBeforeBackup", "Prompt Before Starting Backup", false)
										   };
		/// <summary>
		/// Used as the Backup Interval type when the table does not report that property as
		/// changed; the _MultiValue form adds Various, which GetPropertyBag shows when it does.
		/// </summary>
		private enum SchedulerPeriod {Daily, Weekdays, Weekly, None};
		private enum SchedulerPeriod_MultiValue {Daily, Weekdays, Weekly, None, Various};

		/// <summary>
		/// When false, GetPropertyBag marks both group-name properties read-only in the grid. Only
		/// the two-argument constructor sets it.
		/// </summary>
		private bool m_bLocal = false;

		/// <summary>
		/// Since we don't exist at Group Policy level, you must specify whether or not
		/// you want to alter machine policy directly, or edit locally
		/// </summary>
		/// <param name="bReadOnly"></param>
		public ClientPolicyManager(bool bReadOnly) : base("LANBakClientPolicy", bReadOnly)
		{
			// The base class's static m_Properties is overwritten with this class's static table,
			// so every instance works from the same array.
			PolicyManager.m_Properties = m_Policy;
		}
		public ClientPolicyManager(bool bReadOnly, bool bLocal) : base("LANBakClientPolicy", bReadOnly)
		{
			PolicyManager.m_Properties = m_Policy;
			m_bLocal = bLocal;
		}

		/// <summary>
		/// Left empty because the property definitions come from m_Policy, installed by the
		/// constructors.
		/// </summary>
		protected override void CreatePolicyDef()
		{
			
		}

		public void Load()
		{
			// Always reads the fixed file under the Windows directory; there is no per-user or
			// alternate path.
			LoadFromFile(PolicyPathname);
		}

		public void Save()
		{
			WriteToFile(PolicyPathname);
			// Cleared only after WriteToFile returns, so an exception while writing leaves the
			// flag as it was.
			m_bModified = false;
		}

		/// <summary>
		/// PostLoadEvent is overridden to fix up older policy files.
		/// </summary>
		protected override void PostLoadEvent()
		{
			// Three elements are checked in turn: PrePostTasks, Type and PromptBeforeBackup. In
			// each block the element is created, given its default text where it has one, and
			// appended under the policy root inside the catch of its lookup.
			XmlNode 	ptNode		= null;

			try 
			{
				ptNode = SelectSingleNode("/x:" + m_szPolicyName + "/x:PrePostTasks");

			} 
			catch (Exception)
			{
                if(ptNode == null)
				{
					m_nsmgr.NameTable.Get("x");
					ptNode = m_doc.CreateNode(XmlNodeType.Element, "PrePostTasks", "http://www.lanbak.com/LANBakClientPolicy");

					XmlNode	parent	=	SelectSingleNode("/x:" + m_szPolicyName);

					parent.AppendChild(ptNode);
				}


			}

			try
			{
				// Reset before the lookup so the null test in the catch reflects this element, not
				// the PrePostTasks node found above.
				ptNode	= null;

				ptNode	= SelectSingleNode("/x:" + m_szPolicyName + "/x:Type");

            } 
			catch (Exception)
			{
                if(ptNode == null)
				{
					m_nsmgr.NameTable.Get("x");
					ptNode	= m_doc.CreateNode(XmlNodeType.Element, "Type", "http://www.lanbak.com/LANBakClientPolicy");

					//	Version 1.9 policy: add 'Type' element, set to Workstation
					ptNode.InnerText		= "Workstation";

					XmlNode	parent	=	SelectSingleNode("/x:" + m_szPolicyName);

					parent.AppendChild(ptNode);
				}


			}

			try
			{
				// Reset again for the same reason, so a found Type node cannot hide a failed
				// PromptBeforeBackup lookup.
				ptNode	= null;

				ptNode	= SelectSingleNode("/x:" + m_szPolicyName + "/x:PromptBeforeBackup");

			} 
			catch (Exception)
			{
                if(ptNode == null)
				{
					m_nsmgr.NameTable.Get("x");
					ptNode	= m_doc.CreateNode(XmlNodeType.Element, "PromptBeforeBackup", "http://www.lanbak.com/LANBakClientPolicy");

					//	Version 3.9 policy: add 'PromptBeforeBackup' element, set to false
					ptNode.InnerText		= "false";

					XmlNode	parent	=	SelectSingleNode("/x:" + m_szPolicyName);

					parent.AppendChild(ptNode);
				}
			}
		}

		/// <summary>
		/// Returns the backup enabled status of the policy
		/// </summary>
		/// <returns>Backup enabled status</returns>
		private bool IsBackupOptionEnabled()
		{
			// A missing Watches element, a missing enabled attribute, or any exception, including
			// text Convert.ToBoolean rejects such as "yes", all yield true, so backup counts as
			// enabled unless the attribute reads false.
			try
			{
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:Watches");
				if(node!=null)
				{
					XmlAttribute attr = node.Attributes["enabled"];
					if(attr!=null)
						return Convert.ToBoolean(attr.InnerText);
				}
			}
			catch(FormatException fe)
			{
				Console.WriteLine(fe.ToString());
				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine(e.ToString());
				return true;
			}
			return true;
		}

		/// <summary>
		/// Returns the client type of the policy
		/// </summary>
		/// <returns>Client Type</returns>
		private string GetClientType()
		{
			// Returns an empty string when Type is missing or the lookup throws; errors go to the
			// log, not to the console as in IsBackupOptionEnabled.
			try
			{
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:Type");
				if(node!=null)
				{
					return node.InnerText;
				}
			}
			catch(FormatException fe)
			{
				m_log.LogException(fe);
				return "";
			}
			catch(Exception e)
			{
				m_log.LogException(e);
				return "";
			}
			return "";
		}

		/// <summary>
		/// Gets/sets backup on demand enabled status
		/// </summary>
		public bool BackupEnabled
		{
			// Read from the document on every access; nothing is cached, so changes made through
			// the setter show up at once.
			get { return IsBackupOptionEnabled(); }
			set { SetBackupEnabled( value ); }
		}

		public string ClientType
		{
			get { return GetClientType(); }
			set { SetClientType( value ); }
		}

		private void SetBackupEnabled(bool bEnabled)
		{
			// With no Watches element the call does nothing and SetModified is not reached. The
			// value is lowercased because bool.ToString gives "True" or "False"; the attribute is
			// created when absent.
			XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:Watches");
			if(node!=null)
			{
				XmlAttribute attr = node.Attributes["enabled"];
				if(attr!=null)
					attr.InnerText=bEnabled.ToString().ToLower();
				else
				{
					attr = m_doc.CreateAttribute("enabled");
					attr.InnerText=bEnabled.ToString().ToLower();
					node.Attributes.Append(attr);
				}
				SetModified();
			}
		}

		private void SetClientType(string szType)
		{
			// A missing Type element is created under the policy root, so the setter works on
			// files PostLoadEvent did not patch.
			XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:Type");
			if(node!=null)
			{
				node.InnerText = szType;
				
			}
			else
			{
				node = m_doc.CreateNode(XmlNodeType.Element, "Type", "http://www.lanbak.com/LANBakClientPolicy");
				node.InnerText = szType;
				XmlNode	parent	=	SelectSingleNode("/x:" + m_szPolicyName);
				parent.AppendChild(node);
			}
			SetModified();
		}

        public static string PolicyPathname
        {
            get
            {
                // With windir set to C:\Windows the result is
                // C:\Windows\ObnoTraClientPolicyV4.xml; if the variable is unset,
                // GetEnvironmentVariable returns null and Path.Combine throws
                // ArgumentNullException.
                string s = System.Environment.GetEnvironmentVariable("windir");
                string f = _ClientPolicyFileName;
                // Trimming keeps the name relative, since Path.Combine would discard the directory
                // if the second part started with a backslash.
                return System.IO.Path.Combine(s, f.Trim('\\'));
            }
        }


		/// <summary>
		/// Gets/sets the primary (aka LAN) host name
		/// </summary>
		public string PrimaryServer
		{
			get 
			{
				// A missing PrimaryServer element leaves node null, so InnerText throws
				// NullReferenceException; the same holds for the two size getters below.
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:PrimaryServer");
				return node.InnerText;
			}
			set
			{	
				// CheckReadWrite runs before the lookup, so no change is attempted through it
				// first; the two size setters follow the same order.
				CheckReadWrite();
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:PrimaryServer");
				node.InnerText = value;
				SetModified();
			}
		}

		/// <summary>
		/// Gets/sets the max backup file size on LAN
		/// </summary>
		public long MaxBackupFileSize
		{
			get 
			{
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:MaxBackupFileSize");
				return Convert.ToInt32(node.InnerText);
			}
			set
			{	
				CheckReadWrite();
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:MaxBackupFileSize");
				// Stored as plain decimal text, the form the getter and GetPropertyBag parse back.
				node.InnerText = value.ToString();
				SetModified();
			}
		}

		/// <summary>
		/// Gets/sets the max backup file size on WAN
		/// </summary>
		public long MaxBackupFileSizeWAN
		{
			get 
			{
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:MaxBackupFileSizeWAN");
				return Convert.ToInt32(node.InnerText);
			}
			set
			{	
				CheckReadWrite();
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:MaxBackupFileSizeWAN");
				node.InnerText = value.ToString();
				SetModified();
			}
		}		
			
				 
		public void GetWatchedFolders(ArrayList alWatches, bool bEditMode)
		{
			ArrayList folders1 = new ArrayList();
			if(folders1==null)
				folders1 = new ArrayList();
			else
				folders1.Clear();

			// Each Folder element under Watches/WatchedFolders becomes one WatchedFolder. A folder
			// whose Path is missing or empty is still parsed but never listed.
			XmlNodeList watchedFolderNodes = this.SelectNodes("/x:"+m_szPolicyName+"/x:Watches/x:WatchedFolders/x:Folder");

			foreach (XmlNode xmlNode in watchedFolderNodes) 
			{
				WatchedFolder f = new WatchedFolder ();
				f.EditMode = bEditMode;
				XmlNode node = xmlNode.SelectSingleNode("x:Path", m_nsmgr);
				if(node!=null && node.InnerText.Length!=0)
				{
					f.Folder = node.InnerText;
					folders1.Add(f);
				}
				node = xmlNode.SelectSingleNode("x:RTMonitoring", m_nsmgr);
				if(node!=null)
				{
					// bool.Parse accepts true or false in any case and throws FormatException on
					// anything else; that exception leaves this method.
					f.RTMonitor = bool.Parse (node.InnerText);
				}
				node = xmlNode.SelectSingleNode("x:IncludeSubFolders", m_nsmgr);
				if(node!=null)
				{
					f.IncludeSubFolders = bool.Parse (node.InnerText);
				}
	
				//	What type of file filters			
				node = xmlNode.SelectSingleNode("x:FileFilters", m_nsmgr);

				if(node!=null)
				{
					XmlAttribute attr = node.Attributes["op"];
					if(attr!=null)
						f.FileFilterOp		= String.Compare(attr.InnerText, "Exclude", true)==0 ? WatchedFolder.FilterOp.Exclude : WatchedFolder.FilterOp.Include;

					// Filters with an empty or missing FileFilterExt are skipped; the rest are
					// added in document order.
					XmlNodeList ffNodeList = node.SelectNodes("x:FileFilter", m_nsmgr);
					foreach (XmlNode ffNode in ffNodeList) 
					{
						node = ffNode.SelectSingleNode("x:FileFilterExt", m_nsmgr);
						if(node!=null && node.InnerText.Length!=0)
						{
							f.AddFileFilter(node.InnerText);
						}
					}
				}


				//	What type of file list
				node = xmlNode.SelectSingleNode("x:FolderFilters", m_nsmgr);
				if(node!=null)
				{
					//	Set the folder filter op for this watched folder
					XmlAttribute attr = node.Attributes["op"];
					if(attr!=null)
						f.SubFolderFilterOp		= String.Compare(attr.InnerText, "Exclude", true)==0 ? WatchedFolder.FilterOp.Exclude : WatchedFolder.FilterOp.Include;

					XmlNodeList ffNodeList = node.SelectNodes("x:FolderFilter", m_nsmgr);
					foreach (XmlNode ffNode in ffNodeList) 
					{
						node = ffNode.SelectSingleNode("x:FolderFilterPath", m_nsmgr);
						if(node!=null && node.InnerText.Length!=0)
						{
							f.AddSubFolderFilter(node.InnerText);
						}
					}
				}

			}
			// Cleared only after every folder has been parsed, so a parse exception above leaves
			// the caller's list untouched.
			alWatches.Clear();
			//	Eliminate the sub-folders
			if(bEditMode==false)
			{
				// Outside edit mode a folder is dropped when another listed folder contains it.
				// Comparison is lowercase and pairs a folder only with entries that are not Equal
				// to it.
				foreach(WatchedFolder folder in folders1)
				{
					//	See if this is a subfolder...
					bool	bSFolder = false;
					string	szCheck = folder.Folder.ToLower();
					foreach(WatchedFolder ckFolder in folders1)
					{
						if(folder.Equals(ckFolder)==false)
						{
							string	szParent = ckFolder.Folder.ToLower();
							// The match must start at position 0 and end on a path boundary. For
							// c:\data\docs against c:\data, the character at index 7 is a
							// backslash, so docs is dropped; for c:\database against c:\data it is
							// b, so both stay. IndexOf returning 0 means szCheck is at least as
							// long as szParent, and the equal-length test runs first, so the index
							// read is always in range.
							if(szCheck.IndexOf(szParent)==0 &&
								(szCheck.Length==szParent.Length || szParent.EndsWith("\\") || szParent.EndsWith("/") ||
								 szCheck[szParent.Length]=='\\' || szCheck[szParent.Length]=='/'))
								bSFolder = true;
						}
					}
					if(bSFolder==false)
						alWatches.Add(folder);
				}
			}
			else
			{
				// Edit mode keeps every listed folder, nested ones included, in document order.
				foreach(WatchedFolder folder in folders1)
				{
					alWatches.Add(folder);
				}
			}
		}
		
		public void GetGlobalFileFilters(ref ArrayList al, out WatchedFolder.FilterOp includeOp)
		{
			// Exclude is the result when the GlobalFileFilters element or its op attribute is
			// absent.
			includeOp = WatchedFolder.FilterOp.Exclude;
			// A null list is replaced by a new one, visible to the caller through ref; an existing
			// list is emptied and reused.
			if(al==null)
				al = new ArrayList();
			else
				al.Clear();

			XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:Watches/x:GlobalFileFilters");
			if(node!=null)
			{
				//	Get the included/exclude with list
				XmlAttribute attr = node.Attributes["op"];
				if(attr!=null)
					includeOp		= String.Compare(attr.InnerText, "Exclude", true)==0 ? WatchedFolder.FilterOp.Exclude : WatchedFolder.FilterOp.Include;

				// Empty or missing GlobalFileFilterExt entries are skipped; the remaining
				// extensions keep document order.
				XmlNodeList ffNodeList = node.SelectNodes("x:GlobalFileFilter", m_nsmgr);
				foreach (XmlNode ffNode in ffNodeList) 
				{
					node = ffNode.SelectSingleNode("x:GlobalFileFilterExt", m_nsmgr);
					if(node!=null && node.InnerText.Length!=0)
					{
						al.Add(node.InnerText);
					}
				}
			}
		}

		public void GetClientTasks(ref ArrayList al)
		{
			if(al==null)
				al = new ArrayList();
			else
				al.Clear();

			// Every PrePostTask element yields one ClientTask, even when all its child elements
			// are missing; fields then keep the ClientTask defaults.
			XmlNodeList ptNodeList = this.SelectNodes("/x:"+m_szPolicyName+"/x:PrePostTasks/x:PrePostTask");

			foreach (XmlNode ptNode in ptNodeList) 
			{
				ClientTask ct					= new ClientTask();

				//	Is this task enabled
				XmlAttribute attr				= ptNode.Attributes["enabled"];
				if(attr!=null)
					ct.m_bEnabled				= bool.Parse(attr.InnerText);

				//	Get executable
				XmlNode node					= ptNode.SelectSingleNode("x:Executable", m_nsmgr);
				if(node!=null && node.InnerText.Length!=0)
				{
					ct.m_szTarget				= node.InnerText;
				}

				//	Get parameters
				node							= ptNode.SelectSingleNode("x:Parameters", m_nsmgr);
				if(node!=null && node.InnerText.Length!=0)
				{
					ct.m_szParameters			= node.InnerText;
				}

				//	Get stage
				node							= ptNode.SelectSingleNode("x:Stage", m_nsmgr);
				if(node!=null && node.InnerText.Length!=0)
				{
					// Any Stage text other than Start, ignoring case, maps to End;
					// RenderPrePostTasksXml writes the enum name, so values written by this class
					// read back unchanged.
					ct.m_ClientTaskStage		= String.Compare(node.InnerText, "Start", true)==0 ? ClientTask.ClientTaskStage.Start : ClientTask.ClientTaskStage.End;
				}

				//	Get comment
				node							= ptNode.SelectSingleNode("x:Comment", m_nsmgr);
				if(node!=null && node.InnerText.Length!=0)
				{
					ct.m_szComment				= node.InnerText;
				}

				al.Add(ct);
			}
		}

		/// <summary>
		/// GetPropertyBag returns the policy property table for use with property grids
		/// </summary>
		/// <returns>Policy property table</returns>
		public override PropertyBag GetPropertyBag()
		{
			try
			{
				Assembly		thisExe;

				thisExe			= GetType().Assembly;
				// Property descriptions come from the WelbeTix.Resource1 resources; a missing key
				// gives a null description.
				System.Resources.ResourceManager resources		= new ResourceManager("WelbeTix.Resource1",System.Reflection.Assembly.GetExecutingAssembly());
				m_PropertyTable.ResetProperties();		
				PropertySpec p				= new PropertySpec("Group Name (LAN)", typeof(System.String), "Network & Server", resources.GetString("Desc_LANBak_Group_Name"), false);
				// Group names are editable only on a manager built with bLocal set to true.
				if(m_bLocal==false)
					p.Attributes			= new System.Attribute[] { System.ComponentModel.ReadOnlyAttribute.Yes};
				m_PropertyTable.Properties.Add(p);
				p							= new PropertySpec("Group Name (WAN)", typeof(System.String), "Network & Server", resources.GetString("Desc_LANBak_Group_Name_WAN"), false);
				if(m_bLocal==false)
					p.Attributes			= new System.Attribute[] { System.ComponentModel.ReadOnlyAttribute.Yes};
				m_PropertyTable.Properties.Add(p);
				// Backup Servers is always editable, whatever m_bLocal holds.
				p = new PropertySpec("Backup Servers", typeof(System.String), "Network & Server", resources.GetString("Desc_Backup_Servers"), false);
				m_PropertyTable.Properties.Add(p);
				XmlNode node				= null;
				// With backup disabled only the three network properties are added and filled
				// further down; every other property is left out of the grid.
				if(BackupEnabled)
				{
					p = new PropertySpec("Scheduler Start Time", typeof(System.String), "Scheduler", resources.GetString("Desc_Scheduler_Start_Time"), false);
					m_PropertyTable.Properties.Add(p);
					
					p = new PropertySpec("Scheduler Randomize Hours",  "System.Int32", "Scheduler", resources.GetString("Desc_Scheduler_Randomize_Hours"), false);
					m_PropertyTable.Properties.Add(p);
	
					// The changed flag is read here, before the values are filled, to decide
					// whether the grid offers the Various choice for this property.
					if(m_PropertyTable.HasPropChanged("Backup Interval"))
						p = new PropertySpec("Backup Interval", typeof( SchedulerPeriod_MultiValue), "Scheduler", resources.GetString("Desc_Backup_Interval"), false);
					else
						p = new PropertySpec("Backup Interval", typeof( SchedulerPeriod), "Scheduler", resources.GetString("Desc_Backup_Interval"), false);
					m_PropertyTable.Properties.Add(p);

					p = new PropertySpec("Prompt Before Starting Backup",  "System.Boolean", "Scheduler", resources.GetString("Desc_Prompt_Before_Starting_Backup"), false);
					m_PropertyTable.Properties.Add(p);

					p = new PropertySpec("Disable All Real-time Monitoring",  "System.Boolean", "Real-time Monitoring", resources.GetString("Desc_Disable_All_Real-time_Monitoring"), false);
					m_PropertyTable.Properties.Add(p);

					p = new PropertySpec("RT Wait Period (seconds)",  "System.Int32", "Real-time Monitoring", resources.GetString("Desc_RT_Wait_Period_(seconds)"), false);
					m_PropertyTable.Properties.Add(p);

					p = new PropertySpec("Backup Copied Files",  "System.Boolean", "Real-time Monitoring", resources.GetString("Desc_Backup_Copied_Files"), false);
					m_PropertyTable.Properties.Add(p);

					p							= new PropertySpec("Slow Link Threshold (ms)", "System.Int32", "Network & Server", resources.GetString("Desc_Slow_Link_Threshold_(ms)"), false);
					m_PropertyTable.Properties.Add(p);

					p							= new PropertySpec("Internet Link Threshold (ms)", "System.Int32", "Network & Server", resources.GetString("Desc_Internet_Link_Threshold_(ms)"), false);
					m_PropertyTable.Properties.Add(p);

					p							= new PropertySpec("Limit On-Demand Backup File Size", "System.Boolean", "On-Demand Backup", resources.GetString("Desc_Limit_On-Demand_Backup_File_Size"), false);
					m_PropertyTable.Properties.Add(p);

					p							= new PropertySpec("Maximum File Size to Backup (MB)", "System.Int32", "General", resources.GetString("Desc_Maximum_File_Size_to_Backup_(MB)"), false);		
					m_PropertyTable.Properties.Add(p);

					p							= new PropertySpec("Maximum File Size to Backup over the Internet (MB)", "System.Int32", "General", resources.GetString("Desc_Maximum_File_Size_to_Backup_over_the_Internet_(MB)"), 1);		
					m_PropertyTable.Properties.Add(p);

					// Folders are read in edit mode so nested folders stay visible for editing
					// instead of being pruned.
					WatchFolderArrayList alTemp	= new WatchFolderArrayList();
					alTemp.m_bReadOnly			= false;
					GetWatchedFolders(alTemp, true);
					p							= new PropertySpec("Folders", typeof(System.String), "General", resources.GetString("Desc_Folders"), alTemp, typeof(ClientWatchEdit), typeof(System.String));
					m_PropertyTable.Properties.Add(p);

					//	Get global file filters
					ArrayList al							= new ArrayList();
					WatchedFolder.FilterOp	includeOp;
					GetGlobalFileFilters(ref al, out includeOp);

					GlobalFileFilters gff					= new GlobalFileFilters();
					gff.m_bReadOnly							= false;
					gff.SetGlobalFileFilters(al, includeOp);
					p										= new PropertySpec("Global File Filters", typeof(System.String), "General", resources.GetString("Desc_Global_File_Filters"), gff, typeof(ClientGFFEdit), typeof(System.String));
					m_PropertyTable.Properties.Add(p);

					p							= new PropertySpec("Enable 'Send To...' on Client", "System.Boolean", "On-Demand Backup", resources.GetString("Desc_Enabled_Send_To_On_Client"), false);
					m_PropertyTable.Properties.Add(p);

					ArrayList alTasks						= new ArrayList();
					GetClientTasks(ref alTasks);

					ClientTasks ctTemp						= new ClientTasks();
					ctTemp.m_bReadOnly          = false;
					ctTemp.SetClientTasks(alTasks);
					p										= new PropertySpec("Pre & Post Scheduler Tasks", typeof(System.String), "Scheduler", resources.GetString("Desc_Pre_Post_Scheduler_Tasks"), ctTemp, typeof(ClientTasksEdit), typeof(System.String));
					m_PropertyTable.Properties.Add(p);

					
					// Each value below follows one pattern: when the table reports the property as
					// changed, a blank or Various placeholder is shown; otherwise the element text
					// is converted to the type declared above. A missing element throws and ends
					// the whole fill at the outer catch.
					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:SchedulerStartTime");
					if(m_PropertyTable.HasPropChanged("Scheduler Start Time"))
						m_PropertyTable["Scheduler Start Time"] = "";
					else
						m_PropertyTable["Scheduler Start Time"] = node.InnerText;

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:SchedulerRandomizeHours");
					if(m_PropertyTable.HasPropChanged("Scheduler Randomize Hours"))
						m_PropertyTable["Scheduler Randomize Hours"] = "";
					else
						m_PropertyTable["Scheduler Randomize Hours"] = Convert.ToInt32(node.InnerText);

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:SchedulerInterval");

					// Daily, Weekdays and None match ignoring case; any other text, Weekly
					// included, shows as Weekly.
					if(m_PropertyTable.HasPropChanged("Backup Interval"))
						m_PropertyTable["Backup Interval"] = SchedulerPeriod_MultiValue.Various;
					else if(String.Compare(node.InnerText, "Daily", true)==0)
						m_PropertyTable["Backup Interval"] = SchedulerPeriod.Daily;
					else if(String.Compare(node.InnerText, "Weekdays", true)==0)
						m_PropertyTable["Backup Interval"] = SchedulerPeriod.Weekdays;
					else if(String.Compare(node.InnerText, "None", true)==0)
						m_PropertyTable["Backup Interval"] = SchedulerPeriod.None;
					else
						m_PropertyTable["Backup Interval"] = SchedulerPeriod.Weekly;

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:PromptBeforeBackup");
					if(m_PropertyTable.HasPropChanged("Prompt Before Starting Backup"))
						m_PropertyTable["Prompt Before Starting Backup"] = "";
					else
						m_PropertyTable["Prompt Before Starting Backup"] = Convert.ToBoolean(node.InnerText);

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:Watches/x:DisableRTMonitoring");
					if(m_PropertyTable.HasPropChanged("Disable All Real-time Monitoring"))
						m_PropertyTable["Disable All Real-time Monitoring"] = "";
					else
						m_PropertyTable["Disable All Real-time Monitoring"] = Convert.ToBoolean(node.InnerText);

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:RTWaitPeriod");
					if(m_PropertyTable.HasPropChanged("RT Wait Period (seconds)"))
						m_PropertyTable["RT Wait Period (seconds)"] = "";
					else
						m_PropertyTable["RT Wait Period (seconds)"] = Convert.ToInt32(node.InnerText);

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:BackupCopiedFiles");
					if(m_PropertyTable.HasPropChanged("Backup Copied Files"))
						m_PropertyTable["Backup Copied Files"] = "";
					else
						m_PropertyTable["Backup Copied Files"] = Convert.ToBoolean(node.InnerText);

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:SlowLinkThreshold");
					if(m_PropertyTable.HasPropChanged("Slow Link Threshold (ms)"))
						m_PropertyTable["Slow Link Threshold (ms)"] = "";
					else
						m_PropertyTable["Slow Link Threshold (ms)"] = Convert.ToInt32(node.InnerText);

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:OnDemandSizeLimit");
					if(m_PropertyTable.HasPropChanged("Limit On-Demand Backup File Size"))
						m_PropertyTable["Limit On-Demand Backup File Size"] = "";
					else
						m_PropertyTable["Limit On-Demand Backup File Size"] = Convert.ToBoolean(node.InnerText);

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:MaxBackupFileSize");
					if(m_PropertyTable.HasPropChanged("Maximum File Size to Backup (MB)"))
						m_PropertyTable["Maximum File Size to Backup (MB)"] = "";
					else
						m_PropertyTable["Maximum File Size to Backup (MB)"] = Convert.ToInt32(node.InnerText);

					//	Must wrap with try in case value doesn't exist
					try
					{
						// Here a missing element or bad number does not end the fill; the catch
						// shows the text 5 instead.
						node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:MaxBackupFileSizeWAN");
						if(m_PropertyTable.HasPropChanged("Maximum File Size to Backup over the Internet (MB)"))
							m_PropertyTable["Maximum File Size to Backup over the Internet (MB)"] = "";
						else
							m_PropertyTable["Maximum File Size to Backup over the Internet (MB)"] = Convert.ToInt32(node.InnerText);
					}
					catch(Exception)
					{
						m_PropertyTable["Maximum File Size to Backup over the Internet (MB)"] = "5";
					}

					//	Must wrap with try in case value doesn't exist
					try
					{
						node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:WANLinkThreshold");
						if(m_PropertyTable.HasPropChanged("Internet Link Threshold (ms)"))
							m_PropertyTable["Internet Link Threshold (ms)"] = "";
						else
							m_PropertyTable["Internet Link Threshold (ms)"] = Convert.ToInt32(node.InnerText);
					}
					catch(Exception)
					{
						m_PropertyTable["Internet Link Threshold (ms)"] = "5";
					}

					// A changed list-valued property shows an empty object flagged m_bVarious
					// rather than the list read above.
					if(m_PropertyTable.HasPropChanged("Folders"))
					{
						WatchFolderArrayList wf		= new WatchFolderArrayList();
						wf.m_bVarious				= true;
						m_PropertyTable["Folders"] = wf;
					}
					else
						m_PropertyTable["Folders"] = alTemp;

					if(m_PropertyTable.HasPropChanged("Global File Filters"))
					{
						GlobalFileFilters gf		= new GlobalFileFilters();
						gf.m_bVarious				= true;
						m_PropertyTable["Global File Filters"] = gf;
					}
					else
						m_PropertyTable["Global File Filters"] = gff;

					node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:SendToEnabled");
					if(m_PropertyTable.HasPropChanged("Enable 'Send To...' on Client"))
						m_PropertyTable["Enable 'Send To...' on Client"] = "";
					else
						m_PropertyTable["Enable 'Send To...' on Client"] = Convert.ToBoolean(node.InnerText);


					if(m_PropertyTable.HasPropChanged("Pre & Post Scheduler Tasks"))
					{
						ClientTasks ct				= new ClientTasks();
						ct.m_bVarious				= true;
						m_PropertyTable["Pre & Post Scheduler Tasks"] = ct;
					}
					else
						m_PropertyTable["Pre & Post Scheduler Tasks"] = ctTemp;

					
				}

				// These three values are filled whether or not backup is enabled, matching the
				// three properties always added above.
				node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:PrimaryServer");
				if(m_PropertyTable.HasPropChanged("Backup Servers"))
					m_PropertyTable["Backup Servers"] = "";
				else
					m_PropertyTable["Backup Servers"] = node.InnerText;

				node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:LBNetworkNameLAN");
				if(m_PropertyTable.HasPropChanged("Group Name (LAN)"))
					m_PropertyTable["Group Name (LAN)"] = "";
				else
					m_PropertyTable["Group Name (LAN)"] = node.InnerText;
				node					= SelectSingleNode("/x:"+m_szPolicyName+"/x:LBNetworkNameWAN");
				if(m_PropertyTable.HasPropChanged("Group Name (WAN)"))
					m_PropertyTable["Group Name (WAN)"] = "";
				else
					m_PropertyTable["Group Name (WAN)"] = node.InnerText;
				// Runs only after every value has been assigned, so the assignments above are not
				// the ones later commits act on.
				m_PropertyTable.ResetChangeTracking();



			}
			catch(Exception e)
			{
				// Errors are logged and the table is returned in whatever state the fill reached.
				m_log.LogException(e);
			}
			return m_PropertyTable;
		}

    	/// <summary>
		/// CommitPropertyChanges is used by the property grid to notify the policy
		/// that the property bag has changed, and to commit them to the policy
		/// </summary>
		public override bool CommitPropertyChanges()
		{
			// The three list-valued properties are skipped here and written by their own blocks
			// below.
			for(int i=0;i!=m_Properties.Length;i++)
			{
				if( m_Properties[i].Key!="Folders" && 
					m_Properties[i].Key!="Global File Filters" && 
					m_Properties[i].Key!="Pre & Post Scheduler Tasks" )
				{
					if(m_PropertyTable.HasPropChanged(m_Properties[i].Key))
					{
						// A Various interval is never written; clearing its flag keeps the
						// placeholder out of the document.
						if(m_Properties[i].Key=="Backup Interval" && (m_PropertyTable[m_Properties[i].Key].ToString()=="Various"))
							m_PropertyTable.SetPropChanged("Backup Interval", false);
						else
						{
							// Each changed value is checked by CheckValidPropertyAndValue before
							// being stored at the entry's XPath.
							string szValue	= CheckValidPropertyAndValue(m_Properties[i].Key,m_PropertyTable[m_Properties[i].Key].ToString());

							SetStringValue(m_Properties[i].XPath, szValue);
							SetModified();	
						}
					}
				}
			}
			if(m_PropertyTable.HasPropChanged("Folders"))
			{
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:Watches/x:WatchedFolders");
				// Thrown after any simple properties above were already written to the document.
				if(node==null) throw new FormatException("Bad policy.");
				// The whole content of WatchedFolders is replaced, so an empty folder list leaves
				// the element with no children.
				node.InnerXml=RenderWatchesXml((ArrayList)m_PropertyTable["Folders"]);
				SetModified();
			}
			if(m_PropertyTable.HasPropChanged("Global File Filters"))
			{
				XmlNode node = SelectSingleNode("/x:"+m_szPolicyName+"/x:Watches/x:GlobalFileFilters");
				if(node==null) throw new FormatException("Bad policy.");
				RenderGlobalFileFiltersXml((GlobalFileFilters)m_PropertyTable["Global File Filters"], node);
				SetModified();
			}
			if(m_PropertyTable.HasPropChanged("Pre & Post Scheduler Tasks"))
			{

				// PrePostTasks is looked up again, and created in the catch, the same way
				// PostLoadEvent handles it.
				XmlNode ptNode							= null;

				try 
				{
					ptNode = SelectSingleNode("/x:" + m_szPolicyName + "/x:PrePostTasks");

				} 
				catch (Exception)
				{
					if(ptNode == null)
					{
                        m_nsmgr.NameTable.Get("x");
                        ptNode = m_doc.CreateNode(XmlNodeType.Element, "PrePostTasks", "http://www.lanbak.com/LANBakClientPolicy");

						XmlNode	parent	=	SelectSingleNode("/x:" + m_szPolicyName);

						parent.AppendChild(ptNode);
					}
				}

				// With no node to write into, the task changes are skipped and nothing is marked
				// modified.
				if(ptNode!=null)
				{
                    ClientTasks ctTemp = (ClientTasks) m_PropertyTable["Pre & Post Scheduler Tasks"];
					RenderPrePostTasksXml(ctTemp, ptNode);
					SetModified();
				}
			}


			// Returns the Modified state, which reflects earlier changes as well as this commit.
			return Modified;
		}

		private void CommitOptionalSimpleProperty(string propDesc, string propTag)
		{
			// Does nothing unless the table reports the property as changed. The element is
			// created only in the catch of its lookup; the value is then validated and stored at
			// the XPath of the first m_Properties entry whose Key matches propDesc.
			if(m_PropertyTable.HasPropChanged(propDesc))
			{
				XmlNode node = null;
				try 
				{
					node = SelectSingleNode("/x:"+m_szPolicyName+"/x:"+propTag);
				} 
				catch (Exception e)
				{
					m_log.LogException(e);
					if(node==null)
					{
                        m_nsmgr.NameTable.Get("x");
                        node = m_doc.CreateNode(XmlNodeType.Element, propTag, "http://www.lanbak.com/LANBakClientPolicy");
                        XmlNode parent = SelectSingleNode("/x:" + m_szPolicyName);
						parent.AppendChild(node);
						StringBuilder sb = new StringBuilder();
						StringWriter stringWriter = new StringWriter(sb);
						XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
						xmlTextWriter.WriteStartElement(propTag);
						xmlTextWriter.WriteString(m_PropertyTable[propDesc].ToString());
						xmlTextWriter.WriteEndElement();
						xmlTextWriter.Close();
						stringWriter.Close();
						node.InnerXml = sb.ToString();
					}
				}
				string szValue		= CheckValidPropertyAndValue(propDesc,m_PropertyTable[propDesc].ToString());
				for(int idx=0; idx!=m_Properties.Length;idx++)
				{
					if(m_Properties[idx].Key==propDesc)
					{
						SetStringValue(m_Properties[idx].XPath, szValue);
						SetModified();	
						break;
					}
				}
			}
		}

		/// <summary>
		/// RenderWatchesXml is a helper function to turn a series of watched folders into xml
		/// </summary>
		/// <param name="ar"></param>
		/// <returns>XML rendering of the watches</returns>
		private string RenderWatchesXml(ArrayList ar)
		{
			StringBuilder sb = new StringBuilder();
			StringWriter stringWriter = new StringWriter(sb);
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

			// Writes the same element and attribute names GetWatchedFolders reads, so a list
			// written here loads back as the same folders.
			foreach (WatchedFolder f in ar) 
			{
				xmlTextWriter.WriteStartElement("Folder");
					xmlTextWriter.WriteStartElement("Path");
					xmlTextWriter.WriteString(f.Folder);
					xmlTextWriter.WriteEndElement();
					xmlTextWriter.WriteStartElement("RTMonitoring");
					// Booleans are written lowercase; bool.Parse on reading accepts them.
					xmlTextWriter.WriteString(f.RTMonitor.ToString().ToLower());
					xmlTextWriter.WriteEndElement();
					xmlTextWriter.WriteStartElement("IncludeSubFolders");
					xmlTextWriter.WriteString(f.IncludeSubFolders.ToString().ToLower());
					xmlTextWriter.WriteEndElement();
					xmlTextWriter.WriteStartElement("FileFilters");
					// The op attribute is written for every folder, so a reload never falls back
					// to the WatchedFolder default.
					xmlTextWriter.WriteStartAttribute("op","");
					xmlTextWriter.WriteString(f.FileFilterOp==WatchedFolder.FilterOp.Exclude ? "Exclude" : "Include");
					xmlTextWriter.WriteEndAttribute();
					ArrayList al		= f.GetFileFilters();
					foreach(string ext in al)
					{
						xmlTextWriter.WriteStartElement("FileFilter");
						xmlTextWriter.WriteStartElement("FileFilterExt");
						xmlTextWriter.WriteString(ext);
						xmlTextWriter.WriteEndElement();
						xmlTextWriter.WriteEndElement();
					}
					xmlTextWriter.WriteEndElement();

					xmlTextWriter.WriteStartElement("FolderFilters");
					xmlTextWriter.WriteStartAttribute("op","");
					xmlTextWriter.WriteString(f.SubFolderFilterOp==WatchedFolder.FilterOp.Exclude ? "Exclude" : "Include");
					xmlTextWriter.WriteEndAttribute();
					al		= f.GetSubFolderFilters();
					foreach(string szPath in al)
					{
						xmlTextWriter.WriteStartElement("FolderFilter");
						xmlTextWriter.WriteStartElement("FolderFilterPath");
						xmlTextWriter.WriteString(szPath);
						xmlTextWriter.WriteEndElement();
						xmlTextWriter.WriteEndElement();
					}
					xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteEndElement();
			}
			xmlTextWriter.Close();
			stringWriter.Close();
			return sb.ToString();
		}

		private void RenderGlobalFileFiltersXml(GlobalFileFilters gf, XmlNode node)
		{
			StringBuilder sb = new StringBuilder();
			StringWriter stringWriter = new StringWriter(sb);
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

			ArrayList al = null;
			WatchedFolder.FilterOp includeOp;
			gf.GetGlobalFileFilters(out al, out includeOp);

			// The op value is updated only when the attribute already exists; it is not created
			// here.
			XmlNode attNode							= node.Attributes.GetNamedItem("op","");
			if(attNode!=null)
				attNode.InnerText					= includeOp==WatchedFolder.FilterOp.Exclude ? "Exclude" : "Include";

			// Child elements are rebuilt from the list and replace the node's content wholly, so
			// removed filters disappear from the document.
			foreach(string ext in al)
			{
				xmlTextWriter.WriteStartElement("GlobalFileFilter");
				xmlTextWriter.WriteStartElement("GlobalFileFilterExt");
				xmlTextWriter.WriteString(ext);
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
			}
			xmlTextWriter.Close();
			stringWriter.Close();
			node.InnerXml						= sb.ToString();
		}

		private void RenderPrePostTasksXml(ClientTasks cts, XmlNode node)
		{
			StringBuilder sb = new StringBuilder();
			StringWriter stringWriter = new StringWriter(sb);
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

			ArrayList al = null;
			cts.GetClientTasks(out al);

			foreach(ClientTask ct in al)
			{
				xmlTextWriter.WriteStartElement("PrePostTask");
				xmlTextWriter.WriteStartAttribute("enabled","");
				// Written as lowercase true or false, the forms bool.Parse reads back in
				// GetClientTasks.
				xmlTextWriter.WriteString(ct.m_bEnabled ? "true" : "false");
				xmlTextWriter.WriteEndAttribute();

				xmlTextWriter.WriteStartElement("Executable");
				xmlTextWriter.WriteString(ct.m_szTarget);
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteStartElement("Parameters");
				xmlTextWriter.WriteString(ct.m_szParameters);
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteStartElement("Stage");
				// The enum name is written, Start or End, which the Stage comparison in
				// GetClientTasks maps back.
				xmlTextWriter.WriteString(ct.m_ClientTaskStage.ToString());
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteStartElement("Comment");
				xmlTextWriter.WriteString(ct.m_szComment);
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteEndElement();
			}
			xmlTextWriter.Close();
			stringWriter.Close();
            String s = sb.ToString();
            // Replaces every existing PrePostTask under the node with the rendered list.
            node.InnerXml = s;
		}
	}
	
}

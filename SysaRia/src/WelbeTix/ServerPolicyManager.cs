/*
 * Defines the server policy: a static table of named, typed entries, an XML policy file kept in
 * the Windows directory whose name can carry a configured instance suffix, and a property-grid
 * view of the values. The constructors install the table as the shared definition and choose the
 * file name. Load and Save then read and write that file through the base class. PostLoadEvent
 * adds three report elements with defaults when their lookup throws, and GetPropertyBag rebuilds
 * the grid's specs from resources and fills each value from its XML element.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Drawing.Design;
using System.Net.Sockets;
using System.Configuration;
using System.Resources;

namespace WelbeTix
{
	public class ServerPolicyManager : WelbeTix.PolicyManager
	{
		/// <summary>
		/// Each entry pairs an XML element name with the display name that GetPropertyBag uses as
		/// the property key. Renaming either side therefore means changing the matching
		/// PropertySpec and XPath there as well. The defaults of the last three report entries are
		/// repeated in PostLoadEvent and in the GetPropertyBag fallbacks, so keep all copies equal.
		/// </summary>
		private static PolicyManager.Policy[] m_Policy = new PolicyManager.Policy[]{
		new PolicyManager.PolicyString("DataPath", "Data Path", ""),  
			new PolicyManager.PolicyRange("MinFreeDiskSpaceMB", "Minimum Free Disk Space to Maintain (MB)", 500, 500000, 1000),
			new PolicyManager.PolicyRange("MinDiscardMB", "Minimum MB to Discard each Cycle", 100, 500000, 200),
			new PolicyManager.PolicyRange("MaxRTVersions", "Maximum Real-Time Versions to Keep", 1, 10, 2),
			new PolicyManager.PolicyString("NotificationTo", "Notification 'To' Addresses", "person@mycompany.com; another@mycompany.com"),  
			new PolicyManager.PolicyString("NotificationFrom", "Notification 'From' Address", "servername.server.ixranix@mycompany.com"),  
			new PolicyManager.PolicyString("SMTPServer", "SMTP Server (optional)", ""),
			new PolicyManager.PolicyRange("MaxEventAgeWeeks", "Number of Weeks to Keep Report Events", 1, 52, 4),
			new PolicyManager.PolicyString("LBNetworkNameLAN", "Group Name (LAN)", ""),  
			new PolicyManager.PolicyRange("MaxNumberOfScheduledBackupSetsPerClient", "Maximum Scheduled Backup Sets per Client", 0, 100, 7),
			new PolicyManager.PolicyRange("MaxAgeWeeksScheduledBackupSets", "Maximum Age of any Single Scheduled Backup Set (weeks)", 0, 52, 0),   
			new PolicyManager.PolicyRange("MaxNumberOfOnDemandBackupSetsPerClient", "Maximum On-Demand Backup Sets per Client", 0, 100, 0),
			new PolicyManager.PolicyRange("MaxAgeWeeksOnDemandBackupSets", "Maximum Age of any Single On-Demand Backup Set (weeks)", 0, 52, 2),   
			new PolicyManager.PolicyBool("AllowRemoteManagement", "Allow Remote Management from ObnoTra.com", true),   
			new PolicyManager.PolicyRange("MaxNumberOfOnDemandBackupSetsPerClient", "Maximum On-Demand Backup Sets per Client", 0, 100, 0),
			new PolicyManager.PolicyRange("BackupSetReportMaxSetsPerClient", "Maximum Backup Sets to Report per Client", 1, 10, 1), 
			new PolicyManager.PolicyRange("BackupSetReportReportPeriodDays", "Backup Set Report Period (days)", 1, 31, 7), 
			new PolicyManager.PolicyBool("VolumeReportsEnabled", "Volume Reports Enabled", true)   
		};

		/// <summary>
		/// When false, GetPropertyBag marks Data Path and Group Name read-only. Only the
		/// two-argument constructor can set it to true.
		/// </summary>
		bool            m_bLocal = false;
		/// <summary>
		/// Per-object file name. The constructors may replace it with an instance-suffixed name
		/// before PolicyPathname reads it.
		/// </summary>
		private string _ServerPolicyFileName = "ObnoTraServerPolicyV4.xml";
		private static readonly string _baseServerPolicyFileName = "ObnoTraServerPolicyV4.xml";

		/// <summary>
		/// Leaves m_bLocal false, so the grid built from this manager shows Data Path and Group
		/// Name as read-only.
		/// </summary>
		public ServerPolicyManager(bool bReadOnly)
			: base ("IxraNixServerPolicy", bReadOnly)
		{
			//for the instance that I am specifically hosting
			if (System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null && System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
			{
				// Keeps the base name without its extension, then adds an underscore, the trimmed
				// instance name and .xml. An instance setting of " East " turns Base.xml into
				// Base_East.xml, while a blank or missing setting keeps the default name.
				_ServerPolicyFileName = System.IO.Path.GetFileNameWithoutExtension(_ServerPolicyFileName) + "_" + System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim() + ".xml";
			}

			// Assigned through the type name, so every PolicyManager shares this field, and each
			// construction overwrites it with the same static table.
			PolicyManager.m_Properties = m_Policy;
		}

		/// <summary>
		/// Same setup as the one-argument constructor, plus the local flag that decides whether
		/// Data Path and Group Name can be edited in the grid.
		/// </summary>
		public ServerPolicyManager(bool bReadOnly, bool bLocal)
			: base ("IxraNixServerPolicy", bReadOnly)
		{
			//for the instance that I am specifically hosting
			if (System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null && System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
			{
				// Same suffix rule as the other constructor, e.g. instance East gives
				// Base_East.xml.
				_ServerPolicyFileName = System.IO.Path.GetFileNameWithoutExtension(_ServerPolicyFileName) + "_" + System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim() + ".xml";
			}

			PolicyManager.m_Properties = m_Policy;
			m_bLocal = bLocal;
		}

		/// <summary>
		/// Gives the same name as the constructors but always starts from the fixed base name, so
		/// callers can get it without an object. Because the setting is reread on each call, a
		/// changed InstanceName shows up here but not in managers already constructed.
		/// </summary>
		public static string ServerPolicyFileName
		{
			get
			{
				string s = _baseServerPolicyFileName;
				if (System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null && System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
				{
					s = System.IO.Path.GetFileNameWithoutExtension(_baseServerPolicyFileName) + "_" + System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim() + ".xml";
				}
				return s;
			}
		}

		/// <summary>
		/// Does nothing here. The definition table is the static array that the constructors assign
		/// to m_Properties.
		/// </summary>
		protected override void CreatePolicyDef()
		{
		}

		public void Load()
		{
			// Reads from the same computed path that Save writes to, so both use the
			// instance-specific file.
			this.LoadFromFile(PolicyPathname);
		}

		public void Save()
		{
			// Writes the current document back to the file named by PolicyPathname.
			this.WriteToFile(PolicyPathname);
		}

		public string PolicyPathname
		{
			get
			{
				// Places the file directly in the directory named by the windir environment
				// variable, e.g. C:\Windows joined with the file name. If windir is unset,
				// Path.Combine receives null and throws ArgumentNullException.
				return Path.Combine(Environment.GetEnvironmentVariable("windir"),_ServerPolicyFileName);
			}
		}

		/// <summary>
		/// Type converter attached to the Data Path property spec. It lets the grid show a
		/// drop-down of suggested data folders built from the machine's local drives.
		/// </summary>
		public class FileNameConverter : StringConverter
		{
			private class Win32
			{
				/// <summary>
				/// Return codes of the Windows GetDriveType call, used to keep only fixed and
				/// removable drives.
				/// </summary>
				public const uint DRIVE_REMOVABLE = 2;
				public const uint DRIVE_FIXED = 3;
				[System.Runtime.InteropServices.DllImport("kernel32.dll")]
				public static extern uint GetDriveType(string szRootPath);
			}

			public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
			{
				return true;
			}

			public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues (System.ComponentModel.ITypeDescriptorContext context)
			{
				//need to create and return the list of available drives that we support
				ArrayList getFiles = GetAvailableBackupDrives();
				// The list is rebuilt on every request, so drives added or removed since the last
				// call are reflected.
				return new StandardValuesCollection(getFiles.ToArray());
			}


			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				// Non-exclusive, so the grid also accepts a typed path that is not in the
				// suggested list.
				return false;
			}

			/// <summary>
			/// Create ArrayList object containing list of available backup drives.
			/// </summary>
			/// <returns>
			/// Returns ArrayList containing list for GetStandardValues.  This list
			/// is a list of the available drives.
			/// </returns>
			private ArrayList GetAvailableBackupDrives()
			{
				// Stays empty, not null, when no drive qualifies or the drive query fails early.
				ArrayList al;

				al = new ArrayList();

				try
				{
					//declare variables
					string[] szDrives = Directory.GetLogicalDrives();

					foreach (string drive in szDrives)
					{
						string szDriveNoSlash ;
						// Logical drive names end with a backslash, so dropping the last character
						// turns "C:\" into "C:" for the comparison and the built path.
						if (drive.IndexOf("\\") != -1)
						{
							szDriveNoSlash = drive.Substring(0,drive.Length-1);
						}
						else
						{
							szDriveNoSlash = drive;
						}

						// Passes the original root with its backslash, as returned by
						// GetLogicalDrives.
						uint nDriveType = Win32.GetDriveType(drive);
                        if (nDriveType == Win32.DRIVE_FIXED || nDriveType == Win32.DRIVE_REMOVABLE)
						{
							// Floppy drive A: is skipped even when it reports as removable.
							if (szDriveNoSlash != "A:")
							{
                                // A fixed drive "D:\" gives "D:\RS4", or "D:\RS4-East" when the
                                // instance name is East.
                                string strRS4 = "\\RS4";
                                if (ServerInstanceInfo.InstanceName != "")
                                    strRS4 = strRS4 + "-" + ServerInstanceInfo.InstanceName;
                                al.Add(szDriveNoSlash + strRS4);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure ends the scan, but drives already added are still returned.
					Console.WriteLine(ex.Message.ToString());
				}

				return al;
		}
		}

		/// <summary>
		/// Runs the same check for three report elements added after the other policy entries:
		/// per-client set count, report period and volume reports.
		/// </summary>
		protected override void PostLoadEvent()
		{
			XmlNode node = null;
			// An element is created only when SelectSingleNode throws and node is still null; a
			// lookup that returns normally leaves the document unchanged.
			try
			{
				node = null;
				node = SelectSingleNode("/x:"+this.m_szPolicyName+"/x:BackupSetReportMaxSetsPerClient");
			}
			catch
			{
				if (node == null)
				{
					System.Xml.XmlNamespaceManager nsmgr = m_nsmgr;
					string prefix = nsmgr.NameTable.Get("x");
					// Created in the policy namespace with the same default value that the static
					// table and the GetPropertyBag fallback use (1, 7 and true).
					node = m_doc.CreateNode(XmlNodeType.Element, @"BackupSetReportMaxSetsPerClient", @"http://www.ixranix.com/IxraNixServerPolicy");
					node.InnerText = @"1";
					XmlNode docNode = SelectSingleNode("/x:"+this.m_szPolicyName);
					// Appended under the root element named by m_szPolicyName, so the later
					// lookups in GetPropertyBag can find it.
					docNode.AppendChild(node);
				}
			}

			try
			{
				node = null;
				node = SelectSingleNode("/x:"+this.m_szPolicyName+"/x:BackupSetReportReportPeriodDays");
			}
			catch
			{
				if (node == null)
				{
					System.Xml.XmlNamespaceManager nsmgr = m_nsmgr;
					string prefix = nsmgr.NameTable.Get("x");
					node = m_doc.CreateNode(XmlNodeType.Element, @"BackupSetReportReportPeriodDays", @"http://www.ixranix.com/IxraNixServerPolicy");
					node.InnerText = @"7";
					XmlNode docNode = SelectSingleNode("/x:"+this.m_szPolicyName);
					docNode.AppendChild(node);
				}
			}

			try
			{
				node = null;
				node = SelectSingleNode("/x:"+this.m_szPolicyName+"/x:VolumeReportsEnabled");
			}
			catch
			{
				if (node == null)
				{
					System.Xml.XmlNamespaceManager nsmgr = m_nsmgr;
					string prefix = nsmgr.NameTable.Get("x");
					node = m_doc.CreateNode(XmlNodeType.Element, @"VolumeReportsEnabled", @"http://www.ixranix.com/IxraNixServerPolicy");
					node.InnerText = @"true";
					XmlNode docNode = SelectSingleNode("/x:"+this.m_szPolicyName);
					docNode.AppendChild(node);
				}
			}
		}

		/// <summary>
		/// Rebuilds the grid's property list from scratch, then copies each value out of the loaded
		/// XML document. Change tracking is reset at the end so that the freshly loaded values do
		/// not count as edits.
		/// </summary>
		public override PropertyBag GetPropertyBag()
		{
			try
			{
				// Description texts come from the WelbeTix.Resource1 resources, one key per
				// property.
				System.Reflection.Assembly assem = GetType().Assembly;
				System.Resources.ResourceManager rm = new ResourceManager("WelbeTix.Resource1",System.Reflection.Assembly.GetExecutingAssembly());
				
				// Clearing first keeps repeated calls from adding duplicate specs.
				m_PropertyTable.ResetProperties();
				// Only Data Path is bound to FileNameConverter, so only it offers the drive-based
				// suggestions.
				PropertySpec p = new PropertySpec("Data Path", typeof(string), "Backup Set", rm.GetString("Desc_Data_Path"),false, "string", typeof(ServerPolicyManager.FileNameConverter));
				if (m_bLocal == false)
				{
					// Remote (non-local) managers show this value but do not allow it to be
					// edited.
					p.Attributes = new Attribute[]{ReadOnlyAttribute.Yes};
				}
				m_PropertyTable.Properties.Add(p);

				m_PropertyTable.Properties.Add(new PropertySpec("Minimum Free Disk Space to Maintain (MB)", "System.Int32", "Backup Set", rm.GetString("Desc_Minimum Free_Disk_Space_to_Maintain"),false));
				m_PropertyTable.Properties.Add(new PropertySpec("Minimum MB to Discard each Cycle", "System.Int32", "Backup Set", rm.GetString("Desc_Minimum_MB_to_Discard_each_Cycle"),false));
				m_PropertyTable.Properties.Add(new PropertySpec("Maximum Real-Time Versions to Keep", "System.Int32", "Backup Set", rm.GetString("Desc_Maximum_Real_Time_Versions_to_Keep"),false));
				
				m_PropertyTable.Properties.Add(new PropertySpec("Maximum Scheduled Backup Sets per Client", "System.Int32", "Backup Sets (Scheduled)", rm.GetString("Desc_MaxNumberOfScheduledBackupSetsPerClient"),false));
				m_PropertyTable.Properties.Add(new PropertySpec("Maximum Age of any Single Scheduled Backup Set (weeks)", "System.Int32", "Backup Sets (Scheduled)", rm.GetString("Desc_MaxAgeWeeksScheduledBackupSets"),false));
				
				m_PropertyTable.Properties.Add(new PropertySpec("Maximum On-Demand Backup Sets per Client", "System.Int32", "Backup Sets (On-Demand)", rm.GetString("Desc_MaxNumberOfOnDemandBackupSetsPerClient"),false));
				m_PropertyTable.Properties.Add(new PropertySpec("Maximum Age of any Single On-Demand Backup Set (weeks)", "System.Int32", "Backup Sets (On-Demand)", rm.GetString("Desc_MaxAgeWeeksOnDemandBackupSets"),false));
				
				m_PropertyTable.Properties.Add(new PropertySpec("Notification 'To' Addresses", typeof(string), "Notifications", rm.GetString("Desc_Notification_To_Addresses"),false));
				m_PropertyTable.Properties.Add(new PropertySpec("Notification 'From' Address",typeof(string), "Notifications", rm.GetString("Desc_Notification_From_Address"),false));
				m_PropertyTable.Properties.Add(new PropertySpec("SMTP Server (optional)", typeof(string), "Notifications", rm.GetString("Desc_SMTP_Server_(optional)"),false));

				p = new PropertySpec("Group Name (LAN)", typeof(string), "General", rm.GetString("Desc_IxraNix_Group_Name"),false);
				if (m_bLocal == false)
				{
					// The group name is locked the same way as Data Path when m_bLocal is false.
					p.Attributes = new Attribute[]{ReadOnlyAttribute.Yes};
				}
				m_PropertyTable.Properties.Add(p);
				m_PropertyTable.Properties.Add(new PropertySpec("Number of Weeks to Keep Report Events", "System.Int32", "Event Log", rm.GetString("Number_of_Weeks_to_Keep_Report_Events"),false));
				p = new PropertySpec("Allow Remote Management from ObnoTra.com", "System.Boolean", "Remote Management", rm.GetString("Desc_Allow_Remote_Management"),true);
				m_PropertyTable.Properties.Add(p);
				m_PropertyTable.Properties.Add(new PropertySpec("Maximum Backup Sets to Report per Client", "System.Int32", "System Reports", rm.GetString("Desc_BackupSetReportMaxSetsPerClient"),1));
				m_PropertyTable.Properties.Add(new PropertySpec("Backup Set Report Period (days)", "System.Int32", "System Reports", rm.GetString("Desc_BackupSetReportReportPeriodDays"),7));
				m_PropertyTable.Properties.Add(new PropertySpec("Volume Reports Enabled", "System.Boolean", "System Reports", rm.GetString("Desc_VolumeReportsEnabled"),true));

				#region Properties
				// Each block looks up the element named in the static table and stores its text,
				// converted to Int32 or Boolean where the spec says so. When HasPropChanged
				// reports the property as changed, an empty string is stored instead.
				XmlNode node = null;

				// A missing element leaves node null, and reading InnerText then throws into the
				// outer catch. Properties after the failing one are not assigned.
				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:DataPath");
				if (m_PropertyTable.HasPropChanged("Data Path"))
					m_PropertyTable["Data Path"]="";
				else
					m_PropertyTable["Data Path"]= node.InnerText;

				// Convert.ToInt32 throws FormatException on text such as "abc", which also ends
				// population through the outer catch.
				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:MinFreeDiskSpaceMB");
				if (m_PropertyTable.HasPropChanged("Minimum Free Disk Space to Maintain (MB)"))
					m_PropertyTable["Minimum Free Disk Space to Maintain (MB)"]="";
				else
					m_PropertyTable["Minimum Free Disk Space to Maintain (MB)"]= Convert.ToInt32(node.InnerText);

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:MinDiscardMB");
				if (m_PropertyTable.HasPropChanged("Minimum MB to Discard each Cycle"))
					m_PropertyTable["Minimum MB to Discard each Cycle"]="";
				else
					m_PropertyTable["Minimum MB to Discard each Cycle"]= Convert.ToInt32(node.InnerText);

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:MaxRTVersions");
				if (m_PropertyTable.HasPropChanged("Maximum Real-Time Versions to Keep"))
					m_PropertyTable["Maximum Real-Time Versions to Keep"]="";
				else
					m_PropertyTable["Maximum Real-Time Versions to Keep"]= Convert.ToInt32(node.InnerText);

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:MaxNumberOfScheduledBackupSetsPerClient");
				if (m_PropertyTable.HasPropChanged("Maximum Scheduled Backup Sets per Client"))
					m_PropertyTable["Maximum Scheduled Backup Sets per Client"]="";
				else
					m_PropertyTable["Maximum Scheduled Backup Sets per Client"]= Convert.ToInt32(node.InnerText);

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:MaxAgeWeeksScheduledBackupSets");
				if (m_PropertyTable.HasPropChanged("Maximum Age of any Single Scheduled Backup Set (weeks)"))
					m_PropertyTable["Maximum Age of any Single Scheduled Backup Set (weeks)"]="";
				else
					m_PropertyTable["Maximum Age of any Single Scheduled Backup Set (weeks)"]= Convert.ToInt32(node.InnerText);

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:MaxNumberOfOnDemandBackupSetsPerClient");
				if (m_PropertyTable.HasPropChanged("Maximum On-Demand Backup Sets per Client"))
					m_PropertyTable["Maximum On-Demand Backup Sets per Client"]="";
				else
					m_PropertyTable["Maximum On-Demand Backup Sets per Client"]= Convert.ToInt32(node.InnerText);

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:MaxAgeWeeksOnDemandBackupSets");
				if (m_PropertyTable.HasPropChanged("Maximum Age of any Single On-Demand Backup Set (weeks)"))
					m_PropertyTable["Maximum Age of any Single On-Demand Backup Set (weeks)"]="";
				else
					m_PropertyTable["Maximum Age of any Single On-Demand Backup Set (weeks)"]= Convert.ToInt32(node.InnerText);

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:NotificationTo");
				if (m_PropertyTable.HasPropChanged("Notification 'To' Addresses"))
					m_PropertyTable["Notification 'To' Addresses"]="";
				else
					m_PropertyTable["Notification 'To' Addresses"]=node.InnerText;

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:NotificationFrom");
				if (m_PropertyTable.HasPropChanged("Notification 'From' Address"))
					m_PropertyTable["Notification 'From' Address"]="";
				else
					m_PropertyTable["Notification 'From' Address"]=node.InnerText;

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:SMTPServer");
				if (m_PropertyTable.HasPropChanged("SMTP Server (optional)"))
					m_PropertyTable["SMTP Server (optional)"]="";
				else
					m_PropertyTable["SMTP Server (optional)"]=node.InnerText;

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:LBNetworkNameLAN");
				if (m_PropertyTable.HasPropChanged("Group Name (LAN)"))
					m_PropertyTable["Group Name (LAN)"]="";
				else
					m_PropertyTable["Group Name (LAN)"]=node.InnerText;

				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:MaxEventAgeWeeks");
				if (m_PropertyTable.HasPropChanged("Number of Weeks to Keep Report Events"))
					m_PropertyTable["Number of Weeks to Keep Report Events"]="";
				else
					m_PropertyTable["Number of Weeks to Keep Report Events"]= Convert.ToInt32(node.InnerText);

				// Convert.ToBoolean accepts "true" or "false" in any letter case; other text
				// throws.
				node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:AllowRemoteManagement");
				if (m_PropertyTable.HasPropChanged("Allow Remote Management from ObnoTra.com"))
					m_PropertyTable["Allow Remote Management from ObnoTra.com"]="";
				else
					m_PropertyTable["Allow Remote Management from ObnoTra.com"]= Convert.ToBoolean(node.InnerText);

				// The three report properties each get their own try, so a missing or malformed
				// element falls back to a default instead of aborting the whole bag.
				try
				{
					node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:BackupSetReportMaxSetsPerClient");
					if (m_PropertyTable.HasPropChanged("Maximum Backup Sets to Report per Client"))
						m_PropertyTable["Maximum Backup Sets to Report per Client"]="";
					else
						m_PropertyTable["Maximum Backup Sets to Report per Client"]= Convert.ToInt32(node.InnerText);
				}
				catch
				{
					// The fallback is stored as the string "1", not an int, matching the default
					// PostLoadEvent writes.
					m_PropertyTable["Maximum Backup Sets to Report per Client"]="1";
				}

				try
				{
					node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:BackupSetReportReportPeriodDays");
					if (m_PropertyTable.HasPropChanged("Backup Set Report Period (days)"))
						m_PropertyTable["Backup Set Report Period (days)"]="";
					else
						m_PropertyTable["Backup Set Report Period (days)"]= Convert.ToInt32(node.InnerText);
				}
				catch
				{
					// Falls back to a seven-day period, the same value PostLoadEvent writes.
					m_PropertyTable["Backup Set Report Period (days)"]="7";
				}

				try
				{
					node = this.SelectSingleNode("/x:"+this.m_szPolicyName+"/x:VolumeReportsEnabled");
					if (m_PropertyTable.HasPropChanged("Volume Reports Enabled"))
						m_PropertyTable["Volume Reports Enabled"]="";
					else
						m_PropertyTable["Volume Reports Enabled"]= Convert.ToBoolean(node.InnerText);
				}
				catch
				{
					// Falls back to enabled, matching the static table's default.
					m_PropertyTable["Volume Reports Enabled"]="true"; 
				}
				#endregion
				// Marks the values just loaded as the baseline, so only later edits count as
				// changes.
				m_PropertyTable.ResetChangeTracking();
			}
			catch (Exception e)
			{
				// Tracking is reset here too, so a partly filled bag still starts with no pending
				// changes.
				Console.WriteLine(e.ToString());
				m_PropertyTable.ResetChangeTracking();
			}

			// Returns the shared table even after a failure, possibly with only some values
			// filled.
			return m_PropertyTable;
		}
	}
}

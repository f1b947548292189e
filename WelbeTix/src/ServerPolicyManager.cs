/*
 * Reads and writes the server's policy settings as an XML file in the Windows directory, with the
 * file name suffixed by the configured InstanceName. The constructors work out that per-instance
 * file name and hand the static policy table to the base class, and Load and Save then go through
 * PolicyPathname. GetPropertyBag rebuilds the editable property table from scratch: it registers
 * each property with a category and a resource-based description, then fills each value from the
 * XML element named by its policy key. FileNameConverter supplies suggested Data Path values built
 * from the machine's fixed and removable drives.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Configuration;

namespace WelbeTix
{
	public class ServerPolicyManager : PolicyManager
	{
		/// <summary>
		/// With instance "B" configured, the file becomes "ObnoTraServerPolicyV4_B.xml"; with
		/// no instance the base name is used unchanged.
		/// </summary>
		private static readonly string _baseServerPolicyFileName = @"ObnoTraServerPolicyV4.xml";
		/// <summary>
		/// When false, GetPropertyBag makes Data Path and Group Name (LAN) read-only; only the
		/// two-argument constructor sets it, so the one-argument constructor leaves it false.
		/// </summary>
		private bool m_bLocal;
		/// <summary>
		/// Per-object file name: it starts as the base name, either constructor rewrites it when
		/// InstanceName is set, and PolicyPathname combines it with the Windows directory.
		/// </summary>
		private string _ServerPolicyFileName = @"ObnoTraServerPolicyV4.xml";

		public ServerPolicyManager(bool bReadOnly) : base("LANBakServerPolicy", bReadOnly)
		{
			// A missing or whitespace-only InstanceName keeps the base name; the value is trimmed
			// before use, so " B " and "B" give the same file.
			if (System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null && System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
			{
				// GetFileNameWithoutExtension drops ".xml", then "_" and the instance name are
				// appended and ".xml" is put back.
				_ServerPolicyFileName = System.IO.Path.GetFileNameWithoutExtension(_ServerPolicyFileName) + "_" + System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim() + ".xml";
			}
			// Gives the base class the shared static m_Policy array as its definitions; every
			// instance refers to that same array.
			m_Properties = m_Policy;
		}

        /// <summary>
        /// Same setup as the one-argument constructor, plus bLocal, which decides whether Data Path
        /// and Group Name (LAN) can be edited.
        /// </summary>
        public ServerPolicyManager(bool bReadOnly, bool bLocal) : base("LANBakServerPolicy", bReadOnly)
		{
			if (System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null && System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
			{
				_ServerPolicyFileName = System.IO.Path.GetFileNameWithoutExtension(_ServerPolicyFileName) + "_" + System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim() + ".xml";
			}
			m_Properties = m_Policy;
			m_bLocal = bLocal;
		}

		//
		// Static Members
		//

		public static string ServerPolicyFileName
		{
			get 
			{
				// Reads the configuration again on each call and needs no instance, so it gives
				// the same name an object's constructor computed as long as the setting has not
				// changed.
				string szServerPolicyFileName = ServerPolicyManager._baseServerPolicyFileName;

				if (System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null && System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
				{
					szServerPolicyFileName = System.IO.Path.GetFileNameWithoutExtension(ServerPolicyManager._baseServerPolicyFileName) + "_" + System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim() + ".xml";
				}
				return szServerPolicyFileName;
			}
		}

        /// <summary>
        /// Each entry has the XML element key, a display label and, for ranges, minimum, maximum
        /// and default; for example MinFreeDiskSpaceMB allows 500 to 500000 with default 1000. The
        /// labels are the same strings GetPropertyBag uses as property names.
        /// </summary>
        private static Policy[] m_Policy = new Policy[] {
			new PolicyString("DataPath", "Data Path", ""),
			new PolicyRange("MinFreeDiskSpaceMB", "Minimum Free Disk Space to Maintain (MB)", 500, 500000, 1000),
			new PolicyRange("MinDiscardMB", "Minimum MB to Discard each Cycle", 100, 500000, 200),
			new PolicyRange("MaxRTVersions", "Maximum Real-Time Versions to Keep", 1, 10, 2),
			new PolicyString("NotificationTo", "Notification 'To' Addresses", "person@mycompany.com; another@mycompany.com"),
			new PolicyString("NotificationFrom", "Notification 'From' Address", "servername.server.lanbak@mycompany.com"),
			new PolicyString("SMTPServer", "SMTP Server (optional)", ""),
			new PolicyRange("MaxEventAgeWeeks", "Number of Weeks to Keep Report Events", 1, 52, 4),
			new PolicyString("LBNetworkNameLAN", "Group Name (LAN)", ""),
			new PolicyRange("MaxNumberOfScheduledBackupSetsPerClient", "Maximum Scheduled Backup Sets per Client", 0, 100, 7),
			new PolicyRange("MaxAgeWeeksScheduledBackupSets", "Maximum Age of any Single Scheduled Backup Set (weeks)", 0, 52, 0),
			new PolicyRange("MaxNumberOfOnDemandBackupSetsPerClient", "Maximum On-Demand Backup Sets per Client", 0, 100, 0),
			new PolicyRange("MaxAgeWeeksOnDemandBackupSets", "Maximum Age of any Single On-Demand Backup Set (weeks)", 0, 52, 2),
			new PolicyBool("AllowRemoteManagement", "Allow Remote Management from ObnoTra.com", true)
		};

		//
		// Member functions
		//

		protected override void CreatePolicyDef()
		{
		}

        /// <summary>
        /// Passes the per-instance path to the inherited LoadFromFile; Save writes back to the same
        /// path.
        /// </summary>
        public void Load()
		{
			LoadFromFile(PolicyPathname);
		}

        public void Save()
		{
			WriteToFile(PolicyPathname);
		}

		public string PolicyPathname
		{
            // With windir "C:\Windows" and instance "B", this gives
            // "C:\Windows\ObnoTraServerPolicyV4_B.xml".
            get { return Path.Combine(Environment.GetEnvironmentVariable("windir"), _ServerPolicyFileName); }
		}

        /// <summary>
        /// Type converter attached to the Data Path property so the editor offers a list of
        /// drive-based folders.
        /// </summary>
        public class FileNameConverter : StringConverter
		{
			// Indicates this converter provides a list of standard values.
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}


            public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				// The list is rebuilt on every call, so a drive attached after the object was
				// created still appears.
				ArrayList objAssemblyCollection = GetAvailableBackupDrives();
                return new TypeConverter.StandardValuesCollection(objAssemblyCollection.ToArray());
			}


			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				// False makes the list a set of suggestions only; any other typed path is still
				// accepted.
				return false;
			}

			private ArrayList GetAvailableBackupDrives()
			{
				ArrayList objAssemblyCollection = new ArrayList();

				try
				{
					// Roots come back in the form "C:\".
					string [] szDriveArr = Directory.GetLogicalDrives();

					foreach(string szDrive in szDriveArr)
					{
						string szDrc;

						// A root containing a backslash loses its last character, so "C:\" becomes
						// "C:"; the full root is still what GetDriveType receives.
						if (szDrive.IndexOf("\\") != -1)
						{
							szDrc = szDrive.Substring(0, (szDrive.Length-1));
						}
						else
						{
							szDrc = szDrive;
						}
						// Check if it's a fixed or removable drive first
						uint nType = Win32.GetDriveType(szDrive);
						// Only drives that Windows reports as fixed (3) or removable (2) are
						// offered; network, optical and other types are left out.
						if (nType == Win32.DRIVE_FIXED || nType == Win32.DRIVE_REMOVABLE)
						{
							// The exact text "A:" is skipped; the comparison is case-sensitive.
							if (szDrc != "A:")
							{
								// With instance "B" on drive D this adds "D:\RS4-B"; with no
								// instance it adds "D:\RS4". The folder suffix uses a hyphen,
								// while the policy file name uses an underscore.
								string szRS = @"\RS4";
								if (ServerInstanceInfo.InstanceName != "")
								{
									szRS = szRS + "-" + ServerInstanceInfo.InstanceName;
								}
								objAssemblyCollection.Add(szDrc + szRS);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// An exception stops the loop, and the drives already added are still
					// returned.
					Console.WriteLine(ex.Message.ToString());
				}
				return objAssemblyCollection;
			}

            /// <summary>
            /// Platform invoke wrapper for the Kernel32 GetDriveType call, with the two drive-type
            /// codes the filter above compares against.
            /// </summary>
            private class Win32
            {
                public const uint DRIVE_REMOVABLE = 2;
                public const uint DRIVE_FIXED = 3;

                [DllImport("Kernel32.dll",EntryPoint="GetDriveType")]
                public static extern uint GetDriveType(string szRootPath);
            }
		}

        /// <summary>
        /// Clears and repopulates m_PropertyTable on every call, then returns that same table
        /// object.
        /// </summary>
        public override PropertyBag GetPropertyBag()
        {
            try
            {
                System.Reflection.Assembly _assembly;
                _assembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Resources.ResourceManager _resourceManager;
                // Descriptions are looked up by key from the "WelbeTix.Resource1" resources;
                // GetString returns null for a missing key.
                _resourceManager = new System.Resources.ResourceManager("WelbeTix.Resource1", System.Reflection.Assembly.GetExecutingAssembly());

                m_PropertyTable.ResetProperties();
                // Attaching FileNameConverter is what gives Data Path its drive suggestions.
                PropertySpec prop = new PropertySpec("Data Path", typeof(string), "Backup Set", _resourceManager.GetString("Desc_Data_Path"), false, "string", typeof(FileNameConverter));
				// Outside local mode the property carries ReadOnlyAttribute.Yes so it cannot be
				// edited; Group Name (LAN) below gets the same treatment.
				if (!m_bLocal)
				{
					Attribute[] attrs = {ReadOnlyAttribute.Yes};
					prop.Attributes = attrs;
				}
				m_PropertyTable.Properties.Add(prop);
                m_PropertyTable.Properties.Add(new PropertySpec("Minimum Free Disk Space to Maintain (MB)", "System.Int32", "Backup Set", _resourceManager.GetString("Desc_Minimum Free_Disk_Space_to_Maintain"), false));
                m_PropertyTable.Properties.Add(new PropertySpec("Minimum MB to Discard each Cycle", "System.Int32", "Backup Set", _resourceManager.GetString("Desc_Minimum_MB_to_Discard_each_Cycle"), false));
                m_PropertyTable.Properties.Add(new PropertySpec("Maximum Real-Time Versions to Keep", "System.Int32", "Backup Set", _resourceManager.GetString("Desc_Maximum_Real_Time_Versions_to_Keep"), false));

                m_PropertyTable.Properties.Add(new PropertySpec("Maximum Scheduled Backup Sets per Client", "System.Int32", "Backup Sets (Scheduled)", _resourceManager.GetString("Desc_MaxNumberOfScheduledBackupSetsPerClient"), false));
                m_PropertyTable.Properties.Add(new PropertySpec("Maximum Age of any Single Scheduled Backup Set (weeks)", "System.Int32", "Backup Sets (Scheduled)", _resourceManager.GetString("Desc_MaxAgeWeeksScheduledBackupSets"), false));
                m_PropertyTable.Properties.Add(new PropertySpec("Maximum On-Demand Backup Sets per Client", "System.Int32", "Backup Sets (On-Demand)", _resourceManager.GetString("Desc_MaxNumberOfOnDemandBackupSetsPerClient"), false));
                m_PropertyTable.Properties.Add(new PropertySpec("Maximum Age of any Single On-Demand Backup Set (weeks)", "System.Int32", "Backup Sets (On-Demand)", _resourceManager.GetString("Desc_MaxAgeWeeksOnDemandBackupSets"), false));

                m_PropertyTable.Properties.Add(new PropertySpec("Notification 'To' Addresses", typeof(string), "Notifications", _resourceManager.GetString("Desc_Notification_To_Addresses"), false));
                m_PropertyTable.Properties.Add(new PropertySpec("Notification 'From' Address", typeof(string), "Notifications", _resourceManager.GetString("Desc_Notification_From_Address"), false));
                m_PropertyTable.Properties.Add(new PropertySpec("SMTP Server (optional)", typeof(string), "Notifications", _resourceManager.GetString("Desc_SMTP_Server_(optional)"), false));
				prop = new PropertySpec("Group Name (LAN)", typeof(string), "General", _resourceManager.GetString("Desc_LANBak_Group_Name"), false);
                if (!m_bLocal)
                {
                    Attribute[] attrs = { ReadOnlyAttribute.Yes };
                    prop.Attributes = attrs;
                }
				m_PropertyTable.Properties.Add(prop);
                m_PropertyTable.Properties.Add(new PropertySpec("Number of Weeks to Keep Report Events", "System.Int32", "Events & Reports", _resourceManager.GetString("Number_of_Weeks_to_Keep_Report_Events"), false));

                prop = new PropertySpec("Allow Remote Management from ObnoTra.com", "System.Boolean", "Remote Management", _resourceManager.GetString("Desc_Allow_Remote_Management"), true);
				m_PropertyTable.Properties.Add(prop);

                XmlNode Node;

                // Element paths use the policy keys from m_Policy such as DataPath, while the
                // table is indexed by the display labels.
                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:DataPath");
                // When the table reports this property as changed, its value is set to an empty
                // string instead of the node's text; the same pattern repeats for every property
                // below.
                if (m_PropertyTable.HasPropChanged("Data Path"))
                    m_PropertyTable["Data Path"] = "";
                else
                    m_PropertyTable["Data Path"] = Node.InnerText;

                // Numeric settings pass through Convert.ToInt32, so non-numeric text throws
                // FormatException and the handler below leaves the remaining properties unfilled.
                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MinFreeDiskSpaceMB");
                if (m_PropertyTable.HasPropChanged("Minimum Free Disk Space to Maintain (MB)"))
                    m_PropertyTable["Minimum Free Disk Space to Maintain (MB)"] = "";
                else
                    m_PropertyTable["Minimum Free Disk Space to Maintain (MB)"] = Convert.ToInt32(Node.InnerText);

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MinDiscardMB");
                if (m_PropertyTable.HasPropChanged("Minimum MB to Discard each Cycle"))
                    m_PropertyTable["Minimum MB to Discard each Cycle"] = "";
                else
                    m_PropertyTable["Minimum MB to Discard each Cycle"] = Convert.ToInt32(Node.InnerText);

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxRTVersions");
                if (m_PropertyTable.HasPropChanged("Maximum Real-Time Versions to Keep"))
                    m_PropertyTable["Maximum Real-Time Versions to Keep"] = "";
                else
                    m_PropertyTable["Maximum Real-Time Versions to Keep"] = Convert.ToInt32(Node.InnerText);

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxNumberOfScheduledBackupSetsPerClient");
                if (m_PropertyTable.HasPropChanged("Maximum Scheduled Backup Sets per Client"))
                    m_PropertyTable["Maximum Scheduled Backup Sets per Client"] = "";
                else
                    m_PropertyTable["Maximum Scheduled Backup Sets per Client"] = Convert.ToInt32(Node.InnerText);

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxAgeWeeksScheduledBackupSets");
                if (m_PropertyTable.HasPropChanged("Maximum Age of any Single Scheduled Backup Set (weeks)"))
                    m_PropertyTable["Maximum Age of any Single Scheduled Backup Set (weeks)"] = "";
                else
                    m_PropertyTable["Maximum Age of any Single Scheduled Backup Set (weeks)"] = Convert.ToInt32(Node.InnerText);

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxNumberOfOnDemandBackupSetsPerClient");
                if (m_PropertyTable.HasPropChanged("Maximum On-Demand Backup Sets per Client"))
                    m_PropertyTable["Maximum On-Demand Backup Sets per Client"] = "";
                else
                    m_PropertyTable["Maximum On-Demand Backup Sets per Client"] = Convert.ToInt32(Node.InnerText);

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxAgeWeeksOnDemandBackupSets");
                if (m_PropertyTable.HasPropChanged("Maximum Age of any Single On-Demand Backup Set (weeks)"))
                    m_PropertyTable["Maximum Age of any Single On-Demand Backup Set (weeks)"] = "";
                else
                    m_PropertyTable["Maximum Age of any Single On-Demand Backup Set (weeks)"] = Convert.ToInt32(Node.InnerText);

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:NotificationTo");
                if (m_PropertyTable.HasPropChanged("Notification 'To' Addresses"))
                    m_PropertyTable["Notification 'To' Addresses"] = "";
                else
                    m_PropertyTable["Notification 'To' Addresses"] = Node.InnerText;

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:NotificationFrom");
                if (m_PropertyTable.HasPropChanged("Notification 'From' Address"))
                    m_PropertyTable["Notification 'From' Address"] = "";
                else
                    m_PropertyTable["Notification 'From' Address"] = Node.InnerText;

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:SMTPServer");
                if (m_PropertyTable.HasPropChanged("SMTP Server (optional)"))
                    m_PropertyTable["SMTP Server (optional)"] = "";
                else
                    m_PropertyTable["SMTP Server (optional)"] = Node.InnerText;

                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:LBNetworkNameLAN");
				if (m_PropertyTable.HasPropChanged("Group Name (LAN)"))
					m_PropertyTable["Group Name (LAN)"] = "";
				else
					m_PropertyTable["Group Name (LAN)"] = Node.InnerText;
					               
                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:MaxEventAgeWeeks");
                if (m_PropertyTable.HasPropChanged("Number of Weeks to Keep Report Events"))
                    m_PropertyTable["Number of Weeks to Keep Report Events"] = "";
                else
                    m_PropertyTable["Number of Weeks to Keep Report Events"] = Convert.ToInt32(Node.InnerText);

                // Convert.ToBoolean accepts "True" or "False" in any case and throws on any other
                // text.
                Node = SelectSingleNode("/x:" + m_szPolicyName + "/x:AllowRemoteManagement");
                if (m_PropertyTable.HasPropChanged("Allow Remote Management from ObnoTra.com"))
                    m_PropertyTable["Allow Remote Management from ObnoTra.com"] = "";
                else
                    m_PropertyTable["Allow Remote Management from ObnoTra.com"] = Convert.ToBoolean(Node.InnerText);

                // Change tracking is cleared once all values are filled; the catch block clears it
                // too, so both paths return with tracking reset.
                m_PropertyTable.ResetChangeTracking();
            }
            catch (Exception ex)
            {
                // A missing element makes Node null and the InnerText access throw, which also
                // lands here; values filled before the failure stay in the table.
                System.Console.WriteLine(ex.ToString());
                m_PropertyTable.ResetChangeTracking();
            }
            return m_PropertyTable; 
        }
    }
}

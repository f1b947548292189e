using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Collections;
using System.Web.Services.Description;

using Telerik.WinControls.UI;
using Telerik.WinControls.Data;
using Telerik.WinControls.Layouts;


namespace SysaRia
{
	public class ClientDataParser
	{
		public ClientDataParser()
		{
			Init();
		}

		/// <summary>
		/// Read only property indicating data has changed because of client policy errors
		/// </summary>
		public bool Changed
		{
			get { return m_bChanged; }
		}

		//
		// Protected
		//

		/// <summary>
		/// Reset all variables for a new parse
		/// </summary>
		protected void Init()
		{
			try
			{
				// Lets set up a namespace manager
				m_nsmgr = new XmlNamespaceManager(m_doc.NameTable);
				// Every XPath query below uses the "x" prefix, so lookups fail without this
				// mapping.
				m_nsmgr.AddNamespace("x", "http://www.ixranix.com");
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Determine if the passed client policy would result in this client being updated to show additional OIDs to be managed
		/// </summary>
		private bool CanAddNode(BaseTreeNode baseClientsNode, string szName, string szPolicy, ref ClientTreeNode otherNode)
		{
			// Lets see if this root node already has a node with the same name
			otherNode = (ClientTreeNode)((BaseTreeNode)baseClientsNode.Parent).GetNamedNode(BaseTreeNode.TREENODE_TYPE.TNT_CLIENT, szName);
			// Only the category root's parent is searched by name, so a duplicate can be found in
			// any of the sibling category roots (workstations, restore only, file servers).
			if (otherNode == null) return true; // Not here, so this client should be OK.

			Boolean bReturn = false;
			WelbeTix.ClientPolicyManager existPolicyMan = new WelbeTix.ClientPolicyManager(true);
			WelbeTix.ClientPolicyManager newPolicyMan = new WelbeTix.ClientPolicyManager(true);

			try
			{
				existPolicyMan.LoadFromString(otherNode.Policy);
				newPolicyMan.LoadFromString(szPolicy);
			}
			catch
			{
				return false;
			}

			Boolean bUpdate = false;
			// Compare results other than 0, -1 and 1 leave bUpdate false, so only a strictly
			// larger new policy replaces the existing node.
			int r = newPolicyMan.Compare(existPolicyMan);
			switch (r)
			{
				case 0:		// Equal
					bUpdate = false;
					break;
				case -1:	// Less
					bUpdate = false;
					break;
				case 1:		// More
					bUpdate = true;
					break;
			}

			// If we have a policy that makes the policies to be displayed more (bUpdate is true) or
			//	the same for multiple OIDs (bUpdate is false), then we ignore the second (other)
			// else we remove the other
			if (bUpdate == true)
			{
				// Lets prune the tree of the 'other' overriden client
				BaseTreeNode prunedFolder = (BaseTreeNode)otherNode.Parent;
				otherNode.Remove();
				// Walks up from the removed client's folder, deleting each folder left empty, and
				// stops at the first folder that still has children or at the category root, which
				// is never removed.
				while (!prunedFolder.Equals(baseClientsNode) && !baseClientsNode.Parent.Equals(prunedFolder.Parent))
				{
					// Remove this pruned folder, if there are no children - we know it does not.
					if (prunedFolder.Nodes.Count != 0) break;

					BaseTreeNode nodeFolder = prunedFolder;
					prunedFolder = (BaseTreeNode)prunedFolder.Parent;
					nodeFolder.Remove();
				}

				// Ensure the remaining children of the root node are enumerated the correct way
				prunedFolder.RemapFolderContents();

				bReturn = true;
			}

			return bReturn;
		}

		/// <summary>
		/// Parse a LST file and produce updated TREENODE_TYPE.TNT_CLIENT_ROOT contents
		/// </summary>
		/// <param name="baseWorkstationsNode">BaseTreeNode root for all workstation tree nodes to be added</param>
		/// <param name="baseRestoreOnlyWorkstationsNode">BaseTreeNode root for all restore only tree nodes to be added</param>
		/// <param name="baseFileServersNode">BaseTreeNode root for all file server tree nodes to be added</param>
		/// <param name="szData">Raw string with XML text containing root of old and new style LST files</param>
		public void Parse(BaseTreeNode baseWorkstationsNode, BaseTreeNode baseRestoreOnlyWorkstationsNode, BaseTreeNode baseFileServersNode, string szData, string ipOrName)
		{
			// Reset data changed field
			m_bChanged = false;

			// Load the data as an XmlDocument
			LoadFromString(szData);
			// Init must follow the load so the namespace manager is built on the document's
			// current name table.
			Init();
			
			// Grab the root node with all of the clients
			XmlNode nodeObjects = m_doc.SelectSingleNode("x:objects", m_nsmgr);
			if (nodeObjects == null) return;	// No node, or no objects

			// Now see if we have a server attribute
			XmlAttribute xattrServer = (XmlAttribute)(nodeObjects.Attributes["server", "http://www.ixranix.com"]);
			// Old style lists without a server attribute produce no nodes and leave the tree
			// untouched.
			if (xattrServer == null) return;	// No server means this is an old style LST file
			string szServer = xattrServer.InnerText;


			WelbeTix.ClientPolicyManager policyMan = new WelbeTix.ClientPolicyManager(false);
			// Retrieve all the x:object nodes
			XmlNodeList nodes = m_doc.SelectNodes("/x:objects/x:object", m_nsmgr);
			foreach (XmlNode node in nodes)
			{
				// Lets get the various parts of this client object.
				nodeObjects = node.SelectSingleNode("x:oParentPath", m_nsmgr);
				if (nodeObjects == null) continue;
				string szParentPath = nodeObjects.InnerText;

				nodeObjects = node.SelectSingleNode("x:oid", m_nsmgr);
				if (nodeObjects == null) continue;
				// Int32.Parse throws on a non-numeric OID, which aborts the entire parse rather
				// than skipping the object.
				Int32 iOID = Int32.Parse(nodeObjects.InnerText);	// Should throw if can't parse

				nodeObjects = node.SelectSingleNode("x:oPolicy", m_nsmgr);
				if (nodeObjects == null) continue;
				string szPolicy = nodeObjects.InnerText;

				nodeObjects = node.SelectSingleNode("x:oName", m_nsmgr);
				if (nodeObjects == null) continue;
				string szName = nodeObjects.InnerText;

				// Lets check the validity of the policy before proceeding.  Ask the user what to do
				Boolean bWarnedBadPolicy = false;
				try
				{
					policyMan.LoadFromString(szPolicy);
				}
				catch (Exception e)
				{
					// Find the position of the GUID for no other reason then to pretify the
					//	error message strings.  It would look bad if it did not reference the
					//	GUID so the 36 below is the length of the ToString("B") portion.
					int iRealNameLength = szName.Length - 36 - 1;
					string szRealName = "Client Name NOT Found!";
					if (iRealNameLength > 0) szRealName = szName.Substring(0, iRealNameLength);
						
					// Tell the user of the exception and ask him how he wants to handle it.
					InfoDlg errorDlg = new InfoDlg();
					
					errorDlg.StartPosition = FormStartPosition.CenterParent;
					errorDlg.Message = "There appears to be a problem with the policy for "+szRealName+"\r\n\r\n'"+e.Message+"'\r\n\r\nDo you wish to create a default policy for this computer?";
					errorDlg.CheckBoxText = "Do this for any remaining policy errors.";
					DialogResult dlgRes = DialogResult.Cancel;

					// The flag is static, so ticking the checkbox suppresses the dialog for every
					// later parse in this process, and each suppressed error takes the default
					// policy as if OK were chosen.
					if (m_bWarnAboutPolicyErrors)
					{
						dlgRes = errorDlg.ShowDialog();
						m_bWarnAboutPolicyErrors = !errorDlg.IsChecked;
					}
					else
						dlgRes = System.Windows.Forms.DialogResult.OK;

					// Cancel stops the whole loop, not just this client, so no remaining objects
					// in the list are added.
					if (dlgRes == DialogResult.Cancel)
					{
						// We know we don't want this client added, return.
						break;
					}
					else if (dlgRes == DialogResult.OK)
					{
						// Load default!
						policyMan.CreateDefaultPolicy();
						
						// Ensure this policy gets saved since we just changed it...
						szPolicy = policyMan.AsString();
						m_bChanged = true;
						// We warned about bad policies to the user - tell ourselves so s/he gets marked modified.
						bWarnedBadPolicy = true;
					}
				}

				// Lets decide which client folder should be the target node
				BaseTreeNode baseNode = null;

				// After a load failure with a dialog result other than OK or Cancel, policyMan
				// still holds the previous client's policy, and that is what the folder choice and
				// flags below read.
				if (!policyMan.BackupEnabled)
				{
					// This may be a 'restore only' client or 
					// It could be a file server with a backup kit  Either way, do not 
					//	allow backups to it
					baseNode = baseRestoreOnlyWorkstationsNode;
				}
				else
				{
					// Backup is allowed
					if (policyMan.ClientType != null && policyMan.ClientType == "FileServer")
					{
						baseNode = baseFileServersNode;
					}
					else
					{
						// Default is regular workstation
						baseNode = baseWorkstationsNode;
					}
				}

				// Make sure we're not going to add a duplicate server under the tree of the server
				ClientTreeNode existingNode = null;

				// CanAddNode returns false both when the duplicate's policy does not show more
				// than the existing one and when either policy fails to load; in both cases the
				// OID is recorded against the existing node instead of creating a new one.
				if (CanAddNode(baseNode, szName, szPolicy, ref existingNode))
				{
					// Looks like we're proceeding - make sure the parent path exists
					ClientTreeNode newClientNode = new ClientTreeNode(szName);

					// Ensure any caching that may have already happened is not lost
					if (existingNode != null)
					{
						// Copies cached data from the node being replaced so it survives the swap;
						// CanAddNode has already removed existingNode from the tree.
						newClientNode.CloneSharedData(existingNode);
						// Ensure any modifies that may have been set previously are not lost by
						//	blindly setting the modified flag.
						// Also if we marked this client as modified because it had a bad policy
						//	we need to flag it as such.
						newClientNode.Modified = existingNode.Modified;
					}
					else
						newClientNode.Modified = bWarnedBadPolicy;

					newClientNode.m_tntType = BaseTreeNode.TREENODE_TYPE.TNT_CLIENT;
					newClientNode.ParentPath = szParentPath;
					newClientNode.Policy = szPolicy;
					newClientNode.AddOID(ipOrName, iOID);
					newClientNode.RestoreOnly = !policyMan.BackupEnabled;
					newClientNode.FileServer = (policyMan.ClientType == "FileServer");

					if (newClientNode.RestoreOnly)
					{
						newClientNode.ImageIndex = 15;
					}
					else if (newClientNode.FileServer)
					{
						newClientNode.ImageIndex = 18;
					}
					else
					{
						newClientNode.ImageIndex = 12;
					}

					BaseTreeNode newPath = null;
					// An empty parent path places the client directly under the category root.
					CreateFolderPath(baseNode, szParentPath, out newPath);
					newPath.Nodes.Add(newClientNode);
					ClientFileFolderEntry fileEntry = new ClientFileFolderEntry(newPath, newClientNode);
					fileEntry.m_szName = newClientNode.Text;
					newPath.m_alFolderContents.Add(fileEntry);

					// clients have no icon - create a blank BaseTreeNode so we get a '+'.
					BaseTreeNode fauxNode = new BaseTreeNode("");
					// The blank child exists only so the tree shows an expand marker for the
					// client.
					newClientNode.Nodes.Add(fauxNode);
				}
				else
				{
					// The client is already shown - record this OID against it
					if (existingNode != null)
						existingNode.AddOID(ipOrName, iOID);
					// A bad policy marks the existing node modified; a Modified flag set earlier
					// is kept.
					if (existingNode != null && bWarnedBadPolicy)
						existingNode.Modified = true;
				}
			}
		}

		/// <summary>
		/// Create a path in the tree based on the passed string
		/// </summary>
		/// <param name="startNode">Base node from which to create the path</param>
		/// <param name="szPath">Path with folder names formatted with \\ as separators</param>
		/// <param name="parentMachineNode">Receives node at very end of path created - or NULL if something went wrong.</param>
		private void CreateFolderPath(BaseTreeNode startNode, string szPath, out BaseTreeNode parentMachineNode)
		{
			// A null path throws here; only an empty string means the root.
			if (szPath.Length == 0)
			{
				// empty string, this node is the system node.
				parentMachineNode = startNode;
				return;
			}

			// Null out in case something goes wrong.
			parentMachineNode = null;

			BaseTreeNode node = startNode;
			char[] cSep = { '\\' };
			// Consecutive or trailing separators yield empty names, which create folders with
			// empty text.
			string[] aszPath = szPath.Split(cSep);

			// For each name in the aszPath make sure an appropriate child exists
			//	at each node.  If the child does not exist, create it.
			foreach(string szName in aszPath)
			{
				Boolean bFound = false;
				foreach(BaseTreeNode childNode in node.Nodes)
				{
					BaseTreeNode childBTN = childNode;
					if (childBTN.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_CLIENT_OBJECT_FOLDER &&
						String.Compare(childBTN.Text, szName, true) == 0)
					{
						// Found folder - select this one and look at next name
						node = childBTN;
						bFound = true;
						break;
					}
				}

				if (!bFound)
				{
					// Create a corresponding node.
					BaseTreeNode newNode = new BaseTreeNode(szName);
					newNode.m_tntType = BaseTreeNode.TREENODE_TYPE.TNT_CLIENT_OBJECT_FOLDER;
					// New folders are marked populated so they are not treated as needing a later
					// load.
					newNode.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_POPULATED;
					newNode.ImageIndex = 6;

					ClientGroupFileFolderEntry tfe = new ClientGroupFileFolderEntry(node, newNode);
					tfe.m_szName = newNode.Text;
					node.m_alFolderContents.Add(tfe);

					// Add it
					node.Nodes.Add(newNode);

					// Wind to this node
					node = newNode;
				}
			}

			// Set the return value
			parentMachineNode = node;
		}

		/// <summary>
		/// Set the node to be equivelant to the passed string
		/// </summary>
		/// <param name="szXML">String variable containing raw XML text</param>
		private void LoadFromString(string szXML)
		{
			StringReader stringreader = null;
			XmlTextReader xmlreader = null;
			try
			{
				stringreader = new StringReader(szXML);
				xmlreader = new XmlTextReader(stringreader);
				// With no resolver, external entities and DTDs are not fetched while loading.
				xmlreader.XmlResolver = null;
				m_doc.Load(xmlreader);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (xmlreader != null) xmlreader.Close();
				if (stringreader != null) stringreader.Close();
			}
		}

		//
		// Protected data members
		//
		protected XmlDocument m_doc = new XmlDocument();
		protected XmlNamespaceManager m_nsmgr;
		protected Boolean m_bChanged;
		/// <summary>
		/// Shared by all parser instances for the process lifetime.
		/// </summary>
		static private Boolean m_bWarnAboutPolicyErrors = true;
	}

	// 
	//	Different types of items for the list view dialog.
	// 

	#region ClientCheckerDlgListViewItem
	internal class ClientCheckerDlgListViewItem : ListViewDataItem
	{
		public LorneNex.LBStats Stats
		{
			set;
			get;
		}

		public ClientCheckerDlgListViewItem(string[] szSubItems, int iImageIndex, LorneNex.LBStats stats)
			: base(szSubItems[0], szSubItems)
		{
			ImageIndex = iImageIndex;
			Stats = stats;
		}
	}
	#endregion

	#region ClientCheckerDlgListViewSorter
	internal class ClientCheckerDlgListViewSorter : IComparer<ListViewDataItem>
	{
		public ClientCheckerDlgListViewSorter(RadListViewElement listViewElement)
		{
			ObjectCompare = new System.Collections.CaseInsensitiveComparer();
			_listViewElement = listViewElement;
		}

		System.Collections.CaseInsensitiveComparer ObjectCompare;
		RadListViewElement _listViewElement;

		#region IComparer<ListViewDataItem> Members

		public int Compare(ListViewDataItem x, ListViewDataItem y)
		{
			int intReturn = 0;

			// Only single-column sorts are ordered; with zero or several descriptors every pair
			// compares equal.
			if (_listViewElement.SortDescriptors.Count == 1)
			{
				SortDescriptor sortDescriptor = _listViewElement.SortDescriptors[0];

				if (sortDescriptor.PropertyName == "Column 2")	// Latest Schedule
				{
					ClientCheckerDlgListViewItem xx = (ClientCheckerDlgListViewItem)x;
					ClientCheckerDlgListViewItem yy = (ClientCheckerDlgListViewItem)y;

					DateTime xDate;
					if (xx.Stats.GetStat("LatestScheduledSetDate") != null)
						xDate = (DateTime)xx.Stats.GetStat("LatestScheduledSetDate");
					else
						xDate = DateTime.MinValue;

					DateTime yDate;
					if (yy.Stats.GetStat("LatestScheduledSetDate") != null)
						yDate = (DateTime)yy.Stats.GetStat("LatestScheduledSetDate");
					else
						yDate = DateTime.MinValue;

					if (xDate < yDate)
						intReturn = -1;
					else if (xDate > yDate)
						intReturn = 1;
					else
						intReturn = 0;
				}
				else if (sortDescriptor.PropertyName == "Column 3")	// Latest backup size
				{
					ClientCheckerDlgListViewItem xx = (ClientCheckerDlgListViewItem)x;
					ClientCheckerDlgListViewItem yy = (ClientCheckerDlgListViewItem)y;

					Int64 xSize;
					if (xx.Stats.GetStat("LatestScheduledSetSize") != null)
						xSize = Convert.ToInt64(xx.Stats.GetStat("LatestScheduledSetSize"));
					else
						xSize = Int64.MinValue;

					Int64 ySize;
					if (yy.Stats.GetStat("LatestScheduledSetSize") != null)
						ySize = Convert.ToInt64(yy.Stats.GetStat("LatestScheduledSetSize"));
					else
						ySize = Int64.MinValue;

					if (xSize < ySize)
						intReturn = -1;
					else if (xSize > ySize)
						intReturn = 1;
					else
						intReturn = 0;
				}
				else if (sortDescriptor.PropertyName == "Column 4")	// Latest backup files
				{
					ClientCheckerDlgListViewItem xx = (ClientCheckerDlgListViewItem)x;
					ClientCheckerDlgListViewItem yy = (ClientCheckerDlgListViewItem)y;

					Int64 xCount;
					if (xx.Stats.GetStat("LatestScheduledSetTotalFiles") != null)
						xCount = Convert.ToInt64(xx.Stats.GetStat("LatestScheduledSetTotalFiles"));
					else
						xCount = Int64.MinValue;

					Int64 yCount;
					if (yy.Stats.GetStat("LatestScheduledSetTotalFiles") != null)
						yCount = Convert.ToInt64(yy.Stats.GetStat("LatestScheduledSetTotalFiles"));
					else
						yCount = Int64.MinValue;

					if (xCount < yCount)
						intReturn = -1;
					else if (xCount > yCount)
						intReturn = 1;
					else
						intReturn = 0;
				}
				else if (sortDescriptor.PropertyName == "Column 5")	// Latest backup warnings
				{
					ClientCheckerDlgListViewItem xx = (ClientCheckerDlgListViewItem)x;
					ClientCheckerDlgListViewItem yy = (ClientCheckerDlgListViewItem)y;

					Int64 xCount;
					if (xx.Stats.GetStat("LatestScheduledSetTotalWarnings") != null)
						xCount = Convert.ToInt64(xx.Stats.GetStat("LatestScheduledSetTotalWarnings"));
					else
						xCount = Int64.MinValue;

					Int64 yCount;
					if (yy.Stats.GetStat("LatestScheduledSetTotalWarnings") != null)
						yCount = Convert.ToInt64(yy.Stats.GetStat("LatestScheduledSetTotalWarnings"));
					else
						yCount = Int64.MinValue;

					if (xCount < yCount)
						intReturn = -1;
					else if (xCount > yCount)
						intReturn = 1;
					else
						intReturn = 0;
				}
				else
				{
					// Other columns compare their displayed text case-insensitively, so numbers
					// there sort as text, e.g. "10" before "9".
					intReturn = ObjectCompare.Compare(x[sortDescriptor.PropertyName].ToString(), y[sortDescriptor.PropertyName].ToString());
				}

				// Descending order is produced by negating the ascending result.
				if (sortDescriptor.Direction == System.ComponentModel.ListSortDirection.Descending)
					intReturn *= -1;
			}

			return intReturn;
		}

		#endregion
	}
	#endregion
}

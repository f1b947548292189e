using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace SysaRia
{
    /// <summary>
    /// This is the base class for tree nodes used in the LB Explorer tree control.
    /// </summary>
    public class BaseTreeNode : Telerik.WinControls.UI.RadTreeNode
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BaseTreeNode()
        {
        }

        /// <summary>
        /// This is the constructor for a typed node.
        /// </summary>
        protected BaseTreeNode(TREENODE_TYPE type)
            : base()
        {
            // Only the typed constructor sets the type. The other constructors keep the field
            // default of TNT_FOLDER.
            m_tntType = type;
        }

        /// <summary>
        /// This is the constructor for a node with a text value.
        /// </summary>
        /// <param name="szText"></param>
        public BaseTreeNode(string szText) : base()
        {
            Text = szText;
        }

        #endregion

        #region Properties

        public bool Modified
        {
            get { return m_bModified; }
            set { m_bModified = value; }
        }

        public TREENODE_TYPE Type
        {
            get { return m_tntType; }
            set { m_tntType = value; }
        }        

        #endregion

        #region Methods

        /// <summary>
        /// This method searches any folder contents (folder children) to see if an existing folder entry
        /// with the given name exists.  This is used to ensure that newer entries are only added to the folder
        /// if they are more recent (typically called when handling backup sets with potentially multiple copies
        /// of a file entry.)
        /// </summary>
        /// <param name="feType">The type of entry: file or directory.</param>
        /// <param name="szName">The leaf name of the entry.</param>
        /// <returns>BaseFolderEntry object if there is a match, null otherwise.</returns>
        public BaseFolderEntry FindExistingFolderEntry( BaseFolderEntry.FOLDER_ENTRY_TYPE feType, string szName )
        {
            // The list is created at declaration but is public, so it may have been replaced with
            // null.
            if (m_alFolderContents == null)
            {
                return null;
            }
            foreach (BaseFolderEntry fe in m_alFolderContents)
            {
                if (fe.EntryType == feType)
                {
                    // Names match case-insensitively and only the first match is returned, so
                    // duplicate names hide later entries.
                    if (String.Compare(fe.m_szName, szName, true) == 0)
                    {
                        return fe;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Subclasses override this to add a suffix to Text. A null result adds nothing when
        /// concatenated.
        /// </summary>
        protected virtual string getNameExtra()
        {
            return null;
        }

        public string GetFullDDSPath()
        {
            string szPath = "";
            bool bFirst = true;
            BaseTreeNode node = this;
            do
            {
                string szTempPath = szPath;
                szPath = node.Text;
                szPath += node.getNameExtra();
                if (!bFirst)
                {
                    // Only nodes after the first add a separator, so the path never ends in a
                    // backslash.
                    szPath += "\\";
                }
                szPath += szTempPath;
                if (node.m_tntType == TREENODE_TYPE.TNT_CLIENT)
                {
                    // A client node ends the walk and gets the "$ROOT\" prefix. Nodes above the
                    // client never appear in the path.
                    szPath = "$ROOT\\" + szPath;
                    break;
                }
                node = (BaseTreeNode)node.Parent;
                bFirst = false;
            }
            while (node != null);
            return szPath;
        }

        /// <summary>
        /// This marks this node and all its descendants as modified. It does not mark ancestors.
        /// </summary>
        public virtual void NodeChanged()
        {
            m_bModified = true;
            foreach (BaseTreeNode node in Nodes)
            {
                node.NodeChanged();
            }
        }

        public virtual string GetParentPath()
        {
            string szPath = "";
            bool bFirst = true;
            BaseTreeNode node = this;
            do
            {
                // The grouping node itself is left out, so the path is relative to the
                // workstations, restore-only or file-servers node.
                if (node.m_tntType == TREENODE_TYPE.TNT_WORKSTATIONS
                    || node.m_tntType == TREENODE_TYPE.TNT_RESTORE_ONLY_WORKSTATIONS
                    || node.m_tntType == TREENODE_TYPE.TNT_FILESERVERS)
                {
                    break;
                }
                string szTempPath = szPath;
                szPath = node.Text;
                // we need to add any extra stuff to the name...
                szPath += node.getNameExtra();
                if (!bFirst)
                {
                    szPath += "\\";
                }
                szPath += szTempPath;
                node = (BaseTreeNode)node.Parent;
                bFirst = false;
            }
            while (node != null);
            return szPath;
        }

        /// <summary>
        /// GetNamedNode compares against this, so a client is found only by its name plus its
        /// suffix.
        /// </summary>
        public string FullName
        {
            get
            {
                return Text + getNameExtra();
            }
        }

        /// <summary>
        /// The search starts at the parent, so this node never counts. Only the nearest ancestor of
        /// the type is tested, by its Text with a case-sensitive compare.
        /// </summary>
        public virtual bool IsChildOf(TREENODE_TYPE type, string szName)
        {
            BaseTreeNode node = (BaseTreeNode)Parent;
            if (node == null)
            {
                return false;
            }
            do
            {
                if (node.m_tntType == type)
                {
                    return (node.Text == szName);
                }
                node = (BaseTreeNode)node.Parent;
            }
            while (node != null);
            return false;
        }

        /// <summary>
        /// This finds descendants at any depth. ClientTreeNode overrides it to return false, so
        /// nodes below a client are never searched.
        /// </summary>
        public virtual bool IsChild(BaseTreeNode otherNode)
        {
            if (this.Nodes.Contains(otherNode))
            {
                return true;
            }
            foreach (BaseTreeNode node in this.Nodes)
            {
                if (node.IsChild(otherNode))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only descendants are checked, never this node itself.
        /// </summary>
        public virtual bool ContainsNodesOfType(TREENODE_TYPE type)
        {
            foreach (BaseTreeNode node in this.Nodes)
            {
                if (node.Type == type)
                {
                    return true;
                }
                else if (node.ContainsNodesOfType(type) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method returns the tree node of the given type and name, if it exists
        /// as a child of either this node or any of its sub-children.  Return null if
        /// not found.
        /// </summary>
        /// <param name="type">The node type you are interested in.</param>
        /// <param name="szName">The name of the node (inc separators..)</param>
        /// <returns>The node if found, null otherwise.</returns>
        public virtual BaseTreeNode GetNamedNode(TREENODE_TYPE type, string szName)
        {
			// The search is depth-first in child order and returns the first match. It compares
			// FullName case-sensitively.
			if (Type == type && this.FullName == szName) 
			{
			    return this;
			}
			else
			{
                foreach (BaseTreeNode node in this.Nodes)
                {
                    BaseTreeNode tempNode = node.GetNamedNode(type, szName);
                    if (tempNode != null)
                    {
                        return tempNode;
                    }
                }
            }
            // didnt find this node...
            return null;
        }

        /// <summary>
        /// This method recursively traverses the tree and renders the data as it finds it and if
        /// appropriate.  If bOnlyChanged is true then only changed sections of the tree are written to the file.  If bOnlyChanged is false
        /// then everything is rendered.  The method leafs out when it is passed the type that it should render on.. e.g., policies should
        /// be rendered from all nodes under servers, files and objects should not be rendered at all when passed the SERVERS type.  Each can be rendered
        /// at a specific level, always the correct one, withing the tree structure.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="szBackupServer"></param>
        /// <param name="bOnlyChanged"></param>
        /// <param name="xmlWriter"></param>
        public virtual void RenderData(TREENODE_TYPE type, string szBackupServer, bool bOnlyChanged, XmlTextWriter xmlWriter)
        {
            // If this node is of the same type, we finish (don't each into siblings...)
            if (m_tntType == type)
            {
                // The node of the target type renders itself in its override. The base version
                // only passes the call down and never renders below that type.
                return;
            }

            // Otherwise iterate and pass teh message down the tree...
            foreach (BaseTreeNode node in this.Nodes)
            {
                node.RenderData(type, szBackupServer, bOnlyChanged, xmlWriter);
            }
        }

        /// <summary>
        /// Sets the modified flag on the nodes (on this node and all siblings) in the tree structure
        /// </summary>
        /// <param name="type"></param>
        /// <param name="b"></param>
        public virtual void SetModified(TREENODE_TYPE type, bool b)
        {
            // The flag is set before the type check, so the limiting node is updated but its
            // children are not.
            m_bModified = b;
            // passed the type limit..
            if (m_tntType == type)
            {
                return;
            }
            foreach (BaseTreeNode node in this.Nodes)
            {
                node.SetModified(type, b);
            }
        }

        /// <summary>
        /// Gets the policies from the tree as sequential XML "objects" to be included in the clients.xml and servers.xml
        /// files that are sent to DDS.  This method recursively traverses the tree collecting the policies for all clients or
        /// servers that are neccessary.
        /// </summary>
        /// <param name="cpm"></param>
        public virtual void GetXmlPolicy(WelbeTix.PolicyManager cpm)
        {
            foreach (BaseTreeNode node in this.Nodes)
            {
                node.GetXmlPolicy(cpm);
            }
        }

        /// <summary>
        /// Opposite of teh method above.. This method is used to split the single policy returned from the DDS into it's
        /// policies for clients and servers and then called with the appropriate policy for the tree node (client or server)
        /// </summary>
        /// <param name="szXmlPolicy"></param>
        public virtual void SetXmlPolicy(string szXmlPolicy)
        {
            foreach (BaseTreeNode node in this.Nodes)
            {
                node.SetXmlPolicy(szXmlPolicy);
            }
        }

        /// <summary>
        /// This methods gets a list of OIDs with comma separation as a string in a hash table keyed by server name/ip
        /// </summary>
        public virtual void GetObjectIDByServer(Hashtable ht)
        {
            // Values are comma-separated OID strings keyed by server, and each node appends to
            // them.
            foreach (BaseTreeNode node in this.Nodes)
            {
                node.GetObjectIDByServer(ht);
            }
        }

        /// <summary>
        /// This method is used when tweaking policies on multiple objects/servers to carefully want up date the OIDs of
        /// the server and client policies for all of the selected entries.
        /// </summary>
        /// <param name="cpm"></param>
        public virtual void UpdateXmlPolicy(WelbeTix.PolicyManager cpm)
        {
            foreach (BaseTreeNode node in this.Nodes)
            {
                node.UpdateXmlPolicy(cpm);
            }
        }

        /// <summary>
        /// This method can be called on a tree node when the draggedOffNodes have been removed 
        /// and added somewhere else in the tree.  It is used to keep the folder listing correct (which
        /// is a list of folders and files keed and managed by us in the branch explorer form.)
        /// </summary>
        public void RemapFolderContents()
        {
            RemapFolderContents( null, null );
        }

        /// <summary>
        /// This method operates the same as the main method, except that you can optionally specify
        /// a node that neds to be added to the remapping of the folder contents.  This should
        /// only be required when the treeview has not been fully constructed.
        /// </summary>
        /// <param name="node"></param>
        public void RemapFolderContents(BaseTreeNode additionalNodeToInclude, BaseTreeNode nodeToIgnore )
        {
            // The list is rebuilt from scratch each time. Only client and client-object-folder
            // children produce entries.
            m_alFolderContents.Clear();
            // have to copy the nodes as removal of, e.g., a client will destroy the 
            // count left in Nodes.Count
            int iNodeCount = Nodes.Count;
            if (additionalNodeToInclude != null)
            {
                iNodeCount++;
            }
            // There is one extra slot for the additional node, which goes after the copied
            // children. For example, 3 children plus an additional node give an array of 4 with
            // the additional node at index 3.
            Telerik.WinControls.UI.RadTreeNode[] nodes = new Telerik.WinControls.UI.RadTreeNode[iNodeCount];
            Nodes.CopyTo( nodes, 0 );
            if( additionalNodeToInclude != null )
            {
                nodes[Nodes.Count] = additionalNodeToInclude;
            }
            // Every child is cast to BaseTreeNode, so any other RadTreeNode type would throw
            // InvalidCastException here.
            foreach( BaseTreeNode node in nodes )
            {
                if( nodeToIgnore != null )
                {
                    if( node.Equals( nodeToIgnore ) )
                    {
                        // The ignored node gets no entry, even when it is still among the
                        // children.
                        continue;
                    }
                }
                BaseFolderEntry fe = null;
                switch (node.m_tntType)
                {
                    case TREENODE_TYPE.TNT_CLIENT:
                        {
                            // This node owns the entry, and the entry refers to the child it
                            // lists.
                            fe = new ClientFileFolderEntry(this, node);
                            fe.m_szName = node.Text;
                            break;
                        }
                    case TREENODE_TYPE.TNT_CLIENT_OBJECT_FOLDER:
                        {
                            fe = new ClientGroupFileFolderEntry(this, node);
                            fe.m_szName = node.Text;
                            break;
                        }
                }
                if (fe != null)
                {
                    m_alFolderContents.Add(fe);
                }
            }
        }        

        /// <summary>
        /// Subclasses may override this to draw unselected nodes in another color.
        /// </summary>
        public virtual System.Drawing.Color UnselectedNodeForeColor
        {
            get
            {
                return Globals.GeneralUIGlobals._radTreeView_NormalNode_ForeColor;
            }
        }
        #endregion

        #region Public and Protected Data Members

        /// <summary>
        /// The default is TNS_NOTPOPULATED, the first enum value.
        /// </summary>
        public TREENODE_STATUS m_tnStatus;

        public enum TREENODE_STATUS
        {
            TNS_NOTPOPULATED,
            TNS_POPULATED
        }

        protected bool m_bModified;

        /// <summary>
        /// Summary description for TREENODE_TYPE.
        /// </summary>
        public enum TREENODE_TYPE
        {
            TNT_ROOT,
            TNT_CLIENT,
            TNT_DRIVE,
            TNT_FOLDER,
            TNT_BACKUPSERVERS,
            TNT_BACKUPSERVER,
            TNT_WORKSTATIONS,
            TNT_RESTORE_ONLY_WORKSTATIONS,
            TNT_FILESERVERS,
            TNT_CLIENT_OBJECT_FOLDER,
            TNT_BACKUPSET,
            TNT_SPECIALFOLDER,
            TNT_CLIENTS,
            TNT_ALL_STORES
        }

        // used by base folder
        public System.Collections.ArrayList m_alFolderContents = new System.Collections.ArrayList();
        /// <summary>
        /// This default applies to every node not built with the typed constructor.
        /// </summary>
        public TREENODE_TYPE m_tntType = TREENODE_TYPE.TNT_FOLDER;
        #endregion
    }
}

/*
 * Represents one client in the tree and holds what is exchanged with backup servers for it: a
 * policy string, a parent path and a table of object IDs keyed by server. The constructor splits a
 * fixed-length suffix off the name, and getNameExtra adds it back, so FullName and the inherited
 * path builders see the whole name while the node shows the short one. NodeChanged, SetXmlPolicy
 * and UpdateXmlPolicy set the modified flag that RenderData checks when only changed nodes are
 * written.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace SysaRia
{
    /// <summary>
    /// Summary description for ClientTreeNode.
    /// </summary>
    public class ClientTreeNode : BaseTreeNode
    {
        #region Constructors

        public ClientTreeNode()
        {
        }

        public ClientTreeNode(string szName) : base(TREENODE_TYPE.TNT_CLIENT)
        {
            // The suffix is the last CNS_LENGTH + 1 characters. For example, a 40-character name
            // gives 3 characters of Text and 37 in m_szCNS, while a name of 37 characters or fewer
            // leaves both Text and m_szCNS untouched.
            if (szName.Length > CNS_LENGTH + 1)
            {
                Text = szName.Substring(0, szName.Length - CNS_LENGTH - 1);
                m_szCNS = szName.Substring(szName.Length - CNS_LENGTH - 1);
            }
        }
        #endregion

        #region Properties

        public bool HasWarning
        {
            get { return m_bWarningStatus; }
            set { m_bWarningStatus = value; }
        }

        public bool NoInfo
        {
            get { return m_bNoInfo; }
            set { m_bNoInfo = value; }
        }

        public string ParentPath
        {
            get { return m_szParentPath; }
            set { m_szParentPath = value; }
        }

        public bool GetOID(string szServer, out int iOID)
        {
            iOID = -1;
            // A missing server key yields null from the Hashtable, so the caller gets false and
            // -1.
            if (m_htOIDs[szServer] != null)
            {
                iOID = Convert.ToInt32(m_htOIDs[szServer]);
                return true;
            }
            return false;
        }

        public void AddOID(string szServer, int iOID)
        {
            // Overwrites any ID already held for the same server.
            m_htOIDs[szServer] = iOID;
        }

        /// <summary>
        /// This method ensures that the OIDs refer to the right client when a client that had no policy, but was otherwise known 
        /// to the DDS, has a policy set.
        /// </summary>
        /// <param name="other"></param>
        public void CloneSharedData(ClientTreeNode other)
        {
            // Replaces this node's table with a copy, so later AddOID calls on either node do not
            // affect the other.
            m_htOIDs = (Hashtable)other.m_htOIDs.Clone();
        }

        public string Policy
        {
            get { return m_szPolicy; }
            set { m_szPolicy = value; }
        }

        public bool RestoreOnly
        {
            get { return m_bRestoreOnly; }
            set { m_bRestoreOnly = value; }
        }

        public bool FileServer
        {
            get { return m_bFileServer; }
            set { m_bFileServer = value; }
        }

        #endregion

        #region Methods
       
        protected override string getNameExtra()
        {
            return m_szCNS;
        }

        // Client tree nodes don't notify up the tree because their parent path is stored there and clients apprently 
        // can change position in the tree without causing "dirty" to be set..
        public override void NodeChanged()
        {
            System.Console.WriteLine("Node changed: " + Text);
            // Unlike the base version, this does not recurse into child nodes. The parent must be
            // a BaseTreeNode, and the stored path stops below the workstations, restore-only or
            // file servers grouping node.
            m_szParentPath = ((BaseTreeNode)this.Parent).GetParentPath();
            m_bModified = true;
        }

        public override bool IsChild(BaseTreeNode otherNode)
        {
            // Returning false stops the base class descent, so searches never look below a client.
            return false;
        }

        public override void RenderData(TREENODE_TYPE type, string szBackupServer, bool bOnlyChanged, XmlTextWriter xmlWriter)
        {
            // this node represents objects..
            if (!bOnlyChanged || m_bModified)
            {
                // Only a node of the requested type with an ID for this server is written, as an
                // object element with oID, oParentPath and oPolicy children. Child nodes of the
                // client are never visited.
                if (m_tntType == type && m_htOIDs[szBackupServer] != null)
                {
                    xmlWriter.WriteStartElement("object");
                    // the OID is inherited from other machines... get from the hash table for the server 
                    xmlWriter.WriteStartElement("oID");
                    xmlWriter.WriteString(m_htOIDs[szBackupServer].ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("oParentPath");
                    xmlWriter.WriteString(m_szParentPath);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("oPolicy");
                    xmlWriter.WriteString(m_szPolicy);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
            }
        }

        public override void GetXmlPolicy(WelbeTix.PolicyManager cpm)
        {
            try
            {
                WelbeTix.ClientPolicyManager client = new WelbeTix.ClientPolicyManager(false);
                client.LoadFromString(m_szPolicy);
                cpm.MergePolicy(client);
            }
            catch
            {
                // Any failure in loading or merging is reported as a FormatException naming the
                // client, and the original exception is not kept.
                throw new FormatException("The policy is not valid for " + Text + " therefore policy editing is not possible.");
            }
        }

        public override void SetXmlPolicy(string szXmlPolicy)
        {
            m_szPolicy = szXmlPolicy;
            m_bModified = true;
        }

        public override void UpdateXmlPolicy(WelbeTix.PolicyManager cpm)
        {
            try
            {
                WelbeTix.ClientPolicyManager client = new WelbeTix.ClientPolicyManager(false);
                client.LoadFromString( m_szPolicy );
                cpm.UpdatePolicy(client);
                // Both assignments come after the update, so a failure leaves the stored policy
                // and the modified flag as they were.
                m_szPolicy = client.AsString();
                m_bModified = true;
            }
            catch (Exception)
            {
                throw new FormatException("The policy is not valid for " + Text + " therefore policy update has failed.");
            }
        }

        public override void GetObjectIDByServer(Hashtable ht)
        {
            // get the server list. Concat the OIDs...
            IDictionaryEnumerator enumerator = m_htOIDs.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string szServer = enumerator.Key.ToString();
                // Appends this client's ID to the comma-separated list for each server. For
                // example, an existing "3" and ID 7 give "3,7", and an absent entry starts as null
                // and becomes "7".
                string temp = (string)ht[szServer];
                if (temp != null && temp.Length > 0)
                {
                    temp += ",";
                }
                temp += enumerator.Value.ToString();
                ht[szServer] = temp;
            }
        }
        
        private void UpdateStats()
        {
        }

        #endregion

        #region Public and Protected Data Members

        public const int CNS_LENGTH = 36;

        bool m_bRestoreOnly;
        bool m_bWarningStatus;
        bool m_bNoInfo;
        bool m_bFileServer;
        // Client name string - used to ensure unique names, e.g., icode appended to name...
        string m_szCNS = "";
        string m_szParentPath = "";
        Hashtable m_htOIDs = new Hashtable();

        string m_szPolicy = "";
        #endregion
    }
}

/*
 * Represents one backup server in the tree, keeping its server policy as a string and joining the
 * policy walks and object ID collection that BaseTreeNode passes down. Policy text arrives through
 * SetXmlPolicy and is loaded into a server policy manager for merging or updating. A failed load,
 * merge or update is reported as a FormatException naming the server.
 */
using System;
using System.Collections;

namespace SysaRia
{
    public class ServerTreeNode : BaseTreeNode
    {
        #region Constructors

        public ServerTreeNode()
        {
            // This constructor does not chain to the typed base constructor, so the type is set
            // here and the computer name or IP stays empty.
            m_tntType = TREENODE_TYPE.TNT_BACKUPSERVER;
        }

        public ServerTreeNode(string szName, string friendlyName)
            : base(TREENODE_TYPE.TNT_BACKUPSERVER)
        {
            _ComputerNameOrIP = szName;
            // The node displays the friendly name, while the computer name or IP serves as the
            // hash key in GetObjectIDByServer and in error messages.
            Text = _friendlyName = friendlyName;
        }

        public string ComputerNameOrIP
        {
            get { return _ComputerNameOrIP; }
        }

        public string FriendlyName
        {
            get { return _friendlyName; }
        }
        #endregion

        #region Methods

        public string Policy
        {
            get { return m_szPolicy; }
            set { m_szPolicy = value; }
        }

        public override void GetXmlPolicy(WelbeTix.PolicyManager cpm)
        {
            try
            {
                WelbeTix.ServerPolicyManager server = new WelbeTix.ServerPolicyManager(false);
                server.LoadFromString(m_szPolicy);
                cpm.MergePolicy(server);
            }
            catch
            {
                throw new FormatException("The server policy is not valid for " + ComputerNameOrIP + " therefore policy editing is not possible.");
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
                WelbeTix.ServerPolicyManager server = new WelbeTix.ServerPolicyManager( false );
                server.LoadFromString(m_szPolicy);
                cpm.UpdatePolicy(server);
                // The policy is replaced and marked modified only after the update succeeds.
                m_szPolicy = server.AsString();
                m_bModified = true;
            }
            catch (Exception)
            {
                throw new FormatException("The server policy is not valid for " + ComputerNameOrIP + " therefore policy update has failed.");
            }
        }

        public override void GetObjectIDByServer(Hashtable ht)
        {
            string temp = (string)ht[ComputerNameOrIP];
            if (temp != null && temp.Length > 0)
            {
                temp += ",";
            }
            // Appends the number 1 as this server's entry, joined by a comma to any existing list.
            // For example, "5" becomes "5,1", and an absent entry becomes "1".
            temp += 1;
            ht[ComputerNameOrIP] = temp;
        }
        #endregion

        #region Public and Protected Data Members
        
        // where the policy is stored as returned from the DDS
        string m_szPolicy = "";

        public byte[] m_Key = new byte[16] {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public byte[] m_IV = new byte[16] {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        string _ComputerNameOrIP = "";
        string _friendlyName = "";
        #endregion
    }
}

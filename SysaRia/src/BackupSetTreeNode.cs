using System;
using System.Drawing;

namespace SysaRia
{
    /// <summary>
    /// This type of node contains a number of backup time, since the we need to tell the XML that
    /// files were backed up at teh same time.
    /// </summary>
    public class BackupSetTreeNode : BaseTreeNode
    {
        #region Constructors

        public BackupSetTreeNode( string szName )
            : base( TREENODE_TYPE.TNT_BACKUPSET )
        {
            Text = szName;
        }
        #endregion

        #region Properties

        public UInt32 Flags
        {
            get { return m_uiFlags; }
            set 
            {
                m_uiFlags = value;
                // Setting the flags also recolors the node, so the color always follows the
                // current flags.
                ForeColor = NodeForeColor;
            }
        }

        public virtual Color NodeForeColor
        {
            get 
            {

                // A mask matches only when all its bits are set in Flags.
                Color color = ((Flags & Globals.BackupSetGlobals.m_uiBackupSetFlags_Warnings) == Globals.BackupSetGlobals.m_uiBackupSetFlags_Warnings)
                        ? GlobalProperties.WarningTextColor
                        : Color.Black;
                // Incomplete overrides warnings, so a set with both flags is drawn red.
                color = ((Flags & Globals.BackupSetGlobals.m_uiBackupSetFlags_Incomplete) == Globals.BackupSetGlobals.m_uiBackupSetFlags_Incomplete)
                       ? Color.Red
                       : color;
                return color;
            }
        }

        /// <summary>
        /// This property returns the computer name or IP of the last DDS that returned data for the 
        /// folders that are subordinate to this backup set.  i.e., the last server that gave us data for
        /// folders in the backup set....three has to be subordinate sibling folders to this node.
        /// </summary>
        public string Server
        {
            get { return m_szServer; }
            set { m_szServer = value; }
        }

        /// <summary>
        /// This is held separately from Server, and neither value is derived from the other.
        /// </summary>
        public string ServerIP
        {
            get { return _serverIP; }
            set { _serverIP = value; }
        }

        #endregion

        #region Public and Protected Data Members
        private UInt32 m_uiFlags;
        private string m_szServer = "";
        private string _serverIP = "";
        #endregion
    }
}

/*
 * Shows the entries of one tree node in a Telerik details list and turns user actions on them into
 * m_eventAction notifications. PopulateFromNode builds one six-column row per BaseFolderEntry in
 * the node's folder contents, chooses its icon index and Type text from the node type, entry type
 * and flags, and stores the entry itself in the row's Tag. On every selection change, the types of
 * those Tag objects decide which of the designer-built context menu strips is attached to the
 * list. Menu clicks and item double-clicks then raise the event with an action code and the
 * current selection. The formatting handlers read the same Tags to colour rows while they are
 * drawn. Icon numbers are positions in m_FolderContentsImageList, so they depend on the image
 * order loaded in InitializeComponent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DDSErrorLib;
using Globals;
using Telerik.WinControls;
using Telerik.WinControls.Data;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;

namespace SysaRia
{
    public partial class FolderContentsListViewUC : UserControl
    {
        #region member vars
        
        /// <summary>
        /// Backing delegate for m_eventAction. The handlers below invoke it directly with an action
        /// code and the current selection.
        /// </summary>
        private FCLVActionEventHandler ds;
        /// <summary>
        /// The custom accessors add and remove handlers without a lock. Each reads the current
        /// delegate, builds the combined or reduced delegate, and stores it only if ds still holds
        /// the value it read. Otherwise it retries with the newer value.
        /// </summary>
        public event FCLVActionEventHandler m_eventAction
        {
            add
            {
                FCLVActionEventHandler eh = ds;
                FCLVActionEventHandler oleventAction;
                do
                {
                    oleventAction = eh;
                    var newventAction = (FCLVActionEventHandler) System.Delegate.Combine(oleventAction, value);
                    // CompareExchange returns what ds held before the call. If that equals
                    // oleventAction, the swap happened and the loop ends; if not, another thread
                    // changed ds and eh now carries its value for the next try.
                    eh = System.Threading.Interlocked.CompareExchange(ref ds, newventAction, oleventAction);
                } while (eh != oleventAction);
            }
            remove
            {
                FCLVActionEventHandler eh = ds;
                FCLVActionEventHandler oleventAction;
                do
                {
                    oleventAction = eh;
                    // Delegate.Remove drops the last matching entry from the invocation list,
                    // leaves the list unchanged when value is not in it, and yields null when the
                    // only handler is removed.
                    var newventAction = (FCLVActionEventHandler) System.Delegate.Remove(oleventAction, value);
                    eh = System.Threading.Interlocked.CompareExchange(ref ds, newventAction, oleventAction);
                } while (eh != oleventAction);
            }
        }

        /// <summary>
        /// Positions in m_FolderContentsImageList, matching the keys set in InitializeComponent.
        /// For example, 4 is data_copy.png, 23 is server_network.png, 3 is clients.png and 24 is
        /// restore_only_clients.png.
        /// </summary>
        public static int BACKUPSERVERS_ICON_INDEX = 4;
        public static int FILESERVERS_ICON_INDEX = 23;
        public static int WORKSTATIONS_ICON_INDEX = 3;
        public static int RESTORE_ONLY_WORKSTATIONS_ICON_INDEX = 24;
        /// <summary>
        /// Client icons are laid out as a base followed by a warning image and a no-info image.
        /// Workstation 12 becomes 13 with a warning or 14 with no set info, and file server 18
        /// becomes 19 or 20 the same way.
        /// </summary>
        public static int WORKSTATION_ICON_INDEX = 12;
        public static int RESTOREONLY_ICON_INDEX = 15;
        public static int FILESERVER_ICON_INDEX = 18;
        public static int ALLFILES_ICON_INDEX = 11;
        /// <summary>
        /// Backup-set icon bases: 7 for scheduled and 8 for pending delete. The flag-driven offsets
        /// below are added to one of these.
        /// </summary>
        public static int BACKUPSET_SCHEDULED_ICON_INDEX = 7;
        public static int BACKUPSET_PENDING_DELETE_ICON_INDEX = 8;
        /// <summary>
        /// Traced through PopulateFromNode: an on-demand set lands on 7+14=21 or 8+14=22, and if
        /// also incomplete it adds 6 more to reach 27 or 28. A scheduled incomplete set adds 18 to
        /// reach 25 or 26, which are the bs-scheduled incomplete images.
        /// </summary>
        public static int BACKUPSET_ONDEMAND_ICON_INDEX_OFFSET = 14;
        public static int BACKUPSET_INCOMPLETE_SCHEDULED_ICON_INDEX_OFFSET = 18;
        public static int BACKUPSET_INCOMPLETE_ONDEMAND_ICON_INDEX_OFFSET = 6;
        public static int DRIVE_ICON_INDEX = 2;
        public static int SPECIALFOLDER_ICON_INDEX = 10;
        public static int CLIENT_GROUP_ICON_INDEX = 6;
        /// <summary>
        /// Used only for file entries. It supplies each file's icon index and Type column text, and
        /// it receives the image list when it has to add an icon.
        /// </summary>
        private ShellIconManager m_shellIconManager = new ShellIconManager();

        /// <summary>
        /// Written to only when rebuilding the image list or ending the update in PopulateFromNode
        /// throws.
        /// </summary>
        private DDSErrorLib.LBLogger _log = new DDSErrorLib.LBLogger("SysaRia.FolderContentsListViewUC");
        #endregion

        #region public functions

        public FolderContentsListViewUC()
        {
            // Must run first, because InitListView works on radListView and its columns, which are
            // created here.
            InitializeComponent();

            this.InitIcons();
            this.InitListView();
        }

        /// <summary>
        /// Turns on sorting with a custom comparer and starts with an ascending sort on "Column 0".
        /// That is the field name given to the Name column in InitializeComponent.
        /// </summary>
        private void InitListView()
        {
            this.radListView.EnableSorting = true;
            this.radListView.EnableColumnSort = true;
            // Replaces the data view's default ordering with FolderContentsColumnSorter, built
            // over this list's element.
            this.radListView.ListViewElement.DataView.Comparer
                    = new FolderContentsColumnSorter(this.radListView.ListViewElement);

            SortDescriptor descriptor
                = new SortDescriptor("Column 0", System.ComponentModel.ListSortDirection.Ascending);
            
            this.radListView.SortDescriptors.Add(descriptor);
        }

        /// <summary>
        /// components owns the image list and the ContextMenuStrips created with it. The older
        /// ContextMenu objects were created without the container, so disposing components does not
        /// reach them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void InitIcons()
        {
        }
        #endregion

        /// <summary>
        /// iIndex is a position in Columns, in designer order: 0 Name, 1 Folder, 2 Size, 3 Type, 4
        /// Date Modified, 5 Backup Server.
        /// </summary>
        public void SetColumnText(int iIndex, string szText)
        {
            radListView.Columns[iIndex].HeaderText = szText;
        }

        /// <summary>
        /// Gives callers direct access to the inner list, including its items, selection and Tag
        /// objects.
        /// </summary>
        public RadListView ListView
        {
            get { return radListView; }
        }

        /// <summary>
        /// Uses the same column positions as SetColumnText. Hiding a column leaves its values in
        /// each row.
        /// </summary>
        public void SetColumnVisible(int iCol, bool bVisible)
        {
            this.radListView.Columns[iCol].Visible = bVisible;
        }

        private bool MatchesSearchPattern(BaseFolderEntry fe, string szSearchPattern)
        {
            return true;
        }

        /// <summary>
        /// Fills the list from node.m_alFolderContents. With bAppend false, it first clears the
        /// selection and all rows; with true, the new rows go after the existing ones. When
        /// regExStart is not null, an entry is kept only if both expressions match its name.
        /// BeginUpdate here is paired with EndUpdate in the finally block.
        /// </summary>
        public void PopulateFromNode(BaseTreeNode node,Regex regExStart,Regex regExEnd,bool bAppend)
        {
            try
            {
                radListView.BeginUpdate();
                
                if(!bAppend)
                {
                    // Selection is cleared before the rows are removed, so SelectedItem is not
                    // left pointing at a row that has been removed.
                    radListView.SelectedItem = null;
                    radListView.Items.Clear();
                }

                // Reused for every entry and cleared to empty strings at the start of each one.
                // Each branch below overwrites only the columns it sets.
                String[] colText = new string[6];
                // The same clearing runs again at the top of each entry, so text from the previous
                // entry never carries over into a column the current branch leaves unset.
                for (int i = 0; i != colText.Length; ++i)
                    colText[i] = "";

                foreach (BaseFolderEntry fe in node.m_alFolderContents)
                {
                    System.Drawing.Color cColor = System.Drawing.Color.Black;
                    // Entries that no branch below gives an icon keep image 0.
                    int iIconIndex = 0;
                    for (int i = 0; i != colText.Length; ++i)
                        colText[i] = "";
                    // regExEnd is only checked inside this test. A caller that passes regExStart
                    // must also pass regExEnd, or IsMatch is called on null.
                    if(regExStart!=null)
                    {
                        if (!regExStart.IsMatch(fe.m_szName)
                            || !regExEnd.IsMatch(fe.m_szName))
                        {
                            continue;
                        }
                    }
                    colText[0] = fe.m_szName;
                    colText[1] = node.FullPath;

                    // Keeps only the part after the first "\Clients\" (9 characters). For example,
                    // "Root\Clients\PC1\C:" becomes "PC1\C:". Paths without that segment stay
                    // whole.
                    int index = colText[1].IndexOf("\\Clients\\");
                    if(index!=-1)
                    {
                        colText[1] = colText[1].Substring(index + 9);
                    }
                    if (fe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
                    {
                        BaseFileFolderEntry bffe = (BaseFileFolderEntry) fe;
                        // File rows are the only rows with a Size value. Every other branch below
                        // sets colText[2] to empty.
                        colText[2] = bffe.GetDisplayFriendlyOriginalSize();
                        colText[3] = "File";
                        if(bffe.m_bRTFile)
                        {
                            cColor = System.Drawing.Color.DarkBlue;
                            colText[3] += " (real-time)";
                        }
                        colText[4] = bffe.m_dtLastModified.ToShortDateString()
                                     + ' ' + bffe.m_dtLastModified.ToShortTimeString();

                        // colText[3] is passed as out, so whichever of these calls runs sets the
                        // Type column, replacing the text assigned above. When GetIconForThisFile
                        // returns false, AddIcon is handed m_FolderContentsImageList and fills the
                        // same index and text.
                        if (!m_shellIconManager.GetIconForThisFile(fe.m_szName, ref iIconIndex, out colText[3]))
                        {
                            m_shellIconManager.AddIcon(fe.m_szName, m_FolderContentsImageList, ref iIconIndex,
                                out colText[3]);
                        }

                        // Backup Server column for file rows comes from the entry's own server
                        // name field.
                        colText[5] = bffe._serverFriendlyName;
                    }
                    else
                    {
                        colText[2] = "";
                        if (node.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_CLIENTS)
                        {
                            // The exact-type comparison means subclasses of ClientsFileFolderEntry
                            // fall to the Backup Servers branch. Sibling types outside the switch
                            // keep icon 0 and an empty colText[3].
                            if (fe.GetType() == typeof (ClientsFileFolderEntry))
                            {
                                // The cast requires ClientsFileFolderEntry to be a
                                // DirectoryFileFolderEntry. The sibling tree node's type then
                                // picks the label and icon.
                                switch (((DirectoryFileFolderEntry) fe).SiblingNode.Type)
                                {
                                    case BaseTreeNode.TREENODE_TYPE.TNT_FILESERVERS:
                                        colText[3] = "File Servers";
                                        iIconIndex = FILESERVERS_ICON_INDEX;
                                        break;
                                    case BaseTreeNode.TREENODE_TYPE.TNT_WORKSTATIONS:
                                        colText[3] = "Workstations";
                                        iIconIndex = WORKSTATIONS_ICON_INDEX;
                                        break;
                                    case BaseTreeNode.TREENODE_TYPE.TNT_RESTORE_ONLY_WORKSTATIONS:
                                        colText[3] = "Restore-Only Workstations";
                                        iIconIndex = RESTORE_ONLY_WORKSTATIONS_ICON_INDEX;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // Every other entry under a Clients node, whatever its type, is
                                // shown as Backup Servers with icon 4.
                                colText[3] = "Backup Servers";
                                iIconIndex = BACKUPSERVERS_ICON_INDEX;
                            }
                        }
                        else if (node.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_CLIENT)
                        {
                            // Under a TNT_CLIENT node, each entry is cast to
                            // BackupSetFileFolderEntry. An entry of any other type throws here,
                            // which ends the loop; the finally block still runs.
                            BackupSetFileFolderEntry bsffe = (BackupSetFileFolderEntry) fe;
                            // The pending-delete flag picks the base icon: 8 if set, 7 if not.
                            // Both offsets below assume these two bases.
                            iIconIndex = ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_PendingDelete)
                                          == BackupSetGlobals.m_uiBackupSetFlags_PendingDelete)
                                             ? BACKUPSET_PENDING_DELETE_ICON_INDEX
                                             : BACKUPSET_SCHEDULED_ICON_INDEX;

                            // Incomplete adds a second offset only after the on-demand one. For
                            // example, on-demand plus pending delete plus incomplete gives
                            // 8+14+6=28, and scheduled plus incomplete alone gives 7+18=25.
                            if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_OnDemand) ==
                                BackupSetGlobals.m_uiBackupSetFlags_OnDemand)
                            {
                                iIconIndex += BACKUPSET_ONDEMAND_ICON_INDEX_OFFSET;
                                if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_Warnings) ==
                                    BackupSetGlobals.m_uiBackupSetFlags_Warnings)
                                {
                                    cColor = GlobalProperties.WarningTextColor;
                                }
                                if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_Incomplete) ==
                                    BackupSetGlobals.m_uiBackupSetFlags_Incomplete)
                                {
                                    iIconIndex += BACKUPSET_INCOMPLETE_ONDEMAND_ICON_INDEX_OFFSET;
                                    cColor = System.Drawing.Color.Red;
                                }
                            }
                            else
                            {
                                if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_Warnings) ==
                                    BackupSetGlobals.m_uiBackupSetFlags_Warnings)
                                {
                                    cColor = GlobalProperties.WarningTextColor;
                                }
                                if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_Incomplete) ==
                                    BackupSetGlobals.m_uiBackupSetFlags_Incomplete)
                                {
                                    iIconIndex += BACKUPSET_INCOMPLETE_SCHEDULED_ICON_INDEX_OFFSET;
                                    cColor = System.Drawing.Color.Red;
                                }
                            }
                            // The "All Files" entry gets no modified date, and its icon is forced
                            // to 11, overriding whatever the flags produced above.
                            if (bsffe.m_szName != "All Files")
                            {
                                colText[4] = bsffe.m_dtLastModified.ToShortDateString()
                                             + ' ' + bsffe.m_dtLastModified.ToShortTimeString();
                            }
                            else
                            {
                                iIconIndex = ALLFILES_ICON_INDEX;
                            }
                            // Scheduled is tested before on-demand, so an entry carrying both
                            // flags is labelled "Backup Set (Scheduled)". An entry with neither
                            // flag is labelled "All Files".
                            if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_Scheduled) ==
                                BackupSetGlobals.m_uiBackupSetFlags_Scheduled)
                            {
                                colText[3] = "Backup Set (Scheduled)";
                            }
                            else if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_OnDemand) ==
                                     BackupSetGlobals.m_uiBackupSetFlags_OnDemand)
                            {
                                colText[3] = "Backup Set (On-Demand)";
                            }
                            else
                            {
                                colText[3] = "All Files";
                            }
                            colText[5] = bsffe.ServerFriendlyName;
                        }
                        else if (node.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSET)
                        {
                            // Only a name of exactly two characters with ':' second counts as a
                            // drive. For example, "c:" is shown as "C:" with icon 2; anything else
                            // under a backup set becomes a Special Folder.
                            if (colText[0].Length == 2 && colText[0][1] == ':')
                            {
                                colText[3] = "Drive";
                                colText[0] = colText[0].Replace("~", ":").ToUpper();
                                iIconIndex = DRIVE_ICON_INDEX;
                            }
                            else
                            {
                                colText[3] = "Special Folder";
                                iIconIndex = SPECIALFOLDER_ICON_INDEX;
                            }
                        }
                        else if (fe.GetType() == typeof (ClientGroupFileFolderEntry))
                        {
                            colText[3] = "Client Group";
                            iIconIndex = CLIENT_GROUP_ICON_INDEX;
                        }
                        else if (fe.GetType() == typeof (ClientFileFolderEntry))
                        {
                            ClientFileFolderEntry cffe = (ClientFileFolderEntry) fe;
                            // RestoreOnly is tested before FileServer, so an entry with both is
                            // shown as a restore-only workstation with base icon 15.
                            if (cffe.RestoreOnly)
                            {
                                colText[3] = "Workstation (Restore-Only)";
                                iIconIndex = RESTOREONLY_ICON_INDEX;
                            }
                            else if (cffe.FileServer)
                            {
                                colText[3] = "File Server";
                                iIconIndex = FILESERVER_ICON_INDEX;
                            }
                            else
                            {
                                colText[3] = "Workstation";
                                iIconIndex = WORKSTATION_ICON_INDEX;
                            }
                            // Warning wins over no-info. For example, a workstation with a warning
                            // goes from 12 to 13 and one with no set info to 14. The cast requires
                            // SiblingNode to be a ClientTreeNode.
                            if ( ((ClientTreeNode)cffe.SiblingNode).HasWarning )
                            {
                                colText[3] += " (Warning)";
                                ++iIconIndex;
                            }
                            else if ( ((ClientTreeNode)cffe.SiblingNode).NoInfo )
                            {
                                colText[3] += " (No Set Info)";
                                iIconIndex+=2;
                            }

                        }
                        else if (fe.GetType() == typeof (ServerFileFolderEntry))
                        {
                            colText[3] = "Server";
                            // Uses the literal index 9 (data.png) rather than a named constant.
                            iIconIndex = 9;
                        }
                        else
                        {
                            colText[3] = "File Folder";
                            iIconIndex = 0;
                        }
                    }
                    // Rows are added only for entries whose name ends up non-empty. The entry goes
                    // in Tag, and the context-menu choice and formatting handlers read it back
                    // from there.
                    if (colText[0].Length > 0)
                    {

                        ListViewDataItem item = new ListViewDataItem(colText[0], colText);
                        item.ImageIndex = iIconIndex;
                        item.Tag = fe;

                        radListView.Items.Add(item);
                    }
                }
            }
            catch(Exception)
            {
                throw;
            }
            finally
            {
                // Rebuilds the image list after populating. Any exception from the rebuild or from
                // EndUpdate is logged here rather than thrown, so it cannot replace an exception
                // already leaving the loop.
                try
                {
                    // Every image, including any added for files during this call, is copied in
                    // its current order, so the icon indexes stored on the rows still point at the
                    // same pictures.
                    ImageList il = new ImageList();
                    il.ColorDepth = ColorDepth.Depth32Bit;
                    foreach (Image i in m_FolderContentsImageList.Images)
                    {
                       il.Images.Add(i);
                    }
                    // From here on, the field refers to the new list. The next populate copies
                    // from it, and the shell icon manager is handed this list.
                    m_FolderContentsImageList = il;
                    radListView.ImageList = m_FolderContentsImageList;
                    radListView.EndUpdate();
                }
                catch(Exception e)
                {
                    _log.LogException(e);
                }
            }
            
        }

        /// <summary>
        /// Removes all rows. Unlike PopulateFromNode with bAppend false, it does not set
        /// SelectedItem to null first.
        /// </summary>
        public void Clear()
        {
            radListView.Items.Clear();
        }


        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses the list's ContextMenuStrip from the Tag types of the selected rows. sameTyp
        /// ends as the type of the last row read, unless the selection is found to be mixed. In
        /// that case it becomes null and no menu is attached.
        /// </summary>
        private void SetFCLContextMenuBasedOnSelections()
        {
            System.Type sameTyp = null;
            string name = "";
            bool bContainsDir = false;
            
            foreach (ListViewDataItem item in radListView.SelectedItems)
            {
                BaseFolderEntry bfe = (BaseFolderEntry) item.Tag;
                // A type change counts as mixed only if the new row is not a directory and no
                // directory has been seen yet. For example, BackupSet then Client stops with null.
                // Directory then file carries on and ends on the file's type with bContainsDir
                // set, which leads to the folder menu.
                if (sameTyp != null
                    && bfe.GetType() != sameTyp
                    && bfe.GetType() != typeof (DirectoryFileFolderEntry) && !bContainsDir)
                {
                    sameTyp = null;
                    break;
                }
                else
                {
                    sameTyp = bfe.GetType();
                    // name keeps the last row's name. The directory branch below tests it for a
                    // ':'.
                    name = bfe.m_szName;
                }

                if (bfe.GetType() == typeof (DirectoryFileFolderEntry))
                {
                    bContainsDir = true;
                }
            }

            // An empty selection also lands here, because the loop never runs, so no menu is
            // attached.
            if (sameTyp == null)
            {
                radListView.ContextMenuStrip = null;
                return;
            }


            if (sameTyp == typeof (BackupSetFileFolderEntry))
            {
                radListView.ContextMenuStrip = contextMenuStrip_FC_BackupSet;
            }
            else if (sameTyp == typeof (ClientFileFolderEntry))
            {
                // Client, client-group and server menus are offered only for a single selected
                // row. Selecting several of them removes the menu.
                if (radListView.SelectedItems.Count == 1)
                {
                    radListView.ContextMenuStrip = contextMenuStrip_FC_Client;
                }
                else
                {
                    radListView.ContextMenuStrip = null;
                }
            }
            else if (sameTyp == typeof (ClientGroupFileFolderEntry))
            {
                if (radListView.SelectedItems.Count == 1)
                {
                    radListView.ContextMenuStrip = contextMenuStrip_FC_ClientGroup;
                }
                else
                {
                    radListView.ContextMenuStrip = null;
                }
            }
            else if (sameTyp == typeof (ClientsFileFolderEntry))
            {
                radListView.ContextMenuStrip = contextMenuStrip_FC_Clients;
            }
            else if (sameTyp == typeof (ServersFileFolderEntry))
            {
                radListView.ContextMenuStrip = contextMenuStrip_FC_Servers;
            }
            else if (sameTyp == typeof (ServerFileFolderEntry))
            {
                if (radListView.SelectedItems.Count == 1)
                {
                    radListView.ContextMenuStrip = contextMenuStrip_FC_Server;
                }
                else
                {
                    radListView.ContextMenuStrip = null;
                }
            }
            else if (sameTyp == typeof (DirectoryFileFolderEntry))
            {
                // A directory name containing ':' (for example "C:") gets the drive menu; any
                // other directory gets the folder menu. Only the last selected row's name is
                // checked.
                if (name.IndexOf(":") == -1)
                {
                    radListView.ContextMenuStrip = contextMenuStrip_FC_Folder;
                }
                else
                {
                    radListView.ContextMenuStrip = contextMenuStrip_FC_Drive;
                }
            }
            else if (bContainsDir)
            {
                radListView.ContextMenuStrip = contextMenuStrip_FC_Folder;
            }
            else // A file or files are selected
            {
                // Any type not listed above, such as file entries, gets the
                // Preview/Restore/Delete/Properties strip.
                radListView.ContextMenuStrip = contextMenuStripFolderContents;
            }
        }

        private void listView_DoubleClick(object sender, EventArgs e)
        {
        }

        #region context menu functions

        private void FCC_MenuPreview_Click(object sender, EventArgs e)
        {
        }

        private void FCC_menuProperties_Click(object sender, EventArgs e)
        {
        }

        private void menuItem21_Click(object sender, EventArgs e)
        {
        }

        private void FCC_menuRestore_Click(object sender, EventArgs e)
        {
        }

        private void menuItem18_Click(object sender, EventArgs e)
        {
        }

        private void FFC_menuDelete_Click(object sender, EventArgs e)
        {
        }

        private void menuItem20_Click(object sender, EventArgs e)
        {
        }

        private void menuItem17_Click(object sender, EventArgs e)
        {
        }

        private void menuItem6_Click(object sender, EventArgs e)
        {
        }

        private void menuItem8_Click(object sender, EventArgs e)
        {
        }

        private void menuItem13_Click(object sender, EventArgs e)
        {
        }

        private void menuItem14_Click(object sender, EventArgs e)
        {
        }

        private void menuItem16_Click(object sender, EventArgs e)
        {
        }

        private void menuItem15_Click(object sender, EventArgs e)
        {
        }

        #endregion // context menu functions

        private void menuItem4_Click(object sender, EventArgs e)
        {
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
        }

        #region telerik handlers

        private void radListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The menu is updated before subscribers are told, so a handler that opens a menu sees
            // the one matching the new selection. With no subscriber, no event is raised.
            SetFCLContextMenuBasedOnSelections();
            if (ds != null)
            {
                this.ds(this,
                        new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.SELECTION_CHANGED,
                                                this.radListView.SelectedItems));
            }
        }

        private void radListView_DoubleClick(object sender, EventArgs e)
        {
            
        }

        // context menu load action handlers

        private void previewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each strip item maps to one action code. Several strips share codes: PROPERTIES
            // comes from the file, backup-set, folder and drive strips, and RESTORE and
            // FILE_DELETE come from both the file and folder strips.
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.PREVIEW,
                                                  this.radListView.SelectedItems));
        }

        private void restoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.RESTORE,
                                                  this.radListView.SelectedItems));
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.FILE_DELETE,
                                                  this.radListView.SelectedItems));
        }

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        private void propertiesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // CLIENT_PROPERTIES is also sent by the client-group and clients strips, so
            // subscribers tell the cases apart by the Tag types in the selection.
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.CLIENT_PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        private void propertiesToolStripMenuItem_FC_Servers_Click(object sender, EventArgs e)
        {
            // SERVER_PROPERTIES is shared with the single-server strip's Properties item.
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.SERVER_PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        private void toggleDeleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Toggle Delete item sends DELETE_BACKUP_SET for every selected backup set.
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.DELETE_BACKUP_SET,
                                                  this.radListView.SelectedItems));
        }

        private void viewLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.VIEW_LOG,
                                                  this.radListView.SelectedItems));
        }

        private void propertiesToolStripMenuItem_FC_BackupSet_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        private void deleteToolStripMenuItem_FC_ClientGroup_Click(object sender, EventArgs e)
        {
        }

        private void propertiesToolStripMenuItem_FC_ClientGroup_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.CLIENT_PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        private void propertiesToolStripMenuItem_FC_Clients_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.CLIENT_PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        private void restoreToolStripMenuItem_FC_Folder_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.RESTORE,
                                                  this.radListView.SelectedItems));
        }

        private void deleteToolStripMenuItem_FC_Folder_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.FILE_DELETE,
                                                  this.radListView.SelectedItems));
        }

        private void propertiesToolStripMenuItem_FC_Folder_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        private void propertiesToolStripMenuItem_FC_Drive_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        private void propertiesToolStripMenuItem_FC_Server_Click(object sender, EventArgs e)
        {
            this.ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.SERVER_PROPERTIES,
                                                  this.radListView.SelectedItems));
        }

        // end context menu load action handlers
        private void menuItem9_Click(object sender, EventArgs e)
        {
        }

        private void radListView_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Telerik reuses visual items for different rows while scrolling, so the local ForeColor
        /// is reset before each row is coloured from its own Tag.
        /// </summary>
        private void radListView_VisualItemFormatting(object sender, ListViewVisualItemEventArgs e)
        {
            e.VisualItem.ResetValue(VisualElement.ForeColorProperty, Telerik.WinControls.ValueResetFlags.Local);
            if (!e.VisualItem.Data.Selected && e.VisualItem.Data.Tag is BackupSetFileFolderEntry)
            {
                BackupSetFileFolderEntry bsffe = (BackupSetFileFolderEntry) e.VisualItem.Data.Tag;

                if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_Warnings) ==
                    BackupSetGlobals.m_uiBackupSetFlags_Warnings)
                {
                    e.VisualItem.ForeColor = GlobalProperties.WarningTextColor;
                }
                // This is tested after the warning check, so a backup set that is both incomplete
                // and has warnings is drawn red.
                if ((bsffe.m_uiFlags & BackupSetGlobals.m_uiBackupSetFlags_Incomplete) ==
                    BackupSetGlobals.m_uiBackupSetFlags_Incomplete)
                {
                    e.VisualItem.ForeColor = System.Drawing.Color.Red;
                }
            }
            else if (e.VisualItem.Data.Tag is BaseFileFolderEntry)
            {
                BaseFileFolderEntry bffe = (BaseFileFolderEntry) e.VisualItem.Data.Tag;

                // Real-time files get dark blue text. Other file entries keep the default colour
                // restored by the reset above.
                if (bffe.m_bRTFile)
                {
                    e.VisualItem.ForeColor = System.Drawing.Color.DarkBlue;
                }

            }
        }

        private void radListView_ItemMouseDown(object sender, ListViewItemMouseEventArgs e)
        {
            // Only a right-click on a data cell outside the current selection changes the
            // selection, making that cell's row the selected item. A right-click inside a
            // multi-selection keeps it, so the menu chosen for the whole selection applies.
            if (e.OriginalEventArgs.Button == System.Windows.Forms.MouseButtons.Right)
            {
                DetailListViewDataCellElement cell =
                    radListView.ElementTree.GetElementAtPoint(e.OriginalEventArgs.Location)
                    as DetailListViewDataCellElement;
                if (cell != null && !radListView.SelectedItems.Contains(cell.Row))
                {
                    radListView.SelectedItem = cell.Row;
                    radListView.CurrentColumn = cell.Data;
                }
            }
        }

        /// <summary>
        /// Cells of selected rows get the shared selected-cell colour on both border and
        /// background. All other cells have these local values reset, because cell elements are
        /// reused across rows.
        /// </summary>
        private void radListView_CellFormatting(object sender, ListViewCellFormattingEventArgs e)
        {
            DetailListViewDataCellElement _element = e.CellElement as DetailListViewDataCellElement;
            if (_element != null && _element.Row.Selected)
            {
                _element.BorderColor = GeneralUIGlobals._radGridView_SelectedCell_BackColor;
                _element.BackColor = GeneralUIGlobals._radGridView_SelectedCell_BackColor;
            }
            else
            {
                e.CellElement.ResetValue(LightVisualElement.BorderColorProperty, Telerik.WinControls.ValueResetFlags.Local);
                e.CellElement.ResetValue(VisualElement.BackColorProperty, Telerik.WinControls.ValueResetFlags.Local);
            }
        }

        private void radListView_ItemMouseDoubleClick(object sender, ListViewItemEventArgs e)
        {
            // Sends the whole current selection rather than only the double-clicked item.
            ds(this, new FCLVActionEventArgs(FCLVActionEventArgs.ACTION.DOUBLE_CLICK,
                                                            radListView.SelectedItems));
        }

        #endregion
    }
}

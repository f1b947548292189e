using Telerik.WinControls;

namespace SysaRia
{
    partial class FolderContentsListViewUC
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenu FolderContentsContextMenu;
        private System.Windows.Forms.MenuItem FCC_MenuPreview;
        private System.Windows.Forms.MenuItem FCC_menuRestore;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem FFC_menuDelete;
        private System.Windows.Forms.MenuItem FCC_menuProperties;
        private System.Windows.Forms.ImageList m_FolderContentsImageList;
        private System.Windows.Forms.ContextMenu contextMenu_FC_Client;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.ContextMenu contextMenu_FC_Servers;
        private System.Windows.Forms.MenuItem menuItem15;
        private System.Windows.Forms.ContextMenu contextMenu_FC_BackupSet;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem11;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.ContextMenu contextMenu_FC_ClientGroup;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem menuItem13;
        private System.Windows.Forms.ContextMenu contextMenu_FC_Clients;
        private System.Windows.Forms.MenuItem menuItem14;
        private System.Windows.Forms.ContextMenu contextMenu_FC_Folder;
        private System.Windows.Forms.MenuItem menuItem18;
        private System.Windows.Forms.MenuItem menuItem19;
        private System.Windows.Forms.MenuItem menuItem20;
        private System.Windows.Forms.MenuItem menuItem21;
        private System.Windows.Forms.ContextMenu contextMenu_FC_Drive;
        private System.Windows.Forms.MenuItem menuItem17;
        private System.Windows.Forms.ContextMenu contextMenu_FC_Server;
        private System.Windows.Forms.MenuItem menuItem16;
        private System.Windows.Forms.MenuItem menuItem2;
        private Telerik.WinControls.UI.RadListView radListView;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripFolderContents;
        private System.Windows.Forms.ToolStripMenuItem previewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restoreToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_FC_Client;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_FC_Servers;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem_FC_Servers;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_FC_BackupSet;
        private System.Windows.Forms.ToolStripMenuItem toggleDeleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem viewLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem_FC_BackupSet;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_FC_ClientGroup;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem_FC_ClientGroup;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem_FC_ClientGroup;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_FC_Clients;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem_FC_Clients;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_FC_Folder;
        private System.Windows.Forms.ToolStripMenuItem restoreToolStripMenuItem_FC_Folder;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem_FC_Folder;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem_FC_Folder;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_FC_Drive;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem_FC_Drive;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_FC_Server;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem_FC_Server;

        private Telerik.WinControls.UI.ListViewDetailColumn _listColumnName;
        private Telerik.WinControls.UI.ListViewDetailColumn _listColumnFolder;
        private Telerik.WinControls.UI.ListViewDetailColumn _listColumnSize;
        private Telerik.WinControls.UI.ListViewDetailColumn _listColumnType;
        private Telerik.WinControls.UI.ListViewDetailColumn _listColumnModified;
        private Telerik.WinControls.UI.ListViewDetailColumn _listColumnBkupSvr;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
                typeof (FolderContentsListViewUC));
            this._listColumnName = new Telerik.WinControls.UI.ListViewDetailColumn("Column 0", "Name");
            this._listColumnFolder = new Telerik.WinControls.UI.ListViewDetailColumn("Column 1", "Folder");
            this._listColumnSize = new Telerik.WinControls.UI.ListViewDetailColumn("Column 2", "Size");
            this._listColumnType = new Telerik.WinControls.UI.ListViewDetailColumn("Column 3", "Type");
            this._listColumnModified = new Telerik.WinControls.UI.ListViewDetailColumn("Column 4", "Date Modified");
            this._listColumnBkupSvr = new Telerik.WinControls.UI.ListViewDetailColumn("Column 5", "Backup Server");
            this.FolderContentsContextMenu = new System.Windows.Forms.ContextMenu();
            this.FCC_MenuPreview = new System.Windows.Forms.MenuItem();
            this.FCC_menuRestore = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.FFC_menuDelete = new System.Windows.Forms.MenuItem();
            this.FCC_menuProperties = new System.Windows.Forms.MenuItem();
            this.m_FolderContentsImageList = new System.Windows.Forms.ImageList(this.components);
            this.contextMenu_FC_Client = new System.Windows.Forms.ContextMenu();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.contextMenu_FC_Servers = new System.Windows.Forms.ContextMenu();
            this.menuItem15 = new System.Windows.Forms.MenuItem();
            this.contextMenu_FC_BackupSet = new System.Windows.Forms.ContextMenu();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.contextMenu_FC_ClientGroup = new System.Windows.Forms.ContextMenu();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.contextMenu_FC_Clients = new System.Windows.Forms.ContextMenu();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.contextMenu_FC_Folder = new System.Windows.Forms.ContextMenu();
            this.menuItem18 = new System.Windows.Forms.MenuItem();
            this.menuItem19 = new System.Windows.Forms.MenuItem();
            this.menuItem20 = new System.Windows.Forms.MenuItem();
            this.menuItem21 = new System.Windows.Forms.MenuItem();
            this.contextMenu_FC_Drive = new System.Windows.Forms.ContextMenu();
            this.menuItem17 = new System.Windows.Forms.MenuItem();
            this.contextMenu_FC_Server = new System.Windows.Forms.ContextMenu();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.radListView = new Telerik.WinControls.UI.RadListView();
            this.contextMenuStripFolderContents = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.previewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_FC_Client = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.propertiesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_FC_Servers = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.propertiesToolStripMenuItem_FC_Servers = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_FC_BackupSet = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toggleDeleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.viewLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesToolStripMenuItem_FC_BackupSet = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_FC_ClientGroup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteToolStripMenuItem_FC_ClientGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.propertiesToolStripMenuItem_FC_ClientGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_FC_Clients = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.propertiesToolStripMenuItem_FC_Clients = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_FC_Folder = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.restoreToolStripMenuItem_FC_Folder = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem_FC_Folder = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesToolStripMenuItem_FC_Folder = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_FC_Drive = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.propertiesToolStripMenuItem_FC_Drive = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip_FC_Server = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.propertiesToolStripMenuItem_FC_Server = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.radListView)).BeginInit();
            this.contextMenuStripFolderContents.SuspendLayout();
            this.contextMenuStrip_FC_Client.SuspendLayout();
            this.contextMenuStrip_FC_Servers.SuspendLayout();
            this.contextMenuStrip_FC_BackupSet.SuspendLayout();
            this.contextMenuStrip_FC_ClientGroup.SuspendLayout();
            this.contextMenuStrip_FC_Clients.SuspendLayout();
            this.contextMenuStrip_FC_Folder.SuspendLayout();
            this.contextMenuStrip_FC_Drive.SuspendLayout();
            this.contextMenuStrip_FC_Server.SuspendLayout();
            this.SuspendLayout();

            // 
            // FolderContentsContextMenu
            // 
            this.FolderContentsContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                                   {
                                                                       this.FCC_MenuPreview,
                                                                       this.FCC_menuRestore,
                                                                       this.menuItem1,
                                                                       this.FFC_menuDelete,
                                                                       this.FCC_menuProperties
                                                                   });
            // 
            // FCC_MenuPreview
            // 
            this.FCC_MenuPreview.Index = 0;
            this.FCC_MenuPreview.Text = "Preview...";
            this.FCC_MenuPreview.Click += new System.EventHandler(this.FCC_MenuPreview_Click);
            // 
            // FCC_menuRestore
            // 
            this.FCC_menuRestore.Index = 1;
            this.FCC_menuRestore.Text = "Restore...";
            this.FCC_menuRestore.Click += new System.EventHandler(this.FCC_menuRestore_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.Text = "-";
            // 
            // FFC_menuDelete
            // 
            this.FFC_menuDelete.Index = 3;
            this.FFC_menuDelete.Text = "Delete...";
            this.FFC_menuDelete.Visible = false;
            this.FFC_menuDelete.Click += new System.EventHandler(this.FFC_menuDelete_Click);
            // 
            // FCC_menuProperties
            // 
            this.FCC_menuProperties.Index = 4;
            this.FCC_menuProperties.Text = "Properties...";
            this.FCC_menuProperties.Click += new System.EventHandler(this.FCC_menuProperties_Click);
            // 
            // m_FolderContentsImageList
            // 
            this.m_FolderContentsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_FolderContentsImageList.ImageStream")));
            this.m_FolderContentsImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_FolderContentsImageList.Images.SetKeyName(0, "folder_closed.png");
            this.m_FolderContentsImageList.Images.SetKeyName(1, "");
            this.m_FolderContentsImageList.Images.SetKeyName(2, "harddisk.png");
            this.m_FolderContentsImageList.Images.SetKeyName(3, "clients.png");
            this.m_FolderContentsImageList.Images.SetKeyName(4, "data_copy.png");
            this.m_FolderContentsImageList.Images.SetKeyName(5, "");
            this.m_FolderContentsImageList.Images.SetKeyName(6, "");
            this.m_FolderContentsImageList.Images.SetKeyName(7, "branch_element.png");
            this.m_FolderContentsImageList.Images.SetKeyName(8, "bs-scheduled-pendingdelete.png");
            this.m_FolderContentsImageList.Images.SetKeyName(9, "data.png");
            this.m_FolderContentsImageList.Images.SetKeyName(10, "");
            this.m_FolderContentsImageList.Images.SetKeyName(11, "");
            this.m_FolderContentsImageList.Images.SetKeyName(12, "workplace2.png");
            this.m_FolderContentsImageList.Images.SetKeyName(13, "workplace2_warning.png");
            this.m_FolderContentsImageList.Images.SetKeyName(14, "workplace2_noinfo.png");
            this.m_FolderContentsImageList.Images.SetKeyName(15, "workplace2_restore_only.png");
            this.m_FolderContentsImageList.Images.SetKeyName(16, "");
            this.m_FolderContentsImageList.Images.SetKeyName(17, "");
            this.m_FolderContentsImageList.Images.SetKeyName(18, "server.png");
            this.m_FolderContentsImageList.Images.SetKeyName(19, "server_warning.png");
            this.m_FolderContentsImageList.Images.SetKeyName(20, "server_noinfo.png");
            this.m_FolderContentsImageList.Images.SetKeyName(21, "branch.png");
            this.m_FolderContentsImageList.Images.SetKeyName(22, "branch_delete.png");
            this.m_FolderContentsImageList.Images.SetKeyName(23, "server_network.png");
            this.m_FolderContentsImageList.Images.SetKeyName(24, "restore_only_clients.png");
            this.m_FolderContentsImageList.Images.SetKeyName(25, "bs-scheduled-incomplete.png");
            this.m_FolderContentsImageList.Images.SetKeyName(26, "bs-scheduled-pendingdelete-incomplete.png");
            this.m_FolderContentsImageList.Images.SetKeyName(27, "bs-ondemand-incomplete.png");
            this.m_FolderContentsImageList.Images.SetKeyName(28, "bs-ondemand-pendingdelete-incomplete.png");
            // 
            // contextMenu_FC_Client
            // 
            this.contextMenu_FC_Client.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                              {
                                                                  this.menuItem8
                                                              });
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 0;
            this.menuItem8.Text = "Properties";
            this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // contextMenu_FC_Servers
            // 
            this.contextMenu_FC_Servers.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                               {
                                                                   this.menuItem15
                                                               });
            // 
            // menuItem15
            // 
            this.menuItem15.Index = 0;
            this.menuItem15.Text = "Properties";
            this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
            // 
            // contextMenu_FC_BackupSet
            // 
            this.contextMenu_FC_BackupSet.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                                 {
                                                                     this.menuItem4,
                                                                     this.menuItem11,
                                                                     this.menuItem2,
                                                                     this.menuItem6
                                                                 });
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 0;
            this.menuItem4.Text = "Toggle Delete";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 1;
            this.menuItem11.Text = "-";
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "View Log...";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 3;
            this.menuItem6.Text = "Properties";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // contextMenu_FC_ClientGroup
            // 
            this.contextMenu_FC_ClientGroup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                                   {
                                                                       this.menuItem9,
                                                                       this.menuItem12,
                                                                       this.menuItem13
                                                                   });
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 0;
            this.menuItem9.Text = "Delete";
            this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 1;
            this.menuItem12.Text = "-";
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 2;
            this.menuItem13.Text = "Properties";
            this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
            // 
            // contextMenu_FC_Clients
            // 
            this.contextMenu_FC_Clients.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                               {
                                                                   this.menuItem14
                                                               });
            // 
            // menuItem14
            // 
            this.menuItem14.Index = 0;
            this.menuItem14.Text = "Properties";
            this.menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
            // 
            // contextMenu_FC_Folder
            // 
            this.contextMenu_FC_Folder.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                              {
                                                                  this.menuItem18,
                                                                  this.menuItem19,
                                                                  this.menuItem20,
                                                                  this.menuItem21
                                                              });
            // 
            // menuItem18
            // 
            this.menuItem18.Index = 0;
            this.menuItem18.Text = "Restore...";
            this.menuItem18.Click += new System.EventHandler(this.menuItem18_Click);
            // 
            // menuItem19
            // 
            this.menuItem19.Index = 1;
            this.menuItem19.Text = "-";
            // 
            // menuItem20
            // 
            this.menuItem20.Index = 2;
            this.menuItem20.Text = "Delete...";
            this.menuItem20.Visible = false;
            this.menuItem20.Click += new System.EventHandler(this.menuItem20_Click);
            // 
            // menuItem21
            // 
            this.menuItem21.Index = 3;
            this.menuItem21.Text = "Properties...";
            this.menuItem21.Click += new System.EventHandler(this.menuItem21_Click);
            // 
            // contextMenu_FC_Drive
            // 
            this.contextMenu_FC_Drive.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                             {
                                                                 this.menuItem17
                                                             });
            // 
            // menuItem17
            // 
            this.menuItem17.Index = 0;
            this.menuItem17.Text = "Properties";
            this.menuItem17.Click += new System.EventHandler(this.menuItem17_Click);
            // 
            // contextMenu_FC_Server
            // 
            this.contextMenu_FC_Server.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                                                              {
                                                                  this.menuItem16
                                                              });
            // 
            // menuItem16
            // 
            this.menuItem16.Index = 0;
            this.menuItem16.Text = "Properties";
            this.menuItem16.Click += new System.EventHandler(this.menuItem16_Click);
            // 
            // radListView
            // 
            this.radListView.AllowColumnReorder = false;
            this.radListView.AllowEdit = false;
            this.radListView.AllowRemove = false;
            this._listColumnName.HeaderText = "Name";
            this._listColumnName.Width = 300F;
            this._listColumnFolder.HeaderText = "Folder";
            this._listColumnFolder.Width = 113F;
            this._listColumnSize.HeaderText = "Size";
            this._listColumnSize.Width = 70F;
            this._listColumnType.HeaderText = "Type";
            this._listColumnType.Width = 141F;
            this._listColumnModified.HeaderText = "Date Modified";
            this._listColumnModified.Width = 140F;
            this._listColumnBkupSvr.HeaderText = "Backup Server";
            this._listColumnBkupSvr.Width = 180F;
            this.radListView.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[]
                                                  {
                                                      this._listColumnName,
                                                      this._listColumnFolder,
                                                      this._listColumnSize,
                                                      this._listColumnType,
                                                      this._listColumnModified,
                                                      this._listColumnBkupSvr
                                                  });
            this.radListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radListView.EnableLassoSelection = true;
            this.radListView.ImageList = this.m_FolderContentsImageList;
            this.radListView.ItemSpacing = -1;
            this.radListView.Location = new System.Drawing.Point(0, 0);
            this.radListView.MultiSelect = true;
            this.radListView.Name = "radListView";
            this.radListView.SelectLastAddedItem = false;
            this.radListView.Size = new System.Drawing.Size(947, 272);
            this.radListView.SmallImageList = this.m_FolderContentsImageList;
            this.radListView.TabIndex = 1;
            this.radListView.Text = "radListView1";
            this.radListView.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;

            this.radListView.SelectedIndexChanged += new System.EventHandler(this.radListView_SelectedIndexChanged);
            this.radListView.ItemMouseDown

                += new Telerik.WinControls.UI.ListViewItemMouseEventHandler(this.radListView_ItemMouseDown);
            this.radListView.ItemMouseDoubleClick

                += new Telerik.WinControls.UI.ListViewItemEventHandler(this.radListView_ItemMouseDoubleClick);
            this.radListView.VisualItemFormatting

                += new Telerik.WinControls.UI.ListViewVisualItemEventHandler(this.radListView_VisualItemFormatting);
            this.radListView.CellFormatting

                += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.radListView_CellFormatting);
            this.radListView.DoubleClick += new System.EventHandler(this.radListView_DoubleClick);
            this.radListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.radListView_MouseUp);
            // 
            // contextMenuStripFolderContents
            // 
            this.contextMenuStripFolderContents.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                                   {
                                                                       this.previewToolStripMenuItem,
                                                                       this.restoreToolStripMenuItem,
                                                                       this.toolStripSeparator1,
                                                                       this.deleteToolStripMenuItem,
                                                                       this.propertiesToolStripMenuItem
                                                                   });
            this.contextMenuStripFolderContents.Name = "contextMenuStripFolderContents";
            this.contextMenuStripFolderContents.Size = new System.Drawing.Size(128, 98);
            // 
            // previewToolStripMenuItem
            // 
            this.previewToolStripMenuItem.Name = "previewToolStripMenuItem";
            this.previewToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.previewToolStripMenuItem.Text = "Preview...";
            this.previewToolStripMenuItem.Click += new System.EventHandler(this.previewToolStripMenuItem_Click);
            // 
            // restoreToolStripMenuItem
            // 
            this.restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
            this.restoreToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.restoreToolStripMenuItem.Text = "Restore...";
            this.restoreToolStripMenuItem.Click += new System.EventHandler(this.restoreToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(124, 6);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.deleteToolStripMenuItem.Text = "Delete...";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.propertiesToolStripMenuItem.Text = "Properties";
            this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
            // 
            // contextMenuStrip_FC_Client
            // 
            this.contextMenuStrip_FC_Client.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                               {
                                                                   this.propertiesToolStripMenuItem1
                                                               });
            this.contextMenuStrip_FC_Client.Name = "contextMenuStrip_FC_Client";
            this.contextMenuStrip_FC_Client.Size = new System.Drawing.Size(137, 26);
            // 
            // propertiesToolStripMenuItem1
            // 
            this.propertiesToolStripMenuItem1.Name = "propertiesToolStripMenuItem1";
            this.propertiesToolStripMenuItem1.Size = new System.Drawing.Size(136, 22);
            this.propertiesToolStripMenuItem1.Text = "Properties...";
            this.propertiesToolStripMenuItem1.Click += new System.EventHandler(this.propertiesToolStripMenuItem1_Click);
            // 
            // contextMenuStrip_FC_Servers
            // 
            this.contextMenuStrip_FC_Servers.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                                {
                                                                    this.propertiesToolStripMenuItem_FC_Servers
                                                                });
            this.contextMenuStrip_FC_Servers.Name = "contextMenuStrip_FC_Servers";
            this.contextMenuStrip_FC_Servers.Size = new System.Drawing.Size(137, 26);
            // 
            // propertiesToolStripMenuItem_FC_Servers
            // 
            this.propertiesToolStripMenuItem_FC_Servers.Name = "propertiesToolStripMenuItem_FC_Servers";
            this.propertiesToolStripMenuItem_FC_Servers.Size = new System.Drawing.Size(136, 22);
            this.propertiesToolStripMenuItem_FC_Servers.Text = "Properties...";
            this.propertiesToolStripMenuItem_FC_Servers.Click += new System.EventHandler(
                this.propertiesToolStripMenuItem_FC_Servers_Click);
            // 
            // contextMenuStrip_FC_BackupSet
            // 
            this.contextMenuStrip_FC_BackupSet.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                                   {
                                                                       this.toggleDeleteToolStripMenuItem,
                                                                       this.toolStripSeparator2,
                                                                       this.viewLogToolStripMenuItem,
                                                                       this.propertiesToolStripMenuItem_FC_BackupSet
                                                                   });
            this.contextMenuStrip_FC_BackupSet.Name = "contextMenuStrip_FC_BackupSet";
            this.contextMenuStrip_FC_BackupSet.Size = new System.Drawing.Size(148, 76);
            // 
            // toggleDeleteToolStripMenuItem
            // 
            this.toggleDeleteToolStripMenuItem.Name = "toggleDeleteToolStripMenuItem";
            this.toggleDeleteToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
            this.toggleDeleteToolStripMenuItem.Text = "Toggle Delete";
            this.toggleDeleteToolStripMenuItem.Click += new System.EventHandler(this.toggleDeleteToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(144, 6);
            // 
            // viewLogToolStripMenuItem
            // 
            this.viewLogToolStripMenuItem.Name = "viewLogToolStripMenuItem";
            this.viewLogToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
            this.viewLogToolStripMenuItem.Text = "View Log...";
            this.viewLogToolStripMenuItem.Click += new System.EventHandler(this.viewLogToolStripMenuItem_Click);
            // 
            // propertiesToolStripMenuItem_FC_BackupSet
            // 
            this.propertiesToolStripMenuItem_FC_BackupSet.Name = "propertiesToolStripMenuItem_FC_BackupSet";
            this.propertiesToolStripMenuItem_FC_BackupSet.Size = new System.Drawing.Size(147, 22);
            this.propertiesToolStripMenuItem_FC_BackupSet.Text = "Properties...";
            this.propertiesToolStripMenuItem_FC_BackupSet.Click += new System.EventHandler(
                this.propertiesToolStripMenuItem_FC_BackupSet_Click);
            // 
            // contextMenuStrip_FC_ClientGroup
            // 
            this.contextMenuStrip_FC_ClientGroup.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                                    {
                                                                        this.deleteToolStripMenuItem_FC_ClientGroup,
                                                                        this.toolStripSeparator3,
                                                                        this.propertiesToolStripMenuItem_FC_ClientGroup
                                                                    });
            this.contextMenuStrip_FC_ClientGroup.Name = "contextMenuStrip_FC_ClientGroup";
            this.contextMenuStrip_FC_ClientGroup.Size = new System.Drawing.Size(137, 54);
            // 
            // deleteToolStripMenuItem_FC_ClientGroup
            // 
            this.deleteToolStripMenuItem_FC_ClientGroup.Name = "deleteToolStripMenuItem_FC_ClientGroup";
            this.deleteToolStripMenuItem_FC_ClientGroup.Size = new System.Drawing.Size(136, 22);
            this.deleteToolStripMenuItem_FC_ClientGroup.Text = "Delete...";
            this.deleteToolStripMenuItem_FC_ClientGroup.Click += new System.EventHandler(
                this.deleteToolStripMenuItem_FC_ClientGroup_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(133, 6);
            // 
            // propertiesToolStripMenuItem_FC_ClientGroup
            // 
            this.propertiesToolStripMenuItem_FC_ClientGroup.Name = "propertiesToolStripMenuItem_FC_ClientGroup";
            this.propertiesToolStripMenuItem_FC_ClientGroup.Size = new System.Drawing.Size(136, 22);
            this.propertiesToolStripMenuItem_FC_ClientGroup.Text = "Properties...";
            this.propertiesToolStripMenuItem_FC_ClientGroup.Click += new System.EventHandler(
                this.propertiesToolStripMenuItem_FC_ClientGroup_Click);
            // 
            // contextMenuStrip_FC_Clients
            // 
            this.contextMenuStrip_FC_Clients.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                                {
                                                                    this.propertiesToolStripMenuItem_FC_Clients
                                                                });
            this.contextMenuStrip_FC_Clients.Name = "contextMenuStrip_FC_Clients";
            this.contextMenuStrip_FC_Clients.Size = new System.Drawing.Size(137, 26);
            // 
            // propertiesToolStripMenuItem_FC_Clients
            // 
            this.propertiesToolStripMenuItem_FC_Clients.Name = "propertiesToolStripMenuItem_FC_Clients";
            this.propertiesToolStripMenuItem_FC_Clients.Size = new System.Drawing.Size(136, 22);
            this.propertiesToolStripMenuItem_FC_Clients.Text = "Properties...";
            this.propertiesToolStripMenuItem_FC_Clients.Click += new System.EventHandler(
                this.propertiesToolStripMenuItem_FC_Clients_Click);
            // 
            // contextMenuStrip_FC_Folder
            // 
            this.contextMenuStrip_FC_Folder.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                               {
                                                                   this.restoreToolStripMenuItem_FC_Folder,
                                                                   this.toolStripSeparator4,
                                                                   this.deleteToolStripMenuItem_FC_Folder,
                                                                   this.propertiesToolStripMenuItem_FC_Folder
                                                               });
            this.contextMenuStrip_FC_Folder.Name = "contextMenuStrip_FC_Folder";
            this.contextMenuStrip_FC_Folder.Size = new System.Drawing.Size(137, 76);
            // 
            // restoreToolStripMenuItem_FC_Folder
            // 
            this.restoreToolStripMenuItem_FC_Folder.Name = "restoreToolStripMenuItem_FC_Folder";
            this.restoreToolStripMenuItem_FC_Folder.Size = new System.Drawing.Size(136, 22);
            this.restoreToolStripMenuItem_FC_Folder.Text = "Restore...";
            this.restoreToolStripMenuItem_FC_Folder.Click += new System.EventHandler(
                this.restoreToolStripMenuItem_FC_Folder_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(133, 6);
            // 
            // deleteToolStripMenuItem_FC_Folder
            // 
            this.deleteToolStripMenuItem_FC_Folder.Name = "deleteToolStripMenuItem_FC_Folder";
            this.deleteToolStripMenuItem_FC_Folder.Size = new System.Drawing.Size(136, 22);
            this.deleteToolStripMenuItem_FC_Folder.Text = "Delete...";
            this.deleteToolStripMenuItem_FC_Folder.Click += new System.EventHandler(
                this.deleteToolStripMenuItem_FC_Folder_Click);
            // 
            // propertiesToolStripMenuItem_FC_Folder
            // 
            this.propertiesToolStripMenuItem_FC_Folder.Name = "propertiesToolStripMenuItem_FC_Folder";
            this.propertiesToolStripMenuItem_FC_Folder.Size = new System.Drawing.Size(136, 22);
            this.propertiesToolStripMenuItem_FC_Folder.Text = "Properties...";
            this.propertiesToolStripMenuItem_FC_Folder.Click += new System.EventHandler(
                this.propertiesToolStripMenuItem_FC_Folder_Click);
            // 
            // contextMenuStrip_FC_Drive
            // 
            this.contextMenuStrip_FC_Drive.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                              {
                                                                  this.propertiesToolStripMenuItem_FC_Drive
                                                              });
            this.contextMenuStrip_FC_Drive.Name = "contextMenuStrip_FC_Drive";
            this.contextMenuStrip_FC_Drive.Size = new System.Drawing.Size(137, 26);
            // 
            // propertiesToolStripMenuItem_FC_Drive
            // 
            this.propertiesToolStripMenuItem_FC_Drive.Name = "propertiesToolStripMenuItem_FC_Drive";
            this.propertiesToolStripMenuItem_FC_Drive.Size = new System.Drawing.Size(136, 22);
            this.propertiesToolStripMenuItem_FC_Drive.Text = "Properties...";
            this.propertiesToolStripMenuItem_FC_Drive.Click += new System.EventHandler(
                this.propertiesToolStripMenuItem_FC_Drive_Click);
            // 
            // contextMenuStrip_FC_Server
            // 
            this.contextMenuStrip_FC_Server.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
                                                               {
                                                                   this.propertiesToolStripMenuItem_FC_Server
                                                               });
            this.contextMenuStrip_FC_Server.Name = "contextMenuStrip_FC_Server";
            this.contextMenuStrip_FC_Server.Size = new System.Drawing.Size(137, 26);
            // 
            // propertiesToolStripMenuItem_FC_Server
            // 
            this.propertiesToolStripMenuItem_FC_Server.Name = "propertiesToolStripMenuItem_FC_Server";
            this.propertiesToolStripMenuItem_FC_Server.Size = new System.Drawing.Size(136, 22);
            this.propertiesToolStripMenuItem_FC_Server.Text = "Properties...";
            this.propertiesToolStripMenuItem_FC_Server.Click += new System.EventHandler(
                this.propertiesToolStripMenuItem_FC_Server_Click);

            // 
            // FolderContentsListViewUC
            //
            this.Controls.Add(this.radListView);
            this.Name = "FolderContentsListViewUC";
            this.Size = new System.Drawing.Size(947, 272);
            ((System.ComponentModel.ISupportInitialize) (this.radListView)).EndInit();
            this.contextMenuStripFolderContents.ResumeLayout(false);
            this.contextMenuStrip_FC_Client.ResumeLayout(false);
            this.contextMenuStrip_FC_Servers.ResumeLayout(false);
            this.contextMenuStrip_FC_BackupSet.ResumeLayout(false);
            this.contextMenuStrip_FC_ClientGroup.ResumeLayout(false);
            this.contextMenuStrip_FC_Clients.ResumeLayout(false);
            this.contextMenuStrip_FC_Folder.ResumeLayout(false);
            this.contextMenuStrip_FC_Drive.ResumeLayout(false);
            this.contextMenuStrip_FC_Server.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}

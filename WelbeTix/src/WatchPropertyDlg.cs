/*
 * Lets the user edit a list of WatchedFolder objects handed in through WatchedFolders: which
 * folders to back up, and for each one its real-time and sub-folder options and its folder and
 * file filters. The top list view shows one row per folder, and row i stands for
 * m_arWatchedFolders[i]. Selecting a row runs SetupControls, which copies that folder's settings
 * into the option checkboxes and the two filter pages. Edits to those controls are written
 * straight into the selected WatchedFolder and set Modified. m_bDoingSetup keeps that copying step
 * from marking the dialog as changed; WatchedFolders must be set before the form loads, because
 * OnLoad runs Init.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace WelbeTix
{
	/// <summary>
	/// Summary description for WatchPropertyDlg.
	/// </summary>
	public class WatchPropertyDlg : Telerik.WinControls.UI.RadForm
	{
		/// <summary>
		/// Folders being edited, kept in the same order as the rows of radListViewFolders so a
		/// selected index can be used directly as an index here; any add or remove must change both
		/// at the same position.
		/// </summary>
		private ArrayList m_arWatchedFolders = new ArrayList();
		private FilterEditType m_CurrentFilterTypeShowing = FilterEditType.Folders;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.CheckBox checkboxRTMonitor;
		private System.Windows.Forms.CheckBox checkBoxMonitorSubFolders;
		RadButton radButtonOK;
		RadButton radButtonCancel;
		private RadButton radButtonAddFolder;
		private RadButton radButtonRemoveFolder;
		private RadPageView radPageViewFolders;
		private RadPageViewPage radPageViewPageFolderFilters;
		private RadDropDownList radDropDownListFolderFilterOp;
		private RadPageViewPage radPageViewPageFileFilters;
		private RadButton radButtonRemoveFolderFilter;
		private RadButton radButtonAddFolderFilter;
		private RadListView radListViewFolderFilters;
		private RadButton radButtonRemoveFileFilter;
		private RadListView radListViewFileFilters;
		private RadButton radButtonAddFileFilter;
		private RadDropDownList radDropDownListFileFilterOp;
		private RadPageViewPage radPageViewPageOptions;
		/// <summary>
		/// True only while SetupControls is loading a folder into the controls; the change handlers
		/// fired by those assignments still store the value but leave Modified alone.
		/// </summary>
		private bool m_bDoingSetup = false;
		private bool m_bModified = false;
		private RadListView radListViewFolders;

		public WatchPropertyDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Telerik.WinControls.UI.RadListDataItem radListDataItem1 = new Telerik.WinControls.UI.RadListDataItem();
			Telerik.WinControls.UI.RadListDataItem radListDataItem2 = new Telerik.WinControls.UI.RadListDataItem();
			Telerik.WinControls.UI.RadListDataItem radListDataItem3 = new Telerik.WinControls.UI.RadListDataItem();
			Telerik.WinControls.UI.RadListDataItem radListDataItem4 = new Telerik.WinControls.UI.RadListDataItem();
			this.checkboxRTMonitor = new System.Windows.Forms.CheckBox();
			this.checkBoxMonitorSubFolders = new System.Windows.Forms.CheckBox();
			this.radButtonOK = new Telerik.WinControls.UI.RadButton();
			this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
			this.radButtonAddFolder = new Telerik.WinControls.UI.RadButton();
			this.radButtonRemoveFolder = new Telerik.WinControls.UI.RadButton();
			this.radPageViewFolders = new Telerik.WinControls.UI.RadPageView();
			this.radPageViewPageFolderFilters = new Telerik.WinControls.UI.RadPageViewPage();
			this.radButtonRemoveFolderFilter = new Telerik.WinControls.UI.RadButton();
			this.radButtonAddFolderFilter = new Telerik.WinControls.UI.RadButton();
			this.radListViewFolderFilters = new Telerik.WinControls.UI.RadListView();
			this.radDropDownListFolderFilterOp = new Telerik.WinControls.UI.RadDropDownList();
			this.radPageViewPageFileFilters = new Telerik.WinControls.UI.RadPageViewPage();
			this.radButtonRemoveFileFilter = new Telerik.WinControls.UI.RadButton();
			this.radButtonAddFileFilter = new Telerik.WinControls.UI.RadButton();
			this.radListViewFileFilters = new Telerik.WinControls.UI.RadListView();
			this.radDropDownListFileFilterOp = new Telerik.WinControls.UI.RadDropDownList();
			this.radPageViewPageOptions = new Telerik.WinControls.UI.RadPageViewPage();
			this.radListViewFolders = new Telerik.WinControls.UI.RadListView();
			((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonAddFolder)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonRemoveFolder)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radPageViewFolders)).BeginInit();
			this.radPageViewFolders.SuspendLayout();
			this.radPageViewPageFolderFilters.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonRemoveFolderFilter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonAddFolderFilter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radListViewFolderFilters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radDropDownListFolderFilterOp)).BeginInit();
			this.radPageViewPageFileFilters.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonRemoveFileFilter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonAddFileFilter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radListViewFileFilters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radDropDownListFileFilterOp)).BeginInit();
			this.radPageViewPageOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radListViewFolders)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// checkboxRTMonitor
			// 
			this.checkboxRTMonitor.Location = new System.Drawing.Point(18, 16);
			this.checkboxRTMonitor.Name = "checkboxRTMonitor";
			this.checkboxRTMonitor.Size = new System.Drawing.Size(453, 28);
			this.checkboxRTMonitor.TabIndex = 17;
			this.checkboxRTMonitor.Text = "Monitor this folder in real-time (backup changes as and when they occur)";
			this.checkboxRTMonitor.CheckedChanged += new System.EventHandler(this.checkboxRTMonitor_CheckedChanged);
			// 
			// checkBoxMonitorSubFolders
			// 
			this.checkBoxMonitorSubFolders.Location = new System.Drawing.Point(18, 39);
			this.checkBoxMonitorSubFolders.Name = "checkBoxMonitorSubFolders";
			this.checkBoxMonitorSubFolders.Size = new System.Drawing.Size(400, 28);
			this.checkBoxMonitorSubFolders.TabIndex = 16;
			this.checkBoxMonitorSubFolders.Text = "Monitor sub-folders of this folder";
			this.checkBoxMonitorSubFolders.CheckedChanged += new System.EventHandler(this.checkBoxMonitorSubFolders_CheckedChanged);
			// 
			// radButtonOK
			// 
			this.radButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.radButtonOK.Location = new System.Drawing.Point(377, 432);
			this.radButtonOK.Name = "radButtonOK";
			this.radButtonOK.Size = new System.Drawing.Size(75, 27);
			this.radButtonOK.TabIndex = 13;
			this.radButtonOK.Text = "OK";
			// 
			// radButtonCancel
			// 
			this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.radButtonCancel.Location = new System.Drawing.Point(458, 432);
			this.radButtonCancel.Name = "radButtonCancel";
			this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
			this.radButtonCancel.TabIndex = 14;
			this.radButtonCancel.Text = "Cancel";
			// 
			// radButtonAddFolder
			// 
			this.radButtonAddFolder.Location = new System.Drawing.Point(458, 12);
			this.radButtonAddFolder.Name = "radButtonAddFolder";
			this.radButtonAddFolder.Size = new System.Drawing.Size(75, 27);
			this.radButtonAddFolder.TabIndex = 18;
			this.radButtonAddFolder.Text = "Add Folder";
			this.radButtonAddFolder.Click += new System.EventHandler(this.radButtonAddFolder_Click);
			// 
			// radButtonRemoveFolder
			// 
			this.radButtonRemoveFolder.Location = new System.Drawing.Point(458, 45);
			this.radButtonRemoveFolder.Name = "radButtonRemoveFolder";
			this.radButtonRemoveFolder.Size = new System.Drawing.Size(75, 27);
			this.radButtonRemoveFolder.TabIndex = 19;
			this.radButtonRemoveFolder.Text = "Remove";
			this.radButtonRemoveFolder.Click += new System.EventHandler(this.radButtonRemoveFolder_Click);
			// 
			// radPageViewFolders
			// 
			this.radPageViewFolders.Controls.Add(this.radPageViewPageFolderFilters);
			this.radPageViewFolders.Controls.Add(this.radPageViewPageFileFilters);
			this.radPageViewFolders.Controls.Add(this.radPageViewPageOptions);
			this.radPageViewFolders.Location = new System.Drawing.Point(12, 150);
			this.radPageViewFolders.Name = "radPageViewFolders";
			// 
			// 
			// 
			((Telerik.WinControls.UI.RadPageViewStripElement)(this.radPageViewFolders.GetChildAt(0))).StripButtons = Telerik.WinControls.UI.StripViewButtons.None;
			this.radPageViewFolders.SelectedPage = this.radPageViewPageFolderFilters;
			this.radPageViewFolders.Size = new System.Drawing.Size(521, 276);
			this.radPageViewFolders.TabIndex = 15;
			this.radPageViewFolders.Text = "radPageView1";
			// 
			// radPageViewPageFolderFilters
			// 
			this.radPageViewPageFolderFilters.Controls.Add(this.radButtonRemoveFolderFilter);
			this.radPageViewPageFolderFilters.Controls.Add(this.radButtonAddFolderFilter);
			this.radPageViewPageFolderFilters.Controls.Add(this.radListViewFolderFilters);
			this.radPageViewPageFolderFilters.Controls.Add(this.radDropDownListFolderFilterOp);
			this.radPageViewPageFolderFilters.Location = new System.Drawing.Point(10, 37);
			this.radPageViewPageFolderFilters.Name = "radPageViewPageFolderFilters";
			this.radPageViewPageFolderFilters.Size = new System.Drawing.Size(500, 228);
			this.radPageViewPageFolderFilters.Text = "Folder Filters";
			// 
			// radButtonRemoveFolderFilter
			// 
			this.radButtonRemoveFolderFilter.Location = new System.Drawing.Point(373, 15);
			this.radButtonRemoveFolderFilter.Name = "radButtonRemoveFolderFilter";
			this.radButtonRemoveFolderFilter.Size = new System.Drawing.Size(126, 27);
			this.radButtonRemoveFolderFilter.TabIndex = 3;
			this.radButtonRemoveFolderFilter.Text = "Remove Folder Filter";
			this.radButtonRemoveFolderFilter.Click += new System.EventHandler(this.radButtonRemoveFolderFilter_Click);
			// 
			// radButtonAddFolderFilter
			// 
			this.radButtonAddFolderFilter.Location = new System.Drawing.Point(241, 15);
			this.radButtonAddFolderFilter.Name = "radButtonAddFolderFilter";
			this.radButtonAddFolderFilter.Size = new System.Drawing.Size(126, 27);
			this.radButtonAddFolderFilter.TabIndex = 2;
			this.radButtonAddFolderFilter.Text = "Add Folder Filter";
			this.radButtonAddFolderFilter.Click += new System.EventHandler(this.radButtonAddFolderFilter_Click);
			// 
			// radListViewFolderFilters
			// 
			this.radListViewFolderFilters.AllowEdit = false;
			this.radListViewFolderFilters.Location = new System.Drawing.Point(13, 54);
			this.radListViewFolderFilters.Name = "radListViewFolderFilters";
			this.radListViewFolderFilters.Size = new System.Drawing.Size(486, 173);
			this.radListViewFolderFilters.TabIndex = 1;
			this.radListViewFolderFilters.Text = "radListView1";
			// 
			// radDropDownListFolderFilterOp
			// 
			this.radDropDownListFolderFilterOp.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			radListDataItem1.Text = "Only backup these sub-folders";
			radListDataItem1.TextWrap = true;
			radListDataItem2.Selected = true;
			radListDataItem2.Text = "Don\'t backup these sub-folders";
			radListDataItem2.TextWrap = true;
			this.radDropDownListFolderFilterOp.Items.Add(radListDataItem1);
			this.radDropDownListFolderFilterOp.Items.Add(radListDataItem2);
			this.radDropDownListFolderFilterOp.Location = new System.Drawing.Point(13, 18);
			this.radDropDownListFolderFilterOp.Name = "radDropDownListFolderFilterOp";
			this.radDropDownListFolderFilterOp.Size = new System.Drawing.Size(212, 20);
			this.radDropDownListFolderFilterOp.TabIndex = 0;
			this.radDropDownListFolderFilterOp.Text = "Don\'t backup these sub-folders";
			this.radDropDownListFolderFilterOp.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.radDropDownListFolderFilterOp_SelectedIndexChanged);
			// 
			// radPageViewPageFileFilters
			// 
			this.radPageViewPageFileFilters.Controls.Add(this.radButtonRemoveFileFilter);
			this.radPageViewPageFileFilters.Controls.Add(this.radButtonAddFileFilter);
			this.radPageViewPageFileFilters.Controls.Add(this.radListViewFileFilters);
			this.radPageViewPageFileFilters.Controls.Add(this.radDropDownListFileFilterOp);
			this.radPageViewPageFileFilters.Location = new System.Drawing.Point(10, 37);
			this.radPageViewPageFileFilters.Name = "radPageViewPageFileFilters";
			this.radPageViewPageFileFilters.Size = new System.Drawing.Size(500, 228);
			this.radPageViewPageFileFilters.Text = "File Filters";
			// 
			// radButtonRemoveFileFilter
			// 
			this.radButtonRemoveFileFilter.Location = new System.Drawing.Point(373, 15);
			this.radButtonRemoveFileFilter.Name = "radButtonRemoveFileFilter";
			this.radButtonRemoveFileFilter.Size = new System.Drawing.Size(126, 27);
			this.radButtonRemoveFileFilter.TabIndex = 7;
			this.radButtonRemoveFileFilter.Text = "Remove File Filter";
			this.radButtonRemoveFileFilter.Click += new System.EventHandler(this.radButtonRemoveFileFilter_Click);
			// 
			// radButtonAddFileFilter
			// 
			this.radButtonAddFileFilter.Location = new System.Drawing.Point(241, 15);
			this.radButtonAddFileFilter.Name = "radButtonAddFileFilter";
			this.radButtonAddFileFilter.Size = new System.Drawing.Size(126, 27);
			this.radButtonAddFileFilter.TabIndex = 6;
			this.radButtonAddFileFilter.Text = "Add File Filter";
			this.radButtonAddFileFilter.Click += new System.EventHandler(this.radButtonAddFileFilter_Click);
			// 
			// radListViewFileFilters
			// 
			this.radListViewFileFilters.AllowEdit = false;
			this.radListViewFileFilters.Location = new System.Drawing.Point(13, 54);
			this.radListViewFileFilters.Name = "radListViewFileFilters";
			this.radListViewFileFilters.Size = new System.Drawing.Size(486, 173);
			this.radListViewFileFilters.TabIndex = 5;
			this.radListViewFileFilters.Text = "radListView1";
			// 
			// radDropDownListFileFilterOp
			// 
			this.radDropDownListFileFilterOp.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			radListDataItem3.Text = "Only backup these file types";
			radListDataItem3.TextWrap = true;
			radListDataItem4.Selected = true;
			radListDataItem4.Text = "Don\'t backup these file types";
			radListDataItem4.TextWrap = true;
			this.radDropDownListFileFilterOp.Items.Add(radListDataItem3);
			this.radDropDownListFileFilterOp.Items.Add(radListDataItem4);
			this.radDropDownListFileFilterOp.Location = new System.Drawing.Point(13, 18);
			this.radDropDownListFileFilterOp.Name = "radDropDownListFileFilterOp";
			this.radDropDownListFileFilterOp.Size = new System.Drawing.Size(212, 20);
			this.radDropDownListFileFilterOp.TabIndex = 4;
			this.radDropDownListFileFilterOp.Text = "Don\'t backup these file types";
			this.radDropDownListFileFilterOp.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.radDropDownListFileFilterOp_SelectedIndexChanged);
			// 
			// radPageViewPageOptions
			// 
			this.radPageViewPageOptions.Controls.Add(this.checkBoxMonitorSubFolders);
			this.radPageViewPageOptions.Controls.Add(this.checkboxRTMonitor);
			this.radPageViewPageOptions.Location = new System.Drawing.Point(10, 37);
			this.radPageViewPageOptions.Name = "radPageViewPageOptions";
			this.radPageViewPageOptions.Size = new System.Drawing.Size(500, 228);
			this.radPageViewPageOptions.Text = "Options";
			// 
			// radListViewFolders
			// 
			this.radListViewFolders.AllowEdit = false;
			this.radListViewFolders.Location = new System.Drawing.Point(12, 12);
			this.radListViewFolders.Name = "radListViewFolders";
			this.radListViewFolders.Size = new System.Drawing.Size(440, 132);
			this.radListViewFolders.TabIndex = 20;
			this.radListViewFolders.Text = "radListView1";
			this.radListViewFolders.SelectedItemChanged += new System.EventHandler(this.radListViewFolders_SelectedItemChanged);
			// 
			// WatchPropertyDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(544, 470);
			this.ControlBox = false;
			this.Controls.Add(this.radPageViewFolders);
			this.Controls.Add(this.radListViewFolders);
			this.Controls.Add(this.radButtonRemoveFolder);
			this.Controls.Add(this.radButtonAddFolder);
			this.Controls.Add(this.radButtonCancel);
			this.Controls.Add(this.radButtonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WatchPropertyDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.ShowInTaskbar = false;
			this.Text = "Define Folders to Backup";
			((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonAddFolder)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonRemoveFolder)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radPageViewFolders)).EndInit();
			this.radPageViewFolders.ResumeLayout(false);
			this.radPageViewPageFolderFilters.ResumeLayout(false);
			this.radPageViewPageFolderFilters.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonRemoveFolderFilter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonAddFolderFilter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radListViewFolderFilters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radDropDownListFolderFilterOp)).EndInit();
			this.radPageViewPageFileFilters.ResumeLayout(false);
			this.radPageViewPageFileFilters.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonRemoveFileFilter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonAddFileFilter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radListViewFileFilters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radDropDownListFileFilterOp)).EndInit();
			this.radPageViewPageOptions.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radListViewFolders)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The dialog edits this list in place, so the caller's own list reflects added and removed
		/// folders and changed filters once the dialog closes.
		/// </summary>
		public ArrayList WatchedFolders
		{
			get
			{
				return m_arWatchedFolders;
			}
			set
			{
				m_arWatchedFolders = value;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			Init();
		}
		/// <summary>
		/// Fills the folder list in array order, holding back any entry named "My Documents". That
		/// entry is removed and replaced by a "Documents &amp; Settings" folder with three
		/// sub-folder filters, added at the end of both the array and the list so their orders
		/// still match. Because this changes the caller's data, Modified is set.
		/// </summary>
		private void Init()
		{
			WatchedFolder profilesWatchedFolders = null;
			foreach (WatchedFolder folder in m_arWatchedFolders)
			{
				if (folder.Folder == "My Documents")
				{
					profilesWatchedFolders = folder;
				}
				else
				{
					radListViewFolders.Items.Add(folder.Folder);
				}
			}
			if (profilesWatchedFolders != null)
			{
				// remove the original watched folder
				m_arWatchedFolders.Remove(profilesWatchedFolders);

				// create the new watched folder
				WatchedFolder folder = new WatchedFolder("Documents & Settings", true);
				folder.AddSubFolderFilter("*\\Documents\\");
				folder.AddSubFolderFilter("*\\Shared Documents\\");
				folder.AddSubFolderFilter("*\\My Documents\\");
				// add it to the watched folders group
				m_arWatchedFolders.Add(folder);
				radListViewFolders.Items.Add(folder.Folder);
				Modified = true;
			}
			// With no folders the selection stays -1, and SetupControls then disables the
			// per-folder controls.
			if (radListViewFolders.Items.Count > 0)
			{
				radListViewFolders.SelectedIndex = 0;
			}
			SetupControls(radListViewFolders.SelectedIndex);
		}
		public bool Modified
		{
			get
			{
				return m_bModified;
			}
			set
			{
				m_bModified = value;
			}
		}
		/// <summary>
		/// Enables or disables every per-folder control together; the folder add and remove buttons
		/// and OK/Cancel are not touched.
		/// </summary>
		private void EnableBoxes(bool bEnable)
		{
			checkboxRTMonitor.Enabled = bEnable;
			checkBoxMonitorSubFolders.Enabled = bEnable;
			radDropDownListFileFilterOp.Enabled = bEnable;
			radDropDownListFolderFilterOp.Enabled = bEnable;
			radListViewFileFilters.Enabled = bEnable;
			radListViewFolderFilters.Enabled = bEnable;
			radButtonRemoveFileFilter.Enabled = bEnable;
			radButtonRemoveFolderFilter.Enabled = bEnable;
			radButtonAddFileFilter.Enabled = bEnable;
			radButtonAddFolderFilter.Enabled = bEnable;
		}
		private void SetupControls(int iIndex)
		{
			// An index past the end of the array leaves the controls unchanged instead of
			// throwing.
			if (iIndex >= m_arWatchedFolders.Count)
			{
				return;
			}
			if (iIndex == -1)
			{
				// no item selected
				EnableBoxes(false);
				return;
			}
			EnableBoxes(true);

			m_bDoingSetup = true;
			WatchedFolder folder = (WatchedFolder)m_arWatchedFolders[iIndex];
			checkboxRTMonitor.Checked = folder.RTMonitor;
			// Overrides the EnableBoxes(true) call above: the sub-folder option stays disabled for
			// special folders.
			checkBoxMonitorSubFolders.Enabled = !folder.SpecialFolder;
			checkBoxMonitorSubFolders.Checked = folder.IncludeSubFolders;

			// Must run while m_bDoingSetup is true, because setting the drop-down indexes fires
			// their handlers.
			SetupFilterControls();
			m_bDoingSetup = false;
		}
		/// <summary>
		/// Maps the folder list selection to its WatchedFolder; returns null for no selection or an
		/// index with no matching array entry.
		/// </summary>
		private WatchedFolder GetCurrentWatchedFolder()
		{
			int iIndex = radListViewFolders.SelectedIndex;
			if (iIndex != -1)
			{
				if (iIndex < m_arWatchedFolders.Count)
				{
					return (WatchedFolder)m_arWatchedFolders[iIndex];
				}
			}
			return null;
		}
		/// <summary>
		/// Same bounds check as GetCurrentWatchedFolder, but for any index, so RemoveFolder can act
		/// on rows other than the selected one.
		/// </summary>
		private WatchedFolder GetWatchedFolder(int i)
		{
			if (i != -1)
			{
				if (i < m_arWatchedFolders.Count)
				{
					return (WatchedFolder)m_arWatchedFolders[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Adds a row to the list view only, not to m_arWatchedFolders; the caller adds the
		/// WatchedFolder afterwards. The prefix tests ignore case. Example: with "c:\data\" listed,
		/// "C:\Data\Sub\" starts with it and is refused. Adding "c:\" instead removes "c:\data\" as
		/// a contained folder. The trailing backslash added by the caller keeps "c:\data\" from
		/// matching "c:\database\".
		/// </summary>
		private bool AddFolderPath(string szPath)
		{
			// make sure this folder does not match what we already have!
			bool bOkToAddPath = true;
			string szPathLower = szPath.ToLower();
			for (int i = 0; i != radListViewFolders.Items.Count; ++i)
			{
				// An exact duplicate also matches here, since a string starts with itself.
				if (szPathLower.IndexOf(radListViewFolders.Items[i].Text.ToLower()) == 0)
				{
					bOkToAddPath = false;
				}
			}
			// make sure this folder does not contain already watched folders
			if (bOkToAddPath)
			{
				for (int i2 = 0; i2 != radListViewFolders.Items.Count; ++i2)
				{
					if (radListViewFolders.Items[i2].Text.ToLower().IndexOf(szPathLower) == 0)
					{
						RemoveFolder(i2);
						// RemoveAt shifts later rows down, so the scan restarts; the loop's ++i2
						// turns -1 into 0.
						i2 = -1;
					}
				}
			}
			if (bOkToAddPath)
			{
				radListViewFolders.Items.Add(szPath);
			}
			return bOkToAddPath;
		}

		/// <summary>
		/// Rebuilds both filter lists from the selected folder. Drop-down item 0 ("Only backup")
		/// maps to Include and item 1 ("Don't backup") to Exclude. With no folder selected, the
		/// lists are left empty and the drop-downs keep their current values.
		/// </summary>
		private void SetupFilterControls()
		{
			ArrayList filterList = null, subFolderFilterList = null;
			WatchedFolder folder = GetCurrentWatchedFolder();

			radListViewFileFilters.Items.Clear();
			radListViewFolderFilters.Items.Clear();
			if (folder != null)
			{
				filterList = folder.GetFileFilters();
				for (int i = 0; i != filterList.Count; ++i)
				{
					radListViewFileFilters.Items.Add((string)filterList[i]);
				}
				subFolderFilterList = folder.GetSubFolderFilters();
				for (int i2 = 0; i2 != subFolderFilterList.Count; ++i2)
				{
					radListViewFolderFilters.Items.Add((string)subFolderFilterList[i2]);
				}

				radDropDownListFileFilterOp.SelectedIndex = (folder.FileFilterOp == WatchedFolder.FilterOp.Include) ? 0 : 1;
				radDropDownListFolderFilterOp.SelectedIndex = (folder.SubFolderFilterOp == WatchedFolder.FilterOp.Include) ? 0 : 1;
			}
		}
		private void buttonRemoveFolder_Click(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Removes the row and the array entry at the same index so the two stay aligned; an index
		/// that is -1 or past the end does nothing.
		/// </summary>
		private void RemoveFolder(int iIndex)
		{
			WatchedFolder folder = GetWatchedFolder(iIndex);
			if (folder != null)
			{
				// delete the item from the listbox
				radListViewFolders.Items.RemoveAt(iIndex);
				// delete the item from the watched folders list
				m_arWatchedFolders.RemoveAt(iIndex);
				Modified = true;
			}
		}

		/// <summary>
		/// Chooses which add routine to run from m_CurrentFilterTypeShowing.
		/// </summary>
		private void buttonAddFilter_Click(object sender, System.EventArgs e)
		{
			if (m_CurrentFilterTypeShowing == FilterEditType.Folders)
			{
				AddFolderFilter();
			}
			else
			{
				AddFileFilter();
			}
		}
		private void AddFolderFilter()
		{
			WatchedFolder folder = GetCurrentWatchedFolder();
			if (folder == null)
			{
				return;
			}
			string x = folder.Folder;
			// remove last backslash
			// make sure we don't have a trailing '\' or else we won't be allowed to
			// choose this folder
			if (x[x.Length - 1] == '\\')
			{
				x = x.Substring(0, x.Length - 1);
			}
			FolderPickerDlg fd = new FolderPickerDlg(x);
			fd.StartPosition = FormStartPosition.CenterParent;
			fd.AllowWildcards = true;
			DialogResult r = fd.ShowDialog(this);
			bool bOk = (r == DialogResult.OK) ? true : false;
			if (bOk)
			{
				if (fd.Path.Length > 0)
				{
					// add the folder
					string s = fd.Path;
					// make sure there is a trailing backslash
					if (s[s.Length - 1] != '\\')
					{
						s += @"\";
					}
					// The row is added only when the folder accepts the filter, so a refused
					// filter never shows in the list.
					if (folder.AddSubFolderFilter(s))
					{
						radListViewFolderFilters.Items.Add(s);
						Modified = true;
					}
				}
			}
			fd.Dispose();
		}
		private void AddFileFilter()
		{
			WatchedFolder wf = GetCurrentWatchedFolder();
			if (wf == null)
			{
				return;
			}
			// Extensions are stored in lower case with a leading dot; for example, "TXT" becomes
			// ".txt".
			FileFilterDlg fd = new FileFilterDlg();
			fd.StartPosition = FormStartPosition.CenterParent;
			DialogResult r = fd.ShowDialog(this);
			bool bOk = (r == DialogResult.OK) ? true : false;
			if (bOk)
			{
				string s = fd.Ext;
				if (s.Length > 0)
				{
					s = s.ToLower();
					if (s[0] != '.')
					{
						s = '.' + s;
					}
					if (wf.AddFileFilter(s))
					{
						radListViewFileFilters.Items.Add(s);
						Modified = true;
					}
				}
			}
			fd.Dispose();
		}

		private void buttonRemoveFilter_Click(object sender, System.EventArgs e)
		{
		}

		private void listBoxFilters_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The value is stored even during setup, when it is the folder's own value; only the
		/// Modified flag is held back.
		/// </summary>
		private void checkboxRTMonitor_CheckedChanged(object sender, System.EventArgs e)
		{
			WatchedFolder wf = GetCurrentWatchedFolder();
			if (wf != null)
			{
				wf.RTMonitor = checkboxRTMonitor.Checked;
				if (!m_bDoingSetup)
				{
					Modified = true;
				}
			}
		}

		private void checkBoxMonitorSubFolders_CheckedChanged(object sender, System.EventArgs e)
		{
			WatchedFolder wf = GetCurrentWatchedFolder();
			if (wf != null)
			{
				wf.IncludeSubFolders = checkBoxMonitorSubFolders.Checked;
				if (!m_bDoingSetup)
				{
					Modified = true;
				}
			}
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void comboBoxGlobalFileFilters_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Picks a folder, stops if AddFolderPath refuses it, and otherwise creates a WatchedFolder
		/// for it. Some system folders get default sub-folder filters, and the new row is then
		/// selected and loaded.
		/// </summary>
		private void radButtonAddFolder_Click(object sender, System.EventArgs e)
		{
			FolderPickerDlg fd = new FolderPickerDlg();
			fd.StartPosition = FormStartPosition.CenterParent;
			DialogResult result = fd.ShowDialog(this);
			bool bOk = (result == DialogResult.OK) ? true : false;
			if (bOk)
			{
				string x = fd.Path;
				if (x.Length > 0)
				{
					// add the folder
					// make sure there is a trailing backslash
					if ((!fd.IsSpecialFolder()) && (x[x.Length - 1] != '\\'))
					{
						x += @"\";
					}
					// test that we can add this folder
					if (!AddFolderPath(x))
					{
						Telerik.WinControls.RadMessageBox.Show(this, "This folder is already identified in the current schedule.");
						fd.Dispose();
						return;
					}
						
					WatchedFolder wf = new WatchedFolder(x, true);
					m_arWatchedFolders.Add(wf);
					// handle special folders
					{
						int iColon = x.IndexOf(":");
						if (iColon != -1)
						{
							string folderDetail = x.Substring(iColon).ToLower();
							if (folderDetail == @":\documents and settings\")
							{
								// 'Documents & Settings' folders require special treatment
								// by default they only monitor the "My Documents" folder pointed at by legacy 
								// Windows applications (Word, Excel, etc.) and the "Shared Documents" folder 
								// created on Vista and the "My Documents" created for all users in Vista.
								// The user can change this further by modifying the watched folder 'Sub-Folder Filters'
								wf.AddSubFolderFilter(@"*\Documents\");
								wf.AddSubFolderFilter("*\\Shared Documents\\");
								wf.AddSubFolderFilter("*\\My Documents\\");
								string msg = "Default folder filters have been defined that limit files backed up in \r\n'Documents & Settings' " +
												"to those that are in all user 'My Documents' folders." +
												"\r\n\r\nYou can change these folder filters to include other 'Documents & Settings'" +
												"\r\nfolders by adding wild-card filters beginning with '*'.";
								Telerik.WinControls.RadMessageBox.Show(this, msg, "Documents & Settings Folder", MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Info);
							}
							else if (folderDetail == @":\users\")
							{
								// exclude the AppData directories by default
								wf.AddSubFolderFilter(@"*\AppData\");
								// Exclude makes the AppData filter skip those folders; the
								// Documents & Settings branch leaves the filter op unchanged.
								wf.SubFolderFilterOp = WatchedFolder.FilterOp.Exclude;
								string msg = "A default folder filter has been defined that excludes the 'AppData' directories in this folder.\r\n" +
									"\r\nYou can change this folder filter to include other sub-folders by"
									+ "\r\nadding wild-card filters beginning with '*'.";
								Telerik.WinControls.RadMessageBox.Show(this, msg, "Users Folder", MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Info);
							}
						}
					}
					// explicitly select this new item
					radListViewFolders.Focus();
					radListViewFolders.SelectedIndex = radListViewFolders.Items.Count - 1;
					// Loads the new folder's settings even if setting SelectedIndex already did
					// so.
					SetupControls(radListViewFolders.SelectedIndex);
					Modified = true;
				}
			}
			fd.Dispose();
		}

		private void radButtonRemoveFolder_Click(object sender, System.EventArgs e)
		{
			WatchedFolder wf = GetCurrentWatchedFolder();
			if (wf == null)
			{
				return;
			}
			if (radListViewFolders.SelectedItem == null)
			{
				return;
			}
			string x = radListViewFolders.SelectedItem.Text;
			int iIndex = radListViewFolders.SelectedIndex;
			// The selection moves to the previous row before removal, so it never points at the
			// row being deleted. For index 3 it moves to 2; for index 0 it becomes -1, which
			// disables the per-folder controls. Both index 1 and the general case select iIndex -
			// 1.
			if (iIndex == 1)
			{
				radListViewFolders.SelectedIndex = 0;
			}
			else
			{
				radListViewFolders.SelectedIndex = iIndex - 1;
			}
			radListViewFolders.Items.RemoveAt(iIndex);
			m_arWatchedFolders.RemoveAt(iIndex);
			Modified = true;
		}

		private void radButtonAddFolderFilter_Click(object sender, System.EventArgs e)
		{
			AddFolderFilter();
		}

		private void radButtonRemoveFolderFilter_Click(object sender, System.EventArgs e)
		{
			WatchedFolder wf = GetCurrentWatchedFolder();
			if (wf == null)
			{
				return;
			}
			if (radListViewFolderFilters.SelectedItem == null)
			{
				return;
			}
			// The filter is removed from the folder by its text, not by position.
			string x = radListViewFolderFilters.SelectedItem.Text;
			int iIndex = radListViewFolderFilters.SelectedIndex;
			if (iIndex == 1)
			{
				radListViewFolderFilters.SelectedIndex = 0;
			}
			else
			{
				radListViewFolderFilters.SelectedIndex = iIndex - 1;
			}
			radListViewFolderFilters.Items.RemoveAt(iIndex);
			wf.RemoveSubFolderFilter(x);
			Modified = true;
		}

		private void radButtonAddFileFilter_Click(object sender, System.EventArgs e)
		{
			AddFileFilter();
		}

		private void radButtonRemoveFileFilter_Click(object sender, System.EventArgs e)
		{
			WatchedFolder wf = GetCurrentWatchedFolder();
			if (wf == null)
			{
				return;
			}
			if (radListViewFileFilters.SelectedItem == null)
			{
				return;
			}
			string x = radListViewFileFilters.SelectedItem.Text;
			int iIndex = radListViewFileFilters.SelectedIndex;
			if (iIndex == 1)
			{
				radListViewFileFilters.SelectedIndex = 0;
			}
			else
			{
				radListViewFileFilters.SelectedIndex = iIndex - 1;
			}
			radListViewFileFilters.Items.RemoveAt(iIndex);
			wf.RemoveFileFilter(x);
			Modified = true;
		}

		private void radDropDownListFolderFilterOp_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
		{
			WatchedFolder wf = GetCurrentWatchedFolder();
			if (wf != null)
			{
				// Selected index 0 means Include and any other index means Exclude, matching the
				// item order set up in InitializeComponent.
				wf.SubFolderFilterOp = (radDropDownListFolderFilterOp.SelectedIndex == 0) ? 
					WatchedFolder.FilterOp.Include : WatchedFolder.FilterOp.Exclude;
				if (!m_bDoingSetup)
				{
					Modified = true;
				}
			}
		}

		private void radDropDownListFileFilterOp_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
		{
			WatchedFolder wf = GetCurrentWatchedFolder();
			if (wf != null)
			{
				wf.FileFilterOp = (radDropDownListFileFilterOp.SelectedIndex == 0) ? 
					WatchedFolder.FilterOp.Include : WatchedFolder.FilterOp.Exclude;
				if (!m_bDoingSetup)
				{
					Modified = true;
				}
			}
		}

		private void radListViewFolders_SelectedItemChanged(object sender, System.EventArgs e)
		{
			// Every selection change reloads the lower controls, including a change to -1, which
			// disables them.
			SetupControls(radListViewFolders.SelectedIndex);
		}

		/// <summary>
		/// Tells buttonAddFilter_Click whether to add a folder filter or a file filter.
		/// </summary>
		private enum FilterEditType
		{
			Files = 0,
			Folders = 1,
		}
	}
}

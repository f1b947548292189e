/*
 * Shows the log files found in a shared application-data folder in a sortable details list, and
 * opens the selected ones with the shell. The constructor builds the controls and installs the
 * sorter. Loading the form and the Refresh menu item both rebuild the list from disk. Each item
 * keeps its FileInfo in Tag, and the sorter reads size and date from it. Resizing refits the first
 * column, and cell formatting paints the selected rows.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using DDSErrorLib;
using Telerik.WinControls;
using Telerik.WinControls.UI;

using DDSSendToHelper;
using System.IO;
using Telerik.WinControls.Data;
using ShellFileVersionsApp;

namespace ValneTro
{
	/// <summary>
	/// Summary description for SchedulerLogsDlg.
	/// </summary>
	public class SchedulerLogsDlg : RadForm
	{
		/// <summary>
		/// Reads the first AssemblyDescriptionAttribute of the running assembly once, for the
		/// window title; indexing [0] throws if the assembly declares none, and that happens during
		/// the static initialization of this class.
		/// </summary>
		private static readonly string m_szDescription = ((AssemblyDescriptionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0]).Description;

		// Controls
		private System.Windows.Forms.Panel panelBottom;
		
		private System.Windows.Forms.Panel panelTop;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageListFiles;

		/// <summary>
		/// Nothing in this class assigns this field, so it stays null unless a caller sets it;
		/// while it is null, caught exceptions are dropped.
		/// </summary>
		public LBLogger m_log;
		/// <summary>
		/// Supplies the file icons put into imageListFiles, and opens files for the double-click
		/// handler.
		/// </summary>
		private ShellIconManager m_shellIconManager = new ShellIconManager();
		private RadMenu radMenuMain;
		private RadMenuItem radMenuItemRefresh;
		private RadButton radButtonClose;
		private Panel panelButtonsRight;
		private RadListView radListView;

		public SchedulerLogsDlg()
		{
			InitializeComponent();
			SetupListView();
			// Runs after InitializeComponent, so this title replaces the designer's "Backup Logs"
			// text.
			this.Text = m_szDescription + " - Backup Logs";
		}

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

		/// <summary>
		/// The comparer keys on the column names "Column 1" and "Column 2" set in
		/// InitializeComponent, so renaming a column changes how it sorts. The initial sort is by
		/// date, newest first.
		/// </summary>
		private void SetupListView()
		{
			this.radListView.EnableSorting = true;
			this.radListView.EnableColumnSort = true;
			radListView.ListViewElement.DataView.Comparer = new LogListColumnSorter(radListView.ListViewElement);

			SortDescriptor descriptor = new SortDescriptor("Column 2", System.ComponentModel.ListSortDirection.Descending);
			radListView.SortDescriptors.Add(descriptor);
		}

		/// <summary>
		/// Creates the folder if absent so the listing finds an empty folder rather than a missing
		/// one. Both reload and double-click call this.
		/// </summary>
		private string GetLogsPath()
		{
			string ddsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			string szPath = Path.Combine(ddsPath, "TelroLin\\ObnoTra Scheduler\\Logs");
			if (!Directory.Exists(szPath))
			{
				Directory.CreateDirectory(szPath);
			}
			return szPath;
		}

		/// <summary>
		/// Clears and rebuilds every item. Any exception is logged only when m_log is set, and the
		/// list keeps the items added before the failure.
		/// </summary>
		void ReloadFileList()
		{
			try
			{
				string path = GetLogsPath();

				// Receives the image index from the icon manager; items below use a fixed
				// ImageIndex of 0, so the default icon is expected to be the first image in
				// imageListFiles.
				int iIdx = 0;
				
				// Add a default icon
				if (!m_shellIconManager.GetIconForThisFile("wibble.log", ref iIdx, out _))
				{
					m_shellIconManager.AddIcon("wibble.log", this.imageListFiles, ref iIdx, out _);
				}

				// Clearing comes after the path and icon steps, so if either of them throws, the
				// previous items stay visible.
				this.radListView.Items.Clear();
				// The order of the entries does not matter, because the view's sort descriptor
				// orders the items.
				string[] files = Directory.GetFileSystemEntries(path, "*.log");
				foreach(string file in files)
				{
					FileInfo fi = new System.IO.FileInfo(file);
					string[] subitems = new string[3];
					subitems[0] = fi.Name;
					// Display only: length/1024 + 1. Example: 0 bytes shows "1 K", 1023 shows "1
					// K", 1024 shows "2 K". Sorting uses Tag.
					subitems[1] = (fi.Length / 1024 + 1).ToString() + " K";
					// Local time in short formats, for display only; date sorting compares the
					// FileInfo in Tag instead.
					subitems[2] = fi.LastWriteTime.ToShortDateString() + " " + fi.LastWriteTime.ToShortTimeString();

					// The first argument becomes the item's Text, the bare file name; the
					// double-click handler joins it back onto the logs path.
					ListViewDataItem item = new ListViewDataItem(subitems[0], subitems);
					item.ImageIndex = 0;
					// LogListColumnSorter reads size and date from this FileInfo.
					item.Tag = fi;
					radListView.Items.Add(item);
				}
			}
			catch(Exception e)
			{
				if (m_log!= null)
					m_log.LogException(e);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ListViewDetailColumn listViewDetailColumn1 = new ListViewDetailColumn("Column 0", "Name");
			ListViewDetailColumn listViewDetailColumn2 = new ListViewDetailColumn("Column 1", "Size");
			ListViewDetailColumn listViewDetailColumn3 = new ListViewDetailColumn("Column 2", "Date Modified");
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchedulerLogsDlg));
			this.panelBottom = new System.Windows.Forms.Panel();
			this.panelButtonsRight = new System.Windows.Forms.Panel();
			this.radButtonClose = new Telerik.WinControls.UI.RadButton();
			this.panelTop = new System.Windows.Forms.Panel();
			this.imageListFiles = new System.Windows.Forms.ImageList(this.components);
			this.radMenuMain = new Telerik.WinControls.UI.RadMenu();
			this.radMenuItemRefresh = new Telerik.WinControls.UI.RadMenuItem();
			this.radListView = new Telerik.WinControls.UI.RadListView();
			this.panelBottom.SuspendLayout();
			this.panelButtonsRight.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonClose)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radMenuMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radListView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.panelButtonsRight);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 297);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(606, 46);
			this.panelBottom.TabIndex = 0;
			// 
			// panelButtonsRight
			// 
			this.panelButtonsRight.Controls.Add(this.radButtonClose);
			this.panelButtonsRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelButtonsRight.Location = new System.Drawing.Point(391, 0);
			this.panelButtonsRight.Name = "panelButtonsRight";
			this.panelButtonsRight.Size = new System.Drawing.Size(215, 46);
			this.panelButtonsRight.TabIndex = 2;
			// 
			// radButtonClose
			// 
			this.radButtonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.radButtonClose.Location = new System.Drawing.Point(128, 9);
			this.radButtonClose.Name = "radButtonClose";
			this.radButtonClose.Size = new System.Drawing.Size(75, 27);
			this.radButtonClose.TabIndex = 1;
			this.radButtonClose.Text = "Close";
			// 
			// panelTop
			// 
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 24);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(606, 46);
			this.panelTop.TabIndex = 1;
			this.panelTop.Visible = false;
			// 
			// imageListFiles
			// 
			this.imageListFiles.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageListFiles.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListFiles.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// radMenuMain
			// 
			this.radMenuMain.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radMenuItemRefresh});
			this.radMenuMain.Location = new System.Drawing.Point(0, 0);
			this.radMenuMain.Name = "radMenuMain";
			this.radMenuMain.Padding = new System.Windows.Forms.Padding(2, 2, 0, 0);
			// 
			// 
			// 
			this.radMenuMain.RootElement.Padding = new System.Windows.Forms.Padding(2, 2, 0, 0);
			this.radMenuMain.Size = new System.Drawing.Size(606, 24);
			this.radMenuMain.TabIndex = 3;
			this.radMenuMain.Text = "radMenu1";
			// 
			// radMenuItemRefresh
			// 
			this.radMenuItemRefresh.AccessibleDescription = "!Refresh";
			this.radMenuItemRefresh.AccessibleName = "!Refresh";
			this.radMenuItemRefresh.Name = "radMenuItemRefresh";
			this.radMenuItemRefresh.Text = "!Refresh";
			this.radMenuItemRefresh.Visibility = Telerik.WinControls.ElementVisibility.Visible;
			this.radMenuItemRefresh.Click += new System.EventHandler(this.radMenuItemRefresh_Click);
			// 
			// radListView
			// 
			this.radListView.AllowColumnReorder = false;
			this.radListView.AllowEdit = false;
			this.radListView.AllowRemove = false;
			listViewDetailColumn1.HeaderText = "Name";
			listViewDetailColumn1.Width = 280F;
			listViewDetailColumn2.HeaderText = "Size";
			listViewDetailColumn2.Width = 100F;
			listViewDetailColumn3.HeaderText = "Date Modified";
			listViewDetailColumn3.Width = 160F;
			this.radListView.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[] {
            listViewDetailColumn1,
            listViewDetailColumn2,
            listViewDetailColumn3});
			this.radListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.radListView.ImageList = this.imageListFiles;
			this.radListView.ItemSpacing = -1;
			this.radListView.Location = new System.Drawing.Point(0, 70);
			this.radListView.Name = "radListView";
			this.radListView.SelectLastAddedItem = false;
			this.radListView.Size = new System.Drawing.Size(606, 227);
			this.radListView.SmallImageList = this.imageListFiles;
			this.radListView.TabIndex = 4;
			this.radListView.Text = "radListView1";
			this.radListView.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
			this.radListView.ItemMouseDoubleClick += new Telerik.WinControls.UI.ListViewItemEventHandler(this.radListView_ItemMouseDoubleClick);
			this.radListView.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.radListView_CellFormatting);
			this.radListView.SizeChanged += new System.EventHandler(this.radListView_SizeChanged);
			// 
			// SchedulerLogsDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(606, 343);
			this.Controls.Add(this.radListView);
			this.Controls.Add(this.panelTop);
			this.Controls.Add(this.radMenuMain);
			this.Controls.Add(this.panelBottom);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SchedulerLogsDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.Text = "Backup Logs";
			this.Load += new System.EventHandler(this.SchedulerLogsDlg_Load);
			this.panelBottom.ResumeLayout(false);
			this.panelButtonsRight.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonClose)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radMenuMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radListView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The first listing happens here rather than in the constructor, once the form is loading.
		/// </summary>
		private void SchedulerLogsDlg_Load(object sender, System.EventArgs e)
		{
			ReloadFileList();
		}

		/// <summary>
		/// Columns after the first keep their widths, and the first takes what remains less a 30 px
		/// margin, never under 100. Example: width 606, columns 100 and 160 give 316.
		/// </summary>
		private void AutoFitColumns()
		{
			float fixedWidth = 0;
			for(int iColIdx = this.radListView.Columns.Count-1;iColIdx!=0;iColIdx--)
			{
				fixedWidth += this.radListView.Columns[iColIdx].Width;
			}
			
			float autoWidth = this.radListView.Width - fixedWidth - 30;
			if (autoWidth < 100)
				autoWidth = 100;

			this.radListView.Columns[0].Width = autoWidth;
		}

		private void listViewLogs_SizeChanged(object sender, System.EventArgs e)
		{
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
		}

		private void radMenuItemRefresh_Click(object sender, EventArgs e)
		{
			ReloadFileList();
		}

		private void radListView_CellFormatting(object sender, Telerik.WinControls.UI.ListViewCellFormattingEventArgs e)
		{
			// Check and color the cells
			DetailListViewDataCellElement c = e.CellElement as DetailListViewDataCellElement;
			// Unselected cells get their local colors reset, because cell elements are reused as
			// rows scroll and would otherwise keep the selection color.
			if (c != null && c.Row.Selected)
			{
				// Border and background get the same color, so a selected cell's border blends
				// into its fill.
				e.CellElement.BorderColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
				e.CellElement.BackColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
			}
			else
			{
				e.CellElement.ResetValue(LightVisualElement.BorderColorProperty, ValueResetFlags.Local);
				e.CellElement.ResetValue(LightVisualElement.BackColorProperty, ValueResetFlags.Local);
			}
		}

		private void radListView_ItemMouseDoubleClick(object sender, Telerik.WinControls.UI.ListViewItemEventArgs e)
		{
			try 
			{
				// Opens every selected item, not only the one clicked. The path is built from the
				// item's Text, the file name.
				for (int i = 0; i != radListView.SelectedItems.Count;i++)
				{
					// Passing the form's Handle gives the shell an owner window for any prompt.
					// GetLogsPath runs once per item and recreates the folder if it was removed.
					m_shellIconManager.DoShellExecute(this.Handle, Path.Combine(GetLogsPath(), radListView.SelectedItems[i].Text));
				}
			}
			catch(Exception exc)
			{
				if (m_log != null)
					m_log.LogException(exc);
			}
		}

		/// <summary>
		/// Fires on any change of size, including the docking layout when the form first appears,
		/// so the Name column is fitted before the user resizes anything.
		/// </summary>
		private void radListView_SizeChanged(object sender, EventArgs e)
		{
			AutoFitColumns();
		}
	}
}

/*
 * User control that lists the .xml report files in a per-user reports folder, showing name, size
 * and modification time, and lets the user open or delete them. On Load the folder path is moved
 * under the local application data folder, the folder is created and seeded with embedded support
 * files when absent, and then RefreshReportList fills the list. Double-click and ActivateNewReport
 * open files through the shell icon manager, and Delete removes the selected files and refills the
 * list. Every step reads the shared folder path field, so calls made before Load use its initial
 * value.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;
using Microsoft.Win32;
using DDSFileVerification;
using DDSDataInterface;

namespace SysaRia
{
	public class ReportingControl : System.Windows.Forms.UserControl
	{
		#region Class Members

		#region Form Variables
		private System.Windows.Forms.ImageList imageListReports;
		private System.ComponentModel.IContainer components;
		public DDSClientServices.BrowserEngine m_BrowserEngine;
		/// <summary>
		/// Optional logger set from outside; the Load handler checks it for null before each use.
		/// </summary>
		public DDSErrorLib.LBLogger m_log;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panelMiddle;
		private NorleVan.TabPanelFX tabPanelFX1;
		private System.Windows.Forms.Label label2;
		private Telerik.WinControls.UI.RadListView listViewReports;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
		private MainForm m_mainForm;
		private ShellIconManager m_shellIconManager = new ShellIconManager();
		#endregion

		/// <summary>
		/// Initial value only; the Load handler replaces it with a path under the local application
		/// data folder.
		/// </summary>
		private string m_szReportFolderPath = @"c:\LBReports\";
		private System.Collections.Hashtable m_ServerObjectIDHashtable = new System.Collections.Hashtable();

		#endregion


		#region Constructors and Destructors

		public ReportingControl()
		{
			// This is required for Windows.Forms Designer support

			InitializeComponent();

			// Assign small image list to list view
			listViewReports.SmallImageList = imageListReports;
			listViewReports.EnableSorting=true;
			listViewReports.EnableColumnSort=true;
			// Column sorting goes through ReportListColumnSorter rather than the control's default
			// comparer.
			this.listViewReports.ListViewElement.DataView.Comparer = new ReportListColumnSorter(listViewReports.ListViewElement);

			
		}

		#endregion


		public MainForm mainForm
		{
			set{m_mainForm = value;}
		}


		#region Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportingControl));
			Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn1 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 0", "Name");
			Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn2 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 1", "Size");
			Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn3 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 2", "Date Modified");
			this.imageListReports = new System.Windows.Forms.ImageList(this.components);
			this.panelTop = new System.Windows.Forms.Panel();
			this.tabPanelFX1 = new NorleVan.TabPanelFX();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.panelMiddle = new System.Windows.Forms.Panel();
			this.listViewReports = new Telerik.WinControls.UI.RadListView();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panelTop.SuspendLayout();
			this.tabPanelFX1.SuspendLayout();
			this.panelMiddle.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.listViewReports)).BeginInit();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageListReports
			// 
			this.imageListReports.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageListReports.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListReports.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.tabPanelFX1);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(568, 48);
			this.panelTop.TabIndex = 5;
			// 
			// tabPanelFX1
			// 
			this.tabPanelFX1.Body = "";
			this.tabPanelFX1.BodyBorderWidth = 16;
			this.tabPanelFX1.BorderAlpha = 255;
			this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
			this.tabPanelFX1.BorderWidth = 1;
			this.tabPanelFX1.Controls.Add(this.label1);
			this.tabPanelFX1.Controls.Add(this.label2);
			this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanelFX1.FillAlpha = 255;
			this.tabPanelFX1.FillColor = System.Drawing.Color.White;
			this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
			this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
			this.tabPanelFX1.Name = "tabPanelFX1";
			this.tabPanelFX1.ShowBottomBorder = true;
			this.tabPanelFX1.Size = new System.Drawing.Size(568, 48);
			this.tabPanelFX1.TabIndex = 1;
			this.tabPanelFX1.Title = "Reports";
			this.tabPanelFX1.TitleBarHeight = 20;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(280, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Below is a list of available system reports.";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(8, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(368, 16);
			this.label2.TabIndex = 0;
			this.label2.Text = "Double-click a report to view it or right-click for options.";
			// 
			// panelMiddle
			// 
			this.panelMiddle.Controls.Add(this.listViewReports);
			this.panelMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMiddle.Location = new System.Drawing.Point(0, 48);
			this.panelMiddle.Name = "panelMiddle";
			this.panelMiddle.Size = new System.Drawing.Size(568, 368);
			this.panelMiddle.TabIndex = 6;
			// 
			// listViewReports
			// 
			this.listViewReports.AllowColumnReorder = false;
			listViewDetailColumn1.HeaderText = "Name";
			listViewDetailColumn1.Width = 228F;
			listViewDetailColumn2.HeaderText = "Size";
			listViewDetailColumn2.Width = 70F;
			listViewDetailColumn3.HeaderText = "Date Modified";
			listViewDetailColumn3.Width = 105F;
			this.listViewReports.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[] {
            listViewDetailColumn1,
            listViewDetailColumn2,
            listViewDetailColumn3});
			this.listViewReports.ContextMenuStrip = this.contextMenuStrip;
			this.listViewReports.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewReports.ImageList = this.imageListReports;
			this.listViewReports.ItemSpacing = -1;
			this.listViewReports.Location = new System.Drawing.Point(0, 0);
			this.listViewReports.MultiSelect = true;
			this.listViewReports.Name = "listViewReports";
			this.listViewReports.SelectLastAddedItem = false;
			this.listViewReports.Size = new System.Drawing.Size(568, 368);
			this.listViewReports.TabIndex = 5;
			this.listViewReports.Text = "radListView1";
			this.listViewReports.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
			this.listViewReports.ItemMouseDown += new Telerik.WinControls.UI.ListViewItemMouseEventHandler(this.listViewReports_ItemMouseDown);
			this.listViewReports.ItemMouseDoubleClick += new Telerik.WinControls.UI.ListViewItemEventHandler(this.listViewReports_ItemMouseDoubleClick);
			this.listViewReports.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.listViewReports_CellFormatting);
			this.listViewReports.ItemValueChanged += new Telerik.WinControls.UI.ListViewItemValueChangedEventHandler(this.listViewReports_ItemValueChanged);
			this.listViewReports.DoubleClick += new System.EventHandler(this.listViewReports_DoubleClick);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem,
            this.deleteToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(127, 48);
			// 
			// renameToolStripMenuItem
			// 
			this.renameToolStripMenuItem.Enabled = false;
			this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
			this.renameToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
			this.renameToolStripMenuItem.Text = "Rename...";
			this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
			this.deleteToolStripMenuItem.Text = "Delete...";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// ReportingControl
			// 
			this.Controls.Add(this.panelMiddle);
			this.Controls.Add(this.panelTop);
			this.Name = "ReportingControl";
			this.Size = new System.Drawing.Size(568, 416);
			this.Load += new System.EventHandler(this.ReportingControl_Load);
			this.panelTop.ResumeLayout(false);
			this.tabPanelFX1.ResumeLayout(false);
			this.panelMiddle.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.listViewReports)).EndInit();
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Form Events

		#region Form Loading Events
		private void ReportingControl_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Failures while setting up the folder are only logged, so the list is still
				// refreshed from whatever path was set.
				try {

					string szProgramData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); 
					// The reports folder becomes a fixed subfolder of the user's local application
					// data folder.
					m_szReportFolderPath = System.IO.Path.Combine(szProgramData,@"TelroLin\ObnoTra Server\Reports");
					
					if(m_log != null)
	{
						m_log.Log("Reports folder set to :" + m_szReportFolderPath);
					}

					SetupReportFolder();
				}
				catch(System.Exception  exp) {
					if(m_log != null)
					{
					m_log.LogException(exp);
				}
				}

				this.RefreshReportList();

			}
			catch
			{
			}
		}

		private void SetupReportFolder()
		{
			System.IO.DirectoryInfo dInfo = new System.IO.DirectoryInfo(m_szReportFolderPath);

			// Support files are written only when the reports folder itself is missing; if it
			// exists, ReportExtras is neither checked nor refilled. Because WriteResource uses
			// CreateNew, an existing file there would throw and skip the remaining copies.
			if(dInfo.Exists == false)
			{
				System.IO.Directory.CreateDirectory(m_szReportFolderPath);
				System.IO.Directory.CreateDirectory(System.IO.Path.Combine(m_szReportFolderPath,"ReportExtras"));

				WriteResource("LANBakLogFile.xsd");

				WriteResource("status_0.jpg");
				WriteResource("status_1.jpg");
				WriteResource("status_2.jpg");

				WriteResource("status_3.jpg");
				WriteResource("status_4.jpg");
				WriteResource("status_5.jpg");

				WriteResource("style.css");

				WriteResource("XSLTReportTransform-HTML.xslt");
			}
		}


		/// <summary>
		/// Copies the embedded resource "SysaRia.ReportExtras." + szResName into the
		/// ReportExtras subfolder. FileMode.CreateNew throws if the file already exists. Any
		/// exception is rethrown to the caller.
		/// </summary>
		void WriteResource( string szResName )
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			System.IO.Stream strm = null;

			System.IO.FileStream fs = null;
			System.IO.BinaryWriter bw = null;

			try
			{
				strm = asm.GetManifestResourceStream("SysaRia.ReportExtras."+szResName);

				string szCompleteFilePathName = System.IO.Path.Combine(m_szReportFolderPath,@"ReportExtras\"+szResName);
				fs = System.IO.File.Open(szCompleteFilePathName, System.IO.FileMode.CreateNew);

				bw = new System.IO.BinaryWriter(fs);
				byte[] b = new byte[4096];
				int cnt = 0;
				// Copies in 4096-byte blocks until Read returns 0 at the end of the resource
				// stream.
				while((cnt=strm.Read(b,0,4096))!=0)
				{
					bw.Write(b,0,cnt);
				}
			}
			catch(System.Exception exp)
			{
				throw exp;
			}
			finally
			{
				// The writer is closed before the file stream and the resource stream; each is
				// null-checked because an earlier step may have thrown before it was created.
				if(bw!=null)
				{
					bw.Close();
				}
				if(fs!=null)
				{
					fs.Close();
				}
				if(strm!=null)
				{
					strm.Close();
				}
			}
		}


		#endregion

		#region Start or end date changed - d
		private void linkLabelStartDate_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
		}

		private void linkLabelEndDate_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			
		}
		#endregion

		#endregion

		#region Member Functions

		/// <summary>
		/// Refreshes first so the new file appears in the list, then opens it through the shell;
		/// szReportName is taken relative to the reports folder.
		/// </summary>
		public void ActivateNewReport(string szReportName)
		{
			this.RefreshReportList();
			m_shellIconManager.DoShellExecute(this.Handle,System.IO.Path.Combine(m_szReportFolderPath,szReportName));
		}


		 void RefreshReportList()
		{
			try
			{

				int iSysImgIndex = 0;
				string szTypeName;


				// Puts the shell icon for the .xml type into imageListReports once; every row
				// below uses ImageIndex 0, so this icon is expected to be the first image in the
				// list.
				if (!m_shellIconManager.GetIconForThisFile("wibble.xml", ref iSysImgIndex, out szTypeName)) 
				{
					m_shellIconManager.AddIcon("wibble.xml",this.imageListReports,ref iSysImgIndex, out szTypeName); 
				}

				// The list is rebuilt from disk on every call, so added or deleted files appear
				// without any change tracking.
				this.listViewReports.Items.Clear();

				string[] szReportPaths = System.IO.Directory.GetFileSystemEntries(this.m_szReportFolderPath,"*.xml");

				

				foreach(string szPath in szReportPaths)
				{
					System.IO.FileInfo fInfo = new System.IO.FileInfo(szPath);

					string[] szRowText = new string[3];

					szRowText[0] = fInfo.Name;
					// Integer division rounds down and then 1 is added, so 0 bytes shows "1 K",
					// 1023 bytes "1 K" and 1024 bytes "2 K".
					szRowText[1] = string.Format("{0} K", (fInfo.Length/1024+1));
					szRowText[2] = fInfo.LastWriteTime.ToShortDateString()+" "+fInfo.LastWriteTime.ToShortTimeString();

					// The item text is the bare file name, which the open and delete handlers
					// combine with the folder path.
					Telerik.WinControls.UI.ListViewDataItem lvi = new Telerik.WinControls.UI.ListViewDataItem(szRowText[0],szRowText);
					lvi.ImageIndex = 0;
					this.listViewReports.Items.Add(lvi);

				}




			}
			catch(System.Exception exp)
			{
				// Any failure while listing ends the refresh and is logged at error level; rows
				// already added stay in the list.
				m_log.Log(DDSErrorLib.LBLogger.Level.LEVEL_ERROR,exp.ToString());
			}
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
		}

		#endregion

		#region DateComparer Class
		/// <summary>
		/// Summary description for DateComparer.
		/// </summary>
		public class DateComparer : System.Collections.IComparer
		{
			public DateComparer()
			{
			}

			#region IComparer Members
			/// <summary>
			/// Both values go through Convert.ToDateTime and the result is negated, so later times
			/// sort first: a later time compared with an earlier one gives 1, returned as -1.
			/// </summary>
			public int Compare(object date1, object date2)
			{
				System.DateTime t1 = Convert.ToDateTime(date1);
				System.DateTime t2 = Convert.ToDateTime(date2);
				int retval = System.DateTime.Compare(t1, t2);
				return -retval;
			}
			#endregion
		}
		#endregion

		private void listViewReports_DoubleClick(object sender, System.EventArgs e)
		{
			
		}

		private void listViewReports_ItemValueChanged(object sender, Telerik.WinControls.UI.ListViewItemValueChangedEventArgs e)
		{

		}

		private void renameToolStripMenuItem_Click(object sender, System.EventArgs e)
		{			
		}

		#region Delete Report
		private void deleteToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			DialogResult result;

			result =
				Telerik.WinControls.RadMessageBox.Show(this,
				 "Do you really wish to delete the selected reports?",
				 "Delete Reports?",
				 System.Windows.Forms.MessageBoxButtons.YesNo,Telerik.WinControls.RadMessageIcon.Question, MessageBoxDefaultButton.Button1 );

			
			// Only an explicit No cancels; the box offers just Yes and No.
			if(result == DialogResult.No)
				return;

			try
			{
				// Deletes each selected file in turn; the first failure stops the loop and leaves
				// the remaining selected files on disk, but the list is refreshed either way.
				foreach (Telerik.WinControls.UI.ListViewDataItem item in this.listViewReports.SelectedItems)
				{
					string szPath = System.IO.Path.Combine(this.m_szReportFolderPath, item.Text);
					System.IO.File.Delete(szPath);
				}

			}
			catch(System.Exception exp)
			{
				Telerik.WinControls.RadMessageBox.Show(this,"Failed to delete the report file for the following reason\r\n\r\n"+exp.Message);
			}

			this.RefreshReportList();
		}
		#endregion

		private void listViewReports_ItemMouseDown(object sender, Telerik.WinControls.UI.ListViewItemMouseEventArgs e)
		{
			// A right-click on a cell first makes its row the selected item, so the context menu's
			// Delete acts on the row under the pointer.
			if (e.OriginalEventArgs.Button == MouseButtons.Right)
			{
				Telerik.WinControls.UI.DetailListViewDataCellElement cell = this.listViewReports.ElementTree.GetElementAtPoint(e.OriginalEventArgs.Location) as Telerik.WinControls.UI.DetailListViewDataCellElement;

				if (cell != null)
				{
					// Set the selected row and the current column.
					this.listViewReports.SelectedItem = cell.Row;
					this.listViewReports.CurrentColumn = cell.Data;
				}
			}
	

		}

		private void listViewReports_CellFormatting(object sender, Telerik.WinControls.UI.ListViewCellFormattingEventArgs e)
		{
			Telerik.WinControls.UI.DetailListViewDataCellElement cell1 =  e.CellElement as Telerik.WinControls.UI.DetailListViewDataCellElement;

			// Selected rows get the shared selection colour on border and background; other cells
			// clear those local values so a cell element shown for another row does not keep the
			// colour.
			if(cell1 != null && cell1.Row.Selected==true)
			{
				cell1.BorderColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
				cell1.BackColor  = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
			}
			else
			{
				e.CellElement.ResetValue(LightVisualElement.BorderColorProperty, Telerik.WinControls.ValueResetFlags.Local);
				e.CellElement.ResetValue(Telerik.WinControls.VisualElement.BackColorProperty, Telerik.WinControls.ValueResetFlags.Local);
			}
		}

		private void listViewReports_ItemMouseDoubleClick(object sender, Telerik.WinControls.UI.ListViewItemEventArgs e)
		{
			// Opens every selected report, not only the double-clicked one, each through the shell
			// with its path in the reports folder.
			for(int i = 0;i!=this.listViewReports.SelectedItems.Count;i++)
			{
				m_shellIconManager.DoShellExecute(this.Handle,System.IO.Path.Combine(m_szReportFolderPath,this.listViewReports.SelectedItems[i].Text));


			}

		}



	}
}

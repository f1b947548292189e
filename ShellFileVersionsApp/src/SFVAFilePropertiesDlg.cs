/*
 * Totals the current-version files, previous versions, folders, bytes and backup servers for a set
 * of selected list items under a tree node, and shows the running figures in labels as it goes.
 * OnLoad starts a one-shot 500 ms timer. Its tick runs DoProperties on the UI thread, which
 * recurses through folders with GetFolderProperties; both add to the shared totals and call
 * AddServer. SetProgressInfo redraws the labels from those totals and pumps messages while
 * m_bFinished is false, which lets a Cancel click set m_bCancel so the scan stops after the
 * current file. The caller must set m_node, m_SelectedItems and m_MainForm before the form loads.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DDSClientServices;

namespace ShellFileVersionsApp
{
	/// <summary>
	/// Shows the properties of the selected backup files and folders.
	/// </summary>
	public class SFVAFilePropertiesDlg : Telerik.WinControls.UI.RadForm
	{
		private Label label8;
		private Label ModifiedLabel;
		private Label label7;
		private Label ContainsLabel;
		private Label label6;
		private Label BackupDateLabel;
		private Label label5;
		private Label CreatedLabel;
		private Label label4;
		private Label TypeLabel;
		private Label label3;
		private Label label2;
		private Label SizeDDSBytesLabel;
		private Label label1;
		private Label SizeBytesLabel;
		private ListBox DDSServersListBox;
		/// <summary>
		/// One-shot timer that defers the scan until the message loop runs after OnLoad, so the
		/// dialog is shown before the walk starts.
		/// </summary>
		private System.Windows.Forms.Timer m_myTimer = new System.Windows.Forms.Timer();
		public BaseTreeNode m_node = null;
		public Telerik.WinControls.UI.ListViewSelectedItemCollection m_SelectedItems = null;
		public DDSClientServices.BrowserEngine m_BrowserEngine;
		public Form1 m_MainForm;

		/// <summary>
		/// When false, every file entry is cast to PrimaryFileFolderEntry and its earlier versions
		/// are counted too. When true, those earlier-version lists are not read.
		/// </summary>
		public bool      m_bFilesArePreviousVersions = false;
		/// <summary>
		/// Set by the Cancel button during a scan; both scan loops check it after each file and
		/// stop.
		/// </summary>
		private bool     m_bCancel = false;
		private int      m_iTotalPrimaryFiles = 0;
		private int      m_iTotalPreviousVersionFiles = 0;
		private int      m_iTotalFolders = 0;
		private long     m_lTotalBytesUncompressed = 0;
		private long     m_lTotalBytesCompressed = 0;
		/// <summary>
		/// Distinct host names in first-seen order. With m_bNewServer it lets the list box be
		/// rebuilt only when a name has been added.
		/// </summary>
		private ArrayList m_alServers = new ArrayList();
		private bool     m_bNewServer = false;
		/// <summary>
		/// First file or earlier version met in the walk; its dates are shown only when the result
		/// is exactly one current-version file and no folders.
		/// </summary>
		private BaseFileFolderEntry  m_bfeFirstFileEncountered = null;
		/// <summary>
		/// True outside a scan. It decides whether Cancel stops the scan or closes the dialog, and
		/// whether SetProgressInfo pumps messages or writes the final type and dates.
		/// </summary>
		private bool     m_bFinished = true;
		private NorleVan.TabPanelFX tabPanelFXDetails;
		private NorleVan.TabPanelFX tabPanelFXDates;
		private Label label9;
		private Label labelCompressionRatio;
		private Telerik.WinControls.UI.RadButton radButtonCancel;

		//***********************************************************************
		private System.ComponentModel.Container components = null;

		//***********************************************************************
		public SFVAFilePropertiesDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();


		}

		//***********************************************************************
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		//***********************************************************************
		protected override void OnLoad(System.EventArgs e) 
		{ 
			base.OnLoad(e); 

			this.m_myTimer.Tick += new EventHandler(TimerEventProcessor);
			this.m_myTimer.Interval = 500;
			this.m_myTimer.Start();
		} 

		//***********************************************************************
		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs) 
		{ 
			// Stopped first so the tick runs once; while the timer runs, the DoEvents calls inside
			// the scan could dispatch another tick and re-enter.
			this.m_myTimer.Stop(); 

			this.m_bFinished = false;

			DoProperties(this.m_node, this.m_SelectedItems);
			
			this.m_bFinished = true;
			// With m_bFinished now true, this call adds the totals line, renames Cancel to Close
			// and sets the final type and date labels.
			SetProgressInfo("Done", "", 0);

			// A cancelled scan closes the dialog at once instead of leaving partial totals on
			// screen.
			if(this.m_bCancel)
				this.DialogResult = DialogResult.Yes;

		} 

		//***********************************************************************
		//***********************************************************************
		private bool DoProperties(BaseTreeNode node, Telerik.WinControls.UI.ListViewSelectedItemCollection selectedListViewItems)
		{
			// Walks the selected items in order. A file adds its own sizes and those of its
			// earlier versions; any other entry is matched by name to a child of node and scanned
			// recursively. Returns false on cancel or when a folder can't be populated, which
			// skips the remaining items.
			bool bRet = true;

			string szPath = node.FullPath + @"\";
			
			for(int i = 0; i != selectedListViewItems.Count; i++)
			{
				// Every selected item must be a DDSListViewItemx; items with a null entry add
				// nothing.
				DDSListViewItemx listViewItem = (DDSListViewItemx)selectedListViewItems[i];
				if(listViewItem.m_bfe != null)
				{
					if(listViewItem.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
					{
						this.m_iTotalPrimaryFiles++;

						if (m_bfeFirstFileEncountered == null)
							m_bfeFirstFileEncountered = (BaseFileFolderEntry)listViewItem.m_bfe;
						// Add the properties of the file
						BaseFileFolderEntry bfe = (BaseFileFolderEntry)listViewItem.m_bfe;
						
						this.m_lTotalBytesUncompressed += bfe.m_lOriginalSize;
						this.m_lTotalBytesCompressed   += bfe.m_lCompressedSize;

						AddServer(bfe.m_szHostDDSName);

						if(this.m_bFilesArePreviousVersions == false)
						{
							PrimaryFileFolderEntry pfe = (PrimaryFileFolderEntry)listViewItem.m_bfe;
							if(pfe.m_alEarlierVersionFileDescriptors != null)
							{
								// Earlier versions count toward the previous-version total, not
								// the primary one, but their bytes go into the same size sums.
								this.m_iTotalPreviousVersionFiles += pfe.m_alEarlierVersionFileDescriptors.Count;
								for(int kk = 0; kk != pfe.m_alEarlierVersionFileDescriptors.Count; kk++)
								{
									BaseFileFolderEntry bfePrev = (BaseFileFolderEntry)pfe.m_alEarlierVersionFileDescriptors[kk];

									if (m_bfeFirstFileEncountered == null)
										m_bfeFirstFileEncountered = (BaseFileFolderEntry)bfePrev;
									this.m_lTotalBytesUncompressed += bfePrev.m_lOriginalSize;
									this.m_lTotalBytesCompressed   += bfePrev.m_lCompressedSize;

									AddServer(bfePrev.m_szHostDDSName);
								}
							}
						}
						if(this.m_bCancel == true)
						{
							bRet = false;
							break;
						}
					}
					else
					{
						// Locate the node
						foreach(BaseTreeNode tnFolder in node.Nodes)
						{
							// Children are matched by display text. Only the first match is
							// scanned, and an item with no matching child adds nothing.
							if(tnFolder.Text == listViewItem.m_bfe.m_szName)
							{
								string szSubFolderPath = node.FullPath + "\\" + listViewItem.m_bfe.m_szName;

								if(GetFolderProperties(tnFolder, szSubFolderPath + "\\") == false)
								{
									bRet = false;
									break;
								}
								break;
							}
						}
					}
				}
				if(bRet == false)
					break;
			}

			return bRet;
		}

		//***********************************************************************
		// szOriginalFolderPath - Full folder path
		private bool GetFolderProperties(BaseTreeNode baseTreeNodeFolder, string szOriginalFolderPath)
		{
			// Counts this folder, loads its children if needed, recurses depth-first into every
			// subfolder, then adds this folder's files. The path is used only for progress text
			// and always ends in a backslash, e.g. "root\Data\" + "Sub" + "\" gives
			// "root\Data\Sub\".
			this.m_iTotalFolders++;
			this.SetProgressInfo("Scanning " + szOriginalFolderPath, "", 0);

			if(baseTreeNodeFolder.m_tnStatus ==
				BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
			{
				// Loads on demand through the main form. A node still unpopulated afterwards
				// asserts and fails the whole scan.
				this.m_MainForm.PopulateTreeNodes(baseTreeNodeFolder);
			}
			if(baseTreeNodeFolder.m_tnStatus ==
				BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
			{
				Trace.Assert(false);
				return false;
			}

			// Subfolders are scanned before this folder's files, so a cancel deep down returns
			// before this folder's own files are added.
			foreach(BaseTreeNode tnSubFolder in baseTreeNodeFolder.Nodes)
			{
				string szNewOriginalFolderPath = szOriginalFolderPath + tnSubFolder.Text;

				if(GetFolderProperties(tnSubFolder, szNewOriginalFolderPath + @"\") == false)
				{
					return false;
				}
			}


			// Shown again because the recursive calls replaced the text with their own paths.
			this.SetProgressInfo("Scanning " + szOriginalFolderPath, "", 0);

			bool bRet = true;
			// Non-file entries are skipped here because subfolders are reached through Nodes
			// instead.
			for(int kk = 0; kk != baseTreeNodeFolder.m_alFolderContents.Count; kk++)
			{
				BaseFolderEntry folderContentEntry = (BaseFolderEntry)baseTreeNodeFolder.m_alFolderContents[kk];

				if(folderContentEntry.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
				{
					this.m_iTotalPrimaryFiles++;

					if (m_bfeFirstFileEncountered == null)
						m_bfeFirstFileEncountered = (BaseFileFolderEntry)folderContentEntry;
					// Add the properties of the file
					BaseFileFolderEntry bfe = (BaseFileFolderEntry)folderContentEntry;
						
					this.m_lTotalBytesUncompressed += bfe.m_lOriginalSize;
					this.m_lTotalBytesCompressed   += bfe.m_lCompressedSize;

					AddServer(bfe.m_szHostDDSName);

					if(this.m_bFilesArePreviousVersions == false)
					{
						PrimaryFileFolderEntry pfe = (PrimaryFileFolderEntry)folderContentEntry;
						if(pfe.m_alEarlierVersionFileDescriptors != null)
						{
							this.m_iTotalPreviousVersionFiles += pfe.m_alEarlierVersionFileDescriptors.Count;
							for(int i = 0; i != pfe.m_alEarlierVersionFileDescriptors.Count; i++)
							{
								BaseFileFolderEntry bfePrev = (BaseFileFolderEntry)pfe.m_alEarlierVersionFileDescriptors[i];
								
								this.m_lTotalBytesUncompressed += bfePrev.m_lOriginalSize;
								this.m_lTotalBytesCompressed   += bfePrev.m_lCompressedSize;

								AddServer(bfePrev.m_szHostDDSName);
								if (m_bfeFirstFileEncountered == null)
									m_bfeFirstFileEncountered = (BaseFileFolderEntry)bfePrev;
							}
						}
					}
					if(this.m_bCancel == true)
					{
						bRet = false;
						break;
					}
				}
			}

			return bRet;
		}

		#region Windows Form Designer generated code
		//***********************************************************************
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SFVAFilePropertiesDlg));
			this.label8 = new System.Windows.Forms.Label();
			this.ModifiedLabel = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.ContainsLabel = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.BackupDateLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.CreatedLabel = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.TypeLabel = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SizeDDSBytesLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.SizeBytesLabel = new System.Windows.Forms.Label();
			this.DDSServersListBox = new System.Windows.Forms.ListBox();
			this.tabPanelFXDetails = new NorleVan.TabPanelFX();
			this.label9 = new System.Windows.Forms.Label();
			this.labelCompressionRatio = new System.Windows.Forms.Label();
			this.tabPanelFXDates = new NorleVan.TabPanelFX();
			this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
			this.tabPanelFXDetails.SuspendLayout();
			this.tabPanelFXDates.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Location = new System.Drawing.Point(16, 55);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(60, 19);
			this.label8.TabIndex = 34;
			this.label8.Text = "Modified:";
			this.label8.Visible = false;
			// 
			// ModifiedLabel
			// 
			this.ModifiedLabel.BackColor = System.Drawing.Color.Transparent;
			this.ModifiedLabel.Location = new System.Drawing.Point(96, 55);
			this.ModifiedLabel.Name = "ModifiedLabel";
			this.ModifiedLabel.Size = new System.Drawing.Size(211, 19);
			this.ModifiedLabel.TabIndex = 33;
			// 
			// label7
			// 
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Location = new System.Drawing.Point(16, 148);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(72, 18);
			this.label7.TabIndex = 32;
			this.label7.Text = "Contains:";
			// 
			// ContainsLabel
			// 
			this.ContainsLabel.BackColor = System.Drawing.Color.Transparent;
			this.ContainsLabel.Location = new System.Drawing.Point(120, 148);
			this.ContainsLabel.Name = "ContainsLabel";
			this.ContainsLabel.Size = new System.Drawing.Size(176, 74);
			this.ContainsLabel.TabIndex = 31;
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Location = new System.Drawing.Point(16, 74);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(83, 18);
			this.label6.TabIndex = 30;
			this.label6.Text = "Backup date:";
			this.label6.Visible = false;
			// 
			// BackupDateLabel
			// 
			this.BackupDateLabel.BackColor = System.Drawing.Color.Transparent;
			this.BackupDateLabel.Location = new System.Drawing.Point(96, 74);
			this.BackupDateLabel.Name = "BackupDateLabel";
			this.BackupDateLabel.Size = new System.Drawing.Size(211, 18);
			this.BackupDateLabel.TabIndex = 29;
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Location = new System.Drawing.Point(16, 37);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 18);
			this.label5.TabIndex = 28;
			this.label5.Text = "Created:";
			this.label5.Visible = false;
			// 
			// CreatedLabel
			// 
			this.CreatedLabel.BackColor = System.Drawing.Color.Transparent;
			this.CreatedLabel.Location = new System.Drawing.Point(96, 37);
			this.CreatedLabel.Name = "CreatedLabel";
			this.CreatedLabel.Size = new System.Drawing.Size(211, 18);
			this.CreatedLabel.TabIndex = 27;
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Location = new System.Drawing.Point(16, 37);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 18);
			this.label4.TabIndex = 26;
			this.label4.Text = "Type:";
			// 
			// TypeLabel
			// 
			this.TypeLabel.BackColor = System.Drawing.Color.Transparent;
			this.TypeLabel.Location = new System.Drawing.Point(120, 37);
			this.TypeLabel.Name = "TypeLabel";
			this.TypeLabel.Size = new System.Drawing.Size(176, 18);
			this.TypeLabel.TabIndex = 25;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Location = new System.Drawing.Point(16, 231);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 18);
			this.label3.TabIndex = 23;
			this.label3.Text = "Backup Servers:";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(16, 92);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 19);
			this.label2.TabIndex = 22;
			this.label2.Text = "Fragment Size:";
			// 
			// SizeDDSBytesLabel
			// 
			this.SizeDDSBytesLabel.BackColor = System.Drawing.Color.Transparent;
			this.SizeDDSBytesLabel.Location = new System.Drawing.Point(120, 92);
			this.SizeDDSBytesLabel.Name = "SizeDDSBytesLabel";
			this.SizeDDSBytesLabel.Size = new System.Drawing.Size(176, 19);
			this.SizeDDSBytesLabel.TabIndex = 21;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(16, 65);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 18);
			this.label1.TabIndex = 19;
			this.label1.Text = "Size:";
			// 
			// SizeBytesLabel
			// 
			this.SizeBytesLabel.BackColor = System.Drawing.Color.Transparent;
			this.SizeBytesLabel.Location = new System.Drawing.Point(120, 65);
			this.SizeBytesLabel.Name = "SizeBytesLabel";
			this.SizeBytesLabel.Size = new System.Drawing.Size(176, 18);
			this.SizeBytesLabel.TabIndex = 20;
			// 
			// DDSServersListBox
			// 
			this.DDSServersListBox.Location = new System.Drawing.Point(120, 231);
			this.DDSServersListBox.Name = "DDSServersListBox";
			this.DDSServersListBox.Size = new System.Drawing.Size(176, 56);
			this.DDSServersListBox.TabIndex = 0;
			// 
			// tabPanelFXDetails
			// 
			this.tabPanelFXDetails.BackColor = System.Drawing.Color.Transparent;
			this.tabPanelFXDetails.Body = "";
			this.tabPanelFXDetails.BodyBorderWidth = 16;
			this.tabPanelFXDetails.BorderAlpha = ((byte)(255));
			this.tabPanelFXDetails.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
			this.tabPanelFXDetails.BorderWidth = 1;
			this.tabPanelFXDetails.Controls.Add(this.label9);
			this.tabPanelFXDetails.Controls.Add(this.labelCompressionRatio);
			this.tabPanelFXDetails.Controls.Add(this.label7);
			this.tabPanelFXDetails.Controls.Add(this.ContainsLabel);
			this.tabPanelFXDetails.Controls.Add(this.label4);
			this.tabPanelFXDetails.Controls.Add(this.TypeLabel);
			this.tabPanelFXDetails.Controls.Add(this.label3);
			this.tabPanelFXDetails.Controls.Add(this.label2);
			this.tabPanelFXDetails.Controls.Add(this.SizeBytesLabel);
			this.tabPanelFXDetails.Controls.Add(this.SizeDDSBytesLabel);
			this.tabPanelFXDetails.Controls.Add(this.label1);
			this.tabPanelFXDetails.Controls.Add(this.DDSServersListBox);
			this.tabPanelFXDetails.FillAlpha = ((byte)(255));
			this.tabPanelFXDetails.FillColor = System.Drawing.Color.White;
			this.tabPanelFXDetails.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXDetails.Icon")));
			this.tabPanelFXDetails.Location = new System.Drawing.Point(16, 18);
			this.tabPanelFXDetails.Name = "tabPanelFXDetails";
			this.tabPanelFXDetails.ShowBottomBorder = true;
			this.tabPanelFXDetails.Size = new System.Drawing.Size(312, 301);
			this.tabPanelFXDetails.TabIndex = 35;
			this.tabPanelFXDetails.Title = "Details";
			this.tabPanelFXDetails.TitleBarHeight = 20;
			// 
			// label9
			// 
			this.label9.BackColor = System.Drawing.Color.Transparent;
			this.label9.Location = new System.Drawing.Point(16, 120);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(100, 18);
			this.label9.TabIndex = 34;
			this.label9.Text = "Fragment %:";
			// 
			// labelCompressionRatio
			// 
			this.labelCompressionRatio.BackColor = System.Drawing.Color.Transparent;
			this.labelCompressionRatio.Location = new System.Drawing.Point(120, 120);
			this.labelCompressionRatio.Name = "labelCompressionRatio";
			this.labelCompressionRatio.Size = new System.Drawing.Size(176, 18);
			this.labelCompressionRatio.TabIndex = 33;
			// 
			// tabPanelFXDates
			// 
			this.tabPanelFXDates.Body = "";
			this.tabPanelFXDates.BodyBorderWidth = 16;
			this.tabPanelFXDates.BorderAlpha = ((byte)(255));
			this.tabPanelFXDates.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
			this.tabPanelFXDates.BorderWidth = 1;
			this.tabPanelFXDates.Controls.Add(this.BackupDateLabel);
			this.tabPanelFXDates.Controls.Add(this.ModifiedLabel);
			this.tabPanelFXDates.Controls.Add(this.label6);
			this.tabPanelFXDates.Controls.Add(this.label5);
			this.tabPanelFXDates.Controls.Add(this.CreatedLabel);
			this.tabPanelFXDates.Controls.Add(this.label8);
			this.tabPanelFXDates.FillAlpha = ((byte)(255));
			this.tabPanelFXDates.FillColor = System.Drawing.Color.White;
			this.tabPanelFXDates.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXDates.Icon")));
			this.tabPanelFXDates.Location = new System.Drawing.Point(16, 326);
			this.tabPanelFXDates.Name = "tabPanelFXDates";
			this.tabPanelFXDates.ShowBottomBorder = true;
			this.tabPanelFXDates.Size = new System.Drawing.Size(312, 101);
			this.tabPanelFXDates.TabIndex = 36;
			this.tabPanelFXDates.Title = "Dates";
			this.tabPanelFXDates.TitleBarHeight = 20;
			this.tabPanelFXDates.Paint += new System.Windows.Forms.PaintEventHandler(this.tabPanelFXDates_Paint);
			// 
			// radButtonCancel
			// 
			this.radButtonCancel.Location = new System.Drawing.Point(253, 433);
			this.radButtonCancel.Name = "radButtonCancel";
			this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
			this.radButtonCancel.TabIndex = 37;
			this.radButtonCancel.Text = "Cancel";
			this.radButtonCancel.Click += new System.EventHandler(this.radButtonCancel_Click);
			// 
			// SFVAFilePropertiesDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(346, 465);
			this.ControlBox = false;
			this.Controls.Add(this.radButtonCancel);
			this.Controls.Add(this.tabPanelFXDates);
			this.Controls.Add(this.tabPanelFXDetails);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SFVAFilePropertiesDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.Text = "Properties";
			this.tabPanelFXDetails.ResumeLayout(false);
			this.tabPanelFXDates.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void CloseButton_Click(object sender, System.EventArgs e)
		{
			if(this.m_bFinished == false)
			{
				this.m_bCancel = true;
				return;
			}
			DialogResult = DialogResult.Yes;
		}

		//***********************************************************************
		private void AddServer(string szServer)
		{
			// Linear search by string equality; i ends equal to Count only on no match. For
			// example, {"A","B"} searched for "C" leaves i = 2 and "C" is appended.
			int i=0;
			for(; i != this.m_alServers.Count; i++)
			{
				if((string)this.m_alServers[i] == szServer)
					break;
			}
			if(i == this.m_alServers.Count)
			{
				this.m_alServers.Add(szServer);
				this.m_bNewServer = true;
			}
		}

		//************************************************************************
		private void SetProgressInfo(string szMsg, string szToPath, int iItemNumber)
		{
			// Rebuilds every label from the running totals. It is called at the start of each
			// folder and once after the scan, so counts lag by up to one folder while scanning.
			int iTotalFiles = this.m_iTotalPrimaryFiles + this.m_iTotalPreviousVersionFiles;

			// "n0" adds group separators with no decimals, e.g. 12345 becomes "12,345" in an
			// English culture.
			this.ContainsLabel.Text = this.m_iTotalFolders.ToString("n0") + " folders containing...\r\n\r\n";
			this.ContainsLabel.Text += this.m_iTotalPrimaryFiles.ToString("n0") + " current version files\r\n";
			this.ContainsLabel.Text += this.m_iTotalPreviousVersionFiles.ToString("n0") + " previous version files\r\n";
			if(this.m_bFinished == true)
			{
				this.ContainsLabel.Text += iTotalFiles.ToString("n0") + " files in total.";
				this.radButtonCancel.Text = "Close";
			}
			this.SizeBytesLabel.Text = BaseFileFolderEntry.GetDisplayFriendlyFileSize(this.m_lTotalBytesUncompressed);
			this.SizeBytesLabel.Text += " (" + this.m_lTotalBytesUncompressed.ToString("n0") + " bytes)";

			this.SizeDDSBytesLabel.Text = BaseFileFolderEntry.GetDisplayFriendlyFileSize(this.m_lTotalBytesCompressed);
			this.SizeDDSBytesLabel.Text += " (" + this.m_lTotalBytesCompressed.ToString("n0") + " bytes)";

			if(this.m_lTotalBytesUncompressed > 0)
			{
				// Fragment % is the saving: 100 − compressed/uncompressed × 100. For example, 400
				// of 1000 bytes gives 60.0%. A result of 0 or below blanks the label, and with
				// zero uncompressed bytes the label is left unchanged, which avoids dividing by
				// zero.
				double dCompressionRatio = (double)this.m_lTotalBytesCompressed/(double)this.m_lTotalBytesUncompressed;
				dCompressionRatio = dCompressionRatio * 100;
				dCompressionRatio = 100 - dCompressionRatio;
				if(dCompressionRatio > 0)
					this.labelCompressionRatio.Text = String.Format("{0:F1}%", dCompressionRatio);
				else
					this.labelCompressionRatio.Text = "";
			}

			// Cleared and refilled only when AddServer saw a new name since the last redraw.
			if(this.m_bNewServer)
			{
				this.m_bNewServer = false;

				this.DDSServersListBox.Items.Clear();
				for(int i = 0; i != this.m_alServers.Count; i++)
				{
					this.DDSServersListBox.Items.Add(this.m_alServers[i]);
				}
				this.DDSServersListBox.Invalidate();
				this.DDSServersListBox.Update();
				
			}
			// Any file at all sets "Multiple files"; the finished pass may then overwrite it with
			// "File" or "Folder".
			if(this.m_iTotalPrimaryFiles > 0)
			{
				this.TypeLabel.Text = "Multiple files";
			}

			if(this.m_bFinished == false)
			{
				// Lets painting and the Cancel click run mid-scan. The click handler runs inside
				// this call, so m_bCancel can change between loop iterations.
				Application.DoEvents();
			}
			else
			{
				// Dates are shown only for a single file. The hidden captions are made visible
				// alongside their values.
				if(this.m_iTotalFolders == 0 && this.m_iTotalPrimaryFiles == 1)
				{
					this.TypeLabel.Text = "File";
					if (m_bfeFirstFileEncountered != null)
					{
						this.CreatedLabel.Text = m_bfeFirstFileEncountered.m_dtCreated.ToLongDateString() + ", " + m_bfeFirstFileEncountered.m_dtCreated.ToString("T");
						this.label5.Visible = true;

						this.BackupDateLabel.Text = m_bfeFirstFileEncountered.m_dtBackupTime.ToLongDateString() + ", " + m_bfeFirstFileEncountered.m_dtBackupTime.ToString("T");
						this.label6.Visible = true;

						this.ModifiedLabel.Text = m_bfeFirstFileEncountered.m_dtLastModified.ToLongDateString() + ", " + m_bfeFirstFileEncountered.m_dtLastModified.ToString("T");
						this.label8.Visible = true;
					}
				}
				else if(this.m_iTotalFolders > 0 && this.m_iTotalPrimaryFiles == 0)
				{
					this.TypeLabel.Text = "Folder";
				}
			}

		}

		private void tabPanelFXDates_Paint( object sender, System.Windows.Forms.PaintEventArgs e )
		{
		
		}

		/// <summary>
		/// During a scan the click only requests a cancel, and the tick handler closes the dialog
		/// once the walk unwinds. Afterwards the button reads Close and closes with Yes.
		/// </summary>
		private void radButtonCancel_Click(object sender, System.EventArgs e)
		{
			if (this.m_bFinished == false)
			{
				this.m_bCancel = true;
				return;
			}
			DialogResult = DialogResult.Yes;
		}
	}
}

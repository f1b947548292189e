/*
 * Restores the backup entries chosen in a list view and shows progress in a modal dialog. A timer
 * started in OnLoad fires once and runs DoRestore twice: the first pass only counts files so the
 * progress bar's maximum is known, and the second restores them. DoRestore restores selected files
 * itself and hands selected folders to RestoreFolder, which fills in tree nodes on demand and
 * recurses through them depth first. Each file goes through AskClientServiceToRestoreFile, which
 * saves the last error text for the continue-or-stop box. SetProgressInfo pumps messages so that a
 * Cancel click can set the flag that both passes check, and the caller must set the public fields
 * before showing the dialog.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Telerik.WinControls.UI;
using Telerik.WinControls;

namespace ShellFileVersionsApp
{
	public class SFVARestoreProgressDlg : Telerik.WinControls.UI.RadForm
	{
		/// <summary>
		/// Written only by SetProgressInfo, with the file name on one line and the target folder on
		/// the next.
		/// </summary>
		private System.Windows.Forms.Label StatusLabel;
		/// <summary>
		/// Names are appended to this without a separator, so a value of C:\Restore\ gives
		/// C:\Restore\a.txt.
		/// </summary>
		public string m_szRestoreRootPath;
		public string m_szComputerName = "";
		/// <summary>
		/// Prefixed, with a backslash, to every remote pathname in AskClientServiceToRestoreFile.
		/// </summary>
		public string m_szBackupSetName = "";
		/// <summary>
		/// Its FullPath gives the source path, and its child nodes are searched for any selected
		/// folders.
		/// </summary>
		public BaseTreeNode m_node;
		/// <summary>
		/// Each item is cast to DDSListViewItemx, and items whose m_bfe is null are skipped.
		/// </summary>
		public Telerik.WinControls.UI.ListViewSelectedItemCollection m_SelectedItems;
		public DDSClientServices.BrowserEngine m_BrowserEngine;
		public ShellFileVersionsApp.Form1 m_MainForm;
		public string m_szTargetFilename;
		/// <summary>
		/// Set only by the Cancel button and never reset, so once set both passes stop at their
		/// next check.
		/// </summary>
		bool m_bCancelRestore;
		/// <summary>
		/// Filled by the counting pass and then used as the progress bar maximum.
		/// </summary>
		int m_iTotalFilesToRestore;
		/// <summary>
		/// Incremented before each file is attempted, so failed and skipped files still advance the
		/// bar.
		/// </summary>
		int m_iFilesRestored;
		/// <summary>
		/// Once true, RestoreFolder stops checking for existing target files for the rest of the
		/// run.
		/// </summary>
		bool m_bReplaceYesToAll;
		DDSClientServices.DDSClientPeerRemotingServices m_peerServices;
		/// <summary>
		/// Delays the restore until the dialog has loaded and can paint.
		/// </summary>
		private System.Windows.Forms.Timer m_myTimer = new System.Windows.Forms.Timer();

		string m_szLastDDSError;	//Keep track of last DDS error whilst restoring batch of files

		private NorleVan.TabPanelFX tabPanelFX1;
		private Telerik.WinControls.UI.RadButton radButtonCancel;
		Telerik.WinControls.UI.RadProgressBar radProgressBar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// peerServices is passed on to RestoreRemoteFile for every file.
		/// </summary>
		public SFVARestoreProgressDlg( DDSClientServices.DDSClientPeerRemotingServices peerServices )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_peerServices = peerServices;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			m_myTimer.Tick += new EventHandler(TimerEventProcessor);

			// Sets the timer interval
			m_myTimer.Interval = 500;
			m_myTimer.Start();
		}

		/// <summary>
		/// The timer is stopped first because SetProgressInfo calls DoEvents, and a running timer
		/// could tick again and start a second restore.
		/// </summary>
		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			// Disable the timer.
			m_myTimer.Stop(); 

			// If counting fails, because the path has no drive colon or the user cancelled, the
			// real pass is skipped.
			bool bResult = DoRestore( m_szRestoreRootPath, m_node, m_SelectedItems, true );
			if ( bResult )
			{
				//Init Progress bar
				InitProgressBar();
				bResult = DoRestore( m_szRestoreRootPath, m_node, m_SelectedItems, false );
			}
			

			// Setting DialogResult closes the modal dialog, and it is Yes whether or not the
			// restore succeeded.
			DialogResult = DialogResult.Yes;
		}

		//Progress bar fcns
		private void InitProgressBar()
		{
			//	Initialise progress bar
			radProgressBar.Maximum = m_iTotalFilesToRestore;
			// Value1 is the bar's main value, kept between 0 and the counted total.
			radProgressBar.Minimum = 0;
			radProgressBar.Value1 = 0;
		}


		/// <summary>
		/// With bJustCount true it only counts files, and otherwise it restores them. It returns
		/// false for a path with no drive colon, a cancel, the user stopping after an error, or a
		/// failed folder.
		/// </summary>
		private bool DoRestore( string szRestoreRootPath, BaseTreeNode node, Telerik.WinControls.UI.ListViewSelectedItemCollection selectedListViewItems, bool bJustCount )
		{
		//	Result is true if iter-raction continues
		//	false if user
			bool bResult = true;

			#region Init
			if( bJustCount )
			{
				m_iTotalFilesToRestore = 0;
		
				SetProgressInfo( "Preparing to restore files...", "", 0 );
			}
			else
			{
				m_iFilesRestored = 0;
			}

			// For example, X\C:\Docs becomes X\C:\Docs\, the colon is at index 6, and Substring(5)
			// leaves C:\Docs\.
			string szNodeFullPath = node.FullPath + "\\";

			//Find first instance of : and keep the path from the drive letter on
			int iPos = szNodeFullPath.IndexOf(":");
			// Index 0 would leave no drive letter in front of the colon.
			if ( iPos <= 0 ) return false;

			szNodeFullPath = szNodeFullPath.Substring(iPos-1);  //Drive letter (and computer name in very old versions)
			#endregion

			#region If file has no entry we need to use the Name which we saved in the DDSListViewItemx

			int i=0;
			while ( i != selectedListViewItems.Count )
			{
				DDSListViewItemx	item = (DDSListViewItemx)selectedListViewItems[i];

				if ( item.m_bfe != null )
				{
					if ( item.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE )
					{
						#region If just counting
						//restore count
						if ( bJustCount ) m_iTotalFilesToRestore++;
						#endregion
						#region Else Do the actual restore
						else
						{
						//	Convert to BaseFileFolderEntry before passing on
							BaseFileFolderEntry bffe_foldertorestore = (BaseFileFolderEntry)(BaseFolderEntry)item.m_bfe;
							
							string szFilenameToDisplay = "";
							if ( selectedListViewItems.Count == 1 )
							{
								szFilenameToDisplay = bffe_foldertorestore.m_szName;
							}
							else
							{
								szFilenameToDisplay = bffe_foldertorestore.m_szName;
							}
						
							//Progress Info
							SetProgressInfo( szFilenameToDisplay, szRestoreRootPath, ++m_iFilesRestored );

							//Call client to restore file
							#region Restore File
							if ( !AskClientServiceToRestoreFile( bffe_foldertorestore.m_szHostDDSName, szNodeFullPath + bffe_foldertorestore.m_szName, bffe_foldertorestore.m_szBackupTime, bffe_foldertorestore.m_dtCreated.Ticks.ToString(), bffe_foldertorestore.m_dtLastModified.Ticks.ToString(), bffe_foldertorestore.m_lOriginalSize, szRestoreRootPath+szFilenameToDisplay ) )
							{
								//Error restoring file
		       					string szFilename = szRestoreRootPath+bffe_foldertorestore.m_szName;
								
								// Answering No stops all remaining items, and Yes goes on to the
								// next one.
								if ( !ShowContinueFailFileRestoreBox( szFilename ) )
								{
									bResult = false;
									break;
								}
							}
							#endregion
						}								
						#region Check For Cancel Button Click

						// Checked after each file in both passes, so a Cancel click caught by
						// DoEvents takes effect here.
						if ( m_bCancelRestore )
						{
							bResult = false;
							break;
						}
						#endregion
						#endregion
					}
					else
					{
						// Execute this loop if we're processing a folder
						foreach ( BaseTreeNode subNode in node.Nodes )
						{
							// The folder is found by matching node text to the entry name. Only
							// the first match is used, and a folder with no matching node is
							// passed over.
							if ( subNode.Text == item.m_bfe.m_szName )
							{
								string szSourcePath = szNodeFullPath + item.m_bfe.m_szName + "\\";

								string szTargetPath = szRestoreRootPath + item.m_bfe.m_szName + "\\";

								//Recurse into selected node
								if ( !RestoreFolder( subNode,
									szSourcePath,
									szTargetPath,
									bJustCount ) )
								{
									// A failure anywhere in a folder's subtree ends the whole
									// DoRestore at once.
									return false;
								}
								else
									break;
							}
						}
					}
				}
				i++;
			}
		#endregion

			return bResult;
		}

		/// <summary>
		/// Handles child folders first and then this folder's own files. It returns false when
		/// cancelled, on a populate failure or when the user stops, and true otherwise.
		/// </summary>
		private bool RestoreFolder( BaseTreeNode baseTreeNodeFolder, string szOriginalFolderPath, string szTargetPath, bool bJustCount )
		{
			string	szTargetPathname, szOriginalFilePathname;

			//If no contents populate treenode
			if ( baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED )
			{
				Cursor.Current = Cursors.WaitCursor;
				// PopulateTreeNodes on the main form is expected to fill both the child nodes and
				// m_alFolderContents.
				m_MainForm.PopulateTreeNodes( baseTreeNodeFolder );
				Cursor.Current = Cursors.Default;
			}

			#region If no contents populate treenode

			// Still unpopulated after the attempt, so the folder cannot be walked.
			if ( baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED )
			{
				Trace.Assert( false );
				return false;
			}
			#endregion

			#region Recurse Subfolders
			//Recurse subfolders
			foreach ( BaseTreeNode	b_node in baseTreeNodeFolder.Nodes )
			{
				//Recurse
				szTargetPathname = szTargetPath + b_node.Text + "\\";
				szOriginalFilePathname = szOriginalFolderPath + b_node.Text + "\\";
					
				// Depth first, so one failing subtree stops its siblings and every ancestor.
				if ( !RestoreFolder( b_node, szOriginalFilePathname, szTargetPathname, bJustCount ) )
					    return false;
			}
			#endregion
				
			if ( bJustCount )
			{
				SetProgressInfo( "Scanning " + szOriginalFolderPath, "", 0 );

				// Execute this loop as long as we're just counting
				for ( int j = 0; j != baseTreeNodeFolder.m_alFolderContents.Count; j++ )
				{
					BaseFolderEntry bfe = (BaseFolderEntry)baseTreeNodeFolder.m_alFolderContents[j];
					if ( bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE )
					{
						//restore count
						m_iTotalFilesToRestore++;

						// Cancel is checked only after counting a file, so folders that hold no
						// files are scanned without a check.
						if ( m_bCancelRestore )
							return false;
					}
				}
			}
			else
			{
				bool bSuccess = true;

				#region Do The Real Restore Here

				//PopulateTreeNodes for this node and run through its file entries
				for ( int i = 0; i != baseTreeNodeFolder.m_alFolderContents.Count; i++ )
				{
					BaseFolderEntry bfe = (BaseFolderEntry)baseTreeNodeFolder.m_alFolderContents[i];
					if ( bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE )
					{
						//Convert to BaseFileFolderEntry before passing on
						BaseFileFolderEntry	bffe_foldertorestore = (BaseFileFolderEntry)bfe;
						
						//Progress Info
						SetProgressInfo( bffe_foldertorestore.m_szName, szTargetPath, ++m_iFilesRestored );

						//Overwrite Box
						if ( !m_bReplaceYesToAll )
						{
							// Check if target file pathname exists
							string szTargetFilePathname = szTargetPath + bffe_foldertorestore.m_szName;
							// The overwrite prompt appears only when the target file already
							// exists.
							if ( File.Exists( szTargetFilePathname ) )
							{
								//	File already exists at target path

								//Create the dialog
								SFVAFileOverwriteDlg dlg = new SFVAFileOverwriteDlg();
								dlg.m_szFilename = bffe_foldertorestore.m_szName;
								dlg.m_NewFileFolderEntry = bffe_foldertorestore;
								dlg.m_szExistingFilePathname = szTargetFilePathname;
								DialogResult res = dlg.ShowDialog();
								dlg.Dispose();
								// Cancel returns false from this folder, and No skips this file,
								// whose progress count was already added.
								if ( res == DialogResult.Cancel )
								{
									bSuccess = false;
									break;
								}
								else if ( res == DialogResult.No )
									continue;
								else if ( res == DialogResult.Yes )
									m_bReplaceYesToAll = dlg.m_bYesToAll;
							}
						}

						#region Restore File
						bSuccess = AskClientServiceToRestoreFile( bffe_foldertorestore.m_szHostDDSName, szOriginalFolderPath + bffe_foldertorestore.m_szName, bffe_foldertorestore.m_szBackupTime, bffe_foldertorestore.m_dtCreated.Ticks.ToString(), bffe_foldertorestore.m_dtLastModified.Ticks.ToString(), bffe_foldertorestore.m_lOriginalSize, szTargetPath+bffe_foldertorestore.m_szName );
						if ( !bSuccess )
						{
							//Error restoring file
							string szFilename = szTargetPath+bffe_foldertorestore.m_szName;

							// Answering No breaks out with bSuccess still false, so this level
							// returns failure.
							if ( !ShowContinueFailFileRestoreBox( szFilename ) )
								break;
							else
								bSuccess = true;	// Set success to true to enable continued operation
						}
						#endregion
						
						#region Check For Cancel Button Click
						if ( m_bCancelRestore )
						{
							bSuccess = false;
							break;
						}
						#endregion
					} // End - Processing a folder
				} // End - do The Real Restore Here
				#endregion

				#region Result
				//Return result from this level
				return bSuccess;
				#endregion

			}

			// Reached only by the counting pass when it was not cancelled.
			return true;
		}

		#region Restore File(s)

		#region Lastdatabasewriteerrors
		/// <summary>
		/// Returns true only when the user answers Yes, and the message includes the last recorded
		/// error when there is one.
		/// </summary>
		private bool ShowContinueFailFileRestoreBox( string szPathname )
		{
			string szErrMsg = "An error occurred whilst restoring the file:\n\n";
			szErrMsg += szPathname;
			szErrMsg += "\n\n";
			//Add DDS write errors
			if ( m_szLastDDSError != null )
				szErrMsg += m_szLastDDSError;
			
			szErrMsg +="\n\nContinue restoring files?";
			string caption = "Restore error";
			MessageBoxButtons buttons = MessageBoxButtons.YesNo;
			DialogResult result;

			// Displays the MessageBox.
			result = RadMessageBox.Show( this, szErrMsg, caption, buttons, Telerik.WinControls.RadMessageIcon.Error, MessageBoxDefaultButton.Button1);
			return result == DialogResult.Yes;
		}
		#endregion

		#region SetProgressInfo
		//Set progress info
		void SetProgressInfo( string szFile, string szToPath, int iItemNumber )
		{
			StatusLabel.Text = szFile;
			if ( szToPath != "" )
				StatusLabel.Text += "\nto " + szToPath;
			// The counting pass always passes 0 here, so the bar stays empty while it scans.
			radProgressBar.Value1 = iItemNumber;

			// The restore runs on the UI thread, so repainting and DoEvents are what keep the
			// dialog current and let Cancel clicks through.
			this.Invalidate(true);
			this.Update();

			StatusLabel.Invalidate();
			StatusLabel.Update();
			radProgressBar.Update();

			Application.DoEvents();
		}
		#endregion

		#region AskClientServiceToRestoreFile
		public bool AskClientServiceToRestoreFile( string szDDSIP, string szFullDDSPathname, string szBackupDate, string szCreatedTicks, string szLastModifiedTicks, long fileSizeBytes, string szTargetPathname )
		{
			bool bResult1 = false;

			//	The DDS pathname should have 'computername\sbsetname at beginning
			//	Prepend anywa
			string szDDSPathname = m_szBackupSetName + "\\" + szFullDDSPathname;

			string szError;
			//	Do a DDS restore for the file

			bResult1 = m_BrowserEngine.RestoreRemoteFile(m_peerServices, szDDSPathname, szBackupDate, szCreatedTicks, szLastModifiedTicks, fileSizeBytes, "", false, out szError );
			if ( !bResult1 )
			{
				// A null error is replaced so that the error box always has some text to show.
				if ( szError == null )
					szError = "Error - General Error";
				m_szLastDDSError = szError;
			}
			return bResult1;
		}
		#endregion
		#endregion

		#region Boilerplate

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SFVARestoreProgressDlg));
			this.StatusLabel = new System.Windows.Forms.Label();
			this.tabPanelFX1 = new NorleVan.TabPanelFX();
			this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
			this.radProgressBar = new Telerik.WinControls.UI.RadProgressBar();
			((System.Windows.Forms.Control)(this.tabPanelFX1)).SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radProgressBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// StatusLabel
			// 
			this.StatusLabel.BackColor = System.Drawing.Color.Transparent;
			this.StatusLabel.Location = new System.Drawing.Point(24, 46);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(384, 46);
			this.StatusLabel.TabIndex = 5;
			// 
			// tabPanelFX1
			// 
			this.tabPanelFX1.Body = "";
			this.tabPanelFX1.BodyBorderWidth = 16;
			this.tabPanelFX1.BorderAlpha = ((System.Byte)(255));
			this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(122)), ((System.Byte)(204)));
			this.tabPanelFX1.BorderWidth = 1;
			this.tabPanelFX1.Controls.Add(this.radProgressBar);
			this.tabPanelFX1.Controls.Add(this.radButtonCancel);
			this.tabPanelFX1.Controls.Add(this.StatusLabel);
			this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanelFX1.FillAlpha = ((System.Byte)(255));
			this.tabPanelFX1.FillColor = System.Drawing.Color.White;
			this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
			this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
			this.tabPanelFX1.Name = "tabPanelFX1";
			this.tabPanelFX1.ShowBottomBorder = true;
			this.tabPanelFX1.Size = new System.Drawing.Size(426, 153);
			this.tabPanelFX1.TabIndex = 6;
			this.tabPanelFX1.Title = "Restore Progress";
			this.tabPanelFX1.TitleBarHeight = 20;
			// 
			// radButtonCancel
			// 
			this.radButtonCancel.Location = new System.Drawing.Point(339, 114);
			this.radButtonCancel.Name = "radButtonCancel";
			this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
			this.radButtonCancel.TabIndex = 6;
			this.radButtonCancel.Text = "Cancel";
			this.radButtonCancel.Click += new System.EventHandler(this.radButtonCancel_Click);
			// 
			// radProgressBar
			// 
			this.radProgressBar.Location = new System.Drawing.Point(24, 121);
			this.radProgressBar.Name = "radProgressBar";
			this.radProgressBar.Size = new System.Drawing.Size(304, 12);
			this.radProgressBar.TabIndex = 7;
			// 
			// SFVARestoreProgressDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(426, 153);
			this.ControlBox = false;
			this.Controls.Add(this.tabPanelFX1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SFVARestoreProgressDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Restoring...";
			((System.Windows.Forms.Control)(this.tabPanelFX1)).ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radProgressBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	#endregion

		private void radButtonCancel_Click(object sender, EventArgs e)
		{
			// This only sets the flag, and the restore loops notice it after their current file.
			m_bCancelRestore = true;	
		}

	}

}

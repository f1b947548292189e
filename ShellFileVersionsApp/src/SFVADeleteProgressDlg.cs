/*
 * Deletes the selected list-view entries in two passes, started by a timer tick shortly after the
 * dialog loads. The first pass through DoDelete and DeleteFolder only counts files, plus earlier
 * versions when m_bDeletePreviousVersions is set, to size the progress bar. The second pass
 * repeats the same walk and issues deletions through m_BrowserEngine. The caller must set the
 * public fields before the dialog loads. All work runs on the UI thread, and SetProgressInfo pumps
 * messages so that Cancel and repainting still work.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DDSClientServices;
using DDSErrorLib;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace ShellFileVersionsApp
{
	public class SFVADeleteProgressDlg : RadForm
	{
		private ProgressBar OpProgressBar;

		private Label StatusLabel;

		private Container components;

		/// <summary>
		/// Folder node that holds the selected items; its FullPath gives the drive-based path used
		/// for every delete.
		/// </summary>
		public BaseTreeNode m_node;

		public ListViewSelectedItemCollection m_SelectedItems;

		public BrowserEngine m_BrowserEngine;

		public Form1 m_MainForm;

		/// <summary>
		/// When true, each file's earlier-version descriptors are counted and deleted before the
		/// file itself.
		/// </summary>
		public bool m_bDeletePreviousVersions;

		/// <summary>
		/// Set by Cancel and tested only after a whole file, so a cancel takes effect at the next
		/// file boundary.
		/// </summary>
		private bool m_bCancelDelete;

		/// <summary>
		/// Filled by the counting pass and used as the progress bar Maximum; m_iFilesDeleted counts
		/// up toward it in the deleting pass.
		/// </summary>
		private int m_iTotalFilesToDelete;

		private int m_iFilesDeleted;

		/// <summary>
		/// Keeps the non-real-time prompt to one showing per dialog; later calls answer Yes without
		/// asking.
		/// </summary>
		private bool m_bFTFileWarningShown;

		private DDSClientPeerRemotingServices m_peerServices;

		public string m_szBackupSetName = "";

		/// <summary>
		/// Defers the delete to a tick from the message loop instead of running it inside OnLoad.
		/// </summary>
		private System.Windows.Forms.Timer m_myTimer = new System.Windows.Forms.Timer();

		private NorleVan.TabPanelFX tabPanelFX1;

		private Telerik.WinControls.UI.RadButton radButtonCancel;

		public SFVADeleteProgressDlg(DDSClientPeerRemotingServices peerServices)
		{
			InitializeComponent();
			m_peerServices = peerServices;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			m_myTimer.Tick += new System.EventHandler(TimerEventProcessor);
			m_myTimer.Interval = 500;
			m_myTimer.Start();
		}

		private void TimerEventProcessor(object myObject, EventArgs myEventArgs)
		{
			// Stopped first so the tick runs once; the DoEvents calls in SetProgressInfo could
			// otherwise let it fire again mid-delete.
			m_myTimer.Stop();
			// If counting fails, for example on a node path with no drive colon, the deleting pass
			// is skipped.
			bool bResult = DoDelete(m_node, m_SelectedItems, bJustCount: true);
			if (bResult)
			{
				InitProgressBar();
				bResult = DoDelete(m_node, m_SelectedItems, bJustCount: false);
			}
			// Setting DialogResult closes the dialog; the value is Yes on every path.
			base.DialogResult = System.Windows.Forms.DialogResult.Yes;
		}

		private void InitProgressBar()
		{
			// ProgressBar.Value throws if set above Maximum, so both passes must visit the same
			// entries in the same amounts.
			OpProgressBar.Maximum = m_iTotalFilesToDelete;
			OpProgressBar.Minimum = 0;
			OpProgressBar.Value = 0;
		}

		/// <summary>
		/// bJustCount selects counting or deleting over the same walk. Returns false on a bad path,
		/// a declined error prompt, a No to the real-time prompt, or a cancel.
		/// </summary>
		private bool DoDelete(BaseTreeNode node, ListViewSelectedItemCollection selectedListViewItems, bool bJustCount)
		{
			bool result = true;
			if (bJustCount)
			{
				m_iTotalFilesToDelete = 0;
				SetProgressInfo("Preparing to delete files...", "", 0);
			}
			else
			{
				m_iFilesDeleted = 0;
			}
			// Trims the path to start one character before the first colon, e.g.
			// "Computer\C:\Data" gives "C:\Data\"; iPos <= 0 means no colon or nothing before it.
			string szNodePath = node.FullPath + "\\";
			int iPos = szNodePath.IndexOf(":");
			if (iPos <= 0)
			{
				return false;
			}
			szNodePath = szNodePath.Substring(iPos - 1);
			for (int i = 0; i != selectedListViewItems.Count; i++)
			{
				DDSListViewItemx listViewItem = (DDSListViewItemx)selectedListViewItems[i];
				if (listViewItem.m_bfe == null)
				{
					continue;
				}
				// File entries take the file path. Any other type is matched by name to a
				// child node and removed as a folder.
				if (listViewItem.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
				{
					if (bJustCount)
					{
						m_iTotalFilesToDelete++;
						// Each earlier version adds one item, matching the single progress step it
						// gets in the deleting pass.
						if (m_bDeletePreviousVersions)
						{
							PrimaryFileFolderEntry primaryFileFolderEntry = (PrimaryFileFolderEntry)listViewItem.m_bfe;
							if (primaryFileFolderEntry.m_alEarlierVersionFileDescriptors != null)
							{
								m_iTotalFilesToDelete += primaryFileFolderEntry.m_alEarlierVersionFileDescriptors.Count;
							}
						}
					}
					else
					{
						BaseFileFolderEntry baseFileFolderEntry = (BaseFileFolderEntry)listViewItem.m_bfe;
						if (m_bDeletePreviousVersions)
						{
							// Versions go first, so a file with two earlier versions moves the
							// counter by three.
							PrimaryFileFolderEntry primaryEntry = (PrimaryFileFolderEntry)baseFileFolderEntry;
							if (primaryEntry.m_alEarlierVersionFileDescriptors != null)
							{
								for (int j = 0; j != primaryEntry.m_alEarlierVersionFileDescriptors.Count; j++)
								{
									BaseFileFolderEntry earlierVersionEntry = (BaseFileFolderEntry)primaryEntry.m_alEarlierVersionFileDescriptors[j];
									SetProgressInfo(earlierVersionEntry.m_szName, szNodePath, ++m_iFilesDeleted);
									// Only real-time entries are sent to DeleteFile; other entries
									// only trigger the one-time prompt and are skipped.
									if (earlierVersionEntry.m_bRTFile)
									{
										string szDDSErrorString = m_BrowserEngine.DeleteFile(m_peerServices, m_szBackupSetName + "\\" + szNodePath + earlierVersionEntry.m_szName, earlierVersionEntry.m_szBackupTime, bFileVersionsDeletion: true);
										if (!DDSErrors.IsError(szDDSErrorString))
										{
											continue;
										}
										string szPathname = szNodePath + earlierVersionEntry.m_szName;
										if (!ShowContinueFailFileDeleteBox(szPathname, szDDSErrorString))
										{
											result = false;
											break;
										}
									}
									else
									{
										if (ShowRTDeleteWarning() == System.Windows.Forms.DialogResult.No)
										{
											result = false;
											break;
										}
										continue;
									}
								}
							}
						}
						// A break in the version loop leaves only that loop, so the result is
						// checked again here to stop the outer loop.
						if (!result)
						{
							break;
						}
						SetProgressInfo(baseFileFolderEntry.m_szName, szNodePath, ++m_iFilesDeleted);
						if (baseFileFolderEntry.m_bRTFile)
						{
							string szDDSErrorString = m_BrowserEngine.DeleteFile(m_peerServices, m_szBackupSetName + "\\" + szNodePath + baseFileFolderEntry.m_szName, baseFileFolderEntry.m_szBackupTime, bFileVersionsDeletion: true);
							if (DDSErrors.IsError(szDDSErrorString))
							{
								string szPathname = szNodePath + baseFileFolderEntry.m_szName;
								if (!ShowContinueFailFileDeleteBox(szPathname, szDDSErrorString))
								{
									result = false;
									break;
								}
							}
						}
						else if (ShowRTDeleteWarning() == System.Windows.Forms.DialogResult.No)
						{
							result = false;
							break;
						}
					}
					if (m_bCancelDelete)
					{
						result = false;
						break;
					}
					continue;
				}
				// Folder failures return false at once instead of going through result, and break
				// ends the search after the first child with a matching name.
				foreach (BaseTreeNode folderTreeNode in node.Nodes)
				{
					if (folderTreeNode.Text != listViewItem.m_bfe.m_szName)
					{
						continue;
					}
					string szFolderPath = node.FullPath + "\\" + listViewItem.m_bfe.m_szName;
					iPos = szFolderPath.IndexOf(":");
					if (iPos <= 0)
					{
						return false;
					}
					szFolderPath = szFolderPath.Substring(iPos - 1);
					if (!DeleteFolder(folderTreeNode, szFolderPath + "\\", bJustCount))
					{
						return false;
					}
					if (!bJustCount)
					{
						string szDDSErrorString = m_BrowserEngine.DeleteDDSFolder(m_peerServices, "All Files\\" + szFolderPath);
						if (DDSErrors.IsError(szDDSErrorString) && !ShowContinueFailFileDeleteBox(szFolderPath, szDDSErrorString))
						{
							return false;
						}
					}
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// No is the default button, so pressing Enter stops the delete.
		/// </summary>
		private DialogResult ShowRTDeleteWarning()
		{
			if (!m_bFTFileWarningShown)
			{
				m_bFTFileWarningShown = true;
				return RadMessageBox.Show(this, "You can only delete real-time files and not files from named backup sets.\r\n\r\nDo you wish to continue deleting files?", "File Delete", MessageBoxButtons.YesNo, RadMessageIcon.Info, MessageBoxDefaultButton.Button2);
			}
			return System.Windows.Forms.DialogResult.Yes;
		}

		/// <summary>
		/// Depth first: it loads the node if needed, then clears and deletes each child subfolder,
		/// then handles this folder's own files the same way DoDelete does. The counting pass does
		/// the loading, so the deleting pass normally finds the nodes already loaded.
		/// </summary>
		private bool DeleteFolder(BaseTreeNode baseTreeNodeFolder, string szOriginalFolderPath, bool bJustCount)
		{
			if (baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
			{
				Cursor.Current = Cursors.WaitCursor;
				m_MainForm.PopulateTreeNodes(baseTreeNodeFolder);
				Cursor.Current = Cursors.Default;
			}
			// Still not loaded after PopulateTreeNodes: Trace.Assert reports it and the walk
			// stops.
			if (baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
			{
				System.Diagnostics.Trace.Assert(condition: false);
				return false;
			}
			foreach (BaseTreeNode node in baseTreeNodeFolder.Nodes)
			{
				string szSubFolderPath = szOriginalFolderPath + node.Text;
				if (!DeleteFolder(node, szSubFolderPath + "\\", bJustCount))
				{
					return false;
				}
				if (!bJustCount)
				{
					string szDDSErrorString = m_BrowserEngine.DeleteDDSFolder(m_peerServices, szSubFolderPath);
					if (DDSErrors.IsError(szDDSErrorString) && !ShowContinueFailFileDeleteBox(szSubFolderPath, szDDSErrorString))
					{
						return false;
					}
				}
			}
			if (bJustCount)
			{
				SetProgressInfo("Scanning " + szOriginalFolderPath, "", 0);
			}
			bool result = true;
			for (int i = 0; i != baseTreeNodeFolder.m_alFolderContents.Count; i++)
			{
				BaseFolderEntry baseFolderEntry = (BaseFolderEntry)baseTreeNodeFolder.m_alFolderContents[i];
				// Folder entries are skipped here because the tree-node children above already
				// covered them.
				if (baseFolderEntry.EntryType != BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
				{
					continue;
				}
				if (bJustCount)
				{
					m_iTotalFilesToDelete++;
					if (m_bDeletePreviousVersions)
					{
						PrimaryFileFolderEntry primaryFileFolderEntry = (PrimaryFileFolderEntry)baseFolderEntry;
						if (primaryFileFolderEntry.m_alEarlierVersionFileDescriptors != null)
						{
							m_iTotalFilesToDelete += primaryFileFolderEntry.m_alEarlierVersionFileDescriptors.Count;
						}
					}
				}
				else
				{
					BaseFileFolderEntry baseFileFolderEntry = (BaseFileFolderEntry)baseFolderEntry;
					if (m_bDeletePreviousVersions)
					{
						PrimaryFileFolderEntry primaryEntry = (PrimaryFileFolderEntry)baseFileFolderEntry;
						if (primaryEntry.m_alEarlierVersionFileDescriptors != null)
						{
							for (int j = 0; j != primaryEntry.m_alEarlierVersionFileDescriptors.Count; j++)
							{
								BaseFileFolderEntry earlierVersionEntry = (BaseFileFolderEntry)primaryEntry.m_alEarlierVersionFileDescriptors[j];
								SetProgressInfo(earlierVersionEntry.m_szName, szOriginalFolderPath, ++m_iFilesDeleted);
								if (earlierVersionEntry.m_bRTFile)
								{
									string szDDSErrorString = m_BrowserEngine.DeleteFile(m_peerServices, szOriginalFolderPath + earlierVersionEntry.m_szName, earlierVersionEntry.m_szBackupTime, bFileVersionsDeletion: true);
									if (!DDSErrors.IsError(szDDSErrorString))
									{
										continue;
									}
									string szPathname = szOriginalFolderPath + earlierVersionEntry.m_szName;
									if (!ShowContinueFailFileDeleteBox(szPathname, szDDSErrorString))
									{
										result = false;
										break;
									}
								}
								else
								{
									if (ShowRTDeleteWarning() == System.Windows.Forms.DialogResult.No)
									{
										result = false;
										break;
									}
									continue;
								}
							}
						}
					}
					if (!result)
					{
						break;
					}
					SetProgressInfo(baseFileFolderEntry.m_szName, szOriginalFolderPath, ++m_iFilesDeleted);
					if (baseFileFolderEntry.m_bRTFile)
					{
						string szDDSErrorString = m_BrowserEngine.DeleteFile(m_peerServices, szOriginalFolderPath + baseFileFolderEntry.m_szName, baseFileFolderEntry.m_szBackupTime, bFileVersionsDeletion: true);
						if (DDSErrors.IsError(szDDSErrorString))
						{
							string szPathname = szOriginalFolderPath + baseFileFolderEntry.m_szName;
							if (!ShowContinueFailFileDeleteBox(szPathname, szDDSErrorString))
							{
								result = false;
								break;
							}
							result = true;
						}
					}
					else if (ShowRTDeleteWarning() == System.Windows.Forms.DialogResult.No)
					{
						result = false;
						break;
					}
				}
				if (m_bCancelDelete)
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true only for Yes, the default button, meaning the walk continues past this
		/// error.
		/// </summary>
		private bool ShowContinueFailFileDeleteBox(string szPathname, string szDDSErrorString)
		{
			string szMessage = "An error occurred whilst deleting the file:\n\n";
			szMessage = szMessage + szPathname + ".\n\n";
			szMessage = szMessage + szDDSErrorString + "\n\nContinue deleting files?";
			string caption = "Delete error";
			MessageBoxButtons buttons = MessageBoxButtons.YesNo;
			return RadMessageBox.Show(this, szMessage, caption, buttons, RadMessageIcon.Error, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes;
		}

		/// <summary>
		/// Forces a repaint and calls Application.DoEvents so that a Cancel click can be handled
		/// during the synchronous walk. The counting pass passes 0, so the bar stays empty while it
		/// scans.
		/// </summary>
		private void SetProgressInfo(string szFile, string szToPath, int iItemNumber)
		{
			StatusLabel.Text = szFile;
			if (szToPath != "")
			{
				Label statusLabel = StatusLabel;
				statusLabel.Text = statusLabel.Text + "\nfrom " + szToPath;
			}
			OpProgressBar.Value = iItemNumber;
			Invalidate(invalidateChildren: true);
			Update();
			StatusLabel.Invalidate();
			StatusLabel.Update();
			OpProgressBar.Update();
			Application.DoEvents();
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SFVADeleteProgressDlg));
			this.OpProgressBar = new System.Windows.Forms.ProgressBar();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.tabPanelFX1 = new NorleVan.TabPanelFX();
			this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
			this.tabPanelFX1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			this.OpProgressBar.Location = new System.Drawing.Point(24, 120);
			this.OpProgressBar.Name = "OpProgressBar";
			this.OpProgressBar.Size = new System.Drawing.Size(304, 14);
			this.OpProgressBar.TabIndex = 4;
			this.StatusLabel.BackColor = Color.Transparent;
			this.StatusLabel.Location = new System.Drawing.Point(24, 46);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(384, 46);
			this.StatusLabel.TabIndex = 3;
			this.tabPanelFX1.Body = "";
			this.tabPanelFX1.BodyBorderWidth = 16;
			this.tabPanelFX1.BorderAlpha = 255;
			this.tabPanelFX1.BorderColor = Color.FromArgb(0, 122, 204);
			this.tabPanelFX1.BorderWidth = 1;
			this.tabPanelFX1.Controls.Add(this.radButtonCancel);
			this.tabPanelFX1.Controls.Add(this.OpProgressBar);
			this.tabPanelFX1.Controls.Add(this.StatusLabel);
			this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanelFX1.FillAlpha = 255;
			this.tabPanelFX1.FillColor = Color.White;
			this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
			this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
			this.tabPanelFX1.Name = "tabPanelFX1";
			this.tabPanelFX1.ShowBottomBorder = true;
			this.tabPanelFX1.Size = new System.Drawing.Size(442, 150);
			this.tabPanelFX1.TabIndex = 6;
			this.tabPanelFX1.Title = "Deletion Progress";
			this.tabPanelFX1.TitleBarHeight = 20;
			this.radButtonCancel.Location = new System.Drawing.Point(355, 112);
			this.radButtonCancel.Name = "radButtonCancel";
			this.radButtonCancel.Size = new System.Drawing.Size(75, 26);
			this.radButtonCancel.TabIndex = 6;
			this.radButtonCancel.Text = "Cancel";
			this.radButtonCancel.Click += new System.EventHandler(radButtonCancel_Click);
			base.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			base.ClientSize = new System.Drawing.Size(442, 150);
			base.ControlBox = false;
			base.Controls.Add(this.tabPanelFX1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "SFVADeleteProgressDlg";
			base.RootElement.ApplyShapeToControl = true;
			base.ShowInTaskbar = false;
			base.Text = "Deleting...";
			this.tabPanelFX1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Only raises the flag; the walk checks it after the current file.
		/// </summary>
		private void radButtonCancel_Click(object sender, EventArgs e)
		{
			m_bCancelDelete = true;
		}
	}
}

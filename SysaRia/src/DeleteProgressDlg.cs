/*
 * Runs a batch delete of backup files and folders chosen in a list view, and shows progress in a
 * small dialog whose work all happens on the UI thread. Once the form loads, a one-shot timer
 * calls DoDelete twice. The first call is a counting pass that walks the selection and folder
 * subtrees to size the progress bar; if counting succeeds, a deleting pass goes over the same
 * entries. Each file is removed by sending a DELETE_JOB request over one IPC endpoint per pass,
 * and so is each of its earlier versions when m_bDeletePreviousVersions is set, while folders go
 * through the recursive DeleteFolder. SetProgressInfo pumps window messages so the Cancel button
 * can set a flag that both passes poll, and the caller must fill the public fields before the form
 * loads.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

using DDSClientServices;
using DDSClientUtils;
using DDSErrorLib;
using IPCClientLib;
using DirectoryTreeUtils;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace SysaRia
{
	/// <summary>
	/// The public fields are the dialog's inputs: each selected item's Tag must hold a
	/// BaseFolderEntry, and m_MainForm and m_BrowserEngine receive tree and browser updates as
	/// entries are removed.
	/// </summary>
	public class DeleteProgressDlg : RadForm
	{
		private Label StatusLabel;
		private ProgressBar OpProgressBar;
    /// <summary>
    /// Fires only once, because the tick handler stops it before starting work, so the delete
    /// begins 500 ms after load with the form already on screen.
    /// </summary>
    System.Windows.Forms.Timer m_myTimer = new System.Windows.Forms.Timer();

      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components = null;

      public ListViewSelectedItemCollection m_SelectedItems;
      public BrowserEngine m_BrowserEngine;
      public MainForm m_MainForm;
      public bool m_bDeletePreviousVersions;

      DDSClientPeerRemotingServices m_peerServices;
      RadButton radButtonCancel;
      /// <summary>
      /// Set by the Cancel button and read only between files, so a request takes effect after the
      /// file in progress is done.
      /// </summary>
      private bool m_bCancelDelete = false;
      /// <summary>
      /// Makes the backup-set warning appear at most once per dialog; after the user answers Yes,
      /// later files of the same kind are deleted without asking.
      /// </summary>
      private bool m_bFTFileWarningShown;

      /// <summary>
      /// Filled by the counting pass and used as the progress bar maximum; m_iFilesDeleted is the
      /// running position during the deleting pass and must not exceed it.
      /// </summary>
      private int m_iTotalFilesToDelete;
      private int m_iFilesDeleted;

      /// <summary>
      /// Milliseconds that each DELETE_JOB request waits for a reply.
      /// </summary>
      readonly int _ipcRequestTimeout = 60000; // 60 seconds 
		
		public DeleteProgressDlg(DDSClientPeerRemotingServices peerServices)
		{
			InitializeComponent();

          m_peerServices = peerServices;
		}
		
      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing && components != null )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }

      protected override void OnLoad(EventArgs e)
      {
          base.OnLoad(e);
          m_myTimer.Tick += new EventHandler(TimerEventProcessor);
          m_myTimer.Interval = 500;
          m_myTimer.Start();
      }

      private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
      {
          m_myTimer.Stop();
          // The counting pass must finish first so InitProgressBar has a total; if it fails or
          // throws, nothing is deleted.
          bool bOK = DoDelete(m_SelectedItems, true);
          if (bOK)
          {
              InitProgressBar();
              bOK = DoDelete(m_SelectedItems, false);
          }
          // Set whether or not the deleting pass succeeded, and this closes the dialog.
          this.DialogResult = DialogResult.Yes;
      }

      private void InitProgressBar()
      {
          // Example: three selected files with m_bDeletePreviousVersions set, one of them having
          // two earlier versions, give a maximum of 5, and the deleting pass then advances the
          // value from 1 to 5.
          OpProgressBar.Maximum = m_iTotalFilesToDelete;
          OpProgressBar.Minimum = 0;
          OpProgressBar.Value = 0;
      }

      /// <summary>
      /// Shared by both passes so they visit the same entries in the same order; bJustCount only
      /// switches between incrementing m_iTotalFilesToDelete and issuing deletes. Returns false
      /// when the user declines, cancels, or an exception is logged.
      /// </summary>
      private bool DoDelete(ListViewSelectedItemCollection selectedListViewItems, bool bJustCount)
      {
         bool bRC = true;
          ArrayList aPendingRefreshNodes = new ArrayList();

         IPCClientEndPoint ipcClient = null;

         try
         {
            ipcClient = new IPCClientEndPoint();

            if (bJustCount)
            {
               m_iTotalFilesToDelete = 0;
               SetProgressInfo("Preparing to delete files...", "", 0);
               // Paired with EndTreeUpdate in the finally block, so the tree is released even if
               // counting throws; the deleting pass does not batch tree updates.
               m_MainForm.BeginTreeUpdate(); // Optimisation
            }
            else
            {
               m_iFilesDeleted = 0;
            }

            for (int i = 0; i != selectedListViewItems.Count; i++)
            {
               BaseFolderEntry folderEntry = (BaseFolderEntry)selectedListViewItems[i].Tag;
               BaseTreeNode ownerNode = folderEntry.OwnerNode;
               // The trailing backslash lets file names be appended directly to form the server
               // pathname.
               string strFullDDSPath = (ownerNode.GetFullDDSPath() + "\\");

               if (!bJustCount)
               {
                  // Refresh time of parent nodes to reflect changed situation.
                  if (aPendingRefreshNodes.IndexOf(ownerNode) == -1)
                  {
                     aPendingRefreshNodes.Add(ownerNode);
                  }
               }

               if (folderEntry != null)
               {
                  if (folderEntry.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
                  {
                     if (bJustCount)
                     {
                        m_iTotalFilesToDelete ++;
                        if (m_bDeletePreviousVersions)
                        {
                           // When previous versions are requested, every file entry must be a
                           // PrimaryFileFolderEntry; an InvalidCastException here lands in the
                           // catch below and fails the pass.
                           PrimaryFileFolderEntry primaryFileFolderEntry = (PrimaryFileFolderEntry)folderEntry;
                           if (primaryFileFolderEntry.m_alEarlierVersionFileDescriptors != null)
                           {
                              m_iTotalFilesToDelete += primaryFileFolderEntry.m_alEarlierVersionFileDescriptors.Count;
                           }
                        }
                     }
                     else
                     {
                        // Delete the selected file (or the whole set of RT files) - normally will only be a single file
                        BaseFileFolderEntry baseFileFolderEntry = (BaseFileFolderEntry)folderEntry;
                        if (m_bDeletePreviousVersions)
                        {
                           PrimaryFileFolderEntry primaryFileFolderEntry = (PrimaryFileFolderEntry)baseFileFolderEntry;
                           if (primaryFileFolderEntry.m_alEarlierVersionFileDescriptors != null)
                           {
                              // Earlier versions are removed before the primary file, and each one
                              // advances the progress counter by one, matching what the counting
                              // pass added.
                              for (int j = 0; j != primaryFileFolderEntry.m_alEarlierVersionFileDescriptors.Count; j++)
                              {
                                 BaseFileFolderEntry bffe = (BaseFileFolderEntry)primaryFileFolderEntry.m_alEarlierVersionFileDescriptors[j];
                                 SetProgressInfo(bffe.m_szName, strFullDDSPath, (++m_iFilesDeleted));
                                 // Only non-RT entries trigger the backup-set warning, and a No
                                 // answer aborts the whole batch, not just this file.
                                 if (!bffe.m_bRTFile && ShowRTDeleteWarning() == DialogResult.No)
                                 {
                                    bRC = false;
                                    break;
                                 }
                                 {
                                    string szDDSErrorString = DeleteFileX(bffe.ServerIP, strFullDDSPath + bffe.m_szName, bffe.m_szBackupTime, true, ipcClient);
                                          
                                    // A failure reported by the server stops the batch only if the
                                    // user declines to continue; otherwise the loop goes on to the
                                    // next version.
                                    if (DDSErrors.IsError(szDDSErrorString))
                                    {
                                       string szFailedPathname = strFullDDSPath + bffe.m_szName;
                                       if (!ShowContinueFailFileDeleteBox(szFailedPathname, szDDSErrorString))
                                       {
                                          bRC = false;
                                          break;
                                       }
                                    }
                                 }
                              }
                           }
                        }

                        // The break inside the version loop only leaves that loop, so this check
                        // carries the abort out to the selection loop.
                        if (!bRC)
                        {
                           // Abort speedily
                           break;
                        }
                        SetProgressInfo(baseFileFolderEntry.m_szName, strFullDDSPath, (++m_iFilesDeleted));
                        if (!baseFileFolderEntry.m_bRTFile && ShowRTDeleteWarning() == DialogResult.No)
                        {
                           bRC = false;
                           break;
                        }
                        {
                           string szDDSErrorString = DeleteFileX(baseFileFolderEntry.ServerIP, strFullDDSPath + baseFileFolderEntry.m_szName, baseFileFolderEntry.m_szBackupTime, true, ipcClient);
                                 
                           if (DDSErrors.IsError(szDDSErrorString))
                           {
                              string szFailedPathname = strFullDDSPath + baseFileFolderEntry.m_szName;
                              if (!ShowContinueFailFileDeleteBox(szFailedPathname, szDDSErrorString))
                              {
                                 bRC = false;
                                 break;
                              }
                           }
                        }
                     }
                  
                     // Checked after each selected file, once SetProgressInfo has pumped messages,
                     // so a Cancel click seen during this file stops the batch here.
                     if (m_bCancelDelete)
                     {
                        bRC = false;
                        break;
                     }
                  }
                  else
                  {
                     // Delete folder
                     foreach (BaseTreeNode folderTreeNode in ownerNode.Nodes)
                     {
                        // The folder entry is matched to its tree node by display text; if no
                        // child node has that name, the entry is skipped in both passes.
                        if (folderTreeNode.Text == folderEntry.m_szName)
                        {
                           // Delete Folder here
                           string strFolderPath = ownerNode.GetFullDDSPath() + "\\" + folderEntry.m_szName;

                           // The whole folder subtree is counted or deleted. The folder itself is
                           // deleted only when DeleteFolder went through.
                           if (!DeleteFolder(folderTreeNode, strFolderPath + "\\", bJustCount, ipcClient))
                           {
                              bRC = false;
                           }
                           else if (!bJustCount)
                           {
                              // This path has no trailing backslash, unlike the one passed to
                              // DeleteFolder.
                              m_BrowserEngine.DeleteFolder(strFolderPath);
                           }

                           break;
                        }
                     }
						
                     if (!bRC)
                     {
                        // Abort speedily
                        break;
                     }
                  }
               }
            }
         }
         catch (System.Exception e)
         {
             // Any exception, including a ProgressBar range error if the two passes disagree, is
             // logged and turned into a false result instead of escaping the timer handler.
             LBLogger lbError = new LBLogger("DDSClientDeleteFile");
             lbError.LogException(e);
             bRC = false;
         }
         finally
         {
            if (bJustCount)
            {
                m_MainForm.EndTreeUpdate();
            }

            if (ipcClient != null)
            {
               // One endpoint serves every request of a pass and is closed here even on failure.
               ipcClient.Close();
               ipcClient= null;
            }
         }
		
            // Refresh time in parent folders of files deleted
            foreach (BaseTreeNode baseTreeNode in aPendingRefreshNodes)
            {
                // Runs after the endpoint is closed and only refreshes nodes in the deleting pass,
                // since the list stays empty while counting; each owner node appears once even
                // when several selected entries share a parent.
                m_MainForm.RefreshTreeNode(baseTreeNode);
            }

         return bRC;
      }

      private DialogResult ShowRTDeleteWarning()
      {
         DialogResult dlgResult = DialogResult.Yes;

         if (!m_bFTFileWarningShown)
         {
            // The flag is set before the box is shown, so even a No answer suppresses the warning
            // for the rest of this dialog.
            m_bFTFileWarningShown = true;

            string szText = "Warning: You are attempting to delete a file that is part of a named backup set.\r\n\r\n";
            szText += "Continuing will cause one or more exsting backup sets to be incomplete and may\r\n";
            szText += "cause warnings to be generated when restoring data from these sets in the future.\r\n\r\n";
            szText += "In addition, any later version files that depend on all or part of any files deleted\r\n";
            szText += "may become impossible to restore and could fail automated integrity checking.\r\n\r\n";
            szText += "The recommended way to delete backup data is by deleting whole backup sets.\r\n\r\n";
            szText += "Do you wish to continue deleting files?";

            // The default button is No, so pressing Enter aborts.
            dlgResult = RadMessageBox.Show(this, szText, "File Delete", MessageBoxButtons.YesNo, RadMessageIcon.Info, MessageBoxDefaultButton.Button2);
         }

         return dlgResult;
      }

      /// <summary>
      /// Handles one folder depth-first: child folders are processed, and when deleting are removed
      /// from the browser engine, before the folder's own files. szOriginalFolderPath must end with
      /// a backslash. Returns false as soon as a subfolder fails, the user declines, or Cancel is
      /// seen.
      /// </summary>
      private bool DeleteFolder(BaseTreeNode baseTreeNodeFolder, string szOriginalFolderPath, bool bJustCount, IPCClientEndPoint ipcClient)
      {
            List<BaseTreeNode> actualChildNodes = new List<BaseTreeNode>();
            if (baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
            {
                // Populate the node's children now
                Cursor.Current = Cursors.WaitCursor;
                // Unpopulated nodes are loaded on demand, which happens during the counting pass;
                // here the child list is filled by PopulateTreeNodes instead of being read from
                // Nodes.
                m_MainForm.PopulateTreeNodes(baseTreeNodeFolder, actualChildNodes);
                Cursor.Current = Cursors.Default;
            }
            else
            {
                // We can use the already populated nodes
                foreach (BaseTreeNode node in baseTreeNodeFolder.Nodes)
                {
                    actualChildNodes.Add(node);
                }
            }

          // If populating did not change the status, the subtree cannot be walked, so the folder
          // is reported as failed.
          if (baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
          {
             // Should never happen
             Trace.Assert(false);
             return false;
          }

         foreach (BaseTreeNode baseTreeNodeSubFolder in actualChildNodes)
         {
            string szSubFolderPath = szOriginalFolderPath + baseTreeNodeSubFolder.Text;
            // A failure deep in the tree returns straight up through every level and leaves the
            // parent folders in place.
            if (!DeleteFolder(baseTreeNodeSubFolder, szSubFolderPath + "\\", bJustCount, ipcClient))
            {
               return false;
            }
            if (!bJustCount)
            {
               m_BrowserEngine.DeleteFolder(szSubFolderPath);
            }
         }

         if (bJustCount)
         {
            // The position stays 0 during counting, because the bar's range is not set until
            // counting ends.
            SetProgressInfo("Scanning " + szOriginalFolderPath, "", 0);
         }

         bool bRC = true;

         // Non-file entries are ignored here; subfolders were already reached through the child
         // nodes above.
         for (int i = 0; i != baseTreeNodeFolder.m_alFolderContents.Count; i++)
         {
            BaseFolderEntry folderEntry = (BaseFolderEntry)baseTreeNodeFolder.m_alFolderContents[i];
            if (folderEntry.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
            {
               if (bJustCount)
               {
                  m_iTotalFilesToDelete ++;
                  if (m_bDeletePreviousVersions)
                  {
                     PrimaryFileFolderEntry primaryFileFolderEntry = (PrimaryFileFolderEntry)folderEntry;
                     if (primaryFileFolderEntry.m_alEarlierVersionFileDescriptors != null)
                     {
                        m_iTotalFilesToDelete += primaryFileFolderEntry.m_alEarlierVersionFileDescriptors.Count;
                     }
                  }
               }
               else
               {
                  // Delete the selected file (or the whole set of RT files) - normally will only be a single file
                  BaseFileFolderEntry baseFileFolderEntry = (BaseFileFolderEntry)folderEntry;
                  if (m_bDeletePreviousVersions)
                  {
                     PrimaryFileFolderEntry primaryFileFolderEntry = (PrimaryFileFolderEntry)baseFileFolderEntry;
                     if (primaryFileFolderEntry.m_alEarlierVersionFileDescriptors != null)
                     {
                        for (int j = 0; j != primaryFileFolderEntry.m_alEarlierVersionFileDescriptors.Count; j++)
                        {
                           BaseFileFolderEntry bffe = (BaseFileFolderEntry)primaryFileFolderEntry.m_alEarlierVersionFileDescriptors[j];
                           SetProgressInfo(bffe.m_szName, szOriginalFolderPath, (++m_iFilesDeleted));
                           if (!bffe.m_bRTFile && ShowRTDeleteWarning() == DialogResult.No)
                           {
                              bRC = false;
                              break;
                           }
                           {
                              string szDDSErrorString = DeleteFileX(bffe.ServerIP, szOriginalFolderPath + bffe.m_szName, bffe.m_szBackupTime, false, ipcClient);
                                       
                              if (DDSErrors.IsError(szDDSErrorString))
                              {
                                 string szFailedPathname = szOriginalFolderPath + bffe.m_szName;
                                 if (!ShowContinueFailFileDeleteBox(szFailedPathname, szDDSErrorString))
                                 {
                                    bRC = false;
                                    break;
                                 }
                              }
                           }
                        }
                     }
                  }

                  if (!bRC)
                  {
                     // Abort speedily
                     break;
                  }
                  // The path shown is szOriginalFolderPath, so the label names the folder being
                  // emptied.
                  SetProgressInfo(baseFileFolderEntry.m_szName, szOriginalFolderPath, (++m_iFilesDeleted));
                  if (!baseFileFolderEntry.m_bRTFile && ShowRTDeleteWarning() == DialogResult.No)
                  {
                     bRC = false;
                     break;
                  }
                  {
                     string szDDSErrorString = DeleteFileX(baseFileFolderEntry.ServerIP, szOriginalFolderPath + baseFileFolderEntry.m_szName, baseFileFolderEntry.m_szBackupTime, true, ipcClient);
                              
                     if (DDSErrors.IsError(szDDSErrorString))
                     {
                        string szFailedPathname = szOriginalFolderPath + baseFileFolderEntry.m_szName;
                        if (!ShowContinueFailFileDeleteBox(szFailedPathname, szDDSErrorString))
                        {
                           bRC = false;
                           break;
                        }
                        // Choosing to continue after a failed file keeps the folder's result true,
                        // so the folder itself is still removed from the browser engine.
                        bRC = true;
                     }
                  }
               }

               // Cancel is polled after every file in the folder, so a large folder can stop
               // part-way through.
               if (m_bCancelDelete)
               {
                  bRC = false;
                  break;
               }
            }
         }

         return bRC;
      }

      private bool ShowContinueFailFileDeleteBox(string szPathname, string szDDSErrorString)
      {
         string szMessageBoxText = "An error occurred whilst deleting the file:\n\n";
         szMessageBoxText += szPathname;
         szMessageBoxText += ".\n\n";
         szMessageBoxText += szDDSErrorString;
         szMessageBoxText += "\n\nContinue deleting files?";
         string szMessageBoxCaption = "Delete error";
         MessageBoxButtons msgButtons = MessageBoxButtons.YesNo;
         DialogResult dlgResult;
         dlgResult = MessageBox.Show(this, szMessageBoxText, szMessageBoxCaption, msgButtons, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
               
         // Yes, the default button, means continue; the callers treat any other answer as an
         // abort.
         return (dlgResult == DialogResult.Yes);
      }

      private void SetProgressInfo(string szFile, string szToPath, int iItemNumber)
      {
         // The label shows the name, with the source path on a second line when one is given; an
         // empty path, as in the counting status, shows the text alone.
         StatusLabel.Text = (szFile);
         if (szToPath != "")
         {
            StatusLabel.Text += "\nfrom " + szToPath;
         }

         // Manage the progress bar
         OpProgressBar.Value = iItemNumber;
         
         Invalidate(true);
         Update();
         StatusLabel.Invalidate();
         StatusLabel.Update();
         OpProgressBar.Update();

         // Besides repainting, this processes queued input, which is the only way a Cancel click
         // reaches radButtonCancel_Click while the loops run on the UI thread.
         Application.DoEvents(); // Allow to repaint
      }

      public string DeleteFileX(string szDDSIP, string szFullDDSPathname, string szBackupDate, bool bRecycle, IPCClientEndPoint ipcClient)
      {
         // The request is newline-separated: the DELETE_JOB command word, server IP, full pathname
         // and backup time, in that order.
         string szDeleteJob = "DELETE_JOB\n" + szDDSIP + "\n" + szFullDDSPathname + "\n" + szBackupDate;

         string szDDSErrorString = "";
         string[] sRxData = ipcClient.IPCSend(szDeleteJob, _ipcRequestTimeout);

         // Only the first reply line is used as the error string; with no reply, the empty string
         // is returned and DDSErrors.IsError is left to judge it.
         if (sRxData != null && sRxData.Length > 0)
         {
            szDDSErrorString = sRxData[0];
         }

         return szDDSErrorString;
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
            this.StatusLabel = new System.Windows.Forms.Label();
            this.OpProgressBar = new System.Windows.Forms.ProgressBar();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // StatusLabel
            // 
            this.StatusLabel.Location = new System.Drawing.Point(16, 9);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(384, 84);
            this.StatusLabel.TabIndex = 5;
            this.StatusLabel.Click += new System.EventHandler(this.StatusLabel_Click);
            // 
            // OpProgressBar
            // 
            this.OpProgressBar.Location = new System.Drawing.Point(16, 113);
            this.OpProgressBar.Name = "OpProgressBar";
            this.OpProgressBar.Size = new System.Drawing.Size(304, 17);
            this.OpProgressBar.TabIndex = 3;
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.Location = new System.Drawing.Point(329, 108);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 6;
            this.radButtonCancel.Text = "Cancel";
            this.radButtonCancel.Click += new System.EventHandler(this.radButtonCancel_Click);
            // 
            // DeleteProgressDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(416, 144);
            this.ControlBox = false;
            this.Controls.Add(this.radButtonCancel);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.OpProgressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeleteProgressDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.Text = "Deleting...";
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

      }
      #endregion

      private void CancelOpButton_Click(object sender, EventArgs e)
      {
      }

      private void StatusLabel_Click(object sender, System.EventArgs e)
      {
      
      }

      private void radButtonCancel_Click(object sender, EventArgs e)
      {
         // Nothing else happens here; the running pass returns false at its next check, and the
         // dialog still closes with Yes.
         m_bCancelDelete = true;
      }

	}
}

/*
 * A modal WinForms dialog that restores files and folders chosen in a list view to a local or
 * mapped destination. The user picks a target with Browse, which fills m_szRestoreRootPath, and
 * also m_szTargetFilename for a single file. Restore then disables the options and runs
 * ExecuteRestore on a BackgroundWorker. ExecuteRestore can first make a counting pass through
 * DoRestore and RestoreFolder to size the progress bar, then makes a real pass that may prompt
 * about overwriting each file and sends one newline-separated restore job per file over IPC.
 * Progress, log rows and dialogs reach the UI thread through paired wrapper and ThreadUnsafe
 * methods, and the Cancel button's caption decides whether it cancels the worker or closes the
 * dialog.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using DDSErrorLib;
using System.ComponentModel;
using IPCClientLib;


namespace SysaRia
{
	/// <summary>
	/// Summary description for RestoreProgressDlg.
	/// </summary>
    public class RestoreProgressDlg : Telerik.WinControls.UI.RadForm
	{
        private System.Windows.Forms.Label StatusLabel;
        /// <summary>
        /// Once started, its Tick handler stops it and closes the dialog with DialogResult.Yes.
        /// OnLoad wires the handler and sets a 500 ms interval.
        /// </summary>
        private System.Windows.Forms.Timer m_myTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// IPC channel to the helper service. AskClientServiceToRestoreFile sends each restore job
        /// through it, and the Cancel button calls SignalCancel on it while the worker is busy.
        /// </summary>
        private IPCClientEndPoint m_HelperIPC      = new IPCClientEndPoint();
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Destination folder for the restore. SelectRestoreTarget leaves it ending in a backslash
        /// in both of its branches, because every file and folder path below is formed by plain
        /// string concatenation onto it. CheckForRemotePath may then swap its drive letter for a
        /// share name.
        /// </summary>
        public string m_szRestoreRootPath;
        public string m_szComputerName = "";

        public BaseTreeNode m_node;
        /// <summary>
        /// Items chosen for restore. Each item's Tag must be a BaseFolderEntry, which DoRestore and
        /// SelectRestoreTarget cast without checks.
        /// </summary>
        public Telerik.WinControls.UI.ListViewSelectedItemCollection m_SelectedItems;
        public DDSClientServices.BrowserEngine m_BrowserEngine;
        /// <summary>
        /// Supplies the tree operations used here: BeginTreeUpdate and EndTreeUpdate around the
        /// counting pass, and PopulateTreeNodes for folders not yet loaded.
        /// </summary>
        public MainForm m_MainForm;
        /// <summary>
        /// File name chosen in the save dialog. It replaces the entry's own name only when exactly
        /// one item is selected, so a single file can be restored under a new name.
        /// </summary>
        public string m_szTargetFilename;
        /// <summary>
        /// Set by the counting pass and used as the progress bar's maximum. It stays 0 when
        /// pre-scan is off.
        /// </summary>
        private int m_iTotalFilesToRestore;
        /// <summary>
        /// Running count of files reached in the real pass, including files the user skips at the
        /// overwrite prompt.
        /// </summary>
        private int m_iFilesRestored;
        /// <summary>
        /// When true, existing files are overwritten without a prompt. It is set by the Overwrite
        /// Existing Files box or by a 'Yes to all' answer, and it then holds for the rest of the
        /// restore.
        /// </summary>
        private bool m_bReplaceYesToAll;
        /// <summary>
        /// Chooses between RESTORE_JOB and NP_RESTORE_JOB requests. The constructor pushes this
        /// default into the check box.
        /// </summary>
        private bool m_bRestorePermissions      = true;
        private DDSClientServices.DDSClientPeerRemotingServices m_peerServices;

        private NorleVan.TabPanelFX tabPanelFX1;
        private NorleVan.TabPanelFX tabPanelFX2;
        private System.Windows.Forms.CheckBox checkBoxRestoreFilePermissions;
        private System.Windows.Forms.TextBox textBoxRestorePath;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ListView listViewLog;
        private System.Windows.Forms.ColumnHeader columnHeaderTime;
        private System.Windows.Forms.ColumnHeader columnHeaderEvent;
        private System.Windows.Forms.Label labelPermissionsWarning;
        private System.Windows.Forms.CheckBox checkBoxOverwriteExistingFiles;
        private System.Windows.Forms.SaveFileDialog RestoreSaveFileDialog;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        /// <summary>
        /// True while ExecuteRestore runs.
        /// </summary>
        private bool m_bRestoreInProgress;
        /// <summary>
        /// While true, a failed file is only logged and the restore carries on. When false,
        /// ShowContinueFailFileRestoreBox asks the user whether to continue.
        /// </summary>
        private bool m_bUnattended               = true;
        private System.Windows.Forms.CheckBox checkBoxPreScanFile;
        private Telerik.WinControls.UI.RadButton radButtonBrowse;
        private Telerik.WinControls.UI.RadButton radButtonRestore;
        private Telerik.WinControls.UI.RadButton radButtonCancel;
        /// <summary>
        /// Set by CheckForRemotePath when the destination's drive letter was replaced by a share
        /// name. It adds a help hint to privilege errors in the log.
        /// </summary>
        private bool m_bRemotePath;
        /// <summary>
        /// Runs ExecuteRestore off the UI thread. Cancellation is cooperative and is polled after
        /// each file.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _bgWorker = new BackgroundWorker();
        // Use a log level to identify this dll in the log
        // so we can turn logging on and off individually per dll.
        private LBLogger _log = new LBLogger("Network Explorer - RestoreProgressDlg");

        private System.Windows.Forms.CheckBox checkBoxOpenFolderAfterRestore;
        private Telerik.WinControls.UI.RadProgressBar radProgressBar;

		public RestoreProgressDlg(DDSClientServices.DDSClientPeerRemotingServices peerServices)
		{
			//
			// Required for Windows Form Designer support
			//
                InitializeComponent();

                m_peerServices                              = peerServices;

                // The designer leaves this box unchecked, so assigning true raises
                // checkBoxRestoreFilePermissions_CheckedChanged. That handler then enables the
                // warning label and writes RestorePermissions.
                checkBoxRestoreFilePermissions.Checked      = m_bRestorePermissions;

            // Cancellation must be enabled before radButtonCancel_Click calls CancelAsync,
            // otherwise that call throws InvalidOperationException.
            _bgWorker.WorkerSupportsCancellation        = true;
            _bgWorker.DoWork                            += new DoWorkEventHandler(_bgWorker_DoWork);
            _bgWorker.RunWorkerCompleted                += new RunWorkerCompletedEventHandler(_bgWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs after ExecuteRestore ends, whether it returned normally or threw. An exception
        /// thrown inside the worker arrives here as e.Error and is only shown in a message box.
        /// Changing the caption to 'Close' switches radButtonCancel_Click from cancelling to
        /// closing with OK.
        /// </summary>
        void _bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                RadMessageBox.Show(this, e.Error.Message);
            }
            this.Invoke(
                new MethodInvoker(
                () =>
                {
                    radButtonCancel.Text = "Close";
                    // The folder is opened only after the worker has stopped, so no restore is
                    // still writing into it.
                    if (checkBoxOpenFolderAfterRestore.Checked)
                    {
                        OpenRestoreFolder();
                    }
                }));
        }

        /// <summary>
        /// Opens the destination in the shell. textBoxRestorePath holds a folder for multi-item or
        /// folder restores, and a full file path for a single-file restore, in which case the
        /// file's parent folder is opened. The text box keeps the drive-letter form even when
        /// CheckForRemotePath rewrote m_szRestoreRootPath to a share name.
        /// </summary>
        private void OpenRestoreFolder()
        {
            try
            {
                string open = textBoxRestorePath.Text;
                FileInfo fi = new FileInfo(textBoxRestorePath.Text);
                FileAttributes fa = fi.Attributes;
                // Example: 'D:\Out\a.txt' has no Directory attribute, so 'D:\Out' is opened
                // instead.
                if ((fa & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    open = fi.DirectoryName;
                }
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = open;
                p.Start();
            }
            catch (Exception ex)
            {
                // Failure to open the folder is logged and shown but does not change the finished
                // restore.
                _log.LogException(ex);
                RadMessageBox.Show(this, ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Any exception that escapes ExecuteRestore is delivered to
        /// _bgWorker_RunWorkerCompleted as e.Error.
        /// </summary>
        void _bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ExecuteRestore();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Only attaches the handler and sets the interval; the timer is not started here.
            m_myTimer.Tick += new EventHandler(TimerEventProcessor);

            m_myTimer.Interval = 500;
        }

        // This is the method to run when the timer is raised.
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Stopping first keeps the tick from firing again while the dialog closes.
            m_myTimer.Stop();
            DialogResult = DialogResult.Yes;
        }

        /// <summary>
        /// Runs on the worker thread. With pre-scan on, a first DoRestore pass only counts files,
        /// and the real pass runs only if that count completes without abort or cancellation. With
        /// pre-scan off, bRestored stays true and the real pass starts at once with
        /// m_iTotalFilesToRestore still 0.
        /// </summary>
        private void ExecuteRestore()
        {
            m_bRestoreInProgress = true;


            AddLogItem(0, "Restore started.");

            bool bRestored = true;

            if (checkBoxPreScanFile.Checked)
            {
                bRestored = DoRestore(m_szRestoreRootPath, m_node, m_SelectedItems, /*bJustCount*/ true);
            }

            if (bRestored)
            {
                // Sizes the bar from the count just made, before any file number is reported.
                InitProgressBar();
                bRestored = DoRestore(m_szRestoreRootPath, m_node, m_SelectedItems, /*bJustCount*/ false);
            }

            // Logged whatever the outcome of the passes, cancellation included.
            AddLogItem(0, "Restore finished.");

            m_bRestoreInProgress = false;
        }

        /// <summary>
        /// Backs the request type chosen in AskClientServiceToRestoreFile. The permissions check
        /// box writes it.
        /// </summary>
        public bool RestorePermissions
        {
            get { return m_bRestorePermissions; }
            set { m_bRestorePermissions = value; }
        }

        /// <summary>
        /// This wrapper pattern is used throughout the class. Called from the worker, it runs the
        /// ThreadUnsafe body on the UI thread with a synchronous Invoke. Called on the UI thread,
        /// it runs the body directly.
        /// </summary>
        private void InitProgressBar()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    new MethodInvoker(
                    () =>
                    {
                        InitProgressBarThreadUnsafe();
                    }));
            }
            else
            {
                InitProgressBarThreadUnsafe();
            }
        }

        private void InitProgressBarThreadUnsafe()
        {
            // Example: a pre-scan that counted 3 files gives a range of 0 to 3, and the real pass
            // then reports 1, 2 and 3.
            radProgressBar.Maximum = m_iTotalFilesToRestore;
            radProgressBar.Minimum = 0;
            radProgressBar.Value1 = 0;
        }

        /// <summary>
        /// Walks the selected items once. With bJustCount it only adds files to
        /// m_iTotalFilesToRestore. Otherwise it restores each file and recurses into folders
        /// through RestoreFolder. It returns false when the user cancels, declines to continue
        /// after an error, or the worker is cancelled, and true otherwise.
        /// </summary>
        private bool DoRestore(string szRestoreRootPath, BaseTreeNode node, Telerik.WinControls.UI.ListViewSelectedItemCollection selectedListViewItems, bool bJustCount)
        {
            bool bRestored = true;

            try
            {
                if (bJustCount)
                {
                    // The counting pass freezes the main tree because RestoreFolder may populate
                    // unloaded folder nodes. EndTreeUpdate in the finally block releases it even
                    // after an early return or an exception.
                    m_iTotalFilesToRestore = 0;
                    SetProgressInfo("Preparing to restore files...", "", 0);
                    m_MainForm.BeginTreeUpdate();
                }
                else
                {
                    m_iFilesRestored = 0;
                }

                for (int ii = 0; ii < selectedListViewItems.Count; ii++)
                {
                    BaseFolderEntry ffe = (BaseFolderEntry)selectedListViewItems[ii].Tag;

                    // The owning tree node gives the item's original location. Its DDS path plus a
                    // backslash prefixes the entry name to form the source path.
                    BaseTreeNode btn = ffe.OwnerNode;

                    string szOriginalFolderPath = btn.GetFullDDSPath() + "\\";

                    if (ffe != null)
                    {
                        if (ffe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
                        {
                            if (bJustCount)
                            {
                                m_iTotalFilesToRestore++;
                            }
                            else
                            {
                                BaseFileFolderEntry pffe = (BaseFileFolderEntry)ffe;

                                string szTargetFilename = "";

                                // A single selected file takes the name from the save dialog,
                                // which may differ from the original. With several items, each
                                // keeps its own name.
                                if (selectedListViewItems.Count == 1)
                                {
                                    szTargetFilename = m_szTargetFilename;
                                }
                                else
                                {
                                    szTargetFilename = pffe.m_szName;
                                }

                                // The counter advances before the overwrite check, so a file the
                                // user declines still moves the bar.
                                SetProgressInfo(szTargetFilename, szRestoreRootPath,
                                    m_iFilesRestored = m_iFilesRestored + 1);

                                if (!m_bReplaceYesToAll)
                                {
                                    // Example: root 'D:\Out\' and target 'a.txt' are checked as
                                    // 'D:\Out\a.txt'.
                                    string szExistingPathname = szRestoreRootPath + szTargetFilename;

                                    if (File.Exists(szExistingPathname))
                                    {
                                        bool bYesToAll = false;

                                        System.Windows.Forms.DialogResult dlgRes;
                                        ShowOverwriteDlg(pffe, szTargetFilename, szExistingPathname, out dlgRes, out bYesToAll);

                                        // Cancel aborts the whole restore. An exception inside the
                                        // dialog also leaves the result at Cancel.
                                        if (dlgRes == DialogResult.Cancel)
                                        {
                                            bRestored = false;
                                            break;
                                        }
                                        else if (dlgRes == DialogResult.No)
                                        {
                                            // Skipping with continue also bypasses the
                                            // cancellation check below for this file.
                                            continue;
                                        }
                                        else if (dlgRes == DialogResult.Yes)
                                        {
                                            // Yes overwrites this file. If 'Yes to all' was
                                            // ticked, every later prompt is suppressed as well.
                                            m_bReplaceYesToAll = bYesToAll;
                                        }
                                    }
                                }

                                // ask the client service to restore the file	
                                string szReturnCode = "";
                                // The source path uses the original entry name, while the
                                // destination uses the chosen target name. Creation and
                                // modification times travel as tick counts.
                                if (!AskClientServiceToRestoreFile(
                                    pffe.ServerIP,
                                    szOriginalFolderPath + pffe.m_szName,
                                    pffe.m_szBackupTime,
                                    pffe.m_dtCreated.Ticks.ToString(),
                                    pffe.m_dtLastModified.Ticks.ToString(),
                                    szRestoreRootPath + szTargetFilename,
                                    pffe.m_lOriginalSize,
                                    ref szReturnCode))
                                {
                                    // The error text names the file by its original name, which
                                    // can differ from the target name in a single-file restore.
                                    string szPathname = szRestoreRootPath + pffe.m_szName;

                                    // Returns false, stopping the restore, for untrusted-data
                                    // errors or when the user answers No.
                                    if (!ShowContinueFailFileRestoreBox(szPathname, szReturnCode))
                                    {
                                        bRestored = false;
                                        break;
                                    }
                                }
                            }

                            // Checked after every file in both passes, so a cancel takes effect
                            // between files rather than during one.
                            if (_bgWorker.CancellationPending)
                            {
                                bRestored = false;
                                break;
                            }
                        }
                        else
                        {
                            // We have a folder

                            foreach (BaseTreeNode nodeChild in btn.Nodes)
                            {
                                // Finds the tree child with the same name as the selected folder
                                // entry. If none matches, the folder is left out without any
                                // message.
                                if (nodeChild.Text == ffe.m_szName)
                                {
                                    string szOriginalPath = btn.GetFullDDSPath() + "\\" + ffe.m_szName + "\\";

                                    string szRestoreFolderPath = szRestoreRootPath + ffe.m_szName + "\\";

                                    // On success the search stops at this first match. On failure
                                    // the method returns false at once, and the finally block
                                    // still ends the tree update.
                                    bool bRestoredFolder = RestoreFolder(nodeChild, szOriginalPath, szRestoreFolderPath, bJustCount);

                                    if (bRestoredFolder)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (bJustCount)
                {
                    m_MainForm.EndTreeUpdate();
                }
            }

            return bRestored; //restored
        }

        /// <summary>
        /// Out parameters cannot be used inside a lambda, so the dialog writes into locals that are
        /// copied out after the synchronous Invoke returns. The locals start at Cancel and false,
        /// which is what the caller sees if the dialog fails.
        /// </summary>
        private void ShowOverwriteDlg(BaseFileFolderEntry pffe, string szTargetFilename, string szExistingPathname, out System.Windows.Forms.DialogResult dlgRes, out bool yesToAll)
        {
            System.Windows.Forms.DialogResult localDlgRes = DialogResult.Cancel;
            bool localYesToAll = false;

            if (this.InvokeRequired)
            {
                this.Invoke(
                new MethodInvoker(
                () =>
                {
                    ShowOverwriteDlgUnsafe(pffe, szTargetFilename, szExistingPathname, out localDlgRes, out localYesToAll);
                }));
            }
            else
            {
                ShowOverwriteDlgUnsafe(pffe, szTargetFilename, szExistingPathname, out localDlgRes, out localYesToAll);
            }

            dlgRes = localDlgRes;
            yesToAll = localYesToAll;
        }

        // This must only be called from GUI thread
        private void ShowOverwriteDlgUnsafe(BaseFileFolderEntry pffe, string szTargetFilename, string szExistingPathname, out System.Windows.Forms.DialogResult dlgRes, out bool yesToAll)
        {
            // Defaults are set first, so an exception while creating or showing the dialog yields
            // Cancel and DoRestore aborts.
            yesToAll = false;
            dlgRes = DialogResult.Cancel;

            FileOverwriteDlg fileOverwriteDlg = new FileOverwriteDlg();
            try
            {
                fileOverwriteDlg.m_szFilename = szTargetFilename;
                fileOverwriteDlg.m_NewFileFolderEntry = pffe;
                fileOverwriteDlg.m_szExistingFilePathname = szExistingPathname;
                fileOverwriteDlg.StartPosition = FormStartPosition.CenterParent;
                dlgRes = fileOverwriteDlg.ShowDialog(this);
                // Read after ShowDialog returns but before Dispose runs in the finally block.
                yesToAll = fileOverwriteDlg.m_bYesToAll;
            }
            catch (System.Exception ex)
            {
                _log.LogException(ex);
            }
            finally
            {
                fileOverwriteDlg.Dispose();
            }
        }

        /// <summary>
        /// Restores one folder depth-first: all subfolders first, recursively, then the folder's
        /// own files. Source paths build on szOriginalFolderPath and destination paths on
        /// szTargetPath, and both end in a backslash. The counting pass only counts files; the real
        /// pass creates the destination folder and restores each file. A false return makes every
        /// caller up the recursion stop.
        /// </summary>
        private bool RestoreFolder(BaseTreeNode baseTreeNodeFolder, string szOriginalFolderPath, string szTargetPath, bool bJustCount)
        {
            bool bRestored = true;  // true means we have successfully restored the contents of this folder

            List<BaseTreeNode> altn = new List<BaseTreeNode>();

            // A folder not yet loaded is populated through MainForm, which fills altn with its
            // child folder nodes. A loaded folder just copies its existing child nodes.
            if (baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                m_MainForm.PopulateTreeNodes(baseTreeNodeFolder, altn);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            else
            {
                foreach (BaseTreeNode btnFolderTree in baseTreeNodeFolder.Nodes)
                {
                    altn.Add(btnFolderTree);
                }
            }

            // If populating left the status unchanged, the folder cannot be walked, so this counts
            // as a failure.
            if (baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
            {
                System.Diagnostics.Trace.Assert(false);

                return false;
            }
            else
            {
                // Restore sub folders
                foreach (BaseTreeNode btFolder in altn)
                {
                    // Example: with target 'D:\Out\Docs\', a subfolder 'A' is restored under
                    // 'D:\Out\Docs\A\', and its source path gets the same 'A\' suffix.
                    string szSubOriginalFolderPath = szOriginalFolderPath + btFolder.Text + "\\";

                    string szSubTargetPath = szTargetPath + btFolder.Text + "\\";

                    if (!RestoreFolder(btFolder, szSubOriginalFolderPath, szSubTargetPath, bJustCount))
                    {
                        return false;
                    }
                }
            }

            // Restore all subfiles

            if (!bJustCount)
            {
                // The folder is created even when it holds no files, so empty folders are
                // reproduced. DirectoryInfo.Create also creates any missing parent folders.
                DirectoryInfo di = new DirectoryInfo(szTargetPath);

                if (!di.Exists)
                {
                    di.Create();
                }
            }
            else
            {
                SetProgressInfo("Scanning " + szOriginalFolderPath, "", 0);
            }

            // Only file entries are handled here; subfolders were already covered through the tree
            // nodes above.
            for (int ii = 0; ii != baseTreeNodeFolder.m_alFolderContents.Count; ii++)
            {
                BaseFolderEntry ffe = (BaseFolderEntry)baseTreeNodeFolder.m_alFolderContents[ii];

                if (ffe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
                {
                    if (bJustCount)
                    {
                        m_iTotalFilesToRestore++;
                    }
                    else
                    {
                        BaseFileFolderEntry pffe = (BaseFileFolderEntry)ffe;

                        SetProgressInfo(pffe.m_szName, szTargetPath, m_iFilesRestored = m_iFilesRestored + 1);

                        if (!m_bReplaceYesToAll)
                        {
                            string szExistingPathname = szTargetPath + pffe.m_szName;
                            if (System.IO.File.Exists(szExistingPathname))
                            {
                                bool bYesToAll = false;

                                // The prompt shows the entry's own name, because files inside
                                // folders always keep their original names.
                                System.Windows.Forms.DialogResult dlgRes = ShowFileOverwriteDlg(pffe, szExistingPathname, out bYesToAll);

                                if (dlgRes == DialogResult.Cancel)
                                {
                                    bRestored = false;
                                    break;
                                }
                                else if (dlgRes == DialogResult.No)
                                {
                                    continue;
                                }
                                else if (dlgRes == DialogResult.Yes)
                                {
                                    m_bReplaceYesToAll = bYesToAll;
                                }
                            }
                        }

                        string szReturnCode = "";
                        // Each result overwrites bRestored, so a failure the user chooses to
                        // continue past is reset to true below. Only a refused continue leaves it
                        // false.
                        bRestored = AskClientServiceToRestoreFile(
                            pffe.ServerIP,
                            szOriginalFolderPath + pffe.m_szName,
                            pffe.m_szBackupTime,
                            pffe.m_dtCreated.Ticks.ToString(),
                            pffe.m_dtLastModified.Ticks.ToString(),
                            szTargetPath + pffe.m_szName,
                            pffe.m_lOriginalSize,
                            ref szReturnCode);

                        if (!bRestored)
                        {
                            string szPathname = szTargetPath + pffe.m_szName;
                            if (!ShowContinueFailFileRestoreBox(szPathname, szReturnCode))
                            {
                                // Breaking here returns false, which stops every level of the
                                // recursion and the outer DoRestore.
                                break;
                            }
                            bRestored = true;
                        }
                    }

                    // Cancellation stops the loop after the current file, and the false result
                    // unwinds the recursion.
                    if (_bgWorker.CancellationPending)
                    {
                        bRestored = false;
                        break;
                    }
                }
            }

            return bRestored;
        }

        /// <summary>
        /// Same marshalling as ShowOverwriteDlg, used on the folder path. The result starts as None
        /// and is returned directly instead of through an out parameter.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowFileOverwriteDlg(BaseFileFolderEntry pffe, string szExistingPathname, out bool yesToAll)
        {
            System.Windows.Forms.DialogResult dlgRes = System.Windows.Forms.DialogResult.None;
            bool andYesToAll = false;

            if (this.InvokeRequired)
            {
                this.Invoke(
                    new MethodInvoker(
                    () =>
                    {
                        dlgRes = ShowFileOverwriteDlgThreadUnsafe(pffe, szExistingPathname, out andYesToAll);
                    }));
            }
            else
            {
                dlgRes = ShowFileOverwriteDlgThreadUnsafe(pffe, szExistingPathname, out andYesToAll);
            }
            yesToAll = andYesToAll;
            return dlgRes;
        }

        /// <summary>
        /// Creates, shows and disposes the overwrite prompt on the UI thread. An exception is
        /// logged and leaves the result at None and yesToAll at false.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowFileOverwriteDlgThreadUnsafe(BaseFileFolderEntry pffe, string szExistingPathname, out bool yesToAll)
        {
            System.Windows.Forms.DialogResult dlgRes = System.Windows.Forms.DialogResult.None;
            FileOverwriteDlg fileOverwriteDlg = null;
            yesToAll = false;
            try
            {
                fileOverwriteDlg = new FileOverwriteDlg();
                fileOverwriteDlg.m_szFilename = pffe.m_szName;
                fileOverwriteDlg.m_NewFileFolderEntry = pffe;
                fileOverwriteDlg.m_szExistingFilePathname = szExistingPathname;
                fileOverwriteDlg.StartPosition = FormStartPosition.CenterParent;

                dlgRes = fileOverwriteDlg.ShowDialog(this);
                yesToAll = fileOverwriteDlg.m_bYesToAll;
            }
            catch (System.Exception ex)
            {
                _log.LogException(ex);
            }
            finally
            {
                if (fileOverwriteDlg != null)
                {
                    fileOverwriteDlg.Dispose();
                    fileOverwriteDlg = null;
                }
            }

            return dlgRes;
        }

        /// <summary>
        /// iLevel doubles as the image index into imageList, whose keys 0, 1 and 2 are the
        /// information, warning and error icons.
        /// </summary>
        private void AddLogItem(int iLevel/* 0 = Info, 1 = Warning, 2 = Error */, string szEvent)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    new MethodInvoker(
                    () =>
                    {
                        AddLogItemThreadUnsafe(iLevel, szEvent);
                    }));
            }
            else
            {
                AddLogItemThreadUnsafe(iLevel, szEvent);
            }
        }

        private void AddLogItemThreadUnsafe(int iLevel/* 0 = Info, 1 = Warning, 2 = Error */, string szEvent)
        {
            // Each row holds the local time in 24-hour HH:mm:ss form, then the event text.
            System.Windows.Forms.ListViewItem lvi = new System.Windows.Forms.ListViewItem(new string[]{System.DateTime.Now.ToString("HH:mm:ss"),
                szEvent}, iLevel);

            listViewLog.Items.Add(lvi);
        }

        /// <summary>
        /// Decides whether the restore goes on after a failed file, returning true to continue and
        /// false to stop. An untrusted-data error stops at once, with no log row or prompt.
        /// Otherwise the error is logged at level 2, and the user is asked only when m_bUnattended
        /// is false; unattended runs always continue.
        /// </summary>
        private bool ShowContinueFailFileRestoreBox(string szPathname, string szReturnCode)
        {
            bool bRes = false;

            if (DDSErrors.IsErrorString(szReturnCode, DDSErrors.DDSERROR.DDS_UNTRUSTED_DATA))
            {
                return false;
            }

            string szEvent = szReturnCode + " - " + szPathname;

            // A privilege error on a destination that was mapped to a share gets a pointer to the
            // documentation appended.
            if (m_bRemotePath)
            {
                if (DDSErrors.IsErrorString(szReturnCode, DDSErrors.DDSERROR.DDS_INSUFFICIENT_PRIVILEGES))
                {
                    szEvent += "\r\n\r\n";
                    szEvent += "See the help & support section in the product documentation for information about restoring files to remote computers.";
                }
            }

            AddLogItem(2, szEvent);

            if (!m_bUnattended)
            {
                string szMessage = "An error occurred whilst restoring the file.\r\n\r\n";
                szMessage += szPathname;
                szMessage += "\r\n\r\n";
                szMessage += szReturnCode;
                szMessage += "\r\n\r\n Continue restoring files?";

                string szCaption = "Restore error";

                MessageBoxButtons msgBoxButtons = MessageBoxButtons.YesNo;

                DialogResult msgBoxRes = RadMessageBox.Show(this,
                        szMessage,
                        szCaption,
                        msgBoxButtons,
                        RadMessageIcon.Error,
                        MessageBoxDefaultButton.Button1);

                // Yes continues; any other answer stops the restore.
                if (msgBoxRes == DialogResult.Yes)
                    bRes = true;
                else
                    bRes = false;
            }
            else
            {
                bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Carries progress updates from the worker onto the UI thread.
        /// </summary>
        private void SetProgressInfo(string szFile, string szToPath, int iItemNumber)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    new MethodInvoker(
                    () =>
                    {
                        SetProgressInfoThreadUnsafe(szFile, szToPath, iItemNumber);
                    }));
            }
            else
            {
                SetProgressInfoThreadUnsafe(szFile, szToPath, iItemNumber);
            }
        }
        // This call must be made from the GUI thread
        private void SetProgressInfoThreadUnsafe(string szFile, string szToPath, int iItemNumber)
        {
            StatusLabel.Text = szFile;

            // An empty destination, which the counting pass passes, shows the status text alone.
            if (szToPath != "")
            {
                StatusLabel.Text += "\nto " + szToPath;
            }

            // Keeps Value1 within the bar's range. Without a pre-scan, Maximum is 0, so files 1
            // and later are not shown and the bar stays empty.
            if (iItemNumber <= radProgressBar.Maximum)
            {
                radProgressBar.Value1 = iItemNumber;
            }
        }

        /// <summary>
        /// Sends one restore job to the helper service and waits for its reply. The request has
        /// eight newline-separated lines: the job type (RESTORE_JOB, or NP_RESTORE_JOB when
        /// permissions are not restored), the server IP, the full DDS source path, the backup time,
        /// created ticks, last-modified ticks, the original size in bytes and the destination path.
        /// It returns true only when a reply arrives whose first line is not an error code, and
        /// szReturnCode is left unchanged when no reply arrives.
        /// </summary>
        public bool AskClientServiceToRestoreFile(
            string szDDSIP,
            string szFullDDSPathname,
            string szBackupDate,
            string szCreatedTicks,
            string szLastModifiedTicks,
            string szTargetPathname,
            long fileSizeBytes,
            ref string szReturnCode
            )
        {
            bool bOK = false;

            string szRequestString = (m_bRestorePermissions) ? "RESTORE_JOB\n" : "NP_RESTORE_JOB\n";

            szRequestString += szDDSIP + "\n" + szFullDDSPathname + "\n" + szBackupDate;

            szRequestString += "\n" + szCreatedTicks + "\n" + szLastModifiedTicks + "\n" + fileSizeBytes.ToString();

            szRequestString += "\n" + szTargetPathname;

            // The wait allowed for the reply is derived from the file's size.
            int timeout = IPCTimeouts.CalculateTimeoutFromFileSize(fileSizeBytes);

            // Blocks the worker thread until IPCSend returns.
            string[] szResponse = m_HelperIPC.IPCSend(szRequestString, timeout);

            if (szResponse != null)
            {
                if (szResponse.Length > 0)
                {
                    //The first line in the response is the error/success code
                    szReturnCode = szResponse[0];

                    if (!DDSErrors.IsError(szReturnCode))
                    {
                        bOK = true;
                    }
                    else
                    {
                        bOK = false;
                    }
                }
            }
            else
            {
                bOK = false;
            }

            return bOK;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer-created components, such as imageList, before the base form is
            // disposed.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreProgressDlg));
            this.StatusLabel = new System.Windows.Forms.Label();
            this.tabPanelFX1 = new NorleVan.TabPanelFX();
            this.checkBoxOpenFolderAfterRestore = new System.Windows.Forms.CheckBox();
            this.radButtonBrowse = new Telerik.WinControls.UI.RadButton();
            this.checkBoxPreScanFile = new System.Windows.Forms.CheckBox();
            this.checkBoxOverwriteExistingFiles = new System.Windows.Forms.CheckBox();
            this.labelPermissionsWarning = new System.Windows.Forms.Label();
            this.checkBoxRestoreFilePermissions = new System.Windows.Forms.CheckBox();
            this.textBoxRestorePath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPanelFX2 = new NorleVan.TabPanelFX();
            this.listViewLog = new System.Windows.Forms.ListView();
            this.columnHeaderTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderEvent = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.RestoreSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.radButtonRestore = new Telerik.WinControls.UI.RadButton();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            this.radProgressBar = new Telerik.WinControls.UI.RadProgressBar();
            this.tabPanelFX1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonBrowse)).BeginInit();
            this.tabPanelFX2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonRestore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radProgressBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // StatusLabel
            // 
            this.StatusLabel.BackColor = System.Drawing.Color.Transparent;
            this.StatusLabel.Location = new System.Drawing.Point(16, 32);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(480, 73);
            this.StatusLabel.TabIndex = 2;
            this.StatusLabel.Text = "Please select a folder to restore to.";
            // 
            // tabPanelFX1
            // 
            this.tabPanelFX1.Body = "";
            this.tabPanelFX1.BodyBorderWidth = 16;
            this.tabPanelFX1.BorderAlpha = ((byte)(255));
            this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX1.BorderWidth = 1;
            this.tabPanelFX1.Controls.Add(this.checkBoxOpenFolderAfterRestore);
            this.tabPanelFX1.Controls.Add(this.radButtonBrowse);
            this.tabPanelFX1.Controls.Add(this.checkBoxPreScanFile);
            this.tabPanelFX1.Controls.Add(this.checkBoxOverwriteExistingFiles);
            this.tabPanelFX1.Controls.Add(this.labelPermissionsWarning);
            this.tabPanelFX1.Controls.Add(this.checkBoxRestoreFilePermissions);
            this.tabPanelFX1.Controls.Add(this.textBoxRestorePath);
            this.tabPanelFX1.Controls.Add(this.label2);
            this.tabPanelFX1.FillAlpha = ((byte)(255));
            this.tabPanelFX1.FillColor = System.Drawing.Color.White;
            this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
            this.tabPanelFX1.Location = new System.Drawing.Point(16, 21);
            this.tabPanelFX1.Name = "tabPanelFX1";
            this.tabPanelFX1.ShowBottomBorder = true;
            this.tabPanelFX1.Size = new System.Drawing.Size(512, 238);
            this.tabPanelFX1.TabIndex = 3;
            this.tabPanelFX1.Title = "Restore Options";
            this.tabPanelFX1.TitleBarHeight = 20;
            // 
            // checkBoxOpenFolderAfterRestore
            // 
            this.checkBoxOpenFolderAfterRestore.AutoSize = true;
            this.checkBoxOpenFolderAfterRestore.BackColor = System.Drawing.Color.White;
            this.checkBoxOpenFolderAfterRestore.Checked = true;
            this.checkBoxOpenFolderAfterRestore.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxOpenFolderAfterRestore.Location = new System.Drawing.Point(264, 128);
            this.checkBoxOpenFolderAfterRestore.Name = "checkBoxOpenFolderAfterRestore";
            this.checkBoxOpenFolderAfterRestore.Size = new System.Drawing.Size(155, 17);
            this.checkBoxOpenFolderAfterRestore.TabIndex = 9;
            this.checkBoxOpenFolderAfterRestore.Text = "Open folder after restore";
            this.checkBoxOpenFolderAfterRestore.UseVisualStyleBackColor = false;
            // 
            // radButtonBrowse
            // 
            this.radButtonBrowse.Location = new System.Drawing.Point(421, 50);
            this.radButtonBrowse.Name = "radButtonBrowse";
            this.radButtonBrowse.Size = new System.Drawing.Size(75, 27);
            this.radButtonBrowse.TabIndex = 8;
            this.radButtonBrowse.Text = "Browse";
            this.radButtonBrowse.Click += new System.EventHandler(this.radButtonBrowse_Click);
            // 
            // checkBoxPreScanFile
            // 
            this.checkBoxPreScanFile.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxPreScanFile.Checked = true;
            this.checkBoxPreScanFile.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxPreScanFile.Location = new System.Drawing.Point(264, 96);
            this.checkBoxPreScanFile.Name = "checkBoxPreScanFile";
            this.checkBoxPreScanFile.Size = new System.Drawing.Size(120, 32);
            this.checkBoxPreScanFile.TabIndex = 7;
            this.checkBoxPreScanFile.Text = "Pre-Scan Files";
            this.checkBoxPreScanFile.UseVisualStyleBackColor = false;
            this.checkBoxPreScanFile.CheckedChanged += new System.EventHandler(this.checkBoxPreScanFile_CheckedChanged);
            // 
            // checkBoxOverwriteExistingFiles
            // 
            this.checkBoxOverwriteExistingFiles.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxOverwriteExistingFiles.Location = new System.Drawing.Point(24, 128);
            this.checkBoxOverwriteExistingFiles.Name = "checkBoxOverwriteExistingFiles";
            this.checkBoxOverwriteExistingFiles.Size = new System.Drawing.Size(160, 17);
            this.checkBoxOverwriteExistingFiles.TabIndex = 4;
            this.checkBoxOverwriteExistingFiles.Text = "Overwrite Existing Files";
            this.checkBoxOverwriteExistingFiles.UseVisualStyleBackColor = false;
            this.checkBoxOverwriteExistingFiles.CheckedChanged += new System.EventHandler(this.checkBoxOverwriteExistingFiles_CheckedChanged);
            // 
            // labelPermissionsWarning
            // 
            this.labelPermissionsWarning.BackColor = System.Drawing.Color.Transparent;
            this.labelPermissionsWarning.Enabled = false;
            this.labelPermissionsWarning.Location = new System.Drawing.Point(16, 163);
            this.labelPermissionsWarning.Name = "labelPermissionsWarning";
            this.labelPermissionsWarning.Size = new System.Drawing.Size(480, 70);
            this.labelPermissionsWarning.TabIndex = 3;
            this.labelPermissionsWarning.Text = resources.GetString("labelPermissionsWarning.Text");
            // 
            // checkBoxRestoreFilePermissions
            // 
            this.checkBoxRestoreFilePermissions.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxRestoreFilePermissions.Location = new System.Drawing.Point(24, 96);
            this.checkBoxRestoreFilePermissions.Name = "checkBoxRestoreFilePermissions";
            this.checkBoxRestoreFilePermissions.Size = new System.Drawing.Size(208, 32);
            this.checkBoxRestoreFilePermissions.TabIndex = 2;
            this.checkBoxRestoreFilePermissions.Text = "Restore Original File Permissions";
            this.checkBoxRestoreFilePermissions.UseVisualStyleBackColor = false;
            this.checkBoxRestoreFilePermissions.CheckedChanged += new System.EventHandler(this.checkBoxRestoreFilePermissions_CheckedChanged);
            // 
            // textBoxRestorePath
            // 
            this.textBoxRestorePath.Location = new System.Drawing.Point(16, 53);
            this.textBoxRestorePath.Name = "textBoxRestorePath";
            this.textBoxRestorePath.ReadOnly = true;
            this.textBoxRestorePath.Size = new System.Drawing.Size(392, 20);
            this.textBoxRestorePath.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(16, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(200, 22);
            this.label2.TabIndex = 6;
            this.label2.Text = "Restore selected items to:";
            // 
            // tabPanelFX2
            // 
            this.tabPanelFX2.Body = "";
            this.tabPanelFX2.BodyBorderWidth = 16;
            this.tabPanelFX2.BorderAlpha = ((byte)(255));
            this.tabPanelFX2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX2.BorderWidth = 1;
            this.tabPanelFX2.Controls.Add(this.radProgressBar);
            this.tabPanelFX2.Controls.Add(this.listViewLog);
            this.tabPanelFX2.Controls.Add(this.StatusLabel);
            this.tabPanelFX2.FillAlpha = ((byte)(255));
            this.tabPanelFX2.FillColor = System.Drawing.Color.White;
            this.tabPanelFX2.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX2.Icon")));
            this.tabPanelFX2.Location = new System.Drawing.Point(16, 265);
            this.tabPanelFX2.Name = "tabPanelFX2";
            this.tabPanelFX2.Padding = new System.Windows.Forms.Padding(2);
            this.tabPanelFX2.ShowBottomBorder = true;
            this.tabPanelFX2.Size = new System.Drawing.Size(512, 299);
            this.tabPanelFX2.TabIndex = 4;
            this.tabPanelFX2.Title = "Progress";
            this.tabPanelFX2.TitleBarHeight = 20;
            // 
            // listViewLog
            // 
            this.listViewLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTime,
            this.columnHeaderEvent});
            this.listViewLog.FullRowSelect = true;
            this.listViewLog.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewLog.HideSelection = false;
            this.listViewLog.Location = new System.Drawing.Point(16, 128);
            this.listViewLog.MultiSelect = false;
            this.listViewLog.Name = "listViewLog";
            this.listViewLog.Size = new System.Drawing.Size(480, 159);
            this.listViewLog.SmallImageList = this.imageList;
            this.listViewLog.TabIndex = 6;
            this.listViewLog.UseCompatibleStateImageBehavior = false;
            this.listViewLog.View = System.Windows.Forms.View.Details;
            this.listViewLog.DoubleClick += new System.EventHandler(this.listViewLog_DoubleClick);
            // 
            // columnHeaderTime
            // 
            this.columnHeaderTime.Text = "Time";
            this.columnHeaderTime.Width = 100;
            // 
            // columnHeaderEvent
            // 
            this.columnHeaderEvent.Text = "Event";
            this.columnHeaderEvent.Width = 351;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "information.png");
            this.imageList.Images.SetKeyName(1, "warning.png");
            this.imageList.Images.SetKeyName(2, "error.png");
            // 
            // RestoreSaveFileDialog
            // 
            this.RestoreSaveFileDialog.OverwritePrompt = false;
            // 
            // radButtonRestore
            // 
            this.radButtonRestore.Enabled = false;
            this.radButtonRestore.Location = new System.Drawing.Point(372, 573);
            this.radButtonRestore.Name = "radButtonRestore";
            this.radButtonRestore.Size = new System.Drawing.Size(75, 27);
            this.radButtonRestore.TabIndex = 9;
            this.radButtonRestore.Text = "Restore";
            this.radButtonRestore.Click += new System.EventHandler(this.radButtonRestore_Click);
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.Location = new System.Drawing.Point(453, 573);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 10;
            this.radButtonCancel.Text = "Cancel";
            this.radButtonCancel.Click += new System.EventHandler(this.radButtonCancel_Click);
            // 
            // radProgressBar
            // 
            this.radProgressBar.Location = new System.Drawing.Point(16, 108);
            this.radProgressBar.Name = "radProgressBar";
            this.radProgressBar.Size = new System.Drawing.Size(480, 14);
            this.radProgressBar.TabIndex = 7;
            // 
            // RestoreProgressDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(546, 609);
            this.ControlBox = false;
            this.Controls.Add(this.radButtonCancel);
            this.Controls.Add(this.radButtonRestore);
            this.Controls.Add(this.tabPanelFX2);
            this.Controls.Add(this.tabPanelFX1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RestoreProgressDlg";
            // 
            // 
            // 
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.Text = "Restore";
            this.tabPanelFX1.ResumeLayout(false);
            this.tabPanelFX1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonBrowse)).EndInit();
            this.tabPanelFX2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonRestore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radProgressBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion


		private void CancelButton_Click(object sender, System.EventArgs e)
		{
		
		}

        private void checkBoxRestoreFilePermissions_CheckedChanged(object sender, System.EventArgs e)
        {
            // Keeps the warning label and RestorePermissions in step with the box. The property
            // decides the request type for every file.
            labelPermissionsWarning.Enabled = checkBoxRestoreFilePermissions.Checked;
            RestorePermissions = checkBoxRestoreFilePermissions.Checked;
        }

        private void checkBoxOverwriteExistingFiles_CheckedChanged(object sender, System.EventArgs e)
        {
            // Ticking the box answers every overwrite prompt with yes in advance. The options are
            // disabled once a restore starts, so this only takes effect beforehand.
            m_bReplaceYesToAll = checkBoxOverwriteExistingFiles.Checked;
        }

        /// <summary>
        /// Several items, or a single folder, get a folder picker; a single file gets a save dialog
        /// so it can be renamed. Either way, the Restore button is enabled only after a choice is
        /// made, and CheckForRemotePath may then rewrite the root to a share path.
        /// </summary>
        private void SelectRestoreTarget()
        {
            if (m_SelectedItems.Count > 1
            || (m_SelectedItems.Count == 1 && ((BaseFolderEntry)(m_SelectedItems[0].Tag)).EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR))
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    m_szRestoreRootPath = folderBrowserDialog.SelectedPath;

                    // Example: 'D:\Restore' becomes 'D:\Restore\', the trailing-backslash form
                    // every path join relies on.
                    if (m_szRestoreRootPath[m_szRestoreRootPath.Length - 1] != '\\')
                    {
                        m_szRestoreRootPath = m_szRestoreRootPath + "\\";
                    }

                    textBoxRestorePath.Text = m_szRestoreRootPath;
                    radButtonRestore.Enabled = true;
                    StatusLabel.Text = "Click 'Restore' to begin restoring the selected files and folders.";

                    CheckForRemotePath();
                }
            }
            else
            {
                // We only have one file, so lets let the user pick the filename

                RestoreSaveFileDialog.FileName = ((BaseFolderEntry)(m_SelectedItems[0].Tag)).m_szName;

                if (RestoreSaveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Break the path down into the path and file components
                    // this allows us to restore to a different filename

                    int iPlace = RestoreSaveFileDialog.FileName.LastIndexOf("\\");
                    // Example: 'D:\Out\new.txt' splits at the last backslash into target 'new.txt'
                    // and root 'D:\Out\', keeping the backslash on the root.
                    m_szTargetFilename = RestoreSaveFileDialog.FileName.Substring(iPlace + 1);
                    m_szRestoreRootPath = RestoreSaveFileDialog.FileName;
                    m_szRestoreRootPath = m_szRestoreRootPath.Substring(0, iPlace + 1);

                    textBoxRestorePath.Text = RestoreSaveFileDialog.FileName;
                    radButtonRestore.Enabled = true;
                    StatusLabel.Text = "Click 'Restore' to begin restoring the selected files and folders.";

                    CheckForRemotePath();
                }
            }
        }

        /// <summary>
        /// For a destination of the form 'X:...', asks the interop service for the share behind the
        /// drive letter. A zero result is treated as success: the two-character drive prefix is
        /// replaced by the share name and m_bRemotePath is set. A path without a colon at index 1
        /// is left as it is.
        /// </summary>
        private void CheckForRemotePath()
        {
            // We will get a drive letter regardless

            if (m_szRestoreRootPath.IndexOf(":") == 1)
            {

                DDSInteropServices.CDDSLocalInteropServicesClass ddsInteropSvcs = new DDSInteropServices.CDDSLocalInteropServicesClass();

                string szShareName;
                uint dwRes = ddsInteropSvcs.GetShareNameFromDriveLetter(m_szRestoreRootPath.Substring(0, 2), out szShareName);
                if (dwRes == 0)
                {
                    _log.Log(LBLogger.Level.Info, "Share name: " + szShareName);

                    // Replace drive letter with the share name, yes this is lazy, but should work

                    m_szRestoreRootPath = szShareName + m_szRestoreRootPath.Substring(2);

                    m_bRemotePath = true;
                }
            }
        }

        private void buttonBrowse_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Closes the modal dialog with Cancel.
        /// </summary>
        private void buttonInitialCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void buttonRestore_Click(object sender, System.EventArgs e)
        {

        }

        private void listViewLog_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                // Opens a detail view over the same log list, and disposes the dialog after it
                // closes.
                RestoreDetailDlg dlg = new RestoreDetailDlg();
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ListView = listViewLog;
                dlg.ShowDialog();
                dlg.Dispose();
            }
            catch (System.Exception ex)
            {
                _log.LogException(ex);
            }
        }

        private void checkBoxPreScanFile_CheckedChanged(object sender, EventArgs e)
        {
            // The bar is hidden without a pre-scan, since it then has no count to measure against.
            radProgressBar.Visible = checkBoxPreScanFile.Checked;
        }

        private void radButtonBrowse_Click(object sender, EventArgs e)
        {
            SelectRestoreTarget();
        }

        private void radButtonRestore_Click(object sender, EventArgs e)
        {
            // Every option is locked while the worker runs, because ExecuteRestore and its helpers
            // read the check boxes and fields as the restore proceeds. The Restore button stays
            // disabled afterwards, so a dialog runs one restore.
            radButtonBrowse.Enabled = false;
            radButtonRestore.Enabled = false;
            checkBoxPreScanFile.Enabled = false;
            checkBoxRestoreFilePermissions.Enabled = false;
            checkBoxOverwriteExistingFiles.Enabled = false;
            checkBoxOpenFolderAfterRestore.Enabled = false;

            // The caption is the state that radButtonCancel_Click reads: 'Cancel' while running
            // and 'Close' once finished.
            radButtonCancel.Text = "Cancel";
            _bgWorker.RunWorkerAsync();
        }

        private void radButtonCancel_Click(object sender, EventArgs e)
        {
            // While busy, Cancel requests cooperative cancellation, seen after the current file,
            // and signals the IPC endpoint. When idle, Cancel closes the dialog with Cancel.
            // Close, set after completion, closes it with OK.
            if (radButtonCancel.Text == "Cancel")
            {
                if (_bgWorker.IsBusy)
                {
                    AddLogItem(0, "Cancelling restore.");
                    _bgWorker.CancelAsync();
                    if (m_HelperIPC != null)
                    {
                        m_HelperIPC.SignalCancel();
                    }
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                }
            }
            else if (radButtonCancel.Text == "Close")
            {
                DialogResult = DialogResult.OK;
            }
        }
	}
}

/*
 * Builds a properties summary for backed-up files and folders, either for a list-view selection or
 * for a whole tree node and everything beneath it. The caller fills the public fields and shows
 * the dialog, and OnLoad then starts a BackgroundWorker that runs DoProperties. DoProperties walks
 * the selection, and GetFolderProperties walks folders recursively. Both add to shared member
 * totals for counts, bytes, distinct servers and the first file seen. Each progress call marshals
 * to the UI thread and redraws every label from those totals. The Cancel button asks the worker to
 * stop, and the completion handler applies the close.
 */
namespace SysaRia
    {
    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Win32Utils;
    using DDSErrorLib;
    using F2FDictionary;
    using Telerik.WinControls;
    using Telerik.WinControls.UI;

    /// <summary>
    /// Summary description for FilePropertiesDlg.
    /// </summary>
    public class FilePropertiesDlg :RadForm
    {
        /// <summary>
        /// Fires after a 500 ms interval once started, but OnLoad only hooks Tick and sets Interval
        /// and never calls Start, so the scan runs through the BackgroundWorker.
        /// </summary>
        Timer m_myTimer = new Timer();

        /// <summary>
        /// Root of the scan when m_SelectedItems is null, and it must then be non-null. These
        /// public fields must be set before the form loads, because OnLoad starts the scan at once.
        /// </summary>
        public BaseTreeNode m_node;
        /// <summary>
        /// When non-null, each item's Tag is cast to BaseFolderEntry and drives the scan, and
        /// m_node is not consulted.
        /// </summary>
        public ListViewSelectedItemCollection m_SelectedItems;
        public DDSClientServices.BrowserEngine m_BrowserEngine;
        /// <summary>
        /// Used from the worker thread to load the children of tree nodes that have not yet been
        /// populated.
        /// </summary>
        public MainForm m_MainForm;
		/// <summary>
		/// When true, file entries are not cast to PrimaryFileFolderEntry, so no earlier versions
		/// are counted.
		/// </summary>
		public bool m_bFilesArePreviousVersions;
		bool m_bCancel;
        /// <summary>
        /// Distinct server friendly names in first-seen order, filled by AddServer and copied into
        /// DDSServersListBox.
        /// </summary>
        ArrayList m_alServers = new ArrayList();
		/// <summary>
		/// These totals start at zero and are only incremented, on the worker thread. The UI thread
		/// reads them inside SetProgressInfo's Invoke while the worker waits, so one render never
		/// sees a half-applied update.
		/// </summary>
		int m_iTotalPrimaryFiles;
		int m_iTotalPreviousVersionFiles;
		int m_iTotalFolders;
		/// <summary>
		/// The byte totals include earlier versions as well as primary files, so they can exceed
		/// the sum of the primary file sizes.
		/// </summary>
		Int64 m_lTotalBytesUncompressed;
		Int64 m_lTotalBytesCompressed;
		/// <summary>
		/// Raised by AddServer when a new name arrives, and cleared by the next render once the
		/// list box has been rebuilt.
		/// </summary>
		bool m_bNewServer;
		/// <summary>
		/// Starts true and is cleared only while DoWork runs.
		/// </summary>
		bool m_bFinished = true;
		/// <summary>
		/// The first file or earlier version reached in scan order. Its dates are shown only when
		/// the whole scan counted exactly one primary file and no folders.
		/// </summary>
		BaseFileFolderEntry m_bfeFirstFileEncountered;

        System.Windows.Forms.Label label1;
        System.Windows.Forms.Label SizeBytesLabel;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.Label SizeDDSBytesLabel;
        System.Windows.Forms.Label label3;
        System.Windows.Forms.Label label4;
        System.Windows.Forms.Label TypeLabel;
        System.Windows.Forms.ListBox DDSServersListBox;
        System.Windows.Forms.Label label5;
        System.Windows.Forms.Label CreatedLabel;
        System.Windows.Forms.Label label6;
        System.Windows.Forms.Label BackupDateLabel;
        System.Windows.Forms.PictureBox IconPictureBox;
        System.Windows.Forms.Label label7;
        System.Windows.Forms.Label ContainsLabel;
        System.Windows.Forms.Label label8;
        System.Windows.Forms.Label ModifiedLabel;
        System.Windows.Forms.Label label9;
        System.Windows.Forms.Label labelCompressionRatio;
        System.Windows.Forms.TabControl tabControl;
        System.Windows.Forms.TabPage tabPageFileProperties;
        NorleVan.HeadingFX headingFX1;
        NorleVan.HeadingFX headingFX2;
        NorleVan.HeadingFX headingFX3;
        System.Windows.Forms.Panel panelMaster;
        NorleVan.TabPanelFX tabPanelFXDetails;
        NorleVan.TabPanelFX tabPanelFXDates;
        System.Windows.Forms.Label label10;
        Telerik.WinControls.UI.RadButton radButtonCancel;
        ImageList _imageList = new ImageList();
        /// <summary>
        /// Looks up shell icons by file name for SetFileIcon.
        /// </summary>
        ShellIconManager _shellIconManager = new ShellIconManager();
        /// <summary>
        /// Runs the scan off the UI thread so the dialog stays responsive and the Cancel button can
        /// be clicked.
        /// </summary>
        System.ComponentModel.BackgroundWorker _bgWorker = new BackgroundWorker();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        public FilePropertiesDlg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Overrides the designer text. label3 itself is hidden, and label10 carries the
            // visible caption.
            label3.Text = "Backup Servers:";

            // Without this, the CancelAsync call in radButtonCancel_Click would throw
            // InvalidOperationException.
            _bgWorker.WorkerSupportsCancellation = true;
            _bgWorker.DoWork += new DoWorkEventHandler(_bgWorker_DoWork);
            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bgWorker_RunWorkerCompleted);

        }

        /// <summary>
        /// Runs on the UI thread after the scan ends, whether it finished, was cancelled or threw.
        /// A pending result set by Cancel while the scan was busy is applied only now, so the
        /// dialog never closes under a worker still touching its fields.
        /// </summary>
        void _bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from DoProperties, such as a failed cast on an entry, arrives here
            // instead of being rethrown. The dialog then stays open unless a close was already
            // pending.
            if (e.Error != null)
            {
                RadMessageBox.Show(this, e.Error.Message);
            }
            // With no cancel request, the dialog stays open on the final totals until the user
            // presses the button, which by then reads Close.
            if (_pendingDialogResult != DialogResult.Ignore)
            {
                DialogResult = _pendingDialogResult;
            }
        }

        void _bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // m_bFinished gates the final total, the Close caption and the type and date labels.
            // The last SetProgressInfo after it is set to true renders them.
            m_bFinished = false;
            // The return value is ignored, so a cancelled or failed scan still ends with a "Done"
            // render of its partial totals.
            DoProperties(m_node, m_SelectedItems);
            m_bFinished = true;
            SetProgressInfo("Done", "", 0);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The scan starts once per load. RunWorkerAsync would throw if the worker were already
        /// busy.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            m_myTimer.Tick += new EventHandler(TimerEventProcessor);
            m_myTimer.Interval = 500;

            _bgWorker.RunWorkerAsync();

        }

		void TimerEventProcessor(Object myObject, EventArgs myEventArgs) 
        {
			// Running on the UI thread, SetProgressInfo takes its direct branch and the labels
			// update without marshalling.
			m_myTimer.Stop();
			m_bFinished = false;
			DoProperties(m_node, m_SelectedItems);
			m_bFinished = true;
			SetProgressInfo("Done", "", 0);
			if(m_bCancel)
				this.DialogResult = DialogResult.Yes;
		}

        // if selectedListViewItems is null then get everything in the node and it's descendants
		private bool DoProperties(BaseTreeNode node, ListViewSelectedItemCollection selectedListViewItems)
        {
			// Set to false by a cancel or a population failure, which also ends the loop over the
			// selection.
			bool result = true;
            if (selectedListViewItems == null)
            {
                // The trailing backslash added on the next line lets GetFolderProperties build
                // each child path by plain concatenation.
                string szOriginalFolderPath = node.GetFullDDSPath();
                if (!GetFolderProperties(node, szOriginalFolderPath+"\\"))
                {
                    result = false;
                }
                return true;
            }

            // Files are counted straight from their entries. Folders are located by name among the
            // owner node's children and then scanned recursively.
            for (int i = 0; i != selectedListViewItems.Count; i++)
            {
                BaseFolderEntry bfe = (BaseFolderEntry)selectedListViewItems[i].Tag;
                // The owner node is the folder that lists this entry, so its path is the parent
                // path of the entry.
                BaseTreeNode currentNode = bfe.OwnerNode;
                string szCurrentFolderPath = currentNode.GetFullDDSPath() + "\\";
  
                if (bfe != null)
                {
                    if (bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
                    {
                        // The icon is shown only for a single selected file, because with several
                        // files no one icon applies.
                        if (selectedListViewItems.Count == 1)
                        {
                            SetFileIcon(bfe.m_szName);
                        }

                        m_iTotalPrimaryFiles++;
                        // The first file seen supplies the dates shown when the selection turns
                        // out to be exactly one file.
                        if (m_bfeFirstFileEncountered == null)
                            m_bfeFirstFileEncountered = (BaseFileFolderEntry)bfe;
                        BaseFileFolderEntry bfeFile = (BaseFileFolderEntry)bfe;
                        m_lTotalBytesUncompressed += bfeFile.m_lOriginalSize;
                        m_lTotalBytesCompressed += bfeFile.m_lCompressedSize;
                        AddServer(bfeFile._serverFriendlyName);

                        // For example, a selected file with 2 earlier versions adds 1 primary
                        // file, 2 previous-version files, and the bytes of all 3 entries.
                        if (!m_bFilesArePreviousVersions)
                        {
                            PrimaryFileFolderEntry pffe = (PrimaryFileFolderEntry)bfe;
                            if (pffe.m_alEarlierVersionFileDescriptors != null)
                            {
                                m_iTotalPreviousVersionFiles += pffe.m_alEarlierVersionFileDescriptors.Count;

                                for (int j = 0; j != pffe.m_alEarlierVersionFileDescriptors.Count; j++)
                                {
                                    BaseFileFolderEntry bfeOld = (BaseFileFolderEntry)pffe.m_alEarlierVersionFileDescriptors[j];
                                    if (m_bfeFirstFileEncountered == null)
                                        m_bfeFirstFileEncountered = bfeOld;
                                    m_lTotalBytesUncompressed += bfeOld.m_lOriginalSize;
                                    m_lTotalBytesCompressed += bfeOld.m_lCompressedSize;
                                    AddServer(bfeOld._serverFriendlyName);
                                }
                            }
                        }

                        // m_bCancel is checked once per file, so a cancel stops the scan after the
                        // current file has been fully added.
                        if (m_bCancel)
                        {
                            result = false;
                            break;
                        }
                    }
                    else // This is a folder, find and scan it
                    {
                        // Find the folder node so we can scan underneath it for files
                        foreach (BaseTreeNode node2 in currentNode.Nodes)
                        {
                            // The first child whose Text equals the entry name wins. When no child
                            // matches, the folder adds nothing and the loop moves on to the next
                            // item.
                            if (node2.Text == bfe.m_szName)
                            {
                                string szOriginalFolderPath1 = currentNode.GetFullDDSPath() + "\\" + bfe.m_szName;
                                if (!GetFolderProperties(node2, szOriginalFolderPath1 + "\\"))
                                {
                                    result = false;
                                }
                                break;
                            }
                        }
                    }
                }
                // A failure or cancel in any item stops the rest of the selection.
                if (!result)
                    break;
            }
            return result;
        }

        private void SetFileIcon(string filename)
        {
            try
            {
                // On any failure the exception is logged, the picture box keeps its previous
                // image, and the scan carries on.
                IconPictureBox.Image = _shellIconManager.GetFileIcon(filename, true).ToBitmap();
            }
            catch (Exception e1)
            {
                LBLogger log = new LBLogger("FilePropertiesDlg");
                log.LogException(e1);
            }
        }

        /// <summary>
        /// Adds this folder, all of its descendants and their files to the running totals. Returns
        /// false on cancel or population failure, and the caller stops there.
        /// </summary>
        private bool GetFolderProperties(BaseTreeNode baseTreeNodeFolder, string szOriginalFolderPath)
        {
            // This is the only place the worker sees CancelAsync, so cancellation takes effect at
            // the next folder boundary and the totals stay partial. A false return unwinds the
            // whole recursion.
            if(_bgWorker.CancellationPending)
                return false;

            // Counted before population, so a folder whose population fails is still included in
            // the folder total.
            m_iTotalFolders++;

            // Shown before population so the user sees which folder is loading while
            // PopulateTreeNodes runs.
            SetProgressInfo("Scanning " + szOriginalFolderPath, "", 0);

            // Collects the child folder nodes to recurse into, whether they are freshly populated
            // or already present.
            System.Collections.Generic.List<BaseTreeNode> al = new System.Collections.Generic.List<BaseTreeNode>();
            // If not already traversed
            if (baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED )
            {
                // The check below relies on this call moving m_tnStatus away from TNS_NOTPOPULATED
                // when it succeeds.
                m_MainForm.PopulateTreeNodes(baseTreeNodeFolder, al);
            }
            else
            {
                // An already populated node is not loaded again, and its existing children are
                // copied into the list.
                foreach (BaseTreeNode node in baseTreeNodeFolder.Nodes)
                    al.Add(node);
            }

            // Check for failure to populate
            if (baseTreeNodeFolder.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
            {
				// Reports the failure to any trace listeners before the false return stops every
				// enclosing level.
				System.Diagnostics.Trace.Assert(false);
                return false; // We failed to populate this folder
            }

            // Subfolders are scanned before this folder's own files, so the totals grow
            // depth-first.
            foreach (BaseTreeNode node in al)
            {
                // For example, a parent path "X\" and a child "A" give "X\A\", and the recursive
                // call receives that path.
                string szNewOriginalFolderPath = szOriginalFolderPath + node.Text;
                if (!GetFolderProperties(node, szNewOriginalFolderPath+"\\"))  // Recurse into children
                {
                    return false;
                }
            }
 
            // Shown again after the children so the progress text returns to this folder while its
            // own files are added.
            SetProgressInfo("Scanning " + szOriginalFolderPath, "", 0);
            bool bRet = true;
            // Only file entries are counted here. Subfolders were already counted through the
            // recursion over al above.
            for (int i = 0; i != baseTreeNodeFolder.m_alFolderContents.Count; i++)
            {
                BaseFolderEntry bfe = (BaseFolderEntry)baseTreeNodeFolder.m_alFolderContents[i];
                if (bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
                {
                    m_iTotalPrimaryFiles++;
                    if (m_bfeFirstFileEncountered == null)
                        m_bfeFirstFileEncountered = (BaseFileFolderEntry)bfe;
                    BaseFileFolderEntry bfeFile = (BaseFileFolderEntry)bfe;
                    m_lTotalBytesUncompressed += bfeFile.m_lOriginalSize;
                    m_lTotalBytesCompressed += bfeFile.m_lCompressedSize;
					AddServer(bfeFile._serverFriendlyName);

                    // In previous-version mode the entries are not PrimaryFileFolderEntry, so the
                    // cast is skipped. Earlier versions add to the byte totals and servers but not
                    // to the primary file count.
                    if (!m_bFilesArePreviousVersions)
                    {
                        PrimaryFileFolderEntry pffe = (PrimaryFileFolderEntry)bfe;
                        if (pffe.m_alEarlierVersionFileDescriptors != null)
                        {
                            m_iTotalPreviousVersionFiles += pffe.m_alEarlierVersionFileDescriptors.Count;

                            for (int j = 0; j != pffe.m_alEarlierVersionFileDescriptors.Count; j++)
                            {
                                BaseFileFolderEntry bfeOld = (BaseFileFolderEntry)pffe.m_alEarlierVersionFileDescriptors[j];
                                m_lTotalBytesUncompressed += bfeOld.m_lOriginalSize;
                                m_lTotalBytesCompressed += bfeOld.m_lCompressedSize;
					            AddServer(bfeOld._serverFriendlyName);
                                if (m_bfeFirstFileEncountered == null)
                                    m_bfeFirstFileEncountered = bfeOld;
                            }
                        }
                    }

                    // Stops adding this folder's remaining files. The false return then stops
                    // every enclosing recursion level.
                    if (m_bCancel)
                    {
                        bRet = false;
                        break;
                    }
                }
            }
            return bRet;
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilePropertiesDlg));
            this.label1 = new System.Windows.Forms.Label();
            this.SizeBytesLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SizeDDSBytesLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.labelCompressionRatio = new System.Windows.Forms.Label();
            this.DDSServersListBox = new System.Windows.Forms.ListBox();
            this.label4 = new System.Windows.Forms.Label();
            this.TypeLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.CreatedLabel = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.BackupDateLabel = new System.Windows.Forms.Label();
            this.IconPictureBox = new System.Windows.Forms.PictureBox();
            this.label7 = new System.Windows.Forms.Label();
            this.ContainsLabel = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.ModifiedLabel = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageFileProperties = new System.Windows.Forms.TabPage();
            this.headingFX1 = new NorleVan.HeadingFX();
            this.headingFX2 = new NorleVan.HeadingFX();
            this.headingFX3 = new NorleVan.HeadingFX();
            this.tabPanelFXDetails = new NorleVan.TabPanelFX();
            this.label10 = new System.Windows.Forms.Label();
            this.tabPanelFXDates = new NorleVan.TabPanelFX();
            this.panelMaster = new System.Windows.Forms.Panel();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this.IconPictureBox)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPanelFXDetails.SuspendLayout();
            this.tabPanelFXDates.SuspendLayout();
            this.panelMaster.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(16, 51);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Size:";
            // 
            // SizeBytesLabel
            // 
            this.SizeBytesLabel.BackColor = System.Drawing.Color.Transparent;
            this.SizeBytesLabel.Location = new System.Drawing.Point(120, 51);
            this.SizeBytesLabel.Name = "SizeBytesLabel";
            this.SizeBytesLabel.Size = new System.Drawing.Size(176, 15);
            this.SizeBytesLabel.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(16, 78);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "Fragment Size:";
            // 
            // SizeDDSBytesLabel
            // 
            this.SizeDDSBytesLabel.BackColor = System.Drawing.Color.Transparent;
            this.SizeDDSBytesLabel.Location = new System.Drawing.Point(120, 78);
            this.SizeDDSBytesLabel.Name = "SizeDDSBytesLabel";
            this.SizeDDSBytesLabel.Size = new System.Drawing.Size(176, 15);
            this.SizeDDSBytesLabel.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(176, 689);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(96, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = "Backup Servers";
            this.label3.Visible = false;
            // 
            // label9
            // 
            this.label9.BackColor = System.Drawing.Color.Transparent;
            this.label9.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(16, 106);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(100, 15);
            this.label9.TabIndex = 5;
            this.label9.Text = "Fragment %:";
            // 
            // labelCompressionRatio
            // 
            this.labelCompressionRatio.BackColor = System.Drawing.Color.Transparent;
            this.labelCompressionRatio.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCompressionRatio.Location = new System.Drawing.Point(120, 106);
            this.labelCompressionRatio.Name = "labelCompressionRatio";
            this.labelCompressionRatio.Size = new System.Drawing.Size(176, 15);
            this.labelCompressionRatio.TabIndex = 4;
            // 
            // DDSServersListBox
            // 
            this.DDSServersListBox.Location = new System.Drawing.Point(123, 228);
            this.DDSServersListBox.Name = "DDSServersListBox";
            this.DDSServersListBox.Size = new System.Drawing.Size(181, 56);
            this.DDSServersListBox.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Location = new System.Drawing.Point(16, 24);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(72, 15);
            this.label4.TabIndex = 8;
            this.label4.Text = "Type:";
            // 
            // TypeLabel
            // 
            this.TypeLabel.BackColor = System.Drawing.Color.Transparent;
            this.TypeLabel.Location = new System.Drawing.Point(120, 24);
            this.TypeLabel.Name = "TypeLabel";
            this.TypeLabel.Size = new System.Drawing.Size(104, 15);
            this.TypeLabel.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Location = new System.Drawing.Point(16, 24);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 15);
            this.label5.TabIndex = 10;
            this.label5.Text = "Created:";
            this.label5.Visible = false;
            // 
            // CreatedLabel
            // 
            this.CreatedLabel.BackColor = System.Drawing.Color.Transparent;
            this.CreatedLabel.Location = new System.Drawing.Point(88, 24);
            this.CreatedLabel.Name = "CreatedLabel";
            this.CreatedLabel.Size = new System.Drawing.Size(216, 15);
            this.CreatedLabel.TabIndex = 9;
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Location = new System.Drawing.Point(16, 78);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(72, 15);
            this.label6.TabIndex = 12;
            this.label6.Text = "Backup date:";
            this.label6.Visible = false;
            // 
            // BackupDateLabel
            // 
            this.BackupDateLabel.BackColor = System.Drawing.Color.Transparent;
            this.BackupDateLabel.Location = new System.Drawing.Point(88, 78);
            this.BackupDateLabel.Name = "BackupDateLabel";
            this.BackupDateLabel.Size = new System.Drawing.Size(216, 15);
            this.BackupDateLabel.TabIndex = 11;
            // 
            // IconPictureBox
            // 
            this.IconPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.IconPictureBox.Location = new System.Drawing.Point(32, 164);
            this.IconPictureBox.Name = "IconPictureBox";
            this.IconPictureBox.Size = new System.Drawing.Size(32, 49);
            this.IconPictureBox.TabIndex = 13;
            this.IconPictureBox.TabStop = false;
            // 
            // label7
            // 
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Location = new System.Drawing.Point(16, 135);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(72, 25);
            this.label7.TabIndex = 15;
            this.label7.Text = "Contains:";
            // 
            // ContainsLabel
            // 
            this.ContainsLabel.BackColor = System.Drawing.Color.Transparent;
            this.ContainsLabel.Location = new System.Drawing.Point(120, 135);
            this.ContainsLabel.Name = "ContainsLabel";
            this.ContainsLabel.Size = new System.Drawing.Size(176, 78);
            this.ContainsLabel.TabIndex = 14;
            // 
            // label8
            // 
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.Location = new System.Drawing.Point(16, 51);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(72, 15);
            this.label8.TabIndex = 17;
            this.label8.Text = "Modified:";
            this.label8.Visible = false;
            // 
            // ModifiedLabel
            // 
            this.ModifiedLabel.BackColor = System.Drawing.Color.Transparent;
            this.ModifiedLabel.Location = new System.Drawing.Point(88, 51);
            this.ModifiedLabel.Name = "ModifiedLabel";
            this.ModifiedLabel.Size = new System.Drawing.Size(216, 15);
            this.ModifiedLabel.TabIndex = 16;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageFileProperties);
            this.tabControl.Location = new System.Drawing.Point(144, 935);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(144, 244);
            this.tabControl.TabIndex = 24;
            // 
            // tabPageFileProperties
            // 
            this.tabPageFileProperties.BackColor = System.Drawing.SystemColors.Control;
            this.tabPageFileProperties.Location = new System.Drawing.Point(4, 22);
            this.tabPageFileProperties.Name = "tabPageFileProperties";
            this.tabPageFileProperties.Size = new System.Drawing.Size(136, 218);
            this.tabPageFileProperties.TabIndex = 0;
            this.tabPageFileProperties.Text = "Properties";
            // 
            // headingFX1
            // 
            this.headingFX1.EndColor = System.Drawing.SystemColors.Control;
            this.headingFX1.Icon = ((System.Drawing.Image)(resources.GetObject("headingFX1.Icon")));
            this.headingFX1.IconVisible = false;
            this.headingFX1.LineHeight = 5;
            this.headingFX1.Location = new System.Drawing.Point(48, 996);
            this.headingFX1.Name = "headingFX1";
            this.headingFX1.Size = new System.Drawing.Size(352, 24);
            this.headingFX1.StartColor = System.Drawing.SystemColors.Highlight;
            this.headingFX1.TabIndex = 24;
            this.headingFX1.Title = "Details";
            this.headingFX1.TitleBarWidthPCent = 0;
            this.headingFX1.TopDown = true;
            // 
            // headingFX2
            // 
            this.headingFX2.EndColor = System.Drawing.SystemColors.Control;
            this.headingFX2.Icon = ((System.Drawing.Image)(resources.GetObject("headingFX2.Icon")));
            this.headingFX2.IconVisible = false;
            this.headingFX2.LineHeight = 5;
            this.headingFX2.Location = new System.Drawing.Point(24, 983);
            this.headingFX2.Name = "headingFX2";
            this.headingFX2.Size = new System.Drawing.Size(352, 24);
            this.headingFX2.StartColor = System.Drawing.SystemColors.Highlight;
            this.headingFX2.TabIndex = 25;
            this.headingFX2.Title = "Servers";
            this.headingFX2.TitleBarWidthPCent = 0;
            this.headingFX2.TopDown = true;
            // 
            // headingFX3
            // 
            this.headingFX3.EndColor = System.Drawing.SystemColors.Control;
            this.headingFX3.Icon = ((System.Drawing.Image)(resources.GetObject("headingFX3.Icon")));
            this.headingFX3.IconVisible = false;
            this.headingFX3.LineHeight = 5;
            this.headingFX3.Location = new System.Drawing.Point(48, 959);
            this.headingFX3.Name = "headingFX3";
            this.headingFX3.Size = new System.Drawing.Size(352, 24);
            this.headingFX3.StartColor = System.Drawing.SystemColors.Highlight;
            this.headingFX3.TabIndex = 26;
            this.headingFX3.Title = "Dates";
            this.headingFX3.TitleBarWidthPCent = 0;
            this.headingFX3.TopDown = true;
            // 
            // tabPanelFXDetails
            // 
            this.tabPanelFXDetails.Body = "";
            this.tabPanelFXDetails.BodyBorderWidth = 16;
            this.tabPanelFXDetails.BorderAlpha = ((byte)(255));
            this.tabPanelFXDetails.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFXDetails.BorderWidth = 1;
            this.tabPanelFXDetails.Controls.Add(this.label10);
            this.tabPanelFXDetails.Controls.Add(this.label1);
            this.tabPanelFXDetails.Controls.Add(this.SizeBytesLabel);
            this.tabPanelFXDetails.Controls.Add(this.label2);
            this.tabPanelFXDetails.Controls.Add(this.SizeDDSBytesLabel);
            this.tabPanelFXDetails.Controls.Add(this.ContainsLabel);
            this.tabPanelFXDetails.Controls.Add(this.label9);
            this.tabPanelFXDetails.Controls.Add(this.labelCompressionRatio);
            this.tabPanelFXDetails.Controls.Add(this.label7);
            this.tabPanelFXDetails.Controls.Add(this.label4);
            this.tabPanelFXDetails.Controls.Add(this.TypeLabel);
            this.tabPanelFXDetails.Controls.Add(this.IconPictureBox);
            this.tabPanelFXDetails.Controls.Add(this.DDSServersListBox);
            this.tabPanelFXDetails.FillAlpha = ((byte)(255));
            this.tabPanelFXDetails.FillColor = System.Drawing.Color.White;
            this.tabPanelFXDetails.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXDetails.Icon")));
            this.tabPanelFXDetails.Location = new System.Drawing.Point(16, 16);
            this.tabPanelFXDetails.Name = "tabPanelFXDetails";
            this.tabPanelFXDetails.ShowBottomBorder = true;
            this.tabPanelFXDetails.Size = new System.Drawing.Size(322, 298);
            this.tabPanelFXDetails.TabIndex = 27;
            this.tabPanelFXDetails.Title = "Details";
            this.tabPanelFXDetails.TitleBarHeight = 20;
            // 
            // label10
            // 
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.Location = new System.Drawing.Point(16, 228);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(96, 25);
            this.label10.TabIndex = 16;
            this.label10.Text = "Backup Servers:";
            // 
            // tabPanelFXDates
            // 
            this.tabPanelFXDates.Body = "";
            this.tabPanelFXDates.BodyBorderWidth = 16;
            this.tabPanelFXDates.BorderAlpha = ((byte)(255));
            this.tabPanelFXDates.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFXDates.BorderWidth = 1;
            this.tabPanelFXDates.Controls.Add(this.CreatedLabel);
            this.tabPanelFXDates.Controls.Add(this.BackupDateLabel);
            this.tabPanelFXDates.Controls.Add(this.ModifiedLabel);
            this.tabPanelFXDates.Controls.Add(this.label6);
            this.tabPanelFXDates.Controls.Add(this.label8);
            this.tabPanelFXDates.Controls.Add(this.label5);
            this.tabPanelFXDates.FillAlpha = ((byte)(255));
            this.tabPanelFXDates.FillColor = System.Drawing.Color.White;
            this.tabPanelFXDates.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXDates.Icon")));
            this.tabPanelFXDates.Location = new System.Drawing.Point(16, 320);
            this.tabPanelFXDates.Name = "tabPanelFXDates";
            this.tabPanelFXDates.ShowBottomBorder = true;
            this.tabPanelFXDates.Size = new System.Drawing.Size(322, 112);
            this.tabPanelFXDates.TabIndex = 29;
            this.tabPanelFXDates.Title = "Dates";
            this.tabPanelFXDates.TitleBarHeight = 20;
            // 
            // panelMaster
            // 
            this.panelMaster.Controls.Add(this.radButtonCancel);
            this.panelMaster.Controls.Add(this.tabPanelFXDetails);
            this.panelMaster.Controls.Add(this.tabPanelFXDates);
            this.panelMaster.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMaster.Location = new System.Drawing.Point(0, 0);
            this.panelMaster.Name = "panelMaster";
            this.panelMaster.Size = new System.Drawing.Size(354, 481);
            this.panelMaster.TabIndex = 30;
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.Location = new System.Drawing.Point(263, 442);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 30;
            this.radButtonCancel.Text = "Cancel";
            this.radButtonCancel.Click += new System.EventHandler(this.radButtonCancel_Click);
            // 
            // FilePropertiesDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(354, 481);
            this.ControlBox = false;
            this.Controls.Add(this.panelMaster);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.headingFX3);
            this.Controls.Add(this.headingFX2);
            this.Controls.Add(this.headingFX1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilePropertiesDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.Text = "Properties";
            ((System.ComponentModel.ISupportInitialize)(this.IconPictureBox)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPanelFXDetails.ResumeLayout(false);
            this.tabPanelFXDates.ResumeLayout(false);
            this.panelMaster.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		private void CloseButton_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Keeps the server list free of duplicates using a linear, case-sensitive search.
		/// m_bNewServer tells the next progress update to rebuild the list box.
		/// </summary>
		void AddServer(string szServer)
		{
			int i;
			// Leaves the loop early on the first equal name, so i ends below Count exactly when
			// the name is already held.
			for(i = 0; i != m_alServers.Count; i++)
			{
				if(((string)m_alServers[i]) == szServer)
					break;
			}
			// For example, adding "A", "B", "A" keeps the list as A, B and raises the flag only on
			// the first two calls.
			if(i == m_alServers.Count)
			{
				m_alServers.Add(szServer);
				m_bNewServer = true;
			}
		}

        private void SetProgressInfo(string msg, string toPath, int itemNumber)
        {
            MethodInvoker method = null;

            // DoProperties runs on the worker thread, and WinForms controls may only be touched
            // from the thread that created them. Invoke blocks the worker until the labels are
            // written, so the totals shown match the moment of the call.
            if (this.InvokeRequired)
            {
                if (method == null)
                {
                    // The lambda captures the three arguments, so the UI thread renders exactly
                    // the values passed on this call.
                    method = () => this.SetProgressInfoThreadUnsafe(msg, toPath, itemNumber);
                }
                // Invoke runs the render synchronously on the UI thread. A worker calling it
                // blocks until the labels are written.
                this.Invoke((Delegate)method);
            }
            else
                SetProgressInfoThreadUnsafe(msg, toPath, itemNumber);
        }

		/// <summary>
		/// Must run on the UI thread because it writes to controls. It rebuilds every label from
		/// the running totals, so each call shows the current counts rather than only what changed.
		/// </summary>
		private void SetProgressInfoThreadUnsafe(string szMsg, string szToPath, int iItemNumber)
		{
			// For example, 3 primary files with 5 earlier versions give 8 files in total.
			int iTotalFiles = m_iTotalPrimaryFiles + m_iTotalPreviousVersionFiles;

			// Format "n0" adds group separators and no decimals, so 1234 shows as "1,234" under an
			// en-US culture.
			ContainsLabel.Text = m_iTotalFolders.ToString("n0") + " folders containing...\r\n\r\n";
			ContainsLabel.Text += m_iTotalPrimaryFiles.ToString("n0") + " current version files\r\n";
			ContainsLabel.Text += m_iTotalPreviousVersionFiles.ToString("n0") + " previous version files\r\n";
			
			if(m_bFinished)
			{
				ContainsLabel.Text += iTotalFiles.ToString("n0") + " files in total.";
				radButtonCancel.Text = "Close";
			}

			// Each size shows a friendly form first, then the exact byte count in parentheses.
			SizeBytesLabel.Text = BaseFileFolderEntry.GetDisplayFriendlyFileSize(m_lTotalBytesUncompressed);
			SizeBytesLabel.Text += " (" + m_lTotalBytesUncompressed.ToString("n0") + " bytes)";

			SizeDDSBytesLabel.Text = BaseFileFolderEntry.GetDisplayFriendlyFileSize(m_lTotalBytesCompressed);
			SizeDDSBytesLabel.Text += " (" + m_lTotalBytesCompressed.ToString("n0") + " bytes)";

			// The saving is the percentage of uncompressed bytes not stored. For example, 1,000
			// bytes stored in 250 gives 100 - 25 = 75.0%. A zero or negative saving shows blank,
			// and a zero total skips the division.
			if(m_lTotalBytesUncompressed > 0)
			{
				double fRatio;
				fRatio = m_lTotalBytesCompressed;
				fRatio /= m_lTotalBytesUncompressed;
				fRatio *= 100.0;
				fRatio = 100 - fRatio;
				if(fRatio > 0.0)
					labelCompressionRatio.Text = String.Format("{0:F1}%", fRatio);
				else
					labelCompressionRatio.Text = "";
			}
			// The list box is rebuilt only when the server set has changed, rather than on every
			// progress update.
			if(m_bNewServer)
			{
				m_bNewServer = false;
				DDSServersListBox.Items.Clear();
				for(int i = 0; i != m_alServers.Count; i++)
				{
					DDSServersListBox.Items.Add(m_alServers[i]);
				}
				// Invalidate followed by Update forces an immediate repaint while progress calls
				// keep arriving.
				DDSServersListBox.Invalidate();
				DDSServersListBox.Update();
			}
			// Set at every update once a file has been counted, then corrected to "File" or
			// "Folder" after the scan finishes.
			if(m_iTotalPrimaryFiles > 0)
				TypeLabel.Text = "Multiple files";
			// During the scan the method stops here, so the dates stay hidden and Type reads
			// "Multiple files" once a file has been counted.
			if(!m_bFinished)
				return;

			// Dates are shown only for a lone selected file with no folders. Any folder scan
			// increments the folder count, so a folder holding one file still reads "Multiple
			// files".
			if(m_iTotalFolders == 0 && m_iTotalPrimaryFiles == 1)
			{
				TypeLabel.Text = "File";
				if(m_bfeFirstFileEncountered != null)
				{
					CreatedLabel.Text = m_bfeFirstFileEncountered.m_dtCreated.ToLongDateString() + ", " +
						m_bfeFirstFileEncountered.m_dtCreated.ToString("T");
					label5.Visible = true;
					BackupDateLabel.Text = m_bfeFirstFileEncountered.m_dtBackupTime.ToLongDateString() + ", " +
						m_bfeFirstFileEncountered.m_dtBackupTime.ToString("T");
					label6.Visible = true;
					ModifiedLabel.Text = m_bfeFirstFileEncountered.m_dtLastModified.ToLongDateString() + ", " +
						m_bfeFirstFileEncountered.m_dtLastModified.ToString("T");
					label8.Visible = true;
				}
			}
			else if(m_iTotalFolders > 0 && m_iTotalPrimaryFiles == 0)
			{
				TypeLabel.Text = "Folder";
			}
		}

        private void tabPanelFX2_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Receives exceptions thrown while the Cancel button closes the dialog.
        /// </summary>
        private DDSErrorLib.LBLogger _log = new DDSErrorLib.LBLogger("Network Explorer");
        /// <summary>
        /// Ignore means "no close requested". Cancel sets OK while the worker is busy, and the
        /// completion handler applies it.
        /// </summary>
        DialogResult _pendingDialogResult = DialogResult.Ignore;

        /// <summary>
        /// Once the scan has ended, a click closes the dialog at once with OK.
        /// </summary>
        private void radButtonCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // While scanning, only request cancellation and disable the button so repeat
                // clicks are ignored. The dialog closes when the worker completes.
                if (_bgWorker.IsBusy)
                {
                    _pendingDialogResult = DialogResult.OK;
                    _bgWorker.CancelAsync();
                    radButtonCancel.Enabled = radButtonCancel.Enabled = false;
                    return;
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Even when closing throws, the exception is logged and the close is still
                // attempted so the dialog cannot stay stuck open.
                _log.LogException(ex);
                DialogResult = DialogResult.OK;
            }
        }
	}
}

/*
 * Checks each client machine's latest scheduled backup set and flags clients whose set is too old,
 * has too many warnings, or has no usable information. The constructor reads the two limits and
 * the start-up flag from the registry under HKLM. Load starts a BackgroundWorker whose DoWork runs
 * CheckNodes over a copied list of ClientTreeNode objects. For each client, CheckNodes marshals a
 * list row back to the UI thread and updates the node's tree icon to plain, warning or no-info.
 * The Stop button cancels between clients and then becomes Close, and changing the criteria saves
 * new limits and reruns the whole pass. Double-clicking a row, or using the menu item, opens that
 * row's set log through the main form.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Resources;

namespace SysaRia
{
	public class ClientCheckerDlg : Telerik.WinControls.UI.RadForm
	{
		/// <summary>
		/// ArrayList.Clone in SetMachineNodes is a shallow copy, so the nodes are shared with the
		/// caller but the caller can add to or remove from its own list without disturbing this
		/// loop.
		/// </summary>
		private ArrayList m_alMachineNodes = new ArrayList();
		private DDSErrorLib.LBLogger m_log = new DDSErrorLib.LBLogger("Network Explorer");
		/// <summary>
		/// Two limits: the age in whole days at or above which a set is flagged, and the warning
		/// count at or above which a set is flagged. UpdateBodyText passes them to the label as
		/// format arguments {0} and {1}.
		/// </summary>
		private int m_iDaysWarning = 2;
		private int m_iMaxWarnings = 1;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Panel panelMiddle;
		/// <summary>
		/// Holds a column number and a direction that listView_ColumnClick toggles.
		/// </summary>
		private ClientSetListColumnSorter m_setListSorter = new ClientSetListColumnSorter();
		private System.Windows.Forms.ImageList imageList;
		private System.ComponentModel.IContainer components;
		private MachineStats m_MachineStats;
		private MainForm m_mainForm;
        private System.Windows.Forms.Label labelBody1;
        private System.Windows.Forms.Label labelBody2;
        private System.Windows.Forms.PictureBox pictureBoxWarningIcon;
        private System.Windows.Forms.CheckBox checkBoxPerformCheckOnStartup;
        private System.Windows.Forms.Timer timer;
        private NorleVan.TabPanelFX tabPanelFX1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem viewLogToolStripMenuItem;
        private Telerik.WinControls.UI.RadButton radButtonStop;
        private Telerik.WinControls.UI.RadButton radButtonChangeWarningCriteria;
        private Telerik.WinControls.UI.RadListView radListViewSets;
        /// <summary>
        /// Runs CheckNodes off the UI thread. The list, the button text and the main-form refresh
        /// are reached only through the Invoke wrappers further down.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _bgWorker = new System.ComponentModel.BackgroundWorker();

		private DialogResult _pendingDialogResult = DialogResult.Ignore;
		#region Lifetime
		public ClientCheckerDlg()
		{
			InitializeComponent();

            SetupListView();
            System.Resources.ResourceManager rm = null;
            System.Reflection.Assembly thisExe = this.GetType().Assembly;
            // labelBody1 and the button text come straight from resource strings. labelBody2 needs
            // the limits, so UpdateBodyText fills it after the registry read.
            rm = new System.Resources.ResourceManager("SysaRia.LB_Resources", System.Reflection.Assembly.GetExecutingAssembly());

            labelBody1.Text = rm.GetString("ClientVerificationLabel1");
            radButtonChangeWarningCriteria.Text = rm.GetString("ClientVerificationLink1");

			try
			{
				string szKeyPath = @"Software\TelroLin Software\ObnoTra\ObnoTra Network Explorer\";
				RegistryKey OurKey = Registry.LocalMachine.OpenSubKey(szKeyPath, false);
				
				// Absent registry values fall back to the current field values, so both limits
				// keep the field defaults of 2 and 1. A missing key
				// throws on GetValue and leaves the defaults in place.
				m_iDaysWarning = Convert.ToInt32(OurKey.GetValue("WarningDays", m_iDaysWarning));
				m_iMaxWarnings = Convert.ToInt32(OurKey.GetValue("MaxWarnings", m_iMaxWarnings));
				OurKey.Close();

                // Reading the start-up flag inside this try means a missing key also skips it; the
                // checkbox then stays unchecked.
                this.checkBoxPerformCheckOnStartup.Checked = ClientCheckerDlg.ValidateClientsOnStartup();
			}
			catch(Exception exc)
			{
                DDSErrorLib.LBLogger log = new DDSErrorLib.LBLogger("Network Explorer");
                log.LogException(exc);
				}

			// Runs after the try block, so the label shows the registry limits, or the field
			// defaults of 2 and 1 if reading failed.
			UpdateBodyText();

            // Cancellation support is required for the Stop button's CancelAsync call, which would
            // otherwise throw.
            _bgWorker.WorkerSupportsCancellation = true;
            _bgWorker.DoWork += new DoWorkEventHandler(_bgWorker_DoWork);
            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bgWorker_RunWorkerCompleted);
		}

        /// <summary>
        /// The worker is started from Load or a button click, so this handler runs on the UI thread
        /// and can touch controls directly.
        /// </summary>
        void _bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                Telerik.WinControls.RadMessageBox.Show(this, e.Error.Message);
            // The criteria button starts disabled in the designer and is enabled only after a pass
            // finishes, so criteria cannot change while the worker reads them.
            radButtonChangeWarningCriteria.Enabled = true;
            // The text becomes Close whether the pass ended normally or was cancelled.
            // radButtonStop_Click compares against this exact string.
            SetButtonStopText("Close");
            radButtonStop.Enabled = true;
        }

        /// <summary>
        /// CheckNodes polls CancellationPending itself and never sets e.Cancel, so a cancelled pass
        /// completes like a finished one.
        /// </summary>
        void _bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CheckNodes();
        }

        void SetupListView()
        {
            radListViewSets.EnableSorting = true;
            radListViewSets.EnableColumnSort = true;
            radListViewSets.ListViewElement.DataView.Comparer = new ClientCheckerDlgListViewSorter(radListViewSets.ListViewElement);
            // Initial sort is newest latest-set date first; the comparer set above decides how the
            // date column compares.
            Telerik.WinControls.Data.SortDescriptor descriptor = new Telerik.WinControls.Data.SortDescriptor("Column 2", System.ComponentModel.ListSortDirection.Descending);
            // "Column 2" is the name given to the Latest Set Date column in InitializeComponent,
            // so the descriptor sorts that column.
            radListViewSets.SortDescriptors.Add(descriptor);
        }

        /// <summary>
        /// Static so the flag can be read without creating the dialog. A missing value gives null,
        /// which Convert.ToBoolean turns into false, and a missing key throws, is logged, and also
        /// yields false. A stored 1 reads back as true.
        /// </summary>
        public static bool ValidateClientsOnStartup()
        {
            bool bValidate = false;
            try
            {
                string szKeyPath = @"Software\TelroLin Software\ObnoTra\ObnoTra Network Explorer\";
                RegistryKey OurKey = Registry.LocalMachine.OpenSubKey(szKeyPath, false);

                bValidate = Convert.ToBoolean(OurKey.GetValue("ValidateClientsOnStartup"));
                OurKey.Close();
            }
            catch (Exception exc)
            {
                DDSErrorLib.LBLogger log = new DDSErrorLib.LBLogger("Network Explorer");
                log.LogException(exc);
            }
            return bValidate;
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
		#endregion

		/// <summary>
		/// Both setters, plus SetMachineNodes, need to be called before the form loads, because
		/// Load starts the pass that dereferences them.
		/// </summary>
		public MachineStats MachineStats { set { m_MachineStats = value; } }
		public MainForm mainForm { set { m_mainForm = value; } }
		/// <summary>
		/// A null argument throws here.
		/// </summary>
		public void SetMachineNodes(ArrayList alMachines)
		{
			m_alMachineNodes = (ArrayList) (alMachines.Clone());
		}

		/// <summary>
		/// With the defaults, String.Format fills {0} with 2 and {1} with 1. The method runs in the
		/// constructor and again after the criteria change.
		/// </summary>
		public void UpdateBodyText()
		{
			System.Resources.ResourceManager rm = null;
			System.Reflection.Assembly thisExe = this.GetType().Assembly;
			rm = new System.Resources.ResourceManager("SysaRia.LB_Resources",System.Reflection.Assembly.GetExecutingAssembly());
			labelBody2.Text = String.Format(rm.GetString("ClientVerificationLabel2"), m_iDaysWarning, m_iMaxWarnings);
		}
		/// <summary>
		/// Called on the worker thread from DoWork and on the UI thread from timer_Tick, which is
		/// why every control access goes through an InvokeRequired wrapper. RestoreOnly nodes are
		/// skipped entirely and get no row.
		/// </summary>
		private void CheckNodes()
		{
			try
			{
				// The list is cleared at the start of every pass, so rerunning after changing
				// criteria replaces rows rather than appending.
				ClearListView();

				// Set when any node's icon is cleared or newly flagged in this pass.
				bool threestate = false;
				foreach (ClientTreeNode node in m_alMachineNodes)
				{
                    // Cancellation is checked only between clients, so Stop takes effect after the
                    // current client's population and stats lookup finish.
                    if (_bgWorker.CancellationPending)
                    {
                        break;
                    }

					if (!node.RestoreOnly)
					{
						// Populating an unexpanded node first gives UpdateClientStats a folder
						// list to read; this call runs on the worker thread, not the UI thread.
						if (node.m_tnStatus == ClientTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
							m_mainForm.PopulateTreeNodes(node);

					
						// This tree index is adjusted below and written back to node.ImageIndex on
						// the UI thread.
						int iIconIndex = node.ImageIndex;
						// A node flagged in an earlier pass is reset to its plain icon before
						// being re-evaluated, so a repeat check never adds the +1 or +2 offset
						// twice.
						if (node.HasWarning || node.NoInfo)
						{
							node.HasWarning = false;
							node.NoInfo = false;

							// RestoreOnly cannot be true here because the outer test excludes
							// those nodes, so this branch never runs inside the loop.
							if (node.RestoreOnly)
								iIconIndex = MainForm.RESTOREONLY_ICON_INDEX;
							else if (node.FileServer)
								iIconIndex = MainForm.FILESERVER_ICON_INDEX;
							else
								iIconIndex = MainForm.WORKSTATION_ICON_INDEX;

							// Any node whose icon changes, cleared or newly flagged, sets this so
							// the main form redraws its selected node once after the loop rather
							// than per client.
							threestate = true;
						}
						// The list icon index is derived from the tree icon index by subtracting
						// 12, so tree icons sit 12 slots after the dialog's image list. Plain icon
						// is base+0, warning +1, no info +2; e.g. tree index 18 gives list index 6
						// (server.png), and a warning moves both to 19 and 7.
						int iNodeImageIndex = iIconIndex - 12;
						// The six cells map, in order, to the Client, Set Name, Latest Set Date,
						// Size, Total Files and Warnings columns.
						string[] szItems = new string[6];
						
						szItems[0] = node.Text;
						Color itemForeColor = Color.Black;

						// Each client gets a fresh stats object. It is stored in the row so
						// VisualItemFormatting can later read the set flags.
						LorneNex.LBStats overallStats = new LorneNex.LBStats();
						if (m_MachineStats.UpdateClientStats(node, overallStats, null, null))
						{
							szItems[1] = overallStats.GetStat("LatestScheduledSetName").ToString();
							// Presence of the size stat decides whether the date, file and warning
							// stats are read; if size exists but the date is missing, the cast
							// throws and the whole pass ends in the catch below.
							if (overallStats.GetStat("LatestScheduledSetSize") != null)
							{
								DateTime dt = (DateTime)overallStats.GetStat("LatestScheduledSetDate");
								// HH gives a 24-hour time, so a 2:05 PM set shows its short date
								// followed by 14:05.
								szItems[2] = dt.ToShortDateString() + " " + dt.ToString("HH:mm");
							
								long size = Convert.ToInt64(overallStats.GetStat("LatestScheduledSetSize"));
								szItems[3] = BaseFileFolderEntry.GetDisplayFriendlyFileSize(size);
							
								int totalfiles = Convert.ToInt32(overallStats.GetStat("LatestScheduledSetTotalFiles"));
								// The n0 format adds group separators and no decimals, so 12345
								// shows as 12,345 under a US culture.
								szItems[4] = totalfiles.ToString("n0");
							
								int iWarnings = Convert.ToInt32(overallStats.GetStat("LatestScheduledSetTotalWarnings"));
								szItems[5] = iWarnings.ToString("n0");

								// TimeSpan.Days truncates, so a set 1 day 23 hours old counts as 1
								// day and is not flagged with a limit of 2. Either condition alone
								// flags the client; with MaxWarnings at 0 every set with a date is
								// flagged.
								if ((DateTime.Now - dt).Days >= m_iDaysWarning || iWarnings >= m_iMaxWarnings)
								{
									iNodeImageIndex = iIconIndex - 12 + 1;
									node.HasWarning = true;
									iIconIndex++;
									threestate = true;
								}
							}
							else
							{
								szItems[2] = szItems[3] = szItems[4] = szItems[5] = "n\\a";
								// A set that has a name but no size gets the no-info icon. For
								// example, tree index 18 becomes 20, which is list index 8
								// (server_noinfo.png).
								iNodeImageIndex = iIconIndex - 12 + 2;
								node.NoInfo = true;
								iIconIndex = iIconIndex + 2;
								threestate = true;
							}
						}
						else
						{
							// A client without scheduled sets is shown as a warning (+1), not as
							// no-info (+2).
							szItems[1] = "No scheduled sets";
							szItems[2] = szItems[3] = szItems[4] = szItems[5] = "n\\a";
							iNodeImageIndex = iIconIndex - 12 + 1;
							node.HasWarning = true;
							iIconIndex++;
							threestate = true;
						}
						// The list index goes to the row and the adjusted tree index goes to
						// node.ImageIndex. Both changes are applied together on the UI thread.
						AddListViewItem(node, iNodeImageIndex, szItems, itemForeColor, iIconIndex, overallStats);
					}
				}
				// Also runs after a cancellation break, so icons changed before Stop are still
				// redrawn.
				if (threestate)
					RefreshCurrentlySelectedNode();
			}
			catch(Exception exc)
			{
				// Any exception ends the pass silently with only a log entry; the worker still
				// completes normally, so RunWorkerCompleted shows no error.
				m_log.LogException(exc);
			}
		}
		/// <summary>
		/// Invoke is synchronous, so the clear finishes before the first row of the pass is added.
		/// </summary>
		private void ClearListView()
		{
			if (this.InvokeRequired)
			{
				MethodInvoker del = delegate()
				{
					radListViewSets.Items.Clear();
				};

				this.Invoke(del);
			}
			else
			{
				radListViewSets.Items.Clear();
			}
		}
		/// <summary>
		/// Marshals the main form's redraw to the UI thread when called from the worker.
		/// </summary>
		private void RefreshCurrentlySelectedNode()
		{
			if (this.InvokeRequired)
			{
				MethodInvoker del = delegate()
				{
					m_mainForm.RefreshCurrentlySelectedNode();
				};

				this.Invoke(del);
			}
			else
			{
				m_mainForm.RefreshCurrentlySelectedNode();
			}
		}
		private void AddListViewItem(ClientTreeNode node, int iIconIndex, String[] szItems, Color itemForeColor, int nodeImageIndex, LorneNex.LBStats overallStats)
		{
			// The worker thread cannot touch controls directly; Invoke blocks until the UI thread
			// has added the row, so rows appear in client order.
			if (this.InvokeRequired)
			{
				MethodInvoker del = delegate()
				{
					AddListViewItemThreadUnsafe(node, iIconIndex, szItems, itemForeColor, nodeImageIndex, overallStats);
				};

				this.Invoke(del);
			}
			else
			{
				AddListViewItemThreadUnsafe(node, iIconIndex, szItems, itemForeColor, nodeImageIndex, overallStats);
			}
		}
        private void AddListViewItemThreadUnsafe(ClientTreeNode node, int iIconIndex, String[] szItems, Color itemForeColor, int nodeImageIndex, LorneNex.LBStats overallStats)
		{
			ClientCheckerDlgListViewItem listViewItem = new ClientCheckerDlgListViewItem(szItems, iIconIndex, overallStats);
			listViewItem.Tag = node;
			node.ImageIndex = nodeImageIndex;
			// Expanding the parent assumes every checked node has a parent in the tree; a root
			// node would throw here.
			node.Parent.Expand();
			radListViewSets.Items.Add(listViewItem);
			// Update repaints now, so rows appear one by one during a long pass instead of only at
			// its end.
			radListViewSets.Update();
		}
		/// <summary>
		/// Both branches set the same text; the wrapper only makes the call usable from any thread.
		/// </summary>
		private void SetButtonStopText(string text)
		{
			if (this.InvokeRequired)
			{
				MethodInvoker del = delegate()
				{
					radButtonStop.Text = text;
				};

				this.Invoke(del);
			}
			else
			{
				radButtonStop.Text = text;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientCheckerDlg));
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn1 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 0", "Client");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn2 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 1", "Set Name");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn3 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 2", "Latest Set Date");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn4 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 3", "Size");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn5 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 4", "Total Files");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn6 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 5", "Warnings");
            this.panelTop = new System.Windows.Forms.Panel();
            this.radButtonChangeWarningCriteria = new Telerik.WinControls.UI.RadButton();
            this.pictureBoxWarningIcon = new System.Windows.Forms.PictureBox();
            this.labelBody2 = new System.Windows.Forms.Label();
            this.labelBody1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.checkBoxPerformCheckOnStartup = new System.Windows.Forms.CheckBox();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.radButtonStop = new Telerik.WinControls.UI.RadButton();
            this.panelMiddle = new System.Windows.Forms.Panel();
            this.tabPanelFX1 = new NorleVan.TabPanelFX();
            this.radListViewSets = new Telerik.WinControls.UI.RadListView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.viewLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonChangeWarningCriteria)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarningIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelBottom.SuspendLayout();
            this.panelButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonStop)).BeginInit();
            this.panelMiddle.SuspendLayout();
            this.tabPanelFX1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radListViewSets)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.BackColor = System.Drawing.Color.Transparent;
            this.panelTop.Controls.Add(this.radButtonChangeWarningCriteria);
            this.panelTop.Controls.Add(this.pictureBoxWarningIcon);
            this.panelTop.Controls.Add(this.labelBody2);
            this.panelTop.Controls.Add(this.labelBody1);
            this.panelTop.Controls.Add(this.pictureBox1);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(754, 159);
            this.panelTop.TabIndex = 0;
            // 
            // radButtonChangeWarningCriteria
            // 
            this.radButtonChangeWarningCriteria.Enabled = false;
            this.radButtonChangeWarningCriteria.Location = new System.Drawing.Point(66, 115);
            this.radButtonChangeWarningCriteria.Name = "radButtonChangeWarningCriteria";
            this.radButtonChangeWarningCriteria.Size = new System.Drawing.Size(174, 24);
            this.radButtonChangeWarningCriteria.TabIndex = 5;
            this.radButtonChangeWarningCriteria.Text = "Change Warning Criteria";
            this.radButtonChangeWarningCriteria.Click += new System.EventHandler(this.radButtonChangeWarningCriteria_Click);
            // 
            // pictureBoxWarningIcon
            // 
            this.pictureBoxWarningIcon.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxWarningIcon.Image")));
            this.pictureBoxWarningIcon.Location = new System.Drawing.Point(11, 119);
            this.pictureBoxWarningIcon.Name = "pictureBoxWarningIcon";
            this.pictureBoxWarningIcon.Size = new System.Drawing.Size(16, 20);
            this.pictureBoxWarningIcon.TabIndex = 4;
            this.pictureBoxWarningIcon.TabStop = false;
            // 
            // labelBody2
            // 
            this.labelBody2.Location = new System.Drawing.Point(8, 85);
            this.labelBody2.Name = "labelBody2";
            this.labelBody2.Size = new System.Drawing.Size(696, 21);
            this.labelBody2.TabIndex = 2;
            this.labelBody2.Text = "label1";
            // 
            // labelBody1
            // 
            this.labelBody1.Location = new System.Drawing.Point(8, 43);
            this.labelBody1.Name = "labelBody1";
            this.labelBody1.Size = new System.Drawing.Size(696, 32);
            this.labelBody1.TabIndex = 1;
            this.labelBody1.Text = "label1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(32, 119);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 20);
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // panelBottom
            // 
            this.panelBottom.BackColor = System.Drawing.Color.Transparent;
            this.panelBottom.Controls.Add(this.checkBoxPerformCheckOnStartup);
            this.panelBottom.Controls.Add(this.panelButtons);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 514);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(754, 53);
            this.panelBottom.TabIndex = 1;
            // 
            // checkBoxPerformCheckOnStartup
            // 
            this.checkBoxPerformCheckOnStartup.Location = new System.Drawing.Point(16, 17);
            this.checkBoxPerformCheckOnStartup.Name = "checkBoxPerformCheckOnStartup";
            this.checkBoxPerformCheckOnStartup.Size = new System.Drawing.Size(344, 21);
            this.checkBoxPerformCheckOnStartup.TabIndex = 1;
            this.checkBoxPerformCheckOnStartup.Text = "Perform this check on start-up.";
            this.checkBoxPerformCheckOnStartup.CheckedChanged += new System.EventHandler(this.checkBoxPerformCheckOnStartup_CheckedChanged);
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.radButtonStop);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelButtons.Location = new System.Drawing.Point(474, 0);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(280, 53);
            this.panelButtons.TabIndex = 0;
            // 
            // radButtonStop
            // 
            this.radButtonStop.Location = new System.Drawing.Point(193, 14);
            this.radButtonStop.Name = "radButtonStop";
            this.radButtonStop.Size = new System.Drawing.Size(75, 27);
            this.radButtonStop.TabIndex = 1;
            this.radButtonStop.Text = "Stop";
            this.radButtonStop.Click += new System.EventHandler(this.radButtonStop_Click);
            // 
            // panelMiddle
            // 
            this.panelMiddle.Controls.Add(this.tabPanelFX1);
            this.panelMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMiddle.Location = new System.Drawing.Point(0, 0);
            this.panelMiddle.Name = "panelMiddle";
            this.panelMiddle.Size = new System.Drawing.Size(754, 567);
            this.panelMiddle.TabIndex = 2;
            // 
            // tabPanelFX1
            // 
            this.tabPanelFX1.Body = "";
            this.tabPanelFX1.BodyBorderWidth = 16;
            this.tabPanelFX1.BorderAlpha = ((byte)(255));
            this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX1.BorderWidth = 1;
            this.tabPanelFX1.Controls.Add(this.radListViewSets);
            this.tabPanelFX1.Controls.Add(this.panelBottom);
            this.tabPanelFX1.Controls.Add(this.panelTop);
            this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX1.FillAlpha = ((byte)(255));
            this.tabPanelFX1.FillColor = System.Drawing.Color.White;
            this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
            this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX1.Name = "tabPanelFX1";
            this.tabPanelFX1.ShowBottomBorder = true;
            this.tabPanelFX1.Size = new System.Drawing.Size(754, 567);
            this.tabPanelFX1.TabIndex = 2;
            this.tabPanelFX1.Title = "Client Backup Set Verification";
            this.tabPanelFX1.TitleBarHeight = 20;
            // 
            // radListViewSets
            // 
            this.radListViewSets.AllowColumnReorder = false;
            this.radListViewSets.AllowEdit = false;
            this.radListViewSets.AllowRemove = false;
            listViewDetailColumn1.HeaderText = "Client";
            listViewDetailColumn1.Width = 140F;
            listViewDetailColumn2.HeaderText = "Set Name";
            listViewDetailColumn2.Width = 260F;
            listViewDetailColumn3.HeaderText = "Latest Set Date";
            listViewDetailColumn3.Width = 120F;
            listViewDetailColumn4.HeaderText = "Size";
            listViewDetailColumn4.Width = 70F;
            listViewDetailColumn5.HeaderText = "Total Files";
            listViewDetailColumn5.Width = 75F;
            listViewDetailColumn6.HeaderText = "Warnings";
            listViewDetailColumn6.Width = 65F;
            this.radListViewSets.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[] {
            listViewDetailColumn1,
            listViewDetailColumn2,
            listViewDetailColumn3,
            listViewDetailColumn4,
            listViewDetailColumn5,
            listViewDetailColumn6});
            this.radListViewSets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radListViewSets.ImageList = this.imageList;
            this.radListViewSets.ItemSpacing = -1;
            this.radListViewSets.Location = new System.Drawing.Point(0, 159);
            this.radListViewSets.Name = "radListViewSets";
            this.radListViewSets.Size = new System.Drawing.Size(754, 355);
            this.radListViewSets.SmallImageList = this.imageList;
            this.radListViewSets.TabIndex = 2;
            this.radListViewSets.Text = "radListView1";
            this.radListViewSets.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
            this.radListViewSets.ItemMouseDoubleClick += new Telerik.WinControls.UI.ListViewItemEventHandler(this.radListView_ItemMouseDoubleClick);
            this.radListViewSets.VisualItemFormatting += new Telerik.WinControls.UI.ListViewVisualItemEventHandler(this.radListViewSets_VisualItemFormatting);
            this.radListViewSets.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.radListViewSets_CellFormatting);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "workplace2.png");
            this.imageList.Images.SetKeyName(1, "workplace2_warning.png");
            this.imageList.Images.SetKeyName(2, "workplace2_noinfo.png");
            this.imageList.Images.SetKeyName(3, "");
            this.imageList.Images.SetKeyName(4, "");
            this.imageList.Images.SetKeyName(5, "");
            this.imageList.Images.SetKeyName(6, "server.png");
            this.imageList.Images.SetKeyName(7, "server_warning.png");
            this.imageList.Images.SetKeyName(8, "server_noinfo.png");
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewLogToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(132, 26);
            // 
            // viewLogToolStripMenuItem
            // 
            this.viewLogToolStripMenuItem.Name = "viewLogToolStripMenuItem";
            this.viewLogToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
            this.viewLogToolStripMenuItem.Text = "View Log...";
            this.viewLogToolStripMenuItem.Click += new System.EventHandler(this.viewLogToolStripMenuItem_Click);
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // ClientCheckerDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(754, 567);
            this.ControlBox = false;
            this.Controls.Add(this.panelMiddle);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(720, 597);
            this.Name = "ClientCheckerDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.Text = "Backup Set Verification";
            this.Load += new System.EventHandler(this.ClientCheckerDlg_Load);
            this.panelTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonChangeWarningCriteria)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWarningIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonStop)).EndInit();
            this.panelMiddle.ResumeLayout(false);
            this.tabPanelFX1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radListViewSets)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// On a form shown with ShowDialog, setting DialogResult closes it and returns that
			// value.
			this.DialogResult = DialogResult.OK;
		}

		private void ClientCheckerDlg_Load(object sender, System.EventArgs e)
		{
			// Starts the first pass as soon as the form loads. The node list and both setters must
			// already be in place.
			_bgWorker.RunWorkerAsync();
		}
		private void ViewLogFile(Telerik.WinControls.UI.ListViewDataItem listViewItem)
		{
			bool bFound = false;
			// Tag holds the ClientTreeNode that AddListViewItemThreadUnsafe attached to the row.
			// Each folder entry is cast to BackupSetFileFolderEntry, so any other type in the list
			// throws here, and the first name match wins.
			ClientTreeNode selectedClient = (ClientTreeNode)listViewItem.Tag;
			// The log is found by matching the set name column against the client's folder
			// entries; rows showing "No scheduled sets" therefore never match and show the
			// message.
			foreach(BackupSetFileFolderEntry entry in selectedClient.m_alFolderContents)
			{
				if (entry.m_szName == listViewItem.SubItems[1].ToString())
				{
					m_mainForm.DoViewLogFile((BackupSetTreeNode)entry.SiblingNode);
					bFound = true;
					break;
				}
			}
			if (!bFound)
			{
				Telerik.WinControls.RadMessageBox.Show(this, "Unable to the find log file for this backup set.");
			}
		}

		private void linkLabelChangeCriteria_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
		}

		/// <summary>
		/// This also fires when the constructor sets Checked from the registry, which writes the
		/// same value back. Opening HKLM for writing can fail without enough rights; the failure is
		/// only logged and the box keeps its new state.
		/// </summary>
		private void checkBoxPerformCheckOnStartup_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				string szKeyPath = @"Software\TelroLin Software\ObnoTra\ObnoTra Network Explorer\";
				RegistryKey OurKey = Registry.LocalMachine.OpenSubKey(szKeyPath, true);
				// The flag is stored as 0 or 1 so that Convert.ToBoolean in
				// ValidateClientsOnStartup can read it back.
				OurKey.SetValue("ValidateClientsOnStartup", Convert.ToInt32(this.checkBoxPerformCheckOnStartup.Checked));
				OurKey.Close();
			}
			catch(Exception exc)
			{
				this.m_log.LogException(exc);
			}
		}

		/// <summary>
		/// Waiting for Visible lets the check run only once the dialog is shown; Stop is called
		/// first so the tick does not fire again during the long synchronous check.
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			if (this.Visible)
			{
				timer.Stop();
				CheckNodes();
				radButtonChangeWarningCriteria.Enabled = true;
			}
		}


		#region Set File ListView related

		/// <summary>
		/// Only the sorter's state changes here; nothing in this method re-sorts the list.
		/// </summary>
		private void listView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Determine if clicked column is already the column that is being sorted.
			if ( e.Column == m_setListSorter.SortColumn )
			{
				// Reverse the current sort direction for this column.
				if (m_setListSorter.Order == System.Windows.Forms.SortOrder.Ascending)
				{
					m_setListSorter.Order = System.Windows.Forms.SortOrder.Descending;
				}
				else
				{
					m_setListSorter.Order = System.Windows.Forms.SortOrder.Ascending;
				}
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				m_setListSorter.SortColumn = e.Column;
				m_setListSorter.Order = System.Windows.Forms.SortOrder.Ascending;
			}
		}
		#endregion

		private void viewLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Acts only when exactly one row is selected; with none or several it does nothing.
			if (radListViewSets.SelectedItems.Count == 1)
				ViewLogFile(radListViewSets.SelectedItems[0]);
		}

        private void radButtonStop_Click(object sender, EventArgs e)
        {
            // While busy, the button requests cancellation and disables itself until completion
            // re-enables it as Close; only the "Close" label closes the dialog.
            if (_bgWorker.IsBusy)
            {
                _bgWorker.CancelAsync();
                radButtonStop.Enabled = false;
            }
            else if (radButtonStop.Text == "Close")
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private void radButtonChangeWarningCriteria_Click(object sender, EventArgs e)
        {
            ClientCheckerCriteriaDlg dlg = null;

            bool bWorking = false;
            try
            {
                // Criteria are changed only when no pass is running, since RunWorkerAsync throws
                // if the worker is busy.
                if (!_bgWorker.IsBusy)
                {
                    dlg = new ClientCheckerCriteriaDlg();
                    dlg.StartPosition = FormStartPosition.CenterParent;
                    // The dialog starts from the current limits. Cancelling leaves the limits, the
                    // registry and the list untouched.
                    dlg.Days = m_iDaysWarning;
                    dlg.Warnings = m_iMaxWarnings;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        m_iDaysWarning = dlg.Days;
                        m_iMaxWarnings = dlg.Warnings;
                        UpdateBodyText();

                        string szKeyPath = @"Software\TelroLin Software\ObnoTra\ObnoTra Network Explorer\";
                        RegistryKey OurKey = Registry.LocalMachine.OpenSubKey(szKeyPath, true);
                        // Values are written as strings; Convert.ToInt32 in the constructor parses
                        // them back.
                        OurKey.SetValue("WarningDays", m_iDaysWarning.ToString());
                        // If a write throws, the new limits stay in memory and on the label, but
                        // no rerun starts because bWorking is still false.
                        OurKey.SetValue("MaxWarnings", m_iMaxWarnings.ToString());
                        OurKey.Close();

                        bWorking = true;
                    }
                }
            }
            catch (Exception exc)
            {
                this.m_log.LogException(exc);
            }
            finally
            {
                if (dlg != null)
                {
                    dlg.Dispose();
                    dlg = null;
                }
                // The rerun starts in finally after the criteria dialog is disposed, and only if
                // the new values were saved without error.
                if (bWorking)
                {
                    // The rerun clears the list and re-evaluates every node with the new limits.
                    // The Stop button still reads Close during the rerun, but radButtonStop_Click
                    // tests IsBusy first, so a click cancels instead of closing.
                    _bgWorker.RunWorkerAsync();
                }
            }
        }

        private void radListView_ItemMouseDoubleClick(object sender, Telerik.WinControls.UI.ListViewItemEventArgs e)
        {
            if (radListViewSets.SelectedItems.Count == 1)
                ViewLogFile(radListViewSets.SelectedItems[0]);
        }

        private void radListViewSets_VisualItemFormatting(object sender, Telerik.WinControls.UI.ListViewVisualItemEventArgs e)
        {
            // Visual items are reused for different rows, so the colour starts as black and is
            // always assigned.
            Color color = Color.Black;
            ClientCheckerDlgListViewItem clientItem = (ClientCheckerDlgListViewItem)e.VisualItem.Data;

            // A missing stat gives null, which Convert.ToUInt32 turns into 0, so rows without
            // flags stay black. Each test requires every bit of its mask to be set.
            UInt32 uiBackupSetFlags = Convert.ToUInt32(clientItem.Stats.GetStat("LatestScheduledSetFlags"));
            // Incomplete is tested after Warnings so red overrides the warning colour when both
            // flags are set.
            if ((uiBackupSetFlags & Globals.BackupSetGlobals.m_uiBackupSetFlags_Warnings) == Globals.BackupSetGlobals.m_uiBackupSetFlags_Warnings)
                color = GlobalProperties.WarningTextColor;

            if ((uiBackupSetFlags & Globals.BackupSetGlobals.m_uiBackupSetFlags_Incomplete) == Globals.BackupSetGlobals.m_uiBackupSetFlags_Incomplete)
                color = Color.Red;

            e.VisualItem.ForeColor = color;
        }

        private void radListViewSets_CellFormatting(object sender, Telerik.WinControls.UI.ListViewCellFormattingEventArgs e)
        {
            Telerik.WinControls.UI.DetailListViewDataCellElement cell = e.CellElement as Telerik.WinControls.UI.DetailListViewDataCellElement;
            if (cell != null && cell.Row.Selected)
            {
                // Selected rows get the shared selected-cell colour for both the border and the
                // background, overriding the theme.
                cell.BorderColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
                cell.BackColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
            }
            else
            {
                // Local values set for selected rows are cleared here because cell elements are
                // reused for other rows while scrolling.
                e.CellElement.ResetValue(Telerik.WinControls.UI.LightVisualElement.BorderColorProperty, Telerik.WinControls.ValueResetFlags.Local);
                e.CellElement.ResetValue(Telerik.WinControls.VisualElement.BackColorProperty, Telerik.WinControls.ValueResetFlags.Local);
            }
        }
    }
}

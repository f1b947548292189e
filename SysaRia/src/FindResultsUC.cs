/*
 * A user control that searches a folder tree for file names matching a pattern, lists the matches
 * and can be stopped while it runs. DoFind turns the pattern into two case-insensitive regexes.
 * SearchNode then walks the tree depth first and asks the results list to add the matches from
 * each node. Stop, the stop button and the stop link all set one shared flag, which SearchNode
 * reads once per folder after pumping messages. mainForm must be assigned before a search reaches
 * a node that is not yet populated. Selecting exactly one result shows its full path in the header
 * label.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using System.Collections.Generic;

using Telerik.WinControls.UI;
using Telerik.WinControls;
using Telerik.WinControls.Primitives;

namespace SysaRia
{
	public class FindResultsUC : System.Windows.Forms.UserControl
	{
	    private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Panel panelMiddle;
		private System.Windows.Forms.ImageList imageListFindResults;
        private System.Windows.Forms.ContextMenu contextMenuFindResults;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem6;
	    private System.ComponentModel.IContainer components;

	    public DDSErrorLib.LBLogger m_log;
	    private System.Windows.Forms.Button StopButton;
	    private System.Windows.Forms.Panel panelButtons;
	    private MainForm m_mainForm;
	    /// <summary>
	    /// Cancellation flag written by Stop and both stop handlers and read by SearchNode; DoFind
	    /// clears it at the start of each search, so a stop clicked between searches is discarded.
	    /// </summary>
	    private bool m_bStop;
	    private LinkLabel linkLabelStop;
	    private NorleVan.TabPanelFX tabPanelFX1;
        private Panel panelTopRight;
        private Panel panelTopLeft;
        private Label labelSelectionInfo;
        private FolderContentsListViewUC listViewFindResults;
	    
	    public FindResultsUC()
		{
			InitializeComponent();
		}

	    /// <summary>
	    /// Write-only; SearchNode uses the main form to load the children of nodes that are not yet
	    /// populated.
	    /// </summary>
	    public MainForm mainForm
	    {
	        set { m_mainForm = value; }
	    }

	    /// <summary>
	    /// True exactly while DoFind is running, because the stop button is enabled only then.
	    /// </summary>
	    public bool Searching
	    {
	        get { return StopButton.Enabled; }
	    }
	    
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
		
        public FolderContentsListViewUC ListView
	    {
	        get { return listViewFindResults; }
	    }

        /// <summary>
        /// Counts the rows of the inner list view, which DoFind clears before each search.
        /// </summary>
        public int ItemCount
        {
            get { return listViewFindResults.ListView.Items.Count; }
        }
		
		/// <summary>
		/// The loop stops before index 0, so it sums every column but the first, and the first
		/// column gets the remaining width less 30. Example: a width of 600 with other columns of
		/// 150 and 120 gives 600 - 270 - 30 = 300.
		/// </summary>
		private void AutoFitColumns(System.Windows.Forms.ListView listView)
		{
			int nTotalWidth = 0;
			
			// Start with 1 to save room for the first column
			for (int i = listView.Columns.Count - 1; i != 0; --i)
			{
				nTotalWidth += listView.Columns[i].Width;
			}
			// so set the first column to fill the list view
			int nFilenameWidth = listView.Width - nTotalWidth - 30;
			// Keeps the name column usable when the other columns fill the view; for example, 600
			// - 550 - 30 = 20 is raised to 100.
			if(nFilenameWidth < 100)
			{
				nFilenameWidth = 100;
			}
			listView.Columns[0].Width = nFilenameWidth;
		}

	    public void Stop()
	    {
	        // Takes effect at the next folder SearchNode visits, not immediately.
	        m_bStop = true;
	    }
	    
	    public void DoFind(BaseTreeNode node, string szPattern)
		{
	        // SearchNode pumps messages, so a second DoFind can arrive while a search runs; the
	        // enabled stop controls act as the busy flag.
	        if (StopButton.Enabled) {
				// Already searching
				return;
			}

			if (linkLabelStop.Enabled) {
				// Already searching
				return;
			}
			
			// Enabling both controls makes Searching true and blocks reentry; both are disabled
			// again once SearchNode returns, whether it finished or was stopped.
			StopButton.Enabled = true;
			linkLabelStop.Enabled = true;
			m_bStop = false;
			
			listViewFindResults.Clear();
			
			// Only the first '*' splits the pattern; text after it is escaped, so any later '*'
			// must appear literally. Example: "report*.doc" gives start "(^report)" and end
			// "(\.doc$)".
			int nStar = szPattern.IndexOf("*");
			string szRegExStart = "";
			string szRegExEnd = "";
			if (nStar != -1) {
				szRegExStart = "(^" + System.Text.RegularExpressions.Regex.Escape(szPattern.Substring(0,nStar)) + ")";
				szRegExEnd = "(" + System.Text.RegularExpressions.Regex.Escape(szPattern.Substring(nStar+1)) + "$)";
			} else {
				// Without a '*' the pattern may match anywhere in the name, and the empty end
				// pattern matches every name.
				szRegExStart = System.Text.RegularExpressions.Regex.Escape(szPattern);
			}

			// IgnoreCase makes "REPORT*.DOC" match the same names as "report*.doc".
			System.Text.RegularExpressions.Regex regExStart = new System.Text.RegularExpressions.Regex(szRegExStart, 
			              System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			System.Text.RegularExpressions.Regex regExEnd = new System.Text.RegularExpressions.Regex(szRegExEnd, 
			              System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				
				
			
			// Both regexes go unchanged to every level of the recursion.
			SearchNode(node, regExStart, regExEnd);
			
			StopButton.Enabled = false;
			linkLabelStop.Enabled = false;
		}
		
		
		/// <summary>
		/// Returns true when the whole subtree was searched and false as soon as a stop is seen, so
		/// callers can stop at once.
		/// </summary>
		private bool SearchNode(BaseTreeNode node, System.Text.RegularExpressions.Regex regExStart, 
		              System.Text.RegularExpressions.Regex regExEnd)
		{
			// Lets clicks on the stop controls run mid-search; the flag is only read here, once
			// per folder.
			System.Windows.Forms.Application.DoEvents();
			// Returning false unwinds every level of the recursion without listing more results.
			if (m_bStop) return false;

			// Copy list from the node since enumerating a dynamically loaded TreeNode seems to cause problems .NET 2.0+
			List<BaseTreeNode> nodeArray = new List<BaseTreeNode>();
			// For an unpopulated node, the empty list is handed to m_mainForm.PopulateTreeNodes
			// together with the node; populated nodes have their existing children copied instead.
			if (node.m_tnStatus != BaseTreeNode.TREENODE_STATUS.TNS_POPULATED) {
				m_mainForm.PopulateTreeNodes(node, nodeArray);
			} else {
				foreach (BaseTreeNode child in node.Nodes) {
					nodeArray.Add(child);
				}
			}
			
			foreach (BaseTreeNode child in nodeArray) {
				// One false from any child ends this loop and skips this folder's own results.
				if (!SearchNode(child, regExStart, regExEnd)) return false;
			}

            // Runs after the children, so a folder's matches are listed after those of its
            // subfolders.
            listViewFindResults.PopulateFromNode(node, regExStart, regExEnd, true);
			
			return true;
		}
		
		/// <summary>
		/// Docks the title panel with the selection label at the top, the results list in the
		/// middle and the stop controls on the right of a bottom bar. Both stop controls start
		/// disabled, which Searching and the reentry check in DoFind rely on.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindResultsUC));
            this.panelTop = new System.Windows.Forms.Panel();
            this.tabPanelFX1 = new NorleVan.TabPanelFX();
            this.panelTopLeft = new System.Windows.Forms.Panel();
            this.labelSelectionInfo = new System.Windows.Forms.Label();
            this.panelTopRight = new System.Windows.Forms.Panel();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.linkLabelStop = new System.Windows.Forms.LinkLabel();
            this.StopButton = new System.Windows.Forms.Button();
            this.panelMiddle = new System.Windows.Forms.Panel();
            this.listViewFindResults = new SysaRia.FolderContentsListViewUC();
            this.imageListFindResults = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuFindResults = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.panelTop.SuspendLayout();
            this.tabPanelFX1.SuspendLayout();
            this.panelTopLeft.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.panelMiddle.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.tabPanelFX1);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(656, 48);
            this.panelTop.TabIndex = 0;
            // 
            // tabPanelFX1
            // 
            this.tabPanelFX1.BackColor = System.Drawing.Color.White;
            this.tabPanelFX1.Body = "";
            this.tabPanelFX1.BodyBorderWidth = 16;
            this.tabPanelFX1.BorderAlpha = ((byte)(255));
            this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX1.BorderWidth = 1;
            this.tabPanelFX1.Controls.Add(this.panelTopLeft);
            this.tabPanelFX1.Controls.Add(this.panelTopRight);
            this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX1.FillAlpha = ((byte)(255));
            this.tabPanelFX1.FillColor = System.Drawing.Color.White;
            this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
            this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX1.Name = "tabPanelFX1";
            this.tabPanelFX1.ShowBottomBorder = true;
            this.tabPanelFX1.Size = new System.Drawing.Size(656, 48);
            this.tabPanelFX1.TabIndex = 0;
            this.tabPanelFX1.Title = "Find Results";
            this.tabPanelFX1.TitleBarHeight = 20;
            // 
            // panelTopLeft
            // 
            this.panelTopLeft.BackColor = System.Drawing.Color.Transparent;
            this.panelTopLeft.Controls.Add(this.labelSelectionInfo);
            this.panelTopLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTopLeft.Location = new System.Drawing.Point(0, 0);
            this.panelTopLeft.Name = "panelTopLeft";
            this.panelTopLeft.Padding = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.panelTopLeft.Size = new System.Drawing.Size(512, 48);
            this.panelTopLeft.TabIndex = 1;
            // 
            // labelSelectionInfo
            // 
            this.labelSelectionInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSelectionInfo.Location = new System.Drawing.Point(5, 5);
            this.labelSelectionInfo.Name = "labelSelectionInfo";
            this.labelSelectionInfo.Size = new System.Drawing.Size(502, 38);
            this.labelSelectionInfo.TabIndex = 0;
            // 
            // panelTopRight
            // 
            this.panelTopRight.BackColor = System.Drawing.Color.Transparent;
            this.panelTopRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelTopRight.Location = new System.Drawing.Point(512, 0);
            this.panelTopRight.Name = "panelTopRight";
            this.panelTopRight.Size = new System.Drawing.Size(144, 48);
            this.panelTopRight.TabIndex = 0;
            // 
            // panelBottom
            // 
            this.panelBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelBottom.Controls.Add(this.panelButtons);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 336);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(656, 24);
            this.panelBottom.TabIndex = 1;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.linkLabelStop);
            this.panelButtons.Controls.Add(this.StopButton);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelButtons.Location = new System.Drawing.Point(388, 0);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(264, 20);
            this.panelButtons.TabIndex = 1;
            // 
            // linkLabelStop
            // 
            this.linkLabelStop.Dock = System.Windows.Forms.DockStyle.Right;
            this.linkLabelStop.Enabled = false;
            this.linkLabelStop.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelStop.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelStop.Location = new System.Drawing.Point(160, 0);
            this.linkLabelStop.Name = "linkLabelStop";
            this.linkLabelStop.Size = new System.Drawing.Size(104, 20);
            this.linkLabelStop.TabIndex = 1;
            this.linkLabelStop.TabStop = true;
            this.linkLabelStop.Text = "Stop Searching";
            this.linkLabelStop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabelStop.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // StopButton
            // 
            this.StopButton.Enabled = false;
            this.StopButton.Location = new System.Drawing.Point(176, 8);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(75, 23);
            this.StopButton.TabIndex = 0;
            this.StopButton.Text = "Stop";
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // panelMiddle
            // 
            this.panelMiddle.Controls.Add(this.listViewFindResults);
            this.panelMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMiddle.Location = new System.Drawing.Point(0, 48);
            this.panelMiddle.Name = "panelMiddle";
            this.panelMiddle.Size = new System.Drawing.Size(656, 288);
            this.panelMiddle.TabIndex = 2;
            // 
            // listViewFindResults
            // 
            this.listViewFindResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewFindResults.Location = new System.Drawing.Point(0, 0);
            this.listViewFindResults.Name = "listViewFindResults";
            this.listViewFindResults.Size = new System.Drawing.Size(656, 288);
            this.listViewFindResults.TabIndex = 0;
            this.listViewFindResults.m_eventAction += new FCLVActionEventHandler(this.listViewFindResults_m_eventAction);
            // 
            // imageListFindResults
            // 
            this.imageListFindResults.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListFindResults.ImageStream")));
            this.imageListFindResults.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListFindResults.Images.SetKeyName(0, "");
            this.imageListFindResults.Images.SetKeyName(1, "");
            this.imageListFindResults.Images.SetKeyName(2, "");
            this.imageListFindResults.Images.SetKeyName(3, "");
            this.imageListFindResults.Images.SetKeyName(4, "");
            this.imageListFindResults.Images.SetKeyName(5, "");
            this.imageListFindResults.Images.SetKeyName(6, "");
            this.imageListFindResults.Images.SetKeyName(7, "");
            // 
            // contextMenuFindResults
            // 
            this.contextMenuFindResults.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem2,
            this.menuItem3,
            this.menuItem4,
            this.menuItem5,
            this.menuItem6});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "Preview";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "Restore...";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "-";
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 3;
            this.menuItem4.Text = "Delete";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 4;
            this.menuItem5.Text = "-";
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 5;
            this.menuItem6.Text = "Properties...";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // FindResultsUC
            // 
            this.Controls.Add(this.panelMiddle);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panelTop);
            this.Name = "FindResultsUC";
            this.Size = new System.Drawing.Size(656, 360);
            this.panelTop.ResumeLayout(false);
            this.tabPanelFX1.ResumeLayout(false);
            this.panelTopLeft.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.panelMiddle.ResumeLayout(false);
            this.ResumeLayout(false);

		}

	    private void menuItem1_Click(object sender, EventArgs e)
	    {
	        
	    }

	    private void menuItem2_Click(object sender, EventArgs e)
	    {
	        
	    }

	    private void menuItem4_Click(object sender, EventArgs e)
	    {
	        
	    }

	    private void menuItem6_Click(object sender, EventArgs e)
	    {
	        
	    }

	    private void listViewFindResults_SizeChanged(object sender, EventArgs e)
	    {
	        
	    }

	    /// <summary>
	    /// Sets the same flag as Stop; SearchNode notices it at the next folder, after DoEvents
	    /// lets this click through.
	    /// </summary>
	    private void StopButton_Click(object sender, EventArgs e)
	    {
	        m_bStop = true;
	    }

	    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	    {
	        m_bStop = true;
	    }

        private void OnFCLVSelectionChanged(ListViewSelectedItemCollection selectedItems)
        {
            // With no selection or several selected items, the label is cleared.
            if (selectedItems.Count == 1)
            {
                ListViewDataItem lvi = (ListViewDataItem)selectedItems[0];
                // Column 1 holds the folder and column 0 the file name; joined, they give the full
                // path.
                labelSelectionInfo.Text = Path.Combine(lvi[1].ToString(), lvi[0].ToString());
            }
            else
                labelSelectionInfo.Text = "";
        }

        private void listViewFindResults_m_eventAction(object sender, FCLVActionEventArgs e)
        {
            FCLVActionEventArgs.ACTION action = e.m_Action;
            // Only SELECTION_CHANGED is handled; any other action from the list is ignored here.
            switch (action)
            {
                case FCLVActionEventArgs.ACTION.SELECTION_CHANGED:
                    OnFCLVSelectionChanged(e.m_SelectedItems);
                    break;
            }
        }
	}
}

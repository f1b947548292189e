/*
 * Wraps a FolderDirectoryPicker tree in a modal dialog with a path text box and OK/Cancel buttons.
 * Each selection change in the tree arrives through the picker's m_eventSelChanged event and is
 * copied into the text box. When a start folder was given, that folder is trimmed off the front.
 * The dialog's Path property reads the text box, so a path typed by hand is returned as typed. OK
 * closes the dialog only when the path passes the wildcard check set by AllowWildcards, while
 * Cancel closes it through its preset DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;

namespace WelbeTix
{
	public class FolderPickerDlg : Telerik.WinControls.UI.RadForm
	{
		private WelbeTix.FolderDirectoryPicker folderDirectoryPicker2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Panel panelBottomRight;
		private Telerik.WinControls.UI.RadButton radButtonOK;
		private Telerik.WinControls.UI.RadButton radButtonCancel;
		private System.ComponentModel.Container components = null;
  private System.Windows.Forms.Label labelPathText;
  private System.Windows.Forms.TextBox textBoxPath;
    private Boolean _allowWildcards;

    public FolderPickerDlg()
		{
			InitializeComponent();
    // The picker is created inside InitializeComponent, so this subscription must come after it,
    // or the text box never follows the tree.
    folderDirectoryPicker2.m_eventSelChanged += new SelChangedEventHandler(this.OnFolderSelChangedEvent);
		}

    public FolderPickerDlg(string szStartPath)
    {
        InitializeComponent();
        // InitializeComponent has just reset StartPath to empty, and the picker builds its tree in
        // its own OnLoad, so setting it here makes this folder the tree's only root.
        folderDirectoryPicker2.StartPath = szStartPath;
        folderDirectoryPicker2.m_eventSelChanged += new SelChangedEventHandler(this.OnFolderSelChangedEvent);
    }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
    /*************************************************************************/
    /// <summary>
    /// Property  - Returns the current selected path from the folder picker control
    /// </summary>
    /// <param name="None"></param>
    /// <exception cref="None"></exception>
    /// <returns>None</returns>
    public string Path
    {
      get
      {
        // Reads the text box rather than the tree, so the result is relative to the start folder
        // when one was given.
        return((this.textBoxPath.Text));
      }
    }

    public bool AllowWildcards
    {
      get 
      {
        return (_allowWildcards);
      }
      set
      {
        _allowWildcards = value;
        // Only the label text changes here; the wildcard rule itself is enforced in
        // radButtonOK_Click.
        if (value)
          labelPathText.Text = "Path: - Use wildcards ('*') to filter on multiple folder matches - e.g '*\\Downloads\\'";
        else
          labelPathText.Text = "Path:";
      }
    }

    /*************************************************************************/
    /// <summary>
    /// Always reports that the path is not a special folder
    /// </summary>
    /// <param name="None"></param>
    /// <exception cref="None"></exception>
    /// <returns>None</returns>
    public bool IsSpecialFolder()
    {
      bool f = false;
      return( f);
    }
		/*************************************************************************/
		/// <summary>
		/// This method is called when the designer says so - modifying this 
		/// method's contents in the code editor is not recommended!
		/// </summary>
		private void InitializeComponent()
		{
			this.label2 = new System.Windows.Forms.Label();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.panelBottomRight = new System.Windows.Forms.Panel();
			this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
			this.radButtonOK = new Telerik.WinControls.UI.RadButton();
			this.labelPathText = new System.Windows.Forms.Label();
			this.folderDirectoryPicker2 = new WelbeTix.FolderDirectoryPicker();
			this.textBoxPath = new System.Windows.Forms.TextBox();
			this.panelBottom.SuspendLayout();
			this.panelBottomRight.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "label2";
			this.label2.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			this.label2.Size = new System.Drawing.Size(568, 28);
			this.label2.TabIndex = 10;
			this.label2.Text = "Select a local folder or type its path in the box below.";
			this.label2.UseMnemonic = false;
			// 
			// panelBottom
			// 
			this.panelBottom.BackColor = System.Drawing.Color.Transparent;
			this.panelBottom.Controls.Add(this.panelBottomRight);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 478);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(568, 37);
			this.panelBottom.TabIndex = 13;
			// 
			// panelBottomRight
			// 
			this.panelBottomRight.BackColor = System.Drawing.Color.Transparent;
			this.panelBottomRight.Controls.Add(this.radButtonCancel);
			this.panelBottomRight.Controls.Add(this.radButtonOK);
			this.panelBottomRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelBottomRight.Location = new System.Drawing.Point(368, 0);
			this.panelBottomRight.Name = "panelBottomRight";
			this.panelBottomRight.Size = new System.Drawing.Size(200, 37);
			this.panelBottomRight.TabIndex = 8;
			// 
			// radButtonCancel
			// 
			this.radButtonCancel.DialogResult = DialogResult.Cancel;
			this.radButtonCancel.Location = new System.Drawing.Point(118, 6);
			this.radButtonCancel.Name = "radButtonCancel";
			this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
			this.radButtonCancel.TabIndex = 9;
			this.radButtonCancel.Text = "Cancel";
			// 
			// radButtonOK
			// 
			this.radButtonOK.Location = new System.Drawing.Point(37, 6);
			this.radButtonOK.Name = "radButtonOK";
			this.radButtonOK.Size = new System.Drawing.Size(75, 27);
			this.radButtonOK.TabIndex = 8;
			this.radButtonOK.Text = "OK";
			this.radButtonOK.Click += new System.EventHandler(this.radButtonOK_Click);
			// 
			// labelPathText
			// 
			this.labelPathText.AutoSize = true;
			this.labelPathText.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.labelPathText.Location = new System.Drawing.Point(0, 435);
			this.labelPathText.Name = "labelPathText";
			this.labelPathText.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
			this.labelPathText.Size = new System.Drawing.Size(33, 23);
			this.labelPathText.TabIndex = 14;
			this.labelPathText.Text = "Path:";
			// 
			// folderDirectoryPicker2
			// 
			this.folderDirectoryPicker2.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.folderDirectoryPicker2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.folderDirectoryPicker2.Drive = "C:\\";
			this.folderDirectoryPicker2.Filter = "*.*";
			this.folderDirectoryPicker2.Location = new System.Drawing.Point(0, 28);
			this.folderDirectoryPicker2.Name = "folderDirectoryPicker2";
			this.folderDirectoryPicker2.Size = new System.Drawing.Size(568, 407);
			this.folderDirectoryPicker2.StartPath = "";
			this.folderDirectoryPicker2.TabIndex = 8;
			this.folderDirectoryPicker2.Click += new System.EventHandler(this.folderDirectoryPicker2_Click);
			this.folderDirectoryPicker2.DoubleClick += new System.EventHandler(this.folderDirectoryPicker2_DoubleClick);
			// 
			// textBoxPath
			// 
			this.textBoxPath.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.textBoxPath.Location = new System.Drawing.Point(0, 458);
			this.textBoxPath.Name = "textBoxPath";
			this.textBoxPath.Size = new System.Drawing.Size(568, 20);
			this.textBoxPath.TabIndex = 15;
			// 
			// FolderPickerDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(568, 515);
			this.ControlBox = false;
			this.Controls.Add(this.folderDirectoryPicker2);
			this.Controls.Add(this.labelPathText);
			this.Controls.Add(this.textBoxPath);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.panelBottom);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(496, 545);
			this.Name = "FolderPickerDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.ShowInTaskbar = false;
			this.Text = "Choose a folder...";
			this.panelBottom.ResumeLayout(false);
			this.panelBottomRight.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private void folderDirectoryPicker2_DoubleClick(object sender, System.EventArgs e)
		{
			
		}

		private void folderDirectoryPicker2_Click(object sender, System.EventArgs e)
		{
			
		}
    /*************************************************************************/
    /// <summary>
    /// Event handler for Selection change event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <exception cref="None"></exception>
    /// <returns>None</returns>
		public void OnFolderSelChangedEvent(object sender,System.EventArgs e)
		{

        // Selecting the root leaves nothing after the start folder: with start path D:\Data the
        // root's path has 7 characters and 7 + 1 >= 7, so the box is cleared.
        if ((folderDirectoryPicker2.StartPath.Length + 1) >= folderDirectoryPicker2.Path.Length)
        {
            textBoxPath.Text = "";
            return;
        }
      // Skips the start folder and its separator: for D:\Data and a selected D:\Data\Docs,
      // Substring(8) gives Docs; with no start path the full path is shown.
      if (folderDirectoryPicker2.StartPath.Length > 0)
        textBoxPath.Text = folderDirectoryPicker2.Path.Substring(folderDirectoryPicker2.StartPath.Length+1);
      else
        textBoxPath.Text = folderDirectoryPicker2.Path;



		}

    /// <summary>
    /// The OK button has no preset DialogResult, so the dialog stays open unless DialogResult is
    /// set below.
    /// </summary>
    private void radButtonOK_Click(object sender, EventArgs e)
    {
        bool good = true;
        if (_allowWildcards == false)
        {
            // Path is the text box content, so a '*' the user typed is caught as well.
            if (this.Path.IndexOf('*') != -1)
            {
                RadMessageBox.Show(this, "You cannot add wildcards ('*') to this path.");
                good = false;
            }
        }

        if (good)
        {
            this.DialogResult = DialogResult.OK;
        }
    }


	}
}

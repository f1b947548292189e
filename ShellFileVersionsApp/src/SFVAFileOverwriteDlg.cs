/*
 * Shows a confirmation asking whether to replace a file already on disk with an incoming one. The
 * caller sets the public fields; OnLoad then fills the labels from the existing file's size and
 * write time and from the incoming entry's size and modified time. It also fetches one shell icon
 * that both picture boxes paint. Yes, No and Cancel close the form through their DialogResult,
 * while Yes to All also sets m_bYesToAll.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace ShellFileVersionsApp
{
	/// <summary>
	/// Caller fills the public m_ fields before ShowDialog, because OnLoad reads them to build the
	/// labels and the icon.
	/// </summary>
	public class SFVAFileOverwriteDlg : Telerik.WinControls.UI.RadForm
	{
		private System.Windows.Forms.Label ExistingFileDetailsLabel;
		private System.Windows.Forms.Label FileNameLabel;
		private System.Windows.Forms.Label NewFileDetailsLabel;
		private System.Windows.Forms.Label WithThisOneLabel;
		private System.Windows.Forms.Label ReplaceExistingLabel;
		private System.Windows.Forms.PictureBox NewIcon;
		/// <summary>
		/// This dialog only ever sets this to true; the caller must clear it between runs.
		/// </summary>
		public bool m_bYesToAll;
		/// <summary>
		/// Incoming file; OnLoad reads its original size and m_dtLastModified for the lower label.
		/// </summary>
		public BaseFileFolderEntry m_NewFileFolderEntry;
		/// <summary>
		/// Path of the file already on disk, opened through FileInfo to fill the upper label.
		/// </summary>
		public string m_szExistingFilePathname;
		public string m_szFilename;
		private System.Windows.Forms.PictureBox ExistingIcon;
		/// <summary>
		/// Set only in OnLoad, so it is null for any paint that happens before then.
		/// </summary>
		private System.Drawing.Icon m_AppIcon;
		private NorleVan.TabPanelFX tabPanelFX1;
		private Telerik.WinControls.UI.RadButton radButtonCancel;
		private Telerik.WinControls.UI.RadButton radButtonNo;
		private Telerik.WinControls.UI.RadButton radButtonYesToAll;
		private Telerik.WinControls.UI.RadButton radButtonYes;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SFVAFileOverwriteDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) components.Dispose();
			}
			base.Dispose( disposing );
		}
	

		/// <summary>
		/// Every label, icon and button is placed inside tabPanelFX1, which is docked to fill the
		/// form, so control positions are relative to that panel.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SFVAFileOverwriteDlg));
            this.ExistingFileDetailsLabel = new System.Windows.Forms.Label();
            this.FileNameLabel = new System.Windows.Forms.Label();
            this.NewFileDetailsLabel = new System.Windows.Forms.Label();
            this.WithThisOneLabel = new System.Windows.Forms.Label();
            this.ReplaceExistingLabel = new System.Windows.Forms.Label();
            this.NewIcon = new System.Windows.Forms.PictureBox();
            this.ExistingIcon = new System.Windows.Forms.PictureBox();
            this.tabPanelFX1 = new NorleVan.TabPanelFX();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            this.radButtonNo = new Telerik.WinControls.UI.RadButton();
            this.radButtonYesToAll = new Telerik.WinControls.UI.RadButton();
            this.radButtonYes = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this.NewIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExistingIcon)).BeginInit();
            this.tabPanelFX1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonNo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonYesToAll)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonYes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // ExistingFileDetailsLabel
            // 
            this.ExistingFileDetailsLabel.BackColor = System.Drawing.Color.Transparent;
            this.ExistingFileDetailsLabel.Location = new System.Drawing.Point(88, 129);
            this.ExistingFileDetailsLabel.Name = "ExistingFileDetailsLabel";
            this.ExistingFileDetailsLabel.Size = new System.Drawing.Size(280, 46);
            this.ExistingFileDetailsLabel.TabIndex = 8;
            // 
            // FileNameLabel
            // 
            this.FileNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.FileNameLabel.Location = new System.Drawing.Point(24, 46);
            this.FileNameLabel.Name = "FileNameLabel";
            this.FileNameLabel.Size = new System.Drawing.Size(344, 37);
            this.FileNameLabel.TabIndex = 4;
            // 
            // NewFileDetailsLabel
            // 
            this.NewFileDetailsLabel.BackColor = System.Drawing.Color.Transparent;
            this.NewFileDetailsLabel.Location = new System.Drawing.Point(88, 212);
            this.NewFileDetailsLabel.Name = "NewFileDetailsLabel";
            this.NewFileDetailsLabel.Size = new System.Drawing.Size(280, 46);
            this.NewFileDetailsLabel.TabIndex = 7;
            // 
            // WithThisOneLabel
            // 
            this.WithThisOneLabel.BackColor = System.Drawing.Color.Transparent;
            this.WithThisOneLabel.Location = new System.Drawing.Point(24, 185);
            this.WithThisOneLabel.Name = "WithThisOneLabel";
            this.WithThisOneLabel.Size = new System.Drawing.Size(112, 18);
            this.WithThisOneLabel.TabIndex = 5;
            this.WithThisOneLabel.Text = "with this one?";
            // 
            // ReplaceExistingLabel
            // 
            this.ReplaceExistingLabel.BackColor = System.Drawing.Color.Transparent;
            this.ReplaceExistingLabel.Location = new System.Drawing.Point(24, 102);
            this.ReplaceExistingLabel.Name = "ReplaceExistingLabel";
            this.ReplaceExistingLabel.Size = new System.Drawing.Size(240, 18);
            this.ReplaceExistingLabel.TabIndex = 6;
            this.ReplaceExistingLabel.Text = "Would you like to replace the existing file";
            // 
            // NewIcon
            // 
            this.NewIcon.BackColor = System.Drawing.Color.Transparent;
            this.NewIcon.Location = new System.Drawing.Point(40, 212);
            this.NewIcon.Name = "NewIcon";
            this.NewIcon.Size = new System.Drawing.Size(32, 37);
            this.NewIcon.TabIndex = 13;
            this.NewIcon.TabStop = false;
            this.NewIcon.Paint += new System.Windows.Forms.PaintEventHandler(this.NewIcon_Paint);
            // 
            // ExistingIcon
            // 
            this.ExistingIcon.BackColor = System.Drawing.Color.Transparent;
            this.ExistingIcon.Location = new System.Drawing.Point(40, 129);
            this.ExistingIcon.Name = "ExistingIcon";
            this.ExistingIcon.Size = new System.Drawing.Size(32, 37);
            this.ExistingIcon.TabIndex = 14;
            this.ExistingIcon.TabStop = false;
            this.ExistingIcon.Paint += new System.Windows.Forms.PaintEventHandler(this.ExistingIcon_Paint);
            // 
            // tabPanelFX1
            // 
            this.tabPanelFX1.BackColor = System.Drawing.Color.Transparent;
            this.tabPanelFX1.Body = "";
            this.tabPanelFX1.BodyBorderWidth = 16;
            this.tabPanelFX1.BorderAlpha = ((byte)(255));
            this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX1.BorderWidth = 1;
            this.tabPanelFX1.Controls.Add(this.radButtonCancel);
            this.tabPanelFX1.Controls.Add(this.radButtonNo);
            this.tabPanelFX1.Controls.Add(this.radButtonYesToAll);
            this.tabPanelFX1.Controls.Add(this.radButtonYes);
            this.tabPanelFX1.Controls.Add(this.ReplaceExistingLabel);
            this.tabPanelFX1.Controls.Add(this.FileNameLabel);
            this.tabPanelFX1.Controls.Add(this.NewIcon);
            this.tabPanelFX1.Controls.Add(this.WithThisOneLabel);
            this.tabPanelFX1.Controls.Add(this.NewFileDetailsLabel);
            this.tabPanelFX1.Controls.Add(this.ExistingIcon);
            this.tabPanelFX1.Controls.Add(this.ExistingFileDetailsLabel);
            this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX1.FillAlpha = ((byte)(255));
            this.tabPanelFX1.FillColor = System.Drawing.Color.White;
            this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
            this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX1.Name = "tabPanelFX1";
            this.tabPanelFX1.ShowBottomBorder = true;
            this.tabPanelFX1.Size = new System.Drawing.Size(386, 324);
            this.tabPanelFX1.TabIndex = 15;
            this.tabPanelFX1.Title = "Overwrite File?";
            this.tabPanelFX1.TitleBarHeight = 20;
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.radButtonCancel.Location = new System.Drawing.Point(293, 285);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 18;
            this.radButtonCancel.Text = "Cancel";
            // 
            // radButtonNo
            // 
            this.radButtonNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.radButtonNo.Location = new System.Drawing.Point(212, 285);
            this.radButtonNo.Name = "radButtonNo";
            this.radButtonNo.Size = new System.Drawing.Size(75, 27);
            this.radButtonNo.TabIndex = 17;
            this.radButtonNo.Text = "No";
            // 
            // radButtonYesToAll
            // 
            this.radButtonYesToAll.Location = new System.Drawing.Point(131, 285);
            this.radButtonYesToAll.Name = "radButtonYesToAll";
            this.radButtonYesToAll.Size = new System.Drawing.Size(75, 27);
            this.radButtonYesToAll.TabIndex = 16;
            this.radButtonYesToAll.Text = "Yes to All";
            this.radButtonYesToAll.Click += new System.EventHandler(this.radButtonYesToAll_Click);
            // 
            // radButtonYes
            // 
            this.radButtonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.radButtonYes.Location = new System.Drawing.Point(50, 285);
            this.radButtonYes.Name = "radButtonYes";
            this.radButtonYes.Size = new System.Drawing.Size(75, 27);
            this.radButtonYes.TabIndex = 15;
            this.radButtonYes.Text = "Yes";
            // 
            // SFVAFileOverwriteDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(386, 324);
            this.ControlBox = false;
            this.Controls.Add(this.tabPanelFX1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SFVAFileOverwriteDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.Text = "Confirm File Replace";
            ((System.ComponentModel.ISupportInitialize)(this.NewIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExistingIcon)).EndInit();
            this.tabPanelFX1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonNo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonYesToAll)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonYes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

		}

		protected override void OnLoad(EventArgs e)
		{
			// Any failure, such as a missing existing file or an unset m_NewFileFolderEntry, stops
			// filling at that step and leaves later labels blank; the dialog still shows.
			try
			{
				FileNameLabel.Text = "This folder already contains a file named '" + m_szFilename + "'.";

				// FileInfo.Length throws when the path does not exist, which sends control to the
				// catch before either details label is filled.
				System.IO.FileInfo FInfo = new System.IO.FileInfo( m_szExistingFilePathname );
				ExistingFileDetailsLabel.Text = BaseFileFolderEntry.GetDisplayFriendlyFileSize(FInfo.Length);
                ExistingFileDetailsLabel.Text += "\nmodified: ";
                DateTime LastModDT = FInfo.LastWriteTime;
                // The text is the long date, a space, then the short time, both in the current
                // culture's format.
                ExistingFileDetailsLabel.Text += LastModDT.ToLongDateString() + " " + LastModDT.ToShortTimeString();

                NewFileDetailsLabel.Text = m_NewFileFolderEntry.GetDisplayFriendlyOriginalSize();
                NewFileDetailsLabel.Text += "\nmodified: ";
                LastModDT = m_NewFileFolderEntry.m_dtLastModified;
                NewFileDetailsLabel.Text += LastModDT.ToLongDateString() + " " + LastModDT.ToShortTimeString();

				ShellIconManager ShellIconMgr = new ShellIconManager();
				// One icon serves both picture boxes, since both files share m_szFilename.
				m_AppIcon = ShellIconMgr.GetFileIcon( m_szFilename, true );
			}
			catch { }
			// Runs after the labels are filled, even when filling failed, so Load handlers see
			// whatever text was set.
			base.OnLoad(e);
		}
		
		private void YesToAllDlgButton_Click(object sender, System.EventArgs e)
		{
			m_bYesToAll = true;
			this.DialogResult = DialogResult.Yes;
		}

		private void ExistingIcon_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// Until OnLoad has set m_AppIcon, DrawIcon throws on null, so the box stays empty
				// rather than failing the paint.
				e.Graphics.DrawIcon(m_AppIcon, 0, 0);
			}
			catch { return; }
		}

		private void NewIcon_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// Uses the same null guard as ExistingIcon_Paint; the icon is drawn at its own
				// size from the box's top-left corner.
				e.Graphics.DrawIcon(m_AppIcon, 0, 0);
			}
			catch { return; }
		}

        private void radButtonYesToAll_Click(object sender, EventArgs e)
        {
            // The designer gives this button no DialogResult, so setting Yes here is what closes
            // the dialog.
            m_bYesToAll = true;
            this.DialogResult = DialogResult.Yes;
        }
	}
}

/*
 * Asks the user whether an incoming file should replace an existing file of the same name, and
 * shows the size and last-modified time of each. Callers fill the public fields, show the dialog
 * and read DialogResult. Yes, No and Cancel come straight from each button's DialogResult
 * property, while Yes to All goes through a click handler that also sets m_bYesToAll. OnLoad fills
 * the labels from the file on disk and from the new entry, then loads one shell icon that both
 * picture boxes' paint handlers draw.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using System.IO;

namespace SysaRia
{
	public class FileOverwriteDlg : Telerik.WinControls.UI.RadForm
	{
		private System.Windows.Forms.Label FileNameLabel;
		private System.Windows.Forms.Label ExistingFileDetailsLabel;
		private System.Windows.Forms.Label NewFileDetailsLabel;
		private System.Windows.Forms.Label WithThisOneLabel;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set only by Yes to All, which also closes with DialogResult.Yes, so a caller can tell it
		/// from a plain Yes and skip asking for later files.
		/// </summary>
		public bool m_bYesToAll = false;
		/// <summary>
		/// Callers must set these public fields before showing the dialog; OnLoad reads them.
		/// </summary>
		public BaseFileFolderEntry m_NewFileFolderEntry;
		public string m_szExistingFilePathname;
		private System.Windows.Forms.Label ReplaceExistingLabel;
		private System.Windows.Forms.PictureBox ExistingIcon;
		private System.Windows.Forms.PictureBox NewIcon;
		public string m_szFilename;
		private NorleVan.TabPanelFX tabPanelFX1;
		private RadButton radButtonYes;
		private RadButton radButtonCancel;
		private RadButton radButtonYesToAll;
		private RadButton radButtonNo;
		private Icon m_AppIcon;

		public FileOverwriteDlg()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			// Any failure here is swallowed, so labels or the icon may stay blank. An exception
			// before this line also leaves m_AppIcon null.
			try
			{
				FileNameLabel.Text = "This folder already contains a file named '" + m_szFilename + "'.";

				FileInfo ExistingFileInfo = new FileInfo(m_szExistingFilePathname);
				// Length throws if the existing file is missing, which skips every later
				// assignment in this block, including the new file's label and the icon.
				ExistingFileDetailsLabel.Text = BaseFileFolderEntry.GetDisplayFriendlyFileSize(ExistingFileInfo.Length);
				ExistingFileDetailsLabel.Text += "\nmodified: ";
				DateTime dt = ExistingFileInfo.LastWriteTime;
				ExistingFileDetailsLabel.Text += dt.ToLongDateString() + " " + dt.ToShortTimeString();

				NewFileDetailsLabel.Text = m_NewFileFolderEntry.GetDisplayFriendlyOriginalSize();
				NewFileDetailsLabel.Text += "\nmodified: ";
				// Uses the same long-date plus short-time format as the existing file, so the two
				// timestamps read side by side.
				dt = m_NewFileFolderEntry.m_dtLastModified;
				NewFileDetailsLabel.Text += dt.ToLongDateString() + " " + dt.ToShortTimeString();

				ShellIconManager pIconManager = new ShellIconManager();
				// Both picture boxes paint this one icon, looked up by m_szFilename, since the two
				// files share a name.
				m_AppIcon = pIconManager.GetFileIcon(m_szFilename, true);
			}
			catch
			{
			}
			// Called after the labels are filled, even when filling failed, so Load handlers see
			// whatever text was set.
			base.OnLoad(e);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileOverwriteDlg));
			this.FileNameLabel = new System.Windows.Forms.Label();
			this.ExistingFileDetailsLabel = new System.Windows.Forms.Label();
			this.NewFileDetailsLabel = new System.Windows.Forms.Label();
			this.WithThisOneLabel = new System.Windows.Forms.Label();
			this.ReplaceExistingLabel = new System.Windows.Forms.Label();
			this.ExistingIcon = new System.Windows.Forms.PictureBox();
			this.NewIcon = new System.Windows.Forms.PictureBox();
			this.tabPanelFX1 = new NorleVan.TabPanelFX();
			this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
			this.radButtonYesToAll = new Telerik.WinControls.UI.RadButton();
			this.radButtonNo = new Telerik.WinControls.UI.RadButton();
			this.radButtonYes = new Telerik.WinControls.UI.RadButton();
			((System.ComponentModel.ISupportInitialize)(this.ExistingIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.NewIcon)).BeginInit();
			this.tabPanelFX1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonYesToAll)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonNo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonYes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// FileNameLabel
			// 
			this.FileNameLabel.BackColor = System.Drawing.Color.Transparent;
			this.FileNameLabel.Location = new System.Drawing.Point(24, 43);
			this.FileNameLabel.Name = "FileNameLabel";
			this.FileNameLabel.Size = new System.Drawing.Size(344, 42);
			this.FileNameLabel.TabIndex = 0;
			// 
			// ExistingFileDetailsLabel
			// 
			this.ExistingFileDetailsLabel.BackColor = System.Drawing.Color.Transparent;
			this.ExistingFileDetailsLabel.Location = new System.Drawing.Point(88, 138);
			this.ExistingFileDetailsLabel.Name = "ExistingFileDetailsLabel";
			this.ExistingFileDetailsLabel.Size = new System.Drawing.Size(280, 54);
			this.ExistingFileDetailsLabel.TabIndex = 1;
			// 
			// NewFileDetailsLabel
			// 
			this.NewFileDetailsLabel.BackColor = System.Drawing.Color.Transparent;
			this.NewFileDetailsLabel.Location = new System.Drawing.Point(88, 234);
			this.NewFileDetailsLabel.Name = "NewFileDetailsLabel";
			this.NewFileDetailsLabel.Size = new System.Drawing.Size(280, 53);
			this.NewFileDetailsLabel.TabIndex = 1;
			// 
			// WithThisOneLabel
			// 
			this.WithThisOneLabel.BackColor = System.Drawing.Color.Transparent;
			this.WithThisOneLabel.Location = new System.Drawing.Point(24, 202);
			this.WithThisOneLabel.Name = "WithThisOneLabel";
			this.WithThisOneLabel.Size = new System.Drawing.Size(112, 22);
			this.WithThisOneLabel.TabIndex = 1;
			this.WithThisOneLabel.Text = "with this one?";
			// 
			// ReplaceExistingLabel
			// 
			this.ReplaceExistingLabel.BackColor = System.Drawing.Color.Transparent;
			this.ReplaceExistingLabel.Location = new System.Drawing.Point(24, 106);
			this.ReplaceExistingLabel.Name = "ReplaceExistingLabel";
			this.ReplaceExistingLabel.Size = new System.Drawing.Size(240, 22);
			this.ReplaceExistingLabel.TabIndex = 1;
			this.ReplaceExistingLabel.Text = "Would you like to replace the existing file";
			// 
			// ExistingIcon
			// 
			this.ExistingIcon.BackColor = System.Drawing.Color.Transparent;
			this.ExistingIcon.Location = new System.Drawing.Point(40, 138);
			this.ExistingIcon.Name = "ExistingIcon";
			this.ExistingIcon.Size = new System.Drawing.Size(32, 43);
			this.ExistingIcon.TabIndex = 3;
			this.ExistingIcon.TabStop = false;
			this.ExistingIcon.Paint += new System.Windows.Forms.PaintEventHandler(this.ExistingIcon_Paint);
			// 
			// NewIcon
			// 
			this.NewIcon.BackColor = System.Drawing.Color.Transparent;
			this.NewIcon.Location = new System.Drawing.Point(40, 234);
			this.NewIcon.Name = "NewIcon";
			this.NewIcon.Size = new System.Drawing.Size(32, 43);
			this.NewIcon.TabIndex = 3;
			this.NewIcon.TabStop = false;
			this.NewIcon.Paint += new System.Windows.Forms.PaintEventHandler(this.NewIcon_Paint);
			// 
			// tabPanelFX1
			// 
			this.tabPanelFX1.Body = "";
			this.tabPanelFX1.BodyBorderWidth = 16;
			this.tabPanelFX1.BorderAlpha = 255;
			this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
			this.tabPanelFX1.BorderWidth = 1;
			this.tabPanelFX1.Controls.Add(this.radButtonCancel);
			this.tabPanelFX1.Controls.Add(this.radButtonYesToAll);
			this.tabPanelFX1.Controls.Add(this.radButtonNo);
			this.tabPanelFX1.Controls.Add(this.radButtonYes);
			this.tabPanelFX1.Controls.Add(this.ExistingFileDetailsLabel);
			this.tabPanelFX1.Controls.Add(this.FileNameLabel);
			this.tabPanelFX1.Controls.Add(this.ExistingIcon);
			this.tabPanelFX1.Controls.Add(this.NewIcon);
			this.tabPanelFX1.Controls.Add(this.ReplaceExistingLabel);
			this.tabPanelFX1.Controls.Add(this.WithThisOneLabel);
			this.tabPanelFX1.Controls.Add(this.NewFileDetailsLabel);
			this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanelFX1.FillAlpha = 255;
			this.tabPanelFX1.FillColor = System.Drawing.Color.White;
			this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
			this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
			this.tabPanelFX1.Name = "tabPanelFX1";
			this.tabPanelFX1.ShowBottomBorder = true;
			this.tabPanelFX1.Size = new System.Drawing.Size(386, 345);
			this.tabPanelFX1.TabIndex = 4;
			this.tabPanelFX1.Title = "Overwrite File?";
			this.tabPanelFX1.TitleBarHeight = 20;
			// 
			// radButtonCancel
			// 
			this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.radButtonCancel.Location = new System.Drawing.Point(299, 303);
			this.radButtonCancel.Name = "radButtonCancel";
			this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
			this.radButtonCancel.TabIndex = 7;
			this.radButtonCancel.Text = "Cancel";
			// 
			// radButtonYesToAll
			// 
			this.radButtonYesToAll.Location = new System.Drawing.Point(137, 303);
			this.radButtonYesToAll.Name = "radButtonYesToAll";
			this.radButtonYesToAll.Size = new System.Drawing.Size(75, 27);
			this.radButtonYesToAll.TabIndex = 6;
			this.radButtonYesToAll.Text = "Yes to All";
			this.radButtonYesToAll.Click += new System.EventHandler(this.radButtonYesToAll_Click);
			// 
			// radButtonNo
			// 
			this.radButtonNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.radButtonNo.Location = new System.Drawing.Point(218, 303);
			this.radButtonNo.Name = "radButtonNo";
			this.radButtonNo.Size = new System.Drawing.Size(75, 27);
			this.radButtonNo.TabIndex = 5;
			this.radButtonNo.Text = "No";
			// 
			// radButtonYes
			// 
			this.radButtonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.radButtonYes.Location = new System.Drawing.Point(56, 303);
			this.radButtonYes.Name = "radButtonYes";
			this.radButtonYes.Size = new System.Drawing.Size(75, 27);
			this.radButtonYes.TabIndex = 4;
			this.radButtonYes.Text = "Yes";
			// 
			// FileOverwriteDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(386, 345);
			this.ControlBox = false;
			this.Controls.Add(this.tabPanelFX1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FileOverwriteDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.ShowInTaskbar = false;
			this.Text = "Confirm File Replace";
			((System.ComponentModel.ISupportInitialize)(this.ExistingIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.NewIcon)).EndInit();
			this.tabPanelFX1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonYesToAll)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonNo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonYes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}

		private void ExistingIcon_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// m_AppIcon may be null if OnLoad failed; the empty catch keeps painting from
				// throwing.
				e.Graphics.DrawIcon(m_AppIcon, 0, 0);
			}
			catch
			{
			}
		}

		private void NewIcon_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				e.Graphics.DrawIcon(m_AppIcon, 0, 0);
			}
			catch
			{
			}
		}

		private void radButtonYesToAll_Click(object sender, System.EventArgs e)
		{
			m_bYesToAll = true;
			// This button has no DialogResult of its own, so assigning it here is what closes the
			// modal dialog with Yes once the handler returns.
			this.DialogResult = DialogResult.Yes;
		}
	}
}

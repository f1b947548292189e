/*
 * Confirmation dialog for deleting the selected files, with a checkbox that widens the delete to
 * earlier file versions. The Yes and No buttons carry DialogResult Yes and No, and the caller
 * reads the checkbox state through DeleteAllVersions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace ShellFileVersionsApp
{
	public class SFVADeleteConfirmDlg : RadForm
	{
		private Label WarningLabel;

		private CheckBox DeleteAllVersionsCB;

		private Label InfoLabel;

		private NorleVan.TabPanelFX tabPanelFX1;

		private Telerik.WinControls.UI.RadButton radButtonYes;

		private Telerik.WinControls.UI.RadButton radButtonNo;

		private Container components;

		public SFVADeleteConfirmDlg()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SFVADeleteConfirmDlg));
			this.WarningLabel = new System.Windows.Forms.Label();
			this.DeleteAllVersionsCB = new System.Windows.Forms.CheckBox();
			this.InfoLabel = new System.Windows.Forms.Label();
			this.tabPanelFX1 = new NorleVan.TabPanelFX();
			this.radButtonYes = new Telerik.WinControls.UI.RadButton();
			this.radButtonNo = new Telerik.WinControls.UI.RadButton();
			this.tabPanelFX1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonYes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonNo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			this.WarningLabel.BackColor = Color.Transparent;
			this.WarningLabel.Location = new System.Drawing.Point(32, 92);
			this.WarningLabel.Name = "WarningLabel";
			this.WarningLabel.Size = new System.Drawing.Size(288, 37);
			this.WarningLabel.TabIndex = 8;
			this.DeleteAllVersionsCB.BackColor = Color.Transparent;
			this.DeleteAllVersionsCB.Location = new System.Drawing.Point(24, 65);
			this.DeleteAllVersionsCB.Name = "DeleteAllVersionsCB";
			this.DeleteAllVersionsCB.Size = new System.Drawing.Size(224, 18);
			this.DeleteAllVersionsCB.TabIndex = 5;
			this.DeleteAllVersionsCB.Text = "Delete all previous file versions";
			this.DeleteAllVersionsCB.UseVisualStyleBackColor = false;
			this.DeleteAllVersionsCB.CheckedChanged += new System.EventHandler(DeleteAllVersionsCB_CheckedChanged);
			this.InfoLabel.BackColor = Color.Transparent;
			this.InfoLabel.Location = new System.Drawing.Point(24, 37);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(288, 28);
			this.InfoLabel.TabIndex = 4;
			this.InfoLabel.Text = "Are you sure you want to delete the selected files?";
			this.tabPanelFX1.Body = "";
			this.tabPanelFX1.BodyBorderWidth = 16;
			this.tabPanelFX1.BorderAlpha = 255;
			this.tabPanelFX1.BorderColor = Color.FromArgb(0, 122, 204);
			this.tabPanelFX1.BorderWidth = 1;
			this.tabPanelFX1.Controls.Add(this.radButtonYes);
			this.tabPanelFX1.Controls.Add(this.radButtonNo);
			this.tabPanelFX1.Controls.Add(this.DeleteAllVersionsCB);
			this.tabPanelFX1.Controls.Add(this.InfoLabel);
			this.tabPanelFX1.Controls.Add(this.WarningLabel);
			this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanelFX1.FillAlpha = 255;
			this.tabPanelFX1.FillColor = Color.White;
			this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
			this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
			this.tabPanelFX1.Name = "tabPanelFX1";
			this.tabPanelFX1.ShowBottomBorder = true;
			this.tabPanelFX1.Size = new System.Drawing.Size(338, 175);
			this.tabPanelFX1.TabIndex = 9;
			this.tabPanelFX1.Title = "Delete Confirmation";
			this.tabPanelFX1.TitleBarHeight = 20;
			this.radButtonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.radButtonYes.Location = new System.Drawing.Point(170, 136);
			this.radButtonYes.Name = "radButtonYes";
			this.radButtonYes.Size = new System.Drawing.Size(75, 27);
			this.radButtonYes.TabIndex = 10;
			this.radButtonYes.Text = "Yes";
			this.radButtonNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.radButtonNo.Location = new System.Drawing.Point(251, 136);
			this.radButtonNo.Name = "radButtonNo";
			this.radButtonNo.Size = new System.Drawing.Size(75, 27);
			this.radButtonNo.TabIndex = 9;
			this.radButtonNo.Text = "No";
			base.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			base.ClientSize = new System.Drawing.Size(338, 175);
			base.ControlBox = false;
			base.Controls.Add(this.tabPanelFX1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "SFVADeleteConfirmDlg";
			base.RootElement.ApplyShapeToControl = true;
			base.ShowInTaskbar = false;
			base.Text = "Confirm Delete";
			this.tabPanelFX1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonYes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonNo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shows the warning only while the box is ticked and blanks it otherwise, so the label
		/// stays empty until the first check.
		/// </summary>
		private void DeleteAllVersionsCB_CheckedChanged(object sender, EventArgs e)
		{
			if (DeleteAllVersionsCB.Checked)
			{
				WarningLabel.Text = "Warning: All files (including previous versions) will be deleted!";
			}
			else
			{
				WarningLabel.Text = "";
			}
		}

		/// <summary>
		/// Reflects the checkbox at the moment of the call, so it is meant to be read after the
		/// user has answered.
		/// </summary>
		public bool DeleteAllVersions()
		{
			return DeleteAllVersionsCB.Checked;
		}
	}
}

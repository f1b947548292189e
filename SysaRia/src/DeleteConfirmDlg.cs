/*
 * Asks the user to confirm deleting the selected files, with a checkbox to also delete previous
 * file versions. The Yes and No buttons carry DialogResult Yes and No, and callers read
 * DeleteAllVersions() afterwards for the checkbox state. Checking the box fills the warning label;
 * unchecking clears it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SysaRia
{
public class DeleteConfirmDlg : Telerik.WinControls.UI.RadForm
{
    private System.Windows.Forms.Label InfoLabel;
    private System.Windows.Forms.CheckBox DeleteAllVersionsCB;
    private System.Windows.Forms.Label WarningLabel;
    private NorleVan.TabPanelFX tabPanelFX1;
    private Telerik.WinControls.UI.RadButton radButtonYes;
    private Telerik.WinControls.UI.RadButton radButtonNo;

	private System.ComponentModel.Container components;

	public DeleteConfirmDlg()
	{
		InitializeComponent();
	}

    #region Component Designer generated code
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteConfirmDlg));
        this.InfoLabel = new System.Windows.Forms.Label();
        this.DeleteAllVersionsCB = new System.Windows.Forms.CheckBox();
        this.WarningLabel = new System.Windows.Forms.Label();
        this.tabPanelFX1 = new NorleVan.TabPanelFX();
        this.radButtonNo = new Telerik.WinControls.UI.RadButton();
        this.radButtonYes = new Telerik.WinControls.UI.RadButton();
        this.tabPanelFX1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.radButtonNo)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.radButtonYes)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
        this.SuspendLayout();
        // 
        // InfoLabel
        // 
        this.InfoLabel.BackColor = System.Drawing.Color.Transparent;
        this.InfoLabel.Location = new System.Drawing.Point(24, 53);
        this.InfoLabel.Name = "InfoLabel";
        this.InfoLabel.Size = new System.Drawing.Size(288, 32);
        this.InfoLabel.TabIndex = 0;
        this.InfoLabel.Text = "Are you sure you want to delete the selected files?";
        // 
        // DeleteAllVersionsCB
        // 
        this.DeleteAllVersionsCB.BackColor = System.Drawing.Color.Transparent;
        this.DeleteAllVersionsCB.Location = new System.Drawing.Point(24, 128);
        this.DeleteAllVersionsCB.Name = "DeleteAllVersionsCB";
        this.DeleteAllVersionsCB.Size = new System.Drawing.Size(224, 21);
        this.DeleteAllVersionsCB.TabIndex = 1;
        this.DeleteAllVersionsCB.Text = "Delete all previous file versions";
        this.DeleteAllVersionsCB.UseVisualStyleBackColor = false;
        this.DeleteAllVersionsCB.CheckedChanged += new System.EventHandler(this.DeleteAllVersionsCB_CheckedChanged);
        // 
        // WarningLabel
        // 
        this.WarningLabel.BackColor = System.Drawing.Color.Transparent;
        this.WarningLabel.Location = new System.Drawing.Point(24, 85);
        this.WarningLabel.Name = "WarningLabel";
        this.WarningLabel.Size = new System.Drawing.Size(288, 43);
        this.WarningLabel.TabIndex = 3;
        // 
        // tabPanelFX1
        // 
        this.tabPanelFX1.Body = "";
        this.tabPanelFX1.BodyBorderWidth = 16;
        this.tabPanelFX1.BorderAlpha = ((System.Byte)(255));
        this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(122)), ((System.Byte)(204)));
        this.tabPanelFX1.BorderWidth = 1;
        this.tabPanelFX1.Controls.Add(this.radButtonNo);
        this.tabPanelFX1.Controls.Add(this.radButtonYes);
        this.tabPanelFX1.Controls.Add(this.DeleteAllVersionsCB);
        this.tabPanelFX1.Controls.Add(this.InfoLabel);
        this.tabPanelFX1.Controls.Add(this.WarningLabel);
        this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tabPanelFX1.FillAlpha = ((System.Byte)(255));
        this.tabPanelFX1.FillColor = System.Drawing.Color.White;
        this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
        this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
        this.tabPanelFX1.Name = "tabPanelFX1";
        this.tabPanelFX1.ShowBottomBorder = true;
        this.tabPanelFX1.Size = new System.Drawing.Size(322, 210);
        this.tabPanelFX1.TabIndex = 4;
        this.tabPanelFX1.Title = "Delete Confirmation";
        this.tabPanelFX1.TitleBarHeight = 20;
        // 
        // radButtonNo
        // 
        this.radButtonNo.DialogResult = System.Windows.Forms.DialogResult.No;
        this.radButtonNo.Location = new System.Drawing.Point(235, 170);
        this.radButtonNo.Name = "radButtonNo";
        this.radButtonNo.Size = new System.Drawing.Size(75, 27);
        this.radButtonNo.TabIndex = 5;
        this.radButtonNo.Text = "No";
        // 
        // radButtonYes
        // 
        this.radButtonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
        this.radButtonYes.Location = new System.Drawing.Point(154, 170);
        this.radButtonYes.Name = "radButtonYes";
        this.radButtonYes.Size = new System.Drawing.Size(75, 27);
        this.radButtonYes.TabIndex = 4;
        this.radButtonYes.Text = "Yes";
        // 
        // DeleteConfirmDlg
        // 
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
        this.ClientSize = new System.Drawing.Size(322, 210);
        this.ControlBox = false;
        this.Controls.Add(this.tabPanelFX1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "DeleteConfirmDlg";
        this.RootElement.ApplyShapeToControl = true;
        this.ShowInTaskbar = false;
        this.Text = "Confirm File Delete";
        this.tabPanelFX1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.radButtonNo)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.radButtonYes)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        this.ResumeLayout(false);
    }
    #endregion


	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
            if(components != null)
            {
				components.Dispose();
            }
        }
        base.Dispose( disposing );
    }

    private void DeleteAllVersionsCB_CheckedChanged(object sender, System.EventArgs e)
    {
        // The warning label starts with no text, which matches the box's initial unchecked state.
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
    /// This returns the checkbox state regardless of which button was pressed, so callers check the
    /// dialog result first.
    /// </summary>
    public bool DeleteAllVersions()
    {
        return DeleteAllVersionsCB.Checked;
    }
}

}

/*
 * Shows a fixed-size About dialog whose designer-built labels sit inside a panel that fills the
 * form. The constructor then replaces the designer's placeholder text with values from MainForm
 * and the Application product details.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace SysaRia
{
	/// <summary>
	/// Summary description for AboutDlg.
	/// </summary>
	public class AboutDlg : RadForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label labelBuild;
		private NorleVan.TabPanelFX tabPanelFX1;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			label1.Text = MainForm.m_szDescription;
			labelBuild.Text = "Build: " + Application.ProductVersion.ToString();
              // The doubled ampersand renders as one literal ampersand, because a WinForms label
              // treats a single one as a mnemonic prefix.
              label4.Text = "For information && support contact: ";
              // A case-insensitive match on the product name picks which support contact is
              // appended to the text above.
              if (String.Compare(Application.ProductName, "Recovery Manager", true) == 0)
              {
                  label4.Text += "support@partner.example.";
              }
              else
              {                
                  label4.Text += "support@vendor.example";
              }                    
			// Replaces the designer's plain title, so the panel header names the running product.
			tabPanelFX1.Title = "About " + Application.ProductName;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDlg));
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.labelBuild = new System.Windows.Forms.Label();
			this.tabPanelFX1 = new NorleVan.TabPanelFX();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.tabPanelFX1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label1.Location = new System.Drawing.Point(24, 82);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(376, 26);
			this.label1.TabIndex = 0;
			this.label1.Text = "ObnoTra Network Explorer";
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label3.Location = new System.Drawing.Point(24, 151);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(376, 30);
			this.label3.TabIndex = 1;
			this.label3.Text = "Copyright © 2002-2014 Example Software Limited.  All rights reserved.";
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label4.Location = new System.Drawing.Point(24, 182);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(376, 25);
			this.label4.TabIndex = 3;
			this.label4.Text = "For information and support contact: support@vendor.example";
			// 
			// labelBuild
			// 
			this.labelBuild.BackColor = System.Drawing.Color.Transparent;
			this.labelBuild.ForeColor = System.Drawing.SystemColors.ControlText;
			this.labelBuild.Location = new System.Drawing.Point(24, 109);
			this.labelBuild.Name = "labelBuild";
			this.labelBuild.Size = new System.Drawing.Size(328, 30);
			this.labelBuild.TabIndex = 4;
			this.labelBuild.Text = "Build:";
			this.labelBuild.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tabPanelFX1
			// 
			this.tabPanelFX1.BackColor = System.Drawing.Color.Black;
			this.tabPanelFX1.Body = "";
			this.tabPanelFX1.BodyBorderWidth = 16;
			this.tabPanelFX1.BorderAlpha = ((byte)(255));
			this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
			this.tabPanelFX1.BorderWidth = 1;
			this.tabPanelFX1.Controls.Add(this.pictureBox1);
			this.tabPanelFX1.Controls.Add(this.label3);
			this.tabPanelFX1.Controls.Add(this.label4);
			this.tabPanelFX1.Controls.Add(this.labelBuild);
			this.tabPanelFX1.Controls.Add(this.label1);
			this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanelFX1.FillAlpha = ((byte)(255));
			this.tabPanelFX1.FillColor = System.Drawing.Color.White;
			this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
			this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
			this.tabPanelFX1.Name = "tabPanelFX1";
			this.tabPanelFX1.ShowBottomBorder = true;
			this.tabPanelFX1.Size = new System.Drawing.Size(418, 216);
			this.tabPanelFX1.TabIndex = 5;
			this.tabPanelFX1.Title = "About";
			this.tabPanelFX1.TitleBarHeight = 20;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(25, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(153, 58);
			this.pictureBox1.TabIndex = 5;
			this.pictureBox1.TabStop = false;
			// 
			// AboutDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(418, 216);
			this.Controls.Add(this.tabPanelFX1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.Text = "About";
			this.tabPanelFX1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}

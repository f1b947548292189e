/*
 * Dialog that shows the time and text of the single selected row of a ListView handed to it, and
 * lets the user step that selection up or down. Setting the ListView property fills the text box
 * at once, and the Up and Down buttons move the selection by one index and fill it again, so the
 * property must be set before either button is used.
 */
using DDSErrorLib;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SysaRia
{
	public class RestoreDetailDlg : Telerik.WinControls.UI.RadForm
	{
		private NorleVan.TabPanelFX tabPanelFX1;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Panel panelText;
		private System.ComponentModel.Container components;
		private Telerik.WinControls.UI.RadButton radButtonUp;
		private Telerik.WinControls.UI.RadButton radButtonDown;
		private Telerik.WinControls.UI.RadButton radButtonOK;
		private Telerik.WinControls.UI.RadTextBox radTextBoxDetails;
		private System.Windows.Forms.ListView m_listView;

		public RestoreDetailDlg()
		{
			InitializeComponent();
		}

		public System.Windows.Forms.ListView ListView
		{
			set 
			{ 
				m_listView = value; UpdateData(); 
			}
		}

		private void UpdateData()
		{
			try
			{
				// Nothing changes unless exactly one row is selected; the first subitem is shown
				// as the time, then a blank line and the second subitem.
				if(m_listView.SelectedItems.Count == 1)
				{
					System.Windows.Forms.ListViewItem item =
						m_listView.SelectedItems[0];

					String szDetail = "Time: " + item.SubItems[0].Text;
					szDetail += "\r\n\r\n";
					szDetail += item.SubItems[1].Text;
					
						
					this.radTextBoxDetails.Text = szDetail;;
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e.ToString());
			}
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
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreDetailDlg));
			this.tabPanelFX1 = new NorleVan.TabPanelFX();
			this.panelText = new System.Windows.Forms.Panel();
			this.radTextBoxDetails = new Telerik.WinControls.UI.RadTextBox();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.radButtonOK = new Telerik.WinControls.UI.RadButton();
			this.radButtonDown = new Telerik.WinControls.UI.RadButton();
			this.radButtonUp = new Telerik.WinControls.UI.RadButton();
			this.tabPanelFX1.SuspendLayout();
			this.panelText.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radTextBoxDetails)).BeginInit();
			this.panelBottom.SuspendLayout();
			this.panelButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonUp)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// tabPanelFX1
			// 
			this.tabPanelFX1.Body = "";
			this.tabPanelFX1.BodyBorderWidth = 16;
			this.tabPanelFX1.BorderAlpha = 255;
			this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
			this.tabPanelFX1.BorderWidth = 2;
			this.tabPanelFX1.Controls.Add(this.panelText);
			this.tabPanelFX1.Controls.Add(this.panelBottom);
			this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanelFX1.FillAlpha = 255;
			this.tabPanelFX1.FillColor = System.Drawing.Color.White;
			this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
			this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
			this.tabPanelFX1.Name = "tabPanelFX1";
			this.tabPanelFX1.Padding = new System.Windows.Forms.Padding(2);
			this.tabPanelFX1.ShowBottomBorder = true;
			this.tabPanelFX1.Size = new System.Drawing.Size(448, 275);
			this.tabPanelFX1.TabIndex = 0;
			this.tabPanelFX1.Title = "Restore Details";
			this.tabPanelFX1.TitleBarHeight = 20;
			// 
			// panelText
			// 
			this.panelText.BackColor = System.Drawing.Color.Transparent;
			this.panelText.Controls.Add(this.radTextBoxDetails);
			this.panelText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelText.Location = new System.Drawing.Point(2, 2);
			this.panelText.Name = "panelText";
			this.panelText.Padding = new System.Windows.Forms.Padding(5, 30, 5, 5);
			this.panelText.Size = new System.Drawing.Size(444, 222);
			this.panelText.TabIndex = 2;
			// 
			// radTextBoxDetails
			// 
			this.radTextBoxDetails.AutoSize = false;
			this.radTextBoxDetails.Location = new System.Drawing.Point(10, 44);
			this.radTextBoxDetails.Multiline = true;
			this.radTextBoxDetails.Name = "radTextBoxDetails";
			this.radTextBoxDetails.ReadOnly = true;
			this.radTextBoxDetails.Size = new System.Drawing.Size(424, 147);
			this.radTextBoxDetails.TabIndex = 0;
			this.radTextBoxDetails.TabStop = false;
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.panelButtons);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(2, 224);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(444, 49);
			this.panelBottom.TabIndex = 0;
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.radButtonOK);
			this.panelButtons.Controls.Add(this.radButtonDown);
			this.panelButtons.Controls.Add(this.radButtonUp);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelButtons.Location = new System.Drawing.Point(124, 0);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(320, 49);
			this.panelButtons.TabIndex = 0;
			// 
			// radButtonOK
			// 
			this.radButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.radButtonOK.Location = new System.Drawing.Point(238, 12);
			this.radButtonOK.Name = "radButtonOK";
			this.radButtonOK.Size = new System.Drawing.Size(75, 27);
			this.radButtonOK.TabIndex = 3;
			this.radButtonOK.Text = "OK";
			// 
			// radButtonDown
			// 
			this.radButtonDown.Location = new System.Drawing.Point(157, 12);
			this.radButtonDown.Name = "radButtonDown";
			this.radButtonDown.Size = new System.Drawing.Size(75, 27);
			this.radButtonDown.TabIndex = 2;
			this.radButtonDown.Text = "Down";
			this.radButtonDown.Click += new System.EventHandler(this.radButtonDown_Click);
			// 
			// radButtonUp
			// 
			this.radButtonUp.Location = new System.Drawing.Point(76, 12);
			this.radButtonUp.Name = "radButtonUp";
			this.radButtonUp.Size = new System.Drawing.Size(75, 27);
			this.radButtonUp.TabIndex = 1;
			this.radButtonUp.Text = "Up";
			this.radButtonUp.Click += new System.EventHandler(this.radButtonUp_Click);
			// 
			// RestoreDetailDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(448, 275);
			this.ControlBox = false;
			this.Controls.Add(this.tabPanelFX1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestoreDetailDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.ShowInTaskbar = false;
			this.Text = "Detail";
			this.tabPanelFX1.ResumeLayout(false);
			this.panelText.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radTextBoxDetails)).EndInit();
			this.panelBottom.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonUp)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void buttonUp_Click(object sender, System.EventArgs e)
		{
		}
		private void buttonDown_Click(object sender, System.EventArgs e)
		{

		}
		private void radButtonUp_Click(object sender, System.EventArgs e)
		{
			if(m_listView.SelectedIndices.Count == 1)
			{
				int i = m_listView.SelectedIndices[0];
				i--;
				// On the first row i becomes -1 and the click does nothing.
				if(i > -1)
				{
					m_listView.Items[i].Selected = true;
					m_listView.Items[i].EnsureVisible();
					UpdateData();
				}
			}
		}

		private void radButtonDown_Click(object sender, System.EventArgs e)
		{
			if(m_listView.SelectedIndices.Count == 1)
			{
				int i = m_listView.SelectedIndices[0];
				i++;
				// On the last row the new index equals Items.Count and the click does nothing.
				if(i < m_listView.Items.Count)
				{
					m_listView.Items[i].Selected = true;
					m_listView.Items[i].EnsureVisible();
					UpdateData();
				}
			}

		}
	}
}

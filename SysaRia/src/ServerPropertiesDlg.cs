/*
 * Shows a server's policy property bag on one tab and lets the user change that server's password
 * on a second tab. The caller sets BrowserEngine and ServerNameOrIP, then calls SetSPM to load the
 * policy values into the edit control. The OK and Cancel buttons close the dialog through their
 * DialogResult values. Afterwards the caller can read ServerPasswordChanged to learn whether a
 * password change succeeded while the dialog was open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelbeTix;
using DDSErrorLib;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace SysaRia
{
	public class ServerPropertiesDlg : Telerik.WinControls.UI.RadForm
	{
		private System.ComponentModel.Container components;
        private System.Windows.Forms.Label labelTitle;
		private ClientPropertyEditControl serverPropertyEditControl;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Panel panelMiddle;
		private System.Windows.Forms.PictureBox pictureBox1;
		private Telerik.WinControls.UI.RadButton radButtonCancel;
		private Telerik.WinControls.UI.RadButton radButtonOK;
		private Telerik.WinControls.UI.RadLabel radLabelPwdText;
		private Telerik.WinControls.UI.RadLabel radLabelNewPassword;
		private Telerik.WinControls.UI.RadLabel radLabelCurrentPwd;
		private Telerik.WinControls.UI.RadTextBox radTextBoxNewPwd;
		private Telerik.WinControls.UI.RadTextBox radTextBoxCurrentPwd;
		private Telerik.WinControls.UI.RadButton radButtonChangePwd;
		public WelbeTix.ServerPolicyManager m_spm = null;
		private DDSClientServices.BrowserEngine _browserEngine = null;
		private Telerik.WinControls.UI.RadTextBox radTextBoxConfirmNewPwd;
		private Telerik.WinControls.UI.RadLabel radLabel1;
		private Telerik.WinControls.UI.RadPageView radPageView;
		private Telerik.WinControls.UI.RadPageViewPage radPageViewPagePolicy;
		private Telerik.WinControls.UI.RadPageViewPage radPageViewPagePassword;
		private System.Windows.Forms.Panel panelPasswordTopInner;
		/// <summary>
		/// Set to true only when RequestSetServerPassword returns SUCCESS and never reset, so it
		/// stays true even if a later attempt in the same dialog fails.
		/// </summary>
		private bool _serverPasswordChanged = false;

		public ServerPropertiesDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		public  DDSClientServices.BrowserEngine BrowserEngine
		{
			set
			{
				_browserEngine = value;
			}

			get
			{
				return _browserEngine;
			}
		}


		public bool HidePasswordTab
		{ 
			// Any assigned value, false included, removes the password page, and this property
			// offers no way to add it back.
			set
			{ 
                radPageView.Pages.Remove(radPageViewPagePassword);
			}
		}


		/// <summary>
		/// spm must not be null because GetPropertyBag is called on it directly; a null bag leaves
		/// the edit control as it was.
		/// </summary>
		public void SetSPM(WelbeTix.ServerPolicyManager spm)
		{
			m_spm = spm;
			WelbeTix.PropertyBag bag = spm.GetPropertyBag();

			if(bag != null)
				this.serverPropertyEditControl.SetPropertyBag(bag);
		}
	
		#region Properties

		public string LabelTitle
		{
			set {labelTitle.Text = value;}
			get {return labelTitle.Text;}
			
		}


		/// <summary>
		/// Starts empty and is passed unchanged to RequestSetServerPassword, so it must be set
		/// before the password button is used.
		/// </summary>
		private string _serverName = "";
		public string ServerNameOrIP
		{
			set {_serverName = value;}
			get {return _serverName;}
		}

		public bool ServerPasswordChanged
		{
			get {return _serverPasswordChanged;}
		}

		#endregion


		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerPropertiesDlg));
			this.radTextBoxConfirmNewPwd = new Telerik.WinControls.UI.RadTextBox();
			this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
			this.radButtonChangePwd = new Telerik.WinControls.UI.RadButton();
			this.radTextBoxNewPwd = new Telerik.WinControls.UI.RadTextBox();
			this.radTextBoxCurrentPwd = new Telerik.WinControls.UI.RadTextBox();
			this.radLabelNewPassword = new Telerik.WinControls.UI.RadLabel();
			this.radLabelCurrentPwd = new Telerik.WinControls.UI.RadLabel();
			this.radLabelPwdText = new Telerik.WinControls.UI.RadLabel();
			this.labelTitle = new System.Windows.Forms.Label();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.radButtonOK = new Telerik.WinControls.UI.RadButton();
			this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
			this.panelTop = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panelMiddle = new System.Windows.Forms.Panel();
			this.radPageView = new Telerik.WinControls.UI.RadPageView();
			this.radPageViewPagePolicy = new Telerik.WinControls.UI.RadPageViewPage();
			this.serverPropertyEditControl = new SysaRia.ClientPropertyEditControl();
			this.radPageViewPagePassword = new Telerik.WinControls.UI.RadPageViewPage();
			this.panelPasswordTopInner = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.radTextBoxConfirmNewPwd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonChangePwd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radTextBoxNewPwd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radTextBoxCurrentPwd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabelNewPassword)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabelCurrentPwd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabelPwdText)).BeginInit();
			this.panelBottom.SuspendLayout();
			this.panelButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
			this.panelTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.panelMiddle.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radPageView)).BeginInit();
			this.radPageView.SuspendLayout();
			this.radPageViewPagePolicy.SuspendLayout();
			this.radPageViewPagePassword.SuspendLayout();
			this.panelPasswordTopInner.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// radTextBoxConfirmNewPwd
			// 
			this.radTextBoxConfirmNewPwd.Location = new System.Drawing.Point(148, 147);
			this.radTextBoxConfirmNewPwd.MaxLength = 20;
			this.radTextBoxConfirmNewPwd.Name = "radTextBoxConfirmNewPwd";
			this.radTextBoxConfirmNewPwd.PasswordChar = '*';
			this.radTextBoxConfirmNewPwd.Size = new System.Drawing.Size(368, 20);
			this.radTextBoxConfirmNewPwd.TabIndex = 6;
			this.radTextBoxConfirmNewPwd.TabStop = false;
			// 
			// radLabel1
			// 
			this.radLabel1.BackColor = System.Drawing.Color.Transparent;
			this.radLabel1.Location = new System.Drawing.Point(17, 148);
			this.radLabel1.Name = "radLabel1";
			this.radLabel1.Size = new System.Drawing.Size(125, 18);
			this.radLabel1.TabIndex = 7;
			this.radLabel1.Text = "Confirm New Password:";
			// 
			// radButtonChangePwd
			// 
			this.radButtonChangePwd.Location = new System.Drawing.Point(386, 181);
			this.radButtonChangePwd.Name = "radButtonChangePwd";
			this.radButtonChangePwd.Size = new System.Drawing.Size(130, 28);
			this.radButtonChangePwd.TabIndex = 7;
			this.radButtonChangePwd.Text = "Change Password";
			this.radButtonChangePwd.Click += new System.EventHandler(this.radButtonChangePwd_Click);
			// 
			// radTextBoxNewPwd
			// 
			this.radTextBoxNewPwd.Location = new System.Drawing.Point(148, 115);
			this.radTextBoxNewPwd.MaxLength = 20;
			this.radTextBoxNewPwd.Name = "radTextBoxNewPwd";
			this.radTextBoxNewPwd.PasswordChar = '*';
			this.radTextBoxNewPwd.Size = new System.Drawing.Size(368, 20);
			this.radTextBoxNewPwd.TabIndex = 5;
			this.radTextBoxNewPwd.TabStop = false;
			// 
			// radTextBoxCurrentPwd
			// 
			this.radTextBoxCurrentPwd.Location = new System.Drawing.Point(148, 84);
			this.radTextBoxCurrentPwd.MaxLength = 20;
			this.radTextBoxCurrentPwd.Name = "radTextBoxCurrentPwd";
			this.radTextBoxCurrentPwd.PasswordChar = '*';
			this.radTextBoxCurrentPwd.Size = new System.Drawing.Size(368, 20);
			this.radTextBoxCurrentPwd.TabIndex = 4;
			this.radTextBoxCurrentPwd.TabStop = false;
			// 
			// radLabelNewPassword
			// 
			this.radLabelNewPassword.BackColor = System.Drawing.Color.Transparent;
			this.radLabelNewPassword.Location = new System.Drawing.Point(60, 118);
			this.radLabelNewPassword.Name = "radLabelNewPassword";
			this.radLabelNewPassword.Size = new System.Drawing.Size(81, 18);
			this.radLabelNewPassword.TabIndex = 3;
			this.radLabelNewPassword.Text = "New Password:";
			// 
			// radLabelCurrentPwd
			// 
			this.radLabelCurrentPwd.BackColor = System.Drawing.Color.Transparent;
			this.radLabelCurrentPwd.Location = new System.Drawing.Point(45, 88);
			this.radLabelCurrentPwd.Name = "radLabelCurrentPwd";
			this.radLabelCurrentPwd.Size = new System.Drawing.Size(96, 18);
			this.radLabelCurrentPwd.TabIndex = 2;
			this.radLabelCurrentPwd.Text = "Current Password:";
			// 
			// radLabelPwdText
			// 
			this.radLabelPwdText.AutoSize = false;
			this.radLabelPwdText.BackColor = System.Drawing.Color.Transparent;
			this.radLabelPwdText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.radLabelPwdText.Location = new System.Drawing.Point(10, 10);
			this.radLabelPwdText.Name = "radLabelPwdText";
			this.radLabelPwdText.Size = new System.Drawing.Size(611, 43);
            this.radLabelPwdText.Text = "To change the current password for this server enter the current password and the new password below then click 'Change Password'.  " +
                "Passwords must be a minimum of 8 characters.";
			this.radLabelPwdText.TabIndex = 1;
			// 
			// labelTitle
			// 
			this.labelTitle.Location = new System.Drawing.Point(28, 12);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(472, 21);
			this.labelTitle.TabIndex = 2;
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.panelButtons);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 470);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(662, 47);
			this.panelBottom.TabIndex = 3;
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.radButtonOK);
			this.panelButtons.Controls.Add(this.radButtonCancel);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelButtons.Location = new System.Drawing.Point(462, 0);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(200, 47);
			this.panelButtons.TabIndex = 0;
			// 
			// radButtonOK
			// 
			this.radButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.radButtonOK.Location = new System.Drawing.Point(32, 8);
			this.radButtonOK.Name = "radButtonOK";
			this.radButtonOK.Size = new System.Drawing.Size(75, 27);
			this.radButtonOK.TabIndex = 3;
			this.radButtonOK.Text = "OK";
			// 
			// radButtonCancel
			// 
			this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.radButtonCancel.Location = new System.Drawing.Point(113, 8);
			this.radButtonCancel.Name = "radButtonCancel";
			this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
			this.radButtonCancel.TabIndex = 2;
			this.radButtonCancel.Text = "Cancel";
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.pictureBox1);
			this.panelTop.Controls.Add(this.labelTitle);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(662, 43);
			this.panelTop.TabIndex = 4;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(9, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(16, 21);
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			// 
			// panelMiddle
			// 
			this.panelMiddle.Controls.Add(this.radPageView);
			this.panelMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMiddle.Location = new System.Drawing.Point(0, 43);
			this.panelMiddle.Margin = new System.Windows.Forms.Padding(0);
			this.panelMiddle.Name = "panelMiddle";
			this.panelMiddle.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.panelMiddle.Size = new System.Drawing.Size(662, 427);
			this.panelMiddle.TabIndex = 5;
			// 
			// radPageView
			// 
			this.radPageView.Controls.Add(this.radPageViewPagePolicy);
			this.radPageView.Controls.Add(this.radPageViewPagePassword);
			this.radPageView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.radPageView.Location = new System.Drawing.Point(5, 0);
			this.radPageView.Name = "radPageView";
			((Telerik.WinControls.UI.RadPageViewStripElement)(this.radPageView.GetChildAt(0))).StripButtons = Telerik.WinControls.UI.StripViewButtons.None;
			this.radPageView.SelectedPage = this.radPageViewPagePolicy;
			this.radPageView.Size = new System.Drawing.Size(652, 427);
			this.radPageView.TabIndex = 0;
			this.radPageView.Text = "radPageView1";
			// 
			// radPageViewPagePolicy
			// 
			this.radPageViewPagePolicy.Controls.Add(this.serverPropertyEditControl);
			this.radPageViewPagePolicy.Location = new System.Drawing.Point(10, 37);
			this.radPageViewPagePolicy.Name = "radPageViewPagePolicy";
			this.radPageViewPagePolicy.Size = new System.Drawing.Size(631, 379);
			this.radPageViewPagePolicy.Text = "Policy";
			// 
			// serverPropertyEditControl
			// 
			this.serverPropertyEditControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.serverPropertyEditControl.Location = new System.Drawing.Point(0, 0);
			this.serverPropertyEditControl.Name = "serverPropertyEditControl";
			this.serverPropertyEditControl.Size = new System.Drawing.Size(631, 379);
			this.serverPropertyEditControl.TabIndex = 0;
			// 
			// radPageViewPagePassword
			// 
			this.radPageViewPagePassword.Controls.Add(this.panelPasswordTopInner);
			this.radPageViewPagePassword.Controls.Add(this.radTextBoxConfirmNewPwd);
			this.radPageViewPagePassword.Controls.Add(this.radLabel1);
			this.radPageViewPagePassword.Controls.Add(this.radLabelCurrentPwd);
			this.radPageViewPagePassword.Controls.Add(this.radButtonChangePwd);
			this.radPageViewPagePassword.Controls.Add(this.radLabelNewPassword);
			this.radPageViewPagePassword.Controls.Add(this.radTextBoxNewPwd);
			this.radPageViewPagePassword.Controls.Add(this.radTextBoxCurrentPwd);
			this.radPageViewPagePassword.Location = new System.Drawing.Point(10, 37);
			this.radPageViewPagePassword.Name = "radPageViewPagePassword";
			this.radPageViewPagePassword.Size = new System.Drawing.Size(631, 379);
			this.radPageViewPagePassword.Text = "Password";
			// 
			// panelPasswordTopInner
			// 
			this.panelPasswordTopInner.Controls.Add(this.radLabelPwdText);
			this.panelPasswordTopInner.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelPasswordTopInner.Location = new System.Drawing.Point(0, 0);
			this.panelPasswordTopInner.Name = "panelPasswordTopInner";
			this.panelPasswordTopInner.Padding = new System.Windows.Forms.Padding(10);
			this.panelPasswordTopInner.Size = new System.Drawing.Size(631, 63);
			this.panelPasswordTopInner.TabIndex = 8;
			// 
			// ServerPropertiesDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
			this.ClientSize = new System.Drawing.Size(662, 517);
			this.ControlBox = false;
			this.Controls.Add(this.panelMiddle);
			this.Controls.Add(this.panelTop);
			this.Controls.Add(this.panelBottom);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(595, 547);
			this.Name = "ServerPropertiesDlg";
			this.RootElement.ApplyShapeToControl = true;
			this.Text = "Server Properties";
			((System.ComponentModel.ISupportInitialize)(this.radTextBoxConfirmNewPwd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonChangePwd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radTextBoxNewPwd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radTextBoxCurrentPwd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabelNewPassword)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabelCurrentPwd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radLabelPwdText)).EndInit();
			this.panelBottom.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
			this.panelTop.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.panelMiddle.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radPageView)).EndInit();
			this.radPageView.ResumeLayout(false);
			this.radPageViewPagePolicy.ResumeLayout(false);
			this.radPageViewPagePassword.ResumeLayout(false);
			this.radPageViewPagePassword.PerformLayout();
			this.panelPasswordTopInner.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		#region Event Handlers
		private void radButtonChangePwd_Click(object sender, System.EventArgs e)
		{
			// Length > 7 means at least 8 characters, so a 7-character entry gets the length
			// message; the text boxes' MaxLength caps entries at 20.
			if(radTextBoxNewPwd.Text.Length > 7)
			{
				// Lowercasing first makes the check case-insensitive, so "MyPassWord1" is
				// rejected.
				if(radTextBoxNewPwd.Text.ToLower().IndexOf("password") == -1)
				{
					if(radTextBoxNewPwd.Text == radTextBoxConfirmNewPwd.Text)
					{
						// BrowserEngine must already be assigned, and any non-success code is
						// turned into message text by GetErrorString.
						DDSErrors.DDSERROR nRet = this.BrowserEngine.RequestSetServerPassword(_serverName, radTextBoxCurrentPwd.Text, radTextBoxNewPwd.Text);
						if(nRet == DDSErrors.DDSERROR.SUCCESS)
						{
							RadMessageBox.Show(this, "Password successfully changed.");
							_serverPasswordChanged = true;
						}
						else
							RadMessageBox.Show(this, DDSErrors.GetErrorString(nRet));
					}
					else
						RadMessageBox.Show(this, "New password does not match confirmed password.");
				}
				else
					RadMessageBox.Show(this, "Passwords cannot contain the word 'password'.");
			}
			else
				RadMessageBox.Show(this, "Passwords must be 8 characters or more.");
		}

		#endregion

}
}

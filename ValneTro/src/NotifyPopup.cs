/*
 * Shows a borderless, topmost notice that slides up from below the primary screen's working area
 * and, when auto-close is on, closes itself a few seconds after it settles. AnimatedShowDialog
 * places the form, starts timerAnimate and then blocks in ShowDialog. Each animation tick raises
 * the form until its bottom edge meets the working area, then passes control to timerAutoClose.
 * While the slide-in runs, WndProc refuses activation and hands focus back to the window that was
 * in front.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ValneTro
{
	/// <summary>
	/// Summary description for NotifyPopup.
	/// </summary>
	public class NotifyPopup : System.Windows.Forms.Form
	{
		public const int WM_WINDOWPOSCHANGING = 0x46;
		private const int SWP_NOACTIVATE = 0x10;
		private const int WM_ACTIVATE = 0x06;
		private const int WA_INACTIVE = 0x00;

		private struct WINDOWINFO
		{
			public IntPtr hWnd;
			public IntPtr hWndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public uint flags;
		}

		[DllImport("user32.dll")]
		static extern IntPtr SetActiveWindow(IntPtr handle);

		[DllImport("user32.dll")]
		static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// Read once per process from the executing assembly's AssemblyDescriptionAttribute and
		/// used as the panel title; the [0] index assumes that the attribute is present.
		/// </summary>
		private static readonly string m_szDescription = ((AssemblyDescriptionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0]).Description;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timerAnimate;
		private System.Windows.Forms.Timer timerAutoClose;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label labelText;
		private System.Windows.Forms.LinkLabel linkLabelContinue;
		private System.Windows.Forms.PictureBox pictureBoxContinue;
		private NorleVan.TabPanelFX tabPanelFX;

		bool m_bAutoClose = true;
		int m_iAnimateYStep = 10;
		/// <summary>
		/// Counts down once per 1000 ms tick; starting from 3, the form closes on the fourth tick
		/// after it settles, about four seconds.
		/// </summary>
		int m_iAutoCloseCountdown = 3;
		IntPtr m_pForegroundWnd = System.IntPtr.Zero;

		public NotifyPopup()
		{
			InitializeComponent();
			// Must come after InitializeComponent, which creates tabPanelFX and gives it a fixed
			// title that this line replaces.
			tabPanelFX.Title = m_szDescription;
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

		public string Heading  { set { } }

		public string Body { set { labelText.Text = value; } }

		public bool AutoClose { set { m_bAutoClose = value; } }

		public void AnimatedShowDialog(Form ownerForm)
		{
			// Captured before the form shows, so that WndProc can return activation to this window
			// during the slide-in.
			m_pForegroundWnd = GetForegroundWindow();

			timerAnimate.Enabled = true;

			// Position off screen to start off.
			int xpos = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width;
			// A Y equal to the working-area height puts the top edge at the bottom of the usable
			// area, so the form starts just below it.
			int ypos = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

			// Don't allow Windows to automatically position us off.
			this.StartPosition = FormStartPosition.Manual;
			this.SetDesktopLocation(xpos,ypos);

			if (m_bAutoClose)
			{
				pictureBoxContinue.Visible = linkLabelContinue.Visible = false;
			}

			this.ShowDialog(ownerForm);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyPopup));
			this.timerAnimate = new System.Windows.Forms.Timer(this.components);
			this.timerAutoClose = new System.Windows.Forms.Timer(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.tabPanelFX = new NorleVan.TabPanelFX();
			this.linkLabelContinue = new System.Windows.Forms.LinkLabel();
			this.pictureBoxContinue = new System.Windows.Forms.PictureBox();
			this.labelText = new System.Windows.Forms.Label();
			this.tabPanelFX.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxContinue)).BeginInit();
			this.SuspendLayout();
			// 
			// timerAnimate
			// 
			this.timerAnimate.Interval = 50;
			this.timerAnimate.Tick += new System.EventHandler(this.timerAnimate_Tick);
			// 
			// timerAutoClose
			// 
			this.timerAutoClose.Interval = 1000;
			this.timerAutoClose.Tick += new System.EventHandler(this.timerAutoClose_Tick);
			// 
			// tabPanelFX
			// 
			this.tabPanelFX.Body = "";
			this.tabPanelFX.BodyBorderWidth = 16;
			this.tabPanelFX.BorderAlpha = 200;
			this.tabPanelFX.BorderColor = System.Drawing.Color.RoyalBlue;
			this.tabPanelFX.BorderWidth = 3;
			this.tabPanelFX.Controls.Add(this.linkLabelContinue);
			this.tabPanelFX.Controls.Add(this.pictureBoxContinue);
			this.tabPanelFX.Controls.Add(this.labelText);
			this.tabPanelFX.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPanelFX.FillAlpha = 255;
			this.tabPanelFX.FillColor = System.Drawing.Color.WhiteSmoke;
			this.tabPanelFX.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX.Icon")));
			this.tabPanelFX.Location = new System.Drawing.Point(0, 0);
			this.tabPanelFX.Name = "tabPanelFX";
			this.tabPanelFX.ShowBottomBorder = true;
			this.tabPanelFX.Size = new System.Drawing.Size(224, 95);
			this.tabPanelFX.TabIndex = 0;
			this.tabPanelFX.Title = "LANBak 3.2";
			this.tabPanelFX.TitleBarHeight = 20;
			// 
			// linkLabelContinue
			// 
			this.linkLabelContinue.BackColor = System.Drawing.Color.Transparent;
			this.linkLabelContinue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.linkLabelContinue.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.linkLabelContinue.LinkColor = System.Drawing.Color.RoyalBlue;
			this.linkLabelContinue.Location = new System.Drawing.Point(160, 73);
			this.linkLabelContinue.Name = "linkLabelContinue";
			this.linkLabelContinue.Size = new System.Drawing.Size(56, 16);
			this.linkLabelContinue.TabIndex = 1;
			this.linkLabelContinue.TabStop = true;
			this.linkLabelContinue.Text = "Continue";
			this.linkLabelContinue.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelContinue_LinkClicked_1);
			// 
			// pictureBoxContinue
			// 
			this.pictureBoxContinue.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxContinue.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxContinue.Image")));
			this.pictureBoxContinue.Location = new System.Drawing.Point(141, 72);
			this.pictureBoxContinue.Name = "pictureBoxContinue";
			this.pictureBoxContinue.Size = new System.Drawing.Size(16, 16);
			this.pictureBoxContinue.TabIndex = 2;
			this.pictureBoxContinue.TabStop = false;
			// 
			// labelText
			// 
			this.labelText.BackColor = System.Drawing.Color.Transparent;
			this.labelText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelText.Location = new System.Drawing.Point(8, 32);
			this.labelText.Name = "labelText";
			this.labelText.Size = new System.Drawing.Size(208, 32);
			this.labelText.TabIndex = 0;
			this.labelText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// NotifyPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(224, 95);
			this.Controls.Add(this.tabPanelFX);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "NotifyPopup";
			this.ShowInTaskbar = false;
			this.Text = "Notify Popup";
			this.TopMost = true;
			this.tabPanelFX.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxContinue)).EndInit();
			this.ResumeLayout(false);

		}

		private void linkLabelContinue_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void panel4_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		private void timerAnimate_Tick(object sender, System.EventArgs e)
		{
			Point ptPosn = this.DesktopLocation;
			// Gives how far the bottom edge still sits below the working area. Example: with a
			// height of 1000, a form of 95 and Y at 910 this is 5; since 10 > 5, the form moves up
			// 5 to Y 905, stops animating and starts the close countdown.
			int iYAmt = (ptPosn.Y + this.Height) - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
			if (m_iAnimateYStep > iYAmt)
			{
				this.SetDesktopLocation(DesktopLocation.X,DesktopLocation.Y - iYAmt);

				timerAnimate.Enabled = false;
				if (m_bAutoClose)
					timerAutoClose.Enabled = true;
			}
			else
			{
				this.SetDesktopLocation(DesktopLocation.X,DesktopLocation.Y - m_iAnimateYStep);
			}

			this.Update();
		}

		private void timerAutoClose_Tick(object sender, System.EventArgs e)
		{
			if (m_iAutoCloseCountdown == 0)
			{
				timerAutoClose.Enabled = false;
				Close();
			}
			else
			{
				m_iAutoCloseCountdown--;
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message msg)
		{
			// Snub attempts to activate our window while animating
			if (msg.Msg == WM_ACTIVATE &&
				timerAnimate.Enabled && 
				(((int)msg.WParam) & 0xFFFF) != WA_INACTIVE)
			{
				if (m_pForegroundWnd != IntPtr.Zero)
				{
					SetActiveWindow(m_pForegroundWnd);
				}
				msg.Result = IntPtr.Zero;
				return;
			}
			base.WndProc(ref msg);
		}

		private void borderPanelFX_m_eventLinkClicked(object sender, System.EventArgs e)
		{
			Close();
		}

		private void linkLabelContinue_LinkClicked_1(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Close();
		}
	}
}

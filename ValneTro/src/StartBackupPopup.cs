/*
 * A topmost borderless popup that slides up at the bottom-right of the primary screen offering to
 * back up now or set a reminder. AnimatedShowDialog places it below the working area, starts the
 * slide timer and shows it modally; link handlers and the auto-close timer set DialogResult, after
 * which the caller reads BackupDataNow and ReminderTimeInMinutes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace ValneTro
{
	public class StartBackupPopup : System.Windows.Forms.Form
	{
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SetActiveWindow(IntPtr handle);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr GetForegroundWindow();

        const int WM_ACTIVATE = 0x0006;
        const int WA_INACTIVE = 0;


		private NorleVan.TabPanelFX tabPanelFX1;
		private System.Windows.Forms.Label labelDaysSinceLastBackup;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabelDoBackup;
		private System.Windows.Forms.LinkLabel linkLabelSetReminder;
		private System.ComponentModel.IContainer components;
        private Timer timerAnimate;
        private Timer timerAutoClose;
        private int m_iAnimateYStep = 10;
        /// <summary>
        /// Default delay reported when no reminder is chosen, matching SetReminderPopup's initial
        /// 30-minute entry.
        /// </summary>
        private int m_iReminderTimeInMinutes = 30;
        private string m_szProductTitle = "";
        private bool m_bBackupDataNow;
        /// <summary>
        /// Window that had the foreground when AnimatedShowDialog started; activation is handed
        /// back to it during the slide.
        /// </summary>
        IntPtr m_pForegroundWnd = IntPtr.Zero;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        
		public StartBackupPopup()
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
					components.Dispose();
			}
			base.Dispose( disposing );
		}
        public string ThisProductName
        {
            set
            {
                m_szProductTitle = value;
                tabPanelFX1.Title = value;
                labelDaysSinceLastBackup.Text = value + " has detected the need to backup your computer.";
            }
        }
        public DialogResult AnimatedShowDialog(Form ownerForm)
        {
            m_pForegroundWnd = GetForegroundWindow();

            timerAnimate.Enabled = true;
            // Starts flush with the right edge and just below the working area's bottom, so the
            // form is hidden until the timer moves it up.
            int x = (Screen.PrimaryScreen.WorkingArea.Width - this.Width);
            int y = Screen.PrimaryScreen.WorkingArea.Height;
            StartPosition = FormStartPosition.Manual;
            SetDesktopLocation(x, y);
            // Slides in steps of a tenth of the height; e.g. 152 pixels gives steps of 15.
            m_iAnimateYStep = this.Height/10;
            return (ShowDialog((IWin32Window)ownerForm));
        }
        public bool BackupDataNow
        {
            get
            {
                return (m_bBackupDataNow);
            }
        }
        public int ReminderTimeInMinutes
        {
            get
            {
                return (m_iReminderTimeInMinutes);
            }
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartBackupPopup));
            this.tabPanelFX1 = new NorleVan.TabPanelFX();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.linkLabelDoBackup = new System.Windows.Forms.LinkLabel();
            this.labelDaysSinceLastBackup = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabelSetReminder = new System.Windows.Forms.LinkLabel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.timerAnimate = new System.Windows.Forms.Timer(this.components);
            this.timerAutoClose = new System.Windows.Forms.Timer(this.components);
            this.tabPanelFX1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // tabPanelFX1
            // 
            this.tabPanelFX1.Body = "";
            this.tabPanelFX1.BodyBorderWidth = ((int)(16));
            this.tabPanelFX1.BorderAlpha = ((int)(255));
            this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX1.BorderWidth = ((int)(3));
            this.tabPanelFX1.Controls.Add(this.pictureBox1);
            this.tabPanelFX1.Controls.Add(this.linkLabelDoBackup);
            this.tabPanelFX1.Controls.Add(this.labelDaysSinceLastBackup);
            this.tabPanelFX1.Controls.Add(this.label1);
            this.tabPanelFX1.Controls.Add(this.linkLabelSetReminder);
            this.tabPanelFX1.Controls.Add(this.pictureBox2);
            this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX1.FillAlpha = 255;
            this.tabPanelFX1.FillColor = System.Drawing.Color.White;
            this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
            this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX1.Name = "tabPanelFX1";
            this.tabPanelFX1.ShowBottomBorder = true;
            this.tabPanelFX1.Size = new System.Drawing.Size(320, 152);
            this.tabPanelFX1.TabIndex = 0;
            this.tabPanelFX1.Title = "LANBak 2010";
            this.tabPanelFX1.TitleBarHeight = 20;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(24, 88);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // linkLabelDoBackup
            // 
            this.linkLabelDoBackup.ActiveLinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelDoBackup.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelDoBackup.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelDoBackup.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelDoBackup.Location = new System.Drawing.Point(44, 88);
            this.linkLabelDoBackup.Name = "linkLabelDoBackup";
            this.linkLabelDoBackup.Size = new System.Drawing.Size(144, 16);
            this.linkLabelDoBackup.TabIndex = 1;
            this.linkLabelDoBackup.TabStop = true;
            this.linkLabelDoBackup.Text = "Backup my data now.";
            this.linkLabelDoBackup.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelDoBackup_LinkClicked);
            // 
            // labelDaysSinceLastBackup
            // 
            this.labelDaysSinceLastBackup.BackColor = System.Drawing.Color.Transparent;
            this.labelDaysSinceLastBackup.Location = new System.Drawing.Point(16, 32);
            this.labelDaysSinceLastBackup.Name = "labelDaysSinceLastBackup";
            this.labelDaysSinceLastBackup.Size = new System.Drawing.Size(296, 16);
            this.labelDaysSinceLastBackup.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(16, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(288, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "You have the following choices:";
            // 
            // linkLabelSetReminder
            // 
            this.linkLabelSetReminder.ActiveLinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelSetReminder.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelSetReminder.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelSetReminder.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelSetReminder.Location = new System.Drawing.Point(44, 112);
            this.linkLabelSetReminder.Name = "linkLabelSetReminder";
            this.linkLabelSetReminder.Size = new System.Drawing.Size(236, 16);
            this.linkLabelSetReminder.TabIndex = 1;
            this.linkLabelSetReminder.TabStop = true;
            this.linkLabelSetReminder.Text = "Not now thanks.  Remind me later.";
            this.linkLabelSetReminder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSetReminder_LinkClicked);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(24, 112);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(16, 16);
            this.pictureBox2.TabIndex = 2;
            this.pictureBox2.TabStop = false;
            // 
            // timerAnimate
            // 
            this.timerAnimate.Interval = 50;
            this.timerAnimate.Tick += new System.EventHandler(this.timerAnimate_Tick);
            // 
            // timerAutoClose
            // 
            this.timerAutoClose.Enabled = true;
            this.timerAutoClose.Interval = 1800000;
            this.timerAutoClose.Tick += new System.EventHandler(this.timerAutoClose_Tick);
            // 
            // StartBackupPopup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(320, 152);
            this.Controls.Add(this.tabPanelFX1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "StartBackupPopup";
            this.ShowInTaskbar = false;
            this.Text = "Start Backup Now?";
            this.TopMost = true;
            this.tabPanelFX1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private void linkLabelDoBackup_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
            m_bBackupDataNow = true;
            DialogResult = DialogResult.OK;
		}

		private void linkLabelSetReminder_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
            SetReminderPopup setReminderPopup = new SetReminderPopup();
            setReminderPopup.StartPosition = FormStartPosition.CenterParent;
            setReminderPopup.ThisProductName = m_szProductTitle;
            // Cancel in the reminder popup leaves this popup open; only OK stores the delay and
            // closes it.
            if (setReminderPopup.ShowDialog(this) == DialogResult.OK)
            {
                m_iReminderTimeInMinutes = setReminderPopup.ReminderTimeInMinutes;
                DialogResult = DialogResult.OK;
            }
            // A form shown with ShowDialog is not disposed on close, so it is disposed here.
            setReminderPopup.Dispose();
		}

        private void timerAnimate_Tick(object sender, System.EventArgs e)
        {
            int iBottomOfForm = DesktopLocation.Y + this.Height;
            // How far the form's bottom lies below the working area; e.g. 152 at the start, then
            // 137, down to 2 after ten steps of 15.
            int iDistanceIntoTaskbar = iBottomOfForm - Screen.PrimaryScreen.WorkingArea.Height;
            // When the remainder is smaller than a step, the form moves by just that remainder,
            // ending flush with the working area, and the timer stops.
            if (m_iAnimateYStep > iDistanceIntoTaskbar)
            {
                SetDesktopLocation(DesktopLocation.X, DesktopLocation.Y - (int)iDistanceIntoTaskbar);
                timerAnimate.Enabled = false;
            }
            else
            {
                SetDesktopLocation(DesktopLocation.X, DesktopLocation.Y - m_iAnimateYStep);
            }
            this.Update();
        }

        private void timerAutoClose_Tick(object sender, System.EventArgs e)
        {
            // Fires 30 minutes (1,800,000 ms) after construction, since the timer is enabled in
            // InitializeComponent, and closes with OK while BackupDataNow is still false.
            DialogResult = DialogResult.OK;
        }

        protected override void WndProc(ref Message msg)
        {
            if (msg.Msg == WM_ACTIVATE)
            {
                // The low word of wParam is the activation state; any value but WA_INACTIVE means
                // the form is being activated.
                int iLoWord = ((int)msg.WParam) & 0xffff;
                if ((timerAnimate.Enabled == true) && (iLoWord != WA_INACTIVE))
                {
                    if (m_pForegroundWnd != IntPtr.Zero)
                    {
                        // Gives activation back to the captured window and skips default handling
                        // so the sliding popup does not take focus.
                        SetActiveWindow(m_pForegroundWnd);
                    }
                    msg.Result = IntPtr.Zero;
                }
                else
                {
                    base.WndProc(ref msg);
                }
            }
            else
            {
                base.WndProc (ref msg);
            }
        }
	}
}

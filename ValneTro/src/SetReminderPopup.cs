/*
 * A borderless modal form that lets the user pick a reminder delay from a fixed drop-down list and
 * reports it in minutes; the OK and Cancel links set DialogResult, and the caller reads
 * ReminderTimeInMinutes after an OK result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ValneTro
{
	public class SetReminderPopup : System.Windows.Forms.Form
	{
        /// <summary>
        /// Minutes for each drop-down entry, matched by position to the items added in
        /// InitializeComponent: index 4, "tomorrow", gives 60*24 = 1440.
        /// </summary>
        int[] m_iTimesInMinutes = { 10, 30, 60, 120, (60*24), (60*48) };
        
		private NorleVan.TabPanelFX tabPanelFX1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabelOK;
		private System.Windows.Forms.LinkLabel linkLabelCancel;
        private System.Windows.Forms.ComboBox comboBoxReminderTimes;
		private System.ComponentModel.Container components = null;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;

		public SetReminderPopup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Set after InitializeComponent because the items exist only from then; index 1 makes
            // the default 30 minutes.
            comboBoxReminderTimes.SelectedIndex = 1;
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
                tabPanelFX1.Title = value;
            }
        }
        public int ReminderTimeInMinutes
        {
            get
            {
                // Reads the array at the combo's selected index, so both lists must keep the same
                // order and length.
                return (m_iTimesInMinutes[comboBoxReminderTimes.SelectedIndex]);
            }
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetReminderPopup));
            this.tabPanelFX1 = new NorleVan.TabPanelFX();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.linkLabelOK = new System.Windows.Forms.LinkLabel();
            this.comboBoxReminderTimes = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabelCancel = new System.Windows.Forms.LinkLabel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.tabPanelFX1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // tabPanelFX1
            // 
            this.tabPanelFX1.Body = "";
            this.tabPanelFX1.BodyBorderWidth = ((int)(16));
            this.tabPanelFX1.BorderAlpha = ((int)(200));
            this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX1.BorderWidth = ((int)(3));
            this.tabPanelFX1.Controls.Add(this.pictureBox1);
            this.tabPanelFX1.Controls.Add(this.linkLabelOK);
            this.tabPanelFX1.Controls.Add(this.comboBoxReminderTimes);
            this.tabPanelFX1.Controls.Add(this.label1);
            this.tabPanelFX1.Controls.Add(this.linkLabelCancel);
            this.tabPanelFX1.Controls.Add(this.pictureBox2);
            this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX1.FillAlpha = 255;
            this.tabPanelFX1.FillColor = System.Drawing.Color.White;
            this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
            this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX1.Name = "tabPanelFX1";
            this.tabPanelFX1.ShowBottomBorder = true;
            this.tabPanelFX1.Size = new System.Drawing.Size(256, 104);
            this.tabPanelFX1.TabIndex = 0;
            this.tabPanelFX1.Title = "Set Reminder";
            this.tabPanelFX1.TitleBarHeight = 20;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(127, 79);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // linkLabelOK
            // 
            this.linkLabelOK.ActiveLinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelOK.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelOK.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelOK.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelOK.Location = new System.Drawing.Point(144, 80);
            this.linkLabelOK.Name = "linkLabelOK";
            this.linkLabelOK.Size = new System.Drawing.Size(23, 16);
            this.linkLabelOK.TabIndex = 2;
            this.linkLabelOK.TabStop = true;
            this.linkLabelOK.Text = "OK";
            this.linkLabelOK.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOK_LinkClicked);
            // 
            // comboBoxReminderTimes
            // 
            this.comboBoxReminderTimes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxReminderTimes.Items.AddRange(new object[] {
            "in 10 minutes",
            "in 30 minutes",
            "in 1 hour",
            "in 2 hours",
            "tomorrow",
            "in 2 days time"});
            this.comboBoxReminderTimes.Location = new System.Drawing.Point(117, 42);
            this.comboBoxReminderTimes.Name = "comboBoxReminderTimes";
            this.comboBoxReminderTimes.Size = new System.Drawing.Size(123, 21);
            this.comboBoxReminderTimes.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(18, 45);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Remind me again";
            // 
            // linkLabelCancel
            // 
            this.linkLabelCancel.ActiveLinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelCancel.BackColor = System.Drawing.Color.Transparent;
            this.linkLabelCancel.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelCancel.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelCancel.Location = new System.Drawing.Point(200, 80);
            this.linkLabelCancel.Name = "linkLabelCancel";
            this.linkLabelCancel.Size = new System.Drawing.Size(40, 16);
            this.linkLabelCancel.TabIndex = 2;
            this.linkLabelCancel.TabStop = true;
            this.linkLabelCancel.Text = "Cancel";
            this.linkLabelCancel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelCancel_LinkClicked);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(183, 79);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(16, 16);
            this.pictureBox2.TabIndex = 3;
            this.pictureBox2.TabStop = false;
            // 
            // SetReminderPopup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(256, 104);
            this.Controls.Add(this.tabPanelFX1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SetReminderPopup";
            this.ShowInTaskbar = false;
            this.Text = "Remind me later";
            this.tabPanelFX1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        private void linkLabelOK_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            DialogResult = DialogResult.OK; 
        }

        private void linkLabelCancel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            DialogResult = DialogResult.Cancel; 
        }
		
	}
}

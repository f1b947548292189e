/*
 * Collects one task's target file, parameters, comment, run stage and enabled flag in a modal
 * dialog. A caller sets the public properties, shows the form, and reads the same properties back.
 * Each property reads or writes its control directly, so the values are the controls' current
 * contents rather than copies taken when OK is pressed. OK closes the form with an OK result only
 * when the target is not blank, while Cancel closes it through its preset dialog result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelbeTix
{
	/// <summary>
	/// Summary description for AddClientTaskDlg.
	/// </summary>
	public class AddClientTaskDlg : Telerik.WinControls.UI.RadForm
	{
		private System.Windows.Forms.TextBox textBoxTarget;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxParameters;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBoxComment;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.CheckBox checkBoxEnabled;
		private System.Windows.Forms.Label label5;
        private Telerik.WinControls.UI.RadButton radButtonOK;
        private Telerik.WinControls.UI.RadButton radButtonCancel;
        private Telerik.WinControls.UI.RadButton radButtonBrowse;
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private Telerik.WinControls.UI.RadDropDownList radDropDownListStage;
        private Telerik.WinControls.UI.RadPageView radPageViewTabs;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPageTask;
        private System.ComponentModel.Container components = null;

		// Constructor
		public AddClientTaskDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Selects the first designer item, "Start", so Stage has a selected item before any
            // caller sets it.
            radDropDownListStage.SelectedIndex = 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit Dispose, not on the finalizer
			// path.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public string Target
		{
			get
			{
				return textBoxTarget.Text;
			}

			set
			{
				textBoxTarget.Text = value;
			}
		}

		public string Parameters
		{
			get
			{
				return textBoxParameters.Text;
			}

			set
			{
				textBoxParameters.Text = value;
			}
		}

		public string Comments
		{
			get
			{
				return textBoxComment.Text;
			}

			set
			{
				textBoxComment.Text = value;
			}
		}

		public string Stage
		{
			get
			{
				// Returns the visible text of the chosen entry, which is "Start" or "End" from the
				// designer list.
				return radDropDownListStage.SelectedItem.Text;
			}
			set
			{
				// FindString looks up the entry by its text, so for example "End" gives index 1.
				radDropDownListStage.SelectedIndex = radDropDownListStage.FindString(value);
			}
		}

		public bool IsEnabled
		{
			get
			{
				return checkBoxEnabled.Checked;
			}

			set
			{
				checkBoxEnabled.Checked = value;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.radDropDownListStage = new Telerik.WinControls.UI.RadDropDownList();
            this.radButtonBrowse = new Telerik.WinControls.UI.RadButton();
            this.checkBoxEnabled = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxComment = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxParameters = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxTarget = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.radButtonOK = new Telerik.WinControls.UI.RadButton();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            this.radPageViewTabs = new Telerik.WinControls.UI.RadPageView();
            this.radPageViewPageTask = new Telerik.WinControls.UI.RadPageViewPage();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListStage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonBrowse)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radPageViewTabs)).BeginInit();
            this.radPageViewTabs.SuspendLayout();
            this.radPageViewPageTask.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // radDropDownListStage
            // 
            this.radDropDownListStage.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            Telerik.WinControls.UI.RadListDataItem radListDataItem4 = new Telerik.WinControls.UI.RadListDataItem();
            radListDataItem4.Selected = true;
            radListDataItem4.Text = "Start";
            radListDataItem4.TextWrap = true;
            Telerik.WinControls.UI.RadListDataItem radListDataItem5 = new Telerik.WinControls.UI.RadListDataItem();
            radListDataItem5.Text = "End";
            radListDataItem5.TextWrap = true;
            this.radDropDownListStage.Items.Add(radListDataItem4);
            this.radDropDownListStage.Items.Add(radListDataItem5);
            this.radDropDownListStage.Location = new System.Drawing.Point(82, 109);
            this.radDropDownListStage.Name = "radDropDownListStage";
            this.radDropDownListStage.Size = new System.Drawing.Size(96, 20);
            this.radDropDownListStage.TabIndex = 11;
            this.radDropDownListStage.Text = "Start";
            // 
            // radButtonBrowse
            // 
            this.radButtonBrowse.Location = new System.Drawing.Point(343, 31);
            this.radButtonBrowse.Name = "radButtonBrowse";
            this.radButtonBrowse.Size = new System.Drawing.Size(75, 27);
            this.radButtonBrowse.TabIndex = 10;
            this.radButtonBrowse.Text = "Browse";
            this.radButtonBrowse.Click += new System.EventHandler(this.radButtonBrowse_Click);
            // 
            // checkBoxEnabled
            // 
            this.checkBoxEnabled.Checked = true;
            this.checkBoxEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEnabled.Location = new System.Drawing.Point(18, 183);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.Size = new System.Drawing.Size(256, 27);
            this.checkBoxEnabled.TabIndex = 9;
            this.checkBoxEnabled.Text = "Enable this task";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(26, 107);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(55, 26);
            this.label4.TabIndex = 7;
            this.label4.Text = "Run at:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(10, 142);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 26);
            this.label3.TabIndex = 5;
            this.label3.Text = "Comment:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxComment
            // 
            this.textBoxComment.Location = new System.Drawing.Point(82, 146);
            this.textBoxComment.Name = "textBoxComment";
            this.textBoxComment.Size = new System.Drawing.Size(336, 20);
            this.textBoxComment.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 26);
            this.label2.TabIndex = 3;
            this.label2.Text = "Parameters:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxParameters
            // 
            this.textBoxParameters.Location = new System.Drawing.Point(82, 72);
            this.textBoxParameters.Name = "textBoxParameters";
            this.textBoxParameters.Size = new System.Drawing.Size(336, 20);
            this.textBoxParameters.TabIndex = 2;
            this.textBoxParameters.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(26, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 26);
            this.label1.TabIndex = 1;
            this.label1.Text = "Target:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxTarget
            // 
            this.textBoxTarget.Location = new System.Drawing.Point(82, 35);
            this.textBoxTarget.Name = "textBoxTarget";
            this.textBoxTarget.Size = new System.Drawing.Size(248, 20);
            this.textBoxTarget.TabIndex = 0;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(184, 107);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(232, 26);
            this.label5.TabIndex = 7;
            this.label5.Text = "of scheduled job.";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "All files|*.*";
            this.openFileDialog.Title = "Browse for task target";
            // 
            // radButtonOK
            // 
            this.radButtonOK.Location = new System.Drawing.Point(301, 269);
            this.radButtonOK.Name = "radButtonOK";
            this.radButtonOK.Size = new System.Drawing.Size(75, 27);
            this.radButtonOK.TabIndex = 3;
            this.radButtonOK.Text = "OK";
            this.radButtonOK.Click += new System.EventHandler(this.radButtonOK_Click);
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.radButtonCancel.Location = new System.Drawing.Point(382, 269);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 4;
            this.radButtonCancel.Text = "Cancel";
            // 
            // radPageViewTabs
            // 
            this.radPageViewTabs.Controls.Add(this.radPageViewPageTask);
            this.radPageViewTabs.Location = new System.Drawing.Point(12, 10);
            this.radPageViewTabs.Name = "radPageViewTabs";
            this.radPageViewTabs.SelectedPage = this.radPageViewPageTask;
            this.radPageViewTabs.Size = new System.Drawing.Size(452, 256);
            this.radPageViewTabs.TabIndex = 5;
            this.radPageViewTabs.Text = "radPageView1";
            ((Telerik.WinControls.UI.RadPageViewStripElement)(this.radPageViewTabs.GetChildAt(0))).StripButtons = ((Telerik.WinControls.UI.StripViewButtons)((((Telerik.WinControls.UI.StripViewButtons.BackwardButton | Telerik.WinControls.UI.StripViewButtons.ForwardButton) 
            | Telerik.WinControls.UI.StripViewButtons.UpButton) 
            | Telerik.WinControls.UI.StripViewButtons.CloseButton)));
            // 
            // radPageViewPageTask
            // 
            this.radPageViewPageTask.Controls.Add(this.radDropDownListStage);
            this.radPageViewPageTask.Controls.Add(this.label4);
            this.radPageViewPageTask.Controls.Add(this.radButtonBrowse);
            this.radPageViewPageTask.Controls.Add(this.label5);
            this.radPageViewPageTask.Controls.Add(this.checkBoxEnabled);
            this.radPageViewPageTask.Controls.Add(this.textBoxTarget);
            this.radPageViewPageTask.Controls.Add(this.label1);
            this.radPageViewPageTask.Controls.Add(this.label3);
            this.radPageViewPageTask.Controls.Add(this.textBoxParameters);
            this.radPageViewPageTask.Controls.Add(this.textBoxComment);
            this.radPageViewPageTask.Controls.Add(this.label2);
            this.radPageViewPageTask.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageTask.Name = "radPageViewPageTask";
            this.radPageViewPageTask.Size = new System.Drawing.Size(431, 208);
            this.radPageViewPageTask.Text = "Task";
            // 
            // AddClientTaskDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(476, 303);
            this.Controls.Add(this.radPageViewTabs);
            this.Controls.Add(this.radButtonCancel);
            this.Controls.Add(this.radButtonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddClientTaskDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Add/Edit Pre or Post Scheduler Task";
            this.Load += new System.EventHandler(this.AddClientTaskDlg_Load);
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListStage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonBrowse)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radPageViewTabs)).EndInit();
            this.radPageViewTabs.ResumeLayout(false);
            this.radPageViewPageTask.ResumeLayout(false);
            this.radPageViewPageTask.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        private void tabPageTask_Click(object sender, System.EventArgs e)
        {
        
        }

        private void textBox1_TextChanged(object sender, System.EventArgs e)
        {
        
        }

        private void AddClientTaskDlg_Load(object sender, System.EventArgs e)
        {
        
        }

		private void buttonBrowse_Click(object sender, System.EventArgs e)
		{
		
		}

		private void radButtonOK_Click(object sender, System.EventArgs e)
		{
			// Whitespace-only input counts as empty. The dialog stays open with no result set, so
			// the caller never gets OK without a target.
			if(textBoxTarget.Text.Trim().Length == 0) 
			{
				Telerik.WinControls.RadMessageBox.Show(this, "You must supply a valid target file.");
				return;
			}
			
			// Assigning a result on a modal form closes it and makes ShowDialog return OK.
			this.DialogResult = DialogResult.OK;
		}
		
		private void radButtonBrowse_Click(object sender, System.EventArgs e)
		{
			// Let the user browse for the target file
			if(openFileDialog.ShowDialog() == DialogResult.OK) 
			{
				// The chosen full path replaces any typed target, and cancelling the file dialog
				// leaves the target as it was.
				textBoxTarget.Text = openFileDialog.FileName;
			} 
		}
	}
}

/*
 * A dialog where the user picks a date range and any mix of error, warning and information event
 * types. Its properties read and write the checkboxes and date pickers directly, with no separate
 * state, so values set before showing appear in the controls and the user's choices are read back
 * afterwards. OK closes only when at least one type is checked; Cancel closes through its preset
 * DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace SysaRia
{
    public class EventOptionsDlg : RadForm
    {
        private DateTimePicker dateTimePickerEnd;
        private Label label1;
        private DateTimePicker dateTimePickerStart;
        private Label label2;
        private CheckBox checkBoxInfo;
        private CheckBox checkBoxWarnings;
        private CheckBox checkBoxErrors;
        private RadButton radButtonOK;
        private RadButton radButtonCancel;
        private RadPageView radPageView;
        private RadPageViewPage radPageViewPageOptions;
        private RadGroupBox radGroupBoxTypes;
        private RadGroupBox radGroupBoxDates;

        private System.ComponentModel.Container components = null;

        #region Construction
        public EventOptionsDlg()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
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
        #endregion

        #region Attributes

        public string EventTypes
        {
            get
            {
                // Names are joined in the fixed order Errors, Warnings, Information, with ", "
                // only between them. For example, Errors and Information checked gives "Errors,
                // Information"; nothing checked gives an empty string.
                string _retval="";
                if (checkBoxErrors.Checked)
                {
                    _retval+="Errors";
                }
                if (checkBoxWarnings.Checked)
                {
                    if (_retval.Length!=0)
                    {
                        _retval+=", ";
                    }
                    _retval+="Warnings";
                }
                if (checkBoxInfo.Checked)
                {
                    if (_retval.Length!=0)
                    {
                        _retval+=", ";
                    }
                    _retval+="Information";
                }

                return _retval;



            }
            set
            {
                // Each box is set by a substring search, so order and separators in the value do
                // not matter and the getter's output round-trips. A name missing from the value
                // unchecks its box.
                checkBoxInfo.Checked=(value.IndexOf("Information")!=-1);
                checkBoxWarnings.Checked=(value.IndexOf("Warnings")!=-1);
                checkBoxErrors.Checked=(value.IndexOf("Errors")!=-1);
            }
        }
        public DateTime StartDate
        {
            get
            {
                return dateTimePickerStart.Value;
            }
            set
            {
                dateTimePickerStart.Value=value;
            }
        }
        public DateTime EndDate
        {
            get
            {
                return dateTimePickerEnd.Value;
            }
            set
            {
                dateTimePickerEnd.Value=value;
            }
        }
        #endregion
        #region Methods
        private void InitializeComponent()
        {
            this.checkBoxInfo = new System.Windows.Forms.CheckBox();
            this.dateTimePickerEnd = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.dateTimePickerStart = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxWarnings = new System.Windows.Forms.CheckBox();
            this.checkBoxErrors = new System.Windows.Forms.CheckBox();
            this.radButtonOK = new Telerik.WinControls.UI.RadButton();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            this.radPageView = new Telerik.WinControls.UI.RadPageView();
            this.radPageViewPageOptions = new Telerik.WinControls.UI.RadPageViewPage();
            this.radGroupBoxTypes = new Telerik.WinControls.UI.RadGroupBox();
            this.radGroupBoxDates = new Telerik.WinControls.UI.RadGroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radPageView)).BeginInit();
            this.radPageView.SuspendLayout();
            this.radPageViewPageOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxTypes)).BeginInit();
            this.radGroupBoxTypes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxDates)).BeginInit();
            this.radGroupBoxDates.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxInfo
            // 
            this.checkBoxInfo.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxInfo.Location = new System.Drawing.Point(32, 23);
            this.checkBoxInfo.Name = "checkBoxInfo";
            this.checkBoxInfo.Size = new System.Drawing.Size(104, 28);
            this.checkBoxInfo.TabIndex = 9;
            this.checkBoxInfo.Text = "Information";
            this.checkBoxInfo.UseVisualStyleBackColor = false;
            // 
            // dateTimePickerEnd
            // 
            this.dateTimePickerEnd.Location = new System.Drawing.Point(205, 70);
            this.dateTimePickerEnd.Name = "dateTimePickerEnd";
            this.dateTimePickerEnd.Size = new System.Drawing.Size(200, 20);
            this.dateTimePickerEnd.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(13, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(184, 26);
            this.label1.TabIndex = 5;
            this.label1.Text = "Show events occuring between";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dateTimePickerStart
            // 
            this.dateTimePickerStart.Location = new System.Drawing.Point(205, 33);
            this.dateTimePickerStart.Name = "dateTimePickerStart";
            this.dateTimePickerStart.Size = new System.Drawing.Size(200, 20);
            this.dateTimePickerStart.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(29, 67);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(168, 26);
            this.label2.TabIndex = 4;
            this.label2.Text = "and";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkBoxWarnings
            // 
            this.checkBoxWarnings.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxWarnings.Location = new System.Drawing.Point(32, 51);
            this.checkBoxWarnings.Name = "checkBoxWarnings";
            this.checkBoxWarnings.Size = new System.Drawing.Size(104, 28);
            this.checkBoxWarnings.TabIndex = 9;
            this.checkBoxWarnings.Text = "Warnings";
            this.checkBoxWarnings.UseVisualStyleBackColor = false;
            // 
            // checkBoxErrors
            // 
            this.checkBoxErrors.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxErrors.Location = new System.Drawing.Point(32, 79);
            this.checkBoxErrors.Name = "checkBoxErrors";
            this.checkBoxErrors.Size = new System.Drawing.Size(104, 28);
            this.checkBoxErrors.TabIndex = 9;
            this.checkBoxErrors.Text = "Errors";
            this.checkBoxErrors.UseVisualStyleBackColor = false;
            // 
            // radButtonOK
            // 
            this.radButtonOK.Location = new System.Drawing.Point(329, 319);
            this.radButtonOK.Name = "radButtonOK";
            this.radButtonOK.Size = new System.Drawing.Size(75, 27);
            this.radButtonOK.TabIndex = 3;
            this.radButtonOK.Text = "OK";
            this.radButtonOK.Click += new System.EventHandler(this.radButtonOK_Click);
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.Location = new System.Drawing.Point(410, 319);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 4;
            this.radButtonCancel.Text = "Cancel";
            this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // radPageView
            // 
            this.radPageView.Controls.Add(this.radPageViewPageOptions);
            this.radPageView.Location = new System.Drawing.Point(12, 6);
            this.radPageView.Name = "radPageView";
            this.radPageView.SelectedPage = this.radPageViewPageOptions;
            this.radPageView.Size = new System.Drawing.Size(483, 307);
            this.radPageView.TabIndex = 5;
            this.radPageView.Text = "radPageView";
            ((Telerik.WinControls.UI.RadPageViewStripElement)this.radPageView.GetChildAt(0)).StripButtons = Telerik.WinControls.UI.StripViewButtons.None;
            // 
            // radPageViewPageOptions
            // 
            this.radPageViewPageOptions.Controls.Add(this.radGroupBoxTypes);
            this.radPageViewPageOptions.Controls.Add(this.radGroupBoxDates);
            this.radPageViewPageOptions.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageOptions.Name = "radPageViewPageOptions";
            this.radPageViewPageOptions.Size = new System.Drawing.Size(462, 259);
            this.radPageViewPageOptions.Text = "Options";
            // 
            // radGroupBoxTypes
            // 
            this.radGroupBoxTypes.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBoxTypes.BackColor = System.Drawing.Color.Transparent;
            this.radGroupBoxTypes.Controls.Add(this.checkBoxInfo);
            this.radGroupBoxTypes.Controls.Add(this.checkBoxWarnings);
            this.radGroupBoxTypes.Controls.Add(this.checkBoxErrors);
            this.radGroupBoxTypes.GroupBoxStyle = Telerik.WinControls.UI.RadGroupBoxStyle.Office;
            this.radGroupBoxTypes.HeaderText = "Types";
            this.radGroupBoxTypes.Location = new System.Drawing.Point(16, 136);
            this.radGroupBoxTypes.Name = "radGroupBoxTypes";
            this.radGroupBoxTypes.Padding = new System.Windows.Forms.Padding(10, 20, 10, 10);
            // 
            // 
            // 
            this.radGroupBoxTypes.RootElement.Padding = new System.Windows.Forms.Padding(10, 20, 10, 10);
            this.radGroupBoxTypes.Size = new System.Drawing.Size(432, 113);
            this.radGroupBoxTypes.TabIndex = 13;
            this.radGroupBoxTypes.Text = "Types";
            // 
            // radGroupBoxDates
            // 
            this.radGroupBoxDates.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBoxDates.BackColor = System.Drawing.Color.Transparent;
            this.radGroupBoxDates.Controls.Add(this.dateTimePickerEnd);
            this.radGroupBoxDates.Controls.Add(this.label1);
            this.radGroupBoxDates.Controls.Add(this.label2);
            this.radGroupBoxDates.Controls.Add(this.dateTimePickerStart);
            this.radGroupBoxDates.GroupBoxStyle = Telerik.WinControls.UI.RadGroupBoxStyle.Office;
            this.radGroupBoxDates.HeaderText = "Dates";
            this.radGroupBoxDates.Location = new System.Drawing.Point(16, 13);
            this.radGroupBoxDates.Name = "radGroupBoxDates";
            this.radGroupBoxDates.Padding = new System.Windows.Forms.Padding(10, 20, 10, 10);
            // 
            // 
            // 
            this.radGroupBoxDates.RootElement.Padding = new System.Windows.Forms.Padding(10, 20, 10, 10);
            this.radGroupBoxDates.Size = new System.Drawing.Size(432, 108);
            this.radGroupBoxDates.TabIndex = 12;
            this.radGroupBoxDates.Text = "Dates";
            // 
            // EventOptionsDlg
            // 
            this.AcceptButton=this.radButtonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.CancelButton=this.radButtonCancel;
            this.ClientSize = new System.Drawing.Size(506, 354);
            this.ControlBox = false;
            this.Controls.Add(this.radPageView);
            this.Controls.Add(this.radButtonCancel);
            this.Controls.Add(this.radButtonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EventOptionsDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.Text = "Event Options";
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radPageView)).EndInit();
            this.radPageView.ResumeLayout(false);
            this.radPageViewPageOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxTypes)).EndInit();
            this.radGroupBoxTypes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxDates)).EndInit();
            this.radGroupBoxDates.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        private void button2_Click(object sender, System.EventArgs e)
        {
        
        }

        private void tabPageDates_Click(object sender, System.EventArgs e)
        {
        
        }

        private void radButtonOK_Click(object sender, System.EventArgs e)
        {
            // Returning here leaves DialogResult unset, so the form stays open. An accepted dialog
            // therefore always yields a non-empty EventTypes.
            if (!(checkBoxInfo.Checked||checkBoxWarnings.Checked||checkBoxErrors.Checked))
            {
                RadMessageBox.Show(this,"You must select at least 1 event type.");
                return;
            }            
            // Setting DialogResult closes a form shown with ShowDialog.
            DialogResult = DialogResult.OK;
        }
        #endregion
    }
}

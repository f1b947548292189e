/*
 * Shows the details of one event in a dialog, read from an XML document by the ID stored in the
 * Tag of the item selected in a list view owned elsewhere. The caller must set XmlDoc and
 * XmlNamespaceMgr before ListView, because the ListView setter at once calls UpdateData, which
 * queries the document using the "x" prefix from the namespace manager. The Up and Down buttons
 * move the list view's selection by one item and call UpdateData again, so the dialog and the list
 * stay in step.
 */
using Telerik.WinControls.UI;
using System;
using System.Windows.Forms;
using Telerik.WinControls;
using System.Diagnostics;
using System.Xml;

namespace SysaRia
{
    public class EventDetailsDlg : RadForm
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelDateTime;
        private System.Windows.Forms.Label labelType;
        private System.Windows.Forms.Label labelSummary;
        private System.Windows.Forms.Label labelComputer;
        private System.Windows.Forms.Label labelCode;
        private System.ComponentModel.Container components = null;

        private RadListView m_listViewReports;
        /// <summary>
        /// Maps the numeric lLevel value to a display name by index, so valid levels are 0 to 5;
        /// for example a level of 3 shows "Warning", and 4 or 5 show "Error".
        /// </summary>
        string[] m_ErrorLevels = {"Information", "Information", "Information", 
            "Warning", "Error", "Error"};

        XmlDocument m_doc;
        XmlNamespaceManager m_nsmgr;

        public EventDetailsDlg()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        public RadListView ListView
        {
            set
            {
                // Setting the list view fills the labels immediately, so the document and
                // namespace manager must already be set.
                m_listViewReports = value;

                UpdateData();
            }
        }

        public XmlDocument XmlDoc
        {
            set
            {
                m_doc = value;
            }
        }

        public XmlNamespaceManager XmlNamespaceMgr
        {
            set
            {
                m_nsmgr = value;
            }
        }

        private void UpdateData()
        {
            try
            {
                // With no selection, or more than one selected item, the labels keep their earlier
                // text.
                if (m_listViewReports.SelectedItems.Count == 1)
                {
                    // The Tag must hold a boxed int; any other value throws an invalid cast, which
                    // the catch below only traces.
                    int eventID = (int)m_listViewReports.SelectedItems[0].Tag;

                    // For an ID of 42 this builds x:event[x:lID='42'], which matches the event
                    // child of the root whose lID element has that text.
                    string szXPath = "x:event[x:lID='" + eventID + "']";

                    XmlNode root = m_doc.DocumentElement;

                    // Find event that we want
                    XmlNode node = root.SelectSingleNode(szXPath, m_nsmgr);

                    if (node != null)
                    {
                        XmlNode childNode = node.SelectSingleNode("x:lDateCreated", m_nsmgr);
			            // The creation time must match the pattern exactly, with a literal T
			            // between date and time and no fraction or offset, or ParseExact throws
			            // and none of the later labels are updated.
			            DateTime dateCreated = DateTime.ParseExact(childNode.InnerText, "yyyy-MM-ddTHH:mm:ss", null);
                        labelDateTime.Text = dateCreated.ToShortDateString() + " " +
                            dateCreated.ToShortTimeString();

                        childNode = node.SelectSingleNode("x:lErrorNumber", m_nsmgr);
                        labelCode.Text = childNode.InnerText;

                        childNode = node.SelectSingleNode("x:lLevel", m_nsmgr);
                        // A level outside 0 to 5 throws an index error that the catch below
                        // handles, so the summary, computer and body keep the previous event's
                        // text.
                        labelType.Text = m_ErrorLevels[Convert.ToInt32(childNode.InnerText)];

                        childNode = node.SelectSingleNode("x:lTitle", m_nsmgr);
                        labelSummary.Text = childNode.InnerText;

                        childNode = node.SelectSingleNode("x:oName", m_nsmgr);
                        labelComputer.Text = childNode.InnerText;

                        childNode = node.SelectSingleNode("x:lBody", m_nsmgr);
                        radTextBoxDetail.Text = childNode.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing child element, is only written to trace output,
                // so the dialog stays open with partly stale text.
                Trace.WriteLine(ex.ToString());
            }
        }

        #region Windows Form Designer generated code
        
        private Telerik.WinControls.UI.RadButton radButtonClose;
        private Telerik.WinControls.UI.RadButton radButtonUp;
        private Telerik.WinControls.UI.RadButton radButtonDown;
        private Telerik.WinControls.UI.RadTextBox radTextBoxDetail;
        private Telerik.WinControls.UI.RadGroupBox radGroupBoxDetails;
        private Telerik.WinControls.UI.RadPageView radPageView1;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPageEvent;
        private Telerik.WinControls.UI.RadGroupBox radGroupBoxText;
        
        private void InitializeComponent()
        {
            this.radTextBoxDetail = new Telerik.WinControls.UI.RadTextBox();
            this.labelType = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelDateTime = new System.Windows.Forms.Label();
            this.labelCode = new System.Windows.Forms.Label();
            this.labelComputer = new System.Windows.Forms.Label();
            this.labelSummary = new System.Windows.Forms.Label();
            this.radButtonClose = new Telerik.WinControls.UI.RadButton();
            this.radButtonUp = new Telerik.WinControls.UI.RadButton();
            this.radButtonDown = new Telerik.WinControls.UI.RadButton();
            this.radGroupBoxDetails = new Telerik.WinControls.UI.RadGroupBox();
            this.radPageView1 = new Telerik.WinControls.UI.RadPageView();
            this.radPageViewPageEvent = new Telerik.WinControls.UI.RadPageViewPage();
            this.radGroupBoxText = new Telerik.WinControls.UI.RadGroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.radTextBoxDetail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonUp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxDetails)).BeginInit();
            this.radGroupBoxDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radPageView1)).BeginInit();
            this.radPageView1.SuspendLayout();
            this.radPageViewPageEvent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxText)).BeginInit();
            this.radGroupBoxText.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // radTextBoxDetail
            // 
            this.radTextBoxDetail.AutoSize = false;
            this.radTextBoxDetail.Location = new System.Drawing.Point(5, 24);
            this.radTextBoxDetail.Multiline = true;
            this.radTextBoxDetail.Name = "radTextBoxDetail";
            this.radTextBoxDetail.ReadOnly = true;
            this.radTextBoxDetail.Size = new System.Drawing.Size(330, 146);
            this.radTextBoxDetail.TabIndex = 9;
            this.radTextBoxDetail.TabStop = false;
            // 
            // labelType
            // 
            this.labelType.BackColor = System.Drawing.Color.Transparent;
            this.labelType.Location = new System.Drawing.Point(86, 98);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(104, 21);
            this.labelType.TabIndex = 2;
            this.labelType.Text = "label7";
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Location = new System.Drawing.Point(12, 129);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 22);
            this.label5.TabIndex = 0;
            this.label5.Text = "Source:";
            this.label5.UseMnemonic = false;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Location = new System.Drawing.Point(198, 98);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 21);
            this.label4.TabIndex = 0;
            this.label4.Text = "Code:";
            this.label4.UseMnemonic = false;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(12, 66);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 21);
            this.label3.TabIndex = 0;
            this.label3.Text = "Computer:";
            this.label3.UseMnemonic = false;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Location = new System.Drawing.Point(12, 98);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 21);
            this.label2.TabIndex = 0;
            this.label2.Text = "Type:";
            this.label2.UseMnemonic = false;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(12, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 22);
            this.label1.TabIndex = 0;
            this.label1.Text = "Date & Time:";
            this.label1.UseMnemonic = false;
            // 
            // labelDateTime
            // 
            this.labelDateTime.BackColor = System.Drawing.Color.Transparent;
            this.labelDateTime.Location = new System.Drawing.Point(86, 33);
            this.labelDateTime.Name = "labelDateTime";
            this.labelDateTime.Size = new System.Drawing.Size(235, 22);
            this.labelDateTime.TabIndex = 2;
            this.labelDateTime.Text = "label7";
            // 
            // labelCode
            // 
            this.labelCode.BackColor = System.Drawing.Color.Transparent;
            this.labelCode.Location = new System.Drawing.Point(254, 98);
            this.labelCode.Name = "labelCode";
            this.labelCode.Size = new System.Drawing.Size(67, 21);
            this.labelCode.TabIndex = 2;
            this.labelCode.Text = "label7";
            // 
            // labelComputer
            // 
            this.labelComputer.BackColor = System.Drawing.Color.Transparent;
            this.labelComputer.Location = new System.Drawing.Point(86, 66);
            this.labelComputer.Name = "labelComputer";
            this.labelComputer.Size = new System.Drawing.Size(236, 21);
            this.labelComputer.TabIndex = 2;
            this.labelComputer.Text = "label7";
            // 
            // labelSummary
            // 
            this.labelSummary.BackColor = System.Drawing.Color.Transparent;
            this.labelSummary.Location = new System.Drawing.Point(86, 129);
            this.labelSummary.Name = "labelSummary";
            this.labelSummary.Size = new System.Drawing.Size(235, 22);
            this.labelSummary.TabIndex = 2;
            this.labelSummary.Text = "label7";
            // 
            // radButtonClose
            // 
            this.radButtonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.radButtonClose.Location = new System.Drawing.Point(315, 440);
            this.radButtonClose.Name = "radButtonClose";
            this.radButtonClose.Size = new System.Drawing.Size(75, 27);
            this.radButtonClose.TabIndex = 1;
            this.radButtonClose.Text = "Close";
            // 
            // radButtonUp
            // 
            this.radButtonUp.Location = new System.Drawing.Point(153, 440);
            this.radButtonUp.Name = "radButtonUp";
            this.radButtonUp.Size = new System.Drawing.Size(75, 27);
            this.radButtonUp.TabIndex = 6;
            this.radButtonUp.Text = "Up";
            this.radButtonUp.Click += new System.EventHandler(this.radButtonUp_Click);
            // 
            // radButtonDown
            // 
            this.radButtonDown.Location = new System.Drawing.Point(234, 440);
            this.radButtonDown.Name = "radButtonDown";
            this.radButtonDown.Size = new System.Drawing.Size(75, 27);
            this.radButtonDown.TabIndex = 7;
            this.radButtonDown.Text = "Down";
            this.radButtonDown.Click += new System.EventHandler(this.radButtonDown_Click);
            // 
            // radGroupBoxDetails
            // 
            this.radGroupBoxDetails.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBoxDetails.BackColor = System.Drawing.Color.Transparent;
            this.radGroupBoxDetails.Controls.Add(this.labelType);
            this.radGroupBoxDetails.Controls.Add(this.labelDateTime);
            this.radGroupBoxDetails.Controls.Add(this.label5);
            this.radGroupBoxDetails.Controls.Add(this.labelSummary);
            this.radGroupBoxDetails.Controls.Add(this.label4);
            this.radGroupBoxDetails.Controls.Add(this.labelComputer);
            this.radGroupBoxDetails.Controls.Add(this.label3);
            this.radGroupBoxDetails.Controls.Add(this.labelCode);
            this.radGroupBoxDetails.Controls.Add(this.label2);
            this.radGroupBoxDetails.Controls.Add(this.label1);
            this.radGroupBoxDetails.GroupBoxStyle = Telerik.WinControls.UI.RadGroupBoxStyle.Office;
            this.radGroupBoxDetails.HeaderText = "Details";
            this.radGroupBoxDetails.Location = new System.Drawing.Point(14, 14);
            this.radGroupBoxDetails.Name = "radGroupBoxDetails";
            this.radGroupBoxDetails.RootElement.Padding = new System.Windows.Forms.Padding(2, 18, 2, 2);
            this.radGroupBoxDetails.Size = new System.Drawing.Size(340, 161);
            this.radGroupBoxDetails.TabIndex = 8;
            this.radGroupBoxDetails.Text = "Details";
            // 
            // radPageView1
            // 
            this.radPageView1.Controls.Add(this.radPageViewPageEvent);
            this.radPageView1.Location = new System.Drawing.Point(12, 14);
            this.radPageView1.Name = "radPageView1";
            this.radPageView1.SelectedPage = this.radPageViewPageEvent;
            this.radPageView1.Size = new System.Drawing.Size(378, 417);
            this.radPageView1.TabIndex = 9;
            this.radPageView1.Text = "radPageView1";
            ((Telerik.WinControls.UI.RadPageViewStripElement)(this.radPageView1.GetChildAt(0))).StripButtons = Telerik.WinControls.UI.StripViewButtons.None;
            // 
            // radPageViewPageEvent
            // 
            this.radPageViewPageEvent.Controls.Add(this.radGroupBoxText);
            this.radPageViewPageEvent.Controls.Add(this.radGroupBoxDetails);
            this.radPageViewPageEvent.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageEvent.Name = "radPageViewPageEvent";
            this.radPageViewPageEvent.Size = new System.Drawing.Size(357, 369);
            this.radPageViewPageEvent.Text = "Event";
            // 
            // radGroupBoxText
            // 
            this.radGroupBoxText.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBoxText.BackColor = System.Drawing.Color.Transparent;
            this.radGroupBoxText.Controls.Add(this.radTextBoxDetail);
            this.radGroupBoxText.GroupBoxStyle = Telerik.WinControls.UI.RadGroupBoxStyle.Office;
            this.radGroupBoxText.HeaderText = "Text";
            this.radGroupBoxText.Location = new System.Drawing.Point(14, 192);
            this.radGroupBoxText.Name = "radGroupBoxText";
            this.radGroupBoxText.RootElement.Padding = new System.Windows.Forms.Padding(2, 18, 2, 2);
            this.radGroupBoxText.Size = new System.Drawing.Size(340, 175);
            this.radGroupBoxText.TabIndex = 9;
            this.radGroupBoxText.Text = "Text";
            // 
            // EventDetailsDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(402, 478);
            this.Controls.Add(this.radPageView1);
            this.Controls.Add(this.radButtonDown);
            this.Controls.Add(this.radButtonUp);
            this.Controls.Add(this.radButtonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventDetailsDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.Text = "Event Details";
            ((System.ComponentModel.ISupportInitialize)(this.radTextBoxDetail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonUp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxDetails)).EndInit();
            this.radGroupBoxDetails.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radPageView1)).EndInit();
            this.radPageView1.ResumeLayout(false);
            this.radPageViewPageEvent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxText)).EndInit();
            this.radGroupBoxText.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void buttonNext_Click(object sender, System.EventArgs e)
        {
        }

        private void buttonPrevious_Click(object sender, System.EventArgs e)
        {
        }

        private void tabPanelFX2_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
        }

        private void radButtonUp_Click(object sender, System.EventArgs e)
        {
            // Show previous item
            if (m_listViewReports.SelectedIndex != -11)
            {
                int index = m_listViewReports.SelectedIndex;

                index--;

                // At the first item the index becomes -1, so the selection and labels stay as they
                // are.
                if (index > -1)
                {
                    // Select the previous item
                    m_listViewReports.SelectedItem = m_listViewReports.Items[index];

                    UpdateData();
                }
            }
        }

        private void radButtonDown_Click(object sender, System.EventArgs e)
        {
            if (m_listViewReports.SelectedIndex != -1)
            {
                int index = m_listViewReports.SelectedIndex;

                index++;

                // At the last of five items the index becomes 5, which is not less than the count,
                // so nothing changes.
                if (index < m_listViewReports.Items.Count)
                {
                    // Select the next item
                    m_listViewReports.SelectedItem = m_listViewReports.Items[index];

                    // This dialog handles no selection event of the list view, so the labels are
                    // refreshed here explicitly after the selection moves.
                    UpdateData();
                }
            }
        }
    }
}

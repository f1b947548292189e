/*
 * A modal dialog that lists client tasks in a five-column ListView (Enabled, Stage, Target,
 * Parameters, Comment) and lets the user add, edit and delete them. The ListView rows are the only
 * store of the tasks while it is open. SetClientTasks fills the rows from ClientTask objects
 * before showing, and GetClientTasks rebuilds new ClientTask objects from the row text after OK.
 * Both depend on that fixed sub-item order. Add and Edit open AddClientTaskDlg and copy its string
 * properties into or out of a row. The last column is resized on load and on every resize.
 */
using System;
using System.Drawing;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using System.Windows.Forms;
using System.Collections;

namespace WelbeTix
{
    public class ClientTasksDlg : RadForm
    {
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Panel panelMiddle;
        private System.Windows.Forms.ColumnHeader columnHeaderStage;
        private System.Windows.Forms.ColumnHeader columnHeaderTarget;
        private System.Windows.Forms.ColumnHeader columnHeaderParameters;
        private System.Windows.Forms.ColumnHeader columnHeaderComment;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ImageList imageList;
        private Telerik.WinControls.UI.RadButton radButtonOK;
        private Telerik.WinControls.UI.RadButton radButtonCancel;
        private System.Windows.Forms.Panel panel2;
        private Telerik.WinControls.UI.RadButton radButtonAdd;
        private Telerik.WinControls.UI.RadButton radButtonDelete;
        private Telerik.WinControls.UI.RadButton radButtonEdit;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ColumnHeader columnHeaderEnabled;
        private System.ComponentModel.IContainer components;

        public ClientTasksDlg()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds a fresh list from the visible rows in display order. Tasks handed in through
        /// SetClientTasks are not returned; each is recreated from its cell text, so an empty list
        /// view yields an empty list.
        /// </summary>
        public void GetClientTasks(out System.Collections.ArrayList alClientTasks)
        {
            alClientTasks = new System.Collections.ArrayList();


            foreach (System.Windows.Forms.ListViewItem li in this.listView.Items)
            {
                ClientTask clientTask = new ClientTask();

                // Case-insensitive match against "True", the text Boolean.ToString writes; any
                // other text reads as disabled.
                clientTask.m_bEnabled = String.Compare(li.SubItems[0].Text, "True", true) == 0 ? true : false;
                // Only "Start" in any case maps to Start; every other stage text, including an
                // empty one, becomes End.
                clientTask.m_ClientTaskStage = (String.Compare(li.SubItems[1].Text, "Start", true) == 0 ? ClientTask.ClientTaskStage.Start : ClientTask.ClientTaskStage.End); 
                clientTask.m_szTarget = li.SubItems[2].Text;
                clientTask.m_szParameters = li.SubItems[3].Text;
                clientTask.m_szComment = li.SubItems[4].Text;
                                                
                alClientTasks.Add(clientTask);
            }            
        }

        /// <summary>
        /// Clears the existing rows first, so calling it twice replaces the rows rather than
        /// appending to them. The enum and bool are stored as their ToString text so that
        /// GetClientTasks can parse them back.
        /// </summary>
        public void SetClientTasks(System.Collections.ArrayList alClientTasks)
        {
            listView.Items.Clear();
            String[] asz = new String[5];

            foreach (ClientTask task in alClientTasks)
            {
                asz[0] = task.m_bEnabled.ToString();
                asz[1] = task.m_ClientTaskStage.ToString();
                asz[2] = task.m_szTarget;
                asz[3] = task.m_szParameters;
                asz[4] = task.m_szComment;
                
                ListViewItem li = new ListViewItem(asz, 0);
                listView.Items.Add(li);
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
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radButtonOK = new Telerik.WinControls.UI.RadButton();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            this.panelTop = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.radButtonAdd = new Telerik.WinControls.UI.RadButton();
            this.radButtonDelete = new Telerik.WinControls.UI.RadButton();
            this.radButtonEdit = new Telerik.WinControls.UI.RadButton();
            this.panelMiddle = new System.Windows.Forms.Panel();
            this.listView = new System.Windows.Forms.ListView();
            this.columnHeaderEnabled = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStage = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderTarget = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderParameters = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderComment = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.panelBottom.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            this.panelTop.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonAdd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonDelete)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonEdit)).BeginInit();
            this.panelMiddle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.panel1);
            this.panelBottom.Dock = DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 265);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(600, 46);
            this.panelBottom.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.radButtonOK);
            this.panel1.Controls.Add(this.radButtonCancel);
            this.panel1.Dock = DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(280, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(320, 46);
            this.panel1.TabIndex = 2;
            // 
            // radButtonOK
            // 
            this.radButtonOK.Location = new System.Drawing.Point(151, 9);
            this.radButtonOK.Name = "radButtonOK";
            this.radButtonOK.Size = new System.Drawing.Size(75, 27);
            this.radButtonOK.TabIndex = 1;
            this.radButtonOK.Text = "OK";
            this.radButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.Location = new System.Drawing.Point(232, 9);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 0;
            this.radButtonCancel.Text = "Cancel";
            this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.panel2);
            this.panelTop.Dock = DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(600, 46);
            this.panelTop.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.radButtonAdd);
            this.panel2.Controls.Add(this.radButtonDelete);
            this.panel2.Controls.Add(this.radButtonEdit);
            this.panel2.Dock = DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(238, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(362, 46);
            this.panel2.TabIndex = 2;
            // 
            // radButtonAdd
            // 
            this.radButtonAdd.Location = new System.Drawing.Point(276, 12);
            this.radButtonAdd.Name = "radButtonAdd";
            this.radButtonAdd.Size = new System.Drawing.Size(75, 27);
            this.radButtonAdd.TabIndex = 4;
            this.radButtonAdd.Text = "Add Task";
            this.radButtonAdd.Click += new System.EventHandler(this.radButtonAdd_Click);
            // 
            // radButtonDelete
            // 
            this.radButtonDelete.Enabled = false;
            this.radButtonDelete.Location = new System.Drawing.Point(195, 12);
            this.radButtonDelete.Name = "radButtonDelete";
            this.radButtonDelete.Size = new System.Drawing.Size(75, 27);
            this.radButtonDelete.TabIndex = 3;
            this.radButtonDelete.Text = "Delete Task";
            this.radButtonDelete.Click += new System.EventHandler(this.radButtonDelete_Click);
            // 
            // radButtonEdit
            // 
            this.radButtonEdit.Enabled = false;
            this.radButtonEdit.Location = new System.Drawing.Point(114, 12);
            this.radButtonEdit.Name = "radButtonEdit";
            this.radButtonEdit.Size = new System.Drawing.Size(75, 27);
            this.radButtonEdit.TabIndex = 2;
            this.radButtonEdit.Text = "Edit Task";
            this.radButtonEdit.Click += new System.EventHandler(this.radButtonEdit_Click);
            // 
            // panelMiddle
            // 
            this.panelMiddle.Controls.Add(this.listView);
            this.panelMiddle.Dock = DockStyle.Fill;
            this.panelMiddle.Location = new System.Drawing.Point(0, 46);
            this.panelMiddle.Name = "panelMiddle";
            this.panelMiddle.Size = new System.Drawing.Size(600, 219);
            this.panelMiddle.TabIndex = 2;
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.columnHeaderEnabled,
                                                                                    this.columnHeaderStage,
                                                                                    this.columnHeaderTarget,
                                                                                    this.columnHeaderParameters,
                                                                                    this.columnHeaderComment});
            this.listView.Dock = DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HideSelection = false;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(600, 219);
            this.listView.SmallImageList = this.imageList;
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            this.listView.DoubleClick += new System.EventHandler(this.listView_DoubleClick);
            // 
            // columnHeaderEnabled
            // 
            this.columnHeaderEnabled.Text = "Enabled";
            // 
            // columnHeaderStage
            // 
            this.columnHeaderStage.Text = "Stage";
            // 
            // columnHeaderTarget
            // 
            this.columnHeaderTarget.Text = "Target (Exe)";
            this.columnHeaderTarget.Width = 185;
            // 
            // columnHeaderParameters
            // 
            this.columnHeaderParameters.Text = "Parameters";
            this.columnHeaderParameters.Width = 150;
            //
            // columnHeaderComment
            // 
            this.columnHeaderComment.Text = "Comment";
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ClientTasksDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(600, 311);
            this.Controls.Add(this.panelMiddle);
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.panelBottom);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 231);
            this.Name = "ClientTasksDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Pre && Post Scheduler Tasks";
            this.Load += new System.EventHandler(this.ClientTasksDlg_Load);
            this.Resize += new System.EventHandler(this.ClientTasksDlg_Resize);
            this.panelBottom.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            this.panelTop.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonAdd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonDelete)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonEdit)).EndInit();
            this.panelMiddle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        private void listView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
        }

        /// <summary>
        /// Acts only when exactly one row is selected. The row's five cells are loaded into the
        /// edit dialog, and they are written back only if the user confirms with OK.
        /// </summary>
        private void EditTask()
        {
            if (listView.SelectedItems.Count != 1)
            {
                return;
            }
            AddClientTaskDlg d = new AddClientTaskDlg();             
            System.Windows.Forms.ListViewItem li = listView.SelectedItems[0];

            d.IsEnabled = String.Compare(li.SubItems[0].Text, "True", true) == 0 ? true : false;
            d.Stage = li.SubItems[1].Text;
            d.Target = li.SubItems[2].Text;
            d.Parameters = li.SubItems[3].Text;
            d.Comments = li.SubItems[4].Text;

            // On Cancel the row keeps its old text, and the dialog is disposed either way.
            if (d.ShowDialog(this) == DialogResult.OK)
            {
                li.SubItems[0].Text = d.IsEnabled.ToString();
                li.SubItems[1].Text = d.Stage;
                li.SubItems[2].Text = d.Target;
                li.SubItems[3].Text = d.Parameters;
                li.SubItems[4].Text = d.Comments;
            }

            d.Dispose();            
        }

        private void listView_DoubleClick(object sender, System.EventArgs e)
        {
            EditTask();
        }

        private void buttonAddTask_Click(object sender, System.EventArgs e)
        {
        }

        private void buttonDeleteTask_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Edit and Delete are enabled only while a row is selected; they start disabled in the
        /// designer code.
        /// </summary>
        private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (listView.SelectedItems.Count == 0)
            {
                this.radButtonEdit.Enabled = this.radButtonDelete.Enabled = false;
                return;
            }

            this.radButtonEdit.Enabled = this.radButtonDelete.Enabled = true;

        }

        /// <summary>
        /// Sums the widths of every column except the last and gives the last one what remains of
        /// the list width less 30 pixels. For example, with a 600-pixel list and columns of 60, 60,
        /// 185 and 150, the sum is 455, so the Comment column gets 600 − 455 − 30 = 115.
        /// </summary>
        private void AutoFitColumns(System.Windows.Forms.ListView listView)
        {
            //The last column takes up the width left over by the others
            int w = 0;
            int i;

            for (i=0; i != listView.Columns.Count - 1; i++)
            {
                w += listView.Columns[i].Width;
            }

            int wLast = listView.Width - w - 30;

            // The last column never gets narrower than 100 pixels, even when the form is shrunk.
            if (wLast < 100)
            {
                wLast = 100;
            }

            listView.Columns[listView.Columns.Count - 1].Width = wLast;
        }

        private void ClientTasksDlg_Resize(object sender, System.EventArgs e)
        {
            AutoFitColumns(listView);
        }

        private void buttonEdit_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Runs once, after layout, so that the first display already fits the dialog width.
        /// </summary>
        private void ClientTasksDlg_Load(object sender, System.EventArgs e)
        {
            AutoFitColumns(listView);
        }

        private void radButtonEdit_Click(object sender, System.EventArgs e)
        {
            EditTask();
        }

        /// <summary>
        /// Asks before deleting, with No as the default button, so pressing Enter keeps the task.
        /// </summary>
        private void radButtonDelete_Click(object sender, System.EventArgs e)
        {
            if (listView.SelectedItems.Count != 1)
            {
                return;
            }

            if (RadMessageBox.Show(this, "Are you sure you wish to delete the selected task?", "Confirm Task Delete", MessageBoxButtons.YesNo, RadMessageIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }

            listView.SelectedItems[0].Remove();


        }

        /// <summary>
        /// The new row is appended only on OK, with the stage and enabled text exactly as the add
        /// dialog returns them.
        /// </summary>
        private void radButtonAdd_Click(object sender, System.EventArgs e)
        {
            AddClientTaskDlg d = new AddClientTaskDlg();
            d.StartPosition = FormStartPosition.CenterParent;

            if (d.ShowDialog(this) == DialogResult.OK)
            {
                String[] asz = new String[5];

                asz[0] = d.IsEnabled.ToString();
                asz[1] = d.Stage;
                asz[2] = d.Target;
                asz[3] = d.Parameters;
                asz[4] = d.Comments;

                ListViewItem li = new ListViewItem(asz, 0);
                listView.Items.Add(li);
            }

            d.Dispose();
         }
    }
}

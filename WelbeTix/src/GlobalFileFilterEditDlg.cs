/*
 * Edits a list of file extensions together with whether those files are included or excluded,
 * using a Telerik list view and a two-entry drop-down. SetGlobalFilters fills both controls from
 * the caller's list and FilterOp. GetGlobalFilters reads them back into a new ArrayList along with
 * the operation held in m_GlobalFileFilterOp. The Add button asks for one extension through
 * FileFilterDlg and stores it normalized, and the Remove button deletes the selected entry. OK and
 * Cancel close the dialog through their preset DialogResult values.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using Telerik.WinControls;               
using Telerik.WinControls.UI;

namespace WelbeTix
{
    public class GlobalFileFilterEditDlg : RadForm
    {
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.Container components = null;
        private RadButton radButtonOK;
        private RadButton radButtonCancel;
        private RadButton radButtonAddFileFilter;
        private RadButton radButtonRemoveFileFilter;
        private RadListView radListViewGlobalFileFilters;
        private RadDropDownList radDropDownListGlobalFileFiltersOp;
        /// <summary>
        /// Kept in step with the drop-down by its SelectedIndexChanged handler, so GetGlobalFilters
        /// does not read the control itself.
        /// </summary>
        private WatchedFolder.FilterOp m_GlobalFileFilterOp;

        public GlobalFileFilterEditDlg()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GlobalFileFilterEditDlg));
            this.label1 = new System.Windows.Forms.Label();
            this.radButtonOK = new Telerik.WinControls.UI.RadButton();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            this.radButtonAddFileFilter = new Telerik.WinControls.UI.RadButton();
            this.radButtonRemoveFileFilter = new Telerik.WinControls.UI.RadButton();
            this.radListViewGlobalFileFilters = new Telerik.WinControls.UI.RadListView();
            this.radDropDownListGlobalFileFiltersOp = new Telerik.WinControls.UI.RadDropDownList();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonAddFileFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonRemoveFileFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radListViewGlobalFileFilters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListGlobalFileFiltersOp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(475, 70);
            this.label1.TabIndex = 15;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // radButtonOK
            // 
            this.radButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.radButtonOK.Location = new System.Drawing.Point(331, 304);
            this.radButtonOK.Name = "radButtonOK";
            this.radButtonOK.Size = new System.Drawing.Size(75, 27);
            this.radButtonOK.TabIndex = 20;
            this.radButtonOK.Text = "OK";
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.radButtonCancel.Location = new System.Drawing.Point(412, 304);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 21;
            this.radButtonCancel.Text = "Cancel";
            // 
            // radButtonAddFileFilter
            // 
            this.radButtonAddFileFilter.Location = new System.Drawing.Point(221, 92);
            this.radButtonAddFileFilter.Name = "radButtonAddFileFilter";
            this.radButtonAddFileFilter.Size = new System.Drawing.Size(130, 27);
            this.radButtonAddFileFilter.TabIndex = 22;
            this.radButtonAddFileFilter.Text = "Add File Filter";
            this.radButtonAddFileFilter.Click += new System.EventHandler(this.radButtonAddFileFilter_Click);
            // 
            // radButtonRemoveFileFilter
            // 
            this.radButtonRemoveFileFilter.Location = new System.Drawing.Point(357, 92);
            this.radButtonRemoveFileFilter.Name = "radButtonRemoveFileFilter";
            this.radButtonRemoveFileFilter.Size = new System.Drawing.Size(130, 27);
            this.radButtonRemoveFileFilter.TabIndex = 23;
            this.radButtonRemoveFileFilter.Text = "Remove File Filter";
            this.radButtonRemoveFileFilter.Click += new System.EventHandler(this.radButtonRemoveFileFilter_Click);
            // 
            // radListViewGlobalFileFilters
            // 
            this.radListViewGlobalFileFilters.AllowEdit = false;
            this.radListViewGlobalFileFilters.Location = new System.Drawing.Point(15, 125);
            this.radListViewGlobalFileFilters.Name = "radListViewGlobalFileFilters";
            this.radListViewGlobalFileFilters.Size = new System.Drawing.Size(472, 173);
            this.radListViewGlobalFileFilters.TabIndex = 24;
            this.radListViewGlobalFileFilters.Text = "radListView1";
            this.radListViewGlobalFileFilters.ThemeName = "TelerikMetroBlue";
            // 
            // radDropDownListGlobalFileFiltersOp
            // 
            this.radDropDownListGlobalFileFiltersOp.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            Telerik.WinControls.UI.RadListDataItem radListDataItem1 = new Telerik.WinControls.UI.RadListDataItem();
            radListDataItem1.Text = "Only backup these types of files";
            radListDataItem1.TextWrap = true;
            Telerik.WinControls.UI.RadListDataItem radListDataItem2 = new Telerik.WinControls.UI.RadListDataItem();
            radListDataItem2.Text = "Don\'t backup these types of files";
            radListDataItem2.TextWrap = true;
            this.radDropDownListGlobalFileFiltersOp.Items.Add(radListDataItem1);
            this.radDropDownListGlobalFileFiltersOp.Items.Add(radListDataItem2);
            this.radDropDownListGlobalFileFiltersOp.Location = new System.Drawing.Point(15, 96);
            this.radDropDownListGlobalFileFiltersOp.Name = "radDropDownListGlobalFileFiltersOp";
            this.radDropDownListGlobalFileFiltersOp.Size = new System.Drawing.Size(200, 20);
            this.radDropDownListGlobalFileFiltersOp.TabIndex = 25;
            this.radDropDownListGlobalFileFiltersOp.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.radDropDownListGlobalFileFiltersOp_SelectedIndexChanged);
            // 
            // GlobalFileFilterEditDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(503, 337);
            this.ControlBox = false;
            this.Controls.Add(this.radDropDownListGlobalFileFiltersOp);
            this.Controls.Add(this.radListViewGlobalFileFilters);
            this.Controls.Add(this.radButtonRemoveFileFilter);
            this.Controls.Add(this.radButtonAddFileFilter);
            this.Controls.Add(this.radButtonCancel);
            this.Controls.Add(this.radButtonOK);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GlobalFileFilterEditDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Global File Filters";
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonAddFileFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonRemoveFileFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radListViewGlobalFileFilters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListGlobalFileFiltersOp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public void GetGlobalFilters(out ArrayList arFilters, out WatchedFolder.FilterOp filterOp)
        {
            arFilters = new ArrayList();
            // Items come back in list order, as their displayed text.
            foreach (ListViewDataItem i in this.radListViewGlobalFileFilters.Items)
            {
                arFilters.Add(i.Text);
            }
            filterOp = m_GlobalFileFilterOp;
        }

        public void SetGlobalFilters(ArrayList arFilters, WatchedFolder.FilterOp filterOp)
        {
            this.radListViewGlobalFileFilters.Items.Clear();
            foreach (string s in arFilters)
            {
                this.radListViewGlobalFileFilters.Items.Add(s);
            }
            m_GlobalFileFilterOp = filterOp;
            // Include maps to entry 0 and any other value to entry 1; the change handler maps the
            // index back the same way, so raising it here leaves the operation unchanged.
            this.radDropDownListGlobalFileFiltersOp.SelectedIndex = filterOp == WatchedFolder.FilterOp.Include ? 0 : 1;
        }

        private void radButtonAddFileFilter_Click(object sender, EventArgs e)
        {
            FileFilterDlg dlg = new FileFilterDlg();
            dlg.StartPosition = FormStartPosition.CenterParent;
            DialogResult dlgRet = dlg.ShowDialog(this);
            if (dlgRet == DialogResult.OK)
            {
                string extension = dlg.Ext;
                // An empty answer from the filter dialog adds nothing.
                if (extension.Length > 0)
                {
                    // Normalized before the duplicate check, so TXT and .txt both become .txt.
                    extension = extension.ToLower();
                    if (extension[0] != '.')
                    {
                        extension = '.' + extension;
                    }
                    bool add = true;
                    foreach (ListViewDataItem lvi in this.radListViewGlobalFileFilters.Items)
                    {
                        // The comparison ignores case, so an existing entry blocks the same
                        // extension typed in any case.
                        if (string.Compare(lvi.Text, extension, true) == 0)
                        {
                            add = false;
                            break;
                        }
                    }
                    if (add)
                    {
                        this.radListViewGlobalFileFilters.Items.Add(extension);
                    }
                }
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // once its value has been read.
            dlg.Dispose();
        }

        private void radButtonRemoveFileFilter_Click(object sender, EventArgs e)
        {
            if (this.radListViewGlobalFileFilters.SelectedItem != null)
            {
                string extension = this.radListViewGlobalFileFilters.SelectedItem.Text;
                // The index is read before the selection moves, so RemoveAt deletes the entry the
                // user picked: picking entry 3 moves the selection to 2, then removes entry 3.
                int index = this.radListViewGlobalFileFilters.SelectedIndex;
                if (index == 1)
                {
                    this.radListViewGlobalFileFilters.SelectedIndex = 0;
                }
                else
                {
                    this.radListViewGlobalFileFilters.SelectedIndex = index - 1;
                }
                this.radListViewGlobalFileFilters.Items.RemoveAt(index);
            }
        }

        private void radDropDownListGlobalFileFiltersOp_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            // Entry 0 is the include option and entry 1 the exclude option, matching the order the
            // items are added in InitializeComponent.
            m_GlobalFileFilterOp = this.radDropDownListGlobalFileFiltersOp.SelectedIndex == 0 ? WatchedFolder.FilterOp.Include : WatchedFolder.FilterOp.Exclude;
        }
    }
}

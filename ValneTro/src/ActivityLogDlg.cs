using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace ValneTro
{


    /// <summary>
    /// Summary description for ActivityLogDlg.
    /// </summary>
    public class ActivityLogDlg : Telerik.WinControls.UI.RadForm
    {
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Panel panelMiddle;
        private System.Windows.Forms.Timer timer;
        DDSErrorLib.LBLogger m_log = new DDSErrorLib.LBLogger("Activity Monitor");
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private readonly int _maxListViewMessages = 1000;
        /// <summary>
        /// The title prefix comes from the assembly description attribute. Without that attribute,
        /// indexing [0] throws when the type is first used.
        /// </summary>
        private static readonly string m_szDescription =
          ((System.Reflection.AssemblyDescriptionAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(
          typeof(System.Reflection.AssemblyDescriptionAttribute), false)[0]).Description;
        private Telerik.WinControls.UI.RadMenu radMenuMain;
        private Telerik.WinControls.UI.RadMenuItem radMenuItemAutoRefresh;
        private Telerik.WinControls.UI.RadMenuItem radMenuItemRefresh;
        private Telerik.WinControls.UI.RadMenuItem radMenuItemClear;
        private Telerik.WinControls.UI.RadMenuItem radMenuItemSave;
        private Telerik.WinControls.UI.RadMenuSeparatorItem radMenuSeparatorItem1;
        private Telerik.WinControls.UI.RadMenuItem radMenuItemAutoRefreshing;
        private Telerik.WinControls.UI.RadButton radButtonClose;
        private System.Windows.Forms.Panel panelButtonsRight;
        private Telerik.WinControls.UI.RadListView radListView;
       
        private static int m_iMsgID = 1;

        /// <summary>
        /// Class constructor.  Initializes various elements.
        /// </summary>
        public ActivityLogDlg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.Text = m_szDescription + " - Workstation Activity Log";

            SetupListView();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn1 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 0", "Time");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn2 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 1", "Event");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn3 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 2", "Message");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivityLogDlg));
            this.panelTop = new System.Windows.Forms.Panel();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelButtonsRight = new System.Windows.Forms.Panel();
            this.radButtonClose = new Telerik.WinControls.UI.RadButton();
            this.panelMiddle = new System.Windows.Forms.Panel();
            this.radListView = new Telerik.WinControls.UI.RadListView();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.radMenuMain = new Telerik.WinControls.UI.RadMenu();
            this.radMenuItemAutoRefresh = new Telerik.WinControls.UI.RadMenuItem();
            this.radMenuItemSave = new Telerik.WinControls.UI.RadMenuItem();
            this.radMenuSeparatorItem1 = new Telerik.WinControls.UI.RadMenuSeparatorItem();
            this.radMenuItemAutoRefreshing = new Telerik.WinControls.UI.RadMenuItem();
            this.radMenuItemRefresh = new Telerik.WinControls.UI.RadMenuItem();
            this.radMenuItemClear = new Telerik.WinControls.UI.RadMenuItem();
            this.panelBottom.SuspendLayout();
            this.panelButtonsRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonClose)).BeginInit();
            this.panelMiddle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radListView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radMenuMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 24);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(650, 37);
            this.panelTop.TabIndex = 0;
            this.panelTop.Visible = false;
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.panelButtonsRight);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 338);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(650, 46);
            this.panelBottom.TabIndex = 1;
            // 
            // panelButtonsRight
            // 
            this.panelButtonsRight.Controls.Add(this.radButtonClose);
            this.panelButtonsRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelButtonsRight.Location = new System.Drawing.Point(450, 0);
            this.panelButtonsRight.Name = "panelButtonsRight";
            this.panelButtonsRight.Size = new System.Drawing.Size(200, 46);
            this.panelButtonsRight.TabIndex = 2;
            // 
            // radButtonClose
            // 
            this.radButtonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.radButtonClose.Location = new System.Drawing.Point(113, 9);
            this.radButtonClose.Name = "radButtonClose";
            this.radButtonClose.Size = new System.Drawing.Size(75, 27);
            this.radButtonClose.TabIndex = 1;
            this.radButtonClose.Text = "Close";
            // 
            // panelMiddle
            // 
            this.panelMiddle.Controls.Add(this.radListView);
            this.panelMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMiddle.Location = new System.Drawing.Point(0, 61);
            this.panelMiddle.Name = "panelMiddle";
            this.panelMiddle.Size = new System.Drawing.Size(650, 277);
            this.panelMiddle.TabIndex = 2;
            // 
            // radListView
            // 
            this.radListView.AllowColumnReorder = false;
            this.radListView.AllowEdit = false;
            this.radListView.AllowRemove = false;
            listViewDetailColumn1.HeaderText = "Time";
            listViewDetailColumn1.Width = 140F;
            listViewDetailColumn2.HeaderText = "Event";
            listViewDetailColumn2.Width = 110F;
            listViewDetailColumn3.HeaderText = "Message";
            listViewDetailColumn3.Width = 250F;
            this.radListView.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[] {
            listViewDetailColumn1,
            listViewDetailColumn2,
            listViewDetailColumn3});
            this.radListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radListView.ItemSpacing = -1;
            this.radListView.Location = new System.Drawing.Point(0, 0);
            this.radListView.Name = "radListView";
            this.radListView.SelectLastAddedItem = false;
            this.radListView.Size = new System.Drawing.Size(650, 277);
            this.radListView.TabIndex = 1;
            this.radListView.Text = "radListView1";
            this.radListView.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
            this.radListView.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.radListView_CellFormatting);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "log";
            this.saveFileDialog.Filter = "Log files|*.log|All files|*.*";
            // 
            // radMenuMain
            // 
            this.radMenuMain.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radMenuItemAutoRefresh,
            this.radMenuItemRefresh,
            this.radMenuItemClear});
            this.radMenuMain.Location = new System.Drawing.Point(0, 0);
            this.radMenuMain.Name = "radMenuMain";
            this.radMenuMain.Padding = new System.Windows.Forms.Padding(2, 2, 0, 0);
            this.radMenuMain.RootElement.Padding = new System.Windows.Forms.Padding(2, 2, 0, 0);
            this.radMenuMain.Size = new System.Drawing.Size(650, 24);
            this.radMenuMain.TabIndex = 3;
            this.radMenuMain.Text = "radMenu1";
            // 
            // radMenuItemAutoRefresh
            // 
            this.radMenuItemAutoRefresh.AccessibleDescription = "&Options";
            this.radMenuItemAutoRefresh.AccessibleName = "&Options";
            this.radMenuItemAutoRefresh.CheckOnClick = true;
            this.radMenuItemAutoRefresh.Items.AddRange(new Telerik.WinControls.RadItem[] {            
            this.radMenuItemSave,
            this.radMenuSeparatorItem1,
            this.radMenuItemAutoRefreshing});
            this.radMenuItemAutoRefresh.Name = "radMenuItemAutoRefresh";
            this.radMenuItemAutoRefresh.Text = "&Options";
            this.radMenuItemAutoRefresh.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // radMenuItemSave
            // 
            this.radMenuItemSave.AccessibleDescription = "&Save...";
            this.radMenuItemSave.AccessibleName = "&Save...";
            this.radMenuItemSave.Name = "radMenuItemSave";
            this.radMenuItemSave.Text = "&Save...";
            this.radMenuItemSave.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            this.radMenuItemSave.Click += new System.EventHandler(this.radMenuItemSave_Click);
            // 
            // radMenuSeparatorItem1
            // 
            this.radMenuSeparatorItem1.AccessibleDescription = "radMenuSeparatorItem1";
            this.radMenuSeparatorItem1.AccessibleName = "radMenuSeparatorItem1";
            this.radMenuSeparatorItem1.Name = "radMenuSeparatorItem1";
            this.radMenuSeparatorItem1.Text = "radMenuSeparatorItem1";
            this.radMenuSeparatorItem1.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // radMenuItemAutoRefreshing
            // 
            this.radMenuItemAutoRefreshing.AccessibleDescription = "Auto Refresh";
            this.radMenuItemAutoRefreshing.AccessibleName = "Auto Refresh";
            this.radMenuItemAutoRefreshing.IsChecked = true;
            this.radMenuItemAutoRefreshing.Name = "radMenuItemAutoRefreshing";
            this.radMenuItemAutoRefreshing.Text = "Auto Refresh";
            this.radMenuItemAutoRefreshing.ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            this.radMenuItemAutoRefreshing.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            this.radMenuItemAutoRefreshing.Click += new System.EventHandler(this.radMenuItemAutoRefreshing_Click);
            // 
            // radMenuItemRefresh
            // 
            this.radMenuItemRefresh.AccessibleDescription = "!Refresh";
            this.radMenuItemRefresh.AccessibleName = "!Refresh";
            this.radMenuItemRefresh.Name = "radMenuItemRefresh";
            this.radMenuItemRefresh.Text = "!Refresh";
            this.radMenuItemRefresh.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            this.radMenuItemRefresh.Click += new System.EventHandler(this.radMenuItemRefresh_Click);
            // 
            // radMenuItemClear
            // 
            this.radMenuItemClear.AccessibleDescription = "!Clear";
            this.radMenuItemClear.AccessibleName = "!Clear";
            this.radMenuItemClear.Name = "radMenuItemClear";
            this.radMenuItemClear.Text = "!Clear";
            this.radMenuItemClear.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            this.radMenuItemClear.Click += new System.EventHandler(this.radMenuItemClear_Click);
            // 
            // ActivityLogDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(650, 384);
            this.Controls.Add(this.panelMiddle);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.radMenuMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(400, 250);
            this.Name = "ActivityLogDlg";
            this.RootElement.ApplyShapeToControl = true;
            this.Text = "Current Activity";
            this.Resize += new System.EventHandler(this.ActivityLogDlg_Resize);
            this.panelBottom.ResumeLayout(false);
            this.panelButtonsRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonClose)).EndInit();
            this.panelMiddle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radListView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radMenuMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void SetupListView()
        {
            radListView.EnableSorting = true;
            radListView.EnableColumnSort = true;           
            // The comparer reads the element's own sort descriptors, so it must be given this list
            // view's element, not another one.
            radListView.ListViewElement.DataView.Comparer = new ActivityLogColumnSorter(radListView.ListViewElement);
            // Sorting descending on the time column is what puts the newest messages at the top.
            Telerik.WinControls.Data.SortDescriptor sort1 = new Telerik.WinControls.Data.SortDescriptor("Column 0", System.ComponentModel.ListSortDirection.Descending);
            this.radListView.SortDescriptors.Add(sort1);
        }

        private void menuItem2_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the message list on each timer tick.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Tick(object sender, System.EventArgs e)
        {
            RefreshMsgs();
        }

        /// <summary>
        /// Request messages that were received from the service and add them to the list.
        /// </summary>
        private void RefreshMsgs()
        {
            try
            {
                // BeginUpdate must be matched by the EndUpdate in finally, or the list stays
                // frozen after an error.
                this.radListView.BeginUpdate();
                // The owner must be the ClientMonitorForm. Any other owner, or none, throws and is
                // only logged.
                ClientMonitorForm PrimaryForm = ((ClientMonitorForm)this.Owner);
                string[] lmsgs = PrimaryForm.GetMessages();
                int newMsgs = 0;
                // The first pass only counts non-null entries so the cap can be checked before
                // anything is added.
                for (int i = 0; i != lmsgs.Length; i++)
                {
                    if (lmsgs[i] != null) newMsgs++;
                }
                int totalMsgs = (radListView.Items.Count) + newMsgs;
                // The list is capped at 1000 rows by clearing it completely rather than trimming
                // old rows. For example, 995 shown plus 10 new gives 1005, so the list restarts
                // holding just those 10.
                if (totalMsgs > _maxListViewMessages)
                {
                    radListView.Items.Clear();
                }
                // The row array is reused for every message, so this assumes the item constructor
                // reads the values when it is called.
                string[] rowItems = new string[3];
                char[] tokenDelimit = { ':' };
                for (int i = 0; i != lmsgs.Length; i++)
                {
                    if (lmsgs[i] != null)
                    {
                        // Each message is expected as ticks:event:text. The limit of 3 keeps any
                        // colons inside the text as part of the third field.
                        string[] fields = lmsgs[i].Split(tokenDelimit, 3); // included message may have ':' characters in it
                        if (fields.Length == 3)
                        {
                            // A first field that is not numeric throws here. The catch below then
                            // stops the rest of this batch, and the messages already taken from
                            // the owner are not shown.
                            Int64 ldate = Convert.ToInt64(fields[0]);
                            DateTime d = new DateTime(ldate);
                            // The counter goes up for each parsed message but is not written into
                            // the row.
                            m_iMsgID++;
                            rowItems[0] = d.ToShortDateString() + " " + d.ToString("T");
                            rowItems[1] = fields[1];
                            rowItems[2] = fields[2].Trim();
                            Telerik.WinControls.UI.ListViewDataItem currentItem = new Telerik.WinControls.UI.ListViewDataItem(rowItems[0], rowItems);
                            // Tag holds the real timestamp that the column sorter compares.
                            currentItem.Tag = d;
                            radListView.Items.Add(currentItem);
                        }
                        else
                        {
                            Console.WriteLine(lmsgs[i]);
                        }
                    }                    
                }   
            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
            }
            finally
            {
                radListView.EndUpdate();
            }


        }

        private void menuItem4_Click(object sender, System.EventArgs e)
        {
            RefreshMsgs();
        }

        private void menuItem5_Click(object sender, System.EventArgs e)
        {
            this.radListView.Items.Clear();
        }

        private void AutoFitColumns()
        {
            //Force last column to autofit
            float totWidth = 0;
            // The loop stops before the last column, which is the one being resized.
            for (int i = 0; i != this.radListView.Columns.Count - 1; i++)
            {
                totWidth += (float)this.radListView.Columns[i].Width;
            }
            // The last column takes the width left after the other columns, minus a 30 pixel
            // margin, and never less than 100. For example, at 650 wide: 650 - 140 - 110 - 30 =
            // 370.
            float remNewWidth = (float)this.radListView.Width - totWidth - 30;
            if (remNewWidth < 100)
                remNewWidth = 100;
            this.radListView.Columns[this.radListView.Columns.Count - 1].Width = remNewWidth;
        }
        private void ActivityLogDlg_Resize(object sender, System.EventArgs e)
        {
            AutoFitColumns();
        }

        private void menuItem3_Click(object sender, System.EventArgs e)
        {


        }

        private void radMenuItemClear_Click(object sender, EventArgs e)
        {
            this.radListView.Items.Clear();
        }

        private void radMenuItemAutoRefreshing_Click(object sender, EventArgs e)
        {
            // The check state is flipped here by hand and the timer follows it, so the menu tick
            // and auto-refresh stay in step.
            radMenuItemAutoRefreshing.IsChecked = !radMenuItemAutoRefreshing.IsChecked;
            this.timer.Enabled = radMenuItemAutoRefreshing.IsChecked;
        }

        private void radMenuItemSave_Click(object sender, EventArgs e)
        {           
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                StreamWriter file = null;
                try
                {
                    // Passing false overwrites any existing file.
                    file = new StreamWriter(saveFileDialog.FileName, false);
                    file.WriteLine("Activity file created on " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    file.WriteLine("");
                    file.Write("ID\tEvent\tTime\tMessage");
                    file.WriteLine("");
                    foreach (Telerik.WinControls.UI.ListViewDataItem item in radListView.Items)
                    {
                        // Each cell is followed by a tab, including the last one on a line. The
                        // header's column order does not match the cell order.
                        foreach (object subItem in item.SubItems)
                        {
                            file.Write(Convert.ToString(subItem));
                            file.Write("\t");
                        }
                        file.WriteLine("");
                    }
                }
                catch (Exception ex)
                {
                    // A failure is shown to the user and also logged.
                    Telerik.WinControls.RadMessageBox.Show(this, ex.Message);
                    m_log.LogException(ex);
                }
                finally
                {
                    if (file != null)
                    {
                        // Closing in finally releases the file even when a write fails partway.
                        file.Close();
                        file = null;
                    }
                }
            }


        }

        private void radMenuItemRefresh_Click(object sender, EventArgs e)
        {
            this.RefreshMsgs();
        }

        private void radListView_CellFormatting(object sender, Telerik.WinControls.UI.ListViewCellFormattingEventArgs e)
        {


            Telerik.WinControls.UI.DetailListViewDataCellElement element = e.CellElement as Telerik.WinControls.UI.DetailListViewDataCellElement;

            // Selected cells get a fixed colour. Any other cell has its local colours cleared,
            // because cell elements are reused and would otherwise keep the highlight.
            if (element != null && element.Row.Selected)
            {
                element.BorderColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
                element.BackColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
            }
            else
            {
                e.CellElement.ResetValue(Telerik.WinControls.UI.LightVisualElement.BorderColorProperty, Telerik.WinControls.ValueResetFlags.Local);
                e.CellElement.ResetValue(Telerik.WinControls.VisualElement.BackColorProperty, Telerik.WinControls.ValueResetFlags.Local);
            }
        }
    }
}

/*
 * Shows live statistics for one server in a grouped RadListView and reloads them on a countdown.
 * Assigning ServerName starts or stops the one-second timer and queries at once. Each tick
 * advances a progress bar, and when the bar passes its maximum RefreshStats runs again.
 * RefreshStats asks m_BrowserEngine for the "Stats" info, has the main form decrypt the reply,
 * loads it into the shared m_doc through ParseXml, and LoadList rebuilds the rows from it.
 * m_BrowserEngine, mainForm and m_log need to be assigned before ServerName; the first two are
 * read on every query, and m_log is used by the error paths.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;
using DDSErrorLib;

namespace SysaRia
{
    public class StatsUC : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Panel panelOptions;
        private System.Windows.Forms.LinkLabel linkLabelRefresh;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Queried for stats on every refresh; while it is null, RefreshStats only clears the list.
        /// </summary>
        public DDSClientServices.BrowserEngine m_BrowserEngine = null;
        private MainForm m_mainForm = null;
        public LBLogger m_log = null;
        private System.Windows.Forms.Button buttonOptions;
        /// <summary>
        /// Maps the prefix "x" used in every XPath in LoadList, and shares m_doc's name table.
        /// </summary>
        private XmlNamespaceManager m_nsmgr = null;
        private System.Windows.Forms.Timer timerRefresh;
        private NorleVan.TabPanelFX tabPanelFXTop;
        private System.Windows.Forms.Panel panelMiddle;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Null means no server is shown: the timer is stopped and the list is empty.
        /// </summary>
        private string m_szServerName = null;
        private Telerik.WinControls.UI.RadListView radListView;
        public int _statsRefreshIntervalInSeconds { get; set; }
        private Telerik.WinControls.UI.RadProgressBar radProgressBarRefreshCountdown;
        private string _serverFriendlyName = null;
        /// <summary>
        /// Reused by each ParseXml call, so it always holds the last reply that loaded.
        /// </summary>
        private XmlDocument m_doc = new XmlDocument();

        public StatsUC()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // The bar's Maximum is derived from this value just below, so changing the property
            // later does not change the countdown.
            _statsRefreshIntervalInSeconds = 10;
            // With a value of 10 the maximum is 9: ticks one to nine raise the bar to 9, and the
            // tenth tick passes the maximum and triggers a refresh, so one refresh comes about
            // every 10 seconds.
            radProgressBarRefreshCountdown.Maximum = _statsRefreshIntervalInSeconds-1;

            m_nsmgr = new XmlNamespaceManager(m_doc.NameTable);
            m_nsmgr.AddNamespace("x", "http://www.ixranix.com");

            LoadTextResources();
        }
        public void LoadTextResources()
        {
        }

        private void SetupListView()
        {
            radListView.EnableSorting = true;
            radListView.EnableColumnSort = true;

            // Row order comes from StatsListViewSorter, and the initial sort is ascending on the
            // Statistic column.
            radListView.ListViewElement.DataView.Comparer =
                            new StatsListViewSorter(this.radListView.ListViewElement);

            SortDescriptor descriptor = new SortDescriptor("Column 0", System.ComponentModel.ListSortDirection.Ascending);
            this.radListView.SortDescriptors.Add(descriptor);
        }

        public MainForm mainForm
        {
            set
            {
                m_mainForm = value;
            }
        }
        public string ServerName
        {
            get
            {
                return m_szServerName;
            }
            set
            {
                // A non-null name restarts the countdown from zero and queries at once. A null
                // name stops the timer, and RefreshStats then clears the list because the name is
                // null.
                m_szServerName = value;
                if (m_szServerName != null)
                {
                    StartRefreshTimer();
                    RefreshStats();
                }
                else
                {
                    StopRefreshTimer();
                    RefreshStats();
                }
            }
        }
        private void StartRefreshTimer()
        {
            // The countdown restarts from zero, so the next automatic refresh is a full interval
            // away.
            this.radProgressBarRefreshCountdown.Value1 = 0;
            timerRefresh.Start();
        }
        private void StopRefreshTimer()
        {
            try
            {
                timerRefresh.Stop();
                this.radProgressBarRefreshCountdown.Value1 = 0;
            }
            catch (Exception e)
            {
                m_log.LogException(e);
            }
        }

        public string ServerFriendlyName
        {
            get
            {
                return _serverFriendlyName;
            }
            set
            {
                _serverFriendlyName = value;
            }
        }
        /// <summary>
        /// Returns true only when a server was set and its timer was stopped, and false when there
        /// was nothing to stop.
        /// </summary>
        public bool Suspend()
        {
            //When you switch to another tab, we suspend this tab to stop unecessary queries to LB servers.
            if (m_szServerName != null)
            {
                StopRefreshTimer();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Decrypts a string.
        /// </summary>
        private string DecryptString(string szEncryptedPassword, byte[] Key, byte[] IV)
        {
            string szDecipher = "";

            MemoryStream ms = null;
            CryptoStream cs = null;
            try
            {
                // The ciphertext is taken as the UTF-16 bytes of the string, matching the
                // UnicodeEncoding used to turn the result back into text.
                ms = new MemoryStream(new UnicodeEncoding().GetBytes(szEncryptedPassword));

                //Declare the symmetric algo in a way that it can be used by later codes.
                SymmetricAlgorithm sa = SymmetricAlgorithm.Create();

                //I have found that this is the only overload of CreateDecryptor
                //which works with retrieving the password AOK and in such a way
                //that it can be used to authenticate with SQL server.
                cs = new CryptoStream(ms, sa.CreateDecryptor(Key, IV), CryptoStreamMode.Read);

                //As opposed to encryption, during decryption you don't know how
                //many bytes will be encountered at the end (due to padding at the
                //end) at the encryption stream so we will create our own output stream.
                MemoryStream ms2 = new MemoryStream();
                // The plaintext length is unknown until the padding is removed, so the stream is
                // read in 4096-byte blocks until Read returns 0.
                while (true)
                {
                    byte[] baNextBytes = new byte[4096];
                    int nCount = cs.Read(baNextBytes, 0, 4096);
                    if (nCount == 0)
                    {
                        break;
                    }
                    ms2.Write(baNextBytes, 0, nCount);
                }
                // Closing here and nulling the references stops the finally block from closing the
                // streams a second time.
                cs.Close(); cs = null;
                ms.Close(); ms = null;

                byte[] baDecodedPassword = ms2.ToArray();
                ms2.Close();

                //Get the string out of the byte array.
                szDecipher = new UnicodeEncoding().GetString(baDecodedPassword);
            }
            catch (System.Exception)
            {
            }
            finally
            {
                try
                {
                    if (cs != null)
                        cs.Close();
                    if (ms != null)
                        ms.Close();
                }
                catch
                {
                }
            }

            // Any failure in decryption is swallowed and yields an empty string.
            return szDecipher;
        }
        
        //Queries the name server for stats.
        private void RefreshStats()
        {
            try
            {
                // The wait cursor covers the blocking server call, and the finally block always
                // restores the default cursor.
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                if (m_BrowserEngine == null || m_szServerName == null)
                {
                    this.radListView.Items.Clear();
                    return;
                }

                StringBuilder szXML = new StringBuilder();

                // The server's reply is written into szXML through the ref parameter.
                DDSErrors.DDSERROR result = m_BrowserEngine.GetGeneralServerInfo(m_szServerName, "Stats", ref szXML);
                if (result == DDSErrors.DDSERROR.ERROR_SUCCESS)
                {
                    // The reply is decrypted with the server name as input, so m_mainForm has to
                    // be set before a query can succeed; otherwise the exception is logged by the
                    // catch below.
                    string szDecryptedXML = m_mainForm.DecryptData(szXML.ToString(), m_szServerName);
                    ParseXml(szDecryptedXML);
                }
                else
                {
                    // On a failed query the list is emptied rather than left showing stale values.
                    this.radListView.Items.Clear();
                    m_log.Log(LBLogger.Level.ERROR, "Failed to get server statistics: " + DDSErrors.GetErrorString(result));
                }
            }
            catch (Exception e)
            {
                m_log.LogException(e);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }
        private void ParseXml(string szXML)
        {
            StringReader stream = null;
            XmlTextReader reader = null;

            try
            {
                //and make the top node current.
                stream = new StringReader(szXML);
                reader = new XmlTextReader(stream);
                // Clearing the resolver stops the reader from fetching external DTDs or entities
                // named in the server's XML.
                reader.XmlResolver = null;
                m_doc.Load(reader);
                LoadList(m_doc);
            }
            catch (System.Exception e)
            {
                // If parsing fails, LoadList is never called, so the list keeps the rows from the
                // previous refresh.
                m_log.Log(LBLogger.Level.WARN, e.ToString());
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (stream != null)
                    stream.Close();
            }
        }

        private void LoadList(XmlDocument doc)
        {
            try
            {
                Hashtable htGroups = new Hashtable();

                // The selection is saved before clearing and restored after the rebuild, so a
                // timed refresh keeps the user's highlighted row.
                int iSelectedItem = radListView.SelectedIndex;
                radListView.Items.Clear();
                radListView.Groups.Clear();

                // One array is filled for each Stat in turn and handed to each new item.
                string[] szSubItems = new string[3];

                // A Stat becomes a row only if it has Name, Value, Description, Group and Type
                // children; one that lacks any of them is skipped.
                XmlNodeList listStats = doc.SelectNodes("/x:Stats/x:Stat", m_nsmgr);
                foreach (XmlNode nodeField in listStats)
                {
                    XmlNode nodeName = nodeField.SelectSingleNode("x:Name", m_nsmgr);
                    if (nodeName != null)
                    {
                        szSubItems[0] = nodeName.InnerText;

                        XmlNode nodeValue = nodeField.SelectSingleNode("x:Value", m_nsmgr);
                        if (nodeValue != null)
                        {
                            szSubItems[1] = nodeValue.InnerText;

                            XmlNode nodeDescription = nodeField.SelectSingleNode("x:Description", m_nsmgr);
                            if (nodeDescription != null)
                            {
                                szSubItems[2] = nodeDescription.InnerText;

                                XmlNode nodeGroup = nodeField.SelectSingleNode("x:Group", m_nsmgr);
                                if (nodeGroup != null)
                                {
                                    string group = nodeGroup.InnerText;

                                    // Groups are keyed by their text in htGroups, so Stats with
                                    // the same Group share one list group.
                                    if (htGroups[group] == null)
                                    {
                                        ListViewDataItemGroup lvItemGroup = new ListViewDataItemGroup(group);
                                        // The group is added here, before the Type check, so a
                                        // group can appear even when none of its Stats has a Type.
                                        htGroups[group] = lvItemGroup;
                                        radListView.Groups.Add(lvItemGroup);
                                    }

                                    XmlNode nodeType = nodeField.SelectSingleNode("x:Type", m_nsmgr);
                                    if (nodeType != null)
                                    {
                                        // Integer values get group separators, for example
                                        // "1234567" becomes "1,234,567" under a culture that
                                        // groups with commas. A value that does not parse throws,
                                        // and the outer catch ends the loop, leaving only the rows
                                        // added so far.
                                        if (nodeType.InnerText == "System.Int32" || nodeType.InnerText == "System.Int64")
                                        {
                                            szSubItems[1] = String.Format("{0:n0}", long.Parse(szSubItems[1]));
                                        }

                                        ListViewDataItem listViewItem = new ListViewDataItem(szSubItems[0], szSubItems);
                                        listViewItem.Tag = 0;
                                        listViewItem.Group = (ListViewDataItemGroup)htGroups[group];
                                        this.radListView.Items.Add(listViewItem);
                                    }
                                }
                            }
                        }
                    }
                }

                // Restores the saved index after the rebuild, even if the new list has fewer rows.
                this.radListView.SelectedIndex = iSelectedItem;
            }
            catch (Exception e)
            {
                m_log.Log(LBLogger.Level.WARN, e.Message);
            }
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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

        #region Component Designer generated code

        /// <summary>
        /// Auto adjust column 2 to take up the maximum amount of space.
        /// </summary>
        /// <param name="listView"></param>
        private void AutoFitColumns_ListView(System.Windows.Forms.ListView listView)
        {
            // Gives the last column all the width the other columns leave, minus a 30-pixel
            // allowance for the scrollbar, with 100 pixels as the minimum.
            int sumOfColumnWidths = 0;
            int iListViewScrollBarMargin = 30;  // in pixels based on default scrollbar width.

            //Determine the sum of the width of all of the columns except col 2.
            for (int i = 0; i != listView.Columns.Count - 1; i++)
            {
                sumOfColumnWidths += listView.Columns[i].Width;
            }

            //Account for 30 pixels for the scroll bar, then assign the rest to the last column.
            int iWidthOfLastColumn = listView.Width - sumOfColumnWidths - iListViewScrollBarMargin;

            if (iWidthOfLastColumn < 100) //100 pixels seems like a reasonable minimum size.
                iWidthOfLastColumn = 100;

            listView.Columns[listView.Columns.Count - 1].Width = iWidthOfLastColumn;
        }

        private void AutoFitColumns(RadListView listView)
        {
            // Example: on a 648-wide list whose first two columns total 450, the last column gets
            // 648 - 450 - 30 = 168; if the result fell below 100 it would be set to 100.
            float sumOfColumnWidths = 0;
            float iListViewScrollBarMargin = 30;  // in pixels based on default scrollbar width.

            //Determine the sum of the width of all of the columns except col 2.
            for (int i = 0; i != listView.Columns.Count - 1; i++)
            {
                sumOfColumnWidths += listView.Columns[i].Width;
            }

            //Account for 30 pixels for the scroll bar, then assign the rest to the last column.
            float iWidthOfLastColumn = listView.Width - sumOfColumnWidths - iListViewScrollBarMargin;

            if (iWidthOfLastColumn < 100) //100 pixels seems like a reasonable minimum size.
                iWidthOfLastColumn = 100;

            listView.Columns[listView.Columns.Count - 1].Width = iWidthOfLastColumn;
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources

                = new System.ComponentModel.ComponentResourceManager(typeof(StatsUC));
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn1 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 0", "Statistic");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn2 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 1", "Value");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn3 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 2", "Description");
            this.panelBottom = new System.Windows.Forms.Panel();
            this.radProgressBarRefreshCountdown = new Telerik.WinControls.UI.RadProgressBar();
            this.panelOptions = new System.Windows.Forms.Panel();
            this.linkLabelRefresh = new System.Windows.Forms.LinkLabel();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.tabPanelFXTop = new NorleVan.TabPanelFX();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panelMiddle = new System.Windows.Forms.Panel();
            this.radListView = new Telerik.WinControls.UI.RadListView();
            this.panelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radProgressBarRefreshCountdown)).BeginInit();
            this.panelOptions.SuspendLayout();
            this.tabPanelFXTop.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panelMiddle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radListView)).BeginInit();
            this.SuspendLayout();
            // 
            // panelBottom
            // 
            this.panelBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelBottom.Controls.Add(this.radProgressBarRefreshCountdown);
            this.panelBottom.Controls.Add(this.panelOptions);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 320);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(648, 24);
            this.panelBottom.TabIndex = 3;
            // 
            // radProgressBarRefreshCountdown
            // 
            this.radProgressBarRefreshCountdown.Location = new System.Drawing.Point(5, 3);
            this.radProgressBarRefreshCountdown.Name = "radProgressBarRefreshCountdown";
            this.radProgressBarRefreshCountdown.Size = new System.Drawing.Size(170, 14);
            this.radProgressBarRefreshCountdown.TabIndex = 1;
            // 
            // panelOptions
            // 
            this.panelOptions.Controls.Add(this.linkLabelRefresh);
            this.panelOptions.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelOptions.Location = new System.Drawing.Point(388, 0);
            this.panelOptions.Name = "panelOptions";
            this.panelOptions.Size = new System.Drawing.Size(256, 20);
            this.panelOptions.TabIndex = 0;
            // 
            // linkLabelRefresh
            // 
            this.linkLabelRefresh.DisabledLinkColor = System.Drawing.SystemColors.ControlDark;
            this.linkLabelRefresh.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelRefresh.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelRefresh.Location = new System.Drawing.Point(197, 3);
            this.linkLabelRefresh.Name = "linkLabelRefresh";
            this.linkLabelRefresh.Size = new System.Drawing.Size(48, 16);
            this.linkLabelRefresh.TabIndex = 0;
            this.linkLabelRefresh.TabStop = true;
            this.linkLabelRefresh.Text = "Refresh";
            this.linkLabelRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabelRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRefresh_LinkClicked);
            // 
            // timerRefresh
            // 
            this.timerRefresh.Interval = 1000;
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // tabPanelFXTop
            // 
            this.tabPanelFXTop.Body = "";
            this.tabPanelFXTop.BodyBorderWidth = 16;
            this.tabPanelFXTop.BorderAlpha = ((byte)(255));
            this.tabPanelFXTop.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFXTop.BorderWidth = 1;
            this.tabPanelFXTop.Controls.Add(this.panel2);
            this.tabPanelFXTop.Controls.Add(this.panel1);
            this.tabPanelFXTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabPanelFXTop.FillAlpha = ((byte)(255));
            this.tabPanelFXTop.FillColor = System.Drawing.Color.White;
            this.tabPanelFXTop.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXTop.Icon")));
            this.tabPanelFXTop.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFXTop.Name = "tabPanelFXTop";
            this.tabPanelFXTop.ShowBottomBorder = true;
            this.tabPanelFXTop.Size = new System.Drawing.Size(648, 48);
            this.tabPanelFXTop.TabIndex = 5;
            this.tabPanelFXTop.Title = "Live Server Stats";
            this.tabPanelFXTop.TitleBarHeight = 20;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(504, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(144, 48);
            this.panel2.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(648, 48);
            this.panel1.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(424, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "This tab shows real-time operational statistics queried from the highlighted serv" +
    "er. ";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(424, 16);
            this.label2.TabIndex = 0;
            this.label2.Text = "These statistics are automatically updated every 10 seconds.";
            // 
            // panelMiddle
            // 
            this.panelMiddle.Controls.Add(this.radListView);
            this.panelMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMiddle.Location = new System.Drawing.Point(0, 48);
            this.panelMiddle.Name = "panelMiddle";
            this.panelMiddle.Size = new System.Drawing.Size(648, 272);
            this.panelMiddle.TabIndex = 6;
            // 
            // radListView
            // 
            this.radListView.AllowColumnReorder = false;
            this.radListView.AllowEdit = false;
            this.radListView.AllowRemove = false;
            listViewDetailColumn1.HeaderText = "Statistic";
            listViewDetailColumn1.Width = 300F;
            listViewDetailColumn2.HeaderText = "Value";
            listViewDetailColumn3.HeaderText = "Description";
            this.radListView.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[] {
            listViewDetailColumn1,
            listViewDetailColumn2,
            listViewDetailColumn3});
            this.radListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radListView.EnableCustomGrouping = true;
            this.radListView.ItemSpacing = -1;
            this.radListView.Location = new System.Drawing.Point(0, 0);
            this.radListView.Name = "radListView";
            this.radListView.SelectLastAddedItem = false;
            this.radListView.ShowGroups = true;
            this.radListView.Size = new System.Drawing.Size(648, 272);
            this.radListView.TabIndex = 1;
            this.radListView.Text = "radListView1";
            this.radListView.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
            this.radListView.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.radListView_CellFormatting);
            // 
            // StatsUC
            // 
            this.Controls.Add(this.panelMiddle);
            this.Controls.Add(this.tabPanelFXTop);
            this.Controls.Add(this.panelBottom);
            this.Name = "StatsUC";
            this.Size = new System.Drawing.Size(648, 344);
            this.Load += new System.EventHandler(this.StatsUC_Load);
            this.Resize += new System.EventHandler(this.StatsUC_Resize);
            this.panelBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radProgressBarRefreshCountdown)).EndInit();
            this.panelOptions.ResumeLayout(false);
            this.tabPanelFXTop.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panelMiddle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radListView)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
		}

		private void linkLabelRefresh_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// A manual refresh leaves the countdown where it is, so the next timed refresh still
			// follows the bar.
			RefreshStats();

		}

        private void StatsUC_Load(object sender, EventArgs e)
        {
            // Run on Load and on every Resize, so the Description column tracks the control's
            // width.
            AutoFitColumns(this.radListView);
        }
        private void StatsUC_Resize(object sender, EventArgs e)
        {
            AutoFitColumns(this.radListView);
        }

        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            // The next value is checked before it is stored, so the bar never goes past Maximum;
            // when the check fails the stats reload and the bar goes back to zero.
            int n = radProgressBarRefreshCountdown.Value1;
            n++;
            if (n > radProgressBarRefreshCountdown.Maximum)
            {
                RefreshStats();
                this.radProgressBarRefreshCountdown.Value1 = 0;
                return;
            }
            this.radProgressBarRefreshCountdown.Value1 += 1;
        }

        private void radListView_CellFormatting(object sender, ListViewCellFormattingEventArgs e)
        {
            DetailListViewDataCellElement cell = e.CellElement as DetailListViewDataCellElement;
            // Selected rows take the global highlight color for both border and background.
            if (cell != null && cell.Row.Selected)
            {
                cell.BorderColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
                cell.BackColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
            }
            else
            {
                // Clearing the local values lets a cell element that was painted as selected show
                // an unselected row in its default colors.
                e.CellElement.ResetValue(LightVisualElement.BorderColorProperty, Telerik.WinControls.ValueResetFlags.Local);
                e.CellElement.ResetValue(Telerik.WinControls.VisualElement.BackColorProperty, Telerik.WinControls.ValueResetFlags.Local);
            }            
        }
	}
}

/*
 * Shows the events for the scope picked in the tree as a sortable list and can save them as an XML
 * report file. NewScope turns a tree node into scope text and fills m_ServerObjectIDHashtable with
 * object IDs grouped by server. RefreshEvents sends that table, the chosen levels and the date
 * range to m_BrowserEngine, has the main form decrypt each server's reply, splices the replies
 * into one XML string and passes it to LoadXmlReportElements. That method loads the string into
 * the shared m_doc, which LoadEventList then shows in the list. GenerateReport and the details
 * dialog later read the same m_doc, so a saved report reflects the last refresh. m_BrowserEngine,
 * m_mainForm and m_log are assigned from outside, and the load, refresh and report paths expect
 * them to be set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using NorleVan;
using DDSClientServices;

namespace SysaRia
{
    public partial class EventsControl : UserControl
    {
        #region constructor

        public EventsControl()
        {
            InitializeComponent();

            // The namespace manager shares m_doc's name table and binds the prefix "x" to the
            // event namespace, so the "x:" XPath queries below can match the namespaced events and
            // event elements.
            m_nsmgr = new XmlNamespaceManager(m_doc.NameTable);
            m_nsmgr.AddNamespace("x", "http://www.ixranix.com");

            this.listViewReports.SmallImageList = this.imageListReports;

            //set default dates and alert levels
            m_dtStartDate = DateTime.Now.AddDays(-7);
            m_dtEndDate = DateTime.Now;

            // Allow sorting
            this.listViewReports.EnableSorting = true;
            this.listViewReports.EnableColumnSort = true;
            // Column sorting goes through EventsListColumnSorter, which is attached to the list's
            // data view.
            this.listViewReports.ListViewElement.DataView.Comparer = new EventsListColumnSorter(this.listViewReports.ListViewElement);
            // Fills the options label with the default range and event types before the control is
            // first shown.
            UpdateOptionsText();
        }

        #endregion

        #region properties

        /// <summary>
        /// This property is write-only. GenerateReport and RefreshEvents call into the main form
        /// through it, so it must be assigned before a refresh returns data or a report is saved.
        /// </summary>
        public MainForm mainForm { set { m_mainForm = value; } }

        #endregion

        #region events

        private void ReportingControl_Load(object sender, System.EventArgs e)
        {
            try
            {
                //work out path to save reports in
                string szAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Reports are stored under the user's local application data folder, and this
                // replaces the field's initial value. A failure here is only logged, so the
                // initial path stays in use.
                m_szReportFolderPath = System.IO.Path.Combine(szAppData, "TelroLin\\ObnoTra Server\\Reports");

                if (m_log != null)
                    m_log.Log("Reports folder set to :" + m_szReportFolderPath);
            }
            catch (System.Exception ex)
            {
                if (m_log != null)
                    m_log.LogException(ex);
            }
        }

        private void ReportingControl_SizeChanged(object sender, System.EventArgs e)
        {
            // Keeps the list 10 pixels inside the control's right and bottom edges, then lets
            // AutoFitColumns hand the spare width to the last column.
            this.listViewReports.Height = this.Height - this.listViewReports.Top - 10;
            this.listViewReports.Width = this.Width - this.listViewReports.Left - 10;
            AutoFitColumns();
        }

        private void linkLabelStartDate_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {

        }

        private void linkLabelEndDate_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {

        }

        private void buttonGetReport_Click(object sender, EventArgs e)
        {
        }

        #endregion

        #region methods

        /// <summary>
        /// Parses the merged XML string into m_doc and rebuilds the list from it. With the
        /// XmlResolver set to null, external references in the text are not resolved. A parse
        /// error, including one from the empty string that a refresh returning no data produces, is
        /// logged as severe and LoadEventList is skipped.
        /// </summary>
        private void LoadXmlReportElements(string szXML)
        {
            StringReader strReader = null;
            XmlTextReader xtReader = null;

            try
            {
                // load up the xml string
                strReader = new StringReader(szXML);
                xtReader = new XmlTextReader(strReader);
                xtReader.XmlResolver = null;
                m_doc.Load(xtReader);

                LoadEventList(m_doc);
            }
            catch (Exception ex)
            {
                m_log.Log(DDSErrorLib.LBLogger.Level.SEVERE, ex.ToString());
            }
            finally
            {
                // close the reader
                if (xtReader != null)
                    xtReader.Close();

                if (strReader != null)
                    strReader.Close();
            }
        }

        /// <summary>
        /// Adds one list row per event element, ordered newest first by each event's lDateCreated.
        /// BeginUpdate is paired with EndUpdate in the finally block, so the list resumes drawing
        /// even when building a row throws.
        /// </summary>
        private void LoadEventList(XmlDocument doc)
        {
            try
            {
                this.listViewReports.BeginUpdate();

                XPathNavigator nav = doc.CreateNavigator();
                XPathExpression exprest = nav.Compile("x:events/x:event");
                exprest.SetContext(m_nsmgr);

                XPathExpression exprest2 = nav.Compile("x:lDateCreated");
                exprest2.SetContext(m_nsmgr);
                DateComparer ds = new DateComparer();
                // AddSort orders the selected events by the text of their lDateCreated child,
                // using DateComparer, so the newest event comes first.
                exprest.AddSort(exprest2, ds);
                
                XPathNodeIterator it = nav.Select(exprest);
                // The cells are 0 type, 1 date/time, 2 computer (source), 3 code and 4
                // description, matching the column order set up in the designer. These variables
                // are declared once, outside the event loop, so a child that is missing from one
                // event keeps the value it had for the previous event.
                string[] lvItems = new string[5];
                int level = 0;
                int eventID = 0;
                string title = "";
                while (it.MoveNext())
                {
                    // get the event children nodes
                    XPathNodeIterator childIt = it.Current.SelectChildren("", "http://www.ixranix.com");

                    while (childIt.MoveNext())
                    {
                        if (childIt.Current.Name == "lDateCreated")
                        {
                            try
                            {
                                // The date must match yyyy-MM-ddTHH:mm:ss exactly and is shown as
                                // the current culture's short date and short time. Text in any
                                // other format is logged, and the date cell is not set from this
                                // child.
                                DateTime d = DateTime.ParseExact(childIt.Current.Value, "yyyy-MM-ddTHH:mm:ss",  (IFormatProvider)null);
                                lvItems[1] = d.ToShortDateString() + " " + d.ToShortTimeString();
                            }
                            catch
                            {
                                m_log.Log("Bad date found in report xml.");
                            }
                        }
                        else if (childIt.Current.Name == "lLevel")
                        {
                            level = Convert.ToInt32(childIt.Current.Value);
                            // The level indexes m_ErrorLevels, so 0 to 2 show Information, 3 shows
                            // Warning and 4 to 5 show Error. The same number later picks the row
                            // icon from imageListReports, whose six images follow this order. A
                            // level outside 0 to 5 throws, and the outer catch logs it, which
                            // stops the remaining rows.
                            lvItems[0] = m_ErrorLevels[level];
                        }
                        else if (childIt.Current.Name == "oName")
                            lvItems[2] = childIt.Current.Value;
                        else if (childIt.Current.Name == "lErrorNumber")
                            lvItems[3] = childIt.Current.Value;
                        else if (childIt.Current.Name == "lTitle")
                            title = childIt.Current.Value;
                        else if (childIt.Current.Name == "lBody")
                        {
                            // Paragraph breaks are replaced first, then single line breaks, so the
                            // text fits on one row. For example, "A\r\n\r\nB\r\nC" becomes "A B
                            // C".
                            string desc = childIt.Current.Value.Replace("\r\n\r\n", " ");
                            lvItems[4] = desc.Replace("\r\n", " ");
                        }
                        else if (childIt.Current.Name == "lID")
                            eventID = Convert.ToInt32(childIt.Current.Value);
                    }
                    // The source column shows the computer name followed by the event title in
                    // brackets, for example "PC1 (Backup failed)".
                    lvItems[2] = lvItems[2] + " (" + title + ")";
                    Telerik.WinControls.UI.ListViewDataItem item = new Telerik.WinControls.UI.ListViewDataItem(lvItems[0], lvItems);
                    item.ImageIndex = level;
                    // The Tag holds the event's lID value as an int.
                    item.Tag = eventID;
                    this.listViewReports.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                m_log.Log(DDSErrorLib.LBLogger.Level.SEVERE, ex.Message);
            }
            finally
            {
                listViewReports.EndUpdate();
            }
        }

        /// <summary>
        /// Converts both values with Convert.ToDateTime and negates the usual comparison, so XPath
        /// sorting puts later dates first. A value that cannot be converted throws out of the sort.
        /// </summary>
        public class DateComparer : IComparer
        {
            public DateComparer()
            {
            }
            public int Compare(Object date1, Object date2)
            {
                DateTime d1 = Convert.ToDateTime(date1);
                DateTime d2 = Convert.ToDateTime(date2);  // we want latest first so we need to invert
                int iret = DateTime.Compare(d1, d2);
                return -iret;
            }
        }

        /// <summary>
        /// Writes m_doc's events to a new UTF-8 XML file in the reports folder. The file starts
        /// with a stylesheet instruction and a header giving the creation time, scope, event types
        /// and date range, followed by an events element. A failure is logged, and null is passed
        /// to NewReportGenerated in place of the file name.
        /// </summary>
        private void GenerateReport(XmlDocument doc)
        {
            StreamWriter sw = null;
            string szFileName = null;

            try
            {
                // generate the report xml
                System.DateTime dt = DateTime.Now;
                // Slashes in the short date become dashes so they can be used in a file name. hh
                // is the 12-hour clock with no AM/PM marker, and since the writer opens with
                // append false, a file with the same name is overwritten.
                String szDate = dt.ToShortDateString().Replace("/", "-") + " " + dt.ToString("hh-mm-ss");
                String szCreatedDate = dt.ToShortDateString() + " " + dt.ToShortTimeString();

                szFileName = Application.ProductName + " Report " + szDate + ".xml";
                string szFullFilename = System.IO.Path.Combine(m_szReportFolderPath, szFileName);
                sw = new StreamWriter(szFullFilename, false, Encoding.UTF8);

                XmlTextWriter xtWriter = new XmlTextWriter(sw);

                xtWriter.Formatting = Formatting.Indented;
                xtWriter.Indentation = 4;
                xtWriter.WriteStartDocument(true);
                // WriteRaw puts the xml-stylesheet instruction straight after the declaration. Its
                // href is relative, so the XSLT is found only if a ReportExtras folder sits beside
                // the report file.
                xtWriter.WriteRaw("\r\n<?xml-stylesheet type=\"text/xsl\" href=\"ReportExtras/XSLTReportTransform-HTML.xslt\"?>");
                xtWriter.WriteStartElement("doc");

                xtWriter.WriteStartElement("head");
                xtWriter.WriteStartElement("title");
                xtWriter.WriteString(szCreatedDate);
                xtWriter.WriteEndElement();
                xtWriter.WriteEndElement();

                xtWriter.WriteStartElement("body");

                xtWriter.WriteStartElement("h2");
                xtWriter.WriteString(Application.ProductName + " Event Report");
                xtWriter.WriteEndElement();

                xtWriter.WriteStartElement("p");
                xtWriter.WriteString("Created: " + szCreatedDate);
                xtWriter.WriteString(".");
                xtWriter.WriteEndElement();

                xtWriter.WriteStartElement("p");
                xtWriter.WriteString("Scope: " + labelScope.Text);
                xtWriter.WriteEndElement();

                xtWriter.WriteStartElement("p");
                xtWriter.WriteString("Event types: " + GetEventTypes());
                xtWriter.WriteString(".");
                xtWriter.WriteEndElement();

                xtWriter.WriteStartElement("p");
                xtWriter.WriteString("Events between " + m_dtStartDate.ToLongDateString());
                xtWriter.WriteString(" and " + m_dtEndDate.ToLongDateString());
                xtWriter.WriteString(" (latest first).");
                xtWriter.WriteEndElement();

                xtWriter.WriteStartElement("events");

                XPathNavigator nav = doc.CreateNavigator();
                XPathExpression exprest = nav.Compile("x:events/x:event");
                exprest.SetContext(m_nsmgr);

                XPathExpression exprest2 = nav.Compile("x:lDateCreated");
                exprest2.SetContext(m_nsmgr);
                DateComparer ds = new DateComparer();
                exprest.AddSort(exprest2, ds);

                XPathNodeIterator it = nav.Select(exprest);
                while (it.MoveNext())
                {
                    xtWriter.WriteStartElement("event");
                    // get the event children nodes
                    XPathNodeIterator childIt = it.Current.SelectChildren("", "http://www.ixranix.com");
                    while (childIt.MoveNext())
                    {
                        // Each child of the event is copied as an element named after the source
                        // node's Name, holding reformatted, encoded or plain text.
                        xtWriter.WriteStartElement(childIt.Current.Name);
                        if (childIt.Current.Name == "lDateCreated")
                        {
                            try
                            {
                                // Dates are rewritten as the long date, then " @ ", then the short
                                // time. If parsing fails, the error is logged and the element is
                                // left empty.
                                DateTime d = DateTime.ParseExact(childIt.Current.Value, "yyyy-MM-ddTHH:mm:ss", (IFormatProvider)null);
                                xtWriter.WriteString(d.ToLongDateString() + " @ " + d.ToShortTimeString());
                            }
                            catch
                            {
                                m_log.Log("Bad date found in report xml.");
                            }
                        }
                        else if (childIt.Current.Name == "lBody")
                        {
                            // The body is HTML-encoded first and only then gets its break tags,
                            // and it is written raw. This way characters such as < in the event
                            // text come out as entities while the inserted tags stay markup. For
                            // example, "a<b\r\nc" becomes "a&lt;b<br></br>c".
                            string bodyText = System.Net.WebUtility.HtmlEncode(childIt.Current.Value);
                            string html = bodyText.Replace("\r\n\r\n", "<p></p>");
                            xtWriter.WriteRaw(html.Replace("\r\n", "<br></br>"));
                        }
                        else
                            xtWriter.WriteString(childIt.Current.Value);

                        xtWriter.WriteEndElement();
                    }
                    xtWriter.WriteEndElement();
                }

                // These end calls close, in order, the events, body and doc elements opened above.
                xtWriter.WriteEndElement();

                xtWriter.WriteEndElement();
                xtWriter.WriteEndElement();
                xtWriter.WriteEndDocument();

                xtWriter.Flush();
            }
            catch (Exception ex)
            {
                m_log.Log(DDSErrorLib.LBLogger.Level.SEVERE, ex.Message);
                // any error, just assume there is no report and carry on
                szFileName = null;
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }

            // let mainform know that we've generated a report for its file list
            m_mainForm.NewReportGenerated(szFileName);
        }

        private string GetEventTypes()
        {
            return m_szEventTypes;
        }

        public void NewScope(BaseTreeNode node)
        {

        }

        //newscope is called when the treeview changes scope
        //we need to regenerate report based on new scope
        public void NewScope(BaseTreeNode node, bool bUpdateNow)
        {
            try
            {
                string szScope = null;

                // Each known node type maps to scope text for the label. An unknown type disables
                // the buttons, shows a prompt and returns before the object table is rebuilt or a
                // refresh runs, so the previous table is kept.
                switch (node.m_tntType)
                {
                    case BaseTreeNode.TREENODE_TYPE.TNT_WORKSTATIONS:
                        szScope = "all Workstations on the " + Application.ProductName + " network";
                        break;
                    case BaseTreeNode.TREENODE_TYPE.TNT_RESTORE_ONLY_WORKSTATIONS:
                        szScope = "all Restore-Only Workstations on the " + Application.ProductName + " network";
                        break;
                    case BaseTreeNode.TREENODE_TYPE.TNT_FILESERVERS:
                        szScope = "all File Servers on the " + Application.ProductName + " network";
                        break;
                    case BaseTreeNode.TREENODE_TYPE.TNT_CLIENT_OBJECT_FOLDER:
                        szScope = "Client Group '" + node.Text + "'";
                        break;
                    case BaseTreeNode.TREENODE_TYPE.TNT_CLIENT:
                        ClientTreeNode workstation = (ClientTreeNode)node;
                        // For a client node, restore-only is checked before file server, so a node
                        // that is both is described as restore-only.
                        if (workstation.RestoreOnly == true)
                            szScope = "Restore-Only Workstation '" + node.Text + "'";
                        else if (workstation.FileServer == true)
                            szScope = "File Server '" + node.Text + "'";
                        else
                            szScope = "Workstation '" + node.Text + "'";
                        break;
                    case BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSERVER:
                        szScope = "Backup Server '" + node.Text + "'";
                        break;
                    case BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSERVERS:
                        szScope = "all Backup Servers on the " + Application.ProductName + " network";
                        break;
                    case BaseTreeNode.TREENODE_TYPE.TNT_ALL_STORES:
                        szScope = "all events on the " + Application.ProductName + " network";
                        break;
                    default:
                        // tree node is one we don't know about
                        buttonOptions.Enabled = false;
                        buttonGetReport.Enabled = false;
                        labelScope.Text = "Select a client group or individual client machine to report on from the left-hand tree.";
                        return;
                }

                buttonOptions.Enabled = true;
                buttonGetReport.Enabled = true;

                // build the server object ID hashtable
                // this gets passed back to the server
                // so it can get info about all objects we want
                m_ServerObjectIDHashtable.Clear();
                // The node fills the table, which was cleared just before, with object IDs grouped
                // by server. RefreshEvents later passes this table to GetEventInfo.
                node.GetObjectIDByServer(m_ServerObjectIDHashtable);

                //set the label that shows whats happening
                labelScope.Text = "Reporting for " + szScope + ".";

                // Passing false only updates the scope; events are fetched by a later refresh,
                // such as the one that runs when the control becomes visible.
                if (bUpdateNow == true)
                    RefreshEvents();
            }
            catch (Exception ex)
            {
                m_log.Log(DDSErrorLib.LBLogger.Level.SEVERE, ex.ToString());
            }
        }

        //decrypt the data to xml
        private string DecryptString(string szEncryptedPassword, byte[] Key, byte[] IV)
        {
            // Takes the UTF-16 bytes of the input, decrypts them with the default
            // SymmetricAlgorithm using the given key and IV, reads the output in 4096-byte chunks,
            // and decodes the result as UTF-16. Any exception leaves the returned string empty.
            string szDecrypted = "";
            MemoryStream msDecrypt = null;
            CryptoStream csDecrypt = null;

            try
            {
                msDecrypt = new MemoryStream((new UnicodeEncoding()).GetBytes(szEncryptedPassword));
                SymmetricAlgorithm sa = SymmetricAlgorithm.Create();
                csDecrypt = new CryptoStream(msDecrypt, sa.CreateDecryptor(Key, IV), CryptoStreamMode.Read);

                MemoryStream dataStream = new MemoryStream();
                byte[] data;
                int read = 0;
                while (true)
                {
                    data = new byte[4096];
                    read = csDecrypt.Read(data, 0, 4096);
                    if (read == 0) break;
                    dataStream.Write(data, 0, read);
                }
                csDecrypt.Close();
                csDecrypt = null;
                msDecrypt.Close();
                msDecrypt = null;
                byte[] decrypted = dataStream.ToArray();
                dataStream.Close();

                szDecrypted = (new UnicodeEncoding()).GetString(decrypted);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    if (csDecrypt != null)
                        csDecrypt.Close();

                    if (msDecrypt != null)
                        msDecrypt.Close();
                }
                catch { }
            }

            return szDecrypted;
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {

        }

        private string GetLevelsFromEventTypes()
        {
            // Builds a comma-separated list of level numbers for the server query by searching
            // m_szEventTypes for substrings, in the order Errors, Warnings, Information. For
            // example, "Information, Errors" gives "5,2" and the default gives "5,3,2". An empty
            // result makes RefreshEvents stop with a message.
            string szRet = "";
            if (m_szEventTypes.IndexOf("Errors") != -1)
                szRet = szRet + "5";
            if (m_szEventTypes.IndexOf("Warnings") != -1)
            {
                if (szRet.Length > 0)
                    szRet = szRet + ",";
                szRet = szRet + "3";
            }
            if (m_szEventTypes.IndexOf("Information") != -1)
            {
                if (szRet.Length > 0)
                    szRet = szRet + ",";
                szRet = szRet + "2";
            }

            return szRet;
        }

        private void RefreshEvents()
        {
            // The list is cleared first, so every early return below leaves it empty.
            listViewReports.Items.Clear();

            if (m_BrowserEngine == null)
                return;

            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            string szLevels = GetLevelsFromEventTypes();
            if (szLevels.Length == 0)
            {
                Telerik.WinControls.RadMessageBox.Show((IWin32Window)this, "You must select at least 1 event level.");
                return;
            }

            DateTime dtStart = m_dtStartDate;
            DateTime dtEnd = m_dtEndDate;

            if (dtEnd < dtStart)
            {
                Telerik.WinControls.RadMessageBox.Show((IWin32Window)this, "The start date cannot be after the end date.");
                return;
            }

            // Both dates are sent as yyyy/MM/dd with no time, so the end is moved forward one day
            // to take in events on the end day itself.
            dtEnd = dtEnd.AddDays(1);

            Hashtable xmldataHashtable = m_BrowserEngine.GetEventInfo(m_ServerObjectIDHashtable,
                                                                      szLevels,
                                                                      dtStart.ToString("yyyy/MM/dd"),
                                                                      dtEnd.ToString("yyyy/MM/dd"));
            string xsdText = null;
            StringBuilder builder = new StringBuilder();

            // enumerate through the hashtable to build the XML
            // we need for the report
            IDictionaryEnumerator myEnumerator = xmldataHashtable.GetEnumerator();

            while (myEnumerator.MoveNext())
            {
                // Each entry is one server's encrypted reply, which the main form decrypts using
                // the entry's key.
                string xmlSweetData = m_mainForm.DecryptData(myEnumerator.Value.ToString(), myEnumerator.Key.ToString());

                // The merged text takes the header of the first usable reply up to DataStart, then
                // each reply's section from DataStart up to DataEnd, then the tail from DataEnd of
                // the first usable reply. Replies missing either marker are skipped. For example,
                // "H<!--DataStart-->A<!--DataEnd-->T" and "H<!--DataStart-->B<!--DataEnd-->T" give
                // "H<!--DataStart-->A<!--DataStart-->B<!--DataEnd-->T".
                int start = xmlSweetData.IndexOf("<!--DataStart-->");
                int end = xmlSweetData.IndexOf("<!--DataEnd-->");

                if (start != -1 && end != -1)
                {
                    if (builder.Length == 0)
                        builder.Append(xmlSweetData.Substring(0, start));

                    if (xsdText == null)
                        xsdText = xmlSweetData.Substring(end);

                    builder.Append(xmlSweetData.Substring(start, end - start));
                }
            }

            // The tail is added only when some reply had both markers. Otherwise the string stays
            // empty and loading it fails and is logged.
            if (builder.Length != 0)
                builder.Append(xsdText);

            LoadXmlReportElements(builder.ToString());

            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void checkBoxErrors_CheckedChanged(object sender, EventArgs e)
        {
            RefreshEvents();
        }

        private void checkBoxWarnings_CheckedChanged(object sender, EventArgs e)
        {
            RefreshEvents();
        }

        private void checkBoxInfo_CheckedChanged(object sender, EventArgs e)
        {
            RefreshEvents();
        }

        private void dateTimePickerStart_ValueChanged(object sender, EventArgs e)
        {
            RefreshEvents();
        }

        private void dateTimePickerEnd_ValueChanged(object sender, EventArgs e)
        {
            RefreshEvents();
        }

        private void EventsControl_VisibleChanged(object sender, EventArgs e)
        {
            // The list is fetched again every time the control becomes visible.
            if (this.Visible == true)
                RefreshEvents();
        }

        private void buttonOptions_Click(object sender, EventArgs e)
        {

        }

        private void UpdateOptionsText()
        {
            // The label reads as the long start date, " to ", the long end date, and then the
            // event types in brackets.
            labelOptions.Text = m_dtStartDate.ToLongDateString() + " to " + m_dtEndDate.ToLongDateString() +
                                " (" + m_szEventTypes + ").";
        }

        private void AutoFitColumns()
        {
            float f = 0;

            // Adds up the widths of every column except the last. The last column gets whatever
            // list width is left minus 30, but never less than 100. For example, the designer
            // widths 100+120+150+50 = 420 in an 844-wide list give 844-420-30 = 394.
            for (int a = 0; a != listViewReports.Columns.Count - 1; a++)
            {
                f += listViewReports.Columns[a].Width;
            }

            float lastwidth = (listViewReports.Width - f) - 30;
            if (lastwidth < 100)
                lastwidth = 100;

            this.listViewReports.Columns[listViewReports.Columns.Count - 1].Width = lastwidth;
        }

        #endregion

        private void linkLabelOptions_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The dialog starts with the current range and types. Only OK copies its values back,
            // updates the options label and fetches the events again; the dialog is disposed
            // either way.
            EventOptionsDlg dlg = new EventOptionsDlg();
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.StartDate = m_dtStartDate;
            dlg.EndDate = m_dtEndDate;
            dlg.EventTypes = m_szEventTypes;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                m_dtStartDate = dlg.StartDate;
                m_dtEndDate = dlg.EndDate;
                m_szEventTypes = dlg.EventTypes;
                UpdateOptionsText();
                RefreshEvents();
            }
            dlg.Dispose();
        }

        private void linkLabelSaveAsReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Saves what m_doc holds from the last load; it does not fetch the events again.
            GenerateReport(m_doc);
        }

        private void linkLabelRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            RefreshEvents();
        }


        private void listViewReports_DoubleClick(object sender, EventArgs e)
        {
        }

        private void listViewReports_CellFormatting(object sender, Telerik.WinControls.UI.ListViewCellFormattingEventArgs e)
        {
            Telerik.WinControls.UI.DetailListViewDataCellElement element = e.CellElement as Telerik.WinControls.UI.DetailListViewDataCellElement;

            // Cells in the selected row get the shared selected-cell colour for both border and
            // background. Other cells have those local values reset so they fall back to their
            // default colours.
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

        private void listViewReports_ItemMouseDoubleClick(object sender, Telerik.WinControls.UI.ListViewItemEventArgs e)
        {
            // The details dialog opens only when exactly one item is selected. It receives m_doc,
            // the namespace manager and the list itself.
            if (this.listViewReports.SelectedItems.Count == 1)
            {
                //show event details dialog
                EventDetailsDlg dlg = new EventDetailsDlg();
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.XmlDoc = this.m_doc;
                dlg.XmlNamespaceMgr = m_nsmgr;
                dlg.ListView = listViewReports;
                dlg.ShowDialog(this);
                dlg.Dispose();
            }
        }
    }
}

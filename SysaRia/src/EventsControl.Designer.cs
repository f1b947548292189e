using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using NorleVan;
using DDSClientServices;

namespace SysaRia
{
    partial class EventsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventsControl));
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn20 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 0", "Type");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn21 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 1", "Date/Time");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn22 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 2", "Computer (source)");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn23 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 3", "Code");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn24 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 4", "Description");
            this.labelScope = new System.Windows.Forms.Label();
            this.buttonGetReport = new System.Windows.Forms.Button();
            this.imageListReports = new System.Windows.Forms.ImageList(this.components);
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonOptions = new System.Windows.Forms.Button();
            this.labelOptions = new System.Windows.Forms.Label();
            this.panelTop = new System.Windows.Forms.Panel();
            this.tabPanelFX1 = new NorleVan.TabPanelFX();
            this.panelTopLeft = new System.Windows.Forms.Panel();
            this.panelTopRight = new System.Windows.Forms.Panel();
            this.panelMiddle = new System.Windows.Forms.Panel();
            this.listViewReports = new Telerik.WinControls.UI.RadListView();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabelSaveAsReport = new System.Windows.Forms.LinkLabel();
            this.linkLabelRefresh = new System.Windows.Forms.LinkLabel();
            this.linkLabelOptions = new System.Windows.Forms.LinkLabel();
            this.label2 = new System.Windows.Forms.Label();
            this.panelTop.SuspendLayout();
            this.tabPanelFX1.SuspendLayout();
            this.panelTopLeft.SuspendLayout();
            this.panelMiddle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewReports)).BeginInit();
            this.panelBottom.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelScope
            // 
            this.labelScope.BackColor = System.Drawing.Color.Transparent;
            this.labelScope.Location = new System.Drawing.Point(8, 8);
            this.labelScope.Name = "labelScope";
            this.labelScope.Size = new System.Drawing.Size(702, 16);
            this.labelScope.TabIndex = 0;
            // 
            // buttonGetReport
            // 
            this.buttonGetReport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonGetReport.Location = new System.Drawing.Point(408, 72);
            this.buttonGetReport.Name = "buttonGetReport";
            this.buttonGetReport.Size = new System.Drawing.Size(112, 24);
            this.buttonGetReport.TabIndex = 2;
            this.buttonGetReport.Text = "Save as report";
            this.buttonGetReport.Visible = false;
            this.buttonGetReport.Click += new System.EventHandler(this.buttonGetReport_Click);
            // 
            // imageListReports
            // 
            this.imageListReports.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListReports.ImageStream")));
            this.imageListReports.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListReports.Images.SetKeyName(0, "information.png");
            this.imageListReports.Images.SetKeyName(1, "information.png");
            this.imageListReports.Images.SetKeyName(2, "information.png");
            this.imageListReports.Images.SetKeyName(3, "warning.png");
            this.imageListReports.Images.SetKeyName(4, "error.png");
            this.imageListReports.Images.SetKeyName(5, "error.png");
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRefresh.Location = new System.Drawing.Point(328, 72);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(75, 23);
            this.buttonRefresh.TabIndex = 5;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.Visible = false;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // buttonOptions
            // 
            this.buttonOptions.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOptions.Location = new System.Drawing.Point(248, 72);
            this.buttonOptions.Name = "buttonOptions";
            this.buttonOptions.Size = new System.Drawing.Size(75, 23);
            this.buttonOptions.TabIndex = 6;
            this.buttonOptions.Text = "Options";
            this.buttonOptions.Visible = false;
            this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
            // 
            // labelOptions
            // 
            this.labelOptions.BackColor = System.Drawing.Color.Transparent;
            this.labelOptions.Location = new System.Drawing.Point(8, 24);
            this.labelOptions.Name = "labelOptions";
            this.labelOptions.Size = new System.Drawing.Size(440, 16);
            this.labelOptions.TabIndex = 0;
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.tabPanelFX1);
            this.panelTop.Controls.Add(this.buttonOptions);
            this.panelTop.Controls.Add(this.buttonRefresh);
            this.panelTop.Controls.Add(this.buttonGetReport);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(844, 48);
            this.panelTop.TabIndex = 7;
            // 
            // tabPanelFX1
            // 
            this.tabPanelFX1.Body = "";
            this.tabPanelFX1.BodyBorderWidth = 16;
            this.tabPanelFX1.BorderAlpha = ((byte)(255));
            this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX1.BorderWidth = 1;
            this.tabPanelFX1.Controls.Add(this.panelTopLeft);
            this.tabPanelFX1.Controls.Add(this.panelTopRight);
            this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX1.FillAlpha = ((byte)(255));
            this.tabPanelFX1.FillColor = System.Drawing.Color.White;
            this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
            this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX1.Name = "tabPanelFX1";
            this.tabPanelFX1.ShowBottomBorder = true;
            this.tabPanelFX1.Size = new System.Drawing.Size(844, 48);
            this.tabPanelFX1.TabIndex = 7;
            this.tabPanelFX1.Title = "Events";
            this.tabPanelFX1.TitleBarHeight = 20;
            // 
            // panelTopLeft
            // 
            this.panelTopLeft.BackColor = System.Drawing.Color.Transparent;
            this.panelTopLeft.Controls.Add(this.labelOptions);
            this.panelTopLeft.Controls.Add(this.labelScope);
            this.panelTopLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTopLeft.Location = new System.Drawing.Point(0, 0);
            this.panelTopLeft.Name = "panelTopLeft";
            this.panelTopLeft.Size = new System.Drawing.Size(748, 48);
            this.panelTopLeft.TabIndex = 2;
            // 
            // panelTopRight
            // 
            this.panelTopRight.BackColor = System.Drawing.Color.Transparent;
            this.panelTopRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelTopRight.Location = new System.Drawing.Point(748, 0);
            this.panelTopRight.Name = "panelTopRight";
            this.panelTopRight.Size = new System.Drawing.Size(96, 48);
            this.panelTopRight.TabIndex = 1;
            // 
            // panelMiddle
            // 
            this.panelMiddle.Controls.Add(this.listViewReports);
            this.panelMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMiddle.Location = new System.Drawing.Point(0, 48);
            this.panelMiddle.Name = "panelMiddle";
            this.panelMiddle.Size = new System.Drawing.Size(844, 344);
            this.panelMiddle.TabIndex = 8;
            // 
            // listViewReports
            // 
            this.listViewReports.AllowColumnReorder = false;
            listViewDetailColumn20.HeaderText = "Type";
            listViewDetailColumn20.Width = 100F;
            listViewDetailColumn21.HeaderText = "Date/Time";
            listViewDetailColumn21.Width = 120F;
            listViewDetailColumn22.HeaderText = "Computer (source)";
            listViewDetailColumn22.Width = 150F;
            listViewDetailColumn23.HeaderText = "Code";
            listViewDetailColumn23.Width = 50F;
            listViewDetailColumn24.HeaderText = "Description";
            this.listViewReports.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[] {
            listViewDetailColumn20,
            listViewDetailColumn21,
            listViewDetailColumn22,
            listViewDetailColumn23,
            listViewDetailColumn24});
            this.listViewReports.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewReports.ImageList = this.imageListReports;
            this.listViewReports.ItemSpacing = -1;
            this.listViewReports.Location = new System.Drawing.Point(0, 0);
            this.listViewReports.Name = "listViewReports";
            this.listViewReports.SelectLastAddedItem = false;
            this.listViewReports.Size = new System.Drawing.Size(844, 344);
            this.listViewReports.TabIndex = 5;
            this.listViewReports.Text = "radListView1";
            this.listViewReports.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
            this.listViewReports.ItemMouseDoubleClick += new Telerik.WinControls.UI.ListViewItemEventHandler(this.listViewReports_ItemMouseDoubleClick);
            this.listViewReports.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.listViewReports_CellFormatting);
            this.listViewReports.DoubleClick += new System.EventHandler(this.listViewReports_DoubleClick);
            // 
            // panelBottom
            // 
            this.panelBottom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelBottom.Controls.Add(this.panelButtons);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 392);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(844, 24);
            this.panelBottom.TabIndex = 9;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.label1);
            this.panelButtons.Controls.Add(this.linkLabelSaveAsReport);
            this.panelButtons.Controls.Add(this.linkLabelRefresh);
            this.panelButtons.Controls.Add(this.linkLabelOptions);
            this.panelButtons.Controls.Add(this.label2);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelButtons.Location = new System.Drawing.Point(592, 0);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(248, 20);
            this.panelButtons.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(85, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(8, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "|";
            // 
            // linkLabelSaveAsReport
            // 
            this.linkLabelSaveAsReport.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelSaveAsReport.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelSaveAsReport.Location = new System.Drawing.Point(96, 4);
            this.linkLabelSaveAsReport.Name = "linkLabelSaveAsReport";
            this.linkLabelSaveAsReport.Size = new System.Drawing.Size(88, 16);
            this.linkLabelSaveAsReport.TabIndex = 0;
            this.linkLabelSaveAsReport.TabStop = true;
            this.linkLabelSaveAsReport.Text = "Save As Report";
            this.linkLabelSaveAsReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSaveAsReport_LinkClicked);
            // 
            // linkLabelRefresh
            // 
            this.linkLabelRefresh.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelRefresh.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelRefresh.Location = new System.Drawing.Point(192, 4);
            this.linkLabelRefresh.Name = "linkLabelRefresh";
            this.linkLabelRefresh.Size = new System.Drawing.Size(48, 16);
            this.linkLabelRefresh.TabIndex = 0;
            this.linkLabelRefresh.TabStop = true;
            this.linkLabelRefresh.Text = "Refresh";
            this.linkLabelRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRefresh_LinkClicked);
            // 
            // linkLabelOptions
            // 
            this.linkLabelOptions.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelOptions.LinkColor = System.Drawing.Color.MidnightBlue;
            this.linkLabelOptions.Location = new System.Drawing.Point(27, 4);
            this.linkLabelOptions.Name = "linkLabelOptions";
            this.linkLabelOptions.Size = new System.Drawing.Size(56, 16);
            this.linkLabelOptions.TabIndex = 0;
            this.linkLabelOptions.TabStop = true;
            this.linkLabelOptions.Text = "Options...";
            this.linkLabelOptions.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelOptions_LinkClicked);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(182, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(8, 23);
            this.label2.TabIndex = 1;
            this.label2.Text = "|";
            // 
            // EventsControl
            // 
            this.Controls.Add(this.panelMiddle);
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.panelBottom);
            this.Name = "EventsControl";
            this.Size = new System.Drawing.Size(844, 416);
            this.Load += new System.EventHandler(this.ReportingControl_Load);
            this.SizeChanged += new System.EventHandler(this.ReportingControl_SizeChanged);
            this.VisibleChanged += new System.EventHandler(this.EventsControl_VisibleChanged);
            this.panelTop.ResumeLayout(false);
            this.tabPanelFX1.ResumeLayout(false);
            this.panelTopLeft.ResumeLayout(false);
            this.panelMiddle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listViewReports)).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region members
        private Label labelScope;
        private Button buttonGetReport;
        private ImageList imageListReports;
        private ShellIconManager m_shellIconManager = new ShellIconManager();
        private string m_szReportFolderPath = "c:\\EvdaTo\\";
        public BrowserEngine m_BrowserEngine;
        private Hashtable m_ServerObjectIDHashtable = new Hashtable();
        private Button buttonRefresh;
        private MainForm m_mainForm;
        private XmlDocument m_doc = new XmlDocument();
        private Button buttonOptions;
        private XmlNamespaceManager m_nsmgr;
        private string m_szEventTypes = "Information, Warnings, Errors";
        private DateTime m_dtStartDate;
        private DateTime m_dtEndDate;
        private Label labelOptions;
        private string[] m_ErrorLevels = new string[] {"Information", "Information", "Information", "Warning", "Error", "Error"};
        private Panel panelTop;
        private Panel panelMiddle;
        private Panel panelBottom;
        private Panel panelButtons;
        private LinkLabel linkLabelRefresh;
        private LinkLabel linkLabelOptions;
        private Label label1;
        private Label label2;
        private LinkLabel linkLabelSaveAsReport;
        public DDSErrorLib.LBLogger m_log;
        private TabPanelFX tabPanelFX1;
        private Panel panelTopRight;
        private Panel panelTopLeft;
        #endregion

        private Telerik.WinControls.UI.RadListView listViewReports;

    }
}

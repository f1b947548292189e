using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DDSClientServices;
using DDSErrorLib;
using Telerik.WinControls.UI;

namespace SysaRia
{
    /// <summary>
    /// The admin console's main window: the tree of backup servers and clients (by kind and
    /// group) with each client's backup sets, folders and files, the folder contents list and the
    /// Events, Reports, Live Stats and Find Results tabs.
    /// </summary>
    public class MainForm : Form
    {
        #region Start

        /// <summary>
        /// Splash, then the client check when its registry setting asks for it, then the main
        /// window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            using (SplashDlg splash = new SplashDlg())
            {
                // Blocks until the splash closes, so the main window is built only after it.
                splash.ShowDialog();
            }
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Starts the browser engine and fills the tree before the window shows; the client check
        /// runs here when its registry setting asks for it. Without the client's ProductKey the
        /// engine refuses to start and the console closes.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The Load event is raised first, before any of the setup below.
            base.OnLoad(e);
            try
            {
                // The constructor throws when the engine cannot start. The form then closes before
                // anything uses the engine, and FormClosing skips Stop while m_BrowserEngine is
                // null.
                m_BrowserEngine = new BrowserEngine();
            }
            catch (Exception exc)
            {
                m_log.LogException(exc);
                Telerik.WinControls.RadMessageBox.Show(this, exc.Message, Application.ProductName);
                Close();
                return;
            }
            // Subscribed before Start, so a login request raised once the engine runs reaches the
            // prompt.
            m_BrowserEngine.LoginRequiredEH += new ServerLoginRequiredEventHandler(OnServerLoginRequired);
            m_BrowserEngine.Start();

            string szErr = "";
            // A failure is only logged, and loading goes on. Restores, previews and deletes go
            // through these services later.
            if (!m_peerServices.Init(SystemInformation.ComputerName, ref szErr))
            {
                m_log.Log(LBLogger.Level.Warning, "Failed to initialise remoting services: " + szErr);
            }

            // The engine only exists from here on, so the controls receive it now rather than in
            // InitializeComponent.
            eventsControl.m_BrowserEngine = m_BrowserEngine;
            reportingControl.m_BrowserEngine = m_BrowserEngine;
            statsUC.m_BrowserEngine = m_BrowserEngine;

            // Replaces the empty tree the constructor built. Every m_btn node field points at a
            // new node after this.
            BuildTree(GetActiveServers());
            // Must follow BuildTree, which creates the kind nodes the clients are filed under.
            PopulateClients();
            // Raises AfterSelect, so the root's contents show in the list.
            treeView.SelectedNode = m_btnRoot;
            if (ClientCheckerDlg.ValidateClientsOnStartup())
            {
                DoClientCheck(m_btnClients);
            }
        }

        #endregion

        #region Icon indexes and description

        // Indexes into the folder contents image list, which the tree shares.
        public static int WORKSTATION_ICON_INDEX = FolderContentsListViewUC.WORKSTATION_ICON_INDEX;
        public static int RESTOREONLY_ICON_INDEX = FolderContentsListViewUC.RESTOREONLY_ICON_INDEX;
        public static int FILESERVER_ICON_INDEX = FolderContentsListViewUC.FILESERVER_ICON_INDEX;

        /// <summary>
        /// The assembly's Description attribute, or the product name when it has none.
        /// </summary>
        public static readonly string m_szDescription = GetDescription();

        private static string GetDescription()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            return (attributes.Length != 0) ? ((AssemblyDescriptionAttribute)attributes[0]).Description : Application.ProductName;
        }

        #endregion

        #region Members

        private BrowserEngine m_BrowserEngine;
        private DDSClientPeerRemotingServices m_peerServices = new DDSClientPeerRemotingServices();
        private LBLogger m_log = new LBLogger("Network Explorer");
        private MachineStats m_MachineStats;
        private int m_iTreeUpdates = 0;

        private TreeView treeView = new TreeView();
        private ImageList imageListTree = new ImageList();
        private TabControl tabControl = new TabControl();
        private FolderContentsListViewUC folderContentsListViewUC = new FolderContentsListViewUC();
        private EventsControl eventsControl = new EventsControl();
        private ReportingControl reportingControl = new ReportingControl();
        private StatsUC statsUC = new StatsUC();
        private FindResultsUC findResultsUC = new FindResultsUC();
        private TabPage tabPageContents = new TabPage("Contents");
        private TabPage tabPageEvents = new TabPage("Events");
        private TabPage tabPageReports = new TabPage("Reports");
        private TabPage tabPageStats = new TabPage("Live Stats");
        private TabPage tabPageFind = new TabPage("Find Results");

        internal BaseTreeNode m_btnRoot;
        internal BaseTreeNode m_btnClients;
        internal BaseTreeNode m_btnServers;
        internal BaseTreeNode m_btnWorkstations;
        internal BaseTreeNode m_btnRestoreOnly;
        internal BaseTreeNode m_btnFileServers;

        #endregion

        public MainForm()
        {
            InitializeComponent();
            m_MachineStats = new MachineStats(this);
            statsUC.m_log = m_log;
            findResultsUC.m_log = m_log;
            // An empty tree, so the node fields are never null before OnLoad fills the tree. The
            // engine does not exist yet.
            BuildTree(new string[0][]);
        }

        /// <summary>
        /// Controls dock from the last added to the first. The tree therefore takes the left edge,
        /// the splitter sits beside it and the tab control fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            imageListTree.ColorDepth = ColorDepth.Depth32Bit;
            imageListTree.ImageSize = new Size(16, 16);
            // Blank placeholder art: as many images as the folder contents list indexes.
            for (int i = 0; i != 29; i++)
            {
                imageListTree.Images.Add(new Bitmap(16, 16));
            }
            treeView.Dock = DockStyle.Left;
            treeView.Width = 260;
            treeView.HideSelection = false;
            treeView.ImageList = imageListTree;
            treeView.BeforeExpand += new TreeViewCancelEventHandler(treeView_BeforeExpand);
            treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelect);

            folderContentsListViewUC.Dock = DockStyle.Fill;
            folderContentsListViewUC.m_eventAction += new FCLVActionEventHandler(folderContentsListViewUC_m_eventAction);
            eventsControl.Dock = reportingControl.Dock = statsUC.Dock = findResultsUC.Dock = DockStyle.Fill;
            eventsControl.mainForm = this;
            eventsControl.m_log = m_log;
            reportingControl.m_log = m_log;
            reportingControl.mainForm = this;
            // Loaded before they go on their tabs (a control on an unshown tab loads only when the tab
            // is first shown): each sets the reports folder, and the Reports control makes it and its
            // support files, so a report can be saved before the Reports tab is ever opened.
            eventsControl.CreateControl();
            reportingControl.CreateControl();
            statsUC.mainForm = this;
            findResultsUC.mainForm = this;
            tabPageContents.Controls.Add(folderContentsListViewUC);
            tabPageEvents.Controls.Add(eventsControl);
            tabPageReports.Controls.Add(reportingControl);
            tabPageStats.Controls.Add(statsUC);
            tabPageFind.Controls.Add(findResultsUC);
            tabControl.TabPages.AddRange(new TabPage[] { tabPageContents, tabPageEvents, tabPageReports, tabPageStats, tabPageFind });
            tabControl.Dock = DockStyle.Fill;
            tabControl.SelectedIndexChanged += new EventHandler(tabControl_SelectedIndexChanged);

            MainMenu menu = new MainMenu();
            MenuItem menuFile = menu.MenuItems.Add("&File");
            menuFile.MenuItems.Add("&Refresh", new EventHandler(delegate { RefreshCurrentlySelectedNode(); }));
            menuFile.MenuItems.Add("E&xit", new EventHandler(delegate { Close(); }));
            MenuItem menuTools = menu.MenuItems.Add("&Tools");
            menuTools.MenuItems.Add("&Find...", new EventHandler(menuFind_Click));
            menuTools.MenuItems.Add("&Backup Set Verification...", new EventHandler(delegate { DoClientCheck(SelectedNode ?? m_btnClients); }));
            MenuItem menuHelp = menu.MenuItems.Add("&Help");
            menuHelp.MenuItems.Add("&About...", new EventHandler(delegate { using (AboutDlg dlg = new AboutDlg()) dlg.ShowDialog(this); }));
            Menu = menu;

            Controls.Add(tabControl);
            Controls.Add(new Splitter() { Dock = DockStyle.Left });
            Controls.Add(treeView);
            Text = m_szDescription;
            Size = new Size(1000, 680);
            StartPosition = FormStartPosition.CenterScreen;
            FormClosing += new FormClosingEventHandler(delegate { statsUC.Suspend(); if (m_BrowserEngine != null) m_BrowserEngine.Stop(); });
        }

        #region Tree building

        private BaseTreeNode SelectedNode
        {
            // Null when nothing is selected. The cast assumes every node in the tree is a
            // BaseTreeNode.
            get { return (BaseTreeNode)treeView.SelectedNode; }
        }

        private static BaseTreeNode NewFolderNode(string szText, BaseTreeNode.TREENODE_TYPE type, int iImageIndex)
        {
            BaseTreeNode node = new BaseTreeNode(szText);
            node.Type = type;
            // Marked populated, so expanding or selecting it never asks the servers. Its children
            // and entries come from BuildTree.
            node.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_POPULATED;
            node.ImageIndex = node.SelectedImageIndex = iImageIndex;
            return node;
        }

        /// <summary>
        /// Each active server as its address and its friendly name; a server given as
        /// "address;name" keeps the name, a plain address stands for both.
        /// </summary>
        private string[][] GetActiveServers()
        {
            string[] aszServers = new string[0];
            // The engine may hand back null, which the loop below treats as no servers.
            m_BrowserEngine.GetActiveServers(ref aszServers, true);
            List<string[]> servers = new List<string[]>();
            foreach (string szServer in aszServers ?? new string[0])
            {
                // "host;Name" gives {"host", "Name"}. "host" and "host;" both give {"host",
                // "host"}. Text after a second ';' is ignored.
                string[] parts = szServer.Split(';');
                string szName = (parts.Length > 1 && parts[1].Length != 0) ? parts[1] : parts[0];
                servers.Add(new string[] { parts[0], szName });
            }
            return servers.ToArray();
        }

        /// <summary>
        /// Builds the network node holding the clients node, with the backup servers and the three
        /// kinds of client under it.
        /// </summary>
        internal void BuildTree(string[][] servers)
        {
            // Every node is rebuilt. Nodes held from an earlier build are no longer in the tree.
            treeView.Nodes.Clear();
            m_btnRoot = NewFolderNode(Application.ProductName + " Network", BaseTreeNode.TREENODE_TYPE.TNT_ALL_STORES, FolderContentsListViewUC.BACKUPSERVERS_ICON_INDEX);
            m_btnClients = NewFolderNode("Clients", BaseTreeNode.TREENODE_TYPE.TNT_CLIENTS, FolderContentsListViewUC.CLIENT_GROUP_ICON_INDEX);
            m_btnRoot.Nodes.Add(m_btnClients);
            // Each folder node also lists its children as folder entries, which is what the
            // contents list shows.
            m_btnRoot.m_alFolderContents.Add(new DirectoryFileFolderEntry(m_btnRoot, m_btnClients) { m_szName = m_btnClients.Text });
            m_btnServers = NewFolderNode("Backup Servers", BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSERVERS, FolderContentsListViewUC.BACKUPSERVERS_ICON_INDEX);
            m_btnWorkstations = NewFolderNode("Workstations", BaseTreeNode.TREENODE_TYPE.TNT_WORKSTATIONS, FolderContentsListViewUC.WORKSTATIONS_ICON_INDEX);
            m_btnRestoreOnly = NewFolderNode("Restore-Only Workstations", BaseTreeNode.TREENODE_TYPE.TNT_RESTORE_ONLY_WORKSTATIONS, FolderContentsListViewUC.RESTORE_ONLY_WORKSTATIONS_ICON_INDEX);
            m_btnFileServers = NewFolderNode("File Servers", BaseTreeNode.TREENODE_TYPE.TNT_FILESERVERS, FolderContentsListViewUC.FILESERVERS_ICON_INDEX);

            m_btnClients.Nodes.Add(m_btnServers);
            m_btnClients.m_alFolderContents.Add(new ServersFileFolderEntry(m_btnClients, m_btnServers) { m_szName = m_btnServers.Text });
            foreach (BaseTreeNode kind in new BaseTreeNode[] { m_btnWorkstations, m_btnRestoreOnly, m_btnFileServers })
            {
                m_btnClients.Nodes.Add(kind);
                m_btnClients.m_alFolderContents.Add(new ClientsFileFolderEntry(m_btnClients, kind) { m_szName = kind.Text });
            }
            foreach (string[] server in servers)
            {
                ServerTreeNode serverNode = new ServerTreeNode(server[0], server[1]);
                // Marked populated, so the server node is never fetched like a client or folder.
                serverNode.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_POPULATED;
                serverNode.ImageIndex = serverNode.SelectedImageIndex = 9;
                m_btnServers.Nodes.Add(serverNode);
                m_btnServers.m_alFolderContents.Add(new ServerFileFolderEntry(m_btnServers, serverNode) { m_szName = serverNode.Text });
            }
            treeView.Nodes.Add(m_btnRoot);
            // Builds the tree with the groups already opened.
            m_btnRoot.ExpandAll();
        }

        /// <summary>
        /// Asks every server for its clients and files them under their kind and group.
        /// </summary>
        private void PopulateClients()
        {
            // Keyed by server. Each value is that server's client data, parsed with the key as its
            // server.
            Hashtable htClients = m_BrowserEngine.GetChildObjectInfo(DBackupCommsEngine.ObjectTypes.objClient, 0);
            foreach (DictionaryEntry entry in htClients)
            {
                ParseClients(DecryptData(entry.Value.ToString(), entry.Key.ToString()), entry.Key.ToString());
            }
        }

        internal void ParseClients(string szXml, string szServer)
        {
            // A server with empty or blank data adds no clients.
            if (szXml == null || szXml.Trim().Length == 0)
            {
                return;
            }
            try
            {
                // Only this server's clients are lost on a parse error. The error is logged, and
                // the other servers are still parsed.
                new ClientDataParser().Parse(m_btnWorkstations, m_btnRestoreOnly, m_btnFileServers, szXml, szServer);
            }
            catch (Exception e)
            {
                m_log.LogException(e);
            }
        }

        public void BeginTreeUpdate()
        {
            // Calls may nest; only the outermost pair reaches the TreeView. Begin, Begin, End, End
            // calls BeginUpdate once and EndUpdate on the second End.
            if (m_iTreeUpdates++ == 0)
            {
                treeView.BeginUpdate();
            }
        }

        public void EndTreeUpdate()
        {
            // An End with no matching Begin changes nothing.
            if (m_iTreeUpdates > 0 && --m_iTreeUpdates == 0)
            {
                treeView.EndUpdate();
            }
        }

        #endregion

        #region Population of clients, backup sets and folders

        public bool PopulateTreeNodes(BaseTreeNode node)
        {
            return PopulateTreeNodes(node, new List<BaseTreeNode>());
        }

        /// <summary>
        /// Fetches the contents of a client, backup set or folder node from the backup servers
        /// and fills its child folder nodes (also added to alChildNodes) and its folder entries.
        /// </summary>
        public bool PopulateTreeNodes(BaseTreeNode node, List<BaseTreeNode> alChildNodes)
        {
            if (InvokeRequired)
            {
                // The tree may only be changed on the UI thread, so a call from another thread
                // runs there and waits for the result.
                return (bool)Invoke(new Func<BaseTreeNode, List<BaseTreeNode>, bool>(PopulateTreeNodes), node, alChildNodes);
            }
            // Only clients, sets, drives and folders have contents on the servers. Any other node
            // returns false and keeps its status.
            if (node.m_tntType != BaseTreeNode.TREENODE_TYPE.TNT_CLIENT && node.m_tntType != BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSET
                && node.m_tntType != BaseTreeNode.TREENODE_TYPE.TNT_DRIVE && node.m_tntType != BaseTreeNode.TREENODE_TYPE.TNT_FOLDER
                && node.m_tntType != BaseTreeNode.TREENODE_TYPE.TNT_SPECIALFOLDER)
            {
                return false;
            }
            string szPath = node.GetFullDDSPath();
            Hashtable htData = new Hashtable();
            // Below a set on a named server, only that server is asked. Otherwise every server is
            // asked and their listings are merged.
            string szServer = GetServerOfSet(node);
            if (szServer != null)
            {
                htData[szServer] = m_BrowserEngine.GetNamedServerDDSFolderData(szPath, szServer);
            }
            else
            {
                htData = m_BrowserEngine.GetDDSFolderData(szPath);
            }
            // This also drops the blank placeholder child that made the node expandable.
            node.Nodes.Clear();
            node.m_alFolderContents.Clear();
            foreach (DictionaryEntry entry in htData)
            {
                string szData = entry.Value.ToString();
                // A server that answers with an error is logged and skipped. The node is still
                // marked populated with what the others returned.
                if (DDSErrors.IsError(szData))
                {
                    m_log.Log(LBLogger.Level.Warning, "Failed to get folder data for " + szPath + " from " + entry.Key, szData);
                    continue;
                }
                ParseFolderData(node, DecryptData(szData, entry.Key.ToString()), entry.Key.ToString());
            }
            // Handed to the caller, so it can go on to the next level.
            foreach (BaseTreeNode child in node.Nodes)
            {
                alChildNodes.Add(child);
            }
            node.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_POPULATED;
            return true;
        }

        /// <summary>
        /// The server that holds the backup set above the node, or null for a client (and for the
        /// All Files set, which spans every server).
        /// </summary>
        private static string GetServerOfSet(BaseTreeNode node)
        {
            // Walks up to the nearest set, so a folder at any depth finds its server.
            for (BaseTreeNode n = node; n != null; n = (BaseTreeNode)n.Parent)
            {
                BackupSetTreeNode setNode = n as BackupSetTreeNode;
                if (setNode != null)
                {
                    // A set with no server, or the All Files set, means every server.
                    return (setNode.Server.Length != 0 && setNode.Text != "All Files") ? setNode.Server : null;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses one server's listing (key=value lines, an entry ending with "x"). Under a client
        /// the entries are backup sets; below, folders and the versions of files.
        /// </summary>
        internal static void ParseFolderData(BaseTreeNode parentNode, string szFolderData, string szServerIP)
        {
            // Collects one entry's key=value lines until its "x" line. An entry with no closing
            // "x" line is never added.
            Dictionary<string, string> entry = new Dictionary<string, string>();
            // Until the listing names them, the server's own key stands for its address, name and
            // host. IP, ServerFriendlyName and DDSServer lines change these for the entries after
            // them only.
            string szFriendlyName = szServerIP;
            string szHostName = szServerIP;
            foreach (string szRawLine in szFolderData.Split('\n'))
            {
                // Accepts both \n and \r\n line ends.
                string szLine = szRawLine.TrimEnd('\r');
                int iEquals = szLine.IndexOf('=');
                // Only the first '=' splits. "N=a=b" gives key N and value "a=b". A line with no
                // '=' is a bare key, as the "x" line is.
                string szKey = (iEquals != -1) ? szLine.Substring(0, iEquals) : szLine;
                string szValue = (iEquals != -1) ? szLine.Substring(iEquals + 1) : "";
                if (szKey == "IP")
                {
                    szServerIP = szValue;
                }
                else if (szKey == "ServerFriendlyName")
                {
                    szFriendlyName = szValue;
                }
                else if (szKey == "DDSServer")
                {
                    szHostName = szValue;
                }
                else if (szKey == "x")
                {
                    AddFolderEntry(parentNode, entry, szServerIP, szFriendlyName, szHostName);
                    entry.Clear();
                }
                else if (szKey.Length != 0)
                {
                    // A repeated key keeps its last value.
                    entry[szKey] = szValue;
                }
            }
        }

        private static void AddFolderEntry(BaseTreeNode parentNode, Dictionary<string, string> entry, string szServerIP, string szFriendlyName, string szHostName)
        {
            string szName, szType;
            entry.TryGetValue("N", out szName);
            entry.TryGetValue("T", out szType);
            // An entry without a name or a type is dropped.
            if (string.IsNullOrEmpty(szName) || szType == null)
            {
                return;
            }
            string szValue;
            if (parentNode.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_CLIENT)
            {
                // Under a client only "BS_" types are sets. A set name already listed by another
                // server is kept once, from the first server to list it.
                if (szType.IndexOf("BS_") != 0 || parentNode.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR, szName) != null)
                {
                    return;
                }
                // The text after "BS_" is hex: "BS_1A" gives flags 26. Text that is not hex throws
                // FormatException out of the parse.
                uint uiFlags = Convert.ToUInt32(szType.Substring(3), 16);
                BackupSetTreeNode setNode = new BackupSetTreeNode(szName);
                setNode.Flags = uiFlags;
                setNode.Server = szServerIP;
                setNode.ServerIP = szServerIP;
                setNode.ImageIndex = setNode.SelectedImageIndex = (szName == "All Files") ? FolderContentsListViewUC.ALLFILES_ICON_INDEX : FolderContentsListViewUC.BACKUPSET_SCHEDULED_ICON_INDEX;
                // A blank placeholder child, so the set shows an expand arrow until
                // PopulateTreeNodes replaces it.
                setNode.Nodes.Add(new BaseTreeNode(""));
                parentNode.Nodes.Add(setNode);
                BackupSetFileFolderEntry bsffe = new BackupSetFileFolderEntry(uiFlags, parentNode, setNode);
                bsffe.m_szName = szName;
                if (entry.TryGetValue("CT", out szValue)) bsffe.SetCreationTime(szValue);
                if (entry.TryGetValue("MT", out szValue)) bsffe.SetModifiedTime(szValue);
                if (entry.TryGetValue("BT", out szValue)) bsffe.SetBackupTime(szValue);
                bsffe.ServerIP = szServerIP;
                bsffe.ServerFriendlyName = szFriendlyName;
                parentNode.m_alFolderContents.Add(bsffe);
            }
            else if (szType == "DIR")
            {
                // A folder listed by several servers appears once. Its contents are merged when it
                // is populated, since every server is asked unless a set names one.
                if (parentNode.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR, szName) != null)
                {
                    return;
                }
                BaseTreeNode folderNode = new BaseTreeNode(szName);
                if (parentNode.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSET)
                {
                    // Directly under a set, a two-character name ending in ':', such as "C:", is a
                    // drive. Every other name there is a special folder.
                    bool bDrive = (szName.Length == 2 && szName[1] == ':');
                    folderNode.Type = bDrive ? BaseTreeNode.TREENODE_TYPE.TNT_DRIVE : BaseTreeNode.TREENODE_TYPE.TNT_SPECIALFOLDER;
                    folderNode.ImageIndex = folderNode.SelectedImageIndex = bDrive ? FolderContentsListViewUC.DRIVE_ICON_INDEX : FolderContentsListViewUC.SPECIALFOLDER_ICON_INDEX;
                }
                folderNode.Nodes.Add(new BaseTreeNode(""));
                parentNode.Nodes.Add(folderNode);
                DirectoryFileFolderEntry dffe = new DirectoryFileFolderEntry(parentNode, folderNode);
                dffe.m_szName = szName;
                parentNode.m_alFolderContents.Add(dffe);
            }
            else if (szType == "FILE" || szType == "RTF")
            {
                FileFolderEntry ffe = new FileFolderEntry(parentNode);
                ffe.m_szName = szName;
                if (entry.TryGetValue("S", out szValue)) ffe.SetOriginalSize(szValue);
                if (entry.TryGetValue("CS", out szValue)) ffe.SetCompressedSize(szValue);
                if (entry.TryGetValue("BT", out szValue)) ffe.SetBackupTime(szValue);
                if (entry.TryGetValue("CT", out szValue)) ffe.SetCreationTime(szValue);
                if (entry.TryGetValue("MT", out szValue)) ffe.SetModifiedTime(szValue);
                ffe.m_szHostDDSName = szHostName;
                ffe.m_szMasterExtension = entry.TryGetValue("ET", out szValue) ? szValue : null;
                ffe.m_bRTFile = (szType == "RTF");
                ffe.ServerIP = szServerIP;
                ffe.ServerFriendlyName = szFriendlyName;
                if (ffe.m_szMasterExtension == "lbd")
                {
                    // Never listed, as in the file versions browser.
                    return;
                }
                // Assumes a file entry found by name is always a primary. Any other entry type
                // makes the cast throw.
                PrimaryFileFolderEntry primary = (PrimaryFileFolderEntry)parentNode.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, szName);
                if (primary == null)
                {
                    primary = new PrimaryFileFolderEntry(parentNode);
                    primary.m_szName = szName;
                    primary.AddEarlierFileVersionEntry(ffe);
                    // The first version becomes the primary's own details.
                    primary.m_alEarlierVersionFileDescriptors.Clear();
                    parentNode.m_alFolderContents.Add(primary);
                }
                else
                {
                    // Each later version of the same name, from any server, joins the primary's
                    // earlier versions.
                    primary.AddEarlierFileVersionEntry(ffe);
                }
            }
        }

        #endregion

        #region Members used by the dialogs and controls

        public void RefreshTreeNode(BaseTreeNode node)
        {
            if (node == null)
            {
                return;
            }
            // Only a node already populated is re-fetched; one not yet populated waits until it is
            // shown or expanded. The clients, backup servers and server nodes keep their contents.
            if (node.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_POPULATED && node.m_tntType != BaseTreeNode.TREENODE_TYPE.TNT_CLIENTS
                && node.m_tntType != BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSERVERS && node.m_tntType != BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSERVER)
            {
                node.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED;
                PopulateTreeNodes(node);
            }
            // The list is redrawn only for the node on show.
            if (node == SelectedNode)
            {
                ShowNode(node);
            }
        }

        public void RefreshCurrentlySelectedNode()
        {
            BaseTreeNode node = SelectedNode;
            if (node != null)
            {
                // Marked not populated, so ShowNode fetches them again. Any other node is just
                // redrawn.
                if (node.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_CLIENT || node.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_BACKUPSET
                    || node.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_DRIVE || node.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_FOLDER
                    || node.m_tntType == BaseTreeNode.TREENODE_TYPE.TNT_SPECIALFOLDER)
                {
                    node.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED;
                }
                ShowNode(node);
            }
        }

        /// <summary>
        /// The server's EncryptString passes the text through unchanged, so the data arrives
        /// as it was written.
        /// </summary>
        public string DecryptData(string szData, string szServer)
        {
            return szData;
        }

        /// <summary>
        /// Restores the scheduled set's job data (the scheduler backs it up into the set as
        /// "Logs\<job>.xml") to a temporary file.
        /// </summary>
        public bool GetScheduledSetLogXmlFile(BackupSetTreeNode setNode, out string szPathname)
        {
            szPathname = null;
            // The set must be populated first for its Logs folder to exist.
            if (setNode.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
            {
                PopulateTreeNodes(setNode);
            }
            // Matches the folder name exactly, case included.
            BaseTreeNode logs = setNode.Nodes.Cast<BaseTreeNode>().FirstOrDefault(n => n.Text == "Logs");
            // False when there is no Logs folder, or it cannot be fetched.
            if (logs == null || (logs.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED && !PopulateTreeNodes(logs)))
            {
                return false;
            }
            // Takes the first .xml file, matching the extension in any case.
            BaseFileFolderEntry log = logs.m_alFolderContents.OfType<BaseFileFolderEntry>().FirstOrDefault(e => e.m_szName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
            if (log == null)
            {
                return false;
            }
            if (!RestoreToTempFile(logs, log, out szPathname))
            {
                // Here szPathname holds the error the restore returned.
                m_log.Log(LBLogger.Level.Warning, "Failed to restore the log of " + setNode.Text, szPathname);
                szPathname = null;
                return false;
            }
            // True only when the restored file is actually on disk.
            return File.Exists(szPathname);
        }

        /// <summary>
        /// Restores one file version to the temporary folder through the client service's IPC, as
        /// RestoreProgressDlg does; on failure szTempPathname holds the returned error.
        /// </summary>
        private bool RestoreToTempFile(BaseTreeNode folderNode, BaseFileFolderEntry bffe, out string szTempPathname)
        {
            // Named after the entry, so restoring a file of the same name overwrites the earlier
            // temporary copy.
            szTempPathname = Path.Combine(Path.GetTempPath(), bffe.m_szName);
            string szReturnCode = "";
            using (RestoreProgressDlg dlg = new RestoreProgressDlg(m_peerServices))
            {
                // Times are passed as DateTime tick counts in text.
                if (dlg.AskClientServiceToRestoreFile(bffe.ServerIP, folderNode.GetFullDDSPath() + "\\" + bffe.m_szName, bffe.m_szBackupTime,
                        bffe.m_dtCreated.Ticks.ToString(), bffe.m_dtLastModified.Ticks.ToString(), szTempPathname, bffe.m_lOriginalSize, ref szReturnCode))
                {
                    return true;
                }
            }
            // On failure the returned error replaces the path.
            szTempPathname = szReturnCode;
            return false;
        }

        public void DoViewLogFile(BackupSetTreeNode setNode)
        {
            string szPathname;
            if (GetScheduledSetLogXmlFile(setNode, out szPathname))
            {
                new ShellIconManager().DoShellExecute(Handle, szPathname);
            }
            else
            {
                Telerik.WinControls.RadMessageBox.Show(this, "Unable to get the log file for backup set '" + setNode.Text + "'.", Application.ProductName);
            }
        }

        public void NewReportGenerated(string szFileName)
        {
            if (szFileName == null)
            {
                // The report could not be written; the events control has logged why.
                return;
            }
            tabControl.SelectedTab = tabPageReports;
            reportingControl.ActivateNewReport(szFileName);
        }

        /// <summary>
        /// Backup set verification of the clients under the node.
        /// </summary>
        public void DoClientCheck(BaseTreeNode node)
        {
            ArrayList alClients = new ArrayList();
            // Gathers every client at or below the node.
            CollectClients(node, alClients);
            using (ClientCheckerDlg dlg = new ClientCheckerDlg())
            {
                dlg.mainForm = this;
                dlg.MachineStats = m_MachineStats;
                dlg.SetMachineNodes(alClients);
                dlg.StartPosition = FormStartPosition.CenterScreen;
                // Without an owner and centred on the screen, because at startup it runs from
                // OnLoad before the main window shows.
                dlg.ShowDialog();
            }
        }

        private static void CollectClients(BaseTreeNode node, ArrayList alClients)
        {
            // Stops at a client, so its sets and folders are never searched.
            if (node is ClientTreeNode)
            {
                alClients.Add(node);
                return;
            }
            foreach (BaseTreeNode child in node.Nodes)
            {
                CollectClients(child, alClients);
            }
        }

        #endregion

        #region Tree and tab handlers

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            BaseTreeNode node = (BaseTreeNode)e.Node;
            // Fetched on first expand, replacing the placeholder child. Already populated nodes
            // expand without asking the servers.
            if (node.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
            {
                Cursor.Current = Cursors.WaitCursor;
                PopulateTreeNodes(node);
                Cursor.Current = Cursors.Default;
            }
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ShowNode((BaseTreeNode)e.Node);
        }

        private void ShowNode(BaseTreeNode node)
        {
            if (node.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
            {
                Cursor.Current = Cursors.WaitCursor;
                PopulateTreeNodes(node);
                Cursor.Current = Cursors.Default;
            }
            folderContentsListViewUC.PopulateFromNode(node, null, null, false);
            // The Events scope follows the selection only while that tab is showing. Switching to
            // the tab sets it in tabControl_SelectedIndexChanged.
            if (tabControl.SelectedTab == tabPageEvents)
            {
                eventsControl.NewScope(node, true);
            }
            ServerTreeNode serverNode = node as ServerTreeNode;
            if (serverNode != null)
            {
                // Live Stats keeps the last selected server. Selecting any other kind of node
                // leaves it unchanged.
                statsUC.ServerName = serverNode.ComputerNameOrIP;
                statsUC.ServerFriendlyName = serverNode.FriendlyName;
            }
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedTab == tabPageEvents && SelectedNode != null)
            {
                eventsControl.NewScope(SelectedNode, false);
            }
        }

        private void menuFind_Click(object sender, EventArgs e)
        {
            // With nothing selected, the search covers all clients.
            BaseTreeNode node = SelectedNode ?? m_btnClients;
            string szPattern = PromptDlg.Ask(this, "Find", "Find files named (* matches any text) under '" + node.Text + "':", "*", false);
            if (szPattern != null)
            {
                tabControl.SelectedTab = tabPageFind;
                findResultsUC.DoFind(node, szPattern);
            }
        }

        private bool OnServerLoginRequired(object sender, int iTryCount, string szServerName, long lHashSeed, out string szPassword)
        {
            szPassword = null;
            // Prompts while iTryCount is 3 or less. Above that it gives up without asking.
            if (iTryCount > 3)
            {
                return false;
            }
            szPassword = PromptDlg.Ask(this, "Server Login", "Password of backup server " + szServerName + ":", "", true);
            // Cancel refuses the login. An empty password is still sent.
            return szPassword != null;
        }

        #endregion

        #region Folder contents actions

        private void folderContentsListViewUC_m_eventAction(object sender, FCLVActionEventArgs e)
        {
            BaseTreeNode node = SelectedNode;
            if (node == null)
            {
                return;
            }
            // An exception from any action is logged and shown, rather than escaping the list's
            // event.
            try
            {
                switch (e.m_Action)
                {
                    case FCLVActionEventArgs.ACTION.DOUBLE_CLICK:
                        DoOpen(node, e.m_SelectedItems);
                        break;
                    case FCLVActionEventArgs.ACTION.PREVIEW:
                        DoPreview(node, e.m_SelectedItems);
                        break;
                    case FCLVActionEventArgs.ACTION.RESTORE:
                        DoRestore(node, e.m_SelectedItems);
                        break;
                    case FCLVActionEventArgs.ACTION.FILE_DELETE:
                        DoDelete(node, e.m_SelectedItems);
                        break;
                    case FCLVActionEventArgs.ACTION.PROPERTIES:
                        DoProperties(node, e.m_SelectedItems);
                        break;
                    case FCLVActionEventArgs.ACTION.DELETE_BACKUP_SET:
                        DoDeleteBackupSets(node, e.m_SelectedItems);
                        break;
                    case FCLVActionEventArgs.ACTION.VIEW_LOG:
                        foreach (ListViewDataItem item in e.m_SelectedItems)
                        {
                            // Assumes every selected item is a backup set entry. Any other entry
                            // makes a cast throw.
                            DoViewLogFile((BackupSetTreeNode)((DirectoryFileFolderEntry)item.Tag).SiblingNode);
                        }
                        break;
                    case FCLVActionEventArgs.ACTION.SERVER_PROPERTIES:
                        DoServerProperties(e.m_SelectedItems);
                        break;
                    case FCLVActionEventArgs.ACTION.CLIENT_PROPERTIES:
                        DoClientProperties(e.m_SelectedItems);
                        break;
                }
            }
            catch (Exception exc)
            {
                m_log.LogException(exc);
                Telerik.WinControls.RadMessageBox.Show(this, exc.Message, Application.ProductName);
            }
        }

        private void DoOpen(BaseTreeNode node, ListViewSelectedItemCollection items)
        {
            // Opening acts only on a single selection.
            if (items.Count != 1)
            {
                return;
            }
            DirectoryFileFolderEntry dffe = items[0].Tag as DirectoryFileFolderEntry;
            if (dffe != null && dffe.SiblingNode != null)
            {
                // Expands the shown node so the child node is visible once selected. Selecting it
                // shows its contents through AfterSelect.
                node.Expand();
                treeView.SelectedNode = dffe.SiblingNode;
            }
            else if (items[0].Tag is BaseFileFolderEntry)
            {
                // Double-clicking a file previews it.
                DoPreview(node, items);
            }
        }

        private void DoPreview(BaseTreeNode node, ListViewSelectedItemCollection items)
        {
            foreach (ListViewDataItem item in items)
            {
                BaseFileFolderEntry bffe = item.Tag as BaseFileFolderEntry;
                if (bffe == null)
                {
                    continue;
                }
                string szTempFile;
                // Each selected file is restored and opened on its own. A failure reports the
                // returned error and moves on to the next file.
                if (RestoreToTempFile(node, bffe, out szTempFile))
                {
                    new ShellIconManager().DoShellExecute(Handle, szTempFile);
                }
                else
                {
                    Telerik.WinControls.RadMessageBox.Show(this, "An error occurred whilst attempting to preview " + bffe.m_szName + ":\n\n" + szTempFile, "Preview error");
                }
            }
        }

        private void DoRestore(BaseTreeNode node, ListViewSelectedItemCollection items)
        {
            using (RestoreProgressDlg dlg = new RestoreProgressDlg(m_peerServices))
            {
                dlg.m_node = node;
                dlg.m_SelectedItems = items;
                dlg.m_BrowserEngine = m_BrowserEngine;
                dlg.m_MainForm = this;
                dlg.m_szComputerName = SystemInformation.ComputerName;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
        }

        private void DoDelete(BaseTreeNode node, ListViewSelectedItemCollection items)
        {
            using (DeleteConfirmDlg confirmDlg = new DeleteConfirmDlg())
            {
                confirmDlg.StartPosition = FormStartPosition.CenterParent;
                // Only Yes goes on. Any other answer deletes nothing and skips the refresh.
                if (confirmDlg.ShowDialog(this) != DialogResult.Yes)
                {
                    return;
                }
                using (DeleteProgressDlg dlg = new DeleteProgressDlg(m_peerServices))
                {
                    dlg.m_SelectedItems = items;
                    dlg.m_BrowserEngine = m_BrowserEngine;
                    dlg.m_MainForm = this;
                    dlg.m_bDeletePreviousVersions = confirmDlg.DeleteAllVersions();
                    dlg.StartPosition = FormStartPosition.CenterParent;
                    dlg.ShowDialog(this);
                }
            }
            // Re-fetched after the delete whatever its outcome, so the list shows what the servers
            // now hold.
            RefreshCurrentlySelectedNode();
        }

        private void DoProperties(BaseTreeNode node, ListViewSelectedItemCollection items)
        {
            using (FilePropertiesDlg dlg = new FilePropertiesDlg())
            {
                dlg.m_node = node;
                dlg.m_SelectedItems = items;
                dlg.m_BrowserEngine = m_BrowserEngine;
                dlg.m_MainForm = this;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
        }

        private void DoDeleteBackupSets(BaseTreeNode node, ListViewSelectedItemCollection items)
        {
            if (Telerik.WinControls.RadMessageBox.Show(this, "Delete the selected backup sets?", "Confirm Delete",
                    MessageBoxButtons.YesNo, Telerik.WinControls.RadMessageIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            foreach (ListViewDataItem item in items)
            {
                // Assumes every selected item is a backup set entry.
                BackupSetFileFolderEntry bsffe = (BackupSetFileFolderEntry)item.Tag;
                BackupSetTreeNode setNode = (BackupSetTreeNode)bsffe.SiblingNode;
                // The last argument is true only when the set's flags lack the pending-delete bit.
                DDSErrors.DDSERROR result = m_BrowserEngine.RequestDeleteBackupSet(setNode.Server, node.FullName, bsffe.m_szName,
                    (bsffe.m_uiFlags & Globals.BackupSetGlobals.m_uiBackupSetFlags_PendingDelete) == 0);
                // A failure is shown for that set, and the other sets are still deleted.
                if (result != DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    Telerik.WinControls.RadMessageBox.Show(this, "Failed to delete backup set " + bsffe.m_szName + ": " + result, Application.ProductName);
                }
            }
            RefreshCurrentlySelectedNode();
        }

        private void DoServerProperties(ListViewSelectedItemCollection items)
        {
            foreach (ListViewDataItem item in items)
            {
                DirectoryFileFolderEntry dffe = (DirectoryFileFolderEntry)item.Tag;
                ServerTreeNode serverNode = dffe.SiblingNode as ServerTreeNode;
                // Entries that are not servers are skipped.
                if (serverNode == null)
                {
                    continue;
                }
                StringBuilder sb = new StringBuilder();
                DDSErrors.DDSERROR result = m_BrowserEngine.GetServerPolicy(serverNode.ComputerNameOrIP, ref sb);
                if (result != DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    Telerik.WinControls.RadMessageBox.Show(this, "Failed to get the policy of " + serverNode.Text + ": " + result, Application.ProductName);
                    // On failure this server is skipped, and the next one is still shown.
                    continue;
                }
                WelbeTix.ServerPolicyManager spm = new WelbeTix.ServerPolicyManager(false);
                spm.LoadFromString(DecryptData(sb.ToString(), serverNode.ComputerNameOrIP));
                using (ServerPropertiesDlg dlg = new ServerPropertiesDlg())
                {
                    dlg.BrowserEngine = m_BrowserEngine;
                    dlg.ServerNameOrIP = serverNode.ComputerNameOrIP;
                    dlg.LabelTitle = serverNode.Text;
                    dlg.SetSPM(spm);
                    dlg.StartPosition = FormStartPosition.CenterParent;
                    // Sent only after OK and only when CommitPropertyChanges returns true.
                    if (dlg.ShowDialog(this) == DialogResult.OK && spm.CommitPropertyChanges())
                    {
                        result = m_BrowserEngine.SetServerPolicy(spm.AsString(), serverNode.ComputerNameOrIP);
                        if (result != DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                        {
                            Telerik.WinControls.RadMessageBox.Show(this, "Failed to set the policy of " + serverNode.Text + ": " + result, Application.ProductName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edits the merged policy of the selected clients (or of the clients in the selected
        /// groups) and sends each server the objects that changed.
        /// </summary>
        private void DoClientProperties(ListViewSelectedItemCollection items)
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            foreach (ListViewDataItem item in items)
            {
                DirectoryFileFolderEntry dffe = item.Tag as DirectoryFileFolderEntry;
                if (dffe != null && dffe.SiblingNode != null)
                {
                    nodes.Add(dffe.SiblingNode);
                }
            }
            // All the chosen nodes' policies are merged into one manager, so one edit applies to
            // them all.
            WelbeTix.ClientPolicyManager cpm = new WelbeTix.ClientPolicyManager(false);
            foreach (BaseTreeNode node in nodes)
            {
                node.GetXmlPolicy(cpm);
            }
            using (Form dlg = new Form())
            {
                ClientPropertyEditControl editControl = new ClientPropertyEditControl();
                editControl.Dock = DockStyle.Fill;
                editControl.SetPropertyBag(cpm.GetPropertyBag());
                Button buttonOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                dlg.Controls.Add(editControl);
                dlg.Controls.Add(buttonOK);
                dlg.Text = "Client Properties";
                dlg.Size = new Size(520, 560);
                dlg.StartPosition = FormStartPosition.CenterParent;
                // The form has no Cancel button. Closing it gives Cancel, and nothing is sent.
                if (dlg.ShowDialog(this) != DialogResult.OK || !cpm.CommitPropertyChanges())
                {
                    return;
                }
            }
            m_btnClients.SetModified(BaseTreeNode.TREENODE_TYPE.TNT_CLIENT, false);
            foreach (BaseTreeNode node in nodes)
            {
                node.UpdateXmlPolicy(cpm);
            }
            // Every known server is sent the rendered objects for its name.
            foreach (BaseTreeNode serverNode in m_btnServers.Nodes)
            {
                string szServer = ((ServerTreeNode)serverNode).ComputerNameOrIP;
                StringWriter sw = new StringWriter();
                XmlTextWriter xmlWriter = new XmlTextWriter(sw);
                // The objects (written unprefixed by the client nodes) take this default namespace.
                xmlWriter.WriteStartElement("objects", "http://www.ixranix.com");
                m_btnClients.RenderData(BaseTreeNode.TREENODE_TYPE.TNT_CLIENT, szServer, true, xmlWriter);
                xmlWriter.WriteEndElement();
                // Close flushes the writer, so sw holds the whole document when it is read.
                xmlWriter.Close();
                DDSErrors.DDSERROR result = m_BrowserEngine.SetClientObjectInfo(sw.ToString(), szServer);
                if (result != DDSErrors.DDSERROR.DDSERROR_SUCCESS)
                {
                    // A failure is only logged. The user is not told, and the other servers are
                    // still updated.
                    m_log.Log(LBLogger.Level.Warning, "Failed to set the client policies on " + szServer + ": " + result);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Asks for one line of text (a pattern or a password); null when cancelled.
    /// </summary>
    internal static class PromptDlg
    {
        public static string Ask(IWin32Window owner, string szTitle, string szPrompt, string szDefault, bool bPassword)
        {
            using (Form dlg = new Form())
            {
                dlg.Text = szTitle;
                dlg.ClientSize = new Size(380, 100);
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.MaximizeBox = dlg.MinimizeBox = dlg.ShowInTaskbar = false;
                dlg.StartPosition = FormStartPosition.CenterParent;
                Label label = new Label() { Text = szPrompt, Bounds = new Rectangle(10, 8, 360, 30) };
                TextBox textBox = new TextBox() { Text = szDefault, Bounds = new Rectangle(10, 40, 360, 20), UseSystemPasswordChar = bPassword };
                Button buttonOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(214, 68, 75, 24) };
                Button buttonCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(295, 68, 75, 24) };
                dlg.Controls.AddRange(new Control[] { label, textBox, buttonOK, buttonCancel });
                dlg.AcceptButton = buttonOK;
                dlg.CancelButton = buttonCancel;
                // Cancel, Esc or closing the window gives null. OK returns the text as typed, even
                // when it is empty.
                return (dlg.ShowDialog(owner) == DialogResult.OK) ? textBox.Text : null;
            }
        }
    }
}

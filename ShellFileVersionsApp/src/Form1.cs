/*
 * Shows the backed-up versions of one file or folder named on the command line and lets the user
 * preview, restore, delete or inspect them. The constructor runs InitMode, which checks the
 * argument, picks file or folder mode, maps a drive letter or UNC path to the backup side's path
 * and connects the peer services. OnLoad then starts a one-shot timer whose handler loads the
 * backup sets and builds a chain of nodes in a hidden tree view. Selecting a tree node fetches and
 * parses that folder's listing into entries stored on the node; those entries fill the folder
 * list, and selecting one file there fills the versions list. Window size and column widths are
 * saved to and read back from the current user's registry, and temporary preview files are deleted
 * when the form closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.Data;
using System.Resources;


namespace ShellFileVersionsApp
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : Telerik.WinControls.UI.RadForm
	{
		/// <summary>
		/// Cell indexes follow the column order: image, name, date created. The object arrays built
		/// in ParseRawBackupSetData use the same order.
		/// </summary>
		private static readonly int BSCOLUMN_IMAGE = 0;
		private static readonly int BSCOLUMN_NAME = 1;				// note: this must match the FieldName property for the corresponding column
		private static readonly int BSCOLUMN_DATECREATED = 2;			// note: this must match the FieldName property for the corresponding column
		private System.Windows.Forms.Label HeadingLabel;
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// Holds the array given to the constructor. InitMode rewrites element 0 in place: it
		/// removes a trailing quote in folder mode, or replaces a remote argument with its
		/// backup-side path. TimerEventProcessor later splits that rewritten value into a folder
		/// path and a file name.
		/// </summary>
		private String[] m_szaCommandLineParams;

		/// <summary>
		/// One-shot timer: OnLoad hooks TimerEventProcessor to it and starts it, and the handler
		/// stops it on the first tick.
		/// </summary>
		private System.Windows.Forms.Timer m_myTimer = new System.Windows.Forms.Timer();

		/// <summary>
		/// Initialised in InitMode with the share name, then passed to every listing, restore and
		/// delete call and to the dialogs that perform them.
		/// </summary>
		private DDSClientServices.DDSClientPeerRemotingServices m_peerServices = new DDSClientServices.DDSClientPeerRemotingServices();
		/// <summary>
		/// Started on the first timer tick, before any folder is listed, and stopped in
		/// Form1_Closing.
		/// </summary>
		private DDSClientServices.BrowserEngine m_BrowserEngine = new DDSClientServices.BrowserEngine();
		/// <summary>
		/// Caches file-type icons. On a miss, AddIcon appends the icon to m_FolderContentsImageList
		/// and returns its index for the list items.
		/// </summary>
		private ShellIconManager m_shellIconManager = new ShellIconManager();
		/// <summary>
		/// Used by CheckFolderPermissions for the access check on a folder path.
		/// </summary>
		private DDSInteropServices.CDDSLocalInteropServicesClass m_iop = new DDSInteropServices.CDDSLocalInteropServicesClass();

		/// <summary>
		/// Every temporary file opened by DoPreview is added here so that Form1_Closing can delete
		/// it.
		/// </summary>
		private ArrayList m_alTempPreviewPathnames = new ArrayList();
		/// <summary>
		/// m_szFileName and m_szFilePath are set on the first timer tick by splitting the argument
		/// at its last backslash.
		/// </summary>
		private String m_szFileName;
		private String m_szFilePath;
		/// <summary>
		/// The "$ROOT\..." path whose backslash-separated segments InitializeFolderTree turns into
		/// nested nodes.
		/// </summary>
		private String m_szFullDDSPath = "";
		/// <summary>
		/// Set only in file mode, to m_szFullDDSPath plus the file name. It stays empty in folder
		/// mode.
		/// </summary>
		private String m_szFullDDSPathname = "";

		private System.Windows.Forms.Label PathLabel;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem5;

		/// <summary>
		/// Its nodes hold the fetched folder entries that both list views are filled from, so it
		/// stays in use even while it is moved off-screen.
		/// </summary>
		private System.Windows.Forms.TreeView FolderTreeView;

		/// <summary>
		/// Holds the icons for both list views. Index 0 is the folder image, index 1 the generic
		/// file image, and shell icons are appended after them. TreeFolderViewAfterSelect replaces
		/// this list with a 32-bit copy each time a folder is shown.
		/// </summary>
		private System.Windows.Forms.ImageList m_FolderContentsImageList;
        private System.Windows.Forms.ImageList m_TreeViewImageList;
        private System.Windows.Forms.ContextMenu FolderContentsContextMenu;
		private System.Windows.Forms.ContextMenu FileVersionsContextMen;

		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem FCCM_Preview;
		private System.Windows.Forms.MenuItem FCCM_Restore;
		private System.Windows.Forms.MenuItem FCCM_Delete;
		private System.Windows.Forms.MenuItem FCCM_Properties;
		private System.Windows.Forms.MenuItem FVCM_PreviewMenuItem;
		private System.Windows.Forms.MenuItem FVCM_RestoreMenuItem;
		private System.Windows.Forms.MenuItem FVCM_DeleteMenuItem;
		private System.Windows.Forms.MenuItem FVCM_PropertiesMenuItem;
		private System.Windows.Forms.SaveFileDialog RestoreSaveFileDialog;
        private System.Windows.Forms.ToolTip m_FCToolTip;

		/// <summary>
		/// Becomes false once InitMode maps the argument to a remote backup path.
		/// TimerEventProcessor uses it to choose the "$ROOT" prefix.
		/// </summary>
		private bool m_bPathnameIsLocal = true;
		/// <summary>
		/// True when the argument is a folder. It decides which list views are shown and whether
		/// the primary entry is repeated in the versions list.
		/// </summary>
		private bool m_bDirectoryMode = false;
		/// <summary>
		/// The argument after any trailing quote is removed. It is captured before a remote
		/// argument is rewritten.
		/// </summary>
		private String m_szOriginalPathname = "";
		/// <summary>
		/// The path shown in the path box and used for permission checks and preview file names. It
		/// grows by one segment when a folder is opened and loses one in GoBack, so it matches the
		/// selected tree node.
		/// </summary>
		private String m_szOriginalPath = "";
		private String m_szInitialOriginalPath = "";		// save for restore the original Set
		/// <summary>
		/// Result of the peer services' primary-server query in InitMode. An error string here ends
		/// start-up.
		/// </summary>
		private String m_szBrowsingServer = "";
		/// <summary>
		/// The deepest node of the built chain, which is the browsing root. It stays null until the
		/// first timer tick, so backup-set selection events before that are ignored.
		/// </summary>
		private BaseTreeNode m_btnRootTreeNode = null;
		/// <summary>
		/// Set when InitMode fails, so that OnLoad exits the application instead of showing the
		/// form.
		/// </summary>
		private bool m_bAppExit = false;
		/// <summary>
		/// Starting geometry. RestoreState may overwrite all four values with saved ones, and
		/// DefaultSize and the end of the constructor read the width and height.
		/// </summary>
		private int m_iStartWidth  = 584;
		private int m_iStartHeight = 480;
		private int m_iStartLeft = 100;
		private int m_iStartTop  = 100;
		/// <summary>
		/// Set in file mode to the folder list's height after that panel has been removed.
		/// </summary>
		private int m_iOrgContentsViewHeight = 0;

        /// <summary>
        /// This reads the assembly's Description attribute when the type is first used. If the
        /// attribute is missing, indexing [0] makes type initialisation fail.
        /// </summary>
        private static readonly string m_szDescription = ((AssemblyDescriptionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0]).Description;
        private Label label1;
        private NorleVan.TabPanelFX tabPanelFX;
        private System.Windows.Forms.Panel panelTopBar;
        private System.Windows.Forms.Panel panelTopBarRight;
        private System.Windows.Forms.Panel panelTopBarLeft;
        private System.Windows.Forms.Panel panelPath;
        private System.Windows.Forms.Panel panelPathRight;
        private System.Windows.Forms.Panel panelPathLeft;
        private System.Windows.Forms.TextBox m_PathLabel;
        private Panel panelFileViews;
        private Label labelTitle;
        private System.Windows.Forms.Panel panelSets;
        private System.Windows.Forms.PictureBox pictureBox1;
        private Telerik.WinControls.UI.RadStatusStrip radStatusStrip;
        private Telerik.WinControls.UI.RadMultiColumnComboBox radMCComboBackupSets;
        private System.Windows.Forms.ImageList imageListBackupSetTypes;
        private Telerik.WinControls.UI.RadButton radButtonUpFolder;
        private Telerik.WinControls.Themes.TelerikMetroBlueTheme telerikMetroBlueTheme;
        private Telerik.WinControls.UI.RadListView radListViewFolderContents;
        private Telerik.WinControls.UI.RadListView radListViewFileVersions;
        private Telerik.WinControls.UI.RadSplitContainer radSplitContainer;
        private Telerik.WinControls.UI.SplitPanel splitPanel1;
        private Telerik.WinControls.UI.SplitPanel splitPanel2;
        private Telerik.WinControls.UI.RadLabelElement radLabelElementStatus;
        private Telerik.WinControls.Themes.VisualStudio2012LightTheme visualStudio2012LightTheme;
        private SplashDlg _splash;

        private DDSErrorLib.LBLogger _log = new DDSErrorLib.LBLogger("ShellFileVersions");
        /// <summary>
        /// Status text put back after a folder scan ends and whenever a folder finishes loading.
        /// </summary>
        private readonly string _readyText = "Ready";

        /// <summary>
        /// Runs once, before the first Form1 is created, so the resolver flag is already set when
        /// InitializeComponent builds the controls.
        /// </summary>
        static Form1()
        {
            Telerik.WinControls.RadTypeResolver.Instance.ResolveTypesInCurrentAssembly = true;
        }

		/// <summary>
		/// InitializeComponent runs first because every later step uses designer controls. The
		/// splash stays up until the form is first shown. If InitMode fails, the splash is closed
		/// at once, the error is shown, the remaining view setup is skipped, and m_bAppExit makes
		/// OnLoad exit.
		/// </summary>
		public Form1(String[] szPaths)
		{
			InitializeComponent();
            Telerik.WinControls.ThemeResolutionService.ApplicationThemeName = "VisualStudio2012Light";
            _splash = new SplashDlg();
            _splash.BackgroundImage = Resource_EN.ObnoTra2013Splash;
            _splash.Show();
            // The Shown handler closes the splash once the form is first displayed.
            this.Shown += new EventHandler(MainForm_Shown);

            try
            {
                // The culture is set in code because the designer sets an invariant culture on
                // this column.
                radMCComboBackupSets.MultiColumnComboBoxElement.Columns[BSCOLUMN_DATECREATED].FormatInfo = Application.CurrentCulture;
            }
            catch (Exception ex)
            {
                _log.LogException(ex);
            }

            this.Text = m_szDescription;
            tabPanelFX.Title = Application.ProductName;

            m_szaCommandLineParams = szPaths;
			// Each argument is logged before InitMode reads element 0 and possibly rewrites it.
			for (int i = 0;  i != szPaths.Length;  i++)
            {
                _log.Log(szPaths[i]);
            }

			string szErr = "";
			// InitMode fills szErr on most failures. It stays empty when no argument was given, or
			// when the argument was rejected with its own message box.
			if (InitMode(ref szErr))
			{
				InitializeImages();
				InitializeFolderContentsView();
				InitializeFileVersionsView();
				// RestoreState runs after the views are set up, because it assigns their column
				// widths and may change m_iStartWidth and m_iStartHeight, which are used just
				// below.
				RestoreState();
			}
			else
			{
                _splash.Close();
                Telerik.WinControls.RadMessageBox.Show(szErr, Application.ProductName);
				m_bAppExit = true;
			}

			// These use the m_iStart values, which RestoreState may have replaced with the saved
			// size.
			Width = m_iStartWidth;
			Height = m_iStartHeight;
		}


		private void MainForm_Shown(object sender, EventArgs e)
		{
			_splash.Close();
		}

		/// <summary>
		/// Returns true when the form can browse the argument. The steps run in order: validate the
		/// argument, pick file or folder mode, check folder access, map a drive or UNC share to the
		/// backup side's path, set up the hidden tree and the placeholder list item, initialise the
		/// peer services and ask for the browsing server. Each failure sets errorMsg and returns
		/// false, and any exception becomes errorMsg through the catch at the end.
		/// </summary>
		private bool InitMode(ref String errorMsg)
		{
			try
			{
				if (m_szaCommandLineParams.Length == 0)
				{
					return false;
				}

				// A drive argument has ':' at index 1, as in "c:\data". A UNC argument begins with
				// two backslashes, as in "\\PC1\c$\data". A one-character argument makes these
				// index reads throw before the length test runs, and the catch turns that into
				// errorMsg.
				bool bIsDriveRoot = (m_szaCommandLineParams[0][1] == ':');
				bool bIsUNCRoot = ((m_szaCommandLineParams[0][0] == '\\') && (m_szaCommandLineParams[0][1] == '\\'));
				// This case shows its own message box and leaves errorMsg unchanged.
				if (!((m_szaCommandLineParams[0].Length >= 2) && (bIsDriveRoot || bIsUNCRoot)))
				{
					Telerik.WinControls.RadMessageBox.Show("Invalid parameter '" + m_szaCommandLineParams[0] + "'.  Must be drive letter or UNC path.", "Network Backup");
					return false;
				}

				String szSelectedPath = m_szaCommandLineParams[0];
				// By Windows command-line rules, a backslash just before a closing quote leaves a
				// literal '"' at the end of the argument. A folder path such as "c:\dir\"
				// therefore arrives as c:\dir" and is treated as folder mode.
				if (szSelectedPath[szSelectedPath.Length - 1] == '"')
				{
					// Folder selected in Explorer
					szSelectedPath = szSelectedPath.Substring(0, szSelectedPath.Length - 1);
					m_szaCommandLineParams[0] = szSelectedPath;
					m_bDirectoryMode = true;
				}
				else
				{
					FileInfo fi = new FileInfo(szSelectedPath);
					// Reading Attributes throws if the path does not exist. The catch at the end
					// of this method turns that into the error message.
					FileAttributes fa = fi.Attributes;	// will throw Exception if path doesn't exist

					m_bDirectoryMode = ((fa & FileAttributes.Directory) == FileAttributes.Directory);
				}

				// Taken after the trailing quote is removed and before a remote argument is
				// replaced by its backup-side path.
				m_szOriginalPathname = m_szaCommandLineParams[0];

				// Check if logged on user has permissions to access this folder
				if (m_bDirectoryMode)
				{
					// bCheckExists is true here, so a missing folder fails as well as a denied
					// one.
					if (!CheckFolderPermissions(m_szOriginalPathname, true))
					{
						errorMsg = "You do not have permissions to access this folder.";
						m_bAppExit = true;
						return false;
					}
				}


				// Get the DDS data store folder to enum

				String szFullDDSPath = null;
				// Stays the local computer name unless a share name is parsed below. It is the
				// value passed to m_peerServices.Init.
				String szShareName = SystemInformation.ComputerName;

				// First convert drive specified to a DDSClientRoot string if we are dealing with a drive letter
				// eg   c:\   is turned into  PCD\c$\*
				// (PCD is just a random example of one of the 'client root account' accounts
				DDSInteropServices.CDDSLocalInteropServicesClass iop = new DDSInteropServices.CDDSLocalInteropServicesClass();
				String szDriveShareName;
				// For a drive argument only the first two characters, such as "c:", are looked up.
				// A UNC argument is used directly as the share-name text.
				if (bIsDriveRoot)
				{
					_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "Calling 'GetShareNameFromDriveLetter'");
					if (iop.GetShareNameFromDriveLetter(m_szaCommandLineParams[0].Substring(0, 2), out szDriveShareName) != 0)
                    {
						_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "GetShareNameFromDriveLetter returned 0");
                    }
				}
				else
					szDriveShareName = m_szaCommandLineParams[0];

				// A null share name, or one of two characters or fewer, skips the mapping.
				// szFullDDSPath then stays null, so the argument is treated as local.
				if ((szDriveShareName != null) && (szDriveShareName.Length > 2))
				{
                    _log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "ShareName: " + szDriveShareName);
					// The search starts at index 2 to skip the leading "\\" of a UNC share name.
					// For example, "\\PC1\c$\data" gives share "PC1", drive part "c$" and the path
					// after the drive "data".
					int index = szDriveShareName.IndexOf("\\", 2);
					// Without a backslash after the server part, nothing is mapped and the path
					// stays local.
					if (index != -1)
					{
						szShareName = szDriveShareName.Substring(2, index - 2);
						String szRestOfPath = szDriveShareName.Substring(index + 1);

						string szDriveLetterStr = "";
						string szPathAfterDrive = "";
						index = szRestOfPath.IndexOf("\\");
						if (index != -1)
						{
							szPathAfterDrive = szRestOfPath.Substring(index + 1);
							szDriveLetterStr = szRestOfPath.Substring(0, index);
						}
						else
							szDriveLetterStr = szRestOfPath;

    
						_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "Calling GetDDSClientNativeDriveLetter: " + szShareName + " (" + szDriveLetterStr + ")");
						DBackupCommsEngine.DDSBrowserCommsEngine mon = new DBackupCommsEngine.DDSBrowserCommsEngine();
                        // Asks the client on szShareName for the native drive behind the drive
                        // part. On success szFullDDSPath holds that drive, and the path after the
                        // drive is joined to it.
                        if (mon.GetDDSClientNativeDriveLetter(szShareName, szDriveLetterStr, ref szFullDDSPath))
						{
							_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "GetDDSClientNativeDriveLetter returned " + szFullDDSPath);

							// Path.Combine returns the first argument unchanged when the second is
							// empty.
							szFullDDSPath = System.IO.Path.Combine(szFullDDSPath, szPathAfterDrive);
						}
						else
						{
							errorMsg = "The remote computer appears not to be running " + Application.ProductName + " Client.\r\n\r\n"
								+ "Unable to get remote drive info.";
							return false;
						}

					}
				}
				else
				{
					_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "Failed to get ShareName");
				}

				// FullDDSPath will be null or DDSInvalidDrive or *Root$* if this is a local machine dir - handle all cases appropriately
				if ((szFullDDSPath == null) || (szFullDDSPath.Length < 2))
				{
					// It is local
					m_bPathnameIsLocal = true;
				}
				else
				{
					// It is remote
					if (szFullDDSPath[szFullDDSPath.Length - 1] == '\\')
						szFullDDSPath = szFullDDSPath.Substring(0, szFullDDSPath.Length - 1);

					// This builds a path of the form "\share\path". For a drive-letter argument
					// the text after "c:" is appended. For example, share PC1, native "d:\" and
					// argument "x:\data" give "\PC1\d:\data".
					szFullDDSPath = "\\" + szShareName + "\\" + szFullDDSPath;

					if (bIsDriveRoot)
						szFullDDSPath += m_szaCommandLineParams[0].Substring(2);

					// From here on, a remote argument is replaced by its backup-side path without
					// a trailing backslash. TimerEventProcessor relies on this when it prefixes
					// "$ROOT".
					m_szaCommandLineParams[0] = szFullDDSPath;

					// A trailing backslash can still come from the appended argument tail. For
					// example, native "d:\" is trimmed to "d:", and with share PC1 and argument
					// "x:\" the result is "\PC1\d:\", which is trimmed here to "\PC1\d:".
					String szPath = m_szaCommandLineParams[0];
					if (szPath[szPath.Length - 1] == '\\')
					{
						szPath = szPath.Substring(0, szPath.Length - 1);
						m_szaCommandLineParams[0] = szPath;
					}

					m_bPathnameIsLocal = false;
				}

				if (m_bDirectoryMode)
				{
					// The tree is moved off-screen rather than removed, because it still holds the
					// folder model that drives both list views.
					FolderTreeView.Left = -5000;

					// The placeholder item stays until the first folder is loaded. The list views
					// are disabled here, and FolderTreeView_AfterSelect enables them again.
					DDSListViewItemx lvi = new DDSListViewItemx("Please wait...");
					lvi.BackColor = SystemColors.ActiveCaption;
					lvi.ForeColor = SystemColors.ActiveCaptionText;
					radListViewFolderContents.Items.Add(lvi);

					radListViewFolderContents.Enabled = false;
					radListViewFileVersions.Enabled = false;

					// UpdateBodyText, called below, replaces this heading with the resource text.
					HeadingLabel.Text = Application.ProductName + " Network Backup Versions (double click to open, right-click for menu):";
					m_szOriginalPath = m_szOriginalPathname;
					// The trailing backslash is trimmed because later code appends "\" plus a
					// folder name and GoBack cuts at the last backslash. For example, "c:\data\"
					// becomes "c:\data".
					if (m_szOriginalPath[m_szOriginalPath.Length - 1] == '\\')
						m_szOriginalPath = m_szOriginalPath.Substring(0, m_szOriginalPath.Length - 1);
					m_szInitialOriginalPath = m_szOriginalPath;
				}
				else
				{
					// File mode shows only the versions list. The folder list is removed from the
					// splitter but is still filled, because the argument's file is selected in it
					// to drive the versions list.
					DDSListViewItemx lvi = new DDSListViewItemx("Please wait...");
					lvi.BackColor = SystemColors.ActiveCaption;
					lvi.ForeColor = SystemColors.ActiveCaptionText;
					radListViewFileVersions.Items.Add(lvi);

					radListViewFileVersions.Enabled = false;
					FolderTreeView.Left = -5000;
					HideFolderContentsPanel();
					// Recorded after the folder-list panel has been removed from the splitter.
					m_iOrgContentsViewHeight = radListViewFolderContents.Height;
					radButtonUpFolder.Enabled = false;

					// In file mode the browsing path is the file's parent folder. The argument
					// must contain a backslash, or Substring throws.
					m_szOriginalPath = m_szOriginalPathname.Substring(0, m_szOriginalPathname.LastIndexOf("\\"));
					m_szInitialOriginalPath = m_szOriginalPath;
				}

				UpdateBodyText();

				_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "Initializing m_peerServices");
				string szErrorLog = "";
				// szShareName is the local computer name for a local path, or the server part of
				// the remote share.
				if (!m_peerServices.Init(szShareName, ref szErrorLog))
				{
					errorMsg = "Failed to initialise remoting services:\r\n" + szErrorLog;
					return false;
				}

				_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "Calling DDSClientPeerServices_GetRemotePrimaryDDSServer");
                m_szBrowsingServer = m_peerServices.DDSClientPeerServices_GetRemotePrimaryDDSServer();
				// An empty result is read as no primary server selected yet. Any other error text
				// is appended to errorMsg.
				if (DDSErrorLib.DDSErrors.IsError(m_szBrowsingServer))
				{
					if (m_szBrowsingServer == "")
						errorMsg = "The host computer appears not to have selected a primary server yet.\r\n\r\nPlease try again in a few moments.";
					else
						errorMsg = "The remote computer appears not to be running " + Application.ProductName + " Client\r\nor you may not have a valid NT user account on the remote machine.\r\n\r\nUnable to get backup versions for this drive.\r\n\r\n" + m_szBrowsingServer;
					return false;
				}
				_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_ERROR, "Browsing Server: " + m_szBrowsingServer);
			}
			catch (Exception e)
			{
				errorMsg = e.Message;

                if (this._log != null)
                {
				    this._log.LogException(e);
                }

				return false;
			}

			return true;
		}

		/// <summary>
		/// Loads the heading and title text for the current mode from the English resource set.
		/// String.Format gets no arguments here, so the resource text must not contain placeholders
		/// such as "{0}", or it throws FormatException.
		/// </summary>
		public void UpdateBodyText()
		{
			Assembly a = this.GetType().Assembly;
			ResourceManager rm = new System.Resources.ResourceManager("ShellFileVersionsApp.Resource_EN", Assembly.GetExecutingAssembly());
			if (m_bDirectoryMode)
				HeadingLabel.Text = String.Format(rm.GetString("BodyTextDir"));
			else
				HeadingLabel.Text = String.Format(rm.GetString("BodyTextFile"));

			labelTitle.Text = rm.GetString("Title");
		}


		protected override void OnLoad(EventArgs e)
		{
			// When start-up failed in the constructor, the application exits before the form is
			// shown.
			if (m_bAppExit)
			{
				Application.Exit();
				return;
			}

			base.OnLoad(e);
			// The designer starts the form at -5000,-5000 with a manual start position, so it
			// first appears on screen at this restored, clamped position.
			this.Left = m_iStartLeft;
			this.Top = m_iStartTop;

			// Slow start-up work runs on a one-shot 100 ms timer so the form can appear first. The
			// handler stops the timer before doing anything else, so it runs only once.
			this.m_myTimer.Tick += new EventHandler(this.TimerEventProcessor);	
			m_myTimer.Interval = 100;	
			m_myTimer.Start();
		}

		/// <summary>
		/// Order matters: the browser engine must be running before RefreshBackupSets lists the
		/// sets. Selecting row 0 there fires the combo's change handler, but m_btnRootTreeNode is
		/// still null, so that handler does nothing. InitializeFolderTree then builds the node
		/// chain, and selecting its root loads the first folder. Only a single command-line
		/// argument is handled; with more than one, no tree is built.
		/// </summary>
		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{	
			this.m_myTimer.Stop();

			m_BrowserEngine.Start();

			RefreshBackupSets();

			Size = new Size(this.m_iStartWidth, this.m_iStartHeight);

			if (m_szaCommandLineParams.Length == 1)
			{
				if (m_bDirectoryMode)
				{
					// Folder-mode example: local "c:\data" gives file name "data", path "c:\data"
					// and m_szFullDDSPath "$ROOT\<computer>\c:\data". Remote "\PC1\d:\data" gives
					// "$ROOT\PC1\d:\data".
					int fileindex = m_szaCommandLineParams[0].LastIndexOf("\\");

					m_szFileName = m_szaCommandLineParams[0].Substring(fileindex + 1);
					m_szFilePath = m_szaCommandLineParams[0];
					// A local path gets "$ROOT\<computer>\" in front. A remote path already begins
					// with "\share", so only "$ROOT" is added.
					if (m_bPathnameIsLocal)
						m_szFullDDSPath = "$ROOT\\" + SystemInformation.ComputerName + "\\" + m_szFilePath;
					else
						m_szFullDDSPath = "$ROOT" + m_szFilePath;
					m_szFullDDSPathname = "";
				}
				else
				{
					// File-mode example: "c:\data\a.doc" gives path "c:\data", name "a.doc",
					// m_szFullDDSPath "$ROOT\<computer>\c:\data" and m_szFullDDSPathname
					// "$ROOT\<computer>\c:\data\a.doc".
					int fileindex = m_szaCommandLineParams[0].LastIndexOf("\\");

					m_szFilePath = m_szaCommandLineParams[0].Substring(0, fileindex);
					m_szFileName = m_szaCommandLineParams[0].Substring(fileindex + 1);
					if (m_bPathnameIsLocal)
						m_szFullDDSPath = "$ROOT\\" + SystemInformation.ComputerName + "\\" + m_szFilePath;
					else
						m_szFullDDSPath = "$ROOT" + m_szFilePath;
					// The full pathname is only set in file mode. In folder mode it stays empty.
					m_szFullDDSPathname = m_szFullDDSPath + "\\" + m_szFileName;
				}

                // Runs after the paths above are set, because it splits m_szFullDDSPath into
                // nodes.
                InitializeFolderTree();

				PathLabel.Text = m_szFilePath + "\\" + m_szFileName;
				// The title shows element 0, which for a remote argument is the rewritten
				// backup-side path.
				this.Text = m_szaCommandLineParams[0] + " - Network Backup Versions";
			}
		}

		/// <summary>
		/// Field initializers run before the base constructor, so the 584 × 480 defaults are
		/// already set if the base class reads this property during construction.
		/// </summary>
		protected override Size DefaultSize
		{
			get
			{
				return new Size(m_iStartWidth,m_iStartHeight);
			}
		}

		/// <summary>
		/// Loads the embedded folder image as tree image 0, and points the folder list's small
		/// images at the shared icon list.
		/// </summary>
		private void InitializeImages()
		{
			Stream imageStreamToolBar = this.GetType().Assembly.GetManifestResourceStream("ShellFileVersionsApp.FolderOpen.gif");
			Bitmap tempBitmapToolBar = new Bitmap(imageStreamToolBar);

            m_TreeViewImageList.Images.Add(tempBitmapToolBar);
            imageStreamToolBar.Close();

			FolderTreeView.ImageList = m_TreeViewImageList;
			FolderTreeView.ImageIndex = 0;

			radListViewFolderContents.SmallImageList = m_FolderContentsImageList;
			radListViewFolderContents.SmallImageList = m_FolderContentsImageList;
		}

		/// <summary>
		/// FolderContentsColumnSorter compares the items, and the initial sort is the name column
		/// ("Column 0") ascending.
		/// </summary>
		private void InitializeFolderContentsView()
		{
			radListViewFolderContents.EnableSorting = true;
            radListViewFolderContents.EnableColumnSort = true;
            radListViewFolderContents.ListViewElement.DataView.Comparer = new FolderContentsColumnSorter(this.radListViewFolderContents.ListViewElement);


            SortDescriptor sortDescriptor1 = new Telerik.WinControls.Data.SortDescriptor("Column 0", System.ComponentModel.ListSortDirection.Ascending);

            this.radListViewFolderContents.SortDescriptors.Add(sortDescriptor1);
        }

		/// <summary>
		/// The versions list starts sorted on "Column 3", the Date Modified column, descending. How
		/// that column's text compares is decided by ListViewColumnSorter.
		/// </summary>
		private void InitializeFileVersionsView()
		{
			radListViewFileVersions.EnableSorting = true;
            radListViewFileVersions.EnableColumnSort = true;
            radListViewFileVersions.ListViewElement.DataView.Comparer = new ListViewColumnSorter(this.radListViewFileVersions.ListViewElement);
            SortDescriptor sortDescriptor1 = new Telerik.WinControls.Data.SortDescriptor("Column 3", System.ComponentModel.ListSortDirection.Descending);

            this.radListViewFileVersions.SortDescriptors.Add(sortDescriptor1);

        }

        private void InitializeFolderTree()
        {
            this.FolderTreeView.Nodes.Clear();

            char[] delimiter = new char[] { '\\' };
            // Each backslash-separated segment becomes one nested node. For example,
            // "$ROOT\PC1\c:\data" gives $ROOT > PC1 > c: > data. Ancestors are marked populated so
            // they are never fetched, and only the deepest node is left to load from the server.
            String[] names = m_szFullDDSPath.Split(delimiter);

            TreeNodeCollection curNodes = this.FolderTreeView.Nodes;
            BaseTreeNode btn = null;

            foreach (String szName in names)
            {
                BaseTreeNode newNode = new BaseTreeNode(szName);
                newNode.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_POPULATED;
                btn = newNode;
                newNode.ImageIndex = 0;
                newNode.SelectedImageIndex = 0;
                curNodes.Add(newNode);
                curNodes = newNode.Nodes;
            }

            // Split always returns at least one segment, so btn holds the last node created.
            if (btn != null)
            {
                this.m_btnRootTreeNode = btn;
                // The deepest node is the browsing root. GoBack never climbs above it, and
                // changing backup sets resets it.
                btn.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED;
                btn.Expand();

                // Selecting the unpopulated root fires AfterSelect, which fetches the root's
                // listing and fills the folder list from it.
                this.FolderTreeView.SelectedNode = btn;

                // In file mode the argument's file is selected in the folder list, matching names
                // case-insensitively. That selection change fills the versions list.
                if (!m_bDirectoryMode)
                {
                    foreach (DDSListViewItemx lvi in this.radListViewFolderContents.Items)
                    {
                        if (String.Compare(lvi.m_bfe.m_szName, m_szFileName, true) == 0)
                        {
                            radListViewFolderContents.SelectedItem = lvi;
                            break;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Saves the window bounds and the four column widths of each list view under the current
		/// user's key. The key path and value names match what RestoreState reads. Column widths
		/// are floats, which SetValue stores as text. Any failure is ignored.
		/// </summary>
		private void PersistState()
		{
			String szSubKey = "Software\\TelroLin Software\\ObnoTra\\";
			RegistryKey keyCU = null;
			RegistryKey key = null;

            try
            {
                keyCU = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(szSubKey);
                key = keyCU.CreateSubKey("ObnoTra Client Shell");
                key.SetValue("FormWidth", this.Width);
                key.SetValue("FormHeight", this.Height);
                key.SetValue("FormLeft", this.Left);
                key.SetValue("FormTop", this.Top);

                key.SetValue("FCLV0",radListViewFolderContents.Columns[0].Width);
                key.SetValue("FCLV1",radListViewFolderContents.Columns[1].Width);
                key.SetValue("FCLV2",radListViewFolderContents.Columns[2].Width);
                key.SetValue("FCLV3",radListViewFolderContents.Columns[3].Width);

                key.SetValue("FVLV0",radListViewFileVersions.Columns[0].Width);
                key.SetValue("FVLV1",radListViewFileVersions.Columns[1].Width);
                key.SetValue("FVLV2",radListViewFileVersions.Columns[2].Width);
                key.SetValue("FVLV3",radListViewFileVersions.Columns[3].Width);
            }
            catch { }  // ignore this, its only about window placement on exit
            finally
            {
                if (key != null)
                {
                    key.Close();                                
                }

                if (keyCU != null)
                {
                    keyCU.Close();
                }
            }
        }

		/// <summary>
		/// Reads the values PersistState wrote. A missing value keeps its default: 400 × 400 for
		/// the size, and the current field values for the position and widths. A value that fails
		/// to convert throws, and the catch then skips every later value, along with the clamping
		/// and the size assignment.
		/// </summary>
		private void RestoreState()
		{
			String szSubKey = "Software\\TelroLin Software\\ObnoTra\\ObnoTra Client Shell\\";
			// Passed as the writable flag, so the key is opened read-only.
			bool bError = false;
			Object objValue = "";
			const int MIN_FORM_WIDTH = 400;
			const int MIN_FORM_HEIGHT = 400;
			RegistryKey key = null;

			int iFormWidth = MIN_FORM_WIDTH;
			int iFormHeight = MIN_FORM_HEIGHT;

			try
			{
				// OpenSubKey returns null when the key is missing. The first GetValue then throws,
				// the catch ignores it, and the default position and size remain.
				key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(szSubKey, bError);

				objValue = key.GetValue("FormWidth");
				if (objValue != null)
					iFormWidth = Convert.ToInt32(objValue);
				objValue = key.GetValue("FormHeight");
				if (objValue != null)
					iFormHeight = Convert.ToInt32(objValue);

				objValue = key.GetValue("FormLeft");
				if (objValue != null)
					m_iStartLeft = Convert.ToInt32(objValue);
				objValue = key.GetValue("FormTop");
				if (objValue != null)
					m_iStartTop = Convert.ToInt32(objValue);


				objValue = key.GetValue("FCLV0");
                if (objValue != null)
                    radListViewFolderContents.Columns[0].Width = Convert.ToInt32(objValue);

				objValue = key.GetValue("FCLV1");
                if (objValue != null)
                    radListViewFolderContents.Columns[1].Width = Convert.ToInt32(objValue);

				objValue = key.GetValue("FCLV2");
                if (objValue != null)
                    radListViewFolderContents.Columns[2].Width = Convert.ToInt32(objValue);

				objValue = key.GetValue("FCLV3");
                if (objValue != null)
                    radListViewFolderContents.Columns[3].Width = Convert.ToInt32(objValue);


				objValue = key.GetValue("FVLV0");
                if (objValue != null)
                    radListViewFileVersions.Columns[0].Width = Convert.ToInt32(objValue);
				objValue = key.GetValue("FVLV1");
                if (objValue != null)
                    radListViewFileVersions.Columns[1].Width = Convert.ToInt32(objValue);
				objValue = key.GetValue("FVLV2");
                if (objValue != null)
                    radListViewFileVersions.Columns[2].Width = Convert.ToInt32(objValue);
				objValue = key.GetValue("FVLV3");
                if (objValue != null)
                    radListViewFileVersions.Columns[3].Width = Convert.ToInt32(objValue);

				// The window's left and top are clamped so that a form of the restored size stays
				// inside the virtual screen. For example, a screen 1920 wide and a form 584 wide
				// allow a left edge up to 1336, and negative positions become 0.
				Rectangle screen = SystemInformation.VirtualScreen;
				int iRebasedMaxLeft = screen.Width - iFormWidth;

				screen = SystemInformation.VirtualScreen;
				int iRebasedMaxTop = screen.Height - iFormHeight;

				if (this.m_iStartLeft > iRebasedMaxLeft)
					this.m_iStartLeft = iRebasedMaxLeft;
				else if (this.m_iStartLeft < 0)
					this.m_iStartLeft = 0;

				if (this.m_iStartTop > iRebasedMaxTop)
					this.m_iStartTop = iRebasedMaxTop;
				else if (this.m_iStartTop < 0)
					this.m_iStartTop = 0;

				// The saved size is kept in m_iStartWidth and m_iStartHeight, which the
				// constructor and DefaultSize apply.
				this.Size = new System.Drawing.Size(iFormWidth, iFormHeight);
				this.m_iStartWidth = iFormWidth;
				this.m_iStartHeight = iFormHeight;
			}
			catch
			{
				// ignore any errors as this is only concerning window placement on load
			}
			finally
			{
				if (key != null)
					key.Close();
			}
		}


		/// <summary>
		/// Lists the top level (the empty path), whose entries are the backup sets, and fills the
		/// combo with them. Row 0 is then selected: the set with no type flags if the listing has
		/// one, otherwise the newest dated set.
		/// </summary>
		public bool RefreshBackupSets()
		{
			String szFolderPath = "";
			String szFolderData = this.m_BrowserEngine.EnumDDSFolder(m_peerServices, szFolderPath);

			if (DDSErrorLib.DDSErrors.IsError(szFolderData))
			{
				// Parsing still runs on the returned text, and the parser's result is what this
				// method returns.
				_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_STATUS, "Failed to get backup set information", szFolderData);
			}

			bool bSuccess = ParseRawBackupSetData(szFolderData);

			// Selecting a row fires radMCComboBackupSets_SelectedIndexChanged, which reloads the
			// root folder once the tree exists.
			if (radMCComboBackupSets.MultiColumnComboBoxElement.Rows.Count > 0)
				radMCComboBackupSets.SelectedIndex = 0;
			return bSuccess;
		}


		/// <summary>
		/// The listing is made of "key=value" lines: an entry's fields come first and a line "x"
		/// ends the entry. Only N (name), T (type) and CT (creation time) are used here. Entries
		/// are collected in a SortedList keyed by creation ticks and added as combo rows in
		/// descending key order. bSuccess is never changed, so the method returns true unless a
		/// parse step throws.
		/// </summary>
		protected bool ParseRawBackupSetData(String szFolderData)
		{
			bool bSuccess = true;

			String szName = "";
			String szType = "";
			String szDateCreated = "";

			bool bDone = false;
			int iCurPos = 0;
			// The key decides the row order. Each value is one row, in column order: image, name,
			// date created.
			SortedList<UInt64, Object[]> arrLVItems = new SortedList<UInt64,object[]>();
			long lTicketCount = 0;

			// The rows are cleared first, so a refresh replaces the list rather than adding to it.
			this.radMCComboBackupSets.MultiColumnComboBoxElement.Rows.Clear();

			while (!bDone)
			{
				int iNewlinePos = szFolderData.IndexOf('\n', iCurPos);
				String szLine;

				if (iNewlinePos != -1)
				{
					szLine = szFolderData.Substring(iCurPos, iNewlinePos - iCurPos);
				}
				else
				{
					szLine = szFolderData.Substring(iCurPos);
					bDone = true;
				}

				// When no newline is found this sets iCurPos to 0, but bDone has already ended the
				// loop.
				iCurPos = iNewlinePos + 1;

				szLine.Trim();

				if (szLine != "")
				{
					String szKey;
					// Splits at the first '=' only, so "CT=a=b" gives key "CT" and value "a=b". A
					// line without '=' is its own key, which is how the bare "x" terminator is
					// read.
					iNewlinePos = szLine.IndexOf('=');
					if (iNewlinePos != -1)
					{
						szKey = szLine.Substring(0, iNewlinePos);
						szLine = szLine.Substring(iNewlinePos + 1);
					}
					else
					{
						szKey = szLine;
					}

					if (szKey == "N")				// File or Folder Name
					{
						szName = szLine;
					}
					else if (szKey == "x")			// entry end
					{
						// Only entries whose type starts with "BS_" are backup sets. The rest of
						// the type is parsed as hex flags, and text that is not hex throws
						// FormatException.
						if ((szName != "") && (szType.IndexOf("BS_") == 0))
						{
                            UInt32 uiSpecificTypeFlags = UInt32.Parse(szType.Substring(3), NumberStyles.HexNumber);

                            if (uiSpecificTypeFlags == 0)
							{
								// A set with no type flags gets the largest possible key, so it
								// sorts after every dated set; the reversed copy loop below then
								// puts it in row 0, which RefreshBackupSets selects by default. A
								// second such set in one listing would repeat this key, and
								// SortedList.Add throws on a duplicate key.
								arrLVItems.Add(0xffffffffffffffff, new object [] { imageListBackupSetTypes.Images[0], szName,  DateTime.Now });
                            }
							else
							{
								// Every bit of the scheduled flag must be set. Such sets get image
								// 1, and every other flagged set gets image 2. Either kind needs a
								// ':' in its CT text, or it is logged and left out.
								if ((uiSpecificTypeFlags & Globals.BackupSetGlobals.m_uiBackupSetFlags_Scheduled) == Globals.BackupSetGlobals.m_uiBackupSetFlags_Scheduled)
								{
									int iColonIndex = szDateCreated.IndexOf(":");

									if (iColonIndex != -1)
									{
										// dtTime starts at the current time and is passed by
										// reference for SetTimeFromFTString to fill from the CT
										// text.
										DateTime dtTime = DateTime.Now;
										BaseFileFolderEntry.SetTimeFromFTString(szDateCreated, ref dtTime);
										// The running counter keeps keys unique when two sets
										// share a creation time. For example, sets stamped with
										// the same T ticks, seen 3rd and 4th, get keys T+2 and T+3
										// instead of colliding. The counter is shared across both
										// set kinds.
										long lNewTicks = dtTime.Ticks + lTicketCount++;
										// The tick count is cast to UInt64 for the key. The
										// flags-0 set's key, the largest UInt64, stays above every
										// key made here.
										arrLVItems.Add((UInt64)lNewTicks, new object[] { imageListBackupSetTypes.Images[1], szName, dtTime });
									}
									else
										_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_STATUS, "Bad Scheduled Backup Set creation time for " + szName);
								}
								else
								{
									int iColonIndex = szDateCreated.IndexOf(":");

									if (iColonIndex != -1)
									{
										DateTime dtTime = DateTime.Now;
										BaseFileFolderEntry.SetTimeFromFTString(szDateCreated, ref dtTime);
										long lNewTicks = dtTime.Ticks + lTicketCount++;
										arrLVItems.Add((UInt64)lNewTicks, new object[] {imageListBackupSetTypes.Images[2], szName, dtTime});
									}
									else
										_log.Log(DDSErrorLib.LBLogger.Level.DDS_LOG_LEVEL_STATUS, "Bad On-Demand Backup Set creation time for " + szName);
								}
							}
						}

						// Reset after each "x" so that a field from one entry cannot carry into
						// the next.
						szName = "";
						szType = "";
						szDateCreated = "";
					}
					else if (szKey == "T")								// Main file type
					{
						szType = szLine;
					}
					else if (szKey == "S")          // Original file size (or number of children for a folder)
                    {                       
                    }
					else if (szKey == "BT")         // Backup time
                    {
                    }
					else if (szKey == "CT")		// Added to Set timestamp
					{
						szDateCreated = szLine;
					}
					else if (szKey == "MT")         // Last modified timestamp
                    {
                    }
					else if (szKey == "CS")         // Set size
                    {
                    }
					else if (szKey == "DDSServer") // IP of browser server used
                    {
                    }
				}
			}

			// The SortedList holds keys in ascending order, so walking it backwards adds rows
			// newest first, with the flags-0 set ahead of all of them.
			for (int i = (arrLVItems.Values.Count - 1);  i != -1;  i--)
            {
				radMCComboBackupSets.MultiColumnComboBoxElement.Rows.Add(arrLVItems.Values[i]);
            }

			return bSuccess;
		}

        /// <summary>
        /// Builds the drive-rooted path for the node, puts the selected set's name in front ("All
        /// Files" if none is selected), fetches that listing and parses it into the node. The node
        /// is marked populated when ParseRawFolderData returns true, which it does for any listing
        /// it parses without throwing.
        /// </summary>
        public bool PopulateTreeNodes(BaseTreeNode node)
        {
            bool ret = false;
            String szName = "";
            bool bFirst = true;
            System.Windows.Forms.TreeNode curNode = node;
            bool bHit;

            // the following loop has been added to avert backtracking beyond the path root.  Some signage
            // displays a bug which allows the path above root to appear.
            bHit = false;

            // This walks up the tree until it reaches a node whose text has a ':'. The path
            // therefore starts at the drive segment. For example, nodes $ROOT > PC1 > c: > data >
            // sub give "c:\data\sub".
            while (curNode != null)
            {
                String szOrigText = szName;

                szName = curNode.Text;
                if (!bFirst)
                    szName += "\\";
                szName += szOrigText;

                // If no node up to the top has a ':', the walk ends at the top node and the path
                // starts with that node's text.
                if (bHit || curNode.Text.IndexOf(":") != -1)
                    break;

                curNode = curNode.Parent;
                bFirst = false;
            }

            if (szName != "")
            {
                String szFullDDSPath;
                if (this.radMCComboBackupSets.SelectedItem != null)
                {
                    // The listing path is the selected set's name followed by the drive-rooted
                    // path, for example "All Files\c:\data\sub".
                    szFullDDSPath = ((GridViewDataRowInfo)this.radMCComboBackupSets.SelectedItem).Cells[BSCOLUMN_NAME].Value.ToString() + "\\" + szName;
                }
                else
                {
                    szFullDDSPath = "All Files\\" + szName;
                }

                
				String szFolderData = m_BrowserEngine.EnumDDSFolder(m_peerServices, szFullDDSPath);

                ret = ParseRawFolderData(node, szFolderData);
                if (ret)
                    node.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_POPULATED;
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds the node's child tree nodes from a listing in the same "key=value" and "x"
        /// format as the backup-set listing. Entries already in parentNode.m_alFolderContents are
        /// kept, and FindExistingFolderEntry matches names against them. Callers that want a fresh
        /// listing therefore clear that list first, as RefreshCurrentlySelectedNode and the
        /// backup-set change handler do. Always returns true.
        /// </summary>
        protected bool ParseRawFolderData(BaseTreeNode parentNode, String szFolderData)
        {
            parentNode.Nodes.Clear();
            ArrayList alPendingAdditions = new ArrayList();
            bool bSuccess = true;
            BaseTreeNode newNode = null;
            String szName = "";
            String szType = "";
            String szModSize = "";
            String szCompSize = "";
            String szHostDDSName = "";
            String szTimeBackup = "";
            String szTimeCreate = "";
            String szTimeModified = "";
            String szMasterExtension = "";


            bool bDone = false;
            int iCurPos = 0;

            while (!bDone)
            {
                int iNewlinePos = szFolderData.IndexOf('\n', iCurPos);
                String szLine;

                if (iNewlinePos != -1)
                {
                    szLine = szFolderData.Substring(iCurPos, iNewlinePos - iCurPos);
                }
                else
                {
                    szLine = szFolderData.Substring(iCurPos);
                    bDone = true;
                }

                iCurPos = iNewlinePos + 1;

                szLine.Trim();

                if (szLine != "")
                {
                    String szKey;
                    iNewlinePos = szLine.IndexOf('=');
                    if (iNewlinePos != -1)
                    {
                        szKey = szLine.Substring(0, iNewlinePos);
                        szLine = szLine.Substring(iNewlinePos + 1);
                    }
                    else
                    {
                        szKey = szLine;
                    }

                    if (szKey == "N")                               // File or Folder Name
                    {
                        szName = szLine;
                    }
                    else if (szKey == "x")                      // entry end
                    {
                        if (szName != "")
                        {
                            // Only DIR, FILE and RTF entries are kept; an entry of any other type
                            // is dropped at its "x".
                            if (szType == "DIR")
                            {
                                // Folder names already present are skipped. Each new folder gets
                                // an empty placeholder child so the tree shows an expand marker
                                // before its contents are fetched.
                                BaseFolderEntry existingEntry = parentNode.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR, szName);
                                if (existingEntry == null)
                                {
                                    newNode = new BaseTreeNode(szName);
                                    parentNode.Nodes.Add(newNode);
                                    BaseTreeNode childNode = new BaseTreeNode("");
                                    newNode.Nodes.Add(childNode);

                                    // A folder entry carries only its name.
                                    DirectoryFileFolderEntry dffe = new DirectoryFileFolderEntry();
                                    dffe.m_szName = szName;

                                    parentNode.m_alFolderContents.Add(dffe);
                                }
                            }
                            else if ((szType == "FILE") || (szType == "RTF"))
                            {
                                // Entries whose ET value is "lbd" are never listed.
                                if (szMasterExtension != "lbd")
                                {
                                    // The first FILE or RTF entry with a given name becomes the
                                    // primary (latest) entry. Every later entry with the same name
                                    // is attached to it as an earlier version, so the order of
                                    // entries in the listing decides which one counts as latest.
                                    BaseFolderEntry existingEntry = parentNode.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, szName);
                                    if (existingEntry == null)
                                    {
                                        PrimaryFileFolderEntry ffe = new PrimaryFileFolderEntry();
                                        ffe.m_szName = szName;
                                        ffe.SetOriginalSize(szModSize);
                                        ffe.SetCompressedSize(szCompSize);
                                        ffe.m_szHostDDSName = szHostDDSName;
                                        ffe.SetBackupTime(szTimeBackup);
                                        ffe.SetCreationTime(szTimeCreate);
                                        ffe.SetModifiedTime(szTimeModified);
                                        // RTF entries are marked real-time, and the list views'
                                        // item formatting handlers draw them in dark blue.
                                        ffe.m_bRTFile = (szType == "RTF");
                                        ffe.m_szMasterExtension = szMasterExtension;

                                        parentNode.m_alFolderContents.Add(ffe);
                                    }
                                    else
                                    {
                                        PrimaryFileFolderEntry primaryFFE = (PrimaryFileFolderEntry)existingEntry;
                                        FileFolderEntry fileFFE = new FileFolderEntry();
                                        fileFFE.m_szName = szName;
                                        fileFFE.SetOriginalSize(szModSize);
                                        fileFFE.SetCompressedSize(szCompSize);
                                        fileFFE.m_szHostDDSName = szHostDDSName;
                                        fileFFE.SetBackupTime(szTimeBackup);
                                        fileFFE.SetCreationTime(szTimeCreate);
                                        fileFFE.SetModifiedTime(szTimeModified);
                                        fileFFE.m_bRTFile = (szType == "RTF");
                                        fileFFE.m_szMasterExtension = szMasterExtension;

                                        primaryFFE.AddEarlierFileVersionEntry(fileFFE);
                                    }
                                }
                            }
                        }

                        // All per-entry fields are reset at each "x" line, so a value never
                        // carries over into the next entry.
                        szName = "";
                        szType = "";
                        szTimeBackup = "";
                        szTimeCreate = "";
                        szTimeModified = "";
                        szModSize = "";
                        szCompSize = "";
                        szMasterExtension = "";
                    }
                    else if (szKey == "T")                          // Main file type
                    {
                        szType = szLine;
                    }
                    else if (szKey == "S")          // Original file size (or number of children for a folder)
                    {
                        szModSize = szLine;
                    }
                    else if (szKey == "BT")         // Backup time
                    {
                        szTimeBackup = szLine;
                    }
                    else if (szKey == "CT")         // Added to Set timestamp
                    {
                        szTimeCreate = szLine;
                    }
                    else if (szKey == "MT")         // Last modified timestamp
                    {
                        szTimeModified = szLine;
                    }
                    else if (szKey == "CS")         // Set size
                    {
                        szCompSize = szLine;
                    }
                    else if (szKey == "DDSServer") // IP of browser server used
                    {
                        szHostDDSName = szLine;
                    }
                    else if (szKey == "ET")         // Existing type
                    {
                        szMasterExtension = szLine;
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Clears both lists, fetches the node's listing if it has never been loaded, then adds one
        /// item per entry in the node's m_alFolderContents. Files show size, type and last-modified
        /// time with a shell icon; folders show "File Folder" with image 0. The finally block
        /// always rebinds the image list and ends the list update, even when filling throws.
        /// </summary>
        private void TreeFolderViewAfterSelect(BaseTreeNode node)
        {
			try
			{
				radListViewFolderContents.Items.BeginUpdate();
				radListViewFileVersions.SelectedItem = null;
				radListViewFolderContents.SelectedItem = null;
				radListViewFolderContents.Items.Clear();

				radListViewFileVersions.Items.Clear();

				// the following lets us access if/when the trvFolder node is selected..but not yet populated..or populated longer ago than our scheduled refresh interval..
				if (node.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
				{
					Cursor.Current = Cursors.WaitCursor;
					this.PopulateTreeNodes(node);
					Cursor.Current = Cursors.Default;
				}

				if (node != null)
				{
					if (node.m_alFolderContents != null)
					{
						foreach (BaseFolderEntry ffe in node.m_alFolderContents)
						{
							Color c = System.Drawing.Color.Black;
							String[] szDescriptions = new String[4];
							szDescriptions[0] = ffe.m_szName;
                            // Image 1 is the generic file image. Folders switch to image 0 below,
                            // and files may get a shell icon instead.
                            int iImageIndex = 1;
							if (ffe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
							{
                                PrimaryFileFolderEntry pffe = (PrimaryFileFolderEntry)ffe;

								szDescriptions[1] = pffe.GetDisplayFriendlyOriginalSize();

                                szDescriptions[2] = "File";

                                if (pffe.m_bRTFile)
                                {
                                    szDescriptions[2] += " (real-time)";
    								c = System.Drawing.Color.DarkBlue;
                                }
								// The date and time are formatted with the current culture's short
								// patterns.
								szDescriptions[3] = pffe.m_dtLastModified.ToShortDateString() + ' ' + pffe.m_dtLastModified.ToShortTimeString();


                                // Both icon calls write szDescriptions[2] through their out
                                // parameter, so the Type column shows the text they return in
                                // place of the "File" text set above. On a cache miss, AddIcon
                                // appends the icon to m_FolderContentsImageList and sets
                                // iImageIndex to its position.
                                if (!m_shellIconManager.GetIconForThisFile(ffe.m_szName, ref iImageIndex, out szDescriptions[2]))
                                {
                                    m_shellIconManager.AddIcon(ffe.m_szName, m_FolderContentsImageList, ref iImageIndex, out szDescriptions[2]);
                                }
                            }
							else
							{
								szDescriptions[1] = "";
								szDescriptions[2] = "File Folder";
								iImageIndex = 0;
							}

                            DDSListViewItemx lvi = new DDSListViewItemx(szDescriptions, ffe, iImageIndex);
                            // The entry is also stored in Tag, which the VisualItemFormatting
                            // handlers read to colour real-time files.
                            lvi.Tag = ffe;

                            radListViewFolderContents.Items.Add(lvi);
                        }
					}
				}
			}
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, and the finally block still runs as
                // the exception leaves.
                throw;
            }
            finally
            {
                try
                {
                    // This copies the current images, including icons added while filling the
                    // list, into a fresh 32-bit list and binds both views to it, so the two views
                    // share the same image indexes.
                    System.Windows.Forms.ImageList new_imageListFolderContents = new System.Windows.Forms.ImageList();
                    new_imageListFolderContents.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;

                    foreach (System.Drawing.Image img in this.m_FolderContentsImageList.Images)
                    {
                        new_imageListFolderContents.Images.Add(img);
                    }

                    this.m_FolderContentsImageList = new_imageListFolderContents;
                

                radListViewFolderContents.ImageList = m_FolderContentsImageList;
				radListViewFileVersions.ImageList = m_FolderContentsImageList;
				// Matches the BeginUpdate above. Because it sits in the finally block, it runs
				// even if filling the list throws.
				radListViewFolderContents.Items.EndUpdate();
                }
                catch (Exception ex)
                {
                    _log.LogException(ex);
                }
			}

			// Expanding after filling the list also triggers BeforeExpand, which fetches the node
			// if it is still unpopulated.
			node.Expand();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The layout is saved while the controls still exist, before components are
				// disposed.
				PersistState();

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            Telerik.WinControls.UI.GridViewImageColumn gridViewImageColumn1 = new Telerik.WinControls.UI.GridViewImageColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn1 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewDateTimeColumn gridViewDateTimeColumn1 = new Telerik.WinControls.UI.GridViewDateTimeColumn();
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn1 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 0", "Name (latest version)");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn2 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 1", "Size");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn3 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 2", "Type");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn4 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 3", "Date Modified");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn5 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 0", "Name (previous versions)");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn6 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 1", "Size");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn7 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 2", "Type");
            Telerik.WinControls.UI.ListViewDetailColumn listViewDetailColumn8 = new Telerik.WinControls.UI.ListViewDetailColumn("Column 3", "Date Modified");
            this.HeadingLabel = new System.Windows.Forms.Label();
            this.FileVersionsContextMen = new System.Windows.Forms.ContextMenu();
            this.FVCM_PreviewMenuItem = new System.Windows.Forms.MenuItem();
            this.FVCM_RestoreMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.FVCM_DeleteMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.FVCM_PropertiesMenuItem = new System.Windows.Forms.MenuItem();
            this.PathLabel = new System.Windows.Forms.Label();
            this.FolderContentsContextMenu = new System.Windows.Forms.ContextMenu();
            this.FCCM_Preview = new System.Windows.Forms.MenuItem();
            this.FCCM_Restore = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.FCCM_Delete = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.FCCM_Properties = new System.Windows.Forms.MenuItem();
            this.FolderTreeView = new System.Windows.Forms.TreeView();
            this.m_FolderContentsImageList = new System.Windows.Forms.ImageList(this.components);
            this.m_TreeViewImageList = new System.Windows.Forms.ImageList(this.components);
            this.RestoreSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.m_FCToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.tabPanelFX = new NorleVan.TabPanelFX();
            this.panelSets = new System.Windows.Forms.Panel();
            this.radMCComboBackupSets = new Telerik.WinControls.UI.RadMultiColumnComboBox();
            this.imageListBackupSetTypes = new System.Windows.Forms.ImageList(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panelTopBar = new System.Windows.Forms.Panel();
            this.panelTopBarLeft = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.panelTopBarRight = new System.Windows.Forms.Panel();
            this.panelPath = new System.Windows.Forms.Panel();
            this.panelPathRight = new System.Windows.Forms.Panel();
            this.m_PathLabel = new System.Windows.Forms.TextBox();
            this.panelPathLeft = new System.Windows.Forms.Panel();
            this.panelFileViews = new System.Windows.Forms.Panel();
            this.radSplitContainer = new Telerik.WinControls.UI.RadSplitContainer();
            this.splitPanel1 = new Telerik.WinControls.UI.SplitPanel();
            this.radListViewFolderContents = new Telerik.WinControls.UI.RadListView();
            this.splitPanel2 = new Telerik.WinControls.UI.SplitPanel();
            this.radListViewFileVersions = new Telerik.WinControls.UI.RadListView();
            this.radStatusStrip = new Telerik.WinControls.UI.RadStatusStrip();
            this.radLabelElementStatus = new Telerik.WinControls.UI.RadLabelElement();
            this.radButtonUpFolder = new Telerik.WinControls.UI.RadButton();
            this.telerikMetroBlueTheme = new Telerik.WinControls.Themes.TelerikMetroBlueTheme();
            this.visualStudio2012LightTheme = new Telerik.WinControls.Themes.VisualStudio2012LightTheme();
            this.tabPanelFX.SuspendLayout();
            this.panelSets.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radMCComboBackupSets)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radMCComboBackupSets.EditorControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radMCComboBackupSets.EditorControl.MasterTemplate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelTopBar.SuspendLayout();
            this.panelTopBarLeft.SuspendLayout();
            this.panelPath.SuspendLayout();
            this.panelPathRight.SuspendLayout();
            this.panelPathLeft.SuspendLayout();
            this.panelFileViews.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radSplitContainer)).BeginInit();
            this.radSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel1)).BeginInit();
            this.splitPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radListViewFolderContents)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel2)).BeginInit();
            this.splitPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radListViewFileVersions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radStatusStrip)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonUpFolder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // HeadingLabel
            // 
            this.HeadingLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.HeadingLabel.Location = new System.Drawing.Point(5, 34);
            this.HeadingLabel.Name = "HeadingLabel";
            this.HeadingLabel.Size = new System.Drawing.Size(617, 31);
            this.HeadingLabel.TabIndex = 0;
            this.HeadingLabel.Text = "The following previous versions of this file are currently available from Network" +
    " Backup:";
            // 
            // FileVersionsContextMen
            // 
            this.FileVersionsContextMen.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.FVCM_PreviewMenuItem,
            this.FVCM_RestoreMenuItem,
            this.menuItem4,
            this.FVCM_DeleteMenuItem,
            this.menuItem7,
            this.FVCM_PropertiesMenuItem});
            // 
            // FVCM_PreviewMenuItem
            // 
            this.FVCM_PreviewMenuItem.Index = 0;
            this.FVCM_PreviewMenuItem.Text = "&Preview";
            this.FVCM_PreviewMenuItem.Click += new System.EventHandler(this.FVCM_PreviewMenuItem_Click);
            // 
            // FVCM_RestoreMenuItem
            // 
            this.FVCM_RestoreMenuItem.Index = 1;
            this.FVCM_RestoreMenuItem.Text = "&Restore...";
            this.FVCM_RestoreMenuItem.Click += new System.EventHandler(this.FVCM_RestoreMenuItem_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 2;
            this.menuItem4.Text = "-";
            this.menuItem4.Visible = false;
            // 
            // FVCM_DeleteMenuItem
            // 
            this.FVCM_DeleteMenuItem.Index = 3;
            this.FVCM_DeleteMenuItem.Text = "&Delete";
            this.FVCM_DeleteMenuItem.Visible = false;
            this.FVCM_DeleteMenuItem.Click += new System.EventHandler(this.FVCM_DeleteMenuItem_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 4;
            this.menuItem7.Text = "-";
            // 
            // FVCM_PropertiesMenuItem
            // 
            this.FVCM_PropertiesMenuItem.Index = 5;
            this.FVCM_PropertiesMenuItem.Text = "Pr&operties...";
            this.FVCM_PropertiesMenuItem.Click += new System.EventHandler(this.FVCM_PropertiesMenuItem_Click);
            // 
            // PathLabel
            // 
            this.PathLabel.Location = new System.Drawing.Point(216, 692);
            this.PathLabel.Name = "PathLabel";
            this.PathLabel.Size = new System.Drawing.Size(280, 56);
            this.PathLabel.TabIndex = 3;
            this.PathLabel.Visible = false;
            // 
            // FolderContentsContextMenu
            // 
            this.FolderContentsContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.FCCM_Preview,
            this.FCCM_Restore,
            this.menuItem3,
            this.FCCM_Delete,
            this.menuItem5,
            this.FCCM_Properties});
            this.FolderContentsContextMenu.Popup += new System.EventHandler(this.FolderContentsContextMenu_Popup);
            // 
            // FCCM_Preview
            // 
            this.FCCM_Preview.Index = 0;
            this.FCCM_Preview.Text = "&Preview";
            this.FCCM_Preview.Click += new System.EventHandler(this.FCCM_Preview_Click);
            // 
            // FCCM_Restore
            // 
            this.FCCM_Restore.Index = 1;
            this.FCCM_Restore.Text = "&Restore...";
            this.FCCM_Restore.Click += new System.EventHandler(this.FCCM_Restore_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "-";
            this.menuItem3.Visible = false;
            // 
            // FCCM_Delete
            // 
            this.FCCM_Delete.Index = 3;
            this.FCCM_Delete.Text = "&Delete";
            this.FCCM_Delete.Visible = false;
            this.FCCM_Delete.Click += new System.EventHandler(this.FCCM_Delete_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 4;
            this.menuItem5.Text = "-";
            // 
            // FCCM_Properties
            // 
            this.FCCM_Properties.Index = 5;
            this.FCCM_Properties.Text = "Pr&operties...";
            this.FCCM_Properties.Click += new System.EventHandler(this.FCCM_Properties_Click);
            // 
            // FolderTreeView
            // 
            this.FolderTreeView.BackColor = System.Drawing.SystemColors.Window;
            this.FolderTreeView.HideSelection = false;
            this.FolderTreeView.Location = new System.Drawing.Point(528, 674);
            this.FolderTreeView.Name = "FolderTreeView";
            this.FolderTreeView.Size = new System.Drawing.Size(352, 92);
            this.FolderTreeView.TabIndex = 4;
            this.FolderTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.FolderTreeView_BeforeExpand);
            this.FolderTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.FolderTreeView_AfterSelect);
            // 
            // m_FolderContentsImageList
            // 
            this.m_FolderContentsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_FolderContentsImageList.ImageStream")));
            this.m_FolderContentsImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_FolderContentsImageList.Images.SetKeyName(0, "folder_closed.png");
            this.m_FolderContentsImageList.Images.SetKeyName(1, "GeneralFile.bmp");
            // 
            // m_TreeViewImageList
            // 
            this.m_TreeViewImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.m_TreeViewImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.m_TreeViewImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // RestoreSaveFileDialog
            // 
            this.RestoreSaveFileDialog.FileName = "doc1";
            this.RestoreSaveFileDialog.OverwritePrompt = false;
            // 
            // m_FCToolTip
            // 
            this.m_FCToolTip.Active = false;
            this.m_FCToolTip.AutoPopDelay = 5000;
            this.m_FCToolTip.InitialDelay = 500;
            this.m_FCToolTip.ReshowDelay = 500;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 18);
            this.label1.TabIndex = 10;
            this.label1.Text = "Backup Set:";
            // 
            // tabPanelFX
            // 
            this.tabPanelFX.Body = "";
            this.tabPanelFX.BodyBorderWidth = 16;
            this.tabPanelFX.BorderAlpha = 255;
            this.tabPanelFX.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX.BorderWidth = 1;
            this.tabPanelFX.Controls.Add(this.panelSets);
            this.tabPanelFX.Controls.Add(this.panelTopBar);
            this.tabPanelFX.Controls.Add(this.panelPath);
            this.tabPanelFX.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabPanelFX.FillAlpha = 255;
            this.tabPanelFX.FillColor = System.Drawing.Color.White;
            this.tabPanelFX.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX.Icon")));
            this.tabPanelFX.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX.Name = "tabPanelFX";
            this.tabPanelFX.Padding = new System.Windows.Forms.Padding(5, 0, 5, 5);
            this.tabPanelFX.ShowBottomBorder = true;
            this.tabPanelFX.Size = new System.Drawing.Size(632, 138);
            this.tabPanelFX.TabIndex = 11;
            this.tabPanelFX.Title = "Network Backup Versions";
            this.tabPanelFX.TitleBarHeight = 20;
            // 
            // panelSets
            // 
            this.panelSets.BackColor = System.Drawing.Color.Transparent;
            this.panelSets.Controls.Add(this.radMCComboBackupSets);
            this.panelSets.Controls.Add(this.pictureBox1);
            this.panelSets.Controls.Add(this.label1);
            this.panelSets.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSets.Location = new System.Drawing.Point(5, 77);
            this.panelSets.Name = "panelSets";
            this.panelSets.Size = new System.Drawing.Size(622, 28);
            this.panelSets.TabIndex = 15;
            // 
            // radMCComboBackupSets
            // 
            this.radMCComboBackupSets.DisplayMember = "BSName";
            this.radMCComboBackupSets.DropDownSizingMode = Telerik.WinControls.UI.SizingMode.UpDown;
            this.radMCComboBackupSets.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            this.radMCComboBackupSets.EditorControl.BackColor = System.Drawing.SystemColors.Window;
            this.radMCComboBackupSets.EditorControl.Cursor = System.Windows.Forms.Cursors.Default;
            this.radMCComboBackupSets.EditorControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.radMCComboBackupSets.EditorControl.ForeColor = System.Drawing.SystemColors.ControlText;
            this.radMCComboBackupSets.EditorControl.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.radMCComboBackupSets.EditorControl.Location = new System.Drawing.Point(0, 0);
            // 
            // 
            // 
            this.radMCComboBackupSets.EditorControl.MasterTemplate.AllowAddNewRow = false;
            this.radMCComboBackupSets.EditorControl.MasterTemplate.AllowCellContextMenu = false;
            this.radMCComboBackupSets.EditorControl.MasterTemplate.AllowColumnChooser = false;
            this.radMCComboBackupSets.EditorControl.MasterTemplate.AllowDeleteRow = false;
            this.radMCComboBackupSets.EditorControl.MasterTemplate.AllowEditRow = false;
            this.radMCComboBackupSets.EditorControl.MasterTemplate.AllowMultiColumnSorting = false;
            this.radMCComboBackupSets.EditorControl.MasterTemplate.AllowRowResize = false;
            gridViewImageColumn1.AllowResize = false;
            gridViewImageColumn1.EnableExpressionEditor = false;
            gridViewImageColumn1.FormatInfo = new System.Globalization.CultureInfo("");
            gridViewImageColumn1.HeaderText = "Type";
            gridViewImageColumn1.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            gridViewImageColumn1.Name = "Type";
            gridViewTextBoxColumn1.AllowGroup = false;
            gridViewTextBoxColumn1.EnableExpressionEditor = false;
            gridViewTextBoxColumn1.FieldName = "BSName";
            gridViewTextBoxColumn1.FormatInfo = new System.Globalization.CultureInfo("");
            gridViewTextBoxColumn1.HeaderText = "Name";
            gridViewTextBoxColumn1.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            gridViewTextBoxColumn1.Name = "Name";
            gridViewTextBoxColumn1.ReadOnly = true;
            gridViewTextBoxColumn1.Width = 299;
            gridViewDateTimeColumn1.AllowGroup = false;
            gridViewDateTimeColumn1.EnableExpressionEditor = false;
            gridViewDateTimeColumn1.FieldName = "DateCreated";
            gridViewDateTimeColumn1.Format = System.Windows.Forms.DateTimePickerFormat.Long;
            gridViewDateTimeColumn1.FormatInfo = new System.Globalization.CultureInfo("");
            gridViewDateTimeColumn1.HeaderText = "Date Created";
            gridViewDateTimeColumn1.HeaderTextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            gridViewDateTimeColumn1.Name = "DateCreated";
            gridViewDateTimeColumn1.ReadOnly = true;
            gridViewDateTimeColumn1.Width = 133;
            this.radMCComboBackupSets.EditorControl.MasterTemplate.Columns.AddRange(new Telerik.WinControls.UI.GridViewDataColumn[] {
            gridViewImageColumn1,
            gridViewTextBoxColumn1,
            gridViewDateTimeColumn1});
            this.radMCComboBackupSets.EditorControl.MasterTemplate.EnableGrouping = false;
            this.radMCComboBackupSets.EditorControl.MasterTemplate.ShowFilteringRow = false;
            this.radMCComboBackupSets.EditorControl.Name = "NestedRadGridView";
            this.radMCComboBackupSets.EditorControl.Padding = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.radMCComboBackupSets.EditorControl.ReadOnly = true;
            this.radMCComboBackupSets.EditorControl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // 
            // 
            this.radMCComboBackupSets.EditorControl.RootElement.Padding = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.radMCComboBackupSets.EditorControl.ShowGroupPanel = false;
            this.radMCComboBackupSets.EditorControl.Size = new System.Drawing.Size(240, 150);
            this.radMCComboBackupSets.EditorControl.TabIndex = 0;
            this.radMCComboBackupSets.ImageList = this.imageListBackupSetTypes;
            this.radMCComboBackupSets.Location = new System.Drawing.Point(96, 4);
            this.radMCComboBackupSets.Name = "radMCComboBackupSets";
            this.radMCComboBackupSets.RootElement.AutoSizeMode = Telerik.WinControls.RadAutoSizeMode.WrapAroundChildren;
            this.radMCComboBackupSets.Size = new System.Drawing.Size(524, 20);
            this.radMCComboBackupSets.TabIndex = 12;
            this.radMCComboBackupSets.TabStop = false;
            this.radMCComboBackupSets.SelectedIndexChanged += new System.EventHandler(this.radMCComboBackupSets_SelectedIndexChanged);
            // 
            // imageListBackupSetTypes
            // 
            this.imageListBackupSetTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBackupSetTypes.ImageStream")));
            this.imageListBackupSetTypes.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListBackupSetTypes.Images.SetKeyName(0, "AllFiles.gif");
            this.imageListBackupSetTypes.Images.SetKeyName(1, "branch.png");
            this.imageListBackupSetTypes.Images.SetKeyName(2, "branch_element.png");
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(6, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 18);
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // panelTopBar
            // 
            this.panelTopBar.BackColor = System.Drawing.Color.Transparent;
            this.panelTopBar.Controls.Add(this.panelTopBarLeft);
            this.panelTopBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTopBar.Location = new System.Drawing.Point(5, 0);
            this.panelTopBar.Name = "panelTopBar";
            this.panelTopBar.Size = new System.Drawing.Size(622, 105);
            this.panelTopBar.TabIndex = 11;
            // 
            // panelTopBarLeft
            // 
            this.panelTopBarLeft.Controls.Add(this.HeadingLabel);
            this.panelTopBarLeft.Controls.Add(this.labelTitle);
            this.panelTopBarLeft.Controls.Add(this.panelTopBarRight);
            this.panelTopBarLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTopBarLeft.Location = new System.Drawing.Point(0, 0);
            this.panelTopBarLeft.Name = "panelTopBarLeft";
            this.panelTopBarLeft.Padding = new System.Windows.Forms.Padding(5, 10, 0, 0);
            this.panelTopBarLeft.Size = new System.Drawing.Size(622, 105);
            this.panelTopBarLeft.TabIndex = 1;
            // 
            // labelTitle
            // 
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTitle.Location = new System.Drawing.Point(5, 10);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(617, 24);
            this.labelTitle.TabIndex = 11;
            // 
            // panelTopBarRight
            // 
            this.panelTopBarRight.Location = new System.Drawing.Point(512, 0);
            this.panelTopBarRight.Name = "panelTopBarRight";
            this.panelTopBarRight.Size = new System.Drawing.Size(192, 175);
            this.panelTopBarRight.TabIndex = 0;
            // 
            // panelPath
            // 
            this.panelPath.Controls.Add(this.panelPathRight);
            this.panelPath.Controls.Add(this.panelPathLeft);
            this.panelPath.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelPath.Location = new System.Drawing.Point(5, 105);
            this.panelPath.Name = "panelPath";
            this.panelPath.Size = new System.Drawing.Size(622, 28);
            this.panelPath.TabIndex = 12;
            this.panelPath.Paint += new System.Windows.Forms.PaintEventHandler(this.panelPath_Paint);
            // 
            // panelPathRight
            // 
            this.panelPathRight.BackColor = System.Drawing.Color.White;
            this.panelPathRight.Controls.Add(this.m_PathLabel);
            this.panelPathRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPathRight.Location = new System.Drawing.Point(96, 0);
            this.panelPathRight.Name = "panelPathRight";
            this.panelPathRight.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
            this.panelPathRight.Size = new System.Drawing.Size(526, 28);
            this.panelPathRight.TabIndex = 9;
            // 
            // m_PathLabel
            // 
            this.m_PathLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_PathLabel.Location = new System.Drawing.Point(0, 6);
            this.m_PathLabel.Name = "m_PathLabel";
            this.m_PathLabel.ReadOnly = true;
            this.m_PathLabel.Size = new System.Drawing.Size(526, 20);
            this.m_PathLabel.TabIndex = 0;
            // 
            // panelPathLeft
            // 
            this.panelPathLeft.BackColor = System.Drawing.Color.White;
            this.panelPathLeft.Controls.Add(this.radButtonUpFolder);
            this.panelPathLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelPathLeft.Location = new System.Drawing.Point(0, 0);
            this.panelPathLeft.Name = "panelPathLeft";
            this.panelPathLeft.Size = new System.Drawing.Size(96, 28);
            this.panelPathLeft.TabIndex = 10;
            this.panelPathLeft.Paint += new System.Windows.Forms.PaintEventHandler(this.panelPathLeft_Paint);
            // 
            // panelFileViews
            // 
            this.panelFileViews.Controls.Add(this.radSplitContainer);
            this.panelFileViews.Controls.Add(this.radStatusStrip);
            this.panelFileViews.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelFileViews.Location = new System.Drawing.Point(0, 138);
            this.panelFileViews.Name = "panelFileViews";
            this.panelFileViews.Size = new System.Drawing.Size(632, 332);
            this.panelFileViews.TabIndex = 12;
            // 
            // radSplitContainer
            // 
            this.radSplitContainer.Controls.Add(this.splitPanel1);
            this.radSplitContainer.Controls.Add(this.splitPanel2);
            this.radSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.radSplitContainer.Name = "radSplitContainer";
            this.radSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // 
            // 
            this.radSplitContainer.RootElement.MinSize = new System.Drawing.Size(25, 25);
            this.radSplitContainer.Size = new System.Drawing.Size(632, 308);
            this.radSplitContainer.SplitterWidth = 4;
            this.radSplitContainer.TabIndex = 0;
            this.radSplitContainer.TabStop = false;
            this.radSplitContainer.Text = "radSplitContainer1";
            // 
            // splitPanel1
            // 
            this.splitPanel1.Controls.Add(this.radListViewFolderContents);
            this.splitPanel1.Location = new System.Drawing.Point(0, 0);
            this.splitPanel1.Name = "splitPanel1";
            // 
            // 
            // 
            this.splitPanel1.RootElement.MinSize = new System.Drawing.Size(25, 25);
            this.splitPanel1.Size = new System.Drawing.Size(632, 188);
            this.splitPanel1.SizeInfo.AutoSizeScale = new System.Drawing.SizeF(0F, 0.1168831F);
            this.splitPanel1.SizeInfo.SplitterCorrection = new System.Drawing.Size(0, 36);
            this.splitPanel1.TabIndex = 0;
            this.splitPanel1.TabStop = false;
            this.splitPanel1.Text = "splitPanel1";
            // 
            // radListViewFolderContents
            // 
            this.radListViewFolderContents.AllowColumnReorder = false;
            this.radListViewFolderContents.AllowEdit = false;
            this.radListViewFolderContents.AllowRemove = false;
            listViewDetailColumn1.HeaderText = "Name (latest version)";
            listViewDetailColumn1.Width = 175F;
            listViewDetailColumn2.HeaderText = "Size";
            listViewDetailColumn2.Width = 52F;
            listViewDetailColumn3.HeaderText = "Type";
            listViewDetailColumn3.Width = 100F;
            listViewDetailColumn4.HeaderText = "Date Modified";
            listViewDetailColumn4.Width = 120F;
            this.radListViewFolderContents.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[] {
            listViewDetailColumn1,
            listViewDetailColumn2,
            listViewDetailColumn3,
            listViewDetailColumn4});
            this.radListViewFolderContents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radListViewFolderContents.EnableLassoSelection = true;
            this.radListViewFolderContents.HotTracking = false;
            this.radListViewFolderContents.ImageList = this.m_FolderContentsImageList;
            this.radListViewFolderContents.ItemSpacing = -1;
            this.radListViewFolderContents.Location = new System.Drawing.Point(0, 0);
            this.radListViewFolderContents.MultiSelect = true;
            this.radListViewFolderContents.Name = "radListViewFolderContents";
            this.radListViewFolderContents.SelectLastAddedItem = false;
            this.radListViewFolderContents.Size = new System.Drawing.Size(632, 188);
            this.radListViewFolderContents.SmallImageList = this.m_FolderContentsImageList;
            this.radListViewFolderContents.TabIndex = 8;
            this.radListViewFolderContents.Text = "radListView1";
            this.radListViewFolderContents.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
            this.radListViewFolderContents.SelectedIndexChanged += new System.EventHandler(this.radListViewFolderContents_SelectedIndexChanged);
            this.radListViewFolderContents.ItemMouseDown += new Telerik.WinControls.UI.ListViewItemMouseEventHandler(this.radListViewFolderContents_ItemMouseDown);
            this.radListViewFolderContents.ItemMouseUp += new Telerik.WinControls.UI.ListViewItemMouseEventHandler(this.radListViewFolderContents_ItemMouseUp);
            this.radListViewFolderContents.ItemMouseDoubleClick += new Telerik.WinControls.UI.ListViewItemEventHandler(this.radListViewFolderContents_ItemMouseDoubleClick);
            this.radListViewFolderContents.VisualItemFormatting += new Telerik.WinControls.UI.ListViewVisualItemEventHandler(this.radListViewFolderContents_VisualItemFormatting);
            this.radListViewFolderContents.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.radListViewFolderContents_CellFormatting);
            this.radListViewFolderContents.DoubleClick += new System.EventHandler(this.radListViewFolderContents_DoubleClick);
            this.radListViewFolderContents.MouseUp += new System.Windows.Forms.MouseEventHandler(this.radListViewFolderContents_MouseUp);
            // 
            // splitPanel2
            // 
            this.splitPanel2.Controls.Add(this.radListViewFileVersions);
            this.splitPanel2.Location = new System.Drawing.Point(0, 192);
            this.splitPanel2.Name = "splitPanel2";
            // 
            // 
            // 
            this.splitPanel2.RootElement.MinSize = new System.Drawing.Size(25, 25);
            this.splitPanel2.Size = new System.Drawing.Size(632, 116);
            this.splitPanel2.SizeInfo.AutoSizeScale = new System.Drawing.SizeF(0F, -0.1168831F);
            this.splitPanel2.SizeInfo.SplitterCorrection = new System.Drawing.Size(0, -36);
            this.splitPanel2.TabIndex = 1;
            this.splitPanel2.TabStop = false;
            this.splitPanel2.Text = "splitPanel2";
            // 
            // radListViewFileVersions
            // 
            this.radListViewFileVersions.AllowColumnReorder = false;
            this.radListViewFileVersions.AllowEdit = false;
            this.radListViewFileVersions.AllowRemove = false;
            listViewDetailColumn5.HeaderText = "Name (previous versions)";
            listViewDetailColumn5.Width = 175F;
            listViewDetailColumn6.HeaderText = "Size";
            listViewDetailColumn6.Width = 52F;
            listViewDetailColumn7.HeaderText = "Type";
            listViewDetailColumn7.Width = 100F;
            listViewDetailColumn8.HeaderText = "Date Modified";
            listViewDetailColumn8.Width = 120F;
            this.radListViewFileVersions.Columns.AddRange(new Telerik.WinControls.UI.ListViewDetailColumn[] {
            listViewDetailColumn5,
            listViewDetailColumn6,
            listViewDetailColumn7,
            listViewDetailColumn8});
            this.radListViewFileVersions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radListViewFileVersions.ImageList = this.m_FolderContentsImageList;
            this.radListViewFileVersions.ItemSpacing = -1;
            this.radListViewFileVersions.Location = new System.Drawing.Point(0, 0);
            this.radListViewFileVersions.Name = "radListViewFileVersions";
            this.radListViewFileVersions.SelectLastAddedItem = false;
            this.radListViewFileVersions.Size = new System.Drawing.Size(632, 116);
            this.radListViewFileVersions.SmallImageList = this.m_FolderContentsImageList;
            this.radListViewFileVersions.TabIndex = 9;
            this.radListViewFileVersions.Text = "radListView1";
            this.radListViewFileVersions.ViewType = Telerik.WinControls.UI.ListViewType.DetailsView;
            this.radListViewFileVersions.ItemMouseDown += new Telerik.WinControls.UI.ListViewItemMouseEventHandler(this.radListViewFileVersions_ItemMouseDown);
            this.radListViewFileVersions.ItemMouseUp += new Telerik.WinControls.UI.ListViewItemMouseEventHandler(this.radListViewFileVersions_ItemMouseUp);
            this.radListViewFileVersions.VisualItemFormatting += new Telerik.WinControls.UI.ListViewVisualItemEventHandler(this.radListViewFileVersions_VisualItemFormatting);
            this.radListViewFileVersions.CellFormatting += new Telerik.WinControls.UI.ListViewCellFormattingEventHandler(this.radListViewFileVersions_CellFormatting);
            this.radListViewFileVersions.DoubleClick += new System.EventHandler(this.radListViewFileVersions_DoubleClick);
            // 
            // radStatusStrip
            // 
            this.radStatusStrip.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radLabelElementStatus});
            this.radStatusStrip.Location = new System.Drawing.Point(0, 308);
            this.radStatusStrip.Name = "radStatusStrip";
            this.radStatusStrip.Size = new System.Drawing.Size(632, 24);
            this.radStatusStrip.SizingGrip = false;
            this.radStatusStrip.TabIndex = 7;
            this.radStatusStrip.Text = "radStatusStrip1";
            // 
            // radLabelElementStatus
            // 
            this.radLabelElementStatus.AccessibleDescription = "Status";
            this.radLabelElementStatus.AccessibleName = "radLabelElementStatus";
            this.radLabelElementStatus.Name = "radLabelElementStatus";
            this.radStatusStrip.SetSpring(this.radLabelElementStatus, true);
            this.radLabelElementStatus.Text = "Ready";
            this.radLabelElementStatus.TextWrap = true;
            this.radLabelElementStatus.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // radButtonUpFolder
            // 
            this.radButtonUpFolder.Image = ((System.Drawing.Image)(resources.GetObject("radButtonUpFolder.Image")));
            this.radButtonUpFolder.Location = new System.Drawing.Point(3, 3);
            this.radButtonUpFolder.Name = "radButtonUpFolder";
            this.radButtonUpFolder.Size = new System.Drawing.Size(87, 24);
            this.radButtonUpFolder.TabIndex = 9;
            this.radButtonUpFolder.Text = "Back";
            this.radButtonUpFolder.Click += new System.EventHandler(this.radButtonUpFolder_Click);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(632, 470);
            this.Controls.Add(this.panelFileViews);
            this.Controls.Add(this.tabPanelFX);
            this.Controls.Add(this.FolderTreeView);
            this.Controls.Add(this.PathLabel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(-5000, -5000);
            this.MinimumSize = new System.Drawing.Size(640, 489);
            this.Name = "Form1";
            this.RootElement.ApplyShapeToControl = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ObnoTra";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.tabPanelFX.ResumeLayout(false);
            this.panelSets.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radMCComboBackupSets.EditorControl.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radMCComboBackupSets.EditorControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radMCComboBackupSets)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelTopBar.ResumeLayout(false);
            this.panelTopBarLeft.ResumeLayout(false);
            this.panelPath.ResumeLayout(false);
            this.panelPathRight.ResumeLayout(false);
            this.panelPathRight.PerformLayout();
            this.panelPathLeft.ResumeLayout(false);
            this.panelFileViews.ResumeLayout(false);
            this.panelFileViews.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radSplitContainer)).EndInit();
            this.radSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel1)).EndInit();
            this.splitPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radListViewFolderContents)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel2)).EndInit();
            this.splitPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radListViewFileVersions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radStatusStrip)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonUpFolder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
        static void Main(String[] args)
        {
            // A start-up failure does not throw here: the constructor sets m_bAppExit, and OnLoad
            // then calls Application.Exit.
            Application.Run(new Form1(args));
        }

		private void VersionsListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            int i = radListViewFileVersions.SelectedItems.Count;
        }

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The browser engine is stopped first. Then each recorded preview file is deleted and
			// the list is emptied.
			m_BrowserEngine.Stop();

			// Temp preview files are deleted on close. A file that cannot be deleted, for example
			// because it is still open, is silently left in place.
			for (int i = 0;  i != m_alTempPreviewPathnames.Count;  i++)
			{
				try
				{
                    File.Delete(m_alTempPreviewPathnames[i].ToString());
				}
				catch
				{}
			}
			m_alTempPreviewPathnames.Clear();
		}

		private void DoDelete()
		{
		}

		/// <summary>
		/// Fires for user clicks and for every SelectedNode assignment in this form. The list views
		/// are enabled here, ending the disabled state that InitMode set while the placeholder was
		/// shown.
		/// </summary>
		private void FolderTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			BaseTreeNode node = (BaseTreeNode)e.Node;
			TreeFolderViewAfterSelect(node);
			String szNewPath = e.Node.FullPath.Substring(m_btnRootTreeNode.Parent.FullPath.Length + 1);
			// The path box shows m_szOriginalPath, which the double-click handler, GoBack and the
			// backup-set handler keep in step with the selected node.
			m_PathLabel.Text = m_szOriginalPath;

			radListViewFolderContents.Enabled = true;
			radListViewFileVersions.Enabled = true;
			UpdateStatusBarText(_readyText);

		}

		private void FolderContentsListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Fills the versions list for the single selected folder-list item. The list stays empty
		/// when no node is selected, or when zero or several items are selected. A folder item
		/// finds no FE_FILE entry, so nothing is added for it. In file mode the primary entry is
		/// added first, then each earlier version in stored order.
		/// </summary>
		private void PopulateFileVersionsList()
		{
			radListViewFileVersions.SelectedItem = null;
			radListViewFileVersions.Items.Clear();

			if (FolderTreeView.SelectedNode == null)
				return;

			if (radListViewFolderContents.SelectedItems.Count != 1)
				return;

			// OK, so create a path out of the selected document name, plus the path above it....
			DDSListViewItemx selectedLVI = (DDSListViewItemx) radListViewFolderContents.SelectedItems[0];

			BaseTreeNode selectedTN = (BaseTreeNode) FolderTreeView.SelectedNode;
			// Versions are looked up by the selected item's text among the file entries of the
			// selected tree node.
			BaseFolderEntry bfe = selectedTN.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, selectedLVI.Text);

			if (bfe != null)
			{
				PrimaryFileFolderEntry ffe = (PrimaryFileFolderEntry)bfe;

                // -1 marks the icon as not yet looked up. The first lookup sets it, and later
                // versions reuse it.
                int iImageIndex = -1;
                String[] szDescriptions = new String[4];
                
				// In folder mode the primary (latest) entry is not repeated here, because the
				// folder list already shows it.
				if (!m_bDirectoryMode)
				{

                    if (iImageIndex == -1)
                    {
                        if (!m_shellIconManager.GetIconForThisFile(ffe.m_szName, ref iImageIndex, out szDescriptions[2]))
                        {
                            m_shellIconManager.AddIcon(ffe.m_szName, m_FolderContentsImageList, ref iImageIndex, out szDescriptions[2]);
                        }
                    }
                    System.Drawing.Color c = System.Drawing.Color.Black;

					szDescriptions[0] = ffe.m_szName;
					szDescriptions[1] = ffe.GetDisplayFriendlyOriginalSize();
					if (ffe.m_bRTFile)
						c = System.Drawing.Color.DarkBlue;
					szDescriptions[3] = ffe.m_dtLastModified.ToShortDateString() + ' ' + ffe.m_dtLastModified.ToShortTimeString();
                
                    DDSListViewItemx lvi = new DDSListViewItemx(szDescriptions, ffe, iImageIndex);
        
                    lvi.Tag = ffe;

                    radListViewFileVersions.Items.Add(lvi);
				}

                if (ffe.m_alEarlierVersionFileDescriptors != null)
                {
                    foreach (FileFolderEntry fe in ffe.m_alEarlierVersionFileDescriptors)
                    {
                        System.Drawing.Color c = System.Drawing.Color.Black;

                        if (iImageIndex == -1)
                        {
                            // The icon is looked up only while the index is still -1, and the
                            // index is then reused for every earlier version, since all of them
                            // share the primary file's name.
                            if (!m_shellIconManager.GetIconForThisFile(ffe.m_szName, ref iImageIndex, out szDescriptions[2]))
                            {
                                m_shellIconManager.AddIcon(ffe.m_szName, m_FolderContentsImageList, ref iImageIndex, out szDescriptions[2]);
                            }
                        }

                        szDescriptions[0] = fe.m_szName;
                        szDescriptions[1] = fe.GetDisplayFriendlyOriginalSize();
                        if (fe.m_bRTFile)
                            c = System.Drawing.Color.DarkBlue;
                        szDescriptions[3] = fe.m_dtLastModified.ToShortDateString() + ' ' + fe.m_dtLastModified.ToShortTimeString();

                        DDSListViewItemx lvi = new DDSListViewItemx(szDescriptions, fe, iImageIndex);
                        lvi.Tag = fe;

                        radListViewFileVersions.Items.Add(lvi);
                    }
                }
			}
		}

		/// <summary>
		/// Loads a node's listing the first time it is expanded. New folder nodes carry an empty
		/// placeholder child from ParseRawFolderData, so they show an expander before this runs.
		/// </summary>
		private void FolderTreeView_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			if (e.Node != null)
			{
				BaseTreeNode node = (BaseTreeNode)e.Node;
				// the following lets us access if/when the trvFolder node is selected..but not yet populated..or populated longer ago than our scheduled refresh interval..
				if (node.m_tnStatus == BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED)
				{
					Cursor.Current = Cursors.WaitCursor;
					this.PopulateTreeNodes(node);
					Cursor.Current = Cursors.Default;
				}
			}

		}

		/// <summary>
		/// Drops the selected node's cached entries and child nodes and marks it unpopulated. It
		/// then calls the AfterSelect handler directly, because assigning the already-selected node
		/// again would not raise the event.
		/// </summary>
		private void RefreshCurrentlySelectedNode()
		{
			BaseTreeNode CurrentTreeNode = (BaseTreeNode)FolderTreeView.SelectedNode;

			if (CurrentTreeNode != null)
			{
				CurrentTreeNode.Nodes.Clear();
				CurrentTreeNode.m_alFolderContents.Clear();
				CurrentTreeNode.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED;
				System.Windows.Forms.TreeViewEventArgs e = new TreeViewEventArgs(CurrentTreeNode);
				FolderTreeView_AfterSelect(CurrentTreeNode, e);
			}
		}

 		private void FCCM_Preview_Click(object sender, System.EventArgs e)
		{
			DoPreview(radListViewFolderContents.SelectedItems);
		}

		/// <summary>
		/// After a Yes, restores the selected folder-list items from the selected backup set ("All
		/// Files" when none is selected) through the progress dialog. The dialog is given the node,
		/// the browser engine, the peer services and this form.
		/// </summary>
		private void FCCM_Restore_Click(object sender, System.EventArgs e)
		{
			String szTarget = "";

			String szMessage = "Restore the selected files/folders to their original location?";
			String szTitle = "Confirm Restore";
			MessageBoxButtons buttons = MessageBoxButtons.YesNo;
			DialogResult result = Telerik.WinControls.RadMessageBox.Show(this, szMessage, szTitle,
				buttons, Telerik.WinControls.RadMessageIcon.Question, MessageBoxDefaultButton.Button1);

			if (result == DialogResult.Yes)
			{
				BaseTreeNode CurTreeNode = (BaseTreeNode)FolderTreeView.SelectedNode;

				SFVARestoreProgressDlg progressDlg = new SFVARestoreProgressDlg(m_peerServices);

				if (radMCComboBackupSets.SelectedItem != null)
				{
					progressDlg.m_szBackupSetName = ((GridViewDataRowInfo)radMCComboBackupSets.SelectedItem).Cells[BSCOLUMN_NAME].Value.ToString();
				}
				else
				{
					progressDlg.m_szBackupSetName = "All Files";
				}
				// An empty target root path is passed to the restore dialog.
				progressDlg.m_szRestoreRootPath = szTarget;
				progressDlg.m_node = (BaseTreeNode)FolderTreeView.SelectedNode;
				progressDlg.m_SelectedItems = radListViewFolderContents.SelectedItems;
				progressDlg.m_BrowserEngine = this.m_BrowserEngine;
				progressDlg.m_MainForm = this;
				progressDlg.m_szComputerName = SystemInformation.ComputerName;
				progressDlg.StartPosition = FormStartPosition.CenterParent;

				progressDlg.ShowDialog(this);
				progressDlg.Dispose();
			}
		}

		/// <summary>
		/// After confirmation, the delete dialog runs with the confirm dialog's all-versions
		/// choice. The folder is then reloaded from the server and the item with the same text is
		/// reselected, which refills the versions list. The confirm dialog is disposed whatever the
		/// answer.
		/// </summary>
		private void FCCM_Delete_Click(object sender, System.EventArgs e)
		{
			SFVADeleteConfirmDlg confDlg;
			confDlg = new SFVADeleteConfirmDlg();
			confDlg.StartPosition = FormStartPosition.CenterParent;
			DialogResult result = confDlg.ShowDialog(this);

			if (result == DialogResult.Yes)
			{
				BaseTreeNode CurTreeNode = (BaseTreeNode)FolderTreeView.SelectedNode;
				SFVADeleteProgressDlg deleteDlg = new SFVADeleteProgressDlg(m_peerServices);
				if (radMCComboBackupSets.SelectedItem != null)
				{
					deleteDlg.m_szBackupSetName = ((GridViewDataRowInfo)radMCComboBackupSets.SelectedItem).Cells[BSCOLUMN_NAME].Value.ToString();
				}
				else
				{
					deleteDlg.m_szBackupSetName = "All Files";
				}
				deleteDlg.m_node = (BaseTreeNode)FolderTreeView.SelectedNode;
				deleteDlg.m_SelectedItems = radListViewFolderContents.SelectedItems;
				deleteDlg.m_BrowserEngine = this.m_BrowserEngine;
				deleteDlg.m_MainForm = this;
				deleteDlg.StartPosition = FormStartPosition.CenterParent;
				deleteDlg.m_bDeletePreviousVersions = confDlg.DeleteAllVersions();

				deleteDlg.ShowDialog(this);
				deleteDlg.Dispose();

				// Reselect so that we can spawn the file versions menu.
				String szDeleteLVIText = radListViewFolderContents.SelectedItems[0].Text;

				RefreshCurrentlySelectedNode();

				foreach (DDSListViewItemx lvi in radListViewFolderContents.Items)
				{
					if (lvi.Text == szDeleteLVIText)
					{
						radListViewFolderContents.SelectedItem = lvi;
					}
				}
			}

			confDlg.Dispose();
		}

		/// <summary>
		/// Opens the properties dialog for the selected folder-list items of the selected node.
		/// </summary>
		private void FCCM_Properties_Click(object sender, System.EventArgs e)
		{
			SFVAFilePropertiesDlg propertiesDlg;
			propertiesDlg = new SFVAFilePropertiesDlg();
			propertiesDlg.m_node = (BaseTreeNode)FolderTreeView.SelectedNode;
			propertiesDlg.m_SelectedItems = radListViewFolderContents.SelectedItems;
			propertiesDlg.m_BrowserEngine = this.m_BrowserEngine;
			propertiesDlg.m_MainForm = this;
			propertiesDlg.StartPosition = FormStartPosition.CenterParent;

			propertiesDlg.ShowDialog(this);
			propertiesDlg.Dispose();
		}

		private void FVCM_PreviewMenuItem_Click(object sender, System.EventArgs e)
		{
			DoPreview(radListViewFileVersions.SelectedItems);
		}

		/// <summary>
		/// Restores the selected items of the versions list. The target path and target file name
		/// passed are both empty.
		/// </summary>
		private void FVCM_RestoreMenuItem_Click(object sender, System.EventArgs e)
		{
			bool success = false;
			String szTarget = "";
			String szTargetFilename = "";
            
            success = true;

			if (success)
			{
				BaseTreeNode CurTreeNode = (BaseTreeNode)FolderTreeView.SelectedNode;
				SFVARestoreProgressDlg progressDlg = new SFVARestoreProgressDlg(m_peerServices);
						
				if (radMCComboBackupSets.SelectedItem != null)
				{
					progressDlg.m_szBackupSetName = ((GridViewDataRowInfo)radMCComboBackupSets.SelectedItem).Cells[BSCOLUMN_NAME].Value.ToString();
				}
				else
				{
					progressDlg.m_szBackupSetName = "All Files";
				}
				progressDlg.m_szRestoreRootPath = szTarget;
				progressDlg.m_node = (BaseTreeNode)FolderTreeView.SelectedNode;
				progressDlg.m_SelectedItems = radListViewFileVersions.SelectedItems;
				progressDlg.m_BrowserEngine = m_BrowserEngine;
				progressDlg.m_MainForm = this;
				progressDlg.m_szTargetFilename = szTargetFilename;
				progressDlg.m_szComputerName = SystemInformation.ComputerName;
				progressDlg.StartPosition = FormStartPosition.CenterParent;

				progressDlg.ShowDialog(this);
				progressDlg.Dispose();
			}
		}

		/// <summary>
		/// Deletes the selected previous versions, then reloads the folder and reselects the
		/// folder-list item by its text, so the versions list is rebuilt from the fresh listing.
		/// The reselection reads the folder list's first selected item, which must exist.
		/// </summary>
		private void FVCM_DeleteMenuItem_Click(object sender, System.EventArgs e)
		{
			String szMessage = "Are you sure you want to delete the selected files?\n\n";
			String szTitle = "Confirm File Delete";
			MessageBoxButtons buttons = MessageBoxButtons.YesNo;
			DialogResult result = Telerik.WinControls.RadMessageBox.Show(this, szMessage, szTitle,
				buttons, Telerik.WinControls.RadMessageIcon.Question, MessageBoxDefaultButton.Button1);

			if (result == DialogResult.Yes)
			{
				BaseTreeNode CurTreeNode = (BaseTreeNode)FolderTreeView.SelectedNode;
				SFVADeleteProgressDlg deleteDlg = new SFVADeleteProgressDlg(m_peerServices);
				if (radMCComboBackupSets.SelectedItem != null)
				{
					deleteDlg.m_szBackupSetName = ((GridViewDataRowInfo)radMCComboBackupSets.SelectedItem).Cells[BSCOLUMN_NAME].Value.ToString();
				}
				else
				{
					deleteDlg.m_szBackupSetName = "All Files";
				}
				deleteDlg.m_node = (BaseTreeNode)FolderTreeView.SelectedNode;
				deleteDlg.m_SelectedItems = radListViewFileVersions.SelectedItems;
				deleteDlg.m_BrowserEngine = this.m_BrowserEngine;
				deleteDlg.StartPosition = FormStartPosition.CenterParent;

				deleteDlg.ShowDialog(this);
				deleteDlg.Dispose();


				// Reselect so that we can spawn the file versions menu.
				String szDeleteLVIText = radListViewFolderContents.SelectedItems[0].Text;

				RefreshCurrentlySelectedNode();

				foreach (DDSListViewItemx lvi in radListViewFolderContents.Items)
				{
					if (lvi.Text == szDeleteLVIText)
					{
						radListViewFolderContents.SelectedItem = lvi;
					}
				}
			}
		}

		/// <summary>
		/// Same as the folder-list properties, with a flag telling the dialog that the items are
		/// previous versions.
		/// </summary>
		private void FVCM_PropertiesMenuItem_Click(object sender, System.EventArgs e)
		{
			SFVAFilePropertiesDlg propertiesDlg;
			propertiesDlg = new SFVAFilePropertiesDlg();
			propertiesDlg.m_node = (BaseTreeNode)FolderTreeView.SelectedNode;
			propertiesDlg.m_SelectedItems = radListViewFileVersions.SelectedItems;
			propertiesDlg.m_BrowserEngine = this.m_BrowserEngine;
			propertiesDlg.m_MainForm = this;
			propertiesDlg.StartPosition = FormStartPosition.CenterParent;
			propertiesDlg.m_bFilesArePreviousVersions = true;

			propertiesDlg.ShowDialog(this);
			propertiesDlg.Dispose();
		}

        /// <summary>
        /// Restores each selected file as a temporary preview and opens it with the shell. The
        /// listing path is the backup set name, then the drive-rooted folder path, then the file
        /// name, for example "All Files\c:\data\a.doc". Folder items are skipped. After a failed
        /// restore, the loop moves on to the next file, or ends the batch if the user declines to
        /// continue.
        /// </summary>
        private void DoPreview(ListViewSelectedItemCollection nodes)
		{
			// At most 6 items can be previewed at once. A larger selection is refused as a whole.
			if (nodes.Count > 6)
			{
                Telerik.WinControls.RadMessageBox.Show(this, "You can only preview 6 files at at time.", "Preview");
				return;
			}

            ShellIconManager myShellIcon = new ShellIconManager();
			
			BaseTreeNode tnFolder = (BaseTreeNode)FolderTreeView.SelectedNode;
			// FullPath joins node texts with the tree's default "\" separator, for example
			// "$ROOT\PC1\c:\data".
			String szFullDDSPathname = tnFolder.FullPath + "\\";

			int c_iColonIndex = szFullDDSPathname.IndexOf(":");
			if (c_iColonIndex <= 0)
			{
				return;
			}

			// This keeps the path from one character before the ':', which drops the
			// "$ROOT\<computer>\" prefix. For example, "$ROOT\PC1\c:\data\" becomes "c:\data\".
			// With no colon, or a colon in the first position, nothing is previewed.
			szFullDDSPathname = szFullDDSPathname.Substring(c_iColonIndex - 1);

			String szFParams;

			if (radMCComboBackupSets.SelectedItem != null)
			{
				szFParams = ((GridViewDataRowInfo)radMCComboBackupSets.SelectedItem).Cells[BSCOLUMN_NAME].Value.ToString() + "\\" + szFullDDSPathname;
			}
			else
			{
				szFParams = "All Files\\" + szFullDDSPathname;
			}

			bool bFinish = false;

			for (int i = 0;  i != nodes.Count;  i++)
			{
				DDSListViewItemx lvi = (DDSListViewItemx)nodes[i];
				if (lvi.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE)
				{
					BaseFileFolderEntry bffe = (BaseFileFolderEntry)lvi.m_bfe;

					// The threshold is 30 × 1,048,576 = 31,457,280 bytes. Above it the user can
					// preview the file, skip it ('No') or stop all remaining files ('Cancel').
					if (bffe.m_lOriginalSize > 30 * 1048576)		// 30 MB
					{
						DialogResult dlgResult = Telerik.WinControls.RadMessageBox.Show(this, bffe.m_szName + "\r\n\r\nDue to its size, previewing this file may take some time to complete.\r\n\r\nSelect 'Yes' to preview the file, 'No' to skip this file or 'Cancel' to stop previewing all remaining files", "Preview",
							MessageBoxButtons.YesNoCancel, Telerik.WinControls.RadMessageIcon.Question, MessageBoxDefaultButton.Button2);
						if (dlgResult == DialogResult.Cancel)
							return;
						if (dlgResult == DialogResult.No)
							continue;
					}

					Cursor.Current = Cursors.WaitCursor;
					
					String szDDSIP = bffe.m_szHostDDSName;
					String szBackupTime = bffe.m_szBackupTime;
					// The creation and modification times are passed as tick counts in text form.
					String szCreatedTicks = bffe.m_dtCreated.Ticks.ToString();
					String szModifiedTicks = bffe.m_dtLastModified.Ticks.ToString();
					
					// szFParams already ends with "\", so the file name is appended directly.
					String szFullDDSPath = szFParams + bffe.m_szName;

					String szTempFullDDSPathname;

					String szMicroEASize = "";

					// On failure, bFinish carries the user's answer to the error prompt: true ends
					// the batch, and false moves on to the next file.
					if (!AskClientServiceToRestoreFileAsPreview(szDDSIP, szFullDDSPath, szBackupTime, szCreatedTicks, szModifiedTicks, bffe.m_lOriginalSize, szMicroEASize, out szTempFullDDSPathname, out bFinish))
					{
						Cursor.Current = Cursors.Default;
						if (bFinish)
							return;
					}
					else
					{
						// Each preview file is recorded so that Form1_Closing can delete it.
						m_alTempPreviewPathnames.Add(szTempFullDDSPathname);

						myShellIcon.DoShellExecute(this.Handle, szTempFullDDSPathname);

						Cursor.Current = Cursors.Default;
					}
				}
			}
		}

		/// <summary>
		/// Asks the browser engine to restore the file in preview mode with an empty target, and
		/// returns its success flag. On success the temp name is rebased. On failure the user is
		/// asked whether to continue, and that prompt shows whatever RestoreRemoteFile left in
		/// szTempFilename.
		/// </summary>
		public bool AskClientServiceToRestoreFileAsPreview(
			String szDDSIP,
			String szFullDDSPathname,
			String szBackupDate,
			String szCreatedTicks,
			String szLastModifiedTicks,
			Int64 fileSizeBytes,
			String szTargetPathname,
			out String szTempFilename,
			out bool bFinish)
		{
			bool success = false;

		    bFinish = false;
            szTempFilename = "";

			success = this.m_BrowserEngine.RestoreRemoteFile(m_peerServices, szFullDDSPathname, szBackupDate, szCreatedTicks, szLastModifiedTicks, fileSizeBytes, "", true, out szTempFilename);
			if (success)
			{
				int iIdx = szTempFilename.LastIndexOf("\\");
				if (iIdx != -1)
				{
					// The returned temp name is rebased onto the current original path. The
					// substring keeps its leading backslash, so "x\tmp\a.doc" becomes
					// m_szOriginalPath + "\a.doc".
					szTempFilename = m_szOriginalPath + szTempFilename.Substring(iIdx);
				}
			}
			else
			{
				Cursor.Current = Cursors.Default;

				String szMessage = "An error occurred whilst attempting to preview the file:\n\n";
				szMessage += szFullDDSPathname + ".\n\n";
				szMessage += szTempFilename;
				szMessage += "\n\nContinue previewing files?";
				String szTitle = "Preview error";
				MessageBoxButtons buttons = MessageBoxButtons.YesNo;
				DialogResult result = Telerik.WinControls.RadMessageBox.Show(this, szMessage, szTitle,
					buttons, Telerik.WinControls.RadMessageIcon.Error, MessageBoxDefaultButton.Button1);

				// bFinish is set whenever the user declines to continue, and DoPreview then stops
				// the whole batch.
				bFinish = (result != DialogResult.Yes);
			}

			return success;
		}

		private void FolderContentsListView_DoubleClick(object sender, System.EventArgs e)
		{
		}

		private void FileVersionsListView_DoubleClick(object sender, System.EventArgs e)
		{
			DoPreview(radListViewFileVersions.SelectedItems);
		}

		/// <summary>
		/// Moving the selection to the parent fires AfterSelect. The parent was loaded before its
		/// child could be opened, so AfterSelect refills the lists from the parent's stored
		/// entries.
		/// </summary>
		private void GoBack()
		{
			BaseTreeNode CurrentTreeNode = (BaseTreeNode)FolderTreeView.SelectedNode;

			if (!CurrentTreeNode.Equals(m_btnRootTreeNode))
			{
				// This drops the last segment of the displayed path to stay in step with the tree
				// moving to the parent node. Nothing happens at the browsing root.
				int iIdx = m_szOriginalPath.LastIndexOf("\\");

				m_szOriginalPath = m_szOriginalPath.Substring(0, iIdx);
				
				FolderTreeView.SelectedNode = CurrentTreeNode.Parent;
			}		
		}


		// returns true if ok, else false
		private bool CheckFolderPermissions(String szPath, bool bCheckExists)
		{ 
			// A result of 0 allows access and 5 denies it. Codes 2 and 3 deny only when
			// bCheckExists is true. Any other code allows.
			uint dwResult = m_iop.CheckDirectoryAccess(szPath, "");

			if (dwResult == 0)
				return true;

			if (dwResult == 5)
				return false;

			if (bCheckExists)
			{
				if ((dwResult == 2) || (dwResult == 3))
					return false;
				else
					return true;
			}

			return true;

		}

		/// <summary>
		/// Refits the name column of both lists on every resize.
		/// </summary>
		private void Form1_Resize(object sender, System.EventArgs e)
		{
			this.AutoFitColumns(radListViewFolderContents);
			this.AutoFitColumns(radListViewFileVersions);		
		}

		private void AutoFitColumns(RadListView listView)
		{
			if (listView.Columns.Count == 0)
				return;

			float fOtherColumnsWidth = 0;
			
			// This sums the widths of columns 1 to n−1. Column 0 takes the view width minus that
			// sum minus 30, but never less than 100. For example, view 632 with columns 52, 100
			// and 120 gives 632 − 272 − 30 = 330.
			for (int i = listView.Columns.Count - 1; i !=0; i--)
            {
				fOtherColumnsWidth += listView.Columns[i].Width;
            }

            
			float newWidth = ((float)listView.Width) - fOtherColumnsWidth - 30;
			if (newWidth < 100)
				newWidth = 100;


            listView.Columns[0].Width = newWidth;
        
            
        }

		void DoControlsLayout(int iX, int iY)
		{
		}


		private void comboBoxBackupSets_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}


		private void Form1_Load(object sender, System.EventArgs e)
		{
		}

		private void panelPath_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		private void panelPathLeft_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		private void m_BackLinkLabel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.GoBack();
		}


		/// <summary>
		/// Reloads the root folder from the newly chosen backup set. The first call, from
		/// RefreshBackupSets during the first timer tick, comes before InitializeFolderTree sets
		/// m_btnRootTreeNode, so it is ignored.
		/// </summary>
		private void radMCComboBackupSets_SelectedIndexChanged(object sender, EventArgs e)
		{
            CurrentRowChangedEventArgs myArg = (CurrentRowChangedEventArgs)e;
			
			{
				if (m_btnRootTreeNode != null)
				{
					if (FolderTreeView.SelectedNode != null &&
						 FolderTreeView.SelectedNode.Equals(m_btnRootTreeNode))
					{
						FolderTreeView.SelectedNode = null;
					}

					// The root node is reselected below. Clearing the selection first makes that
					// assignment a real change, so AfterSelect fires again and reloads the root
					// for the newly chosen set.
					FolderTreeView.SelectedNode = null;
					// Marking the root unpopulated and emptying its cached entries and child nodes
					// makes the reselect fetch its listing from the newly chosen backup set.
					m_btnRootTreeNode.m_tnStatus = BaseTreeNode.TREENODE_STATUS.TNS_NOTPOPULATED;
					m_btnRootTreeNode.m_alFolderContents.Clear();
					m_btnRootTreeNode.Nodes.Clear();
					// The path box goes back to the starting path because the selection returns to
					// the root.
					m_szOriginalPath = m_szInitialOriginalPath;
					FolderTreeView.SelectedNode = m_btnRootTreeNode;

					if (m_bDirectoryMode)
					{
                        
						bool bIsAllFilesSet = false;

						// Only the "All Files" set shows the previous-versions panel. A null event
						// argument counts as some other set.
						bIsAllFilesSet = (myArg != null) && (myArg.CurrentRow.Cells[BSCOLUMN_NAME].Value.ToString() == "All Files");
                        	
                        splitPanel2.Visible = bIsAllFilesSet;
						if(splitPanel2.Visible)
                        ShowFileVersionsPanel();
						else
						HideFileVersionsPanel();

						SetFolderContentsColumnHeaders();
					}
					else
					{
						// In file mode the argument's file is selected again after the reload, so
						// the versions list refills for the new set.
						foreach (DDSListViewItemx lvi in radListViewFolderContents.Items)
						{
							if (String.Compare(lvi.m_bfe.m_szName, m_szFileName, true) == 0)
							{
								radListViewFolderContents.SelectedItem = lvi;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The first column's header says "latest version" only while the versions list beside it
		/// is visible.
		/// </summary>
		private void SetFolderContentsColumnHeaders()
		{
			if(radListViewFileVersions.Visible == true)
			radListViewFolderContents.Columns[0].HeaderText = "Name (latest version)";
			else
			radListViewFolderContents.Columns[0].HeaderText = "Name";
		}

		private void HideFileVersionsPanel()
		{
			if(radSplitContainer.SplitPanels.Contains(splitPanel2))
			{
				// Panels are removed by their Name key. The Contains check keeps hide and show
				// idempotent.
				radSplitContainer.SplitPanels.RemoveByKey("splitPanel2");
				radListViewFileVersions.Visible = false;
			}
			SetFolderContentsColumnHeaders();
		}

		private void ShowFileVersionsPanel()
		{
			if(!radSplitContainer.SplitPanels.Contains(splitPanel2))
			{
				radSplitContainer.SplitPanels.Add(splitPanel2);
				radListViewFileVersions.Visible = true;
			}
			SetFolderContentsColumnHeaders();
		}


		/// <summary>
		/// Called from InitMode's file-mode branch. It removes the folder-list panel and hides that
		/// list, while the list keeps its items.
		/// </summary>
		private void HideFolderContentsPanel()
		{
			if (radSplitContainer.SplitPanels.Contains(splitPanel1))
			{
				radSplitContainer.SplitPanels.RemoveByKey("splitPanel1");
				radListViewFolderContents.Visible = false;
			}
		}


		private void radButtonUpFolder_Click(object sender, EventArgs e)
		{
			GoBack();
		}

		private void radListViewFolderContents_DoubleClick(object sender, EventArgs e)
		{

		}

		private void UpdateStatusBarText(string msg)
		{
			if (this.InvokeRequired)
			{
				// When called from another thread, the update is marshalled to the UI thread with
				// Invoke.
				this.Invoke(new MethodInvoker(() => UpdateStatusBarTextThreadUnsafe(msg)));
			}
			else
			{
				UpdateStatusBarTextThreadUnsafe(msg);
			}
		}

		/// <summary>
		/// UpdateLayout and Refresh repaint the strip at once, so a message such as "Scanning ..."
		/// appears even while the UI thread stays busy with the synchronous work that follows.
		/// </summary>
		private void UpdateStatusBarTextThreadUnsafe(string msg)
		{
			radLabelElementStatus.Text = msg;
			radLabelElementStatus.UpdateLayout();
			radStatusStrip.Refresh();
		}

		/// <summary>
		/// Fires both for user clicks and for code that assigns SelectedItem, as after a delete or
		/// a backup-set change. It rebuilds the versions list each time.
		/// </summary>
		private void radListViewFolderContents_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.PopulateFileVersionsList();
		}

		private void radListViewFolderContents_ItemMouseDown(object sender, ListViewItemMouseEventArgs e)
		{
			if (e.OriginalEventArgs.Button == MouseButtons.Right)
			{
				// A right-click on an item outside the current selection selects that item alone.
				// A right-click inside the selection keeps the whole multi-selection for the
				// context menu.
				var dataCellElement = radListViewFolderContents.ElementTree.GetElementAtPoint(e.OriginalEventArgs.Location) as DetailListViewDataCellElement;
				if (dataCellElement != null && !radListViewFolderContents.SelectedItems.Contains(dataCellElement.Row))
				{
					radListViewFolderContents.SelectedItem = dataCellElement.Row;
					radListViewFolderContents.CurrentColumn = dataCellElement.Data;
				}
			}
		}

		private void radListViewFolderContents_MouseUp(object sender, MouseEventArgs e)
		{

		}

		private void radListViewFolderContents_VisualItemFormatting(object sender, ListViewVisualItemEventArgs e)
		{
			// Real-time entries are drawn in dark blue. The Tag was set to the entry when the item
			// was created.
			if (e.VisualItem.Data.Tag is BaseFileFolderEntry)
			{
				BaseFileFolderEntry bffe = (BaseFileFolderEntry)e.VisualItem.Data.Tag;
				if (bffe.m_bRTFile)
				{
					e.VisualItem.ForeColor = Color.DarkBlue;

				}
			}
		}

		/// <summary>
		/// Selected rows get the shared selected-cell colour on both border and background. For
		/// other cells the local values are reset, so a cell that showed a selection earlier loses
		/// the colours set above.
		/// </summary>
		private void radListViewFolderContents_CellFormatting(object sender, ListViewCellFormattingEventArgs e)
		{
			DetailListViewDataCellElement senderElement = e.CellElement as DetailListViewDataCellElement;
			if (senderElement != null && senderElement.Row.Selected)
			{
				senderElement.BorderColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
				senderElement.BackColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
				
			}
			else
			{
				e.CellElement.ResetValue(LightVisualElement.BorderColorProperty, ValueResetFlags.Local);
				e.CellElement.ResetValue(VisualElement.BackColorProperty, ValueResetFlags.Local);
			}
		}

		private void radListViewFileVersions_DoubleClick(object sender, EventArgs e)
		{
			DoPreview(radListViewFileVersions.SelectedItems);
		}

		/// <summary>
		/// Same colouring as the folder list's cell handler.
		/// </summary>
		private void radListViewFileVersions_CellFormatting(object sender, ListViewCellFormattingEventArgs e)
		{
			DetailListViewDataCellElement senderElement = e.CellElement as DetailListViewDataCellElement;
			if (senderElement != null && senderElement.Row.Selected)
			{
				senderElement.BorderColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;
				senderElement.BackColor = Globals.GeneralUIGlobals._radGridView_SelectedCell_BackColor;

			}
			else
			{
				e.CellElement.ResetValue(LightVisualElement.BorderColorProperty, ValueResetFlags.Local);
				e.CellElement.ResetValue(VisualElement.BackColorProperty, ValueResetFlags.Local);
			}
		}

		private void radListViewFileVersions_VisualItemFormatting(object sender, ListViewVisualItemEventArgs e)
		{
			if (e.VisualItem.Data.Tag is BaseFileFolderEntry)
			{
				BaseFileFolderEntry bffe = (BaseFileFolderEntry)e.VisualItem.Data.Tag;
				if (bffe.m_bRTFile)
				{
					e.VisualItem.ForeColor = Color.DarkBlue;

				}
			}
		}

		private void FolderContentsContextMenu_Popup(object sender, EventArgs e)
		{
			bool bRestore = true;

			foreach (DDSListViewItemx item in radListViewFolderContents.SelectedItems)
			{
				if (item.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
				{
					bRestore = false;
					break;
				}
			}

			// Item 0 is Preview, which is disabled if any selected entry is a folder.
			FolderContentsContextMenu.MenuItems[0].Enabled = bRestore;
		}

		private void radListViewFolderContents_ItemMouseUp(object sender, ListViewItemMouseEventArgs e)
		{
			if (e.OriginalEventArgs.Button == MouseButtons.Right)
			{
				// Showing the menu raises its Popup event, where Preview is enabled or disabled
				// for the current selection.
				FolderContentsContextMenu.Show(e.Item.ListView, e.OriginalEventArgs.Location);
			}
		}

		private void radListViewFileVersions_ItemMouseDown(object sender, ListViewItemMouseEventArgs e)
		{
			// Same right-click selection rule as the folder list.
			if (e.OriginalEventArgs.Button == MouseButtons.Right)
			{
				var dataCellElement = radListViewFileVersions.ElementTree.GetElementAtPoint(e.OriginalEventArgs.Location) as DetailListViewDataCellElement;
				if (dataCellElement != null && !radListViewFileVersions.SelectedItems.Contains(dataCellElement.Row))
				{
					radListViewFileVersions.SelectedItem = dataCellElement.Row;
					radListViewFileVersions.CurrentColumn = dataCellElement.Data;
				}
			}
		}

		private void radListViewFileVersions_ItemMouseUp(object sender, ListViewItemMouseEventArgs e)
		{
			if (e.OriginalEventArgs.Button == MouseButtons.Right)
			{
				// Shows the versions menu, whose Delete item and one separator are hidden by the
				// designer.
				FileVersionsContextMen.Show(e.Item.ListView, e.OriginalEventArgs.Location);
			}
		}

		/// <summary>
		/// A folder item opens that folder; a file item is previewed along with the rest of the
		/// selection. Only the first selected item decides which of the two happens.
		/// </summary>
		private void radListViewFolderContents_ItemMouseDoubleClick(object sender, ListViewItemEventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

			BaseTreeNode CurrentTreeNode = (BaseTreeNode)FolderTreeView.SelectedNode;

			if (radListViewFolderContents.SelectedItems.Count > 0)
			{
				DDSListViewItemx lvi = (DDSListViewItemx)radListViewFolderContents.SelectedItems[0];
				if (lvi.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
				{
					// Opening a folder checks permission on the current path plus the folder name
					// first. On success the path grows by one segment and the matching child node
					// is selected.
					UpdateStatusBarText("Scanning " + m_szOriginalPath + "\\" + lvi.Text);

					// bCheckExists is false here, so only a denial (code 5) blocks opening.
					if (!CheckFolderPermissions(m_szOriginalPath + "\\" + lvi.Text, false))
					{
						Telerik.WinControls.RadMessageBox.Show("You do not have permissions to access this folder.", "Network Backup");
						UpdateStatusBarText(_readyText);
						return;
					}

					BaseTreeNode tn = (BaseTreeNode)FolderTreeView.SelectedNode;
					if (tn != null)
					{
						// The child nodes come from ParseRawFolderData, one per folder in the
						// listing. Selecting the match fires AfterSelect, which fetches that
						// folder if needed. With no matching child, the path and the selection
						// stay as they were.
						foreach (BaseTreeNode childNode in tn.Nodes)
						{
							if (childNode.Text == lvi.Text)
							{
								// Go to that node.
								m_szOriginalPath = m_szOriginalPath + "\\" + lvi.Text;
								FolderTreeView.SelectedNode = childNode;
								break;
							}
						}
					}

					UpdateStatusBarText(_readyText);
				}
				else
				{
					DoPreview(radListViewFolderContents.SelectedItems);
				}
			}

			Cursor.Current = Cursors.Default;

		}
    }
}

/*
 * Windows Forms manager for one backup server instance, with the instance's registry settings, its
 * server policy and the Windows service that runs it. Form1_Load reads the instance key and the
 * logging key, loads the policy into the property grid and fills the NAS controls. Edits then set
 * change flags, which OK, Cancel, closing and Start read. Saving goes through SavePolicy, which
 * calls UpdateRegistry, checks the backup drive and saves the policy, and then the service is
 * started or restarted. The certificate buttons write their registry values at once. The server
 * reads the same Port, NICAffinity, UseSSL and X509CertificatePathName values when it starts.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Drawing.Imaging;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using DDSErrorLib;
using WelbeTix;
using CHServices;
using System.Configuration;
using System.Windows.Forms.VisualStyles;

namespace LBServerManager
{
    /// <summary>
    /// One form holds every settings page. Its private fields carry the registry values between
    /// loading and saving, so handlers depend on Form1_Load having run first.
    /// </summary>
    public class Form1 : Telerik.WinControls.UI.RadForm
    {
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Label m_ServerStatusLabel;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.PictureBox pictureBoxStatus;
		private System.Windows.Forms.Panel panelMiddle;
        private System.Windows.Forms.PropertyGrid propertyGridPolicy;
		/// <summary>
		/// InitializeComponent never assigns this container, so the null check in Dispose skips it.
		/// </summary>
		private System.ComponentModel.Container components;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox ConfirmPasswordTB;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox PasswordTB;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label2;
		private Telerik.WinControls.UI.RadButton radButtonStop;
		private Telerik.WinControls.UI.RadButton radButtonStart;
        /// <summary>
        /// Created in the constructor from _ServiceName. Every status test calls Refresh before
        /// reading CanStop, because the controller caches the last status it read.
        /// </summary>
        private ServiceController _serviceController;
        private System.Windows.Forms.TextBox LicenseKeyTB;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// True when the first password box was edited or no usable stored hash exists.
        /// UpdateRegistry validates and hashes the password only while this is true, and clears it
        /// after writing APW.
        /// </summary>
        private bool apwChanged = false;
        /// <summary>
        /// Set by any change to the license key box, including the one made when the key is loaded.
        /// UpdateRegistry writes LicenseKey only when this is set.
        /// </summary>
        private bool _licenseKeyChanged = false;
        /// <summary>
        /// Set by the certificate buttons after they have already written the registry. Only the OK
        /// test reads it, so a certificate change alone leads to a save and restart.
        /// </summary>
        private bool _sslChanged = false;
        /// <summary>
        /// Gates StoreNASSettings. Every NAS control handler sets it, and Form1_Load clears it
        /// after filling the controls.
        /// </summary>
        private bool _nasChanged = false;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TabPage tabPage5;
		private System.Windows.Forms.TabPage tabPage6;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label labelAbout1;
        /// <summary>
        /// Filled once by the static constructor, then used for the window title, the About panel
        /// title and the first line of the About text.
        /// </summary>
        private static readonly string _description;

        /// <summary>
        /// Runs once per process before the first Form1 is built, so _description is ready when the
        /// instance constructor uses it.
        /// </summary>
        static Form1()
        {
            // This throws during type initialization if the assembly has no description attribute,
            // so the form cannot be created.
            _description = ((System.Reflection.AssemblyDescriptionAttribute)System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false)[0]).Description;
            // Telerik resolves type names in this assembly, which the theme and designer loading
            // rely on.
            Telerik.WinControls.RadTypeResolver.Instance.ResolveTypesInCurrentAssembly = true;
        }
        private LBLogger _log = new LBLogger("LBServerManager");
        /// <summary>
        /// File-system names that VerifyBackupDrive accepts, filled by InitFromRegistry from the
        /// CSV value, or NTFS alone when that value is missing. The names are also joined into the
        /// error messages.
        /// </summary>
        private List<string> _listFileSystems = new List<string>();
        /// <summary>
        /// Holds the server policy shown in the grid. Load runs in Form1_Load,
        /// CommitPropertyChanges runs before any test of Modified, and Save runs only from
        /// SavePolicy or when a default policy is created.
        /// </summary>
        private ServerPolicyManager m_spm = new ServerPolicyManager(false, true);
        private System.Windows.Forms.Panel panelButtons;
		private NorleVan.TabPanelFX tabPanelFXAbout;
        private NorleVan.TabPanelFX tabPanelFXLicenseKey;
        private NorleVan.TabPanelFX tabPanelFX1;
        private Telerik.WinControls.UI.RadButton radButtonCancel;
        private Telerik.WinControls.UI.RadButton radButtonOK;
        private Telerik.WinControls.UI.RadButton radButtonUseCertFromFile;
        private Telerik.WinControls.UI.RadButton radButtonGenerateCert;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox CertNameTextBox;
        private Telerik.WinControls.UI.RadButton radButtonUseCertFromStore;
        private System.Windows.Forms.PropertyGrid propertyGrid1;
        private NorleVan.TabPanelFX tabPanelFX2;
        private NorleVan.TabPanelFX tabPanelFX3;
        private NorleVan.TabPanelFX tabPanelFX4;
        private TextBox textBox4;
        private Label label21;
        private Telerik.WinControls.UI.RadButton radButton2;
        /// <summary>
        /// Base service name. The constructor may append an instance suffix before the service
        /// controller is created.
        /// </summary>
        private string _ServiceName = "ObnoTra Server Service";
        /// <summary>
        /// Logging mode text as last read from or written to the registry. Empty when the logging
        /// key or its value is missing.
        /// </summary>
        private string _oldLoggingMode = "";
        /// <summary>
        /// Shown only in the About text.
        /// </summary>
        private string _productKey = "";
        /// <summary>
        /// Braced GUID of a generated certificate, or empty. Together with _x509CertificatePathName
        /// it decides SSLSet, and it is written as SSLGuid.
        /// </summary>
        private string _sslGuid = "";
        /// <summary>
        /// Certificate file path or subject name, written as X509CertificatePathName. The server's
        /// listener opens it as a file if that file exists, else looks it up as CN=&lt;value&gt; in
        /// the local machine personal store.
        /// </summary>
        private string _x509CertificatePathName = "";
        private string m_szX509CertificatePassword = "";
        private NorleVan.TabPanelFX tabPanelFXSSL;
        private Label labelSSLText2;
        private Label labelSSLText;
        private OpenFileDialog openCertFileDialog1;
        /// <summary>
        /// Defaults to true, so drive formats are checked unless the CheckVolumeFormat value turns
        /// this off.
        /// </summary>
        private bool _checkVolumeFormat = true;
        /// <summary>
        /// Defaults to true, so a missing UseSSL value still requires a certificate before the
        /// service can start.
        /// </summary>
        private bool _mustUseSSL = true;
        private Label AutoGeneratedLabel24;
        private Label CertSetLabel24;
        private Label labelUseFromFile;
        private Label labelUseStore;
        private Label labelGenNewCert;
        private NorleVan.TabPanelFX tabPanelFXLogging;
        private Telerik.WinControls.UI.RadGroupBox radGroupBoxCertGen;
        private Label labelLogging;
        private Label labelLoggingMode;
        private Telerik.WinControls.UI.RadDropDownList radDropDownListLoggingMode;
        private Label labelLoggingPath;
        /// <summary>
        /// In-memory NAS settings. GetFromRegistry fills them, Form1_Load copies them into the
        /// controls, and UpdateNASRAMSettings copies the controls back before StoreNASSettings
        /// writes them.
        /// </summary>
        private EVTATIX.NAS_Settings _nas = new EVTATIX.NAS_Settings();
        private Label labelLoggingVerbose;
        private Label labelLoggingNormal;
        private Label labelLoggingOff;
        private Telerik.WinControls.UI.RadGroupBox radGroupBoxLoggingOptions;
        private Label labelLoggingFull;
        private Telerik.WinControls.UI.RadPageView radPageView;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPageServerPolicy;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPagePassword;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPageLicenseKey;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPageSSL;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPageLogging;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPageAbout;
        private Telerik.WinControls.UI.RadPageViewPage radPageViewPageNAS;
        private TextBox NASPasswordTextBox;
        private Label label3;
        private Telerik.WinControls.UI.RadButton NASTestradButton;
        private Label label24;
        private TextBox NASShareUNCTextBox;
        private Label label25;
        private Telerik.WinControls.UI.RadDropDownList NASDriveLetterradDropDownList;
        private Label MAPWorkedLabel;
        private Label MAPFailedLabel;
        private NorleVan.TabPanelFX tabPanelFX5;
        private CheckBox NASUseCredentialsCheckBox;
        private CheckBox NASEnableCheckBox;
        private Label label22;
        private Label label23;
        private TextBox NASUsernameTextBox;
        private Telerik.WinControls.UI.RadGroupBox radGroupBoxNAS;
        private Telerik.WinControls.RadThemeManager radThemeManager;
        private Telerik.WinControls.Themes.TelerikMetroBlueTheme telerikMetroBlueTheme;
        private Telerik.WinControls.UI.RadButton radButtonOpenLoggingFolder;
        private Telerik.WinControls.Themes.VisualStudio2012LightTheme visualStudio2012LightTheme;
        private Label labelCertStatus;



        /// <summary>
        /// The service controller is built before the controls. The window texts and the log-path
        /// label are set only after InitializeComponent, because they need the controls to exist.
        /// </summary>
        public Form1()
        {
            //  Create the DDS Event Service name - only if the instance info key exists.
            if ((System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null) && (System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0))
            {
                // A configured instance name selects a separate service named "<base> -
                // <instance>". A blank or missing value uses the base name.
                _ServiceName += " - " + System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim();
            }

            //
            // Required for Windows Form Designer support
            //
            _serviceController = new ServiceController(_ServiceName);
            // Creates and lays out every control and wires the event handlers. Nothing above this
            // line may touch a control.
            InitializeComponent();

            // The theme is applied after the controls exist, so it takes effect when the form is
            // first shown.
            Telerik.WinControls.ThemeResolutionService.ApplicationThemeName = "VisualStudio2012Light";

            // Replaces the window title set in the designer with the assembly description.
            this.Text = _description;
            this.tabPanelFXAbout.Title = _description;


            try
            {
                // Only the label text depends on this path. A failure is logged, and the designer
                // text is left in place.
                string szLogPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                // Appends the fixed log subfolder to the machine's common application data folder,
                // for example "C:\ProgramData".
                szLogPath = System.IO.Path.Combine(szLogPath, "TelroLin\\ObnoTra Logs");
                this.labelLoggingPath.Text = "Log path: " + szLogPath;
            }
            catch (Exception e)
            {
                _log.LogException(e);
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// disposing is true only on an explicit Dispose, not when called from a finalizer, so
			// managed components are released only then.
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			// The base class releases the window handle and the child controls.
			base.Dispose( disposing );
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            Telerik.WinControls.UI.RadListDataItem radListDataItem5 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem6 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem7 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem8 = new Telerik.WinControls.UI.RadListDataItem();
            this.panelTop = new System.Windows.Forms.Panel();
            this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
            this.m_ServerStatusLabel = new System.Windows.Forms.Label();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
            this.radButtonOK = new Telerik.WinControls.UI.RadButton();
            this.radButtonStop = new Telerik.WinControls.UI.RadButton();
            this.radButtonStart = new Telerik.WinControls.UI.RadButton();
            this.panelMiddle = new System.Windows.Forms.Panel();
            this.radPageView = new Telerik.WinControls.UI.RadPageView();
            this.radPageViewPageServerPolicy = new Telerik.WinControls.UI.RadPageViewPage();
            this.propertyGridPolicy = new System.Windows.Forms.PropertyGrid();
            this.radPageViewPagePassword = new Telerik.WinControls.UI.RadPageViewPage();
            this.tabPanelFX1 = new NorleVan.TabPanelFX();
            this.label15 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.PasswordTB = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.ConfirmPasswordTB = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.radPageViewPageLicenseKey = new Telerik.WinControls.UI.RadPageViewPage();
            this.tabPanelFXLicenseKey = new NorleVan.TabPanelFX();
            this.label7 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.LicenseKeyTB = new System.Windows.Forms.TextBox();
            this.radPageViewPageSSL = new Telerik.WinControls.UI.RadPageViewPage();
            this.tabPanelFXSSL = new NorleVan.TabPanelFX();
            this.radGroupBoxCertGen = new Telerik.WinControls.UI.RadGroupBox();
            this.labelCertStatus = new System.Windows.Forms.Label();
            this.labelUseStore = new System.Windows.Forms.Label();
            this.labelGenNewCert = new System.Windows.Forms.Label();
            this.labelUseFromFile = new System.Windows.Forms.Label();
            this.CertSetLabel24 = new System.Windows.Forms.Label();
            this.radButtonGenerateCert = new Telerik.WinControls.UI.RadButton();
            this.radButtonUseCertFromStore = new Telerik.WinControls.UI.RadButton();
            this.radButtonUseCertFromFile = new Telerik.WinControls.UI.RadButton();
            this.AutoGeneratedLabel24 = new System.Windows.Forms.Label();
            this.labelSSLText2 = new System.Windows.Forms.Label();
            this.labelSSLText = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.CertNameTextBox = new System.Windows.Forms.TextBox();
            this.radPageViewPageNAS = new Telerik.WinControls.UI.RadPageViewPage();
            this.tabPanelFX5 = new NorleVan.TabPanelFX();
            this.radGroupBoxNAS = new Telerik.WinControls.UI.RadGroupBox();
            this.NASEnableCheckBox = new System.Windows.Forms.CheckBox();
            this.NASTestradButton = new Telerik.WinControls.UI.RadButton();
            this.label3 = new System.Windows.Forms.Label();
            this.MAPWorkedLabel = new System.Windows.Forms.Label();
            this.NASPasswordTextBox = new System.Windows.Forms.TextBox();
            this.MAPFailedLabel = new System.Windows.Forms.Label();
            this.NASUsernameTextBox = new System.Windows.Forms.TextBox();
            this.NASUseCredentialsCheckBox = new System.Windows.Forms.CheckBox();
            this.label24 = new System.Windows.Forms.Label();
            this.NASShareUNCTextBox = new System.Windows.Forms.TextBox();
            this.NASDriveLetterradDropDownList = new Telerik.WinControls.UI.RadDropDownList();
            this.label23 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.radPageViewPageLogging = new Telerik.WinControls.UI.RadPageViewPage();
            this.tabPanelFXLogging = new NorleVan.TabPanelFX();
            this.radGroupBoxLoggingOptions = new Telerik.WinControls.UI.RadGroupBox();
            this.radButtonOpenLoggingFolder = new Telerik.WinControls.UI.RadButton();
            this.labelLoggingOff = new System.Windows.Forms.Label();
            this.labelLoggingMode = new System.Windows.Forms.Label();
            this.radDropDownListLoggingMode = new Telerik.WinControls.UI.RadDropDownList();
            this.labelLoggingFull = new System.Windows.Forms.Label();
            this.labelLoggingNormal = new System.Windows.Forms.Label();
            this.labelLoggingVerbose = new System.Windows.Forms.Label();
            this.labelLoggingPath = new System.Windows.Forms.Label();
            this.labelLogging = new System.Windows.Forms.Label();
            this.radPageViewPageAbout = new Telerik.WinControls.UI.RadPageViewPage();
            this.tabPanelFXAbout = new NorleVan.TabPanelFX();
            this.labelAbout1 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPanelFX2 = new NorleVan.TabPanelFX();
            this.label6 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPanelFX3 = new NorleVan.TabPanelFX();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.tabPanelFX4 = new NorleVan.TabPanelFX();
            this.label20 = new System.Windows.Forms.Label();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.label21 = new System.Windows.Forms.Label();
            this.textBox4 = new System.Windows.Forms.TextBox();
            this.radButton2 = new Telerik.WinControls.UI.RadButton();
            this.openCertFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.radThemeManager = new Telerik.WinControls.RadThemeManager();
            this.telerikMetroBlueTheme = new Telerik.WinControls.Themes.TelerikMetroBlueTheme();
            this.visualStudio2012LightTheme = new Telerik.WinControls.Themes.VisualStudio2012LightTheme();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
            this.panelBottom.SuspendLayout();
            this.panelButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonStop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonStart)).BeginInit();
            this.panelMiddle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radPageView)).BeginInit();
            this.radPageView.SuspendLayout();
            this.radPageViewPageServerPolicy.SuspendLayout();
            this.radPageViewPagePassword.SuspendLayout();
            this.tabPanelFX1.SuspendLayout();
            this.radPageViewPageLicenseKey.SuspendLayout();
            this.tabPanelFXLicenseKey.SuspendLayout();
            this.radPageViewPageSSL.SuspendLayout();
            this.tabPanelFXSSL.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxCertGen)).BeginInit();
            this.radGroupBoxCertGen.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonGenerateCert)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonUseCertFromStore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonUseCertFromFile)).BeginInit();
            this.radPageViewPageNAS.SuspendLayout();
            this.tabPanelFX5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxNAS)).BeginInit();
            this.radGroupBoxNAS.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NASTestradButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NASDriveLetterradDropDownList)).BeginInit();
            this.radPageViewPageLogging.SuspendLayout();
            this.tabPanelFXLogging.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxLoggingOptions)).BeginInit();
            this.radGroupBoxLoggingOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOpenLoggingFolder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListLoggingMode)).BeginInit();
            this.radPageViewPageAbout.SuspendLayout();
            this.tabPanelFXAbout.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPanelFX2.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPanelFX3.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.tabPanelFX4.SuspendLayout();
            this.tabPage6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButton2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.pictureBoxStatus);
            this.panelTop.Controls.Add(this.m_ServerStatusLabel);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(645, 37);
            this.panelTop.TabIndex = 2;
            // 
            // pictureBoxStatus
            // 
            this.pictureBoxStatus.Location = new System.Drawing.Point(10, 6);
            this.pictureBoxStatus.Name = "pictureBoxStatus";
            this.pictureBoxStatus.Size = new System.Drawing.Size(24, 27);
            this.pictureBoxStatus.TabIndex = 1;
            this.pictureBoxStatus.TabStop = false;
            // 
            // m_ServerStatusLabel
            // 
            this.m_ServerStatusLabel.Location = new System.Drawing.Point(40, 10);
            this.m_ServerStatusLabel.Name = "m_ServerStatusLabel";
            this.m_ServerStatusLabel.Size = new System.Drawing.Size(392, 19);
            this.m_ServerStatusLabel.TabIndex = 0;
            this.m_ServerStatusLabel.Text = "Server Status:";
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.panelButtons);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 404);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(645, 46);
            this.panelBottom.TabIndex = 3;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.radButtonCancel);
            this.panelButtons.Controls.Add(this.radButtonOK);
            this.panelButtons.Controls.Add(this.radButtonStop);
            this.panelButtons.Controls.Add(this.radButtonStart);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelButtons.Location = new System.Drawing.Point(245, 0);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(400, 46);
            this.panelButtons.TabIndex = 9;
            // 
            // radButtonCancel
            // 
            this.radButtonCancel.Location = new System.Drawing.Point(315, 9);
            this.radButtonCancel.Name = "radButtonCancel";
            this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
            this.radButtonCancel.TabIndex = 12;
            this.radButtonCancel.Text = "Cancel";
            this.radButtonCancel.Click += new System.EventHandler(this.radButtonCancel_Click);
            // 
            // radButtonOK
            // 
            this.radButtonOK.Location = new System.Drawing.Point(234, 9);
            this.radButtonOK.Name = "radButtonOK";
            this.radButtonOK.Size = new System.Drawing.Size(75, 27);
            this.radButtonOK.TabIndex = 11;
            this.radButtonOK.Text = "OK";
            this.radButtonOK.Click += new System.EventHandler(this.radButtonOK_Click);
            // 
            // radButtonStop
            // 
            this.radButtonStop.Location = new System.Drawing.Point(153, 9);
            this.radButtonStop.Name = "radButtonStop";
            this.radButtonStop.Size = new System.Drawing.Size(75, 27);
            this.radButtonStop.TabIndex = 10;
            this.radButtonStop.Text = "Stop";
            this.radButtonStop.Click += new System.EventHandler(this.radButtonStop_Click);
            // 
            // radButtonStart
            // 
            this.radButtonStart.Location = new System.Drawing.Point(72, 9);
            this.radButtonStart.Name = "radButtonStart";
            this.radButtonStart.Size = new System.Drawing.Size(75, 27);
            this.radButtonStart.TabIndex = 9;
            this.radButtonStart.Text = "Start";
            this.radButtonStart.Click += new System.EventHandler(this.radButtonStart_Click);
            // 
            // panelMiddle
            // 
            this.panelMiddle.Controls.Add(this.radPageView);
            this.panelMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMiddle.Location = new System.Drawing.Point(0, 37);
            this.panelMiddle.Margin = new System.Windows.Forms.Padding(0);
            this.panelMiddle.Name = "panelMiddle";
            this.panelMiddle.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.panelMiddle.Size = new System.Drawing.Size(645, 367);
            this.panelMiddle.TabIndex = 4;
            // 
            // radPageView
            // 
            this.radPageView.Controls.Add(this.radPageViewPageServerPolicy);
            this.radPageView.Controls.Add(this.radPageViewPagePassword);
            this.radPageView.Controls.Add(this.radPageViewPageLicenseKey);
            this.radPageView.Controls.Add(this.radPageViewPageSSL);
            this.radPageView.Controls.Add(this.radPageViewPageNAS);
            this.radPageView.Controls.Add(this.radPageViewPageLogging);
            this.radPageView.Controls.Add(this.radPageViewPageAbout);
            this.radPageView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radPageView.Location = new System.Drawing.Point(10, 0);
            this.radPageView.Name = "radPageView";
            this.radPageView.SelectedPage = this.radPageViewPageServerPolicy;
            this.radPageView.Size = new System.Drawing.Size(625, 367);
            this.radPageView.TabIndex = 5;
            this.radPageView.Text = "radPageView1";
            ((Telerik.WinControls.UI.RadPageViewStripElement)(this.radPageView.GetChildAt(0))).StripButtons = Telerik.WinControls.UI.StripViewButtons.None;
            // 
            // radPageViewPageServerPolicy
            // 
            this.radPageViewPageServerPolicy.Controls.Add(this.propertyGridPolicy);
            this.radPageViewPageServerPolicy.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageServerPolicy.Name = "radPageViewPageServerPolicy";
            this.radPageViewPageServerPolicy.Size = new System.Drawing.Size(604, 319);
            this.radPageViewPageServerPolicy.Text = "Server Policy";
            // 
            // propertyGridPolicy
            // 
            this.propertyGridPolicy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridPolicy.HelpBackColor = System.Drawing.Color.White;
            this.propertyGridPolicy.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGridPolicy.Location = new System.Drawing.Point(0, 0);
            this.propertyGridPolicy.Name = "propertyGridPolicy";
            this.propertyGridPolicy.Size = new System.Drawing.Size(604, 319);
            this.propertyGridPolicy.TabIndex = 0;
            this.propertyGridPolicy.ToolbarVisible = false;
            // 
            // radPageViewPagePassword
            // 
            this.radPageViewPagePassword.Controls.Add(this.tabPanelFX1);
            this.radPageViewPagePassword.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPagePassword.Name = "radPageViewPagePassword";
            this.radPageViewPagePassword.Size = new System.Drawing.Size(604, 319);
            this.radPageViewPagePassword.Text = "Password";
            // 
            // tabPanelFX1
            // 
            this.tabPanelFX1.Body = "";
            this.tabPanelFX1.BodyBorderWidth = 16;
            this.tabPanelFX1.BorderAlpha = 255;
            this.tabPanelFX1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX1.BorderWidth = 1;
            this.tabPanelFX1.Controls.Add(this.label15);
            this.tabPanelFX1.Controls.Add(this.label13);
            this.tabPanelFX1.Controls.Add(this.PasswordTB);
            this.tabPanelFX1.Controls.Add(this.label12);
            this.tabPanelFX1.Controls.Add(this.label14);
            this.tabPanelFX1.Controls.Add(this.ConfirmPasswordTB);
            this.tabPanelFX1.Controls.Add(this.label2);
            this.tabPanelFX1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX1.FillAlpha = 255;
            this.tabPanelFX1.FillColor = System.Drawing.Color.White;
            this.tabPanelFX1.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX1.Icon")));
            this.tabPanelFX1.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX1.Name = "tabPanelFX1";
            this.tabPanelFX1.Padding = new System.Windows.Forms.Padding(10, 30, 10, 0);
            this.tabPanelFX1.ShowBottomBorder = true;
            this.tabPanelFX1.Size = new System.Drawing.Size(604, 319);
            this.tabPanelFX1.TabIndex = 15;
            this.tabPanelFX1.Title = "Backup Server Password";
            this.tabPanelFX1.TitleBarHeight = 20;
            // 
            // label15
            // 
            this.label15.BackColor = System.Drawing.Color.Transparent;
            this.label15.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label15.Location = new System.Drawing.Point(13, 79);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(591, 29);
            this.label15.TabIndex = 13;
            this.label15.Text = "Passwords are case-sensitive and must be between 8 and 32 characters long.";
            // 
            // label13
            // 
            this.label13.BackColor = System.Drawing.Color.Transparent;
            this.label13.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label13.Location = new System.Drawing.Point(13, 129);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(117, 17);
            this.label13.TabIndex = 10;
            this.label13.Text = "Password:";
            // 
            // PasswordTB
            // 
            this.PasswordTB.Location = new System.Drawing.Point(136, 129);
            this.PasswordTB.MaxLength = 32;
            this.PasswordTB.Name = "PasswordTB";
            this.PasswordTB.PasswordChar = '*';
            this.PasswordTB.Size = new System.Drawing.Size(344, 20);
            this.PasswordTB.TabIndex = 9;
            this.PasswordTB.TextChanged += new System.EventHandler(this.PasswordTB_TextChanged);
            // 
            // label12
            // 
            this.label12.BackColor = System.Drawing.Color.Transparent;
            this.label12.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label12.Location = new System.Drawing.Point(13, 56);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(591, 20);
            this.label12.TabIndex = 8;
            this.label12.Text = "This password must be entered when browsing the backup volume from using Network " +
    "Explorer.";
            // 
            // label14
            // 
            this.label14.BackColor = System.Drawing.Color.Transparent;
            this.label14.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label14.Location = new System.Drawing.Point(13, 166);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(117, 18);
            this.label14.TabIndex = 12;
            this.label14.Text = "Confirm Password:";
            // 
            // ConfirmPasswordTB
            // 
            this.ConfirmPasswordTB.Location = new System.Drawing.Point(136, 164);
            this.ConfirmPasswordTB.MaxLength = 32;
            this.ConfirmPasswordTB.Name = "ConfirmPasswordTB";
            this.ConfirmPasswordTB.PasswordChar = '*';
            this.ConfirmPasswordTB.Size = new System.Drawing.Size(344, 20);
            this.ConfirmPasswordTB.TabIndex = 11;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label2.Location = new System.Drawing.Point(13, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(591, 19);
            this.label2.TabIndex = 7;
            this.label2.Text = "Each backup server must be configured with an appropriate password.";
            // 
            // radPageViewPageLicenseKey
            // 
            this.radPageViewPageLicenseKey.Controls.Add(this.tabPanelFXLicenseKey);
            this.radPageViewPageLicenseKey.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageLicenseKey.Name = "radPageViewPageLicenseKey";
            this.radPageViewPageLicenseKey.Size = new System.Drawing.Size(604, 319);
            this.radPageViewPageLicenseKey.Text = "License Key";
            // 
            // tabPanelFXLicenseKey
            // 
            this.tabPanelFXLicenseKey.Body = "";
            this.tabPanelFXLicenseKey.BodyBorderWidth = 16;
            this.tabPanelFXLicenseKey.BorderAlpha = 255;
            this.tabPanelFXLicenseKey.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFXLicenseKey.BorderWidth = 1;
            this.tabPanelFXLicenseKey.Controls.Add(this.label7);
            this.tabPanelFXLicenseKey.Controls.Add(this.label5);
            this.tabPanelFXLicenseKey.Controls.Add(this.label4);
            this.tabPanelFXLicenseKey.Controls.Add(this.LicenseKeyTB);
            this.tabPanelFXLicenseKey.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFXLicenseKey.FillAlpha = 255;
            this.tabPanelFXLicenseKey.FillColor = System.Drawing.Color.White;
            this.tabPanelFXLicenseKey.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXLicenseKey.Icon")));
            this.tabPanelFXLicenseKey.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFXLicenseKey.Name = "tabPanelFXLicenseKey";
            this.tabPanelFXLicenseKey.Padding = new System.Windows.Forms.Padding(10, 30, 10, 5);
            this.tabPanelFXLicenseKey.ShowBottomBorder = true;
            this.tabPanelFXLicenseKey.Size = new System.Drawing.Size(604, 319);
            this.tabPanelFXLicenseKey.TabIndex = 12;
            this.tabPanelFXLicenseKey.Title = "Backup Server License Key";
            this.tabPanelFXLicenseKey.TitleBarHeight = 20;
            // 
            // label7
            // 
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label7.Location = new System.Drawing.Point(13, 111);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 18);
            this.label7.TabIndex = 11;
            this.label7.Text = "License Key:";
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label5.Location = new System.Drawing.Point(13, 56);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(591, 35);
            this.label5.TabIndex = 2;
            this.label5.Text = "Type the new license key carefully.  If you enter an invalid key the server servi" +
    "ce will not start (check the NT event log for more details if this occurs).";
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label4.Location = new System.Drawing.Point(13, 30);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(591, 19);
            this.label4.TabIndex = 2;
            this.label4.Text = "If you need to update your license key, enter the new key in the box below then" +
    " press OK.";
            // 
            // LicenseKeyTB
            // 
            this.LicenseKeyTB.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.LicenseKeyTB.Location = new System.Drawing.Point(99, 111);
            this.LicenseKeyTB.Name = "LicenseKeyTB";
            this.LicenseKeyTB.Size = new System.Drawing.Size(280, 20);
            this.LicenseKeyTB.TabIndex = 3;
            this.LicenseKeyTB.TextChanged += new System.EventHandler(this.LicenseKeyTB_TextChanged);
            // 
            // radPageViewPageSSL
            // 
            this.radPageViewPageSSL.Controls.Add(this.tabPanelFXSSL);
            this.radPageViewPageSSL.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageSSL.Name = "radPageViewPageSSL";
            this.radPageViewPageSSL.Size = new System.Drawing.Size(604, 319);
            this.radPageViewPageSSL.Text = "SSL Certificate";
            // 
            // tabPanelFXSSL
            // 
            this.tabPanelFXSSL.Body = "";
            this.tabPanelFXSSL.BodyBorderWidth = 16;
            this.tabPanelFXSSL.BorderAlpha = 255;
            this.tabPanelFXSSL.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFXSSL.BorderWidth = 1;
            this.tabPanelFXSSL.Controls.Add(this.radGroupBoxCertGen);
            this.tabPanelFXSSL.Controls.Add(this.labelSSLText2);
            this.tabPanelFXSSL.Controls.Add(this.labelSSLText);
            this.tabPanelFXSSL.Controls.Add(this.label1);
            this.tabPanelFXSSL.Controls.Add(this.CertNameTextBox);
            this.tabPanelFXSSL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFXSSL.FillAlpha = 255;
            this.tabPanelFXSSL.FillColor = System.Drawing.Color.White;
            this.tabPanelFXSSL.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXSSL.Icon")));
            this.tabPanelFXSSL.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFXSSL.Name = "tabPanelFXSSL";
            this.tabPanelFXSSL.Padding = new System.Windows.Forms.Padding(10, 30, 10, 5);
            this.tabPanelFXSSL.ShowBottomBorder = true;
            this.tabPanelFXSSL.Size = new System.Drawing.Size(604, 319);
            this.tabPanelFXSSL.TabIndex = 13;
            this.tabPanelFXSSL.Title = "SSL Certificate";
            this.tabPanelFXSSL.TitleBarHeight = 20;
            // 
            // radGroupBoxCertGen
            // 
            this.radGroupBoxCertGen.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBoxCertGen.BackColor = System.Drawing.Color.Transparent;
            this.radGroupBoxCertGen.Controls.Add(this.labelCertStatus);
            this.radGroupBoxCertGen.Controls.Add(this.labelUseStore);
            this.radGroupBoxCertGen.Controls.Add(this.labelGenNewCert);
            this.radGroupBoxCertGen.Controls.Add(this.labelUseFromFile);
            this.radGroupBoxCertGen.Controls.Add(this.CertSetLabel24);
            this.radGroupBoxCertGen.Controls.Add(this.radButtonGenerateCert);
            this.radGroupBoxCertGen.Controls.Add(this.radButtonUseCertFromStore);
            this.radGroupBoxCertGen.Controls.Add(this.radButtonUseCertFromFile);
            this.radGroupBoxCertGen.Controls.Add(this.AutoGeneratedLabel24);
            this.radGroupBoxCertGen.GroupBoxStyle = Telerik.WinControls.UI.RadGroupBoxStyle.Office;
            this.radGroupBoxCertGen.HeaderText = "Certificate Tools";
            this.radGroupBoxCertGen.Location = new System.Drawing.Point(13, 113);
            this.radGroupBoxCertGen.Name = "radGroupBoxCertGen";
            this.radGroupBoxCertGen.Padding = new System.Windows.Forms.Padding(10, 20, 10, 10);
            // 
            // 
            // 
            this.radGroupBoxCertGen.RootElement.Padding = new System.Windows.Forms.Padding(10, 20, 10, 10);
            this.radGroupBoxCertGen.Size = new System.Drawing.Size(578, 187);
            this.radGroupBoxCertGen.TabIndex = 25;
            this.radGroupBoxCertGen.Text = "Certificate Tools";
            // 
            // labelCertStatus
            // 
            this.labelCertStatus.AutoSize = true;
            this.labelCertStatus.Location = new System.Drawing.Point(246, 157);
            this.labelCertStatus.Name = "labelCertStatus";
            this.labelCertStatus.Size = new System.Drawing.Size(45, 13);
            this.labelCertStatus.TabIndex = 24;
            this.labelCertStatus.Text = "Status: ";
            // 
            // labelUseStore
            // 
            this.labelUseStore.AutoSize = true;
            this.labelUseStore.BackColor = System.Drawing.Color.Transparent;
            this.labelUseStore.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelUseStore.Location = new System.Drawing.Point(238, 86);
            this.labelUseStore.Name = "labelUseStore";
            this.labelUseStore.Size = new System.Drawing.Size(305, 15);
            this.labelUseStore.TabIndex = 22;
            this.labelUseStore.Text = "- Choose an existing certificate from the certificate store.";
            // 
            // labelGenNewCert
            // 
            this.labelGenNewCert.AutoSize = true;
            this.labelGenNewCert.BackColor = System.Drawing.Color.Transparent;
            this.labelGenNewCert.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelGenNewCert.Location = new System.Drawing.Point(238, 46);
            this.labelGenNewCert.Name = "labelGenNewCert";
            this.labelGenNewCert.Size = new System.Drawing.Size(270, 15);
            this.labelGenNewCert.TabIndex = 21;
            this.labelGenNewCert.Text = "- Generate a new SSL certificate for this computer.";
            // 
            // labelUseFromFile
            // 
            this.labelUseFromFile.AutoSize = true;
            this.labelUseFromFile.BackColor = System.Drawing.Color.Transparent;
            this.labelUseFromFile.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelUseFromFile.Location = new System.Drawing.Point(238, 125);
            this.labelUseFromFile.Name = "labelUseFromFile";
            this.labelUseFromFile.Size = new System.Drawing.Size(228, 15);
            this.labelUseFromFile.TabIndex = 23;
            this.labelUseFromFile.Text = "- Use an existing .cer or .pfx certificate file.";
            // 
            // CertSetLabel24
            // 
            this.CertSetLabel24.BackColor = System.Drawing.Color.Transparent;
            this.CertSetLabel24.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.CertSetLabel24.ForeColor = System.Drawing.Color.Green;
            this.CertSetLabel24.Location = new System.Drawing.Point(14, 157);
            this.CertSetLabel24.Name = "CertSetLabel24";
            this.CertSetLabel24.Size = new System.Drawing.Size(134, 20);
            this.CertSetLabel24.TabIndex = 19;
            this.CertSetLabel24.Text = "CERTIFICATE SET";
            this.CertSetLabel24.Visible = false;
            // 
            // radButtonGenerateCert
            // 
            this.radButtonGenerateCert.Location = new System.Drawing.Point(17, 41);
            this.radButtonGenerateCert.Name = "radButtonGenerateCert";
            this.radButtonGenerateCert.Size = new System.Drawing.Size(207, 26);
            this.radButtonGenerateCert.TabIndex = 10;
            this.radButtonGenerateCert.TabStop = false;
            this.radButtonGenerateCert.Text = "Generate New SSL Certificate";
            this.radButtonGenerateCert.Click += new System.EventHandler(this.radButtonGenerateCert_Click);
            // 
            // radButtonUseCertFromStore
            // 
            this.radButtonUseCertFromStore.Location = new System.Drawing.Point(17, 80);
            this.radButtonUseCertFromStore.Name = "radButtonUseCertFromStore";
            this.radButtonUseCertFromStore.Size = new System.Drawing.Size(207, 27);
            this.radButtonUseCertFromStore.TabIndex = 20;
            this.radButtonUseCertFromStore.TabStop = false;
            this.radButtonUseCertFromStore.Text = "Use Certificate From Store";
            this.radButtonUseCertFromStore.Click += new System.EventHandler(this.radButtonUseCertFromStore_Click);
            // 
            // radButtonUseCertFromFile
            // 
            this.radButtonUseCertFromFile.Location = new System.Drawing.Point(17, 119);
            this.radButtonUseCertFromFile.Name = "radButtonUseCertFromFile";
            this.radButtonUseCertFromFile.Size = new System.Drawing.Size(207, 27);
            this.radButtonUseCertFromFile.TabIndex = 17;
            this.radButtonUseCertFromFile.TabStop = false;
            this.radButtonUseCertFromFile.Text = "Use Certificate From File";
            this.radButtonUseCertFromFile.Click += new System.EventHandler(this.radButtonUseCertFromFile_Click);
            // 
            // AutoGeneratedLabel24
            // 
            this.AutoGeneratedLabel24.BackColor = System.Drawing.Color.Transparent;
            this.AutoGeneratedLabel24.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.AutoGeneratedLabel24.ForeColor = System.Drawing.Color.Green;
            this.AutoGeneratedLabel24.Location = new System.Drawing.Point(294, 157);
            this.AutoGeneratedLabel24.Name = "AutoGeneratedLabel24";
            this.AutoGeneratedLabel24.Size = new System.Drawing.Size(257, 20);
            this.AutoGeneratedLabel24.TabIndex = 18;
            this.AutoGeneratedLabel24.Text = "AUTO GENERATED";
            this.AutoGeneratedLabel24.Visible = false;
            // 
            // labelSSLText2
            // 
            this.labelSSLText2.AutoSize = true;
            this.labelSSLText2.BackColor = System.Drawing.Color.Transparent;
            this.labelSSLText2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelSSLText2.Location = new System.Drawing.Point(13, 56);
            this.labelSSLText2.Name = "labelSSLText2";
            this.labelSSLText2.Size = new System.Drawing.Size(540, 15);
            this.labelSSLText2.TabIndex = 14;
            this.labelSSLText2.Text = "You can create a self-signed certificate for this machine by clicking on \'Generat" +
    "e New SSL Certificate\'.";
            // 
            // labelSSLText
            // 
            this.labelSSLText.AutoSize = true;
            this.labelSSLText.BackColor = System.Drawing.Color.Transparent;
            this.labelSSLText.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelSSLText.Location = new System.Drawing.Point(13, 30);
            this.labelSSLText.Name = "labelSSLText";
            this.labelSSLText.Size = new System.Drawing.Size(397, 15);
            this.labelSSLText.TabIndex = 13;
            this.labelSSLText.Text = "Each ObnoTra server must be configured to use a valid SSL Certificate.  ";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label1.Location = new System.Drawing.Point(13, 82);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(141, 18);
            this.label1.TabIndex = 12;
            this.label1.Text = "Certificate Name or File:";
            // 
            // CertNameTextBox
            // 
            this.CertNameTextBox.Location = new System.Drawing.Point(160, 82);
            this.CertNameTextBox.Name = "CertNameTextBox";
            this.CertNameTextBox.ReadOnly = true;
            this.CertNameTextBox.Size = new System.Drawing.Size(434, 20);
            this.CertNameTextBox.TabIndex = 11;
            // 
            // radPageViewPageNAS
            // 
            this.radPageViewPageNAS.AccessibleDescription = "NAS";
            this.radPageViewPageNAS.AccessibleName = "NAS";
            this.radPageViewPageNAS.Controls.Add(this.tabPanelFX5);
            this.radPageViewPageNAS.Description = "NAS";
            this.radPageViewPageNAS.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageNAS.Name = "radPageViewPageNAS";
            this.radPageViewPageNAS.Size = new System.Drawing.Size(604, 319);
            this.radPageViewPageNAS.Text = "NAS";
            this.radPageViewPageNAS.Title = "NAS";
            this.radPageViewPageNAS.ToolTipText = "NAS";
            // 
            // tabPanelFX5
            // 
            this.tabPanelFX5.Body = "";
            this.tabPanelFX5.BodyBorderWidth = 16;
            this.tabPanelFX5.BorderAlpha = 255;
            this.tabPanelFX5.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFX5.BorderWidth = 1;
            this.tabPanelFX5.Controls.Add(this.radGroupBoxNAS);
            this.tabPanelFX5.Controls.Add(this.label22);
            this.tabPanelFX5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX5.FillAlpha = 255;
            this.tabPanelFX5.FillColor = System.Drawing.Color.White;
            this.tabPanelFX5.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX5.Icon")));
            this.tabPanelFX5.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX5.Name = "tabPanelFX5";
            this.tabPanelFX5.Padding = new System.Windows.Forms.Padding(10, 30, 10, 3);
            this.tabPanelFX5.ShowBottomBorder = true;
            this.tabPanelFX5.Size = new System.Drawing.Size(604, 319);
            this.tabPanelFX5.TabIndex = 105;
            this.tabPanelFX5.Title = "NAS";
            this.tabPanelFX5.TitleBarHeight = 20;
            // 
            // radGroupBoxNAS
            // 
            this.radGroupBoxNAS.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBoxNAS.BackColor = System.Drawing.Color.Transparent;
            this.radGroupBoxNAS.Controls.Add(this.NASEnableCheckBox);
            this.radGroupBoxNAS.Controls.Add(this.NASTestradButton);
            this.radGroupBoxNAS.Controls.Add(this.label3);
            this.radGroupBoxNAS.Controls.Add(this.MAPWorkedLabel);
            this.radGroupBoxNAS.Controls.Add(this.NASPasswordTextBox);
            this.radGroupBoxNAS.Controls.Add(this.MAPFailedLabel);
            this.radGroupBoxNAS.Controls.Add(this.NASUsernameTextBox);
            this.radGroupBoxNAS.Controls.Add(this.NASUseCredentialsCheckBox);
            this.radGroupBoxNAS.Controls.Add(this.label24);
            this.radGroupBoxNAS.Controls.Add(this.NASShareUNCTextBox);
            this.radGroupBoxNAS.Controls.Add(this.NASDriveLetterradDropDownList);
            this.radGroupBoxNAS.Controls.Add(this.label23);
            this.radGroupBoxNAS.Controls.Add(this.label25);
            this.radGroupBoxNAS.GroupBoxStyle = Telerik.WinControls.UI.RadGroupBoxStyle.Office;
            this.radGroupBoxNAS.HeaderText = "NAS Connection Details";
            this.radGroupBoxNAS.Location = new System.Drawing.Point(17, 106);
            this.radGroupBoxNAS.Name = "radGroupBoxNAS";
            // 
            // 
            // 
            this.radGroupBoxNAS.RootElement.Padding = new System.Windows.Forms.Padding(2, 18, 2, 2);
            this.radGroupBoxNAS.Size = new System.Drawing.Size(574, 191);
            this.radGroupBoxNAS.TabIndex = 105;
            this.radGroupBoxNAS.Text = "NAS Connection Details";
            // 
            // NASEnableCheckBox
            // 
            this.NASEnableCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.NASEnableCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.NASEnableCheckBox.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.NASEnableCheckBox.Location = new System.Drawing.Point(25, 30);
            this.NASEnableCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.NASEnableCheckBox.Name = "NASEnableCheckBox";
            this.NASEnableCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.NASEnableCheckBox.Size = new System.Drawing.Size(139, 23);
            this.NASEnableCheckBox.TabIndex = 103;
            this.NASEnableCheckBox.Text = "Use NAS for Storage:";
            this.NASEnableCheckBox.UseVisualStyleBackColor = true;
            this.NASEnableCheckBox.CheckedChanged += new System.EventHandler(this.NASEnableCheckBox_CheckedChanged);
            // 
            // NASTestradButton
            // 
            this.NASTestradButton.Location = new System.Drawing.Point(403, 112);
            this.NASTestradButton.Name = "NASTestradButton";
            this.NASTestradButton.Size = new System.Drawing.Size(126, 26);
            this.NASTestradButton.TabIndex = 6;
            this.NASTestradButton.Text = "Test Drive Mapping";
            this.NASTestradButton.Click += new System.EventHandler(this.NASTestradButton_Click);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label3.Location = new System.Drawing.Point(57, 145);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(68, 18);
            this.label3.TabIndex = 100;
            this.label3.Text = "Password:";
            // 
            // MAPWorkedLabel
            // 
            this.MAPWorkedLabel.BackColor = System.Drawing.Color.Transparent;
            this.MAPWorkedLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.MAPWorkedLabel.ForeColor = System.Drawing.Color.Green;
            this.MAPWorkedLabel.Location = new System.Drawing.Point(57, 171);
            this.MAPWorkedLabel.Name = "MAPWorkedLabel";
            this.MAPWorkedLabel.Size = new System.Drawing.Size(155, 20);
            this.MAPWorkedLabel.TabIndex = 24;
            this.MAPWorkedLabel.Text = "NAS Connection Successful";
            this.MAPWorkedLabel.Visible = false;
            // 
            // NASPasswordTextBox
            // 
            this.NASPasswordTextBox.Location = new System.Drawing.Point(147, 143);
            this.NASPasswordTextBox.MaxLength = 32;
            this.NASPasswordTextBox.Name = "NASPasswordTextBox";
            this.NASPasswordTextBox.PasswordChar = '*';
            this.NASPasswordTextBox.Size = new System.Drawing.Size(208, 20);
            this.NASPasswordTextBox.TabIndex = 2;
            this.NASPasswordTextBox.TextChanged += new System.EventHandler(this.NASPasswordTextBox_TextChanged);
            // 
            // MAPFailedLabel
            // 
            this.MAPFailedLabel.BackColor = System.Drawing.Color.Transparent;
            this.MAPFailedLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.MAPFailedLabel.ForeColor = System.Drawing.Color.Red;
            this.MAPFailedLabel.Location = new System.Drawing.Point(57, 171);
            this.MAPFailedLabel.Name = "MAPFailedLabel";
            this.MAPFailedLabel.Size = new System.Drawing.Size(499, 20);
            this.MAPFailedLabel.TabIndex = 25;
            this.MAPFailedLabel.Text = "NAS Connection Failed";
            this.MAPFailedLabel.Visible = false;
            // 
            // NASUsernameTextBox
            // 
            this.NASUsernameTextBox.HideSelection = false;
            this.NASUsernameTextBox.Location = new System.Drawing.Point(147, 118);
            this.NASUsernameTextBox.MaxLength = 32;
            this.NASUsernameTextBox.Name = "NASUsernameTextBox";
            this.NASUsernameTextBox.Size = new System.Drawing.Size(208, 20);
            this.NASUsernameTextBox.TabIndex = 1;
            this.NASUsernameTextBox.Text = "domain\\user";
            this.NASUsernameTextBox.TextChanged += new System.EventHandler(this.NASUsernameTextBox_TextChanged);
            // 
            // NASUseCredentialsCheckBox
            // 
            this.NASUseCredentialsCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.NASUseCredentialsCheckBox.Checked = true;
            this.NASUseCredentialsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.NASUseCredentialsCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.NASUseCredentialsCheckBox.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.NASUseCredentialsCheckBox.Location = new System.Drawing.Point(55, 90);
            this.NASUseCredentialsCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.NASUseCredentialsCheckBox.Name = "NASUseCredentialsCheckBox";
            this.NASUseCredentialsCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.NASUseCredentialsCheckBox.Size = new System.Drawing.Size(116, 16);
            this.NASUseCredentialsCheckBox.TabIndex = 0;
            this.NASUseCredentialsCheckBox.Text = "Use Credentials:";
            this.NASUseCredentialsCheckBox.UseVisualStyleBackColor = true;
            this.NASUseCredentialsCheckBox.CheckedChanged += new System.EventHandler(this.NASUseCredentialsCheckBox_CheckedChanged);
            // 
            // label24
            // 
            this.label24.BackColor = System.Drawing.Color.Transparent;
            this.label24.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label24.Location = new System.Drawing.Point(57, 62);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(41, 18);
            this.label24.TabIndex = 101;
            this.label24.Text = "Share:";
            // 
            // NASShareUNCTextBox
            // 
            this.NASShareUNCTextBox.HideSelection = false;
            this.NASShareUNCTextBox.Location = new System.Drawing.Point(147, 60);
            this.NASShareUNCTextBox.MaxLength = 32767;
            this.NASShareUNCTextBox.Name = "NASShareUNCTextBox";
            this.NASShareUNCTextBox.Size = new System.Drawing.Size(208, 20);
            this.NASShareUNCTextBox.TabIndex = 3;
            this.NASShareUNCTextBox.Text = "\\\\Computer\\Share";
            this.NASShareUNCTextBox.TextChanged += new System.EventHandler(this.NASShareUNCTextBox_TextChanged);
            // 
            // NASDriveLetterradDropDownList
            // 
            this.NASDriveLetterradDropDownList.Location = new System.Drawing.Point(436, 60);
            this.NASDriveLetterradDropDownList.Name = "NASDriveLetterradDropDownList";
            this.NASDriveLetterradDropDownList.Size = new System.Drawing.Size(39, 20);
            this.NASDriveLetterradDropDownList.TabIndex = 4;
            this.NASDriveLetterradDropDownList.UseCompatibleTextRendering = false;
            this.NASDriveLetterradDropDownList.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.NASDriveLetterradDropDownList_SelectedIndexChanged);
            // 
            // label23
            // 
            this.label23.BackColor = System.Drawing.Color.Transparent;
            this.label23.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label23.Location = new System.Drawing.Point(57, 120);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(73, 18);
            this.label23.TabIndex = 99;
            this.label23.Text = "Username:";
            // 
            // label25
            // 
            this.label25.BackColor = System.Drawing.Color.Transparent;
            this.label25.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label25.Location = new System.Drawing.Point(361, 62);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(69, 18);
            this.label25.TabIndex = 102;
            this.label25.Text = "mapped to";
            // 
            // label22
            // 
            this.label22.BackColor = System.Drawing.Color.Transparent;
            this.label22.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label22.Location = new System.Drawing.Point(14, 30);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(577, 73);
            this.label22.TabIndex = 104;
            this.label22.Text = resources.GetString("label22.Text");
            // 
            // radPageViewPageLogging
            // 
            this.radPageViewPageLogging.Controls.Add(this.tabPanelFXLogging);
            this.radPageViewPageLogging.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageLogging.Name = "radPageViewPageLogging";
            this.radPageViewPageLogging.Size = new System.Drawing.Size(604, 319);
            this.radPageViewPageLogging.Text = "Logging";
            // 
            // tabPanelFXLogging
            // 
            this.tabPanelFXLogging.Body = "";
            this.tabPanelFXLogging.BodyBorderWidth = 16;
            this.tabPanelFXLogging.BorderAlpha = 255;
            this.tabPanelFXLogging.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFXLogging.BorderWidth = 1;
            this.tabPanelFXLogging.Controls.Add(this.radGroupBoxLoggingOptions);
            this.tabPanelFXLogging.Controls.Add(this.labelLoggingPath);
            this.tabPanelFXLogging.Controls.Add(this.labelLogging);
            this.tabPanelFXLogging.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFXLogging.FillAlpha = 255;
            this.tabPanelFXLogging.FillColor = System.Drawing.Color.White;
            this.tabPanelFXLogging.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXLogging.Icon")));
            this.tabPanelFXLogging.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFXLogging.Name = "tabPanelFXLogging";
            this.tabPanelFXLogging.Padding = new System.Windows.Forms.Padding(10, 30, 10, 3);
            this.tabPanelFXLogging.ShowBottomBorder = true;
            this.tabPanelFXLogging.Size = new System.Drawing.Size(604, 319);
            this.tabPanelFXLogging.TabIndex = 3;
            this.tabPanelFXLogging.Title = "Logging";
            this.tabPanelFXLogging.TitleBarHeight = 20;
            // 
            // radGroupBoxLoggingOptions
            // 
            this.radGroupBoxLoggingOptions.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.radGroupBoxLoggingOptions.BackColor = System.Drawing.Color.Transparent;
            this.radGroupBoxLoggingOptions.Controls.Add(this.radButtonOpenLoggingFolder);
            this.radGroupBoxLoggingOptions.Controls.Add(this.labelLoggingOff);
            this.radGroupBoxLoggingOptions.Controls.Add(this.labelLoggingMode);
            this.radGroupBoxLoggingOptions.Controls.Add(this.radDropDownListLoggingMode);
            this.radGroupBoxLoggingOptions.Controls.Add(this.labelLoggingFull);
            this.radGroupBoxLoggingOptions.Controls.Add(this.labelLoggingNormal);
            this.radGroupBoxLoggingOptions.Controls.Add(this.labelLoggingVerbose);
            this.radGroupBoxLoggingOptions.GroupBoxStyle = Telerik.WinControls.UI.RadGroupBoxStyle.Office;
            this.radGroupBoxLoggingOptions.HeaderText = "Logging Options";
            this.radGroupBoxLoggingOptions.Location = new System.Drawing.Point(13, 92);
            this.radGroupBoxLoggingOptions.Name = "radGroupBoxLoggingOptions";
            // 
            // 
            // 
            this.radGroupBoxLoggingOptions.RootElement.Padding = new System.Windows.Forms.Padding(2, 18, 2, 2);
            this.radGroupBoxLoggingOptions.Size = new System.Drawing.Size(578, 169);
            this.radGroupBoxLoggingOptions.TabIndex = 6;
            this.radGroupBoxLoggingOptions.Text = "Logging Options";
            // 
            // radButtonOpenLoggingFolder
            // 
            this.radButtonOpenLoggingFolder.Location = new System.Drawing.Point(402, 126);
            this.radButtonOpenLoggingFolder.Name = "radButtonOpenLoggingFolder";
            this.radButtonOpenLoggingFolder.Size = new System.Drawing.Size(156, 24);
            this.radButtonOpenLoggingFolder.TabIndex = 8;
            this.radButtonOpenLoggingFolder.Text = "Open Logging Folder";
            this.radButtonOpenLoggingFolder.Click += new System.EventHandler(this.radButtonOpenLoggingFolder_Click);
            // 
            // labelLoggingOff
            // 
            this.labelLoggingOff.BackColor = System.Drawing.Color.Transparent;
            this.labelLoggingOff.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelLoggingOff.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLoggingOff.Location = new System.Drawing.Point(18, 40);
            this.labelLoggingOff.Name = "labelLoggingOff";
            this.labelLoggingOff.Size = new System.Drawing.Size(485, 19);
            this.labelLoggingOff.TabIndex = 5;
            this.labelLoggingOff.Text = "Off - No logging.";
            // 
            // labelLoggingMode
            // 
            this.labelLoggingMode.BackColor = System.Drawing.Color.Transparent;
            this.labelLoggingMode.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelLoggingMode.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLoggingMode.Location = new System.Drawing.Point(18, 130);
            this.labelLoggingMode.Name = "labelLoggingMode";
            this.labelLoggingMode.Size = new System.Drawing.Size(95, 19);
            this.labelLoggingMode.TabIndex = 4;
            this.labelLoggingMode.Text = "Logging Mode: ";
            // 
            // radDropDownListLoggingMode
            // 
            this.radDropDownListLoggingMode.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            radListDataItem5.Text = "Off";
            radListDataItem5.TextWrap = true;
            radListDataItem6.Selected = true;
            radListDataItem6.Text = "Normal";
            radListDataItem6.TextWrap = true;
            radListDataItem7.Text = "Verbose";
            radListDataItem7.TextWrap = true;
            radListDataItem8.Text = "Full";
            radListDataItem8.TextWrap = true;
            this.radDropDownListLoggingMode.Items.Add(radListDataItem5);
            this.radDropDownListLoggingMode.Items.Add(radListDataItem6);
            this.radDropDownListLoggingMode.Items.Add(radListDataItem7);
            this.radDropDownListLoggingMode.Items.Add(radListDataItem8);
            this.radDropDownListLoggingMode.Location = new System.Drawing.Point(119, 129);
            this.radDropDownListLoggingMode.Name = "radDropDownListLoggingMode";
            this.radDropDownListLoggingMode.Size = new System.Drawing.Size(266, 20);
            this.radDropDownListLoggingMode.TabIndex = 3;
            this.radDropDownListLoggingMode.Text = "Normal";
            // 
            // labelLoggingFull
            // 
            this.labelLoggingFull.BackColor = System.Drawing.Color.Transparent;
            this.labelLoggingFull.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelLoggingFull.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLoggingFull.Location = new System.Drawing.Point(18, 97);
            this.labelLoggingFull.Name = "labelLoggingFull";
            this.labelLoggingFull.Size = new System.Drawing.Size(485, 19);
            this.labelLoggingFull.TabIndex = 5;
            this.labelLoggingFull.Text = "Full - Full engineering trace.";
            // 
            // labelLoggingNormal
            // 
            this.labelLoggingNormal.BackColor = System.Drawing.Color.Transparent;
            this.labelLoggingNormal.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelLoggingNormal.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLoggingNormal.Location = new System.Drawing.Point(18, 59);
            this.labelLoggingNormal.Name = "labelLoggingNormal";
            this.labelLoggingNormal.Size = new System.Drawing.Size(485, 19);
            this.labelLoggingNormal.TabIndex = 5;
            this.labelLoggingNormal.Text = "Normal - Exception tracing only.";
            // 
            // labelLoggingVerbose
            // 
            this.labelLoggingVerbose.BackColor = System.Drawing.Color.Transparent;
            this.labelLoggingVerbose.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelLoggingVerbose.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLoggingVerbose.Location = new System.Drawing.Point(18, 78);
            this.labelLoggingVerbose.Name = "labelLoggingVerbose";
            this.labelLoggingVerbose.Size = new System.Drawing.Size(485, 19);
            this.labelLoggingVerbose.TabIndex = 5;
            this.labelLoggingVerbose.Text = "Verbose - Exception and operations logging.";
            // 
            // labelLoggingPath
            // 
            this.labelLoggingPath.BackColor = System.Drawing.Color.Transparent;
            this.labelLoggingPath.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelLoggingPath.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLoggingPath.Location = new System.Drawing.Point(10, 58);
            this.labelLoggingPath.Name = "labelLoggingPath";
            this.labelLoggingPath.Size = new System.Drawing.Size(581, 19);
            this.labelLoggingPath.TabIndex = 2;
            this.labelLoggingPath.Text = "ObnoTra log files can be found in the \'ProgramData\\TelroLin\\ObnoTra Log" +
    "s\' folder.";
            // 
            // labelLogging
            // 
            this.labelLogging.BackColor = System.Drawing.Color.Transparent;
            this.labelLogging.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelLogging.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelLogging.Location = new System.Drawing.Point(10, 30);
            this.labelLogging.Name = "labelLogging";
            this.labelLogging.Size = new System.Drawing.Size(485, 19);
            this.labelLogging.TabIndex = 2;
            this.labelLogging.Text = "Select a logging mode from the dropdown below.";
            // 
            // radPageViewPageAbout
            // 
            this.radPageViewPageAbout.Controls.Add(this.tabPanelFXAbout);
            this.radPageViewPageAbout.Location = new System.Drawing.Point(10, 37);
            this.radPageViewPageAbout.Name = "radPageViewPageAbout";
            this.radPageViewPageAbout.Size = new System.Drawing.Size(604, 319);
            this.radPageViewPageAbout.Text = "About";
            // 
            // tabPanelFXAbout
            // 
            this.tabPanelFXAbout.Body = "";
            this.tabPanelFXAbout.BodyBorderWidth = 16;
            this.tabPanelFXAbout.BorderAlpha = 255;
            this.tabPanelFXAbout.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(204)))));
            this.tabPanelFXAbout.BorderWidth = 1;
            this.tabPanelFXAbout.Controls.Add(this.labelAbout1);
            this.tabPanelFXAbout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFXAbout.FillAlpha = 255;
            this.tabPanelFXAbout.FillColor = System.Drawing.Color.White;
            this.tabPanelFXAbout.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFXAbout.Icon")));
            this.tabPanelFXAbout.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFXAbout.Name = "tabPanelFXAbout";
            this.tabPanelFXAbout.Padding = new System.Windows.Forms.Padding(10, 30, 10, 3);
            this.tabPanelFXAbout.ShowBottomBorder = true;
            this.tabPanelFXAbout.Size = new System.Drawing.Size(604, 319);
            this.tabPanelFXAbout.TabIndex = 2;
            this.tabPanelFXAbout.Title = "ObnoTra";
            this.tabPanelFXAbout.TitleBarHeight = 20;
            // 
            // labelAbout1
            // 
            this.labelAbout1.BackColor = System.Drawing.Color.Transparent;
            this.labelAbout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelAbout1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.labelAbout1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelAbout1.Location = new System.Drawing.Point(10, 30);
            this.labelAbout1.Name = "labelAbout1";
            this.labelAbout1.Size = new System.Drawing.Size(584, 286);
            this.labelAbout1.TabIndex = 1;
            this.labelAbout1.Text = "LANBak Server Manager 3.0";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.propertyGrid1);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(734, 427);
            this.tabPage2.TabIndex = 0;
            this.tabPage2.Text = "Server Policy";
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(734, 427);
            this.propertyGrid1.TabIndex = 0;
            this.propertyGrid1.ToolbarVisible = false;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.tabPanelFX2);
            this.tabPage3.Location = new System.Drawing.Point(4, 25);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(734, 427);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Password";
            // 
            // tabPanelFX2
            // 
            this.tabPanelFX2.Body = "";
            this.tabPanelFX2.BodyBorderWidth = 16;
            this.tabPanelFX2.BorderAlpha = 200;
            this.tabPanelFX2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(53)))), ((int)(((byte)(145)))), ((int)(((byte)(255)))));
            this.tabPanelFX2.BorderWidth = 1;
            this.tabPanelFX2.Controls.Add(this.label6);
            this.tabPanelFX2.Controls.Add(this.label8);
            this.tabPanelFX2.Controls.Add(this.textBox1);
            this.tabPanelFX2.Controls.Add(this.label9);
            this.tabPanelFX2.Controls.Add(this.label10);
            this.tabPanelFX2.Controls.Add(this.label11);
            this.tabPanelFX2.Controls.Add(this.textBox2);
            this.tabPanelFX2.Controls.Add(this.label16);
            this.tabPanelFX2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX2.FillAlpha = 255;
            this.tabPanelFX2.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(244)))), ((int)(((byte)(255)))));
            this.tabPanelFX2.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX2.Icon")));
            this.tabPanelFX2.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX2.Name = "tabPanelFX2";
            this.tabPanelFX2.Padding = new System.Windows.Forms.Padding(10, 30, 10, 0);
            this.tabPanelFX2.ShowBottomBorder = true;
            this.tabPanelFX2.Size = new System.Drawing.Size(734, 427);
            this.tabPanelFX2.TabIndex = 15;
            this.tabPanelFX2.Title = "Backup Server Password";
            this.tabPanelFX2.TitleBarHeight = 20;
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Dock = System.Windows.Forms.DockStyle.Top;
            this.label6.Location = new System.Drawing.Point(10, 150);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(714, 36);
            this.label6.TabIndex = 13;
            this.label6.Text = "Passwords are case-sensitive and must be between 8 and 32 characters long.";
            // 
            // label8
            // 
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.Location = new System.Drawing.Point(14, 225);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(143, 22);
            this.label8.TabIndex = 10;
            this.label8.Text = "Password:";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(168, 222);
            this.textBox1.MaxLength = 32;
            this.textBox1.Name = "textBox1";
            this.textBox1.PasswordChar = '*';
            this.textBox1.Size = new System.Drawing.Size(482, 20);
            this.textBox1.TabIndex = 9;
            // 
            // label9
            // 
            this.label9.BackColor = System.Drawing.Color.Transparent;
            this.label9.Dock = System.Windows.Forms.DockStyle.Top;
            this.label9.Location = new System.Drawing.Point(10, 81);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(714, 69);
            this.label9.TabIndex = 8;
            this.label9.Text = "This password must be entered when browsing the entire backup set from a remote m" +
    "achine using Network Explorer.";
            // 
            // label10
            // 
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.Location = new System.Drawing.Point(14, 327);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(650, 47);
            this.label10.TabIndex = 14;
            this.label10.Text = "It is recommended that you use the same password for all backup servers on your n" +
    "etwork.";
            // 
            // label11
            // 
            this.label11.BackColor = System.Drawing.Color.Transparent;
            this.label11.Location = new System.Drawing.Point(14, 272);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(146, 23);
            this.label11.TabIndex = 12;
            this.label11.Text = "Confirm Password:";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(168, 269);
            this.textBox2.MaxLength = 32;
            this.textBox2.Name = "textBox2";
            this.textBox2.PasswordChar = '*';
            this.textBox2.Size = new System.Drawing.Size(482, 20);
            this.textBox2.TabIndex = 11;
            // 
            // label16
            // 
            this.label16.BackColor = System.Drawing.Color.Transparent;
            this.label16.Dock = System.Windows.Forms.DockStyle.Top;
            this.label16.Location = new System.Drawing.Point(10, 30);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(714, 51);
            this.label16.TabIndex = 7;
            this.label16.Text = "Each backup server must be configured with an appropriate password.";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.tabPanelFX3);
            this.tabPage4.Location = new System.Drawing.Point(4, 25);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(734, 427);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "License Key";
            // 
            // tabPanelFX3
            // 
            this.tabPanelFX3.Body = "";
            this.tabPanelFX3.BodyBorderWidth = 16;
            this.tabPanelFX3.BorderAlpha = 200;
            this.tabPanelFX3.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(53)))), ((int)(((byte)(145)))), ((int)(((byte)(255)))));
            this.tabPanelFX3.BorderWidth = 1;
            this.tabPanelFX3.Controls.Add(this.label17);
            this.tabPanelFX3.Controls.Add(this.label18);
            this.tabPanelFX3.Controls.Add(this.label19);
            this.tabPanelFX3.Controls.Add(this.textBox3);
            this.tabPanelFX3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX3.FillAlpha = 255;
            this.tabPanelFX3.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(244)))), ((int)(((byte)(255)))));
            this.tabPanelFX3.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX3.Icon")));
            this.tabPanelFX3.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX3.Name = "tabPanelFX3";
            this.tabPanelFX3.Padding = new System.Windows.Forms.Padding(10, 30, 10, 5);
            this.tabPanelFX3.ShowBottomBorder = true;
            this.tabPanelFX3.Size = new System.Drawing.Size(734, 427);
            this.tabPanelFX3.TabIndex = 12;
            this.tabPanelFX3.Title = "Backup Server License Key";
            this.tabPanelFX3.TitleBarHeight = 20;
            // 
            // label17
            // 
            this.label17.BackColor = System.Drawing.Color.Transparent;
            this.label17.Location = new System.Drawing.Point(15, 179);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(112, 22);
            this.label17.TabIndex = 11;
            this.label17.Text = "License Key:";
            // 
            // label18
            // 
            this.label18.BackColor = System.Drawing.Color.Transparent;
            this.label18.Dock = System.Windows.Forms.DockStyle.Top;
            this.label18.Location = new System.Drawing.Point(10, 77);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(714, 45);
            this.label18.TabIndex = 2;
            this.label18.Text = "Type the new license key carefully.  If you enter an invalid key the server servi" +
    "ce will not start (check the NT event log for more details).";
            // 
            // label19
            // 
            this.label19.BackColor = System.Drawing.Color.Transparent;
            this.label19.Dock = System.Windows.Forms.DockStyle.Top;
            this.label19.Location = new System.Drawing.Point(10, 30);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(714, 47);
            this.label19.TabIndex = 2;
            this.label19.Text = "If you need to update your license key, enter the new key in the box below then" +
    " press OK.";
            // 
            // textBox3
            // 
            this.textBox3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBox3.Location = new System.Drawing.Point(134, 175);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(392, 20);
            this.textBox3.TabIndex = 3;
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.tabPanelFX4);
            this.tabPage5.Location = new System.Drawing.Point(4, 25);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(734, 427);
            this.tabPage5.TabIndex = 1;
            this.tabPage5.Text = "About";
            this.tabPage5.Visible = false;
            // 
            // tabPanelFX4
            // 
            this.tabPanelFX4.Body = "";
            this.tabPanelFX4.BodyBorderWidth = 16;
            this.tabPanelFX4.BorderAlpha = 200;
            this.tabPanelFX4.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(53)))), ((int)(((byte)(145)))), ((int)(((byte)(255)))));
            this.tabPanelFX4.BorderWidth = 1;
            this.tabPanelFX4.Controls.Add(this.label20);
            this.tabPanelFX4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanelFX4.FillAlpha = 255;
            this.tabPanelFX4.FillColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(244)))), ((int)(((byte)(255)))));
            this.tabPanelFX4.Icon = ((System.Drawing.Bitmap)(resources.GetObject("tabPanelFX4.Icon")));
            this.tabPanelFX4.Location = new System.Drawing.Point(0, 0);
            this.tabPanelFX4.Name = "tabPanelFX4";
            this.tabPanelFX4.Padding = new System.Windows.Forms.Padding(10, 30, 10, 3);
            this.tabPanelFX4.ShowBottomBorder = true;
            this.tabPanelFX4.Size = new System.Drawing.Size(734, 427);
            this.tabPanelFX4.TabIndex = 2;
            this.tabPanelFX4.Title = "LANBak 3.2";
            this.tabPanelFX4.TitleBarHeight = 20;
            // 
            // label20
            // 
            this.label20.BackColor = System.Drawing.Color.Transparent;
            this.label20.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label20.Location = new System.Drawing.Point(10, 30);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(714, 394);
            this.label20.TabIndex = 1;
            this.label20.Text = "LANBak Server Manager 3.0";
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.label21);
            this.tabPage6.Controls.Add(this.textBox4);
            this.tabPage6.Controls.Add(this.radButton2);
            this.tabPage6.Location = new System.Drawing.Point(4, 25);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(734, 427);
            this.tabPage6.TabIndex = 4;
            this.tabPage6.Text = "tabPage1";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // label21
            // 
            this.label21.BackColor = System.Drawing.Color.Transparent;
            this.label21.Location = new System.Drawing.Point(10, 21);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(128, 22);
            this.label21.TabIndex = 12;
            this.label21.Text = "Certificate Name :";
            // 
            // textBox4
            // 
            this.textBox4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBox4.Location = new System.Drawing.Point(144, 21);
            this.textBox4.Name = "textBox4";
            this.textBox4.ReadOnly = true;
            this.textBox4.Size = new System.Drawing.Size(336, 20);
            this.textBox4.TabIndex = 11;
            // 
            // radButton2
            // 
            this.radButton2.Location = new System.Drawing.Point(516, 21);
            this.radButton2.Name = "radButton2";
            this.radButton2.Size = new System.Drawing.Size(167, 35);
            this.radButton2.TabIndex = 10;
            this.radButton2.TabStop = false;
            this.radButton2.Text = "Generate SSL Certificate";
            // 
            // openCertFileDialog1
            // 
            this.openCertFileDialog1.DefaultExt = "cer";
            this.openCertFileDialog1.Filter = "Cert Files|*.cer;*.pfx";
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.ClientSize = new System.Drawing.Size(645, 450);
            this.Controls.Add(this.panelMiddle);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panelTop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(653, 480);
            this.Name = "Form1";
            // 
            // 
            // 
            this.RootElement.ApplyShapeToControl = true;
            this.Text = "TelroLin ObnoTra Server Manager";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.panelTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonStop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonStart)).EndInit();
            this.panelMiddle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radPageView)).EndInit();
            this.radPageView.ResumeLayout(false);
            this.radPageViewPageServerPolicy.ResumeLayout(false);
            this.radPageViewPagePassword.ResumeLayout(false);
            this.tabPanelFX1.ResumeLayout(false);
            this.tabPanelFX1.PerformLayout();
            this.radPageViewPageLicenseKey.ResumeLayout(false);
            this.tabPanelFXLicenseKey.ResumeLayout(false);
            this.tabPanelFXLicenseKey.PerformLayout();
            this.radPageViewPageSSL.ResumeLayout(false);
            this.tabPanelFXSSL.ResumeLayout(false);
            this.tabPanelFXSSL.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxCertGen)).EndInit();
            this.radGroupBoxCertGen.ResumeLayout(false);
            this.radGroupBoxCertGen.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonGenerateCert)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonUseCertFromStore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonUseCertFromFile)).EndInit();
            this.radPageViewPageNAS.ResumeLayout(false);
            this.tabPanelFX5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxNAS)).EndInit();
            this.radGroupBoxNAS.ResumeLayout(false);
            this.radGroupBoxNAS.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NASTestradButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NASDriveLetterradDropDownList)).EndInit();
            this.radPageViewPageLogging.ResumeLayout(false);
            this.tabPanelFXLogging.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radGroupBoxLoggingOptions)).EndInit();
            this.radGroupBoxLoggingOptions.ResumeLayout(false);
            this.radGroupBoxLoggingOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButtonOpenLoggingFolder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListLoggingMode)).EndInit();
            this.radPageViewPageAbout.ResumeLayout(false);
            this.tabPanelFXAbout.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPanelFX2.ResumeLayout(false);
            this.tabPanelFX2.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPanelFX3.ResumeLayout(false);
            this.tabPanelFX3.PerformLayout();
            this.tabPage5.ResumeLayout(false);
            this.tabPanelFX4.ResumeLayout(false);
            this.tabPage6.ResumeLayout(false);
            this.tabPage6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radButton2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
            // Run blocks until the form closes or Application.Exit is called. The STA attribute on
            // Main is needed by Windows Forms and by the file and certificate dialogs.
            System.Windows.Forms.Application.Run(new Form1());
        }

        /// <summary>
        /// Reads the registry, builds the About text, loads or creates the policy, fills the NAS
        /// page and then shows the service status. The order matters, because the About text needs
        /// the keys read from the registry.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {

            // Becomes true after a successful Load, or after a default policy has been created and
            // saved.
            bool bLoadSuccess = false;

            // The return value is ignored. On failure the method itself has disabled OK, Start and
            // Stop. It also fills LicenseKeyTB and _productKey, which are used just below.
            InitFromRegistry();
            // Selects the saved logging mode and records it in _oldLoggingMode, so LoggingChanged
            // has something to compare with.
            InitLoggingFromRegistry();

            try
            {
                labelAbout1.Text = _description;
                // Empty when the ProductKey value is missing.
                labelAbout1.Text += "\r\n\r\nProduct Key: " + _productKey;
                // Shows the key text that InitFromRegistry placed in the box, already upper-cased.
                labelAbout1.Text += "\r\n\r\nLicense Key: " + LicenseKeyTB.Text;
                // The build number comes from the assembly's product version.
                labelAbout1.Text += "\r\n\r\nBuild: " + Application.ProductVersion.ToString();
                labelAbout1.Text += ".\r\n\r\nCopyright (C) 2002-2013 TelroLin Software Limited.\r\n\r\nAll rights reserved.";
                labelAbout1.Text += "\r\n\r\nWarning: This software is protected by international copyright laws and treaties. Unauthorized reproduction, distribution or reverse engineering of this product may result in civil or criminal penalties.";
 
                // Load failure is handled below by offering to create a default policy. Declining,
                // or a failed create, closes the application.
                m_spm.Load();
                bLoadSuccess = true;
            }
            catch (Exception ex)
            {
                // A Load failure is only logged here. The user is asked about it below.
                _log.LogException(ex);
            }

            if (bLoadSuccess == false)
            {
                string sMsg;
                // The message differs between a policy file that exists but cannot be read and one
                // that is missing.
                if (File.Exists(this.m_spm.PolicyPathname))
                {
                    sMsg = "There appears to be a problem with the " + Application.ProductName + " server policy on this computer.\r\n\r\nDo you wish to create a new default policy?";
                }
                else
                {
                    sMsg = "No existing policy has been found on this " + Application.ProductName + " server.\r\n\r\nDo you wish to create a new default policy?";
                }
                // Yes tries to create a default policy. No falls through to the failure message
                // and exit.
                DialogResult createInvalidPolicy = Telerik.WinControls.RadMessageBox.Show(this, sMsg, "Server Policy", MessageBoxButtons.YesNo);
                if (createInvalidPolicy == DialogResult.Yes)
                {
                    try
                    {
                        // The default policy is saved at once, so a policy file exists even if the
                        // user later cancels.
                        m_spm.CreateDefaultPolicy();
                        m_spm.Save();
                        bLoadSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        // A failed create leaves bLoadSuccess false, so the failure message and
                        // exit follow.
                        _log.LogException(ex);
                    }
                }
            }

            if (bLoadSuccess == false)
            {
                Telerik.WinControls.RadMessageBox.Show(this, "Unable to load the local " + Application.ProductName + " server policy for this computer.", "Invalid Server Policy", MessageBoxButtons.OK);
                // Exit is requested from inside Load. The code below still runs during this
                // handler.
                Application.Exit();
            }
            else
            {
                // The grid edits this property bag directly. CommitPropertyChanges later moves the
                // edits into the policy.
                PropertyBag ppb = m_spm.GetPropertyBag();
                ArrayList bagCollection = new ArrayList();
                bagCollection.Add(ppb);

                ppb.OwnerWindow = this.propertyGridPolicy;
                this.propertyGridPolicy.SelectedObject = ppb;
                // Selecting the first grid item makes its help text visible at once.
                SelectTopGridItem(this.propertyGridPolicy);
            }

            // Initialise NAS

            if(_nas.iNASMode > 0)
            {
                // Setting Checked raises CheckedChanged only when the value really changes. The
                // designer leaves this box unchecked, so only true raises it.
                NASEnableCheckBox.Checked = true;
            }
            else
            {
                NASEnableCheckBox.Checked = false;
            }

           // The designer leaves this box checked, so only setting it to false raises its handler.
           if(_nas.iNASUseCredentials > 0)
            {
                NASUseCredentialsCheckBox.Checked = true;
            }
            else
            {
                NASUseCredentialsCheckBox.Checked = false;
            }

            // Stored NAS credentials are encrypted, and they are decrypted only to fill the boxes.
            // Empty or blank values clear the boxes instead.
            if(_nas.sEncryptedNASSharePassword.Trim().Length > 0)
            {
                // A new encrypter is used for each value, so the password and the username never
                // share state.
                CYDARIAEncrypt.CYDARIAStringEncrypt _myStringEncrypt;
                _myStringEncrypt = new CYDARIAEncrypt.CYDARIAStringEncrypt();
                _myStringEncrypt.EncryptedText = _nas.sEncryptedNASSharePassword;
                _myStringEncrypt.Decrypt();
                // PlainText holds the result after Decrypt, and it becomes the visible password.
                NASPasswordTextBox.Text = _myStringEncrypt.PlainText;
            }
            else
            {
                NASPasswordTextBox.Text = "";
            }

            // The username is decrypted the same way as the password.
            if (_nas.sEncryptedNASShareUsername.Trim().Length > 0)
            {
                CYDARIAEncrypt.CYDARIAStringEncrypt _myStringEncrypt;
                _myStringEncrypt = new CYDARIAEncrypt.CYDARIAStringEncrypt();
                _myStringEncrypt.EncryptedText = _nas.sEncryptedNASShareUsername;
                _myStringEncrypt.Decrypt();
                NASUsernameTextBox.Text = _myStringEncrypt.PlainText;
            }
            else
            {
                NASUsernameTextBox.Text = "";
            }

             // A blank stored share leaves the designer placeholder in the box.
             if(_nas.sNASShareUNC.Trim().Length > 0)
             {
                // The stored share is shown as saved, without trimming.
                NASShareUNCTextBox.Text = _nas.sNASShareUNC;
             }
	
             // Letters that no current drive uses, in alphabetical order.
             List<string> listFreeDriveLetters= FindAllAvailableDriveLetters();
             
             // Only the first character of the stored value is used, so "X" and "X:" select the
             // same item.
             if(_nas.sNASDriveLetter.Length > 0)
             {
                // The saved drive letter may already be in use, for example when the share is
                // still mapped, so it would be missing from the free list. It is added back so the
                // saved choice can still be shown and selected.
                if(listFreeDriveLetters.Contains(_nas.sNASDriveLetter.Substring(0,1).ToUpper()))
                {
                    NASDriveLetterradDropDownList.DataSource = listFreeDriveLetters;
                }
                else
                {
                    // The saved letter is appended at the end, so it appears after the free
                    // letters and out of alphabetical order.
                    listFreeDriveLetters.Add(_nas.sNASDriveLetter.Substring(0,1).ToUpper());
                    NASDriveLetterradDropDownList.DataSource = listFreeDriveLetters;
                }
                // Items only exist after DataSource is set, so the saved letter is selected after
                // binding. The comparison uses only the first character, upper-cased, so a stored
                // "x:" matches the item "X".
                foreach (Telerik.WinControls.UI.RadListDataItem listItem in NASDriveLetterradDropDownList.Items)
                {
                    // Item texts are single upper-case letters, so a stored "x:" becomes "X"
                    // before the comparison.
                    if(listItem.Text == _nas.sNASDriveLetter.Substring(0,1).ToUpper())
                    {
                        listItem.Selected = true;
                    }
                }
             }
             else
             {
                // With no saved letter, the drop-down shows only the free letters.
                NASDriveLetterradDropDownList.DataSource = listFreeDriveLetters;
             }

            // Setting the NAS checkboxes, text boxes and drop-down above raises their change
            // handlers, each of which marks NAS as changed. Clearing the flag here means loading
            // alone does not count as an edit.
            _nasChanged = false;
            // Needed even when no checkbox handler ran, because handlers fire only on real
            // changes, while the controls' enabled states must always match the loaded settings.
            UpdateNASControlsState();

            // Shows the service state and sets the Start and Stop buttons to match it.
            UpdateServiceStatus();
        }

        /// <summary>
        /// Walks up from the grid's current selection to the list of top-level items and selects
        /// the first one. It relies on the grid having a selected item after SelectedObject was
        /// set.
        /// </summary>
        private void SelectTopGridItem(PropertyGrid propertyGrid)
        {
            GridItem selectedItem = propertyGrid.SelectedGridItem;
            // The first property sits directly under the parent in alphabetical view. In
            // categorized view it is one level deeper, under the first category.
            if (propertyGrid.PropertySort == PropertySort.Alphabetical)
            {
                GridItem arrayItem = selectedItem.Parent;
                foreach (GridItem item in arrayItem.GridItems)
                {
                    // Debug.WriteLine is compiled only into debug builds, so this loop writes
                    // nothing in release builds.
                    System.Diagnostics.Debug.WriteLine("Item in alpha view: " + item.Label);
                }
                // In alphabetical view the parent's first child is the first property by name.
                arrayItem.GridItems[0].Select();
            }
            else
            {
                // I'm assuming a different root (Misc) since PropertySort==PropertySort.CategorizedAlphabetical
                GridItem propertyCategoryItem = selectedItem.Parent.Parent;
                foreach (GridItem categoryItem in propertyCategoryItem.GridItems)
                {
                    foreach (GridItem item in categoryItem.GridItems)
                    {
                        System.Diagnostics.Debug.WriteLine("Item in category view: " + item.Label);
                    }
                }
                // In categorized view this selects the first property inside the first category.
                propertyCategoryItem.GridItems[0].GridItems[0].Select();
            }
        }

        private void StartButton_Click(object sender, System.EventArgs e)
        {
        }

        private void StopButton_Click(object sender, System.EventArgs e)
        {
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {

        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {

        }


        /// <summary>
        /// Exits the server manager, ensuring the policy is saved (if changed) and the server
        /// is restarted (if changed).
        /// </summary>
        /// <returns>True if it's OK to save the policy; otherwise false.</returns>
        private bool DoCancel()
        {
            try
            {
                // Moves pending grid edits into the policy, so Modified reflects them before the
                // test below.
                m_spm.CommitPropertyChanges();
                // Unlike OK, this test does not include SSL or logging changes, so those alone do
                // not lead to a prompt here.
                if ((m_spm.Modified == true) || (apwChanged == true) || _licenseKeyChanged || _nasChanged)
                {
                    // No exits without saving. Yes saves, and Cancel keeps the form open.
                    DialogResult result = Telerik.WinControls.RadMessageBox.Show(this, "Do you want to save this policy before exiting?", "Save Policy", MessageBoxButtons.YesNoCancel);
                    if (result == DialogResult.Yes)
                    {
                        if (!SavePolicy())
                        {
                            // A failed save keeps the manager open, so the user can correct the
                            // input that was rejected.
                            return false;
                        }
                        else
                        {
                            // After a good save, a stopped service prompts for a start, while a
                            // running one is restarted to pick up the new settings.
                            if (AreServicesRunning() == false)
                            {
                                // No exits with the service stopped. Cancel keeps the form open.
                                result = Telerik.WinControls.RadMessageBox.Show(this, "Start the " + Application.ProductName + " Backup Server now?", Application.ProductName + " Server Manager", MessageBoxButtons.YesNoCancel);
                                if (result == DialogResult.Yes)
                                {
                                    Cursor.Current = Cursors.WaitCursor;
                                    StartServices();
                                }
                                else if (result == DialogResult.Cancel)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                Cursor.Current = Cursors.WaitCursor;
                                // Restart errors are shown inside RestartServices, so exiting
                                // still goes ahead.
                                RestartServices();
                            }
                        }
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from a save or start is shown, and exiting still goes ahead because
                // true is returned below.
                Cursor.Current = Cursors.Default;
                Telerik.WinControls.RadMessageBox.Show(this, ex.Message, Application.ProductName + " Server Manager", MessageBoxButtons.OK);
            }
            finally
            {
                // Runs on every path, including the early returns, so the wait cursor is always
                // reset.
                Cursor.Current = Cursors.Default;
            }
            return true;
        }

        /// <summary>
        /// Commits the changes to the server policy.
        /// </summary>
        /// <returns>True if the save was successful (or cancel not chosen); otherwise false.</returns>
        private bool SavePolicy()
        {
            // Registry values, including the new password hash and NAS settings, are written
            // before the backup drive is checked. If that check fails, those registry writes
            // remain even though the policy is not saved.
            if (!UpdateRegistry())
            {
                // UpdateRegistry has already shown its own message and switched page when needed.
                return false;
            }

            //  Verify the DDS Backup Store
            if (NASEnableCheckBox.Checked == false)
            {
                //  NAS volume not enabled.
                string szDataPath = m_spm.GetStringValue("DataPath");

                // Filled by VerifyBackupDrive when the drive is refused, then shown as is.
                string szErrorMsg = "";
                if (!VerifyBackupDrive(szDataPath, ref szErrorMsg))
                {
                    // When NAS is enabled this check is skipped, so the data path's drive is not
                    // tested.
                    Telerik.WinControls.RadMessageBox.Show(this, szErrorMsg);
                    return false;
                }
            }

            // The policy file is written only when the property grid reported a change.
            if (m_spm.Modified)
            {
                // Unchanged policy values are not rewritten, while registry settings have already
                // been handled above.
                m_spm.Save();
            }

            // True means the registry and, if needed, the policy file are written, so callers may
            // start or restart the service.
            return true;
        }

        /// <summary>
        /// Checks to see if the SSL certificate has been intialized and is valid.  If not there and SSL mode is enabled then
        /// an error will be thrown.
        /// </summary>
        private void CheckSSLStatus()
        {
            //  We want to ensure the server service has the neccessary SSL certificate to start..
            if (_mustUseSSL == true)
            {
                // SSLSet counts as true when either a certificate path or name, or a GUID, is
                // stored. Starting is refused only when both are empty and UseSSL is not false.
                if (SSLSet == false)
                {
                    // The SSL page is selected before throwing, so it is in view when the caller
                    // shows the message.
                    this.radPageView.SelectedPage = radPageViewPageSSL;
                    throw new Exception("Unable to start server service - SSL certificate must be defined.");
                }
            }
        }

        /// <summary>
        /// Sets the status label, the Start and Stop buttons and the status bullet from the
        /// service's current state.
        /// </summary>
        private void UpdateServiceStatus()
        {
            // Set to one of two embedded bullet images on every path before the bitmap is loaded.
            string resource = null;
            try
            {
                // Throws when the service is not installed, which leads to the catch below.
                _serviceController.Refresh();
                // CanStop is used as the "running" test, so a service in a pending state that
                // cannot yet accept a stop is shown as stopped.
                m_ServerStatusLabel.Text = _serviceController.CanStop ? "Service Status: Started." : "Service Status: Stopped.";
                if (_serviceController.CanStop)
                {
                    // A running service can only be stopped.
                    radButtonStart.Enabled = false;
                    radButtonStop.Enabled = true;
                    resource = "LBServerManager.bullet_ball_green.png";
                }
                else
                {
                    radButtonStart.Enabled = true;
                    radButtonStop.Enabled = false;
                    resource = "LBServerManager.bullet_ball_red.png";
                }                
            }
            catch (Exception ex)
            {
                _log.LogException(ex);
                // OK is disabled as well, so no settings can be saved while the service cannot be
                // found.
                radButtonStart.Enabled = false;
                radButtonStop.Enabled = false;
                radButtonOK.Enabled = false;
                resource = "LBServerManager.bullet_ball_red.png";
                // The message names the service that was looked up, including any instance suffix.
                m_ServerStatusLabel.Text = "Error: Service Not Installed - " + _ServiceName;
            }

            // The resource name is always set on both paths above, so a bitmap is loaded in either
            // case.
            System.IO.Stream s = this.GetType().Assembly.GetManifestResourceStream(resource);
            // Manifest resource names are the default namespace followed by the file name, which
            // matches the "LBServerManager." prefix.
            System.Drawing.Bitmap bm = new Bitmap(s);
            this.pictureBoxStatus.Image = bm;
        }

        /// <summary>
        /// Uses the same CanStop test as the status display, after a fresh Refresh.
        /// </summary>
        private bool AreServicesRunning()
        {
            _serviceController.Refresh();
            return _serviceController.CanStop;
        }

        /// <summary>
        /// Starts the service and blocks the UI thread until it can be stopped, or until the time
        /// limit is reached.
        /// </summary>
        private void StartServices()
        {
            
            // The SSL check comes before any start attempt, and it throws. Callers show the
            // message, and the SSL page has already been selected.
            CheckSSLStatus();       //  Will throw if SSL state invalid.

            // The loop polls once a second, so the start waits about 60 seconds before reporting
            // failure.
            int timeout = 60;
            // Refresh is required so that CanStop reflects the service's real state.
            _serviceController.Refresh();
            // An already running service is left alone, and only the status display is refreshed.
            if (!_serviceController.CanStop)
            {
                m_ServerStatusLabel.Text = "Service Status: Starting...";
                // Update forces the label to repaint now, because the UI thread is blocked by the
                // polling loop that follows.
                m_ServerStatusLabel.Update();
                // Start only sends the request and returns. The loop below waits for the service
                // to come up.
                _serviceController.Start();
                while (!_serviceController.CanStop)
                {
                    // timeout starts at 60 and is decremented before each sleep, so the exception
                    // comes on the 60th pass, after 59 one-second waits.
                    if (--timeout == 0)
                    {
                        // Refreshes the display before throwing, so it shows the real state
                        // instead of "Starting...".
                        UpdateServiceStatus();
                        throw new Exception("The Server Service Failed to Start.  Check the Event Log for more information.");
                    }
                    Thread.Sleep(1000);
                    _serviceController.Refresh();
                }
            }
            // Reached after a successful start, or when the service was already running.
            UpdateServiceStatus();
        }

        private void StopServices()
        {
            // The stop request is sent only when the service reports it can be stopped.
            _serviceController.Refresh();
            if (_serviceController.CanStop)
            {
                m_ServerStatusLabel.Text = "Service Status: Stopping...";
                m_ServerStatusLabel.Update();
                // Stop only sends the request. The loop waits for the service to finish stopping.
                _serviceController.Stop();
                // Stopping has no time limit. The UI thread waits until the service can no longer
                // be stopped.
                while (_serviceController.CanStop)
                {
                    Thread.Sleep(1000);
                    _serviceController.Refresh();
                }
            }
            // Runs whether or not a stop was needed.
            UpdateServiceStatus();
        }

        /// <summary>
        /// Used after saving while the service runs. Errors are logged and shown here rather than
        /// thrown, so callers such as OK still go on to exit.
        /// </summary>
        private void RestartServices()
        {
            try
            {
                // A restart stops the service first, so that the new registry and policy values
                // are read when it starts again.
                StopServices();
                StartServices();
            }
            catch (Exception ex)
            {
                // A failed start during a restart, for example a missing certificate or the time
                // limit, ends here.
                _log.LogException(ex);
                Telerik.WinControls.RadMessageBox.Show(this, ex.Message, Application.ProductName + " Server Manager - Service Restart", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Every close of the form comes here, including the title-bar close button.
        /// </summary>
        private void Form1_Closing(object sender, CancelEventArgs e)
        {
            // Returning false from DoCancel cancels the close, which keeps the form open after a
            // failed save or a Cancel answer.
            e.Cancel = !DoCancel();
        }

        /// <summary>
        /// Only the first password box is wired to this handler. The confirm box is compared only
        /// at save time.
        /// </summary>
        private void PasswordTB_TextChanged(Object sender, System.EventArgs e)
        {
            apwChanged = true;
        }

        #region Registry Variables
        /// <summary>
        /// Read by CheckSSLStatus before a start.
        /// </summary>
        private bool SSLSet
        {
            get
            {
                // Any non-empty path or GUID counts as set. A whitespace-only value counts as set
                // as well.
                return (_x509CertificatePathName != "") || (_sslGuid != "");
            }
        }
        #endregion

        #region Registry routines
        /// <summary>
        /// Read the required information from the registry
        /// </summary>
        private bool InitFromRegistry()
        {
            //
            //  Read FROM the registry.
            //
            bool bResult = false;

            // A missing instance key makes OpenSubKey return null, the first GetValue then throws,
            // and the catch disables OK, Start and Stop.
            try
            {
                // The same key that the server's listener reads Port, NICAffinity and
                // X509CertificatePathName from.
                String szServerInstanceKey = ServerInstanceInfo.InstanceRegistryKey;
                bool bWritable = false;
                object resultObject = "";

                // Opened read-only, because this method only reads.
                RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, bWritable);

                //  Get/Init the License key
                resultObject = instanceKey.GetValue("LicenseKey");
                if (resultObject != null)
                {
                    // Upper-cased to match the box's upper-case character casing.
                    LicenseKeyTB.Text = resultObject.ToString().ToUpper();
                    // Assigning LicenseKeyTB.Text raises LicenseKeyTB_TextChanged, so the flag is
                    // cleared after loading to keep an unedited key from counting as a change.
                    _licenseKeyChanged = false;
                }

                resultObject = instanceKey.GetValue("ProductKey");
                if (resultObject != null)
                {
                    _productKey = resultObject.ToString().ToUpper();
                }

                resultObject = instanceKey.GetValue("CheckVolumeFormat");
                if (resultObject != null)
                {
                    // A DWORD converts to false only when it is 0. A string must be "True" or
                    // "False", and any other text throws, which skips every value read after this
                    // one.
                    _checkVolumeFormat = Convert.ToBoolean(resultObject);
                }

                resultObject = instanceKey.GetValue("UseSSL");
                if (resultObject != null)
                {
                    // Converted the same way as CheckVolumeFormat. Only an explicit false turns
                    // the SSL requirement off.
                    _mustUseSSL = Convert.ToBoolean(resultObject);
                }

                //  Get/Init the SSL
                resultObject = instanceKey.GetValue("SSLGuid");
                if (resultObject != null)
                {
                    // The "auto generated" label shows only for a non-blank GUID.
                    _sslGuid = resultObject.ToString();
                    if (_sslGuid.Trim().Length == 0)
                    {
                        AutoGeneratedLabel24.Visible = false;
                    }
                    else
                    {
                        AutoGeneratedLabel24.Visible = true;
                    }
                }

                resultObject = instanceKey.GetValue("X509CertificatePathName");
                if (resultObject != null)
                {
                    // Trimmed before it is stored, so SSLSet and the certificate box see the same
                    // text.
                    _x509CertificatePathName = resultObject.ToString().Trim();
                    CertNameTextBox.Text = _x509CertificatePathName;
                }

                resultObject = instanceKey.GetValue("X509CertificatePassword");
                if (resultObject != null)
                {
                    m_szX509CertificatePassword = resultObject.ToString();
                }

                resultObject = instanceKey.GetValue("APW");
                if (resultObject != null)
                {
                    // A stored APW of exactly 32 characters counts as an existing password, so the
                    // boxes show placeholders and no new hash is written unless the user types.
                    // Any other length, or a missing value, forces a password to be entered before
                    // saving.
                    apwChanged = (resultObject.ToString().Length != 32);
                }
                else
                {
                    // With no APW value, a password must be entered before any save succeeds.
                    apwChanged = true;
                }
                if (!apwChanged)
                {
                    // Setting Text raises PasswordTB_TextChanged, which sets apwChanged back to
                    // true, so it is cleared again on the next line.
                    PasswordTB.Text = ConfirmPasswordTB.Text = "********";
                    // Without this reset the placeholder text would be validated and hashed as if
                    // it were the real password.
                    apwChanged = false;
                }

                //////////////////////////////////////////////////////
                // NAS
                //////////////////////////////////////////////////////

                bool bReadOnly = false;

                // The NAS values are read from the same instance key that StoreNASSettings writes.
                _nas.GetFromRegistry(szServerInstanceKey, ref bReadOnly);

                
                resultObject = instanceKey.GetValue("FileSystemTypeCSV");
                if (resultObject != null)
                {
                    // The list is cleared first, so values read from the registry replace the
                    // defaults rather than adding to them.
                    _listFileSystems.Clear();
                    string sTemp = resultObject.ToString();
                    char[] charSeparators = new char[] { ',' };
                    // Empty entries are dropped, so "NTFS,,REFS" gives two names. Spaces are kept,
                    // so "NTFS, REFS" would give " REFS", which does not match.
                    string[] szTemp = sTemp.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                    // For example "NTFS,REFS" gives two accepted names.
                    _listFileSystems.AddRange(szTemp);
                }
                else
                {
                    _listFileSystems.Clear();
                    // When the value is missing, only NTFS is accepted.
                    _listFileSystems.Add("NTFS");
                }

                instanceKey.Close();

                // Reached only when every value was read without an exception.
                bResult = true;
            }
            catch
            {
                // These buttons stay disabled for the rest of the session, because nothing enables
                // them again except UpdateServiceStatus.
                radButtonOK.Enabled = false;
                radButtonStart.Enabled = false;
                radButtonStop.Enabled = false;
            }

            return bResult;
        }

        /// <summary>
        /// Read the required information from the registry
        /// </summary>
        private bool InitLoggingFromRegistry()
        {
            //
            //  Read FROM the registry.
            //
            bool bResult = false;

            try
            {
                // Logging settings live under their own key, separate from the instance key.
                string szServerInstanceKey = "Software\\TelroLin Software\\ObnoTra\\Logging";
                
                object resultObject = "";

                // A missing logging key leads to the catch, so the designer default of "Normal"
                // stays selected and _oldLoggingMode stays empty.
                RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, false);

                // A missing LoggingMode value leaves both the selection and _oldLoggingMode
                // unchanged.
                resultObject = instanceKey.GetValue("LoggingMode");
                if (resultObject != null)
                {
                    _oldLoggingMode = resultObject.ToString();
                    foreach (Telerik.WinControls.UI.RadListDataItem listItem in radDropDownListLoggingMode.Items)
                    {
                        // The match ignores case. A stored "Debug" matches no item, so "Normal"
                        // stays selected while _oldLoggingMode holds "Debug", and LoggingChanged
                        // reports a change.
                        if(string.Compare(listItem.Text, _oldLoggingMode, true) == 0)
                        {
                            listItem.Selected = true;
                            // SelectedItem is set explicitly, so LoggingChanged reads the stored
                            // choice.
                            radDropDownListLoggingMode.SelectedItem = listItem;
                            break;
                        }
                    }
                }
                
                instanceKey.Close();

                // Only a successful read of the key returns true.
                bResult = true;
            }
            catch
            {
            }

            return bResult;
        }

       /// <summary>
       /// Compares the selected mode with _oldLoggingMode, ignoring case. "normal" against "Normal"
       /// is no change. An empty _oldLoggingMode against "Normal" is a change, so the first save
       /// writes the logging key.
       /// </summary>
       private bool LoggingChanged
        {
            get
            {
                bool retVal = true;

                try
                {
                    // A missing selection makes SelectedItem null, and the catch then treats that
                    // as a change.
                    retVal = (string.Compare(radDropDownListLoggingMode.SelectedItem.Text, _oldLoggingMode, true) == 0) ? false : true;
                }
                catch (Exception)
                {
                    retVal = true;
                }
                return retVal;
            }
        }
 

        /// <summary>
        /// Validates the license key and the password, then writes the license key, the password
        /// hash, the logging mode and the NAS values. Returning false means a message was shown and
        /// nothing was written.
        /// </summary>
        private bool UpdateRegistry()
        {
            // The licence key must be exactly 39 characters, and this is checked on every save,
            // even when the key was not edited.
            if (LicenseKeyTB.Text.Length != 39)
            {
                // The box forces upper case, so only the length is checked here.
                Telerik.WinControls.RadMessageBox.Show(this, "The product license key must be 39 characters long");
                return false;
            }

            // The password rules are applied only when the password boxes were edited. A stored
            // hash is never checked again.
            if (apwChanged == true)
            {
                // The checks run in order and stop at the first failure. Each failure shows the
                // password page.
                if (PasswordTB.Text.Length == 0)
                {
                    Telerik.WinControls.RadMessageBox.Show(this, "You must set and administrator password for this " + Application.ProductName + " Server.");
                    this.radPageView.SelectedPage = radPageViewPagePassword;
                    return false;
                }
                // MaxLength 32 on the box keeps passwords within the upper limit, so only the
                // minimum is checked here.
                if (PasswordTB.Text.Length < 8)
                {
                    Telerik.WinControls.RadMessageBox.Show(this, "The supplied administrator password must be at least 8 characters long.");
                    this.radPageView.SelectedPage = radPageViewPagePassword;
                    return false;
                }
                // The comparison is case-sensitive, which matches the rule shown on the page.
                if (PasswordTB.Text != ConfirmPasswordTB.Text)
                {
                    Telerik.WinControls.RadMessageBox.Show(this, "The administrator passwords do not match.");
                    this.radPageView.SelectedPage = radPageViewPagePassword;
                    return false;
                }

                // The check is case-insensitive, so "PassWord123" is rejected as well.
                if (PasswordTB.Text.ToLower().IndexOf("password") != -1)
                {
                    Telerik.WinControls.RadMessageBox.Show(this, "Password cannot contain the word 'password'.");
                    this.radPageView.SelectedPage = radPageViewPagePassword;
                    return false;
                }
            }

            // The same instance key that InitFromRegistry read from, now opened for writing.
            String szServerInstanceKey = ServerInstanceInfo.InstanceRegistryKey;
            bool bWritable = true;

            // OpenSubKey returns null when the instance key is missing. Nothing here creates the
            // instance key, unlike the logging key below.
            RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, bWritable);
            
            // An unchanged key is not rewritten, even though its length was checked above.
            if (_licenseKeyChanged == true)
            {
                instanceKey.SetValue("LicenseKey", LicenseKeyTB.Text);
            }


            if (apwChanged == true)
            {
                //  Create a crpytic password 
                StringBuilder keyString = new System.Text.StringBuilder();

                // Hashes the typed password. The APW value is written from the hash text, not from
                // the password.
                CHServices.CHGenerator _salter = new CHGenerator();

                // The password is turned into bytes as ASCII, so characters outside ASCII do not
                // keep their own values in the hash. Changing the encoding would change the stored
                // hash for those passwords.
                byte[] bUTF8PWD = System.Text.Encoding.ASCII.GetBytes(PasswordTB.Text);
                // The hash output is six 32-bit words, and ConvertHashToString writes it as the
                // text kept in the APW value.
                uint[] pdwHashValue = new uint[6];
                _salter.GenerateCryptohash(bUTF8PWD, pdwHashValue);
                _salter.ConvertHashToString(pdwHashValue, keyString, false);

                string szTemp = keyString.ToString();
                // InitFromRegistry later treats a stored APW of exactly 32 characters as an
                // existing password.
                instanceKey.SetValue("APW", szTemp);

                // Cleared so a second save without typing does not hash the same text again.
                apwChanged = false;
            }

            // Closed before the logging and NAS writes, which open keys of their own.
            instanceKey.Close();

            //  Logging
            if (this.LoggingChanged == true)
            {
                // The logging mode is written only when it differs from the one last read or
                // written.
                UpdateLoggingSettings();
            }

            // StoreNASSettings returns at once unless a NAS control was edited.
            StoreNASSettings();
          
            // Reached only after validation. Registry write failures throw to the caller instead
            // of returning false.
            return true;
        }

        /// <summary>
        /// Update the registry with new logging settings.
        /// </summary>
        private void UpdateLoggingSettings()
        {
            RegistryKey instanceKey = null;

            try
            {
                string szServerInstanceKey = "Software\\TelroLin Software\\ObnoTra\\Logging";
                // Opened writable, because the mode is written below.
                instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, true);

                // The logging key is created when it is absent, so the first save works on a
                // machine that has never had logging configured.
                if (instanceKey == null)
                {
                    // CreateSubKey creates every missing key along the path.
                    instanceKey = Registry.LocalMachine.CreateSubKey(szServerInstanceKey);
                }

                // The item text, such as "Verbose", is stored as is, which is the form
                // InitLoggingFromRegistry matches against.
                instanceKey.SetValue("LoggingMode", radDropDownListLoggingMode.SelectedItem.Text);
                // The stored mode is remembered so that LoggingChanged reports false until the
                // selection changes again.
                _oldLoggingMode = radDropDownListLoggingMode.SelectedItem.Text;
            }
            catch (Exception ex)
            {
                // Errors go to the caller. UpdateRegistry lets them reach the button handler,
                // which shows the message.
                throw ex;
            }
            finally
            {
                // The key is closed whether or not the write succeeded.
                if (instanceKey != null)
                {
                    instanceKey.Close();
                }
            }
        }
        #endregion //Registry

        #region RadButtonClickMethods
        
        /// <summary>
        /// Also raised when InitFromRegistry fills the box, which is why that method clears the
        /// flag afterwards.
        /// </summary>
        private void LicenseKeyTB_TextChanged(object sender, EventArgs e)
        {
            _licenseKeyChanged = true;
        }

        /// <summary>
        /// Saves pending changes, if any, and then starts the service. Failures are logged and
        /// shown in a message box.
        /// </summary>
        private void radButtonStart_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Moves the grid edits into the policy, so Modified is up to date for the test
                // below.
                m_spm.CommitPropertyChanges();
                // NAS and SSL changes are not part of this test, so on their own they do not
                // trigger a save before starting.
                if ((m_spm.Modified == true) || (apwChanged == true) || (_licenseKeyChanged == true) || LoggingChanged)
                {
                    // A refused save stops the start, and SavePolicy has already told the user
                    // why.
                    if (!SavePolicy())
                    {
                        return;
                    }
                }

                // Throws when no certificate is set while SSL is required, or when the service
                // does not come up in time.
                StartServices();
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                _log.LogException(ex);
                Telerik.WinControls.RadMessageBox.Show(this, ex.Message, "Server Manager - Service Start", MessageBoxButtons.OK);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Stops the service without saving anything.
        /// </summary>
        private void radButtonStop_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Blocks until the service has stopped.
                StopServices();
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                _log.LogException(ex);
                Telerik.WinControls.RadMessageBox.Show(this, ex.Message, "Server Manager - Service Stop", MessageBoxButtons.OK);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

        }

        /// <summary>
        /// Saves any change, starts or restarts the service, and exits. Validation failures and
        /// Cancel keep the form open.
        /// </summary>
        private void radButtonOK_Click(object sender, EventArgs e)
        {
            // Cleared only by an exception. Early returns leave it true but skip the exit.
            bool allOK = true;
            try
            {
                // Must run before Modified is read, or grid edits would be missed.
                m_spm.CommitPropertyChanges();
                // Any pending change leads to a save, then either a start prompt or a restart, so
                // that the service picks up the new settings.
                if ((m_spm.Modified == true) || (apwChanged == true) || (_licenseKeyChanged == true) || (_sslChanged == true) || (this.LoggingChanged == true) || (_nasChanged == true))
                {
                    // A refused save keeps the form open with the input still in place.
                    if (!SavePolicy())
                    {
                        return;
                    }
                    else
                    {
                        if (AreServicesRunning() == false)
                        {
                            // Yes starts the service, No exits with it stopped, and Cancel stays
                            // in the form.
                            DialogResult result = Telerik.WinControls.RadMessageBox.Show(this, "Start this Backup Server now?", "Backup Server Manager", MessageBoxButtons.YesNoCancel);
                            if (result == DialogResult.Yes)
                            {
                                Cursor.Current = Cursors.WaitCursor;
                                // A failed start throws into the catch below, so the application
                                // does not exit.
                                StartServices();
                            }
                            else if (result == DialogResult.Cancel)
                            {
                                // Cancel returns before Application.Exit, so the form stays open
                                // after the settings have been saved.
                                return;
                            }
                        }
                        else
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            // A running service is stopped and started again, so it reads the new
                            // settings.
                            RestartServices();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                // The message is shown and allOK is cleared, so the form stays open.
                Telerik.WinControls.RadMessageBox.Show(this, ex.Message, Application.ProductName + " Server Manager", MessageBoxButtons.OK);
                allOK = false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            // The application exits only when no exception occurred. An early return for a failed
            // save also skips the exit.
            if (allOK == true)
            {
                // Reached after a successful save, or when nothing had changed.
                Application.Exit();
            }
        }

        private void radButtonCancel_Click(object sender, EventArgs e)
        {
            // Exiting is skipped when DoCancel returns false.
            if (DoCancel())
                Application.Exit();
        }
         
		#endregion

        #region SSL - OLD >>
        /// <summary>
        /// Uses the certificate name or file entered in the certificate box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radButton3_Click(object sender, EventArgs e)
        {
            // The certificate name box is read-only in the designer, so this handler acts only on
            // text that another handler placed there.
            if (this.CertNameTextBox.Text.Trim().Length > 0)
            {
                //  Is it a File?
                if (File.Exists(this.CertNameTextBox.Text.Trim()))
                {
                    DialogResult btn = Telerik.WinControls.RadMessageBox.Show(this, "Do you want to use this SSL Certificate file " + this.CertNameTextBox.Text.Trim() + " ?",Application.ProductName + " Server Manager", MessageBoxButtons.YesNo);
                    if (btn == DialogResult.Yes)
                    {
                        String szServerInstanceKey = ServerInstanceInfo.InstanceRegistryKey;
                        bool bWritable = true;
                        RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, bWritable);
                        this._x509CertificatePathName = this.CertNameTextBox.Text.Trim();
                        this._sslGuid = "";
                        instanceKey.SetValue("SSLGuid", _sslGuid);
                        instanceKey.SetValue("X509CertificatePathName", _x509CertificatePathName);
                        instanceKey.Close();
                        AutoGeneratedLabel24.Visible = false;
                        CertSetLabel24.Visible = true;
                        _sslChanged = true;
                    }
                    return;
                }

                //  Deal with a supposed Cert name - maybe it not valid.....
                //  Just allow the attempted create and install.
                    DialogResult bty = Telerik.WinControls.RadMessageBox.Show(this, "Do you want to use this SSL Certificate Name \"" + this.CertNameTextBox.Text.Trim() + "\"?", Application.ProductName + " Server Manager", MessageBoxButtons.YesNo);
                    if (bty == DialogResult.Yes)
                    {
                        String szServerInstanceKey = ServerInstanceInfo.InstanceRegistryKey;
                        bool bWritable = true;
                        RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, bWritable);
                        this._x509CertificatePathName = this.CertNameTextBox.Text.Trim();
                        this._sslGuid = "";
                        instanceKey.SetValue("SSLGuid", _sslGuid);
                        instanceKey.SetValue("X509CertificatePathName", _x509CertificatePathName);
                        instanceKey.Close();
                        AutoGeneratedLabel24.Visible = false;
                        CertSetLabel24.Visible = true;
                        _sslChanged = true;
                    }
                
            }
        }
        #endregion

        /// <summary>
        /// Makes a self-signed certificate named after this host and stores its GUID and name in
        /// the instance key straight away. The values are written at once, so Cancel does not undo
        /// them.
        /// </summary>
        private void radButtonGenerateCert_Click(object sender, EventArgs e)
        {
            // Certificate creation can take a while, so the wait cursor is shown.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Stays false when the user declines to replace an existing certificate, in which
                // case nothing changes.
                bool bGenerateCert = false;
                // An existing generated GUID or an existing certificate path asks for confirmation
                // before it is replaced. When neither exists, generation goes ahead without a
                // prompt.
                if (this._sslGuid.Trim().Length > 0)
                {
                    DialogResult btn = Telerik.WinControls.RadMessageBox.Show(this, "You have a ObnoTra Server Certificate configured already. Do you want to generate a new one?", Application.ProductName + " Server Manager", MessageBoxButtons.YesNo);
                    if(btn == DialogResult.Yes)
                    {
                        bGenerateCert = true;
                    }
                }
                else if (this._x509CertificatePathName.Trim().Length > 0)
                {
                    DialogResult btn = Telerik.WinControls.RadMessageBox.Show(this, "You have a custom Certificate configured already. (" + this._x509CertificatePathName.Trim() + ") Do you want to generate a new one?", Application.ProductName + " Server Manager", MessageBoxButtons.YesNo);
                    if (btn == DialogResult.Yes)
                    {
                        bGenerateCert = true;
                    }
                }
                else
                {
                    bGenerateCert = true;
                }


                if (bGenerateCert)
                {

                    // Gives the host name and domain name used for the certificate's common name.
                    System.Net.NetworkInformation.IPGlobalProperties ipProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
                    // The common name is host name, a dot, then domain name. On a machine with no
                    // domain this leaves a trailing dot, for example "srv01.".
                    string sslName = string.Format("{0}.{1}", ipProperties.HostName, ipProperties.DomainName);

                    // Register / replace any existing ssl certificate for this machine
                    Guid guid = Guid.NewGuid();
                    // The "B" format gives a braced GUID, for example
                    // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}".
                    string certId = guid.ToString("B");
                    // The certificate is made from the common name and the braced GUID. Only its
                    // success result is used here.
                    MakeSSLCert.MakeLocalCert _makeSSL = new MakeSSLCert.MakeLocalCert();
                    string CN = sslName;
                    bool bSuccess = _makeSSL.MakeServerSSLCertificate(CN, certId);

                    if (bSuccess)
                    {
                        this.CertNameTextBox.Text = sslName;
                        _sslGuid = certId;
                        // For a generated certificate both values are stored: the GUID and the
                        // common name in the path field.
                        _x509CertificatePathName = sslName;
                        this.CertNameTextBox.Text = sslName;
                        String szServerInstanceKey = ServerInstanceInfo.InstanceRegistryKey;
                        bool bWritable = true;
                        // The server's listener later finds this certificate in the machine store
                        // by "CN=" plus the stored name.
                        RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, bWritable);
                        instanceKey.SetValue("SSLGuid", _sslGuid);
                        instanceKey.SetValue("X509CertificatePathName", _x509CertificatePathName);
                        instanceKey.Close();
                        // Both labels show, marking a generated certificate.
                        AutoGeneratedLabel24.Visible = true;
                        CertSetLabel24.Visible = true;
                        _sslChanged = true;
                    }
                    else
                    {
                        // On failure the registry and the stored GUID and name stay as they were.
                        // Only the box text changes.
                        this.CertNameTextBox.Text = "Certificate Generation Falied";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged without a message, so only the unchanged box tells the user
                // nothing happened.
                this._log.LogException(ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Lets the user pick a currently valid certificate from the machine store. Its name is
        /// stored, together with a GUID found in its extensions, in the instance key at once.
        /// </summary>
        private void radButtonUseCertFromStore_Click(object sender, EventArgs e)
        {

            // The certificate is chosen from the local machine personal store, and
            // OpenExistingOnly makes Open fail if that store does not exist.
            X509Store store = new X509Store("MY", StoreLocation.LocalMachine);        
            // The store is opened for reading only, because certificates are only listed here.
            store.Open(OpenFlags.OpenExistingOnly);

            X509Certificate2Collection certCollection = store.Certificates;
            // Only certificates valid at the current time are offered. One tick is subtracted from
            // DateTime.Now before the time-validity search.
            X509Certificate2Collection theCerts = certCollection.Find(X509FindType.FindByTimeValid, DateTime.Now.AddTicks(-1), false);
            // The picker shows only the time-valid certificates and allows a single choice.
            X509Certificate2Collection theCertsChosen = X509Certificate2UI.SelectFromCollection(theCerts, "RED21.", "Select a certificate from the following list for SSL ObnoTra", X509SelectionFlag.SingleSelection);

            Console.WriteLine("Number of certificates: {0}{1}", theCertsChosen.Count, Environment.NewLine);
            // The store picker allows a single selection, so any other count, including zero when
            // the dialog is cancelled, leaves the settings unchanged.
            if (theCertsChosen.Count == 1)
            {
                // The selected certificate is copied into a new object before its subject and
                // extensions are read.
                X509Certificate2 theCert = new X509Certificate2(theCertsChosen[0]);
                // Subject usually begins with a two-letter attribute and "=", such as "CN=", and
                // Substring(3) drops those three characters. The text is then cut at the first
                // comma, so "CN=host.example, O=Org" gives "host.example".
                String tempName = theCert.Subject.Substring(3);
                int embed = tempName.IndexOf(',');
                // A comma at index 0 would cut to an empty name, so only a comma after the first
                // character cuts the name.
                if (embed > 0)
                {
                    // sgrab string upto next part
                    tempName = tempName.Substring(0, embed);
                }
                this.CertNameTextBox.Text = tempName;




                //  Now look for the GUID - if it's there we don't need a CN name
                const string GUIDFINDSTRING = "URL={";
                // The GUID is cleared before the search, so a certificate without a matching
                // extension stores an empty GUID.
                X509ExtensionCollection theExtensions = theCert.Extensions;
                this.AutoGeneratedLabel24.Visible = false;
                this._sslGuid = "";
                X509ExtensionEnumerator theExtensionEnumerator = theExtensions.GetEnumerator();
                while (theExtensionEnumerator.MoveNext())
                {
                    X509Extension theExtension = theExtensionEnumerator.Current;
                    // Format(false) gives the extension's text on a single line, which is what the
                    // prefix test needs.
                    string tempGUID = theExtension.Format(false);
                    // Only an extension whose formatted text starts with "URL={" is taken as
                    // carrying a GUID. If several match, the last one wins, because the loop does
                    // not break.
                    if (tempGUID.StartsWith(GUIDFINDSTRING))
                    {
                        // Cutting at the prefix length minus one keeps the opening brace. For
                        // example "URL={1234}" becomes "{1234}", which has the same braced form
                        // that Guid.ToString("B") writes when a certificate is generated.
                        this._sslGuid = tempGUID.Substring(GUIDFINDSTRING.Length - 1);
                        this.AutoGeneratedLabel24.Visible = true;
                    }
                }


                // The name and GUID are written straight away, as with the other certificate
                // buttons.
                String szServerInstanceKey = ServerInstanceInfo.InstanceRegistryKey;
                bool bWritable = true;
                RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, bWritable);
                _x509CertificatePathName = this.CertNameTextBox.Text.Trim();
                // _sslGuid was set to "" above, so it is not null at this point.
                if (this._sslGuid == null)
                {
                    this._sslGuid = "";
                }
                instanceKey.SetValue("SSLGuid", _sslGuid);
                instanceKey.SetValue("X509CertificatePathName", _x509CertificatePathName);
                instanceKey.Close();
                // Marks a certificate as set. The "auto generated" label depends on whether a GUID
                // was found.
                CertSetLabel24.Visible = true;
                _sslChanged = true;

            }
        }


        /// <summary>
        /// Lets the user pick a certificate file and stores its full path as the certificate
        /// setting straight away.
        /// </summary>
        private void radButtonUseCertFromFile_Click(object sender, EventArgs e)
        {
            // The dialog's filter offers only .cer and .pfx files.
            DialogResult result = openCertFileDialog1.ShowDialog(); // Show the dialog.
            if (result == DialogResult.OK) // Test result.
            {
                
                string file = openCertFileDialog1.FileName;
                try
                {
                    // The dialog already chose the file. The check still guards against the file
                    // being removed before the confirmation prompt is shown.
                    if (File.Exists(file))
                    {
                        DialogResult btn = Telerik.WinControls.RadMessageBox.Show(this, "Do you want to use this SSL certificate file " + file.Trim() + "( should be .cer )?", Application.ProductName + " Server Manager", MessageBoxButtons.YesNo);
                        if (btn == DialogResult.Yes)
                        {
                            // The full path is stored. The server's listener opens an existing
                            // file as the certificate, with an empty password and the machine key
                            // set.
                            this.CertNameTextBox.Text = file;
                            String szServerInstanceKey = ServerInstanceInfo.InstanceRegistryKey;
                            bool bWritable = true;
                            RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, bWritable);
                            _x509CertificatePathName = this.CertNameTextBox.Text.Trim();
                            this._sslGuid = "";
                            // A certificate from a file has no generated GUID, so the GUID is
                            // cleared and only the path is used.
                            instanceKey.SetValue("SSLGuid", this._sslGuid);
                            instanceKey.SetValue("X509CertificatePathName", _x509CertificatePathName);
                            instanceKey.Close();
                            AutoGeneratedLabel24.Visible = false;
                            CertSetLabel24.Visible = true;
                            _sslChanged = true;
                        }
                    }
                }
                catch (IOException ioe)
                {
                    // Only I/O errors are caught here.
                    _log.LogException(ioe);
                }
            }
        }



        /// <summary>
        /// Checks that the drive holding szDDSPath has a readable file system, and, unless
        /// CheckVolumeFormat is off, that its name is in the accepted list. On failure the message
        /// for the user is returned in szErrorMsg.
        /// </summary>
        public bool VerifyBackupDrive(string szDDSPath, ref string szErrorMsg)
        {
            //  Ensure the drive file system is one of the supported formats
            bool bConditionsMet = false;

            try
            {
                // "D:\Backups" becomes "D", and GetFileSystemName appends ":\" to query "D:\". A
                // path without a colon is passed through whole.
                int drivePos = szDDSPath.IndexOf(':');      //  Strip drive coord
                if (drivePos != -1)
                {
                    // For example "D:\Backups" becomes "D".
                    szDDSPath = szDDSPath.Substring(0, drivePos);
                }

                string tempFSName;
                // The file-system name returned by GetFileSystemName is upper-cased, so the CSV
                // list from the registry must hold upper-case names, such as "NTFS", to match.
                bConditionsMet = Win32.GetFileSystemName(szDDSPath, out tempFSName);

                if (bConditionsMet)
                {
                    // When CheckVolumeFormat is false, any volume that can be read is accepted.
                    if (_checkVolumeFormat)
                    {
                        // Contains is case-sensitive, which is why the upper-case names matter.
                        if (_listFileSystems.Contains(tempFSName))
                        {
                            bConditionsMet = true;
                        }
                        else
                        {
                            bConditionsMet = false;
                        }

                        if (bConditionsMet == false)
                        {
                            // For "D:\Backups" on a FAT32 volume with only NTFS accepted, the
                            // message names "D:", shows "(FAT32)" and lists "NTFS".
                            szErrorMsg = "Error: The nominated backup drive file system format for " + szDDSPath + ": is not supported (" + tempFSName + ").\r\n\r\nSupported file systems are: " + string.Join(",", _listFileSystems.ToArray());
                        }
                    }
                    else
                    {
                        // Format checking is off, so any readable volume passes.
                        bConditionsMet = true;
                    }
                }
                else
                {
                    // GetVolumeInformation failed, usually because the drive is missing or not
                    // ready.
                    szErrorMsg = "Error: Unable to verify nominated backup drive (" + szDDSPath + ":).\r\n\r\nCheck that the drive exists and is a supported format.\r\n\r\nSupported file systems are: " + string.Join(",", _listFileSystems.ToArray());
                }
            }
            catch (Exception ex)
            {
                // On an exception bConditionsMet stays false, so the save is refused.
                _log.LogException(ex);
                szErrorMsg = "ObnoTra Server Start Error.  Exception verifying backup drive.  Check log file.";
            }
            // Only true lets SavePolicy go on to save the policy.
            return bConditionsMet;
        }

        /// <summary>
        /// Creates a list of all available drive letters in the current operating system.
        /// </summary>
        /// <returns></returns>
        private List<string> FindAllAvailableDriveLetters()
        {
            // The result holds single upper-case letters in alphabetical order, matching the
            // drop-down item texts.
            List<string> foundDriveLetters = new List<string>();
            // The list is built from letter codes and then reduced by every letter that DriveInfo
            // reports, including network and removable drives.
            int iAscStart = Convert.ToInt16('A');
            int iAscEnd = Convert.ToInt16('Z');
            for (int x = iAscStart; x < iAscEnd; x++)
            {
                // Each code is turned back into a one-letter string such as "C".
                char c = (char)x;
                foundDriveLetters.Add(c.ToString());
            }

            // get all logical drives
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            
            // remove them from the list
            foreach (DriveInfo d in allDrives)
            {
                // Drive names look like "C:\", and only the first character is used to match a
                // list entry.
                foundDriveLetters.Remove(d.Name.Substring(0, 1).ToUpper());
            }

            // Form1_Load binds this list to the drive-letter drop-down.
            return foundDriveLetters;
        }

        #region NAS

        /// <summary>
        /// Test the NAS Connection by mapping a drive
        /// </summary>
        private void NASTestradButton_Click(object sender, EventArgs e)
        {
            // Tests with the values in the controls, so a mapping can be tried before anything is
            // saved.
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Both labels are hidden first, so only the newest result is shown.
                MAPWorkedLabel.Visible = false;
                MAPFailedLabel.Visible = false;
                EVTATIX.NAS _myNAS = new EVTATIX.NAS();
                string sStatus = "";
                // SelectedItem is null when the free-letter list is empty. The resulting exception
                // is logged, and neither result label is shown.
                bool bNASOK = _myNAS.TestNASConnection(NASUseCredentialsCheckBox.Checked, NASDriveLetterradDropDownList.SelectedItem.Text, NASShareUNCTextBox.Text, NASPasswordTextBox.Text, NASUsernameTextBox.Text, ref sStatus);
                if (bNASOK == true)
                {
                    MAPWorkedLabel.Visible = true;
                }
                else
                {
                    // The status text from the test is appended to the label, so the user sees the
                    // reason.
                    MAPFailedLabel.Text = "NAS Connection Failed: " + sStatus;
                    MAPFailedLabel.Visible = true;
                    // Failures are also logged at the normal level, together with the status.
                    _log.Log(LBLogger.Level.NORMAL, "NAS Mapping Test Failure", sStatus);
                }   
              
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and both labels stay hidden.
                _log.LogException(ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Syncs the global NAS RAM setting variables with the local control requester.
        /// </summary>
        private void UpdateNASRAMSettings()
        {
            // Mode and credential use are stored as 1 or 0, which is how Form1_Load reads them
            // back.
            if(NASEnableCheckBox.Checked == true)
            {
                _nas.iNASMode = 1;
            }
            else
            {
                _nas.iNASMode = 0;
            }

            if(NASUseCredentialsCheckBox.Checked == true)
            {
                _nas.iNASUseCredentials = 1;
            }
            else
            {
                _nas.iNASUseCredentials = 0;
            }


            // The same encrypter is reused for both values. EncryptedText is cleared between them
            // so the username result is not mixed with the password.
            CYDARIAEncrypt.CYDARIAStringEncrypt _myStringEncrypt;
            _myStringEncrypt = new CYDARIAEncrypt.CYDARIAStringEncrypt();
            // Encrypt reads PlainText and sets EncryptedText. Both the password and the username
            // are encrypted even when credential use is off.
            _myStringEncrypt.PlainText = NASPasswordTextBox.Text;
            _myStringEncrypt.Encrypt();
            _nas.sEncryptedNASSharePassword = _myStringEncrypt.EncryptedText;
            _myStringEncrypt.EncryptedText = "";
            _myStringEncrypt.PlainText = NASUsernameTextBox.Text;
            _myStringEncrypt.Encrypt();
            _nas.sEncryptedNASShareUsername = _myStringEncrypt.EncryptedText;

            // The share is trimmed before it is stored.
            _nas.sNASShareUNC = NASShareUNCTextBox.Text.Trim();

            // When no letter is selected, an empty drive letter is stored.
            if(NASDriveLetterradDropDownList.SelectedItem != null)
            {
                // The drop-down item text, a single letter such as "X", is stored.
                _nas.sNASDriveLetter = NASDriveLetterradDropDownList.SelectedItem.Text.Trim();
            }
            else
            {
                _nas.sNASDriveLetter = "";
            }

        }

        /// <summary>
        /// Saves the NAS Controls settings to the registry.
        /// </summary>
        private void StoreNASSettings()
        {
            // Nothing is written unless a NAS control changed after loading.
            if (_nasChanged == false)
            {
                return;
            }
            
            // Sync the RAM variables with the Requestor Controls.
            UpdateNASRAMSettings();

            // Store the RAM variables to Registry

            String szServerInstanceKey = ServerInstanceInfo.InstanceRegistryKey;
            bool bWritable = true;

            // The NAS values are written to the same instance key read by _nas.GetFromRegistry.
            // Mode and credential use are stored as 0 or 1.
            RegistryKey instanceKey = Registry.LocalMachine.OpenSubKey(szServerInstanceKey, bWritable);
          
            // Integer values are stored as DWORD values, and strings as string values.
            instanceKey.SetValue("NASMode", _nas.iNASMode);
            instanceKey.SetValue("NASUseCredentials", _nas.iNASUseCredentials);
            instanceKey.SetValue("NASDriveLetter", _nas.sNASDriveLetter);
            instanceKey.SetValue("NASShareUNC", _nas.sNASShareUNC);
            // The username and password are stored only in their encrypted form.
            instanceKey.SetValue("NASShareUsername", _nas.sEncryptedNASShareUsername);
            instanceKey.SetValue("NASSharePassword", _nas.sEncryptedNASSharePassword);

            instanceKey.Close();
        }


        /// <summary>
        /// Marks NAS as changed and updates only the credential boxes.
        /// </summary>
        private void NASUseCredentialsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _nasChanged = true;
            UpdateNASCredentialsControlsState();
        }

        /// <summary>
        /// Used for a credentials toggle. UpdateNASControlsState also considers the NAS checkbox.
        /// </summary>
        private void UpdateNASCredentialsControlsState()
        {
            bool bEnabled = false;
            bEnabled = NASUseCredentialsCheckBox.Checked;
            NASUsernameTextBox.Enabled = bEnabled;
            NASPasswordTextBox.Enabled = bEnabled;
        }
        /// <summary>
        /// Marks NAS as changed, then enables or disables the whole NAS group.
        /// </summary>
        private void NASEnableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _nasChanged = true;
            UpdateNASControlsState();
        }

        /// <summary>
        /// Called from Form1_Load as well, because the checkbox handlers fire only when a value
        /// actually changes.
        /// </summary>
        private void UpdateNASControlsState()
        {
            bool bEnabled = false;
            bEnabled = NASEnableCheckBox.Checked;
            NASShareUNCTextBox.Enabled = bEnabled;
            NASDriveLetterradDropDownList.Enabled = bEnabled;
            NASUseCredentialsCheckBox.Enabled = bEnabled;
            // The credential boxes are editable only when NAS is enabled and credentials are
            // turned on.
            NASUsernameTextBox.Enabled = bEnabled && NASUseCredentialsCheckBox.Checked;
            NASPasswordTextBox.Enabled = bEnabled && NASUseCredentialsCheckBox.Checked;
            NASTestradButton.Enabled = bEnabled;
        }

        /// <summary>
        /// These text and selection handlers only set the flag, and they also fire while Form1_Load
        /// fills the controls.
        /// </summary>
        private void NASUsernameTextBox_TextChanged(object sender, EventArgs e)
        {
            _nasChanged = true;
        }

        private void NASPasswordTextBox_TextChanged(object sender, EventArgs e)
        {
            _nasChanged = true;
        }

        private void NASShareUNCTextBox_TextChanged(object sender, EventArgs e)
        {
            _nasChanged = true;
        }

        private void NASDriveLetterradDropDownList_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            _nasChanged = true;
        }

        #endregion //NAS

        /// <summary>
        /// Open the logging folder in explorer.
        /// </summary>
        private void radButtonOpenLoggingFolder_Click(object sender, EventArgs e)
        {
            // Process.Start on a folder path opens it through the shell, because shell execution
            // is the default in the .NET Framework.
            try
            {
                Process p = new Process();
                // Uses the logger's own output folder, not the path shown on the label.
                p.StartInfo.FileName = _log.OutputFolder;
                p.Start();
            }
            catch (Exception ex)
            {
                _log.LogException(ex);
                // A failure such as a missing folder is logged and shown to the user.
                Telerik.WinControls.RadMessageBox.Show(this, ex.Message);
            }
        }


        /// <summary>
        /// Wrapper for Win32 specific API calls
        /// </summary>
        private class Win32
        {
            #region UnmanagedCode

            /// <summary>
            /// Imported from kernel32 with the default ANSI string marshalling.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
            private static extern bool GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer, UInt32 VolumeNameSize, ref UInt32 VolumeSerialNumber, ref UInt32 MaximumComponentLength, ref UInt32 FileSystemFlags, StringBuilder FileSystemNameBuffer, UInt32 FileSystemNameSize);

            #endregion

            /// <summary>
            /// Queries the volume for the given drive letter and returns its file-system name in
            /// upper case, such as "NTFS".
            /// </summary>
            public static bool GetFileSystemName(string strDriveLetter, out string szFSNameOut)
            {
                UInt32 MaxComponentLength = 0;
                UInt32 FileSystemFlags = 0;
                UInt32 SerialNumber = 0;

                // Both buffers hold 256 characters, and their capacities are passed as the buffer
                // sizes.
                StringBuilder VolumeName = new StringBuilder(256);
                StringBuilder FileSystemName = new StringBuilder(256);

                // A drive letter such as "D" becomes the root "D:\", the form GetVolumeInformation
                // expects.
                strDriveLetter += @":\";
                // The volume name, serial number, maximum component length and flags are filled in
                // too, but only the file-system name is used.
                bool nRc = GetVolumeInformation(
                    strDriveLetter,
                    VolumeName,
                    (uint)VolumeName.Capacity,
                    ref SerialNumber,
                    ref MaxComponentLength,
                    ref FileSystemFlags,
                    FileSystemName,
                    (uint)FileSystemName.Capacity);
                // The name is read even when the call fails, in which case it is empty, so callers
                // must check the return value first.
                szFSNameOut = FileSystemName.ToString().ToUpper();

                // False when the root could not be queried, for example a missing drive.
                return nRc;
            }
        }
    }
}

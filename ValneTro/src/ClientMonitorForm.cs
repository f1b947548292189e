/*
 * Runs a minimized form, kept out of the taskbar, whose tray icon shows the state of the client
 * and scheduler services and of messages arriving over an IPC channel. A worker thread started on
 * Load reads messages of the form "ticks:Type:text" and stores the latest one under lock(this). It
 * also queues alert and prompt messages and copies all but prompts into a 200-slot ring buffer. A
 * two-second UI timer drains those queues, polls the client service, and turns the latest message
 * into an icon, a tooltip and an optional desktop alert. Through the context menu, administrators
 * and backup operators can start or stop both services, open the settings program, and start or
 * cancel a backup through named signallers and a second IPC channel.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Security.Principal;
using System.Security;

using PlatformServices;
using DDS;
using DDSErrorLib;
using AlneMex;
using Globals;

using FPanelFX;

using DDSSchedLib;

using Telerik.WinControls;
using Telerik.WinControls.Themes;
using Telerik.WinControls.UI;

using Microsoft.Win32;

namespace ValneTro
{
	// ClientMonitorForm class
	public class ClientMonitorForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Read once when the type is initialized. Indexing [0] means the assembly must carry
		/// AssemblyDescription and AssemblyProduct attributes, or type initialization fails.
		/// _product becomes the caption of every desktop alert.
		/// </summary>
		private static readonly string m_szDescription = ((AssemblyDescriptionAttribute)(Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0])).Description;
        private static readonly string _product = ((AssemblyProductAttribute)(Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0])).Product;

        /// <summary>
        /// Handed to SchedulerLogsDlg when the log viewer opens, so both write through the same
        /// logger.
        /// </summary>
        private DDSErrorLib.LBLogger m_log = new DDSErrorLib.LBLogger("Client Monitor");

		// State of the notify icon
		private NOTIFY_ICON_TYPE	m_currentIconType;

		// The notify icon affected
		private System.Windows.Forms.NotifyIcon notifyIcon;

		// The notify icon's right-click menu items
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemSeperatorMiddle;
		private System.Windows.Forms.MenuItem menuItemSeperatorBottom;
		private System.Windows.Forms.MenuItem menuItemViewLogFile;
		private System.Windows.Forms.MenuItem menuItemRescanSystem;
		// General for container use
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem menuItemStart;
		private System.Windows.Forms.MenuItem menuItemSeperatorTop;
		private System.Windows.Forms.MenuItem menuItemStop;
		/// <summary>
		/// The client service is started before the scheduler and stopped after it. The timer polls
		/// only this controller to decide whether the icon shows stopped.
		/// </summary>
		private System.ServiceProcess.ServiceController m_ServiceController = new System.ServiceProcess.ServiceController("ObnoTra Client Service");
		private System.ServiceProcess.ServiceController m_SchedulerServiceController = new System.ServiceProcess.ServiceController("ObnoTra Scheduler Service");

		private System.Windows.Forms.Timer timerServiceStatus;

		/// <summary>
		/// Number of timer ticks a backup or restore icon stays up without a new message. Each
		/// message that passes the early returns in SetStateFromCurrentMessage resets it to 2.
		/// </summary>
		private int m_bResetCountdown = 2;

		private System.Threading.Thread m_messageThread = null;
		private string m_szCurrentMessage = null;
		private string m_szLastMessage = null;
		private string m_szLastMessageText = "";
		private bool m_bQuitThread = false;
		/// <summary>
		/// Ticks of the last message, taken from the sender's own time stamp in msg[0], or set to
		/// now while the client service is stopped. It is compared against the 59-minute trigger
		/// below.
		/// </summary>
		private long m_lLastMessageTicks = DateTime.Now.Ticks;
		private int m_iInitIconState = 0;
		private readonly double m_dblnactivityMinutesTrigger = 59; // minutes

		/// <summary>
		/// Filled by the worker thread through the CurrentMessage setter and drained on the UI
		/// thread, so every access locks the list's SyncRoot. Pending info alerts are capped at 6
		/// entries and prompts at 1.
		/// </summary>
		private System.Collections.ArrayList m_arInfoPops = new System.Collections.ArrayList();
		private System.Collections.ArrayList m_arPrompts = new System.Collections.ArrayList();

		/// <summary>
		/// Positions in contextMenu.MenuItems as set by the designer's Index values. Slots 3, 7 and
		/// 9 are separators and 10 is Exit, so reordering the menu must keep these constants in
		/// step.
		/// </summary>
		private static readonly int MENUITEM_ACTIVITY_MONITOR = 0;
		private static readonly int MENUITEM_LOGS = 1;
		private static readonly int MENUITEM_SHOWPOPUPS = 2;
		private static readonly int MENUITEM_START = 4;
		private static readonly int MENUITEM_STOP = 5;
		private static readonly int MENUITEM_SETTINGS = 6;
		private static readonly int MENUITEM_FORCED_BACKUP = 8;

		/// <summary>
		/// Circular history of non-prompt messages. m_iNextMsgBufferPos wraps to 0 after slot 199,
		/// so new messages overwrite the oldest entries.
		/// </summary>
		private static readonly int MESSAGE_BUFFER_SIZE = 200;
		private string[] m_szMsgBuffer = new string[MESSAGE_BUFFER_SIZE];
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem5;
		private int m_iNextMsgBufferPos = 0;
		private System.Windows.Forms.MenuItem menuItem6;
        private DateTime m_dtNextReminderTime = DateTime.Now;
		private bool m_bIsAdminOrBO = false;
        private RadDesktopAlert radDesktopAlert;
        private TelerikMetroBlueTheme telerikMetroBlueTheme;
        private VisualStudio2012LightTheme visualStudio2012LightTheme;

        private static readonly int _maxAlertHeight = 200;
        private static readonly int _radDesktopAlertTextMeasureBorderWidth = 20;
        private static readonly int _radDesktopAlertTextMeasureTitleHeight = 70;

        /// <summary>
        /// Named signallers. The menu popup reads SchedulerRunning to label the backup item, and
        /// StopRescan sets the other two. All three are opened in the constructor and closed on
        /// Closing.
        /// </summary>
        AlneMex.Signaller m_backupStopSignaller = new AlneMex.Signaller("BackupStop");
        AlneMex.Signaller m_doingBackupSignaller = new AlneMex.Signaller("SchedulerRunning");
        AlneMex.Signaller m_clientOpCancelSignaller = new AlneMex.Signaller("WELDAVIK_ClientCancelOpEvent");

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr wnd);

		#region Construction and Destruction
		/// <summary>
		/// Runs once before the first instance, so the Telerik resolver setting is in place before
		/// InitializeComponent creates the alert and themes.
		/// </summary>
		static ClientMonitorForm()
		{
			Telerik.WinControls.RadTypeResolver.Instance.ResolveTypesInCurrentAssembly = true;
		}

		public ClientMonitorForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            ThemeResolutionService.ApplicationThemeName = "VisualStudio2012Light";

            // The Opens are tried in turn only until one fails, because || short-circuits. A
            // failure is logged and the form keeps running without the remaining channels.
            if (!(m_backupStopSignaller.Open(true, false))
                || !(m_doingBackupSignaller.Open(true, false))
                || !(m_clientOpCancelSignaller.Open(true, false))) {
                m_log.Log("Warning: Failed to open one or more IPC channels.");
            }

            // Reading Handle forces the window to be created here, before Load, so the wrapper has
            // a real window to work on.
            Win32Util.Win32Window ourWin32Window = new  Win32Util.Win32Window(this.Handle);
			ourWin32Window.MakeToolWindow();

			notifyIcon.Text = m_szDescription;

			notifyIcon.Text = Application.ProductName+" Workstation Stopped";

			// Appends a space and the product name to the designer's "&Start" and "Sto&p"
			// captions.
			menuItemStart.Text += " "+Application.ProductName;
			menuItemStop.Text += " "+Application.ProductName;

			m_lLastMessageTicks = DateTime.Now.Ticks;

			// Find out if this guy is an admin or backup operator
			CheckUserRole();

			// CheckUserRole must run first, because SetupUI reads m_bIsAdminOrBO to decide which
			// menu items are visible.
			SetupUI();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientMonitorForm));
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemViewLogFile = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItemSeperatorTop = new System.Windows.Forms.MenuItem();
			this.menuItemStart = new System.Windows.Forms.MenuItem();
			this.menuItemStop = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItemSeperatorMiddle = new System.Windows.Forms.MenuItem();
			this.menuItemRescanSystem = new System.Windows.Forms.MenuItem();
			this.menuItemSeperatorBottom = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.timerServiceStatus = new System.Windows.Forms.Timer(this.components);
			this.radDesktopAlert = new Telerik.WinControls.UI.RadDesktopAlert(this.components);
			this.telerikMetroBlueTheme = new Telerik.WinControls.Themes.TelerikMetroBlueTheme();
			this.visualStudio2012LightTheme = new Telerik.WinControls.Themes.VisualStudio2012LightTheme();
			this.SuspendLayout();
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenu = this.contextMenu;
			this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
			this.notifyIcon.Text = "Backup client stopped";
			this.notifyIcon.Visible = true;
			this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
			this.notifyIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDown);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItemViewLogFile,
            this.menuItem6,
            this.menuItemSeperatorTop,
            this.menuItemStart,
            this.menuItemStop,
            this.menuItem5,
            this.menuItemSeperatorMiddle,
            this.menuItemRescanSystem,
            this.menuItemSeperatorBottom,
            this.menuItemExit});
			this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "View &Current Activity...";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItemViewLogFile
			// 
			this.menuItemViewLogFile.Index = 1;
			this.menuItemViewLogFile.Text = "&View Backup Logs...";
			this.menuItemViewLogFile.Click += new System.EventHandler(this.menuItemViewLogFile_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Checked = true;
			this.menuItem6.Index = 2;
			this.menuItem6.Text = "Show &Popups";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// menuItemSeperatorTop
			// 
			this.menuItemSeperatorTop.Index = 3;
			this.menuItemSeperatorTop.Text = "-";
			// 
			// menuItemStart
			// 
			this.menuItemStart.Index = 4;
			this.menuItemStart.Text = "&Start";
			this.menuItemStart.Click += new System.EventHandler(this.menuItemStart_Click);
			// 
			// menuItemStop
			// 
			this.menuItemStop.Index = 5;
			this.menuItemStop.Text = "Sto&p";
			this.menuItemStop.Click += new System.EventHandler(this.menuItemStop_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 6;
			this.menuItem5.Text = "Se&ttings...";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItemSeperatorMiddle
			// 
			this.menuItemSeperatorMiddle.Index = 7;
			this.menuItemSeperatorMiddle.Text = "-";
			// 
			// menuItemRescanSystem
			// 
			this.menuItemRescanSystem.Index = 8;
			this.menuItemRescanSystem.Text = "&Start Scheduled Backup Now...";
			this.menuItemRescanSystem.Click += new System.EventHandler(this.menuItemRescanSystem_Click);
			// 
			// menuItemSeperatorBottom
			// 
			this.menuItemSeperatorBottom.Index = 9;
			this.menuItemSeperatorBottom.Text = "-";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 10;
			this.menuItemExit.Text = "&Exit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// timerServiceStatus
			// 
			this.timerServiceStatus.Interval = 2000;
			this.timerServiceStatus.Tick += new System.EventHandler(this.timerServiceStatus_Tick);
			// 
			// radDesktopAlert
			// 
			this.radDesktopAlert.AutoCloseDelay = 5;
			this.radDesktopAlert.CanMove = false;
			this.radDesktopAlert.CaptionText = "TelroLin ObnoTra";
			this.radDesktopAlert.ContentText = resources.GetString("radDesktopAlert.ContentText");
			this.radDesktopAlert.FixedSize = new System.Drawing.Size(340, 90);
			this.radDesktopAlert.Opacity = ((float)(1));
			this.radDesktopAlert.PopupAnimationDirection = Telerik.WinControls.UI.RadDirection.Up;
			this.radDesktopAlert.PopupAnimationEasing = Telerik.WinControls.RadEasingType.InOutBack;
			this.radDesktopAlert.ShowOptionsButton = false;
			this.radDesktopAlert.ShowPinButton = false;
			this.radDesktopAlert.ThemeName = "VisualStudio2012Light";
			// 
			// ClientMonitorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(280, 167);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ClientMonitorForm";
			this.ShowInTaskbar = false;
			this.Text = "LANBak Client Monitor";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ClientMonitorForm_Closing);
			this.Closed += new System.EventHandler(this.ClientMonitorForm_Closed);
			this.Load += new System.EventHandler(this.ClientMonitorForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		
		/// <summary>
		/// WinForms requires a single-threaded apartment. Application.Run keeps the message loop
		/// alive until the form closes through Exit.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new ClientMonitorForm());
		}

		#region UI Stuff
		private void SetupUI()
		{

			String szRegKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client Monitor\";
			Microsoft.Win32.RegistryKey rk = null;
			try
			{
				rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(szRegKey, false);
				// If the key is missing, rk is null and this line throws. The catch logs it,
				// leaving the designer default (Show Popups checked) and a reminder time of now.
				// If the key exists but the value does not, Convert.ToBoolean(null) yields false
				// and popups start off.
				menuItem6.Checked = Convert.ToBoolean(rk.GetValue("ShowPopups"));
				
				// Stored by SetBackupReminderTime as DateTime ticks. A missing value leaves the
				// reminder at construction time, so the first backup prompt is not postponed.
				Object reminderTimeData = rk.GetValue("NextBackupReminder");
				if (reminderTimeData != null)
				{
					long reminderTime = Convert.ToInt64(reminderTimeData);
					m_dtNextReminderTime = new DateTime(reminderTime);
				}
				

			} 
			catch(Exception e)
			{
				m_log.LogException(e);
			}
			finally
			{
				if (rk != null)
					rk.Close();
			}

			// Sets only the initial visibility; contextMenu_Popup recomputes these items each time
			// the menu opens. Users who are neither admins nor backup operators also get the
			// activity monitor item disabled.
			contextMenu.MenuItems[MENUITEM_START].Visible = m_bIsAdminOrBO;

			contextMenu.MenuItems[MENUITEM_STOP].Visible = m_bIsAdminOrBO;
			contextMenu.MenuItems[MENUITEM_SETTINGS].Visible = m_bIsAdminOrBO;
			contextMenu.MenuItems[MENUITEM_FORCED_BACKUP].Visible = m_bIsAdminOrBO;
			
			contextMenu.MenuItems[MENUITEM_ACTIVITY_MONITOR].Enabled = m_bIsAdminOrBO;

		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		#endregion

		private void menuItemViewLogFile_Click(object sender, System.EventArgs e)
		{
			// Show the Logging form
			SchedulerLogsDlg dlg = new SchedulerLogsDlg();
		
			try
			{
				dlg.m_log = m_log;
				dlg.ShowDialog();
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
			}
			finally
			{
				if (dlg != null)
					dlg.Dispose();
			}
			
		}
		
		/// <summary>
		/// The same menu item both starts and stops backups. Which one it does depends on the
		/// caption contextMenu_Popup gave it last.
		/// </summary>
		private void menuItemRescanSystem_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try 
			{
				// The caption holds this text only while the client service runs and
				// SchedulerRunning is signalled. Matching it is how the click learns that a backup
				// is in progress.
				if (contextMenu.MenuItems[MENUITEM_FORCED_BACKUP].Text == "Stop Current Backup...")
				{
					if (RadMessageBox.Show("Stop the current backup operation?","Stop backup",MessageBoxButtons.YesNo,RadMessageIcon.Question) == DialogResult.Yes)
					{
						StopRescan();
					}
				}
				else
				{
					if (RadMessageBox.Show("Backup this system now?", "Create new backup", MessageBoxButtons.YesNo, RadMessageIcon.Question) == DialogResult.Yes)
						InitiateRescan();
				}
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				m_log.LogException(ex);

				RadMessageBox.Show( ex.Message, "Client Manager - System Rescan", MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void menuItemStart_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				StartServices();
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				m_log.LogException(ex);

				RadMessageBox.Show( ex.Message, "Client Manager - Service Start", MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void menuItemStop_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				StopServices();
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				m_log.LogException(ex);

				RadMessageBox.Show( ex.Message, "Client Manager - Service Stop", MessageBoxButtons.OK);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		
		private void UpdateRegistry()
		{
			RegistryKey key = null;
			try
			{
				// Open the key for writing
			    String  szRegKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Scheduler\";
				key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(szRegKey, true);

				// Stuff the registry with the provided data
				key.SetValue("StartRandomizeMinutes", "0");
				key.SetValue("NextTriggerTime", "");
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
			}
			finally
			{
				if (key != null)
				{
					key.Close();
					key = null;
				}
			}
		}

		/// <summary>
		/// Sets both the client cancel event and the backup stop event, so whichever side runs the
		/// operation sees the request. It returns without waiting for the backup to end.
		/// </summary>
		private void StopRescan()
		{
			// Set the cancel backup event
			m_clientOpCancelSignaller.Set();

			m_backupStopSignaller.Set();
			return;
		}

		/// <summary>
		/// Opens the "Monitor2Scheduler" channel, sends "StartBackup" and closes the channel in
		/// finally, even when sending fails. A failed open throws, and the exception reaches the
		/// caller, which shows or logs it.
		/// </summary>
		private void InitiateRescan()
		{
			ClientMonitorComms m2s_Comms = new ClientMonitorComms("Monitor2Scheduler");

			try
			{
				if (!m2s_Comms.OpenIPC(true))
					throw new Exception("Unable to open ClientMonitorComms ipc channel.");

				m2s_Comms.SetData("StartBackup");;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				m2s_Comms.CloseIPC();
			}
		}

		/// <summary>
		/// CanStop serves as the running test: a controller that cannot stop counts as not started.
		/// Each Start is followed by a once-a-second poll until the service can stop. This poll
		/// runs on the UI thread, which stays blocked meanwhile.
		/// </summary>
		private void StartServices()
		{
			// Try to start the client service
			// Check the service conditions
			m_ServiceController.Refresh();
			if (!m_ServiceController.CanStop)
			{
				// Try and start it
				m_ServiceController.Start();
				// Wait for the service to start
				while (!m_ServiceController.CanStop)
				{
					Thread.Sleep(1000);
					m_ServiceController.Refresh();
					// If the service falls back to Stopped during the wait, the start is reported
					// as failed instead of looping forever.
					if (m_ServiceController.Status == ServiceControllerStatus.Stopped)
						throw new Exception("The client service did not start.");
				}
			}

			m_SchedulerServiceController.Refresh();
			if (!m_SchedulerServiceController.CanStop)
			{
				// Try and start it
				m_SchedulerServiceController.Start();
				// Wait for the service to start
				while (!m_SchedulerServiceController.CanStop)
				{
					Thread.Sleep(1000);
					m_SchedulerServiceController.Refresh();
					if (m_SchedulerServiceController.Status == ServiceControllerStatus.Stopped)
						throw new Exception("The scheduler service did not start.");
				}
			}
		}

		/// <summary>
		/// Stops the services in the reverse order of StartServices: scheduler first, then the
		/// client. Each wait polls every second until CanStop turns false, with no timeout.
		/// </summary>
		private void StopServices()
		{
			// Try to stop the scheduler service
			// Check the service conditions
			m_SchedulerServiceController.Refresh();
			if (m_SchedulerServiceController.CanStop)
			{
				// Try and stop it
				m_SchedulerServiceController.Stop();
				// Wait for the service to stop
				while (m_SchedulerServiceController.CanStop)
				{
					Thread.Sleep(1000);
					m_SchedulerServiceController.Refresh();
				}
			}

			m_ServiceController.Refresh();
			if (m_ServiceController.CanStop)
			{
				// Try and stop it
				m_ServiceController.Stop();
				// Wait for the service to stop
				while (m_ServiceController.CanStop)
				{
					Thread.Sleep(1000);
					m_ServiceController.Refresh();
				}
			}
		}
		// Context Menu Stuff
		private void contextMenu_Popup(object sender, System.EventArgs e)
		{
			// If we are administrator...
			bool bIsAdmin = false;
			// The role is checked again on every popup instead of reusing m_bIsAdminOrBO. The
			// items shown inside still follow the flag set at startup.
			bool bIsBO = false;
			try
			{
				AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
				WindowsPrincipal principal = (WindowsPrincipal)Thread.CurrentPrincipal;
				WindowsIdentity identity = (WindowsIdentity)principal.Identity;
				bIsAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
				bIsBO = principal.IsInRole(WindowsBuiltInRole.BackupOperator);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				m_log.LogException(ex);
			}

			try
			{
				if ((bIsAdmin) || (bIsBO))
				{
					// Make sure everything that's supposed to be enabled for the user
					// is enabled.
					m_ServiceController.Refresh();
					if (m_ServiceController.CanStop)
					{
						contextMenu.MenuItems[MENUITEM_START].Visible = false;
						contextMenu.MenuItems[MENUITEM_STOP].Visible = m_bIsAdminOrBO;
						contextMenu.MenuItems[MENUITEM_SETTINGS].Visible = m_bIsAdminOrBO;
						// The backup item is offered only when the icon shows a started, backup or
						// restore state; see BackupSystemOnline.
						contextMenu.MenuItems[MENUITEM_FORCED_BACKUP].Visible = BackupSystemOnline();
                        if (m_doingBackupSignaller.IsSignalled())
                        {
                            contextMenu.MenuItems[MENUITEM_FORCED_BACKUP].Text = "Stop Current Backup...";
                        }
                        else
                        {
                            contextMenu.MenuItems[MENUITEM_FORCED_BACKUP].Text = "Start Scheduled Backup Now...";
                        }
					}
					else
					{
						contextMenu.MenuItems[MENUITEM_START].Visible = m_bIsAdminOrBO;
						contextMenu.MenuItems[MENUITEM_STOP].Visible = false;
						contextMenu.MenuItems[MENUITEM_SETTINGS].Visible = m_bIsAdminOrBO;
						contextMenu.MenuItems[MENUITEM_FORCED_BACKUP].Visible = BackupSystemOnline();
					}
				}
				else
				{
					contextMenu.MenuItems[MENUITEM_START].Visible = false;
					contextMenu.MenuItems[MENUITEM_STOP].Visible = false;
					contextMenu.MenuItems[MENUITEM_SETTINGS].Visible = false;
					contextMenu.MenuItems[MENUITEM_FORCED_BACKUP].Visible = BackupSystemOnline();
				}

				// Vista: no services allowed
				string szVersion = OSInfo.GetOSName();
				// On an OS whose name contains "Vista", Start and Stop are always hidden and
				// Settings always shown, overriding the role results above.
				if (szVersion.IndexOf("Vista") !=  -1)
				{
					contextMenu.MenuItems[MENUITEM_START].Visible = false;
					contextMenu.MenuItems[MENUITEM_STOP].Visible = false;
					contextMenu.MenuItems[MENUITEM_SETTINGS].Visible = true;
				}

				// Each separator follows the visibility of the items it divides, so the menu shows
				// no stray lines.
				if (contextMenu.MenuItems[MENUITEM_FORCED_BACKUP].Visible)
					menuItemSeperatorMiddle.Visible = true;
				else
					menuItemSeperatorMiddle.Visible = false;

				if ((contextMenu.MenuItems[MENUITEM_START].Visible) ||
					(contextMenu.MenuItems[MENUITEM_STOP].Visible) ||
					(contextMenu.MenuItems[MENUITEM_SETTINGS].Visible))
					menuItemSeperatorTop.Visible = true;
				else
					menuItemSeperatorTop.Visible = false;
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
				return;
			}
		}

		/// <summary>
		/// True for IT_STARTED, IT_STARTED_SSL, IT_BACKUP and IT_RESTORE. Initializing, stopped,
		/// warning and inactive states count as offline.
		/// </summary>
		private bool BackupSystemOnline()
		{
			return ((m_currentIconType == NOTIFY_ICON_TYPE.IT_STARTED) || 
				(m_currentIconType == NOTIFY_ICON_TYPE.IT_STARTED_SSL) || 
				(m_currentIconType == NOTIFY_ICON_TYPE.IT_BACKUP) ||
				(m_currentIconType == NOTIFY_ICON_TYPE.IT_RESTORE));
		}

		// Context Menu Stuff
		private void notifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		#region Helper Methods
		/// <summary>
		/// Example: if the last message is stamped 60 minutes ago, TotalMinutes is 60 &gt; 59 and
		/// the system counts as inactive. At exactly 59 minutes it does not.
		/// </summary>
		private bool IsSystemInactiveButOnline()
		{
			DateTime lastDate = new DateTime(LastMessageTicks);
			TimeSpan span = (DateTime.Now - lastDate);
			return (span.TotalMinutes > m_dblnactivityMinutesTrigger);
		}

		/// <summary>
		/// Example: called with 120 at 10:00, the reminder becomes 12:00, and
		/// ShowStartBackupPromptPopup ignores prompts until the clock passes it. CreateSubKey opens
		/// or creates the key, and the value is kept as ticks for SetupUI.
		/// </summary>
		private void SetBackupReminderTime(int iMinutesFromNow)
		{
			String szRegKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client Monitor\";
			Microsoft.Win32.RegistryKey rk = null;
			try
			{
                m_dtNextReminderTime = DateTime.Now.AddMinutes(iMinutesFromNow);
				rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(szRegKey);
				rk.SetValue("NextBackupReminder", m_dtNextReminderTime.Ticks);

				m_log.Log(DDSErrorLib.LBLogger.Level.LEVEL_INFO, "A user has elected to postpone backup of this machine until " + m_dtNextReminderTime.ToShortDateString() + " " + m_dtNextReminderTime.ToShortTimeString() + ".", true);

			} 
			catch(Exception e)
			{
				m_log.LogException(e);
			}
			finally
			{
				if (rk != null)
					rk.Close();
			}
		}

		/// <summary>
		/// Guards against re-entry. The modal prompt runs its own message loop, so the timer keeps
		/// ticking while the prompt is open and would otherwise start another prompt or alert.
		/// </summary>
		private bool m_bShowingPopup = false;
		private void ShowPrompts()
		{
			if (m_bShowingPopup)
				return;

			string[] prompts = null;
			// The queue is copied under the lock so the dialog is never shown while the lock is
			// held; holding it would block the worker thread's setter.
			lock (m_arPrompts.SyncRoot)
			{
				prompts = new string[m_arPrompts.Count];
				for (int i = 0; i != m_arPrompts.Count; i++)
				{
					prompts[i] = (string)m_arPrompts[i];
				}
			}

			foreach (string prompt in prompts)
			{
				char[] seperators = {':'};
				// A limit of 3 keeps colons in the text part intact: "123:PromptBackupStart:at
				// 10:00" splits into "123", "PromptBackupStart" and "at 10:00". Entries without
				// two colons are skipped.
				String [] msg = prompt.Split(seperators, 3);
				if (msg.Length == 3)
				{
					if(string.Compare(msg[1],"PromptBackupStart",true)==0)
					{
						m_bShowingPopup = true;
						try
						{
							ShowStartBackupPromptPopup();
						}
						finally
						{
							m_bShowingPopup = false;
						}
					}
				}
			}
			m_arPrompts.Clear();
			return;
		}

		/// <summary>
		/// Unlike ShowPrompts, this clears the queue inside the lock, so entries added while alerts
		/// are showing wait for the next tick. InfoFlash alerts close on their own; every other
		/// type, including InfoPopup, stays until dismissed.
		/// </summary>
		private void ShowInfoPops()
		{
			if (m_bShowingPopup)
				return;

			string[] infopops = null;
			lock (m_arInfoPops.SyncRoot)
			{
				infopops = new string[m_arInfoPops.Count];
				for (int i = 0; i != m_arInfoPops.Count; i++)
				{
					infopops[i] = (string)m_arInfoPops[i];
				}
				m_arInfoPops.Clear();
			}

			foreach (string infopop in infopops)
			{
				char[] seperators = {':'};
				String [] msg = infopop.Split(seperators, 3);
				if (msg.Length == 3)
				{
					m_bShowingPopup = true;
					if(string.Compare(msg[1],"InfoFlash",true)==0)
					{
						ShowPopup(msg[2].Trim(), true);
					}
					else
					{
						ShowPopup(msg[2].Trim(), false);
					}
					
					m_bShowingPopup = false;
				}
			}
			return;
		}
		#endregion

		/// <summary>
		/// Runs every 2000 ms once StartMessageSystem enables it. Queued prompts and alerts are
		/// handled first, then the icon state. Exceptions go to the console, so one bad tick does
		/// not stop later ticks.
		/// </summary>
		private void timerServiceStatus_Tick(object sender, System.EventArgs e)
		{
			try
			{
				ShowPrompts();
				ShowInfoPops();
				// Check the status of both services, if we find the client service
				// stopped then set the notify icon to "not running"
				m_ServiceController.Refresh();
				// While the client service cannot stop, the icon shows stopped and the inactivity
				// clock is reset to now. The 59-minute window therefore starts over once the
				// service comes back.
				if (!m_ServiceController.CanStop)
				{
					SetNotifyIcon(NOTIFY_ICON_TYPE.IT_STOPPED);
					LastMessageTicks = DateTime.Now.Ticks;
				}
				else
				{
					SetStateFromCurrentMessage();

					// Checked after the latest message is applied, so a fresh time stamp clears
					// the inactive state in the same tick.
					if (IsSystemInactiveButOnline())
					{
						SetNotifyIcon(NOTIFY_ICON_TYPE.IT_INACTIVE);
						notifyIcon.Text = "Backup System Inactive! - Contact Administrator!";
					}
					else
					{
						if (m_currentIconType == NOTIFY_ICON_TYPE.IT_STOPPED)
						{
							SetNotifyIcon(NOTIFY_ICON_TYPE.IT_STARTED);
						}
						else
						{
							// Trace: a Backup message resets the countdown to 2, and this branch
							// lowers it to 1 in the same tick. The next tick lowers it to 0, and
							// the tick after that restores the last started icon, about four
							// seconds after the last message.
							if ((m_currentIconType == NOTIFY_ICON_TYPE.IT_BACKUP) || (m_currentIconType == NOTIFY_ICON_TYPE.IT_RESTORE))
							{
								if (m_bResetCountdown == 0)
								{
									SetNotifyIcon(_lastStartedIconType);
								}
								else
								{
									m_bResetCountdown--;
								}
							}
							else
							{
								// Flipping between 0 and 1 on each tick loads alternate
								// initializing icons, which animates the tray icon. SetNotifyIcon
								// accepts a repeated IT_INITIALIZING for this reason.
								if (m_currentIconType == NOTIFY_ICON_TYPE.IT_INITIALIZING)
								{
									m_iInitIconState = (m_iInitIconState == 0) ? 1 : 0;
									SetNotifyIcon(NOTIFY_ICON_TYPE.IT_INITIALIZING);
								}
							}
						}
					} 
				}
			} 
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		// Stuff from Reciever

		// IPC Monitor thread and current message stuff
		private void SetStateFromCurrentMessage()
		{
			try
			{
				// Only the most recent message is seen here. If several arrive between ticks, the
				// earlier ones reach only the queues and the ring buffer, through the
				// CurrentMessage setter.
				if (CurrentMessage == LastMessage)
					return;

				LastMessage = CurrentMessage;

				bool bShowPop = false;
				String szPopMsg = "";
				bool bAutoClose = true;

				char[] seperators = {':'};
				String [] msg = CurrentMessage.Split(seperators, 3);
				if (msg.Length == 3)
				{
					// msg[0] must be a number of ticks. A non-numeric value throws and is logged
					// below, and the message is not retried because LastMessage was already
					// updated.
					LastMessageTicks = Convert.ToInt64(msg[0]);

					// first get state
					string szPreText = "";
					string szPostText = "";
					NOTIFY_ICON_TYPE   nit = NOTIFY_ICON_TYPE.IT_STOPPED;
                    if (String.Compare(msg[1], "Initializing", true) == 0)
                    {
                        nit = NOTIFY_ICON_TYPE.IT_INITIALIZING;
                    }
					else if ((String.Compare(msg[1], "Initialized", true) == 0) || (String.Compare(msg[1], "Initialized (SSL)", true) == 0))
					{
						// Initialized takes effect only after an initializing, inactive or stopped
						// state. Repeats while running neither change the icon nor show the
						// started alert again.
						if ((m_currentIconType == NOTIFY_ICON_TYPE.IT_INITIALIZING) ||
							(m_currentIconType == NOTIFY_ICON_TYPE.IT_INACTIVE) ||
							(m_currentIconType == NOTIFY_ICON_TYPE.IT_STOPPED))
						{
							nit = String.Compare(msg[1], "Initialized", true) == 0 ? NOTIFY_ICON_TYPE.IT_STARTED : NOTIFY_ICON_TYPE.IT_STARTED_SSL;
							bShowPop = true;
							szPopMsg = "The backup system has started.";
							if (nit == NOTIFY_ICON_TYPE.IT_STARTED_SSL)
								szPopMsg += "\r\n\r\nSecure (SSL) server connection active.";
						}
						else
						{
							return;
						}
					}
					else if (String.Compare(msg[1], "Warning", true) == 0)
					{
						nit = NOTIFY_ICON_TYPE.IT_WARNING;
						// A warning alert appears only when its text differs from the last message
						// text. A repeated warning updates the icon without another alert, and the
						// alert stays until dismissed.
						if (m_szLastMessageText != msg[2])
						{
							bShowPop = true;
							szPopMsg = msg[2];
							bAutoClose = false;
						}
					}
					else if (String.Compare(msg[1], "Backup", true) == 0)
					{
						nit = NOTIFY_ICON_TYPE.IT_BACKUP;
						szPreText = "Backed up '";
						szPostText = "'";
					}
					else if (String.Compare(msg[1], "Restore", true) == 0)
					{
						nit = NOTIFY_ICON_TYPE.IT_RESTORE;
						szPreText = "Restored '";
						szPostText = "'";
					}
					else if (String.Compare(msg[1], "InfoFlash", true) == 0)
					{
						return;
					}
					else if (String.Compare(msg[1], "InfoPopup", true) == 0)
					{
						return;
					}
					else
					{
						return;
					}

					// Keeps the last 48 characters behind "...". With the 11-character "Backed up
					// '" prefix and the closing quote, the tooltip is at most 63 characters. For
					// example, a 70-character path shows only its final 48 characters.
					string szShortenedMsg = msg[2];
					if (szShortenedMsg.Length > 48)
						szShortenedMsg = "..." + szShortenedMsg.Substring(szShortenedMsg.Length-48);
					notifyIcon.Text = szPreText + szShortenedMsg + szPostText;
					m_szLastMessageText = msg[2];

					SetNotifyIcon(nit);

					if (bShowPop)
						ShowPopup(szPopMsg, bAutoClose);
				}
				else
				{
					m_log.Log(DDSErrorLib.LBLogger.Level.LEVEL_WARNING, "Invalid messsage format", CurrentMessage);
				}

				// Reached only by messages not returned early above, including ones with a bad
				// format.
				m_bResetCountdown = 2;
			}
			catch(Exception ex)
			{
				m_log.LogException(ex);
			}
		}

        /// <summary>
        /// Loads icons from embedded resources while holding lock(this), the same lock the message
        /// accessors use. The started and stopped states set their own tooltip; other states keep
        /// whatever tooltip the caller wrote.
        /// </summary>
        private void SetNotifyIcon(NOTIFY_ICON_TYPE it)
        {
            /////
            //
            // It's possible we received multiple messages that requests us to change to the
            // same icon type. We don't need to do so again. But we need the same treatment as
            // NOTIFY_ICON_TYPE.IT_INITIALIZING
            //
            // This is because NOTIFY_ICON_TYPE.IT_INITIALIZING is going to animate the tray icon
            // with two icons. So if we don't treat the icon the same, it will not get animated.
            //
            /////
            if ((m_currentIconType == NOTIFY_ICON_TYPE.IT_INITIALIZING) || (m_currentIconType != it))
            {
                lock (this)
                {
                    m_currentIconType = it;

                    if ((it == NOTIFY_ICON_TYPE.IT_STARTED) || (it == NOTIFY_ICON_TYPE.IT_STARTED_SSL))
                    {
                        // Remembered so the timer can return from a backup or restore icon to the
                        // matching plain or SSL started icon.
                        _lastStartedIconType = it;
                        string iconName = (it == NOTIFY_ICON_TYPE.IT_STARTED) ? "ValneTro.SysTrayIcon_Started.ico" : "ValneTro.SysTrayIcon_Started_SSL.ico";
                        // Resource names carry the ValneTro namespace prefix and must match
                        // the embedded icon files.
                        Stream s = GetType().Assembly.GetManifestResourceStream(iconName);
                        notifyIcon.Icon = new Icon(s);
                        notifyIcon.Text = Application.ProductName + " Workstation Running";
                    }
                    else if (it == NOTIFY_ICON_TYPE.IT_STOPPED)
                    {
                        Stream s = GetType().Assembly.GetManifestResourceStream("ValneTro.SysTrayIcon_Stopped.ico");
                        notifyIcon.Icon = new Icon(s);
                        notifyIcon.Text = Application.ProductName + " Workstation Stopped";
                    }
                    else if (it == NOTIFY_ICON_TYPE.IT_INITIALIZING)
                    {
                        // m_iInitIconState picks between the resources ending in _0.ico and
                        // _1.ico.
                        Stream s = GetType().Assembly.GetManifestResourceStream("ValneTro.SysTrayIcon_Initializing_" + m_iInitIconState + ".ico");
                        notifyIcon.Icon = new Icon(s);
                    }
                    else if (it == NOTIFY_ICON_TYPE.IT_BACKUP)
                    {
                        Stream s = GetType().Assembly.GetManifestResourceStream("ValneTro.SysTrayIcon_Backup.ico");
                        notifyIcon.Icon = new Icon(s);
                    }
                    else if (it == NOTIFY_ICON_TYPE.IT_RESTORE)
                    {
                        Stream s = GetType().Assembly.GetManifestResourceStream("ValneTro.SysTrayIcon_Restore.ico");
                        notifyIcon.Icon = new Icon(s);
                    }
					else if (it == NOTIFY_ICON_TYPE.IT_WARNING)
					{
						Stream s = GetType().Assembly.GetManifestResourceStream("ValneTro.SysTrayIcon_Warning.ico");
						notifyIcon.Icon = new Icon(s);
					}
					else if (it == NOTIFY_ICON_TYPE.IT_INACTIVE)
					{
						// Inactive reuses the warning icon; the timer sets the inactive tooltip
						// itself.
						Stream s = GetType().Assembly.GetManifestResourceStream("ValneTro.SysTrayIcon_Warning.ico");
						notifyIcon.Icon = new Icon(s);
					}
                }
            }
        }

		public delegate void CloseItCallback();

		public delegate void MessageCallback();
		/// <summary>
		/// Starts as initializing, so a backup or restore icon seen before any started state falls
		/// back to the initializing icon.
		/// </summary>
		private NOTIFY_ICON_TYPE _lastStartedIconType = NOTIFY_ICON_TYPE.IT_INITIALIZING;

		/// <summary>
		/// Called from Load; a second call returns at once while the thread reference is set. The
		/// timer is enabled only after the worker is running, so ticks never read state before the
		/// IPC channel is being polled.
		/// </summary>
		public void StartMessageSystem()
		{
			if (m_messageThread != null)
				return;
			// Non-blocking worker thread
			QuitThread = false;
			m_messageThread = new Thread(new ThreadStart(MessagingWorkerPoint));
			m_messageThread.Priority = ThreadPriority.Normal;
			m_messageThread.Start();
			// Spins until the new thread is alive or no longer flagged Unstarted.
			do 
			{
			} while (!m_messageThread.IsAlive && (m_messageThread.ThreadState & ThreadState.Unstarted) != 0);

            timerServiceStatus.Enabled = true;


		}

		/// <summary>
		/// Blocks the UI thread in Join until the worker leaves its loop, which happens after its
		/// current GetData call returns. Any exception here is ignored so that closing proceeds.
		/// </summary>
		public void StopMessageSystem()
		{
			try
			{
				if (m_messageThread != null)
				{
					QuitThread = true;
					m_messageThread.Join();
					m_messageThread = null;
				}
			}
			catch
			{
			}
			Console.WriteLine("StopMessageSystem exiting...");
		}

		
		/// <summary>
		/// Read by the worker thread and written by the UI thread, hence the lock on each access.
		/// </summary>
		public bool QuitThread
		{
			get
			{
				lock(this)
				{
					return m_bQuitThread;
				}
			}
			set
			{
				lock(this)
				{
					m_bQuitThread = value;
				}
			}
		}

		/// <summary>
		/// Worker thread body. If the channel fails to open, it logs and ends, leaving the timer to
		/// show only the service state. Each successful read replaces CurrentMessage, and the
		/// channel is closed in finally whatever ends the loop.
		/// </summary>
		public void MessagingWorkerPoint()
		{
			ClientMonitorComms s2m_Comms = new ClientMonitorComms();

			try
			{
				if (!s2m_Comms.OpenIPC(true))
				{
					m_log.Log("Failed to open Messaging Pipe.");
					return;
				}

				while(!QuitThread) 
				{
					string szSTMMsg = "";

					// GetData is given 1000 as its wait argument. The loop rechecks QuitThread
					// after every call, whether or not data arrived.
					if (s2m_Comms.GetData(ref szSTMMsg, 1000))
					{
                        CurrentMessage = szSTMMsg;
					}
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			finally
			{
				s2m_Comms.CloseIPC();
			}
		}

		// Thread safe accessor for notification stuff
		private string CurrentMessage
		{
			get
			{
				lock(this)
				{ 
					return m_szCurrentMessage;
				}
			}
			set
			{
				lock(this)
				{
					bool bThreadReady = true;
					m_szCurrentMessage = value;

					// Matching covers the whole string, so any message containing InfoPopup or
					// InfoFlash is queued for an alert. A seventh pending alert is dropped.
					if ((m_szCurrentMessage.IndexOf("InfoPopup")!=-1)||(m_szCurrentMessage.IndexOf("InfoFlash")!=-1))
					{
						lock (m_arInfoPops.SyncRoot)
						{
							if (m_arInfoPops.Count < 6)
								m_arInfoPops.Add(m_szCurrentMessage);
						}
					}
					else if (m_szCurrentMessage.IndexOf("PromptBackupStart")!=-1)
					{
						// Only one start-backup prompt can be pending; later ones are dropped
						// until ShowPrompts clears the queue. Prompts are also kept out of the
						// history buffer.
						lock (m_arPrompts.SyncRoot)
						{
							if (m_arPrompts.Count == 0)
								m_arPrompts.Add(m_szCurrentMessage);
						}
						bThreadReady = false;
					}
					if (bThreadReady)
						AddToMessageBuffer(m_szCurrentMessage);
				}
			}
		}

		/// <summary>
		/// Example: after slot 199 is written, the position becomes 200, which equals the size, and
		/// wraps to 0.
		/// </summary>
		private void AddToMessageBuffer(string szMsg)
		{
			lock (m_szMsgBuffer.SyncRoot)
			{
				m_szMsgBuffer[m_iNextMsgBufferPos++] = szMsg;
				if (m_iNextMsgBufferPos == MESSAGE_BUFFER_SIZE)
					m_iNextMsgBufferPos = 0;
			}
		}

		/// <summary>
		/// Returns the 200 slots in slot order, with null for unused ones, then empties the buffer.
		/// After a wrap the oldest entry is not first. Each call sees only the messages added since
		/// the previous call.
		/// </summary>
		public string[] GetMessages()
		{
			string[] szMsgBufferCopy = null;
			lock(m_szMsgBuffer.SyncRoot)
			{ 
				szMsgBufferCopy = new string[m_szMsgBuffer.Length];
				m_szMsgBuffer.CopyTo(szMsgBufferCopy, 0);

				for(int i = 0;  i != m_szMsgBuffer.Length; i++)
				{
					m_szMsgBuffer[i] = null;
				}
				m_iNextMsgBufferPos = 0;
			}
			return szMsgBufferCopy;
		}

		private string LastMessage
		{
			get
			{
				lock(this)
				{ 
					return m_szLastMessage;
				}
			}
			set
			{
				lock(this)
				{ 
					m_szLastMessage = value;
				}
			}
		}

		/// <summary>
		/// Compared with DateTime.Now by IsSystemInactiveButOnline. It is written both by the timer
		/// while the service is stopped and by message parsing.
		/// </summary>
		private long LastMessageTicks
		{
			get
			{
				lock(this)
				{ 
					return m_lLastMessageTicks;
				}
			}
			set
			{
				lock(this)
				{ 
					m_lLastMessageTicks = value;
				}
			}
		}

        private void ClientMonitorForm_Load(object sender, EventArgs e)
        {
            StartMessageSystem();
        }

        private void ShowStartBackupPromptPopup()
        {
            // Prompts arriving before the stored reminder time are dropped without showing a
            // dialog.
            if (DateTime.Now > m_dtNextReminderTime)
            {
                StartBackupPopup startBackupPopup = new StartBackupPopup();
                startBackupPopup.ThisProductName = Application.ProductName;
                DialogResult result = startBackupPopup.AnimatedShowDialog(this);
                startBackupPopup.Dispose();
                // OK with BackupDataNow starts a backup through the scheduler channel; OK without
                // it postpones by the chosen minutes. Any other result leaves the reminder
                // unchanged, so the next prompt asks again.
                if (result == DialogResult.OK)
                {
                    if (startBackupPopup.BackupDataNow)
                    {
                        InitiateRescan();
                    }
                    else
                    {
                        SetBackupReminderTime(startBackupPopup.ReminderTimeInMinutes);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is shown while Show Popups is unchecked. The alert is resized to fit the text
        /// before each Show.
        /// </summary>
        private void ShowPopup(string szBody, bool bAutoClose)
        {
            if (!menuItem6.Checked)
                return;

            radDesktopAlert.CaptionText = _product;
            radDesktopAlert.ContentText = szBody;
            radDesktopAlert.AutoClose = bAutoClose;
            SetDesktopAlertSize();

            radDesktopAlert.Show();
        }


        private void SetDesktopAlertSize()
        {
            try
            {
                MeasurementGraphics measureGraphics = MeasurementGraphics.CreateMeasurementGraphics();
                SizeF resultSize = measureGraphics.Graphics.MeasureString(radDesktopAlert.ContentText, Font, radDesktopAlert.FixedSize.Width - _radDesktopAlertTextMeasureBorderWidth);
                // Example: with the designer width of 340, the text wraps at 320 pixels in the
                // form's font. A measured height of 40 gives 110, while anything over 130 is
                // capped at 200. The width is left unchanged, and on error the previous size
                // remains.
                radDesktopAlert.FixedSize = new Size(radDesktopAlert.FixedSize.Width, Math.Min((int)(resultSize.Height) + _radDesktopAlertTextMeasureTitleHeight, _maxAlertHeight));
            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
            }
        }


        /// <summary>
        /// Stops and joins the worker thread, then closes the three signallers opened in the
        /// constructor.
        /// </summary>
        private void ClientMonitorForm_Closing(object sender, CancelEventArgs e)
        {
            StopMessageSystem();
			m_backupStopSignaller.Close();
			m_doingBackupSignaller.Close();
			m_clientOpCancelSignaller.Close();
        }

        private void ClientMonitorForm_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The activity item is disabled while its modal dialog is open, so a second one cannot be
        /// started from the tray, and it is enabled again afterwards.
        /// </summary>
        private void menuItem1_Click(object sender, EventArgs e)
        {
            contextMenu.MenuItems[MENUITEM_ACTIVITY_MONITOR].Enabled = false;
            ActivityLogDlg dlg = new ActivityLogDlg();
            dlg.Owner = this;
            dlg.ShowDialog(this);
            dlg.Dispose();
            contextMenu.MenuItems[MENUITEM_ACTIVITY_MONITOR].Enabled = true;
        }

        private void menuItem5_Click(object sender, EventArgs e)
        {
            string szShellRoot = GetAppFolder();

            ClientMonitorForm.Win32.ShellExecute(this.Handle, "open", Path.Combine(szShellRoot, @"LBClientManager\LBClientManager.exe"), "", "", ClientMonitorForm.Win32.SW_SHOWNORMAL);
        }

        /// <summary>
        /// Example: a stored value of "C:\Tools\ShellFileVersionsApp\ShellFileVersionsApp.exe" is
        /// lowercased and cut after "c:\tools\", keeping the backslash. If the suffix is absent,
        /// the whole lowercased value is returned. Without the value the result is empty, so the
        /// settings program path stays relative.
        /// </summary>
        private string GetAppFolder()
        {
            string szShellRoot = "";
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                string szRegKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
                rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(szRegKey, false);

                Object oData = rk.GetValue("ShellCMExe");
                if (oData != null)
                {
                    szShellRoot = oData.ToString().ToLower();
                    int iLoc = szShellRoot.IndexOf(@"\shellfileversionsapp\shellfileversionsapp.exe");
                    if (iLoc != -1)
                        szShellRoot = szShellRoot.Substring(0, iLoc + 1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                if (rk != null)
                    rk.Close();
            }
            return szShellRoot;
        }

        /// <summary>
        /// On an OS name containing "Vista", the flag is set without checking roles; elsewhere
        /// either role suffices. A failure in one IsInRole check is logged and counts as not in
        /// that role. If the whole check fails, the flag stays false.
        /// </summary>
        private void CheckUserRole()
        {
            try
            {
                string szVersion = OSInfo.GetOSName();
                if (szVersion.IndexOf("Vista") != -1)
                {
                    m_bIsAdminOrBO = true;
                    return;
                }

                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                WindowsPrincipal principal = (WindowsPrincipal)Thread.CurrentPrincipal;
                WindowsIdentity identity = (WindowsIdentity)principal.Identity;

                // Bool used for testing whether the user is a local sys admin
                bool bIsAdmin = false;
                try
                {
                    bIsAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch (Exception ex)
                {
                    m_log.LogException(ex);
                }

                // Bool used for testing whether the user is a backup operator
                bool bIsBackupOperator = false;
                try
                {
                    bIsBackupOperator = principal.IsInRole(WindowsBuiltInRole.BackupOperator);
                }
                catch (Exception ex)
                {
                    m_log.LogException(ex);
                }

                if ((!bIsAdmin) && (!bIsBackupOperator))
                    m_bIsAdminOrBO = false;
                else
                    m_bIsAdminOrBO = true;
            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
            }
        }

        /// <summary>
        /// Holds the ShellExecute import used to launch the settings program; SW_SHOWNORMAL is the
        /// only constant this form passes.
        /// </summary>
        private class Win32
        {
            public const int SW_HIDE = 0;
            public const int SW_SHOWNORMAL = 1;
            public const int SW_NORMAL = 1;
            public const int SW_SHOWMINIMIZED = 2;
            public const int SW_SHOWMAXIMIZED = 3;
            public const int SW_MAXIMIZE = 3;
            public const int SW_SHOWNOACTIVATE = 4;
            public const int SW_SHOW = 5;
            public const int SW_MINIMIZE = 6;
            public const int SW_SHOWMINNOACTIVE = 7;
            public const int SW_SHOWNA = 8;
            public const int SW_RESTORE = 9;
            public const int SW_SHOWDEFAULT = 10;


            [DllImport("shell32.dll")]
            public static extern IntPtr ShellExecute( IntPtr hwnd, string szOperation, string szFile, string szParameters, string szDir, int nShowCmd );
        }

        /// <summary>
        /// Toggles before saving, so the stored value is the new state. SetupUI reads it back at
        /// the next start, and CreateSubKey creates the key if needed.
        /// </summary>
        private void menuItem6_Click(object sender, EventArgs e)
        {
            menuItem6.Checked = !menuItem6.Checked;

            string szRegKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client Monitor\";
            Microsoft.Win32.RegistryKey rk = null;
            try
            {
                rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(szRegKey);
                rk.SetValue("ShowPopups", Convert.ToBoolean(menuItem6.Checked));

            }
            catch (Exception ex)
            {
                m_log.LogException(ex);
            }
            finally
            {
                if (rk != null)
                    rk.Close();
            }

        }

        /// <summary>
        /// Double-click opens the settings program only when the Settings item is visible, so it
        /// follows the same role and OS rules as the menu.
        /// </summary>
        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (contextMenu.MenuItems[MENUITEM_SETTINGS].Visible)
            {
                string szShellRoot = GetAppFolder();
                ClientMonitorForm.Win32.ShellExecute(this.Handle, "open", Path.Combine(szShellRoot, @"LBClientManager\LBClientManager.exe"), "", "", ClientMonitorForm.Win32.SW_SHOWNORMAL);
            }
        }

        /// <summary>
        /// Icon states chosen by SetNotifyIcon; the numeric values are only compared in memory
        /// here.
        /// </summary>
        private enum NOTIFY_ICON_TYPE
        {
            IT_STOPPED = 0,
            IT_STARTED = 1,
            IT_STARTED_SSL = 2,
            IT_INITIALIZING = 3,
            IT_BACKUP = 4,
            IT_RESTORE = 5,
            IT_WARNING = 6,
            IT_INACTIVE = 7
        }
    }
}

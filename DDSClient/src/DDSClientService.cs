using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;

using DDSErrorLib;

namespace DDSClient
{
    /// <summary>
    /// The client service: its OnStart starts DDSClientMain, its OnStop stops it.
    /// </summary>
    public class DDSClientService : ServiceBase
    {
        private System.ComponentModel.Container components;

        /// <summary>
        /// A service has no window for an error message, so unhandled exceptions go to the log.
        /// </summary>
        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            LBLogger log = new LBLogger("DDSClient - Unhandled exception");
            log.LogException(e);
            log.Trace("UnhandledExceptionHandler - stack trace");
        }

        /// <summary>
        /// The client object is created once with the service, so a restart after a power event
        /// reuses the same DDSClientMain.
        /// </summary>
        private DDSClientMain m_ddsClient = new DDSClientMain();
        private bool m_bSuspended = false;

        /// <summary>
        /// The name the backup servers know this client by: the computer's name, "-" and the client's
        /// CNS (kept under the client service's key), the form that the console and the server's
        /// reports read.
        /// </summary>
        public static string ClientName
        {
            get
            {
                object cns = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\TelroLin Software\ObnoTra\ObnoTra Client Service", "CNS", null);
                // With no CNS value the name is just the computer name, with no trailing "-".
                return System.Windows.Forms.SystemInformation.ComputerName + (cns == null ? "" : "-" + cns);
            }
        }

        public DDSClientService()
        {
            InitializeComponent();
        }

        static void Main()
        {
            // The handler is hooked before ServiceBase.Run, so exceptions thrown while the service
            // starts are logged too.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            ServiceBase[] ServicesToRun = new ServiceBase[] { new DDSClientService() };

            ServiceBase.Run(ServicesToRun);
        }

        private void InitializeComponent()
        {
            this.CanHandlePowerEvent = true;
            this.CanShutdown = true;
            this.ServiceName = "ObnoTra Client Service";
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

        protected override void OnStart(string[] args)
        {
            doStart();
        }

        private void doStart()
        {
            string sErr = "";
            if (!m_ddsClient.Start(ClientName, ref sErr))
            {
                LBLogger log = new LBLogger("DDSClient");
                log.Log(LBLogger.Level.ALWAYS, sErr);
                EventLog.WriteEntry(sErr, EventLogEntryType.Error);
                // Throwing from OnStart makes the service control manager report a failed start.
                // When called from OnPowerEvent, the throw skips resetting m_bSuspended, so the
                // next resume event tries again.
                throw new Exception("The ObnoTra Client Service failed to start.  " + sErr);
            }
        }

        protected override void OnStop()
        {
            m_ddsClient.Stop();
        }

        protected override void OnShutdown()
        {
            m_ddsClient.Stop();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            switch (powerStatus)
            {
                // The client is stopped already at QuerySuspend. If the suspend is then refused,
                // QuerySuspendFailed restarts it through m_bSuspended.
                case PowerBroadcastStatus.QuerySuspend:
                case PowerBroadcastStatus.Suspend:
                    m_ddsClient.Stop();
                    m_bSuspended = true;
                    break;
                case PowerBroadcastStatus.QuerySuspendFailed:
                case PowerBroadcastStatus.ResumeCritical:
                case PowerBroadcastStatus.ResumeSuspend:
                case PowerBroadcastStatus.ResumeAutomatic:
                    // ResumeCritical follows a suspend that sent no earlier notice, so it restarts
                    // even when m_bSuspended is false. The other events restart only a client this
                    // service stopped.
                    if (m_bSuspended || powerStatus == PowerBroadcastStatus.ResumeCritical)
                    {
                        doStart();
                        m_bSuspended = false;
                    }
                    break;
            }
            return base.OnPowerEvent(powerStatus);
        }
    }
}

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;

using DDSErrorLib;

namespace DDSServer
{
    public class DDSServerService : ServiceBase
    {
        private System.ComponentModel.Container components;

        /////////////////////////////////////////////////////////////////////////
        // DDSServerService::UnhandledExceptionHandler
        //
        // Since the program is running as a service, there is
        // no process for an error message to be displayed.
        // This method will write the exception to the log file.
        //

        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            LBLogger log = new LBLogger("DDSServer - Unhandled exception");
            log.LogException(e);
            log.Trace("UnhandledExceptionHandler - stack trace");
        }

        /////////////////////////////////////////////////////////////////////////

        private DDSServerAsync m_ddsServer = new DDSServerAsync();

        public DDSServerService()
        {
            InitializeComponent();
        }

        static void Main()
        {
            AppDomain MyDomain = AppDomain.CurrentDomain;
            MyDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { new DDSServerService() };

            ServiceBase.Run(ServicesToRun);
        }

        private void InitializeComponent()
        {
            this.CanShutdown = true;
            // The name the server manager (023) controls: one service per server instance.
            this.ServiceName = "ObnoTra Server Service";
            if (WelbeTix.ServerInstanceInfo.InstanceName.Length > 0)
            {
                this.ServiceName += " - " + WelbeTix.ServerInstanceInfo.InstanceName;
            }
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

        /// <summary>
        /// Set things in motion so your service can do its work.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            string sErr = "";
            if (!m_ddsServer.Start(System.Windows.Forms.SystemInformation.ComputerName, ref sErr))
            {
                LBLogger log = new LBLogger("DDSServerService");
                log.Log(LBLogger.Level.Error, sErr);
                // Throwing here makes the service controller report a failed start.
                throw new Exception("The ObnoTra Server failed to start: " + sErr);
            }
        }

        /// <summary>
        /// Stop this service.
        /// </summary>
        protected override void OnStop()
        {
            m_ddsServer.Stop();
        }

        /// <summary>
        /// At machine shutdown Windows calls this instead of OnStop.
        /// </summary>
        protected override void OnShutdown()
        {
            m_ddsServer.Stop();
        }
    }
}

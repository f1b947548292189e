using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;

using AlmeVo;
using DDSErrorLib;

namespace PribeTix
{
    public class PribeTix : ServiceBase
    {
        private System.ComponentModel.Container components;

        /////////////////////////////////////////////////////////////////////////
        // PribeTix::UnhandledExceptionHandler
        //
        // Generic code to handle un-handled exceptions....
        // Since the program is running as a service, there is
        // no process for an error message to be displayed.
        // This method will write the exception to the log file.
        //

        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            LBLogger log = new LBLogger("PribeTix - Unhandled exception");
            log.LogException(e);
            log.Trace("UnhandledExceptionHandler - stack trace");
        }

        /////////////////////////////////////////////////////////////////////////

        private AlmeVo.AlmeVoMain m_almeVo = new AlmeVoMain();
        private bool m_bSuspended = false;
        public PribeTix()
        {
            // This call is required by the Windows.Forms Component Designer.
            InitializeComponent();
        }

        static void Main()
        {
            // Include an un-handled exception hander in the application...
            AppDomain MyDomain = AppDomain.CurrentDomain;
            // Registered before the service object is built, so exceptions from the constructor
            // and from any later thread are logged.
            MyDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { new PribeTix() };

            ServiceBase.Run(ServicesToRun);
        }

        private void InitializeComponent()
        {
            this.CanHandlePowerEvent = true;
            this.CanShutdown = true;
            this.ServiceName = "ObnoTra Scheduler Service";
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
            doStart();
        }

        private void doStart()
        {
            string sErr = "";
            if (!m_almeVo.Start(System.Windows.Forms.SystemInformation.ComputerName, ref sErr))
            {
                EventLog.WriteEntry(sErr, EventLogEntryType.Error);
                // Throwing here makes the service controller report a failed start; the reason
                // goes to the event log first. The throw also leaves OnPowerEvent if a restart
                // after resume fails.
                throw new Exception("The ObnoTra Scheduler Service failed to start.  Check the Event Log for more information.");
            }
        }

        /// <summary>
        /// Stop this service.
        /// </summary>
        protected override void OnStop()
        {
            m_almeVo.Stop();
        }

        /// <summary>
        /// At machine shutdown Windows calls this instead of OnStop.
        /// </summary>
        protected override void OnShutdown()
        {

            m_almeVo.Stop();

        }

        // Handle Power change events.
        // -- When the machine comes back online after sleeping, the service
        // -- may not appear to be running.
        // -- This handler will try to shut things down / resume when
        // -- the power state switches.
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            switch (powerStatus)
            {
                // Stopping on the query already means QuerySuspend and Suspend can both call Stop
                // during one sleep.
                case PowerBroadcastStatus.QuerySuspend:
                case PowerBroadcastStatus.Suspend:
                    {
                        m_almeVo.Stop();
                        m_bSuspended = true;
                        break;
                    }
                // A cancelled suspend follows a QuerySuspend that already stopped the scheduler,
                // so it is started again.
                case PowerBroadcastStatus.QuerySuspendFailed:
                case PowerBroadcastStatus.ResumeCritical:
                case PowerBroadcastStatus.ResumeSuspend:
                case PowerBroadcastStatus.ResumeAutomatic:
                    {
                        if (m_bSuspended || powerStatus == PowerBroadcastStatus.ResumeCritical)
                        {
                            doStart();
                            m_bSuspended = false;
                        }
                        break;
                    }
                case PowerBroadcastStatus.PowerStatusChange:
                case PowerBroadcastStatus.BatteryLow:
                default:
                    {
                        break;
                    }
            }
            // The base returns true, which also grants a QuerySuspend request.
            return base.OnPowerEvent(powerStatus);
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace PribeTix
{
    /// <summary>
    /// RunInstaller(true) lets InstallUtil find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Public Constructor for ProjectInstaller.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ServiceName must match PribeTix's ServiceName. The dependency makes the service
        /// controller start the client service before this one.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            // 
            // serviceProcessInstaller1
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.ServiceName = "ObnoTra Scheduler Service";
            this.serviceInstaller1.ServicesDependedOn = new string[] { "ObnoTra Client Service" };
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;

            this.serviceInstaller1.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_BeforeUninstall);
            this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);

            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {this.serviceProcessInstaller1,
                                                       this.serviceInstaller1});

        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            // NOTE:
            //
            // Don't automatically start the service at this point.
            // We want the Client Service to start first!
        }

        private void serviceInstaller1_BeforeUninstall(object sender, InstallEventArgs e)
        {  
        }
    }
}

/*
 * Registers the agent as a Windows service at install time, adding a process installer that runs
 * it under LocalSystem and a service installer that starts it automatically.
 */
using System.ComponentModel;
using System.Configuration.Install;


namespace Drasazo.Applicare.DotNetAgent.WinServer
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            // Fills Installers here so both child installers exist before any install or uninstall
            // step runs.
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            _serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            _serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            _serviceProcessInstaller.Password = null;
            _serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            _serviceInstaller.ServiceName = "Drasazo Applicare .Net Agent Server";
            _serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            //
            Installers.AddRange(new System.Configuration.Install.Installer[] {
            _serviceProcessInstaller,
            _serviceInstaller});

        }

        private IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller _serviceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller _serviceInstaller;
    }
}

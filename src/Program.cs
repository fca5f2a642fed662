using System;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;

namespace BelneLia.AspenOperatorTraining.Service
{
    /// <summary>
    /// RunInstaller lets installutil find this installer. ServiceName must equal AOTService's
    /// ServiceName, and LocalSystem needs no username or password.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller AOTServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller AOTServiceInstaller;

        public ProjectInstaller()
        {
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
            this.AOTServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.AOTServiceInstaller = new System.ServiceProcess.ServiceInstaller();

            this.AOTServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.AOTServiceProcessInstaller.Password = null;
            this.AOTServiceProcessInstaller.Username = null;

            this.AOTServiceInstaller.ServiceName = "Aspen Operator Training Service";

            this.Installers.AddRange(new Installer[]{this.AOTServiceProcessInstaller,this.AOTServiceInstaller});
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            // With no arguments the process runs under the service control manager. Any argument
            // runs it in a console until input is read, and then it closes.
            if (args.Length == 0)
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                    new AOTService()
                };
                System.ServiceProcess.ServiceBase.Run(ServicesToRun);
            }
            else
            {
                var srv = new AOTService();
                srv.Start();
                System.Console.Read();
                srv.Close();
            }
        }
    }
}

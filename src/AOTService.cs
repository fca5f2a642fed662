using System.ServiceModel;
using BelneLia.AspenOperatorTraining.ServiceWrapper;

namespace BelneLia.AspenOperatorTraining.Service
{
    public class AOTService : System.ServiceProcess.ServiceBase
    {
        private System.ComponentModel.IContainer components = null;

        public AOTService()
        {
            InitializeComponent();
        }

        public ServiceHost serviceHost;
        /// <summary>
        /// Closes any previous host so that a repeated Start does not leave two hosts open. The
        /// wrapper is replaced and initialized before the host opens, so the first request finds it
        /// set and the constructor does not build a second one.
        /// </summary>
        public void Start()
        {
            if (serviceHost != null)
            {
                serviceHost.Close();
            }
            AOTConnectService.Wrapper = new AOTWrapper();
            AOTConnectService.Wrapper.Initialize();
            serviceHost = new ServiceHost(typeof(AOTConnectService));
            serviceHost.Open();

            // Start OWIN host 
            AOTServicePushPump.Initializer("http://*:11080");
        }
        protected override void OnStart(string[] args)
        {
            Start();
        }

        protected override void OnStop()
        {
            Close();
        }
        /// <summary>
        /// Projects are closed while the host is still open. serviceHost is cleared so that a later
        /// Start or Close does not touch the closed host.
        /// </summary>
        public void Close()
        {
            if (AOTConnectService.Wrapper != null)
                AOTConnectService.Wrapper.CloseAllProjects();
            if (serviceHost != null)
            {
                serviceHost.Close();
                serviceHost = null;
            }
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
            components = new System.ComponentModel.Container();
            this.ServiceName = "Aspen Operator Training Service";
        }
    }
}

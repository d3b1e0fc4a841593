using DravoTia.server;
using LansaDex.windowsService;
using System.Diagnostics.Eventing.Reader;
using System.ServiceModel;

namespace DravoTia.service
{
    public class DravoTiaService :  System.ServiceProcess.ServiceBase
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Service instance handling the service logic
        /// </summary>
        public IWindowsService ServiceInstance { get; private set; }


        /// <summary>
        /// Intialize the service
        /// </summary>
        /// <param name="serviceInstance">the service instance handling the logic</param>
        public DravoTiaService(IWindowsService serviceInstance)
            : this()
        {
            this.ServiceInstance = serviceInstance;
            this.CanStop = true;
        }
        /// <summary>
        /// Initialize the service
        /// </summary>
        public DravoTiaService()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Run on service start
        /// </summary>
        protected override void OnStart(string[] args)
        {
            this.ServiceInstance.OnStart(args);
        }

        /// <summary>
        /// Run on service stop
        /// </summary>
        protected override void OnStop()
        {
            this.ServiceInstance.OnStop();
        }

        /// <summary>
        /// Called on dispose of the service
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///  Define the service attributes
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoLog = false;
            this.ServiceName = "DravoTiaService";
        }
    }

}

/*
 * Runs the service logic behind the Windows service host. OnStart initialises logging, firewall,
 * service and COM through ServiceConfig, opens a WCF host for IPCService, and then checks for
 * local printers. OnStop closes the IPC host before stopping the service. The logger is checked
 * for null at each use, so start and stop proceed even when initLogger produced none.
 */
using DravoTia.contracts;
using DravoTia.server;
using LansaDex.windowsService;
using System;
using System.ServiceModel;

namespace DravoTia.service
{
    public class DravoTiaInstance : DisposableBase, LansaDex.windowsService.IWindowsService
    {
        private RequestServer requestServer = null;

        private ServiceHost ipcServiceHost;

        /// <summary>
        /// this will be called when the service or the debug session starts
        /// </summary>
        /// <param name="args">command line arguments passed to the service</param>
        public void OnStart(string[] args)
        {
            // Initialised first so the start message below can be logged.
            ServiceConfig.initLogger();

            if (ServiceConfig.logger != null) ServiceConfig.logger.LogInfo("Starte " + ServiceConfig.serviceTitle, 100);

            ServiceConfig.initFirewall();

            ServiceConfig.initService();

            ServiceConfig.initCom();

            // The host is built from the service type alone, so endpoints and bindings come from
            // the application configuration. Open throws if none is usable, which aborts the start
            // before the success message.
            ipcServiceHost = new ServiceHost(typeof(IPCService));

            ipcServiceHost.Open();

            if (ServiceConfig.logger != null) ServiceConfig.logger.LogInfo(ServiceConfig.serviceTitle + " wurde erfolgreich gestartet.", 101);
            ServiceConfig.checkForLokalPrinters();
        }


        /// <summary>
        /// this will be called when the service or the debug session stops
        /// </summary>
        public void OnStop()
        {
            // Closed first so no IPC calls arrive while the rest stops; clearing the field makes a
            // second OnStop skip this step.
            if (ipcServiceHost != null)
            {
                ipcServiceHost.Close();
                ipcServiceHost = null;
            }

            if (requestServer != null)
            {
                requestServer.stop();
            }

            ServiceConfig.stopService();

            if (ServiceConfig.logger != null) ServiceConfig.logger.LogInfo(ServiceConfig.serviceTitle + " wurde beendet.", 102);
        }

        public void OnPause()
        {
            throw new NotImplementedException();
        }

        public void OnContinue()
        {
            throw new NotImplementedException();
        }

        public void OnShutdown()
        {
        }

        public void OnCustomCommand(int command)
        {
            throw new NotImplementedException();
        }
    }


}

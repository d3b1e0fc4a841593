/*
 * Serves the local admin channel by reading and changing the static settings held in ServiceConfig
 * and by passing printer work to the PrinterManager singleton. Each setter compares with the
 * current value first, so only a real change is saved, logged or allowed to restart anything.
 * Agent settings are saved through saveAgentConfiguration. Location and sync settings are written
 * as separate unencrypted XML files under the printer data path. SyncNow and a sync-mode change
 * both act on whichever manager the current mode selects.
 */
using System;
using DravoTia.calculator;
using DravoTia.configuration;
using DravoTia.server;
using DravoTia.structs;
using DravoTia.thinagent;
using System.IO.Compression;
using LocalAgent.enums;

namespace DravoTia.contracts
{
    public class IPCService : IIPCService
    {
        Location IIPCService.GetLocation()
        {
            return ServiceConfig.location;
        }

        AmqSyncConfig IIPCService.GetSyncConfig()
        {
            return ServiceConfig.syncConfig;
        }

        public bool GetDebugMode()
        {
            return ServiceConfig.agentConfig.logDebug;
        }

        public string GetPushUrl()
        {
            return ServiceConfig.agentConfig.pushModeUri;
        }

        public SyncModes GetSyncMode()
        {
            return ServiceConfig.agentConfig.syncMode;
        }

        public void SetDebugMode(bool debugMode)
        {
            // An unchanged value returns at once, so repeated calls neither rewrite the
            // configuration nor rebuild the logger.
            if (ServiceConfig.agentConfig.logDebug != debugMode)
            {
                ServiceConfig.agentConfig.logDebug = debugMode;
                ServiceConfig.saveAgentConfiguration();
                if (debugMode)
                {
                    ServiceConfig.logger.LogInfo("DebugLog enabled", 1);
                }
                else
                {
                    ServiceConfig.logger.LogInfo("DebugLog disabled", 1);
                }
                // The logger is rebuilt last, after the change has been saved and announced
                // through the logger that was already in place.
                ServiceConfig.initLogger();
            }
        }

        void IIPCService.SetLocation(Location location)
        {
            // A null location clears it, as a missing location.xml does at the start.
            location ??= new Location();
            ServiceConfig.location = location;
            // The timestamp is set on the instance already stored in ServiceConfig, so the
            // in-memory settings and the file carry the same value.
            location.recordTimestamp = DateTime.Now;
            location.save<Location>(ServiceConfig.printerDataPath + @"/location.xml", false);
        }

        public void SetPushUrl(string pushUrl)
        {
            // Only a different URL is saved and logged; nothing is restarted here, unlike a
            // sync-mode change.
            if (!string.Equals(ServiceConfig.agentConfig.pushModeUri, pushUrl))
            {
                ServiceConfig.agentConfig.pushModeUri = pushUrl;
                ServiceConfig.saveAgentConfiguration();
                ServiceConfig.logger.LogInfo("PushUrl set to " + pushUrl, 1);
            }
        }

        void IIPCService.SetSyncConfig(AmqSyncConfig config)
        {
            // Equals compares only the dealer number and the master agent id, and a null on either
            // side counts as unequal. A change to the timestamps alone is therefore skipped, while
            // a config lacking either id is always saved again. A null config fails here, before
            // anything is stored.
            if (!config.Equals(ServiceConfig.syncConfig))
            {
                ServiceConfig.syncConfig = config;
                config.save<AmqSyncConfig>(ServiceConfig.printerDataPath + "/syncConfig.xml", false);

                // The queue manager (only the thinAgent mode runs one) is reinitialised with a
                // fresh AmqConfig that holds its built-in connection defaults.
                ServiceConfig.amqManager?.reinit(new AmqConfig());
            }
        }

        public void SetSyncMode(SyncModes syncMode)
        {
            if (ServiceConfig.agentConfig.syncMode != syncMode)
            {
                ServiceConfig.agentConfig.syncMode = syncMode;
                ServiceConfig.saveAgentConfiguration();
                // settings changed - we stop the running operation and reinit
                ServiceConfig.stopCom();
                ServiceConfig.initCom();
                ServiceConfig.logger.LogInfo("SyncMode set to " + syncMode.ToString(), 1);
            }
        }

        public string SyncNow()
        {
            // For pullSync or any other mode the switch sends nothing, and the result is an empty
            // string in every case.
            switch (ServiceConfig.agentConfig.syncMode)
            {
                case SyncModes.pushSync:
                    ServiceConfig.pushManager.sendAgentData();
                    break;
                case SyncModes.thinAgentSync:
                    ServiceConfig.amqManager.sendAgentData();
                    break;
                default:
                    break;
            }
            return "";
        }

        // update all printers
        public void UpdateLocalPrinters()
        {
            PrinterManager.getInstance().updateLocalPrinters(PrinterUpdateEnum.Regular);
        }

        // update single printer
        public void UpdateLocalPrinter(PrinterInfo printer)
        {
            PrinterManager.getInstance().updatePrinter(printer, PrinterUpdateEnum.Regular);
        }

        // update the printers in the list
        public PrinterConfigList UpdatePrintersList()
        {
            // The config list is read after the refresh, so the caller receives the updated state.
            PrinterManager.getInstance().updatePrintersList();
            return PrinterManager.getInstance().getPrinterConfigs();
        }

        public PrinterConfigList GetPrinters()
        {
            return PrinterManager.getInstance().getPrinterConfigs();
        }

        public PrinterConfigList DeletePrinter(PrinterInfo printer)
        {
            PrinterManager.getInstance().DeletePrinter(printer);
            return PrinterManager.getInstance().getPrinterConfigs();
        }
    }
}

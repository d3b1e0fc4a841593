/*
 * The agent's settings and shared services: the localAgentConfig section of DravoTia.exe.config,
 * the data folders, the location and sync settings, the logger and what the sync mode runs.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using DravoTia.cloud;
using DravoTia.configuration;
using DravoTia.printer;
using DravoTia.server;
using DravoTia.thinagent;
using LansaDex.logging;
using LansaDex.logging.LogTargets;
using NetFwTypeLib;

namespace DravoTia
{
    /// <summary>
    /// All members are static, so these settings and services are shared by the whole process.
    /// loadAgentConfig, run by initService or initLogger, fills agentConfig and the data paths.
    /// initFirewall and initCom read agentConfig and write to logger, so the config must be loaded
    /// and initLogger must have run before either of them.
    /// </summary>
    public static class ServiceConfig
    {
        /// <summary>
        /// initLogger replaces this as a whole, and only after the file target has been added, so a
        /// reader never gets a logger without a target.
        /// </summary>
        public static ILogger logger;
        public static LocalAgentConfig agentConfig;
        public static Location location;
        public static AmqSyncConfig syncConfig;
        /// <summary>
        /// initCom sets only the member that matches syncMode. stopCom clears all three, which is
        /// why a mode change runs stopCom before initCom.
        /// </summary>
        internal static AmqManager amqManager;
        public static PushManager pushManager;
        internal static RequestServer requestServer;
        private static PrinterUpdateTimer printerUpdateTimer;
        /// <summary>
        /// Kept from loadAgentConfig because saveAgentConfiguration writes back to its FilePath, so
        /// a save can only follow a load.
        /// </summary>
        private static Configuration exeConfiguration;

        /// <summary>
        /// All four paths come from printerDataPath in loadAgentConfig. Only the base folder is
        /// created there; the models, supplies and oid paths are strings only.
        /// </summary>
        public static string printerDataPath;
        public static string oidDataPath;
        public static string modelDataPath;
        public static string suppliesDataPath;

        public static string serviceTitle = "DravoTia Local Agent";
        public static string serviceName = "DravoTiaService";
        public static string serviceVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string serviceBuild = Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
        public static string serviceBrand = "LansaDex";

        /// <summary>
        /// Reads the localAgentConfig section of DravoTia.exe.config and sets the data folders.
        /// </summary>
        private static void loadAgentConfig()
        {
            exeConfiguration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            // A missing section gives a default LocalAgentConfig, so the rest of the agent can
            // read agentConfig without null checks.
            agentConfig = (LocalAgentConfig)exeConfiguration.GetSection("localAgentConfig") ?? new LocalAgentConfig();

            printerDataPath = agentConfig.PrinterDataPath;
            // An empty or missing PrinterDataPath falls back to a "data" folder beside the
            // executable. For example, C:\Agent\DravoTia.exe gives C:\Agent\data.
            if (String.IsNullOrEmpty(printerDataPath))
            {
                printerDataPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "data");
            }
            // Creating a folder that already exists does nothing. The log file and every XML file
            // of the agent are written below this folder.
            Directory.CreateDirectory(printerDataPath);
            modelDataPath = printerDataPath + "/models";
            suppliesDataPath = printerDataPath + "/supplies";
            oidDataPath = printerDataPath + "/oid";
        }

        public static void initLogger()
        {
            // The config is loaded here only when none is loaded yet. A later call reuses the
            // current agentConfig and so picks up a changed logDebug, as the debug switch relies
            // on.
            if (agentConfig == null) loadAgentConfig();

            Logger newLogger = new Logger(agentConfig.logDebug);
            newLogger.AddLogTarget(new FileLogTarget(printerDataPath + "/DravoTia.log"));
            logger = newLogger;
        }

        public static void initFirewall()
        {
            // The rule name contains the port. After AgentNetworkPort changes, the name check
            // below looks only for a rule with the new port.
            string ruleName = serviceTitle + " " + agentConfig.AgentNetworkPort;
            try
            {
                // Any failure while the COM firewall policy is used lands in the catch and is
                // logged as a warning. The service goes on without the rule.
                INetFwPolicy2 policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                foreach (INetFwRule existing in policy.Rules)
                {
                    // A rule with the same name ends the method without logging, so repeated
                    // starts add nothing.
                    if (existing.Name == ruleName) return;
                }
                INetFwRule2 rule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                rule.Name = ruleName;
                // The rule allows only this executable on the configured local port.
                rule.ApplicationName = Assembly.GetExecutingAssembly().Location;
                rule.Protocol = 6;
                rule.LocalPorts = agentConfig.AgentNetworkPort.ToString();
                rule.Enabled = true;
                // These are the firewall profiles active when the rule is created.
                rule.Profiles = policy.CurrentProfileTypes;
                rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                policy.Rules.Add(rule);
                logger.LogInfo("Firewall-Regel " + ruleName + " angelegt", 103);
            }
            catch (Exception e)
            {
                logger.LogWarn("Firewall-Regel für Port " + agentConfig.AgentNetworkPort + " konnte nicht angelegt werden: " + e.Message, 104);
            }
        }

        public static void initService()
        {
            // The agent config is always reloaded here, even when initLogger already loaded it, so
            // agentConfig and exeConfiguration become new instances.
            loadAgentConfig();

            // When load returns null, defaults are used, so location and syncConfig are never null
            // after this method.
            location = ConfigBase.load<Location>(printerDataPath + "/location.xml", false) ?? new Location();
            syncConfig = ConfigBase.load<AmqSyncConfig>(printerDataPath + "/syncConfig.xml", false) ?? new AmqSyncConfig();
        }

        /// <summary>
        /// Writes the section's values into its element of DravoTia.exe.config and leaves the rest of
        /// the file as it is (Mono's Configuration.Save drops elements it does not know, the dllmap).
        /// </summary>
        public static void saveAgentConfiguration()
        {
            XmlDocument document = new XmlDocument();
            // Whitespace is kept so the file keeps its layout when it is written back.
            document.PreserveWhitespace = true;
            document.Load(exeConfiguration.FilePath);
            // The section is looked up only as a direct child of the root element.
            XmlElement section = (XmlElement)document.DocumentElement.SelectSingleNode("localAgentConfig");
            foreach (PropertyInformation property in agentConfig.ElementInformation.Properties)
            {
                // Each section property overwrites its attribute with an invariant-culture string;
                // for example, logDebug true is written as "True". Attributes that are not section
                // properties stay as they are.
                section.SetAttribute(property.Name, property.Converter.ConvertToInvariantString(property.Value));
            }
            document.Save(exeConfiguration.FilePath);
        }

        public static void initCom()
        {
            try
            {
                // A failure in any mode is logged with the mode name and not thrown, so the
                // service keeps running without that channel.
                switch (agentConfig.syncMode)
                {
                    case SyncModes.pullSync:
                        requestServer = new RequestServer(agentConfig.AgentNetworkPort);
                        requestServer.start();
                        break;
                    case SyncModes.pushSync:
                        pushManager = new PushManager();
                        break;
                    case SyncModes.thinAgentSync:
                        // The thin agent id is created once and saved before the manager starts,
                        // so later starts reuse the same id.
                        if (String.IsNullOrEmpty(agentConfig.thinAgentId))
                        {
                            agentConfig.thinAgentId = Guid.NewGuid().ToString();
                            saveAgentConfiguration();
                        }
                        amqManager = new AmqManager(logger);
                        amqManager.init(agentConfig.thinAgentId, new AmqConfig());
                        break;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Fehler beim Start der Kommunikation für " + agentConfig.syncMode, e, 105);
            }
        }

        public static void stopCom()
        {
            // Each manager is stopped and then set to null. A second call does nothing, and
            // initCom can start fresh.
            if (requestServer != null)
            {
                requestServer.stop();
                requestServer = null;
            }
            if (amqManager != null)
            {
                amqManager.closeConnection();
                amqManager = null;
            }
            pushManager = null;
        }

        public static void checkForLokalPrinters()
        {
            // The PrinterManager instance is created first, which loads or discovers the printers,
            // so it exists before the timer starts.
            PrinterManager.getInstance();
            printerUpdateTimer = new PrinterUpdateTimer(logger);
            printerUpdateTimer.Start();
        }

        public static void stopService()
        {
            // Communication stops first, then the timer; the printer handles are closed only after
            // both.
            stopCom();
            if (printerUpdateTimer != null)
            {
                printerUpdateTimer.Stop();
                printerUpdateTimer.Dispose();
                printerUpdateTimer = null;
            }
            // Only printers with a running reader or an open handle are closed. An error on one
            // printer is logged, and the loop goes on to the next.
            foreach (USBPrinter printer in PrinterManager.getInstance().getPrinters())
            {
                try
                {
                    if (printer.readerRunning || printer.handle != IntPtr.Zero) PCLPrinter.closePrinter(printer);
                }
                catch (Exception e)
                {
                    logger.LogError("Fehler beim Schließen von Drucker " + printer.printerName, e, 106);
                }
            }
        }

        public static string GetLocalIPAddress()
        {
            IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address != null ? address.ToString() : IPAddress.Loopback.ToString();
        }
    }
}

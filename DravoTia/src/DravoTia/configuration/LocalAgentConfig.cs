/*
 * Declares a System.Configuration section whose typed properties read and write the section's
 * attribute bag by name. An attribute that is absent yields the default declared on its property.
 * The values cover printer polling, the data directory, the master agent, the network port, USB
 * waits, which printer data to fetch, debug logging, and the sync mode and target.
 */
using System;
using System.Configuration;

namespace DravoTia.configuration
{
    public class LocalAgentConfig : ConfigurationSection
    {
        [ConfigurationProperty("version", DefaultValue = 0)]
        public int version
        {
            get { return (int)this["version"]; }
            set { this["version"] = value; }
        }

        /// <summary>
        /// The cast makes the boxed default a long, matching the getter's unboxing cast, which
        /// would throw on a boxed int.
        /// </summary>
        [ConfigurationProperty("PrinterPollInterval", DefaultValue = (long)2400000)]
        public long PrinterPollInterval
        {
            get { return (long)this["PrinterPollInterval"]; }
            set { this["PrinterPollInterval"] = value; }
        }

        /// <summary>
        /// The default is an empty string, so no data directory is set unless the attribute is
        /// present.
        /// </summary>
        [ConfigurationProperty("PrinterDataPath", DefaultValue = "")]
        public String PrinterDataPath
        {
            get { return (String)this["PrinterDataPath"]; }
            set { this["PrinterDataPath"] = value; }
        }

        [ConfigurationProperty("MasterAgent", DefaultValue = "")]
        public String MasterAgent
        {
            get { return (String)this["MasterAgent"]; }
            set { this["MasterAgent"] = value; }
        }

        [ConfigurationProperty("AgentNetworkPort", DefaultValue = 9418)]
        public int AgentNetworkPort
        {
            get { return (int)this["AgentNetworkPort"]; }
            set { this["AgentNetworkPort"] = value; }
        }

        [ConfigurationProperty("jobWaitTime", DefaultValue = 20000)]
        public int jobWaitTime
        {
            get { return (int)this["jobWaitTime"]; }
            set { this["jobWaitTime"] = value; }
        }

        [ConfigurationProperty("resultTimeout", DefaultValue = 30000)]
        public int resultTimeout
        {
            get { return (int)this["resultTimeout"]; }
            set { this["resultTimeout"] = value; }
        }

        [ConfigurationProperty("usbWaitCount", DefaultValue = 30)]
        public int usbWaitCount
        {
            get { return (int)this["usbWaitCount"]; }
            set { this["usbWaitCount"] = value; }
        }
        [ConfigurationProperty("usbWait1", DefaultValue = 200)]
        public int usbWait1
        {
            get { return (int)this["usbWait1"]; }
            set { this["usbWait1"] = value; }
        }
        [ConfigurationProperty("usbWait2", DefaultValue = 50)]
        public int usbWait2
        {
            get { return (int)this["usbWait2"]; }
            set { this["usbWait2"] = value; }
        }

        /// <summary>
        /// Alert and tray fetching default to on, while fullTrays defaults to off.
        /// </summary>
        [ConfigurationProperty("fetchAlerts", DefaultValue = true)]
        public bool fetchAlerts
        {
            get { return (bool)this["fetchAlerts"]; }
            set { this["fetchAlerts"] = value; }
        }

        [ConfigurationProperty("fetchTrays", DefaultValue = true)]
        public bool fetchTrays
        {
            get { return (bool)this["fetchTrays"]; }
            set { this["fetchTrays"] = value; }
        }

        [ConfigurationProperty("fullTrays", DefaultValue = false)]
        public bool fullTrays
        {
            get { return (bool)this["fullTrays"]; }
            set { this["fullTrays"] = value; }
        }

        /// <summary>
        /// The admin channel toggles this flag, then saves the agent configuration and rebuilds the
        /// logger.
        /// </summary>
        [ConfigurationProperty("logDebug", DefaultValue = false)]
        public bool logDebug
        {
            get { return (bool)this["logDebug"]; }
            set { this["logDebug"] = value; }
        }

        /// <summary>
        /// Defaults to pullSync, a mode for which SyncNow sends nothing.
        /// </summary>
        [ConfigurationProperty("syncMode", DefaultValue = SyncModes.pullSync)]
        public SyncModes syncMode
        {
            get { return (SyncModes)this["syncMode"]; }
            set { this["syncMode"] = value; }
        }

        /// <summary>
        /// Defaults to an empty string; SetPushUrl stores a new value only when it differs by
        /// Equals.
        /// </summary>
        [ConfigurationProperty("pushModeUri", DefaultValue = "")]
        public string pushModeUri
        {
            get { return (string)this["pushModeUri"]; }
            set { this["pushModeUri"] = value; }
        }

        [ConfigurationProperty("thinAgentId", DefaultValue = "")]
        public string thinAgentId
        {
            get { return (string)this["thinAgentId"]; }
            set { this["thinAgentId"] = value; }
        }
    }
}

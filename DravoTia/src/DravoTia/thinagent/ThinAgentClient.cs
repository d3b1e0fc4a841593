/*
 * XML-serializable description of an agent, sent inside each sync message;
 * AmqManager.createClientData fills it and leaves agentJREVersion, agentDbFixLevel and
 * agentDbVersion at their defaults.
 */
using System;
using System.Xml.Serialization;

namespace DravoTia.thinagent
{
    [Serializable]
    [XmlRoot(ElementName = "thinAgentClient", Namespace = "")]
    public class ThinAgentClient
    {
        public string agentId;
        public string agentName = "";
        public string agentOs = "";
        public string agentBrand = "";
        public string agentBrandName = "";
        public string agentIP = "";
        public string agentHostname = "";
        public string agentJREVersion = "";
        public string agentSysArch = "";

        public int managedDevices;
        public int unmanagedDevices;
        public string agentVersion;
        public string agentBuild;
        public int agentDbFixLevel;
        public int agentDbVersion;
        /// <summary>
        /// createClientData sends 0 for both disk-space fields.
        /// </summary>
        public int agentDiskSpace;
        public int agentDiskFreeSpace;
        public string locationId = "";
    }
}

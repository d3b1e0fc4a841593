/*
 * Pairs a device instance ID with its port name; AgentInfo builds one per printer and serializes
 * the list.
 */
using System;
using System.Printing;
using System.Security.Cryptography;
using System.Xml.Serialization;

using DravoTia.thinagent;
using DravoTia.server;
using DravoTia.definition;

namespace DravoTia.structs
{
    [System.SerializableAttribute()]
    [XmlRoot(Namespace ="", ElementName = "deviceId")]
    public class DeviceId
    {
        public string deviceInstanceId;
        public string portName;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to deserialize.
        /// </summary>
        public DeviceId()
        {
        }
        
        public DeviceId(string deviceInstanceId, string portName)
        {
            this.deviceInstanceId = deviceInstanceId;
            this.portName = portName;
        }
    }
}

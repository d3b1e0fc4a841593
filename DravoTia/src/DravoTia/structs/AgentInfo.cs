/*
 * Builds a snapshot of this agent (name, version and location from ServiceConfig, plus one
 * DeviceId per printer returned by PrinterManager.getInstance()) and writes it as an agentInfo XML
 * document to a caller's stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using DravoTia.server;

namespace DravoTia.structs
{
    [System.SerializableAttribute()]
    [XmlRoot(Namespace = "", ElementName = "agentInfo")]
    public class AgentInfo
    {
        public string agentName = ServiceConfig.serviceName;
        public string agentVersion = ServiceConfig.serviceVersion;

        public int localPrinterCount = 0;
        public thinagent.Location agentLocation = ServiceConfig.location;

        /// <summary>
        /// Without a wrapper element, each list entry is written as its own repeated deviceId
        /// element directly under agentInfo.
        /// </summary>
        [XmlElement(ElementName = "deviceId")]
        public List<DeviceId> deviceIds = new List<DeviceId>();

        /// <summary>
        /// Each construction queries the printer manager afresh, so instances built at different
        /// times can list different printers; localPrinterCount is set from the finished list, so
        /// it always equals the number of deviceId entries.
        /// </summary>
        public AgentInfo()
        {
            foreach (PrinterDetailInfo serialPrinter in server.PrinterManager.getInstance().getPrinters())
            {
                deviceIds.Add(new DeviceId(serialPrinter.deviceInstanceID, serialPrinter.portName));
            }

            this.localPrinterCount = this.deviceIds.Count;
        }

        public static void toStream(StreamWriter stream)
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(AgentInfo));
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;
                xmlSettings.CheckCharacters = false;
                // Keeps the caller's StreamWriter open after serializing so it can keep writing to
                // it.
                xmlSettings.CloseOutput = false;
                XmlWriter writer = XmlWriter.Create(stream, xmlSettings);
                xml.Serialize(writer, new AgentInfo());

            }
            catch (System.Exception ex)
            {
                // Failures are logged and swallowed, so the caller gets no signal that the stream
                // holds partial or no XML.
                ServiceConfig.logger.LogError("Fehler beim Serialisieren von AgentInfo", ex);
            }
        }
    }
}

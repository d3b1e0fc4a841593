/*
 * Message body exchanged between agents, holding routing ids, a device snapshot and timestamps;
 * ToXML serializes it, and the consumer reads it back with XmlSerializer.
 */
using DravoTia.printer;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DravoTia.thinagent
{
    [Serializable]
    [XmlRoot(ElementName = "ThinAgentSyncData", Namespace = "")]
    public class ThinAgentSyncData
    {
        public string masterAgentId;
        public string dealerNo;
        public string agentId;
        public string targetAgentId;
        public string deviceSerial;
        public string deviceId;
        public int syncResult;

        /// <summary>
        /// Returns null when syncTimestamp is unset, so XmlSerializer omits the element; otherwise
        /// it uses the same four-fractional-digit format as Location.
        /// </summary>
        [XmlElement("syncTimestamp")]
        public string syncTimestampString
        {
            get
            {
                if (!this.syncTimestamp.HasValue)
                {
                    return null;
                } else
                {
                    return this.syncTimestamp.Value.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                }
            }
            set { this.syncTimestamp = DateTime.Parse(value); }
        }

        [XmlIgnore]
        public DateTime? syncTimestamp;

        public DateTime? lastDownSync;
        public DateTime? lastUpSync;
        public DateTime? deviceLastDownSync;
        public DateTime? deviceLastUpSync;
        public Location agentLocation;
        public USBPrinter localAgentDeviceData;
        public RemoteCommand remoteCommand;
        public ThinAgentClient thinAgentClient;

        /// <summary>
        /// Serializes into memory with an XML declaration and UTF-8 encoding, then decodes the
        /// bytes as a UTF-8 string.
        /// </summary>
        public string ToXML()
        {
            using (MemoryStream Utf8Stream = new MemoryStream())
            {
                XmlWriter writer = XmlWriter.Create(Utf8Stream, new XmlWriterSettings()
                {
                    OmitXmlDeclaration = false,
                    Encoding = new UTF8Encoding(true),
                    CheckCharacters = true
                });
                XmlSerializer ser = new XmlSerializer(this.GetType());
                ser.Serialize(writer, this);
                return Encoding.UTF8.GetString(Utf8Stream.ToArray());
            }
        }
        /// <summary>
        /// 86,400,000 milliseconds; as a public field it is also serialized with the message.
        /// </summary>
        public int expiration = 1000 * 60 * 60 * 24; // 24 hours
    }
}

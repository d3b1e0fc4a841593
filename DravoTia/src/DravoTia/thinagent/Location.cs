/*
 * XML-serializable contact record for the agent's location, sent as
 * ThinAgentSyncData.agentLocation; the client data takes its locationId from contactId.
 */
using DravoTia.configuration;
using System;
using System.Xml.Serialization;

namespace DravoTia.thinagent
{
    [Serializable]
    [XmlRoot(ElementName = "location", Namespace="")]
    public class Location : ConfigBase
    {
        public string contactId;
        public int contactType = 6;
        public string contactNo = "";
        public string title = "";
        public string name1 = "";
        public string name2 = "";
        public string company = "";
        public string street = "";
        public string postalCode = "";
        public string city = "";
        public string country = "";
        public string mail = "";
        public string phone = "";
        public string mobile = "";
        public string fax = "";
        public string region = "";

        /// <summary>
        /// The DateTime is written through this string in yyyy-MM-dd HH:mm:ss.ffff form, so
        /// anything finer than four fractional digits is lost on a round trip; reading parses it
        /// back with DateTime.Parse.
        /// </summary>
        [XmlElement("recordTimestamp")]
        public string recordTimestampString 
        {
            get { return this.recordTimestamp.ToString("yyyy-MM-dd HH:mm:ss.ffff"); }
            set { this.recordTimestamp = DateTime.Parse(value); }
        }
        [XmlIgnore]
        public DateTime recordTimestamp = DateTime.Now;
    }
}

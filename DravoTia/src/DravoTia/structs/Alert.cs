/*
 * Plain XML-serializable record of one printer alert; its code, group and level fields start at
 * Globals.unset, so any field never assigned is written with that sentinel.
 */
using System;
using System.Printing;
using System.Security.Cryptography;
using System.Xml.Serialization;

using DravoTia.server;
using DravoTia.definition;

namespace DravoTia.structs
{
    [System.SerializableAttribute()]
    [XmlRoot(Namespace = "", ElementName = "alert")]
    public class Alert
    {

        public int alertIndex;
        public int alertCode = Globals.unset;
        public int alertGroup = Globals.unset;
        public int alertGroupIndex;
        public int alertLevel = Globals.unset;
        public int alertTrainingLevel = Globals.unset;
        public string alertDescription;
        public long sysUpTime = 0;
        public long alertTime = 0;
        /// <summary>
        /// Starts at zero ticks, equal to DateTime.MinValue, until a real time is assigned.
        /// </summary>
        public DateTime alertRealTime = new DateTime(0);

        public Alert()
        {
        }
    }
}

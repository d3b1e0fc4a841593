/*
 * XML-serializable set of usage counters for one device, grouped by function (printer, copier,
 * fax, scanner), by finishing (duplex, stapling) and by paper size and color. Every count starts
 * at Globals.unsetValue, so a counter that is never assigned is written with that sentinel instead
 * of a reading.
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
    [XmlRoot(Namespace = "", ElementName = "counter")]
    public class Counter
    {
        /// <summary>
        /// Has no initializer, so it serializes as default(DateTime) unless assigned.
        /// </summary>
        public DateTime counterDate;
        public long lifeCount = Globals.unsetValue;
        public long printerTotal = Globals.unsetValue;
        public long printerColor = Globals.unsetValue;
        public long printerMono = Globals.unsetValue;
        public long copierTotal = Globals.unsetValue;
        public long copierColor = Globals.unsetValue;
        public long copierMono = Globals.unsetValue;
        public long faxMono = Globals.unsetValue;
        public long faxColor = Globals.unsetValue;
        public long scannerCopier = Globals.unsetValue;
        public long scannerFax = Globals.unsetValue;
        public long scannerOther = Globals.unsetValue;

        public long duplex = Globals.unsetValue;
        public long stapples = Globals.unsetValue;

        public long pagesColorA4 = Globals.unsetValue;
        public long pagesMonoA4 = Globals.unsetValue;

        public long pagesColorA3 = Globals.unsetValue;
        public long pagesMonoA3 = Globals.unsetValue;

        public long pagesColorA5 = Globals.unsetValue;
        public long pagesMonoA5 = Globals.unsetValue;

        public long pagesColorOther = Globals.unsetValue;
        public long pagesMonoOther = Globals.unsetValue;


        /// <summary>
        /// A public parameterless constructor lets XmlSerializer create instances when reading.
        /// </summary>
        public Counter()
        {
        }
    }
}

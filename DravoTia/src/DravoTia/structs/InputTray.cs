/*
 * Two XML-serializable records describing a printer's paper input and output trays: identity,
 * media, capacity and fill level, status, vendor data and dimensions. Numeric fields start at
 * Globals.unset or Globals.unsetValue and strings at empty, so a tray without data still writes an
 * element for each of these fields.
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
    [XmlRoot(Namespace = "", ElementName = "inputTray")]
    public class InputTray
    {
        public int trayIndex;
        /// <summary>
        /// Has no initializer, so it serializes as DateTime.MinValue until set.
        /// </summary>
        public DateTime recordTimestamp;

        public int trayTyp = Globals.unset;
        /// <summary>
        /// Empty rather than null: XmlSerializer omits a null string field but writes an empty
        /// element for "".
        /// </summary>
        public string trayName = "";
        public string trayDesc = "";

        public string trayMediaType = "";
        public string trayMediaColor = "";
        public string trayMediaName = "";

        /// <summary>
        /// Type and status codes start at Globals.unset, while amounts and dimensions start at
        /// Globals.unsetValue.
        /// </summary>
        public int trayCapacityUnitType = Globals.unset;
        public int trayMaxLevel = Globals.unsetValue;
        public int trayLevel = Globals.unsetValue;
        public int trayPercentLevel = Globals.unsetValue;
        public int trayStatus = Globals.unset;

        public int trayDimensionUnitType = Globals.unset;

        public string trayVendorName = "";
        public string trayModel = "";
        public string trayVersion = "";
        public string traySerialNo = "";

        public int trayDimMaxX = Globals.unsetValue;
        public int trayDimMaxY = Globals.unsetValue;
        public int trayDimChoosenX = Globals.unsetValue;
        public int trayDimChoosenY = Globals.unsetValue;

        public InputTray()
        {
        }
    }

    /// <summary>
    /// Mirrors InputTray without the media fields, adding delivery orientation and stacking order,
    /// and holds minimum dimensions where InputTray holds chosen ones.
    /// </summary>
    [System.SerializableAttribute()]
    [XmlRoot(Namespace = "", ElementName = "outputTray")]
    public class OutputTray
    {
        public int trayIndex;
        public DateTime recordTimestamp;

        public int trayTyp = Globals.unset;
        public string trayName = "";
        public string trayDesc = "";
        public int trayCapacityUnitType = Globals.unset;
        public int trayMaxLevel = Globals.unsetValue;
        public int trayLevel = Globals.unsetValue;
        public int trayPercentLevel = Globals.unsetValue;
        public int trayStatus = Globals.unset;

        public int trayDimensionUnitType = Globals.unset;

        public int trayDeliveryOrientation = Globals.unset;
        public int trayStackingOrder = Globals.unset;

        public string trayVendorName = "";
        public string trayModel = "";
        public string trayVersion = "";
        public string traySerialNo = "";

        public int trayDimMaxX = Globals.unsetValue;
        public int trayDimMaxY = Globals.unsetValue;
        public int trayDimMinX = Globals.unsetValue;
        public int trayDimMinY = Globals.unsetValue;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public OutputTray()
        {
        }
    }
}

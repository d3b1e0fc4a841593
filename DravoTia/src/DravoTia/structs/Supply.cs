/*
 * Holds one printer supply for XML serialization as a supply element. It carries the supply's
 * indexes and description, its type, filling, unit and colour codes with their names, and its
 * maximum and current level. It also records low and empty status with their codes and patterns,
 * and a record timestamp.
 */
using DravoTia.definition;
using System;
using System.Xml.Serialization;

namespace DravoTia.structs
{
    [Serializable]
    [XmlRoot(ElementName = "supply", Namespace = "")]
    public class Supply
    {
        /// <summary>
        /// The index, code and level fields start at Globals constants rather than at zero.
        /// </summary>
        public Int32 tonerIndex = Globals.unsetValue;

        public Int32 colorIndex = Globals.unsetValue;

        public string tonerDescription;

        public Int32 tonerType = Globals.unset;

        public Int32 tonerFillingType = Globals.unset;

        public Int32 tonerUnitType = Globals.unset;

        public Int32 tonerColor = Globals.unset;

        public Boolean isColorant;

        public Int32 tonerMaxLevel = Globals.unknownValue;

        public Int32 tonerLevel = Globals.ok;

        public string tonerColorName = "";

        public string tonerTypeName = "";

        public string tonerFillingTypeName = "";

        /// <summary>
        /// Each status pair keeps a flag saying the check was made, separate from its result,
        /// alongside the code and pattern used.
        /// </summary>
        public bool tonerLevelLowChecked = false;

        public bool isTonerLevelLow = false;

        public string tonerLowCode = "";

        public string tonerLowPattern = "";

        public bool tonerLevelEmptyChecked = false;

        public bool isTonerLevelEmpty = false;

        public string tonerEmptyCode = "";

        public string tonerEmptyPattern = "";

        public DateTime recordTimestamp;

        /// <summary>
        /// XmlSerializer requires this public parameterless constructor.
        /// </summary>
        public Supply()
        {

        }
    }
}

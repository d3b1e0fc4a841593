/*
 * Describes one text-cleanup rule read from a cleanupPattern element: the replace mode, case
 * handling, pattern, match, replacement value and manufacturer.
 */
using System;
using System.Xml.Serialization;

namespace DravoTia.definition
{
    [Serializable]
    [XmlRootAttribute("cleanupPattern", Namespace = "", IsNullable = false)]
    public class CleanupPattern
    {
        /// <summary>
        /// When omitted, the enum fields default to their zero members, replaceFull and none.
        /// </summary>
        public cleanFunctions function;
        public caseHandlings caseHandling;
        public string pattern;
        public string match;
        public string value;
        public string manufacturer;

        public enum caseHandlings { none = 0, upperCase, lowerCase } ;
        public enum cleanFunctions { replaceFull = 0, replaceFirst, replaceAll } ;
	}
}

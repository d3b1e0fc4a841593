/*
 * Common XML-mapped request data: the printer command, its expected response line, a response
 * function name and the response patterns.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DravoTia.definition
{
    public class BaseRequest
    {
        public string printerCMD;
        public string printerResponse;
        public string printerResponseFunction;
        /// <summary>
        /// Runtime flag only; XmlSerializer neither writes nor reads it.
        /// </summary>
        [XmlIgnore]
        public bool responseFunctionCalled = false;

        [XmlElement("requestPattern")]
        public List<RequestPattern> patterns;
    }
}

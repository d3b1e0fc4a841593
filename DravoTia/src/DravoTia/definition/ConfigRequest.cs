/*
 * Carries the BaseRequest fields under the configRequest XML root element.
 */
using System;
using System.Xml.Serialization;

namespace DravoTia.definition
{
    [Serializable]
    [XmlRootAttribute("configRequest", Namespace = "", IsNullable = false)]
    public class ConfigRequest : BaseRequest
    {
	}
}

/*
 * Carries the BaseRequest fields under the idRequest XML root element.
 */
using System;
using System.Xml.Serialization;

namespace DravoTia.definition
{
    [Serializable]
    [XmlRootAttribute("idRequest", Namespace = "", IsNullable = false)]
    public class IDRequest : BaseRequest
    {
	}
}

/*
 * Carries the BaseRequest fields under the seltezoConfigRequest XML root element.
 */
using System;
using System.Xml.Serialization;

namespace DravoTia.definition
{
    [Serializable]
    [XmlRootAttribute("seltezoConfigRequest", Namespace = "", IsNullable = false)]
    public class SeltezoConfigRequest : BaseRequest
    {
	}
}

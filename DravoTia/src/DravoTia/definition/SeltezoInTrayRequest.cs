/*
 * Carries the BaseRequest fields under the seltezoInTrayRequest XML root element.
 */
using System;
using System.Xml.Serialization;

namespace DravoTia.definition
{
    [Serializable]
    [XmlRootAttribute("seltezoInTrayRequest", Namespace = "", IsNullable = false)]
    public class SeltezoInTrayRequest : BaseRequest
    {
	}
}

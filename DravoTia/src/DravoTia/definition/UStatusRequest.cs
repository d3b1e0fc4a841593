/*
 * Carries the BaseRequest fields under the pagecountRequest XML root element.
 */
using System;
using System.Xml.Serialization;

namespace DravoTia.definition
{
    [Serializable]
    [XmlRootAttribute("pagecountRequest", Namespace = "", IsNullable = false)]
    public class UStatusRequest : BaseRequest
    {
	}
}

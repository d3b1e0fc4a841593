/*
 * Declares the request body serialized as an XML statusRequest element, adding nothing to
 * BaseRequest.
 */
using System;

namespace DravoTia.definition
{
    [Serializable()]
    [System.Xml.Serialization.XmlRoot(Namespace = "", ElementName = "statusRequest")]
    public class StatusRequest : BaseRequest
    {
        public StatusRequest() : base()
        {
        }
    }
}

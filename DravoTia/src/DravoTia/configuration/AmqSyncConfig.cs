/*
 * Holds the dealer and master-agent identity used for queue sync, plus the up- and down-sync
 * timestamps, and is serialized as an amqSyncConfig XML element through ConfigBase.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using DravoTia.calculator;
using DravoTia.contracts;
using DravoTia.server;

namespace DravoTia.configuration
{
    [Serializable()]
    [System.Xml.Serialization.XmlRoot(Namespace = "", ElementName = "amqSyncConfig")]
    public class AmqSyncConfig : ConfigBase
    {
        private string dealerNo;
        public string DealerNo { get => dealerNo; set => dealerNo = value; }

        private string masterAgentId;
        public string MasterAgentId { get => masterAgentId; set => masterAgentId = value; }

        private DateTime upSyncTimestamp;
        public DateTime UpSyncTimestamp { get => upSyncTimestamp; set => upSyncTimestamp = value; }

        private DateTime downSyncTimestamp;
        public DateTime DownSyncTimestamp { get => downSyncTimestamp; set => downSyncTimestamp = value; }

        /// <summary>
        /// Timestamps take no part in equality, so two configs that differ only in their sync times
        /// compare as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            AmqSyncConfig other = obj as AmqSyncConfig;
            if (other == null) return false;
            // compare relevant fields
            if (other.dealerNo != null && this.dealerNo != null) { if (!other.dealerNo.Equals(this.dealerNo)) return false; } else return false;
            // As with the dealer number check above, a null id on either side makes the result
            // false, even when both sides are null.
            if (other.masterAgentId != null && this.masterAgentId != null) { if (!other.masterAgentId.Equals(this.masterAgentId)) return false; } else return false;
            return true;
        }
    }
}

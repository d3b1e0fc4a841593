/*
 * Defines two data contracts that the DataContractSerializer reads and writes when the tray talks
 * to the service: Location carries contact and address details, and AmqSyncConfig carries a dealer
 * number, an agent id and two sync timestamps. Both derive from ConfigBase, and every property
 * setter stores its value and calls the inherited RaisePropertyChanged with the property's own
 * name, but only when the value differs from the stored one. String properties test for difference
 * by reference, while int and DateTime properties use Equals. Every member is marked IsRequired,
 * so an incoming message that lacks any of them fails to deserialize.
 */
namespace LocalAgentTray.IPCService {
    
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="Location", Namespace="http://schemas.datacontract.org/2004/07/DravoTia.thinagent")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class Location : LocalAgentTray.IPCService.ConfigBase {
        
        /// <summary>
        /// The backing fields carry no DataMember attribute, so the wire format comes only from the
        /// public properties and their names. Renaming a property changes the contract the service
        /// expects.
        /// </summary>
        private string cityField;
        
        private string companyField;
        
        private string contactIdField;
        
        private string contactNoField;
        
        /// <summary>
        /// A value-type field, so a new instance holds 0 here until a value is set or deserialized.
        /// </summary>
        private int contactTypeField;
        
        private string countryField;
        
        private string faxField;
        
        private string mailField;
        
        private string mobileField;
        
        private string name1Field;
        
        private string name2Field;
        
        private string phoneField;
        
        private string postalCodeField;
        
        /// <summary>
        /// Holds DateTime.MinValue until a value is set or read from a message.
        /// </summary>
        private System.DateTime recordTimestampField;
        
        private string regionField;
        
        private string streetField;
        
        private string titleField;
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string city {
            // IsRequired means the serializer rejects a message that omits city, even when the
            // value is null; other properties with the same attribute behave the same way.
            get {
                return this.cityField;
            }
            set {
                // The comparison is by reference, so assigning the same string instance or null
                // over null does nothing. An equal text held in a different string instance is
                // still stored and still raises the notification.
                if ((object.ReferenceEquals(this.cityField, value) != true)) {
                    this.cityField = value;
                    // The name passed here must stay in step with the property name, because the
                    // string is the only link between the change and the property it reports.
                    this.RaisePropertyChanged("city");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string company {
            get {
                return this.companyField;
            }
            set {
                if ((object.ReferenceEquals(this.companyField, value) != true)) {
                    this.companyField = value;
                    this.RaisePropertyChanged("company");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string contactId {
            get {
                return this.contactIdField;
            }
            set {
                if ((object.ReferenceEquals(this.contactIdField, value) != true)) {
                    this.contactIdField = value;
                    this.RaisePropertyChanged("contactId");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string contactNo {
            get {
                return this.contactNoField;
            }
            set {
                if ((object.ReferenceEquals(this.contactNoField, value) != true)) {
                    this.contactNoField = value;
                    this.RaisePropertyChanged("contactNo");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int contactType {
            get {
                return this.contactTypeField;
            }
            set {
                // Equals on an int compares values, so setting 3 when the field already holds 3
                // neither stores nor notifies.
                if ((this.contactTypeField.Equals(value) != true)) {
                    this.contactTypeField = value;
                    this.RaisePropertyChanged("contactType");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string country {
            get {
                return this.countryField;
            }
            set {
                if ((object.ReferenceEquals(this.countryField, value) != true)) {
                    this.countryField = value;
                    this.RaisePropertyChanged("country");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string fax {
            get {
                return this.faxField;
            }
            set {
                if ((object.ReferenceEquals(this.faxField, value) != true)) {
                    this.faxField = value;
                    this.RaisePropertyChanged("fax");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string mail {
            get {
                return this.mailField;
            }
            set {
                if ((object.ReferenceEquals(this.mailField, value) != true)) {
                    this.mailField = value;
                    this.RaisePropertyChanged("mail");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string mobile {
            get {
                return this.mobileField;
            }
            set {
                if ((object.ReferenceEquals(this.mobileField, value) != true)) {
                    this.mobileField = value;
                    this.RaisePropertyChanged("mobile");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string name1 {
            get {
                return this.name1Field;
            }
            set {
                // name1 and name2 are kept separately and follow the same reference-based change
                // test as the other strings.
                if ((object.ReferenceEquals(this.name1Field, value) != true)) {
                    this.name1Field = value;
                    this.RaisePropertyChanged("name1");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string name2 {
            get {
                return this.name2Field;
            }
            set {
                if ((object.ReferenceEquals(this.name2Field, value) != true)) {
                    this.name2Field = value;
                    this.RaisePropertyChanged("name2");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string phone {
            get {
                return this.phoneField;
            }
            set {
                if ((object.ReferenceEquals(this.phoneField, value) != true)) {
                    this.phoneField = value;
                    this.RaisePropertyChanged("phone");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string postalCode {
            get {
                return this.postalCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.postalCodeField, value) != true)) {
                    this.postalCodeField = value;
                    this.RaisePropertyChanged("postalCode");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime recordTimestamp {
            get {
                return this.recordTimestampField;
            }
            set {
                // DateTime.Equals compares ticks only, so a new value with the same ticks but a
                // different Kind (Utc versus Local) counts as unchanged. It is not stored, and the
                // old Kind stays.
                if ((this.recordTimestampField.Equals(value) != true)) {
                    this.recordTimestampField = value;
                    this.RaisePropertyChanged("recordTimestamp");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string region {
            get {
                return this.regionField;
            }
            set {
                if ((object.ReferenceEquals(this.regionField, value) != true)) {
                    this.regionField = value;
                    this.RaisePropertyChanged("region");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string street {
            get {
                return this.streetField;
            }
            set {
                if ((object.ReferenceEquals(this.streetField, value) != true)) {
                    this.streetField = value;
                    this.RaisePropertyChanged("street");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string title {
            get {
                return this.titleField;
            }
            set {
                if ((object.ReferenceEquals(this.titleField, value) != true)) {
                    this.titleField = value;
                    this.RaisePropertyChanged("title");
                }
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="AmqSyncConfig", Namespace="http://schemas.datacontract.org/2004/07/DravoTia.configuration")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class AmqSyncConfig : LocalAgentTray.IPCService.ConfigBase {
        
        /// <summary>
        /// Together with the field below, these fields hold the dealer and agent identifiers that
        /// AmqSyncConfig sends. They are compared by reference when set, like the strings in
        /// Location.
        /// </summary>
        private string dealerNoField;
        
        /// <summary>
        /// A timestamp for one sync direction, left at DateTime.MinValue until set or deserialized.
        /// </summary>
        private System.DateTime downSyncTimestampField;
        
        private string masterAgentIdField;
        
        private System.DateTime upSyncTimestampField;
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string dealerNo {
            get {
                return this.dealerNoField;
            }
            set {
                if ((object.ReferenceEquals(this.dealerNoField, value) != true)) {
                    this.dealerNoField = value;
                    this.RaisePropertyChanged("dealerNo");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime downSyncTimestamp {
            get {
                return this.downSyncTimestampField;
            }
            set {
                // As with recordTimestamp, only ticks are compared, so a change that affects only
                // Kind is dropped without notification.
                if ((this.downSyncTimestampField.Equals(value) != true)) {
                    this.downSyncTimestampField = value;
                    this.RaisePropertyChanged("downSyncTimestamp");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string masterAgentId {
            get {
                return this.masterAgentIdField;
            }
            set {
                // Compared by reference, so an equal id held in a new string instance still raises
                // "masterAgentId".
                if ((object.ReferenceEquals(this.masterAgentIdField, value) != true)) {
                    this.masterAgentIdField = value;
                    this.RaisePropertyChanged("masterAgentId");
                }
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime upSyncTimestamp {
            get {
                return this.upSyncTimestampField;
            }
            set {
                // Follows the same tick-only test as downSyncTimestamp. The two timestamps are
                // independent, and setting one never touches the other.
                if ((this.upSyncTimestampField.Equals(value) != true)) {
                    this.upSyncTimestampField = value;
                    this.RaisePropertyChanged("upSyncTimestamp");
                }
            }
        }
    }
}

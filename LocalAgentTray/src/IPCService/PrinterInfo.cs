namespace LocalAgentTray.IPCService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrinterInfo", Namespace="http://schemas.datacontract.org/2004/07/DravoTia.structs")]
    public class PrinterInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private bool bdcField;
        
        private string deviceDefinitionFileField;
        
        private string deviceInstanceIDField;
        
        private string devicePathField;
        
        private string deviceSuppliesFileField;
        
        private int deviceTypeField;
        
        private bool isColorPrinterField;
        
        private bool isPCLPrinterField;
        
        private string locationField;
        
        private int mainDeviceIndexField;
        
        private bool managedField;
        
        private string manufacturerField;
        
        private string modelField;
        
        private string oidDefinitionFileField;
        
        private string portNameField;
        
        private int printPagesPerMinuteField;
        
        private int printRateField;
        
        private string printerKeyField;
        
        private string printerNameField;
        
        private string printerQueueNameField;

        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool bdc {
            get {
                return this.bdcField;
            }
            set {
                if ((this.bdcField.Equals(value) != true)) {
                    this.bdcField = value;
                    this.RaisePropertyChanged("bdc");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string deviceDefinitionFile {
            get {
                return this.deviceDefinitionFileField;
            }
            set {
                if ((object.ReferenceEquals(this.deviceDefinitionFileField, value) != true)) {
                    this.deviceDefinitionFileField = value;
                    this.RaisePropertyChanged("deviceDefinitionFile");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string deviceInstanceID {
            get {
                return this.deviceInstanceIDField;
            }
            set {
                if ((object.ReferenceEquals(this.deviceInstanceIDField, value) != true)) {
                    this.deviceInstanceIDField = value;
                    this.RaisePropertyChanged("deviceInstanceID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string devicePath {
            get {
                return this.devicePathField;
            }
            set {
                if ((object.ReferenceEquals(this.devicePathField, value) != true)) {
                    this.devicePathField = value;
                    this.RaisePropertyChanged("devicePath");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string deviceSuppliesFile {
            get {
                return this.deviceSuppliesFileField;
            }
            set {
                if ((object.ReferenceEquals(this.deviceSuppliesFileField, value) != true)) {
                    this.deviceSuppliesFileField = value;
                    this.RaisePropertyChanged("deviceSuppliesFile");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int deviceType {
            get {
                return this.deviceTypeField;
            }
            set {
                if ((this.deviceTypeField.Equals(value) != true)) {
                    this.deviceTypeField = value;
                    this.RaisePropertyChanged("deviceType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool isColorPrinter {
            get {
                return this.isColorPrinterField;
            }
            set {
                if ((this.isColorPrinterField.Equals(value) != true)) {
                    this.isColorPrinterField = value;
                    this.RaisePropertyChanged("isColorPrinter");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool isPCLPrinter {
            get {
                return this.isPCLPrinterField;
            }
            set {
                if ((this.isPCLPrinterField.Equals(value) != true)) {
                    this.isPCLPrinterField = value;
                    this.RaisePropertyChanged("isPCLPrinter");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string location {
            get {
                return this.locationField;
            }
            set {
                if ((object.ReferenceEquals(this.locationField, value) != true)) {
                    this.locationField = value;
                    this.RaisePropertyChanged("location");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int mainDeviceIndex {
            get {
                return this.mainDeviceIndexField;
            }
            set {
                if ((this.mainDeviceIndexField.Equals(value) != true)) {
                    this.mainDeviceIndexField = value;
                    this.RaisePropertyChanged("mainDeviceIndex");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool managed {
            get {
                return this.managedField;
            }
            set {
                if ((this.managedField.Equals(value) != true)) {
                    this.managedField = value;
                    this.RaisePropertyChanged("managed");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string manufacturer {
            get {
                return this.manufacturerField;
            }
            set {
                if ((object.ReferenceEquals(this.manufacturerField, value) != true)) {
                    this.manufacturerField = value;
                    this.RaisePropertyChanged("manufacturer");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string model {
            get {
                return this.modelField;
            }
            set {
                if ((object.ReferenceEquals(this.modelField, value) != true)) {
                    this.modelField = value;
                    this.RaisePropertyChanged("model");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string oidDefinitionFile {
            get {
                return this.oidDefinitionFileField;
            }
            set {
                if ((object.ReferenceEquals(this.oidDefinitionFileField, value) != true)) {
                    this.oidDefinitionFileField = value;
                    this.RaisePropertyChanged("oidDefinitionFile");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string portName {
            get {
                return this.portNameField;
            }
            set {
                if ((object.ReferenceEquals(this.portNameField, value) != true)) {
                    this.portNameField = value;
                    this.RaisePropertyChanged("portName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int printPagesPerMinute {
            get {
                return this.printPagesPerMinuteField;
            }
            set {
                if ((this.printPagesPerMinuteField.Equals(value) != true)) {
                    this.printPagesPerMinuteField = value;
                    this.RaisePropertyChanged("printPagesPerMinute");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int printRate {
            get {
                return this.printRateField;
            }
            set {
                if ((this.printRateField.Equals(value) != true)) {
                    this.printRateField = value;
                    this.RaisePropertyChanged("printRate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string printerKey {
            get {
                return this.printerKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.printerKeyField, value) != true)) {
                    this.printerKeyField = value;
                    this.RaisePropertyChanged("printerKey");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string printerName {
            get {
                return this.printerNameField;
            }
            set {
                if ((object.ReferenceEquals(this.printerNameField, value) != true)) {
                    this.printerNameField = value;
                    this.RaisePropertyChanged("printerName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string printerQueueName {
            get {
                return this.printerQueueNameField;
            }
            set {
                if ((object.ReferenceEquals(this.printerQueueNameField, value) != true)) {
                    this.printerQueueNameField = value;
                    this.RaisePropertyChanged("printerQueueName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

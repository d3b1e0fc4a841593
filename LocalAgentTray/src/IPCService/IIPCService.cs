namespace LocalAgentTray.IPCService {
    using System.Threading.Tasks;
    using System.CodeDom.Compiler;
    using System.ServiceModel;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="IPCService.IIPCService")]
    public interface IIPCService {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetSyncMode", ReplyAction="http://tempuri.org/IIPCService/GetSyncModeResponse")]
        SyncModes GetSyncMode();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetSyncMode", ReplyAction="http://tempuri.org/IIPCService/GetSyncModeResponse")]
        System.Threading.Tasks.Task<SyncModes> GetSyncModeAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetSyncMode", ReplyAction="http://tempuri.org/IIPCService/SetSyncModeResponse")]
        void SetSyncMode(SyncModes syncMode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetSyncMode", ReplyAction="http://tempuri.org/IIPCService/SetSyncModeResponse")]
        System.Threading.Tasks.Task SetSyncModeAsync(SyncModes syncMode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetDebugMode", ReplyAction="http://tempuri.org/IIPCService/GetDebugModeResponse")]
        bool GetDebugMode();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetDebugMode", ReplyAction="http://tempuri.org/IIPCService/GetDebugModeResponse")]
        System.Threading.Tasks.Task<bool> GetDebugModeAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetDebugMode", ReplyAction="http://tempuri.org/IIPCService/SetDebugModeResponse")]
        void SetDebugMode(bool debugMode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetDebugMode", ReplyAction="http://tempuri.org/IIPCService/SetDebugModeResponse")]
        System.Threading.Tasks.Task SetDebugModeAsync(bool debugMode);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetPushUrl", ReplyAction="http://tempuri.org/IIPCService/GetPushUrlResponse")]
        string GetPushUrl();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetPushUrl", ReplyAction="http://tempuri.org/IIPCService/GetPushUrlResponse")]
        System.Threading.Tasks.Task<string> GetPushUrlAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetPushUrl", ReplyAction="http://tempuri.org/IIPCService/SetPushUrlResponse")]
        void SetPushUrl(string pushUrl);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetPushUrl", ReplyAction="http://tempuri.org/IIPCService/SetPushUrlResponse")]
        System.Threading.Tasks.Task SetPushUrlAsync(string pushUrl);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetLocation", ReplyAction="http://tempuri.org/IIPCService/GetLocationResponse")]
        Location GetLocation();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetLocation", ReplyAction="http://tempuri.org/IIPCService/GetLocationResponse")]
        System.Threading.Tasks.Task<Location> GetLocationAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetLocation", ReplyAction="http://tempuri.org/IIPCService/SetLocationResponse")]
        void SetLocation(Location location);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetLocation", ReplyAction="http://tempuri.org/IIPCService/SetLocationResponse")]
        System.Threading.Tasks.Task SetLocationAsync(Location location);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetSyncConfig", ReplyAction="http://tempuri.org/IIPCService/GetSyncConfigResponse")]
        AmqSyncConfig GetSyncConfig();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetSyncConfig", ReplyAction="http://tempuri.org/IIPCService/GetSyncConfigResponse")]
        System.Threading.Tasks.Task<AmqSyncConfig> GetSyncConfigAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetSyncConfig", ReplyAction="http://tempuri.org/IIPCService/SetSyncConfigResponse")]
        void SetSyncConfig(AmqSyncConfig config);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SetSyncConfig", ReplyAction="http://tempuri.org/IIPCService/SetSyncConfigResponse")]
        System.Threading.Tasks.Task SetSyncConfigAsync(AmqSyncConfig config);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SyncNow", ReplyAction="http://tempuri.org/IIPCService/SyncNowResponse")]
        string SyncNow();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/SyncNow", ReplyAction="http://tempuri.org/IIPCService/SyncNowResponse")]
        System.Threading.Tasks.Task<string> SyncNowAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/UpdatePrintersList", ReplyAction="http://tempuri.org/IIPCService/UpdatePrintersListResponse")]
        PrinterConfigList UpdatePrintersList();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/UpdatePrintersList", ReplyAction="http://tempuri.org/IIPCService/UpdatePrintersListResponse")]
        System.Threading.Tasks.Task<PrinterConfigList> UpdatePrintersListAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/UpdateLocalPrinters", ReplyAction="http://tempuri.org/IIPCService/UpdateLocalPrintersResponse")]
        void UpdateLocalPrinters();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/UpdateLocalPrinters", ReplyAction="http://tempuri.org/IIPCService/UpdateLocalPrintersResponse")]
        System.Threading.Tasks.Task UpdateLocalPrintersAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/UpdateLocalPrinter", ReplyAction="http://tempuri.org/IIPCService/UpdateLocalPrinterResponse")]
        void UpdateLocalPrinter(PrinterInfo printer);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/UpdateLocalPrinter", ReplyAction="http://tempuri.org/IIPCService/UpdateLocalPrinterResponse")]
        System.Threading.Tasks.Task UpdateLocalPrinterAsync(PrinterInfo printer);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetPrinters", ReplyAction="http://tempuri.org/IIPCService/GetPrintersResponse")]
        PrinterConfigList GetPrinters();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/GetPrinters", ReplyAction="http://tempuri.org/IIPCService/GetPrintersResponse")]
        System.Threading.Tasks.Task<PrinterConfigList> GetPrintersAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/DeletePrinter", ReplyAction="http://tempuri.org/IIPCService/DeletePrinterResponse")]
        PrinterConfigList DeletePrinter(PrinterInfo printer);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIPCService/DeletePrinter", ReplyAction="http://tempuri.org/IIPCService/DeletePrinterResponse")]
        System.Threading.Tasks.Task<PrinterConfigList> DeletePrinterAsync(PrinterInfo printer);
    }
}

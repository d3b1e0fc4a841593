namespace LocalAgentTray.IPCService {
    using System.Threading.Tasks;
    using System.CodeDom.Compiler;
    using System.ServiceModel;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class IPCServiceClient : System.ServiceModel.ClientBase<IIPCService>, IIPCService {

        public IPCServiceClient() {
        }

        public IPCServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public IPCServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public IPCServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public IPCServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public SyncModes GetSyncMode() {
            return base.Channel.GetSyncMode();
        }

        public System.Threading.Tasks.Task<SyncModes> GetSyncModeAsync() {
            return base.Channel.GetSyncModeAsync();
        }

        public void SetSyncMode(SyncModes syncMode) {
            base.Channel.SetSyncMode(syncMode);
        }

        public System.Threading.Tasks.Task SetSyncModeAsync(SyncModes syncMode) {
            return base.Channel.SetSyncModeAsync(syncMode);
        }

        public bool GetDebugMode() {
            return base.Channel.GetDebugMode();
        }

        public System.Threading.Tasks.Task<bool> GetDebugModeAsync() {
            return base.Channel.GetDebugModeAsync();
        }

        public void SetDebugMode(bool debugMode) {
            base.Channel.SetDebugMode(debugMode);
        }

        public System.Threading.Tasks.Task SetDebugModeAsync(bool debugMode) {
            return base.Channel.SetDebugModeAsync(debugMode);
        }

        public string GetPushUrl() {
            return base.Channel.GetPushUrl();
        }

        public System.Threading.Tasks.Task<string> GetPushUrlAsync() {
            return base.Channel.GetPushUrlAsync();
        }

        public void SetPushUrl(string pushUrl) {
            base.Channel.SetPushUrl(pushUrl);
        }

        public System.Threading.Tasks.Task SetPushUrlAsync(string pushUrl) {
            return base.Channel.SetPushUrlAsync(pushUrl);
        }

        public Location GetLocation() {
            return base.Channel.GetLocation();
        }

        public System.Threading.Tasks.Task<Location> GetLocationAsync() {
            return base.Channel.GetLocationAsync();
        }

        public void SetLocation(Location location) {
            base.Channel.SetLocation(location);
        }

        public System.Threading.Tasks.Task SetLocationAsync(Location location) {
            return base.Channel.SetLocationAsync(location);
        }

        public AmqSyncConfig GetSyncConfig() {
            return base.Channel.GetSyncConfig();
        }

        public System.Threading.Tasks.Task<AmqSyncConfig> GetSyncConfigAsync() {
            return base.Channel.GetSyncConfigAsync();
        }

        public void SetSyncConfig(AmqSyncConfig config) {
            base.Channel.SetSyncConfig(config);
        }

        public System.Threading.Tasks.Task SetSyncConfigAsync(AmqSyncConfig config) {
            return base.Channel.SetSyncConfigAsync(config);
        }

        public string SyncNow() {
            return base.Channel.SyncNow();
        }

        public System.Threading.Tasks.Task<string> SyncNowAsync() {
            return base.Channel.SyncNowAsync();
        }

        public PrinterConfigList UpdatePrintersList() {
            return base.Channel.UpdatePrintersList();
        }

        public System.Threading.Tasks.Task<PrinterConfigList> UpdatePrintersListAsync() {
            return base.Channel.UpdatePrintersListAsync();
        }

        public void UpdateLocalPrinters() {
            base.Channel.UpdateLocalPrinters();
        }

        public System.Threading.Tasks.Task UpdateLocalPrintersAsync() {
            return base.Channel.UpdateLocalPrintersAsync();
        }

        public void UpdateLocalPrinter(PrinterInfo printer) {
            base.Channel.UpdateLocalPrinter(printer);
        }

        public System.Threading.Tasks.Task UpdateLocalPrinterAsync(PrinterInfo printer) {
            return base.Channel.UpdateLocalPrinterAsync(printer);
        }

        public PrinterConfigList GetPrinters() {
            return base.Channel.GetPrinters();
        }

        public System.Threading.Tasks.Task<PrinterConfigList> GetPrintersAsync() {
            return base.Channel.GetPrintersAsync();
        }

        public PrinterConfigList DeletePrinter(PrinterInfo printer) {
            return base.Channel.DeletePrinter(printer);
        }

        public System.Threading.Tasks.Task<PrinterConfigList> DeletePrinterAsync(PrinterInfo printer) {
            return base.Channel.DeletePrinterAsync(printer);
        }
    }
}

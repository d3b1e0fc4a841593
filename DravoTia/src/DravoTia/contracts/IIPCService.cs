/*
 * WCF contract through which the local controller reads and changes agent settings and triggers
 * sync and printer actions. Only members marked OperationContract are callable by clients. Every
 * parameter and return type crosses the channel, so each must be serializable by WCF.
 */
using DravoTia.structs;
using DravoTia.thinagent;
using DravoTia.configuration;

namespace DravoTia.contracts;

[System.ServiceModel.ServiceContract]
public interface IIPCService
{
    [System.ServiceModel.OperationContract]
    SyncModes GetSyncMode();

    [System.ServiceModel.OperationContract]
    void SetSyncMode(SyncModes syncMode);
    
    
    [System.ServiceModel.OperationContract]
    bool GetDebugMode();

    [System.ServiceModel.OperationContract]
    void SetDebugMode(bool debugMode);

    /// <summary>
    /// The push URL may be null both when read and when set.
    /// </summary>
    [System.ServiceModel.OperationContract]
    string? GetPushUrl();
    
    [System.ServiceModel.OperationContract]
    void SetPushUrl(string? pushUrl);

    [System.ServiceModel.OperationContract]
    Location GetLocation();

    /// <summary>
    /// SetLocation accepts null, but GetLocation declares a non-null result.
    /// </summary>
    [System.ServiceModel.OperationContract]
    void SetLocation(Location? location);

    [System.ServiceModel.OperationContract]
    AmqSyncConfig GetSyncConfig();

    [System.ServiceModel.OperationContract]
    void SetSyncConfig(AmqSyncConfig config);

    /// <summary>
    /// The result comes back as a string rather than a status code.
    /// </summary>
    [System.ServiceModel.OperationContract]
    string SyncNow();

    [System.ServiceModel.OperationContract]
    PrinterConfigList UpdatePrintersList();

    [System.ServiceModel.OperationContract]
    void UpdateLocalPrinters();

    [System.ServiceModel.OperationContract]
    void UpdateLocalPrinter(PrinterInfo printer);

    [System.ServiceModel.OperationContract]
    PrinterConfigList GetPrinters();
    
    /// <summary>
    /// Returns the printer list after the deletion, so callers need no second GetPrinters call.
    /// </summary>
    [System.ServiceModel.OperationContract]
    PrinterConfigList DeletePrinter(PrinterInfo printer);

}

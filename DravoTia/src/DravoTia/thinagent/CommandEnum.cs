/*
 * Thin-agent commands with explicit codes 0 to 16. Because each code is written out, reordering
 * members leaves every code unchanged.
 */
namespace DravoTia.thinagent;

public enum CommandEnum {
    UpdateDevice = 0,
    UpdateDeviceFull = 1,
    AcceptIncLevels = 2,
    ChangeSupply = 3,
    ResetSupplyOrder = 4,
    OrderSupply = 5,
    ModelUpdate = 6,
    KeyUpdate = 7,
    AgentUpdate = 8,
    ResetSupplyChange = 9,
    DoDeviceWalk = 10,
    SendLogFiles = 11,
    ReasignParts = 12,
    SyncNow = 13,
    Syncfull = 14,
    RestartService = 15,
    CancelSupplyOrder = 16,
}

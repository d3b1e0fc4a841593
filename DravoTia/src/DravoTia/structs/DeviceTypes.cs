/*
 * Device kinds have explicit codes; no member has value 4.
 */
namespace DravoTia.structs;

internal enum DeviceTypes
{
    unset = -1,
    Unknown = 0,
    NetworkPrinter = 1,
    WindowsPC = 2,
    LinuxPC = 3,
    OtherSNMPEnabled = 5,
    SeltezoLocalAgent = 6,
    DravoTia = 7,
    NetworkScanner = 8,
    SCPushLocalAgent = 9
}

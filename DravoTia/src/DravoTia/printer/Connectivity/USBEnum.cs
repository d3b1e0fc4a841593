/*
 * Finds the USB print devices Windows has installed (device interface class GUID_DEVINTERFACE_USBPRINT)
 * and the printer queue installed on each device's port.
 */
using System.Collections.Generic;
using DravoTia.structs;
using Microsoft.Win32;

namespace DravoTia.printer.Connectivity
{
    /// <summary>
    /// Everything here comes from HKEY_LOCAL_MACHINE in the registry; no device is opened.
    /// </summary>
    public class USBEnum
    {
        private const string deviceClassKey = @"SYSTEM\CurrentControlSet\Control\DeviceClasses\{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";
        private const string printersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";

        public static List<PrinterInfo> enumPrintDevices()
        {
            List<PrinterInfo> devices = new List<PrinterInfo>();
            RegistryKey classKey = Registry.LocalMachine.OpenSubKey(deviceClassKey);
            // A missing class key gives an empty list.
            if (classKey == null) return devices;

            foreach (string deviceName in classKey.GetSubKeyNames())
            {
                RegistryKey deviceKey = classKey.OpenSubKey(deviceName);
                RegistryKey linkKey = deviceKey.OpenSubKey("#");
                RegistryKey parameterKey = deviceKey.OpenSubKey(@"#\Device Parameters");
                // Devices that lack the "#" link key or its Device Parameters key are skipped. The
                // link key supplies the device path.
                if (linkKey == null || parameterKey == null) continue;

                PrinterInfo info = new PrinterInfo();
                // Missing values are read as empty strings.
                info.devicePath = (string)linkKey.GetValue("SymbolicLink", "");
                info.deviceInstanceID = (string)deviceKey.GetValue("DeviceInstance", "");
                info.portName = (string)parameterKey.GetValue("Port Name", "");
                findPrinterQueue(info);
                // Every device found is added, whether or not a queue was matched. isPCLPrinter
                // tells the two cases apart.
                devices.Add(info);

                linkKey.Close();
                parameterKey.Close();
                deviceKey.Close();
            }
            classKey.Close();
            return devices;
        }

        // Sucht die Druckerwarteschlange, die auf dem Port des Geräts eingerichtet ist
        private static void findPrinterQueue(PrinterInfo info)
        {
            RegistryKey printers = Registry.LocalMachine.OpenSubKey(printersKey);
            if (printers == null) return;

            foreach (string printerName in printers.GetSubKeyNames())
            {
                RegistryKey printerKey = printers.OpenSubKey(printerName);
                // Queues are matched by port. For example, a device whose Port Name is "USB001"
                // gets the queue whose Port is "USB001".
                if (info.portName.Equals((string)printerKey.GetValue("Port", "")))
                {
                    info.printerKey = printersKey + @"\" + printerName;
                    // When a queue has no Name value, the name of its registry key is used.
                    info.printerName = info.printerQueueName = (string)printerKey.GetValue("Name", printerName);
                    info.location = (string)printerKey.GetValue("Location", "");
                    RegistryKey pnpKey = printerKey.OpenSubKey("PnPData");
                    if (pnpKey != null)
                    {
                        info.manufacturer = (string)pnpKey.GetValue("Manufacturer", "");
                        pnpKey.Close();
                    }
                    info.isPCLPrinter = true;
                }
                printerKey.Close();
                // The first matching queue wins and the search stops there.
                if (info.isPCLPrinter) break;
            }
            printers.Close();
        }
    }
}

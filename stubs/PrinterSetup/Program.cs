// Stand-in for installing a USB printer on Windows (driver setup and spooler): writes, in Mono's registry
// (HKLM under /etc/mono/registry, run as root), the keys Windows keeps for a USB printer and its print queue:
//   SYSTEM\CurrentControlSet\Control\Print\Printers\<name>  (Name, Port, Printer Driver, Location, Description, Status; PnPData\Manufacturer; Jobs\<n>\Status)
//   SYSTEM\CurrentControlSet\Control\DeviceClasses\{28d78fad-...}\##?#USB#VID_v&PID_p#<serial>#{28d78fad-...}  (DeviceInstance; #\SymbolicLink; #\Device Parameters\Port Name)
// The printer's answers come from <serial>.txt in the USB printer stand-in's answer directory (not written here).
using System;
using System.Globalization;
using Microsoft.Win32;

namespace PrinterSetup;

/// <summary>
/// Reads a command from its arguments and writes Mono's registry directly. install creates the
/// printer's key and a device-class key tied to it by the port. status and job store flags given in
/// decimal or 0x hex. remove deletes the printer's key and every device key with the same Port
/// Name, ignoring case. The exit code is 0 on success, 2 for an unknown command or wrong argument
/// count, and 1 when a step throws.
/// </summary>
static class Program
{
    const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
    const string UsbPrintClass = "{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";
    const string DeviceClassKey = @"SYSTEM\CurrentControlSet\Control\DeviceClasses\" + UsbPrintClass;

    static int Main(string[] args)
    {
        try
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "install" when args.Length >= 7:
                    Install(args[1], args[2], args[3], args[4], args[5], args[6], args.Length > 7 ? args[7] : "", args.Length > 8 ? args[8] : "");
                    return 0;
                case "status" when args.Length == 3:
                    using (var key = OpenPrinter(args[1]))
                        key.SetValue("Status", ParseFlags(args[2]), RegistryValueKind.DWord);
                    return 0;
                case "job" when args.Length == 4:
                    using (var key = OpenPrinter(args[1]))
                    using (var job = key.CreateSubKey(@"Jobs\" + args[2]))
                        job.SetValue("Status", ParseFlags(args[3]), RegistryValueKind.DWord);
                    return 0;
                case "remove" when args.Length == 2:
                    Remove(args[1]);
                    return 0;
            }
            Console.Error.WriteLine("usage: mono PrinterSetup.exe install <name> <serial> <vid_pid e.g. 0482_0495> <port e.g. USB001> <driver> <manufacturer> [location] [comment]");
            Console.Error.WriteLine("       mono PrinterSetup.exe status <name> <PRINTER_STATUS_* flags, e.g. 0x10>");
            Console.Error.WriteLine("       mono PrinterSetup.exe job <name> <job number> <JOB_STATUS_* flags, e.g. 0x10>");
            Console.Error.WriteLine("       mono PrinterSetup.exe remove <name>");
            return 2;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    static void Install(string name, string serial, string vidPid, string port, string driver, string manufacturer, string location, string comment)
    {
        var ids = vidPid.Split('_');
        if (ids.Length != 2) throw new ArgumentException("vid_pid must look like 0482_0495");
        string hardware = "USB#VID_" + ids[0].ToUpperInvariant() + "&PID_" + ids[1].ToUpperInvariant() + "#" + serial;

        using (var printer = Registry.LocalMachine.CreateSubKey(PrintersKey + @"\" + name))
        {
            printer.SetValue("Name", name);
            printer.SetValue("Port", port);
            printer.SetValue("Printer Driver", driver);
            printer.SetValue("Location", location);
            printer.SetValue("Description", comment);
            printer.SetValue("Status", 0, RegistryValueKind.DWord);
            using (var pnp = printer.CreateSubKey("PnPData"))
                pnp.SetValue("Manufacturer", manufacturer);
        }
        using (var device = Registry.LocalMachine.CreateSubKey(DeviceClassKey + @"\##?#" + hardware + "#" + UsbPrintClass))
        {
            device.SetValue("DeviceInstance", hardware.Replace('#', '\\'));
            using (var link = device.CreateSubKey("#"))
                link.SetValue("SymbolicLink", @"\\?\" + hardware + "#" + UsbPrintClass);
            using (var parameters = device.CreateSubKey(@"#\Device Parameters"))
                parameters.SetValue("Port Name", port);
        }
        Console.WriteLine("installed " + name + " on " + port + ": " + @"\\?\" + hardware + "#" + UsbPrintClass);
    }

    static void Remove(string name)
    {
        string port;
        using (var printer = OpenPrinter(name))
            port = printer.GetValue("Port") as string;
        using (var printers = Registry.LocalMachine.OpenSubKey(PrintersKey, true))
            printers.DeleteSubKeyTree(FindPrinter(printers, name));

        using var devices = Registry.LocalMachine.OpenSubKey(DeviceClassKey, true);
        foreach (var device in devices?.GetSubKeyNames() ?? new string[0])
        {
            string devicePort;
            using (var parameters = devices.OpenSubKey(device + @"\#\Device Parameters"))
                devicePort = parameters?.GetValue("Port Name") as string;
            if (string.Equals(devicePort, port, StringComparison.OrdinalIgnoreCase))
                devices.DeleteSubKeyTree(device);
        }
        Console.WriteLine("removed " + name + " and its device on " + port);
    }

    // Mono lower-cases key names: the printer is found by its key name or its Name value, ignoring case.
    static string FindPrinter(RegistryKey printers, string name)
    {
        foreach (var sub in printers?.GetSubKeyNames() ?? new string[0])
        {
            using var key = printers.OpenSubKey(sub);
            if (string.Equals(sub, name, StringComparison.OrdinalIgnoreCase) || string.Equals(key?.GetValue("Name") as string, name, StringComparison.OrdinalIgnoreCase))
                return sub;
        }
        throw new ArgumentException("no printer " + name);
    }

    static RegistryKey OpenPrinter(string name)
    {
        using var printers = Registry.LocalMachine.OpenSubKey(PrintersKey);
        return printers.OpenSubKey(FindPrinter(printers, name), true);
    }

    static int ParseFlags(string text)
    {
        return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? int.Parse(text.Substring(2), NumberStyles.HexNumber)
            : int.Parse(text);
    }
}

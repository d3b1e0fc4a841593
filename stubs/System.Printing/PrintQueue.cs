// Stand-in for System.Printing.PrintQueue (Windows print spooler API, missing under Mono): reads a print queue's state
// from the key the spooler keeps for it, HKLM\SYSTEM\CurrentControlSet\Control\Print\Printers\<name>
// (Status with the PRINTER_STATUS_* flags, Description as Comment, Location, Jobs\<n>\Status).
using System.Collections.Generic;
using Microsoft.Win32;

namespace System.Printing;

public class PrintQueue : IDisposable
{
    const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";

    // PRINTER_STATUS_* flags of the Windows spooler
    const int StatusError = 0x2, StatusPaperJam = 0x8, StatusPaperOut = 0x10, StatusIOActive = 0x100, StatusBusy = 0x200,
        StatusProcessing = 0x4000, StatusTonerLow = 0x20000, StatusNoToner = 0x40000, StatusDoorOpen = 0x400000;

    readonly string name;
    int status;
    readonly List<PrintSystemJobInfo> jobs = new List<PrintSystemJobInfo>();

    public PrintQueue(PrintServer printServer, string printQueueName, PrintSystemDesiredAccess desiredAccess)
    {
        name = printQueueName;
        Refresh();
    }

    public string Comment { get; private set; }
    public string Location { get; private set; }
    public bool IsInError => (status & StatusError) != 0;
    public bool IsPaperJammed => (status & StatusPaperJam) != 0;
    public bool IsOutOfPaper => (status & StatusPaperOut) != 0;
    public bool IsIOActive => (status & StatusIOActive) != 0;
    public bool IsBusy => (status & StatusBusy) != 0;
    public bool IsProcessing => (status & StatusProcessing) != 0;
    public bool IsTonerLow => (status & StatusTonerLow) != 0;
    public bool HasToner => (status & StatusNoToner) == 0;
    public bool IsDoorOpened => (status & StatusDoorOpen) != 0;

    // Reads the queue's key again; a queue that is not installed throws, as on Windows.
    public void Refresh()
    {
        using var printer = OpenPrinterKey() ?? throw new InvalidOperationException("Print queue not found: " + name);
        status = Convert.ToInt32(printer.GetValue("Status", 0));
        Comment = printer.GetValue("Description", "") as string;
        Location = printer.GetValue("Location", "") as string;
        jobs.Clear();
        using var jobsKey = printer.OpenSubKey("Jobs");
        foreach (var job in jobsKey?.GetSubKeyNames() ?? new string[0])
        {
            using var jobKey = jobsKey.OpenSubKey(job);
            jobs.Add(new PrintSystemJobInfo(Convert.ToInt32(jobKey.GetValue("Status", 0))));
        }
    }

    public PrintJobInfoCollection GetPrintJobInfoCollection()
    {
        return new PrintJobInfoCollection(new List<PrintSystemJobInfo>(jobs));
    }

    public void Dispose()
    {
    }

    // Mono lower-cases key names: the queue is found by its key name or its Name value, ignoring case.
    RegistryKey OpenPrinterKey()
    {
        using var printers = Registry.LocalMachine.OpenSubKey(PrintersKey);
        foreach (var sub in printers?.GetSubKeyNames() ?? new string[0])
        {
            var key = printers.OpenSubKey(sub);
            if (string.Equals(sub, name, StringComparison.OrdinalIgnoreCase) || string.Equals(key?.GetValue("Name") as string, name, StringComparison.OrdinalIgnoreCase))
                return key;
            key?.Close();
        }
        return null;
    }
}

/*
 * Drives the agent's IPC operations end to end against two installed printers whose answers come
 * from files in a per-process folder. StandIn installs the printers once per process through the
 * PrinterSetup tool and copies fresh answer files on every Init. Fresh mimics a first start by
 * deleting the saved lists, and Restart mimics a service restart by clearing PrinterManager's
 * private singleton. The tests check that printers are found and saved, reloaded after a restart,
 * deleted for good, and updated on demand and by the timer, and that one silent printer does not
 * stop the other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using DravoTia.contracts;
using DravoTia.printer;
using DravoTia.server;
using DravoTia.structs;
using Xunit;

namespace DravoTia.Tests
{
    /// <summary>The two stand-in printers (stubs/usbprinter answer files, installed with stubs/PrinterSetup).</summary>
    internal static class StandIn
    {
        /// <summary>
        /// The process id in the folder name keeps concurrent test runs apart. Init hands this path
        /// to the printer code through USBPRINTER_STUB_DIR.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "usbprinter-stub-tests-" + Process.GetCurrentProcess().Id);
        static readonly string repo = Repo();

        // the repository as this source file lies in it (the test run may use a copy of the output folder)
        static string Repo([CallerFilePath] string source = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../.."));
        /// <summary>
        /// Set once both printers are installed. Later Init calls in the same process then skip the
        /// install but still recopy the answer files.
        /// </summary>
        static bool installed;

        public static void Init()
        {
            TestSetup.Init();
            // Short result timeout and USB wait settings keep a test that waits on a silent device
            // from hanging for long.
            ServiceConfig.agentConfig.resultTimeout = 1000;
            ServiceConfig.agentConfig.usbWaitCount = 10;
            ServiceConfig.agentConfig.usbWait1 = 100;
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("USBPRINTER_STUB_DIR", Dir);
            // Copying with overwrite undoes any change made by Answer or by a test that rewrote
            // the file, so each test starts from the repository's answers.
            File.Copy(repo + "/stubs/usbprinter/KYO0001.txt", Dir + "/KYO0001.txt", true);
            File.Copy(repo + "/stubs/usbprinter/EPS0001.txt", Dir + "/EPS0001.txt", true);
            if (installed) return;
            // The pair 0482_0495 reappears as VID_0482&PID_0495 in the deviceInstanceID asserted
            // below, and the last two arguments are the location and comment the tests expect.
            Setup("install", Kyocera, "KYO0001", "0482_0495", "USB101", Kyocera, "Kyocera", "Raum 1.01", "Buchhaltung");
            Setup("install", Epson, "EPS0001", "04b8_1101", "USB102", Epson, "EPSON", "Empfang", "Farbdrucker");
            installed = true;
        }

        public static void Setup(params string[] args)
        {
            // Runs PrinterSetup under mono with each argument in quotes, so values with spaces,
            // such as the printer names, stay whole. A non-zero exit code fails the test.
            var info = new ProcessStartInfo("mono", "\"" + repo + "/stubs/PrinterSetup/bin/Debug/net48/PrinterSetup.exe\" \"" + string.Join("\" \"", args) + "\"") { UseShellExecute = false };
            using (Process p = Process.Start(info)) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
        }

        /// <summary>No saved lists, a new PrinterManager: the first start of the agent.</summary>
        public static void Fresh()
        {
            Init();
            // With both saved lists deleted, the next PrinterManager starts knowing no printers.
            File.Delete(ServiceConfig.printerDataPath + "/printerList.xml");
            File.Delete(ServiceConfig.printerDataPath + "/printerConfigList.xml");
            Restart();
        }

        /// <summary>Closes the open printers and drops the PrinterManager, as a service restart does.</summary>
        public static void Restart()
        {
            // PrinterManager keeps its singleton in a private static field named instance.
            // Clearing it by reflection makes the next getInstance build a new manager, which then
            // reads the saved files.
            FieldInfo field = typeof(PrinterManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            var old = (PrinterManager)field.GetValue(null);
            if (old != null)
                foreach (USBPrinter p in old.getPrinters())
                    if (p.readerRunning || p.handle != IntPtr.Zero) PCLPrinter.closePrinter(p);
            field.SetValue(null, null);
        }

        public static void Answer(string serial, string oldText, string newText)
        {
            string file = Dir + "/" + serial + ".txt";
            // A plain text replacement: if oldText is not in the file, nothing changes, and only a
            // later assertion will show it.
            File.WriteAllText(file, File.ReadAllText(file).Replace(oldText, newText));
        }

        public const string Kyocera = "Kyocera ECOSYS P2040dn KX", Epson = "EPSON ET-4750 Series";

        public static PrinterInfo Find(PrinterConfigList list, string name)
        {
            // A linear search by printerName. The first match wins, and null means the printer is
            // absent, which the deletion test relies on.
            foreach (PrinterInfo p in list) if (p.printerName == name) return p;
            return null;
        }

        /// <summary>The printer as the encrypted printer list file holds it now.</summary>
        public static USBPrinter Saved(string name)
        {
            // Passing true loads the encrypted form of the list. A null list gives null, the same
            // as a missing name.
            PrinterList saved = PrinterList.load(ServiceConfig.printerDataPath + "/printerList.xml", true, null);
            if (saved != null) foreach (USBPrinter p in saved) if (p.printerName == name) return p;
            return null;
        }
    }

    public class PrinterTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own IPCService.
        /// </summary>
        private readonly IPCService ipc = new IPCService();

        [Fact]
        public void UpdatePrintersListFindsTheInstalledPrintersAndSavesThem()
        {
            StandIn.Fresh();
            PrinterConfigList list = ipc.UpdatePrintersList();
            PrinterInfo kyocera = StandIn.Find(list, StandIn.Kyocera);

            Assert.Contains("#KYO0001#", kyocera.devicePath);
            Assert.Equal("Raum 1.01", kyocera.location);
            Assert.Equal("Kyocera", kyocera.manufacturer);
            Assert.Equal(@"USB\VID_0482&PID_0495\KYO0001", kyocera.deviceInstanceID);
            // The list holds objects of exactly type PrinterInfo, not of any derived type.
            Assert.Equal(typeof(PrinterInfo), kyocera.GetType());
            // The model is already in the saved printer list after this single UpdatePrintersList
            // call.
            Assert.Equal("ECOSYS P2040dn", StandIn.Saved(StandIn.Kyocera).model);
            Assert.NotNull(StandIn.Find(PrinterConfigList.load(ServiceConfig.printerDataPath + "/printerConfigList.xml"), StandIn.Epson));
            int count = list.Count;
            // A second call returns the same count, so printers already known are not added again.
            Assert.Equal(count, ipc.UpdatePrintersList().Count);
        }

        [Fact]
        public void PrintersAndTheirDataSurviveARestart()
        {
            StandIn.Fresh();
            // These calls load and query both printers and save the results before the restart
            // drops the manager.
            ipc.GetPrinters();
            ipc.UpdateLocalPrinters();
            StandIn.Restart();

            Assert.NotNull(StandIn.Find(ipc.GetPrinters(), StandIn.Epson));
            PrinterInfo kyocera = StandIn.Find(ipc.GetPrinters(), StandIn.Kyocera);
            // The new manager's printer comes back with the page count 12345 and the model that
            // were saved before the restart.
            USBPrinter loaded = PrinterManager.getInstance().getPrinters().getByDevicePath(kyocera.devicePath);
            Assert.Equal(12345, loaded.counter.printerMono);
            Assert.Equal("ECOSYS P2040dn", loaded.model);
        }

        [Fact]
        public void DeletePrinterRemovesItForGood()
        {
            StandIn.Fresh();
            // The copy constructor passes a separate object, so DeletePrinter has to find the
            // printer by its data, not by reference.
            PrinterInfo epson = new PrinterInfo(StandIn.Find(ipc.UpdatePrintersList(), StandIn.Epson));
            PrinterConfigList after = ipc.DeletePrinter(epson);
            Assert.Null(StandIn.Find(after, StandIn.Epson));
            Assert.NotNull(StandIn.Find(after, StandIn.Kyocera));

            StandIn.Restart();
            // After a restart the printer is still missing from both the IPC list and the manager,
            // so the deletion reached the saved files.
            Assert.Null(StandIn.Find(ipc.GetPrinters(), StandIn.Epson));
            Assert.Null(PrinterManager.getInstance().getPrinters().getByDevicePath(epson.devicePath));
        }

        [Fact]
        public void UpdateLocalPrintersSavesWhatThePrintersAnswer()
        {
            StandIn.Fresh();
            ipc.UpdateLocalPrinters();
            USBPrinter kyocera = StandIn.Saved(StandIn.Kyocera), epson = StandIn.Saved(StandIn.Epson);

            // The saved file does not show this element name in plain text, because it is written
            // encrypted.
            Assert.DoesNotContain("localAgentPrinters", File.ReadAllText(ServiceConfig.printerDataPath + "/printerList.xml"));
            Assert.Equal(10001, kyocera.statusCode);
            Assert.Equal("Ready", kyocera.displayLine1);
            Assert.Equal(12345, kyocera.counter.printerTotal);
            Assert.Equal(75, kyocera.supplies[0].tonerLevel);
            Assert.Equal(50, kyocera.inputTrays[0].trayLevel);
            Assert.Equal("Buchhaltung", kyocera.comment);
            Assert.Equal(5678, epson.counter.printerMono);
            Assert.Equal(1234, epson.counter.printerColor);
            Assert.Equal(5, epson.getSupplyByColor(4).tonerLevel);

            // Editing the answer and updating again shows that the saved total follows the
            // printer: 12345, then 12400.
            StandIn.Answer("KYO0001", "PAGECOUNT=12345", "PAGECOUNT=12400");
            ipc.UpdateLocalPrinters();
            Assert.Equal(12400, StandIn.Saved(StandIn.Kyocera).counter.printerTotal);
        }

        [Fact]
        public void UpdateLocalPrinterUpdatesOnlyThatPrinter()
        {
            StandIn.Fresh();
            ipc.UpdateLocalPrinters();
            StandIn.Answer("KYO0001", "PAGECOUNT=12345", "PAGECOUNT=13000");
            // The EPS0001 answer changes too, yet the EPSON printer's saved counter stays 5678
            // below, so UpdateLocalPrinter queried only the printer it was given.
            StandIn.Answer("EPS0001", @"\x2e\x16", @"\x2f\x16");

            ipc.UpdateLocalPrinter(new PrinterInfo(StandIn.Find(ipc.GetPrinters(), StandIn.Kyocera)));
            Assert.Equal(13000, StandIn.Saved(StandIn.Kyocera).counter.printerMono);
            Assert.Equal(5678, StandIn.Saved(StandIn.Epson).counter.printerMono);
        }

        [Fact]
        public void TheTimerPollsThePrinters()
        {
            StandIn.Fresh();
            // The interval is set before checkForLokalPrinters, which starts the polling used
            // here.
            ServiceConfig.agentConfig.PrinterPollInterval = 1000;
            ServiceConfig.checkForLokalPrinters(); // the new printers' first update reads 12345
            StandIn.Answer("KYO0001", "PAGECOUNT=12345", "PAGECOUNT=12400");
            USBPrinter kyocera = PrinterManager.getInstance().getPrinters().getByDevicePath(StandIn.Find(ipc.GetPrinters(), StandIn.Kyocera).devicePath);
            // Waits at most 100 × 100 ms = 10 seconds for a timer poll to read the changed answer;
            // the assertion below fails if none did.
            for (int i = 0; i < 100 && kyocera.counter.printerMono != 12400; i++) Thread.Sleep(100);
            ServiceConfig.stopService();
            Thread.Sleep(1500); // a poll that had begun before the stop ends, then its printers are closed
            StandIn.Restart();

            Assert.Equal(12400, kyocera.counter.printerMono);
            // This log entry shows that the update came from the timer.
            Assert.Contains("Drucker Bewegungsdaten Aktualisierung nach Timer", TestSetup.Log());
        }

        [Fact]
        public void ASilentPrinterIsLoggedAndTheOtherStillUpdates()
        {
            StandIn.Fresh();
            // With an answer file holding only a comment line, the EPSON printer answers nothing.
            File.WriteAllText(StandIn.Dir + "/EPS0001.txt", "# answers nothing\n");
            ipc.UpdateLocalPrinters();

            // Error 502 is logged for the silent printer, and the StandIn.Kyocera count is still
            // saved, so one failing printer does not stop the update of the other.
            Assert.Contains("Error 502 Fehler bei der Aktualisierung von Drucker EPSON ET-4750 Series", TestSetup.Log());
            Assert.Equal(12345, StandIn.Saved(StandIn.Kyocera).counter.printerMono);
        }
    }
}

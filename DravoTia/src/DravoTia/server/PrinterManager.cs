/*
 * Keeps the local USB printers: the config list (PrinterInfo, as the tray sees and edits it) and
 * the printer list (USBPrinter with the data polled from each device), both saved in the printer
 * data folder. Finds new printers, polls them through PCLPrinter and removes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DravoTia.printer;
using DravoTia.structs;
using LocalAgent.enums;

namespace DravoTia.server
{
    /// <summary>
    /// A single shared instance holds two lists that are kept in step. Entries are matched by
    /// devicePath first and deviceInstanceID second.
    /// </summary>
    public class PrinterManager
    {
        private static PrinterManager instance;
        /// <summary>
        /// The constructor runs inside this lock. Concurrent first callers therefore get one
        /// instance, and the first discovery runs only once.
        /// </summary>
        private static readonly object instanceLock = new object();

        private PrinterConfigList printerConfigs;
        private PrinterList printers;

        /// <summary>
        /// These paths are built when the instance is created. loadAgentConfig must have set
        /// printerDataPath before the first getInstance.
        /// </summary>
        private string configFile = ServiceConfig.printerDataPath + "/printerConfigList.xml";
        private string printersFile = ServiceConfig.printerDataPath + "/printerList.xml";

        private PrinterManager()
        {
            // Only printerList.xml decides here. When it exists, the config list is loaded or left
            // empty; when it is missing, a full discovery runs and writes both files.
            if (File.Exists(printersFile))
            {
                printerConfigs = PrinterConfigList.load(configFile) ?? new PrinterConfigList();
                printers = PrinterList.load(printersFile, false, printerConfigs) ?? new PrinterList();
            }
            else
            {
                printerConfigs = new PrinterConfigList();
                printers = new PrinterList();
                updatePrintersList();
            }
        }

        public static PrinterManager getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null) instance = new PrinterManager();
                return instance;
            }
        }

        public PrinterList getPrinters()
        {
            return printers;
        }

        public PrinterConfigList getPrinterConfigs()
        {
            return printerConfigs;
        }

        // Neue USB-Drucker in beide Listen aufnehmen
        public void updatePrintersList()
        {
            PrinterConfigList newConfigs = new PrinterConfigList();
            foreach (PrinterInfo info in PCLPrinter.enumPCLPrinters())
            {
                // A device is new only when neither its devicePath nor its deviceInstanceID is
                // known. A device whose path changed but whose instance id did not is not added
                // again.
                if (printerConfigs.getByDevicePath(info.devicePath) == null && printerConfigs.getByDeviceInstanceID(info.deviceInstanceID) == null)
                {
                    newConfigs.Add(info);
                    ServiceConfig.logger.LogInfo("Neuer Drucker gefunden: " + info.printerName, 503);
                }
            }
            // The printer objects are built for the new configs only and outside the locks. The
            // write locks are held just for AddRange.
            PrinterList newPrinters = PCLPrinter.getPCLPrinters(newConfigs);

            printerConfigs.listLock.EnterWriteLock();
            try { printerConfigs.list.AddRange(newConfigs.list); }
            finally { printerConfigs.listLock.ExitWriteLock(); }

            printers.listLock.EnterWriteLock();
            try { printers.list.AddRange(newPrinters.list); }
            finally { printers.listLock.ExitWriteLock(); }

            printerConfigs.save(configFile);
            printers.save(printersFile, true);

            // Neue Drucker einmal vollständig abfragen (Modell, Seriennummer, Verbrauchsmaterial, Fächer)
            updatePrinters(newPrinters.list, PrinterUpdateEnum.Full);
        }

        public void updateLocalPrinters(PrinterUpdateEnum updateType)
        {
            USBPrinter[] current;
            printers.listLock.EnterReadLock();
            // A snapshot is taken under the read lock so that the long update below runs without
            // holding it. Printers added in the meantime wait for the next round.
            try { current = printers.list.ToArray(); }
            finally { printers.listLock.ExitReadLock(); }

            updatePrinters(current, updateType);
        }

        // Die verwalteten Drucker aktualisieren; ein Fehler bei einem Drucker hält die anderen nicht auf
        private void updatePrinters(IEnumerable<USBPrinter> list, PrinterUpdateEnum updateType)
        {
            foreach (USBPrinter printer in list)
            {
                // Printers that are not managed are skipped.
                if (!printer.managed) continue;
                try
                {
                    updatePrinter(printer, updateType);
                }
                catch (Exception e)
                {
                    ServiceConfig.logger.LogError("Fehler bei der Aktualisierung von Drucker " + printer.printerName, e, 502);
                }
            }
        }

        public void updatePrinter(PrinterInfo printerInfo, PrinterUpdateEnum updateType)
        {
            USBPrinter printer = printers.getByDevicePath(printerInfo.devicePath) ?? printers.getByDeviceInstanceID(printerInfo.deviceInstanceID);
            // An unknown printer throws. updatePrinters catches the error for that printer alone.
            if (printer == null) throw new Exception("Drucker nicht gefunden: " + printerInfo.printerName);

            // Set in the finally block releases the lock on every exit, so a failed update does
            // not block the next one for this printer.
            printer.updateLock.WaitOne();
            try
            {
                if (updateType.HasFlag(PrinterUpdateEnum.Id))
                {
                    PCLPrinter.getPrinterTypeAndId(printer);
                    // Erkannte Felder (Modell, Hersteller) in den Konfigurationseintrag, sonst überschreibt ihn der nächste Start
                    PrinterInfo config = printerConfigs.getByDevicePath(printer.devicePath) ?? printerConfigs.getByDeviceInstanceID(printer.deviceInstanceID);
                    config.setInfo(printer);
                    printerConfigs.save(configFile);
                }
                if (updateType.HasFlag(PrinterUpdateEnum.Supplies)) PCLPrinter.getSuppliesData(printer);
                if (updateType.HasFlag(PrinterUpdateEnum.Config)) PCLPrinter.sendConfigRequest(printer);
                if (updateType.HasFlag(PrinterUpdateEnum.Trays)) PCLPrinter.getTraysData(printer);
                if (updateType.HasFlag(PrinterUpdateEnum.Variables)) PCLPrinter.sendVariablesRequest(printer);
                if (updateType.HasFlag(PrinterUpdateEnum.Levels))
                {
                    PCLPrinter.getSuppliesLevel(printer);
                    PCLPrinter.getTraysLevel(printer);
                }
                // Zähler nach den Füllständen: der Epson-ST2-Block setzt auch die Tintenstände
                if (updateType.HasFlag(PrinterUpdateEnum.Counter)) PCLPrinter.sendPageCounterRequest(printer);
                PCLPrinter.getAlertData(printer);

                // Status zuletzt: ist seine Antwort verarbeitet, hat der Reader-Thread auch die vorigen Antworten verarbeitet
                if (updateType.HasFlag(PrinterUpdateEnum.Status))
                {
                    DateTime lastStatus = printer.lastDeviceStatusUpdate;
                    PCLPrinter.sendPrinterStatusRequest(printer);
                    PCLPrinter.getQueueStatusData(printer);
                    // The loop polls until the status timestamp changes. For example, usbWaitCount
                    // 10 and usbWait1 500 wait at most about 5 seconds. An unchanged timestamp
                    // then throws.
                    for (int i = 0; i < ServiceConfig.agentConfig.usbWaitCount && printer.lastDeviceStatusUpdate == lastStatus; i++)
                    {
                        Thread.Sleep(ServiceConfig.agentConfig.usbWait1);
                    }
                    if (printer.lastDeviceStatusUpdate == lastStatus)
                    {
                        throw new Exception("Drucker " + printer.printerName + " gibt keine Antwort auf die Statusanfrage");
                    }
                }
            }
            finally
            {
                // The printer list is saved after every update, including a failed one.
                printers.save(printersFile, true);
                printer.updateLock.Set();
            }
        }

        public void DeletePrinter(PrinterInfo printerInfo)
        {
            PrinterInfo config = printerConfigs.getByDevicePath(printerInfo.devicePath) ?? printerConfigs.getByDeviceInstanceID(printerInfo.deviceInstanceID);
            USBPrinter printer = printers.getByDevicePath(printerInfo.devicePath) ?? printers.getByDeviceInstanceID(printerInfo.deviceInstanceID);

            // The device is closed before its entries are removed from the lists.
            if (printer != null && (printer.readerRunning || printer.handle != IntPtr.Zero)) PCLPrinter.closePrinter(printer);

            printerConfigs.listLock.EnterWriteLock();
            try { printerConfigs.Remove(config); }
            finally { printerConfigs.listLock.ExitWriteLock(); }

            printers.listLock.EnterWriteLock();
            try { printers.Remove(printer); }
            finally { printers.listLock.ExitWriteLock(); }

            // Both files are saved only after both removals.
            printerConfigs.save(configFile);
            printers.save(printersFile, true);
        }
    }
}

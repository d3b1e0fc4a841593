/*
 * Talks to PCL-capable USB printers. It opens and closes a printer's port and wires its event
 * handlers, picks PCL devices out of the USB enumeration, and sends the request commands that the
 * printer's model definition supplies. Requests go out through sendPCLCommand, which either blocks
 * on the request's finished signal or returns at once. Replies to status, config, page-count and
 * variables requests come back through dispatcherEvent, and unsolicited status messages arrive
 * through ustatusEvent. Each parser splits the reply on the definition's rowMarker regex and runs
 * that request's patterns while holding the printer's write lock. The remaining get methods try
 * the definition's objectRequest first and fall back to PCL or vendor requests when it returns
 * false.
 */
using System;
using System.Printing;
using System.Text.RegularExpressions;
using System.Threading;
using DravoTia.definition;
using DravoTia.printer.Connectivity;
using DravoTia.structs;
using DravoTia.usb;

namespace DravoTia.printer
{
    /// <summary>
    /// Every member is static and keeps no state of its own. All data lives on the USBPrinter
    /// passed in, and writes to it are made under that printer's printerLock.
    /// </summary>
    public class PCLPrinter
    {
        
        /// <summary>
        /// Opens the port and starts the reader if it is not running. On the first open only, it
        /// subscribes the handlers and sends the unsolicited-status setup request. A first open is
        /// recognised by ustatusEvent having no subscriber, so calling this again on an open
        /// printer does not add the handlers twice. closePrinter removes them, so the next open
        /// subscribes again.
        /// </summary>
        public static void openPrinter(USBPrinter printer)
        {
            printer.openPort();
            bool firstOpen = printer.ustatusEvent == null;

            if (firstOpen)
            {
                // PCLPrinter.dispatcherEvent and KYOCERAPrinter.dispatcherEvent both receive every
                // dispatched request, and each acts only on the request types it knows.
                printer.ustatusEvent += ustatusEvent;
                printer.dispatcherEvent += dispatcherEvent;
                printer.dispatcherEvent += KYOCERAPrinter.dispatcherEvent;

                // Only a manufacturer that reads "epson" after ToLower gets the bdcstEvent
                // handler.
                if (printer.manufacturer.ToLower().Equals("epson"))
                {
                    printer.bdcstEvent += EPSONPrinter.bdcstEvent;
                }
            }
            
            // The reader must be running before initUstatusEvents sends its command, or no reply
            // would be read.
            if (!printer.readerRunning) printer.startReader();

            if (firstOpen)
            {
                // This runs last, so the handlers and the reader are in place when the uStatus
                // command goes out.
                initUstatusEvents(printer);
            }
        }

        /// <summary>
        /// Reverses openPrinter. It stops the reader, removes the handlers only when a ustatusEvent
        /// subscriber is present, and then closes the port.
        /// </summary>
        public static void closePrinter(USBPrinter printer)
        {
            if (printer.readerRunning) printer.stopReader();

            if (printer.ustatusEvent != null)
            {
                printer.dispatcherEvent -= dispatcherEvent;
                printer.dispatcherEvent -= KYOCERAPrinter.dispatcherEvent;
                printer.ustatusEvent -= ustatusEvent;
                // bdcstEvent is removed for every manufacturer, although openPrinter adds it only
                // for "epson".
                printer.bdcstEvent -= EPSONPrinter.bdcstEvent;
            }
            
            printer.closePort();
        }

        /// <summary>
        /// Keeps the enumerated USB print devices whose isPCLPrinter flag is set and returns them
        /// as configuration entries. An empty enumeration gives an empty list.
        /// </summary>
        public static PrinterConfigList enumPCLPrinters()
        {
            var allPrinters = USBEnum.enumPrintDevices();
            var pclPrinters = new PrinterConfigList();

            foreach (var printer in allPrinters)
            {
                if (printer.isPCLPrinter)
                {
                    pclPrinters.Add(printer);
                }
            }
            
            return pclPrinters;
        }

        /// <summary>
        /// Uses the same filter over a caller-supplied config list, but wraps each PCL entry in a
        /// new USBPrinter. These printers are not opened here.
        /// </summary>
        public static PrinterList getPCLPrinters(PrinterConfigList usbPrinters)
        {
            var pclPrinters = new PrinterList();

            foreach (var usbprinter in usbPrinters)
            {
                if (usbprinter.isPCLPrinter)
                {
                    pclPrinters.Add(new USBPrinter(usbprinter));
                }
            }

            return pclPrinters;
        }

        /// <summary>
        /// Passes empty strings for the command and response overrides and turns logging on.
        /// </summary>
        public static PCLRequest sendPCLCommand(USBPrinter printer, BaseRequest request, bool wait, bool queueDispatch)
        {
            return sendPCLCommand(printer, request, "", "", wait, queueDispatch, true);
        }
        
        /// <summary>
        /// Passes empty strings for the command and response overrides, with the caller's log flag.
        /// </summary>
        public static PCLRequest sendPCLCommand(USBPrinter printer, BaseRequest request, bool wait, bool queueDispatch, bool log)
        {
            return sendPCLCommand(printer, request, "", "", wait, queueDispatch, log);
        }

        /// <summary>
        /// Sends one request and returns its PCLRequest. It returns null when the handle is -1
        /// after the open attempt. With wait set, it blocks for up to resultTimeout on finished and
        /// throws if that event is not signalled. Without wait, the request comes back at once and
        /// its reply is handled later by dispatcherEvent.
        /// </summary>
        public static PCLRequest sendPCLCommand(USBPrinter printer, BaseRequest request, String printerCmd,
            string printerResponse, bool wait, bool queueDispatch, bool log)
        {
            PCLRequest pclRequest = null;
            
            // A handle of zero or below counts as not open. After openPrinter, only -1 stops the
            // send, so a handle of 0 still goes on to dispatch.
            if (printer.handle.ToInt32() <= 0)
            {
                openPrinter(printer);
            }
            
            if (printer.handle.ToInt32() != -1)
            {
                // The log shows the BaseRequest's printerCMD even when an override printerCmd is
                // given.
                if(log)ServiceConfig.logger.LogDebug("Sending PCL Request: " + request.printerCMD, 999);
                pclRequest = new PCLRequest(printer, request);
                // A blank override leaves printerCmd or printerResponse null on the request. The
                // shorter overloads pass "" here, so they always get null overrides.
                if (!String.IsNullOrWhiteSpace(printerCmd)) pclRequest.printerCmd = printerCmd;
                if (!String.IsNullOrWhiteSpace(printerResponse)) pclRequest.printerResponse = printerResponse;
                
                // A refused dispatch reopens the printer instead of retrying. The request that was
                // not sent is still returned, with no response.
                if (printer.dispatchRequest(pclRequest, queueDispatch))
                {
                    if (wait)
                    {
                        // Only a timeout throws. A signalled request with a blank responseMessage
                        // returns normally, which getPrinterTypeAndId relies on for its retry.
                        if (pclRequest.finished.WaitOne(ServiceConfig.agentConfig.resultTimeout))
                        {
                            if(log)ServiceConfig.logger.LogDebug("Result PCL Request: " + request.printerCMD + " -> " + pclRequest.responseMessage, 999);
                        }
                        else
                        {
                            throw new Exception("Device gives no result for PCL request: " + request.printerCMD);
                        }
                    }
                }
                else
                {
                    openPrinter(printer);
                }
            }

            return pclRequest;
        }

        /// <summary>
        /// Routes a finished request by the runtime class name of its BaseRequest. Names other than
        /// the four listed are ignored here, while KYOCERAPrinter.dispatcherEvent sees the same
        /// request.
        /// </summary>
        public static void dispatcherEvent(PCLRequest request)
        {
            // The match is on the exact class name, so a subclass with a different name does not
            // reach these parsers.
            var name = request.pclRequest.GetType().Name;

            switch (name)
            {
                case "StatusRequest":
                    parseStatusRequest(request);
                    break;
                
                case "ConfigRequest":
                    parseConfigRequest(request);
                    break;
                    
                case "PagecountRequest":
                    parsePageCounterRequest(request);
                    break;
                    
                case "VariablesRequest":
                    parseVariablesRequest(request);
                    break;
            }
        }
        
        /// <summary>
        /// Handles an unsolicited status message. It splits the message text on the definition's
        /// rowMarker and applies each uStatusRequest pattern to the printer under the write lock.
        /// </summary>
        public static void ustatusEvent(MessageEvent eventMsg)
        {
            var printer = eventMsg.printer;
            
            // The regex is built from the definition on every message, and the split happens
            // before the lock is taken.
            Regex regex = new Regex(printer.definition.rowMarker);
            var lines = regex.Split(eventMsg.message);
            
            try
            {
                printer.printerLock.EnterWriteLock();

                foreach (var pattern in printer.definition.uStatusRequest.patterns)
                {
                    // A failing pattern is logged and skipped, so the remaining patterns still
                    // run. The finally block releases the lock in every case.
                    try
                    {
                        pattern.handlePattern(printer, lines, printer.definition.uStatusRequest, null);
                    }
                    catch (Exception ex)
                    {
                        ServiceConfig.logger.LogError("Fehler bei UStatus Pattern Verarbeitung für Drucker: " + printer.printerName, ex, 500);
                    }
                }
            }
            finally
            {
                printer.printerLock.ExitWriteLock();
            }
        }
        
        /// <summary>
        /// Identifies manufacturer and model. It sends the definition's id request, parses the
        /// reply, tidies the names, then reloads the definition and lets objectRequest fetch the
        /// info data. The send blocks on the reply, and sendPCLCommand opens the printer first if
        /// the handle is not valid.
        /// </summary>
        public static void getPrinterTypeAndId(USBPrinter printer)
        {
            // This first lookup uses whatever manufacturer and model the printer already carries;
            // it supplies the id request and the rowMarker.
            printer.definition = ModelDefinition.getPrinterDefinition(printer);
            
            if (printer.definition.idRequest != null && !String.IsNullOrWhiteSpace(printer.definition.idRequest.printerCMD))
            {
                // wait is true, so a silent device throws here, and neither the name clean-up nor
                // the reload below runs.
                var result = sendPCLCommand(printer, printer.definition.idRequest, true, true);
                
                // The request is retried once if the first reply is blank. A blank second reply
                // skips parsing but still reaches the reload at the end.
                if (String.IsNullOrWhiteSpace(result?.responseMessage))
                {
                    result = sendPCLCommand(printer, printer.definition.idRequest, true, true);
                }

                if (!String.IsNullOrWhiteSpace(result?.responseMessage))
                {
                    // Same split and per-pattern error handling as the other parsers.
                    Regex regex = new Regex(printer.definition.rowMarker);
                    var lines = regex.Split(result.responseMessage);
                    
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        
                        // handle request - fetch target values
                        foreach (var pattern in printer.definition.idRequest.patterns)
                        {
                            try
                            {
                                pattern.handlePattern(printer, lines, printer.definition.idRequest, null);
                            }
                            catch (Exception ex)
                            {
                                ServiceConfig.logger.LogError("Fehler bei ID Pattern Verarbeitung für Drucker: " + printer.printerName, ex, 500);
                            }
                        }
                        
                        // When a model was parsed, only the manufacturer text is removed from it.
                        // With no manufacturer, the model is left exactly as parsed.
                        if (!String.IsNullOrEmpty(printer.model))
                        {
                            if (!String.IsNullOrEmpty(printer.manufacturer))
                            {
                                var replacement = ManufacturerCleanup.loadDefinition();
                                printer.manufacturer = replacement.clean(printer.manufacturer);
                                // For example, if ReplaceI removes the match, manufacturer "Maker"
                                // and model "Maker X-100" give model "X-100" after the trim.
                                printer.model = printer.model.ReplaceI(printer.manufacturer, "").Trim();
                            }
                        }
                        else if (!String.IsNullOrEmpty(printer.printerName))
                        {
                            // With no model, the printer name is used instead. The cleaned
                            // manufacturer is removed from it, and then the suffixes (KPDL), (KX),
                            // KPDL and KX are removed.
                            if (!String.IsNullOrEmpty(printer.manufacturer))
                            {
                                var replacement = ManufacturerCleanup.loadDefinition();
                                printer.manufacturer = replacement.clean(printer.manufacturer);
                                printer.model = printer.printerName.ReplaceI(printer.manufacturer, "").Trim();

                                // The bracketed forms are removed first. " KPDL" is not a
                                // substring of " (KPDL)", so the bare-form replacements alone
                                // would leave the brackets in place.
                                printer.model = printer.model.ReplaceI(" (KPDL)", "").Trim();
                                printer.model = printer.model.ReplaceI(" (KX)", "").Trim();
                                printer.model = printer.model.ReplaceI(" KPDL", "").Trim();
                                printer.model = printer.model.ReplaceI(" KX", "").Trim();
                            }
                            else
                            {
                                // With no manufacturer, the first space-separated word of the
                                // printer name becomes the manufacturer. For example, "Maker X-100
                                // KX" gives "Maker" before cleaning and then a model of "X-100".
                                regex = new Regex(" ");
                                lines = regex.Split(printer.printerName);
                        
                                // Regex.Split always returns at least one element, so this branch
                                // runs for any name.
                                if (lines.Length > 0)
                                {
                                    printer.manufacturer = lines[0].Trim();
                                    var replacement = ManufacturerCleanup.loadDefinition();
                                    printer.manufacturer = replacement.clean(printer.manufacturer);
                                    
                                    // Same suffix removal as the branch above, applied to the name
                                    // minus the cleaned manufacturer.
                                    printer.model = printer.printerName.ReplaceI(printer.manufacturer, "").Trim();
                                    printer.model = printer.model.ReplaceI(" (KPDL)", "").Trim();
                                    printer.model = printer.model.ReplaceI(" (KX)", "").Trim();
                                    printer.model = printer.model.ReplaceI(" KPDL", "").Trim();
                                    printer.model = printer.model.ReplaceI(" KX", "").Trim();
                                }
                            }
                        }
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
            }
            
            // The definition is looked up again because manufacturer and model may have just
            // changed. This also runs when the definition has no id request.
            printer.definition = ModelDefinition.getPrinterDefinition(printer);
            printer.definition.objectRequest.getInfoData(printer);
        }

        /// <summary>
        /// Reloads the definition and, if it has a uStatus command, queues that command without
        /// waiting. Later unsolicited messages are handled by ustatusEvent. openPrinter calls this
        /// only on a first open.
        /// </summary>
        public static void initUstatusEvents(USBPrinter printer)
        {
            printer.definition = ModelDefinition.getPrinterDefinition(printer);
            
            if (printer.definition.uStatusRequest != null && !String.IsNullOrWhiteSpace(printer.definition.uStatusRequest.printerCMD))
            {
                sendPCLCommand(printer, printer.definition.uStatusRequest, false, true);
            }
        }

        /// <summary>
        /// Loads a definition only if none is set, asks objectRequest for the serial, and then
        /// queues the status command without waiting. parseStatusRequest handles the reply.
        /// </summary>
        public static void sendPrinterStatusRequest(USBPrinter printer)
        {
            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            printer.definition.objectRequest.getSerial(printer);
            
            if (printer.definition.statusRequest != null && !String.IsNullOrWhiteSpace(printer.definition.statusRequest.printerCMD))
            {
                sendPCLCommand(printer, printer.definition.statusRequest, false, true);
            }
        }
        
        /// <summary>
        /// Parses a status reply. A blank reply changes nothing, not even the update timestamps.
        /// </summary>
        private static void parseStatusRequest(PCLRequest request)
        {
            var printer = request.printer;
            if (!String.IsNullOrWhiteSpace(request.responseMessage))
            {
                Regex regex = new Regex(printer.definition.rowMarker);
                var lines = regex.Split(request.responseMessage);
   
                try
                {
                    printer.printerLock.EnterWriteLock();
                    // The four display lines are blanked before the patterns run, so lines missing
                    // from this reply keep no old text. getSuppliesLevel later matches toner
                    // patterns against them.
                    printer.displayLine1 = printer.displayLine2 = printer.displayLine3 = printer.displayLine4 = "";

                    // handle status request - fetch target values
                    foreach (var pattern in printer.definition.statusRequest.patterns)
                    {
                        try
                        {
                            pattern.handlePattern(printer, lines, printer.definition.statusRequest, null);
                        }
                        catch (Exception ex)
                        {
                            ServiceConfig.logger.LogError("Fehler bei Status Pattern Verarbeitung für Drucker: " + printer.printerName, ex, 500);
                        }
                    }
               
                    // Both timestamps are set after the loop even if some patterns failed.
                    printer.lastDeviceStatusUpdate = DateTime.Now;
                    printer.lastConsoleUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
        }
     
        /// <summary>
        /// Queues the config command without waiting, then asks objectRequest for the serial. The
        /// reply is parsed by parseConfigRequest when dispatcherEvent routes it.
        /// </summary>
        public static void sendConfigRequest(USBPrinter printer)
        {
            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            if (printer.definition.configRequest != null && !String.IsNullOrWhiteSpace(printer.definition.configRequest.printerCMD))
            {
                sendPCLCommand(printer, printer.definition.configRequest, false, true);
            }

            printer.definition.objectRequest.getSerial(printer);
        }

        /// <summary>
        /// Parses a config reply the same way as parseStatusRequest, including blanking the display
        /// lines. Patterns whose target field is the serial number are guarded.
        /// </summary>
        private static void parseConfigRequest(PCLRequest request)
        {
            var printer = request.printer;

            if (!String.IsNullOrWhiteSpace(request.responseMessage))
            {
                Regex regex = new Regex(printer.definition.rowMarker);
                var lines = regex.Split(request.responseMessage);

                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.displayLine1 = printer.displayLine2 = printer.displayLine3 = printer.displayLine4 = "";

                    // handle config request - fetch target values
                    foreach (var pattern in printer.definition.configRequest.patterns)
                    {
                        try
                        {
                            // verhindert, dass die Seriennummer durch einen PCL-Request überschrieben wird
                            if (pattern.targetField.ToLower() == "serialno")
                            {
                                // A pattern whose targetField is "serialno" in any letter case may
                                // not leave the serial empty. Old "S1" and no serial in the reply:
                                // the USB step is skipped and "S1" is restored. Old empty and none
                                // in the reply: the serial is taken from devicePath. A reply
                                // containing "S2" keeps "S2".
                                string currentSerial = printer.serialNo;
                                // The serial is cleared so that an empty value after handlePattern
                                // shows the pattern found nothing.
                                printer.serialNo = "";
                                pattern.handlePattern(printer, lines, printer.definition.configRequest, null);

                                if (String.IsNullOrEmpty(printer.serialNo))
                                {
                                    if (String.IsNullOrEmpty(currentSerial))
                                    {
                                        // This runs under the write lock already held;
                                        // getPrinterUSBSerial takes no lock itself.
                                        getPrinterUSBSerial(printer);
                                    }

                                    if (String.IsNullOrEmpty(printer.serialNo) && !String.IsNullOrEmpty(currentSerial))
                                    {
                                        printer.serialNo = currentSerial;
                                    }
                                }
                            }
                            else
                            {
                                pattern.handlePattern(printer, lines, printer.definition.configRequest, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            ServiceConfig.logger.LogError("Fehler bei Config Pattern Verarbeitung für Drucker: " + printer.printerName, ex, 500);
                        }
                    }
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Page counters come from objectRequest.getCounter first, and the totals are then derived
        /// here. If that returns false, the PCL pagecount command is queued without waiting, and
        /// parsePageCounterRequest handles the reply.
        /// </summary>
        public static void sendPageCounterRequest(USBPrinter printer)
        {
            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            if (printer.definition.objectRequest.getCounter(printer))
            {
                try
                {
                    printer.printerLock.EnterWriteLock();

                    // When both parts are set, the total is their sum; when one is set, the total
                    // is that part; when neither is set, the total keeps its previous value. For
                    // example, mono 1200 and colour 300 give 1500, and mono 1200 with colour unset
                    // gives 1200. Copier totals follow the same rule.
                    if (printer.counter.printerMono != Globals.unsetValue &&
                        printer.counter.printerColor != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerMono + printer.counter.printerColor;
                    }
                    else if (printer.counter.printerMono != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerMono;
                    }
                    else if (printer.counter.printerColor != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerColor;
                    }

                    if (printer.counter.copierMono != Globals.unsetValue &&
                        printer.counter.copierColor != Globals.unsetValue)
                    {
                        printer.counter.copierTotal = printer.counter.copierMono + printer.counter.copierColor;
                    }
                    else if (printer.counter.copierMono != Globals.unsetValue)
                    {
                        printer.counter.copierTotal = printer.counter.copierMono;
                    }
                    else if (printer.counter.copierColor != Globals.unsetValue)
                    {
                        printer.counter.copierTotal = printer.counter.copierColor;
                    }

                    // counterDate and lastCounterUpdate get the same timestamp.
                    printer.counter.counterDate = printer.lastCounterUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
            else if (printer.definition.pagecountRequest != null &&
                     !String.IsNullOrWhiteSpace(printer.definition.pagecountRequest.printerCMD))
            {
                sendPCLCommand(printer, printer.definition.pagecountRequest, false, true);
            }
        }
        
        /// <summary>
        /// Parses a page-count reply. The patterns write into printer.counter instead of the
        /// printer and receive Globals.unsetValue where the other parsers pass null. Only the
        /// printer total is recomputed here; the copier total is left as it was.
        /// </summary>
        private static void parsePageCounterRequest(PCLRequest request)
        {
            var printer = request.printer;
            
            if (!String.IsNullOrWhiteSpace(request.responseMessage))
            {
                Regex regex = new Regex(printer.definition.rowMarker);
                var lines = regex.Split(request.responseMessage);
   
                try
                {
                    printer.printerLock.EnterWriteLock();
                    
                    // handle pagecount request - fetch target values
                    foreach (var pattern in printer.definition.pagecountRequest.patterns)
                    {
                        try
                        {
                            // Each pattern reads the split lines and fills counter fields, which
                            // the total calculation below then uses.
                            pattern.handlePattern(
                                printer.counter, 
                                lines, 
                                printer.definition.pagecountRequest, 
                                Globals.unsetValue);
                        }
                        catch (Exception ex)
                        {
                            ServiceConfig.logger.LogError("Fehler bei Counter Pattern Verarbeitung für Drucker: " + printer.printerName, ex, 500);
                        }
                    }
                    
                    // Same total rule as sendPageCounterRequest; for example, colour 500 alone
                    // gives a total of 500.
                    if (printer.counter.printerMono != Globals.unsetValue &&
                        printer.counter.printerColor != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerMono + printer.counter.printerColor;
                    }
                    else if (printer.counter.printerMono != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerMono;
                    }
                    else if (printer.counter.printerColor != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerColor;
                    }

                    printer.counter.counterDate = printer.lastCounterUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
        }
        
        /// <summary>
        /// Queues the variables command without waiting when the definition has one. Unlike the
        /// counter path, it has no objectRequest alternative.
        /// </summary>
        public static void sendVariablesRequest(USBPrinter printer)
        {
            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            if (printer.definition.variablesRequest != null && !String.IsNullOrWhiteSpace(printer.definition.variablesRequest.printerCMD))
            {
                sendPCLCommand(printer, printer.definition.variablesRequest, false, true);
            }
        }

        /// <summary>
        /// Parses a variables reply onto the printer. It then derives both printer and copier
        /// totals by the sendPageCounterRequest rule and stamps the counter time, even if no
        /// counter pattern matched.
        /// </summary>
        private static void parseVariablesRequest(PCLRequest request)
        {
            var printer = request.printer;

            if (!String.IsNullOrWhiteSpace(request.responseMessage))
            {
                Regex regex = new Regex(printer.definition.rowMarker);
                var lines = regex.Split(request.responseMessage);

                try
                {
                    printer.printerLock.EnterWriteLock();

                    // handle variables request - fetch target values
                    foreach (var pattern in printer.definition.variablesRequest.patterns)
                    {
                        try
                        {
                            pattern.handlePattern(printer, lines, printer.definition.variablesRequest, null);
                        }
                        catch (Exception ex)
                        {
                            ServiceConfig.logger.LogError("Fehler bei Variablen Pattern Verarbeitung für Drucker: " + printer.printerName, ex, 500);
                        }
                    }

                    // calculate counter values
                    if (printer.counter.printerMono != Globals.unsetValue &&
                        printer.counter.printerColor != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerMono + printer.counter.printerColor;
                    }
                    else if (printer.counter.printerMono != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerMono;
                    }
                    else if (printer.counter.printerColor != Globals.unsetValue)
                    {
                        printer.counter.printerTotal = printer.counter.printerColor;
                    }

                    if (printer.counter.copierMono != Globals.unsetValue &&
                        printer.counter.copierColor != Globals.unsetValue)
                    {
                        printer.counter.copierTotal = printer.counter.copierMono + printer.counter.copierColor;
                    }
                    else if (printer.counter.copierMono != Globals.unsetValue)
                    {
                        printer.counter.copierTotal = printer.counter.copierMono;
                    }
                    else if (printer.counter.copierColor != Globals.unsetValue)
                    {
                        printer.counter.copierTotal = printer.counter.copierColor;
                    }

                    printer.counter.counterDate = printer.lastCounterUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
        }
        
        // Seriennummer aus devicePath extrahieren
        private static void getPrinterUSBSerial(PrinterDetailInfo printer)
        {
            // The greedy pattern captures the text between the last two '#' in devicePath. For
            // example, "usb#vid_1#SER9#{x}" gives "SER9". A path with fewer than two '#' does not
            // match and leaves the serial unchanged.
            Regex regEx = new Regex(".*#(.*)#.*");

            Match match = regEx.Match(printer.devicePath);
            if (match.Success)
            {
                // Spaces and surrounding double quotes are trimmed in turn, so ` "SER9" ` becomes
                // "SER9".
                printer.serialNo = match.Groups[1].Value.Trim().TrimStart('"').TrimEnd('"').Trim();
            }
        }

        // Status des Drucker-Treibers
        public static void getQueueStatusData(PrinterDetailInfo printer)
        {
            // Reads the driver queue state through System.Printing. It refreshes the PrintQueue
            // and then copies its flags, comment and location onto the printer. When getQueue
            // returns null, nothing changes.
            var queue = printer.getQueue();

            if (queue != null)
            {
                PrintJobInfoCollection jobInfos = null;
                try
                {
                    queue.Refresh();
                    jobInfos = queue.GetPrintJobInfoCollection();

                    // The lock is taken only after the spooler calls. The finally block checks
                    // IsWriteLockHeld because an exception in Refresh or GetPrintJobInfoCollection
                    // happens before the lock is entered.
                    printer.printerLock.EnterWriteLock();
                    printer.isIOActive = queue.IsIOActive;
                    // isPrinting is reset and then ORed over the jobs, so it is true if any job is
                    // printing and false when there are no jobs.
                    printer.isPrinting = false;
                    foreach (var job in jobInfos)
                    {
                        printer.isPrinting |= job.IsPrinting;
                    }

                    printer.isProcessing = queue.IsProcessing;
                    // isTonerEmpty is the negation of HasToner. getSuppliesLevel reads these toner
                    // flags for monochrome printers.
                    printer.isTonerEmpty = !queue.HasToner;
                    printer.isTonerLow = queue.IsTonerLow;
                    printer.isBusy = queue.IsBusy;
                    printer.isPaperJam = queue.IsPaperJammed;
                    printer.isOutOfPaper = queue.IsOutOfPaper;
                    printer.isDoorOpened = queue.IsDoorOpened;
                    printer.isInError = queue.IsInError;
                    printer.comment = queue.Comment;
                    printer.location = queue.Location;
                }
                finally
                {
                    if (printer.printerLock.IsWriteLockHeld) printer.printerLock.ExitWriteLock();
                    // The job collection and the queue are both disposed here, whether or not an
                    // exception occurred.
                    jobInfos?.Dispose();
                    queue.Dispose();
                }
            }
        }

        /// <summary>
        /// Makes sure a definition is set, then stores the location that
        /// USBPrinter.getPrinterLocation returns.
        /// </summary>
        public static void getLocation(USBPrinter printer)
        {
            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            printer.location = USBPrinter.getPrinterLocation(printer);
        }
        
        /// <summary>
        /// Builds the supplies list. objectRequest is tried first, then the vendor Seltezo config
        /// request. If both return false, the static SuppliesDefinition for the printer is used.
        /// </summary>
        public static void getSuppliesData(USBPrinter printer)
        {
            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            if (printer.definition.objectRequest.getSupplies(printer))
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.lastTonerUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
            else if (!KYOCERAPrinter.sendSeltezoConfigRequest(printer))
            {
                var definition = SuppliesDefinition.getSuppliesDefinition(printer);

                // The static list replaces the current one only when it has more entries. For
                // example, 4 defined and 0 known copies in all 4, while 4 defined and 4 known
                // leaves the list and timestamp untouched.
                if (definition.supplies.Count > printer.supplies.Count)
                {
                    try
                    {
                        printer.printerLock.EnterWriteLock();
                        printer.numberOfProcessColors = definition.numberOfProcessColors;
                        printer.numberOfSpotColors = definition.numberOfSpotColors;

                        printer.supplies.Clear();
                        foreach (var supply in definition.supplies)
                        {
                            // Each description gets the model as a prefix; model "X-100" and
                            // "Black" give "X-100 Black".
                            supply.tonerDescription = printer.model + " " + supply.tonerDescription;
                            printer.supplies.Add(supply);
                        }
                        printer.lastTonerUpdate = DateTime.Now;
                    }
                    finally
                    {
                        printer.printerLock.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Sets supply levels. objectRequest is tried first, then the vendor Seltezo request.
        /// Otherwise the level is estimated from the status code, the display lines and the queue
        /// flags.
        /// </summary>
        public static void getSuppliesLevel(USBPrinter printer)
        {
            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);
            
            if (printer.definition.objectRequest.getSupplyLevels(printer))
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.lastTonerLevelUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
            else if (!KYOCERAPrinter.sendSeltezoConfigRequest(printer))
            {
                // getSuppliesData takes the write lock itself, so it is called before this method
                // enters the lock. If the list is still empty afterwards, the loop does nothing
                // but the timestamp is still set.
                if (printer.supplies.Count == 0)
                {
                    getSuppliesData(printer);
                }
                  
                try
                {
                    printer.printerLock.EnterWriteLock();
                    foreach (var supply in printer.supplies)
                    {
                        // Low codes are checked before empty codes, so a status code found in both
                        // counts as low. Monochrome printers take the level straight from the
                        // code. On colour printers this happens only for status code 10006, and
                        // only supplies whose tonerLowPattern matches a display line become low.
                        // Other supplies keep their earlier level.
                        if (supply.tonerLowCode.Contains(printer.statusCode.ToString()))
                        {
                            if (!printer.isColorPrinter)
                            {
                                supply.tonerLevel = Globals.tonerLow;
                            }
                            else if (printer.statusCode == 10006 && !String.IsNullOrWhiteSpace(supply.tonerLowPattern))
                            {
                                // The regex is built per supply. Any one of the four non-blank
                                // display lines matching is enough; further matches set the same
                                // value.
                                Regex tonerLowPattern = new Regex(supply.tonerLowPattern);

                                if (!String.IsNullOrWhiteSpace(printer.displayLine1) && tonerLowPattern.IsMatch(printer.displayLine1))
                                {
                                    supply.tonerLevel = Globals.tonerLow;
                                }

                                if (!String.IsNullOrWhiteSpace(printer.displayLine2) && tonerLowPattern.IsMatch(printer.displayLine2))
                                {
                                    supply.tonerLevel = Globals.tonerLow;
                                }

                                if (!String.IsNullOrWhiteSpace(printer.displayLine3) && tonerLowPattern.IsMatch(printer.displayLine3))
                                {
                                    supply.tonerLevel = Globals.tonerLow;
                                }

                                if (!String.IsNullOrWhiteSpace(printer.displayLine4) && tonerLowPattern.IsMatch(printer.displayLine4))
                                {
                                    supply.tonerLevel = Globals.tonerLow;
                                }
                            }
                        }
                        else if (supply.tonerEmptyCode.Contains(printer.statusCode.ToString()))
                        {
                            if (!printer.isColorPrinter)
                            {
                                supply.tonerLevel = Globals.tonerEmpty;
                            }
                            else if (printer.statusCode == 10300 && !String.IsNullOrWhiteSpace(supply.tonerEmptyPattern))
                            {
                                Regex tonerEmptyPattern = new Regex(supply.tonerEmptyPattern);
                                
                                if (!String.IsNullOrWhiteSpace(printer.displayLine1) && tonerEmptyPattern.IsMatch(printer.displayLine1))
                                {
                                    supply.tonerLevel = Globals.tonerEmpty;
                                }

                                if (!String.IsNullOrWhiteSpace(printer.displayLine2) && tonerEmptyPattern.IsMatch(printer.displayLine2))
                                {
                                    supply.tonerLevel = Globals.tonerEmpty;
                                }

                                if (!String.IsNullOrWhiteSpace(printer.displayLine3) && tonerEmptyPattern.IsMatch(printer.displayLine3))
                                {
                                    supply.tonerLevel = Globals.tonerEmpty;
                                }

                                if (!String.IsNullOrWhiteSpace(printer.displayLine4) && tonerEmptyPattern.IsMatch(printer.displayLine4))
                                {
                                    supply.tonerLevel = Globals.tonerEmpty;
                                }
                            }
                        }
                        else if (!printer.isColorPrinter)
                        {
                            // No code matched on a monochrome printer, so the queue flags decide.
                            // Low is tested first, so a printer with both flags set gets low.
                            if (printer.isTonerLow)
                            {
                                supply.tonerLevel = Globals.tonerLow;
                            }
                            else if (printer.isTonerEmpty)
                            {
                                supply.tonerLevel = Globals.tonerEmpty;
                            }
                            else
                            {
                                supply.tonerLevel = Globals.ok;
                            }
                        }
                        else
                        {
                            // A colour printer whose status code matches neither list is reset to
                            // ok, even if it was low or empty before.
                            supply.tonerLevel = Globals.ok;
                        }

                        // The flags follow the level, and empty also sets low. Any other level
                        // value leaves both flags as they were.
                        switch (supply.tonerLevel)
                        {
                            case Globals.ok:
                                supply.isTonerLevelEmpty = false;
                                supply.isTonerLevelLow = false;
                                break;

                            case Globals.tonerLow:
                                supply.isTonerLevelEmpty = false;
                                supply.isTonerLevelLow = true;
                                break;

                            case Globals.tonerEmpty:
                                supply.isTonerLevelEmpty = true;
                                supply.isTonerLevelLow = true;
                                break;

                            default:
                                break;
                        }
                    }
               
                    printer.lastTonerLevelUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Does nothing unless fetchTrays is enabled. Input trays use objectRequest or fall back to
        /// the vendor in-tray request. Output trays use objectRequest only, independent of the
        /// input result.
        /// </summary>
        public static void getTraysData(USBPrinter printer)
        {
            if (!ServiceConfig.agentConfig.fetchTrays) return;

            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            if (printer.definition.objectRequest.getInputTrays(printer))
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.lastInputTrayLevelUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
            else
            {
                // The fallback's outcome is not checked, and lastInputTrayLevelUpdate is not
                // stamped on this path.
                KYOCERAPrinter.sendSeltezoInTrayRequest(printer);
            }

            if (printer.definition.objectRequest.getOutputTrays(printer))
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.lastOutputTrayLevelUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Does nothing unless fetchTrays is enabled. Reads tray levels with the same split as
        /// getTraysData and falls back to the same vendor in-tray request for input trays.
        /// </summary>
        public static void getTraysLevel(USBPrinter printer)
        {
            if (!ServiceConfig.agentConfig.fetchTrays) return;

            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            if (printer.definition.objectRequest.getInputTrayLevels(printer))
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.lastInputTrayLevelUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
            else
            {
                KYOCERAPrinter.sendSeltezoInTrayRequest(printer);
            }

            if (printer.definition.objectRequest.getOutputTrayLevels(printer))
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.lastOutputTrayLevelUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Does nothing unless fetchAlerts is enabled. On success it stamps lastDeviceStatusUpdate,
        /// the same timestamp that parseStatusRequest sets; there is no fallback.
        /// </summary>
        public static void getAlertData(USBPrinter printer)
        {
            if (!ServiceConfig.agentConfig.fetchAlerts) return;

            if (printer.definition == null)
                printer.definition = ModelDefinition.getPrinterDefinition(printer);

            if (printer.definition.objectRequest.getAlertData(printer))
            {
                try
                {
                    printer.printerLock.EnterWriteLock();
                    printer.lastDeviceStatusUpdate = DateTime.Now;
                }
                finally
                {
                    printer.printerLock.ExitWriteLock();
                }
            }
        }
    }

    /// <summary>
    /// Represents one request in flight. It pairs the printer with its BaseRequest and carries
    /// optional overrides, the reply text and the completion event that sendPCLCommand waits on.
    /// </summary>
    public class PCLRequest
    {
        public BaseRequest pclRequest;
        /// <summary>
        /// sendPCLCommand sets this and printerResponse only from non-blank arguments; otherwise
        /// they stay null.
        /// </summary>
        public String printerCmd;
        public String printerResponse;
        /// <summary>
        /// Read by the parsers and by waiting callers; a blank value is treated as no data.
        /// </summary>
        public String responseMessage;
        public String[] responseLines;
        public USBPrinter printer;
        /// <summary>
        /// Starts unsignalled. As a manual-reset event it stays set once signalled, so a wait that
        /// begins after completion returns at once.
        /// </summary>
        public ManualResetEvent finished = new ManualResetEvent(false);

        public PCLRequest(USBPrinter printer, BaseRequest request)
        {
            this.printer = printer;
            this.pclRequest = request;
        }
    }

    /// <summary>
    /// Carries an unsolicited message from a printer. ustatusEvent reads only printer and message.
    /// </summary>
    public class MessageEvent
    {
        public USBPrinter printer;
        public String message;
        /// <summary>
        /// Stays null when the two-argument constructor is used.
        /// </summary>
        public byte[] byteMessage;

        public MessageEvent(USBPrinter printer, string message)
        {
            this.printer = printer;
            this.message = message;
        }

        public MessageEvent(USBPrinter printer, string message, byte[] byteMessage)
        {
            this.printer = printer;
            this.message = message;
            this.byteMessage = byteMessage;
        }
    }
}

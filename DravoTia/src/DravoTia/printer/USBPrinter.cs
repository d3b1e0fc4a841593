/*
 * Drives a USB-attached printer through Win32 file handles. openPort opens the handle that
 * writePrinter uses, and startReader launches dispatcherReadThread, which opens its own read
 * handle, polls it and assembles form-feed terminated blocks. dispatchRequest writes a command and
 * records the request under the response line it expects. parseResult later matches reply rows
 * against those keys, fills in the response, applies the request's patterns or hands it to
 * dispatcherEvent, and signals it finished. dispatcherLock guards that map between callers and the
 * reader thread, while printerLock guards printer state during pattern handling. openPort must run
 * before dispatchRequest.
 */
using System;
using DravoTia.definition;
using DravoTia.structs;
using DravoTia.usb;
using DravoTia.utils;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using DravoTia.logging;
using Microsoft.Win32;

namespace DravoTia.printer
{
    [Serializable]
    [XmlRootAttribute("printerDetailInfo", Namespace="", IsNullable=false)]		
    public class USBPrinter : PrinterDetailInfo
    {
        /// <summary>
        /// Runs dispatcherReadThread; it is created by startReader and joined by stopReader.
        /// </summary>
        [NonSerialized, XmlIgnore]
        private Thread readerThread;
        /// <summary>
        /// The reader loop checks this once per pass. Clearing it ends the loop after the current
        /// read returns. The thread also clears it when reopening its handle fails.
        /// </summary>
        [XmlIgnore]
        public bool readerRunning = false;

        public delegate void USBMessageEvent(MessageEvent message);

        public delegate void DispatcherEvent(PCLRequest request);

        /// <summary>
        /// The reader thread raises this with each complete form-feed block, before the block is
        /// parsed.
        /// </summary>
        [XmlIgnore]
        public USBMessageEvent messageEvent;

        [NonSerialized, XmlIgnore]
        public USBMessageEvent ustatusEvent;

        [NonSerialized, XmlIgnore]
        public USBMessageEvent bdcstEvent; 

        /// <summary>
        /// When set, takes over a matched request in place of its patterns; the request is still
        /// removed and signalled afterwards.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public DispatcherEvent dispatcherEvent; 

        

        /// <summary>
        /// Matches the marker plus the one character after it, so Replace strips both from the text
        /// buffer.
        /// </summary>
        [NonSerialized, XmlIgnore]
        private Regex epsonpattern = new Regex("@BDC ST2\r\n.");
        /// <summary>
        /// Pending requests, keyed by the upper-cased, trimmed response line that answers them; at
        /// most one request per key.
        /// </summary>
        [NonSerialized, XmlIgnore]
        private Dictionary<string, PCLRequest> dispatcher = new Dictionary<string, PCLRequest>();
        /// <summary>
        /// Guards dispatcher between callers of dispatchRequest and the reader thread in
        /// parseResult.
        /// </summary>
        [XmlIgnore]
        private readonly object dispatcherLock = new Object();


		/// <summary>
		/// Thin wrappers over printerLock; each get must be paired with its release. parseResult
		/// holds the write lock while patterns update this printer.
		/// </summary>
		public void getReadLock()
		{
			printerLock.EnterReadLock();
		}

		public void releaseReadLock()
		{
			printerLock.ExitReadLock();
		}

		public void getWriteLock()
		{
			printerLock.EnterWriteLock();
		}

		public void releaseWriteLock()
		{
			printerLock.ExitWriteLock();
		}




        public USBPrinter(PrinterInfo printerInfo) : base(printerInfo) {}
        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public USBPrinter() { }

        /// <summary>
        /// Opens the read/write handle that writePrinter uses. Any nonzero last Win32 error counts
        /// as failure and clears the handle. Error 2 becomes PathNotFoundException; all other
        /// errors become Win32Exception.
        /// </summary>
        public void openPort() {
            handle = USBApi.CreateFileA(devicePath, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero,FileMode.Open, 0x20000000u, IntPtr.Zero);
            int LastError = Marshal.GetLastWin32Error();
            if (LastError>0) {
                handle = IntPtr.Zero;
                if (LastError==2) throw new PathNotFoundException("Device konnte nicht gefunden werden");

                throw new Win32Exception(LastError);
            }
   
        }

        /**
         * Schließt den Port
         * 
         * @throws Exception
         */
        public void closePort() {
            // Port abmelden
            if (handle!=IntPtr.Zero) USBApi.CloseHandle(handle);

            // The handle is cleared before the error check, so a failing close still leaves the
            // printer without a handle.
            handle = IntPtr.Zero;
            int LastError = Marshal.GetLastWin32Error();
            if (LastError>0)  throw new Win32Exception(LastError);

        }

        /**
         * Schreibt ein Request auf den Drucker und 
         * Trägt den Request in die Dispatcher Map ein
         * @param request
         * @return
         * @throws Exception  Wennd das schreiben auf den Drucker nicht Klappt
         */
        public bool dispatchRequest(PCLRequest request, bool queueDispatch) {
            string key;
            // Registering and writing both happen inside dispatcherLock, so parseResult cannot
            // look up the key until the entry is in place and the command has been written.
            lock (dispatcherLock) {
                // The request's own printerResponse wins over the definition's when it is not
                // blank. The command follows the same order, printerCmd before printerCMD.
                key = request.pclRequest.printerResponse;
                if (!String.IsNullOrWhiteSpace(request.printerResponse)) {
                   key = request.printerResponse;
                }
                if (!dispatcher.ContainsKey(key)) {
                    // With queueDispatch false, the command is only written. No entry is stored,
                    // so the reply is never matched to this request.
                    if (queueDispatch) dispatcher.Add(key, request);
                    try {
                        if (!String.IsNullOrWhiteSpace(request.printerCmd)) {
                            writePrinter(request.printerCmd);
                        }
                        else { 
                            writePrinter(request.pclRequest.printerCMD);
                        }
                        return true;
                    } catch (Exception ex) {
                        ServiceConfig.logger.LogError("Error sending PCL Command. Printer may be turned off.", ex,900);
                        // A failed write removes the entry just added, so no reply can match a
                        // command that never went out.
                        if (queueDispatch) dispatcher.Remove(key);

                        return false;
                    }
                } else {
                    // Die alte Anfrage rauswerfen
                    PCLRequest oldRequest = null;
                        // A request already waiting on the same key is signalled finished without
                        // a response. With queueDispatch it is replaced by the new request;
                        // without it, the old entry stays in the map.
                        if (dispatcher.TryGetValue(key, out oldRequest)) {
                            oldRequest.finished.Set();

                            if (queueDispatch) dispatcher.Remove(key);
                            // die neue Anfrage ersetzen
                            if (queueDispatch) dispatcher.Add(key, request);
                            try {
                                if (!String.IsNullOrWhiteSpace(request.printerCmd)) {
                                    writePrinter(request.printerCmd);
                                }
                                else { 
                                    writePrinter(request.pclRequest.printerCMD);
                                }
                                return true;
                            } catch (Exception ex) {
                                ServiceConfig.logger.LogError("Error sending PCL Command. Printer may be turned off.", ex,900);
                                if (queueDispatch) dispatcher.Remove(key);

                                return false;
                            }
                        }
                }
            }
            return true;
        }

        /// <summary>
        /// Converts the string to ANSI bytes in unmanaged memory and passes its character count as
        /// the byte count. The memory is freed before the error check. A nonzero last error throws
        /// Win32Exception; otherwise the method returns the number of bytes written.
        /// </summary>
        private uint writePrinter(string buffer) {
            uint numberOfBytesWrite = 0;
            IntPtr writeBuffer = Marshal.StringToHGlobalAnsi(buffer);
            USBApi.WriteFile(handle, writeBuffer, buffer.Length, out numberOfBytesWrite, IntPtr.Zero);
            Marshal.FreeHGlobal(writeBuffer);
            int errorcode = Marshal.GetLastWin32Error();
            if (errorcode>0) throw new Win32Exception(errorcode);
            return numberOfBytesWrite;

        }

        /**
        * This thread handles read from the device, looking for correct messages and forking the response parsing
        */
        public void startReader() {
            // readerRunning is set before Start, so the new thread's loop does not find it false
            // and exit at once.
            readerThread = new Thread(this.dispatcherReadThread);
            readerRunning = true;
            readerThread.Start();    
        }

        /**
        * Stops the Reader Thread
        */
        public void stopReader() {
            // Waits up to 5000 ms for the loop to notice the cleared flag. If a read has not
            // returned by then, the thread is aborted and interrupted.
            if (readerThread!=null) {
                readerRunning = false;
                if (!readerThread.Join(5000)) {
                    readerThread.Abort();
                    readerThread.Interrupt();
                }
            }
        }

        /**
        * The Endless running Contantpolling USB Reader
        * Because the USBReader is async.
        * The Class assembles the input to a complete PCL Session (Framefeed Terminates) by himselv and forks the 
        *  response block parsing 
        */

        public  void dispatcherReadThread() {
            // Holds text across reads until a form feed closes a block.
            string buffer="";
            byte[] completeBuffer;
            uint count = 0;
            // Memory um die daten Zu holen
            IntPtr data = Marshal.AllocHGlobal(35012);


            // Opens a separate read-only handle for this thread; the handle from openPort stays
            // with writePrinter.
            IntPtr readhandle = USBApi.CreateFileA(devicePath, FileAccess.Read, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0x20000000u, IntPtr.Zero);
            USBApi.SetNamedPipeHandleState(readhandle, 0, IntPtr.Zero, IntPtr.Zero);

            while (readerRunning) {

                // Zeroing 35012 bytes but reading at most 34096 leaves a zero byte after the data,
                // so PtrToStringAnsi stops at the end of this read.
                USBApi.RtlZeroMemory(data, 35012);
                USBApi.ReadFile(readhandle, data, 34096u, out count, IntPtr.Zero);
                Int32 LastError = Marshal.GetLastWin32Error();
                
                if (LastError == 0) { 
                     //Zusammensetzen der Eingehenden Nachricht
                    if (count > 0) {
                        // PtrToStringAnsi stops at the first zero byte, so any text after an
                        // embedded zero in a read is not appended.
                        buffer += Marshal.PtrToStringAnsi(data); ;

                        //Epson Firmware gestückelt                      
                        if (buffer.Contains("@BDC ST2\r\n")) {
                            // Copies only this read's bytes, leaving one spare byte at zero. The
                            // marker and its next character are then removed from the text, so
                            // they never reach a PCL block.
                            completeBuffer = new byte[(int)count + 1];
                            Marshal.Copy(data, completeBuffer, 0, (int)count);
                            buffer = epsonpattern.Replace(buffer, "");
                            
                            if (bdcstEvent != null) {
                                bdcstEvent(new MessageEvent(this, "@BDC ST2", completeBuffer));
                            }
                        }

                        //Komplette Requests, ein angefangener Block bleibt im Puffer
                        if (buffer.Contains("\u000C")) {
                            // Example: the buffer "A\fB\fC" gives blockEnd 3 and the blocks "A"
                            // and "B", and "C" stays in the buffer for the next read. Empty blocks
                            // between adjacent form feeds are dropped.
                            int blockEnd = buffer.LastIndexOf('\u000C');
                            var lines = buffer.Substring(0, blockEnd).Split(new string[] { "\u000C" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string s in lines) { 
                                ServiceConfig.logger.LogDebug("Received PCL Block: \r\n" + s, 999);
                                Console.Out.WriteLine("Received PCL Block: \r\n" + s);
                                if (messageEvent != null) {
                                    messageEvent(new MessageEvent(this, s));
                                }
                                parseResult(s);
                            }
                            buffer = buffer.Substring(blockEnd + 1);
                        }
                    } else
                        Thread.Sleep(100);
                }
                else {
                    ServiceConfig.logger.LogError("Device: "+printerName+ " USB Readerror: "+LastError.ToString(),null,LastError);
                    ServiceConfig.logger.LogInfo("Device: "+printerName + " Reopening USB Handle",118);
                    USBApi.CloseHandle(readhandle);
                    // Reopens with different flags from the first open. A return of -1 ends the
                    // loop, and the code after the loop frees the buffer and closes the handle.
                    readhandle = USBApi.CreateFileA(devicePath, FileAccess.Read, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0x80u, IntPtr.Zero);
                    if (readhandle.ToInt32() == -1) {
                        ServiceConfig.logger.LogWarn("Device: "+printerName +" Reopening USB Handle failed. Stopping USBReader Thread",119);
                        readerRunning = false;
                    }
                }

            }

            // Reached once readerRunning is false, whether stopReader or a failed reopen cleared
            // it.
            Marshal.FreeHGlobal(data);
            USBApi.CloseHandle(readhandle);
        }

        /*
         * @param Message : letzter Reader Nachricht
         */
        private void parseResult(string message) {
            // Blank messages are ignored. The definition is loaded on first use, and its rowMarker
            // regex splits the message into rows.
            if (!String.IsNullOrWhiteSpace(message)) {

                if (definition==null) {
                    definition = ModelDefinition.getPrinterDefinition(this);
                }

                Regex rowSplit = new Regex(definition.rowMarker);
                string[] splitResult = rowSplit.Split(message);


                try {
                    // Check ob das Marker zu einem unserer Devices Passt
                    foreach (string line in splitResult) {

                        // Rows are upper-cased and trimmed, so dispatcher keys must be in that
                        // same form to match.
                        string checkLine = line.ToUpper().Trim();
                        if (checkLine.StartsWith("@PJL ")) { 

                            // A USTATUS row goes to ustatusEvent only when a handler is attached;
                            // otherwise it is matched against dispatcher like any other @PJL row.
                            if ((checkLine.StartsWith("@PJL USTATUS "))&&(ustatusEvent!=null)) {
                                ustatusEvent(new MessageEvent(this,message));
                            } else
                            lock (dispatcherLock) {
                                PCLRequest dispatcherEntry;
                                if (dispatcher.TryGetValue(checkLine, out dispatcherEntry)) {

                                    // The request receives the whole message and all of its rows,
                                    // not just the row that matched.
                                    dispatcherEntry.responseMessage = message;
                                    dispatcherEntry.responseLines   = splitResult;

                                    if (dispatcherEvent!=null) dispatcherEvent(dispatcherEntry);
                                    else 
                                    if (dispatcherEntry.pclRequest.patterns!=null) {
                                        // Durchsuchen nach Pattern in den Ergebnisse
                                        getWriteLock();
                                        // Every pattern runs under the printer write lock. If one
                                        // throws, the error is logged and the remaining patterns
                                        // still run.
                                        foreach (RequestPattern pattern in dispatcherEntry.pclRequest.patterns) {
                                            try {
                                                pattern.handlePattern(this, splitResult, dispatcherEntry.pclRequest, null);
                                            } catch (Exception e) {
                                                ServiceConfig.logger.LogError("Fehler bei "+dispatcherEntry.pclRequest.GetType().Name+" Pattern Verarbeitung für Drucker: "+printerName,e,500);
                                            }
                                        }
                                        releaseWriteLock();
                                    }
                                    // The entry is removed and signalled whether dispatcherEvent
                                    // or the patterns handled it, so each request is answered at
                                    // most once.
                                    dispatcher.Remove(checkLine);
                                    dispatcherEntry.finished.Set();

                                }

                            }
                        }
                    }
                } catch (Exception e) {
                    // Any other exception stops processing of the remaining rows of this message.
                    ServiceConfig.logger.LogError("Fehler bei Messageverarbeitung für Drucker: "+printerName,e,500);
                }
            }
        }

        /// <summary>
        /// Reads the Location value from the printer's key under HKEY_LOCAL_MACHINE, returning an
        /// empty string when the value is absent.
        /// </summary>
        public static string getPrinterLocation(PrinterInfo printerInfo) {
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(printerInfo.printerKey);
            string Location = subKey.GetValue("Location","").ToString();                

            subKey.Close();
            return Location;
        }


    }
}

/*
 * Polls local printers on a repeating interval: each tick asks the PrinterManager singleton for a
 * regular update, one tick at a time, and logs any failure.
 */
using LocalAgent.enums;
using DravoTia.server;
using LansaDex.logging;
using System;
using System.Timers;

namespace DravoTia.server {
    public class PrinterUpdateTimer : Timer {
        private ILogger logger;
        static int updateCount = updateListEvery;
        static int updateListEvery = 3;
        /// <summary>
        /// With AutoReset, a slow update can overlap the next tick on another thread-pool thread,
        /// so this lock makes ticks run one after another.
        /// </summary>
        private Object threadLock = new Object();
        DateTime lastRunTime = DateTime.MinValue;

        public PrinterUpdateTimer(ILogger logger) {
            this.logger = logger;
            AutoReset = true;
            // Interval is in milliseconds, and the timer only fires once started.
            Interval = ServiceConfig.agentConfig.PrinterPollInterval;
            Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e) {
            try {
                lock (threadLock) {
                    updateCount--;
                    ServiceConfig.logger.LogInfo("Drucker Bewegungsdaten Aktualisierung nach Timer", 501);
                    PrinterManager.getInstance().updateLocalPrinters(PrinterUpdateEnum.Regular);
                    // This is only set after an update that did not throw.
                    lastRunTime = DateTime.Now;
                }
            }
            catch (Exception w) {
                // Errors are logged, if a logger was given, and not rethrown.
                if (logger != null) {
                    logger.LogError("Fehler in PrinterUpdateTimer:", w, 200);
                }
            }
        }
    }
}

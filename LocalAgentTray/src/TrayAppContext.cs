/*
 * Runs the tray icon for the service. It first waits until a service client can be opened, then
 * reads the sync mode, debug flag and printer list once and builds the context menu from them.
 * After that, each menu click creates its own short-lived IPCServiceClient, calls one service
 * operation, closes the client and refreshes the affected part of the menu. The menu object,
 * debugLog and printersList are the shared state, and initMenu finds items by fixed positions, so
 * the order of the top-level menu must match those positions. Every failed call is shown in a
 * message box and written to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel;
using System.Threading;

namespace LocalAgentTray
{
    /// <summary>
    /// Serves as the application context, so the message loop runs without a main form and the tray
    /// icon is the only UI until a dialog opens.
    /// </summary>
    class TrayAppContext : ApplicationContext
    {
        private NotifyIcon trayIcon;
        /// <summary>
        /// This is the index of "Sync Mode" in the top-level menu. initMenu adds to it: +2 = 7
        /// "Edit Location", +3 = 8 "ThinAgent Sync Config", +4 = 9 "Edit Push Url", +6 = 11 "enable
        /// DebugLog".
        /// </summary>
        private int menuOffset = 5;
        /// <summary>
        /// This client is used only to probe whether the service can be reached during startup. The
        /// handlers all create their own clients.
        /// </summary>
        private IPCService.IPCServiceClient client = new IPCService.IPCServiceClient();
        /// <summary>
        /// Holds the debug state last confirmed by the service, and is passed back into initMenu on
        /// every refresh.
        /// </summary>
        private Boolean debugLog;
        /// <summary>
        /// Stays null if the initial service call fails, until UpdateList or RemovePrinter replaces
        /// it.
        /// </summary>
        private IPCService.PrinterConfigList printersList;

        public TrayAppContext()
        {
            //open connection to service
            IPCService.SyncModes mode = IPCService.SyncModes.pullSync;
            // Each attempt waits 5 seconds first, so startup takes at least 5 seconds even when
            // the service is already up. A failed Open leaves the channel faulted, and a faulted
            // WCF object cannot be reopened, so a fresh client replaces it. The loop keeps
            // retrying for as long as the service cannot be opened.
            while (client.State != CommunicationState.Opened)
            {
                Thread.Sleep(5000);
                try { client.Open(); } catch { client = new IPCService.IPCServiceClient(); }
            }
            // The probe connection only proves that the service can be reached; the state is read
            // over a separate client below.
            client.Close();

            //get the initial state from the service
            try
            {
                // If any of these calls throws, the later values keep their defaults: mode stays
                // pullSync, debugLog false and printersList null.
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                mode = c.GetSyncMode();
                debugLog = c.GetDebugMode();
                printersList = c.GetPrinters();
                c.Close();

            }
            catch (FaultException e)
            {
                // FaultException must be caught before Exception because it derives from it; both
                // paths report the failure and let startup continue.
                MessageBox.Show(e.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e.Message + " --> " + e.Message + " - " + e.Reason);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e.Message);
            }

            trayIcon = new NotifyIcon()
            {
                Icon = LocalAgentTray.Properties.Resources.TrayIcon,
                Visible = true
            };


            MenuItem printers = new MenuItem("Printers");

            // A failed initial fetch leaves the Printers submenu empty rather than stopping
            // construction.
            if (printersList != null)
            {
                // Each printer entry gets Update and Remove children whose Tag holds the
                // PrinterInfo, which the handlers cast back to find their target.
                foreach (IPCService.PrinterInfo p in printersList.list)
                {
                    printers.MenuItems.Add(
                        new MenuItem(p.printerName, new MenuItem[] {
                        new MenuItem("Update", UpdatePrinter){Tag = p},
                        new MenuItem("Remove", RemovePrinter){Tag = p}
                            }));
                }
            }

            // The SyncMode handler turns an item's position into a SyncModes value, and initMenu
            // checks entry 0, 1 or 2 for pullSync, pushSync or thinAgentSync. This order must
            // therefore match the enum's numeric values.
            MenuItem syncMode = new MenuItem("Sync Mode", new MenuItem[]{
                            new MenuItem("Pull", SyncMode){Checked = (mode == IPCService.SyncModes.pullSync)},
                            new MenuItem("Push", SyncMode){Checked = (mode == IPCService.SyncModes.pushSync), Enabled = true},
                            new MenuItem("ThinAgent", SyncMode){Checked = (mode == IPCService.SyncModes.thinAgentSync)}});

            // The positions are 0 Printers, 1 separator, 2 and 3 the update actions, 4 separator,
            // 5 Sync Mode, 6 separator, 7 to 9 the three dialogs, 10 separator, 11 DebugLog, 12
            // separator and 13 Exit. Inserting or removing an item shifts the indices that
            // initMenu relies on.
            trayIcon.ContextMenu = new ContextMenu(new MenuItem[]{
                    printers,
                    new MenuItem("-"),
                    new MenuItem("Update Printers List", UpdateList),
                    new MenuItem("Update Printers Data", UpdateData),
                    new MenuItem("-"),
                    syncMode,
                    new MenuItem("-"),
                    new MenuItem("Edit Location", Location),
                    new MenuItem("ThinAgent Sync Config", SyncConfig),
                    new MenuItem("Edit Push Url", PushUrl){Enabled = true},
                    new MenuItem("-"),
                    new MenuItem("enable DebugLog", DebugLog),
                    new MenuItem("-"),
                    new MenuItem("Exit", Exit)
                    
                });

            // Overrides the Checked and Enabled values set above, so the menu state comes only
            // from mode and debugLog.
            initMenu(mode, debugLog);


        }

        /// <summary>
        /// Clears every sync-mode check, sets the DebugLog check, then checks the entry for the
        /// current mode and enables the dialogs that mode allows. "Edit Location" is enabled in all
        /// three modes, "ThinAgent Sync Config" only in thinAgentSync, and "Edit Push Url" only in
        /// pushSync. A mode outside the three cases leaves no entry checked and the enabled states
        /// unchanged.
        /// </summary>
        private void initMenu(IPCService.SyncModes mode, Boolean debugLog)
        {
            // Clearing first ensures that only one sync mode is checked after the switch.
            foreach (MenuItem i in trayIcon.ContextMenu.MenuItems[menuOffset].MenuItems)
                i.Checked = false;
            trayIcon.ContextMenu.MenuItems[6 + menuOffset].Checked = debugLog;


            switch (mode)
            {
                case IPCService.SyncModes.pullSync:
                    trayIcon.ContextMenu.MenuItems[menuOffset].MenuItems[0].Checked = true;
                    trayIcon.ContextMenu.MenuItems[2 + menuOffset].Enabled = true;
                    trayIcon.ContextMenu.MenuItems[3 + menuOffset].Enabled = false;
                    trayIcon.ContextMenu.MenuItems[4 + menuOffset].Enabled = false;
                    break;
                // For example, with pushSync, entry 1 ("Push") is checked, index 9 is enabled and
                // index 8 is disabled.
                case IPCService.SyncModes.pushSync:
                    trayIcon.ContextMenu.MenuItems[menuOffset].MenuItems[1].Checked = true;
                    trayIcon.ContextMenu.MenuItems[2 + menuOffset].Enabled = true;
                    trayIcon.ContextMenu.MenuItems[3 + menuOffset].Enabled = false;
                    trayIcon.ContextMenu.MenuItems[4 + menuOffset].Enabled = true;
                    break;
                case IPCService.SyncModes.thinAgentSync:
                    trayIcon.ContextMenu.MenuItems[menuOffset].MenuItems[2].Checked = true;
                    trayIcon.ContextMenu.MenuItems[2 + menuOffset].Enabled = true;
                    trayIcon.ContextMenu.MenuItems[3 + menuOffset].Enabled = true;
                    trayIcon.ContextMenu.MenuItems[4 + menuOffset].Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Sends the chosen mode to the service, then rebuilds the menu from the mode the service
        /// reports rather than from the item that was clicked.
        /// </summary>
        void SyncMode(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                // Clicking "ThinAgent" gives index 2, which is sent as (SyncModes)2.
                c.SetSyncMode((IPCService.SyncModes)item.Parent.MenuItems.IndexOf(item));
                initMenu(c.GetSyncMode(), debugLog);
                c.Close();
            }
            catch (FaultException e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message + " --> " + e2.Message + " - " + e2.Reason);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message);
            }
        }

        void DebugLog(object sender, EventArgs e)
        {
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                // The new state is the inverse of the current checkmark; it is kept only once the
                // service has taken it. initMenu then updates the checkmark to match, so repeated
                // clicks toggle it back and forth.
                Boolean newDebugLog = !trayIcon.ContextMenu.MenuItems[6 + menuOffset].Checked;
                // If this call throws, the assignment below is skipped, so debugLog and the
                // checkmark both keep their old state.
                c.SetDebugMode(newDebugLog);
                debugLog = newDebugLog;
                initMenu(c.GetSyncMode(), debugLog);
                c.Close();
            }
            catch (FaultException e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message + " --> " + e2.Message + " - " + e2.Reason);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message);
            }
        }

        void Exit(object sender, EventArgs e)
        {
            // Hide tray icon, otherwise it will remain shown until user mouses over it
            trayIcon.Visible = false;

            // Ends the message loop that runs on this context, which lets the process exit.
            Application.Exit();
        }

        /// <summary>
        /// Each of the three dialog handlers opens a new form modally, so the handler does not
        /// return until that form is closed.
        /// </summary>
        void Location(object sender, EventArgs e)
        {
            frmLocation f = new frmLocation();
            f.ShowDialog();
        }

        void PushUrl(object sender, EventArgs e)
        {
            frmPushUrl f = new frmPushUrl();
            f.ShowDialog();
        }

        void SyncConfig(object sender, EventArgs e)
        {
            frmSyncConfig f = new frmSyncConfig();
            f.ShowDialog();
        }

        /// <summary>
        /// The printer comes from the Tag of the clicked item. The success message appears only
        /// after both the update and Close succeed; otherwise the catch blocks report the error.
        /// </summary>
        void UpdatePrinter(object sender, EventArgs e)
        {
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                IPCService.PrinterInfo printer = (IPCService.PrinterInfo)((MenuItem)sender).Tag;
                c.UpdateLocalPrinter(printer);
                c.Close();
                MessageBox.Show("Druckerdaten für Drucker: " + printer.printerName + " wurden aktualisiert", "Dienstaufruf", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (FaultException e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message + " --> " + e2.Message + " - " + e2.Reason);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message);
            }
        }

        /// <summary>
        /// The service returns the remaining list, which replaces printersList and becomes the
        /// source for rebuilding the whole Printers submenu, including dropping the item that was
        /// clicked.
        /// </summary>
        void RemovePrinter(object sender, EventArgs e)
        {
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                IPCService.PrinterInfo printer = (IPCService.PrinterInfo)((MenuItem)sender).Tag;
                this.printersList = c.DeletePrinter(printer);
                c.Close();

                // Index 0 is the "Printers" submenu; clearing it before re-adding avoids duplicate
                // entries.
                MenuItem mi = trayIcon.ContextMenu.MenuItems[0];
                mi.MenuItems.Clear();

                foreach (IPCService.PrinterInfo p in printersList.list)
                {
                    mi.MenuItems.Add(
                        new MenuItem(p.printerName, new MenuItem[] {
                            new MenuItem("Update", UpdatePrinter){Tag = p},
                            new MenuItem("Remove", RemovePrinter){Tag = p}
                        }));
                }

                MessageBox.Show("Drucker: " + printer.printerName + " wurde gelöscht", "Dienstaufruf", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (FaultException e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message + " --> " + e2.Message + " - " + e2.Reason);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message);
            }
        }

        /// <summary>
        /// Asks the service to refresh the data of all printers; the menu does not change, because
        /// the list itself is not returned.
        /// </summary>
        void UpdateData(object sender, EventArgs e)
        {
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                c.UpdateLocalPrinters();
                c.Close();
                MessageBox.Show("Druckerdaten wurden aktualisiert", "Dienstaufruf", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (FaultException e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message + " --> " + e2.Message + " - " + e2.Reason);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message);
            }
        }

        void UpdateList(object sender, EventArgs e)
        {
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                // Replaces the stored list with what the service returns, then rebuilds the
                // Printers submenu exactly as RemovePrinter does.
                this.printersList = c.UpdatePrintersList();
                c.Close();


                MenuItem mi = trayIcon.ContextMenu.MenuItems[0];
                mi.MenuItems.Clear();

                foreach (IPCService.PrinterInfo p in printersList.list)
                {
                    mi.MenuItems.Add(
                        new MenuItem(p.printerName, new MenuItem[] {
                        new MenuItem("Update", UpdatePrinter){Tag = p},
                        new MenuItem("Remove", RemovePrinter){Tag = p}
                        }));
                }

                MessageBox.Show("Lokale Druckerliste wurde aktualisiert", "Dienstaufruf", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (FaultException e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message + " --> " + e2.Message + " - " + e2.Reason);
            }
            catch (Exception e2)
            {
                // As in every handler, the error is shown and logged and the menu keeps its
                // previous state.
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message);
            }
        }
    }
}

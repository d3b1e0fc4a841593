/*
 * Drives the tray program's context menu against an IPCService host opened in the test process. It
 * checks what each menu item changes in ServiceConfig, in the saved files and in the menu itself.
 * Every click goes through Modal, which runs the click on the test thread while a WinForms timer
 * watches Application.OpenForms. The timer closes and records message boxes as strings for the
 * tests to compare, and hands other windows to a test's dialog callback. Tests start the tray
 * against a host and, in finally, abort that host; the tests that change sync mode, the debug flag
 * or dialog values also call Restore, so the shared static configuration is back in pull mode for
 * the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using DravoTia.configuration;
using DravoTia.contracts;
using DravoTia.thinagent;
using LocalAgentTray;
using Xunit;

namespace DravoTia.Tests
{
    /// <summary>
    /// The tray program against the service's IPCService, hosted here on the endpoint of the test's
    /// App.config; the tray's own client endpoint comes from there too. Menu items are clicked with
    /// PerformClick, which runs the tray's handlers.
    /// </summary>
    public class TrayTests
    {
        /// <summary>
        /// Reads the tray's private trayIcon field by reflection, because the context menu is
        /// reached only through it; if the field is renamed, GetField returns null and the GetValue
        /// call throws.
        /// </summary>
        private static NotifyIcon Icon(TrayAppContext tray) =>
            (NotifyIcon)typeof(TrayAppContext).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);

        /// <summary>
        /// Walks the menu by item texts, one level per entry, for example Item(tray, "Printers",
        /// name, "Update") for a printer's Update item.
        /// </summary>
        private static MenuItem Item(TrayAppContext tray, params string[] path)
        {
            Menu menu = Icon(tray).ContextMenu;
            // First throws when no item at that level has the text, so a renamed menu entry fails
            // the test here.
            foreach (string text in path) menu = menu.MenuItems.Cast<MenuItem>().First(i => i.Text == text);
            // The path must hold at least one text, since with an empty path the ContextMenu
            // itself would be cast to MenuItem.
            return (MenuItem)menu;
        }

        /// <summary>
        /// Only the direct sub-items are read, in menu order.
        /// </summary>
        private static string[] Texts(MenuItem item) => item.MenuItems.Cast<MenuItem>().Select(i => i.Text).ToArray();

        /// <summary>
        /// Runs act while a timer looks at the windows it opens: a message box is closed and kept as
        /// "caption: text"; any other window is handed to dialog (through its own message loop, so
        /// that message boxes the dialog opens are closed too), or closed when there is no dialog.
        /// Whatever is still open after 30 s is closed, so a test cannot hang.
        /// </summary>
        private static List<string> Modal(Action act, Action<Form> dialog = null)
        {
            var boxes = new List<string>();
            var seen = new HashSet<Form>();
            Exception error = null;
            int ticks = 0;
            // A WinForms timer raises Tick through the message loop, which keeps running while act
            // shows a modal dialog or message box, so the handler can reach the windows act opens.
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // At 200 ms per tick, tick 151 comes after about 30 s; from then on every
                    // window still open is closed and reported on each tick.
                    bool late = ++ticks > 150;
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (late) { boxes.Add("left open: " + f.Text); f.Close(); continue; }
                        // A form is handled only on the first tick that sees it, so a dialog that
                        // stays open for several ticks is not handed to the callback twice.
                        if (!seen.Add(f)) continue;
                        // Mono's MessageBox form keeps its text in this field
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // A form without the field but with no dialog callback is recorded with an
                        // empty text, as "Title: ".
                        if (text != null || dialog == null) { boxes.Add(f.Text + ": " + text?.GetValue(f)); f.Close(); continue; }
                        // An exception from the callback cannot escape the message loop, so it is
                        // kept and the form closed to let act return.
                        f.BeginInvoke(new Action(() => { try { dialog(f); } catch (Exception ex) { error = ex; f.Close(); } }));
                    }
                };
                timer.Start();
                // Returns once the click and every modal loop it started have finished.
                act();
            }
            // Rethrows a dialog callback's failure on the test thread, where xUnit reports it.
            if (error != null) throw error;
            return boxes;
        }

        private static List<string> Click(MenuItem item, Action<Form> dialog = null) => Modal(item.PerformClick, dialog);

        private static TrayAppContext Start()
        {
            TrayAppContext tray = null;
            // The constructor must open no window; any it opened would be closed and listed,
            // failing the assertion.
            Assert.Empty(Modal(() => tray = new TrayAppContext()));
            return tray;
        }

        /// <summary>
        /// Presses the form's accept button, which must be a Button or the cast throws.
        /// </summary>
        private static void Ok(Form f) => ((Button)f.AcceptButton).PerformClick();

        private static ServiceHost Host()
        {
            ServiceHost host = new ServiceHost(typeof(IPCService));
            host.Open();
            return host;
        }

        /// <summary>
        /// Puts the static configuration back to pull mode with debug logging off and an empty push
        /// URL and saves it; tests run one at a time under the assembly's CollectionBehavior, so
        /// the next test starts from these values.
        /// </summary>
        private static void Restore()
        {
            // Stopped before the mode is reset, so whatever communication the previous mode
            // started is ended.
            ServiceConfig.stopCom();
            ServiceConfig.agentConfig.syncMode = SyncModes.pullSync;
            ServiceConfig.agentConfig.logDebug = false;
            ServiceConfig.agentConfig.pushModeUri = "";
            ServiceConfig.saveAgentConfiguration();
        }

        [Fact]
        public void PrinterItemsActOnTheChosenPrinterAndRebuildTheList()
        {
            StandIn.Fresh();
            ServiceHost host = Host();
            TrayAppContext tray = null;
            try
            {
                tray = Start();
                MenuItem printers = Item(tray, "Printers");
                // Sorted before comparing, so the test does not depend on the order in which the
                // service lists the printers.
                Assert.Equal(new[] { StandIn.Epson, StandIn.Kyocera }, Texts(printers).OrderBy(t => t));

                StandIn.Answer("KYO0001", "PAGECOUNT=12345", "PAGECOUNT=13000");
                Assert.Equal(new[] { "Dienstaufruf: Druckerdaten für Drucker: " + StandIn.Kyocera + " wurden aktualisiert" },
                    Click(Item(tray, "Printers", StandIn.Kyocera, "Update")));
                Assert.Equal(13000, StandIn.Saved(StandIn.Kyocera).counter.printerMono);

                Assert.Equal(new[] { "Dienstaufruf: Drucker: " + StandIn.Epson + " wurde gelöscht" },
                    Click(Item(tray, "Printers", StandIn.Epson, "Remove")));
                // The same printers item is read again, so the removal rebuilds its sub-items in
                // place.
                Assert.Equal(new[] { StandIn.Kyocera }, Texts(printers));
                // Checks the service's own list as well as the menu.
                Assert.Null(StandIn.Find(new IPCService().GetPrinters(), StandIn.Epson));

                // the removed printer is still installed, so a new search finds it again
                Assert.Equal(new[] { "Dienstaufruf: Lokale Druckerliste wurde aktualisiert" }, Click(Item(tray, "Update Printers List")));
                Assert.Equal(new[] { StandIn.Epson, StandIn.Kyocera }, Texts(printers).OrderBy(t => t));

                StandIn.Answer("KYO0001", "PAGECOUNT=13000", "PAGECOUNT=13100");
                Assert.Equal(new[] { "Dienstaufruf: Druckerdaten wurden aktualisiert" }, Click(Item(tray, "Update Printers Data")));
                Assert.Equal(13100, StandIn.Saved(StandIn.Kyocera).counter.printerMono);
            }
            finally
            {
                // Disposing the icon removes the tray entry the test created; tray stays null when
                // Start failed.
                if (tray != null) Icon(tray).Dispose();
                host.Abort();
            }
        }

        [Fact]
        public void SyncModeItemsSwitchTheModeCheckItAndEnableItsDialog()
        {
            StandIn.Init();
            // The id is in place before the test switches to ThinAgent mode.
            ServiceConfig.agentConfig.thinAgentId = "thin-test";
            ServiceHost host = Host();
            TrayAppContext tray = null;
            try
            {
                tray = Start();
                // The three checks follow the sub-item order of the Sync Mode menu, so for example
                // { false, true, false } means only Push is checked.
                bool[] Checks() => Item(tray, "Sync Mode").MenuItems.Cast<MenuItem>().Select(i => i.Checked).ToArray();
                // In each mode Edit Location stays enabled, plus the dialog for that mode: none
                // for the first mode, Push Url for Push and Sync Config for ThinAgent.
                bool[] Dialogs() => new[] { "Edit Location", "ThinAgent Sync Config", "Edit Push Url" }.Select(t => Item(tray, t).Enabled).ToArray();
                Assert.Equal(new[] { true, false, false }, Checks());
                Assert.Equal(new[] { true, false, false }, Dialogs());

                Assert.Empty(Click(Item(tray, "Sync Mode", "Push")));
                Assert.Equal(SyncModes.pushSync, ServiceConfig.agentConfig.syncMode);
                Assert.NotNull(ServiceConfig.pushManager);
                Assert.Equal(new[] { false, true, false }, Checks());
                Assert.Equal(new[] { true, false, true }, Dialogs());

                Assert.Empty(Click(Item(tray, "Sync Mode", "ThinAgent")));
                Assert.Equal(SyncModes.thinAgentSync, ServiceConfig.agentConfig.syncMode);
                Assert.NotNull(ServiceConfig.amqManager);
                Assert.Equal(new[] { false, false, true }, Checks());
                Assert.Equal(new[] { true, true, false }, Dialogs());
            }
            finally
            {
                if (tray != null) Icon(tray).Dispose();
                host.Abort();
                Restore();
            }
        }

        [Fact]
        public void DebugLogItemTogglesTheDebugFlag()
        {
            StandIn.Init();
            ServiceHost host = Host();
            TrayAppContext tray = null;
            try
            {
                tray = Start();
                MenuItem debug = Item(tray, "enable DebugLog");
                // more clicks than the service holds sessions at once under Mono (10): each click's
                // client has to close its session, or a later click waits for a free one
                for (int i = 0; i < 6; i++)
                {
                    // Each pass turns debug logging on and then off again, so the loop ends with
                    // the flag off.
                    Assert.Empty(Click(debug));
                    Assert.True(ServiceConfig.agentConfig.logDebug);
                    Assert.True(debug.Checked);
                    Assert.Empty(Click(debug));
                    Assert.False(ServiceConfig.agentConfig.logDebug);
                    Assert.False(debug.Checked);
                }
                // no session of the tray stays open, not even that of its wait for the service
                Assert.Equal(0, IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                    .Count(c => c.RemoteEndPoint.Port == 9429 && c.State == TcpState.Established));
            }
            finally
            {
                if (tray != null) Icon(tray).Dispose();
                host.Abort();
                Restore();
            }
        }

        [Fact]
        public void EachDialogShowsTheCurrentValuesAndSavesNewOnes()
        {
            StandIn.Init();
            // These values are set before the host opens, so the dialogs must show them as they
            // are read from the service.
            ServiceConfig.location = new Location { city = "Bonn", street = "Am Hof 1" };
            ServiceConfig.agentConfig.pushModeUri = "http://localhost:8099/old/";
            ServiceConfig.syncConfig = new AmqSyncConfig { DealerNo = "D1", MasterAgentId = "M1" };
            ServiceConfig.agentConfig.syncMode = SyncModes.thinAgentSync;
            ServiceConfig.agentConfig.thinAgentId = "thin-test";
            // Started because the mode was set to thin agent directly rather than through the
            // menu.
            ServiceConfig.initCom();
            ServiceHost host = Host();
            TrayAppContext tray = null;
            try
            {
                tray = Start();
                string[] shown = null;
                Assert.Empty(Click(Item(tray, "Edit Location"), f =>
                {
                    // Controls[name] looks the control up by its Name; a missing one gives null,
                    // and the resulting exception is rethrown by Modal after the click.
                    shown = new[] { f.Controls["city"].Text, f.Controls["street"].Text };
                    f.Controls["street"].Text = "Markt 2";
                    Ok(f);
                }));
                Assert.Equal(new[] { "Bonn", "Am Hof 1" }, shown);
                Assert.Equal("Markt 2", ServiceConfig.location.street);
                Assert.Equal("Bonn", ServiceConfig.location.city);
                // The changed location has to reach the data folder as well as the static field.
                Assert.Contains("<street>Markt 2</street>", File.ReadAllText(ServiceConfig.printerDataPath + "/location.xml"));

                Assert.Empty(Click(Item(tray, "Edit Push Url"), f =>
                {
                    shown = new[] { f.Controls["pushUrl"].Text };
                    f.Controls["pushUrl"].Text = "http://localhost:8099/new/";
                    Ok(f);
                }));
                Assert.Equal(new[] { "http://localhost:8099/old/" }, shown);
                Assert.Equal("http://localhost:8099/new/", ServiceConfig.agentConfig.pushModeUri);

                Assert.Empty(Click(Item(tray, "ThinAgent Sync Config"), f =>
                {
                    shown = new[] { f.Controls["dealerNo"].Text, f.Controls["masterAgentId"].Text };
                    f.Controls["dealerNo"].Text = "D2";
                    Ok(f);
                }));
                Assert.Equal(new[] { "D1", "M1" }, shown);
                Assert.Equal("D2", ServiceConfig.syncConfig.DealerNo);
                Assert.Equal("M1", ServiceConfig.syncConfig.MasterAgentId);
                Assert.Contains("D2", File.ReadAllText(ServiceConfig.printerDataPath + "/syncConfig.xml"));
            }
            finally
            {
                if (tray != null) Icon(tray).Dispose();
                host.Abort();
                Restore();
            }
        }

        [Fact]
        public void TrayWaitsForTheServiceAndGoesOnAfterAFailedCall()
        {
            StandIn.Init();
            ServiceHost host = new ServiceHost(typeof(IPCService));
            // The host opens only after 7 s, so the tray's first call has to wait for it.
            Thread late = new Thread(() => { Thread.Sleep(7000); host.Open(); });
            late.Start();
            DateTime start = DateTime.Now;
            TrayAppContext tray = null;
            try
            {
                tray = Start();
                // The constructor returns only after the service answers, so Start takes longer
                // than the delay.
                Assert.True(DateTime.Now - start > TimeSpan.FromSeconds(7));
                // With the host gone, the next calls fail, and the tray must show the failure
                // rather than end.
                host.Abort();

                List<string> boxes = Click(Item(tray, "Update Printers Data"));
                Assert.Single(boxes);
                Assert.StartsWith("Dienstaufruf fehlgeschlagen: ", boxes[0]);
                // the dialog shows the error and closes
                boxes = Click(Item(tray, "Edit Location"), f => { });
                Assert.Single(boxes);
                Assert.StartsWith("Dienstaufruf fehlgeschlagen: ", boxes[0]);

                // A new host on the same endpoint, and the same tray then succeeds again.
                host = Host();
                Assert.Equal(new[] { "Dienstaufruf: Druckerdaten wurden aktualisiert" }, Click(Item(tray, "Update Printers Data")));
            }
            finally
            {
                // Joined first, so the late thread has opened its host before the host is aborted.
                late.Join();
                if (tray != null) Icon(tray).Dispose();
                host.Abort();
            }
        }

        [Fact]
        public void ExitEndsTheTrayProgram()
        {
            StandIn.Init();
            ServiceHost host = Host();
            // Mono posts Application.Exit's quit message to the first thread that used WinForms in
            // the AppDomain: the tray runs as the only one in a domain of its own
            AppDomain domain = AppDomain.CreateDomain("tray", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack needs a static method; the result comes back as a string through the
                // domain's data, because the tray object stays inside the other domain.
                domain.DoCallBack(RunTrayAndExit);
                Assert.Equal("ended, icon hidden", domain.GetData("tray"));
            }
            finally
            {
                AppDomain.Unload(domain);
                host.Abort();
            }
        }

        private static void RunTrayAndExit()
        {
            TrayAppContext tray = null;
            // The tray runs its own message loop on a thread of its own, as the only thread in
            // this domain that uses WinForms.
            Thread ui = new Thread(() =>
            {
                tray = new TrayAppContext();
                var timer = new System.Windows.Forms.Timer { Interval = 300 };
                // Stopped before the click, so Exit is pressed only once, from inside the running
                // loop.
                timer.Tick += (s, e) => { timer.Stop(); Item(tray, "Exit").PerformClick(); };
                timer.Start();
                Application.Run(tray);
            }) { IsBackground = true };
            ui.Start();
            // The background thread and the 60 s limit keep a tray that does not end from hanging
            // the run; "running" is reported then.
            bool ended = ui.Join(60000);
            // Expected "ended, icon hidden": Application.Run returned after Exit and the icon is
            // no longer shown.
            AppDomain.CurrentDomain.SetData("tray", (ended ? "ended" : "running") + ", icon " + (Icon(tray).Visible ? "shown" : "hidden"));
        }
    }
}

/*
 * Starts and stops the service host and checks that settings make the round trip: over a WCF
 * net.tcp client, through the debug log switch, and from the settings files on disk. Saved agent
 * settings are read through savedSection, which opens the configuration file from disk, so the
 * assertions check what was saved and not only what is held in memory.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using DravoTia.configuration;
using DravoTia.contracts;
using DravoTia.service;
using DravoTia.thinagent;
using Xunit;

namespace DravoTia.Tests
{
    public class ServiceTests
    {
        private static LocalAgentConfig savedSection()
        {
            // Opens the exe configuration of the assembly that holds ServiceConfig, read fresh
            // from disk.
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(ServiceConfig).Assembly.Location);
            return (LocalAgentConfig)config.GetSection("localAgentConfig");
        }

        [Fact]
        public void ServiceStartsChangesSettingsOverWcfAndStops()
        {
            TestSetup.Init();
            DravoTiaInstance instance = new DravoTiaInstance();
            // OnStart opens the endpoint that the client below connects to.
            instance.OnStart(new string[0]);
            try
            {
                Assert.Contains(ServiceConfig.serviceTitle + " wurde erfolgreich gestartet.", TestSetup.Log());

                // Security is off, and the address must match the one the service listens on.
                ChannelFactory<IIPCService> factory = new ChannelFactory<IIPCService>(
                    new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:9429/DravoTia/IPCService");
                IIPCService client = factory.CreateChannel();

                client.SetSyncMode(SyncModes.pushSync);
                Assert.Equal(SyncModes.pushSync, client.GetSyncMode());
                // the contract lets a client clear the push URL and the location with null
                client.SetPushUrl(null);
                client.SetPushUrl("http://localhost:8099/push/");
                client.SetLocation(null);
                // Clearing the location with null still leaves GetLocation returning an object.
                Assert.NotNull(client.GetLocation());
                // After these calls, syncConfig is neither null nor equal to the location.
                Assert.False(ServiceConfig.syncConfig.Equals(null) || ServiceConfig.syncConfig.Equals(ServiceConfig.location));
                client.SetDebugMode(true);
                Assert.True(client.GetDebugMode());
                client.SetLocation(new Location { city = "Bonn", street = "Am Hof 1" });
                Assert.Equal("Bonn", client.GetLocation().city);
                // Closing the factory ends the client channel before the saved files are read.
                factory.Close();

                LocalAgentConfig saved = savedSection();
                Assert.Equal("http://localhost:8099/push/", saved.pushModeUri);
                Assert.True(saved.logDebug);
                Assert.Equal(SyncModes.pushSync, saved.syncMode);
                // The location is written as XML and holds the city in its own element.
                Assert.Contains("<city>Bonn</city>", File.ReadAllText(ServiceConfig.printerDataPath + "/location.xml"));
            }
            finally
            {
                // OnStop runs first, then the changed settings are put back and saved, so the
                // configuration file returns to pull sync with no push URL and no debug logging.
                instance.OnStop();
                ServiceConfig.agentConfig.pushModeUri = "";
                ServiceConfig.agentConfig.logDebug = false;
                ServiceConfig.agentConfig.syncMode = SyncModes.pullSync;
                ServiceConfig.saveAgentConfiguration();
            }
            // Checked after the finally block has run OnStop.
            Assert.Contains(ServiceConfig.serviceTitle + " wurde beendet.", TestSetup.Log());
        }

        [Fact]
        public void DebugEntriesAreLoggedOnlyWhileTheDebugFlagIsSet()
        {
            TestSetup.Init();
            IPCService service = new IPCService();
            // A new Guid makes these entries unique in a log that other tests and runs also write
            // to.
            string marker = Guid.NewGuid().ToString();

            service.SetDebugMode(true);
            ServiceConfig.logger.LogDebug("on " + marker);
            service.SetDebugMode(false);
            ServiceConfig.logger.LogDebug("off " + marker);
            ServiceConfig.logger.LogInfo("info " + marker);

            string log = TestSetup.Log();
            Assert.Contains("on " + marker, log);
            // The debug entry written after SetDebugMode(false) is dropped, while info entries are
            // still written.
            Assert.DoesNotContain("off " + marker, log);
            Assert.Contains("info " + marker, log);
            // The last SetDebugMode(false) is also what the saved configuration holds.
            Assert.False(savedSection().logDebug);
        }

        [Fact]
        public void MissingSettingsFilesGiveNewObjectsAndSavedOnesAreLoaded()
        {
            TestSetup.Init();
            File.Delete(ServiceConfig.printerDataPath + "/location.xml");
            File.Delete(ServiceConfig.printerDataPath + "/syncConfig.xml");
            // With both files gone, initService creates new objects: a location, and a sync config
            // with no dealer number.
            ServiceConfig.initService();
            Assert.NotNull(ServiceConfig.location);
            Assert.Null(ServiceConfig.syncConfig.DealerNo);

            new AmqSyncConfig { DealerNo = "4711", MasterAgentId = "master" }
                .save<AmqSyncConfig>(ServiceConfig.printerDataPath + "/syncConfig.xml", false);
            ServiceConfig.initService();
            Assert.Equal("4711", ServiceConfig.syncConfig.DealerNo);
            // The file is removed again, so later tests start without a saved sync config.
            File.Delete(ServiceConfig.printerDataPath + "/syncConfig.xml");
        }
    }
}

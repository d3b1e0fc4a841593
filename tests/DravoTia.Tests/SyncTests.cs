/*
 * Checks the three sync modes, and the switch between them, against real sockets and a RabbitMQ
 * broker. Pull tests send one-line text requests to the agent's TCP port. Push tests catch the
 * agent's HTTP posts with an HttpListener on a free port. Thin-agent tests declare the master's
 * exchange and queue and read what SyncNow sends; they reach the connection and the message queue
 * through small subclasses. Tests that start communication with initCom end it with stopCom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DravoTia.configuration;
using DravoTia.contracts;
using DravoTia.server;
using DravoTia.structs;
using RabbitMQ.Client;
using Xunit;

namespace DravoTia.Tests
{
    /// <summary>
    /// The sync modes: pull (RequestServer), push (PushManager), thinAgent (RabbitMQ; needs the
    /// broker from stubs/rabbitmq/setup.sh) and the mode switch.
    /// </summary>
    public class SyncTests
    {
        private static string Ask(string request)
        {
            // Sends one request line and reads until the agent closes the connection, so the whole
            // answer comes back as one string.
            using (TcpClient client = new TcpClient("localhost", ServiceConfig.agentConfig.AgentNetworkPort))
            using (NetworkStream stream = client.GetStream())
            {
                byte[] line = Encoding.UTF8.GetBytes(request + "\n");
                stream.Write(line, 0, line.Length);
                return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port. The listener stops at once
            // so another socket can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void Pull_ReturnsAgentInfoAndPrinters()
        {
            TestSetup.Init();
            ServiceConfig.agentConfig.syncMode = SyncModes.pullSync;
            ServiceConfig.initCom();
            try
            {
                int printers = PrinterManager.getInstance().getPrinters().Count;
                // The AGENTINFO reply reports the same printer count that the manager holds.
                Assert.Contains("<localPrinterCount>" + printers + "</localPrinterCount>", Ask("AGENTINFO"));

                // the printers come encrypted (Base64); read back with the project's own loader
                string file = Path.GetTempFileName();
                // PRINTERS answers in Base64. Decoded into a temp file, it loads with the
                // encrypted flag set and gives the same count.
                File.WriteAllBytes(file, Convert.FromBase64String(Ask("PRINTERS")));
                Assert.Equal(printers, PrinterList.load(file, true, null).Count);
                File.Delete(file);
            }
            finally
            {
                ServiceConfig.stopCom();
            }
        }

        [Fact]
        public void Push_SyncNowPostsAgentInfoAndPrinters()
        {
            TestSetup.Init();
            string url = "http://localhost:" + FreePort() + "/push/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            List<string> bodies = new List<string>();
            // Takes exactly two posts, in order: bodies[0] should be the agent info and bodies[1]
            // the printer list.
            Task receiver = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    bodies.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.Close();
                }
            });
            ServiceConfig.agentConfig.syncMode = SyncModes.pushSync;
            ServiceConfig.agentConfig.pushModeUri = url;
            ServiceConfig.initCom();
            try
            {
                new IPCService().SyncNow();
                // Fails unless both posts arrive within 20 seconds.
                Assert.True(receiver.Wait(20000));
                Assert.Contains("<agentInfo", bodies[0]);
                Assert.Contains("<localAgentPrinters", bodies[1]);
                Assert.Equal(PrinterManager.getInstance().getPrinters().Count,
                    bodies[1].Split(new[] { "<printerDetailInfo>" }, StringSplitOptions.None).Length - 1);

                // nothing listens there any more: logged as error, nothing thrown
                listener.Stop();
                // With nothing listening, SyncNow must not throw; the failure shows only in the
                // log.
                new IPCService().SyncNow();
                Assert.Contains("Fehler beim Senden der Agentdaten an " + url, TestSetup.Log());
            }
            finally
            {
                listener.Close();
                ServiceConfig.stopCom();
            }
        }

        private static IConnection Broker()
        {
            // The user name and password are a new AmqConfig's defaults. The broker is reached on
            // port 5671 with TLS, and ServerName is the name checked against the certificate.
            ConnectionFactory factory = new ConnectionFactory
            {
                HostName = "service.example", Port = 5671, UserName = new AmqConfig().UserName, Password = new AmqConfig().Password
            };
            factory.Ssl.Enabled = true;
            factory.Ssl.ServerName = "service.example";
            return factory.CreateConnection();
        }

        [Fact]
        public void ThinAgent_SyncNowSendsOneMessagePerPrinterToTheMaster()
        {
            TestSetup.Init();
            // Ticks make the dealer number, and with it the exchange and queue names, new on each
            // run.
            string dealerNo = "T" + DateTime.Now.Ticks, master = "master1";
            string name = dealerNo + "_" + master + "_thinmaster";
            using (IConnection connection = Broker())
            using (IModel channel = connection.CreateModel())
            {
                // x-expires is given in milliseconds: 3600000 × 72 = 259200000. RabbitMQ removes
                // the queue after it has gone unused for that long.
                var expires = new Dictionary<string, object> { { "x-expires", 3600000 * 72 } };
                channel.ExchangeDeclare(name, ExchangeType.Direct, true, false, expires);
                channel.QueueDeclare(name, true, false, false, expires);
                // The queue is bound with the master id as routing key, so messages the agent
                // sends to the master land in it.
                channel.QueueBind(name, name, master, null);

                ServiceConfig.syncConfig = new AmqSyncConfig { DealerNo = dealerNo, MasterAgentId = master };
                ServiceConfig.agentConfig.syncMode = SyncModes.thinAgentSync;
                ServiceConfig.agentConfig.thinAgentId = "thin-test";
                ServiceConfig.initCom();
                try
                {
                    new IPCService().SyncNow();
                    PrinterList printers = PrinterManager.getInstance().getPrinters();
                    List<string> bodies = new List<string>();
                    // Polls up to 100 times, sleeping 200 ms whenever the queue is empty, and
                    // stops once one body per printer has arrived.
                    for (int i = 0; i < 100 && bodies.Count < printers.Count; i++)
                    {
                        BasicGetResult message = channel.BasicGet(name, true);
                        if (message == null) Thread.Sleep(200);
                        else bodies.Add(Encoding.UTF8.GetString(message.Body.ToArray()));
                    }
                    // A short wait followed by an empty queue shows that no extra message came, so
                    // there is exactly one per printer.
                    Thread.Sleep(500);
                    Assert.Null(channel.BasicGet(name, true));
                    Assert.Equal(printers.Count, bodies.Count);
                    foreach (var printer in printers)
                        Assert.Contains(bodies, b => b.Contains("<deviceId>" + printer.deviceInstanceID.Replace("&", "&amp;") + "</deviceId>") && b.Contains("<agentId>thin-test</agentId>"));
                }
                finally
                {
                    ServiceConfig.stopCom();
                    // The queue and exchange are deleted even after a failure, and only after
                    // stopCom, when the agent no longer uses them.
                    channel.QueueDelete(name);
                    channel.ExchangeDelete(name);
                }
            }
        }

        [Fact]
        public void ThinAgent_MissingMasterExchangeIsLoggedAsWaiting()
        {
            TestSetup.Init();
            ServiceConfig.syncConfig = new AmqSyncConfig { DealerNo = "T" + DateTime.Now.Ticks, MasterAgentId = "absent" };
            ServiceConfig.agentConfig.syncMode = SyncModes.thinAgentSync;
            ServiceConfig.agentConfig.thinAgentId = "thin-test";
            ServiceConfig.initCom();
            // The private masterCheckThread is read before stopCom, while the manager still holds
            // it.
            Thread check = (Thread)typeof(DravoTia.thinagent.AmqManager).GetField("masterCheckThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ServiceConfig.amqManager);
            ServiceConfig.stopCom();
            Assert.Contains("Exchange of master Agent not present. Waiting for Master: absent to get ready", TestSetup.Log());
            Assert.True(check.Join(5000)); // closing the connection ends the wait for the master
        }

        private class ConnectionProbe : DravoTia.thinagent.AmqConnection
        {
            /// <summary>
            /// A write-only hook that sets the port on the base class's factory, which the subclass
            /// can reach.
            /// </summary>
            public static int Port { set { factory.Port = value; } }
        }

        [Fact]
        public void ThinAgent_ConnectAgainKeepsOneConnectionAndTheStoredConfig()
        {
            TestSetup.Init();
            ConnectionProbe probe = new ConnectionProbe();
            AmqConfig config = new AmqConfig { PortNumberSSLFallback = 5671 };
            // The second connect uses the same arguments. Since the first connection is closed
            // after disconnect, it was not left open beside a second one.
            probe.connect(config, "thin-test", "LocalAgent", "T", "1");
            IConnection first = probe.getConnection();
            probe.connect(config, "thin-test", "LocalAgent", "T", "1");
            probe.disconnect();
            Assert.False(first.IsOpen);

            // no config given and the port fails: the fallback port of the stored config is tried
            ConnectionProbe.Port = FreePort();
            // The factory port now points where nothing listens. The connection still succeeds
            // through PortNumberSSLFallback 5671, kept from the config given earlier.
            probe.connect(null, "thin-test", "LocalAgent", "T", "1");
            Assert.True(probe.isConnected());
            probe.disconnect();
        }

        private class QueueProbe : DravoTia.thinagent.ThinAgentSyncQueue
        {
            /// <summary>
            /// Every QueueProbe uses these same dealer, master and agent values, so a new instance
            /// sees what the first one stored.
            /// </summary>
            public QueueProbe() : base("T", "master1", "thin-test", ServiceConfig.logger) { }
            /// <summary>
            /// messageQueue is reachable from the subclass, so Count shows how many messages this
            /// instance holds.
            /// </summary>
            public int Count => messageQueue.Count;
        }

        [Fact]
        public void ThinAgent_QueueIsKeptInThinQueueObjWhileTheBrokerIsAway()
        {
            TestSetup.Init();
            // Removing thinQueue.obj first keeps messages from earlier runs out of the count.
            File.Delete(ServiceConfig.printerDataPath + "/thinQueue.obj");
            PrinterList printers = PrinterManager.getInstance().getPrinters();
            QueueProbe queue = new QueueProbe(); // never connected: the broker is away
            queue.startMessageQueue();
            foreach (var printer in printers)
                queue.sendMessage(new DravoTia.thinagent.ThinAgentSyncData { deviceId = printer.deviceInstanceID, localAgentDeviceData = printer });
            int kept = 0;
            // Each pass builds a new QueueProbe and reads its count, for up to 50 × 100 ms = 5
            // seconds. A fresh instance sees the messages only once they have been stored.
            for (int i = 0; i < 50 && (kept = new QueueProbe().Count) < printers.Count; i++) Thread.Sleep(100);
            queue.stopMessageQueue();
            File.Delete(ServiceConfig.printerDataPath + "/thinQueue.obj");
            // The log is the failure message, so a failing run shows why the messages were not
            // kept.
            Assert.True(printers.Count == kept, TestSetup.Log());
        }

        [Fact]
        public void SetSyncMode_StopsThePullListener()
        {
            TestSetup.Init();
            ServiceConfig.agentConfig.syncMode = SyncModes.pullSync;
            ServiceConfig.initCom();
            IPCService service = new IPCService();
            try
            {
                // Before the switch, the pull listener answers with an XML document.
                Assert.StartsWith("<?xml", Ask("AGENTINFO"));
                service.SetSyncMode(SyncModes.pushSync);
                // After switching to push, the connection to the pull port is refused, which shows
                // up as a SocketException.
                Assert.Throws<SocketException>(() => Ask("AGENTINFO"));
                Assert.NotNull(ServiceConfig.pushManager);
            }
            finally
            {
                // Switching back to pull sync, before stopCom, restores the mode for later tests.
                service.SetSyncMode(SyncModes.pullSync);
                ServiceConfig.stopCom();
            }
        }
    }
}

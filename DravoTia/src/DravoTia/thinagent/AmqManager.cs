/*
 * Manages this agent's outgoing sync link to a master agent over RabbitMQ. init builds a
 * ThinAgentSyncQueue for the configured dealer and master, connects, and checks that the master's
 * exchange exists. If it does, the message queue starts; if not, a background thread retries every
 * two minutes until masterReady is set. sendDeviceData and sendAgentData wrap printer data in
 * ThinAgentSyncData and refuse to send before masterReady is true. That thread writes masterReady
 * while senders read it. closeConnection does the teardown, and nofinalize lets reinit rebuild
 * everything without a Dispose call closing it meanwhile.
 */
using RabbitMQ.Client;
using System;
using System.Threading;
using DravoTia.configuration;
using LansaDex.logging;

namespace DravoTia.thinagent
{
    class AmqManager: IDisposable
    {
        string agentId;
        string dealerNo;
        string masterAgentId;

        /// <summary>
        /// Second AmqConnection, used only for the data consumer; it shares the static connection
        /// with outQueue but holds its own channel.
        /// </summary>
        AmqConnection thinConnection = null;

        AmqConfig config;

        string thinAgentDataQueueName = "";
        ThinAgentSyncQueue outQueue;
        
        /// <summary>
        /// Set once the master's exchange has been found; written by init and the master-check
        /// thread, read by the senders and the retry loop.
        /// </summary>
        protected Boolean masterReady = false;
        protected Boolean initThinAgent = true;

        /// <summary>
        /// True only while reinit runs; Dispose then clears it instead of closing.
        /// </summary>
        Boolean nofinalize = false;

        private Thread masterCheckThread;

        private ILogger logger;
        /// <summary>
        /// Picks between the consumer setup (slave queue plus data consumer) and simply starting
        /// outQueue's message queue once the master is ready.
        /// </summary>
        Boolean useBidi = false;

        public AmqManager(ILogger logger) 
        {
            this.logger = logger;
        }

        /// <summary>
        /// dealerNo and masterAgentId come from ServiceConfig.syncConfig, not from the arguments;
        /// if either is empty, an exception is thrown and nothing is connected.
        /// </summary>
        public void init(string agentId, AmqConfig config) 
        {
            this.agentId = agentId;
            dealerNo = ServiceConfig.syncConfig.DealerNo;
            masterAgentId = ServiceConfig.syncConfig.MasterAgentId;
            this.config = config;
        
            if (initThinAgent)
            {
                if (!string.IsNullOrEmpty(dealerNo) && !string.IsNullOrEmpty(masterAgentId))
                {
                    // Tracks whether this call opened the shared connection, so it can close it
                    // again when the master is not ready and nothing should be held open while
                    // waiting.
                    Boolean disconnectOnExit = false;

                    // A previous queue is shut first; its channel is closed before disconnect
                    // because disconnect only closes once channelCount is zero.
                    if (outQueue != null)
                    {
                        outQueue.closeChannel();
                        outQueue.disconnect();
                        outQueue = null;
                    }

                    outQueue = new ThinAgentSyncQueue(dealerNo, masterAgentId, agentId, logger);
                    try
                    {
                        if (!outQueue.isConnected())
                        {
                            outQueue.connect(config, agentId, "LocalAgent", dealerNo, ServiceConfig.serviceVersion);
                            disconnectOnExit = true;
                        }
                        if (!outQueue.isChannelOpen())
                        {
                            outQueue.openChannel();
                        }
                    }
                    catch (Exception)
                    {
                        // A connect failure is only logged; the exchange check below then throws
                        // as well, so control falls through to the master-check thread.
                        logger.LogWarn("Unable to Connect to RabbitMQ Server: " + config.HostName, 220);
                    }

                    try
                    {
                        // Passive declare of the master's exchange, which throws while the master
                        // has not created it.
                        outQueue.exchangeExists(outQueue.getExchangeName());
                        masterReady = true;
                    }
                    catch (Exception)
                    {
                        masterReady = false;
                        logger.LogWarn("Exchange of master Agent not present. Waiting for Master: " + masterAgentId + " to get ready", 220);
                        // The thread sleeps two minutes before its first try, so the disconnect
                        // below runs well before it reconnects.
                        startMasterCheck();
                    }
                    if (masterReady)
                    {
                        if (useBidi)
                        {
                            initThinAgentSlaveQueue();
                            initThinAgentDataConsumer();
                        } 
                        else
                        {
                            outQueue.startMessageQueue();
                        }
                        // Keeps the connection open because the started queue uses it.
                        disconnectOnExit = false;
                    }
                    try 
                    {
                        if (disconnectOnExit) 
                        {
                            outQueue.closeChannel();
                            outQueue.disconnect();
                        }
                    } catch(Exception) {}
                }
                else 
                {
                    throw new Exception("DealerNo or MasterAgentId not set. Unable to initialize ThinAgent Sync handling");
                }
            }
        }

        /// <summary>
        /// A null config reuses the one from the last init; nofinalize is raised around the close
        /// and re-init so that a Dispose arriving meanwhile does not close the new setup.
        /// </summary>
        public void reinit(AmqConfig config) 
        {
            AmqConfig amqConfig = config;
            if (config == null) 
            {
                amqConfig = this.config;
            }

            nofinalize = true;

            closeConnection();
            init(agentId, amqConfig);
            nofinalize = false;
        }

        public void startMasterCheck()
        {
            masterCheckThread = new Thread(masterCheckThreadFunc);
            masterCheckThread.IsBackground = true;
            masterCheckThread.Start();
        }

        /// <summary>
        /// Loops until masterReady is true, waiting 120000 ms (two minutes) before each attempt;
        /// every attempt reconnects if needed, reopens the channel that a failed passive declare
        /// closes, and checks the exchange again.
        /// </summary>
        private void masterCheckThreadFunc()
        {
            // Declared outside the loop: set when an attempt opened the connection and cleared
            // once the master is ready; if it is still set at the end of an attempt, the
            // connection is closed until the next one.
            Boolean disconnectOnExit = false;
            while (!masterReady)
            {
                Thread.Sleep(120000);
                try
                {
                    if (!outQueue.isConnected())
                    {
                        outQueue.connect(config, agentId, "LocalAgent", dealerNo, ServiceConfig.serviceVersion);
                        disconnectOnExit = true;
                    }
                    if (!outQueue.isChannelOpen())
                    {
                        outQueue.openChannel();
                    }
                }
                catch (Exception)
                {
                    logger.LogWarn("Unable to Connect to RabbitMQ Server: " + config.HostName, 220);
                }
                try
                {
                    outQueue.exchangeExists(outQueue.getExchangeName());
                    masterReady = true;
                }
                catch (Exception)
                {
                    logger.LogWarn("Exchange of master Agent not present. Waiting for Master: " + masterAgentId + " to get ready", 221);
                }
                if (masterReady)
                {
                    // Errors while starting the queue are only logged; masterReady stays true, so
                    // the loop still ends and no further attempts follow.
                    try
                    {
                        logger.LogInfo("Exchange of master Agent : " + masterAgentId + " is ready. Initializing outQueue.", 220);
                        if (useBidi)
                        {
                            initThinAgentSlaveQueue();
                            initThinAgentDataConsumer();
                        } else
                        {
                            outQueue.startMessageQueue();
                        }
                        disconnectOnExit = false;
                    } 
                    catch (Exception ex)
                    {
                        logger.LogError(ex.Message, ex);
                    }
                }
                try
                {
                    if (disconnectOnExit)
                    {
                        outQueue.closeChannel();
                        outQueue.disconnect();
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Opens a separate channel and registers an AmqDeviceDataConsumer on the slave queue named
        /// for this agent; connect returns at once when the shared connection is already open, so
        /// usually only a new channel is created.
        /// </summary>
        protected void initThinAgentDataConsumer() 
        {
            if (!string.IsNullOrEmpty(dealerNo) && !string.IsNullOrEmpty(masterAgentId))
            {
                thinAgentDataQueueName = outQueue.getSlaveQueueName(agentId);

                if (thinConnection == null)
                {
                    thinConnection = new AmqConnection();
                    if (!thinConnection.isConnected())
                    {
                        thinConnection.connect(config, agentId, "LocalAgent", dealerNo, ServiceConfig.serviceVersion);
                    }
                }
                if (!thinConnection.isChannelOpen())
                {
                    thinConnection.openChannel();
                }

                // autoAck is false, matching the consumer's explicit BasicAck and BasicNack;
                // agentId is the consumer tag, and noLocal and exclusive are off.
                thinConnection.getChannel().BasicConsume(thinAgentDataQueueName, false, agentId, false, false, null,
                    new AmqDeviceDataConsumer(thinConnection.getChannel(), agentId, dealerNo, thinConnection.getChannel().ChannelNumber));
                logger.LogInfo("Rabbit MQ ThinAgent data consumer initialized", 222);
            }
            else
            {
                throw new Exception("DealerNo or MasterAgentId not set. Unable to initialize ThinAgent data consumers");
            }
        }

        /// <summary>
        /// Sets up this agent's slave queue on outQueue and starts its message queue. Unlike the
        /// connect step, setupSlaveThinAgentAmq and startMessageQueue are not wrapped in a try, so
        /// their exceptions reach the caller: init passes them on and the master-check thread logs
        /// them.
        /// </summary>
        protected void initThinAgentSlaveQueue()
        {
            Boolean disconnectOnExit = false;
            if (!string.IsNullOrEmpty(dealerNo) && !string.IsNullOrEmpty(masterAgentId))
            {
                try
                {
                    if (!outQueue.isConnected())
                    {
                        outQueue.connect(config, agentId, "LocalAgent", dealerNo, ServiceConfig.serviceVersion);
                        disconnectOnExit = true;
                    }
                    if (!outQueue.isChannelOpen())
                    {
                        outQueue.openChannel();
                    }
                }
                catch (Exception)
                {
                    logger.LogWarn("Unable to Connect to RabbitMQ Server: " + config.HostName, 220);
                }
                outQueue.setupSlaveThinAgentAmq(agentId);
                outQueue.startMessageQueue();
                try
                {
                    if (disconnectOnExit)
                    {
                        outQueue.closeChannel();
                        outQueue.disconnect();
                    }
                }
                catch (Exception) { }
                logger.LogInfo("Rabbit MQ ThinAgent data queue initialized",220);
            }
            else
            {
                throw new Exception("DealerNo or MasterAgentId not set. Unable to initialize ThinAgent data Queue");
            }
        }

        /// <summary>
        /// Stops the retry thread, then closes the channels of outQueue and thinConnection before
        /// each disconnect; the shared connection is closed by whichever disconnect finds
        /// channelCount at zero.
        /// </summary>
        public void closeConnection()
        {
            if (masterCheckThread != null)
            {
                masterCheckThread.Abort();
                masterCheckThread = null;
            }
            if (outQueue != null)
            {
                outQueue.stopMessageQueue();
                outQueue.closeChannel();
                outQueue.disconnect();
            }
            if (thinConnection != null)
            {
                thinConnection.closeChannel();
                thinConnection.disconnect();
            }
        }

        public void Dispose()
        {
            if (nofinalize)
            {
                nofinalize = false;
            } else
            {
                closeConnection();
            }
        }

        /// <summary>
        /// Overwrites the routing fields of the caller's object: masterAgentId and targetAgentId
        /// both become the configured master, along with this agent's id and dealer number. It logs
        /// and throws when the queue was never set up or the master is not ready.
        /// </summary>
        public void sendDeviceData(ThinAgentSyncData deviceData)
        {
            if (outQueue == null)
            {
                logger.LogWarn("Outgoing Queue not initialized. Skipping Sync of device data (DealerNo or MasterAgentId not set?)", 220);
                logger.LogWarn("Outgoing Queue not initialized. Skipping Sync of device data (DealerNo or MasterAgentId not set?)", 220);
                throw new Exception("Outgoing Queue not initialized. Skipping Sync of device data (DealerNo or MasterAgentId not set?)");
            }
            if (!masterReady)
            {
                logger.LogWarn("Exchange of master Agent: " + masterAgentId + " not present. Syncdata not send!", 220);
                logger.LogWarn("Exchange of master Agent: " + masterAgentId + " not present. Syncdata not send!", 220);
                throw new Exception("Exchange of master Agent: " + masterAgentId + " not present. Syncdata not send!");
            }
            deviceData.masterAgentId = this.masterAgentId;

            deviceData.targetAgentId = this.masterAgentId;
            deviceData.agentId = agentId;
            deviceData.dealerNo = dealerNo;

            outQueue.sendMessage(deviceData);
        }

        /// <summary>
        /// Builds one message for a single printer and changes the printer's own deviceType to
        /// SCPushLocalAgent before attaching it; any failure is logged and rethrown, so the method
        /// either returns true or throws.
        /// </summary>
        public Boolean sendDeviceData(DravoTia.printer.USBPrinter device)
        {
            ThinAgentSyncData deviceData;
            DateTime syncTimeStamp = DateTime.Now;
            ThinAgentClient client = createClientData();
            try
            {
                deviceData = new ThinAgentSyncData();
                deviceData.thinAgentClient = client;
                deviceData.deviceId = device.deviceInstanceID;
                deviceData.syncTimestamp = syncTimeStamp;
                deviceData.deviceSerial = device.serialNo;
                device.deviceType = (int)structs.DeviceTypes.SCPushLocalAgent;
                deviceData.localAgentDeviceData = device;
                deviceData.agentLocation = ServiceConfig.location;
                sendDeviceData(deviceData);
            }
            catch (Exception e)
            {
                logger.LogError("Failed to build syncdata for device: " + device.deviceInstanceID,null,220);
                throw e;
            }
            
            return true;
        }

        public Boolean sendAgentData()
        {
            ThinAgentSyncData deviceData;
            DateTime syncTimeStamp = DateTime.Now;
            ThinAgentClient client = createClientData();

            // Sends one message per printer, all sharing one timestamp and one client record; the
            // first failure stops the loop and is rethrown, so later printers are not sent. With
            // no printers nothing is sent and true is returned.
            foreach (DravoTia.printer.USBPrinter device in server.PrinterManager.getInstance().getPrinters())
            {
                try
                {
                    deviceData = new ThinAgentSyncData();
                    deviceData.thinAgentClient = client;
                    deviceData.deviceId = device.deviceInstanceID;
                    deviceData.syncTimestamp = syncTimeStamp;
                    deviceData.deviceSerial = device.serialNo;
                    device.deviceType = (int)structs.DeviceTypes.SCPushLocalAgent;
                    deviceData.localAgentDeviceData = device;
                    deviceData.agentLocation = ServiceConfig.location;
                    sendDeviceData(deviceData);
                }
                catch (Exception e)
                {
                    logger.LogError("Failed to build syncdata for device: " + device.deviceInstanceID,null,220);
                    throw e;
                }
            }
            return true;
        }

        /// <summary>
        /// Snapshot of this agent attached to each message: the disk-space fields and
        /// unmanagedDevices are sent as 0, agentBrandName repeats serviceBrand, and managedDevices
        /// is the current printer count.
        /// </summary>
        ThinAgentClient createClientData()
        {
            return new ThinAgentClient
            {
                agentId = agentId,
                agentVersion = ServiceConfig.serviceVersion,
                agentBuild = ServiceConfig.serviceBuild,
                agentBrand = ServiceConfig.serviceBrand,
                agentBrandName = ServiceConfig.serviceBrand,
                agentName = ServiceConfig.serviceName,
                agentIP = ServiceConfig.GetLocalIPAddress(),
                agentHostname = System.Net.Dns.GetHostName(),
                agentOs = System.Runtime.InteropServices.RuntimeInformation.OSDescription,
                agentSysArch = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString(),
                locationId = ServiceConfig.location.contactId,
                agentDiskSpace = 0,
                agentDiskFreeSpace = 0,
                managedDevices = DravoTia.server.PrinterManager.getInstance().getPrinters().Count,
                unmanagedDevices = 0
            };
        }
    }
}

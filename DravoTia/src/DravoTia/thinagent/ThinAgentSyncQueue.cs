/*
 * Outbound queue that delivers ThinAgentSyncData messages between a master agent and its slave
 * agents over RabbitMQ. sendMessage enqueues a message and wakes the handler; a timer thread
 * started by startMessageQueue pulses every intervalMin minutes and starts a handler thread when
 * none is running. The handler publishes queued messages to the master's exchange, routed by
 * target agent ID, while the connection and channel are open. Remaining messages are written to
 * thinQueue.obj after each pass and reloaded by the constructor, so they survive restarts. The
 * setup and remove methods declare or drop the queues and bindings that match this naming scheme.
 */
using CM.DrateNor;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using DravoTia.server;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace DravoTia.thinagent
{
    class ThinAgentSyncQueue : AmqConnection
    {

        protected bool exchangeInitialized = false;

        private string masterAgentId;
        private string agentId;
        private LansaDex.logging.ILogger logger;

        /// <summary>
        /// Incremented before each publish, so message IDs run 1, 2, 3 within an instance and start
        /// again at 1 in a new one.
        /// </summary>
        private int messageNo = 0;

        /// <summary>
        /// Shared by sendMessage as producer and the handler thread as consumer; ConcurrentQueue
        /// lets both touch it without a lock, and loadMessageQueue replaces the instance.
        /// </summary>
        protected ConcurrentQueue<Object> messageQueue = new ConcurrentQueue<Object>();
        private readonly String masterSuffix = "_thinmaster";
        private readonly String slaveSuffix = "_thinslave";

        /// <summary>
        /// Cleared by stopMessageQueue; both thread loops check it and exit once it is false.
        /// </summary>
        private bool queueStarted = false;
        /// <summary>
        /// Passed to createQueue as the expire value for each queue declared here.
        /// </summary>
        private int expire = 72;
        private Thread queueThread;
        private Thread messageHandlerThread;
        /// <summary>
        /// Monitor object the handler waits on; sendMessage and the timer loop pulse it.
        /// </summary>
        private object queueNotify = new object();
        /// <summary>
        /// Minutes between timer wakeups: 60000 ms × 2 = 120000 ms, or two minutes.
        /// </summary>
        private int intervalMin = 2;
        /// <summary>
        /// Set while handleMessageQueue runs, so the timer thread does not start a second handler.
        /// </summary>
        private bool inHandler = false;

        /// <summary>
        /// The logger is assigned before loadMessageQueue because a failed load logs through it;
        /// the persisted queue is restored before any thread is started.
        /// </summary>
        public ThinAgentSyncQueue(string dealerNo, string masterAgentId, string agentId, LansaDex.logging.ILogger logger)
        {
            this.dealerNo = dealerNo;
            this.masterAgentId = masterAgentId;
            this.agentId = agentId;
            this.logger = logger;

            RecoveryListener = eventRecovery;
            ShutdownListener = eventConnectionShutdown;

            loadMessageQueue();
        }

        public void removeMasterExchange()
        {
            deleteExchange(getExchangeName());
        }

        /// <summary>
        /// Built from trimmed parts; for example, dealerNo "42" and masterAgentId " A1 " give
        /// "42_A1_thinmaster". getMasterQueueName returns the same string, so the master's queue
        /// shares the exchange's name.
        /// </summary>
        public String getExchangeName()
        {
            return dealerNo.Trim() + "_" + masterAgentId.Trim() + masterSuffix.Trim();
        }

        public String getRoutingKey(String targetAgentId)
        {
            return targetAgentId.Trim();
        }

        public String getMasterQueueName()
        {
            return dealerNo.Trim() + "_" + masterAgentId.Trim() + masterSuffix.Trim();
        }

        /// <summary>
        /// Slave queue names use the slave's own ID and the _thinslave suffix, for example
        /// "42_S7_thinslave", yet they bind to the master's exchange.
        /// </summary>
        public String getSlaveQueueName(String slaveAgentId)
        {
            return dealerNo.Trim() + "_" + slaveAgentId.Trim() + slaveSuffix.Trim();
        }

        /// <summary>
        /// Declares the master's own queue and binds it to the master exchange with the master ID
        /// as routing key, so messages published with that target reach it.
        /// </summary>
        public void setupMasterThinAgentAmq()
        {
            createThinAgentQueue(getExchangeName(), getRoutingKey(masterAgentId), getMasterQueueName());
        }

        public void removeMasterThinAgentAmq()
        {
            removeThinAgentQueue(getExchangeName(), getRoutingKey(masterAgentId), getMasterQueueName());
        }

        /// <summary>
        /// Same for a slave: its queue receives messages whose routing key is the slave's trimmed
        /// agent ID.
        /// </summary>
        public void setupSlaveThinAgentAmq(String slaveAgentId)
        {
            createThinAgentQueue(getExchangeName(), getRoutingKey(slaveAgentId), getSlaveQueueName(slaveAgentId));
        }

        public void removeSlaveThinAgentAmq(String slaveAgentId)
        {
            removeThinAgentQueue(getExchangeName(), getRoutingKey(slaveAgentId), getSlaveQueueName(slaveAgentId));
        }

        /// <summary>
        /// Declares the queue with the expire value and then binds it; an exception from
        /// createQueue is rethrown, so no binding is made for a queue that failed to be declared.
        /// </summary>
        private void createThinAgentQueue(String exchange, String routingKey, String queue)
        {
            bool handled = false;
            try
            {
                createQueue(queue, expire);
            }
            catch (Exception ex)
            {
                // fail if the exception we hit is not handled
                if (!handled)
                    throw ex;
            }
            createBinding(exchange, routingKey, queue);
        }

        private void removeThinAgentQueue(String exchange, String routingKey, String queue)
        {
            removeBinding(exchange, routingKey, queue);
            deleteQueue(queue);
        }

        /// <summary>
        /// Registers every type in ThinAgentSyncData's assembly that is ThinAgentSyncData or
        /// derives from it as a known type, so the object[] can carry subclasses; save and load
        /// both use this method, so they agree on the type set.
        /// </summary>
        private static DataContractSerializer createQueueSerializer()
        {
            List<Type> knownTypes = new List<Type>();
            foreach (Type type in typeof(ThinAgentSyncData).Assembly.GetTypes())
            {
                if (typeof(ThinAgentSyncData).IsAssignableFrom(type))
                    knownTypes.Add(type);
            }
            return new DataContractSerializer(typeof(object[]), knownTypes);
        }

        /// <summary>
        /// Writes a snapshot of the pending messages, replacing any previous file; errors are
        /// logged and the in-memory queue is left unchanged.
        /// </summary>
        public void saveMessageQueue()
        {
            try
            {
                using Stream stream = File.Open(ServiceConfig.printerDataPath + "/thinQueue.obj", FileMode.Create);
                DataContractSerializer serializer = createQueueSerializer();

                serializer.WriteObject(stream, messageQueue.ToArray());
                stream.Close();
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to Save Message Queue", ex, LogCategory.REMOTEREQUEST);
            }
        }

        /// <summary>
        /// A missing or unreadable file yields an empty queue, so the agent starts with no pending
        /// messages instead of failing.
        /// </summary>
        public void loadMessageQueue()
        {
            if (File.Exists(ServiceConfig.printerDataPath + "/thinQueue.obj"))
            {
                try
                {
                    using Stream stream = File.Open(ServiceConfig.printerDataPath + "/thinQueue.obj", FileMode.Open);
                    DataContractSerializer serializer = createQueueSerializer();

                    object[] messages = (object[])serializer.ReadObject(stream);
                    // Replaces the queue object instead of adding to it, so anything enqueued
                    // before this call is discarded.
                    messageQueue = new ConcurrentQueue<Object>(messages);
                    stream.Close();
                }
                catch (Exception ex)
                {
                    logger.LogError("Failed to Load Message Queue", ex, LogCategory.REMOTEREQUEST);
                    messageQueue = new ConcurrentQueue<Object>();
                }
            }
            else
            {
                messageQueue = new ConcurrentQueue<Object>();
            }
        }

        public bool isExchangeInitialized()
        {
            return exchangeInitialized;
        }

        public bool isQueueStarted()
        {
            return queueStarted;
        }

        public void setQueueStarted(bool queueStarted)
        {
            this.queueStarted = queueStarted;
        }

        public void messageHandlerThreadFunc()
        {
            Thread.CurrentThread.Name = "AMQ MessageHandler";
            this.handleMessageQueue();
            return;
        }

        /// <summary>
        /// Runs until queueStarted is false: it starts a handler thread if none is running, pulses
        /// queueNotify so a waiting handler rechecks the queue, then sleeps intervalMin minutes.
        /// This periodic pulse is what retries messages left behind by a failed send or a dropped
        /// connection.
        /// </summary>
        public void messageQueueThreadFunc()
        {
            Thread.CurrentThread.Name = "AMQ Message Queue Timer";
            while (this.queueStarted)
            {
                if (!inHandler)
                {
                    messageHandlerThread = new Thread(new ThreadStart(messageHandlerThreadFunc));
                    messageHandlerThread.Start();
                }

                lock (queueNotify)
                {
                    Monitor.PulseAll(queueNotify);
                }

                Thread.Sleep((60000 * intervalMin));
            }
        }

        /// <summary>
        /// Drains the queue in passes; queuePointer counts messages put back during the current
        /// pass, and the inner loop stops when the count minus the pointer reaches zero, so a
        /// failed message is not retried until the next pulse.
        /// </summary>
        public void handleMessageQueue()
        {
            try
            {
                inHandler = true;

                Int32 queuePointer = 0;


                while (this.queueStarted)
                {
                    lock (queueNotify)
                    {
                        // Waits only when every queued message was already tried this pass; a
                        // pulse from sendMessage or the timer ends the wait.
                        if ((messageQueue.Count - queuePointer) <= 0)
                        {
                            System.Threading.Monitor.Wait(queueNotify);
                        }
                    }

                    if (messageQueue.Count > 0)
                    {
                        queuePointer = 0;

                        // Example: with A, B, C queued, A is sent (count 2); B fails and is put
                        // back behind C (count 2, pointer 1); C is sent (count 1). Then 1 - 1 = 0
                        // ends the pass with only B left.
                        while (messageQueue.Count - queuePointer > 0)
                        {
                            if (this.isConnected() && this.isChannelOpen())
                            {
                                object message = null;
                                if (messageQueue.TryDequeue(out message) && message.GetType().IsAssignableFrom(typeof(ThinAgentSyncData)))
                                {
                                    ThinAgentSyncData seriaObj = (ThinAgentSyncData)message;

                                    IDictionary<string, object> headerMap = new Dictionary<string, object>();
                                    headerMap.Add("sourceAgentId", agentId);

                                    headerMap.Add("targetAgentId", seriaObj.targetAgentId);
                                    headerMap.Add("deviceId", seriaObj.deviceId);
                                    headerMap.Add("deviceSerial", seriaObj.deviceSerial);
                                    try
                                    {
                                        IBasicProperties props = channel.CreateBasicProperties();
                                        props.ContentType = "text/xml";
                                        // DeliveryMode 2 marks the message persistent; Expiration
                                        // gives the broker a per-message time-to-live taken from
                                        // the data object.
                                        props.DeliveryMode = 2;
                                        props.Priority = 1;
                                        props.Headers = headerMap;
                                        props.Type = seriaObj.GetType().Name;
                                        props.AppId = "LocalAgent";
                                        props.Expiration = seriaObj.expiration.ToString();
                                        props.MessageId = (++messageNo).ToString();

                                        // Publishes to the master exchange with the target agent
                                        // ID as routing key, which reaches the queue bound under
                                        // that ID by setupMasterThinAgentAmq or
                                        // setupSlaveThinAgentAmq.
                                        channel.BasicPublish(this.getExchangeName(), seriaObj.targetAgentId, props, Encoding.UTF8.GetBytes(seriaObj.ToXML()));
                                        if (String.IsNullOrEmpty(seriaObj.deviceId))
                                        {
                                            logger.LogInfo("Sending ThinAgent data package to agent: " + seriaObj.targetAgentId, LogCategory.REMOTEREQUEST);
                                        }
                                        else
                                        {
                                            logger.LogInfo("Sending device data for device: " + seriaObj.deviceId + " to agent: " + seriaObj.targetAgentId, LogCategory.REMOTEREQUEST);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.LogError(ex.Message, ex);
                                        // A failed publish puts the message back at the tail and
                                        // counts it in queuePointer so this pass moves on to the
                                        // other messages.
                                        messageQueue.Enqueue(message);
                                        queuePointer++;
                                    }
                                }
                            }
                            else
                            {
                                logger.LogWarn("Connection down. Cannot deliver any messages", LogCategory.REMOTEREQUEST);
                                // Setting the pointer to the full count makes the outer wait block
                                // until the next pulse instead of looping while the link is down.
                                queuePointer = messageQueue.Count;
                                break;
                            }
                        }
                        // Persists whatever remains after each pass, including messages put back
                        // after failures.
                        saveMessageQueue();

                    }
                }
                return;
            }
            catch (Exception ex)
            {
                logger.LogError(ex.Message, ex);
            }
            finally
            {
                inHandler = false;
            }
        }

        /// <summary>
        /// Starts only once; queueStarted is set before the thread starts so its loop does not exit
        /// at once.
        /// </summary>
        public void startMessageQueue()
        {
            if (!isQueueStarted())
            {
                queueThread = new Thread(new ThreadStart(messageQueueThreadFunc));
                setQueueStarted(true);
                queueThread.Start();
                logger.LogInfo("ThinAgent OutQueue handling started", LogCategory.REMOTEREQUEST);
            }
        }

        /// <summary>
        /// Clears queueStarted first so the loops would end on their own, then aborts both threads
        /// and drops the references.
        /// </summary>
        public void stopMessageQueue()
        {
            if (isQueueStarted())
            {
                setQueueStarted(false);

                if (queueThread != null)
                    queueThread.Abort();

                queueThread = null;

                if (messageHandlerThread != null)
                    messageHandlerThread.Abort();

                messageHandlerThread = null;

                logger.LogInfo("ThinAgent OutQueue handling stopped", LogCategory.REMOTEREQUEST);
            }
        }

        /// <summary>
        /// Enqueues the message and pulses queueNotify so a waiting handler runs at once instead of
        /// after the next timer tick; the message reaches disk only at the end of a handler pass.
        /// </summary>
        public void sendMessage(ThinAgentSyncData deviceData)
        {
            messageQueue.Enqueue(deviceData);

            lock (queueNotify)
            {
                Monitor.PulseAll(queueNotify);
            }
        }

        /// <summary>
        /// Logs channel recovery with its channel number, and connection recovery as a warning;
        /// other senders are ignored.
        /// </summary>
        private void eventRecovery(Object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (sender is IModel)
                {
                    int id = ((IModel)sender).ChannelNumber;
                    logger.LogInfo("A RabbitMQ consumer channel was recovered. Channel #" + id, LogCategory.SYNC);
                }
                else if (sender is IConnection)
                {
                    logger.LogWarn("The connection to the RabbitMQ Sync server got recovered.", LogCategory.SYNC);
                }
            }
        }

        /// <summary>
        /// Only an application-initiated shutdown stops the message queue; channel shutdowns and
        /// other connection losses are only logged, and queued messages stay in place.
        /// </summary>
        private void eventConnectionShutdown(Object sender, ShutdownEventArgs e)
        {
            if (e.Initiator == ShutdownInitiator.Application)
            {
                logger.LogInfo("The connection to the RabbitMQ Sync server was shut down.", LogCategory.SYNC);
                stopMessageQueue();
            }
            else if (sender is IModel)
            {
                int id = ((IModel)sender).ChannelNumber;
                logger.LogWarn("A RabbitMQ consumer channel was shut down. Channel #" + id, LogCategory.SYNC);
            }
            else
            {
                logger.LogWarn("The connection to the RabbitMQ Sync server got interrupted.", LogCategory.SYNC);
            }
        }
    }
}

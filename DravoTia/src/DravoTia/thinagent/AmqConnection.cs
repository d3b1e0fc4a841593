/*
 * Keeps one RabbitMQ connection that every instance shares through static fields (connection,
 * factory, channelCount and the two listeners), while each instance owns a single channel. The
 * usual order is connect, then openChannel, then the declare, bind and cancel methods, which all
 * act on that channel. On teardown, call closeChannel before disconnect, because disconnect closes
 * the shared connection only once no counted channel is left. The factory is configured once, on
 * the first connect, with automatic recovery and an optional SSL fallback port.
 */
using RabbitMQ.Client;
using DravoTia.configuration;
using System.Collections.Generic;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace DravoTia.thinagent
{
    class AmqConnection
    {
        /// <summary>
        /// Static, so every AmqConnection instance, subclasses included, uses the same broker
        /// connection; an instance that connects later finds it open and reuses it.
        /// </summary>
        protected static IConnection connection = null;
        /// <summary>
        /// Counts channels opened by createChannel across all instances and is lowered by
        /// closeChannel; disconnect closes the connection only at zero or below. Example: two
        /// instances each open a channel (2), one closes (1) and its disconnect does nothing, the
        /// other closes (0) and its disconnect closes the connection.
        /// </summary>
        protected static int channelCount = 0;
        /// <summary>
        /// Per-instance channel; the declare, bind and cancel methods below all act on it, so
        /// openChannel must have run first.
        /// </summary>
        protected IModel channel;
        /// <summary>
        /// Built and configured only while null, on the first connect; later calls with another
        /// config keep the host, credentials and ports set then.
        /// </summary>
        protected static ConnectionFactory factory;
        protected AmqConfig config;
        protected string dealerNo;
        protected string clientId;
        protected string clientType;
        protected string version;
        protected IDictionary<string, Object> clientProperties;

        /// <summary>
        /// The property is per instance but the field is static, so a listener set through any
        /// instance applies to every later connect and openChannel; it must be set before those
        /// calls to be attached.
        /// </summary>
        static EventHandler<ShutdownEventArgs> shutdownListener;
        public EventHandler<ShutdownEventArgs> ShutdownListener
        { get { return shutdownListener; } set { shutdownListener = value; } }

        static EventHandler<EventArgs> recoveryListener;
        public EventHandler<EventArgs> RecoveryListener
        { get { return recoveryListener; } set { recoveryListener = value; } }

        /// <summary>
        /// Returns true whenever it completes; failures surface as exceptions, not as false. A null
        /// config keeps the previously stored this.config.
        /// </summary>
        public bool connect(AmqConfig config, string clientId, string clientType, string dealerNo, string version) 
        {
            if (config != null) 
            {
                this.config = config;
            }
            this.dealerNo = dealerNo;
            this.clientId = clientId;
            this.clientType = clientType;
            this.version = version;
            if (factory == null) 
            {
                factory = new ConnectionFactory();
                factory.UserName = config.UserName;
                factory.Password = config.Password;
                factory.VirtualHost = config.VirtualHost;
                factory.HostName = config.HostName;
                // Automatic recovery makes the client retry every 20 seconds after a network
                // failure and redeclare topology; it is also what lets the connection be cast to
                // IAutorecoveringConnection below.
                factory.TopologyRecoveryEnabled = true;
                factory.AutomaticRecoveryEnabled = true;
                factory.NetworkRecoveryInterval = TimeSpan.FromSeconds(20);

                // use ssl ?
                if (!config.UseSSL)
                {
                    factory.Port = config.PortNumber;
                }
                else
                {
                    factory.Port = config.PortNumberSSL;
                    factory.Ssl.Enabled = true;
                }

                // These properties are sent to the broker when connecting; Add throws on a
                // duplicate key, which this block avoids because it only runs while factory is
                // null.
                IDictionary<string, Object> clientProperties = factory.ClientProperties;
                clientProperties.Add("clientId", clientId);
                clientProperties.Add("clientType", clientType);
                clientProperties.Add("dealerNo", dealerNo);
                clientProperties["information"] = "LansaDex "+clientType;
                clientProperties["product"] = "LansaDex";
                clientProperties["copyright"] = "Copyright (c) 2014-2023 Sample Vendor Ltd";
                clientProperties["version"] = version;
                factory.ClientProperties = clientProperties;
                // Expected server name when the broker's TLS certificate is checked.
                factory.Ssl.ServerName = config.HostName;
            }

            // Reuses the shared connection when it is already open; on this path the listeners are
            // not attached again.
            if (isConnected())
            {
                return true;
            }

            try
            {
                // Name the broker shows for this connection: a fixed prefix, the client type, the
                // version, then dealerNo_clientId.
                factory.ClientProvidedName = "LansaDex "+clientType+" Version: "+version+" - " + dealerNo + "_" + clientId;
                ServicePointManager.ServerCertificateValidationCallback += ValidateCertificate;
                connection = factory.CreateConnection();
            }
            catch (Exception e)
            {
                // With SSL on, any failure leads to one retry on PortNumberSSLFallback; since the
                // factory is shared, that port stays set for later connects, and a failed retry
                // propagates to the caller. Without SSL the exception is rethrown.
                if (this.config.UseSSL)
                {
                    // maybe the upgraded port has not been configured, so I will try again on the default ssl port
                    factory.Port = this.config.PortNumberSSLFallback;
                    connection = factory.CreateConnection();
                }
                else
                {
                    throw e;
                }
            }

            // Listeners are attached to the connection only here, right after a new connection was
            // created.
            if (ShutdownListener != null)
            {
                connection.ConnectionShutdown += ShutdownListener;
            }
            if (RecoveryListener != null) {
                ((IAutorecoveringConnection)connection).RecoverySucceeded += RecoveryListener;
            }

            return true;
        }

        /// <summary>
        /// Opens a channel on the shared connection, so connect must have succeeded first; each
        /// channel adds one to channelCount and receives the recovery and shutdown listeners.
        /// </summary>
        protected IModel createChannel() 
        {
            channel = connection.CreateModel();
            if (channel != null)
            {
                channelCount++;
                if (RecoveryListener != null)
                {
                    ((IRecoverable)channel).Recovery += RecoveryListener;
                }
                if (ShutdownListener != null)
                {
                    channel.ModelShutdown += ShutdownListener;
                }
            }
            return channel;
        }

        /// <summary>
        /// Leaves the connection open while any instance still counts a channel, so callers close
        /// their own channel first to let the count reach zero.
        /// </summary>
        public void disconnect() 
        {
            if (connection != null && channelCount <= 0) 
            {
                if (connection.IsOpen) {
                    connection.Close();
                }
                channelCount = 0;
                connection = null;
            }
        }

        public Boolean isConnected() 
        {
            return ((connection != null) && (connection.IsOpen));
        }

        public Boolean isChannelOpen()
        {
            return ((channel != null) && (channel.IsOpen));
        }

        public void channelCancel(string id) 
        {
            if ((channel != null) && (channel.IsOpen)) 
            {
                channel.BasicCancel(id);
            }
        }

        public IModel getChannel() 
        {
            return channel;
        }

        public void openChannel() 
        {
            channel = createChannel();
        }

        /// <summary>
        /// Decrements channelCount even when the broker already closed the channel, keeping the
        /// count matched with createChannel.
        /// </summary>
        public void closeChannel() 
        {
            if (channel != null) 
            {
                if (channel.IsOpen) {
                    channel.Close();
                }
                channelCount--;
            }
            channel = null;
        }

        public IConnection getConnection() 
        {
            return connection;
        }

        /// <summary>
        /// x-expires is in milliseconds, 3600000 per hour: 24 hours gives 86,400,000. Hours above
        /// 596 exceed the int range of the product. Declares a durable, non-auto-delete direct
        /// exchange.
        /// </summary>
        public void createExchange(string exchange, int expireHours)
        {
            IDictionary<string, Object> exchangeArgs = new Dictionary<string, Object>();
            exchangeArgs.Add("x-expires", 3600000 * expireHours);
            channel.ExchangeDeclare(exchange, ExchangeType.Direct, true, false, exchangeArgs);
        }

        public void createExchange(string exchange, Boolean durable, Boolean autoDelete, int expireHours) 
        {
            IDictionary<string, Object> exchangeArgs = new Dictionary<string, Object>();
            exchangeArgs.Add("x-expires", 3600000 * expireHours);
            channel.ExchangeDeclare(exchange, ExchangeType.Direct, durable, autoDelete, exchangeArgs);
        }

        /// <summary>
        /// A passive declare throws when the exchange is missing, and in AMQP that error also
        /// closes the channel, so callers reopen it before checking again.
        /// </summary>
        public void exchangeExists(string exchange) 
        {
            channel.ExchangeDeclarePassive(exchange);
        }

        /// <summary>
        /// ifUnused is false, so the exchange is deleted even while bindings exist.
        /// </summary>
        public void deleteExchange(string exchange)
        {
            channel.ExchangeDelete(exchange, false);
        }

        /// <summary>
        /// Durable, non-exclusive, non-auto-delete queue; with x-expires the broker deletes the
        /// queue once it has been unused for that many hours.
        /// </summary>
        public QueueDeclareOk createQueue(string queue, int expireHours) 
        {
            IDictionary<string, Object> queueArgs = new Dictionary<string, Object>();
            queueArgs.Add("x-expires", 3600000 * expireHours);
            return channel.QueueDeclare(queue, true, false, false, queueArgs);
        }

        public QueueDeclareOk createQueue(string queue, Boolean durable, Boolean autoDelete, int expireHours) 
        {
            IDictionary<string, Object> queueArgs = new Dictionary<string, Object>();
            queueArgs.Add("x-expires", 3600000 * expireHours);
            return channel.QueueDeclare(queue, durable, false, autoDelete, queueArgs);
        }

        /// <summary>
        /// Deletes the queue regardless of consumers or pending messages.
        /// </summary>
        public void deleteQueue(string queue)
        {
            channel.QueueDelete(queue, false, false);
        }

        /// <summary>
        /// Throws and closes the channel when the queue is missing; otherwise the result carries
        /// its message and consumer counts.
        /// </summary>
        public QueueDeclareOk queueExists(string queue)
        {
            return channel.QueueDeclarePassive(queue);
        }

        public void removeBinding(string exchange, string routingKey, string queue) 
        {
            channel.QueueUnbind(queue, exchange, routingKey, null);
        }

        public void createBinding(string exchange, string routingKey, string queue) 
        {
            channel.QueueBind(queue, exchange, routingKey, null);
        }
        /// <summary>
        /// Accepts a server certificate only when no SSL policy errors were reported; connect
        /// registers it on ServicePointManager.
        /// </summary>
        private static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
    }
}

/*
 * Consumes queue messages with manual acknowledgement and turns each UTF-8 XML body into
 * ThinAgentSyncData. A message is handled only when its AMQP type property names this consumer's
 * runtime class. It is then acked or negatively acked depending on handleDelivery.
 */
using RabbitMQ.Client;
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace DravoTia.thinagent
{
    class AmqDeviceDataConsumer : DefaultBasicConsumer
    {
        protected IModel channel;
        protected string agentId;
        protected string dealerNo;
        protected int channelNo;
        public AmqDeviceDataConsumer(IModel channel, string agentId, string dealerNo, int channelNo) : base(channel)
        {
            this.channel = channel;
            this.agentId = agentId;
            this.channelNo = channelNo;
            this.dealerNo = dealerNo;
        }

        public override void HandleBasicDeliver(string consumerTag, ulong deliveryTag, bool redelivered, string exchange, string routingKey, IBasicProperties properties, ReadOnlyMemory<byte> body)
        {
            // GetType() returns the runtime class, so a subclass expects its own name in
            // properties.Type; a null or different type is rejected.
            if (this.GetType().Name.Equals(properties.Type))
            {
                ThinAgentSyncData message = this.FromXML(body);
                if (handleDelivery(properties, message))
                {
                    channel.BasicAck(deliveryTag, false);
                }
                else 
                {
                    // requeue is false, so a rejected message is not redelivered to this queue. If
                    // FromXML throws, neither an ack nor a nack is sent.
                    channel.BasicNack(deliveryTag, false, false);
                }
            }
            else
            {
                channel.BasicNack(deliveryTag, false, false);
            }
        }

        public bool handleDelivery(IBasicProperties properties, ThinAgentSyncData message) 
        {
            return true;
        }

        public override void HandleModelShutdown(object model, ShutdownEventArgs reason)
        {
            base.HandleModelShutdown(model, reason);
        }

        private ThinAgentSyncData FromXML(ReadOnlyMemory<byte> body)
        {
            using (TextReader sr = new StringReader(Encoding.UTF8.GetString(body.ToArray())))
            {
                XmlSerializer ser = new XmlSerializer(typeof(ThinAgentSyncData));
                return (ThinAgentSyncData)ser.Deserialize(sr);
            }
        }
    }
}

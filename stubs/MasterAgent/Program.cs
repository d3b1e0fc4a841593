/*
 * Stand-in for the master agent that thin agents sync to through RabbitMQ.
 * Usage: mono MasterAgent.exe <dealerNo> <masterAgentId> <folder> [host] [port] [user] [password]
 *        (defaults: service.example, 5671 with TLS, the agent's built-in broker user)
 * Declares the master exchange and queue "<dealerNo>_<masterAgentId>_thinmaster" (direct, durable,
 * x-expires 72 h, as the agent's AmqConnection declares them) bound with the routing key
 * <masterAgentId>, then stores each message body as <folder>/msg-<n>.xml and prints a line each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: MasterAgent.exe <dealerNo> <masterAgentId> <folder> [host] [port] [user] [password]");
            Environment.Exit(2);
        }
        string name = args[0].Trim() + "_" + args[1].Trim() + "_thinmaster";
        string folder = args[2];
        Directory.CreateDirectory(folder);

        ConnectionFactory factory = new ConnectionFactory
        {
            HostName = args.Length > 3 ? args[3] : "service.example",
            Port = args.Length > 4 ? int.Parse(args[4]) : 5671,
            UserName = args.Length > 5 ? args[5] : "<AMQ_USERNAME>",
            Password = args.Length > 6 ? args[6] : "<AMQ_PASSWORD>",
            VirtualHost = "/"
        };
        if (factory.Port != 5672)
        {
            factory.Ssl.Enabled = true;
            factory.Ssl.ServerName = factory.HostName;
        }

        IConnection connection = factory.CreateConnection("MasterAgent stand-in " + name);
        IModel channel = connection.CreateModel();
        IDictionary<string, object> expires = new Dictionary<string, object> { { "x-expires", 3600000 * 72 } };
        channel.ExchangeDeclare(name, ExchangeType.Direct, true, false, expires);
        channel.QueueDeclare(name, true, false, false, expires);
        channel.QueueBind(name, name, args[1].Trim(), null);

        int count = 0;
        EventingBasicConsumer consumer = new EventingBasicConsumer(channel);
        consumer.Received += (sender, e) =>
        {
            string file = Path.Combine(folder, "msg-" + Interlocked.Increment(ref count) + ".xml");
            File.WriteAllBytes(file, e.Body.ToArray());
            object deviceId = null;
            e.BasicProperties.Headers?.TryGetValue("deviceId", out deviceId);
            Console.WriteLine("message " + e.BasicProperties.Type + " device " +
                (deviceId is byte[] b ? Encoding.UTF8.GetString(b) : deviceId) + " -> " + file + " (" + e.Body.Length + " bytes)");
            channel.BasicAck(e.DeliveryTag, false);
        };
        channel.BasicConsume(name, false, consumer);
        Console.WriteLine("consuming " + name + " on " + factory.HostName + ":" + factory.Port);
        Thread.Sleep(Timeout.Infinite);
    }
}

/*
 * Holds the message-queue connection settings. Field initializers supply the defaults that every
 * new instance starts from, as when the admin channel reinitialises the queue manager.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using DravoTia.server;

namespace DravoTia.configuration
{
    class AmqConfig
    {
        private string userName = "<AMQ_USERNAME>";
        public string UserName { get => userName; set => userName = value; }

        private string password = "<AMQ_PASSWORD>";
        public string Password { get => password; set => password = value; }

        private string hostName = "service.example";
        public string HostName { get => hostName; set => hostName = value; }

        private string virtualHost = "/";
        public string VirtualHost { get => virtualHost; set => virtualHost = value; }

        private int portNumber = 5672;
        public int PortNumber { get => portNumber; set => portNumber = value; }

        /// <summary>
        /// Separate ports are kept for plain AMQP at 5672, AMQP over TLS at 5671 and a fallback at
        /// 443, and UseSSL starts as true.
        /// </summary>
        private int portNumberSSL = 5671;
        public int PortNumberSSL { get => portNumberSSL; set => portNumberSSL = value; }

        private int portNumberSSLFallback = 443;
        public int PortNumberSSLFallback { get => portNumberSSLFallback; set => portNumberSSLFallback = value; }

        private bool useSSL = true;
        public bool UseSSL { get => useSSL; set => useSSL = value; }
    }
}

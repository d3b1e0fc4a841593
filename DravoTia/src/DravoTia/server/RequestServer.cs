/*
 * The pull channel: a master agent connects to AgentNetworkPort, sends one line naming what it
 * wants and gets it written back, then the connection closes.
 *   AGENTINFO              the agent info (AgentInfo XML)
 *   PRINTERS               the printers with their data (PrinterList, encrypted, Base64)
 *   PRINTERCONFIGS         the printer settings (PrinterConfigList XML)
 *   PRINTER <instanceId>   one printer's data (PrinterDetailInfo, encrypted, Base64)
 * Anything else is answered with a line starting "ERROR".
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DravoTia.structs;

namespace DravoTia.server
{
    /// <summary>
    /// One background thread accepts connections. Each client is handled on a thread-pool thread,
    /// so a slow client does not hold up the others.
    /// </summary>
    class RequestServer
    {
        private readonly int port;
        private TcpListener listener;
        private Thread listenerThread;

        public RequestServer(int port)
        {
            this.port = port;
        }

        public void start()
        {
            // The listener accepts connections on all local interfaces.
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            listenerThread = new Thread(acceptClients);
            listenerThread.Name = "RequestServer";
            // As a background thread, the listener does not keep the process alive on its own.
            listenerThread.IsBackground = true;
            listenerThread.Start();
            ServiceConfig.logger.LogInfo("RequestServer gestartet auf Port " + port, 300);
        }

        public void stop()
        {
            if (listener != null)
            {
                // Stopping the listener makes the blocked AcceptTcpClient throw, which ends the
                // thread. Join waits up to 5 seconds for that. A second stop call finds listener
                // null and does nothing.
                listener.Stop();
                listener = null;
                listenerThread.Join(5000);
                listenerThread = null;
                ServiceConfig.logger.LogInfo("RequestServer auf Port " + port + " beendet", 301);
            }
        }

        private void acceptClients()
        {
            // A local copy is kept because stop sets the field to null while this loop may still
            // be running.
            TcpListener current = listener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = current.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                // client is declared inside the loop, so each work item captures its own
                // connection.
                ThreadPool.QueueUserWorkItem(_ => handleClient(client));
            }
        }

        private void handleClient(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream network = client.GetStream())
                using (StreamReader reader = new StreamReader(network, Encoding.UTF8))
                using (StreamWriter writer = new StreamWriter(network, new UTF8Encoding(false)))
                {
                    // A client that sends no line within 30000 ms makes ReadLine throw. The error
                    // is logged below and only that connection is closed.
                    network.ReadTimeout = 30000;
                    // End of stream gives null, which becomes "". That empty command falls to the
                    // default error answer.
                    string request = (reader.ReadLine() ?? "").Trim();
                    // The command is the first word, in any case. For example, "printer abc 42"
                    // gives "PRINTER", and the id below is "abc 42", with the inner space kept.
                    string command = request.Split(' ')[0].ToUpperInvariant();
                    ServiceConfig.logger.LogDebug("RequestServer Anfrage von " + client.Client.RemoteEndPoint + ": " + request, 302);
                    switch (command)
                    {
                        case "AGENTINFO":
                            AgentInfo.toStream(writer);
                            break;
                        case "PRINTERS":
                            PrinterManager.getInstance().getPrinters().toStream(writer, true);
                            break;
                        case "PRINTERCONFIGS":
                            PrinterManager.getInstance().getPrinterConfigs().toStream(writer);
                            break;
                        case "PRINTER":
                            PrinterDetailInfo printer = PrinterManager.getInstance().getPrinters().getByDeviceInstanceID(request.Substring(command.Length).Trim());
                            if (printer != null)
                                printer.toStream(writer, true);
                            else
                                writer.WriteLine("ERROR unknown printer");
                            break;
                        default:
                            writer.WriteLine("ERROR unknown request");
                            break;
                    }
                    // Flush sends the buffered answer. The usings then dispose the writer, reader,
                    // stream and client, which closes the connection.
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                // An error ends only this connection; the accept loop keeps running.
                ServiceConfig.logger.LogError("Fehler im RequestServer", ex, 303);
            }
        }
    }
}

/*
 * The push channel: sendAgentData posts the agent info (AgentInfo XML) and then the printers with
 * their data (PrinterList XML) to agentConfig.pushModeUri. A failed post is logged, not thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using DravoTia.server;
using DravoTia.structs;

namespace DravoTia.cloud
{
    public class PushManager
    {
        public void sendAgentData()
        {
            string uri = ServiceConfig.agentConfig.pushModeUri;
            try
            {
                post(uri, writer => AgentInfo.toStream(writer));
                post(uri, writer => PrinterManager.getInstance().getPrinters().toStream(writer, false));
                ServiceConfig.logger.LogInfo("Agentdaten an " + uri + " gesendet", 310);
            }
            catch (Exception ex)
            {
                ServiceConfig.logger.LogError("Fehler beim Senden der Agentdaten an " + uri, ex, 311);
            }
        }

        private static void post(string uri, Action<StreamWriter> write)
        {
            MemoryStream body = new MemoryStream();
            StreamWriter writer = new StreamWriter(body, new UTF8Encoding(false));
            write(writer);
            writer.Flush();

            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                client.UploadData(uri, "POST", body.ToArray());
            }
        }
    }
}

/*
 * Stand-in for the cloud service that receives the agent's push-mode data (agentConfig.pushModeUri).
 * Usage: mono PushServer.exe <prefix, e.g. http://localhost:8099/push/> <folder>
 * Stores each POST body as <folder>/post-<n>.xml and prints one line per post.
 */
using System;
using System.IO;
using System.Net;

class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: PushServer.exe <prefix> <folder>");
            Environment.Exit(2);
        }
        Directory.CreateDirectory(args[1]);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        Console.WriteLine("listening on " + args[0]);
        int count = 0;
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            if (context.Request.HttpMethod == "POST")
            {
                string file = Path.Combine(args[1], "post-" + (++count) + ".xml");
                using (FileStream output = File.Create(file))
                {
                    context.Request.InputStream.CopyTo(output);
                }
                Console.WriteLine("POST " + context.Request.Url + " " + context.Request.ContentType + " -> " + file + " (" + new FileInfo(file).Length + " bytes)");
                context.Response.StatusCode = 200;
            }
            else
            {
                context.Response.StatusCode = 405;
            }
            context.Response.Close();
        }
    }
}

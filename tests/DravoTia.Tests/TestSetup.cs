using System.IO;
using DravoTia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DravoTia.Tests
{
    /// <summary>
    /// Initialises the agent's settings as the service start does: logger, then the settings and
    /// data folders from DravoTia.exe.config beside the test assembly.
    /// </summary>
    public static class TestSetup
    {
        public static void Init()
        {
            ServiceConfig.agentConfig = null;
            ServiceConfig.initLogger();
            ServiceConfig.initService();
            // a pull port of the tests' own (as the WCF port in App.config), so that an agent running
            // on this machine does not stand in the way
            ServiceConfig.agentConfig.AgentNetworkPort = 9428;
            ServiceConfig.saveAgentConfiguration();
        }

        /// <summary>The lines the log file holds now.</summary>
        public static string Log()
        {
            string file = ServiceConfig.printerDataPath + "/DravoTia.log";
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }
    }
}

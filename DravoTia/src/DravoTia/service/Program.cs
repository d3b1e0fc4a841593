using System.ServiceProcess;

namespace DravoTia.service
{
    public static class Program
    {
        /// <summary>
        /// Runs the agent as a Windows service (under Mono through mono-service).
        /// </summary>
        public static void Main()
        {
            ServiceBase.Run(new DravoTiaService(new DravoTiaInstance()));
        }
    }
}

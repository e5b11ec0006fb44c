/*
 * Process entry point. It hands a single BackgroundService to the service control manager, and
 * ServiceBase.Run blocks until the service stops.
 */
using Io.Prilavo.Windows.Agent.Background.Service.Util;
using System.ServiceProcess;

namespace Io.Prilavo.Windows.Agent.Background.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new BackgroundService()
            };

            ServiceBase.Run(ServicesToRun);
        }
    }
}

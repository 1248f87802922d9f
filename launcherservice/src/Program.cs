using System.ServiceProcess;

namespace launcherservice
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // launcherDS starts its first download pass in the background in its constructor, so
            // Run hands control to the service manager at once.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new launcherDS() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}

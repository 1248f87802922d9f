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
            // launcherDS runs a full download pass in its constructor, before Run hands control to
            // the service manager.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new launcherDS() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}

using System.Configuration.Install;
using System.ServiceProcess;

namespace StudyServer
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			// ServiceBase.Run blocks until the service stops and requires the Windows service
			// control manager.
			ServiceBase[] servicesToRun;
			servicesToRun = new ServiceBase[] { new Server() };
			ServiceBase.Run(servicesToRun);
		}
	}
}

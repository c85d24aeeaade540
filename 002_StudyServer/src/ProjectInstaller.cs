/*
 * Installs the service to run as LocalSystem and start automatically.
 */
using System.Configuration.Install;

namespace StudyServer
{
	[System.ComponentModel.RunInstaller(true)]
	public partial class ProjectInstaller : System.Configuration.Install.Installer
	{
		public ProjectInstaller()
		{
	      InitializeComponent();
		}
	}
}

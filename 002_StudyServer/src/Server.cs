/*
 * Runs as a Windows service that, on start, logs the runtime environment, starts a connectivity
 * server with license and update extensions, and connects a state manager as administrator to
 * localhost. Stopping tears these down in turn: the unicast audio handler, the state manager, both
 * extensions, then the connectivity server, ignoring exceptions from shutdown and stop. The state
 * manager reconnects itself whenever it reports a disconnect. Custom command 128 refreshes
 * licenses.
 */
using System;
using System.Reflection;
using System.ServiceProcess;

using Roundabout;
using Pridelio.Licensing;
using Update;
using CMCCommon;
using STM;

namespace StudyServer
{
	public partial class Server : ServiceBase
	{
		private StateManager m_STM;
		private ConnectivityServer m_Server;
		private ServerExtension m_LicServer;
		private UpdateServer m_UpdateServer;

		// handles unicast streams
		private UnicastConnectServer audioServer;

		public Server()
		{
			InitializeComponent();
		}

		private void StartStudyServer()
		{
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"Starting Study Server functions. Environment:");

			Assembly a = Assembly.GetExecutingAssembly();
			Version v = a.GetName().Version;

			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    Version           " + v.ToString());
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    CommandLine       " + Environment.CommandLine);
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    CLRVersion        " + Environment.Version.ToString());
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    Platform          " + Environment.OSVersion.Platform.ToString());
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    OSVersion         " + Environment.OSVersion.Version.ToString());
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    MachineName       " + Environment.MachineName);
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    UserDomainName    " + Environment.UserDomainName);
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    UserName          " + Environment.UserName);
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"    WorkingSet        " + Environment.WorkingSet.ToString());
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"");

			CMCUtilityInfoBag ultimateBag = new CMCUtilityInfoBag();

			CMCUtilityInfo ultimateInfo = new CMCUtilityInfo(9);

			ultimateBag.CMMAdd(ultimateInfo);

			m_Server = new ConnectivityServer();

			// Each extension wraps an interface looked up by name on m_Server, so m_Server must be
			// created first.
			m_LicServer = new ServerExtension(m_Server.GetExtensionInterface("License"));
			m_UpdateServer = new UpdateServer(m_Server.GetExtensionInterface("Update"));

			m_Server.Start();

			// StopStudyServer sets m_STM back to null, so a later start builds a fresh state
			// manager instead of skipping this block.
			if (m_STM == null)
			{
				m_STM = new StateManager();
				m_STM.Initialize(ultimateBag, false);
				// Every disconnect event calls ConnectSTM, which reconnects with the same
				// arguments.
				m_STM.Interface.Events.eventDisconnected += new STM.Events.STMDisconnected(this.ConnectSTM);

				// The audio handler hooks its property events on the interface before the first
				// connect.
				audioServer = new UnicastConnectServer(m_STM.Interface);
				ConnectSTM();
			}

			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"Study Server functions started");
		}

		private void StopStudyServer()
		{
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"Stopping Study Server functions");

			// The audio handler is disposed before the state manager it was built on is shut down.
			if (audioServer != null)
			{
				audioServer.Dispose();
				audioServer = null;
			}

			if (m_STM != null)
			{
				try
				{
					if (m_STM.Interface != null)
					{
						m_STM.Interface.Shutdown();
					}
				}
				catch (Exception)
				{
				}
				m_STM = null;
			}

			if (m_LicServer != null)
			{
				m_LicServer.Dispose();
				m_LicServer = null;
			}

			if (m_UpdateServer != null)
			{
				m_UpdateServer.Dispose();
				m_UpdateServer = null;
			}

			if (m_Server != null)
			{
				try
				{
					m_Server.Stop();
				}
				catch (Exception)
				{
				}
				m_Server = null;
			}
			Logger.LoggerClient.Log.LogInformation("StudyServer",
				"Study Server functions stopped");
		}

		protected override void OnStart(string[] args)
		{
			StartStudyServer();
		}

		protected override void OnStop()
		{
			StopStudyServer();
		}

		protected override void OnCustomCommand(int command)
		{
			switch (command)
			{
				// Windows accepts custom command codes 128 to 255; only 128 is acted on here.
				case 128:
					m_LicServer.UpdateLicenses();
					break;
				default:
					break;
			}
			base.OnCustomCommand(command);
		}

		/// <summary>
		/// Serves both the first connection and each reconnect after a disconnect.
		/// </summary>
		private void ConnectSTM()
		{
			m_STM.Interface.Connect(STM.Enums.UserType.UTAdministrator, "localhost", true);
		}
	}
}

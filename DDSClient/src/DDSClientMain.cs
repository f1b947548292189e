/*
 * Controls the client service lifecycle. Start checks the OS and product setup, loads or creates
 * policy, clears the server list and starts the job processor, alive-server tracker, UDP listener,
 * mini server and remoting server. Stop shuts them down and clears the list again. Both methods
 * serialize on _lock. A restart request from the job processor arms a one-second one-shot timer.
 * Its callback runs Restart, which stops, waits a random 5 to 60 seconds, and starts again with
 * the saved computer name.
 */
using System;

using System.Threading;

using DDSClientServices;
using WelbeTix;

using DDSErrorLib;


namespace DDSClient
{
	public class DDSClientMain
	{
		//Classes
		private DDSClientMiniServer m_ddsClientMiniServer = new DDSClientMiniServer();
		private DDSClientServices.DDSClientRemotingServer m_ddsPeerRemotingServer = new DDSClientServices.DDSClientRemotingServer();
		private DDSClientAliveServers ddsAliveServers = new DDSClientAliveServers(true);
		private DDSClientJobProcessor ddsClientJobProcessor;
		private DDSClientUDPListener ddsUDPListener;

		DDSClientConfig m_ddsClientConfig = new DDSClientConfig();

		private Timer m_timer;
		private readonly object _timerLock = new object();

		public DDSClientMain()
		{
			ddsClientJobProcessor = new DDSClientJobProcessor(ddsAliveServers, m_ddsClientConfig);
			ddsUDPListener = new DDSClientUDPListener(ddsAliveServers);
			ddsClientJobProcessor.m_eventRestartRequired += OnRestartRequiredEvent;
		}

		string m_szComputerName = "";

		//Entry point from service interface - Onstart()
		public bool Start(string computerName, ref string szErrorString)
		{
			bool bRet = false;
			// Stop also locks _lock; C# monitors are reentrant, so calling it from inside this
			// lock does not deadlock.
			lock(_lock)
			{
				LBLogger errLogger = new LBLogger("DDSClient");
				errLogger.Log(LBLogger.Level.ALWAYS, "==== DDSClient:Start ====");

				try
				{
					//stop first if already running
					if (_serviceStarted)
						Stop();
				}
				catch (Exception e)
				{
					errLogger.LogException(e);
				}

				m_szComputerName = computerName;
				// Preset so that any failure path without a specific message still reports
				// something.
				szErrorString = "Undefined startup error.";

				if (VerifyOSType(ref szErrorString) == false)
				{
					return false;
				}

				StartupInit startup = new StartupInit();
				if (false == startup.Init())
				{
					szErrorString = "Invalid product key.  Please reinstall ObnoTra using the correct key.";
					return false;
				}

				try
				{
					//init/load policy
					ClientPolicyManager policyMgr = new ClientPolicyManager(false);
					try
					{
						// Any load failure falls back to a freshly created default policy, which
						// is saved immediately.
						policyMgr.Load();
					}
					catch
					{
						policyMgr.CreateDefaultPolicy();
						policyMgr.Save();
					}

					//init network ServerList object, to enum/look up servers in the pool
					DDSClientServices.DDSServerList managedServerList = new DDSServerList();

					//ensure ServerList has been cleared
					managedServerList.ClearServerList();

					ddsClientJobProcessor.Start(computerName);

					ddsAliveServers.Start();

					ddsUDPListener.Start();

					m_ddsClientMiniServer.Start();

					//init remoting server
					m_ddsPeerRemotingServer.Start();

					// InitRemoting follows Start on the same remoting server object.
					m_ddsPeerRemotingServer.InitRemoting();

					errLogger.Log(LBLogger.Level.ALWAYS, "==== DDSClient:Started ====");

					bRet = true;
					// Reached only if every component started; on any exception _serviceStarted
					// remains false and the message is returned to the caller.
					_serviceStarted = true;
				}
				catch (System.FormatException e)
				{
					szErrorString = e.Message;
				}
				catch (Exception e)
				{
					szErrorString = e.Message;
				}
			}

			return bRet;
		}

		//Entry point from service interface - OnStop()
		public void Stop()
		{
			LBLogger errLogger = new LBLogger("DDSClient");
			errLogger.Log(LBLogger.Level.ALWAYS, "==== DDSClient:Stopping ====");

			lock (_lock)
			{
				// A throwing component stop is logged and not rethrown; the remaining stops in
				// this block are skipped.
				try
				{
					ddsUDPListener.Stop();
					m_ddsPeerRemotingServer.Stop();

					m_ddsClientMiniServer.Stop();

					ddsClientJobProcessor.Stop();
					ddsAliveServers.Stop();
				}
				catch (Exception e)
				{
					errLogger.LogException(e);
				}
				finally
				{
					//init network ServerList object, to enum/look up servers in the pool
					DDSServerList managedServerList = new DDSServerList();
					managedServerList.ClearServerList();
					_serviceStarted = false;
				}
			}

			errLogger.Log(LBLogger.Level.ALWAYS, "==== DDSClient:Stopped ====");
		}

		//Entry point from MMC - Re/Start()
		public void Restart()
		{
			string szErrorString = "";
			Console.WriteLine("Restarting ObnoTra Client...");
			Stop();

			//Wait at least 5 secs (we will wait worst case 1 minute) before restarting client.
			Random rRand = new Random();
			int iRestartDelay = 5000; //5secs
			int iRandom;
			// Draws from 0 to 59999 ms and rejects values under 5000, e.g. 3200 is redrawn and
			// 41000 is kept. The loop always runs once, so the initial 5000 is always replaced.
			do
			{
				iRandom = rRand.Next(60000); //ms=1min
				iRestartDelay = iRandom;
			}
			while (iRandom < 5000);

			Console.WriteLine("Client shutdown complete.  Waiting to restart ObnoTra Client...(" + iRestartDelay + "ms)");

			// Blocks the calling thread, which is the timer thread when the restart comes from a
			// policy change.
			Thread.Sleep(iRestartDelay);
			if (!Start(m_szComputerName, ref szErrorString))
			{
				Console.WriteLine("Unable to restart client: " + szErrorString);
				return;
			}

			Console.WriteLine("Client restarted OK.");
		}

		public void OnRestartRequiredEvent(object sender, EventArgs e)
		{
			lock (_timerLock)
			{
				if (m_timer == null)
				{
	                m_timer = new Timer(m_timerDelegate, this, 1000, Timeout.Infinite);
				}

				// The timer fires once; the callback disposes it before restarting.
				m_timer.Change(1000, Timeout.Infinite);
			}
		}

		public void KillRestartTimer()
		{
			lock (_timerLock)
			{
				// Nulling the field lets the next restart event create a new timer.
				if (m_timer != null)
				{
					m_timer.Dispose();
					m_timer = null;
				}
			}
		}

        /// <summary>
        /// Points to a static method; the DDSClientMain instance arrives as the timer state object.
        /// </summary>
        TimerCallback m_timerDelegate = new TimerCallback(TimerEventProcessor);

        private static void TimerEventProcessor(Object thisObject)
		{
            Console.WriteLine("Restarting client services due to policy change.  Please wait.");
			DDSClientMain mainClass = (DDSClientMain)thisObject;

			// Clearing the timer before Restart lets an event raised during the restart create a
			// fresh timer instead of touching a disposed one.
			mainClass.KillRestartTimer();
			mainClass.Restart();
		}

		//Client OS Verification
		//Clients can not be installed on a Windows Server
		bool VerifyOSType(ref string szErrorMsg)
		{
			string szProductType = PlatformServices.OSInfo.GetOSProductType();

			LBLogger errLogger = new LBLogger("Client");
			errLogger.Log(LBLogger.Level.DEBUG, "OS Product Type: " + szProductType);

			if (szProductType == "")
			{
				//Product type unknown: let the client start.
				return true;
			}

			//if server fail, otherwise succeed
			if (szProductType.IndexOf("Server") != -1)
			{
				szErrorMsg = "ObnoTra Workstation is for workstation operating systems only.";
				return false;
			}

			return true;
		}
		
		
		/// <summary>
		/// Tells Start whether it must call Stop before starting again.
		/// </summary>
		private bool _serviceStarted = false;
		private object _lock = new object();

	}

}

/*
 * Runs a TCP listener on a background thread that serves one connection at a time. Each accepted
 * socket goes, with one shared IPC client endpoint, to a new DDSClientMiniServerCommsEngine. Start
 * launches the thread and waits until the listener socket exists or the thread has ended. Stop
 * closes that socket, which breaks the blocking Accept, then joins the thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.XPath;
using System.Threading;
using System.Security.Cryptography;
using Monitors;
using DDSClientServices;
using DDSInteropServices;
using DBackupCommsEngine;
using IPCClientLib;
using DDSErrorLib;

namespace DDSClient
{
	public class DDSClientMiniServer
	{
		private Thread oThread;
		/// <summary>
		/// The only state shared between the caller's thread and the worker: the worker sets it and
		/// clears it on exit, while Start polls it and Stop closes it.
		/// </summary>
		private volatile Socket listener = null;

		public DDSClientMiniServer()
		{
		}

		public void Start()
		{
			// A second Start is ignored while the thread reference is set; Stop clears it so the
			// server can be started again.
			if (oThread != null)
			{
				return;
			}

			oThread = new Thread(new ThreadStart(DDSClientMiniServerListener));
			oThread.Start();
			
			while (!oThread.IsAlive)
			{
				// wait for it...make sure it's up and running before this function exits.
			}

			// ...and until it has made its listener (or ended), so that a Stop right after closes it.
			while (listener == null && oThread.IsAlive)
			{
				Thread.Sleep(10);
			}
		}

		public void Stop()
		{
			LBLogger log = new LBLogger("DDSClientMiniServer");
			log.Log(LBLogger.Level.DEBUG_VERBOSE, "DDSClientMiniServer:Stopping");

			// Closing the socket makes the blocked Accept throw, which the outer catch logs before
			// the finally closes the IPC client and the thread returns, so the Join below can
			// finish.
			if (listener != null)
			{
				listener.Close();
			}

			if (oThread != null)
			{
				oThread.Join();
				oThread = null;
			}

			log.Log(LBLogger.Level.DEBUG_VERBOSE, "DDSClientMiniServer:Stopped");
		}

		public void DDSClientMiniServerListener()
		{
			// Default port, kept when the registry value is absent or cannot be read; a missing
			// key makes GetValue throw and the empty catch leaves this value.
			int port = 11001;
			try
			{
				string szKey = "Software\\TelroLin Software\\ObnoTra\\ObnoTra Client\\";
				
				bool bWriteAccess = false;
				Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(szKey, bWriteAccess);
				object oValue;
		
				oValue = oKey.GetValue("MiniServerPort");
		
				if (oValue != null)
				{
					port = Convert.ToInt32(oValue);
				}
	
				oKey.Close();
			}
			catch {}


			IPCClientEndPoint ipcClient = new IPCClientEndPoint();
			IPHostEntry localEntry = System.Net.Dns.Resolve(Dns.GetHostName());
			// Binds only to the first address the host name resolves to.
			IPAddress localAddress = localEntry.AddressList[0];
			IPEndPoint localEP = new IPEndPoint(localAddress, port);

			listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
	    
			try
			{
				listener.Bind(localEP);
				listener.Listen(10);
	    
				while (true) 
				{
					// Requests are served one after another on this thread; the next Accept waits
					// until the current socket is closed.
					Socket s = listener.Accept();
					// A request that fails (the client dropped it, say) ends only its own connection.
					try
					{
						DDSClientMiniServerCommsEngine client = new DDSClientMiniServerCommsEngine();
						client.DoServiceRequest(s, ipcClient);

						s.Shutdown(SocketShutdown.Both);
					}
					catch (Exception exc)
					{
						LBLogger log = new LBLogger("DDSClientMiniServerListener");
						log.LogException(exc);
					}
					s.Close();
				} 
			}
			catch (Exception exc)
			{
				LBLogger log = new LBLogger("DDSClientMiniServerListener");
				log.LogException(exc);
			}
			finally
			{
				try
				{
					if (ipcClient != null)
					{
						ipcClient.Close();
						ipcClient = null;
					}
				}
				catch (Exception exc)
				{
					LBLogger log = new LBLogger("DDSClientMiniServerListener");
					log.LogException(exc);
				}
			}

			// Marks that no listener is open any more.
			listener = null;
		}
	}
}

using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;

using DBackupCommsEngine;
using DDSErrorLib;
using NICManagement;
using WelbeTix;

namespace DDSServer
{
	public delegate void ServerListener_ConnectionAcceptedCallback(System.Object sender, IPEndPoint remoteEndPoint, Stream stream);

	/// <summary>
	/// Accepts the clients' connections on the server's port (instance setting "Port", else
	/// NetStream.DefaultPort, on the NIC that "NICAffinity" names, else all) and hands each one,
	/// as a stream, to _connectionAcceptedEvent on a thread of its own.
	/// </summary>
	public abstract class ServerListener
	{
		public ServerListener_ConnectionAcceptedCallback _connectionAcceptedEvent;

		protected LBLogger m_log = new LBLogger("ServerListener");

		private TcpListener _listener;
		private Thread _thread;
		private volatile bool _running;

		public bool IsRunning
		{
			get { return _running; }
		}

		/// <summary>The listening end point, once started.</summary>
		public IPEndPoint LocalEndPoint
		{
			get { return (IPEndPoint)_listener.LocalEndpoint; }
		}

		public void Start()
		{
			int port = NetStream.DefaultPort;
			string szNICAffinity = "Any";
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(ServerInstanceInfo.InstanceRegistryKey, false))
			{
				if (rk != null)
				{
					object o = rk.GetValue("Port");
					if (o != null)
					{
						port = Convert.ToInt32(o);
					}
					o = rk.GetValue("NICAffinity");
					if (o != null && o.ToString().Length > 0)
					{
						szNICAffinity = o.ToString();
					}
					Init(rk);
				}
				else
				{
					Init(null);
				}
			}

			IPEndPoint localEndPoint = new LocalEndPoint("DDSServerListener").GetLocalEndPoint(szNICAffinity, port);
			if (localEndPoint == null)
			{
				throw new Exception("The network card '" + szNICAffinity + "' named for the server was not found.");
			}
			_listener = new TcpListener(localEndPoint);
			_listener.Start();
			_running = true;
			_thread = new Thread(new ThreadStart(AcceptConnections));
			_thread.IsBackground = true;
			_thread.Name = "ServerListener";
			_thread.Start();
			m_log.Log("Listening on " + _listener.LocalEndpoint.ToString() + (this is SecureServerListener ? " (SSL)." : "."));
		}

		public void Stop()
		{
			_running = false;
			if (_listener != null)
			{
				_listener.Stop();
			}
			if (_thread != null)
			{
				_thread.Join(5000);
				_thread = null;
			}
		}

		/// <summary>Reads the kind's own settings from the instance key (null when it is missing).</summary>
		protected virtual void Init(RegistryKey rk)
		{
		}

		/// <summary>The stream the protocol is spoken over on an accepted connection.</summary>
		protected abstract Stream OpenStream(TcpClient client);

		private void AcceptConnections()
		{
			while (_running)
			{
				try
				{
					TcpClient client = _listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(new WaitCallback(ServeConnection), client);
				}
				catch (Exception ex)
				{
					if (_running)
					{
						m_log.LogException(ex);
					}
				}
			}
		}

		private void ServeConnection(object state)
		{
			TcpClient client = (TcpClient)state;
			try
			{
				IPEndPoint remoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
				Stream stream = OpenStream(client);
				if (_connectionAcceptedEvent != null)
				{
					_connectionAcceptedEvent(this, remoteEndPoint, stream);
				}
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
				client.Close();
			}
		}
	}

	/// <summary>Plain TCP.</summary>
	public class NonSecureServerListener : ServerListener
	{
		protected override Stream OpenStream(TcpClient client)
		{
			return client.GetStream();
		}
	}

	/// <summary>
	/// TCP inside SSL, with the certificate that the server manager made for this instance: the
	/// setting "X509CertificatePathName" names a certificate file (with its key), or the subject
	/// name (CN) of one in the machine's personal store.
	/// </summary>
	public class SecureServerListener : ServerListener
	{
		private X509Certificate2 _certificate;

		protected override void Init(RegistryKey rk)
		{
			object o = (rk == null) ? null : rk.GetValue("X509CertificatePathName");
			string szName = (o == null) ? "" : o.ToString().Trim();
			if (szName.Length == 0)
			{
				throw new Exception("No SSL certificate is set for the server.  Make one with the Server Manager, or turn SSL off (UseSSL).");
			}
			if (File.Exists(szName))
			{
				_certificate = new X509Certificate2(szName, "", X509KeyStorageFlags.MachineKeySet);
				return;
			}
			X509Store store = new X509Store("MY", StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			try
			{
				X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, "CN=" + szName, false);
				if (found.Count == 0)
				{
					throw new Exception("The server's SSL certificate '" + szName + "' is not in the certificate store.");
				}
				_certificate = found[0];
			}
			finally
			{
				store.Close();
			}
		}

		protected override Stream OpenStream(TcpClient client)
		{
			SslStream ssl = new SslStream(client.GetStream(), false);
			ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
			return ssl;
		}
	}
}

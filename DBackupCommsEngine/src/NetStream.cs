using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace DBackupCommsEngine
{
	/// <summary>
	/// A client's connection to a backup server: IP and Port name the server, CheckConnected
	/// connects when not connected, Stream is what the protocol is spoken over.
	/// </summary>
	public abstract class NetStream
	{
		/// <summary>The port the server listens on, unless its settings name another.</summary>
		public const int DefaultPort = 48998;

		protected TcpClient _client;
		protected Stream _stream;

		public string IP = "";

		public int Port = DefaultPort;

		public abstract bool IsSSL { get; }

		public Stream Stream
		{
			get { return _stream; }
		}

		/// <summary>Connects to IP:Port unless connected already; true when connected.</summary>
		public bool CheckConnected()
		{
			try
			{
				if (_client != null && _client.Connected && _stream != null)
				{
					return true;
				}
				Close();
				_client = new TcpClient();
				_client.Connect(IP, Port);
				_stream = OpenStream(_client.GetStream());
				return true;
			}
			catch (Exception)
			{
				Close();
				return false;
			}
		}

		protected abstract Stream OpenStream(NetworkStream networkStream);

		public void Close()
		{
			if (_stream != null)
			{
				_stream.Close();
				_stream = null;
			}
			if (_client != null)
			{
				_client.Close();
				_client = null;
			}
		}
	}

	/// <summary>The plain TCP connection.</summary>
	public class NonSecureNetStream : NetStream
	{
		public override bool IsSSL
		{
			get { return false; }
		}

		protected override Stream OpenStream(NetworkStream networkStream)
		{
			return networkStream;
		}
	}

	/// <summary>
	/// The TCP connection inside SSL. The server's certificate is the one the server manager
	/// made for it (issued by the product's own CA or self-signed), so one that is present is
	/// taken whatever its chain or name.
	/// </summary>
	public class SecureNetStream : NetStream
	{
		public override bool IsSSL
		{
			get { return true; }
		}

		protected override Stream OpenStream(NetworkStream networkStream)
		{
			SslStream ssl = new SslStream(networkStream, false, ValidateServerCertificate);
			ssl.AuthenticateAsClient(IP);
			return ssl;
		}

		private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			return (errors & SslPolicyErrors.RemoteCertificateNotAvailable) == 0;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Microsoft.Win32;

using CHServices;
using DDSErrorLib;
using WelbeTix;

namespace DDSServer
{
	/// <summary>
	/// Decides which connections the server serves (bLicenseOK). The server's licence is its
	/// product key (the instance setting "ProductKey", 39 characters, as the client's and the
	/// server manager's checks take it): without one no connection is allowed. An address that
	/// was refused stays refused for as long as the server runs. It also tracks the open
	/// connections, and holds the product key a client's login must match and the key that the
	/// data store's definitions are encrypted with.
	/// </summary>
	public class RemoteEndPointTracker
	{
		private readonly LBLogger m_log = new LBLogger("RemoteEndPointTracker");
		private readonly List<IPEndPoint> _connections = new List<IPEndPoint>();
		private readonly List<IPAddress> _refused = new List<IPAddress>();
		private string _productKey = "";
		private byte[] _key = new byte[16];
		private byte[] _iv = new byte[16];

		/// <summary>The backup data path, as the server verified it.</summary>
		public string DDSPath;

		public string ProductKey
		{
			get { return _productKey; }
		}

		public byte[] Key
		{
			get { return _key; }
		}

		public byte[] IV
		{
			get { return _iv; }
		}

		public bool LicenseValid
		{
			get { return _productKey.Length == 39; }
		}

		public bool Init(ref string szErrorMsg)
		{
			try
			{
				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(ServerInstanceInfo.InstanceRegistryKey, false))
				{
					object o = (rk == null) ? null : rk.GetValue("ProductKey");
					_productKey = (o == null) ? "" : o.ToString().Trim().ToUpper();
				}
				if (!LicenseValid)
				{
					m_log.Log(LBLogger.Level.Warning, "The server has no valid product key: client requests will be refused.");
				}

				// The key is the hash of seed 0, as DDSServerCommsEngineAsync makes its password
				// key from a seed.
				StringBuilder sb = new StringBuilder();
				uint[] hash = new uint[6];
				CHGenerator generator = new CHGenerator();
				generator.GenerateCryptohash(Encoding.ASCII.GetBytes("0"), hash);
				generator.ConvertHashToString(hash, sb, false);
				_key = Encoding.ASCII.GetBytes(sb.ToString(0, 16));
				_iv = Encoding.ASCII.GetBytes(sb.ToString(16, 16));

				lock (_connections)
				{
					_connections.Clear();
					_refused.Clear();
				}
				return true;
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
				szErrorMsg = ex.Message;
				return false;
			}
		}

		public bool AllowConnection(IPEndPoint remoteEndPoint)
		{
			lock (_connections)
			{
				if (!LicenseValid || _refused.Contains(remoteEndPoint.Address))
				{
					if (!_refused.Contains(remoteEndPoint.Address))
					{
						_refused.Add(remoteEndPoint.Address);
					}
					m_log.Log(LBLogger.Level.Warning, "Connection from " + remoteEndPoint.ToString() + " refused: the server is not licensed.");
					return false;
				}
				_connections.Add(remoteEndPoint);
				return true;
			}
		}

		public void RemoveConnection(IPEndPoint remoteEndPoint)
		{
			lock (_connections)
			{
				_connections.Remove(remoteEndPoint);
			}
		}
	}
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;

using DDSErrorLib;
using WelbeTix;

namespace DDSServer
{
	/// <summary>
	/// Tells the clients on the LAN that this server is there: every BroadcastIntervalSeconds (and
	/// at once at start, or when a resync is asked for) it sends "DDS_SERVER_ALIVE:" and its
	/// announcement to the multicast group that the clients' UDPListener (012) listens on; at stop
	/// "DDS_SERVER_SHUTDOWN:" and its address. The announcement is the eight lines the client
	/// reads: address, free space (high, low 32 bits), protocol version 9, the resync flag, the LAN
	/// group name of the server policy, the server's name and its SNS. Settings (instance key):
	/// UDPMulticastAddress (224.0.1.0), UDPMulticastPort (8080), NICAffinity (an address to
	/// announce), BroadcastIntervalSeconds (30).
	/// </summary>
	public class DDSServerUDPBroadcaster
	{
		public const int ProtocolVersion = 9;

		private readonly LBLogger m_log = new LBLogger("DDSServerUDPBroadcaster");
		private readonly object _lock = new object();
		private Timer _timer;
		private bool _bResyncRequested;
		private UdpClient _client;
		private IPEndPoint _group;
		private string _szComputerName = "";
		private string _szIP = "";
		private string _szSNS = "";
		private string _szNetworkName = "";
		private string _szDataPath = "";
		private int _iIntervalMs = 30000;

		public void Start(string computerName)
		{
			lock (_lock)
			{
				try
				{
					_szComputerName = computerName;
					string szGroupAddress = "224.0.1.0";
					int iGroupPort = 8080;
					string szNICAffinity = "Any";
					using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(ServerInstanceInfo.InstanceRegistryKey, false))
					{
						if (rk != null)
						{
							szGroupAddress = (rk.GetValue("UDPMulticastAddress") ?? szGroupAddress).ToString();
							iGroupPort = Convert.ToInt32(rk.GetValue("UDPMulticastPort") ?? iGroupPort);
							szNICAffinity = (rk.GetValue("NICAffinity") ?? szNICAffinity).ToString();
							_iIntervalMs = 1000 * Convert.ToInt32(rk.GetValue("BroadcastIntervalSeconds") ?? 30);
							_szSNS = (rk.GetValue("SNS") ?? "").ToString();
						}
					}
					ServerPolicyManager pm = new ServerPolicyManager(true);
					pm.Load();
					_szNetworkName = pm.GetStringValue("LBNetworkNameLAN");
					_szDataPath = pm.GetStringValue("DataPath");

					_szIP = AnnouncedAddress(szNICAffinity);
					_group = new IPEndPoint(IPAddress.Parse(szGroupAddress), iGroupPort);
					_client = new UdpClient(AddressFamily.InterNetwork);
					if (IsMulticast(_group.Address))
					{
						_client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 100);
					}
					_timer = new Timer(new TimerCallback(OnTimer), null, 0, _iIntervalMs);
				}
				catch (Exception ex)
				{
					m_log.LogException(ex);
				}
			}
		}

		public void Stop()
		{
			lock (_lock)
			{
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
				if (_client != null)
				{
					Send("DDS_SERVER_SHUTDOWN:" + _szIP);
					_client.Close();
					_client = null;
				}
			}
		}

		/// <summary>
		/// A client asked the clients to resync: the next announcement, sent at once, carries the
		/// flag (field 4, "1") on which the clients whose primary this server is restart.
		/// </summary>
		public void FlagResyncRequest()
		{
			lock (_lock)
			{
				_bResyncRequested = true;
				if (_timer != null)
				{
					_timer.Change(0, _iIntervalMs);
				}
			}
		}

		private static bool IsMulticast(IPAddress address)
		{
			byte first = address.GetAddressBytes()[0];
			return first >= 224 && first <= 239;
		}

		/// <summary>The NIC's address when the setting names one, else this host's first IPv4 address.</summary>
		private static string AnnouncedAddress(string szNICAffinity)
		{
			IPAddress address;
			if (IPAddress.TryParse(szNICAffinity, out address))
			{
				return address.ToString();
			}
			foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
			{
				if (a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
				{
					return a.ToString();
				}
			}
			return IPAddress.Loopback.ToString();
		}

		private void OnTimer(object state)
		{
			lock (_lock)
			{
				if (_client == null)
				{
					return;
				}
				ulong ulFree = 0;
				try
				{
					string root = _szDataPath;
					if (Path.DirectorySeparatorChar == '/' && root.Length > 1 && root[1] == ':')
					{
						root = root.Substring(2).Replace('\\', '/');
					}
					ulFree = (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root.Length > 0 ? root : "."))).AvailableFreeSpace;
				}
				catch (Exception)
				{
				}
				string[] fields = new string[]
				{
					_szIP,
					(ulFree >> 32).ToString(),
					(ulFree & 0xFFFFFFFF).ToString(),
					ProtocolVersion.ToString(),
					_bResyncRequested ? "1" : "0",
					_szNetworkName,
					_szComputerName,
					_szSNS,
				};
				Send("DDS_SERVER_ALIVE:" + string.Join("\n", fields));
				_bResyncRequested = false;
			}
		}

		private void Send(string szMessage)
		{
			try
			{
				byte[] data = Encoding.ASCII.GetBytes(szMessage);
				_client.Send(data, data.Length, _group);
			}
			catch (Exception ex)
			{
				m_log.LogException(ex);
			}
		}
	}
}

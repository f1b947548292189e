using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using WelbeTix;

namespace Server.Tests
{
	/// <summary>
	/// A server instance of the tests' own ("ServerTests"): its settings written with the program's own
	/// classes into a fresh folder (policy, data, database), UDP pointed at this machine. No
	/// product key is written: the licence check stays in force.
	/// </summary>
	public static class ServerFixture
	{
		public static string Folder;
		public static string DataPath;
		public static int Port;
		public static int UdpPort;

		public static void Setup()
		{
			if (Folder != null)
			{
				Directory.Delete(Folder, true);
			}
			Folder = Path.Combine(Path.GetTempPath(), "ServerTests_" + Guid.NewGuid().ToString("N"));
			// The data path's "drive" is the folder "C:" (the server checks the volume of the part
			// before the first ':').
			DataPath = Path.Combine(Folder, "C:/data");
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("windir", Folder);

			ServerPolicyManager pm = new ServerPolicyManager(false);
			pm.CreateDefaultPolicy();
			pm.SetStringValue("DataPath", DataPath);
			pm.Save();

			Port = FreePort(SocketType.Stream, ProtocolType.Tcp);
			UdpPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
			Registry.LocalMachine.DeleteSubKeyTree(ServerInstanceInfo.InstanceRegistryKey, false);
			using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(ServerInstanceInfo.InstanceRegistryKey))
			{
				rk.SetValue("UseSSL", "False");
				rk.SetValue("CheckVolumeFormat", "False");
				rk.SetValue("Port", Port);
				rk.SetValue("UDPMulticastAddress", "127.0.0.1");
				rk.SetValue("UDPMulticastPort", UdpPort);
				rk.SetValue("DatabasePath", Folder);
			}
		}

		static int FreePort(SocketType socketType, ProtocolType protocolType)
		{
			using (Socket s = new Socket(AddressFamily.InterNetwork, socketType, protocolType))
			{
				s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
				return ((IPEndPoint)s.LocalEndPoint).Port;
			}
		}
	}
}

using System;
using DBackupCommsEngine;
using DDSErrorLib;
using DDSServer;
using MakeSSLCert;
using Microsoft.Win32;
using WelbeTix;
using Xunit;

namespace Server.Tests
{
	public class SSLTests
	{
		/// <summary>
		/// The certificate that the server manager's SSL tab generates (its name and id written as
		/// it writes them) is the one the server's SSL listener serves with: a client with UseSSL
		/// completes the handshake and its login is answered over it.
		/// </summary>
		[Fact]
		public void ServerListensWithTheServerManagersCertificate()
		{
			ServerFixture.Setup();
			string certId = Guid.NewGuid().ToString("B");
			Assert.True(new MakeLocalCert().MakeServerSSLCertificate("servertests.", certId));
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(ServerInstanceInfo.InstanceRegistryKey, true))
			{
				rk.SetValue("UseSSL", "True");
				rk.SetValue("SSLGuid", certId);
				rk.SetValue("X509CertificatePathName", "servertests.");
			}
			DDSServerAsync server = new DDSServerAsync();
			string err = "";
			Assert.True(server.Start("TESTSERVER", ref err), err);
			try
			{
				SecureNetStream netStream = new SecureNetStream();
				netStream.IP = "127.0.0.1";
				netStream.Port = ServerFixture.Port;
				Assert.Equal(DDSErrors.DDSERROR.CLIENT_PRODUCTKEY_REJECTED,
					new DDSBrowserCommsEngine().RequestServerLogin(netStream, "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE-FFFFF-GGGG", null));
				netStream.Close();
			}
			finally
			{
				server.Stop();
			}
		}
	}
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DBackupCommsEngine;
using DDSErrorLib;
using DDSServer;
using DDSServerDataInterface;
using Xunit;

namespace Server.Tests
{
	public class ServerServiceTests
	{
		/// <summary>The raw protocol, for the one request a refused connection still answers.</summary>
		class RawClient : CommsEngine
		{
			public MsgHeader Ask(NetStream netStream, DBackupMsgType msgType)
			{
				MsgHeader header = new MsgHeader();
				header.szSignature = szDDSMsgSignature;
				header.msgType = msgType;
				header.dataType = DBackupMsgDataType.DBackupMsgDataType_Literal;
				Assert.True(SendMsgHeader(netStream.Stream, header));
				MsgHeader answer = new MsgHeader();
				Assert.True(ReceiveMsgHeader(netStream.Stream, ref answer));
				return answer;
			}
		}

		[Fact]
		public void ServerStartsAnnouncesServesAndStops()
		{
			ServerFixture.Setup();
			string alive;
			using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ServerFixture.UdpPort)))
			{
				udp.Client.ReceiveTimeout = 10000;
				DDSServerAsync server = new DDSServerAsync();
				string err = "";
				Assert.True(server.Start("TESTSERVER", ref err), err);
				try
				{
					// A client finds it: the alive message that 012's UDPListener reads.
					IPEndPoint from = null;
					alive = Encoding.ASCII.GetString(udp.Receive(ref from));
					Assert.StartsWith("DDS_SERVER_ALIVE:", alive);
					string[] fields = alive.Split(':')[1].Split('\n');
					IPAddress.Parse(fields[0]);
					Assert.Equal(8, fields.Length);
					Assert.Equal("9", fields[3]);
					Assert.Equal("TESTSERVER", fields[6]);
					new Guid(fields[7]);

					// Its record and its start event are in the database.
					string data;
					Assert.Equal(DDSErrors.DDSERROR.SUCCESS, new DDSObjectData("TESTSERVER").GetChildObjectData("TESTSERVER", 1, "all", out data));
					Assert.Contains("<oName>TESTSERVER</oName>", data);

					// A client whose product key differs from the server's is refused at login, and
					// the unlicensed server refuses what the connection asks for, on every connection.
					for (int i = 0; i != 2; i++)
					{
						NonSecureNetStream netStream = new NonSecureNetStream();
						netStream.IP = "127.0.0.1";
						netStream.Port = ServerFixture.Port;
						Assert.Equal(DDSErrors.DDSERROR.CLIENT_PRODUCTKEY_REJECTED,
							new DDSBrowserCommsEngine().RequestServerLogin(netStream, "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE-FFFFF-GGGG", null));
						MsgHeader ack = new RawClient().Ask(netStream, DBackupMsgType.DBackupMsgType_DDSClient_StoreRequest);
						Assert.Equal(DBackupMsgType.DBackupMsgType_Ack, ack.msgType);
						Assert.Equal(0, ack.lDataSize);
						netStream.Close();
					}
				}
				finally
				{
					server.Stop();
				}

				// The shutdown message goes out at stop.
				string last = "";
				while (!last.StartsWith("DDS_SERVER_SHUTDOWN:"))
				{
					IPEndPoint from = null;
					last = Encoding.ASCII.GetString(udp.Receive(ref from));
				}
				Assert.Equal("DDS_SERVER_SHUTDOWN:" + alive.Split(':')[1].Split('\n')[0], last);
			}
		}
	}
}

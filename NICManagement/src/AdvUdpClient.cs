using System.Net;
using System.Net.Sockets;

namespace NICManagement
{
	public class AdvUdpClient : UdpClient
	{
		public AdvUdpClient(IPEndPoint endPoint, int iRxTimeout) : base()
		{
			// Allow address to be reused
			Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			// A value of -1 leaves the socket's default receive timeout in place; any other value
			// is passed through in milliseconds.
			if (iRxTimeout != -1)
				Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, iRxTimeout);
			// Options are set before Bind so ReuseAddress applies to this bind.
			Client.Bind(endPoint);  // Bind to specific IP
		}

		/// <summary>
		/// Binds every local address on the given port, with no receive timeout set.
		/// </summary>
		public AdvUdpClient(int port) : base()
		{
			// Allow address to be reused
			Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

			Client.Bind(new IPEndPoint(IPAddress.Any, port));
		}
	}
}

using System;
using System.Net;

namespace DBackupCommsEngine
{
	/// <summary>A client asked (as administrator) that the clients resync.</summary>
	public delegate void ClientResyncEventHandler(object sender, EventArgs e);

	/// <summary>The server policy was changed through a connection.</summary>
	public delegate void ServerPolicyChangedEventHandler(object sender, EventArgs e);

	/// <summary>A connection served by DDSServerCommsEngineAsync was closed.</summary>
	public delegate void DDSServerCommsEngineAsync_ConnectionClosedEventHandler(object sender, DDSServerCommsEngineAsyncEvents.DDSServerCommsEngineAsyncEvents_ConnectionClosedEventArgs e);
}

namespace DBackupCommsEngine.DDSServerCommsEngineAsyncEvents
{
	/// <summary>Names the remote end of the closed connection.</summary>
	public class DDSServerCommsEngineAsyncEvents_ConnectionClosedEventArgs : EventArgs
	{
		public IPEndPoint _remoteEndPoint;

		public DDSServerCommsEngineAsyncEvents_ConnectionClosedEventArgs(IPEndPoint remoteEndPoint)
		{
			_remoteEndPoint = remoteEndPoint;
		}
	}
}

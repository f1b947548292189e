// Shared by the test projects that start behind the server's licence check.
using System;
using System.Net;
using System.Net.Sockets;
using DBackupCommsEngine;
using DDSServer;

public static class ServerSessions
{
    /// <summary>Each connection gets its session, as the server's listener gives it to an allowed one.</summary>
    public static void OnAccept(IAsyncResult ar)
    {
        object[] state = (object[])ar.AsyncState;
        TcpListener listener = (TcpListener)state[0];
        RemoteEndPointTracker tracker = (RemoteEndPointTracker)state[2];
        TcpClient client;
        try
        {
            client = listener.EndAcceptTcpClient(ar);
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        listener.BeginAcceptTcpClient(OnAccept, state);
        new DDSServerCommsEngineAsync(client.GetStream(), (BackupDataManager)state[1], true, tracker.Key, tracker.IV,
            "TESTSERVER", tracker.ProductKey, (IPEndPoint)client.Client.RemoteEndPoint).DoRecieveBackupData();
    }
}

// Shared by the test projects that start behind the server's licence check.
using System;
using System.Net;
using System.Net.Sockets;
using DBackupCommsEngine;
using DDSServer;
using Microsoft.Win32;
using WelbeTix;
using Xunit;

public static class ServerSessions
{
    /// <summary>
    /// Writes the default client policy (primary server TESTSERVER) and server policy (data under
    /// folder/data) into folder as windir, then starts the server's maintenance and, on a loopback
    /// port, its sessions behind the licence check. Returns the alive announcement it would send.
    /// </summary>
    public static string StartServer(string folder, out TcpListener listener, out DDSServerMaintenanceModule maintenance)
    {
        string dataPath = System.IO.Path.Combine(folder, "data");
        System.IO.Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("windir", folder);
        ClientPolicyManager policy = new ClientPolicyManager(false);
        policy.CreateDefaultPolicy();
        policy.SetStringValue("PrimaryServer", "TESTSERVER");
        policy.Save();
        ServerPolicyManager serverPolicy = new ServerPolicyManager(false);
        serverPolicy.CreateDefaultPolicy();
        serverPolicy.SetStringValue("DataPath", dataPath);
        serverPolicy.Save();
        using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(ServerInstanceInfo.InstanceRegistryKey))
        {
            rk.SetValue("DatabasePath", folder);
        }

        RemoteEndPointTracker tracker = new RemoteEndPointTracker();
        string err = "";
        Assert.True(tracker.Init(ref err), err);
        maintenance = new DDSServerMaintenanceModule();
        maintenance.Start("TESTSERVER");
        BackupDataManager manager = maintenance.GetBackupDataManager();
        // The server's default port, where a folder delete (which knows only the server's address) connects.
        listener = new TcpListener(IPAddress.Loopback, 48998);
        listener.Start();
        listener.BeginAcceptTcpClient(OnAccept, new object[] { listener, manager, tracker });
        return "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "\n0\n100000000\n9\n0\n"
            + policy.GetStringValue("LBNetworkNameLAN") + "\nTESTSERVER\n" + Guid.NewGuid();
    }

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
        DDSServerCommsEngineAsync comms = new DDSServerCommsEngineAsync(client.GetStream(), (BackupDataManager)state[1], true, tracker.Key, tracker.IV,
            "TESTSERVER", tracker.ProductKey, (IPEndPoint)client.Client.RemoteEndPoint);
        // The server's listener also hears these (its policy reload, a client resync); here nothing follows them.
        comms.m_eventClientResyncEvent += delegate { };
        comms.m_eventServerPolicyChangedEvent += delegate { };
        comms.DoRecieveBackupData();
    }
}

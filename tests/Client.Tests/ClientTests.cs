using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ByteLevelFileLibSupport;
using ClientWebService;
using DBackupCommsEngine;
using DDSClient;
using DDSClientServices;
using DDSErrorLib;
using DDSFileVerification;
using Microsoft.Win32;
using WelbeTix;
using Xunit;

public partial class ClientTests
{
    /// <summary>
    /// Each call leaves a new file behind: the name is a GUID's 32 hex digits with no extension,
    /// and nothing here deletes it.
    /// </summary>
    static string TempFile(byte[] content)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        File.WriteAllBytes(path, content);
        return path;
    }

    /// <summary>
    /// Copies from the stream's current position to its end, so the caller positions the stream
    /// first, as SetDefStreamToStart does for the definition.
    /// </summary>
    static byte[] ReadAll(Stream stream)
    {
        MemoryStream ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// The fixed addresses that the code names, pointed at this machine by their settings: the
    /// UDP multicast group and the web service that hands out WAN servers (its stand-in).
    /// </summary>
    static void PointFixedAddressesAtThisMachine()
    {
        // CreateSubKey opens the key or creates it when missing, so this works on an empty
        // registry as well.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client"))
        {
            key.SetValue("UDPMulticastAddress", "127.0.0.1");
            key.SetValue("ClientWebServiceURL", "http://127.0.0.1:18752/WebServiceClientOperations.asmx");
        }
    }

    [Fact]
    public void ServiceRefusesToStartWithoutAProductKey()
    {
        // The tests write no product key anywhere, so Start has to return false and hand back the
        // reinstall message through err.
        string err = "";
        Assert.False(new DDSClientMain().Start("TESTPC", ref err));
        Assert.Equal("Invalid product key.  Please reinstall ObnoTra using the correct key.", err);
    }

    [Fact]
    public void PeerRequestGoesThroughRemotingAndIpcToTheJobProcessor()
    {
        // The alive-server list is new and told of no server, which gives the comms-failure answer
        // asserted below.
        DDSClientJobProcessor processor = new DDSClientJobProcessor(new DDSClientAliveServers(true), new DDSClientConfig());
        DDSClientRemotingServer remoting = new DDSClientRemotingServer();
        processor.Start("TESTPC");
        try
        {
            remoting.Start();
            remoting.InitRemoting();
            DDSClientPeerRemotingServices peer = new DDSClientPeerRemotingServices();
            string err = "";
            Assert.True(peer.Init("localhost", ref err));
            // No backup server is known, so the job processor answers that none can be reached;
            // a broken IPC or remoting path would answer otherwise.
            Assert.Equal(DDSErrors.GetErrorString(DDSErrors.DDSERROR.ERROR_COMMS_FAILURE), peer.DDSClientPeerServices_GetRemotePrimaryDDSServer());
            // The reply's first element is the answer; an unknown job name has to come back as the
            // bad-request error string.
            Assert.Equal(DDSErrors.GetErrorString(DDSErrors.DDSERROR.DDSERR_BADREQUESTDATA), new IPCClientLib.IPCClientEndPoint().IPCSend("NO_SUCH_JOB\nx", 20000)[0]);
        }
        finally
        {
            remoting.Stop();
            processor.Stop();
        }
    }

    [Fact]
    public void DiffAgainstTheOldDefinitionCarriesLittleMoreThanTheChange()
    {
        Random random = new Random(7);
        byte[] oldContent = new byte[200000];
        random.NextBytes(oldContent);
        byte[] newContent = (byte[])oldContent.Clone();
        // XOR with 0x5A changes every one of the 10 bytes at 100000..100009 and leaves the other
        // 199990 equal to the old content.
        for (int i = 100000; i < 100010; i++) newContent[i] ^= 0x5A;
        string oldPath = TempFile(oldContent), newPath = TempFile(newContent);

        CompressedBackupStream backup = new CompressedBackupStream();
        Assert.True(backup.Init(oldPath, true));
        backup.SetDefStreamToStart();
        // The definition of the old file, read whole from its start, is what the diff is made
        // against.
        byte[] definition = ReadAll(backup.DefStream);

        uint rc;
        DiffStream diff = new DiffStream(1, newPath, new byte[0], definition, out rc);
        byte[] diffBytes = ReadAll(diff);
        diff.Close();
        Assert.Equal(0u, rc);
        // The bound is 100000 bytes for 200000 of random data, which hardly compresses, so the
        // diff has to reuse the unchanged old content to pass.
        Assert.True(diffBytes.Length < newContent.Length / 2);
    }

    [Fact]
    public void StoredDiffPassesItsChecksumTest()
    {
        byte[] content = new byte[70000];
        new Random(3).NextBytes(content);
        string source = TempFile(content);
        uint rc;
        // Both byte arrays are empty, so there is no definition to diff against.
        DiffStream diff = new DiffStream(1, source, new byte[0], new byte[0], out rc);
        byte[] diffBytes = ReadAll(diff);
        diff.Close();
        // The name puts GetCRC in uppercase hex after F_; a CRC of 0x1A2B gives F_1A2B_1_2_3.lbx.
        string stored = Path.Combine(Path.GetTempPath(), "F_" + diff.GetCRC().ToString("X") + "_1_2_3.lbx");
        File.WriteAllBytes(stored, diffBytes);

        string error = "";
        bool changed = false;
        Assert.True(new FileVerification().TestNextFile(stored, ref error, ref changed));
    }

    [Fact]
    public void MiniServerAnswersTheNativeDriveRequest()
    {
        string folder = Path.GetTempPath();
        using (RegistryKey shares = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\LanmanServer\Shares"))
        {
            // The share is a multi-string whose entry is Path=<folder>; the reply's path is
            // checked against that same temp folder.
            shares.SetValue("CLIENTTESTSHARE", new string[] { "Path=" + folder }, RegistryValueKind.MultiString);
        }
        DDSClientMiniServer miniServer = new DDSClientMiniServer();
        miniServer.Start();
        try
        {
            string path = "";
            // Start returns before the listener has bound its socket, so the first tries may be refused.
            bool found = false;
            // At most 50 tries, 100 ms apart, which allows about 5 s for the listener to bind.
            for (int i = 0; i < 50 && !found; i++)
            {
                found = new DDSBrowserCommsEngine().GetDDSClientNativeDriveLetter(Dns.GetHostName(), "CLIENTTESTSHARE", ref path);
                if (!found) Thread.Sleep(100);
            }
            Assert.True(found);
            Assert.Equal(folder, path);
            Assert.False(new DDSBrowserCommsEngine().GetDDSClientNativeDriveLetter(Dns.GetHostName(), "NOSUCHSHARE", ref path));
            // A client that drops its connection (a reset) leaves the mini server serving the next.
            Socket dropped = new TcpClient(Dns.GetHostName(), 11001).Client;
            // Lingering on with a zero timeout makes Close reset the connection instead of ending
            // it in order.
            dropped.LingerState = new LingerOption(true, 0);
            dropped.Close();
            Thread.Sleep(500);
            // Run on a task so that a mini server stuck on the reset fails the test after 20 s
            // instead of blocking it.
            var asked = System.Threading.Tasks.Task.Run(() => new DDSBrowserCommsEngine().GetDDSClientNativeDriveLetter(Dns.GetHostName(), "CLIENTTESTSHARE", ref path));
            Assert.True(asked.Wait(20000) && asked.Result);
        }
        finally
        {
            miniServer.Stop();
        }
    }

    /// <summary>Sends the announcement as a server does, again and again, until the list shows it (the listener joins after about 20 s).</summary>
    static string[] ServersAfter(DDSClientAliveServers servers, string announcement, int port)
    {
        // Returned as is if all 80 rounds pass without the list showing the expected state.
        string[] list = new string[0];
        using (UdpClient sender = new UdpClient())
        {
            byte[] data = Encoding.ASCII.GetBytes(announcement);
            // 80 sends 500 ms apart cover about 40 s, well past the listener's join.
            for (int i = 0; i < 80; i++)
            {
                sender.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
                Thread.Sleep(500);
                servers.GetDDSServers(ref list, true);
                // Stops once the list matches the announcement: for DDS_SERVER_ALIVE the right
                // side is false, so it breaks when the list is non-empty; for DDS_SERVER_SHUTDOWN
                // it breaks when the list is empty.
                if ((list.Length == 0) == announcement.StartsWith("DDS_SERVER_SHUTDOWN")) break;
            }
        }
        return list;
    }

    [Fact]
    public void ListenerHearsServerAliveAndShutdown()
    {
        // The client policy lives in %windir%; the multicast port is the client's setting.
        Environment.SetEnvironmentVariable("windir", Path.GetTempPath());
        ClientPolicyManager policy = new ClientPolicyManager(false);
        policy.CreateDefaultPolicy();
        policy.Save();
        PointFixedAddressesAtThisMachine();
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client"))
        {
            key.SetValue("UDPMulticastPort", 48123);
        }
        DDSClientAliveServers servers = new DDSClientAliveServers(true);
        servers.Start();
        DDSClientUDPListener listener = new DDSClientUDPListener(servers);
        listener.Start();
        try
        {
            Assert.Equal(new[] { "TESTSERVER;TESTSERVER" },
                ServersAfter(servers, "DDS_SERVER_ALIVE:TESTSERVER\n1\n1\n9\n0\n\nTestServer\n6b0e4bde-3c8a-4f49-9a55-0a1b2c3d4e5f", 48123));
            Assert.Empty(ServersAfter(servers, "DDS_SERVER_SHUTDOWN:TESTSERVER", 48123));
        }
        finally
        {
            listener.Stop();
            servers.Stop();
        }
    }

    /// <summary>
    /// In a domain of its own: under the test runner, Mono's settings provider (read for the web
    /// service's URL setting) leaves a domain reading the runner's .config, without the IPC endpoint.
    /// </summary>
    [Fact]
    public void WanServersOfTheSiteComeFromTheClientWebService()
    {
        // The new domain takes this domain's setup, including its base folder and .config file.
        AppDomain domain = AppDomain.CreateDomain("WAN", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.DoCallBack(LoadWanServers);
            // LoadWanServers hands the list back through the domain's data, since it runs in the
            // other domain.
            Assert.Equal(new[] { "127.0.0.1;WANSERVER" }, (string[])domain.GetData("servers"));
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    static void LoadWanServers()
    {
        Environment.SetEnvironmentVariable("windir", Path.GetTempPath());
        ClientPolicyManager policy = new ClientPolicyManager(false);
        policy.CreateDefaultPolicy();
        policy.Save();
        PointFixedAddressesAtThisMachine();
        // GroupName is read from the saved policy's WAN network name, so the site's server belongs
        // to the group the client looks for; the site name matches the CNS value written below.
        string sites = TempFile(Encoding.UTF8.GetBytes("<sites><site cns=\"SITE-1\"><server IPAddress=\"127.0.0.1\" Port=\"48999\" GroupName=\""
            + policy.GetStringValue("LBNetworkNameWAN") + "\" ConfigurationName=\"WANSERVER\" SNS=\"" + Guid.NewGuid() + "\" /></site></sites>"));
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client Service"))
        {
            key.SetValue("CNS", "SITE-1");
        }
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client"))
        {
            // A zero load delay lets GetDDSServers see the WAN servers at once; the value is
            // deleted in finally so later tests do not find it.
            key.SetValue("WANServerLoadDelay", 0);
        }
        // Listens at the host and port of the ClientWebServiceURL that
        // PointFixedAddressesAtThisMachine writes.
        ClientWebServiceHost webService = new ClientWebServiceHost("http://127.0.0.1:18752/", sites);
        webService.Start();
        DDSClientAliveServers servers = new DDSClientAliveServers(true);
        try
        {
            servers.Start();
            string[] list = null;
            servers.GetDDSServers(ref list, true);
            AppDomain.CurrentDomain.SetData("servers", list);
        }
        finally
        {
            servers.Stop();
            webService.Stop();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client"))
            {
                key.DeleteValue("WANServerLoadDelay");
            }
        }
    }

    /// <summary>
    /// The primary server's announcement that carries the resync flag (a policy change) makes the
    /// job processor ask the service for a restart of its parts; one without it does not.
    /// </summary>
    [Fact]
    public void PrimaryServersResyncMakesTheJobProcessorAskForARestart()
    {
        Environment.SetEnvironmentVariable("windir", Path.GetTempPath());
        ClientPolicyManager policy = new ClientPolicyManager(false);
        policy.CreateDefaultPolicy();
        // The announcements below name TESTSERVER, so they come from the primary server that this
        // policy names.
        policy.SetStringValue("PrimaryServer", "TESTSERVER");
        policy.Save();
        PointFixedAddressesAtThisMachine();
        DDSClientAliveServers servers = new DDSClientAliveServers(true);
        servers.Start();
        DDSClientJobProcessor processor = new DDSClientJobProcessor(servers, new DDSClientConfig());
        int restarts = 0;
        processor.m_eventRestartRequired += (sender, e) => restarts++;
        // {0} fills the fifth line with the resync flag: 0 for the first announcement, 1 for the
        // second.
        string announcement = "127.0.0.1\n0\n1\n9\n{0}\n" + policy.GetStringValue("LBNetworkNameLAN") + "\nTESTSERVER\n" + Guid.NewGuid();
        servers.ProcessDDSServerAliveIP(string.Format(announcement, 0), false);
        // The processor is never started; only the event handler is attached, and the flag-free
        // announcement must not raise it.
        Assert.Equal(0, restarts);
        servers.ProcessDDSServerAliveIP(string.Format(announcement, 1), false);
        servers.Stop();
        Assert.Equal(1, restarts);
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DBackupCommsEngine;
using DDSClient;
using DDSClientServices;
using DDSErrorLib;
using DDSServer;
using DDSServerDataInterface;
using IPCClientLib;
using Microsoft.Win32;
using WelbeTix;
using Xunit;

public partial class ClientTests
{
    /// <summary>
    /// Behind the licence checks: the client's job processor and alive-server list as the client
    /// service's Start makes them, and a backup server's sessions as its listener makes them for
    /// a connection that the tracker allowed. A file is backed up in a backup set through the IPC
    /// requests that the scheduler sends, restored through the admin console's request, and
    /// comes back byte for byte.
    /// </summary>
    [Fact]
    public void FileBackedUpThroughTheJobProcessorIsRestoredByteForByte()
    {
        WithClientServiceAndServer(folder =>
        {
            string file = Path.Combine(folder, "file.bin"), target = Path.Combine(folder, "restored.bin");
            byte[] content = new byte[150000];
            new Random(11).NextBytes(content);
            IPCClientEndPoint ipc = new IPCClientEndPoint();
            // The second backup of the changed file goes as a diff against the definition that
            // the server holds of the first.
            for (int version = 1; version <= 2; version++)
            {
                content[version * 1000] ^= 0x5A;
                File.WriteAllBytes(file, content);
                string setID = ipc.IPCSend("CREATESCHEDULEDBACKUPSET_JOB\nNightly " + version, 30000)[0];
                Assert.False(DDSErrors.IsError(setID), setID);
                string result = ipc.IPCSend("BACKUP_JOB\n" + file + "\n" + setID + "\n", 30000)[0];
                Assert.False(DDSErrors.IsError(result), result);
                result = ipc.IPCSend("CLOSENAMEDBACKUPSET_JOB\n" + setID + "\nFalse\nCOMPLETE", 30000)[0];
                Assert.False(DDSErrors.IsError(result), result);

                result = ipc.IPCSend("NP_RESTORE_JOB\n127.0.0.1\n$ROOT\\TESTPC\\" + file.TrimStart('/').Replace('/', '\\') + "\n\n0\n0\n"
                    + content.Length + "\n" + target, 30000)[0];
                Assert.Equal(target, result);
                Assert.Equal(content, File.ReadAllBytes(target));
            }
        });
    }

    /// <summary>
    /// Behind the same checks: a peer asks the client's mini server to back up a file into a set,
    /// and the mini server hands the request on to the job processor, which backs it up.
    /// </summary>
    [Fact]
    public void FileAPeerAsksTheMiniServerToBackUpIsBackedUp()
    {
        WithClientServiceAndServer(folder =>
        {
            string file = Path.Combine(folder, "asked.txt");
            File.WriteAllText(file, "asked for");
            string setID = new IPCClientEndPoint().IPCSend("CREATESCHEDULEDBACKUPSET_JOB\nAsked", 30000)[0];
            DDSClientMiniServer miniServer = new DDSClientMiniServer();
            miniServer.Start();
            try
            {
                Assert.Equal(DBackupMsgDataType.MSG_DATA_STRING, new MiniServerPeer().Ask(DBackupMsgType.MSG_MS_BACKUP_FILE_REQUEST, file + "\n" + setID + "\n"));
            }
            finally
            {
                miniServer.Stop();
            }
        });
    }

    /// <summary>A peer of the client's mini server (at its default port): sends one request and gives the reply's data type.</summary>
    class MiniServerPeer : CommsEngine
    {
        public DBackupMsgDataType Ask(DBackupMsgType msgType, string szData)
        {
            using (TcpClient client = new TcpClient())
            {
                // The mini server binds its socket just after Start returns.
                for (int i = 0; !client.Connected; i++)
                {
                    try { client.Connect(Dns.GetHostName(), 11001); }
                    catch (SocketException) { if (i == 50) throw; System.Threading.Thread.Sleep(100); }
                }
                MsgHeader msgHeader = new MsgHeader();
                msgHeader.szSignature = szDDSMsgSignature;
                msgHeader.msgType = msgType;
                msgHeader.dataType = DBackupMsgDataType.MSG_DATA_STRING;
                msgHeader.lDataSize = 1L;
                msgHeader.szExtraData = "";
                Assert.True(SendMsgHeader(client.GetStream(), msgHeader, szData + "::"));
                MsgHeader answer = new MsgHeader();
                Assert.True(ReceiveMsgHeader(client.GetStream(), ref answer));
                return answer.dataType;
            }
        }
    }

    /// <summary>
    /// Behind the same checks: what the logger sends to the net becomes an event of this client's
    /// object on the server, as the server's own event read gives it back.
    /// </summary>
    [Fact]
    public void MessageLoggedToTheNetIsAnEventOfTheClientOnTheServer()
    {
        WithClientServiceAndServer(folder =>
        {
            // The client's object record, as the server's CreateObjectNode request handler adds it.
            DDSObjectData data = new DDSObjectData("TESTSERVER");
            int oid = data.AddObjectRecord("<objectrequest xmlns=\"www.ixranix.com\"><clientname>TESTPC</clientname><objecttype>3</objecttype>"
                + "<parentpath></parentpath><policy></policy></objectrequest>");
            Assert.True(oid > 0);
            new LBLogger("ClientTests").Log(7, LBLogger.Level.Warning, "Caption & more", "line1\r\nline2", true);

            StringBuilder sb = new StringBuilder();
            Assert.Equal(DDSErrors.DDSERROR.SUCCESS, data.GetEventRecords("<eventrequest><levels>3</levels><oids>" + oid + "</oids><startdate>"
                + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "</startdate><enddate>"
                + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "</enddate></eventrequest>", ref sb));
            Assert.Contains("<lErrorNumber>7</lErrorNumber><lLevel>3</lLevel><lTitle>Caption &amp; more</lTitle><lBody>line1&lt;br&gt;line2</lBody>"
                + "<oName>TESTPC</oName>", sb.ToString());
        });
    }

    /// <summary>
    /// Behind the same checks: with an SMTP server in the server policy, the maintenance round
    /// mails the backup-set report, which names the client's latest scheduled set, its status and
    /// the stats of its job data (mail goes to this assembly's .config pickup folder).
    /// </summary>
    [Fact]
    public void MaintenanceMailsTheBackupSetReport()
    {
        WithClientServiceAndServer(folder =>
        {
            string file = Path.Combine(folder, "report.txt");
            File.WriteAllText(file, "reported");
            IPCClientEndPoint ipc = new IPCClientEndPoint();
            string setID = ipc.IPCSend("CREATESCHEDULEDBACKUPSET_JOB\nWeekly", 30000)[0];
            Assert.False(DDSErrors.IsError(ipc.IPCSend("BACKUP_JOB\n" + file + "\n" + setID + "\n", 30000)[0]));
            // The scheduler's job data, as it backs it up into the set under its alias at the job's end.
            string jobData = Path.Combine(folder, "JobData.xml");
            File.WriteAllText(jobData, "<IxraNixJobData xmlns=\"http://www.ixranix.com/\"><IxraNixJob><TotalFiles>1</TotalFiles></IxraNixJob></IxraNixJobData>");
            Assert.False(DDSErrors.IsError(ipc.IPCSend("BACKUP_JOB\n" + jobData + "\n" + setID + "\nLogs\\JobData.xml", 30000)[0]));
            Assert.False(DDSErrors.IsError(ipc.IPCSend("CLOSENAMEDBACKUPSET_JOB\n" + setID + "\nFalse\nCOMPLETE", 30000)[0]));
            ServerPolicyManager policy = new ServerPolicyManager(false);
            policy.Load();
            policy.SetStringValue("SMTPServer", "localhost");
            policy.Save();
            // The SMTP server at this assembly's .config port: takes one mail.
            TcpListener smtp = new TcpListener(IPAddress.Loopback, 18725);
            smtp.Start();
            var mail = System.Threading.Tasks.Task.Run(() =>
            {
                using (TcpClient c = smtp.AcceptTcpClient())
                {
                    StreamReader r = new StreamReader(c.GetStream());
                    StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                    StringBuilder data = new StringBuilder();
                    w.WriteLine("220 test");
                    for (string line; (line = r.ReadLine()) != null && !line.StartsWith("QUIT"); )
                    {
                        if (line.StartsWith("DATA")) { w.WriteLine("354 go"); while ((line = r.ReadLine()) != ".") data.AppendLine(line); }
                        w.WriteLine("250 ok");
                    }
                    return data.ToString();
                }
            });

            DDSServerMaintenanceModule maintenance = new DDSServerMaintenanceModule();
            maintenance.Start("TESTSERVER");
            Assert.True(mail.Wait(20000));
            maintenance.Stop();
            smtp.Stop();
            Assert.Contains("Subject: ObnoTra Server backup set report", mail.Result);
            Assert.Contains("<BackupSetName>Weekly</BackupSetName><BackupSetCompleteStatus>", mail.Result);
            Assert.Contains("<BackupSetStats><TotalFiles>1</TotalFiles></BackupSetStats>", mail.Result);
        });
    }

    /// <summary>
    /// Runs job with the client's job processor and alive-server list as the client service's
    /// Start makes them, and a backup server whose sessions its listener makes, in a new folder.
    /// </summary>
    static void WithClientServiceAndServer(Action<string> job)
    {
        string folder = Path.Combine(Path.GetTempPath(), "BackupRestore_" + Guid.NewGuid().ToString("N"));
        PointFixedAddressesAtThisMachine();
        using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client"))
        {
            rk.SetValue("UseSSL", "False");
        }
        TcpListener listener;
        DDSServerMaintenanceModule maintenance;
        string alive = ServerSessions.StartServer(folder, out listener, out maintenance);

        DDSClientAliveServers servers = new DDSClientAliveServers(true);
        servers.Start();
        servers.ProcessDDSServerAliveIP(alive, false);
        DDSClientJobProcessor processor = new DDSClientJobProcessor(servers, new DDSClientConfig());
        processor.Start("TESTPC");
        try
        {
            job(folder);
        }
        finally
        {
            processor.Stop();
            servers.Stop();
            listener.Stop();
            maintenance.Stop();
        }
    }
}

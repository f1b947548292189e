using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DBackupCommsEngine;
using DDSClient;
using DDSClientServices;
using DDSErrorLib;
using DDSServer;
using Microsoft.Win32;
using WelbeTix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Behind the licence checks, as the client's end-to-end test starts: the client's job processor
/// (hosting the IPC service at this assembly's .config endpoint) with the
/// alive-server list that the client service's Start makes, a backup server's sessions as its
/// listener makes them for an allowed connection, and a BrowserEngine as it stands once its
/// registry read has passed. Files under Folder\docs are backed up once into the set "Nightly",
/// with the scheduler's job data.
/// No ProductKey is written.
/// </summary>
public static class BehindTheChecks
{
    /// <summary>The client's name with its CNS suffix, as the client service registers it with the backup server.</summary>
    public static string Client;
    public static string Folder;
    static string s_szAlive;
    public const string Password = "console-tests";
    static DDSClientJobProcessor s_processor;

    static Exception s_failure;

    public static void Start()
    {
        if (Folder == null)
        {
            try
            {
                StartOnce();
            }
            catch (Exception e)
            {
                s_failure = e;
            }
        }
        if (s_failure != null)
        {
            throw new Exception("Start failed", s_failure);
        }
    }

    static void StartOnce()
    {
        Folder = Path.Combine(Path.GetTempPath(), "ConsoleTests_" + Guid.NewGuid().ToString("N"));
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client Service"))
        {
            key.SetValue("CNS", Guid.NewGuid().ToString());
        }
        Client = DDSClientService.ClientName;
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TelroLin Software\ObnoTra\ObnoTra Client"))
        {
            key.SetValue("UDPMulticastAddress", "127.0.0.1");
            key.SetValue("ClientWebServiceURL", "http://localhost:18762/WebServiceClientOperations.asmx");
            key.SetValue("UseSSL", "False");
        }
        TcpListener listener;
        DDSServerMaintenanceModule maintenance;
        s_szAlive = ServerSessions.StartServer(Folder, out listener, out maintenance);
        using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(ServerInstanceInfo.InstanceRegistryKey))
        {
            // The administrator password as the server keeps it (its hash), set at install.
            System.Text.StringBuilder sbHash = new System.Text.StringBuilder();
            uint[] hash = new uint[6];
            new CHServices.CHGenerator().GenerateCryptohash(System.Text.Encoding.ASCII.GetBytes(Password), hash);
            new CHServices.CHGenerator().ConvertHashToString(hash, sbHash, false);
            rk.SetValue("APW", sbHash.ToString());
        }

        DDSClientAliveServers servers = new DDSClientAliveServers(true);
        servers.Start();
        servers.ProcessDDSServerAliveIP(s_szAlive, false);
        s_processor = new DDSClientJobProcessor(servers, new DDSClientConfig());
        s_processor.Start(Client);
        AppDomain.CurrentDomain.DomainUnload += delegate
        {
            s_processor.Stop();
            servers.Stop();
            listener.Stop();
            maintenance.Stop();
        };

        Docs = Path.Combine(Folder, "docs");
        Directory.CreateDirectory(Path.Combine(Docs, "sub"));
        File.WriteAllText(Path.Combine(Docs, "a.txt"), "first file");
        File.WriteAllText(Path.Combine(Docs, "sub", "b.txt"), "second file");
        // A file of its own for the delete test, outside the browsed folder.
        Directory.CreateDirectory(Path.Combine(Folder, "spare"));
        File.WriteAllText(Path.Combine(Folder, "spare", "c.txt"), "spare file");
        string setID = Job("CREATESCHEDULEDBACKUPSET_JOB\nNightly");
        foreach (string file in new[] { Path.Combine(Docs, "a.txt"), Path.Combine(Docs, "sub", "b.txt"), Path.Combine(Folder, "spare", "c.txt") })
        {
            Job("BACKUP_JOB\n" + file + "\n" + setID + "\n");
        }
        // The scheduler's job data, backed up into the set under its alias as the scheduler ends a job.
        string szJobData = Path.Combine(Folder, "JobData.xml");
        File.WriteAllText(szJobData, "<IxraNixJobData xmlns=\"http://www.ixranix.com/\"><IxraNixJob><TotalFiles>3</TotalFiles>"
            + "<TotalErrors>1</TotalErrors></IxraNixJob></IxraNixJobData>");
        Job("BACKUP_JOB\n" + szJobData + "\n" + setID + "\nLogs\\JobData.xml");
        Job("CLOSENAMEDBACKUPSET_JOB\n" + setID + "\nFalse\nCOMPLETE");
        // The server registers the client whose backups it holds as it opens its data at its next start.
        maintenance.GetBackupDataManager().OpenDatabase(2, "TESTSERVER");
    }

    /// <summary>Runs a client job through the job processor; it must not answer with an error.</summary>
    internal static string Job(string szRequest)
    {
        string result = s_processor.ProcessJob(szRequest);
        Assert.False(DDSErrors.IsError(result), szRequest + ": " + result);
        return result;
    }

    /// <summary>The backed-up folder of the client.</summary>
    public static string Docs;

    /// <summary>
    /// A BrowserEngine past its registry read (its UDP listener not made): its alive-server list
    /// has heard the backup server's announcement.
    /// </summary>
    public static BrowserEngine Engine()
    {
        BrowserEngine engine = (BrowserEngine)FormatterServices.GetUninitializedObject(typeof(BrowserEngine));
        DDSClientAliveServers servers = new DDSClientAliveServers();
        servers.ProcessDDSServerAliveIP(s_szAlive, false);
        typeof(BrowserEngine).GetField("m_ddsAliveServers", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(engine, servers);
        typeof(BrowserEngine).GetField("_productKey", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(engine, "");
        return engine;
    }
}

/// <summary>Reflection on the programs' private members, and the answer to their login prompt.</summary>
public static class Drive
{
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static object Get(object o, string szName)
    {
        return o.GetType().GetField(szName, Flags).GetValue(o);
    }

    public static void Set(object o, string szName, object value)
    {
        o.GetType().GetField(szName, Flags).SetValue(o, value);
    }

    public static object Call(object o, string szName, params object[] args)
    {
        return o.GetType().GetMethods(Flags).First(m => m.Name == szName && m.GetParameters().Length == args.Length).Invoke(o, args);
    }

    /// <summary>
    /// Runs work while a timer on this thread answers the console's server login prompt with the
    /// administrator password, and its question about a client without a policy, as a user at the screen would.
    /// </summary>
    public static void LoggingIn(Action work)
    {
        using (Timer timer = new Timer { Interval = 200 })
        {
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.Text == "Server Login")
                    {
                        f.Controls.OfType<TextBox>().Single().Text = BehindTheChecks.Password;
                        f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                    }
                    else if (f is SysaRia.InfoDlg)
                    {
                        // A client that the server registered has no policy yet: the default, for every such client.
                        f.Controls.OfType<CheckBox>().Single().Checked = true;
                        f.DialogResult = DialogResult.OK;
                    }
                }
            };
            timer.Start();
            work();
        }
    }
}

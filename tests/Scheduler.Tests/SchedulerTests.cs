using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using AlmeVo;
using AlneMex;
using IPCLibSupport.IPCMessageTypes;
using IPCServerLib;
using Microsoft.CSharp;
using Microsoft.Win32;
using WelbeTix;
using Xunit;

// The scheduler (007 AlmeVo, 008 PribeTix) through its own code, against the client service's IPC service (020).
// The worker, the service and the IPC server use machine-wide names: a class's tests run one at a time.
public class SchedulerTests : IDisposable
{
    const string SchedulerKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Scheduler";
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "SchedulerTests");
    readonly ServiceHost m_host;
    readonly Thread[] m_answerers;
    volatile bool m_done;
    readonly List<string> m_requests = new List<string>();
    Func<string, string> m_answer = req => "Success.";

    // The client service's side: the IPC service of 020 at the address in the scheduler's config.
    public SchedulerTests()
    {
        if (Directory.Exists(m_dir)) Directory.Delete(m_dir, true);
        Directory.CreateDirectory(Path.Combine(m_dir, "data", "sub"));
        File.WriteAllText(Path.Combine(m_dir, "data", "a.txt"), "a");
        // b.tmp is excluded by the policy's global filter, so only a.txt and sub/c.txt count: 2
        // files.
        File.WriteAllText(Path.Combine(m_dir, "data", "b.tmp"), "b");
        File.WriteAllText(Path.Combine(m_dir, "data", "sub", "c.txt"), "c");
        Environment.SetEnvironmentVariable("windir", m_dir);

        m_host = new ServiceHost(typeof(IPCServerService), new Uri("http://localhost:18731/IPCServerService"));
        m_host.AddServiceEndpoint(typeof(IIPCServerService), new BasicHttpBinding(), "");
        m_host.Open();
        // The queues are set up after the host opens and before the answering threads poll them.
        IPCServerService.InitQueues();
        // LogToNet requests are completed without being recorded, so m_requests holds only
        // on-demand requests.
        m_answerers = new[] { Answer(IPCMessageType.OnDemandIPC, true), Answer(IPCMessageType.LogToNetIPC, false) };
    }

    Thread Answer(IPCMessageType type, bool record)
    {
        var t = new Thread(() =>
        {
            while (!m_done)
            {
                bool timedOut;
                // The 200 ms wait lets the loop see m_done, so Dispose's Join returns soon after.
                OnDemandJobItem job = IPCServerService.GetNextJob(type, 200, out timedOut);
                if (job == null) continue;
                if (!record) { job.SetComplete("Success."); continue; }
                // Kinds reads the list from the test thread.
                lock (m_requests) m_requests.Add(job.Request);
                job.SetComplete(m_answer(job.Request));
            }
        });
        t.Start();
        return t;
    }

    public void Dispose()
    {
        m_done = true;
        foreach (Thread t in m_answerers) t.Join();
        m_host.Close();
    }

    string[] Kinds() { lock (m_requests) return m_requests.Select(r => r.Split('\n')[0]).ToArray(); }

    bool WaitFor(string kind, int seconds)
    {
        // Polls every 100 ms: seconds * 10 tries.
        for (int i = 0; i < seconds * 10; i++, Thread.Sleep(100))
            if (Kinds().Contains(kind)) return true;
        return false;
    }

    // A policy that watches data/ (.tmp excluded globally) with a start task and an end task.
    void WritePolicy(string nextTrigger, string szInterval = "Daily")
    {
        var cpm = new ClientPolicyManager(false);
        cpm.CreateDefaultPolicy();
        string task = "<PrePostTask enabled=\"true\"><Executable>touch</Executable><Parameters>{0}</Parameters><Stage>{1}</Stage></PrePostTask>";
        // Whitespace between tags is collapsed so that the Replace calls below can match empty
        // elements.
        cpm.LoadFromString(Regex.Replace(cpm.AsString(), @">\s+</", "></")
            .Replace("<SchedulerInterval>Weekdays<", "<SchedulerInterval>" + szInterval + "<")
            .Replace("<SchedulerRandomizeHours>5<", "<SchedulerRandomizeHours>0<")
            .Replace("<WatchedFolders></WatchedFolders>", "<WatchedFolders><Folder><Path>" + Path.Combine(m_dir, "data") + "</Path><IncludeSubFolders>true</IncludeSubFolders></Folder></WatchedFolders>")
            .Replace("<GlobalFileFilters op=\"Exclude\"></GlobalFileFilters>", "<GlobalFileFilters op=\"Exclude\"><GlobalFileFilter><GlobalFileFilterExt>.tmp</GlobalFileFilterExt></GlobalFileFilter></GlobalFileFilters>")
            .Replace("<PrePostTasks></PrePostTasks>", "<PrePostTasks>" + string.Format(task, Path.Combine(m_dir, "pre"), "Start") + string.Format(task, Path.Combine(m_dir, "post"), "End") + "</PrePostTasks>"));
        cpm.WriteToFile(ClientPolicyManager.PolicyPathname);

        using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(SchedulerKey))
        {
            // Taken after WriteToFile, so it matches the policy file just written.
            rk.SetValue("WELDAVIKClientIniStamp", new FileInfo(ClientPolicyManager.PolicyPathname).LastWriteTime.Ticks.ToString());
            rk.SetValue("NextTriggerTime", nextTrigger);
            rk.SetValue("TaskWaitPeriod", "1");
            rk.DeleteValue("StartRandomizeMinutes", false);
        }
    }

    // As the tray monitor does; the worker opens its side first (a named object lives while a process holds it).
    static void SendFromMonitor(string szMessage)
    {
        Thread.Sleep(1000);
        var comms = new ClientMonitorComms("Monitor2Scheduler");
        comms.OpenIPC(true);
        comms.SetData(szMessage);
        comms.CloseIPC();
    }

    [Fact]
    public void ScheduledBackupRunsAtTheTriggerTimeRetriesWhileBusyAndWritesBackTheNextTrigger()
    {
        WritePolicy(DateTime.Now.AddSeconds(5).ToString());
        string a = Path.Combine(m_dir, "data", "a.txt");
        // a's first BACKUP_JOB is refused as busy and is retried. Requests: 5 busy, 6 retry, 7
        // log, 8 XML.
        int busy = 1;
        m_answer = req =>
        {
            if (req.StartsWith("INFO_JOB")) return "server1";
            // Gives a set ID only if the start task has run and the end task has not.
            if (req.StartsWith("CREATESCHEDULEDBACKUPSET_JOB")) return File.Exists(Path.Combine(m_dir, "pre")) && !File.Exists(Path.Combine(m_dir, "post")) ? "42" : "Error - tasks out of order";
            // Only a is answered as new, so only a gets its own BACKUP_JOB. c's batch answer is
            // "Success.".
            if (req.StartsWith("BACKUPBATCH_JOB\n" + a)) return a + "|new";
            if (req.StartsWith("BACKUP_JOB\n" + a) && busy-- > 0) return "Error - The server is busy.";
            return "Success.";
        };

        var worker = new WELDAVIKScheduleWorker();
        worker.Start("TESTPC");
        Assert.True(WaitFor("CLOSENAMEDBACKUPSET_JOB", 60), string.Join(",", Kinds()));
        // Lets the closing UIMSG_JOB arrive before the list is compared.
        Thread.Sleep(1000);
        worker.Stop();

        Assert.Equal(new[] { "INFO_JOB", "UIMSG_JOB", "CREATESCHEDULEDBACKUPSET_JOB", "BACKUPBATCH_JOB", "BACKUPBATCH_JOB", "BACKUP_JOB", "BACKUP_JOB",
                             "BACKUP_JOB", "BACKUP_JOB", "CLOSENAMEDBACKUPSET_JOB", "UIMSG_JOB" }, Kinds());
        Assert.Equal("BACKUPBATCH_JOB\n" + Path.Combine(m_dir, "data", "sub", "c.txt") + "\n42", m_requests[3]);
        Assert.Equal("BACKUPBATCH_JOB\n" + a + "\n42", m_requests[4]);
        Assert.Equal("BACKUP_JOB\n" + a + "\n42\n", m_requests[6]);
        Assert.Equal("CLOSENAMEDBACKUPSET_JOB\n42\nFalse\nCOMPLETE", m_requests[9]);
        Assert.True(File.Exists(Path.Combine(m_dir, "post")));

        // The log and the job's XML are written to the scheduler's log folder and backed up too.
        string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"TelroLin\ObnoTra Scheduler\Logs");
        string log = m_requests[7].Split('\n')[1], xml = m_requests[8].Split('\n')[1];
        Assert.True(File.Exists(Path.Combine(logFolder, Path.GetFileName(log))));
        Assert.Equal(log + ".xml", xml);
        Assert.Contains("Successfully backed up 2 files", File.ReadAllText(log));
        Assert.Contains("<ClientName>TESTPC</ClientName>", File.ReadAllText(xml));

        // Daily at the policy's start time (09:00), not randomized: tomorrow.
        DateTime next = DateTime.Parse((string)Registry.LocalMachine.OpenSubKey(SchedulerKey).GetValue("NextTriggerTime"));
        // Seconds are dropped, since the trigger is compared to the minute.
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(9), next.AddSeconds(-next.Second));
    }

    [Fact]
    public void StartBackupFromTheMonitorRunsNowAndTheStopEventStopsIt()
    {
        WritePolicy(DateTime.Now.AddDays(2).ToString());
        var stop = new Signaller("BackupStop");
        stop.Open(true, false);
        m_answer = req =>
        {
            if (req.StartsWith("INFO_JOB")) return "server1";
            if (req.StartsWith("CREATESCHEDULEDBACKUPSET_JOB")) return "42";
            // Stop is signalled at the first batch, so one batch is sent and the set closes
            // INCOMPLETE.
            if (req.StartsWith("BACKUPBATCH_JOB")) stop.Set();
            return "Success.";
        };

        var worker = new WELDAVIKScheduleWorker();
        worker.Start("TESTPC");
        SendFromMonitor("StartBackup");
        Assert.True(WaitFor("CLOSENAMEDBACKUPSET_JOB", 30), string.Join(",", Kinds()));
        Thread.Sleep(1000);
        worker.Stop();
        stop.Close();

        Assert.Single(Kinds(), "BACKUPBATCH_JOB");
        Assert.Equal("CLOSENAMEDBACKUPSET_JOB\n42\nFalse\nINCOMPLETE", m_requests.Single(r => r.StartsWith("CLOSENAMEDBACKUPSET_JOB")));
        // The log is the backed-up file whose path runs through the Logs folder.
        string log = m_requests.First(r => r.Contains("\nLogs\\")).Split('\n')[1];
        Assert.Contains("Backup cancelled due to user stop request.", File.ReadAllText(log));
    }

    class Service : PribeTix.PribeTix
    {
        public void Start() { OnStart(new string[0]); }
        public void Power(PowerBroadcastStatus status) { Assert.True(OnPowerEvent(status)); }
        public void End() { OnStop(); }
    }

    [Fact]
    public void ServiceStopsOnSuspendAndStartsAgainOnResume()
    {
        WritePolicy(DateTime.Now.AddDays(2).ToString());
        m_answer = req => "";      // no backup server online: each start request only asks INFO
        var service = new Service();
        service.Start();
        SendFromMonitor("StartBackup");
        Assert.True(WaitFor("INFO_JOB", 10));

        service.Power(PowerBroadcastStatus.Suspend);
        lock (m_requests) m_requests.Clear();
        SendFromMonitor("StartBackup");
        // While suspended, a start request leads to no INFO_JOB within 7 seconds.
        Assert.False(WaitFor("INFO_JOB", 7));

        service.Power(PowerBroadcastStatus.ResumeSuspend);
        SendFromMonitor("StartBackup");
        Assert.True(WaitFor("INFO_JOB", 10));

        // A wake without the user: only ResumeAutomatic comes.
        service.Power(PowerBroadcastStatus.Suspend);
        lock (m_requests) m_requests.Clear();
        service.Power(PowerBroadcastStatus.ResumeAutomatic);
        SendFromMonitor("StartBackup");
        Assert.True(WaitFor("INFO_JOB", 10));
        service.End();
    }

    [Fact]
    public void WithTheSchedulerPeriodNoneOnlyTheBackupsAskedForRun()
    {
        WritePolicy(DateTime.Now.AddSeconds(2).ToString(), "None");
        m_answer = req => req.StartsWith("INFO_JOB") ? "server1" : req.StartsWith("CREATESCHEDULEDBACKUPSET_JOB") ? "42" : "Success.";

        var worker = new WELDAVIKScheduleWorker();
        worker.Start("TESTPC");
        Assert.False(WaitFor("CREATESCHEDULEDBACKUPSET_JOB", 10));
        SendFromMonitor("StartBackup");
        Assert.True(WaitFor("CLOSENAMEDBACKUPSET_JOB", 30), string.Join(",", Kinds()));
        Thread.Sleep(1000);
        worker.Stop();
    }

    [Fact]
    public void ClientServiceCheckStartsTheClientServiceWhenItIsStopped()
    {
        // The client service is an empty ServiceBase program, found through the service control manager stand-in.
        string exe = Path.Combine(m_dir, "SchedulerTestClientService.exe");
        var options = new CompilerParameters(new[] { "System.dll", "System.ServiceProcess.dll" }, exe) { GenerateExecutable = true };
        Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(options, "class S { static void Main() { System.ServiceProcess.ServiceBase.Run(new System.ServiceProcess.ServiceBase { ServiceName = \"S\" }); } }").Errors.HasErrors);
        RegistryKey service = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\ObnoTra Client Service");
        object saved = service.GetValue("ImagePath");
        service.SetValue("ImagePath", exe);

        // Due once the check period (5 minutes) has passed.
        var worker = new WELDAVIKScheduleWorker();
        Func<bool> check = () =>
        {
            // Set in the past before each call, so each check is due. The first starts the
            // service, the second finds it running.
            typeof(WELDAVIKScheduleWorker).GetField("_nextAutoStartClientTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(worker, DateTime.Now.AddHours(-1));
            return (bool)typeof(WELDAVIKScheduleWorker).GetMethod("CheckClientServiceRunningStatus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(worker, null);
        };
        Assert.True(check());
        Assert.False(check());

        // Ends the started program by the process id in its lock file.
        Process.Start("kill", File.ReadAllText("/tmp/SchedulerTestClientService.exe.lock").Trim()).WaitForExit();
        // Puts back the ImagePath found before the test, or removes it if there was none.
        if (saved == null) service.DeleteValue("ImagePath"); else service.SetValue("ImagePath", saved);
    }
}

// The client tray monitor (021 ValneTro) through its own code: the messages and events it shares with the
// services through 015 AlneMex, the services it starts and stops, its dialogs and its Show Popups setting.
// Run under xvfb-run (the monitor is a form); it sets the services' ImagePath and puts the old values back.
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Threading;
using AlneMex;
using DDSClient;
using DDSClientServices;
using DDSErrorLib;
using Microsoft.CSharp;
using Microsoft.Win32;
using Telerik.WinControls.UI;
using ValneTro;
using Xunit;

public class TrayTests : IDisposable
{
    /// <summary>
    /// The trailing backslash lets a service name be appended.
    /// </summary>
    const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
    const string MonitorKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client Monitor\";
    /// <summary>
    /// Index 0 must stay the client service, because the failing-start test replaces its program.
    /// </summary>
    static readonly string[] Services = { "ObnoTra Client Service", "ObnoTra Scheduler Service" };

    readonly object[] m_savedImagePaths = new object[Services.Length];
    readonly object m_savedShowPopups;
    readonly ClientMonitorForm m_form;

    public TrayTests()
    {
        // Each service is an empty ServiceBase program that mono-service can run.
        for (int i = 0; i != Services.Length; i++)
        {
            // Every service runs a ServiceBase program, so stopping and starting behave as for a
            // real service.
            string exe = Program("TrayTestService" + i, "System.ServiceProcess.ServiceBase.Run(new System.ServiceProcess.ServiceBase { ServiceName = \"S\" });");
            m_savedImagePaths[i] = Swap(Registry.LocalMachine, ServicesKey + Services[i], "ImagePath", exe);
        }
        // Set before the form is created, because a form reads ShowPopups when constructed.
        m_savedShowPopups = Swap(Registry.CurrentUser, MonitorKey, "ShowPopups", "True");
        m_form = new ClientMonitorForm();
        // The tests' messages and events reach the form only while its message system runs.
        m_form.StartMessageSystem();
    }

    public void Dispose()
    {
        // Services are stopped before their ImagePath values are put back.
        Call(m_form, "StopServices");
        m_form.StopMessageSystem();
        m_form.Dispose();
        for (int i = 0; i != Services.Length; i++)
        {
            Swap(Registry.LocalMachine, ServicesKey + Services[i], "ImagePath", m_savedImagePaths[i]);
        }
        Swap(Registry.CurrentUser, MonitorKey, "ShowPopups", m_savedShowPopups);
    }

    // The program named, with mainBody as its Main, built once in the temp folder; returns its path.
    static string Program(string name, string mainBody)
    {
        string folder = Path.Combine(Path.GetTempPath(), "TrayTests");
        Directory.CreateDirectory(folder);
        string exe = Path.Combine(folder, name + ".exe");
        // Built only when missing, so a changed mainBody under an existing name needs its exe
        // deleted first.
        if (!File.Exists(exe))
        {
            CompilerParameters options = new CompilerParameters(new[] { "System.dll", "System.ServiceProcess.dll" }, exe) { GenerateExecutable = true };
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(options, "class S { static void Main() { " + mainBody + " } }").Errors.HasErrors);
        }
        return exe;
    }

    // Sets (or, for null, deletes) a registry value the way the product opens its keys; returns the old value.
    static object Swap(RegistryKey root, string subKey, string name, object value)
    {
        // CreateSubKey opens the key writable and creates it if needed. Passing the returned old
        // value back restores it, and null deletes it.
        using (RegistryKey key = root.CreateSubKey(subKey))
        {
            object old = key.GetValue(name);
            if (value == null)
            {
                key.DeleteValue(name, false);
            }
            else
            {
                key.SetValue(name, value);
            }
            return old;
        }
    }

    static object Call(object target, string method, params object[] args)
    {
        // GetMethod throws on overloaded names. Exceptions from the call arrive wrapped in
        // TargetInvocationException.
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    static T Field<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    // A service's message, as the services send it (the scheduler's UI messages as UIMSG_JOB, which the
    // client service's job processor hands on), then the monitor's status tick.
    void SendAndTick(string message, bool uiMessage = false)
    {
        ClientMonitorComms comms = new ClientMonitorComms();
        Assert.True(comms.OpenIPC(true));
        if (uiMessage)
        {
            DDSClientJobProcessor processor = new DDSClientJobProcessor(new DDSClientAliveServers(true), new DDSClientConfig());
            // The job text is "UIMSG_JOB", a newline, then the message. ProcessJob must not return
            // an error.
            Assert.False(DDSErrors.IsError(processor.ProcessJob("UIMSG_JOB\n" + message)));
        }
        else
        {
            Assert.True(comms.SetData(message));
        }
        PropertyInfo current = typeof(ClientMonitorForm).GetProperty("CurrentMessage", BindingFlags.Instance | BindingFlags.NonPublic);
        // Waits up to 50 × 100 ms = 5 s for CurrentMessage to end with the message. Text before it
        // is allowed, and a timeout does not fail here.
        for (int i = 0; i != 50 && !((string)current.GetValue(m_form) ?? "").EndsWith(message); i++)
        {
            Thread.Sleep(100);
        }
        comms.CloseIPC();    // only now: closing the last handle before the monitor opens its own would drop the message
        // The tick makes the icon and tooltip reflect the message.
        Tick();
    }

    void Tick()
    {
        Call(m_form, "timerServiceStatus_Tick", null, EventArgs.Empty);
    }

    string IconState()
    {
        return Field<object>(m_form, "m_currentIconType").ToString();
    }

    [Fact]
    public void StartAndStopRunTheServicesAndTheIconFollowsThemAndTheirMessages()
    {
        Tick();
        Assert.Equal("IT_STOPPED", IconState());

        Call(m_form, "menuItemStart_Click", null, EventArgs.Empty);
        // Each running program leaves a lock file named after its exe in /tmp, so both files mean
        // both services are running.
        Assert.True(File.Exists("/tmp/TrayTestService0.exe.lock") && File.Exists("/tmp/TrayTestService1.exe.lock"));
        Tick();
        Assert.Equal("IT_STARTED", IconState());

        SendAndTick(@"Backup:C:\data\report.doc");
        Assert.Equal("IT_BACKUP", IconState());
        Assert.Equal(@"Backed up 'C:\data\report.doc'", Field<System.Windows.Forms.NotifyIcon>(m_form, "notifyIcon").Text);
        SendAndTick("Warning:The backup server is offline");
        Assert.Equal("IT_WARNING", IconState());

        Call(m_form, "menuItemStop_Click", null, EventArgs.Empty);
        Tick();
        Assert.Equal("IT_STOPPED", IconState());
    }

    [Fact]
    public void StartSaysSoWhenTheClientServiceDoesNotStart()
    {
        // A program that ends at once, as the client service does when its start is refused.
        string exe = Program("TrayTestEnds", "");
        // The return value is ignored. Dispose restores the value saved in the constructor.
        Swap(Registry.LocalMachine, ServicesKey + Services[0], "ImagePath", exe);

        Exception e = Assert.Throws<TargetInvocationException>(() => Call(m_form, "StartServices")).InnerException;
        Assert.Equal("The client service did not start.", e.Message);
    }

    [Fact]
    public void ActivityLogShowsTheMonitorMessagesAndClears()
    {
        // For "Restore:C:\data\notes.txt", the dialog shows "Restore" and "C:\data\notes.txt", so
        // only the first colon splits the message.
        SendAndTick(@"Restore:C:\data\notes.txt");
        using (ActivityLogDlg dialog = new ActivityLogDlg { Owner = m_form })
        {
            Call(dialog, "radMenuItemRefresh_Click", null, EventArgs.Empty);
            RadListView list = Field<RadListView>(dialog, "radListView");
            Assert.Equal(1, list.Items.Count);
            Assert.Equal("Restore", list.Items[0][1]);
            Assert.Equal(@"C:\data\notes.txt", list.Items[0][2]);

            Call(dialog, "radMenuItemClear_Click", null, EventArgs.Empty);
            Assert.Equal(0, list.Items.Count);
        }
    }

    [Fact]
    public void SchedulerLogsListsTheSchedulersLogFiles()
    {
        // Only the file is removed afterwards. The folder stays.
        string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelroLin/ObnoTra Scheduler/Logs");
        Directory.CreateDirectory(logs);
        string log = Path.Combine(logs, "TrayTest.log");
        File.WriteAllText(log, "Backup started");
        try
        {
            using (SchedulerLogsDlg dialog = new SchedulerLogsDlg())
            {
                Call(dialog, "radMenuItemRefresh_Click", null, EventArgs.Empty);
                Assert.Contains(Field<RadListView>(dialog, "radListView").Items, item => item.Text == "TrayTest.log");
            }
        }
        finally
        {
            File.Delete(log);
        }
    }

    [Fact]
    public void SchedulersMessagesShowInCurrentActivityAndAsPopupsWhenShowPopupsIsOn()
    {
        RadDesktopAlert alert = Field<RadDesktopAlert>(m_form, "radDesktopAlert");
        SendAndTick("InfoFlash:Starting scheduled backup.", true);
        Assert.Equal("Starting scheduled backup.", alert.ContentText);
        using (ActivityLogDlg dialog = new ActivityLogDlg { Owner = m_form })
        {
            Call(dialog, "radMenuItemRefresh_Click", null, EventArgs.Empty);
            RadListView list = Field<RadListView>(dialog, "radListView");
            Assert.Equal("InfoFlash", list.Items[0][1]);
            Assert.Equal("Starting scheduled backup.", list.Items[0][2]);
        }

        // This turns Show Popups off. The next popup leaves the alert's text unchanged, and a new
        // form reads the setting back unchecked.
        Call(m_form, "menuItem6_Click", null, EventArgs.Empty);
        SendAndTick("InfoPopup:Not shown", true);
        Assert.Equal("Starting scheduled backup.", alert.ContentText);
        using (ClientMonitorForm next = new ClientMonitorForm())
        {
            Assert.False(Field<System.Windows.Forms.MenuItem>(next, "menuItem6").Checked);
        }
    }

    [Fact]
    public void StartBackupNowReachesTheScheduler()
    {
        // Opened before the request, so the 5 s GetData wait catches the message.
        ClientMonitorComms scheduler = new ClientMonitorComms("Monitor2Scheduler");
        Assert.True(scheduler.OpenIPC(true));
        Call(m_form, "InitiateRescan");
        string message = "";
        Assert.True(scheduler.GetData(ref message, 5000));
        Assert.EndsWith(":StartBackup", message);
        scheduler.CloseIPC();
    }

    [Fact]
    public void StopCurrentBackupSignalsTheStopAndCancelEvents()
    {
        Signaller stop = new Signaller("BackupStop");
        Signaller cancel = new Signaller("WELDAVIK_ClientCancelOpEvent");
        Assert.True(stop.Open(true, false) && cancel.Open(false, false));
        Call(m_form, "StopRescan");
        Assert.True(stop.IsSignalled());
        Assert.True(cancel.IsSignalled());
        // Reset before closing, in case the named event stays set for whoever opens it next.
        stop.Reset();
        stop.Close();
        cancel.Close();
    }
}

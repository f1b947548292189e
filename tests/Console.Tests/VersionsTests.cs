using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DDSClientServices;
using Microsoft.Win32;
using ShellFileVersionsApp;
using SysaRia;
using Telerik.WinControls.UI;
using Xunit;

/// <summary>
/// The jobs of the file versions browser (027) behind the licence check (see BehindTheChecks),
/// with the client service's remoting and mini servers. Its paths are Windows paths: here
/// "c:\x" is the folder "c:/x" under the working directory, which the client backs up under
/// its drive segment "c:".
/// </summary>
public class VersionsTests
{
    static readonly string Name = "Versions" + Guid.NewGuid().ToString("N");
    static readonly string Folder = "c:\\" + Name;
    /// <summary>The same folder as this system names it.</summary>
    static readonly string Local = "c:/" + Name;
    static bool s_bBackedUp;

    /// <summary>Folder\a.txt (two versions) and sub\b.txt, backed up into a set of their own.</summary>
    static void BackUp()
    {
        BehindTheChecks.Start();
        if (s_bBackedUp) return;
        // The client service's remoting server and mini server, as its Start makes them.
        DDSClientRemotingServer remoting = new DDSClientRemotingServer();
        remoting.Start();
        remoting.InitRemoting();
        DDSClient.DDSClientMiniServer miniServer = new DDSClient.DDSClientMiniServer();
        miniServer.Start();
        AppDomain.CurrentDomain.DomainUnload += delegate { miniServer.Stop(); remoting.Stop(); };
        DDSClientPeerRemotingServices peer = new DDSClientPeerRemotingServices();
        string szDone = "";
        Assert.True(peer.Init(SystemInformation.ComputerName, ref szDone), szDone);
        BrowserEngine engine = BehindTheChecks.Engine();
        Directory.CreateDirectory(Local + "/sub");
        Directory.CreateDirectory(Local + "/empty");
        string szSet;
        Assert.True(engine.CreateNamedBackupSet(peer, Name, out szSet), szSet);
        foreach (string szText in new[] { "old a", "new a file" })
        {
            File.WriteAllText(Local + "/a.txt", szText);
            File.SetLastWriteTime(Local + "/a.txt", DateTime.Now.AddMinutes(szText.Length - 20));
            Assert.True(engine.BackupRemoteFile(peer, Local + "/a.txt", uint.Parse(szSet), out szDone), szDone);
        }
        File.WriteAllText(Local + "/sub/b.txt", "b file");
        Assert.True(engine.BackupRemoteFile(peer, Local + "/sub/b.txt", uint.Parse(szSet), out szDone), szDone);
        Assert.True(engine.CloseNamedBackupSet(peer, uint.Parse(szSet), false, true, out szDone), szDone);
        // Folder + "rt"\d.txt as the client's real-time monitor backs it up: outside any set.
        Directory.CreateDirectory(Local + "rt");
        File.WriteAllText(Local + "rt/d.txt", "d file");
        Assert.True(engine.BackupRemoteFile(peer, Local + "rt/d.txt", 0, out szDone), szDone);
        s_bBackedUp = true;
    }

    /// <summary>
    /// Form1 as Main makes and runs it on szPath once its BrowserEngine has passed the licence
    /// check: the constructor's fields and body, then its load timer (sets, then the path).
    /// </summary>
    static Form1 Open(string szPath, out string szErr)
    {
        BackUp();
        Form1 form = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
        // The constructor's field values (its DefaultSize reads the first two), then its base.
        Drive.Set(form, "m_iStartWidth", 584);
        Drive.Set(form, "m_iStartHeight", 480);
        typeof(RadForm).GetConstructor(Type.EmptyTypes).Invoke(form, null);
        Drive.Set(form, "m_myTimer", new Timer());
        Drive.Set(form, "m_peerServices", new DDSClientPeerRemotingServices());
        Drive.Set(form, "m_BrowserEngine", BehindTheChecks.Engine());
        Drive.Set(form, "m_shellIconManager", new ShellIconManager());
        Drive.Set(form, "m_iop", new DDSInteropServices.CDDSLocalInteropServicesClass());
        Drive.Set(form, "m_alTempPreviewPathnames", new ArrayList());
        Drive.Set(form, "_log", new DDSErrorLib.LBLogger("ShellFileVersions"));
        Drive.Set(form, "_readyText", "Ready");
        Drive.Call(form, "InitializeComponent");
        Drive.Set(form, "m_szaCommandLineParams", new[] { szPath });
        object[] args = { "" };
        bool bOK = (bool)Drive.Call(form, "InitMode", args);
        szErr = (string)args[0];
        if (bOK)
        {
            Drive.Call(form, "InitializeImages");
            Drive.Call(form, "InitializeFolderContentsView");
            Drive.Call(form, "InitializeFileVersionsView");
            form.Show();
            Until(() => Drive.Get(form, "m_btnRootTreeNode") != null);
        }
        return form;
    }

    /// <summary>Runs the message loop until done holds (at most a minute).</summary>
    static void Until(Func<bool> done)
    {
        for (DateTime end = DateTime.Now.AddSeconds(60); !done() && DateTime.Now < end; System.Threading.Thread.Sleep(20))
        {
            Application.DoEvents();
        }
        Assert.True(done());
    }

    /// <summary>
    /// Runs work while a timer on this thread answers the dialogs it opens, as a user at the
    /// screen would: answer gets each open window but form.
    /// </summary>
    static void Answering(Form1 form, Action<Form> answer, Action work)
    {
        using (Timer timer = new Timer { Interval = 300 })
        {
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
                {
                    answer(f);
                }
            };
            timer.Start();
            work();
        }
    }

    /// <summary>Clicks the button szText of a window.</summary>
    static void Click(Control window, string szText)
    {
        foreach (Control c in window.Controls)
        {
            if (c is Button && c.Text.Replace("&", "") == szText) ((Button)c).PerformClick();
            else Click(c, szText);
        }
    }

    static RadListView List(Form1 form, string szName)
    {
        return (RadListView)Drive.Get(form, szName);
    }

    /// <summary>Selects the items szNames of the folder list, as the user clicks them.</summary>
    static void Select(Form1 form, params string[] szNames)
    {
        foreach (ListViewDataItem item in List(form, "radListViewFolderContents").Items)
        {
            item.Selected = szNames.Contains(item.Text);
        }
    }

    [Fact]
    public void OpensOnALocalPathAndOnAnotherClientsDriveListingSetsFoldersAndVersions()
    {
        string szErr;
        using (Form1 form = Open(Folder, out szErr))
        {
            Assert.Equal("", szErr);
            RadMultiColumnComboBox sets = (RadMultiColumnComboBox)Drive.Get(form, "radMCComboBackupSets");
            string[] names = sets.Items.Cast<GridViewDataRowInfo>().Select(r => r.Cells[1].Value.ToString()).ToArray();
            Assert.Equal("All Files", names[0]);
            Assert.Contains(Name, names);
            Assert.Equal(new[] { "a.txt", "sub" }, List(form, "radListViewFolderContents").Items.Select(i => i.Text).OrderBy(n => n));
            Select(form, "a.txt");
            // The earlier version under the latest one.
            Assert.Equal(5, ((BaseFileFolderEntry)List(form, "radListViewFileVersions").Items.Single().Tag).m_lOriginalSize);
        }
        // Nothing backed up under it: nothing listed.
        using (Form1 form = Open(Folder + "\\empty", out szErr))
        {
            Assert.Empty(List(form, "radListViewFolderContents").Items);
        }
        // Drive x: is this machine's share c$ (its c:\) mapped: its client's mini server names the drive.
        Directory.CreateDirectory("x:/" + Name);
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Network\x"))
        {
            key.SetValue("RemotePath", "\\\\" + Dns.GetHostName() + "\\c$");
        }
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\LanmanServer\Shares"))
        {
            key.SetValue("c$", new[] { "Path=c:\\" }, RegistryValueKind.MultiString);
        }
        using (Form1 form = Open("x:\\" + Name, out szErr))
        {
            Assert.Equal("", szErr);
            Assert.Equal("\\" + Dns.GetHostName() + "\\" + Folder, ((string[])Drive.Get(form, "m_szaCommandLineParams"))[0]);
            Assert.Equal(new[] { "a.txt", "sub" }, List(form, "radListViewFolderContents").Items.Select(i => i.Text).OrderBy(n => n));
        }
    }

    [Fact]
    public void BackGoesUpOneFolderAndStopsAtTheBrowsingRoot()
    {
        string szErr;
        using (Form1 form = Open(Folder, out szErr))
        {
            Select(form, "sub");
            Drive.Call(form, "radListViewFolderContents_ItemMouseDoubleClick", null, null);
            Assert.Equal(new[] { "b.txt" }, List(form, "radListViewFolderContents").Items.Select(i => i.Text));
            Drive.Call(form, "radButtonUpFolder_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "a.txt", "sub" }, List(form, "radListViewFolderContents").Items.Select(i => i.Text).OrderBy(n => n));
            Assert.Equal(Folder, Drive.Get(form, "m_szOriginalPath"));
            // At the browsing root, Back stays there.
            Drive.Call(form, "radButtonUpFolder_Click", null, EventArgs.Empty);
            Assert.Equal(Folder, Drive.Get(form, "m_szOriginalPath"));
        }
    }

    /// <summary>Runs work answering f's dialogs with answer, and any other with No; the others' texts come back.</summary>
    static string[] Unexpected(Form1 form, Func<Form, bool> answer, Action work)
    {
        var others = new System.Collections.Generic.List<string>();
        Answering(form, f =>
        {
            if (!answer(f) && f.Modal && !(f is SFVARestoreProgressDlg) && !(f is SFVADeleteProgressDlg))
            {
                // Mono's message box paints its text, kept in msgbox_text.
                others.Add(AllText(f) + f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f));
                f.DialogResult = DialogResult.No;
            }
        }, work);
        return others.ToArray();
    }

    static string AllText(Control c)
    {
        return c.Text + " " + string.Join(" ", c.Controls.Cast<Control>().Select(AllText));
    }

    [Fact]
    public void PreviewRestoresTheVersionBesideTheOriginalAndOpensIt()
    {
        string szErr;
        using (Form1 form = Open(Folder, out szErr))
        {
            Select(form, "a.txt");
            List(form, "radListViewFileVersions").Items.Single().Selected = true;
            Assert.Empty(Unexpected(form, f => false, () => Drive.Call(form, "FVCM_PreviewMenuItem_Click", null, EventArgs.Empty)));
            string szPreview = ((ArrayList)Drive.Get(form, "m_alTempPreviewPathnames")).Cast<string>().Single();
            Assert.StartsWith(Folder + "\\~Preview ", szPreview);
            Assert.Equal("old a", File.ReadAllText(szPreview.Replace('\\', '/')));
        }
    }

    [Fact]
    public void RestorePutsTheSelectedFilesAndFoldersBack()
    {
        BackUp();
        File.WriteAllText(Local + "/a.txt", "changed");
        File.Delete(Local + "/sub/b.txt");
        string szErr;
        using (Form1 form = Open(Folder, out szErr))
        {
            Select(form, "a.txt", "sub");
            Assert.Empty(Unexpected(form, f =>
            {
                if (f.Text != "Confirm Restore") return false;
                f.DialogResult = DialogResult.Yes;
                return true;
            }, () => Drive.Call(form, "FCCM_Restore_Click", null, EventArgs.Empty)));
        }
        Assert.Equal("new a file", File.ReadAllText(Local + "/a.txt"));
        Assert.Equal("b file", File.ReadAllText(Local + "/sub/b.txt"));
    }

    [Fact]
    public void DeleteAsksThenDeletesTheSelectedRealTimeFile()
    {
        string szErr;
        using (Form1 form = Open(Folder + "rt", out szErr))
        {
            Select(form, "d.txt");
            bool bAsked = false;
            Assert.Empty(Unexpected(form, f =>
            {
                if (!(f is SFVADeleteConfirmDlg)) return false;
                bAsked = true;
                f.DialogResult = DialogResult.Yes;
                return true;
            }, () => Drive.Call(form, "FCCM_Delete_Click", null, EventArgs.Empty)));
            Assert.True(bAsked);
            Assert.Empty(List(form, "radListViewFolderContents").Items);
        }
    }

    [Fact]
    public void PropertiesShowTheTotalsOfTheSelection()
    {
        string szErr;
        using (Form1 form = Open(Folder, out szErr))
        {
            Select(form, "a.txt", "sub");
            string szContains = null;
            Answering(form, f =>
            {
                Control button = f.Controls.Find("radButtonCancel", true).FirstOrDefault();
                if (f is SFVAFilePropertiesDlg && button.Text == "Close")
                {
                    szContains = f.Controls.Find("ContainsLabel", true)[0].Text;
                    Click(f, "Close");
                }
            }, () => Drive.Call(form, "FCCM_Properties_Click", null, EventArgs.Empty));
            Assert.Equal("1 folders containing...\r\n\r\n2 current version files\r\n1 previous version files\r\n3 files in total.", szContains);
        }
    }
}

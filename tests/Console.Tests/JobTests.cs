using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DDSClientServices;
using SysaRia;
using Telerik.WinControls.UI;
using Xunit;

/// <summary>
/// The jobs of the admin console (022) behind the licence checks (see BehindTheChecks), against
/// the client's job processor and a backup server on loopback.
/// </summary>
public class JobTests
{
    /// <summary>The admin console's main window once its BrowserEngine has passed the check, with its servers and clients.</summary>
    internal static MainForm AdminConsole()
    {
        BehindTheChecks.Start();
        MainForm form = new MainForm();
        // Its window exists (the dialogs' workers call into it), unshown: OnLoad would start the engine again.
        _ = form.Handle;
        // The rest of MainForm.OnLoad once its BrowserEngine has passed the check.
        BrowserEngine engine = BehindTheChecks.Engine();
        Drive.Set(form, "m_BrowserEngine", engine);
        engine.LoginRequiredEH += (ServerLoginRequiredEventHandler)Delegate.CreateDelegate(typeof(ServerLoginRequiredEventHandler), form, "OnServerLoginRequired");
        string szErr = "";
        Assert.True(((DDSClientPeerRemotingServices)Drive.Get(form, "m_peerServices")).Init(SystemInformation.ComputerName, ref szErr), szErr);
        foreach (string szControl in new[] { "eventsControl", "reportingControl", "statsUC" })
        {
            Drive.Set(Drive.Get(form, szControl), "m_BrowserEngine", engine);
        }
        Drive.LoggingIn(() =>
        {
            form.BuildTree((string[][])Drive.Call(form, "GetActiveServers"));
            Drive.Call(form, "PopulateClients");
        });
        return form;
    }

    /// <summary>The client's node, as the console lists it from the server under Workstations.</summary>
    internal static ClientTreeNode Workstation(MainForm form)
    {
        return form.m_btnWorkstations.Nodes.Cast<ClientTreeNode>().Single(n => n.GetFullDDSPath() == "$ROOT\\" + BehindTheChecks.Client);
    }

    /// <summary>The child node szText of node, fetched as the tree fetches it on expanding.</summary>
    static BaseTreeNode Child(MainForm form, BaseTreeNode node, string szText)
    {
        form.PopulateTreeNodes(node);
        return node.Nodes.Cast<BaseTreeNode>().Single(n => n.Text == szText);
    }

    [Fact]
    public void AdminConsoleBrowsesAClientsSetsFoldersAndFileVersions()
    {
        using (MainForm form = AdminConsole())
        {
            ClientTreeNode client = Workstation(form);
            Assert.Equal(SystemInformation.ComputerName, client.Text);
            BaseTreeNode docs = client;
            Drive.LoggingIn(() =>
            {
                foreach (string szText in ("All Files" + BehindTheChecks.Docs).Split('/'))
                {
                    docs = Child(form, docs, szText);
                }
                ((TreeView)Drive.Get(form, "treeView")).SelectedNode = docs;
            });
            // The named sets (other tests add their own), then "All Files".
            Assert.Equal(new[] { "Nightly", "All Files" }, client.Nodes.Cast<TreeNode>().Select(n => n.Text).Where(n => n == "Nightly" || n == "All Files"));
            Assert.Equal("All Files", client.Nodes.Cast<TreeNode>().Last().Text);
            RadListView list = ((FolderContentsListViewUC)Drive.Get(form, "folderContentsListViewUC")).ListView;
            Assert.Equal(new[] { "a.txt", "sub" }, list.Items.Select(i => ((BaseFolderEntry)i.Tag).m_szName).OrderBy(n => n));
            PrimaryFileFolderEntry file = (PrimaryFileFolderEntry)docs.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, "a.txt");
            Assert.Equal(10, file.m_lOriginalSize);
            Assert.Equal(BehindTheChecks.Client, file.OwnerNode.GetFullDDSPath().Split('\\')[1]);
            // The client's own list dates each set by its last change.
            Drive.LoggingIn(() => ((TreeView)Drive.Get(form, "treeView")).SelectedNode = client);
            Assert.StartsWith(DateTime.Today.ToShortDateString() + " ", (string)list.Items.Single(i => i.Text == "Nightly")[4]);

            // A named set lists what was stored in it.
            BaseTreeNode inSet = client;
            Drive.LoggingIn(() =>
            {
                foreach (string szText in ("Nightly" + BehindTheChecks.Folder).Split('/'))
                {
                    inSet = Child(form, inSet, szText);
                }
                form.PopulateTreeNodes(inSet);
            });
            Assert.Equal(new[] { "docs", "spare" }, inSet.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n));
        }
    }

    /// <summary>The client's folder szPath in its "All Files" set, fetched and selected as the user opens it.</summary>
    internal static BaseTreeNode Select(MainForm form, string szPath)
    {
        BaseTreeNode node = Workstation(form);
        Drive.LoggingIn(() =>
        {
            foreach (string szText in ("All Files" + szPath).Split('/'))
            {
                node = Child(form, node, szText);
            }
            ((TreeView)Drive.Get(form, "treeView")).SelectedNode = node;
        });
        return node;
    }

    [Fact]
    public void AdminConsoleRestoresABackedUpFile()
    {
        using (MainForm form = AdminConsole())
        {
            string szTarget = Path.Combine(BehindTheChecks.Folder, "restored" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(szTarget);
            Restore(form, szTarget + "a.txt", f => false);
            Assert.Equal(File.ReadAllBytes(Path.Combine(BehindTheChecks.Docs, "a.txt")), File.ReadAllBytes(Path.Combine(szTarget, "a.txt")));
        }
    }

    /// <summary>
    /// Restores docs\a.txt to szPathname as the user does: Restore in the folder list's menu, then in the
    /// dialog that opens, Browse (its save dialog answered with szPathname) and Restore. answer takes each
    /// dialog first; the restore dialog is closed once done unless answer takes it.
    /// </summary>
    internal static void Restore(MainForm form, string szPathname, Func<Form, bool> answer)
    {
        Select(form, BehindTheChecks.Docs);
        RestoreProgressDlg dlg = null;
        Func<string, object> save = szField => typeof(FileDialog).GetField(szField, BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(Drive.Get(dlg, "RestoreSaveFileDialog"));
        ScreenTests.Act(form, "restoreToolStripMenuItem_Click", f =>
        {
            if (answer(f))
            {
                return;
            }
            if (dlg == null && f is RestoreProgressDlg)
            {
                dlg = (RestoreProgressDlg)f;
                ((CheckBox)Drive.Get(dlg, "checkBoxOpenFolderAfterRestore")).Checked = false;
                dlg.BeginInvoke((MethodInvoker)(() => Drive.Call(dlg, "radButtonBrowse_Click", null, EventArgs.Empty)));
            }
            else if (dlg != null && f == save("form"))
            {
                ((ComboBox)save("fileNameComboBox")).Text = szPathname;
                ((Button)save("openSaveButton")).PerformClick();
            }
            else if (f == dlg && ((Button)Drive.Get(dlg, "radButtonRestore")).Enabled)
            {
                Drive.Call(dlg, "radButtonRestore_Click", null, EventArgs.Empty);
            }
            else if (f == dlg && ((Button)Drive.Get(dlg, "radButtonCancel")).Text == "Close")
            {
                ((Button)Drive.Get(dlg, "radButtonCancel")).PerformClick();
            }
        }, "a.txt");
    }

    [Fact]
    public void AdminConsoleDeletesABackedUpFile()
    {
        using (MainForm form = AdminConsole())
        {
            BaseTreeNode spare = Select(form, BehindTheChecks.Folder + "/spare");
            RadListView list = ((FolderContentsListViewUC)Drive.Get(form, "folderContentsListViewUC")).ListView;
            list.SelectedItem = list.Items.Single(i => ((BaseFolderEntry)i.Tag).m_szName == "c.txt");
            using (DeleteProgressDlg dlg = new DeleteProgressDlg((DDSClientPeerRemotingServices)Drive.Get(form, "m_peerServices")))
            {
                dlg.m_SelectedItems = list.SelectedItems;
                dlg.m_BrowserEngine = (BrowserEngine)Drive.Get(form, "m_BrowserEngine");
                dlg.m_MainForm = form;
                // The user has already answered Yes to the named-set warning.
                Drive.Set(dlg, "m_bFTFileWarningShown", true);
                Drive.LoggingIn(() =>
                {
                    dlg.Show(form);
                    DateTime end = DateTime.Now.AddSeconds(60);
                    while (dlg.DialogResult != DialogResult.Yes && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(20);
                    }
                });
                Assert.Equal(DialogResult.Yes, dlg.DialogResult);
            }
            Assert.Null(spare.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, "c.txt"));
            Assert.Null(spare.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR, "c.txt"));
        }
    }
}

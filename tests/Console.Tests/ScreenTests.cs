using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DDSClientServices;
using SysaRia;
using Telerik.WinControls.UI;
using Xunit;

/// <summary>
/// The admin console's screens (properties, verification, find, overwrite, delete) behind the
/// licence checks (see BehindTheChecks), started as MainForm starts them.
/// </summary>
public class ScreenTests
{
    /// <summary>
    /// Runs work while a timer on this thread hands each open dialog to answer (and the server
    /// login prompt to Drive.LoggingIn), as the user at the screen would; after a minute it
    /// cancels what is still open.
    /// </summary>
    static void Answering(Action work, Action<Form> answer)
    {
        // After a minute every open dialog gets Cancel instead of its answer, so a handler that
        // never closes a dialog ends the test rather than hanging it.
        DateTime end = DateTime.Now.AddSeconds(60);
        // A Windows Forms timer ticks on this thread's message loop, which keeps running inside a
        // modal dialog's loop, so dialogs opened by work are answered while work is still blocked
        // in them.
        using (Timer timer = new Timer { Interval = 200 })
        {
            timer.Tick += delegate
            {
                // The forms are copied first because answering can close a form and change
                // OpenForms while it is being walked.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    if (DateTime.Now > end) f.DialogResult = DialogResult.Cancel;
                    else answer(f);
                }
            };
            timer.Start();
            Drive.LoggingIn(work);
        }
    }

    /// <summary>Selects the named entries of the folder contents list and takes its menu action szHandler.</summary>
    internal static void Act(MainForm form, string szHandler, Action<Form> answer, params string[] names)
    {
        FolderContentsListViewUC uc = (FolderContentsListViewUC)Drive.Get(form, "folderContentsListViewUC");
        // Every item is set, so entries that aren't named are deselected. Names must match
        // m_szName exactly.
        foreach (ListViewDataItem item in uc.ListView.Items)
        {
            item.Selected = names.Contains(((BaseFolderEntry)item.Tag).m_szName);
        }
        // The handler is called directly with a null sender, as the menu would call it.
        Answering(() => Drive.Call(uc, szHandler, null, EventArgs.Empty), answer);
    }

    static string Text(object o, string szControl)
    {
        return ((Control)Drive.Get(o, szControl)).Text;
    }

    [Fact]
    public void PropertiesTotalTheSelectedFilesAndFolders()
    {
        using (MainForm form = JobTests.AdminConsole())
        {
            JobTests.Select(form, BehindTheChecks.Docs);
            string szContains = null, szSize = null;
            Act(form, "propertiesToolStripMenuItem_Click", f =>
            {
                // Totals are read only once the cancel button reads Close. Earlier ticks leave the
                // dialog open and look again.
                if (f is FilePropertiesDlg && Text(f, "radButtonCancel") == "Close")
                {
                    szContains = Text(f, "ContainsLabel");
                    szSize = Text(f, "SizeBytesLabel");
                    ((Button)Drive.Get(f, "radButtonCancel")).PerformClick();
                }
            }, "a.txt", "sub");
            // 'sub' is the one folder. Both files counted as current versions come from a.txt and
            // the contents of sub.
            Assert.Equal("1 folders containing...\r\n\r\n2 current version files\r\n0 previous version files\r\n2 files in total.", szContains);
            Assert.EndsWith("(21 bytes)", szSize);
        }
    }

    [Fact]
    public void FindListsTheMatchingFilesUnderTheSelectedFolder()
    {
        using (MainForm form = JobTests.AdminConsole())
        {
            JobTests.Select(form, BehindTheChecks.Docs);
            Answering(() => Drive.Call(form, "menuFind_Click", null, EventArgs.Empty), f =>
            {
                if (f.Text == "Find")
                {
                    // Single() throws if the Find dialog ever has more than one TextBox. The
                    // upper-case pattern must still match a.txt and b.txt.
                    f.Controls.OfType<TextBox>().Single().Text = "*.TXT";
                    f.DialogResult = DialogResult.OK;
                }
            });
            FindResultsUC find = (FindResultsUC)Drive.Get(form, "findResultsUC");
            // Sorted, because the order of the results list is not part of what is checked.
            Assert.Equal(new[] { "a.txt", "b.txt" }, find.ListView.ListView.Items.Select(i => ((BaseFolderEntry)i.Tag).m_szName).OrderBy(n => n));
        }
    }

    [Fact]
    public void VerificationListsEachClientsLatestScheduledSetAndTakesNewCriteria()
    {
        const string szKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Network Explorer";
        // The key as the installer leaves it.
        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(szKey))
        {
            key.SetValue("WarningDays", "2");
            key.SetValue("MaxWarnings", "1");
        }
        File.Delete(Path.Combine(Path.GetTempPath(), "JobData.xml"));
        try
        {
            using (MainForm form = JobTests.AdminConsole())
            {
                ClientTreeNode client = JobTests.Workstation(form);
                string[] row = null;
                string szCriteria = null;
                // Step 0: the first list gets Change Warning Criteria. 2: the criteria were
                // accepted and the list gets View Log, then Stop. 1: a click is queued, and the
                // list is left alone until the next dialog.
                int iStep = 0;
                Answering(() =>
                {
                    ((TreeView)Drive.Get(form, "treeView")).SelectedNode = client;
                    // The item is found by its position, so reordering the menu changes what this
                    // clicks.
                    form.Menu.MenuItems[1].MenuItems[1].PerformClick();
                }, f =>
                {
                    ClientCheckerCriteriaDlg criteria = f as ClientCheckerCriteriaDlg;
                    if (criteria != null)
                    {
                        criteria.Days = 5;
                        criteria.Warnings = 3;
                        f.DialogResult = DialogResult.OK;
                        iStep = 2;
                    }
                    else if (f is ClientCheckerDlg && iStep != 1 && Text(f, "radButtonStop") == "Close" && !((System.ComponentModel.BackgroundWorker)Drive.Get(f, "_bgWorker")).IsBusy)
                    {
                        RadListView sets = (RadListView)Drive.Get(f, "radListViewSets");
                        row = sets.Items.Single().SubItems.Select(i => i.Text).ToArray();
                        szCriteria = Text(f, "labelBody2");
                        if (iStep == 2)
                        {
                            // View Log on the row (the verification's own reads delete their copies).
                            sets.SelectedItem = sets.Items.Single();
                            f.BeginInvoke((MethodInvoker)(() => Drive.Call(f, "viewLogToolStripMenuItem_Click", null, EventArgs.Empty)));
                        }
                        // After this tick: a dialog opened within it would get no answer.
                        f.BeginInvoke((MethodInvoker)((Button)Drive.Get(f, iStep == 0 ? "radButtonChangeWarningCriteria" : "radButtonStop")).PerformClick);
                        // Ticks that come before the queued click runs must not queue a second
                        // one.
                        iStep = 1;
                    }
                });
                Assert.Equal(new[] { client.Text, "Nightly" }, row.Take(2));
                // Files and warnings from the set's job data, which View Log restored to open it.
                Assert.Equal(new[] { "3", "1" }, row.Skip(4));
                Assert.Contains("<TotalFiles>3", File.ReadAllText(Path.Combine(Path.GetTempPath(), "JobData.xml")));
                Assert.Contains(" 5 or more days old or has 3 or more warnings", szCriteria);
                // The criteria dialog writes its Days back to the installer's key.
                Assert.Equal("5", Microsoft.Win32.Registry.LocalMachine.OpenSubKey(szKey).GetValue("WarningDays"));
            }
        }
        finally
        {
            // Runs even when an assert fails, so the next run starts from the installer's values
            // again.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(szKey);
        }
    }

    [Fact]
    public void RestoreOverAnExistingFileAsksFirstAndItsLogShowsDetail()
    {
        using (MainForm form = JobTests.AdminConsole())
        {
            // A fresh folder for each run. The trailing '/' lets file names be appended directly.
            string szTarget = Path.Combine(BehindTheChecks.Folder, "over" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(szTarget);
            File.WriteAllText(szTarget + "a.txt", "older");
            string szAsked = null, szDetail = null;
            // Ensures the double-click is queued only once while the progress dialog stays open
            // across ticks.
            bool bDetailAsked = false;
            JobTests.Restore(form, szTarget + "a.txt", f =>
            {
                if (f is FileOverwriteDlg)
                {
                    szAsked = Text(f, "FileNameLabel");
                    ((Button)Drive.Get(f, "radButtonYes")).PerformClick();
                }
                else if (f is RestoreDetailDlg)
                {
                    szDetail = Text(f, "radTextBoxDetails");
                    f.DialogResult = DialogResult.OK;
                }
                else if (f is RestoreProgressDlg && Text(f, "radButtonCancel") == "Close" && szDetail == null)
                {
                    // The restore is done: its log's detail is read before the dialog is closed.
                    if (!bDetailAsked)
                    {
                        bDetailAsked = true;
                        ((ListView)Drive.Get(f, "listViewLog")).Items[0].Selected = true;
                        f.BeginInvoke((MethodInvoker)(() => Drive.Call(f, "listViewLog_DoubleClick", null, EventArgs.Empty)));
                    }
                }
                else
                {
                    return false;
                }
                return true;
            });
            // The dialog splits the save dialog's name at its last '\'; Mono's has none, so the whole path is named.
            Assert.Equal("This folder already contains a file named '" + szTarget + "a.txt'.", szAsked);
            Assert.Equal("first file", File.ReadAllText(szTarget + "a.txt"));
            Assert.EndsWith("Restore started.", szDetail);
        }
    }

    [Fact]
    public void DeletesAFileWithItsEarlierVersions()
    {
        BehindTheChecks.Start();
        string szFolder = Path.Combine(BehindTheChecks.Folder, "versions" + Guid.NewGuid().ToString("N"));
        string szFile = Path.Combine(szFolder, "e.txt");
        Directory.CreateDirectory(szFolder);
        // Two on-demand sets, "Twice5" and "Twice14" (the content lengths 5 and 14), each hold a
        // different version of e.txt.
        foreach (string szContent in new[] { "first", "second, longer" })
        {
            File.WriteAllText(szFile, szContent);
            string setID = BehindTheChecks.Job("CREATEONDEMANDBACKUPSET_JOB\nTwice" + szContent.Length);
            BehindTheChecks.Job("BACKUP_JOB\n" + szFile + "\n" + setID + "\n");
            BehindTheChecks.Job("CLOSENAMEDBACKUPSET_JOB\n" + setID + "\nFalse\nCOMPLETE");
        }
        using (MainForm form = JobTests.AdminConsole())
        {
            BaseTreeNode folder = JobTests.Select(form, szFolder);
            // The first backup is the single earlier version.
            Assert.Single(((PrimaryFileFolderEntry)folder.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, "e.txt")).m_alEarlierVersionFileDescriptors);
            Act(form, "deleteToolStripMenuItem_Click", f =>
            {
                if (f is DeleteConfirmDlg) ((CheckBox)Drive.Get(f, "DeleteAllVersionsCB")).Checked = true;
                if (f is DeleteConfirmDlg || f.Text == "File Delete") f.DialogResult = DialogResult.Yes;
            }, "e.txt");
            Assert.Null(folder.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, "e.txt"));
            Assert.Null(folder.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR, "e.txt"));
        }
    }

    [Fact]
    public void DeletesAFolderAndABackupSet()
    {
        // Files of this test's own, in a set of its own.
        BehindTheChecks.Start();
        // A unique name, so the folder and its backup come only from this test.
        string szName = "gone" + Guid.NewGuid().ToString("N");
        string szFile = Path.Combine(BehindTheChecks.Folder, szName, "sub", "d.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(szFile));
        File.WriteAllText(szFile, "doomed");
        string setID = BehindTheChecks.Job("CREATESCHEDULEDBACKUPSET_JOB\nScreens");
        BehindTheChecks.Job("BACKUP_JOB\n" + szFile + "\n" + setID + "\n");
        BehindTheChecks.Job("CLOSENAMEDBACKUPSET_JOB\n" + setID + "\nFalse\nCOMPLETE");
        try
        {
            using (MainForm form = JobTests.AdminConsole())
            {
                BaseTreeNode folder = JobTests.Select(form, BehindTheChecks.Folder);
                Act(form, "deleteToolStripMenuItem_Click", f =>
                {
                    if (f is DeleteConfirmDlg || f.Text == "File Delete") f.DialogResult = DialogResult.Yes;
                }, szName);
                Assert.Null(folder.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR, szName));

                BaseTreeNode client = folder;
                while (!(client is ClientTreeNode)) client = (BaseTreeNode)client.Parent;
                // Selecting the client can bring up the server login, so it runs under LoggingIn.
                Drive.LoggingIn(() => ((TreeView)Drive.Get(form, "treeView")).SelectedNode = client);
                Act(form, "toggleDeleteToolStripMenuItem_Click", f =>
                {
                    if (f.Text == "Confirm Delete") f.DialogResult = DialogResult.Yes;
                }, "Screens");
                BackupSetFileFolderEntry set = (BackupSetFileFolderEntry)client.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR, "Screens");
                // The set is only flagged PendingDelete, not removed.
                Assert.NotEqual(0u, set.m_uiFlags & Globals.BackupSetGlobals.m_uiBackupSetFlags_PendingDelete);
            }
        }
        finally
        {
            // The server's maintenance removes the flagged set (the other tests list the client's sets).
            string szError = "";
            new DBackupCommsEngine.BackupDataManager(Path.Combine(BehindTheChecks.Folder, "data")).DoMaintenance("DDSMaintenance1", "", ref szError);
        }
    }
}

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DDSClientServices;
using DDSErrorLib;
using SysaRia;
using Telerik.WinControls.UI;
using Xunit;

/// <summary>
/// The admin console's events, reports, live stats, server and client properties and About,
/// behind the licence checks (see BehindTheChecks) against a backup server on loopback.
/// </summary>
public class AdminTests
{
    /// <summary>
    /// Runs work (answering the login prompt) while a timer hands each open form to answer from
    /// the message loop, as a user at the screen would act on the dialogs.
    /// </summary>
    static void Answering(Action<Form> answer, Action work)
    {
        using (Timer timer = new Timer { Interval = 300 })
        {
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    f.BeginInvoke(answer, f);
                }
            };
            timer.Start();
            Drive.LoggingIn(work);
        }
    }

    /// <summary>Clicks the message box's button of that text.</summary>
    static void Click(Form f, string szButton)
    {
        foreach (Button b in f.Controls.OfType<Button>().Where(b => b.Text.Replace("&", "") == szButton).ToArray())
        {
            b.PerformClick();
        }
    }

    /// <summary>Selects szText in the folder contents list and clicks Properties in its context menu.</summary>
    static void Properties(MainForm form, string szText)
    {
        FolderContentsListViewUC contents = (FolderContentsListViewUC)Drive.Get(form, "folderContentsListViewUC");
        RadListView list = contents.ListView;
        list.SelectedItem = list.Items.Single(i => ((BaseFolderEntry)i.Tag).m_szName == szText);
        // As the list raises on a click in the shown window.
        Drive.Call(contents, "radListView_SelectedIndexChanged", list, EventArgs.Empty);
        list.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Properties...").PerformClick();
    }

    [System.Runtime.InteropServices.DllImport("libc")]
    static extern int setenv(string szName, string szValue, int iOverwrite);

    static void SetProperty(Control editControl, string szName, object value)
    {
        object bag = ((PropertyGrid)Drive.Get(editControl, "propertyGrid1")).SelectedObject;
        TypeDescriptor.GetProperties(bag)[szName].SetValue(bag, value);
    }

    [Fact]
    public void AdminConsoleListsEventsWithOptionsAndDetailsAndSavesListsAndDeletesAReport()
    {
        // The reports folder (under local application data) in the test's folder, where it does not exist yet.
        BehindTheChecks.Start();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", BehindTheChecks.Folder);
        using (MainForm form = JobTests.AdminConsole())
        {
            // An event of the client, as its programs log one to the backup server.
            new LBLogger("AdminTests").Log(7, LBLogger.Level.Warning, "Console test", "An event of the client", true);
            EventsControl events = (EventsControl)Drive.Get(form, "eventsControl");
            ReportingControl reporting = (ReportingControl)Drive.Get(form, "reportingControl");
            RadListView eventList = (RadListView)Drive.Get(events, "listViewReports");
            RadListView reportList = (RadListView)Drive.Get(reporting, "listViewReports");
            string szDetails = null;
            Answering(f =>
            {
                if (f is EventOptionsDlg)
                {
                    ((EventOptionsDlg)f).EventTypes = "Errors, Warnings, Information";
                    ((EventOptionsDlg)f).StartDate = DateTime.Today.AddDays(-1);
                    Drive.Call(f, "radButtonOK_Click", null, EventArgs.Empty);
                }
                else if (f is EventDetailsDlg)
                {
                    szDetails = ((Label)Drive.Get(f, "labelComputer")).Text;
                    f.Close();
                }
                else if (f.Text == "Delete Reports?")
                {
                    Click(f, "Yes");
                }
            }, () =>
            {
                ((TabControl)Drive.Get(form, "tabControl")).SelectedTab = (TabPage)Drive.Get(form, "tabPageEvents");
                ((TreeView)Drive.Get(form, "treeView")).SelectedNode = form.m_btnWorkstations.Nodes[0];
                Drive.Call(events, "linkLabelOptions_LinkClicked", null, null);
                Assert.NotEmpty(eventList.Items);
                eventList.SelectedItem = eventList.Items[0];
                Drive.Call(events, "listViewReports_ItemMouseDoubleClick", null, null);
                // The report opens through the shell (stubs/kernel32's ShellExecute): nothing to open it with here.
                string szPath = Environment.GetEnvironmentVariable("PATH");
                setenv("PATH", "", 1);
                Drive.Call(events, "linkLabelSaveAsReport_LinkClicked", null, null);
                setenv("PATH", szPath, 1);
                Assert.Single(reportList.Items);
                reportList.SelectedItem = reportList.Items[0];
                Drive.Call(reporting, "deleteToolStripMenuItem_Click", null, EventArgs.Empty);
                // A report that cannot be written (its folder gone) opens nothing, and the console stays.
                Directory.Delete(Path.Combine(BehindTheChecks.Folder, "TelroLin", "ObnoTra Server", "Reports"), true);
                Drive.Call(events, "linkLabelSaveAsReport_LinkClicked", null, null);
            });
            Assert.Equal(SystemInformation.ComputerName, szDetails);
            Assert.Empty(reportList.Items);
        }
    }

    [Fact]
    public void AdminConsoleShowsTheLiveStatsOfASelectedServer()
    {
        using (MainForm form = JobTests.AdminConsole())
        {
            Drive.LoggingIn(() => ((TreeView)Drive.Get(form, "treeView")).SelectedNode = form.m_btnServers.Nodes[0]);
            RadListView list = (RadListView)Drive.Get(Drive.Get(form, "statsUC"), "radListView");
            Assert.StartsWith("0 days, ", (string)list.Items.Single(i => i.Text == "Server Running Time")[1]);
        }
    }

    [Fact]
    public void AdminConsoleSetsTheServerPolicyAndPasswordAndAClientsPolicyAndShowsAbout()
    {
        const string NewPassword = "console-tests-2";
        using (MainForm form = JobTests.AdminConsole())
        {
            ServerTreeNode server = (ServerTreeNode)form.m_btnServers.Nodes[0];
            TreeView tree = (TreeView)Drive.Get(form, "treeView");
            bool bServerAnswered = false, bClientAnswered = false, bReopened = false, bAbout = false;
            string szShown = null;
            Answering(f =>
            {
                if (f is ServerPropertiesDlg && !bServerAnswered)
                {
                    bServerAnswered = true;
                    SetProperty((Control)Drive.Get(f, "serverPropertyEditControl"), "Notification 'From' Address", "console@tests.invalid");
                    ((RadTextBox)Drive.Get(f, "radTextBoxCurrentPwd")).Text = BehindTheChecks.Password;
                    ((RadTextBox)Drive.Get(f, "radTextBoxNewPwd")).Text = NewPassword;
                    ((RadTextBox)Drive.Get(f, "radTextBoxConfirmNewPwd")).Text = NewPassword;
                    Drive.Call(f, "radButtonChangePwd_Click", null, EventArgs.Empty);
                    f.DialogResult = DialogResult.OK;
                }
                else if (f.Text == "Client Properties" && !bClientAnswered)
                {
                    bClientAnswered = true;
                    SetProperty(f.Controls.OfType<ClientPropertyEditControl>().Single(), "Slow Link Threshold (ms)", 432);
                    f.DialogResult = DialogResult.OK;
                }
                else if (f.Text == "Client Properties" && bReopened && szShown == null)
                {
                    object bag = ((PropertyGrid)Drive.Get(f.Controls.OfType<ClientPropertyEditControl>().Single(), "propertyGrid1")).SelectedObject;
                    szShown = Convert.ToString(TypeDescriptor.GetProperties(bag)["Slow Link Threshold (ms)"].GetValue(bag));
                    f.DialogResult = DialogResult.Cancel;
                }
                else if (f is AboutDlg)
                {
                    bAbout = true;
                    f.Close();
                }
                else if (f.Text != "Server Login")
                {
                    Click(f, "OK");
                }
            }, () =>
            {
                tree.SelectedNode = form.m_btnWorkstations;
                Properties(form, form.m_btnWorkstations.Nodes[0].Text);
                // Opened again, the client's Properties show the value it now has.
                bReopened = true;
                Properties(form, form.m_btnWorkstations.Nodes[0].Text);
                tree.SelectedNode = form.m_btnServers;
                Properties(form, server.Text);
                ((Menu)form.Menu).MenuItems[2].MenuItems[0].PerformClick();
            });
            Assert.True(bAbout);
            Assert.Equal("432", szShown);

            // A new session logs in with the new password, sees the policies set, and puts the old password back.
            BrowserEngine engine = BehindTheChecks.Engine();
            engine.LoginRequiredEH += (object sender, int iTryCount, string szServerName, long lHashSeed, out string szPassword) =>
            {
                szPassword = NewPassword;
                return iTryCount == 1;
            };
            StringBuilder sb = new StringBuilder();
            DDSErrors.DDSERROR result = engine.GetServerPolicy(server.ComputerNameOrIP, ref sb);
            string szClients = engine.GetChildObjectInfo(DBackupCommsEngine.ObjectTypes.objClient, 0)[server.ComputerNameOrIP].ToString();
            Assert.Equal(DDSErrors.DDSERROR.DDSERROR_SUCCESS, engine.RequestSetServerPassword(server.ComputerNameOrIP, NewPassword, BehindTheChecks.Password));
            Assert.Equal(DDSErrors.DDSERROR.DDSERROR_SUCCESS, result);
            Assert.Contains("console@tests.invalid", sb.ToString());
            Assert.Contains("SlowLinkThreshold&gt;432", szClients);
        }
    }
}

using System;
using System.IO;
using System.Linq;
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
    /// <summary>The admin console's main window once its BrowserEngine has passed the check.</summary>
    static MainForm AdminConsole()
    {
        BehindTheChecks.Start();
        MainForm form = new MainForm();
        // Its window exists (the dialogs' workers call into it), unshown: OnLoad would start the engine again.
        Assert.NotEqual(IntPtr.Zero, form.Handle);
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
        Drive.LoggingIn(() => form.BuildTree((string[][])Drive.Call(form, "GetActiveServers")));
        return form;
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
            ClientTreeNode client = new ClientTreeNode(BehindTheChecks.Client);
            form.m_btnWorkstations.Nodes.Add(client);
            BaseTreeNode docs = client;
            Drive.LoggingIn(() =>
            {
                foreach (string szText in ("All Files" + BehindTheChecks.Docs).Split('/'))
                {
                    docs = Child(form, docs, szText);
                }
                ((TreeView)Drive.Get(form, "treeView")).SelectedNode = docs;
            });
            Assert.Equal(new[] { "Nightly", "All Files" }, client.Nodes.Cast<TreeNode>().Select(n => n.Text));
            RadListView list = ((FolderContentsListViewUC)Drive.Get(form, "folderContentsListViewUC")).ListView;
            Assert.Equal(new[] { "a.txt", "sub" }, list.Items.Select(i => ((BaseFolderEntry)i.Tag).m_szName).OrderBy(n => n));
            PrimaryFileFolderEntry file = (PrimaryFileFolderEntry)docs.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, "a.txt");
            Assert.Equal(10, file.m_lOriginalSize);
            Assert.Equal(BehindTheChecks.Client, file.OwnerNode.GetFullDDSPath().Split('\\')[1]);
        }
    }
}

using System;
using System.Linq;
using System.Windows.Forms;
using SysaRia;
using Xunit;

// The admin console (022) and the file versions browser (027), without the licence key: the
// tree and folder model they build from the servers' data, and the sorter.
public class ConsoleTests
{
    /// <summary>
    /// Each suffix starts with a dash. The tree shows a name without it ("PC1"), while
    /// GetFullDDSPath keeps the whole name.
    /// </summary>
    const string Guid1 = "-11111111-2222-3333-4444-555555555555";
    const string Guid2 = "-66666666-2222-3333-4444-555555555555";
    const string Guid3 = "-77777777-2222-3333-4444-555555555555";

    static string ClientObject(string szName, string szParentPath, int iOID, bool bBackupEnabled, string szType)
    {
        WelbeTix.ClientPolicyManager cpm = new WelbeTix.ClientPolicyManager(false);
        cpm.CreateDefaultPolicy();
        cpm.BackupEnabled = bBackupEnabled;
        if (szType != null) cpm.ClientType = szType;
        // The policy is itself XML, so it is escaped before going into the oPolicy element.
        return "<x:object><x:oid>" + iOID + "</x:oid><x:oName>" + szName + "</x:oName><x:oParentPath>" + szParentPath
            + "</x:oParentPath><x:oPolicy>" + System.Security.SecurityElement.Escape(cpm.AsString()) + "</x:oPolicy></x:object>";
    }

    [Fact]
    public void TreeListsTheBackupServersAndTheClientsByKindAndGroup()
    {
        using (MainForm form = new MainForm())
        {
            // The server address must match the one passed to ParseClients, or its clients have no
            // server node.
            form.BuildTree(new[] { new[] { "10.0.0.5", "Primary" } });
            form.ParseClients("<x:objects xmlns:x=\"http://www.ixranix.com\" x:server=\"SRV\">"
                + ClientObject("PC1" + Guid1, "Sales\\East", 4, true, null)
                + ClientObject("PC2" + Guid2, "", 5, false, null)
                + ClientObject("FS1" + Guid3, "", 6, true, "FileServer") + "</x:objects>", "10.0.0.5");

            Assert.Equal("Primary", ((ServerTreeNode)form.m_btnServers.Nodes[0]).Text);
            BaseTreeNode east = (BaseTreeNode)form.m_btnWorkstations.Nodes[0].Nodes[0];
            Assert.Equal(BaseTreeNode.TREENODE_TYPE.TNT_CLIENT_OBJECT_FOLDER, east.Type);
            Assert.Equal("PC1", east.Nodes[0].Text);
            Assert.Equal("$ROOT\\PC1" + Guid1, ((BaseTreeNode)east.Nodes[0]).GetFullDDSPath());
            Assert.True(((ClientTreeNode)form.m_btnRestoreOnly.Nodes[0]).RestoreOnly);
            Assert.True(((ClientTreeNode)form.m_btnFileServers.Nodes[0]).FileServer);
            Assert.Equal(4, form.m_btnClients.m_alFolderContents.Count);
        }
    }

    [Fact]
    public void BrowsingAClientListsItsSetsFoldersAndFileVersions()
    {
        ClientTreeNode client = new ClientTreeNode("PC1" + Guid1);
        MainForm.ParseFolderData(client, "IP=10.0.0.5\nServerFriendlyName=Primary\nDDSServer=SRV\n"
            + "N=All Files\nT=BS_0\nx\nN=Monday\nT=BS_1\nCT=1d0:0\nx\n", "10.0.0.5");
        BackupSetTreeNode set = (BackupSetTreeNode)client.Nodes[1];
        set.Nodes.Clear();
        Assert.Equal(new[] { "All Files", "Monday" }, client.Nodes.Cast<TreeNode>().Select(n => n.Text));
        Assert.Equal("10.0.0.5", set.Server);

        MainForm.ParseFolderData(set, "DDSServer=SRV\nN=c:\nT=DIR\nx\n", "10.0.0.5");
        BaseTreeNode drive = (BaseTreeNode)set.Nodes[0];
        drive.Nodes.Clear();
        Assert.Equal(BaseTreeNode.TREENODE_TYPE.TNT_DRIVE, drive.Type);
        Assert.Equal("$ROOT\\PC1" + Guid1 + "\\Monday\\c:", drive.GetFullDDSPath());

        // a.txt and A.TXT count as one file. The later one (MT 1d1, S 0:20) becomes the primary
        // entry and the other its earlier version. The entry with ET=lbd is not listed, so only
        // a.txt and docs remain.
        MainForm.ParseFolderData(drive, "DDSServer=SRV\nN=a.txt\nT=FILE\nS=0:10\nMT=1d0:0\nx\nN=A.TXT\nT=FILE\nS=0:20\nMT=1d1:0\nx\nN=job.lbd\nT=FILE\nET=lbd\nx\nN=docs\nT=DIR\nx\n", "10.0.0.5");
        PrimaryFileFolderEntry file = (PrimaryFileFolderEntry)drive.FindExistingFolderEntry(BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, "a.txt");
        // Sizes after "S=0:" are read as hex: 20 gives 0x20.
        Assert.Equal(0x20, file.m_lOriginalSize);
        Assert.Equal("SRV", file.m_szHostDDSName);
        Assert.Equal(0x10, ((BaseFileFolderEntry)file.m_alEarlierVersionFileDescriptors[0]).m_lOriginalSize);
        Assert.Equal(2, drive.m_alFolderContents.Count);
        Assert.Equal("docs", drive.Nodes[0].Text);
    }

    [Fact]
    public void FolderContentsListFoldersAheadOfFiles()
    {
        BaseTreeNode folder = new BaseTreeNode("data");
        MainForm.ParseFolderData(folder, "N=aaa.txt\nT=FILE\nS=0:10\nx\nN=zeta\nT=DIR\nx\n", "10.0.0.5");
        using (FolderContentsListViewUC list = new FolderContentsListViewUC())
        {
            var items = new System.Collections.Generic.List<Telerik.WinControls.UI.ListViewDataItem>();
            foreach (BaseFolderEntry fe in folder.m_alFolderContents)
            {
                var item = new Telerik.WinControls.UI.ListViewDataItem(fe.m_szName, new[] { fe.m_szName, "", "", "", "", "" }) { Tag = fe };
                list.ListView.Items.Add(item);
                items.Add(item);
            }
            var sorter = new FolderContentsColumnSorter(list.ListView.ListViewElement);
            // items[1] is the folder zeta. It sorts ahead of the file aaa.txt even though its name
            // comes later.
            Assert.True(sorter.Compare(items[1], items[0]) < 0);
            Assert.True(sorter.Compare(items[0], items[1]) > 0);
        }
    }
}

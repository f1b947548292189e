namespace SysaRia
{
    /// <summary>
    /// The backup servers folder listed under the clients node; the sibling node holds the servers.
    /// </summary>
    public class ServersFileFolderEntry : DirectoryFileFolderEntry
    {
        public ServersFileFolderEntry(BaseTreeNode node, BaseTreeNode siblingNode)
            : base(node, siblingNode)
        {
        }
    }
}

namespace SysaRia
{
    /// <summary>
    /// One backup server listed in the backup servers folder; the sibling node is its
    /// ServerTreeNode.
    /// </summary>
    public class ServerFileFolderEntry : DirectoryFileFolderEntry
    {
        public ServerFileFolderEntry(BaseTreeNode node, BaseTreeNode siblingNode)
            : base(node, siblingNode)
        {
        }
    }
}

namespace SysaRia
{
    /// <summary>
    /// A client group (client object folder) listed in the folder that holds it; the sibling node
    /// is the group's tree node.
    /// </summary>
    public class ClientGroupFileFolderEntry : DirectoryFileFolderEntry
    {
        public ClientGroupFileFolderEntry(BaseTreeNode node, BaseTreeNode siblingNode)
            : base(node, siblingNode)
        {
        }
    }
}

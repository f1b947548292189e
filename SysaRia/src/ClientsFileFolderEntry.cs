namespace SysaRia
{
    /// <summary>
    /// One kind of clients (workstations, restore-only workstations or file servers) listed under
    /// the clients node; the sibling node's type tells the kind.
    /// </summary>
    public class ClientsFileFolderEntry : DirectoryFileFolderEntry
    {
        public ClientsFileFolderEntry(BaseTreeNode node, BaseTreeNode siblingNode)
            : base(node, siblingNode)
        {
        }
    }
}

namespace SysaRia
{
    /// <summary>
    /// Raised by FolderContentsListViewUC when an action is taken on its items.
    /// </summary>
    public delegate void FCLVActionEventHandler(object sender, FCLVActionEventArgs e);
}

namespace SysaRia
{
    /// <summary>
    /// This is a kind of file folder entry which represents a normal file folder entry
    /// showing a single instance of a file from the time that the current restore process
    /// is set to work with.  If you need a time-series of entried corresponding to all
    /// backup times (e.g., to see the last backup before yesterday times lunchtime you would
    /// them from the PrimaryFileFolderEntry class.)
    /// </summary>
    public class FileFolderEntry : BaseFileFolderEntry
    {
        #region Constructors
        /// <summary>
        /// This is always a file entry. Directories use DirectoryFileFolderEntry.
        /// </summary>
        public FileFolderEntry(BaseTreeNode ownerNode)
            : base( BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_FILE, ownerNode )
        {}

        public FileFolderEntry() : this(null) {}
        #endregion

    }
}

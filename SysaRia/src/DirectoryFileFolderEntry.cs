namespace SysaRia
{    /// <summary>
    /// This class is teh directory file folder entry which represents direcotries that are contained in another directory.
    /// </summary>
    public class DirectoryFileFolderEntry : BaseFolderEntry
    {
        #region Constructors

        /// <summary>
        /// Constructor when there is no Sibling node.
        /// </summary>
        /// <param name="ownerNode"></param>
        public DirectoryFileFolderEntry() : this(null) {}

        public DirectoryFileFolderEntry(BaseTreeNode ownerNode)
            : base( FOLDER_ENTRY_TYPE.FE_DIR, ownerNode )
        {}

        /// <summary>
        /// Constructor when you DO have a sibling node.
        /// </summary>
        /// <param name="ownerNode"></param>
        /// <param name="siblingNode"></param>
        public DirectoryFileFolderEntry(BaseTreeNode ownerNode, BaseTreeNode siblingNode)
            : base( FOLDER_ENTRY_TYPE.FE_DIR, ownerNode )
        {
            // The sibling is the tree node this directory stands for, kept apart from the owner
            // whose listing contains the entry.
            m_SiblingNode = siblingNode;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the sibling tree node - basically a pointer back to the tree.
        /// </summary>
        public BaseTreeNode SiblingNode
        {
            get
            {
                // This is null when the entry was built with the single-argument constructor.
                return m_SiblingNode;
            }
        }

        #endregion

        #region Public and Protected Data Members

        /// <summary>
        /// A pointer back to the tree node.
        /// </summary>
        protected BaseTreeNode m_SiblingNode;

        #endregion
    }
}

/*
 * Presents a client tree node as a directory entry, reading RestoreOnly and FileServer from the
 * sibling node.
 */
using DDS_Constants;
using DDSVSSApps;
using DTFileHandlingApps;


namespace SysaRia
{
    public class ClientFileFolderEntry : DirectoryFileFolderEntry
    {
        public ClientFileFolderEntry
            (
                BaseTreeNode node,
                BaseTreeNode siblingNode
            )
            : base(node, siblingNode)
        {
            m_SiblingNode = siblingNode;
        }

        public bool RestoreOnly
        {
            get
            {
                // The cast requires the sibling passed to the constructor to be a ClientTreeNode,
                // or this getter throws InvalidCastException.
                return (((ClientTreeNode)m_SiblingNode).RestoreOnly);
            }
        }

        public bool FileServer
        {
            get
            {
                return (((ClientTreeNode)m_SiblingNode).FileServer);
            }
        }
    }
}

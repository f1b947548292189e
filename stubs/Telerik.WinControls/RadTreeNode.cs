// Stand-in for Telerik's WinForms controls (not served by any registry): RadTreeNode is a WinForms
// TreeNode, so one node class serves both a RadTreeView and a System.Windows.Forms.TreeView.
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class RadTreeNode : TreeNode
    {
        public RadTreeNode() { }
    }
}

/*
 * Holds shared values for the user interface: bit flags for a backup set's state, and colors for
 * warning text, selected grid cells and tree view nodes.
 */
using System.Security.AccessControl;
using System.Windows.Forms;

using System.Xml.XPath;
using System.Xml.Xsl;

using System.Drawing;


namespace Globals
{
    public static class BackupSetGlobals
    {
        /// <summary>
        /// Each flag is a distinct bit, so they can be combined with bitwise OR and tested with
        /// AND; for example, Scheduled plus Warnings gives 0x11.
        /// </summary>
        public static uint m_uiBackupSetFlags_Scheduled      = (uint)0x00000001;
        public static uint m_uiBackupSetFlags_OnDemand       = (uint)0x00000002;
        public static uint m_uiBackupSetFlags_PendingDelete  = (uint)0x00000004;
        public static uint m_uiBackupSetFlags_Incomplete     = (uint)0x00000008;
        public static uint m_uiBackupSetFlags_Warnings       = (uint)0x00000010;

        public static Color WarningTextColor = Color.SaddleBrown;
    }

    public class GeneralUIGlobals
    {
        // static variables for grids
        public static readonly Color _radGridView_SelectedCell_BackColor = Color.FromArgb(193, 235, 255);

        // static variables for treeViews
        public static readonly Color _radTreeView_NormalNode_ForeColor = Color.Black;
        public static readonly Color _radTreeView_SelectedNode_ForeColor = Color.White;

        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public GeneralUIGlobals()
        {

        }
    }
}

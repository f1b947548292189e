/*
 * Carries one list-view action together with the items selected when it was raised, so a single
 * event type can report previews, restores, deletions, property requests, double-clicks, selection
 * changes and log views.
 */
using System;
using System.Windows.Forms;

using Telerik.WinControls;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.Elements;
using Telerik.WinControls.Layouts;
using Telerik.WinControls.Styles;
using Telerik.WinControls.UI;


namespace SysaRia
{
    public class FCLVActionEventArgs : EventArgs
    {
        public ACTION m_Action;

        public ListViewSelectedItemCollection m_SelectedItems;

        public enum ACTION
        {
            PREVIEW = 0,
            RESTORE,
            PROPERTIES,
            DELETE_CLIENT_GROUPS,
            DELETE_BACKUP_SET,
            DOUBLE_CLICK,
            SELECTION_CHANGED,
            FILE_DELETE,
            CLIENT_PROPERTIES,
            SERVER_PROPERTIES,
            VIEW_LOG
        };

        /// <summary>
        /// Keeps the passed selection collection reference as it is; no copy is made here.
        /// </summary>
        public FCLVActionEventArgs(ACTION Action, ListViewSelectedItemCollection selectedItems)
        {
            m_Action = Action;
            m_SelectedItems = selectedItems;
        }
    }
}

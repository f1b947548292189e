using DDSErrorLib;
using Telerik.WinControls.Data;

namespace ShellFileVersionsApp
{
    //  This class is an implementation of the 'IComparer' interface.
    public class ListViewColumnSorter :
        System.Collections.Generic.IComparer<Telerik.WinControls.UI.ListViewDataItem>
    {
        /// Case insensitive comparer object
        private System.Collections.CaseInsensitiveComparer ObjectCompare;

        private Telerik.WinControls.UI.RadListViewElement _listViewElement;

        #region Constructors
        /// Class constructor.  Initializes various elements
        /// The list view element whose sort descriptors decide the ordering
        public ListViewColumnSorter(Telerik.WinControls.UI.RadListViewElement listViewElement)
        {
            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new System.Collections.CaseInsensitiveComparer();

            _listViewElement = listViewElement;
        }
        #endregion

        #region Public Methods
        public int Compare(Telerik.WinControls.UI.ListViewDataItem x, Telerik.WinControls.UI.ListViewDataItem y)
        {
            // Stays 0 for an unrecognised column name, so such a column leaves all items equal.
            int compareResult = 0;

            try
            {
                // Ordering is applied only when exactly one sort descriptor is set. With none or
                // several, every pair compares as 0 and the list keeps whatever order the sort
                // leaves equal items in.
                if (_listViewElement.SortDescriptors.Count == 1)
                {
                    SortDescriptor sorter = _listViewElement.SortDescriptors[0];
                    if (sorter.PropertyName == "Column 0")
                    {
                        DDSListViewItemx item1 = (DDSListViewItemx)x;
                        DDSListViewItemx item2 = (DDSListViewItemx)y;

                        // If Item is a Folder  append the '\t' character to the object
                        // so the folder will always be first after sorting.  Missing this
                        //  would result in the folder entries being sorted in with the files
                        // entries and would lose the 'folder first' sorting feature.
                        string prefix1 = "";
                        // Unlike the size and date columns, a null m_bfe is tolerated here and the
                        // item is treated as a file.
                        if (item1.m_bfe != null && item1.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                            prefix1 = "\t";

                        string prefix2 = "";
                        if (item2.m_bfe != null && item2.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                            prefix2 = "\t";

                        // The comparison is case-insensitive, so names that differ only in case
                        // compare as equal.
                        compareResult = ObjectCompare.Compare(prefix1 + x[sorter.PropertyName].ToString(), prefix2 + y[sorter.PropertyName].ToString());
                    }
                    else if (sorter.PropertyName == "Column 1")
                    {
                        DDSListViewItemx item1 = (DDSListViewItemx)x;
                        DDSListViewItemx item2 = (DDSListViewItemx)y;

                        //  If the left item is a folder then left item should always be less than
                        // the right item. (because folders are always sorted at the top)
                        if (item1.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                        {
                            //  If the right item is also a folder compare both left and right items.
                            if (item2.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                            {
                                // Two folders are ordered by the text shown in the size column,
                                // not by a number.
                                compareResult = ObjectCompare.Compare(x[sorter.PropertyName].ToString(), y[sorter.PropertyName].ToString());
                            }
                            else
                            {
                                // If the right item is not a folder. Left is always less than Right
                                compareResult = -1;
                            }
                        }
                        else if (item2.m_bfe.EntryType != BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                        {
                            // The cast assumes every non-folder entry is a BaseFileFolderEntry.
                            // Any other type throws, and the pair then compares as 0.
                            BaseFileFolderEntry bfeItem1 = (BaseFileFolderEntry)item1.m_bfe;
                            BaseFileFolderEntry bfeItem2 = (BaseFileFolderEntry)item2.m_bfe;
                            // Files are ordered by m_lOriginalSize as a number, so for example 900
                            // sorts before 1000 even though the text "1000" would sort first.
                            if (bfeItem1.m_lOriginalSize < bfeItem2.m_lOriginalSize)
                            {
                                //  If the left item is smaller thanrgithat right item return -1.  This will ensure
                                // the item is placed above the right item in the list.
                                compareResult = -1;
                            }
                            else if (bfeItem1.m_lOriginalSize > bfeItem2.m_lOriginalSize)
                            {
                                //  If the left item is larger than the right item set return 1 so it will be
                                // placed below the right item.
                                compareResult = 1;
                            }
                            else
                            {
                                // The left item and the right item are the same size.  Return 0 so they will be
                                // placed in the same position next to each other.
                                compareResult = 0;
                            }
                        }
                        else
                        {
                            //  The left item is a files and the right item is folder.   Right Item should
                            // always be placed before (above) the left item.
                            compareResult = 1;
                        }
                    }
                    else if (sorter.PropertyName == "Column 2")
                    {
                        /*file type sort*/
                        compareResult = ObjectCompare.Compare(x[sorter.PropertyName].ToString(), y[sorter.PropertyName].ToString());
                    }
                    else if (sorter.PropertyName == "Column 3")
                    {
                        //  This is the date modifeid column.
                        // Since we are sorting by datetime not just the string,
                        // folder always need to come first.
                        DDSListViewItemx item1 = (DDSListViewItemx)x;
                        DDSListViewItemx item2 = (DDSListViewItemx)y;

                        //  If the left item is a folder then left item should always be less than
                        // the right item. (because folders are always sorted at the top)
                        if (item1.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                        {
                            //  If the right item is also a folder compare both left and right items.
                            if (item2.m_bfe.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                            {
                                // Two folders are ordered by the date column's text, not by
                                // DateTime, so the order follows the string form of the date.
                                compareResult = ObjectCompare.Compare(x[sorter.PropertyName].ToString(), y[sorter.PropertyName].ToString());
                            }
                            else
                            {
                                // If the right item is not a folder. Left is always less than Right
                                compareResult = -1;
                            }
                        }
                        else if (item2.m_bfe.EntryType != BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                        {
                            BaseFileFolderEntry cLeft = (BaseFileFolderEntry)item1.m_bfe;
                            BaseFileFolderEntry cRight = (BaseFileFolderEntry)item2.m_bfe;

                            // DateTime.Compare returns a negative value, zero or a positive value,
                            // not only -1, 0 or 1. The sign is still the only part that matters
                            // once it is multiplied by -1 below.
                            compareResult = System.DateTime.Compare(cLeft.m_dtLastModified, cRight.m_dtLastModified);
                        }
                        else
                        {
                            //  The left item is a files and the right item is folder.   Right Item should
                            // always be placed before (above) the left item.
                            compareResult = 1;
                        }
                    }

                    // The negation is applied after the folder and file ordering, so a descending
                    // sort also reverses the folder-first result: folders then sort after files.
                    if (sorter.Direction == System.ComponentModel.ListSortDirection.Descending)
                    {
                        compareResult *= -1;
                    }
                }

            }
            catch (System.Exception exc)
            {
                // A new logger is created for each failed comparison, and a sort calls Compare
                // many times, so one bad item can log the same error repeatedly.
                LBLogger logger = new LBLogger("ShellFileVersionsApp");
                logger.LogException(exc);
            }

            //Return the ordering
            return compareResult;
        }
        #endregion
    }
}

/*
 * Sorts RadListView rows, each of which holds a FileInfo in its Tag. Compare reads the element's
 * one active sort descriptor and picks a rule by column. "Column 1" sorts by file length, "Column
 * 2" by last write time, and any other column by a case-insensitive comparison of the cell text.
 * Every branch gives the ascending result, and a Descending direction flips the sign at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Telerik;
using Telerik.WinControls.UI;
using System.ComponentModel;
using Telerik.WinControls.Data;
using System.IO;

namespace ValneTro
{
    public class LogListColumnSorter : IComparer<ListViewDataItem>
    {
        /// <summary>
        /// Kept so that each Compare call reads the element's current SortDescriptors at the time
        /// of sorting.
        /// </summary>
        RadListViewElement _listViewElement;

        public LogListColumnSorter(RadListViewElement listViewElement)
        {
            ObjectCompare = new System.Collections.CaseInsensitiveComparer();
            _listViewElement = listViewElement;
        }

        private System.Collections.CaseInsensitiveComparer ObjectCompare;

        public int Compare(ListViewDataItem x, ListViewDataItem y)
        {
            int compareResult = 0;

            // With no descriptors, or more than one, every pair compares as equal (0), so no order
            // is imposed.
            if (_listViewElement.SortDescriptors.Count == 1)
            {
                SortDescriptor descriptor = _listViewElement.SortDescriptors[0];
                if (descriptor.PropertyName == "Column 1")
                {
                    // Compare the sizes of the two list_item_t objects
                    FileInfo fi1 = (FileInfo)x.Tag;
                    FileInfo fi2 = (FileInfo)y.Tag;
                    // Example: lengths of 100 and 200 give -1, which becomes 1 under Descending.
                    if (fi1.Length < fi2.Length)
                    {
                        compareResult = -1;
                    }
                    else if (fi1.Length > fi2.Length)
                    {
                        compareResult = 1;
                    }
                    else
                    {
                        compareResult = 0;
                    }
                }
                else if (descriptor.PropertyName == "Column 2")
                {
                    // Preset to 1 so that if reading either Tag or its LastWriteTime throws, the
                    // empty catch leaves x ordered after y.
                    compareResult = 1;
                    try
                    {
                        // Compare the dates of the two list_item_t objects
                        FileInfo fi1 = (FileInfo)x.Tag;
                        FileInfo fi2 = (FileInfo)y.Tag;
                        compareResult = System.DateTime.Compare(fi1.LastWriteTime, fi2.LastWriteTime);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Both cell values are turned to strings first, so numbers in these columns
                    // sort as text, for example "10" before "9".
                    compareResult = ObjectCompare.Compare(x[descriptor.PropertyName].ToString(), y[descriptor.PropertyName].ToString());
                }

                if (descriptor.Direction == ListSortDirection.Descending)
                {
                    compareResult = compareResult * -1;
                }
            }

            return compareResult;
        }

    }
}

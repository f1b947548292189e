/*
 * Orders RadListView items by the text of a single sort column. It reads the column and direction
 * from the list view element's sort descriptors on every comparison, so changes to those
 * descriptors apply to the next sort. Values are compared as strings through one
 * CaseInsensitiveComparer created at construction.
 */
using System.Collections;
using System.Collections.Generic;
using Telerik.WinControls.UI;

namespace SysaRia
{
    class StatsListViewSorter : IComparer<ListViewDataItem>
    {
        private CaseInsensitiveComparer ObjectCompare;

        private RadListViewElement _listViewElement;

        public StatsListViewSorter(RadListViewElement listViewElement)
        {
            ObjectCompare = new CaseInsensitiveComparer();
            _listViewElement = listViewElement;
        }

        // Compares the text of the column named by the single sort descriptor
        public int Compare(ListViewDataItem x, ListViewDataItem y)
        {
            int compareResult = 0;

            // With zero or several sort descriptors, every pair compares equal, so this comparer
            // produces no ordering.
            if ( _listViewElement.SortDescriptors.Count == 1)
            {
                // sort it...
                {
                    Telerik.WinControls.Data.SortDescriptor sortColumn = _listViewElement.SortDescriptors[0];

                    // If either cell is null, the pair counts as equal rather than sorting nulls
                    // first or last.
                    if (x[sortColumn.PropertyName] != null &&
                        y[sortColumn.PropertyName] != null)
                    {
                        // Comparing text means numbers sort lexically, so "10" comes before "9".
                        compareResult = ObjectCompare.Compare(x[sortColumn.PropertyName].ToString(), y[sortColumn.PropertyName].ToString());

                        if (sortColumn.Direction == System.ComponentModel.ListSortDirection.Descending)
                        {
                            // Negating the ascending result gives descending order.
                            compareResult *= -1;

                        }
                    }
                }
            }

            return compareResult;
        }
    }
}

/*
 * Orders list view items by the list view element's active sort descriptor: with exactly one
 * descriptor, "Column 1" values are compared as parsed dates and any other column
 * case-insensitively, then the result is reversed for descending order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telerik.WinControls.UI;
using System.Windows.Forms;
using Telerik.WinControls.Data;
using System.ComponentModel;

namespace SysaRia
{
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    public class EventsListColumnSorter : IComparer<ListViewDataItem>
    {
        /// <summary>
        /// Source of the sort descriptors read on each comparison.
        /// </summary>
        private RadListViewElement _listViewElement;

        private CaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Class constructor.  Initializes various elements
        /// </summary>
        public EventsListColumnSorter(RadListViewElement listViewElement)
        {
            ObjectCompare = new CaseInsensitiveComparer();
            _listViewElement = listViewElement;
        }

        public int Compare(ListViewDataItem x, ListViewDataItem y)
        {
            int compareResult = 0;
            // With zero or several descriptors every pair compares as equal (0).
            if (_listViewElement.SortDescriptors.Count == 1)
            {
                SortDescriptor descriptor = _listViewElement.SortDescriptors[0];
                if (descriptor.PropertyName=="Column 1")   // Time
                {
                    // Preset so that if either value fails to parse, x sorts after y.
                    compareResult = 1;
                    try
                    {
                        DateTime f1 = DateTime.Parse(x[descriptor.PropertyName].ToString());
                        DateTime f2 = DateTime.Parse(y[descriptor.PropertyName].ToString());
                        compareResult = DateTime.Compare(f1, f2);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    // Compares the raw cell values, ignoring letter case for strings.
                    compareResult = this.ObjectCompare.Compare(x[descriptor.PropertyName], y[descriptor.PropertyName]);
                }
                if (descriptor.Direction == ListSortDirection.Descending)
                {
                    // Flipping the sign, e.g. 1 becomes -1, reverses the order.
                    compareResult *= -1;
                }
            }
            return compareResult;
        }
    }
}

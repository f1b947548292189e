using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;

namespace ValneTro
{
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    public class ActivityLogColumnSorter : System.Collections.Generic.IComparer<Telerik.WinControls.UI.ListViewDataItem>
    {
        /// <summary>
        /// Case Insensitive comparer object
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;
        RadListViewElement _listViewElement;

        /// <summary>
        /// Class constructor.  Initializes various elements
        /// </summary>
        public ActivityLogColumnSorter(RadListViewElement listViewElement)
        {
            ObjectCompare = new CaseInsensitiveComparer();
            _listViewElement = listViewElement;
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        public int Compare(Telerik.WinControls.UI.ListViewDataItem x, Telerik.WinControls.UI.ListViewDataItem y)
        {
            int compareResult = 0;
            // Only a single sort descriptor is handled; with none or several, every pair compares
            // equal and the list keeps insertion order.
            if (_listViewElement.SortDescriptors.Count == 1)
            {
                Telerik.WinControls.Data.SortDescriptor sort = _listViewElement.SortDescriptors[0];
                // The time column is ordered by the DateTime stored in Tag, not by its display
                // text, since that text does not sort chronologically.
                if (sort.PropertyName == "Column 0")
                {
                    // If either Tag is missing or is not a DateTime, the cast throws and x is
                    // treated as greater than y.
                    compareResult = 1;
                    try
                    {
                        compareResult = DateTime.Compare((DateTime)x.Tag, (DateTime)y.Tag);
                    }
                    catch
                    {
                    }                    
                }
                else
                {
                    // Other columns compare their cell text without regard to case.
                    compareResult = ObjectCompare.Compare(x[sort.PropertyName].ToString(), y[sort.PropertyName].ToString());
                }
                if (sort.Direction == ListSortDirection.Descending)
                {
                    // Negating after the comparison lets one code path serve both directions.
                    compareResult *= (-1);
                }
            }
            return compareResult;
        }
    }
}

/*
 * Orders list view items by the single active sort descriptor. Names compare as case-insensitive
 * text, sizes compare by the whole number before " K", and dates compare as parsed dates. The
 * result is negated for descending order. When zero or several descriptors are set, every pair
 * compares equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.Data;
using Telerik.WinControls.UI;

namespace SysaRia
{
    public class ReportListColumnSorter : IComparer<ListViewDataItem>
    {
        private CaseInsensitiveComparer ObjectCompare;
        private RadListViewElement _listViewElement;
        public ReportListColumnSorter(RadListViewElement listViewElement)
        {
            ObjectCompare = new CaseInsensitiveComparer();
            _listViewElement = listViewElement;
        }

        public int Compare(ListViewDataItem x, ListViewDataItem y)
        {
            int compareResult = 0;
            if (_listViewElement.SortDescriptors.Count == 1)
            {
                SortDescriptor descriptor = _listViewElement.SortDescriptors[0];
                if (descriptor.PropertyName == "Column 0")//File name
                {
                    compareResult = ObjectCompare.Compare(x[descriptor.PropertyName].ToString(), y[descriptor.PropertyName].ToString());
                }
                if (descriptor.PropertyName == "Column 1")//File size
                {
                    // Size text is expected as a whole number followed by " K"; for "120 KB" the
                    // prefix "120" is parsed as 120.
                    int indeofK = x[descriptor.PropertyName].ToString().IndexOf(" K");
                    string valX = x[descriptor.PropertyName].ToString().Substring(0, indeofK);
                    indeofK = y[descriptor.PropertyName].ToString().IndexOf(" K");
                    string valY = y[descriptor.PropertyName].ToString().Substring(0, indeofK);

                    compareResult = ObjectCompare.Compare(int.Parse(valX), int.Parse(valY));
                }
                if (descriptor.PropertyName == "Column 2")//Date modified
                {
                    // If either value fails to parse as a date, this default of 1 stands, so x
                    // sorts after y before any descending reversal.
                    compareResult = 1;
                    try
                    {
                        compareResult = DateTime.Compare(DateTime.Parse(x[descriptor.PropertyName].ToString()), DateTime.Parse(y[descriptor.PropertyName].ToString()));
                    }
                    catch
                    {
                    }
                }
                // The negation applies to whichever column matched; an unmatched column name keeps
                // the result at 0.
                if (descriptor.Direction == ListSortDirection.Descending)
                {
                    compareResult *= -1;
                }
            }
            return compareResult;
        }
    }
}

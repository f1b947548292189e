/*
 * Orders the rows of a Telerik list view by its single active sort descriptor. Columns "Column 1"
 * to "Column 4" are compared by values read from the LBStats object in each item's Tag: start
 * time, size, total files and total errors. Any other column is compared by its cell text,
 * ignoring case. A descending direction flips the result.
 */
using System;
using System.Collections;

using Telerik.WinControls.UI;

namespace SysaRia
{
	/// <summary>
	/// Sorting for the list view in this control.
	/// </summary>
	class ClientPropertiesDlgListViewSorter : System.Collections.Generic.IComparer<ListViewDataItem>
	{
		/// <summary>
		/// Used only by the fallback branch, for columns other than the four stats columns.
		/// </summary>
		private CaseInsensitiveComparer ObjectCompare;
		/// <summary>
		/// Read again on each Compare call, so the sorter always follows the list view's current
		/// descriptors and keeps no sort state of its own.
		/// </summary>
		private RadListViewElement _listViewElement;

		/// <summary>
		/// Instantiate for my sort.
		/// </summary>
		public ClientPropertiesDlgListViewSorter(RadListViewElement listViewElement)
		{
			ObjectCompare = new CaseInsensitiveComparer();
			_listViewElement = listViewElement;
		}

		public int Compare(ListViewDataItem x, ListViewDataItem y)
		{
			int compareResult = 0;

			// With no descriptors, or more than one, compareResult stays 0 and every pair compares
			// equal.
			if (_listViewElement.SortDescriptors.Count == 1)
			{
				Telerik.WinControls.Data.SortDescriptor descriptor = _listViewElement.SortDescriptors[0];

				if (descriptor.PropertyName == "Column 1")
				{
					// Each item's Tag must hold an LBStats, or this cast throws
					// InvalidCastException.
					LorneNex.LBStats xsetStats = (LorneNex.LBStats)x.Tag;
					LorneNex.LBStats ysetStats = (LorneNex.LBStats)y.Tag;

					DateTime xTime;
					// A missing StartTime becomes DateTime.MinValue, so that row sorts first when
					// ascending. A present value must match the exact pattern, or ParseExact
					// throws FormatException.
					if (xsetStats.GetStat("StartTime") != null)
						xTime = DateTime.ParseExact(xsetStats.GetStat("StartTime").ToString(), "yyyy-MM-ddTHH:mm:ss", null);
					else
						xTime = DateTime.MinValue;

					DateTime yTime;
					if (ysetStats.GetStat("StartTime") != null)
						yTime = DateTime.ParseExact(ysetStats.GetStat("StartTime").ToString(), "yyyy-MM-ddTHH:mm:ss", null);
					else
						yTime = DateTime.MinValue;

					if (xTime < yTime)
						compareResult = -1;
					else if (xTime > yTime)
						compareResult = 1;
					else
						compareResult = 0;
				}
				else if (descriptor.PropertyName == "Column 2")
				{
					LorneNex.LBStats xsetStats = (LorneNex.LBStats)x.Tag;
					LorneNex.LBStats ysetStats = (LorneNex.LBStats)y.Tag;

					// A missing value becomes Int64.MinValue, which places it before every real
					// value, even 0.
					Int64 xSize = (xsetStats.GetStat("Size") != null) ? Convert.ToInt64(xsetStats.GetStat("Size")) : Int64.MinValue;
					Int64 ySize = (ysetStats.GetStat("Size") != null) ? Convert.ToInt64(ysetStats.GetStat("Size")) : Int64.MinValue;

					if (xSize < ySize)
						compareResult = -1;
					else if (xSize > ySize)
						compareResult = 1;
					else
						compareResult = 0;
				}
				else if (descriptor.PropertyName == "Column 3")
				{
					LorneNex.LBStats xsetStats = (LorneNex.LBStats)x.Tag;
					LorneNex.LBStats ysetStats = (LorneNex.LBStats)y.Tag;

					Int64 xTotalFiles = (xsetStats.GetStat("TotalFiles") != null) ? Convert.ToInt64(xsetStats.GetStat("TotalFiles")) : Int64.MinValue;
					Int64 yTotalFiles = (ysetStats.GetStat("TotalFiles") != null) ? Convert.ToInt64(ysetStats.GetStat("TotalFiles")) : Int64.MinValue;

					if (xTotalFiles < yTotalFiles)
						compareResult = -1;
					else if (xTotalFiles > yTotalFiles)
						compareResult = 1;
					else
						compareResult = 0;
				}
				else if (descriptor.PropertyName == "Column 4")
				{
					LorneNex.LBStats xsetStats = (LorneNex.LBStats)x.Tag;
					LorneNex.LBStats ysetStats = (LorneNex.LBStats)y.Tag;

					Int64 xTotalErrors = (xsetStats.GetStat("TotalErrors") != null) ? Convert.ToInt64(xsetStats.GetStat("TotalErrors")) : Int64.MinValue;
					Int64 yTotalErrors = (ysetStats.GetStat("TotalErrors") != null) ? Convert.ToInt64(ysetStats.GetStat("TotalErrors")) : Int64.MinValue;

					if (xTotalErrors < yTotalErrors)
						compareResult = -1;
					else if (xTotalErrors > yTotalErrors)
						compareResult = 1;
					else
						compareResult = 0;
				}
				else
				{
					int result = 0;

					// The cell value of each item is turned into text with ToString before the
					// case-insensitive compare.
					result = ObjectCompare.Compare(x[descriptor.PropertyName].ToString(), y[descriptor.PropertyName].ToString());

					compareResult = result;
				}

				// Columns 1 to 4 only yield -1, 0 or 1, so negating them is exact.
				if (descriptor.Direction == System.ComponentModel.ListSortDirection.Descending)
					compareResult *= -1;
			}
			return compareResult;
		}
	}
}

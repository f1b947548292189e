using System;
using System.Collections;
using System.Windows.Forms;

namespace SysaRia
{
	/// <summary>
	/// This class is an implementation of the 'IComparer' interface.
	/// </summary>
	public class ClientSetListColumnSorter : IComparer
	{
		/// <summary>
		/// Specifies the column to be sorted
		/// </summary>
		private int ColumnToSort;
		/// <summary>
		/// Specifies the order in which to sort (i.e. 'Ascending').
		/// </summary>
		private SortOrder OrderOfSort;
		/// <summary>
		/// Case insensitive comparer object
		/// </summary>
		private CaseInsensitiveComparer ObjectCompare;

		/// <summary>
		/// Class constructor.  Initializes various elements
		/// </summary>
		public ClientSetListColumnSorter()
		{
			// Initialize the column to '2'
			ColumnToSort = 2;

			// Initialize the sort order to 'descending'
			OrderOfSort = SortOrder.Descending;

			// Initialize the CaseInsensitiveComparer object
			ObjectCompare = new CaseInsensitiveComparer();
		}

		/// <summary>
		/// This method is inherited from the IComparer interface.
		/// It compares the two objects passed using a case insensitive comparison.
		/// </summary>
		/// <param name="x">First object to be compared</param>
		/// <param name="y">Second object to be compared</param>
		/// <returns>The result of the comparison. "0" if equal,
		/// negative if 'x' is less than 'y' and positive if 'x' is greater
		/// than 'y'</returns>
		public int Compare(object x, object y)
		{
			int compareResult = 0;

			// "n\a" marks a missing value and always ranks lowest, ahead of any column-specific
			// parsing.
			if ( ((ListViewItem)x).SubItems[ColumnToSort].Text == "n\\a" && ((ListViewItem)y).SubItems[ColumnToSort].Text == "n\\a") 
			{
				compareResult = 0;
			}
			else if ( ((ListViewItem)x).SubItems[ColumnToSort].Text == "n\\a") 
			{
				compareResult = -1;
			}
			else if ( ((ListViewItem)y).SubItems[ColumnToSort].Text == "n\\a") 
			{
				compareResult = 1;
			}
			else
				if (this.ColumnToSort == 0 || this.ColumnToSort == 1)
			{
				compareResult = ObjectCompare.Compare(((ListViewItem)x).SubItems[ColumnToSort].Text, ((ListViewItem)y).SubItems[ColumnToSort].Text);
			}
			else if (this.ColumnToSort == 2)
			{
				ListViewItem li1 = (ListViewItem)x;
				ListViewItem li2 = (ListViewItem)y;
				// If either date fails to parse, the catch keeps this 1, so such pairs are not
				// treated as equal.
				compareResult = 1;
				
				try
				{
					// Convert to the type we're sorting properly, and return that result
					if ( li1.SubItems[ColumnToSort].Text == "n\\a")
					{
						compareResult = -1;
					}
					else if (li2.SubItems[ColumnToSort].Text == "n\\a")
					{
						compareResult = 1;
					}
					else			
					{					
						compareResult = DateTime.Compare(DateTime.Parse(li1.SubItems[ColumnToSort].Text), DateTime.Parse(li2.SubItems[ColumnToSort].Text));
					}
				}
				catch
				{
				}
			}
			else if (this.ColumnToSort == 3)
			{
				ListViewItem li1 = (ListViewItem)x;
				ListViewItem li2 = (ListViewItem)y;
				// Size text must be a number, one space, then a unit; with no space IndexOf
				// returns -1 and Substring throws.
				int i = li1.SubItems[ColumnToSort].Text.IndexOf(" ");
				string lix1 = li1.SubItems[ColumnToSort].Text.Substring(0, i );
				string lix1StorageType = li1.SubItems[ColumnToSort].Text.Substring(i + 1).ToLower();
				i = li2.SubItems[ColumnToSort].Text.IndexOf(" ");
				string lix2 = li2.SubItems[ColumnToSort].Text.Substring(0, i );
				string lix2StorageType = li2.SubItems[ColumnToSort].Text.Substring(i + 1).ToLower();

				double xSize1 = double.Parse(lix1);
				// Units scale to bytes by powers of 1024, e.g. "1.5 MB" gives 1.5 * 1048576 =
				// 1572864; an unknown unit such as "bytes" is left unscaled.
				if (lix1StorageType == "kb")
				{
					xSize1 = xSize1 * 1024;
				}
				else
				{
					if (lix1StorageType == "mb")
					{
						xSize1 = xSize1 * 1048576;
					}
					else
					{
						if (lix1StorageType == "gb")
						{
							xSize1 = xSize1 * 1073741824;
						}
					}
				}

				double xSize2 = double.Parse(lix2);
				if (lix2StorageType == "kb")
				{
					xSize2 = xSize2 * 1024;
				}
				else
				{
					if (lix2StorageType == "mb")
					{
						xSize2 = xSize2 * 1048576;
					}
					else
					{
						if (lix2StorageType == "gb")
						{
							xSize2 = xSize2 * 1073741824;
						}
					}
				}
										
				// Both sizes are doubles here, so the comparer orders them numerically.
				compareResult = ObjectCompare.Compare(xSize1, xSize2);
			}
			else if (this.ColumnToSort == 4 || this.ColumnToSort == 5)
			{
				ListViewItem li1 = (ListViewItem)x;
				ListViewItem li2 = (ListViewItem)y;
				// AllowThousands accepts group separators, e.g. "1,234" parses as 1234; a sign,
				// decimal point or blank text throws.
				compareResult = ObjectCompare.Compare(Int64.Parse(li1.SubItems[ColumnToSort].Text, System.Globalization.NumberStyles.AllowThousands), 
					Int64.Parse(li2.SubItems[ColumnToSort].Text, System.Globalization.NumberStyles.AllowThousands ));
			}

			// Determine whether the sort order is descending
			if (OrderOfSort == SortOrder.Ascending)
			{
				// Return the result of the comparison
				return compareResult;
			}
			else if (OrderOfSort == SortOrder.Descending)
			{
				// Invert the result of the comparison
				return (-compareResult);
			}

			// Reached only when the order is SortOrder.None, which makes every pair equal and
			// leaves the list unsorted.
			return 0;
		}

		/// <summary>
		/// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '2').
		/// </summary>
		public int SortColumn 
		{
			set 
			{
				ColumnToSort = value;
			}

			get 
			{
				return ColumnToSort;
			}
		}

		/// <summary>
		/// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
		/// </summary>
		public SortOrder Order 
		{
			set 
			{
				OrderOfSort = value;
			}

			get 
			{
				return OrderOfSort;
			}
		}
	}
}

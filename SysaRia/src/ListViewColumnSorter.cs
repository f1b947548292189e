/*
 * Orders list-view rows of folder entries by the view's single active sort column, with rules
 * specific to each column that keep directories grouped apart from files. Compare reads the view's
 * SortDescriptors on every call, so changing the sort in the view changes the ordering without
 * rebuilding this object. Each row's Tag must hold a BaseFolderEntry. Columns 0, 2 and 4 compare
 * cell text, column 1 compares directory text or file sizes, and column 3 compares directory text
 * or modification dates; the result is negated for descending sorts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

using Telerik.WinControls;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.Elements;
using Telerik.WinControls.Layouts;
using Telerik.WinControls.Styles;
using Telerik.WinControls.UI;

namespace SysaRia
{
    public class ListViewColumnSorter : IComparer<ListViewDataItem>
    {
        /// <summary>
        /// Compares strings without regard to letter case, using the current culture.
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;
        /// <summary>
        /// The view whose sort descriptors decide which column and direction each comparison uses.
        /// </summary>
        private RadListViewElement _listViewElement;
       
        public ListViewColumnSorter(RadListViewElement listViewElement)
        {
            // Initialize the CaseInsensitiveComparer object
            this.ObjectCompare = new CaseInsensitiveComparer();
            this._listViewElement = listViewElement;
        }

        public int Compare(ListViewDataItem x, ListViewDataItem y)
        {
            int compareResult = 0;

            // With no descriptor or with several descriptors, every pair compares equal and 0 is
            // returned, so only single-column sorting is handled.
            if (this._listViewElement.SortDescriptors.Count == 1)
            {
                Telerik.WinControls.Data.SortDescriptor comparer = this._listViewElement.SortDescriptors[0];

                // Text columns: the descriptor's property name also serves as the key for reading
                // the row's cell value.
                if (comparer.PropertyName == "Column 0" || comparer.PropertyName == "Column 2" || comparer.PropertyName == "Column 4")
                {
                    // A Tag that is not a BaseFolderEntry makes this cast throw.
                    BaseFolderEntry baseFolderEntryX = (BaseFolderEntry)x.Tag;
                    String dirOverrideX = "";
                    // A tab is put in front of a directory's text before comparing; a file's text
                    // is compared as it is.
                    if (baseFolderEntryX.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                    {
                        dirOverrideX = "\t";
                    }

                    BaseFolderEntry baseFolderEntryY = (BaseFolderEntry)y.Tag;
                    String dirOverrideY = "";
                    if (baseFolderEntryY.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                    {
                        dirOverrideY = "\t";
                    }

                    compareResult = ObjectCompare.Compare(dirOverrideX + x[comparer.PropertyName].ToString(), dirOverrideY + y[comparer.PropertyName].ToString());
                }
                else if (comparer.PropertyName == "Column 1")
                {
                    // Size column: a directory ranks before any file (-1), two directories compare
                    // by cell text, and two files compare by m_lOriginalSize, e.g. 100 against 250
                    // gives -1.
                    BaseFolderEntry baseFolderEntryX = (BaseFolderEntry)x.Tag;
                    BaseFolderEntry baseFolderEntryY = (BaseFolderEntry)y.Tag;

                    if (baseFolderEntryX.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                    {
                        if (baseFolderEntryY.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                        {
                            compareResult = ObjectCompare.Compare(x[comparer.PropertyName].ToString(), y[comparer.PropertyName].ToString());
                        }
                        else
                        {
                            compareResult = -1;
                        }
                    }
                    else
                    {
                        // A file against a directory returns 1, the mirror of the -1 above, so a
                        // pair is ordered the same way whichever side each item arrives on.
                        if (baseFolderEntryY.EntryType != BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                        {
                            BaseFileFolderEntry fileFolderEntryX = (BaseFileFolderEntry)baseFolderEntryX;
                            BaseFileFolderEntry fileFolderEntryY = (BaseFileFolderEntry)baseFolderEntryY;

                            if (fileFolderEntryX.m_lOriginalSize < fileFolderEntryY.m_lOriginalSize)
                            {
                                compareResult = -1;
                            }
                            else if (fileFolderEntryX.m_lOriginalSize > fileFolderEntryY.m_lOriginalSize)
                            {
                                compareResult = 1;
                            }
                            else
                            {
                                compareResult = 0;
                            }
                        }
                        else
                            compareResult = 1;
                    }
                }
                else if (comparer.PropertyName == "Column 3")
                {
                    // Date column: only directories that are not backup sets count as plain
                    // directories and rank first; backup-set entries are grouped with the files
                    // and ordered by m_dtLastModified.
                    BaseFolderEntry baseFolderEntryX = (BaseFolderEntry)x.Tag;
                    BaseFolderEntry baseFolderEntryY = (BaseFolderEntry)y.Tag;

                    if (baseFolderEntryX.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR &&
                            baseFolderEntryX.GetType() != typeof(BackupSetFileFolderEntry))
                    {
                        if (baseFolderEntryY.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR &&
                                baseFolderEntryY.GetType() != typeof(BackupSetFileFolderEntry))
                        {
                            compareResult = ObjectCompare.Compare(x[comparer.PropertyName].ToString(), y[comparer.PropertyName].ToString());
                        }
                        else
                        {
                            compareResult = -1;
                        }
                    }
                    else
                    {
                        // Here x is a file or a backup set. Against a file, both dates are read
                        // through BaseFileFolderEntry; against a backup set, x's date is read
                        // through its own exact type; against a plain directory, the result is 1.
                        if (baseFolderEntryY.EntryType != BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                        {
                            BaseFileFolderEntry fileFolderEntryX = (BaseFileFolderEntry)baseFolderEntryX;
                            BaseFileFolderEntry fileFolderEntryY = (BaseFileFolderEntry)baseFolderEntryY;

                            compareResult = DateTime.Compare(fileFolderEntryX.m_dtLastModified, fileFolderEntryY.m_dtLastModified);
                        }
                        else if (baseFolderEntryY.GetType() == typeof(BackupSetFileFolderEntry))
                        {
                            DateTime dtLastModifiedX = baseFolderEntryX.GetType() == typeof(BackupSetFileFolderEntry)
                                ? ((BackupSetFileFolderEntry)baseFolderEntryX).m_dtLastModified
                                : ((BaseFileFolderEntry)baseFolderEntryX).m_dtLastModified;
                            BackupSetFileFolderEntry backupSetFileFolderEntryY = (BackupSetFileFolderEntry)baseFolderEntryY;

                            compareResult = DateTime.Compare(dtLastModifiedX, backupSetFileFolderEntryY.m_dtLastModified);
                        }
                        else
                            compareResult = 1;
                    }
                }

                // Negating the result reverses every rule above, so in a descending sort
                // directories follow files; e.g. a directory against a file gives -1, which
                // becomes 1.
                if (comparer.Direction == System.ComponentModel.ListSortDirection.Descending)
                    compareResult *= -1;
            }

            return compareResult;
        }
    }
}

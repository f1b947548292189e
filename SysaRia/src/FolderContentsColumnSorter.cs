/*
 * Orders the rows of a Telerik list view of folder contents for a custom sort, reading the
 * element's one active sort descriptor on every comparison and branching on the column it names.
 * Each row's Tag holds a BaseFolderEntry. Its entry type and runtime class decide whether cells
 * are compared as case-insensitive text, as numeric sizes or as last-modified dates, and
 * directories are placed ahead of the other entries in the name, size and date columns. The sign
 * is flipped for a descending sort, and any exception raised while comparing makes the pair
 * compare as equal.
 */
using Telerik.WinControls.UI;
using System.Collections.Generic;
using System.Collections;

namespace SysaRia
{
    /// <summary>
    /// Keeps no sort column or direction of its own: both are read from the list view element each
    /// time Compare runs, so one instance follows later changes to the element's sort descriptors.
    /// </summary>
    public class FolderContentsColumnSorter : IComparer<ListViewDataItem>
    {
        /// <summary>
        /// Built with the parameterless constructor, so string comparisons ignore case under the
        /// current thread's culture.
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;
        private RadListViewElement _listViewElement;

        /// <summary>
        /// A null element would make every Compare throw inside the try and so return 0 for every
        /// pair.
        /// </summary>
        public FolderContentsColumnSorter(RadListViewElement listViewElement)
        {
            ObjectCompare = new CaseInsensitiveComparer();
            _listViewElement =  listViewElement;
        }

        public int Compare(ListViewDataItem x, ListViewDataItem y)
        {
            int compareResult = 0;

            try
            {
                // With zero or several descriptors, or a column name not handled below, the pair
                // is left at 0, so no ordering is expressed.
                if (_listViewElement.SortDescriptors.Count == 1)
                {
                    Telerik.WinControls.Data.SortDescriptor sortDescriptor = _listViewElement.SortDescriptors[0];

                    //compare the column being sorted...
                    //The name and date modified columns are special cases as the non domain folders are allways on top.
                    if (sortDescriptor.PropertyName == "Column 0")
                    {
                        //if folders then tab them so they appear above files
                        BaseFolderEntry tx = (BaseFolderEntry)x.Tag;
                        // Only directories get the prefix. Two directories, or two files,
                        // therefore still compare by their name text alone, and only a directory
                        // compared with a file is changed by it.
                        string sTx = tx.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR ? "\t" : "";
                        BaseFolderEntry ty = (BaseFolderEntry)y.Tag;
                        string sTy = ty.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR ? "\t" : "";

                        compareResult = ObjectCompare.Compare(sTx + x[sortDescriptor.PropertyName].ToString(),
                            sTy + y[sortDescriptor.PropertyName].ToString());
                    }
                    else if (sortDescriptor.PropertyName == "Column 1" ||
                             sortDescriptor.PropertyName == "Column 3" ||
                             sortDescriptor.PropertyName == "Column 5")
                    {
                        // Plain cell text, so digits in these columns sort as text: "10" comes
                        // before "9".
                        compareResult = ObjectCompare.Compare(x[sortDescriptor.PropertyName].ToString(),
                             y[sortDescriptor.PropertyName].ToString());
                    }
                    else if (sortDescriptor.PropertyName == "Column 2")
                    {
                        //size is a string so only compare strings if f's
                        BaseFolderEntry xtag = (BaseFolderEntry)x.Tag;
                        BaseFolderEntry ytag = (BaseFolderEntry)y.Tag;
                        // Four cases. Two directories compare their size cell text, a directory
                        // against a file gives -1, a file against a directory gives 1, and two
                        // files compare m_lOriginalSize numerically.
                        if (xtag.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                        {
                            if (ytag.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                            {
                                //compare strings
                                compareResult = ObjectCompare.Compare(x[sortDescriptor.PropertyName].ToString(),
                               y[sortDescriptor.PropertyName].ToString());
                            }
                            else
                            {
                                //always folders on top
                                compareResult = -1;
                            }
                        }
                        else
                        {
                            // Any non-directory tag is cast to BaseFileFolderEntry. A tag of
                            // another class throws InvalidCastException, which the catch turns
                            // into 0.
                            if (ytag.EntryType != BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                            {
                                //can cast here since only files are here
                                BaseFileFolderEntry xf = (BaseFileFolderEntry)xtag;
                                BaseFileFolderEntry yf = (BaseFileFolderEntry)ytag;
                                //compare sizes
                                if (xf.m_lOriginalSize < yf.m_lOriginalSize)
                                {
                                    // Numeric rather than text order: sizes 900 and 2048 give -1
                                    // here, while the text "2048" would sort before "900".
                                    compareResult = -1;
                                }
                                else if (xf.m_lOriginalSize > yf.m_lOriginalSize)
                                {
                                    compareResult = 1;
                                }
                                else
                                {
                                    compareResult = 0;
                                }
                            }
                            else
                            {
                                //always folders on top
                                compareResult = 1;
                            }
                        }
                    }
                    else if (sortDescriptor.PropertyName == "Column 4")
                    {
                        // A tag counts as a plain folder when its type is FE_DIR and its exact
                        // runtime class is not BackupSetFileFolderEntry. GetType equality does not
                        // match subclasses, so a class derived from BackupSetFileFolderEntry still
                        // counts as a plain folder.
                        BaseFolderEntry xtag = (BaseFolderEntry)x.Tag;
                        BaseFolderEntry ytag = (BaseFolderEntry)y.Tag;

                        //Date is empty on backup sets, so only compare files and their sets
                        if (xtag.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR &&
                            xtag.GetType() != typeof(BackupSetFileFolderEntry))
                        {
                            // x is a plain folder. Another plain folder is compared by its date
                            // cell text, and anything else gets -1 so that x comes first.
                            if (ytag.EntryType == BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR &&
                                ytag.GetType() != typeof(BackupSetFileFolderEntry))
                            {
                                //compare strings
                                compareResult = ObjectCompare.Compare(x[sortDescriptor.PropertyName].ToString(),
                               y[sortDescriptor.PropertyName].ToString());
                            }
                            else
                            {
                                //always folders on top
                                compareResult = -1;
                            }
                        }
                        else
                        {
                            // x is a file or a backup set. A non-directory y compares
                            // m_dtLastModified after casting both tags. A y of exact class
                            // BackupSetFileFolderEntry is handled next, and a y that is a plain
                            // folder gets 1 so that the folder comes first.
                            if (ytag.EntryType != BaseFolderEntry.FOLDER_ENTRY_TYPE.FE_DIR)
                            {
                                //can cast here since only files are here
                                BaseFileFolderEntry xf = (BaseFileFolderEntry)xtag;
                                BaseFileFolderEntry yf = (BaseFileFolderEntry)ytag;
                                //compare dates
                                compareResult = System.DateTime.Compare(xf.m_dtLastModified, yf.m_dtLastModified);
                            }
                            else if(ytag.GetType() == typeof(BackupSetFileFolderEntry))
                            {
                                // Checked in this order: a backup-set x or a BaseFileFolderEntry x
                                // compares last-modified dates with y, and any other x gets -1.
                                if(xtag is BackupSetFileFolderEntry)
                                {
                                    //comare backupsets
                                    BackupSetFileFolderEntry xf = (BackupSetFileFolderEntry)xtag;
                                    BackupSetFileFolderEntry yf = (BackupSetFileFolderEntry)ytag;
                                    //compare dates
                                    compareResult = System.DateTime.Compare(xf.m_dtLastModified, yf.m_dtLastModified);
                                }
                                else if(xtag is BaseFileFolderEntry)
                                //downcast comparison from file to backupfile
                                {
                                    BaseFileFolderEntry xf = (BaseFileFolderEntry)xtag;
                                    BackupSetFileFolderEntry yf = (BackupSetFileFolderEntry)ytag;

                                    //compare dates
                                    compareResult = System.DateTime.Compare(xf.m_dtLastModified, yf.m_dtLastModified);
                                }
                                else
                                {
                                    //always files on top of backup sets
                                    compareResult = -1;
                                }

                            }
                            else
                            {
                                //always files on top
                                compareResult = 1;
                            }
                        }
                    }
                    
                    // Applied after every branch, so each result above is reversed. The -1 from
                    // sizes 900 and 2048 becomes 1.
                    if (sortDescriptor.Direction == System.ComponentModel.ListSortDirection.Descending)
                        compareResult = (-1) * compareResult;
                }
            }

            catch
            { }
            // Still 0 when there was no single descriptor, the column was not handled, or an
            // exception was caught, because each branch assigns only as its last step.
            return compareResult;
        }
    }

}

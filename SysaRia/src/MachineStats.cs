/*
 * Builds backup statistics for one client from the backup-set entries held by its tree node,
 * reporting progress through two events. UpdateClientStats first walks the entries to count
 * scheduled and on-demand sets and to find the scheduled sets with the earliest and latest
 * creation times. It then asks the main form for each needed set's log as an XML file, reads the
 * job totals with ParseLogStats, and copies them either into the overall stats or into one stats
 * object per scheduled set. Each log file is deleted after it is read. A BackgroundWorker can stop
 * the first walk and the per-set walk early, leaving whatever was gathered up to that point.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using System.Collections;

using Telerik.WinControls;
using Telerik.WinControls.Styles;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.Elements;
using Telerik.WinControls.Layouts;
using Telerik.WinControls.UI;

using Microsoft.Win32;

using SysaRia.Stats;


using NICManagement;
using Win32FUtils;

using NorleVan;

using DDSErrorLib;
using LorneNex;
using IPCClientLib;
using CH.Services.Utils;

using Globals;

namespace SysaRia
{
    public class MachineStats
    {
        /// <summary>
        /// Raised once before the per-set walk, carrying the number of entries to be visited.
        /// </summary>
        public event MachineStatsBeginEnumEventHandler _beginEnumEvent;
        /// <summary>
        /// Raised after each entry of the per-set walk, scheduled or not, with a running count
        /// starting at 1.
        /// </summary>
        public event MachineStatsEnumProgressEventHandler _enumProgressEvent;
        
        /// <summary>
        /// Receives exceptions raised while reading a log file.
        /// </summary>
        LBLogger m_log = new LBLogger("Machine Stats");

        /// <summary>
        /// Supplies the log XML file for each backup set.
        /// </summary>
        MainForm m_mainForm;

        public MachineStats(MainForm mainForm)
        {
            m_mainForm = mainForm;
        }

        /// <summary>
        /// Fills overallStats and, when alBackupSetStats is not null, appends one stats object per
        /// scheduled set to it. Returns true when at least one scheduled set was seen in the first
        /// walk; a missing or unreadable log does not change the result. mNode.m_alFolderContents
        /// must hold only BackupSetFileFolderEntry objects whose SiblingNode is a
        /// BackupSetTreeNode, or the casts throw.
        /// </summary>
        public bool UpdateClientStats(
            ClientTreeNode mNode,
            LBStats overallStats,
            ArrayList alBackupSetStats,
            BackgroundWorker bgWorker)
        {
            bool bStatsRetrieved = false;
            
            Cursor.Current = Cursors.WaitCursor;

            // Initialize the target statistical object
            overallStats.RegisterStat("TotalSets", 0);
            overallStats.RegisterStat("TotalScheduledSets", 0);
            overallStats.RegisterStat("TotalOnDemandSets", 0);
            overallStats.RegisterStat("EarliestScheduledSetName", "");
            // Every key is registered before the walks so callers can read it even when there is
            // no scheduled set; in that case the date, totals, size and flags stay null.
            overallStats.RegisterStat("EarliestScheduledSetDate", null);
            overallStats.RegisterStat("EarliestScheduledSetTotalFiles", null);
            overallStats.RegisterStat("EarliestScheduledSetTotalWarnings", null);
            overallStats.RegisterStat("EarliestScheduledSetSize", null);
            overallStats.RegisterStat("EarliestScheduledSetFlags", null);
            overallStats.RegisterStat("LatestScheduledSetName", "");
            overallStats.RegisterStat("LatestScheduledSetDate", null);
            overallStats.RegisterStat("LatestScheduledSetTotalFiles", null);
            overallStats.RegisterStat("LatestScheduledSetTotalWarnings", null);
            overallStats.RegisterStat("LatestScheduledSetSize", null);
            overallStats.RegisterStat("LatestScheduledSetFlags", null);

            BackupSetFileFolderEntry earliestSet = null;
            BackupSetFileFolderEntry latestSet = null;

            // First walk: classifies each entry by its tree node's flags. A set with the scheduled
            // bit counts only as scheduled even if its on-demand bit is also set, and a set with
            // neither bit is left out of TotalSets.
            foreach (BackupSetFileFolderEntry backupSetFileFolderEntryLoop in mNode.m_alFolderContents)
            {
                if (bgWorker != null && bgWorker.CancellationPending == true)
                {
                    break;
                }
                else
                {
                    if ((((BackupSetTreeNode)backupSetFileFolderEntryLoop.SiblingNode).Flags & BackupSetGlobals.m_uiBackupSetFlags_Scheduled) ==
                        BackupSetGlobals.m_uiBackupSetFlags_Scheduled)
                    {
                        overallStats.AddStat("TotalScheduledSets", 1);
                        overallStats.AddStat("TotalSets", 1);

                        // The stored date is null until the first scheduled set, which becomes
                        // both earliest and latest. Later sets replace it only when strictly
                        // older, so among sets with equal creation times the first one met is
                        // kept.
                        if (overallStats.GetStat("EarliestScheduledSetDate")!=null)
                        {
                            DateTime earliestScheduledSetDate = (DateTime)overallStats.GetStat("EarliestScheduledSetDate");

                            if (earliestScheduledSetDate.Equals(null) || earliestScheduledSetDate > backupSetFileFolderEntryLoop.m_dtCreated)
                            {
                                overallStats.SetStat("EarliestScheduledSetName", backupSetFileFolderEntryLoop.m_szName);
                                // The date is rebuilt from its ticks, so the stored value has
                                // DateTimeKind.Unspecified.
                                overallStats.SetStat("EarliestScheduledSetDate", new DateTime(backupSetFileFolderEntryLoop.m_dtCreated.Ticks));
                                overallStats.SetStat("EarliestScheduledSetFlags", backupSetFileFolderEntryLoop.m_uiFlags);

                                earliestSet = backupSetFileFolderEntryLoop;
                            }
                        }
                        else
                        {
                            overallStats.SetStat("EarliestScheduledSetName", backupSetFileFolderEntryLoop.m_szName);
                            overallStats.SetStat("EarliestScheduledSetDate", new DateTime(backupSetFileFolderEntryLoop.m_dtCreated.Ticks));
                            overallStats.SetStat("EarliestScheduledSetFlags", backupSetFileFolderEntryLoop.m_uiFlags);

                            earliestSet = backupSetFileFolderEntryLoop;
                        }

                        // The latest set follows the same rule and is replaced only on a strictly
                        // newer creation time; e.g. sets created on days 3, 1 and 5 give earliest
                        // day 1 and latest day 5.
                        if (overallStats.GetStat("LatestScheduledSetDate")!=null)
                        {
                            DateTime latestScheduledSetDate = (DateTime)overallStats.GetStat("LatestScheduledSetDate");

                            if (latestScheduledSetDate.Equals(null) || latestScheduledSetDate < backupSetFileFolderEntryLoop.m_dtCreated)
                            {
                                overallStats.SetStat("LatestScheduledSetName", backupSetFileFolderEntryLoop.m_szName);
                                overallStats.SetStat("LatestScheduledSetDate", new DateTime(backupSetFileFolderEntryLoop.m_dtCreated.Ticks));
                                overallStats.SetStat("LatestScheduledSetFlags", backupSetFileFolderEntryLoop.m_uiFlags);

                                latestSet = backupSetFileFolderEntryLoop;
                            }
                        }
                        else
                        {
                            overallStats.SetStat("LatestScheduledSetName", backupSetFileFolderEntryLoop.m_szName);
                            overallStats.SetStat("LatestScheduledSetDate", new DateTime(backupSetFileFolderEntryLoop.m_dtCreated.Ticks));
                            overallStats.SetStat("LatestScheduledSetFlags", backupSetFileFolderEntryLoop.m_uiFlags);

                            latestSet = backupSetFileFolderEntryLoop;
                        }
                    }
                    else if ((((BackupSetTreeNode)backupSetFileFolderEntryLoop.SiblingNode).Flags & BackupSetGlobals.m_uiBackupSetFlags_OnDemand) ==
                        BackupSetGlobals.m_uiBackupSetFlags_OnDemand)
                    {
                        overallStats.AddStat("TotalOnDemandSets", 1);
                        overallStats.AddStat("TotalSets", 1);
                    }
                }
            }

            // earliestSet and latestSet are always assigned together, so this is true exactly when
            // a scheduled set was reached before any cancellation.
            bStatsRetrieved = (earliestSet != null && latestSet != null) ? true : false;

            if (alBackupSetStats != null)
            {
                int iProgress = 0;

                // The count passed covers all entries, not only scheduled ones, matching the
                // progress events raised for every entry below.
                if (_beginEnumEvent != null)
                {
                    _beginEnumEvent(this, new MachineStatsBeginEnumEventArgs(mNode.m_alFolderContents.Count));
                }

                foreach (BackupSetFileFolderEntry backupSetFileFolderEntryLoop in mNode.m_alFolderContents)
                {
                    if (bgWorker != null && bgWorker.CancellationPending == true)
                    {
                        break;
                    }
                    else
                    {
                        if ((((BackupSetTreeNode)backupSetFileFolderEntryLoop.SiblingNode).Flags & BackupSetGlobals.m_uiBackupSetFlags_Scheduled) ==
                            BackupSetGlobals.m_uiBackupSetFlags_Scheduled)
                        {
                            string szScheduledSetLogXmlPathname;

                            // The main form provides the set's log as a file and returns its path;
                            // the file is deleted after parsing whether or not parsing succeeded.
                            if (m_mainForm.GetScheduledSetLogXmlFile((BackupSetTreeNode)backupSetFileFolderEntryLoop.SiblingNode, out szScheduledSetLogXmlPathname))
                            {
                                LBStats stats = new LBStats();

                                // A log that fails to parse leaves this set out of
                                // alBackupSetStats entirely, unlike a log that could not be
                                // retrieved.
                                if (ParseLogStats(szScheduledSetLogXmlPathname, stats))
                                {
                                    // TotalErrors from the log fills the Warnings stats. On this
                                    // path Size is not copied into the overall earliest or latest
                                    // stats; it stays in the set's own entry.
                                    if (backupSetFileFolderEntryLoop.Equals(earliestSet))
                                    {
                                        overallStats.SetStat("EarliestScheduledSetTotalFiles", stats.GetStat("TotalFiles"));
                                        overallStats.SetStat("EarliestScheduledSetTotalWarnings", stats.GetStat("TotalErrors"));
                                    }

                                    if (backupSetFileFolderEntryLoop.Equals(latestSet))
                                    {
                                        overallStats.SetStat("LatestScheduledSetTotalFiles", stats.GetStat("TotalFiles"));
                                        overallStats.SetStat("LatestScheduledSetTotalWarnings", stats.GetStat("TotalErrors"));
                                    }

                                    // Name and Flags are added after parsing, so each list entry
                                    // has the same keys as the placeholder below.
                                    stats.RegisterStat("Name", backupSetFileFolderEntryLoop.m_szName);
                                    stats.RegisterStat("Flags", backupSetFileFolderEntryLoop.m_uiFlags);

                                    alBackupSetStats.Add(stats);
                                }

                                File.Delete(szScheduledSetLogXmlPathname);
                            }
                            else
                            {
                                // Log retrieval failed - add the set with empty statistics

                                LBStats stats = new LBStats();

                                // Every key that a parsed entry carries is registered here as
                                // null, so consumers can read any key from any list entry.
                                stats.RegisterStat("Name", backupSetFileFolderEntryLoop.m_szName);
                                stats.RegisterStat("TotalFiles", null);
                                stats.RegisterStat("TotalErrors", null);
                                stats.RegisterStat("TotalExcludedFolders", null);
                                stats.RegisterStat("TotalExcludedFiles", null);
                                stats.RegisterStat("StartTime", null);
                                stats.RegisterStat("EndTime", null);
                                stats.RegisterStat("Size", null);
                                stats.RegisterStat("Flags", backupSetFileFolderEntryLoop.m_uiFlags);

                                alBackupSetStats.Add(stats);
                            }
                        }

                        // Also raised for on-demand sets, so the count reaches the total announced
                        // by the begin event unless the walk is cancelled.
                        if (_enumProgressEvent != null)
                        {
                            _enumProgressEvent(this, new MachineStatsEnumProgressEventArgs(++iProgress));
                        }
                    }
                }
            }
            else
            {
                // Parse the logs for the earliest and latest stats

                foreach (BackupSetFileFolderEntry backupSetFileFolderEntryLoop in mNode.m_alFolderContents)
                {
                    // Only the earliest and latest sets are read here, and this walk does not
                    // check for cancellation. When one set is both, its log is read once and fills
                    // both groups, Size included.
                    if (backupSetFileFolderEntryLoop.Equals(earliestSet) ||
                        backupSetFileFolderEntryLoop.Equals(latestSet))
                    {
                        string szScheduledSetLogXmlPathname;

                        if (m_mainForm.GetScheduledSetLogXmlFile((BackupSetTreeNode)backupSetFileFolderEntryLoop.SiblingNode, out szScheduledSetLogXmlPathname))
                        {
                            LBStats stats = new LBStats();

                            if (ParseLogStats(szScheduledSetLogXmlPathname, stats))
                            {
                                if (backupSetFileFolderEntryLoop.Equals(earliestSet))
                                {
                                    overallStats.SetStat("EarliestScheduledSetTotalFiles", stats.GetStat("TotalFiles"));
                                    overallStats.SetStat("EarliestScheduledSetTotalWarnings", stats.GetStat("TotalErrors"));
                                    overallStats.SetStat("EarliestScheduledSetSize", stats.GetStat("Size"));
                                }

                                if (backupSetFileFolderEntryLoop.Equals(latestSet))
                                {
                                    overallStats.SetStat("LatestScheduledSetTotalFiles", stats.GetStat("TotalFiles"));
                                    overallStats.SetStat("LatestScheduledSetTotalWarnings", stats.GetStat("TotalErrors"));
                                    overallStats.SetStat("LatestScheduledSetSize", stats.GetStat("Size"));
                                }
                            }

                            File.Delete(szScheduledSetLogXmlPathname);
                        }
                    }
                }
            }

            Cursor.Current = Cursors.Default;

            return bStatsRetrieved;
        }

        /// <summary>
        /// Reads job totals from the log XML into stats and returns true only if the whole file
        /// loaded and every value present parsed. Defaults are registered first, so stats holds
        /// every key even after a failure; a failure partway through can leave some values already
        /// overwritten.
        /// </summary>
        private bool ParseLogStats(string szXmlPathname, LBStats stats)
        {
            bool bParsed = false;

            XmlTextReader rdr = null;

            stats.RegisterStat("TotalFiles", 0);
            stats.RegisterStat("TotalErrors", 0);
            stats.RegisterStat("TotalExcludedFolders", 0);
            stats.RegisterStat("TotalExcludedFiles", 0);
            stats.RegisterStat("StartTime", "");
            stats.RegisterStat("EndTime", "");

            // Size is registered as a long so that its boxed type matches the long.Parse result
            // stored later.
            long iSize = 0;
            stats.RegisterStat("Size", iSize);

            try
            {
                rdr = new XmlTextReader(szXmlPathname);
                // Null resolvers stop the reader and the document from fetching external resources
                // such as DTDs while loading.
                rdr.XmlResolver = null;

                XmlDocument objDoc = new XmlDocument();
                objDoc.XmlResolver = null;
                objDoc.Load(rdr);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(objDoc.NameTable);
                // The prefix x maps the log's namespace so that the XPath queries below match its
                // elements.
                nsmgr.AddNamespace("x", "http://www.ixranix.com/");

                XmlNodeList objNodes = objDoc.SelectNodes("/x:IxraNixJobData/x:IxraNixJob", nsmgr);

                System.Collections.IEnumerator ienum = objNodes.GetEnumerator();

                // Each job node overwrites the values rather than adding to them, so with several
                // jobs the last one that has a given element wins.
                while (ienum.MoveNext())
                {
                    XmlNode node = (XmlNode)ienum.Current;
                    XmlNode subNode;

                    subNode = node.SelectSingleNode("x:TotalFiles", nsmgr);
                    // A missing or empty element keeps the default; text that is not a whole
                    // number makes int.Parse throw, which ends parsing as a failure.
                    if (subNode != null && subNode.InnerText.Length > 0)
                    {
                        stats.SetStat("TotalFiles", int.Parse(subNode.InnerText));
                    }

                    subNode = node.SelectSingleNode("x:TotalErrors", nsmgr);
                    if (subNode != null && subNode.InnerText.Length > 0)
                    {
                        stats.SetStat("TotalErrors", int.Parse(subNode.InnerText));
                    }

                    subNode = node.SelectSingleNode("x:TotalExcludedFolders", nsmgr);
                    if (subNode != null && subNode.InnerText.Length > 0)
                    {
                        stats.SetStat("TotalExcludedFolders", int.Parse(subNode.InnerText));
                    }

                    subNode = node.SelectSingleNode("x:TotalExcludedFiles", nsmgr);
                    if (subNode != null && subNode.InnerText.Length > 0)
                    {
                        stats.SetStat("TotalExcludedFiles", int.Parse(subNode.InnerText));
                    }

                    subNode = node.SelectSingleNode("x:StartTime", nsmgr);
                    if (subNode != null && subNode.InnerText.Length > 0)
                    {
                        stats.SetStat("StartTime", subNode.InnerText);
                    }

                    subNode = node.SelectSingleNode("x:EndTime", nsmgr);
                    if (subNode != null && subNode.InnerText.Length > 0)
                    {
                        stats.SetStat("EndTime", subNode.InnerText);
                    }

                    subNode = node.SelectSingleNode("x:Size", nsmgr);
                    if (subNode != null && subNode.InnerText.Length > 0)
                    {
                        stats.SetStat("Size", long.Parse(subNode.InnerText));
                    }
                }

                bParsed = true;
            }
            catch (Exception e)
            {
                // Any load or parse error is logged and turned into a false result rather than
                // passed to the caller.
                m_log.LogException(e);
            }
            finally
            {
                // The reader is closed whether loading succeeded or not, so the file is not left
                // open when the caller deletes it.
                if (rdr != null)
                {
                    rdr.Close();
                }
            }

            return bParsed;
        }
    }
}

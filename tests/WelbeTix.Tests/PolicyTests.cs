using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using WelbeTix;
using Xunit;

namespace WelbeTix.Tests
{
	// One class, so the tests never run at once: the managers share a static policy table and
	// find their files through the windir variable.
	public class PolicyTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own folder, so no test sees files from another.
		/// </summary>
		private readonly string m_szDir = Path.Combine(Path.GetTempPath(), "WelbeTixTests_" + Guid.NewGuid().ToString("N"));

		public PolicyTests()
		{
			Directory.CreateDirectory(m_szDir);
			// The managers find their policy files through windir.
			Environment.SetEnvironmentVariable("windir", m_szDir);
		}

		public void Dispose()
		{
			Directory.Delete(m_szDir, true);
		}

		private static void SetInGrid(PropertyBag bag, string szName, object value)
		{
			// This goes through TypeDescriptor as the grid does, so before-set handlers and change
			// tracking both apply.
			TypeDescriptor.GetProperties(bag)[szName].SetValue(bag, value);
		}

		[Fact]
		public void ClientPolicy_DefaultSavedAndLoadedBack()
		{
			ClientPolicyManager cpm = new ClientPolicyManager(false);
			cpm.CreateDefaultPolicy();
			cpm.PrimaryServer = "backup1";
			cpm.Save();

			// A manager made with true refuses SetStringValue with InvalidOperationException.
			ClientPolicyManager loaded = new ClientPolicyManager(true);
			loaded.Load();
			Assert.Equal("backup1", loaded.PrimaryServer);
			// Unedited, the scheduler interval defaults to "Weekdays".
			Assert.Equal("Weekdays", loaded.GetStringValue("SchedulerInterval"));
			Assert.True(loaded.BackupEnabled);
			Assert.Throws<InvalidOperationException>(() => loaded.SetStringValue("PrimaryServer", "x"));
		}

		[Fact]
		public void ServerPolicy_DataPathEditorSuggestsAFolderOnEachFixedDrive()
		{
			ICollection suggestions = new ServerPolicyManager.FileNameConverter().GetStandardValues(null);
			// The test needs at least one fixed drive on the machine.
			Assert.NotEmpty(suggestions);
			foreach (string szPath in suggestions)
				Assert.EndsWith(@"\RS4", szPath);
		}

		[Fact]
		public void ServerPolicy_GridEditIsTrackedCommittedAndCanBeRefused()
		{
			ServerPolicyManager spm = new ServerPolicyManager(false, true);
			spm.CreateDefaultPolicy();
			PropertyTable bag = (PropertyTable)spm.GetPropertyBag();
			Assert.False(bag.HasChanged);
			Assert.Equal(2, TypeDescriptor.GetProperties(bag)["Maximum Real-Time Versions to Keep"].GetValue(bag));

			SetInGrid(bag, "Maximum Real-Time Versions to Keep", 5);
			Assert.True(bag.HasPropChanged("Maximum Real-Time Versions to Keep"));
			Assert.False(bag.HasPropChanged("Data Path"));

			// A handler that sets NoSet refuses the edit, so neither the value nor its changed
			// flag moves.
			bag.m_eventBeforePropertySet += (sender, e) => e.NoSet = true;
			SetInGrid(bag, "Data Path", @"E:\RS4");
			Assert.False(bag.HasPropChanged("Data Path"));

			// Only the accepted edit is committed. Data Path keeps its default.
			Assert.True(spm.CommitPropertyChanges());
			Assert.Equal("5", spm.GetStringValue("MaxRTVersions"));
			Assert.Equal("", spm.GetStringValue("DataPath"));
		}

		[Fact]
		public void ClientPolicy_GridEditsOfFoldersAndFiltersSurviveSaveAndLoad()
		{
			ClientPolicyManager cpm = new ClientPolicyManager(false, true);
			cpm.CreateDefaultPolicy();
			PropertyTable bag = (PropertyTable)cpm.GetPropertyBag();

			SetInGrid(bag, "Backup Interval", "Daily");

			// What the folder and global filter editors do on OK.
			WatchFolderArrayList folders = (WatchFolderArrayList)bag["Folders"];
			WatchedFolder wf = new WatchedFolder(@"C:\Data\", true);
			wf.AddFileFilter(".tmp");
			wf.SubFolderFilterOp = WatchedFolder.FilterOp.Exclude;
			wf.AddSubFolderFilter(@"*\Cache\");
			folders.Add(wf);
			// The list is changed in place, so it is marked changed by hand; the global filters
			// below are marked the same way.
			bag.SetPropChanged("Folders");
			GlobalFileFilters gff = (GlobalFileFilters)bag["Global File Filters"];
			gff.SetGlobalFileFilters(new ArrayList { ".bak" }, WatchedFolder.FilterOp.Include);
			bag.SetPropChanged("Global File Filters");

			Assert.True(cpm.CommitPropertyChanges());
			cpm.Save();

			ClientPolicyManager loaded = new ClientPolicyManager(true);
			loaded.Load();
			Assert.Equal("Daily", loaded.GetStringValue("SchedulerInterval"));
			ArrayList watches = new ArrayList();
			loaded.GetWatchedFolders(watches, false);
			WatchedFolder back = Assert.IsType<WatchedFolder>(Assert.Single(watches));
			Assert.Equal(@"C:\Data\", back.FolderOriginalCase);
			Assert.Equal(new ArrayList { ".tmp" }, back.GetFileFilters());
			Assert.Equal(WatchedFolder.FilterOp.Exclude, back.SubFolderFilterOp);
			ArrayList globals = null;
			WatchedFolder.FilterOp op = WatchedFolder.FilterOp.Exclude;
			loaded.GetGlobalFileFilters(ref globals, ref op);
			Assert.Equal(new ArrayList { ".bak" }, globals);
			Assert.Equal(WatchedFolder.FilterOp.All, op);
		}

		[Fact]
		public void ClientPolicy_WatchesDropOnlyFoldersUnderAnotherAndRepeatedOnes()
		{
			ClientPolicyManager cpm = new ClientPolicyManager(false, true);
			cpm.CreateDefaultPolicy();
			PropertyTable bag = (PropertyTable)cpm.GetPropertyBag();
			WatchFolderArrayList folders = (WatchFolderArrayList)bag["Folders"];
			// Of C:\Data, C:\Data, C:\Data2 and C:\Data\Sub, only C:\Data and C:\Data2 remain.
			// C:\Data2 stays because it is a different folder, even though its name begins with
			// C:\Data.
			foreach (string szFolder in new[] { @"C:\Data", @"C:\Data", @"C:\Data2", @"C:\Data\Sub" })
				folders.Add(new WatchedFolder(szFolder, true));
			bag.SetPropChanged("Folders");
			Assert.True(cpm.CommitPropertyChanges());

			ArrayList watches = new ArrayList();
			cpm.GetWatchedFolders(watches, false);
			Assert.Equal(new[] { @"C:\Data", @"C:\Data2" }, watches.Cast<WatchedFolder>().Select(wf => wf.FolderOriginalCase));
		}

		[Fact]
		public void WatchedFolder_FiltersIncludeAndExclude()
		{
			WatchedFolder wf = new WatchedFolder(@"C:\Data\", true);
			wf.AddFileFilter(".tmp");
			wf.SubFolderFilterOp = WatchedFolder.FilterOp.Exclude;
			wf.AddSubFolderFilter(@"*\Cache\");
			// Matching ignores case, and C:\Database is not under C:\Data\.
			Assert.True(wf.IsWatchPath(@"c:\data\a\b.doc"));
			Assert.False(wf.IsWatchPath(@"C:\Database\b.doc"));
			Assert.True(wf.IsFileTypeExcluded(@"C:\Data\x.TMP"));
			Assert.False(wf.IsExcluded(@"C:\Data\a\b.doc"));
			// The "*" in "*\Cache\" matches at any depth below the watched folder.
			Assert.True(wf.IsExcluded(@"C:\Data\a\Cache\b.doc"));
			Assert.True(wf.IsFolderExcluded(@"C:\Data\a\Cache"));

			// Only the listed sub-folders: the folders on the way to them are still scanned.
			WatchedFolder profiles = new WatchedFolder(@"C:\Documents and Settings\", true);
			profiles.AddSubFolderFilter(@"*\My Documents\");
			Assert.False(profiles.IsFolderExcluded(@"C:\Documents and Settings\bob"));
			Assert.False(profiles.IsExcluded(@"C:\Documents and Settings\bob\My Documents\a.doc"));
			Assert.True(profiles.IsExcluded(@"C:\Documents and Settings\bob\ntuser.ini"));

			// With sub-folders off, the sub-folders themselves are excluded.
			profiles.IncludeSubFolders = false;
			Assert.True(profiles.IsFolderExcluded(@"C:\Documents and Settings\bob"));
		}
	}
}

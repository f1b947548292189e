using System;
using System.IO;
using System.Collections;
using WelbeTix;
using DDSErrorLib;

namespace Monitors
{
	/// <summary>
	/// Provide a struct that tells which file was changed.
	/// </summary>
	public struct ChangedFileInfo
	{
		public string szPathname;
		public ulong ulFileSize;
	}

	public delegate void FileSystemMonitorOnChangedHandler(
		object sender,
		FileSystemEventArgs e,
		string szTruePathname);

	/// <summary>
	/// Provide an abstract base class for file system monitors.  This class 
	/// features two concrete deriving classes:  FileSystemMonitorNT and
	/// FileSystemMonitor9x.
	/// </summary>
	public abstract class FileSystemMonitor : MachineMonitor
	{
		//-------------------------------------------------------------------
		// Data members.
		//-------------------------------------------------------------------
		protected ArrayList m_alWatchedFolders = new ArrayList();

		public FileSystemMonitor()
		{
		}

		/// <summary>
		/// Always returns the NT monitor whatever the platform.
		/// </summary>
		public static FileSystemMonitor MakeFileSystemMonitor()
		{
			return new FileSystemMonitorNT();
		}

		public abstract void  Start(ClientPolicyManager localClientPolicy);
		public abstract bool Stop();
	    
		public event FileSystemMonitorOnChangedHandler FSChanged;

		protected virtual void OnFSChanged(FileSystemEventArgs e,string szTruePathname)
		{
			if (FSChanged != null)
			{
				FSChanged(this, e,szTruePathname);
			}
		}
	}

	/// <summary>
	/// Provide a type-specific NT implementation of a FileSystemMonitor.
	/// </summary>
	public class FileSystemMonitorNT : FileSystemMonitor
	{
		//-------------------------------------------------------------------
		// Data members.
		//-------------------------------------------------------------------
		private ArrayList m_ExcludedFiles = new ArrayList();
		private ArrayList m_ExcludedFolders = new ArrayList();
		private WatchedFolder.FilterOp m_globalFileFiltersOp;

		private ArrayList NTFileSystemWatchers = new ArrayList();

		private long m_lMaxFileSize = 20*1024*1024;  // 20 MB in bytes

		private bool m_bNT4;


		public FileSystemMonitorNT()
		{
			OperatingSystem os = Environment.OSVersion;
			// True for NT 4 and earlier NT versions only.
			m_bNT4 = (os.Platform == PlatformID.Win32NT ) && 
				!(os.Version.Major > 4);
		}

		public override void Start(WelbeTix.ClientPolicyManager localClientPolicy)
		{
			// load any off the registry settings.
			LoadRegistrySettings();
			CreateFileSystemWatchers(localClientPolicy);
		}

		private void LoadRegistrySettings()
		{
			Microsoft.Win32.RegistryKey keyStoreCBT = null;
			try
			{
				string szKeyName = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
				keyStoreCBT = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(szKeyName,false);
				if (keyStoreCBT != null)
				{
					object objMaxFileSize = keyStoreCBT.GetValue("RTSizeLimitMB");
					if(objMaxFileSize != null)
						m_lMaxFileSize = 1024*1024*Convert.ToInt64(objMaxFileSize);
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e.ToString());
			}
			finally
			{
				if (keyStoreCBT != null)
					keyStoreCBT.Close();
			}
		}

		public override bool Stop()
		{
			// Returns false only when removing the watchers threw.
			bool bRet = false;
			try
			{
				DeleteFileSystemWatchers();
				bRet = true;
			}
			catch{}
			return bRet;
		}

		private void CreateFileSystemWatchers(WelbeTix.ClientPolicyManager localClientPolicy)
		{
			// Make sure the ArayLists are empty.
			m_ExcludedFiles.Clear();
			m_ExcludedFolders.Clear();
			
			// Add some sensible folders to exclude. These are extra to those included in
			// the policy. We need this in case the policy did not exclude these.
			string szWinInstallPath = System.Environment.GetEnvironmentVariable("windir");
			// windir is lower-cased to match the lower-cased paths compared in ExcludedFileType.
			if (szWinInstallPath != null)
				m_ExcludedFolders.Add(szWinInstallPath.ToLower());
			m_ExcludedFolders.Add("system volume information");

			// Temp folder (usually <Documents and Settings\username\Local Settings\temp>)
			string szTempPath = Path.GetTempPath();
			// Trimmed so a blank temp path adds no empty entry, which would be a prefix of every
			// path and exclude everything.
			szTempPath = szTempPath.Trim();
			if (szTempPath.Length > 0)
				m_ExcludedFolders.Add(szTempPath.ToLower());

			// The global filters are loaded before the disable check, so exclusion data stays
			// current even when no watchers are made.
			localClientPolicy.GetGlobalFileFilters(ref m_ExcludedFiles,ref m_globalFileFiltersOp);
			localClientPolicy.GetWatchedFolders(m_alWatchedFolders,false);

			if (localClientPolicy.GetBoolValue("Watches/DisableRTMonitoring"))
			{
				Console.WriteLine("Global RT Monitoring disabled.");
				return;
			}

			// A folder whose watcher cannot be created is logged and skipped; the others are still
			// watched.
			for(int i=0;i!=m_alWatchedFolders.Count;i++)
			{
				WatchedFolder wf = (WatchedFolder)m_alWatchedFolders[i];
				if (wf != null && wf.RTMonitor)
				{
					try 
					{ 
						FileSystemWatcher FSWatcher = new FileSystemWatcher(wf.Folder);

						//   Add event handlers.
						FSWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName ;
						FSWatcher.Filter = "*.*";
						
						// The watcher is listed before events are enabled, so Stop can always turn
						// it off.
						NTFileSystemWatchers.Add(FSWatcher);

						FSWatcher.Changed += new FileSystemEventHandler(OnChanged);
						FSWatcher.Created += new FileSystemEventHandler(OnChanged);
						FSWatcher.Renamed += new RenamedEventHandler(OnRenamed);
						
						FSWatcher.IncludeSubdirectories = wf.IncludeSubFolders;
						FSWatcher.EnableRaisingEvents = true;
					}
					catch(Exception e)
					{
						Console.WriteLine("Execption creating file system watcher: " + e.Message);
					}
				}
			}
		}

		private void EnumAllDrives(ref ArrayList dirsToWatch)
		{
			string[] szDrives=System.IO.Directory.GetLogicalDrives();
			foreach(string szDrive in szDrives)
			{
				// Only fixed disks are listed; removable, network and optical drives are skipped.
				if (Win32.GetDriveType(szDrive) == Win32.DRIVE_FIXED)
				{
					dirsToWatch.Add(szDrive);
				}
			}
		}
 
		public void OnChanged(object source,FileSystemEventArgs e)
		{
			// The raw FullPath is passed on; filtering and case correction happen only when a
			// subscriber calls IsFileTypeAcceptable.
			OnFSChanged(e,e.FullPath);
		}

		public bool IsFileTypeAcceptable(string szPathname,out string szCorrectPathname)
		{
			szCorrectPathname = null;
			// Any path containing "~" is rejected, which covers the temporary names many editors
			// use.
			if (!ExcludedFileType(szPathname) && szPathname.IndexOf("~")==-1)
			{
				// Return true - don't exclude.
				szCorrectPathname = GetTruePathnameWithCase(szPathname);
				return true;
			}
			return false;
		}

		public void OnRenamed(object source,RenamedEventArgs e)
		{
			OnFSChanged(e,e.FullPath);
		}

		private string GetRealCase(System.IO.DirectoryInfo dir, string prefix, string relativePath)
		{
			// Splits off the first path component; restPath is null when this is the last one,
			// which ends the recursion.
			int sep = relativePath.IndexOf("\\");
			string currPath = (sep < 0) ? relativePath : relativePath.Substring(0, sep);
			var restPath = (sep < 0) ? null : relativePath.Substring(sep + 1);
			string realPath = null;

			// File.Exists and Directory.Exists ignore case, so they confirm the component exists
			// before the directory listing is scanned for its stored spelling.
			if (System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, currPath)))
			{
				foreach (var fi in dir.GetFiles())
				{
					if (string.Compare(fi.Name, currPath, StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						realPath = ((string.IsNullOrEmpty(prefix) ? "" : prefix + "\\") + fi.Name);
						break;
					}
				}
			}
			else if (System.IO.Directory.Exists(System.IO.Path.Combine(dir.FullName, currPath)))
			{
				foreach (var di in dir.GetDirectories())
				{
					if (string.Compare(di.Name, currPath, StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						// The prefix carries the correctly cased components so far, e.g. "program
						// files\app\x.txt" under C:\ gives "Program Files\App\x.txt".
						realPath = (restPath == null) ? ((string.IsNullOrEmpty(prefix) ? "" : prefix + "\\") + di.Name) : GetRealCase(di, ((string.IsNullOrEmpty(prefix) ? "" : prefix + "\\") + di.Name), restPath);
						break;
					}
				}
			}

			// Null when a component no longer exists, so the caller then appends nothing after the
			// root.
			return realPath;
		}
		
		private string GetRealPath(System.IO.DirectoryInfo dir, string relativePath)
		{
			return GetRealCase(dir, "", relativePath);
		}

		private string GetRealPath(string root, string relativePath)
		{
			return GetRealPath(new DirectoryInfo(root), relativePath);
		}

		private string GetTruePathnameWithCase(string szPathname)
		{
			// This will fix a problem with 9.3 Termcap pathnames with drive letters in lowercase and also 
			// any other type of unclosed pathname case problem.
			try
			{
				// Get the root and relative path.
				string szRootPath = Path.GetPathRoot(szPathname);
				string szPathRelative = szPathname.Substring(szRootPath.Length);
				string szSubPath = GetRealPath(szRootPath, szPathRelative);
				// The root is upper-cased only as text; a lower-case drive letter becomes "C:\".
				szPathname = szRootPath.ToUpper() + szSubPath;
			}
			catch(Exception e)
			{
				LBLogger l = new LBLogger("FileSystemMonitor");
				l.LogException(e);
			}
			// On any exception the pathname is returned unchanged.
			return szPathname;
		}

		private bool IsFileTypeExcludedGlobally(string szFilename)
		{
			bool bResult = false;
			
			// The extension is taken from the last dot and lower-cased, so entries in
			// m_ExcludedFiles must be lower-case and include the dot.
			int len=szFilename.LastIndexOf(".");
			// A name with no dot is never excluded here, whatever the filter mode.
			if (len != -1)
			{
				// Is the filetype on the list?
				bool bFileFound = false;
				string szExtension = szFilename.Substring(len).ToLower();

				for(int i=0;i!=m_ExcludedFiles.Count;i++)
				{
					if (szExtension == m_ExcludedFiles[i].ToString())
					{
						bFileFound = true;
						break;
					}
				}

				if (bFileFound)
				{
					// If the m_globalFileFiltersOp is an xor when that means they
					// are legal files (everything else is excluded).
					if (m_globalFileFiltersOp == WelbeTix.WatchedFolder.FilterOp.FilterOp_XOR)
					{
						bResult = true;
					}
					else
					{
						bResult = false;
					}
				}
				else
				{
					// If an XOR then everything else is excluded.
					if (m_globalFileFiltersOp == WelbeTix.WatchedFolder.FilterOp.FilterOp_XOR)
					{
						bResult = false;
					}
					else 
					{
						bResult = true;
					}
				}
			}
			return bResult;
		}

		private bool ExcludedFileType(string szFilename)
		{
			// First Iteration:  Simply check the extenions in config file and 
			// item attributes of the file.
			bool bResult = false;
			
			// FileInfo.Length may throw an exception under NT4, so catch it and
			// return true in that case.
			try
			{
				// catch a race condition on the length
				FileInfo fs = new FileInfo(szFilename);
				FileAttributes fa = fs.Attributes;

				// m_lMaxFileSize is in bytes; the default 20 MB is 20971520.
				if (((fa & FileAttributes.Directory) == FileAttributes.Directory) ||
					((fa & FileAttributes.Offline) == FileAttributes.Offline) ||
					((fa & FileAttributes.Temporary) == FileAttributes.Temporary) ||
					fs.Length > m_lMaxFileSize)
				{
					bResult = true;
				}
			
				if(!bResult)
				{
					// Call the logic that determines if the file type was filtered out globally.
					bResult = IsFileTypeExcludedGlobally(szFilename);

					if (!bResult)
					{
						string szLowerFilename = szFilename.ToLower();
						for(int i=0;i!=m_ExcludedFolders.Count;i++)
						{
							// A prefix match against lower-cased paths, so "system volume
							// information" only matches if a path starts with that text, not when
							// it occurs after a drive root.
							if (szLowerFilename.IndexOf(m_ExcludedFolders[i].ToString()) == 0)
							{
								bResult = true;
								break;
							}
						}
					}
				
					if (!bResult)
					{
						// If not, then see if the watches managed it, i.e. do they filter files.
						for(int j=0;j!=m_alWatchedFolders.Count;j++)
						{
							WatchedFolder wf = (WatchedFolder)m_alWatchedFolders[j];
							if (wf.IsWatchPath(szFilename))
							{
								// Determine if we are supposed to handle this type of file.
								bResult = wf.IsExcluded(szFilename);
								break;
							}
						}
					}
				}
			}
			catch
			{
				bResult = true;
			}
			return bResult;
		}

		//---------------------------------------------------------------
		// Delete file system watchers
		//---------------------------------------------------------------
		private void DeleteFileSystemWatchers()
		{
			for(int i=0;i!=NTFileSystemWatchers.Count;i++)
			{
				((FileSystemWatcher)NTFileSystemWatchers[i]).EnableRaisingEvents = false;
			}
			NTFileSystemWatchers.RemoveRange(0,NTFileSystemWatchers.Count);
		}

	}

	/// <summary>
	/// Provide a type-specific Win9x implementation of a FileSystemMonitor.
	/// </summary>
	public class FileSystemMonitor9x : FileSystemMonitor
	{
		public FileSystemMonitor9x()
		{
		}

		public override void Start(ClientPolicyManager localClientPolicy)
		{
			// Start always throws for this type; MakeFileSystemMonitor only ever creates the NT
			// monitor.
			throw new FormatException("9x file monitor not implemented.");
		}

		public override bool Stop()
		{
			bool bRet = false;
		return bRet;
		}
	}
}

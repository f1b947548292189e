using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace WelbeTix
{
	/// <summary>
	/// One folder of the client policy's backup list, with its own options and filters.
	/// Sub-folder filters are paths relative to the folder, with a trailing backslash ("Sub\"), or
	/// wild-card paths where '*' stands for any part of a path ("*\My Documents\"). File filters are
	/// lower-case extensions with a leading dot (".tmp").
	/// </summary>
	public class WatchedFolder
	{
		/// <summary>
		/// Include keeps only what the filters list, Exclude drops what they list. The global file
		/// filters are also read as Any (a listed type is excluded, the same as Exclude), All
		/// (every type but the listed ones is excluded, the same as Include) and FilterOp_XOR (a
		/// listed type is excluded, the same as Exclude).
		/// </summary>
		public enum FilterOp
		{
			Include,
			Exclude,
			Any = Exclude,
			All = Include,
			FilterOp_XOR = Exclude
		}

		private string m_szFolder = "";
		private bool m_bEditMode = false;
		private bool m_bRTMonitor = false;
		private bool m_bIncludeSubFolders = true;
		private FilterOp m_fileFilterOp = FilterOp.Exclude;
		// Sub-folder filters start as Include, so the default filters of a profile folder limit
		// its backup to the folders they name.
		private FilterOp m_subFolderFilterOp = FilterOp.Include;
		private ArrayList m_alFileFilters = new ArrayList();
		private ArrayList m_alSubFolderFilters = new ArrayList();

		public WatchedFolder()
		{
		}

		public WatchedFolder(string szFolder, bool bIncludeSubFolders)
		{
			m_szFolder = szFolder;
			m_bIncludeSubFolders = bIncludeSubFolders;
		}

		/// <summary>
		/// Set when the folder is read for editing rather than for a backup.
		/// </summary>
		public bool EditMode
		{
			get { return m_bEditMode; }
			set { m_bEditMode = value; }
		}

		/// <summary>
		/// The path as it was typed; the filter tests ignore case.
		/// </summary>
		public string Folder
		{
			get { return m_szFolder; }
			set { m_szFolder = value; }
		}

		public string FolderOriginalCase
		{
			get { return m_szFolder; }
		}

		/// <summary>
		/// A named shell folder such as "My Documents" rather than a drive or network path.
		/// </summary>
		public bool SpecialFolder
		{
			get { return m_szFolder.IndexOf(':') == -1 && !m_szFolder.StartsWith("\\\\"); }
		}

		public bool RTMonitor
		{
			get { return m_bRTMonitor; }
			set { m_bRTMonitor = value; }
		}

		public bool IncludeSubFolders
		{
			get { return m_bIncludeSubFolders; }
			set { m_bIncludeSubFolders = value; }
		}

		public FilterOp FileFilterOp
		{
			get { return m_fileFilterOp; }
			set { m_fileFilterOp = value; }
		}

		public FilterOp SubFolderFilterOp
		{
			get { return m_subFolderFilterOp; }
			set { m_subFolderFilterOp = value; }
		}

		public ArrayList GetFileFilters()
		{
			return (ArrayList)m_alFileFilters.Clone();
		}

		public ArrayList GetSubFolderFilters()
		{
			return (ArrayList)m_alSubFolderFilters.Clone();
		}

		/// <summary>
		/// Returns false, and adds nothing, when the filter is already listed (in any case).
		/// </summary>
		public bool AddFileFilter(string szExt)
		{
			return AddFilter(m_alFileFilters, szExt);
		}

		public bool AddSubFolderFilter(string szPath)
		{
			return AddFilter(m_alSubFolderFilters, szPath);
		}

		public void RemoveFileFilter(string szExt)
		{
			RemoveFilter(m_alFileFilters, szExt);
		}

		public void RemoveSubFolderFilter(string szPath)
		{
			RemoveFilter(m_alSubFolderFilters, szPath);
		}

		private static bool AddFilter(ArrayList al, string szFilter)
		{
			if (IndexOfFilter(al, szFilter) != -1)
				return false;
			al.Add(szFilter);
			return true;
		}

		private static void RemoveFilter(ArrayList al, string szFilter)
		{
			int i = IndexOfFilter(al, szFilter);
			if (i != -1)
				al.RemoveAt(i);
		}

		private static int IndexOfFilter(ArrayList al, string szFilter)
		{
			for (int i = 0; i != al.Count; i++)
			{
				if (String.Compare((string)al[i], szFilter, true) == 0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The folder in lower case with a trailing backslash.
		/// </summary>
		private string Root
		{
			get
			{
				string szRoot = m_szFolder.ToLower();
				return szRoot.EndsWith("\\") ? szRoot : szRoot + "\\";
			}
		}

		/// <summary>
		/// True when the path lies in this folder or below it.
		/// </summary>
		public bool IsWatchPath(string szPathname)
		{
			string szPath = szPathname.ToLower();
			return szPath.StartsWith(Root) || szPath + "\\" == Root;
		}

		/// <summary>
		/// True when the file's type is filtered out by this folder's file filters. With no file
		/// filters nothing is excluded.
		/// </summary>
		public bool IsFileTypeExcluded(string szPathname)
		{
			if (m_alFileFilters.Count == 0)
				return false;

			string szName = szPathname.Substring(szPathname.LastIndexOf('\\') + 1);
			int iPos = szName.LastIndexOf('.');
			bool bListed = iPos != -1 && IndexOfFilter(m_alFileFilters, szName.Substring(iPos)) != -1;

			return (m_fileFilterOp == FilterOp.Exclude) ? bListed : !bListed;
		}

		/// <summary>
		/// True when a folder met while scanning this watched folder is not to be backed up. Under
		/// Include a folder on the way to a listed folder is kept, so the scan can reach it.
		/// </summary>
		public bool IsFolderExcluded(string szPathname)
		{
			return IsSubFolderExcluded(szPathname.EndsWith("\\") ? szPathname : szPathname + "\\", true);
		}

		/// <summary>
		/// True when the file is not to be backed up: its type or the folder that holds it is
		/// filtered out.
		/// </summary>
		public bool IsExcluded(string szPathname)
		{
			if (IsFileTypeExcluded(szPathname))
				return true;

			return IsSubFolderExcluded(szPathname.Substring(0, szPathname.LastIndexOf('\\') + 1), false);
		}

		/// <summary>
		/// szFolder ends with a backslash. The watched folder itself and paths outside it are not
		/// excluded here.
		/// </summary>
		private bool IsSubFolderExcluded(string szFolder, bool bKeepPathToListed)
		{
			string szRoot = Root;
			string szPath = szFolder.ToLower();
			if (!szPath.StartsWith(szRoot))
				return false;

			string szRelative = szPath.Substring(szRoot.Length);
			if (szRelative.Length == 0)
			{
				// Files right in the folder: under Include only the listed sub-folders are kept.
				return !bKeepPathToListed && m_alSubFolderFilters.Count != 0 && m_subFolderFilterOp == FilterOp.Include;
			}

			if (!m_bIncludeSubFolders)
				return true;
			if (m_alSubFolderFilters.Count == 0)
				return false;

			bool bListed = false;
			bool bOnPathToListed = false;
			foreach (string szFilter in m_alSubFolderFilters)
			{
				string szLowerFilter = szFilter.ToLower();
				if (!szLowerFilter.EndsWith("\\"))
					szLowerFilter += "\\";
				// The picker gives paths relative to the folder; a typed full path is made so too.
				if (szLowerFilter.StartsWith(szRoot))
					szLowerFilter = szLowerFilter.Substring(szRoot.Length);

				// '*' stands for any text; the filter names the folder and everything below it.
				string szPattern = "^" + Regex.Escape(szLowerFilter).Replace("\\*", ".*");
				if (Regex.IsMatch(szRelative, szPattern))
					bListed = true;

				string szFixedPart = szLowerFilter.Split('*')[0];
				if (szFixedPart.StartsWith(szRelative) || (szLowerFilter.IndexOf('*') != -1 && szRelative.StartsWith(szFixedPart)))
					bOnPathToListed = true;
			}

			if (m_subFolderFilterOp == FilterOp.Exclude)
				return bListed;

			return !bListed && !(bKeepPathToListed && bOnPathToListed);
		}
	}
}

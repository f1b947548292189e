using System;
using System.Collections;

namespace WelbeTix
{
	/// <summary>
	/// The client policy's global file type filters as one property grid value.
	/// </summary>
	public class GlobalFileFilters
	{
		public bool m_bReadOnly;
		public bool m_bVarious;

		private ArrayList m_alFilters = new ArrayList();
		private WatchedFolder.FilterOp m_filterOp = WatchedFolder.FilterOp.Exclude;

		public GlobalFileFilters()
		{
		}

		/// <summary>
		/// Read-only shows empty text and takes precedence over Various; otherwise e.g. "2 File
		/// Filters Defined".
		/// </summary>
		public override string ToString()
		{
			if (m_bReadOnly)
				return "";

			if (m_bVarious)
				return "Various";

			return m_alFilters.Count + " File Filters Defined";
		}

		/// <summary>
		/// Both accessors copy the list, so callers never share it.
		/// </summary>
		public void SetGlobalFileFilters(ArrayList alFilters, WatchedFolder.FilterOp filterOp)
		{
			m_alFilters = (ArrayList)alFilters.Clone();
			m_filterOp = filterOp;
		}

		public void GetGlobalFileFilters(out ArrayList alFilters, out WatchedFolder.FilterOp filterOp)
		{
			alFilters = (ArrayList)m_alFilters.Clone();
			filterOp = m_filterOp;
		}
	}
}

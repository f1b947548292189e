/*
 * A Telerik list view data item that shows column texts and an image, and carries a folder entry.
 */
using System.Windows.Forms;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;

namespace SysaRia
{
	public class DDSListViewItemx : ListViewDataItem
	{
		public BaseFolderEntry m_bfe;

		// Constructor
		public DDSListViewItemx (string[] szSubItems, BaseFolderEntry bfe, int iImageIndex) : base(szSubItems[0], szSubItems)
		{
			ImageIndex = iImageIndex;
            m_bfe = bfe;
		}

		/// <summary>
		/// Text-only constructor; m_bfe stays null.
		/// </summary>
		public DDSListViewItemx (string szText) : base(szText)
		{
		}
    }
}

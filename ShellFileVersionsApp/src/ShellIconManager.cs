using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ShellFileVersionsApp
{
	#region Structures	
	/// <summary>
	/// Field layout and fixed string sizes must match the native SHFILEINFO, or SHGetFileInfo
	/// writes past or misplaces fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SHFILEINFO
	{
		public IntPtr hIcon;
		/// <summary>
		/// A 32-bit int on every platform, matching the native field.
		/// </summary>
		public int iIcon;
		public uint dwAttributes;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
		public string szDisplayName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
		public string szTypeName;
	};
	#endregion
	
	#region Procedure Fcns
	internal class Win32
	{
		public const uint SHGFI_ICON =				0x100;	 // get icon 
		public const uint SHGFI_LARGEICON =		0x0;     // get large icon 
		public const uint SHGFI_SMALLICON =		0x1;     // get small icon 
		public const uint SHGFI_SHELLICONSIZE =				0x4;    // get shell size icon 
		public const uint SHGFI_DISPLAYNAME =	0x000000200;   // get display name 
		public const uint SHGFI_USEFILEATTRIBUTES =	0x000000010;    // use passed dwFileAttribute
		public const uint SHGFI_TYPENAME =				0x000000400;    // get type name 
		public const uint FILE_ATTRIBUTE_NORMAL =	0x00000080;

		public const int SW_HIDE = 0;
		public const int SW_MAXIMIZE = 3;
		public const int SW_MINIMIZE = 6;
		public const int SW_NORMAL = 1;
		public const int SW_RESTORE = 9;
		public const int SW_SHOW = 5;
		public const int SW_SHOWDEFAULT = 10;
		public const int SW_SHOWMAXIMIZED = 3;
		public const int SW_SHOWMINIMIZED = 2;
		public const int SW_SHOWMINNOACTIVE = 7;
		public const int SW_SHOWNA = 8;
		public const int SW_SHOWNOACTIVATE = 4;
		public const int SW_SHOWNORMAL = 1;

		[DllImport("shell32.dll", EntryPoint="SHGetFileInfo")]
		public static extern IntPtr SHGetFileInfo ( string pszPath ,           
											 uint dwFileAttributes ,
											 ref SHFILEINFO psfi ,
											 uint cbSizeFileInfo , 
											 uint uFlags ) ;

		[DllImport("shell32.dll", EntryPoint="ShellExecute")]
		public static extern IntPtr ShellExecute( IntPtr hwnd, 
			               string szOperation, string szFile,
						   string szParameters, string szDir, int nShowCmd);

		[DllImport("user32.dll", EntryPoint="DestroyIcon")]
		public static extern bool DestroyIcon( IntPtr icon );

	}
	#endregion

	#region Class ShellIconManager
	public class ShellIconManager
	{
		/// <summary>
		/// This single buffer is reused by every call, so the methods are not reentrant.
		/// </summary>
		private SHFILEINFO		m_shinfo = new SHFILEINFO();

		#region SHELL_ICON_INFO
		struct SHELL_ICON
		{
			public string	szExt;
			public int		iImageListIndex;
			public string	szDisplayName;
			public string	szTypeName;
		}
		#endregion

		ArrayList	m_iconArray = new ArrayList();
		
		public ShellIconManager()
		{
		}

		#region GetIcon
		/// <summary>
		/// Large icons come from the real file path, so that file must exist. Small icons are
		/// looked up from the extension alone. Returns null when the lookup fails.
		/// </summary>
		public Icon GetFileIcon(string szFilename, bool bLarge )
		{
			//	If bLarge gets specific file icon
			Icon icon;
			
			//Get large icon for file
			if ( bLarge )
			{
				//Get icon for file itself
				IntPtr ptr = Win32.SHGetFileInfo( szFilename, 
					0, 
					ref m_shinfo,
					(uint)Marshal.SizeOf( m_shinfo ),
					Win32.SHGFI_ICON | Win32.SHGFI_LARGEICON);

				if ( ptr != IntPtr.Zero )
				{
					// Clone copies the icon so the native handle can be destroyed right after.
					icon = (Icon)System.Drawing.Icon.FromHandle(m_shinfo.hIcon).Clone();
				
					Win32.DestroyIcon(m_shinfo.hIcon);		// Cleanup
				}
				else
					icon = null;
			}
			else	// Get small icon for file
			{
				int iPos = szFilename.LastIndexOf(".");
				string szShellFilename;
				IntPtr ptr;
				if ( iPos != -1 )
				{
					// The extension is passed with its dot, for example ".txt".
					// AddIcon passes ".txt".
					szShellFilename = szFilename.Substring( iPos );
					
					// Get icon based on pathname extension
					ptr = Win32.SHGetFileInfo( szShellFilename, 
						(uint)Win32.FILE_ATTRIBUTE_NORMAL, 
						ref m_shinfo,
						(uint)Marshal.SizeOf( m_shinfo ),
						(Win32.SHGFI_ICON | Win32.SHGFI_DISPLAYNAME | Win32.SHGFI_SMALLICON  | Win32.SHGFI_USEFILEATTRIBUTES));
					
					// With USEFILEATTRIBUTES the file need not exist; zero means the lookup
					// failed.
					if ( ptr != IntPtr.Zero )
					{
						icon = (Icon)System.Drawing.Icon.FromHandle(m_shinfo.hIcon).Clone();
						Win32.DestroyIcon(m_shinfo.hIcon);
					}
					else
						icon = null;
				}
				else
				{
					//Get icon for file itself
					ptr = Win32.SHGetFileInfo( szFilename, 
						0, 
						ref m_shinfo,
						(uint)Marshal.SizeOf( m_shinfo ),
						Win32.SHGFI_ICON | Win32.SHGFI_SMALLICON);

					if ( ptr != IntPtr.Zero )
					{
						icon = (Icon)System.Drawing.Icon.FromHandle(m_shinfo.hIcon).Clone();
				
						Win32.DestroyIcon(m_shinfo.hIcon);		// Cleanup
					}
					else
						icon = null;
				}
			}
			return icon;
		}
		#endregion

		#region GetIconImageListIndex
		//Return ImageListIndex for icon associated with szExt or
		//-1 if none recorded
		public int GetExistingIconIndex( string szExt )
		{
			//	Get lowercase version - we can't subsequently rely on extension case
			string szLowercaseExt = szExt.ToLower();

			foreach ( SHELL_ICON item in m_iconArray )
			{
				if ( item.szExt == szLowercaseExt )
					return item.iImageListIndex;
			}
			return -1;
		}
		#endregion

		#region GetIconForThisFile
		/// <summary>
		/// Cache-only lookup: true with the cached index and type name, false if the extension was
		/// never added. Names without a dot use the "" key, which AddIcon never stores.
		/// </summary>
		public bool GetIconForThisFile( string szFilename, ref int iImageListIndex, out string szTypeName )
		{
			szTypeName = "";

			//Check to see if we've already got an icon for this file type
			string szExt = "";
			int iPos = szFilename.LastIndexOf(".");
			if ( iPos != -1 )
				szExt = szFilename.Substring( iPos ).ToLower();

			foreach ( SHELL_ICON item in m_iconArray )
			{
				if ( item.szExt == szExt )
				{
					iImageListIndex = item.iImageListIndex;
					szTypeName = item.szTypeName;
					return true;
				}
			}	
			return false;
		}
		#endregion

		#region AddIcon
		//Add entry for this file type - szFilename exists so we know Win32 will return an icon and IconIndex.
		public bool AddIcon( string szFilename, ImageList imageList, ref int iImageListIndex, out string szTypeName )
		{
			bool	bResult = true;

			//Default return value
			szTypeName = "";

			//STEP 0
			//Get Extension	
			string szExt;
			int iPos = szFilename.LastIndexOf(".");
			if ( iPos != -1 )
				szExt = szFilename.Substring( iPos ).ToLower();
			else
				szExt = "unknownextension";

			// Check to see if we already have an icon for this file type
			// Get associated icon for pathname extension and copy it into a new imagelist
			if ( (iImageListIndex = GetExistingIconIndex(szExt)) == -1 )
			{
				//Not Previously found so Get associated icon for pathname extension and copy it into a new imagelist
				IntPtr ptr = Win32.SHGetFileInfo( szExt, 
					(uint)Win32.FILE_ATTRIBUTE_NORMAL, 
					ref m_shinfo,
					(uint)Marshal.SizeOf( m_shinfo ),
					(Win32.SHGFI_SMALLICON | Win32.SHGFI_SHELLICONSIZE | Win32.SHGFI_DISPLAYNAME | Win32.SHGFI_TYPENAME | Win32.SHGFI_USEFILEATTRIBUTES | Win32.SHGFI_ICON));

				if ( ptr != IntPtr.Zero )
				{	//	Succeeded
				
					#region Add new entry for this file type
					//Record where in the imagelist this new icon will be pasted.
					iImageListIndex = imageList.Images.Count;

					Icon icon = (Icon)System.Drawing.Icon.FromHandle(m_shinfo.hIcon).Clone();
					
					Win32.DestroyIcon(m_shinfo.hIcon);		// Cleanup
					
					SHELL_ICON shell_icon;
					shell_icon.szExt = szExt;
					shell_icon.szDisplayName = m_shinfo.szDisplayName;
					shell_icon.szTypeName = m_shinfo.szTypeName;
					shell_icon.iImageListIndex = iImageListIndex;

					m_iconArray.Add( shell_icon );
					#endregion

					//add the icon to our imagelist
					imageList.Images.Add( icon );

					//Set Return values
					szTypeName = shell_icon.szTypeName;
					bResult = true;
				}
				else
				{	//Failed
					// A failed lookup still reports true and uses image index 0 without caching,
					// so the shell is queried again next time.
					bResult = true;
					iImageListIndex = 0;
				}
			}
			return bResult;
		}
		#endregion

		#region ExecuteAutoFile
		public void DoShellExecute( IntPtr hwnd, string szPathname )
		{
			Win32.ShellExecute( hwnd, "open", szPathname, "", "", (int)Win32.SW_SHOWNORMAL); 
		}
		#endregion
	}
	#endregion

}

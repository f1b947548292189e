/*
 * Wraps shell32 and user32 calls to fetch Windows shell icons for files and to open files with
 * their associated program. GetFileIcon returns a standalone Icon, while AddIcon caches one small
 * icon per lowercase extension, appending it to a caller's ImageList and recording its index so
 * later calls can reuse it through GetExistingIconIndex or GetIconForThisFile. Every lookup fills
 * the one shared m_shinfo struct, and each native icon handle is copied into a managed Icon and
 * then destroyed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ValneTro
{ 
    /// <summary>
    /// Used by ShellIconManager GetFileIcon() 
    /// </summary>
    internal class Win32
    {
        /// <summary>
        /// With SHGFI_USEFILEATTRIBUTES the path need not exist, so a bare extension such as ".txt"
        /// is enough to get that type's icon; a zero return means the call failed.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ShellExecute(
                                                    IntPtr hwnd,
                                                    string szOperation,
                                                    string szFile,
                                                    string szParameters,
                                                    string szDir,
                                                    int nShowCmd);

        /// <summary>
        /// Frees a native icon handle from SHGetFileInfo once a managed copy has been taken.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool DestroyIcon(IntPtr icon);

        public const uint SHGFI_ICON = 0x100;			        // get icon

        public const uint SHGFI_LARGEICON = 0x0;		        // get large icon
        public const uint SHGFI_SMALLICON = 0x1;			    // get small icon
        public const uint SHGFI_SHELLICONSIZE = 0x4;		    // get shell size icon
        public const uint SHGFI_DISPLAYNAME = 0x200;            // get display name
        public const uint SHGFI_USEFILEATTRIBUTES = 0x10;       // use passed dwFileAttribute

        public const uint FILE_ATTRIBUTE_NORMAL = 0x80;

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
    }

    public class ShellIconManager
    {
        /// <summary>
        /// Cache entry: a lowercase extension key, the position of its icon in the ImageList, and
        /// the shell's display name text.
        /// </summary>
        private struct SHELL_ICON
        {
            public string szExt;
            public int    iImageListIndex;
            public string szDisplayName;
        }
        
        /// <summary>
        /// Reused output buffer for every SHGetFileInfo call, so its hIcon and szDisplayName hold
        /// only the latest result.
        /// </summary>
        private SHFILEINFO m_shinfo = new SHFILEINFO();
        /// <summary>
        /// Holds SHELL_ICON entries added by AddIcon; searched linearly.
        /// </summary>
        private ArrayList  m_iconArray = new ArrayList();

        public ShellIconManager()
        {
        }

        /// <summary>
        /// Get the shell icon for any file
        /// </summary>
        public Icon GetFileIcon(string szFilename, bool bLarge)
        {
            Icon icon;

            if (bLarge)
            {
                // Large icons are looked up by the full name, with the normal-file attribute so
                // the file need not exist.
                IntPtr hImageL = Win32.SHGetFileInfo(szFilename,
                                            Win32.FILE_ATTRIBUTE_NORMAL,
                                            ref m_shinfo,
                                            (uint)Marshal.SizeOf(m_shinfo),
                                            Win32.SHGFI_ICON |
                                                Win32.SHGFI_LARGEICON | 
                                                Win32.SHGFI_USEFILEATTRIBUTES);

                if (hImageL != IntPtr.Zero)
                {
                    // Icon.FromHandle does not own the native handle, so the clone is kept and the
                    // handle destroyed; keeping the uncloned icon after DestroyIcon would leave it
                    // on a freed handle.
                    icon = (Icon)Icon.FromHandle(m_shinfo.hIcon).Clone();
                    Win32.DestroyIcon(m_shinfo.hIcon);		// Cleanup
                }
                else
                {
                    icon = null;
                }
            }
            else
            {
                // get the file extension
                int i = szFilename.LastIndexOf(".");
                // Small icons with an extension are looked up by the extension alone, e.g.
                // "report.pdf" becomes ".pdf"; LastIndexOf takes the final dot, so "a.tar.gz"
                // gives ".gz".
                if (i != -1)
                {
                    string szExt = szFilename.Substring(i);
                    
                    IntPtr hImageL = Win32.SHGetFileInfo(szExt,
                                                Win32.FILE_ATTRIBUTE_NORMAL,
                                                ref m_shinfo,
                                                (uint)Marshal.SizeOf(m_shinfo),
                                                Win32.SHGFI_ICON |
                                                Win32.SHGFI_SMALLICON | 
                                                Win32.SHGFI_DISPLAYNAME |
                                                Win32.SHGFI_USEFILEATTRIBUTES);

                    if (hImageL != IntPtr.Zero)
                    {
                        icon = (Icon)Icon.FromHandle(m_shinfo.hIcon).Clone();
                        Win32.DestroyIcon(m_shinfo.hIcon);		// Cleanup
                    }
                    else
                    {
                        icon = null;
                    }
                }
                else
                {
                    // Without a dot, the name is passed with no attribute flag, so the shell reads
                    // the actual file or folder at that path.
                    IntPtr hImageL = Win32.SHGetFileInfo(szFilename,
                                                0,
                                                ref m_shinfo,
                                                (uint)Marshal.SizeOf(m_shinfo),
                                                Win32.SHGFI_ICON |
                                                Win32.SHGFI_SMALLICON); 

                    if (hImageL != IntPtr.Zero)
                    {
                        icon = (Icon)Icon.FromHandle(m_shinfo.hIcon).Clone();
                        Win32.DestroyIcon(m_shinfo.hIcon);		// Cleanup
                    }
                    else
                    {
                        icon = null;
                    }
                }
            }

            return icon;
        }

        // Return -1 if the icon doesn't exist in the list
        public int GetExistingIconIndex(string szExt)
        {
            // Keys are stored lowercase by AddIcon, so the query is lowered to match regardless of
            // case; the first matching entry wins.
            string szLowerExt = szExt.ToLower();

            foreach (SHELL_ICON icon in m_iconArray)
            {
                if (icon.szExt == szLowerExt)
                {
                    return icon.iImageListIndex;
                }
            }

            return -1;
        }

        public bool GetIconForThisFile(string szFilename, ref int iImageListIndex)
        {
            // get the file extension
            string szExt = "";
            // Uses the same last-dot rule as AddIcon, but a name with no dot is looked up as an
            // empty string.
            int i = szFilename.LastIndexOf(".");
            if (i != -1)
            {
                szExt = szFilename.Substring(i).ToLower();
            }
            
            foreach (SHELL_ICON icon in m_iconArray)
            {
                if (icon.szExt == szExt)
                {
                    // The ref parameter is filled only on a hit; on a miss it keeps whatever the
                    // caller passed.
                    iImageListIndex = icon.iImageListIndex;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds an icon to the list and returns an index to access it from
        /// an image list.
        /// </summary>
        public bool AddIcon(string szFilename, ImageList imageList, ref int iImageListIndex)
        {
            bool bRes = true;

            // get the file extension
            int i = szFilename.LastIndexOf(".");
            string szExt;
            if (i != -1)
            {
                szExt = szFilename.Substring(i);
            }
            else
            {
                // Names without a dot share this one key, so they all map to a single cached icon.
                szExt = "unknownextension";
            }

            // A cache hit returns the stored index at once and skips the shell call and the
            // ImageList.
            iImageListIndex = GetExistingIconIndex(szExt);
            if (iImageListIndex == -1)
            {
                IntPtr hImageL = Win32.SHGetFileInfo(szExt,
                                                Win32.FILE_ATTRIBUTE_NORMAL,
                                                ref m_shinfo,
                                                (uint)Marshal.SizeOf(m_shinfo),
                                                Win32.SHGFI_ICON |
                                                Win32.SHGFI_SMALLICON | 
                                                Win32.SHGFI_SHELLICONSIZE |
                                                Win32.SHGFI_DISPLAYNAME |
                                                Win32.SHGFI_USEFILEATTRIBUTES);

                if (hImageL != IntPtr.Zero)
                {
                    // The new icon's index is the ImageList count before it is added, e.g. 3
                    // existing images give index 3.
                    iImageListIndex = imageList.Images.Count;

                    System.Drawing.Icon icon = (Icon)Icon.FromHandle(m_shinfo.hIcon).Clone();
                    Win32.DestroyIcon(m_shinfo.hIcon);		// Cleanup

                    SHELL_ICON si = new SHELL_ICON();
                    // Lowercased so ".TXT" and ".txt" share one entry.
                    si.szExt = szExt.ToLower();
                    si.szDisplayName = m_shinfo.szDisplayName;
                    si.iImageListIndex = iImageListIndex;

                    m_iconArray.Add(si);

                    // The cached index stays valid only while images in this list are appended and
                    // never removed or reordered.
                    imageList.Images.Add(icon);

                    bRes = true;
                }
                else
                {
                    bRes = true;
                    // On a failed lookup nothing is cached, the index falls back to 0, the first
                    // image in the list, and the result is still true.
                    iImageListIndex = 0;
                }
            }

            return bRes;
        }

        public void DoShellExecute(IntPtr hwnd, string szPathname)
        {
            // Opens the path with its associated program using the "open" verb, no parameters or
            // working directory, in a normal window; the return value is ignored.
            Win32.ShellExecute(hwnd, "open", szPathname, "", "", Win32.SW_NORMAL);
        }
    }
}

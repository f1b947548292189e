using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelbeTix
{
	/// <summary>
	/// Signature of the picker's selection event; it carries no data, so listeners read Path or
	/// FileName from the picker after it fires.
	/// </summary>
	public delegate void SelChangedEventHandler(object sender, System.EventArgs e);

	/// <summary>
	/// Sumary description for FolderDirectoryPicker.
	/// </summary>
	public class FolderDirectoryPicker : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TreeView FolderPickerTreeView;
		private System.Windows.Forms.ImageList FolderPickerImageList;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

    /// <summary>
    /// Raised from AfterSelect after any lazy load of the selected node, so Path already reflects
    /// the new selection when handlers run.
    /// </summary>
    public event SelChangedEventHandler m_eventSelChanged;

    /// <summary>
    /// Empty means the tree lists local drives; any other value becomes the single root node. It is
    /// read only when the tree is built in OnLoad, so set it before the control loads.
    /// </summary>
    string      m_szStartPath = "";
    string		m_strPath = "C:\\";
    string		m_strFileName = "";
    string		m_strFilter = "*.*";
    string		m_strDrive = "C:\\";

    public FolderDirectoryPicker()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      InitializeImages();
    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
    
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);   // Always call the base class first
      // The tree is built here rather than in the constructor so that a StartPath assigned after
      // construction, as FolderPickerDlg does, is used.
      InitializeTree();
    }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.components = new System.ComponentModel.Container();
      this.FolderPickerTreeView = new System.Windows.Forms.TreeView();
      this.FolderPickerImageList = new System.Windows.Forms.ImageList( this.components );
      this.SuspendLayout();
      // 
      // FolderPickerTreeView
      // 
      this.FolderPickerTreeView.BackColor = System.Drawing.Color.White;
      this.FolderPickerTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.FolderPickerTreeView.ImageIndex = -1;
      this.FolderPickerTreeView.Location = new System.Drawing.Point(0, 0);
      this.FolderPickerTreeView.Name = "FolderPickerTreeView";
      this.FolderPickerTreeView.SelectedImageIndex = -1;
      this.FolderPickerTreeView.Size = new System.Drawing.Size(328, 304);
      this.FolderPickerTreeView.TabIndex = 0;
			this.FolderPickerTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.FolderPickerTreeView_AfterSelect);
			this.FolderPickerTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.FolderPickerTreeView_BeforeExpand);
			// 
			// FolderPickerImageList
			// 
      this.FolderPickerImageList.ImageSize = new System.Drawing.Size( 16, 16 );
			this.FolderPickerImageList.TransparentColor = System.Drawing.Color.Transparent;

			this.Controls.Add(this.FolderPickerTreeView);
			this.Name = "FolderDirectoryPicker";
      this.Size = new System.Drawing.Size(328, 304);
      this.Resize += new System.EventHandler(this.FolderDirectoryPicker_Resize);
      this.ResumeLayout(false);
		}
#endregion

    private void FolderDirectoryPicker_Resize(object sender, System.EventArgs e)
    {
      FolderPickerTreeView.SetBounds(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
    }

    //************************************************************
    /// <summary>
    /// To add images from an external file you can use the "FromFile" method
    /// of an image to get the image instead of using FromStream.
    /// </summary>
    protected void InitializeImages() 
		{
      // The name must match the embedded resource's namespace-qualified name, or no image stream
      // is returned.
      System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream("WelbeTix.FolderOpen.bmp");
      System.Drawing.Bitmap image = new System.Drawing.Bitmap( stream );
      FolderPickerImageList.Images.Add( image );
      stream.Close();
      FolderPickerTreeView.ImageList = FolderPickerImageList;
      // Index 0 is the only image in the list; every node is created with image index 0.
      FolderPickerTreeView.ImageIndex = 0;
		}

    /*************************************************************************/
    /// <summary>
    /// Folder shown as the only root of the tree; when empty the local drives are shown
    /// </summary>
    public string StartPath
    {
      set 
      {  
        m_szStartPath = value;
      }
      get
      {
        return m_szStartPath;
      }
    }
    /*************************************************************************/
    /// <summary>
    /// Returns the text of a node with a trailing backslash
    /// </summary>
    /// <param name="aNode">The node whose directory is wanted</param>
    /// <exception cref="None"></exception>
    /// <returns>The directory string</returns>
    protected string BuildDirectory(TreeNode aNode)
    {
      // Example: "C:" gives "C:\", while "C:\" is returned unchanged. The text must not be empty,
      // because the last character is read at Length - 1.
      TreeNode    l_TreeNode = aNode;
      string      l_szDirectory = l_TreeNode.Text;

      if( l_TreeNode.Text[l_TreeNode.Text.Length - 1] != '\\')
      {
        l_szDirectory += "\\";
      }
      return(l_szDirectory);
    }


    /*************************************************************************/
    /// <summary>
    /// We optimise load time my only loading two levels of folders, if the user
    /// expands one of these folders then we load the next level of folders.
    /// 
    /// We achieve this by placing a dummy object into each directory node that 
    /// indicates that the real nodes have not been load, on the BeforeExpand event
    /// we test for this dummy node and load the real nodes
    /// </summary>
    /// <param name="aNode">The node that needs to be populated</param>
    /// <exception cref="None"></exception>
    /// <returns>None</returns>
    protected void PopulateNode(TreeNode aNode)
    {
      // Clearing first removes the placeholder child. If loading fails, the node is left with no
      // children and no longer shows as expandable.
      aNode.Nodes.Clear();
      this.Cursor = Cursors.WaitCursor;
      try 
      {
        // FullPath joins node texts with the tree's separator, so root "C:" and child "Windows"
        // give "C:\Windows". A bare "C:" gets a backslash, because "C:" alone refers to the
        // current directory on that drive.
        string szDirectory = aNode.FullPath;

        if( szDirectory[szDirectory.Length - 1] != '\\')
        {
          szDirectory += "\\";
        }

        // Get any directories and add the directories as nodes to the current node
        string[] subdirs = System.IO.Directory.GetDirectories(szDirectory);
        // Sorted so that child nodes appear in alphabetical order.
        Array.Sort(subdirs);
        int index = 0;

        for (int idx = 0; idx != subdirs.Length; idx++)
        {
          System.IO.FileAttributes attributes = System.IO.File.GetAttributes(subdirs[idx]);
          // A folder is skipped only when it is both Hidden and System; a folder that is only one
          // of the two is still listed.
          if((attributes & System.IO.FileAttributes.Hidden) != System.IO.FileAttributes.Hidden ||
             (attributes & System.IO.FileAttributes.System) != System.IO.FileAttributes.System )
          {
            TreeNode nodeSubDir;
            int lastBackSlash = subdirs[idx].LastIndexOf("\\");
            if (lastBackSlash != -1 || lastBackSlash != subdirs[idx].Length -1)
            {
              // Get the directory name without any path information to display
              nodeSubDir = new TreeNode(subdirs[idx].Substring(lastBackSlash + 1), 0, 0);
            }
            else
            {
              // Get the directory name as the path was not provided in the directory name
              nodeSubDir = new TreeNode(subdirs[idx], 0, 0);
            }

            //This is an empty node that is placed in the tree to force a treenode to 
            //be displayed as expandable.  When a directory node is selected the tree will
            //attempt to populate the next level of directory nodes, and in so doing removing this fake entry.
            nodeSubDir.Nodes.Add(new TreeNode("xxxnotpopulated", 0, 0));
            aNode.Nodes.Add(nodeSubDir);
            index++;
          }
        }

        // Expanding raises BeforeExpand again, but the first child is no longer the placeholder,
        // so the node is not reloaded.
        aNode.Expand();
      }
      catch
      {
        // A two-character text containing ':' is a drive root node such as "E:", built by
        // InitializeTree.
        if( aNode.Text.Length == 2 && aNode.Text.IndexOf(":")!= -1)
        {
          Telerik.WinControls.RadMessageBox.Show( this, "The device is not ready", "Warning", MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Exclamation);
        }
        else
        {
          Telerik.WinControls.RadMessageBox.Show( this, "This folder does not exist on this machine, therefore you cannot browse it.", "Warning", MessageBoxButtons.OK, Telerik.WinControls.RadMessageIcon.Exclamation);
        }
        // The failed node now has no children, so the reload condition in AfterSelect is false and
        // selecting it does not retry the load.
        this.FolderPickerTreeView.SelectedNode = aNode;
      }
      this.Cursor = Cursors.Arrow;
    }
    /*************************************************************************/
    /// <summary>
    /// Loads the folders of the selected node when needed and raises the
    /// selection changed event
    /// </summary>
    /// <returns>None</returns>
    /// <exception cref="None"></exception>
    private void FolderPickerTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      // Is it a dummy node? if so we must populate the
      // current node with the right directories and files.
      if ( e.Node == null || e.Node.Nodes == null ||
          ((e.Node.Nodes.Count <= 1 || e.Node.Nodes[0].Text == "xxxnotpopulated") &&
          e.Node.Nodes.Count != 0) )
      {
        // A reload happens only when the node has children and either has exactly one child or
        // starts with the placeholder. A node with zero children, such as an empty or failed
        // folder, is never reloaded. A folder with exactly one real subfolder also matches and is
        // reloaded on each selection.
        PopulateNode(e.Node);
      }

		// Raised after the load so that subscribers reading Path see the selected node.
		if (m_eventSelChanged != null)
			m_eventSelChanged(this,new System.EventArgs());
    }

    /*************************************************************************/
    /// <summary>
    /// Places the available drives under the root node
    /// </summary>
    /// <returns>None</returns>
    /// <exception cref="None"></exception>
    private void InitializeTree()
    {
      try
      {
        if (m_szStartPath == ("" ))
        {
          // Get the logical drives and insert them into the root node

          string[] strDrives = System.IO.Directory.GetLogicalDrives();
          foreach(string rootDirectory in strDrives)
          {
              string sdrive;
              if (rootDirectory.IndexOf("\\") != -1)
              {
                  // "C:\" becomes "C:". Drive nodes keep no trailing backslash, and PopulateNode
                  // adds it back when building the path.
                  sdrive = rootDirectory.Substring(0, rootDirectory.Length - 1);
              }
              else
              {
                  sdrive = rootDirectory;
              }
              uint drivetype = 0;
                // The root path returned by GetLogicalDrives is passed here with its trailing
                // backslash, which GetDriveType expects.
                drivetype = Win32.GetDriveType(rootDirectory);
                  // Only removable (2) and fixed (3) drives are listed; network, optical and other
                  // drive types are left out.
                  if ((drivetype == Win32.DRIVE_FIXED) || (drivetype == Win32.DRIVE_REMOVABLE))

                  {
                      if (sdrive != "A:") // remove this drive from the drop down, its virtually impossible to backup A drive.
                      {
                          TreeNode nodeDirInfo = new TreeNode(sdrive, 0, 0);
                          nodeDirInfo.Nodes.Add(new TreeNode("xxxnotpopulated", 0, 0));
                          FolderPickerTreeView.Nodes.Add(nodeDirInfo);
                      }
                  }
          }
        }
        else
        {
          // Children's FullPath values start with this text, which FolderPickerDlg relies on when
          // it strips StartPath from Path.
          TreeNode nodeDirInfo = new TreeNode(m_szStartPath, 0, 0);
          nodeDirInfo.Nodes.Add(new TreeNode("xxxnotpopulated", 0, 0));
          FolderPickerTreeView.Nodes.Add(nodeDirInfo);
        }

      }
      catch (Exception ex)
      {
        // A failure part-way through keeps the nodes already added; the error is only written to
        // the console.
        Console.WriteLine(ex.Message.ToString());
      }
    }

    public void ClearTree()
    {
	FolderPickerTreeView.Nodes.Clear();
	InitializeTree();
    }

    /*************************************************************************/
    /// <summary>
    /// Returns the full path of the selected folder
    /// </summary>
    /// <exception cref="None"></exception>
    /// <returns>None</returns>
    public string Path
    {
      get
      {
        if(FolderPickerTreeView.SelectedNode != null)
        {
          if(FolderPickerTreeView.SelectedNode.ImageIndex == 2)
          {
            m_strFileName = FolderPickerTreeView.SelectedNode.Text.
              Substring(FolderPickerTreeView.SelectedNode.Text.LastIndexOf("\\") + 1);
          }
          else
          {
            // Path keeps the last folder path it returned, so with no selection it returns that
            // value, which is initially "C:\".
            m_strPath = FolderPickerTreeView.SelectedNode.FullPath;
          }
        }
        return(m_strPath);
      }
    }
    /*************************************************************************/
    /// <summary>
    /// Returns the file name of the selected file
    /// </summary>
    /// <exception cref="None"></exception>
    /// <returns>None</returns>
    public string FileName
    {
      get
      {
        if(FolderPickerTreeView.SelectedNode != null)
        {
          if(FolderPickerTreeView.SelectedNode.ImageIndex == 2)
          {
            m_strFileName = FolderPickerTreeView.SelectedNode.FullPath;
          }
          else
          {
            m_strFileName = string.Empty;
          }
        }
        return(m_strFileName);
      }
    }
    /*************************************************************************/
    /// <summary>
    /// Files that will be displayed
    /// </summary>
    /// <exception cref="None"></exception>
    /// <returns>None</returns>
    public string Filter
    {
      get{ return(m_strFilter);}
      set{ m_strFilter = value;}
    }

    private void FolderPickerTreeView_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
    {

      // Is it a dummy node? if so we must populate the
      // current node with the right directories and files.
      if (e.Node.Nodes.Count <= 1 && e.Node.Nodes[0].Text == "xxxnotpopulated")
      {
        // Only the placeholder triggers a disk scan; once real children exist, expanding the node
        // again does not rescan.
        PopulateNode(e.Node);
      }
    }
    public string Drive
    {
        get { return m_strDrive; }
        set { m_strDrive = value; }
    }
    /*************************************************************************/
    /// <summary>
    /// Win32 Interop class
    /// </summary>
    /// <exception cref="None"></exception>
    /// <returns>None</returns>
    class Win32
    {
      /// <summary>
      /// These values match the Win32 GetDriveType return codes.
      /// </summary>
      public const uint DRIVE_REMOVABLE = 2;
      public const uint DRIVE_FIXED = 3;
      [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
      public static extern uint GetDriveType(string szRootPath);
    }
  }
}

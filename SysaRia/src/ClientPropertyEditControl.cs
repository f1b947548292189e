using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.XPath;

namespace SysaRia
{
	/// <summary>
	/// user control for 'propertyBag' editting
	/// </summary>
	/// <remarks>
	/// consumers will load this with a PropertyBag, and then use this control to edit it.
	/// </remarks>
	public class ClientPropertyEditControl : System.Windows.Forms.UserControl
	{
    private System.Windows.Forms.PropertyGrid propertyGrid1;
    private System.ComponentModel.Container components;

		public ClientPropertyEditControl()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();

		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// call this with any propertyBag to attach this control to it.
		/// </summary>
		public void SetPropertyBag(WelbeTix.PropertyBag pb)
		{
			ArrayList propList = new ArrayList();
			propList.Add(pb);

			// The bag is given the grid as its owner window before it is selected.
			pb.OwnerWindow = this.propertyGrid1;

			propertyGrid1.SelectedObject = pb;
			SelectTopGridItem();
		}

    /// <summary>
    /// Selects the first setting row so the grid opens with a row selected instead of the default
    /// selection.
    /// </summary>
    private void SelectTopGridItem() {

      GridItem parent = this.propertyGrid1.SelectedGridItem;
      // In alphabetical view the rows sit directly under one root, so the selected item's parent
      // holds them all.
      if (this.propertyGrid1.PropertySort == PropertySort.Alphabetical)
      {
        GridItem category = parent.Parent;
        foreach (object child in category.GridItems)
        {
          GridItem childSettingRow = (GridItem)child;
        }

        // Throws if the grid has no rows, so the bag must expose at least one property.
        category.GridItems[0].Select();
      }
      else
      {
        // In categorized view the selected row sits two levels below the root: the first row of
        // the first category is chosen.
        GridItem categorySet = (parent.Parent).Parent;
        foreach (GridItem category in categorySet.GridItems)
        {
          foreach (object child in category.GridItems)
          {
            GridItem childSettingRow = (GridItem)child;
          }
        }

        categorySet.GridItems[0].GridItems[0].Select();
      }
    }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.HelpBackColor = System.Drawing.Color.White;
			this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(400, 296);
			this.propertyGrid1.TabIndex = 0;
			// 
			// ClientPropertyEditControl
			// 
			this.Controls.Add(this.propertyGrid1);
			this.Name = "ClientPropertyEditControl";
			this.Size = new System.Drawing.Size(400, 296);
			this.ResumeLayout(false);

		}
		#endregion


  }

}

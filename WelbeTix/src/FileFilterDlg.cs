/*
 * A small fixed dialog that asks for one file extension. OK and Cancel close it through their
 * DialogResult values. The caller reads Ext afterwards.
 */
using System;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace WelbeTix
{
   public class FileFilterDlg : RadForm
    {
      public FileFilterDlg()
      {
         InitializeComponent();
      }

      protected override void Dispose( bool disposing )
      {
         if ( disposing )
         {
            if (components != null) 
            {
               components.Dispose();
            }
         }
         
         base.Dispose( disposing );
      }

      /// <summary>
      /// Returns the raw box text, at most 20 characters, with no trimming or period stripping. It
      /// may be empty if the user clicked OK without typing.
      /// </summary>
      public String Ext
      {
         get 
         { 
            return this.textBoxFilterExt.Text; 
         }
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.label1 = new System.Windows.Forms.Label();
         this.textBoxFilterExt = new System.Windows.Forms.TextBox();
         this.radButtonOK = new Telerik.WinControls.UI.RadButton();
         this.radButtonCancel = new Telerik.WinControls.UI.RadButton();
         ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
         this.SuspendLayout();
         // 
         // label1
         // 
         this.label1.Location = new System.Drawing.Point(16, 9);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(389, 46);
         this.label1.TabIndex = 0;
         this.label1.Text = "To filter particular types of files enter the appropriate extension in the box b" +
             "elow and click \'OK\'.  There is no need to enter an initial period (\'.\').";
         // 
         // textBoxFilterExt
         // 
         this.textBoxFilterExt.AcceptsReturn = true;
         this.textBoxFilterExt.Location = new System.Drawing.Point(19, 61);
         this.textBoxFilterExt.MaxLength = 20;
         this.textBoxFilterExt.Name = "textBoxFilterExt";
         this.textBoxFilterExt.Size = new System.Drawing.Size(214, 20);
         this.textBoxFilterExt.TabIndex = 1;
         // 
         // radButtonOK
         // 
         this.radButtonOK.Location = new System.Drawing.Point(256, 58);
         this.radButtonOK.Name = "radButtonOK";
         this.radButtonOK.Size = new System.Drawing.Size(75, 27);
         this.radButtonOK.TabIndex = 10;
         this.radButtonOK.Text = "OK";
         this.radButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
         // 
         // radButtonCancel
         // 
         this.radButtonCancel.Location = new System.Drawing.Point(337, 58);
         this.radButtonCancel.Name = "radButtonCancel";
         this.radButtonCancel.Size = new System.Drawing.Size(75, 27);
         this.radButtonCancel.TabIndex = 11;
         this.radButtonCancel.Text = "Cancel";
         this.radButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         // 
         // FileFilterDlg
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
         this.ClientSize = new System.Drawing.Size(427, 98);
         this.ControlBox = false;
         this.Controls.Add(this.radButtonCancel);
         this.Controls.Add(this.radButtonOK);
         this.Controls.Add(this.textBoxFilterExt);
         this.Controls.Add(this.label1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "FileFilterDlg";
         this.RootElement.ApplyShapeToControl = true;
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.Text = "Add File Filter";
         ((System.ComponentModel.ISupportInitialize)(this.radButtonOK)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.radButtonCancel)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
            
      }
      #endregion

      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.TextBox textBoxFilterExt;
      private Telerik.WinControls.UI.RadButton radButtonOK;
      private Telerik.WinControls.UI.RadButton radButtonCancel;
      /// <summary>
      /// Never assigned in InitializeComponent, so the null check in Dispose skips it.
      /// </summary>
      private System.ComponentModel.Container components = null;
    }
}

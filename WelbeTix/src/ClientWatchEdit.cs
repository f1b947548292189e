/*
 * A modal property-grid editor for a folder list. EditValue hands the value, as an ArrayList, to
 * WatchPropertyDlg and shows it over the PropertyTable's owner window. On OK it copies the
 * dialog's Modified flag into HasChanged, reports the "Folders" property as changed and clears the
 * Various flag. The same object is always returned.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Drawing.Design;
using System.Windows.Forms.Design; // IWindowsFormsEditorService
using System.Windows.Forms; // IWin32Window   

namespace WelbeTix
{
   public class ClientWatchEdit : UITypeEditor 
   {   
      private IWindowsFormsEditorService edSvc;
    
      public ClientWatchEdit()   
      {   
      }   
      
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)   
      {   
         return UITypeEditorEditStyle.Modal;   
      }   

      public override object EditValue(  
                ITypeDescriptorContext context, 
                IServiceProvider provider, 
                object value
            )   
      {   
         // If not readonly and have a new value  
         if (
                 context != null     &&
                 context.Instance != null     && 
                 provider != null            &&
                 !context.PropertyDescriptor.IsReadOnly
             )   
         {   
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));   
            if (edSvc != null)   
            {    
               PropertyTable pTable      = (PropertyTable)context.Instance;
               WatchPropertyDlg watchPropertyDlg     = new WatchPropertyDlg();

               // The value must be a WatchFolderArrayList; the ArrayList cast passes because it
               // derives from ArrayList, and the later cast relies on it.
               watchPropertyDlg.WatchedFolders = (System.Collections.ArrayList) value; 

               watchPropertyDlg.StartPosition = FormStartPosition.CenterParent;

               DialogResult DlgResult = watchPropertyDlg.ShowDialog(pTable.OwnerWindow);
               bool dlgOK             = (DlgResult == DialogResult.OK);
    
               if (dlgOK == true)     
               {
                  // Unlike the task editor, OK with no modifications leaves HasChanged false.
                  pTable.HasChanged = watchPropertyDlg.Modified;
                  pTable.SetPropChanged("Folders");
                  ((WatchFolderArrayList)value).m_bVarious = false;               
               }
               watchPropertyDlg.Dispose();   
            }   
         }   
         return value; // Can be used without modifications.  
      
      }   
   } 
}

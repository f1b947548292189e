/*
 * A modal property-grid editor for a ClientTasks value. EditValue copies the task list into
 * ClientTasksDlg and shows it, owned by the PropertyTable's window. On OK it writes the edited
 * list back into the same ClientTasks object, flags the table as changed and clears the Various
 * flag. It returns the original object in every path, so changes are made by mutation rather than
 * by replacement.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Drawing.Design;
using System.Windows.Forms.Design; // IWindowsFormsEditorService
using System.Windows.Forms; // IWin32Window   
using System.Collections;

using DDSErrorLib;

namespace WelbeTix
{
   public class ClientTasksEdit : UITypeEditor 
   {   
      private IWindowsFormsEditorService edSvc;
    
      public ClientTasksEdit()   
      {   
      }   
      
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)   
      {   
         return UITypeEditorEditStyle.Modal;   
      }   

      /// <summary>
      /// Nothing is edited unless the context, its instance and the provider exist and the property
      /// is writable. The editor service is only checked for presence and is not otherwise used. On
      /// Cancel the value is left untouched.
      /// </summary>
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
               // The instance being edited must be a PropertyTable and the value a ClientTasks;
               // any other type fails these casts.
               PropertyTable pTable      = (PropertyTable)context.Instance;
               ClientTasksDlg ClientTasksDlg     = new ClientTasksDlg();
               ClientTasks   locClientTasks = (ClientTasks)value;

               System.Collections.ArrayList alClientTasks;

               locClientTasks.GetClientTasks(out alClientTasks);

               ClientTasksDlg.SetClientTasks(alClientTasks);

               ClientTasksDlg.StartPosition = FormStartPosition.CenterParent;

               DialogResult DlgResult = ClientTasksDlg.ShowDialog(pTable.OwnerWindow);
               bool dlgOK             = (DlgResult == DialogResult.OK);
    
               if (dlgOK == true)     
               {
                  ClientTasksDlg.GetClientTasks(out alClientTasks);
                  locClientTasks.SetClientTasks(alClientTasks);
                  
                  pTable.HasChanged = true;
                  pTable.SetPropChanged("Pre & Post Scheduler Tasks");
                  ((ClientTasks)value).m_bVarious = false;               
               }
               ClientTasksDlg.Dispose();   
            }   
         }   
         return value; // Can be used without modifications.  
      
      }   
   } 
}

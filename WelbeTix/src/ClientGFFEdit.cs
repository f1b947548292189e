/*
 * Lets a property grid edit a set of global file filters through a modal dialog. EditValue reads
 * the filter list and operation out of the value and shows them in a dialog owned by the property
 * table's window. On OK it writes the edited pair back into that same object and marks the table
 * as changed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace WelbeTix
{
	/// <summary>
	/// UI type editor for the global file filters
	/// </summary>
	public class ClientGFFEdit : UITypeEditor
	{
		IWindowsFormsEditorService edSvc = null;

		public ClientGFFEdit() {}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
		{
			// Without a context, an instance or a provider, the value is returned untouched.
			if(context != null && context.Instance != null && provider != null) 
			{
				if(context.PropertyDescriptor.IsReadOnly) 
				{
					// Editing is disabled
					return value;
				}

				edSvc = (IWindowsFormsEditorService) provider.GetService(typeof (IWindowsFormsEditorService));
				if(edSvc != null) 
				{
					// The object the grid is editing must be a PropertyTable, which supplies the
					// owner window and the change tracking.
					PropertyTable props = (PropertyTable) context.Instance;
					DialogResult r;
					bool dlgResult;

					GlobalFileFilterEditDlg dlg = new GlobalFileFilterEditDlg();
					GlobalFileFilters gff = (GlobalFileFilters) value;

					// 1. Get the global file filters
					ArrayList alFilters;
					WatchedFolder.FilterOp fileOp;
					
					gff.GetGlobalFileFilters(out alFilters, out fileOp);
	
					// 2. Present the UI
					dlg.SetGlobalFilters(alFilters, fileOp);
					dlg.StartPosition = FormStartPosition.CenterParent;
					r = dlg.ShowDialog(props.OwnerWindow);

					dlgResult = (r == DialogResult.OK);

					// 3. Get data from the dialog and put it back into the structure
					if(dlgResult)
					{
						dlg.GetGlobalFilters(out alFilters, out fileOp);

						gff.SetGlobalFileFilters(alFilters, fileOp);

						// Flags the table and the named property as changed, then clears
						// m_bVarious on the edited value.
						props.HasChanged = true;
						props.SetPropChanged("Global File Filters");
						((GlobalFileFilters)value).m_bVarious = false;
					}

					dlg.Dispose();		
				}
			}
			
			// The same instance is returned whether or not it was edited, and any change has
			// already been made inside it.
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}

using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;

namespace SysaRia
{
	/// <summary>
	/// modal type editor for watch settings; returns the value unchanged.
	/// </summary>
	public class ClientWatchEditor : System.Drawing.Design.UITypeEditor
	{
		// reference to the current editor service.
		private IWindowsFormsEditorService edSvc = null;

		public ClientWatchEditor()
		{
		}

		/// <summary>
		/// Edits the Value member of the GridItem
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// The editor service is fetched only when a grid context with an instance and a
			// provider is present.
			if(context != null && context.Instance != null && provider != null)
			{
				this.edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			}

			// The value comes back unchanged, so opening this editor never alters the setting.
			return value;
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal style makes the grid show an ellipsis button that calls EditValue.
			return (UITypeEditorEditStyle.Modal);
		}

	}
}

// Stand-in for Telerik's WinForms controls (not served by any registry): RadTextBox and RadLabel
// are the WinForms TextBox and Label.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class RadTextBox : TextBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadLabel : Label, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }
}

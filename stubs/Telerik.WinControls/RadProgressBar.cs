// Stand-in for Telerik's WinForms controls (not served by any registry): RadProgressBar is a
// WinForms ProgressBar whose value is Value1.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class RadProgressBar : ProgressBar, ISupportInitialize
    {
        public int Value1 { get { return Value; } set { Value = value; } }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

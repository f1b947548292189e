// Stand-in for Telerik's WinForms controls (not served by any registry): RadForm and RadButton
// are the WinForms Form and Button; a form also has the root of its element tree.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class RadForm : Form, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadButton : Button, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }
}

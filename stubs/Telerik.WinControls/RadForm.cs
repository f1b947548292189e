// Stand-in for Telerik's WinForms controls (not served by any registry): RadForm and RadButton
// are the WinForms Form and Button with Telerik's element-tree and theme members.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class RadForm : Form, ISupportInitialize
    {
        private readonly RootRadElement rootElement = new RootRadElement();

        public RootRadElement RootElement { get { return rootElement; } }
        public string ThemeName { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadButton : Button, ISupportInitialize
    {
        private readonly RootRadElement rootElement = new RootRadElement();

        public RootRadElement RootElement { get { return rootElement; } }
        public string ThemeName { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

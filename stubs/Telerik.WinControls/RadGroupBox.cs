// Stand-in for Telerik's WinForms controls (not served by any registry): RadGroupBox is a WinForms
// GroupBox whose header is its Text.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public enum RadGroupBoxStyle { Standard, Office }

    public class RadGroupBox : GroupBox, ISupportInitialize
    {
        public RadGroupBoxStyle GroupBoxStyle { get; set; }
        public string HeaderText { get { return Text; } set { Text = value; } }

        public RootRadElement RootElement { get; } = new RootRadElement();
        public void BeginInit() { }
        public void EndInit() { }
    }
}

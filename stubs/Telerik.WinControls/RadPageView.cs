// Stand-in for Telerik's WinForms controls (not served by any registry): RadPageView is a WinForms
// TabControl and RadPageViewPage a TabPage, so the pages show as tabs.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    [System.Flags]
    public enum StripViewButtons { None = 0, BackwardButton = 1, ForwardButton = 2, UpButton = 4, CloseButton = 8 }

    /// <summary>The strip of tabs of a RadPageView (its first child element).</summary>
    public class RadPageViewStripElement : RadElement
    {
        public StripViewButtons StripButtons { get; set; }
    }

    public class RadPageView : TabControl, ISupportInitialize
    {
        private readonly RadPageViewStripElement stripElement = new RadPageViewStripElement();

        public RadPageViewPage SelectedPage
        {
            get { return SelectedTab as RadPageViewPage; }
            set { SelectedTab = value; }
        }

        public TabPageCollection Pages { get { return TabPages; } }

        public RadElement GetChildAt(int index) { return stripElement; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadPageViewPage : TabPage
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}

// Stand-in for Telerik's WinForms controls (not served by any registry): RadSplitContainer lays
// out its SplitPanel children one after the other, with a splitter between them that can be dragged.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class SplitPanelSizeInfo
    {
        public SizeF AutoSizeScale { get; set; }
        public Size SplitterCorrection { get; set; }
    }

    public class SplitPanel : Panel, ISupportInitialize
    {
        private readonly SplitPanelSizeInfo sizeInfo = new SplitPanelSizeInfo();

        public SplitPanelSizeInfo SizeInfo { get { return sizeInfo; } }

        public RootRadElement RootElement { get; } = new RootRadElement();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadSplitContainer : Panel, ISupportInitialize
    {
        private Orientation orientation = Orientation.Vertical;
        private int splitterWidth = 4;
        private SplitPanel dragged;
        private int dragStart, dragStartSize;

        /// <summary>Vertical puts the panels side by side; Horizontal puts them one above the other.</summary>
        public Orientation Orientation
        {
            get { return orientation; }
            set { orientation = value; PerformLayout(); }
        }

        public int SplitterWidth
        {
            get { return splitterWidth; }
            set { splitterWidth = value; PerformLayout(); }
        }

        public ControlCollection SplitPanels { get { return Controls; } }

        private int Length(Control c) { return orientation == Orientation.Horizontal ? c.Height : c.Width; }

        /// <summary>Each visible panel keeps its length but the last, which takes the rest.</summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int total = orientation == Orientation.Horizontal ? ClientSize.Height : ClientSize.Width;
            int across = orientation == Orientation.Horizontal ? ClientSize.Width : ClientSize.Height;
            SplitPanel last = null;
            foreach (Control c in Controls)
                if (c is SplitPanel && c.Visible)
                    last = (SplitPanel)c;
            int pos = 0;
            foreach (Control c in Controls)
            {
                if (!(c is SplitPanel) || !c.Visible)
                    continue;
                int length = c == last ? total - pos : System.Math.Max(0, System.Math.Min(Length(c), total - pos - splitterWidth));
                c.Bounds = orientation == Orientation.Horizontal ? new Rectangle(0, pos, across, length) : new Rectangle(pos, 0, length, across);
                pos += length + splitterWidth;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e) { base.OnControlAdded(e); PerformLayout(); }
        protected override void OnControlRemoved(ControlEventArgs e) { base.OnControlRemoved(e); PerformLayout(); }

        private SplitPanel PanelBefore(Point p)
        {
            foreach (Control c in Controls)
            {
                if (!(c is SplitPanel) || !c.Visible)
                    continue;
                int end = orientation == Orientation.Horizontal ? c.Bottom : c.Right;
                int at = orientation == Orientation.Horizontal ? p.Y : p.X;
                if (at >= end && at < end + splitterWidth)
                    return (SplitPanel)c;
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            dragged = PanelBefore(e.Location);
            if (dragged != null)
            {
                dragStart = orientation == Orientation.Horizontal ? e.Y : e.X;
                dragStartSize = Length(dragged);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragged != null)
            {
                int length = System.Math.Max(0, dragStartSize + (orientation == Orientation.Horizontal ? e.Y : e.X) - dragStart);
                if (orientation == Orientation.Horizontal) dragged.Height = length; else dragged.Width = length;
                PerformLayout();
            }
            else
                Cursor = PanelBefore(e.Location) == null ? Cursors.Default : orientation == Orientation.Horizontal ? Cursors.HSplit : Cursors.VSplit;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragged = null;
        }

        public RootRadElement RootElement { get; } = new RootRadElement();
        public string ThemeName { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}

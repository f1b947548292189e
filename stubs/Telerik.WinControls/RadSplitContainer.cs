// Stand-in for Telerik's WinForms controls (not served by any registry): RadSplitContainer lays
// out its visible SplitPanel children one after the other in proportion to the sizes given to
// them, with a splitter between them that can be dragged.
using System.Collections.Generic;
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

        /// <summary>
        /// SizeInfo is only stored in this stub. Each panel's share is its own length when it is
        /// first laid out, whereas Telerik's layout reads AutoSizeScale and SplitterCorrection.
        /// </summary>
        public SplitPanelSizeInfo SizeInfo { get { return sizeInfo; } }

        public RootRadElement RootElement { get; } = new RootRadElement();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadSplitContainer : Panel, ISupportInitialize
    {
        private readonly Dictionary<Control, int> wantedLength = new Dictionary<Control, int>();
        private Orientation orientation = Orientation.Vertical;
        private int splitterWidth = 4;
        private bool layingOut;
        private SplitPanel dragged;
        private int dragLast;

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

        private List<Control> VisiblePanels()
        {
            List<Control> panels = new List<Control>();
            foreach (Control c in Controls)
                if (c is SplitPanel && c.Visible)
                    panels.Add(c);
            return panels;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            List<Control> panels = VisiblePanels();
            if (panels.Count == 0)
                return;
            int across = orientation == Orientation.Horizontal ? ClientSize.Width : ClientSize.Height;
            int available = System.Math.Max(0, (orientation == Orientation.Horizontal ? ClientSize.Height : ClientSize.Width) - splitterWidth * (panels.Count - 1));
            long sum = 0;
            foreach (Control c in panels)
                sum += WantedLength(c);
            layingOut = true;
            int pos = 0, used = 0;
            for (int i = 0; i < panels.Count; i++)
            {
                int length = i == panels.Count - 1 ? available - used : (int)(available * WantedLength(panels[i]) / sum);
                panels[i].Bounds = orientation == Orientation.Horizontal ? new Rectangle(0, pos, across, length) : new Rectangle(pos, 0, length, across);
                pos += length + splitterWidth;
                used += length;
            }
            layingOut = false;
        }

        /// <summary>The length a panel is given in proportion to the others: its own length until laid out.</summary>
        private int WantedLength(Control c)
        {
            if (!wantedLength.ContainsKey(c))
            {
                wantedLength[c] = Length(c);
                c.SizeChanged += PanelSizeChanged;
            }
            return System.Math.Max(1, wantedLength[c]);
        }

        private void PanelSizeChanged(object sender, System.EventArgs e)
        {
            if (!layingOut)
                wantedLength[(Control)sender] = Length((Control)sender);
        }

        protected override void OnControlRemoved(ControlEventArgs e) { base.OnControlRemoved(e); PerformLayout(); }

        private SplitPanel PanelBefore(Point p)
        {
            foreach (Control c in VisiblePanels())
            {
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
            dragLast = orientation == Orientation.Horizontal ? e.Y : e.X;
        }

        /// <summary>Dragging a splitter moves length from one of its panels to the other.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragged != null)
            {
                List<Control> panels = VisiblePanels();
                int i = panels.IndexOf(dragged);
                if (i < 0 || i == panels.Count - 1)
                    return;
                int at = orientation == Orientation.Horizontal ? e.Y : e.X;
                int delta = System.Math.Max(-Length(dragged), System.Math.Min(at - dragLast, Length(panels[i + 1])));
                foreach (Control c in panels)
                    wantedLength[c] = Length(c);
                wantedLength[dragged] += delta;
                wantedLength[panels[i + 1]] -= delta;
                dragLast += delta;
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
        public void BeginInit() { }
        public void EndInit() { }
    }
}

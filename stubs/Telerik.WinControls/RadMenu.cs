// Stand-in for Telerik's WinForms controls (not served by any registry): menus and strip items are
// WinForms MenuStrip/StatusStrip and ToolStripMenuItem objects.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState { Off, On, Indeterminate }
}

namespace Telerik.WinControls
{
    /// <summary>An item of a menu or strip.</summary>
    public class RadItem : ToolStripMenuItem
    {
        public ElementVisibility Visibility
        {
            get { return Available ? ElementVisibility.Visible : ElementVisibility.Collapsed; }
            set { Available = value == ElementVisibility.Visible; }
        }
    }
}

namespace Telerik.WinControls.UI
{
    public class RadMenu : MenuStrip, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadMenuItem : RadItem
    {
        public ToolStripItemCollection Items { get { return DropDownItems; } }

        public bool IsChecked { get { return Checked; } set { Checked = value; } }

        public ToggleState ToggleState
        {
            get { return CheckState == CheckState.Checked ? ToggleState.On : CheckState == CheckState.Indeterminate ? ToggleState.Indeterminate : ToggleState.Off; }
            set { CheckState = value == ToggleState.On ? CheckState.Checked : value == ToggleState.Indeterminate ? CheckState.Indeterminate : CheckState.Unchecked; }
        }
    }

    /// <summary>A line between menu items.</summary>
    public class RadMenuSeparatorItem : RadItem
    {
        public RadMenuSeparatorItem() { Enabled = false; }

        public override Size GetPreferredSize(Size constrainingSize)
        {
            return new Size(base.GetPreferredSize(constrainingSize).Width, 6);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int y = Height / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, 2, y, Width - 2, y);
        }
    }

    public class RadStatusStrip : StatusStrip, ISupportInitialize
    {
        private readonly System.Collections.Generic.List<ToolStripItem> springItems = new System.Collections.Generic.List<ToolStripItem>();

        /// <summary>A spring item takes the width that the other items leave.</summary>
        public void SetSpring(ToolStripItem item, bool spring)
        {
            springItems.Remove(item);
            item.AutoSize = !spring;
            if (spring)
                springItems.Add(item);
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            if (springItems.Count > 0)
            {
                int rest = DisplayRectangle.Width;
                foreach (ToolStripItem item in Items)
                    if (!springItems.Contains(item) && item.Available)
                        rest -= item.Width + item.Margin.Horizontal;
                foreach (ToolStripItem item in springItems)
                    item.Width = System.Math.Max(0, rest / springItems.Count - item.Margin.Horizontal);
            }
            base.OnLayout(e);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A text shown in a strip.</summary>
    public class RadLabelElement : RadItem
    {
        /// <summary>
        /// Only stored: Telerik wraps the label's text when this is true, but this stub always
        /// draws it on one line.
        /// </summary>
        public bool TextWrap { get; set; }

        public void UpdateLayout() { Invalidate(); }
    }
}

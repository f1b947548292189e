// Stand-in for Telerik's WinForms controls (not served by any registry): RadDropDownList is a
// WinForms ComboBox whose items are RadListDataItem objects.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls
{
    public enum RadDropDownStyle { DropDown, DropDownList }
}

namespace Telerik.WinControls.UI.Data
{
    public class PositionChangedEventArgs : System.EventArgs
    {
        public PositionChangedEventArgs(int position) { Position = position; }
        public int Position { get; private set; }
    }

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}

namespace Telerik.WinControls.UI
{
    /// <summary>An entry of a RadDropDownList; selecting it selects it in its list.</summary>
    public class RadListDataItem
    {
        private bool selected;

        public RadListDataItem() { }
        public RadListDataItem(string text, object value) { Text = text; Value = value; }

        internal RadDropDownList Owner { get; set; }
        public string Text { get; set; }
        public object Value { get; set; }
        public bool TextWrap { get; set; }

        public bool Selected
        {
            get { return Owner != null ? Owner.SelectedItem == this : selected; }
            set
            {
                selected = value;
                if (Owner != null && value)
                    Owner.SelectedItem = this;
            }
        }

        public override string ToString() { return Text; }
    }

    public class RadListDataItemCollection : IEnumerable<RadListDataItem>
    {
        private readonly RadDropDownList owner;

        internal RadListDataItemCollection(RadDropDownList owner) { this.owner = owner; }

        public int Count { get { return owner.BaseItems.Count; } }
        public RadListDataItem this[int index] { get { return (RadListDataItem)owner.BaseItems[index]; } }

        public void Add(RadListDataItem item)
        {
            bool selected = item.Selected;
            item.Owner = owner;
            owner.BaseItems.Add(item);
            if (selected)
                owner.SelectedItem = item;
        }

        public void Clear() { owner.BaseItems.Clear(); }

        public IEnumerator<RadListDataItem> GetEnumerator()
        {
            foreach (object item in owner.BaseItems)
                yield return (RadListDataItem)item;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        private readonly RadListDataItemCollection items;
        private object dataSource;

        public RadDropDownList()
        {
            items = new RadListDataItemCollection(this);
        }

        internal ObjectCollection BaseItems { get { return base.Items; } }

        public new RadListDataItemCollection Items { get { return items; } }

        public new RadListDataItem SelectedItem
        {
            get { return (RadListDataItem)base.SelectedItem; }
            set { base.SelectedItem = value; }
        }

        public new RadDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        /// <summary>Fills the list with one item for each element of the given list.</summary>
        public new object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                BeginUpdate();
                items.Clear();
                if (value is IEnumerable)
                    foreach (object o in (IEnumerable)value)
                        items.Add(new RadListDataItem(o == null ? "" : o.ToString(), o));
                EndUpdate();
                if (items.Count > 0)
                    SelectedIndex = 0;
            }
        }

        public new event PositionChangedEventHandler SelectedIndexChanged;

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new PositionChangedEventArgs(SelectedIndex));
        }

        public bool UseCompatibleTextRendering { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}

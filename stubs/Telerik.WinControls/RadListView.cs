// Stand-in for Telerik's WinForms controls (not served by any registry): RadListView is a WinForms
// ListView that holds ListViewDataItem rows, sorts them by its sort descriptors (through the
// comparer set on its data view, or by cell value) and raises Telerik's item and formatting events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.Data;

namespace Telerik.WinControls.Data
{
    public class SortDescriptor
    {
        public SortDescriptor(string propertyName, ListSortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class SortDescriptorCollection : IEnumerable<SortDescriptor>
    {
        private readonly List<SortDescriptor> list = new List<SortDescriptor>();

        public event EventHandler CollectionChanged;

        public int Count { get { return list.Count; } }
        public SortDescriptor this[int index] { get { return list[index]; } }

        public void Add(SortDescriptor descriptor) { list.Add(descriptor); Changed(); }
        public void Add(string propertyName, ListSortDirection direction) { Add(new SortDescriptor(propertyName, direction)); }
        public void Clear() { list.Clear(); Changed(); }

        private void Changed()
        {
            if (CollectionChanged != null)
                CollectionChanged(this, EventArgs.Empty);
        }

        public IEnumerator<SortDescriptor> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }
}

namespace Telerik.WinControls.UI
{
    public enum ListViewType { ListView, IconsView, DetailsView }

    /// <summary>A row of a RadListView; its cells are read and written by column name or index.</summary>
    public class ListViewDataItem : ListViewItem
    {
        private readonly List<object> values = new List<object>();

        public ListViewDataItem(string text) : base(text) { values.Add(text); }

        public ListViewDataItem(string text, string[] values) : base(text)
        {
            for (int i = 0; i < values.Length; i++)
                this[i] = values[i];
        }

        public new RadListView ListView { get { return base.ListView as RadListView; } }

        internal ListViewSubItemCollection BaseSubItems { get { return base.SubItems; } }

        /// <summary>The value of a cell, by column index.</summary>
        public object this[int column]
        {
            get { return column < values.Count ? values[column] : null; }
            set
            {
                while (values.Count <= column)
                    values.Add(null);
                values[column] = value;
                while (base.SubItems.Count <= column)
                    base.SubItems.Add("");
                base.SubItems[column].Text = value == null ? "" : value.ToString();
                if (ListView != null)
                    ListView.RaiseItemValueChanged(this);
            }
        }

        /// <summary>The value of a cell, by the Name of its column.</summary>
        public object this[string columnName]
        {
            get { return this[ColumnIndex(columnName)]; }
            set { this[ColumnIndex(columnName)] = value; }
        }

        /// <summary>The list the item is being added or has been added to.</summary>
        internal RadListView Owner { get; set; }

        /// <summary>The index of a column of the list the item belongs to.</summary>
        private int ColumnIndex(string columnName)
        {
            int index = Owner == null ? -1 : Owner.Columns.IndexOf(columnName);
            if (index < 0)
                throw new ArgumentException("No column named " + columnName);
            return index;
        }

        /// <summary>One item for each cell, whose Text is the cell's text.</summary>
        public new IList<ListViewDataItem> SubItems
        {
            get
            {
                List<ListViewDataItem> cells = new List<ListViewDataItem>();
                foreach (ListViewSubItem sub in base.SubItems)
                    cells.Add(new ListViewDataItem(sub.Text));
                return cells;
            }
        }

        private ListViewDataItemGroup group;

        public new ListViewDataItemGroup Group
        {
            get { return group; }
            set { group = value; base.Group = value == null ? null : value.BaseGroup; }
        }

        public override string ToString() { return Text; }
    }

    /// <summary>A group of rows, shown as a WinForms ListViewGroup.</summary>
    public class ListViewDataItemGroup
    {
        public ListViewDataItemGroup(string text) { BaseGroup = new ListViewGroup(text, text); }

        internal ListViewGroup BaseGroup { get; private set; }
    }

    /// <summary>A column of a RadListView in details view.</summary>
    public class ListViewDetailColumn : ColumnHeader
    {
        public ListViewDetailColumn(string name, string headerText)
        {
            Name = name;
            Text = headerText;
        }

        public string HeaderText { get { return Text; } set { Text = value; } }

        private bool visible = true;
        private int hiddenWidth;

        public new float Width
        {
            get { return visible ? base.Width : hiddenWidth; }
            set { if (visible) base.Width = (int)value; else hiddenWidth = (int)value; }
        }

        /// <summary>A hidden column keeps its width but shows none.</summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (value == visible)
                    return;
                if (!value)
                    hiddenWidth = base.Width;
                visible = value;
                base.Width = value ? hiddenWidth : 0;
            }
        }
    }

    public class ListViewDataItemCollection : IEnumerable<ListViewDataItem>
    {
        private readonly RadListView owner;

        internal ListViewDataItemCollection(RadListView owner) { this.owner = owner; }

        private ListView.ListViewItemCollection Items { get { return owner.BaseItems; } }

        public int Count { get { return Items.Count; } }
        public ListViewDataItem this[int index] { get { return (ListViewDataItem)Items[index]; } }

        public void Add(ListViewDataItem item)
        {
            item.Owner = owner;
            Items.Insert(owner.InsertionIndex(item), item);
            owner.ItemAdded(item);
        }

        public ListViewDataItem Add(string text)
        {
            ListViewDataItem item = new ListViewDataItem(text);
            Add(item);
            return item;
        }

        public void BeginUpdate() { owner.BeginUpdate(); }
        public void EndUpdate() { owner.EndUpdate(); }
        public void Clear() { Items.Clear(); }
        public void RemoveAt(int index) { Items.RemoveAt(index); }

        public IEnumerator<ListViewDataItem> GetEnumerator()
        {
            foreach (ListViewItem item in Items)
                yield return (ListViewDataItem)item;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ListViewSelectedItemCollection : IEnumerable<ListViewDataItem>
    {
        private readonly RadListView owner;

        internal ListViewSelectedItemCollection(RadListView owner) { this.owner = owner; }

        public int Count { get { return owner.SelectedList().Count; } }
        public ListViewDataItem this[int index] { get { return owner.SelectedList()[index]; } }
        public bool Contains(ListViewDataItem item) { return item != null && item.Selected && owner.BaseItems.Contains(item); }

        public IEnumerator<ListViewDataItem> GetEnumerator() { return owner.SelectedList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ListViewColumnCollection
    {
        private readonly RadListView owner;

        internal ListViewColumnCollection(RadListView owner) { this.owner = owner; }

        private ListView.ColumnHeaderCollection Columns { get { return owner.BaseColumns; } }

        public int Count { get { return Columns.Count; } }
        public ListViewDetailColumn this[int index] { get { return (ListViewDetailColumn)Columns[index]; } }

        public int IndexOf(string name)
        {
            for (int i = 0; i < Columns.Count; i++)
                if (Columns[i].Name == name)
                    return i;
            return -1;
        }

        public void AddRange(params ListViewDetailColumn[] columns) { Columns.AddRange(columns); }
    }

    public class ListViewDataItemGroupCollection
    {
        private readonly RadListView owner;

        internal ListViewDataItemGroupCollection(RadListView owner) { this.owner = owner; }

        public int Count { get { return owner.BaseGroups.Count; } }
        public void Add(ListViewDataItemGroup group) { owner.BaseGroups.Add(group.BaseGroup); }
        public void Clear() { owner.BaseGroups.Clear(); }
    }

    /// <summary>The data view of a list: Comparer orders its items when it is sorted.</summary>
    public class ListViewDataView
    {
        private readonly RadListViewElement element;
        private IComparer<ListViewDataItem> comparer;

        internal ListViewDataView(RadListViewElement element) { this.element = element; }

        public IComparer<ListViewDataItem> Comparer
        {
            get { return comparer; }
            set { comparer = value; element.Owner.ApplySort(); }
        }
    }

    /// <summary>The main element of a RadListView: its sort descriptors and data view.</summary>
    public class RadListViewElement : LightVisualElement
    {
        internal RadListViewElement(RadListView owner)
        {
            Owner = owner;
            SortDescriptors = new SortDescriptorCollection();
            DataView = new ListViewDataView(this);
        }

        internal RadListView Owner { get; private set; }
        public SortDescriptorCollection SortDescriptors { get; private set; }
        public ListViewDataView DataView { get; private set; }
    }

    /// <summary>A cell of a row in details view: Row is the item, Data the column.</summary>
    public class DetailListViewDataCellElement : LightVisualElement
    {
        public DetailListViewDataCellElement(ListViewDataItem row, ListViewDetailColumn data)
        {
            Row = row;
            Data = data;
        }

        public ListViewDataItem Row { get; private set; }
        public ListViewDetailColumn Data { get; private set; }
    }

    /// <summary>The shown row of an item.</summary>
    public class BaseListViewVisualItem : LightVisualElement
    {
        public BaseListViewVisualItem(ListViewDataItem data) { Data = data; }
        public ListViewDataItem Data { get; private set; }
    }

    /// <summary>Finds the element under a point of a RadListView.</summary>
    public class ComponentThemableElementTree
    {
        private readonly RadListView owner;

        internal ComponentThemableElementTree(RadListView owner) { this.owner = owner; }

        /// <summary>
        /// Gives only data cells, and null everywhere else; Telerik's tree returns whatever element
        /// lies under the point, such as a header cell or a scroll bar.
        /// </summary>
        public RadElement GetElementAtPoint(Point point)
        {
            ListViewHitTestInfo hit = owner.HitTest(point);
            ListViewDataItem item = hit.Item as ListViewDataItem;
            if (item == null)
                return null;
            int column = hit.SubItem != null ? item.BaseSubItems.IndexOf(hit.SubItem) : 0;
            return new DetailListViewDataCellElement(item, column >= 0 && column < owner.Columns.Count ? owner.Columns[column] : null);
        }
    }

    public class ListViewItemEventArgs : EventArgs
    {
        public ListViewItemEventArgs(ListViewDataItem item) { Item = item; }
        public ListViewDataItem Item { get; private set; }
    }

    public delegate void ListViewItemEventHandler(object sender, ListViewItemEventArgs e);

    public class ListViewItemMouseEventArgs : ListViewItemEventArgs
    {
        public ListViewItemMouseEventArgs(ListViewDataItem item, MouseEventArgs originalEventArgs) : base(item)
        {
            OriginalEventArgs = originalEventArgs;
        }

        public MouseEventArgs OriginalEventArgs { get; private set; }
    }

    public delegate void ListViewItemMouseEventHandler(object sender, ListViewItemMouseEventArgs e);

    public class ListViewItemValueChangedEventArgs : ListViewItemEventArgs
    {
        public ListViewItemValueChangedEventArgs(ListViewDataItem item) : base(item) { }
    }

    public delegate void ListViewItemValueChangedEventHandler(object sender, ListViewItemValueChangedEventArgs e);

    public class ListViewCellFormattingEventArgs : EventArgs
    {
        public ListViewCellFormattingEventArgs(DetailListViewDataCellElement cellElement) { CellElement = cellElement; }
        public LightVisualElement CellElement { get; private set; }
    }

    public delegate void ListViewCellFormattingEventHandler(object sender, ListViewCellFormattingEventArgs e);

    public class ListViewVisualItemEventArgs : EventArgs
    {
        public ListViewVisualItemEventArgs(BaseListViewVisualItem visualItem) { VisualItem = visualItem; }
        public BaseListViewVisualItem VisualItem { get; private set; }
    }

    public delegate void ListViewVisualItemEventHandler(object sender, ListViewVisualItemEventArgs e);

    public class RadListView : ListView, ISupportInitialize
    {
        private readonly ListViewDataItemCollection items;
        private readonly ListViewSelectedItemCollection selectedItems;
        private readonly ListViewColumnCollection columns;
        private readonly ListViewDataItemGroupCollection groups;
        private readonly RadListViewElement listViewElement;
        private readonly ComponentThemableElementTree elementTree;
        private ListViewDataItem lastSelectedItem;
        private bool enableSorting;
        private bool reordering;

        public RadListView()
        {
            items = new ListViewDataItemCollection(this);
            selectedItems = new ListViewSelectedItemCollection(this);
            columns = new ListViewColumnCollection(this);
            groups = new ListViewDataItemGroupCollection(this);
            listViewElement = new RadListViewElement(this);
            elementTree = new ComponentThemableElementTree(this);
            listViewElement.SortDescriptors.CollectionChanged += delegate { ApplySort(); };
            View = View.List;
            FullRowSelect = true;
            HideSelection = false;
            MultiSelect = false;
            ShowGroups = false;
            SelectLastAddedItem = true;
        }

        internal ListViewItemCollection BaseItems { get { return base.Items; } }

        /// <summary>The selected items in list order (read from the items, which keep their state before the list has a window).</summary>
        internal List<ListViewDataItem> SelectedList()
        {
            List<ListViewDataItem> selected = new List<ListViewDataItem>();
            if (IsHandleCreated)
            {
                foreach (ListViewItem item in base.SelectedItems)
                    selected.Add((ListViewDataItem)item);
            }
            else
            {
                foreach (ListViewItem item in base.Items)
                    if (item.Selected)
                        selected.Add((ListViewDataItem)item);
            }
            return selected;
        }
        internal ColumnHeaderCollection BaseColumns { get { return base.Columns; } }
        internal ListViewGroupCollection BaseGroups { get { return base.Groups; } }

        public new ListViewDataItemCollection Items { get { return items; } }
        public new ListViewSelectedItemCollection SelectedItems { get { return selectedItems; } }
        public new ListViewColumnCollection Columns { get { return columns; } }
        public new ListViewDataItemGroupCollection Groups { get { return groups; } }
        public RadListViewElement ListViewElement { get { return listViewElement; } }
        public ComponentThemableElementTree ElementTree { get { return elementTree; } }
        public SortDescriptorCollection SortDescriptors { get { return listViewElement.SortDescriptors; } }
        /// <summary>
        /// Only stored: Telerik applies the named theme to the control, but this stub keeps the
        /// plain WinForms look whatever the name.
        /// </summary>
        public string ThemeName { get; set; }

        public ListViewType ViewType
        {
            get { return View == View.Details ? ListViewType.DetailsView : View == View.LargeIcon ? ListViewType.IconsView : ListViewType.ListView; }
            set { View = value == ListViewType.DetailsView ? View.Details : value == ListViewType.IconsView ? View.LargeIcon : View.List; }
        }

        public ImageList ImageList
        {
            get { return SmallImageList; }
            set { SmallImageList = value; LargeImageList = value; }
        }

        public bool AllowEdit { get { return LabelEdit; } set { LabelEdit = value; } }
        /// <summary>
        /// Only stored: in Telerik, a true value lets the Delete key remove the selected item,
        /// which this stub never does.
        /// </summary>
        public bool AllowRemove { get; set; }
        /// <summary>
        /// Only stored: Telerik leaves this many pixels between items, but here the WinForms layout
        /// spaces them.
        /// </summary>
        public int ItemSpacing { get; set; }
        public bool SelectLastAddedItem { get; set; }
        /// <summary>
        /// Only stored: in Telerik it lets a mouse drag select the items inside a rectangle, but
        /// here dragging selects nothing extra.
        /// </summary>
        public bool EnableLassoSelection { get; set; }
        public bool EnableCustomGrouping { get; set; }
        public bool EnableColumnSort { get; set; }
        public ListViewDetailColumn CurrentColumn { get; set; }

        public bool EnableSorting
        {
            get { return enableSorting; }
            set { enableSorting = value; ApplySort(); }
        }

        public ListViewDataItem SelectedItem
        {
            get { List<ListViewDataItem> selected = SelectedList(); return selected.Count > 0 ? selected[0] : null; }
            set
            {
                foreach (ListViewDataItem item in SelectedList())
                    if (item != value)
                        item.Selected = false;
                if (value != null)
                {
                    value.Selected = true;
                    value.Focused = true;
                    // Scrolled to only in a shown list: a hidden one has no room to scroll in.
                    if (IsHandleCreated && Visible)
                        value.EnsureVisible();
                }
                if (!IsHandleCreated)
                    RaiseSelectedItemChanged();
            }
        }

        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : base.Items.IndexOf(SelectedItem); }
            set { SelectedItem = value >= 0 && value < base.Items.Count ? (ListViewDataItem)base.Items[value] : null; }
        }

        public event EventHandler SelectedItemChanged;
        public event ListViewItemEventHandler ItemMouseDoubleClick;
        public event ListViewItemMouseEventHandler ItemMouseDown;
        public event ListViewItemMouseEventHandler ItemMouseUp;
        public event ListViewItemValueChangedEventHandler ItemValueChanged;
        public event ListViewCellFormattingEventHandler CellFormatting;
        public event ListViewVisualItemEventHandler VisualItemFormatting;

        /// <summary>The order of a sorted list: the data view's comparer if one is set, else the cells' values; null when not sorted.</summary>
        private IComparer<ListViewDataItem> SortComparer
        {
            get { return enableSorting && SortDescriptors.Count > 0 ? new ItemComparer(this) : null; }
        }

        /// <summary>Puts the items in the order of the sort descriptors, equal items keeping their order.</summary>
        internal void ApplySort()
        {
            IComparer<ListViewDataItem> comparer = SortComparer;
            if (comparer == null || base.Items.Count < 2)
                return;
            List<ListViewDataItem> all = new List<ListViewDataItem>(items);
            List<ListViewDataItem> selected = SelectedList();
            ListViewDataItem[] sorted = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(all, item => item, comparer));
            reordering = true;
            BeginUpdate();
            base.Items.Clear();
            base.Items.AddRange(sorted);
            foreach (ListViewDataItem item in selected)
                item.Selected = true;
            EndUpdate();
            reordering = false;
        }

        /// <summary>Where a new item goes: at the end, or in a sorted list after the items it does not sort before.</summary>
        internal int InsertionIndex(ListViewDataItem item)
        {
            IComparer<ListViewDataItem> comparer = SortComparer;
            int low = 0, high = base.Items.Count;
            if (comparer == null)
                return high;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (comparer.Compare(item, (ListViewDataItem)base.Items[middle]) < 0)
                    high = middle;
                else
                    low = middle + 1;
            }
            return low;
        }

        private class ItemComparer : IComparer<ListViewDataItem>
        {
            private readonly RadListView owner;

            public ItemComparer(RadListView owner) { this.owner = owner; }

            public int Compare(ListViewDataItem a, ListViewDataItem b)
            {
                if (owner.ListViewElement.DataView.Comparer != null)
                    return owner.ListViewElement.DataView.Comparer.Compare(a, b);
                foreach (SortDescriptor descriptor in owner.SortDescriptors)
                {
                    int result = Comparer.Default.Compare(a[descriptor.PropertyName], b[descriptor.PropertyName]);
                    if (result != 0)
                        return descriptor.Direction == ListSortDirection.Descending ? -result : result;
                }
                return 0;
            }
        }

        /// <summary>A click on a column header sorts by it, ascending, then descending, then not at all.</summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (!EnableColumnSort || !enableSorting)
                return;
            string name = Columns[e.Column].Name;
            SortDescriptor current = SortDescriptors.Count > 0 && SortDescriptors[0].PropertyName == name ? SortDescriptors[0] : null;
            SortDescriptors.Clear();
            if (current == null)
                SortDescriptors.Add(name, ListSortDirection.Ascending);
            else if (current.Direction == ListSortDirection.Ascending)
                SortDescriptors.Add(name, ListSortDirection.Descending);
        }

        internal void ItemAdded(ListViewDataItem item)
        {
            Format(item);
            if (SelectLastAddedItem)
                SelectedItem = item;
        }

        internal void RaiseItemValueChanged(ListViewDataItem item)
        {
            if (ItemValueChanged != null)
                ItemValueChanged(this, new ListViewItemValueChangedEventArgs(item));
        }

        /// <summary>Lets the formatting events set the colours of a row and of its cells.</summary>
        private void Format(ListViewDataItem item)
        {
            if (VisualItemFormatting != null)
            {
                BaseListViewVisualItem visual = new BaseListViewVisualItem(item);
                VisualItemFormatting(this, new ListViewVisualItemEventArgs(visual));
                if (!visual.ForeColor.IsEmpty) item.ForeColor = visual.ForeColor;
                if (!visual.BackColor.IsEmpty) item.BackColor = visual.BackColor;
            }
            if (CellFormatting != null)
            {
                item.UseItemStyleForSubItems = false;
                for (int i = 0; i < item.BaseSubItems.Count; i++)
                {
                    DetailListViewDataCellElement cell = new DetailListViewDataCellElement(item, i < Columns.Count ? Columns[i] : null);
                    CellFormatting(this, new ListViewCellFormattingEventArgs(cell));
                    item.BaseSubItems[i].BackColor = cell.BackColor.IsEmpty ? item.BackColor : cell.BackColor;
                    item.BaseSubItems[i].ForeColor = cell.ForeColor.IsEmpty ? item.ForeColor : cell.ForeColor;
                }
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (CellFormatting != null)
                foreach (ListViewItem item in base.Items)
                    Format((ListViewDataItem)item);
            RaiseSelectedItemChanged();
        }

        private void RaiseSelectedItemChanged()
        {
            if (reordering)
                return;
            ListViewDataItem selected = SelectedItem;
            if (selected != lastSelectedItem)
            {
                lastSelectedItem = selected;
                if (SelectedItemChanged != null)
                    SelectedItemChanged(this, EventArgs.Empty);
            }
        }

        private ListViewDataItem ItemAt(Point location)
        {
            return GetItemAt(location.X, location.Y) as ListViewDataItem;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            ListViewDataItem item = ItemAt(e.Location);
            if (item != null && ItemMouseDown != null)
                ItemMouseDown(this, new ListViewItemMouseEventArgs(item, e));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            ListViewDataItem item = ItemAt(e.Location);
            if (item != null && ItemMouseUp != null)
                ItemMouseUp(this, new ListViewItemMouseEventArgs(item, e));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ListViewDataItem item = ItemAt(e.Location);
            if (item != null && ItemMouseDoubleClick != null)
                ItemMouseDoubleClick(this, new ListViewItemEventArgs(item));
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

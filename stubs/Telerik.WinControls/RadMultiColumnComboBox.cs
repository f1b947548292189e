// Stand-in for Telerik's WinForms controls (not served by any registry): RadMultiColumnComboBox is
// a WinForms ComboBox whose items are grid rows; each row is drawn column by column (images and
// formatted values) and the box shows the DisplayMember column of the chosen row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public enum SizingMode { None, RightBottom, UpDown, UpDownAndRightBottom }

    public class GridViewDataColumn
    {
        public GridViewDataColumn() { Width = 100; }

        public string Name { get; set; }
        public string FieldName { get; set; }
        public string HeaderText { get; set; }
        public ContentAlignment HeaderTextAlignment { get; set; }
        public int Width { get; set; }
        public bool ReadOnly { get; set; }
        public bool AllowResize { get; set; }
        public bool AllowGroup { get; set; }
        public bool EnableExpressionEditor { get; set; }
        public IFormatProvider FormatInfo { get; set; }

        /// <summary>The text of a cell value in this column.</summary>
        internal virtual string FormatValue(object value)
        {
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, FormatInfo) : value == null ? "" : value.ToString();
        }
    }

    public class GridViewTextBoxColumn : GridViewDataColumn { }

    public class GridViewImageColumn : GridViewDataColumn { }

    public class GridViewDateTimeColumn : GridViewDataColumn
    {
        public DateTimePickerFormat Format { get; set; }

        internal override string FormatValue(object value)
        {
            if (value is DateTime)
            {
                DateTime time = (DateTime)value;
                return Format == DateTimePickerFormat.Long ? time.ToString("D", FormatInfo) + " " + time.ToString("T", FormatInfo) : time.ToString("d", FormatInfo);
            }
            return base.FormatValue(value);
        }
    }

    public class GridViewColumnCollection : List<GridViewDataColumn>
    {
    }

    public class GridViewCellInfo
    {
        internal GridViewCellInfo(object value) { Value = value; }
        public object Value { get; set; }
    }

    public class GridViewDataRowInfo
    {
        private readonly List<GridViewCellInfo> cells = new List<GridViewCellInfo>();

        public GridViewDataRowInfo(object[] values)
        {
            foreach (object value in values)
                cells.Add(new GridViewCellInfo(value));
        }

        public IList<GridViewCellInfo> Cells { get { return cells; } }
    }

    public class GridViewRowCollection
    {
        private readonly RadMultiColumnComboBox owner;

        internal GridViewRowCollection(RadMultiColumnComboBox owner) { this.owner = owner; }

        public int Count { get { return owner.Items.Count; } }

        public GridViewDataRowInfo Add(params object[] values)
        {
            GridViewDataRowInfo row = new GridViewDataRowInfo(values);
            owner.Items.Add(row);
            return row;
        }

        public void Clear() { owner.Items.Clear(); }
    }

    public class GridViewTemplate : ISupportInitialize
    {
        private readonly GridViewColumnCollection columns = new GridViewColumnCollection();

        public GridViewColumnCollection Columns { get { return columns; } }
        /// <summary>
        /// These flags are only stored in this stub and change nothing, whereas in Telerik's grid
        /// they turn adding, deleting, editing, sorting, grouping and filtering on or off.
        /// </summary>
        public bool AllowAddNewRow { get; set; }
        public bool AllowCellContextMenu { get; set; }
        public bool AllowColumnChooser { get; set; }
        public bool AllowDeleteRow { get; set; }
        public bool AllowEditRow { get; set; }
        public bool AllowMultiColumnSorting { get; set; }
        public bool AllowRowResize { get; set; }
        public bool EnableGrouping { get; set; }
        public bool ShowFilteringRow { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>The grid of a multi-column combo box: it holds the column template.</summary>
    public class RadGridView : Control, ISupportInitialize
    {
        private readonly GridViewTemplate masterTemplate = new GridViewTemplate();

        public GridViewTemplate MasterTemplate { get { return masterTemplate; } }
        public bool ReadOnly { get; set; }
        public bool ShowGroupPanel { get; set; }
        public RootRadElement RootElement { get; } = new RootRadElement();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadMultiColumnComboBoxElement : RadElement
    {
        private readonly RadMultiColumnComboBox owner;

        internal RadMultiColumnComboBoxElement(RadMultiColumnComboBox owner)
        {
            this.owner = owner;
            Rows = new GridViewRowCollection(owner);
        }

        public GridViewColumnCollection Columns { get { return owner.EditorControl.MasterTemplate.Columns; } }
        public GridViewRowCollection Rows { get; private set; }
    }

    public class CurrentRowChangedEventArgs : EventArgs
    {
        public CurrentRowChangedEventArgs(GridViewDataRowInfo oldRow, GridViewDataRowInfo currentRow)
        {
            OldRow = oldRow;
            CurrentRow = currentRow;
        }

        public GridViewDataRowInfo OldRow { get; private set; }
        public GridViewDataRowInfo CurrentRow { get; private set; }
    }

    public class RadMultiColumnComboBox : ComboBox, ISupportInitialize
    {
        private readonly RadGridView editorControl = new RadGridView();
        private readonly RadMultiColumnComboBoxElement element;
        private GridViewDataRowInfo currentRow;

        public RadMultiColumnComboBox()
        {
            element = new RadMultiColumnComboBoxElement(this);
            DrawMode = DrawMode.OwnerDrawFixed;
            base.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public RadGridView EditorControl { get { return editorControl; } }
        public RadMultiColumnComboBoxElement MultiColumnComboBoxElement { get { return element; } }
        public ImageList ImageList { get; set; }
        /// <summary>
        /// The drop-down cannot be resized in this stub whatever the mode, unlike Telerik, which
        /// lets the user resize it.
        /// </summary>
        public SizingMode DropDownSizingMode { get; set; }
        /// <summary>The FieldName of the column whose value the box shows.</summary>
        public new string DisplayMember { get; set; }
        public RootRadElement RootElement { get; } = new RootRadElement();

        public new RadDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        private GridViewColumnCollection Columns { get { return editorControl.MasterTemplate.Columns; } }

        /// <summary>Draws a row: in the list every column, in the box the DisplayMember column.</summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                GridViewDataRowInfo row = (GridViewDataRowInfo)Items[e.Index];
                bool inBox = (e.State & DrawItemState.ComboBoxEdit) != 0;
                int x = e.Bounds.Left;
                // No header row is drawn in this stub, so HeaderText and HeaderTextAlignment have
                // no effect, unlike Telerik's drop-down grid, which shows column headers.
                for (int i = 0; i < row.Cells.Count && i < Columns.Count; i++)
                {
                    GridViewDataColumn column = Columns[i];
                    if (inBox && column.FieldName != DisplayMember)
                        continue;
                    Rectangle cell = new Rectangle(x, e.Bounds.Top, inBox ? e.Bounds.Width : column.Width, e.Bounds.Height);
                    Image image = row.Cells[i].Value as Image;
                    if (image != null)
                        e.Graphics.DrawImage(image, new Rectangle(cell.Left, cell.Top, System.Math.Min(cell.Height, image.Width), System.Math.Min(cell.Height, image.Height)));
                    else
                        TextRenderer.DrawText(e.Graphics, column.FormatValue(row.Cells[i].Value), e.Font, cell, e.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                    x += cell.Width;
                }
            }
            e.DrawFocusRectangle();
        }

        /// <summary>The event's arguments are a CurrentRowChangedEventArgs.</summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            GridViewDataRowInfo oldRow = currentRow;
            currentRow = SelectedItem as GridViewDataRowInfo;
            base.OnSelectedIndexChanged(new CurrentRowChangedEventArgs(oldRow, currentRow));
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

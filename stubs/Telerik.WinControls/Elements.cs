// Stand-in for Telerik's WinForms controls (not served by any registry): the element tree that
// the product's code reaches through RootElement, GetChildAt and ElementTree, kept as plain
// objects whose values the owning WinForms control reads back.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum ElementVisibility { Visible, Hidden, Collapsed }

    public enum RadAutoSizeMode { Auto, FitToAvailableSize, WrapAroundChildren }

    public enum ValueResetFlags { None, Local }

    /// <summary>Names a value of an element so that it can be reset.</summary>
    public sealed class RadProperty
    {
        public RadProperty(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>An element of a control's element tree; its values are kept by property.</summary>
    public class RadElement
    {
        private readonly Dictionary<RadProperty, object> values = new Dictionary<RadProperty, object>();

        protected T GetValue<T>(RadProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? (T)value : default(T);
        }

        protected void SetValue(RadProperty property, object value) { values[property] = value; }

        public void ResetValue(RadProperty property, ValueResetFlags flags) { values.Remove(property); }

        public Padding Padding { get; set; }
        public Size MinSize { get; set; }
        public RadAutoSizeMode AutoSizeMode { get; set; }
    }

    public class VisualElement : RadElement
    {
        public static readonly RadProperty BackColorProperty = new RadProperty("BackColor");
        public static readonly RadProperty ForeColorProperty = new RadProperty("ForeColor");

        public Color BackColor { get { return GetValue<Color>(BackColorProperty); } set { SetValue(BackColorProperty, value); } }
        public Color ForeColor { get { return GetValue<Color>(ForeColorProperty); } set { SetValue(ForeColorProperty, value); } }
    }

    /// <summary>The root of a control's element tree.</summary>
    public class RootRadElement : VisualElement
    {
        public bool ApplyShapeToControl { get; set; }
    }
}

namespace Telerik.WinControls.UI
{
    public class LightVisualElement : VisualElement
    {
        public static readonly RadProperty BorderColorProperty = new RadProperty("BorderColor");

        public Color BorderColor { get { return GetValue<Color>(BorderColorProperty); } set { SetValue(BorderColorProperty, value); } }
    }
}

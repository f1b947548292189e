/*
 * Exposes a runtime list of PropertySpec rows as properties to anything that asks through
 * ICustomTypeDescriptor. Each GetProperties call builds new PropertySpecDescriptor objects from
 * the specs and turns each spec's fields into attributes. A descriptor stores no value. Its reads
 * and writes go to the overridable OnGetValue and OnSetValue, so a bare PropertyBag always reports
 * defaults and drops edits until a subclass supplies storage. The remaining descriptor members
 * defer to TypeDescriptor's default handling of the bag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace WelbeTix
{
	/// <summary>
	/// Shows a list of PropertySpec rows in a PropertyGrid: the grid reads the rows through
	/// ICustomTypeDescriptor and reads and writes each value through GetValue and SetValue.
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		/// <summary>
		/// The list is read again on every GetProperties call, so a spec added or removed shows up
		/// in the next call. Descriptors already returned keep their old spec.
		/// </summary>
		private List<PropertySpec> m_properties = new List<PropertySpec>();
		private IWin32Window m_ownerWindow;

		public PropertyBag()
		{
		}

		public List<PropertySpec> Properties
		{
			get { return m_properties; }
		}

		/// <summary>
		/// The window that parents the dialogs the row editors open.
		/// </summary>
		public IWin32Window OwnerWindow
		{
			get { return m_ownerWindow; }
			set { m_ownerWindow = value; }
		}

		/// <summary>
		/// The grid reads a row: e.Value starts as the row's default.
		/// </summary>
		protected virtual void OnGetValue(PropertySpecEventArgs e)
		{
		}

		/// <summary>
		/// The grid sets a row to e.Value.
		/// </summary>
		protected virtual void OnSetValue(PropertySpecEventArgs e)
		{
		}

		/// <summary>
		/// A grid row for one PropertySpec.
		/// </summary>
		private class PropertySpecDescriptor : PropertyDescriptor
		{
			private PropertyBag m_bag;
			private PropertySpec m_spec;

			public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag, Attribute[] attributes)
				: base(spec.Name, attributes)
			{
				m_bag = bag;
				m_spec = spec;
			}

			public override Type ComponentType
			{
				// This is the runtime type, so a subclass such as PropertyTable reports itself
				// here.
				get { return m_bag.GetType(); }
			}

			public override bool IsReadOnly
			{
				// This is true only when ReadOnlyAttribute.Yes is among the attributes that
				// GetProperties passed in, which in practice means it came from spec.Attributes.
				get { return Attributes.Matches(ReadOnlyAttribute.Yes); }
			}

			public override Type PropertyType
			{
				get { return m_spec.PropertyType; }
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			public override object GetValue(object component)
			{
				// For a spec whose default is 1000, a subclass that leaves e.Value alone makes
				// this return 1000.
				PropertySpecEventArgs e = new PropertySpecEventArgs(m_spec, m_spec.DefaultValue);
				m_bag.OnGetValue(e);
				return e.Value;
			}

			public override void ResetValue(object component)
			{
			}

			public override void SetValue(object component, object value)
			{
				m_bag.OnSetValue(new PropertySpecEventArgs(m_spec, value));
				// ValueChanged is raised after OnSetValue returns, whatever the subclass did with
				// the value.
				OnValueChanged(component, EventArgs.Empty);
			}

			public override bool ShouldSerializeValue(object component)
			{
				object value = GetValue(component);
				// A null value, or a value equal to the spec default, counts as not worth
				// serializing.
				return value != null && !value.Equals(m_spec.DefaultValue);
			}
		}

		#region ICustomTypeDescriptor

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			List<PropertyDescriptor> props = new List<PropertyDescriptor>();

			foreach (PropertySpec spec in m_properties)
			{
				ArrayList attrs = new ArrayList();

				if (spec.Category != null)
					attrs.Add(new CategoryAttribute(spec.Category));
				if (spec.Description != null)
					attrs.Add(new DescriptionAttribute(spec.Description));
				// A name that Type.GetType cannot resolve adds no EditorAttribute, so the property
				// type's default editor stays.
				if (spec.EditorTypeName != null && Type.GetType(spec.EditorTypeName, false) != null)
					attrs.Add(new EditorAttribute(spec.EditorTypeName, typeof(UITypeEditor)));
				// Only a real TypeConverter is taken; any other type leaves the converter of the
				// value's type.
				if (spec.ConverterType != null && typeof(TypeConverter).IsAssignableFrom(spec.ConverterType))
					attrs.Add(new TypeConverterAttribute(spec.ConverterType));
				// These attributes are added last, so a ReadOnlyAttribute.Yes placed here is what
				// IsReadOnly finds.
				if (spec.Attributes != null)
					attrs.AddRange(spec.Attributes);

				// The attributes argument does not filter rows: each spec yields exactly one
				// descriptor.
				props.Add(new PropertySpecDescriptor(spec, this, (Attribute[])attrs.ToArray(typeof(Attribute))));
			}

			return new PropertyDescriptorCollection(props.ToArray());
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(new Attribute[0]);
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			// This builds the full collection just to take the first row, and an empty list gives
			// null.
			return m_properties.Count > 0 ? GetProperties()[0] : null;
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			// Returning the bag means the descriptors' GetValue and SetValue receive the bag as
			// their component.
			return this;
		}

		#endregion
	}
}

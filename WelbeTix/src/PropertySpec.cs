using System;

namespace WelbeTix
{
	/// <summary>
	/// One row of a PropertyBag: its name, value type, category, help text, default value and,
	/// when given, the editor and type converter that the PropertyGrid uses for it.
	/// </summary>
	public class PropertySpec
	{
		private string m_szName;
		private string m_szTypeName;
		private Type m_type;
		private string m_szCategory;
		private string m_szDescription;
		private object m_objDefaultValue;
		private string m_szEditorTypeName;
		private Type m_typeConverter;
		private Attribute[] m_attributes;

		public PropertySpec(string szName, Type type, string szCategory, string szDescription, object objDefaultValue)
		{
			m_szName = szName;
			m_type = type;
			m_szTypeName = type.AssemblyQualifiedName;
			m_szCategory = szCategory;
			m_szDescription = szDescription;
			m_objDefaultValue = objDefaultValue;
		}

		/// <summary>
		/// The type is given by name, for example "System.Int32".
		/// </summary>
		public PropertySpec(string szName, string szTypeName, string szCategory, string szDescription, object objDefaultValue)
			: this(szName, Type.GetType(szTypeName, false) ?? typeof(string), szCategory, szDescription, objDefaultValue)
		{
			m_szTypeName = szTypeName;
		}

		public PropertySpec(string szName, Type type, string szCategory, string szDescription, object objDefaultValue, Type editorType, Type typeConverterType)
			: this(szName, type, szCategory, szDescription, objDefaultValue)
		{
			m_szEditorTypeName = (editorType != null) ? editorType.AssemblyQualifiedName : null;
			m_typeConverter = typeConverterType;
		}

		/// <summary>
		/// An editor name that names no type leaves the row with the default editor of its type.
		/// </summary>
		public PropertySpec(string szName, Type type, string szCategory, string szDescription, object objDefaultValue, string szEditorTypeName, Type typeConverterType)
			: this(szName, type, szCategory, szDescription, objDefaultValue)
		{
			m_szEditorTypeName = szEditorTypeName;
			m_typeConverter = typeConverterType;
		}

		public string Name
		{
			get { return m_szName; }
		}

		public string TypeName
		{
			get { return m_szTypeName; }
		}

		public Type PropertyType
		{
			get { return m_type; }
		}

		public string Category
		{
			get { return m_szCategory; }
		}

		public string Description
		{
			get { return m_szDescription; }
		}

		public object DefaultValue
		{
			get { return m_objDefaultValue; }
		}

		public string EditorTypeName
		{
			get { return m_szEditorTypeName; }
		}

		public Type ConverterType
		{
			get { return m_typeConverter; }
		}

		/// <summary>
		/// Extra attributes for the row, for example ReadOnlyAttribute.Yes.
		/// </summary>
		public Attribute[] Attributes
		{
			get { return m_attributes; }
			set { m_attributes = value; }
		}
	}
}

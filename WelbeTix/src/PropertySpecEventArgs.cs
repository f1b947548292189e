using System;

namespace WelbeTix
{
	/// <summary>
	/// The row being read or set and its value.
	/// </summary>
	public class PropertySpecEventArgs : EventArgs
	{
		private PropertySpec m_property;
		private object m_objValue;

		public PropertySpecEventArgs(PropertySpec property, object objValue)
		{
			m_property = property;
			m_objValue = objValue;
		}

		public PropertySpec Property
		{
			get { return m_property; }
		}

		public object Value
		{
			get { return m_objValue; }
			set { m_objValue = value; }
		}
	}
}

using System;
using System.Collections;

namespace WelbeTix
{
	/// <summary>
	/// A PropertyBag that keeps its values in a table by row name and records which rows have
	/// changed. An edit made in the grid first raises m_eventBeforePropertySet; a handler that
	/// sets NoSet keeps the old value.
	/// </summary>
	public class PropertyTable : PropertyBag
	{
		private Hashtable m_values = new Hashtable();
		private Hashtable m_changed = new Hashtable();
		private bool m_bHasChanged = false;

		public event BeforePropertySetEvent m_eventBeforePropertySet;

		public PropertyTable()
		{
		}

		/// <summary>
		/// Setting a value marks its row as changed.
		/// </summary>
		public object this[string szKey]
		{
			get { return m_values[szKey]; }
			set
			{
				m_values[szKey] = value;
				SetPropChanged(szKey);
			}
		}

		/// <summary>
		/// True once any row has changed since the last ResetChangeTracking.
		/// </summary>
		public bool HasChanged
		{
			get { return m_bHasChanged; }
			set { m_bHasChanged = value; }
		}

		public bool HasPropChanged(string szKey)
		{
			return m_changed.ContainsKey(szKey) && (bool)m_changed[szKey];
		}

		public void SetPropChanged(string szKey)
		{
			SetPropChanged(szKey, true);
		}

		public void SetPropChanged(string szKey, bool bChanged)
		{
			m_changed[szKey] = bChanged;
			if (bChanged)
				m_bHasChanged = true;
		}

		public void ResetChangeTracking()
		{
			m_changed.Clear();
			m_bHasChanged = false;
		}

		/// <summary>
		/// Drops the rows and their values; the change flags stay, so a rebuilt bag can still
		/// show which rows were changed.
		/// </summary>
		public void ResetProperties()
		{
			Properties.Clear();
			m_values.Clear();
		}

		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			if (m_values.ContainsKey(e.Property.Name))
				e.Value = m_values[e.Property.Name];
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			BeforePropertySetEventArgs before = new BeforePropertySetEventArgs(e);
			if (m_eventBeforePropertySet != null)
				m_eventBeforePropertySet(this, before);
			if (before.NoSet)
				return;

			this[e.Property.Name] = e.Value;
		}
	}
}

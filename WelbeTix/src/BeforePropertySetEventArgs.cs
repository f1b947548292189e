using System;

namespace WelbeTix
{
	/// <summary>
	/// Raised before a property value is set, so handlers run first.
	/// </summary>
	public delegate void BeforePropertySetEvent(Object sender, BeforePropertySetEventArgs e);
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

	/// <summary>
	/// Carries the grid's pending edit to the before-set handlers; a handler sets NoSet to keep
	/// the old value.
	/// </summary>
	public class BeforePropertySetEventArgs : EventArgs
	{
		public PropertySpecEventArgs m_ePropertySpecEventArgs;
		public bool NoSet = false;

		public BeforePropertySetEventArgs(PropertySpecEventArgs e)
		{
			m_ePropertySpecEventArgs = e;
		}
	}
}

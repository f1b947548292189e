using System;

namespace WelbeTix
{
	/// <summary>
	/// Raised before a property value is set, so handlers run first.
	/// </summary>
	public delegate void BeforePropertySetEvent(Object sender, BeforePropertySetEventArgs e);
	public delegate void SelChangedEventHandler(object sender, EventArgs e);
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}

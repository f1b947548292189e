using System;
using System.Runtime.InteropServices;	// We need this.

namespace Monitors
{
	/// <summary>
	/// Win32 encapsulates an interface to pertenant Win32 APIs.  This class is 
	/// INTERNAL - Do not externalize it!
	/// </summary>
	internal class Win32
	{
		/// <summary>
		/// Return value of GetDriveType for a fixed local disk.
		/// </summary>
		public const uint DRIVE_FIXED = 3;
		///////////////////////////////////////////////////////////////////////
		// P/Invoke declarations.
		///////////////////////////////////////////////////////////////////////
		[DllImport("Kernel32.dll")]
		public static extern uint GetDriveType(
			string szRootPath);
	}

	public delegate void MonitorsChangeDetectedEventHandler(object sender, EventArgs e);

	/***************************************************************************
	*   class MachineMonitor
	*   
	*   Purpose
	*   The MachineMonitor class provides an abstraction point for event-driven  
	*		DDS monitors.  As of 05/12/04 this is limited to FileSystemMonitors.
	*/
	/// <summary>
	/// MachineMonitor is a base class for concrete monitors.
	/// </summary>
	public class MachineMonitor
	{
		/// <summary>
		/// Derived monitors raise Changed through OnChanged.
		/// </summary>
		public MachineMonitor()
		{
		}

		//-----------------------------------------------------------------------
		// Delegates and Events
		//-----------------------------------------------------------------------
		public event MonitorsChangeDetectedEventHandler Changed;

		//-----------------------------------------------------------------------
		// Protected methods
		//-----------------------------------------------------------------------
		protected virtual void OnChanged(EventArgs e)
		{
			// Raises Changed with this instance as sender; nothing happens while there are no
			// subscribers.
			if (Changed != null)
			{
				Changed(this, e);
			}
		}		
	}

}

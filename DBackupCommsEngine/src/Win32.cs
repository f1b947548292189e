using System;
using Microsoft.Win32.SafeHandles;

namespace DBackupCommsEngine
{
	/// <summary>
	/// The one Win32 call of the comms engine, done the managed way: closes a file handle that
	/// the data store handed out.
	/// </summary>
	internal class Win32
	{
		public static bool CloseHandle(IntPtr hObject)
		{
			new SafeFileHandle(hObject, true).Dispose();
			return true;
		}
	}
}

using System;
using System.IO;

namespace DBackupCommsEngine
{
	/// <summary>
	/// What the summary report tells of one backup set, read from its set file (*.lbs in the
	/// client's store folder): "key=value" lines, of which Name, Flags (hex, the
	/// Globals.BackupSetGlobals flags) and Log (the set's job log file) are read here.
	/// </summary>
	public class BackupSetInfo
	{
		public string _setPathname;
		public string _setName;
		private uint _flags;
		private string _logPathname;
		private bool _exists;

		public BackupSetInfo(string szSetPathname)
		{
			_setPathname = szSetPathname;
			_setName = Path.GetFileNameWithoutExtension(szSetPathname);
			_exists = File.Exists(szSetPathname);
			if (!_exists)
			{
				return;
			}
			foreach (string line in File.ReadAllLines(szSetPathname))
			{
				int i = line.IndexOf('=');
				if (i < 0)
				{
					continue;
				}
				string value = line.Substring(i + 1);
				switch (line.Substring(0, i))
				{
					case "Name":
						_setName = value;
						break;
					case "Flags":
						_flags = Convert.ToUInt32(value, 16);
						break;
					case "Log":
						_logPathname = value;
						break;
				}
			}
		}

		public bool Exists
		{
			get { return _exists; }
		}

		public bool IsScheduled
		{
			get { return (_flags & Globals.BackupSetGlobals.m_uiBackupSetFlags_Scheduled) != 0; }
		}

		public string CompleteStatus
		{
			get { return ((_flags & Globals.BackupSetGlobals.m_uiBackupSetFlags_Incomplete) != 0) ? "Incomplete" : "Complete"; }
		}

		public string WarningStatus
		{
			get { return ((_flags & Globals.BackupSetGlobals.m_uiBackupSetFlags_Warnings) != 0) ? "Warnings" : "None"; }
		}

		/// <summary>The set's job log, or null when it has none.</summary>
		public string LogXmlPathname
		{
			get { return (_logPathname != null && File.Exists(_logPathname)) ? _logPathname : null; }
		}
	}
}

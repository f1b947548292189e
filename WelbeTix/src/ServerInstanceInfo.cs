using System;
using System.Configuration;

namespace WelbeTix
{
	public class ServerInstanceInfo
	{
		/// <summary>
		/// Returns an empty string when the InstanceName setting is missing or blank; surrounding
		/// whitespace is trimmed.
		/// </summary>
		public static string InstanceName
		{
			get 
			{
				string szInstanceName = "";

				if (System.Configuration.ConfigurationManager.AppSettings["InstanceName"] != null && System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim().Length > 0)
				{
					szInstanceName = System.Configuration.ConfigurationManager.AppSettings["InstanceName"].Trim();
				}
				return szInstanceName;
			}
		}

		/// <summary>
		/// Registry key that holds this server instance's settings; a named instance gets
		/// " - " and its name after the base key.
		/// </summary>
		public static string InstanceRegistryKey
		{
			get
			{
				string registryPath = "Software\\TelroLin Software\\ObnoTra\\ObnoTra Server";

				if (InstanceName.Length > 0)
				{
					registryPath = registryPath + " - " + InstanceName;
				}
				return registryPath;
			}
		}
	}
}

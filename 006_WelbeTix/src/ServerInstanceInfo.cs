using System;
using System.Configuration;

namespace WelbeTix
{
	internal class ServerInstanceInfo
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
	}
}

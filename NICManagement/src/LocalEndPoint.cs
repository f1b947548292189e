/*
 * Turns a NIC affinity setting into a local IP address or endpoint to bind to, and logs each step
 * through an LBLogger. Both public methods take the same path. The setting "Any", in any letter
 * case, returns the wildcard address at once. Otherwise, when the system reports a network, the
 * host name is resolved, every resolved address is logged, and the setting is matched either as a
 * dotted address or as an index into that list. When nothing matches, or no network is present,
 * the result is null.
 */
using System;
using System.Net;
using System.Windows.Forms;
using DDSErrorLib;

namespace NICManagement
{
	public class LocalEndPoint
	{
		/// <summary>
		/// Logger created per instance from the source name the caller passes in; every lookup
		/// message goes through it.
		/// </summary>
		private LBLogger m_log;
		public LocalEndPoint(string szLoggingSource)
		{
			m_log = new LBLogger(szLoggingSource);
		}

		public IPAddress GetLocalIPAddress(string szNICAffinity)
		{
			m_log.Log("NICAffinity = "+szNICAffinity);
			if (String.Compare(szNICAffinity, "Any", true)==0)
			{
				m_log.Log("Binding to all available IP Addresses.");
				return IPAddress.Any;
			}

			IPAddress localAddress = null;
			if (SystemInformation.Network)
			{
				System.Diagnostics.Trace.WriteLine("DDSServerListener attempting to enumerate NIC...");
				IPHostEntry entry = Dns.Resolve(Dns.GetHostName());
				m_log.Log("HostName: "+entry.HostName);

				for (int i=0; i!=entry.AddressList.Length; i++)
				{
					m_log.Log(String.Format("Found NIC ({0:d}) - {1}", i, entry.AddressList[i].ToString()));
				}

				// A '.' marks the setting as an address string; anything else is parsed as an
				// integer index, so "1" picks the second resolved address.
				bool bAddressSpecified = szNICAffinity.IndexOf('.')!=-1;
				if (bAddressSpecified)
				{
					for (int i=0; i!=entry.AddressList.Length; i++)
					{
						// Matching compares string forms, so the setting must be written exactly
						// as ToString renders the address; if several addresses match, the last
						// one wins.
						if (entry.AddressList[i].ToString() == szNICAffinity)
						{
							localAddress = entry.AddressList[i];
						}
					}
				}
				else
				{
					// If we are given an integer, we are probably trying to address a NIC Card by it's number.
					int iNICIndex = Convert.ToInt32(szNICAffinity);
					// Only the upper bound is checked; with two resolved addresses, index 2 or 3
					// leaves the result null.
					if (iNICIndex < entry.AddressList.Length)
					{
						localAddress = entry.AddressList[iNICIndex];
					}
				}
				if (localAddress != null)
				{
					string szIPAddress = localAddress.ToString();
					// A loopback result is still returned; here it is only logged as a sign that
					// the network is not connected.
					if (szIPAddress!= IPAddress.Loopback.ToString())
					{
						m_log.Log("Found preferred NIC "+szIPAddress);
					}
					else
					{
						m_log.Log("Loopback detected.  Network not connected.");
					}
				}
				else
				{
					m_log.Log("Not found");
					m_log.Log(String.Format("Preferred NIC {0} not found.", szNICAffinity));
				}
			}
			return localAddress;
		}

		/// <summary>
		/// Follows the same lookup as GetLocalIPAddress, but pairs the chosen address with iPort
		/// into an endpoint.
		/// </summary>
		public IPEndPoint GetLocalEndPoint(string szNICAffinity, int iPort)
		{
			m_log.Log("NICAffinity = "+szNICAffinity);
			if (String.Compare(szNICAffinity, "Any", true)==0)
			{
				m_log.Log("Binding to all available IP Addresses.");
				return new IPEndPoint(IPAddress.Any, iPort);
			}

			IPEndPoint localEP = null;
			if (SystemInformation.Network)
			{
				System.Diagnostics.Trace.WriteLine("DDSServerListener attempting to enumerate NIC...");
				IPHostEntry entry = Dns.Resolve(Dns.GetHostName());
				m_log.Log("HostName: "+entry.HostName);

				for (int i=0; i!=entry.AddressList.Length; i++)
				{
					m_log.Log(String.Format("Found NIC ({0:d}) - {1}", i, entry.AddressList[i].ToString()));
				}

				bool bAddressSpecified = szNICAffinity.IndexOf('.')!=-1;
				if (bAddressSpecified)
				{
					for (int i=0; i!=entry.AddressList.Length; i++)
					{
						if (entry.AddressList[i].ToString() == szNICAffinity)
						{
							localEP = new IPEndPoint(entry.AddressList[i], iPort);
						}
					}
				}
				else
				{
					// If we are given an integer, we are probably trying to address a NIC Card by it's number.
					// Note: This actually has turned out to be a very unreliable means of addressing NIC cards

					int iNICIndex = Convert.ToInt32(szNICAffinity);
					if (iNICIndex < entry.AddressList.Length)
					{
						localEP = new IPEndPoint(entry.AddressList[iNICIndex], iPort); 
					}
				}
				if (localEP != null)
				{
					string szIPAddress = localEP.Address.ToString();
					if (szIPAddress!= IPAddress.Loopback.ToString())
					{
						m_log.Log("Found preferred NIC "+szIPAddress);
					}
					else 	
					{
						m_log.Log("Loopback detected.  Network not connected.");
					}
				}
				else
				{
					m_log.Log("Not found");
					m_log.Log(String.Format("Preferred NIC {0} not found.", szNICAffinity));
				}
			}
			return localEP;
		}
	}
}

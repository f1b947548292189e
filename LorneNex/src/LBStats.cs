/*
 * Keeps a table of named statistic values that several threads can share, and renders it as XML.
 * Each read and write locks the table's SyncRoot. AddStat sums only stored int, long or double
 * values and leaves other types unchanged. GetStatsXml walks the table under the same lock and
 * looks up display text for each stat in a resource table.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Resources;
using DDSErrorLib;
using System.Xml;
using System.Text;
using System.IO;

namespace LorneNex
{
	public class LBStats
	{
		/// <summary>
		/// Maps stat name to boxed value.
		/// </summary>
		private Hashtable m_htStats = new Hashtable();

		public LBStats()
		{
		}
		
		/// <summary>
		/// A name already present keeps its current value.
		/// </summary>
		public void RegisterStat(string szName, object oInitialValue)
		{
			lock(m_htStats.SyncRoot)
			{
				//only register once
				if ( false == m_htStats.ContainsKey(szName) )
				{
					m_htStats[szName] = oInitialValue;
				}
			}
		}

		public void AddStat(string szName, object oVal)
		{
			object oCurrentValue;
			
			lock(m_htStats.SyncRoot)
			{
				oCurrentValue = m_htStats[szName];
				// A missing name stores oVal as given, so AddStat can also create a stat.
				if ( null == oCurrentValue )
				{
					m_htStats[szName] = oVal;
				}
				else if ( oCurrentValue.GetType() == typeof(System.Int32) )
				{
					// oVal must be boxed as the same type as the stored value; e.g. a stored int 5
					// plus int 3 gives 8.
					oCurrentValue = ((int)oCurrentValue + (int)oVal);
					m_htStats[szName] = oCurrentValue;
				}
				else if ( oCurrentValue.GetType() == typeof(System.Int64) )
				{
					oCurrentValue =  ((long)oCurrentValue + (long)oVal);
					m_htStats[szName] = oCurrentValue;
				}
				else if ( oCurrentValue.GetType() == typeof(System.Double) )
				{
					oCurrentValue = ((double)oCurrentValue + (double)oVal);
					m_htStats[szName] = oCurrentValue;
				}
			}
		}

		public void SetStat(string szName , object oVal)
		{
			lock(m_htStats.SyncRoot)
			{
				m_htStats[szName] = oVal;
			}
		}
		
		/// <summary>
		/// Returns null when the name is not present.
		/// </summary>
		public object GetStat(string szName)
		{
			object oVal=null;
			
			lock(m_htStats.SyncRoot)
			{
				oVal = m_htStats[szName];
			}

			return oVal;
		}
		
		public string GetStatsXml()
		{
			StringBuilder	sb = new StringBuilder();
			StringWriter	sw= new StringWriter(sb);
			XmlTextWriter	xtw=new XmlTextWriter(sw);
			
			try
			{
				Assembly			a=this.GetType().Assembly;
				ResourceManager		rm;
				IDictionaryEnumerator de;
				
				rm = new ResourceManager("LorneNex.ServerStatStrings", System.Reflection.Assembly.GetExecutingAssembly());
				
				// The lock is held across the whole walk so other threads cannot change the table
				// while it is enumerated.
				lock(m_htStats.SyncRoot)
				{
					xtw.WriteStartDocument(true);
					xtw.WriteStartElement("Stats","http://www.ixranix.com");
					de = m_htStats.GetEnumerator();
	
					while (de.MoveNext())
					{
						xtw.WriteStartElement("Stat");
						
							xtw.WriteStartElement("Name");
								// Resource keys are the stat name plus a suffix; e.g. stat "Hits"
								// reads "Hits_Name".
								xtw.WriteString(rm.GetString(de.Key + "_Name"));
							xtw.WriteEndElement();
							xtw.WriteStartElement("Description");
								xtw.WriteString(rm.GetString(de.Key + "_Description"));
							xtw.WriteEndElement();
							xtw.WriteStartElement("Group");
								xtw.WriteString(rm.GetString(de.Key + "_Group"));
							xtw.WriteEndElement();
							xtw.WriteStartElement("Value");
								xtw.WriteString(de.Value.ToString());
							xtw.WriteEndElement();
							xtw.WriteStartElement("Type");
								xtw.WriteString(de.Value.GetType().ToString());
							xtw.WriteEndElement();

						xtw.WriteEndElement();
					}
					xtw.WriteEndElement();
					xtw.WriteEndDocument();
				}//lock
			}
			catch(Exception e)
			{
				// On failure the exception is logged and whatever XML was already written is still
				// returned.
				LBLogger lb = new LBLogger("Stats");
				lb.LogException(e);
			}
			finally
			{
				if (xtw != null )
				{
					xtw.Close();
					xtw=null;
				}
				if ( sw != null )
				{
					sw.Close();
					sw = null;
				}
			}
			// Read after the writers are closed, so their buffered output has reached sb.
			return sb.ToString();
		}
	}
}

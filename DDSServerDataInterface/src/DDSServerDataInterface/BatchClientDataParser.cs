/*
 * Loads an XML batch of object elements and turns each one, one per call, into OLE DB command
 * parameters plus a matching ",name=@name" list. Parse must run before GetNextParameterSet. The
 * caller holds the enumerator between calls and passes null to start.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Xml;

namespace DDSServerDataInterface
{
	public class BatchClientDataParser
	{
		protected XmlNamespaceManager m_nsmgr;
		protected XmlDocument m_doc = new XmlDocument();

		private string[] m_PossibleKeys =
			new string[] {"oParentPath", "oPolicy", "oComment", "oID"};

		public BatchClientDataParser()
		{
			Init();
		}

		protected void Init()
		{
			try
			{
				m_nsmgr = new XmlNamespaceManager(m_doc.NameTable);
				// Every query uses prefix x for this namespace, so elements outside it are never
				// matched.
				m_nsmgr.AddNamespace("x", "http://www.ixranix.com");
			}
			catch
			{
				throw;
			}
		}

		public void Parse(string szData)
		{
			LoadFromString(szData);
			Init();
		}

		public bool GetNextParameterSet(ref IEnumerator ienum, ref OleDbCommand command, 
			StringBuilder sbParamList)
		{
			bool fResult = false;

			// A null enumerator marks the first call, which selects every object element under the
			// root objects element.
			if (ienum == null)
			{
				XmlNodeList nodelist = 
					m_doc.SelectNodes("/x:objects/x:object", m_nsmgr);

				ienum = nodelist.GetEnumerator();
			}

			if (ienum == null)
			{
				throw new FormatException("There was a problem parsing the batch client data from SysaRia.");
			}

			// Returns false once all objects are consumed. Keys are looked up in the array's
			// order, so parameter order follows m_PossibleKeys, not document order.
			if (ienum.MoveNext())
			{
				fResult = true;
			
				XmlNode objectNode = (XmlNode)ienum.Current;
			
				for (int j = 0; j != m_PossibleKeys.Length; j++)
				{
					XmlNode ValueNode = 
						objectNode.SelectSingleNode("x:" + m_PossibleKeys[j], m_nsmgr);

					if (ValueNode != null)
						AddParam(ValueNode.Name, ValueNode.InnerText, ref command, sbParamList);
				}
			}

			return fResult;
		}

		private void AddParam(string szKey, object oValue, ref OleDbCommand command, 
			StringBuilder sb)
		{
			OleDbType type = OleDbType.Char;

			// Only an exact "oID" name becomes an integer parameter and stays out of the list. For
			// example, oPolicy adds ",oPolicy=@oPolicy".
			if (string.Compare(szKey, "oID") == 0)
			{
				type = OleDbType.Integer;
				OleDbParameter param = command.Parameters.Add("@" + szKey, type);
				param.SourceColumn = szKey;
				param.Value = oValue;
				param.SourceVersion = DataRowVersion.Original;
			}
			else
			{
				OleDbParameter param = command.Parameters.Add("@" + szKey, type);
				param.SourceColumn = szKey;
				param.Value = oValue.ToString();
				sb.Append(",");
				sb.Append(szKey);
				sb.Append("=@");
				sb.Append(szKey);
			}
		}

		private void LoadFromString(string szXML)
		{
			StringReader sr = null;
			XmlTextReader xr = null;

			try
			{
				sr = new StringReader(szXML);
				xr = new XmlTextReader(sr);
				// External resources such as DTDs are not resolved while loading.
				xr.XmlResolver = null;
				m_doc.Load(xr);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (xr != null)
					xr.Close();

				if (sr != null)
					sr.Close();
			}
		}
	}
}

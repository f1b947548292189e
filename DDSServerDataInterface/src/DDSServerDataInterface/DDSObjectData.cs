/*
 * Stores and reads rows of an Access database's Objects and Events tables through the Jet OLE DB
 * provider, taking requests as small XML documents and returning rows as XML or status codes.
 * Every request passes through ParseRequestParameters, which flattens child elements into a
 * Hashtable keyed by element name. Each public method then checks the key count and the required
 * keys, builds a query and either writes XML into the caller's StringBuilder or returns a DDSERROR
 * value. The constructor resolves the database path once. The insert methods share m_iDataID and
 * m_cmdGetIdentity with the OnRowUpdated handler, so calls on one instance should not overlap.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Collections;
using System.Data;
using System.Data.OleDb;

using System.IO;
using System.Xml;

using Microsoft.Win32;

using DDSErrorLib;
using WelbeTix;
using DDSDataInterface;

namespace DDSServerDataInterface
{
	/// <summary>
	/// One instance serves every request for one server. The database path and computer name are
	/// fixed at construction, and each method opens and closes its own connection.
	/// </summary>
	public class DDSObjectData
	{
		// Constants
		static private int      CNS_LENGTH      = 36;
		static private string   TABLE_NAME      = "Objects";
		/// <summary>
		/// Column names of the Objects table. They index DataRow columns and bind parameters
		/// through SourceColumn, so each must match a database column name exactly.
		/// </summary>
		static private string   ID              = "oID";
		static private string   DATE_CREATED    = "oDateCreated";
		static private string   LAST_MODIFIED   = "oLastModified";
		static private string   LAST_ACCESSED   = "oLastAccessed";
		static private string   NAME            = "oName";
		static private string   TYPE            = "oType";
		static private string   PARENT_PATH     = "oParentPath";
		static private string   POLICY          = "oPolicy";
		static private string   EXTRA_DATA      = "oExtraData";
		static private string   COMMENTS        = "oComments";

		// This object identifies the object as a server
		public const int        TYPE_SERVER     = 1;
		// This object identifies the object as a client
		public const int        TYPE_CLIENT     = 3;

		private const string    SERVERS_ROOT    = "ObnoTra Servers";
		private const string    CLIENTS_ROOT    = "ObnoTra Clients";

		// members
		private String          m_szDatabasePathname    = @"c:\LBServerDB_V3.mdb";
		/// <summary>
		/// Holds the result of AddObjectRecord and AddEventRecord. The method sets it to an error
		/// code first, and OnRowUpdated overwrites it with the new row's identity when an insert
		/// succeeds.
		/// </summary>
		private int             m_iDataID               = -1;
		/// <summary>
		/// Written as the server attribute on the root element by GetChildObjectData and
		/// GetEventRecords.
		/// </summary>
		private string          m_szComputerName        = null;
		private LBLogger        m_log = new LBLogger("Server");

		// hack to allow for getting identity after an insert
		private OleDbCommand m_cmdGetIdentity = null;

		/// <summary>
		/// Picked from the request's scope value in GetObjectData. POLICY limits the query to four
		/// columns, and ALL selects every column.
		/// </summary>
		public enum DATASCOPE : int
		{
			DATASCOPE_ALL       = 0,
			DATASCOPE_POLICY    = 1
		}

		/// <summary>
		/// The default path is two directories above the assembly file. For example, an assembly at
		/// C:\App\bin\Server.exe gives C:\App\Data\LBServerDB_V3.mdb. A registry value can then
		/// replace that path.
		/// </summary>
		public DDSObjectData ( string szComputerName )
		{
			// Any failure here is only logged, and the path keeps the value it had when the
			// exception was thrown.
			try
			{
				// Build the path from the instance name that was passed in
				System.IO.DirectoryInfo diCurrExecutingApp = new System.IO.DirectoryInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
				string szBasePath = diCurrExecutingApp.Parent.Parent.FullName;
                m_szDatabasePathname = string.Format(@"{0}\{1}", szBasePath, @"Data\LBServerDB_V3.mdb");
                    
				// Runs after the default path is built, so a registry setting takes precedence
				// over it.
				this.InitFromRegistry();
				m_log.Log("Server Database Path: " + m_szDatabasePathname);
			}
			catch ( Exception e )
			{
				m_log.LogException(e);
			}
			// Assigned after the catch block, so the name is set even when path resolution fails.
			m_szComputerName = szComputerName;
		}

		/// <summary>
		/// Opens the instance key under HKEY_LOCAL_MACHINE read-only. When the key is missing, rk
		/// stays null and GetValue throws; that exception is caught and logged, and the path is
		/// left unchanged.
		/// </summary>
		private void InitFromRegistry ( )
		{
			RegistryKey    rk = null;

			try
			{
				// ServerInstanceInfo supplies the registry path of this server instance.
				string szInstanceRegistryKey = ServerInstanceInfo.InstanceRegistryKey;

				rk = Registry.LocalMachine.OpenSubKey ( szInstanceRegistryKey, false );

				// Set custom path first, if it exists
				object obj = rk.GetValue ( "DatabasePath" );
				// An absent or empty DatabasePath value keeps the path derived from the assembly
				// location.
				if ( (obj != null) && (obj.ToString().Length > 0) )
				{
					// The registry value names a folder, and the file name is appended. For
					// example, D:\Db becomes D:\Db\LBServerDB_V3.mdb.
					m_szDatabasePathname = Path.Combine(obj.ToString(), "LBServerDB_V3.mdb");
				}

			}
			catch ( Exception ex )
			{
				m_log.LogException(ex);
			}
			finally
			{
				// rk stays null if OpenSubKey found nothing or threw, so the key is closed only
				// when it was opened.
				if ( rk != null )
				{
					rk.Close();
				}
			}
		}

		/// <summary>
		/// Returns a new connection that is not yet open and is never null. Each caller opens and
		/// closes its own.
		/// </summary>
		private OleDbConnection GetConnection ( )
		{
			string szConnect = "Provider=Microsoft.Jet.OLEDB.4.0;"+
							   "Data Source=" + m_szDatabasePathname;

			return new OleDbConnection(szConnect);
		}

		// Turns a comma separated list into a list of validated integers
		private static string ToIntegerList ( string sz )
		{
			// Splitting an empty string yields one empty part, which int.Parse rejects, so an
			// empty list throws instead of producing IN().
			string[] szParts = sz.Split(',');
			for ( int i = 0; i != szParts.Length; i++ )
			{
				// Each part is parsed and reprinted, so only integer text reaches the SQL. For
				// example, " 3, 07,12" becomes "3,7,12". Non-numeric parts throw FormatException,
				// and out-of-range parts throw OverflowException.
				szParts[i] = int.Parse(szParts[i].Trim()).ToString();
			}
			return string.Join(",", szParts);
		}

		// Returns the column names of the Objects table
		private static List<string> GetObjectColumns ( OleDbConnection dbConn )
		{
			List<string> lsColumns = new List<string>();
			// With CommandBehavior.SchemaOnly the reader returns column metadata without reading
			// any rows.
			OleDbCommand cmdSchema = new OleDbCommand("SELECT * FROM " + TABLE_NAME, dbConn);
			using ( OleDbDataReader reader = cmdSchema.ExecuteReader(CommandBehavior.SchemaOnly) )
			{
				for ( int i = 0; i != reader.FieldCount; i++ )
				{
					// Names come back as the database spells them. UpdateRecordFields matches
					// request keys against them case-insensitively.
					lsColumns.Add(reader.GetName(i));
				}
			}
			return lsColumns;
		}

		//
		// Import Methods
		//
		public bool ParseRequestParameters ( string sz, out Hashtable ht )
		{
			// Stays false on any exception, and the catch block swallows the exception.
			bool            fRet  = false;
			StringReader    sr    = null;

			// Created before parsing, so callers always get a non-null table. After a failure it
			// may hold the entries read before the error.
			ht  = new Hashtable ( );

			try
			{
				// Parse Request
				sr = new StringReader(sz);
				XmlTextReader reader = new XmlTextReader(sr);
				// With no resolver, DTDs and external entities referenced by the request are not
				// fetched.
				reader.XmlResolver = null;
				// A malformed document throws partway through; the exception is swallowed and fRet
				// stays false.
				ParseRequest(reader, ht);
				fRet = true;
			}
			catch
			{
			}
			finally
			{
				if ( sr != null )
				{
					sr.Close();
				}
			}

			return fRet;
		}

		/// <summary>
		/// Walks every node and maps element names to text. For example,
		/// &lt;r&gt;&lt;scope&gt;policy&lt;/scope&gt;&lt;objecttype&gt;3&lt;/objecttype&gt;&lt;/r&gt;
		/// yields {scope:"policy", objecttype:"3"}. A repeated element name overwrites the earlier
		/// value without raising the key count. Nested elements below the root also become keys.
		/// </summary>
		private void ParseRequest ( XmlReader reader, Hashtable ht )
		{
			// Tracks the most recently opened element, so text always goes to that element, even
			// text that follows a closed child.
			string szParent = "";

			while ( reader.Read() )
			{
				switch ( reader.NodeType )
				{
					case XmlNodeType.Element:
						// Top level element must have text so we will
						// not add it to the Hashtable.  We will, however,
						// keep track of it in case we need its name.
						szParent = reader.Name;
						// The root element is not added here, but text placed directly inside the
						// root still adds the root through ProcessText.
						if ( reader.Depth > 0 ) // not Element.depth = 0
						{
							// An empty element still counts as a key with value "". Any text that
							// follows replaces the empty value.
							ht[reader.Name] = "";
						}
						// Steps past the attributes without reading them, so attributes never
						// reach the table.
						while ( reader.MoveToNextAttribute() ) // Read the attributes.
						{
						}
						break;
					case XmlNodeType.Text:
						ProcessText ( szParent, reader, ht );
						break;
				}
			}
		}

		private void ProcessText ( string szElement, XmlReader reader, Hashtable ht )
		{
			// Overwrites any earlier value for this element.
			ht[szElement] = reader.Value;
		}

		/// <summary>
		/// Adds a client row for each name in szClients that has no type-3 row yet. Names are
		/// compared case-insensitively, so "PC1" matches a stored "pc1". A name listed twice and
		/// not yet stored is added twice.
		/// </summary>
		public void EnsureClientsAreRegistered ( string[] szClients )
		{
			OleDbConnection   dbConn        = null;
			OleDbDataReader   dataReader    = null;

			try
			{
				dbConn = GetConnection();
				if ( dbConn != null )
				{
					dbConn.Open();

					// Find all clients in the database
					OleDbCommand cmdStored;
					// The type value is a compile-time integer constant, so nothing from the
					// caller enters this SQL.
					cmdStored = new OleDbCommand("SELECT oName FROM Objects WHERE oType = " + TYPE_CLIENT.ToString(), dbConn);
					dataReader = cmdStored.ExecuteReader();

					List<string>    lsStored    = new List<string>();
					List<string>    lsOrphaned  = new List<string>();
					while ( dataReader.Read() )
					{
						lsStored.Add(dataReader.GetString(0));
					}
					// Closed before AddOrphanedClient reuses dbConn, because an open data reader
					// blocks other commands on the same connection.
					dataReader.Close();
					dataReader = null;

					// Each requested name is checked against the whole stored list, so the cost
					// grows with the product of the two counts.
					for ( int iMaster = 0; iMaster != szClients.Length; iMaster++ )
					{
						bool fFound = false;

						for ( int iStored = 0; iStored != lsStored.Count; iStored++ )
						{
							if ( string.Compare(szClients[iMaster], lsStored[iStored], true) == 0 )
							{
								fFound = true;
								break;
							}
						}

						if ( !fFound )
						{
							lsOrphaned.Add(szClients[iMaster]);
						}
					}

					// if there are any makeshift clients add them
					// to the database
					if ( lsOrphaned.Count > 0 )
					{
						this.AddOrphanedClient(lsOrphaned.ToArray(), dbConn);
					}
				}
			}
			catch ( Exception ex )
			{
				// Exceptions propagate to the caller once the finally block has closed the
				// connection and the reader.
				throw ex;
			}
			finally
			{
				if ( dbConn != null )
				{
					dbConn.Close();
					dbConn = null;
				}
				if ( dataReader != null )
				{
					dataReader.Close();
					dataReader = null;
				}
			}
		}

		/// <summary>
		/// Uses a DataAdapter to insert one row per name with the current time in all three date
		/// columns, type TYPE_CLIENT, and an empty parent path and policy. oID is not in the insert
		/// list.
		/// </summary>
		private void AddOrphanedClient ( string[] szClients, OleDbConnection dbConn )
		{
			OleDbDataAdapter    adapter = new OleDbDataAdapter("SELECT * FROM Objects", dbConn);

			// OLE DB binds the ? markers by position, so the parameters must be added in the same
			// order as the column list.
			adapter.InsertCommand = new OleDbCommand(@"INSERT INTO Objects (oDateCreated, oLastModified, oLastAccessed, oName, oType, oParentPath, oPolicy) Values(?,?,?,?,?,?,?)", dbConn);
			adapter.InsertCommand.CommandType = System.Data.CommandType.Text;
			adapter.InsertCommand.Parameters.Add("@oDateCreated", OleDbType.Date).SourceColumn = DATE_CREATED;
			adapter.InsertCommand.Parameters.Add("@oLastModified", OleDbType.Date).SourceColumn = LAST_MODIFIED;
			adapter.InsertCommand.Parameters.Add("@oLastAccessed", OleDbType.Date).SourceColumn = LAST_ACCESSED;
			adapter.InsertCommand.Parameters.Add("@oName", OleDbType.Char).SourceColumn = NAME;
			adapter.InsertCommand.Parameters.Add("@oType", OleDbType.Integer).SourceColumn = TYPE;
			adapter.InsertCommand.Parameters.Add("@oParentPath", OleDbType.Char).SourceColumn = PARENT_PATH;
			adapter.InsertCommand.Parameters.Add("@oPolicy", OleDbType.Char).SourceColumn = POLICY;

			DataSet ds = new DataSet();
			// Fills the table first so it has the Objects columns that NewRow and the row indexers
			// need. This reads every existing row.
			adapter.Fill(ds, TABLE_NAME);

			DataRow row;
			foreach ( string szClient in szClients )
			{
				row = ds.Tables[TABLE_NAME].NewRow();
				row[DATE_CREATED] = System.DateTime.Now;
				row[LAST_MODIFIED] = System.DateTime.Now;
				row[LAST_ACCESSED] = System.DateTime.Now;
				row[NAME] = szClient;
				row[TYPE] = TYPE_CLIENT;
				string szParent = "";
				row[PARENT_PATH] = szParent;
				row[POLICY] = "";
				ds.Tables[TABLE_NAME].Rows.Add(row);
			}
			// Update runs InsertCommand once for each added row and copies values through each
			// parameter's SourceColumn.
			adapter.Update(ds, TABLE_NAME);
		}

		//
		// Export Methods
		//
		public DDSErrors.DDSERROR GetObjectData ( string szOptions, ref StringBuilder sb )
		{
			// Let's set up the default out return values
			DDSErrors.DDSERROR retVal    = DDSErrors.DDSERROR.ERROR_DATABASE;
			OleDbConnection dbConn    = null;
			OleDbDataReader dataReader = null;
			// Wraps the caller's builder, so the XML is appended after anything sb already holds.
			StringWriter    sWriter = new StringWriter (sb);
			XmlTextWriter   xmlWriter = new XmlTextWriter (sWriter);

			try
			{
				Hashtable htRequest = null;
				// Requires exactly three keys: scope, objecttype and clientname. An extra or
				// repeated child element makes the count wrong, and the method returns
				// ERROR_BAD_PARAM.
				if ( ParseRequestParameters(szOptions, out htRequest) && (htRequest.Count == 3) )
				{
					object objScope = htRequest["scope"];
					object objType  = htRequest["objecttype"];
					object objName  = htRequest["clientname"];

					if ( (objScope != null) && (objType != null) && (objName != null) )
					{
						// Only the exact lower-case "policy" selects POLICY scope. Any other
						// value, including "Policy", selects all columns.
						DATASCOPE  dataScope    = (string.Compare(objScope.ToString(), "policy", false) == 0) ? DATASCOPE.DATASCOPE_POLICY : DATASCOPE.DATASCOPE_ALL;
						// Non-numeric text throws here, and the catch block turns that into
						// ERROR_DATABASE rather than ERROR_BAD_PARAM.
						int        iObjectType  = int.Parse(objType.ToString());

						// Open the database
						dbConn = GetConnection();
						if ( dbConn != null )
						{
							dbConn.Open();

							string    szSql = "SELECT ";
							if ( dataScope == DATASCOPE.DATASCOPE_ALL )
							{
								szSql += "*";
							}
							else
							{
								szSql += "oID, oLastModified, oPolicy, oParentPath";
							}
							// The object type goes into the SQL as the parsed integer, and the
							// client name is bound to the ? parameter. For example, policy scope,
							// type 3 and client "pc1" gives SELECT oID, oLastModified, oPolicy,
							// oParentPath FROM Objects WHERE oType = 3 AND oName = ?.
							szSql += " FROM Objects WHERE oType = " + iObjectType.ToString() + " AND oName = ?";

							OleDbCommand cmdStored =  new OleDbCommand(szSql, dbConn);
							cmdStored.Parameters.Add("@oName", OleDbType.VarWChar).Value = objName.ToString();
							dataReader = cmdStored.ExecuteReader();

							xmlWriter.WriteStartDocument(true);
							xmlWriter.WriteStartElement("objects", "http://www.ixranix.com");

							// Set once the query has run, so a query with no matching rows yields
							// an empty objects element and ERROR_NOT_FOUND.
							retVal = DDSErrors.DDSERROR.ERROR_NOT_FOUND;

							while ( dataReader.Read() )
							{
								xmlWriter.WriteStartElement("object");

								// Policy text is held back and written after all other fields, so
								// each object element ends with exactly one trimmed oPolicy child.
								StringBuilder    sbPolicy = new StringBuilder();
								for ( int i = 0; i != dataReader.FieldCount; i++ )
								{
									string szFieldName = dataReader.GetName(i);

									// Field names are compared case-insensitively against the
									// column constants.
									if ( string.Compare(szFieldName, POLICY, true) == 0 )
									{
										sbPolicy.Append(dataReader.GetValue(i).ToString());
									}
									else if ( string.Compare(szFieldName, PARENT_PATH, true) == 0 )
									{
										string szParentInfo = dataReader.GetValue(i).ToString();
										xmlWriter.WriteStartElement(szFieldName);
										xmlWriter.WriteString(szParentInfo);
										xmlWriter.WriteEndElement();
									}
									else
									{
										xmlWriter.WriteStartElement(szFieldName);
										xmlWriter.WriteString(dataReader.GetValue(i).ToString());
										xmlWriter.WriteEndElement();
									}
								}

								xmlWriter.WriteStartElement(POLICY);
								xmlWriter.WriteString(sbPolicy.ToString().Trim());
								xmlWriter.WriteEndElement();

								xmlWriter.WriteEndElement();

								// Any row at all turns the result into success.
								retVal = DDSErrors.DDSERROR.ERROR_SUCCESS;
							}
							xmlWriter.WriteEndElement();
							xmlWriter.WriteEndDocument();
						}
					}
					else
					{
						retVal = DDSErrors.DDSERROR.ERROR_BAD_PARAM;
					}
				}
				else
				{
					retVal = DDSErrors.DDSERROR.ERROR_BAD_PARAM;
				}
			}
			catch ( Exception ex )
			{
				m_log.LogException(ex);
				retVal = DDSErrors.DDSERROR.ERROR_DATABASE;
			}
			finally
			{
				// Runs on every path, including the bad-parameter path, where nothing has been
				// opened or written.
				if ( dbConn != null )
				{
					dbConn.Close();
					dbConn = null;
				}

				if ( dataReader != null )
				{
					dataReader.Close();
					dataReader = null;
				}

				if ( xmlWriter != null )
				{
					xmlWriter.Close();
					xmlWriter = null;
				}

				if ( sWriter != null )
				{
					sWriter.Close();
					sWriter = null;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Lists every object of one type with a column set chosen by info level. It requires
		/// exactly two keys, objecttype and infolevel. When the count or keys don't match, nothing
		/// is written and the initial ERROR_DATABASE is returned.
		/// </summary>
		public DDSErrors.DDSERROR GetChildObjectData ( string szOptions, ref StringBuilder sb )
		{
			// Let's set up the default out return values
			DDSErrors.DDSERROR retVal    = DDSErrors.DDSERROR.ERROR_DATABASE;
			StringWriter    sWriter = new StringWriter (sb);
			XmlTextWriter   xmlWriter = new XmlTextWriter (sWriter);

			try
			{
				Hashtable htRequest = null;

				if ( ParseRequestParameters(szOptions, out htRequest) && (htRequest.Count == 2) )
				{
					object objType = htRequest["objecttype"];
					object objInfoLevel = htRequest["infolevel"];

					if ( (objType != null) && (objInfoLevel != null) )
					{
						// Open the database
						OleDbConnection dbConn = GetConnection();
						if ( dbConn != null )
						{
							dbConn.Open();

							// Get the columns that are needed based on the detail level
							string szFields = "";
							// Level 0 gives summary columns and level 1 the detail columns. Any
							// other number selects only the creation date. Non-numeric text throws
							// and becomes ERROR_DATABASE.
							switch ( int.Parse(objInfoLevel.ToString()) )
							{
								case 0:
									szFields = "oid, oName, oParentPath, oDateCreated, oLastModified, oPolicy";
									break;
								case 1:
									szFields = "oid, oExtraInfo, oComments";
									break;
								default:
									szFields = DATE_CREATED;
									break;
							}

							// Build the query
							string szSql;
							szSql  = "SELECT " + szFields + " FROM Objects";
							// The type is parsed and reprinted, so only an integer reaches the
							// SQL.
							szSql += " WHERE oType = " + int.Parse(objType.ToString()).ToString();

							// Return XML
							OleDbCommand    dbCmd = new OleDbCommand(szSql, dbConn);
							OleDbDataReader dataReader = dbCmd.ExecuteReader();

							xmlWriter.WriteStartDocument(true);
							xmlWriter.WriteStartElement("objects","http://www.ixranix.com");
							xmlWriter.WriteStartAttribute("server", "http://www.ixranix.com");
							xmlWriter.WriteString(m_szComputerName);
							xmlWriter.WriteEndAttribute();

							while ( dataReader.Read() )
							{
								xmlWriter.WriteStartElement("object");

								for ( int i = 0; i != dataReader.FieldCount; i++ )
								{
									// Each column becomes a child element named after the column,
									// in query order.
									xmlWriter.WriteStartElement(dataReader.GetName(i));

									// must manually format the datetime into a non-culture specific format
									if ( (dataReader.GetName(i) == DATE_CREATED) || (dataReader.GetName(i) == LAST_MODIFIED) )
									{
										// GetDateTime throws on a null date, and the catch block
										// reports that as ERROR_DATABASE.
										DateTime dt = dataReader.GetDateTime(i);
										// A fixed pattern keeps dates independent of the server's
										// culture, so clients can parse them the same way
										// everywhere.
										xmlWriter.WriteString(dt.ToString("yyyy-MM-ddTHH:mm:ss"));
									}
									else
									{
										xmlWriter.WriteString(dataReader.GetValue(i).ToString());
									}

									xmlWriter.WriteEndElement();
								}

								xmlWriter.WriteEndElement();
							}
							xmlWriter.WriteEndElement();
							xmlWriter.WriteEndDocument();
							// Flushes the output into sb before the method reports success.
							xmlWriter.Flush();

							dbConn.Close();
							dbConn = null;

							dataReader.Close();
							dataReader = null;

							retVal = DDSErrors.DDSERROR.ERROR_SUCCESS;
						}
					}
				}
			}
			catch ( Exception ex )
			{
				m_log.LogException(ex);
				retVal = DDSErrors.DDSERROR.ERROR_DATABASE;
			}
			finally
			{
				if ( xmlWriter != null )
				{
					xmlWriter.Close();
					xmlWriter = null;
				}

				if ( sWriter != null )
				{
					sWriter.Close();
					sWriter = null;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Returns events for chosen objects and levels between two dates, oldest first. It
		/// requires exactly four keys: levels, oids, startdate and enddate. A wrong count or a
		/// missing key leaves ERROR_DATABASE and writes nothing.
		/// </summary>
		public DDSErrors.DDSERROR GetEventRecords ( string szOptions, ref StringBuilder sb )
		{
			// Let's set up the default out return values
			DDSErrors.DDSERROR retVal    = DDSErrors.DDSERROR.ERROR_DATABASE;
			StringWriter    sWriter = new StringWriter (sb);
			XmlTextWriter   xmlWriter = new XmlTextWriter (sWriter);

			try
			{
				Hashtable htRequest = null;
				if ( ParseRequestParameters(szOptions, out htRequest) && (htRequest.Count == 4) )
				{
					object objLevels  = htRequest["levels"];
					object objOids    = htRequest["oids"];
					object objFromDate= htRequest["startdate"];
					object objToDate  = htRequest["enddate"];

					if ( (objLevels != null) && (objOids != null) && (objFromDate != null) && (objToDate != null) )
					{
						// Open the database
						OleDbConnection dbConn = GetConnection();
						if ( dbConn != null )
						{
							dbConn.Open();

							string szFromDate = objFromDate.ToString();
							string szToDate   = objToDate.ToString();
							// The dates are placed between # delimiters as Jet date literals. A #
							// inside either value would end the literal early, so such input
							// throws, and the catch block reports it as ERROR_DATABASE.
							if ( (szFromDate.IndexOf('#') != -1) || (szToDate.IndexOf('#') != -1) )
							{
								throw new FormatException("Invalid date in event request");
							}

							// The join adds the owning object's oName to each event row.
							string szSql = "SELECT Events.*, Objects.oName FROM Objects INNER JOIN Events ON Objects.oID = Events.lObjectID";
							szSql += " WHERE (Events.lDateCreated Between #" + szFromDate + "# AND #" + szToDate + "#)";
							// Both lists pass through ToIntegerList, so only integers reach the IN
							// clauses. An empty or non-numeric list throws before the query runs.
							szSql += " AND lObjectID IN(" + ToIntegerList(objOids.ToString()) + ") AND lLevel IN(" + ToIntegerList(objLevels.ToString()) + ")";
							szSql += " ORDER BY lDateCreated";

							OleDbCommand    objCmd = new OleDbCommand(szSql, dbConn);
							OleDbDataReader dataReader = objCmd.ExecuteReader();

							xmlWriter.WriteStartDocument(true);

							xmlWriter.WriteStartElement("events","http://www.ixranix.com");
							xmlWriter.WriteStartAttribute("server", "http://www.ixranix.com");
							xmlWriter.WriteString(m_szComputerName);
							xmlWriter.WriteEndAttribute();

							// Marker comments around the records, so a reader can find where the
							// event data starts and ends.
							xmlWriter.WriteComment("DataStart");
							while ( dataReader.Read() )
							{
								xmlWriter.WriteStartElement("event");

								for ( int i = 0; i != dataReader.FieldCount; i++ )
								{
									xmlWriter.WriteStartElement(dataReader.GetName(i));

									if ( dataReader.GetName(i) == "lDateCreated" )
									{
										// must manually format the datetime into a non-culture specific format
										DateTime dt = dataReader.GetDateTime(i);
										xmlWriter.WriteString(dt.ToString("yyyy-MM-ddTHH:mm:ss"));
									}
									else if ( dataReader.GetName(i) == NAME )
									{
										//
										// Remove the content suffix from the object name
										//
										string szName = dataReader.GetValue(i).ToString();
										// Names longer than 37 characters lose their last 37: the
										// CNS_LENGTH suffix plus one separator character. For
										// example, a 50-character name keeps its first 13
										// characters, while a 37-character name is written
										// unchanged.
										if ( szName.Length > (36+1) )
										{
											szName = szName.Substring(0, szName.Length-CNS_LENGTH-1);
										}

										xmlWriter.WriteString(szName);
									}
									else
									{
										xmlWriter.WriteString(dataReader.GetValue(i).ToString());
									}

									xmlWriter.WriteEndElement();
								}

								xmlWriter.WriteEndElement();
							}

							xmlWriter.WriteComment("DataEnd");
							xmlWriter.WriteEndElement();
							xmlWriter.WriteEndDocument();
							xmlWriter.Flush();

							dbConn.Close();
							dbConn = null;

							dataReader.Close();
							dataReader = null;

							retVal = DDSErrors.DDSERROR.ERROR_SUCCESS;
						}
					}
				}
			}
			catch ( Exception ex )
			{
				m_log.LogException(ex);
				retVal = DDSErrors.DDSERROR.ERROR_DATABASE;
			}
			finally
			{
				if ( xmlWriter != null )
				{
					xmlWriter.Close();
					xmlWriter = null;
				}

				if ( sWriter != null )
				{
					sWriter.Close();
					sWriter = null;
				}
			}

			return retVal;
		}
		//
		// Update Methods
		//
		public DDSErrors.DDSERROR UpdateRecordFields_Admin ( string szXml )
		{
			// Runs every parameter set from a batch XML packet as one UPDATE each, stamping
			// oLastModified every time. The sets run one by one without a transaction, so a
			// failure leaves earlier sets applied.
			DDSErrors.DDSERROR retVal = DDSErrors.DDSERROR.ERROR_UNKNOWN;

			try
			{
				// An empty string returns ERROR_BAD_PARAM. A null string throws here and the catch
				// block returns ERROR_DATABASE.
				if ( szXml.Length > 0 )
				{
					// Parse the packet data
					BatchClientDataParser packetData = new BatchClientDataParser();
					packetData.Parse(szXml);

					// For each parameter set build and run the query
					OleDbCommand tblCommand = new OleDbCommand();
					OleDbConnection dbConn = this.GetConnection();
					dbConn.Open();
					StringBuilder query = new StringBuilder();

					// Set the initial query with last modified
					query.Append("UPDATE Objects SET oLastModified=@oLastModified");
					// The oLastModified parameter comes first because OLE DB binds by position,
					// and it appears first in the query text.
					OleDbParameter parameter = tblCommand.Parameters.Add("@oLastModified", OleDbType.Date);
					parameter.SourceColumn = LAST_MODIFIED;
					parameter.Value = System.DateTime.Now;

					// Try all parameter sets
					System.Collections.IEnumerator paramSet = null;
					// GetNextParameterSet receives the query and the command, and the loop ends
					// when it returns false. The @oID value is not added in this method, so it has
					// to come from the parameter set.
					while ( packetData.GetNextParameterSet(ref paramSet, ref tblCommand, query) )
					{
						// Complete the where clause
						query.Append(" WHERE oID=@oID");
						tblCommand.CommandText = query.ToString();
						tblCommand.CommandType = System.Data.CommandType.Text;
						tblCommand.Connection = dbConn;

						// Execute the query
						tblCommand.ExecuteNonQuery();

						// Reset the update command for this table
						query.Length=0;
						// Rebuilt for each set, so parameters from one set never carry over into
						// the next statement.
						query.Append("UPDATE Objects SET oLastModified=@oLastModified");
						tblCommand.Parameters.Clear();
						parameter = tblCommand.Parameters.Add("@oLastModified", OleDbType.Date);
						parameter.SourceColumn = LAST_MODIFIED;
						parameter.Value = System.DateTime.Now;
					}

					// Close the database link
					dbConn.Close();
					dbConn = null;

					retVal = DDSErrors.DDSERROR.ERROR_SUCCESS;
				}
				else
				{
					retVal = DDSErrors.DDSERROR.ERROR_BAD_PARAM;
				}
			}
			catch ( System.FormatException badFormatException )
			{
				// Badly formed XML from the client, return an appropriate error
				m_log.LogException(badFormatException);
				// A FormatException while parsing or executing is reported as a bad parameter.
				// Every other exception counts as a database error.
				retVal = DDSErrors.DDSERROR.ERROR_BAD_PARAM;
			}
			catch ( Exception ex )
			{
				m_log.LogException(ex);
				retVal = DDSErrors.DDSERROR.ERROR_DATABASE;
			}

			return retVal;
		}

		public DDSErrors.DDSERROR UpdateRecordFields ( string szOptions )
		{
			DDSErrors.DDSERROR retVal = DDSErrors.DDSERROR.ERROR_UNKNOWN;

			try
			{
				Hashtable htRequest = null;
				// Needs at least clientname and oid. Every other key names a column to set, and
				// clientname is used only as a required key.
				if (  ParseRequestParameters(szOptions, out htRequest) && (htRequest.Count >= 2) )
				{
					object objClientName = htRequest["clientname"];
					object objID         = htRequest["oid"];

					if ( (objClientName != null) && (objID != null) )
					{
						OleDbCommand    objCmd      = new OleDbCommand();

						// Open the database
						OleDbConnection dbConn = GetConnection();
						dbConn.Open();

						// The real column names are read before the SQL is built, so request keys
						// are accepted only when they match a column.
						List<string> lsColumns = GetObjectColumns(dbConn);

						// build the SQL command
						StringBuilder sb = new StringBuilder();
						sb.Append("UPDATE Objects SET oLastModified=@oLastModified, oLastAccessed=@oLastAccessed");

						OleDbParameter parameter = objCmd.Parameters.Add("@oLastModified", OleDbType.Date);
						parameter.SourceColumn = LAST_MODIFIED;
						parameter.Value = System.DateTime.Now;

						parameter = objCmd.Parameters.Add("@oLastAccessed", OleDbType.Date);
						parameter.SourceColumn = LAST_ACCESSED;
						parameter.Value = System.DateTime.Now;

						IDictionaryEnumerator enumerator = htRequest.GetEnumerator();
						// Each SET fragment and its parameter are added in the same pass, so
						// positional binding matches. For example, keys oid=12 and ocomments="x"
						// produce UPDATE Objects SET oLastModified=@oLastModified,
						// oLastAccessed=@oLastAccessed,[oComments]=@ocomments WHERE oID=@oID.
						while ( enumerator.MoveNext() )
						{
							string szKey = enumerator.Key.ToString();
							if ( string.Compare(szKey, "oid", true) != 0 && string.Compare(szKey, "clientname", true) != 0 )
							{
								string szColumn = lsColumns.Find(delegate ( string c ) { return string.Compare(c, szKey, true) == 0; });
								if ( szColumn == null )
								{
									// An unknown key aborts the update before anything runs, and
									// the catch block reports ERROR_DATABASE.
									throw new ArgumentException("Unknown field: " + szKey);
								}

								parameter = objCmd.Parameters.Add("@" + szKey, OleDbType.Char);
								parameter.SourceColumn = szColumn;
								parameter.Value = enumerator.Value;

								sb.Append(",");
								// The column is written with the database's own spelling in
								// brackets, while the request key serves only as the parameter
								// name.
								sb.Append("[" + szColumn + "]");
								sb.Append("=@");
								sb.Append(szKey);
							}
						}
						sb.Append(" WHERE oID=@oID");

						// Added last to match the WHERE clause, which ends the text. SourceColumn
						// and SourceVersion only matter to a DataAdapter; ExecuteNonQuery uses
						// Value.
						parameter = objCmd.Parameters.Add("@oID", OleDbType.Integer);
						parameter.SourceColumn = ID;
						parameter.SourceVersion = System.Data.DataRowVersion.Original;
						parameter.Value = htRequest["oid"];

						objCmd.CommandText = sb.ToString();
						objCmd.CommandType = System.Data.CommandType.Text;

						objCmd.Connection = dbConn;
						int nRet = objCmd.ExecuteNonQuery();

						dbConn.Close();
						dbConn = null;

						// An oID that matches no row updates nothing and returns ERROR_NOT_FOUND.
						if ( nRet == 1 )
						{
							retVal = DDSErrors.DDSERROR.ERROR_SUCCESS;
						}
						else
						{
							retVal = DDSErrors.DDSERROR.ERROR_NOT_FOUND;
						}
					}
					else
					{
						retVal = DDSErrors.DDSERROR.ERROR_BAD_PARAM;
					}
				}
				else
				{
					retVal = DDSErrors.DDSERROR.ERROR_BAD_PARAM;
				}
			}
			catch ( Exception ex )
			{
				m_log.LogException(ex);
				retVal = DDSErrors.DDSERROR.ERROR_DATABASE;
			}

			return retVal;
		}

		//
		// Import Methods
		//
		public int     AddObjectRecord ( string szOptions )
		{
			// On success OnRowUpdated overwrites this value with the new row's identity.
			m_iDataID = (int)DDSErrors.DDSERROR.ERROR_UNKNOWN;

			try
			{
				Hashtable htRequest = null;
				// Requires exactly four keys. parentpath, objecttype and clientname are checked
				// here, and the fourth is read below as policy.
				if ( ParseRequestParameters(szOptions, out htRequest) && (htRequest.Count == 4) )
				{
					object objPath       = htRequest["parentpath"];
					object objClientType = htRequest["objecttype"];
					object objClientName = htRequest["clientname"];

					if ( (objPath != null) && (objClientType != null) && (objClientName != null) )
					{
						int iObjectType = int.Parse(htRequest["objecttype"].ToString());

						// Open the database
						OleDbConnection dbConn = GetConnection();
						dbConn.Open();

						OleDbDataAdapter    adapter = new OleDbDataAdapter("SELECT * FROM Objects", dbConn);

						adapter.InsertCommand = new OleDbCommand(@"INSERT INTO Objects (oDateCreated, oLastModified, oLastAccessed, oName, oType, oParentPath, oPolicy) Values(?,?,?,?,?,?,?)", dbConn);
						adapter.InsertCommand.CommandType = System.Data.CommandType.Text;
						adapter.InsertCommand.Parameters.Add("@oDateCreated", OleDbType.Date).SourceColumn = DATE_CREATED;
						adapter.InsertCommand.Parameters.Add("@oLastModified", OleDbType.Date).SourceColumn = LAST_MODIFIED;
						adapter.InsertCommand.Parameters.Add("@oLastAccessed", OleDbType.Date).SourceColumn = LAST_ACCESSED;
						adapter.InsertCommand.Parameters.Add("@oName", OleDbType.Char).SourceColumn = NAME;
						adapter.InsertCommand.Parameters.Add("@oType", OleDbType.Integer).SourceColumn = TYPE;
						adapter.InsertCommand.Parameters.Add("@oParentPath", OleDbType.Char).SourceColumn = PARENT_PATH;
						adapter.InsertCommand.Parameters.Add("@oPolicy", OleDbType.Char).SourceColumn = POLICY;

						DataSet ds = new DataSet();
						// Loads the table so the DataSet has the columns NewRow needs.
						adapter.Fill(ds, TABLE_NAME);

						DataRow row = ds.Tables[TABLE_NAME].NewRow();
						row[DATE_CREATED] = System.DateTime.Now;
						row[LAST_MODIFIED] = System.DateTime.Now;
						row[LAST_ACCESSED] = System.DateTime.Now;
						row[NAME] = htRequest["clientname"];
						row[TYPE] = iObjectType;
						string szParent = htRequest["parentpath"].ToString();
						row[PARENT_PATH] = szParent;
						row[POLICY] = htRequest["policy"];
						ds.Tables[TABLE_NAME].Rows.Add(row);

						// @@IDENTITY reports the last identity created on its own connection, so
						// this command must use the connection that performs the insert.
						m_cmdGetIdentity = new OleDbCommand();
						m_cmdGetIdentity.CommandText = "SELECT @@IDENTITY"; 
						m_cmdGetIdentity.Connection = dbConn;

						// The handler runs during Update after the row is written, and it stores
						// the new identity in m_iDataID, which is then returned. For example, a
						// new row with id 57 makes the method return 57.
						adapter.RowUpdated += new OleDbRowUpdatedEventHandler(OnRowUpdated);

						adapter.Update(ds, TABLE_NAME);
						dbConn.Close();
						dbConn = null;
					}
					else
					{
						m_iDataID = (int)DDSErrors.DDSERROR.ERROR_BAD_PARAM;
					}
				}
				else
				{
					m_iDataID = (int)DDSErrors.DDSERROR.ERROR_BAD_PARAM;
				}
			}
			catch ( Exception ex )
			{
				m_log.LogException(ex);
				m_iDataID = (int)DDSErrors.DDSERROR.ERROR_DATABASE;
			}

			return m_iDataID;
		}

		public int      AddEventRecord ( string szOptions )
		{
			// Works like AddObjectRecord on the Events table and returns the new event's identity
			// or an error code.
			m_iDataID = (int)DDSErrors.DDSERROR.ERROR_UNKNOWN;

			try
			{
				Hashtable htRequest = null;
				// Requires exactly five keys: oid, errornumber, level, title and body.
				if ( ParseRequestParameters(szOptions, out htRequest) && (htRequest.Count == 5) )
				{
					object oid = htRequest["oid"];
					object errornumber = htRequest["errornumber"];
					object level = htRequest["level"];
					object title = htRequest["title"];
					object body = htRequest["body"];
					if ( (oid != null) && (errornumber != null) && (level != null) && (title != null) && (body != null) )
					{

						// Open the database
						OleDbConnection dbConn = GetConnection();
						dbConn.Open();

						OleDbDataAdapter    adapter = new OleDbDataAdapter("SELECT * FROM Events", dbConn);

						adapter.InsertCommand = new OleDbCommand(@"INSERT INTO Events (lObjectID, lDateCreated, lErrorNumber, lLevel, lTitle, lBody) Values(?,?,?,?,?,?)", dbConn);
						adapter.InsertCommand.CommandType = System.Data.CommandType.Text;
						adapter.InsertCommand.Parameters.Add("@lObjectID", OleDbType.Integer).SourceColumn = "lObjectID";
						adapter.InsertCommand.Parameters.Add("@lDateCreated", OleDbType.Date).SourceColumn = "lDateCreated";
						adapter.InsertCommand.Parameters.Add("@lErrorNumber", OleDbType.Integer).SourceColumn = "lErrorNumber";
						adapter.InsertCommand.Parameters.Add("@lLevel", OleDbType.Integer).SourceColumn = "lLevel";
						// Parameter names are not used for binding; only the order of these Add
						// calls has to match the column list.
						adapter.InsertCommand.Parameters.Add("@Title", OleDbType.Char).SourceColumn = "lTitle";
						adapter.InsertCommand.Parameters.Add("@lBody", OleDbType.Char).SourceColumn = "lBody";

						DataSet ds = new DataSet();
						adapter.Fill(ds, "Events");

						DataRow row = ds.Tables["Events"].NewRow();
						row["lObjectID"] = htRequest["oid"];
						row["lDateCreated"] = System.DateTime.Now;
						row["lErrorNumber"] = htRequest["errornumber"];
						row["lLevel"] = htRequest["level"];
						row["lTitle"] = htRequest["title"];
						row["lBody"] = htRequest["body"];
						ds.Tables["Events"].Rows.Add(row);

						m_cmdGetIdentity = new OleDbCommand();
						m_cmdGetIdentity.CommandText = "SELECT @@IDENTITY"; 
						m_cmdGetIdentity.Connection = dbConn;

						adapter.RowUpdated += new OleDbRowUpdatedEventHandler(OnRowUpdated);

						adapter.Update(ds, "Events");
						dbConn.Close();
						dbConn = null;
					}
					else
					{
						m_iDataID = (int)DDSErrors.DDSERROR.ERROR_BAD_PARAM;
					}
				}
				else
				{
					m_iDataID = (int)DDSErrors.DDSERROR.ERROR_BAD_PARAM;
				}
			}
			catch ( Exception ex )
			{
				m_log.LogException(ex);
				// Records the raw request text next to the exception.
				m_log.Log(szOptions);

				m_iDataID = (int)DDSErrors.DDSERROR.ERROR_DATABASE;
			}

			return m_iDataID;
		}

		/// <summary>
		/// Purge old information in the database
		/// </summary>
		/// <param name="uiMaxEventAgeInWeeks"></param>
		public void DoMaintenance ( uint uiMaxEventAgeInWeeks )
		{
			// Event deletion is the only maintenance step performed here.
			this.DeleteOldEvents(uiMaxEventAgeInWeeks);
		}

		/// <summary>
		/// Delete events older than then specified age (in weeks)
		/// </summary>
		/// <param name="uiMaxEventAgeInWeeks"></param>
		private void DeleteOldEvents ( uint uiMaxEventAgeInWeeks )
		{
			DateTime dtCutoff       = System.DateTime.Now;
			// The cutoff is the current time minus seven days per week. For example, 4 weeks gives
			// 28 days back, and 0 deletes every event up to now. A value large enough to pass the
			// earliest DateTime makes AddDays throw.
			DateTime dtToBeDeleted  = dtCutoff.AddDays(-1 * 7 * uiMaxEventAgeInWeeks);

			OleDbCommand    objCmd  = new OleDbCommand();
			OleDbConnection dbConn  = GetConnection();

			try
			{
				// Open the database
				dbConn.Open();

				// build the SQL command
				StringBuilder sbQuery = new StringBuilder();
				// Events created exactly at the cutoff are also deleted.
				sbQuery.Append("DELETE FROM Events WHERE lDateCreated<=@lDateCreated");

				OleDbParameter parameter = objCmd.Parameters.Add("@lDateCreated", OleDbType.Date);
				parameter.SourceColumn = "lDateCreated";
				parameter.Value = dtToBeDeleted;

				objCmd.CommandText = sbQuery.ToString();
				objCmd.CommandType = System.Data.CommandType.Text;

				objCmd.Connection = dbConn;
				objCmd.ExecuteNonQuery();
			}
			catch ( Exception ex )
			{
				// Errors reach the caller of DoMaintenance after the finally block closes the
				// connection.
				throw ex;
			}
			finally
			{
				if ( dbConn != null )
				{
					dbConn.Close();
					dbConn = null;
				}
			}
		}

		// get event that gets fired after ADO.Net writes to the database
		protected void OnRowUpdated ( object sender, OleDbRowUpdatedEventArgs args )
		{
			// Only successfully written inserts fetch an identity, so failed or skipped rows leave
			// m_iDataID as it was.
			if ( (args.Status == UpdateStatus.Continue) && (args.StatementType == StatementType.Insert) )
			{
				// Runs on the connection that performed the insert, so ExecuteScalar returns the
				// id generated for that row.
				m_iDataID = int.Parse(m_cmdGetIdentity.ExecuteScalar().ToString());
			}
		}

		/// <summary>
		/// Builds a three-key request of objecttype, scope and clientname in the form GetObjectData
		/// requires, passes it to that method and returns the resulting XML in data. A null scope
		/// or clientname throws here.
		/// </summary>
		public DDSErrors.DDSERROR GetChildObjectData ( string clientName, int iObjectType, string scope, out string data )
		{
			data = null;
	   
			StringBuilder   sb          = new StringBuilder();
			StringWriter    sWriter     = new StringWriter (sb);
			XmlTextWriter   xmlWriter   = new XmlTextWriter (sWriter);

			xmlWriter.WriteStartDocument(true);
			xmlWriter.WriteStartElement("objectrequest", "www.ixranix.com");
			xmlWriter.WriteStartElement("objecttype");
			xmlWriter.WriteString(iObjectType.ToString());
			xmlWriter.WriteEndElement();
			xmlWriter.WriteStartElement("scope");
			xmlWriter.WriteString(scope.ToString());
			xmlWriter.WriteEndElement();
			xmlWriter.WriteStartElement("clientname");
			xmlWriter.WriteString(clientName.ToString());
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();

			// Closing the writers completes the document in sb before its text is read.
			xmlWriter.Close();
			sWriter.Close();

			// sb is emptied after this and reused for the result, because GetObjectData appends to
			// whatever the builder already holds.
			string szRequest = sb.ToString();

			// Reuse the string builder
			sb.Length = 0;

			// Get the data, and output it
			DDSErrors.DDSERROR ddsError = this.GetObjectData ( szRequest, ref sb );
			// data is set only on success. On ERROR_NOT_FOUND it stays null even though an empty
			// objects document was written.
			if ( ddsError == DDSErrors.DDSERROR.ERROR_SUCCESS )
			{
				data = sb.ToString();
			}

			return ddsError;
		}


	}
}

// Stand-in for the Jet OLE DB provider ("Microsoft.Jet.OLEDB.4.0", LBServerDB_V3.mdb) that the
// server's data interface (DDSServerDataInterface) opens through System.Data.OleDb: neither
// Jet nor an OLE DB engine is on these machines or in Mono. The OleDb classes that 014 calls are
// written here over SQLite (Microsoft.Data.Sqlite with the system's libsqlite3) and compiled
// into 014's own assembly, where they take precedence over the framework's. 014's SQL runs as
// given; only Jet's spellings are turned into SQLite's on the way: positional parameters ('?'
// and '@name' placeholders, bound in the order they were added), #date# literals,
// SELECT @@IDENTITY, a selected column's name as the SELECT spells it. The database file is the
// one the connection string names; a new one gets the schema that ships with 014 (LBServerDB_V3.sql).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Char,
		Date,
		Integer,
		VarWChar,
	}

	public class OleDbConnection : IDisposable
	{
		internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

		private static bool s_bInitialised;

		internal SqliteConnection _connection;

		public OleDbConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; private set; }

		/// <summary>The connection string's Data Source as a path of this machine.</summary>
		internal string DataSourcePath
		{
			get
			{
				foreach (string part in ConnectionString.Split(';'))
				{
					int i = part.IndexOf('=');
					if (i > 0 && string.Compare(part.Substring(0, i).Trim(), "Data Source", true) == 0)
					{
						string path = part.Substring(i + 1).Trim();
						if (Path.DirectorySeparatorChar == '/')
						{
							if (path.Length > 1 && path[1] == ':')
							{
								path = path.Substring(2);
							}
							path = path.Replace('\\', '/');
						}
						return path;
					}
				}
				throw new ArgumentException("No Data Source in the connection string.");
			}
		}

		/// <summary>
		/// Opening again replaces the SQLite connection in this stub, unlike System.Data.OleDb,
		/// which throws InvalidOperationException when the connection is already open.
		/// </summary>
		public void Open()
		{
			if (!s_bInitialised)
			{
				SQLitePCL.Batteries_V2.Init();
				s_bInitialised = true;
			}
			string path = DataSourcePath;
			string folder = Path.GetDirectoryName(path);
			if (folder.Length > 0)
			{
				Directory.CreateDirectory(folder);
			}
			_connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
			_connection.Open();
			using (SqliteCommand check = _connection.CreateCommand())
			{
				check.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table'";
				if (Convert.ToInt64(check.ExecuteScalar()) == 0)
				{
					CreateSchema();
				}
			}
		}

		private void CreateSchema()
		{
			using (Stream s = typeof(OleDbConnection).Assembly.GetManifestResourceStream("LBServerDB_V3.sql"))
			using (StreamReader reader = new StreamReader(s))
			using (SqliteCommand create = _connection.CreateCommand())
			{
				create.CommandText = reader.ReadToEnd();
				create.ExecuteNonQuery();
			}
		}

		public void Close()
		{
			if (_connection != null)
			{
				_connection.Close();
				_connection.Dispose();
				_connection = null;
			}
		}

		public void Dispose()
		{
			Close();
		}
	}

	public class OleDbParameter
	{
		public OleDbParameter(string name, OleDbType type)
		{
			ParameterName = name;
			OleDbType = type;
		}

		public string ParameterName { get; set; }
		public OleDbType OleDbType { get; set; }
		public string SourceColumn { get; set; }
		public DataRowVersion SourceVersion { get; set; }
		public object Value { get; set; }
	}

	public class OleDbParameterCollection : IEnumerable
	{
		private readonly List<OleDbParameter> _list = new List<OleDbParameter>();

		public OleDbParameter Add(string name, OleDbType type)
		{
			OleDbParameter p = new OleDbParameter(name, type);
			_list.Add(p);
			return p;
		}

		public void Clear()
		{
			_list.Clear();
		}

		public int Count
		{
			get { return _list.Count; }
		}

		public OleDbParameter this[int index]
		{
			get { return _list[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}
	}

	public class OleDbCommand : IDisposable
	{
		public OleDbCommand()
		{
			Parameters = new OleDbParameterCollection();
			CommandType = CommandType.Text;
		}

		public OleDbCommand(string commandText, OleDbConnection connection) : this()
		{
			CommandText = commandText;
			Connection = connection;
		}

		public string CommandText { get; set; }
		public CommandType CommandType { get; set; }
		public OleDbConnection Connection { get; set; }
		public OleDbParameterCollection Parameters { get; private set; }

		/// <summary>Jet's SQL as SQLite's, its placeholders numbered @p0, @p1 ... in order.</summary>
		internal SqliteCommand ToSqlite()
		{
			if (Connection == null || Connection._connection == null)
			{
				throw new InvalidOperationException("The connection is not open.");
			}
			string sql = CommandText.Replace("@@IDENTITY", "last_insert_rowid()");
			// Jet names a selected column as the SELECT spells it ("oid"), SQLite as its table does ("oID").
			Match select = Regex.Match(sql, @"^\s*SELECT\s+(.*?)\s+FROM\s", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (select.Success)
			{
				Group list = select.Groups[1];
				sql = sql.Substring(0, list.Index) + Regex.Replace(list.Value, @"(?<=^|,)\s*(\w+)\s*(?=,|$)", " $1 AS $1") + sql.Substring(list.Index + list.Length);
			}
			StringBuilder sb = new StringBuilder();
			int iParam = 0;
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				if (c == '\'' || c == '[')
				{
					int end = sql.IndexOf(c == '\'' ? '\'' : ']', i + 1);
					if (end < 0)
					{
						end = sql.Length - 1;
					}
					sb.Append(sql, i, end - i + 1);
					i = end;
				}
				else if (c == '#')
				{
					int end = sql.IndexOf('#', i + 1);
					DateTime dt = DateTime.Parse(sql.Substring(i + 1, end - i - 1), CultureInfo.InvariantCulture);
					sb.Append('\'').Append(dt.ToString(OleDbConnection.DateFormat, CultureInfo.InvariantCulture)).Append('\'');
					i = end;
				}
				else if (c == '?' || (c == '@' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_')))
				{
					if (c == '@')
					{
						while (i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || sql[i + 1] == '_'))
						{
							i++;
						}
					}
					sb.Append("@p").Append(iParam++);
				}
				else
				{
					sb.Append(c);
				}
			}
			if (iParam != Parameters.Count)
			{
				throw new InvalidOperationException("The command has " + iParam + " placeholders and " + Parameters.Count + " parameters.");
			}
			SqliteCommand cmd = Connection._connection.CreateCommand();
			cmd.CommandText = sb.ToString();
			for (int i = 0; i != Parameters.Count; i++)
			{
				cmd.Parameters.AddWithValue("@p" + i, ToSqliteValue(Parameters[i]));
			}
			return cmd;
		}

		private static object ToSqliteValue(OleDbParameter p)
		{
			object value = p.Value;
			if (value == null || value == DBNull.Value)
			{
				return DBNull.Value;
			}
			switch (p.OleDbType)
			{
				case OleDbType.Date:
					return Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString(OleDbConnection.DateFormat, CultureInfo.InvariantCulture);
				case OleDbType.Integer:
					return Convert.ToInt32(value, CultureInfo.InvariantCulture);
				default:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(ToSqlite().ExecuteReader());
		}

		/// <summary>
		/// The behavior is ignored in this stub, unlike System.Data.OleDb, which honours flags such
		/// as CloseConnection.
		/// </summary>
		public OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			return ExecuteReader();
		}

		public int ExecuteNonQuery()
		{
			using (SqliteCommand cmd = ToSqlite())
			{
				return cmd.ExecuteNonQuery();
			}
		}

		public object ExecuteScalar()
		{
			using (SqliteCommand cmd = ToSqlite())
			{
				return cmd.ExecuteScalar();
			}
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Rows as Jet gives them: columns declared DATETIME come back as DateTime, INTEGER as int.
	/// </summary>
	public class OleDbDataReader : IDisposable
	{
		private readonly SqliteDataReader _reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			_reader = reader;
		}

		public int FieldCount
		{
			get { return _reader.FieldCount; }
		}

		public bool Read()
		{
			return _reader.Read();
		}

		public string GetName(int i)
		{
			return _reader.GetName(i);
		}

		internal Type GetFieldType(int i)
		{
			string declared = (_reader.GetDataTypeName(i) ?? "").ToUpperInvariant();
			if (declared.Contains("DATE") || declared.Contains("TIME"))
			{
				return typeof(DateTime);
			}
			if (declared.Contains("INT"))
			{
				return typeof(int);
			}
			return typeof(string);
		}

		public object GetValue(int i)
		{
			if (_reader.IsDBNull(i))
			{
				return DBNull.Value;
			}
			Type t = GetFieldType(i);
			if (t == typeof(DateTime))
			{
				return GetDateTime(i);
			}
			if (t == typeof(int))
			{
				return _reader.GetInt32(i);
			}
			return _reader.GetValue(i).ToString();
		}

		public string GetString(int i)
		{
			return _reader.GetString(i);
		}

		public DateTime GetDateTime(int i)
		{
			return DateTime.Parse(_reader.GetString(i), CultureInfo.InvariantCulture);
		}

		public void Close()
		{
			_reader.Close();
		}

		public void Dispose()
		{
			_reader.Dispose();
		}
	}

	public delegate void OleDbRowUpdatedEventHandler(object sender, OleDbRowUpdatedEventArgs e);

	public class OleDbRowUpdatedEventArgs : EventArgs
	{
		public OleDbRowUpdatedEventArgs(DataRow row, StatementType statementType, UpdateStatus status)
		{
			Row = row;
			StatementType = statementType;
			Status = status;
		}

		public DataRow Row { get; private set; }
		public StatementType StatementType { get; private set; }
		public UpdateStatus Status { get; set; }
	}

	/// <summary>Fill loads the select's rows; Update runs InsertCommand for each added row.</summary>
	public class OleDbDataAdapter
	{
		private readonly OleDbCommand _selectCommand;

		public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
		{
			_selectCommand = new OleDbCommand(selectCommandText, connection);
		}

		public OleDbCommand InsertCommand { get; set; }

		public event OleDbRowUpdatedEventHandler RowUpdated;

		public int Fill(DataSet dataSet, string srcTable)
		{
			DataTable table = dataSet.Tables.Contains(srcTable) ? dataSet.Tables[srcTable] : dataSet.Tables.Add(srcTable);
			int count = 0;
			using (OleDbDataReader reader = _selectCommand.ExecuteReader())
			{
				// Columns are added only to a table that has none in this stub;
				// System.Data.OleDb's Fill, by default, also adds the columns an existing table
				// lacks.
				if (table.Columns.Count == 0)
				{
					for (int i = 0; i != reader.FieldCount; i++)
					{
						table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
					}
				}
				while (reader.Read())
				{
					DataRow row = table.NewRow();
					for (int i = 0; i != reader.FieldCount; i++)
					{
						row[reader.GetName(i)] = reader.GetValue(i);
					}
					table.Rows.Add(row);
					count++;
				}
			}
			table.AcceptChanges();
			return count;
		}

		public int Update(DataSet dataSet, string srcTable)
		{
			int count = 0;
			// Modified and deleted rows are left untouched in this stub, unlike System.Data.OleDb,
			// which runs UpdateCommand and DeleteCommand for them.
			foreach (DataRow row in dataSet.Tables[srcTable].Select(null, null, DataViewRowState.Added))
			{
				foreach (OleDbParameter p in InsertCommand.Parameters)
				{
					p.Value = row[p.SourceColumn];
				}
				count += InsertCommand.ExecuteNonQuery();
				if (RowUpdated != null)
				{
					RowUpdated(this, new OleDbRowUpdatedEventArgs(row, StatementType.Insert, UpdateStatus.Continue));
				}
				row.AcceptChanges();
			}
			return count;
		}
	}
}

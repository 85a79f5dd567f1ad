// Stand-in for the System.Data.OleDb provider with Jet 4.0 / ACE 12.0, built into the program only off
// Windows, where Mono's OleDb is not implemented and no Jet engine runs. It holds only the members that
// the program calls and hands the SQL on to SQLite through Mono.Data.Sqlite: an .mdb here is a SQLite
// file. The connection string's Data Source names the file (backslashes read as path separators);
// Provider and the password are ignored. SQLite's errors come back as OleDbException.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbException : Exception
	{
		internal OleDbException(string message, Exception inner) : base(message, inner) { }

		internal static T Run<T>(Func<T> call)
		{
			try
			{
				return call();
			}
			catch (SqliteException e)
			{
				throw new OleDbException(e.Message, e);
			}
		}
	}

	public class OleDbConnection
	{
		internal readonly SqliteConnection sqlite;
		readonly string path;

		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder parts = new DbConnectionStringBuilder();
			parts.ConnectionString = connectionString;
			path = ((string)parts["Data Source"]).Trim().Replace('\\', '/');
			SqliteConnectionStringBuilder target = new SqliteConnectionStringBuilder();
			target.DataSource = path;
			sqlite = new SqliteConnection(target.ToString());
		}

		public void Open()
		{
			// Jet fails on a missing file; SQLite would create it.
			if (!File.Exists(path))
				throw new OleDbException("Could not find file '" + path + "'.", null);
			OleDbException.Run(() => { sqlite.Open(); return 0; });
		}

		public void Close()
		{
			sqlite.Close();
		}

		public OleDbTransaction BeginTransaction()
		{
			return new OleDbTransaction(OleDbException.Run(() => sqlite.BeginTransaction()));
		}
	}

	public class OleDbTransaction
	{
		internal readonly SqliteTransaction sqlite;

		internal OleDbTransaction(SqliteTransaction transaction)
		{
			sqlite = transaction;
		}

		public void Commit()
		{
			OleDbException.Run(() => { sqlite.Commit(); return 0; });
		}

		public void Rollback()
		{
			sqlite.Rollback();
		}
	}

	public class OleDbCommand : IDisposable
	{
		internal readonly SqliteCommand sqlite = new SqliteCommand();

		public OleDbCommand() { }

		public OleDbCommand(string cmdText)
		{
			sqlite.CommandText = cmdText;
		}

		public OleDbCommand(string cmdText, OleDbConnection connection) : this(cmdText)
		{
			Connection = connection;
		}

		public string CommandText
		{
			get { return sqlite.CommandText; }
			set { sqlite.CommandText = value; }
		}

		public OleDbConnection Connection
		{
			set { sqlite.Connection = value.sqlite; }
		}

		public OleDbTransaction Transaction
		{
			set { sqlite.Transaction = value.sqlite; }
		}

		// Values are bound by position to the '?' marks, as with OLE DB.
		public SqliteParameterCollection Parameters
		{
			get { return sqlite.Parameters; }
		}

		public int ExecuteNonQuery()
		{
			return OleDbException.Run(() => sqlite.ExecuteNonQuery());
		}

		public object ExecuteScalar()
		{
			return OleDbException.Run(() => sqlite.ExecuteScalar());
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(OleDbException.Run(() => sqlite.ExecuteReader()));
		}

		public void Dispose()
		{
			sqlite.Dispose();
		}
	}

	public class OleDbDataReader
	{
		readonly SqliteDataReader sqlite;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			sqlite = reader;
		}

		public bool Read()
		{
			return OleDbException.Run(() => sqlite.Read());
		}

		public int GetInt32(int ordinal)
		{
			return sqlite.GetInt32(ordinal);
		}

		public string GetString(int ordinal)
		{
			return sqlite.GetString(ordinal);
		}

		public void Close()
		{
			sqlite.Close();
		}
	}

	public class OleDbDataAdapter
	{
		readonly SqliteDataAdapter sqlite;

		public OleDbDataAdapter(OleDbCommand selectCommand)
		{
			sqlite = new SqliteDataAdapter(selectCommand.sqlite);
		}

		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
			: this(new OleDbCommand(selectCommandText, selectConnection)) { }

		public int Fill(DataSet dataSet)
		{
			return OleDbException.Run(() => sqlite.Fill(dataSet));
		}

		public int Fill(DataSet dataSet, string srcTable)
		{
			return OleDbException.Run(() => sqlite.Fill(dataSet, srcTable));
		}
	}
}

using System.IO;
using Mono.Data.Sqlite;

// Makes the SQLite files that the OLE DB stand-in reads as .mdb: a schema, then one row bound by parameters.
static class Db
{
	public static void Make(string path, string schema, string insert, params object[] values)
	{
		using (SqliteConnection con = new SqliteConnection("Data Source=" + path))
		{
			con.Open();
			new SqliteCommand(schema, con).ExecuteNonQuery();
			SqliteCommand cmd = new SqliteCommand(insert, con);
			foreach (object value in values)
				cmd.Parameters.AddWithValue(null, value);
			cmd.ExecuteNonQuery();
		}
	}

	public static string Schema(string name)
	{
		return File.ReadAllText(Path.Combine(Root, "src", name));
	}

	public static readonly string Root = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
}

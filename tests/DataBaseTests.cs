/*
 * Tests DataBase against a temporary .mdb that Db.Make builds before each test, holding table t
 * with the single row (1, "one"). Dispose deletes the file again. xUnit makes a new instance for
 * every test, so each test starts from that one row. The tests cover opening through the different
 * constructors, reading rows, affected-row counts, DataSet table names, scalar reads, and batches
 * that must commit or roll back as a whole.
 */
extern alias app;
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using app::CopyPP;
using app::System.Data.OleDb;
using Xunit;

public class DataBaseTests : IDisposable
{
	/// <summary>
	/// A new Guid for each instance gives each test its own file.
	/// </summary>
	readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
	readonly DataBase db;

	public DataBaseTests()
	{
		Db.Make(path, "create table t (id INTEGER, name TEXT)", "insert into t values (?, ?)", 1, "one");
		db = new DataBase(path, 1);
	}

	public void Dispose()
	{
		File.Delete(path);
	}

	/// <summary>
	/// The values bind by position to the two ? marks; the command is only ever run through
	/// DataBase methods.
	/// </summary>
	static OleDbCommand Insert(int id, string name)
	{
		OleDbCommand cmd = new OleDbCommand("insert into t values (?, ?)");
		cmd.Parameters.AddWithValue(null, id);
		cmd.Parameters.AddWithValue(null, name);
		return cmd;
	}

	int Count()
	{
		return Convert.ToInt32(db.ExecuteCmdScalar(new OleDbCommand("select count(*) from t")));
	}

	[Fact]
	public void OpensTheDefaultFileAFileInTheProgramFolderAFullPathAndOneWithAPassword()
	{
		string config = Path.Combine(Application.StartupPath, "config.mdb");
		string name = Guid.NewGuid() + ".mdb";
		// config.mdb is copied in only when none exists, and only that copy is deleted in finally,
		// so an existing file survives the test.
		bool madeConfig = !File.Exists(config);
		try
		{
			if (madeConfig)
				File.Copy(path, config);
			File.Copy(path, Path.Combine(Application.StartupPath, name));
			// Each constructor form must open and close, then answer select 1 with one row in the
			// DataSet's default table named Table.
			foreach (DataBase each in new[] { new DataBase(), new DataBase(name), new DataBase(path, 1), new DataBase(name, "pwd") })
			{
				each.Open();
				each.Close();
				Assert.Single(each.Execute4DataSet("select 1").Tables["Table"].Rows);
			}
		}
		finally
		{
			if (madeConfig)
				File.Delete(config);
			File.Delete(Path.Combine(Application.StartupPath, name));
		}
	}

	[Fact]
	public void AMissingDatabaseFileFails()
	{
		Assert.Throws<OleDbException>(() => new DataBase(path + ".missing", 1).Open());
	}

	[Fact]
	public void ReadsRows()
	{
		db.Open();
		OleDbDataReader read = db.ExecuteCmd4Reader(new OleDbCommand("select id, name from t"));
		Assert.True(read.Read());
		Assert.Equal(1, read.GetInt32(0));
		Assert.Equal("one", read.GetString(1));
		read.Close();
		db.Close();
	}

	[Fact]
	public void RunsACommandAndReturnsTheRowsAffected()
	{
		db.ExecuteCmdNonQuery(Insert(2, "two"));
		// After the insert, t holds ids 1 and 2, so the update reports 2 rows. The string overload
		// is expected to return 0 even though it deletes both rows, as Count then confirms.
		Assert.Equal(2, db.ExecuteCmdNonQuery(new OleDbCommand("update t set name = name || '!'")));
		Assert.Equal(0, db.ExecuteNonQuery("delete from t"));
		Assert.Equal(0, Count());
	}

	[Fact]
	public void AFailedCommandThrowsItsMessageAndLeavesTheConnectionClosed()
	{
		// Assert.Throws needs exactly Exception, so DataBase must rethrow the provider error as a
		// plain Exception that keeps its message. The later insert succeeding shows the failure
		// left the database usable.
		Exception e = Assert.Throws<Exception>(() => db.ExecuteCmdNonQuery(new OleDbCommand("insert into nowhere values (1)")));
		Assert.Contains("nowhere", e.Message);
		Assert.Equal(1, db.ExecuteCmdNonQuery(Insert(2, "two")));
	}

	[Fact]
	public void FillsDataSetsNamedByDataMemberOrTable()
	{
		DataSet named = db.ExecuteCmd4DataSet(new OleDbCommand("select * from t"), "x");
		Assert.Equal("one", named.Tables["x"].Rows[0]["name"]);
		Assert.Single(db.ExecuteCmd4DataSet(new OleDbCommand("select * from t")).Tables["Table"].Rows);
		Assert.Single(db.Execute4DataSet("select * from t").Tables["Table"].Rows);
	}

	[Fact]
	public void ReadsOneValue()
	{
		OleDbCommand cmd = new OleDbCommand("select name from t where id = ?");
		cmd.Parameters.AddWithValue(null, 1);
		Assert.Equal("one", db.ExecuteCmdScalar(cmd));
	}

	[Fact]
	public void RunsABatchInOneTransaction()
	{
		// Both batch methods are expected to return 0 on success. Adding ids 2 and 3 and then
		// deleting id 1 leaves two rows.
		Assert.Equal(0, db.ExecuteCmds(new[] { Insert(2, "two"), Insert(3, "three") }));
		Assert.Equal(0, db.ExecuteOleDbs(new[] { "delete from t where id = 1" }));
		Assert.Equal(2, Count());
	}

	[Fact]
	public void AFailingStatementRollsBackTheWholeBatch()
	{
		// Each batch fails on its second statement, so the first statement's insert or delete must
		// be undone, leaving only the seeded row.
		Assert.Throws<Exception>(() => db.ExecuteCmds(new[] { Insert(2, "two"), new OleDbCommand("insert into nowhere values (1)") }));
		Assert.Throws<Exception>(() => db.ExecuteOleDbs(new[] { "delete from t", "delete from nowhere" }));
		Assert.Equal(1, Count());
	}
}

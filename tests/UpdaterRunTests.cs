/*
 * Runs the built updater from start to finish through the stubs/run-updater script, using a
 * temporary install folder. That folder holds soft.exe containing "old", a ver.mdb, and a site
 * folder that serves soft/update/newsoft.exe. Each test writes its ver row and runs the updater.
 * It then checks the program's bytes, the stored version, and side effects such as the MARK file
 * or the cleaned config tables.
 */
extern alias app;
using System;
using System.Diagnostics;
using System.IO;
using app::CopyPP;
using app::System.Data.OleDb;
using Xunit;

// The built updater started by stubs/run-updater under Xvfb, one run at a time: they share the display.
public class UpdaterRunTests : IDisposable
{
	/// <summary>
	/// The initializer runs before the constructor, so site and the served path can be created
	/// inside this folder. Dispose removes the whole tree.
	/// </summary>
	readonly string install = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
	readonly string site;
	readonly string served;
	readonly string program;
	readonly string mark;

	public UpdaterRunTests()
	{
		site = Directory.CreateDirectory(Path.Combine(install, "site")).FullName;
		served = Path.Combine(Directory.CreateDirectory(Path.Combine(site, "soft", "update")).FullName, "newsoft.exe");
		program = Path.Combine(install, "soft.exe");
		mark = Path.Combine(install, "started");
		File.WriteAllText(program, "old");
	}

	public void Dispose()
	{
		Directory.Delete(install, true);
	}

	void MakeVer(int softId, int version)
	{
		// The six values fill ver in column order, and the last one is version + 1, for example 78
		// for 77. Successful runs expect Version() to return that larger value afterwards.
		Db.Make(Path.Combine(install, "ver.mdb"), Db.Schema("ver.sql"), "insert into ver values (?, ?, ?, ?, ?, ?)",
			softId, version, "updtestsoft", "soft.exe", "newsoft", version + 1);
	}

	int Version()
	{
		return Convert.ToInt32(new DataBase(Path.Combine(install, "ver.mdb"), 1).ExecuteCmdScalar(new OleDbCommand("select version from ver")));
	}

	// Runs the updater; answers its message box with Return when asked. Fails unless it exits cleanly within a minute.
	string Run(bool answer)
	{
		ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(Db.Root, "stubs", "run-updater") + "\" \"" + install + "\" \"" + site + "\"");
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		start.EnvironmentVariables["UPDATER_BIN"] = AppDomain.CurrentDomain.BaseDirectory;
		start.EnvironmentVariables["MARK"] = mark;
		using (Process run = Process.Start(start))
		{
			// Output is read asynchronously so that a full pipe cannot stall the updater while the
			// loop waits.
			System.Threading.Tasks.Task<string> output = run.StandardOutput.ReadToEndAsync();
			// Polls every 500 ms for up to one minute. When answer is set, each poll presses
			// Return through xdotool to dismiss a pending message box.
			for (DateTime end = DateTime.Now.AddMinutes(1); !run.WaitForExit(500); )
			{
				if (DateTime.Now > end)
				{
					run.Kill();
					Assert.Fail("the updater did not exit");
				}
				if (answer)
					Process.Start("xdotool", "key Return").WaitForExit();
			}
			// output.Result completes only once the process has closed its stdout.
			Assert.Equal(0, run.ExitCode);
			return output.Result;
		}
	}

	[Fact]
	public void UpdatesAfterCleaningCategory1512()
	{
		MakeVer(2, 77);
		string config = Path.Combine(install, "config.mdb");
		// Each table gets 1512 and one other id. The run must remove only 1512, which group_concat
		// checks afterwards.
		Db.Make(config, Db.Schema("config.sql"), "insert into ppcat values (?), (?); insert into ppoption values (?), (?)", "1512", "7", "1512", "8");
		File.WriteAllText(Path.Combine(install, "p.cs"),
			"class P { static void Main() { System.IO.File.WriteAllText(System.Environment.GetEnvironmentVariable(\"MARK\"), \"new\"); } }");
		// Compiles with mcs a small program served as newsoft.exe that writes "new" to the MARK
		// file, so the mark shows the updater started the new program.
		Process.Start("mcs", "-out:\"" + served + "\" \"" + Path.Combine(install, "p.cs") + "\"").WaitForExit();
		// A renamed copy of sleep runs as updtestsoft for 60 seconds; the updater is expected to
		// end it, checked within 5 seconds.
		File.Copy("/bin/sleep", Path.Combine(install, "updtestsoft"));
		Process running = Process.Start(Path.Combine(install, "updtestsoft"), "60");

		Run(true);

		Assert.True(running.WaitForExit(5000));
		Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(program));
		Assert.Equal(78, Version());
		// The new program starts on its own, so this waits up to 20 × 250 ms = 5 s for the mark
		// file.
		for (int i = 0; i < 20 && !File.Exists(mark); i++)
			System.Threading.Thread.Sleep(250);
		Assert.Equal("new", File.ReadAllText(mark));
		DataBase db = new DataBase(config, 1);
		Assert.Equal("7", db.ExecuteCmdScalar(new OleDbCommand("select group_concat(cid) from ppcat")));
		Assert.Equal("8", db.ExecuteCmdScalar(new OleDbCommand("select group_concat(cid) from ppoption")));
	}

	[Fact]
	public void SendsVersion6UpTo27ToTheDownloadPage()
	{
		MakeVer(6, 27);
		File.WriteAllText(served, "new");

		// Version 6 at 27 goes to the download page instead. The output must report the browser
		// opening, the version still moves to 28, the program stays "old", and no soft.exe.tmp
		// remains.
		Assert.Contains("browser opened: http://downloads.example/soft/ppCopy.rar", Run(false));

		Assert.Equal(28, Version());
		Assert.Equal("old", File.ReadAllText(program));
		Assert.False(File.Exists(Path.Combine(install, "soft.exe.tmp")));
	}

	[Fact]
	public void AFailedDownloadLeavesProgramAndVersion()
	{
		MakeVer(1, 40);

		Run(true);

		// Nothing is served at the download path here, so the download fails and neither the
		// version nor the program may change.
		Assert.Equal(40, Version());
		Assert.Equal("old", File.ReadAllText(program));
	}
}

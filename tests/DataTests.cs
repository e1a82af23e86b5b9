/*
 * Gives each test an isolated engine setup, then checks the SQLite wrapper and the English texts.
 * RuleTestBase points the persistent data path at a fresh temp folder and resets the engine loop
 * on construction and on Dispose. Dispose also puts back the environment variables and the
 * Resources.prefabs hook it captured, so tests must run one at a time. Managers adds the manager
 * components before loading the skill and monster tables, and NewGame then creates the save data
 * and sets the language. DataTests builds database files with the sqlite3 command-line tool and
 * reads them back through SqliteDatabase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The engine stand-in is global state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own persistentDataPath (a temp folder, so its own PlayerPrefs and data file)
/// and starts and ends with no engine objects. The game's data comes from the project's Assets.
/// </summary>
public abstract class RuleTestBase : IDisposable
{
	/// <summary>
	/// A new GUID per test instance keeps files written by one test out of the next; Dispose
	/// deletes the whole folder recursively.
	/// </summary>
	protected readonly string temp = Path.Combine(Path.GetTempPath(), "ruletests-data", Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Captured at construction so Dispose can restore the earlier value, including null when the
	/// variable was unset, which removes it again.
	/// </summary>
	readonly string oldPersistent = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
	readonly string oldData = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
	readonly Func<string, GameObject> oldPrefabs = Resources.prefabs;

	protected RuleTestBase()
	{
		// The folder exists before the variable points at it, so code that writes under
		// persistentDataPath finds it in place.
		Directory.CreateDirectory(temp);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", temp);
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Resources.prefabs = oldPrefabs;
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldPersistent);
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", oldData);
		Directory.Delete(temp, true);
	}

	/// <summary>
	/// The same string serves as the object's name and its tag; the caller gets the new component,
	/// not the object.
	/// </summary>
	protected static T Add<T>(string tag) where T : Component
	{
		GameObject go = new GameObject(tag);
		go.tag = tag;
		return go.AddComponent<T>();
	}

	/// <summary>The managers as StartScene has them, with the tables loaded; no save is touched.</summary>
	protected static void Managers()
	{
		Add<GameManager>("GameManager");
		Add<LocalizeManager>("LocalizeManager");
		Add<SQLiteManager>("SQLiteManager");
		// The lists are built only after SQLiteManager has been added, since they are reached
		// through its Instance.
		SQLiteManager.Instance.createSkillDataList();
		SQLiteManager.Instance.createMonsterDataList();
	}

	/// <summary>A new player, in Japanese (texts are their own keys).</summary>
	protected static void NewGame()
	{
		Managers();
		GameManager.Instance.initGameData();
		GameManager.Instance.setLanguageSetting(0);
	}
}

public class DataTests : RuleTestBase
{
	static void Sqlite3(string file, string sql)
	{
		// The file path is quoted so a temp path with spaces stays one argument; the SQL goes in
		// through standard input, with no shell.
		var info = new System.Diagnostics.ProcessStartInfo("sqlite3", "\"" + file + "\"") { RedirectStandardInput = true, UseShellExecute = false };
		using (var p = System.Diagnostics.Process.Start(info))
		{
			p.StandardInput.Write(sql);
			// Closing standard input ends sqlite3's input so it exits; without it WaitForExit
			// would wait forever.
			p.StandardInput.Close();
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
		}
	}

	[Fact]
	public void QueryGivesIntStringDoubleAndNullInColumnOrder()
	{
		// The columns are selected in a different order than they were created (name, id, rate,
		// note against id, name, rate, note), so the check follows the query, not the table.
		Sqlite3(Path.Combine(temp, "t.db"), "create table t(id integer, name text, rate real, note text); insert into t values (7, 'seven', 2.5, null);");
		// The bare name t.db resolves to the temp folder, which is where sqlite3 wrote it.
		DataTable table = new SqliteDatabase("t.db").ExecuteQuery("select name, id, rate, note from t");
		Assert.Equal(new[] { "name", "id", "rate", "note" }, table.Columns);
		DataRow row = Assert.Single(table.Rows);
		Assert.Equal("seven", Assert.IsType<string>(row["name"]));
		Assert.Equal(7, Assert.IsType<int>(row["id"]));
		Assert.Equal(2.5, Assert.IsType<double>(row["rate"]));
		// ContainsKey separates a column whose value is null from a column that is missing.
		Assert.True(row.ContainsKey("note"));
		Assert.Null(row["note"]);
	}

	[Fact]
	public void MissingFileIsCopiedFromStreamingAssetsAndAPresentOneIsKept()
	{
		string streaming = Path.Combine(temp, "Assets", "StreamingAssets");
		Directory.CreateDirectory(streaming);
		// StreamingAssets is looked for under this data path, so the shipped copies live in
		// temp/Assets/StreamingAssets.
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(temp, "Assets"));
		Sqlite3(Path.Combine(streaming, "a.db"), "create table t(s text); insert into t values ('shipped');");
		File.Copy(Path.Combine(streaming, "a.db"), Path.Combine(streaming, "b.db"));
		// b.db exists in both places with different rows; reading 'kept' shows the persistent copy
		// was not overwritten by the shipped one.
		Sqlite3(Path.Combine(temp, "b.db"), "create table t(s text); insert into t values ('kept');");

		Assert.Equal("shipped", new SqliteDatabase("a.db").ExecuteQuery("select s from t")[0]["s"]);
		Assert.True(File.Exists(Path.Combine(temp, "a.db")));
		Assert.Equal("kept", new SqliteDatabase("b.db").ExecuteQuery("select s from t")[0]["s"]);
	}

	[Fact]
	public void AFailingStatementThrowsSqliteExceptionWithSQLitesMessage()
	{
		// SQLite treats a zero-length file as an empty database, so the query fails on the missing
		// table and not on opening.
		File.WriteAllBytes(Path.Combine(temp, "e.db"), new byte[0]);
		SqliteException e = Assert.Throws<SqliteException>(() => new SqliteDatabase("e.db").ExecuteQuery("select * from nothing_here"));
		Assert.Equal("no such table: nothing_here", e.Message);
	}

	/// <summary>
	/// LocalizeManager.Start reads Text/english itself; then every literal that src/ passes to Get
	/// must have a non-empty English text.
	/// </summary>
	[Fact]
	public void EveryTextPassedToLocalizeHasAnEnglishLine()
	{
		Add<GameManager>("GameManager");
		Add<LocalizeManager>("LocalizeManager");
		GameManager.Instance.setLanguageSetting(1);
		// One frame lets LocalizeManager.Start run and load the texts for language 1.
		EngineLoop.Step(0.02f);

		// src is looked for beside the Assets folder, the parent of dataPath.
		string src = Path.Combine(Path.GetDirectoryName(Application.dataPath), "src");
		var missing = new List<string>();
		int count = 0;
		foreach (string file in Directory.GetFiles(src, "*.cs"))
		{
			// Only calls whose argument is one string literal match, with escapes allowed; calls
			// with variables or concatenation are not checked.
			foreach (Match m in Regex.Matches(File.ReadAllText(file), @"LocalizeManager\.Instance\.Get\s*\(\s*""((?:[^""\\]|\\.)*)""\s*\)"))
			{
				// Each escape is undone: \n becomes a newline and any other \x becomes x, so
				// "a\"b" is looked up as a"b.
				string key = Regex.Replace(m.Groups[1].Value, @"\\(.)", c => c.Groups[1].Value == "n" ? "\n" : c.Groups[1].Value);
				count++;
				if (LocalizeManager.Instance.Get(key) == string.Empty)
				{
					missing.Add(Path.GetFileName(file) + ": " + key);
				}
			}
		}
		// Guards against the pattern matching nothing, which would make the empty-list check pass
		// without checking anything.
		Assert.True(count > 100, "found only " + count + " calls");
		Assert.Empty(missing);
	}
}

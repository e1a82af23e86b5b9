/*
 * Collects every resource path that the source files or the game database refer to, loads each
 * one, and creates an instance of each GameObject. Every missing path is gathered first, so a
 * single failure lists all of them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Every resource that the scripts and the game data load, other than sprites (art that
/// stays missing), resolves to a working object.
/// </summary>
public class PrefabTests : RuleTestBase
{
	// スプライト以外のリソースの根 (Load<Sprite> や画像の列で読む画像は含めない)
	static readonly string[] roots = { "Prefabs/", "KY_effects/", "sound/", "Anime/", "Text/" };

	[Fact]
	public void EveryPathThatTheCodeAndTheDataLoadResolves()
	{
		var paths = new SortedSet<string>();
		string src = Path.Combine(Application.dataPath, "..", "src");
		// Group 1 is the optional generic type and group 2 the first string argument; for example,
		// Resources.Load<AudioClip>("sound/x") gives AudioClip and sound/x.
		var load = new Regex(@"Resources\.Load(?:All)?\s*(?:<\s*(\w+)\s*>)?\s*\(\s*""([^""]+)""");
		// Also catches names passed through helper methods: any string literal that starts with
		// one of the roots.
		var literal = new Regex(@"""((?:" + string.Join("|", roots.Select(Regex.Escape)) + @")[^""\\\n]*)""");
		foreach (string file in Directory.GetFiles(src, "*.cs")) {
			string code = File.ReadAllText(file);
			// Resources.Load に直接渡す文字列
			foreach (Match m in load.Matches(code)) {
				if (m.Groups[1].Value == "Sprite") continue;
				Assert.True(roots.Any(r => m.Groups[2].Value.StartsWith(r)), file + ": " + m.Groups[2].Value);
				paths.Add(m.Groups[2].Value);
			}
			// 音・エフェクト・アニメの名前として Load へ回される文字列 (PlayOneShotSE, fadeStartBGM, setEffect, playerAnime ...)
			foreach (Match m in literal.Matches(code)) {
				paths.Add(m.Groups[1].Value);
			}
		}
		DataTable skills = new SqliteDatabase("gamedata_sqlite").ExecuteQuery("select effect, sound from skill");
		DataTable monsters = new SqliteDatabase("gamedata_sqlite").ExecuteQuery(
			"select skill1_effect, skill1_sound, skill2_effect, skill2_sound, skill3_effect, skill3_sound from monster");
		foreach (DataTable table in new[] { skills, monsters }) {
			foreach (DataRow row in table.Rows) {
				foreach (string column in table.Columns) {
					string path = (string)row[column];
					// An empty cell means the skill or monster has no effect or sound.
					if (path != "") paths.Add(path);
				}
			}
		}
		// Each of these comes from a different scan, so all three must have found paths.
		Assert.Contains("Prefabs/ModalPanel", paths);
		Assert.Contains("sound/pocketSound/orehamou", paths);
		Assert.Contains("sound/soundeffect-lab/magic-cure1", paths);

		Resources.prefabs = PrefabTable.Build;
		var missing = new List<string>();
		foreach (string path in paths) {
			Object o = Resources.Load(path);
			if (o == null) {
				missing.Add(path);
			} else if (o is GameObject) {
				// Instantiating catches prefabs that load but cannot be built.
				Assert.NotNull(Object.Instantiate(o));
			}
		}
		Assert.True(missing.Count == 0, "missing: " + string.Join(", ", missing));
	}
}

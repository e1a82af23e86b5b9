/*
 * Checks dungeon rules on the data models alone, with no scenes: floor generation, encounters,
 * monster groups, bosses, mirror bosses and clear progress. Each test starts from NewGame, and
 * Enter makes a new dungeon the GameManager's current one on a chosen floor. Maps are 50x50 lists
 * in row order, so tile (x, y) sits at x + 50 * y. Random.InitState fixes every seed so the counts
 * and levels checked can be repeated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using CLASS = DungeonDataModel.DUNGEON_CLASS;
using TRANS = DungeonDataModel.FLOOR_TRANS_STATE;

public class DungeonTests : RuleTestBase
{
	public DungeonTests()
	{
		NewGame();
	}

	static DungeonDataModel Enter(CLASS dClass, int floor)
	{
		GameManager.Instance.NowDungeon = new DungeonDataModel(dClass);
		GameManager.Instance.NowDungeon.NowFloor = floor;
		return GameManager.Instance.NowDungeon;
	}

	/// <summary>
	/// These tiles end a walk: the flood fill below does not pass through them, yet each must sit
	/// beside a reached tile.
	/// </summary>
	static bool Stops(MapTokenModel t)
	{
		return t.isUpStair || t.isDownStair || t.isBoss || t.isHpCrystal || t.isMpCrystal || t.isCpCrystal || t.isChangeCrystal;
	}

	/// <summary>
	/// There is no bounds check; it is only used on tiles that are not walls, and the border is
	/// asserted to be walls, so x±1 and y±1 stay within 0..49.
	/// </summary>
	static IEnumerable<MapTokenModel> Beside(List<MapTokenModel> map, MapTokenModel t)
	{
		int[,] steps = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };
		for (int i = 0; i < 4; i++)
		{
			// For (10,10) this yields indices 511, 509, 560 and 460.
			yield return map[t.xIndex + steps[i, 0] + 50 * (t.yIndex + steps[i, 1])];
		}
	}

	/// <summary>
	/// RANK_H has 5 floors. Stairs, the boss and crystals stop a walk; every other floor tile must
	/// be reached from the start without crossing them, and each of them must be beside a reached tile.
	/// </summary>
	[Theory]
	[InlineData(1, TRANS.DOWN)]
	[InlineData(2, TRANS.UP)]
	[InlineData(3, TRANS.FALL_HOLL)]
	[InlineData(5, TRANS.DOWN)]
	public void FloorsKeepTheirRules(int floor, TRANS state)
	{
		DgGenerator generator = new GameObject("DgGenerator").AddComponent<DgGenerator>();
		// Only the final floor gets a boss in place of the down stair, which the counts below
		// depend on.
		bool last = floor == Enter(CLASS.RANK_H, floor).maxFloor;
		for (int seed = 0; seed < 20; seed++)
		{
			Random.InitState(seed);
			List<MapTokenModel> map = generator.generate(state);
			Assert.Equal(2500, map.Count);
			for (int i = 0; i < map.Count; i++)
			{
				MapTokenModel t = map[i];
				// Row order: index 123 must be x 23, y 2.
				Assert.True(t.xIndex == i % 50 && t.yIndex == i / 50, "index " + i);
				if (t.xIndex == 0 || t.yIndex == 0 || t.xIndex == 49 || t.yIndex == 49) Assert.True(t.isWall, "border " + i);
				if (Stops(t)) Assert.False(t.isWall, "spot on a wall " + i);
			}
			MapTokenModel up = map.Single(t => t.isUpStair);
			Assert.Equal(last ? 0 : 1, map.Count(t => t.isDownStair));
			Assert.Equal(last ? 1 : 0, map.Count(t => t.isBoss));
			Assert.True(map.Any(t => t.isHpCrystal) && map.Any(t => t.isMpCrystal) && map.Any(t => t.isCpCrystal) && map.Any(t => t.isChangeCrystal));

			// The start tile is the player position read after generating, so it follows the
			// arrival state.
			MapTokenModel start = map[GameManager.Instance.NowX() + 50 * GameManager.Instance.NowY()];
			Assert.False(start.isWall || Stops(start));
			// After going down the player starts beside the up stair, after going up beside the
			// down stair; FALL_HOLL has no such rule here.
			if (state == TRANS.DOWN) Assert.Contains(up, Beside(map, start));
			if (state == TRANS.UP) Assert.Contains(map.Single(t => t.isDownStair), Beside(map, start));

			// Breadth-first fill over open tiles; reached.Add is false for a tile already seen, so
			// each tile is queued once.
			var reached = new HashSet<MapTokenModel> { start };
			var queue = new Queue<MapTokenModel>(reached);
			while (queue.Count > 0)
			{
				foreach (MapTokenModel n in Beside(map, queue.Dequeue()))
				{
					if (!n.isWall && !Stops(n) && reached.Add(n)) queue.Enqueue(n);
				}
			}
			Assert.All(map.Where(t => !t.isWall && !Stops(t)), t => Assert.Contains(t, reached));
			Assert.All(map.Where(Stops), t => Assert.True(Beside(map, t).Any(reached.Contains), "cut off at " + t.xIndex + "," + t.yIndex));
		}
	}

	/// <summary>
	/// From 32 steps on every move meets monsters (1-3, RANK_XYZ one); stealth stops all encounters;
	/// after one step a meeting is rare.
	/// </summary>
	[Theory]
	[InlineData(CLASS.RANK_H, 32, 0, 100, 100, 3)]
	[InlineData(CLASS.RANK_XYZ, 40, 0, 100, 100, 1)]
	[InlineData(CLASS.RANK_H, 40, 5, 0, 0, 0)]
	[InlineData(CLASS.RANK_H, 1, 0, 0, 6, 3)]
	public void EncountersFollowStepsAndStealth(CLASS dClass, int steps, int stealth, int minMet, int maxMet, int maxGroup)
	{
		DungeonDataModel d = Enter(dClass, 1);
		GameManager.Instance.StealthCnt = stealth;
		Random.InitState(1);
		int met = 0;
		for (int i = 0; i < 100; i++)
		{
			// Cleared on every trial so the null check reflects only this call.
			d.MonsterList = null;
			if (d.EncountMonster(null, steps))
			{
				met++;
				Assert.InRange(d.MonsterList.Count, 1, maxGroup);
			}
			else
			{
				Assert.Null(d.MonsterList);
			}
		}
		Assert.InRange(met, minMet, maxMet);
	}

	/// <summary>
	/// Groups of 1-3 drawn from all of levels startLevel+floor/3-6 to startLevel+floor/2; with none there, from
	/// the five strongest (levels 94-99 in the data).
	/// </summary>
	[Theory]
	[InlineData(10, 7, 6, 13)]
	[InlineData(200, 1, 94, 99)]
	public void MonsterGroupsComeFromTheFloorsLevelRange(int startLevel, int floor, int minLevel, int maxLevel)
	{
		var sizes = new HashSet<int>();
		var levels = new List<int>();
		// Thirty seeds must between them produce all three group sizes, 1, 2 and 3.
		for (int seed = 0; seed < 30; seed++)
		{
			Random.InitState(seed);
			List<MonsterModel> list = SQLiteManager.Instance.getMonsterList(startLevel, floor);
			sizes.Add(list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				Assert.Equal(i, list[i].listId);
				Assert.False(list[i].isBoss() || list[i].isBossFollower);
				levels.Add(list[i].getTable().level);
			}
		}
		Assert.Equal(new HashSet<int> { 1, 2, 3 }, sizes);
		// Integer division: startLevel 10, floor 7 gives 10+2-6 = 6 up to 10+3 = 13; startLevel
		// 200 has no monsters in range, so 94 to 99.
		Assert.Equal(new[] { minLevel, maxLevel }, new[] { levels.Min(), levels.Max() });
	}

	/// <summary>
	/// The rank's boss in slot 0 and two escorts from the floor's level range, with three times their
	/// HP, except in RANK_XYZ.
	/// </summary>
	[Theory]
	[InlineData(CLASS.RANK_H, 5, 86, -2, 5, 3)]
	[InlineData(CLASS.RANK_XYZ, 1, 101, 93, 99, 1)]
	public void BossComesWithTwoEscorts(CLASS dClass, int floor, int bossId, int minLevel, int maxLevel, int hpTimes)
	{
		DungeonDataModel d = Enter(dClass, floor);
		Random.InitState(3);
		d.EncountBoss(null);
		List<MonsterModel> list = GameManager.Instance.NowDungeon.MonsterList;
		Assert.Equal(3, list.Count);
		Assert.Equal(bossId, list[0].id);
		Assert.True(list[0].isBoss());
		for (int i = 1; i < 3; i++)
		{
			Assert.Equal(i, list[i].listId);
			Assert.False(list[i].isBoss());
			Assert.InRange(list[i].getTable().level, minLevel, maxLevel);
			// Escorts start at full HP, the table's HP times 3 (times 1 in RANK_XYZ).
			Assert.Equal(list[i].getTable().hp * hpTimes, list[i].hp);
			Assert.Equal(list[i].hp, list[i].maxHP());
		}
	}

	/// <summary>
	/// The last boss at or below startLevel+4 (bosses 86-101 have levels 8, 14, ... 99), else the
	/// first; a mirror's party limit is 1 to 4.
	/// </summary>
	[Theory]
	[InlineData(1, 86)]
	[InlineData(10, 87)]
	[InlineData(99, 101)]
	public void MirrorBossMatchesItsLevel(int startLevel, int bossId)
	{
		// startLevel 10 allows up to 14, so boss 87 (level 14); startLevel 1 allows 5, below the
		// first boss's level 8, so 86; 99 gives 103 and the last boss, 101.
		DungeonDataModel d = new DungeonDataModel(CLASS.ROOKIE, startLevel);
		Assert.Equal(bossId, d.bossId);
		Assert.InRange(d.mirrorLimit, 1, 4);
	}

	[Fact]
	public void ClearingARankUnlocksTheNextAndProgressNeverGoesBack()
	{
		GameDataModel data = GameManager.Instance.nowData;
		data.clearDungeon(CLASS.RANK_C);
		Assert.Equal((int)CLASS.RANK_B, data.NormalDungeonIndex);
		data.clearDungeon(CLASS.RANK_H);
		// Clearing a lower rank after RANK_C leaves the index at RANK_B.
		Assert.Equal((int)CLASS.RANK_B, data.NormalDungeonIndex);
		data.clearDungeon(CLASS.RANK_B);
		Assert.Equal((int)CLASS.RANK_A, data.NormalDungeonIndex);
	}

	[Theory]
	[InlineData(CLASS.ROOKIE, 0)]
	[InlineData(CLASS.BASIC, 1)]
	[InlineData(CLASS.EXPERT, 2)]
	[InlineData(CLASS.MASTER, 3)]
	public void MirrorClearMarksItsOwnGrade(CLASS dClass, int which)
	{
		GameDataModel data = GameManager.Instance.nowData;
		data.clearMirror(dClass);
		// The flags follow the InlineData order, so the grade at index which must be the only one
		// set.
		bool[] flags = { data.IsClearedRookie, data.IsClearedBasic, data.IsClearedExpert, data.IsClearedMaster };
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(i == which, flags[i]);
		}
	}
}

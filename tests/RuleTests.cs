using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using JOB = GameDataModel.JOB_TYPE;

public class RuleTests : RuleTestBase
{
	public RuleTests()
	{
		NewGame();
	}

	/// <summary>A new member of the data's first character with this job and base rarity.</summary>
	static CharacterModel Member(JOB job, int baseRare)
	{
		DataRow row = SQLiteManager.Instance.getDataTable("character").Rows.First(r => (int)r["job"] == (int)job && (int)r["baseRare"] == baseRare);
		return new CharacterModel((int)row["id"]);
	}

	/// <summary>
	/// A view with each public Text, Image, Button and star list filled (as the prefabs do), with the
	/// managers that its effects reach.
	/// </summary>
	static T View<T>() where T : Component
	{
		Resources.prefabs = PrefabTable.Build;
		Add<PrefabManager>("PrefabManager");
		Add<SoundManager>("SoundManager").se = new GameObject("se").AddComponent<AudioSource>();
		GameObject go = new GameObject(typeof(T).Name);
		T view = go.AddComponent<T>();
		foreach (FieldInfo f in typeof(T).GetFields())
		{
			if (f.FieldType == typeof(Text)) f.SetValue(view, PrefabTable.text(f.Name, go));
			else if (f.FieldType == typeof(Image)) f.SetValue(view, PrefabTable.image(f.Name, go));
			else if (f.FieldType == typeof(Button)) f.SetValue(view, PrefabTable.button(f.Name, go));
			else if (f.FieldType == typeof(List<Image>)) f.SetValue(view, Enumerable.Range(0, 9).Select(i => PrefabTable.image("star" + i, go)).ToList());
		}
		return view;
	}

	/// <summary>
	/// Learning another job's skill costs 4x, 4.5x (truncated) or 5x its CP and level, the same both
	/// ways: Fighter-Scout and Mage-Healer 4x, Fighter-Healer and Scout-Mage 4.5x, Fighter-Mage and
	/// Scout-Healer 5x.
	/// </summary>
	[Fact]
	public void SkillCostsScaleWithTheJobGap()
	{
		int[,] times10 = { { 10, 40, 50, 45 }, { 40, 10, 45, 50 }, { 50, 45, 10, 40 }, { 45, 50, 40, 10 } };
		SkillTable skill = SQLiteManager.Instance.getSkill(1);
		skill.need_stone = 150;
		skill.need_level = 3;
		for (int m = 0; m < 4; m++)
		{
			CharacterModel member = Member((JOB)m, 1);
			for (int s = 0; s < 4; s++)
			{
				skill.job = (JOB)s;
				Assert.Equal(150 * times10[m, s] / 10, skill.needCP(member));
				Assert.Equal(3 * times10[m, s] / 10, skill.needLv(member));
			}
		}
	}

	/// <summary>Base stats are the job's base plus baseRare (HP 10 a point), at level 1 with full HP and MP.</summary>
	[Theory]
	[InlineData(JOB.FIGHTER, 3, 430, 13, 48, 48, 18, 33)]
	[InlineData(JOB.SCOUT, 1, 310, 21, 31, 36, 21, 46)]
	[InlineData(JOB.MAGE, 2, 270, 47, 22, 27, 47, 27)]
	[InlineData(JOB.HEALER, 4, 340, 44, 29, 34, 39, 34)]
	public void NewMembersGetTheirJobsStats(JOB job, int baseRare, int hp, int mp, int atk, int def, int mag, int spd)
	{
		CharacterModel c = Member(job, baseRare);
		Assert.Equal(new[] { 1, hp, hp, mp, mp, atk, def, mag, spd, baseRare }, new[] { c.level, c.hp, c.maxHp, c.mp, c.maxMp, c.atk, c.def, c.mag, c.spd, c.rare });
	}

	/// <summary>Four limit breaks from the base rarity, each raising the level cap (30, 40 ... 90, 99).</summary>
	[Theory]
	[InlineData(1, new[] { 30, 40, 50, 60, 70 })]
	[InlineData(4, new[] { 60, 70, 80, 90, 99 })]
	public void RarityRisesFourTimesAndRaisesTheLevelCap(int baseRare, int[] caps)
	{
		CharacterModel c = Member(JOB.MAGE, baseRare);
		Assert.Equal(caps[0], c.maxLevel());
		for (int i = 1; i < 5; i++)
		{
			Assert.True(c.upRare());
			Assert.Equal(caps[i], c.maxLevel());
		}
		Assert.False(c.upRare());
		Assert.Equal(baseRare + 4, c.rare);
	}

	/// <summary>
	/// Level training costs 2(l+1)^2 + 10(l+1) CP for level l to l+1 (1 to 4: 28 + 48 + 72); it stops
	/// at the rarity's cap (★1: 30) and when the next level is not affordable.
	/// </summary>
	[Theory]
	[InlineData(1, 10000, 3, 4, 148)]
	[InlineData(28, 10000, 3, 30, 4072)]
	[InlineData(1, 75, 3, 2, 28)]
	public void TrainingCostsCpPerLevelUpToTheCap(int level, int cp, int taps, int levelAfter, int spent)
	{
		CharacterModel c = Member(JOB.FIGHTER, 1);
		c.level = level;
		GameDataModel data = GameManager.Instance.nowData;
		data.saveMember(c);
		data.Cp = cp;
		GrowMemberView view = View<GrowMemberView>();
		view.init(c);
		for (int i = 0; i < taps; i++)
		{
			view.plusBtn.onClick.Invoke();
		}
		view.growBtn.onClick.Invoke();
		Assert.Equal(levelAfter, GameManager.Instance.getCharacter(c.id).level);
		Assert.Equal(cp - spent, data.Cp);
	}

	/// <summary>A limit break costs (rare+1)^2 x 1000 CP (★1: 4000); not without the CP, and not at the top rarity.</summary>
	[Theory]
	[InlineData(0, 4000, 2, 0)]
	[InlineData(0, 3999, 1, 3999)]
	[InlineData(4, 100000, 5, 100000)]
	public void LimitBreakCostsCpByRarity(int breaksBefore, int cp, int rareAfter, int cpAfter)
	{
		CharacterModel c = Member(JOB.SCOUT, 1);
		for (int i = 0; i < breaksBefore; i++)
		{
			c.upRare();
		}
		GameManager.Instance.nowData.Cp = cp;
		BreakLimitMemberView view = View<BreakLimitMemberView>();
		view.init(c);
		view.breakLimitBtn.onClick.Invoke();
		Assert.Equal(rareAfter, c.rare);
		Assert.Equal(cpAfter, GameManager.Instance.nowData.Cp);
	}

	/// <summary>Mirror ticket reward: limit 1, 2, 3, 4 allow 4, 3, 2, 1 tickets, less one for each failed try, never below 0.</summary>
	[Theory]
	[InlineData(1, 0, 4)]
	[InlineData(2, 1, 2)]
	[InlineData(3, 0, 2)]
	[InlineData(4, 2, 0)]
	public void MirrorRewardFallsWithLimitAndTries(int limit, int tries, int tickets)
	{
		DungeonDataModel d = new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.BASIC, 30);
		d.mirrorLimit = limit;
		d.ChallengCnt = tries;
		Assert.Equal(tickets, d.clearMirrorReward());
	}

	/// <summary>Attack is ATK x 2.5-3 less the enemy's DEF x 1-1.7 (a buff makes ATK 1.2x); magic the same with MAG against the enemy's MAG.</summary>
	[Fact]
	public void DamageWeighsAttackAgainstTheEnemysDefence()
	{
		BattleMember m = new GameObject("member").AddComponent<BattleMember>();
		m.chara = Member(JOB.FIGHTER, 3);
		BattleEnemy e = new GameObject("enemy").AddComponent<BattleEnemy>();
		e.monster = new MonsterModel(0, new MonsterTable(1));
		MonsterTable t = e.monster.getTable();
		Random.InitState(5);
		for (int i = 0; i < 30; i++)
		{
			Assert.InRange(m.atkDamage(100, e), (int)(2.5 * 48 - 1.7 * t.def), 3 * 48 - t.def);
			Assert.InRange(m.magDamage(100, e), (int)(2.5 * 18 - 1.7 * t.mag), 3 * 18 - t.mag);
		}
		m.chara.AtkUp();
		for (int i = 0; i < 30; i++)
		{
			Assert.InRange(m.atkDamage(100, e), (int)(2.5 * 57 - 1.7 * t.def), 3 * 57 - t.def);
		}
	}

	/// <summary>
	/// When the stair stops ordering, the character is drawn below each object that it still
	/// overlaps, one whose order is 0 too.
	/// </summary>
	[Fact]
	public void StairLeavesTheCharacterBelowWhatItOverlaps()
	{
		PlayCharacter player = new GameObject("player").AddComponent<PlayCharacter>();
		SpriteRenderer own = player.gameObject.AddComponent<SpriteRenderer>();
		OrderCollider stair = new GameObject("UpStair").AddComponent<OrderCollider>();
		stair.spriteRenderer = new GameObject("stair").AddComponent<SpriteRenderer>();
		player.collisionRendererList.Add(new GameObject("crystal").AddComponent<SpriteRenderer>());
		player.collisionRendererList.Add(stair.spriteRenderer);
		stair.stopOrderCheck(player);
		Assert.Equal(-1, own.sortingOrder);
	}

	/// <summary>An end callback that starts the popup again gets the new popup's end callback called.</summary>
	[Fact]
	public void PopupStartedAgainFromItsEndCallsItsNewEnd()
	{
		Resources.prefabs = PrefabTable.Build;
		PopupDamageText popup = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/PopupText"))).GetComponent<PopupDamageText>();
		bool second = false;
		popup.start("12", new Color(0.8f, 0, 0, 1), () => popup.start("3", new Color(0, 0.8f, 0, 1), () => second = true));
		for (int i = 0; i < 200 && !second; i++) EngineLoop.Step(1 / 30f);
		Assert.True(second);
	}

	/// <summary>The save and a running dungeon come back the same after a restart.</summary>
	[Fact]
	public void SaveSurvivesARestart()
	{
		GameManager gm = GameManager.Instance;
		GameDataModel data = gm.nowData;
		CharacterModel c = Member(JOB.HEALER, 2);
		c.addSkill(28);
		c.upRare();
		data.setPartyMember(null, c);
		data.Cp = 1234;
		data.Revival = 2;
		data.collectMob(7);
		data.clearDungeon(DungeonDataModel.DUNGEON_CLASS.RANK_G);
		data.PlayerType = GameDataModel.PLAYER_TYPE.WOMAN2;
		data.MirrorDungeonList = new List<DungeonDataModel> { new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.EXPERT, 60) };
		gm.NowDungeon = new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.RANK_F);
		gm.NowDungeon.NowFloor = 4;
		gm.setNowPosition(12, 34);
		gm.StealthCnt = 7;
		gm.saveStealthCnt();
		gm.NowDungeon.addCP(300);
		int mirrorBoss = data.MirrorDungeonList[0].bossId, mirrorLimit = data.MirrorDungeonList[0].mirrorLimit;

		EngineLoop.Reset();
		Managers();
		gm = GameManager.Instance;
		GameDataModel loaded = gm.loadGameData();
		gm.loadDungeonData();

		CharacterModel lc = Assert.Single(loaded.members());
		Assert.Equal(new[] { c.id, c.rare, 28 }, new[] { lc.id, lc.rare, lc.skillIdList.Single() });
		Assert.Same(lc, Assert.Single(loaded.PartyList));
		Assert.Equal(new[] { 1234, 5, 2, 7, (int)DungeonDataModel.DUNGEON_CLASS.RANK_F, (int)GameDataModel.PLAYER_TYPE.WOMAN2 },
			new[] { loaded.Cp, loaded.Tickets, loaded.Revival, loaded.CollectMonsters.Single(), loaded.NormalDungeonIndex, (int)loaded.PlayerType });
		DungeonDataModel mirror = loaded.MirrorDungeonList.Single();
		Assert.Equal(new[] { (int)DungeonDataModel.DUNGEON_CLASS.EXPERT, 60, mirrorBoss, mirrorLimit }, new[] { (int)mirror.dClass, mirror.startMonsterLevel, mirror.bossId, mirror.mirrorLimit });
		DungeonDataModel d = gm.NowDungeon;
		Assert.Equal(new[] { (int)DungeonDataModel.DUNGEON_CLASS.RANK_F, 4, 300, 7, 12, 34 }, new[] { (int)d.dClass, d.NowFloor, d.GetCp, gm.StealthCnt, gm.NowX(), gm.NowY() });
	}
}

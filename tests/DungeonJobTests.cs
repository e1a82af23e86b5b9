using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using CLASS = DungeonDataModel.DUNGEON_CLASS;

/// <summary>
/// Helpers for the dungeon, battle and mirror jobs. The party and the place are set up in the
/// save as the game keeps them; the jobs themselves are played with pads, taps and frames.
/// </summary>
public abstract class DungeonJobTest : JobTest
{
	protected static GameManager gm { get { return GameManager.Instance; } }

	/// <summary>
	/// A member hired and put in the party, with its ATK and SPD raised when given (the fastest
	/// in a battle acts every 3 s).
	/// </summary>
	protected static CharacterModel Hire(int id, int atk = 0, int spd = 0, params int[] skills)
	{
		CharacterModel c = new CharacterModel(id);
		if (atk > 0) c.atk = atk;
		if (spd > 0) c.spd = spd;
		c.skillIdList.AddRange(skills);
		data.saveMember(c);
		data.setPartyMember(null, c);
		return c;
	}

	/// <summary>
	/// Starts the game again inside RANK_H on this floor, with cp gathered: one 7x7 room (x and y
	/// 7..13) with the player in its middle (10,10); mark(x, y) gives a tile to put stairs and
	/// crystals on. Pads: LU is x+1, RU y+1, RD x-1, LD y-1.
	/// </summary>
	protected void EnterRoom(int floor, Action<Func<int, int, MapTokenModel>> mark = null, int cp = 0)
	{
		List<MapTokenModel> map = new List<MapTokenModel>();
		for (int y = 0; y < 50; y++) {
			for (int x = 0; x < 50; x++) map.Add(new MapTokenModel(x, y, x < 7 || x > 13 || y < 7 || y > 13));
		}
		if (mark != null) mark((x, y) => map[x + 50 * y]);
		gm.NowDungeon = new DungeonDataModel(CLASS.RANK_H);
		gm.NowDungeon.NowFloor = floor;
		gm.NowDungeon.GetCp = cp;
		gm.NowDungeon.MapTokenModelList = map;
		gm.setNowPosition(10, 10);
		game.Restart();
		OnFloor(null);
		UnityEngine.Random.InitState(1);
	}

	/// <summary>Waits until a floor other than the one left shows and its black screen has faded.</summary>
	protected void OnFloor(DungeonScene left)
	{
		Assert.True(game.WaitUntil(() => left == null && Floor() != null && !Floor().blackScreen.gameObject.activeSelf, 10), game.Screen());
	}

	protected static DungeonScene Floor() { return UnityEngine.Object.FindObjectOfType<DungeonScene>(); }
	protected static BattleScene Battle() { return UnityEngine.Object.FindObjectOfType<BattleScene>(); }

	/// <summary>
	/// Holds a pad until the player steps or a dialog opens, lets go and lets the step end.
	/// True when the player moved.
	/// </summary>
	protected bool Step(string pad)
	{
		int x = gm.NowX(), y = gm.NowY();
		int n = game.Find(pad);
		Assert.True(game.Down(n), game.Screen());
		game.WaitUntil(() => gm.NowX() != x || gm.NowY() != y || gm.modalDialogList.Count > 0, 1f);
		Assert.True(game.Up(n));
		game.Wait(0.4f);
		return gm.NowX() != x || gm.NowY() != y;
	}

	/// <summary>An encounter as a step makes one: the dungeon's monster list, then the scene's fade.</summary>
	protected void Encounter(params int[] monsterIds)
	{
		List<MonsterModel> list = new List<MonsterModel>();
		for (int i = 0; i < monsterIds.Length; i++) list.Add(new MonsterModel(i, new MonsterTable(monsterIds[i])));
		gm.NowDungeon.MonsterList = list;
		Floor().fade = 1;
		InBattle();
	}

	protected void InBattle()
	{
		Assert.True(game.WaitUntil(() => Battle() != null && Battle().isBattle && Battle().fade == 0, 10), game.Screen());
	}

	/// <summary>
	/// Picks the action (攻撃, 防御, スキル), waits until the member in this slot may act, taps it
	/// (and the skill) and waits until its turn has ended or a dialog shows.
	/// </summary>
	protected void Act(int slot, string action = "攻撃", string skill = null)
	{
		BattleScene b = Battle();
		BattleMember m = b.memberList[slot];
		Tap(action, 0.1f);
		Assert.True(game.WaitUntil(() => m.actionRemainTime == 0 && !b.isAction, 20), game.Screen());
		Tap(m.chara.getTable().getName(), 0.1f);
		if (skill != null) Tap(skill);
		game.WaitUntil(() => m.actionRemainTime > 0 && !b.isAction || gm.modalDialogList.Count > 0, 10);
	}

	/// <summary>Once the message dialog has opened, checks that it says this and closes it.</summary>
	protected void Close(string says)
	{
		game.Wait(0.5f);
		string screen = game.Screen();
		Assert.True(screen.Contains(says), screen);
		Tap("×");
	}

	protected static BattleEnemy Enemy(int slot) { return Battle().enemyList[slot]; }
}

public class DungeonJobTests : DungeonJobTest
{
	/// <summary>
	/// A wall stops a step; a floor tile takes it; past the map's side edges there is no tile. The
	/// down stair leads to floor 2 beside its up stair, and that one back up to a new floor 1 beside
	/// its down stair.
	/// </summary>
	[Fact]
	public void WalkAndTakeTheStairsDownAndUp()
	{
		Hire(1);
		EnterRoom(1, at => {
			at(10, 9).isWall = true;
			at(11, 11).isDownStair = true;
		});
		Assert.False(Step("LD"));
		Assert.True(Step("RU"));
		Assert.Equal(11, gm.NowY());
		// 左右の端の先はマップの外で、隣の行へは回り込まない
		MapManager manager = UnityEngine.Object.FindObjectOfType<MapManager>();
		Assert.Null(manager.getMapToken(0, 3).getRightDMap(manager));
		Assert.Null(manager.getMapToken(49, 3).getLeftUMap(manager));

		DungeonScene floor1 = Floor();
		Assert.True(Step("LU"));
		OnFloor(floor1);
		Assert.Equal(2, gm.NowDungeon.NowFloor);
		Assert.Contains("現階層：地下2/5F", game.Screen());
		string pad = PadTo(t => t.isUpStair);

		DungeonScene floor2 = Floor();
		Assert.True(Step(pad));
		OnFloor(floor2);
		Assert.Equal(1, gm.NowDungeon.NowFloor);
		Assert.NotNull(PadTo(t => t.isDownStair));
	}

	// 隣のマスが is なら、そこへ向かうパッド
	static string PadTo(Func<MapTokenModel, bool> isIt)
	{
		int x = gm.NowX(), y = gm.NowY();
		List<MapTokenModel> map = gm.NowDungeon.MapTokenModelList;
		if (isIt(map[x + 1 + 50 * y])) return "LU";
		if (isIt(map[x + 50 * (y + 1)])) return "RU";
		if (isIt(map[x - 1 + 50 * y])) return "RD";
		if (isIt(map[x + 50 * (y - 1)])) return "LD";
		return null;
	}

	/// <summary>
	/// Crystals stop the step and ask first: HP and MP refill the party, CP adds to the run's
	/// CP, the change crystal swaps a member; a used crystal is gone and its tile walkable.
	/// Leaving by the up stair of floor 1 banks the run's CP.
	/// </summary>
	[Fact]
	public void CrystalsThenLeavingFromFloorOneBanksCp()
	{
		CharacterModel fighter = Hire(1);
		fighter.addHp(-100);
		fighter.addMp(-5);
		data.saveMember(new CharacterModel(11));
		EnterRoom(1, at => {
			at(11, 10).isHpCrystal = true;
			at(10, 11).isMpCrystal = true;
			at(9, 10).isCpCrystal = true;
			at(10, 9).isChangeCrystal = true;
			at(8, 10).isUpStair = true;
		});
		Assert.False(Step("LU"));
		Tap("使う");
		Assert.Equal(410, data.PartyList[0].hp);
		Assert.False(Step("RU"));
		Tap("使う");
		Assert.Equal(11, data.PartyList[0].mp);
		Assert.False(Step("RD"));
		Tap("使う");
		Assert.Equal(100, gm.NowDungeon.GetCp);
		Assert.Contains("(CP)：100", game.Screen());

		Assert.False(Step("LD"));
		Tap("アレン");
		Tap("魔術師");
		Tap("ケイト");
		Assert.Equal(new[] { 11 }, data.PartyList.Select(c => c.id));

		Assert.True(Step("RD"));
		Assert.True(Step("RD"));
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(100, data.Cp);
		Assert.Null(gm.NowDungeon);
	}

	/// <summary>
	/// The boss tile of the last floor asks: going home banks the run's CP; challenging starts the
	/// boss fight, and winning it banks the CP, clears the rank and goes home.
	/// </summary>
	[Fact]
	public void BossTileOffersReturnOrChallenge()
	{
		Hire(1, 5000, 500, 3);
		Action<Func<int, int, MapTokenModel>> boss = at => at(11, 10).isBoss = true;
		EnterRoom(5, boss, 70);
		Assert.False(Step("LU"));
		Assert.Contains("支配者に挑戦しますか？", game.Screen());
		Tap("街へ帰還する");
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(70, data.Cp);

		EnterRoom(5, boss, 30);
		Assert.False(Step("LU"));
		Tap("挑戦する");
		InBattle();
		Assert.Equal("門番", Enemy(0).nameTxt.text);
		Assert.Contains("BGM: mukisudesyouriseyo", game.Screen());
		int cp = gm.NowDungeon.MonsterList.Sum(m => m.getTable().cp);
		Act(0, "スキル", "Sweep");
		Close(cp + "CP 入手！");
		Close("攻略が完了しました！");
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(70 + 30 + cp, data.Cp);
		Assert.Equal(1, data.NormalDungeonIndex);
	}

	/// <summary>
	/// Field skills from a member's details: stealth stops encounters and counts steps down, a
	/// heal picks a member, a pitfall drops a floor, and return leaves with the run's CP.
	/// </summary>
	[Fact]
	public void FieldSkills()
	{
		CharacterModel scout = Hire(6, 0, 0, 14, 17, 19);
		scout.maxMp = scout.mp = 40;
		data.saveMember(scout);
		scout.addHp(-200);
		Hire(16, 0, 0, 28);
		EnterRoom(1, null, 40);

		UseFieldSkill("フィン", "Stealth");
		Assert.Equal(100, gm.StealthCnt);
		Assert.Equal(32, data.PartyList[0].mp);
		Assert.True(Step("RU"));
		Assert.Equal(99, gm.StealthCnt);
		Assert.Equal("99", Floor().stealthTxt.text);

		UseFieldSkill("ポーラ", "Heal");
		Tap("フィン");
		Assert.True(data.PartyList[0].hp > 110);

		DungeonScene floor1 = Floor();
		UseFieldSkill("フィン", "Pitfall");
		OnFloor(floor1);
		Assert.Equal(2, gm.NowDungeon.NowFloor);

		UseFieldSkill("フィン", "Return");
		Tap("脱出");
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(40, data.Cp);
	}

	/// <summary>
	/// A target is picked by tapping an enemy; the attack hits it alone, defend stands guard until
	/// the member's next turn ends, a skill costs its MP; the enemies take turns; beating them
	/// all adds their CP to the run, records them and goes back to the floor.
	/// </summary>
	[Fact]
	public void BattleCommandsEnemyTurnsAndVictory()
	{
		CharacterModel fighter = Hire(1, 100, 200, 3);
		fighter.maxHp = fighter.hp = 2000;
		data.saveMember(fighter);
		EnterRoom(1);
		Encounter(1, 4);
		BattleScene b = Battle();
		Tap("ゴブリン", 0.1f);
		Assert.Same(Enemy(1), b.selectEnemy);
		Act(0);
		Assert.Equal(150, Enemy(0).monster.hp);
		Assert.True(Enemy(1).monster.hp < 300);

		Act(0, "防御");
		Assert.True(b.memberList[0].isDefend);
		Assert.True(game.WaitUntil(() => data.PartyList[0].hp < 2000, 20), game.Screen());

		DungeonScene left = Floor();
		Act(0, "スキル", "Sweep");
		Assert.False(b.memberList[0].isDefend);
		Assert.Equal(3, data.PartyList[0].mp);
		Close("28CP 入手！");
		OnFloor(left);
		Assert.Equal(28, gm.NowDungeon.GetCp);
		Assert.Null(gm.NowDungeon.MonsterList);
		Assert.Equal(new[] { 1, 4 }, data.CollectMonsters);
	}

	/// <summary>
	/// Escaping while every member is ready goes back to the floor. A wiped-out party may drink a
	/// revival potion and fight on; without one it goes home with half the run's CP.
	/// </summary>
	[Fact]
	public void EscapeThenDefeatRevivalAndGoingHome()
	{
		Hire(1);
		data.Revival = 1;
		EnterRoom(1, null, 100);
		Encounter(1);
		BattleScene b = Battle();
		Assert.True(game.WaitUntil(() => b.memberList[0].actionRemainTime == 0, 20), game.Screen());
		Tap("一時停止");
		UnityEngine.Random.InitState(1);
		DungeonScene left = Floor();
		Tap("戦闘から逃げる");
		OnFloor(left);
		Assert.Null(gm.NowDungeon.MonsterList);

		Encounter(62);
		Assert.True(game.WaitUntil(() => gm.modalDialogList.Count > 0, 30), game.Screen());
		game.Wait(0.5f);
		Tap("薬を使う");
		Assert.Equal(205, data.PartyList[0].hp);
		Assert.Equal(0, data.Revival);
		Assert.True(game.WaitUntil(() => data.PartyList[0].isDead() && gm.modalDialogList.Count > 0, 30), game.Screen());
		Close("全滅してしまいました…。");
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(50, data.Cp);
	}

	/// <summary>
	/// A restart on the floor comes back to the same floor, tile and map; a restart in a battle
	/// comes back to the battle with the enemies as they were. The encounter is met by walking.
	/// </summary>
	[Fact]
	public void RestartResumesTheFloorAndTheBattle()
	{
		Hire(1);
		EnterRoom(2, at => at(11, 10).isHpCrystal = true, 30);
		Assert.True(Step("RU"));
		game.Restart();
		OnFloor(null);
		Assert.Equal(2, gm.NowDungeon.NowFloor);
		Assert.Equal(11, gm.NowY());
		Assert.True(gm.NowDungeon.MapTokenModelList[11 + 50 * 10].isHpCrystal);
		Assert.Contains("(CP)：30", game.Screen());

		UnityEngine.Random.InitState(12);
		for (int i = 0; i < 32 && gm.NowDungeon.MonsterList == null; i++) Assert.True(Step(i % 2 == 0 ? "LD" : "RU"));
		InBattle();
		Act(0);
		int[] hp = gm.NowDungeon.MonsterList.Select(m => m.hp).ToArray();
		Assert.Contains(hp, h => h < 150);
		game.Restart();
		InBattle();
		Assert.Equal(hp, Battle().enemyList.Where(e => e.monster != null).Select(e => e.monster.hp));
	}

	/// <summary>
	/// The mirror list is made once a server day: its title bears the date, a mirror whose limit
	/// is below the party size cannot be picked. A picked mirror is a boss fight at once; winning
	/// gives its tickets and marks it cleared for the day, so it cannot be tried again.
	/// </summary>
	[Fact]
	public void MirrorListPartyLimitBossFightAndTicketReward()
	{
		Hire(1, 20000, 500, 3);
		Hire(11);
		MoveTo("封魔の鏡", "MirrorScene");
		UnityEngine.Random.InitState(3);
		List<Game.Control> cells = MirrorList();
		Assert.Equal(DateTime.UtcNow.Date, data.DungeonRefreshDate.Date);
		Assert.Contains(DateTime.UtcNow.ToString("yyyy/MM/dd：") + "封魔の鏡", game.Screen());
		Assert.Equal(new[] { 3, 1, 1, 4 }, data.MirrorDungeonList.Select(d => d.mirrorLimit));
		Assert.Equal(new[] { false, true, true, false }, cells.Select(c => c.noAction));
		Assert.Contains("人数超過", cells[1].label);

		Tap("初級");
		InBattle();
		Assert.True(Enemy(0).monster.isBoss());
		Act(0, "スキル", "Sweep");
		Close("魔物を討伐しました！");
		Close("召喚チケットを2枚入手！");
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(7, data.Tickets);
		Assert.True(data.IsClearedRookie);

		MoveTo("封魔の鏡", "MirrorScene");
		cells = MirrorList();
		Assert.Contains("本日分討伐済", cells[0].label);
		Assert.True(cells[0].noAction);
		Tap("初級");
		Assert.Single(gm.modalDialogList);
		Assert.Null(gm.NowDungeon);
	}

	List<Game.Control> MirrorList()
	{
		Tap("封魔の鏡");
		Assert.True(game.WaitUntil(() => gm.modalDialogList.Count > 0, 10), game.Screen());
		game.Wait(0.5f);
		return game.Controls().Where(c => c.kind == "cell").ToList();
	}

	void UseFieldSkill(string member, string skill)
	{
		Tap(member);
		Tap("スキル一覧");
		Tap(skill);
	}
}

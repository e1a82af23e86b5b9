using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Purchasing;
using Xunit;
using JOB = GameDataModel.JOB_TYPE;

/// <summary>
/// Summons (with tickets and paid), training, party setup and
/// entering a normal dungeon, played through the Guild and the dungeon entrance.
/// </summary>
public class GuildJobTests : JobTest
{
	/// <summary>Opens the summon menu, picks a summon and taps its execute button.</summary>
	void Summon(string kind)
	{
		Tap("契約召喚");
		Tap(kind);
		Tap("召喚実行", 0f);
	}

	/// <summary>
	/// Lets the summon's animation (about 5 s) run until its result is up: a member's card (閉じる)
	/// or the 契約結果 list. Returns the screen.
	/// </summary>
	string Result()
	{
		Assert.True(game.WaitUntil(() => TopTitle() == "契約結果" || game.Find("閉じる") > 0, 8f), game.Screen());
		game.Wait(0.5f);
		return game.Screen();
	}

	static string TopTitle()
	{
		var list = GameManager.Instance.modalDialogList;
		return list.Count > 0 ? list[list.Count - 1].titleText.text : null;
	}

	/// <summary>The labels of the list cells on screen.</summary>
	string[] Cells()
	{
		return game.Controls().Where(c => c.kind == "cell").Select(c => c.label).ToArray();
	}

	static int RareGain()
	{
		return data.members().Sum(m => m.rare - m.getTable().baseRare);
	}

	/// <summary>Taps a button showing "使用CP:n" and checks that just n CP were paid.</summary>
	void PayCp(string button)
	{
		string label = game.Controls()[game.Find(button) - 1].label;
		int cost = int.Parse(Regex.Match(label, @"使用CP:(\d+)").Groups[1].Value);
		int before = data.Cp;
		Assert.True(cost > 0, label);
		Tap(button);
		Assert.Equal(before - cost, data.Cp);
	}

	/// <summary>
	/// Normal summon (1 ticket) brings a new member, six summon (5 tickets) six draws; with every
	/// member owned a draw raises a rarity, with every rarity at its cap it pays CP. A six summon
	/// with 4 tickets cannot be started.
	/// </summary>
	[Fact]
	public void TicketSummonsBringMembersRarityUpsOrCp()
	{
		UnityEngine.Random.InitState(8);
		MoveTo("ギルド", "GuildScene");
		Summon("一般召喚");
		string screen = Result();
		CharacterModel first = Assert.Single(data.members());
		Assert.Contains(first.getTable().getName(), screen);
		Assert.Equal(4, data.Tickets);
		Tap("閉じる");

		// 4枚では六連召喚は実行できない
		Tap("六連召喚");
		Game.Control execute = game.Controls()[game.Find("召喚実行[5枚]") - 1];
		Assert.True(execute.noAction, game.Screen());
		Tap("召喚実行[5枚]", 6f);
		Assert.Equal(4, data.Tickets);
		Assert.Single(data.members());
		game.Back();
		game.Wait(1f);
		game.Back();
		game.Wait(1f);

		data.Tickets = 7;
		Summon("六連召喚");
		Result();
		string[] rows = Cells();
		Assert.Equal(6, rows.Length);
		Assert.Equal(2, data.Tickets);
		Assert.Equal(data.members().Count - 1, rows.Count(r => r.Contains("契約完了！")));
		Assert.Equal(RareGain(), rows.Count(r => r.Contains("限界突破！")));
		Assert.Equal(6, rows.Count(r => r.Contains("契約完了！") || r.Contains("限界突破！") || r.Contains("上限報酬")));
		game.Back();
		game.Wait(1f);
		game.Back();
		game.Wait(1f);

		// 全員と契約済み: レア度が上がる
		int count = SQLiteManager.Instance.getDataTable("character").Rows.Count;
		for (int id = 1; id <= count; id++)
		{
			if (GameManager.Instance.getCharacter(id) == null) data.saveMember(new CharacterModel(id));
		}
		var rares = data.members().ToDictionary(m => m.id, m => m.rare);
		Summon("一般召喚");
		screen = Result();
		CharacterModel up = Assert.Single(data.members(), m => m.rare != rares[m.id]);
		Assert.Equal(rares[up.id] + 1, up.rare);
		Assert.Contains(up.getTable().getName(), screen);
		Assert.Equal(1, data.Tickets);
		Tap("閉じる");
		game.Back();
		game.Wait(1f);

		// 全員レア度上限: CP になる
		foreach (CharacterModel m in data.members())
		{
			while (m.upRare()) { }
		}
		int cp = data.Cp;
		Summon("一般召喚");
		Result();
		string row = Assert.Single(Cells());
		Assert.Contains("上限報酬", row);
		Assert.Equal(cp + int.Parse(Regex.Match(row, @"CP:(\d+)").Groups[1].Value), data.Cp);
		Assert.True(data.Cp > cp);
		Assert.Equal(0, data.Tickets);
	}

	/// <summary>
	/// The daily summon (2 tickets) moves to the next job once per server (NTP) day, shows the
	/// date and draws a member of that job.
	/// </summary>
	[Fact]
	public void DailySummonDrawsTheJobOfTheServersDay()
	{
		UnityEngine.Random.InitState(3);
		DateTime today = DateTime.UtcNow.Date;
		data.DailyJobRefreshDate = today.AddDays(-1);
		data.dailyJob = JOB.SCOUT;
		MoveTo("ギルド", "GuildScene");
		Tap("契約召喚");
		Tap("デイリー召喚");
		Assert.True(game.WaitUntil(() => game.Find("召喚実行[2枚]") > 0, 5f), game.Screen());
		game.Wait(0.5f);
		string screen = game.Screen();
		Assert.Equal(JOB.MAGE, data.dailyJob);
		Assert.Equal(today, data.DailyJobRefreshDate.Date);
		Assert.Contains(today.ToString("yyyy/MM/dd：") + "デイリー召喚", screen);
		Assert.Contains(Common.getJobName(JOB.MAGE) + "を召喚しますか？", screen);

		Tap("召喚実行[2枚]", 0f);
		Result();
		Assert.Equal(JOB.MAGE, Assert.Single(data.members()).getTable().jobType);
		Assert.Equal(3, data.Tickets);
		Tap("閉じる");

		// 同じ日にもう一度開いても変わらない
		Tap("デイリー召喚");
		Assert.True(game.WaitUntil(() => game.Find("召喚実行[2枚]") > 0, 5f), game.Screen());
		Assert.Equal(JOB.MAGE, data.dailyJob);
	}

	/// <summary>
	/// A paid summon answered unpaid shows the error and changes nothing; paid, it
	/// summons and consumes the product; paid and not consumed (the game quit during the
	/// animation), it is offered again after a restart and completes. Draws follow the odds shown.
	/// </summary>
	[Fact]
	public void PaidSummonsReachTheStoreAndAnUnconsumedOneIsResumed()
	{
		UnityEngine.Random.InitState(5);
		MoveTo("ギルド", "GuildScene");
		int cp = data.Cp;
		Summon("上級召喚");
		Assert.True(game.WaitUntil(() => game.Screen().Contains("召喚時にエラーが発生しました。"), 3f), game.Screen());
		game.Wait(0.5f);
		Assert.Empty(data.members());
		Assert.Equal(new[] { 5, cp }, new[] { data.Tickets, data.Cp });
		Assert.Empty(TestStore.Pending);
		Assert.Empty(TestStore.Confirmed);
		Assert.Null(IAPManager.Instance.purchasingProduct);
		Assert.Equal(0, game.Find("LoadingLockBtn"));
		Tap("×");

		TestStore.PayNextPurchase();
		Summon("上級召喚");
		Result();
		Assert.True(Assert.Single(data.members()).rare >= 2);
		Assert.Equal(new[] { IAPManager.SUMMON1 }, TestStore.Confirmed);
		Assert.Empty(TestStore.Pending);
		Tap("閉じる");
		game.Back();
		game.Wait(1f);

		TestStore.PayNextPurchase();
		Summon("上級六連召喚");
		Assert.True(game.WaitUntil(() => TestStore.Pending.Count > 0, 3f), game.Screen());
		game.Restart();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		game.Wait(1f);
		MoveTo("ギルド", "GuildScene");
		int before = data.members().Count + RareGain();
		Tap("契約召喚");
		Tap("上級六連召喚 / 購入済みの契約あり");
		Assert.Contains("未完了の契約を確認します。", game.Screen());
		Tap("×");
		Result();
		Assert.Equal(6, Cells().Length);
		Assert.Equal(before + 6, data.members().Count + RareGain());
		Assert.Equal(new[] { IAPManager.SUMMON1, IAPManager.SUMMON6 }, TestStore.Confirmed);
		Assert.Empty(TestStore.Pending);

		// 確認ダイアログに出した出現確率 (★4 25%, ★3 40%, ★2 35%) のとおりに引く
		var pool = SQLiteManager.Instance.getDataTable("character").Rows.Where(r => (int)r["baseRare"] > 1).Select(r => new CharacterTable((int)r["id"])).ToList();
		GuildScene guild = UnityEngine.Object.FindObjectOfType<GuildScene>();
		int[] drawn = new int[5];
		for (int i = 0; i < 4000; i++) drawn[new CharacterTable(guild.summonPaid(pool)).baseRare]++;
		Assert.InRange(drawn[4], 920, 1080);
		Assert.InRange(drawn[3], 1520, 1680);
	}

	/// <summary>
	/// A paid six summon with just 7 rarity steps left in the pool: every draw raises one of the two
	/// mercenaries that still have steps, and none falls outside the table or turns into CP.
	/// </summary>
	[Fact]
	public void PaidSixSummonDrawsOnlyMercenariesWithStepsLeft()
	{
		UnityEngine.Random.InitState(3);
		for (int id = 1; id <= 20; id++) {
			CharacterModel c = new CharacterModel(id);
			c.rare = c.maxRare - (id == 3 ? 4 : id == 4 ? 3 : 0);
			data.saveMember(c);
		}
		int cp = data.Cp;
		MoveTo("ギルド", "GuildScene");
		TestStore.PayNextPurchase();
		Summon("上級六連召喚");
		Result();
		Assert.Equal(20, data.members().Count);
		Assert.Equal(cp, data.Cp);
		Assert.Equal(1, data.members().Sum(m => m.maxRare - m.rare));
	}

	/// <summary>
	/// The Guild's 育成: limit break, level training and learning a skill, each paying the CP that
	/// its button shows.
	/// </summary>
	[Fact]
	public void TrainingInTheGuildPaysCp()
	{
		data.saveMember(new CharacterModel(1));
		data.Cp = 10000;
		MoveTo("ギルド", "GuildScene");
		Tap("育成");
		Tap(Common.getJobName(JOB.FIGHTER));
		Tap("アレン");

		Tap("限界突破");
		PayCp("BreakLimitBtn");
		Assert.Equal(2, GameManager.Instance.getCharacter(1).rare);
		game.Back();
		game.Wait(1f);

		Tap("訓練");
		Tap("PlusBtn");
		PayCp("GrowBtn");
		Assert.Equal(2, GameManager.Instance.getCharacter(1).level);
		game.Back();
		game.Wait(1f);

		Tap("スキル修得");
		Tap(Common.getJobName(JOB.FIGHTER) + " スキル");
		int cell = game.Find("CP:");
		Assert.True(cell > 0, game.Screen());
		string name = game.Controls()[cell - 1].label.Split('/')[0].Trim();
		Tap("CP:");
		PayCp("LearnSkillBtn");
		Assert.Contains("スキル修得済み", game.Screen());
		int skill = Assert.Single(GameManager.Instance.getCharacter(1).skillIdList);
		Assert.Equal(name, SQLiteManager.Instance.getSkill(skill).name);
	}

	/// <summary>
	/// At the dungeon entrance: fill the four slots, see a member's details, replace one and take
	/// one out. A full party has no slot left to add to.
	/// </summary>
	[Fact]
	public void PartySetupAddsReplacesAndRemovesMembers()
	{
		foreach (int id in new[] { 1, 3, 6, 11, 16 }) data.saveMember(new CharacterModel(id));
		MoveTo("地を穿つ穴", "NormalDungeonScene");
		string[] names = { "アレン", "フィン", "ケイト", "ポーラ" };
		JOB[] jobs = { JOB.FIGHTER, JOB.SCOUT, JOB.MAGE, JOB.HEALER };
		for (int i = 0; i < 4; i++)
		{
			Tap("(empty)");
			Tap(Common.getJobName(jobs[i]));
			Tap(names[i]);
		}
		Assert.Equal(names, data.PartyList.Select(m => m.getTable().getName()));
		Assert.Equal(0, game.Find("(empty)"));

		Tap("アレン");
		string screen = game.Screen();
		Assert.Contains("1/30", screen);
		Assert.Contains(data.PartyList[0].maxHp.ToString(), screen);
		Tap("メンバー交代");
		Tap(Common.getJobName(JOB.FIGHTER));
		Assert.Single(Cells());
		Tap("カイル");
		Assert.Equal(new[] { "カイル", "フィン", "ケイト", "ポーラ" }, data.PartyList.Select(m => m.getTable().getName()));

		Tap("カイル");
		Tap("メンバー交代");
		Tap("パーティから外す");
		Assert.Equal(new[] { "フィン", "ケイト", "ポーラ" }, data.PartyList.Select(m => m.getTable().getName()));
		Assert.Equal("フィン", game.Controls()[0].label);
		Assert.True(game.Find("(empty)") > 0);
	}

	/// <summary>
	/// 迷宮 with no party only tells the player to set one; with a party it lists the ranks
	/// reached, and the one picked starts on floor 1 in DungeonScene.
	/// </summary>
	[Fact]
	public void NormalDungeonStartsOnFloorOneOfAnUnlockedRank()
	{
		data.saveMember(new CharacterModel(1));
		data.clearDungeon(DungeonDataModel.DUNGEON_CLASS.RANK_G);
		MoveTo("地を穿つ穴", "NormalDungeonScene");
		Tap("迷宮");
		Assert.Contains("パーティが未編成です。", game.Screen());
		Tap("×");
		Assert.Equal("NormalDungeonScene", game.SceneName());

		Tap("(empty)");
		Tap(Common.getJobName(JOB.FIGHTER));
		Tap("アレン");
		Tap("迷宮");
		string[] ranks = Cells();
		Assert.Equal(3, ranks.Length);
		DungeonDataModel f = new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.RANK_F);
		Assert.StartsWith(f.getCircleName(), ranks[2]);
		Tap(ranks[2]);
		Assert.True(game.WaitForScene("DungeonScene", 10), game.Screen());
		game.Wait(1f);
		Assert.Equal(DungeonDataModel.DUNGEON_CLASS.RANK_F, GameManager.Instance.NowDungeon.dClass);
		Assert.Equal(1, GameManager.Instance.NowDungeon.NowFloor);
		Assert.Contains("現階層：地下1/" + f.maxFloor + "F", game.Screen());
	}
}

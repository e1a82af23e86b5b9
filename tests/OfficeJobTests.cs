/*
 * Drives the running game from OfficeScene by tapping labelled controls, then checks the outcome
 * in three places: the GameManager data, the SoundManager audio sources and the text dump of the
 * screen. Dialog() reads the title of the topmost modal, so each step can confirm which dialog is
 * open or that none is. Several tests call game.Restart on the same data folder to show that a
 * change was saved, not just held in memory.
 */
using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

/// <summary>
/// What the office's settings, Google Play, credits, catalogue and gift entries do, and
/// moving between the scenes.
/// </summary>
public class OfficeJobTests : JobTest
{
	/// <summary>
	/// Its bgm and se AudioSources are read directly for mute state, clip name and playback.
	/// </summary>
	static SoundManager sound { get { return SoundManager.Instance; } }

	// 一番上のダイアログの題
	static string Dialog()
	{
		var list = GameManager.Instance.modalDialogList;
		// Returns null when no dialog is open, which lets a test check that an action closed every
		// dialog.
		return list.Count == 0 ? null : list[list.Count - 1].titleText.text;
	}

	/// <summary>
	/// Each test checks that closing a sub-dialog leaves its parent list on top.
	/// </summary>
	void Close()
	{
		Tap("×");
	}

	[Fact]
	public void SettingsMuteSoundSwitchLanguageAndCycleTheLookAndKeepThemAfterARestart()
	{
		Tap("設定");
		Tap("ゲーム設定");
		Assert.Equal("ゲーム設定", Dialog());
		Assert.Contains("look: man1", game.Screen());
		// The wait lets the change apply before both audio sources are checked as muted.
		Assert.True(game.SetValue(game.Find("サウンド"), "off"));
		game.Wait(0.5f);
		Assert.True(sound.bgm.mute && sound.se.mute);
		// Stepping back from the starting man1 lands on WOMAN4, so the look list wraps around;
		// three ▶ taps from there reach MAN2.
		Tap("◀");
		Assert.Equal(GameDataModel.PLAYER_TYPE.WOMAN4, data.PlayerType);
		Tap("▶");
		Tap("▶");
		Tap("▶");
		Assert.Equal(GameDataModel.PLAYER_TYPE.MAN2, data.PlayerType);
		Assert.Contains("look: man2", game.Screen());
		// 言語を選ぶと設定が閉じ、一覧がその言語で開き直る
		Assert.True(game.SetValue(game.Find("言語"), "English"));
		game.Wait(1f);
		// The English title shows the list was rebuilt with translated text, not the key texts
		// that the Japanese culture gives.
		Assert.Equal("Settings & Help", Dialog());

		// Mute, look and language must all come back from the save after this restart.
		game.Restart();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		game.Wait(1f);
		Assert.True(sound.bgm.mute && sound.se.mute);
		Assert.Contains("(sound off)", game.Screen());
		Assert.Equal(GameDataModel.PLAYER_TYPE.MAN2, data.PlayerType);
		Tap("設定");
		Assert.Equal("Settings & Help", Dialog());
		Tap("Settings");
		Assert.Contains("サウンド = off", game.Screen());
		Assert.Contains("look: man2", game.Screen());
		Assert.True(game.SetValue(game.Find("サウンド"), "on"));
		game.Wait(0.5f);
		Assert.False(sound.bgm.mute || sound.se.mute);
		// Switching back to 日本語 makes the list's title the Japanese key again.
		Assert.True(game.SetValue(game.Find("言語"), "日本語"));
		game.Wait(1f);
		Assert.Equal("設定・ヘルプ", Dialog());
	}

	[Fact]
	public void GooglePlaySignsOutAndInSavesLoadsAndUnlocksAchievements()
	{
		// 起動時にサインイン済み。解除するとフラグが残り、次の起動でもサインインしない
		Assert.True(PlayGamesPlatform.Instance.IsAuthenticated());
		Tap("設定");
		Tap("Google Play連携");
		Assert.Equal("Google Play連携", Dialog());
		Tap("Google Play連携解除");
		Assert.False(PlayGamesPlatform.Instance.IsAuthenticated());
		// Data changed while signed out: reaching 20 collected monsters meets an achievement that
		// cannot be reported yet, and CP 777 marks this save for the load check.
		for (int id = 1; id <= 20; id++) data.collectMob(id);
		data.Cp = 777;
		game.Restart();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		game.Wait(1f);
		Assert.False(PlayGamesPlatform.Instance.IsAuthenticated());

		// サインインして一覧を開くと、サインアウト中に満たした実績が解除される
		Tap("設定");
		Tap("Google Play連携");
		Assert.True(PlayGamesPlatform.Instance.IsAuthenticated());
		// The sign-in flag is set and the sign-out flag cleared, so the next launch signs in
		// again.
		Assert.True(GameManager.Instance.GPGSSignInFlag() && !GameManager.Instance.GPGSSignOutFlag());
		Assert.Equal("Google Play連携", Dialog());
		// Exactly 20 monsters were collected, so the 20 achievement is unlocked and the 40 one is
		// not.
		Assert.True(PlayGamesPlatform.Instance.GetAchievement("YOUR_ACHIEVEMENT_ID_MONSTERS_20").IsUnlocked);
		Assert.False(PlayGamesPlatform.Instance.GetAchievement("YOUR_ACHIEVEMENT_ID_MONSTERS_40").IsUnlocked);
		Tap("実績確認");
		Assert.Null(Dialog());

		// クラウドに何も無ければ新しく保存する
		Tap("設定");
		Tap("Google Play連携");
		Tap("セーブデータ");
		// The screen dump indents continued lines; removing that indent lets the two-line message
		// match.
		Assert.Contains("現在のゲームデータを\n保存しました。", game.Screen().Replace("\n  ", "\n"));
		Close();
		// Changing CP after saving makes the load observable: getting 777 back proves the cloud
		// copy replaced the local data.
		data.Cp = 5;

		// 保存したものを選んでロードすると端末のセーブが置き換わり、事務所に戻る
		Tap("設定");
		Tap("Google Play連携");
		Tap("セーブデータ");
		OfficeScene office = UnityEngine.Object.FindObjectOfType<OfficeScene>();
		Tap("ロード");
		// Unity's == null is true for a destroyed object, so this waits until the old OfficeScene
		// is gone and a new one exists, meaning the scene reloaded.
		Assert.True(game.WaitUntil(() => office == null && UnityEngine.Object.FindObjectOfType<OfficeScene>() != null, 5), game.Screen());
		Assert.Equal(777, data.Cp);
		// After a restart the loaded CP is still 777, so the load was written to the device save.
		game.Restart();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(777, data.Cp);
	}

	[Fact]
	public void CreditsAndTheLegalNoticeOpenFromTheSettingsList()
	{
		Tap("設定");
		Tap("ゲームクレジット");
		Assert.Equal("ゲームクレジット", Dialog());
		Assert.Contains("サンプル工房", game.Screen());
		Close();
		Assert.Equal("設定・ヘルプ", Dialog());
		Tap("特定商取引法に基づく表記");
		Assert.Equal("特定商取引法に基づく表記", Dialog());
		string screen = game.Screen();
		Assert.Contains("■販売事業者名■", screen);
		Assert.Contains("support@developer.example", screen);
		Close();
		Assert.Equal("設定・ヘルプ", Dialog());
	}

	[Fact]
	public void CatalogueShowsKnownMercenariesAndMonstersAndOthersAsUnknown()
	{
		var characters = SQLiteManager.Instance.getDataTable("character").Rows;
		// Cells are compared by index, so the list is expected in the same order as these
		// character rows.
		var fighters = characters.Where(r => (int)r["job"] == 0).Select(r => new CharacterTable(r)).ToList();
		// Only fighters[1] is hired, so only cell 1 shows a name and rarity.
		data.saveMember(new CharacterModel(fighters[1].id));
		var monsters = SQLiteManager.Instance.getDataTable("monster").Rows.Select(r => new MonsterTable(r)).ToList();
		MonsterTable normal = monsters.First(m => m.type == MonsterTable.TYPE.NORMAL);
		data.collectMob(normal.id);

		Tap("資料");
		Tap("傭兵資料");
		Tap("戦士");
		Assert.Equal("傭兵資料(戦士)", Dialog());
		var cells = game.Controls().Where(c => c.kind == "cell").ToList();
		Assert.Equal(fighters.Count, cells.Count);
		Assert.Equal(fighters[1].getName() + " / ★" + fighters[1].baseRare, cells[1].label);
		// An unknown entry's label is its object name in angle brackets.
		Assert.True(cells.Where((c, i) => i != 1).All(c => c.label == "<" + c.name + ">"), game.Screen());
		Close();
		Assert.Equal("傭兵資料", Dialog());
		Close();
		Assert.Equal("キャラクター資料", Dialog());

		Tap("モンスター資料");
		Tap("通常モンスター");
		cells = game.Controls().Where(c => c.kind == "cell").ToList();
		Assert.Equal(monsters.Count(m => m.type == MonsterTable.TYPE.NORMAL), cells.Count);
		Assert.StartsWith(normal.getName() + " / ", cells[0].label);
		// A collected monster's cell also shows its CP reward.
		Assert.Contains("討伐CP:" + normal.cp, cells[0].label);
		Assert.Equal("<" + cells[1].name + ">", cells[1].label);
		Close();
		Tap("ボスモンスター");
		cells = game.Controls().Where(c => c.kind == "cell").ToList();
		// No boss has been collected, so all 16 boss cells are unknown.
		Assert.Equal(16, cells.Count);
		Assert.True(cells.All(c => c.label == "<" + c.name + ">"), game.Screen());
	}

	[Fact]
	public void GiftCountRefillsOnANewServerDayAndEachVideoGivesOneReward()
	{
		// 今日使い切った回数は翌日まで戻らない (ギフトは押せない)
		data.DailyRewardLeftCnt = 0;
		// The count was used up on today's UTC date, so the restart leaves it at 0 and the gift
		// button does nothing.
		data.DailyRewardRefreshDate = DateTime.UtcNow.Date;
		game.Restart();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		game.Wait(1f);
		Assert.Equal(0, data.DailyRewardLeftCnt);
		Assert.Contains("ギフト <GiftBtn> (no action)", game.Screen());

		// Yesterday's date makes the next launch refill the count to 5 and stamp today's date; the
		// refill happens after the scene loads, so it is waited for.
		data.DailyRewardRefreshDate = DateTime.UtcNow.Date.AddDays(-1);
		game.Restart();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.True(game.WaitUntil(() => data.DailyRewardLeftCnt == 5, 5), game.Screen());
		Assert.Equal(DateTime.UtcNow.Date, data.DailyRewardRefreshDate);

		// A fixed seed makes the sequence of rewards repeatable.
		UnityEngine.Random.InitState(7);
		// 5本見ると、それぞれ CP・チケット・復活薬のどれか一つが増え、回数が尽きる
		for (int left = 4; left >= 0; left--) {
			int cp = data.Cp, tickets = data.Tickets, revival = data.Revival;
			Tap("ギフト");
			Assert.Contains("本日あと" + (left + 1) + "回", game.Screen());
			Tap("動画視聴");
			string screen = game.Screen();
			Assert.Equal(left, data.DailyRewardLeftCnt);
			// Exactly one reward kind changes: CP by any amount, or tickets or revival potions by
			// one.
			int kinds = (data.Cp > cp ? 1 : 0) + (data.Tickets == tickets + 1 ? 1 : 0) + (data.Revival == revival + 1 ? 1 : 0);
			Assert.Equal(1, kinds);
			// The expected message follows from what changed; for example, CP rising by 100
			// expects 【100CP】を入手しました.
			string reward = data.Cp > cp ? (data.Cp - cp) + "CP" : data.Tickets > tickets ? "召喚チケット" : "復活薬";
			Assert.Contains("【" + reward + "】を入手しました", screen);
			Tap("閉じる");
		}
		Assert.Contains("ギフト <GiftBtn> (no action)", game.Screen());
	}

	[Fact]
	public void MovingBetweenTheScenesChangesSceneAndMusic()
	{
		// Each scene has its own BGM clip, and the round trip ends on the office clip, playing
		// again.
		Assert.Equal("nichijounomonogatari", sound.bgm.clip.name);
		MoveTo("ギルド", "GuildScene");
		Assert.Equal("boukennojunbi", sound.bgm.clip.name);
		MoveTo("地を穿つ穴", "NormalDungeonScene");
		Assert.Equal("izanai", sound.bgm.clip.name);
		MoveTo("封魔の鏡", "MirrorScene");
		Assert.Equal("yumenoowari", sound.bgm.clip.name);
		MoveTo("自宅", "OfficeScene");
		Assert.Equal("nichijounomonogatari", sound.bgm.clip.name);
		Assert.True(sound.bgm.isPlaying);
	}
}

/*
 * Checks what a restart restores: a changed saved value survives, and a saved dungeon sends
 * startup to the dungeon scene instead of the office.
 */
using UnityEngine;
using Xunit;

public class StartJobTests : JobTest
{
	[Fact]
	public void FirstStartMakesASaveAndTheNextStartLoadsIt()
	{
		Assert.Equal(5, data.Tickets);
		Assert.True(PlayerPrefs.HasKey("SaveData"));
		// Setting Cp before the restart shows that the value was saved and reloaded, not reset.
		data.Cp = 1234;
		game.Restart();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(1234, data.Cp);
		Assert.Equal(5, data.Tickets);
	}

	[Fact]
	public void AStartWithASavedDungeonResumesItInDungeonScene()
	{
		DungeonDataModel dungeon = new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.RANK_G);
		dungeon.NowFloor = 3;
		GameManager.Instance.saveDungeonData(dungeon);
		game.Restart();
		Assert.True(game.WaitForScene("DungeonScene", 10), game.Screen());
		game.Wait(1f);
		string screen = game.Screen();
		// The floor shown here comes from NowFloor, which was set to 3 above.
		Assert.Contains("現階層：地下3/10F", screen);
		Assert.Contains("BGM: kokowakunante", screen);
		Assert.Equal(DungeonDataModel.DUNGEON_CLASS.RANK_G, GameManager.Instance.NowDungeon.dClass);
	}
}

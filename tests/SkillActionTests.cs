using System.Linq;
using Xunit;

/// <summary>
/// SkillAction in a real battle, driven through the battle scene.
/// </summary>
public class SkillActionTests : DungeonJobTest
{
	/// <summary>
	/// Sweep (ATK_ALL, point 80) with ATK 250 takes 0.8 × (2.5..3 × 250 − 1..1.7 × DEF): against
	/// DEF 96 that is 369..523, against DEF 304 it is 86..357, so each enemy's loss shows which
	/// defence its damage was computed with.
	/// </summary>
	[Fact]
	public void AllEnemySkillGivesEachEnemyTheDamageOfItsOwnDefence()
	{
		Hire(1, 250, 500, 3);
		EnterRoom(1);
		Encounter(18, 30);
		Act(0, "スキル", "Sweep");
		int[] lost = gm.NowDungeon.MonsterList.Select(m => m.maxHP() - m.hp).ToArray();
		Assert.InRange(lost[0], 369, 523);
		Assert.InRange(lost[1], 86, 357);
		Assert.Equal(3, data.PartyList[0].mp);
	}

	/// <summary>
	/// Revive brings a fallen member back to half HP and ends the user's turn once: the user's
	/// ATK and MAG buffs count down by one.
	/// </summary>
	[Fact]
	public void ResurrectionCountsTheUsersBuffsDownOnce()
	{
		CharacterModel healer = Hire(16, 0, 500, 32);
		healer.AtkUp();
		healer.MagUp();
		Hire(1).addHp(-410);
		EnterRoom(1);
		Encounter(1);
		Act(0, "スキル", "Revive");
		Tap("アレン");
		Assert.True(game.WaitUntil(() => data.PartyList[1].hp == 205, 10), game.Screen());
		// 回復の数字が消えてターンが終わるまで
		game.Wait(1.5f);
		Assert.False(Battle().isAction);
		Assert.Equal(4, data.PartyList[0].atkUpCountLeft);
		Assert.Equal(4, data.PartyList[0].magUpCountLeft);
	}
}

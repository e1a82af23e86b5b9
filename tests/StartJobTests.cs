using UnityEngine;
using Xunit;

public class StartJobTests : JobTest
{
	[Fact]
	public void FirstStartMakesASaveAndTheNextStartLoadsIt()
	{
		Assert.Equal(5, data.Tickets);
		Assert.True(PlayerPrefs.HasKey("SaveData"));
		data.Cp = 1234;
		game.Restart();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		Assert.Equal(1234, data.Cp);
		Assert.Equal(5, data.Tickets);
	}
}

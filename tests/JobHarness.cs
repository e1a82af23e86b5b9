using System.Globalization;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// A player's session through the host: the game starts in StartScene on a fresh data folder, on a
/// phone set to Japanese (so texts are the code's own keys), and lands in OfficeScene.
/// </summary>
public abstract class JobTest : RuleTestBase
{
	protected readonly Game game = new Game();
	protected JobTest()
	{
		CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
		TestStore.Reset();
		Advertisement.showResult = ShowResult.Finished;
		game.Start();
		Assert.True(game.WaitForScene("OfficeScene", 10), game.Screen());
		game.Wait(1f);
	}

	protected static GameDataModel data { get { return GameManager.Instance.nowData; } }

	/// <summary>Taps the control with this label or object name, then lets a second pass.</summary>
	protected void Tap(string text, float wait = 1f)
	{
		if (!game.Tap(text)) Assert.Fail("no control '" + text + "' on screen:\n" + game.Screen());
		game.Wait(wait);
	}

	/// <summary>Moves to another scene through the Office/Guild "移動" list.</summary>
	protected void MoveTo(string cell, string scene)
	{
		Tap("移動");
		Tap(cell);
		Assert.True(game.WaitForScene(scene, 10), game.Screen());
		game.Wait(1f);
	}
}

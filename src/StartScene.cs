/*
 * Loads skill and monster master data, preloads prefabs, loads or creates the save plus dungeon,
 * sound and language settings, re-signs in to Google Play unless the player signed out, then opens
 * the dungeon scene if a dungeon is under way, else the office.
 */
using UnityEngine;
using GooglePlayGames;

/// <summary>
/// 起動シーン: データを読み込み、事務所(冒険中ならダンジョン)へ移動する
/// </summary>
public class StartScene : MonoBehaviour
{
	public GameObject canvas;

	void Start()
	{
		// マスターデータ
		SQLiteManager.Instance.createSkillDataList();
		SQLiteManager.Instance.createMonsterDataList();
		PrefabManager.Instance.preLoad();

		// セーブデータ (無ければ新規)
		if (GameManager.Instance.loadGameData() == null)
		{
			GameManager.Instance.initGameData();
		}
		GameManager.Instance.loadDungeonData();
		GameManager.Instance.setSoundSetting();
		GameManager.Instance.setLanguageSetting();

		// Google Play: ログアウトしていなければ再ログイン
		PlayGamesPlatform.Activate();
		if (!GameManager.Instance.GPGSSignOutFlag())
		{
			// A failed sign-in sets no flag.
			PlayGamesPlatform.Instance.Authenticate((bool success) => {
				if (success)
				{
					GameManager.Instance.setGPGSSignOutFlag(false);
					GameManager.Instance.setGPGSSignInFlag(true);
				}
			});
		}

		if (GameManager.Instance.NowDungeon != null)
		{
			SceneManager.Instance.transfer(canvas, "DungeonScene");
		}
		else
		{
			SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_14");
		}
	}
}

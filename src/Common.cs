using UnityEngine;

public class Common : MonoBehaviour {

    public static int MAX_LEVEL = 99;

	/// <summary>
	/// Indicates whether a string is null, empty, or consists only of white-space characters.
	/// </summary>
	/// <returns>
	/// true if the string parameter is null or System.String.Empty or if string contains white-space
	/// characters; otherwise, false.
	/// </returns>
	/// <param name='value'>
	/// The string to test.
	/// </param>
	public static bool IsNullOrWhiteSpace(string value) {
		
		// Null and empty both fall through to true.
		if (value != null && value != string.Empty){
			
			for (int i = 0; i < value.Length; i++) {
				
				if (!char.IsWhiteSpace(value[i])) {
					
					return false;
					
				}
				
			}
			
		}
		
		return true;
		
	}

	/*
	 * 職名の取得
	 */
	public static string getJobName(GameDataModel.JOB_TYPE job){

		// Names go through LocalizeManager, but the icon paths below are raw resource paths.
		switch (job) {
		case GameDataModel.JOB_TYPE.FIGHTER:
			
			return LocalizeManager.Instance.Get("戦士");
		case GameDataModel.JOB_TYPE.SCOUT:

			return LocalizeManager.Instance.Get("密偵");
		case GameDataModel.JOB_TYPE.MAGE:

			return LocalizeManager.Instance.Get("魔術師");
		case GameDataModel.JOB_TYPE.HEALER:

			return LocalizeManager.Instance.Get("聖職者");
		default:

			// An unknown job gives an empty name, not null.
			return string.Empty;

		}

	}

	/*
	 * 職業アイコンの取得
	 */
	public static string getJobIcon(GameDataModel.JOB_TYPE job){

		switch (job) {
		case GameDataModel.JOB_TYPE.FIGHTER:
			
			return "DiWoLootIcons/empire_armor_set";
		case GameDataModel.JOB_TYPE.SCOUT:
			
			return "2DFantasyArt/item/item_68";
		case GameDataModel.JOB_TYPE.MAGE:
			
			return "2DFantasyArt/item/item_70";
		case GameDataModel.JOB_TYPE.HEALER:
			
			return "2DFantasyArt/item/item_72";
		default:
			
			// An unknown job gives a null path, unlike getJobName.
			return null;
			
		}

	}

}

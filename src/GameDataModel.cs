/*
 * Holds one player's saved state: roster and party, dungeon and mirror progress, counters, daily
 * timers and the chosen player look. Each property with a public setter stores the value and then
 * calls GameManager.Instance.saveGameData(), so every assignment saves at once. The list
 * properties do not save, so the methods that change those lists save themselves. The clear
 * methods only move progress forward and run the matching achievement check on a real change.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class GameDataModel
{
	public int id;

	//========================================================================================
	// private variable
	//========================================================================================



	private List<CharacterModel> _MemberList;
	private List<CharacterModel> _PartyList;
	private DateTime _DungeonRefreshDate;
	private List<DungeonDataModel> _MirrorDungeonList;
	private int _NormalDungeonIndex;
	private int _Cp;
	private int _Tickets;
	private int _Revival;
	private bool _IsConfirmIAB;
	private bool _IsClearedRookie;
	private bool _IsClearedBasic;
	private bool _IsClearedExpert;
	private bool _IsClearedMaster;
	private DateTime _DailyJobRefreshDate;
	private DateTime _DailyRewardRefreshDate;
	private int _DailyRewardLeftCnt;
	private PLAYER_TYPE _PlayerType;

	//========================================================================================
	// public variable
	//========================================================================================

	public List<int> CollectMonsters;
	/// <summary>
	/// A plain field, so assigning it does not save; nextDailyJob saves after changing it.
	/// </summary>
	public JOB_TYPE dailyJob;

	public enum JOB_TYPE
	{
		FIGHTER,
		SCOUT,
		MAGE,
		HEALER
	}

	/// <summary>
	/// dailyJob starts at HEALER, so the first nextDailyJob call yields FIGHTER; MirrorDungeonList
	/// stays null and the dates stay at DateTime.MinValue until set.
	/// </summary>
	public GameDataModel()
	{
		PartyList = new List<CharacterModel>();
		MemberList = new List<CharacterModel>();
		CollectMonsters = new List<int>();
		dailyJob = JOB_TYPE.HEALER;
	}

	//========================================================================================
	// getter/setter
	//========================================================================================

	private List<CharacterModel> MemberList { get { return _MemberList; } set { _MemberList = value; } }
	/// <summary>
	/// Callers get the list itself, so edits made through it are not saved until another save runs.
	/// </summary>
	public List<CharacterModel> PartyList { get { return _PartyList; } private set { _PartyList = value; } }
	public DateTime DungeonRefreshDate { get { return _DungeonRefreshDate; } set { _DungeonRefreshDate = value; GameManager.Instance.saveGameData(); } }
	public List<DungeonDataModel> MirrorDungeonList { get { return _MirrorDungeonList; } set { _MirrorDungeonList = value; GameManager.Instance.saveGameData(); } }
	public int NormalDungeonIndex { get { return _NormalDungeonIndex; } set { _NormalDungeonIndex = value; GameManager.Instance.saveGameData(); } }
	public int Cp { get { return _Cp; } set { _Cp = value; GameManager.Instance.saveGameData(); } }
	public int Tickets { get { return _Tickets; } set { _Tickets = value; GameManager.Instance.saveGameData(); } }
	public int Revival { get { return _Revival; } set { _Revival = value; GameManager.Instance.saveGameData(); } }
	public bool IsConfirmIAB { get { return _IsConfirmIAB; } set { _IsConfirmIAB = value; GameManager.Instance.saveGameData(); } }
	public bool IsClearedRookie { get { return _IsClearedRookie; } set { _IsClearedRookie = value; GameManager.Instance.saveGameData(); } }
	public bool IsClearedBasic { get { return _IsClearedBasic; } set { _IsClearedBasic = value; GameManager.Instance.saveGameData(); } }
	public bool IsClearedExpert { get { return _IsClearedExpert; } set { _IsClearedExpert = value; GameManager.Instance.saveGameData(); } }
	public bool IsClearedMaster { get { return _IsClearedMaster; } set { _IsClearedMaster = value; GameManager.Instance.saveGameData(); } }
	public DateTime DailyJobRefreshDate { get { return _DailyJobRefreshDate; } set { _DailyJobRefreshDate = value; GameManager.Instance.saveGameData(); } }
	public DateTime DailyRewardRefreshDate { get { return _DailyRewardRefreshDate; } set { _DailyRewardRefreshDate = value; GameManager.Instance.saveGameData(); } }
	public int DailyRewardLeftCnt { get { return _DailyRewardLeftCnt; } set { _DailyRewardLeftCnt = value; GameManager.Instance.saveGameData(); } }
	public PLAYER_TYPE PlayerType { get { return _PlayerType; } set { _PlayerType = value; GameManager.Instance.saveGameData(); } }

	/// <summary>
	/// Returns a copy of the roster sorted by level, highest first: levels 3, 7, 5 come back as 7,
	/// 5, 3, while MemberList keeps its own order. The sort is not stable, so equal levels may come
	/// back in any order.
	/// </summary>
	public List<CharacterModel> members()
	{
		List<CharacterModel> result = new List<CharacterModel>(MemberList);
		result.Sort(delegate(CharacterModel a, CharacterModel b)
		{
			return b.level - a.level;
		});
		return result;
	}

	/// <summary>
	/// Matches by id: the first roster entry with the same id is replaced, else the character is
	/// appended. The first party entry with that id is then replaced by the same object, so that
	/// party slot points at the new object. A character absent from the party is not added to it.
	/// </summary>
	public void saveMember(CharacterModel newChara)
	{
		// Only when no member with the same id was replaced is the character appended and
		// character achievements checked.
		bool replaced = false;
		for (int i = 0; i < MemberList.Count; i++)
		{
			CharacterModel chara = MemberList[i];

			if (chara.id == newChara.id)
			{
				MemberList[i] = newChara;
				replaced = true;
				break;
			}
		}
		if (!replaced)
        {
			MemberList.Add(newChara);
			GameManager.Instance.checkAchieveCharacters();
		}

		for (int i = 0; i < PartyList.Count; i++)
		{
			CharacterModel chara = PartyList[i];

			if (chara.id == newChara.id)
			{
				PartyList[i] = newChara;
				break;
			}
		}
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// Puts newMember in oldMember's slot so party order is kept: party [A, B, C] with oldMember B
	/// becomes [A, newMember, C]. If oldMember is not found, newMember is appended at the end.
	/// </summary>
	public void setPartyMember(CharacterModel oldMember, CharacterModel newMember)
	{
		if (PartyList.Contains(oldMember))
		{
			int index = PartyList.IndexOf(oldMember);
			PartyList.Remove(oldMember);
			PartyList.Insert(index, newMember);
		}
		else
		{
			PartyList.Add(newMember);
		}
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// A member not in the party leaves the list unchanged, but a save still runs.
	/// </summary>
	public void removePartyMember(CharacterModel member)
	{
		PartyList.Remove(member);
		GameManager.Instance.saveGameData();
	}

	/// <summary>
	/// Builds a new list with newD in place of every entry whose dClass matches the current
	/// dungeon's and keeps the others; if none matches, newD is not added. With no current dungeon
	/// nothing changes. The assignment through MirrorDungeonList is what saves.
	/// </summary>
	public void saveMirror(DungeonDataModel newD)
	{
		if (GameManager.Instance.NowDungeon == null) return;
		List<DungeonDataModel> saveList = new List<DungeonDataModel>();
		foreach (DungeonDataModel d in MirrorDungeonList)
		{
			if (d.dClass == GameManager.Instance.NowDungeon.dClass)
			{
				saveList.Add(newD);
			}
			else
			{
				saveList.Add(d);
			}
		}
		MirrorDungeonList = saveList;
	}

	/// <summary>
	/// Records each monster id once; for a repeated id nothing runs, so the achievement check and
	/// save happen only for a new id. A null list is created first.
	/// </summary>
	public void collectMob(int mobId)
	{
		if (CollectMonsters == null)
		{
			CollectMonsters = new List<int>();
		}
		if (!CollectMonsters.Contains(mobId))
		{
			CollectMonsters.Add(mobId);
			GameManager.Instance.checkAchieveMonsters();
			GameManager.Instance.saveGameData();
		}
	}

	/// <summary>
	/// Counts the party only, not the whole roster; an empty party gives 0.
	/// </summary>
	public int totalRare()
	{
		int totalRare = 0;
		foreach (CharacterModel member in PartyList)
		{
			totalRare += member.rare;
		}
		return totalRare;
	}

	/// <summary>
	/// NormalDungeonIndex is the next class to unlock and only grows: with index 2, clearing class
	/// 1 returns early (2 &gt; 1), while clearing class 2 sets 3, saving and running the dungeon
	/// achievement check. Clearing a higher class skips ahead, e.g. index 0 and class 3 give 4.
	/// </summary>
	public void clearDungeon(DungeonDataModel.DUNGEON_CLASS dClass)
	{
		if (NormalDungeonIndex > (int)dClass)
		{
			return;
		}
		NormalDungeonIndex = (int)dClass + 1;
		GameManager.Instance.checkAchieveDungeons();
	}

	/// <summary>
	/// Each flag is set once; the save and the mirror achievement check run only when a flag turns
	/// true. Other class values change nothing.
	/// </summary>
	public void clearMirror(DungeonDataModel.DUNGEON_CLASS dClass)
	{
		switch (dClass)
		{
			case DungeonDataModel.DUNGEON_CLASS.ROOKIE:
				if (!IsClearedRookie)
				{
					IsClearedRookie = true;
					GameManager.Instance.checkAchieveMirrors();
				}
				break;
			case DungeonDataModel.DUNGEON_CLASS.BASIC:
				if (!IsClearedBasic)
				{
					IsClearedBasic = true;
					GameManager.Instance.checkAchieveMirrors();
				}
				break;
			case DungeonDataModel.DUNGEON_CLASS.EXPERT:
				if (!IsClearedExpert)
				{
					IsClearedExpert = true;
					GameManager.Instance.checkAchieveMirrors();
				}
				break;
			case DungeonDataModel.DUNGEON_CLASS.MASTER:
				if (!IsClearedMaster)
				{
					IsClearedMaster = true;
					GameManager.Instance.checkAchieveMirrors();
				}
				break;
		}
	}

	/// <summary>
	/// Cycles FIGHTER, SCOUT, MAGE, HEALER and back; any other value goes to FIGHTER.
	/// </summary>
	public void nextDailyJob()
	{
		switch (dailyJob)
		{
			case JOB_TYPE.FIGHTER:
				dailyJob = JOB_TYPE.SCOUT;
				break;
			case JOB_TYPE.SCOUT:
				dailyJob = JOB_TYPE.MAGE;
				break;
			case JOB_TYPE.MAGE:
				dailyJob = JOB_TYPE.HEALER;
				break;
			case JOB_TYPE.HEALER:
			default:
				dailyJob = JOB_TYPE.FIGHTER;
				break;
		}
		GameManager.Instance.saveGameData();
	}

	public enum PLAYER_TYPE
	{
		MAN1,
		WOMAN1,
		MAN2,
		WOMAN2,
		MAN3,
		WOMAN3,
		MAN4,
		WOMAN4
	}

	public string playerAnime()
	{
		return playerAnime(this.PlayerType);
	}

	/// <summary>
	/// Maps each type to an animator resource path that SettingDialog loads; values outside the
	/// enum get the woman4 path.
	/// </summary>
	public static string playerAnime(PLAYER_TYPE type)
	{
		switch (type)
		{
			case PLAYER_TYPE.MAN1:
				return "Anime/man1";
			case PLAYER_TYPE.MAN2:
				return "Anime/man2";
			case PLAYER_TYPE.MAN3:
				return "Anime/man3";
			case PLAYER_TYPE.MAN4:
				return "Anime/man4";
			case PLAYER_TYPE.WOMAN1:
				return "Anime/woman1";
			case PLAYER_TYPE.WOMAN2:
				return "Anime/woman2";
			case PLAYER_TYPE.WOMAN3:
				return "Anime/woman3";
			case PLAYER_TYPE.WOMAN4:
			default:
				return "Anime/woman4";
		}
	}
}

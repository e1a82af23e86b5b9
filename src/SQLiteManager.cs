/*
 * Reads game tables from the SQLite database into cached lists of skills, normal monsters and
 * bosses, then draws random monster groups from them by level. createSkillDataList and
 * createMonsterDataList must run before the lookup and draw methods, which read those lists
 * directly. getDataTable returns rows in ascending id order, and getSkill depends on that order.
 * Awake keeps one tagged copy across scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SQLiteManager : MonoBehaviour
{

    private static string DB_NAME = "gamedata_sqlite";

    // 唯一のインスタンス
    private static SQLiteManager instance;

    // シングルトンオブジェクトへのアクセス
    public static SQLiteManager Instance
    {
        get
        {
            if (null == instance)
            {
                // データベース削除
                string path = System.IO.Path.Combine(Application.persistentDataPath, DB_NAME);
                if (File.Exists (path)) {
                    File.Delete (path);
                }

                // シーン上から本クラスのオブジェクトを探す
                instance = (SQLiteManager)FindObjectOfType(typeof(SQLiteManager));

                if (null == instance)
                {
                    Debug.Log(" SQLiteManager Instance Error ");
                }
            }

            return instance;
        }
    }
    public List<SkillTable> skillDataList;
    public List<MonsterTable> monsterDataList;
    public List<MonsterTable> bossDataList;

    //---------------------------------------------------
    // 起動時の処理
    //---------------------------------------------------
    void Awake()
    {
        //SQLiteManagerが複数あったら自身を削除
        GameObject[] objs = GameObject.FindGameObjectsWithTag("SQLiteManager");
        if (1 < objs.Length)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    public DataTable getDataTable(string tableName)
    {
        // テーブル名は英数字とアンダースコアのみ許可
        foreach (char c in tableName ?? string.Empty)
        {
            if (!char.IsLetterOrDigit(c) && c != '_')
                return null;
        }
        SqliteDatabase sql = new SqliteDatabase(DB_NAME);
        return sql.ExecuteQuery("select * from " + tableName + " order by id asc");
    }


    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void createSkillDataList()
    {
        DataTable table = this.getDataTable("skill");
        skillDataList = new List<SkillTable>();

        foreach (DataRow row in table.Rows)
        {
            skillDataList.Add(new SkillTable(row));
        }
    }

    public List<SkillTable> getJobSkillList(GameDataModel.JOB_TYPE job)
    {
        List<SkillTable> dataList = new List<SkillTable>();
        foreach (var skill in skillDataList)
        {
            if (job == skill.job)
            {
                dataList.Add(skill);
            }
        }
        return dataList;
    }

    public SkillTable getSkill(int id) {
		if (skillDataList.Count < id)
			return null;

		// Assumes ids start at 1 with no gaps, so id 3 sits at index 2; an id above Count returns
		// null.
		return skillDataList [id - 1];
	}

    public void createMonsterDataList()
    {
        DataTable table = this.getDataTable("monster");
        monsterDataList = new List<MonsterTable>();
        bossDataList = new List<MonsterTable>();

        foreach (DataRow row in table.Rows)
        {
			// Rows whose type column is NORMAL go to monsterDataList and all other types go to
			// bossDataList, both in id order.
			if ((int)row ["type"] == (int)MonsterTable.TYPE.NORMAL) {
				monsterDataList.Add (new MonsterTable (row));
			} else {
				bossDataList.Add (new MonsterTable (row));
			}
        }
    }


    // フロアに応じた敵の種類を抽選
	public List<MonsterModel> getMonsterList(int startLevel, int floor)
	{
		// Range with ints excludes the upper bound, so rand is 0 to 2 and the group holds 1 to 3
		// monsters.
		int rand = UnityEngine.Random.Range (0, 3);
		// Uses integer division: startLevel 10 on floor 7 gives min 10 + 2 - 6 = 6 and max 10 + 3
		// = 13.
		int min = startLevel + floor / 3 -6;
		int max = startLevel + floor / 2;
		Debug.Log (min + "," + max);

		//  レベル範囲内の敵を抽出
		List<MonsterTable> inRangeMonsters = new List<MonsterTable> ();
		foreach (MonsterTable m in this.monsterDataList) {
			if (min <= m.level && m.level <= max) {
				inRangeMonsters.Add (m);
			}
		}

		List<MonsterModel> list = new List<MonsterModel>();
		if (inRangeMonsters.Count > 0) {
			for (var i=0; i<=rand; i++) {
				// Each pick is independent, so the same monster can appear more than once.
				list.Add (new MonsterModel (i,inRangeMonsters [UnityEngine.Random.Range (0, inRangeMonsters.Count)], false));
			}
		}

		if (list.Count <= 0) {
			for (var i=0; i<=rand; i++) {
				// With no monster in range, the picks come from the last five normal monsters by
				// id, which needs at least five of them.
				list.Add (new MonsterModel(i,this.monsterDataList [UnityEngine.Random.Range (this.monsterDataList.Count -5, this.monsterDataList.Count)], false));
			}
		}

		return list;
	}

	//  鏡ダンジョンのボスIDを取得
	public int getMirrorBossId(int startLevel)
	{
		int bossId = 0;
		int maxLevel = startLevel +4;
		foreach (MonsterTable boss in this.bossDataList) {
			// Takes the first boss whatever its level, then moves on through the bosses in id
			// order until one is above startLevel + 4. With startLevel 5 and levels 5, 8, 12, it
			// stops at 12 and returns the level-8 boss's id. An empty list returns 0.
			if (bossId != 0 && boss.level > maxLevel) {
				break;
			}
			bossId = boss.id;
		}

		return bossId;
	}

	//  ボス達取得
	public List<MonsterModel> getBossMonsters(int startLevel, int floor, int bossId)
	{
		List<MonsterModel> list = new List<MonsterModel>();

		//  ボス
		int min = startLevel + floor / 3 -6;
		int max = startLevel + floor / 2;
		foreach (MonsterTable boss in this.bossDataList) {
			// If no boss matches bossId, the list starts with the followers, which are still
			// numbered 1 and 2.
			if(boss.id == bossId ) {
				list.Add (new MonsterModel (0,boss, false));
				break;
			}
		}

		//  レベル範囲内の敵を抽出
		List<MonsterTable> inRangeMonsters = new List<MonsterTable> ();
		foreach (MonsterTable m in this.monsterDataList) {
			if (min <= m.level && m.level <= max) {
				inRangeMonsters.Add (m);
			}
		}
		bool isBossFollower = true;
		// Followers are flagged as boss followers except in RANK_XYZ dungeons.
		if (GameManager.Instance.NowDungeon.dClass == DungeonDataModel.DUNGEON_CLASS.RANK_XYZ)
			isBossFollower = false;

		if (inRangeMonsters.Count <= 0) {
			list.Add (new MonsterModel(1,this.monsterDataList [UnityEngine.Random.Range (this.monsterDataList.Count -5, this.monsterDataList.Count)], isBossFollower));
			list.Add (new MonsterModel(2,this.monsterDataList [UnityEngine.Random.Range (this.monsterDataList.Count -5, this.monsterDataList.Count)], isBossFollower));
		} else {
			list.Add (new MonsterModel (1,inRangeMonsters [UnityEngine.Random.Range (0, inRangeMonsters.Count)], isBossFollower));
			list.Add (new MonsterModel (2,inRangeMonsters [UnityEngine.Random.Range (0, inRangeMonsters.Count)], isBossFollower));
		}

		return list;
	}

}

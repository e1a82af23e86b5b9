/*
 * Holds the master data for characters, monsters and skills, each object filled from one row of
 * the matching SQLite table, which is fetched through SQLiteManager.Instance.getDataTable.
 * Building one by id reads row id - 1, so ids are treated as 1-based row positions; building one
 * from a DataRow reads that row directly. Character base stats are not read from the row but
 * computed from its job and baseRare. Skill costs are scaled by how the member's job relates to
 * the skill's job. Names and details are chosen by GameManager.Instance.isJapanese.
 */
using UnityEngine;
using System;

public class CharacterTable
{
  public int id;
  string name;
  string name_e;
  public string image;
  public int dHp;
  public int dMp;
  public int dAtk;
  public int dDef;
  public int dMag;
  public int dSpd;
  public GameDataModel.JOB_TYPE jobType;
  public int baseRare;
  /// <summary>
  /// Fetches the whole character table on each call and uses just one row of it.
  /// </summary>
  public CharacterTable(int id) {
    DataTable dt = SQLiteManager.Instance.getDataTable ("character");
    // Ids outside 1..Rows.Count are only logged, and the object keeps its default field values.
    if (id <= 0 || dt.Rows.Count < id) {
      Debug.Log ("CharacterTable id range over");
      return;
    }   

    // The row index is id - 1, so the rows must be ordered by id starting at 1; id 3 reads
    // Rows[2].
    DataRow dr = dt.Rows [id - 1];
    this.initWithRow (dr);
  }

  public CharacterTable(DataRow row) {
    this.initWithRow (row);
  }

  void initWithRow(DataRow row) {
    // Each value is cast straight to the field's type, with no conversion attempted.
    this.id = (int)row ["id"];
    this.name =  (string)row ["name"];
    this.name_e =  (string)row ["name_e"];
    this.image = (string)row ["image"];
    // The stored int is cast to JOB_TYPE without a range check; a value matching none of the four
    // cases below leaves all six stats at 0.
    this.jobType = (GameDataModel.JOB_TYPE)(int)row ["job"];
    this.baseRare = (int)row ["baseRare"];

    // Each stat is a per-job base plus baseRare, and HP rises 10 per rarity step: a FIGHTER with
    // baseRare 3 gets dHp 430, dMp 13, dAtk 48, dDef 48, dMag 18 and dSpd 33.
    switch (jobType) {
    case GameDataModel.JOB_TYPE.FIGHTER:
      this.dHp = 400 + 10 * baseRare;
      this.dMp = 10 + baseRare;
      this.dAtk = 45 + baseRare;
      this.dDef = 45 + baseRare;
      this.dMag = 15 + baseRare;
      this.dSpd = 30 + baseRare;
      break;
    case GameDataModel.JOB_TYPE.SCOUT:
      this.dHp = 300 + 10 * baseRare;
      this.dMp = 20 + baseRare;
      this.dAtk = 30 + baseRare;
      this.dDef = 35 + baseRare;
      this.dMag = 20 + baseRare;
      this.dSpd = 45 + baseRare;
      break;
    case GameDataModel.JOB_TYPE.MAGE:
      this.dHp = 250 + 10 * baseRare;
      this.dMp = 45 + baseRare;
      this.dAtk = 20 + baseRare;
      this.dDef = 25 + baseRare;
      this.dMag = 45 + baseRare;
      this.dSpd = 25 + baseRare;
      break;
    case GameDataModel.JOB_TYPE.HEALER:
      this.dHp = 300 + 10 * baseRare;
      this.dMp = 40 + baseRare;
      this.dAtk = 25 + baseRare;
      this.dDef = 30 + baseRare;
      this.dMag = 35 + baseRare;
      this.dSpd = 30 + baseRare;
      break;
    }
  }

  /// <summary>
  /// The icon sprite name is the image name plus "_icon", so "img" gives "img_icon".
  /// </summary>
  public string icon() {
    return image + "_icon";
  }

  /// <summary>
  /// Any setting other than Japanese gets name_e.
  /// </summary>
  public string getName() {
    if (GameManager.Instance.isJapanese()) {
      return name;
    }
    return name_e;
  }
}

public class MonsterTable {
  public enum TYPE {
    NORMAL,
    BOSS
  }

  public int id;
  public TYPE type;
  public int level;
  string name;
  string name_e;
  public string detail;
  public string image;
  public int hp;
  public int atk;
  public int def;
  public int mag;
  public int spd;

  public int skill1_type;
  public string skill1_effect;
  public string skill1_sound;

  public int skill2_type;
  public string skill2_effect;
  public string skill2_sound;

  public int skill3_type;
  public string skill3_effect;
  public string skill3_sound;

  public int cp;

  /// <summary>
  /// Uses the same 1-based lookup as CharacterTable; an out-of-range id leaves every field at its
  /// default.
  /// </summary>
  public MonsterTable (int id)
  {
    DataTable dt = SQLiteManager.Instance.getDataTable ("monster");
    if (id <= 0 || dt.Rows.Count < id) {
      Debug.Log ("CharacterTable id range over");
    } else {
      DataRow dr = dt.Rows [id - 1];

      this.initWithRow (dr);
    }
  }

  public MonsterTable (DataRow row)
  {
    this.initWithRow (row);
  }

  /// <summary>
  /// Unlike CharacterTable, every stat comes from the row, and the English name is read from the
  /// name_en column.
  /// </summary>
  void initWithRow (DataRow row) {
    id = (int)row["id"];
    type = (TYPE)(int)row["type"];
    level = (int)row["level"];
    name =  (string)row["name"];
    name_e =  (string)row["name_en"];
    image = (string)row["image"];
    detail = (string)row ["detail"];
    hp = (int)row["hp"];
    atk = (int)row["atk"];
    def = (int)row["def"];
    mag = (int)row["mag"];
    spd = (int)row["spd"];

    skill1_type = (int)row["skill1_type"];
    skill1_effect = (string)row["skill1_effect"];
    skill1_sound = (string)row["skill1_sound"];

    skill2_type = (int)row["skill2_type"];
    skill2_effect = (string)row["skill2_effect"];
    skill2_sound = (string)row["skill2_sound"];

    skill3_type = (int)row["skill3_type"];
    skill3_effect = (string)row["skill3_effect"];
    skill3_sound = (string)row["skill3_sound"];

    cp = (int)row ["cp"];
  }

  public string getName () {
    if (GameManager.Instance.isJapanese ()) {
      return name;
    }
    return name_e;
  }
  
  public string icon() {
    return image + "_icon";
  }
}

public class SkillTable {
  public enum SKILL_TYPE {
    ATK,
    ATK_ALL,
    MAG,
    MAG_ALL,
    CURE,
    CURE_ALL,
    HP_CUT,
    MP_CUT,
    DESPERATE,
    BLOOD,
    SNEAK,
    DEATH,
    MYST_SWORD,
    CHARGE,
    COUNTER,
    ESCAPE,
    STEALTH,
    SHOUT,
    SHADOW,
    MP_STEAL,
    MP_DEAL,
    ATK_UP,
    DEF_UP,
    MAG_UP,
    SPD_UP,
    FALL,
    ABSORB,
    QUICK_TIME,
    RESUR,
    RESUR_ALL,
    LEAVE,
    COVER,
    DEFEND_ATTACK,
  }

  public int id;
  public GameDataModel.JOB_TYPE job;
  public SKILL_TYPE type;
  public string name;
  public string detail;
  public string detail_en;
  public int point;
  public int useMp;
  public int need_stone;
  public int need_level;
  public string sound;
  public string effect;
  public bool isLoadError;

  public SkillTable (DataRow row)
  {
    id = (int)row ["id"];
    job = (GameDataModel.JOB_TYPE)(int)row ["job"];
    type = (SKILL_TYPE)(int)row ["type"];
    name = (string)row ["name"];
    detail = (string)row ["detail"];
    detail_en = (string)row ["detail_en"];
    point = (int)row ["point"];
    useMp = (int)row ["use_mp"];
    need_stone = (int)row ["need_stone"];
    need_level = (int)row ["need_level"];
    sound = (string)row ["sound"];
    effect = (string)row ["effect"];
  }

  /// <summary>
  /// Any setting other than Japanese gets detail_en.
  /// </summary>
  public string getDetail () {
    if (GameManager.Instance.isJapanese ()) {
      return detail;
    }
    return detail_en;
  }

  /// <summary>
  /// Both costs use the same job scaling: need_stone gives the CP cost and need_level gives the
  /// level requirement.
  /// </summary>
  public int needCP (CharacterModel member) {
    return this.needPointWithJob(need_stone, member);
  }

  public int needLv (CharacterModel member) {
    return this.needPointWithJob(need_level, member);
  }

  /// <summary>
  /// A skill of the member's own job costs the raw point, and any other job costs 4, 4.5 or 5 times
  /// as much; the table is symmetric, with FIGHTER–SCOUT and MAGE–HEALER at 4x, FIGHTER–HEALER and
  /// SCOUT–MAGE at 4.5x, and FIGHTER–MAGE and SCOUT–HEALER at 5x.
  /// </summary>
  int needPointWithJob(int point, CharacterModel member) {
    switch (member.getTable().jobType) {
      case GameDataModel.JOB_TYPE.FIGHTER :
      switch (this.job) {
        case GameDataModel.JOB_TYPE.FIGHTER :
        return point;
        case GameDataModel.JOB_TYPE.SCOUT :
        return point * 4;
        case GameDataModel.JOB_TYPE.MAGE :
        return point * 5;
        case GameDataModel.JOB_TYPE.HEALER :
        // The float product is truncated toward zero, so point 3 gives 13.5 and returns 13.
        return (int)(point * 4.5f);
      }
      break;
      case GameDataModel.JOB_TYPE.SCOUT :
      switch (this.job) {
        case GameDataModel.JOB_TYPE.FIGHTER :
        return point * 4;
        case GameDataModel.JOB_TYPE.SCOUT :
        return point;
        case GameDataModel.JOB_TYPE.MAGE :
        return (int)(point * 4.5f);
        case GameDataModel.JOB_TYPE.HEALER :
        return point * 5;
      }
      break;
      case GameDataModel.JOB_TYPE.MAGE :
      switch (this.job) {
        case GameDataModel.JOB_TYPE.FIGHTER :
        return point * 5;
        case GameDataModel.JOB_TYPE.SCOUT :
        return (int)(point * 4.5f);
        case GameDataModel.JOB_TYPE.MAGE :
        return point;
        case GameDataModel.JOB_TYPE.HEALER :
        return point * 4;
      }
      break;
      case GameDataModel.JOB_TYPE.HEALER :
      switch (this.job) {
        case GameDataModel.JOB_TYPE.FIGHTER :
        return (int)(point * 4.5f);
        case GameDataModel.JOB_TYPE.SCOUT :
        return point * 5;
        case GameDataModel.JOB_TYPE.MAGE :
        return point * 4;
        case GameDataModel.JOB_TYPE.HEALER :
        return point;
      }
      break;
    }
    // Reached when either job is none of the four, so such a pair costs 0.
    return 0;
  }
}

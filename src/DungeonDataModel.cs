/*
 * Describes one dungeon run: fixed parameters (type, class, floor count, starting monster level,
 * boss id, mirror limit) and run state that changes during play. Each run-state property saves on
 * every assignment by passing the whole object to GameManager.Instance.saveDungeonData. Changing a
 * list's contents in place therefore saves nothing unless saveMonster or a reassignment follows. A
 * normal run takes its parameters from a per-rank table in the first constructor. A mirror run
 * takes a caller-chosen monster level, a boss id from SQLiteManager and a random limit. The
 * encounter methods fill the monster list from SQLiteManager, and the other methods map the class
 * to localized names and image paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DungeonDataModel {
    public DUNGEON_TYPE dType;
    public DUNGEON_CLASS dClass;
    public int maxFloor;
    public int startMonsterLevel;
    /// <summary>
    /// Only the mirror constructor sets this, to a value from 1 to 4. clearMirrorReward turns it
    /// into a reward ceiling.
    /// </summary>
    public int mirrorLimit; //鏡のダンジョン実行可能上限
    public int bossId;

    /// <summary>
    /// RANK_H through RANK_XYZ take the values 0 to 15 in order. ROOKIE restarts at 100, so BASIC,
    /// EXPERT and MASTER are 101 to 103. Only the RANK values get parameters, circle names and
    /// images; getClassName also names the four from ROOKIE on.
    /// </summary>
    public enum DUNGEON_CLASS {
        RANK_H          //H
        ,RANK_G         //G
        ,RANK_F         //F
        ,RANK_E         //E
        ,RANK_D         //D
        ,RANK_C         //C
        ,RANK_B         //B
        ,RANK_A         //A
        ,RANK_AA        //AA
        ,RANK_AAA       //AAA
        ,RANK_S         //S
        ,RANK_SS        //SS
        ,RANK_SSS       //SSS
        ,RANK_X         //X
        ,RANK_XY        //XY
        ,RANK_XYZ       //XYZ

        ,ROOKIE = 100   //初級
        ,BASIC         //中級
        ,EXPERT         //上級
        ,MASTER    //達人
    }

    public enum DUNGEON_TYPE {
        NORMAL
        ,MIRROR
    }

    //ダンジョン深度の段階
    public enum FLOOR_TRANS_STATE {
            DOWN
            ,UP
            ,FALL_HOLL
            ,NONE
    }

    /// <summary>
    /// 現在遭遇しているモンスターリスト
    /// </summary>
    /// <value>The monster list.</value>
    List<MonsterModel> _MonsterList;
    /// <summary>
    /// Assigning a new list saves the run, but writing into an element does not. That is why
    /// saveMonster saves explicitly after its write.
    /// </summary>
    public List<MonsterModel> MonsterList {
        get {
            return this._MonsterList;
        }
        set {
            this._MonsterList = value;
            GameManager.Instance.saveDungeonData(this);
        }
    }

    /// <summary>
    /// 現在遭遇しているモンスター
    /// </summary>
    /// <value>The monster.</value>
    List<MapTokenModel> _MapTokenModelList;
    public List<MapTokenModel> MapTokenModelList {
        get {
            return this._MapTokenModelList;
        }
        set {
            this._MapTokenModelList = value;
            GameManager.Instance.saveDungeonData(this);
        }
    }

    /// <summary>
    /// ダンジョン階層状態(上、下、落下)
    /// </summary>
    FLOOR_TRANS_STATE _FloorTransState;
    public FLOOR_TRANS_STATE FloorTransState {
        get {
            return this._FloorTransState;
        }
        set {
            this._FloorTransState = value;
            GameManager.Instance.saveDungeonData(this);
        }
    }

    /// <summary>
    /// 現在のフロア
    /// </summary>
    /// <value>The now floor.</value>
    int _NowFloor;
    /// <summary>
    /// Both encounter methods read this floor to choose which monsters to load.
    /// </summary>
    public int NowFloor {
        get {
            return _NowFloor;
        }
        set {
            _NowFloor = value;
            GameManager.Instance.saveDungeonData(this);
        }
    }

    /// <summary>
    /// ダンジョン攻略済みフラグ
    /// </summary>
    bool _IsCleared;
    public bool IsCleared {
        get {
            return _IsCleared;
        }
        set {
            this._IsCleared = value;
            GameManager.Instance.saveDungeonData(this);
        }
    }

    /// <summary>
    /// 獲得CP
    /// </summary>
    int _GetCp;
    public int GetCp {
        get {
            return this._GetCp;
        }
        set {
            this._GetCp = value;
            GameManager.Instance.saveDungeonData(this);
        }
    }

    int _ChallengCnt;
    /// <summary>
    /// Read by clearMirrorReward, where each count lowers the mirror reward by one.
    /// </summary>
    public int ChallengCnt {
        get {
            return this._ChallengCnt;
        }
        set {
            this._ChallengCnt = value;
            GameManager.Instance.saveDungeonData(this);
        }
    }

    /// <summary>
    /// Starting parameters per rank. Floor count does not rise with rank: RANK_AA has 5 floors
    /// while RANK_A has 17. bossId counts up from 86 at RANK_H to 101 at RANK_XYZ. ROOKIE to MASTER
    /// match no case, so their maxFloor, startMonsterLevel and bossId stay 0, as does mirrorLimit
    /// for every normal run.
    /// </summary>
    public DungeonDataModel(DUNGEON_CLASS dClass) {
        this.dType = DUNGEON_TYPE.NORMAL;
        this.dClass = dClass;
        switch(dClass)
        {
            case DungeonDataModel.DUNGEON_CLASS.RANK_XYZ:
                // The last rank is a single floor that starts at monster level 99.
                this.maxFloor = 1; this.startMonsterLevel = 99;this.bossId = 101;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_XY:
                this.maxFloor = 35; this.startMonsterLevel = 79;this.bossId = 100;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_X:
                this.maxFloor = 20; this.startMonsterLevel = 79;this.bossId = 99;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_SSS:
                this.maxFloor = 15; this.startMonsterLevel = 75;this.bossId = 98;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_SS:
                this.maxFloor = 20; this.startMonsterLevel = 70;this.bossId = 97;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_S:
                this.maxFloor = 10; this.startMonsterLevel = 61;this.bossId = 96;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_AAA:
                this.maxFloor = 20; this.startMonsterLevel = 49;this.bossId = 95;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_AA:
                this.maxFloor = 5; this.startMonsterLevel = 49;this.bossId = 94;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_A:
                this.maxFloor = 17; this.startMonsterLevel = 40;this.bossId = 93;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_B:
                this.maxFloor = 7; this.startMonsterLevel = 37;this.bossId = 92;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_C:
                this.maxFloor = 15; this.startMonsterLevel = 28;this.bossId = 91;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_D:
                this.maxFloor = 6; this.startMonsterLevel = 25;this.bossId = 90;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_E:
                this.maxFloor = 12; this.startMonsterLevel = 16;this.bossId = 89;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_F:
                this.maxFloor = 8; this.startMonsterLevel = 13;this.bossId = 88;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_G:
                this.maxFloor = 10; this.startMonsterLevel = 5;this.bossId = 87;
                break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_H:
                this.maxFloor = 5; this.startMonsterLevel = 3;this.bossId = 86;
                break;
        }
    }


    /// <summary>
    /// In a mirror run the caller picks the starting monster level and the boss is looked up for
    /// that level. maxFloor is left at 0.
    /// </summary>
    public DungeonDataModel(DUNGEON_CLASS dClass, int startMonsterLevel) {
        this.dType = DUNGEON_TYPE.MIRROR;
        this.dClass = dClass;
        this.startMonsterLevel = startMonsterLevel;
        this.bossId = SQLiteManager.Instance.getMirrorBossId(startMonsterLevel);
        // Random.Range with int arguments excludes the upper bound, so the limit is 1, 2, 3 or 4.
        this.mirrorLimit = UnityEngine.Random.Range(1,5);
    }

    /// <summary>
    /// 戦闘に入ったときに呼ぶ
    /// </summary>
    /// <param name="mons">Mons.</param>
    public void saveMonster(MonsterModel mons) {
        // Overwrites the slot at mons.listId, so listId must be a valid index into the current
        // MonsterList. The explicit save is needed because the indexer write does not go through
        // the property setter.
        this.MonsterList[mons.listId] = mons;
        GameManager.Instance.saveDungeonData(this);
    }

    /// <summary>
    /// ボス戦闘前の呼び出し
    /// </summary>
    /// <param name="dungeonScene">Dungeon scene.</param>
    public void EncountBoss(DungeonScene dungeonScene) {
        // The boss list replaces the monster list of GameManager.Instance.NowDungeon, whose setter
        // saves it. The query uses this run's start level, current floor and boss id.
        GameManager.Instance.NowDungeon.MonsterList = SQLiteManager.Instance.getBossMonsters(this.startMonsterLevel, this.NowFloor, this.bossId);
    }

    /// <summary>
    /// 戦闘演出前に呼び出される。戦闘に入るか決める。戦闘に入る場合モンスターリストを生成しておく。
    /// </summary>
    /// <returns>The monster.</returns>
    /// <param name="dungeonScene">Dungeon scene.</param>
    public bool EncountMonster(DungeonScene dungeonScene, int moveCnt) {
        // 遭遇率の計算(移動歩数の累積によって計算する)
        int ec = moveCnt * moveCnt;
        // ec grows with the square of moveCnt and is capped at 1000. It becomes the lower bound of
        // the roll, so more steps push the roll toward the 985 threshold.
        if (ec >= 1000) ec = 1000;
        // The int roll runs from ec to 999, or is exactly 1000 once ec reaches 1000. At moveCnt
        // 10, ec is 100 and 15 of 900 values reach 985, about 1.7%. At moveCnt 31, ec is 961 and
        // 15 of 39 values do, about 38%. From moveCnt 32 on, ec is 1000 and every roll meets the
        // threshold.
        int encounterRoll = UnityEngine.Random.Range(ec,1000);
        // A positive StealthCnt prevents the encounter whatever the roll.
        if (GameManager.Instance.StealthCnt > 0 || encounterRoll < 985)
        {
            //遭遇しない
            return false;
        }
        // RANK_XYZ battles keep only the first monster of the drawn list, while other classes use
        // the whole list.
        if (this.dClass == DUNGEON_CLASS.RANK_XYZ)
        {
            //モンスター抽選
            List<MonsterModel> monsters = new List<MonsterModel>();
            // Indexing [0] requires getMonsterList to return at least one monster.
            monsters.Add(SQLiteManager.Instance.getMonsterList(this.startMonsterLevel, this.NowFloor)[0]);
            GameManager.Instance.NowDungeon.MonsterList = monsters;
        } else {
            //モンスター抽選
            GameManager.Instance.NowDungeon.MonsterList = SQLiteManager.Instance.getMonsterList(this.startMonsterLevel, this.NowFloor);
        }
        // A true result means the monster list has already been replaced and saved before the
        // battle begins.
        return true;
    }

    /// <summary>
    /// The name depends only on dType. The default returns null, unlike the empty string from
    /// getCircleName and the "-" from getClassName.
    /// </summary>
    public string getName() {
        string name;
        switch (dType)
        {
            case DUNGEON_TYPE.NORMAL:
            name = LocalizeManager.Instance.Get("地を穿つ穴");
            break;
            case DUNGEON_TYPE.MIRROR:
            name = LocalizeManager.Instance.Get("封魔の鏡");
            break;
            default:
            name = null;
            break;
        }
        return name;
    }

    public string getCircleName() {
        string circleName;
        // Neighbouring ranks share one circle name, for example RANK_C and RANK_B. ROOKIE to
        // MASTER fall through to the empty string.
        switch (this.dClass)
        {
            case DungeonDataModel.DUNGEON_CLASS.RANK_XYZ:
            circleName = LocalizeManager.Instance.Get("最下層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_X:
            case DungeonDataModel.DUNGEON_CLASS.RANK_XY:
            circleName = LocalizeManager.Instance.Get("第九層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_SSS:
            circleName = LocalizeManager.Instance.Get("第八層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_SS:
            circleName = LocalizeManager.Instance.Get("第七層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_S:
            circleName = LocalizeManager.Instance.Get("第六層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_AAA:
            circleName = LocalizeManager.Instance.Get("第五層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_A:
            case DungeonDataModel.DUNGEON_CLASS.RANK_AA:
            circleName = LocalizeManager.Instance.Get("第四層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_C:
            case DungeonDataModel.DUNGEON_CLASS.RANK_B:
            circleName = LocalizeManager.Instance.Get("第三層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_E:
            case DungeonDataModel.DUNGEON_CLASS.RANK_D:
            circleName = LocalizeManager.Instance.Get("第二層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_G:
            case DungeonDataModel.DUNGEON_CLASS.RANK_F:
            circleName = LocalizeManager.Instance.Get("第一層");
            break;
            case DungeonDataModel.DUNGEON_CLASS.RANK_H:
            circleName = LocalizeManager.Instance.Get("第零層");
            break;
            default:
            circleName = String.Empty;
            break;
        }
        return circleName;
    }

    /// <summary>
    /// Static, so a class can be named without a run instance. All 20 enum members have a case, and
    /// any other value cast to the enum yields "-".
    /// </summary>
    public static string getClassName(DungeonDataModel.DUNGEON_CLASS dClass) {
        string className;
        switch(dClass)
        {
            case DungeonDataModel.DUNGEON_CLASS.MASTER:
            className = LocalizeManager.Instance.Get("達人");
            break;
            case DungeonDataModel.DUNGEON_CLASS.EXPERT:
            className = LocalizeManager.Instance.Get("上級");
            break;
            case DungeonDataModel.DUNGEON_CLASS.BASIC:
            className = LocalizeManager.Instance.Get("中級");
            break;
            case DungeonDataModel.DUNGEON_CLASS.ROOKIE:
            className = LocalizeManager.Instance.Get("初級");
            break;

            case DUNGEON_CLASS.RANK_XYZ:        //XYZ
            className = LocalizeManager.Instance.Get("ヘルズハート");
            break;
            case DUNGEON_CLASS.RANK_XY:        //XY
            className = LocalizeManager.Instance.Get("トリーチェリー(下層)");
            break;
            case DUNGEON_CLASS.RANK_X:         //X
            className = LocalizeManager.Instance.Get("トリーチェリー(上層)");
            break;
            case DUNGEON_CLASS.RANK_SSS:        //SSS
            className = LocalizeManager.Instance.Get("フロード");
            break;
            case DUNGEON_CLASS.RANK_SS:        //SS
            className = LocalizeManager.Instance.Get("ヴァイオレンス");
            break;
            case DUNGEON_CLASS.RANK_S:         //S
            className = LocalizeManager.Instance.Get("ヘレシー");
            break;
            case DUNGEON_CLASS.RANK_AAA:        //AAA
            className = LocalizeManager.Instance.Get("ラース");
            break;
            case DUNGEON_CLASS.RANK_AA:        //AA
            className = LocalizeManager.Instance.Get("グリード(下層)");
            break;
            case DUNGEON_CLASS.RANK_A:         //A
            className = LocalizeManager.Instance.Get("グリード(上層)");
            break;
            case DUNGEON_CLASS.RANK_B:         //B
            className = LocalizeManager.Instance.Get("グラトニー(下層)");
            break;
            case DUNGEON_CLASS.RANK_C:         //C
            className = LocalizeManager.Instance.Get("グラトニー(上層)");
            break;
            case DUNGEON_CLASS.RANK_D:         //D
            className = LocalizeManager.Instance.Get("ラスト(下層)");
            break;
            case DUNGEON_CLASS.RANK_E:         //E
            className = LocalizeManager.Instance.Get("ラスト(上層)");
            break;
            case DUNGEON_CLASS.RANK_F:         //F
            className = LocalizeManager.Instance.Get("リンボ(下層)");
            break;
            case DUNGEON_CLASS.RANK_G:         //G
            className = LocalizeManager.Instance.Get("リンボ(上層)");
            break;
            case DUNGEON_CLASS.RANK_H:         //H
            className = LocalizeManager.Instance.Get("ヘルズゲート");
            break;
            default:
            className = "-";
            break;
        }
        return className;
    }

    /// <summary>
    /// Adds through the GetCp setter, so each call saves the run once.
    /// </summary>
    public void addCP(int cp)
    {
        this.GetCp += cp;
    }

    public string getClassName()
    {
        return getClassName(dClass);
    }

    public int clearMirrorReward()
    {
        // A lower mirrorLimit gives a higher ceiling: 1 gives 4, 2 gives 3, 3 gives 2, and 4 or
        // any other value gives 1.
        int maxCnt;
        switch (this.mirrorLimit)
        {
            case 1:
            maxCnt = 4;
            break;
            case 2:
            maxCnt = 3;
            break;
            case 3:
            maxCnt = 2;
            break;
            default:
            maxCnt = 1;
            break;
        }
        // Each challenge subtracts one, and the result never goes below 0. With limit 2,
        // ChallengCnt 1 gives 3 - 1 = 2, while ChallengCnt 5 gives 0.
        int reward = maxCnt - ChallengCnt;
        if (reward > 0)
        {
            return reward;
        }
        else
        {
            return 0;
        }
    }

    public string dungeonIcon() {
        // Background path per rank group, grouped the same way as getCircleName. Classes outside
        // RANK_H to RANK_XYZ get an empty string.
        switch (dClass)
        {
            case DUNGEON_CLASS.RANK_XYZ:
            return "2DFantasyArt/dungeon/background_67";
            case DUNGEON_CLASS.RANK_X:
            case DUNGEON_CLASS.RANK_XY:
            return "2DFantasyArt/dungeon/background_60";
            case DUNGEON_CLASS.RANK_SSS:
            return "2DFantasyArt/dungeon/background_74";
            case DUNGEON_CLASS.RANK_SS:
            return "2DFantasyArt/dungeon/background_70";
            case DUNGEON_CLASS.RANK_S:
            return "2DFantasyArt/dungeon/background_57";
            case DUNGEON_CLASS.RANK_AAA:
            return "2DFantasyArt/dungeon/background_62";
            case DUNGEON_CLASS.RANK_A:
            case DUNGEON_CLASS.RANK_AA:
            return "2DFantasyArt/dungeon/background_55";
            case DUNGEON_CLASS.RANK_C:
            case DUNGEON_CLASS.RANK_B:
            return "2DFantasyArt/dungeon/background_52";
            case DUNGEON_CLASS.RANK_E:
            case DUNGEON_CLASS.RANK_D:
            return "2DFantasyArt/dungeon/background_53";
            case DUNGEON_CLASS.RANK_G:
            case DUNGEON_CLASS.RANK_F:
            return "2DFantasyArt/dungeon/background_54";
            case DUNGEON_CLASS.RANK_H:
            return "2DFantasyArt/dungeon/background_59";
            default:
            return String.Empty;
        }
    }

    //ダンジョンFieldFloor画像パス
    public string dungeonFloorImage() {
        // The floor tile groups differ from the background groups. RANK_B to RANK_E share one
        // tile, RANK_S reuses the RANK_XYZ tile, and RANK_SSS shares a tile with RANK_H to RANK_F.
        switch (dClass)
        {
            case DUNGEON_CLASS.RANK_XYZ:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Stone_02_c";
            case DUNGEON_CLASS.RANK_X:
            case DUNGEON_CLASS.RANK_XY:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Snow_02";
            case DUNGEON_CLASS.RANK_SSS:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Dirt_01";
            case DUNGEON_CLASS.RANK_SS:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Riverbed_04";
            case DUNGEON_CLASS.RANK_S:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Stone_02_c";
            case DUNGEON_CLASS.RANK_AAA:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Sand_02";
            case DUNGEON_CLASS.RANK_A:
            case DUNGEON_CLASS.RANK_AA:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Stone_02";
            case DUNGEON_CLASS.RANK_E:
            case DUNGEON_CLASS.RANK_D:
            case DUNGEON_CLASS.RANK_C:
            case DUNGEON_CLASS.RANK_B:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Stone_02_b";
            case DUNGEON_CLASS.RANK_H:
            case DUNGEON_CLASS.RANK_G:
            case DUNGEON_CLASS.RANK_F:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Low/ISO_LowTile_Dirt_01";
            default:
            return String.Empty;
        }
    }

    //ダンジョン壁画像パス
    public string dungeonWallImage() {
        // Wall paths are grouped like getCircleName, except that RANK_S, RANK_C/RANK_B and
        // RANK_G/RANK_F all return the same path. Classes outside the ranks get an empty string.
        switch (dClass)
        {
            case DUNGEON_CLASS.RANK_XYZ:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Brick/ISO_Tile_Brick_Stone_01_04";
            case DUNGEON_CLASS.RANK_X:
            case DUNGEON_CLASS.RANK_XY:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Snow/ISO_Tile_Snow_02";
            case DUNGEON_CLASS.RANK_SSS:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Lava/ISO_Tile_LavaCracks_01";
            case DUNGEON_CLASS.RANK_SS:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Brick/ISO_Tile_Brick_SandStone_01";
            case DUNGEON_CLASS.RANK_S:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Brick/ISO_Tile_Brick_Brick_04";
            case DUNGEON_CLASS.RANK_AAA:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Sand/ISO_Tile_Sand_01";
            case DUNGEON_CLASS.RANK_A:
            case DUNGEON_CLASS.RANK_AA:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Brick/ISO_Tile_Brick_Stone_02_01";
            case DUNGEON_CLASS.RANK_C:
            case DUNGEON_CLASS.RANK_B:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Brick/ISO_Tile_Brick_Brick_04";
            case DUNGEON_CLASS.RANK_E:
            case DUNGEON_CLASS.RANK_D:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Dirt/ISO_Tile_Dirt_01_ToStone_01";
            case DUNGEON_CLASS.RANK_G:
            case DUNGEON_CLASS.RANK_F:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Brick/ISO_Tile_Brick_Brick_04";
            case DUNGEON_CLASS.RANK_H:
            return "GoldenSkullStudios/2D_Iso_Tile_Pack_Starter/Sprites/Brick/ISO_Tile_Brick_Brick_02";
            default:
            return String.Empty;
        }
    }

}

/*
 * Holds one party member's stats, built from a CharacterTable looked up by id, and keeps them in
 * range as they change. Each method that changes a value clamps or caps it and then passes the
 * whole object to GameManager.Instance.nowData.saveMember, so every change is saved as it happens.
 * The four UpCountLeft counters are raised by the Up methods and run down by one per decrement
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
[System.Serializable]
public class CharacterModel
{
    //装備状態はGameDataオブジェクトへ格納する
    public int id;
    public int level;
    public int maxHp = 0;
    public int hp;
    public int mp;
    public int maxMp;
    public int atk;
    public int def;
    public int spd;
    public int mag;
    public int rare;
    public int maxRare;
    public List<int> skillIdList;
    /// <summary>
    /// These counters start at 0. They rise by 5 per Up call, are capped at 9, fall by 1 per
    /// decrement and are zeroed by battleParamReset. Clone does not copy them, so a clone starts
    /// them at 0.
    /// </summary>
    public int atkUpCountLeft;
    public int defUpCountLeft;
    public int magUpCountLeft;
    public int spdUpCountLeft;
    /// <summary>
    /// This field is excluded from serialization, so a loaded instance can hold null here. getTable
    /// rebuilds it from id on first use.
    /// </summary>
    [NonSerialized]
    private CharacterTable table;

    public CharacterModel(int id)
    {
        this.id = id;
        table = getTable();
        this.level = 1;
        this.hp = table.dHp;
        this.mp = table.dMp;
        this.maxHp = table.dHp;
        this.maxMp = table.dMp;
        this.atk = table.dAtk;
        this.def = table.dDef;
        this.spd = table.dSpd;
        this.mag = table.dMag;
        this.rare = table.baseRare;
        // The rarity ceiling sits four steps above the table's base: base 3 gives maxRare 7.
        this.maxRare = table.baseRare + 4;
        this.skillIdList = new List<int>();
    }

    /// <summary>
    /// Clamps hp into 0..maxHp and returns the change actually applied, not the change requested.
    /// For example, hp 90 of 100 plus 30 gives hp 100 and returns 10. Negative input stops at 0,
    /// which isDead treats as dead. addMp follows the same rule for mp.
    /// </summary>
    public int addHp(int hp)
    {
        int before = this.hp;
        this.hp += hp;
        if (this.hp > maxHp)
        {
            this.hp = maxHp;
        }
        else if (this.hp < 0)
        {
            this.hp = 0;
        }
        GameManager.Instance.nowData.saveMember(this);
        return this.hp - before;
    }

    public int addMp(int mp)
    {
        int before = this.mp;
        this.mp += mp;
        if (this.mp > maxMp)
        {
            this.mp = maxMp;
        }
        else if (this.mp < 0)
        {
            this.mp = 0;
        }
        GameManager.Instance.nowData.saveMember(this);
        return this.mp - before;
    }

    /// <summary>
    /// Returns false and saves nothing once rare has reached maxRare. A higher rare raises
    /// maxLevel.
    /// </summary>
    public bool upRare()
    {
        if (rare < maxRare)
        {
            rare += 1;
            GameManager.Instance.nowData.saveMember(this);
            return true;
        }
        return false;
    }

    public void addSkill(int skillId)
    {
        // 重複追加は不可
        if (skillIdList.Contains(skillId))
        {
            Debug.Log("Add Skill Failed");
        }
        else
        {
            skillIdList.Add(skillId);
            GameManager.Instance.nowData.saveMember(this);
        }
    }
    /// <summary>
    /// From 0 the counter becomes 5, and from 5 it becomes 9 rather than 10. DefUp, MagUp and SpdUp
    /// apply the same rule to their own counters.
    /// </summary>
    public void AtkUp()
    {
        atkUpCountLeft += 5;
        if (atkUpCountLeft > 9)
        {
            atkUpCountLeft = 9;
        }
        GameManager.Instance.nowData.saveMember(this);
    }
    public void DefUp()
    {
        defUpCountLeft += 5;
        if (defUpCountLeft > 9)
        {
            defUpCountLeft = 9;
        }
        GameManager.Instance.nowData.saveMember(this);
    }
    public void MagUp()
    {
        magUpCountLeft += 5;
        if (magUpCountLeft > 9)
        {
            magUpCountLeft = 9;
        }
        GameManager.Instance.nowData.saveMember(this);
    }
    public void SpdUp()
    {
        spdUpCountLeft += 5;
        if (spdUpCountLeft > 9)
        {
            spdUpCountLeft = 9;
        }
        GameManager.Instance.nowData.saveMember(this);
    }

    /// <summary>
    /// Lvの上限値を取得する。Rareにより値が異なる
    /// </summary>
    public int maxLevel()
    {
        // Rare 1 to 7 give 30 plus 10 for each step above 1, rare 8 gives 99, and any other value
        // falls back to 30.
        switch (rare)
        {
            case 1:
                return 30;
            case 2:
                return 40;
            case 3:
                return 50;
            case 4:
                return 60;
            case 5:
                return 70;
            case 6:
                return 80;
            case 7:
                return 90;
            case 8:
                return 99;
            default:
                return 30; // ありえないが
        }
    }

    /// <summary>
    /// 不正な値を持ったセーブがあるため、dbには存在しないデータをあらかじめ削除してからこの関数を呼び出す
    /// </summary>
    public CharacterTable getTable()
    {
        if (table == null)
        {
            table = new CharacterTable(id);
        }
        return table;
    }

    public CharacterModel Clone()
    {
        // The constructor fills stats from the table, then the initializer overwrites them with
        // this instance's values. The skill list is copied, so the two lists change independently.
        return new CharacterModel(id)
        {
            level = level,
            maxHp = maxHp,
            hp = hp,
            mp = mp,
            maxMp = maxMp,
            atk = atk,
            def = def,
            spd = spd,
            mag = mag,
            rare = rare,
            maxRare = maxRare,
            skillIdList = new List<int>(skillIdList)
        };
    }

    public List<int> skillList()
    {
        // Sorts a copy by ascending id and leaves skillIdList in insertion order.
        List<int> skillsIdOrdered = new List<int>(this.skillIdList);
        skillsIdOrdered.Sort((a, b) =>
        {
            return a - b;
        });
        return skillsIdOrdered;
    }

    public bool isDead()
    {
        return this.hp == 0;
    }

    /// <summary>
    /// The def counter is not touched here; decrementDefUpParam lowers it separately.
    /// </summary>
    public void decrementBattleParam()
    {
        if (atkUpCountLeft > 0)
        {
            atkUpCountLeft -= 1;
        }
        if (magUpCountLeft > 0)
        {
            magUpCountLeft -= 1;
        }
        if (spdUpCountLeft > 0)
        {
            spdUpCountLeft -= 1;
        }
        GameManager.Instance.nowData.saveMember(this);
    }

    public void decrementDefUpParam()
    {
        if (defUpCountLeft > 0)
        {
            defUpCountLeft -= 1;
        }
        GameManager.Instance.nowData.saveMember(this);
    }

    public void battleParamReset()
    {
        if (atkUpCountLeft != 0 || defUpCountLeft != 0 || magUpCountLeft != 0 || spdUpCountLeft != 0)
        {
            atkUpCountLeft = 0;
            defUpCountLeft = 0;
            magUpCountLeft = 0;
            spdUpCountLeft = 0;
            GameManager.Instance.nowData.saveMember(this);
        }
    }
}

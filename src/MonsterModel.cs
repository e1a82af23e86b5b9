/*
 * Tracks one monster's id, HP and boss-follower flag, keeping HP between zero and a maximum taken
 * from its MonsterTable, which boss followers triple. The table is not serialized and is rebuilt
 * from id on first use after loading; each addHp call saves the monster through the current
 * dungeon.
 */
using System;

[Serializable]
public class MonsterModel 
{
	public int	id;
	public int	listId;
	public int	hp;

	public bool	isBossFollower;

	// Cache
	[NonSerialized] private MonsterTable table;



	//	初期化
	public MonsterModel(int listId, MonsterTable table, bool isBossFollower = false)
	{
		this.listId		= listId;
		id				= table.id;

		if(isBossFollower)
			hp    		= table.hp * 3;
		else
			hp			= table.hp;

		this.table 				= table;
		this.isBossFollower 	= isBossFollower;
	}

	//　HP増減
	public int addHp(int hp)
	{
		int prev = this.hp;
		this.hp += hp;
		if (this.hp > maxHP())
		{
			this.hp = maxHP();
		}
		else if (this.hp < 0)
		{
			this.hp = 0;
		}
		GameManager.Instance.NowDungeon.saveMonster(this);
		// Returns the change actually applied after clamping, e.g. hp 8 with max 10 plus 5 gives
		// 2.
		return this.hp - prev;
	}

	//　生存しているか
	public bool isDead()
	{
		return hp <= 0;
	}

	public bool isBoss()
	{
		return getTable().type == MonsterTable.TYPE.BOSS;
	}

	public MonsterTable getTable()
	{
		if(table == null)
			table = new MonsterTable(id);

		return table;
	}

	public int maxHP()
	{
		int maxHp = getTable().hp;
		if (isBossFollower)
		{
			maxHp *= 3;
		}
		return maxHp;
	}
}

using System;

/// <summary>
/// 世界地図トークンTable
/// </summary>
[Serializable]
public class MapTokenModel 
{
	public int		xIndex;							//	設置位置X
	public int		yIndex;							//	設置位置Y
	public bool		isWall;							//	壁かどうか
	public bool		isDownStair;					//	下り階段かどうか
	public bool		isUpStair;						//	上り階段かどうか
	public bool		isHpCrystal;					//	HPクリスタル
	public bool		isMpCrystal;					//	MPクリスタル
	public bool		isChangeCrystal;				//	ステータス変更クリスタル
	public bool		isCpCrystal;					//	Cpクリスタル
	public bool		isBoss;							//	ボス部屋

	//	初期化
	public MapTokenModel(int x, int y, bool isWall)
	{
		this.xIndex		= x;
		this.yIndex		= y;
		this.isWall		= isWall;
	}

}

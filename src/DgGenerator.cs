using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 通常ダンジョンのフロア生成。50x50のマスを x + 50*y の順に並べる。外周は必ず壁。
/// </summary>
public class DgGenerator : MonoBehaviour {

	private const int SIZE = 50;

	/// <summary>
	/// Rooms joined by corridors, then the up stair, the down stair (the boss on the last floor)
	/// and the HP, MP, CP and change crystals, one each. The player's start is saved through
	/// setNowPosition.
	/// </summary>
	public List<MapTokenModel> generate(DungeonDataModel.FLOOR_TRANS_STATE state){
		DungeonDataModel dungeon = GameManager.Instance.NowDungeon;
		List<MapTokenModel> map;
		List<MapTokenModel> spots = new List<MapTokenModel>();
		// 置物の場所が6つ取れなければ作り直す
		do {
			map = makeFloor();
			spots.Clear();
			for(int i = 0; i < 6; i++){
				MapTokenModel spot = pickSpot(map, spots);
				if(spot == null) break;
				spots.Add(spot);
			}
		} while(spots.Count < 6);

		spots[0].isUpStair = true;
		if(dungeon.NowFloor >= dungeon.maxFloor){
			spots[1].isBoss = true;
		}else{
			spots[1].isDownStair = true;
		}
		spots[2].isHpCrystal = true;
		spots[3].isMpCrystal = true;
		spots[4].isCpCrystal = true;
		spots[5].isChangeCrystal = true;

		MapTokenModel start;
		if(state == DungeonDataModel.FLOOR_TRANS_STATE.DOWN){
			start = besideSpot(map, spots[0]);
		}else if(state == DungeonDataModel.FLOOR_TRANS_STATE.UP){
			start = besideSpot(map, spots[1]);
		}else{
			// 落下(とNONE)はどこか空いている床
			do {
				start = map[Random.Range(0, map.Count)];
			} while(start.isWall || spots.Contains(start));
		}
		GameManager.Instance.setNowPosition(start.xIndex, start.yIndex);
		return map;
	}

	/// <summary>
	/// 5 to 8 rooms of 5x5 to 9x9 inside the border, each joined to the one before by an L-shaped
	/// corridor, so every floor tile is reachable.
	/// </summary>
	private List<MapTokenModel> makeFloor(){
		List<MapTokenModel> map = new List<MapTokenModel>();
		for(int y = 0; y < SIZE; y++){
			for(int x = 0; x < SIZE; x++){
				map.Add(new MapTokenModel(x, y, true));
			}
		}
		int roomCnt = Random.Range(5, 9);
		int px = 0, py = 0;
		for(int i = 0; i < roomCnt; i++){
			int w = Random.Range(5, 10);
			int h = Random.Range(5, 10);
			int rx = Random.Range(1, SIZE - w);
			int ry = Random.Range(1, SIZE - h);
			dig(map, rx, ry, rx + w - 1, ry + h - 1);
			int cx = rx + w / 2;
			int cy = ry + h / 2;
			if(i > 0){
				dig(map, px, py, cx, py);
				dig(map, cx, py, cx, cy);
			}
			px = cx;
			py = cy;
		}
		return map;
	}

	private void dig(List<MapTokenModel> map, int x1, int y1, int x2, int y2){
		for(int y = Mathf.Min(y1, y2); y <= Mathf.Max(y1, y2); y++){
			for(int x = Mathf.Min(x1, x2); x <= Mathf.Max(x1, x2); x++){
				map[x + SIZE * y].isWall = false;
			}
		}
	}

	/// <summary>
	/// A floor tile whose eight surrounding tiles are floor and hold no other spot. Walking round
	/// it stays possible, so a stair or crystal there cuts no way and always has a free tile
	/// beside it. Null when there is none.
	/// </summary>
	private MapTokenModel pickSpot(List<MapTokenModel> map, List<MapTokenModel> spots){
		List<MapTokenModel> list = new List<MapTokenModel>();
		foreach(MapTokenModel t in map){
			if(t.isWall) continue;
			bool open = true;
			for(int dy = -1; dy <= 1; dy++){
				for(int dx = -1; dx <= 1; dx++){
					MapTokenModel n = map[t.xIndex + dx + SIZE * (t.yIndex + dy)];
					if(n.isWall || spots.Contains(n)) open = false;
				}
			}
			if(open) list.Add(t);
		}
		if(list.Count == 0) return null;
		return list[Random.Range(0, list.Count)];
	}

	// 上下左右の隣 (x±1 か y±1) のどれか。pickSpotの条件によりどれも空いている床
	private MapTokenModel besideSpot(List<MapTokenModel> map, MapTokenModel spot){
		int[] dx = {1, -1, 0, 0};
		int[] dy = {0, 0, 1, -1};
		int d = Random.Range(0, 4);
		return map[spot.xIndex + dx[d] + SIZE * (spot.yIndex + dy[d])];
	}
}

/*
 * Fills a grid of map tokens from a dungeon model and looks tokens up by coordinate; every token
 * shares the floor and wall sprites, which load once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapManager : MonoBehaviour
{

    public List<MapToken> mapList;

    // Use this for initialization
    void Start()
    {

    }

    public void initMapManager(DungeonDataModel dungeon)
    {
        Sprite floorImage = Resources.Load<Sprite>(dungeon.dungeonFloorImage());
        Sprite wallImage = Resources.Load<Sprite>(dungeon.dungeonWallImage());
		for (int i = 0; i < dungeon.MapTokenModelList.Count; i++) {
			mapList [i].initMapToken (dungeon.MapTokenModelList [i],floorImage,wallImage);
		}
    }

    public MapToken getMapToken(int x, int y)
    {
        // Row-major with 50 tokens per row: (3, 2) gives 3 + 2 * 50 = 103.
        int idx = x + y * 50;
        if (idx >= mapList.Count)
            return null;
        
        return mapList[idx];
    }

}

/*
 * Draws one map cell from its MapTokenModel. Walls put the wall sprite on both renderers and plain
 * floors show the floor sprite. Stairs, crystals and boss cells also spawn a pooled prefab,
 * parented to this cell and kept in optionObject. The four neighbour lookups take the model's x
 * and y indices, step one along a single axis and ask MapManager for the token there. Each returns
 * null when the step fails the bound that method checks. initMapToken must run before any lookup,
 * since the lookups read model.
 */
using UnityEngine;

public class MapToken : MonoBehaviour {

	public SpriteRenderer floorRenderer;
	public SpriteRenderer wallRenderer;

	public MapTokenModel model;

	public GameObject optionObject;

	// Use this for initialization
	void Start () {
	
	}

	public void initMapToken(MapTokenModel model,Sprite floorSprite, Sprite wallSprite){
		this.model = model;
		// Flags are tested in this order, so a model with several set takes the first matching
		// branch. For example, isWall and isBoss both true yield a wall with no boss prefab.
		if(model.isWall){//壁なら
			wallRenderer.gameObject.SetActive(true);
			floorRenderer.gameObject.SetActive(true);
			// Both renderers get the wall sprite, so no floor sprite appears under a wall cell.
			floorRenderer.sprite = wallSprite;
			wallRenderer.sprite = wallSprite;
		}else if(model.isDownStair){
			
			optionObject = PrefabManager.Instance.GetGameObject((GameObject) Resources.Load("Prefabs/DownStair"), new Vector3(0,0,0),Quaternion.identity);
			optionObject.transform.SetParent(this.gameObject.transform);
			optionObject.transform.localPosition = new Vector3(0.05f,-0.73f,0);
			optionObject.transform.localScale = new Vector3(1f,1f,1f);
			SpriteRenderer optionObjectRenderer = optionObject.transform.GetComponent<SpriteRenderer>();
			// The stair prefab takes the wall renderer's sortingOrder, so it draws at the order a
			// wall would have in this cell.
			optionObjectRenderer.sortingOrder = wallRenderer.sortingOrder;
			wallRenderer.gameObject.SetActive(false);
			// Down stairs hide both renderers, so only the stair prefab is visible; up stairs
			// below keep the floor sprite.
			floorRenderer.gameObject.SetActive(false);
		}else if(model.isUpStair){
			
			optionObject = PrefabManager.Instance.GetGameObject((GameObject) Resources.Load("Prefabs/UpStair"), new Vector3(0,0,0),Quaternion.identity);
			optionObject.transform.SetParent(this.gameObject.transform);
			optionObject.transform.localPosition = new Vector3(0.03f,-0.35f,0);
			optionObject.transform.localScale = new Vector3(1f,1f,1f);
			SpriteRenderer optionObjectRenderer = optionObject.transform.GetComponent<SpriteRenderer>();
			optionObjectRenderer.sortingOrder = wallRenderer.sortingOrder;
			wallRenderer.gameObject.SetActive(false);
			floorRenderer.gameObject.SetActive(true);
			floorRenderer.sprite = floorSprite;
		}else if(model.isChangeCrystal){
			
			// Crystal and boss prefabs keep their prefab's own sortingOrder, unlike the stairs
			// above.
			optionObject = PrefabManager.Instance.GetGameObject((GameObject) Resources.Load("Prefabs/ChangeCrystal"), new Vector3(0,0,0),Quaternion.identity);
			optionObject.transform.SetParent(this.gameObject.transform);
			optionObject.transform.localPosition = new Vector3(0.08f,-0.35f,0);
			optionObject.transform.localScale = new Vector3(1f,1f,1f);
			wallRenderer.gameObject.SetActive(false);
			floorRenderer.gameObject.SetActive(true);
			floorRenderer.sprite = floorSprite;
		}else if(model.isHpCrystal){
			
			optionObject = PrefabManager.Instance.GetGameObject((GameObject) Resources.Load("Prefabs/HpCrystal"), new Vector3(0,0,0),Quaternion.identity);
			optionObject.transform.SetParent(this.gameObject.transform);
			optionObject.transform.localPosition = new Vector3(0.08f,-0.35f,0);
			optionObject.transform.localScale = new Vector3(1f,1f,1f);
			wallRenderer.gameObject.SetActive(false);
			floorRenderer.gameObject.SetActive(true);
			floorRenderer.sprite = floorSprite;
		}else if(model.isMpCrystal){
			
			optionObject = PrefabManager.Instance.GetGameObject((GameObject) Resources.Load("Prefabs/MpCrystal"), new Vector3(0,0,0),Quaternion.identity);
			optionObject.transform.SetParent(this.gameObject.transform);
			optionObject.transform.localPosition = new Vector3(0.08f,-0.35f,0);
			optionObject.transform.localScale = new Vector3(1f,1f,1f);
			wallRenderer.gameObject.SetActive(false);
			floorRenderer.gameObject.SetActive(true);
			floorRenderer.sprite = floorSprite;
		}else if(model.isCpCrystal){
			
			optionObject = PrefabManager.Instance.GetGameObject((GameObject) Resources.Load("Prefabs/CpCrystal"), new Vector3(0,0,0),Quaternion.identity);
			optionObject.transform.SetParent(this.gameObject.transform);
			optionObject.transform.localPosition = new Vector3(0.08f,-0.35f,0);
			optionObject.transform.localScale = new Vector3(1f,1f,1f);
			wallRenderer.gameObject.SetActive(false);
			floorRenderer.gameObject.SetActive(true);
			floorRenderer.sprite = floorSprite;
		}else if(model.isBoss){
			
			optionObject = PrefabManager.Instance.GetGameObject((GameObject) Resources.Load("Prefabs/BossCrystal"), new Vector3(0,0,0),Quaternion.identity);
			optionObject.transform.SetParent(this.gameObject.transform);
			optionObject.transform.localPosition = new Vector3(0.08f,-0.35f,0);
			optionObject.transform.localScale = new Vector3(1f,1f,1f);
			wallRenderer.gameObject.SetActive(false);
			floorRenderer.gameObject.SetActive(true);
			floorRenderer.sprite = floorSprite;
		}else{//床なら
			wallRenderer.gameObject.SetActive(false);
			floorRenderer.gameObject.SetActive(true);
			floorRenderer.sprite = floorSprite;
		}
	}

	/// <summary>
	/// Neighbour lookups assume a 50 by 50 grid. They return null past any edge.
	/// </summary>
	public MapToken getRightDMap(MapManager manager){
		int x = model.xIndex;
		int y = model.yIndex;

		// A step in x past column 0 is off the map, like the other edges.
		x -= 1;
		if(x < 0){
			return null;
		}

		// Only x changed, so y keeps its incoming value.
		if(y >= 0){
			return manager.getMapToken(x, y);
		}
		return null;
	}
	
	public MapToken getRightUMap(MapManager manager){
		int x = model.xIndex;
		int y = model.yIndex;

		// Only y changes here, so only the upper bound of 50 is tested and x is passed through
		// unchecked.
		y += 1;

		if(y < 50){
			return manager.getMapToken(x, y);
		}
		return null;
	}
	public MapToken getLeftUMap(MapManager manager){
		int x = model.xIndex;
		int y = model.yIndex;

		// Mirrors getRightDMap: past column 49 is off the map.
		x += 1;
		// The cell on the other side along x; y is unchanged.
		if(x >= 50){
			return null;
		}
		
		if(y < 50){
			return manager.getMapToken(x, y);
		}
		return null;
	}
	public MapToken getLeftDMap(MapManager manager){
		int x = model.xIndex;
		int y = model.yIndex;
		
		// Steps one row down in y and returns null once that falls below 0.
		y -= 1;

		if(y >= 0){
			return manager.getMapToken(x, y);
		}
		return null;
	}

}

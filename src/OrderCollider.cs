/*
 * Keeps a PlayCharacter drawn behind this collider's sprite while the two overlap. On enter, the
 * character's sortingOrder drops to one below the sprite's unless already lower, and the sprite's
 * renderer joins the character's collisionRendererList. On exit or stopOrderCheck the renderer is
 * removed, and the order is recomputed from the renderers left in the list, starting from 0. Any
 * collider that triggers this must carry both PlayCharacter and Renderer.
 */
using UnityEngine;

/// <summary>
/// キャラクター同士、キャラクターとオブジェクトとの当たり判定用
/// </summary>
public class OrderCollider : MonoBehaviour {

	public Renderer spriteRenderer;

	private bool isStop;


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	//対象オブジェクトがこのコライダに入ってきたらイベント発行
	void OnTriggerEnter2D(Collider2D other){

		if(isStop){
			return;
		}

		PlayCharacter character = other.transform.GetComponent<PlayCharacter>();

		Renderer characterRenderer = other.transform.GetComponent<Renderer>();
		// Only lowers the order, so a character already behind a lower sprite keeps its place.
		if(characterRenderer.sortingOrder >= spriteRenderer.sortingOrder){
			characterRenderer.sortingOrder = spriteRenderer.sortingOrder-1;
		}
		character.collisionRendererList.Add(spriteRenderer);
	}
	
	//対象オブジェクトがコライダから出るまでイベント発行し続ける
	void OnTriggerStay2D(Collider2D other){

	}
	
	//対象オブジェクトがコライダから出たらイベント発行
	void OnTriggerExit2D(Collider2D other){

		if(isStop){
			return;
		}

		PlayCharacter character = other.transform.GetComponent<PlayCharacter>();
		Renderer characterRenderer = other.transform.GetComponent<Renderer>();

		character.collisionRendererList.Remove(spriteRenderer);

		//再計算
		characterRenderer.sortingOrder = 0;
		foreach(Renderer render in character.collisionRendererList){
			if(characterRenderer.sortingOrder >= render.sortingOrder){
				characterRenderer.sortingOrder = render.sortingOrder-1;
			}
		}

	}




	//呼ばれたら、もうソートオーダー判定を行わないことを通知する
	public void stopOrderCheck(PlayCharacter character){
		// Once set, enter and exit events on this collider are ignored for good; the passed
		// character is detached immediately.
		isStop = true;

		Renderer characterRenderer = character.gameObject.transform.GetComponent<Renderer>();

		character.collisionRendererList.Remove(spriteRenderer);

		//再計算
		characterRenderer.sortingOrder = 0;
		foreach(Renderer render in character.collisionRendererList){
			if(characterRenderer.sortingOrder >= render.sortingOrder){
				characterRenderer.sortingOrder = render.sortingOrder-1;
			}
		}

	}




}

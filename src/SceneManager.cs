/*
 * Runs scene changes behind a black fade. transfer starts a coroutine that darkens the screen,
 * puts a full-screen image on the given canvas, switches the BGM and fades back in before loading
 * the scene. OnGUI draws the overlay from fadeAlpha while isFading is set. The single persistent
 * copy kept by Awake lets the coroutine outlive the old scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneManager : MonoBehaviour
{
	private	const float FADE_INTERVAL		= 0.6f;				//.// フェードの長さ
	private	static SceneManager		instance;					//.// ただ一つのインスタンス
	private Texture2D				blackTexture;				//.// フェード用の黒テクスチャ
	private float					fadeAlpha;					//.// フェードの進捗
	private bool					isFading;					//.// フェード中ならtrue

    // シングルトンオブジェクトへのアクセス
    public static SceneManager Instance
    {
        get
        {
            if (null == instance)
            {
                // シーン上から本クラスのオブジェクトを探す
                instance = (SceneManager)FindObjectOfType(typeof(SceneManager));

                if (null == instance)
                {
                    Debug.Log(" SceneManager Instance Error ");
                }
            }

            return instance;
        }
    }


	//---------------------------------------------------
	// 起動時の処理
	//---------------------------------------------------
	void Awake ()
	{
		//SceneManagerが複数あったら自身を削除
		GameObject[] objs = GameObject.FindGameObjectsWithTag("SceneManager");
		if (1 < objs.Length) {
			Destroy (gameObject);
		} else {
			DontDestroyOnLoad (gameObject);
		}


		blackTexture		= new Texture2D (32, 32, TextureFormat.RGB24, false);
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}

	void OnGUI ()
	{
		if( ! isFading )	return;
		// GUI.color multiplies the texture, so zero RGB draws black whatever pixels the new
		// texture holds; only the alpha varies.
		GUI.color	= new Color(0, 0, 0, fadeAlpha);
		GUI.DrawTexture( new Rect(0,0,Screen.width,Screen.height), blackTexture );
	}

	public void transfer(GameObject parentCanvas, string scene, string bgImagePath = null)
	{
		transfer(parentCanvas,scene,bgImagePath,SoundManager.Instance.getSceneBGM(scene));
	}

	//------------------------------------------------------
	// シーン遷移をする
	//------------------------------------------------------
	public void transfer ( GameObject parentCanvas, string scene, string bgImagePath, string nextBGM )
	{
		if( isFading )	return;			// フェード中は処理させない
		GameManager.Instance.disShowDialog (null);
		StartCoroutine(transferEnumerator(parentCanvas,scene,bgImagePath,nextBGM));
	}

	private IEnumerator transferEnumerator( GameObject parentCanvas, string scene, string bgImagePath, string nextBGM )
	{
		// The image comes from the pool still parented to PrefabManager; reparenting it to the
		// canvas below takes it out of the free set.
		var prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/FullScreenImage"), Vector3.zero, Quaternion.identity);
		Image fullScreen = prefab.GetComponent<Image> ();

		this.isFading = true;

		SoundManager.Instance.fadeOut ();
		float time	= 0f;
		while (time <= FADE_INTERVAL)
		{
			// Alpha rises from 0 to 1 over 0.6 s, one step per frame; the last step can land just
			// under 1.
			fadeAlpha = Mathf.Lerp(0f, 1f, time / FADE_INTERVAL);
			time += Time.deltaTime;
			yield return 0;
		}

		prefab.transform.SetParent (parentCanvas.transform);	// canvas 指定
		prefab.transform.localPosition = new Vector3 (0f, 0f, 0f);
		prefab.transform.localScale = new Vector3 (1f, 1f, 1f);
		fullScreen.rectTransform.sizeDelta = new Vector2 (0, 0);
		if (!string.IsNullOrEmpty (bgImagePath)) {
			fullScreen.sprite	= Resources.Load<Sprite>(bgImagePath);
		} else {
			fullScreen.color = new Color (0f, 0f, 0f, 1f);
		}


		// The new track starts at zero volume, and SoundManager raises it while the screen fades
		// back in.
		SoundManager.Instance.fadeStartBGM (nextBGM);

		time = 0f;
		while (time <= FADE_INTERVAL)
		{
			// The overlay fades out over the image placed on the canvas, so the image or plain
			// black shows before LoadScene.
			fadeAlpha	= Mathf.Lerp(1f, 0f, time / FADE_INTERVAL);
			time += Time.deltaTime;
			yield return 0;
		}

		// isFading clears only after LoadScene is requested, so further transfers stay blocked for
		// the whole fade.
		UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
		this.isFading = false;
	}

}

/*
 * Plays background music and sound effects through two AudioSources. Update moves the BGM volume
 * toward 0 or 1 each frame, depending on fadeout. fadeOut sets that flag and the start methods
 * clear it, so a scene change fades the old track down and the new one up. Awake keeps one tagged
 * copy across scene loads.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour
{

    // 唯一のインスタンス
    private static SoundManager instance;

    // シングルトンオブジェクトへのアクセス
    public static SoundManager Instance
    {
        get
        {
            if (null == instance)
            {
                // シーン上から本クラスのオブジェクトを探す
                instance = (SoundManager)FindObjectOfType(typeof(SoundManager));

                if (null == instance)
                {
                    Debug.Log(" SoundManager Instance Error ");
                }
            }

            return instance;
        }
    }
    public AudioSource bgm;  // AudioSource（再生機能） 
    public AudioSource se;  // AudioSource（再生機能） 
    private AudioClip clickSE;
    public bool fadeout;
    //---------------------------------------------------
    // 起動時の処理
    //---------------------------------------------------
    void Awake()
    {
        //SoundManagerが複数あったら自身を削除
        GameObject[] objs = GameObject.FindGameObjectsWithTag("SoundManager");
        if (1 < objs.Length)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }

	// Use this for initialization
	void Start () {
		clickSE = (AudioClip)Resources.Load ("sound/soundeffect-lab/decision22");
	}

	// Update is called once per frame
	void Update () {
		// Steps are per frame: a full fade-out takes 50 frames and a full fade-in takes 20, so the
		// timing depends on frame rate.
		if (fadeout) {
			if (bgm.volume > 0f)
				bgm.volume -= 0.02f;
		} else {
			if (bgm.volume < 1f)
				bgm.volume += 0.05f;
		}
	}


	// シーン毎の背景音楽を取得
	public string getSceneBGM(string scene) {
		switch (scene) {
		case "MirrorScene":
			return "sound/ontama/yumenoowari";
		case "GuildScene":
			return "sound/ontama/boukennojunbi";
		case "NormalDungeonScene":
			return "sound/ontama/izanai";
		case "OfficeScene":
			return "sound/ontama/nichijounomonogatari";
		case "DungeonScene":
			return null;
		}
		return null;
	}

	// フェード中のBGM開始
	public void fadeStartBGM(string bgmName) {
		AudioClip clip = (AudioClip)Resources.Load (bgmName);		// 再生ファイルの格納
		this.fadeout = false;

		// 変化がない場合は無視
		if (bgm.clip == clip) {
			return;
		}

		// Starting at zero lets the Update ramp fade the new track in.
		bgm.volume = 0;
		bgm.clip = clip;
		bgm.Play ();									// 再生
	}

	// BGM開始
	public void startBGM(string bgmName) {
		AudioClip clip = (AudioClip)Resources.Load (bgmName);		// 再生ファイルの格納
		this.fadeout = false;

		// 変化がない場合は無視
		if (bgm.clip == clip) {
			return;
		}

		// Unlike fadeStartBGM, the volume is left as it is, so the track starts at whatever level
		// the ramp had reached.
		bgm.clip = clip;
		bgm.Play ();									// 再生
	}

	// フェードアウト処理
	public void fadeOut() {
		fadeout = true;
	}

	//効果音を１回だけ再生
	public void PlayOneShotSE(string seName)
    {
		// The click sound uses the clip cached in Start; any other name loads on each call.
		if (seName == "sound/soundeffect-lab/decision22")
			se.PlayOneShot (clickSE);
		else
			se.PlayOneShot ((AudioClip)Resources.Load (seName));		// 再生ファイルの格納
    }

	//ループで効果音を再生
	public void startSE(string seName)
    {
        // Replaces whatever clip se holds and restarts it; the sound repeats only if the source's
        // loop setting is on.
        se.clip = (AudioClip)Resources.Load(seName);		// 再生ファイルの格納
        se.Play();									// 再生
    }
    //再生している効果音を停止
    public void stopSE()
    {
        se.Stop();
    }
}

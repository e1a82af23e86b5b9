/*
 * Holds English strings keyed by the Japanese text and hands them out. Start reads the
 * Text/english resource into a dictionary. Get returns the key itself in Japanese mode and the
 * stored translation otherwise. Instance finds the scene copy on first use, and Awake keeps one
 * tagged copy alive across scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LocalizeManager : MonoBehaviour
{

    // 唯一のインスタンス
    private static LocalizeManager instance;

    // シングルトンオブジェクトへのアクセス
    public static LocalizeManager Instance
    {
        get
        {
            if (null == instance)
            {
                // シーン上から本クラスのオブジェクトを探す
                instance = (LocalizeManager)FindObjectOfType(typeof(LocalizeManager));

                if (null == instance)
                {
                    Debug.Log(" LocalizeManager Instance Error ");
                }
            }

            return instance;
        }
    }

    private Dictionary<string, string> sDictionary = new Dictionary<string, string>();

    //---------------------------------------------------
    // 起動時の処理
    //---------------------------------------------------
    void Awake()
    {
        //LocalizeManagerが複数あったら自身を削除
        GameObject[] objs = GameObject.FindGameObjectsWithTag("LocalizeManager");
        // The search also counts this object, so more than one hit means another copy already
        // exists, and this one removes itself.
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
    void Start()
    {
        sDictionary.Clear();

        TextAsset scriptFile = Resources.Load<TextAsset>("Text/english");

        StringReader reader = new StringReader(scriptFile.text);
        // Each line must hold key|value. The two-character sequence backslash-n in either part
        // becomes a newline, and a repeated key makes Add throw.
        while (reader.Peek() > -1)
        {
            string line = reader.ReadLine();
            string[] parts = line.Split('|');
            sDictionary.Add(parts[0].Replace("\\n", "\n"), parts[1].Replace("\\n", "\n"));
            Debug.Log(parts[0].Replace("\\n", "\n"));
            Debug.Log(parts[1].Replace("\\n", "\n"));
        }
    }

	public string Get(string key) {
		if (GameManager.Instance.isJapanese()) {
			return key;
		}
		if (sDictionary.ContainsKey (key))
			return sDictionary [key];

		// A missing key gives an empty string, not the key.
		return string.Empty;
	}
}

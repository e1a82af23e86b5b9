/*
 * Pools prefab instances so objects are reused instead of re-created. Instances are grouped by the
 * prefab's instance ID, and an instance counts as free while it is a child of this manager.
 * ReleaseGameObject reparents and hides an instance, and GetGameObject hands out the last free one
 * or makes a new one. preLoad fills the pool at startup, and getStatusIcon caches four sprites on
 * first use. Awake keeps one tagged copy across scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PrefabManager : MonoBehaviour
{

    // 唯一のインスタンス
    private static PrefabManager instance;

    // シングルトンオブジェクトへのアクセス
    public static PrefabManager Instance
    {
        get
        {
            if (null == instance)
            {
                // シーン上から本クラスのオブジェクトを探す
                instance = (PrefabManager)FindObjectOfType(typeof(PrefabManager));

                if (null == instance)
                {
                    Debug.Log(" PrefabManager Instance Error ");
                }
            }

            return instance;
        }
    }


    /// <summary>
    /// Maps a prefab's instance ID to every instance made from it, whether handed out or free;
    /// GetGameObject drops destroyed entries as it finds them.
    /// </summary>
    private Dictionary<int, List<GameObject>> pooledGameObjects = new Dictionary<int, List<GameObject>>();

    private List<Sprite> statusIconList;


    //---------------------------------------------------
    // 起動時の処理
    //---------------------------------------------------
    void Awake()
    {
        //PrefabManagerが複数あったら自身を削除
        GameObject[] objs = GameObject.FindGameObjectsWithTag("PrefabManager");
        if (1 < objs.Length)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    //-------------------------------------------------------
    // 起動時に頻繁に生成するものをロードしておく
    //-------------------------------------------------------
    public void preLoad()
    {
        List<string> prefabList = new List<string>();

        prefabList.Add("Prefabs/MessageDialogView");
        prefabList.Add("Prefabs/ConfirmDialogView");
        prefabList.Add("Prefabs/ListDialog");
        for (int i = 0; i < 2; ++i)
        {
            prefabList.Add("Prefabs/ModalPanel");
        }
        for (int i = 0; i < 45; ++i)
        {
            prefabList.Add("Prefabs/ImageTextButtonListCell");
        }
        for (int i = 0; i < 2; ++i)
        {
            prefabList.Add("Prefabs/PopupText");
        }

        // The list holds 3 + 2 + 45 + 2 = 52 entries. forceCreate makes each pass instantiate a
        // fresh copy even when an earlier copy is free, and the immediate release leaves every
        // copy inactive in the pool.
        foreach (var path in prefabList)
        {
            ReleaseGameObject(
                GetGameObject((GameObject)Resources.Load(path), Vector3.zero, Quaternion.identity, true)
            );
        }
    }


    //-------------------------------------------------------
    // Prefabから生成したGameObjectを取得する
    // GameObjectは事前にReleaseGameObjectしておくこと。
    //-------------------------------------------------------
    public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return GetGameObject(prefab, position, rotation, false);
    }
    public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation, bool forceCreate)
    {
        int instanceId = prefab.GetInstanceID();

        if (!pooledGameObjects.ContainsKey(instanceId))
        {
            pooledGameObjects.Add(instanceId, new List<GameObject>());
        }

        List<GameObject> pooledGos = pooledGameObjects[instanceId];
        GameObject go = null;

        // forceCreateがfalseなら余ってるやつを探してreturnする
        if (!forceCreate)
        {
            // Walks from the end so that RemoveAt never shifts an index still to be visited;
            // Unity's == null also matches destroyed objects.
            for (int i = pooledGos.Count - 1; i >= 0; --i)
            {
                go = pooledGos[i];
                if (go == null)
                {
                    // previous instance has been destroyed
                    pooledGos.RemoveAt(i);
                    continue;
                }

                // Being parented here is the only mark of a free object, so a caller must move a
                // taken object elsewhere, or a later call can return it again.
                if (go.transform.parent == transform)
                {
                    // It is in the pool, can be reinitialized and used
                    go.transform.position = position;
                    go.transform.rotation = rotation;
                    go.SetActive(true);
                    return go;
                }
            }
        }

		// 見つからなかったら新規生成する
		go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        // A new instance also sits under this manager and is active, so it looks free until the
        // caller reparents it.
        go.transform.SetParent(transform);//プールマネージャの子供にする
        pooledGos.Add(go);
        return go;
    }

    public void ReleaseGameObject(GameObject go)
    {
        go.transform.SetParent(transform);
        go.SetActive(false);
    }


    // statusイメージを取得
    public Sprite getStatusIcon(int i)
    {
        if (statusIconList == null)
        {
            statusIconList = new List<Sprite>();
            Sprite[] sprites = Resources.LoadAll<Sprite>("Images/status_icon");
            // Looks the four sliced sprites up by name, so index i maps to status_icon_i; a
            // missing name stores null, and an i outside 0 to 3 throws.
            statusIconList.Add(Array.Find(sprites, sprite => sprite.name.Equals("status_icon_0")));
            statusIconList.Add(Array.Find(sprites, sprite => sprite.name.Equals("status_icon_1")));
            statusIconList.Add(Array.Find(sprites, sprite => sprite.name.Equals("status_icon_2")));
            statusIconList.Add(Array.Find(sprites, sprite => sprite.name.Equals("status_icon_3")));
        }
        return statusIconList[i];
    }
}

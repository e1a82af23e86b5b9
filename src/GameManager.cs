/*
 * Acts as the persistent hub of the game: it holds the current save data in nowData and stores
 * settings, save data, dungeon state, position, facing and stealth count in PlayerPrefs, each
 * value binary-serialized and kept as a Base64 string. Loaders return the type's default when a
 * key is missing, and several getters write a default first. It also reports Google Play Games
 * achievements from thresholds on nowData and fetches UTC time from an NTP server on a worker
 * thread that a coroutine polls. It builds modal and confirm dialogs, which are tracked on a stack
 * in modalDialogList. Most writes flush with PlayerPrefs.Save at once, but setNowPosition and the
 * default writes in NowX and NowY do not.
 */
using UnityEngine;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Number of NTP send/receive attempts RequestUTCDateTime makes before it gives up and leaves
    /// the result null.
    /// </summary>
    private const int RETRY_CNT = 3;
    public const int PARTY_MAX = 4;

	/// <summary>
	/// Cached by the Instance getter after the first scene lookup; it stays null if no GameManager
	/// is in the scene.
	/// </summary>
	private static GameManager instance;

	/// <summary>
	/// In-memory save data; it is null until initGameData, saveGameData or loadGameData sets it,
	/// and the character and achievement methods read it without a null check.
	/// </summary>
	public GameDataModel nowData; // GameData


    private int defaultScreenWidth;
    private int defaultScreenHeight;

	/// <summary>
	/// Used as a stack of open dialogs: showDialog pushes, removeDialogList pops, and the last
	/// entry is the one disShowDialog closes.
	/// </summary>
	public List<ModalDialog> modalDialogList = new List<ModalDialog>();

    //NTPから情報を取得
    private Thread dateTimeThread= null;
    /// <summary>
    /// Written by the worker thread and read by WaitForRequest on the main thread only after the
    /// worker has cleared udpClient, so the read follows the last write.
    /// </summary>
    private DateTime? dateTimeTemp = null;
    /// <summary>
    /// Also serves as the in-flight flag: it is non-null while a time request runs, and
    /// WaitForRequest keeps waiting until the worker sets it to null.
    /// </summary>
    private UdpClient udpClient = null;
	// ---------------------------------------
	// Initialization

    public GameManager()
    {
       
    }


    public bool isDebug()
    {
        return false;
    }

	/// <summary>
	/// Instance
	/// </summary>
	public static GameManager Instance
	{
		/// <summary>
		/// アクセサ //
		/// </summary>
		get
		{
			if(null == instance) {
				// Searches the loaded scenes only on the first access or after the object is gone;
				// later calls return the cached reference.
				instance = (GameManager) FindObjectOfType(typeof(GameManager));
				if (null == instance) {
					Debug.Log(" GameManager Instance Error ");
				}
			}
			return instance;
		}
		
	}

	// Awake
	void Awake ()
	{
        
        // Relies on the GameManager tag. When a scene load brings in a second tagged copy, the
        // newcomer destroys itself, and the first copy survives scene changes through
        // DontDestroyOnLoad.
        GameObject[] objs = GameObject.FindGameObjectsWithTag("GameManager");
        if( 1 < objs.Length )
        {   // Destroy
			Destroy(gameObject);
        }
        else
        {   // DontDestroy
			DontDestroyOnLoad(gameObject); 
        }
	}
    
	// Use this for initialization
	void Start () {
	}
    
	// Update is called once per frame
	void Update () {
		        
	}
	// MARK: - Managed Data Control

	public byte[] toByteArray<T>(T serializableObject){

		MemoryStream ms = new MemoryStream ();
		BinaryFormatter bf = new BinaryFormatter ();
		// T must be marked serializable, or BinaryFormatter throws here.
		bf.Serialize(ms, serializableObject);

		return ms.ToArray();
	}

	public T toObject<T>(byte[] serializedData){

		BinaryFormatter bf = new BinaryFormatter ();
		MemoryStream ms = new MemoryStream (serializedData);
		// The cast throws if the stored bytes hold a different type than T, for example when a key
		// saved as int is read as bool.
		return (T)bf.Deserialize(ms);

	}

	/// <summary>
	/// Saves the object to PlayerPrefs.
	/// 
	/// シリアライズ/serialize
	/// </summary>
	/// <returns><c>true</c>, if the data was saved, <c>false</c> otherwise.</returns>
	/// <param name="prefKey">Pref key.</param>
	/// <param name="serializableObject">Serializable object.</param>
	private bool dataSave<T>(string prefKey, T serializableObject){

		//クラスをバイナリ化→さらにstring化
        string serializedStr = Convert.ToBase64String(toByteArray<T>(serializableObject));

        //端末保存
		try{
            // Only writes to the in-memory PlayerPrefs; callers decide when to flush with
            // PlayerPrefs.Save.
            PlayerPrefs.SetString(prefKey, serializedStr);
		}catch (PlayerPrefsException){
			return false; //データが壊れました。
		}

		//正常終了
		return true;
	}
	
	/// <summary>
	/// Loads the object from PlayerPrefs.
	/// </summary>
	/// <returns>The loaded object, or the default value if the key is missing.</returns>
	/// <param name="prefKey">Pref key.</param>
	private T dataLoad<T>(string prefKey){

        if (!PlayerPrefs.HasKey(prefKey))
        {
            // A missing key yields false for bool, 0 for int and null for model classes, which is
            // the default every getter below relies on.
            return default(T);
        }

        //保存データを復旧
        return toObject<T>(Convert.FromBase64String(PlayerPrefs.GetString(prefKey)));
    }

	
    public bool SoundSetting(){
        // Returns false when the setting was never saved; setSoundSetting() is what writes the
        // true default.
        return dataLoad<bool>("SoundSetting");
    }
    
    /// <summary>
    /// Run at startup to apply the stored setting to the audio sources. On first run there is no
    /// key, so sound is stored as on; later runs rewrite the stored value and apply it again.
    /// </summary>
    public void setSoundSetting()
    {
        
        if (!PlayerPrefs.HasKey("SoundSetting")) {
            setSoundSetting(true);
        }
        else
        {
            setSoundSetting(dataLoad<bool>("SoundSetting"));
        }
    }

    public void setSoundSetting(bool value){
        dataSave<bool>("SoundSetting", value);
        PlayerPrefs.Save();

        // Both the BGM and SE sources follow one flag, so there is no separate control for each.
        if (value)
        {   // ソースの音声を True
            SoundManager.Instance.bgm.mute = false;
            SoundManager.Instance.se.mute = false;
        }
        else
        {   // ソースの音声を Flase
            SoundManager.Instance.bgm.mute = true;
            SoundManager.Instance.se.mute = true;
        }
    }

    public bool GPGSSignOutFlag()
    {
        // Returns false until setGPGSSignOutFlag has stored a value.
        return dataLoad<bool>("GPGSSignOutFlag");

    }
    public void setGPGSSignOutFlag(bool value)
    {
        dataSave<bool>("GPGSSignOutFlag", value);
        PlayerPrefs.Save();

    }

    public bool GPGSSignInFlag()
    {
        return dataLoad<bool>("GPGSSignInFlag");

    }
    public void setGPGSSignInFlag(bool value)
    {
        dataSave<bool>("GPGSSignInFlag", value);
        PlayerPrefs.Save();

    }

    public bool isJapanese()
    {
        // Ensures a stored value exists before reading, so the answer follows the system language
        // on first run instead of the int default 0.
        if (!PlayerPrefs.HasKey("LanguageSetting"))
        {
            setLanguageSetting();
        }
        // Code 0 means Japanese and 1 means any other language, as chosen by setLanguageSetting().
        if(dataLoad<int>("LanguageSetting") == 0)
        {
            return true;
        }
        return false;
    }
    public int LanguageSetting()
    {
        if (!PlayerPrefs.HasKey("LanguageSetting"))
        {
            setLanguageSetting();
        }
        return dataLoad<int>("LanguageSetting");
    }

    public void setLanguageSetting()
    {

        if (!PlayerPrefs.HasKey("LanguageSetting"))
        {
            // The first run picks 0 for a Japanese system language and 1 otherwise; once a value
            // is stored it is only written back unchanged, so a later change of system language
            // has no effect.
            if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                setLanguageSetting(0);
            }
            else
            {
                setLanguageSetting(1);
            }
        }else{
            setLanguageSetting(dataLoad<int>("LanguageSetting"));
        }
        
    }

    public void setLanguageSetting(int value){
        dataSave<int>("LanguageSetting", value);
        PlayerPrefs.Save();
    }

    public void initGameData()
    {
        // Replaces any data in memory; the fresh model starts with 5 tickets and is written
        // straight to the SaveData key.
        nowData = new GameDataModel();
        
        nowData.Tickets = 5;

        //セーブ
        saveGameData();
    }

    public void deleteGameData()
    {
        // Only the stored copy is removed; nowData in memory keeps its old contents until
        // loadGameData or initGameData runs.
        PlayerPrefs.DeleteKey("SaveData");
        PlayerPrefs.Save();
    }

    public void saveGameData()
    {
        Debug.Log("saveGameData");
        saveGameData(nowData);
    }

    public void saveGameData(GameDataModel gameData)
    {
        // A null argument is logged and ignored, so neither the stored data nor nowData changes.
        if (gameData == null)
        {
            Debug.Log("Error!!");
            return;
        }

        //端末保存
        dataSave<GameDataModel>("SaveData", gameData);
        PlayerPrefs.Save();

        // The saved object becomes the live data, so later saveGameData() calls persist this same
        // instance.
        nowData = gameData;
    }


    public GameDataModel loadGameData()
	{

        if (!PlayerPrefs.HasKey("SaveData"))
        {
            // A missing key returns null, and callers are expected to call initGameData.
            nowData = null;
        }
        else
        {
            nowData = dataLoad<GameDataModel>("SaveData");
        }
        
        return nowData;
    }

    public void loadDungeonData(){

        // Assigning through the NowDungeon property also calls saveDungeonData. With no key, that
        // null deletes any stray StealthCnt entry; with a key, the loaded dungeon is written
        // straight back to storage.
        if (!PlayerPrefs.HasKey("NowDungeon"))
        {
            Debug.Log("loadDungeonData0");
            NowDungeon = null;
        }
        else
        {
            NowDungeon = dataLoad<DungeonDataModel>("NowDungeon");
            // Read after the dungeon; if StealthCnt was never saved this gives 0.
            StealthCnt = dataLoad<int>("StealthCnt");
            Debug.Log("loadDungeonData1");
        }
    }

    public void saveDungeonData(DungeonDataModel dungeonData)
    {
        Debug.Log("saveDungeonData");
        //端末保存
        if (dungeonData == null)
        {
            // A null dungeon ends the run, so its stealth count is removed with it and the next
            // loadDungeonData reads 0.
            if (PlayerPrefs.HasKey("NowDungeon"))
            {
                Debug.Log("saveDungeonData0");
                PlayerPrefs.DeleteKey("NowDungeon");
            }
            if (PlayerPrefs.HasKey("StealthCnt"))
            {
                PlayerPrefs.DeleteKey("StealthCnt");
            }
        }
        else
        {
            // A non-null dungeon is saved without StealthCnt, which is persisted only by
            // saveStealthCnt or setNowPosition.
            dataSave<DungeonDataModel>("NowDungeon", dungeonData);
        }

        PlayerPrefs.Save();

        _NowDungeon = dungeonData;
    }
    private DungeonDataModel _NowDungeon;

    /// <summary>
    /// Setting this property both caches the dungeon and persists it; a null assignment deletes the
    /// stored dungeon and stealth count.
    /// </summary>
    public DungeonDataModel NowDungeon
    {
        get
        {
            return _NowDungeon;
        }

        set
        {
            _NowDungeon = value;
            saveDungeonData(value);
        }
    }

    public int NowX()
    {
        // A missing coordinate is written as 0 before it is read, but not flushed; NowY behaves
        // the same way.
        if (!PlayerPrefs.HasKey("NowX"))
        {
            dataSave<int>("NowX", 0);
        }
        return dataLoad<int>("NowX");
    }

    public int NowY()
    {
        if (!PlayerPrefs.HasKey("NowY"))
        {
            dataSave<int>("NowY", 0);
        }
        return dataLoad<int>("NowY");
    }

    /// <summary>
    /// Saves x, y and the current StealthCnt together without PlayerPrefs.Save, so they reach disk
    /// only with a later flush elsewhere.
    /// </summary>
    public void setNowPosition(int x ,int y)
    {
        //端末保存
        dataSave<int>("NowX", x);
        dataSave<int>("NowY", y);
        dataSave<int>("StealthCnt", this.StealthCnt);
    }

    public void loadNowDirection()
    {
        if (!PlayerPrefs.HasKey("NowDirection"))
        {
            // With no stored direction, the default RIGHT_U goes through the property, which saves
            // and flushes it.
            NowDirection = PlayCharacter.MOVE_DIRECTION.RIGHT_U;
        }
        else
        {
            //キャッシュ更新のみ
            _NowDirection = (PlayCharacter.MOVE_DIRECTION)dataLoad<int>("NowDirection");
        }
    }
    private PlayCharacter.MOVE_DIRECTION _NowDirection;

    public PlayCharacter.MOVE_DIRECTION NowDirection
    {
        get
        {
            return _NowDirection;
        }

        set
        {
            _NowDirection = value;
            // The enum is stored as its int value and cast back in loadNowDirection.
            dataSave<int>("NowDirection", (int)value);
            PlayerPrefs.Save();
        }
    }

    //SetterではSegで落ちたときにデータが残らない等の不具合が起きたためメソッドに分離
    public void saveStealthCnt()
    {
        //端末保存
        dataSave<int>("StealthCnt", this.StealthCnt);
        PlayerPrefs.Save();
    }

    private int _StealthCnt;
    /// <summary>
    /// The setter only changes memory; the value persists only after saveStealthCnt or
    /// setNowPosition.
    /// </summary>
    public int StealthCnt
    {
        get
        {
            return _StealthCnt;
        }

        set
        {
            _StealthCnt = value;
        }
    }

    /// <summary>
    /// Requires nowData to be loaded. Returns a new list, empty when no member has the job, so
    /// callers may change it freely.
    /// </summary>
    public List<CharacterModel> getCharacterList(GameDataModel.JOB_TYPE job)
    {
        List<CharacterModel> charaData = new List<CharacterModel>();
        foreach (CharacterModel p in nowData.members())
        {
            if (p.getTable().jobType == job)
            {
                charaData.Add(p);
            }
        }
        return charaData;
    }

    /// <summary>
    /// Returns the first member whose id matches, or null when none does.
    /// </summary>
    public CharacterModel getCharacter(int id)
    {
        foreach (CharacterModel p in nowData.members())
        {
            if (p.id == id)
            {
                return p;
            }
        }
        return null;
    }

    public void checkAchieveCharacters()
    {
        checkAchieveCharacter("YOUR_ACHIEVEMENT_ID_CHARACTERS_100", 100);
        checkAchieveCharacter("YOUR_ACHIEVEMENT_ID_CHARACTERS_80", 80);
        checkAchieveCharacter("YOUR_ACHIEVEMENT_ID_CHARACTERS_60", 60);
        checkAchieveCharacter("YOUR_ACHIEVEMENT_ID_CHARACTERS_40", 40);
        checkAchieveCharacter("YOUR_ACHIEVEMENT_ID_CHARACTERS_20", 20);
    }
    
    private void checkAchieveCharacter(string achieveId ,int count  )
    {

        Achievement ach = GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement(achieveId);
        // Skips achievements the platform does not return or that are already unlocked, so repeat
        // calls send nothing new.
        if (ach != null && !ach.IsUnlocked)
        {
            if (nowData.members().Count >= count)
            {
                // 100.0 percent unlocks the achievement in one report; the empty callback ignores
                // whether the report succeeded.
                GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achieveId, 100.0, (bool success) => { });
            }
        }

    }

    public void checkAchieveMonsters()
    {
        checkAchieveMonster("YOUR_ACHIEVEMENT_ID_MONSTERS_101", 101);
        checkAchieveMonster("YOUR_ACHIEVEMENT_ID_MONSTERS_80", 80);
        checkAchieveMonster("YOUR_ACHIEVEMENT_ID_MONSTERS_60", 60);
        checkAchieveMonster("YOUR_ACHIEVEMENT_ID_MONSTERS_40", 40);
        checkAchieveMonster("YOUR_ACHIEVEMENT_ID_MONSTERS_20", 20);
    }

    private void checkAchieveMonster(string achieveId, int count)
    {
        Achievement ach = GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement(achieveId);
        if (ach != null && !ach.IsUnlocked)
        {
            // Counts entries in nowData.CollectMonsters, unlike the character check, which counts
            // members().
            if (nowData.CollectMonsters.Count >= count)
            {
                GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achieveId, 100.0, (bool success) => { });
            }
        }
    }

    public void checkAchieveDungeons()
    {
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_H", DungeonDataModel.DUNGEON_CLASS.RANK_H);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_G", DungeonDataModel.DUNGEON_CLASS.RANK_G);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_F", DungeonDataModel.DUNGEON_CLASS.RANK_F);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_E", DungeonDataModel.DUNGEON_CLASS.RANK_E);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_D", DungeonDataModel.DUNGEON_CLASS.RANK_D);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_C", DungeonDataModel.DUNGEON_CLASS.RANK_C);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_B", DungeonDataModel.DUNGEON_CLASS.RANK_B);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_A", DungeonDataModel.DUNGEON_CLASS.RANK_A);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_AA", DungeonDataModel.DUNGEON_CLASS.RANK_AA);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_AAA", DungeonDataModel.DUNGEON_CLASS.RANK_AAA);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_S", DungeonDataModel.DUNGEON_CLASS.RANK_S);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_SS", DungeonDataModel.DUNGEON_CLASS.RANK_SS);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_SSS", DungeonDataModel.DUNGEON_CLASS.RANK_SSS);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_X", DungeonDataModel.DUNGEON_CLASS.RANK_X);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_XY", DungeonDataModel.DUNGEON_CLASS.RANK_XY);
        checkAchieveDungeon("YOUR_ACHIEVEMENT_ID_DUNGEON_XYZ", DungeonDataModel.DUNGEON_CLASS.RANK_XYZ);
    }

    private void checkAchieveDungeon(string achieveId, DungeonDataModel.DUNGEON_CLASS dClass)
    {

        // A rank counts as cleared only when NormalDungeonIndex is above the rank's integer value;
        // for example an index of 3 qualifies ranks whose value is 0, 1 or 2 and returns early for
        // the rest.
        if(GameManager.Instance.nowData.NormalDungeonIndex <= (int)(dClass) ){
            return;
        }
        
        Achievement ach = GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement(achieveId);
        if (ach != null && !ach.IsUnlocked)
        {
            GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achieveId, 100.0, (bool success) => { });
        }
    }

    public void checkAchieveMirrors()
    {

        // Each cleared flag is checked independently, so several mirror achievements can be
        // reported in one call.
        if (nowData.IsClearedRookie){
            checkAchieveMirror("YOUR_ACHIEVEMENT_ID_MIRROR_ROOKIE");
        }
        if (nowData.IsClearedBasic)
        {
            checkAchieveMirror("YOUR_ACHIEVEMENT_ID_MIRROR_BASIC");
        }
        if (nowData.IsClearedExpert)
        {
            checkAchieveMirror("YOUR_ACHIEVEMENT_ID_MIRROR_EXPERT");
        }
        if (nowData.IsClearedMaster)
        {
            checkAchieveMirror("YOUR_ACHIEVEMENT_ID_MIRROR_MASTER");
        }

    }

    private void checkAchieveMirror(string achieveId)
    {
        Achievement ach = GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement(achieveId);
        if (ach != null && !ach.IsUnlocked)
        {
            GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achieveId, 100.0, (bool success) => { });
        }
    }

    /// <summary>
    /// Runs action once after waitTime seconds of scaled game time; the coroutine stops if this
    /// GameManager is disabled or destroyed first, and then the action never runs.
    /// </summary>
    public void DelayAction(float waitTime, UnityAction action)
    {
        //コルーチンを呼び出す
        StartCoroutine(DelayMethod(waitTime, action));
    }

    //コルーチン
    private IEnumerator DelayMethod(float waitTime, UnityAction action)
    {
        yield return new WaitForSeconds(waitTime);
        action();
    }

    private IEnumerator LoadingIndicator()
    {
        // The Android small style is set before each start; the coroutine yields once and then
        // ends, leaving the indicator running until stopLoadingIndicator.
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
        Handheld.StartActivityIndicator();

        yield return new WaitForSeconds(0);
    }

    public void startLoadingIndicator()
    {
        StartCoroutine(LoadingIndicator());
    }

    public void stopLoadingIndicator()
    {
        Handheld.StopActivityIndicator();
    }
    

    /// <summary>
    /// 現在の周時刻を取得し、コールバックする
    /// </summary>
    /// <param name="OnGetUTCDateTime">コールバック</param>
    public void getUTCDateTime(UnityAction<DateTime?> OnGetUTCDateTime)
    {
        // A call made while an earlier request is still tracked does not start a new one: it
        // aborts or closes the leftovers and answers null at once, so the caller must ask again.
        if (dateTimeThread != null)
        {
            releaseThread();
            OnGetUTCDateTime(null);
            return;
        }
        if (udpClient != null)
        {
            udpClient.Close();
            udpClient = null;
            OnGetUTCDateTime(null);
            return;
        }

        udpClient = new UdpClient();
        // Three-second limits keep each send and receive attempt bounded, so all RETRY_CNT
        // attempts take at most about nine seconds of receive waiting.
        udpClient.Client.SendTimeout = 3000;
        udpClient.Client.ReceiveTimeout = 3000;
        //スレッドを生成する
        dateTimeThread = new Thread(new ThreadStart(RequestUTCDateTime));

        //スレッドを起動する
        dateTimeThread.Start();

        //リクエストの完了を待つ
        StartCoroutine(WaitForRequest(OnGetUTCDateTime));
    }

    //NTPから現在日時を取得する
    private void RequestUTCDateTime()
    {
        // Runs on the worker thread. The result is cleared first so that a run where every attempt
        // fails reports null.
        dateTimeTemp = null;
        for (int i = 0; i < RETRY_CNT; i++)
        {
            bool isContinue = false;
            try
            {

                //NTPメッセージを作成
                var ntpData = new byte[48];
                ntpData[0] = 0x0B; // LeapIndicator = 0 (no warning), VersionNum = 1, Mode = 3 (Client Mode)
                //NTPサーバに要求を送信

                udpClient.Send(ntpData, ntpData.Length, Environment.GetEnvironmentVariable("NTP_HOST") ?? "ntp.jst.mfeed.ad.jp", int.Parse(Environment.GetEnvironmentVariable("NTP_PORT") ?? "123"));

                //エンドポイントを作成
                IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 123);
                var response = udpClient.Receive(ref remoteEndPoint);

                // Offset 40 is where the 64-bit transmit timestamp starts in the 48-byte NTP
                // reply: 32 bits of whole seconds, then 32 bits of fraction.
                const byte serverReplyTime = 40;
                //NTPサーバの時刻
                DateTime dateTime = new DateTime(1900, 1, 1);

                // NTP sends big-endian bytes, so each 4-byte group is reversed before BitConverter
                // reads it as a little-endian value.
                double inetPart = BitConverter.ToUInt32(new byte[4] { response[serverReplyTime + 3], response[serverReplyTime + 2], response[serverReplyTime + 1], response[serverReplyTime + 0] }, 0);
                double fraction = BitConverter.ToUInt32(new byte[4] { response[serverReplyTime + 7], response[serverReplyTime + 6], response[serverReplyTime + 5], response[serverReplyTime + 4] }, 0);
                // The fraction divided by uint.MaxValue gives part of a second. For example,
                // seconds 1 and fraction 0x80000000 give about 1.5 seconds after 1900-01-01; the
                // result is UTC with an unspecified Kind.
                dateTimeTemp = dateTime.AddSeconds(inetPart + fraction / uint.MaxValue);
            }
            catch (System.Exception ex)
            {
                //失敗
                Debug.Log("getUTCDateTime:" + ex.ToString());
                isContinue = true;
            }
            // Only a failed attempt goes around again; the first success ends the loop.
            if (!isContinue)
            {
                break;
            }
        }

        //通信を廃棄
        UdpClient client = Interlocked.Exchange(ref udpClient, null);
        if (client != null)
        {
            client.Close();
        }
    }

    //時刻取得の完了を待つコルーチン
    private IEnumerator WaitForRequest(UnityAction<DateTime?> OnGetUTCDateTime)
    {
        //処理が完了するまで待つ
        while (udpClient != null)
        {
            // Checks once per frame on the main thread, so the callback always runs there and
            // never on the worker.
            yield return 0;
        }

        //コールバック
        if (OnGetUTCDateTime != null)
        {
            // Delivers null when every attempt failed.
            OnGetUTCDateTime(dateTimeTemp);
        }

        //スレッドを廃棄
        releaseThread();
    }

    //アプリの終了が押されたとき
    private void OnApplicationQuit()
    {
        releaseThread();
        // Closes a client still in use, which makes a blocked Receive on the worker throw instead
        // of keeping the thread alive after quit.
        UdpClient client = Interlocked.Exchange(ref udpClient, null);
        if (client != null)
        {
            client.Close();
        }
    }

    //スレッドを終了する
    private void releaseThread()
    {
        if (dateTimeThread != null)
        {
            // Stops the worker if it is still running and forgets it, so the next getUTCDateTime
            // call finds no thread.
            dateTimeThread.Abort();
            dateTimeThread = null;
        }
    }


    public ModalDialog createModalDialog(GameObject parentCanvas, GameObject rootObject, GameObject mainContents, String titleStr = null)
    {

        // Fetches a ModalPanel instance through PrefabManager and parents it to the given canvas.
        GameObject obj = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ModalPanel"), Vector3.zero, Quaternion.identity);

        //親を設定
        obj.transform.SetParent(parentCanvas.transform);

        RectTransform rt = (RectTransform)obj.transform;
        rt.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        rt.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        // A zero sizeDelta sizes the panel to exactly the area its anchors span on the canvas.
        rt.sizeDelta = new Vector2(0, 0);

        ModalDialog dlg = obj.GetComponent<ModalDialog>();

        RectTransform mainsRt = (RectTransform)mainContents.transform;
        mainsRt.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        mainsRt.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        // Centres the content so it sits at the top of the scroll view, whatever position it had
        // before.
        mainsRt.anchoredPosition = Vector2.zero;

         // Close handlers are cleared so the panel starts with none; callers such as
         // showConfirmDialog set closeBtnAction afterwards.
         dlg.closeBtnAction = null;
        //ボタンクリックにアクションを登録
        dlg.closeBtn.onClick.RemoveAllListeners();
        


        dlg.scrollRect.content = mainsRt;
        dlg.mainContentsPanel = mainContents;
        dlg.rootObject = rootObject;


        // A null title, the default, leaves the title text empty.
        dlg.titleText.text = titleStr;
        return dlg;
    }

    public void showConfirmImageDialog(GameObject parentCanvas, string message, string titleStr, string btn1Text, UnityAction btn1Action, string btn2Text, UnityAction btn2Action, string imagePath, UnityAction closedAction = null, UnityAction closBtnAction = null)
    {
        GameObject prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ConfirmImageDialogView"), Vector3.zero, Quaternion.identity);

        ConfirmDialogView confirmDialog = prefab.GetComponent<ConfirmDialogView>();

        // Resources.Load returns null for a path it cannot find, which leaves the image with no
        // sprite.
        confirmDialog.image.sprite = Resources.Load<Sprite>(imagePath);

        showConfirmDialog(confirmDialog, parentCanvas, message, titleStr, btn1Text, btn1Action, btn2Text, btn2Action, closedAction, closBtnAction);
    }

    public void showConfirmDialog(GameObject parentCanvas, string message, string titleStr, string btn1Text, UnityAction btn1Action, string btn2Text, UnityAction btn2Action, UnityAction closedAction = null , UnityAction closBtnAction = null)
    {

        GameObject prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ConfirmDialogView"), Vector3.zero, Quaternion.identity);

        ConfirmDialogView confirmDialog = prefab.GetComponent<ConfirmDialogView>();

        showConfirmDialog(confirmDialog, parentCanvas, message, titleStr, btn1Text, btn1Action, btn2Text, btn2Action, closedAction, closBtnAction);
    }

    private void showConfirmDialog(ConfirmDialogView confirmDialog , GameObject parentCanvas, string message, string titleStr, string btn1Text, UnityAction btn1Action, string btn2Text, UnityAction btn2Action, UnityAction closedAction = null, UnityAction closBtnAction = null)
    {
        confirmDialog.messageText.SetText(message);
       
        // A null or empty second label selects single-button mode, where btn1Text and btn1Action
        // go on the centred button and btn2Action is ignored.
        if (string.IsNullOrEmpty(btn2Text))
        {
            confirmDialog.leftBtn.gameObject.SetActive(false);
            confirmDialog.rightBtn.gameObject.SetActive(false);
            confirmDialog.singleBtn.gameObject.SetActive(true);
            
            // Listeners are removed before new ones are added, so a view used again does not fire
            // earlier handlers as well.
            confirmDialog.singleBtn.onClick.RemoveAllListeners();

            // A null action greys the button and adds no listener; the button can still be pressed
            // but does nothing.
            if (btn1Action == null)
            {
                confirmDialog.singleBtn.image.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            }
            else
            {
                confirmDialog.singleBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1f);
                confirmDialog.singleBtn.onClick.AddListener(btn1Action);
            }
            confirmDialog.singleBtnText.text = btn1Text;
            

        }
        else
        {
            confirmDialog.leftBtn.gameObject.SetActive(true);
            confirmDialog.rightBtn.gameObject.SetActive(true);
            confirmDialog.singleBtn.gameObject.SetActive(false);

            confirmDialog.leftBtn.onClick.RemoveAllListeners();
            confirmDialog.rightBtn.onClick.RemoveAllListeners();
            
            if (btn1Action == null)
            {
                confirmDialog.leftBtn.image.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            }
            else
            {
                confirmDialog.leftBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1f);
                confirmDialog.leftBtn.onClick.AddListener(btn1Action);
            }
            confirmDialog.leftBtnText.text = btn1Text;

            
            if (btn2Action == null)
            {
                confirmDialog.rightBtn.image.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            }
            else
            {
                confirmDialog.rightBtn.image.color = new Color(1.0f, 1.0f, 1.0f, 1f);
                confirmDialog.rightBtn.onClick.AddListener(btn2Action);
            }
            confirmDialog.rightBtnText.text = btn2Text;
            
        }

        
        // The content's root object is PrefabManager's GameObject, the same owner that later takes
        // the view back.
        ModalDialog dlg = createModalDialog(parentCanvas, PrefabManager.Instance.gameObject, confirmDialog.gameObject, titleStr);

        dlg.closeBtnAction = closBtnAction;

        Instance.showDialog(dlg, () => {

            // The confirm view is returned to PrefabManager before the caller's closedAction runs,
            // so that callback must not use the view.
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);

            if (closedAction != null)
            {
                closedAction();
            }
        });
    }

    public void showMessageDialog(GameObject parentCanvas, string message, string titleStr = null  ,UnityAction closedAction = null)
    {

        GameObject prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MessageDialogView"), Vector3.zero, Quaternion.identity);

        MessageDialogView messageDialog = prefab.GetComponent<MessageDialogView>();

        messageDialog.messageText.SetText(message);


        ModalDialog dlg = createModalDialog(parentCanvas, PrefabManager.Instance.gameObject, prefab, titleStr);

        showDialog(dlg, () =>
        {
            // The message view is released before closedAction runs, matching the confirm dialog's
            // order.
            PrefabManager.Instance.ReleaseGameObject(prefab);

            if (closedAction != null)
            {
                closedAction();
            }
        });
    }

    public void removeDialogList()
    {
        // Removes only the top entry and does not close it; on an empty list it does nothing.
        if (modalDialogList.Count > 0)
        {
            modalDialogList.RemoveAt(modalDialogList.Count - 1);
        }

    }

    
    public void showDialog(ModalDialog dialog, UnityAction closedAction = null)
    {
        // Pushed before show() runs, so the new dialog is the top of the stack that disShowDialog
        // acts on.
        modalDialogList.Add(dialog);

        dialog.closedAction = closedAction;

        dialog.show();
    }

    public void disShowDialog(UnityAction closedAction = null)
    {
        // Closes only the topmost dialog and leaves it in modalDialogList; taking it off the stack
        // needs removeDialogList. An empty list does nothing.
        if (modalDialogList.Count > 0)
        {
            if (closedAction != null)
            {
                modalDialogList[modalDialogList.Count - 1].disShow( closedAction);
            }
            else
            {
                modalDialogList[modalDialogList.Count - 1].disShow();
            }
        }
    }
    
}

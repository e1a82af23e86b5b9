/*
 * Runs the mirror hub screen. On start it refills every party member's hp and mp to their maxima
 * and saves each one, attaches the two button actions and initializes the member slots. Each frame
 * it moves the touch particle to a new tap and hides both speech balloons while any modal dialog
 * is open. The mirror button first checks that there is at least one member and a formed party,
 * then fetches UTC time over the network; if the stored refresh day is earlier than today, it
 * rebuilds four dungeons with rising random ranges. It then lists them in a modal dialog, and a
 * cell is selectable only when it is uncleared and within the party limit. The move button builds
 * a fixed four-entry destination list in which this scene's own entry has no action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MirrorScene : MonoBehaviour
{
    // UI
	public GameObject			canvas;
    public ParticleSystem touchEffect; // タッチ演出

    /// <summary>
    /// Shown or hidden together with mirrorBallon by activeBallon, which Update calls every frame.
    /// </summary>
    public GameObject moveBallon; // 移動吹き出しオブジェクト
    public GameObject mirrorBallon; // ダンジョン吹き出しオブジェクト

    public Button mirrorBtn;
    public Button moveBtn;

    /// <summary>
    /// Activated before the network date request and deactivated again on both the failure and the
    /// success path of its callback.
    /// </summary>
    public GameObject loadingLockBtn;

	// プレハブオブジェクト
	public BattleScene			battleScene;

    public FadeImage fadeCanvas;

	// リストメンバー管理用
	public List<BattleMember>	memberList;

    /// <summary>
    /// Checked by both button actions; showMoveList sets it at the start of its body and clears it
    /// before returning.
    /// </summary>
    private bool isBtnLock = false; // ボタン連打防止用

    void Start()
    {
        // 念の為最大値で回復
        foreach (CharacterModel targetCharacter in GameManager.Instance.nowData.members())
        {
            // Each member is written back through saveMember after the refill, so the saved data
            // also holds the full values.
            targetCharacter.hp = targetCharacter.maxHp;
            targetCharacter.mp = targetCharacter.maxMp;
            GameManager.Instance.nowData.saveMember(targetCharacter);
        }

        // ボタンイベントを登録
        mirrorBtn.onClick.AddListener(mirrorBtnAction);
        moveBtn.onClick.AddListener(moveBtnAction);

        // リスト初期化
        for(var index = 0; index < memberList.Count; index++)
        {
            // Each slot gets its own index together with the same canvas and the whole shared
            // list.
            memberList[index].init(index, canvas, memberList);
        }
    }

	void Update()
	{
        // タッチを感知
        if (Input.GetMouseButtonDown(0))
        {
            // 一度タッチしてからタッチエフェクトを再生
            touchEffect.Clear();
            // The z value 5 is the distance in front of Camera.main at which the screen tap point
            // is placed in world space.
            touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5f));
            touchEffect.Play();
        }

        // Because this runs every frame, the balloons hide as soon as any modal dialog is listed
        // and reappear once the list is empty again.
        if (GameManager.Instance.modalDialogList.Count > 0)
        {
            activeBallon(false);
        }
        else
        {
            activeBallon();
        }
    }

    /// <summary>
    /// 封魔の鏡ボタンのアクションイベント
    /// </summary>
    private void mirrorBtnAction()
    {
        if (this.isBtnLock)
        {
            return;
        }

        // The sound plays before the checks, so a rejected tap still gives audio feedback.
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // The member check comes before the party check, and each failed check shows its message
        // and returns, so showBattleList runs only when both lists are non-empty.
        if (GameManager.Instance.nowData.members().Count <= 0)
        {
            // 契約済み傭兵がいない場合
            GameManager.Instance.showMessageDialog(this.canvas, LocalizeManager.Instance.Get("契約済みの傭兵がいません。\n\nギルドで新しい傭兵と\n契約してきましょう。"));
            return;
        }

        if (GameManager.Instance.nowData.PartyList.Count <= 0)
        {
            // 編成最大数が1名未満の場合
            GameManager.Instance.showMessageDialog(this.canvas, LocalizeManager.Instance.Get("パーティが未編成です。\n\n画面上部のアイコンから\nメンバーをセットしてください。"));
            return;
        }

        showBattleList();
    }

    /// <summary>
    /// 封魔の鏡選択単語帳の表示
    /// </summary>
    private void showBattleList()
    {
        // This must be undone in both branches of the callback below, or the lock object would
        // stay active after the request finishes.
        this.loadingLockBtn.gameObject.SetActive(true);

        // 通信前処理が終わるのを待たずに表示
        GameManager.Instance.startLoadingIndicator();

        GameManager.Instance.getUTCDateTime((DateTime? dateTime) => {

            // A null value is the only failure signal from getUTCDateTime; this path removes the
            // indicator and the lock and shows no list.
            if (dateTime == null)
            {
                // インターネットサーバから日時を取得できなかった場合
                GameManager.Instance.showMessageDialog(this.canvas, LocalizeManager.Instance.Get("インターネットへの接続に\n失敗しました。"));
                GameManager.Instance.stopLoadingIndicator();
                this.loadingLockBtn.gameObject.SetActive(false);
                return;
            }

            // Date truncates to midnight, so the check below compares whole days. For example, a
            // refresh stored at 23:59 and a network time of 00:01 the next day regenerates the
            // list, while a later hour on the same day does not.
            DateTime netTime = ((DateTime)dateTime).Date;

            if (GameManager.Instance.nowData.DungeonRefreshDate.Date < netTime)
            {
                // ダンジョン情報更新
                GameManager.Instance.nowData.DungeonRefreshDate = (DateTime)dateTime;

                List<DungeonDataModel> list = new List<DungeonDataModel>();
                // The integer Random.Range excludes its maximum, so the second arguments fall in
                // 1–19, 20–49, 50–79 and 80–100.
                list.Add(new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.ROOKIE, UnityEngine.Random.Range(1, 20)));
                list.Add(new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.BASIC, UnityEngine.Random.Range(20, 50)));
                list.Add(new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.EXPERT, UnityEngine.Random.Range(50, 80)));
                list.Add(new DungeonDataModel(DungeonDataModel.DUNGEON_CLASS.MASTER, UnityEngine.Random.Range(80, 101)));
                GameManager.Instance.nowData.MirrorDungeonList = list;
            }

            GameObject objectListDialog = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ListDialog"), Vector3.zero, Quaternion.identity);
            ListDialog listDialog = objectListDialog.GetComponent<ListDialog>();

            listDialog.clearListDialog();
            // buttonY is both the offset of the next cell and, after the loop, the dialog height.
            // For example, four cells 120 high are placed at 0, 120, 240 and 360, and the total is
            // 480.
            float buttonY = 0;
            for (int index = 0; index < GameManager.Instance.nowData.MirrorDungeonList.Count; index++)
            {
                DungeonDataModel tmpDungeon = GameManager.Instance.nowData.MirrorDungeonList[index];
                string detailText = string.Empty;

                string limitText = string.Empty;
                if (GameManager.Instance.isJapanese())
                {
                    // A limit at or above GameManager.PARTY_MAX is shown as unlimited rather than
                    // as a member count.
                    if(tmpDungeon.mirrorLimit >= GameManager.PARTY_MAX)
                    {
                        limitText = "制限なし";
                    }
                    else
                    { 
                        limitText = tmpDungeon.mirrorLimit + "人まで";
                    }

                    detailText = "  推奨Lv：" + tmpDungeon.startMonsterLevel + "↑\n  PT制限：" + limitText + "\n  討伐報酬：チケット" + tmpDungeon.clearMirrorReward() + "枚";
                }
                else
                {
                    if (tmpDungeon.mirrorLimit >= GameManager.PARTY_MAX)
                    {
                        limitText = "No Limit";
                    }
                    else
                    {
                        limitText = tmpDungeon.mirrorLimit + " Members";
                    }

                    detailText = "      Lv：" + tmpDungeon.startMonsterLevel + "↑\nPT Limit：" + limitText + "\n  Reward：" + tmpDungeon.clearMirrorReward() + " tickets";
                }
                ImageTextButtonListCell imageTextButtonListCell = listDialog.addImageTextButtonListCell(buttonY);
                // Being cleared takes precedence over exceeding the limit. Only the final branch
                // passes a tap action; the other two pass null and show a status label instead.
                if (tmpDungeon.IsCleared)
                {
                    // The image path uses index + 1, so the four entries use mirror_1 to mirror_4.
                    imageTextButtonListCell.initCellParameter(index, tmpDungeon.getClassName(), detailText, LocalizeManager.Instance.Get("本日分討伐済"), "2DFantasyArt/item/mirror_" + (index + 1), null);
                }
                else if(GameManager.Instance.nowData.PartyList.Count > tmpDungeon.mirrorLimit)
                {
                    // 制限人数を超えるなら
                    imageTextButtonListCell.initCellParameter(index, tmpDungeon.getClassName(), detailText, LocalizeManager.Instance.Get("人数超過"), "2DFantasyArt/item/mirror_" + (index + 1), null);
                }
                else
                {
                    // The party count must be strictly greater than mirrorLimit to block a
                    // dungeon, so a party exactly at the limit may enter.
                    imageTextButtonListCell.initCellParameter(index, tmpDungeon.getClassName(), detailText, string.Empty, "2DFantasyArt/item/mirror_" + (index + 1), (ImageTextButtonListCell _cell) => {
                        GameManager.Instance.disShowDialog(() => {
                            // The dungeon is looked up again at tap time by the cell id, which is
                            // the loop index passed to initCellParameter above.
                            DungeonDataModel nowMirrorDungeon = GameManager.Instance.nowData.MirrorDungeonList[_cell.id];
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-statusup2");
                            GameManager.Instance.NowDungeon = nowMirrorDungeon;
                            SceneManager.Instance.transfer(this.canvas, "DungeonScene");
                        });
                    });
                }
                buttonY += imageTextButtonListCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
            }
            RectTransform listDialogSize = objectListDialog.transform.GetComponent<RectTransform>();
            // The height becomes the sum of the cell heights; the z component is dropped when the
            // value is converted to the Vector2 sizeDelta.
            listDialogSize.sizeDelta = new Vector3(listDialogSize.sizeDelta.x, buttonY, 0 /* Z軸 */);

            // The title puts the network date, formatted as yyyy/MM/dd followed by "：", in front
            // of the localized name.
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, PrefabManager.Instance.gameObject, objectListDialog, netTime.ToString("yyyy/MM/dd：") + LocalizeManager.Instance.Get("封魔の鏡")));

            // The indicator and the lock are released only after the dialog has been handed to
            // showDialog.
            GameManager.Instance.stopLoadingIndicator();
            this.loadingLockBtn.gameObject.SetActive(false);

        });

    }

    /// <summary>
    /// 移動リストボタンのアクションイベント
    /// </summary>
    private void moveBtnAction()
    {
        // The same lock is checked again inside showMoveList.
        if (this.isBtnLock)
        {
            return;
        }

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        showMoveList();
    }

    /// <summary>
    /// 移動リストの表示
    /// </summary>
    private void showMoveList()
    {
        if (this.isBtnLock)
        {
            return;
        }

        // ボタンロック
        this.isBtnLock = true;

        GameObject objectListDialog = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ListDialog"), Vector3.zero, Quaternion.identity);
        ListDialog listDialog = objectListDialog.GetComponent<ListDialog>();

        listDialog.clearListDialog();
        float buttonY = 0;
        ImageTextButtonListCell imageTextButtonListCell = listDialog.addImageTextButtonListCell(buttonY);
        // All four destination cells use id 0, because each one has its own action and none reads
        // _cell.id.
        imageTextButtonListCell.initCellParameter(0, LocalizeManager.Instance.Get("自宅"), "2DFantasyArt/background/background_14_icon", (ImageTextButtonListCell _cell) => {
            SceneManager.Instance.transfer(this.canvas, "OfficeScene", "2DFantasyArt/background/background_14");
        });
        buttonY += imageTextButtonListCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        imageTextButtonListCell = listDialog.addImageTextButtonListCell(buttonY);
        imageTextButtonListCell.initCellParameter(0, LocalizeManager.Instance.Get("ギルド"), "2DFantasyArt/background/background_33_icon", (ImageTextButtonListCell _cell) => {
            SceneManager.Instance.transfer(this.canvas, "GuildScene", "2DFantasyArt/background/background_33");
        });
        buttonY += imageTextButtonListCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        imageTextButtonListCell = listDialog.addImageTextButtonListCell(buttonY);
        imageTextButtonListCell.initCellParameter(0, LocalizeManager.Instance.Get("地を穿つ穴"), "2DFantasyArt/background/background_3_icon", (ImageTextButtonListCell _cell) => {
            SceneManager.Instance.transfer(this.canvas, "NormalDungeonScene", "2DFantasyArt/background/background_3");
        });
        buttonY += imageTextButtonListCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        imageTextButtonListCell = listDialog.addImageTextButtonListCell(buttonY);
        // This is the scene already shown, so its entry gets a null action.
        imageTextButtonListCell.initCellParameter(0, LocalizeManager.Instance.Get("封魔の鏡"), "2DFantasyArt/background/background_71_icon", null);
        buttonY += imageTextButtonListCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        // サイズを再取得
        RectTransform listDialogSize = objectListDialog.transform.GetComponent<RectTransform>();
        listDialogSize.sizeDelta = new Vector3(listDialogSize.sizeDelta.x, buttonY, 0 /* Z軸 */);

        // The second argument to showDialog is a callback that destroys the list dialog object.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, objectListDialog, LocalizeManager.Instance.Get("移動メニュー")), () => {
            Destroy(objectListDialog);
        });

        // ボタンロック解除
        this.isBtnLock = false;
    }

    /// <summary>
    /// Defaults to true; Update passes false while any modal dialog is open.
    /// </summary>
    private void activeBallon(bool active = true)
    {
        this.moveBallon.SetActive(active);
        this.mirrorBallon.SetActive(active);
    }
}

/*
 * Runs the hole hub screen, with the same start-up refill, button wiring, member slot setup, touch
 * effect and per-frame balloon hiding as the mirror hub. The dungeon button checks for at least
 * one member and a formed party, then lists difficulty classes from 0 up to NormalDungeonIndex,
 * capped at RANK_XYZ, with no network step. Choosing a class builds a new dungeon model, resets
 * the floor to 1 and the stealth count to 0, saves that count, and moves to the dungeon scene. The
 * move button shows the same four destinations, and here the hole entry has no action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 地を穿つ穴のシーン処理
/// </summary>
public class NormalDungeonScene : MonoBehaviour
{
    // UI
    public GameObject canvas;
    public ParticleSystem touchEffect; // タッチ演出

    public GameObject moveBallon; // 移動吹き出しオブジェクト
    /// <summary>
    /// Shown or hidden together with moveBallon by activeBallon every frame.
    /// </summary>
    public GameObject dungeonBallon; // ダンジョン吹き出しオブジェクト

    public Button dungeonBtn;
    public Button moveBtn;

    // リストメンバー管理用
    public List<BattleMember> memberList;

    /// <summary>
    /// Shared by showDungeonList and showMoveList, and each of them clears it again before
    /// returning.
    /// </summary>
    private bool isBtnLock = false; // ボタン連打防止用

    void Start()
    {
        // 念の為最大値で回復
        foreach (CharacterModel targetCharacter in GameManager.Instance.nowData.members())
        {
            // The refill is saved through saveMember for each member.
            targetCharacter.hp = targetCharacter.maxHp;
            targetCharacter.mp = targetCharacter.maxMp;
            GameManager.Instance.nowData.saveMember(targetCharacter);
        }

        // ボタンイベントを登録
        dungeonBtn.onClick.AddListener(dungeonBtnAction);
        moveBtn.onClick.AddListener(moveBtnAction);

        // リスト初期化
        for (var index = 0; index < memberList.Count; index++)
        {
            // Each slot gets its index along with the same canvas and the whole shared list.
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
            // Places the effect 5 units in front of Camera.main at the tap's screen position.
            touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5f));
            touchEffect.Play();
        }

        // Re-evaluated every frame, so the balloons stay hidden for as long as any modal dialog is
        // listed.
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
    /// 迷宮ボタンのアクションイベント
    /// </summary>
    private void dungeonBtnAction()
    {
        if (this.isBtnLock)
        {
            return;
        }

        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // The member check runs before the party check; either failure shows a message and returns
        // without opening the list.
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

        showDungeonList();
    }

    /// <summary>
    /// 迷宮選択単語帳の表示
    /// </summary>
    private void showDungeonList()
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
        // The loop runs NormalDungeonIndex + 1 times, so an index of 2 lists classes 0, 1 and 2.
        for (int index = 0; index < GameManager.Instance.nowData.NormalDungeonIndex + 1; index++)
        {
            // Stops once the index passes the numeric value of RANK_XYZ, so no cast below goes
            // past that class.
            if (index > (int)DungeonDataModel.DUNGEON_CLASS.RANK_XYZ)
            {
                break;
            }
            // This model is used only for the cell text and icon; a fresh one is built from the
            // cell id when the cell is tapped.
            DungeonDataModel dungeonDataModel = new DungeonDataModel((DungeonDataModel.DUNGEON_CLASS)index);
            ImageTextButtonListCell imageTextButtonListCell = listDialog.addImageTextButtonListCell(buttonY);
            // The cell id is the class index, and the right-hand label is maxFloor followed by
            // "F".
            imageTextButtonListCell.initCellParameter(index, dungeonDataModel.getCircleName(), dungeonDataModel.getClassName(), dungeonDataModel.maxFloor + "F", dungeonDataModel.dungeonIcon(),(ImageTextButtonListCell _cell) => {
                GameManager.Instance.disShowDialog(() => {
                    GameManager.Instance.NowDungeon = new DungeonDataModel((DungeonDataModel.DUNGEON_CLASS)_cell.id);
                    // The floor and stealth count are reset and the count is saved before transfer
                    // runs, so the dungeon scene starts from these values.
                    GameManager.Instance.NowDungeon.NowFloor = 1; // 現在の階数を初期化
                    GameManager.Instance.StealthCnt = 0; // 初めのルームは必ずステルスしないので改めてカウントを0に
                    GameManager.Instance.saveStealthCnt();
                    SceneManager.Instance.transfer(canvas, "DungeonScene");
                });
            });
            // Adds each cell's height, so the next cell is placed below it and the final total
            // sizes the dialog.
            buttonY += imageTextButtonListCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        RectTransform listDialogSize = objectListDialog.transform.GetComponent<RectTransform>();
        // The dialog height is set to the summed cell heights; z is dropped in the Vector2
        // conversion.
        listDialogSize.sizeDelta = new Vector3(listDialogSize.sizeDelta.x, buttonY, 0 /* Z軸 */);

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, PrefabManager.Instance.gameObject, objectListDialog, LocalizeManager.Instance.Get("難易度選択")));

        // ボタンロック解除
        this.isBtnLock = false;
    }

    /// <summary>
    /// 移動リストボタンのアクションイベント
    /// </summary>
    private void moveBtnAction()
    {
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
        // This is the current scene, so its cell gets a null action.
        imageTextButtonListCell.initCellParameter(0, LocalizeManager.Instance.Get("地を穿つ穴"), "2DFantasyArt/background/background_3_icon", null);
        buttonY += imageTextButtonListCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        imageTextButtonListCell = listDialog.addImageTextButtonListCell(buttonY);
        imageTextButtonListCell.initCellParameter(0, LocalizeManager.Instance.Get("封魔の鏡"), "2DFantasyArt/background/background_71_icon", (ImageTextButtonListCell _cell) => {
            // Passes the matching background path along with the scene name, as the other
            // destinations do.
            SceneManager.Instance.transfer(this.canvas, "MirrorScene", "2DFantasyArt/background/background_71");
        });
        buttonY += imageTextButtonListCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        // サイズを再取得
        RectTransform listDialogSize = objectListDialog.transform.GetComponent<RectTransform>();
        listDialogSize.sizeDelta = new Vector3(listDialogSize.sizeDelta.x, buttonY, 0 /* Z軸 */);

        // The callback given to showDialog destroys the list dialog object.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, objectListDialog, LocalizeManager.Instance.Get("移動メニュー")), () => {
            Destroy(objectListDialog);
        });

        // ボタンロック解除
        this.isBtnLock = false;
    }

    /// <summary>
    /// Called with false from Update while a modal is open, and with the default true otherwise.
    /// </summary>
    private void activeBallon(bool active = true)
    {
        this.moveBallon.SetActive(active);
        this.dungeonBallon.SetActive(active);
    }
}

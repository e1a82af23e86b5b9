/*
 * Drives the dungeon exploration view and its hand-off to the battle view. Start picks one of
 * three entries from the shared NowDungeon: mirror dungeons go straight to a boss battle, a
 * dungeon with a pending MonsterList rebuilds the map and resumes that battle, and any other
 * dungeon generates the floor map if needed and starts exploring behind a fading black screen.
 * Update runs the touch effect, that black-screen fade, the overlay fade into transferBattle, and
 * the stealth counter. The direction triggers swap between press and release handlers, and floor
 * changes reload this scene through SceneManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DungeonScene : MonoBehaviour {

	public GameObject canvas;
	public ParticleSystem touchEffect;
	public Image blackScreen;
	public DgGenerator generator;
	public PlayCharacter player;
	public BattleScene battleScene;
	public FadeImage fadeCanvas;
	/// <summary>
	/// Four direction triggers for movement; AddEvent keeps each at exactly one entry at a time.
	/// </summary>
	public EventTrigger LU,RU,RD,LD;
	public List<BattleMember> memberList;
	public MapManager mapManager;

	/// <summary>
	/// Overlay fade state read by Update: 1 fades in and then enters battle, 2 fades out, and 0 is
	/// idle.
	/// </summary>
	public int fade;

	public Text dungeonTxt;
	public Text floorTxt;
	public Text cpTxt;

	public Image encountStone;
	public GameObject stealthIcon;
	public Text stealthTxt;

	/// <summary>
	/// Set when a floor change starts, so direction input is ignored during the reload.
	/// </summary>
	public bool isTransfering;
	void Start () {
		encountStone.color = new Color (0, 1, 1, 1);
		if (GameManager.Instance.NowDungeon.dType == DungeonDataModel.DUNGEON_TYPE.MIRROR) {
			SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/magic-statusup2");
			if (GameManager.Instance.NowDungeon.MonsterList != null) {
				transferBattle ();
			} else {
				// With no queued monsters, a boss encounter is created and the dungeon is saved
				// before the battle starts.
				GameManager.Instance.NowDungeon.EncountBoss(this);
				GameManager.Instance.nowData.saveMirror(GameManager.Instance.NowDungeon);
				transferBattle ();
			}
			gameObject.SetActive (false);
		} else {
			if (GameManager.Instance.NowDungeon.MonsterList != null) {
				initDungeonMap ();
				transferBattle ();
			}
			else {
				SoundManager.Instance.fadeStartBGM ("sound/ontama/kokowakunante");
				// A missing token list means a new floor: a map is generated from the floor
				// transition state, which is then reset to NONE.
				if (GameManager.Instance.NowDungeon.MapTokenModelList == null) {
					GameManager.Instance.NowDungeon.MapTokenModelList = generator.generate (GameManager.Instance.NowDungeon.FloorTransState);
					GameManager.Instance.NowDungeon.FloorTransState = DungeonDataModel.FLOOR_TRANS_STATE.NONE;
				}
				initDungeonMap ();
				for (int i = 0; i < memberList.Count; i++) {
					memberList [i].init (i, canvas, memberList, true, null);
				}
				refreshDungeonText ();
				refreshStealthCnt ();

				// Update only fades the black screen while its alpha is below 1, so if it starts
				// fully opaque this delayed 0.05 step brings it under 1 for Update to continue.
				blackScreen.gameObject.SetActive (true);
				GameManager.Instance.DelayAction (.03f, () => {
					blackScreen.color = new Color (0, 0, 0, blackScreen.color.a - 0.05f);
				});
			}
		}
		initEvent ();
	}

	/// <summary>
	/// Hides the dungeon UI, stops any held move direction, clears the black screen and
	/// re-registers press handlers so no release handler stays pending, then starts the battle and
	/// has it fade the overlay out.
	/// </summary>
	private void transferBattle(){
		canvas.gameObject.SetActive (false);
		player.touchingMoveDirectionBtn = PlayCharacter.MOVE_DIRECTION.NONE;
		blackScreen.gameObject.SetActive (false);
		blackScreen.color = new Color (0, 0, 0, 0);
		initEvent ();
		battleScene.gameObject.SetActive (true);
		battleScene.init ();
		battleScene.fade = 2;
		fade = 0;
	}

	public void initDungeonMap(){
		mapManager.initMapManager (GameManager.Instance.NowDungeon);
		// loadNowDirection runs first so NowDirection holds the saved facing before the player is
		// placed.
		GameManager.Instance.loadNowDirection ();
		player.initPlayCharacter (this, mapManager, GameManager.Instance.NowX(),GameManager.Instance.NowY(),GameManager.Instance.NowDirection);
	}

	public void lessStealthCnt(){
		GameManager.Instance.StealthCnt--;
		refreshStealthCnt ();
	}

	private void refreshStealthCnt(){
		if (GameManager.Instance.StealthCnt > 0) {
			stealthIcon.SetActive (true);
			stealthTxt.text = GameManager.Instance.StealthCnt.ToString ();
		} else {
			stealthIcon.SetActive (false);
		}
	}

	public void refreshDungeonText(){
		DungeonDataModel d = GameManager.Instance.NowDungeon;
		dungeonTxt.text = d.getCircleName() + "【" + d.getClassName() + "】";
		floorTxt.text = LocalizeManager.Instance.Get("現階層：地下") + d.NowFloor + "/" + d.maxFloor + "F";
		cpTxt.text = "(CP)：" + d.GetCp;
	}

	/// <summary>
	/// Replaces all of the trigger's entries with a single one for the given event, which passes
	/// the trigger itself to act.
	/// </summary>
	private void AddEvent(EventTrigger trig ,EventTriggerType type, UnityAction<EventTrigger> act){
		EventTrigger.Entry e = new EventTrigger.Entry ();
		e.eventID = type;
		e.callback.AddListener ((eventData) => {
			act (trig);
		});
		trig.triggers.Clear ();
		trig.triggers.Add (e);
	}

	void Update () {
		if (Input.GetMouseButtonDown (0)) {
			touchEffect.Clear ();
			touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 5f));
			touchEffect.Play ();
		}

		// While the black screen fades at 0.05 per frame (20 frames from full), the rest of Update
		// waits, so no battle fade or stealth refresh runs then.
		if (blackScreen.gameObject.activeSelf && blackScreen.color.a < 1) {
			//フェードイン処理
			if (blackScreen.color.a > 0) {
				blackScreen.color = new Color (0, 0, 0, blackScreen.color.a - 0.05f);
			} else {
				blackScreen.gameObject.SetActive (false);
			}
			return;
		}

		switch (fade) {
		case 1:
			if (fadeCanvas.Range >= 1) {
				transferBattle ();
			} else {
				fadeCanvas.Range += 0.1f;
			}
			break;
		case 2:
			if (fadeCanvas.Range <= 0) {
				fade = 0;
			} else {
				fadeCanvas.Range -= 0.1f;
			}
			break;
		}

		// Refreshes the stealth display only during exploration, and only when the icon is hidden
		// or its number differs; a count that falls to zero is hidden through lessStealthCnt
		// instead.
		if (!battleScene.gameObject.activeSelf && GameManager.Instance.NowDungeon != null && GameManager.Instance.StealthCnt > 0) {
			if (!stealthIcon.activeSelf || int.Parse (stealthTxt.text) != GameManager.Instance.StealthCnt) {
				refreshStealthCnt ();
			}
		}
	}

	public void initEvent(){
		AddEvent (LU, EventTriggerType.PointerDown, OnPointerDown);
		AddEvent (RU, EventTriggerType.PointerDown, OnPointerDown);
		AddEvent (RD, EventTriggerType.PointerDown, OnPointerDown);
		AddEvent (LD, EventTriggerType.PointerDown, OnPointerDown);
	}

	/// <summary>
	/// A press sets the move direction and swaps the trigger to wait for release; the release
	/// handler clears it and swaps back.
	/// </summary>
	private void OnPointerDown(EventTrigger trig){
		if (isTransfering)
			return;
		if (trig == LU) {
			player.touchingMoveDirectionBtn = PlayCharacter.MOVE_DIRECTION.LEFT_U;
		} else if (trig == RU) {
			player.touchingMoveDirectionBtn = PlayCharacter.MOVE_DIRECTION.RIGHT_U;
		} else if (trig == RD) {
			player.touchingMoveDirectionBtn = PlayCharacter.MOVE_DIRECTION.RIGHT_D;
		} else if (trig == LD) {
			player.touchingMoveDirectionBtn = PlayCharacter.MOVE_DIRECTION.LEFT_D;
		}
		AddEvent (trig, EventTriggerType.PointerUp, OnPointerUp);
	}

	private void OnPointerUp(EventTrigger trig){
		if (isTransfering)
			return;
		player.touchingMoveDirectionBtn = PlayCharacter.MOVE_DIRECTION.NONE;
		AddEvent (trig, EventTriggerType.PointerDown, OnPointerDown);
	}

	public void transferNextFloor(){
		isTransfering = true;
		// Clearing the token list makes Start generate a fresh map for the new floor.
		GameManager.Instance.NowDungeon.NowFloor++;
		GameManager.Instance.NowDungeon.MapTokenModelList = null;
		SceneManager.Instance.transfer (canvas, "DungeonScene");
	}

	/// <summary>
	/// Going above the first floor leaves the dungeon and banks its gathered cp into the player's
	/// total; otherwise the map is cleared so the reloaded scene generates a new one.
	/// </summary>
	public void transferPreFloor(){
		isTransfering = true;
		GameManager.Instance.NowDungeon.NowFloor--;
		if (GameManager.Instance.NowDungeon.NowFloor > 0) {
			GameManager.Instance.NowDungeon.MapTokenModelList = null;
			SceneManager.Instance.transfer (canvas, "DungeonScene");
		} else {
			GameManager.Instance.nowData.Cp += GameManager.Instance.NowDungeon.GetCp;
			GameManager.Instance.NowDungeon = null;
			SceneManager.Instance.transfer (canvas, "OfficeScene", "2DFantasyArt/background/background_14");
		}
	}
}

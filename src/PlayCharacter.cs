/*
 * Moves the player token one diagonal tile at a time across a dungeon grid and opens the dialogs
 * for special tiles. Update calls MoveUpdate each frame: when idle it calls Move with the held
 * direction, and otherwise it slides the token toward the target tile. Move either turns the
 * character or starts a step, and it may store a transferAction for stairs or an encounter. That
 * action runs on the first Move call after the step lands. The showingDialog flag blocks steps
 * while the crystal, boss or party-change dialogs are open; those dialogs chain into each other
 * through their close callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Makes Unity add an Animator, so the lazy GetComponent in cAnimator finds one.
/// </summary>
[RequireComponent(typeof(Animator))]
public class PlayCharacter : MonoBehaviour
{
	public List<Renderer> collisionRendererList = new List<Renderer>();
	public GameObject mainCamera;
	/// <summary>
	/// Duration of one tile step in seconds, used to turn a tile offset into a velocity.
	/// </summary>
	private const float MOVE_SEC = 0.25f;

	Transform _cTransform;
	/// <summary>
	/// Caches the transform on first access and reuses it on later calls.
	/// </summary>
	public Transform cTransform
	{
		get
		{
			if (_cTransform == null) _cTransform = this.transform;
			return _cTransform;
		}
	}

	Animator _cAnimator;
	public Animator cAnimator
	{
		get
		{
			if (_cAnimator == null) _cAnimator = this.GetComponent<Animator>();
			return _cAnimator;
		}
	}

	/// <summary>
	/// Direction the character has committed to. During a turn it lags behind the animator's
	/// move_dir until the delayed callback in Move updates it.
	/// </summary>
	public MOVE_DIRECTION nowDirection;
	public MapToken nowMapToken;
	public MapManager mapManager;
	/// <summary>
	/// Held input, read each frame by MoveUpdate while the character is idle; NONE means no button
	/// is held.
	/// </summary>
	public MOVE_DIRECTION touchingMoveDirectionBtn = MOVE_DIRECTION.NONE;

	/// <summary>
	/// Velocity in units per second despite its name, because MoveUpdate multiplies it by
	/// Time.deltaTime.
	/// </summary>
	private Vector2 moveDeltaPerFrame = Vector2.zero;
	/// <summary>
	/// Offset still to travel in the current step. Any non-zero value makes Move return early, so a
	/// new step cannot start mid-step.
	/// </summary>
	private Vector2 moveRest = Vector2.zero;
	private bool canMove = true;
	DungeonScene scene;
	/// <summary>
	/// Places the token on tile (x, y) and clears any pending transferAction, so movement is
	/// unblocked after a floor change.
	/// </summary>
	public void initPlayCharacter(DungeonScene scene, MapManager mapManager, int x, int y, MOVE_DIRECTION direction)
	{
		this.scene = scene;
		this.mapManager = mapManager;
		nowMapToken = mapManager.getMapToken(x, y);
		nowDirection = direction;
		transferAction = null;

		// Init position
		Vector3 pos = nowMapToken.transform.localPosition;
		// Offset from the tile centre so the sprite sits visually on the tile.
		this.gameObject.transform.localPosition =
			new Vector3(pos.x + 0.05f, pos.y - 0.2f, 0.0f);
		// Loads the controller named by the save data and assigns an instantiated copy to the
		// animator, then sets the starting facing.
		cAnimator.runtimeAnimatorController =
			(RuntimeAnimatorController)Instantiate(Resources.Load(GameManager.Instance.nowData.playerAnime()));
		cAnimator.SetInteger("move_dir", (int)direction);
	}

	void Start()
	{
	}

	/// <summary>
	/// The camera is moved after MoveUpdate, so it follows the position reached in this frame.
	/// </summary>
	void Update()
	{
		// 移動
		MoveUpdate();

		// カメラ位置移動
		mainCamera.transform.position =
			new Vector3(this.cTransform.position.x, this.cTransform.position.y,
				mainCamera.transform.position.z);
	}

	/// <summary>
	/// True while a tile dialog is open; Move refuses steps onto new tiles until a close or confirm
	/// callback resets it.
	/// </summary>
	private bool showingDialog = false;
	/// <summary>
	/// Null means nothing is pending. Once invoked, it is replaced by an empty delegate, so every
	/// later Move call returns early until initPlayCharacter sets it back to null.
	/// </summary>
	private UnityAction transferAction = null;
	/// <summary>
	/// Steps taken since the last encounter; passed to EncountMonster and used to tint the
	/// encounter stone.
	/// </summary>
	private int moveCnt = 0;

	private void MoveUpdate()
	{
		if(scene == null) return;

		// An idle character with no scene transfer may start a step. Otherwise the else branch
		// advances the step in progress.
		if (canMove && !scene.isTransfering)
		{
			Move(touchingMoveDirectionBtn);
		}
		else
		{
			float x = moveDeltaPerFrame.x * Time.deltaTime;
			float y = moveDeltaPerFrame.y * Time.deltaTime;

			// The step ends when this frame's delta would reach or overshoot the remainder on
			// either axis. Example: rest x 0.02 against a frame delta of 0.032 (speed 2, dt 0.016)
			// triggers the snap.
			if (Mathf.Abs(moveRest.x) <= Mathf.Abs(x)
				|| Mathf.Abs(moveRest.y) <= Mathf.Abs(y)
				|| Mathf.Approximately(Mathf.Abs(moveRest.x), Mathf.Abs(x))
				|| Mathf.Approximately(Mathf.Abs(moveRest.y), Mathf.Abs(y)))
			{
				// Moving by the exact remainder lands the token on the tile offset without
				// accumulated drift.
				x = moveRest.x;
				y = moveRest.y;

				moveRest = Vector2.zero;
				moveDeltaPerFrame = Vector2.zero;
				canMove = true;

				// 移動できた時にモンスターとエンカウントする
				if (transferAction == null && GameManager.Instance.StealthCnt <= 0)
				{
					moveCnt++;
					if (GameManager.Instance.NowDungeon.EncountMonster(scene, moveCnt))
					{
						// Full white marks an encounter. Without one, the red channel grows by
						// 0.05 per step, e.g. 0.2 after 4 steps, reaching 1.0 at 20.
						scene.encountStone.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

						moveCnt = 0;
						// Deferred to the next Move call, so the encounter fade starts only after
						// the character has landed.
						transferAction = delegate ()
						{
							SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-statusup2");
							scene.fade = 1;
						}
						;
					}
					else
					{
						scene.encountStone.color = new Color(moveCnt * 0.05f, 1.0f, 1.0f, 1.0f);
					}
				}
			}
			else
			{
				moveRest = new Vector2(moveRest.x - x, moveRest.y - y);
				canMove = false;
			}

			// Applied in both branches, including the final snapping frame.
			transform.localPosition = new Vector3(transform.localPosition.x + x, transform.localPosition.y + y, 0.0f);
		}
	}

	/// <summary>
	/// The checks run in order: a step in progress, then the pending action, then no input, then an
	/// active fade. Only after these can it turn or step.
	/// </summary>
	void Move(MOVE_DIRECTION direction)
	{
		// 移動中の場合は処理しない
		if (moveRest != Vector2.zero) return;

		// デリゲートがセットされていたらそれを実行
		if (transferAction != null)
		{
			transferAction.Invoke();
			transferAction = delegate () { };	// 空のデリゲートをセット
			return;
		}
		if (direction == MOVE_DIRECTION.NONE) return;
		// A non-zero scene fade blocks input; the encounter and boss paths set it to 1.
		if (scene.fade != 0) return;

		// Pressing a new direction only turns the character. Walking needs nowDirection to already
		// match, so holding the button turns first and then walks.
		if (nowDirection != direction)
		{
			// If the animator already shows this direction, a turn is already scheduled and none
			// is added.
			if (cAnimator.GetInteger("move_dir") != (int)direction)
			{
				cAnimator.SetInteger("move_dir", (int)direction);
				// アニメーターの反映待ち
				GameManager.Instance.DelayAction(0.005f, delegate ()
				{
					nowDirection = direction;
					GameManager.Instance.NowDirection = nowDirection;
				});
			}
		}
		else
		{
			MapToken nextMapToken = getNextMapToken(direction);
			if (nextMapToken == null) return;
			// Crystal, boss and change tiles open a dialog instead of letting the character step
			// onto them.
			if (showingDialog || checkCrystal(nextMapToken)) return;

			// 移動出来た時にステルスカウントを減らす
			scene.lessStealthCnt();

			// The grid position is saved before the step animates, so game state leads the visual
			// position.
			GameManager.Instance.setNowPosition(nextMapToken.model.xIndex, nextMapToken.model.yIndex);
			nowMapToken = nextMapToken;

			float x = 0.0f;
			float y = 0.0f;
			// One tile on the diagonal grid is 0.5 across and 0.25 up or down. Dividing
			// by MOVE_SEC below gives speeds of 2 and 1 units per second, so every step takes
			// MOVE_SEC seconds.
			switch (direction)
			{
				case MOVE_DIRECTION.RIGHT_D:
					x = 0.5f;
					y = -0.25f;
					break;

				case MOVE_DIRECTION.RIGHT_U:
					x = 0.5f;
					y = 0.25f;
					break;

				case MOVE_DIRECTION.LEFT_D:
					x = -0.5f;
					y = -0.25f;
					break;

				case MOVE_DIRECTION.LEFT_U:
					x = -0.5f;
					y = 0.25f;
					break;
			}

			// Stairs leave a transferAction that fires on the Move call after landing. Because it
			// is non-null at landing, this step counts no encounter.
			if (nextMapToken.model.isDownStair)
			{
				transferAction = delegate ()
				{
					GameManager.Instance.NowDungeon.FloorTransState
						= DungeonDataModel.FLOOR_TRANS_STATE.DOWN;
					scene.transferNextFloor();
				};
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/dash-gravel1");
			}
			else if (nextMapToken.model.isUpStair)
			{
				transferAction = delegate ()
				{
					GameManager.Instance.NowDungeon.FloorTransState
						= DungeonDataModel.FLOOR_TRANS_STATE.UP;
					scene.transferPreFloor();
				};
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/dash-gravel1");

				// Up-stair tiles must carry an optionObject with an OrderCollider, or this lookup
				// fails.
				OrderCollider order =
					nextMapToken.optionObject.transform.GetComponent<OrderCollider>();
				order.stopOrderCheck(this);
			}
			// These three values form the in-progress step that MoveUpdate's else branch consumes
			// from the next frame.
			moveRest = new Vector2(x, y);
			canMove = false;
			moveDeltaPerFrame = new Vector2(x / MOVE_SEC, y / MOVE_SEC);
		}
	}

	/// <summary>
	/// Returns null for a missing current tile, a NONE direction (the switch leaves it null), an
	/// edge with no neighbour, or a wall.
	/// </summary>
	private MapToken getNextMapToken(MOVE_DIRECTION direction)
	{
		if (nowMapToken == null) return null;

		MapToken nextMapToken = null;
		switch (direction)
		{
			case MOVE_DIRECTION.RIGHT_D:
				nextMapToken = nowMapToken.getRightDMap(mapManager);
				break;

			case MOVE_DIRECTION.RIGHT_U:
				nextMapToken = nowMapToken.getRightUMap(mapManager);
				break;

			case MOVE_DIRECTION.LEFT_D:
				nextMapToken = nowMapToken.getLeftDMap(mapManager);
				break;

			case MOVE_DIRECTION.LEFT_U:
				nextMapToken = nowMapToken.getLeftUMap(mapManager);
				break;
		}

		if (nextMapToken == null || nextMapToken.model.isWall) return null;

		return nextMapToken;
	}

	void OnCollisionEnter2D(Collision2D other)
	{
	}

	void OnTriggerExit2D(Collider2D other)
	{
	}

	/// <summary>
	/// Values are cast to int for the animator's move_dir parameter, so reordering changes the
	/// integers sent.
	/// </summary>
	public enum MOVE_DIRECTION
	{
		RIGHT_D,
		LEFT_D,
		LEFT_U,
		RIGHT_U,
		NONE
	}


	/// <summary>
	/// Returns true when the tile holds something interactive, which cancels the step. Each dialog
	/// branch sets showingDialog, and its close or confirm callbacks clear it.
	/// </summary>
	private bool checkCrystal( MapToken nextMapToken ) {
		if (nextMapToken.model.isHpCrystal)
		{
			this.showingDialog = true;
			// On use, every party slot with a character gets maxHp added. The crystal object is
			// destroyed, its flag cleared and the dungeon saved, so it stays used.
			GameManager.Instance.showConfirmDialog(this.scene.canvas, LocalizeManager.Instance.Get("生命のクリスタルを\n使いますか？\n\n(PTメンバーのHP回復)"), null,
				LocalizeManager.Instance.Get("使う"), delegate ()
				{
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

					GameManager.Instance.disShowDialog(delegate ()
					{
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-cure1");

						foreach (BattleMember member in scene.memberList)
						{
							if (member.chara != null)
							{
								member.chara.addHp(member.chara.maxHp);
							}
						}
						GameObject.Destroy(nextMapToken.optionObject);
						nextMapToken.model.isHpCrystal = false;
						GameManager.Instance.saveDungeonData(GameManager.Instance.NowDungeon);
						this.showingDialog = false;
					});
				}
			, null, null, delegate ()
			{
				this.showingDialog = false;
			});

			return true;
		}
		else
		if (nextMapToken.model.isMpCrystal)
		{
			this.showingDialog = true;
			// Same flow as the HP crystal, restoring MP with addMp.
			GameManager.Instance.showConfirmDialog(this.scene.canvas, LocalizeManager.Instance.Get("魔力のクリスタルを\n使いますか？\n\n(PTメンバーのMP回復)"), null,
				LocalizeManager.Instance.Get("使う"), delegate ()
				{
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

					GameManager.Instance.disShowDialog(delegate ()
					{
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-status-cure1");

						foreach (BattleMember member in scene.memberList)
						{
							if (member.chara != null)
							{
								member.chara.addMp(member.chara.maxMp);
							}
						}
						GameObject.Destroy(nextMapToken.optionObject);
						nextMapToken.model.isMpCrystal = false;
						GameManager.Instance.saveDungeonData(GameManager.Instance.NowDungeon);
						this.showingDialog = false;
					});
				}
			, null, null, delegate ()
			{
				this.showingDialog = false;
			});

			return true;
		}
		else
		if (nextMapToken.model.isCpCrystal)
		{
			this.showingDialog = true;
			GameManager.Instance.showConfirmDialog(this.scene.canvas, LocalizeManager.Instance.Get("経験のクリスタルを\n使いますか？\n\n(CP大量GET!!)"), null, 
				LocalizeManager.Instance.Get("使う"), delegate()
				{
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

					GameManager.Instance.disShowDialog(delegate()
					{
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-chant2");

						GameObject.Destroy(nextMapToken.optionObject);
						nextMapToken.model.isCpCrystal = false;
						// The reward grows with dungeon class. Example: dClass 0 gives value 1 and
						// cp 100; dClass 2 gives value 3 and cp 50*3*4 = 600.
						int value = (int)GameManager.Instance.NowDungeon.dClass + 1;
						int cp = 50 * value * (value + 1);
						GameManager.Instance.NowDungeon.addCP(cp);
						scene.refreshDungeonText();
						this.showingDialog = false;
					});
				}
			, null, null, delegate()
			{
				this.showingDialog = false;
			});
			return true;
		}
		else
		if (nextMapToken.model.isChangeCrystal)
		{
			// showPartyMember sets and guards showingDialog itself.
			showPartyMember();
			return true;
		}
		else
		if(nextMapToken.model.isBoss)
		{
			this.showingDialog = true;
			// The first button banks the dungeon's collected CP into the save data, clears
			// NowDungeon and moves to the office scene. The second starts the boss encounter and
			// fades out.
			GameManager.Instance.showConfirmDialog(this.scene.canvas, LocalizeManager.Instance.Get("ダンジョンの終着点に\n辿り着きました。\n\n支配者に挑戦しますか？"), null, 
				LocalizeManager.Instance.Get("街へ帰還する"), 
				delegate ()
				{
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

					GameManager.Instance.disShowDialog(delegate ()
					{
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-statusup1");

						GameManager.Instance.nowData.Cp += GameManager.Instance.NowDungeon.GetCp;
						GameManager.Instance.NowDungeon = null;
						SceneManager.Instance.transfer(scene.canvas,
							"OfficeScene", "2DFantasyArt/background/background_14");
					});
				},
				LocalizeManager.Instance.Get("挑戦する"),
				delegate ()
				{
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

					GameManager.Instance.disShowDialog(delegate ()
					{
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-statusup2");

						GameManager.Instance.NowDungeon.EncountBoss(scene);
						scene.fade = 1;
					});
				},
				delegate ()
				{
					this.showingDialog = false;
				}, null);
			return true;
		}
			return false;
	}

	/// <summary>
	/// Builds PARTY_MAX rows: existing members as image cells whose id is their party index, and
	/// empty slots as text cells. Each cell is placed at the running height, and the total sizes
	/// the dialog.
	/// </summary>
	private void showPartyMember() {
		if(showingDialog) return;

		this.showingDialog = true;
		ListDialog listDialog = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ListDialog"), Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();

		listDialog.clearListDialog();
		float listHeight = 0.0f;
		for(int i = 0; i < GameManager.PARTY_MAX; i++) {
			if(GameManager.Instance.nowData.PartyList.Count > i) {
				ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(listHeight);
				CharacterModel partyMember = GameManager.Instance.nowData.PartyList[i];

				cell.initCellParameter(i,
					partyMember.getTable().getName(),
					"Lv：" + partyMember.level + "\nHP：" + partyMember.hp + "/" + partyMember.maxHp + "\nMP：" + partyMember.mp + "/" + partyMember.maxMp,
					"★" + partyMember.rare + "/" + partyMember.maxRare,
					partyMember.getTable().icon(),
					(ImageTextButtonListCell _cell) =>
					{
						GameManager.Instance.disShowDialog(delegate
						{
							// _cell.id was set to the loop index, so it indexes PartyList
							// directly.
							this.showJobList(GameManager.Instance.nowData.PartyList[_cell.id]);
						});
					});
				listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
			} else {
				TextButtonListCell cell = listDialog.addTextButtonListCell(listHeight).GetComponent<TextButtonListCell>();
				
				cell.initCellParameter(
					LocalizeManager.Instance.Get("メンバー追加"), 
					(TextButtonListCell _cell) =>
					{
						GameManager.Instance.disShowDialog(delegate
						{
							// A null member tells the job and character lists to add rather than
							// replace.
							this.showJobList(null);
						});
					}, false);
				listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
			}
		}

		RectTransform rectTransform = (RectTransform)listDialog.gameObject.transform;
		rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, listHeight, 0.0f);

		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(this.scene.canvas, PrefabManager.Instance.gameObject, listDialog.gameObject, LocalizeManager.Instance.Get("メンバー交代"))
			,
			delegate()
			{
				this.showingDialog = false;
			}
		);
	}

	/// <summary>
	/// Lists the four jobs for picking a replacement. When replacing a member, it also adds a
	/// remove row, which is built with no callback when no other party member is alive. That keeps
	/// the party from being left without a living member.
	/// </summary>
	private void showJobList(CharacterModel oldMember) {
		ListDialog listDialog = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ListDialog"), Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();

		listDialog.clearListDialog();
		float listHeight = 0.0f;

		GameObject cell = createJobListCell(oldMember, listDialog, listHeight, GameDataModel.JOB_TYPE.FIGHTER);
		listHeight += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
		cell = createJobListCell(oldMember, listDialog, listHeight, GameDataModel.JOB_TYPE.SCOUT);
		listHeight += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
		cell = createJobListCell(oldMember, listDialog, listHeight, GameDataModel.JOB_TYPE.MAGE);
		listHeight += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
		cell = createJobListCell(oldMember, listDialog, listHeight, GameDataModel.JOB_TYPE.HEALER);
		listHeight += cell.transform.GetComponent<RectTransform>().sizeDelta.y;

		if(oldMember != null)
		{
			bool onlyPt = true;
			foreach (var member in this.scene.memberList)
			{
				if (member.chara == null) continue;
				if (member.chara.id == oldMember.id) continue;
				if (!member.chara.isDead())
				{
					onlyPt = false;
					break;
				}
			}

			if (onlyPt) {
				cell = listDialog.addTextButtonListCell(listHeight);
				TextButtonListCell buttonCell = cell.GetComponent<TextButtonListCell>();
				
				buttonCell.initCellParameter(
					LocalizeManager.Instance.Get("パーティから外す"), 
					null, true);
				listHeight += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
			} else {
				cell = listDialog.addTextButtonListCell(listHeight);
				TextButtonListCell buttonCell = cell.GetComponent<TextButtonListCell>();
				
				buttonCell.initCellParameter(
					LocalizeManager.Instance.Get("パーティから外す"), 
					(TextButtonListCell _cell) =>
					{
						GameManager.Instance.disShowDialog(delegate
						{
							// After removal, each memberList entry is re-initialised so the battle
							// members match the new party.
							GameManager.Instance.nowData.removePartyMember(oldMember);
							for(int i = 0; i < scene.memberList.Count; i++) {
								scene.memberList[i].init(i, scene.canvas, scene.memberList, true);
							}
							this.showingDialog = false;
						});
					}, false);
				listHeight += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
			}
		}

		RectTransform rectTransform = (RectTransform)listDialog.gameObject.transform;
		rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, listHeight, 0.0f);

		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(this.scene.canvas, PrefabManager.Instance.gameObject, listDialog.gameObject, LocalizeManager.Instance.Get("メンバー交代"))
			,
			delegate()
			{
				// showingDialog is cleared first because showPartyMember returns early while it is
				// set.
				this.showingDialog = false;
				showPartyMember();
			}
		);
	}

	/// <summary>
	/// Removes current party members from the job's character list. When none remain, the cell is
	/// built without a callback, so the job cannot be opened.
	/// </summary>
	private GameObject createJobListCell(CharacterModel oldMember, ListDialog listDialog, float listHeight, GameDataModel.JOB_TYPE job) {
		ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(listHeight);
		List<CharacterModel> charaList = GameManager.Instance.getCharacterList(job);
		foreach (var member in GameManager.Instance.nowData.PartyList)
		{
			if(charaList.Contains(member)) {
				charaList.Remove(member);
			}
		}

		if(charaList.Count <= 0) {
			cell.initCellParameter(0, null, Common.getJobName(job), null, Common.getJobIcon(job), null);
		} else {
			cell.initCellParameter(0,
				null,
				Common.getJobName(job),
				null,
				Common.getJobIcon(job),
				(ImageTextButtonListCell _cell) =>
				{
					GameManager.Instance.disShowDialog(delegate
					{
						showCharaList(oldMember, charaList);
					});
				});
		}
		return cell.gameObject;
	}

	/// <summary>
	/// Lists candidates for the chosen job. When the member being replaced is the last living one,
	/// dead candidates get no callback, so the swap cannot leave only dead members; adding (a null
	/// oldMember) allows any candidate.
	/// </summary>
	private void showCharaList(CharacterModel oldMember, List<CharacterModel> charaList) {
		ListDialog listDialog = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ListDialog"), Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();

		listDialog.clearListDialog();
		float listHeight = 0.0f;
		foreach (var c in charaList) {
			ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(listHeight);

			bool onlyPt = true;
			if(oldMember == null) {
				onlyPt = false;
			} else {
				foreach (var member in this.scene.memberList)
				{
					if (member.chara == null) continue;
					if (member.chara.id == oldMember.id) continue;
					if (!member.chara.isDead())
					{
						onlyPt = false;
						break;
					}
				}
			}

			if (onlyPt && c.isDead())
			{
				cell.initCellParameter(c.id,
					c.getTable().getName(),
					"Lv：" + c.level + "\nHP：" + c.hp + "/" + c.maxHp + "\nMP：" + c.mp + "/" + c.maxMp,
					"★" + c.rare + "/" + c.maxRare,
					c.getTable().icon(),
					null);
			}
			else
			{
				cell.initCellParameter(c.id,
					c.getTable().getName(),
					"Lv：" + c.level + "\nHP：" + c.hp + "/" + c.maxHp + "\nMP：" + c.mp + "/" + c.maxMp,
					"★" + c.rare + "/" + c.maxRare,
					c.getTable().icon(),
					(ImageTextButtonListCell _cell) =>
					{
						GameManager.Instance.disShowDialog(delegate ()
						{
							// Cells here carry the character id rather than a list index, so the
							// character is looked up by id.
							CharacterModel chara = GameManager.Instance.getCharacter(_cell.id);

							GameManager.Instance.nowData.setPartyMember(oldMember, chara);
							for (int i = 0; i < scene.memberList.Count; i++) {
								scene.memberList[i].init(i, scene.canvas, scene.memberList, true);
							}
							this.showingDialog = false;
						});
					});
			}
			listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
		}

		RectTransform rectTransform = (RectTransform)listDialog.gameObject.transform;
		rectTransform.sizeDelta = new Vector3(rectTransform.sizeDelta.x, listHeight, 0.0f);

		GameManager.Instance.showDialog(
			GameManager.Instance.createModalDialog(this.scene.canvas, PrefabManager.Instance.gameObject, listDialog.gameObject, LocalizeManager.Instance.Get("メンバー交代"))
			,
			delegate()
			{
				// Closing returns to the job list for the same member.
				showJobList(oldMember);
			}
		);
	}
}

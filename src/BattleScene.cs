/*
 * Runs one speed-timed battle between the party slots and the enemy slots, then settles its
 * outcome into the shared game state. init picks the music, binds each slot, computes each slot's
 * action interval from speed, and checks for a party that is already wiped. From then on,
 * setAutoTarget and checkDeadAllMember are the two exits: the first handles victory once no enemy
 * lives, and the second handles defeat or revival. isBattle and isAction are shared flags that
 * gate input, and dialog callbacks clear isAction again. The fade field drives an overlay fade in
 * Update that hands control back to DungeonScene.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

public class BattleScene : MonoBehaviour {

	public DungeonScene dungeonScene;
	public GameObject canvas;
	public List<BattleMember> memberList;
	public List<BattleEnemy> enemyList;
	/// <summary>
	/// Current attack target, set by tapping a living enemy or by setAutoTarget. It can still point
	/// at a slot whose monster has died until setAutoTarget runs.
	/// </summary>
	public BattleEnemy selectEnemy;
	public Button attackBtn;
	public GameObject attackDisable;
	public Button skillBtn;
	public GameObject skillDisable;
	public Button defBtn;
	public GameObject defDisable;
	public Button pauseBtn;
	public GameObject pauseDisable;

	private BattleMember selectActMember;

	public enum ACTION_TYPE{
		ATTACK,
		SKILL,
		DEFEND,
	}

	public FadeImage fadeCanvas;
	/// <summary>
	/// Overlay fade state read by Update: 1 fades the overlay in and then switches to the dungeon,
	/// 2 fades it out, and 0 does nothing.
	/// </summary>
	public int fade;

	void Start () {
		// Attack needs a lambda because onClickAttack has an optional parameter and so does not
		// convert to a parameterless UnityAction; the other handlers bind directly.
		attackBtn.onClick.AddListener (() => onClickAttack ());
		skillBtn.onClick.AddListener (onClickSkill);
		defBtn.onClick.AddListener (onClickDef);
		pauseBtn.onClick.AddListener (onClickPause);
	}

	public ACTION_TYPE selectAction;
	/// <summary>
	/// True while the fight is live. It is cleared on victory or wipe, which also stops the defeat
	/// flow in checkDeadAllMember from running twice.
	/// </summary>
	public bool isBattle;
	/// <summary>
	/// Set while a menu or dialog owns the screen; onClickPause returns early while it is set.
	/// </summary>
	public bool isAction;

	public void init(){
		// Boss and normal tracks differ by dungeon class; the revival path in checkDeadAllMember
		// repeats the same choice, so both places must change together.
		if (GameManager.Instance.NowDungeon.dClass == DungeonDataModel.DUNGEON_CLASS.RANK_XYZ) {
			if (isBossBattle ())
				SoundManager.Instance.fadeStartBGM ("sound/ontama/senrangensoukyoku");
			else
				SoundManager.Instance.fadeStartBGM ("sound/ontama/mukisudesyouriseyo");
		} else {
			if (isBossBattle ())
				SoundManager.Instance.fadeStartBGM ("sound/ontama/mukisudesyouriseyo");
			else
				SoundManager.Instance.fadeStartBGM ("sound/pocketSound/mission");
		}
		
		// Slots must be bound before initActionSpeedTime reads their speeds.
		initCharacterList ();
		initActionSpeedTime ();
		// Passing true selects Attack as the default action without playing the click sound.
		onClickAttack (true);
		// isBattle is raised first so that, if the party is already wiped, checkDeadAllMember runs
		// the defeat flow once; the battle then stays stopped.
		isBattle = true;
		if (checkDeadAllMember ()) {
			isBattle = false;
		} else {
			isBattle = true;
			isAction = false;
		}
	}

	/// <summary>
	/// True if any monster queued for the current dungeon is a boss; an empty list gives false.
	/// </summary>
	public bool isBossBattle(){
		foreach (MonsterModel m in GameManager.Instance.NowDungeon.MonsterList) {
			if (m.isBoss ())
				return true;
		}
		return false;
	}

	private void initCharacterList(){
		for (int i = 0; i < memberList.Count; i++) {
			memberList [i].init (i, canvas, memberList, true,this);
		}
		for (int i = 0; i < enemyList.Count; i++) {
			enemyList [i].init (i, this);
		}
		setAutoTarget ();
		// Each enemy gets a tap handler that ignores empty or dead slots, clears every selection
		// icon, then marks and stores the tapped enemy as the target.
		foreach (BattleEnemy e in enemyList) {
			e.selectAction = (enemy) => {
				if(enemy.monster == null || enemy.monster.isDead())
					return;
				foreach(BattleEnemy enemyT in enemyList){
					enemyT.selectIcon.SetActive(false);
				}
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");        
				enemy.selectIcon.SetActive (true);
				selectEnemy = enemy;
			};
		}
	}

	/// <summary>
	/// While any enemy lives, this only retargets. targetDead is true when no target is selected
	/// or, since &amp;&amp; binds tighter than ||, when the selected slot's monster is dead; the
	/// first living enemy in list order then becomes the target. When none lives, including when
	/// every slot is empty, the victory flow below runs.
	/// </summary>
	public void setAutoTarget(){
		bool allDead = true;
		bool targetDead = false;
		foreach(BattleEnemy enemy in enemyList){
			if(enemy.monster!=null && !enemy.monster.isDead())
				allDead = false;
			if(selectEnemy == null || selectEnemy == enemy && enemy.monster!=null && enemy.monster.isDead())
				targetDead = true;
		}
		if(!allDead){
			if (targetDead) {
				foreach (BattleEnemy e in enemyList) {
					if (e.monster != null && !e.monster.isDead ()) {
						e.selectIcon.SetActive (true);
						selectEnemy = e;
						break;
					}
				}
			}
			return;
		}

		// Victory records each defeated monster id, resets every party member's battle parameters,
		// stops the battle and plays the win music.
		foreach(BattleEnemy e in enemyList){
			if (e.monster != null)
				GameManager.Instance.nowData.collectMob (e.monster.id);
		}
		for (int i = 0; i < GameManager.Instance.nowData.PartyList.Count; i++) {
			GameManager.Instance.nowData.PartyList [i].battleParamReset ();
		}

		isBattle = false;
		SoundManager.Instance.fadeStartBGM ("sound/DragonicSymphony/Winner");
		// cp is the table cp summed over every non-empty enemy slot, e.g. enemies worth 10 and 15
		// give 25.
		int cp = 0;
		foreach (BattleEnemy e in enemyList) {
			if (e.monster != null)
				cp += e.monster.getTable ().cp;
		}

		string addCp = string.Empty;
		if (GameManager.Instance.isJapanese ())
			addCp = "\n\n" + cp + "CP 入手！";
		else
			addCp = "\n\nGet " + cp + "CP！";
		// There are three outcomes: a mirror dungeon pays cp and tickets and returns to the
		// office, a boss battle completes the dungeon, and an ordinary fight returns to
		// exploration.
		if (GameManager.Instance.NowDungeon.dType == DungeonDataModel.DUNGEON_TYPE.MIRROR) {
			string message = string.Empty;
			if (GameManager.Instance.isJapanese ())
				message = "封魔の鏡【" + GameManager.Instance.NowDungeon.getClassName () + "】の\n魔物を討伐しました！" + addCp;
			else
				message = "Foe-Glass【" + GameManager.Instance.NowDungeon.getClassName () + "】\nSubdued the Ruler！" + addCp;
			GameManager.Instance.showMessageDialog (canvas, message, null, () => {
				// returnOffice reads NowDungeon for the reward, save and class before setting it
				// to null, so those steps must stay ahead of that assignment.
				UnityAction returnOffice = () => {
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-statusup1");
					GameManager.Instance.NowDungeon.IsCleared = true;
					GameManager.Instance.nowData.saveMirror(GameManager.Instance.NowDungeon);
					GameManager.Instance.nowData.Cp += cp;
					GameManager.Instance.nowData.Tickets += GameManager.Instance.NowDungeon.clearMirrorReward ();
					GameManager.Instance.nowData.clearMirror(GameManager.Instance.NowDungeon.dClass);
					GameManager.Instance.NowDungeon = null;
					SceneManager.Instance.transfer (canvas, "OfficeScene", "2DFantasyArt/background/background_14");
				};
				// The ticket dialog appears only when the reward is positive; otherwise the return
				// runs straight after the first dialog.
				if (GameManager.Instance.NowDungeon.clearMirrorReward () > 0) {
					string reward = string.Empty;
					if (GameManager.Instance.isJapanese ())
						reward = "討伐報酬として\n召喚チケットを" + GameManager.Instance.NowDungeon.clearMirrorReward () + "枚入手！";
					else
						reward = "Get " + GameManager.Instance.NowDungeon.clearMirrorReward () + " tickets for Summon as reward！";
					GameManager.Instance.showMessageDialog (canvas, reward, null, () => {
						returnOffice ();
					});
				} else {
					returnOffice ();
				}
			});
		} else if (isBossBattle ()) {
			string message = string.Empty;
			GameManager.Instance.showMessageDialog (canvas,LocalizeManager.Instance.Get("すべての敵を殲滅しました！") + addCp,null,() => {
				if(GameManager.Instance.isJapanese())
					message = "【" + GameManager.Instance.NowDungeon.getClassName() + "】の\n攻略が完了しました！\n\n街へ帰還します。";
				else
					message = "【" + GameManager.Instance.NowDungeon.getClassName() + "】\nSubdued the Ruler！\n\nReturn to Home.";
				GameManager.Instance.showMessageDialog (canvas,message,null,() => {
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-statusup1");
					// Banks the dungeon's accumulated cp plus this fight's cp into the player's
					// total, e.g. 40 gathered plus 25 here adds 65.
					GameManager.Instance.nowData.Cp += GameManager.Instance.NowDungeon.GetCp + cp;
					GameManager.Instance.nowData.clearDungeon(GameManager.Instance.NowDungeon.dClass);
					GameManager.Instance.NowDungeon = null;
					SceneManager.Instance.transfer (canvas, "OfficeScene", "2DFantasyArt/background/background_14");
				});
			});
		} else {
			GameManager.Instance.showMessageDialog (canvas,LocalizeManager.Instance.Get("すべての敵を殲滅しました！") + addCp,null,() => {
				// An ordinary win adds cp to the dungeon's running total rather than the player's.
				// Clearing MonsterList makes DungeonScene resume exploring instead of re-entering
				// this battle.
				GameManager.Instance.NowDungeon.addCP(cp);
				GameManager.Instance.NowDungeon.MonsterList = null;
				SceneManager.Instance.transfer (canvas, "DungeonScene");
			});
		}
	}

	void Update () {
		// Each frame moves the overlay by a fixed step, so fading in from 0 takes roughly 13
		// frames at 0.08 and fading out from 1 roughly 10 frames at 0.1.
		switch (fade) {
		case 1:
			if (fadeCanvas.Range >= 1) {
				// Once the overlay fully covers the screen, the battle view hides, the dungeon
				// view shows, and the dungeon is told to fade the overlay back out.
				gameObject.SetActive (false);
				dungeonScene.gameObject.SetActive (true);
				SoundManager.Instance.fadeStartBGM ("sound/ontama/yumenoowari");
				dungeonScene.fade = 2;
				fade = 0;
			} else {
				fadeCanvas.Range += 0.08f;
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

		// Any open modal dialog forces isAction on; only dialog callbacks clear it, not this
		// method.
		if (GameManager.Instance.modalDialogList.Count > 0)
			isAction = true;
	}

	/// <summary>
	/// The three action buttons act as a radio group: the chosen action's disable cover is hidden
	/// and the other two are shown.
	/// </summary>
	private void onClickAttack(bool isInit = false){
		if(!isInit)
			SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
		selectAction = ACTION_TYPE.ATTACK;
		attackDisable.SetActive (false);
		skillDisable.SetActive (true);
		defDisable.SetActive (true);
	}

	private void onClickSkill(){
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
		selectAction = ACTION_TYPE.SKILL;
		attackDisable.SetActive (true);
		skillDisable.SetActive (false);
		defDisable.SetActive (true);
	}
	private void onClickDef(){
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
		selectAction = ACTION_TYPE.DEFEND;
		attackDisable.SetActive (true);
		skillDisable.SetActive (true);
		defDisable.SetActive (false);
	}
	/// <summary>
	/// The escape button works only outside mirror dungeons and boss battles, and only when every
	/// living member's actionRemainTime is zero or below. The close callback clears isAction so the
	/// menu can open again.
	/// </summary>
	private void onClickPause(){
		if (isAction)
			return;
		isAction = true;

		DungeonDataModel d = GameManager.Instance.NowDungeon;
		string message, title;
		bool isEscape = true;
		if (d.dType == DungeonDataModel.DUNGEON_TYPE.MIRROR) {
			title = LocalizeManager.Instance.Get("挑戦中の階級");
			message = "【" + d.getName () + "】\n" + d.getClassName ();
			isEscape = false;
		} else {
			title = LocalizeManager.Instance.Get("現在の探索状況");
			message = "【" + d.getClassName () + "】\n" + d.NowFloor + "/" + d.maxFloor + LocalizeManager.Instance.Get("階") + LocalizeManager.Instance.Get("\n\n【取得CP】\n") + d.GetCp;
			foreach (BattleMember bm in memberList) {
				if (bm.chara == null || bm.chara.isDead ())
					continue;
				if (bm.actionRemainTime > 0)
					isEscape = false;
			}
		}
		if (isEscape && !isBossBattle ()) {
			GameManager.Instance.showConfirmDialog (canvas, message, title, LocalizeManager.Instance.Get ("戦闘から逃げる"), () => {
				SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
				GameManager.Instance.disShowDialog (() => {
					SoundManager.Instance.PlayOneShotSE ("sound/maoudamashii/escape");
					// Random.Range with ints excludes the upper bound, so a roll of 7, 8 or 9 out
					// of 0 to 9 gives a 3-in-10 chance that the escape fails.
					if (Random.Range (0, 10) > 6) {
						GameManager.Instance.showMessageDialog (canvas, LocalizeManager.Instance.Get ("敵に追いつかれてしまった！"), null, () => {
							// A failed escape turns off the buttons of every living member before
							// control returns.
							foreach (BattleMember bm in memberList) {
								if (bm.chara == null || bm.chara.isDead ())
									continue;
								bm.setActiveButton (false);
							}
							isAction = false;
						});
					} else {
						// Clearing MonsterList stops DungeonScene from sending the player back
						// into this battle.
						GameManager.Instance.NowDungeon.MonsterList = null;
						foreach (CharacterModel cm in GameManager.Instance.nowData.PartyList) {
							cm.battleParamReset ();
						}
						SceneManager.Instance.transfer (canvas, "DungeonScene");
					}
				});
			}, null, null, () => {
				isAction = false;
			});
		} else {
			// No escape callback is passed here, so the same dialog appears but its escape button
			// does nothing.
			GameManager.Instance.showConfirmDialog (canvas, message, title, LocalizeManager.Instance.Get("戦闘から逃げる"), null, null, null, () => {
				isAction = false;
			});
		}
	}

	/// <summary>
	/// Each slot's interval is 3 seconds plus one second per 50 speed behind the fastest combatant,
	/// e.g. fastest 150 and speed 100 give 3 + 50/50 = 4, and the fastest gets 3. Enemies start
	/// with a full countdown, while members only have their buttons switched off here.
	/// </summary>
	private void initActionSpeedTime(){
		// fastest starts at 0, so if no combatant's speed is above 0 the baseline stays 0.
		float fastest = 0;
		foreach (BattleMember bm in memberList) {
			if (bm.chara == null)
				continue;
			if (bm.Spd () > fastest)
				fastest = bm.Spd ();
		}
		foreach (BattleEnemy be in enemyList) {
			if (be.monster == null)
				continue;
			if (be.monster.getTable().spd > fastest)
				fastest = be.monster.getTable().spd;
		}
		foreach (BattleMember bm in memberList) {
			if (bm.chara == null)
				continue;
			bm.actionSec = 3 + (fastest - bm.Spd ()) / 50;
            bm.setActiveButton(false);
        }
		foreach (BattleEnemy be in enemyList) {
			if (be.monster == null)
				continue;
			be.actionSec = 3 + (fastest - be.monster.getTable().spd) / 50;
			be.actionRemainTime = be.actionSec;
		}
	}

	/// <summary>
	/// Recomputes intervals after speeds change and scales each remaining time by the same ratio,
	/// so progress through the current turn is kept, e.g. 2 of 4 seconds left becomes 1.5 when the
	/// new interval is 3.
	/// </summary>
	public void refreshActionSpeedTime(){
		float fastest = 0;
		foreach (BattleMember bm in memberList) {
			if (bm.chara == null)
				continue;
			if (bm.Spd () > fastest)
				fastest = bm.Spd ();
		}
		foreach (BattleEnemy be in enemyList) {
			if (be.monster == null)
				continue;
			if (be.monster.getTable().spd > fastest)
				fastest = be.monster.getTable().spd;
		}
		foreach (BattleMember bm in memberList) {
			if (bm.chara == null)
				continue;
			float pre = bm.actionSec;
			bm.actionSec = 3 + (fastest - bm.Spd ()) / 50;
			bm.actionRemainTime = bm.actionRemainTime / pre * bm.actionSec;
		}
		foreach (BattleEnemy be in enemyList) {
			if (be.monster == null)
				continue;
			float pre = be.actionSec;
			be.actionSec = 3 + (fastest - be.monster.getTable().spd) / 50;
			be.actionRemainTime = be.actionRemainTime / pre * be.actionSec;
		}
	}


	/// <summary>
	/// Flashes every enemy's selection icon for 0.35 seconds, then hides them all and runs action.
	/// </summary>
	private void tickIconAllEnemy(UnityAction action){
		foreach (BattleEnemy e in enemyList) {
			e.selectIcon.SetActive (true);
		}
		GameManager.Instance.DelayAction (.35f, () => {
			foreach (BattleEnemy e in enemyList) {
				e.selectIcon.SetActive (false);
			}
			action ();
		});
	}

	/// <summary>
	/// Returns true when no member slot holds a living character, including when every slot is
	/// empty, and disables dead members' buttons along the way. The defeat flow runs only while
	/// isBattle is true and then clears it, so later calls after a wipe just return true.
	/// </summary>
	public bool checkDeadAllMember(){
		bool allDead = true;
		foreach (BattleMember member in memberList) {
			if (member.chara != null) {
				if (member.chara.isDead ())
					member.setActiveButton (false);
				else
					allDead = false;
			}
		}
		if (allDead) {
			if (isBattle) {
				isBattle = false;
				SoundManager.Instance.fadeStartBGM ("sound/pocketSound/orehamou");
				// Giving up makes a mirror dungeon count one more challenge and save it, while any
				// other dungeon banks half its gathered cp; then the party is reset and the player
				// returns to the office.
				UnityAction returnAction = () => {
					if (GameManager.Instance.NowDungeon.dType == DungeonDataModel.DUNGEON_TYPE.MIRROR) {
						GameManager.Instance.NowDungeon.ChallengCnt++;
						GameManager.Instance.nowData.saveMirror(GameManager.Instance.NowDungeon);
					} else {
						GameManager.Instance.nowData.Cp += GameManager.Instance.NowDungeon.GetCp / 2;
					}
					GameManager.Instance.NowDungeon = null;
					foreach (CharacterModel cm in GameManager.Instance.nowData.PartyList) {
						cm.battleParamReset ();
					}
					SceneManager.Instance.transfer (canvas, "OfficeScene", "2DFantasyArt/background/background_14");
				};
				// Revival heals each member by half max HP and spends one revival item. It then
				// restarts each enemy's countdown at a random point between half and full
				// interval.
				UnityAction revivalAction = () => {
					foreach (BattleMember member in memberList) {
						if (member.chara == null)
							continue;
						member.chara.addHp (member.chara.maxHp / 2);
					}
					SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/magic-cure2");
					GameManager.Instance.nowData.Revival--;
					foreach (BattleEnemy be in enemyList) {
						if (be.monster == null)
							continue;
						be.actionRemainTime = Random.Range (be.actionSec / 2f, be.actionSec);
					}
					// After a 0.1 second delay, the battle music chosen as in init is restored and
					// the battle resumes.
					GameManager.Instance.DelayAction (.1f, () => {
						if (GameManager.Instance.NowDungeon.dClass == DungeonDataModel.DUNGEON_CLASS.RANK_XYZ)
							SoundManager.Instance.fadeStartBGM (isBossBattle () ? "sound/ontama/senrangensoukyoku" : "sound/ontama/mukisudesyouriseyo");
						else if (isBossBattle ())
							SoundManager.Instance.fadeStartBGM ("sound/ontama/mukisudesyouriseyo");
						else
							SoundManager.Instance.fadeStartBGM ("sound/pocketSound/mission");
						isBattle = true;
						isAction = false;
					});
				};
                string message = string.Empty;
				// The message depends on dungeon type and on whether a revival item is held; the
				// mirror wording warns that the reward shrinks.
				if (GameManager.Instance.NowDungeon.dType == DungeonDataModel.DUNGEON_TYPE.MIRROR) {
					if (GameManager.Instance.nowData.Revival > 0)
						message = LocalizeManager.Instance.Get("全滅してしまいました…。\nあきらめると\n討伐報酬が減少します。\n\n\n復活薬を使用しますか？\n\n所持数：") + GameManager.Instance.nowData.Revival + LocalizeManager.Instance.Get("個");
					else
						message = LocalizeManager.Instance.Get("全滅してしまいました…。\n討伐報酬が減少します。");
				} else {
					if (GameManager.Instance.nowData.Revival > 0)
						message = LocalizeManager.Instance.Get("全滅してしまいました…。\n\n復活薬を使用しますか？\n\n所持数：") + GameManager.Instance.nowData.Revival + LocalizeManager.Instance.Get("個");
					else
						message = LocalizeManager.Instance.Get("全滅してしまいました…。");
				}

				// With items, the player chooses between giving up and reviving, each after the
				// dialog closes; without items, returnAction is the only path.
				if (GameManager.Instance.nowData.Revival > 0) {
					GameManager.Instance.showConfirmImageDialog (canvas, message, null, LocalizeManager.Instance.Get("あきらめる"), () => {
						SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
						GameManager.Instance.disShowDialog (() => {
							returnAction ();
						});
					}, LocalizeManager.Instance.Get("薬を使う"), () => {
						SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
						GameManager.Instance.disShowDialog (() => {
							revivalAction ();
						});
					}, "2DFantasyArt/item/item_116", null, () => {
					});
				} else {
					GameManager.Instance.showMessageDialog (canvas, message, null, returnAction);
				}
			}
			return true;
		}
		return false;
	}
}

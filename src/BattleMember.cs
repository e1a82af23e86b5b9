/*
 * Drives one party slot's display and input: portrait, HP/MP bars, buff counters and button. init
 * binds the slot to the party entry at partyMemberId and wires the button for one of three
 * contexts: battle when a scene is given, a dungeon detail dialog with a skill list, or party
 * setup with member swapping through job and character lists. In battle, Update counts
 * actionRemainTime down while the scene is idle. At zero, setActiveButton hides the mask, and a
 * click runs the action in battleScene.selectAction, holding battleScene.isAction until turnEnd
 * clears per-turn flags and restarts the wait. Damage and MP effects update the bars and call back
 * after a popup, or at once outside battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.Events;

public class BattleMember : MonoBehaviour {
	public Button btn;
	public Image charaIcon;
	public Slider hpSlider;
	public Slider mpSlider;
	public Image alphaMask;
    public GameObject defIcon;

    public GameObject atkStatus;
	public Text atkStatusTxt;
	public GameObject defStatus;
	public Text defStatusTxt;
	public GameObject magStatus;
	public Text magStatusTxt;
	public GameObject spdStatus;
	public Text spdStatusTxt;

	public PopupDamageText popupDamage;
	public CharacterModel chara;
	/// <summary>
	/// Seconds left before this member may act; the action handlers require exactly 0, which
	/// setActiveButton(true) guarantees by clamping.
	/// </summary>
	public float actionRemainTime;
	/// <summary>
	/// Full wait length, copied into actionRemainTime by setActiveButton(false) and used as the
	/// denominator of the mask fill.
	/// </summary>
	public float actionSec;
	public BattleScene battleScene;

	public bool isDefend;		// 防御
	/// <summary>
	/// -1 means no one is covered; it is reset by init, turnEnd and death.
	/// </summary>
	public int coverTarget;		// 誰をかばう
	public bool isShadow;		// 分身(回避上昇)
	public bool isAbsorb;		// ドレイン
	public bool isDesperate;	// やけっぱち
	public bool isCharge;		// チャージ
	public bool isCounter;		// カウンター

	public bool isDungeon;		// ダンジョン用呼び出し

	public int partyMemberId;

	public GameObject canvas = null;
	/// <summary>
	/// All slots of the same party view, so a party change can re-initialize every slot by index.
	/// </summary>
	public List<BattleMember> memberList = null;


	void Start () {
	}

	/// <summary>
	/// refreshDisplay runs every frame, even outside battle, but the countdown pauses while any
	/// action is in progress, outside battle, or once the character is dead.
	/// </summary>
	void Update () {
		refreshDisplay();
        if (battleScene == null || !battleScene.isBattle || battleScene.isAction || chara == null || chara.isDead()) return;

		if (actionRemainTime > 0) {
			actionRemainTime -= Time.deltaTime;
			// For example, with actionSec 4 and 1 s left, the mask fill is 0.25.
			alphaMask.fillAmount = actionRemainTime / actionSec;
			if (actionRemainTime <= 0) {
				setActiveButton(true);
			}
		}
	}

	/// <summary>
	/// On death this clears battle params and every per-turn flag on each call. It then shows each
	/// buff counter only while its remaining count is above 0.
	/// </summary>
	void refreshStatusIcon() {
		if (battleScene == null || chara == null) return;

		if (chara.isDead()) {
			// 戦闘不能
			chara.battleParamReset();
			coverTarget = -1;
			setIsDefend(false);
			isShadow = false;
			isAbsorb = false;
			isDesperate = false;
			isCharge = false;
			isCounter = false;
		}
		if (chara.atkUpCountLeft > 0) {
			atkStatus.SetActive(true);
			atkStatusTxt.text = chara.atkUpCountLeft.ToString();
		} else {
			atkStatus.SetActive(false);
		}
		
		if (chara.defUpCountLeft > 0) {
			defStatus.SetActive(true);
			defStatusTxt.text = chara.defUpCountLeft.ToString();
		} else {
			defStatus.SetActive(false);
		}

		if (chara.magUpCountLeft > 0) {
			magStatus.SetActive(true);
			magStatusTxt.text = chara.magUpCountLeft.ToString();
		} else {
			magStatus.SetActive(false);
		}

		if (chara.spdUpCountLeft > 0) {
			spdStatus.SetActive(true);
			spdStatusTxt.text = chara.spdUpCountLeft.ToString();
		} else {
			spdStatus.SetActive(false);
		}
	}

	/// <summary>
	/// All previous listeners are removed first, so re-initializing a slot after a party change
	/// does not stack handlers. A partyMemberId at or past the party count yields an empty slot.
	/// </summary>
	public void init(int partyMemberId, GameObject canvas, List<BattleMember> memberList, bool isDungeon = false, BattleScene scene = null) {
		this.partyMemberId = partyMemberId;
		this.canvas = canvas;
		this.memberList = memberList;
		this.isDungeon = isDungeon;
		this.battleScene = scene;

		coverTarget = -1;
		setIsDefend(false);

		btn.onClick.RemoveAllListeners();
		if (GameManager.Instance.nowData.PartyList.Count > partyMemberId) {
			chara = GameManager.Instance.nowData.PartyList [partyMemberId];
			charaIcon.sprite = Resources.Load<Sprite>(chara.getTable().icon());
			charaIcon.color = new Color(1, 1, 1);

			if (scene != null) {
				// バトル画面での処理
				hpSlider.gameObject.SetActive (true);
				mpSlider.gameObject.SetActive (true);
				// The cast avoids integer division; for example, hp 30 of maxHp 120 gives 0.25.
				hpSlider.value = (float) chara.hp / chara.maxHp;
				mpSlider.value = (float) chara.mp / chara.maxMp;

				btn.onClick.AddListener(OnClickBattleAction);
			} else if (isDungeon) {
				hpSlider.gameObject.SetActive (true);
				mpSlider.gameObject.SetActive (true);
				hpSlider.value = (float) chara.hp / chara.maxHp;
				mpSlider.value = (float) chara.mp / chara.maxMp;

				btn.onClick.AddListener(delegate {
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

					GameObject obj = (GameObject)Resources.Load("Prefabs/MemberDetailView");
					GameObject parent = PrefabManager.Instance.gameObject;
					MemberDetailView mdv = PrefabManager.Instance.GetGameObject(obj, Vector3.zero, Quaternion.identity).GetComponent<MemberDetailView>();
					mdv.init(chara, Resources.Load<Sprite>(chara.getTable().image));
					mdv.setCharacterStatus(isDungeon);
					mdv.setSingleBtn(LocalizeManager.Instance.Get("スキル一覧"), delegate {
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
						GameManager.Instance.disShowDialog(delegate {
							SkillAction.showSkillList(this);
						});
					});

					ModalDialog md = GameManager.Instance.createModalDialog(canvas, parent, mdv.gameObject);
					GameManager.Instance.showDialog(md);
				});
			} else {
				// パーティ設定画面での処理
				hpSlider.gameObject.SetActive (true);
				mpSlider.gameObject.SetActive (true);
				// The party setup screen always shows full bars, since each ratio is max over max.
				hpSlider.value = (float) chara.maxHp / chara.maxHp;
				mpSlider.value = (float) chara.maxMp / chara.maxMp;

				btn.onClick.AddListener(delegate {
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                    GameObject obj = (GameObject)Resources.Load("Prefabs/MemberDetailView");
					GameObject parent = PrefabManager.Instance.gameObject;
					MemberDetailView mdv = PrefabManager.Instance.GetGameObject(obj, Vector3.zero, Quaternion.identity).GetComponent<MemberDetailView>();
					mdv.init(chara, Resources.Load<Sprite>(chara.getTable().image));
					mdv.setCharacterStatus(isDungeon);
					mdv.setLeftBtn(LocalizeManager.Instance.Get("スキル一覧"), delegate {
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
						GameManager.Instance.disShowDialog(delegate {
							SkillAction.showSkillList(this);
						});
					});
					mdv.setRightBtn(LocalizeManager.Instance.Get("メンバー交代"), delegate {
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                        GameManager.Instance.disShowDialog(delegate {
							showJobList(LocalizeManager.Instance.Get("交代") + "(" + chara.getTable().getName() + ")");
						});
					});

					ModalDialog md = GameManager.Instance.createModalDialog(canvas, parent, mdv.gameObject);
					GameManager.Instance.showDialog(md);
				});
			}
		} else {
			// An empty slot gets a black icon and hidden bars; only on the party setup screen does
			// its button open the job list to fill it.
			chara = null;
			charaIcon.sprite = null;
			charaIcon.color = new Color(0, 0, 0);
			if (hpSlider != null) {
				hpSlider.gameObject.SetActive (false);
				mpSlider.gameObject.SetActive (false);
			}

			if (scene == null && !isDungeon) {
				// メンバー設定画面での処理
				btn.onClick.AddListener(delegate {
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                    showJobList(LocalizeManager.Instance.Get("パーティメンバー設定"));
				});
			}
		}

		refreshStatusIcon();
	}

    /// <summary>
    /// Dispatches on the action chosen in the scene; any other action type ignores the click.
    /// </summary>
    void OnClickBattleAction() {
        switch(battleScene.selectAction) {
            case BattleScene.ACTION_TYPE.ATTACK:
                // 通常攻撃
                onNormalAction();
                break;

            // スキル
            case BattleScene.ACTION_TYPE.SKILL :
                onSkillAction();
				break;

			// 防御
			case BattleScene.ACTION_TYPE.DEFEND :
				onDefendAction();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Damage uses a base of 100, is doubled by charge and is clamped at 0. turnEnd runs only after
	/// the enemy's damage animation calls back.
	/// </summary>
	void onNormalAction() {
		if (!battleScene.isBattle || battleScene.isAction || actionRemainTime != 0 || chara.isDead())   return;

		battleScene.isAction = true;
		int damage = atkDamage(100, battleScene.selectEnemy);
		if (isCharge) {
			damage *= 2;
		}
		if (damage < 0)		damage = 0;
		battleScene.selectEnemy.setEffect (
			"KY_effects/Quest and RPG FX/prefab/slash1",
			"sound/soundeffect-lab/katana-slash2",
			delegate(BattleEnemy _e) {
				_e.damageEffect (damage, false, delegate {
					turnEnd ();
				});
			}
		);
	}
	/// <summary>
	/// Sets the action lock and opens the skill list; the lock stays held until turnEnd runs.
	/// </summary>
	void onSkillAction() {
		if (!battleScene.isBattle || battleScene.isAction || actionRemainTime != 0 || chara.isDead())   return;

		battleScene.isAction = true;
		SkillAction.showSkillList (this);
	}

	/// <summary>
	/// turnEnd clears isDefend, so the defend flag must be set after it, or the member would not be
	/// defending.
	/// </summary>
	void onDefendAction() {
		if (!battleScene.isBattle || battleScene.isAction || actionRemainTime != 0 || chara.isDead())   return;

		battleScene.isAction = true;
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/katana-storage2");
		turnEnd ();
		setIsDefend(true);
	}

	/// <summary>
	/// Does nothing outside battle. true makes the member ready (timer 0, mask hidden, sound).
	/// false shows a full mask and starts a fresh wait of actionSec.
	/// </summary>
	public void setActiveButton(bool active) {
		if (battleScene == null)  return;
		if (active) {
			alphaMask.gameObject.SetActive (false);
			actionRemainTime = 0;
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision16");
		} else {
			alphaMask.gameObject.SetActive (true);
			alphaMask.fillAmount = 1;
			actionRemainTime = actionSec;
		}
	}

	/// <summary>
	/// Clears per-turn flags and decrements buff counters. It calls the scene's
	/// refreshActionSpeedTime before the wait is reset from actionSec, then releases the action
	/// lock so timers resume.
	/// </summary>
	public void turnEnd() {
        if (battleScene == null)  return;
        coverTarget = -1;
		setIsDefend(false);
		isShadow = false;
		isAbsorb = false;
		isDesperate = false;
		isCharge = false;
		isCounter = false;
		chara.decrementBattleParam();
		battleScene.refreshActionSpeedTime();
		setActiveButton(false);
		battleScene.isAction = false;

		refreshDisplay();
	}

	public void refreshDisplay() {
		if (hpSlider != null && chara != null) {
			hpSlider.value = (float) chara.hp / chara.maxHp;		// 戦闘中の回復を考慮し、ターン終了時毎に更新
			mpSlider.value = (float) chara.mp / chara.maxMp;
		}
		refreshStatusIcon();
	}

	/// <summary>
	/// Stacks one cell per job, each placed at the running height. A removal cell follows if the
	/// slot is filled, and the dialog is sized to the total height.
	/// </summary>
	void showJobList(string title) {
		GameObject view = (GameObject)Resources.Load("Prefabs/ListDialog");
		GameObject parent = PrefabManager.Instance.gameObject;
		ListDialog listView = PrefabManager.Instance.GetGameObject(view, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
		listView.clearListDialog();
		float height = 0;
		GameObject cell;
		cell = createJobListCell(title, listView, height, GameDataModel.JOB_TYPE.FIGHTER);
		height += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
		cell = createJobListCell(title, listView, height, GameDataModel.JOB_TYPE.SCOUT);
		height += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
		cell = createJobListCell(title, listView, height, GameDataModel.JOB_TYPE.MAGE);
		height += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
		cell = createJobListCell(title, listView, height, GameDataModel.JOB_TYPE.HEALER);
		height += cell.transform.GetComponent<RectTransform>().sizeDelta.y;

		// メンバー外し
		if (chara != null && GameManager.Instance.nowData.PartyList.Count > 1) {
			cell = listView.addTextButtonListCell (height);
			TextButtonListCell script = cell.GetComponent<TextButtonListCell>();
			script.initCellParameter (LocalizeManager.Instance.Get("パーティから外す"), delegate(TextButtonListCell _cell) {
				GameManager.Instance.disShowDialog (delegate {
					GameManager.Instance.nowData.removePartyMember(chara);
					// Removal shifts party indices, so every slot is re-initialized with its own
					// index; without a scene, init rewires the party setup handlers.
					for (int i = 0; i < memberList.Count; i++) {
						memberList[i].init (i, canvas, memberList);
					}
				});
			}, false);
			height += cell.transform.GetComponent<RectTransform>().sizeDelta.y;
		}

		RectTransform rt = (RectTransform)listView.gameObject.transform;
		rt.sizeDelta = new Vector3 (rt.sizeDelta.x, height, 0);

		ModalDialog md = GameManager.Instance.createModalDialog(canvas, parent, listView.gameObject, title);
		GameManager.Instance.showDialog(md);
	}

	/// <summary>
	/// Candidates are the job's characters minus anyone already in the party. With no candidates
	/// the cell gets no click callback; otherwise the filtered list is captured for showCharaList.
	/// </summary>
	GameObject createJobListCell(string title, ListDialog listDialog, float listHeight, GameDataModel.JOB_TYPE job) {
		ImageTextButtonListCell jobCell = listDialog.addImageTextButtonListCell (listHeight);
		List<CharacterModel> charaList = GameManager.Instance.getCharacterList(job);

		// パーティに既に登録されているキャラを除去する
		foreach (CharacterModel character in GameManager.Instance.nowData.PartyList) {
			if (charaList.Contains (character)) {
				charaList.Remove (character);
			}
		}

		if (charaList.Count <= 0) {
			jobCell.initCellParameter (0, null, Common.getJobName(job), null, Common.getJobIcon(job), null);
		} else {
			jobCell.initCellParameter (0, null, Common.getJobName(job), null, Common.getJobIcon(job), delegate(ImageTextButtonListCell _cell) {
				GameManager.Instance.disShowDialog (delegate {
					showCharaList (title, charaList);
				});
			});
		}

		return jobCell.gameObject;
	}

	/// <summary>
	/// Each cell carries the character id, which is looked up again on selection. The delegate
	/// given to showDialog reopens the job list with the same title.
	/// </summary>
	void showCharaList(string title, List<CharacterModel> charaList) {
		GameObject view = (GameObject)Resources.Load("Prefabs/ListDialog");
		GameObject parent = PrefabManager.Instance.gameObject;
		ListDialog listView = PrefabManager.Instance.GetGameObject(view, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
		listView.clearListDialog();
		float height = 0;
		foreach (CharacterModel character in charaList) {
			ImageTextButtonListCell charaCell = listView.addImageTextButtonListCell (height);
			charaCell.initCellParameter (character.id, character.getTable().getName(), "Lv：" + character.level +
				"\nHP：" + character.hp + "/" + character.maxHp +
				"\nMP：" + character.mp + "/" + character.maxMp,
				"★" + character.rare + "/" + character.maxRare, character.getTable().icon(),
				delegate(ImageTextButtonListCell _cell){
				GameManager.Instance.disShowDialog(delegate {
					CharacterModel selectChara = GameManager.Instance.getCharacter (_cell.id);
					// chara is null here when the slot was empty, and the selected character is
					// placed in its position.
					GameManager.Instance.nowData.setPartyMember(chara, selectChara);
					for (int i = 0; i < memberList.Count; i++) {
						memberList[i].init (i, canvas, memberList);
					}
				});
			});
			height += charaCell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
		}

		RectTransform rt = (RectTransform)listView.gameObject.transform;
		rt.sizeDelta = new Vector3 (rt.sizeDelta.x, height, 0);

		ModalDialog md = GameManager.Instance.createModalDialog(canvas, parent, listView.gameObject, title);
		GameManager.Instance.showDialog(md, delegate {
			showJobList(title);
		});
	}

	/// <summary>
	/// MP is applied first. Outside battle, endAction runs at once; in battle it runs when the blue
	/// popup finishes. In both cases the bar is updated immediately.
	/// </summary>
	public void cureMPEffect(int cureMP, UnityAction endAction) {
		chara.addMp (cureMP);
		Color c = new Color (0, 0, 1, 1);

		if (battleScene == null) {
			endAction();
			mpSlider.value = (float) chara.mp / chara.maxMp;
			return;
		}

		popupDamage.start (cureMP.ToString(), c, delegate {
			endAction();
		});
		mpSlider.value = (float) chara.mp / chara.maxMp;
	}

	/// <summary>
	/// Positive damage is halved while defending, using integer division (25 becomes 12). Negative
	/// damage heals through addHp and is shown as a positive green number.
	/// </summary>
	public void damageEffect(int damage, bool isCritical, UnityAction endAction) {
		// 防御による軽減
		if (damage > 0 && isDefend) {
			damage /= 2;
		}
		chara.addHp (-damage);

		if (battleScene == null) {
			endAction ();
			hpSlider.value = (float) chara.hp / chara.maxHp;
			return;
		}

		Color c;
		if (damage > 0) {
			c = new Color (0.8f, 0, 0, 1);
		} else if (damage == 0) {
			c = new Color (0.5f, 0.5f, 0.5f, 1);
		} else {
			c = new Color (0, 0.8f, 0, 1);
			damage = -damage;
		}
		popupDamage.start (damage.ToString (), c, delegate {
			// On death, endAction runs only when checkDeadAllMember returns false.
			if (chara.isDead ()) {
				SoundManager.Instance.PlayOneShotSE ("sound/maoudamashii/explosion06");
				if (!battleScene.checkDeadAllMember ()) {
					endAction ();
				}
			} else {
				endAction ();
			}
		});
		hpSlider.value = (float) chara.hp / chara.maxHp;
	}

	/// <summary>
	/// The sound plays in every case; outside battle the callback runs immediately instead of
	/// spawning the effect.
	/// </summary>
	public void setEffect(string effectName, string soundName, UnityAction<BattleMember> endEffect) {
		if (soundName != null) {
			SoundManager.Instance.PlayOneShotSE (soundName);
		}

		if (battleScene == null) {
			if (endEffect != null) {
				endEffect (this);
			}
			return;
		}
		StartCoroutine(Effect(effectName, endEffect));
	}

	/// <summary>
	/// Spawns the prefab as a child at local origin with unit scale, then polls each frame. The
	/// callback fires only once the object compares equal to null, that is, after it is destroyed.
	/// </summary>
	IEnumerator Effect(string effectName, UnityAction<BattleMember> endEffect) {
		GameObject obj = (GameObject)Resources.Load (effectName);

		GameObject eObj = PrefabManager.Instance.GetGameObject(obj, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
		eObj.transform.SetParent(gameObject.transform);
		eObj.transform.localScale = new Vector3(1, 1, 1);
		eObj.transform.localPosition = new Vector3(0, 0, 0);

		while (eObj != null) {
			yield return null;
		}

		if (endEffect != null) {
			endEffect (this);
		}
	}

	/// <summary>
	/// A buff raises the stat by 20%, truncated; atk 7 becomes 8.
	/// </summary>
	public int Atk() {
		if (chara.atkUpCountLeft > 0)		return (int)(chara.atk * 1.2f);
		return chara.atk;
	}
	public int Def() {
		if (chara.defUpCountLeft > 0)		return (int)(chara.def * 1.2f);
		return chara.def;
	}
	public int Mag() {
		if (chara.magUpCountLeft > 0)		return (int)(chara.mag * 1.2f);
		return chara.mag;
	}
	public int Spd() {
		if (chara.spdUpCountLeft > 0)		return (int)(chara.spd * 1.2f);
		return chara.spd;
	}

	/// <summary>
	/// 通常攻撃のダメージ計算
	/// </summary>
	/// <returns>ダメージ</returns>
	/// <param name="target">対象</param>
	public int atkDamage(int point, BattleEnemy target) {
		// point is a percentage. For example, with Atk 50, enemy def 20 and point 100, the random
		// factors give a range of 91 (125 − 34) to 130 (150 − 20). The result truncates toward
		// zero and can be negative.
		return (int)(point * (Random.Range (2.5f, 3.0f) * Atk() - Random.Range(1.0f, 1.7f) * target.monster.getTable().def) / 100);
	}
	public int magDamage(int point, BattleEnemy target) {
		// Uses the same formula with Mag against the enemy's mag.
		return (int)(point * (Random.Range (2.5f, 3.0f) * Mag() - Random.Range(1.0f, 1.7f) * target.monster.getTable().mag) / 100);
	}
	public int atkmagDamage(int point, BattleEnemy target) {
		// Mag / 5 is integer division, so Atk 50 and Mag 23 give 54, weighed against the enemy's
		// mag.
		return (int)(point * (Random.Range (2.5f, 3.0f) * (Atk() + Mag() / 5) - Random.Range(1.0f, 1.7f) * target.monster.getTable().mag) / 100);
	}

    /// <summary>
    /// Keeps the flag and the optional defend icon in step.
    /// </summary>
    public void setIsDefend(bool flag) {
        isDefend = flag;
        if (defIcon != null) {
            defIcon.SetActive(flag);
        }
    }
}

/*
 * Drives one enemy slot in a timed battle: it shows the monster's sprite, name and action gauge,
 * counts down its turn timer, and, when the timer runs out, picks and plays a skill or a normal
 * attack against the party. The shared battleScene.isAction flag works as a turn lock:
 * monsterAction sets it, and the last callback of each action chain clears it and resets the
 * timer. Each action is a chain of callbacks: flash, then setEffect, then damageEffect on the
 * target, then absorb_or_counter, then the reset. Before anything else, init must assign
 * battleScene and the monster.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class BattleEnemy : MonoBehaviour {

	public MonsterModel monster;

	public Button btn;

	public GameObject selectIcon;

	public Image monsterImage;
	public Text nameTxt;
	public Slider actSlider;
	public Image actGuageImage;
	public PopupDamageText popupDamage;

	/// <summary>
	/// actionSec is the full wait between actions, and actionRemainTime is what is left of it. The
	/// slider shows the fraction that has passed.
	/// </summary>
	public float actionSec;
	public float actionRemainTime;

	public BattleScene battleScene;

	/// <summary>
	/// Invoked by the button in Start with this enemy, so it must be assigned before the first
	/// click.
	/// </summary>
	public UnityAction<BattleEnemy> selectAction;

	void Start () {
		btn.onClick.AddListener (() => {
			selectAction(this);
		});
	}

	/// <summary>
	/// The timer only runs while a battle is on, no other actor holds the isAction lock, and this
	/// monster is alive.
	/// </summary>
	void Update () {
		if (battleScene == null) {
			return;
		}

		if (!battleScene.isBattle || battleScene.isAction) {
			return;
		}

		if (monster == null || monster.isDead ()) {
			return;
		}

		if (actionRemainTime > 0) {
			//減らす
			actionRemainTime -= Time.deltaTime;
			// For example, with actionSec 4 and 1 second remaining, the slider reads 0.75.
			actSlider.value = 1 - actionRemainTime / actionSec;
			if (actionRemainTime <= 0) {
				monsterAction ();
			}
		} else {
			// When the remaining time is already zero or below, as it is on the first frame unless
			// set elsewhere, the enemy acts right away.
			monsterAction ();
		}

	}

	public void init(int id, BattleScene scene){
		battleScene = scene;

		#region 敵の設定

		// An id past the end of the dungeon's monster list leaves this slot empty and hidden.
		if (GameManager.Instance.NowDungeon.MonsterList.Count <= id) {
			monster = null;
			gameObject.SetActive (false);
		} else {
			gameObject.SetActive (true);
			monster = GameManager.Instance.NowDungeon.MonsterList [id];

			nameTxt.text = monster.getTable ().getName ();
			monsterImage.sprite = Resources.Load<Sprite> (monster.getTable().image);
			actSlider.value = 0;
		}
		// A dead monster keeps its slot but is drawn fully transparent, with its name and gauge
		// hidden.
		if (monster != null && !monster.isDead ()) {
			monsterImage.color = new Color (1, 1, 1, 1);
			nameTxt.gameObject.SetActive (true);
			actSlider.gameObject.SetActive (true);
		} else {
			monsterImage.color = new Color (1, 1, 1, 0);
			nameTxt.gameObject.SetActive (false);
			actSlider.gameObject.SetActive (false);
		}
		#endregion

		setGaugeColor ();

	}

	public void tickIcon(UnityAction action){
		selectIcon.SetActive (true);
		GameManager.Instance.DelayAction (0.35f, () => {
			selectIcon.SetActive (false);
			action();
		});
	}

	/// <summary>
	/// A negative damage value heals. It is shown in green as a positive number, while zero is
	/// shown in grey. HP is changed before the popup, so the gauge colour updates at once.
	/// endAction runs after the popup, or after the death fade if the hit killed the monster.
	/// </summary>
	public void damageEffect(int damage, bool isCritical, UnityAction endAction){
		monster.addHp (-damage);
		Color color;
		if (damage > 0) {
			color = new Color (0.8f, 0, 0, 1);
		} else if(damage == 0) {
			color = new Color (0.5f, 0.5f, 0.5f, 1);
		} else {
			color = new Color (0, 0.8f, 0, 1);
			damage = -damage;
		}

		popupDamage.start (damage.ToString (), color, () => {
			if(monster.isDead()){
				StartCoroutine(deadAnime(endAction));
			}else {
				endAction();
			}
		});

		setGaugeColor ();
	}

	void monsterAction(){
		if (!battleScene.isBattle || battleScene.isAction) {
			return;
		} 

		if (monster == null || monster.isDead ()) {
			return;
		}

		// Takes the turn lock here. Each action chain below clears it in its final callback.
		battleScene.isAction = true;
		ActionFlash (false, 0, () => {
			if(!skillAction()){
				normalAttack ();
			}
		});


	}

	/// <summary>
	/// スキル発動
	/// </summary>
	/// <returns><c>true</c>、スキル発動<c>false</c>、スキル失敗</returns>
	bool skillAction(){
		// Random.Range with ints excludes 5, so rnd is 0 to 4. That gives skill1 40%, skill2 20%,
		// skill3 20%, and 20% no skill.
		int rnd = Random.Range (0, 5);
		int type = 0;
		string skillEffect = string.Empty;
		string skillSound = string.Empty;
		if (rnd == 0 || rnd == 1) {
			type = monster.getTable ().skill1_type;
			skillEffect = monster.getTable ().skill1_effect;
			skillSound = monster.getTable ().skill1_sound;
		} else if (rnd == 2) {
			type = monster.getTable ().skill2_type;
			skillEffect = monster.getTable ().skill2_effect;
			skillSound = monster.getTable ().skill2_sound;
		} else if (rnd == 3) {
			type = monster.getTable ().skill3_type;
			skillEffect = monster.getTable ().skill3_effect;
			skillSound = monster.getTable ().skill3_sound;
		} else {
			return false;
		}

		switch (type) {
		case 0:
			//スキル未発動
			return false;
		case 1:
			//シングルATK
			skillAttack (skillEffect, skillSound, true);
			return true;
		case 2:
			//シングルMAG
			skillAttack (skillEffect, skillSound, false);
			return true;
		case 3:
			//マルチATK
			skillAllAttack (skillEffect, skillSound, true);
			return true;
		case 4:
			//マルチMAG
			skillAllAttack (skillEffect, skillSound, false);
			return true;
		case 5:
			//単体回復
			cure(skillEffect, skillSound);
			return true;
		case 6:
			//全体回復
			cureAll(skillEffect, skillSound);
			return true;
		// Revive is only used if at least one enemy slot holds a dead monster. Otherwise this
		// returns false and the caller falls back to a normal attack.
		case 7:
			//蘇生
			bool noDead = true;
			foreach (BattleEnemy enemy in battleScene.enemyList) {
				if (enemy.monster == null) {
					continue;
				}
				if (enemy.monster.isDead ()) {
					noDead = false;
					break;
				}
			}

			if (noDead) {
				return false;
			}

			reviveAll (skillEffect, skillSound);
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// 通常攻撃.
	/// </summary>
	void normalAttack(){
		BattleMember target = randomTarget ();

		// If randomTarget found no one, there are no living members, so cover never reads target
		// and returns null.
		target = cover (target);

		if (target == null || target.chara == null || target.chara.isDead ()) {
			return;
		}

		// With atk 10, def 10 and draws of 2.75 and 1.5, this gives (int)12.5 = 12. The bonus at
		// 239 adds (int)(10/1.75) = 5, for 17. A counter stance cuts that to 17*2/3 = 11 in
		// integer math.
		int damage = (int)(Random.Range (2.5f, 3f) * monster.getTable ().atk - Random.Range (1f, 1.7f) * target.Def ());
		// Doubling happens before the clamp, so a negative value is still clamped to zero.
		if (target.isDesperate) {
			damage *= 2;
		}
		if (damage < 0) {
			damage = 0;
		}

		// This bonus is added after the clamp, so any hit that is not blocked by shadow does at
		// least about half the attack stat.
		damage += (int)(monster.getTable ().atk / Random.Range (1.5f, 2f));

		if (target.isCounter) {
			damage = damage * 2 / 3;
		}

		if (target.isShadow) {
			damage = 0;
		}

		target.setEffect ("KY_effects/Quest and RPG FX/prefab/slash1", "sound/soundeffect-lab/katana-slash2",
			(_m) => {
				target.damageEffect (damage, false, () => {
     				absorb_or_counter(target, damage, true, () => {
						actSlider.value = 0;
						actionRemainTime = actionSec;
						// Lowers the defence-up count of the member that actually took the hit,
						// which may be a coverer rather than the first random pick.
						_m.chara.decrementDefUpParam();
						battleScene.isAction = false;
					});
				});
			});
	}

	/// <summary>
	/// シングルスキル攻撃.
	/// </summary>
	void skillAttack(string skillEffect, string skillSound, bool isATK){
		BattleMember target = randomTarget ();

		target = cover (target);

		if (target == null || target.chara == null || target.chara.isDead ()) {
			return;
		}

		int atk;
		int def;
		if (isATK) {
			atk = monster.getTable ().atk;
			def = target.Def ();
		} else {
			atk = monster.getTable ().mag;
			def = target.Mag ();
		}

		// Single-target skills use a higher multiplier (3.5 to 4) than normal and multi-target
		// attacks (2.5 to 3). Magic uses mag against the target's Mag instead of atk against Def.
		int damage = (int)(Random.Range (3.5f, 4f) * atk - Random.Range (1f, 1.7f) * def);

		if (target.isDesperate) {
			damage *= 2;
		}
		if (damage < 0) {
			damage = 0;
		}

		damage += (int)(atk / Random.Range (1.5f, 2f));

		if (isATK && target.isCounter) {
			damage = damage * 2 / 3;
		}

		// An absorb stance halves magic damage only, just as counter cuts only physical damage.
		if (!isATK && target.isAbsorb) {
			damage /= 2;
		}

		if (target.isShadow) {
			damage = 0;
		}

		target.setEffect (skillEffect, skillSound,
			(_m) => {
				target.damageEffect (damage, false, () => {
					if(isATK){_m.chara.decrementDefUpParam();}
					absorb_or_counter(target, damage, isATK, () => {
						actSlider.value = 0;
						actionRemainTime = actionSec;
						battleScene.isAction = false;
					});
				});
			});
	}

	/// <summary>
	/// マルチスキル攻撃.
	/// </summary>
	void skillAllAttack(string skillEffect, string skillSound, bool isATK){
		// Shared by all the closures below: the first member whose damage callback runs ends the
		// turn, and later ones only resolve their own absorb or counter.
		bool isEffected = false;
		foreach (BattleMember member in battleScene.memberList) {
			
			if (member.chara == null || member.chara.isDead ()) {
				continue;
			}

			int atk;
			int def;
			if (isATK) {
				atk = monster.getTable ().atk;
				def = member.Def ();
			} else {
				atk = monster.getTable ().mag;
				def = member.Mag ();
			}

			int damage = (int)(Random.Range (2.5f, 3f) * atk - Random.Range (1f, 1.7f) * def);
			if (member.isDesperate) {
				damage *= 2;
			}
			if (damage < 0) {
				damage = 0;
			}

			damage += (int)(atk / Random.Range (1.5f, 2f));

			if (isATK && member.isCounter) {
				damage = damage * 2 / 3;
			}

			if (!isATK && member.isAbsorb) {
				damage /= 2;
			}

			if (member.isShadow) {
				damage = 0;
			}

			member.setEffect (skillEffect, skillSound,
				(_m) => {
					_m.damageEffect (damage, false, () => {
						if(isATK){_m.chara.decrementDefUpParam();}
						if(!isEffected){
							isEffected = true;
							absorb_or_counter(_m, damage, isATK, () => {
								actSlider.value = 0;
								actionRemainTime = actionSec;
								battleScene.isAction = false;
							});
						}else{
							absorb_or_counter(_m, damage, isATK, () => {
							});
						}
					});
				});

			// Clearing the sound after the first living member means it plays once, not once per
			// target.
			skillSound = null;
		}
	}

	/// <summary>
	/// キュア.
	/// </summary>
	void cure(string skillEffect, string skillSound){
		List<BattleEnemy> targetList = new List<BattleEnemy> (battleScene.enemyList);
		BattleEnemy target = null;

		// Draws from a copy of the enemy list, dropping empty or dead slots, until a living one is
		// found. If none is left, the healer targets itself.
		while (target == null && targetList.Count > 0) {
			BattleEnemy ene = targetList [Random.Range (0, targetList.Count)];
			if (ene.monster == null || ene.monster.isDead ()) {
				targetList.Remove (ene);
                continue;
			}
			target = ene;
		}

		if (target == null || target.monster == null || target.monster.isDead()) {
			target = this;
		}

		target.setEffect (skillEffect, skillSound,
			(_e) => {
				// Heals 4 to 5 times this monster's mag, passed as negative damage.
				_e.damageEffect (-(int)(Random.Range (4f, 5f) * monster.getTable ().mag), false, () => {
					actSlider.value = 0;
					actionRemainTime = actionSec;
					battleScene.isAction = false;
				});
			});
	}

	/// <summary>
	/// 全体キュア.
	/// </summary>
	void cureAll(string skillEffect, string skillSound){
		foreach (BattleEnemy target in battleScene.enemyList) {
			
			if (target.monster == null || target.monster.isDead ()) {
				continue;
			}
			
			// Only the caster's own callback releases the turn lock. Heals on other enemies finish
			// without resetting anything.
			if (target == this) {
				target.setEffect (skillEffect, skillSound,
					(_e) => {
						_e.damageEffect (-(int)(Random.Range (3f, 4f) * monster.getTable ().mag), false, () => {
							actSlider.value = 0;
							actionRemainTime = actionSec;
							battleScene.isAction = false;
						});
					});
			} else {
				target.setEffect (skillEffect, null,
					(_e) => {
						_e.damageEffect (-(int)(Random.Range (3f, 4f) * monster.getTable ().mag), false, () => {
						});
					});
			}
			// After the first living enemy, skillSound is null, so the caster's branch gets a
			// sound only if it comes first in the list.
			skillSound = null;
		}
	}

	/// <summary>
	/// 死んでいるキャラを回復.
	/// </summary>
	void reviveAll(string skillEffect, string skillSound){
		
		// Visits every slot that holds a monster, dead or alive, not just the dead ones.
		foreach (BattleEnemy target in battleScene.enemyList) {
			
			if (target.monster == null) {
				continue;
			}
			
			if (target == this) {
				target.setEffect (skillEffect, skillSound,
					(_e) => {
						// Raises HP to half of max when it is lower. With maxHP 100 and hp 0 this
						// heals 50. With hp 70 the result is -20, which is clamped to 0, so no HP
						// is lost.
						int reviveHp = _e.monster.maxHP() / 2 - _e.monster.hp;
						if(reviveHp < 0){reviveHp = 0;}
						_e.damageEffect (-reviveHp, false, () => {
							actSlider.value = 0;
							actionRemainTime = actionSec;
							battleScene.isAction = false;
						});
					});
			} else {
				target.setEffect (skillEffect, null,
					(_e) => {
						int reviveHp = _e.monster.maxHP() / 2 - _e.monster.hp;
						if(reviveHp < 0){reviveHp = 0;}
						_e.damageEffect (-reviveHp, false, () => {
							// A revived ally is made visible again here, undoing the hidden state
							// left by init or deadAnime.
							_e.monsterImage.color = new Color (1, 1, 1, 1);
							_e.nameTxt.gameObject.SetActive (true);
							_e.actSlider.gameObject.SetActive (true);
						});
					});
			}
			skillSound = null;
		}
	}

	BattleMember randomTarget(){
		List<BattleMember> targetList = new List<BattleMember> (battleScene.memberList);
		BattleMember target = null;

		// Returns a random living party member, or null when the whole party is dead.
		while (target == null && targetList.Count > 0) {
			BattleMember candidate = targetList [Random.Range (0, targetList.Count)];
			if (candidate.chara == null || candidate.chara.isDead ()) {
				targetList.Remove (candidate);
				continue;
			}
			target = candidate;
		}

		return target;
	}

	/// <summary>
	/// Alternates darker and full-white colours six times, at counts 0 to 5, 0.08 s apart. It ends
	/// on white, then fires attackAction 0.1 s later, about 0.5 s in all. The darker shade is 0.3
	/// below the current colour on each channel.
	/// </summary>
	void ActionFlash(bool isLight, int count, UnityAction attackAction){
		Color color;
		if (isLight) {
			color = new Color (1, 1, 1, 1);
		} else {
			color = new Color (monsterImage.color.r - 0.3f, monsterImage.color.g - 0.3f, monsterImage.color.b - 0.3f, 1);
		}
	
		monsterImage.color = color;

		if (count < 5) {
			GameManager.Instance.DelayAction (0.08f, () => {
				ActionFlash (!isLight, count + 1, attackAction);
			});
		} else {
			GameManager.Instance.DelayAction (0.1f, () => {
				attackAction.Invoke();
			});
		}
	}

	public void setEffect(string effectName, string soundName, UnityAction<BattleEnemy> endEffect){

		SoundManager.Instance.PlayOneShotSE (soundName);

		StartCoroutine (Effect (effectName, endEffect));
	}

	IEnumerator Effect(string effectName, UnityAction<BattleEnemy> endEffect){
		
		// The effect is parented to the monster image and reset to its local origin and unit
		// scale, so it plays centred on this enemy.
		GameObject eObj = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load (effectName), new Vector3 (0, 0, 0), Quaternion.Euler (0, 0, 0));
		eObj.transform.SetParent (monsterImage.gameObject.transform);
		eObj.transform.localScale = new Vector3 (1, 1, 1);
		eObj.transform.localPosition = new Vector3 (0, 0, 0);

		// Waits until the spawned effect is destroyed, which Unity reports as null. Only then does
		// endEffect run, so the effect prefab decides how long the chain pauses.
		while (eObj != null) {
			yield return 0;
		}
        endEffect?.Invoke(this);
    }

	IEnumerator deadAnime(UnityAction endAction){
		SoundManager.Instance.PlayOneShotSE ("sound/maoudamashii/explosion06");
		nameTxt.gameObject.SetActive (false);
		actSlider.gameObject.SetActive (false);
		selectIcon.gameObject.SetActive (false);
		// Fades alpha by 0.1 per frame, so the fade lasts about ten frames.
		while (monsterImage.color.a > 0) {
			monsterImage.color = new Color (1, 1, 1, monsterImage.color.a - 0.1f);
			yield return 0;
		}

		if (battleScene.isBattle) {
			// Re-picks the player's target now that this enemy can no longer be selected.
			battleScene.setAutoTarget ();

		}
        endAction?.Invoke();

	}

	/// <summary>
	/// かばう.
	/// </summary>
	BattleMember cover(BattleMember target){
		BattleMember returnMember = target;

		foreach (BattleMember member in battleScene.memberList) {
			if (member.chara == null || member.chara.isDead ()) {
				continue;
			}

			// The first living member whose coverTarget matches the target's id takes the hit
			// instead. The barrier effect plays on the covered target, not on the coverer.
			if (member.coverTarget == target.partyMemberId) {
				Debug.Log (member.coverTarget + ":" + target.partyMemberId);
				target.setEffect ("KY_effects/Quest and RPG FX/prefab/barrier", "sound/soundeffect-lab/katana-storage2",
					(_m) => {
					});
				returnMember = member;
				break;
			}
		}
		return returnMember;
	}

	/// <summary>
	/// MP吸収.
	/// </summary>
	void absorb(BattleMember target, int damage, UnityAction endAct){
		// For example, damage 10 restores 2 MP. Damage 3 gives 0, which is raised to the minimum
		// of 1.
		int mp = damage / 4;
		if(mp <= 0){
			mp = 1;
		}
		target.cureMPEffect (mp, endAct);
	}

	/// <summary>
	/// カウンター.
	/// </summary>
	void counter(BattleMember target, UnityAction endAct){
		// The countering member's attack, doubled if charged, is applied back to this enemy. That
		// damage can kill it and start deadAnime before endAct runs.
		int damage = target.atkDamage (100, this);
		if (target.isCharge) {
			damage *= 2;
		}
		if (damage < 0) {
			damage = 0;
		}
			
		setEffect ("KY_effects/Quest and RPG FX/prefab/slash1", "sound/soundeffect-lab/katana-slash2",
			(_e) => {
				_e.damageEffect (damage, false, () => {
					endAct();
				});
			});
	}

	void absorb_or_counter(BattleMember target, int damage , bool isAtk, UnityAction endAct){
		// Absorb reacts only to magic and counter only to physical hits. With neither stance set,
		// the chain simply continues.
		if (!isAtk && target.isAbsorb) {
			absorb (target, damage, endAct);
			return;
		} else if (isAtk && target.isCounter) {
			counter (target, endAct);
			return;
		}
		endAct();
	}

	/// <summary>
	/// HPバー色変更.
	/// </summary>

	void setGaugeColor(){

		if (monster == null) {
			return;
		}

		// The gauge colour follows HP, not the action timer. At hp 30 of 100 the ratio 0.3 gives
		// orange. At 20% or below the gauge turns red.
		float n = (float)monster.hp/((float)monster.maxHP());

		if (n <= 0.2f) {
			actGuageImage.color = new Color (1, 0f, 0.3f, 1);
		} else if (n <= 0.5f) {
			actGuageImage.color = new Color (1, 0.5f, 0.2f, 1);
		} else {
			actGuageImage.color = new Color (0.2f, 1, 1, 1);
		}
	}
}

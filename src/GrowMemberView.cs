/*
 * Lets the player queue a number of levels of training for one character, previews the resulting
 * stats and CP, and commits them. member is the stored character, cloneMember holds the previewed
 * result, and growCount is the number of levels queued. The plus and minus listeners call
 * changeGrow and then setBtns, which rebuilds all three button listeners so their state and costs
 * follow the new count. grow saves cloneMember, deducts the CP, plays an effect, and calls init
 * again with the clone as the new base.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GrowMemberView : MonoBehaviour {

	public Image charaImage;
	public Image jobIcon;
	public Text nameText;
	public Text lv_hp_atk_spd;
	public Text mp_def_mag;
	public Text cpText;
	public Text growText;
	public Button growBtn;
	public Text growBtnText;
	public Button minusBtn;
	public Button plusBtn;
	public List<Image> rareIconList;

	private CharacterModel cloneMember;

	private CharacterModel member;

	private int growCount;

	private bool isEffect;

	// Use this for initialization
	void Start () {

	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	/// <summary>
	/// Resets the queue to zero levels with a fresh copy as preview; grow passes isGrowed true, so
	/// the portrait is left as it is.
	/// </summary>
	public void init(CharacterModel chara,bool isGrowed = false){

		member = chara;
		cloneMember = chara.Clone ();
		growCount = 0;

		if(!isGrowed){
			charaImage.sprite = Resources.Load<Sprite> (member.getTable().image);
		}
		jobIcon.sprite = Resources.Load<Sprite> (Common.getJobIcon(member.getTable().jobType));
		nameText.text = member.getTable ().getName ();
		lv_hp_atk_spd.text = member.level.ToString () + "/" + member.maxLevel () + "\n" +
		member.maxHp.ToString () + "\n" + member.atk.ToString () + "\n" + member.spd.ToString ();
		mp_def_mag.text = member.maxMp.ToString () + "\n" + member.def.ToString () + "\n" + member.mag.ToString ();
		growText.text = "("+LocalizeManager.Instance.Get("必要CP:")+nextCP (cloneMember.level)+")";
		cpText.text = LocalizeManager.Instance.Get("所持CP:") + GameManager.Instance.nowData.Cp;

		setRareIcon ();

		setBtns ();

	}
		
	public void setBtns(){
		
		setMinusBtn ();
		setPlusBtn ();
		setGrowBtn ();

	}

	/*
	 * 減少ボタン設定
	 */
	public void setMinusBtn(){

		minusBtn.onClick.RemoveAllListeners ();

		//減少できない場合は、選択不可
		if(growCount <= 0){

			minusBtn.image.color = new Color (0.5f, 0.5f, 0.5f, 1);

		}else{

			minusBtn.image.color = new Color (1, 1, 1, 1);
			minusBtn.onClick.AddListener(delegate()  {

				//エフェクト中は操作させない
				if(isEffect){

					return;

				}

				changeGrow(false);
				setBtns();
			});

		}

	}

	/*
	 * 増加ボタン設定
	 */
	public void setPlusBtn(){

		plusBtn.onClick.RemoveAllListeners ();

		//増やした後のCP
		int afterCp = 0;

		// Adds the cost of each level from the current one up to one more than is queued, to test
		// whether one more can be afforded: level 1 with one queued needs nextCP(1) + nextCP(2) =
		// 28 + 48 = 76.
		for( int i = 0; i < growCount+1;i++){

			afterCp += nextCP (member.level+i);

		}

		//増加できない場合は、選択不可
		if(cloneMember.level >= cloneMember.maxLevel() || GameManager.Instance.nowData.Cp < afterCp){

			plusBtn.image.color = new Color (0.5f, 0.5f, 0.5f, 1);

		}else{

			plusBtn.image.color = new Color (1, 1, 1, 1);
			plusBtn.onClick.AddListener(delegate()  {

				//エフェクト中は操作させない
				if(isEffect){

					return;

				}

				changeGrow(true);
				setBtns();
			});

		}

	}

	/*
	 * 訓練ボタンの設定
	 */
	public void setGrowBtn(){

		growBtn.onClick.RemoveAllListeners ();

		//使用するCP
		int useCp = 0;

		// Same sum as the plus check but without the extra level: the CP spent if training is run
		// now.
		for( int i = 0; i < growCount;i++){

			useCp += nextCP (member.level+i);

		}

		//ボタンテキスト設定
		growBtnText.text = LocalizeManager.Instance.Get("訓練実行\n(使用CP:")+useCp+")";

		//訓練ボタンを選択できるのは育成数が1以上の場合のみ
		if(growCount <= 0 ){

			growBtn.image.color = new Color (0.5f, 0.5f, 0.5f, 1);

		}else{

			growBtn.image.color = new Color (1, 1, 1, 1);
			growBtn.onClick.AddListener(delegate()  {

				//エフェクト中は操作させない
				if(isEffect){

					return;

				}

				// Set before grow; only the delayed action started in grow clears it.
				isEffect = true;

				grow();
			});

		}

	}

	/*
	 * 次のレベルアップのCP
	 */
	private int nextCP(int level){

		//レベルマックスの場合は、次のCPは0
		if (level >= member.maxLevel()) {
			return 0;
		}

		// Cost of going from level to level+1: level 1 gives 2 * 4 + 10 * 2 = 28. Levels at the
		// cap add 0, so sums past the cap stop growing.
		return (int)(System.Math.Pow (level + 1, 2.0) * 2) + (10 * (level + 1));

	}

	/*
	 * 育成数の変更
	 */
	private void changeGrow(bool isPlus){

		// 数を増加した場合は、+1する
		// 数を減少した場合は、-1する
		if(isPlus){

			growCount++;

		}else{

			growCount--;

		}

		// Each preview starts again from a copy of the stored character and applies the whole
		// count, not one step on the previous preview.
		CharacterModel clone = member.Clone ();

		// With nothing queued, the stored values are shown and the unchanged copy becomes the
		// preview.
		if (growCount <= 0) {

			//レベル、ステータス表示を戻す
			lv_hp_atk_spd.text = member.level.ToString () + "/" + member.maxLevel () + "\n" +
			member.maxHp.ToString () + "\n" + member.atk.ToString () + "\n" + member.spd.ToString ();
			mp_def_mag.text = member.maxMp.ToString () + "\n" + member.def.ToString () + "\n" + member.mag.ToString ();

		} else {
		
			// 育成数を加算
			clone.level += growCount;

			//HP
			int plus = clone.getTable ().dHp * growCount;
			// Gain is (per-level HP * count + a random 0..count) / 4 in integer division: dHp 10,
			// count 2, roll 1 gives 21 / 4 = 5. HP is capped at 9999, the other stats at 999.
			int after = member.maxHp + (plus + Random.Range (0, growCount + 1)) / 4;

			//上限値を超えないか
			if (after > 9999) {

				after = 9999;

			}

			//育成前のステータスかどうかを確認
			int before = cloneMember.maxHp;

			// Because of the random roll, a new preview could come out lower after plus or higher
			// after minus. The previous preview value is then kept, so shown stats never move
			// against the direction of the tap.
			if ( (isPlus && after < before) || (!isPlus && after > before) ) {

				clone.maxHp = before;

			} else {

				clone.maxHp = after;

			}

			//ATK
			plus = clone.getTable().dAtk*growCount;
			after = member.atk + (plus+Random.Range(0,growCount+1))/4;

			//上限値を超えないか
			if (after > 999) {

				after = 999;

			}

			//育成前のステータスかどうかを確認
			before = cloneMember.atk;

			if ( (isPlus && after < before) || (!isPlus && after > before) ) {

				clone.atk = before;

			} else {

				clone.atk = after;

			}

			//SPD
			plus = clone.getTable().dSpd*growCount;
			after = member.spd + (plus+Random.Range(0,growCount+1))/4;

			//上限値を超えないか
			if (after > 999) {

				after = 999;

			}

			//育成前のステータスかどうかを確認
			before = cloneMember.spd;

			if ( (isPlus && after < before) || (!isPlus && after > before) ) {

				clone.spd = before;

			} else {

				clone.spd = after;

			}

			//MP
			plus = clone.getTable().dMp*growCount;
			after = member.maxMp + (plus+Random.Range(0,growCount+1))/4;

			//上限値を超えないか
			if (after > 999) {

				after = 999;

			}

			//育成前のステータスかどうかを確認
			before = cloneMember.maxMp;

			if ( (isPlus && after < before) || (!isPlus && after > before) ) {

				clone.maxMp = before;

			} else {

				clone.maxMp = after;

			}

			//DEF
			plus = clone.getTable().dDef*growCount;
			after = member.def + (plus+Random.Range(0,growCount+1))/4;

			//上限値を超えないか
			if (after > 999) {

				after = 999;

			}

			//育成前のステータスかどうかを確認
			before = cloneMember.def;

			if ( (isPlus && after < before) || (!isPlus && after > before) ) {

				clone.def = before;

			} else {

				clone.def = after;

			}

			//MAG
			plus = clone.getTable().dMag*growCount;
			after = member.mag + (plus+Random.Range(0,growCount+1))/4;

			//上限値を超えないか
			if (after > 999) {

				after = 999;

			}

			//育成前のステータスかどうかを確認
			before = cloneMember.mag;

			if ( (isPlus && after < before) || (!isPlus && after > before) ) {

				clone.mag = before;

			} else {

				clone.mag = after;

			}

			// 数値表示更新
			string levelText = "<color=\"green\">" + clone.level + "</color>";
			string hpText = clone.maxHp.ToString ();
			string atkText = clone.atk.ToString ();
			string spdText = clone.spd.ToString ();
			string mpText = clone.maxMp.ToString ();
			string defText = clone.def.ToString ();
			string magText = clone.mag.ToString ();

			if (member.maxHp < clone.maxHp) {

				hpText = "<color=\"green\">" + hpText + "</color>";

			}

			if (member.atk < clone.atk) {

				atkText = "<color=\"green\">" + atkText + "</color>";

			}

			if (member.spd < clone.spd) {

				spdText = "<color=\"green\">" + spdText + "</color>";

			}

			if (member.maxMp < clone.maxMp) {

				mpText = "<color=\"green\">" + mpText + "</color>";

			}

			if (member.def < clone.def) {

				defText = "<color=\"green\">" + defText + "</color>";

			}

			if (member.mag < clone.mag) {

				magText = "<color=\"green\">" + magText + "</color>";

			}

			lv_hp_atk_spd.text = levelText + "/" + member.maxLevel () + "\n" + hpText + "\n" + atkText + "\n" + spdText;
			mp_def_mag.text = mpText + "\n" + defText + "\n" + magText;

		}

		// The preview becomes the baseline for the next comparison and is what grow saves.
		cloneMember = clone;

		growText.text = "("+LocalizeManager.Instance.Get("必要CP:")+
						nextCP(cloneMember.level)+")";

		//育成後の所持CP表示
		int resultCp = 0;

		for (int i = 0; i < growCount; i++) {

			resultCp += nextCP (member.level + i);

		}

		// Shows the CP left after paying for the queued levels.
		cpText.text = LocalizeManager.Instance.Get("所持CP:") + (GameManager.Instance.nowData.Cp-resultCp);

	}

	/*
	 * 
	 * 訓練を確定する
	 */
	private void grow(){

		//使用CP
		int useCp = 0;

		for( int i = 0; i < growCount;i++){
		
			useCp += nextCP (member.level+i);
		
		}

		//キャラクターを更新
		GameManager.Instance.nowData.saveMember (cloneMember);

		//CP使用
		GameManager.Instance.nowData.Cp -= useCp;

		//エフェクト
		PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("KY_effects/Quest and RPG FX/prefab/spellCircle2"),new Vector3(0,2.2f,0),Quaternion.Euler(0,0,-30));

		//サウンド
		SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-chant2");

		GameManager.Instance.DelayAction(3.0f, delegate(){

			isEffect = false;

		});

		// Re-initialising makes the saved clone the new base and resets the queue to zero.
		init (cloneMember,true);

	}

	/*
	 * レアアイコンの設定
	 */
	private void setRareIcon(){

		Sprite star_e = Resources.Load<Sprite> ("Images/star_e");
		Sprite star = Resources.Load<Sprite> ("Images/star");

		//表示リセット
		foreach (Image icon in rareIconList) {

			icon.gameObject.SetActive (false);

		}

		//表示設定
		int plus = 0;

		if (member.maxRare < 8) {

			plus = 1;

		}

		// Same slot offset as the break-limit view, but only one row: filled below the current
		// rarity, empty from it up to the maximum.
		for( int i = plus; i < member.maxRare+plus; i++ ){

			rareIconList [i].gameObject.SetActive (true);

			if (i-plus < member.rare ) {

				rareIconList [i].sprite = star;

			} else {

				rareIconList [i].sprite = star_e;

			}



		}

	}

}

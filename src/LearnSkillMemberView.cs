/*
 * Shows one party member's portrait, name, rarity stars and a skill's description, and turns a
 * button into a one-time purchase of that skill with CP. init must run before setRareIcon, because
 * the stars read the member that init stores. If the current CP covers the cost, a press adds the
 * skill, subtracts the cost, spawns an effect, plays a sound and refreshes the CP text. It then
 * greys the button and strips its listeners, so the same view cannot sell the skill twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LearnSkillMemberView : MonoBehaviour {

	public Image charaImage;		//キャラクター画像
	public Text nameText;			//名前テキスト

	public Text skillText;

	public Text cpTxt;
	public Button learnSkillBtn;	//学習ボタン
	public Text learnSkillBtnTxt;	//学習ボタンテキスト

	public List<Image> rareIconList; //レアアイコンリスト

	private CharacterModel member;

	private bool isEffect;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	// 管理
	public void init(CharacterModel chara,SkillTable skill){
		member = chara;

		//キャラ画像
		charaImage.sprite = Resources.Load<Sprite>(member.getTable().image);
		
		//名前テキスト
		nameText.text = member.getTable().getName();

		setRareIcon();

		//スキルテキスト
		skillText.text = "【"+skill.name+"(MP："+skill.useMp+")】\n"+ skill.getDetail();

		cpTxt.text = LocalizeManager.Instance.Get("所持CP:")+GameManager.Instance.nowData.Cp;
		int useCP = skill.needCP(member);
		learnSkillBtnTxt.text = LocalizeManager.Instance.Get("スキル修得\n(使用CP:")+useCP+")";
		
		// Clearing listeners first keeps a reused view from stacking handlers left by an earlier
		// init call.
		learnSkillBtn.onClick.RemoveAllListeners();
		// When CP is short, the button is only tinted grey and gets no listener, so pressing it
		// does nothing.
		if(GameManager.Instance.nowData.Cp < useCP){
			//タッチ無効
			learnSkillBtn.image.color = new Color(0.5f,0.5f,0.5f,1f);
		}else{
			//タッチ有効
			learnSkillBtn.image.color = new Color(1f,1f,1f,1f);
			learnSkillBtn.onClick.AddListener(()=>{
				// isEffect ignores re-entry until the 3-second DelayAction below resets it.
				if(isEffect){
					return;
				}
				isEffect = true;

				member.addSkill(skill.id);
				GameManager.Instance.nowData.Cp -= useCP;


				//エフェクト生成
				PrefabManager.Instance.GetGameObject((GameObject) Resources.Load("KY_effects/Quest and RPG FX/prefab/spellCircle2"),new Vector3(0,2.2f,0),Quaternion.Euler(0,0,-30));

				//SE再生
				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-chant2");

				GameManager.Instance.DelayAction(3,()=>{
					isEffect = false;
				});

				//cpテキスト
				cpTxt.text = LocalizeManager.Instance.Get("所持CP:")+GameManager.Instance.nowData.Cp;
				
				learnSkillBtn.onClick.RemoveAllListeners();
				learnSkillBtn.image.color = new Color(0.5f,0.5f,0.5f,1f);
				learnSkillBtnTxt.text = LocalizeManager.Instance.Get("スキル修得済み");			
			});
		}
		

		
	}

	public void setRareIcon(int rare = 0){

		//1より小さい数が入ってきた場合
		if(rare == 0){
			// A rare of 0 means "draw the member's current rarity".
			rare = member.rare;
		}


		//各アイコンをDisabledにする
		Sprite emptyStar = Resources.Load<Sprite>("Images/star_e");
		Sprite filledStar = Resources.Load<Sprite>("Images/star");

		foreach(Image star in rareIconList){
			star.gameObject.SetActive(false);
		}

		int n = 0;

		// With maxRare below 8 the row starts at slot 1, so slots n to n+maxRare-1 are shown and
		// rareIconList needs maxRare+1 entries. For example, maxRare 5 and rare 3 show slots 1–5,
		// with 1–3 filled and 4–5 empty.
		if(member.maxRare < 8){n = 1;}
		
		for(int i = n; i < member.maxRare+n; i++){
			rareIconList[i].gameObject.SetActive(true);
			
			if((i-n) < rare){
				rareIconList[i].sprite = filledStar;
			}else{
				rareIconList[i].sprite = emptyStar;
			}
		}

	}

}

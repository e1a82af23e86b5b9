/*
 * Fills a character detail screen. init stores the member and sets portrait, job icon and name;
 * setCharacterStatus then writes stats and stars, and the button setters attach actions. Either
 * one single button or a left/right pair is shown. setButton clears old listeners, sets the label,
 * and greys the button with no listener when no action is given. upRareIcon redraws the stars one
 * level short and then blinks the newest star.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// キャラ詳細画面View
/// </summary>
public class MemberDetailView : MonoBehaviour {
	
	//キャラ画像
	public Image charaImage;

	public Image jobIcon;

	//名前テキスト
	public Text nameText;
	
	//LV, HP, ATKなどのステータステキスト

	public Text lv_hp_atk_spd;
	public Text mp_def_mag;
	
	//機能ボタン
	public Button singleBtn;
	public Text singleBtnText;
	
	public Button leftBtn;
	public Text leftBtnText;
	
	public Button rightBtn;
	public Text rightBtnText;

	public List<Image> rareIconList;

	private CharacterModel member;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// キャラ編集画面の情報を初期化する
	/// </summary>
	/// <param name="chara">キャラクターデータ</param>
	public void init(CharacterModel chara,Sprite charaSprite){

		member = chara;

		//キャラ画像
		if(charaSprite == null){
			// A null sprite loads the portrait from the character table's image path; otherwise
			// the caller's sprite is used as given.
			charaImage.sprite = Resources.Load<Sprite>(member.getTable().image);
		}else{
			charaImage.sprite = charaSprite;
		}

		jobIcon.sprite = Resources.Load<Sprite>(Common.getJobIcon(member.getTable().jobType));
		
		//名前テキスト
		nameText.text = member.getTable().getName();

	}
	
	/// <summary>
	/// 機能ボタンの表示設定
	/// 引数なしの場合ボタン押下無効
	/// </summary>
	/// <param name="btnStr">ボタンテキスト</param>
	/// <param name="btnAction">ボタン押下時の処理</param>
	public void setSingleBtn(string btnStr, UnityEngine.Events.UnityAction btnAction = null){
		
		singleBtn.gameObject.SetActive(true);
		// The single button hides both side buttons, while setLeftBtn and setRightBtn hide only
		// the single button and show their own, so a pair needs both calls.
		leftBtn.gameObject.SetActive(false);
		rightBtn.gameObject.SetActive(false);
		setButton(singleBtn,singleBtnText,btnStr,btnAction);
		
	}
	
	/// <summary>
	/// 一番左側のボタンを設定する。
	/// 引数なしの場合押下無効
	/// </summary>
	/// <param name="btnStr">ボタンテキスト</param>
	/// <param name="btnAction">ボタン押下時の処理</param>
	public void setLeftBtn(string btnStr, UnityEngine.Events.UnityAction btnAction = null){
		
		singleBtn.gameObject.SetActive(false);
		leftBtn.gameObject.SetActive(true);
		
		setButton(leftBtn,leftBtnText,btnStr,btnAction);
	}
	
	/// <summary>
	/// 一番右側のボタンを設定する。
	/// 引数なしの場合押下無効
	/// </summary>
	/// <param name="btnStr">ボタンテキスト</param>
	/// <param name="btnAction">ボタン押下時の処理</param>
	public void setRightBtn(string btnStr, UnityEngine.Events.UnityAction btnAction = null){
		
		singleBtn.gameObject.SetActive(false);
		rightBtn.gameObject.SetActive(true);
		
		setButton(rightBtn,rightBtnText,btnStr,btnAction);
	}
	
	/// <summary>
	/// ボタン設定
	/// </summary>
	/// <param name="btn">ボタン</param>
	/// <param name="btnText">ボタンテキスト</param>
	/// <param name="btnStr">ボタンテキスト</param>
	/// <param name="btnAction">ボタン押下時処理</param>
	void setButton(Button  btn,Text btnText,string btnStr, UnityEngine.Events.UnityAction btnAction){
		
		// Removing listeners first means repeated calls replace the action instead of adding
		// another.
		btn.onClick.RemoveAllListeners();
		btnText.text = btnStr;
		if(btnAction == null){
			btn.image.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}else{
			btn.image.color = new Color(1f, 1f, 1f, 1f);
			btn.onClick.AddListener(btnAction);
		}
	}
	
	/// <summary>
	/// テキスト情報を初期化する
	/// </summary>
	public void setCharacterStatus(bool isDungeon = false){

		// Outside a dungeon only maxima are shown; inside one, HP and MP appear as current/max,
		// e.g. hp 30 and maxHp 50 give "30/50".
		if(!isDungeon){
			lv_hp_atk_spd.text = member.level + "/" + member.maxLevel() + "\n"
				+ member.maxHp + "\n"
					+ member.atk +"\n"
					+ member.spd;
			
			mp_def_mag.text = member.maxMp + "\n"
				+ member.def + "\n"
					+ member.mag;
		}else{
			lv_hp_atk_spd.text = member.level + "/" + member.maxLevel() + "\n"
				+ member.hp + "/" + member.maxHp + "\n"
					+ member.atk +"\n"
					+ member.spd;
			
			mp_def_mag.text =member.mp + "/" + member.maxMp + "\n"
				+ member.def + "\n"
					+ member.mag;
		}

		//職業
		jobIcon.sprite = Resources.Load<Sprite>(Common.getJobIcon(member.getTable().jobType));


		//レアアイコン
		setRareIcon();
	}


	/// <summary>
	/// Uses the same star layout as LearnSkillMemberView: 0 means the member's rarity, and maxRare
	/// below 8 shifts the row by one slot.
	/// </summary>
	public void setRareIcon(int rare = 0){
		
		//1より小さい数が入ってきた場合
		if(rare == 0){
			rare = member.rare;
		}

		
		//各アイコンをDisabledにする
		Sprite emptyStar = Resources.Load<Sprite>("Images/star_e");
		Sprite filledStar = Resources.Load<Sprite>("Images/star");

		foreach(Image star in rareIconList){
			star.gameObject.SetActive(false);
		}

		int n = 0;
		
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



	public void upRareIcon(){

		// Drawing with rare-1 leaves the newest star empty. With rare 4 and maxRare 5, n is 1,
		// slots 1–3 are filled, and tickIcon is slot 1+4-1 = 4.
		setRareIcon(member.rare-1);
		
		int n = 0;
		
		if(member.maxRare < 8){n = 1;}

		Image tickIcon = rareIconList[n+member.rare-1];

		Sprite emptyStar = Resources.Load<Sprite>("Images/star_e");
		Sprite filledStar = Resources.Load<Sprite>("Images/star");

		// Five chained 0.35-second delays show filled, empty, filled, empty, filled, ending on
		// filled after about 1.75 s.
		GameManager.Instance.DelayAction(0.35f,()=>{
			tickIcon.sprite = filledStar;
			GameManager.Instance.DelayAction(0.35f,()=>{
				tickIcon.sprite = emptyStar;
				GameManager.Instance.DelayAction(0.35f,()=>{
					tickIcon.sprite = filledStar;
					GameManager.Instance.DelayAction(0.35f,()=>{
						tickIcon.sprite = emptyStar;
						GameManager.Instance.DelayAction(0.35f,()=>{
							tickIcon.sprite = filledStar;
						});
					});
				});
			});
		});
	}
	
}

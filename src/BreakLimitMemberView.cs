/*
 * Shows one character's portrait, name, rarity stars and the player's CP, and offers a button that
 * spends CP to raise the character's rarity by one step. init stores the character and calls
 * refreshInfo, which redraws the stars and the CP text and rebuilds the button's listener. The
 * listener upgrades the character, deducts the cost, plays an effect and a sound, then calls
 * refreshInfo again so the cost and the button state match the new rarity. isEffect blocks further
 * taps until a delayed action clears it three seconds later.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class BreakLimitMemberView : MonoBehaviour {

	public Image charaImage;
	public Text nameText;
	public Button breakLimitBtn;
	public Text breakLimitBtnTxt;

	public List<Image> rareIconList;
	public List<Image> rareIconList2;

	public Text cpTxt;

	private CharacterModel member;

	private Sprite star_e;
	private Sprite star;

	private bool isEffect;

	// Use this for initialization
	void Start () {

		star_e = Resources.Load<Sprite> ("Images/star_e");
		star = Resources.Load<Sprite> ("Images/star");
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void init(CharacterModel chara){

		member = chara;

		charaImage.sprite = Resources.Load<Sprite> (member.getTable ().image);
		nameText.text = member.getTable ().getName ();

		refreshInfo ();

	}

	/*
	 * 表示情報の更新
	 */
	private void refreshInfo(){

		setRareIcon ();
		cpTxt.text = LocalizeManager.Instance.Get("所持CP:") + GameManager.Instance.nowData.Cp;

		// Listeners are cleared on every refresh so the button never holds more than one handler,
		// including one built with an old cost.
		breakLimitBtn.onClick.RemoveAllListeners ();

		// The cost grows with the square of the next rarity step: rare 2 gives (2+1)^2 * 1000 =
		// 9000 CP.
		int useCP = (int)(System.Math.Pow ((member.rare + 1), 2.0) * 1000);

		// At maximum rarity the button is greyed and gets no listener, so tapping it does nothing.
		if (member.rare == member.maxRare) {

			breakLimitBtnTxt.text = LocalizeManager.Instance.Get("上限到達");

			breakLimitBtn.image.color = new Color (0.5f, 0.5f, 0.5f, 1);

		} else {

			breakLimitBtnTxt.text = LocalizeManager.Instance.Get("限界突破\n(使用CP:") + useCP+")";

			// Too little CP greys the button and leaves it without a listener.
			if (GameManager.Instance.nowData.Cp < useCP) {

				breakLimitBtn.image.color = new Color (0.5f, 0.5f, 0.5f, 1);

			} else {

				breakLimitBtn.image.color = new Color (1, 1, 1, 1);

				breakLimitBtn.onClick.AddListener (delegate()  {

					//エフェクト演出中は操作できない
					if(isEffect){
						return;
					}

					isEffect = true;

					member.upRare ();
					// useCP is the value captured when this listener was built, which matches the
					// rarity before upgrading.
					GameManager.Instance.nowData.Cp -= useCP;

					//エフェクト
					PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("KY_effects/Quest and RPG FX/prefab/spellCircle2"),new Vector3(0,2.2f,0),Quaternion.Euler(0,0,-30));

					//サウンド
					SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-chant2");

					GameManager.Instance.DelayAction(3.0f, delegate(){

						isEffect = false;

					});

					// Redrawing here builds a new listener with the next cost, replacing the one
					// that is running.
					refreshInfo();

				});

			}

		}

	}

	/*
	 * レアアイコンの設定
	 */
	public void setRareIcon(){

		//表示リセット
		foreach (Image icon in rareIconList) {

			icon.gameObject.SetActive (false);

		}

		foreach (Image icon in rareIconList2) {

			icon.gameObject.SetActive (false);

		}

		//表示設定
		int plus = 0;

		if (member.maxRare < 8) {

			plus = 1;

		}

		// When maxRare is below 8, the stars start at slot 1 instead of 0: maxRare 5 uses slots 1
		// to 5. Both lists need at least maxRare + plus entries.
		for( int i = plus; i < member.maxRare+plus; i++ ){

			rareIconList [i].gameObject.SetActive (true);
			rareIconList2 [i].gameObject.SetActive (true);

			if (i-plus < member.rare ) {

				rareIconList [i].sprite = star;
				rareIconList2 [i].sprite = star;

			} else if(i-plus == member.rare ){

				rareIconList [i].sprite = star_e;
				rareIconList2 [i].sprite = star;

			} else {

				rareIconList [i].sprite = star_e;
				rareIconList2 [i].sprite = star_e;

			}



		}

	}

}

/*
 * Runs an animated modal dialog. show measures the content panel, picks a target background
 * height, puts the content in the scroll panel and starts opening. Update then grows the
 * background each frame until it reaches the target, and queues showedAction. disShow starts
 * closing, which shrinks the background to about 20. Closing then moves the content back to
 * rootObject, releases this object to the pool, removes it from GameManager's dialog list and
 * queues closedAction. While no animation runs, Escape on the topmost dialog or the close button
 * closes it, through closeBtnAction when one is set.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// モーダルダイアログ
/// </summary>
public class ModalDialog : MonoBehaviour {

	private enum ANIMATION_STATUS{
		NONE,
		OPEN,
		CLOSE,
	};

	//ダイアログ表示・非表示アニメーションの速度制御用フレーム数
	private const float ANIMATION_FRANE = 7f;
	
	public GameObject dialogBG;

	public GameObject dialogContents;
	public GameObject scrollPanel;

	//DialogUIRoot
	public GameObject rootObject;
	
	//ダイアログに表示したい内容をInstantiateしたオブジェクト
	public GameObject mainContentsPanel;

	//DialogContentsにアタッチされたScrollRectを取得しておく
	public ScrollRect scrollRect;

	//ダイアログの閉じるボタン
	public Button closeBtn;

	//ダイアログのタイトルテキスト
	public Text titleText;

	//非同期のbgサイズ変更のためのRecttransform
	private RectTransform dialogBGRect;

	//ダイアログ持続実行用
	private ANIMATION_STATUS animeState;

	//ダイアログ表示済み直後に実行するデリゲート
	public UnityEngine.Events.UnityAction showedAction;

	//ダイアログを閉じる際にCloseBtn押下時に呼びたいデリゲート
	public UnityEngine.Events.UnityAction closeBtnAction;

	//ダイアログクローズ後に実行するデリゲート
	public UnityEngine.Events.UnityAction closedAction;

	//表示を適用した状態でのサイズ
	private Vector2 defaultDialogBGSize = Vector2.zero;
	private float targetDialogHeight;

	void Update(){
		//入力チェック
		if(animeState == ANIMATION_STATUS.NONE){
			// GetKey is true on every held frame, but disShow moves animeState off NONE, so a held
			// key does not re-trigger while the dialog closes.
			if(Input.GetKey(KeyCode.Escape)){
				//一番上に表示しているやつかチェック
				if(GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count-1] == this){
					//ダイアログの閉じるボタンのデリゲートがあればそっち呼ぶ
					if(closeBtnAction != null){
						closeBtnAction();
					}else{
						SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
						disShow();
					}
				}
			}
		}else{
			dialogAnimation();
		}
	}

	/// <summary>
	/// ダイアログにアニメーション処理を行う
	/// </summary>
	private void dialogAnimation(){

		float nowHeight = dialogBGRect.sizeDelta.y;

		switch(animeState){
			case ANIMATION_STATUS.OPEN:
				// Each frame adds a seventh of the target. For a target of 700 the step is 100, so
				// the height goes 20, 120 … 620, and the next frame clamps to 700, taking 7
				// frames.
				if(nowHeight+(targetDialogHeight/ANIMATION_FRANE) >= targetDialogHeight){
					//アニメーションの最終フレーム
					animeState = ANIMATION_STATUS.NONE;

					dialogBGRect.sizeDelta = new Vector2(dialogBGRect.sizeDelta.x, targetDialogHeight);
					// On the final frame the content is seated in the scroll panel again with zero
					// position and unit scale.
					mainContentsPanel.transform.SetParent(scrollPanel.transform);
					mainContentsPanel.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
					((RectTransform)mainContentsPanel.transform).anchoredPosition = new Vector2(0,0);
					mainContentsPanel.transform.localScale = new Vector3(1f, 1f, 1f);
					
					//開いたダイアログ毎に実行したいコールバック
					if(showedAction != null){
						GameManager.Instance.DelayAction(0.1f, showedAction);
					}

				}else{
					//アニメーションさせる
					dialogBGRect.sizeDelta = new Vector2(dialogBGRect.sizeDelta.x, nowHeight + (targetDialogHeight/ANIMATION_FRANE));
				}
				break;
			case ANIMATION_STATUS.CLOSE:
				// The threshold of 20 matches the starting height that show gives the background.
				if(nowHeight-(targetDialogHeight/ANIMATION_FRANE) <= 20){
					animeState = ANIMATION_STATUS.NONE;
					if(mainContentsPanel != null){
						if(rootObject != null){
							mainContentsPanel.transform.SetParent(rootObject.transform);
						}
					}
					// The content is moved out to rootObject first, so it is not released to the
					// pool along with this dialog.
					PrefabManager.Instance.ReleaseGameObject(this.gameObject);

					GameManager.Instance.removeDialogList();

					if(closedAction != null){
						GameManager.Instance.DelayAction(0.1f, closedAction);
					}

					// Only showedAction is cleared; closedAction and closeBtnAction stay set on
					// the pooled object for the next use.
					showedAction = null;

				}else{
					//アニメーションさせる
					dialogBGRect.sizeDelta = new Vector2(dialogBGRect.sizeDelta.x, nowHeight - (targetDialogHeight/ANIMATION_FRANE));
				}
				break;
			case ANIMATION_STATUS.NONE:
				break;
		}

	}




	public void show(){

		dialogBGRect = (RectTransform)dialogBG.transform;
		RectTransform contentsRect = (RectTransform)dialogContents.transform;
		RectTransform scrollPanelRect = (RectTransform)scrollPanel.transform;

		//ダイアログが初期表示では表示開始する前に一回キャッシュしておく
		//画像の読み込みなどが非同期になったから
		if(defaultDialogBGSize.Equals(Vector2.zero)){
			// The size is captured only once, because after a close the background is left about
			// 20 tall and re-reading it would give the wrong target.
			defaultDialogBGSize = dialogBGRect.sizeDelta;
		}
		
		//スクロールを有効化する
		scrollRect.enabled = true;

		//tileTextをDisableにしとく
		titleText.gameObject.SetActive(false);

		//閉じる処理をここで掘る前に一回初期化しておかないと二回目以降のダイアログを開く時に重なって実行される
		closeBtn.onClick.RemoveAllListeners();

		//ダイアログのタイトルがあればタイトルテキストを考慮した計算処理を行う
		//titleTextのRectTransformが0.5秒遅れで初期化されるから、遅延設定しないとコールバックすり抜けられる。
		float titleHeight = 0;
		if(!string.IsNullOrEmpty(titleText.text)){

			GameManager.Instance.DelayAction(0.05f,()=>{
				titleText.gameObject.SetActive(true);
			});
			titleHeight =  titleText.rectTransform.sizeDelta.y;
			scrollPanelRect.anchoredPosition = new Vector2(0,-titleHeight);
		}else{
			scrollPanelRect.anchoredPosition = new Vector2(0,0);
		}


		//BGの目標サイズを決定する
		float compoHeight = ((RectTransform)mainContentsPanel.transform).sizeDelta.y - (defaultDialogBGSize.y+contentsRect.sizeDelta.y-titleHeight);
		if(compoHeight < 0){
			targetDialogHeight = defaultDialogBGSize.y + compoHeight ;
		}else{
			targetDialogHeight = defaultDialogBGSize.y;
		}

		//ダイアログBGをいつでも表示できるようにする
		scrollPanelRect.sizeDelta = new Vector2(0,-titleHeight);
		// Opening starts from a height of 20 and grows from there in dialogAnimation.
		dialogBGRect.sizeDelta = new Vector2(defaultDialogBGSize.x,20);
		dialogBGRect.anchoredPosition = new Vector2(0, targetDialogHeight/2);

		//ダイアログの中身はすぐ投入しておく
		mainContentsPanel.transform.SetParent(scrollPanel.transform);
		mainContentsPanel.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		((RectTransform)mainContentsPanel.transform).anchoredPosition = new Vector2(0,0);
		mainContentsPanel.transform.localScale = new Vector3(1f, 1f, 1f);


		//ダイアログ開くアニメーション開始
		animeState = ANIMATION_STATUS.OPEN;

		//ダイアログを閉じるボタンを常に有効にしておく
		if(closeBtnAction != null){
			closeBtn.onClick.AddListener(()=>{

				// Clicks during the open or close animation are ignored.
				if(animeState != ANIMATION_STATUS.NONE){
					return;
				}

				closeBtnAction();
			});
		}else{
			closeBtn.onClick.AddListener(()=>{
				if(animeState != ANIMATION_STATUS.NONE){
					return;
				}

				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
				disShow();
			});
		}
	}

	public void disShow(){
		//ダイアログを閉じるアニメーション開始
		animeState = ANIMATION_STATUS.CLOSE;

		GameManager.Instance.DelayAction(0.05f,()=>{
			titleText.gameObject.SetActive(false);
		});

		//スクロール移動を即座に止めておく
		scrollRect.StopMovement();
		// Disabling the ScrollRect after stopping it keeps drags from moving the content while it
		// shrinks.
		scrollRect.enabled = false;
	}


	/// <summary>
	/// ダイアログを閉じる際のデリゲートを登録する版
	/// </summary>
	/// <param name="closedAction">Closed action.</param>
	public void disShow(UnityEngine.Events.UnityAction closedAction){
		this.closedAction = closedAction;
		disShow();
	}



}

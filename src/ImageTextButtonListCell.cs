/*
 * Drives one row of a scrolling list: an image, a title, a detail text, a second text and a button
 * covering the cell. initCellParameter fills every field, tints the cell and registers the tap
 * action, the tint depending on whether an action was given. clear empties the texts and listeners
 * and hides the image so the cell can be reused for other data. The short overload passes empty
 * title and second text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/*
 * リストセル一行分の表示形式を制御するスクリプト
 * 
 * Infinite Scroll を使う際に、各セルオブジェクトにアタッチするコンポーネントです。
 */
public class ImageTextButtonListCell : MonoBehaviour {

	//表示するID
	public int id;

	//images
	public Image image;

    //texts
    public Text title;
	public HyphenationJpn detail;
	public Text detail2;

	//buttons
	public Button cellBtn;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/*
	 * 表示データをセットする
	 */
	public void initCellParameter(int id, string detail, string imagePath, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction = null){

        // Passes an empty title, so the detail gets the larger font size.
        initCellParameter(id, string.Empty, detail, string.Empty, imagePath, cellBtnAction);

    }
    public void initCellParameter(int id, string title, string detail, string detail2, string imagePath, UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction = null)
    {

        //ID
        this.id = id;

		//cellBtnがnullの場合は、選択不可にする
		if(cellBtnAction == null){

            // A null action dims the cell with a 40% black overlay in every state to show it
            // cannot be chosen.
            disableCellColor(true);

        } else {

			disableCellColor(false);

		}

		// Called even for a null action so listeners left from an earlier use of the cell are
		// removed.
		setCellBtnAction (cellBtnAction);

		//descriptionは１行で済むと見やすいので、フォントサイズを調整する。
		if(string.IsNullOrEmpty(title)){

			// Without a title the detail may use up to size 32; with one it is limited to 25.
			this.detail.maxFontSize = 32;

		}else{

			this.detail.maxFontSize = 25;

		}

        this.title.text = title;
        this.detail.SetText(detail);
        this.detail2.text = detail2;
        image.sprite = Resources.Load<Sprite>(imagePath);

		// Restores the full alpha that clear sets to zero.
		image.color = new Color(1, 1, 1, 1);

	}

    /*
	 *　リストセルを非活性化する際のカラー変更
	 */
    public void disableCellColor(bool isDisable)
    {

        ColorBlock cb = cellBtn.colors;

        if (isDisable)
        {

            cb.normalColor = new Color(0, 0, 0, 0.4f);
            cb.highlightedColor = new Color(0, 0, 0, 0.4f);
            cb.pressedColor = new Color(0, 0, 0, 0.4f);
            cb.disabledColor = new Color(0, 0, 0, 0.4f);

        }
        else
        {

            // Enabled cells are transparent and darken to 20% only while pressed.
            cb.normalColor = new Color(0, 0, 0, 0f);
            cb.highlightedColor = new Color(0, 0, 0, 0f);
            cb.pressedColor = new Color(0, 0, 0, 0.2f);
            cb.disabledColor = new Color(0, 0, 0, 0f);

        }

        cellBtn.colors = cb;

    }

	/*
	 * ボタンタップ時のアクションを登録
	 */
	public void setCellBtnAction(UnityEngine.Events.UnityAction<ImageTextButtonListCell> cellBtnAction) {

        cellBtn.onClick.RemoveAllListeners();

        //アクションが無い場合は、選択不可にする。
        if (cellBtnAction != null){

			//ボタンのリスナー登録
			cellBtn.onClick.AddListener(delegate(){

				SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

				// The handler receives the cell itself, so it can read the id set above.
				cellBtnAction(this);

			});

		}

	}

	/*
	 * クリア
	 */
	public void clear(){

		cellBtn.onClick.RemoveAllListeners ();

        title.text = String.Empty;
        detail.SetText(String.Empty);
        detail2.text = String.Empty;
        this.image.sprite = null;

		// Zero alpha keeps the image from drawing while it has no sprite.
		image.color = new Color(1, 1, 1, 0);

	}

}

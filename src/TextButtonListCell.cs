/*
 * A list cell showing text on a button, with an optional id, that hands itself to a click
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TextButtonListCell : MonoBehaviour {
  public int id;
  public HyphenationJpn detail;
  public Button cellBtn;

	void Update () {
	}
  void Start() {}

  /// <summary>
  /// Sets id and then the rest; the shorter overload leaves id as it was, so a reused cell keeps
  /// its previous id.
  /// </summary>
  public void initCellParameter(int id, string detail,UnityAction<TextButtonListCell> cellBtnAction, bool isDisable = false) {
    this.id = id;
    initCellParameter(detail, cellBtnAction, isDisable);
  }

  public void initCellParameter(string detail, UnityAction<TextButtonListCell> cellBtnAction, bool isDisable = false) {
    disableCellColor (isDisable);
    setCellBtnAction (cellBtnAction);
    this.detail.SetText (detail);
  }

  /// <summary>
  /// Only tints the button: isDisable darkens every state to 40% black but does not make it
  /// non-interactable, so the click action still runs.
  /// </summary>
  public void disableCellColor(bool isDisable) {
    ColorBlock cb = cellBtn.colors;
    if (isDisable) {
      cb.normalColor = new Color (0, 0, 0, 0.4f);
      cb.highlightedColor = new Color (0, 0, 0, 0.4f);
      cb.pressedColor = new Color (0, 0, 0, 0.4f);
      cb.disabledColor = new Color (0, 0, 0, 0.4f);
    }else {
      cb.normalColor = new Color (0, 0, 0, 0);
      cb.highlightedColor = new Color (0, 0, 0, 0);
      cb.pressedColor = new Color (0, 0, 0, 0.2f);
      cb.disabledColor = new Color (0, 0, 0, 0);
    }
    cellBtn.colors = cb;
  }

  /// <summary>
  /// Listeners are cleared first so reused cells do not collect callbacks; a null action leaves the
  /// button with none.
  /// </summary>
  public void setCellBtnAction(UnityAction<TextButtonListCell> cellBtnAction) {
    cellBtn.onClick.RemoveAllListeners ();
    if (cellBtnAction != null) {
      cellBtn.onClick.AddListener (() => {
        SoundManager.Instance.PlayOneShotSE ("sound/soundeffect-lab/decision22");
        cellBtnAction (this);
      });
    }
  }

  public void clear() {
    cellBtn.onClick.RemoveAllListeners ();
    detail.SetText (string.Empty);
  }
}

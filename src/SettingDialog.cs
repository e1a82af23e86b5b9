/*
 * Binds the settings dialog's sound toggle, language dropdown and player look picker to
 * GameManager. initSetting wires the controls and clear unwires them. initSetting calls clear
 * first, so opening the dialog again does not stack listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class SettingDialog : MonoBehaviour {
  public Toggle soundSettingToggle;
  public Dropdown languageSettingDropDown;

  public Animator player;
  public SpriteRenderer playerRender;
  public Button leftBtn;
  public Button rightBtn;

  void Start () {
  }
  /// <summary>
  /// The dropdown creates its "Dropdown List" child only while open, so this is checked every frame
  /// and that canvas is moved to the UI sorting layer.
  /// </summary>
  void Update () {
    Transform dropdownList = languageSettingDropDown.transform.FindChild ("Dropdown List");
    if (dropdownList != null) {
      Canvas dropdownListCanvas = dropdownList.GetComponent<Canvas>();
      if (dropdownListCanvas.sortingLayerName != "UI") {
        dropdownListCanvas.sortingLayerName = "UI";
      }
    }
  }

  public void initSetting() {
    this.clear();
    
    languageSettingDropDown.gameObject.SetActive (true);
    // Values are set before the listeners are added, so loading the stored values does not call
    // back into the setters.
    soundSettingToggle.isOn = GameManager.Instance.SoundSetting();
    soundSettingToggle.onValueChanged.AddListener ((bool value) => {
      GameManager.Instance.setSoundSetting(value);
    });
    languageSettingDropDown.value = GameManager.Instance.LanguageSetting();
    // Choosing a language also clears the dialog and closes it through disShowDialog.
    languageSettingDropDown.onValueChanged.AddListener ((int value) => {
      GameManager.Instance.setLanguageSetting(value);
      SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
      this.clear();
      GameManager.Instance.disShowDialog(null);
    });
    leftBtn.onClick.AddListener(leftBtnAction);
    rightBtn.onClick.AddListener(rightBtnAction);
  }

  /// <summary>
  /// Steps PlayerType down by one, wrapping from 0 to 7 across the eight PLAYER_TYPE values. The
  /// setter saves, then the matching animator controller is loaded and instantiated for the
  /// preview.
  /// </summary>
  void leftBtnAction(){
    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
    int nowType = (int)GameManager.Instance.nowData.PlayerType;
    nowType--;
    if(nowType < 0){
      nowType = 7;
    }
    GameManager.Instance.nowData.PlayerType = (GameDataModel.PLAYER_TYPE)nowType;
    player.runtimeAnimatorController = Instantiate(Resources.Load(GameDataModel.playerAnime(GameManager.Instance.nowData.PlayerType))) as RuntimeAnimatorController;
    player.SetInteger ("move_dir", 0);
  }
  /// <summary>
  /// Same as leftBtnAction but steps up, wrapping from 7 to 0.
  /// </summary>
  void rightBtnAction(){
    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
    int nowType = (int)GameManager.Instance.nowData.PlayerType;
    nowType++;
    if(nowType > 7){
      nowType = 0;
    }
    GameManager.Instance.nowData.PlayerType = (GameDataModel.PLAYER_TYPE)nowType;
    player.runtimeAnimatorController = Instantiate(Resources.Load(GameDataModel.playerAnime(GameManager.Instance.nowData.PlayerType))) as RuntimeAnimatorController;
    player.SetInteger ("move_dir", 0);
  }

  /// <summary>
  /// Also blanks the preview animator and sprite.
  /// </summary>
  public void clear() {
    soundSettingToggle.onValueChanged.RemoveAllListeners();
    languageSettingDropDown.onValueChanged.RemoveAllListeners();
    languageSettingDropDown.Hide();
    leftBtn.onClick.RemoveAllListeners();
    rightBtn.onClick.RemoveAllListeners();
    player.runtimeAnimatorController = null;
    playerRender.sprite = null;
  }

}

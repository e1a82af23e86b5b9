using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only holds the dialog's UI references and sets none of them itself.
/// </summary>
public class ConfirmDialogView : MonoBehaviour {

	public HyphenationJpn messageText;
	public Image image;

	public Button singleBtn;
	public Text singleBtnText;

	public Button leftBtn;
	public Text leftBtnText;

	public Button rightBtn;
	public Text rightBtnText;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}

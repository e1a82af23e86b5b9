using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// メッセージダイアログView
/// チュートリアルメッセージとしても使われる
/// </summary>
public class MessageDialogView : MonoBehaviour {

	//ハイフン区切りのテキストView
	public HyphenationJpn messageText;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


}

/*
 * Shows battle text either at once or typed out one character every 0.07 s, with an optional
 * callback. setMessage picks the mode and stores the callback, Update consumes the queued string,
 * and a click flushes the rest after a 0.1 s delay.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;

public class BattleMessage : MonoBehaviour {
	public Text MessageText;
	public Button MessageArea;
	string messageStr;
	float timeleft;

	public UnityEngine.Events.UnityAction messageEndAction;

	/// <summary>
	/// The timer runs every frame; when the final character is appended, the callback fires.
	/// </summary>
	void Update() {
		timeleft -= Time.deltaTime;
		if (timeleft <= 0) {
			timeleft = 0.07f;
			if (messageStr != null && messageStr.Length > 0) {
				MessageText.text += messageStr.Substring (0, 1);
				if (messageStr.Length > 1) {
					messageStr = messageStr.Substring (1);
				} else {
					messageStr = null;
					if (messageEndAction != null) {
						messageEndAction ();
					}
				}
			}
		}
	}

	void Start() {
		MessageArea.onClick.AddListener (onClickMessageArea);

	}

	/// <summary>
	/// The callback runs after the delay even if typing had already finished and invoked it.
	/// </summary>
	void onClickMessageArea() {
		GameManager.Instance.DelayAction (0.1f, delegate() {
			if (messageStr != null) {
				MessageText.text += messageStr;
				messageStr = null;
			}
			if (messageEndAction != null) {
				messageEndAction ();
			}
		});
	}

	/// <summary>
	/// justShow true shows the full text with nothing queued, so only a click triggers the
	/// callback.
	/// </summary>
	public void setMessage(string message, bool justShow = true, UnityEngine.Events.UnityAction messageEndAction = null) {
		if (justShow) {
			messageStr = null;
			MessageText.text = message;
		} else {
			messageStr = message;
			MessageText.text = string.Empty;
		}
		this.messageEndAction = messageEndAction;
	}

	public void clearMessage() {
		messageStr = null;
		MessageText.text = string.Empty;
	}
}

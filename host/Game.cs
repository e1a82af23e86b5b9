/*
 * Runs the game without a player: Start installs the prefab table and scene builder and loads
 * StartScene, and Frame, Wait, CatchUp and WaitUntil advance EngineLoop by fixed steps or by the
 * clock. Screen walks the live object tree to print the scene as text, and it ends by calling
 * Controls, which stores the numbered list in shown. Tap, SetValue, Down, Up and Command look
 * numbers up in that stored list, so a number always means a control from the list printed last.
 * Usable rechecks each control when it is used, against the topmost open dialog. held keeps
 * pressed pads so they can still be released behind a dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Unity's part: builds the scenes, runs the frames, reads the screen as text and taps its controls.
/// The console (Program) and the tests drive the game through this class.
/// </summary>
public class Game
{
	// NTP の代わり。プロセスに一つ
	public static NtpServer ntp;

	// 固定ステップ (テスト) の1フレームの長さ
	public float step = 1f / 30f;
	// true なら wait は実時間で進む (コンソール)
	public bool realTime;
	// コマンドの後に流すフレームの秒数
	public float settle = 0.5f;
	// 固定ステップで1フレームごとに譲る時間 (NTP のスレッドなどが進めるように)
	public int sleepPerFrameMs = 1;

	// 最後に見せた操作の一覧 (番号はこれを指す)
	private List<Control> shown;
	// 押したままの方向パッド (ダイアログが開いても離せるように一覧に残す)
	private List<EventTrigger> held = new List<EventTrigger>();

	/// <summary>
	/// One usable control of the screen, as listed with a number.
	/// </summary>
	public class Control
	{
		/// <summary>
		/// CollectControls chooses the kind. The button field is used for the kinds button, cell,
		/// member and enemy, while toggle, dropdown and pad each have their own field.
		/// </summary>
		public string kind;		// button, cell, member, enemy, toggle, dropdown, pad
		public string name;		// object name
		public string label;	// texts shown on it
		/// <summary>
		/// Set from onClick.listenerCount being 0; Tap still invokes such a button.
		/// </summary>
		public bool noAction;	// a button with no listener
		public Button button;
		public Toggle toggle;
		public Dropdown dropdown;
		public EventTrigger pad;

		public override string ToString()
		{
			string s = kind + " " + label;
			// A label of "<name>" was made from the object name when no text was found, so the
			// name is not added twice. With label "OK" and name "OkBtn" this prints "button OK
			// <OkBtn>".
			if (label != "<" + name + ">") {
				s += " <" + name + ">";
			}
			if (noAction) {
				s += " (no action)";
			}
			return s;
		}
	}

	/// <summary>
	/// Starts the NTP stand-in once per process and points GameManager at it, unless NTP_HOST is
	/// already set.
	/// </summary>
	public static void StartNtp()
	{
		// An NTP_HOST already in the environment wins: no server is started and neither variable
		// is touched.
		if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("NTP_HOST"))) return;
		if (ntp == null) {
			// Constructed with 0; NTP_PORT publishes whatever ntp.Port reports afterward.
			ntp = new NtpServer(0);
		}
		// The variables are process-wide, so any later call returns at the first check.
		Environment.SetEnvironmentVariable("NTP_HOST", "127.0.0.1");
		Environment.SetEnvironmentVariable("NTP_PORT", ntp.Port.ToString(CultureInfo.InvariantCulture));
	}

	public static void StopNtp()
	{
		// Does nothing when no server was started here, and it leaves NTP_HOST and NTP_PORT set.
		if (ntp == null) return;
		ntp.Stop();
		ntp = null;
	}

	/// <summary>
	/// Sets up the prefab table and the scene builder and loads StartScene (built at the first
	/// frame). Application's folders come from the environment (UNITY_PERSISTENT_DATA_PATH,
	/// UNITY_DATA_PATH).
	/// </summary>
	public void Start()
	{
		// Runs before the scene load, so the environment variables are in place before any scene
		// object exists.
		StartNtp();
		// Both hooks must be set before LoadScene, because loading asks the builder to make the
		// named scene.
		Resources.prefabs = PrefabTable.Build;
		UnityEngine.SceneManagement.SceneManager.builder = Scenes.Build;
		UnityEngine.SceneManagement.SceneManager.LoadScene("StartScene");
		// This first step builds the loaded scene, so SceneName and Screen see StartScene as soon
		// as Start returns.
		Frame(step);
	}

	/// <summary>
	/// Quits as the player does (OnApplicationQuit) and starts again in StartScene, on the same
	/// folders.
	/// </summary>
	public void Restart()
	{
		// Order matters: Quit reaches the running scene before EngineLoop.Reset clears it. shown
		// is dropped because its controls belong to the old objects, and Get would otherwise hand
		// them out.
		Quit();
		EngineLoop.Reset();
		shown = null;
		Start();
	}

	// OnApplicationQuit を送る
	public void Quit()
	{
		EngineLoop.Quit();
	}

	// 1フレーム
	public void Frame(float deltaTime)
	{
		EngineLoop.Step(deltaTime);
	}

	/// <summary>
	/// Lets seconds of frames run: fixed steps, or the clock when realTime.
	/// </summary>
	public void Wait(float seconds)
	{
		if (realTime) {
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0;
			// Each frame gets the real time since the previous one, about 15 ms plus the frame's
			// own cost, so wait 0.5 runs roughly 30 frames. A wait of 0 runs no frame.
			while (clock.Elapsed.TotalSeconds < seconds) {
				Thread.Sleep(15);
				double now = clock.Elapsed.TotalSeconds;
				Frame((float)(now - last));
				last = now;
			}
		} else {
			// Without realTime the time is covered by fixed steps, so the result does not depend
			// on the host's speed.
			CatchUp(seconds);
		}
	}

	/// <summary>
	/// Runs fixed steps for seconds that have already passed (the console's time between commands).
	/// </summary>
	public void CatchUp(float seconds)
	{
		// Rounded to the nearest whole frame: with step 1/30, 0.5 s gives 15 frames and 0.01 s
		// gives 0.
		int frames = (int)Math.Round(seconds / step);
		for (int i = 0; i < frames; i++) {
			Frame(step);
			// The sleep applies only in fixed-step mode; in real time the console's catch-up
			// frames run back to back.
			if (!realTime && sleepPerFrameMs > 0) Thread.Sleep(sleepPerFrameMs);
		}
	}

	/// <summary>
	/// Runs frames until the condition holds or maxSeconds of frames have run.
	/// </summary>
	public bool WaitUntil(Func<bool> condition, float maxSeconds)
	{
		// The condition is checked before each frame and once more after the loop. A condition
		// true at entry returns with no frame run; with maxSeconds 1 and step 1/30, about 30
		// frames run at most.
		for (float t = 0; t < maxSeconds; t += step) {
			if (condition()) return true;
			Frame(step);
			// Unlike CatchUp, this sleeps whenever sleepPerFrameMs is positive, in real-time mode
			// too.
			if (sleepPerFrameMs > 0) Thread.Sleep(sleepPerFrameMs);
		}
		return condition();
	}

	public bool WaitForScene(string name, float maxSeconds)
	{
		return WaitUntil(() => SceneName() == name, maxSeconds);
	}

	public string SceneName()
	{
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
	}

	//================================================================================
	// 操作
	//================================================================================

	/// <summary>
	/// The controls usable now, in screen order (numbered from 1). Remembered: numbers given to
	/// Tap/SetValue/Down/Up refer to the last list shown.
	/// </summary>
	public List<Control> Controls()
	{
		List<Control> list = new List<Control>();
		// While a dialog is open only the topmost one is walked. onScreen is already true there,
		// so its contents count whether or not a Canvas lies above them.
		ModalDialog top = TopDialog();
		if (top != null) {
			CollectControls(top.transform, list, true);
			// Pads pressed earlier stay listed behind the dialog so Up can reach them. Null or
			// inactive ones are skipped but stay in held.
			foreach (EventTrigger pad in held) {
				if (pad != null && pad.gameObject.activeInHierarchy) list.Add(new Control { kind = "pad", name = pad.name, pad = pad, label = PadLabel(pad) + " (held)" });
			}
		} else {
			// Without a dialog every active root is walked; onScreen starts false and turns true
			// below an enabled Canvas.
			foreach (Transform root in Roots()) {
				CollectControls(root, list, false);
			}
		}
		// Stored even when empty. Get uses this exact list, so numbers stay tied to what was last
		// printed even if the screen has changed since.
		shown = list;
		return list;
	}

	/// <summary>
	/// The number of the first control whose label (or object name) is text; else whose label
	/// starts with text; else contains it. 0 when none.
	/// </summary>
	public int Find(string text)
	{
		// Calling Find refreshes shown, so later numbers refer to this new list.
		List<Control> list = Controls();
		// Three passes set the precedence: exact label or object name, then prefix, then
		// substring, and within a pass the first control in screen order wins. With labels
		// "Attack" and "Attack All", the text "Attack" matches the first control in pass 0, while
		// "All" is only found in pass 2.
		for (int pass = 0; pass < 3; pass++) {
			for (int i = 0; i < list.Count; i++) {
				string label = list[i].label;
				if (pass == 0 ? label == text || list[i].name == text : pass == 1 ? label.StartsWith(text, StringComparison.Ordinal) : label.Contains(text)) return i + 1;
			}
		}
		return 0;
	}

	public bool Tap(string text)
	{
		// Find gives 0 when nothing matches, and Get rejects 0, so Tap returns false.
		return Tap(Find(text));
	}

	/// <summary>
	/// Taps a button or list cell: invokes its onClick if it is still usable, and the mouse
	/// button goes down in the next frame.
	/// </summary>
	public bool Tap(int number)
	{
		Control c = Get(number);
		// A control that has left the screen, has lost interactability or has fallen behind a
		// newer dialog since it was listed is refused here.
		if (c == null || c.button == null || !Usable(c)) return false;
		Input.mouseDownThisFrame = true;
		// Only onClick's listeners run; no pointer events are sent to the button.
		c.button.onClick.Invoke();
		return true;
	}

	/// <summary>
	/// Sets a toggle (on/off) or a dropdown (index or option text); this fires onValueChanged.
	/// </summary>
	public bool SetValue(int number, string value)
	{
		Control c = Get(number);
		if (c == null || !Usable(c)) return false;
		// Trimmed so that " on " still matches.
		value = value.Trim();
		if (c.toggle != null) {
			// Case-insensitive, so "ON", "True" and "1" all mean on; any other word fails and
			// changes nothing.
			string v = value.ToLowerInvariant();
			bool on;
			if (v == "on" || v == "true" || v == "1") on = true;
			else if (v == "off" || v == "false" || v == "0") on = false;
			else return false;
			Input.mouseDownThisFrame = true;
			c.toggle.isOn = on;
			return true;
		}
		if (c.dropdown != null) {
			int index;
			// A number is taken as the index. Otherwise the text must equal an option exactly:
			// with options 日本語 and English, "English" gives 1. An option whose text is itself a
			// number can only be chosen by its index.
			if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index)) {
				index = c.dropdown.options.FindIndex(o => o.text == value);
			}
			// Catches the -1 from FindIndex and out-of-range numbers, such as 2 when there are two
			// options.
			if (index < 0 || index >= c.dropdown.options.Count) return false;
			Input.mouseDownThisFrame = true;
			c.dropdown.value = index;
			return true;
		}
		// Buttons and pads take no value, so they fail here.
		return false;
	}

	// 方向パッドを押す
	public bool Down(int number)
	{
		return Press(number, EventTriggerType.PointerDown);
	}

	// 方向パッドを離す
	public bool Up(int number)
	{
		return Press(number, EventTriggerType.PointerUp);
	}

	private bool Press(int number, EventTriggerType type)
	{
		Control c = Get(number);
		// 離すのは押した指: 押している間に開いたダイアログの後ろでも届く
		if (c == null || c.pad == null || !(type == EventTriggerType.PointerUp ? c.pad.gameObject.activeInHierarchy : Usable(c))) return false;
		if (type == EventTriggerType.PointerDown) Input.mouseDownThisFrame = true;
		// Removing first keeps held free of duplicates: a second Down moves the pad to the end,
		// and Up takes it out.
		held.Remove(c.pad);
		if (type == EventTriggerType.PointerDown) held.Add(c.pad);
		// コールバックが triggers を書き換えるので写しを回す
		foreach (EventTrigger.Entry e in c.pad.triggers.ToArray()) {
			if (e.eventID == type) {
				// Every entry for this event runs, in list order, with null as the event data, so
				// callbacks get no pointer position.
				e.callback.Invoke(null);
			}
		}
		return true;
	}

	/// <summary>
	/// The phone's back key: Escape held for one frame.
	/// </summary>
	public void Back()
	{
		// Escape is held for exactly one frame, so a key check in that frame sees it. Back runs no
		// settle frames itself; Command adds them.
		Input.keysHeld.Add(KeyCode.Escape);
		Frame(step);
		Input.keysHeld.Remove(KeyCode.Escape);
	}

	/// <summary>
	/// Runs one console command (number, "N value", "N down", "N up", "wait S", "back"), then the
	/// settle frames unless it was a wait. Returns a message when the command could not be done,
	/// else null.
	/// </summary>
	public string Command(string line)
	{
		// At most two pieces, the first word and the rest, so an option text with spaces stays
		// whole: "3 English" gives "3" and "English".
		string[] w = line.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
		// A blank line does nothing and runs no frames.
		if (w.Length == 0) return null;
		string error = null;
		int n;
		if (w[0] == "wait") {
			float s;
			// Negative or unreadable seconds get the usage text. The number always uses '.' as the
			// decimal point, whatever the host culture.
			if (w.Length < 2 || !float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out s) || s < 0) {
				return "usage: wait SECONDS";
			}
			// wait returns here, skipping the settle frames.
			Wait(s);
			return null;
		} else if (w[0] == "back") {
			Back();
		} else if (int.TryParse(w[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) {
			string arg = w.Length > 1 ? w[1].Trim() : "";
			// The number is looked up in the last shown list before acting. An unknown number
			// returns "no control N" at once, with no frames run.
			Control c = Get(n);
			bool done;
			if (c == null) {
				return "no control " + n;
			} else if (arg == "") {
				done = Tap(n);
			} else if (arg == "down") {
				done = Down(n);
			} else if (arg == "up") {
				done = Up(n);
			} else {
				done = SetValue(n, arg);
			}
			// A known control that refused still gets the settle frames below, and the message
			// describes it through ToString.
			if (!done) error = "cannot do that with " + n + " now (" + c + ")";
		} else {
			// Unknown words get the help text with no frames. "quit" is listed, but the console
			// loop handles it before Command is called.
			return "commands: N | N VALUE | N down | N up | wait S | back | quit";
		}
		// The settle frames let a tap's effects play out before the next Screen.
		Wait(settle);
		return error;
	}

	private Control Get(int number)
	{
		// If nothing has been listed yet, list now so that numbers have a meaning.
		if (shown == null) Controls();
		if (number < 1 || number > shown.Count) return null;
		return shown[number - 1];
	}

	// まだ使えるか (表示中で、開いているダイアログの後ろに隠れていない)
	private bool Usable(Control c)
	{
		// The component tested for activity is the first one present among button, toggle,
		// dropdown and pad. Pads are not Selectable, so for them s is null and only the activity
		// and dialog checks apply.
		Component comp = c.button != null ? (Component)c.button : c.toggle != null ? (Component)c.toggle : c.dropdown != null ? (Component)c.dropdown : c.pad;
		if (comp == null || !comp.gameObject.activeInHierarchy) return false;
		Selectable s = c.button != null ? (Selectable)c.button : c.toggle != null ? (Selectable)c.toggle : c.dropdown;
		if (s != null && (!s.enabled || !s.interactable)) return false;
		ModalDialog top = TopDialog();
		// With a dialog open, the control must sit inside the topmost dialog; controls of lower
		// dialogs or of the scene fail.
		return top == null || IsUnder(comp.transform, top.transform);
	}

	//================================================================================
	// 画面
	//================================================================================

	/// <summary>
	/// The screen as text: scene, BGM, dialogs, party and enemies, the dungeon floor, other texts
	/// and the numbered controls.
	/// </summary>
	public string Screen()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("== ").Append(SceneName()).Append(" ==");
		// The clip name shows only while it plays; a stopped or missing clip prints "-".
		SoundManager sound = UnityEngine.Object.FindObjectOfType<SoundManager>();
		if (sound != null && sound.bgm != null) {
			AudioSource bgm = sound.bgm;
			sb.Append("  BGM: ").Append(bgm.clip != null && bgm.isPlaying ? bgm.clip.name : "-");
			sb.Append(bgm.mute ? "  (sound off)" : "  (sound on)");
		}
		sb.AppendLine();

		List<Transform> roots = Roots();
		GameManager gm = Manager();
		// Every open dialog is printed, bottom first, not only the top one that Controls uses.
		List<ModalDialog> dialogs = gm != null ? gm.modalDialogList : new List<ModalDialog>();
		foreach (ModalDialog d in dialogs) {
			if (d == null) continue;
			string title = d.titleText != null ? OneLine(d.titleText.text) : "";
			sb.Append("[dialog]").AppendLine(title == "" ? "" : " " + title);
			List<string> texts = new List<string>();
			// The children are walked rather than the dialog itself, because CollectTexts stops at
			// any object carrying ModalDialog. lines keeps line breaks, and each line is then
			// indented. The title Text is skipped because the header already shows it.
			for (int i = 0; i < d.transform.childCount; i++) {
				CollectTexts(d.transform.GetChild(i), texts, d.titleText, true, false, true);
			}
			foreach (string t in texts) {
				foreach (string l in t.Split('\n')) sb.Append("  ").AppendLine(l);
			}
			SettingDialog setting = d.GetComponentInChildren<SettingDialog>();
			// The look line names the animator controller of the settings dialog's player preview.
			if (setting != null && setting.player != null && setting.player.runtimeAnimatorController != null) {
				sb.Append("  look: ").AppendLine(setting.player.runtimeAnimatorController.name);
			}
		}

		List<BattleMember> members = new List<BattleMember>();
		List<BattleEnemy> enemies = new List<BattleEnemy>();
		foreach (Transform root in roots) {
			// Only active objects under an enabled Canvas are gathered, so party slots on a hidden
			// canvas are left out; members are numbered in tree order.
			Collect(root, members, false);
			Collect(root, enemies, false);
		}
		if (members.Count > 0) {
			sb.AppendLine("party:");
			for (int i = 0; i < members.Count; i++) {
				sb.Append("  ").Append(i + 1).Append(". ").AppendLine(MemberLine(members[i]));
			}
		}
		BattleScene battle = UnityEngine.Object.FindObjectOfType<BattleScene>();
		if (battle != null && battle.isBattle) {
			sb.Append("battle: action ").AppendLine(battle.selectAction.ToString());
		}
		if (enemies.Count > 0) {
			sb.AppendLine("enemies:");
			foreach (BattleEnemy e in enemies) {
				sb.Append("  ").Append(e.nameTxt != null ? e.nameTxt.text : e.name);
				// The value is clamped to 0..1 before scaling, so 0.456 prints 46% and 1.2 prints
				// 100%.
				if (e.actSlider != null) sb.Append("  gauge ").Append((int)Math.Round(Math.Max(0f, Math.Min(1f, e.actSlider.value)) * 100)).Append("%");
				if (e.monster != null && e.monster.isDead()) sb.Append("  (defeated)");
				// (target) marks the enemy that the battle currently has selected.
				if (e.battleScene != null && e.battleScene.selectEnemy == e) sb.Append("  (target)");
				sb.Append(Popup(e.popupDamage));
				sb.AppendLine();
			}
		}

		AppendMap(sb);

		List<string> background = new List<string>();
		foreach (Transform root in roots) {
			// Background texts skip dialogs, controls, party members and enemies, which have their
			// own sections, and each text is flattened to one line.
			CollectTexts(root, background, null, false);
		}
		if (background.Count > 0) {
			sb.Append("texts: ").AppendLine(string.Join(" | ", background.ToArray()));
		}

		// Screen ends by calling Controls, so printing the screen also resets the numbering that
		// the next command uses.
		List<Control> controls = Controls();
		sb.AppendLine("controls:");
		for (int i = 0; i < controls.Count; i++) {
			sb.Append("  ").Append(i + 1).Append(". ").AppendLine(controls[i].ToString());
		}
		return sb.ToString();
	}

	private static string MemberLine(BattleMember m)
	{
		CharacterModel c = m.chara;
		// A slot without a character prints (empty).
		if (c == null) return "(empty)";
		StringBuilder sb = new StringBuilder();
		sb.Append(c.getTable().getName()).Append(" Lv").Append(c.level);
		sb.Append("  HP ").Append(c.hp).Append("/").Append(c.maxHp);
		sb.Append("  MP ").Append(c.mp).Append("/").Append(c.maxMp);
		// (down) takes precedence over (ready). Ready means a battle is running and the member's
		// action timer has reached zero.
		if (c.isDead()) {
			sb.Append("  (down)");
		} else if (m.battleScene != null && m.battleScene.isBattle && m.actionRemainTime <= 0) {
			sb.Append("  (ready)");
		}
		if (m.isDefend) sb.Append("  (defending)");
		// Each buff count shows only while it is positive, e.g. "ATK+ 2" when atkUpCountLeft is 2.
		if (c.atkUpCountLeft > 0) sb.Append("  ATK+ ").Append(c.atkUpCountLeft);
		if (c.defUpCountLeft > 0) sb.Append("  DEF+ ").Append(c.defUpCountLeft);
		if (c.magUpCountLeft > 0) sb.Append("  MAG+ ").Append(c.magUpCountLeft);
		if (c.spdUpCountLeft > 0) sb.Append("  SPD+ ").Append(c.spdUpCountLeft);
		sb.Append(Popup(m.popupDamage));
		return sb.ToString();
	}

	// 出ている数字 (ダメージ・回復)
	private static string Popup(PopupDamageText popup)
	{
		if (popup == null || !popup.gameObject.activeInHierarchy) return "";
		StringBuilder sb = new StringBuilder();
		// The five word slots are joined in order, using only those that are visible with non-zero
		// alpha, so a faded-out popup prints nothing.
		foreach (Text w in new[] { popup.Word1, popup.Word2, popup.Word3, popup.Word4, popup.Word5 }) {
			if (w != null && w.gameObject.activeInHierarchy && w.enabled && w.color.a > 0) sb.Append(w.text);
		}
		return sb.Length > 0 ? "  popup " + sb : "";
	}

	// プレイヤーのまわりの階層。上 = LU (x+1)、右 = RU (y+1)、下 = RD、左 = LD
	private void AppendMap(StringBuilder sb)
	{
		DungeonScene scene = UnityEngine.Object.FindObjectOfType<DungeonScene>();
		if (scene == null || !scene.gameObject.activeInHierarchy || scene.mapManager == null) return;
		// A hidden dungeon canvas hides the map as well.
		if (scene.canvas != null && !scene.canvas.activeInHierarchy) return;
		MapManager map = scene.mapManager;
		if (map.mapList == null || map.mapList.Count == 0) return;
		GameManager gm = Manager();
		if (gm == null || gm.NowDungeon == null || gm.NowDungeon.MapTokenModelList == null) return;
		// The position comes from GameManager, not from the player object.
		int px = gm.NowX();
		int py = gm.NowY();
		// R = 6 gives a 13 by 13 window centred on the player.
		const int R = 6;
		sb.AppendLine("floor (up=LU right=RU down=RD left=LD; @ you, # wall, . floor, > down, < up, H/M/C/X crystals, B boss):");
		// Rows count x downward and columns count y upward, so the tile at (px+1, py) lands
		// directly above '@', in the row printed before it.
		for (int x = px + R; x >= px - R; x--) {
			sb.Append("  ");
			for (int y = py - R; y <= py + R; y++) {
				sb.Append(MapChar(map, x, y, px, py));
			}
			sb.AppendLine();
		}
	}

	private static char MapChar(MapManager map, int x, int y, int px, int py)
	{
		// '@' is checked first, so it hides whatever tile the player stands on.
		if (x == px && y == py) return '@';
		// Anything outside the 50 by 50 grid prints blank, so getMapToken is only asked for
		// in-range coordinates.
		if (x < 0 || y < 0 || x >= 50 || y >= 50) return ' ';
		MapToken t = map.getMapToken(x, y);
		if (t == null || t.model == null) return ' ';
		MapTokenModel m = t.model;
		// The checks run in order, so a tile with several flags shows the first: wall before
		// stairs, stairs before crystals, crystals before boss.
		if (m.isWall) return '#';
		if (m.isDownStair) return '>';
		if (m.isUpStair) return '<';
		if (m.isChangeCrystal) return 'X';
		if (m.isHpCrystal) return 'H';
		if (m.isMpCrystal) return 'M';
		if (m.isCpCrystal) return 'C';
		if (m.isBoss) return 'B';
		return '.';
	}

	//================================================================================
	// 木をたどる
	//================================================================================

	// GameManager (まだ無ければ null。Instance のログを出さない)
	private static GameManager Manager()
	{
		return UnityEngine.Object.FindObjectOfType<GameManager>() != null ? GameManager.Instance : null;
	}

	// 一番上に開いているダイアログ
	private static ModalDialog TopDialog()
	{
		GameManager gm = Manager();
		if (gm == null || gm.modalDialogList.Count == 0) return null;
		// The last entry of modalDialogList is taken as the topmost dialog; Controls and Usable
		// both rely on this.
		return gm.modalDialogList[gm.modalDialogList.Count - 1];
	}

	// シーンの根 (作られた順)
	private static List<Transform> Roots()
	{
		List<Transform> roots = new List<Transform>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
			// Only active roots are kept, so an inactive root such as a hidden battle object is
			// left out with its whole tree.
			if (t.parent == null && t.gameObject.activeInHierarchy) roots.Add(t);
		}
		return roots;
	}

	private static bool IsUnder(Transform t, Transform root)
	{
		// t itself counts, so a dialog's own transform is under the dialog.
		for (; t != null; t = t.parent) {
			if (t == root) return true;
		}
		return false;
	}

	// キャンバスの下にあるものだけが画面に出る
	private static bool OnScreen(GameObject go, bool onScreen)
	{
		// Once true, it stays true for every descendant, even below a disabled Canvas.
		if (onScreen) return true;
		Canvas canvas = go.GetComponent<Canvas>();
		return canvas != null && canvas.enabled;
	}

	private static void Collect<T>(Transform t, List<T> list, bool onScreen) where T : Component
	{
		if (!t.gameObject.activeInHierarchy) return;
		onScreen = OnScreen(t.gameObject, onScreen);
		T c = t.GetComponent<T>();
		if (c != null && onScreen) list.Add(c);
		for (int i = 0; i < t.childCount; i++) {
			Collect(t.GetChild(i), list, onScreen);
		}
	}

	private static void CollectControls(Transform t, List<Control> list, bool onScreen)
	{
		if (!t.gameObject.activeInHierarchy) return;
		GameObject go = t.gameObject;
		onScreen = OnScreen(go, onScreen);
		// An off-canvas object contributes nothing itself, but its children are still searched
		// because a Canvas may sit deeper.
		if (!onScreen) {
			for (int i = 0; i < t.childCount; i++) {
				CollectControls(t.GetChild(i), list, false);
			}
			return;
		}

		Button b = go.GetComponent<Button>();
		// Disabled or non-interactable buttons are left out, so the numbers shift when a button
		// greys out.
		if (b != null && b.enabled && b.interactable) {
			Control c = new Control { kind = "button", name = go.name, button = b };
			// The label source is picked in this order: image-text cell, text cell, party member,
			// enemy, then the texts under the button. Each lookup takes the nearest ancestor of
			// its type and accepts it only if that ancestor owns this very button.
			ImageTextButtonListCell cell1 = CellOf<ImageTextButtonListCell>(t, b);
			TextButtonListCell cell2 = CellOf<TextButtonListCell>(t, b);
			BattleMember member = Owner<BattleMember>(t, m => m.btn == b);
			BattleEnemy enemy = Owner<BattleEnemy>(t, e => e.btn == b);
			if (cell1 != null) {
				c.kind = "cell";
				c.label = Join(cell1.title != null ? cell1.title.text : null, cell1.detail != null ? cell1.detail.str : null, cell1.detail2 != null ? cell1.detail2.text : null);
			} else if (cell2 != null) {
				c.kind = "cell";
				c.label = Join(cell2.detail != null ? cell2.detail.str : null);
			} else if (member != null) {
				c.kind = "member";
				c.label = member.chara != null ? member.chara.getTable().getName() : "(empty)";
			} else if (enemy != null) {
				c.kind = "enemy";
				c.label = enemy.nameTxt != null ? OneLine(enemy.nameTxt.text) : "";
			} else {
				List<string> texts = new List<string>();
				CollectTexts(t, texts, null, true, true);
				c.label = string.Join(" / ", texts.ToArray());
			}
			// An empty label falls back to "<name>", so every control has something to show and to
			// Find by.
			if (string.IsNullOrEmpty(c.label)) c.label = "<" + go.name + ">";
			c.noAction = b.onClick.listenerCount == 0;
			list.Add(c);
		}

		Toggle toggle = go.GetComponent<Toggle>();
		if (toggle != null && toggle.enabled && toggle.interactable) {
			// The label is the texts under the toggle plus its state, e.g. "Sound = on".
			list.Add(new Control { kind = "toggle", name = go.name, toggle = toggle, label = LabelOf(t) + " = " + (toggle.isOn ? "on" : "off") });
		}

		Dropdown dropdown = go.GetComponent<Dropdown>();
		if (dropdown != null && dropdown.enabled && dropdown.interactable) {
			StringBuilder s = new StringBuilder();
			for (int i = 0; i < dropdown.options.Count; i++) {
				if (i > 0) s.Append(", ");
				s.Append(i).Append(" ").Append(dropdown.options[i].text);
			}
			string now = dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
			// With options 日本語 and English and value 1, the label ends "= 1 English (0 日本語, 1
			// English)". A value outside the options leaves the option text blank.
			list.Add(new Control { kind = "dropdown", name = go.name, dropdown = dropdown, label = LabelOf(t) + " = " + dropdown.value + " " + now + " (" + s + ")" });
		}

		EventTrigger pad = go.GetComponent<EventTrigger>();
		// Every enabled EventTrigger is listed as a pad, whatever events it handles.
		if (pad != null && pad.enabled) {
			list.Add(new Control { kind = "pad", name = go.name, pad = pad, label = PadLabel(pad) });
		}

		// Children of an on-screen object are walked too, so a control nested inside another
		// control is listed after its parent.
		for (int i = 0; i < t.childCount; i++) {
			CollectControls(t.GetChild(i), list, true);
		}
	}

	private static string PadLabel(EventTrigger pad)
	{
		string label = LabelOf(pad.transform);
		DungeonScene scene = UnityEngine.Object.FindObjectOfType<DungeonScene>();
		// Inside a DungeonScene, the four direction pads also get their map direction appended.
		if (scene != null) {
			// 地図の向き: 上 = LU
			if (pad == scene.LU) return label + " (map up)";
			if (pad == scene.RU) return label + " (map right)";
			if (pad == scene.RD) return label + " (map down)";
			if (pad == scene.LD) return label + " (map left)";
		}
		return label;
	}

	private static string LabelOf(Transform t)
	{
		List<string> texts = new List<string>();
		// inControl is true so that texts below a control are read; "<name>" is the fallback.
		CollectTexts(t, texts, null, true, true);
		return texts.Count > 0 ? string.Join(" / ", texts.ToArray()) : "<" + t.name + ">";
	}

	// ボタンを持つリストセル (ボタンと同じか上のオブジェクト)
	private static T CellOf<T>(Transform t, Button b) where T : Component
	{
		// The search stops at the nearest object carrying T. If that cell's cellBtn is another
		// button, null is returned rather than searching higher. The casts go through object
		// because T is only known to be a Component.
		for (; t != null; t = t.parent) {
			T c = t.GetComponent<T>();
			if (c != null) {
				if (c is ImageTextButtonListCell && ((ImageTextButtonListCell)(object)c).cellBtn == b) return c;
				if (c is TextButtonListCell && ((TextButtonListCell)(object)c).cellBtn == b) return c;
				return null;
			}
		}
		return null;
	}

	private static T Owner<T>(Transform t, Func<T, bool> owns) where T : Component
	{
		for (; t != null; t = t.parent) {
			T c = t.GetComponent<T>();
			// Same rule as CellOf: the nearest T decides, and owns must accept it.
			if (c != null) return owns(c) ? c : null;
		}
		return null;
	}

	/// <summary>
	/// Texts shown under t, in order (a HyphenationJpn's str in place of its Text). Skips open
	/// dialogs, controls (their texts are their labels) and the given title, unless inControl.
	/// </summary>
	private static void CollectTexts(Transform t, List<string> texts, Text skip, bool onScreen, bool inControl = false, bool lines = false)
	{
		if (!t.gameObject.activeInHierarchy) return;
		GameObject go = t.gameObject;
		onScreen = OnScreen(go, onScreen);
		// Outside a control, these stops keep each text in one place: dialogs, controls, party
		// members and enemies are printed elsewhere. Disabled or non-interactable buttons are not
		// stopped, so their texts appear as plain text.
		if (!inControl) {
			if (go.GetComponent<ModalDialog>() != null) return;
			Button b = go.GetComponent<Button>();
			if (b != null && b.enabled && b.interactable) return;
			if (go.GetComponent<Toggle>() != null || go.GetComponent<Dropdown>() != null || go.GetComponent<EventTrigger>() != null) return;
			// 味方と敵は party / enemies に出す
			if (go.GetComponent<BattleMember>() != null || go.GetComponent<BattleEnemy>() != null) return;
		}
		HyphenationJpn h = go.GetComponent<HyphenationJpn>();
		// An off-canvas object adds nothing itself but is still descended into.
		if (!onScreen) {
		} else if (h != null) {
			if (!string.IsNullOrEmpty(h.str)) texts.Add(lines ? h.str.Replace("\r", "").Trim() : OneLine(h.str));
		} else {
			Text text = go.GetComponent<Text>();
			// A text is dropped when it is disabled, fully transparent, empty, or the skipped
			// title.
			if (text != null && text != skip && text.enabled && text.color.a > 0 && !string.IsNullOrEmpty(text.text)) {
				// lines keeps line breaks for dialog bodies, with \r removed and the ends trimmed;
				// otherwise OneLine flattens the text.
				texts.Add(lines ? text.text.Replace("\r", "").Trim() : OneLine(text.text));
			}
		}
		for (int i = 0; i < t.childCount; i++) {
			CollectTexts(t.GetChild(i), texts, skip, onScreen, inControl, lines);
		}
	}

	private static string Join(params string[] parts)
	{
		List<string> list = new List<string>();
		foreach (string p in parts) {
			// Null or empty parts are dropped, so a cell with only a title gets no stray
			// separators.
			if (!string.IsNullOrEmpty(p)) list.Add(OneLine(p));
		}
		return string.Join(" / ", list.ToArray());
	}

	private static string OneLine(string s)
	{
		// \r is removed and newlines become spaces, so "A\r\nB" becomes "A B"; null gives an empty
		// string.
		return s == null ? "" : s.Replace("\r", "").Replace("\n", " ").Trim();
	}
}

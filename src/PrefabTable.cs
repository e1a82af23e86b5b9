using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The project's prefabs, built in code by path (handed to Resources.prefabs by the host).
/// Each view has just the components and fields that the scripts look up or bind.
/// </summary>
public static class PrefabTable {

	//---------------------------------------------------
	// UI部品の組み立て (scenes use these too)
	//---------------------------------------------------

	/// <summary>
	/// An empty object under parent (none when parent is null).
	/// </summary>
	public static GameObject node(string name, GameObject parent){
		GameObject go = new GameObject(name);
		if(parent != null){
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	/// <summary>
	/// Sets the object's size and returns its RectTransform.
	/// </summary>
	public static RectTransform size(GameObject go, float width, float height){
		RectTransform rt = (RectTransform)go.transform;
		rt.sizeDelta = new Vector2(width, height);
		return rt;
	}

	public static Text text(string name, GameObject parent, string value = ""){
		Text t = node(name, parent).AddComponent<Text>();
		t.text = value;
		return t;
	}

	public static Image image(string name, GameObject parent){
		return node(name, parent).AddComponent<Image>();
	}

	/// <summary>
	/// A button with its Image on the same object and a Text child named "Text".
	/// </summary>
	public static Button button(string name, GameObject parent, string label = ""){
		GameObject go = node(name, parent);
		Image img = go.AddComponent<Image>();
		Button btn = go.AddComponent<Button>();
		btn.image = img;
		text("Text", go, label);
		return btn;
	}

	/// <summary>
	/// The Text child that button() made.
	/// </summary>
	public static Text labelOf(Button btn){
		return btn.transform.GetChild(0).GetComponent<Text>();
	}

	// 9つの星 (レア度): 8つまで、それより少なければ1つずらして並べる
	public static List<Image> stars(string name, GameObject parent){
		GameObject row = node(name, parent);
		List<Image> list = new List<Image>();
		for(int i = 0; i < 9; i++){
			list.Add(image("Star" + (i + 1), row));
		}
		return list;
	}

	public static Slider slider(string name, GameObject parent){
		return node(name, parent).AddComponent<Slider>();
	}

	public static SpriteRenderer spriteRenderer(string name, GameObject parent){
		return node(name, parent).AddComponent<SpriteRenderer>();
	}

	/// <summary>
	/// A Text with a HyphenationJpn on it (the views' multi-line texts).
	/// </summary>
	public static HyphenationJpn hyphenation(string name, GameObject parent){
		GameObject go = node(name, parent);
		go.AddComponent<Text>();
		return go.AddComponent<HyphenationJpn>();
	}

	//---------------------------------------------------
	// パスからプレハブを作る
	//---------------------------------------------------

	/// <summary>
	/// Battle and training effects: those that the scripts name and those that the game data names
	/// (monster skill1-3_effect, skill effect).
	/// </summary>
	public static readonly string[] effectPaths = {
		"KY_effects/Quest and RPG FX/prefab/slash1",
		"KY_effects/Quest and RPG FX/prefab/barrier",
		"KY_effects/Quest and RPG FX/prefab/spellCircle2",
	};

	/// <summary>
	/// The prefab tree for path, or null when the project has none.
	/// </summary>
	public static GameObject Build(string path){
		switch(path){
		case "Prefabs/ModalPanel":
			return modalPanel();
		case "Prefabs/ListDialog":
			return listDialog();
		case "Prefabs/ImageTextButtonListCell":
			return imageTextButtonListCell();
		case "Prefabs/TextButtonListCell":
			return textButtonListCell();
		case "Prefabs/ConfirmDialogView":
			return confirmDialogView("ConfirmDialogView", false);
		case "Prefabs/ConfirmImageDialogView":
			return confirmDialogView("ConfirmImageDialogView", true);
		case "Prefabs/MessageDialogView":
			return messageDialogView();
		case "Prefabs/MemberDetailView":
			return memberDetailView();
		case "Prefabs/PopupText":
			return popupText();
		case "Prefabs/FullScreenImage":
			return fullScreenImage();
		case "Prefabs/DownStair":
			return mapObject("DownStair", false);
		case "Prefabs/UpStair":
			return mapObject("UpStair", true);
		case "Prefabs/HpCrystal":
			return mapObject("HpCrystal", false);
		case "Prefabs/MpCrystal":
			return mapObject("MpCrystal", false);
		case "Prefabs/CpCrystal":
			return mapObject("CpCrystal", false);
		case "Prefabs/ChangeCrystal":
			return mapObject("ChangeCrystal", false);
		case "Prefabs/BossCrystal":
			return mapObject("BossCrystal", false);
		}
		if(System.Array.IndexOf(effectPaths, path) >= 0){
			return effect(path);
		}
		return null;
	}

	//---------------------------------------------------
	// ダイアログ
	//---------------------------------------------------

	/// <summary>
	/// ModalDialog: a background whose height the dialog animates, the title above the scrolling
	/// contents, and the close button.
	/// </summary>
	static GameObject modalPanel(){
		GameObject root = node("ModalPanel", null);
		ModalDialog dlg = root.AddComponent<ModalDialog>();

		GameObject bg = image("DialogBG", root).gameObject;
		size(bg, 600, 880);

		Text title = text("TitleText", bg);
		size(title.gameObject, 560, 60);

		// 背景より100だけ小さい表示領域 (stretched, so the size is the inset)
		GameObject contents = node("DialogContents", bg);
		size(contents, 0, -100);
		ScrollRect scroll = contents.AddComponent<ScrollRect>();

		GameObject panel = node("ScrollPanel", contents);

		Button close = button("CloseBtn", bg, "×");
		size(close.gameObject, 80, 80);

		dlg.dialogBG = bg;
		dlg.dialogContents = contents;
		dlg.scrollPanel = panel;
		dlg.scrollRect = scroll;
		dlg.closeBtn = close;
		dlg.titleText = title;
		return root;
	}

	/// <summary>
	/// ListDialog: the cells are its children; callers set its height to the sum of theirs.
	/// </summary>
	static GameObject listDialog(){
		GameObject root = node("ListDialog", null);
		size(root, 560, 0);
		root.AddComponent<ListDialog>();
		return root;
	}

	/// <summary>
	/// The cell itself is the button, with its icon and texts inside.
	/// </summary>
	static GameObject imageTextButtonListCell(){
		GameObject root = cellNode("ImageTextButtonListCell", 120);
		ImageTextButtonListCell cell = root.AddComponent<ImageTextButtonListCell>();

		cell.image = image("Image", root);
		size(cell.image.gameObject, 100, 100);
		cell.title = text("Title", root);
		cell.detail = hyphenation("Detail", root);
		cell.detail2 = text("Detail2", root);
		cell.cellBtn = root.GetComponent<Button>();
		return root;
	}

	// リストのセル: セルそのものがボタン
	static GameObject cellNode(string name, float height){
		GameObject root = node(name, null);
		size(root, 560, height);
		Button btn = root.AddComponent<Button>();
		btn.image = root.AddComponent<Image>();
		return root;
	}

	static GameObject textButtonListCell(){
		GameObject root = cellNode("TextButtonListCell", 90);
		TextButtonListCell cell = root.AddComponent<TextButtonListCell>();

		cell.detail = hyphenation("Detail", root);
		cell.cellBtn = root.GetComponent<Button>();
		return root;
	}

	/// <summary>
	/// ConfirmDialogView: the message, one button or a left/right pair; the image variant also
	/// has an image.
	/// </summary>
	static GameObject confirmDialogView(string name, bool withImage){
		GameObject root = node(name, null);
		size(root, 560, withImage ? 700 : 500);
		ConfirmDialogView view = root.AddComponent<ConfirmDialogView>();

		if(withImage){
			view.image = image("Image", root);
			size(view.image.gameObject, 200, 200);
		}
		view.messageText = hyphenation("MessageText", root);

		view.singleBtn = button("SingleBtn", root);
		view.singleBtnText = labelOf(view.singleBtn);
		view.leftBtn = button("LeftBtn", root);
		view.leftBtnText = labelOf(view.leftBtn);
		view.rightBtn = button("RightBtn", root);
		view.rightBtnText = labelOf(view.rightBtn);
		return root;
	}

	static GameObject messageDialogView(){
		GameObject root = node("MessageDialogView", null);
		size(root, 560, 400);
		MessageDialogView view = root.AddComponent<MessageDialogView>();
		view.messageText = hyphenation("MessageText", root);
		return root;
	}

	/// <summary>
	/// MemberDetailView: picture, job icon, name, the two status columns, the buttons and 9 stars.
	/// </summary>
	static GameObject memberDetailView(){
		GameObject root = node("MemberDetailView", null);
		size(root, 560, 760);
		MemberDetailView view = root.AddComponent<MemberDetailView>();

		view.charaImage = image("CharaImage", root);
		view.jobIcon = image("JobIcon", root);
		view.nameText = text("NameText", root);

		view.rareIconList = stars("RareIcons", root);

		view.lv_hp_atk_spd = text("Lv_Hp_Atk_Spd", root);
		view.mp_def_mag = text("Mp_Def_Mag", root);

		view.singleBtn = button("SingleBtn", root);
		view.singleBtnText = labelOf(view.singleBtn);
		view.leftBtn = button("LeftBtn", root);
		view.leftBtnText = labelOf(view.leftBtn);
		view.rightBtn = button("RightBtn", root);
		view.rightBtnText = labelOf(view.rightBtn);
		return root;
	}

	//---------------------------------------------------
	// その他
	//---------------------------------------------------

	static GameObject popupText(){
		GameObject root = node("PopupText", null);
		PopupDamageText popup = root.AddComponent<PopupDamageText>();
		popup.Word1 = text("Word1", root);
		popup.Word2 = text("Word2", root);
		popup.Word3 = text("Word3", root);
		popup.Word4 = text("Word4", root);
		popup.Word5 = text("Word5", root);
		return root;
	}

	/// <summary>
	/// The backdrop that SceneManager.transfer puts on the canvas.
	/// </summary>
	static GameObject fullScreenImage(){
		GameObject root = node("FullScreenImage", null);
		root.AddComponent<Image>();
		return root;
	}

	/// <summary>
	/// Stairs and crystals on a map tile; the up stair also orders the character behind it.
	/// </summary>
	static GameObject mapObject(string name, bool withOrder){
		GameObject root = node(name, null);
		SpriteRenderer sr = root.AddComponent<SpriteRenderer>();
		if(withOrder){
			root.AddComponent<OrderCollider>().spriteRenderer = sr;
		}
		return root;
	}

	/// <summary>
	/// A blank effect: its ParticleSystem destroys the object once played, which is what the
	/// battle waits for.
	/// </summary>
	static GameObject effect(string path){
		GameObject root = node(path.Substring(path.LastIndexOf('/') + 1), null);
		ParticleSystem ps = root.AddComponent<ParticleSystem>();
		ps.stopAction = ParticleSystemStopAction.Destroy;
		return root;
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static PrefabTable;

/// <summary>
/// The scenes as Unity's scene files would hold them, built in code when LoadScene names them
/// (the host sets UnityEngine.SceneManagement.SceneManager.builder to Build). Awake and OnEnable
/// run after Build returns.
/// What is on screen sits under a Canvas. Dialog contents (settings, credits, the guild's
/// training views) wait under their scene script's object, outside any Canvas, until a
/// ModalDialog takes them in and, when closed, gives them back there.
/// Every button has its label as the Text child made by PrefabTable.button; it is empty where
/// the script writes the label or where the button is an icon (party members, enemies).
/// </summary>
public static class Scenes {

	public static void Build(string name){
		switch(name){
		case "StartScene":			startScene(); break;
		case "OfficeScene":			officeScene(); break;
		case "GuildScene":			guildScene(); break;
		case "NormalDungeonScene":	normalDungeonScene(); break;
		case "MirrorScene":			mirrorScene(); break;
		case "DungeonScene":		dungeonScene(); break;
		default: throw new ArgumentException("No scene named " + name);
		}
	}

	//---------------------------------------------------
	// シーン
	//---------------------------------------------------

	/// <summary>
	/// The managers (each tagged with its class name; their Awake keeps the first of each across
	/// scenes) and the StartScene script.
	/// </summary>
	static void startScene(){
		mainCamera();
		manager<GameManager>();
		manager<SQLiteManager>();
		manager<LocalizeManager>();
		manager<SceneManager>();
		SoundManager sound = manager<SoundManager>();
		sound.bgm = node("BGM", sound.gameObject).AddComponent<AudioSource>();
		sound.se = node("SE", sound.gameObject).AddComponent<AudioSource>();
		manager<PrefabManager>();
		manager<IAPManager>();

		StartScene start = node("StartScene", null).AddComponent<StartScene>();
		start.canvas = newCanvas("Canvas", null);
	}

	/// <summary>
	/// The object is named "OfficeScene": AppLovin answers it by name.
	/// </summary>
	static void officeScene(){
		mainCamera();
		GameObject canvas = newCanvas("Canvas", null);
		OfficeScene scene = node("OfficeScene", null).AddComponent<OfficeScene>();
		scene.canvas = canvas;
		scene.touchEffect = particle("TouchEffect");
		scene.settingBtn = menuButton(canvas, "Setting", "設定", out scene.settingBallon);
		scene.documentBtn = menuButton(canvas, "Document", "資料", out scene.documentBallon);
		scene.giftBtn = menuButton(canvas, "Gift", "ギフト", out scene.giftBallon);
		scene.moveBtn = menuButton(canvas, "Move", "移動", out scene.moveBallon);
		scene.loadingLock = loadingLock("LoadingLock", canvas);
		scene.creditDialog = creditDialog(scene.gameObject);
		scene.gameSettingDialog = settingDialog(scene.gameObject);
	}

	static void guildScene(){
		mainCamera();
		GameObject canvas = newCanvas("Canvas", null);
		GuildScene scene = node("GuildScene", null).AddComponent<GuildScene>();
		scene.canvas = canvas;
		scene.touchEffect = particle("TouchEffect");
		scene.editBtn = menuButton(canvas, "Edit", "契約召喚", out scene.editBallon);
		scene.crystalBtn = menuButton(canvas, "Crystal", "育成", out scene.crystalBallon);
		scene.moveBtn = menuButton(canvas, "Move", "移動", out scene.moveBallon);
		scene.summonAnimeTexture = image("SummonAnimeTexture", canvas);
		scene.summonAnimeTexture.gameObject.SetActive(false);
		scene.summonParticle = particle("SummonParticle");
		scene.loadingLockBtn = loadingLock("LoadingLockBtn", canvas);
		scene.growMemberView = growMemberView(scene.gameObject);
		scene.breakLimitMemberView = breakLimitMemberView(scene.gameObject);
		scene.learnSkillMemberView = learnSkillMemberView(scene.gameObject);
	}

	static void normalDungeonScene(){
		mainCamera();
		GameObject canvas = newCanvas("Canvas", null);
		NormalDungeonScene scene = node("NormalDungeonScene", null).AddComponent<NormalDungeonScene>();
		scene.canvas = canvas;
		scene.touchEffect = particle("TouchEffect");
		scene.memberList = battleMembers(canvas);
		scene.dungeonBtn = menuButton(canvas, "Dungeon", "迷宮", out scene.dungeonBallon);
		scene.moveBtn = menuButton(canvas, "Move", "移動", out scene.moveBallon);
	}

	/// <summary>
	/// battleScene stays empty: MirrorScene never reads it (mirror fights run in DungeonScene).
	/// </summary>
	static void mirrorScene(){
		mainCamera();
		GameObject canvas = newCanvas("Canvas", null);
		MirrorScene scene = node("MirrorScene", null).AddComponent<MirrorScene>();
		scene.canvas = canvas;
		scene.touchEffect = particle("TouchEffect");
		scene.memberList = battleMembers(canvas);
		scene.mirrorBtn = menuButton(canvas, "Mirror", "封魔の鏡", out scene.mirrorBallon);
		scene.moveBtn = menuButton(canvas, "Move", "移動", out scene.moveBallon);
		scene.loadingLockBtn = loadingLock("LoadingLockBtn", canvas);
		scene.fadeCanvas = fadeImage();
	}

	/// <summary>
	/// The floor map with the player, the dungeon's own canvas, a fade shared with the battle, and
	/// the battle itself, inactive until an encounter (or a mirror fight) shows it.
	/// </summary>
	static void dungeonScene(){
		GameObject camera = mainCamera();
		MapManager map = mapManager();
		DungeonScene scene = node("DungeonScene", null).AddComponent<DungeonScene>();
		scene.mapManager = map;
		scene.generator = node("DgGenerator", null).AddComponent<DgGenerator>();
		scene.player = playCharacter(camera);
		scene.touchEffect = particle("TouchEffect");

		GameObject canvas = scene.canvas = newCanvas("Canvas", null);
		scene.dungeonTxt = text("DungeonTxt", canvas);
		scene.floorTxt = text("FloorTxt", canvas);
		scene.cpTxt = text("CpTxt", canvas);
		scene.encountStone = image("EncountStone", canvas);
		scene.stealthIcon = image("StealthIcon", canvas).gameObject;
		scene.stealthTxt = text("StealthTxt", scene.stealthIcon);
		// Hidden until refreshStealthCnt writes a number (Update parses the text while it shows).
		scene.stealthIcon.SetActive(false);
		scene.memberList = battleMembers(canvas);
		scene.LU = pad("LU", canvas, "↖");
		scene.RU = pad("RU", canvas, "↗");
		scene.RD = pad("RD", canvas, "↘");
		scene.LD = pad("LD", canvas, "↙");
		scene.blackScreen = image("BlackScreen", canvas);
		scene.blackScreen.color = new Color(0, 0, 0, 1);

		scene.fadeCanvas = fadeImage();
		scene.battleScene = battleScene(scene, scene.fadeCanvas);
	}

	//---------------------------------------------------
	// 共通部品
	//---------------------------------------------------

	static GameObject mainCamera(){
		GameObject go = node("Main Camera", null);
		go.tag = "MainCamera";
		go.AddComponent<Camera>();
		go.transform.position = new Vector3(0, 0, -10);
		return go;
	}

	static T manager<T>() where T : Component {
		GameObject go = node(typeof(T).Name, null);
		go.tag = typeof(T).Name;
		return go.AddComponent<T>();
	}

	static GameObject newCanvas(string name, GameObject parent){
		GameObject go = node(name, parent);
		go.AddComponent<Canvas>();
		return go;
	}

	/// <summary>
	/// A scene's effect (touch, summon): played by the script, kept after playing.
	/// </summary>
	static ParticleSystem particle(string name){
		ParticleSystem ps = node(name, null).AddComponent<ParticleSystem>();
		ps.playOnAwake = false;
		return ps;
	}

	/// <summary>
	/// A menu button with the balloon that the script hides while a dialog is open.
	/// </summary>
	static Button menuButton(GameObject canvas, string name, string label, out GameObject balloon){
		Button btn = button(name + "Btn", canvas, label);
		balloon = image(name + "Ballon", canvas).gameObject;
		return btn;
	}

	/// <summary>
	/// A full-screen button with no action: shown while loading, it takes the taps.
	/// </summary>
	static GameObject loadingLock(string name, GameObject canvas){
		GameObject go = button(name, canvas).gameObject;
		go.SetActive(false);
		return go;
	}

	static FadeImage fadeImage(){
		return newCanvas("FadeCanvas", null).AddComponent<FadeImage>();
	}

	//---------------------------------------------------
	// 事務所のダイアログ
	//---------------------------------------------------

	static SettingDialog settingDialog(GameObject parent){
		GameObject go = node("GameSettingDialog", parent);
		size(go, 600, 600);
		SettingDialog dialog = go.AddComponent<SettingDialog>();
		dialog.soundSettingToggle = node("SoundSettingToggle", go).AddComponent<Toggle>();
		text("Label", dialog.soundSettingToggle.gameObject, "サウンド");
		dialog.languageSettingDropDown = node("LanguageSettingDropDown", go).AddComponent<Dropdown>();
		text("Label", dialog.languageSettingDropDown.gameObject, "言語");
		dialog.languageSettingDropDown.options.Add(new Dropdown.OptionData("日本語"));
		dialog.languageSettingDropDown.options.Add(new Dropdown.OptionData("English"));
		GameObject player = node("Player", go);
		dialog.player = player.AddComponent<Animator>();
		dialog.playerRender = player.AddComponent<SpriteRenderer>();
		dialog.leftBtn = button("LeftBtn", go, "◀");
		dialog.rightBtn = button("RightBtn", go, "▶");
		return dialog;
	}

	/// <summary>
	/// The credits: the maker named in the legal notice and the asset folders the code loads.
	/// </summary>
	static GameObject creditDialog(GameObject parent){
		GameObject go = node("CreditDialog", parent);
		size(go, 600, 800);
		text("CreditText", go,
			"【制作】\nサンプル工房\n\n" +
			"【画像】\n2DFantasyArt\n\n" +
			"【エフェクト】\nKY_effects\n\n" +
			"【BGM】\nontama\npocketSound\nDragonicSymphony\n\n" +
			"【効果音】\nsoundeffect-lab\nmaoudamashii");
		return go;
	}

	//---------------------------------------------------
	// ギルドの育成画面
	//---------------------------------------------------

	static GrowMemberView growMemberView(GameObject parent){
		GameObject go = node("GrowMemberView", parent);
		size(go, 600, 700);
		GrowMemberView view = go.AddComponent<GrowMemberView>();
		view.charaImage = image("CharaImage", go);
		view.jobIcon = image("JobIcon", go);
		view.nameText = text("NameText", go);
		view.rareIconList = stars("RareIconList", go);
		text("LvHpAtkSpdLabel", go, "Lv\nHP\nATK\nSPD");
		view.lv_hp_atk_spd = text("LvHpAtkSpd", go);
		text("MpDefMagLabel", go, "MP\nDEF\nMAG");
		view.mp_def_mag = text("MpDefMag", go);
		view.minusBtn = button("MinusBtn", go, "－");
		view.plusBtn = button("PlusBtn", go, "＋");
		view.growText = text("GrowText", go);
		view.cpText = text("CpText", go);
		view.growBtn = button("GrowBtn", go);
		view.growBtnText = labelOf(view.growBtn);
		return view;
	}

	/// <summary>
	/// Two rows of stars: the rarity now and after the break.
	/// </summary>
	static BreakLimitMemberView breakLimitMemberView(GameObject parent){
		GameObject go = node("BreakLimitMemberView", parent);
		size(go, 600, 700);
		BreakLimitMemberView view = go.AddComponent<BreakLimitMemberView>();
		view.charaImage = image("CharaImage", go);
		view.nameText = text("NameText", go);
		view.rareIconList = stars("RareIconList", go);
		view.rareIconList2 = stars("RareIconList2", go);
		view.cpTxt = text("CpTxt", go);
		view.breakLimitBtn = button("BreakLimitBtn", go);
		view.breakLimitBtnTxt = labelOf(view.breakLimitBtn);
		return view;
	}

	static LearnSkillMemberView learnSkillMemberView(GameObject parent){
		GameObject go = node("LearnSkillMemberView", parent);
		size(go, 600, 700);
		LearnSkillMemberView view = go.AddComponent<LearnSkillMemberView>();
		view.charaImage = image("CharaImage", go);
		view.nameText = text("NameText", go);
		view.rareIconList = stars("RareIconList", go);
		view.skillText = text("SkillText", go);
		view.cpTxt = text("CpTxt", go);
		view.learnSkillBtn = button("LearnSkillBtn", go);
		view.learnSkillBtnTxt = labelOf(view.learnSkillBtn);
		return view;
	}

	//---------------------------------------------------
	// パーティと戦闘
	//---------------------------------------------------

	static List<BattleMember> battleMembers(GameObject parent){
		GameObject row = node("MemberList", parent);
		List<BattleMember> list = new List<BattleMember>();
		for(int i = 0; i < GameManager.PARTY_MAX; i++){
			list.Add(battleMember("BattleMember" + (i + 1), row));
		}
		return list;
	}

	/// <summary>
	/// One party slot: the icon button, HP/MP bars, the cooldown mask, the defend icon, the four
	/// buff counters and the damage popup. The script shows what each screen needs.
	/// </summary>
	static BattleMember battleMember(string name, GameObject parent){
		GameObject go = node(name, parent);
		BattleMember member = go.AddComponent<BattleMember>();
		member.btn = button("Btn", go);
		member.charaIcon = image("CharaIcon", member.btn.gameObject);
		member.hpSlider = slider("HpSlider", go);
		member.mpSlider = slider("MpSlider", go);
		member.alphaMask = image("AlphaMask", go);
		member.alphaMask.gameObject.SetActive(false);
		member.defIcon = image("DefIcon", go).gameObject;
		member.defIcon.SetActive(false);
		member.atkStatus = statusIcon("AtkStatus", go, out member.atkStatusTxt);
		member.defStatus = statusIcon("DefStatus", go, out member.defStatusTxt);
		member.magStatus = statusIcon("MagStatus", go, out member.magStatusTxt);
		member.spdStatus = statusIcon("SpdStatus", go, out member.spdStatusTxt);
		member.popupDamage = popupText(go);
		return member;
	}

	/// <summary>
	/// A buff icon with its turns-left count, hidden while no buff runs.
	/// </summary>
	static GameObject statusIcon(string name, GameObject parent, out Text count){
		GameObject go = image(name, parent).gameObject;
		count = text("Txt", go);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The damage popup, the same tree as the prefab of that name.
	/// </summary>
	static PopupDamageText popupText(GameObject parent){
		GameObject go = PrefabTable.Build("Prefabs/PopupText");
		go.transform.SetParent(parent.transform, false);
		return go.GetComponent<PopupDamageText>();
	}

	static BattleEnemy battleEnemy(string name, GameObject parent){
		GameObject go = node(name, parent);
		BattleEnemy enemy = go.AddComponent<BattleEnemy>();
		enemy.monsterImage = image("MonsterImage", go);
		enemy.btn = button("Btn", go);
		enemy.selectIcon = image("SelectIcon", go).gameObject;
		enemy.selectIcon.SetActive(false);
		enemy.nameTxt = text("NameTxt", go);
		enemy.actSlider = slider("ActSlider", go);
		enemy.actGuageImage = image("Fill", enemy.actSlider.gameObject);
		enemy.popupDamage = popupText(go);
		return enemy;
	}

	/// <summary>
	/// The battle screen, on its own canvas (the dungeon's canvas is hidden during a battle).
	/// </summary>
	static BattleScene battleScene(DungeonScene dungeon, FadeImage fade){
		GameObject go = node("BattleScene", null);
		BattleScene battle = go.AddComponent<BattleScene>();
		battle.dungeonScene = dungeon;
		battle.fadeCanvas = fade;
		GameObject canvas = battle.canvas = newCanvas("Canvas", go);
		GameObject enemies = node("EnemyList", canvas);
		battle.enemyList = new List<BattleEnemy>();
		for(int i = 0; i < 3; i++){
			battle.enemyList.Add(battleEnemy("BattleEnemy" + (i + 1), enemies));
		}
		battle.memberList = battleMembers(canvas);
		battle.attackBtn = actionButton("AttackBtn", canvas, "攻撃", out battle.attackDisable);
		battle.skillBtn = actionButton("SkillBtn", canvas, "スキル", out battle.skillDisable);
		battle.defBtn = actionButton("DefBtn", canvas, "防御", out battle.defDisable);
		battle.pauseBtn = actionButton("PauseBtn", canvas, "一時停止", out battle.pauseDisable);
		battle.pauseDisable.SetActive(false);
		go.SetActive(false);
		return battle;
	}

	/// <summary>
	/// An action button with the cover that greys it while another action is chosen.
	/// </summary>
	static Button actionButton(string name, GameObject canvas, string label, out GameObject disable){
		Button btn = button(name, canvas, label);
		disable = image("Disable", btn.gameObject).gameObject;
		return btn;
	}

	//---------------------------------------------------
	// ダンジョン
	//---------------------------------------------------

	/// <summary>
	/// 50x50 tiles in the order x + 50*y, on the isometric grid the player walks: one step in x
	/// is (-0.5, +0.25), one step in y is (+0.5, +0.25).
	/// </summary>
	static MapManager mapManager(){
		GameObject go = node("MapManager", null);
		MapManager map = go.AddComponent<MapManager>();
		map.mapList = new List<MapToken>();
		for(int y = 0; y < 50; y++){
			for(int x = 0; x < 50; x++){
				MapToken token = node("MapToken" + x + "_" + y, go).AddComponent<MapToken>();
				token.transform.localPosition = new Vector3(0.5f * (y - x), 0.25f * (x + y), 0);
				token.floorRenderer = spriteRenderer("Floor", token.gameObject);
				token.wallRenderer = spriteRenderer("Wall", token.gameObject);
				map.mapList.Add(token);
			}
		}
		return map;
	}

	/// <summary>
	/// The player on the map (same frame as the tiles), followed by the main camera.
	/// </summary>
	static PlayCharacter playCharacter(GameObject camera){
		GameObject go = node("PlayCharacter", null);
		go.AddComponent<Animator>();
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<BoxCollider2D>();
		PlayCharacter player = go.AddComponent<PlayCharacter>();
		player.mainCamera = camera;
		return player;
	}

	/// <summary>
	/// A direction pad: pressed and released through its EventTrigger.
	/// </summary>
	static EventTrigger pad(string name, GameObject canvas, string arrow){
		GameObject go = image(name, canvas).gameObject;
		text("Text", go, arrow);
		return go.AddComponent<EventTrigger>();
	}
}

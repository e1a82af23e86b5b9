/*
 * Runs the hub screen. Start loads the ad SDK, wires the buttons and checks the daily ad-reward
 * count against a server date. Each menu is a ListDialog filled with cells stacked by summing
 * their heights, then wrapped in a ModalDialog through GameManager. Each close callback reopens
 * the parent menu, which gives back navigation. isBtnLock blocks re-entry while a menu is built or
 * an ad is pending; isMovie and the open-dialog count decide balloon visibility every frame. The
 * Google Play section chains sign-in, slot selection, open, and read or commit callbacks between
 * startLoading and stopLoading.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using System;
using System.Collections.Generic;
using System.Data;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;


/// <summary>
/// All inspector fields below must be assigned in the scene: Start dereferences the four buttons at
/// once, and Update touches touchEffect and every balloon on each frame.
/// </summary>
public class OfficeScene : MonoBehaviour {
	//================================================================================
	// Start
	//================================================================================
	private void Start() {
		//----------------------------------------------------------------
		// 動画をロード
		//----------------------------------------------------------------
		loadMovie ();

		//----------------------------------------------------------------
		// AppLovin のリスナーを登録
		//----------------------------------------------------------------
		AppLovin.SetUnityAdListener("OfficeScene");

		//----------------------------------------------------------------
		// 各ボタン(設定)の処理
		//----------------------------------------------------------------
		settingBtn.onClick.AddListener(settingBtnAction);

		//----------------------------------------------------------------
		// 各ボタン(資料)の処理
		//----------------------------------------------------------------
		documentBtn.onClick.AddListener(documentBtnAction);

		//----------------------------------------------------------------
		// 各ボタン(移動)の処理
		//----------------------------------------------------------------
		moveBtn.onClick.AddListener(moveBtnAction);

		//----------------------------------------------------------------
		// 各ボタン(ギフト)の処理
		//----------------------------------------------------------------
		setGiftBtn();

		//----------------------------------------------------------------
		// サーバーから得られた時刻を使用して整合性を確認
		//----------------------------------------------------------------
		GameManager.Instance.getUTCDateTime (
			(DateTime? dateTime ) => {
				// With no server time the stored reward count is left alone, and the gift button
				// keeps the state the earlier setGiftBtn call in Start gave it.
				if (!dateTime.HasValue) {
					return;
				}
				
				//----------------------------------------------------------------
				// 動画報酬の回数を更新
				//----------------------------------------------------------------
				DateTime now = dateTime.Value.Date;
				// Only the date parts are compared, so the reset happens at most once per server
				// day. A stored day D with server day D+1 resets; the same day, or a stored day
				// later than the server's, changes nothing.
				if (GameManager.Instance.nowData.DailyRewardRefreshDate.Date < now ) {
					// The count is set back to 5 whatever it was, even if some views were left
					// over from the previous day; watchedMovie lowers it by one per reward.
					GameManager.Instance.nowData.DailyRewardLeftCnt = 5;
					// The server date is stored so later launches on the same day skip the reset
					// branch.
					GameManager.Instance.nowData.DailyRewardRefreshDate = now;
				}
				// Called again because the callback can arrive after the setGiftBtn call above,
				// and the count may have just gone from 0 to 5, so the listener and balloon must
				// be refreshed.
				setGiftBtn ();
			}
		);
	}

	//================================================================================
	// variables
	//================================================================================
	public GameObject		 	canvas;
	/// <summary>
	/// Moved to each new click position and replayed by Update.
	/// </summary>
	public ParticleSystem		touchEffect;
	/// <summary>
	/// A scene object reused every time showSetting opens; it is filled by initSetting before
	/// display and emptied by clear when the close button is used.
	/// </summary>
	public SettingDialog		gameSettingDialog;
	/// <summary>
	/// Overlay shown by startLoading while Google Play calls are in flight and hidden by
	/// stopLoading.
	/// </summary>
	public GameObject			loadingLock;
	/// <summary>
	/// Content object embedded into a modal when the credits entry of the settings menu is chosen.
	/// </summary>
	public GameObject			creditDialog;
	/// <summary>
	/// The move, document and setting balloons are shown or hidden together by activeBallon.
	/// </summary>
	public GameObject			moveBallon;
	public GameObject			documentBallon;
	public GameObject			settingBallon;
	/// <summary>
	/// Visibility is controlled only by setGiftBtn, from the remaining daily reward count.
	/// </summary>
	public GameObject			giftBallon;
	public Button				settingBtn;
	public Button				documentBtn;
	/// <summary>
	/// Its listener is not added in Start; setGiftBtn removes and re-adds it depending on the
	/// reward count.
	/// </summary>
	public Button				giftBtn;
	public Button				moveBtn;

	/// <summary>
	/// Re-entry guard. Each show method sets it on entry and clears it once its dialog is handed to
	/// GameManager; the ad flow holds it until the ad reports back. Button actions check it before
	/// playing any sound.
	/// </summary>
	private bool				isBtnLock = false;
	/// <summary>
	/// True while an ad is treated as playing; Update hides the balloons on it, and
	/// onAppLovinEventReceived only grants a reward for a hide event while it is set.
	/// </summary>
	private bool				isMovie = false;

	//================================================================================
	// 設定のタッチ
	//================================================================================
	private void settingBtnAction() {
		// A locked tap is ignored silently, before the sound effect, so no feedback plays for
		// rejected input.
		if ( isBtnLock ) {
			return;
		}

		// SE
		SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/decision22" );

		// dialog表示
		showSettingHelp ();
	}

	//================================================================================
	// 設定の表示
	//================================================================================
	private void showSettingHelp() {
		// Also reached from close callbacks of child menus, so the guard is repeated here rather
		// than relying on the button action's check.
		if ( isBtnLock ) {
			return;
		}
		// Held for the whole build below and released only after showDialog has taken the finished
		// modal.
		isBtnLock = true;

		//----------------------------------------------------------------
		// その他のリストダイアログをペアレントに設定
		//----------------------------------------------------------------
		ListDialog dialog = PrefabManager.Instance.GetGameObject (Resources.Load ("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog> ();
		dialog.clearListDialog ();
		// Running y position. Each cell is placed at the current value and the value then grows by
		// that cell's height, e.g. four cells of height 100 sit at 0, 100, 200, 300 and leave 400.
		float offset = 0f;

		//----------------------------------------------------------------
		// サウンド＋バイブレーションの設定
		//----------------------------------------------------------------
		GameObject cell = dialog.addTextButtonListCell (offset);
		TextButtonListCell gameSetting = cell.GetComponent<TextButtonListCell> ();
		// The trailing false is passed the same way for every text cell in this class.
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("ゲーム設定"),
			(TextButtonListCell _cell) => {
				// disShowDialog closes the open menu and runs the callback afterwards, so the next
				// dialog is only created once this one is gone.
				GameManager.Instance.disShowDialog ( () => {
					showSetting ();
				});
			},
			false
		);
		// The height is read after initCellParameter, so any size the cell takes from its text is
		// what gets added.
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// Google Play - Achievement
		//----------------------------------------------------------------
		cell = dialog.addTextButtonListCell (offset);
		gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("Google Play連携"),
			(TextButtonListCell _cell) => {
				// gpgsAction decides between the Google Play list and signing in first.
				GameManager.Instance.disShowDialog ( () => {
					gpgsAction ();
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// ゲームクレジット
		//----------------------------------------------------------------
		cell = dialog.addTextButtonListCell (offset);
		gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("ゲームクレジット"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					// Unlike the list menus, this modal is parented to the scene's own gameObject
					// and reuses the creditDialog object placed in the scene.
					ModalDialog modal = GameManager.Instance.createModalDialog (canvas, gameObject, creditDialog, LocalizeManager.Instance.Get("ゲームクレジット"));
					GameManager.Instance.showDialog (modal, () => {
						// Closing the credits returns to this settings menu, which is built
						// afresh.
						showSettingHelp ();
					});
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// 特商法
		//----------------------------------------------------------------
		cell = dialog.addTextButtonListCell (offset);
		gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("特定商取引法に基づく表記"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					// The body text is a fixed Japanese string passed straight to the dialog, not
					// looked up through LocalizeManager, so it shows the same in every language.
					GameManager.Instance.showMessageDialog (
						canvas,
						"本作で提供する有償のサービスに関する取引条件は以下のとおりです。\n\n■販売価格■\n商品等の購入ページに表示されます。\n\n■販売価格以外に発生する料金\n通信時に発生するパケット通信料\n\n■商品等の引渡時期等■\n商品等は、お支払手続き完了後、直ちに引渡します。\n\n■返品について■\nデジタルコンテンツの特性上、\n購入確定後の返品・交換には応じられません。\n\n■瑕疵について■\n商品に瑕疵（動作不良等）があった場合に、\n弊サークルでは商品の瑕疵を修補する責任を負わないものとします。\n\n■販売事業者名■\nサンプル工房\n\n■お問い合わせ先■\n support@developer.example"
					,
						LocalizeManager.Instance.Get("特定商取引法に基づく表記"),
						() => {
							// Closing the notice rebuilds and reopens the settings menu.
							showSettingHelp();
						}
					);
				});
			},
			false
		);
		// The offset keeps growing after the public entries, so the debug entries below are
		// stacked underneath them.
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		// Debug entries are only added when GameManager reports a debug build; they change nowData
		// directly and mostly leave the menu open.
		if ( GameManager.Instance.isDebug () ) {
			//----------------------------------------------------------------
			// CP付与
			//----------------------------------------------------------------
			cell = dialog.addTextButtonListCell (offset);
			gameSetting = cell.GetComponent<TextButtonListCell> ();
			gameSetting.initCellParameter (
				"CP 1000付与",
				(TextButtonListCell _cell) => {
					// Changes the in-memory data only; no save call is made here.
					GameManager.Instance.nowData.Cp += 1000;
				},
				false
			);
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

			//----------------------------------------------------------------
			// 召喚チケットを付与
			//----------------------------------------------------------------
			cell = dialog.addTextButtonListCell (offset);
			gameSetting = cell.GetComponent<TextButtonListCell> ();
			gameSetting.initCellParameter (
				"チケット1枚付与",
				(TextButtonListCell _cell) => {
					GameManager.Instance.nowData.Tickets += 1;
				},
				false
			);
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

			//----------------------------------------------------------------
			// 復活薬を付与
			//----------------------------------------------------------------
			cell = dialog.addTextButtonListCell (offset);
			gameSetting = cell.GetComponent<TextButtonListCell> ();
			gameSetting.initCellParameter (
				"復活薬1個付与",
				(TextButtonListCell _cell) => {
					GameManager.Instance.nowData.Revival += 1;
				},
				false
			);
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

			//----------------------------------------------------------------
			// 全ダンジョンクリア
			//----------------------------------------------------------------
			cell = dialog.addTextButtonListCell (offset);
			gameSetting = cell.GetComponent<TextButtonListCell> ();
			gameSetting.initCellParameter (
				"全ダンジョンクリア",
				(TextButtonListCell _cell) => {
					// Passes the RANK_XYZ class to clearDungeon as the target rank.
					GameManager.Instance.nowData.clearDungeon (DungeonDataModel.DUNGEON_CLASS.RANK_XYZ );
				},
				false
			);
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

			//----------------------------------------------------------------
			// モンスター全討伐
			//----------------------------------------------------------------
			cell = dialog.addTextButtonListCell (offset);
			gameSetting = cell.GetComponent<TextButtonListCell> ();
			gameSetting.initCellParameter (
				"モンスター全討伐",
				(TextButtonListCell _cell) => {
					// Registers ids 1 to 101 inclusive, since the loop stops before 102.
					for ( int mobId = 1; mobId < 102; mobId++ ) {
						GameManager.Instance.nowData.collectMob ( mobId );
					}
				},
				false
			);
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

			//----------------------------------------------------------------
			// パーティメンバー最強化
			//----------------------------------------------------------------
			cell = dialog.addTextButtonListCell (offset);
			gameSetting = cell.GetComponent<TextButtonListCell> ();
			gameSetting.initCellParameter (
				"パーティメンバー最強化",
				(TextButtonListCell _cell) => {
					// Runs after this menu is closed, so the change happens with no dialog open
					// and the menu is not reopened.
					GameManager.Instance.disShowDialog ( () => {
						//----------------------------------------------------------------
						// 任意に変更
						//----------------------------------------------------------------
						foreach ( var chara in GameManager.Instance.nowData.PartyList ) {
							// レアリティ
							chara.rare = chara.maxRare;
							// レベル
							int delta = chara.maxLevel () - chara.level;
							// The level is set only after delta has been taken, because every stat
							// gain below scales with delta.
							chara.level = chara.maxLevel();

							// HP
							int baseStatus = chara.getTable().dHp * delta;
							// Gain is (growth per level × delta + random 0..delta) / 4 with
							// integer division. With dHp 20 and delta 40 that is (800 + 0..40) /
							// 4, i.e. 200 to 210; the result is then capped at 9999.
							chara.maxHp += ( baseStatus + UnityEngine.Random.Range ( 0, delta + 1 ) ) / 4;
							if ( chara.maxHp > 9999 ) {
								chara.maxHp = 9999;
							}
							// MP
							baseStatus = chara.getTable().dMp * delta;
							// Same formula for MP, but the cap is 999 rather than 9999.
							chara.maxMp += ( baseStatus + UnityEngine.Random.Range ( 0, delta + 1 ) ) / 4;
							if ( chara.maxMp > 999 ) {
								chara.maxMp = 999;
							}
							// ATK
							baseStatus = chara.getTable().dAtk * delta;
							// ATK uses the same quarter-of-growth formula and the 999 cap;
							// getTable is called again for each stat.
							chara.atk += ( baseStatus + UnityEngine.Random.Range ( 0, delta + 1 ) ) / 4;
							if ( chara.atk > 999 ) {
								chara.atk = 999;
							}
							// DEF
							baseStatus = chara.getTable().dDef * delta;
							// DEF follows the same rule; a delta of 0 adds (0 + 0) / 4 = 0, so
							// characters already at the cap gain nothing.
							chara.def += ( baseStatus + UnityEngine.Random.Range ( 0, delta + 1 ) ) / 4;
							if ( chara.def > 999 ) {
								chara.def = 999;
							}
							// MAG
							baseStatus = chara.getTable().dMag * delta;
							// MAG follows the same growth formula and 999 cap.
							chara.mag += ( baseStatus + UnityEngine.Random.Range ( 0, delta + 1 ) ) / 4;
							if ( chara.mag > 999 ) {
								chara.mag = 999;
							}
							// SPD
							baseStatus = chara.getTable().dSpd * delta;
							// SPD is the last stat and uses the same formula and 999 cap.
							chara.spd += ( baseStatus + UnityEngine.Random.Range ( 0, delta + 1 ) ) / 4;
							if ( chara.spd > 999 ) {
								chara.spd = 999;
							}
							// 習得スキル
							foreach ( var skill in SQLiteManager.Instance.getJobSkillList ( chara.getTable().jobType ) ) {
								chara.addSkill ( skill.id );
							}
						}
					});
				},
				false
			);
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

			//----------------------------------------------------------------
			// gamedata delete
			//----------------------------------------------------------------
			cell = dialog.addTextButtonListCell (offset);
			gameSetting = cell.GetComponent<TextButtonListCell> ();
			gameSetting.initCellParameter (
				LocalizeManager.Instance.Get("ゲームデータ削除"),
				(TextButtonListCell _cell) => {
					GameManager.Instance.disShowDialog ( () => {
						// Confirm dialog with a destructive button; its cancel callback is the one
						// that reopens the settings menu.
						GameManager.Instance.showConfirmDialog (
							canvas,
							LocalizeManager.Instance.Get("現在のゲームデータを削除して最初からやり直しますか？\n\n<color=#F00>※Google Play連携で\n保存していない限り、\n削除データは復旧出来ません</color>"),
							LocalizeManager.Instance.Get("ゲームデータ削除"),
							LocalizeManager.Instance.Get("削除する"),
							() => {
								// SE
								SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/decision22" );
								// ボタン無効
								isBtnLock = true;
								// このダイアログを閉じてから処理
								GameManager.Instance.disShowDialog ( () => {
									// The order is: wipe the stored game data, save an empty
									// dungeon state, then leave for StartScene. isBtnLock stays
									// true because the scene is being left.
									GameManager.Instance.deleteGameData ();
									GameManager.Instance.saveDungeonData (null);
									SceneManager.Instance.transfer ( canvas, "StartScene");
								});
							},
							null,
							null,
							() => {
								// Cancel reopens the settings menu instead of returning straight
								// to the hub.
								showSettingHelp();
							},
							null
						);
					});
				},
				false
			);
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;
		}

		// The dialog's height is set to the sum of all cell heights while its width is kept; the z
		// of the Vector3 is dropped when it becomes the Vector2 sizeDelta.
		RectTransform rect = (RectTransform)dialog.gameObject.transform;
		rect.sizeDelta = new Vector3 ( rect.sizeDelta.x,	offset,	0);

		// List dialogs are parented to PrefabManager's object. A null close callback means closing
		// this top-level menu returns to the hub.
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, PrefabManager.Instance.gameObject, dialog.gameObject, LocalizeManager.Instance.Get("設定・ヘルプ")), null);
		// Released right after display; while the modal is open, Update hides the balloons, so the
		// hub buttons are out of sight.
		isBtnLock = false;
	}

	//================================================================================
	// 設定の表示
	//================================================================================
	private void showSetting() {
		if ( isBtnLock ) {
			return;
		}
		// The lock stops a second settings modal from being built while this one is set up.
		isBtnLock = true;

		// Must run before the dialog is wrapped so it shows the current values each time it opens.
		gameSettingDialog.initSetting ();

		//----------------------------------------------------------------
		// 新規
		//----------------------------------------------------------------
		ModalDialog modal = GameManager.Instance.createModalDialog (
			canvas,
			gameObject,
			gameSettingDialog.gameObject,
			LocalizeManager.Instance.Get("ゲーム設定")
		);

		//----------------------------------------------------------------
		// 表示完了で主人公を表示
		//----------------------------------------------------------------
		modal.showedAction = () => {
			// Runs once the modal has finished showing. It loads the animator for the current
			// player type from Resources and assigns a fresh instance of it.
			gameSettingDialog.player.runtimeAnimatorController = Instantiate ( Resources.Load ( GameDataModel.playerAnime (GameManager.Instance.nowData.PlayerType) ) ) as RuntimeAnimatorController;
			gameSettingDialog.player.SetInteger ( "move_dir", 0 );	// なぜか最初に左向きで登場するためここでセット
		};

		//----------------------------------------------------------------
		// 閉じるボタンで追加したListDialogを破棄する
		//----------------------------------------------------------------
		modal.closeBtnAction = () => {
			// The close button is given its own handler so the dialog is cleared before
			// disShowDialog closes it with no follow-up.
			SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/cancel2" );
			gameSettingDialog.clear();
			GameManager.Instance.disShowDialog (null);
		};

		//----------------------------------------------------------------
		// Dialog表示
		//----------------------------------------------------------------
		GameManager.Instance.showDialog (modal, () => {
			showSettingHelp();
		});
		// Unlocked as soon as the modal is handed over; the settings dialog's own controls are not
		// gated by this flag.
		isBtnLock = false;
	}

	//################################################################################
	// 
	// Google Play Game Services
	// 
	//################################################################################
	//================================================================================
	// GPGS ダイアログの表示
	//================================================================================
	private void showGpgsList() {
		if ( isBtnLock ) {
			return;
		}
		isBtnLock = true;

		// Achievement progress is sent each time this list opens. It is only reached through
		// gpgsAction once Play Games reports an authenticated user.
		GameManager.Instance.checkAchieveCharacters();
		GameManager.Instance.checkAchieveDungeons();
		GameManager.Instance.checkAchieveMirrors();
		GameManager.Instance.checkAchieveMonsters();
		//----------------------------------------------------------------
		// ModalDialogを作成
		//----------------------------------------------------------------
		ListDialog dialog = PrefabManager.Instance.GetGameObject (Resources.Load ("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog> ();
		// Same list build as the settings menu: clear, then stack cells with a running offset.
		dialog.clearListDialog ();
		float offset = 0f;

		//----------------------------------------------------------------
		// ログアウト
		//----------------------------------------------------------------
		GameObject cell = dialog.addTextButtonListCell (offset);
		TextButtonListCell gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("Google Play連携解除"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					// gpgsSignOutAction signs out, records the flags and closes any open dialog.
					gpgsSignOutAction ();
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// セーブ＆ロード
		//----------------------------------------------------------------
		cell = dialog.addTextButtonListCell (offset);
		gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("セーブデータ"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					// The saved-game flow continues asynchronously in OnSavedGameSelected.
					gpgsSaveDataAction ();
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// 実績を表示
		//----------------------------------------------------------------
		cell = dialog.addTextButtonListCell (offset);
		gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("実績確認"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					// Opens the platform's achievements screen; only a NotAuthorized result is
					// handled.
					gpgsAcheivementAction ();
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		RectTransform rect = (RectTransform)dialog.gameObject.transform;
		rect.sizeDelta = new Vector3 ( rect.sizeDelta.x,	offset,	0);

		// Closing this list returns to the settings menu.
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, PrefabManager.Instance.gameObject, dialog.gameObject, LocalizeManager.Instance.Get("Google Play連携")), () => {
			showSettingHelp();
		});
		isBtnLock = false;
	}

	//================================================================================
	// Google Play - Achievement
	//================================================================================
	private void gpgsAction() {
		// Signed-in users go straight to the list; otherwise sign-in runs first and the method
		// calls itself again.
		if ( PlayGamesPlatform.Instance.IsAuthenticated () ) {
			showGpgsList ();
		} else {
			//----------------------------------------------------------------
			// ローディング開始
			//----------------------------------------------------------------
			startLoading ();
			// The callback is asynchronous; the loading overlay started above covers the wait and
			// is stopped after either branch.
			PlayGamesPlatform.Instance.Authenticate ((bool success) => {
				if (success) {
					// Sign-in result flags are stored through GameManager as a pair, always set to
					// opposite values.
					GameManager.Instance.setGPGSSignOutFlag ( false );
					GameManager.Instance.setGPGSSignInFlag ( true );
					// Now authenticated, so this call takes the first branch and opens the list
					// without a second sign-in.
					gpgsAction ();
				} else {
					GameManager.Instance.setGPGSSignOutFlag ( true );
					GameManager.Instance.setGPGSSignInFlag ( false );
					// The failure dialog has no title and no close callback, so closing it returns
					// to the hub.
					GameManager.Instance.showMessageDialog (
						canvas,
						LocalizeManager.Instance.Get("Google Playとの接続に失敗しました。"),
						null,
						null
					);
				}
				//----------------------------------------------------------------
				// ローディング終了
				//---------------------------------------------------------------
				stopLoading();
			});
		}
	}

	//================================================================================
	// google ログアウト
	//================================================================================
	private void gpgsSignOutAction() {
		// ログアウト
		((PlayGamesPlatform)Social.Active).SignOut ();
		// The flags are set to the signed-out pair, the reverse of a successful sign-in.
		GameManager.Instance.setGPGSSignOutFlag ( true );
		GameManager.Instance.setGPGSSignInFlag ( false );
		// Closes the open dialog with no follow-up, so the user ends up on the hub.
		GameManager.Instance.disShowDialog (null);
	}

	//================================================================================
	// google セーブ＆ロード
	//================================================================================
	private void gpgsSaveDataAction() {
		// The selection screen shows at most 2 slots and allows both creating a new slot and
		// deleting one.
		uint maxNumToDisplay = 2;
		bool allowCreateNew = true;
		bool allowDelete = true;

		// The overlay stays up until a later callback in this chain calls stopLoading.
		startLoading ();
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		// The title passed to the selection screen is a fixed English string.
		savedGameClient.ShowSelectSavedGameUI ("Select saved game",
			maxNumToDisplay,
			allowCreateNew,
			allowDelete,
			OnSavedGameSelected);
	}

	/// <summary>
	/// Called by the selection screen. An empty filename means the create-new entry was picked. A
	/// chosen slot leads to a save-or-load choice, and a cancel only stops loading.
	/// </summary>
	public void OnSavedGameSelected (SelectUIStatus status, ISavedGameMetadata game) {
		if (status == SelectUIStatus.SavedGameSelected) {
			if (string.IsNullOrEmpty ( game.Filename ) ) {
				// 新規
				Guid uniqueGuid = Guid.NewGuid();
				// A new GUID string becomes the slot name, and the current data is written through
				// SaveGame. UseLongestPlaytime makes the library keep the version with the longest
				// play time on conflict.
				GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution (
					uniqueGuid.ToString (),
					GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
					ConflictResolutionStrategy.UseLongestPlaytime,
					this.SaveGame
				);
			} else {
				// Loading stops while the user chooses; the save and load options each start it
				// again, and cancel stops it once more.
				stopLoading ();
				// dialog表示
				GameManager.Instance.showConfirmDialog ( canvas,
					LocalizeManager.Instance.Get("現在のゲームデータで\n上書きセーブしますか？\n\nそれとも現在のゲームデータにロードしますか？"),
					game.Description,
					LocalizeManager.Instance.Get("セーブ"),
					() => {
						// SE
						SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/decision22" );
						// このダイアログを閉じてから処理
						GameManager.Instance.disShowDialog ( () => {
							// Reopens the chosen slot and overwrites it with the current data
							// through SaveGame.
							startLoading ();
							GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution (
								game.Filename,
								GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
								ConflictResolutionStrategy.UseLongestPlaytime,
								this.SaveGame
							);
						});
					},
					LocalizeManager.Instance.Get("ロード"),
					() => {
						// SE
						SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/decision22" );
						// このダイアログを閉じてから処理
						GameManager.Instance.disShowDialog ( () => {
							// Reopens the same slot but hands it to LoadGame, which reads it
							// instead of writing.
							startLoading ();
							GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution (
								game.Filename,
								GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
								ConflictResolutionStrategy.UseLongestPlaytime,
								this.LoadGame
							);
						});
					},
					() => {
						// キャンセル
						stopLoading ();
					},
					null
				);
			}
		} else {
			// キャンセル
			stopLoading ();
		}
	}

	//================================================================================
	// google ロード
	//================================================================================
	private void LoadGame (SavedGameRequestStatus status, ISavedGameMetadata game) {
		// On a successful open, the bytes are read and OnSavedGameDataRead continues the chain;
		// the overlay stays up until then.
		if (status == SavedGameRequestStatus.Success) {
			ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
			savedGameClient.ReadBinaryData(game, OnSavedGameDataRead);
		} else {
			GameManager.Instance.showMessageDialog ( canvas,
				LocalizeManager.Instance.Get("ゲームデータの取得に\n失敗しました。"),
				null,
				null
			);
			// The chain ends here on failure, so the overlay must be taken down in this branch.
			stopLoading ();
		}
	}

	/// <summary>
	/// Turns the bytes back into a GameDataModel; a null result is treated the same as a failed
	/// read.
	/// </summary>
	public void OnSavedGameDataRead (SavedGameRequestStatus status, byte[] data) {
		if (status == SavedGameRequestStatus.Success) {
			GameDataModel loadData = GameManager.Instance.toObject<GameDataModel>(data);
			if ( loadData == null ) {
				GameManager.Instance.showMessageDialog ( canvas,
					LocalizeManager.Instance.Get("ゲームデータの取得に\n失敗しました。"),
					null,
					null
				);
			} else {
				// The loaded data is saved locally first, then the scene is reloaded so every
				// screen rebuilds from it rather than the old in-memory state.
				GameManager.Instance.saveGameData (loadData);
				// ロードを優先して戻る
				SceneManager.Instance.transfer ( canvas, "OfficeScene", "2DFantasyArt/background/background_14" );
			}
		} else {
			GameManager.Instance.showMessageDialog ( canvas,
				LocalizeManager.Instance.Get("ゲームデータの取得に\n失敗しました。"),
				null,
				null
			);
		}
		// Runs on every path, success or failure, ending the loading started before the open.
		stopLoading ();
	}

	//================================================================================
	// google セーブ
	//================================================================================
	private void SaveGame (SavedGameRequestStatus status, ISavedGameMetadata game) {
		if (status == SavedGameRequestStatus.Success) {
			ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
			// The whole current GameDataModel is sent as bytes; nothing is merged with what the
			// slot held before.
			byte[] saveData = GameManager.Instance.toByteArray<GameDataModel>( GameManager.Instance.nowData );
			SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder ();
			// The description reads as a member count plus the name of the next normal dungeon
			// class, later shown when the slot is picked again.
			builder = builder
				.WithUpdatedDescription (
					LocalizeManager.Instance.Get("契約:") +
					GameManager.Instance.nowData.members().Count +
					", Next Dungeon:" +
					DungeonDataModel.getClassName ( (DungeonDataModel.DUNGEON_CLASS)GameManager.Instance.nowData.NormalDungeonIndex )
				);
			SavedGameMetadataUpdate updatedMetadata = builder.Build ();
			// The commit is asynchronous; OnSavedGameWritten reports the result and stops loading.
			savedGameClient.CommitUpdate (game, updatedMetadata, saveData, OnSavedGameWritten);
		} else {
			GameManager.Instance.showMessageDialog ( canvas,
				LocalizeManager.Instance.Get("ゲームデータの保存に\n失敗しました。"),
				null,
				null
			);
			// An open failure ends the chain here, so loading is stopped in this branch.
			stopLoading ();
		}
	}

	/// <summary>
	/// Last step of a save: it tells the user the outcome and always removes the overlay.
	/// </summary>
	public void OnSavedGameWritten (SavedGameRequestStatus status, ISavedGameMetadata game) {
		if (status == SavedGameRequestStatus.Success) {
			GameManager.Instance.showMessageDialog ( canvas,
				LocalizeManager.Instance.Get("現在のゲームデータを\n保存しました。"),
				null,
				null
			);
		} else {
			GameManager.Instance.showMessageDialog ( canvas,
				LocalizeManager.Instance.Get("ゲームデータの保存に\n失敗しました。"),
				null,
				null
			);
		}
		stopLoading ();
	}

	//================================================================================
	// google実績
	//================================================================================
	private void gpgsAcheivementAction() {
		PlayGamesPlatform.Instance.ShowAchievementsUI ((UIStatus status) => {
			// Only NotAuthorized is acted on, by recording the signed-out flag pair; other results
			// are ignored.
			if (status == UIStatus.NotAuthorized ) {
				GameManager.Instance.setGPGSSignOutFlag ( true );
				GameManager.Instance.setGPGSSignInFlag ( false );
			}
		});
	}

	//################################################################################
	// 
	// Document
	// 
	//################################################################################
	private void documentBtnAction() {
		// A locked tap returns before the sound effect, as with the other hub buttons.
		if ( isBtnLock ) {
			return;
		}

		// SE
		SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/decision22" );

		// dialog表示
		showCollectList ();
	}

	//================================================================================
	// document
	//================================================================================
	private void showCollectList() {
		if ( isBtnLock ) {
			return;
		}
		// Locked while the document menu is assembled, released once it is displayed.
		isBtnLock = true;

		//----------------------------------------------------------------
		// ListDialog
		//----------------------------------------------------------------
		ListDialog dialog = PrefabManager.Instance.GetGameObject (Resources.Load ("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog> ();
		dialog.clearListDialog ();
		float offset = 0f;

		//----------------------------------------------------------------
		// 傭兵資料
		//----------------------------------------------------------------
		GameObject cell = dialog.addTextButtonListCell (offset);
		TextButtonListCell gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("傭兵資料"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					showCharaJobList ();
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// モンスター資料
		//----------------------------------------------------------------
		cell = dialog.addTextButtonListCell (offset);
		gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("モンスター資料"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					showMonsterTypeList ();
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		RectTransform rect = (RectTransform)dialog.gameObject.transform;
		rect.sizeDelta = new Vector3 ( rect.sizeDelta.x,	offset,	0);

		// No close callback, so closing returns to the hub.
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, PrefabManager.Instance.gameObject, dialog.gameObject, LocalizeManager.Instance.Get("キャラクター資料")), null);
		isBtnLock = false;
	}

	//================================================================================
	// キャラクター資料
	//================================================================================
	private void showCharaJobList() {
		if ( isBtnLock ) {
			return;
		}
		isBtnLock = true;

		//----------------------------------------------------------------
		// ListDialog
		//----------------------------------------------------------------
		ListDialog dialog = PrefabManager.Instance.GetGameObject (Resources.Load ("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog> ();
		dialog.clearListDialog ();
		float offset = 0f;

		//----------------------------------------------------------------
		// 戦士
		//----------------------------------------------------------------
		ImageTextButtonListCell cell = dialog.addImageTextButtonListCell (offset);
		// Each job cell starts at id 0; tapping it closes this menu and opens the roster for that
		// job.
		cell.initCellParameter (
			0,
			null,
			Common.getJobName (GameDataModel.JOB_TYPE.FIGHTER),
			null,
			Common.getJobIcon (GameDataModel.JOB_TYPE.FIGHTER),
			(ImageTextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					showCharaList ( GameDataModel.JOB_TYPE.FIGHTER);
				});
			}
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// 盗賊
		//----------------------------------------------------------------
		cell = dialog.addImageTextButtonListCell (offset);
		// Same cell setup as the fighter entry, for the scout job.
		cell.initCellParameter (
			0,
			null,
			Common.getJobName (GameDataModel.JOB_TYPE.SCOUT),
			null,
			Common.getJobIcon (GameDataModel.JOB_TYPE.SCOUT),
			(ImageTextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					showCharaList ( GameDataModel.JOB_TYPE.SCOUT);
				});
			}
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// 魔術師
		//----------------------------------------------------------------
		cell = dialog.addImageTextButtonListCell (offset);
		cell.initCellParameter (
			0,
			null,
			Common.getJobName (GameDataModel.JOB_TYPE.MAGE),
			null,
			Common.getJobIcon (GameDataModel.JOB_TYPE.MAGE),
			(ImageTextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					showCharaList ( GameDataModel.JOB_TYPE.MAGE);
				});
			}
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// 僧侶
		//----------------------------------------------------------------
		cell = dialog.addImageTextButtonListCell (offset);
		cell.initCellParameter (
			0,
			null,
			Common.getJobName (GameDataModel.JOB_TYPE.HEALER),
			null,
			Common.getJobIcon (GameDataModel.JOB_TYPE.HEALER),
			(ImageTextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					showCharaList ( GameDataModel.JOB_TYPE.HEALER);
				});
			}
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		RectTransform rect = (RectTransform)dialog.gameObject.transform;
		rect.sizeDelta = new Vector3 ( rect.sizeDelta.x,	offset,	0);

		// Closing the job menu goes back to the document menu.
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, PrefabManager.Instance.gameObject, dialog.gameObject, LocalizeManager.Instance.Get("傭兵資料")), () => {
			showCollectList();
		});
		isBtnLock = false;
	}

	//================================================================================
	// キャラクター一覧
	//================================================================================
	private void showCharaList( GameDataModel.JOB_TYPE job ) {
		if ( isBtnLock ) {
			return;
		}
		isBtnLock = true;

		//----------------------------------------------------------------
		// キャラクター一覧
		//----------------------------------------------------------------
		DataTable table = SQLiteManager.Instance.getDataTable ( "character" );
		List<CharacterTable> list = new List<CharacterTable> ();
		foreach (DataRow row in table.Rows ) {
			if ( (int)job == (int)row["job"]) {
				list.Add ( new CharacterTable ( row ));
			}
		}

		ListDialog dialog = PrefabManager.Instance.GetGameObject (Resources.Load ("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog> ();
		dialog.clearListDialog ();
		float offset = 0f;

		foreach ( var chara in list ) {
			ImageTextButtonListCell cell = dialog.addImageTextButtonListCell (offset);
			// Marks whether the character was found among the player's members, so the placeholder
			// branch is skipped.
			bool isCollect = false;
			//----------------------------------------------------------------
			// 獲得チェック
			//----------------------------------------------------------------
			foreach (var member in GameManager.Instance.nowData.members()) {
				if ( member.id == chara.id ) {
					cell.initCellParameter (
						chara.id,
						string.Empty,
						chara.getName (),
						"★" + chara.baseRare,
						chara.icon (),
						null
					);
					// Only collected entries get this call; uncollected cells keep their default
					// look.
					cell.disableCellColor ( false );
					isCollect = true;
					break;
				}
			}

			//----------------------------------------------------------------
			// 未獲得
			//----------------------------------------------------------------
			if ( !isCollect ) {
				// Characters not collected show blank text and a question-mark image, hiding which
				// character it is.
				cell.initCellParameter (
					chara.id,
					string.Empty,
					string.Empty,
					string.Empty,
					"images/question",
					null
				);
			}
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;
		}

		RectTransform rect = (RectTransform)dialog.gameObject.transform;
		rect.sizeDelta = new Vector3 ( rect.sizeDelta.x,	offset,	0);

		// The title adds the job name in brackets, and closing returns to the job menu.
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, PrefabManager.Instance.gameObject, dialog.gameObject, LocalizeManager.Instance.Get("傭兵資料") + "(" + Common.getJobName(job) + ")"), () => {
			showCharaJobList();
		});
		isBtnLock = false;
	}

	//================================================================================
	// モンスター資料
	//================================================================================
	private void showMonsterTypeList() {
		if ( isBtnLock ) {
			return;
		}
		isBtnLock = true;

		//----------------------------------------------------------------
		// モンスター資料をペアレントに設定
		//----------------------------------------------------------------
		ListDialog dialog = PrefabManager.Instance.GetGameObject (Resources.Load ("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog> ();
		dialog.clearListDialog ();
		float offset = 0f;

		//----------------------------------------------------------------
		// モンスター資料(通常)
		//----------------------------------------------------------------
		GameObject cell = dialog.addTextButtonListCell (offset);
		TextButtonListCell gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("通常モンスター"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					showMonsterList ( false );
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// モンスター資料(BOSS)
		//----------------------------------------------------------------
		cell = dialog.addTextButtonListCell (offset);
		gameSetting = cell.GetComponent<TextButtonListCell> ();
		gameSetting.initCellParameter (
			LocalizeManager.Instance.Get("ボスモンスター"),
			(TextButtonListCell _cell) => {
				GameManager.Instance.disShowDialog ( () => {
					showMonsterList ( true );
				});
			},
			false
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		RectTransform rect = (RectTransform)dialog.gameObject.transform;
		rect.sizeDelta = new Vector3 ( rect.sizeDelta.x,	offset,	0);

		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, PrefabManager.Instance.gameObject, dialog.gameObject, LocalizeManager.Instance.Get("モンスター資料")), () => {
			showCollectList ();
		});
		isBtnLock = false;
	}

	//================================================================================
	// モンスターリスト
	//================================================================================
	private void showMonsterList( bool isBoss ) {
		if ( isBtnLock ) {
			return;
		}
		isBtnLock = true;

		//----------------------------------------------------------------
		// monster store
		//----------------------------------------------------------------
		DataTable table = SQLiteManager.Instance.getDataTable ( "monster" );
		List<MonsterTable> list = new List<MonsterTable> ();
		foreach (DataRow row in table.Rows ) {
			// Only BOSS rows go in the boss list and only NORMAL rows in the normal list; rows of
			// any other type appear in neither.
			if ( isBoss && (int)row["type"] == (int)MonsterTable.TYPE.BOSS ) {
				list.Add ( new MonsterTable ( row ));
			} else if ( !isBoss && (int)row["type"] == (int)MonsterTable.TYPE.NORMAL ) {
				list.Add ( new MonsterTable ( row ));
			}
		}

		ListDialog dialog = PrefabManager.Instance.GetGameObject (Resources.Load ("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog> ();
		dialog.clearListDialog ();
		float offset = 0f;

		foreach ( var monster in list ) {
			ImageTextButtonListCell cell = dialog.addImageTextButtonListCell (offset);
			// A monster counts as known if its id is in CollectMonsters, which the debug entry
			// also fills.
			if (GameManager.Instance.nowData.CollectMonsters.Contains (monster.id)) {
				// Stats are shown in three lines, padded so the second column lines up; the line
				// below the stats shows the CP earned for defeating it.
				cell.initCellParameter (
					monster.id,
					monster.getName (),
					" Lv：" +
					padding( monster.level ) +
					" HP：" +
					monster.hp +
					"\nATK：" +
					padding( monster.atk ) +
					"DEF：" +
					monster.def +
					"\nSPD：" +
					padding( monster.spd ) +
					"MAG：" +
					monster.mag,
					LocalizeManager.Instance.Get("討伐CP:")  + monster.cp,
					monster.icon (),
					null
				);
				cell.disableCellColor ( false );
			} else {
				// Unknown monsters get blank text and the question-mark image, the same way
				// uncollected characters are hidden.
				cell.initCellParameter (
					monster.id,
					string.Empty,
					string.Empty,
					string.Empty,
					"images/question",
					null
				);
			}
			offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;
		}

		RectTransform rect = (RectTransform)dialog.gameObject.transform;
		rect.sizeDelta = new Vector3 ( rect.sizeDelta.x,	offset,	0);

		// Closing the monster list returns to the normal-or-boss choice.
		GameManager.Instance.showDialog (GameManager.Instance.createModalDialog (canvas, PrefabManager.Instance.gameObject, dialog.gameObject, LocalizeManager.Instance.Get("モンスター資料")), () => {
			showMonsterTypeList ();
		});
		isBtnLock = false;
	}

	/// <summary>
	/// Pads a number with trailing spaces so numbers of up to four digits take five characters: 7
	/// gives "7" plus four spaces, 42 plus three, 999 plus two, and 1500 plus one.
	/// </summary>
	private string padding( int num ) {
		// Any value below 10, including negatives, falls into the four-space case.
		if ( num < 10 ) {
			return num + "    ";
		}
		if ( num < 100 ) {
			return num + "   ";
		}
		if ( num < 1000 ) {
			return num + "  ";
		}
		// Values of 1000 or more, of any length, get a single space.
		return num + " ";
	}



	//################################################################################
	// 
	// ギフト
	// 
	//################################################################################
	//================================================================================
	// giftタッチ
	//================================================================================
	private void giftBtnAction() {
		if (isBtnLock) {
			return;
		}
		// The lock covers only the dialog setup in this method and is released at the end, before
		// the user answers.
		isBtnLock = true;
		// SE
		SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/decision22" );

		string message = string.Empty;
		// The message is built in code for each language rather than through LocalizeManager,
		// since it contains the remaining count.
		if ( GameManager.Instance.isJapanese () ) {
			message = "広告動画を視聴して報酬を受け取りますか？\n\n本日あと" + GameManager.Instance.nowData.DailyRewardLeftCnt + "回";
		} else {
			message = "Watch an Ad-video to receive a random reward?\n\nToday's remaining reward:" + GameManager.Instance.nowData.DailyRewardLeftCnt;
		}
		GameManager.Instance.showConfirmDialog ( canvas,
		                                        message,
		                                        null,
		                                        LocalizeManager.Instance.Get("動画視聴"),
		                                        () => {
				// SE
				SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/decision22" );
			// 起動
			isMovie = true;
			// Set again here because the lock from the start of the method has been released by
			// the time the user confirms.
			isBtnLock = true;
			// このダイアログを閉じてから処理
			GameManager.Instance.disShowDialog ( () => {
				// Unity Ads is used when it is initialized and the rewardedVideo placement is
				// ready; otherwise an AppLovin interstitial is shown and its outcome arrives in
				// onAppLovinEventReceived.
				if (Advertisement.isInitialized && Advertisement.IsReady ("rewardedVideo")) {
					// 動画を起動
					Advertisement.Show ("rewardedVideo", new ShowOptions () {
						resultCallback = (ShowResult result) => {
							// Both flags are cleared whatever the result; only a Finished result
							// grants a reward, so skipped or failed views give nothing.
							isMovie = false;
							isBtnLock = false;
							if ( result == ShowResult.Finished ) {
								watchedMovie();
							}
						}
					});
				} else {
					// AppLovin の動画を起動
					AppLovin.ShowInterstitial ();
				}
			});
		}, null, null, null, null);
		// Runs right after the confirm dialog is shown, so the lock does not stay held while the
		// dialog waits.
		isBtnLock = false;
	}

	//================================================================================
	// 動画視聴の報酬
	//================================================================================
	private void watchedMovie() {
		// Range with int bounds excludes the maximum, so lottery is 1 to 20 with equal odds.
		int lottery = UnityEngine.Random.Range ( 1, 21 );
		string icon = string.Empty;
		string rewardName = string.Empty;
		string message;
		// Values 1 to 10 (50%) give CP equal to lottery × 100, i.e. 100 to 1000; e.g. lottery 7
		// gives 700 CP.
		if ( lottery <= 10 ) {
			int cp = lottery * 100;
			GameManager.Instance.nowData.Cp += cp;
			rewardName = cp + "CP";
			icon = "DiWoLootIcons/focusing_crystal";
		} else if ( lottery <= 18 ) {
			GameManager.Instance.nowData.Tickets += 1;
			rewardName = LocalizeManager.Instance.Get("召喚チケット");
			icon = "2DFantasyArt/item/item_85";
		} else {
			GameManager.Instance.nowData.Revival += 1;
			rewardName = LocalizeManager.Instance.Get("復活薬");
			icon = "2DFantasyArt/item/item_116";
		}
		if ( GameManager.Instance.isJapanese () ) {
			message = "動画視聴の報酬として\n【" + rewardName + "】を入手しました！";
		} else {
			message = "Got 【" + rewardName + "】as a reward\nfor watching ad-video!";
		}
		// The count is lowered after the reward is applied; setGiftBtn then drops the listener and
		// hides the balloon once it reaches 0.
		GameManager.Instance.nowData.DailyRewardLeftCnt -= 1;
		setGiftBtn ();
		GameManager.Instance.showConfirmImageDialog ( canvas,
			message,
			null,
			LocalizeManager.Instance.Get("閉じる"),
			() => {
				SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/cancel2" );
				// Closing the reward dialog returns to the hub.
				GameManager.Instance.disShowDialog (null);
			},
			null,
			null,
			icon,
			null,
			null
		);
	}

	//================================================================================
	// 動画をロード
	//================================================================================
	private void loadMovie() {
		// Initialization is skipped on unsupported platforms and when already done; test mode
		// follows GameManager's debug flag.
		if (Advertisement.isSupported) {
			if ( !Advertisement.isInitialized ) {
				bool isTest = GameManager.Instance.isDebug ();
				Advertisement.Initialize ("YOUR_UNITY_ADS_GAME_ID", isTest);
			}
		}
	}

	//----------------------------------------------------------------
	// イベントの受信を行う関数
	// Unityからの呼び出しで使われるメソッド
	//----------------------------------------------------------------
	private void onAppLovinEventReceived(string ev) {
		// Events are matched by substring. A failed load shows a retry message, initializes Unity
		// Ads again if needed, and releases both flags held since the confirm.
		if(ev.Contains("LOADINTERFAILED")) {
			GameManager.Instance.showMessageDialog ( canvas,
				LocalizeManager.Instance.Get("広告動画が\n取得できませんでした。\n時間をおいて\n再試行してください。"),
				null,
				null
			);
			// 動画を再度ロード
			loadMovie();
			isMovie = false;
			isBtnLock = false;
		} else if (ev.Contains("LOADEDINTER")) {
			isMovie = true;
			isBtnLock = true;
			SoundManager.Instance.fadeOut ();
		} else if ( ( isMovie ) && ev.Contains("HIDDENINTER") ) {
			isMovie = false;
			isBtnLock = false;
			watchedMovie();
			// The hub's background music is restarted after the reward dialog has been opened.
			SoundManager.Instance.fadeStartBGM ( SoundManager.Instance.getSceneBGM ("OfficeScene") );
		}
		// Every event string is logged, including ones no branch handles.
		Debug.Log (ev);
	}

	//################################################################################
	// 
	// 移動
	// 
	//################################################################################
	private void moveBtnAction() {
		// A locked tap is ignored before the sound plays.
		if ( isBtnLock ) {
			return;
		}

		// SE
		SoundManager.Instance.PlayOneShotSE ( "sound/soundeffect-lab/decision22" );

		// dialog表示
		showMoveList ();
	}

	//================================================================================
	// 移動リスト
	//================================================================================
	private void showMoveList() {
		if ( isBtnLock ) {
			return;
		}
		isBtnLock = true;

		//----------------------------------------------------------------
		// ListDialog
		//----------------------------------------------------------------
		ListDialog dialog = PrefabManager.Instance.GetGameObject (Resources.Load ("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog> ();
		dialog.clearListDialog ();
		float offset = 0f;

		//----------------------------------------------------------------
		// 自宅
		//----------------------------------------------------------------
		ImageTextButtonListCell cell = dialog.addImageTextButtonListCell (offset);
		// The home entry has no action, so tapping it does nothing; this screen is the home
		// location.
		cell.initCellParameter (
			0,
			LocalizeManager.Instance.Get("自宅"),
			"2DFantasyArt/background/background_14_icon",
			null
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// ギルド
		//----------------------------------------------------------------
		cell = dialog.addImageTextButtonListCell (offset);
		cell.initCellParameter (
			0,
			LocalizeManager.Instance.Get("ギルド"),
			"2DFantasyArt/background/background_33_icon",
			(ImageTextButtonListCell _cell) => {
				// Each destination passes its background image path along with the scene name to
				// the transition.
				SceneManager.Instance.transfer ( canvas, "GuildScene", "2DFantasyArt/background/background_33" );
			}
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// 地を穿つ穴
		//----------------------------------------------------------------
		cell = dialog.addImageTextButtonListCell (offset);
		cell.initCellParameter (
			0,
			LocalizeManager.Instance.Get("地を穿つ穴"),
			"2DFantasyArt/background/background_3_icon",
			(ImageTextButtonListCell _cell) => {
				// The dungeon and mirror entries follow the same pattern with their own scene and
				// background.
				SceneManager.Instance.transfer ( canvas, "NormalDungeonScene", "2DFantasyArt/background/background_3" );
			}
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//----------------------------------------------------------------
		// 封魔の鏡
		//----------------------------------------------------------------
		cell = dialog.addImageTextButtonListCell (offset);
		cell.initCellParameter (
			0,
			LocalizeManager.Instance.Get("封魔の鏡"),
			"2DFantasyArt/background/background_71_icon",
			(ImageTextButtonListCell _cell) => {
				SceneManager.Instance.transfer ( canvas, "MirrorScene", "2DFantasyArt/background/background_71" );
			}
		);
		offset += cell.transform.GetComponent <RectTransform>().sizeDelta.y;

		//------------------------------------------------
		// 表示領域変更
		//------------------------------------------------
		RectTransform rect = (RectTransform)dialog.gameObject.transform;
		rect.sizeDelta = new Vector3 ( rect.sizeDelta.x,	offset,	0);

		// This modal is parented to the scene's gameObject, and its close callback destroys the
		// list object instead of reopening a parent menu.
		GameManager.Instance.showDialog (
			GameManager.Instance.createModalDialog (
				canvas, 
				gameObject,
				dialog.gameObject, 
				LocalizeManager.Instance.Get("移動メニュー")
			), 
			() => {
				Destroy ( dialog.gameObject );
			}
		);
		isBtnLock = false;
	}

	//################################################################################
	// 
	// ballon表示関連
	// 
	//################################################################################
	//================================================================================
	// ダイアログが表示されていたら非表示、されてなければ表示
	//================================================================================
	private void activeBallon( bool active = true ) {
		// Called from Update on every frame, so setGiftBtn also runs each frame and re-registers
		// the gift listener every time.
		moveBallon.SetActive ( active );
		documentBallon.SetActive ( active );
		settingBallon.SetActive ( active );
		setGiftBtn ();
	}

	//================================================================================
	// ギフトボタンが利用可能か
	//================================================================================
	private void setGiftBtn() {
		// Clearing first stops listeners from stacking up across the many calls; with no rewards
		// left the button ends up with no listener at all.
		giftBtn.onClick.RemoveAllListeners ();
		// The gift balloon follows only the reward count, not the active flag, so it can stay
		// visible while the other balloons are hidden.
		if ( GameManager.Instance.nowData.DailyRewardLeftCnt > 0 ) {
			giftBtn.onClick.AddListener(giftBtnAction);
			giftBallon.gameObject.SetActive ( true );
		} else {
			giftBallon.gameObject.SetActive ( false );
		}
	}

	//################################################################################
	// 
	// Event
	// 
	//################################################################################
	//================================================================================
	// Touch Event
	//================================================================================
	private void Update() {
		//----------------------------------------------------------------
		// ポインターの表示
		//----------------------------------------------------------------
		if ( Input.GetMouseButtonDown (0) ) {
			// Clear removes the previous burst so only one effect shows at a time; the click is
			// turned into a world point 5 units in front of the main camera.
			touchEffect.Clear();
			touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5f));
			touchEffect.Play();
		}

		//----------------------------------------------------------------
		// ボタンの表示
		//----------------------------------------------------------------
		if ( GameManager.Instance.modalDialogList.Count > 0 || isMovie ) {
			activeBallon (false);
		} else {
			activeBallon (true);
		}
	}

	//================================================================================
	// ローディング開始
	//================================================================================
	private void startLoading() {
		// Moving the overlay to the last sibling draws it above every other child of its parent
		// before it is shown.
		loadingLock.transform.SetAsLastSibling ();
		loadingLock.gameObject.SetActive ( true );
		GameManager.Instance.startLoadingIndicator ();
	}

	//================================================================================
	// ローディング終了
	//================================================================================
	private void stopLoading() {
		// Hides the overlay and stops GameManager's indicator; it is safe to reach on every branch
		// of the callback chains above.
		loadingLock.gameObject.SetActive ( false );
		GameManager.Instance.stopLoadingIndicator ();
	}
}

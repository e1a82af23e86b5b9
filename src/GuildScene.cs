/*
 * Runs the guild screen, where three buttons open modal list dialogs: one for summoning
 * mercenaries, one for spending crystals on training, limit breaks and skills, and one for moving
 * to other scenes. Each list builder adds cells at a running height, sizes the list to their total
 * and passes a close action that usually reopens the previous level, so menus are rebuilt on each
 * return rather than kept on a stack. A summon rolls a rarity, picks a character of that rarity
 * from the character table, then saves a new member, raises an owned one's rarity, or pays CP when
 * that member is at its cap. Paid summons go through IAPManager, and its success callback plays
 * the summon animation before granting and consuming the product. The isBtnLock flag is shared by
 * every entry point and stays set for the whole summon animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class GuildScene : MonoBehaviour
{
    /// <summary>
    /// Parent for every dialog, message and confirm box this scene opens; it is also handed to
    /// scene transfers.
    /// </summary>
    public GameObject canvas;

    /// <summary>
    /// Moved to each new pointer-down position and replayed by Update.
    /// </summary>
    public ParticleSystem touchEffect;
    /// <summary>
    /// Raised before a store purchase or the daily time lookup starts; the purchase callbacks and
    /// both outcomes of the time lookup hide it again.
    /// </summary>
    public GameObject loadingLockBtn;

    /// <summary>
    /// Hint balloons over the three buttons; Update hides all three while any modal dialog is open.
    /// </summary>
    public GameObject moveBallon;
    public GameObject editBallon;
    public GameObject crystalBallon;

    public Button editBtn;
    public Button crystalBtn;
    public Button moveBtn;

    /// <summary>
    /// Re-entry guard checked by every button action and menu builder. Builders set and clear it
    /// within one synchronous call, so it mainly blocks input while summonAnime runs, which holds
    /// it from the start of the animation until after its result action returns.
    /// </summary>
    bool isBtnLock = false;
    /// <summary>
    /// Seconds for each fade of the summon image. Together with WAIT_TIME the animation lasts about
    /// 1 + 3 + 1 = 5 seconds, plus up to one frame of overshoot per loop.
    /// </summary>
    const float FADE_INTERVAL = 1.0f;
    const float WAIT_TIME = 3.0f;
    /// <summary>
    /// Scene-held views reused for training, limit break and skill learning; each is re-initialised
    /// with the chosen character every time before being wrapped in a modal dialog.
    /// </summary>
    public GrowMemberView growMemberView;
    public BreakLimitMemberView breakLimitMemberView;
    public LearnSkillMemberView learnSkillMemberView;

    /// <summary>
    /// Image faded in and out by summonAnime; only its alpha changes, and the color stays white.
    /// </summary>
    public Image summonAnimeTexture;
    public ParticleSystem summonParticle;

    // Use this for initialization
    void Start()
    {
        // Listeners are attached once; each action checks isBtnLock itself, so taps during a
        // summon animation are ignored.
        editBtn.onClick.AddListener(editBtnAction);
        crystalBtn.onClick.AddListener(crystalBtnAction);
        moveBtn.onClick.AddListener(moveBtnAction);
    }

    // Update is called once per frame
    void Update()
    {
        // A press of mouse button 0 replays the touch effect at the pointer position.
        if (Input.GetMouseButtonDown(0))
        {
            // Clearing first removes particles still alive from the previous tap, so they don't
            // linger once the emitter moves.
            touchEffect.Clear();
            // A z of 5 puts the effect five world units in front of the main camera, on the ray
            // through the pointer.
            touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5f));
            touchEffect.Play();
        }

        // Checked every frame, so the balloons follow the modal dialog list without any event
        // hookup; a single open dialog hides all three.
        if (GameManager.Instance.modalDialogList.Count > 0)
        {
            activeBallon(false);
        }
        else
        {
            activeBallon(true);
        }
    }

    //=============================================================================
    // 傭兵編集ギルド
    //=============================================================================
    private void editBtnAction()
    {
        // Checked here and again in showSelectGacha, so a locked tap plays no sound either.
        if (isBtnLock)
            return;

        // サウンドを鳴らす
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        showSelectGacha(LocalizeManager.Instance.Get("契約召喚"));
    }

    /// <summary>
    /// Builds the summon menu with five cells in a fixed order: paid six-summon, paid single
    /// summon, ticket six-summon, daily summon and normal summon. Each tap first closes this menu
    /// through disShowDialog and then opens its own confirm or message dialog. Those dialogs' final
    /// callbacks call this method again with the same title, so the menu is rebuilt with fresh
    /// ticket counts and store state each time it comes back.
    /// </summary>
    private void showSelectGacha(string title)
    {
        if (isBtnLock)
            return;
        isBtnLock = true;

        // A new ListDialog is instantiated from the prefab for every build, so no cell state
        // carries over between openings.
        ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
        listDialog.clearListDialog();
        // Running y offset: each cell is added at the current total and its height is added after
        // it, so cells stack without overlap and the final total becomes the dialog height.
        float listHeight = 0.0f;
        ImageTextButtonListCell cell = null;

        // 課金召喚
        int summonablePaidCount = SummonablePaidCount();
        Debug.Log("課金召喚対象数：" + summonablePaidCount);

        // 6連召喚
        cell = listDialog.addImageTextButtonListCell(listHeight);
        // A purchase that was paid but not yet consumed takes priority. The cell then resumes it
        // instead of selling a new one, whatever the count.
        var productSummon6 = IAPManager.Instance.checkResumeProduct(IAPManager.SUMMON6);
        if (productSummon6 != null)
        {
            cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("上級六連召喚"), LocalizeManager.Instance.Get("購入済みの契約あり"), "2DFantasyArt/item/item_84", _cell =>
            {
                // サウンドを鳴らす
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                // The menu closes before resumeIAP shows its notice, so the two dialogs never
                // overlap.
                GameManager.Instance.disShowDialog(() =>
                {
                    resumeIAP(productSummon6);
                });
            });
        }

        else if (summonablePaidCount >= 6)
        {
            // Store lookup for a fresh purchase. When it returns null the cell is shown with a
            // store-failure text and no tap action.
            productSummon6 = IAPManager.Instance.product(IAPManager.SUMMON6);
            if (productSummon6 != null)
            {
                cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("上級六連召喚"), productSummon6.metadata.localizedPriceString, "2DFantasyArt/item/item_84", _cell =>
                {
                    GameManager.Instance.disShowDialog(() =>
                    {
                        // The odds listed match the thresholds in summonPaid: 25% ★4, 40% ★3, 35%
                        // ★2 and 0% ★1.
                        GameManager.Instance.showConfirmDialog(canvas, LocalizeManager.Instance.Get("上級六連召喚を行いますか？")
                                    + LocalizeManager.Instance.Get("\n\n【出現確率】")
                                    + "\n★★★★：25%\n　★★★：40%\n　　★★：35%\n　　　★：0%\n\n"
                                    + LocalizeManager.Instance.Get("※レア度が上限の傭兵は召喚対象から除外されます"),
                                    LocalizeManager.Instance.Get("上級六連召喚"),
                                    LocalizeManager.Instance.Get("召喚実行") + "[" + productSummon6.metadata.localizedPriceString + "]", () =>
                        {
                            //連打対策
                            if (IAPManager.Instance.purchasingProduct != null)
                                return;

                            // サウンドを鳴らす
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                            // Lock and indicator go up before the purchase starts; resultIAPAction
                            // or failedIAPAction take them down.
                            loadingLockBtn.gameObject.SetActive(true);
                            GameManager.Instance.startLoadingIndicator();

                            GameManager.Instance.disShowDialog(() =>
                            {
                                // The purchase starts only after the confirm dialog has closed.
                                // Granting happens later, in resultIAPAction, not here.
                                IAPManager.Instance.purchase(productSummon6, resultIAPAction, failedIAPAction);
                            });
                        }, null, null, () =>
                        {
                            // The last callback reopens this menu with the same title.
                            showSelectGacha(title);
                        });
                    });
                });
            }
            else
            {
                cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("上級六連召喚"), LocalizeManager.Instance.Get("ストア接続失敗"), "2DFantasyArt/item/item_84", null);
            }
        }
        else
        {
            // With fewer than six rarity steps left, the cell is shown but has no action, so a
            // six-summon cannot be bought when it could not grant six steps.
            cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("上級六連召喚"), LocalizeManager.Instance.Get("召喚対象不足"), "2DFantasyArt/item/item_84", null);
        }
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        // 単発召喚
        cell = listDialog.addImageTextButtonListCell(listHeight);
        // Same flow as the six-summon cell, using SUMMON1 and a threshold of one remaining step.
        var productSummon1 = IAPManager.Instance.checkResumeProduct(IAPManager.SUMMON1);
        if (productSummon1 != null)
        {
            cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("上級召喚"), LocalizeManager.Instance.Get("購入済みの契約あり"), "2DFantasyArt/item/item_84", _cell =>
            {
                // サウンドを鳴らす
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                GameManager.Instance.disShowDialog(() =>
                {
                    resumeIAP(productSummon1);
                });
            });
        }
        else if (summonablePaidCount >= 1)
        {
            productSummon1 = IAPManager.Instance.product(IAPManager.SUMMON1);
            if (productSummon1 != null)
            {
                cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("上級召喚"), productSummon1.metadata.localizedPriceString, "2DFantasyArt/item/item_84", _cell =>
                {
                    GameManager.Instance.disShowDialog(() =>
                    {
                        GameManager.Instance.showConfirmDialog(canvas, LocalizeManager.Instance.Get("上級召喚を行いますか？")
                                    + LocalizeManager.Instance.Get("\n\n【出現確率】")
                                    + "\n★★★★：25%\n　★★★：40%\n　　★★：35%\n　　　★：0%\n\n"
                                    + LocalizeManager.Instance.Get("※レア度が上限の傭兵は召喚対象から除外されます"),
                                    LocalizeManager.Instance.Get("上級召喚"),
                                    LocalizeManager.Instance.Get("召喚実行") + "[" + productSummon1.metadata.localizedPriceString + "]", () =>
                        {
                            //連打対策
                            if (IAPManager.Instance.purchasingProduct != null)
                                return;

                            // サウンドを鳴らす
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

                            loadingLockBtn.gameObject.SetActive(true);
                            GameManager.Instance.startLoadingIndicator();

                            GameManager.Instance.disShowDialog(() =>
                            {
                                // The single purchase reaches doGacha with 0 tickets through
                                // resultIAPAction, which selects the paid path.
                                IAPManager.Instance.purchase(productSummon1, resultIAPAction, failedIAPAction);
                            });
                        }, null, null, () =>
                        {
                            showSelectGacha(title);
                        });
                    });
                });
            }
            else
            {
                cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("上級召喚"), LocalizeManager.Instance.Get("ストア接続失敗"), "2DFantasyArt/item/item_84", null);
            }
        }
        else
        {
            cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("上級召喚"), LocalizeManager.Instance.Get("召喚対象不足"), "2DFantasyArt/item/item_84", null);
        }
        listHeight += cell.transform.GetComponent<RectTransform>().sizeDelta.y;

        // 無料召喚
        cell = listDialog.addImageTextButtonListCell(listHeight);
        // Costs 5 tickets for six draws. The ticket check happens inside the dialog, so the cell
        // is always tappable, and a player short of tickets sees the same text with no confirm
        // action.
        cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("六連召喚"), LocalizeManager.Instance.Get("チケット5枚"), "2DFantasyArt/item/item_85", _cell =>
        {
            GameManager.Instance.disShowDialog(() =>
            {
                string summonMessage = string.Empty;
                // The message is built inline per language because it embeds the live ticket
                // count; the odds shown match the thresholds in summonTicket.
                if (GameManager.Instance.isJapanese())
                {
                    summonMessage = "六連召喚を行いますか？\n所持チケット：" +
                        GameManager.Instance.nowData.Tickets +
                        "枚\n\n【出現確率】\n★★★★：05%\n　★★★：15%\n　　★★：30%\n　　　★：50%\n";
                }
                else
                {
                    summonMessage = "Would you like to Six-Summon?\nTicket Left：" +
                        GameManager.Instance.nowData.Tickets +
                        " tickets\n\n【Result Probability】\n★★★★：05%\n　★★★：15%\n　　★★：30%\n　　　★：50%\n";
                }

                // With 4 tickets or fewer, the dialog below passes null as the confirm action.
                if (GameManager.Instance.nowData.Tickets >= 5)
                {
                    GameManager.Instance.showConfirmDialog(canvas,
                        summonMessage,
                        LocalizeManager.Instance.Get("六連召喚"), LocalizeManager.Instance.Get("召喚実行[5枚]"), () =>
                    {
                        // サウンドを鳴らす
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                        GameManager.Instance.disShowDialog(() =>
                        {
                            // The draws run only after the animation ends. doSixGacha(true)
                            // deducts the 5 tickets after all six draws.
                            StartCoroutine(summonAnime(() => { doSixGacha(true); }));
                        });

                    }, null, null, () =>
                    {
                        showSelectGacha(title);
                    });
                }
                else
                {
                    GameManager.Instance.showConfirmDialog(canvas, summonMessage,
                        LocalizeManager.Instance.Get("六連召喚"), LocalizeManager.Instance.Get("召喚実行[5枚]"), null, null, null, () =>
                        {
                            showSelectGacha(title);
                        });
                }
            });
        });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        // 無料召喚
        cell = listDialog.addImageTextButtonListCell(listHeight);
        // Needs the current time from the network before it can choose the day's job, so the
        // loading lock covers the whole lookup.
        cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("デイリー召喚"), LocalizeManager.Instance.Get("チケット2枚"), "2DFantasyArt/item/item_85", _cell =>
        {
            GameManager.Instance.disShowDialog(() =>
            {
                loadingLockBtn.gameObject.SetActive(true);
                GameManager.Instance.startLoadingIndicator();
                GameManager.Instance.getUTCDateTime((dateTime) =>
                {
                    // No time came back: the failure is reported, and the lock and indicator are
                    // taken down here because the success path's cleanup further down is never
                    // reached.
                    if (!dateTime.HasValue)
                    {
                        GameManager.Instance.showMessageDialog(canvas, LocalizeManager.Instance.Get("インターネットへの接続に\n失敗しました。"));
                        GameManager.Instance.stopLoadingIndicator();
                        loadingLockBtn.gameObject.SetActive(false);

                        return;
                    }

                    // Dates are compared by calendar day only. If the stored refresh date falls on
                    // an earlier day, it is set to the fetched time and nextDailyJob moves on, so
                    // the job changes once per new day however often the menu opens.
                    var today = dateTime.Value.Date;
                    if (GameManager.Instance.nowData.DailyJobRefreshDate.Date < today)
                    {
                        GameManager.Instance.nowData.DailyJobRefreshDate = dateTime.Value;
                        GameManager.Instance.nowData.nextDailyJob();
                    }

                    var summonMessage = string.Empty;
                    if (GameManager.Instance.isJapanese())
                    {
                        // Names the day's job, so the player sees which job the draw is limited
                        // to.
                        summonMessage = Common.getJobName(GameManager.Instance.nowData.dailyJob) +
                            "を召喚しますか？\n所持チケット：" + GameManager.Instance.nowData.Tickets + "枚\n\n【出現確率】\n★★★★：05%\n　★★★：15%\n　　★★：30%\n　　　★：50%\n";
                    }
                    else
                    {
                        summonMessage = "Would you like to summon " +
                            Common.getJobName(GameManager.Instance.nowData.dailyJob)
                            + "？\nTicket Left：" + GameManager.Instance.nowData.Tickets +
                            " tickets\n\n【Result Probability】\n★★★★：05%\n　★★★：15%\n　　★★：30%\n　　　★：50%\n";
                    }

                    // Costs 2 tickets. The confirm title carries today's date as yyyy/MM/dd so the
                    // job shown is tied to that day.
                    if (GameManager.Instance.nowData.Tickets >= 2)
                    {
                        GameManager.Instance.showConfirmDialog(canvas, summonMessage,
                            today.ToString("yyyy/MM/dd：") + LocalizeManager.Instance.Get("デイリー召喚"),
                            LocalizeManager.Instance.Get("召喚実行[2枚]"), () =>
                        {
                            // サウンドを鳴らす
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                            GameManager.Instance.disShowDialog(() =>
                            {
                                // doDailyGacha sets isDaily, which limits the draw to the day's
                                // job.
                                StartCoroutine(summonAnime(doDailyGacha));
                            });
                        }, null, null, () =>
                        {
                            showSelectGacha(title);
                        });
                    }
                    else
                    {
                        GameManager.Instance.showConfirmDialog(canvas, summonMessage,
                            LocalizeManager.Instance.Get("デイリー召喚"),
                            LocalizeManager.Instance.Get("召喚実行[2枚]"), null, null, null, () =>
                            {
                                showSelectGacha(title);
                            });
                    }
                    // Reached from both ticket branches, after the confirm dialog has been
                    // requested.
                    GameManager.Instance.stopLoadingIndicator();
                    loadingLockBtn.gameObject.SetActive(false);

                });
            });
        });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        // 通常召喚
        cell = listDialog.addImageTextButtonListCell(listHeight);
        // Costs 1 ticket and otherwise follows the six-summon cell's flow, ending in
        // doTicketGacha.
        cell.initCellParameter(0, String.Empty, LocalizeManager.Instance.Get("一般召喚"), LocalizeManager.Instance.Get("チケット1枚"), "2DFantasyArt/item/item_85", _cell =>
        {
            GameManager.Instance.disShowDialog(() =>
            {
                string summonMessage = string.Empty;
                if (GameManager.Instance.isJapanese())
                {
                    summonMessage = "一般召喚を行いますか？\n所持チケット：" +
                        GameManager.Instance.nowData.Tickets +
                        "枚\n\n【出現確率】\n★★★★：05%\n　★★★：15%\n　　★★：30%\n　　　★：50%\n";
                }
                else
                {
                    summonMessage = "Would you like to summon?\nTicket Left：" +
                        GameManager.Instance.nowData.Tickets +
                        " tickets\n\n【Result Probability】\n★★★★：05%\n　★★★：15%\n　　★★：30%\n　　　★：50%\n";
                }

                // Same rule as the other ticket cells: short of tickets, the dialog gets no
                // confirm action.
                if (GameManager.Instance.nowData.Tickets >= 1)
                {
                    GameManager.Instance.showConfirmDialog(canvas, summonMessage,
                        LocalizeManager.Instance.Get("一般召喚"), LocalizeManager.Instance.Get("召喚実行[1枚]"), () =>
                    {
                        // サウンドを鳴らす
                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                        GameManager.Instance.disShowDialog(() =>
                        {
                            StartCoroutine(summonAnime(doTicketGacha));
                        });
                    }, null, null, () =>
                    {
                        showSelectGacha(title);
                    });
                }
                else
                {
                    GameManager.Instance.showConfirmDialog(canvas, summonMessage,
                        LocalizeManager.Instance.Get("一般召喚"), LocalizeManager.Instance.Get("召喚実行[1枚]"), null, null, null, () =>
                        {
                            showSelectGacha(title);
                        });
                }
            });
        });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        // The list's height is set to the summed cell heights; its width is kept.
        RectTransform listRect = listDialog.gameObject.transform as RectTransform;
        listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

        // Opened with a null close action, so dismissing the menu returns to the plain guild
        // screen.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                  PrefabManager.Instance.gameObject,
                                  listDialog.gameObject,
                                  title), null);
        // Released as soon as the dialog is requested; the flag only guards the build itself.
        isBtnLock = false;
    }

    // 六連召喚ガチャをする(isTicket:チケット：True、課金：False)
    void doSixGacha(bool isTicket, Product product = null)
    {
        // Grants six draws and shows them in one list. A paid call needs the product so it can be
        // consumed; without one, an error is shown before anything is drawn. New members and
        // rarity raises are saved draw by draw, while the tickets or the product are consumed only
        // after all six. upRareList holds one code per draw, aligned with resultCharaList: 0 for a
        // new member, the rarity just reached for a raise, or -1 for a capped member paid in CP.
        if (!isTicket && product == null)
        {
            GameManager.Instance.showMessageDialog(canvas, LocalizeManager.Instance.Get("不明なエラーが発生しました。\nアプリを再起動してください。"));
            return;
        }

        // 抽選
        var resultCharaList = new List<CharacterModel>();
        var upRareList = new List<int>();
        // For paid draws the candidate list is rebuilt on every iteration from the current
        // members. After the loop, a ticket batch deducts 5 tickets and a paid batch consumes the
        // product.
        for (var i = 0; i < 6; i++)
        {
            var charaId = 0;
            if (isTicket)
                charaId = summonTicket(false);
            else
                charaId = summonPaid(SummonablePayCharacters());

            // getCharacter returns null for an id the player does not own yet, which selects the
            // new-member branch.
            var chara = GameManager.Instance.getCharacter(charaId);
            if (chara == null)
            {
                // 未所持
                chara = new CharacterModel(charaId);
                // Saved immediately, so later draws in the same batch find this member as owned.
                GameManager.Instance.nowData.saveMember(chara);

                resultCharaList.Add(chara);
                upRareList.Add(0);
            }
            else
            {
                // 所持済
                resultCharaList.Add(chara);

                // レアアップ
                if (chara.upRare())
                {
                    // 成功
                    upRareList.Add(chara.rare);
                }
                else
                {
                    // 上限
                    GameManager.Instance.nowData.Cp += maxRareCP(chara.getTable().baseRare);
                    // At the cap the CP is added right away, and -1 tells the result list to show
                    // a reward row.
                    upRareList.Add(-1);
                }
            }
        }

        //無料召喚なら、チケットを消費する
        if (isTicket)
            GameManager.Instance.nowData.Tickets -= 5;
        else
            IAPManager.Instance.consume(product);

        // 結果表示
        ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
        // Results are shown in draw order, one cell per draw.
        listDialog.clearListDialog();
        float listHeight = 0.0f;
        for (var i = 0; i < 6; i++)
        {
            var rareUp = upRareList[i];
            CharacterModel chara = resultCharaList[i];
            var cell = listDialog.addImageTextButtonListCell(listHeight);
            switch (rareUp)
            {
                // 0 marks a new member: the cell shows the name, a completion label and the base
                // rarity.
                case 0:
                    // 新規契約
                    cell.initCellParameter(0, chara.getTable().getName(), LocalizeManager.Instance.Get("契約完了！"), "★" + chara.getTable().baseRare, chara.getTable().icon(), _cell =>
                    {
                    });
                    break;
                // -1 marks a capped member: the title is the CP amount, recomputed from the base
                // rarity, e.g. a base-★3 character shows 1200CP.
                case -1:
                    cell.initCellParameter(0, maxRareCP(chara.getTable().baseRare) + "CP", chara.getTable().getName() + "\n" + LocalizeManager.Instance.Get("上限報酬"), string.Empty, "DiWoLootIcons/focusing_crystal", _cell =>
                    {
                    });
                    break;
                // Any other code is the rarity just reached, and the text counts back one step;
                // for example 4 shows ★3⇒★4.
                default:
                    cell.initCellParameter(0, chara.getTable().getName(), LocalizeManager.Instance.Get("限界突破") + "！", " ★" + (rareUp - 1) + "⇒★" + rareUp, chara.getTable().icon(), _cell =>
                    {
                    });
                    break;
            }
            listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        RectTransform listRect = listDialog.gameObject.transform as RectTransform;
        listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

        // Closing the results reopens the summon menu.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                  PrefabManager.Instance.gameObject,
                                  listDialog.gameObject,
                                  LocalizeManager.Instance.Get("契約結果")), () =>
                                  {
                                      showSelectGacha(LocalizeManager.Instance.Get("契約召喚"));
                                  });
    }

    // デイリーガチャをする
    void doDailyGacha()
    {
        // Spends 2 tickets and limits the draw to the current daily job.
        doGacha(2, null, true);
    }

    // チケットガチャをする
    void doTicketGacha()
    {
        // Spends 1 ticket and uses the unrestricted ticket odds.
        doGacha(1, null, false);
    }

    // ガチャをする
    void doGacha(int tickets, Product product, bool isDaily = false)
    {
        // 抽選
        var charaId = 0;
        // Single draw shared by ticket and paid summons. A positive tickets value picks the ticket
        // odds and is the number deducted; 0 picks the paid odds and needs product, which is
        // consumed instead. Three outcomes follow: a new member shown in MemberDetailView, an
        // owned member raised by one rarity and shown with the rarity-up icon, or a capped member
        // paid in CP and shown in a one-row list. Each result dialog returns to the summon menu
        // when closed.
        if (tickets > 0)
            charaId = summonTicket(isDaily);
        else
            charaId = summonPaid(SummonablePayCharacters());

        var chara = GameManager.Instance.getCharacter(charaId);
        if (chara == null)
        {
            // On the ticket path, tickets are deducted after the new member is saved.
            if (tickets > 0)
            {
                // 新規傭兵
                chara = new CharacterModel(charaId);
                GameManager.Instance.nowData.saveMember(chara);

                // チケットを消費する
                GameManager.Instance.nowData.Tickets -= tickets;
            }
            else
            {
                // Paid path without a product: the drawn id is dropped, nothing is saved and an
                // error is shown.
                if (product == null)
                {
                    GameManager.Instance.showMessageDialog(canvas, LocalizeManager.Instance.Get("不明なエラーが発生しました。\nアプリを再起動してください。"));
                    return;
                }

                // 新規傭兵
                chara = new CharacterModel(charaId);
                GameManager.Instance.nowData.saveMember(chara);

                IAPManager.Instance.consume(product);
            }

            // 召喚結果
            MemberDetailView memberDetail = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/MemberDetailView") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<MemberDetailView>();
            // The portrait sprite is loaded from the image path in the character's table row.
            memberDetail.init(chara, Resources.Load<Sprite>(chara.getTable().image));
            memberDetail.setCharacterStatus(false);
            // The close button and the dialog's own close action both lead back to the summon
            // menu.
            memberDetail.setSingleBtn(LocalizeManager.Instance.Get("閉じる"), () =>
            {
                // サウンドを鳴らす
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
                GameManager.Instance.disShowDialog(() =>
                {
                    showSelectGacha(LocalizeManager.Instance.Get("契約召喚"));
                });
            });
            var modalDialog = GameManager.Instance.createModalDialog(canvas,
                                        PrefabManager.Instance.gameObject,
                                        memberDetail.gameObject,
                                        null);
            GameManager.Instance.showDialog(modalDialog, () =>
            {
                showSelectGacha(LocalizeManager.Instance.Get("契約召喚"));
            });
        }
        else
        {
            bool result = false;
            if (tickets > 0)
            {
                // upRare returns false when the member is already at its cap, and the tickets are
                // spent in either case.
                result = chara.upRare();

                // チケットを消費する
                GameManager.Instance.nowData.Tickets -= tickets;
            }
            else
            {
                if (product == null)
                {
                    GameManager.Instance.showMessageDialog(canvas, LocalizeManager.Instance.Get("不明なエラーが発生しました。\nアプリを再起動してください。"));
                    return;
                }

                // The product is checked before upRare, so a failed paid call changes nothing.
                result = chara.upRare();

                IAPManager.Instance.consume(product);
            }

            if (result)
            {
                // レアアップ
                MemberDetailView memberDetail = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/MemberDetailView") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<MemberDetailView>();
                memberDetail.init(chara, Resources.Load<Sprite>(chara.getTable().image));
                memberDetail.setCharacterStatus(false);
                memberDetail.setSingleBtn(LocalizeManager.Instance.Get("閉じる"), () =>
                {
                    // サウンドを鳴らす
                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/cancel2");
                    GameManager.Instance.disShowDialog(() =>
                    {
                        showSelectGacha(LocalizeManager.Instance.Get("契約召喚"));
                    });
                });

                var modalDialog = GameManager.Instance.createModalDialog(canvas,
                                            PrefabManager.Instance.gameObject,
                                            memberDetail.gameObject,
                                            null);

                // showedAction runs after the dialog has appeared, so upRareIcon is applied once
                // the view is on screen.
                modalDialog.showedAction = () =>
                 {
                     memberDetail.upRareIcon();
                 };

                GameManager.Instance.showDialog(modalDialog, () =>
                {
                    showSelectGacha(LocalizeManager.Instance.Get("契約召喚"));
                });
            }
            else
            {
                // 上限に達していたので点数加算
                int addCp = maxRareCP(chara.getTable().baseRare);
                // CP comes from the base rarity, not the current one; for example a base-★2 member
                // pays 600.
                GameManager.Instance.nowData.Cp += addCp;

                // 結果表示
                ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
                listDialog.clearListDialog();
                float listHeight = 0.0f;
                ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(listHeight);
                // One-row list that reuses the six-summon result list's cap-reward layout.
                cell.initCellParameter(0, "CP:" + addCp, chara.getTable().getName() + "\n" + LocalizeManager.Instance.Get("上限報酬"), string.Empty, "DiWoLootIcons/focusing_crystal", _cell =>
                {
                });
                listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

                RectTransform listRect = listDialog.gameObject.transform as RectTransform;
                listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                          PrefabManager.Instance.gameObject,
                                          listDialog.gameObject,
                                          LocalizeManager.Instance.Get("契約結果")), () =>
                                          {
                                              showSelectGacha(LocalizeManager.Instance.Get("契約召喚"));
                                          });
            }
        }
    }

    // ガチャをする(レア度範囲指定 For Ticket)
    public int summonTicket(bool isDaily)
    {
        // Rolls 0–99 (Random.Range with int bounds excludes the maximum) and maps the roll to a
        // rarity: 95–99 gives ★4 (5%), 80–94 gives ★3 (15%), 50–79 gives ★2 (30%) and 0–49 gives
        // ★1 (50%), matching the odds in the ticket dialogs. It then collects the id of every
        // character row with that base rarity, and for the daily summon also the day's job, and
        // returns one at random. Example: a roll of 83 gives ★3, and with isDaily only the ★3 rows
        // of that job count.
        DataTable characterTable = SQLiteManager.Instance.getDataTable("character");

        int rare = 1;
        int dice = UnityEngine.Random.Range(0, 100);
        Debug.Log("ガチャ" + dice);

        // 95%以上で★４
        if (dice >= 95)
        {
            rare = 4;
        }
        // 80%以上で★３
        else if (dice >= 80)
        {
            rare = 3;
        }
        // 50%以上で★２
        else if (dice >= 50)
        {
            rare = 2;
        }
        // それ以下
        else
        {
            rare = 1;
        }

        // 抽選
        List<int> rareIdList = new List<int>();
        foreach (DataRow row in characterTable.Rows)
        {
            int baseRare = (int)row["baseRare"];

            if (rare != baseRare)
            {
                continue;
            }

            // Both sides are compared as ints: the enum value of dailyJob against the row's job
            // column.
            if (isDaily && (int)GameManager.Instance.nowData.dailyJob != (int)row["job"])
            {
                continue;
            }
            // 追加
            rareIdList.Add((int)row["id"]);
        }
        // Picks a uniform index. This relies on at least one matching row: with none, Count is 0
        // and indexing the empty list throws.
        return rareIdList[UnityEngine.Random.Range(0, rareIdList.Count)];
    }

    // 有償ガチャ
    public int summonPaid(List<CharacterTable> summonableCharaList)
    {
        // Paid draw over the list from SummonablePayCharacters. 75–99 gives ★4 (25%), 35–74 gives
        // ★3 (40%) and 0–34 gives ★2 (35%); no roll gives ★1, matching the paid dialog's odds.
        // Example: a roll of 40 gives ★3.
        int rare = 1;

        int maxDice = 100;
        int dice = UnityEngine.Random.Range(0, maxDice);

        // 75%以上で★4
        if (dice >= 75)
        {
            rare = 4;
        }
        // 35%以上で★３
        else if (dice >= 35)
        {
            rare = 3;
        }
        // それ以下
        else
        {
            rare = 2;
        }

        List<int> targetRareList = new List<int>();
        foreach (var chara in summonableCharaList)
        {
            if (rare != chara.baseRare)
            {
                continue;
            }
            targetRareList.Add(chara.id);
        }

        // 抽選
        if (targetRareList.Count > 0)
        {
            // A candidate of the rolled rarity is used when one exists.
            return targetRareList[UnityEngine.Random.Range(0, targetRareList.Count)];
        }

        // 召喚抽選漏れ対策
        if (summonableCharaList.Count > 0)
        {
            // No candidate has the rolled rarity, for example when every ★4 is capped, so any
            // summonable character is picked instead. The actual odds then lean toward the
            // rarities still open.
            return summonableCharaList[UnityEngine.Random.Range(0, summonableCharaList.Count)].id;
        }

        // With no summonable character at all, a number from 0 to 99 is returned as the id; the
        // callers pass it to getCharacter or to new CharacterModel.
        return UnityEngine.Random.Range(0, 100);
    }

    //有料召喚対象数を返す
    int SummonablePaidCount()
    {
        // Counts the rarity steps still available from paid summons. Each owned member whose base
        // rarity isn't ★1 adds maxRare - rare, and each non-★1 character row the player doesn't
        // own adds 5. Example: one owned base-★2 member at rare 3 with maxRare 5 adds 2, and two
        // unowned ★3 rows add 10, for 12 in all, enough for both paid options.
        int paidCount = 0;// 追加ポイント

        //持っている傭兵
        List<int> ownerMemberIds = new List<int>();
        foreach (CharacterModel chara in GameManager.Instance.nowData.members())
        {
            if (chara.getTable().baseRare == 1)
                continue;

            paidCount += (chara.maxRare - chara.rare);
            ownerMemberIds.Add(chara.id);
        }

        //持っていない傭兵
        DataTable characterTable = SQLiteManager.Instance.getDataTable("character");
        foreach (DataRow row in characterTable.Rows)
        {
            // The owned ids collected above stop a row from being counted twice.
            if (ownerMemberIds.Contains((int)row["id"]))
                continue;

            if ((int)row["baseRare"] == 1)
                continue;

            paidCount += 5;
        }

        return paidCount;
    }

    //課金召喚可能対象
    List<CharacterTable> SummonablePayCharacters(List<CharacterModel> addedCharaList = null)
    {
        //召喚済みcharaidとその個数
        Dictionary<int, int> addedCharaIdDic = new Dictionary<int, int>();
        // addedCharaList counts pending raises per id, duplicates included. An owned member is
        // excluded when rare plus its pending count reaches maxRare; for example rare 3, maxRare 5
        // and two pending gives 5, so it is excluded. Owned entries are removed from the
        // dictionary, so what remains are unowned ids, which are excluded at four or more pending.
        // The calls in this class pass no list, so only owned members already at their cap are
        // excluded.
        if (addedCharaList != null)
        {
            foreach (var chara in addedCharaList)
            {
                if (addedCharaIdDic.ContainsKey(chara.id))
                {
                    addedCharaIdDic[chara.id]++;
                }
                else
                {
                    addedCharaIdDic.Add(chara.id, 1);
                }
            }
        }

        //もう召喚できない傭兵リスト
        List<int> fullyOpenedMemberIds = new List<int>();
        foreach (CharacterModel chara in GameManager.Instance.nowData.members())
        {
            int caharaCount = 0;
            if (addedCharaIdDic.ContainsKey(chara.id))
            {
                caharaCount = addedCharaIdDic[chara.id];
                addedCharaIdDic.Remove(chara.id);
            }

            if (chara.rare + caharaCount >= chara.maxRare)
            {
                fullyOpenedMemberIds.Add(chara.id);
            }
        }

        if (addedCharaIdDic != null && addedCharaIdDic.Count > 0)
        {
            foreach (KeyValuePair<int, int> pair in addedCharaIdDic)
            {
                // An unowned id with 4 pending entries counts as full; with 3 it stays summonable.
                if (pair.Value >= 4)
                {
                    fullyOpenedMemberIds.Add(pair.Key);
                }
            }
        }

        //召喚可能リスト作成
        DataTable characterTable = SQLiteManager.Instance.getDataTable("character");
        // Built from the full character table, skipping the excluded ids and every ★1 row.
        List<CharacterTable> summonableCharaList = new List<CharacterTable>();
        foreach (DataRow row in characterTable.Rows)
        {
            if (fullyOpenedMemberIds.Contains((int)row["id"]))
                continue;

            //★1は除外
            if ((int)row["baseRare"] == 1)
                continue;

            summonableCharaList.Add(new CharacterTable(row));
        }

        return summonableCharaList;
    }

    /// <summary>
    /// Coroutine that fades the summon image in over FADE_INTERVAL, holds it for WAIT_TIME, stops
    /// the particles, fades it out, hides it and only then calls resultAction. isBtnLock stays set
    /// the whole time, so the guild buttons ignore taps until the result action has returned.
    /// </summary>
    IEnumerator summonAnime(UnityAction resultAction)
    {
        summonAnimeTexture.gameObject.SetActive(true);
        // The emission module is a handle to the particle system, so setting enabled on this local
        // copy still turns emission on.
        var emission = summonParticle.emission;
        emission.enabled = true;
        summonParticle.Play();

        isBtnLock = true;

        float time = 0;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-electron3");
        while (time <= FADE_INTERVAL)
        {
            // time / FADE_INTERVAL runs from 0 to just past 1, and Mathf.Lerp clamps it, so alpha
            // rises from 0 to exactly 1.
            summonAnimeTexture.color = new Color(1, 1, 1, Mathf.Lerp(0f, 1f, time / FADE_INTERVAL));
            time += Time.deltaTime;
            // Yielding resumes on the next frame, so time adds up real frame durations.
            yield return 0;
        }

        time = 0;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/magic-attack-holy1");
        while (time <= WAIT_TIME)
        {
            time += Time.deltaTime;
            yield return 0;
        }

        // The particles stop at the start of the fade-out.
        summonParticle.Stop();

        time = 0;
        while (time <= FADE_INTERVAL)
        {
            summonAnimeTexture.color = new Color(1, 1, 1, Mathf.Lerp(1f, 0f, time / FADE_INTERVAL));
            time += Time.deltaTime;
            yield return 0;
        }
        summonAnimeTexture.gameObject.SetActive(false);

        // Runs while isBtnLock is still set, so anything it calls that checks the lock returns
        // early. This is why the result actions open their dialogs directly rather than through
        // the menu builders.
        resultAction();

        isBtnLock = false;
    }

    // 上限報酬CPを返す
    int maxRareCP(int baseRare)
    {
        // CP paid when a draw hits a member already at its cap, keyed by base rarity: 1 gives 300,
        // 2 gives 600, 3 gives 1200, and any other value, 4 included, gives 2000.
        switch (baseRare)
        {
            case 1:
                return 300;
            case 2:
                return 600;
            case 3:
                return 1200;
            default:
                return 2000;
        }
    }

    //=============================================================================
    // クリスタルギルド
    //=============================================================================
    private void crystalBtnAction()
    {
        if (isBtnLock)
            return;

        // サウンドを鳴らす
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // Opens the first level of the crystal menus; each deeper level's close action leads back
        // up this chain.
        showCharaJobList();
    }

    //=============================================================================
    // クリスタルを使う傭兵ジョブ一覧を表示
    //=============================================================================
    private void showCharaJobList()
    {
        // Lists one cell per job in the order fighter, scout, mage, healer. Closing it returns to
        // the guild screen, since no close action is passed.
        if (isBtnLock)
            return;
        isBtnLock = true;

        ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
        listDialog.clearListDialog();

        float listHeight = 0.0f;
        // createJobListCell returns the cell's GameObject so its height can be added to the
        // running total.
        var obj = createJobListCell(listDialog, listHeight, GameDataModel.JOB_TYPE.FIGHTER);
        listHeight += obj.transform.GetComponent<RectTransform>().sizeDelta.y;
        obj = createJobListCell(listDialog, listHeight, GameDataModel.JOB_TYPE.SCOUT);
        listHeight += obj.transform.GetComponent<RectTransform>().sizeDelta.y;
        obj = createJobListCell(listDialog, listHeight, GameDataModel.JOB_TYPE.MAGE);
        listHeight += obj.transform.GetComponent<RectTransform>().sizeDelta.y;
        obj = createJobListCell(listDialog, listHeight, GameDataModel.JOB_TYPE.HEALER);
        listHeight += obj.transform.GetComponent<RectTransform>().sizeDelta.y;

        RectTransform listRect = listDialog.gameObject.transform as RectTransform;
        listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                  PrefabManager.Instance.gameObject,
                                  listDialog.gameObject,
                                  LocalizeManager.Instance.Get("育成対象")), null);

        isBtnLock = false;
    }

    private GameObject createJobListCell(ListDialog listDialog, float listHeight, GameDataModel.JOB_TYPE job)
    {
        ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(listHeight);

        var charaList = GameManager.Instance.getCharacterList(job);
        // A job with no owned member gets a cell without a tap action, so an empty character list
        // can't be opened.
        if (charaList.Count <= 0)
        {
            cell.initCellParameter(0, null, Common.getJobName(job), null, Common.getJobIcon(job), null);
        }
        else
        {
            cell.initCellParameter(0, null, Common.getJobName(job), null, Common.getJobIcon(job), _cell =>
            {
                GameManager.Instance.disShowDialog(() =>
                {
                    // このジョブを持つ傭兵のリスト
                    showCharaList(job);
                });
            });
        }
        return cell.gameObject;
    }

    //=============================================================================
    // クリスタルを使う前にジョブを選択する
    //=============================================================================
    private void showCharaList(GameDataModel.JOB_TYPE job)
    {
        if (isBtnLock)
            return;
        isBtnLock = true;

        // The same per-job list that createJobListCell checked; one cell is built per member.
        List<CharacterModel> charaList = GameManager.Instance.getCharacterList(job);

        ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
        listDialog.clearListDialog();
        float listHeight = 0.0f;
        foreach (CharacterModel chara in charaList)
        {
            ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(listHeight);
            // The cell's id is set to the character id, which the tap handler reads back from
            // _cell.id to open that member's crystal menu.
            cell.initCellParameter(chara.id, chara.getTable().getName(), "Lv：" + chara.level + "\nHP：" + chara.maxHp
                                    + "\nMP：" + chara.maxMp, "★" + chara.rare + "/" + chara.maxRare, chara.getTable().icon(), _cell =>
                                    {
                                        GameManager.Instance.disShowDialog(() =>
                                        {
                                            // クリスタルを使うか？
                                            showSelectUseCrystal(_cell.id);
                                        });
                                    });
            listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        RectTransform listRect = listDialog.gameObject.transform as RectTransform;
        listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

        // Closing returns to the job list.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                  PrefabManager.Instance.gameObject,
                                  listDialog.gameObject,
                                  LocalizeManager.Instance.Get("育成対象")), () =>
                                  {
                                      showCharaJobList();
                                  });

        isBtnLock = false;
    }

    //=============================================================================
    // 傭兵と育成メニューを選択する
    //=============================================================================
    private void showSelectUseCrystal(int charaId)
    {
        if (isBtnLock)
            return;
        isBtnLock = true;

        // The member is looked up again by id, so the menu shows its current rarity.
        CharacterModel chara = GameManager.Instance.getCharacter(charaId);

        ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
        listDialog.clearListDialog();
        float listHeight = 0.0f;

        // 限界突破
        var listCell = listDialog.addTextButtonListCell(listHeight);
        var cell = listCell.GetComponent<TextButtonListCell>();
        // At the cap, the limit-break cell gets the cap label, a null action and true as its third
        // argument; the other cells pass false.
        if (chara.rare == chara.maxRare)
        {
            cell.initCellParameter(LocalizeManager.Instance.Get("限界突破") + LocalizeManager.Instance.Get("(上限)"), null, true);
        }
        else
        {
            cell.initCellParameter(LocalizeManager.Instance.Get("限界突破"), _cell =>
            {
                // サウンドを鳴らす
                SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                GameManager.Instance.disShowDialog(() =>
                {
                    // 限界突破を使用する
                    breakLimitCharacter(_cell.detail.str, chara.id);
                });
            }, false);
        }
        listHeight += listCell.transform.GetComponent<RectTransform>().sizeDelta.y;

        // 訓練
        listCell = listDialog.addTextButtonListCell(listHeight);
        cell = listCell.GetComponent<TextButtonListCell>();
        cell.initCellParameter(LocalizeManager.Instance.Get("訓練"), _cell =>
        {
            // サウンドを鳴らす
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.disShowDialog(() =>
            {
                // 育成を使用する
                growCharacter(_cell.detail.str, chara.id);
            });
        }, false);
        listHeight += listCell.transform.GetComponent<RectTransform>().sizeDelta.y;

        // スキル修得
        listCell = listDialog.addTextButtonListCell(listHeight);
        cell = listCell.GetComponent<TextButtonListCell>();
        cell.initCellParameter(LocalizeManager.Instance.Get("スキル修得"), _cell =>
        {
            // サウンドを鳴らす
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.disShowDialog(() =>
            {
                // スキル修得を使用する
                showSkillJobList(_cell.detail.str, chara.id);
            });
        }, false);
        listHeight += listCell.transform.GetComponent<RectTransform>().sizeDelta.y;

        RectTransform listRect = listDialog.gameObject.transform as RectTransform;
        listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

        // The close action is empty, so closing this menu does not return to the character list.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                  PrefabManager.Instance.gameObject,
                                  listDialog.gameObject,
                                  LocalizeManager.Instance.Get("育成対象") + "：" + chara.getTable().getName()), () =>
                                  {
                                  });

        isBtnLock = false;
    }

    //=============================================================================
    // 限界突破を行う
    //=============================================================================
    private void breakLimitCharacter(string title, int charaId)
    {
        // Uses the scene's own BreakLimitMemberView rather than a prefab, re-initialised with the
        // member and wrapped in a modal under this scene object. Closing it reopens the member's
        // crystal menu, which reads the member again and so shows any raised rarity.
        if (isBtnLock)
            return;
        isBtnLock = true;

        CharacterModel chara = GameManager.Instance.getCharacter(charaId);

        breakLimitMemberView.init(chara);
        ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas,
                                      this.gameObject,
                                      breakLimitMemberView.gameObject,
                                      null);
        GameManager.Instance.showDialog(modalDialog, () =>
        {
            showSelectUseCrystal(chara.id);
        });

        isBtnLock = false;
    }

    //=============================================================================
    // 訓練を行う
    //=============================================================================
    private void growCharacter(string title, int charaId)
    {
        // Same pattern as breakLimitCharacter, using growMemberView.
        if (isBtnLock)
            return;
        isBtnLock = true;

        CharacterModel chara = GameManager.Instance.getCharacter(charaId);

        growMemberView.init(chara, false);
        ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas,
                                      this.gameObject,
                                      growMemberView.gameObject,
                                      null);
        GameManager.Instance.showDialog(modalDialog, () =>
        {
            showSelectUseCrystal(chara.id);
        });

        isBtnLock = false;
    }

    //=============================================================================
    // スキルを修得するジョブ一覧を表示
    //=============================================================================
    private void showSkillJobList(string title, int charaId)
    {
        // Lists the four jobs' skill sets in the same order as the job list. Each cell opens
        // showLearnSkillList for its job with the same title and character id, and closing returns
        // to the member's crystal menu.
        if (isBtnLock)
            return;
        isBtnLock = true;

        CharacterModel chara = GameManager.Instance.getCharacter(charaId);

        ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
        listDialog.clearListDialog();

        float listHeight = 0.0f;
        var cell = listDialog.addImageTextButtonListCell(listHeight);
        cell.initCellParameter(0, null, Common.getJobName(GameDataModel.JOB_TYPE.FIGHTER) + " " + LocalizeManager.Instance.Get("スキル"), null, Common.getJobIcon(GameDataModel.JOB_TYPE.FIGHTER),
            _cell =>
            {
                GameManager.Instance.disShowDialog(() =>
                {
                    // このジョブを持つスキル一覧へ
                    showLearnSkillList(title, charaId, GameDataModel.JOB_TYPE.FIGHTER);
                });
            });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        cell = listDialog.addImageTextButtonListCell(listHeight);
        cell.initCellParameter(0, null, Common.getJobName(GameDataModel.JOB_TYPE.SCOUT) + " " + LocalizeManager.Instance.Get("スキル"), null, Common.getJobIcon(GameDataModel.JOB_TYPE.SCOUT),
            _cell =>
            {
                GameManager.Instance.disShowDialog(() =>
                {
                    // このジョブを持つスキル一覧へ
                    showLearnSkillList(title, charaId, GameDataModel.JOB_TYPE.SCOUT);
                });
            });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        cell = listDialog.addImageTextButtonListCell(listHeight);
        cell.initCellParameter(0, null, Common.getJobName(GameDataModel.JOB_TYPE.MAGE) + " " + LocalizeManager.Instance.Get("スキル"), null, Common.getJobIcon(GameDataModel.JOB_TYPE.MAGE),
            _cell =>
            {
                GameManager.Instance.disShowDialog(() =>
                {
                    // このジョブを持つスキル一覧へ
                    showLearnSkillList(title, charaId, GameDataModel.JOB_TYPE.MAGE);
                });
            });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        cell = listDialog.addImageTextButtonListCell(listHeight);
        cell.initCellParameter(0, null, Common.getJobName(GameDataModel.JOB_TYPE.HEALER) + " " + LocalizeManager.Instance.Get("スキル"), null, Common.getJobIcon(GameDataModel.JOB_TYPE.HEALER),
            _cell =>
            {
                GameManager.Instance.disShowDialog(() =>
                {
                    // このジョブを持つスキル一覧へ
                    showLearnSkillList(title, charaId, GameDataModel.JOB_TYPE.HEALER);
                });
            });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        RectTransform listRect = listDialog.gameObject.transform as RectTransform;
        listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                  PrefabManager.Instance.gameObject,
                                  listDialog.gameObject,
                                  title + "(" + chara.getTable().getName() + ")"), () =>
                                  {
                                      showSelectUseCrystal(charaId);
                                  });

        isBtnLock = false;
    }

    //=============================================================================
    // 習得するスキルを選択する
    //=============================================================================
    private void showLearnSkillList(string title, int charaId, GameDataModel.JOB_TYPE job)
    {
        // Gives each skill of the chosen job one of three cells, checked in this order: level too
        // low, already learned, or learnable for CP. Only learnable cells have a tap action, and
        // closing the list goes back to the skill job list.
        if (isBtnLock)
            return;
        isBtnLock = true;

        CharacterModel chara = GameManager.Instance.getCharacter(charaId);

        ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
        listDialog.clearListDialog();

        float listHeight = 0.0f;
        var table = SQLiteManager.Instance.getJobSkillList(job);
        foreach (SkillTable skill in table)
        {
            ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(listHeight);
            // needLv takes the character, so the same skill can need different levels for
            // different members.
            if (chara.level < skill.needLv(chara))
            {
                // まだ修得できない
                string needLv;
                // A required level of 100 or more is shown as not learnable instead of as a
                // number; for example 120 shows that text and 35 shows the level.
                if (skill.needLv(chara) < 100)
                {
                    needLv = LocalizeManager.Instance.Get("必要Lv：") + skill.needLv(chara);
                }
                else
                {
                    needLv = LocalizeManager.Instance.Get("修得不可");
                }
                cell.initCellParameter(skill.id, skill.name, skill.getDetail(), needLv, Common.getJobIcon(job), null);
            }
            else if (chara.skillList().Contains(skill.id))
            {
                // 修得済み
                cell.initCellParameter(skill.id, skill.name, skill.getDetail(), LocalizeManager.Instance.Get("修得済"), Common.getJobIcon(job), null);
            }
            else
            {
                // 修得可能
                cell.initCellParameter(skill.id, skill.name, skill.getDetail(), "CP:" + skill.needCP(chara), Common.getJobIcon(job), _cell =>
                {
                    // 修得画面へ
                    GameManager.Instance.disShowDialog(() =>
                    {
                        // The skill is fetched again by the tapped cell's id, which was set to
                        // skill.id.
                        learnSkillMemberView.init(chara, SQLiteManager.Instance.getSkill(_cell.id));
                        ModalDialog modalDialog = GameManager.Instance.createModalDialog(canvas,
                                                    this.gameObject,
                                                    learnSkillMemberView.gameObject,
                                                    null);
                        GameManager.Instance.showDialog(modalDialog, () =>
                        {
                            // After the learn view closes, the list is rebuilt so it reflects any
                            // change made there.
                            showLearnSkillList(title, chara.id, job);
                        });
                    });
                });
            }
            listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        RectTransform listRect = listDialog.gameObject.transform as RectTransform;
        listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                  PrefabManager.Instance.gameObject,
                                  listDialog.gameObject,
                                  title + "(" + chara.getTable().getName() + ")"), () =>
                                  {
                                      showSkillJobList(title, chara.id);
                                  });

        isBtnLock = false;
    }

    //=============================================================================
    // 移動メニュー
    //=============================================================================
    private void moveBtnAction()
    {
        if (isBtnLock)
            return;

        // サウンドを鳴らす
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");

        // Opens the destination list; the lock is checked here and again inside.
        showMoveList();
    }

    //=============================================================================
    // 移動リスト表示
    //=============================================================================
    private void showMoveList()
    {
        // Four fixed destinations. Each tappable cell hands the canvas, target scene name and
        // background image path to SceneManager.transfer.
        if (isBtnLock)
            return;
        isBtnLock = true;

        ListDialog listDialog = PrefabManager.Instance.GetGameObject(Resources.Load("Prefabs/ListDialog") as GameObject, Vector3.zero, Quaternion.identity).GetComponent<ListDialog>();
        listDialog.clearListDialog();
        float listHeight = 0.0f;

        ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(listHeight);
        cell.initCellParameter(0, LocalizeManager.Instance.Get("自宅"), "2DFantasyArt/background/background_14_icon",
         _cell =>
         {
             SceneManager.Instance.transfer(canvas, "OfficeScene", "2DFantasyArt/background/background_14");
         });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        // すでにギルドにいるため、移動しない
        cell = listDialog.addImageTextButtonListCell(listHeight);
        cell.initCellParameter(0, LocalizeManager.Instance.Get("ギルド"), "2DFantasyArt/background/background_33_icon", null);
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        cell = listDialog.addImageTextButtonListCell(listHeight);
        cell.initCellParameter(0, LocalizeManager.Instance.Get("地を穿つ穴"), "2DFantasyArt/background/background_3_icon",
         _cell =>
         {
             SceneManager.Instance.transfer(canvas, "NormalDungeonScene", "2DFantasyArt/background/background_3");
         });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        cell = listDialog.addImageTextButtonListCell(listHeight);
        cell.initCellParameter(0, LocalizeManager.Instance.Get("封魔の鏡"), "2DFantasyArt/background/background_71_icon",
         _cell =>
         {
             SceneManager.Instance.transfer(canvas, "MirrorScene", "2DFantasyArt/background/background_71");
         });
        listHeight += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

        RectTransform listRect = listDialog.gameObject.transform as RectTransform;
        listRect.sizeDelta = new Vector3(listRect.sizeDelta.x, listHeight);

        // This menu's modal is parented to this scene object, unlike the other list menus, and its
        // close action destroys the list dialog's GameObject.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas,
                                  this.gameObject,
                                  listDialog.gameObject,
                                  LocalizeManager.Instance.Get("移動メニュー")), () =>
                                  {
                                      GameObject.Destroy(listDialog.gameObject);
                                  });

        isBtnLock = false;
    }

    /// <summary>
    /// Shows or hides all three balloons together; Update calls it every frame.
    /// </summary>
    private void activeBallon(bool active = true)
    {
        moveBallon.SetActive(active);
        editBallon.SetActive(active);
        crystalBallon.SetActive(active);
    }

    /// <summary>
    /// Success callback for a purchase, matched on storeSpecificId. For the two summon products it
    /// waits 0.5 s, stops the indicator and plays the summon animation. The grant and the product
    /// consumption happen in the animation's result action, and the loading lock is hidden after
    /// it. Any other product only clears the indicator and the lock.
    /// </summary>
    private void resultIAPAction(Product purchasedProduct)
    {
        if (purchasedProduct.definition.storeSpecificId == IAPManager.SUMMON1)
        {
            GameManager.Instance.DelayAction(0.5f, () =>
            {
                GameManager.Instance.stopLoadingIndicator();

                // doGacha with 0 tickets takes the paid path and consumes purchasedProduct.
                StartCoroutine(summonAnime(() => { doGacha(0, purchasedProduct); loadingLockBtn.gameObject.SetActive(false); }));
            });
        }
        else if (purchasedProduct.definition.storeSpecificId == IAPManager.SUMMON6)
        {
            GameManager.Instance.DelayAction(0.5f, () =>
            {
                GameManager.Instance.stopLoadingIndicator();

                StartCoroutine(summonAnime(() => { doSixGacha(false, purchasedProduct); loadingLockBtn.gameObject.SetActive(false); }));
            });
        }
        else
        {
            GameManager.Instance.stopLoadingIndicator();
            loadingLockBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Every failure reason shows a message and clears both the indicator and the loading lock. A
    /// user cancel gets its own message; other reasons are also logged.
    /// </summary>
    private void failedIAPAction(PurchaseFailureReason p)
    {
        switch (p)
        {
            case PurchaseFailureReason.UserCancelled:
                GameManager.Instance.showMessageDialog(canvas, LocalizeManager.Instance.Get("召喚をキャンセルしました。"));
                break;
            default:
                GameManager.Instance.showMessageDialog(canvas, LocalizeManager.Instance.Get("召喚時にエラーが発生しました。"));
                Debug.Log(p.ToString());
                break;
        }

        GameManager.Instance.stopLoadingIndicator();
        loadingLockBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Finishes a purchase that was paid but not yet consumed. After the notice dialog's callback,
    /// the draw runs at once without the summon animation, and the product is consumed inside
    /// doGacha or doSixGacha. A product matching neither summon id gets no dialog.
    /// </summary>
    private void resumeIAP(Product purchasedProduct)
    {
        if (purchasedProduct.definition.storeSpecificId == IAPManager.SUMMON1)
        {
            GameManager.Instance.showMessageDialog(canvas, LocalizeManager.Instance.Get("未完了の契約を確認します。"), null, () =>
             {
                 doGacha(0, purchasedProduct);
             });
        }
        else if (purchasedProduct.definition.storeSpecificId == IAPManager.SUMMON6)
        {
            GameManager.Instance.showMessageDialog(canvas, LocalizeManager.Instance.Get("未完了の契約を確認します。"), null, () =>
            {
                doSixGacha(false, purchasedProduct);
            });
        }
    }
}

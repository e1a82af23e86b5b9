/*
 * Drives a character's skill use from menu to result. showSkillList builds a modal list of the
 * character's learned skills, and skills that canUseSkill rejects in the current context get no
 * tap action. A tap hands the skill to skillAction, which branches on its type: it computes damage
 * or healing, deducts MP, and chains effect and damage animations whose last callback usually
 * calls turnEnd on the acting member. Skills aimed at a party member first go through
 * showMemberList, which lets only eligible members be picked and returns the pick through a
 * callback. The context comes from the BattleMember: a non-null battleScene means battle,
 * isDungeon means dungeon exploration, and anything else allows no skill.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Has no state of its own; every static method works only through the BattleMember passed in and
/// the GameManager, SQLiteManager, SoundManager and SceneManager singletons.
/// </summary>
public class SkillAction
{
    //１．スキルのリストを表示→（行動メソッドへ）  ２．スキルを選びスキルによって手間でメソッドへ
    public static void showSkillList(BattleMember member)
    {
        // With no learned skills a message dialog replaces the list, and its callback clears
        // isAction on the battle scene; outside battle battleScene is null and the callback does
        // nothing.
        if(member.chara.skillList().Count <= 0)
        {
            GameManager.Instance.showMessageDialog(member.canvas, LocalizeManager.Instance.Get("修得しているスキルがありません。"), null, () =>
            {
                if(member.battleScene != null)
                {
                    member.battleScene.isAction = false;
                }
            });
            return;
        }

        GameObject go = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ListDialog"), Vector3.zero, Quaternion.identity);
        ListDialog listDialog = go.GetComponent<ListDialog>();
        listDialog.clearListDialog();

        // posY adds up cell heights so each new cell is placed below the previous one; after the
        // loop it is the full content height, e.g. three cells of 120 give 360.
        float posY = 0;
        foreach(var skillId in member.chara.skillList())
        {
            // Each id from skillList is resolved to its table row. Skills that fail canUseSkill
            // are still listed, but their cell gets a null action, so they cannot be chosen.
            var skill = SQLiteManager.Instance.getSkill(skillId);
            ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(posY);

            if (canUseSkill(member, skill))
            {
                // The tap closes the current dialog first. Only in that callback is the skill
                // fetched again by the cell's id and passed to skillAction, so the skill runs
                // after the list is gone.
                cell.initCellParameter(skill.id, skill.name, skill.getDetail(), "MP:" + skill.useMp, Common.getJobIcon(skill.job), (_cell) => {
                    GameManager.Instance.disShowDialog(() =>
                    {
                        var selectSkill = SQLiteManager.Instance.getSkill(_cell.id);
                        skillAction(member, selectSkill);
                    });
                });
            }
            else
            {
                cell.initCellParameter(skill.id, skill.name, skill.getDetail(), "MP:" + skill.useMp, Common.getJobIcon(skill.job), null);
            }
            posY += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        // The list's height is set to the summed cell height before the modal wrapper is built
        // around it.
        RectTransform rect = (RectTransform)listDialog.gameObject.transform;
        rect.sizeDelta = new Vector3(rect.sizeDelta.x, posY, 0);
        // The callback given with this dialog clears isAction, the same as in the empty case.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(member.canvas, PrefabManager.Instance.gameObject, listDialog.gameObject, LocalizeManager.Instance.Get("スキル選択")), () => 
        {
            if(member.battleScene != null)
            {
                member.battleScene.isAction = false;
            }
        });
    }

    /// <summary>
    /// Returns whether the skill may be chosen now. A missing or dead character, or one with less
    /// MP than useMp, can use nothing; e.g. 8 MP against a cost of 10 fails. After that the context
    /// decides: battle blocks a few types, the dungeon lets only a whitelist through, and with
    /// neither battleScene nor isDungeon set nothing passes.
    /// </summary>
    private static bool canUseSkill(BattleMember member, SkillTable skill)
    {
        //味方がいない場合
        if (member.chara == null || member.chara.isDead() || member.chara.mp < skill.useMp)
        {
            return false;
        }

        if(member.battleScene != null)
        {
            //セレクト不可
            switch (skill.type)
            {
                // These three types are refused in battle; the dungeon branch below lets them
                // through.
                case SkillTable.SKILL_TYPE.STEALTH:
                case SkillTable.SKILL_TYPE.FALL:
                case SkillTable.SKILL_TYPE.LEAVE:
                    return false;
                case SkillTable.SKILL_TYPE.ESCAPE:
                    //封印された鏡ではセレクト不可
                    if (GameManager.Instance.NowDungeon.dType == DungeonDataModel.DUNGEON_TYPE.MIRROR || member.battleScene.isBossBattle())
                    {
                        return false;
                    }
                    break;
            }
        }
        else if(member.isDungeon)
        {
            switch (skill.type)
            {
                case SkillTable.SKILL_TYPE.FALL:
                    //最多層ではセレクト不可
                    if (GameManager.Instance.NowDungeon.maxFloor <= GameManager.Instance.NowDungeon.NowFloor)
                    {
                        return false;
                    }
                    break;
                // Besides FALL, only these seven types pass in the dungeon; every other type
                // reaches default and is refused.
                case SkillTable.SKILL_TYPE.RESUR:
                case SkillTable.SKILL_TYPE.RESUR_ALL:
                case SkillTable.SKILL_TYPE.LEAVE:
                case SkillTable.SKILL_TYPE.CURE:
                case SkillTable.SKILL_TYPE.CURE_ALL:
                case SkillTable.SKILL_TYPE.STEALTH:
                case SkillTable.SKILL_TYPE.MP_DEAL:
                    //OK
                    break;
                default:
                    //ダンジョンでは使用できない
                    return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Carries out a chosen skill. Most branches compute an amount first, then call setEffect on
    /// the target, whose callback runs damageEffect, cureMPEffect or a flag change and ends with
    /// turnEnd. When MP is deducted varies: some branches take it before the effect starts, others
    /// inside the callback. Branches that use selectEnemy or enemyList need battleScene to be set.
    /// </summary>
    private static void skillAction(BattleMember member, SkillTable skill)
    {
        // isEffected is shared by every closure created below and makes the cost and turn end
        // happen once even when several targets animate.
        int damage = 0;
        bool isEffected = false;

        //スキルにより行動を制御
        switch (skill.type)
        {
            // Single-target physical pattern, repeated in several branches below: atkDamage
            // against selectEnemy, doubled while isCharge is set, then floored at 0. For example,
            // 45 becomes 90 when charged, and -5 becomes 0. Here MP is taken before the animation
            // starts.
            case SkillTable.SKILL_TYPE.ATK:
                //ダメージ計算
                damage = member.atkDamage(skill.point, member.battleScene.selectEnemy);
                if (member.isCharge)
                {
                    damage *= 2;
                }
                if(damage < 0)
                {
                    damage = 0;
                }
                //MPを減らす
                member.chara.addMp(-skill.useMp);

                //エフェクト -> ダメージ演出 -> コールバック
                member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                {
                    _e.damageEffect(damage, false, () =>
                    {
                            //ターンを終了する
                            member.turnEnd();
                    });
                });
                break;

            // Hits each living enemy in enemyList, skipping null or dead monsters, and computes
            // damage separately for each one.
            case SkillTable.SKILL_TYPE.ATK_ALL:
                foreach (var enemy in member.battleScene.enemyList)
                {
                    if (enemy.monster == null || enemy.monster.isDead())
                    {
                        continue;
                    }

                    //ダメージ計算
                    damage = member.atkDamage(skill.point, enemy);
                    if (member.isCharge)
                    {
                        damage *= 2;
                    }
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    // damage is one variable captured by every closure in this method, so each
                    // enemy's value is copied into targetDamage; without the copy, every callback
                    // would read the last enemy's damage.
                    int targetDamage = damage;
                    enemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        _e.damageEffect(targetDamage, false, () =>
                        {
                            // The first damage animation to finish pays MP and ends the turn, and
                            // isEffected stops the later ones from repeating it. If every enemy is
                            // skipped, no callback runs, so neither happens.
                            if (!isEffected)
                            {
                                //MPを減らす
                                member.chara.addMp(-skill.useMp);
                                //ターンを終了する
                                member.turnEnd();
                                isEffected = true;
                            }
                        });
                    });
                }
                break;

            // Magic uses magDamage and, unlike the physical branches, ignores isCharge. Otherwise
            // it follows ATK.
            case SkillTable.SKILL_TYPE.MAG:
                //ダメージ計算
                damage = member.magDamage(skill.point, member.battleScene.selectEnemy);
                if (damage < 0)
                {
                    damage = 0;
                }
                //MPを減らす
                member.chara.addMp(-skill.useMp);

                member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                {
                    _e.damageEffect(damage, false, () =>
                    {
                            //ターンを終了する
                            member.turnEnd();
                    });
                });
                break;

            // Magic version of ATK_ALL, with the same per-enemy copy and the same once-only MP
            // cost and turn end.
            case SkillTable.SKILL_TYPE.MAG_ALL:
                foreach (var enemy in member.battleScene.enemyList)
                {
                    if (enemy.monster == null || enemy.monster.isDead())
                    {
                        continue;
                    }

                    //ダメージ計算
                    damage = member.magDamage(skill.point, enemy);
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    int targetDamage = damage;
                    enemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        _e.damageEffect(targetDamage, false, () =>
                        {
                            if (!isEffected)
                            {
                                //MPを減らす
                                member.chara.addMp(-skill.useMp);
                                //ターンを終了する
                                member.turnEnd();
                                isEffected = true;
                            }
                        });
                    });
                }
                break;
            // The target is picked from the party through showMemberList; the effect, MP cost and
            // heal all wait for that pick.
            case SkillTable.SKILL_TYPE.CURE:
                showMemberList(member, skill, (target) =>
                {
                    target.setEffect(skill.effect, skill.sound, (_m) =>
                    {
                        member.chara.addMp(-skill.useMp);
                        //ダメージ計算
                        int cure = (int)((skill.point * (UnityEngine.Random.Range(1.5f, 2.5f) * member.Mag())) / 100);

                        _m.damageEffect(-cure, false, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                        });
                    });

                });
                break;
            case SkillTable.SKILL_TYPE.CURE_ALL:
                // Heals each living party member with its own random roll. Only the caster's
                // callback pays MP and ends the turn; the other members get a null sound and an
                // empty completion callback.
                foreach (var _member in member.memberList)
                {
                    if (_member.chara == null || _member.chara.isDead())
                    {
                        continue;
                    }
                    //ダメージ計算
                    int cure = (int)((skill.point * (UnityEngine.Random.Range(1.5f, 2.5f) * member.Mag())) / 100);
                    if (_member == member)
                    {
                        member.setEffect(skill.effect, skill.sound, (_m) =>
                        {
                            _m.chara.addMp(-skill.useMp);
                            _m.damageEffect(-cure, false, () =>
                            {
                                    //ターンを終了する
                                    member.turnEnd();
                            });
                        });
                    }
                    else
                    {
                        _member.setEffect(skill.effect, null, (_m) =>
                        {
                            _m.damageEffect(-cure, false, () =>
                            {
                            });
                        });
                    }
                }
                break;
            // HP drain: atkmagDamage with the usual charge doubling and zero floor. The enemy
            // takes the damage and the caster heals half of it, e.g. 120 heals 60, and 121 also
            // heals 60 after integer division. Only the caster's heal ends the turn.
            case SkillTable.SKILL_TYPE.HP_CUT:
                {
                    //ダメージ計算
                    damage = member.atkmagDamage(skill.point, member.battleScene.selectEnemy);
                    if (member.isCharge)
                    {
                        damage *= 2;
                    }
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        //MPを減らす
                        member.chara.addMp(-skill.useMp);
                        _e.damageEffect(damage, false, () =>
                        {
                        });
                        member.damageEffect(-(damage / 2), false, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                        });
                    });
                }
                break;
            // Same pattern as HP_CUT, except the caster regains MP equal to a tenth of the damage.
            // For example, 120 damage gives 12 MP, and any damage below 10 gives 0.
            case SkillTable.SKILL_TYPE.MP_CUT:
                {
                    //ダメージ計算
                    damage = member.atkmagDamage(skill.point, member.battleScene.selectEnemy);
                    if (member.isCharge)
                    {
                        damage *= 2;
                    }
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        //MPを減らす
                        member.chara.addMp(-skill.useMp);
                        _e.damageEffect(damage, false, () =>
                        {
                        });
                        member.cureMPEffect(damage / 10, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                        });
                    });
                }
                break;
            // After the damage animation the turn ends and isDesperate is set on the caster. MP is
            // taken inside the effect callback, not before it.
            case SkillTable.SKILL_TYPE.DESPERATE:
                {
                    //ダメージ計算
                    damage = member.atkDamage(skill.point, member.battleScene.selectEnemy);
                    if (member.isCharge)
                    {
                        damage *= 2;
                    }
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    //MPを減らす
                    member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        member.chara.addMp(-skill.useMp);
                        _e.damageEffect(damage, false, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                                member.isDesperate = true;
                        });
                    });
                }
                break;
            // Besides the damage to the enemy, the caster loses half of the HP it has when the
            // callback runs, e.g. 91 HP costs 45. The turn ends after the caster's own animation.
            case SkillTable.SKILL_TYPE.BLOOD:
                {
                    //ダメージ計算
                    damage = member.atkDamage(skill.point, member.battleScene.selectEnemy);
                    if (member.isCharge)
                    {
                        damage *= 2;
                    }
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    //MPを減らす
                    member.chara.addMp(-skill.useMp);

                    member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        _e.damageEffect(damage, false, () =>
                        {
                        });

                        member.damageEffect(member.chara.hp / 2, false, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                        });
                    });

                }
                break;
            case SkillTable.SKILL_TYPE.SNEAK:
                {
                    //ダメージ計算
                    damage = member.atkDamage(skill.point, member.battleScene.selectEnemy);
                    if (member.isCharge)
                    {
                        damage *= 2;
                    }
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    //MPを減らす
                    member.chara.addMp(-skill.useMp);
                    //エフェクト -> ダメージ演出 -> コールバック
                    member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        _e.damageEffect(damage, false, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                        });
                        //約40%の確率でボスキャラ以外は行動時間をリセットする
                        if (!_e.monster.isBoss() && UnityEngine.Random.Range(1, 100) > 60)
                        {
                            _e.actionRemainTime = _e.actionSec;
                        }

                    });
                }
                break;
            case SkillTable.SKILL_TYPE.DEATH:
                {
                    //ダメージ計算
                    damage = member.atkDamage(skill.point, member.battleScene.selectEnemy);
                    if (member.isCharge)
                    {
                        damage *= 2;
                    }
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    //MPを減らす
                    member.chara.addMp(-skill.useMp);
                    //エフェクト -> ダメージ演出 -> コールバック
                    member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        //約20%の確率でボスキャラ以外は必中をだす
                        if (!_e.monster.isBoss() && UnityEngine.Random.Range(1, 100) > 80)
                        {
                            damage = _e.monster.hp;
                            _e.damageEffect(damage, false, () =>
                            {
                                    //ターンを終了する
                                    member.turnEnd();
                            });
                        }
                        else
                        {
                            _e.damageEffect(damage, false, () =>
                            {
                                    //ターンを終了する
                                    member.turnEnd();
                            });
                        }

                    });
                }
                break;
            case SkillTable.SKILL_TYPE.MYST_SWORD:
                {
                    // Same as ATK, except the damage comes from atkmagDamage.
                    damage = member.atkmagDamage(skill.point, member.battleScene.selectEnemy);
                    if (member.isCharge)
                    {
                        damage *= 2;
                    }
                    if (damage < 0)
                    {
                        damage = 0;
                    }
                    //MPを減らす
                    member.chara.addMp(-skill.useMp);
                    //エフェクト -> ダメージ演出 -> コールバック
                    member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                        _e.damageEffect(damage, false, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                        });
                    });
                }
                break;
            case SkillTable.SKILL_TYPE.CHARGE:
                // CHARGE, COUNTER, SHADOW and ABSORB share one shape: an effect on the caster,
                // then turn end, MP cost and a flag set on the member. isCharge is the flag that
                // doubles damage in the physical branches above.
                member.setEffect(skill.effect, skill.sound, (_m) =>
                {
                        //ターンを終了する
                        member.turnEnd();
                        //MPを減らす
                        member.chara.addMp(-skill.useMp);

                        member.isCharge = true;
                });
                break;
            case SkillTable.SKILL_TYPE.COUNTER:
                member.setEffect(skill.effect, skill.sound, (_m) =>
                {
                        //ターンを終了する
                        member.turnEnd();
                        //MPを減らす
                        member.chara.addMp(-skill.useMp);

                        member.isCounter = true;
                });
                break;
            case SkillTable.SKILL_TYPE.ESCAPE:
                {
                    // Leaves battle at once, with no effect animation and no turnEnd. It plays a
                    // fixed sound, pays MP, clears the dungeon's MonsterList, resets every party
                    // member's battle parameters and loads DungeonScene.
                    SoundManager.Instance.PlayOneShotSE("sound/maoudamashii/escape");
                    //MPを減らす
                    member.chara.addMp(-skill.useMp);

                    GameManager.Instance.NowDungeon.MonsterList = null;
                    //ステータスリセット
                    foreach (var p in GameManager.Instance.nowData.PartyList)
                    {
                        p.battleParamReset();
                    }

                    SceneManager.Instance.transfer(member.canvas, "DungeonScene");
                }
                break;

            case SkillTable.SKILL_TYPE.SHOUT:
                //MPを減らす
                member.chara.addMp(-skill.useMp);

                // MP is paid up front. The turn end is guarded by isEffected, so only the first
                // enemy callback to run triggers it.
                foreach (var enemy in member.battleScene.enemyList)
                {
                    if (enemy.monster == null || enemy.monster.isDead())
                    {
                        continue;
                    }

                    enemy.setEffect(skill.effect, skill.sound, (_e) =>
                    {
                            //ボスキャラ以外は、約67%の確率で行動時間をリセットする
                            if (!_e.monster.isBoss() && UnityEngine.Random.Range(1, 10) > 3)
                        {
                            // Range(1, 10) yields 1–9, so 4–9 pass: 6 of 9, about 67%. The log
                            // prints the remaining time before the reset.
                            Debug.Log(_e.actionRemainTime + ":" + _e.actionSec);
                            _e.actionRemainTime = _e.actionSec;
                        }

                        if (!isEffected)
                        {
                            isEffected = true;
                            //ターンを終了する
                            member.turnEnd();
                        }

                    });
                }
                break;
            case SkillTable.SKILL_TYPE.SHADOW:
                member.setEffect(skill.effect, skill.sound, (_m) =>
                {
                        //ターンを終了する
                        member.turnEnd();
                        //MPを減らす
                        member.chara.addMp(-skill.useMp);

                        member.isShadow = true;
                });
                break;

            case SkillTable.SKILL_TYPE.MP_STEAL:
                // MP is paid in the callback. The caster's MP is then raised by random 0.8–1.2 ×
                // Mag / 5, truncated, e.g. Mag 50 with a roll of 1.0 gives 10. The selected enemy
                // only plays the effect.
                member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                {
                        //MPを減らす
                        member.chara.addMp(-skill.useMp);
                    //魔力に応じて自分のMPをアップさせる
                    member.cureMPEffect((int)((UnityEngine.Random.Range(0.8f, 1.2f) * member.Mag() / 5)), () =>
                    {
                            //ターンを終了する
                            member.turnEnd();
                    });
                });
                break;

            case SkillTable.SKILL_TYPE.MP_DEAL:
                // Moves the caster's whole current MP to the chosen ally, e.g. 37 MP leaves the
                // caster at 0 and gives the target 37. useMp is not charged separately.
                // showMemberList gives the caster's own cell no action, so it cannot pick itself.
                showMemberList(member, skill, (target) =>
                {
                    target.setEffect(skill.effect, skill.sound, (_m) =>
                    {
                        //自分が保持しているMP分を移行させる
                        int mp = member.chara.mp;
                        //MPを減らす
                        member.chara.addMp(-mp);
                        target.cureMPEffect(mp, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                        });
                    });

                });
                break;
            case SkillTable.SKILL_TYPE.ATK_UP:
                // Party buff pattern shared by the four stat-up branches: every living member gets
                // the effect and the buff, but only the caster's callback plays the sound, pays MP
                // and ends the turn.
                foreach (var _member in member.memberList)
                {
                    if (_member.chara == null || _member.chara.isDead())
                    {
                        continue;
                    }
                    if (_member == member)
                    {
                        member.setEffect(skill.effect, skill.sound, (_m) =>
                        {
                            //ターンを終了する
                            member.turnEnd();
                            //MPを減らす
                            member.chara.addMp(-skill.useMp);

                            member.chara.AtkUp();
                        });
                    }
                    else
                    {
                        _member.setEffect(skill.effect, null, (_m) =>
                        {
                            _m.chara.AtkUp();
                        });
                    }
                }

                break;

            case SkillTable.SKILL_TYPE.DEF_UP:
                foreach (var _member in member.memberList)
                {
                    if (_member.chara == null || _member.chara.isDead())
                    {
                        continue;
                    }
                    if (_member == member)
                    {
                        member.setEffect(skill.effect, skill.sound, (_m) =>
                        {
                            //ターンを終了する
                            member.turnEnd();
                            //MPを減らす
                            member.chara.addMp(-skill.useMp);

                            member.chara.DefUp();
                        });
                    }
                    else
                    {
                        _member.setEffect(skill.effect, null, (_m) =>
                        {
                            _m.chara.DefUp();
                        });
                    }
                }
                break;

            case SkillTable.SKILL_TYPE.MAG_UP:
                foreach (var _member in member.memberList)
                {
                    if (_member.chara == null || _member.chara.isDead())
                    {
                        continue;
                    }
                    if (_member == member)
                    {
                        member.setEffect(skill.effect, skill.sound, (_m) =>
                        {
                            //ターンを終了する
                            member.turnEnd();
                            //MPを減らす
                            member.chara.addMp(-skill.useMp);

                            member.chara.MagUp();
                        });
                    }
                    else
                    {
                        _member.setEffect(skill.effect, null, (_m) =>
                        {
                            _m.chara.MagUp();
                        });
                    }
                }
                break;
            case SkillTable.SKILL_TYPE.SPD_UP:
                foreach (var _member in member.memberList)
                {
                    if (_member.chara == null || _member.chara.isDead())
                    {
                        continue;
                    }
                    if (_member == member)
                    {
                        member.setEffect(skill.effect, skill.sound, (_m) =>
                        {
                            //ターンを終了する
                            member.turnEnd();
                            //MPを減らす
                            member.chara.addMp(-skill.useMp);

                            member.chara.SpdUp();

                            // After the caster's speed rises, the battle scene recomputes action
                            // timing.
                            member.battleScene.refreshActionSpeedTime();
                        });
                    }
                    else
                    {
                        _member.setEffect(skill.effect, null, (_m) =>
                        {
                            _m.chara.SpdUp();
                        });
                    }
                }
                break;

            case SkillTable.SKILL_TYPE.ABSORB:
                member.setEffect(skill.effect, skill.sound, (_m) =>
                {

                        //ターンを終了する
                        member.turnEnd();
                        //MPを減らす
                        member.chara.addMp(-skill.useMp);

                        member.isAbsorb = true;
                });
                break;

            case SkillTable.SKILL_TYPE.QUICK_TIME:
                // Other living members have their command buttons activated through
                // setActiveButton(true); the caster only pays MP and ends its turn.
                foreach (var _member in member.memberList)
                {
                    if (_member.chara == null || _member.chara.isDead())
                    {
                        continue;
                    }
                    if (_member == member)
                    {
                        member.setEffect(skill.effect, skill.sound, (_m) =>
                        {
                                //MPを減らす
                                member.chara.addMp(-skill.useMp);
                                //ターンを終了する
                                member.turnEnd();
                        });
                    }
                    else
                    {
                        _member.setEffect(skill.effect, null, (_m) =>
                        {
                            _m.setActiveButton(true);
                        });
                    }
                }
                break;
            case SkillTable.SKILL_TYPE.RESUR:
                // showMemberList lets only dead members be picked for RESUR. Integer division
                // means 151 maxHp restores 75.
                showMemberList(member, skill, (target) =>
                {
                    target.setEffect(skill.effect, skill.sound, (_m) =>
                    {
                            //MPを減らす
                            member.chara.addMp(-skill.useMp);

                            // This heals half of max HP as a negative damage value; the turn ends
                            // once, after the heal.
                            target.damageEffect(-(target.chara.maxHp / 2), false, () =>
                        {
                                //ターンを終了する
                                member.turnEnd();
                        });
                    });
                });
                break;
            case SkillTable.SKILL_TYPE.RESUR_ALL:
                // Unlike RESUR, this includes every member with a character, alive or dead. Each
                // one is raised to half of maxHp and never lowered: maxHp 200 with hp 30 heals 70,
                // and hp 120 heals 0.
                foreach (var _member in member.memberList)
                {
                    if (_member.chara == null)
                    {
                        continue;
                    }

                    if (_member == member)
                    {
                        member.setEffect(skill.effect, skill.sound, (_m) =>
                        {
                            int resurHp = (member.chara.maxHp / 2) - (member.chara.hp);
                            if (resurHp < 0)
                            {
                                resurHp = 0;
                            }
                            //MPを減らす
                            member.chara.addMp(-skill.useMp);

                            member.damageEffect(-resurHp, false, () =>
                            {
                                    //ターンを終了する
                                    member.turnEnd();
                            });
                        });
                    }
                    else
                    {
                        _member.setEffect(skill.effect, null, (_m) =>
                        {
                            int resurHp = (_m.chara.maxHp / 2) - (_m.chara.hp);
                            if (resurHp < 0)
                            {
                                resurHp = 0;
                            }
                            _m.damageEffect(-resurHp, false, () =>
                            {
                            });
                        });
                    }
                }
                break;
            case SkillTable.SKILL_TYPE.STEALTH:
                // Runs at once, with no setEffect and no turnEnd: it plays the sound, pays MP,
                // sets StealthCnt to 100 and saves it.
                SoundManager.Instance.PlayOneShotSE(skill.sound);

                //MPを減らす
                member.chara.addMp(-skill.useMp);

                GameManager.Instance.StealthCnt = 100;
                GameManager.Instance.saveStealthCnt();
                break;
            case SkillTable.SKILL_TYPE.DEFEND_ATTACK:
                //ダメージ計算
                damage = member.atkDamage(skill.point, member.battleScene.selectEnemy);
                if (member.isCharge)
                {
                    damage *= 2;
                }
                if (damage < 0)
                {
                    damage = 0;
                }
                //MPを減らす
                member.chara.addMp(-skill.useMp);

                member.battleScene.selectEnemy.setEffect(skill.effect, skill.sound, (_e) =>
                {
                    _e.damageEffect(damage, false, () =>
                    {
                            //ターンを終了する
                            member.turnEnd();
                        //待機スキル
                        member.setIsDefend(true);
                    });
                });
                break;
            case SkillTable.SKILL_TYPE.COVER:
                // Asks for an ally, with the caster's own cell given no action. After the turn
                // ends, that ally's partyMemberId is stored in coverTarget.
                showMemberList(member, skill, (target) =>
                {
                    target.setEffect(skill.effect, skill.sound, (_m) =>
                    {
                        //MPを減らす
                        member.chara.addMp(-skill.useMp);
                        //ターンを終了する
                        member.turnEnd();

                        member.coverTarget = target.partyMemberId;
                    });
                });
                break;
            case SkillTable.SKILL_TYPE.LEAVE:
                {
                    // No MP is deducted here. The accept action plays a sound and closes the
                    // dialog; in the close callback it adds the dungeon's GetCp to Cp before
                    // clearing NowDungeon, and GetCp has to be read first because it lives on
                    // NowDungeon. Another callback passed here reopens the skill list.
                    GameManager.Instance.showConfirmDialog(member.canvas,
                        LocalizeManager.Instance.Get("ダンジョンから帰りますか？"),
                        null,
                        LocalizeManager.Instance.Get("脱出"),
                        () =>
                        {
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
                            GameManager.Instance.disShowDialog(() =>
                            {
                                SoundManager.Instance.PlayOneShotSE(skill.sound);

                                //取得したジェムの反映 
                                GameManager.Instance.nowData.Cp += GameManager.Instance.NowDungeon.GetCp;
                                GameManager.Instance.NowDungeon = null;

                                SceneManager.Instance.transfer(member.canvas, "OfficeScene", "2DFantasyArt/background/background_14");
                            });
                        },
                        null,
                        null,
                        () => showSkillList(member),
                        null);
                }
                break;
            case SkillTable.SKILL_TYPE.FALL:
                // Drops one floor at once: it pays MP, increments NowFloor, clears
                // MapTokenModelList, sets FloorTransState and reloads DungeonScene. When FALL is
                // chosen from the list in the dungeon, canUseSkill has already checked that
                // NowFloor is below maxFloor.
                SoundManager.Instance.PlayOneShotSE(skill.sound);
                //MPを減らす
                member.chara.addMp(-skill.useMp);
                GameManager.Instance.NowDungeon.NowFloor++;
                GameManager.Instance.NowDungeon.MapTokenModelList = null;
                GameManager.Instance.NowDungeon.FloorTransState = DungeonDataModel.FLOOR_TRANS_STATE.FALL_HOLL;
                SceneManager.Instance.transfer(member.canvas, "DungeonScene");
                break;
            default:
                break;
        }
    }

    private static void showMemberList(BattleMember member, SkillTable skill, UnityAction<BattleMember> selectAction)
    {
        // Shows a party picker for a targeted skill and passes the picked BattleMember to
        // selectAction. Members with no character are skipped. Cells are keyed by partyMemberId,
        // but the pick is looked up as memberList[_cell.id], so that id has to match the member's
        // index in memberList.
        GameObject go = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ListDialog"), Vector3.zero, Quaternion.identity);
        ListDialog listDialog = go.GetComponent<ListDialog>();
        listDialog.clearListDialog();

        float posY = 0;
        foreach (var _member in member.memberList)
        {
            if (_member.chara == null)
            {
                continue;
            }
            ImageTextButtonListCell cell = listDialog.addImageTextButtonListCell(posY);

            CharacterModel chara = _member.chara;

            // For COVER and MP_DEAL, the caster's own row, matched by chara.id, is shown with no
            // tap action.
            if ((skill.type == SkillTable.SKILL_TYPE.COVER && chara.id == member.chara.id)|| (skill.type == SkillTable.SKILL_TYPE.MP_DEAL && chara.id == member.chara.id))
            {
                cell.initCellParameter(_member.partyMemberId, chara.getTable().getName(), "Lv：" + chara.level + "\nHP：" + chara.hp + "/" + chara.maxHp + "\nMP：" + chara.mp + "/" + chara.maxMp, string.Empty, chara.getTable().image, null);
            }
            else if (chara.isDead())
            {
                // Dead members can be picked only for RESUR; for every other skill their row has
                // no action.
                if (skill.type == SkillTable.SKILL_TYPE.RESUR)
                {
                    cell.initCellParameter(_member.partyMemberId, chara.getTable().getName(), "Lv：" + chara.level + "\nHP：" + chara.hp + "/" + chara.maxHp + "\nMP：" + chara.mp + "/" + chara.maxMp, string.Empty, chara.getTable().image, (_cell) => {
                        GameManager.Instance.disShowDialog(() =>
                        {
                            selectAction.Invoke(member.memberList[_cell.id]);
                        });
                    });
                }
                else
                {
                    cell.initCellParameter(_member.partyMemberId, chara.getTable().getName(), "Lv：" + chara.level + "\nHP：" + chara.hp + "/" + chara.maxHp + "\nMP：" + chara.mp + "/" + chara.maxMp, string.Empty, chara.getTable().image, null);
                }

            }
            else
            {
                // Living members can be picked for every skill except RESUR.
                if (skill.type != SkillTable.SKILL_TYPE.RESUR)
                {
                    cell.initCellParameter(_member.partyMemberId, chara.getTable().getName(), "Lv：" + chara.level + "\nHP：" + chara.hp + "/" + chara.maxHp + "\nMP：" + chara.mp + "/" + chara.maxMp, string.Empty, chara.getTable().image, (_cell) => {
                        GameManager.Instance.disShowDialog(() =>
                        {
                            selectAction.Invoke(member.memberList[_cell.id]);
                        });
                    });
                }
                else
                {
                    cell.initCellParameter(_member.partyMemberId, chara.getTable().getName(), "Lv：" + chara.level + "\nHP：" + chara.hp + "/" + chara.maxHp + "\nMP：" + chara.mp + "/" + chara.maxMp, string.Empty, chara.getTable().image, null);
                }
            }

            // Heights add up the same way as in showSkillList, giving the list its total height.
            posY += cell.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        RectTransform rect = (RectTransform)listDialog.gameObject.transform;
        rect.sizeDelta = new Vector3(rect.sizeDelta.x, posY, 0);
        // The callback given with this dialog returns to the skill list.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(member.canvas, PrefabManager.Instance.gameObject, listDialog.gameObject, skill.name + LocalizeManager.Instance.Get("：ターゲット")), () => 
        {
            showSkillList(member);
        });
    }
}

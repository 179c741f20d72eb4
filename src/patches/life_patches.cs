/*
 * Harmony patches make combat and the life-loss check measure the scale against Plugin.configLife,
 * and they manage the counter card's lifetime. The prefix on TurnManager.LifeLossConditionsMet
 * computes the result itself and skips the original method. Postfixes on CardDrawPiles.Initialize
 * and CleanUp spawn and destroy Plugin.LifeCounterObject, so the counter lives between those two
 * calls. The CombatPhaseManager.DoCombatPhase postfix returns its own coroutine in place of the
 * original one, repeating the combat sequence but computing excess damage against configLife.
 */
using BepInEx.Configuration;
using HarmonyLib;
using DiskCardGame;
using System.Collections;
using InscryptionAPI.Card;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace extended_scales.patches
{
    [HarmonyPatch(typeof(TurnManager), "LifeLossConditionsMet")]
    public class life_patches
    {
        // the entire body of the function had to be changed           

        [HarmonyPrefix]
        public static bool Prefix(ref bool __result, ref TurnManager __instance)
        {
            // The battle ends when the balance reaches configLife in either direction, or when
            // either side has surrendered. With configLife 10, a Balance of 10 or -10 yields true,
            // while 9 yields false unless someone surrendered.
            __result = !(Mathf.Abs(LifeManager.Instance.Balance) < Plugin.configLife.Value && !__instance.opponent.Surrendered) || __instance.PlayerSurrendered;         
            // Returning false stops Harmony from running the original method, so __result keeps
            // the value set here.
            return false;
        }
        [HarmonyPatch(typeof(CardDrawPiles), "Initialize")]
        public class Initialise_patch
        {
            /// <summary>
            /// Runs after the draw piles are set up for a battle. It spawns a new copy of the
            /// playable card prefab as the counter, fills in its text, then places it on the table
            /// with hard-coded position, rotation and scale.
            /// </summary>
            [HarmonyPostfix]
            public static void Postfix()
            {
                // spawn counter 
                Plugin.LifeCounterObject = GameObject.Instantiate(CardSpawner.Instance.playableCardPrefab);
                // Must come after LifeCounterObject is assigned, because UpdateLifeCounter returns
                // early while it is null.
                Plugin.UpdateLifeCounter();
                // oh my god its math :daista:
                Plugin.LifeCounterObject.transform.localPosition = new Vector3(-2.87f, 6.83f, -0.6f);
                Plugin.LifeCounterObject.transform.localRotation = Quaternion.Euler(15, 325, 0);
                Plugin.LifeCounterObject.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            }
        }

        [HarmonyPatch(typeof(CardDrawPiles), "CleanUp")]
        public class Cleanup_patch
        {
            [HarmonyPostfix]
            public static void Postfix()
            {
                // Skips the destroy when no counter was spawned or it was already destroyed.
                if (Plugin.LifeCounterObject != null)
                {
                    GameObject.Destroy(Plugin.LifeCounterObject);
                }
            }
        }

        [HarmonyPatch(typeof(CombatPhaseManager), nameof(CombatPhaseManager.DoCombatPhase))]
        public class CombatPatch
        {
            /// <summary>
            /// A pass-through postfix: Harmony passes the original coroutine in as enumerator and
            /// uses the enumerator returned here instead. The original body never runs, and this
            /// copy drives the whole combat phase.
            /// </summary>
            [HarmonyPostfix]
            public static IEnumerator Postfix(IEnumerator enumerator, CombatPhaseManager __instance, bool playerIsAttacker, SpecialBattleSequencer specialSequencer)
            {
                // the entire code has been copied, except with the LifeManager uses replaced with Plugin.configLife
                __instance.DamageDealtThisPhase = 0;
                // The slot lists are copies, so RemoveAll drops empty slots and zero-attack cards
                // without changing the board.
                List<CardSlot> attackingSlots = playerIsAttacker ? BoardManager.Instance.PlayerSlotsCopy : BoardManager.Instance.OpponentSlotsCopy;
                attackingSlots.RemoveAll(x => x.Card == null || x.Card.Attack == 0);
                bool atLeastOneAttacker = attackingSlots.Count > 0;
                yield return __instance.InitializePhase(attackingSlots, playerIsAttacker);
                if (specialSequencer != null)
                {
                    if (playerIsAttacker)
                    {
                        yield return specialSequencer.PlayerCombatStart();
                    }
                    else
                    {
                        yield return specialSequencer.OpponentCombatStart();
                    }
                }
                if (atLeastOneAttacker)
                {
                    // Recorded for the KILL_PROTECTOR achievement, which is checked once the
                    // excess damage is known.
                    bool attackedWithSquirrel = false;
                    foreach (CardSlot cardSlot in attackingSlots)
                    {
                        // All flags are cleared first, so the next loop can mark each card as it
                        // attacks and skip any card already marked.
                        cardSlot.Card.AttackedThisTurn = false;
                        if (cardSlot.Card.Info.IsOfTribe(Tribe.Squirrel))
                        {
                            attackedWithSquirrel = true;
                        }
                    }
                    foreach (CardSlot cardSlot in attackingSlots)
                    {
                        // Rechecked because an earlier attack sequence can leave a slot without
                        // its card.
                        if (cardSlot.Card != null && !cardSlot.Card.AttackedThisTurn)
                        {
                            cardSlot.Card.AttackedThisTurn = true;
                            yield return __instance.SlotAttackSequence(cardSlot);
                        }
                    }
                    if (specialSequencer != null && playerIsAttacker)
                    {
                        yield return specialSequencer.PlayerCombatPostAttacks();
                    }
                    if (__instance.DamageDealtThisPhase > 0)
                    {
                        yield return new WaitForSeconds(0.4f);
                        yield return __instance.VisualizeDamageMovingToScales(playerIsAttacker);
                        int excessDamage = 0;

                        // excess damage
                        if (playerIsAttacker)
                        {
                            // Excess is how far this phase would push the scale past configLife.
                            // With Balance 7, configLife 10 and 5 damage, excess is 2 and the
                            // scale moves by 3; with Balance 3, excess is -2 and is clamped to 0,
                            // so all 5 are applied. When the opponent attacks, excess stays 0.
                            excessDamage = (LifeManager.Instance.Balance + __instance.DamageDealtThisPhase) - Plugin.configLife.Value;
                            if (attackedWithSquirrel && excessDamage >= 0)
                            {
                                AchievementManager.Unlock(Achievement.KILL_PROTECTOR);
                            }
                            excessDamage = Mathf.Max(0, excessDamage);
                        }
                        // If the balance already sits past configLife, damage turns negative:
                        // Balance 12, configLife 10 and 3 damage give excess 5 and damage -2.
                        int damage = __instance.DamageDealtThisPhase - excessDamage;
                        AscensionStatsData.TryIncreaseStat(AscensionStat.Type.DamageDealt, __instance.DamageDealtThisPhase);
                        if (__instance.DamageDealtThisPhase >= 666)
                        {
                            AchievementManager.Unlock(Achievement.HIGH_NUMBER);
                        }
                        // this is the only func that had to be modified besides from the life condition prefix
                        if (!(specialSequencer != null && specialSequencer.PreventDamageAddedToScales))
                        {
                            if (damage > 0)
                            {
                                yield return LifeManager.Instance.ShowDamageSequence(damage, damage, !playerIsAttacker, 0f, null, 0f, true);
                            }
                            else if (damage < 0)
                            {
                                // A negative amount is shown as its positive value, with the
                                // recipient flag flipped.
                                yield return LifeManager.Instance.ShowDamageSequence(-damage, -damage, playerIsAttacker, 0f, null, 0f, true);
                            }
                        }
                        if (specialSequencer != null)
                        {
                            // The sequencer gets the total dealt, since damage plus excess always
                            // equals DamageDealtThisPhase.
                            yield return specialSequencer.DamageAddedToScale(damage + excessDamage, playerIsAttacker);
                        }
                        // Excess turns into currency only when the opponent is on its last life
                        // and gives currency on defeat; an excess of 2 adds 2 to
                        // RunState.Run.currency.
                        if ((specialSequencer == null || !specialSequencer.PreventDamageAddedToScales) && excessDamage > 0 && TurnManager.Instance.Opponent.NumLives == 1 && TurnManager.Instance.Opponent.GiveCurrencyOnDefeat)
                        {
                            yield return TurnManager.Instance.Opponent.TryRevokeSurrender();
                            RunState.Run.currency += excessDamage;
                            yield return __instance.VisualizeExcessLethalDamage(excessDamage, specialSequencer);
                        }
                    }
                    yield return new WaitForSeconds(0.15f);
                    // AttackEnded triggers fire for each attacker still in its slot, after the
                    // damage has been applied.
                    foreach (CardSlot cardSlot in attackingSlots)
                    {
                        if (cardSlot.Card != null && cardSlot.Card.TriggerHandler.RespondsToTrigger(Trigger.AttackEnded))
                        {
                            yield return cardSlot.Card.TriggerHandler.OnTrigger(Trigger.AttackEnded);
                        }
                    }
                }
                if (specialSequencer != null)
                {
                    if (playerIsAttacker)
                    {
                        yield return specialSequencer.PlayerCombatEnd();
                    }
                    else
                    {
                        yield return specialSequencer.OpponentCombatEnd();
                    }
                }
                // Unlocks the camera at the end of every combat phase, whether or not any card
                // attacked.
                ViewManager.Instance.Controller.LockState = ViewLockState.Unlocked;
                if (atLeastOneAttacker)
                {
                    yield return new WaitForSeconds(0.15f);
                }
            }
        }
    }
}

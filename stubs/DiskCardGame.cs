// Stand-in for the card game's own assembly: not the game, only the classes and members that the
// plug-in and its host call, each doing the plain thing its name says. The host sets each
// manager's Instance when it sets up a battle.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using InscryptionAPI.Card;
using UnityEngine;

namespace DiskCardGame
{
    public enum Tribe { Squirrel }
    public enum Ability { None }
    public enum Trigger { AttackEnded }
    public enum Achievement { KILL_PROTECTOR, HIGH_NUMBER }
    public enum ViewLockState { Locked, Unlocked }

    public class CardInfo : Object
    {
        public string displayedName;
        public int baseAttack, baseHealth;
        public bool hideAttackAndHealth;
        public List<Tribe> tribes = new();
        public List<CardAppearanceBehaviour.Appearance> appearanceBehaviour = new();

        public bool IsOfTribe(Tribe tribe) => tribes.Contains(tribe);
    }

    public class CardRenderInfo
    {
        public Texture2D baseTextureOverride;
    }

    public class Card : MonoBehaviour
    {
        public CardInfo Info { get; private set; }
        public CardRenderInfo RenderInfo { get; } = new();

        /// <summary>Keeps the info and applies its appearances: each registered behaviour is added once and applied.</summary>
        public void SetInfo(CardInfo info)
        {
            Info = info;
            foreach (var appearance in info.appearanceBehaviour)
            {
                var type = CardAppearanceBehaviourManager.AllAppearances.First(a => a.Id == appearance).AppearanceBehaviour;
                var behaviour = (CardAppearanceBehaviour)(gameObject.GetComponent(type) ?? gameObject.AddComponent(type));
                behaviour.ApplyAppearance();
            }
        }
    }

    public class CardTriggerHandler
    {
        // There are no abilities here, so nothing responds to a trigger.
        public bool RespondsToTrigger(Trigger trigger, params object[] otherArgs) => false;
        public IEnumerator OnTrigger(Trigger trigger, params object[] otherArgs) { yield break; }
    }

    public class PlayableCard : Card
    {
        public bool AttackedThisTurn;
        public CardTriggerHandler TriggerHandler { get; } = new();
        /// <summary>
        /// This stub always gives the base attack. The game's card also adds its stat changes, so
        /// any attack buff or debuff has no effect here.
        /// </summary>
        public int Attack => Info.baseAttack;
    }

    public abstract class CardAppearanceBehaviour : MonoBehaviour
    {
        public enum Appearance { }

        public Card Card => gameObject.GetComponent<Card>();
        public abstract void ApplyAppearance();
    }

    public class CardSlot
    {
        public PlayableCard Card;
    }

    public class BoardManager
    {
        public static BoardManager Instance;
        public List<CardSlot> playerSlots = new(), opponentSlots = new();
        public List<CardSlot> PlayerSlotsCopy => new(playerSlots);
        public List<CardSlot> OpponentSlotsCopy => new(opponentSlots);
    }

    public class CardSpawner
    {
        public static CardSpawner Instance;
        public GameObject playableCardPrefab;
    }

    public class CardDrawPiles
    {
        // The game's own start and end of a battle's piles; the stand-in has no piles.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CleanUp() { }
    }

    public class LifeManager
    {
        public static LifeManager Instance;
        public int PlayerDamage, OpponentDamage;

        /// <summary>Positive when the scale tips towards the opponent, that is, the player is winning.</summary>
        public int Balance => OpponentDamage - PlayerDamage;

        /// <summary>
        /// This stub uses only the damage and the side. It ignores numWeights, the waits, the
        /// weight prefab and changeView, and shows nothing, whereas the game animates weights onto
        /// the scale. For example, damage 3 with toPlayer true raises PlayerDamage by 3, so Balance
        /// falls by 3.
        /// </summary>
        public IEnumerator ShowDamageSequence(int damage, int numWeights, bool toPlayer, float waitAfter, GameObject alternateWeightPrefab, float waitBeforeCalcDamage, bool changeView)
        {
            if (toPlayer)
            {
                PlayerDamage += damage;
            }
            else
            {
                OpponentDamage += damage;
            }
            yield break;
        }
    }

    public class Opponent
    {
        public bool Surrendered, GiveCurrencyOnDefeat = true;
        public int NumLives = 1;

        public IEnumerator TryRevokeSurrender()
        {
            Surrendered = false;
            yield break;
        }
    }

    public class TurnManager
    {
        public static TurnManager Instance;
        public Opponent opponent = new();
        public bool PlayerSurrendered;
        public Opponent Opponent => opponent;

        // The game's own rule: over once the scale tips by 5 either way, or a side has surrendered.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool LifeLossConditionsMet() => Mathf.Abs(LifeManager.Instance.Balance) >= 5 || opponent.Surrendered || PlayerSurrendered;
    }

    public class SpecialBattleSequencer
    {
        public virtual bool PreventDamageAddedToScales => false;
        public virtual IEnumerator PlayerCombatStart() { yield break; }
        public virtual IEnumerator OpponentCombatStart() { yield break; }
        public virtual IEnumerator PlayerCombatPostAttacks() { yield break; }
        public virtual IEnumerator DamageAddedToScale(int amount, bool playerIsAttacker) { yield break; }
        public virtual IEnumerator PlayerCombatEnd() { yield break; }
        public virtual IEnumerator OpponentCombatEnd() { yield break; }
    }

    public class CombatPhaseManager
    {
        public int DamageDealtThisPhase { get; set; }

        // The game's own combat phase; the plug-in replaces it and never iterates it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator DoCombatPhase(bool playerIsAttacker, SpecialBattleSequencer specialSequencer) { yield break; }

        public IEnumerator InitializePhase(List<CardSlot> attackingSlots, bool playerIsAttacker) { yield break; }

        /// <summary>There are no blocking cards here: the slot's card deals its attack to the scale.</summary>
        public IEnumerator SlotAttackSequence(CardSlot slot)
        {
            DamageDealtThisPhase += slot.Card.Attack;
            yield break;
        }

        public IEnumerator VisualizeDamageMovingToScales(bool playerIsAttacker) { yield break; }
        public IEnumerator VisualizeExcessLethalDamage(int excessDamage, SpecialBattleSequencer specialSequencer) { yield break; }
    }

    public static class AchievementManager
    {
        public static readonly List<Achievement> Unlocked = new();
        public static void Unlock(Achievement achievement) => Unlocked.Add(achievement);
    }

    public class AscensionStat
    {
        public enum Type { DamageDealt }
    }

    public static class AscensionStatsData
    {
        public static readonly Dictionary<AscensionStat.Type, int> Totals = new();

        public static void TryIncreaseStat(AscensionStat.Type stat, int amount) => Totals[stat] = Totals.GetValueOrDefault(stat) + amount;
    }

    public class RunState
    {
        public static RunState Run = new();
        public int currency;
    }

    public class ViewController
    {
        public ViewLockState LockState;
    }

    public class ViewManager
    {
        public static ViewManager Instance;
        public ViewController Controller = new();
    }

    public class EncounterBlueprintData : Object
    {
        public int PowerLevel, minDifficulty, maxDifficulty;
        public bool regionSpecific;
        public List<Tribe> dominantTribes = new();
        public List<Ability> redundantAbilities = new();
        public List<CardInfo> randomReplacementCards = new();
        public List<List<CardBlueprint>> turns = new();

        public class CardBlueprint
        {
            public CardInfo card;
            public int randomReplaceChance;
        }
    }
}

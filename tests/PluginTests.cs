using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DiskCardGame;
using extended_scales;
using HarmonyLib;
using InscryptionAPI.Card;
using InscryptionAPI.Encounters;
using UnityEngine;
using Xunit;

namespace tests
{
    // The plug-in is loaded once, as the loader does, and its fields are static: every test
    // stays in this one class, so they share it and never run at once.
    public class PluginTests
    {
        /// <summary>
        /// Created once for the class, as the loader loads a plug-in once, and AddComponent runs
        /// its Awake.
        /// </summary>
        static readonly Plugin plugin;
        static PluginTests() => plugin = new GameObject().AddComponent<Plugin>();
        readonly CombatPhaseManager combat = new();

        // A new battle for each test, at the default limit of 10.
        public PluginTests()
        {
            LifeManager.Instance = new LifeManager();
            TurnManager.Instance = new TurnManager();
            BoardManager.Instance = new BoardManager();
            ViewManager.Instance = new ViewManager();
            // Currency and unlocked achievements are static and would carry over from the previous
            // test, so they are reset along with the managers.
            RunState.Run.currency = 0;
            AchievementManager.Unlocked.Clear();
        }

        static CardSlot Card(int attack, params Tribe[] tribes)
        {
            var card = new GameObject().AddComponent<PlayableCard>();
            card.SetInfo(new CardInfo { baseAttack = attack, tribes = tribes.ToList() });
            return new CardSlot { Card = card };
        }

        void Attack(bool playerIsAttacker, SpecialBattleSequencer sequencer, params CardSlot[] slots)
        {
            // Only the attacking side's slots are read.
            BoardManager.Instance.playerSlots = BoardManager.Instance.opponentSlots = slots.ToList();
            plugin.StartCoroutine(combat.DoCombatPhase(playerIsAttacker, sequencer));
        }

        static PlayableCard SpawnCounter()
        {
            CardSpawner.Instance = new CardSpawner { playableCardPrefab = new GameObject() };
            CardSpawner.Instance.playableCardPrefab.AddComponent<PlayableCard>();
            new CardDrawPiles().Initialize();
            return Plugin.LifeCounterObject.GetComponent<PlayableCard>();
        }

        class PreventingSequencer : SpecialBattleSequencer
        {
            public int added;
            /// <summary>
            /// With this true, the phase hands the damage to DamageAddedToScale, which records it
            /// here instead of moving the scales.
            /// </summary>
            public override bool PreventDamageAddedToScales => true;

            public override IEnumerator DamageAddedToScale(int amount, bool playerIsAttacker)
            {
                added = amount;
                yield break;
            }
        }

        [Fact]
        public void LoadingRegistersTheCounterCardBindsSettingsAndPatchesTheGame()
        {
            var info = Plugin.LifeCounterCardInfo;
            Assert.Contains(info, CardManager.AllCardsCopy);
            Assert.True(info.hideAttackAndHealth);
            var appearance = CardAppearanceBehaviourManager.AllAppearances.Single(a => a.Id == info.appearanceBehaviour.Single());
            Assert.Equal(typeof(Plugin.LifeCounterBackground), appearance.AppearanceBehaviour);
            Assert.Equal(10, Plugin.configLife.Value);
            Assert.False(Plugin.configAlternateDisplay.Value);
            var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.PluginGuid));
            // The names are sorted so the comparison does not depend on the order Harmony reports
            // the patched methods in.
            Assert.Equal(new[] { "CleanUp", "DoCombatPhase", "Initialize", "LifeLossConditionsMet" }, patched.Select(m => m.Name).OrderBy(n => n));
        }

        [Fact]
        public void BattleEndsAtTheLimitOnEitherSideOrOnASurrender()
        {
            var turns = TurnManager.Instance;
            LifeManager.Instance.OpponentDamage = 6;
            Assert.False(turns.LifeLossConditionsMet());
            LifeManager.Instance.OpponentDamage = 10;
            Assert.True(turns.LifeLossConditionsMet());
            LifeManager.Instance = new LifeManager { PlayerDamage = 10 };
            Assert.True(turns.LifeLossConditionsMet());
            LifeManager.Instance = new LifeManager();
            // Either side giving up ends the battle whatever the balance.
            turns.PlayerSurrendered = true;
            Assert.True(turns.LifeLossConditionsMet());
            turns.PlayerSurrendered = false;
            turns.opponent.Surrendered = true;
            Assert.True(turns.LifeLossConditionsMet());
        }

        [Fact]
        public void LethalAttackStopsAtTheLimitAndPaysTheExcess()
        {
            LifeManager.Instance.OpponentDamage = 6;
            // The stats totals are static and not reset between tests, so the count is taken
            // before the attack.
            int dealtBefore = AscensionStatsData.Totals.GetValueOrDefault(AscensionStat.Type.DamageDealt);
            // The attacks of 4, 0 and 3 make 7, with the empty slot skipped. 6 + 7 = 13 is capped
            // at 10, and the 3 over the limit becomes currency. KILL_PROTECTOR is unlocked, and
            // the damage stat still counts all 7.
            Attack(true, null, Card(4), new CardSlot(), Card(0), Card(3, Tribe.Squirrel));
            Assert.Equal(10, LifeManager.Instance.Balance);
            Assert.Equal(3, RunState.Run.currency);
            Assert.Equal(new[] { Achievement.KILL_PROTECTOR }, AchievementManager.Unlocked);
            Assert.Equal(dealtBefore + 7, AscensionStatsData.Totals[AscensionStat.Type.DamageDealt]);
            Assert.Equal(ViewLockState.Unlocked, ViewManager.Instance.Controller.LockState);
        }

        [Fact]
        public void OpponentsAttackReachesTheScaleWholeAndPaysNothing()
        {
            LifeManager.Instance.PlayerDamage = 6;
            // The player's side is not capped: 6 + 7 gives -13, and neither currency nor an
            // achievement follows, even from a squirrel.
            Attack(false, null, Card(7, Tribe.Squirrel));
            Assert.Equal(-13, LifeManager.Instance.Balance);
            Assert.Equal(0, RunState.Run.currency);
            Assert.Empty(AchievementManager.Unlocked);
        }

        [Fact]
        public void ExcessPaysNothingWhenTheScalesAreSparedOrTheOpponentHasLivesLeft()
        {
            var sequencer = new PreventingSequencer();
            LifeManager.Instance.OpponentDamage = 6;
            // The sequencer spares the scales, so the balance stays at 6, the full 7 goes to the
            // sequencer instead, and nothing is paid.
            Attack(true, sequencer, Card(7));
            Assert.Equal(6, LifeManager.Instance.Balance);
            Assert.Equal(7, sequencer.added);
            TurnManager.Instance.opponent.NumLives = 2;
            // With lives left, 6 + 7 is still capped at 10, but the 3 over the limit is not paid.
            Attack(true, null, Card(7));
            Assert.Equal(10, LifeManager.Instance.Balance);
            Assert.Equal(0, RunState.Run.currency);
        }

        [Fact]
        public void BalancePastTheLimitIsPulledBackToIt()
        {
            LifeManager.Instance.OpponentDamage = 12;
            // A balance already past the limit, 12 + 1, is brought back to 10, not left at 13.
            Attack(true, null, Card(1));
            Assert.Equal(10, LifeManager.Instance.Balance);
        }

        [Fact]
        public void SquirrelLandingExactlyOnTheLimitOrHugeDamageUnlockAchievements()
        {
            LifeManager.Instance.OpponentDamage = 7;
            // 7 + 3 lands exactly on 10 with a squirrel's attack.
            Attack(true, null, Card(3, Tribe.Squirrel));
            Assert.Equal(new[] { Achievement.KILL_PROTECTOR }, AchievementManager.Unlocked);
            // 666 damage unlocks HIGH_NUMBER, and since KILL_PROTECTOR is already there only
            // containment is checked.
            Attack(false, null, Card(666));
            Assert.Contains(Achievement.HIGH_NUMBER, AchievementManager.Unlocked);
        }

        [Fact]
        public void CounterIsSpawnedKeptCurrentAndRemoved()
        {
            var counter = SpawnCounter();
            Assert.Equal(new Vector3(-2.87f, 6.83f, -0.6f), counter.gameObject.transform.localPosition);
            Assert.Equal("0", counter.Info.displayedName);
            // The name is signed: the opponent's damage shows with a plus, the player's with a
            // minus, and no damage as 0.
            LifeManager.Instance.OpponentDamage = 3;
            plugin.Update();
            Assert.Equal("+3", counter.Info.displayedName);
            LifeManager.Instance = new LifeManager { PlayerDamage = 2 };
            plugin.Update();
            Assert.Equal("-2", counter.Info.displayedName);
            LifeManager.Instance = new LifeManager { OpponentDamage = 3 };
            // The alternate display shows both sides against the limit, 10 + 3 = 13 and 10 - 3 =
            // 7. The setting is turned back off before the assertion, so a failure cannot leave it
            // on for other tests.
            Plugin.configAlternateDisplay.Value = true;
            plugin.Update();
            Plugin.configAlternateDisplay.Value = false;
            Assert.Equal("13/7", counter.Info.displayedName);

            new CardDrawPiles().CleanUp();
            Assert.True(Plugin.LifeCounterObject == null);
            // With no battle there is no LifeManager: an Update that drew the counter would throw.
            LifeManager.Instance = null;
            plugin.Update();
        }

        [Fact]
        public void CounterArtIsReadFromTheArtworkFolderBesideThePlugin()
        {
            var texture = SpawnCounter().RenderInfo.baseTextureOverride;
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "Artwork", "Life_Counter.png")));
            Assert.Equal((125, 190), (texture.width, texture.height));
            Assert.Equal(FilterMode.Point, texture.filterMode);
        }

        [Fact]
        public void LogBlueprintsDumpsEveryEncounter()
        {
            var stoat = new CardInfo { name = "Stoat" };
            // NewEncounters is static and may hold entries from other tests, so it is emptied
            // first.
            EncounterManager.NewEncounters.Clear();
            EncounterManager.NewEncounters.Add(new EncounterBlueprintData
            {
                name = "first",
                PowerLevel = 3,
                dominantTribes = { Tribe.Squirrel },
                randomReplacementCards = { stoat },
                turns = { new() { new() { card = stoat, randomReplaceChance = 25 }, new() { card = stoat }, new() } },
            });
            // A null turns list must be logged without failing.
            EncounterManager.NewEncounters.Add(new EncounterBlueprintData { name = "second", turns = null });
            var log = new StringWriter();
            // LogBlueprints writes to the console, so Console.Out is swapped for a StringWriter
            // and then put back.
            var console = System.Console.Out;
            System.Console.SetOut(log);
            Plugin.LogBlueprints();
            System.Console.SetOut(console);

            string text = log.ToString();
            Assert.Contains("encounter name: first", text);
            Assert.Contains("power level: 3", text);
            Assert.Contains("dominant tribes: Squirrel", text);
            Assert.Contains("random replacement cards: Stoat", text);
            // The third blueprint has no card, so the line ends with an empty entry before the
            // break.
            Assert.Contains("cards turn 0: Stoat rc: 25% , Stoat ,  \n", text);
            Assert.Contains("encounter name: second", text);
            // Only the first encounter has turns, so "cards turn" appears once.
            Assert.Single(Regex.Matches(text, "cards turn"));
        }
    }
}

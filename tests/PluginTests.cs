using System.Linq;
using DiskCardGame;
using extended_scales;
using HarmonyLib;
using InscryptionAPI.Card;
using UnityEngine;
using Xunit;

namespace tests
{
    // The plug-in is loaded once, as the loader does, and its fields are static: every test
    // stays in this one class, so they share it and never run at once.
    public class PluginTests
    {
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
            RunState.Run.currency = 0;
            AchievementManager.Unlocked.Clear();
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
            Assert.Equal(new[] { "CleanUp", "DoCombatPhase", "Initialize", "LifeLossConditionsMet" }, patched.Select(m => m.Name).OrderBy(n => n));
        }
    }
}

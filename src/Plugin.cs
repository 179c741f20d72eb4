/*
 * Lets the win or loss point on the scales be set in config, and keeps a card-shaped counter on
 * the table that shows the current balance. Awake registers a custom appearance, builds the
 * counter's CardInfo, binds the two config entries and applies every Harmony patch in the
 * assembly. The patches spawn and destroy LifeCounterObject. Update polls LifeManager each frame
 * and calls UpdateLifeCounter to rewrite the counter's name text. GetTexture loads artwork from an
 * Artwork folder beside the plugin DLL.
 */
using BepInEx;
using UnityEngine;
using HarmonyLib;
using BepInEx.Logging;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using DiskCardGame;
using InscryptionAPI;
using InscryptionAPI.Card;
using InscryptionAPI.Encounters;
using static DiskCardGame.EncounterBlueprintData;

namespace extended_scales
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake and kept static so the patch classes and static helpers can log through it.
        /// </summary>
        internal static ManualLogSource Log;
        public const string PluginGuid = "org.sam.inscryption.extended_scales";
        private const string PluginName = "Extended Scales";
        private const string PluginVersion = "1.0.0";
        /// <summary>
        /// Holds the plugin DLL's full file path from Info.Location, not a folder; GetTexture
        /// strips the file name with Path.GetDirectoryName.
        /// </summary>
        public static string Directory;
        /// <summary>
        /// The spawned counter card, which is null until the CardDrawPiles.Initialize postfix runs;
        /// after the CleanUp postfix destroys it, Unity's overloaded null comparison makes it read
        /// as null again.
        /// </summary>
        public static GameObject LifeCounterObject;
        public static CardInfo LifeCounterCardInfo;
        public static ConfigEntry<int> configLife;
        public static ConfigEntry<bool> configAlternateDisplay;
        /// <summary>
        /// The last balance that Update saw; while it is null, the counter is redrawn on every
        /// frame.
        /// </summary>
        public static int? OldBalance = null;
        private void Awake()
        {
            Logger.LogInfo("Loaded Extended Scales mod! - Made by Sam");
            Log = Logger;
            Directory = Info.Location;
            // Registers LifeCounterBackground under this plugin's GUID; the returned Id is
            // attached to the counter card below so its face uses the custom texture.
            var LifeCounterApp = CardAppearanceBehaviourManager.Add(PluginGuid, "LifeCounterApp", typeof(LifeCounterBackground)).Id;
            // a stolen card to act as our 'spawn prefab' 
            LifeCounterCardInfo = CardManager.New("extended_scales", "Life_Counter", "0", 0, 0);
            LifeCounterCardInfo.AddAppearances(LifeCounterApp);
            // Hides the stat numbers so only the name text, which carries the balance, is visible.
            LifeCounterCardInfo.hideAttackAndHealth = true;

            // Default 10: the scale must be tipped this many points either way before the patched
            // life-loss check ends the battle.
            configLife = Config.Bind("General", "Life amount", 10, "The amount that the scale needs to be tipped in order for you to win or lose.");
            configAlternateDisplay = Config.Bind("General", "Alternative display", false, "Makes it so the amount on the display is shown in the format of \"(damage needed to lose)/(damage needed to win)\"");
            var harmony = new Harmony(PluginGuid);
            harmony.PatchAll();
        }
        public void Start()
        {
        }

        /// <summary>
        /// Writes every encounter blueprint known to EncounterManager to the log, one block per
        /// encounter, followed by its turn-by-turn card lists.
        /// </summary>
        public static void LogBlueprints()
        {
            foreach (EncounterBlueprintData encounter in EncounterManager.AllEncountersCopy)
            {
                Log.LogInfo($"encounter name: {encounter.name}");
                Log.LogInfo($"--------------");
                Log.LogInfo($"power level: {encounter.PowerLevel}");
                Log.LogInfo($"min difficulty: {encounter.minDifficulty}");
                Log.LogInfo($"max difficulty: {encounter.maxDifficulty}");
                Log.LogInfo($"is region specific?: {encounter.regionSpecific}");
                Log.LogInfo($"dominant tribes: {string.Join(", ", encounter.dominantTribes)}");
                Log.LogInfo($"redundant abilities: {string.Join(", ", encounter.redundantAbilities)}");
                Log.LogInfo($"random replacement cards: {string.Join(", ", encounter.randomReplacementCards.Select(x => x.name))}");


                Log.LogInfo($"\n");

                if (encounter.turns != null)
                {
                    for (int i = 0; i < encounter.turns.Count; i++)
                    {
                        // Each entry prints the card name, which is blank if card is null, and
                        // only when randomReplaceChance is non-zero adds a suffix such as "rc: 25%
                        // ".
                        Log.LogInfo($"cards turn {i}: {string.Join(", ", encounter.turns[i].Select(x => x.card?.name + " " + (x.randomReplaceChance != 0 ? $"rc: {x.randomReplaceChance}% " : "")))}");
                    }
                }
                Log.LogInfo($"--------------");
                Log.LogInfo($"\n");
            }
        }
        /// <summary>
        /// Does nothing until the counter exists. With configLife 10 and Balance 3, the text is
        /// "+3" in the default format and "13/7" in the alternate one; Balance -2 gives "-2" or
        /// "8/12", and zero shows "0" with no sign.
        /// </summary>
        public static void UpdateLifeCounter()
        {
            if (LifeCounterObject != null)
            {
                var card = LifeCounterObject.GetComponent<PlayableCard>();
                string counterText;
                if (!configAlternateDisplay.Value)
                {
                    counterText = LifeManager.Instance.Balance > 0 ? $"+{LifeManager.Instance.Balance}" : $"{LifeManager.Instance.Balance}";
                }
                else
                {
                    counterText = $"{configLife.Value + LifeManager.Instance.Balance}/{configLife.Value - LifeManager.Instance.Balance}";
                }
                // The text goes into the shared LifeCounterCardInfo, and SetInfo then pushes it to
                // the card again so the name re-renders.
                LifeCounterCardInfo.displayedName = counterText; // render
                card.SetInfo(LifeCounterCardInfo);
            }
        }
        /// <summary>
        /// Runs every frame on the plugin's MonoBehaviour and redraws the counter only when needed.
        /// </summary>
        public void Update()
        {
            if (OldBalance == null)
            {
                UpdateLifeCounter(); // if no balance, then update - same thing is used for reset
                return;
            }
            var balance = LifeManager.Instance.Balance;
            if (balance != OldBalance) // if ballance has changed
            {
                OldBalance = LifeManager.Instance.Balance; // set new balance
                UpdateLifeCounter(); // update counter 
            }

        }
        /// <summary>
        /// Appearance behaviour registered in Awake; it swaps the card's base texture for
        /// Life_Counter.png.
        /// </summary>
        public class LifeCounterBackground : CardAppearanceBehaviour
        {
            public static CardAppearanceBehaviour.Appearance CustomAppearance;

            public override void ApplyAppearance()
            {
                // GetTexture reads the file from disk again on each call.
                Card.RenderInfo.baseTextureOverride = GetTexture("Life_Counter.png");
            }
        }

        /// <summary>
        /// Builds a texture from a PNG in the Artwork folder next to the plugin DLL. LoadImage
        /// replaces the initial 2x2 size with the image's own dimensions, and point filtering keeps
        /// the pixels sharp.
        /// </summary>
        public static Texture2D GetTexture(string path)
        {
            byte[] fileData = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Directory), "Artwork/", path));
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(fileData);
            tex.filterMode = FilterMode.Point;
            return tex;
        }
    }
}

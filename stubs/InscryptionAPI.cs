// Working replacement for the community modding API: only the members that the plug-in and its
// host call. It keeps the cards, appearance behaviours and encounters that mods add.
using System;
using System.Collections.Generic;
using DiskCardGame;

namespace InscryptionAPI.Card
{
    public class FullCardAppearanceBehaviour
    {
        public CardAppearanceBehaviour.Appearance Id;
        public Type AppearanceBehaviour;
    }

    public static class CardAppearanceBehaviourManager
    {
        public static readonly List<FullCardAppearanceBehaviour> AllAppearances = new();

        /// <summary>Gives the behaviour a new Appearance id and remembers its type.</summary>
        public static FullCardAppearanceBehaviour Add(string guid, string name, Type behaviour)
        {
            var full = new FullCardAppearanceBehaviour { Id = (CardAppearanceBehaviour.Appearance)(AllAppearances.Count + 1), AppearanceBehaviour = behaviour };
            AllAppearances.Add(full);
            return full;
        }
    }

    public static class CardManager
    {
        static readonly List<CardInfo> cards = new();
        public static List<CardInfo> AllCardsCopy => new(cards);

        public static CardInfo New(string modPrefix, string name, string displayName, int attack, int health)
        {
            var info = new CardInfo { name = $"{modPrefix}_{name}", displayedName = displayName, baseAttack = attack, baseHealth = health };
            cards.Add(info);
            return info;
        }
    }

    public static class CardExtensions
    {
        public static CardInfo AddAppearances(this CardInfo info, params CardAppearanceBehaviour.Appearance[] appearances)
        {
            info.appearanceBehaviour.AddRange(appearances);
            return info;
        }
    }
}

namespace InscryptionAPI.Encounters
{
    public static class EncounterManager
    {
        public static readonly List<EncounterBlueprintData> NewEncounters = new();
        public static List<EncounterBlueprintData> AllEncountersCopy => new(NewEncounters);
    }
}

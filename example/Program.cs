// Plays the host's part: loads the plug-in as the loader does and plays one battle from the
// arguments, one combat phase each: `p` (the player attacks) or `o` (the opponent), then the
// attack of each card on that side, comma-separated; `s` marks a squirrel, `_` an empty slot.
using System;
using System.Collections.Generic;
using System.Linq;
using DiskCardGame;
using extended_scales;
using InscryptionAPI.Encounters;
using UnityEngine;

var plugin = new GameObject().AddComponent<Plugin>();
LifeManager.Instance = new LifeManager();
TurnManager.Instance = new TurnManager();
BoardManager.Instance = new BoardManager();
ViewManager.Instance = new ViewManager();
var cardPrefab = new GameObject();
cardPrefab.AddComponent<PlayableCard>();
CardSpawner.Instance = new CardSpawner { playableCardPrefab = cardPrefab };
var combat = new CombatPhaseManager();
var piles = new CardDrawPiles();

// Initialize is patched by the plug-in, and after it Plugin.LifeCounterObject holds the spawned
// counter.
piles.Initialize();
var counter = Plugin.LifeCounterObject.GetComponent<PlayableCard>();
var art = counter.RenderInfo.baseTextureOverride;
Console.WriteLine($"counter: {counter.Info.displayedName} (art {art.width}x{art.height})");

var opponentTurns = new List<List<EncounterBlueprintData.CardBlueprint>>();
foreach (string arg in args)
{
    bool playerIsAttacker = arg[0] == 'p';
    // Each comma-separated entry becomes one slot, so "p4,_,3s" gives an attack-4 card, an empty
    // slot and a squirrel with attack 3.
    var slots = arg[1..].Split(',').Select(Slot).ToList();
    // Only the attacking side's slots are replaced, and the other side keeps those from an earlier
    // argument.
    if (playerIsAttacker)
    {
        BoardManager.Instance.playerSlots = slots;
    }
    else
    {
        BoardManager.Instance.opponentSlots = slots;
        // Each opponent phase is kept as one blueprint turn, and an empty slot gives a blueprint
        // whose card is null.
        opponentTurns.Add(slots.Select(s => new EncounterBlueprintData.CardBlueprint { card = s.Card?.Info }).ToList());
    }
    plugin.StartCoroutine(combat.DoCombatPhase(playerIsAttacker, null));
    // Update brings the counter's displayed name up to date with the new balance.
    plugin.Update();
    bool over = TurnManager.Instance.LifeLossConditionsMet();
    Console.WriteLine($"{arg}: balance {LifeManager.Instance.Balance}, counter {counter.Info.displayedName}, currency {RunState.Run.currency}, battle over: {over}");
    if (over)
    {
        break;
    }
}

piles.CleanUp();
plugin.Update();
Console.WriteLine($"counter removed: {Plugin.LifeCounterObject == null}; achievements: {string.Join(", ", AchievementManager.Unlocked)}");

EncounterManager.NewEncounters.Add(new EncounterBlueprintData { name = "example", turns = opponentTurns });
Plugin.LogBlueprints();

static CardSlot Slot(string text)
{
    if (text == "_")
    {
        return new CardSlot();
    }
    var card = new GameObject().AddComponent<PlayableCard>();
    var info = new CardInfo { name = text, baseAttack = int.Parse(text.TrimEnd('s')) };
    if (text.EndsWith("s"))
    {
        info.tribes.Add(Tribe.Squirrel);
    }
    card.SetInfo(info);
    return new CardSlot { Card = card };
}

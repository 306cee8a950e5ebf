/*
 * Defines one Ability subclass per card, named Ability_ followed by the card's ability key, and
 * AbilityRegistry creates an instance for a CardDef and sets its Card. Subclasses override only
 * the hooks they need: acquiring or losing the card, a per-frame Tick, campfire, biome, food and
 * curative events, a manual Activate, and Status, which yields a HUD line through AbilityStatus.
 * The base defaults do nothing or return false. P reads a per-card parameter from the current
 * settings on each call, with a fallback. Once-per-biome cards keep a Charge keyed on
 * LocalCards.Biome, and the two climbing cards total climb costs in static counters through
 * NoteClimbCost and drain them on each Tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CampfireCards.Core;
using CampfireCards.Cards;
using CampfireCards.Ui;
using CampfireCards.Abilities;
using CampfireCards.Art;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using CampfireCards.Generated;
using CampfireCards.Net;

namespace CampfireCards.Abilities;

// One class per card: everything it does to you lives here.
// Anything settings-driven reads CardSettings.Current each use, so slider
// changes take effect without re-dealing cards.

public abstract class Ability
{
    /// <summary>
    /// Set by AbilityRegistry.Create just after construction; P and Line read it, so an instance
    /// built without it can't resolve parameters or labels.
    /// </summary>
    public CardDef Card;

    protected CardSettings S => CardSettings.Current;
    protected float P(string name, float fallback = 0) => S.Param(Card, name, fallback);
    /// <summary>
    /// Time.time is scaled game time, so timers based on Now stop while the time scale is zero.
    /// </summary>
    protected static float Now => Time.time;

    public virtual void OnAcquired(Character me) { }
    public virtual void OnRemoved(Character me) { }
    public virtual void Tick(Character me, float dt) { }
    public virtual void OnCampfireLit(Character me, bool acquiredThisFire) { }
    public virtual void OnBiomeStarted(Character me, int biome) { }
    public virtual void OnFoodEaten(Character me, FoodEvent food) { }
    public virtual void OnCurativeUsed(Character me, CurativeEvent cure) { }

    public virtual bool TryRevive(Character me, int incapEvent) => false;

    public virtual bool Activate(Character me) => false;
    public virtual AbilityStatus Status(Character me) => AbilityStatus.None;

    public virtual bool IsManual => false;
    public virtual bool ConditionFlag(Condition c) => false;

    // Ready when the charge is banked, otherwise used up for this biome.
    protected AbilityStatus BiomeCharge(bool available, string key = null, string ready = null)
        => available ? AbilityStatus.Ok(Line(key, ready ?? Ui_AbilityBar.Ready)) : AbilityStatus.Wait(Line(key, Ui_AbilityBar.UsedThisBiome));

    /// <summary>
    /// With card name "Purge" and key "F", the result is "Purge [F]: ready"; with no key, "Purge:
    /// ready".
    /// </summary>
    protected string Line(string key, string state)
        => key == null ? string.Format(Ui_AbilityBar.StatusTemplate, Card.Name, state) : string.Format(Ui_AbilityBar.KeyedTemplate, Card.Name, key, state);

    protected string AlreadyUsedThisBiome => string.Format(Ui_AbilityBar.AlreadyUsedThisBiome, Card.Name);

    /// <summary>
    /// Converts a 0..1 amount to points with at most one decimal: 0.075 gives "7.5", 0.25 gives
    /// "25".
    /// </summary>
    public static string Points(float v) => (v * 100f).ToString("0.#");

    public static string StatusName(CharacterAfflictions.STATUSTYPE t)
        => t == CharacterAfflictions.STATUSTYPE.Hot ? "Heat" : t.ToString();

}

/// <summary>
/// The default value, used as None, has null text and is not ready, so IsEmpty is true for it.
/// </summary>
public readonly struct AbilityStatus
{
    public readonly string Text;
    public readonly bool Ready;
    public AbilityStatus(string text, bool ready) { Text = text; Ready = ready; }
    public bool IsEmpty => string.IsNullOrEmpty(Text);

    public static AbilityStatus None => default;
    public static AbilityStatus Ok(string text) => new(text, true);
    public static AbilityStatus Wait(string text) => new(text, false);
}

public static class AbilityRegistry
{
    /// <summary>
    /// Built lazily on the first Create call with a non-empty key, mapping ability keys to concrete
    /// classes.
    /// </summary>
    static Dictionary<string, Type> _types;

    // Built from the live assembly, so this table can never drift behind the
    // cards file.
    public static Ability Create(CardDef card)
    {
        // A card without an ability key gets no ability, and no error is logged for it.
        if (string.IsNullOrEmpty(card.Ability)) return null;
        if (_types == null)
        {
            _types = new();
            foreach (var t in typeof(Ability).Assembly.GetTypes())
                if (!t.IsAbstract && typeof(Ability).IsAssignableFrom(t) && t.Name.StartsWith("Ability_"))
                    _types[t.Name[8..]] = t;
        }
        if (!_types.TryGetValue(card.Ability, out var type))
        {
            // An unknown key is logged and yields null, so the card still exists but does nothing.
            Plugin.Log.LogError("Card " + card.Name + ": no ability class Ability_" + card.Ability);
            return null;
        }
        // Needs a public parameterless constructor, which every subclass here has.
        var ability = (Ability)Activator.CreateInstance(type);
        ability.Card = card;
        return ability;
    }
}

public sealed class Ability_DoubleDown : Ability
{
    public override void OnAcquired(Character me)
    {
        // The curse is applied before the drawback check, so it is paid even with drawbacks
        // disabled; only the notice depends on that setting.
        CardStatus.Penalty(me, CharacterAfflictions.STATUSTYPE.Curse, P("curse", 0.05f));
        if (!S.DrawbacksEnabled) return;
        // Math.Round rounds halves to even, so 2.5 gives 2, and anything below 1 is raised to 1.
        int offer = Math.Max(1, (int)Math.Round(P("nextOffer", 2f)));
        Hud.Toast(Card.Name + ": only " + offer + " " + (offer == 1 ? "card" : "cards") + " to choose from at the next campfire", false);
    }
}

public sealed class Ability_MountainsBargain : Ability
{
    // Give up one of your own cards; the chosen card is announced to everyone
    // and the curse is paid once the choice is made.
    public override void OnAcquired(Character me)
    {
        var cards = CardDraw.SacrificeTargets(S, Cards.Effects.CardsOf(NetSend.LocalActor)).ToArray();
        if (cards.Length == 0)
        {
            Hud.Toast(Card.Name + ": you have no card to give up", false);
            return;
        }
        // The callback runs later, when the player picks, so it looks up the local character again
        // and skips the curse if there is none.
        CardPicker.Ensure().ShowSacrifice(cards, id =>
        {
            // ReceiverGroup.All includes this client, so the sender handles its own sacrifice
            // event like everyone else.
            NetSend.Raise(new CardSacrificed { actor = NetSend.LocalActor, cardId = id }, ReceiverGroup.All);
            var character = Character.localCharacter;
            if (character != null) CardStatus.Penalty(character, CharacterAfflictions.STATUSTYPE.Curse, P("curse", 0.05f));
        });
    }
}

/// <summary>
/// Overrides nothing; the class lets AbilityRegistry resolve the DoubleDeal key without logging an
/// error.
/// </summary>
public sealed class Ability_DoubleDeal : Ability
{
}

public sealed class Ability_CampChef : Ability
{
    public override void OnFoodEaten(Character me, FoodEvent food)
    {
        // Only raw food that could have been cooked is penalized; cooked food, food that can't be
        // cooked and events without an item cost nothing.
        if (food.Cooked || food.Item == null) return;
        var cooking = food.Item.cooking;
        if (cooking == null || !cooking.canBeCooked) return;
        CardStatus.Penalty(me, CharacterAfflictions.STATUSTYPE.Poison, P("poison", 0.075f));
    }
}

public sealed class Ability_HungryHands : Ability
{
    public override void OnFoodEaten(Character me, FoodEvent food)
    {
        // The injury measured before eating must reach the threshold; the 1e-4 tolerance lets a
        // stored value of 0.19999 count as 0.2.
        if (food.InjuryBefore < P("threshold", 0.2f) - 1e-4f) return;
        CardStatus.Remove(me, CharacterAfflictions.STATUSTYPE.Injury, P("heal", 0.075f));
    }
}

// Once a biome, eating cooked food survives being used up
public sealed class Ability_LuckyLunch : Ability
{
    readonly Charge _charge = new(true);
    readonly Charge _hint = new(true); // one hint per biome

    /// <summary>
    /// Consumes this biome's charge; a true result means the food stays in hand, and the toast only
    /// appears then.
    /// </summary>
    public bool TryUse()
    {
        if (!_charge.TryUse(LocalCards.Biome)) return false;
        Hud.Toast(Card.Name + ": that food is still in your hand", false);
        return true;
    }

    public void HintUncooked()
    {
        // The reminder shows only while the keep charge is still unused, and its own charge limits
        // it to one per biome.
        if (_charge.Available(LocalCards.Biome) && _hint.TryUse(LocalCards.Biome))
            Hud.Toast(Card.Name + ": only cooked food is kept. Cook it at a campfire first.", false);
    }

    public override AbilityStatus Status(Character me)
        => BiomeCharge(_charge.Available(LocalCards.Biome), null, "ready (cooked food)");
}

public sealed class Ability_CleansingRitual : Ability
{
    /// <summary>
    /// Hunger is absent here, and FoodCured excludes it again when the trigger is eating.
    /// </summary>
    static readonly CharacterAfflictions.STATUSTYPE[] Candidates =
    [
        CharacterAfflictions.STATUSTYPE.Injury,
        CharacterAfflictions.STATUSTYPE.Poison,
        CharacterAfflictions.STATUSTYPE.Cold,
        CharacterAfflictions.STATUSTYPE.Hot,
        CharacterAfflictions.STATUSTYPE.Drowsy,
        CharacterAfflictions.STATUSTYPE.Spores
    ];

    // Eating treats Hunger, so Hunger is never the status this card picks.
    static readonly HashSet<CharacterAfflictions.STATUSTYPE> FoodCured = [CharacterAfflictions.STATUSTYPE.Hunger];

    // Keeps one frame from cleansing twice.
    float _lastCleanse = -1f;

    void Cleanse(Character me, HashSet<CharacterAfflictions.STATUSTYPE> treated)
    {
        // unscaledTime stays the same within a frame, so if a curative and a food event arrive in
        // the same frame, only the first one cleanses.
        if (Time.unscaledTime == _lastCleanse) return;
        if (CurativeSelection.TryHighestOther(Candidates, treated, t =>
            {
                return CardStatus.Get(me, t);
            }, out var worst))
        {
            // Stamped only once a status is chosen, so a call that finds nothing doesn't block
            // another in the same frame.
            _lastCleanse = Time.unscaledTime;
            // With the defaults, between 2.5 and 12.5 points are removed from the chosen status.
            float remove = UnityEngine.Random.Range(P("min", 0.025f), P("max", 0.125f));
            CardStatus.Remove(me, worst, remove);
            Hud.Toast(Card.Name + ": -" + Points(remove) + " " + StatusName(worst), false);
        }
    }

    public override void OnCurativeUsed(Character me, CurativeEvent cure) => Cleanse(me, cure.Cured);
    public override void OnFoodEaten(Character me, FoodEvent food) => Cleanse(me, FoodCured);
}

public sealed class Ability_PocketTradeoff : Ability
{
    public override void OnAcquired(Character me)
    {
        if (S.DrawbacksEnabled) Hud.Toast(Card.Name + ": your third pocket is locked while you hold this card", false);
    }

    /// <summary>
    /// While drawbacks are off, the card shows no status line at all.
    /// </summary>
    public override AbilityStatus Status(Character me)
        => S.DrawbacksEnabled ? AbilityStatus.Wait(Line(null, "pocket 3 locked")) : AbilityStatus.None;
}

public sealed class Ability_CampfireSpawn : Ability
{
    public override void OnCampfireLit(Character me, bool acquiredThisFire)
    {
        // Skipped at the fire where the card was acquired and while dead.
        if (acquiredThisFire || me.data.dead) return;
        var campfire = LocalCards.LastCampfire;
        if (campfire == null) return;
        // The item parameter is an index into CardTable.SpawnItems, 0 when unset; an out-of-range
        // index sends nothing.
        int index = Mathf.RoundToInt(P("item"));
        if (index < 0 || index >= CardTable.SpawnItems.Length) return;
        // Only a request goes out; the master client receives it with a key derived from the
        // campfire.
        NetSend.RaiseToMaster(new SpawnItem { item = (byte)index, segment = Hooks.FireKey(campfire) });
    }
}

public sealed class Ability_ScavengersInstinct : Ability
{
    // held keys as a bitmask: food / luggage / misc.
    int _lastMask;
    float _nextScan;
    /// <summary>
    /// Static, so all holders share the cache and Hooks.IsFood runs once per item instance.
    /// </summary>
    static readonly Dictionary<int, bool> _isFood = []; // item instance id -> food, cached from Hooks.IsFood
    static readonly Color FoodColor = new(0.62f, 0.92f, 0.45f, 1f);
    static readonly Color ItemColor = new(0.92f, 0.92f, 0.92f, 1f);
    static readonly Color LuggageColor = new(1f, 0.82f, 0.35f, 1f);
    readonly List<Ui.Hud.Marker> _markers = [];

    public override void Tick(Character me, float dt)
    {
        bool food = Controls.IsHeld(Controls.Act.ScavengerFood);
        bool luggage = Controls.IsHeld(Controls.Act.ScavengerLuggage);
        bool misc = Controls.IsHeld(Controls.Act.ScavengerMisc);
        // Bits 1, 2 and 4 stand for food, luggage and misc, so holding the food and misc keys
        // gives 5.
        int mask = (food ? 1 : 0) | (luggage ? 2 : 0) | (misc ? 4 : 0);
        if (me.data.dead) mask = 0;

        if (mask == 0)
        {
            // Markers are cleared once, on the frame the keys are released, not on every idle
            // frame.
            if (_lastMask != 0)
            {
                _markers.Clear();
                Hud.SetMarkers(_markers);
            }
            _lastMask = 0;
            return;
        }
        if (mask != _lastMask) _nextScan = 0; // keys changed: scan now, not on the timer
        _lastMask = mask;
        if (Time.unscaledTime < _nextScan) return; // rescanning every frame would be costly
        // Limits scans to four a second while the same keys stay held.
        _nextScan = Time.unscaledTime + 0.25f;

        float radius = P("radius", 12f);
        _markers.Clear();
        var center = me.Center;

        if (food || misc)
        {
            foreach (var item in Item.ALL_ITEMS)
            {
                // Only active items lying on the ground are marked, not items that are held or
                // stored.
                if (item == null || item.itemState != ItemState.Ground || !item.gameObject.activeInHierarchy) continue;
                var p = item.transform.position;
                if (Vector3.Distance(p, center) > radius) continue;
                bool isFood = IsFood(item);
                // A food item needs the food key and any other item needs the misc key.
                if (isFood ? !food : !misc) continue;
                _markers.Add(new Ui.Hud.Marker { World = p, Label = NameOf(item), Color = isFood ? FoodColor : ItemColor });
            }
        }

        if (luggage)
        {
            foreach (var lg in Luggage.ALL_LUGGAGE)
            {
                if (lg == null || !lg.gameObject.activeInHierarchy || lg.IsOpen) continue;
                // Respawn chests are never marked as luggage.
                if (lg is RespawnChest) continue;
                var p = lg.transform.position;
                if (Vector3.Distance(p, center) > radius) continue;
                // Lifted half a unit so the label sits above the luggage.
                _markers.Add(new Ui.Hud.Marker { World = p + Vector3.up * 0.5f, Label = "Luggage", Color = LuggageColor });
            }
        }

        Hud.SetMarkers(_markers);
    }

    public override AbilityStatus Status(Character me)
        => AbilityStatus.Ok(Line(Controls.Label(Controls.Act.ScavengerFood) + " / " + Controls.Label(Controls.Act.ScavengerLuggage) + " / " + Controls.Label(Controls.Act.ScavengerMisc), Ui_AbilityBar.ScavengerHold));

    static bool IsFood(Item it)
    {
        int id = it.GetInstanceID();
        if (!_isFood.TryGetValue(id, out var food)) _isFood[id] = food = Hooks.IsFood(it);
        return food;
    }

    static string NameOf(Item it)
    {
        try
        {
            // GetItemName may throw or return empty; either way the object name without "(Clone)"
            // is used.
            var n = it.GetItemName(null);
            if (!string.IsNullOrEmpty(n)) return n;
        }
        catch { }
        return it.gameObject.name.Replace("(Clone)", "").Trim();
    }

    /// <summary>
    /// Clears the markers so none stay on screen after the card is lost.
    /// </summary>
    public override void OnRemoved(Character me)
    {
        _lastMask = 0;
        _markers.Clear();
        Hud.ClearMarkers();
    }
}

public sealed class Ability_SecondWind : Ability
{
    readonly Cooldown _cooldown = new(300f);

    public override bool IsManual => true;

    public override bool Activate(Character me)
    {
        if (me.data.passedOut || me.data.fullyPassedOut || me.data.dead) return false;
        if (!_cooldown.Ready(Now))
        {
            Hud.Toast(Card.Name + ": cooldown " + CardCopy.Countdown(_cooldown.Remaining(Now)), false);
            return false;
        }
        // At or above max stamina there is nothing to restore, and the cooldown is not started.
        if (me.GetMaxStamina() <= me.data.currentStamina)
        {
            Hud.Toast(Card.Name + ": statuses leave no room to recover", false);
            return false;
        }
        float before = me.data.currentStamina;
        me.AddStamina(P("restore", 0.25f));
        // The cooldown length is read from settings just before it starts, so slider changes apply
        // to the next use; negative values become 0.
        _cooldown.Seconds = Mathf.Max(0, P("cooldown", 300f));
        _cooldown.Trigger(Now);
        // Reports the stamina actually gained, measured before and after AddStamina, not the
        // configured amount.
        Hud.Toast(Card.Name + ": recovered " + CardCopy.Points(me.data.currentStamina - before) + " stamina", false);
        return true;
    }

    public override AbilityStatus Status(Character me)
    {
        string key = Plugin.SecondWindKeyLabel;
        // Checks run in the same order as in Activate, so the status names the reason a press
        // would fail.
        if (me.data.dead || me.data.passedOut || me.data.fullyPassedOut) return AbilityStatus.Wait(Line(key, "unavailable while down"));
        if (!_cooldown.Ready(Now)) return AbilityStatus.Wait(Line(key, "cooldown " + CardCopy.Countdown(_cooldown.Remaining(Now))));
        if (me.GetMaxStamina() <= me.data.currentStamina) return AbilityStatus.Wait(Line(key, "no room to recover"));
        return AbilityStatus.Ok(Line(key, "ready"));
    }
}

public sealed class Ability_EmergencyPurge : Ability
{
    static readonly CharacterAfflictions.STATUSTYPE[] Candidates =
    [
        CharacterAfflictions.STATUSTYPE.Poison,
        CharacterAfflictions.STATUSTYPE.Spores,
        CharacterAfflictions.STATUSTYPE.Drowsy
    ];

    readonly Charge _charge = new(true);

    public override bool IsManual => true;

    public override bool Activate(Character me)
    {
        if (me.data.dead || me.data.passedOut || me.data.fullyPassedOut) return false;
        if (!_charge.Available(LocalCards.Biome))
        {
            Hud.Toast(AlreadyUsedThisBiome, false);
            return false;
        }
        float threshold = P("threshold", 0.35f);
        var worst = Worst(me, out float amount);
        if (amount < threshold - 1e-4f)
        {
            Hud.Toast(Card.Name + ": " + Requirement(), false);
            return false;
        }
        // The charge is spent only after the threshold check passes, so a failed press keeps it.
        _charge.TryUse(LocalCards.Biome);
        float before = CardStatus.Get(me, worst);
        CardStatus.Remove(me, worst, P("remove", 0.2f));
        Hud.Toast(Card.Name + ": removed " + CardCopy.Points(before - CardStatus.Get(me, worst)) + " " + StatusName(worst), false);
        return true;
    }

    public override AbilityStatus Status(Character me)
    {
        string key = Plugin.EmergencyPurgeKeyLabel;
        if (me.data.dead || me.data.passedOut || me.data.fullyPassedOut) return AbilityStatus.Wait(Line(key, "unavailable while down"));
        if (!_charge.Available(LocalCards.Biome)) return AbilityStatus.Wait(Line(key, "used this biome"));
        Worst(me, out float amount);
        return amount >= P("threshold", 0.35f) - 1e-4f ? AbilityStatus.Ok(Line(key, "ready")) : AbilityStatus.Wait(Line(key, Requirement()));
    }

    string Requirement() => "needs " + CardCopy.Points(P("threshold", 0.35f)) + "+ Poison, Spores or Drowsy";

    // Worst is re-evaluated on every activation and status read.
    static CharacterAfflictions.STATUSTYPE Worst(Character me, out float amount)
    {
        // The comparison is strict and starts at 0, so with all three at zero it returns Poison
        // with amount 0. Ties keep the earlier entry: Poison 0.1, Spores 0.4, Drowsy 0.4 gives
        // Spores.
        amount = 0f;
        var type = Candidates[0];
        foreach (var t in Candidates)
        {
            float v = CardStatus.Get(me, t);
            if (v > amount) { amount = v; type = t; }
        }
        return type;
    }
}

// While hanging still on a climb, stamina regenerates and what climbing
// charged since the last tick is refunded.
public sealed class Ability_OverhangRegen : Ability
{
    /// <summary>
    /// Static so that the static NoteClimbCost can add to it; costs are only collected while the
    /// local player holds this card.
    /// </summary>
    static float _climbSpent; // paid since the last tick, by any climb

    public static void NoteClimbCost(float usage)
    {
        if (usage > 0 && LocalCards.Get<Ability_OverhangRegen>() != null) _climbSpent += usage;
    }

    public override void Tick(Character me, float dt)
    {
        // The counter is emptied every tick, even when no refund follows, so costs from moving
        // climbs are dropped rather than carried over.
        float spent = _climbSpent;
        _climbSpent = 0;
        var data = me.data;
        if (!data.isClimbing || data.isRopeClimbing || data.isVineClimbing) return;
        // A stick deflection below 0.1 counts as hanging still.
        if (me.input.movementInput.magnitude >= 0.1f) return;
        if (me.refs.climbing.playerSlide.sqrMagnitude > 0.01f) return;
        // Over a 0.02-second frame the default regeneration adds 0.002, plus whatever climbing
        // cost was noted since the last tick.
        me.AddStamina(P("regenPerSecond", 0.1f) * dt + spent);
    }

    public override void OnRemoved(Character me) => _climbSpent = 0;
}

public sealed class Ability_HoldRefund : Ability
{
    static float _climbSpent; // see Ability_OverhangRegen.NoteClimbCost

    public static void NoteClimbCost(float usage)
    {
        if (usage > 0 && LocalCards.Get<Ability_HoldRefund>() != null) _climbSpent += usage;
    }

    public override void Tick(Character me, float dt)
    {
        float spent = _climbSpent;
        _climbSpent = 0;
        // With no climbing cost noted since the last tick there is nothing to refund.
        if (spent <= 0) return;
        var data = me.data;
        if (!data.isClimbing || data.isRopeClimbing || data.isVineClimbing) return;
        if (me.input.movementInput.magnitude >= 0.1f) return;
        if (me.refs.climbing.playerSlide.sqrMagnitude > 0.01f) return;
        // refund scales what is returned: 1 returns the full cost, 0.5 returns half.
        me.AddStamina(spent * P("refund", 1));
    }

    /// <summary>
    /// Resets the counter so that a cost noted before the card was lost can't be paid out if the
    /// card returns.
    /// </summary>
    public override void OnRemoved(Character me) => _climbSpent = 0;
}

// Teammates nearby take less Injury (the sender side is in Hooks); the holder takes the shared part.
public sealed class Ability_SharedBurden : Ability
{
    public static void Absorb(Character local, float amount)
    {
        if (amount <= 0f) return;
        CardStatus.Penalty(local, CharacterAfflictions.STATUSTYPE.Injury, amount);
        Hud.Toast(Deck.NameOfAbility("SharedBurden") + ": you took " + Points(amount) + " Injury for the team", false);
    }
}

// The first teammate you revive each biome, and you, gain the card's bonus as extra stamina.
public sealed class Ability_HerosArrival : Ability
{
    readonly Charge _charge = new(manual: true);

    public static void OnRevivedTeammate(int victimActor)
    {
        var owned = LocalCards.Get<Ability_HerosArrival>();
        var me = Character.localCharacter;
        if (owned == null || me == null || victimActor == NetSend.LocalActor || !owned._charge.TryUse(LocalCards.Biome)) return;
        float bonus = owned.P("bonus", 1f);
        me.AddExtraStamina(bonus);
        NetSend.RaiseTo(new BonusStamina { amount = bonus }, victimActor);
        Hud.Toast(owned.Card.Name.ToUpperInvariant() + "! You revived " + NetSend.NameOf(victimActor) + ": +" + Points(bonus) + " extra stamina", false);
    }

    public override AbilityStatus Status(Character me) => BiomeCharge(_charge.Available(LocalCards.Biome));
}

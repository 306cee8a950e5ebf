/*
 * Keeps the local player's card abilities keyed by card id and fans each game event out to them,
 * catching and logging each ability's exceptions so one failing card does not stop the rest.
 * Removed abilities are parked rather than discarded, so taking the same card back restores the
 * same instance. Biome, incapacitation and revival state is shared here, and Tick clears the down
 * and death guards once the character is back on their feet. Every half second Tick also samples
 * the character's position into a bounded history of solid footing that RecentFoothold searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampfireCards.Abilities;
using CampfireCards.Generated;
using HarmonyLib;
using UnityEngine;

namespace CampfireCards.Cards;

public static class LocalCards
{
    static readonly Dictionary<byte, Ability> _abilities = new();
    /// <summary>
    /// Holds abilities of removed cards, keyed by card id, until the card is acquired again or
    /// Reset runs.
    /// </summary>
    static readonly Dictionary<byte, Ability> _retired = new();

    public static int RunSeed;
    public static int Biome = -1;
    /// <summary>
    /// Counts incapacitation events in a run, raised once by each roll in OnDown and OnDeath, and
    /// passed to TryRevive so a card can tell events apart.
    /// </summary>
    public static int IncapEvent;
    public static Campfire LastCampfire;
    static bool _downHandled, _deathHandled, _revivePending;
    private static readonly Func<Character, bool>
        IsSliding = AccessTools.MethodDelegate<Func<Character, bool>>(AccessTools.Method(typeof(Character), "IsSliding"));

    /// <summary>
    /// Pairs of sample time and position, oldest first.
    /// </summary>
    static readonly List<KeyValuePair<float, Vector3>> _footholds = new();
    static float _nextFoothold;

    public static IEnumerable<Ability> All => _abilities.Values;

    /// <summary>
    /// Returns the first ability of type T in dictionary order, or null if none matches.
    /// </summary>
    public static T Get<T>() where T : Ability
    {
        foreach (var a in _abilities.Values) if (a is T t) return t;
        return null;
    }

    public static void OnAcquired(CardDef def, bool live)
    {
        if (_abilities.TryGetValue(def.Id, out var a))
        {
            // A card already held only re-runs OnAcquired on a live acquisition of a card that
            // draws cards; otherwise a duplicate is ignored.
            if (!live || !def.DrawsCards) return;
        }
        else
        {
            // Restoring the parked instance keeps whatever state it had built up before removal.
            if (_retired.TryGetValue(def.Id, out a)) _retired.Remove(def.Id);
            else a = AbilityRegistry.Create(def);
            if (a == null) return;
            _abilities[def.Id] = a;
        }
        var c = Character.localCharacter;
        if (live && c != null)
        {
            try { a.OnAcquired(c); }
            catch (Exception e) { Plugin.Log.LogError($"{def.Name} OnAcquired: {e}"); }
        }
    }

    public static void OnRemoved(CardDef def)
    {
        if (!_abilities.TryGetValue(def.Id, out var a)) return;
        _abilities.Remove(def.Id);
        _retired[def.Id] = a;
        var c = Character.localCharacter;
        try { if (c != null) a.OnRemoved(c); }
        catch (Exception e) { Plugin.Log.LogError($"{def.Name} OnRemoved: {e}"); }
    }

    public static bool Resetting { get; private set; }

    public static void Reset()
    {
        var c = Character.localCharacter;
        Resetting = true;
        // Resetting stays true while abilities are removed, so their OnRemoved can tell a full
        // reset from a single loss; the finally clears it even if enumeration throws.
        try { foreach (var a in _abilities.Values.ToList()) { try { if (c != null) a.OnRemoved(c); } catch (Exception e) { Plugin.Log.LogError($"{a.Card.Name} OnRemoved: {e}"); } } }
        finally { Resetting = false; }
        // Clearing _retired makes the next run create fresh ability instances.
        _abilities.Clear(); _retired.Clear();
        Biome = -1; IncapEvent = 0; _downHandled = _deathHandled = _revivePending = false;
        LastCampfire = null;
        _footholds.Clear();
    }

    public static void OnRunStarted(int seed)
    {
        RunSeed = seed;
        Biome = -1;
        _footholds.Clear();
    }

    /// <summary>
    /// The biome never goes back and always advances: with Biome 2, segment 1 gives 3 and segment 5
    /// gives 5.
    /// </summary>
    public static void OnSegmentNumber(Character me, int segment) => OnBiomeStarted(me, Math.Max(Biome + 1, segment));

    public static void OnChainBoundary(Character me) => OnBiomeStarted(me, Biome + 1);

    public static void OnBiomeStarted(Character me, int biome)
    {
        if (biome == Biome) return;
        Biome = biome;
        Plugin.Log.LogInfo("Biome started: " + biome);
        // The list copy lets a callback acquire or remove cards without changing the dictionary
        // while it is enumerated.
        foreach (var a in _abilities.Values.ToList())
        {
            try { a.OnBiomeStarted(me, biome); }
            catch (Exception e) { Plugin.Log.LogError($"{a.Card.Name} OnBiomeStarted: {e}"); }
        }
    }

    public static void OnCampfireLit(Character me, Campfire fire)
    {
        LastCampfire = fire;
        foreach (var a in _abilities.Values.ToList())
        {
            try { a.OnCampfireLit(me, false); }
            catch (Exception e) { Plugin.Log.LogError($"{a.Card.Name} OnCampfireLit: {e}"); }
        }
    }

    public static void Tick(Character me, float dt)
    {
        // Once a handled down is over and the character is neither passed out nor dead, the next
        // down gets its own roll.
        if (_downHandled && !me.data.passedOut && !me.data.fullyPassedOut && !me.data.dead)
        { _downHandled = false; _deathHandled = false; _revivePending = false; }
        TrackFoothold(me);
        foreach (var a in _abilities.Values.ToList())
        {
            try { a.Tick(me, dt); }
            catch (Exception e) { if (Time.frameCount % 600 == 0) Plugin.Log.LogError($"{a.Card.Name} Tick: {e}"); }
        }
    }

    public static void OnFood(Character me, FoodEvent food)
    {
        foreach (var a in _abilities.Values.ToList())
        {
            try { a.OnFoodEaten(me, food); }
            catch (Exception e) { Plugin.Log.LogError($"{a.Card.Name} OnFoodEaten: {e}"); }
        }
    }

    public static void OnCurative(Character me, CurativeEvent cure)
    {
        foreach (var a in _abilities.Values.ToList())
        {
            try { a.OnCurativeUsed(me, cure); }
            catch (Exception e) { Plugin.Log.LogError($"{a.Card.Name} OnCurativeUsed: {e}"); }
        }
    }

    /// <summary>Is a condition currently established for me?</summary>
    public static bool Flag(Condition c)
    {
        foreach (var a in _abilities.Values) if (a.ConditionFlag(c)) return true;
        return false;
    }

    public static void OnDown(Character me)
    {
        // Roll once per event.
        if (_downHandled) return;
        _downHandled = true;
        // TryRevive raises IncapEvent before asking any SafetyNet card.
        _revivePending = TryRevive(me);
        Plugin.Log.LogInfo($"Incapacitation {IncapEvent}: revival {(_revivePending ? "started" : "none")}");
    }

    public static void OnDeath(Character me)
    {
        if (_deathHandled) return;
        _deathHandled = true;
        // A revival already started by the down skips the death roll, and IncapEvent is not raised
        // again.
        if (_revivePending) return;
        IncapEvent++;
        foreach (var a in _abilities.Values.ToList())
            if (a.Card.Ability == "EternalCampfire" && a.TryRevive(me, IncapEvent)) { _revivePending = true; break; }
        // Own Eternal Campfire cards are tried first; only if none revives is a teammate asked.
        if (!_revivePending) _revivePending = Ability_EternalCampfire.RequestFromTeammate(me, IncapEvent);
        Plugin.Log.LogInfo($"Death {IncapEvent}: Eternal Campfire revival {(_revivePending ? "requested" : "none")}");
    }

    /// <summary>
    /// Clears all three guards so the next incapacitation is rolled afresh.
    /// </summary>
    public static void OnRecovered() => _downHandled = _deathHandled = _revivePending = false;

    static bool TryRevive(Character me)
    {
        IncapEvent++;
        foreach (var a in _abilities.Values.ToList())
            if (a.Card.Ability == "SafetyNet" && a.TryRevive(me, IncapEvent)) return true;
        return false;
    }

    public static IEnumerable<Ability> Manual => _abilities.Values.Where(a => a.IsManual);

    static void TrackFoothold(Character me)
    {
        // Samples at most once every half second.
        if (Time.time < _nextFoothold) return;
        _nextFoothold = Time.time + 0.5f;
        var d = me.data;
        // "Solid" means grounded, settled and not sliding.
        if (!d.isGrounded || d.groundedFor < 0.75f || d.passedOut || d.dead || me.warping || IsSliding(me)) return;
        if (d.avarageVelocity.magnitude > 6f) return;
        _footholds.Add(new KeyValuePair<float, Vector3>(Time.time, me.Center));
        // With samples at least half a second apart, 120 entries span roughly a minute or more of
        // footing.
        if (_footholds.Count > 120) _footholds.RemoveAt(0);
    }

    /// <summary>Newest retained spot that has been my solid footing for at least minAge and is still reachable.</summary>
    public static bool RecentFoothold(float minAge, out Vector3 pos)
    {
        for (int i = _footholds.Count - 1; i >= 0; i--)
        {
            // Spots newer than minAge are skipped; the newest older spot that SafeSpot.Validate
            // accepts wins, with the position it returns.
            if (Time.time - _footholds[i].Key < minAge) continue;
            if (SafeSpot.Validate(_footholds[i].Value, out pos)) return true;
        }
        pos = default;
        return false;
    }
}

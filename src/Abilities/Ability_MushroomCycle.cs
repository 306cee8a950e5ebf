/*
 * On a clock that advances while alive, grants one timed power chosen at random from those not
 * already active. Tick builds the affliction, adds it, then takes the instance the list actually
 * holds and keeps it in _granted. Status reads that instance back for a countdown. OnRemoved
 * strips the power only if it still looks as it was granted.
 */
using System.Collections.Generic;
using CampfireCards.Core;
using HarmonyLib;
using Peak.Afflictions;
using UnityEngine;

namespace CampfireCards.Abilities;

// Each 5 real minutes, briefly gain Infinite Stamina, Invincibility,
// or low gravity, picked from the powers not already active.
public sealed class Ability_MushroomCycle : Ability
{
    static readonly Affliction.AfflictionType[] Powers =
    {
        Affliction.AfflictionType.InfiniteStamina,
        Affliction.AfflictionType.Invincibility,
        Affliction.AfflictionType.LowGravity,
    };
    static readonly AccessTools.FieldRef<Affliction, float> BonusTime =
        AccessTools.FieldRefAccess<Affliction, float>("bonusTime");
    readonly PeriodicPowerClock _clock = new();
    Affliction _granted;
    string _power;
    float _originalDuration;

    public override void Tick(Character me, float dt)
    {
        _clock.Advance(dt, !me.data.dead);
        // The clock keeps running while the player is passed out, but the grant waits for a
        // conscious, living player. The clock is consumed only after a grant, so it fires on
        // recovery.
        if (me.data.dead || me.data.passedOut || me.data.fullyPassedOut || !_clock.Ready(P("interval", 300f))) return;

        var available = new List<int>();
        for (int i = 0; i < Powers.Length; i++)
            if (!me.refs.afflictions.HasAfflictionType(Powers[i], out _)) available.Add(i);
        // If all three powers are already active, nothing is granted and the clock stays ready, so
        // the next tick tries again.
        if (available.Count == 0) return;

        // pick indexes Powers, so 0, 1 and 2 map to the three branches below in that order.
        int pick = available[UnityEngine.Random.Range(0, available.Count)];
        float duration = Mathf.Max(0.1f, P("duration", 20f));
        if (pick == 0) { _granted = new Affliction_InfiniteStamina(duration) { climbDelay = 0f }; _power = "Infinite Stamina"; }
        else if (pick == 1) { _granted = new Affliction_Invincibility { totalTime = duration }; _power = "Invincibility"; }
        else
        {
            // Strength is rounded and kept at least 1. For example, 2.6 becomes 3 and 0.2 becomes
            // 1.
            _granted = new Affliction_LowGravity(Mathf.Max(1, Mathf.RoundToInt(P("lowGravity", 3f))), duration);
            _power = "Low Gravity";
        }
        _originalDuration = duration;
        var expected = Powers[pick];
        me.refs.afflictions.AddAffliction(_granted);
        // Looks up the list's instance of the expected type instead of keeping the constructed
        // object. It is null if none is found.
        _granted = me.refs.afflictions.HasAfflictionType(expected, out var current) ? current : null;
        _clock.Consume();
        Ui.Hud.Toast(Card.Name + ": " + _power + " for " + duration.ToString("0.#") + " seconds");
    }

    public override void OnRemoved(Character me)
    {
        // The power is removed only if its total time is unchanged, it has no bonus time and it is
        // still listed. Otherwise it is left to run out.
        if (_granted != null && _granted.totalTime == _originalDuration
            && BonusTime(_granted) <= 0f && me.refs.afflictions.afflictionList.Contains(_granted))
            me.refs.afflictions.RemoveAffliction(_granted, false, true);
        _granted = null;
    }

    public override AbilityStatus Status(Character me)
    {
        if (_granted != null && me.refs.afflictions.afflictionList.Contains(_granted))
            return AbilityStatus.Ok(Line(null, _power + " active (" + CardCopy.Countdown(_granted.totalTime + BonusTime(_granted) - _granted.timeElapsed) + ")"));
        return AbilityStatus.Wait(Line(null, "next power in " + CardCopy.Countdown(_clock.Remaining(P("interval", 300f)))));
    }
}

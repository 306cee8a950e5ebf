/*
 * Grants one extra jump on top of the afflictions' extra-jump total while the cooldown is ready,
 * and starts the cooldown once that jump is spent. Tick raises the jump count to cap + 1 and marks
 * the grant. OnExtraJumpUsed is reached through the static Active reference and triggers the
 * cooldown. OnAcquired, Tick and Status call Ensure, which builds the cooldown lazily and
 * registers this instance as Active.
 */
using System;
using CampfireCards.Core;
using CampfireCards.Net;
using UnityEngine;

namespace CampfireCards.Abilities;

// Second Spring: one extra jump that recharges 15 s after it is used.
public sealed class Ability_SecondSpring : Ability
{
    Cooldown _cooldown;
    bool _granted; // we granted a jump that the player hasn't used (or had taken away)
    public static Ability_SecondSpring Active; // run-scoped; cleared in OnRemoved

    public override void OnAcquired(Character me) { Ensure(); }

    void Ensure()
    {
        if (_cooldown == null) _cooldown = new Cooldown(P("cooldown", 15f));
        Active = this;
    }

    public override void Tick(Character me, float dt)
    {
        Ensure();
        var d = me.data;
        int cap = me.refs.afflictions.totalExtraJumps;
        if (_cooldown.Ready(Now))
        {
            // This only ever raises the count, so a higher value set elsewhere is kept. With cap
            // 1, the count becomes 2.
            if (d.extraJumps < cap + 1) d.extraJumps = cap + 1;
            _granted = true;
        }
    }

    public void OnExtraJumpUsed(Character me)
    {
        if (!_granted) return;
        int cap = me.refs.afflictions.totalExtraJumps;
        // If the count is still at cap + 1, the granted jump is unspent. For example, with cap 0
        // the cooldown starts only once the count falls from 1 to 0.
        if (me.data.extraJumps >= cap + 1)
            return;
        _granted = false;
        _cooldown.Trigger(Now);
    }

    public override void OnRemoved(Character me)
    {
        // The count is lowered to the afflictions' total only while an unspent grant is
        // outstanding.
        if (_granted && me != null) me.data.extraJumps = Math.Min(me.data.extraJumps, me.refs.afflictions.totalExtraJumps);
        _granted = false;
        if (Active == this) Active = null;
    }

    public override AbilityStatus Status(Character me)
    {
        Ensure();
        if (!_cooldown.Ready(Now))
            return AbilityStatus.Wait(Line(null, "cooldown " + CardCopy.Countdown(_cooldown.Remaining(Now))));
        return AbilityStatus.Ok(Card.Name + " (double jump): ready");
    }
}

/*
 * Feeds forward sprinting into a momentum machine each tick and exposes its active state as the
 * momentumActive condition and as a status line. Removal clears the machine's motion.
 */
using CampfireCards.Core;
using CampfireCards.Net;

using UnityEngine;

namespace CampfireCards.Abilities;

// Momentum Fiend: sprinting forward builds up a sprint-speed boost.
public sealed class Ability_MomentumFiend : Ability
{
    readonly MomentumMachine _momentum = new();

    public override void Tick(Character me, float dt)
    {
        _momentum.Buildup = P("buildup", 2f);
        // Only forward input above 0.01 counts, so sprinting sideways or backward builds nothing.
        bool gaining = me.data.isSprinting && me.input.movementInput.y > 0.01f;
        _momentum.Update(dt, gaining, Now);
    }

    public override bool ConditionFlag(Generated.Condition c) => c == Generated.Condition.momentumActive && _momentum.Active;
    public override void OnRemoved(Character me) => _momentum.ClearMotion();

    public override AbilityStatus Status(Character me)
    {
        if (!_momentum.Active) return AbilityStatus.None;
        return AbilityStatus.Ok(Line(null, "sprint boost active"));
    }
}

/*
 * Feeds the climbing state into a pulse machine each tick, with buildup and boost read from card
 * parameters. The pulseActive condition reports the machine's state, and removal resets the
 * machine.
 */
using CampfireCards.Core;
using UnityEngine;

namespace CampfireCards.Abilities;

// Climbing builds up a climb-speed pulse.
public sealed class Ability_PulseClimber : Ability
{
    readonly PulseMachine _pulse = new();

    public override void Tick(Character me, float dt)
    {
        _pulse.Buildup = P("buildup", 3f);
        _pulse.Boost = P("boost", 1f);
        _pulse.Update(dt, me.data.isClimbingAnything);
    }

    public override bool ConditionFlag(Generated.Condition c) => c == Generated.Condition.pulseActive && _pulse.Active;
    public override void OnRemoved(Character me) => _pulse.Reset();
}

/*
 * Returns a multiplier for one poison event. It is 1 without the card and 0 for doses below a
 * frame-scaled threshold. Otherwise it is the hit factor when drawbacks are on.
 */
using CampfireCards.Core;
using UnityEngine;

namespace CampfireCards.Abilities;

// Poison doses below 0.02 points per 1/60 s are ignored; stronger
// doses deal 20% more Poison when drawbacks are enabled.
public sealed class Ability_GasImmunity : Ability
{
    public static float PoisonFactor(float eventAmount)
    {
        var owned = Cards.LocalCards.Get<Ability_GasImmunity>();
        if (owned == null) return 1f;
        // At 30 fps the scale is 2, so the threshold becomes 0.04. Faster frames keep it at 0.02.
        float threshold = owned.P("gasThreshold", 0.02f) * Mathf.Max(1f, Time.deltaTime * 60f);
        if (eventAmount < threshold) return 0f;
        if (!CardSettings.Current.DrawbacksEnabled) return 1f;
        return owned.P("hit", 1.2f);
    }
}

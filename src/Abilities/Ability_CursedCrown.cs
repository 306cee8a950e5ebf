/*
 * Adds extra stamina on acquiring and at each later campfire. With drawbacks on, Charge also
 * applies Curse and keeps the running total in _charged within a budget. Status reports progress
 * toward that budget.
 */
using CampfireCards.Core;

using UnityEngine;

namespace CampfireCards.Abilities;

// +30% extra stamina now and +20% at each later campfire. With drawbacks
// on, Curse is charged (5% now, 1% per fire) up to one combined 10% budget.
public sealed class Ability_CursedCrown : Ability
{
    float _charged;

    public override void OnAcquired(Character me)
    {
        me.AddExtraStamina(P("bonusNow", 0.30f));
        Charge(me, P("curseNow", 0.05f));
    }

    public override void OnCampfireLit(Character me, bool acquiredThisFire)
    {
        // Skips the fire at which the card was acquired.
        if (acquiredThisFire || me.data.dead) return;
        me.AddExtraStamina(P("bonusFire", 0.20f));
        Charge(me, P("curseFire", 0.01f));
    }

    void Charge(Character me, float amount)
    {
        if (!S.DrawbacksEnabled) return;
        float budget = P("curseBudget", 0.10f);
        // The charge is trimmed to the budget left. With 0.08 charged and a budget of 0.10, a 0.05
        // charge becomes 0.02.
        amount = Mathf.Min(amount, budget - _charged);
        if (amount <= 0f) return;
        _charged += amount;
        CardStatus.Penalty(me, CharacterAfflictions.STATUSTYPE.Curse, amount);
    }

    public override AbilityStatus Status(Character me)
    {
        if (!S.DrawbacksEnabled) return AbilityStatus.None;
        float budget = P("curseBudget", 0.10f);
        // The small margin counts a total that float rounding leaves just under the budget as
        // spent.
        if (_charged < budget - 0.0001f)
            return AbilityStatus.Wait(Line(null, "Curse charged so far: " + Points(_charged) + " of " + Points(budget)));
        return AbilityStatus.Ok(Line(null, "Curse budget spent: later fires are free"));
    }
}

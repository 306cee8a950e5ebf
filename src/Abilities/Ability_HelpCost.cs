/*
 * Charges stamina on the first pull of each reach. OnPull sets _paid, and Tick clears it whenever
 * the player stops reaching, so the next reach is charged again.
 */
using System;
using CampfireCards.Core;
using HarmonyLib;
using UnityEngine;

namespace CampfireCards.Abilities;

// Help Cost: pulling another climber costs
// 10% stamina, once per reach. Only charged when drawbacks are enabled.
public sealed class Ability_HelpCost : Ability
{
    bool _paid;

    public override void Tick(Character me, float dt) { if (!me.data.isReaching) _paid = false; }
    public override void OnRemoved(Character me) => _paid = false;

    // The vanilla stamina hook is a private Character method.
    static readonly Func<Character, float, bool, bool, bool> UseStamina =
        AccessTools.MethodDelegate<Func<Character, float, bool, bool, bool>>(
            AccessTools.Method(typeof(Character), "UseStamina"));

    public void OnPull(Character me)
    {
        // With drawbacks off, _paid is never set, so nothing is recorded.
        if (!S.DrawbacksEnabled) return;
        if (_paid) return;
        _paid = true;
        // Goes through a Harmony delegate to Character's private UseStamina method.
        UseStamina(me, P("stamina", 0.10f), true, false);
    }
}

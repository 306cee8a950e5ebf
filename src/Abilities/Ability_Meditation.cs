/*
 * Accumulates hold time while the player is alive and conscious, crouching with near-zero movement
 * input, and the biome charge is unused. Reaching the hold time adds extra stamina and spends the
 * charge for that biome. Breaking any of those conditions resets the hold to zero.
 */
using CampfireCards.Cards;
using CampfireCards.Core;
using UnityEngine;

namespace CampfireCards.Abilities;

// Crouching with zero movement input for 3 s grants 25% extra stamina once per biome;
// leaving stillness resets the hold.
public sealed class Ability_Meditation : Ability
{
    readonly Charge _charge = new(manual: true); // once per biome
    float _held;

    public override void Tick(Character me, float dt)
    {
        var d = me.data;
        if (!d.dead && !d.passedOut && d.isCrouching && me.input.movementInput.sqrMagnitude < 0.01f
            && _charge.Available(LocalCards.Biome))
        {
            _held += dt;
            float hold = P("hold", 3f);
            if (_held >= hold)
            {
                float before = d.extraStamina;
                me.AddExtraStamina(P("bonus", 0.25f));
                float gained = d.extraStamina - before;
                // If no stamina was actually added, the hold stays full and the charge is kept, so
                // the grant retries each tick.
                if (gained <= 0.0001f) { _held = hold; return; }
                _held = 0f;
                // The charge is spent only after stamina was gained.
                _charge.TryUse(LocalCards.Biome);
                Ui.Hud.Toast(Card.Name + ": +" + Points(gained) + " extra stamina");
            }
        }
        else _held = 0f;
    }

    public override AbilityStatus Status(Character me) => BiomeCharge(_charge.Available(LocalCards.Biome), null, "ready (crouch and stay still)");
}

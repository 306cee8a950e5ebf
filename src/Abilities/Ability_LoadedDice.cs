/*
 * Rolls once per biome from the run seed, biome and local actor. Success grants extra stamina and
 * failure applies an Injury penalty. Tick catches biome changes missed by OnBiomeStarted, and
 * _rolledBiome stops a second roll in the same biome.
 */
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Net;
using UnityEngine;

namespace CampfireCards.Abilities;

// Per-player, independent, deterministic 65/35 roll at biome start.
// Success grants +25% extra stamina; failure inflicts 20% Injury.
public sealed class Ability_LoadedDice : Ability
{
    /// <summary>
    /// int.MinValue means no roll yet, so the first biome at 0 or above always rolls.
    /// </summary>
    int _rolledBiome = int.MinValue;

    public override void OnAcquired(Character me) { if (LocalCards.Biome >= 0) OnBiomeStarted(me, LocalCards.Biome); }
    public override void Tick(Character me, float dt)
    {
        // Dead players are not rolled for, and the roll happens once they are alive in that biome.
        if (LocalCards.Biome >= 0 && LocalCards.Biome != _rolledBiome && !me.data.dead) OnBiomeStarted(me, LocalCards.Biome);
    }

    public override void OnBiomeStarted(Character me, int biome)
    {
        if (biome == _rolledBiome || me.data.dead) return;
        _rolledBiome = biome;
        if (Rolls.LoadedDice(LocalCards.RunSeed, biome, NetSend.LocalActor, P("chance", 0.65f)))
        {
            float bonus = P("bonus", 0.25f);
            me.AddExtraStamina(bonus);
            Ui.Hud.Toast(Card.Name + ": lucky roll, +" + Points(bonus) + " extra stamina");
        }
        else
        {
            float injury = P("injury", 0.20f);
            CardStatus.Penalty(me, CharacterAfflictions.STATUSTYPE.Injury, injury);
            // The toast mentions Injury only when drawbacks are on.
            Ui.Hud.Toast(S.DrawbacksEnabled ? Card.Name + ": unlucky roll, +" + Points(injury) + " Injury"
                : Card.Name + ": unlucky roll, no bonus this biome");
        }
    }
}

/*
 * A manual card: Activate spends the biome charge, adds extra stamina and applies an Injury
 * penalty. It refuses while the player is dead or passed out, or once the charge is used. Status
 * shows the charge with its key label.
 */
using CampfireCards.Cards;
using CampfireCards.Core;

using UnityEngine;

namespace CampfireCards.Abilities;

// On key press, once per biome, grant 60% extra stamina and then
// charge 15% Injury.
public sealed class Ability_BloodBattery : Ability
{
    readonly Charge _charge = new(manual: true);

    public override bool IsManual => true;

    public override bool Activate(Character me)
    {
        if (me.data.dead || me.data.passedOut) return false;
        // TryUse both checks and consumes the charge, so a refused activation changes nothing
        // else.
        if (!_charge.TryUse(LocalCards.Biome)) { Ui.Hud.Toast(AlreadyUsedThisBiome); return false; }
        float bonus = P("bonus", 0.6f), injury = P("injury", 0.15f);
        me.AddExtraStamina(bonus);
        CardStatus.Penalty(me, CharacterAfflictions.STATUSTYPE.Injury, injury);
        // The Injury part of the toast appears only when drawbacks are on.
        Ui.Hud.Toast(Card.Name.ToUpperInvariant() + "! +" + Points(bonus) + " extra stamina" + (S.DrawbacksEnabled ? ", +" + Points(injury) + " Injury" : ""));
        return true;
    }

    public override AbilityStatus Status(Character me)
        => BiomeCharge(_charge.Available(LocalCards.Biome), Plugin.BloodBatteryKeyLabel);
}

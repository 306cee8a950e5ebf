/*
 * Computes a fall multiplier from a base reduction plus a per-bandage reduction. Bandages are
 * counted in the quick slots, the temporary slot and the backpack's stored slots, up to a limit.
 * FallFactor applies this for the local owner, and Status shows the same reduction as a
 * percentage.
 */
using System;
using CampfireCards.Core;
using UnityEngine;

namespace CampfireCards.Abilities;

// Count up to three Bandages in quick slots, the temporary slot and the
// carried backpack. Every qualifying fall is reduced by 20 + 20 * count percent.
public sealed class Ability_BandageBrace : Ability
{
    public static float FallFactor(Character me)
    {
        var owned = Cards.LocalCards.Get<Ability_BandageBrace>();
        if (owned == null) return 1f;
        float reduction = owned.P("base", 0.2f) + owned.P("perBandage", 0.2f) * Bandages(me, owned);
        // With defaults and 2 bandages, the reduction is 0.2 + 0.4 = 0.6, giving a factor of 0.4.
        // Clamp01 keeps the factor in 0..1 if parameters push the reduction outside that range.
        return Mathf.Clamp01(1f - reduction);
    }

    static int Bandages(Character me, Ability_BandageBrace owned)
    {
        int limit = Mathf.RoundToInt(owned.P("limit", 3f));
        int count = 0;
        try
        {
            var player = me != null ? me.player : null;
            if (player == null) return 0;
            // Items are matched by exact prefab name, one count per occupied slot.
            foreach (var slot in player.itemSlots)
                if (slot != null && !slot.IsEmpty() && slot.GetPrefabName() == "Bandages") count++;
            if (player.tempFullSlot != null && !player.tempFullSlot.IsEmpty()
                && player.tempFullSlot.GetPrefabName() == "Bandages") count++;
            var backpack = player.backpackSlot;
            if (backpack != null && !backpack.IsEmpty() && backpack.data != null)
            {
                BackpackData data;
                if (backpack.data.TryGetDataEntry(DataEntryKey.BackpackData, out data))
                    foreach (var slot in data.itemSlots)
                        if (slot != null && !slot.IsEmpty() && slot.GetPrefabName() == "Bandages") count++;
            }
        }
        catch (Exception ex) { Plugin.Verbose("bandage count skipped: " + ex.Message); }
        // Extra bandages are dropped. Five bandages with limit 3 count as 3.
        return Mathf.Min(limit, count);
    }

    public override AbilityStatus Status(Character me)
    {
        int count = Bandages(me, this);
        // Uses the same formula as FallFactor, shown as a rounded percent. One bandage gives 40%.
        int percent = Mathf.RoundToInt(Mathf.Clamp01(P("base", 0.2f) + P("perBandage", 0.2f) * count) * 100f);
        return AbilityStatus.Ok(Line(null, $"falls hurt {percent}% less ({count} bandage{(count == 1 ? "" : "s")})"));
    }
}

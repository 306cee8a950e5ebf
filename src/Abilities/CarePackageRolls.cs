/*
 * Picks a random item prefab name from the game's item database, optionally food only. It excludes
 * backpacks, names starting with C_, names containing a junk word, mythic items and items without
 * a display name. Returns null when nothing qualifies or the walk throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampfireCards.Abilities;
using CampfireCards.Core;
using CampfireCards.Generated;

using UnityEngine;

namespace CampfireCards.Abilities;

// Random usable item names: no card items or mythics, no junk entries.
public static class CarePackageRolls
{
    /// <summary>
    /// These are matched as case-insensitive substrings, so any prefab name containing one of these
    /// words is dropped.
    /// </summary>
    static readonly string[] Junk = { "Backpack", "Prop", "UNUSED", "Cheat", "Peel", "Flag",
        "Passport", "Soul", "Idol", "Pandora", "Cursed", "Bugfix", "Chess" };

    public static string RandomItemName(bool foodOnly)
    {
        try
        {
            var pool = new List<string>();
            foreach (var kv in Zorro.Core.SingletonAsset<ItemDatabase>.Instance.itemLookup)
            {
                var item = kv.Value;
                if (item == null || item is Backpack) continue;
                var prefab = item.name;
                if (string.IsNullOrEmpty(prefab) || prefab.StartsWith("C_")) continue;
                bool junkName = false;
                foreach (var junk in Junk)
                    if (prefab.IndexOf(junk, StringComparison.OrdinalIgnoreCase) >= 0) { junkName = true; break; }
                if (junkName) continue;
                if (Array.IndexOf(CardTable.MythicItems, prefab) >= 0) continue;
                string displayName = null;
                // A name lookup that throws or returns empty excludes the item instead of aborting
                // the roll.
                try { displayName = item.GetItemName(null); } catch { }
                if (string.IsNullOrEmpty(displayName)) continue; // runtime-only helper / unnameable entry
                if (foodOnly && !Hooks.IsFood(item)) continue;
                pool.Add(prefab);
            }
            // Each qualifying prefab has equal odds, and the upper bound of the integer Range is
            // excluded.
            return pool.Count > 0 ? pool[UnityEngine.Random.Range(0, pool.Count)] : null;
        }
        catch (Exception ex) { Plugin.Verbose("care package roll skipped: " + ex.Message); return null; }
    }
}

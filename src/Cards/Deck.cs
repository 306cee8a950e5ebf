/*
 * Puts the generated card table behind Unity-facing helpers and deals card offers under the
 * current settings. Build has to run first: until then Fingerprint is null and Hash reads 0. Deal
 * and DealBonus both build campfire offer rules and pass them to CardDraw.Offer. Both exclude
 * Mythics already claimed, but only Deal records the Mythics it dealt, and only into a set the
 * caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampfireCards.Core;
using CampfireCards.Generated;
using UnityEngine;

namespace CampfireCards.Cards;

/// Unity-side access to the card table: lookups, colours and dealing offers. Build computes
/// the settings fingerprint and its hash.
public static class Deck
{
    public static bool Ready { get; private set; }
    public static int Hash => Fingerprint != null ? Fingerprint.Hash : 0;
    /// The structural sync gate compares this before adopting a host's numbers.
    public static SettingsFingerprint Fingerprint { get; private set; }
    public static int Count => CardTable.Cards.Length;

    public static void Build()
    {
        Fingerprint = SettingsFingerprint.Of(CardSettings.Current);
        // Ready stays false when the table is empty, even after Build.
        Ready = Count > 0;
        Plugin.Log.LogInfo($"Deck: {Count} cards, offer {CardSettings.Current.OfferCount}, settings hash {Hash:X8}");
    }

    public static bool TryGet(byte id, out CardDef def) { def = CardSettings.Current.Card(id); return def != null; }
    public static string NameOf(byte id) => TryGet(id, out var d) ? d.Name : "card " + id;
    public static string NameOfAbility(string ability)
        => Array.Find(CardTable.Cards, c => c.Ability == ability) is { } cd ? cd.Name : ability;
    /// <summary>
    /// A theme index outside the table falls back to the first theme.
    /// </summary>
    public static ThemeDef ThemeOf(CardDef def) { var t = CardTable.Themes; return def.Theme < 0 || def.Theme >= t.Length ? t[0] : t[def.Theme]; }

    /// <summary>
    /// The rarity's byte value indexes RarityColors directly.
    /// </summary>
    public static Color RarityColor(CardRarity r) => CardTable.RarityColors[(byte)r].ToColor();
    public static string RarityName(CardRarity r) => r.ToString().ToUpperInvariant();

    public static byte[] Deal(System.Random rng, ICollection<byte> owned, int count, bool solo, HashSet<byte> claimedMythics = null)
    {
        var s = CardSettings.Current;
        // The offer rules are told whether any owned card can be sacrificed.
        var offer = OfferRules.Campfire(count, solo, CardDraw.SacrificeTargets(s, owned).Count > 0);
        // With no set passed in, exclusions come from Effects.ClaimedMythics().
        offer.ClaimedMythics = claimedMythics ?? Effects.ClaimedMythics();
        var hand = CardDraw.Offer(rng, s, owned, offer).ToArray();
        // This gets the caller's argument, not the fallback set, so nothing is recorded when
        // claimedMythics is null.
        NoteMythics(hand, claimedMythics);
        return hand;
    }

    /// The bonus offer: capped at maxRarity and without draw cards.
    /// stillOffered is whatever is on screen when the prize opens — the campfire offer, and on a
    /// re-draw also the card being replaced — so a Mythic the host is deciding on this campfire
    /// can't be dealt too
    public static byte[] DealBonus(System.Random rng, ICollection<byte> owned, int count, bool solo, CardRarity maxRarity, ICollection<byte> stillOffered = null)
    {
        var s = CardSettings.Current;
        var offer = OfferRules.Campfire(count, solo, CardDraw.SacrificeTargets(s, owned).Count > 0);
        offer.ExcludeDrawCards = true;
        offer.MaxRarity = maxRarity;
        var claimed = Effects.ClaimedMythics();
        // Mythics still on screen are added to the exclusions, and unknown ids are ignored.
        if (stillOffered != null)
            claimed.UnionWith(stillOffered.Where(id => { var d = s.Card(id); return d != null && d.Rarity == CardRarity.Mythic; }));
        offer.ClaimedMythics = claimed;
        // Cards dealt here are not recorded as claimed.
        return CardDraw.Offer(rng, s, owned, offer).ToArray();
    }

    /// A drawn Mythic is noted as taken in the given set. Nothing is noted when the set is null.
    private static void NoteMythics(byte[] hand, HashSet<byte> claimed)
    {
        if (claimed == null) return;
        foreach (var id in hand)
        {
            var def = CardSettings.Current.Card(id);
            if (def != null && def.Rarity == CardRarity.Mythic) claimed.Add(id);
        }
    }
}

/// Converts a generated Rgba into a Unity Color.
public static class RgbaExtensions
{
    public static Color ToColor(this Rgba c) => new Color(c.R, c.G, c.B, c.A);
}

/*
 * Fingerprints the card settings and compares a fingerprint against values received from another
 * side. Of quantises the rule values and rarity weights, hashes each card's definition and tuning
 * with CardHash, and folds rules, weights and card hashes into one Hash. The three arrays are kept
 * alongside the hash so that Differences can name what differs once the single hash shows a
 * mismatch. Differences needs the arrays in the same order as Of builds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CampfireCards.Core;

public sealed class SettingsFingerprint
{
    /// <summary>
    /// Indexed in step with Rules, so each entry labels the rule at the same position when
    /// Differences reports it.
    /// </summary>
    public static readonly string[] RuleNames =
    {
        "offer count", "duplicate cards", "Mythics enabled", "stamina-cost reduction cap", "max-stamina floor", "drawbacks",
        "card strength on Tenderfoot-Peak", "card strength on Ascent 1-3", "card strength on Ascent 4-6", "card strength on Ascent 7-8",
    };

    /// <summary>
    /// Rules, weights and one hash per card in CardTable order, all produced by Of.
    /// </summary>
    public int[] Rules, Weights, Cards;
    public int Hash;

    /// Quantises a settings value so that host and client hash the same number.
    public static int Q(float v) => (int)Math.Round(v * 10000.0);

    /// <summary>
    /// Falls back to strength 1 when the strength array is missing or shorter than the tier asked
    /// for, so short settings still hash the same way on every side.
    /// </summary>
    private static float Tier(CardSettings s, int i) => s.DifficultyStrength == null || i >= s.DifficultyStrength.Length ? 1f : s.DifficultyStrength[i];

    public static SettingsFingerprint Of(CardSettings s)
    {
        var f = new SettingsFingerprint
        {
            Rules = new[]
            {
                s.OfferCount, s.AllowDuplicates ? 1 : 0, s.MythicsEnabled ? 1 : 0, Q(s.StaminaCostCap), Q(s.MaxStaminaFloor), s.DrawbacksEnabled ? 1 : 0,
                Q(Tier(s, 0)), Q(Tier(s, 1)), Q(Tier(s, 2)), Q(Tier(s, 3)),
            },
            Weights = s.RarityWeights.Select(Q).ToArray(),
            Cards = new int[Generated.CardTable.Cards.Length],
        };
        // Each card gets its own hash, which lets Differences name the changed cards instead of
        // reporting only that something differs.
        for (var i = 0; i < f.Cards.Length; i++) f.Cards[i] = CardHash(s, Generated.CardTable.Cards[i]);

        // FNV-1a style constants, applied to whole ints rather than bytes; unchecked lets the
        // multiply wrap instead of throwing.
        var h = unchecked((int)2166136261);
        void Mix(int v) => h = unchecked((h ^ v) * 16777619);
        Mix(2); // fingerprint layout: {enabled, rarity, mods[], params[key, value]...}
        foreach (var r in f.Rules) Mix(r);
        foreach (var w in f.Weights) Mix(w);
        foreach (var c in f.Cards) Mix(c);
        f.Hash = h;
        return f;
    }

    private static int CardHash(CardSettings s, Generated.CardDef def)
    {
        var h = unchecked((int)2166136261);
        void Mix(int v) => h = unchecked((h ^ v) * 16777619);
        Mix(def.Id);
        foreach (var c in def.Key) Mix(c);
        Mix(s.IsEnabled(def) ? 1 : 0);
        Mix((byte)def.Rarity);
        // Values are quantised with Q before mixing, so 1.25 always mixes as 12500 and float noise
        // cannot change the hash.
        for (var i = 0; i < def.Mods.Length; i++) Mix(Q(s.RawModValue(def, i)));
        var p = s.IndexOf(def.Id);
        // Param keys are sorted ordinally, so dictionary order cannot change the hash; a card
        // without a params entry mixes nothing here.
        foreach (var k in p < 0 ? Enumerable.Empty<string>() : (IEnumerable<string>)s.Params[p].Keys.OrderBy(k=>k, StringComparer.Ordinal))
        {
            foreach (var c in k) Mix(c);
            Mix(Q(s.RawParam(def, k, 0f)));
        }
        return h;
    }

    /// The shared screen's labels for a mismatching fingerprint. No information is not a
    /// difference — a field whose details didn't arrive says so instead of flagging everything.
    public static List<string> Differences(SettingsFingerprint mine, int[] rules, int[] weights, int[] cards)
    {
        var diff = new List<string>();
        if (rules == null || weights == null || cards == null)
        {
            diff.Add("card settings (no details received)");
            return diff;
        }
        // If the received rules are shorter than RuleNames, every missing position is reported as
        // a difference.
        for (var i = 0; i < RuleNames.Length; i++) if (i >= rules.Length || i >= mine.Rules.Length || rules[i] != mine.Rules[i]) diff.Add(RuleNames[i]);
        if (!weights.AsSpan().SequenceEqual(mine.Weights)) diff.Add("rarity weights");
        // When the card counts differ, the indexes no longer line up with CardTable, so only "card
        // list" is reported and the per-card names are skipped.
        if (cards.Length != mine.Cards.Length) { diff.Add("card list"); return diff; }
        var changed = new List<string>();
        for (var i = 0; i < cards.Length; i++) if (cards[i] != mine.Cards[i]) changed.Add(Generated.CardTable.Cards[i].Name);
        // With more than three changes, only the first three are named; five changed cards read as
        // "5 cards (A, B, C, ...)".
        if (changed.Count > 0) diff.Add(changed.Count <= 3 ? "cards: " + string.Join(", ", changed) : $"{changed.Count} cards ({string.Join(", ", changed.Take(3))}, ...)");
        return diff;
    }
}

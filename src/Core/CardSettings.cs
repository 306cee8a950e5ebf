/*
 * Copies the generated card catalog into mutable per-card arrays indexed by catalog position, with
 * a byte-id lookup. The value getters read the player's raw number and pass it through
 * DifficultyScale, except when the benefit strength is 1 or the card is mythic; a disabled
 * drawback reads as neutral instead. Current holds one shared instance that the rest of the mod
 * reads.
 */
using System;
using System.Collections.Generic;
using CampfireCards.Generated;

namespace CampfireCards.Core
{
    /// <summary>Runtime values for every card, copied from the generated catalog.</summary>
    public sealed class CardSettings
    {
        public CardSettings()
        {
            CardDef[] cs = CardTable.Cards;
            // Cloned so edits to these settings leave the catalog's own arrays untouched.
            RarityWeights = (float[])CardTable.RarityWeights.Clone();
            DifficultyStrength = (float[])CardTable.DifficultyStrength.Clone();
            OfferCount = CardTable.OfferCount;
            Enabled = new bool[cs.Length];
            ModValues = new float[cs.Length][];
            Params = new Dictionary<string, float>[cs.Length];
            for (int i = 0; i < cs.Length; i++)
            {
                Enabled[i] = true;
                ModValues[i] = new float[cs[i].Mods.Length];
                for (int m = 0; m < cs[i].Mods.Length; m++) ModValues[i][m] = cs[i].Mods[m].Value;
                // A copy of the def's params, so per-player edits don't reach the def.
                Params[i] = new Dictionary<string, float>(cs[i].Params);
                // If two cards share an id, the later one wins the lookup.
                _indexById[cs[i].Id] = i;
            }
        }

        public const int MaxOfferCount = 10;
        public float[] RarityWeights;
        public int OfferCount;
        public bool AllowDuplicates;
        public bool MythicsEnabled = true;
        public float StaminaCostCap = 0.6f;
        public float MaxStaminaFloor = 0.5f;
        public bool DrawbacksEnabled = true;
        public float BenefitStrength = 1.0f;
        /// <summary>Per-ascent-tier multipliers.</summary>
        public float[] DifficultyStrength;
        public readonly bool[] Enabled;
        public readonly float[][] ModValues;
        public readonly Dictionary<string, float>[] Params;

        private readonly Dictionary<byte, int> _indexById = new Dictionary<byte, int>();

        /// <summary>
        /// Unknown ids give -1, which every caller below checks before indexing.
        /// </summary>
        public int IndexOf(byte id) => _indexById.TryGetValue(id, out int i) ? i : -1;
        public CardDef Card(byte id) => IndexOf(id) is int i && i >= 0 ? CardTable.Cards[i] : null;
        /// <summary>
        /// Ids not in the catalog count as disabled, and mythics are off whenever MythicsEnabled is
        /// false.
        /// </summary>
        public bool IsEnabled(CardDef c) => IndexOf(c.Id) is int i && i >= 0 && Enabled[i]
            && !(c.Rarity == CardRarity.Mythic && !MythicsEnabled);
        /// <summary>The player's own value for a mod; defs keep the catalog value. Benefits run through DifficultyScale.</summary>
        public float ModValue(CardDef c, int modIndex)
        { float raw = RawModValue(c, modIndex); ModDef m = c.Mods[modIndex]; ChannelDef ch = ChannelTable.Defs[(byte)m.Channel];
          // The check uses the raw value, so a drawback is dropped before any scaling can touch
          // it.
          if (!DrawbacksEnabled && DifficultyScale.Hurts(raw, m.Op, ch.IsMul, ch.HigherIsBetter))
              return ch.IsMul ? 1f : 0f; // a disabled drawback leaves no trace
          // Raw values pass through unchanged at strength 1 or on mythics; otherwise the card's
          // spread strength from CardStrength is used.
          return DifficultyScale.Unscaled(BenefitStrength) || c.Rarity == CardRarity.Mythic ? raw
              : DifficultyScale.Mod(raw, m.Op, ch.IsMul, ch.HigherIsBetter, DifficultyScale.CardStrength(c, BenefitStrength)); }
        public float RawModValue(CardDef c, int modIndex)
            => IndexOf(c.Id) is int i && i >= 0 ? ModValues[i][modIndex] : c.Mods[modIndex].Value;
        /// <summary>The player's param value, scaled by DifficultyScale.Param.</summary>
        public float Param(CardDef c, string name, float fallback = 0f)
        { float raw = RawParam(c, name, fallback);
          return DifficultyScale.Unscaled(BenefitStrength) || c.Rarity == CardRarity.Mythic ? raw
              : DifficultyScale.Param(c.Key, name, raw, DifficultyScale.CardStrength(c, BenefitStrength)); }
        public float RawParam(CardDef c, string name, float fallback = 0f)
            => IndexOf(c.Id) is int i && i >= 0 && Params[i].TryGetValue(name, out float v) ? v : c.Param(name, fallback);

        /// <summary>Strength at the current ascent tier, clamped to 0.05..1.5.</summary>
        public float StrengthFor(int ascent)
        { int t = DifficultyScale.TierOf(ascent);
          // Without a tier table, or past its end, strength is 1; stored values are clamped, so
          // 2.0 reads as 1.5.
          return DifficultyStrength == null || t >= DifficultyStrength.Length ? 1f : Math.Max(0.05f, Math.Min(1.5f, DifficultyStrength[t])); }

        /// <summary>
        /// Negative weights count as 0, and rarities past the array get weight 0.
        /// </summary>
        public float Weight(CardRarity r) { int k = (int)r; return k < RarityWeights.Length ? Math.Max(0f, RarityWeights[k]) : 0f; }

        /// <summary>The one shared instance.</summary>
        public static CardSettings Current = new CardSettings();
    }
}

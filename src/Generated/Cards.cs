/*
 * Describes each card with plain public fields and a small colour struct. Tunable numbers come
 * from an optional name-to-value table, and a caller-supplied default is returned when the table
 * or the entry is missing.
 */
using System.Collections.Generic;

namespace CampfireCards.Generated
{
    public struct Rgba
    {
        public float R, G, B, A;
        public Rgba(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
    }

    public sealed class CardDef
    {
        public byte Id;
        public string Key;
        public string Name;
        public CardRarity Rarity;
        public string Category;
        public string Type;
        public string Positive;
        public string Negative;
        public string Flavor;
        public bool MultiplayerOnly;
        public bool DrawsCards;
        public ModDef[] Mods;
        public string Ability;
        public Dictionary<string, float> Params;
        public int Theme;
        public int Art;

        /// <summary>
        /// Returns the stored value, or fallback when Params is null or lacks the name, so
        /// Param("x", 2f) gives 2 on a card without Params. A null name throws in TryGetValue
        /// whenever Params is non-null.
        /// </summary>
        public float Param(string name, float fallback = 0f)
        {
            float v;
            return Params != null && Params.TryGetValue(name, out v) ? v : fallback;
        }
    }
}

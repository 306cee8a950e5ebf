/*
 * Picks the cards offered at a buy. Offer filters the card table once through Eligible, using the
 * settings, the cards already owned and an OfferRules value. It then repeatedly rolls a rarity
 * with RollRarity and a card of that rarity, until the hand is full or nothing can be drawn.
 * SacrificeTargets lists the owned cards a bargain may take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampfireCards.Generated;

namespace CampfireCards.Core
{
    // What the player asked for when buying cards.
    public struct OfferRules
    {
        public int Count;
        public bool Solo;
        public bool ExcludeDrawCards;

        // The highest rarity a buy may offer.
        public CardRarity MaxRarity;

        public bool HasSacrificeTarget;

        // Mythics the group has already claimed.
        public ICollection<byte> ClaimedMythics;

        /// <summary>
        /// Leaves ExcludeDrawCards false and ClaimedMythics null, which Eligible treats as no
        /// mythics claimed.
        /// </summary>
        public static OfferRules Campfire(int count, bool solo, bool hasSacrificeTarget)
        {
            return new OfferRules
            {
                Count = count,
                Solo = solo,
                MaxRarity = CardRarity.Mythic,
                HasSacrificeTarget = hasSacrificeTarget
            };
        }
    }

    // Draws a campfire buy: rarity first by the player's own weights, then a card of that rarity, compared by id.
    public static class CardDraw
    {
        public static bool Eligible(CardDef c, CardSettings s, ICollection<byte> owned, OfferRules rules)
        {
            if (!s.IsEnabled(c)) return false;
            if (c.Rarity > rules.MaxRarity) return false;
            if (rules.Solo && c.MultiplayerOnly) return false;
            if (rules.ExcludeDrawCards && c.DrawsCards) return false;
            // An owned card is offered again only when duplicates are on, and an owned mythic
            // never is.
            if (owned != null && owned.Contains(c.Id) && (!s.AllowDuplicates || c.Rarity == CardRarity.Mythic)) return false;
            // A MountainsBargain card needs something to sacrifice.
            if (c.Ability == "MountainsBargain" && !rules.HasSacrificeTarget) return false;
            if (c.Rarity == CardRarity.Mythic && rules.ClaimedMythics != null &&
                rules.ClaimedMythics.Contains(c.Id))
                return false;
            return true;
        }

        public static List<byte> Offer(Random rng, CardSettings s, ICollection<byte> owned, OfferRules rules)
        {
            List<CardDef> eligible = CardTable.Cards.Where(c => Eligible(c, s, owned, rules)).ToList();
            var hand = new List<byte>();
            while (hand.Count < rules.Count)
            {
                // Cards already in the hand are removed from each round's pool, so one offer never
                // repeats a card.
                List<CardDef> pool = eligible.Where(c => !hand.Contains(c.Id)).ToList();
                if (pool.Count == 0) break;

                // Tiers stay separate: an offer may repeat a rarity, the roll just picks a card at random.
                List<CardRarity> available = pool.Select(c => c.Rarity).Distinct()
                    .Where(r => s.Weight(r) > 0f).ToList();
                // The hand can end short of Count when cards run out or every remaining rarity has
                // zero weight; a Count of 0 or less gives an empty hand.
                if (available.Count == 0) break;
                CardRarity picked = RollRarity(rng, s, available);
                List<CardDef> byRarity = pool.Where(c => c.Rarity == picked).ToList();
                hand.Add(byRarity[rng.Next(byRarity.Count)].Id);
            }
            return hand;
        }

        // Rarity roll by the player's own per-rarity weights, over the rarities available in this buy.
        public static CardRarity RollRarity(Random rng, CardSettings s, IList<CardRarity> available)
        {
            float total = 0f;
            foreach (CardRarity r in available)
                total += s.Weight(r);

            // Example: weights 6, 3 and 1 total 10; a pick of 7.5 falls to 1.5 after the first and
            // to −1.5 after the second, so the second rarity is chosen.
            double pick = rng.NextDouble() * total;
            foreach (CardRarity r in available)
            {
                pick -= s.Weight(r);
                if (pick < 0) return r;
            }
            // Reached when rounding leaves pick at or above zero after every subtraction; the last
            // rarity takes that case.
            return available[available.Count - 1];
        }

        public static List<byte> SacrificeTargets(CardSettings s, IEnumerable<byte> owned)
        {
            var targets = new List<byte>();
            foreach (byte id in owned)
            {
                CardDef d = s.Card(id);
                // Unknown ids, mythics and the bargain card itself are skipped; an id owned twice
                // is listed twice.
                if (d != null && d.Rarity != CardRarity.Mythic && d.Ability != "MountainsBargain")
                    targets.Add(id);
            }
            return targets;
        }
    }
}

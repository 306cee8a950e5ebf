/*
 * Unit tests of the rule classes in CampfireCards.Core, run with no host: CardDraw's offers and
 * eligibility, SettingsFingerprint's comparison of host and guest settings, and Cooldown timing.
 * Card ids and names come from the generated CardTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampfireCards.Core;
using CampfireCards.Generated;
using Xunit;

public class CoreRulesTests
{
    [Fact]
    public void CardDrawOffersOfferCountDistinctEnabledCards()
    {
        var s = new CardSettings { OfferCount = 4 };
        s.Enabled[0] = false;
        // Fifty seeds give fifty draws. Each must hold four distinct cards, never the disabled
        // card 0 and, as the offer is solo, no multiplayer-only card.
        for (int seed = 0; seed < 50; seed++)
        {
            var hand = CardDraw.Offer(new Random(seed), s, new List<byte>(), OfferRules.Campfire(s.OfferCount, solo: true, hasSacrificeTarget: false));
            Assert.Equal(4, hand.Count);
            Assert.Equal(4, hand.Distinct().Count());
            Assert.DoesNotContain(CardTable.Cards[0].Id, hand);
            Assert.All(hand, id => Assert.False(s.Card(id).MultiplayerOnly));
        }
    }

    [Fact]
    public void OwnedCardsComeBackOnlyWithDuplicatesAndNeverMythics()
    {
        var s = new CardSettings();
        // Offers 3 cards, not solo, with a sacrifice target, in the argument order named at the
        // earlier Campfire call.
        var rules = OfferRules.Campfire(3, false, true);
        var common = CardTable.Cards.First(c => c.Rarity == CardRarity.Common);
        var mythic = CardTable.Cards.First(c => c.Rarity == CardRarity.Mythic);
        var owned = new List<byte> { common.Id, mythic.Id };
        Assert.False(CardDraw.Eligible(common, s, owned, rules));
        s.AllowDuplicates = true;
        Assert.True(CardDraw.Eligible(common, s, owned, rules));
        // An owned common returns only once duplicates are allowed; an owned mythic stays out even
        // then.
        Assert.False(CardDraw.Eligible(mythic, s, owned, rules));
        rules.ClaimedMythics = new List<byte> { mythic.Id };
        // A mythic in ClaimedMythics is refused even with an empty owned list.
        Assert.False(CardDraw.Eligible(mythic, s, new List<byte>(), rules));
    }

    [Fact]
    public void FingerprintNamesTheSettingsAGuestDiffersIn()
    {
        var host = new CardSettings();
        var guest = new CardSettings { AllowDuplicates = true };
        guest.Enabled[2] = false;
        var mine = SettingsFingerprint.Of(guest);
        var theirs = SettingsFingerprint.Of(host);
        // A fingerprint compared with its own parts yields no differences.
        Assert.Empty(SettingsFingerprint.Differences(theirs, theirs.Rules, theirs.Weights, theirs.Cards));
        var diff = SettingsFingerprint.Differences(mine, theirs.Rules, theirs.Weights, theirs.Cards);
        Assert.Contains(diff, d => d.Contains(CardTable.Cards[2].Name));
        // The guest differs in AllowDuplicates and in card 2, so there are at least two entries.
        Assert.True(diff.Count >= 2);
        // With no parts received, the result is the single fallback message.
        Assert.Equal(new[] { "card settings (no details received)" }, SettingsFingerprint.Differences(mine, null, null, null));
    }

    [Fact]
    public void CooldownBlocksUntilItsSecondsHavePassed()
    {
        var cd = new Cooldown(300f);
        Assert.True(cd.Ready(0f));
        cd.Trigger(10f);
        Assert.False(cd.Ready(309f));
        Assert.Equal(1f, cd.Remaining(309f), 3);
        // Triggered at 10 with 300 seconds, it is ready at 310; at 309 one second remains.
        Assert.True(cd.Ready(310f));
    }
}

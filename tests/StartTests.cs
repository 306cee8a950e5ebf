/*
 * Boots a side on a config with an out-of-range offer count and a per-card section, and checks
 * what is written back, what settings load and that the deck is built.
 */
using System.IO;
using CampfireCards.Cards;
using CampfireCards.Core;
using Xunit;

public class StartTests
{
    [Fact]
    public void AwakeWritesTheConfigLoadsSettingsAndBuildsTheDeck()
    {
        // An offer count of 12 comes back as 10, so values above that are held to 10.
        string dir = Sides.ConfigDir("[Cards]\nOfferCount = 12\n\n[Card - Fine Print]\nEnabled = false\n");
        using var host = new Side("Host", dir);
        Side.Frames(2, host);
        string cfg = File.ReadAllText(Path.Combine(dir, "selremex.campfirecards.cfg"));
        foreach (var section in new[] { "[General]", "[Keys]", "[Reporting]", "[Debug]", "[Cards]" }) Assert.Contains(section, cfg);
        // The per-card section is dropped from the rewritten file, yet the card's name still
        // appears in it.
        Assert.DoesNotContain("[Card - Fine Print]", cfg);
        Assert.Contains("Fine Print", cfg);
        Assert.Equal(10, host.Run(static () => CardSettings.Current.OfferCount));
        Assert.True(host.Run(static () => Deck.Count) > 0);
    }
}

using System.IO;
using CampfireCards.Cards;
using CampfireCards.Core;
using Xunit;

public class StartTests
{
    [Fact]
    public void AwakeWritesTheConfigLoadsSettingsAndBuildsTheDeck()
    {
        string dir = Path.Combine(Path.GetTempPath(), "cc-start-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "selremex.campfirecards.cfg"), "[Cards]\nOfferCount = 12\n\n[Card - Fine Print]\nEnabled = false\n");
        Client.Boot("Host", dir);
        Client.Frames(2);
        string cfg = File.ReadAllText(Path.Combine(dir, "selremex.campfirecards.cfg"));
        foreach (var section in new[] { "[General]", "[Keys]", "[Reporting]", "[Debug]", "[Cards]" }) Assert.Contains(section, cfg);
        Assert.DoesNotContain("[Card - Fine Print]", cfg);
        Assert.Equal(10, CardSettings.Current.OfferCount);
        Assert.Contains("Fine Print", cfg);
        Assert.True(Deck.Count > 0);
    }
}

/*
 * Checks what the card UI shows, read back as text through the Screen property, and how clicks and
 * keys change it: the picker, the deck and team deck views, the wait banner, the item chooser, and
 * the sound and scale settings. Steps within a test follow a set order, so each assertion depends
 * on the call before it.
 */
using Xunit;

public class ScreenTests
{
    [Fact]
    public void ThePickerShowsTheOfferedFacesAtTheOpeningAndAtACampfireAndAClickPicks()
    {
        using var host = Sides.Boot("Host", Sides.Only("DeepLungs", "MountainGoat"));
        Sides.StartRun(host);
        string screen = (string)host.Get("Screen");
        // With two cards offered, both faces show their rarity above the name, along with a
        // random-pick countdown.
        foreach (var text in new[] { "PICK A CARD", "RARE\nCookie Addiction", "COMMON\nMini Scout Cannon", "Random pick in 59s" }) Assert.Contains(text, screen);
        host.Call("Click", "Cookie Addiction");
        // 120 frames gives the picker time to close after the click.
        Side.Frames(120, host);
        Assert.False((bool)host.Get("PickerOpen"));
        // The campfire deals a second pick; the card taken with index 0 is added after the first,
        // so Owned lists both in order of picking.
        host.Call("LightCampfire", 1);
        Side.Frames(30, host);
        Assert.True((bool)host.Get("PickerOpen"));
        Assert.Contains("PICK A CARD", (string)host.Get("Screen"));
        host.Call("Pick", 0);
        Assert.Equal("Cookie Addiction, Mini Scout Cannon", host.Get("Owned"));
    }

    [Fact]
    public void JOpensAndClosesTheDeckScreenWithTheOwnedCards()
    {
        using var host = Sides.Owning("DeepLungs");
        host.Call("Press", "J");
        Assert.Contains("YOUR DECK", (string)host.Get("Screen"));
        // The owned card's effect text is listed with a leading plus sign.
        Assert.Contains("+ Your stamina bar is 30 longer.", (string)host.Get("Screen"));
        host.Call("Press", "J");
        // A second J closes the deck screen when the host is alone.
        Assert.DoesNotContain("YOUR DECK", (string)host.Get("Screen"));
    }

    [Fact]
    public void JStepsToTheTeamDecksWhereAClickOpensATeammatesDeckAndEscGoesBack()
    {
        using var host = Sides.Boot("Host", Sides.Only("DeepLungs"));
        using var guest = Sides.Boot("Guest");
        Sides.StartRun(host, guest);
        host.Call("Pick", 0);
        guest.Call("Pick", 0);
        host.Call("Press", "J");
        // With a teammate present, the second J steps on to the team decks instead of closing.
        host.Call("Press", "J");
        string team = (string)host.Get("Screen");
        foreach (var text in new[] { "TEAM DECKS", "<b>Guest</b>", "1 card" }) Assert.Contains(text, team);
        // Clicking Hit opens the summed view of a teammate's cards.
        host.Call("Click", "Hit");
        Assert.Contains("ALL CARDS ADDED UP", (string)host.Get("Screen"));
        // Escape goes back one step, to the team decks, rather than leaving the deck screens.
        host.Call("Press", "Escape");
        Assert.Contains("TEAM DECKS", (string)host.Get("Screen"));
    }

    [Fact]
    public void TheHudBannerCountsDownWhileTeammatesPick()
    {
        using var host = Sides.Boot("Host", "[General]\nPickTimeoutSeconds = 30\n");
        using var guest = Sides.Boot("Guest");
        Sides.StartRun(host, guest);
        host.Call("Pick", 0);
        // With a 30-second timeout, the pattern accepts 20 to 29 seconds left, with two spaces
        // between the name and the count.
        Assert.Matches(@"Waiting for Guest  2\ds", (string)host.Get("Screen"));
    }

    [Fact]
    public void TheItemChooserOpensAtTheNextCampfireAndTheChosenItemSpawnsThere()
    {
        using var host = Sides.Owning("RopeBaron");
        host.Call("LightCampfire", 1);
        Side.Frames(30, host);
        Assert.Contains("CHOOSE YOUR ITEM", (string)host.Get("Screen"));
        // Clicking an item name chooses it, and five frames later that item is in the host's
        // Items.
        host.Call("Click", "Lantern_Faerie");
        Side.Frames(5, host);
        Assert.Equal("Lantern_Faerie", host.Get("Items"));
        Assert.DoesNotContain("CHOOSE YOUR ITEM", (string)host.Get("Screen"));
    }

    [Fact]
    public void TheSoundsSettingMutesTheCardsAndCanvasFitAppliesUiScaleWhileRunning()
    {
        using (var host = Sides.Boot("Host"))
        {
            Sides.StartRun(host);
            // With default settings at least one sound has played by the end of the opening.
            Assert.True(host.Run(static () => UnityEngine.Object.FindObjectOfType<UnityEngine.AudioSource>().Played.Count) > 0);
        }
        using (var host = Sides.Boot("Host", "[General]\nSounds = false\nUiScale = 1.5\n"))
        {
            Sides.StartRun(host);
            // With Sounds off, no AudioSource is found at all.
            Assert.Null(host.Run(static () => UnityEngine.Object.FindObjectOfType<UnityEngine.AudioSource>()));
            // UiScale 1.5 means the scaler's reference width is the plugin's reference width
            // divided by 1.5; for example, 1000 becomes about 666.7.
            Assert.Equal(1.5f, host.Run(static () => ReferenceOverScaled()), 3);
            // Changing the entry during the run takes effect within one frame.
            host.Run(static () => { CampfireCards.Plugin.UiScale.Value = 0.75f; });
            Side.Frames(1, host);
            Assert.Equal(0.75f, host.Run(static () => ReferenceOverScaled()), 3);
        }
    }

    /// <summary>
    /// Gives back the scale in use by comparing the plugin's reference width with the scaler's.
    /// </summary>
    static float ReferenceOverScaled() =>
        CampfireCards.Generated.UiTiming.ReferenceResolution.x / UnityEngine.Object.FindObjectOfType<UnityEngine.UI.CanvasScaler>().referenceResolution.x;
}

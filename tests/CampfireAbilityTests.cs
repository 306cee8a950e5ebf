/*
 * Tests cards that act when taken, at a campfire or at biome start. Most tests get a host owning
 * one card; LitCampfire also lights campfire 1 and runs 30 frames so the fire's effects have
 * happened. The deal tests boot a host limited by Sides.Only to a few cards, start a run and click
 * a card by its display name. They then read Owned, the Items at the fire or the hand size from
 * PickSession.Turns.
 */
using Xunit;

/// <summary>The cards that act when they are taken, at a campfire or when a biome starts.</summary>
public class CampfireAbilityTests
{
    /// <summary>
    /// Returns the host undisposed; the caller owns it and disposes it with using.
    /// </summary>
    static Side LitCampfire(string key)
    {
        var host = Sides.Owning(key);
        host.Call("LightCampfire", 1);
        Side.Frames(30, host);
        return host;
    }

    [Fact]
    public void CampfirePlusPlusClearsHungerAtEachNewCampfire()
    {
        using var host = Sides.Owning("HalfTank");
        host.Call("SetStatus", "Hunger", 0.5f);
        host.Call("LightCampfire", 1);
        // Two frames after the fire, the 0.5 Hunger must be gone.
        Side.Frames(2, host);
        Assert.Equal(0f, (float)host.Call("Status", "Hunger"));
    }

    [Fact]
    public void CarePackageSpawnsABandageAndAnItemAtTheFire()
    {
        using var host = LitCampfire("SupplyScout");
        var items = (string)host.Get("Items");
        // Only the first item is checked by name; the second is checked only by the comma that
        // follows Bandages.
        Assert.StartsWith("Bandages, ", items);
    }

    [Fact]
    public void BookOfBrokenBonesSpawnsTheBookOnceAtTheNextFire()
    {
        using var host = LitCampfire("CurseBargain");
        Assert.Equal("BookOfBones", host.Get("Items"));
        host.Call("LightCampfire", 2);
        Side.Frames(30, host);
        // A second fire leaves Items as they were, so the book spawns once.
        Assert.Equal("BookOfBones", host.Get("Items"));
    }

    [Fact]
    public void CrownOfBadDecisionsGivesExtraStaminaForCurseUntilItsBudgetIsSpent()
    {
        using var host = Sides.Owning("CursedCrown");
        Assert.Equal(1f, (float)host.Get("ExtraStamina"), 3);
        Assert.True((float)host.Call("Status", "Curse") > 0f);
        // Six fires, two frames apart, spend the curse budget; Curse ends at 0.05 and the Screen
        // reports it.
        for (int fire = 1; fire <= 6; fire++) { host.Call("LightCampfire", fire); Side.Frames(2, host); }
        Assert.Equal(0.05f, (float)host.Call("Status", "Curse"), 3);
        Assert.Contains("Curse budget spent", (string)host.Get("Screen"));
    }

    [Fact]
    public void PandorasHotPocketRollsOnceABiomeForExtraStaminaOrInjury()
    {
        using var host = Sides.Owning("LoadedDice");
        float extra = (float)host.Get("ExtraStamina"), injury = (float)host.Call("Status", "Injury");
        // The exclusive or requires exactly one of extra stamina or injury to be positive.
        Assert.True(extra > 0f ^ injury > 0f);
        Side.Frames(60, host);
        // Sixty frames later in the same biome both values are unchanged, so there was no second
        // roll.
        Assert.Equal(extra, (float)host.Get("ExtraStamina"));
        Assert.Equal(injury, (float)host.Call("Status", "Injury"));
    }

    [Fact]
    public void ClownLuggageDealsTwoBonusCardsAndScoutsDishonorShrinksOnlyTheNextOffer()
    {
        using var deal = Sides.Boot("Host", Sides.Only("DoubleDeal", "DeepLungs", "MountainGoat"));
        Sides.StartRun(deal);
        deal.Call("Click", "Clown Luggage Special");
        Side.Frames(120, deal);
        // The pool holds only this card and two others, so the two bonus cards make three owned.
        Assert.Equal(3, ((string)deal.Get("Owned")).Split(", ").Length);
        // Disposed here so the first host is gone before the second boot.
        deal.Dispose();

        using var down = Sides.Boot("Host", Sides.Only("DoubleDown", "DeepLungs", "MountainGoat", "FastFingers", "Featherfall", "LedgeDancer", "SecondWind", "BloodBattery"));
        Sides.StartRun(down);
        down.Call("Click", "Scout's Dishonor");
        Side.Frames(120, down);
        Assert.Equal(3, ((string)down.Get("Owned")).Split(", ").Length);
        down.Call("LightCampfire", 1);
        Side.Frames(30, down);
        // At fire 1 the hand is shrunk to 2 cards.
        Assert.Equal(2, down.Run(static () => CampfireCards.Cards.PickSession.Turns.HandOf(1).Length));
        down.Call("Pick", 0);
        Side.Frames(120, down);
        down.Call("LightCampfire", 2);
        Side.Frames(30, down);
        // At the next fire the hand is back to 4, so the shrink hit only one offer.
        Assert.Equal(4, down.Run(static () => CampfireCards.Cards.PickSession.Turns.HandOf(1).Length));
    }

    [Fact]
    public void FinePrintTakesTheCardYouGiveUpForMaximumStaminaAndCurse()
    {
        using var host = Sides.Boot("Host", Sides.Only("DeepLungs", "MountainsBargain"));
        Sides.StartRun(host);
        // Cookie Addiction is taken first; the pick at fire 1 then puts it on the Screen to give
        // up.
        host.Call("Click", "Cookie Addiction");
        Side.Frames(120, host);
        host.Call("LightCampfire", 1);
        Side.Frames(30, host);
        host.Call("Pick", 0);
        Assert.Contains("Cookie Addiction", (string)host.Get("Screen"));
        host.Call("Click", "Cookie Addiction");
        Side.Frames(120, host);
        // Giving it up leaves Fine Print as the only owned card.
        Assert.Equal("Fine Print", host.Get("Owned"));
        float curse = (float)host.Call("Status", "Curse");
        Assert.True(curse > 0f);
        // Max stamina should be 1.35 minus the curse; for example, a curse of 0.1 gives 1.25.
        Assert.Equal(1.35f - curse, host.Run(static () => Character.localCharacter.GetMaxStamina()), 3);
    }

    [Fact]
    public void BingBongsBaggageKeepsTheThirdPocketShut()
    {
        using var host = Sides.Owning("PackRat");
        Assert.True(host.Run(static () =>
        {
            var player = Character.localCharacter.player;
            ItemDatabase.TryGetItem("RopeSpool", out var rope);
            // Three rope spools are added; the third pocket, slot 2, must stay empty while slot 1
            // fills.
            for (int i = 0; i < 3; i++) player.AddItem(rope.itemID, null, out _);
            return player.itemSlots[2].IsEmpty() && !player.itemSlots[1].IsEmpty();
        }));
    }
}

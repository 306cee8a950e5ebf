/*
 * Each test owns one food card, eats through Eat with an item name, an amount and a cooked flag,
 * then reads statuses or the return of Client.Eat.
 */
using Xunit;

/// <summary>The cards that act when the character eats.</summary>
public class FoodAbilityTests
{
    static float Status(Side side, string type) => (float)side.Call("Status", type);

    [Fact]
    public void CookedMakesCookedFoodFillMoreAndRawCookableFoodPoison()
    {
        using var host = Sides.Owning("CampChef");
        host.Call("SetStatus", "Hunger", 0.5f);
        host.Call("Eat", "Apple", 0.25f, true);
        // Eating a cooked 0.25 from 0.5 Hunger leaves 0.1, so 0.4 is removed.
        Assert.Equal(0.1f, Status(host, "Hunger"), 3);
        Assert.Equal(0f, Status(host, "Poison"));
        host.Call("Eat", "Apple", 0.1f, false);
        // Eating raw adds 0.05 Poison.
        Assert.Equal(0.05f, Status(host, "Poison"), 3);
    }

    [Fact]
    public void MedicinalMunchiesHealsWhenEatingAtTwentyInjuryOrMore()
    {
        using var host = Sides.Owning("HungryHands");
        host.Call("SetStatus", "Injury", 0.15f);
        host.Call("Eat", "Apple", 0.1f, false);
        // At 0.15 Injury, eating heals nothing.
        Assert.Equal(0.15f, Status(host, "Injury"), 3);
        host.Call("SetStatus", "Injury", 0.2f);
        host.Call("Eat", "Apple", 0.1f, false);
        // At 0.2 Injury, Injury drops to 0.125, a heal of 0.075.
        Assert.Equal(0.125f, Status(host, "Injury"), 3);
    }

    [Fact]
    public void CookItKeepItKeepsTheFirstCookedFoodOfEachBiomeInHand()
    {
        using var host = Sides.Owning("LuckyLunch");
        // Only the first cooked food of the biome returns non-null; raw food and the second cooked
        // food do not.
        Assert.True(host.Run(static () => Client.Eat("Apple", 0.1f, false) == null));
        Assert.False(host.Run(static () => Client.Eat("Apple", 0.1f, true) == null));
        Assert.True(host.Run(static () => Client.Eat("Apple", 0.1f, true) == null));
    }

    [Fact]
    public void MiniTenacityCleansesSomeOfTheWorstOtherStatusWhenEating()
    {
        using var host = Sides.Owning("CleansingRitual");
        host.Call("SetStatus", "Poison", 0.3f);
        host.Call("Eat", "Apple", 0.1f, false);
        float poison = Status(host, "Poison");
        // The range allows 0.025 to 0.125 of Poison cleansed, with a margin of 0.0001 at each end.
        Assert.InRange(poison, 0.3f - 0.1251f, 0.3f - 0.0249f);
    }
}

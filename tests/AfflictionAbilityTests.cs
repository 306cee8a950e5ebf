/*
 * Each test owns one card, gives the character falls through Fall, statuses through AddStatus or
 * SetStatus, or time through Side.Frames, and checks the status values the card should produce.
 * Frame counts are written as 60 times a number of seconds.
 */
using Xunit;

/// <summary>The cards that change what falls, gas and time do to the character.</summary>
public class AfflictionAbilityTests
{
    static float Injury(Side side) => (float)side.Call("Status", "Injury");

    [Fact]
    public void FartberryFitnessIgnoresGasTicksAndPaysMoreForBigPoisonHits()
    {
        using var host = Sides.Owning("ToxicAdaptation");
        // A 0.01 tick is dropped entirely, so Poison stays at 0.
        host.Run(static () => { Character.localCharacter.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Poison, 0.01f); });
        Assert.Equal(0f, (float)host.Call("Status", "Poison"));
        // A 0.25 hit is expected to land as 0.3.
        host.Run(static () => { Character.localCharacter.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Poison, 0.25f); });
        Assert.Equal(0.3f, (float)host.Call("Status", "Poison"), 3);
    }

    [Fact]
    public void GadgetGwenSoftensFallsMoreForEachBandageCarried()
    {
        using var host = Sides.Owning("EfficientMedic");
        // With no bandage, a 22.5 fall gives 0.2 Injury.
        host.Call("Fall", 22.5f);
        Assert.Equal(0.2f, Injury(host), 3);
        host.Run(static () =>
        {
            ItemDatabase.TryGetItem("Bandages", out var bandage);
            Character.localCharacter.player.itemSlots[0].SetItem(bandage, null);
        });
        // With one bandage in an item slot, the same fall adds only 0.15, for 0.35.
        host.Call("Fall", 22.5f);
        Assert.Equal(0.35f, Injury(host), 3);
        // This bandage sits in the backpack's own slots, so bandages inside the backpack count
        // too. The third fall adds 0.1, for 0.45.
        host.Run(static () =>
        {
            ItemDatabase.TryGetItem("Bandages", out var bandage);
            var pack = new BackpackData();
            pack.itemSlots[0].SetItem(bandage, null);
            var bag = new ItemInstanceData();
            bag.data[DataEntryKey.BackpackData] = pack;
            Character.localCharacter.player.backpackSlot.SetItem(ItemDatabase.Add("Backpack"), bag);
        });
        host.Call("Fall", 22.5f);
        Assert.Equal(0.45f, Injury(host), 3);
    }

    [Fact]
    public void PitonPaymentPlanLandsAQuarterNowAndMostOfTheRestTwentySecondsLater()
    {
        using var host = Sides.Owning("DelayedConsequences");
        host.Call("Fall", 35f);
        // Only 0.125 lands at once, a quarter of 0.5.
        Assert.Equal(0.125f, Injury(host), 3);
        Side.Frames(60 * 19, host);
        Assert.Equal(0.125f, Injury(host), 3);
        Side.Frames(70, host);
        // Nineteen seconds on, Injury is unchanged; 70 more frames cross twenty seconds and it
        // reaches 0.425, so 0.3 of the remaining 0.375 arrives late.
        Assert.Equal(0.425f, Injury(host), 3);
    }

    [Fact]
    public void BingBongParachuteCancelsOneFatalFallOrKillPlaneAndReturnsToSafeGround()
    {
        using var host = Sides.Owning("PhoenixClause");
        Side.Frames(150, host);
        host.Run(static () => { Character.localCharacter.transform.position = new UnityEngine.Vector3(0f, -30f, 0f); });
        host.Call("SetStatus", "Injury", 0.5f);
        host.Call("Fall", 50f);
        // With Injury set to 0.5, the fall of 50 is cancelled, so Injury stays 0.5 and the
        // character is lifted from y -30 to above -1.
        Assert.Equal(0.5f, Injury(host), 3);
        Assert.True(host.Run(static () => Character.localCharacter.transform.position.y) > -1f);
        host.Run(static () =>
        {
            var me = Character.localCharacter;
            // OnCollisionStay is called on a new kill plane with a collision for the character;
            // afterwards the character must not be dead.
            Client.Rpc(new UnityEngine.GameObject("KillPlane").AddComponent<Peak.KillPlane>(), "OnCollisionStay",
                new UnityEngine.Collision { gameObject = me.gameObject, collider = me.gameObject.AddComponent<UnityEngine.Collider>() });
        });
        Assert.False(host.Run(static () => Character.localCharacter.data.dead));
        Side.Frames(300, host);
        // Three hundred frames later a fall of 50 lands in full and takes Injury to 1.
        host.Call("Fall", 50f);
        Assert.Equal(1f, Injury(host), 3);
    }

    [Fact]
    public void BingBoingGrantsARandomPowerEveryFiveMinutesAlive()
    {
        using var host = Sides.Owning("BonePlating");
        // After 295 seconds alive there is no affliction yet.
        Side.Frames(60 * 295, host);
        Assert.Equal(0, host.Run(static () => Character.localCharacter.refs.afflictions.afflictionList.Count));
        // Six more seconds, 301 in all, cross five minutes and add exactly one affliction; the
        // Screen names one of three powers with a countdown.
        Side.Frames(60 * 6, host);
        Assert.Equal(1, host.Run(static () => Character.localCharacter.refs.afflictions.afflictionList.Count));
        Assert.Matches(@"Bing Boing: (Infinite Stamina|Invincibility|Low Gravity) active \(0:\d\d\)", (string)host.Get("Screen"));
    }
}

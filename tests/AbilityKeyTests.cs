/*
 * Each test boots a host that owns one keyed card. It fires the card through Press, through Pad or
 * by holding a key on the keyboard device, then reads stamina, a status or the Screen text. Pad
 * calls use a control path: either the card's default binding or one set in a Keys section passed
 * as config text. A binding of none leaves the pad button inert.
 */
using CampfireCards.Abilities;
using Xunit;
using static CharacterAfflictions.STATUSTYPE;

/// <summary>The cards with keys, each fired from its key or its pad twin on the running plug-in.</summary>
public class AbilityKeyTests
{
    /// <summary>
    /// The host hands back the status as a boxed float, so the cast unboxes it; the type goes
    /// across as its enum name.
    /// </summary>
    static float Status(Side side, CharacterAfflictions.STATUSTYPE type) => (float)side.Call("Status", type.ToString());

    [Fact]
    public void BugleOnBOrItsAutoPadButtonGivesExtraStaminaForInjuryOncePerBiome()
    {
        using var host = Sides.Owning("BloodBattery");
        host.Call("Press", "B");
        // One press grants 1 extra stamina and 0.15 Injury as its price.
        Assert.Equal(1f, (float)host.Get("ExtraStamina"), 3);
        Assert.Equal(0.15f, Status(host, Injury), 3);
        // The pad twin in the same biome is spent with the key, so Injury stays at 0.15.
        host.Call("Pad", "dpad/down");
        Assert.Equal(0.15f, Status(host, Injury), 3);
        // Lighting campfire 1 and running 30 frames starts a new biome and frees the use again, so
        // the pad press adds another 0.15 for a total of 0.3.
        host.Call("LightCampfire", 1);
        host.Call("Frames", 30);
        host.Call("Pad", "dpad/down");
        Assert.Equal(0.3f, Status(host, Injury), 3);
    }

    [Fact]
    public void NicOfTimeOnVOrItsSetPadButtonRestoresStaminaThenWaitsOutItsCooldown()
    {
        // The Keys section moves this card's pad binding to buttonNorth.
        using var host = Sides.Owning("SecondWind", "[Keys]\nSecondWindGamepad = <Gamepad>/buttonNorth\n");
        host.Run(static () => { Character.localCharacter.data.currentStamina = 0.2f; });
        host.Call("Pad", "buttonNorth");
        // Stamina goes from 0.2 to 0.5, so the card restores 0.3.
        Assert.Equal(0.5f, host.Run(static () => Character.localCharacter.data.currentStamina), 3);
        // V right after the pad use falls inside the cooldown: stamina stays 0.5 and the Screen
        // shows the full five minutes left.
        host.Call("Press", "V");
        Assert.Equal(0.5f, host.Run(static () => Character.localCharacter.data.currentStamina), 3);
        Assert.Contains("Nic of Time: cooldown 5:00", (string)host.Get("Screen"));
    }

    [Fact]
    public void CureAllOnKRemovesTheWorstPoisonAboveItsThresholdAndItsPadCanBeTurnedOff()
    {
        using var host = Sides.Owning("EmergencyPurge", "[Keys]\nEmergencyPurgeGamepad = none\n");
        host.Call("Press", "K");
        // With no status at 25 or more, the key only shows the threshold message.
        Assert.Contains("needs 25+ Poison, Spores or Drowsy", (string)host.Get("Screen"));
        host.Run(static () => CardStatus.Add(Character.localCharacter, Poison, 0.4f));
        // The pad binding is none, so dpad/right does nothing and Poison stays 0.4.
        host.Call("Pad", "dpad/right");
        Assert.Equal(0.4f, Status(host, Poison), 3);
        host.Call("Press", "K");
        // The key takes 0.25 off the 0.4 Poison, leaving 0.15.
        Assert.Equal(0.15f, Status(host, Poison), 3);
    }

    [Fact]
    public void CheckpointFlagOnNPlacesAnAnchorThatRevivesThePlayerThere()
    {
        using var host = Sides.Owning("SafetyNet");
        host.Call("Press", "N");
        // The anchor is placed where the character stands at the press; the character then moves
        // to z 80 before passing out, so a z of 0 after 120 frames shows it was revived back at
        // the anchor.
        host.Run(static () => { Character.localCharacter.transform.position = new UnityEngine.Vector3(0f, -50f, 80f); });
        host.Run(static () => Client.Rpc(Character.localCharacter, "RPCA_PassOut"));
        host.Call("Frames", 120);
        Assert.False(host.Run(static () => Character.localCharacter.data.passedOut));
        Assert.Equal(0f, host.Run(static () => Character.localCharacter.transform.position.z), 1);
    }

    [Fact]
    public void TsaMarksFoodLuggageAndItemsNearbyWhileTheirKeysAreHeld()
    {
        using var host = Sides.Owning("ScavengersInstinct");
        host.Run(static () => { Client.Drop("Bandages", 3f); });
        // The key is pressed on the keyboard device rather than through Press, so it stays held
        // across the following frames.
        host.Run(static () => { UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.I].Press(); });
        host.Call("Frames", 3);
        Assert.Contains("Bandages  3m", (string)host.Get("Screen"));
        host.Run(static () => { UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.I].Release(); });
        // Two frames after release, the Bandages mark is gone from the Screen.
        host.Call("Frames", 2);
        Assert.DoesNotContain("Bandages", (string)host.Get("Screen"));
    }
}

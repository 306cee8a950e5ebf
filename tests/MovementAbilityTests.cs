/*
 * Tests cards that react to the local character's movement state. Each test owns one card through
 * Sides.Owning and sets climbing, sprinting or crouching fields on Character.localCharacter inside
 * side.Run. It then advances frames with Side.Frames and reads stamina, a condition flag or the
 * extra jump count back. The frame counts line up with the times in the test names at 60 frames a
 * second, so a two-second threshold is crossed by 60 then 70 frames. Climb must run before frames
 * advance, because every stamina check here is measured against the 0.5 it sets.
 */
using CampfireCards.Cards;
using CampfireCards.Generated;
using Xunit;

/// <summary>The cards that act on climbing, sprinting, crouching and jumping, each from the character's own state.</summary>
public class MovementAbilityTests
{
    /// <summary>
    /// Reads stamina through Run, so the value comes from that side's character rather than from
    /// the test.
    /// </summary>
    static float Stamina(Side side) => side.Run(static () => Character.localCharacter.data.currentStamina);

    /// <summary>
    /// This is the common start state: half a bar while climbing, so any regen or cost shows as a
    /// difference from 0.5.
    /// </summary>
    static void Climb(Side side) => side.Run(static () =>
    {
        var me = Character.localCharacter;
        me.data.currentStamina = 0.5f;
        me.data.isClimbing = true;
    });

    [Fact]
    public void PitonlessPitStopRegeneratesAndHooooolllldRefundsWhileHangingStill()
    {
        using (var host = Sides.Owning("OverhangArtist"))
        {
            Climb(host);
            Side.Frames(60, host);
            // One second hanging still adds 0.075, taking 0.5 to 0.575.
            Assert.Equal(0.5f + 0.075f, Stamina(host), 3);
        }
        using (var host = Sides.Owning("QuickRecovery"))
        {
            Climb(host);
            Side.Frames(60, host);
            // Hanging still with QuickRecovery leaves stamina at exactly 0.5, because the card
            // gives back what the hold cost.
            Assert.Equal(0.5f, Stamina(host), 3);
            // Pushing the stick up makes the climber move, so the refund stops and one second of
            // climbing costs 0.05, leaving 0.45.
            host.Run(static () => { Character.localCharacter.input.movementInput = new UnityEngine.Vector2(0f, 1f); });
            Side.Frames(60, host);
            Assert.Equal(0.45f, Stamina(host), 3);
        }
    }

    [Fact]
    public void EnduranceBadgeCutsClimbingCostAfterTwoSecondsOfClimbing()
    {
        using var host = Sides.Owning("PulseClimber");
        Climb(host);
        Side.Frames(60, host);
        // This is the cost of one second of climbing before the badge starts, used as the baseline
        // below.
        float normal = 0.5f - Stamina(host);
        // Seventy more frames makes 130 in all, past two seconds, so pulseActive should now be
        // set.
        Side.Frames(70, host);
        Assert.True(host.Run(static () => LocalCards.Flag(Condition.pulseActive)));
        float before = Stamina(host);
        Side.Frames(60, host);
        // The same 60 frames now cost 60% of the baseline; for example, a baseline of 0.05 means a
        // drop of 0.03.
        Assert.Equal(normal * 0.6f, before - Stamina(host), 3);
    }

    [Fact]
    public void BigLollipopCrashBoostsAfterTwoSecondsOfSprintingUntilTheStop()
    {
        using var host = Sides.Owning("MomentumFiend");
        host.Run(static () =>
        {
            Character.localCharacter.data.isSprinting = true;
            Character.localCharacter.input.movementInput = new UnityEngine.Vector2(0f, 1f);
        });
        // One second of sprinting is not enough to set the momentum flag.
        Side.Frames(60, host);
        Assert.False(host.Run(static () => LocalCards.Flag(Condition.momentumActive)));
        // This reaches 130 frames, past the two-second mark, so the boost is announced on screen.
        Side.Frames(70, host);
        Assert.Contains("Big Lollipop Crash: sprint boost active", (string)host.Get("Screen"));
        host.Run(static () => { Character.localCharacter.data.isSprinting = false; });
        // Half a second after sprinting stops, the flag must be cleared again.
        Side.Frames(30, host);
        Assert.False(host.Run(static () => LocalCards.Flag(Condition.momentumActive)));
    }

    [Fact]
    public void MeditationGivesAFullExtraBarAfterThreeSecondsCrouchedStillOnceABiome()
    {
        using var host = Sides.Owning("QuietBreathing");
        host.Run(static () => { Character.localCharacter.data.isCrouching = true; });
        // 170 frames is just under three seconds crouched, so no extra stamina has been given yet.
        Side.Frames(170, host);
        Assert.Equal(0f, (float)host.Get("ExtraStamina"));
        // Twenty more frames makes 190, past three seconds, and a full extra bar of 1 appears.
        Side.Frames(20, host);
        Assert.Equal(1f, (float)host.Get("ExtraStamina"));
        // With the bar emptied and no new biome reached, another 200 still frames must give
        // nothing, since the reward is once a biome.
        host.Run(static () => { Character.localCharacter.data.extraStamina = 0f; });
        Side.Frames(200, host);
        Assert.Equal(0f, (float)host.Get("ExtraStamina"));
    }

    [Fact]
    public void BingDoubleBoingGrantsADoubleJumpThatComesBackAfterItsCooldown()
    {
        using var host = Sides.Owning("SecondSpring");
        // Owning the card gives one extra jump straight away.
        Assert.Equal(1, host.Run(static () => Character.localCharacter.data.extraJumps));
        host.Run(static () =>
        {
            // The jump is spent by hand and the jump event is raised, which starts the cooldown.
            Character.localCharacter.data.extraJumps = 0;
            GlobalEvents.TriggerCharacterJumped(Character.localCharacter, true);
        });
        // After 14 seconds the cooldown is still running.
        Side.Frames(60 * 14, host);
        Assert.Equal(0, host.Run(static () => Character.localCharacter.data.extraJumps));
        // Seventy more frames, about 15.2 seconds in all, and the jump is back.
        Side.Frames(70, host);
        Assert.Equal(1, host.Run(static () => Character.localCharacter.data.extraJumps));
    }
}

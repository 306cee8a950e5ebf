/*
 * Checks cards whose effects pass between teammates. Team boots a host and a guest, gives the host
 * the named card at the opening pick and lets 10 frames pass so both sides are up to date; the
 * callers dispose both sides themselves. Player 1 is the host and player 2 the guest.
 */
using Xunit;

/// <summary>The cards that act between teammates, each with a host holding the card and a guest beside them.</summary>
public class TeamAbilityTests
{
    static (Side host, Side guest) Team(string hostCard)
    {
        var host = Sides.Boot("Host", Sides.Only(hostCard));
        var guest = Sides.Boot("Guest");
        Sides.StartRun(host, guest);
        host.Call("Pick", 0);
        Side.Frames(10, host, guest);
        return (host, guest);
    }

    [Fact]
    public void TakeOneForTheTroopHalvesATeammatesInjuryAndTheHolderTakesAShare()
    {
        var (host, guest) = Team("SharedBurden");
        using (host) using (guest)
        {
            // The first fall leaves the guest at 0.125 injury and the holder untouched.
            guest.Call("Fall", 22.5f);
            Side.Frames(5, host, guest);
            Assert.Equal(0.125f, (float)guest.Call("Status", "Injury"), 3);
            Assert.Equal(0f, (float)host.Call("Status", "Injury"));
            guest.Call("Fall", 22.5f);
            Side.Frames(5, host, guest);
            // A second fall of the same height gives the holder 0.025, which is a fifth of the
            // guest's 0.125.
            Assert.Equal(0.025f, (float)host.Call("Status", "Injury"), 3);
        }
    }

    [Fact]
    public void OttoMaticClutchRewardsTheHolderAndTheTeammateTheyFedOrRaisedAtAStatue()
    {
        var (host, guest) = Team("HerosArrival");
        using (host) using (guest)
        {
            // Being fed by player 1 gives both the guest and the holder a full extra bar.
            guest.Call("FedBy", 1);
            Side.Frames(5, host, guest);
            Assert.Equal(1f, (float)host.Get("ExtraStamina"), 3);
            Assert.Equal(1f, (float)guest.Get("ExtraStamina"), 3);

            // The host's bar is emptied first so that the statue reward can be seen on its own.
            host.Run(static () => { Character.localCharacter.data.extraStamina = 0f; });
            host.Call("LightCampfire", 1);
            Side.Frames(10, host, guest);
            host.Run(static () =>
            {
                // Marking player 2 dead on the host makes the statue cast count as raising a
                // teammate.
                Client.Other(2).data.dead = true;
                Client.Rpc(new UnityEngine.GameObject("Statue").AddComponent<RespawnChest>(), "Interact_CastFinished", Character.localCharacter);
            });
            Assert.Equal(1f, (float)host.Get("ExtraStamina"), 3);
        }
    }

    [Fact]
    public void TheEternalCampfireBringsADeadTeammateBackBesideTheHolder()
    {
        var (host, guest) = Team("EternalCampfire");
        using (host) using (guest)
        {
            // The guest is put at x = 5, so its return to about 0 shows it came back beside the
            // holder.
            guest.Run(static () => { Character.localCharacter.transform.position = new UnityEngine.Vector3(5f, 0f, 0f); });
            guest.Run(static () => { Client.Rpc(Character.localCharacter, "RPCA_Die", Character.localCharacter.transform.position); });
            Side.Frames(60, host, guest);
            Assert.True(guest.Run(static () => Character.localCharacter.data.dead));
            // The guest is still dead after one second and alive again after the second.
            Side.Frames(60, host, guest);
            Assert.False(guest.Run(static () => Character.localCharacter.data.dead));
            Assert.Equal(0f, guest.Run(static () => Character.localCharacter.transform.position.x), 1);
        }
    }

    [Fact]
    public void YoureAlrightCostsStaminaOncePerReachForATeammate()
    {
        var (host, guest) = Team("LongArm");
        using (host) using (guest)
        {
            host.Run(static () =>
            {
                var mate = Client.Other(2);
                mate.transform.position = new UnityEngine.Vector3(0f, 0f, 3f);
                mate.data.isClimbing = true;
                // Reach is called twice on a climbing mate 3 units ahead, and the test expects
                // stamina to end at 0.95.
                Character.localCharacter.refs.grabbing.Reach();
                Character.localCharacter.refs.grabbing.Reach();
            });
            Assert.Equal(0.95f, host.Run(static () => Character.localCharacter.data.currentStamina), 3);
        }
    }
}

/*
 * Checks the cases where the host refuses player input: a pick outside the guest's hand, an event
 * body it cannot read, and two abilities bound to one key. Each test sees the refusal through
 * something that stays unchanged (ownership, the open picker, stamina), plus a message on screen
 * where there is one.
 */
using CampfireCards.Cards;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Xunit;

/// <summary>The rules the jobs rest on where they refuse: a pick outside one's hand, unreadable data, a shared key.</summary>
public class RuleTests
{
    [Fact]
    public void TheHostRefusesAPickOfACardOutsideThePlayersHand()
    {
        using var host = Sides.Boot("Host", Sides.Only("DeepLungs"));
        using var guest = Sides.Boot("Guest");
        Sides.StartRun(host, guest);
        // Card 2 is not in the guest's hand, so five frames later the host still records nothing
        // for player 2.
        guest.Run(static () => { PickSession.LocalPick(2); });
        Side.Frames(5, host, guest);
        Assert.Equal("", host.Call("OwnedBy", 2));
        // Card 9 is the one that was dealt, so the host accepts it and shows it as Cookie
        // Addiction.
        guest.Run(static () => { PickSession.LocalPick(9); });
        Side.Frames(5, host, guest);
        Assert.Equal("Cookie Addiction", host.Call("OwnedBy", 2));
    }

    [Fact]
    public void UnreadableDataFromAPlayerIsIgnoredWithOneWarning()
    {
        using var host = Sides.Boot("Host");
        using var guest = Sides.Boot("Guest");
        Sides.StartRun(host, guest);
        // The one-byte body is sent twice from the same guest; neither send may count as a pick,
        // so the picker must still be open.
        for (int i = 0; i < 2; i++)
            guest.Run(static () => PhotonNetwork.RaiseEvent(CampfireCards.Net.NetCodes.PickMade, new byte[] { 1 },
                new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient }, SendOptions.SendReliable));
        Side.Frames(2, host, guest);
        Assert.Contains("Can't read Campfire Cards data from Guest", (string)host.Get("Screen"));
        Assert.True((bool)host.Get("PickerOpen"));
    }

    [Fact]
    public void TwoAbilitiesOnOneKeyFireNeither()
    {
        // SecondWind is bound to B so that it collides with BloodBattery, as the message below
        // shows.
        using var host = Sides.Boot("Host", Sides.Only("BloodBattery", "SecondWind") + "[Keys]\nSecondWind = B\n");
        Sides.StartRun(host);
        host.Call("Pick", 0);
        // The first pick takes one card and the campfire deals the second, so both abilities are
        // owned before B is pressed.
        host.Call("LightCampfire", 1);
        Side.Frames(30, host);
        host.Call("Pick", 0);
        // Stamina is set to 0.2, so a firing of either ability would change it or the extra bar.
        host.Run(static () => { Character.localCharacter.data.currentStamina = 0.2f; });
        host.Call("Press", "B");
        Assert.Contains("These abilities share a key", (string)host.Get("Screen"));
        Assert.Equal(0f, (float)host.Get("ExtraStamina"));
        Assert.Equal(0.2f, host.Run(static () => Character.localCharacter.data.currentStamina), 3);
    }
}

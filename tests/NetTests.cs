/*
 * Checks what the host shares with guests: card rules from the host's config, the simultaneous and
 * turn-based pick modes, and the host log. Each test boots separate sides with their own INI-style
 * config text and starts the run on all of them. It then advances frames on every side together,
 * so messages reach the other side before anything is asserted.
 */
using System;
using System.IO;
using CampfireCards.Core;
using CampfireCards.Net;
using Xunit;

public class NetTests
{
    [Fact]
    public void GuestsAdoptTheHostsDuplicateAndDrawbackRules()
    {
        // The guest boots with no config of its own, so the values it reports below can only have
        // come from the host.
        using var host = Sides.Boot("Host", "[Cards]\nAllowDuplicates = true\nDrawbacks = false\n");
        using var guest = Sides.Boot("Guest");
        Sides.StartRun(host, guest);
        Assert.True(guest.Run(static () => CardSettings.Current.AllowDuplicates));
        Assert.False(guest.Run(static () => CardSettings.Current.DrawbacksEnabled));
    }

    [Fact]
    public void SimultaneousPickDealsEveryoneAndTheTimeoutPicksForWhoeverDidNot()
    {
        // A five-second timeout is the 300 frames the test advances later.
        using var host = Sides.Boot("Host", "[General]\nPickTimeoutSeconds = 5\n");
        using var guest = Sides.Boot("Guest");
        Sides.StartRun(host, guest);
        Assert.True((bool)host.Get("PickerOpen"));
        Assert.True((bool)guest.Get("PickerOpen"));
        host.Call("Pick", 0);
        // An empty string means the guest owns nothing yet, so the host's pick neither waits on
        // the guest nor picks for it.
        Assert.Equal("", guest.Get("Owned"));
        // Once past the timeout, the guest gets a card without picking.
        Side.Frames(300, host, guest);
        string hostCard = (string)host.Get("Owned"), guestCard = (string)guest.Get("Owned");
        Assert.NotEqual("", guestCard);
        // Players are numbered 1 for the host and 2 for the guest, and each side sees the card the
        // other holds.
        Assert.Equal(guestCard, host.Call("OwnedBy", 2));
        Assert.Equal(hostCard, guest.Call("OwnedBy", 1));
    }

    [Fact]
    public void TurnsModeShowsTheHandToOnePlayerAtATime()
    {
        using var host = Sides.Boot("Host", "[General]\nPickMode = Turns\n");
        using var guest = Sides.Boot("Guest");
        Sides.StartRun(host, guest);
        Assert.True((bool)host.Get("PickerOpen"));
        // In Turns mode only the player whose turn it is sees the picker.
        Assert.False((bool)guest.Get("PickerOpen"));
        host.Call("Pick", 0);
        Side.Frames(30, host, guest);
        Assert.True((bool)guest.Get("PickerOpen"));
        guest.Call("Pick", 0);
        Side.Frames(30, host, guest);
        Assert.NotEqual("", host.Call("OwnedBy", 2));
        Assert.NotEqual("", guest.Get("Owned"));
    }

    [Fact]
    public void HostLogRecordsTheHostedLobby()
    {
        // XDG_DATA_HOME is pointed at a fresh empty temp folder before the side boots; the log
        // path is then asked of HostLog rather than built here.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Sides.ConfigDir(""));
        using var host = Sides.Boot("Host");
        // The lobby id is an unsigned long, hence the UL suffix.
        host.Call("HostLobby", 4242UL);
        Assert.Contains("Hosting at 4242", File.ReadAllText(host.Run(static () => HostLog.LogPath)));
    }
}

/*
 * Checks the run file the host writes into its config folder and the F8 restore. The first test
 * plays two sessions on the same folders: the first saves who took what, and the second offers a
 * different card, then F8 brings back the saved cards on top of the new pick. The second test
 * plants an unreadable run file and expects restore to give up.
 */
using System.IO;
using Xunit;

public class RunMemoryTests
{
    [Fact]
    public void TheRunIsSavedAndTheHostsF8GivesEveryoneTheirCardsBackAfterARestart()
    {
        // Both folders are kept for the second session, because restore reads what the first
        // session left there.
        string hostDir = Sides.ConfigDir(Sides.Only("DeepLungs")), guestDir = Sides.ConfigDir("");
        using (var host = new Side("Host", hostDir))
        using (var guest = new Side("Guest", guestDir))
        {
            Sides.StartRun(host, guest);
            host.Call("Pick", 0);
            guest.Call("Pick", 0);
            Side.Frames(10, host, guest);
        }
        // The file is read after both sides were disposed, so it must outlive them.
        string saved = File.ReadAllText(Path.Combine(hostDir, "selremex.campfirecards.run.txt"));
        Assert.Contains("Host", saved);
        Assert.Contains("Guest", saved);

        // Offering only MountainGoat makes the second session's pick Mini Scout Cannon, so
        // restored cards can be told apart from new ones.
        File.WriteAllText(Path.Combine(hostDir, "selremex.campfirecards.cfg"), Sides.Only("MountainGoat"));
        using (var host = new Side("Host", hostDir))
        using (var guest = new Side("Guest", guestDir))
        {
            Sides.StartRun(host, guest);
            host.Call("Pick", 0);
            guest.Call("Pick", 0);
            // A guest's F8 restores nothing, so it still holds only its new pick.
            guest.Call("Press", "F8");
            Side.Frames(10, host, guest);
            Assert.Equal("Mini Scout Cannon", guest.Get("Owned"));
            host.Call("Press", "F8");
            Side.Frames(10, host, guest);
            // The host's F8 restores for both players, adding the saved Cookie Addiction after the
            // new pick.
            Assert.Equal("Mini Scout Cannon, Cookie Addiction", host.Get("Owned"));
            Assert.Equal("Mini Scout Cannon, Cookie Addiction", guest.Get("Owned"));
        }
    }

    [Fact]
    public void AnUnreadableRunFileRestoresNothing()
    {
        using var host = Sides.Owning("DeepLungs");
        // The bad file goes into the config path as that side sees it, with a NUL byte and stray
        // separators in it.
        File.WriteAllText(Path.Combine(host.Run(static () => BepInEx.Paths.ConfigPath), "selremex.campfirecards.run.txt"), "\u0000not a run\n=;=");
        host.Call("Press", "F8");
        Assert.Contains("Card restore: no saved run found", (string)host.Get("Screen"));
        Assert.Equal("Cookie Addiction", host.Get("Owned"));
    }
}

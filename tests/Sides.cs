using System.IO;
using System.Linq;
using CampfireCards.Generated;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Players for the tests, each a Side booted on its own config folder; all share the stand-in's room.</summary>
static class Sides
{
    public static string ConfigDir(string cfg)
    {
        string dir = Path.Combine(Path.GetTempPath(), "cc-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, CampfireCards.Plugin.Guid + ".cfg"), cfg);
        return dir;
    }

    public static Side Boot(string name, string cfg = "") => new Side(name, ConfigDir(cfg));

    /// <summary>Starts the run on every side and plays on until the opening pick is dealt.</summary>
    public static void StartRun(params Side[] sides)
    {
        foreach (var side in sides) side.Call("StartRun");
        Side.Frames(240, sides);
    }

    /// <summary>Card settings under which only the cards with these keys are ever offered, all of them at once.</summary>
    public static string Only(params string[] keys) =>
        "[Cards]\nOfferCount = " + keys.Length + "\nDisabledCards = " + string.Join(", ", CardTable.Cards.Where(c => !keys.Contains(c.Key)).Select(c => c.Key)) + "\n";

    /// <summary>A host alone in the room who took the card with this key at the opening pick.</summary>
    public static Side Owning(string key, string cfg = "")
    {
        var host = Boot("Host", Only(key) + cfg);
        StartRun(host);
        host.Call("Pick", 0);
        return host;
    }
}

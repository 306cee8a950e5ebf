using System.IO;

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
}

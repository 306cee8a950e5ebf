/*
 * Checks the plug-in's hold on the host game. Every Harmony patch class must be applied under the
 * plug-in's Guid. The pause key must close a mod screen before it pauses. Ending the run must
 * delete the run memory file in the BepInEx config folder, and loading the Title scene must close
 * the screens. J opens the deck screen, which is recognised by YOUR DECK.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

/// <summary>The plug-in's hold on the host game: its patches and the game events it joins.</summary>
public class HookTests
{
    [Fact]
    public void EveryPatchIsAppliedAtStart()
    {
        using var host = Sides.Boot("Host");
        // Finds types with HarmonyPatch, resolves each target method from its merged attributes
        // and lists those whose patch owners lack the Guid; the null-conditional with != true also
        // counts a target with no patch info as missing.
        string missing = host.Run(static () => string.Join(", ",
            typeof(CampfireCards.Plugin).Assembly.GetTypes()
                .Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                .Select(t => (type: t, target: HarmonyMethodExtensions.GetMergedFromType(t)))
                .Where(p => Harmony.GetPatchInfo(AccessTools.Method(p.target.declaringType, p.target.methodName, p.target.argumentTypes))?.Owners.Contains(CampfireCards.Plugin.Guid) != true)
                .Select(p => p.type.Name)));
        // An empty string means every patch is applied; otherwise the failure names the unpatched
        // classes.
        Assert.Equal("", missing);
    }

    [Fact]
    public void ThePauseKeyClosesAnOpenModScreenBeforeItPausesTheGame()
    {
        using var host = Sides.Owning("DeepLungs");
        host.Call("Press", "J");
        // The first pause only closes the open deck, and the game stays unpaused.
        host.Call("Pause");
        Assert.DoesNotContain("YOUR DECK", (string)host.Get("Screen"));
        Assert.False(host.Run(static () => GUIManager.instance.wasPaused));
        host.Call("Pause");
        Assert.True(host.Run(static () => GUIManager.instance.wasPaused));
    }

    [Fact]
    public void TheRunsEndClearsItsMemoryAndLeavingTheIslandClosesTheScreens()
    {
        using var host = Sides.Owning("DeepLungs");
        string memory = Path.Combine(host.Run(static () => BepInEx.Paths.ConfigPath), "selremex.campfirecards.run.txt");
        Assert.True(File.Exists(memory));
        host.Run(static () => { Character.localCharacter.RPCEndGame(); });
        // RPCEndGame deletes the run memory file, and J then opens nothing.
        Assert.False(File.Exists(memory));
        host.Call("Press", "J");
        Assert.DoesNotContain("YOUR DECK", (string)host.Get("Screen"));

        host.Call("StartRun");
        Side.Frames(5, host);
        host.Call("Press", "J");
        // Starting a new run lets J open the deck again, so the Title load below is what closes
        // it.
        Assert.Contains("YOUR DECK", (string)host.Get("Screen"));
        host.Run(static () => { UnityEngine.SceneManagement.SceneManager.LoadScene("Title"); });
        Side.Frames(2, host);
        Assert.DoesNotContain("YOUR DECK", (string)host.Get("Screen"));
    }
}

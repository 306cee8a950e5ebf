// Starts the plug-in as the host game does: a host and a guest side by side (each a Side, with the
// plug-in loaded against its own config folder under the first argument, or ./start-config), then
// frames, a run start with its opening pick, a campfire, bug reports and a restart with the run restored.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CampfireCards;
using CampfireCards.Core;

// A relative first argument resolves against the working directory; the host and the guest each
// get their own folder under it, and CreateDirectory leaves a folder that already exists as it is.
string configDir = Path.GetFullPath(args.Length > 0 ? args[0] : "start-config");
string hostDir = Path.Combine(configDir, "host"), guestDir = Path.Combine(configDir, "guest");
Directory.CreateDirectory(hostDir);
Directory.CreateDirectory(guestDir);
// Reports go to a receiver on this machine, never to the default address.
const string receiver = "http://127.0.0.1:18090/";
// The host's config is written only when it is missing, so later edits to it survive; the guest's
// folder gets no file here, and the guest's settings are printed after the run starts.
if (!File.Exists(Path.Combine(hostDir, Plugin.Guid + ".cfg")))
    File.WriteAllText(Path.Combine(hostDir, Plugin.Guid + ".cfg"),
        "[General]\nPickTimeoutSeconds = 5\n\n[Cards]\nAllowDuplicates = true\nDrawbacks = false\n"
        // Cards that open a screen of their own (bonus draws, a sacrifice, an item choice) are left out here;
        // the scout below shows the item chooser.
        + "DisabledCards = DoubleDeal, DoubleDown, MountainsBargain, RopeBaron\n\n[Reporting]\nEndpoint = " + receiver + "report\n");

Console.WriteLine("== host starts the plug-in (config in " + hostDir + ") and opens a lobby");
// Side's constructor already runs Boot, so the host has joined the room and spawned its character
// before the lobby opens.
var host = new Side("Host", hostDir);
host.Call("HostLobby", 109775240917000001UL);
Console.WriteLine("== a guest joins (config in " + guestDir + ")");
var guest = new Side("Guest", guestDir);
// Side.Frames plays one frame per side in turn, and each side's frame spawns a character for any
// room member it has not seen yet, so the host and the guest pick each other up here.
Side.Frames(5, host, guest);
Console.WriteLine("== both load into the run");
host.Call("StartRun");
guest.Call("StartRun");
Side.Frames(240, host, guest);
// A static lambda captures nothing, so Run can load its declaring type again inside the guest's
// context and call it with no arguments; CardSettings.Current is then the guest's copy, not this
// program's.
Console.WriteLine("   guest adopted duplicates = " + guest.Run(static () => CardSettings.Current.AllowDuplicates)
    + ", drawbacks = " + guest.Run(static () => CardSettings.Current.DrawbacksEnabled));
Console.WriteLine("== opening pick (Simultaneous): host open = " + host.Get("PickerOpen") + ", guest open = " + guest.Get("PickerOpen") + "; the host picks, the guest waits out the 5 s timeout");
// Pick clicks the first button in the host's picker and plays 120 frames on the host alone; the
// guest only advances in the Side.Frames call that follows.
host.Call("Pick", 0);
Side.Frames(360, host, guest);
Console.WriteLine("   host owns: " + host.Get("Owned") + " | guest owns: " + guest.Get("Owned"));
Console.WriteLine("   host sees the guest's cards: " + host.Call("OwnedBy", 2));

Console.WriteLine("== the host switches to Turns and lights a campfire");
// The setting is changed through Run because Plugin here names this program's copy of the type,
// not the host's loaded one.
host.Run(static () => Plugin.PickModeSetting.Value = PickMode.Turns);
host.Call("LightCampfire", 1);
Side.Frames(60, host, guest);
Console.WriteLine("   turn 1: host open = " + host.Get("PickerOpen") + ", guest open = " + guest.Get("PickerOpen"));
host.Call("Pick", 0);
Side.Frames(60, host, guest);
Console.WriteLine("   turn 2: host open = " + host.Get("PickerOpen") + ", guest open = " + guest.Get("PickerOpen"));
guest.Call("Pick", 0);
Side.Frames(60, host, guest);
Console.WriteLine("   host owns: " + host.Get("Owned") + " | guest owns: " + guest.Get("Owned"));
Console.WriteLine("   guest sees the host's cards: " + guest.Call("OwnedBy", 1));
Console.WriteLine("== host log: " + File.ReadAllText(host.Run(static () => CampfireCards.Net.HostLog.LogPath)).Trim());

Console.WriteLine("== the host sends a bug report (F9) to the receiver at " + receiver);
// The listener starts before F9 is pressed so the report's request has somewhere to land; it waits
// on a worker task because Press, Type and Click play frames on this thread.
using (var listener = new HttpListener())
{
    listener.Prefixes.Add(receiver);
    listener.Start();
    var received = Task.Run(() =>
    {
        var context = listener.GetContext();
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        context.Response.Close();
        return context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + ": " + body;
    });
    host.Call("Press", "F9");
    host.Call("Type", "The campfire ate my card.");
    host.Call("Click", "Send");
    // Wait(10000) gives the request 10 seconds; when none comes the line prints "nothing", and
    // leaving the using block stops the listener.
    Console.WriteLine("   received " + (received.Wait(10000) ? received.Result : "nothing"));
}
Console.WriteLine("== the guest saves one instead (Endpoint = local)");
guest.Run(static () => Plugin.ReportEndpoint.Value = "local");
guest.Call("Press", "F9");
guest.Call("Type", "Saved next to the mod.");
guest.Call("Click", "Send");

Console.WriteLine("== both quit the game and start it again; the host restores the run with F8");
// Dispose only leaves the room; the new Sides load fresh contexts from the same folders, so the
// restart sees whatever the first session left there.
host.Dispose();
guest.Dispose();
host = new Side("Host", hostDir);
guest = new Side("Guest", guestDir);
host.Call("StartRun");
guest.Call("StartRun");
Side.Frames(240, host, guest);
host.Call("Pick", 0);
Side.Frames(360, host, guest);
// Ownership is printed before and after F8, so the two lines show what pressing it changed.
Console.WriteLine("   before F8: host owns: " + host.Get("Owned") + " | guest owns: " + guest.Get("Owned"));
host.Call("Press", "F8");
Side.Frames(10, host, guest);
Console.WriteLine("   after F8:  host owns: " + host.Get("Owned") + " | guest owns: " + guest.Get("Owned"));

host.Dispose();
guest.Dispose();
Console.WriteLine("== a scout alone takes the cards with keys, one a fire (config in " + Path.Combine(configDir, "scout") + ")");
// Every table card whose key is not in this list is disabled, and OfferCount 1 leaves one offer
// per picker, so each Pick(0) takes the only card shown.
string[] keyed = { "BloodBattery", "SecondWind", "EmergencyPurge", "SafetyNet", "ScavengersInstinct", "RopeBaron" };
string scoutDir = Path.Combine(configDir, "scout");
Directory.CreateDirectory(scoutDir);
// Unlike the host's, this config is rewritten on every run.
File.WriteAllText(Path.Combine(scoutDir, Plugin.Guid + ".cfg"), "[Cards]\nOfferCount = 1\nDisabledCards = "
    + string.Join(", ", Array.FindAll(CampfireCards.Generated.CardTable.Cards, c => Array.IndexOf(keyed, c.Key) < 0).Select(c => c.Key)) + "\n");
var scout = new Side("Scout", scoutDir);
scout.Call("StartRun");
Side.Frames(240, scout);
scout.Call("Pick", 0);
// Line returns the first screen text containing the phrase, or a placeholder, and the loop
// compares against that placeholder to tell whether the chooser opened.
string Line(string text) => Array.Find(((string)scout.Get("Screen")).Split('\n'), l => l.Contains(text)) ?? "(nothing on screen)";
// Fires 1 to 5 give five picks after the opening one, six in all for the six keyed cards.
for (int fire = 1; fire < keyed.Length; fire++)
{
    scout.Call("LightCampfire", fire);
    Side.Frames(30, scout);
    scout.Call("Pick", 0);
    // Balright's item chooser opens at each fire after its pick and holds the keys while it is open.
    string chooser = Line("CHOOSE YOUR ITEM");
    if (chooser == "(nothing on screen)") continue;
    scout.Call("Press", "Escape");
    Console.WriteLine("   fire " + fire + ", Esc on " + chooser + ": " + Line("CHOOSE YOUR ITEM"));
}
Console.WriteLine("   scout owns: " + scout.Get("Owned"));
scout.Call("Press", "B");
Console.WriteLine("   B (Bugle): extra stamina " + scout.Get("ExtraStamina") + ", Injury " + scout.Call("Status", "Injury"));
// Stamina is set to 0.2 first so the printed value shows what the pad press changed.
scout.Run(static () => { Character.localCharacter.data.currentStamina = 0.2f; });
scout.Call("Pad", "dpad/left");
Console.WriteLine("   pad dpad/left (Nic of Time): stamina 0.2 -> " + scout.Run(static () => Character.localCharacter.data.currentStamina) + "; " + Line("recovered"));
scout.Call("SetStatus", "Poison", 0.4f);
scout.Call("Press", "K");
Console.WriteLine("   K (Cure-All): Poison 0.4 -> " + scout.Call("Status", "Poison"));
scout.Call("Press", "N");
// Client inside the lambda resolves to the scout's own copy, and Rpc reaches the pass-out method
// by reflection.
scout.Run(static () => { Client.Rpc(Character.localCharacter, "RPCA_PassOut"); });
Side.Frames(120, scout);
Console.WriteLine("   N (Checkpoint Flag), then passed out: " + Line("woke up"));
scout.Run(static () => { Client.Drop("Bandages", 3f); UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.I].Press(); });
Side.Frames(3, scout);
Console.WriteLine("   hold I (TSA): " + Line("Bandages"));
scout.Run(static () => { UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.I].Release(); });
scout.Call("Press", "J");
Console.WriteLine("   J opens the deck screen: " + Line("YOUR DECK"));
scout.Call("Pause");
Console.WriteLine("   pause closes it first: deck open = " + ((string)scout.Get("Screen")).Contains("YOUR DECK") + ", game paused = " + scout.Run(static () => GUIManager.instance.wasPaused));
// keyed.Length is 6, so this fire's segment comes after the five lit in the loop.
scout.Call("LightCampfire", keyed.Length);
Side.Frames(30, scout);
Console.WriteLine("   next campfire (Balright): " + Line("CHOOSE YOUR ITEM"));
scout.Call("Click", "Lantern_Faerie");
Side.Frames(5, scout);
Console.WriteLine("   chosen item lies by the fire: " + scout.Get("Items"));
// Status comes back boxed as object, which is all the printed line needs.
object before = scout.Call("Status", "Injury");
scout.Call("Fall", 30f);
Console.WriteLine("   a fall at 30 m/s: Injury " + before + " -> " + scout.Call("Status", "Injury"));
// Hunger is set to 0.5 first so the change from a cooked apple restoring 0.25 reads against a
// known start.
scout.Call("SetStatus", "Hunger", 0.5f);
before = scout.Call("Status", "Hunger");
scout.Call("Eat", "Apple", 0.25f, true);
Console.WriteLine("   eats a cooked apple: Hunger " + before + " -> " + scout.Call("Status", "Hunger"));
scout.Run(static () => { Character.localCharacter.RPCEndGame(); });
// Only the file's existence is checked once the run has ended.
Console.WriteLine("== the run ends: run memory kept = " + File.Exists(Path.Combine(scoutDir, "selremex.campfirecards.run.txt")));
scout.Dispose();

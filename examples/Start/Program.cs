// Starts the plug-in as the host game does: a host and a guest side by side (each a Side, with the
// plug-in loaded against its own config folder under the first argument, or ./start-config), then
// frames, a run start with its opening pick, a campfire, bug reports and a restart with the run restored.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CampfireCards;
using CampfireCards.Core;

string configDir = Path.GetFullPath(args.Length > 0 ? args[0] : "start-config");
string hostDir = Path.Combine(configDir, "host"), guestDir = Path.Combine(configDir, "guest");
Directory.CreateDirectory(hostDir);
Directory.CreateDirectory(guestDir);
// Reports go to a receiver on this machine, never to the default address.
const string receiver = "http://127.0.0.1:18090/";
if (!File.Exists(Path.Combine(hostDir, Plugin.Guid + ".cfg")))
    File.WriteAllText(Path.Combine(hostDir, Plugin.Guid + ".cfg"),
        "[General]\nPickTimeoutSeconds = 5\n\n[Cards]\nAllowDuplicates = true\nDrawbacks = false\n\n[Reporting]\nEndpoint = " + receiver + "report\n");

Console.WriteLine("== host starts the plug-in (config in " + hostDir + ") and opens a lobby");
var host = new Side("Host", hostDir);
host.Call("HostLobby", 109775240917000001UL);
Console.WriteLine("== a guest joins (config in " + guestDir + ")");
var guest = new Side("Guest", guestDir);
Side.Frames(5, host, guest);
Console.WriteLine("== both load into the run");
host.Call("StartRun");
guest.Call("StartRun");
Side.Frames(240, host, guest);
Console.WriteLine("   guest adopted duplicates = " + guest.Run(static () => CardSettings.Current.AllowDuplicates)
    + ", drawbacks = " + guest.Run(static () => CardSettings.Current.DrawbacksEnabled));
Console.WriteLine("== opening pick (Simultaneous): host open = " + host.Get("PickerOpen") + ", guest open = " + guest.Get("PickerOpen") + "; the host picks, the guest waits out the 5 s timeout");
host.Call("Pick", 0);
Side.Frames(360, host, guest);
Console.WriteLine("   host owns: " + host.Get("Owned") + " | guest owns: " + guest.Get("Owned"));
Console.WriteLine("   host sees the guest's cards: " + host.Call("OwnedBy", 2));

Console.WriteLine("== the host switches to Turns and lights a campfire");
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
Console.WriteLine("== host log: " + File.ReadAllText(host.Run(static () => CampfireCards.Net.HostLog.Path_)).Trim());

Console.WriteLine("== the host sends a bug report (F9) to the receiver at " + receiver);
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
    Console.WriteLine("   received " + (received.Wait(10000) ? received.Result : "nothing"));
}
Console.WriteLine("== the guest saves one instead (Endpoint = local)");
guest.Run(static () => Plugin.ReportEndpoint.Value = "local");
guest.Call("Press", "F9");
guest.Call("Type", "Saved next to the mod.");
guest.Call("Click", "Send");

Console.WriteLine("== both quit the game and start it again; the host restores the run with F8");
host.Dispose();
guest.Dispose();
host = new Side("Host", hostDir);
guest = new Side("Guest", guestDir);
host.Call("StartRun");
guest.Call("StartRun");
Side.Frames(240, host, guest);
host.Call("Pick", 0);
Side.Frames(360, host, guest);
Console.WriteLine("   before F8: host owns: " + host.Get("Owned") + " | guest owns: " + guest.Get("Owned"));
host.Call("Press", "F8");
Side.Frames(10, host, guest);
Console.WriteLine("   after F8:  host owns: " + host.Get("Owned") + " | guest owns: " + guest.Get("Owned"));

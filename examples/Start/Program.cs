// Starts the plug-in as the host game does: a host in this load context and a guest beside it (Side),
// each with the plug-in loaded against its own config folder under the first argument (or ./start-config),
// then frames, a run start with its opening pick and two campfires.
using System;
using System.IO;
using CampfireCards;
using CampfireCards.Core;

string configDir = Path.GetFullPath(args.Length > 0 ? args[0] : "start-config");
string hostDir = Path.Combine(configDir, "host"), guestDir = Path.Combine(configDir, "guest");
Directory.CreateDirectory(hostDir);
Directory.CreateDirectory(guestDir);
if (!File.Exists(Path.Combine(hostDir, Plugin.Guid + ".cfg")))
    File.WriteAllText(Path.Combine(hostDir, Plugin.Guid + ".cfg"), "[General]\nPickTimeoutSeconds = 5\n\n[Cards]\nAllowDuplicates = true\nDrawbacks = false\n");

Console.WriteLine("== host starts the plug-in (config in " + hostDir + ")");
Client.Boot("Host", hostDir);
Client.HostLobby(109775240917000001);
Client.Frames(3);
Console.WriteLine("== a guest joins (config in " + guestDir + ")");
var guest = new Side("Guest", guestDir);
void Both(int n) { for (int i = 0; i < n; i++) { Client.Frames(1); guest.Call("Frames", 1); } }
Both(5);
Console.WriteLine("== both load into the run");
Client.StartRun();
guest.Call("StartRun");
Both(240);
Console.WriteLine("   guest adopted duplicates = " + guest.Run(static () => CardSettings.Current.AllowDuplicates)
    + ", drawbacks = " + guest.Run(static () => CardSettings.Current.DrawbacksEnabled));
Console.WriteLine("== opening pick (Simultaneous): host open = " + Client.PickerOpen + ", guest open = " + guest.Get("PickerOpen") + "; the host picks, the guest waits out the 5 s timeout");
Client.Pick(0);
Both(360);
Console.WriteLine("   host owns: " + Client.Owned + " | guest owns: " + guest.Get("Owned"));
Console.WriteLine("   host sees the guest's cards: " + Client.OwnedBy(2));

Console.WriteLine("== the host switches to Turns and lights a campfire");
Plugin.PickModeSetting.Value = PickMode.Turns;
Client.LightCampfire(1);
Both(60);
Console.WriteLine("   turn 1: host open = " + Client.PickerOpen + ", guest open = " + guest.Get("PickerOpen"));
Client.Pick(0);
Both(60);
Console.WriteLine("   turn 2: host open = " + Client.PickerOpen + ", guest open = " + guest.Get("PickerOpen"));
guest.Call("Pick", 0);
Both(60);
Console.WriteLine("   host owns: " + Client.Owned + " | guest owns: " + guest.Get("Owned"));
Console.WriteLine("   guest sees the host's cards: " + guest.Call("OwnedBy", 1));
Console.WriteLine("== host log: " + File.ReadAllText(CampfireCards.Net.HostLog.Path_).Trim());

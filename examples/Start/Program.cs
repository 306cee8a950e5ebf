// Starts the plug-in as the host game does: one player in this process, with the plug-in loaded
// against a config folder (the first argument, or ./start-config), frames, a run start and a campfire.
using System;
using System.IO;

string configDir = Path.GetFullPath(args.Length > 0 ? args[0] : "start-config");
Directory.CreateDirectory(configDir);
Console.WriteLine("== host starts the plug-in (config in " + configDir + ")");
Client.Boot("Host", configDir);
Client.Frames(3);
Client.StartRun();
Client.Frames(200);
Console.WriteLine("== opening pick: picker open = " + Client.PickerOpen + "; host picks the first card");
Client.Pick(0);
Console.WriteLine("   host owns: " + Client.Owned);
Console.WriteLine("== host lights a campfire");
Client.LightCampfire(1);
Client.Frames(200);
Console.WriteLine("== campfire pick: picker open = " + Client.PickerOpen);
if (Client.PickerOpen) Client.Pick(1);
Console.WriteLine("   host owns: " + Client.Owned);

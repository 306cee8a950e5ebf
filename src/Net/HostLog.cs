/*
 * Records the hosted lobby id by appending a UTC-stamped line to net.log in a CampfireCards folder
 * under local application data, and echoes it to the plugin log.
 */
namespace CampfireCards.Net;

using System;
using System.IO;

/// <summary>Appends the hosted lobby id to a local log file.</summary>
public static class HostLog
{
    public static string Dir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CampfireCards");
    public static string LogPath => Path.Combine(Dir, "net.log");

    public static void WriteHosting(ulong lobbyId)
    {
        // Any exception, such as a denied write, is caught and logged as a warning, so it never
        // reaches the caller.
        try
        {
            Directory.CreateDirectory(Dir);
            File.AppendAllText(LogPath, $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}Z] Hosting at {lobbyId}{Environment.NewLine}");
            Plugin.Log.LogInfo($"Hosting at {lobbyId} (written to {LogPath})");
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"HostLog write failed: {e.Message}");
        }
    }
}

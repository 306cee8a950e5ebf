/*
 * Loads and configures the mod when BepInEx starts the plugin. Awake stores the instance, logger
 * and folder path, then binds every general, keyboard, controller, reporting and debug option in
 * the BepInEx config. It then builds the card settings, patches the assembly with Harmony,
 * subscribes the hooks and builds the deck. LoadSettings reads the card options, folds disabled
 * cards left in stale entries into DisabledCards, and switches off matching cards by their index
 * in CardTable.Cards. Update hands each frame to Hooks.Tick, and Run and Verbose both read static
 * state that only exists after Awake has run.
 */
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Generated;
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CampfireCards;

/// <summary>
/// Holds two public fields and no logic; nothing in this file reads or writes them.
/// </summary>
public sealed class DynamiteSpawnState
{
    public int PreviousDepth;
    /// <summary>
    /// Left null when constructed, so whoever creates the state must assign the set before adding
    /// to it.
    /// </summary>
    public HashSet<int> Existing;
}

/// <summary>
/// Has no members, so attaching it adds nothing but the component's presence on a GameObject.
/// </summary>
public sealed class DynamiteCardBlast : MonoBehaviour { }

/// <summary>
/// BepInEx identifies and loads the plugin by these three constants.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Also names the Harmony instance in Awake, and BepInEx names the plugin's config file after
    /// the GUID, so changing it moves every setting to a new file.
    /// </summary>
    public const string Guid = "selremex.campfirecards";
    public const string Name = "Campfire Cards";
    public const string Version = "0.9.7";

    /// <summary>Where in-game bug reports are sent by default.</summary>
    public const string DefaultReportEndpoint = "https://cards-reports.example/report";

    /// <summary>
    /// These three are set at the start of Awake and are null before it runs.
    /// </summary>
    public static Plugin Instance { get; private set; }
    public static ManualLogSource Log { get; private set; }
    public static string PluginDir { get; private set; }

    /// <summary>
    /// Every config entry below is assigned in Awake and stays null until then, which is why
    /// Verbose checks VerboseLog for null.
    /// </summary>
    public static ConfigEntry<bool> SoundsEnabled;
    public static ConfigEntry<bool> CustomFont;
    public static ConfigEntry<float> UiScale;
    public static ConfigEntry<float> PickTimeoutSeconds;
    public static ConfigEntry<PickMode> PickModeSetting;
    public static ConfigEntry<bool> VerboseLog;
    // Keyboard keys. Each binding also has a controller-button twin below.
    public static ConfigEntry<Key> BloodBatteryKey;
    public static ConfigEntry<Key> SecondWindKey;
    public static ConfigEntry<Key> EmergencyPurgeKey;
    public static ConfigEntry<Key> SafetyNetKey;
    public static ConfigEntry<Key> BuildScreenKey;
    public static ConfigEntry<Key> ScavengerFoodKey;
    public static ConfigEntry<Key> ScavengerLuggageKey;
    public static ConfigEntry<Key> ScavengerMiscKey;
    /// <summary>Opens the in-game report window (keyboard).</summary>
    public static ConfigEntry<Key> BugReportKey;
    /// <summary>Host only: restore every saved player's cards after a crash (see RunSave).</summary>
    public static ConfigEntry<Key> RestoreRunKey;

    /// <summary>Controller button path for Bootleg Scoutmaster Bugle: auto, a device path, or none.</summary>
    public static ConfigEntry<string> BloodBatteryPad;
    /// <summary>Controller button path for Nic of Time.</summary>
    public static ConfigEntry<string> SecondWindPad;
    /// <summary>Controller button path for Discount Cure-All.</summary>
    public static ConfigEntry<string> EmergencyPurgePad;
    /// <summary>Controller button path for the Budget Checkpoint Flag anchor.</summary>
    public static ConfigEntry<string> SafetyNetPad;
    /// <summary>Controller button path for the deck screen.</summary>
    public static ConfigEntry<string> BuildScreenPad;
    /// <summary>Controller button path held to mark food (TSA). Off by default.</summary>
    public static ConfigEntry<string> ScavengerFoodPad;
    /// <summary>Controller button path held to mark luggage (TSA). Off by default.</summary>
    public static ConfigEntry<string> ScavengerLuggagePad;
    /// <summary>Controller button path held to mark other items (TSA). Off by default.</summary>
    public static ConfigEntry<string> ScavengerMiscPad;
    /// <summary>Controller button path for the bug report window.</summary>
    public static ConfigEntry<string> BugReportPad;

    /// <summary>The control hint shown for the Bugle.</summary>
    public static string BloodBatteryKeyLabel => Controls.Label(Controls.Act.BloodBattery);
    /// <summary>
    /// Each label is evaluated through Controls.Label on every read rather than stored.
    /// </summary>
    public static string SecondWindKeyLabel => Controls.Label(Controls.Act.SecondWind);
    public static string EmergencyPurgeKeyLabel => Controls.Label(Controls.Act.EmergencyPurge);
    public static string SafetyNetKeyLabel => Controls.Label(Controls.Act.SafetyNet);
    public static string BuildScreenKeyLabel => Controls.Label(Controls.Act.BuildScreen);
    public static string BugReportKeyLabel => Controls.Label(Controls.Act.BugReport);

    /// <summary>Where the in-game report is sent. Default: the project's server. Or "local" to have
    /// reports saved to a file in the mod folder instead of being sent.</summary>
    public static ConfigEntry<string> ReportEndpoint;

    /// <summary>A random id kept in the BepInEx config, so reports from the same install can be
    /// grouped. It is not an account, a name or a machine id: nothing identifies whose computer it
    /// is. Clear it (or delete the config) and a fresh one is made.</summary>
    public static ConfigEntry<string> InstallId;

    /// <summary>Bumped whenever card behaviour changes in a way that makes existing saves unusable
    /// (see RunSave).</summary>
    public const int CardBalanceVersion = 17;

    /// <summary>
    /// Created in Awake with Guid as its id and kept for the plugin's lifetime.
    /// </summary>
    private Harmony _harmony;

    /// <summary>
    /// Runs in a fixed order: logger and config first, then CardSettings.Current, then Harmony
    /// patches, hooks and the deck, so patched and hooked code can already read the settings.
    /// LoadSettings also logs, so Log must be set before it runs.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        Log = Logger;
        // Info.Location is the path of the plugin assembly, so PluginDir is the folder that holds
        // it.
        PluginDir = System.IO.Path.GetDirectoryName(Info.Location);

        SoundsEnabled = Config.Bind("General", "Sounds", true, "Play the card sounds.");
        CustomFont = Config.Bind("General", "CustomFont", true,
            "Show all Campfire Cards text in the bundled Darumadrop One font. Off: the game's own font. " +
            "Takes effect on the next launch.");
        // Zero selects automatic sizing. The attached range makes BepInEx keep stored values
        // within 0 to 1.5.
        UiScale = Config.Bind("General", "UiScale", 0f, new ConfigDescription(
            "Size of all Campfire Cards UI. 0 = automatic (a little larger on small screens such as a " +
            $"Steam Deck); otherwise {UiTiming.MinUiScale} to {UiTiming.MaxUiScale}, where 1 is the size at 1080p. " +
            "Applies right away.",
            new AcceptableValueRange<float>(0f, UiTiming.MaxUiScale)));
        // No value range is attached to this entry, so it is stored exactly as the user writes it.
        PickTimeoutSeconds = Config.Bind("General", "PickTimeoutSeconds", PickTiming.DefaultSeconds,
            "Seconds to choose a card (default 60). Set to 0 for unlimited time, with no automatic pick. " +
            "Positive values have a minimum of 5. The host's value is used for everyone.");
        PickModeSetting = Config.Bind("General", "PickMode", PickMode.Simultaneous,
            "Simultaneous: everyone chooses at the same time (the last to reach the fire is still dealt first and " +
            "listed first). Turns: one player at a time, last to the fire first. The host's choice is used for everyone.");
        BloodBatteryKey = Config.Bind("Keys", "BloodBattery", Key.B, "Activates Bootleg Scoutmaster Bugle (once per biome).");
        SecondWindKey = Config.Bind("Keys", "SecondWind", Key.V, "Activates Nic of Time below its stamina threshold (five-minute cooldown).");
        EmergencyPurgeKey = Config.Bind("Keys", "EmergencyPurge", Key.K, "Activates Discount Cure-All at 25+ Poison, Spores or Drowsy (once per biome).");
        SafetyNetKey = Config.Bind("Keys", "SafetyNet", Key.N, "Places the Budget Checkpoint Flag anchor (when you own it).");
        BuildScreenKey = Config.Bind("Keys", "BuildScreen", Key.J, "Opens and closes your deck: your cards as a fan, everything added up, and your teammates' cards.");
        ScavengerFoodKey = Config.Bind("Keys", "ScavengerFood", Key.Y, "Hold to mark food on screen while you own TSA.");
        ScavengerLuggageKey = Config.Bind("Keys", "ScavengerLuggage", Key.U, "Hold to mark unopened luggage on screen while you own TSA.");
        ScavengerMiscKey = Config.Bind("Keys", "ScavengerMisc", Key.I, "Hold to mark all other items on screen while you own TSA.");
        BugReportKey = Config.Bind("Keys", "BugReport", Key.F9, "Opens the bug report window: pick what went wrong, write a comment, optionally attach the scrubbed mod log, and send it to the mod author.");
        RestoreRunKey = Config.Bind("Keys", "RestoreRun", Key.F8,
            "Host only: gives every player in the room their cards from the saved run back (the mod keeps " +
            "everyone's cards on disk by player name, so this works after a crash, a rejoin or a relaunch). " +
            "Restored cards arrive without their pick-time effects (no Curse, no new Clown penalty, no bonus draws).");

        // {0} is filled with a short phrase naming each binding. Bindings that default to "auto"
        // get a button picked for them, and those that default to "none" get no controller button.
        const string padHelp =
            "Controller button {0}. auto: the first of D-pad up, down, left, right, View/Select, left or right " +
            "stick click that no PEAK action uses. none: no controller button. " +
            "Or an Input System path, for example <Gamepad>/dpad/left.";
        BloodBatteryPad = Config.Bind("Keys", "BloodBatteryGamepad", "auto", string.Format(padHelp, "for Bootleg Scoutmaster Bugle"));
        SecondWindPad = Config.Bind("Keys", "SecondWindGamepad", "auto", string.Format(padHelp, "for Nic of Time"));
        EmergencyPurgePad = Config.Bind("Keys", "EmergencyPurgeGamepad", "auto", string.Format(padHelp, "for Discount Cure-All"));
        SafetyNetPad = Config.Bind("Keys", "SafetyNetGamepad", "auto", string.Format(padHelp, "for the Budget Checkpoint Flag anchor"));
        BuildScreenPad = Config.Bind("Keys", "BuildScreenGamepad", "auto", string.Format(padHelp, "for the deck screen"));
        ScavengerFoodPad = Config.Bind("Keys", "ScavengerFoodGamepad", "none", string.Format(padHelp, "held to mark food (TSA)"));
        ScavengerLuggagePad = Config.Bind("Keys", "ScavengerLuggageGamepad", "none", string.Format(padHelp, "held to mark luggage (TSA)"));
        ScavengerMiscPad = Config.Bind("Keys", "ScavengerMiscGamepad", "none", string.Format(padHelp, "held to mark other items (TSA)"));
        BugReportPad = Config.Bind("Keys", "BugReportGamepad", "none", string.Format(padHelp, "for the bug report window (writing the comment still needs a keyboard)"));

        ReportEndpoint = Config.Bind("Reporting", "Endpoint", DefaultReportEndpoint,
            "Where in-game bug reports are sent (the report server's /report URL, HTTPS). Empty: the build's " +
            "default server. local: reports are saved to a file in the mod folder instead of being sent.");
        InstallId = Config.Bind("Reporting", "InstallId", "",
            "A random id that lets reports from the same install be grouped. It carries no account, name or " +
            "system information. Clear it and a fresh one is made.");
        // A blank or whitespace-only id is replaced with a new GUID in "N" form, 32 hex digits
        // without hyphens. Assigning Value writes it back to the config, so later launches keep
        // the same id.
        if (string.IsNullOrWhiteSpace(InstallId.Value)) InstallId.Value = System.Guid.NewGuid().ToString("N");

        VerboseLog = Config.Bind("Debug", "VerboseLog", false, "Log every card event.");

        // Stored before Harmony patches and hooks are applied, so those always find settings
        // present.
        CardSettings.Current = LoadSettings(Config);
        RunMemoryFile.Subscribe();

        _harmony = new Harmony(Guid);
        // Applies every Harmony patch class in this assembly under the single instance created
        // above.
        _harmony.PatchAll(typeof(Plugin).Assembly);
        Hooks.Subscribe();
        Deck.Build();
        Log.LogInfo(Name + " " + Version + " loaded.");
    }

    /// <summary>Card settings come from BepInEx's config file (BepInEx/config/&lt;guid&gt;.cfg), which the
    /// user can edit directly. DisabledCards is a comma list of card keys (Id, or the name on the card);
    /// empty: every card can appear.</summary>
    public static CardSettings LoadSettings(ConfigFile cfg)
    {
        // s.Enabled is indexed in step with CardTable.Cards, which the DisabledCards loop below
        // depends on.
        var s = new CardSettings();
        // The clamp affects only the loaded copy, not the file: 0 becomes 1 and 12 becomes 10.
        s.OfferCount = Mathf.Clamp(cfg.Bind("Cards", "OfferCount", CardTable.OfferCount,
            "Cards offered at each pick (choose 1), from 1 to 10. The host's value is used for everyone.").Value, 1, CardSettings.MaxOfferCount);
        s.DrawbacksEnabled = cfg.Bind("Cards", "Drawbacks", true,
            "false = cards lose their drawbacks: drawback stats do not apply and there are no Curse, Drowsy, " +
            "Poison or Injury costs, no Clown Luggage penalty, no skipped pick, no pull cost. Benefits are " +
            "untouched. The HOST's value applies to every player in the lobby (guests adopt it on join).").Value;
        s.AllowDuplicates = cfg.Bind("Cards", "AllowDuplicates", false,
            "Allow a player to own the same card more than once (Mythics never repeat).").Value;
        s.MythicsEnabled = cfg.Bind("Cards", "MythicsEnabled", true,
            "Mythic cards can appear (each at most once per run, for the whole team).").Value;

        // Kept as the entry rather than its value, so merged names can be written back through it.
        var disabled = cfg.Bind("Cards", "DisabledCards", "",
            "Cards that are never offered, comma separated, by the name on the card. " +
            "Example: \"BingBong, Fine Print\". For a name that itself contains a comma, use the card key " +
            "from design/editable/card-editing.csv instead.");
        // Settings files written by 0.9.5 and earlier carried a pull chance per rarity and per card:
        // BepInEx keeps those values as orphaned entries on load and then rewrites the file without them,
        // silently. Pull in the orphaned Enabled=false sections so disabled cards are not lost (design/config.md).
        try
        {
            // OrphanedEntries is read by reflection. If it is missing or of another type, "as"
            // yields null and the cleanup is skipped; any exception is caught and logged below.
            var orphans = Traverse.Create(cfg).Property("OrphanedEntries").GetValue()
                as Dictionary<ConfigDefinition, string>;
            if (orphans != null && orphans.Count > 0)
            {
                var lost = new List<string>();
                // Example: section "Card - Fine Print" with Enabled = " FALSE " matches after
                // trimming and a case-insensitive compare, and adds "Fine Print".
                foreach (var kv in orphans)
                    if (kv.Key.Section.StartsWith("Card - ") && kv.Key.Key == "Enabled"
                        && string.Equals(kv.Value.Trim(), "false", StringComparison.OrdinalIgnoreCase))
                        lost.Add(kv.Key.Section.Substring("Card - ".Length));
                if (lost.Count > 0)
                {
                    // Names the user already listed go first. "BingBong" plus a recovered "Fine
                    // Print" becomes "BingBong, Fine Print".
                    if (disabled.Value.Trim().Length > 0) lost.Insert(0, disabled.Value.Trim());
                    disabled.Value = string.Join(", ", lost);
                }
                // The count covers every orphaned entry, not only the card ones.
                Log.LogInfo($"Config: removed {orphans.Count} setting(s) written by older versions"
                    + (lost.Count > 0 ? $"; kept {lost.Count} disabled card(s) in DisabledCards." : "."));
                // Drop them on disk too, like BepInEx's own cleanup would, but with the write we know.
                orphans.Clear();
                // Runs only when orphans existed, so a file without stale entries is not rewritten
                // at load.
                cfg.Save();
            }
        }
        catch (Exception e) { Log.LogWarning("Stale config cleanup: " + e.Message); }

        // Splits on commas and semicolons. This runs after the merge above, so recovered names
        // take effect on this launch. RemoveEmptyEntries drops "a,,b" gaps, but whitespace-only
        // parts remain, hence the length check.
        foreach (var part in disabled.Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var key = part.Trim();
            if (key.Length == 0) continue;
            // Matches either the card key or its name, ignoring case, and the first match wins.
            // "fine print" finds the card named "Fine Print", and listing a card twice just
            // disables it twice.
            int index = Array.FindIndex(CardTable.Cards, c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase)
                                              || string.Equals(c.Name, key, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) s.Enabled[index] = false;
            else Log.LogWarning("DisabledCards: no card called \"" + key + "\"");
        }
        return s;
    }

    /// <summary>
    /// Exceptions are caught so one failing tick does not stop later frames. An error is logged
    /// only when it lands on a frame number divisible by 300, so errors on other frames pass
    /// silently.
    /// </summary>
    private void Update()
    {
        try { Hooks.Tick(); }
        catch (Exception e) { if (Time.frameCount % 300 == 0) Log.LogError("Tick: " + e); }
    }

    private void OnDestroy()
    {
        // Empties the shared image cache when the plugin object is destroyed.
        Art.CustomCardImages.Clear();
    }

    /// <summary>
    /// Coroutines started here run on the plugin's MonoBehaviour and stop if it is destroyed or its
    /// GameObject is deactivated. Instance must be set, so Awake must have run first.
    /// </summary>
    public static Coroutine Run(IEnumerator routine) => Instance.StartCoroutine(routine);

    /// <summary>
    /// The null check lets callers use this before VerboseLog is bound, but Log must already be set
    /// when verbose logging is on.
    /// </summary>
    public static void Verbose(string msg) { if (VerboseLog != null && VerboseLog.Value) Log.LogInfo(msg); }
}

/*
 * Routes game methods into Hooks through Harmony patches, then holds the sound, timing, colour,
 * size and text tables that the card picker, HUD and deck screens read. Each patch class names its
 * target in [HarmonyPatch], and the role attributes, not the method names, decide when each method
 * runs. A prefix that returns bool decides whether the original runs at all. Prefixes with an out
 * __state hand that value to their own postfix or finalizer on the same call. The layout tables
 * link into a tree through their Parent strings, which match other table names without the Ui_
 * prefix, or root.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace CampfireCards.Generated {
/// <summary>
/// RunAction is named by string, so a renamed target is only caught when Harmony applies the patch.
/// The bool returned by Hooks decides the whole call: on false none of RunAction executes.
/// </summary>
[HarmonyPatch(typeof(Action_ConsumeAndSpawn), "RunAction")]
static class Patch_consumeAndSpawn {
    [HarmonyPrefix]
    static bool Prefix(Action_ConsumeAndSpawn __instance) { return Hooks.OnConsumeAndSpawnPrefix(__instance); }
}

/// <summary>
/// nameof ties this target to a member the compiler can see. Because instanceData and slot arrive
/// by ref, any change the hook makes to them is what AddItem receives when it still runs.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.AddItem))]
static class Patch_addItem {
    // Prefix + __result: true runs the original (vanilla); false skips it, with __result preset.
    [HarmonyPrefix]
    static bool Prefix(Player __instance, ushort itemID, ref ItemInstanceData instanceData, ref ItemSlot slot, ref bool __result) { return Hooks.OnAddItemPrefix(__instance, itemID, ref instanceData, ref slot, ref __result); }
}

/// <summary>
/// The Type array selects the HasEmptySlot overload taking one ushort, so other overloads stay
/// unpatched.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.HasEmptySlot), new Type[]{typeof(ushort)})]
static class Patch_hasEmptySlot {
    // Prefix + __result: true runs the original (vanilla); false skips it, with __result preset.
    [HarmonyPrefix]
    static bool Prefix(Player __instance, ushort itemID, ref bool __result) { return Hooks.OnHasEmptySlotPrefix(__instance, itemID, ref __result); }
}

/// <summary>
/// Both halves see the same call: the bool the prefix writes to __state is the one the postfix
/// receives after Update. A void prefix can't skip Update, so the original always runs between
/// them.
/// </summary>
[HarmonyPatch(typeof(CharacterHeatEmission), "Update")]
static class Patch_heatEmission {
    [HarmonyPrefix]
    static void Prefix(CharacterHeatEmission __instance, out bool __state) { Hooks.OnHeatEmissionPrefix(__instance, out __state); }
    [HarmonyPostfix]
    static void Postfix(CharacterHeatEmission __instance, bool __state) { Hooks.OnHeatEmission(__instance, __state); }
}

/// <summary>
/// The Type array picks the handler that takes the Steamworks LobbyCreated_t callback struct. The
/// postfix runs only after that handler returns.
/// </summary>
[HarmonyPatch(typeof(SteamLobbyHandler), "OnLobbyCreated", new Type[]{typeof(Steamworks.LobbyCreated_t)})]
static class Patch_lobbyCreated {
    // Side effects only, nothing to change.
    [HarmonyPostfix]
    static void Postfix(SteamLobbyHandler __instance) { Hooks.OnLobbyCreated(__instance); }
}

/// <summary>
/// Harmony injects only the parameters a patch method declares, so this postfix takes none and
/// passes nothing to Hooks.
/// </summary>
[HarmonyPatch(typeof(Character), nameof(Character.RPCEndGame))]
static class Patch_endGame {
    // Side effects only, nothing to change.
    [HarmonyPostfix]
    static void Postfix() { Hooks.OnRunEnded(); }
}

/// <summary>
/// The Character parameter type pins the overload. A postfix sees the vanilla result already in
/// __result and can rewrite it before the caller gets it.
/// </summary>
[HarmonyPatch(typeof(ThornOnMe), "GetInteractTime", new Type[]{typeof(Character)})]
static class Patch_thornInteractTime {
    // __result is the seconds to pop the thorn.
    [HarmonyPostfix]
    static void Postfix(ThornOnMe __instance, ref float __result) { Hooks.OnThornInteractTime(__instance, ref __result); }
}

/// <summary>
/// Same postfix pattern as the interact time: the incoming __result holds the game's own value, and
/// whatever Hooks leaves there is what GetPopOutTime returns.
/// </summary>
[HarmonyPatch(typeof(ThornOnMe), "GetPopOutTime", new Type[]{typeof(bool)})]
static class Patch_thornPopOutTime {
    [HarmonyPostfix]
    static void Postfix(ThornOnMe __instance, ref float __result) { Hooks.OnThornPopOutTime(__instance, ref __result); }
}

/// <summary>
/// Harmony binds afflictions by parameter name, so it must keep the original's parameter name. The
/// float captured before ApplyPostReviveStatus reaches the postfix, which lets Hooks compare the
/// state before and after the revive.
/// </summary>
[HarmonyPatch(typeof(Character), nameof(Character.ApplyPostReviveStatus), new Type[]{typeof(CharacterAfflictions)})]
static class Patch_reviveCurse {
    [HarmonyPrefix]
    static void Prefix(CharacterAfflictions afflictions, out float __state) { Hooks.OnPostReviveStatusPrefix(afflictions, out __state); }
    [HarmonyPostfix]
    static void Postfix(CharacterAfflictions afflictions, float __state) { Hooks.OnPostReviveStatus(afflictions, __state); }
}

/// <summary>
/// A before/after pair around UpdateVariablesFixed: the float recorded in the prefix arrives
/// unchanged in the postfix on the same call.
/// </summary>
[HarmonyPatch(typeof(Character), "UpdateVariablesFixed")]
static class Patch_carriedDeath {
    [HarmonyPrefix]
    static void Prefix(Character __instance, out float __state) { Hooks.OnCarriedDeathPrefix(__instance, out __state); }
    [HarmonyPostfix]
    static void Postfix(Character __instance, float __state) { Hooks.OnCarriedDeath(__instance, __state); }
}

/// <summary>
/// A finalizer instead of a postfix receives __state even when RPC_Explode throws, so whatever the
/// prefix began can be ended on both paths.
/// </summary>
[HarmonyPatch(typeof(Dynamite), "RPC_Explode")]
static class Patch_dynamiteSource {
    [HarmonyPrefix]
    static void Prefix(out DynamiteSpawnState __state) { Hooks.OnDynamiteSourcePrefix(out __state); }
    /// <summary>
    /// Harmony throws whatever the finalizer returns: handing back __exception keeps the original
    /// error, and null swallows it. __exception is null when nothing was thrown.
    /// </summary>
    [HarmonyFinalizer]
    static Exception Finalizer(Exception __exception, DynamiteSpawnState __state) { return Hooks.OnDynamiteSourceFinalizer(__exception, __state); }
}

/// <summary>
/// Same bracket as the dynamite source, but around AOE.Explode with a bool state, so the finalizer
/// runs whether or not the explosion code throws.
/// </summary>
[HarmonyPatch(typeof(AOE), nameof(AOE.Explode))]
static class Patch_blastContext {
    [HarmonyPrefix]
    static void Prefix(AOE __instance, out bool __state) { Hooks.OnBlastContextPrefix(__instance, out __state); }
    [HarmonyFinalizer]
    static Exception Finalizer(Exception __exception, bool __state) { return Hooks.OnBlastContextFinalizer(__exception, __state); }
}

/// <summary>
/// A third prefix/finalizer bracket, around the Dynamite Update. The prefix takes no instance, so
/// Hooks gets only the bool it produced.
/// </summary>
[HarmonyPatch(typeof(Dynamite), "Update")]
static class Patch_dynamiteFuse {
    [HarmonyPrefix]
    static void Prefix(out bool __state) { Hooks.OnDynamiteFusePrefix(out __state); }
    [HarmonyFinalizer]
    static Exception Finalizer(Exception __exception, bool __state) { return Hooks.OnDynamiteFuseFinalizer(__exception, __state); }
}

/// <summary>
/// Returning false from this prefix skips the game's UpdatePaused for that call.
/// </summary>
[HarmonyPatch(typeof(GUIManager), "UpdatePaused")]
static class Patch_pausePressed {
    [HarmonyPrefix]
    static bool Prefix(GUIManager __instance) { return Hooks.OnUpdatePausedPrefix(__instance); }
}

/// <summary>
/// Targets the getter of the shouldPassOut property by its accessor name. The postfix may flip the
/// bool the game computed.
/// </summary>
[HarmonyPatch(typeof(CharacterAfflictions), "get_shouldPassOut")]
static class Patch_passOutThreshold {
    [HarmonyPostfix]
    static void Postfix(CharacterAfflictions __instance, ref bool __result) { Hooks.OnShouldPassOut(__instance, ref __result); }
}

/// <summary>
/// The STATUSTYPE parameter reaches Hooks, so the cap can be rewritten per status type after the
/// game computes it.
/// </summary>
[HarmonyPatch(typeof(CharacterAfflictions), "GetStatusCap", new Type[]{typeof(CharacterAfflictions.STATUSTYPE)})]
static class Patch_injuryCap {
    [HarmonyPostfix]
    static void Postfix(CharacterAfflictions __instance, CharacterAfflictions.STATUSTYPE type, ref float __result) { Hooks.OnGetStatusCap(__instance, type, ref __result); }
}

/// <summary>
/// Returning false skips CheckEndGame entirely for that character on that call.
/// </summary>
[HarmonyPatch(typeof(Character), "CheckEndGame")]
static class Patch_endGameCheck {
    [HarmonyPrefix]
    static bool Prefix(Character __instance) { return Hooks.OnCheckEndGamePrefix(__instance); }
}

/// <summary>
/// The bool captured before FinishZombifying is handed to the postfix, which runs only after the
/// original completes.
/// </summary>
[HarmonyPatch(typeof(Character), "FinishZombifying")]
static class Patch_zombifyDied {
    [HarmonyPrefix]
    static void Prefix(Character __instance, out bool __state) { Hooks.OnDiedPrefix(__instance, out __state); }
    [HarmonyPostfix]
    static void Postfix(Character __instance, bool __state) { Hooks.OnDied(__instance, __state); }
}

/// <summary>
/// Harmony binds character by name to the original's parameter. Returning false stops InflictAttack
/// for that target.
/// </summary>
[HarmonyPatch(typeof(Scorpion), "InflictAttack", new Type[]{typeof(Character)})]
static class Patch_scorpionSting {
    [HarmonyPrefix]
    static bool Prefix(Scorpion __instance, Character character) { return Hooks.OnScorpionAttackPrefix(__instance, character); }
}

/// <summary>
/// The type is namespace-qualified as Peak.StatusFieldBase. A false from Hooks skips that field's
/// Update for the frame.
/// </summary>
[HarmonyPatch(typeof(Peak.StatusFieldBase), "Update")]
static class Patch_statusFieldMaxGate {
    [HarmonyPrefix]
    static bool Prefix(Peak.StatusFieldBase __instance) { return Hooks.OnStatusFieldUpdatePrefix(__instance); }
}

/// <summary>
/// The Ids here are repeated as plain strings in SoundOn, PullSound and FlipSound, so the compiler
/// won't flag a mismatch after renaming one. Freqs holds one to three entries depending on the
/// sound.
/// </summary>
public static class SoundTable {
    /// <summary>
    /// readonly only stops the array reference from being replaced: its elements and their fields
    /// can still be changed at run time.
    /// </summary>
    public static readonly SoundDef[] Sounds = new SoundDef[] {
        new SoundDef { Id="cardsAppear", Kind="whoosh", Duration=0.45f, Freqs=new float[]{350f,1600f}, Volume=0.35f },
        new SoundDef { Id="cardSwitch", Kind="tick", Duration=0.05f, Freqs=new float[]{2200f}, Volume=0.25f },
        new SoundDef { Id="cardPick", Kind="chime", Duration=0.9f, Freqs=new float[]{659.25f,987.77f,1318.51f}, Volume=0.4f },
    };
}

/// <summary>
/// All members but ReferenceResolution are const, so their values are copied into every place that
/// uses them when that code is compiled.
/// </summary>
public static class UiTiming {
    /// <summary>
    /// The subtitle, retry and sacrifice templates show a countdown in whole seconds through {0}s,
    /// which pairs with this limit.
    /// </summary>
    public const float PickTimeoutSeconds = 60f;
    public const float FanSlideInSeconds = 0.35f;
    public const float CardStaggerSeconds = 0.08f;
    /// <summary>
    /// Applied to Ui_Card.Size, 1.08 turns 300 x 420 into 324 x 453.6.
    /// </summary>
    public const float HoverScale = 1.08f;
    public const float SelectedFlashSeconds = 0.5f;
    /// <summary>
    /// Ui_Subtitle has separate retry texts for the timed and untimed cases; this value is only a
    /// time span.
    /// </summary>
    public const float PickPendingRetrySeconds = 5f;
    public const float ToastSeconds = 3f;
    public const float WarningToastSeconds = 8f;
    public const float RevealSeconds = 8f;
    public const float HudRefreshSeconds = 0.2f;
    public const float BuildRefreshSeconds = 0.25f;
    public const float OpeningPickDelaySeconds = 2f;
    public const int SortingOrder = 500;
    public const string FontFile = "DarumadropOne-Regular.ttf";
    public const float FontBoldStyle = 0.3f;
    public const float FontBoldSpacing = 2f;
    /// <summary>
    /// The four values from SmallScreenHeight to MaxUiScale bound and adjust UI scale. The range
    /// spans 0.75 to 1.5, twice the minimum.
    /// </summary>
    public const float SmallScreenHeight = 900f;
    public const float SmallScreenScale = 1.15f;
    public const float MinUiScale = 0.75f;
    public const float MaxUiScale = 1.5f;
    public const float SafeMargin = 40f;
    /// <summary>
    /// The same 1920 x 1080 appears as separate literals in Ui_PickerWindow.Size and
    /// Ui_DeckScreen.Size, so changing one doesn't change the others.
    /// </summary>
    public static readonly Vector2 ReferenceResolution = new Vector2(1920f, 1080f);
}

/// <summary>
/// Many element tables below repeat these exact RGBA values as their own literals, such as Good in
/// CardEffects.GoodColor and Muted in the subtitle colour. Editing a palette entry doesn't carry
/// over to them.
/// </summary>
public static class UiPalette {
    public static readonly Color Text = new Color(1f, 1f, 1f, 1f);
    public static readonly Color TextSoft = new Color(1f, 1f, 1f, 0.9f);
    public static readonly Color Muted = new Color(0.8f, 0.74f, 0.68f, 1f);
    public static readonly Color Faint = new Color(0.7f, 0.64f, 0.58f, 1f);
    public static readonly Color Good = new Color(0.62f, 0.92f, 0.45f, 1f);
    public static readonly Color Bad = new Color(0.98f, 0.52f, 0.47f, 1f);
    public static readonly Color Accent = new Color(1f, 0.86f, 0.55f, 1f);
    public static readonly Color Callout = new Color(1f, 0.92f, 0.6f, 1f);
    /// <summary>
    /// Surface, SurfaceStrong and Backdrop have alpha below 1 (0.75, 0.88, 0.72), so whatever lies
    /// behind them still shows through.
    /// </summary>
    public static readonly Color Surface = new Color(0.06f, 0.036f, 0.024f, 0.75f);
    public static readonly Color SurfaceStrong = new Color(0.045f, 0.03f, 0.02f, 0.88f);
    public static readonly Color Backdrop = new Color(0.04f, 0.025f, 0.015f, 0.72f);
}

/// <summary>
/// Backdrop equals UiPalette.Backdrop value for value, and Size equals
/// UiTiming.ReferenceResolution. DimAlpha is a separate 0.35 figure.
/// </summary>
public static class Ui_PickerWindow {
    public const float DimAlpha = 0.35f;
    public const string Parent = "root";
    public static readonly Vector2 Size = new Vector2(1920f, 1080f);
    public const string Anchor = "stretch";
    public static readonly Color Backdrop = new Color(0.04f, 0.025f, 0.015f, 0.72f);
    /// <summary>
    /// An empty Text means this element carries no text of its own, the same convention as Fan and
    /// Card.
    /// </summary>
    public const string Text = "";
    public const string SoundOn = "cardsAppear";
}

/// <summary>
/// OpeningTitle, CampfireTitle and BonusTitle are used as they stand. SacrificeTitle needs one
/// argument in {0}, and Text uses a named {reasonTitle} slot rather than a numbered one.
/// </summary>
public static class Ui_Title {
    public const float FontSize = 56f;
    public const string OpeningTitle = "PICK A CARD";
    public const string CampfireTitle = "CAMPFIRE LIT: PICK A CARD";
    public const string SacrificeTitle = "{0}: GIVE UP A CARD";
    public const string BonusTitle = "BONUS CARDS";
    public const float MinFontSize = 32f;
    /// <summary>
    /// Y repeats the y=-70 written in Anchor; the two have to be edited together.
    /// </summary>
    public const float Y = -70f;
    public const string Parent = "PickerWindow";
    public static readonly Vector2 Size = new Vector2(1400f, 90f);
    public const string Anchor = "top center, y=-70";
    public static readonly Color Color = new Color(1f, 1f, 1f, 1f);
    public const string Text = "{reasonTitle}";
    public const string SoundOn = "none";
}

/// <summary>
/// Most texts come in timed and untimed pairs, with the countdown in {0}. For example,
/// string.Format(SacrificeTemplate, 12) ends "Random pick in 12s.". RevealPadText is the wording
/// for confirm and back buttons instead of a click.
/// </summary>
public static class Ui_Subtitle {
    public const float FontSize = 26f;
    public const string PendingTemplate = "Taking {0}...";
    public const string RetryTemplate = "No answer from the host. Pick again. Random pick in {0}s.";
    public static readonly Vector2 Size = new Vector2(1400f, 40f);
    public static readonly Color Color = new Color(0.8f, 0.74f, 0.68f, 1f);
    public const string RevealText = "Added to your cards. Click anywhere to continue.";
    public const float Y = -150f;
    public const string RevealPadText = "Added to your cards. Press confirm or back to continue.";
    public const string SacrificeTemplate = "Pick one to lose for the rest of the run. Random pick in {0}s.";
    public const string UntimedText = "Keep one for the whole run. Take your time.";
    public const string RetryUntimedText = "No answer from the host. Pick again.";
    public const string SacrificeUntimedText = "Pick one to lose for the rest of the run. Take your time.";
    public const string Parent = "PickerWindow";
    public const string Anchor = "below Title, y=-150 (a clear step under the 56 px title)";
    /// <summary>
    /// Text uses named slots {timeLeft}, unlike the numbered {0} templates above it.
    /// </summary>
    public const string Text = "Keep one for the whole run. Random pick in {timeLeft}s.";
    public const string SoundOn = "none";
}

/// <summary>
/// By its Anchor text, the fan sits at OneRowY -20 for one row and RowsY -90 for several. With
/// MaxPerRow 6, seven cards already need a second row.
/// </summary>
public static class Ui_Fan {
    public const float Spacing = 24f;
    public const float SlideFromY = -400f;
    public const float TitleBand = 200f;
    public const float OneRowY = -20f;
    public const float RowsY = -90f;
    /// <summary>
    /// Declared float, so any use as a card count needs a conversion.
    /// </summary>
    public const float MaxPerRow = 6f;
    public const string Parent = "PickerWindow";
    public static readonly Vector2 Size = new Vector2(1700f, 600f);
    public const string Anchor = "center, y=-20 (one row) or y=-90 (several rows), moved only as far as needed to stay inside the band below the subtitle";
    public const string Text = "";
    public const string SoundOn = "none";
}

/// <summary>
/// SoundOn names cardSwitch from SoundTable. Size is the card at rest, before HoverScale.
/// </summary>
public static class Ui_Card {
    public const float FrameWidth = 6f;
    public const float RarityStripHeight = 10f;
    public const float HoverFrameBoost = 0.25f;
    public const float CornerRadius = 18f;
    public const float StripInset = 4f;
    public const float HoverVolume = 0.8f;
    public static readonly Vector2 Size = new Vector2(300f, 420f);
    public const string Parent = "Fan";
    public const string Anchor = "layout";
    public const string Text = "";
    public const string SoundOn = "cardSwitch";
}

/// <summary>
/// A 264-wide art window in a 300-wide card leaves 18 px on each side when centred.
/// </summary>
public static class Ui_CardArt {
    public const float Y = -28f;
    public static readonly Vector2 Size = new Vector2(264f, 150f);
    public const string Parent = "Card";
    public const string Anchor = "top, y=-28 (8 under the rarity strip)";
    public const float WindowDarken = 0.45f;
    public const float GlowAlpha = 0.12f;
    public const float GlowSize = 150f;
    public const string Text = "";
    public const string SoundOn = "none";
}

/// <summary>
/// Worked from the anchors: art top at -28 and 150 tall ends at -178. The 24-high badge from -166
/// reaches -190, centred on that edge, and the name at -202 is 12 below it.
/// </summary>
public static class Ui_CardRarity {
    public const float FontSize = 15f;
    public const float Y = -166f;
    public const float CharacterSpacing = 6f;
    public const float BadgeHeight = 24f;
    public const float PadX = 12f;
    public static readonly Vector2 Size = new Vector2(280f, 24f);
    public const string Parent = "Card";
    public const string Anchor = "top, y=-166: a badge straddling the bottom edge of the art window, 12 above the name";
    /// <summary>
    /// TextColor is the same dark value as DeckHud.CountTextColor.
    /// </summary>
    public static readonly Color TextColor = new Color(0.07f, 0.045f, 0.03f, 1f);
    public const string Text = "{rarity}";
    public const string SoundOn = "none";
}

/// <summary>
/// The name box is 66 high with LineHeight 1.05. MinFontSize 20 is the floor below the normal 28.
/// </summary>
public static class Ui_CardName {
    public const float FontSize = 28f;
    public const float MinFontSize = 20f;
    public const float Y = -202f;
    public const float LineHeight = 1.05f;
    public static readonly Vector2 Size = new Vector2(280f, 66f);
    public const string Parent = "Card";
    public const string Anchor = "top, y=-202";
    public static readonly Color Color = new Color(1f, 1f, 1f, 1f);
    public const string Text = "{card.name}";
    public const string SoundOn = "none";
}

/// <summary>
/// GoodPrefix and BadPrefix lead the benefit and drawback lines. GoodColor and BadColor copy
/// UiPalette.Good and Bad as separate literals, and Text puts the positive line above the negative
/// one.
/// </summary>
public static class Ui_CardEffects {
    public const float FontSize = 20f;
    public const float MinFontSize = 15f;
    public const string GoodPrefix = "Benefit: ";
    public const string BadPrefix = "Drawback: ";
    public const float LineHeight = 1.15f;
    public const float Gap = 10f;
    public const float BottomPad = 14f;
    public static readonly Vector2 Size = new Vector2(272f, 150f);
    public static readonly Color GoodColor = new Color(0.62f, 0.92f, 0.45f, 1f);
    public static readonly Color BadColor = new Color(0.98f, 0.52f, 0.47f, 1f);
    public const string Parent = "Card";
    /// <summary>
    /// The height isn't fixed. Per the Anchor text, it runs from Gap under the name down to Gap
    /// above the flavour line, or BottomPad above the card edge.
    /// </summary>
    public const string Anchor = "top, Gap below the card name as laid out; down to Gap above the flavour line, or BottomPad above the card's bottom edge";
    public const string Text = "{positive}\n{negative}";
    /// <summary>
    /// Takes a percent then a label: string.Format(StrengthNote, 50, name) gives "Benefits at 50%
    /// on " followed by the name.
    /// </summary>
    public const string StrengthNote = "Benefits at {0}% on {1}.";
    public const string SoundOn = "none";
}

public static class Ui_CardFlavor {
    public const float FontSize = 15f;
    public const float MinFontSize = 12f;
    /// <summary>
    /// Positive Y here counts up from the card's bottom edge, per the Anchor "bottom, y=14".
    /// </summary>
    public const float Y = 14f;
    public const float Gap = 6f;
    public const float AccentAlpha = 0.9f;
    public static readonly Vector2 Size = new Vector2(272f, 22f);
    public static readonly Color Color = new Color(0.8f, 0.74f, 0.68f, 1f);
    public const string Parent = "Card";
    public const string Anchor = "bottom, y=14";
    public const string Text = "{card.flavor}";
    public const string SoundOn = "none";
}

/// <summary>
/// Template is for one picker at a time and SimultaneousTemplate for waiting on several. OrderLabel
/// and DealOrderLabel lead the order line.
/// </summary>
public static class Ui_WaitingBanner {
    public const string Template = "{0} is picking a card";
    public const string SimultaneousTemplate = "Waiting for {0}";
    public const string OrderLabel = "Pick order: ";
    public const float OrderFontSize = 20f;
    public const float MinFontSize = 16f;
    public const string DealOrderLabel = "Dealt in this order: ";
    /// <summary>
    /// Per the Anchors, banner, toast and prompt stack StackGap apart. Taking each slot as its Size
    /// height, the banner's 84 below Top 120 plus 8 puts the toast at 212, and the toast's 60 plus
    /// 8 puts the prompt at 280.
    /// </summary>
    public const float Top = 120f;
    public const float StackGap = 8f;
    public static readonly Vector2 Size = new Vector2(1100f, 84f);
    public const string Parent = "root";
    public const string Anchor = "top center, y=-Top; first of the top stack (banner, toast, prompt), StackGap apart; never wider than the canvas less safeMargin";
    public static readonly Color Panel = new Color(0.06f, 0.036f, 0.024f, 0.75f);
    public static readonly Color Color = new Color(1f, 1f, 1f, 1f);
    public static readonly Color DoneColor = new Color(0.62f, 0.92f, 0.45f, 1f);
    public static readonly Color PickingColor = new Color(1f, 1f, 1f, 1f);
    public static readonly Color QueuedColor = new Color(0.8f, 0.74f, 0.68f, 1f);
    /// <summary>
    /// Two spaces separate status and seconds. For example, string.Format(StatusTemplate, "name",
    /// 9) gives "name  9s".
    /// </summary>
    public const string StatusTemplate = "{0}  {1}s";
    public const string Separator = "  ·  ";
    public const string Text = "{status} {timeLeft}s\n{order}";
    public const string SoundOn = "none";
    public const float FontSize = 28f;
}

/// <summary>
/// X 20 and Y 200 repeat the Anchor text. CardW and CardH are the small card backs, distinct from
/// Size 360 x 300 for the whole block.
/// </summary>
public static class Ui_DeckHud {
    public const float X = 20f;
    public const float Y = 200f;
    public const float CardW = 84f;
    public const float CardH = 118f;
    public const float OffsetX = 7f;
    public const float OffsetY = 5f;
    public const float TiltDegrees = 4f;
    /// <summary>
    /// Declared float, like the other count fields, so it needs a conversion wherever it limits how
    /// many backs are drawn.
    /// </summary>
    public const float MaxShown = 5f;
    public const float FrameWidth = 4f;
    public const float BackPpu = 2f;
    public const float CountChipSize = 34f;
    public const float CountFontSize = 18f;
    public const float FontSize = 16f;
    public const float MinFontSize = 12f;
    public const float Padding = 8f;
    public const float Width = 340f;
    /// <summary>
    /// {0} takes the key label shown in brackets ahead of the hint.
    /// </summary>
    public const string HintTemplate = "[{0}] Cards and effects";
    public const float PileGap = 12f;
    public const float LogoFrac = 0.8f;
    public static readonly Vector2 Size = new Vector2(360f, 300f);
    public static readonly Color BackColor = new Color(0.045f, 0.03f, 0.02f, 0.88f);
    public static readonly Color CountChipColor = new Color(1f, 0.86f, 0.55f, 1f);
    public static readonly Color CountTextColor = new Color(0.07f, 0.045f, 0.03f, 1f);
    public static readonly Color Panel = new Color(0.06f, 0.036f, 0.024f, 0.75f);
    public static readonly Color HintColor = new Color(0.8f, 0.74f, 0.68f, 1f);
    public const string Parent = "root";
    public const string Anchor = "bottom left, x=20, y=200 (clear of the status icons above the stamina bar)";
    public const string Text = "{deck}";
    public const string SoundOn = "none";
}

/// <summary>
/// The templates take different argument counts: TookTemplate and AutoTookTemplate take name then
/// card, SkipYouTemplate takes one, and GaveUpTemplate takes three.
/// </summary>
public static class Ui_Toast {
    public const float FontSize = 24f;
    public const string TookTemplate = "{0} took {1}";
    public const float MinFontSize = 16f;
    public const float Padding = 16f;
    public static readonly Vector2 Size = new Vector2(900f, 60f);
    public const string Parent = "root";
    public const string Anchor = "top center, StackGap below the WaitingBanner's slot; never wider than the canvas less safeMargin";
    public static readonly Color Panel = new Color(0.06f, 0.036f, 0.024f, 0.75f);
    public static readonly Color Color = new Color(1f, 1f, 1f, 1f);
    public const string Text = "{message}";
    public const string SoundOn = "none";
    public const string AutoTookTemplate = "{0} ran out of time and got {1}";
    public const string SkipYouTemplate = "You skip this pick ({0})";
    public const string SkipTemplate = "{0} skips this pick ({1})";
    public const string BonusTemplate = "{0} also got {1}";
    public const string GaveUpTemplate = "{0} gave up {1} ({2})";
    /// <summary>
    /// {0} is the player and {1} the differing settings. UnreadableTemplate takes only the player.
    /// </summary>
    public const string SettingsTemplate = "{0} has different Campfire Cards settings ({1}). Everyone should use the same version and config.";
    public const string UnreadableTemplate = "Can't read Campfire Cards data from {0}. Everyone needs the same mod version.";
    public const string You = "You";
    public const string SharedKeyText = "These abilities share a key. Assign separate keys in the config.";
}

/// <summary>
/// X -24 and Y 150 repeat the Anchor text. Ready, UsedThisBiome and UsedThisRun fill the status
/// slot of StatusTemplate or KeyedTemplate.
/// </summary>
public static class Ui_AbilityBar {
    public const float FontSize = 20f;
    public const float Padding = 12f;
    public static readonly Vector2 Size = new Vector2(560f, 170f);
    public static readonly Color Color = new Color(1f, 1f, 1f, 0.9f);
    public static readonly Color ReadyColor = new Color(0.62f, 0.92f, 0.45f, 1f);
    public static readonly Color WaitColor = new Color(0.8f, 0.74f, 0.68f, 1f);
    public static readonly Color Panel = new Color(0.06f, 0.036f, 0.024f, 0.75f);
    public const string Parent = "root";
    public const string Anchor = "bottom right, x=-24, y=150";
    public const string Ready = "ready";
    public const string UsedThisBiome = "used this biome";
    public const string UsedThisRun = "used";
    public const string AlreadyUsedThisBiome = "{0}: already used this biome";
    public const float MinFontSize = 14f;
    public const string StatusTemplate = "{0}: {1}";
    /// <summary>
    /// Order is ability, key, status: for example, string.Format(KeyedTemplate, "A", "F", Ready)
    /// gives "A [F]: ready".
    /// </summary>
    public const string KeyedTemplate = "{0} [{1}]: {2}";
    public const string ScavengerHold = "hold to mark food / luggage / items";
    public const string Text = "{abilityLines}";
    public const string SoundOn = "none";
    public const float MaxHeight = 300f;
    public const float LineHeight = 1.2f;
    public const float X = -24f;
    public const float Y = 150f;
}

/// <summary>
/// Template takes label then distance, with two spaces before the metres.
/// </summary>
public static class Ui_Marker {
    public const float FontSize = 17f;
    public const float Outline = 0.25f;
    public static readonly Vector2 Size = new Vector2(320f, 28f);
    public static readonly Color Color = new Color(1f, 1f, 1f, 1f);
    public const string Template = "■ {0}  {1}m";
    public const string Parent = "root";
    public const string Anchor = "at the world position's screen point (markers sit under every other HUD panel)";
    public const string Text = "{label} {meters}m";
    public const string SoundOn = "none";
}

/// <summary>
/// Color equals UiPalette.Callout, held as its own literal. GiveUpLaterTemplate takes one argument
/// in {0}.
/// </summary>
public static class Ui_Prompt {
    public const float FontSize = 24f;
    public const float MinFontSize = 16f;
    public const float Padding = 16f;
    public static readonly Vector2 Size = new Vector2(900f, 60f);
    public const string Parent = "root";
    public const string Anchor = "top center, StackGap below the Toast's slot; never wider than the canvas less safeMargin";
    public static readonly Color Panel = new Color(0.06f, 0.036f, 0.024f, 0.75f);
    public static readonly Color Color = new Color(1f, 0.92f, 0.6f, 1f);
    public const string Text = "{message}";
    public const string SoundOn = "none";
    public const string GiveUpLaterTemplate = "{0}: after this pick, you give up one of your cards.";
}

/// <summary>
/// Title, subtitle and backdrop values mirror the picker window's 56, -150 and backdrop colour, but
/// as separate constants.
/// </summary>
public static class Ui_DeckScreen {
    public const string Title = "YOUR DECK";
    public const string TeamTitle = "TEAM DECKS";
    public const float TitleFontSize = 56f;
    public const float TitleMinFontSize = 32f;
    public const float TitleY = -70f;
    public const float SubtitleFontSize = 24f;
    public const float SubtitleY = -150f;
    public const float FontSize = 19f;
    public const float MinFontSize = 13f;
    public const float LineHeight = 1.2f;
    /// <summary>
    /// HeaderSizePercent, MetaSizePercent and DetailSizePercent are percentages, stored as 112, 80
    /// and 88 rather than as fractions.
    /// </summary>
    public const float HeaderSizePercent = 112f;
    public const float MetaSizePercent = 80f;
    public const float FanBandTop = 200f;
    public const float TotalsWidth = 1400f;
    public const float TotalsHeight = 232f;
    public const float TotalsY = 36f;
    public const float TotalsPad = 18f;
    public const float TotalsColGap = 36f;
    public const float ExpandSeconds = 0.3f;
    /// <summary>
    /// PulledScale 1.35 on a 300 x 420 card gives 405 x 567, which fits within DetailHeight 620.
    /// </summary>
    public const float PulledScale = 1.35f;
    public const float PulledX = -430f;
    public const float PulledY = -40f;
    public const float DetailX = 110f;
    public const float DetailWidth = 640f;
    public const float DetailHeight = 620f;
    public const float DetailFontSize = 20f;
    public const float DetailMinFontSize = 14f;
    public const float DetailPad = 20f;
    public const float DetailIndent = 24f;
    public const float DetailSizePercent = 88f;
    public static readonly Vector2 Size = new Vector2(1920f, 1080f);
    public static readonly Color Backdrop = new Color(0.04f, 0.025f, 0.015f, 0.72f);
    public static readonly Color TitleColor = new Color(1f, 1f, 1f, 1f);
    public static readonly Color SubtitleColor = new Color(0.8f, 0.74f, 0.68f, 1f);
    public static readonly Color HeaderColor = new Color(1f, 0.86f, 0.55f, 1f);
    public static readonly Color ActiveColor = new Color(0.62f, 0.92f, 0.45f, 1f);
    public static readonly Color InactiveColor = new Color(0.7f, 0.64f, 0.58f, 1f);
    public static readonly Color TotalsPanel = new Color(0.045f, 0.03f, 0.02f, 0.88f);
    public static readonly Color DetailPanel = new Color(0.045f, 0.03f, 0.02f, 0.88f);
    public static readonly Color ArrowColor = new Color(0.8f, 0.74f, 0.68f, 1f);
    public const float ArrowSize = 72f;
    public const float ArrowFontSize = 44f;
    public const float ArrowGap = 24f;
    public const string FanHint = "Click a card to pull it out.";
    public const string FanHintPad = "Pick a card with confirm to pull it out.";
    public const string NavTeamHint = "[{0}] team decks · Esc: close.";
    public const string NavCloseHint = "Esc: close.";
    public const string TeammatesTemplate = "Teammates within {0} m: {1}";
    public const string PulledTemplate = "Card {0} of {1} · flip with < and > · Esc: back to the fan.";
    public const string NoCards = "No cards yet. You pick one at the next campfire.";
    public const string StatsHeader = "ALL CARDS ADDED UP";
    public const string AurasHeader = "FROM TEAMMATES";
    public const string GoodMark = "+ ";
    public const string BadMark = "- ";
    /// <summary>
    /// The placeholders are reversed: the percent goes in as the first argument but prints second.
    /// For example, string.Format(StrengthLine, 75, label) prints the label, then "card benefits at
    /// 75%". StrengthLineNoDrawbacks uses the same order.
    /// </summary>
    public const string StrengthLine = "{1}: card benefits at {0}% (drawbacks and Mythics at full strength).";
    public const string FullStrengthLine = "{0}: card benefits at full strength.";
    public const string DrawbacksOffLine = "Drawbacks are OFF: cards keep only their benefits.";
    public const string StrengthLineNoDrawbacks = "{1}: card benefits at {0}% (Mythics at full strength).";
    public const string OnNow = "(on now)";
    public const string OffNow = "(off now)";
    public const string Otherwise = "Otherwise: ";
    public const string NoChange = "no change";
    public const string NothingNow = "Your cards change nothing right now.";
    public const string PickedTemplate = "Picked {0} of {1} this run.";
    public const float TeamNameFontSize = 24f;
    public const float TeamRowGap = 20f;
    public const float TeamBandTop = 190f;
    public const string TeamNoCards = "No cards yet.";
    /// <summary>
    /// CardCountOne is the fixed singular form, and CardCountMany takes the number in {0} for other
    /// counts.
    /// </summary>
    public const string CardCountOne = "1 card";
    public const string CardCountMany = "{0} cards";
    public const string Ghost = "ghost";
    public const string Down = "passed out";
    public const string PenaltyLabel = "Clown Luggage penalty: ";
    public const string PullSound = "cardPick";
    public const string FlipSound = "cardSwitch";
    /// <summary>
    /// Declared float. MoreTotalsTemplate reports the overflow count in {0}.
    /// </summary>
    public const float MaxTotalLines = 40f;
    public const string MoreTotalsTemplate = "+{0} more effects don't fit on this screen";
    /// <summary>
    /// TeamPileScale, TeamPerRow, TeamBlockW, TeamPileGap and TeamDeckScale size the team overview.
    /// TeamPerRow is a float count like MaxPerRow.
    /// </summary>
    public const float TeamPileScale = 1.6f;
    public const float TeamPerRow = 4f;
    public const float TeamBlockW = 360f;
    public const float TeamPileGap = 14f;
    public const float TeamDeckScale = 0.8f;
    public const string TeamHint = "Click a deck to look through it · [{0}] or Esc: close.";
    public const string TeamDeckHint = "Esc: back to the team · [{0}] close.";
    public const float TotalsMaxHeight = 480f;
    public const float MinFanBand = 280f;
    public const float TeamStatsWidth = 980f;
    public const float TeamStatsGap = 24f;
    /// <summary>
    /// TeamSituationalOne covers the count of one, and TeamSituationalMany takes the count in {0}.
    /// </summary>
    public const string TeamSituationalOne = "+1 effect that needs a situation or a teammate";
    public const string TeamSituationalMany = "+{0} effects that need a situation or a teammate";
    public const string TeamNothing = "These cards change nothing on their own.";
    public const string Parent = "root";
    public const string Anchor = "stretch";
    public const string Text = "{deck}";
    /// <summary>
    /// Opening the deck screen names the same cardsAppear sound as the picker window. PullSound and
    /// FlipSound reuse cardPick and cardSwitch by their SoundTable Ids.
    /// </summary>
    public const string SoundOn = "cardsAppear";
}
}

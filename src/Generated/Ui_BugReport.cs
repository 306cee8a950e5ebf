/*
 * Holds the fixed text, sizes and colours of the problem-report window as constants and read-only
 * values, with no behaviour of its own. Colours are Unity RGBA floats in 0..1, and several repeat
 * across the deck's screens: the warm 1, 0.86, 0.55 fill marks a picked chip and the send button,
 * and the dark brown 0.06, 0.036, 0.024 at 0.75 alpha backs unpicked chips, the text field and
 * cancel.
 */
namespace CampfireCards.Generated
{
    // The report window: a privacy line, the kinds of problem, what happened, whether to attach
    // a copy of the log, and send or cancel.

    public static class Ui_BugReport
    {
        public const string Parent = "root";

        public const string Anchor = "center";

        public const string Text = "{report}";

        public const string SoundOn = "none";

        /// <summary>
        /// With Pad 28 on each side, the 760 by 560 window leaves a content area of 704 by 504.
        /// </summary>
        public static readonly global::UnityEngine.Vector2 Size = new global::UnityEngine.Vector2(760f, 560f);

        /// <summary>
        /// The backdrop at 0.72 alpha lets the scene show through behind the window, while the
        /// panel at 0.88 is nearly opaque.
        /// </summary>
        public static readonly global::UnityEngine.Color Backdrop = new global::UnityEngine.Color(0.04f, 0.025f, 0.015f, 0.72f);

        public static readonly global::UnityEngine.Color Panel = new global::UnityEngine.Color(0.045f, 0.03f, 0.02f, 0.88f);

        public const string Title = "REPORT A PROBLEM";

        public const float TitleFontSize = 34f;

        public static readonly global::UnityEngine.Color TitleColor = new global::UnityEngine.Color(1f, 1f, 1f, 1f);

        public const string PrivacyLine = "Goes straight to the mod author. No names, accounts or system info are sent.";

        public const float PrivacyFontSize = 15f;

        public static readonly global::UnityEngine.Color PrivacyColor = new global::UnityEngine.Color(0.8f, 0.74f, 0.68f, 1f);

        // ---- the kinds of problem --------------------------------------------------
        public const string CatEffect = "An effect didn't work";

        public const string CatBroke = "Something broke";

        public const string CatLag = "Lag or stutter";

        public const string CatSurprise = "Not what I expected";

        public const float ChipFontSize = 17f;

        public const float ChipHeight = 40f;

        public const float ChipGap = 10f;

        public const float ChipPadding = 16f;

        public static readonly global::UnityEngine.Color ChipColor = new global::UnityEngine.Color(0.06f, 0.036f, 0.024f, 0.75f);

        /// <summary>
        /// A picked chip switches to the light warm fill and, through ChipOnTextColor, to
        /// near-black text so the label stays readable; unpicked chips keep white text at 0.9 alpha
        /// on the dark fill.
        /// </summary>
        public static readonly global::UnityEngine.Color ChipOnColor = new global::UnityEngine.Color(1f, 0.86f, 0.55f, 1f);

        public static readonly global::UnityEngine.Color ChipTextColor = new global::UnityEngine.Color(1f, 1f, 1f, 0.9f);

        public static readonly global::UnityEngine.Color ChipOnTextColor = new global::UnityEngine.Color(0.07f, 0.045f, 0.03f, 1f);

        // ---- what happened ---------------------------------------------------------
        public const string CommentLabel = "What happened?";

        public const string Placeholder = "What went wrong, where, and what you expected instead...";

        public const float CommentFontSize = 19f;

        public const float CommentHeight = 170f;

        /// <summary>
        /// Stored as a float like the sizes around it, so using it as a character count needs a
        /// conversion to int.
        /// </summary>
        public const float CommentLimit = 500f;

        public static readonly global::UnityEngine.Color FieldColor = new global::UnityEngine.Color(0.06f, 0.036f, 0.024f, 0.75f);

        public static readonly global::UnityEngine.Color TextColor = new global::UnityEngine.Color(1f, 1f, 1f, 1f);

        // ---- attach the log --------------------------------------------------------
        public const string LogToggle = "Attach the mod log (player names and usernames are removed)";

        public const float ToggleFontSize = 16f;

        public const float CheckSize = 26f;

        // ---- buttons ---------------------------------------------------------------
        public const string SendLabel = "SEND";

        public const string CancelLabel = "CANCEL";

        public const float ButtonFontSize = 22f;

        /// <summary>
        /// The two buttons and the gap between them take 180 + 20 + 180 = 380 of the 704-wide
        /// content area.
        /// </summary>
        public const float ButtonWidth = 180f;

        public const float ButtonHeight = 52f;

        public const float ButtonGap = 20f;

        public static readonly global::UnityEngine.Color SendColor = new global::UnityEngine.Color(1f, 0.86f, 0.55f, 1f);

        public static readonly global::UnityEngine.Color CancelColor = new global::UnityEngine.Color(0.06f, 0.036f, 0.024f, 0.75f);

        // ---- layout ----------------------------------------------------------------
        public const float Pad = 28f;

        public const float RowGap = 14f;

        public const string SentToast = "Thanks! Your report is on its way.";

        /// <summary>
        /// FailedToast, SavedToast and WaitToast each carry one {0} slot for string.Format; shown
        /// without formatting, the braces appear as written.
        /// </summary>
        public const string FailedToast = "Couldn't send the report - it was saved next to the mod instead ({0}).";

        public const string SavedToast = "No report server in this build - your report was saved next to the mod ({0}).";

        /// <summary>
        /// The empty-report text names both ways past it: a written line or a picked category.
        /// </summary>
        public const string EmptyToast = "Nothing to send yet: write a line or pick a category first.";

        public const string WaitToast = "Easy there - give it {0} more seconds before the next report.";

        /// <summary>
        /// KeptText has no format slot, so it can be shown as it is.
        /// </summary>
        public const string KeptText = "Couldn't send or save the report - your words are kept here, try again in a bit.";

        public const string SendingLabel = "SENDING...";
    }
}

/*
 * Shows a modal problem-report form that is built in code on the shared canvas and keeps the typed
 * text, chosen categories and log choice in static fields, so they survive closing and reopening.
 * Toggle creates the single instance through Ensure, and opening and closing call MenuWindow's
 * Open and Close by reflection. Submit checks for content and the cooldown, then builds a JSON
 * body kept under a byte budget by shrinking the attached log. The body is then either written to
 * a reports folder or posted by a coroutine. If the post fails, the coroutine saves the report to
 * disk instead. If saving fails too, it restores the draft and lifts the cooldown.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Generated;
using CampfireCards.Net;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CampfireCards.Ui
{
    /// <summary>
    /// In‑game "report a problem" form. Esc or B closes it. The report is posted to the
    /// configured endpoint, or saved next to the mod when it can't be sent.
    /// </summary>
    public class BugReportScreen : MenuWindow
    {
        /// <summary>
        /// The one shared screen, set by Ensure; it stays null until a Toggle passes all of its
        /// checks.
        /// </summary>
        public static BugReportScreen Instance { get; private set; }

        public override bool openOnStart => false;
        public override bool selectOnOpen => false;
        public override Selectable objectToSelectOnOpen => null;
        /// <summary>
        /// Cancel is handled by Update through CloseFromInput rather than by the base window.
        /// </summary>
        public override bool closeOnPause => false;
        public override bool closeOnUICancel => false;
        public override bool blocksPlayerInput => true;
        public override bool showCursorWhileOpen => true;
        public override bool autoHideOnClose => true;
        /// <summary>
        /// The panel is the screen's own object, which holds both the full-screen backdrop and the
        /// form.
        /// </summary>
        public override GameObject panel => gameObject;

        // Draft - kept across open/close within the session so a misclick never eats the words.
        static string _draft = "";
        /// <summary>
        /// One flag per category, index-aligned with the chips built in Build and with
        /// CategoryKeys, so chip i always maps to key i.
        /// </summary>
        static readonly bool[] _draftCats = new bool[4];
        /// <summary>
        /// Log attachment starts on and then keeps whatever the player last chose for the session;
        /// ClearDraft does not reset it.
        /// </summary>
        static bool _draftLog = true;
        /// <summary>
        /// Time.unscaledTime before which Submit refuses to send, and 0 means no wait. Unscaled
        /// time keeps counting while the time scale is zero.
        /// </summary>
        static float _nextSendAllowed;
        /// <summary>
        /// For example, a send at 100 s blocks the next one until 130 s.
        /// </summary>
        const float SendCooldownSeconds = 30f;

        RectTransform _panelRoot;
        /// <summary>
        /// Filled by Build and recolored by StyleChip whenever a category flag changes.
        /// </summary>
        readonly Image[] _chipImages = new Image[4];
        readonly TextMeshProUGUI[] _chipTexts = new TextMeshProUGUI[4];
        TMP_InputField _input;
        TextMeshProUGUI _check;
        TextMeshProUGUI _status;
        /// <summary>
        /// Update skips the frame the form opened on, so the press that opened it can't also close
        /// it.
        /// </summary>
        int _openedFrame;
        /// <summary>
        /// Frame of the last CloseFromInput. Starting at -1 lets the first call through, and later
        /// calls in the same frame (for example Update plus a backdrop click) are ignored.
        /// </summary>
        int _backFrame = -1;

        /// <summary>
        /// Open and Close are found by name through Harmony's AccessTools and invoked with no
        /// arguments by OpenWindow and HideNow.
        /// </summary>
        static readonly MethodInfo OpenMethod = AccessTools.Method(typeof(MenuWindow), "Open");
        static readonly MethodInfo CloseMethod = AccessTools.Method(typeof(MenuWindow), "Close");
        /// <summary>
        /// Keys written into the report's Categories list, in the same order as the chip labels in
        /// Build.
        /// </summary>
        static readonly string[] CategoryKeys = { "effect", "broke", "lag", "expectation" };

        // ------------------------------------------------------------------
        //  Lifecycle + facade
        // ------------------------------------------------------------------

        public static void Toggle()
        {
            // The same entry point closes an open form, going through CloseFromInput so the pause
            // flag is also cleared.
            if (Instance != null && Instance.isOpen) { Instance.CloseFromInput(); return; }

            // Opening needs the island state and no card picker or deck screen on screen.
            if (!RunState.OnIsland) return;
            if (CardPicker.Instance != null && CardPicker.Instance.isOpen) return;
            if (DeckScreen.Instance != null && DeckScreen.Instance.isOpen) return;

            bool blocked = false;
            // Any exception while reading the game's GUI manager leaves blocked false, so the form
            // can still open.
            try
            {
                blocked = GUIManager.instance != null &&
                          (GUIManager.instance.windowBlockingInput || GUIManager.instance.wheelActive);
            }
            catch { }
            if (blocked) return;

            // Ensure builds the screen on first use; later calls reuse it.
            Ensure().OpenWindow();
        }

        public static void HideIfOpen()
        {
            // HideNow closes without the frame guard or pause-flag reset that CloseFromInput adds.
            if (Instance != null && Instance.isOpen) Instance.HideNow();
        }

        public static void Tick()
        {
            if (Instance == null || !Instance.isOpen) return;
            // Only the island state and the card picker are rechecked here, so an open deck screen
            // does not hide the form.
            if (!RunState.OnIsland || (CardPicker.Instance != null && CardPicker.Instance.isOpen))
                Instance.HideNow();
        }

        static BugReportScreen Ensure()
        {
            if (Instance != null) return Instance;

            // The object is created inactive before the component is added, so Unity does not run
            // Awake or OnEnable until the window first shows, after Build has made the UI.
            var go = new GameObject("BugReportScreen", typeof(RectTransform));
            // Parented without keeping world position, then stretched to fill the canvas.
            go.transform.SetParent(UiKit.Canvas.transform, false);
            UiKit.Stretch(UiKit.Rect(go));
            go.SetActive(false);
            Instance = go.AddComponent<BugReportScreen>();
            Instance.Build();
            return Instance;
        }

        // ------------------------------------------------------------------
        //  Construction
        // ------------------------------------------------------------------

        void Build()
        {
            // The full-screen backdrop sits behind the panel. As a raycast target it catches
            // clicks outside the form, and its handler closes the form while it is open.
            var scrim = UiKit.Panel(transform, "Backdrop", Vector2.zero, Ui_BugReport.Backdrop);
            UiKit.Stretch(scrim.rectTransform);
            scrim.raycastTarget = true;
            scrim.gameObject.AddComponent<BackdropClick>().OnClick = () => { if (isOpen) CloseFromInput(); };

            var size = Ui_BugReport.Size;
            _panelRoot = UiKit.Rect(UiKit.Node(transform, "Panel", size));
            var frame = UiKit.Panel(_panelRoot, "Back", size, Ui_BugReport.Panel, CampfireCards.Art.Shapes.Panel);
            // Sliced drawing keeps the panel shape's corners unstretched at any size.
            frame.type = Image.Type.Sliced;
            frame.raycastTarget = true;

            // Layout runs top down. cursor is the y offset from the panel's top edge and moves
            // lower after each row by its height plus spacing. The title sits at -28, the privacy
            // line at -76.2 (after 44.2 + 4), and the chips at -112.7 (after 22.5 + 14).
            const float margin = Ui_BugReport.Pad, gap = Ui_BugReport.RowGap;
            float innerW = size.x - margin * 2;
            float cursor = -margin;

            var title = UiKit.Text(_panelRoot, "Title", new Vector2(innerW, 44.2f),
                Ui_BugReport.TitleFontSize, Ui_BugReport.TitleColor, TextAlignmentOptions.Top, FontStyles.Bold);
            UiKit.Place(title.rectTransform, new Vector2(0.5f, 1), new Vector2(0, cursor));
            title.text = Ui_BugReport.Title;
            cursor -= 44.2f + 4;

            var privacy = UiKit.Text(_panelRoot, "Privacy", new Vector2(innerW, 22.5f),
                Ui_BugReport.PrivacyFontSize, Ui_BugReport.PrivacyColor, TextAlignmentOptions.Top, FontStyles.Normal);
            UiKit.Place(privacy.rectTransform, new Vector2(0.5f, 1), new Vector2(0, cursor));
            privacy.text = Ui_BugReport.PrivacyLine;
            cursor -= 22.5f + gap;

            var cats = new[] { Ui_BugReport.CatEffect, Ui_BugReport.CatBroke, Ui_BugReport.CatLag, Ui_BugReport.CatSurprise };
            // Two columns with a 10-unit gap between them: each chip is half of innerW minus the
            // gap, and the centers at ±(chipW + 10) / 2 leave the inner edges exactly 10 apart.
            // Rows step 50 for 40-high chips, so i = 3 lands in the right column, one row down.
            float chipW = (innerW - Ui_BugReport.ChipGap) * 0.5f;
            for (int i = 0; i < 4; i++)
            {
                int col = i % 2, row = i / 2;
                float x = (col == 0 ? -1f : 1f) * (chipW + Ui_BugReport.ChipGap) * 0.5f;
                float y = cursor - row * (Ui_BugReport.ChipHeight + Ui_BugReport.ChipGap);

                var chip = UiKit.Panel(_panelRoot, "Chip" + i, new Vector2(chipW, Ui_BugReport.ChipHeight),
                    Ui_BugReport.ChipColor, CampfireCards.Art.Shapes.Panel);
                chip.type = Image.Type.Sliced;
                UiKit.Place(chip.rectTransform, new Vector2(0.5f, 1), new Vector2(x, y));
                chip.raycastTarget = true;

                var label = UiKit.Text(chip.transform, "Label", new Vector2(chipW - Ui_BugReport.ChipPadding * 2f, Ui_BugReport.ChipHeight),
                    Ui_BugReport.ChipFontSize, Ui_BugReport.ChipTextColor, TextAlignmentOptions.Center, FontStyles.Normal);
                UiKit.Place(label.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
                UiKit.AutoSize(label, 12);
                label.text = cats[i];

                var button = chip.gameObject.AddComponent<Button>();
                button.targetGraphic = chip;
                // A per-iteration copy, because the lambdas would otherwise all share the loop
                // variable i and see its final value 4.
                int index = i;
                // The click edits the static draft directly, so the choice outlives closing the
                // form.
                button.onClick.AddListener(() => { _draftCats[index] = !_draftCats[index]; StyleChip(index); });
                _chipImages[i] = chip;
                _chipTexts[i] = label;
            }
            // 90 covers both chip rows: the 50 row step plus the 40 chip height.
            cursor -= Ui_BugReport.ChipHeight * 2f + Ui_BugReport.ChipGap + gap;

            var commentLabel = UiKit.Text(_panelRoot, "CommentLabel", new Vector2(innerW, 23.8f),
                17, Ui_BugReport.TitleColor, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            UiKit.Place(commentLabel.rectTransform, new Vector2(0.5f, 1), new Vector2(0, cursor));
            commentLabel.text = Ui_BugReport.CommentLabel;
            cursor -= 23.8f + 4;

            // The input and toggle builders return their heights so the cursor can move past them.
            float boxH = BuildInput(innerW, cursor);
            cursor -= boxH + gap;

            float toggleH = BuildLogToggle(innerW, cursor);
            cursor -= toggleH + gap;

            // Send and Cancel are 180 wide, centered 100 either side of the middle, which leaves a
            // 20-unit gap between them. The 60 step below is the 52 button height plus 8.
            float offset = (Ui_BugReport.ButtonWidth + Ui_BugReport.ButtonGap) * 0.5f;
            BuildButton("Send", Ui_BugReport.SendLabel, Ui_BugReport.SendColor, new Vector2(-offset, cursor), () => Submit(), true);
            BuildButton("Cancel", Ui_BugReport.CancelLabel, Ui_BugReport.CancelColor, new Vector2(offset, cursor), () => CloseFromInput(), false);
            cursor -= 60f;

            // Empty until Submit reports a validation, cooldown or failure message; OpenWindow
            // clears it again.
            _status = UiKit.Text(_panelRoot, "Status", new Vector2(innerW, 24), 15,
                Ui_CardEffects.BadColor, TextAlignmentOptions.Top, FontStyles.Normal);
            UiKit.Place(_status.rectTransform, new Vector2(0.5f, 1), new Vector2(0, cursor));
            _status.text = "";

            // Built hidden; the form is only shown through OpenWindow.
            gameObject.SetActive(false);
        }

        float BuildInput(float width, float top)
        {
            const float height = Ui_BugReport.CommentHeight, inset = 10f;
            var box = UiKit.Panel(_panelRoot, "CommentBox", new Vector2(width, height),
                Ui_BugReport.FieldColor, CampfireCards.Art.Shapes.Panel);
            box.type = Image.Type.Sliced;
            UiKit.Place(box.rectTransform, new Vector2(0.5f, 1), new Vector2(0, top));
            box.raycastTarget = true;

            // Text and placeholder share a viewport inset 10 on each side, and RectMask2D clips
            // long text to the box.
            var viewport = UiKit.Node(box.transform, "Viewport", new Vector2(width - inset * 2, height - inset * 2));
            var viewRect = UiKit.Rect(viewport);
            viewport.AddComponent<RectMask2D>();

            var text = UiKit.Text(viewport.transform, "Text", new Vector2(width - inset * 2, height - inset * 2),
                Ui_BugReport.CommentFontSize, Ui_BugReport.TextColor, TextAlignmentOptions.TopLeft, FontStyles.Normal);
            // Rich text is off, so typed angle brackets show literally instead of being read as
            // markup.
            text.richText = false;
            text.overflowMode = TextOverflowModes.Overflow;
            var placeholder = UiKit.Text(viewport.transform, "Placeholder", new Vector2(width - inset * 2, height - inset * 2),
                Ui_BugReport.CommentFontSize, Ui_BugReport.PrivacyColor, TextAlignmentOptions.TopLeft, FontStyles.Italic);
            placeholder.richText = false;
            placeholder.text = Ui_BugReport.Placeholder;

            _input = box.gameObject.AddComponent<TMP_InputField>();
            _input.targetGraphic = box;
            _input.textViewport = viewRect;
            _input.textComponent = text;
            _input.placeholder = placeholder;
            _input.lineType = TMP_InputField.LineType.MultiLineNewline;
            // The comment is capped at 500 characters.
            _input.characterLimit = Mathf.RoundToInt(Ui_BugReport.CommentLimit);
            // Focusing keeps the existing draft unselected, and Escape does not revert it.
            _input.onFocusSelectAll = false;
            _input.restoreOriginalTextOnEscape = false;
            _input.customCaretColor = true;
            _input.caretColor = Ui_BugReport.TextColor;
            _input.selectionColor = new Color(1f, 1f, 1f, 0.25f);
            // The field's font asset follows the text component's font when one is set.
            if (text.font != null) _input.fontAsset = text.font;
            // Every edit goes straight into the static draft. OpenWindow restores the text with
            // SetTextWithoutNotify, which does not fire this listener.
            _input.onValueChanged.AddListener(v => _draft = v);
            return height;
        }

        float BuildLogToggle(float width, float top)
        {
            const float height = 32f;
            // The row is a fully transparent panel so the whole line, label included, is
            // clickable.
            var row = UiKit.Panel(_panelRoot, "LogToggle", new Vector2(width, height), new Color(1, 1, 1, 0));
            UiKit.Place(row.rectTransform, new Vector2(0.5f, 1), new Vector2(0, top));
            row.raycastTarget = true;

            var box = UiKit.Panel(row.transform, "Box", Vector2.one * Ui_BugReport.CheckSize, Ui_BugReport.FieldColor, CampfireCards.Art.Shapes.Panel);
            box.type = Image.Type.Sliced;
            UiKit.Place(box.rectTransform, new Vector2(0, 0.5f), new Vector2(13, 0));

            _check = UiKit.Text(box.transform, "Mark", Vector2.one * Ui_BugReport.CheckSize, 20.8f, Ui_BugReport.ChipOnColor,
                TextAlignmentOptions.Center, FontStyles.Bold);
            UiKit.Place(_check.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0, 1f));
            _check.text = "x";

            var label = UiKit.Text(row.transform, "Label", new Vector2(width - Ui_BugReport.CheckSize - 12, height),
                Ui_BugReport.ToggleFontSize, Ui_BugReport.ChipTextColor, TextAlignmentOptions.Left, FontStyles.Normal);
            UiKit.Place(label.rectTransform, new Vector2(0, 0.5f), new Vector2(38, 0));
            label.text = Ui_BugReport.LogToggle;

            var button = row.gameObject.AddComponent<Button>();
            // No color transition; the check mark's visibility is the only sign of the state.
            button.transition = Selectable.Transition.None;
            button.onClick.AddListener(() =>
            {
                _draftLog = !_draftLog;
                // The "x" mark shows while the log is attached.
                _check.gameObject.SetActive(_draftLog);
            });
            return height;
        }

        void BuildButton(string name, string label, Color color, Vector2 pos, Action onClick, bool bold)
        {
            var button = UiKit.Panel(_panelRoot, name, new Vector2(Ui_BugReport.ButtonWidth, Ui_BugReport.ButtonHeight), color, CampfireCards.Art.Shapes.Panel);
            button.type = Image.Type.Sliced;
            UiKit.Place(button.rectTransform, new Vector2(0.5f, 1), pos);
            button.raycastTarget = true;

            // bold picks both the on-text color and the bold style; only Send uses it.
            var text = UiKit.Text(button.transform, "Label", new Vector2(Ui_BugReport.ButtonWidth, Ui_BugReport.ButtonHeight),
                Ui_BugReport.ButtonFontSize, bold ? Ui_BugReport.ChipOnTextColor : Ui_BugReport.ChipTextColor,
                TextAlignmentOptions.Center, bold ? FontStyles.Bold : FontStyles.Normal);
            UiKit.Place(text.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
            text.text = label;

            var sel = button.gameObject.AddComponent<Button>();
            sel.targetGraphic = button;
            sel.onClick.AddListener(() => onClick());
        }

        // ------------------------------------------------------------------
        //  Open / state
        // ------------------------------------------------------------------

        void OpenWindow()
        {
            // Open runs only when closed, but the rest runs on every call and refreshes layout and
            // state.
            if (!isOpen) OpenMethod.Invoke(this, null);
            _openedFrame = Time.frameCount;

            var screen = UiKit.CanvasSize;
            var size = Ui_BugReport.Size;
            // Shrinks the panel to fit the canvas with 40 units spare on each side, and never
            // enlarges it. With a 700-high panel on a 600-high canvas, for example, the scale is
            // (600 - 80) / 700 ≈ 0.74.
            float scale = Mathf.Min(1f, (screen.x - UiTiming.SafeMargin * 2f) / size.x, (screen.y - UiTiming.SafeMargin * 2f) / size.y);
            _panelRoot.localScale = Vector3.one * scale;

            // Restores chips, check mark and text from the static draft, so a reopened form shows
            // what was left.
            for (int i = 0; i < 4; i++) StyleChip(i);
            _check.gameObject.SetActive(_draftLog);
            _status.text = "";

            _input.SetTextWithoutNotify(_draft);
            // Focuses the comment box so typing starts at once.
            _input.Select();
            _input.ActivateInputField();
        }

        void StyleChip(int i)
        {
            bool on = _draftCats[i];
            _chipImages[i].color = on ? Ui_BugReport.ChipOnColor : Ui_BugReport.ChipColor;
            _chipTexts[i].color = on ? Ui_BugReport.ChipOnTextColor : Ui_BugReport.ChipTextColor;
        }

        protected override void Update()
        {
            base.Update();
            // Nothing happens while closed or on the opening frame.
            if (!isOpen || Time.frameCount == _openedFrame) return;

            // While the field has focus, the report key types a letter into the text - but if the
            // key doesn't produce text with the current layout it still closes the form.
            bool typing = _input != null && _input.isFocused &&
                          Controls.ProducesText(Controls.Act.BugReport);
            // Outside typing, the report key closes the form just like cancel.
            if (!typing && Controls.WasPressed(Controls.Act.BugReport))
            {
                CloseFromInput();
                return;
            }

            if (CancelPressed()) CloseFromInput();
        }

        static bool CancelPressed()
        {
            // An exception from the game's input handler counts as not pressed.
            try
            {
                return UIInputHandler.action_cancel != null && UIInputHandler.action_cancel.WasPressedThisFrame();
            }
            catch { return false; }
        }

        internal void CloseFromInput()
        {
            // One close per frame, so two input paths in the same frame don't both run.
            if (Time.frameCount == _backFrame) return;
            _backFrame = Time.frameCount;
            // Don't let this same Esc/B also back out of the Pause menu it opened from.
            try
            {
                // Wrapped in try so a missing character or input never stops the form from
                // closing.
                var ch = Character.localCharacter;
                if (ch != null && ch.input != null) ch.input.pauseWasPressed = false;
            }
            catch { }
            HideNow();
        }

        public void HideNow()
        {
            // Does nothing when already closed, so repeated calls have no effect.
            if (!isOpen) return;
            CloseMethod.Invoke(this, null);
        }

        // ------------------------------------------------------------------
        //  Submission
        // ------------------------------------------------------------------

        void Submit()
        {
            // A comment of only whitespace counts as empty.
            string comment = _draft.Trim();
            bool hasCategory = false;
            foreach (bool c in _draftCats) if (c) hasCategory = true;
            // A report needs at least a comment or a category.
            if (comment.Length == 0 && !hasCategory)
            {
                Status(Ui_BugReport.EmptyToast);
                return;
            }

            // For example, if sending is allowed from 130 s and the time is 112.4 s, wait is 17.6
            // and the message says 18 seconds.
            float wait = _nextSendAllowed - Time.unscaledTime;
            if (wait > 0f)
            {
                Status(string.Format(Ui_BugReport.WaitToast, Mathf.CeilToInt(wait)));
                return;
            }

            // The JSON is built before the draft is cleared, because BuildReport reads _draftCats.
            string json = BuildJsonWithinBudget(comment);
            // A copy of the categories, so SendRoutine can restore them after ClearDraft.
            var cats = (bool[])_draftCats.Clone();

            // Override wins, then the baked endpoint; nothing to send to falls back to disk.
            string endpoint = Plugin.ReportEndpoint != null ? (Plugin.ReportEndpoint.Value ?? "").Trim() : "";
            if (endpoint.Length == 0) endpoint = "https://bugreports.example/report";
            bool local = endpoint.Length == 0 || endpoint.Equals("local", StringComparison.OrdinalIgnoreCase);
            if (!local && !endpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
                !endpoint.StartsWith("http://localhost", StringComparison.OrdinalIgnoreCase) &&
                !endpoint.StartsWith("http://127.0.0.1", StringComparison.OrdinalIgnoreCase))
            {
                Plugin.Log.LogWarning("Reporting.Endpoint must be https:// (http:// only for localhost tests); " +
                                      "saving the report locally instead.");
                local = true;
            }

            if (local)
            {
                string file;
                // If saving fails, the form stays open with the draft intact and no cooldown
                // starts.
                if (!TrySaveLocal(json, out file))
                {
                    Status(Ui_BugReport.KeptText);
                    return;
                }
                ClearDraft();
                _nextSendAllowed = Time.unscaledTime + SendCooldownSeconds;
                CloseFromInput();
                Hud.Toast(string.Format(Ui_BugReport.SavedToast, file), true);
                return;
            }

            // The draft is cleared and the cooldown starts before the post finishes; SendRoutine
            // puts them back if both sending and saving fail.
            ClearDraft();
            _nextSendAllowed = Time.unscaledTime + SendCooldownSeconds;
            CloseFromInput();
            // Run on the plugin's component because coroutines stop when their GameObject is
            // deactivated, and this screen is hidden right above.
            Plugin.Instance.StartCoroutine(SendRoutine(endpoint, json, comment, cats));
        }

        void Status(string message)
        {
            // The null check covers calls made before Build has created the label.
            if (_status != null) _status.text = message;
        }

        /// <summary>
        /// Clears the text and categories but keeps the log choice.
        /// </summary>
        static void ClearDraft()
        {
            _draft = "";
            for (int i = 0; i < _draftCats.Length; i++) _draftCats[i] = false;
        }

        // Stay under 900 000 bytes of body: the attached log tail shrinks step by step until
        // the report fits; the comment is never cut.
        string BuildJsonWithinBudget(string comment)
        {
            // Tail sizes are tried from largest to none. For example, if a 200 000-character log
            // gives 950 000 bytes, 100 000 is tried next; 0 leaves the log out. If even that is
            // over budget, the last JSON is returned as it is.
            int[] tails = { 200000, 100000, 50000, 0 };
            string json = null;
            foreach (int tail in tails)
            {
                json = ReportJson.Build(BuildReport(comment, tail));
                // The budget is counted in UTF-8 bytes, not characters.
                if (Encoding.UTF8.GetByteCount(json) <= 900000) return json;
            }
            return json;
        }

        Report BuildReport(string comment, int logTailChars)
        {
            // Players starts at 1 and is replaced by the room's count when in a room. Each lookup
            // below has its own try, so one failure leaves a field at its default rather than
            // losing the report.
            var report = new Report
            {
                ModVersion = "0.9.7",
                Balance = 17,
                UtcTime = DateTime.UtcNow.ToString("o"),
                InstallId = Plugin.InstallId != null ? Plugin.InstallId.Value : "",
                Comment = comment,
                IsHost = NetSend.IsHost,
                Players = 1
            };

            // Client's game version, trimmed before the "--" suffix.
            try
            {
                string full = Application.version ?? "";
                // The cut is made only when "--" appears after the first character. For example,
                // "1.2.3--x" becomes "1.2.3", while a string starting with "--" is kept whole.
                int dash = full.IndexOf("--", StringComparison.Ordinal);
                report.GameVersion = dash > 0 ? full.Substring(0, dash) : full;
            }
            catch { }

            try { report.Scene = SceneManager.GetActiveScene().name; } catch { }
            try
            {
                if (PhotonNetwork.CurrentRoom != null) report.Players = PhotonNetwork.CurrentRoom.PlayerCount;
            }
            catch { }

            var settings = CardSettings.Current;
            report.DrawbacksEnabled = settings.DrawbacksEnabled;
            report.BenefitStrength = settings.BenefitStrength;
            for (int i = 0; i < 4; i++) if (_draftCats[i]) report.Categories.Add(CategoryKeys[i]);

            int me = NetSend.LocalActor;
            // Own deck, at most 128 card ids.
            foreach (byte id in Effects.CardsOf(me))
            {
                if (report.Deck.Count >= 128) break;
                report.Deck.Add(id);
            }
            foreach (var kv in Effects.CardsByActor)
            {
                // Other players with non-empty decks are added as bare id lists without their
                // actor numbers, up to 16 decks of at most 128 ids each.
                if (kv.Key == me || kv.Value.Count == 0 || report.TeamDecks.Count >= 16) continue;
                var deck = new System.Collections.Generic.List<int>();
                foreach (byte id in kv.Value)
                {
                    if (deck.Count >= 128) break;
                    deck.Add(id);
                }
                report.TeamDecks.Add(deck);
            }

            // The log is only added when the player left attaching on and this budget step allows
            // a tail.
            if (_draftLog && logTailChars > 0) report.Log = CollectLog(logTailChars);
            return report;
        }

        static string CollectLog(int maxChars)
        {
            try
            {
                string path = Path.Combine(Paths.BepInExRootPath, "LogOutput.log");
                if (!File.Exists(path)) return null;

                string raw;
                // ReadWrite sharing lets the file open while the logger still has it open for
                // writing.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Reads at most the last 400 000 bytes; Tail then trims the text to maxChars.
                    fs.Seek(Math.Max(0L, fs.Length - 400000L), SeekOrigin.Begin);
                    using (var sr = new StreamReader(fs)) raw = sr.ReadToEnd();
                }

                // Names to remove are NetSend's seen names plus the room players, the local
                // nickname and the character name. A failure while collecting leaves whatever was
                // gathered so far.
                var extra = NetSend.SeenNames();
                try
                {
                    foreach (var p in PhotonNetwork.PlayerList)
                        if (p != null && !string.IsNullOrEmpty(p.NickName)) extra.Add(p.NickName);
                    if (!string.IsNullOrEmpty(PhotonNetwork.NickName)) extra.Add(PhotonNetwork.NickName);
                    var ch = Character.localCharacter;
                    if (ch != null && !string.IsNullOrEmpty(ch.characterName)) extra.Add(ch.characterName);
                }
                catch { }
                // The OS user name is also passed to Scrub along with the extra names.
                return LogScrub.Scrub(LogScrub.Tail(raw, maxChars), Environment.UserName, extra);
            }
            catch (Exception e)
            {
                Plugin.Verbose("log attach failed: " + e.Message);
                // Any failure means the report goes out without a log.
                return null;
            }
        }

        static IEnumerator SendRoutine(string endpoint, string json, string comment, bool[] cats)
        {
            // The using block disposes the request on every exit, including the yield breaks.
            using (var req = new UnityWebRequest(endpoint, "POST"))
            {
                req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                req.downloadHandler = new DownloadHandlerBuffer();
                req.SetRequestHeader("Content-Type", "application/json");
                req.SetRequestHeader("X-CC-Mod", "CampfireCards/" + Plugin.Version);
                req.timeout = 15;

                yield return req.SendWebRequest();

                // Success needs both a Success result and a 2xx status code.
                if (req.result == UnityWebRequest.Result.Success && req.responseCode >= 200 && req.responseCode < 300)
                {
                    Hud.Toast(Ui_BugReport.SentToast, false);
                    // The logged size is in characters, not bytes.
                    Plugin.Verbose("bug report sent (" + json.Length + " chars)");
                    yield break;
                }

                Plugin.Log.LogWarning("Bug report post failed (" + req.responseCode + " " + req.error + "); saving locally.");
                string file;
                if (TrySaveLocal(json, out file))
                {
                    Hud.Toast(string.Format(Ui_BugReport.FailedToast, file), true);
                    yield break;
                }

                // The old draft is put back only if the player hasn't started a new one since, so
                // newer text is never overwritten.
                if (_draft.Length == 0)
                {
                    _draft = comment;
                    for (int i = 0; i < cats.Length && i < _draftCats.Length; i++) _draftCats[i] = cats[i];
                }
                // The cooldown is lifted so the player can retry at once.
                _nextSendAllowed = 0f;
                Hud.Toast(Ui_BugReport.KeptText, true);
            }
        }

        static bool TrySaveLocal(string json, out string name)
        {
            try
            {
                // Saves to a reports folder under the plugin directory, or under the current
                // directory when that is null.
                string dir = Path.Combine(Plugin.PluginDir ?? ".", "reports");
                Directory.CreateDirectory(dir);
                // Names use local time to the second.
                name = "report-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".json";
                File.WriteAllText(Path.Combine(dir, name), json);
                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Bug report could not be saved: " + e.Message);
                // On failure the name is null and the caller shows a message instead.
                name = null;
                return false;
            }
        }
    }

}

/*
 * Shows one reusable full-screen window that lays out a set of card ids as clickable faces, in
 * three roles: a timed pick reported through PickSession, a give-up prompt whose choice goes to a
 * caller's callback, and a show-only reveal that closes on click, cancel or timeout. Show,
 * ShowSacrifice and ShowReveal set the title and pass to Open, which rebuilds the cards, sizes the
 * grid, wires explicit navigation and starts the slide-in animation. Update then refreshes the
 * subtitle, fires timeouts and unlocks a pick the host never confirmed. A give-up prompt that
 * collides with an open pick is parked in the pending fields, and HideNow reopens it.
 * CardPresentation builds card ability and bonus text from the current key labels and settings.
 */
using System;
using System.Reflection;
using CampfireCards.Cards;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CampfireCards.Ui
{
    /// <summary>
    /// The fan of cards players choose between: on pick prompts, when giving one up to
    /// Mountain's Bargain, and for bonus cards they already own.
    /// A Mountain's Bargain prompt picks at random if the player doesn't answer in time.
    /// </summary>
    public class CardPicker : MenuWindow
    {
        /// <summary>Backend role for one generic presentation surface.</summary>
        public enum Mode { Pick, Sacrifice, Reveal }

        /// <summary>
        /// Stays null until Ensure runs, so every static helper checks it first.
        /// </summary>
        public static CardPicker Instance { get; private set; }

        // MenuWindow.Open/Close are protected; cache them once to open and close this window.
        private static readonly MethodInfo OpenMethod = AccessTools.Method(typeof(MenuWindow), "Open");
        private static readonly MethodInfo CloseMethod = AccessTools.Method(typeof(MenuWindow), "Close");

        private TextMeshProUGUI _title, _subtitle;
        private TextMeshProUGUI _brandName;
        private RectTransform _brandLogo, _brandSticker;
        /// <summary>
        /// Stays false until PlaceBranding measures a real text width, so Update retries the
        /// placement on each frame while the window is open.
        /// </summary>
        private bool _brandPlaced;
        private RectTransform _fan;
        private GridLayoutGroup _grid;
        /// <summary>
        /// The slot objects, in the same order as _buttons, so index i in both lists is the same
        /// card; navigation and the slide-in rely on that.
        /// </summary>
        private readonly System.Collections.Generic.List<GameObject> _cards = new();
        private readonly System.Collections.Generic.List<Button> _buttons = new();
        /// <summary>
        /// Measured on the unscaled clock, so Time.timeScale changes do not stretch or freeze the
        /// countdown.
        /// </summary>
        private float _deadline;
        private bool _hasTimer;

        private static readonly int MaxPerRow = Mathf.RoundToInt(Generated.Ui_Fan.MaxPerRow);   // two fan rows only on the largest hands; normal picks are one row.
        /// <summary>
        /// Blocks further Choose calls for the current prompt; in Pick mode Update clears it again
        /// if the host has not answered by _pendingUntil.
        /// </summary>
        private bool _picked;
        private float _pendingUntil;
        /// <summary>
        /// Switches the pick subtitle to the "no answer" wording; Open and a successful pick clear
        /// it.
        /// </summary>
        private bool _retry;

        /// <summary>
        /// Choose compares this array by reference to tell whether the prompt was replaced while a
        /// pick was being sent.
        /// </summary>
        private byte[] _hand;
        /// <summary>
        /// Callback of the open give-up prompt; Choose takes and nulls it before invoking, so it
        /// fires at most once.
        /// </summary>
        private Action<byte> _onSacrifice;
        private byte[] _pendingSacrifice;              // Mountain pick raced the pick prompt: shown after it closes
        private Action<byte> _pendingSacrificeCallback;
        public Mode Current { get; private set; }

        // MenuWindow supplies the window lifecycle, cursor ownership, and single-player pause.
        public override bool openOnStart => false;                     // the picker object gets activated deliberately
        public override bool selectOnOpen => true;                      // controller focus goes to the first card
        /// <summary>
        /// Null when there are no cards, so nothing is selected on open.
        /// </summary>
        public override Selectable objectToSelectOnOpen => _buttons.Count > 0 ? _buttons[0] : null;
        public override bool closeOnPause => false;
        public override bool closeOnUICancel => false;                 // no accidental close on UI cancel
        public override bool blocksPlayerInput => true;                // while a pick is open the campfire item and grab can't trigger
        public override bool showCursorWhileOpen => true;              // cards are clicked
        public override bool autoHideOnClose => true;
        public override GameObject panel => gameObject;                // this window is its own panel

        /// <summary>Created once and parked: cheaper than rebuilding a UI tree per pick.</summary>
        public static CardPicker Ensure()
        {
            if (Instance != null) return Instance;
            // the RectTransform is there before Awake, which is what fullScreenMenu hooks on
            var go = new GameObject("PickerWindow", typeof(RectTransform));
            // Passing false keeps the new object in canvas layout space instead of keeping its
            // world position.
            go.transform.SetParent(UiKit.Canvas.transform, false);
            UiKit.Stretch(UiKit.Rect(go));
            // Deactivated before the component is added, so the window starts hidden and Unity
            // defers its Awake until the object is activated.
            go.SetActive(false);
            Instance = go.AddComponent<CardPicker>();
            // The static tree is built only here; each Open rebuilds only the cards.
            Instance.Build();
            return Instance;
        }

        // Hides the generic picker to make room for another prompt; a Mountain's Bargain prompt stays.
        public static void HideIfOpen()
        {
            if (Instance == null || !Instance.isOpen) return;
            if (Instance.Current == Mode.Sacrifice) return;   // owns saved state; alarm prompts coexist
            // HideNow can immediately open a give-up prompt that was parked behind this window.
            Instance.HideNow();
        }

        // The session ended: drop everything queued and close.
        public static void HideAll()
        {
            if (Instance == null) return;
            Instance._pendingSacrifice = null; // a late answer must not revive a dead session
            Instance._pendingSacrificeCallback = null;
            Instance._onSacrifice = null;
            // Goes straight to Close instead of HideNow; the pending fields were cleared above, so
            // nothing would be reopened either way.
            if (Instance.isOpen) CloseMethod.Invoke(Instance, null);   // MenuWindow close path
        }

        /// <summary>
        /// Children are created back to front: the backdrop comes first, so the title, fan and
        /// cards drawn after it sit on top and take clicks before it does.
        /// </summary>
        private void Build()
        {
            // backdrop dims the world; a click there closes the current reveal.
            var backdrop = UiKit.Panel(transform, "Backdrop", Vector2.zero, Generated.Ui_PickerWindow.Backdrop);
            UiKit.Stretch(backdrop.rectTransform);
            // Clicks on empty screen space land on the backdrop instead of passing through to the
            // world.
            backdrop.raycastTarget = true;
            backdrop.gameObject.AddComponent<BackdropClick>().OnClick = () =>
            {
                // Only a reveal closes this way; pick and give-up prompts ignore clicks outside
                // the cards.
                if (isOpen && Current == Mode.Reveal) HideNow();
            };
            BuildBranding();

            _title = UiKit.Text(transform, "Title", Generated.Ui_Title.Size, Generated.Ui_Title.FontSize, Generated.Ui_Title.Color, TextAlignmentOptions.Center, FontStyles.Bold | FontStyles.UpperCase);
            UiKit.Place(_title.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, Generated.Ui_Title.Y));
            UiKit.AutoSize(_title, Generated.Ui_Title.MinFontSize);
            _subtitle = UiKit.Text(transform, "Subtitle", Generated.Ui_Subtitle.Size, Generated.Ui_Subtitle.FontSize, Generated.Ui_Subtitle.Color, TextAlignmentOptions.Center, FontStyles.Normal);
            UiKit.Place(_subtitle.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, Generated.Ui_Subtitle.Y));

            // card strip, laid out every pick
            var fan = UiKit.Node(transform, "Fan", Generated.Ui_Fan.Size);
            _fan = UiKit.Rect(fan);
            _fan.anchoredPosition = new Vector2(0f, Generated.Ui_Fan.OneRowY);
            _grid = fan.AddComponent<GridLayoutGroup>();
            _grid.cellSize = Generated.Ui_Card.Size;
            // LayoutFan uses the same Ui_Fan.Spacing in its size math.
            _grid.spacing = new Vector2(Generated.Ui_Fan.Spacing, Generated.Ui_Fan.Spacing);
            _grid.childAlignment = TextAnchor.MiddleCenter;
            // The column count itself is set on each pick by LayoutFan.
            _grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        }

        // --- public entry points: the window and its options, card face, then the animation ---

        /// <summary>Player window pick, with a host-owned timer and a random fallback at the deadline.</summary>
        public void Show(byte reason, byte[] hand, float timeoutSeconds, Mode mode = Mode.Pick)
        {
            // Mountain's Bargain owns the window when the prompt arrives: park it and show after.
            if (isOpen && Current == Mode.Sacrifice)
            {
                // The hand and callback of the open give-up prompt are parked, and the live
                // callback is cleared, so the pick that replaces it can't trigger it; HideNow
                // shows the parked prompt again when the pick closes.
                _pendingSacrifice = _hand;
                _pendingSacrificeCallback = _onSacrifice;
                _onSacrifice = null;
            }
            // the window header names what triggered it
            _title.text = reason == 0 ? Generated.Ui_Title.OpeningTitle : Generated.Ui_Title.CampfireTitle;
            Open(hand, timeoutSeconds, mode);
        }

        /// <summary>Mountain's Bargain: give one card up for the rest of the run.</summary>
        public void ShowSacrifice(byte[] cards, Action<byte> onChosen)
        {
            // Empty input or a missing callback is ignored and no window opens.
            if (cards == null || cards.Length == 0 || onChosen == null) return;
            // While a pick is open, the ultimatum is only stored; a second one arriving during the
            // same pick overwrites the first stored prompt.
            if (isOpen && Current == Mode.Pick)
            {
                // Keep keyboard/controller ownership on the window the player opened first. The
                // ultimatum is stashed and shown once the pick closes.
                _pendingSacrifice = cards;
                _pendingSacrificeCallback = onChosen;
                Hud.ShowPrompt(string.Format(Generated.Ui_Prompt.GiveUpLaterTemplate, Deck.NameOfAbility("MountainsBargain")));
                return;
            }
            _onSacrifice = onChosen;
            _title.text = string.Format(Generated.Ui_Title.SacrificeTitle, Deck.NameOfAbility("MountainsBargain"));
            // A zero or negative timeout makes Open treat the prompt as untimed.
            float timeout = PickSession.TimeoutSeconds;
            Open(cards, timeout, Mode.Sacrifice);
            // Clears the HUD line that announced a deferred ultimatum.
            Hud.HidePrompt();
        }

        /// <summary>Show-only cards the player already owns: Glen's hunt bonus. Does not end the
        /// current pick; the cards stay up until the player clicks them away or they time out.</summary>
        public void ShowReveal(byte[] cards)
        {
            if (cards == null || cards.Length == 0) return;
            // An open pick or ultimatum owns the window until answered: a hunt found mid-prompt
            // still counts, but its popup must not hijack the input.
            if (isOpen && Current != Mode.Reveal) return;
            _title.text = Generated.Ui_Title.BonusTitle;
            // Reveals always close on their own after eight seconds.
            Open(cards, Generated.UiTiming.RevealSeconds, Mode.Reveal);
        }

        private void Open(byte[] hand, float timeoutSeconds, Mode mode)
        {
            Current = mode;
            _hand = hand;
            _picked = false;
            _retry = false;
            // Any non-positive timeout disables the countdown text and the random pick.
            _hasTimer = timeoutSeconds > 0f;
            // fit titles to the current canvas width
            _title.rectTransform.sizeDelta = new Vector2(
                UiKit.FitWidth(Generated.Ui_Title.Size.x), Generated.Ui_Title.Size.y);
            _subtitle.rectTransform.sizeDelta = new Vector2(
                UiKit.FitWidth(Generated.Ui_Subtitle.Size.x), Generated.Ui_Subtitle.Size.y);
            // Set even when untimed; Update then reads it only for the reveal close.
            _deadline = Time.unscaledTime + timeoutSeconds;

            // Destroy takes effect at the end of the frame, but the lists are cleared now, so the
            // new cards never mix with the old ones.
            foreach (var c in _cards) Destroy(c);
            _cards.Clear();
            _buttons.Clear();
            // one Open covers cursor, canvas, input block, and single-player pause for every card.
            if (!isOpen) OpenMethod.Invoke(this, null);

            // BuildCard appends each button in hand order, keeping _cards and _buttons aligned.
            foreach (var id in hand) _cards.Add(BuildCard(id));
            // LayoutFan returns the column count that the navigation grid needs.
            WireNavigation(LayoutFan(hand.Length));
            // keyboard/controller focus to a card, so directional navigation works
            if (_buttons.Count > 0)
            {
                // If selection fails, only a warning is logged; the cards stay clickable with the
                // mouse.
                try { UIInputHandler.SetSelectedObject(_buttons[0].gameObject); }
                catch (Exception e) { Plugin.Log.LogWarning("controller selection skipped: " + e.Message); }
            }
            Art.Sfx.Play(Generated.Ui_PickerWindow.SoundOn, 1f);
            StartCoroutine(SlideIn());
        }

        // Grid navigation is laid out explicitly instead of left to Unity's automatic guess. Rows do
        // not wrap sideways, and the lower row mirrors any upper-row gap left by a shorter final row.
        private void WireNavigation(int cols)
        {
            // Each button gets explicit neighbours, computed from its row and column in the fan
            // grid.
            int n = _buttons.Count;
            for (int i = 0; i < n; i++)
            {
                int r = i / cols, c = i % cols;
                var nav = new Navigation { mode = Navigation.Mode.Explicit };
                // The first card in a row has no left neighbour, so focus never wraps to the end
                // of the previous row.
                nav.selectOnLeft = c > 0 ? _buttons[i - 1] : null;
                nav.selectOnRight = c < cols - 1 && i + 1 < n ? _buttons[i + 1] : null;
                nav.selectOnUp = r > 0 ? _buttons[i - cols] : null;
                // With 7 cards in 4 columns, card 3 has no card directly below (index 7), but row
                // 1 exists because 4 < 7, so down goes to the last card, 6; card 6 has no right
                // neighbour because index 7 is out of range.
                nav.selectOnDown = i + cols < n ? _buttons[i + cols] : (r + 1) * cols < n ? _buttons[n - 1] : null;
                _buttons[i].navigation = nav;
            }
        }

        // Up to MaxPerRow cards share one row; larger hands split evenly over rows. The fan is
        // scaled down to fit between the title and the bottom edge.
        private int LayoutFan(int n)
        {
            // Without this floor, a hand of 0 would give 0 rows and the next line would divide by
            // zero.
            n = Mathf.Max(1, n);
            // Rows are the ceiling of n / 6, and columns are then spread evenly: 6 cards give 1×6,
            // 7 give 2 rows of 4, and 13 give 3 rows of 5.
            int rows = (n + MaxPerRow - 1) / MaxPerRow;
            int cols = (n + rows - 1) / rows;
            _grid.constraintCount = cols;
            float w = cols * Generated.Ui_Card.Size.x + (cols - 1) * Generated.Ui_Fan.Spacing;
            float h = rows * Generated.Ui_Card.Size.y + (rows - 1) * Generated.Ui_Fan.Spacing;
            _fan.sizeDelta = new Vector2(w, h);
            var canvas = UiKit.CanvasSize;
            // title/subtitle zone above, a small margin below; cards live between them
            float topZone = canvas.y * 0.5f - Generated.Ui_Fan.TitleBand, bottomZone = -canvas.y * 0.5f + Generated.UiTiming.SafeMargin;
            // The 1.08 factor keeps an 8% margin on the fan; the scale is never above 1, so small
            // hands keep their natural size.
            float scale = Mathf.Min(1f, (canvas.x - Generated.UiTiming.SafeMargin * 2f) / (w * Generated.UiTiming.HoverScale), (topZone - bottomZone) / (h * Generated.UiTiming.HoverScale));
            _fan.localScale = Vector3.one * scale;
            float halfH = h * scale * 0.5f;
            // one-row fans keep their established low presentation; two-row fans must fit between both bands
            float baseY = rows > 1 ? Generated.Ui_Fan.RowsY : Generated.Ui_Fan.OneRowY;
            // The fan is centred between the bands when they can't hold it; otherwise the
            // preferred height is clamped so that the scaled fan stays inside both bands.
            if (topZone - bottomZone < 2f * halfH)
                baseY = (topZone + bottomZone) * 0.5f;
            else
                baseY = Mathf.Clamp(baseY, bottomZone + halfH, topZone - halfH);
            _fan.anchoredPosition = new Vector2(0f, baseY);
            return cols;
        }

        /// <summary>Close now; a Mountain's Bargain prompt that waited behind this window opens next.</summary>
        public void HideNow()
        {
            if (!isOpen) return;
            // Closing first means that ShowSacrifice below sees a closed window and opens directly
            // instead of parking the prompt again.
            CloseMethod.Invoke(this, null);   // MenuWindow lifecycle: cursor, input, and in-game pause resume here
            // A Mountain ultimatum that raced an open pick waits until this window closes.
            if (_pendingSacrifice != null)
            {
                var hand = _pendingSacrifice; var callback = _pendingSacrificeCallback;
                // Cleared before the call, so the reopened prompt can't find itself still pending.
                _pendingSacrifice = null; _pendingSacrificeCallback = null;
                ShowSacrifice(hand, callback);
            }
        }

        private void Choose(byte id)
        {
            if (_picked) return;   // double-click / stacked triggers per prompt instance
            Plugin.Log.LogInfo($"Card clicked: {id} ({Deck.NameOf(id)}) mode={Current}");
            switch (Current)
            {
                case Mode.Pick:
                    {
                        // The array reference is kept so the next lines can detect a prompt that
                        // was swapped while LocalPick ran.
                        var hand = _hand;
                        // only lock when the message was actually sent and this prompt is still the one shown.
                        if (!PickSession.LocalPick(id)) break;
                        // Locks only if the window is still open on this same pick after the call.
                        if (!isOpen || Current != Mode.Pick || _hand != hand) break;
                        _picked = true;
                        _retry = false;
                        // The host has five seconds to confirm before Update unlocks the cards for
                        // another try.
                        _pendingUntil = Time.unscaledTime + Generated.UiTiming.PickPendingRetrySeconds;
                        SetPending(id);
                        _subtitle.text = string.Format(Generated.Ui_Subtitle.PendingTemplate, Deck.NameOf(id));
                        break;
                    }
                case Mode.Sacrifice:
                    // The callback is taken and cleared and the window closed before it runs, so
                    // the callback can open a new prompt without this one getting in the way.
                    _picked = true;
                    var callback = _onSacrifice; _onSacrifice = null;
                    Current = Mode.Reveal;   // RPC delivery can take frames: don't re-pick or restash meanwhile
                    HideNow();
                    Art.Sfx.Play("cardPick", 1f);
                    // The random pick in Update reaches the callback through this same path.
                    callback?.Invoke(id);
                    break;
                default:
                    // Clicking any card in a reveal just closes it.
                    HideNow();
                    break;
            }
        }

        // --- presentation ---

        private System.Collections.IEnumerator SlideIn()
        {
            float start = Time.unscaledTime;
            // Total length is 0.35 s plus 0.08 s per card: five cards run for 0.75 s, and card i
            // starts 0.08·i s late.
            while (Time.unscaledTime - start < Generated.UiTiming.FanSlideInSeconds + Generated.UiTiming.CardStaggerSeconds * _cards.Count)
            {
                for (int i = 0; i < _cards.Count; i++)
                {
                    if (_cards[i] == null) continue;
                    float k = Mathf.Clamp01((Time.unscaledTime - start - i * Generated.UiTiming.CardStaggerSeconds) / Generated.UiTiming.FanSlideInSeconds);
                    // Quadratic ease-out: at k = 0.5 the card has covered 0.75 of its path.
                    float y = 1f - (1f - k) * (1f - k);   // ease-out, no overshoot: cards over the outline must never stick out
                    // Only the first child of the slot moves, so the grid cell itself keeps its
                    // place in the layout.
                    var inner = _cards[i].transform.GetChild(0) as RectTransform;
                    // Each card rises from 400 units below its resting place.
                    if (inner != null) inner.anchoredPosition = new Vector2(0f, Mathf.Lerp(Generated.Ui_Fan.SlideFromY, 0f, y));
                }
                yield return null;
            }
            // Snaps every card home in case the last frame stopped short of the end of the curve;
            // destroyed slots compare equal to null and are skipped.
            foreach (var c in _cards)
            {
                var inner = c != null ? c.transform.GetChild(0) as RectTransform : null;
                if (inner != null) inner.anchoredPosition = Vector2.zero;
            }
        }

        // chosen card stays full size; the rest dim until the host confirms. Clearing the choice
        // unlocks the cards and keeps the hover on the selected or pointed-at card.
        private void SetPending(byte? chosen)
        {
            var selectedGo = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            foreach (var c in _cards)
            {
                if (c == null) continue;
                var hover = c.GetComponentInChildren<CardHover>();
                var cg = c.GetComponent<CanvasGroup>();
                // The CanvasGroup is added on the first lock and reused afterwards.
                if (cg == null) cg = c.AddComponent<CanvasGroup>();
                bool isChosen = hover != null && chosen.HasValue && hover.CardId == chosen.Value;
                // With a choice made, every other card fades to 0.35 alpha; clearing the choice
                // restores all cards to full alpha.
                cg.alpha = chosen.HasValue && !isChosen ? Generated.Ui_PickerWindow.DimAlpha : 1f;
                if (hover == null) continue;
                // Unlock asks to keep the hover only when the choice is being cleared and the card
                // is selected or under the mouse.
                if (isChosen) hover.Lock();
                else hover.Unlock(!chosen.HasValue &&
                    (ReferenceEquals(hover.gameObject, selectedGo) || PointerOver(hover.gameObject)));
            }
        }

        private static bool PointerOver(GameObject go)
        {
            // with a gamepad in use, the mouse position doesn't count as hovering.
            if (Controls.UsingGamepad) return false;
            var rt = go.transform as RectTransform;
            var mouse = UnityEngine.InputSystem.Mouse.current;
            return rt != null && mouse != null &&
                   RectTransformUtility.RectangleContainsScreenPoint(rt, mouse.position.ReadValue(), null);
        }

        private void PlaceBranding()
        {
            // With no name text there is nothing to measure, so placement is marked done.
            if (_brandName == null) { _brandPlaced = true; return; }
            _brandName.ForceMeshUpdate();
            float half = _brandName.textBounds.size.x * 0.5f;
            // Before its first layout the text has almost no width; the placement is retried on a
            // later frame.
            if (half <= 1f) return;
            _brandPlaced = true;
            // The 14-unit gap plus half the logo's width of 46 (23) or half the sticker's width of
            // 74 (37) puts each edge 14 units from the text.
            if (_brandLogo != null) _brandLogo.anchoredPosition = new Vector2(-half - Generated.Ui_Branding.LogoGap - Generated.Ui_Branding.LogoSize * 0.5f, 0f);
            if (_brandSticker != null) _brandSticker.anchoredPosition = new Vector2(half + Generated.Ui_Branding.LogoGap + Generated.Ui_Branding.BetaW * 0.5f, Generated.Ui_Branding.BetaLift);
        }

        // name · logo · BETA sticker on one line; the logo and sticker hug the measured text
        private void BuildBranding()
        {
            var strip = UiKit.Node(transform, "Branding", new Vector2(UiKit.FitWidth(Generated.Ui_Branding.Size.x), Generated.Ui_Branding.RowHeight));
            UiKit.Place(UiKit.Rect(strip), new Vector2(0.5f, 1f), new Vector2(0f, -Generated.Ui_Branding.Top));

            var name = UiKit.Text(strip.transform, "Name", new Vector2(900f, Generated.Ui_Branding.RowHeight), Generated.Ui_Branding.FontSize, Generated.Ui_Branding.Color,
                TextAlignmentOptions.Center, FontStyles.Bold | FontStyles.UpperCase);
            UiKit.Place(name.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
            name.text = Generated.Ui_Branding.Title;
            _brandName = name;
            // "CAMPFIRE CARDS" is 14 characters at ~0.28em per glyph, centered. The exact bounds are
            // measured once the text has a mesh (see PlaceBranding).
            float half = Generated.Ui_Branding.Title.Length * Generated.Ui_Branding.FontSize * 0.28f;

            var logoSprite = Art.Logo.Sprite;
            if (logoSprite != null)
            {
                var logo = UiKit.Panel(strip.transform, "Logo", Vector2.one * Generated.Ui_Branding.LogoSize, Color.white, logoSprite);
                logo.preserveAspect = true;
                UiKit.Place(logo.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(-half - Generated.Ui_Branding.LogoGap - Generated.Ui_Branding.LogoSize * 0.5f, 0f));
                _brandLogo = logo.rectTransform;
            }
            // sticker over the letters' corner, rotated at its own tilt
            var sticker = UiKit.Panel(strip.transform, "Beta", new Vector2(Generated.Ui_Branding.BetaW, Generated.Ui_Branding.BetaH), Generated.Ui_Branding.BetaColor, Art.Shapes.Panel);
            sticker.type = Image.Type.Sliced;
            UiKit.Place(sticker.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(half + Generated.Ui_Branding.LogoGap + Generated.Ui_Branding.BetaW * 0.5f, Generated.Ui_Branding.BetaLift));
            // The sticker is tilted 8° about its own centre.
            sticker.rectTransform.localRotation = Quaternion.Euler(0f, 0f, Generated.Ui_Branding.BetaTilt);
            _brandSticker = sticker.rectTransform;
            var beta = UiKit.Text(sticker.transform, "Label", new Vector2(Generated.Ui_Branding.BetaW, Generated.Ui_Branding.BetaH), Generated.Ui_Branding.BetaFontSize, Generated.Ui_Branding.BetaTextColor,
                TextAlignmentOptions.Center, FontStyles.Bold);
            UiKit.Place(beta.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
            beta.text = Generated.Ui_Branding.Beta;

            // and a second, smaller line below: credit, and the bug-report key
            var credit = UiKit.Text(transform, "BrandingLine", new Vector2(UiKit.FitWidth(1300f), 22.5f), Generated.Ui_Branding.SmallFontSize, Generated.Ui_Branding.SmallColor,
                TextAlignmentOptions.Top, FontStyles.Normal);
            UiKit.Place(credit.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, -Generated.Ui_Branding.LineY));
            // The bug-report key label is read only once, when Ensure builds the window.
            credit.text = Generated.Ui_Branding.Credit + Generated.Ui_Branding.Separator + string.Format(Generated.Ui_Branding.Feedback, Plugin.BugReportKeyLabel);
        }

        protected override void Update()
        {
            // Base update runs first, even while closed, so MenuWindow keeps its own handling.
            base.Update();
            if (!isOpen) return;   // nothing to refresh while closed
            if (!_brandPlaced) PlaceBranding();
            if (_picked)
            {
                // Only an unconfirmed pick times out; a give-up choice closes the window, so this
                // returns early.
                if (Current != Mode.Pick || Time.unscaledTime < _pendingUntil) return;
                _picked = false;
                _retry = true;
                // Restores full opacity and unlocks every card for the retry.
                SetPending(null);
                Plugin.Log.LogWarning("No answer from the host to the card pick; the cards can be chosen again.");
            }
            float left = Mathf.Max(0f, _deadline - Time.unscaledTime);
            // Rounded up, so 2.3 s left shows as "3" and the display reads "0" only at the
            // deadline.
            string timeLeft = Mathf.CeilToInt(left).ToString();
            switch (Current)
            {
                case Mode.Sacrifice:
                    _subtitle.text = _hasTimer
                        ? string.Format(Generated.Ui_Subtitle.SacrificeTemplate, timeLeft)
                        : Generated.Ui_Subtitle.SacrificeUntimedText;
                    // At the deadline a random card goes through Choose, the same path as a click;
                    // Random.Range with int arguments never returns its upper bound.
                    if (_hasTimer && left <= 0f && _hand != null && _hand.Length > 0)
                        Choose(_hand[UnityEngine.Random.Range(0, _hand.Length)]);
                    break;
                case Mode.Reveal:
                    _subtitle.text = Controls.UsingGamepad
                        ? Generated.Ui_Subtitle.RevealPadText
                        : Generated.Ui_Subtitle.RevealText;
                    // Confirm works too, because it clicks a card and Choose closes the reveal.
                    if (left <= 0f || CancelPressed()) HideNow();
                    break;
                // For a pick the countdown is only displayed; no card is chosen here when it runs
                // out.
                default:
                    _subtitle.text = _hasTimer
                        ? _retry ? string.Format(Generated.Ui_Subtitle.RetryTemplate, timeLeft) : Generated.Ui_Subtitle.Text.Replace("{timeLeft}", timeLeft)
                        : _retry ? Generated.Ui_Subtitle.RetryUntimedText : Generated.Ui_Subtitle.UntimedText;
                    break;
            }
        }

        // UI back also closes the reveal; a failing input handler counts as not pressed.
        private static bool CancelPressed()
        {
            // Any exception from the input handler is swallowed and treated as not pressed.
            try { return UIInputHandler.action_cancel != null && UIInputHandler.action_cancel.WasPressedThisFrame(); }
            catch { return false; }
        }

        // --- card faces ---

        private GameObject BuildCard(byte id)
        {
            // The face is built under the fan, so the grid layout places it.
            var handle = CardFace.Build(_fan, id, true);
            // A per-call local is captured, so each listener passes its own card id.
            byte captured = handle.Id;
            handle.Button.onClick.AddListener(() => Choose(captured));
            _buttons.Add(handle.Button);
            return handle.Slot;
        }
    }

    /// <summary>
    /// Shared card text for the picker surfaces: ability key substitution and the configured bonus.
    /// </summary>
    internal static class CardPresentation
    {
        /// <summary>Ability text with the current rebinding substituted in.</summary>
        public static string Text(Generated.CardDef card, string template)
        {
            // Picks the key label by ability name; Scavenger's Instinct joins its three bindings
            // with " / ", and abilities not listed get "?".
            string key = card.Ability switch
            {
                "SecondWind" => Plugin.SecondWindKeyLabel,
                "EmergencyPurge" => Plugin.EmergencyPurgeKeyLabel,
                "BloodBattery" => Plugin.BloodBatteryKeyLabel,
                "SafetyNet" => Plugin.SafetyNetKeyLabel,
                "ScavengersInstinct" => Controls.Label(Controls.Act.ScavengerFood) + " / " +
                    Controls.Label(Controls.Act.ScavengerLuggage) + " / " +
                    Controls.Label(Controls.Act.ScavengerMisc),
                _ => "?",
            };
            return Core.CardCopy.WithKey(template, key);
        }

        /// <summary>Bonus text at the current settings and difficulty tier.</summary>
        public static string Benefit(Generated.CardDef card, out string note)
        {
            // The note stays null when DifficultyScale reports that the benefit is disclosed.
            note = null;
            var settings = Core.CardSettings.Current;
            string text = Core.DifficultyScale.Benefit(card, settings, card.Positive, out bool disclosed);
            if (!disclosed)
                note = $"Benefits at {(settings.BenefitStrength * 100f):0}% on {TierName()}.";
            // The scaled text still passes through Text for key substitution.
            return Text(card, text);
        }

        /// <summary>
        /// TierOf maps the current ascent to an index into TierNames.
        /// </summary>
        public static string TierName() =>
            Core.DifficultyScale.TierNames[Core.DifficultyScale.TierOf(Ascents.currentAscent)];
    }
}

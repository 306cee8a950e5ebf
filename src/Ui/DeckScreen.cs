/*
 * Shows the local player's cards and their summed stat changes as a full-screen overlay, and lets
 * them browse each teammate's deck. The screen is built once, lazily, by Ensure and Build. It then
 * moves between four views by switching which of four roots is active: the fan grid, the pulled
 * card, the team piles and one teammate's deck. Outside code drives it through the static Toggle,
 * Tick and HideIfOpen; Update handles the open key, cancel and the arrow keys. Shared fields keep
 * the current view, a snapshot of the local deck's card ids, the pulled index, the focused
 * teammate and a team fingerprint string. Tick compares that fingerprint so it rebuilds the team
 * views only when a row's text would change. The base window's Open and Close are called through
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using CampfireCards.Abilities;
using CampfireCards.Art;
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Generated;
using CampfireCards.Net;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CampfireCards.Ui
{
    // The run's deck screen: every card in a grid, click one to pull it out
    // and read it.
    //
    //   fan    every card, with the added-up totals below; click one to pull it out
    //   pulled the one card, big, with its detail panel beside it;
    //          [<] [>] flip through the deck
    //   team   every teammate's stack, face down, with a count
    //   one    a teammate's whole deck with its totals; back returns to team
    public class DeckScreen : MenuWindow
    {
        /// <summary>
        /// Assigned only in Ensure, the first time the screen is needed. Every static entry point
        /// checks it for null before touching the screen, so they are no-ops until then.
        /// </summary>
        public static DeckScreen Instance { get; private set; }

        public override bool openOnStart => false;
        public override bool selectOnOpen => true;
        // The first card of the fan.
        public override Selectable objectToSelectOnOpen => _buttons.Count > 0 ? _buttons[0] : null;
        // Cancel and the open key are handled in Update, so the base window
        // must not also close on them.
        public override bool closeOnPause => false;
        public override bool closeOnUICancel => false;
        public override bool blocksPlayerInput => true;
        public override bool showCursorWhileOpen => true;
        public override bool autoHideOnClose => true;
        /// <summary>
        /// The panel is this object itself, which Ensure stretches over the whole canvas.
        /// </summary>
        public override GameObject panel => gameObject;

        /// <summary>
        /// Fan and Pulled read the local _deck snapshot. Team and TeamDeck rebuild _teamRoot's
        /// children from scratch each time. Step and Back are the only ways to move backwards
        /// between views.
        /// </summary>
        enum View { Fan, Pulled, Team, TeamDeck }
        /// <summary>
        /// Starts as Fan, the enum default. Every Show and Pull method sets it before building, and
        /// Tick branches on it.
        /// </summary>
        View _view;

        /// <summary>
        /// Built once in Build. _fan, _totalsPanel, _pulledRoot and _teamRoot are the four roots
        /// whose active flags the view methods switch on and off.
        /// </summary>
        TextMeshProUGUI _title;
        TextMeshProUGUI _subtitle;
        RectTransform _fan;
        GridLayoutGroup _grid;
        Image _totalsPanel;
        TextMeshProUGUI _totalsLeft;
        TextMeshProUGUI _totalsRight;
        RectTransform _pulledRoot;
        RectTransform _pulledSlot;
        TextMeshProUGUI _detail;
        Button _prev;
        Button _next;
        RectTransform _teamRoot;

        // No teammate's deck is open.
        int _teamFocus = int.MinValue;

        // MenuWindow's Open and Close are not reachable from here.
        static readonly MethodInfo OpenMethod = AccessTools.Method(typeof(MenuWindow), "Open");
        static readonly MethodInfo CloseMethod = AccessTools.Method(typeof(MenuWindow), "Close");

        /// <summary>
        /// One ModResult reused as the fold target, filled by RefreshTotals through FoldAlways and
        /// by BuildTeamStats through FoldAlwaysOf. Its contents are only meaningful right after the
        /// fold call that filled them, because the next fold reuses it.
        /// </summary>
        static readonly ModResult _always = new ModResult();

        // ---------------------------------------------------------- entry --

        // The open key: steps through the views when open, else opens the fan
        // unless another screen or the wheel holds the input.
        public static void Toggle(Character me)
        {
            // When the screen is already open, the key advances through the views instead of
            // reopening. A second press on the fan therefore goes to the team view.
            if (Instance != null && Instance.isOpen) { Instance.Step(); return; }
            // Nothing opens off the island or without a local character.
            if (!RunState.OnIsland || me == null) return;
            // The card picker and the bug report screen take priority, so the key does nothing
            // while either is open.
            if (CardPicker.Instance != null && CardPicker.Instance.isOpen) return;
            if (BugReportScreen.Instance != null && BugReportScreen.Instance.isOpen) return;
            bool blocked = false;
            try
            {
                // Any exception while reading GUIManager leaves blocked false, so the screen still
                // opens.
                blocked = GUIManager.instance != null && (GUIManager.instance.windowBlockingInput || GUIManager.instance.wheelActive);
            }
            catch { }
            if (blocked) return;
            // Ensure builds the screen only on first use; every later open reuses the same object.
            Ensure().OpenFan();
        }

        /// <summary>
        /// The HUD entry point uses the local character, since no character is passed in from
        /// there.
        /// </summary>
        public static void ToggleFromHud() => Toggle(Character.localCharacter);

        public static void HideIfOpen()
        {
            // Safe to call before the screen exists or while it is closed; it does nothing in
            // those cases.
            if (Instance != null && Instance.isOpen) Instance.HideNow();
        }

        // Closes off the island or under the card picker, and refreshes what
        // changed four times a second.
        public static void Tick(Character me)
        {
            // Does nothing until the screen has been built and is open.
            if (Instance == null || !Instance.isOpen) return;
            // Losing the island, the character, or the card picker opening closes the screen at
            // once. This check comes before the throttle below.
            if (!RunState.OnIsland || me == null || (CardPicker.Instance != null && CardPicker.Instance.isOpen)) { HideIfOpen(); return; }
            float now = Time.unscaledTime;
            // Uses unscaled time so the refresh keeps running while game time is slowed or paused.
            // It refreshes at most once every 0.25 s.
            if (now < Instance._nextRefresh) return;
            Instance._nextRefresh = now + UiTiming.BuildRefreshSeconds;
            // Only the count is compared. If the fan shows 3 cards and Effects now reports 4, the
            // whole fan is rebuilt, which also redoes the totals and puts the selection back on
            // the first card.
            if (Instance._view == View.Fan && Effects.CardsOf(NetSend.LocalActor).Count != Instance._deck.Length) { Instance.ShowFan(); return; }
            // RefreshTotals returns early unless the fan is visible, so in the other views this
            // call does nothing.
            Instance.RefreshTotals();
            // Rebuilt each tick so the live ability status lines in the detail text stay current.
            if (Instance._view == View.Pulled) Instance.RefreshDetail(me);
            if (Instance._view != View.Team && Instance._view != View.TeamDeck) return;
            // The team views are torn down and rebuilt only when the fingerprint string differs.
            // This avoids recreating piles four times a second, which would also reset the
            // controller selection that BuildTeam makes.
            string print = TeamFingerprint();
            if (print == Instance._teamPrint) return;
            Instance._teamPrint = print;
            Instance.ClearTeam();
            // If the focused teammate has left, the screen falls back to the team view. ShowTeam
            // in turn falls back to the fan when no teammates remain.
            if (Instance._view == View.Team) Instance.BuildTeam(); else if (Teammates().Contains(Instance._teamFocus)) Instance.BuildTeamDeck(Instance._teamFocus); else Instance.ShowTeam();
        }

        static DeckScreen Ensure()
        {
            if (Instance != null) return Instance;
            // Parented to the shared canvas without keeping world position, stretched to fill it,
            // and kept inactive until opened.
            var go = new GameObject("DeckScreen", typeof(RectTransform));
            go.transform.SetParent(UiKit.Canvas.transform, false);
            UiKit.Stretch(UiKit.Rect(go));
            go.SetActive(false);
            Instance = go.AddComponent<DeckScreen>();
            // Build runs exactly once per instance, here, before Ensure returns.
            Instance.Build();
            return Instance;
        }

        void Build()
        {
            // The backdrop is the first child, so everything created after it draws on top. Clicks
            // that miss the cards land on it and go back one step through BackFromInput.
            var backdrop = UiKit.Panel(transform, "Backdrop", Vector2.zero, Ui_DeckScreen.Backdrop, null);
            UiKit.Stretch(backdrop.rectTransform);
            backdrop.raycastTarget = true;
            backdrop.gameObject.AddComponent<BackdropClick>().OnClick = () => { if (isOpen) BackFromInput(); };

            _title = UiKit.Text(transform, "Title", new Vector2(1400f, 90f), Ui_DeckScreen.TitleFontSize, Ui_DeckScreen.TitleColor,
                TextAlignmentOptions.Center, FontStyles.Bold | FontStyles.UpperCase);
            // Rich text is off, so a teammate's name shown as the title in the TeamDeck view
            // prints exactly as typed, with any tags left as literal text.
            _title.richText = false;
            UiKit.Place(_title.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, Ui_DeckScreen.TitleY));
            UiKit.AutoSize(_title, Ui_DeckScreen.TitleMinFontSize);
            _subtitle = UiKit.Text(transform, "Subtitle", new Vector2(1400f, 40f), Ui_DeckScreen.SubtitleFontSize, Ui_DeckScreen.SubtitleColor,
                TextAlignmentOptions.Center, FontStyles.Normal);
            UiKit.Place(_subtitle.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, Ui_DeckScreen.SubtitleY));

            var fan = UiKit.Node(transform, "Fan", Vector2.zero);
            _fan = UiKit.Rect(fan);
            // A fixed-column grid whose column count and size LayoutFan sets on every rebuild.
            _grid = fan.AddComponent<GridLayoutGroup>();
            _grid.cellSize = Ui_Card.Size;
            _grid.spacing = new Vector2(Ui_Fan.Spacing, Ui_Fan.Spacing);
            _grid.childAlignment = TextAnchor.MiddleCenter;
            _grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;

            _totalsPanel = UiKit.Panel(transform, "Totals", new Vector2(Ui_DeckScreen.TotalsWidth, Ui_DeckScreen.TotalsHeight), Ui_DeckScreen.TotalsPanel, Shapes.Panel);
            _totalsPanel.type = Image.Type.Sliced;
            UiKit.Place(_totalsPanel.rectTransform, new Vector2(0.5f, 0f), new Vector2(0f, Ui_DeckScreen.TotalsY));
            // These are initial sizes only; FitTotals redoes them against the fitted width. At
            // 1400 wide the 18 padding on each side plus the 36 gap give (1400 - 72) / 2 = 664 per
            // column and 232 - 36 = 196 high.
            float colW = (Ui_DeckScreen.TotalsWidth - Ui_DeckScreen.TotalsPad * 2f - Ui_DeckScreen.TotalsColGap) * 0.5f, colH = Ui_DeckScreen.TotalsHeight - Ui_DeckScreen.TotalsPad * 2f;
            _totalsLeft = TotalsColumn("Left", colW, colH, Ui_DeckScreen.TotalsPad);
            // The right column starts after the left padding, one column and the gap: 18 + 664 +
            // 36 = 718.
            _totalsRight = TotalsColumn("Right", colW, colH, Ui_DeckScreen.TotalsPad + colW + Ui_DeckScreen.TotalsColGap);

            BuildPulled();

            // Empty until ShowTeam or ShowTeamDeck fills it.
            _teamRoot = UiKit.Rect(UiKit.Node(transform, "Team", Vector2.zero));
            gameObject.SetActive(false);
        }

        // Frame this open ran on, so the same press doesn't also step in Update.
        void OpenFan()
        {
            // Runs the base Open only when the screen is not already open.
            if (!isOpen) OpenMethod.Invoke(this, null);
            _openedFrame = Time.frameCount;
            // Resets the totals height each time the screen opens, because RefreshTotals only ever
            // grows it while the screen stays open.
            _totalsH = Ui_DeckScreen.TotalsHeight;
            // Widths are refitted to the current canvas on every open, so a resolution change
            // between opens is picked up.
            _title.rectTransform.sizeDelta = new Vector2(UiKit.FitWidth(1400f), 90f);
            _subtitle.rectTransform.sizeDelta = new Vector2(UiKit.FitWidth(1400f), 40f);
            Sfx.Play(Ui_DeckScreen.SoundOn, 1f);
            // Only an open plays the fly-in; rebuilds from Tick, Back or Step call ShowFan without
            // expand.
            ShowFan(expand: true);
        }

        // ---------------------------------------------------------------- fan --

        void ShowFan(bool expand = false, int select = 0)
        {
            // Stops a running Expand before its cards are destroyed below, so it never touches a
            // half-destroyed fan.
            StopAllCoroutines();
            _view = View.Fan;
            _pulledRoot.gameObject.SetActive(false);
            _teamRoot.gameObject.SetActive(false);
            ClearTeam();
            _fan.gameObject.SetActive(true);
            _totalsPanel.gameObject.SetActive(true);
            FitTotals();
            _title.text = Ui_DeckScreen.Title;
            // Snapshots the ids as an array. Pull, RefreshDetail, the subtitle and Tick's count
            // check all read this snapshot rather than the live list.
            _deck = Effects.CardsOf(NetSend.LocalActor).ToArray();

            // Destroy takes effect at the end of the frame. Detaching first takes the old cards
            // out of the grid, and out of its layout, while the new cards are added in the same
            // frame.
            foreach (var card in _cards) if (card != null) { card.transform.SetParent(null, false); UnityEngine.Object.Destroy(card); }
            _cards.Clear();
            _buttons.Clear();

            for (int i = 0; i < _deck.Length; i++)
            {
                var face = CardFace.Build(_fan, _deck[i], true);
                // Copied to a local on each pass so every listener pulls its own card. The copy
                // equals i, because _cards is cleared first.
                int index = _cards.Count;
                face.Button.onClick.AddListener(() => Pull(index));
                _cards.Add(face.Slot);
                _buttons.Add(face.Button);
            }

            // May grow _totalsH, which LayoutFan below needs for the fan's lower bound.
            RefreshTotals();
            var cols = LayoutFan(_deck.Length);
            WireNavigation(cols);
            // Back and Step pass the pulled index here, so the controller lands on the card that
            // was just read. Reselect clamps it.
            Reselect(select);
            RefreshSubtitle();
            // An empty deck has nothing to animate.
            if (expand && _cards.Count > 0) StartCoroutine(Expand());
        }

        void FitTotals()
        {
            // Recompute what it needs instead of trusting the last fit to
            // still be the right one.
            float w = UiKit.FitWidth(Ui_DeckScreen.TotalsWidth);
            // _totalsH carries any height that RefreshTotals added since the screen opened.
            _totalsPanel.rectTransform.sizeDelta = new Vector2(w, _totalsH);
            const float pad = Ui_DeckScreen.TotalsPad, gap = Ui_DeckScreen.TotalsColGap;
            // With w = 1400 and _totalsH = 232 this gives columns 664 by 196, and the right column
            // at x = 18 + 664 + 36 = 718.
            float colW = (w - pad * 2f - gap) * 0.5f;
            float colH = _totalsH - pad * 2f;
            _totalsLeft.rectTransform.sizeDelta = new Vector2(colW, colH);
            _totalsRight.rectTransform.sizeDelta = new Vector2(colW, colH);
            _totalsRight.rectTransform.anchoredPosition = new Vector2(pad + colW + gap, -pad);
        }

        // Rows of at most MaxPerRow, evened out, scaled to fit between the
        // subtitle and the totals panel. Returns the column count.
        int LayoutFan(int n)
        {
            // Zero cards is treated as one, so rows is at least 1 and the grid still gets a
            // positive size.
            n = Mathf.Max(1, n);
            // Rows is a ceiling division, and the columns are then evened across those rows. For 7
            // cards with 6 per row: rows = (7 + 5) / 6 = 2 and cols = (7 + 1) / 2 = 4, giving rows
            // of 4 and 3 instead of 6 and 1.
            int rows = (n + MaxPerRow - 1) / MaxPerRow;
            int cols = (n + rows - 1) / rows;
            _grid.constraintCount = cols;
            float w = cols * Ui_Card.Size.x + (cols - 1) * Ui_Fan.Spacing;
            float h = rows * Ui_Card.Size.y + (rows - 1) * Ui_Fan.Spacing;
            _fan.sizeDelta = new Vector2(w, h);
            var canvas = UiKit.CanvasSize;
            // The fan must fit between 200 below the canvas top, where the title and subtitle sit,
            // and 20 above the totals panel's top edge. The panel sits 36 above the bottom and is
            // _totalsH tall.
            float top = canvas.y * 0.5f - Ui_DeckScreen.FanBandTop;
            float bottom = -canvas.y * 0.5f + Ui_DeckScreen.TotalsY + _totalsH + 20f;
            float hover = UiTiming.HoverScale;
            // The fan's size is inflated by 8% before fitting, and the scale never goes above 1.
            // On a 1920 by 1080 canvas with _totalsH = 232, the room is 340 - (-252) = 592 high.
            float scale = Mathf.Min(1f, (canvas.x - UiTiming.SafeMargin * 2f) / (w * hover), (top - bottom) / Mathf.Max(1f, h * hover));
            _fan.localScale = Vector3.one * Mathf.Max(0.05f, scale);
            // Centered vertically in that room; the scale is floored at 0.05 so a very small
            // canvas never gives a zero or negative scale.
            _fan.anchoredPosition = new Vector2(0f, (top + bottom) * 0.5f);
            return cols;
        }

        // Explicit grid navigation for the controller; down from a row above
        // a short last row lands on the last card.
        void WireNavigation(int cols)
        {
            int count = _buttons.Count;
            for (int i = 0; i < count; i++)
            {
                // Navigation does not wrap: the first column has no left, the last column and the
                // last card have no right, and the top row has no up.
                int row = i / cols, col = i % cols;
                var nav = new Navigation { mode = Navigation.Mode.Explicit };
                nav.selectOnLeft = col > 0 ? _buttons[i - 1] : null;
                nav.selectOnRight = col < cols - 1 && i + 1 < count ? _buttons[i + 1] : null;
                nav.selectOnUp = row > 0 ? _buttons[i - cols] : null;
                // With 4 columns and 7 cards, down from index 2 goes to 6. Down from index 3 finds
                // no index 7, but (0 + 1) * 4 < 7, so it goes to the last card, 6. The last row
                // has no down.
                nav.selectOnDown = i + cols < count ? _buttons[i + cols] : (row + 1) * cols < count ? _buttons[count - 1] : null;
                _buttons[i].navigation = nav;
            }
        }

        void Reselect(int index = 0)
        {
            if (_buttons.Count == 0) return;
            // Clamping lets a stale index, such as one past a deck that has since shrunk, still
            // select a real card.
            index = Mathf.Clamp(index, 0, _buttons.Count - 1);
            // A failure is only logged, so a missing or broken input handler never stops the
            // screen from opening.
            try { UIInputHandler.SetSelectedObject(_buttons[index].gameObject); }
            catch (Exception e) { Plugin.Log.LogWarning($"controller selection skipped: {e.Message}"); }
        }

        // Every card flies out from the middle of the fan, one after another.
        IEnumerator Expand()
        {
            // Forces the grid to place its children now, so the localPosition values read below
            // are this layout's final ones rather than the positions before layout.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_fan);
            var starts = new Vector2[_cards.Count];
            for (int i = 0; i < _cards.Count; i++)
            {
                if (_cards[i] == null) continue;
                // Each face starts at minus its slot's position, which is the fan's center, and
                // eases back to zero inside its slot.
                starts[i] = -(Vector2)_cards[i].transform.localPosition;
                // The slot's first child is moved, not the slot itself, so the grid keeps owning
                // the slot's position.
                var face = _cards[i].transform.GetChild(0) as RectTransform;
                if (face != null)
                {
                    face.anchoredPosition = starts[i];
                    face.localScale = Vector3.one * 0.7f;
                }
            }

            float begin = Time.unscaledTime;
            // The last card starts 0.08 s per card after the first and runs for 0.3 s. Five cards
            // therefore animate for 0.3 + 0.4 = 0.7 s.
            float total = Ui_DeckScreen.ExpandSeconds + UiTiming.CardStaggerSeconds * _cards.Count;
            while (Time.unscaledTime - begin < total)
            {
                for (int i = 0; i < _cards.Count && i < starts.Length; i++)
                {
                    if (_cards[i] == null) continue;
                    // Each card is delayed by 0.08 s per index, and a quadratic ease-out is
                    // applied. At t = 0.5 the ease is 1 - 0.25 = 0.75.
                    float t = Mathf.Clamp01((Time.unscaledTime - begin - i * UiTiming.CardStaggerSeconds) / Ui_DeckScreen.ExpandSeconds);
                    float ease = 1f - (1f - t) * (1f - t);
                    var face = _cards[i].transform.GetChild(0) as RectTransform;
                    if (face == null) continue;
                    face.anchoredPosition = Vector2.Lerp(starts[i], Vector2.zero, ease);
                    face.localScale = Vector3.one * Mathf.Lerp(0.7f, 1f, ease);
                }
                yield return null;
            }

            // Snaps every face to its resting place, so the end state is exact whatever time the
            // last frame landed on.
            foreach (var card in _cards)
            {
                var face = card != null ? card.transform.GetChild(0) as RectTransform : null;
                if (face != null)
                {
                    face.anchoredPosition = Vector2.zero;
                    face.localScale = Vector3.one;
                }
            }
        }

        void Pull(int index)
        {
            if (_deck.Length == 0) return;
            // True when flipping between pulled cards. In that case the pick sound and the
            // selection handoff below are skipped.
            bool flip = _view == View.Pulled;
            // Wraps in both directions, since C#'s % keeps the sign. With 5 cards, -1 gives ((-1 %
            // 5) + 5) % 5 = 4, and 5 gives 0.
            _pulledIndex = ((index % _deck.Length) + _deck.Length) % _deck.Length;
            _view = View.Pulled;
            _fan.gameObject.SetActive(false);
            _totalsPanel.gameObject.SetActive(false);
            _teamRoot.gameObject.SetActive(false);
            _pulledRoot.gameObject.SetActive(true);
            _title.text = Ui_DeckScreen.Title;
            FitPulled();

            // Clears the previous large card, detaching it first as the fan does, so only one card
            // face sits in the slot.
            for (int i = _pulledSlot.childCount - 1; i >= 0; i--)
            {
                var child = _pulledSlot.GetChild(i);
                child.SetParent(null, false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
            // Built without a button so the large card takes no clicks, and centered in the 1.35x
            // slot.
            UiKit.Place(UiKit.Rect(CardFace.Build(_pulledSlot, _deck[_pulledIndex], interactive: false).Slot),
                new Vector2(0.5f, 0.5f), Vector2.zero);

            RefreshDetail(Character.localCharacter);
            RefreshSubtitle();
            // Only the first pull from the fan plays the pick sound and moves the selection; flips
            // keep whatever is selected.
            if (!flip)
            {
                Sfx.Play(Ui_DeckScreen.PullSound, 1f);
                // The fan's buttons are hidden now; hand the controller
                // selection to the flip arrow.
                try { UIInputHandler.SetSelectedObject(_next.gameObject); }
                catch (Exception e) { Plugin.Log.LogWarning($"controller selection skipped: {e.Message}"); }
            }
        }

        // Scale the pulled view down until the card, the arrows and the
        // detail panel all fit the canvas.
        void FitPulled()
        {
            var canvas = UiKit.CanvasSize;
            float halfWidth = canvas.x * 0.5f - UiTiming.SafeMargin;
            // The distance from the center to the outer edge of the left arrow: 430 + half the
            // 1.35x card + 24 gap + 72 arrow.
            float left = -(Ui_DeckScreen.PulledX - Ui_Card.Size.x * Ui_DeckScreen.PulledScale * 0.5f - Ui_DeckScreen.ArrowGap - Ui_DeckScreen.ArrowSize);
            // The distance to the outer edge of the right arrow: 430 + 320 (half the panel) + 24 +
            // 72 = 846.
            float right = Ui_DeckScreen.DetailX + Ui_DeckScreen.DetailWidth + Ui_DeckScreen.ArrowGap + Ui_DeckScreen.ArrowSize;
            float room = canvas.y * 0.5f - Ui_DeckScreen.FanBandTop;
            float floor = -canvas.y * 0.5f + UiTiming.SafeMargin;
            float top = Ui_DeckScreen.PulledY + Ui_DeckScreen.DetailHeight * 0.5f;
            float down = Ui_DeckScreen.PulledY - Ui_DeckScreen.DetailHeight * 0.5f;
            // The width ratio, followed by height ratios for the panel's top at -40 + 310 = 270
            // and its bottom at -350. On a 1280 by 720 canvas: 600 / 846 = 0.71, 160 / 270 = 0.59
            // and -320 / -350 = 0.91, so the scale is 0.59.
            float scale = Mathf.Min(1f, halfWidth / Mathf.Max(left, right));
            if (top > 0f) scale = Mathf.Min(scale, room / top);
            if (down < 0f) scale = Mathf.Min(scale, floor / down);
            // Clamped to 0.3–1, so the view never grows past design size or shrinks below 30%.
            _pulledRoot.localScale = Vector3.one * Mathf.Clamp(scale, 0.3f, 1f);
        }

        // ---------------------------------------- the card, picked up and read --

        void Flip(int dir)
        {
            // Arrow keys and buttons do nothing outside the pulled view or with an empty deck.
            if (_view != View.Pulled || _deck.Length == 0) return;
            Sfx.Play(Ui_DeckScreen.FlipSound, 1f);
            Pull(_pulledIndex + dir);
        }

        // ---------------------------------------------------------------- team --

        void ShowTeam()
        {
            // With no teammates there is nothing to show, so the fan is shown instead.
            if (Teammates().Count == 0) { ShowFan(); return; }
            _view = View.Team;
            _fan.gameObject.SetActive(false);
            _totalsPanel.gameObject.SetActive(false);
            _pulledRoot.gameObject.SetActive(false);
            _teamRoot.gameObject.SetActive(true);
            _title.text = Ui_DeckScreen.TeamTitle;
            // Stores the fingerprint this build matches, so Tick rebuilds only after something
            // changes.
            _teamPrint = TeamFingerprint();
            ClearTeam();
            BuildTeam();
            RefreshSubtitle();
        }

        /// <summary>
        /// The actor is not checked here; Tick falls back to the team view once that actor leaves.
        /// </summary>
        void ShowTeamDeck(int actor)
        {
            _view = View.TeamDeck;
            _teamFocus = actor;
            _fan.gameObject.SetActive(false);
            _totalsPanel.gameObject.SetActive(false);
            _pulledRoot.gameObject.SetActive(false);
            _teamRoot.gameObject.SetActive(true);
            // The plain name goes in as the title; rich text is off on the title.
            _title.text = NetSend.NameOf(actor);
            _teamPrint = TeamFingerprint();
            ClearTeam();
            BuildTeamDeck(actor);
            RefreshSubtitle();
            Sfx.Play(Ui_DeckScreen.FlipSound, 1f);
        }

        // The open key: the fan to the teams (or shut when alone), a card
        // back to the fan, anything else shut.
        void Step()
        {
            switch (_view)
            {
                case View.Fan:
                    // With nobody else here the fan is the only thing to show.
                    if (Teammates().Count > 0) ShowTeam(); else HideNow();
                    break;
                case View.Pulled:
                    // Returns to the fan with the pulled card selected.
                    ShowFan(select: _pulledIndex);
                    break;
                default:
                    HideNow();
                    break;
            }
        }

        // ---------------------------------------- input --

        int _backFrame = -1;

        protected override void Update()
        {
            // The base update runs first, since it may change isOpen.
            base.Update();
            if (!isOpen) return;
            // Returns after stepping, so a cancel or arrow press in the same frame is not also
            // handled against the new view.
            if (Time.frameCount != _openedFrame && Controls.WasPressed(Controls.Act.BuildScreen)) { Step(); return; }
            // Cancel shares BackFromInput's one-per-frame guard with backdrop clicks, so one Esc
            // that also produces a click steps back only once.
            if (CancelPressed()) { BackFromInput(); return; }
            if (_view == View.Pulled)
            {
                // Keyboard.current is null when no keyboard is present; controller flipping goes
                // through the arrow buttons instead.
                var keyboard = UnityEngine.InputSystem.Keyboard.current;
                if (keyboard != null)
                {
                    // Returns so that pressing left and right in the same frame flips only left.
                    if (keyboard.leftArrowKey.wasPressedThisFrame) { Flip(-1); return; }
                    if (keyboard.rightArrowKey.wasPressedThisFrame) Flip(1);
                }
            }
        }

        static bool CancelPressed()
        {
            // Any exception while reading the cancel action counts as not pressed.
            try { return UIInputHandler.action_cancel != null && UIInputHandler.action_cancel.WasPressedThisFrame(); }
            catch { return false; }
        }

        // Backdrop clicks and the cancel press both land here; only the
        // first one in a frame counts.
        public void BackFromInput()
        {
            if (Time.frameCount == _backFrame) return;
            _backFrame = Time.frameCount;
            // Clear the pause press so the same Esc doesn't also reach the
            // character's own input.
            try
            {
                var character = Character.localCharacter;
                if (character != null && character.input != null)
                    character.input.pauseWasPressed = false;
            }
            catch { }
            Back();
        }

        // A pulled card back to the fan, a teammate's deck back to the team,
        // anything else shut.
        void Back()
        {
            // Back returns to the pulled card's slot in the fan, as Step does.
            if (_view == View.Pulled) ShowFan(select: _pulledIndex);
            else if (_view == View.TeamDeck) ShowTeam();
            else HideNow();
        }

        public void HideNow()
        {
            // A no-op when the screen is closed, so Step, Back and HideIfOpen can call it freely.
            if (!isOpen) return;
            // Run the real close, so the base window's blocks let go.
            StopAllCoroutines();
            CloseMethod.Invoke(this, null);
        }

        // ---------------------------------------------------- layout --

        static readonly int MaxPerRow = Mathf.RoundToInt(Ui_Fan.MaxPerRow);

        /// <summary>
        /// The size tags are percentages of the text's current size: 112 for headings, 80 for
        /// notes, 88 for condition lines. Whoever appends one must close it with &lt;/size&gt;.
        /// </summary>
        static readonly string Header = $"<size={Ui_DeckScreen.HeaderSizePercent}%>";
        static readonly string Meta = $"<size={Ui_DeckScreen.MetaSizePercent}%>";
        static readonly string Detail = $"<size={Ui_DeckScreen.DetailSizePercent}%>";

        /// <summary>Builds one totals column; x places it.</summary>
        TextMeshProUGUI TotalsColumn(string name, float w, float h, float x)
        {
            var t = UiKit.Text(_totalsPanel.transform, name, new Vector2(w, h), Ui_DeckScreen.FontSize, UiPalette.Text,
                TextAlignmentOptions.TopLeft, FontStyles.Normal);
            // Anchored at the panel's top-left, 18 in from each edge, matching FitTotals' padding.
            UiKit.Place(t.rectTransform, new Vector2(0f, 1f), new Vector2(x, -Ui_DeckScreen.TotalsPad));
            UiKit.LineHeight(t, Ui_DeckScreen.LineHeight);
            // Never past the bottom edge of the box.
            t.overflowMode = TextOverflowModes.Ellipsis;
            // Text shrinks down to 13 before the ellipsis cuts it. RefreshTotals budgets lines at
            // this smallest size, 13 times the 1.2 line height.
            UiKit.AutoSize(t, Ui_DeckScreen.MinFontSize);
            return t;
        }

        void BuildPulled()
        {
            var root = UiKit.Node(transform, "Pulled", Vector2.zero);
            _pulledRoot = UiKit.Rect(root);
            // Stretched over the screen, so every position below is relative to the center, and
            // FitPulled scales the whole group about it.
            UiKit.Stretch(_pulledRoot);

            // The card on the left, large.
            _pulledSlot = UiKit.Rect(UiKit.Node(root.transform, "PulledCard", Ui_Card.Size));
            UiKit.Place(_pulledSlot, new Vector2(0.5f, 0.5f), new Vector2(Ui_DeckScreen.PulledX, Ui_DeckScreen.PulledY));
            // The 1.35 scale is also used in the arrow positions and in FitPulled's width check.
            _pulledSlot.localScale = Vector3.one * Ui_DeckScreen.PulledScale;

            // Detail panel on the right.
            var detailPanel = UiKit.Panel(root.transform, "DetailPanel", new Vector2(Ui_DeckScreen.DetailWidth, Ui_DeckScreen.DetailHeight),
                Ui_DeckScreen.DetailPanel, Shapes.Panel);
            detailPanel.type = Image.Type.Sliced;
            UiKit.Place(detailPanel.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(Ui_DeckScreen.DetailX + Ui_DeckScreen.DetailWidth * 0.5f, Ui_DeckScreen.PulledY));

            _detail = UiKit.Text(detailPanel.transform, "Detail", new Vector2(Ui_DeckScreen.DetailWidth - Ui_DeckScreen.DetailPad * 2f, Ui_DeckScreen.DetailHeight - Ui_DeckScreen.DetailPad * 2f), Ui_DeckScreen.DetailFontSize, UiPalette.Text,
                TextAlignmentOptions.TopLeft, FontStyles.Normal);
            UiKit.Place(_detail.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
            UiKit.LineHeight(_detail, Ui_DeckScreen.LineHeight);
            _detail.overflowMode = TextOverflowModes.Ellipsis;
            UiKit.AutoSize(_detail, Ui_DeckScreen.DetailMinFontSize);

            // One arrow left of the card, one right of the detail panel.
            _prev = Arrow(root.transform, "<", new Vector2(Ui_DeckScreen.PulledX - Ui_Card.Size.x * Ui_DeckScreen.PulledScale * 0.5f - Ui_DeckScreen.ArrowGap - Ui_DeckScreen.ArrowSize * 0.5f, Ui_DeckScreen.PulledY), -1);
            _next = Arrow(root.transform, ">", new Vector2(Ui_DeckScreen.DetailX + Ui_DeckScreen.DetailWidth + Ui_DeckScreen.ArrowGap + Ui_DeckScreen.ArrowSize * 0.5f, Ui_DeckScreen.PulledY), 1);
            // Hidden until Pull shows it.
            root.SetActive(false);
        }

        Button Arrow(Transform parent, string glyph, Vector2 pos, int dir)
        {
            var plate = UiKit.Panel(parent, "Arrow" + glyph, Vector2.one * Ui_DeckScreen.ArrowSize, Ui_DeckScreen.TotalsPanel, Shapes.Get(ArtShape.circle));
            UiKit.Place(plate.rectTransform, new Vector2(0.5f, 0.5f), pos);
            // The plate itself takes the raycast, so the whole circle is clickable, not just the
            // glyph.
            plate.raycastTarget = true;
            var text = UiKit.Text(plate.transform, "Glyph", Vector2.one * Ui_DeckScreen.ArrowSize, Ui_DeckScreen.ArrowFontSize,
                Ui_DeckScreen.ArrowColor, TextAlignmentOptions.Center,
                FontStyles.Bold);
            // The glyph is nudged 2 up inside the circle.
            UiKit.Place(text.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0f, 2f));
            text.text = glyph;
            var button = plate.gameObject.AddComponent<Button>();
            button.targetGraphic = plate;
            button.onClick.AddListener(() => Flip(dir));
            return button;
        }

        // ---------------------------------------- title and subtitle --

        void RefreshSubtitle()
        {
            // The actual bound key, so the prompt stays truthful if someone
            // rebinds it.
            var key = Plugin.BuildScreenKeyLabel;
            switch (_view)
            {
                case View.Pulled:
                    // The position is shown 1-based; _pulledIndex 0 of 5 cards reads "Card 1 of
                    // 5".
                    _subtitle.text = string.Format(Ui_DeckScreen.PulledTemplate, _pulledIndex + 1, _deck.Length);
                    break;
                case View.Team:
                    _subtitle.text = string.Format(Ui_DeckScreen.TeamHint, key);
                    break;
                case View.TeamDeck:
                    _subtitle.text = string.Format(Ui_DeckScreen.TeamDeckHint, key);
                    break;
                default:
                    // An empty deck gets its own prompt. Otherwise the wording follows whether a
                    // gamepad is in use.
                    string pick = _deck.Length == 0
                        ? Ui_DeckScreen.NoCards
                        : Controls.UsingGamepad ? Ui_DeckScreen.FanHintPad : Ui_DeckScreen.FanHint;
                    // The team-deck hint appears only when someone else is in the room, matching
                    // what Step does with the key.
                    string more = Teammates().Count > 0 ? string.Format(Ui_DeckScreen.NavTeamHint, key) : Ui_DeckScreen.NavCloseHint;
                    _subtitle.text = $"{pick}  {more}";
                    break;
            }
        }

        // ---------------------------------------- totals --

        readonly List<GameObject> _cards = new List<GameObject>();
        /// <summary>
        /// Parallel to _cards, index for index. Controller navigation, Reselect and
        /// objectToSelectOnOpen all read it.
        /// </summary>
        readonly List<Button> _buttons = new List<Button>();
        /// <summary>
        /// The team piles' buttons. ClearTeam empties it with the piles, so a stale button is never
        /// selected.
        /// </summary>
        readonly List<Button> _teamButtons = new List<Button>();
        /// <summary>
        /// Starts empty, so the Length checks in Pull, RefreshDetail and Tick hold before the first
        /// ShowFan.
        /// </summary>
        byte[] _deck = new byte[0];
        /// <summary>
        /// The totals panel height. It is reset in OpenFan and only ever grown by RefreshTotals.
        /// </summary>
        float _totalsH = Ui_DeckScreen.TotalsHeight;
        int _openedFrame;

        /// <summary>
        /// Null until a team view is first shown; Tick compares it with a fresh fingerprint.
        /// </summary>
        string _teamPrint;

        // Changes whenever a team row's text would: cards picked or gone,
        // ghost, passed out, penalties, or the settings.
        static string TeamFingerprint()
        {
            var print = new System.Text.StringBuilder();
            foreach (int actor in Teammates())
            {
                // Separators keep different splits apart. Cards 1 and 12 print as "1.12." while 11
                // and 2 print as "11.2.", so the two never produce the same string.
                print.Append(actor).Append(':');
                foreach (byte id in Effects.CardsOf(actor)) print.Append(id).Append('.');
                print.Append(':');
                Character me;
                if (PlayerHandler.TryGetCharacter(actor, out me) && me != null && me.data != null)
                    print.Append(me.data.dead ? 'g' : (me.data.passedOut || me.data.fullyPassedOut ? 'd' : 'u'));
                print.Append(':');
                foreach (byte p in Effects.Penalties.Of(actor)) print.Append(p).Append(',');
                print.Append('|');
            }
            // Settings too, or a difficulty change shows no digit for a while.
            var s = CardSettings.Current;
            // Benefit strength is rounded to a whole percent, so 0.75 with drawbacks on appends
            // "D75".
            print.Append(s.DrawbacksEnabled ? 'D' : 'd').Append((s.BenefitStrength * 100f).ToString("0"));
            return print.ToString();
        }

        void RefreshTotals()
        {
            // Works only while the fan and its panel are visible; the team deck view builds its
            // own totals.
            if (_view != View.Fan || !_totalsPanel.gameObject.activeSelf) return;
            var lines = new List<string>();
            var settings = CardSettings.Current;

            var tier = CardPresentation.TierName();
            // Three cases: full strength says so; otherwise the scaled percentage is given, and
            // the note also mentions drawbacks only while they are on.
            string where = DifficultyScale.Unscaled(settings.BenefitStrength) ? string.Format(Ui_DeckScreen.FullStrengthLine, tier) : settings.DrawbacksEnabled
                ? string.Format(Ui_DeckScreen.StrengthLine, (settings.BenefitStrength * 100f).ToString("0"), tier)
                : string.Format(Ui_DeckScreen.StrengthLineNoDrawbacks, (settings.BenefitStrength * 100f).ToString("0"), tier);
            lines.Add(Meta + UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + where + "</color></size>");

            if (!settings.DrawbacksEnabled) lines.Add(Meta + UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + Ui_DeckScreen.DrawbacksOffLine + "</color></size>");
            // Folds the always-on values into _always, so BuildStats.Lines can pair each live
            // total with its value outside any condition.
            Effects.FoldAlways(_always);
            var guarded = BuildStats.Lines(Effects.Local, _always);
            // With no lines at all, one gray line says so, so the panel is never blank.
            if (guarded.Count == 0) lines.Add(UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + Ui_DeckScreen.NothingNow + "</color>");
            foreach (var line in guarded)
            {
                string now = BuildStats.Say(line, line.Now), everything = BuildStats.Say(line, line.Always);
                // GoodOrBad and Mark use the same test, so a line's color and its plus or minus
                // sign always agree.
                Color color = GoodOrBad(line, line.Now);
                // An unconditional total gets one colored line. A conditional one with nothing
                // active now, where Say returns null, shows its otherwise value in gray marked off
                // now.
                if (!line.Conditional)
                    lines.Add(UiKit.ColorTag(color) + Mark(line, line.Now) + now + ".</color>");
                else if (now == null)
                    lines.Add(UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + Mark(line, line.Always) + everything + ". "
                              + Meta + Ui_DeckScreen.OffNow + "</size>" + "</color>");
                // A conditional total says what it does now and what it does
                // otherwise.
                else
                {
                    lines.Add(UiKit.ColorTag(color) + Mark(line, line.Now) + now + ".</color> "
                              + Meta + UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + Ui_DeckScreen.OnNow + "</color>" + "</size>");
                    lines.Add(Meta + UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + "   Otherwise: " + (everything != null ? LowerFirst(everything) : Ui_DeckScreen.NoChange) + ".</color>" + "</size>");
                }
            }
            // Teammates' cards that reach you.
            var aura = Auras();
            if (aura.Count > 0)
            {
                lines.Add(Header + "<b>" + UiKit.ColorTag(Ui_DeckScreen.HeaderColor) + Ui_DeckScreen.AurasHeader + "</color></b>" + "</size>");
                lines.AddRange(aura);
            }

            // Cut the list to what the panel can show at its smallest text,
            // then grow the panel to fit the two columns.
            float budgetPx = Mathf.Clamp(UiKit.CanvasSize.y - Ui_DeckScreen.FanBandTop - Ui_DeckScreen.TotalsY - 20f - Ui_DeckScreen.MinFanBand, Ui_DeckScreen.TotalsHeight, Ui_DeckScreen.TotalsMaxHeight);
            float lineHeight = Ui_DeckScreen.MinFontSize * Ui_DeckScreen.LineHeight;
            // Counts how many lines fit in one column at the smallest text size, after the padding
            // and the 112% heading. For 480: (480 - 36 - 17.47) / 15.6 = 27.3, so 27 lines, and
            // keep is min(40, 54) = 40.
            int fits = Mathf.FloorToInt((budgetPx - Ui_DeckScreen.TotalsPad * 2f - lineHeight * Ui_DeckScreen.HeaderSizePercent / 100f) / lineHeight);
            int keep = Mathf.Min(40, Mathf.Max(4, fits * 2));
            if (lines.Count > keep)
            {
                int hidden = lines.Count - (keep - 1);
                lines.RemoveRange(keep - 1, hidden);
                lines.Add(Meta + UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + string.Format(Ui_DeckScreen.MoreTotalsTemplate, hidden) + "</color>" + "</size>");
            }

            // The left column takes the extra line when the count is odd: 7 lines split 4 and 3.
            int half = (lines.Count + 1) / 2;
            float lineH = Ui_DeckScreen.FontSize * Ui_DeckScreen.LineHeight;
            float needed = Mathf.Clamp(Ui_DeckScreen.TotalsPad * 2f + lineH * Ui_DeckScreen.HeaderSizePercent / 100f + half * lineH + 6f, Ui_DeckScreen.TotalsHeight, budgetPx);
            // Grows only when more than half a line is needed, so small changes don't make the
            // panel jitter. It never shrinks while open. Because the panel's top moved, the fan is
            // laid out again.
            if (needed > _totalsH + lineH * 0.5f) { _totalsH = needed; FitTotals(); if (_view == View.Fan) LayoutFan(_deck.Length); }

            var sbL = new System.Text.StringBuilder();
            sbL.Append(Header).Append("<b>").Append(UiKit.ColorTag(Ui_DeckScreen.HeaderColor)).Append(Ui_DeckScreen.StatsHeader).Append("</color></b></size>").Append("\n");
            for (int i = 0; i < half; i++) { sbL.Append(lines[i]); sbL.Append('\n'); }
            _totalsLeft.text = sbL.ToString().TrimEnd();
            var sbR = new System.Text.StringBuilder();
            // The right column opens with a blank line in place of the left column's heading, so
            // both lists start at about the same height.
            sbR.Append('\n');
            for (int i = half; i < lines.Count; i++) { sbR.Append(lines[i]); sbR.Append('\n'); }
            _totalsRight.text = sbR.ToString().TrimEnd('\n', ' ');
        }

        // Every card of another player that is working on you right now, once,
        // with who holds it.
        static List<string> Auras()
        {
            var lines = new List<string>();
            int me = NetSend.LocalActor;
            // The local player's own cards are skipped below, because their effects already appear
            // in the totals above.
            var mine = Effects.CardsOf(me);
            var done = new HashSet<byte>();
            foreach (var mod in Effects.ActiveMods)
            {
                if (mine.Contains(mod.CardId)) continue;
                // Each card id is listed once, even when several of its mods are active.
                if (!done.Add(mod.CardId)) continue;
                // Lists every other player holding that card, by name.
                var holders = Effects.CardsByActor.Where(kv => kv.Key != me && kv.Value.Contains(mod.CardId)).Select(kv => NetSend.NameOf(kv.Key));
                lines.Add(UiKit.ColorTag(Ui_DeckScreen.ActiveColor) + Deck.NameOf(mod.CardId) + "</color> (" + String.Join(", ", holders) + ")");
            }
            // Int32.MinValue stands for no owner. The line appears only when someone other than
            // the local player owns it.
            if (Effects.SharedBurdenOwner != Int32.MinValue && Effects.SharedBurdenOwner != me)
                lines.Add(UiKit.ColorTag(Ui_DeckScreen.ActiveColor) + Deck.NameOfAbility("SharedBurden") + "</color> (" + NetSend.NameOf(Effects.SharedBurdenOwner) + "): "
                          + LowerFirst(BuildStats.Say(Effects.SharedBurdenFactor, true, null, StatWords.Of(Channel.allInjury)) ?? "no change"));
            return lines;
        }

        // ---------------------------------------- detail --

        int _pulledIndex;
        float _nextRefresh;

        void RefreshDetail(Character me)
        {
            // An empty deck or an unknown id leaves the previous text in place.
            if (_deck.Length == 0) return;
            if (!Deck.TryGet(_deck[_pulledIndex], out var def)) return;

            var sb = new System.Text.StringBuilder();
            Color rarity = Deck.RarityColor(def.Rarity);
            sb.Append(Header).Append(UiKit.ColorTag(rarity)).Append("■ <b>").Append(def.Name).
                Append("</b>  <cspace=0.08em><uppercase>").Append(Deck.RarityName(def.Rarity)).
                Append("</uppercase></cspace></color>").Append("</size>").Append("\n\n");

            // The benefit, the drawback while drawbacks are on, and the
            // benefit's footnote.
            sb.Append(UiKit.ColorTag(Ui_CardEffects.GoodColor)).Append(CardPresentation.Benefit(def, out var note)).Append("</color>").Append("\n");
            // A drawback is shown only when the card has one and drawbacks are switched on.
            bool turn = !String.IsNullOrEmpty(def.Negative) && CardSettings.Current.DrawbacksEnabled;
            if (turn) sb.Append(UiKit.ColorTag(Ui_CardEffects.BadColor)).Append(CardPresentation.Text(def, def.Negative)).Append("</color>").Append("\n");
            if (note != null) sb.Append(Meta).Append(UiKit.ColorTag(Ui_DeckScreen.InactiveColor)).Append(note).Append("</color>").Append("</size>").Append("\n");

            // Condition and team lines go after a blank line, and only when there are any.
            var conditional = ConditionalLines(def);
            if (conditional.Count > 0)
            {
                sb.Append('\n');
                foreach (string l in conditional) sb.Append(l).Append('\n');
            }

            // The live status of the card's abilities.
            bool said = false;
            // Every local ability tied to this card contributes its live status. A Status call
            // that throws counts as no status, so one bad ability doesn't blank the panel.
            foreach (var a in LocalCards.All)
            {
                if (a.Card == null || a.Card.Id != def.Id) continue;
                AbilityStatus st;
                try { st = a.Status(me); } catch { st = AbilityStatus.None; }
                if (st.IsEmpty) continue;
                // One blank line goes before the first status, and none when no ability reports
                // anything.
                if (!said) { sb.Append('\n'); said = true; }
                sb.Append(UiKit.ColorTag(Ui_DeckScreen.HeaderColor)).Append(st.Text).Append("</color>").Append("\n");
            }

            sb.Append('\n').Append(Meta).Append(UiKit.ColorTag(Ui_DeckScreen.InactiveColor))
              .Append(string.Format(Ui_DeckScreen.PickedTemplate, _pulledIndex + 1, _deck.Length)).Append("</color>").Append("</size>");
            if (!String.IsNullOrEmpty(def.Flavor)) sb.Append('\n').Append(Meta).Append("<i>").Append(UiKit.ColorTag(Ui_DeckScreen.InactiveColor)).Append(def.Flavor).Append("</color></i>").Append("</size>");

            _detail.text = sb.ToString();
        }

        // Every mod that depends on a condition or reaches teammates, marked
        // on or off right now. Mods at neutral print nothing.
        List<string> ConditionalLines(CardDef def)
        {
            var lines = new List<string>();
            var settings = CardSettings.Current;
            // Each mod is checked by its index, because the scaled value and the active check both
            // go by index.
            for (int m = 0; m < def.Mods.Length; m++)
            {
                var mod = def.Mods[m];
                bool team = mod.Target == ModTarget.team;
                if (mod.When == Condition.always && !team) continue;

                // The channel's definition tells whether its value is a multiplier, which changes
                // how Say words it.
                var channel = ChannelTable.Defs[(byte)mod.Channel];
                string what = BuildStats.Say(settings.ModValue(def, m), channel.IsMul, BuildStats.UnitOf(mod.Channel), StatWords.Of(mod.Channel));
                if (what == null) continue;

                string line;
                bool active;
                if (team)
                {
                    // "0.#" drops a zero fraction, so 6 prints as "6" and 7.5 as "7.5".
                    float radius = settings.Param(def, "radius", 6f);
                    line = string.Format(Ui_DeckScreen.TeammatesTemplate, radius.ToString("0.#"), LowerFirst(what));
                    // Team lines are drawn in the inactive color and get no on or off tail.
                    active = false;
                }
                else
                {
                    // Uses the table's wording when the condition's index is in range, and the
                    // enum's own name otherwise.
                    var cond = (int)mod.When < ConditionTable.Shown.Length
                        ? ConditionTable.Shown[(int)mod.When]
                        : mod.When.ToString();
                    line = $"{what} while {cond}";
                    active = IsActive(def.Id, m);
                }

                // Only self mods get the two-space "(on now)" or "(off now)" tail.
                string tail = team ? "" : "  " + (active ? Ui_DeckScreen.OnNow : Ui_DeckScreen.OffNow);
                lines.Add(Detail + UiKit.ColorTag(active ? Ui_DeckScreen.ActiveColor : Ui_DeckScreen.InactiveColor)
                          + "<indent=" + Ui_DeckScreen.DetailIndent.ToString("0") + ">" + "· " + line + tail + "</indent></color>" + "</size>");
            }
            return lines;
        }

        // Whether this mod of the card is among the ones applied right now.
        static bool IsActive(byte cardId, int modIndex)
        {
            // A linear scan over the active mods, matching both the card id and the mod index.
            foreach (var m in Effects.ActiveMods)
                if (m.CardId == cardId && m.ModIndex == modIndex) return true;
            return false;
        }

        // ---------------------------------------------------------- team --

        static List<int> Teammates()
        {
            var seated = new List<int>();
            int local = NetSend.LocalActor;
            var people = PhotonNetwork.PlayerList;
            if (people != null)
                foreach (var p in people)
                    if (p != null && p.ActorNumber != local) seated.Add(p.ActorNumber);
            // Sorted by actor number, so the pile order and the fingerprint stay the same between
            // calls.
            seated.Sort();
            return seated;
        }

        void ClearTeam()
        {
            // Clears the button list together with the piles, so no destroyed button stays
            // selectable.
            _teamButtons.Clear();
            for (int i = _teamRoot.childCount - 1; i >= 0; i--)
            {
                var child = _teamRoot.GetChild(i);
                child.SetParent(null, false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        // A teammate's stack: the top few card backs, fanned and tilted, in
        // their rarity colors, with the count on a chip in the corner.
        Button Pile(int actor, List<byte> cards, float x, float top,
                    float cardW, float cardH, float offX, float offY, int maxShown)
        {
            // At most maxShown backs are drawn. With 5 backs at scale 1.6: w = 134.4 + 4 * 11.2 =
            // 179.2 and h = 188.8 + 4 * 8 = 220.8.
            int shown = Mathf.Min(cards.Count, maxShown);
            // A pile with no cards would be narrower than one card; BuildTeam calls this only when
            // the count is nonzero.
            float w = cardW + (shown - 1) * offX, h = cardH + (shown - 1) * offY;
            var root = UiKit.Node(_teamRoot, "Pile", new Vector2(w, h));
            UiKit.Place(UiKit.Rect(root), new Vector2(0.5f, 1f), new Vector2(x, top));

            // Transparent hit plate first, so every back draws above it and
            // the whole pile, not just the bottom card, takes the click.
            var hit = UiKit.Panel(root.transform, "Hit",
                new Vector2(w, h) + Vector2.one * 14f * 2f,
                Color.white, Shapes.Panel);
            hit.type = Image.Type.Sliced;
            hit.raycastTarget = true;
            var pileButton = hit.gameObject.AddComponent<Button>();
            // The plate is invisible until hovered, selected or pressed.
            pileButton.targetGraphic = hit;
            var pileColors = pileButton.colors;
            pileColors.normalColor = new Color(1f, 1f, 1f, 0f);
            var pileHighlight = new Color(1f, 1f, 1f, 0.15f);
            pileColors.selectedColor = pileHighlight;
            pileColors.highlightedColor = pileHighlight;
            pileColors.pressedColor = new Color(1f, 1f, 1f, 0.25f);
            pileButton.colors = pileColors;
            pileButton.onClick.AddListener(() => ShowTeamDeck(actor));

            const float inset = Ui_DeckHud.FrameWidth * Ui_DeckScreen.TeamPileScale;
            for (int i = 0; i < shown; i++)
            {
                // The last shown entries of the list get backs, in list order, each tinted by its
                // rarity, or white for an unknown id.
                Color rarity = Deck.TryGet(cards[cards.Count - shown + i], out var def) ? Deck.RarityColor(def.Rarity) : Color.white;
                var back = UiKit.Panel(root.transform, "Back", new Vector2(cardW, cardH), rarity, Shapes.Panel);
                back.type = Image.Type.Sliced;
                back.pixelsPerUnitMultiplier = Ui_DeckHud.BackPpu;
                var backRect = back.rectTransform;
                // Anchored at the bottom-left corner, so back i sits i steps right and up. Later
                // backs draw over earlier ones.
                backRect.anchorMin = backRect.anchorMax = Vector2.zero;
                backRect.anchoredPosition = new Vector2(i * offX + cardW * 0.5f, i * offY + cardH * 0.5f);
                // The tilt alternates sign and cycles through three sizes. For i = 0 to 4 it gives
                // +1.33, -2.67, +4, -1.33 and +2.67 degrees.
                backRect.localRotation = Quaternion.Euler(0f, 0f,
                    (((i % 2) == 0) ? 1f : -1f) * Ui_DeckHud.TiltDegrees * (i % 3 + 1) / 3f);

                // The face is inset 6.4 on each side, so the rarity color shows as a border around
                // it.
                var face = UiKit.Panel(back.transform, "Face",
                    new Vector2(cardW, cardH) - Vector2.one * (inset * 2f),
                    Ui_DeckHud.BackColor,
                    Shapes.Panel);
                face.type = Image.Type.Sliced;
                face.pixelsPerUnitMultiplier = Ui_DeckHud.BackPpu;

                // The same logo a card's own back has.
                var logo = Logo.Sprite;
                // The logo is skipped when no sprite is available.
                if (logo != null)
                    UiKit.Panel(back.transform, "Logo", Vector2.one * (cardW * Ui_DeckHud.LogoFrac),
                                Color.white, logo).preserveAspect = true;
            }

            // The count in the top right corner.
            const float countPx = Ui_DeckHud.CountChipSize * Ui_DeckScreen.TeamPileScale;
            // Created after the backs, so the chip draws above all of them.
            var chip = UiKit.Panel(root.transform, "CountChip", Vector2.one * countPx,
                Ui_DeckHud.CountChipColor, Shapes.Get(ArtShape.circle));
            chip.rectTransform.anchorMin = chip.rectTransform.anchorMax = Vector2.zero;
            // Centered on the top-right corner, pulled in by the same inset as the faces.
            chip.rectTransform.anchoredPosition = new Vector2(w - inset, h - inset);
            var countText = UiKit.Text(chip.transform, "Count", Vector2.one * countPx,
                Ui_DeckHud.CountFontSize * Ui_DeckScreen.TeamPileScale, Ui_DeckHud.CountTextColor,
                TextAlignmentOptions.Center,
                FontStyles.Bold);
            UiKit.Place(countText.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
            countText.text = cards.Count.ToString();
            return pileButton;
        }

        void BuildTeam()
        {
            var seated = Teammates();
            // Everything in the piles is scaled from 84 by 118 design units by 1.6.
            float scale = Ui_DeckScreen.TeamPileScale;
            float cardW = Ui_DeckHud.CardW * scale, cardH = Ui_DeckHud.CardH * scale;
            float offX = Ui_DeckHud.OffsetX * scale, offY = Ui_DeckHud.OffsetY * scale;
            const int maxShown = 5;
            const int perRow = 4;
            const float colW = Ui_DeckScreen.TeamBlockW, labelH = 36f;
            float pileH = cardH + (maxShown - 1) * offY;
            float rowH = labelH + Ui_DeckScreen.TeamPileGap + pileH;
            // A ceiling division over 4 per row, with at least one row so FitTeam gets a positive
            // height.
            int rows = (Mathf.Max(1, seated.Count) + perRow - 1) / perRow;

            for (int i = 0; i < seated.Count; i++)
            {
                int actor = seated[i];
                var cards = Effects.CardsOf(actor);
                // inRow is the number of piles in this row, so a short last row centers on its
                // own.
                int row = i / perRow, inRow = Mathf.Min(perRow, seated.Count - row * perRow), col = i % perRow;

                // With 3 piles in a row, columns 0, 1 and 2 sit at -384, 0 and +384, which is colW
                // plus the 24 gap.
                float x = (col - (inRow - 1) * 0.5f) * (colW + 24f);
                float y = -row * (rowH + Ui_DeckScreen.TeamRowGap);

                var label = UiKit.Text(_teamRoot, "Name", new Vector2(colW, labelH), Ui_DeckScreen.TeamNameFontSize, Ui_DeckScreen.HeaderColor,
                    TextAlignmentOptions.Center,
                    FontStyles.Bold);
                UiKit.Place(label.rectTransform, new Vector2(0.5f, 1f), new Vector2(x, y));
                UiKit.AutoSize(label, 14f);
                // The header is rich text carrying the name, the count, the state and any
                // penalties.
                label.text = TeamHeader(actor, cards.Count);

                if (cards.Count == 0)
                {
                    var none = UiKit.Text(_teamRoot, "None", new Vector2(colW, 30f), Ui_DeckScreen.FontSize, Ui_DeckScreen.InactiveColor,
                        TextAlignmentOptions.Center, FontStyles.Normal);
                    UiKit.Place(none.rectTransform, new Vector2(0.5f, 1f), new Vector2(x, y - labelH - Ui_DeckScreen.TeamPileGap));
                    none.text = Ui_DeckScreen.TeamNoCards;
                }
                else
                {
                    // The name opens the deck too.
                    label.raycastTarget = true;
                    // The name also opens the deck, but only when there is a deck to open.
                    label.gameObject.AddComponent<BackdropClick>().OnClick = () => ShowTeamDeck(actor);
                    _teamButtons.Add(Pile(actor, cards, x, y - labelH - Ui_DeckScreen.TeamPileGap, cardW, cardH, offX, offY, maxShown));
                }
            }
            // The fitted width is that of the widest row, at most 4 columns.
            FitTeam(rows * rowH + (rows - 1) * Ui_DeckScreen.TeamRowGap, Mathf.Min(Mathf.Max(1, seated.Count), perRow) * (colW + 24f));

            // Hand the controller a live deck, so the first press is a pick
            // and not a dead one.
            if (_teamButtons.Count > 0)
            {
                try { UIInputHandler.SetSelectedObject(_teamButtons[0].gameObject); }
                catch (Exception e) { Plugin.Log.LogWarning($"controller selection skipped: {e.Message}"); }
            }
        }

        // One player's full deck, scaled down, with the added-up totals of it
        // right below.
        void BuildTeamDeck(int actor)
        {
            var cards = Effects.CardsOf(actor);
            const float labelH = 36f;

            var label = UiKit.Text(_teamRoot, "Name", new Vector2(UiKit.FitWidth(1400f), labelH), Ui_DeckScreen.TeamNameFontSize, Ui_DeckScreen.HeaderColor, TextAlignmentOptions.Center, FontStyles.Bold);
            UiKit.Place(label.rectTransform, new Vector2(0.5f, 1f), Vector2.zero);
            UiKit.AutoSize(label, 14f);
            label.text = TeamHeader(actor, cards.Count);

            float top = -labelH - Ui_DeckScreen.TeamPileGap;
            float width = 0f;
            if (cards.Count == 0)
            {
                var none = UiKit.Text(_teamRoot, "None", new Vector2(1400f, 30f), Ui_DeckScreen.FontSize, Ui_DeckScreen.InactiveColor, TextAlignmentOptions.Center, FontStyles.Normal);
                UiKit.Place(none.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, top));
                none.text = Ui_DeckScreen.TeamNoCards;
                top -= 30f + 4f;
            }
            else
            {
                const float scale = Ui_DeckScreen.TeamDeckScale;
                float cardH = Ui_Card.Size.y * scale, cardW = Ui_Card.Size.x * scale;
                float gap = Ui_Fan.Spacing * scale;
                // Columns are min(count, 6) and not evened out as in the fan. 8 cards give rows of
                // 6 and 2.
                int perRow = Mathf.Min(cards.Count, MaxPerRow);
                // A ceiling division over perRow.
                int rows = (cards.Count + perRow - 1) / perRow;
                float total = perRow * cardW + (perRow - 1) * gap;
                float totalH = rows * cardH + (rows - 1) * gap;
                width = total;

                // Sized in unscaled units and then scaled by 0.8, so the grid lays out full-size
                // cells that end up drawn at 80%.
                var root = UiKit.Node(_teamRoot, "Cards", new Vector2(total / scale, totalH / scale));
                var rect = UiKit.Rect(root);
                rect.anchoredPosition = new Vector2(0f, top - totalH * 0.5f);
                rect.localScale = Vector3.one * scale;
                var grid = root.AddComponent<GridLayoutGroup>();
                grid.cellSize = Ui_Card.Size;
                grid.spacing = new Vector2(Ui_Fan.Spacing, Ui_Fan.Spacing);
                grid.childAlignment = TextAnchor.MiddleCenter;
                grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                grid.constraintCount = perRow;

                foreach (var id in cards) CardFace.Build(root.transform, id, interactive: false);
                top -= totalH;
                top -= Ui_DeckScreen.TeamStatsGap;
                // The stats panel hangs below the cards; its height moves top down so FitTeam sees
                // the full stack.
                top -= BuildTeamStats(actor, cards, top);
                // The width is at least the 980 stats panel, so a one-card deck still fits the
                // panel horizontally.
                width = Mathf.Max(width, Ui_DeckScreen.TeamStatsWidth);
            }
            // The total height is -top, because top counts down from zero at the name's top edge.
            FitTeam(-top, width);
        }

        // The always-on totals of a teammate's deck in a two-column panel.
        // Returns the panel's height.
        float BuildTeamStats(int actor, List<byte> cards, float top)
        {
            Effects.FoldAlwaysOf(actor, _always);
            // The same folded result is passed as both arguments, so every line below uses only
            // its always value.
            var guarded = BuildStats.Lines(_always, _always);

            var lines = new List<string>();
            foreach (var line in guarded)
                lines.Add(UiKit.ColorTag(GoodOrBad(line, line.Always)) + Mark(line, line.Always) + BuildStats.Say(line, line.Always) + ".</color>");

            // Situational effects were skipped above; count them so a mixed
            // deck doesn't read as fully listed.
            int hiddenConditional = SituationalCount(cards);
            if (hiddenConditional > 0)
                lines.Add(Meta + UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + (hiddenConditional == 1 ? Ui_DeckScreen.TeamSituationalOne : string.Format(Ui_DeckScreen.TeamSituationalMany, hiddenConditional)) + "</color>" + "</size>");
            if (lines.Count == 0)
                lines.Add(UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + Ui_DeckScreen.TeamNothing + "</color>");

            float lineH = Ui_DeckScreen.FontSize * Ui_DeckScreen.LineHeight, headerH = lineH * Ui_DeckScreen.HeaderSizePercent / 100f;
            // The height cap of 480 allows (480 - 36 - 21.3) / 22.8 = 18 lines per column, so keep
            // is 36. The cut then works as it does in RefreshTotals.
            int keep = Mathf.Max(4, 2 * Mathf.FloorToInt((Ui_DeckScreen.TotalsMaxHeight - Ui_DeckScreen.TotalsPad * 2f - headerH) / lineH));
            if (lines.Count > keep)
            {
                int hidden = lines.Count - (keep - 1);
                lines.RemoveRange(keep - 1, hidden);
                lines.Add(Meta + UiKit.ColorTag(Ui_DeckScreen.InactiveColor) + string.Format(Ui_DeckScreen.MoreTotalsTemplate, hidden) + "</color>" + "</size>");
            }
            int half = (lines.Count + 1) / 2;

            const float w = Ui_DeckScreen.TeamStatsWidth;
            // The height follows the left column's lines at full size and is capped at 480;
            // ellipsis handles any overflow.
            float height = Mathf.Min(Ui_DeckScreen.TotalsMaxHeight, Ui_DeckScreen.TotalsPad * 2f + headerH + half * lineH + 6f);
            var panel = UiKit.Panel(_teamRoot, "TeamStats", new Vector2(w, height), Ui_DeckScreen.TotalsPanel, Shapes.Panel);
            panel.type = Image.Type.Sliced;
            UiKit.Place(panel.rectTransform, new Vector2(0.5f, 1f), new Vector2(0f, top));
            float colW = (w - Ui_DeckScreen.TotalsPad * 2f - Ui_DeckScreen.TotalsColGap) * 0.5f;
            float colH = height - Ui_DeckScreen.TotalsPad * 2f;

            // A local function that captures this panel's column size.
            TextMeshProUGUI Column(string name, float x)
            {
                var t = UiKit.Text(panel.transform, name, new Vector2(colW, colH), Ui_DeckScreen.FontSize, UiPalette.Text,
                    TextAlignmentOptions.TopLeft, FontStyles.Normal);
                UiKit.Place(t.rectTransform, new Vector2(0f, 1f), new Vector2(x, -Ui_DeckScreen.TotalsPad));
                UiKit.LineHeight(t, Ui_DeckScreen.LineHeight);
                t.overflowMode = TextOverflowModes.Ellipsis;
                UiKit.AutoSize(t, Ui_DeckScreen.MinFontSize);
                return t;
            }

            var sb = new System.Text.StringBuilder();
            sb.Append(Header).Append("<b>").Append(UiKit.ColorTag(Ui_DeckScreen.HeaderColor)).Append(Ui_DeckScreen.StatsHeader).Append("</color></b></size>").Append("\n");
            for (int i = 0; i < half; i++) sb.Append(lines[i]).Append('\n');
            Column("Left", Ui_DeckScreen.TotalsPad).text = sb.ToString().TrimEnd();
            // Reuses the builder for the right column, which starts with a blank line in place of
            // the heading.
            sb.Length = 0;
            sb.Append('\n');
            for (int i = half; i < lines.Count; i++) sb.Append(lines[i]).Append('\n');
            Column("Right", Ui_DeckScreen.TotalsPad + colW + Ui_DeckScreen.TotalsColGap).text = sb.ToString().TrimEnd('\n', ' ');
            return height;
        }

        // Mods that depend on a condition or reach teammates and actually
        // change something.
        static int SituationalCount(List<byte> cards)
        {
            int count = 0;
            var settings = CardSettings.Current;
            foreach (byte id in cards)
            {
                if (!Deck.TryGet(id, out var def)) continue;
                for (int m = 0; m < def.Mods.Length; m++)
                {
                    var mod = def.Mods[m];
                    // The same filter as ConditionalLines: only mods that need a condition, or
                    // that reach teammates, are counted.
                    if (mod.When == Condition.always && mod.Target != ModTarget.team) continue;
                    // Counted once per mod on every card, so two copies of one card count twice.
                    // Neutral values are skipped.
                    if (!BuildStats.IsNeutral(settings.ModValue(def, m), ChannelTable.Defs[(byte)mod.Channel].IsMul)) count++;
                }
            }
            return count;
        }

        // Scale the team view to fit below the subtitle, never up past
        // design size, and center it in the room left.
        void FitTeam(float totalH, float width)
        {
            // Floored at 1 so the ratio below never divides by zero.
            totalH = Mathf.Max(1f, totalH);
            var canvas = UiKit.CanvasSize;
            float top = canvas.y * 0.5f - 190f;
            float bottom = -canvas.y * 0.5f + UiTiming.SafeMargin;
            // The scale never goes above 1. On a 1080 canvas the room is 350 - (-500) = 850, so a
            // 1000-high view scales to 0.85.
            float scale = Mathf.Min(1f, (top - bottom) / totalH, (canvas.x - UiTiming.SafeMargin * 2f) / Mathf.Max(1f, width));
            _teamRoot.localScale = Vector3.one * scale;
            // Centers the scaled view in the room. A 500-high view at scale 1 is placed at 350 -
            // (850 - 500) / 2 = 175.
            _teamRoot.anchoredPosition = new Vector2(0f, top - (top - bottom - totalH * scale) * 0.5f);
        }

        static string TeamHeader(int actor, int count)
        {
            string cardsText = count == 1 ? "1 card" : $"{count} cards";
            string state = null;
            Character character;
            if (PlayerHandler.TryGetCharacter(actor, out character) && character != null && character.data != null)
                state = character.data.dead ? "ghost" : character.data.passedOut || character.data.fullyPassedOut ? "passed out" : null;

            var sb = new System.Text.StringBuilder();
            // The size and color tags opened here stay open through the state and penalties and
            // are closed at the end.
            sb.Append(UiKit.ColorTag(Ui_DeckScreen.HeaderColor)).Append("<b>").Append(NetSend.NameOf(actor)).Append("</b></color>  ")
              .Append(Meta).Append(UiKit.ColorTag(Ui_DeckScreen.InactiveColor)).Append(cardsText);
            if (state != null) sb.Append(" · ").Append(state);

            // Penalties are listed only when the card that produces them exists.
            var doubleDeal = Effects.DoubleDealCard();
            if (doubleDeal != null)
            {
                foreach (byte p in Effects.Penalties.Of(actor))
                {
                    // Each penalty is worded on its channel; a penalty that Say reports as no
                    // change is skipped.
                    string what = BuildStats.Say(Effects.PenaltyValue(doubleDeal, p), true, null, StatWords.Of(CardPenaltyRules.ChannelFor(p)));
                    if (what != null)
                        sb.Append(" · ").Append(UiKit.ColorTag(Ui_CardEffects.BadColor)).Append("Clown Luggage penalty: ").Append(LowerFirst(what)).Append("</color>");
                }
            }
            sb.Append("</color></size>");
            return sb.ToString();
        }

        /// <summary>
        /// A value that helps on its channel gets the good color, and anything else gets the bad
        /// color.
        /// </summary>
        static Color GoodOrBad(StatLine l, float v) => BuildStats.Helps(v, l.IsMul, l.Words) ? Ui_CardEffects.GoodColor : Ui_CardEffects.BadColor;
        static string Mark(StatLine l, float v) => BuildStats.Helps(v, l.IsMul, l.Words) ? "+ " : "- ";

        /// <summary>
        /// Null or empty text comes back unchanged; "Move faster" becomes "move faster", so it
        /// reads well after a colon.
        /// </summary>
        static string LowerFirst(string text) => string.IsNullOrEmpty(text)
            ? text
            : char.ToLowerInvariant(text[0]) + text.Substring(1);
    }
}

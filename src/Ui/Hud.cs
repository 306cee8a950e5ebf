/*
 * Builds a screen overlay under the shared canvas on first use and keeps static references to its
 * panels, texts and marker labels. Calls that show something run Ensure first so the overlay
 * exists, while calls that only hide skip quietly if it was never built. A HudTicker on the root
 * calls TickTimers in each LateUpdate, which expires the toast, hides the deck and ability strip
 * off the island, redraws the deck when the input mode changes and projects the markers. Markers
 * come in as a list through SetMarkers and are drawn from a reusable pool of labels.
 */
namespace CampfireCards.Ui;

using System.Collections.Generic;
using System.Text;
using CampfireCards.Art;
using CampfireCards.Cards;
using CampfireCards.Abilities;
using CampfireCards.Net;
using CampfireCards.Generated;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What the player sees of the match, drawn over the game.</summary>
public static class Hud
{
    /// <summary>Where each overlay sits on screen.</summary>
    private static readonly float DeckBottom = Ui_DeckHud.Y;
    private static readonly float BannerTop = Ui_WaitingBanner.Top;
    /// <summary>
    /// Each top banner stacks below the one above with an 8 unit gap, so the toast starts 8 below
    /// the waiting banner's bottom edge and the prompt 8 below the toast's.
    /// </summary>
    private static readonly float ToastTop = BannerTop + Ui_WaitingBanner.Size.y + Ui_WaitingBanner.StackGap;
    private static readonly float PromptTop = ToastTop + Ui_Toast.Size.y + Ui_WaitingBanner.StackGap;

    /// <summary>
    /// Ensure uses a null root as its "not built yet" flag. Every other overlay field is assigned
    /// only in Ensure, so the null checks elsewhere mean the same thing.
    /// </summary>
    private static GameObject _root;
    private static RectTransform _rootRect;
    private static Image _waitingPanel, _toastPanel, _promptPanel;
    private static Image _hintPanel, _deckChip, _abilityPanel;
    private static TextMeshProUGUI _waitingText, _waitingOrder, _toastText, _hint, _deckCount, _promptText, _abilityBar;
    private static RectTransform _pile, _pileCards, _markerLayer;
    /// <summary>
    /// This is unscaled time, so a paused game with timeScale at zero still lets the toast expire.
    /// </summary>
    private static float _toastUntil;

    /// <summary>
    /// The pool only grows. Labels past the number drawn this frame are deactivated, not destroyed.
    /// </summary>
    private static readonly List<TextMeshProUGUI> _markerPool = new();
    /// <summary>
    /// This holds a copy of the latest list from SetMarkers, so the caller may reuse or clear its
    /// own list afterwards.
    /// </summary>
    private static readonly List<Marker> _markers = new();

    /// <summary>The input mode the deck hint was last drawn for.</summary>
    private static bool _labelsForGamepad;

    /// <summary>
    /// World is a world-space point that is projected again every frame. Label and Color make up
    /// the marker's text line, followed by the distance.
    /// </summary>
    public struct Marker
    {
        public Vector3 World;
        public string Label;
        public Color Color;
    }

    /// <summary>
    /// Safe to call repeatedly, since it builds only once. Creation order sets draw order: later
    /// siblings draw on top, so markers (created first) sit under every panel. It finishes by
    /// attaching the ticker and drawing the pile.
    /// </summary>
    public static void Ensure()
    {
        if (_root != null) return;

        _root = new GameObject("CampfireCardsHud", typeof(RectTransform));
        // Passing false keeps local values, so the stretch fits the canvas rather than the old
        // world placement.
        _root.transform.SetParent(UiKit.Canvas.transform, false);
        _rootRect = UiKit.Rect(_root);
        UiKit.Stretch(_rootRect);

        var layer = new GameObject("Markers", typeof(RectTransform));
        layer.transform.SetParent(_root.transform, false);
        _markerLayer = UiKit.Rect(layer);
        UiKit.Stretch(_markerLayer);

        // Waiting banner.
        _waitingPanel = UiKit.Panel(_root.transform, "WaitingBanner", Ui_WaitingBanner.Size, Ui_WaitingBanner.Panel);
        // The banner is anchored to top centre and pushed down by BannerTop.
        UiKit.Place(_waitingPanel.rectTransform, new Vector2(0.5f, 1), new Vector2(0, -BannerTop));
        // Each line gets half the banner height and 24 units less width. The status line is pinned
        // to the top and the order line to the bottom, so the two split the banner.
        var textBox = new Vector2(Ui_WaitingBanner.Size.x - 24, Ui_WaitingBanner.Size.y * 0.5f);
        _waitingText = UiKit.Text(_waitingPanel.transform, "Text", textBox, Ui_WaitingBanner.FontSize, Ui_WaitingBanner.Color, TextAlignmentOptions.Center, FontStyles.Bold);
        UiKit.Place(_waitingText.rectTransform, new Vector2(0.5f, 1), new Vector2(0, -2));
        UiKit.AutoSize(_waitingText, Ui_WaitingBanner.MinFontSize);
        _waitingOrder = UiKit.Text(_waitingPanel.transform, "Order", textBox, Ui_WaitingBanner.OrderFontSize, Ui_WaitingBanner.Color, TextAlignmentOptions.Center);
        UiKit.Place(_waitingOrder.rectTransform, new Vector2(0.5f, 0), new Vector2(0, 2));
        UiKit.AutoSize(_waitingOrder, Mathf.Min(Ui_WaitingBanner.MinFontSize, Ui_WaitingBanner.OrderFontSize));
        _waitingPanel.gameObject.SetActive(false);

        // The visible deck.
        _hintPanel = UiKit.Panel(_root.transform, "DeckHintPanel", Vector2.zero, Ui_DeckHud.Panel, Shapes.Panel);
        _hintPanel.type = Image.Type.Sliced;
        _hint = UiKit.Text(_root.transform, "DeckHint", new Vector2(Ui_DeckHud.Width, 24), Ui_DeckHud.FontSize, Ui_DeckHud.HintColor, TextAlignmentOptions.BottomLeft);
        UiKit.Place(_hint.rectTransform, new Vector2(0, 0), new Vector2(28, DeckBottom + Ui_DeckHud.Padding));
        UiKit.AutoSize(_hint, Ui_DeckHud.MinFontSize);

        var pile = new GameObject("DeckPile", typeof(RectTransform));
        pile.transform.SetParent(_root.transform, false);
        _pile = UiKit.Rect(pile);
        // With a bottom-left anchor and pivot, sizeDelta grows the pile up and right from its
        // anchoredPosition.
        _pile.anchorMin = _pile.anchorMax = _pile.pivot = new Vector2(0, 0);   // resized in RefreshMyCards
        var cardsLayer = new GameObject("Cards", typeof(RectTransform));
        cardsLayer.transform.SetParent(_pile, false);
        _pileCards = UiKit.Rect(cardsLayer);
        UiKit.Stretch(_pileCards);
        // This transparent panel is created after the Cards layer, so it lies over the card backs
        // and catches clicks on the whole pile even though it is invisible.
        var hit = UiKit.Panel(_pile, "Hit", Vector2.zero, new Color(1, 1, 1, 0));
        UiKit.Stretch(hit.rectTransform);
        hit.raycastTarget = true;
        var button = hit.gameObject.AddComponent<Button>();
        button.transition = Selectable.Transition.None;
        // Navigation off keeps keyboard or gamepad selection from landing on the pile.
        button.navigation = new Navigation { mode = Navigation.Mode.None };
        button.onClick.AddListener(DeckScreen.ToggleFromHud);
        // The chip is anchored to the pile's bottom-left corner so RefreshMyCards can place it
        // using the pile's own width and height.
        _deckChip = UiKit.Panel(_pile, "CountChip", Vector2.one * Ui_DeckHud.CountChipSize, Ui_DeckHud.CountChipColor, Shapes.Get(ArtShape.circle));
        _deckChip.rectTransform.anchorMin = _deckChip.rectTransform.anchorMax = Vector2.zero;
        _deckCount = UiKit.Text(_deckChip.transform, "Count", Vector2.one * Ui_DeckHud.CountChipSize, Ui_DeckHud.CountFontSize, Ui_DeckHud.CountTextColor, TextAlignmentOptions.Center, FontStyles.Bold);
        UiKit.Place(_deckCount.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero);
        // The deck stays hidden until RefreshMyCards finds held cards; this needs _hint and _pile,
        // both assigned above.
        ShowDeck(false);

        // Own ability / cooldown strip, bottom right.
        _abilityPanel = UiKit.Panel(_root.transform, "AbilityPanel", Vector2.zero, Ui_AbilityBar.Panel, Shapes.Panel);
        _abilityPanel.type = Image.Type.Sliced;
        _abilityBar = UiKit.Text(_root.transform, "AbilityBar", Ui_AbilityBar.Size, Ui_AbilityBar.FontSize, Ui_AbilityBar.Color, TextAlignmentOptions.BottomRight);
        // The bar is anchored bottom-right, so negative x moves it in from the right edge.
        UiKit.Place(_abilityBar.rectTransform, new Vector2(1, 0),
            new Vector2(Ui_AbilityBar.X - Ui_AbilityBar.Padding, Ui_AbilityBar.Y + Ui_AbilityBar.Padding));
        UiKit.LineHeight(_abilityBar, Ui_AbilityBar.LineHeight);
        UiKit.AutoSize(_abilityBar, Ui_AbilityBar.MinFontSize);
        ShowCorner(_abilityBar, _abilityPanel, false);

        // Toast.
        _toastPanel = UiKit.Panel(_root.transform, "Toast", Ui_Toast.Size, Ui_Toast.Panel);
        UiKit.Place(_toastPanel.rectTransform, new Vector2(0.5f, 1), new Vector2(0, -ToastTop));
        _toastText = UiKit.Text(_toastPanel.transform, "Text", Ui_Toast.Size, Ui_Toast.FontSize, Ui_Toast.Color, TextAlignmentOptions.Center);
        _toastText.margin = new Vector4(Ui_Toast.Padding, 0, Ui_Toast.Padding, 0);
        UiKit.AutoSize(_toastText, Ui_Toast.MinFontSize);
        _toastPanel.gameObject.SetActive(false);

        // Picker prompt.
        _promptPanel = UiKit.Panel(_root.transform, "Prompt", Ui_Prompt.Size, Ui_Prompt.Panel);
        UiKit.Place(_promptPanel.rectTransform, new Vector2(0.5f, 1), new Vector2(0, -PromptTop));
        _promptText = UiKit.Text(_promptPanel.transform, "Text", Ui_Prompt.Size, Ui_Prompt.FontSize, Ui_Prompt.Color, TextAlignmentOptions.Center);
        _promptText.margin = new Vector4(Ui_Prompt.Padding, 0, Ui_Prompt.Padding, 0);
        UiKit.AutoSize(_promptText, Ui_Prompt.MinFontSize);
        _promptPanel.gameObject.SetActive(false);

        // Per-frame work lives on the root, so it ends if the root object is destroyed.
        _root.AddComponent<HudTicker>();
        RefreshMyCards();
    }

    // --- waiting, toasts, prompts ------------------------------------------------

    public static void ShowWaiting(string status, string order)
    {
        Ensure();
        // A null order shows as an empty second line.
        UiKit.FitBanner(_waitingPanel, Ui_WaitingBanner.Size.x, _waitingText, _waitingOrder);
        _waitingText.text = status;
        _waitingOrder.text = order ?? "";
        _waitingPanel.gameObject.SetActive(true);
    }

    public static void HideWaiting()
    {
        // This does not build the overlay; hiding before Ensure has nothing to do.
        if (_waitingPanel != null) _waitingPanel.gameObject.SetActive(false);
    }

    public static void Toast(string message, bool warning = false)
    {
        Ensure();
        UiKit.FitBanner(_toastPanel, Ui_Toast.Size.x, _toastText);
        _toastText.text = message;
        _toastPanel.gameObject.SetActive(true);
        // Warnings stay 8 seconds and others 3. A new toast replaces the text and restarts the
        // timer.
        _toastUntil = Time.unscaledTime + (warning ? UiTiming.WarningToastSeconds : UiTiming.ToastSeconds);
        Plugin.Verbose("Toast: " + message);
    }

    public static void ShowPrompt(string message)
    {
        Ensure();
        UiKit.FitBanner(_promptPanel, Ui_Prompt.Size.x, _promptText);
        _promptText.text = message;
        _promptPanel.gameObject.SetActive(true);
    }

    public static void HidePrompt()
    {
        if (_promptPanel != null) _promptPanel.gameObject.SetActive(false);
    }

    // --- the deck + ability bars ------------------------------------------------

    /// <summary>
    /// Shows a corner bar together with its backing, or hides both.
    /// </summary>
    private static void ShowCorner(TextMeshProUGUI text, Image panel, bool show)
    {
        // When showing, FitBacking sizes the panel to the text with 12 units of padding. When
        // hiding, the panel is switched off directly.
        text.gameObject.SetActive(show);
        if (show) UiKit.FitBacking(panel, text, Ui_AbilityBar.Padding);
        else panel.gameObject.SetActive(false);
    }

    /// <summary>Shows or hides the deck-key line and its pile together.</summary>
    private static void ShowDeck(bool show)
    {
        // The guard lets Ensure's own early call and CloseAll run before or without a built deck.
        if (_hint == null) return;
        _hint.gameObject.SetActive(show);
        if (show) UiKit.FitBacking(_hintPanel, _hint, Ui_DeckHud.Padding);
        else _hintPanel.gameObject.SetActive(false);
        _pile.gameObject.SetActive(show);
    }

    /// <summary>Redraws the deck pile above the bottom-left hint.</summary>
    public static void RefreshMyCards()
    {
        // Stores the input mode used for this drawing so TickTimers can spot a change and redraw.
        // With no held cards the hint and pile are hidden.
        if (_hint == null) return;
        _labelsForGamepad = Controls.UsingGamepad;
        var mine = Cards.Effects.CardsOf(NetSend.LocalActor);
        if (mine.Count == 0)
        {
            ShowDeck(false);
            return;
        }
        _hint.text = string.Format(Ui_DeckHud.HintTemplate, Plugin.BuildScreenKeyLabel);
        // The deck is shown only on the island, even when cards are held.
        ShowDeck(RunState.OnIsland);

        // A fanned stack of card backs, each in its rarity's colour, with the count in the corner.
        for (int i = _pileCards.childCount - 1; i >= 0; i--) Object.Destroy(_pileCards.GetChild(i).gameObject);
        // At most five backs are drawn, but the chip shows the full total. For 8 cards: shown 5,
        // width 84 + 4×7 = 112, height 118 + 4×5 = 138.
        int shown = Mathf.Min(mine.Count, (int)Ui_DeckHud.MaxShown);
        float width = Ui_DeckHud.CardW + (shown - 1) * Ui_DeckHud.OffsetX;
        float height = Ui_DeckHud.CardH + (shown - 1) * Ui_DeckHud.OffsetY;
        _pile.sizeDelta = new Vector2(width, height);
        // The pile sits 12 above the hint's backing. With a 30 high backing, y is 200 + 30 + 12 =
        // 242. This reads the backing as ShowDeck just left it.
        float hintHeight = _hintPanel.gameObject.activeSelf ? _hintPanel.rectTransform.sizeDelta.y : 0;
        _pile.anchoredPosition = new Vector2(Ui_DeckHud.X, DeckBottom + hintHeight + Ui_DeckHud.PileGap);
        for (int k = 0; k < shown; k++)
        {
            // Takes the last `shown` cards. With 8 cards, k = 0..4 reads indices 3..7, and later
            // children draw on top, so index 7 is uppermost.
            byte card = mine[mine.Count - shown + k];  // the newest are drawn on top
            CardDef def;
            // A card id the deck does not know gets a white back.
            var rarity = Deck.TryGet(card, out def) ? Deck.RarityColor(def.Rarity) : Color.white;
            var back = UiKit.Panel(_pileCards, "Back", new Vector2(Ui_DeckHud.CardW, Ui_DeckHud.CardH), rarity, Shapes.Panel);
            back.type = Image.Type.Sliced;
            back.pixelsPerUnitMultiplier = Ui_DeckHud.BackPpu;
            var rect = back.rectTransform;
            rect.anchorMin = rect.anchorMax = Vector2.zero;
            // Starts at half of the 84 by 118 card size and steps 7 right and 5 up per card. This
            // matches the growth of the pile's width and height.
            rect.anchoredPosition = new Vector2(k * Ui_DeckHud.OffsetX + Ui_DeckHud.CardW * 0.5f,
                k * Ui_DeckHud.OffsetY + Ui_DeckHud.CardH * 0.5f);
            // The tilt alternates sign and cycles in size. For k = 0..4 it is +1.33, −2.67, +4,
            // −1.33 and +2.67 degrees.
            rect.localRotation = Quaternion.Euler(0, 0, ((k % 2 == 0) ? 1f : -1f) * Ui_DeckHud.TiltDegrees * (k % 3 + 1) / 3f);
            // The face is 8 units smaller than the back, leaving the rarity colour as a rim.
            var face = UiKit.Panel(back.transform, "Face", new Vector2(Ui_DeckHud.CardW, Ui_DeckHud.CardH) - Vector2.one * (Ui_DeckHud.FrameWidth * 2f), Ui_DeckHud.BackColor, Shapes.Panel);
            face.type = Image.Type.Sliced;
            face.pixelsPerUnitMultiplier = Ui_DeckHud.BackPpu;
            var logo = Art.Logo.Sprite;
            // The logo is optional. It spans 80% of the card width and keeps its proportions.
            if (logo != null) UiKit.Panel(back.transform, "Logo", Vector2.one * (Ui_DeckHud.CardW * Ui_DeckHud.LogoFrac), Color.white, logo).preserveAspect = true;
        }
        _deckChip.rectTransform.anchoredPosition = new Vector2(width - Ui_DeckHud.FrameWidth, height - Ui_DeckHud.FrameWidth);
        // Moved last so the chip draws above the card layer and the hit panel.
        _deckChip.transform.SetAsLastSibling();
        _deckCount.text = mine.Count.ToString();
    }

    /// <summary>Paints one line per held ability that has a status or cooldown to show.</summary>
    public static void RefreshAbilityBar(Character me)
    {
        // Builds one coloured line per held ability whose status is not empty. A card whose Status
        // throws counts as having none, so one card cannot break the bar.
        if (_abilityBar == null) return;
        var bar = new StringBuilder();
        foreach (var card in LocalCards.All)
        {
            AbilityStatus status;
            try { status = card.Status(me); } catch { status = AbilityStatus.None; }
            if (status.IsEmpty) continue;
            bar.Append(UiKit.ColorTag(status.Ready ? Ui_AbilityBar.ReadyColor : Ui_AbilityBar.WaitColor))
                .Append(status.Text).Append("</color>\n");
        }
        // TrimEnd drops the newline after the last line.
        var text = bar.ToString().TrimEnd();
        bool show = text.Length > 0 && RunState.OnIsland;
        // If neither the text nor the visibility changed, it returns early to skip resizing on
        // every call.
        if (text == _abilityBar.text && show == _abilityBar.gameObject.activeSelf) return;
        _abilityBar.text = text;
        // Grow the bar to TMP's preferred height (wraps and all) at the panel's width.
        float height = Mathf.Clamp(
            _abilityBar.GetPreferredValues(text, Ui_AbilityBar.Size.x, float.PositiveInfinity).y + 8,
            Ui_AbilityBar.Size.y, Ui_AbilityBar.MaxHeight);
        // The height is clamped between the bar's base height and 300, so a long list stops
        // growing at 300.
        _abilityBar.rectTransform.sizeDelta = new Vector2(Ui_AbilityBar.Size.x, height);
        // The backing is fitted after the resize so it matches the new height.
        ShowCorner(_abilityBar, _abilityPanel, show);
    }

    // --- markers ----------------------------------------------------------------

    /// <summary>Replaces every ability's markers with what was computed this tick.</summary>
    public static void SetMarkers(List<Marker> markers)
    {
        // A null list just clears. The new markers appear on the next TickTimers.
        _markers.Clear();
        if (markers != null) _markers.AddRange(markers);
    }

    public static void ClearMarkers()
    {
        // Pooled labels are hidden at once instead of waiting for the next draw.
        _markers.Clear();
        foreach (var text in _markerPool) if (text != null) text.gameObject.SetActive(false);
    }

    private static void DrawMarkers()
    {
        if (_markerLayer == null) return;
        // Any exception while reaching MainCamera is swallowed, and Camera.main is used instead.
        Camera camera = null;
        try { camera = MainCamera.instance != null ? MainCamera.instance.GetComponent<Camera>() : null; }
        catch { }
        if (camera == null) camera = Camera.main;
        var me = Character.localCharacter;

        int used = 0;
        // Without a camera, a local character or the island, nothing is drawn and the loop below
        // hides every pooled label.
        if (camera != null && me != null && RunState.OnIsland)
        {
            foreach (var marker in _markers)
            {
                var screen = camera.WorldToScreenPoint(marker.World);
                // z is depth in front of the camera. Points at or behind 0.1 are skipped so they
                // do not show mirrored on screen.
                if (screen.z <= 0.1f) continue;    // behind the camera
                // A null camera is what Unity expects for a screen-space overlay canvas. The
                // result is in the stretched marker layer's local space, with its origin at the
                // centre, matching the centred label anchors.
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        _markerLayer, screen, null, out var local)) continue;
                // `used` grows only for drawn markers, so skipped ones take no label.
                var label = MarkerText(used++);
                label.rectTransform.anchoredPosition = local;
                // The distance is from the local character's centre, rounded to whole metres, for
                // example 37.6 gives 38.
                int metres = Mathf.RoundToInt(Vector3.Distance(marker.World, me.Center));
                label.text = UiKit.ColorTag(marker.Color) + string.Format(Ui_Marker.Template, marker.Label, metres) + "</color>";
                label.gameObject.SetActive(true);
            }
        }
        // Labels drawn last frame but not this one are hidden.
        for (int i = used; i < _markerPool.Count; i++)
            if (_markerPool[i] != null) _markerPool[i].gameObject.SetActive(false);
    }

    private static TextMeshProUGUI MarkerText(int i)
    {
        // Callers ask for indices in order, so each call adds at most one label.
        while (_markerPool.Count <= i)
        {
            var text = UiKit.Text(_markerLayer, "Marker", Ui_Marker.Size, Ui_Marker.FontSize,
                Ui_Marker.Color, TextAlignmentOptions.Center, FontStyles.Bold);
            text.rectTransform.anchorMin = text.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            text.raycastTarget = false;   // must never block a click
            UiKit.TryOutline(text, Ui_Marker.Outline);
            _markerPool.Add(text);
        }
        return _markerPool[i];
    }

    // --- lifecycle ---------------------------------------------------------------

    /// <summary>
    /// Takes every overlay down at once.
    /// </summary>
    /// <remarks>
    /// Leaving or losing the seat must leave nothing of ours on screen, least of all the deck
    /// screen covering the game.
    /// </remarks>
    public static void CloseAll()
    {
        // Later refreshes can show the deck and ability bar again once their conditions hold.
        HideWaiting();
        HidePrompt();
        CardPicker.HideAll();
        DeckScreen.HideIfOpen();
        BugReportScreen.HideIfOpen();
        ClearMarkers();
        if (_toastPanel != null) _toastPanel.gameObject.SetActive(false);
        ShowDeck(false);
        if (_abilityBar != null) ShowCorner(_abilityBar, _abilityPanel, false);
    }

    internal static void TickTimers()
    {
        // The toast hides once unscaled time passes its deadline.
        if (_toastPanel != null && _toastPanel.gameObject.activeSelf && Time.unscaledTime > _toastUntil)
            _toastPanel.gameObject.SetActive(false);
        if (!RunState.OnIsland)
        {
            // Checking activeSelf first avoids refitting panels every frame while off the island.
            if (_hint != null && _hint.gameObject.activeSelf) ShowDeck(false);
            if (_abilityBar != null && _abilityBar.gameObject.activeSelf) ShowCorner(_abilityBar, _abilityPanel, false);
        }
        else if (_hint != null && Controls.UsingGamepad != _labelsForGamepad)
        {
            RefreshMyCards();   // the labels swap as soon as you pick up or put down the controller
        }
        // Markers are redrawn every frame so labels follow the camera even when the marker list is
        // unchanged.
        DrawMarkers();
    }
}

/// <summary>Drives the per-frame HUD work.</summary>
/// <remarks>
/// LateUpdate so the camera is already where it will be drawn: markers must not lag the world.
/// </remarks>
public class HudTicker : MonoBehaviour
{
    private void LateUpdate() => Hud.TickTimers();
}

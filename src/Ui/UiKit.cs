/*
 * Provides one lazily created overlay canvas that survives scene loads, and a scale factor that
 * CanvasFit turns into the canvas reference resolution. It also provides a cached TextMeshPro font
 * that prefers a custom .ttf and falls back to the game's font. Node, Panel and Text create
 * centred RectTransforms, and Place, Stretch, FitBanner, FitBacking and AutoSize adjust them
 * afterwards. Text reads Font, so the first text built triggers the font lookup. CanvasSize and
 * FitWidth keep widths inside the visible canvas when Scale enlarges everything.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CampfireCards.Ui
{
    /// <summary>
    /// Shared UGUI plumbing for every window.
    /// One ScreenSpaceOverlay canvas for the whole mod, kept alive across scenes. Scaled to the screen
    /// (matchWidthOrHeight 0.5), so sizes in the Generated.* constants stay resolution independent.
    /// Art comes from CampfireCards.Art.Shapes.
    /// </summary>
    public static class UiKit
    {
        /// <summary>
        /// Created on the first access of Canvas and kept for the session.
        /// </summary>
        static Canvas _canvas;

        public static Canvas Canvas
        {
            get
            {
                if (_canvas != null) return _canvas;
                var go = new GameObject("CampfireCardsCanvas");
                // Survives scene loads, so windows parented here outlive the scene they were
                // opened in.
                Object.DontDestroyOnLoad(go);
                _canvas = go.AddComponent<Canvas>();
                _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // Draws above overlay canvases that have a lower sorting order.
                _canvas.sortingOrder = Generated.UiTiming.SortingOrder;
                var scaler = go.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.matchWidthOrHeight = 0.5f;
                go.AddComponent<GraphicRaycaster>();
                // Applied at once so the first frame already uses the scaled reference; CanvasFit
                // then keeps it current.
                go.AddComponent<CanvasFit>().Apply();
                return _canvas;
            }
        }

        // One size multiplier for every mod window (their sizes are constants in the reference
        // metrics, so scaling that whole space scales the windows together):
        // UiScale 0 (default) is automatic (1.15 at 900 pixels high or less), above that a
        // fixed factor clamped to 0.75..1.5.
        public static float Scale
        {
            get
            {
                // A missing config entry counts as 0, the automatic mode. A configured value above
                // 0 but below 0.75 is still raised to 0.75 by the clamp.
                float configured = Plugin.UiScale != null ? Plugin.UiScale.Value : 0f;
                if (configured <= 0f) return Screen.height <= Generated.UiTiming.SmallScreenHeight ? Generated.UiTiming.SmallScreenScale : 1f;
                return Mathf.Clamp(configured, Generated.UiTiming.MinUiScale, Generated.UiTiming.MaxUiScale);
            }
        }

        // Canvas reference-resolution override: same width/height ratio, scaled by Scale.
        public static Vector2 ScaledReference => Generated.UiTiming.ReferenceResolution / Scale;

        // Screen size in canvas units at the current resolution and Scale: windows clamp
        // themselves to this so nothing is drawn off-screen when the UiScale multiplier
        // outgrows the physical resolution.
        public static Vector2 CanvasSize
        {
            get
            {
                Vector2 reference = ScaledReference;
                // With matchWidthOrHeight 0.5, the scaler's factor is the geometric mean of the
                // width and height ratios. A 2560×1080 screen against a 1600×900 reference gives
                // sqrt(1.6 × 1.2) ≈ 1.386, so the canvas spans about 1847×779 units.
                float matched = Mathf.Sqrt((Screen.width / reference.x) * (Screen.height / reference.y));
                // A zero screen size gives a zero factor, and the reference is returned instead of
                // dividing by it.
                return matched > 0f ? new Vector2(Screen.width, Screen.height) / matched : reference;
            }
        }

        /// <summary>
        /// Resolved on first use by Font and reused after that. It stays null when no font is found
        /// at all, and the search and log line then repeat on the next access.
        /// </summary>
        static TMP_FontAsset _font;
        public static TMP_FontAsset Font
        {
            get
            {
                if (_font != null) return _font;
                TMP_FontAsset gameFont = GameFont();
                // The custom file is tried at most once. A failed load is not retried, and the
                // game font is used from then on.
                if (!_customTried && Plugin.CustomFont != null && Plugin.CustomFont.Value)
                {
                    _customTried = true;
                    // Path.Combine with an empty folder yields the bare file name, which is
                    // resolved against the working directory.
                    _custom = LoadFont(Path.Combine(Plugin.PluginDir ?? "", Generated.UiTiming.FontFile), gameFont);
                }
                _font = _custom ?? gameFont;
                Plugin.Log.LogInfo("UI font: " + (_font != null ? _font.name : "none"));
                return _font;
            }
        }
        static TMP_FontAsset _custom;
        static bool _customTried;

        static TMP_FontAsset GameFont()
        {
            TMP_FontAsset f = null;
            // Any exception from the TMP settings is treated as having no default.
            try { f = TMP_Settings.defaultFontAsset; } catch { }
            if (f == null)
            {
                // Falls back to any loaded font asset, preferring one whose name contains SDF in
                // any letter case, then the first one found, then null.
                var all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                f = all.FirstOrDefault(a => a != null && a.name.IndexOf("SDF", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? all.FirstOrDefault();
            }
            return f;
        }

        // Builds an SDF font asset from a .ttf in the plugin folder.
        // Null (console line, game font) when the file is missing or unreadable.
        static TMP_FontAsset LoadFont(string path, TMP_FontAsset fallback)
        {
            if (!File.Exists(path)) { Plugin.Log.LogWarning("UI font file not found (" + path + "); using the game's font."); return null; }
            try
            {
                // Face 0, sampled at 90 points with 9 pixels of padding, rendered as anti-aliased
                // SDF into 1024×1024 atlas pages.
                var f = TMP_FontAsset.CreateFontAsset(path, 0, 90, 9,
                    UnityEngine.TextCore.LowLevel.GlyphRenderMode.SDFAA, 1024, 1024);
                if (f == null) { Plugin.Log.LogWarning("UI font could not be read (" + path + "); using the game's font."); return null; }
                f.name = Path.GetFileNameWithoutExtension(path);
                f.isMultiAtlasTexturesEnabled = true;                 // new atlas pages when one fills up
                f.boldStyle = Generated.UiTiming.FontBoldStyle; f.boldSpacing = Generated.UiTiming.FontBoldSpacing;               // bold from the regular weight
                if (fallback != null) f.fallbackFontAssetTable = new List<TMP_FontAsset> { fallback };  // the game's font keeps missing glyphs
                // Marked so that unloading unused assets does not free the font, its material or
                // its atlas while text still uses them.
                f.hideFlags = HideFlags.DontUnloadUnusedAsset;
                if (f.material != null) f.material.hideFlags = HideFlags.DontUnloadUnusedAsset;
                if (f.atlasTexture != null) f.atlasTexture.hideFlags = HideFlags.DontUnloadUnusedAsset;
                return f;
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("UI font failed to load (" + e.Message + "); using the game's font."); return null; }
        }

        public static RectTransform Rect(GameObject go)
            => (go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>());

        public static GameObject Node(Transform parent, string name, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays false keeps the local layout set below instead of preserving a
            // world position.
            go.transform.SetParent(parent, false);
            var rt = Rect(go);
            rt.sizeDelta = size;
            // Centred anchors and pivot make sizeDelta the real size; callers then move the node
            // with Place.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            return go;
        }

        // Stretch to the parent (backdrops).
        public static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        }

        // Pin a rect to an anchor point (0..1 in both axes) with an offset from it.
        public static void Place(RectTransform rt, Vector2 anchor, Vector2 pos)
        {
            // The pivot equals the anchor, so the offset is measured from the matching edge.
            // Anchor (0.5, 1) with (0, −18) puts the rect's top edge 18 below the parent's top.
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = pos;
        }

        public static Image Panel(Transform parent, string name, Vector2 size, Color color, Sprite sprite = null)
        {
            var img = Node(parent, name, size).AddComponent<Image>();
            img.color = color;
            img.sprite = sprite;                  // null = plain colour panel
            // Panels ignore clicks by default; a caller that must block input, such as the chooser
            // backdrop, turns this back on.
            img.raycastTarget = false;
            return img;
        }

        public static TextMeshProUGUI Text(Transform parent, string name, Vector2 size, float fontSize, Color color,
                                           TextAlignmentOptions align, FontStyles style = FontStyles.Normal)
        {
            var node = Node(parent, name, size);
            var t = node.AddComponent<TextMeshProUGUI>();
            // Reading Font here runs the font lookup for the first text built. With no font found,
            // the component keeps its own default.
            if (Font != null) t.font = Font;
            t.fontSize = fontSize;
            t.color = color;
            t.alignment = align;
            t.fontStyle = style;
            t.textWrappingMode = TextWrappingModes.Normal;
            // Boxes lower than one and a half lines overflow instead of showing an ellipsis.
            // Height 30 at size 24 gives 30 < 36, so Overflow; height 48 at size 30 gives 48 ≥ 45,
            // so Ellipsis.
            t.overflowMode = size.y < fontSize * 1.5f ? TextOverflowModes.Overflow : TextOverflowModes.Ellipsis;
            t.raycastTarget = false;
            t.richText = true;    // in-text colour markup
            return t;
        }

        // Line spacing (em multiple): keeps the gap between stacked lines constant across
        // font sizes and fonts.
        public static void LineHeight(TextMeshProUGUI t, float em)
        {
            var font = t.font;
            if (font == null || font.faceInfo.pointSize <= 0f) return;
            // lineSpacing adds em/100 units to the font's own line height, so the font's natural
            // ratio is subtracted. A font whose line height is 1.2 × its point size, with em 1.0,
            // gets −20. A missing font or zero point size leaves spacing unchanged and avoids a
            // division by zero.
            t.lineSpacing = (em - font.faceInfo.lineHeight / font.faceInfo.pointSize) * 100f;
        }

        // Banner widths stay clamped to the screen at any UiScale.
        public static float FitWidth(float wanted) => Mathf.Min(wanted, CanvasSize.x - Generated.UiTiming.SafeMargin * 2f);

        // Resize a top banner and its text lines to a clamped width, keeping panel and text
        // edges aligned so the text stays centred on the panel (default-size layout unchanged).
        public static void FitBanner(Image panel, float wanted, params TextMeshProUGUI[] lines)
        {
            float panelW = FitWidth(wanted);
            // Every line changes by the same delta as the panel, so the gaps between text and
            // panel edges stay as built. A panel of 1400 with lines of 1360, fitted to 1120, gives
            // delta 280 and lines of 1080. A negative delta widens them back.
            float delta = panel.rectTransform.sizeDelta.x - panelW;
            if (Mathf.Abs(delta) < 0.5f) return;
            panel.rectTransform.sizeDelta = new Vector2(panelW, panel.rectTransform.sizeDelta.y);
            foreach (var line in lines)
                line.rectTransform.sizeDelta = new Vector2(line.rectTransform.sizeDelta.x - delta, line.rectTransform.sizeDelta.y);
        }

        // Shrink long texts to fit the fixed box instead of being cut off (min fontSize).
        public static void AutoSize(TextMeshProUGUI t, float min)
        {
            t.enableAutoSizing = true;
            // The current size becomes the maximum, and the minimum never exceeds it, so a min
            // above the size keeps the text at its size.
            t.fontSizeMax = t.fontSize;
            t.fontSizeMin = Mathf.Min(min, t.fontSize);
        }

        // A backing plate sized to the text's drawn bounds, with pad on every side.
        public static void FitBacking(Image panel, TextMeshProUGUI text, float pad)
        {
            // Regenerates the text mesh now, so textBounds match the current string in this frame.
            text.ForceMeshUpdate(true);
            var b = text.textBounds;                   // local, generated advance
            bool any = !string.IsNullOrEmpty(text.text) && b.size.x > 0f && b.size.y > 0f;
            panel.gameObject.SetActive(any);           // an empty line draws nothing
            if (!any) return;
            var plate = panel.rectTransform; var textRect = text.rectTransform;
            // The plate covers the text exactly, so force it to the text's own anchor box
            // with a bottom-left pivot: it then sits wherever the text does.
            plate.anchorMin = textRect.anchorMin; plate.anchorMax = textRect.anchorMax; plate.pivot = Vector2.zero;
            plate.sizeDelta = new Vector2(b.size.x + pad * 2f, b.size.y + pad * 2f);
            // Bounds are relative to the text's pivot. With pad 6 and bounds starting at (−50,
            // −12) sized 100×24, the plate is 112×36 and starts at the text position plus (−56,
            // −18).
            plate.anchoredPosition = textRect.anchoredPosition + new Vector2(b.min.x - pad, b.min.y - pad);
        }

        // RRGGBB in uppercase hex for rich-text colours.
        public static string Hex(Color c) => ColorUtility.ToHtmlStringRGB(c);

        // Opening rich-text colour tag, e.g. "<color=#FF00C8>".
        public static string ColorTag(Color c) => "<color=#" + ColorUtility.ToHtmlStringRGB(c) + ">";

        // Best-effort glyph outline through the font material. Returns quietly on any
        // failure so text is never lost.
        public static void TryOutline(TextMeshProUGUI t, float width)
        {
            try
            {
                if (t == null || t.font == null || t.font.material == null) return;
                t.outlineWidth = width;
                t.outlineColor = Color.black;
            }
            catch (System.Exception e) { Plugin.Verbose("outline skipped: " + e.Message); }
        }
    }
}

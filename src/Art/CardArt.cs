/*
 * Fills a card's art window with one of two visuals: a PNG the user placed under the plugin's
 * art/cards folder, stretched to the window, or layered shapes from a motif table that a CardArt
 * component moves every frame. CustomCardImages loads each user image at most once per key,
 * caching failures as null, until Clear destroys what it loaded. Layer colours come from the
 * card's theme through ColorFor, and each layer's animation is computed from unscaled time in
 * Tick. Logo loads the card-back image on first access and keeps the result, including a failure,
 * for the rest of the session.
 */
using System;
using System.Collections.Generic;
using CampfireCards.Cards;
using CampfireCards.Generated;
using UnityEngine;
using UnityEngine.UI;

namespace CampfireCards.Art;

// A motif keeps its own shape, so the art is drawn as one Image per layer, placed with the [x,y,w,h] the art was
// designed in, and animated every frame.
public class CardArt : MonoBehaviour
{
    /// <summary>
    /// A custom image takes priority; in that case no CardArt component is added and nothing
    /// animates.
    /// </summary>
    public static void Build(RectTransform window, int motifIndex, ThemeDef theme, string cardKey)
    {
        Sprite custom = CustomCardImages.Get(cardKey);
        if (custom != null)
        {
            var go = new GameObject("CustomArt", typeof(RectTransform));
            go.transform.SetParent(window, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Anchors at the window's corners with zero offsets make the image fill the window,
            // and preserveAspect keeps its proportions inside it.
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            var image = go.AddComponent<Image>();
            image.sprite = custom;
            image.color = Color.white;
            image.preserveAspect = true;
            image.raycastTarget = false;
            return;
        }

        // Added before the motif index is checked, so an out-of-range index leaves a component
        // with no layers, whose Tick does nothing.
        var art = window.gameObject.AddComponent<CardArt>();

        if (motifIndex < 0 || motifIndex >= ArtTable.Motifs.Length) return;
        foreach (ArtLayer layer in ArtTable.Motifs[motifIndex].Layers)
        {
            var go = new GameObject("Layer_" + layer.Shape, typeof(RectTransform));
            go.transform.SetParent(window, false);
            var rt = (RectTransform)go.transform;
            // Centre anchors and pivot make X and Y offsets from the window's centre and rotate
            // each layer about its own middle.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(layer.W, layer.H);
            rt.anchoredPosition = new Vector2(layer.X, layer.Y);
            rt.localEulerAngles = new Vector3(0f, 0f, layer.Rot);

            var image = go.AddComponent<Image>();
            image.sprite = Shapes.Get(layer.Shape);
            image.raycastTarget = false;

            Color baseColor = ColorFor(layer.Color, theme);
            // The layer's alpha is folded into the base colour once; Tick then multiplies the
            // animated alpha on top of it.
            baseColor.a *= layer.Alpha;
            image.color = baseColor;

            art._layers.Add(new Live { Rt = rt, Img = image, Def = layer, Color = baseColor });
        }
        // Runs one frame right away so the first drawn frame is already in its animated pose
        // rather than the raw layout.
        art.Tick();
    }

    /// <summary>
    /// Each layer's transform, image, design data and base colour, so Tick can rebuild the pose
    /// from the design values instead of adding to the previous frame.
    /// </summary>
    struct Live
    {
        public RectTransform Rt;
        public Image Img;
        public ArtLayer Def;
        public Color Color;
    }

    readonly List<Live> _layers = new();

    /// <summary>
    /// The dark role mixes frame and background colours at 0.6, i.e. 60% of the way from frame to
    /// background. Unknown roles fall back to white.
    /// </summary>
    public static Color ColorFor(ArtColor role, ThemeDef theme) => role switch
    {
        ArtColor.frame => theme.Frame.ToColor(),
        ArtColor.accent => theme.Accent.ToColor(),
        ArtColor.bg => theme.Bg.ToColor(),
        ArtColor.white => Color.white,
        ArtColor.dark => Color.Lerp(theme.Frame.ToColor(), theme.Bg.ToColor(), 0.6f),
        _ => Color.white,
    };

    void Update() => Tick();

    void Tick()
    {
        // Unscaled time keeps the art moving while the game's time scale is zero.
        float t = Time.unscaledTime;
        foreach (Live layer in _layers)
        {
            if (layer.Rt == null) continue;
            ArtLayer p = layer.Def;
            // Speed is in cycles per second and Phase is a fraction of a cycle: with Speed 0.5 and
            // Phase 0.25 at t = 0, wave is 0.25 and s = sin(π/2) = 1, so a bob layer sits Amp
            // units above its base.
            float wave = t * p.Speed + p.Phase;
            float s = Mathf.Sin(wave * Mathf.PI * 2f);

            Vector2 pos = new(p.X, p.Y);
            float rot = p.Rot;
            float sx = 1f, sy = 1f, alpha = 1f;

            switch (p.Anim)
            {
                case ArtAnim.bob: pos.y += p.Amp * s; break;
                case ArtAnim.slide: pos.x += p.Amp * s; break;
                // Spin ignores the sine: Speed acts as degrees per second and Phase as a fraction
                // of a turn.
                case ArtAnim.spin: rot += p.Speed * t + p.Phase * 360f; break;
                case ArtAnim.pulse: sx = sy = 1f + p.Amp * s; break;
                case ArtAnim.drift: // rises and fades out, then restarts below
                    // Rise goes from 0 to 1 once per cycle and then jumps back, so the layer
                    // climbs Amp units and restarts at its base.
                    float rise = Mathf.Repeat(t * p.Speed + p.Phase, 1f);
                    pos.y += p.Amp * rise;
                    // Fades in over the first sixth of a cycle, then out linearly: at rise 0.1,
                    // alpha is 0.9 × 0.6 = 0.54.
                    alpha = (1f - rise) * Mathf.Clamp01(rise * 6f);
                    break;
                case ArtAnim.flicker:
                    // Two sines at unrelated rates give an irregular wobble between −1 and 1. The
                    // width value drives the vertical scale and the alpha, and the height value
                    // drives the horizontal scale.
                    float width = Mathf.Sin(wave * Mathf.PI * 2f) * 0.6f + Mathf.Sin((wave * 2.3f + 0.4f) * Mathf.PI * 2f) * 0.4f;
                    float height = Mathf.Sin((wave * 1.7f + 0.2f) * Mathf.PI * 2f);
                    // Alpha stays between 0.7 and 1.0, since width stays between −1 and 1.
                    sx = 1f + p.Amp * height; sy = 1f + p.Amp * width; alpha = 0.85f + 0.15f * width;
                    break;
                case ArtAnim.orbit:
                    float a = wave * Mathf.PI * 2f;
                    pos += new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * p.Amp;
                    break;
                case ArtAnim.sway: rot += p.Amp * s; break;
            }

            layer.Rt.anchoredPosition = pos;
            layer.Rt.localEulerAngles = new Vector3(0f, 0f, rot);
            layer.Rt.localScale = new Vector3(sx, sy, 1f);
            Color c = layer.Color; c.a *= alpha;
            layer.Img.color = c;
        }
    }
}

// Per-card artwork read from the plugin's own art/cards folder. A malformed file is logged and the original art is
// used instead.
internal static class CustomCardImages
{
    /// <summary>
    /// Null is stored as well as real sprites, so a missing or rejected file is not read again
    /// until Clear.
    /// </summary>
    static readonly Dictionary<string, Sprite> Cache = new();

    public static Sprite Get(string cardKey)
    {
        if (string.IsNullOrEmpty(cardKey) || string.IsNullOrEmpty(Plugin.PluginDir)) return null;
        // The key is also the file name: key "ember" is looked for as art/cards/ember.png.
        if (Cache.TryGetValue(cardKey, out Sprite existing)) return existing;

        string path = System.IO.Path.Combine(Plugin.PluginDir, "art", "cards", cardKey + ".png");
        Texture2D texture = null;
        Sprite sprite = null;
        try
        {
            if (System.IO.File.Exists(path))
            {
                // Size gates before decoding: a PNG's header can promise far larger dimensions than the file holds,
                // and Texture2D.LoadImage allocates width times height when it decompresses.
                if (new System.IO.FileInfo(path).Length > Core.PngImageInfo.MaxBytes)
                    throw new System.IO.InvalidDataException("PNG must be 8 MiB or smaller");
                // Gates run in order: file size at most 8 MiB, then the header check, then Unity's
                // decode, and the first failure gives the logged fallback.
                byte[] bytes = System.IO.File.ReadAllBytes(path);
                if (!Core.PngImageInfo.Supported(bytes))
                    throw new System.IO.InvalidDataException("use a PNG with dimensions between 1 and 2048 pixels");
                texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // With markNonReadable the pixel copy is released after upload, so the texture
                // cannot be read back on the CPU.
                if (!texture.LoadImage(bytes, markNonReadable: true))
                    throw new System.IO.InvalidDataException("Unity could not decode this PNG");
                texture.name = "CardArt_" + cardKey;
                texture.filterMode = FilterMode.Bilinear;
                texture.wrapMode = TextureWrapMode.Clamp;
                // Whole texture, centred pivot, 100 pixels per unit.
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = texture.name;
            }
        }
        catch (Exception e)
        {
            // A texture made before a failed check or decode is destroyed so it does not linger
            // without a sprite.
            if (texture != null) UnityEngine.Object.Destroy(texture);
            Plugin.Log.LogWarning($"Card image {cardKey}: {e.Message}. Using the original art. See docs/card-images.md.");
        }
        // Stored even when sprite is null, so the fallback to the motif art is decided once per
        // key.
        Cache[cardKey] = sprite;
        return sprite;
    }

    /// <summary>
    /// Destroys both the sprites and the textures that CustomCardImages created; after this, each
    /// key is loaded from disk again on its next Get.
    /// </summary>
    public static void Clear()
    {
        foreach (Sprite sprite in Cache.Values)
        {
            if (sprite == null) continue;
            UnityEngine.Object.Destroy(sprite.texture);
            UnityEngine.Object.Destroy(sprite);
        }
        Cache.Clear();
    }
}

// The card-back logo, loaded once from the plugin's art folder. Without it card backs stay plain.
public static class Logo
{
    static Sprite _sprite;
    /// <summary>
    /// Set before the attempt, so a missing or broken logo is tried once and null is returned from
    /// then on.
    /// </summary>
    static bool _tried;

    public static Sprite Sprite
    {
        get
        {
            if (_tried) return _sprite;
            _tried = true;
            try
            {
                string path = System.IO.Path.Combine(Plugin.PluginDir ?? "", "art", "CampfireLogo.png");
                if (!System.IO.File.Exists(path))
                {
                    Plugin.Log.LogWarning("Logo image not found (" + path + "); card backs stay plain.");
                    return null;
                }
                byte[] bytes = System.IO.File.ReadAllBytes(path);
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                {
                    name = "CampfireCards/Logo",
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Bilinear,
                };
                if (!texture.LoadImage(bytes, markNonReadable: true))
                {
                    Plugin.Log.LogWarning("Logo image could not be decoded; card backs stay plain.");
                    return null;
                }
                _sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f),
                    pixelsPerUnit: 100f);
                _sprite.name = texture.name;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Logo image could not be loaded: " + ex.Message);
            }
            return _sprite;
        }
    }
}

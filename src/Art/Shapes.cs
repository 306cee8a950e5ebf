/*
 * Rasterizes each ArtShape into a cached 128x128 white sprite whose alpha is the fraction of 16
 * subsamples per pixel that fall inside the shape. Get maps every subsample into the square [-1,1]
 * and asks Inside, which tests that point against the shape's geometry, sometimes through the
 * Drop, SegDist and Star helpers. Panel builds one separate 64x64 rounded slab the same way, but
 * in pixel units, and sets 9-slice borders on it.
 */
using UnityEngine;
using System.Collections.Generic;
using CampfireCards.Generated;

namespace CampfireCards.Art;

// Procedural card art. Every shape is one sprite: its silhouette at 128x128 with
// supersampled edges, solid white, alpha carrying the shape. Sprites are cached
// per shape.

public static class Shapes
{
    static readonly Dictionary<ArtShape, Sprite> Cache = [];

    public static Sprite Get(ArtShape shape)
    {
        // A cached sprite whose Unity object was destroyed converts to false, so the shape is
        // rasterized again and its cache entry is replaced.
        if (Cache.TryGetValue(shape, out var cached) && cached) return cached;

        const int size = 128;
        const int samples = 4; // per axis, 16 per pixel
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            name = "CampfireCards/" + shape,
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };
        var pixels = new Color32[size * size];
        // One pixel spans 2/128 = 0.015625 of the [-1,1] range, and each subsample spans a quarter
        // of that, 0.0039.
        float step = 2f / size;
        float sub = step / samples;
        for (int py = 0; py < size; py++)
            for (int px = 0; px < size; px++)
            {
                int hits = 0;
                for (int sy = 0; sy < samples; sy++)
                    for (int sx = 0; sx < samples; sx++)
                    {
                        // Subsamples sit at the centers of a 4x4 grid: pixel 0 with sx 0 gives x =
                        // -0.998, and pixel 127 with sx 3 gives x = 0.998, so the square is
                        // covered edge to edge.
                        float x = -1f + px * step + (sx + 0.5f) * sub;
                        // Row 0 of the pixel array is the bottom row of a Unity texture, which
                        // keeps y pointing up as Inside expects.
                        float y = -1f + py * step + (sy + 0.5f) * sub;
                        if (Inside(shape, x, y)) hits++;
                    }
                // The multiplication comes before the integer division, so 8 hits give alpha 127
                // rather than truncating to 0, and 16 hits give exactly 255.
                pixels[py * size + px] = new Color32(255, 255, 255, (byte)(255 * hits / (samples * samples)));
            }
        texture.SetPixels32(pixels);
        // With no mipmaps and the readable copy dropped, the pixels can't be read back from this
        // texture afterwards.
        texture.Apply(false, true);
        var sprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = texture.name;
        Cache[shape] = sprite;
        return sprite;
    }

    // Rounded slab with equal margins on every side. 9-sliced, so the corners
    // stay round whatever size the box ends up.
    static Sprite _panel;
    public static Sprite Panel
    {
        get
        {
            if (_panel) return _panel;
            const int size = 64;
            const int margin = 20;
            const float radius = 20f;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "CampfireCards/Panel", wrapMode = TextureWrapMode.Clamp };
            var pixels = new Color32[size * size];
            for (int py = 0; py < size; py++)
                for (int px = 0; px < size; px++)
                {
                    int hits = 0;
                    for (int sy = 0; sy < 4; sy++)
                        for (int sx = 0; sx < 4; sx++)
                        {
                            float fx = px + (sx + 0.5f) / 4f, fy = py + (sy + 0.5f) / 4f;
                            // dx and dy measure how far the subsample lies outside the inner
                            // square from 20 to 44, and are 0 inside it; at pixel (0,32), dx =
                            // 19.875 and dy = 0, which is within the radius 20, while corner pixel
                            // (0,0) is outside it.
                            float dx = Mathf.Max(Mathf.Max(margin - fx, fx - (size - margin)), 0f);
                            float dy = Mathf.Max(Mathf.Max(margin - fy, fy - (size - margin)), 0f);
                            if (dx * dx + dy * dy <= radius * radius) hits++;
                        }
                    pixels[py * size + px] = new Color32(255, 255, 255, (byte)(255 * hits / 16));
                }
            texture.SetPixels32(pixels);
            texture.Apply(false, true);
            // The 24-pixel borders enclose the 20-pixel corner arcs, so those corners keep their
            // shape and only the middle 16x16 stretches when the sprite is drawn sliced.
            return _panel = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(24, 24, 24, 24));
        }
    }

    // Inside test in [-1,1]²; y up.
    public static bool Inside(ArtShape shape, float x, float y)
    {
        float ax = Mathf.Abs(x), ay = Mathf.Abs(y);
        switch (shape)
        {
            case ArtShape.circle: return x * x + y * y <= 0.95f * 0.95f;
            case ArtShape.ring:
                float r = Mathf.Sqrt(x * x + y * y);
                return r <= 0.95f && r >= 0.66f;
            case ArtShape.triangle: // apex up
                // Half-width shrinks linearly with height: 0.95 at y = -0.95, down to 0 at the
                // apex y = 0.95.
                return y >= -0.95f && y <= 0.95f && ax <= 0.95f * (0.95f - y) / 1.9f;
            case ArtShape.diamond: return ax + ay <= 0.95f;
            case ArtShape.star: return Star(x, y, 5, 0.95f, 0.42f);
            // On an axis this reaches about 0.94, but on the diagonal only 0.235, which pinches
            // the sides inward.
            case ArtShape.spark: return Mathf.Sqrt(ax) + Mathf.Sqrt(ay) <= 0.97f; // concave diamond
            case ArtShape.drop: return Drop(x, y);
            case ArtShape.flame: // drop dancing on its tip
                // s is 0 below y = -0.3, so the round base stays centered; above it the sideways
                // offset grows with height, about 0.13 at y = 0.3.
                float s = Mathf.Max(0f, y + 0.3f);
                return Drop(x - 0.22f * Mathf.Sin(s * 2.4f) * s, y);
            case ArtShape.chevron: // two thick strokes meeting at the top
                // A point counts if it lies within 0.30 of either segment; the segments share the
                // top point (0, 0.45).
                return SegDist(x, y, -0.9f, -0.5f, 0f, 0.45f) <= 0.30f || SegDist(x, y, 0f, 0.45f, 0.9f, -0.5f) <= 0.30f;
            case ArtShape.crescent:
                float cx = x - 0.38f, cy = y - 0.28f;
                // Keeps the main disc minus a disc of radius 0.78 centered up and to the right,
                // leaving the crescent on the lower left.
                return x * x + y * y <= 0.95f * 0.95f && cx * cx + cy * cy > 0.78f * 0.78f;
            case ArtShape.wave: // one sine line, thick
                // The band is 0.32 thick on each side of the curve; at x = 0.4 the sine reaches 1,
                // so the band is centered at y = 0.45 there.
                return ax <= 0.97f && Mathf.Abs(y - 0.45f * Mathf.Sin(x * Mathf.PI * 1.25f)) <= 0.32f;
            case ArtShape.rounded:
                float rx = Mathf.Max(ax - 0.6f, 0f), ry = Mathf.Max(ay - 0.6f, 0f);
                // The corner circles of radius 0.35 around (±0.6, ±0.6) end at 0.95, matching the
                // straight edges.
                return ax <= 0.95f && ay <= 0.95f && rx * rx + ry * ry <= 0.35f * 0.35f;
            case ArtShape.plus: return (ax <= 0.30f && ay <= 0.95f) || (ay <= 0.30f && ax <= 0.95f);
            case ArtShape.shield: // flat top, square shoulders, tapering point
                if (y > 0.9f || y < -0.95f) return false;
                // The upper half keeps full width; below, the half-width falls to 0 at y = -0.95,
                // e.g. about 0.61 at y = -0.475.
                float t = y >= 0f ? 1f : 1f - Mathf.Pow(-y / 0.95f, 1.8f);
                return ax <= 0.85f * t;
        }
        // A shape with no case here gives a fully transparent sprite.
        return false;
    }

    static bool Drop(float x, float y) // round bottom, point up
    {
        // A circle of radius 0.62 centered at (0, -0.32) forms the round bottom.
        float cy = y + 0.32f;
        if (x * x + cy * cy <= 0.62f * 0.62f) return true;
        // The triangle starts at y = -0.32 with half-width 0.62, the circle's widest point, and
        // narrows to a tip at y = 0.95.
        return y >= -0.32f && y <= 0.95f && Mathf.Abs(x) <= 0.62f * (0.95f - y) / 1.27f;
    }

    static float SegDist(float px, float py, float ax, float ay, float bx, float by)
    {
        float vx = bx - ax, vy = by - ay, wx = px - ax, wy = py - ay;
        // t is the projection of the point onto the segment clamped to [0,1], so the distance is
        // measured to the nearest point on the segment, including its end points.
        float t = Mathf.Clamp01((wx * vx + wy * vy) / (vx * vx + vy * vy));
        float dx = wx - vx * t, dy = wy - vy * t;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    static bool Star(float x, float y, int points, float outer, float inner)
    {
        // Fold the point into one wedge, centered on a point so the outline
        // is a triangle.
        float r = Mathf.Sqrt(x * x + y * y);
        if (r > outer) return false;
        if (r <= inner) return true;
        float wedge = Mathf.PI * 2f / points;
        // Atan2(x, y) measures the angle from +y, so the first point aims straight up.
        float angle = Mathf.Atan2(x, y);
        // Wraps the angle into one wedge centered on a point: for 5 points, wedges are 72 degrees,
        // so the result lies in [-36, 36).
        angle = Mathf.Repeat(angle + wedge / 2f, wedge) - wedge / 2f;
        angle = Mathf.Abs(angle);
        float px = r * Mathf.Cos(angle), py = r * Mathf.Sin(angle);
        float ox = outer, oy = 0f;
        // The inner vertex sits halfway between two points; for outer 0.95 and inner 0.42 it is at
        // about (0.34, 0.25), while the tip is at (0.95, 0).
        float ix = inner * Mathf.Cos(wedge / 2f), iy = inner * Mathf.Sin(wedge / 2f);
        float d1 = (ix - ox) * (py - oy) - (iy - oy) * (px - ox);
        float d2 = (ix - ox) * (0f - oy) - (iy - oy) * (0f - ox);
        // d1 and d2 are cross products; equal signs mean the point lies on the same side of the
        // tip-to-inner edge as the center. For (0, 0.9), both are positive, so it is inside.
        return System.Math.Sign(d1) == System.Math.Sign(d2) || d1 == 0f;
    }
}

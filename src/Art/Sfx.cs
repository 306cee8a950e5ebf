/*
 * Plays short sound cues that are synthesized at runtime from entries in SoundTable, with no audio
 * files. Play builds a clip on first use of an id and caches it, even as null, and plays it
 * through one shared 2D AudioSource that survives scene loads and listener pause. Make picks a
 * generator by the entry's kind, each filling a mono 44.1 kHz float buffer, then Normalise scales
 * it to a peak of 0.9. The entry's own volume is stored while the clip is built and multiplied by
 * the caller's volume at play time.
 */
using System;
using System.Collections.Generic;
using CampfireCards.Generated;
using UnityEngine;

namespace CampfireCards.Art;

// Short synthesized cues, no audio asset files.
// Clips are built once, lazily, from the recipe in Generated.SoundTable.
public static class Sfx
{
    const int Rate = 44100;

    static readonly Dictionary<string, AudioClip> Clips = new();
    static readonly Dictionary<string, float> Volumes = new();
    static AudioSource _source;

    public static void Play(string id, float volume = 1f)
    {
        // An empty id or "none" means no sound. Sound is also muted while the plugin's sounds
        // setting is off, but plays when that setting is not yet bound.
        if (string.IsNullOrEmpty(id) || id == "none") return;
        if (Plugin.SoundsEnabled != null && !Plugin.SoundsEnabled.Value) return;
        // A null result is cached too, so an unknown id or kind does not scan the table again.
        if (!Clips.TryGetValue(id, out AudioClip clip))
        {
            clip = Make(id);
            Clips[id] = clip;
        }
        if (clip == null) return;
        // Volumes has an entry for every id whose clip is non-null, because Make stores it next to
        // the clip.
        Source.PlayOneShot(clip, volume * Volumes[id]);
    }

    /// <summary>
    /// Built on first use and rebuilt if the object was destroyed. Its spatialBlend of 0 makes it
    /// plain 2D sound, independent of listener position.
    /// </summary>
    static AudioSource Source
    {
        get
        {
            if (_source != null) return _source;
            var go = new GameObject("CampfireCardsAudio");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _source = go.AddComponent<AudioSource>();
            _source.spatialBlend = 0f;
            _source.playOnAwake = false;
            _source.ignoreListenerPause = true;
            return _source;
        }
    }

    static AudioClip Make(string id)
    {
        foreach (SoundDef d in SoundTable.Sounds)
        {
            if (d.Id != id) continue;
            float[] pcm = d.Kind switch
            {
                "tick" => Tick(d),
                "chime" => Chime(d),
                "whoosh" => Whoosh(d),
                _ => null,
            };
            // Unknown kinds give no clip and no volume entry.
            if (pcm == null) return null;
            Normalise(pcm, 0.9f);

            var clip = AudioClip.Create("CampfireCards/" + id, pcm.Length, 1, Rate, false);
            clip.SetData(pcm, 0);
            Volumes[id] = d.Volume;
            return clip;
        }
        return null;
    }

    // A struck glass: one sine at the pitch, fast decay.
    static float[] Tick(SoundDef d)
    {
        // For example, a 0.05 s tick has 2205 samples.
        int n = (int)(d.Duration * Rate);
        var pcm = new float[n];
        float f = d.Freqs[0];
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / Rate;
            // With a decay rate of 90 per second, the level falls to about 37% after 11 ms.
            pcm[i] = Mathf.Sin(2f * Mathf.PI * f * t) * Mathf.Exp(-t * 90f);
        }
        return pcm;
    }

    // A bell: each note rings alone (decaying) and the later notes start later, so it reads as a run rather than a
    // chord.
    static float[] Chime(SoundDef d)
    {
        int n = (int)(d.Duration * Rate);
        var pcm = new float[n];
        for (int k = 0; k < d.Freqs.Length; k++)
        {
            // Notes start 85 ms apart, so the third note (k = 2) begins at 0.17 s, sample 7497. A
            // note whose onset is past the end adds nothing.
            float onset = k * 0.085f;
            float f = d.Freqs[k];
            // Notes add into the same buffer, so overlapping tails sum, and Normalise later brings
            // the peak back to 0.9.
            for (int i = (int)(onset * Rate); i < n; i++)
            {
                float t = (float)i / Rate - onset;
                // Attack ramps from 0 to full over 2.5 ms to avoid a click at each onset, then
                // decays by e every 0.18 s.
                float env = Mathf.Exp(-t * 5.5f) * Mathf.Clamp01(t * 400f);
                // An octave overtone and a slightly sharp bell partial make it sound like metal, not a test tone.
                pcm[i] += (Mathf.Sin(2f * Mathf.PI * f * t) + 0.30f * Mathf.Sin(4f * Mathf.PI * f * t)
                           + 0.12f * Mathf.Sin(18.943806f * f * t)) * env;
            }
        }
        return pcm;
    }

    // A sweep of filtered noise under a half-sine window. The window stops a hard edge at either end, which would
    // otherwise read as a click instead of a swish.
    static float[] Whoosh(SoundDef d)
    {
        int n = (int)(d.Duration * Rate);
        var pcm = new float[n];
        // Fixed seed, so every build of the same entry gives identical noise.
        var rng = new System.Random(1234);
        // A state-variable filter swept from the first to the second frequency; its band-pass output is the sound.
        float low = 0f, band = 0f;
        for (int i = 0; i < n; i++)
        {
            float u = (float)i / n;
            float cutoff = Mathf.Lerp(d.Freqs[0], d.Freqs[1], u);
            // Filter coefficient from the cutoff: 1000 Hz gives 2 × sin(π × 1000 / 44100) ≈ 0.142.
            float f = 2f * Mathf.Sin(Mathf.PI * cutoff / Rate);
            float q = 0.6f;
            float x = (float)(rng.NextDouble() * 2 - 1);
            low += f * band; // high-pass = input - low - q*band
            float high = x - low - q * band;
            band += f * high;
            // The window sin(πu) is 0 at both ends and 1 halfway through.
            pcm[i] = band * Mathf.Sin(Mathf.PI * u);
        }
        return pcm;
    }

    /// <summary>
    /// Scales every sample so the largest magnitude equals peak. An all-zero buffer is left
    /// unchanged, which avoids dividing by zero.
    /// </summary>
    static void Normalise(float[] pcm, float peak)
    {
        float m = 0f;
        foreach (float x in pcm) m = Math.Max(m, Math.Abs(x));
        if (m <= 0f) return;
        float g = peak / m;
        for (int i = 0; i < pcm.Length; i++) pcm[i] *= g;
    }
}

/*
 * Small stateful helpers that card effects tick or query, such as cooldowns, single-use charges,
 * threshold latches, sprint and climb timers, a deferred-injury queue, revive, spawn and per-key
 * bookkeeping, a per-frame decision cache and a thorns counter. The static helpers hold the
 * arithmetic: seeded rolls, cure bookkeeping, and DifficultyScale, which spreads the benefit
 * strength over a card's scaled values and rewrites its text. InjuryResolution and
 * NativeInjuryRules split an injury and predict a pass-out. Each stateful class keeps its own
 * state, and its Reset returns it to the freshly built state.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CampfireCards.Generated;

namespace CampfireCards.Core
{
    /// <summary>A cooldown.</summary>
    public sealed class Cooldown
    {
        public Cooldown(float seconds) { Seconds = seconds; }
        public float Seconds;
        /// <summary>
        /// Negative infinity makes a new or reset cooldown ready at any time.
        /// </summary>
        private float _readyAt = float.NegativeInfinity;
        public bool Ready(float now) => now >= _readyAt;
        public float Remaining(float now) => Math.Max(0f, _readyAt - now);
        /// <summary>
        /// The ready time is fixed when triggered, so changing Seconds later moves only the next
        /// trigger.
        /// </summary>
        public void Trigger(float now) => _readyAt = now + Seconds;
        public void Reset() => _readyAt = float.NegativeInfinity;
    }

    /// <summary>Per-run or per-biome single use.</summary>
    public sealed class Charge
    {
        public Charge(bool manual) { _perBiome = manual; }
        private readonly bool _perBiome;
        private bool _usedInRun;
        /// <summary>
        /// A biome of int.MinValue stands for none used yet, so any real biome is available at
        /// first.
        /// </summary>
        private int _usedInBiome = int.MinValue;
        /// <summary>
        /// Per-biome mode remembers only the last biome used, so a charge used in biome 2 works in
        /// biome 3 and is blocked only while the biome stays 2.
        /// </summary>
        public bool Available(int biome) => _perBiome ? _usedInBiome != biome : !_usedInRun;
        public bool TryUse(int biome)
        {
            if (!Available(biome)) return false;
            if (_perBiome) _usedInBiome = biome; else _usedInRun = true;
            return true;
        }
        public void Reset() { _usedInRun = false; _usedInBiome = int.MinValue; }
    }

    /// <summary>Fires once when a value drops below a threshold and rearms at or above it.</summary>
    public sealed class BelowLatch
    {
        private bool _armed = true;
        public bool Update(float value, float threshold)
        {
            // With threshold 0.3, the values 0.5, 0.2, 0.1, 0.4, 0.25 fire at 0.2, stay quiet at
            // 0.1, rearm at 0.4 and fire again at 0.25.
            if (value >= threshold) { _armed = true; return false; }
            if (!_armed) return false;
            _armed = false;
            return true;
        }
        public void Reset() => _armed = true;
    }

    public sealed class AboveLatch
    {
        private bool _armed = true;
        public bool Update(float value, float threshold)
        {
            // The mirror of BelowLatch: a value equal to the threshold counts as above and can
            // fire.
            if (value < threshold) { _armed = true; return false; }
            if (!_armed) return false;
            _armed = false;
            return true;
        }
        public void Reset() => _armed = true;
    }

    /// <summary>Sprinting for Buildup seconds makes it Active; stopping while Active reports a penalty, at most once per PenaltyCooldown.</summary>
    public sealed class MomentumMachine
    {
        public float Buildup = 2f;
        public float PenaltyCooldown = 30f;
        private float _sprinted;
        private float _lastPenalty = float.NegativeInfinity;
        public bool Active { get; private set; }

        /// <summary>Returns true when the stop should cost a penalty.</summary>
        public bool Update(float dt, bool sprinting, float now)
        {
            if (sprinting)
            {
                // Sprint time adds up over frames, and Active stays true for the rest of the
                // sprint once Buildup is reached.
                _sprinted += dt;
                if (_sprinted >= Buildup) Active = true;
                return false;
            }
            bool cross = false;
            // With Buildup 2, a 2.1 s sprint stopped at now 100 costs a penalty; a second
            // qualifying stop at 120 costs nothing, since 20 < 30, but still clears the motion.
            if (Active && now - _lastPenalty >= PenaltyCooldown) { cross = true; _lastPenalty = now; }
            // Any frame without sprinting clears the buildup, so short sprints never add up across
            // pauses.
            ClearMotion();
            return cross;
        }

        public void ClearMotion() { _sprinted = 0f; Active = false; }
        public void Reset() { ClearMotion(); _lastPenalty = float.NegativeInfinity; }
    }

    /// <summary>Climbing for Buildup seconds starts a boost lasting Boost seconds; leaving the climb resets the buildup, and a running boost defers everything.</summary>
    public sealed class PulseMachine
    {
        public float Buildup = 3f;
        public float Boost = 1f;
        private float _climbed;
        private float _boostLeft;
        public bool Active => _boostLeft > 0f;
        public void Update(float dt, bool climbing)
        {
            // While a boost runs, climbing is ignored and no buildup gathers; leftover dt past the
            // boost's end is dropped.
            if (_boostLeft > 0f)
            {
                _boostLeft -= dt;
                if (_boostLeft <= 0f) { _boostLeft = 0f; _climbed = 0f; }
                return;
            }
            if (!climbing) { _climbed = 0f; return; }
            _climbed += dt;
            // With Buildup 3 and dt 1, three climbing frames start a 1 s boost and restart the
            // buildup from zero.
            if (_climbed >= Buildup) { _boostLeft = Boost; _climbed = 0f; }
        }
        public void Reset() { _climbed = 0f; _boostLeft = 0f; }
    }

    /// <summary>Defers a share of an injury and pays the kept part of it out after Delay seconds.</summary>
    public sealed class DelayedInjuryQueue
    {
        /// <summary>Share of an injury that is deferred.</summary>
        public float DeferShare = 0.75f;
        public float Delay = 20f;
        public float Keep = 0.8f;

        /// <summary>
        /// Each entry stores its ignore flags so the later payout can pass them to the injury code.
        /// </summary>
        private struct Entry { public float Due; public float Amount; public bool IgnoreInvincibility; public bool IgnoreSkeleton; }
        private readonly List<Entry> _entries = new List<Entry>();

        public int Pending => _entries.Count;
        public float PendingAmount
        { get { float total = 0; foreach (Entry e in _entries) total += e.Amount; return total; } }

        /// <summary>Earliest due time, or float.MaxValue when nothing is pending.</summary>
        public float NextDue
        { get { float next = float.MaxValue; foreach (Entry e in _entries) if (e.Due < next) next = e.Due; return next; } }

        /// <summary>Schedules the kept part of the deferred share and returns the share to apply now.</summary>
        public float Add(float fallInjury, float now, bool ignoreInvincibility = false, bool ignoreSkeleton = false)
        {
            // DeferShare, Delay and Keep are read at add time, so later changes leave queued
            // entries alone.
            float deferred = fallInjury * DeferShare;
            _entries.Add(new Entry { Due = now + Delay, Amount = deferred * Keep, IgnoreInvincibility = ignoreInvincibility, IgnoreSkeleton = ignoreSkeleton });
            // For an injury of 0.4 with the defaults, 0.3 is deferred, 0.24 is queued for now + 20
            // and 0.1 is returned; TotalOf(0.4) gives the same 0.34.
            return fallInjury - deferred;
        }

        /// <summary>One hit's eventual injury: the immediate share plus the kept part of the deferred share.</summary>
        public float TotalOf(float fallInjury) => fallInjury * (1f - DeferShare + DeferShare * Keep);

        /// <summary>Returns the injury due now. A blocked tick leaves everything pending intact.</summary>
        public float Tick(float now, bool canApply = true)
        {
            float due = 0f;
            CollectDue(now, canApply, (amount, ignoreInvincibility, ignoreSkeleton) => due += amount);
            return due;
        }

        public void CollectDue(float now, bool canApply, Action<float, bool, bool> apply)
        {
            // A blocked call removes nothing, so due entries pay out on the first tick that may
            // apply them.
            if (!canApply) return;
            int i = 0;
            while (i < _entries.Count)
            {
                Entry e = _entries[i];
                // After RemoveAt the next entry shifts into index i, so i only moves past entries
                // not yet due; due entries pay out in insertion order, not due order.
                if (e.Due > now) { i++; continue; }
                _entries.RemoveAt(i);
                apply(e.Amount, e.IgnoreInvincibility, e.IgnoreSkeleton);
            }
        }

        public void Clear() => _entries.Clear();
    }

    /// <summary>One automatic revive per owner per biome; Transfer hands the use to another owner.</summary>
    public sealed class ReviveArbiter
    {
        private readonly Dictionary<int, int> _ownerBiome = new Dictionary<int, int>(); // last biome the owner revived in
        private readonly HashSet<long> _events = new HashSet<long>(); // victim << 32 | incapEvent

        public bool TryGrant(int ownerActor, int biome, int victimActor, int incapEvent)
        {
            // The victim fills the high 32 bits; casting the event to uint keeps a negative event
            // from sign-extending over the victim half.
            long eventKey = ((long)victimActor << 32) | (uint)incapEvent;
            // One incapacitation grants at most one revive, even across owners; then each owner
            // gets one grant per biome.
            if (_events.Contains(eventKey)) return false;
            if (_ownerBiome.TryGetValue(ownerActor, out int b) && b == biome) return false;
            _ownerBiome[ownerActor] = biome;
            _events.Add(eventKey);
            return true;
        }

        public bool UsedInBiome(int ownerActor, int biome)
            => _ownerBiome.TryGetValue(ownerActor, out int b) && b == biome;

        /// <summary>A revived victim rejoins play; its old incap event must be able to fire again.</summary>
        public void ForgetVictim(int victimActor) => _events.RemoveWhere(k => (int)(k >> 32) == victimActor);

        public void Transfer(int fromOwner, int toOwner)
        {
            if (!_ownerBiome.TryGetValue(fromOwner, out int b)) return;
            _ownerBiome.Remove(fromOwner);
            // If the receiver already has a biome, the larger number is kept: a donor that used
            // biome 2 blocks a receiver that used 1 for the rest of biome 2. A donor with no use
            // changes nothing.
            if (!_ownerBiome.TryGetValue(toOwner, out int existing) || b > existing) _ownerBiome[toOwner] = b;
        }

        public void Reset() { _ownerBiome.Clear(); _events.Clear(); }
    }

    /// <summary>Deterministic rolls seeded by run, biome and actor.</summary>
    public static class Rolls
    {
        /// <summary>
        /// The same run, biome, actor and chance always give the same roll for a given
        /// System.Random.
        /// </summary>
        public static bool LoadedDice(int runSeed, int biome, int actor, float chance)
            => new System.Random(runSeed * 397 ^ biome * 7919 ^ actor * 104729).NextDouble() < chance;
    }

    /// <summary>Records the statuses a medical item cured, plus spores when that status is poison.</summary>
    public static class CurativeSelection
    {
        public static bool RecordMedicalCure<T>(ISet<T> cured, T status, T poison, T spores, bool isMedical)
        { if (!isMedical) return false; cured.Add(status); if (EqualityComparer<T>.Default.Equals(status, poison)) cured.Add(spores); return true; }

        /// <summary>Highest active status outside the cure marks; a candidate must beat the current best by more than 0.0001.</summary>
        public static bool TryHighestOther<T>(IEnumerable<T> candidates, ISet<T> cured, Func<T, float> currentStatus, out T pick)
        {
            // Best starts at 0, so a status must exceed 0.0001 to be picked; on near ties the
            // earlier candidate stays.
            float best = 0f; pick = default;
            foreach (T s in candidates)
                if (cured == null || !cured.Contains(s)) { float v = currentStatus(s); if (v > best + 1e-4f) { best = v; pick = s; } }
            // False when no uncured status is positive, and pick is then the default value.
            return best > 0f;
        }
    }

    /// <summary>Random instances seeded from a fresh GUID.</summary>
    public static class DealRandom
    {
        /// <summary>
        /// Each call seeds from a new GUID's hash, so instances made back to back get separate
        /// seeds.
        /// </summary>
        public static Random Create() => new Random(Guid.NewGuid().GetHashCode());
        public static readonly Random Shared = Create();
    }

    /// <summary>Scales card values by a benefit strength; 1.0 leaves the catalog unchanged and mythics are never scaled.</summary>
    public static class DifficultyScale
    {
        /// <summary>
        /// Indexed by the result of TierOf.
        /// </summary>
        public static readonly string[] TierNames = { "Tenderfoot–Peak", "Ascent 1–3", "Ascent 4–6", "Ascent 7–8" };

        /// <summary>0 at ascent <= 0, 1 at <= 3, 2 at <= 6, 3 above.</summary>
        public static int TierOf(int ascent) => ascent <= 0 ? 0 : ascent <= 3 ? 1 : ascent <= 6 ? 2 : 3;
        /// <summary>Whether a non-set mod works against the channel's better direction.</summary>
        public static bool Hurts(float value, ModOp op, bool isMul, bool higherIsBetter)
            => op != ModOp.set && (isMul ? value > 0f && (higherIsBetter ? value < 1f : value > 1f)
                                         : higherIsBetter ? value < 0f : value > 0f);
        public static bool Unscaled(float strength) => Math.Abs(strength - 1f) < 0.0001f;

        /// <summary>Scales one catalog mod; set rows and values that don't help pass through, mythics never call here.</summary>
        public static float Mod(float value, ModOp op, bool isMul, bool higherIsBetter, float strength)
        {
            if (Unscaled(strength) || op == ModOp.set) return value;
            if (isMul)
            {
                // Non-positive multipliers pass through unscaled.
                if (value <= 0f) return value;
                bool helps = higherIsBetter ? value > 1f : value < 1f;
                // Only the distance from 1 is scaled: at strength 0.5, 1.5 becomes 1.25 and a
                // lower-is-better 0.6 becomes 0.8, never below 0.
                return helps ? Math.Max(0f, 1f + (value - 1f) * strength) : value;
            }
            bool additiveHelps = higherIsBetter ? value > 0f : value < 0f;
            // Additive benefits scale directly: 0.2 at strength 0.5 becomes 0.1.
            return additiveHelps ? value * strength : value;
        }

        /// <summary>Waits divide, amounts multiply, reductions scale the share still received (1-(1-v)*k).</summary>
        public enum ParamKind { Fixed, Amount, Wait, Reduction }
        /// <summary>
        /// Names not listed here stay Fixed unless ByCard says otherwise.
        /// </summary>
        private static readonly Dictionary<string, ParamKind> ByName = new Dictionary<string, ParamKind>
        {
            {"restore", ParamKind.Amount}, {"bonus", ParamKind.Amount}, {"bonusNow", ParamKind.Amount}, {"bonusFire", ParamKind.Amount}, {"regenPerSecond", ParamKind.Amount}, {"heal", ParamKind.Amount}, {"remove", ParamKind.Amount},
            {"duration", ParamKind.Amount}, {"boost", ParamKind.Amount},
            {"cooldown", ParamKind.Wait}, {"buildup", ParamKind.Wait}, {"refund", ParamKind.Amount}, {"min", ParamKind.Amount}, {"max", ParamKind.Amount}, {"base", ParamKind.Amount}, {"perBandage", ParamKind.Amount},
            {"keep", ParamKind.Reduction},
            {"interval", ParamKind.Wait},
        };
        /// <summary>Per-card overrides for names whose role depends on the card.</summary>
        private static readonly Dictionary<string, ParamKind> ByCard = new Dictionary<string, ParamKind>
        {
            {"MomentumFiend/cooldown", ParamKind.Fixed},
            {"QuickRecovery/refund", ParamKind.Fixed},
        };
        /// <summary>The per-card override first, then the name; unknown names stay fixed.</summary>
        public static ParamKind KindOf(string cardKey, string param)
            => ByCard.TryGetValue(cardKey + "/" + param, out ParamKind byCard) ? byCard
             : ByName.TryGetValue(param, out ParamKind byName) ? byName : ParamKind.Fixed;

        public static float CardStrength(CardDef card, float strength)
        {
            if (Unscaled(strength) || strength <= 0f || card == null) return strength;
            bool drawback = false; int waits = 0;
            for (int m = 0; m < card.Mods.Length && !drawback; m++)
            {
                ModDef mod = card.Mods[m]; ChannelDef ch = ChannelTable.Defs[(byte)mod.Channel];
                // Probing at strength 0.5 flags any mod that Mod would actually scale; the loop
                // stops at the first one.
                if (Math.Abs(Mod(mod.Value, mod.Op, ch.IsMul, ch.HigherIsBetter, 0.5f) - mod.Value) > 1e-6f) drawback = true;
            }
            foreach (KeyValuePair<string, float> kv in card.Params) switch (KindOf(card.Key, kv.Key))
            {
                // Duration and boost count as separate timed factors, like waits; other amounts
                // share the single flag.
                case ParamKind.Amount: if (kv.Key == "duration" || kv.Key == "boost") waits++; else drawback = true; break;
                case ParamKind.Reduction: drawback = true; break;
                case ParamKind.Wait: waits++; break;
            }
            // The flag adds at most one to the cost; with cost above 1, each factor gets the
            // cost-th root of the strength, so the factors together still multiply to it. At 0.25
            // with two waits and a scaled mod, each factor gets about 0.63.
            int cost = waits + (drawback ? 1 : 0);
            // Cost 0 or 1 leaves the strength as is.
            return cost > 1 ? (float)Math.Pow(strength, 1.0 / cost) : strength;
        }
        public static float Param(string cardKey, string param, float value, float strength)
        {
            if (Unscaled(strength) || strength <= 0f) return value;
            switch (KindOf(cardKey, param))
            {
                case ParamKind.Amount: return value * strength;
                case ParamKind.Wait: return value / strength;
                // At strength 0.5, keep 0.8 becomes 1 - 0.2 * 0.5 = 0.9; a cooldown of 30 becomes
                // 60 and restore 0.2 becomes 0.1.
                case ParamKind.Reduction: return Math.Max(0f, 1f - (1f - value) * strength); // remaining share: stronger stays higher
                default: return value;
            }
        }

        /// <summary>Replaces the card text's catalog numbers with the player's scaled values; complete is false when some scaled value has no number in the text.</summary>
        public static string Benefit(CardDef card, CardSettings s, string text, out bool complete)
        {
            complete = true;
            // Cases with nothing scaled return the text untouched and complete stays true.
            if (card == null || string.IsNullOrEmpty(text) || card.Rarity == CardRarity.Mythic || Unscaled(s.BenefitStrength)) return text;
            // Each entry lists alternative raw/scaled forms of one value; finding any one form in
            // the text counts as a hit.
            var pairs = new List<KeyValuePair<float, float>[]>(); // raw/current alternatives per scaled value
            for (int mi = 0; mi < card.Mods.Length; mi++)
            {
                ModDef m = card.Mods[mi]; float raw = s.RawModValue(card, mi), scaled = s.ModValue(card, mi);
                if (Math.Abs(raw - scaled) < 1e-6f) continue;
                ChannelDef ch = ChannelTable.Defs[(byte)m.Channel];
                if (!s.DrawbacksEnabled && Hurts(raw, m.Op, ch.IsMul, ch.HigherIsBetter)) continue; // a disabled drawback leaves no trace
                // Multipliers appear as percent distance from 1: 1.25 shows as 25.
                if (ch.IsMul) { pairs.Add(One(Math.Abs(raw - 1f) * 100f, Math.Abs(scaled - 1f) * 100f)); continue; }
                pairs.Add(m.Channel == Channel.regenDelay ? One(Math.Abs(raw), Math.Abs(scaled)) : One(Math.Abs(raw) * 100f, Math.Abs(scaled) * 100f)); // regen delay raw, others as percent
            }
            foreach (KeyValuePair<string, float> kv in card.Params)
            {
                float raw = s.RawParam(card, kv.Key, kv.Value), scaled = s.Param(card, kv.Key, kv.Value);
                if (Math.Abs(raw - scaled) < 1e-6f) continue;
                switch (KindOf(card.Key, kv.Key))
                {
                    // A wait of a whole number of minutes also offers a minutes form: 120 s at
                    // strength 0.5 offers 120→240 and 2→4.
                    case ParamKind.Wait: pairs.Add(raw >= 60f && Math.Abs(raw % 60f) < 1e-3f ? new[] { Pair(raw, scaled), Pair(raw / 60f, scaled / 60f) } : One(raw, scaled)); break;
                    case ParamKind.Reduction: // both the kept and the removed part of the deferred share
                        float defer = s.RawParam(card, "defer", 0.75f);
                        // With defer 0.75 and keep 0.8, the kept part shows as 60 and the dropped
                        // part as 15; at keep 0.9 they become 67.5 and 7.5.
                        pairs.Add(One(defer * raw * 100f, defer * scaled * 100f));
                        pairs.Add(One((defer - defer * raw) * 100f, (defer - defer * scaled) * 100f)); break;
                    default: // duration/boost are time, not percent
                        bool plain = kv.Key == "duration" || kv.Key == "boost";
                        pairs.Add(plain ? One(raw, scaled) : One(raw * 100f, scaled * 100f)); break; }
            }
            if (pairs.Count == 0) return text;
            var swaps = new Dictionary<string, string>();
            foreach (KeyValuePair<float, float>[] ps in pairs)
            {
                bool hit = false;
                // When two values print the same, the first replacement found wins.
                foreach (KeyValuePair<float, float> p in ps) { string n = Number(p.Key); if (Rx(n).IsMatch(text)) { hit = true; if (!swaps.ContainsKey(n)) swaps[n] = Number(p.Value); } }
                if (!hit) complete = false;
            }
            if (swaps.Count == 0) return text;
            // A number preceded by a digit or dot, or followed by a digit, doesn't match, so 25
            // isn't found in 125 or 0.25.
            var rx = new Regex(@"(?<![\d.])(" + string.Join("|", OrderByLength(swaps.Keys)) + @")(?![\d])"); // one pass: already-inserted scaled text never gets re-matched
            // Every match is one of the swap keys, so the lookup can't miss.
            return rx.Replace(text, m => swaps[m.Value]);
        }
        private static Regex Rx(string number) => new Regex(@"(?<![\d.])" + Regex.Escape(number) + @"(?![\d])");
        /// <summary>Longer catalog numbers go first in the alternation, so one number can't half-match another (1.6 inside 1.65).</summary>
        private static IEnumerable<string> OrderByLength(IEnumerable<string> numbers)
        { var l = new List<string>(numbers); l.Sort((a, b) => b.Length.CompareTo(a.Length)); for (int i = 0; i < l.Count; i++) l[i] = Regex.Escape(l[i]); return l; }

        private static KeyValuePair<float, float> Pair(float from, float to) => new KeyValuePair<float, float>(from, to);
        private static KeyValuePair<float, float>[] One(float from, float to) => new[] { Pair(from, to) };

        /// <summary>Rounds to two decimals below 1 and one decimal otherwise, in the invariant culture.</summary>
        public static string Number(float v)
        {
            double r = Math.Round(v, v < 1f ? 2 : 1);
            // 0.456 prints as 0.46, 12.34 as 12.3, 25.0 as 25, and 0.999 rounds to 1 and prints as
            // 1.
            return r.ToString(r == Math.Floor(r) ? "0" : v < 1f ? "0.##" : "0.#", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Splits an injury into the share still taken and a resisted share that may be transferred.</summary>
    public static class InjuryResolution
    {
        /// <summary>Returns the share of the injury the game still takes; on a fall, preventFall may cancel it and deferFall decides what is applied now.
        /// transfer receives the absorbed part of the resisted share, capped at cap.</summary>
        public static float Resolve(float injury, float shareFactor, float absorb, float cap, bool fall,
            Func<float, bool> preventFall, Func<float, float> deferFall, Action<float> transfer, out bool prevented)
        {
            prevented = false;
            // Zero or negative injury returns unchanged with nothing transferred.
            if (injury <= 0f) return injury;
            float receives = Math.Max(0f, Math.Min(1f, shareFactor));
            float taken = injury * receives;
            // With injury 0.4, share 0.6, absorb 0.5 and cap 0.05, 0.24 is taken and min(0.08,
            // 0.05) = 0.05 is resisted.
            float resisted = Math.Min(injury * (1f - receives) * Math.Max(0f, absorb), Math.Max(0f, cap));
            // A prevented fall returns before the transfer, so nothing is passed on.
            if (fall && preventFall != null && preventFall(taken)) { prevented = true; return 0f; }
            if (resisted > 0f && transfer != null) transfer(resisted);
            return fall && deferFall != null ? deferFall(taken) : taken;
        }
    }

    /// <summary>Readable mirrors of the game's injury rules.</summary>
    public static class NativeInjuryRules
    {
        /// <summary>Whether an injury is blocked outright; invincibility can be ignored.</summary>
        public static bool Blocks(bool zombie, bool locked, bool scoutmaster, bool airport, bool invincible, bool ignoreInvincibility)
            => zombie || locked || scoutmaster || airport || (invincible && !ignoreInvincibility);

        /// <summary>Skeletons take 8x injury unless ignored, times the difficulty.</summary>
        public static float Multiplier(bool skeleton, bool ignoreSkeleton, float difficulty)
            => (skeleton && !ignoreSkeleton ? 8f : 1f) * difficulty;

        /// <summary>Whether committing the immediate and then the deferred injury would bring the status sum within 0.01 above the pass-out threshold.</summary>
        public static bool WouldPassOut(float statusSum, float injury, float pending, float injuryCap, float nativeMultiplier,
                                        float immediate, float deferred = 0f, float passOutThreshold = 1f)
        {
            // The ref arguments are this method's own parameter copies, so the caller's numbers
            // never change.
            Commit(ref statusSum, ref injury, ref pending, injuryCap, immediate * nativeMultiplier);
            Commit(ref statusSum, ref injury, ref pending, injuryCap, deferred * nativeMultiplier);
            // The check passes once the sum tops the threshold minus 0.01, so 0.995 counts as a
            // pass-out at threshold 1.
            return statusSum > passOutThreshold - 0.01f;
        }

        /// <summary>Adds pending injury in 0.025 steps, bounded by the free status room and the cap, and snapped to the 1/40 grid.</summary>
        private static void Commit(ref float total, ref float injury, ref float pending, float cap, float amount)
        {
            if (amount <= 0f) return;
            pending += amount;
            // Amounts under one 0.025 step stay pending and add nothing yet.
            if (pending < StatusCarry.Step) return;
            const float step = StatusCarry.Step;
            float bin = (float)Math.Floor(pending / step) * step;
            // With total 0.9, injury 0.1 and amount 0.06, the bin is 0.05, the room is 1.1, and
            // the target is 0.15; the total becomes 0.95 and the 0.01 remainder is dropped when
            // pending resets.
            bin = Math.Min(bin, Math.Max(0f, 2f - total));
            float target = Math.Max(0f, Math.Min(cap, injury + bin));
            target = (float)Math.Round(target * 40f, MidpointRounding.ToEven) / 40f;
            total += target - injury;
            injury = target;
            pending = 0f;
        }
    }

    /// <summary>Tracks lit fires and one spawn per actor, item and fire segment.</summary>
    public sealed class SpawnLedger
    {
        private readonly HashSet<byte> _litFires = new HashSet<byte>();
        /// <summary>
        /// Segment in the low 8 bits, item in the next 8, actor above them.
        /// </summary>
        private readonly HashSet<long> _spawned = new HashSet<long>(); // actor << 16 | item << 8 | segment

        public void FireLit(byte segment) => _litFires.Add(segment);
        /// <summary>
        /// Only the low byte is compared; the fire itself stays in the lit set.
        /// </summary>
        public void ForgetFire(byte segment) => _spawned.RemoveWhere(key => (byte)key == segment);
        public bool IsLit(byte segment) => _litFires.Contains(segment);

        /// <summary>Moves every claim of one actor to another.</summary>
        public void Transfer(int fromActor, int toActor)
        {
            List<long> moved = new List<long>();
            // Moved keys are added after RemoveWhere finishes, so the set isn't changed while it
            // is walked; a claim the receiver already had merges into one.
            _spawned.RemoveWhere(key =>
            {
                if ((int)(key >> 16) != fromActor) return false;
                moved.Add(((long)toActor << 16) | (key & 0xFFFF));
                return true;
            });
            foreach (long key in moved) _spawned.Add(key);
        }

        /// <summary>Claims a spawn when the actor owns the card, the fire is lit and nothing was claimed for it yet.</summary>
        public SpawnVerdict TryClaim(int actor, byte item, byte segment, bool ownsCardForItem)
        {
            if (!ownsCardForItem) return SpawnVerdict.NotOwned;
            // A fire must be lit before any claim for it succeeds.
            if (!_litFires.Contains(segment)) return SpawnVerdict.UnknownFire;
            long key = ((long)actor << 16) | ((long)item << 8) | segment;
            // HashSet.Add returns false on a repeat, which rejects a second claim for the same
            // actor, item and segment.
            if (!_spawned.Add(key)) return SpawnVerdict.AlreadySpawned;
            return SpawnVerdict.Ok;
        }

        public void Reset() { _litFires.Clear(); _spawned.Clear(); }
    }

    /// <summary>One use per biome for each key; independent keys may both fire in the same biome.</summary>
    public sealed class PerKeyBiomeCharge
    {
        private readonly Dictionary<int, int> _usedIn = new Dictionary<int, int>();
        public bool TryUse(int key, int biome)
        {
            // Each key remembers only its last biome, as Charge does in per-biome mode.
            if (_usedIn.TryGetValue(key, out int b) && b == biome) return false;
            _usedIn[key] = biome;
            return true;
        }
        public void Reset() => _usedIn.Clear();
    }

    /// <summary>Caches one decision per key and frame.</summary>
    public sealed class ItemTransaction
    {
        private bool _has;
        private int _key, _frame;
        private bool _result;
        private bool _effectsFired;

        /// <summary>The first decision for a key fixes the result for the whole frame.</summary>
        public bool Decide(int key, int frame, Func<bool> evaluate)
        {
            // Only one decision is cached, so alternating keys within a frame evaluate again each
            // time.
            if (_has && _key == key && _frame == frame) return _result;
            // A new decision rearms the effects flag.
            _has = true; _key = key; _frame = frame; _effectsFired = false;
            return _result = evaluate();
        }

        /// <summary>True only once for the current decision.</summary>
        public bool TryFireEffects(int key, int frame)
        {
            if (!_has || _key != key || _frame != frame || _effectsFired) return false;
            _effectsFired = true;
            return true;
        }

        public void Reset() { _has = false; _effectsFired = false; }
    }

    /// <summary>Scales each new raw point once as the count rises and shrinks the total in proportion as it falls.</summary>
    public sealed class ThornsLedger
    {
        private int _raw; private float _scaled;
        public int Raw => _raw;
        public float Scaled => _scaled;

        public float Update(int rawCount, float multiplier)
        {
            // A count of zero or less wipes the total.
            if (rawCount <= 0) { _raw = 0; _scaled = 0; return 0f; }
            if (rawCount > _raw) _scaled += (rawCount - _raw) * Math.Max(0f, multiplier);
            else if (rawCount < _raw) _scaled = _raw > 0 ? _scaled * rawCount / _raw : 0;
            _raw = rawCount;
            return _scaled;
        }

        /// <summary>The rounded scaled count, at least one while any raw point remains.</summary>
        public int ScaledSteps => _raw > 0 ? Math.Max(1, (int)Math.Floor(_scaled + 0.5f + 0.0001f)) : 0;
        public void Reset() { _raw = 0; _scaled = 0; }
    }
}

/*
 * Holds the mod's game-independent logic. Card modifiers are folded into one final value per stat
 * channel, and pick sessions run in turn order or simultaneously over dealt hands, with a
 * per-segment session queue alongside. Further members check PNG headers, scrub logs and pack
 * reports as JSON, record penalty choices, time a periodic power, scale timer increases, and read
 * and merge a text-based run memory. ModResult is refilled by Fold and then read by channel.
 * PickTurns is driven by Start, then CheckRequest, Claim and Apply for each pick, with Skip and
 * RemoveActor for departures and Clear at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CampfireCards.Generated;

namespace CampfireCards.Core
{
    /// <summary>
    /// Keeps normal and mythic modifiers in separate accumulators so that only normal cards go
    /// through the caps, plus a per-channel override; _final holds the folded value that the
    /// indexer returns.
    /// </summary>
    public sealed class ModResult
    {
        /// <summary>
        /// Each array has one slot per channel, indexed by the channel's byte value; Reset and Fold
        /// read ChannelTable.Defs at the same ChannelTable.Count indices.
        /// </summary>
        readonly float[] _normalMul = new float[ChannelTable.Count];
        readonly float[] _mythicMul = new float[ChannelTable.Count];
        readonly float[] _normalAdd = new float[ChannelTable.Count];
        readonly float[] _mythicAdd = new float[ChannelTable.Count];
        readonly bool[] _hasSet = new bool[ChannelTable.Count];
        readonly float[] _set = new float[ChannelTable.Count];
        readonly float[] _final = new float[ChannelTable.Count];

        /// <summary>
        /// Card ids of the mods seen by the last Fold; the set collapses repeats of the same card.
        /// </summary>
        public readonly HashSet<byte> Sources = new HashSet<byte>();

        /// <summary>
        /// Runs Reset so that a new result reads as neutral before any Fold.
        /// </summary>
        public ModResult() => Reset();

        public void Reset()
        {
            for (int i = 0; i < ChannelTable.Count; i++)
            {
                _normalMul[i] = 1f; _mythicMul[i] = 1f;
                _normalAdd[i] = 0f; _mythicAdd[i] = 0f;
                _hasSet[i] = false; _set[i] = 0f;
                // The neutral value depends on the channel kind: 1 for a multiplier channel and 0
                // for an additive one, so an unfolded channel changes nothing.
                _final[i] = ChannelTable.Defs[i].IsMul ? 1f : 0f;
            }
            Sources.Clear();
        }

        /// <summary>
        /// Starts from Reset, so each call rebuilds everything from the given mods and nothing from
        /// an earlier fold lingers. Example: a staminaCost channel with StaminaCostCap 0.5 gives
        /// floor 0.5; two normal 0.5 cards make 0.25, softened to 0.5*sqrt(0.5) ≈ 0.354, and that
        /// is then multiplied by the mythic product.
        /// </summary>
        public void Fold(IEnumerable<ActiveMod> mods, CardSettings s)
        {
            Reset();
            foreach (var m in mods)
            {
                // The byte value of the channel picks the slot, so a channel whose value is
                // ChannelTable.Count or more would index past the arrays.
                int ch = (byte)m.Channel;
                bool myth = m.Rarity == CardRarity.Mythic;
                Sources.Add(m.CardId);
                switch (m.Op)
                {
                    case ModOp.mul:
                        // Negative multipliers are clamped to 0, so a card can zero a channel but
                        // never flip its sign.
                        if (myth) _mythicMul[ch] *= Math.Max(0f, m.Value);
                        else _normalMul[ch] *= Math.Max(0f, m.Value);
                        break;
                    case ModOp.add:
                        // Additive values are not clamped and can take a channel below zero.
                        if (myth) _mythicAdd[ch] += m.Value;
                        else _normalAdd[ch] += m.Value;
                        break;
                    case ModOp.set:
                        // A set replaces the folded result entirely, caps included; when several
                        // sets hit one channel, the last in enumeration order wins.
                        _hasSet[ch] = true; _set[ch] = m.Value;
                        break;
                }
            }

            for (int i = 0; i < ChannelTable.Count; i++)
            {
                ChannelDef d = ChannelTable.Defs[i];
                float result;
                if (d.IsMul)
                {
                    float nm = _normalMul[i];
                    // Only the normal product is softened; mythic multipliers apply afterwards and
                    // can take the value below the floor.
                    if (d.Cap == CapGroup.staminaCost)
                        nm = SoftCostCap(nm, 1f - s.StaminaCostCap);
                    result = nm * _mythicMul[i];
                }
                else
                {
                    float na = _normalAdd[i];
                    if (d.Cap == CapGroup.maxStamina)
                        na = Math.Max(na, s.MaxStaminaFloor - 1f);
                    result = na + _mythicAdd[i];
                }
                _final[i] = _hasSet[i] ? _set[i] : result;
            }
        }

        /// <summary>
        /// Leaves products at or above the floor unchanged and maps lower ones to
        /// floor*sqrt(product/floor), which lies between product and floor and meets the floor
        /// exactly at product == floor. Example: floor 0.4 and product 0.1 give 0.4*sqrt(0.25) =
        /// 0.2. A floor of 0 or below turns the cap off.
        /// </summary>
        public static float SoftCostCap(float product, float floor)
        {
            if (floor <= 0 || product >= floor) return product;
            return floor * (float)Math.Sqrt(Math.Max(0f, product) / floor);
        }

        /// <summary>
        /// Before any Fold this returns the neutral values set by Reset.
        /// </summary>
        public float this[Channel c] => _final[(byte)c];
    }
}
namespace CampfireCards.Core
{
    /// <summary>
    /// Turns a configured pick time limit into a usable one, where 0 means no limit.
    /// </summary>
    public static class PickTiming
    {
        public const float DefaultSeconds = 60f;

        public static float Normalize(float seconds)
        {
            // NaN and infinity fall back to 60 seconds rather than disabling the timer.
            if (float.IsNaN(seconds) || float.IsInfinity(seconds)) return DefaultSeconds;
            // Zero or negative disables the limit, and any positive value is raised to at least 5
            // seconds: 2 becomes 5, while 30 stays 30.
            return seconds <= 0f ? 0f : Math.Max(5f, seconds);
        }

        /// <summary>
        /// A limit of 0 never expires, matching Normalize's meaning of 0.
        /// </summary>
        public static bool HasExpired(float seconds, float elapsed) =>
            seconds > 0f && elapsed >= seconds;
    }
}
namespace CampfireCards.Core
{
    /// <summary>
    /// Tracks one pick session: who is in it and in what order, what each actor was dealt, who has
    /// finished, and who has a request claimed but not yet applied. A claim blocks both a second
    /// request and a Skip for that actor until Apply or RemoveActor clears it.
    /// </summary>
    public sealed class PickTurns
    {
        /// <summary>
        /// Actors in first-seen order from Start, minus removed ones; Turns mode walks this list
        /// front to back.
        /// </summary>
        public readonly List<int> Order = new List<int>();
        readonly Dictionary<int, byte[]> _hands = new Dictionary<int, byte[]>();
        readonly HashSet<int> _picked = new HashSet<int>();
        readonly HashSet<int> _claimed = new HashSet<int>();

        public bool Active { get; private set; }
        public int SessionId { get; private set; }
        public PickMode Mode { get; private set; }

        // Call order decides who goes first. The host passes the same list it
        // used to send the hand-outs.
        public void Start(int sessionId, IList<int> order, IList<byte[]> hands, PickMode mode)
        {
            // Clear runs first so that nothing from a previous session survives.
            Clear();
            Active = true;
            SessionId = sessionId;
            Mode = mode;
            // Hands pair with order by index, and a repeated actor keeps only its first entry.
            // Example: order [5,7,5] with hands [a,b,c] gives 5→a and 7→b, and c is ignored. A
            // missing or null hand becomes empty.
            for (int i = 0; i < order.Count; i++)
                if (!_hands.ContainsKey(order[i]))
                {
                    Order.Add(order[i]);
                    _hands[order[i]] = i < hands.Count && hands[i] != null ? hands[i] : new byte[0];
                }
        }

        public void Clear()
        {
            Active = false;
            Order.Clear(); _hands.Clear(); _picked.Clear(); _claimed.Clear();
        }

        /// <summary>
        /// Unknown actors get a fresh empty array, never null.
        /// </summary>
        public byte[] HandOf(int actor) =>
            _hands.TryGetValue(actor, out byte[] h) ? h : new byte[0];

        public bool HasPicked(int actor) => _picked.Contains(actor);

        // Still waiting: in the session and has not chosen yet.
        public bool IsPending(int actor) =>
            Active && _hands.ContainsKey(actor) && HandOf(actor).Length != 0 && !_picked.Contains(actor);

        /// <summary>
        /// Lazily yields pending actors in Order. Actors with empty hands never count, so they
        /// block neither turns nor AllDone.
        /// </summary>
        public IEnumerable<int> Pending
        {
            get { foreach (int a in Order) if (IsPending(a)) yield return a; }
        }

        public int PendingCount { get { int n = 0; foreach (int a in Order) if (IsPending(a)) n++; return n; } }
        /// <summary>
        /// False when no session is active; true once every actor has picked, been removed or held
        /// an empty hand.
        /// </summary>
        public bool AllDone => Active && PendingCount == 0;

        // Turns only. In Simultaneous everyone who is pending may answer.
        public int CurrentActor
        {
            get
            {
                // int.MinValue stands for "no current actor": in Simultaneous mode, with no
                // session, or when nobody is pending.
                if (!Active || Mode != PickMode.Turns) return int.MinValue;
                foreach (int a in Order) if (IsPending(a)) return a;
                return int.MinValue;
            }
        }

        /// <summary>
        /// In Turns mode only the first pending actor in Order may choose.
        /// </summary>
        public bool CanChoose(int actor) =>
            IsPending(actor) && (Mode == PickMode.Simultaneous || CurrentActor == actor);

        /// <summary>
        /// Intended for an incoming request: it runs the CheckPick checks, then rejects an actor
        /// whose earlier request is claimed and not yet applied. CheckPick itself never looks at
        /// claims.
        /// </summary>
        public PickVerdict CheckRequest(int sessionId, int actor, byte cardId)
        {
            PickVerdict p = CheckPick(sessionId, actor, cardId);
            if (p != PickVerdict.Ok) return p;
            return _claimed.Contains(actor) ? PickVerdict.AlreadyClaimed : PickVerdict.Ok;
        }

        /// <summary>
        /// The order of the checks decides which verdict is reported when several apply; for
        /// example, a stale session id is reported before any check on the actor.
        /// </summary>
        public PickVerdict CheckPick(int sessionId, int actor, byte cardId)
        {
            if (!Active) return PickVerdict.NoSession;
            if (sessionId != SessionId) return PickVerdict.StaleSession;
            if (!_hands.ContainsKey(actor)) return PickVerdict.NotInSession;
            if (_picked.Contains(actor)) return PickVerdict.AlreadyPicked;
            // The card has to be in this actor's own hand; cards dealt to others do not count.
            if (Array.IndexOf(HandOf(actor), cardId) < 0) return PickVerdict.NotInHand;
            if (Mode == PickMode.Turns && CurrentActor != actor) return PickVerdict.NotYourTurn;
            return PickVerdict.Ok;
        }

        /// <summary>
        /// Only requires an active session; it does not check whether the actor is pending.
        /// </summary>
        public void Claim(int actor) { if (Active) _claimed.Add(actor); }
        public bool IsClaimed(int actor) => _claimed.Contains(actor);

        public bool Skip(int sessionId, int actor)
        {
            // A claimed actor cannot be skipped, so a pick in flight is kept. Otherwise the actor
            // is removed outright, and in Turns mode the next pending actor becomes current.
            if (!Active || sessionId != SessionId || !IsPending(actor) || IsClaimed(actor)) return false;
            return RemoveActor(actor);
        }

        /// <summary>
        /// Records the pick and drops the claim, verifying nothing beyond Active; hand, turn and
        /// session checks happen in CheckPick and CheckRequest.
        /// </summary>
        public void Apply(int actor)
        {
            if (!Active) return;
            _picked.Add(actor);
            _claimed.Remove(actor);
        }

        /// <summary>
        /// Returns false for actors not in the session, including every actor after Clear.
        /// </summary>
        public bool RemoveActor(int actor)
        {
            if (!_hands.ContainsKey(actor)) return false;
            Order.Remove(actor);
            _hands.Remove(actor);
            _picked.Remove(actor);
            _claimed.Remove(actor);
            return true;
        }

        /// <summary>
        /// The union of the hands of actors who have not picked yet, claimed ones included; it is
        /// empty when no session is active.
        /// </summary>
        public HashSet<byte> CardsStillOffered()
        {
            var s = new HashSet<byte>();
            if (!Active) return s;
            foreach (var kv in _hands)
                if (!_picked.Contains(kv.Key)) foreach (byte c in kv.Value) s.Add(c);
            return s;
        }
    }
}
namespace CampfireCards.Core
{
    /// <summary>
    /// A first-in, first-out queue of session requests keyed by segment, where each segment can
    /// start at most once until Reset.
    /// </summary>
    public sealed class SessionQueue
    {
        public struct Entry { public byte Reason; public byte Segment; }

        readonly HashSet<byte> _started = new HashSet<byte>();
        readonly List<Entry> _waiting = new List<Entry>();

        public int Count => _waiting.Count;

        public bool Request(byte reason, byte segment)
        {
            // A segment that is already waiting or started is refused, so duplicates keep the
            // first request's reason.
            if (Used(segment)) return false;
            _waiting.Add(new Entry { Reason = reason, Segment = segment });
            return true;
        }

        public bool Used(byte segment)
        {
            if (_started.Contains(segment)) return true;
            foreach (Entry e in _waiting) if (e.Segment == segment) return true;
            return false;
        }

        /// <summary>
        /// Pops the front entry and records its segment as started, so it cannot be requested
        /// again.
        /// </summary>
        public bool TryNext(out Entry next)
        {
            if (_waiting.Count == 0) { next = default(Entry); return false; }
            next = _waiting[0];
            _waiting.RemoveAt(0);
            _started.Add(next.Segment);
            return true;
        }

        public bool HasStarted(byte segment) => _started.Contains(segment);

        /// <summary>
        /// For a session started outside the queue: waiting entries for the segment are dropped so
        /// that TryNext will not start it a second time.
        /// </summary>
        public void MarkStarted(byte segment)
        {
            _waiting.RemoveAll(e => e.Segment == segment);
            _started.Add(segment);
        }

        public void Reset()
        {
            _started.Clear();
            _waiting.Clear();
        }
    }
}
namespace CampfireCards.Core
{
    // Reads only the PNG signature and IHDR dimensions. It never inflates image
    // data, and every value stays unsigned until the game-safe cap is enforced.
    public static class PngImageInfo
    {
        /// <summary>
        /// An 8 MiB file limit and at most 2048 pixels per side.
        /// </summary>
        public const int MaxBytes = 8 * 1024 * 1024;
        public const int MaxDimension = 2048;

        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool Supported(byte[] data)
        {
            // The minimum is 33 bytes: an 8-byte signature, then a 4-byte length, 4-byte type, 13
            // bytes of IHDR data and a 4-byte CRC. The CRC itself is not checked.
            if (data == null || data.Length < 8 + 4 + 4 + 13 + 4 || data.Length > MaxBytes)
                return false;
            for (int i = 0; i < Signature.Length; i++)
                if (data[i] != Signature[i]) return false;
            // The first chunk must be IHDR with a data length of 13, as the PNG format requires.
            if (Read(data, 8) != 13 || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
                return false;

            uint width = Read(data, 16);
            uint height = Read(data, 20);
            // A header width of FF FF FF FF reads as 4294967295 and fails the cap.
            return width > 0 && height > 0 && width <= MaxDimension && height <= MaxDimension;
        }

        /// <summary>
        /// Reads a big-endian 32-bit value, the byte order PNG uses.
        /// </summary>
        static uint Read(byte[] data, int offset) =>
            ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) |
            ((uint)data[offset + 2] << 8) | data[offset + 3];
    }
}
namespace CampfireCards.Core
{
    /// <summary>
    /// Removes things that would recognise or locate someone in a log this mod
    /// writes for a report.
    /// </summary>
    public static class LogScrub
    {
        static readonly Regex UserPath = new Regex(
            @"([A-Za-z]:[\\/](?:Users|home)[\\/]+)([^\\/\r\n""<>|]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Unix-style /home/ and /Users/ paths; unlike the drive-letter pattern, this one is
        /// case-sensitive.
        /// </summary>
        static readonly Regex HomePath = new Regex(
            @"(/(?:home|Users)/)([^/\r\n""<>|]+)", RegexOptions.Compiled);

        /// <summary>
        /// Each pattern needs a digit run of exactly 17 or 18 digits with word boundaries on both
        /// sides, so longer numbers that contain one are left alone.
        /// </summary>
        static readonly Regex SteamId = new Regex(@"\b7656\d{13}\b", RegexOptions.Compiled);
        static readonly Regex LobbyId = new Regex(@"\b1097\d{14}\b", RegexOptions.Compiled);

        static readonly Regex Ip = new Regex(
            @"\b(?:25[0-5]|2[0-4]\d|1\d\d|[1-9]\d?)\.(?:25[0-5]|2[0-4]\d|1?\d?\d)\.(?:25[0-5]|2[0-4]\d|1?\d?\d)\.(?:25[0-5]|2[0-4]\d|1?\d?\d)\b",
            RegexOptions.Compiled);

        // Version numbers also dot four groups. Taking every host address would
        // mangle "BepInEx 5.4.23.5", which is what a crash or a load failure in
        // someone else's mod reads like.
        static readonly Regex KnownVersion = new Regex(
            @"(?i)\b(?:BepInEx|0Harmony|HarmonyX|MonoMod)[ /][vV]?\d{1,4}(?:\.\d{1,4}){1,3}",
            RegexOptions.Compiled);

        static readonly Regex Email = new Regex(
            @"[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}", RegexOptions.Compiled);

        /// <summary>
        /// Returns null or empty text as given. The passes run in order: zero-width marks, paths,
        /// the OS user name, player names longest first, the two id patterns, addresses with known
        /// versions parked, and finally email addresses.
        /// </summary>
        public static string Scrub(string text, string osUserName,
                                   IEnumerable<string> playerNames)
        {
            if (string.IsNullOrEmpty(text)) return text;

            // Zero-width marks carry no content but split a name into pieces
            // that no longer match the player's name.
            text = text.Replace("\u200B", "");

            // The paths are replaced before the name passes, so the profile folder becomes "user"
            // even when it differs from the OS user name passed in.
            text = UserPath.Replace(text, "$1user");
            text = HomePath.Replace(text, "$1user");

            // Names shorter than two characters after trimming are skipped, since a one-letter
            // name would replace that letter everywhere. Matches are case-insensitive and also hit
            // inside longer words.
            if (!string.IsNullOrWhiteSpace(osUserName) && osUserName.Trim().Length >= 2)
                text = Regex.Replace(text, Regex.Escape(osUserName.Trim()), "user",
                    RegexOptions.IgnoreCase);

            if (playerNames != null)
            {
                var names = new List<string>();
                foreach (string raw in playerNames)
                {
                    if (string.IsNullOrWhiteSpace(raw)) continue;
                    string n = raw.Replace("\u200B", "").Trim();
                    // Duplicates are dropped with a case-sensitive comparison after trimming and
                    // removing zero-width marks.
                    if (n.Length >= 2 && !names.Contains(n)) names.Add(n);
                }
                var indexOf = new Dictionary<string, int>();
                // Numbers follow first appearance, before sorting. Example: ["ab","abcd"] gives
                // ab=Player1 and abcd=Player2; sorting then replaces "abcd" first, so it becomes
                // Player2 rather than Player1cd.
                foreach (string n in names) indexOf[n] = indexOf.Count + 1;
                names.Sort((a, b) => b.Length.CompareTo(a.Length));
                foreach (string n in names)
                    text = Regex.Replace(text, Regex.Escape(n),
                        "Player" + indexOf[n], RegexOptions.IgnoreCase);
            }

            text = SteamId.Replace(text, "[steamid]");
            text = LobbyId.Replace(text, "[lobbyid]");

            // Known versions are parked before the address pass so they are not
            // read as addresses.
            var parked = new List<string>();
            // Each match is replaced with its index between two private-use characters, which the
            // address pattern cannot match.
            text = KnownVersion.Replace(text, m =>
            {
                parked.Add(m.Value);
                return "\uE000" + (parked.Count - 1) + "\uE001";
            });

            text = Ip.Replace(text, "[ip]");
            // Puts each parked version back in place after the address pass.
            for (int i = 0; i < parked.Count; i++)
                text = text.Replace("\uE000" + i + "\uE001", parked[i]);

            text = Email.Replace(text, "[email]");
            return text;
        }

        // The end of a log, not its start, realigned to a line start.
        public static string Tail(string text, int maxChars)
        {
            // Text already within maxChars is returned whole.
            if (string.IsNullOrEmpty(text) || text.Length <= maxChars) return text;
            int start = text.Length - maxChars;
            // Moves the cut forward to just past the next newline, so the result begins on a whole
            // line and can be shorter than maxChars. Example: length 100 and maxChars 30 give a
            // cut at 70; with a newline at 75 the result is the last 24 characters. With no
            // newline after the cut, or only a final one, the cut stays mid-line.
            int nl = text.IndexOf('\n', start);
            if (nl >= 0 && nl + 1 < text.Length) start = nl + 1;
            return text.Substring(start);
        }
    }
}
namespace CampfireCards.Core
{
    /// <summary>
    /// Build iterates Categories, Deck and TeamDecks directly, so they must not be null; a null
    /// Comment is written as "".
    /// </summary>
    public sealed class Report
    {
        public string ModVersion;
        public int Balance;
        public string GameVersion;
        public string Scene;
        public string UtcTime;
        public string InstallId;
        public int Players;
        public bool IsHost;
        public bool DrawbacksEnabled;
        public float BenefitStrength;
        public List<string> Categories = new List<string>();
        public string Comment = "";
        public List<int> Deck = new List<int>();
        public List<List<int>> TeamDecks = new List<List<int>>();
        public string Log;   // null when there is nothing to add
    }

    public static class ReportJson
    {
        public static string Build(Report r)
        {
            // Size the buffer once, or the whole log body gets copied again on
            // every doubling.
            var sb = new StringBuilder((r.Log != null ? r.Log.Length : 0) + 2048);
            // Opening with the version field lets every later field start with a comma, which Str
            // relies on.
            sb.Append("{\"v\":1");
            Str(sb, "mod", r.ModVersion);
            sb.Append(",\"balance\":").Append(r.Balance.ToString(CultureInfo.InvariantCulture));
            Str(sb, "game", r.GameVersion);
            Str(sb, "scene", r.Scene);
            Str(sb, "time", r.UtcTime);
            Str(sb, "install", r.InstallId);
            sb.Append(",\"players\":").Append(r.Players.ToString(CultureInfo.InvariantCulture));
            sb.Append(",\"host\":").Append(r.IsHost ? "true" : "false");
            sb.Append(",\"drawbacks\":").Append(r.DrawbacksEnabled ? "true" : "false");
            // Up to three decimals with a dot in every culture; 1.23456 becomes "1.235" and 1.5
            // becomes "1.5".
            sb.Append(",\"strength\":").Append(r.BenefitStrength.ToString("0.###", CultureInfo.InvariantCulture));
            sb.Append(",\"categories\":[");
            for (int i = 0; i < r.Categories.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append('"').Append(Escape(r.Categories[i])).Append('"');
            }
            sb.Append(']');
            Str(sb, "comment", r.Comment ?? "");
            sb.Append(",\"deck\":"); Ints(sb, r.Deck);
            sb.Append(",\"teamDecks\":[");
            for (int i = 0; i < r.TeamDecks.Count; i++)
            {
                if (i > 0) sb.Append(',');
                Ints(sb, r.TeamDecks[i]);
            }
            sb.Append(']');
            if (r.Log == null) sb.Append(",\"log\":null");
            else Str(sb, "log", r.Log);
            sb.Append('}');
            return sb.ToString();
        }

        static void Ints(StringBuilder sb, List<int> list)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(list[i].ToString(CultureInfo.InvariantCulture));
            }
            sb.Append(']');
        }

        /// <summary>
        /// Writes a leading comma and the name, then either a JSON null or the escaped string.
        /// </summary>
        static void Str(StringBuilder sb, string name, string value)
        {
            sb.Append(",\"").Append(name).Append("\":");
            if (value == null) { sb.Append("null"); return; }
            sb.Append('"').Append(Escape(value)).Append('"');
        }

        public static string Escape(string s)
        {
            var sb = new StringBuilder(s.Length + 16);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
namespace CampfireCards.Core
{
    /// <summary>
    /// Records each actor's penalty choices as an ordered list, where each slot can be written once
    /// and only in sequence.
    /// </summary>
    public sealed class PenaltyLedger
    {
        static readonly byte[] None = new byte[0];

        /// <summary>
        /// Exactly the choices 1 to 4 are valid, the same values that CardPenaltyRules maps.
        /// </summary>
        public static bool Valid(byte choice) => choice >= 1 && choice <= 4;

        /// <summary>
        /// Returns the stored list itself, or a shared empty array for an unknown actor.
        /// </summary>
        public IReadOnlyList<byte> Of(int actor) =>
            _choices.TryGetValue(actor, out List<byte> choices) ? choices : None;

        public int Count(int actor) => Of(actor).Count;

        public bool TrySet(int actor, int slot, byte choice)
        {
            if (!Valid(choice)) return false;
            if (!_choices.TryGetValue(actor, out List<byte> choices))
                _choices[actor] = choices = new List<byte>();
            // The slot must equal the current count: slots 0 then 1 succeed, while repeating slot
            // 1 or jumping to 3 fails. A valid choice with a wrong slot still leaves an empty
            // entry for a new actor.
            if (slot != choices.Count) return false;
            choices.Add(choice);
            return true;
        }

        /// <summary>
        /// Replaces the actor's list with the valid choices in their original order; if none are
        /// valid, the actor is removed entirely.
        /// </summary>
        public void Restore(int actor, IEnumerable<byte> choices)
        {
            _choices.Remove(actor);
            var clean = new List<byte>();
            foreach (byte choice in choices) if (Valid(choice)) clean.Add(choice);
            if (clean.Count > 0) _choices[actor] = clean;
        }

        public void Reset() => _choices.Clear();

        readonly Dictionary<int, List<byte>> _choices = new Dictionary<int, List<byte>>();
    }

    /// <summary>
    /// Maps a valid choice to its channel and its parameter name; any value outside 1 to 4 throws.
    /// </summary>
    public static class CardPenaltyRules
    {
        public static Channel ChannelFor(byte choice)
        {
            switch (choice)
            {
                case 1: return Channel.climbStamina;
                case 2: return Channel.sprintStamina;
                case 3: return Channel.allInjury;
                case 4: return Channel.hungerRate;
                default: throw new ArgumentOutOfRangeException("choice");
            }
        }

        public static string Parameter(byte choice)
        {
            switch (choice)
            {
                case 1: return "climbPenalty";
                case 2: return "sprintPenalty";
                case 3: return "injuryPenalty";
                case 4: return "hungerPenalty";
                default: throw new ArgumentOutOfRangeException("choice");
            }
        }
    }
}
namespace CampfireCards.Core
{
    public sealed class PeriodicPowerClock
    {
        float _elapsed;

        public void Advance(float dt, bool alive)
        {
            // Time only accrues while alive and for a positive, finite step; NaN fails the dt > 0
            // test and is ignored.
            if (alive && dt > 0f && !float.IsInfinity(dt))
                _elapsed += dt;
        }

        public float Remaining(float interval) => Math.Max(0f, interval - _elapsed);
        /// <summary>
        /// An interval of 0 or less never becomes ready.
        /// </summary>
        public bool Ready(float interval) => interval > 0f && _elapsed >= interval;
        /// <summary>
        /// Resets to zero and drops any overshoot: with interval 10 and elapsed 10.7, the next
        /// cycle starts from 0, not 0.7.
        /// </summary>
        public void Consume() => _elapsed = 0f;
    }
}
namespace CampfireCards.Core
{
    public static class EffectMath
    {
        public static float CarriedDeathTimer(float before, float after,
                                              float multiplier, float normalTick = 0f)
        {
            // A negative start, a decrease or a non-positive multiplier leaves the new value
            // untouched.
            if (before < 0f || after < before || multiplier <= 0f) return after;
            // When the value did not change, an extra (multiplier - 1) * normalTick is added for
            // multipliers above 1. Example: before = after = 2, multiplier 3 and tick 0.1 give
            // 2.2.
            if (after == before)
                return after + Math.Max(0f, multiplier - 1f) * Math.Max(0f, normalTick);
            // Scales only the increase: before 2, after 3 and multiplier 1.5 give 3.5.
            return before + (after - before) * multiplier;
        }

        // Multiplies only an increased remaining curse and leaves every lower
        // or equal state completely native.
        public static float RevivalCurse(float before, float after, float multiplier)
        {
            // The negated comparison also returns after unchanged when either value is NaN.
            // Example: before 1, after 2 and multiplier 0.5 give 1.5, while a negative multiplier
            // clamps to 0 and gives before.
            if (!(after > before)) return after;
            return before + (after - before) * Math.Max(0f, multiplier);
        }
    }
}
namespace CampfireCards.Core
{
    /// <summary>
    /// Reads and writes a line-based text made of a header line "# run N" followed by lines holding
    /// a name, a tab and a comma-separated list of ids.
    /// </summary>
    public static class RunMemory
    {
        const string HeaderPrefix = "# run ";

        public static string CleanName(string name)
        {
            if (name == null) return "";
            // Tabs and line breaks become spaces so that a name cannot split its line, and leading
            // '#' characters are stripped so it cannot read as a comment; "## x" becomes "x".
            string clean = name.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
            while (clean.Length > 0 && clean[0] == '#') clean = clean.Substring(1).TrimStart();
            return clean;
        }

        // 0 for every layout this knows nothing about.
        public static int RunIdOf(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            // Only the first non-empty line decides: if it is not a header with an integer, the
            // result is 0.
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;
                int runId;
                return line.StartsWith(HeaderPrefix, StringComparison.Ordinal) &&
                       int.TryParse(line.Substring(HeaderPrefix.Length).Trim(), out runId)
                    ? runId : 0;
            }
            return 0;
        }

        /// <summary>
        /// Names match case-insensitively and a later line for the same name overwrites an earlier
        /// one. Lines starting with '#', the header included, are skipped, as are lines with no tab
        /// or a tab at the start; empty id parts are dropped.
        /// </summary>
        public static Dictionary<string, string[]> Parse(string text)
        {
            var map = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(text)) return map;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r').Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                int tab = line.IndexOf('\t');
                if (tab <= 0) continue;
                string name = CleanName(line.Substring(0, tab));
                if (name.Length == 0) continue;
                var keys = new List<string>();
                foreach (string part in line.Substring(tab + 1).Split(','))
                {
                    string k = part.Trim();
                    if (k.Length > 0) keys.Add(k);
                }
                map[name] = keys.ToArray();
            }
            return map;
        }

        /// <summary>
        /// Keys are written as given, without CleanName. Entries with an empty key or no ids are
        /// skipped and so vanish on a round trip through Parse, which trims the ", " separators
        /// back off.
        /// </summary>
        public static string Serialize(int runId, Dictionary<string, string[]> entries)
        {
            var sb = new StringBuilder();
            sb.Append(HeaderPrefix).Append(runId).Append('\n');
            foreach (var kv in entries)
            {
                if (kv.Key.Length == 0 || kv.Value == null || kv.Value.Length == 0) continue;
                sb.Append(kv.Key).Append('\t').Append(string.Join(", ", kv.Value)).Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Ids from older keep their order, and newer only appends ids that older lacks, counting
        /// repeats. Example: older A:[x,y] and newer A:[x,x,z] give Missing = [x,z], so A becomes
        /// [x,y,x,z].
        /// </summary>
        public static Dictionary<string, string[]> Merge(Dictionary<string, string[]> older,
                                                         Dictionary<string, string[]> newer)
        {
            var result = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in older) result[kv.Key] = kv.Value;
            foreach (var kv in newer)
            {
                if (!result.TryGetValue(kv.Key, out string[] kept)) { result[kv.Key] = kv.Value; continue; }
                var merged = new List<string>(kept);
                foreach (string id in Missing(kv.Value, kept)) merged.Add(id);
                result[kv.Key] = merged.ToArray();
            }
            return result;
        }

        // Saved ids the owned keys do not cover, kept as many times as they were written.
        public static List<string> Missing(string[] saved, IEnumerable<string> ownedKeys)
        {
            // A case-insensitive multiset difference: each owned key cancels one saved id, so
            // saved [a,a,b] against owned [A] leaves [a,b].
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string k in ownedKeys) counts[k] = counts.TryGetValue(k, out int n) ? n + 1 : 1;
            var missing = new List<string>();
            foreach (string id in saved)
                if (counts.TryGetValue(id, out int n) && n > 0) counts[id] = n - 1;
                else missing.Add(id);
            return missing;
        }
    }
}

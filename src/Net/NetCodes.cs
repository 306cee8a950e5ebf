/*
 * Defines the byte event codes 90 to 110 and three payloads that serialise to and from byte arrays
 * with BinaryWriter and BinaryReader. Each Read takes fields in exactly the order Write puts them,
 * with ints and floats as four little-endian bytes and strings length-prefixed, so a change to one
 * side must be mirrored in the other. Array counts are checked against the bytes left before
 * allocating. A Read on data that ends early throws from the reader.
 */
using System.IO;

namespace CampfireCards.Net
{
    /// <summary>
    /// Event codes of the wire protocol. All lists every code in use.
    /// </summary>
    public static class NetCodes
    {
        public const byte Hello = 90;
        public const byte PickSessionStart = 91;   // pick round started, hands = choices
        public const byte PickMade = 92;           // a player's choice
        public const byte StateSync = 93;
        public const byte Arrival = 94;
        public const byte StateRequest = 95;
        public const byte CardsGranted = 96;

        public const byte SessionEnd = 97;
        public const byte CardSacrificed = 98;
        public const byte SkipNextPick = 99;

        public const byte ReviveRequest = 100;
        public const byte ReviveGranted = 101;
        public const byte InjuryShare = 102;

        public const byte BonusStamina = 103;
        public const byte SpawnItem = 104;

        public const byte RevivedBy = 105;

        public const byte PickRequest = 106;
        public const byte PickSkipped = 107;
        public const byte CardPenalty = 108;
        public const byte CardRewardUsed = 109;
        public const byte SessionMirror = 110;

        /// <summary>
        /// Spells out the contiguous range 90 to 110, 21 codes; a new constant needs its value
        /// added here as well.
        /// </summary>
        public static readonly byte[] All = { 90, 91, 92, 93, 94, 95, 96, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110 };
    }

    /// <summary>
    /// Pairing handshake: the mod version plus the card count, deck hash, rules, weights
    /// and per-card values, so differing installs can be told apart.
    /// </summary>
    public struct Hello : INetEvent
    {
        public const byte Code = NetCodes.Hello;
        public const bool Reliable = true;
        public const string Receivers = "Others (the host answers the sender with its own Hello, targeted)";
        public string modVersion;
        public int cardCount;
        public int deckHash;
        public int[] rules;                   // positional
        public int[] weights;                 // positional
        public int[] cards;                   // per card, positional

        public byte EventCode { get { return Code; } }

        /// <summary>
        /// Layout: the version string, cardCount and deckHash, then rules, weights and cards, each
        /// as an int count followed by that many ints. With rules {1, 2} and null weights and
        /// cards, the part after deckHash is 4 + 8 + 4 + 4 = 20 bytes.
        /// </summary>
        public byte[] Write()
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // A null version goes out as an empty string, so Read never yields null for it.
                w.Write(modVersion ?? "");
                w.Write(cardCount); w.Write(deckHash);
                // A null array goes out as count 0, so the reader gets an empty array rather than
                // null.
                w.Write(rules == null ? 0 : rules.Length);
                if (rules != null) foreach (var v in rules) w.Write(v);
                w.Write(weights == null ? 0 : weights.Length);
                if (weights != null) foreach (var v in weights) w.Write(v);
                w.Write(cards == null ? 0 : cards.Length);
                if (cards != null) foreach (var v in cards) w.Write(v);
                w.Flush();
                return ms.ToArray();
            }
        }

        public static Hello Read(byte[] data)
        {
            var h = new Hello();
            using (var ms = new MemoryStream(data))
            using (var r = new BinaryReader(ms))
            {
                h.modVersion = r.ReadString();
                h.cardCount = r.ReadInt32(); h.deckHash = r.ReadInt32();
                int rn = r.ReadInt32();
                // Each int needs four bytes, so a count above the remaining bytes divided by four
                // is rejected before the array is allocated. With 10 bytes left, 10 / 4 = 2, so a
                // count of 3 fails. Later counts are not set aside by this check, so a short
                // buffer can still end in an exception from the reader.
                if (rn < 0 || rn > (ms.Length - ms.Position) / 4) throw new InvalidDataException("v.rules: bad length " + rn);
                h.rules = new int[rn]; for (int i = 0; i < rn; i++) h.rules[i] = r.ReadInt32();
                int wn = r.ReadInt32();
                if (wn < 0 || wn > (ms.Length - ms.Position) / 4) throw new InvalidDataException("v.weights: bad length " + wn);
                h.weights = new int[wn]; for (int i = 0; i < wn; i++) h.weights[i] = r.ReadInt32();
                int cn = r.ReadInt32();
                if (cn < 0 || cn > (ms.Length - ms.Position) / 4) throw new InvalidDataException("v.cards: bad length " + cn);
                h.cards = new int[cn]; for (int i = 0; i < cn; i++) h.cards[i] = r.ReadInt32();
            }
            return h;
        }
    }

    /// <summary>
    /// A pick round opened: session id, reason, actor ids in pick order, the concatenated
    /// hands, the hand size, the remaining pick window in seconds (0 = none), mode and segment.
    /// </summary>
    public struct PickSessionStart : INetEvent
    {
        public const byte Code = NetCodes.PickSessionStart;
        public const bool Reliable = true;
        public const string Receivers = "All";
        public int sessionId;             // new per round
        public byte reason;
        public int[] order;               // actor ids in decision order
        public byte[] hands;              // concatenated sub-hands
        public byte handSize;             // cards dealt this fire
        public float timeoutSeconds;      // remaining window when sent; 0 = none
        public byte mode;
        public byte segment;

        public byte EventCode { get { return Code; } }

        /// <summary>
        /// Layout: sessionId (4), reason (1), order as a count plus ints, hands as a count plus raw
        /// bytes, then handSize (1), timeoutSeconds (4), mode (1) and segment (1). Two players and
        /// six hand bytes make 4 + 1 + 4 + 8 + 4 + 6 + 7 = 34 bytes.
        /// </summary>
        public byte[] Write()
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(sessionId); w.Write(reason);
                w.Write(order == null ? 0 : order.Length);
                if (order != null) foreach (var o in order) w.Write(o);
                // A null and an empty hands array both go out as length 0.
                w.Write(hands == null ? 0 : hands.Length);
                // Writing a byte array adds no length of its own, so the count written above is
                // all Read has to slice the hands by.
                if (hands != null) w.Write(hands);
                w.Write(handSize);
                w.Write(timeoutSeconds);
                w.Write(mode);
                w.Write(segment);
                w.Flush();
                return ms.ToArray();
            }
        }

        public static PickSessionStart Read(byte[] data)
        {
            var s = new PickSessionStart();
            using (var ms = new MemoryStream(data))
            using (var r = new BinaryReader(ms))
            {
                s.sessionId = r.ReadInt32(); s.reason = r.ReadByte();
                int n = r.ReadInt32();
                if (n < 0 || n > (ms.Length - ms.Position) / 4) throw new InvalidDataException("v.order: bad length " + n);
                s.order = new int[n]; for (int i = 0; i < n; i++) s.order[i] = r.ReadInt32();
                int bn = r.ReadInt32();
                // Each hand entry is one byte, so the bound is the remaining byte count itself;
                // the seven fixed bytes after it are not set aside.
                if (bn < 0 || bn > ms.Length - ms.Position) throw new InvalidDataException("v.hands: bad length " + bn);
                s.hands = r.ReadBytes(bn);
                s.handSize = r.ReadByte();
                s.timeoutSeconds = r.ReadSingle();
                s.mode = r.ReadByte();
                s.segment = r.ReadByte();
            }
            return s;
        }
    }

    /// <summary>
    /// One player has chosen a card in a pick round; auto marks an automatic pick.
    /// </summary>
    public struct PickMade : INetEvent
    {
        public const byte Code = NetCodes.PickMade;
        public const bool Reliable = true;
        public const string Receivers = "All";
        public int sessionId;
        public int actor;
        public byte cardId;               // index into CardTable.CardIds
        public bool auto;

        public byte EventCode { get { return Code; } }

        public byte[] Write()
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // Always ten bytes: two ints, one byte, and a bool stored as a single byte.
                w.Write(sessionId); w.Write(actor); w.Write(cardId); w.Write(auto);
                w.Flush();
                return ms.ToArray();
            }
        }

        public static PickMade Read(byte[] data)
        {
            var p = new PickMade();
            using (var ms = new MemoryStream(data))
            using (var r = new BinaryReader(ms))
            {
                // No length checks here: fewer than ten bytes makes the reader throw, and any
                // nonzero final byte reads as true.
                p.sessionId = r.ReadInt32(); p.actor = r.ReadInt32(); p.cardId = r.ReadByte(); p.auto = r.ReadBoolean();
            }
            return p;
        }
    }
}

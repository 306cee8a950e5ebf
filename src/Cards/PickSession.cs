/*
 * Runs the card pick sessions for a run. The host queues one session per segment (255 is the
 * run-opening deal) and waits for the deck and for players to arrive. It then deals a padded hand
 * to each actor and broadcasts a PickSessionStart, which OnStart turns into local PickTurns state.
 * A pick travels LocalPick → HostOnRequest → HostAccept → a PickMade broadcast → OnPick. HostTick
 * drives timeouts, skips actors who can no longer take a card, and starts the next queued or
 * catch-up session once none is active. Per-segment records of who was dealt and who was dead,
 * keyed by persistent id, are mirrored from the host and used to find late joiners who are still
 * owed a deal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using CampfireCards.Art;
using CampfireCards.Core;
using CampfireCards.Generated;
using CampfireCards.Net;
using CampfireCards.Ui;

namespace CampfireCards.Cards
{
    /// <summary>
    /// All state is static and shared by host and client paths; Reset clears it, apart from the
    /// session id counter and the timeout settings.
    /// </summary>
    public static class PickSession
    {
        /// <summary>
        /// Local view of the active session: order, hands, claims and picks. Every query below
        /// about who is pending or done reads from it.
        /// </summary>
        public static readonly PickTurns Turns = new PickTurns();
        /// <summary>
        /// Replaced in OnStart by the timeout carried in each session start, so it can differ from
        /// the configured value during a catch-up session.
        /// </summary>
        public static float TimeoutSeconds = PickTiming.DefaultSeconds;

        /// <summary>
        /// Used in two places: how long an actor who missed the opening must stay ready before a
        /// catch-up deal, and how long HostBusy waits for a dealt session's start to come back.
        /// </summary>
        const float CatchupGraceSeconds = 15f;
        /// <summary>
        /// Cap on the timer of a catch-up session in which no dealt actor arrived at the opening; a
        /// configured 60 becomes 20, while a configured 10 stays 10.
        /// </summary>
        const float ModlessCatchupTimeout = 20f;
        /// <summary>
        /// Segment → actor → time of the actor's first arrival there. RecordArrival keeps only the
        /// first report, and the 255 entry decides who counts as present at the opening.
        /// </summary>
        static readonly Dictionary<byte, Dictionary<int, double>> Arrivals = new Dictionary<byte, Dictionary<int, double>>();
        static readonly SessionQueue _queue = new SessionQueue();
        /// <summary>
        /// Snapshot of actors who could take a card when a campfire segment began. Deal applies it
        /// only for reason 1, and a segment with no snapshot lets everyone through.
        /// </summary>
        static readonly Dictionary<byte, HashSet<int>> _campfireEligible = new Dictionary<byte, HashSet<int>>();
        public static readonly ActorDirectory Directory = new ActorDirectory();
        /// <summary>
        /// Persistent ids dealt per segment, filled by each session start and by host mirrors.
        /// Catch-up logic compares against it, so it survives actor number changes.
        /// </summary>
        static readonly Dictionary<byte, HashSet<string>> _dealtBySegment = new Dictionary<byte, HashSet<string>>();
        /// <summary>
        /// Persistent ids of players already dead when a segment's snapshot was taken; those
        /// players are never counted as owed a deal for that segment.
        /// </summary>
        static readonly Dictionary<byte, HashSet<string>> _deadAtFire = new Dictionary<byte, HashSet<string>>();
        /// <summary>
        /// Segments that may still owe someone a deal, in the order they were added;
        /// DealNextCatchup scans it from the front.
        /// </summary>
        static readonly List<byte> _catchupPending = new List<byte>();
        // The clock joining players wait on.
        static readonly Dictionary<int, float> _readySince = new Dictionary<int, float>();
        /// <summary>
        /// Session ids already applied. Repeated starts are ignored, and OnPick uses the set to
        /// tell picks from sessions this client never saw.
        /// </summary>
        static readonly HashSet<int> _seenSessions = new HashSet<int>();
        /// <summary>
        /// Lets a pick from an unseen session be applied at most once per session and actor.
        /// </summary>
        static readonly HashSet<(int session, int actor)> _foreignPicks = new HashSet<(int, int)>();
        /// <summary>
        /// Bonus grants with reason 1 already applied, so a repeated grant message does not add
        /// cards twice.
        /// </summary>
        static readonly HashSet<(int session, int actor, byte reason)> _grants = new HashSet<(int, int, byte)>();
        /// <summary>
        /// Combined with the local actor number in DealTo so ids from different hosts differ;
        /// counter 7 on actor 3 gives 30007.
        /// </summary>
        static int _nextSessionId = 1;
        public static bool Active => Turns.Active;
        public static int SessionId => Turns.SessionId;
        public static int CurrentActor => Turns.CurrentActor;
        /// <summary>
        /// Actor whose turn Refresh last announced. int.MinValue means none yet, so the first turn
        /// of a session always counts as a change.
        /// </summary>
        static int _turnActor = int.MinValue;
        /// <summary>
        /// The timeout from settings, kept apart from TimeoutSeconds so catch-up sessions and later
        /// sessions start from it.
        /// </summary>
        static float _configuredTimeout = PickTiming.DefaultSeconds;
        /// <summary>
        /// Keeps the empty-deck warning to one log line until the next Reset.
        /// </summary>
        static bool _warnedEmptyDeck;
        /// <summary>
        /// Reason byte of the active session, passed to the picker when the local hand is shown.
        /// </summary>
        public static byte Reason;
        /// <summary>When the current pick began, so the remaining time can be shown.</summary>
        public static float TurnStartTime;

        /// <summary>
        /// Closes the pick fan and the waiting banner as well as clearing data. It leaves
        /// _nextSessionId, _runStartTime and the timeout fields untouched.
        /// </summary>
        public static void Reset()
        {
            Turns.Clear();
            Arrivals.Clear();
            _queue.Reset();
            _campfireEligible.Clear();
            _preLit = null;
            Directory.Reset();
            _dealtBySegment.Clear();
            _deadAtFire.Clear();
            _preLitDead = null;
            _catchupPending.Clear();
            _readySince.Clear();
            _nextCatchupCheck = 0f;
            _seenSessions.Clear();
            _foreignPicks.Clear();
            _grants.Clear();
            _warnedEmptyDeck = false;
            // Cleared here, and OnRunStarted sets it again after calling Reset.
            _openingPending = false;
            _awaitingStart = 0;
            _turnActor = int.MinValue;
            CardPicker.HideIfOpen();
            Hud.HideWaiting();
        }

        // Dealing waits for every survivor to load rather than guess at a fixed delay.
        static bool _openingPending;
        static double _runStartTime;
        /// <summary>
        /// Reset must run first, since it clears _openingPending, which this method then sets.
        /// </summary>
        public static void OnRunStarted()
        {
            Reset();
            _openingPending = true;
            _runStartTime = PhotonNetwork.Time;
            // Falls back to 60 when the setting is not bound; the normalized value becomes both
            // the live and the configured timeout.
            TimeoutSeconds = PickTiming.Normalize(Plugin.PickTimeoutSeconds?.Value ?? PickTiming.DefaultSeconds);
            _configuredTimeout = TimeoutSeconds;
        }

        /// <summary>
        /// Keeps the first time seen for an actor in a segment, so later or repeated reports cannot
        /// push the time forward.
        /// </summary>
        public static void RecordArrival(int actor, byte segment, double time)
        {
            if (!Arrivals.TryGetValue(segment, out var byActor))
            {
                byActor = new Dictionary<int, double>();
                Arrivals[segment] = byActor;
            }
            if (!byActor.ContainsKey(actor)) byActor[actor] = time;
        }

        /// <summary>
        /// Includes the local actor even when there is no room, so a solo run still deals to the
        /// local player; the Contains check avoids counting it twice.
        /// </summary>
        static List<int> ActorsInRoom()
        {
            var actors = new List<int>();
            var room = PhotonNetwork.CurrentRoom;
            if (room != null) foreach (var player in room.Players.Values) actors.Add(player.ActorNumber);
            if (!actors.Contains(NetSend.LocalActor)) actors.Add(NetSend.LocalActor);
            return actors;
        }

        /// <summary>
        /// A remote actor without a found character cannot take a card. Otherwise the character
        /// must have data, not be a bot and not be dead.
        /// </summary>
        public static bool CanReceiveCard(int actor)
        {
            Character ch;
            if (actor == NetSend.LocalActor) ch = Character.localCharacter;
            else if (!PlayerHandler.TryGetCharacter(actor, out ch)) return false;
            return ch != null && ch.data != null && !ch.isBot && !ch.data.dead;
        }

        /// <summary>
        /// The first snapshot for a segment wins and later calls are ignored; the eligible set and
        /// the dead set are always taken together.
        /// </summary>
        public static void SnapshotCampfireEligibility(byte segment)
        {
            if (_campfireEligible.ContainsKey(segment)) return;
            _campfireEligible[segment] = new HashSet<int>(ActorsInRoom().Where(CanReceiveCard));
            _deadAtFire[segment] = DeadNow();
        }

        /// <summary>
        /// A snapshot taken before its segment number is known, held until AdoptPreLitEligibility
        /// assigns it.
        /// </summary>
        static HashSet<int> _preLit;
        static HashSet<string> _preLitDead;
        public static void CapturePreLitEligibility()
        {
            _preLit = new HashSet<int>(ActorsInRoom().Where(CanReceiveCard));
            _preLitDead = DeadNow();
        }

        /// <summary>
        /// Unlike SnapshotCampfireEligibility this overwrites any existing entry. It uses live
        /// state when nothing was captured and consumes the capture so it is used once.
        /// </summary>
        public static void AdoptPreLitEligibility(byte segment)
        {
            _campfireEligible[segment] = _preLit ?? new HashSet<int>(ActorsInRoom().Where(CanReceiveCard));
            _deadAtFire[segment] = _preLitDead ?? DeadNow();
            _preLit = null;
            _preLitDead = null;
        }

        /// <summary>
        /// Collects persistent ids of dead non-bot characters. Actors whose character cannot be
        /// found are left out rather than counted as dead.
        /// </summary>
        static HashSet<string> DeadNow()
        {
            var dead = new HashSet<string>();
            foreach (var actor in ActorsInRoom())
            {
                Character ch;
                if (actor == NetSend.LocalActor) ch = Character.localCharacter;
                else if (!PlayerHandler.TryGetCharacter(actor, out ch)) continue;
                if (ch != null && ch.data != null && !ch.isBot && ch.data.dead) dead.Add(PersistentIdOf(actor));
            }
            return dead;
        }

        /// <summary>
        /// Prefers the room's UserId when ValidId accepts it and records it in Directory so it
        /// still resolves after the player leaves. Otherwise it falls back to Directory, then to
        /// "actor:" plus the number; actor 4 with no id gives "actor:4".
        /// </summary>
        internal static string PersistentIdOf(int actor)
        {
            var room = PhotonNetwork.CurrentRoom;
            if (room != null && room.Players.TryGetValue(actor, out var player)
                && ActorDirectory.ValidId(player.UserId))
            {
                Directory.Record(actor, player.UserId);
                return player.UserId;
            }
            return Directory.UserIdOf(actor) ?? "actor:" + actor;
        }

        public static bool WasDealt(byte segment, int actor)
        {
            return _dealtBySegment.TryGetValue(segment, out var set) && set.Contains(PersistentIdOf(actor));
        }

        // A bot never picks and never joins, so it is never owed a card.
        static bool IsBot(int actor)
        {
            Character ch;
            if (actor == NetSend.LocalActor) ch = Character.localCharacter;
            else if (!PlayerHandler.TryGetCharacter(actor, out ch)) return false;
            return ch != null && ch.isBot;
        }

        /// <summary>
        /// Flattens both per-segment maps into parallel arrays. Each count is capped at 255 and
        /// exactly that many ids are taken, so counts and ids stay aligned. With segment 255 dealt
        /// to {a,b} and segment 2 dealt to {c}, dealtCounts is {2,1} and dealtIds is {a,b,c}.
        /// </summary>
        public static SessionMirror BuildMirror()
        {
            var segments = new List<byte>();
            var dealtCounts = new List<byte>();
            var dealtIds = new List<string>();
            var deadCounts = new List<byte>();
            var deadIds = new List<string>();
            // The union includes segments that have dead ids but no deal yet; such a segment gets
            // a dealt count of 0.
            var keys = new HashSet<byte>(_dealtBySegment.Keys);
            keys.UnionWith(_deadAtFire.Keys);
            foreach (var seg in keys)
            {
                segments.Add(seg);
                _dealtBySegment.TryGetValue(seg, out var dealt);
                dealtCounts.Add((byte)(dealt == null ? 0 : Math.Min(255, dealt.Count)));
                if (dealt != null) dealtIds.AddRange(dealt.Take(255));
                _deadAtFire.TryGetValue(seg, out var dead);
                deadCounts.Add((byte)(dead == null ? 0 : Math.Min(255, dead.Count)));
                if (dead != null) deadIds.AddRange(dead.Take(255));
            }
            return new SessionMirror
            {
                segments = segments.ToArray(),
                dealtCounts = dealtCounts.ToArray(),
                dealtIds = dealtIds.ToArray(),
                deadCounts = deadCounts.ToArray(),
                deadIds = deadIds.ToArray()
            };
        }

        public static bool HasMirror => _dealtBySegment.Count > 0 || _deadAtFire.Count > 0;

        /// <summary>
        /// Only a client drops its own opening wait on hearing that the host's run is under way;
        /// the host keeps waiting for arrivals.
        /// </summary>
        public static void NoteHostRunInProgress()
        {
            if (!NetSend.IsHost) _openingPending = false;
        }

        /// <summary>
        /// Walks the segments with one cursor over dealtIds and one over deadIds, consuming
        /// dealtCounts[k] and deadCounts[k] ids for each. It only adds to the local sets and never
        /// removes. Missing count arrays read as 0, and each cursor stops at the end of its id
        /// array.
        /// </summary>
        public static void ApplyMirror(SessionMirror m)
        {
            if (m.segments == null) return;
            int idCursor = 0, deadCursor = 0;
            for (int k = 0; k < m.segments.Length; k++)
            {
                var seg = m.segments[k];
                int n = m.dealtCounts != null && k < m.dealtCounts.Length ? m.dealtCounts[k] : 0;
                if (n > 0)
                {
                    if (!_dealtBySegment.TryGetValue(seg, out var set)) _dealtBySegment[seg] = set = new HashSet<string>();
                    for (int i = 0; i < n && m.dealtIds != null && idCursor < m.dealtIds.Length; i++) set.Add(m.dealtIds[idCursor++]);
                    // A mirror showing the opening segment dealt means the opening already
                    // happened, so this client stops waiting to deal it.
                    if (seg == 255) _openingPending = false;
                }
                int d = m.deadCounts != null && k < m.deadCounts.Length ? m.deadCounts[k] : 0;
                if (d > 0)
                {
                    if (!_deadAtFire.TryGetValue(seg, out var set)) _deadAtFire[seg] = set = new HashSet<string>();
                    for (int i = 0; i < d && m.deadIds != null && deadCursor < m.deadIds.Length; i++) set.Add(m.deadIds[deadCursor++]);
                }
            }
        }

        static bool DeadAtFire(byte segment, int actor)
        {
            return _deadAtFire.TryGetValue(segment, out var set) && set.Contains(PersistentIdOf(actor));
        }

        /// <summary>
        /// Host-only, and only after some segment has been dealt. It queues for catch-up every
        /// segment that this actor was neither dealt nor dead at.
        /// </summary>
        public static void HostNoteReady(int actor, bool arrived)
        {
            if (!NetSend.IsHost || _dealtBySegment.Count == 0) return;
            // Zeroing the throttle makes the next HostTick check catch-up at once.
            _nextCatchupCheck = 0f;
            // Starts the ready clock once for an actor who missed the opening; a later call does
            // not restart it.
            if (!arrived && !_readySince.ContainsKey(actor)) _readySince[actor] = Time.unscaledTime;
            // Sorts ascending and moves 255 to the front so the opening deal is owed first; keys
            // {3,255,1} become {255,1,3}.
            var pending = new List<byte>(_dealtBySegment.Keys); pending.Sort();
            if (pending.Remove(255)) pending.Insert(0, 255);
            foreach (var segment in pending)
            {
                if (!WasDealt(segment, actor) && !DeadAtFire(segment, actor) && !_catchupPending.Contains(segment)) _catchupPending.Add(segment);
            }
        }

        /// <summary>
        /// After the host role moves here, every actor in the room is treated as ready, counted as
        /// arrived only if the opening arrivals hold them.
        /// </summary>
        public static void HostPromotedSweep()
        {
            if (!NetSend.IsHost) return;
            Arrivals.TryGetValue(255, out var openingArrivals);
            foreach (var actor in ActorsInRoom()) HostNoteReady(actor, openingArrivals != null && openingArrivals.ContainsKey(actor));
        }

        /// <summary>
        /// Moves campfire eligibility and arrival times to the new actor number. For the opening
        /// segment the old arrival is dropped, not copied, so the replacement counts as not arrived
        /// there. The dealt and dead sets use persistent ids and need no change.
        /// </summary>
        public static void OnActorReplaced(int from, int to)
        {
            foreach (var set in _campfireEligible.Values) if (set.Remove(from)) set.Add(to);
            foreach (var pair in Arrivals)
                if (pair.Key == 255) pair.Value.Remove(from);
                else if (pair.Value.TryGetValue(from, out var time))
                {
                    pair.Value.Remove(from);
                    if (!pair.Value.ContainsKey(to)) pair.Value[to] = time;
                }
            _readySince.Remove(from);
        }

        /// <summary>
        /// A segment with no snapshot counts every actor as eligible.
        /// </summary>
        public static bool EligibleAtCampfire(byte segment, int actor)
        {
            return !_campfireEligible.TryGetValue(segment, out var set) || set.Contains(actor);
        }

        public static bool SegmentUsed(byte segment) => _queue.Used(segment);

        public static double RunStartTime => _runStartTime;

        /// <summary>
        /// Throttle for DealNextCatchup; 0 forces a check on the next tick.
        /// </summary>
        static float _nextCatchupCheck;

        /// <summary>
        /// Session id of a start this host dealt but has not yet seen in OnStart. While nonzero,
        /// HostBusy holds back the next deal.
        /// </summary>
        static int _awaitingStart;
        static float _awaitingSince;
        const float StuckGraceSeconds = 10f;
        /// <summary>
        /// This getter also clears a start that has been awaited longer than 15 seconds, so a start
        /// that never comes back cannot block the queue for good.
        /// </summary>
        static bool HostBusy
        {
            get
            {
                if (_awaitingStart != 0 && Time.unscaledTime - _awaitingSince > CatchupGraceSeconds) _awaitingStart = 0;
                return Turns.Active || _awaitingStart != 0;
            }
        }

        /// <summary>
        /// Host-only, called each frame: it deals the opening when ready, starts the next session
        /// when idle, and otherwise skips, times out or closes the active session.
        /// </summary>
        public static void HostTick()
        {
            if (!NetSend.IsHost) return;
            if (_openingPending && Deck.Ready)
            {
                int reached = Arrivals.TryGetValue(255, out var openingArrivals) ? openingArrivals.Count : 0;
                int total = ActorsInRoom().Count;
                bool local = openingArrivals != null && openingArrivals.ContainsKey(NetSend.LocalActor);
                // The host's own arrival is required in both branches. It then deals when every
                // room actor has arrived, or after 30 seconds of network time; with 4 in the room
                // and 3 arrived, it deals once 30 seconds have passed.
                if (reached >= total && local || (local && PhotonNetwork.Time - _runStartTime > 30))
                {
                    _openingPending = false;
                    RequestSession(0, 255);
                }
            }
            if (!Turns.Active) { HostStartNext(); return; }
            int session = SessionId;
            // Iterates a copy because HostSkip changes the pending set. The check after each skip
            // stops the loop if the session ended or was replaced.
            foreach (var actor in Turns.Pending.ToList())
            {
                if (!Turns.IsClaimed(actor) && !CanReceiveCard(actor)) HostSkip(actor);
                if (!Turns.Active || SessionId != session) return;
            }
            // A timeout of 0 or less means no timer, so neither forced picks nor the stuck check
            // apply.
            if (TimeoutSeconds <= 0f) return;
            float elapsed = Time.unscaledTime - TurnStartTime;
            var filled = false;
            if (PickTiming.HasExpired(TimeoutSeconds, elapsed))
            {
                // In turn mode only the current actor is forced; in simultaneous mode every
                // pending actor is.
                var forced = Turns.Mode == PickMode.Turns
                    ? new List<int> { Turns.CurrentActor } : Turns.Pending.ToList();
                foreach (var actor in forced)
                {
                    // Claimed actors are left alone because their pick may already be on the wire;
                    // an actor with an empty hand has nothing to force.
                    if (actor == int.MinValue || Turns.IsClaimed(actor)) continue;
                    var hand = Turns.HandOf(actor);
                    if (hand.Length == 0) continue;
                    Plugin.Log.LogInfo($"Pick timeout for actor {actor}: waited {elapsed:0.0}s of {TimeoutSeconds}s");
                    var rng = DealRandom.Shared;
                    HostAccept(actor, hand[rng.Next(hand.Length)], auto: true);
                    filled = true;
                    if (!Turns.Active || SessionId != session) return;
                }
            }
            // The stuck check runs only on ticks where nothing could be forced and the session is
            // still open.
            if (filled || !Turns.Active) return;
            // With a 60 second timeout this fires after 70 seconds. Resetting TurnStartTime means
            // the SessionEnd is sent again only after another full window.
            if (elapsed > TimeoutSeconds + StuckGraceSeconds)
            {
                Plugin.Log.LogWarning($"Pick session {SessionId} stuck; closing it");
                NetSend.Raise(new SessionEnd { sessionId = SessionId }, ReceiverGroup.All);
                TurnStartTime = Time.unscaledTime;
            }
        }

        /// <summary>
        /// The queue rejects a segment already started or queued. Clients record the request too,
        /// but only the host goes on to deal.
        /// </summary>
        public static void RequestSession(byte reason, byte segment)
        {
            if (!_queue.Request(reason, segment))
            {
                Plugin.Log.LogInfo($"Pick session for segment {segment} already started or queued");
                return;
            }
            if (!NetSend.IsHost) return;
            if (HostBusy) Plugin.Log.LogInfo($"Pick session for segment {segment} queued behind the current one");
            HostStartNext();
        }

        /// <summary>
        /// Queued sessions come before catch-up deals, and nothing is dealt while a session is
        /// active or a dealt start is still awaited.
        /// </summary>
        static void HostStartNext()
        {
            if (!NetSend.IsHost || HostBusy) return;
            if (_queue.Count == 0 && _catchupPending.Count == 0) return;
            if (!Deck.Ready)
            {
                if (!_warnedEmptyDeck) Plugin.Log.LogWarning("No pick session: the deck is empty");
                _warnedEmptyDeck = true;
                return;
            }
            if (_queue.TryNext(out var next)) Deal(next.Reason, next.Segment);
            else DealNextCatchup();
        }

        /// <summary>
        /// Called on the host after each session start. It queues the segment for catch-up if any
        /// room actor who is not a bot was neither dealt nor dead at it; whether that actor can
        /// take a card is checked later in DealNextCatchup.
        /// </summary>
        static void HostAuditOwed(byte segment)
        {
            if (!NetSend.IsHost || _catchupPending.Contains(segment)) return;
            foreach (var actor in ActorsInRoom())
            {
                if (!WasDealt(segment, actor) && !DeadAtFire(segment, actor) && !IsBot(actor))
                {
                    _catchupPending.Add(segment);
                    _nextCatchupCheck = 0f;
                    return;
                }
            }
        }

        /// <summary>
        /// Deals at most one catch-up session per call: the first pending segment with any
        /// deliverable actor. Segments nobody is owed are removed, and a scan that deals nothing
        /// waits 0.25 seconds before the next one.
        /// </summary>
        static void DealNextCatchup()
        {
            if (Time.unscaledTime < _nextCatchupCheck) return;
            for (int i = 0; i < _catchupPending.Count; i++)
            {
                var segment = _catchupPending[i];
                // Opening arrival decides the rules for every segment, not just segment 255.
                Arrivals.TryGetValue(255, out var openingArrivals);
                int owed = 0;
                var eligible = new List<int>();
                bool sawArrival = false;
                foreach (var actor in ActorsInRoom())
                {
                    if (WasDealt(segment, actor) || DeadAtFire(segment, actor) || IsBot(actor)) continue;
                    bool arrived = openingArrivals != null && openingArrivals.ContainsKey(actor);
                    // With no configured timer, actors who missed the opening are not counted as
                    // owed at all.
                    if (!arrived && _configuredTimeout <= 0f) continue;
                    owed++;
                    // An owed actor who cannot take a card now keeps the segment pending but is
                    // not dealt this time.
                    if (!CanReceiveCard(actor)) continue;
                    // An actor who missed the opening is dealt only after being ready for more
                    // than 15 seconds; the first sighting just starts the clock.
                    if (!arrived)
                    {
                        if (!_readySince.TryGetValue(actor, out var since))
                        {
                            _readySince[actor] = Time.unscaledTime;
                            continue;
                        }
                        if (Time.unscaledTime - since <= CatchupGraceSeconds) continue;
                    }
                    sawArrival |= arrived;
                    eligible.Add(actor);
                }
                // Decrementing i keeps the scan on the entry that moves into the removed slot.
                if (owed == 0) { _catchupPending.RemoveAt(i--); continue; }
                if (eligible.Count == 0) continue;
                Plugin.Log.LogInfo($"Catch-up pick for segment {segment}: dealing {eligible.Count} player(s) who loaded in late");
                // A null override lets DealTo use the configured timeout, which applies when at
                // least one dealt actor was present at the opening.
                float? timeout = sawArrival ? (float?)null : Math.Min(_configuredTimeout, ModlessCatchupTimeout);
                // Catch-up for the opening segment goes out as reason 0, and every other segment
                // as reason 1.
                DealTo(segment == 255 ? (byte)0 : (byte)1, segment, eligible, timeout);
                return;
            }
            _nextCatchupCheck = Time.unscaledTime + 0.25f;
        }

        /// <summary>
        /// Filters by the campfire snapshot only for reason 1; unlike catch-up, it does not exclude
        /// actors already dealt this segment.
        /// </summary>
        static void Deal(byte reason, byte segment)
        {
            _campfireEligible.TryGetValue(segment, out var eligible);
            var toDeal = ActorsInRoom().Where(a => CanReceiveCard(a) && (reason != 1 || eligible == null || eligible.Contains(a))).ToList();
            DealTo(reason, segment, toDeal);
        }

        static void DealTo(byte reason, byte segment, List<int> actors, float? timeoutOverride = null)
        {
            // Latecomers first.
            Arrivals.TryGetValue(segment, out var arr);
            // Sorts by arrival time, latest first, with no-arrival actors counted as latest. Ties
            // fall back to actor number: arrivals a=10, b=20 and none for c give c, b, a.
            actors.Sort((a, b) =>
            {
                double ta = arr != null && arr.ContainsKey(a) ? arr[a] : double.MaxValue;
                double tb = arr != null && arr.ContainsKey(b) ? arr[b] : double.MaxValue;
                int cmp = tb.CompareTo(ta);
                return cmp == 0 ? a.CompareTo(b) : cmp;
            });
            // Post-increment, so the first session this host deals uses counter 1.
            int session = _nextSessionId++ + NetSend.LocalActor * 10000;
            // At least one card per hand, whatever the settings say.
            int handSize = Math.Max(1, CardSettings.Current.OfferCount);
            bool solo = NetSend.IsSolo;
            var claimed = Effects.ClaimedMythics();
            var hands = new List<byte>();
            foreach (var actor in actors)
            {
                byte fx = Effects.Flags(actor);
                // Rounds the DoubleDown card's "nextOffer" parameter (default 1) and clamps it to
                // between 1 and handSize; 2.4 with a hand of 3 gives 2.
                int doubleDown = Math.Min(handSize, Math.Max(1, (int)Math.Round(
                    CardSettings.Current.Param(Effects.DoubleDownCard(), "nextOffer", 1f))));
                // Flag bit 1 gives an empty hand, bit 2 gives the DoubleDown size, and neither
                // gives a full hand.
                int size = (fx & Effects.FlagSkipNext) != 0 ? 0 : (fx & Effects.FlagOfferOne) != 0 ? doubleDown : handSize;
                byte[] dealt = size > 0 ? Deck.Deal(DealRandom.Shared, Effects.CardsOf(actor), size, solo, claimed) : new byte[0];
                var row = new byte[handSize]; // already zeroed
                // Each row is padded to handSize with 0, so the flat hands array has order.Length
                // × handSize entries, which OnStart checks and slices.
                for (int c = 0; c < row.Length; c++) row[c] = c < dealt.Length ? dealt[c] : (byte)0;
                hands.AddRange(row);
            }
            // Marks the start as awaited before sending, so HostBusy holds until OnStart sees the
            // same id or the grace period runs out.
            _awaitingStart = session;
            _awaitingSince = Time.unscaledTime;
            var mode = Plugin.PickModeSetting?.Value ?? PickMode.Simultaneous;
            NetSend.Raise(new PickSessionStart
            {
                sessionId = session,
                reason = reason,
                order = actors.ToArray(),
                hands = hands.ToArray(),
                handSize = (byte)handSize,
                timeoutSeconds = timeoutOverride ?? _configuredTimeout,
                mode = (byte)mode,
                segment = segment
            }, ReceiverGroup.All);
        }

        /// <summary>
        /// Runs on receipt of any session start. It records who was dealt, then replaces any active
        /// session with the new one.
        /// </summary>
        public static void OnStart(PickSessionStart m)
        {
            // Clears the host's wait whether or not this start turns out to be a repeat.
            if (m.sessionId == _awaitingStart) _awaitingStart = 0;
            if (!_seenSessions.Add(m.sessionId))
            {
                Plugin.Log.LogInfo($"Ignored repeated session start {m.sessionId}");
                return;
            }
            // These two lines run before the shape check, so even a malformed start marks the
            // segment started and ends the opening wait.
            _queue.MarkStarted(m.segment);
            if (m.segment == 255) _openingPending = false;
            // Requires a hand size from 1 to 10 and enough entries for every actor in the order.
            if (m.order == null || m.hands == null || m.handSize == 0 || m.handSize > CardSettings.MaxOfferCount
                || m.hands.Length < m.order.Length * m.handSize)
            {
                Plugin.Log.LogWarning($"Ignored malformed session start {m.sessionId}");
                return;
            }
            // Every actor in the order counts as dealt, including those given a zero-size hand.
            if (!_dealtBySegment.TryGetValue(m.segment, out var dealtSet)) _dealtBySegment[m.segment] = dealtSet = new HashSet<string>();
            foreach (var actor in m.order) dealtSet.Add(PersistentIdOf(actor));
            // The host checks whether anyone is still owed this segment and pushes the updated
            // dealt and dead records to all players.
            if (NetSend.IsHost)
            {
                HostAuditOwed(m.segment);
                NetSend.Raise(BuildMirror(), ReceiverGroup.All);
            }
            if (Turns.Active)
                Plugin.Log.LogWarning($"Session {m.sessionId} replaces unfinished session {Turns.SessionId}");
            // Actor i's hand is entries i×handSize to i×handSize+handSize−1, keeping known nonzero
            // card ids without duplicates; with a size of 3, the row {5,0,5} becomes {5}.
            var hands = new List<byte[]>();
            for (int i = 0; i < m.order.Length; i++)
            {
                var set = new List<byte>();
                for (int k = 0; k < m.handSize; k++)
                {
                    byte cid = m.hands[i * m.handSize + k];
                    if (cid != 0 && CardSettings.Current.Card(cid) != null && !set.Contains(cid)) set.Add(cid);
                }
                hands.Add(set.ToArray());
            }
            // Mode byte 1 is turn mode; any other value is simultaneous.
            var mode = m.mode == 1 ? PickMode.Turns : PickMode.Simultaneous;
            Turns.Start(m.sessionId, m.order, hands, mode);
            Reason = m.reason;
            TimeoutSeconds = PickTiming.Normalize(m.timeoutSeconds);
            // Forces Refresh to treat the session's first current actor as a new turn.
            _turnActor = int.MinValue;
            TurnStartTime = Time.unscaledTime;
            // Actors whose flag bit 1 is set get a toast that they skip this pick. Then every
            // dealt actor has bits 1 and 2 cleared, as this session used them.
            foreach (var actor in m.order)
            {
                if ((Effects.Flags(actor) & Effects.FlagSkipNext) != 0)
                    Hud.Toast(actor == NetSend.LocalActor
                        ? string.Format(Ui_Toast.SkipYouTemplate, Deck.NameOfAbility("PhoenixClause"))
                        : string.Format(Ui_Toast.SkipTemplate, NetSend.NameOf(actor), Deck.NameOfAbility("PhoenixClause")));
                Effects.SetFlag(actor, Effects.FlagSkipNext | Effects.FlagOfferOne, false);
            }
            Plugin.Log.LogInfo($"Pick session {SessionId} reason {Reason} mode {mode}: order {string.Join(",", Turns.Order)}");
            Refresh(sessionStarted: true);
        }

        /// <summary>
        /// Ends the session once every pick is done. In turn mode each change of current actor
        /// restarts TurnStartTime, so each actor gets the full timeout. In simultaneous mode the
        /// hand is shown only when the session starts.
        /// </summary>
        static void Refresh(bool sessionStarted = false)
        {
            if (!Turns.Active)
            {
                return;
            }
            if (Turns.AllDone) { End(); return; }
            int me = NetSend.LocalActor;
            if (Turns.Mode == PickMode.Turns)
            {
                int actor = Turns.CurrentActor;
                if (actor != _turnActor)
                {
                    _turnActor = actor;
                    TurnStartTime = Time.unscaledTime;
                    Plugin.Verbose($"Turn: actor {actor} picks (hand {string.Join(",", Turns.HandOf(actor))}), timeout {TimeoutSeconds}s");
                    if (actor == me) ShowMyHand(); else HidePickFan();
                }
            }
            else if (sessionStarted && Turns.CanChoose(me)) ShowMyHand();
            UpdateBanner();
        }

        /// <summary>
        /// Does not show the hand to a dead or missing local character. Remaining time is at least
        /// 1 second when a timer exists and 0 when none does; with 60 seconds and 59.6 elapsed, it
        /// shows 1.
        /// </summary>
        static void ShowMyHand()
        {
            if (!CanReceiveCard(NetSend.LocalActor)) { HidePickFan(); return; }
            Hud.HideWaiting();
            float remaining = TimeoutSeconds <= 0f ? 0f
                : Math.Max(1f, TimeoutSeconds - (Time.unscaledTime - TurnStartTime));
            CardPicker.Ensure().Show(Reason, Turns.HandOf(NetSend.LocalActor), remaining);
        }

        /// <summary>
        /// Rebuilds the waiting banner from Turns on each call. It is hidden when no session is
        /// active or every pick is done.
        /// </summary>
        public static void UpdateBanner()
        {
            if (!Turns.Active || Turns.AllDone) { Hud.HideWaiting(); return; }
            int me = NetSend.LocalActor;
            if (!CanReceiveCard(me)) HidePickFan();
            // The dealt fan carries its own timer unless she has already picked from it.
            if (Turns.CanChoose(me) && !Turns.IsClaimed(me) && CardPicker.Instance != null && CardPicker.Instance.isOpen
                && CardPicker.Instance.Current == CardPicker.Mode.Pick)
            {
                Hud.HideWaiting();
                return;
            }
            string headline = Turns.Mode == PickMode.Turns
                ? string.Format(Ui_WaitingBanner.Template, NetSend.NameOf(Turns.CurrentActor))
                : string.Format(Ui_WaitingBanner.SimultaneousTemplate, string.Join(", ", Turns.Pending.Select(NetSend.NameOf)));
            // Rounded up and never negative, so 3.2 seconds left shows as 4.
            int remaining = Math.Max(0, (int)Math.Ceiling(TimeoutSeconds - (Time.unscaledTime - TurnStartTime)));
            string prefix = Turns.Mode == PickMode.Turns ? Ui_WaitingBanner.OrderLabel : Ui_WaitingBanner.DealOrderLabel;
            var order = new System.Text.StringBuilder(prefix);
            // Lists the session order, leaving out actors with empty hands, and colours each one
            // as done, choosing now, or still queued.
            for (int i = 0; i < Turns.Order.Count; i++)
            {
                int actor = Turns.Order[i];
                if (Turns.HandOf(actor).Length == 0) continue;
                bool done = Turns.HasPicked(actor);
                bool current = !done && Turns.CanChoose(actor);
                var color = done ? Ui_WaitingBanner.DoneColor
                    : current ? Ui_WaitingBanner.PickingColor : Ui_WaitingBanner.QueuedColor;
                // The separator goes only between names, since the builder starts out holding just
                // the prefix.
                if (order.Length > prefix.Length) order.Append(Ui_WaitingBanner.Separator);
                order.Append(UiKit.ColorTag(color)).Append(actor == me ? Ui_Toast.You : NetSend.NameOf(actor)).Append("</color>");
            }
            Hud.ShowWaiting(
                TimeoutSeconds > 0f ? string.Format(Ui_WaitingBanner.StatusTemplate, headline, remaining) : headline,
                order.ToString());
        }

        /// <summary>
        /// Returns true once the request is sent, not when it is accepted. The host routes its own
        /// pick through HostOnRequest with its own actor number, while a client sends it to the
        /// master.
        /// </summary>
        public static bool LocalPick(byte cardId)
        {
            if (!CanReceiveCard(NetSend.LocalActor))
            {
                HidePickFan();
                return false;
            }
            if (!Turns.CanChoose(NetSend.LocalActor) || Turns.IsClaimed(NetSend.LocalActor)) return false;
            Sfx.Play("cardPick", 1f);
            if (NetSend.IsHost)
            {
                HostOnRequest(new PickRequest { sessionId = SessionId, cardId = cardId }, NetSend.LocalActor);
            }
            else
            {
                NetSend.RaiseToMaster(new PickRequest { sessionId = SessionId, cardId = cardId });
            }
            return true;
        }

        /// <summary>
        /// A refused request is only logged; the sender gets no reply.
        /// </summary>
        public static void HostOnRequest(PickRequest m, int sender)
        {
            if (!NetSend.IsHost) return;
            var verdict = Turns.CheckRequest(m.sessionId, sender, m.cardId);
            if (verdict != PickVerdict.Ok)
            {
                Plugin.Log.LogWarning($"Refused pick from actor {sender}: card {m.cardId}, session {m.sessionId} (current {SessionId}): {verdict}");
                return;
            }
            if (!CanReceiveCard(sender)) { HostSkip(sender); return; }
            HostAccept(sender, m.cardId, auto: false);
        }

        /// <summary>
        /// The claim comes before the broadcast, so later HostTick timeouts and HostSkip leave this
        /// actor alone while PickMade is in flight.
        /// </summary>
        static void HostAccept(int actor, byte cardId, bool auto)
        {
            if (!CanReceiveCard(actor)) { HostSkip(actor); return; }
            Turns.Claim(actor);
            NetSend.Raise(new PickMade { sessionId = SessionId, actor = actor, cardId = cardId, auto = auto }, ReceiverGroup.All);
        }

        /// <summary>
        /// Validates the pick against local session state; only an Ok verdict changes the session.
        /// </summary>
        public static void OnPick(PickMade m)
        {
            var verdict = Turns.CheckPick(m.sessionId, m.actor, m.cardId);
            switch (verdict)
            {
                case PickVerdict.Ok:
                    Turns.Apply(m.actor);
                    Plugin.Log.LogInfo($"Pick: actor {m.actor} card {m.cardId} auto={m.auto} session {m.sessionId}");
                    // Only the host grants a bonus, and only when Effects.AddCard returns true for
                    // the picked card.
                    if (Effects.AddCard(m.actor, m.cardId) && NetSend.IsHost) HostGrantBonus(m.actor, m.cardId, m.sessionId);
                    string who = m.actor == NetSend.LocalActor ? Ui_Toast.You : NetSend.NameOf(m.actor);
                    Hud.Toast(string.Format(m.auto ? Ui_Toast.AutoTookTemplate : Ui_Toast.TookTemplate, who, Deck.NameOf(m.cardId)));
                    if (m.actor == NetSend.LocalActor) HidePickFan();
                    Refresh();
                    break;
                case PickVerdict.NoSession:
                case PickVerdict.StaleSession:
                    // Applies a pick from a session this client never started, once per session
                    // and actor; a pick from a session it did see but that has since ended is
                    // ignored.
                    if (!_seenSessions.Contains(m.sessionId) && _foreignPicks.Add((m.sessionId, m.actor)))
                    {
                        Plugin.Verbose($"Pick from a session this client did not see: actor {m.actor} card {m.cardId}");
                        Effects.AddCard(m.actor, m.cardId);
                    }
                    else Plugin.Log.LogInfo($"Ignored pick: actor {m.actor} card {m.cardId} session {m.sessionId}: {verdict}");
                    break;
                default:
                    Plugin.Log.LogInfo($"Ignored pick: actor {m.actor} card {m.cardId} session {m.sessionId}: {verdict}");
                    break;
            }
        }

        /// <summary>
        /// Runs only for cards marked DrawsCards. It draws the rounded "bonusCards" parameter
        /// (default 1, never negative), up to Rare for DoubleDown and Mythic otherwise, leaving out
        /// cards still offered in the session.
        /// </summary>
        static void HostGrantBonus(int actor, byte cardId, int sessionId)
        {
            var grantedDef = CardSettings.Current.Card(cardId);
            if (grantedDef == null || !grantedDef.DrawsCards) return;
            int drawn = Math.Max(0, (int)Math.Round(CardSettings.Current.Param(grantedDef, "bonusCards", 1f)));
            if (drawn == 0) return;
            var topTier = grantedDef.Ability == "DoubleDown" ? CardRarity.Rare : CardRarity.Mythic;
            var bonus = Deck.DealBonus(DealRandom.Shared, Effects.CardsOf(actor), drawn, NetSend.IsSolo, topTier,
                Turns.CardsStillOffered());
            if (bonus.Length == 0) return;
            NetSend.Raise(new CardsGranted { sessionId = sessionId, actor = actor, cards = bonus, reason = 1 }, ReceiverGroup.All);
        }

        /// <summary>
        /// Accepts only reasons 1 and 9. Reason 1 is deduplicated per session and actor, while
        /// reason 9 is not, and it passes false as AddCard's third argument.
        /// </summary>
        public static void OnCardsGranted(CardsGranted m)
        {
            if (m.cards == null || m.cards.Length == 0) return;
            if (m.reason != 1 && m.reason != 9)
            {
                Plugin.Log.LogWarning($"Ignored card grant with unsupported reason {m.reason} for actor {m.actor} (old or modified host)");
                return;
            }
            // Claims are idempotent; a repeated bonus can grant another dose of a stackable card.
            if (m.reason != 9 && !_grants.Add((m.sessionId, m.actor, m.reason)))
            {
                Plugin.Log.LogWarning($"Ignored repeated card grant for actor {m.actor} in session {m.sessionId}");
                return;
            }
            // Only cards AddCard accepts are announced. The local player also gets the reveal fan.
            var granted = new List<string>();
            var applied = new List<byte>();
            foreach (var c in m.cards)
                if (Effects.AddCard(m.actor, c, m.reason != 9))
                {
                    applied.Add(c);
                    granted.Add(Deck.NameOf(c));
                }
            if (applied.Count == 0) return;
            if (m.actor == NetSend.LocalActor)
            {
                Hud.Toast(string.Format(Ui_Toast.BonusTemplate, Ui_Toast.You, string.Join(", ", granted)));
                CardPicker.Ensure().ShowReveal(applied.ToArray());
            }
            else Hud.Toast(string.Format(Ui_Toast.BonusTemplate, NetSend.NameOf(m.actor), string.Join(", ", granted)));
        }

        /// <summary>
        /// An end for any session other than the active one is ignored.
        /// </summary>
        public static void OnSessionEnd(SessionEnd m)
        {
            if (!Turns.Active || m.sessionId != SessionId) return;
            End();
        }

        /// <summary>A client who cannot be dealt a card is let go. Never after a claim,
        /// since she may have a pick on the wire.</summary>
        static void HostSkip(int actor)
        {
            // Only a pending actor with no claim can be skipped. The host applies the skip itself
            // right after broadcasting it.
            if (!NetSend.IsHost || !Turns.IsPending(actor) || Turns.IsClaimed(actor)) return;
            var skipped = new PickSkipped { sessionId = SessionId, actor = actor };
            NetSend.Raise(skipped, ReceiverGroup.All);
            OnSkipped(skipped);
        }

        /// <summary>
        /// Does nothing when Turns.Skip returns false. Otherwise Refresh may end the session if
        /// this was the last actor it was waiting on.
        /// </summary>
        public static void OnSkipped(PickSkipped m)
        {
            if (!Turns.Skip(m.sessionId, m.actor)) return;
            Plugin.Log.LogInfo($"Actor {m.actor} no longer eligible for pick session {m.sessionId}");
            if (m.actor == NetSend.LocalActor) HidePickFan();
            Refresh();
        }

        /// <summary>
        /// Refresh after removal can end the session or move the turn on.
        /// </summary>
        public static void OnPlayerLeft(int actor)
        {
            if (!Turns.Active || !Turns.RemoveActor(actor)) return;
            Plugin.Log.LogInfo($"Actor {actor} left during pick session {SessionId}");
            Refresh();
        }

        /// <summary>
        /// Clears local session state first, so the host's HostStartNext no longer sees the session
        /// as busy and can deal the next one.
        /// </summary>
        static void End()
        {
            Turns.Clear();
            _turnActor = int.MinValue;
            Hud.HideWaiting();
            HidePickFan();
            if (NetSend.IsHost) HostStartNext();
        }

        // Only a pick hand, not the reveal or the reward fan.
        static void HidePickFan()
        {
            var picker = CardPicker.Instance;
            if (picker != null && picker.isOpen && picker.Current == CardPicker.Mode.Pick) CardPicker.HideIfOpen();
        }
    }
}

/*
 * Connects the card mod to the game: it subscribes to Photon events, scene loads and character
 * registration, runs the per-frame Tick, and holds the bodies that the Harmony patches call
 * before, after or around game methods. OnRunStarted sets up run state and the local deck, and
 * ResetRunTracking clears the per-run static bookkeeping. Tick drives segment polling, effect
 * recompute, local cards, ability keys, host session work and the throttled roster and arrival
 * pass. Status, stamina, weight, climbing and item hooks rescale game values by the local player's
 * effect channels and keep fractions in carries. Many hooks share thread-static context that a
 * prefix sets and its postfix or finalizer clears, and Tick zeroes some of it each frame.
 * Host-only paths handle campfire lighting, item spawns, rejoiners and the end-game hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using CampfireCards.Abilities;
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Ui;
using CampfireCards.Generated;
using CampfireCards.Net;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Peak;
using Peak.Afflictions;
using Steamworks;
using UnityEngine.SceneManagement;
using Zorro.Core;
using Zorro.Core.Serizalization;

namespace CampfireCards
{
    /// <summary>Game integration points, called by the hook patches.</summary>
    public static class Hooks
    {
        /// <summary>
        /// Unscaled time before which Tick skips its roster, rejoin and arrival pass; Tick moves it
        /// 0.25 s ahead each time that pass runs.
        /// </summary>
        private static float _nextArrivalCheck;
        /// <summary>
        /// Unscaled time of the next ability bar and banner refresh, spaced 0.2 s apart by Tick.
        /// </summary>
        private static float _nextAbilityBar;
        /// <summary>
        /// Set only once OnPhotonEvent is attached to an existing networking client, so repeated
        /// SubscribePhoton calls never attach it twice.
        /// </summary>
        private static bool _photonSubscribed;

        public static void Subscribe()
        {
            PlayerHandler.CharacterRegistered += OnCharacterRegistered;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Removing before adding keeps a single ApplyPendingBarFrame handler on the canvas
            // event even if Subscribe runs again.
            Canvas.willRenderCanvases -= ApplyPendingBarFrame;
            Canvas.willRenderCanvases += ApplyPendingBarFrame;
            SubscribePhoton();
        }

        private static void SubscribePhoton()
        {
            if (_photonSubscribed) return;
            Photon.Realtime.LoadBalancingClient client = PhotonNetwork.NetworkingClient;
            // With no client yet the flag stays false, so the next scene load retries through
            // ResubscribeNextFrame.
            if (client == null) return;
            client.EventReceived += OnPhotonEvent;
            _photonSubscribed = true;
        }

        private static IEnumerator ResubscribeNextFrame()
        {
            // Yields once, so the retry happens on the frame after the scene load.
            yield return null;
            SubscribePhoton();
        }

        /// <summary>
        /// Clears the static per-run bookkeeping: the feeder, climb and fall context, pending item
        /// batches, the thorn and lunch ledgers, dynamite context, segment tracking, fire keys and
        /// spawn records. Status carries, bar captures and the end-game hold have their own reset
        /// methods.
        /// </summary>
        public static void ResetRunTracking()
        {
            // int.MinValue means no feeder is remembered; OnUnPassedOut checks for it before
            // sending a revive notice.
            _lastFeederActor = int.MinValue;
            _fallDepth = 0;
            _climbDepth = 0;
            _climbCtx = null;
            _batches.Clear();
            _thorns.Reset();
            _lunch.Reset();
            _dynamiteSpawnDepth = 0;
            _dynamiteBlast = false;
            // An out-of-range segment number, so the first PollBiomeNow after a reset reports the
            // current segment as a change.
            _lastSegmentNumber = int.MinValue;
            _fireKeys.Clear();
            // Chain keys start again from ChainKeyFirst.
            _chainKeysTaken = 0;
            ResetCampfireSpawns();
        }

        /// <summary>True if True Final Ascent is installed.</summary>
        internal static bool TfaPresent
        {
            get
            {
                // The lookup runs once; the result, or false when reading the plugin list throws,
                // is cached in _tfaPresent.
                if (!_tfaPresent.HasValue)
                {
                    try
                    {
                        _tfaPresent = Chainloader.PluginInfos.ContainsKey("com.examplemodder.peak.truefinalascent");
                    }
                    catch
                    {
                        _tfaPresent = false;
                    }
                }
                return _tfaPresent.Value;
            }
        }
        private static bool? _tfaPresent;

        /// <summary>
        /// Count of chain keys tried so far; its value modulo ChainKeyRange picks the next reserved
        /// key.
        /// </summary>
        private static int _chainKeysTaken;
        /// <summary>
        /// Reserved chain keys run from 200 through 249.
        /// </summary>
        internal const byte ChainKeyFirst = 200;
        internal const int ChainKeyRange = 50;

        /// <summary>
        /// Key given to each campfire when it lit; FireKey prefers it over the segment-derived key,
        /// so a fire moved onto a chain key keeps answering with that key.
        /// </summary>
        private static readonly Dictionary<Campfire, byte> _fireKeys = new Dictionary<Campfire, byte>();

        /// <summary>The exchange key of a campfire's lighting.</summary>
        internal static byte FireKey(Campfire fire)
        {
            byte key;
            // A recorded key wins; otherwise the key is derived from the fire's target segment.
            if (fire != null && _fireKeys.TryGetValue(fire, out key)) return key;
            // A null fire gives 0. The cap keeps 255 free, which CheckArrivals sends for the
            // opening arrival: segment 300 becomes 254, segment 7 stays 7.
            int raw = fire != null ? (int)fire.advanceToSegment : 0;
            return (byte)(raw >= 255 ? 254 : raw);
        }

        /// <summary>
        /// Takes the next exchange key from the reserved chain range, cycling
        /// in order. Returns -1 when every reserved key is already used.
        /// </summary>
        private static int TakeFreeChainKey()
        {
            // Tries at most ChainKeyRange keys. The counter advances on every try, used or not, so
            // the next call resumes after the last key tried: with _chainKeysTaken at 53 the first
            // try is 200 + 53 % 50 = 203.
            for (int i = 0; i < ChainKeyRange; i++)
            {
                byte key = (byte)(ChainKeyFirst + (_chainKeysTaken++ % ChainKeyRange));
                // Keys the pick session has already used are skipped.
                if (!PickSession.SegmentUsed(key)) return key;
            }
            return -1;
        }

        /// <summary>
        /// Run state is reset and marked started before the local deck is seeded, and the memory
        /// file then reads that seed back from LocalCards.
        /// </summary>
        public static void OnRunStarted()
        {
            RunState.Reset();
            RunState.RunStarted = true;
            RunState.OnIsland = true;
            // The tick count is XORed with LocalActor * 7919 (the multiplication binds first), so
            // players starting on the same tick still get different seeds.
            LocalCards.OnRunStarted(Environment.TickCount ^ NetSend.LocalActor * 7919);
            RunMemoryFile.OnRunStarted(LocalCards.RunSeed);
            PickSession.OnRunStarted();
            Hud.Ensure();
            // Remembered so Tick can notice when this client later becomes host and run the
            // promotion sweep once.
            _wasHost = NetSend.IsHost;
            RecordRoster();
            // Clients announce themselves to everyone else; the host sends nothing here.
            if (!NetSend.IsHost)
                NetSend.Raise(NetHandlers.MakeHello(), Photon.Realtime.ReceiverGroup.Others);
            Plugin.Log.LogInfo($"Run started. Host={NetSend.IsHost} actor={NetSend.LocalActor} solo={NetSend.IsSolo} deck={Deck.Count} cards");
            // Checked once per process, after the start log line.
            WarnOverlayMods();
        }

        /// <summary>
        /// Writes the new lobby's Steam id to the host log when the id is valid; any failure is
        /// logged as a warning and lobby creation goes on.
        /// </summary>
        public static void OnLobbyCreated(SteamLobbyHandler __instance)
        {
            try
            {
                CSteamID id = __instance.LobbySteamId;
                if (id.IsValid())
                    HostLog.WriteHosting(id.m_SteamID);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("HostLog: " + ex.Message);
            }
        }

        /// <summary>
        /// Set on the first call, so the plugin scan runs only once while the game is running.
        /// </summary>
        private static bool _overlayModsChecked;

        /// <summary>
        /// A mod that draws a stamina-bar overlay of its own cannot line up
        /// with card-extended stamina bars. Named once.
        /// </summary>
        private static void WarnOverlayMods()
        {
            if (_overlayModsChecked) return;
            _overlayModsChecked = true;
            try
            {
                // Only logs: each loaded plugin whose display name contains the text, in any
                // letter case, gets an info line.
                foreach (KeyValuePair<string, PluginInfo> pair in Chainloader.PluginInfos)
                {
                    string name = pair.Value != null && pair.Value.Metadata != null ? pair.Value.Metadata.Name : null;
                    if (name != null && name.IndexOf("EffectPreview", StringComparison.OrdinalIgnoreCase) >= 0)
                        Plugin.Log.LogInfo(name + " detected: its stamina-bar overlay may not line up with card-extended stamina bars");
                }
            }
            catch { }
        }

        private static bool _wasHost;

        /// <summary>
        /// Clears run state, closes the memory file and closes every mod screen.
        /// </summary>
        public static void OnRunEnded()
        {
            RunState.Reset();
            RunMemoryFile.OnRunEnded();
            Hud.CloseAll();
        }

        /// <summary>
        /// Runs when the game registers a character; errors are logged and swallowed, so
        /// registration itself proceeds.
        /// </summary>
        public static void OnCharacterRegistered(Character c)
        {
            if (c == null) return;
            try
            {
                int actor = NetSend.ActorOf(c);
                if (c.IsLocal)
                {
                    // A client that already holds card state skips the request, so a re-registered
                    // local character does not ask again.
                    if (!NetSend.IsHost && !Effects.HasAnyState)
                    {
                        NetSend.RaiseToMaster(NetHandlers.MakeHello());
                        NetSend.RaiseToMaster(new StateRequest { modVersion = Plugin.Version });
                    }
                }
                else if (NetSend.IsHost)
                {
                    // For a remote character the host marks the newcomer not ready and adopts
                    // rejoiners first, so their cards sit under the new actor. Only then are the
                    // current state and mirror sent, to that actor alone.
                    PickSession.HostNoteReady(actor, false);
                    HostAdoptRejoiners();
                    if (Effects.HasAnyState)
                        NetSend.RaiseTo(Effects.BuildStateSync(PickSession.SessionId), actor);
                    if (PickSession.HasMirror)
                        NetSend.RaiseTo(PickSession.BuildMirror(), actor);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("OnCharacterRegistered: " + ex);
            }
        }

        /// <summary>Moves a departed player's cards to the same player rejoining under a new actor.</summary>
        internal static void HostAdoptRejoiners()
        {
            // Only the host acts, and only during a run.
            if (!NetSend.IsHost || !RunState.RunStarted) return;
            Photon.Realtime.Room room = PhotonNetwork.CurrentRoom;
            if (room == null) return;
            // The actor numbers in the room are gathered first, so DepartedTwins gets the full
            // present list for each player.
            List<int> present = new List<int>();
            foreach (Photon.Realtime.Player p in room.Players.Values)
                present.Add(p.ActorNumber);
            bool moved = false;
            foreach (Photon.Realtime.Player p in room.Players.Values)
            {
                foreach (int departed in PickSession.Directory.DepartedTwins(p.ActorNumber, p.UserId, present))
                {
                    List<byte> cards;
                    // A departed actor is moved only if it left something behind: cards, flags or
                    // penalties. Empty records are left as they are.
                    if ((Effects.CardsByActor.TryGetValue(departed, out cards) && cards.Count > 0)
                        || Effects.Flags(departed) != 0 || Effects.Penalties.Count(departed) != 0)
                    {
                        // Effects state, pick session, the Eternal Campfire arbiter and the spawn
                        // ledger all move from the departed actor to the new one, so each keeps
                        // the same owner.
                        Effects.TransferActorState(departed, p.ActorNumber);
                        PickSession.OnActorReplaced(departed, p.ActorNumber);
                        Ability_EternalCampfire.Arbiter.Transfer(departed, p.ActorNumber);
                        _spawns.Transfer(departed, p.ActorNumber);
                        moved = true;
                        Plugin.Log.LogInfo($"Rejoin: moved {Effects.CardsOf(p.ActorNumber).Count} card(s) back to {NetSend.NameOf(p.ActorNumber)} (actor {departed} -> {p.ActorNumber})");
                    }
                }
            }
            // One state sync goes to everyone after all moves, rather than one per player.
            if (moved)
                NetSend.Raise(Effects.BuildStateSync(PickSession.SessionId), Photon.Realtime.ReceiverGroup.All);
        }

        /// <summary>
        /// Runs on every peer, not just the host, so each pick session follows actors that changed
        /// number.
        /// </summary>
        private static void RecordRoster()
        {
            Photon.Realtime.Room room = PhotonNetwork.CurrentRoom;
            if (room == null) return;
            List<int> present = new List<int>();
            foreach (Photon.Realtime.Player p in room.Players.Values)
                present.Add(p.ActorNumber);
            foreach (Photon.Realtime.Player p in room.Players.Values)
            {
                // A departed twin's session entries are remapped before the current actor is
                // recorded.
                foreach (int departed in PickSession.Directory.DepartedTwins(p.ActorNumber, p.UserId, present))
                    PickSession.OnActorReplaced(departed, p.ActorNumber);
                PickSession.Directory.Record(p.ActorNumber, p.UserId);
            }
        }

        /// <summary>
        /// Called for every scene load, additive loads included.
        /// </summary>
        public static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Stamina bar captures are cleared on every scene load; Capture records a new one for
            // the next bar it styles.
            ResetBarCaptures();
            bool onIsland = RunState.IsGameplayScene(scene.name);
            RunState.OnIsland = onIsland;
            // Leaving the gameplay scenes ends the run state and closes the mod screens; a
            // gameplay scene keeps both.
            if (!onIsland)
            {
                RunState.Reset();
                Hud.CloseAll();
            }
            // The Photon subscription is retried a frame later; SubscribePhoton does nothing if an
            // earlier call succeeded.
            Plugin.Run(ResubscribeNextFrame());
        }

        /// <summary>
        /// Actors already warned about unreadable data; each gets one toast until they leave the
        /// room.
        /// </summary>
        private static readonly HashSet<int> _unreadableFrom = new HashSet<int>();

        public static void OnPhotonEvent(EventData e)
        {
            try
            {
                // A leave updates the pick session on every peer, but only the host has the
                // arbiter forget that actor. The warning set forgets them too, so a rejoin can
                // warn again.
                if (e.Code == Photon.Realtime.EventCode.Leave)
                {
                    PickSession.OnPlayerLeft(e.Sender);
                    if (NetSend.IsHost)
                        Ability_EternalCampfire.Arbiter.ForgetVictim(e.Sender);
                    _unreadableFrom.Remove(e.Sender);
                    return;
                }
                // Codes 90 through 119 are this mod's events and everything else is ignored; a
                // payload that is not a byte array is ignored as well.
                if (e.Code < 90 || e.Code > 119) return;
                byte[] data = e.CustomData as byte[];
                if (data == null) return;
                try
                {
                    NetDispatcher.Dispatch(e.Code, data, e.Sender);
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is FormatException)
                {
                    // Only read errors come here. Any other exception from a handler falls to the
                    // outer catch and is logged as an error, without a toast.
                    Plugin.Log.LogWarning($"Net event {e.Code} from actor {e.Sender} could not be read: {ex.Message}");
                    if (_unreadableFrom.Add(e.Sender))
                        Hud.Toast(string.Format(Ui_Toast.UnreadableTemplate, NetSend.NameOf(e.Sender)), true);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"Net event {e.Code}: {ex}");
            }
        }

        /// <summary>
        /// Per-frame driver. The context resets and benefit strength run every frame. The rest
        /// needs the island scene, a local character and a started run, and the roster and arrival
        /// pass runs at most every 0.25 s.
        /// </summary>
        public static void Tick()
        {
            // The thread-static call contexts are zeroed each frame, so a counter left raised by a
            // call that never reached its postfix lasts at most one frame.
            _fallDepth = 0;
            _climbDepth = 0;
            _climbCtx = null;
            _itemActionDepth = 0;
            _itemScaled = false;
            // Set before the island check, so off the island the strength is 1; on the island it
            // follows the current ascent.
            CardSettings.Current.BenefitStrength = RunState.OnIsland ? CardSettings.Current.StrengthFor(Ascents.currentAscent) : 1f;
            if (!RunState.OnIsland) return;
            Character local = Character.localCharacter;
            if (local == null) return;
            Hud.Ensure();
            if (!RunState.RunStarted) return;
            // Runs once, when this client turns from client to host mid-run.
            if (!_wasHost && NetSend.IsHost)
            {
                _wasHost = true;
                PickSession.HostPromotedSweep();
            }
            // Segment changes reach the local cards before Effects.Recompute, and the injury cap
            // floor is sampled right after the recompute, ahead of the card tick.
            RestoreKey(local);
            PollBiome(local);
            Effects.Recompute(local);
            SampleInjuryCapFloor(local);
            LocalCards.Tick(local, Time.deltaTime);
            FlushItemUses(local);
            AbilityKeys(local);
            PickSession.HostTick();
            DeckScreen.Tick(local);
            BugReportScreen.Tick();
            TickEndGameHold();
            // The ability bar and banner refresh at most five times a second, on unscaled time.
            if (Time.unscaledTime >= _nextAbilityBar)
            {
                _nextAbilityBar = Time.unscaledTime + UiTiming.HudRefreshSeconds;
                Hud.RefreshAbilityBar(local);
                PickSession.UpdateBanner();
            }
            if (Time.unscaledTime < _nextArrivalCheck) return;
            _nextArrivalCheck = Time.unscaledTime + 0.25f;
            // The roster is recorded before rejoiners are adopted, so adoption works on the latest
            // actor-to-user records.
            RecordRoster();
            if (NetSend.IsHost)
                HostAdoptRejoiners();
            CheckArrivals(local);
        }

        /// <summary>
        /// Last segment reported to the local cards; int.MinValue until the first poll after a
        /// reset.
        /// </summary>
        private static int _lastSegmentNumber = int.MinValue;

        /// <summary>
        /// Polled every frame; the change result is not needed here.
        /// </summary>
        private static void PollBiome(Character local)
        {
            PollBiomeNow(local);
        }

        /// <summary>Reports a segment change to the local cards; true when one was seen.</summary>
        private static bool PollBiomeNow(Character local)
        {
            if (local == null) return false;
            int segment;
            try
            {
                // A failure reading the map handler counts as no change.
                segment = (int)MapHandler.CurrentSegmentNumber;
            }
            catch
            {
                return false;
            }
            // Each new segment number reaches the local cards once.
            if (segment == _lastSegmentNumber) return false;
            _lastSegmentNumber = segment;
            LocalCards.OnSegmentNumber(local, segment);
            return true;
        }

        /// <summary>
        /// Reads the ability, deck screen and bug report keys. Nothing happens while a game window
        /// or the wheel holds input. A downed or dead player still gets the deck and bug report
        /// toggles but no ability activations.
        /// </summary>
        private static void AbilityKeys(Character local)
        {
            bool blocked = false;
            try
            {
                blocked = GUIManager.instance != null && (GUIManager.instance.windowBlockingInput || GUIManager.instance.wheelActive);
            }
            catch { }
            if (blocked) return;
            if (!local.data.dead && !local.data.passedOut && !local.data.fullyPassedOut)
            {
                // Each action is handled once per frame, even if several manual abilities map to
                // it.
                HashSet<Controls.Act> seen = new HashSet<Controls.Act>();
                foreach (Ability ability in LocalCards.Manual)
                {
                    Controls.Act? act = Controls.ActOf(ability.Card.Ability);
                    // Abilities with no action, an action already handled this frame, or no press
                    // this frame are skipped.
                    if (!act.HasValue || !seen.Add(act.Value) || !Controls.WasPressed(act.Value)) continue;
                    // Gathers every manual ability whose action shares the pressed button. If more
                    // than one does, nothing activates and the whole loop stops for this frame, so
                    // one press never fires two abilities.
                    List<Ability> sharing = new List<Ability>();
                    foreach (Ability other in LocalCards.Manual)
                    {
                        Controls.Act? otherAct = Controls.ActOf(other.Card.Ability);
                        if (otherAct.HasValue && Controls.SharesButton(act.Value, otherAct.Value))
                            sharing.Add(other);
                    }
                    if (sharing.Count > 1)
                    {
                        Hud.Toast(Ui_Toast.SharedKeyText, true);
                        break;
                    }
                    // An exception from one ability is logged, and later abilities still get their
                    // turn.
                    try
                    {
                        ability.Activate(local);
                    }
                    catch (Exception ex)
                    {
                        Plugin.Log.LogError($"{ability.Card.Name} Activate: {ex}");
                    }
                }
            }
            if (Controls.WasPressed(Controls.Act.BuildScreen))
                DeckScreen.Toggle(local);
            if (Controls.WasPressed(Controls.Act.BugReport))
                BugReportScreen.Toggle();
        }

        /// <summary>The pause key closes an open mod screen before it opens the pause menu.</summary>
        public static bool OnUpdatePausedPrefix(GUIManager __instance)
        {
            // Passes through unless pause was pressed. The press is consumed by the first open
            // screen in the order deck screen, item chooser, bug report, and returning false skips
            // the game's pause handling for that frame.
            Character local = Character.localCharacter;
            if (local == null || local.input == null || !local.input.pauseWasPressed) return true;
            if (DeckScreen.Instance != null && DeckScreen.Instance.isOpen)
            {
                local.input.pauseWasPressed = false;
                DeckScreen.Instance.BackFromInput();
                return false;
            }
            if (ItemChooser.IsOpen)
            {
                local.input.pauseWasPressed = false;
                ItemChooser.Instance.HideNow();
                return false;
            }
            if (BugReportScreen.Instance != null && BugReportScreen.Instance.isOpen)
            {
                local.input.pauseWasPressed = false;
                BugReportScreen.Instance.CloseFromInput();
                return false;
            }
            return true;
        }

        private static void CheckArrivals(Character local)
        {
            // The opening arrival is sent once per run, after the player has stayed settled for
            // two seconds in a row.
            if (!RunState.SentOpeningArrival)
            {
                // Settled means past the beach pass-out, not warping, grounded and not passed out.
                bool settled = local.data.passedOutOnTheBeach <= 0f && !local.warping && local.data.isGrounded && !local.data.passedOut;
                if (settled)
                {
                    // Any unsettled check resets the timer. Checks come every 0.25 s, so with
                    // GroundedSince at 10.0 the arrival goes out on the first check at or after
                    // 12.0.
                    if (RunState.GroundedSince < 0f)
                        RunState.GroundedSince = Time.unscaledTime;
                    if (Time.unscaledTime - RunState.GroundedSince >= UiTiming.OpeningPickDelaySeconds)
                    {
                        RunState.SentOpeningArrival = true;
                        // Segment 255 marks the opening arrival; FireKey never returns 255, so it
                        // cannot clash with a fire.
                        NetSend.Raise(new Arrival { segment = 255, time = PhotonNetwork.Time }, Photon.Realtime.ReceiverGroup.Others);
                        PickSession.RecordArrival(NetSend.LocalActor, 255, PhotonNetwork.Time);
                    }
                }
                else
                {
                    RunState.GroundedSince = -1f;
                }
            }
            Campfire fire = null;
            try
            {
                fire = MapHandler.CurrentCampfire;
            }
            catch { }
            // Only an unlit current fire counts, and each fire only once per run state.
            if (fire != null && !fire.Lit && !RunState.ArrivedFires.Contains(fire))
            {
                // A non-positive morale radius falls back to 15 m.
                float radius = fire.moraleBoostRadius > 0f ? fire.moraleBoostRadius : 15f;
                if (Vector3.Distance(local.Center, fire.transform.position) <= radius)
                {
                    byte key = FireKey(fire);
                    RunState.ArrivedFires.Add(fire);
                    // Raise reaches only the other players, so the arrival is also recorded
                    // locally with the same key and network time.
                    NetSend.Raise(new Arrival { segment = key, time = PhotonNetwork.Time }, Photon.Realtime.ReceiverGroup.Others);
                    PickSession.RecordArrival(NetSend.LocalActor, key, PhotonNetwork.Time);
                }
            }
        }

        /// <summary>
        /// Host-only restore hotkey. A missing keyboard or config entry, or the None key, turns it
        /// off, and a game window or the wheel blocks it.
        /// </summary>
        private static void RestoreKey(Character local)
        {
            ConfigEntry<Key> entry = Plugin.RestoreRunKey;
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null || entry == null || entry.Value == Key.None) return;
            bool blocked = false;
            try
            {
                blocked = GUIManager.instance != null && (GUIManager.instance.windowBlockingInput || GUIManager.instance.wheelActive);
            }
            catch { }
            if (blocked) return;
            UnityEngine.InputSystem.Controls.KeyControl key = null;
            try
            {
                // If reading the key from the keyboard throws, it is treated as no key.
                key = keyboard[entry.Value];
            }
            catch { }
            if (key == null || !key.wasPressedThisFrame) return;
            // Clients are told that only the host can restore.
            if (!NetSend.IsHost)
            {
                Hud.Toast("Card restore: only the host can restore the run", false);
                return;
            }
            RunMemoryFile.RestoreAll();
        }

        /// <summary>
        /// Host-side map from exchange key to lit campfire; HostSpawnItem looks the requested fire
        /// up here.
        /// </summary>
        private static readonly Dictionary<byte, Campfire> _litFires = new Dictionary<byte, Campfire>();
        /// <summary>
        /// Ledger of item claims, checked through TryClaim before any spawn.
        /// </summary>
        private static readonly SpawnLedger _spawns = new SpawnLedger();
        /// <summary>
        /// Largest horizontal distance from the fire centre accepted for a spawn spot.
        /// </summary>
        private const float MaxSpawnDistance = 7f;

        private static void ResetCampfireSpawns()
        {
            _litFires.Clear();
            _spawns.Reset();
        }

        /// <summary>
        /// Registers a lit fire under its key. When a chain key replaced the segment-derived raw
        /// key, the fire is registered under the raw key as well, so a request with either key
        /// finds it.
        /// </summary>
        private static void HostCampfireLit(Campfire fire, byte raw)
        {
            byte key = FireKey(fire);
            _litFires[key] = fire;
            _spawns.FireLit(key);
            // With no chain key the two keys are equal and one entry is made. Otherwise the raw
            // key's ledger entry is forgotten before it is marked lit again.
            if (raw != key)
            {
                _litFires[raw] = fire;
                _spawns.ForgetFire(raw);
                _spawns.FireLit(raw);
            }
        }

        /// <summary>
        /// Host-side check of a request to spawn a card's item. The first of the sender's cards
        /// that matches decides. CampfireSpawn allows it with a care package; BoneBook and
        /// MythicChoice allow it only while their reward bit is clear.
        /// </summary>
        public static void HostSpawnItem(SpawnItem m, int sender)
        {
            // Only the master client, or an offline game, spawns items.
            if (!PhotonNetwork.IsMasterClient && !PhotonNetwork.OfflineMode) return;
            bool allowed = false;
            bool carePackage = false;
            byte flag = 0;
            // The loop stops at the first matching card; a card matching none of the three cases
            // lets the scan go on.
            foreach (byte id in Effects.CardsOf(sender))
            {
                CardDef card = CardSettings.Current.Card(id);
                if (card == null) continue;
                // The card's item index, rounded from its float parameter, or -1 when the card has
                // none.
                int cardItem = Mathf.RoundToInt(CardSettings.Current.Param(card, "item", -1f));
                if (card.Ability == "CampfireSpawn" && cardItem == m.item)
                {
                    allowed = true;
                    carePackage = true;
                    break;
                }
                if (card.Ability == "BoneBook" && cardItem == m.item)
                {
                    // Bit 8 in the sender's flags records the BoneBook reward; it is set below
                    // only after a spawn succeeds.
                    flag = Effects.FlagBoneBook;
                    allowed = (Effects.Flags(sender) & flag) == 0;
                    break;
                }
                // The index is bounds-checked before SpawnItems is read, and the item's name must
                // be in the mythic list.
                if (card.Ability == "MythicChoice" && m.item < CardTable.SpawnItems.Length
                    && Array.IndexOf(CardTable.MythicItems, CardTable.SpawnItems[m.item]) >= 0)
                {
                    flag = Effects.FlagMythicServed;
                    allowed = (Effects.Flags(sender) & flag) == 0;
                    break;
                }
            }
            // An out-of-range item index is refused, whatever the cards say.
            if (m.item >= CardTable.SpawnItems.Length)
                allowed = false;
            // The ledger gets the allowed verdict as well, so every claim, refused or not, is
            // judged in one place.
            SpawnVerdict verdict = _spawns.TryClaim(sender, m.item, m.segment, allowed);
            if (verdict != SpawnVerdict.Ok)
            {
                Plugin.Log.LogWarning($"Refused item {m.item} for actor {sender} at fire {m.segment}: {verdict}");
                return;
            }
            Campfire fire;
            // The fire must still be registered and alive.
            if (!_litFires.TryGetValue(m.segment, out fire) || fire == null)
            {
                Plugin.Log.LogWarning($"Item {m.item}: fire {m.segment} is gone");
                return;
            }
            // The salt is sender * 3 + item: sender 2 asking for item 5 gives 11, and the care
            // package extras use 112 and 213, so the three spawns pass different salts to the spot
            // search.
            Item spawned = SpawnByFire(fire, CardTable.SpawnItems[m.item], sender * 3 + m.item);
            // Reward bits are set and broadcast only when an item really spawned, so a failed
            // spawn leaves the reward open.
            if (spawned != null && flag != 0)
            {
                Effects.SetFlag(sender, flag, true);
                NetSend.Raise(new CardRewardUsed { actor = sender, flag = flag }, Photon.Realtime.ReceiverGroup.All);
            }
            // A care package adds two rolled items next to the fire; each is skipped if no name
            // comes back.
            if (spawned != null && carePackage)
            {
                string first = CarePackageRolls.RandomItemName(true);
                if (first != null)
                    SpawnByFire(fire, first, sender * 3 + m.item + 101);
                string second = CarePackageRolls.RandomItemName(false);
                if (second != null)
                    SpawnByFire(fire, second, sender * 3 + m.item + 202);
            }
        }

        /// <summary>
        /// Returns null when the prefab name is unknown or no spot near the fire is accepted.
        /// </summary>
        private static Item SpawnByFire(Campfire fire, string name, int salt)
        {
            Item prefab;
            if (!ItemDatabase.TryGetItem(name, out prefab))
            {
                Plugin.Log.LogWarning("Unknown item prefab " + name);
                return null;
            }
            Vector3 spot;
            if (!SpawnSpot(fire, salt, out spot))
            {
                Plugin.Log.LogWarning("Item " + name + ": no room next to the fire");
                return null;
            }
            // Placed 0.25 m above the spot, then made kinematic at the same pose over the network.
            GameObject go = PhotonNetwork.InstantiateItemRoom(name, spot + Vector3.up * 0.25f, Quaternion.identity, true);
            Item item = go != null ? go.GetComponent<Item>() : null;
            if (item != null)
                item.SetKinematicNetworked(true, spot + Vector3.up * 0.25f, Quaternion.identity);
            Plugin.Verbose($"Spawned {name} at {spot}");
            return item;
        }

        /// <summary>
        /// Accepts a spot at most MaxSpawnDistance away horizontally and 4 m away vertically from
        /// the fire.
        /// </summary>
        private static bool SpawnSpot(Campfire fire, int salt, out Vector3 pos)
        {
            Vector3 firePos = fire.transform.position;
            Vector3 ignored;
            // The fire's own spot search comes first. The fallback is the general search 2.5 to 6
            // m out, lowered by 1 m.
            if (!SafeSpot.NearCampfire(fire, salt, out pos, out ignored))
            {
                if (!SafeSpot.Near(firePos, 2.5f, 6f, out pos)) return false;
                pos -= Vector3.up;
            }
            Vector2 flat = new Vector2(pos.x - firePos.x, pos.z - firePos.z);
            // A spot 6 m out and 3 m up passes; one 8 m out fails even when level.
            return flat.magnitude <= MaxSpawnDistance && Mathf.Abs(pos.y - firePos.y) <= 4f;
        }

        /// <summary>
        /// Cleared by the lighting prefix and set when the postfix body starts, so the finalizer
        /// can tell whether the postfix ran.
        /// </summary>
        private static bool _campfireLitHandled;

        /// <summary>
        /// Stores the fire's state from before lighting in __state. An already-lit fire, or any
        /// fire outside a run, needs nothing more.
        /// </summary>
        public static void OnCampfireLitPrefix(Campfire __instance, bool updateSegment, out Campfire.FireState __state)
        {
            _campfireLitHandled = false;
            __state = __instance.state;
            if (__state == Campfire.FireState.Lit || !RunState.RunStarted) return;
            // Under TFA, eligibility is captured before any key is known. A segment-advancing
            // light also snapshots it under the fire's current key.
            if (TfaPresent) PickSession.CapturePreLitEligibility();
            if (updateSegment)
                PickSession.SnapshotCampfireEligibility(FireKey(__instance));
        }

        /// <summary>
        /// Handles a fresh lighting. It decides whether the fire opens a new chained biome and
        /// picks and records the exchange key. It then registers the fire on the host, tells the
        /// local cards and requests a card session.
        /// </summary>
        public static void OnCampfireLit(Campfire __instance, bool updateSegment, float burningFor, Campfire.FireState __state)
        {
            _campfireLitHandled = true;
            if (__state == Campfire.FireState.Lit || !RunState.RunStarted) return;
            Character local = Character.localCharacter;
            byte key = FireKey(__instance);
            // wireKey keeps the segment-derived key; key may be replaced by a chain key below.
            byte wireKey = key;
            bool newBiome = false;
            // A lighting without a segment advance counts only under TFA. Its burn time must be
            // near zero and more than 20 s must have passed since run start; anything else is
            // treated as a sync relight and deals nothing.
            if (!updateSegment)
            {
                if (!TfaPresent) return;
                bool chainApproved = burningFor <= 0.01f
                    && (PhotonNetwork.Time - PickSession.RunStartTime) > 20.0;
                Plugin.Log.LogInfo($"Campfire lit without a segment advance (burningFor {burningFor:0.##}): " + (chainApproved ? "chained-run biome fire" : "sync relight, ignored"));
                if (!chainApproved) return;
                newBiome = true;
            }
            else if (TfaPresent && PickSession.SegmentUsed(key))
            {
                // Under TFA, a segment-advancing fire whose key was already used also opens a new
                // biome.
                newBiome = true;
            }
            bool dealCards = true;
            if (newBiome)
            {
                // If the poll saw no segment change, the local cards get a chain boundary instead,
                // so either way they learn of the new biome.
                if (!PollBiomeNow(local) && local != null) LocalCards.OnChainBoundary(local);
                if (NetSend.IsHost)
                {
                    // Only the host picks a chain key; on a client the key stays segment-derived
                    // and is not recorded.
                    int chained = TakeFreeChainKey();
                    if (chained < 0)
                    {
                        // With every reserved key in use this fire deals no cards, but the rest of
                        // the lighting still runs.
                        dealCards = false;
                        Plugin.Log.LogWarning("Chain keys exhausted; this fire deals no cards");
                    }
                    else
                    {
                        // Pre-lit eligibility moves to the new key, and the fire remembers the key
                        // for later FireKey calls.
                        key = (byte)chained;
                        PickSession.AdoptPreLitEligibility(key);
                        _fireKeys[__instance] = key;
                    }
                }
            }
            else
            {
                _fireKeys[__instance] = key;
            }
            Plugin.Log.LogInfo($"Campfire lit -> {__instance.advanceToSegment} (key {key})");

            // The host registers the fire under both keys for item spawns.
            if (NetSend.IsHost)
                HostCampfireLit(__instance, wireKey);
            if (local != null)
                LocalCards.OnCampfireLit(local, __instance);

            // Without TFA every peer requests the session; under TFA only the host does.
            if (dealCards && (!TfaPresent || NetSend.IsHost))
                PickSession.RequestSession(1, key);
        }

        /// <summary>
        /// Runs whether or not the game's lighting threw. If it threw before the postfix but the
        /// fire is lit anyway, the postfix body runs here so cards are still dealt.
        /// </summary>
        public static Exception OnCampfireLitFinalizer(Exception __exception, Campfire __instance, bool updateSegment, float burningFor, Campfire.FireState __state)
        {
            // No exception, or the postfix already ran: nothing to recover.
            if (__exception == null || _campfireLitHandled) return __exception;
            try
            {
                if (__instance != null && __instance.state == Campfire.FireState.Lit)
                {
                    Plugin.Log.LogWarning($"The game's own campfire lighting failed after the fire lit ({__exception.GetType().Name}: {__exception.Message}); dealing cards anyway");
                    OnCampfireLit(__instance, updateSegment, burningFor, __state);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("OnCampfireLitFinalizer: " + ex);
            }
            // The exception is returned unchanged, so it still propagates after the recovery.
            return __exception;
        }

        // Item uses accumulate into one batch per item and frame, read back
        // on the next tick.
        private sealed class ItemUse
        {
            public Item Item;
            public int Frame;
            /// <summary>
            /// Set when a hunger-restoring action ran on this item this frame.
            /// </summary>
            public bool Food;
            /// <summary>
            /// Cooked state read at the time of eating.
            /// </summary>
            public bool Cooked;
            /// <summary>
            /// Set when a medical item changed statuses; it triggers the curative event.
            /// </summary>
            public bool Curative;
            /// <summary>
            /// Sum of hunger restored by this use, after nutrition scaling.
            /// </summary>
            public float Hunger;
            /// <summary>
            /// Injury sampled when the first hook of this use created the batch.
            /// </summary>
            public float InjuryBefore;
            /// <summary>
            /// Statuses this use cured.
            /// </summary>
            public readonly HashSet<CharacterAfflictions.STATUSTYPE> Cured = new HashSet<CharacterAfflictions.STATUSTYPE>();
        }
        /// <summary>
        /// Open batches; FlushItemUses removes each one once its frame has passed.
        /// </summary>
        private static readonly List<ItemUse> _batches = new List<ItemUse>();

        /// <summary>
        /// Returns the batch for this item and frame, creating it on the first hook of a use.
        /// Different items in one frame get separate batches.
        /// </summary>
        private static ItemUse Batch(Item item, Character user)
        {
            foreach (ItemUse use in _batches)
            {
                if (use.Item == item && use.Frame == Time.frameCount)
                    return use;
            }
            ItemUse batch = new ItemUse
            {
                Item = item,
                Frame = Time.frameCount,
                InjuryBefore = user.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury),
            };
            _batches.Add(batch);
            return batch;
        }

        /// <summary>
        /// Emits the food and curative events of finished batches. Batches from the current frame
        /// stay, because more hooks of the same use can still add to them.
        /// </summary>
        private static void FlushItemUses(Character local)
        {
            // Walks backwards so that RemoveAt does not skip entries.
            for (int i = _batches.Count - 1; i >= 0; i--)
            {
                ItemUse use = _batches[i];
                if (use.Frame >= Time.frameCount) continue;
                _batches.RemoveAt(i);
                if (use.Food)
                    Plugin.Verbose($"Ate {(use.Item != null ? use.Item.GetItemName(null) : "?")}: cooked={use.Cooked}, Hunger removed {use.Hunger * 100f:0.#}");
                if (use.Food)
                    LocalCards.OnFood(local, new FoodEvent { Item = use.Item, Cooked = use.Cooked, HungerRemoved = use.Hunger, InjuryBefore = use.InjuryBefore });
                // One batch can be both food and curative; the food event goes first.
                if (use.Curative)
                    LocalCards.OnCurative(local, new CurativeEvent { Item = use.Item, Cured = use.Cured });
            }
        }

        /// <summary>
        /// Cooked when the item's CookedAmount data entry is above zero; without that entry the
        /// local cooking counter decides. Any exception counts as not cooked.
        /// </summary>
        public static bool IsCooked(Item item)
        {
            if (item == null) return false;
            try
            {
                IntItemData cooked;
                if (item.data != null && item.data.TryGetDataEntry<IntItemData>(DataEntryKey.CookedAmount, out cooked))
                    return cooked.Value > 0;
                return item.cooking != null && item.cooking.timesCookedLocal > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Food is any item carrying a hunger-restoring action.
        /// </summary>
        public static bool IsFood(Item item)
        {
            return item != null && item.GetComponent<Action_RestoreHunger>() != null;
        }

        /// <summary>Vanilla medical items.</summary>
        public static bool IsCurativeItem(Item item)
        {
            if (item == null) return false;
            // The id set is built lazily from the names list.
            if (_medicalIds == null || _medicalIds.Count == 0)
            {
                HashSet<ushort> ids = new HashSet<ushort>();
                foreach (string name in MedicalItemNames)
                {
                    Item candidate;
                    if (ItemDatabase.TryGetItem(name, out candidate) && candidate != null)
                        ids.Add(candidate.itemID);
                }
                // Retry later while the item database is still empty.
                if (ids.Count == 0) return false;
                // Cached only once at least one name resolved; from then on the set stays fixed.
                _medicalIds = ids;
            }
            return _medicalIds.Contains(item.itemID);
        }

        private static HashSet<ushort> _medicalIds;
        /// <summary>
        /// Names looked up in the item database; names that do not resolve are left out.
        /// </summary>
        private static readonly string[] MedicalItemNames =
        {
            "Bandages", "FirstAidKit", "Antidote", "Cure-All", "MedicinalRoot",
            "Mandrake_Hidden", "AloeVera", "Heat Pack", "Amulet_Healing",
            "HealingDart Variant",
        };

        /// <summary>
        /// Depth of item actions (hunger restore, status change) in progress. While it is above
        /// zero, the subtract-status prefix skips its own cold and injury scaling, since those
        /// actions scale their amounts themselves.
        /// </summary>
        [ThreadStatic]
        internal static int _itemActionDepth;

        /// <summary>
        /// Set while an item action has already scaled its amount; it makes the subtract-status
        /// prefix route through the carry.
        /// </summary>
        [ThreadStatic]
        internal static bool _itemScaled;

        /// <summary>
        /// Character whose climbing call is on the stack; the stamina prefix counts usage as
        /// climbing only for this character.
        /// </summary>
        [ThreadStatic]
        private static Character _climbCtx;

        /// <summary>
        /// Nesting depth of climb contexts; the context clears when it returns to zero.
        /// </summary>
        [ThreadStatic]
        private static int _climbDepth;

        /// <summary>
        /// Fall damage can nest, so this is a counter over the whole call
        /// rather than a flag.
        /// </summary>
        [ThreadStatic]
        private static int _fallDepth;

        /// <summary>
        /// Slide value at the start of a climbing slide update, read by OnRequestedPositionPrefix.
        /// </summary>
        [ThreadStatic]
        private static float _slideBefore;

        /// <summary>
        /// True between the slide prefix and the next position request or slide postfix.
        /// </summary>
        [ThreadStatic]
        private static bool _slideTracked;

        /// <summary>
        /// Emitter of the heat currently applied; an emitter other than the character lets the cold
        /// subtraction use the huddle strength.
        /// </summary>
        [ThreadStatic]
        private static Character _heatEmitter;

        /// <summary>
        /// Character in a stamina regen call; only stamina added to that character is scaled as
        /// regen.
        /// </summary>
        [ThreadStatic]
        private static Character _regenChar;

        /// <summary>
        /// Helper whose extended pull last passed the direction check, and the time until which it
        /// keeps pulling without a recheck.
        /// </summary>
        private static Character _pullLatchHelper;
        private static float _pullLatchExpire;
        /// <summary>
        /// Fractional petrify held back between additions.
        /// </summary>
        private static float _petrifyCarry;
        /// <summary>
        /// Injury at the start of this frame's Tick; the local injury cap never falls below it.
        /// </summary>
        private static float _injuryCommitted;

        /// <summary>
        /// Field accessors and method delegates for private game members, resolved once when the
        /// class initializes.
        /// </summary>
        private static readonly AccessTools.FieldRef<ItemActionBase, Item> ActionItem =
            AccessTools.FieldRefAccess<ItemActionBase, Item>("item");
        private static readonly AccessTools.FieldRef<CharacterClimbing, Character> ClimbingCharacter =
            AccessTools.FieldRefAccess<CharacterClimbing, Character>("character");
        private static readonly AccessTools.FieldRef<CharacterRopeHandling, Character> RopeCharacter =
            AccessTools.FieldRefAccess<CharacterRopeHandling, Character>("character");
        private static readonly AccessTools.FieldRef<CharacterVineClimbing, Character> VineCharacter =
            AccessTools.FieldRefAccess<CharacterVineClimbing, Character>("character");
        private static readonly AccessTools.FieldRef<CharacterGrabbing, Character> GrabbingCharacter =
            AccessTools.FieldRefAccess<CharacterGrabbing, Character>("character");
        private static readonly AccessTools.FieldRef<CharacterMovement, Character> MovementCharacter =
            AccessTools.FieldRefAccess<CharacterMovement, Character>("character");
        private static readonly Action<Character, Vector3, float> DragTowards =
            AccessTools.MethodDelegate<Action<Character, Vector3, float>>(AccessTools.Method(typeof(Character), "DragTowards"));
        private static readonly Action<Character> LimitFalling =
            AccessTools.MethodDelegate<Action<Character>>(AccessTools.Method(typeof(Character), "LimitFalling"));
        private static readonly Action<Character> UnStick =
            AccessTools.MethodDelegate<Action<Character>>(AccessTools.Method(typeof(Character), "UnStick"));
        private static readonly AccessTools.FieldRef<CharacterHeatEmission, Character> HeatEmissionCharacter =
            AccessTools.FieldRefAccess<CharacterHeatEmission, Character>("character");
        private static readonly AccessTools.FieldRef<CharacterHeatEmission, float> HeatEmissionCounter =
            AccessTools.FieldRefAccess<CharacterHeatEmission, float>("counter");
        private static readonly AccessTools.FieldRef<CharacterAfflictions, float[]> IncrementalStatuses =
            AccessTools.FieldRefAccess<CharacterAfflictions, float[]>("currentIncrementalStatuses");
        private static readonly AccessTools.FieldRef<CharacterAfflictions, float[]> DecrementalStatuses =
            AccessTools.FieldRefAccess<CharacterAfflictions, float[]>("currentDecrementalStatuses");
        /// <summary>
        /// Number of status types; both carries hold one slot per type, indexed by the enum's
        /// integer value.
        /// </summary>
        private static readonly int StatusCount = Enum.GetValues(typeof(CharacterAfflictions.STATUSTYPE)).Length;
        private static readonly StatusCarry AddCarry = new StatusCarry(StatusCount);
        private static readonly StatusCarry SubCarry = new StatusCarry(StatusCount);
        /// <summary>
        /// Injury owed to each SharedBurden owner actor that has not yet reached the send
        /// threshold.
        /// </summary>
        private static readonly Dictionary<int, float> _shareOwed = new Dictionary<int, float>();
        private static readonly Action<Character, Vector3, Vector3, float> AddForceAt =
            AccessTools.MethodDelegate<Action<Character, Vector3, Vector3, float>>(AccessTools.Method(typeof(Character), "AddForceAtPosition"));
        private static readonly AccessTools.FieldRef<StatusFieldBase, float> FieldLastEntered =
            AccessTools.FieldRefAccess<StatusFieldBase, float>("lastEnteredTime");
        private static readonly AccessTools.FieldRef<StatusFieldBase, bool> FieldInflicting =
            AccessTools.FieldRefAccess<StatusFieldBase, bool>("inflicting");
        private static readonly AccessTools.FieldRef<StatusFieldBase, bool> FieldInField =
            AccessTools.FieldRefAccess<StatusFieldBase, bool>("characterInField");
        /// <summary>
        /// Thorn step ledger shared by the weight prefix and postfix.
        /// </summary>
        private static readonly ThornsLedger _thorns = new ThornsLedger();

        /// <summary>
        /// Injury waiting in the add carry, not yet applied.
        /// </summary>
        public static float PendingInjuryCarry
        {
            get { return AddCarry.Of((int)CharacterAfflictions.STATUSTYPE.Injury); }
        }

        /// <summary>
        /// Clears both carries, the petrify carry, the injury floor and unsent shares.
        /// </summary>
        public static void ResetStatusCarries()
        {
            AddCarry.Reset();
            SubCarry.Reset();
            _petrifyCarry = 0f;
            _injuryCommitted = 0f;
            _shareOwed.Clear();
        }

        /// <summary>
        /// Hooks that change values act only for the local character during a run.
        /// </summary>
        private static bool Mine(Character c)
        {
            return c != null && c.IsLocal && RunState.RunStarted;
        }

        /// <summary>
        /// Counts nested fall-damage calls; the add-status prefix treats injury as fall damage
        /// while the count is above zero.
        /// </summary>
        public static void OnFallDamagePrefix(CharacterMovement __instance)
        {
            _fallDepth++;
        }

        public static void OnFallDamage(CharacterMovement __instance)
        {
            // Never drops below zero, even if a postfix runs without its prefix.
            if (_fallDepth > 0) _fallDepth--;
        }

        public static void OnClimbFallDamagePrefix(CharacterClimbing __instance)
        {
            _fallDepth++;
        }

        public static void OnClimbFallDamage(CharacterClimbing __instance)
        {
            if (_fallDepth > 0) _fallDepth--;
        }

        /// <summary>
        /// Rescales a positive status addition for the local player. The amount is multiplied by
        /// card effects, injury goes through shared burden, delay and the fatal-fall check, and
        /// changed amounts go through the add carry. Returning false with __result false skips the
        /// addition.
        /// </summary>
        public static bool OnAddStatusPrefix(CharacterAfflictions __instance, CharacterAfflictions.STATUSTYPE statusType, ref float amount,
            bool fromRPC, bool ignoreInvincibility, bool ignoreSkeleton, ref bool __result, out bool __state)
        {
            __state = false;
            // Zero and negative additions pass through untouched.
            if (amount <= 0f) return true;
            Character ch = __instance.character;
            if (!Mine(ch)) return true;
            // Petrify has its own path through OnAddPetrifyPrefix.
            if (statusType == CharacterAfflictions.STATUSTYPE.Petrified) return true;
            // In raw mode nothing is scaled, but the amount still goes through the carry.
            bool raw = CardStatus.Raw;
            float original = amount;
            if (!raw)
            {
                // An injury the game would reject itself is left to the game, with no scaling or
                // carry.
                if (statusType == CharacterAfflictions.STATUSTYPE.Injury
                    && NativeInjuryRules.Blocks(ch.isZombie, ch.statusesLocked, ch.isScoutmaster, AfflictionsInAirport(__instance), NativeInvincible(ch.data), ignoreInvincibility))
                    return true;
                bool fall = statusType == CharacterAfflictions.STATUSTYPE.Injury && _fallDepth > 0;
                // A 0.2 fall injury with a gain multiplier of 0.5 becomes 0.1 here, before the
                // fall-specific factors.
                amount *= Effects.StatusGainMultiplier(statusType, fall);
                // The gas immunity factor is computed from the amount before scaling.
                if (statusType == CharacterAfflictions.STATUSTYPE.Poison && amount > 0f)
                    amount *= Ability_GasImmunity.PoisonFactor(original);
                if (fall && amount > 0f)
                    amount *= Ability_BandageBrace.FallFactor(ch);
                // Dynamite injury has its own channel, used while a blast context is open.
                if (statusType == CharacterAfflictions.STATUSTYPE.Injury && _dynamiteBlast)
                    amount *= Effects.Local[Channel.dynamiteInjury];
                if (statusType == CharacterAfflictions.STATUSTYPE.Injury && amount > 0f)
                {
                    bool prevented;
                    amount = ResolveInjury(ch, amount, fall, ignoreInvincibility, ignoreSkeleton, out prevented);
                    // A prevented injury makes the game's AddStatus return false without running.
                    if (prevented)
                    {
                        __result = false;
                        return false;
                    }
                }
                // An amount the composites treat as cancelled is dropped the same way.
                if (StatComposites.CancelsStatus(amount))
                {
                    __result = false;
                    return false;
                }
            }
            int idx = (int)statusType;
            // The carry runs when raw, when the amount changed, or when it still holds something
            // from before. An untouched addition with an empty carry goes straight to the game.
            if (raw || Mathf.Abs(amount - original) > 1e-6f || AddCarry.Of(idx) > 0f)
                amount = CarryAdd(__instance, ch, statusType, amount, ignoreInvincibility, ignoreSkeleton);
            // An addition that came by RPC and was changed here is pushed back out in the postfix.
            __state = fromRPC && Mathf.Abs(amount - original) > 1e-5f;
            return true;
        }

        /// <summary>
        /// Routes a scaled addition through the carry so that fractions the
        /// game would drop are kept for the next one.
        /// </summary>
        private static float CarryAdd(CharacterAfflictions aff, Character ch, CharacterAfflictions.STATUSTYPE t,
            float amount, bool ignoreInvincibility, bool ignoreSkeleton)
        {
            // Only where the vanilla would have applied.
            if (!NativeAccepts(aff, ch, t, ignoreInvincibility))
                return amount;
            // The carry is in status units while vanilla stages these in
            // damage units.
            float nativeScale = 1f;
            // A skeleton injury at a difficulty multiplier of 1.5 gives nativeScale 8 * 1.5 = 12,
            // so 0.01 enters the carry as 0.12, and the result is divided by 12 again.
            if (ch.data.isSkeleton && t == CharacterAfflictions.STATUSTYPE.Injury && !ignoreSkeleton)
                nativeScale *= 8f;
            if (NativeDifficultyScaled(t))
                nativeScale *= Ascents.etcDamageMultiplier;
            // A zero or negative scale leaves the amount unchanged and avoids the division below.
            if (nativeScale <= 0f) return amount;
            float[] buf = IncrementalStatuses(aff);
            int idx = (int)t;
            // The game's incremental buffer must exist and hold this status.
            if (buf == null || idx >= buf.Length) return amount;
            bool shipped;
            float banked = AddCarry.Route(idx, buf[idx], amount * nativeScale, out shipped);
            // When Route reports shipped, the buffer slot for this status is zeroed.
            if (shipped) buf[idx] = 0f;
            // Back to status units for the game.
            return banked / nativeScale;
        }

        private static readonly AccessTools.FieldRef<CharacterAfflictions, bool> AfflictionsInAirport =
            AccessTools.FieldRefAccess<CharacterAfflictions, bool>("m_inAirport");

        private static readonly AccessTools.FieldRef<CharacterData, bool> NativeInvincible =
            AccessTools.FieldRefAccess<CharacterData, bool>("isInvincible");

        /// <summary>The accepts halves of the native routers.</summary>
        private static bool NativeAccepts(CharacterAfflictions aff, Character ch, CharacterAfflictions.STATUSTYPE t, bool ignoreInvincibility)
        {
            // Zombies take only Drowsy and Web.
            if (ch.isZombie && t != CharacterAfflictions.STATUSTYPE.Drowsy && t != CharacterAfflictions.STATUSTYPE.Web)
                return false;
            if (ch.statusesLocked || ch.isScoutmaster || AfflictionsInAirport(aff))
                return false;
            // Skeletons take only Injury, Curse, Sticky and Web.
            if (ch.data.isSkeleton && t != CharacterAfflictions.STATUSTYPE.Injury
                && t != CharacterAfflictions.STATUSTYPE.Curse && t != CharacterAfflictions.STATUSTYPE.Sticky
                && t != CharacterAfflictions.STATUSTYPE.Web)
                return false;
            // Invincibility blocks everything but Curse, unless the caller ignores invincibility.
            if (!ignoreInvincibility && NativeInvincible(ch.data) && t != CharacterAfflictions.STATUSTYPE.Curse)
                return false;
            if (t == CharacterAfflictions.STATUSTYPE.Hunger && !aff.canGetHungry)
                return false;
            return true;
        }

        /// <summary>The statuses vanilla scales by DifficultySO.etcDamageMultiplier.</summary>
        private static bool NativeDifficultyScaled(CharacterAfflictions.STATUSTYPE t)
        {
            return t == CharacterAfflictions.STATUSTYPE.Injury || t == CharacterAfflictions.STATUSTYPE.Curse
                || t == CharacterAfflictions.STATUSTYPE.Poison || t == CharacterAfflictions.STATUSTYPE.Spores
                || t == CharacterAfflictions.STATUSTYPE.Cold || t == CharacterAfflictions.STATUSTYPE.Hot
                || t == CharacterAfflictions.STATUSTYPE.Drowsy;
        }

        /// <summary>
        /// Pushes statuses after an RPC-originated addition whose amount the prefix changed.
        /// </summary>
        public static void OnAddStatus(CharacterAfflictions __instance, bool __state)
        {
            if (__state)
                __instance.PushStatuses(null);
        }

        /// <summary>
        /// Builds the inputs for InjuryResolution: the shared burden factor, and absorb and cap
        /// from the SharedBurden card. For falls it adds the fatal-check and deferral callbacks of
        /// the owned cards; shares go to OweShare.
        /// </summary>
        private static float ResolveInjury(Character ch, float amount, bool fall, bool ignoreInvincibility, bool ignoreSkeleton, out bool prevented)
        {
            int owner = Effects.SharedBurdenOwner;
            // The factor applies only when someone else owns SharedBurden; no owner, or the local
            // player as owner, gives 1.
            float shareFactor = owner != int.MinValue && owner != NetSend.LocalActor ? Effects.SharedBurdenFactor : 1f;
            CardDef burden = Array.Find(CardTable.Cards, c => c.Ability == "SharedBurden");
            // Defaults of 0.5 and 0.1 are used when the card table has no SharedBurden card.
            float absorb = burden != null ? CardSettings.Current.Param(burden, "absorb", 0.5f) : 0.5f;
            float cap = burden != null ? CardSettings.Current.Param(burden, "cap", 0.1f) : 0.1f;
            // With drawbacks off, nothing is absorbed.
            if (!CardSettings.Current.DrawbacksEnabled)
                absorb = 0f;
            // Both fall cards are looked up only for fall injury, so other injury never gets fatal
            // or defer callbacks.
            Ability_DelayedConsequences delayed = fall ? Ability_DelayedConsequences.Owned : null;
            Ability_PhoenixClause phoenix = fall ? Ability_PhoenixClause.Owned : null;
            Func<float, bool> fatal = null;
            // The fatal check previews the delayed split first, so the phoenix clause judges the
            // part applied now together with what comes later.
            if (phoenix != null)
            {
                fatal = injury =>
                {
                    float now = injury;
                    float later = 0f;
                    if (delayed != null)
                        delayed.Preview(injury, out now, out later);
                    return phoenix.TryPreventFatalFall(ch, now, later, ignoreSkeleton);
                };
            }
            Func<float, float> defer = delayed != null
                ? new Func<float, float>(injury => delayed.Defer(injury, ignoreInvincibility, ignoreSkeleton))
                : null;
            // Each share goes to OweShare for the owner captured above.
            return InjuryResolution.Resolve(amount, shareFactor, absorb, cap, fall, fatal, defer,
                share => OweShare(owner, share), out prevented);
        }

        /// <summary>
        /// Sums injury owed to a SharedBurden owner and sends it once it reaches 0.02499. Two
        /// shares of 0.01 leave 0.02 owed; a third makes 0.03, which is sent and resets the owed
        /// amount to zero.
        /// </summary>
        private static void OweShare(int owner, float share)
        {
            float owed;
            _shareOwed.TryGetValue(owner, out owed);
            owed += share;
            if (owed < 0.02499f)
            {
                _shareOwed[owner] = owed;
                return;
            }
            _shareOwed[owner] = 0f;
            NetSend.RaiseTo(new InjuryShare { amount = owed }, owner);
        }

        /// <summary>
        /// Rescales a status removal for the local player and routes changed amounts through the
        /// subtract carry. Natural decay, cold warming and injury healing get their channels when
        /// no item action caused them; item-driven changes are scaled by the item hooks.
        /// </summary>
        public static void OnSubtractStatusPrefix(CharacterAfflictions __instance, CharacterAfflictions.STATUSTYPE statusType, ref float amount, bool decreasedNaturally)
        {
            // Zero or negative removals, and petrify, pass through.
            if (amount <= 0f || statusType == CharacterAfflictions.STATUSTYPE.Petrified) return;
            Character ch = __instance.character;
            if (!Mine(ch)) return;
            bool raw = CardStatus.Raw;
            float original = amount;
            if (!raw)
            {
                if (decreasedNaturally)
                {
                    amount *= Effects.NaturalDecayMultiplier(statusType);
                }
                else if (statusType == CharacterAfflictions.STATUSTYPE.Cold && _itemActionDepth == 0)
                {
                    float warmth = Effects.Local[Channel.coldDecay];
                    // Heat from another character also gets the huddle strength.
                    if (_heatEmitter != null && _heatEmitter != ch)
                        warmth *= Effects.Local[Channel.huddleStrength];
                    amount *= warmth;
                }
                else if (statusType == CharacterAfflictions.STATUSTYPE.Injury && _itemActionDepth == 0)
                {
                    amount *= Effects.Local[Channel.healReceived];
                }
            }
            int idx = (int)statusType;
            // Non-natural poison and spores removals are cures, left to the game unless something
            // was scaled.
            bool cureOnly = !decreasedNaturally
                && (statusType == CharacterAfflictions.STATUSTYPE.Poison || statusType == CharacterAfflictions.STATUSTYPE.Spores);
            // An unchanged removal with nothing scaled goes straight to the game when it is a cure
            // or the carry is empty.
            if (!raw && !_itemScaled && Mathf.Abs(amount - original) <= 1e-6f)
            {
                if (cureOnly || SubCarry.Of(idx) <= 0f) return;
            }
            // Locked statuses, and zombies outside Drowsy and Web, are left to the game.
            if (ch.statusesLocked || (ch.isZombie && statusType != CharacterAfflictions.STATUSTYPE.Drowsy && statusType != CharacterAfflictions.STATUSTYPE.Web))
                return;
            // Nothing left to remove, so this status's carry is dropped.
            if (__instance.GetCurrentStatus(statusType) <= 0f)
            {
                SubCarry.Clear(idx);
                return;
            }
            float[] buf = DecrementalStatuses(__instance);
            if (buf == null || idx >= buf.Length) return;
            // Raw removals are banked, and the amount passes on unchanged.
            if (raw)
            {
                SubCarry.Bank(idx, buf[idx], amount);
                return;
            }
            bool shipped;
            // The routed amount replaces the removal; when Route reports shipped, the game's
            // decremental slot is zeroed.
            amount = SubCarry.Route(idx, buf[idx], amount, out shipped);
            if (shipped) buf[idx] = 0f;
        }

        /// <summary>
        /// Scales petrify additions by the local petrify rate.
        /// </summary>
        public static void OnAddPetrifyPrefix(CharacterAfflictions __instance, ref int petrify)
        {
            if (petrify <= 0 || CardStatus.Raw) return;
            if (!Mine(__instance.character)) return;
            float rate = StatComposites.StatusGain(Effects.Local, Channel.petrifyRate);
            // A neutral rate with nothing carried leaves the game's value alone.
            if (Mathf.Abs(rate - 1f) <= 0.0001f && _petrifyCarry <= 0f) return;
            // The scaled amount goes through StatusCarry.Whole with _petrifyCarry passed by
            // reference.
            petrify = StatusCarry.Whole(ref _petrifyCarry, petrify * rate);
        }

        /// <summary>
        /// Remembers the emitter for the subtract prefix and predicts whether this update will
        /// emit. The counter plus this frame's delta must reach the rate, and the emitter must be
        /// at least 3 s past gaining cold: counter 0.98, delta 0.03 and rate 1 give 1.01, so it
        /// emits.
        /// </summary>
        public static void OnHeatEmissionPrefix(CharacterHeatEmission __instance, out bool __state)
        {
            __state = false;
            Character emitter = HeatEmissionCharacter(__instance);
            _heatEmitter = emitter;
            if (emitter == null || emitter.data == null || emitter.data.sinceAddedCold < 3f) return;
            __state = HeatEmissionCounter(__instance) + Time.deltaTime >= __instance.rate;
        }

        /// <summary>A wider huddle warms the local player from beyond the emitter's own radius.</summary>
        public static void OnHeatEmission(CharacterHeatEmission __instance, bool __state)
        {
            // Cleared at once, so nothing later in the frame reads this emitter.
            Character emitter = _heatEmitter;
            _heatEmitter = null;
            if (!__state || emitter == null) return;
            Character local = Character.localCharacter;
            // The local player must be alive and must not be the emitter.
            if (!Mine(local) || emitter == local || local.data.dead) return;
            float huddle = Effects.Local[Channel.huddleStrength];
            if (huddle <= 1.0001f) return;
            float distance = Vector3.Distance(__instance.transform.position, local.Center);
            // Only the band outside the emitter's radius counts: radius 4 and huddle 1.5 warm from
            // 4 m up to 6 m.
            if (distance < __instance.radius || distance >= __instance.radius * huddle) return;
            // Set around the subtraction so the subtract prefix applies the huddle strength, and
            // cleared afterwards even on error.
            _heatEmitter = emitter;
            try
            {
                local.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Cold, __instance.heatAmount, false, false);
            }
            finally
            {
                _heatEmitter = null;
            }
        }

        /// <summary>
        /// Opens the regen context for this character; the postfix closes it.
        /// </summary>
        public static void OnRegenContextPrefix(Character __instance)
        {
            _regenChar = __instance;
        }

        public static void OnRegenContext(Character __instance)
        {
            _regenChar = null;
        }

        public static void OnAddStaminaPrefix(Character __instance, ref float add)
        {
            // Only positive stamina added during this character's own regen context is scaled.
            if (add <= 0f || _regenChar != __instance || !Mine(__instance)) return;
            add *= Effects.Local[Channel.regenRate];
        }

        /// <summary>
        /// Shifts the wait before stamina regen by the regen delay channel. The base wait is 1 s
        /// with stamina left and 2 s at zero, plus the delay, floored at zero: a delay of -0.5 at
        /// zero stamina waits 1.5 s.
        /// </summary>
        public static void OnCanRegenStamina(Character __instance, ref bool __result)
        {
            if (!Mine(__instance)) return;
            float delay = Effects.Local[Channel.regenDelay];
            if (Mathf.Abs(delay) < 0.001f) return;
            CharacterData data = __instance.data;
            // While the character is on a climb handle, the game's answer stands.
            if (data.currentClimbHandle != null) return;
            // Airborne means more than 0.2 s off the ground and not webbed.
            bool airborne = data.sinceGrounded > 0.2f && !__instance.refs.afflictions.isWebbed;
            float wait = Mathf.Max(0f, (data.currentStamina > 0f ? 1f : 2f) + delay);
            // A shorter wait can turn a no into a yes, but only on the ground. A positive delay
            // can turn a yes into a no unless the character is stuck.
            if (!__result)
            {
                if (!airborne && data.sinceUseStamina >= wait)
                    __result = true;
            }
            else if (delay > 0f && !__instance.IsStuck() && data.sinceUseStamina < wait)
            {
                __result = false;
            }
        }

        /// <summary>
        /// Max stamina becomes 1 plus the extra, capped at 1.9, minus the status sum, floored at
        /// zero: extra 0.3 and status sum 0.5 give 0.8.
        /// </summary>
        public static void OnGetMaxStamina(Character __instance, ref float __result)
        {
            if (!Mine(__instance)) return;
            float extra = Effects.Local[Channel.maxStamina];
            if (Mathf.Abs(extra) < 0.0001f) return;
            __result = Mathf.Max(Mathf.Min(1f + extra, 1.9f) - __instance.refs.afflictions.statusSum, 0f);
        }

        /// <summary>
        /// Status sum at which the local player passes out: 1 plus any positive extra max stamina,
        /// capped at 1.9. A negative extra leaves it at 1.
        /// </summary>
        internal static float PassOutThreshold()
        {
            return Mathf.Min(1f + Mathf.Max(0f, Effects.Local[Channel.maxStamina]), 1.9f);
        }

        /// <summary>
        /// Only turns a pass-out into none, since the player passes out only past the threshold
        /// less 0.01. With threshold 1.3, a status sum of 1.1 no longer passes out.
        /// </summary>
        public static void OnShouldPassOut(CharacterAfflictions __instance, ref bool __result)
        {
            if (!__result || __instance.character == null || !Mine(__instance.character)) return;
            __result = __instance.statusSum > PassOutThreshold() - 0.01f;
        }

        /// <summary>
        /// Sampled once per Tick, after the effects recompute.
        /// </summary>
        internal static void SampleInjuryCapFloor(Character local)
        {
            _injuryCommitted = local != null && local.refs != null && local.refs.afflictions != null
                ? local.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury)
                : 0f;
        }

        /// <summary>
        /// Raises the injury cap and never lowers it. Locally it reaches the pass-out threshold or
        /// the injury already held; other characters get at least 1.9 during a run.
        /// </summary>
        public static void OnGetStatusCap(CharacterAfflictions __instance, CharacterAfflictions.STATUSTYPE type, ref float __result)
        {
            if (type != CharacterAfflictions.STATUSTYPE.Injury || __instance.character == null || !RunState.RunStarted) return;
            __result = Mathf.Max(__result, Mine(__instance.character) ? Mathf.Max(PassOutThreshold(), _injuryCommitted) : 1.9f);
        }

        /// <summary>
        /// With an extended bar, replaces the scorpion sting on the local player and sizes the
        /// poison to carry the status sum just past the threshold.
        /// </summary>
        public static bool OnScorpionAttackPrefix(Scorpion __instance, Character character)
        {
            if (character == null || !character.IsLocal || !Mine(character)) return true;
            float threshold = PassOutThreshold();
            // With no extension, the game's sting runs.
            if (threshold <= 1.0001f) return true;
            // Threshold 1.4 and status sum 0.6 give 0.85; sums near the threshold still get at
            // least 0.5.
            float poison = Mathf.Max(0.5f, threshold - character.refs.afflictions.statusSum + 0.05f);
            character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Poison, 0.025f, false, true, true, false, false);
            // The poison spreads evenly over the scorpion's total poison time.
            character.refs.afflictions.AddAffliction(new Affliction_PoisonOverTime(__instance.totalPoisonTime, 0f, poison / __instance.totalPoisonTime), false);
            AddForceAt(character, 500f * __instance.mesh.forward, __instance.transform.position, 2f);
            // The game's attack is skipped after the knockback.
            return false;
        }

        /// <summary>
        /// Status fields stop applying once statuses are maxed; with an
        /// extended bar the field keeps applying up to the new threshold.
        /// </summary>
        public static bool OnStatusFieldUpdatePrefix(StatusFieldBase __instance)
        {
            // Acts only for fields that stop at maxed statuses, for the local player, and only
            // with an extended bar.
            Character local = Character.localCharacter;
            if (__instance == null || local == null || !__instance.doNotApplyIfStatusesMaxed || !Mine(local)) return true;
            float threshold = PassOutThreshold();
            if (threshold <= 1.0001f) return true;
            float sum = local.refs.afflictions.statusSum;
            // Only the range from 1 up to the threshold is handled here; below 1 or past the
            // threshold the game's update runs.
            if (sum < 1f || sum > threshold - 0.0001f) return true;
            // The rest repeats a field update: the in-field flag, status over time after the
            // delay, and the entry amount after the cooldown.
            bool inField = __instance.CharacterInField(local);
            FieldInField(__instance) = inField;
            if (!inField)
            {
                FieldInflicting(__instance) = false;
                return false;
            }
            if (Time.time - FieldLastEntered(__instance) > __instance.delayBeforeStatusOverTime)
                __instance.TickStatus();
            if (!FieldInflicting(__instance) && __instance.statusAmountOnEntry != 0f
                && Time.time - FieldLastEntered(__instance) > __instance.entryCooldown)
            {
                local.refs.afflictions.AdjustStatus(__instance.statusType, __instance.statusAmountOnEntry, false);
                FieldLastEntered(__instance) = Time.time;
            }
            FieldInflicting(__instance) = true;
            return false;
        }

        /// <summary>
        /// Layout of one stamina bar from before it was first widened, so it can be put back, plus
        /// the animated frame width.
        /// </summary>
        private sealed class BarCapture
        {
            public RectTransform Segments;
            public float SegmentsRight;
            public RectTransform Overflow;
            public float OverflowX;
            public float FrameWidth;
            public bool Moved;
        }

        /// <summary>
        /// Keyed by the bar's instance id.
        /// </summary>
        private static readonly Dictionary<int, BarCapture> _barCaptures = new Dictionary<int, BarCapture>();
        /// <summary>
        /// Last bar the game updated; it is styled just before canvases render.
        /// </summary>
        private static StaminaBar _barToStyle;

        internal static void ResetBarCaptures()
        {
            _barCaptures.Clear();
            _barToStyle = null;
        }

        /// <summary>
        /// Only records the bar; the layout change happens in ApplyPendingBarFrame.
        /// </summary>
        public static void OnStaminaBarUpdate(StaminaBar __instance)
        {
            _barToStyle = __instance;
        }

        /// <summary>
        /// An exception drops the pending bar, so styling stops until the game updates a bar again.
        /// </summary>
        internal static void ApplyPendingBarFrame()
        {
            StaminaBar bar = _barToStyle;
            if (bar == null) return;
            try
            {
                ApplyBarFrame(bar);
            }
            catch (Exception ex)
            {
                _barToStyle = null;
                Plugin.Log.LogWarning("Stamina bar frame: " + ex.Message);
            }
        }

        /// <summary>
        /// Widens the bar outline and shifts the segments and overflow marker by the extra max
        /// stamina of the observed local character. With no extra, an earlier shift is undone once.
        /// </summary>
        private static void ApplyBarFrame(StaminaBar bar)
        {
            if (bar.staminaBarOutline == null || bar.fullBar == null) return;
            Character observed = Character.observedCharacter;
            // Observing someone else counts as no extra, which restores the bar.
            float extra = observed != null && Mine(observed) ? Effects.Local[Channel.maxStamina] : 0f;
            BarCapture capture = Capture(bar);
            if (Mathf.Abs(extra) < 0.0001f)
            {
                if (capture != null && capture.Moved)
                {
                    if (capture.Segments != null)
                        SetRightEdge(capture.Segments, capture.SegmentsRight);
                    if (capture.Overflow != null)
                        capture.Overflow.anchoredPosition = new Vector2(capture.OverflowX, capture.Overflow.anchoredPosition.y);
                    capture.Moved = false;
                }
                return;
            }
            float fullWidth = bar.fullBar.sizeDelta.x;
            float frame = StatComposites.BarFrame(extra, observed.refs.afflictions.statusSum);
            RectTransform outline = bar.staminaBarOutline;
            // Without a capture, only the outline is sized, at once and without easing.
            if (capture == null)
            {
                outline.sizeDelta = new Vector2(14f + frame * fullWidth, outline.sizeDelta.y);
                return;
            }
            // The original layout is recorded the first time the bar moves.
            if (!capture.Moved)
            {
                capture.Moved = true;
                capture.FrameWidth = outline.sizeDelta.x;
                capture.SegmentsRight = capture.Segments != null ? capture.Segments.offsetMax.x : 0f;
                capture.OverflowX = capture.Overflow != null ? capture.Overflow.anchoredPosition.x : 0f;
            }
            // Frame-rate dependent easing: at 60 fps t is about 0.17, closing that share of the
            // gap each frame; at 10 fps or lower it snaps.
            float t = Mathf.Clamp01(Time.deltaTime * 10f);
            capture.FrameWidth = Mathf.Lerp(capture.FrameWidth, 14f + frame * fullWidth, t);
            outline.sizeDelta = new Vector2(capture.FrameWidth, outline.sizeDelta.y);
            float shift = StatComposites.BarSegmentsShift(extra, fullWidth);
            if (capture.Segments != null)
                SetRightEdge(capture.Segments, Mathf.Lerp(capture.Segments.offsetMax.x, capture.SegmentsRight + shift, t));
            if (capture.Overflow != null)
            {
                capture.Overflow.anchoredPosition = new Vector2(capture.OverflowX + shift, capture.Overflow.anchoredPosition.y);
                // The overflow marker shows only once the status sum passes the threshold by more
                // than 0.005.
                capture.Overflow.gameObject.SetActive(observed.refs.afflictions.statusSum > PassOutThreshold() + 0.005f);
            }
        }

        /// <summary>
        /// Skips changes under 0.01, so the rect is not rewritten every frame.
        /// </summary>
        private static void SetRightEdge(RectTransform rt, float right)
        {
            if (Mathf.Abs(rt.offsetMax.x - right) > 0.01f)
                rt.offsetMax = new Vector2(right, rt.offsetMax.y);
        }

        private static BarCapture Capture(StaminaBar bar)
        {
            int id = bar.GetInstanceID();
            BarCapture capture;
            // Cached per bar id, even when the capture found no segments.
            if (_barCaptures.TryGetValue(id, out capture)) return capture;
            // A bar with no afflictions yet is not cached, so a later call tries again.
            if (bar.afflictions == null || bar.afflictions.Length == 0) return null;
            capture = new BarCapture { Overflow = bar.staminaBarOutlineOverflowBar };
            // The segments are the first affliction parent that has a horizontal layout group.
            foreach (BarAffliction affliction in bar.afflictions)
            {
                RectTransform parent = affliction != null && affliction.rtf != null ? affliction.rtf.parent as RectTransform : null;
                if (parent != null && parent.GetComponent<UnityEngine.UI.HorizontalLayoutGroup>() != null)
                {
                    capture.Segments = parent;
                    break;
                }
            }
            _barCaptures[id] = capture;
            Plugin.Verbose("Stamina bar segments: " + (capture.Segments != null ? capture.Segments.name : "not found (frame only)"));
            return capture;
        }

        /// <summary>
        /// Scales positive bonus stamina gains for the local player.
        /// </summary>
        public static void OnAddExtraStaminaPrefix(Character __instance, ref float add)
        {
            if (add <= 0f || !Mine(__instance)) return;
            add *= Effects.Local[Channel.bonusStaminaGain];
        }

        /// <summary>
        /// Records stamina before the weight update and writes the thorn ledger's raw step count
        /// back into the thorn status, at 0.025 per step.
        /// </summary>
        public static void OnUpdateWeightPrefix(CharacterAfflictions __instance, out float __state)
        {
            __state = -1f;
            if (!Mine(__instance.character) || __instance.currentStatuses == null) return;
            __state = __instance.character.data.currentStamina;
            int thornsIdx = (int)CharacterAfflictions.STATUSTYPE.Thorns;
            if (thornsIdx < __instance.currentStatuses.Length)
                __instance.currentStatuses[thornsIdx] = _thorns.Raw * 0.025f;
        }

        /// <summary>
        /// After the weight update, recomputes weight slot by slot when any weight channel differs
        /// from 1. It then rescales thorn steps through the ledger and gives back any stamina the
        /// update took.
        /// </summary>
        public static void OnUpdateWeight(CharacterAfflictions __instance, float __state)
        {
            Character ch = __instance.character;
            if (!Mine(ch) || ch.player == null) return;
            float itemW = Effects.Local[Channel.itemWeight];
            float heldW = Effects.Local[Channel.heldItemWeight];
            float scoutW = Effects.Local[Channel.carryScoutWeight];
            float packW = Effects.Local[Channel.backpackItemWeight];
            float totalW = Effects.Local[Channel.totalWeight];
            // With every channel at 1, the game's weight stands.
            if (Mathf.Abs(itemW - 1f) > 0.0001f || Mathf.Abs(heldW - 1f) > 0.0001f || Mathf.Abs(scoutW - 1f) > 0.0001f
                || Mathf.Abs(packW - 1f) > 0.0001f || Mathf.Abs(totalW - 1f) > 0.0001f)
            {
                Player player = ch.player;
                Optionable<byte> selected = ch.refs.items.currentSelectedSlot;
                int pockets = 0;
                int held = 0;
                int packed = 0;
                int stuck = 0;
                int negative = 0;
                for (int i = 0; i < player.itemSlots.Length; i++)
                {
                    ItemSlot slot = player.itemSlots[i];
                    if (slot == null || slot.prefab == null) continue;
                    int w = slot.prefab.CarryWeight;
                    // Negative weights are summed apart; the selected slot counts as held, and
                    // other slots as pockets.
                    if (w < 0) negative += w;
                    else if (selected.IsSome && selected.Value == i) held += w;
                    else pockets += w;
                }
                BackpackSlot pack = player.backpackSlot;
                BackpackData packData;
                if (pack != null && !pack.IsEmpty() && pack.data != null
                    && pack.data.TryGetDataEntry<BackpackData>(DataEntryKey.BackpackData, out packData))
                {
                    foreach (ItemSlot inner in packData.itemSlots)
                    {
                        if (inner == null || inner.IsEmpty()) continue;
                        int w = inner.prefab.CarryWeight;
                        if (w < 0) negative += w;
                        else packed += w;
                    }
                    // The backpack's contents count as packed; the bag itself counts as held when
                    // slot 3 is selected, and as pockets otherwise.
                    int bagWeight = 0;
                    Item bag;
                    if (ItemDatabase.TryGetItem(pack.GetPrefabName(), out bag))
                        bagWeight += bag.CarryWeight;
                    if (bagWeight < 0) negative += bagWeight;
                    else if (selected.IsSome && selected.Value == 3) held += bagWeight;
                    else pockets += bagWeight;
                }
                // A non-empty slot 250 counts as held.
                ItemSlot temp = player.GetItemSlot(250);
                if (temp != null && !temp.IsEmpty())
                {
                    int w = temp.prefab.CarryWeight;
                    if (w < 0) negative += w;
                    else held += w;
                }
                // Carrying a player adds 8 units.
                int carried = ch.data.carriedPlayer != null ? 8 : 0;
                foreach (StickyItemComponent sticky in StickyItemComponent.ALL_STUCK_ITEMS)
                {
                    if (sticky != null && sticky.stuckToCharacter == ch)
                        stuck += sticky.addWeightToStuckPlayer;
                }
                // Each unit is 0.025 of status; the raw array value is also clamped to the weight
                // cap.
                float weight = StatComposites.CarriedWeight(Effects.Local, pockets, held, packed, carried, stuck, negative);
                __instance.SetStatus(CharacterAfflictions.STATUSTYPE.Weight, 0.025f * weight, false);
                int weightIdx = (int)CharacterAfflictions.STATUSTYPE.Weight;
                if (__instance.currentStatuses != null && weightIdx < __instance.currentStatuses.Length)
                    __instance.currentStatuses[weightIdx] = Mathf.Clamp(0.025f * weight, 0f, __instance.GetStatusCap(CharacterAfflictions.STATUSTYPE.Weight));
                // Stamina is clamped to the new weight, the bar redrawn and the statuses pushed.
                ch.ClampStamina();
                GUIManager.instance.bar.ChangeBar();
                __instance.PushStatuses(null);
            }
            // Thorn status in whole 0.025 steps: 0.075 becomes 3.
            int thornSteps = Mathf.RoundToInt(__instance.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Thorns) / 0.025f);
            _thorns.Update(thornSteps, StatComposites.Thorns(Effects.Local));
            int scaled = _thorns.ScaledSteps;
            // Only a changed step count is written back.
            if (scaled != thornSteps)
                __instance.SetStatus(CharacterAfflictions.STATUSTYPE.Thorns, scaled * 0.025f, true);
            // Stamina lowered during the update is restored, clamped to the current max.
            if (__state >= 0f && ch.data.currentStamina < __state - 1e-5f)
            {
                ch.data.currentStamina = Mathf.Clamp(__state, 0f, ch.GetMaxStamina());
                GUIManager.instance.bar.ChangeBar();
            }
        }

        /// <summary>
        /// Nesting depth of dynamite source calls; AOEs created inside one count as dynamite
        /// blasts.
        /// </summary>
        [ThreadStatic]
        private static int _dynamiteSpawnDepth;

        /// <summary>
        /// True while a dynamite fuse or blast context is open; the add-status prefix then applies
        /// the dynamite injury channel.
        /// </summary>
        [ThreadStatic]
        private static bool _dynamiteBlast;

        /// <summary>
        /// A null character opens no context.
        /// </summary>
        private static void EnterClimb(Character c)
        {
            if (c == null) return;
            _climbCtx = c;
            _climbDepth++;
        }

        /// <summary>
        /// The depth stops at zero, and the character clears with it.
        /// </summary>
        private static void ExitClimb()
        {
            _climbDepth--;
            if (_climbDepth <= 0)
            {
                _climbDepth = 0;
                _climbCtx = null;
            }
        }

        /// <summary>
        /// The climb-context prefixes and postfixes pair up for wall, rope and vine climbing and
        /// for climb start.
        /// </summary>
        public static void OnWallClimbContextPrefix(CharacterClimbing __instance)
        {
            EnterClimb(ClimbingCharacter(__instance));
        }

        public static void OnWallClimbContext(CharacterClimbing __instance)
        {
            ExitClimb();
        }

        public static void OnRopeClimbContextPrefix(CharacterRopeHandling __instance)
        {
            EnterClimb(RopeCharacter(__instance));
        }

        public static void OnRopeClimbContext(CharacterRopeHandling __instance)
        {
            ExitClimb();
        }

        public static void OnVineClimbContextPrefix(CharacterVineClimbing __instance)
        {
            EnterClimb(VineCharacter(__instance));
        }

        public static void OnVineClimbContext(CharacterVineClimbing __instance)
        {
            ExitClimb();
        }

        public static void OnStartClimbPrefix(CharacterClimbing __instance)
        {
            EnterClimb(ClimbingCharacter(__instance));
        }

        /// <summary>
        /// Closes the context, then scales a downward start slide by the slip force for the local
        /// climber.
        /// </summary>
        public static void OnStartClimb(CharacterClimbing __instance)
        {
            ExitClimb();
            if (!Mine(ClimbingCharacter(__instance))) return;
            float slip = Effects.Local[Channel.slipForce];
            Vector2 slide = __instance.playerSlide;
            if (Mathf.Abs(slip - 1f) > 0.0001f && slide.y < 0f)
                __instance.playerSlide = new Vector2(slide.x, slide.y * slip);
        }

        /// <summary>
        /// Scales stamina use by the local cost channels. Climbing costs apply only inside this
        /// character's climb context and are reported to the two climb-cost abilities.
        /// </summary>
        public static bool OnUseStaminaPrefix(Character __instance, ref float usage, ref bool __result)
        {
            if (usage <= 0f || !Mine(__instance)) return true;
            bool climbing = _climbCtx == __instance && _climbDepth > 0;
            usage *= StatComposites.StaminaCost(Effects.Local, climbing);
            if (climbing)
            {
                Ability_OverhangRegen.NoteClimbCost(usage);
                Ability_HoldRefund.NoteClimbCost(usage);
            }
            // A cost scaled to zero or less counts as paid: the game's method is skipped and
            // returns true.
            if (usage <= 0f)
            {
                __result = true;
                return false;
            }
            return true;
        }

        /// <summary>A pull from beyond the vanilla reach only lifts a climber upward or a character below the helper.</summary>
        private static bool ExtendedPullSafe(Character helper, Character target, Vector3 dragPoint)
        {
            // Compares the pull direction from the target to the drag point.
            Vector3 toDrag = dragPoint - target.Center;
            float flat = new Vector2(toDrag.x, toDrag.z).magnitude;
            // A climber is pulled only upward, rising at least 0.55 per unit of horizontal
            // distance: 2 m across needs at least 1.1 m up.
            if (target.data.isClimbing)
                return toDrag.y > 0f && toDrag.y >= 0.55f * flat;
            // A target that is not climbing must be less than 1 m above the helper's centre.
            return target.Center.y < helper.Center.y + 1f;
        }

        /// <summary>
        /// For a local helper holding the HelpCost ability, charges it once for the first target
        /// this reach can help. Targets past 4 m must pass ExtendedPullSafe.
        /// </summary>
        public static void OnReachPrefix(CharacterGrabbing __instance)
        {
            Character helper = GrabbingCharacter(__instance);
            if (!Mine(helper) || !helper.data.isReaching || helper.data.dead || helper.data.passedOut) return;
            Ability_HelpCost help = LocalCards.Get<Ability_HelpCost>();
            if (help == null) return;
            // 4 m is the base reach, scaled by the help reach channel.
            float reach = 4f * Effects.Local[Channel.helpReach];
            Vector3 dragPoint = helper.Center + Util.ZeroY(helper.data.lookDirection * __instance.extendReachDistance);
            foreach (Character target in Character.AllCharacters)
            {
                if (target == null || target == helper || target.isBot || target.data.dead) continue;
                float distance = Vector3.Distance(helper.Center, target.Center);
                // Targets out of reach, or more than 60 degrees off the look direction, are
                // skipped.
                if (distance > reach || Vector3.Angle(helper.data.lookDirection, target.Center - helper.Center) > 60f) continue;
                if (!CharacterGrabbing.TargetCanBeHelped(target, helper)) continue;
                if (distance > 4f && !ExtendedPullSafe(helper, target, dragPoint)) continue;
                // Only the first helpable target counts.
                help.OnPull(helper);
                return;
            }
        }

        /// <summary>
        /// Scales the wall-grab raycast for the local climber.
        /// </summary>
        public static void OnTryWallClimbPrefix(CharacterClimbing __instance, ref float raycastDistance)
        {
            if (!Mine(ClimbingCharacter(__instance))) return;
            raycastDistance *= Effects.Local[Channel.grabReach];
        }

        /// <summary>A helper with extended reach pulls the local player from beyond the vanilla distance.</summary>
        public static void OnReach(CharacterGrabbing __instance)
        {
            // Runs on the pulled player's side when another helper has extended reach.
            Character helper = GrabbingCharacter(__instance);
            Character local = Character.localCharacter;
            if (helper == null || !Mine(local) || helper == local || local.data.dead) return;
            float reach = Effects.ActorChannel(NetSend.ActorOf(helper), Channel.helpReach);
            if (reach <= 1.0001f) return;
            float distance = Vector3.Distance(helper.Center, local.Center);
            // Covers only the band beyond 4 m up to the extended reach: reach 1.5 covers 4 to 6 m.
            if (distance <= 4f || distance > 4f * reach) return;
            if (Vector3.Angle(helper.data.lookDirection, local.Center - helper.Center) > 60f) return;
            if (!CharacterGrabbing.TargetCanBeHelped(local, helper)) return;
            Vector3 dragPoint = helper.Center + Util.ZeroY(helper.data.lookDirection * __instance.extendReachDistance);
            // A helper who pulled within the last 0.25 s skips the direction check, so a pull that
            // started upward goes on while the path changes.
            bool latched = _pullLatchHelper == helper && Time.time <= _pullLatchExpire;
            if (!latched && !ExtendedPullSafe(helper, local, dragPoint)) return;
            _pullLatchHelper = helper;
            _pullLatchExpire = Time.time + 0.25f;
            // Frees the player from being stuck and clears web and sticky before the drag.
            if (local.IsStuck())
                UnStick(local);
            local.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Web, 1f, false, false);
            local.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Sticky, 1f, false, false);
            // The drag eases from 70 at 4 m to 45 at full reach: with reach 1.5 and distance 5 m
            // it is 57.5.
            DragTowards(local, dragPoint, Mathf.Lerp(70f, 45f, Mathf.InverseLerp(4f, 4f * reach, distance)));
            LimitFalling(local);
            local.data.sinceGrabFriend = 0f;
            try
            {
                GUIManager.instance.Grasp();
            }
            catch { }
        }

        /// <summary>
        /// Records the slide before the update, for the position request prefix.
        /// </summary>
        public static void OnClimbingSlidePrefix(CharacterClimbing __instance, out float __state)
        {
            __state = __instance.playerSlide.y;
            _slideBefore = __state;
            _slideTracked = true;
        }

        /// <summary>
        /// Tracking ends with the slide update if no position request used it.
        /// </summary>
        public static void OnClimbingSlide(CharacterClimbing __instance, float __state)
        {
            _slideTracked = false;
        }

        /// <summary>
        /// Scales slip for the local climber during the position request: slide gained since the
        /// slide update, and the slippy value, which the postfix restores.
        /// </summary>
        public static void OnRequestedPositionPrefix(CharacterClimbing __instance, out float __state)
        {
            Character ch = ClimbingCharacter(__instance);
            // __state holds the original slippy for every character; only the local one is changed
            // and restored.
            __state = ch != null && ch.data != null ? ch.data.slippy : 0f;
            if (!Mine(ch)) return;
            float slip = Effects.Local[Channel.slipForce];
            if (Mathf.Abs(slip - 1f) < 0.0001f) return;
            if (_slideTracked)
            {
                Vector2 slide = __instance.playerSlide;
                // Only a further drop is scaled: slide before -1, now -1.4 and slip 0.5 give -1.2.
                if (slide.y < _slideBefore)
                    __instance.playerSlide = new Vector2(slide.x, _slideBefore + (slide.y - _slideBefore) * slip);
                _slideTracked = false;
            }
            ch.data.slippy = __state * slip;
        }

        /// <summary>
        /// Puts back the slippy value the prefix scaled.
        /// </summary>
        public static void OnRequestedPosition(CharacterClimbing __instance, float __state)
        {
            Character ch = ClimbingCharacter(__instance);
            if (Mine(ch))
                ch.data.slippy = __state;
        }

        /// <summary>
        /// Softens the downward pull during the first 0.75 s of a jump when the jump height channel
        /// is above 1: height 1.4 divides it by 1.2.
        /// </summary>
        public static void OnJumpGravity(CharacterMovement __instance, ref Vector3 __result)
        {
            if (__result.y >= 0f) return;
            Character ch = MovementCharacter(__instance);
            if (!Mine(ch) || !ch.data.isJumping || ch.data.sinceJump > 0.75f) return;
            float height = Effects.Local[Channel.jumpHeight];
            if (height <= 1.0001f) return;
            __result /= 1f + 0.5f * (height - 1f);
        }

        /// <summary>
        /// A double jump is reported to Ability_SecondSpring if it is active.
        /// </summary>
        public static void OnCharacterJumped(Character character, bool doubleJump)
        {
            if (!doubleJump || !Mine(character)) return;
            Ability_SecondSpring spring = Ability_SecondSpring.Active;
            if (spring != null) spring.OnExtraJumpUsed(character);
        }

        /// <summary>
        /// Snapshots every status before a medical healing gem acts; a null state tells the postfix
        /// to do nothing.
        /// </summary>
        public static void OnHealingGemActionPrefix(Action_HealingGem __instance, out float[] __state)
        {
            __state = null;
            Item item = ActionItem(__instance);
            Character user = item != null ? item.holderCharacter : null;
            if (!Mine(user) || !IsCurativeItem(item)) return;

            CharacterAfflictions aff = user.refs.afflictions;
            __state = new float[StatusCount];
            for (int i = 0; i < __state.Length; i++)
                __state[i] = aff.GetCurrentStatus((CharacterAfflictions.STATUSTYPE)i);
        }

        // A cleanse's restored side is the sum of real decreases.
        public static void OnHealingGemAction(Action_HealingGem __instance, float[] __state)
        {
            // Marks each status that fell by more than 0.0001 as cured.
            if (__state == null) return;
            Item item = ActionItem(__instance);
            Character user = item != null ? item.holderCharacter : null;
            if (!Mine(user)) return;

            CharacterAfflictions aff = user.refs.afflictions;
            ItemUse batch = Batch(item, user);
            batch.Curative = true;
            for (int i = 0; i < __state.Length; i++)
            {
                if (aff.GetCurrentStatus((CharacterAfflictions.STATUSTYPE)i) < __state[i] - 0.0001f)
                    batch.Cured.Add((CharacterAfflictions.STATUSTYPE)i);
            }
        }

        /// <summary>
        /// Clearing all statuses with a medical item marks every status type as cured.
        /// </summary>
        public static void OnClearAllStatusActionPrefix(Action_ClearAllStatus __instance)
        {
            Item item = ActionItem(__instance);
            Character user = item != null ? item.holderCharacter : null;
            if (!Mine(user) || !IsCurativeItem(item)) return;
            ItemUse batch = Batch(item, user);
            batch.Curative = true;
            foreach (CharacterAfflictions.STATUSTYPE t in Enum.GetValues(typeof(CharacterAfflictions.STATUSTYPE)))
                batch.Cured.Add(t);
        }

        /// <summary>
        /// Scales hunger restored by the local player's food by the nutrition channel, which
        /// depends on cooking. The original amount goes into __state and is put back in the
        /// postfix.
        /// </summary>
        public static void OnRestoreHungerPrefix(Action_RestoreHunger __instance, out float __state)
        {
            __state = __instance.restorationAmount;
            // The depth rises for every eater, so the postfix's decrement always has a matching
            // increment.
            _itemActionDepth++;
            Item item = ActionItem(__instance);
            Character eater = item != null ? item.holderCharacter : null;
            if (!Mine(eater)) return;
            bool cooked = IsCooked(item);
            float nutrition = StatComposites.FoodNutrition(Effects.Local, cooked);
            if (__state > 0f && Mathf.Abs(nutrition - 1f) > 1e-4f)
            {
                __instance.restorationAmount = __state * nutrition;
                _itemScaled = true;
            }
            ItemUse batch = Batch(item, eater);
            batch.Food = true;
            batch.Cooked = cooked;
            // Hunger adds up if the same item restores more than once in a frame.
            batch.Hunger += __instance.restorationAmount;
        }

        public static void OnRestoreHunger(Action_RestoreHunger __instance, float __state)
        {
            __instance.restorationAmount = __state;
            if (_itemActionDepth > 0) _itemActionDepth--;
            _itemScaled = false;
        }

        /// <summary>
        /// Scales injury healing from the local player's item actions and records cures. Only
        /// removals are handled, and hunger changes are ignored.
        /// </summary>
        public static void OnModifyStatusActionPrefix(Action_ModifyStatus __instance, out float __state)
        {
            __state = __instance.changeAmount;
            // As with hunger, the depth rises before any check, so the postfix's decrement always
            // has a match.
            _itemActionDepth++;
            if (__state >= 0f) return;
            Item item = ActionItem(__instance);
            Character user = item != null ? item.holderCharacter : null;
            if (!Mine(user)) return;
            CharacterAfflictions.STATUSTYPE t = __instance.statusType;
            if (t == CharacterAfflictions.STATUSTYPE.Hunger) return;
            ItemUse batch = Batch(item, user);
            if (t == CharacterAfflictions.STATUSTYPE.Injury)
            {
                // Heal scale is the received channel times either the feeder's given channel, when
                // someone else fed the item, or the self-use channel.
                float scale = Effects.Local[Channel.healReceived];
                Character origin;
                if (item.TryGetFeeder(out origin) && origin != null && origin != user)
                    scale *= Effects.ActorChannel(NetSend.ActorOf(origin), Channel.healGiven);
                else
                    scale *= Effects.Local[Channel.healSelfUse];
                if (Mathf.Abs(scale - 1f) > 1e-4f)
                {
                    __instance.changeAmount = __state * scale;
                    _itemScaled = true;
                }
            }
            // RecordMedicalCure decides whether this change counts as a cure.
            if (CurativeSelection.RecordMedicalCure(batch.Cured, t, CharacterAfflictions.STATUSTYPE.Poison, CharacterAfflictions.STATUSTYPE.Spores, IsCurativeItem(item)))
                batch.Curative = true;
        }

        /// <summary>
        /// Restores the item's change amount and closes the item action context.
        /// </summary>
        public static void OnModifyStatusAction(Action_ModifyStatus __instance, float __state)
        {
            __instance.changeAmount = __state;
            if (_itemActionDepth > 0) _itemActionDepth--;
            _itemScaled = false;
        }

        private static bool WarmsCold(Affliction a)
        {
            return a is Affliction_AdjustColdOverTime;
        }

        /// <summary>
        /// A medical item applying cold-adjusting afflictions counts as curing cold, whether
        /// through its main or its extra afflictions.
        /// </summary>
        public static void OnApplyAfflictionActionPrefix(Action_ApplyAffliction __instance)
        {
            Item item = ActionItem(__instance);
            Character user = item != null ? item.holderCharacter : null;
            if (!Mine(user) || !IsCurativeItem(item)) return;
            ItemUse batch = Batch(item, user);
            batch.Curative = true;
            if (WarmsCold(__instance.affliction)) batch.Cured.Add(CharacterAfflictions.STATUSTYPE.Cold);
            if (__instance.extraAfflictions != null)
                foreach (Affliction extra in __instance.extraAfflictions)
                    if (WarmsCold(extra)) batch.Cured.Add(CharacterAfflictions.STATUSTYPE.Cold);
        }

        // ---- Lucky Lunch: cooked food kept once per biome ----

        private static readonly ItemTransaction _lunch = new ItemTransaction();

        /// <summary>
        /// Decides whether Lucky Lunch keeps the item: only cooked food of the local player, and
        /// only while the ability still has a use left; uncooked food shows a hint. The decision is
        /// keyed by item instance and frame.
        /// </summary>
        private static bool LuckyLunchSaves(Item item)
        {
            if (item == null) return false;
            return _lunch.Decide(item.GetInstanceID(), Time.frameCount, () =>
            {
                if (!Mine(item.holderCharacter) || !IsFood(item)) return false;
                Ability_LuckyLunch lunch = LocalCards.Get<Ability_LuckyLunch>();
                if (lunch == null) return false;
                bool cooked = IsCooked(item);
                bool kept = cooked && lunch.TryUse();
                if (!cooked) lunch.HintUncooked();
                Plugin.Verbose($"Lucky Lunch: {item.GetItemName(null)} cooked={cooked} biome={LocalCards.Biome} -> "
                    + (kept ? "kept" : cooked ? "used up (already used this biome)" : "used up (not cooked)"));
                return kept;
            });
        }

        /// <summary>
        /// Runs the item's consumed effects when the lunch ledger allows it for this instance and
        /// frame.
        /// </summary>
        private static void FireConsumedOnce(Item item)
        {
            if (item != null && item.OnConsumed != null && _lunch.TryFireEffects(item.GetInstanceID(), Time.frameCount))
                item.OnConsumed.Invoke();
        }

        /// <summary>
        /// A kept item gets KeepItem in place of the game's delayed consumption.
        /// </summary>
        public static bool OnConsumeDelayedPrefix(Item __instance, bool ignoreActions, ref IEnumerator __result)
        {
            if (!LuckyLunchSaves(__instance)) return true;
            __result = KeepItem(__instance, ignoreActions);
            return false;
        }

        /// <summary>
        /// Fires the effects unless actions are ignored, waits a frame, then drops a holder
        /// override that differs from the true holder.
        /// </summary>
        private static IEnumerator KeepItem(Item item, bool ignoreActions)
        {
            if (!ignoreActions)
                FireConsumedOnce(item);
            yield return null;
            if (item != null && item.overrideHolderCharacter != null && item.trueHolderCharacter != item.overrideHolderCharacter)
                item.overrideHolderCharacter = null;
        }

        /// <summary>
        /// Kept items lose no uses.
        /// </summary>
        public static bool OnReduceUsesPrefix(Action_ReduceUses __instance)
        {
            return !LuckyLunchSaves(ActionItem(__instance));
        }

        /// <summary>
        /// A kept item fires its effects, and the game's consume-and-spawn is skipped.
        /// </summary>
        public static bool OnConsumeAndSpawnPrefix(Action_ConsumeAndSpawn __instance)
        {
            Item item = ActionItem(__instance);
            if (!LuckyLunchSaves(item)) return true;
            FireConsumedOnce(item);
            return false;
        }

        // ---- Pocket tradeoff: one pocket stays closed ----

        public const int LockedPocket = 2;

        /// <summary>
        /// The owner's actor must hold PocketTradeoff, with drawbacks on and a run going; any error
        /// counts as unlocked.
        /// </summary>
        private static bool PocketLocked(Player p)
        {
            try
            {
                PhotonView view = p.photonView;
                if (view == null || view.Owner == null) return false;
                return RunState.RunStarted && CardSettings.Current.DrawbacksEnabled
                    && Effects.HasAbility(view.Owner.ActorNumber, "PocketTradeoff");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Master-side add. When the only free pocket is the locked one, the item goes to the
        /// temporary full slot or is refused.
        /// </summary>
        public static bool OnAddItemPrefix(Player __instance, ushort itemID, ref ItemInstanceData instanceData, ref ItemSlot slot, ref bool __result)
        {
            if (!PhotonNetwork.IsMasterClient || !PocketLocked(__instance)) return true;
            Item prefab;
            // Unknown items and backpacks keep the game's behaviour.
            if (!ItemDatabase.TryGetItem(itemID, out prefab) || prefab is Backpack) return true;
            ItemSlot[] slots = __instance.itemSlots;
            // Steps in only when the locked pocket is the one still free.
            if (slots == null || slots.Length <= LockedPocket || !slots[LockedPocket].IsEmpty()) return true;
            // Any other free pocket lets the game proceed.
            for (int i = 0; i < slots.Length; i++)
            {
                if (i != LockedPocket && slots[i].IsEmpty()) return true;
            }
            // Missing instance data is created and registered before the item is placed.
            if (instanceData == null)
            {
                instanceData = new ItemInstanceData(Guid.NewGuid());
                ItemInstanceDataHandler.AddInstanceData(instanceData);
            }
            Character character = __instance.character;
            // The temp slot takes the item only when it is empty and the character is not
            // climbing; the change is sent to the others by RPC.
            if (__instance.tempFullSlot.IsEmpty() && character != null && !character.data.isClimbingAnything)
            {
                __instance.tempFullSlot.SetItem(prefab, instanceData);
                slot = __instance.tempFullSlot;
                byte[] data = IBinarySerializable.ToManagedArray<InventorySyncData>(
                    new InventorySyncData(__instance.itemSlots, __instance.backpackSlot, __instance.tempFullSlot));
                __instance.photonView.RPC("SyncInventoryRPC", RpcTarget.Others, new object[] { data, false });
                __result = true;
                return false;
            }
            // Otherwise the add fails and nothing is placed.
            slot = null;
            __result = false;
            return false;
        }

        /// <summary>
        /// Reports free space while ignoring the locked pocket; with no other free pocket, the
        /// temporary full slot decides.
        /// </summary>
        public static bool OnHasEmptySlotPrefix(Player __instance, ushort itemID, ref bool __result)
        {
            if (!PocketLocked(__instance)) return true;
            Item prefab;
            if (!ItemDatabase.TryGetItem(itemID, out prefab) || prefab is Backpack) return true;
            ItemSlot[] slots = __instance.itemSlots;
            for (int i = 0; i < slots.Length; i++)
            {
                if (i != LockedPocket && slots[i].IsEmpty())
                {
                    __result = true;
                    return false;
                }
            }
            __result = __instance.tempFullSlot.IsEmpty();
            return false;
        }

        // Dynamite blasts are marked so the injury they deal can be scaled.
        public static void OnDynamiteSourcePrefix(out DynamiteSpawnState __state)
        {
            // Snapshots existing AOE ids, inactive ones included, and opens a dynamite source
            // context.
            __state = null;
            if (!RunState.RunStarted) return;
            var existing = new HashSet<int>();
            foreach (AOE aoe in UnityEngine.Object.FindObjectsOfType<AOE>(true))
                existing.Add(aoe.GetInstanceID());
            __state = new DynamiteSpawnState {
                PreviousDepth = _dynamiteSpawnDepth,
                Existing = existing,
            };
            _dynamiteSpawnDepth++;
        }

        /// <summary>
        /// Runs even if the source threw: it restores the previous depth and tags every AOE created
        /// during the call.
        /// </summary>
        public static Exception OnDynamiteSourceFinalizer(Exception __exception, DynamiteSpawnState __state)
        {
            if (__state == null) return __exception;
            _dynamiteSpawnDepth = __state.PreviousDepth;
            foreach (AOE aoe in UnityEngine.Object.FindObjectsOfType<AOE>(true))
            {
                if (__state.Existing.Contains(aoe.GetInstanceID())) continue;
                if (aoe.GetComponent<DynamiteCardBlast>() == null)
                    aoe.gameObject.AddComponent<DynamiteCardBlast>();
            }
            return __exception;
        }

        /// <summary>
        /// Opens a dynamite context for the fuse and keeps the previous value in __state, so nested
        /// contexts restore correctly.
        /// </summary>
        public static void OnDynamiteFusePrefix(out bool __state)
        {
            __state = _dynamiteBlast;
            _dynamiteBlast = true;
        }
        public static Exception OnDynamiteFuseFinalizer(Exception __exception, bool __state)
        {
            _dynamiteBlast = __state;
            return __exception;
        }

        /// <summary>
        /// A blast counts as dynamite when it happens inside a source call or its AOE carries the
        /// tag.
        /// </summary>
        public static void OnBlastContextPrefix(AOE __instance, out bool __state)
        {
            __state = _dynamiteBlast;
            _dynamiteBlast = _dynamiteSpawnDepth > 0
                || __instance.GetComponent<DynamiteCardBlast>() != null;
        }
        public static Exception OnBlastContextFinalizer(Exception __exception, bool __state)
        {
            _dynamiteBlast = __state;
            return __exception;
        }

        /// <summary>
        /// Both thorn times go through ScaleThornTime.
        /// </summary>
        public static void OnThornInteractTime(ThornOnMe __instance, ref float __result)
        {
            ScaleThornTime(__instance, ref __result);
        }

        public static void OnThornPopOutTime(ThornOnMe __instance, ref float __result)
        {
            ScaleThornTime(__instance, ref __result);
        }

        /// <summary>Scales a thorn's removal time by its character's channel; a zero time passes through.</summary>
        private static void ScaleThornTime(ThornOnMe thorn, ref float time)
        {
            // Times outside a run, non-thorn objects and zero or negative times pass through.
            if (!RunState.RunStarted || thorn == null || !thorn.isThorn || thorn.character == null || time <= 0f) return;
            time *= Effects.ActorChannel(NetSend.ActorOf(thorn.character), Channel.thornRemovalTime);
        }

        /// <summary>
        /// Records the curse level before a revive applies statuses.
        /// </summary>
        public static void OnPostReviveStatusPrefix(CharacterAfflictions afflictions, out float __state)
        {
            __state = -1f;
            if (afflictions == null || !Mine(afflictions.character)) return;
            __state = afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Curse);
        }

        /// <summary>
        /// Recomputes curse after a revive from the before value, the after value and the revive
        /// curse channel, writing only when the result differs.
        /// </summary>
        public static void OnPostReviveStatus(CharacterAfflictions afflictions, float __state)
        {
            if (__state < 0f || afflictions == null || !Mine(afflictions.character)) return;
            float summand = Effects.ActorChannel(NetSend.ActorOf(afflictions.character), Channel.reviveCurse);
            float after = afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Curse);
            float target = EffectMath.RevivalCurse(__state, after, summand);
            if (Mathf.Abs(target - after) > 1e-5f)
                afflictions.SetStatus(CharacterAfflictions.STATUSTYPE.Curse, target, true);
        }

        /// <summary>
        /// Records the death timer of a fully passed-out local character before it advances.
        /// </summary>
        public static void OnCarriedDeathPrefix(Character __instance, out float __state)
        {
            __state = -1f;
            if (Mine(__instance) && !__instance.data.dead && __instance.data.fullyPassedOut)
                __state = __instance.data.deathTimer;
        }

        /// <summary>
        /// Recomputes the advance with the carrier's death-rate multiplier, only while the
        /// character is still alive, passed out and carried by a living carrier.
        /// </summary>
        public static void OnCarriedDeath(Character __instance, float __state)
        {
            if (__state < 0f || !Mine(__instance) || __instance.data.dead || !__instance.data.fullyPassedOut) return;

            Character carrier = __instance.data.carrier;
            if (carrier == null || carrier.data.dead) return;
            float multiplier = Effects.ActorChannel(NetSend.ActorOf(carrier), Channel.carriedDeathRate);
            // The step is the fixed timestep divided by 60.
            __instance.data.deathTimer = EffectMath.CarriedDeathTimer(__state, __instance.data.deathTimer, multiplier, Time.fixedDeltaTime / 60f);
        }

        /// <summary>
        /// Bots never report.
        /// </summary>
        public static void OnPassedOut(Character __instance)
        {
            if (!Mine(__instance) || __instance.isBot) return;
            LocalCards.OnDown(__instance);
        }
        /// <summary>
        /// __state tells the postfix whether the character was already down. On the host, a likely
        /// Eternal Campfire revive holds the end-game check for 8 s.
        /// </summary>
        public static void OnDiedPrefix(Character __instance, out bool __state)
        {
            __state = __instance.data != null && (__instance.data.passedOut || __instance.data.fullyPassedOut);
            if (NetSend.IsHost && EternalReviveLikely(__instance))
            {
                _endGameHoldUntil = Time.time + 8f;
                _endGameRecheck = __instance;
            }
        }
        public static void OnDied(Character __instance, bool __state)
        {
            if (!Mine(__instance) || __instance.isBot) return;
            // A death without a prior pass-out counts as a down first.
            if (!__state) LocalCards.OnDown(__instance);
            LocalCards.OnDeath(__instance);
        }

        // ---- the host's end-game check waits for a likely revive ----

        private static float _endGameHoldUntil;
        /// <summary>
        /// End time of the hold, and the last character whose end-game check was held back.
        /// </summary>
        private static Character _endGameRecheck;

        internal static void ResetEndGameHold()
        {
            _endGameHoldUntil = 0f;
            _endGameRecheck = null;
        }

        /// <summary>
        /// During the hold the check is skipped and the character remembered; later calls replace
        /// it.
        /// </summary>
        public static bool OnCheckEndGamePrefix(Character __instance)
        {
            if (Time.time >= _endGameHoldUntil) return true;
            _endGameRecheck = __instance;
            return false;
        }

        /// <summary>Runs a held end-game check once the hold is over.</summary>
        internal static void TickEndGameHold()
        {
            // Cleared before the call, so a failing check is not repeated.
            if (_endGameRecheck == null || Time.time < _endGameHoldUntil) return;
            Character recheck = _endGameRecheck;
            _endGameRecheck = null;
            try
            {
                recheck.CheckEndGame();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("End-game recheck: " + ex.Message);
            }
        }

        /// <summary>
        /// True when an Eternal Campfire card not yet used this biome belongs
        /// to the victim or to a living holder within its radius.
        /// </summary>
        private static bool EternalReviveLikely(Character victim)
        {
            try
            {
                // Bots and null victims never cause a hold.
                if (victim == null || victim.isBot) return false;
                int actor = NetSend.ActorOf(victim);
                CardSettings s = CardSettings.Current;
                foreach (KeyValuePair<int, List<byte>> kv in Effects.CardsByActor)
                {
                    foreach (byte c in kv.Value)
                    {
                        CardDef d = s.Card(c);
                        if (d == null || d.Ability != "EternalCampfire") continue;
                        // Cards already used in the current biome are ignored.
                        if (Ability_EternalCampfire.Arbiter.UsedInBiome(kv.Key, LocalCards.Biome)) continue;
                        // The victim's own card counts at any distance.
                        if (kv.Key == actor) return true;
                        Character holder;
                        // Another holder must be alive within the card's radius (15 m if unset)
                        // plus 2 m.
                        if (PlayerHandler.TryGetCharacter(kv.Key, out holder)
                            && holder != null && holder.data != null && !holder.data.dead
                            && Vector3.Distance(holder.Center, victim.Center) <= s.Param(d, "radius", 15f) + 2f)
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Remembers who fed the local player while down; the game's method always runs.
        /// </summary>
        public static bool OnFedItemPrefix(Character __instance, int itemPhotonID)
        {
            if (!RunState.RunStarted) return true;
            try
            {
                PhotonView view = PhotonView.Find(itemPhotonID);
                Item item = view != null ? view.GetComponent<Item>() : null;
                if (!Mine(__instance) || (!__instance.data.passedOut && !__instance.data.fullyPassedOut)) return true;
                Character feeder = item != null ? item.trueHolderCharacter : null;
                // Self-feeding is ignored.
                if (feeder == null || feeder == __instance) return true;
                _lastFeederActor = NetSend.ActorOf(feeder);
                _lastFedTime = Time.time;
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Tells the feeder about the revive if the feeding was under 20 s ago, then forgets the
        /// feeder.
        /// </summary>
        public static void OnUnPassedOut(Character __instance)
        {
            if (!Mine(__instance)) return;
            LocalCards.OnRecovered();
            if (_lastFeederActor != int.MinValue && Time.time - _lastFedTime < 20f)
                NetSend.RaiseTo(new RevivedBy { victimActor = NetSend.LocalActor }, _lastFeederActor);
            _lastFeederActor = int.MinValue;
        }

        private static float _lastFedTime;
        private static int _lastFeederActor = int.MinValue;

        /// <summary>
        /// A local player using a respawn chest while revives are allowed credits
        /// Ability_HerosArrival with the first other dead or fully passed-out player found, once
        /// per use.
        /// </summary>
        public static void OnRespawnChestUsedPrefix(Character interactor)
        {
            if (!Mine(interactor)) return;
            bool canStillRevive = true;
            // If the flag cannot be read, revives are assumed possible.
            try { canStillRevive = Ascents.canReviveDead; } catch { }
            if (!canStillRevive) return;
            foreach (Character revived in Character.AllCharacters)
            {
                if (revived == null || revived == interactor || revived.isBot || revived.data == null) continue;
                if (revived.data.dead || revived.data.fullyPassedOut)
                {
                    Ability_HerosArrival.OnRevivedTeammate(NetSend.ActorOf(revived));
                    return;
                }
            }
        }

        /// <summary>
        /// A kill-plane hit on the local player is skipped when the phoenix clause prevents it.
        /// </summary>
        public static bool OnKillPlanePrefix(UnityEngine.Collision other)
        {
            if (other == null || other.collider == null) return true;
            Character victim;
            if (!CharacterRagdoll.TryGetCharacterFromCollider(other.collider, out victim) || !Mine(victim)) return true;
            return !(Ability_PhoenixClause.Owned != null && Ability_PhoenixClause.Owned.TryPreventKillPlane(victim));
        }
    }
}

/*
 * Receives the add-on's network messages and decides, one message at a time, whether to act on
 * each. Host-driven messages such as pick session starts, picks, grants, mirrors, state syncs and
 * revive grants pass through FromHost, while player-driven ones such as penalties, sacrifices,
 * skip flags and revive claims must name the sender as their own actor. Requests for picks, state
 * and revives are handled only when the local side is host. Hello exchanges compare version and
 * settings, warn once per sender and hash, make the host answer with its hello, state and mirror,
 * and let a joiner take on the host's duplicate and drawback rules. Reset clears the per-lobby
 * sets and restores any adopted rules.
 */
using System;
using System.Collections.Generic;
using CampfireCards.Cards;
using CampfireCards.Core;
using CampfireCards.Generated;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace CampfireCards.Net
{
    public static class NetHandlers
    {
        // When the host's special rules (duplicate cards, drawbacks) differ from the joiner's own config, the joiner adopts them for the lobby
        private static bool _hostRulesAdopted;
        /// <summary>
        /// The joiner's own values, saved once before the host's rules overwrite
        /// CardSettings.Current and written back by Reset.
        /// </summary>
        private static bool _localAllowDuplicates;
        private static bool _localDrawbacksEnabled;

        /// <summary>
        /// Charges keyed by sender and the local biome; when TryUse fails, OnBonusStamina treats
        /// the message as a repeat and drops it.
        /// </summary>
        private static readonly PerKeyBiomeCharge _bonusFrom = new PerKeyBiomeCharge();
        /// <summary>
        /// Pairs of (sender, deck hash) already warned about, so repeated hellos with the same hash
        /// warn once, but a changed hash from that sender warns again.
        /// </summary>
        private static readonly HashSet<(int, int)> _warned = new HashSet<(int, int)>();
        /// <summary>
        /// Pairs of (sender, deck hash) the host has already answered with its own hello.
        /// </summary>
        private static readonly HashSet<(int, int)> _answered = new HashSet<(int, int)>();

        /// <summary>
        /// Call when leaving a lobby: it forgets warnings, answers and bonus charges, and undoes
        /// host rule adoption only if it happened.
        /// </summary>
        public static void Reset()
        {
            _bonusFrom.Reset();
            _warned.Clear();
            _answered.Clear();
            if (_hostRulesAdopted)
            {
                _hostRulesAdopted = false;
                CardSettings.Current.AllowDuplicates = _localAllowDuplicates;
                CardSettings.Current.DrawbacksEnabled = _localDrawbacksEnabled;
            }
        }

        /// <summary>
        /// Outside a room or in offline mode every sender counts as host, so local dispatches pass;
        /// in a room only the current master client's actor number matches.
        /// </summary>
        private static bool FromHost(int sender)
        {
            if (PhotonNetwork.OfflineMode || !PhotonNetwork.InRoom) return true;
            Photon.Realtime.Player master = PhotonNetwork.MasterClient;
            return master != null && master.ActorNumber == sender;
        }

        /// <summary>
        /// Without a fingerprint the three arrays go out empty, which makes a receiving joiner skip
        /// rule adoption because its length check fails.
        /// </summary>
        public static Hello MakeHello()
        {
            SettingsFingerprint fp = Deck.Fingerprint;
            return new Hello
            {
                modVersion = Plugin.Version,
                cardCount = Deck.Count,
                deckHash = Deck.Hash,
                rules = fp != null ? fp.Rules : new int[0],
                weights = fp != null ? fp.Weights : new int[0],
                cards = fp != null ? fp.Cards : new int[0]
            };
        }

        public static void OnHello(Hello m, int sender)
        {
            // Skips the local player's own hello, for example one dispatched in-process through
            // NetSend.RaiseTo.
            if (sender == NetSend.LocalActor) return;
            Plugin.Log.LogInfo($"Player {sender} runs Campfire Cards {m.modVersion} ({m.cardCount} cards, settings {m.deckHash:X8})");
            List<string> diff = new List<string>();
            // A version mismatch is reported alone; field-by-field differences are computed only
            // when versions match, hashes differ and a local fingerprint exists.
            if (m.modVersion != Plugin.Version) diff.Add($"mod version {m.modVersion} (yours {Plugin.Version})");
            else if (m.deckHash != Deck.Hash && Deck.Fingerprint != null) diff.AddRange(SettingsFingerprint.Differences(Deck.Fingerprint, m.rules, m.weights, m.cards));
            // Covers a hash mismatch that produced no listed difference, for example when there is
            // no local fingerprint or Differences returns nothing.
            if (m.modVersion == Plugin.Version && m.deckHash != Deck.Hash && diff.Count == 0) diff.Add("card settings");
            if (diff.Count > 0 && _warned.Add((sender, m.deckHash)))
            {
                string name = NetSend.NameOf(sender);
                Plugin.Log.LogWarning($"Campfire Cards settings differ from {name} (actor {sender}): {string.Join("; ", diff)}. " +
                                      "The host deals the cards, but each player's card values apply on their own scout: use the same config.");
                Ui.Hud.Toast(string.Format(Ui_Toast.SettingsTemplate, name, string.Join("; ", diff)), warning: true);
            }

            // Host side: a hello from any other actor gets the host's hello once per hash, plus
            // the current state and mirror whenever they exist.
            if (NetSend.IsHost && !FromHost(sender))
            {
                Hooks.HostAdoptRejoiners();
                // Answer so they know the host has the mod, even when their deck hash already matches
                if (_answered.Add((sender, m.deckHash)))
                    NetSend.RaiseTo(MakeHello(), sender);
                if (Effects.HasAnyState)
                    NetSend.RaiseTo(Effects.BuildStateSync(PickSession.SessionId), sender);
                if (PickSession.HasMirror)
                    NetSend.RaiseTo(PickSession.BuildMirror(), sender);
            }

            // Joiner's turn: adopt the host's special rules for this lobby
            if (!NetSend.IsHost && FromHost(sender) && m.rules != null && m.rules.Length >= 6)
            {
                bool hostDup = m.rules[1] != 0;
                bool hostDrawbacks = m.rules[5] != 0;
                if (hostDup != CardSettings.Current.AllowDuplicates || hostDrawbacks != CardSettings.Current.DrawbacksEnabled)
                {
                    // Remember the joiner's own setting once so returning to the menu restores it
                    if (!_hostRulesAdopted)
                    {
                        _hostRulesAdopted = true;
                        _localAllowDuplicates = CardSettings.Current.AllowDuplicates;
                        _localDrawbacksEnabled = CardSettings.Current.DrawbacksEnabled;
                    }

                    CardSettings.Current.AllowDuplicates = hostDup;
                    CardSettings.Current.DrawbacksEnabled = hostDrawbacks;
                    Plugin.Log.LogInfo($"Host rules adopted for this lobby: duplicate cards {(hostDup ? "on" : "off")}, drawbacks {(hostDrawbacks ? "on" : "off")} (your own config said otherwise).");
                }
            }
        }

        public static void OnPickSessionStart(PickSessionStart m, int sender)
        {
            if (!FromHost(sender)) return;
            PickSession.OnStart(m);
        }

        public static void OnPickRequest(PickRequest m, int sender)
        {
            if (!NetSend.IsHost) return;
            PickSession.HostOnRequest(m, sender);
        }

        public static void OnPickMade(PickMade m, int sender)
        {
            if (!FromHost(sender)) { Plugin.Log.LogWarning($"Ignored PickMade from non-host actor {sender}"); return; }
            PickSession.OnPick(m);
        }

        public static void OnStateSync(StateSync m, int sender)
        {
            if (!FromHost(sender)) return;
            Effects.ApplyStateSync(m);
            // Runs after the state is applied, so the pick session learns that the host already
            // has a run going.
            PickSession.NoteHostRunInProgress();
            Plugin.Verbose($"State sync from {sender}: {m.actors.Length} players");
        }

        /// <summary>
        /// Accepted from any sender; an arrival whose segment is 255 also marks that sender ready
        /// on the host side.
        /// </summary>
        public static void OnArrival(Arrival m, int sender)
        {
            PickSession.RecordArrival(sender, m.segment, m.time);
            if (m.segment == 255) PickSession.HostNoteReady(sender, true);
        }

        public static void OnStateRequest(StateRequest m, int sender)
        {
            if (!NetSend.IsHost) return;
            // Rejoiners are adopted first, so the state sync built next already includes them.
            Hooks.HostAdoptRejoiners();
            NetSend.RaiseTo(Effects.BuildStateSync(PickSession.SessionId), sender);
            if (PickSession.HasMirror) NetSend.RaiseTo(PickSession.BuildMirror(), sender);
        }

        public static void OnSessionMirror(SessionMirror m, int sender)
        {
            if (!FromHost(sender)) return;
            PickSession.ApplyMirror(m);
        }

        public static void OnCardsGranted(CardsGranted m, int sender)
        {
            if (!FromHost(sender)) return;
            PickSession.OnCardsGranted(m);
        }

        public static void OnSessionEnd(SessionEnd m, int sender)
        {
            if (!FromHost(sender)) return;
            PickSession.OnSessionEnd(m);
        }

        public static void OnPickSkipped(PickSkipped m, int sender)
        {
            if (!FromHost(sender)) return;
            PickSession.OnSkipped(m);
        }

        // Only accepted from the actor itself, and only when that player holds Double Deal.
        public static void OnCardPenalty(CardPenalty m, int sender)
        {
            if (m.actor != sender) return;
            if (!Effects.HasAbility(sender, "DoubleDeal")) return;
            // The slot and variant come from the message unchanged; TrySet decides whether they
            // are accepted.
            Effects.Penalties.TrySet(sender, m.slot, m.variant);
        }

        public static void OnCardRewardUsed(CardRewardUsed m, int sender)
        {
            if (!FromHost(sender)) return;
            // Only the Mythic and Book of Bones reward flags are applied; any other value is logged
            // in verbose mode and dropped.
            if (m.flag == Effects.FlagMythicServed || m.flag == Effects.FlagBoneBook)
            {
                Effects.SetFlag(m.actor, m.flag, true);
            }
            else Plugin.Verbose($"CardRewardUsed with unknown flag {m.flag}");
        }

        /// <summary>
        /// Removes a card only when the sender names itself, holds Mountain's Bargain, owns that
        /// card, and the card exists, is not Mythic and is not the bargain card itself.
        /// </summary>
        public static void OnCardSacrificed(CardSacrificed m, int sender)
        {
            if (m.actor != sender) return;
            if (!Effects.HasAbility(m.actor, "MountainsBargain")) return;
            CardDef def = CardSettings.Current.Card(m.cardId);
            if (def == null || def.Rarity == CardRarity.Mythic || def.Ability == "MountainsBargain") return;
            if (!Effects.CardsOf(m.actor).Contains(m.cardId)) return;
            Effects.RemoveCard(m.actor, m.cardId);
            Ui.Hud.Toast(string.Format(Ui_Toast.GaveUpTemplate, m.actor == NetSend.LocalActor ? Ui_Toast.You : NetSend.NameOf(m.actor), def.Name, Deck.NameOfAbility("MountainsBargain")));
        }

        public static void OnSkipNextPick(SkipNextPick m, int sender)
        {
            if (m.actor != sender) return;
            // Sets the skip flag for the sender's own actor; no ability check is made here.
            Effects.SetFlag(m.actor, Effects.FlagSkipNext, true);
        }

        public static void OnReviveRequest(ReviveRequest m, int sender)
        {
            if (!NetSend.IsHost) return;
            // Host-only; the ability decides whether to grant, and the grant comes back through
            // OnReviveGranted.
            Abilities.Ability_EternalCampfire.HostHandle(m, sender);
        }

        public static void OnReviveGranted(ReviveGranted m, int sender)
        {
            if (!FromHost(sender)) return;
            // The grant is always applied to the local character, whichever player it concerns.
            Abilities.Ability_EternalCampfire.OnGranted(Character.localCharacter, m);
        }

        /// <summary>
        /// Absorbs part of another player's injury only when the local player holds Shared Burden,
        /// drawbacks are on, and the sender's character is found nearby.
        /// </summary>
        public static void OnInjuryShare(InjuryShare m, int sender)
        {
            if (sender == NetSend.LocalActor) return;
            if (!Effects.HasAbility(NetSend.LocalActor, "SharedBurden")) return;
            if (!CardSettings.Current.DrawbacksEnabled) return;
            Character local = Character.localCharacter;
            if (local == null) return;
            // Only the nearby caster may spend the pool, so it cannot be fed from the
            // other side of the map
            if (!PlayerHandler.TryGetCharacter(sender, out Character caster) || caster == null) return;
            CardDef def = Array.Find(CardTable.Cards, (CardDef c) => c.Ability == "SharedBurden");
            // Without a card definition, radius 6 and cap 0.10 are used.
            float radius = def != null ? CardSettings.Current.Param(def, "radius", 6f) : 6f;
            float cap = def != null ? CardSettings.Current.Param(def, "cap", 0.10f) : 0.10f;
            // Three units of slack over the radius: with radius 6, a caster 8 units away is
            // accepted and one 9.5 units away is ignored.
            if (Vector3.Distance(caster.Center, local.Center) > radius + 3f)
            {
                Plugin.Verbose($"Ignored Injury share from {sender}: outside the aura");
                return;
            }
            // The amount is clamped: 0.25 with cap 0.10 absorbs 0.10, and a negative amount
            // absorbs 0.
            Abilities.Ability_SharedBurden.Absorb(local, Mathf.Clamp(m.amount, 0f, cap));
        }

        public static void OnBonusStamina(BonusStamina m, int sender)
        {
            Character local = Character.localCharacter;
            if (local == null) return;
            if (sender == NetSend.LocalActor) return;
            if (m.amount <= 0f) return;
            if (!Effects.HasAbility(sender, "HerosArrival")) return;
            // The charge is spent before the cap is computed, so a capped bonus still uses up that
            // sender's charge for this biome.
            if (!_bonusFrom.TryUse(sender, LocalCards.Biome)) { Plugin.Verbose($"Ignored repeated bonus stamina from {sender}"); return; }
            CardDef def = Array.Find(CardTable.Cards, (CardDef c) => c.Ability == "HerosArrival");
            float cap = def != null ? CardSettings.Current.Param(def, "bonus", 1f) : 1f;
            // Bound the applied bonus by the card's own value rather than trusting the
            // requester's amount
            float granted = Mathf.Min(m.amount, cap);
            local.AddExtraStamina(granted);
            Ui.Hud.Toast($"{Deck.NameOfAbility("HerosArrival").ToUpperInvariant()}! {NetSend.NameOf(sender)} revived you: +{Abilities.Ability.Points(granted)} extra stamina");
        }

        public static void OnSpawnItem(SpawnItem m, int sender)
        {
            // Passed to the hook with the sender and no check in this handler.
            Hooks.HostSpawnItem(m, sender);
        }

        public static void OnRevivedBy(RevivedBy m, int sender)
        {
            if (m.victimActor != sender) return; // only the revived himself may claim the card
            Abilities.Ability_HerosArrival.OnRevivedTeammate(m.victimActor);
        }
    }
}

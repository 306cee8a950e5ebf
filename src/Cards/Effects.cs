/*
 * Keeps each actor's card list, pick flags and penalty variants in static dictionaries keyed by
 * actor number, which every caller shares. AddCard, RemoveCard and SetAll edit those lists, tell
 * LocalCards about changes to the local actor, refresh the HUD and raise CollectionChanged.
 * Recompute turns every actor's cards into active mods, using conditions for the local actor and
 * distance for the others. It adds the local actor's penalties, folds the result into Local and
 * then ApplyFields writes it onto the character. BuildStateSync and ApplyStateSync flatten and
 * rebuild the whole state for syncing between players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampfireCards.Core;
using CampfireCards.Generated;
using CampfireCards.Net;
using CampfireCards.Ui;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using CardCondition = CampfireCards.Generated.Condition;

namespace CampfireCards.Cards
{
    /// Per-actor card state and stat composition.
    public static class Effects
    {
        /// <summary>
        /// Raised with the affected actor number after each single add or remove, and once at the
        /// end of SetAll and TransferActorState.
        /// </summary>
        public static Action<int> CollectionChanged;
        /// <summary>
        /// True only while SetAll re-adds cards, so AddCard skips its per-card CollectionChanged
        /// and SetAll raises a single event afterwards.
        /// </summary>
        private static bool _bulkChange;

        /// <summary>
        /// An unknown actor gets an empty list stored for it, so a plain lookup through here makes
        /// HasAnyState true and puts the actor into BuildStateSync.
        /// </summary>
        public static List<byte> CardsOf(int actor)
        {
            if (!CardsByActor.TryGetValue(actor, out var cards))
            {
                cards = new List<byte>();
                CardsByActor[actor] = cards;
            }
            return cards;
        }

        public static readonly PenaltyLedger Penalties = new PenaltyLedger();
        /// <summary>
        /// A list may hold the same id more than once when AllowDuplicates is on and the card is
        /// not Mythic.
        /// </summary>
        public static readonly Dictionary<int, List<byte>> CardsByActor = new Dictionary<int, List<byte>>();
        public static readonly Dictionary<int, byte> PickFlags = new Dictionary<int, byte>();

        public static bool HasAbility(int actor, string ability)
        {
            // Uses TryGetValue, so a query for an unknown actor adds no entry. Card ids missing
            // from the current settings are skipped.
            if (!CardsByActor.TryGetValue(actor, out var cards)) return false;
            foreach (var id in cards)
            {
                var d = CardSettings.Current.Card(id);
                if (d != null && d.Ability == ability) return true;
            }
            return false;
        }

        /// <summary>
        /// Bit values that share one byte per actor. For example, SkipNext and BoneBook together
        /// give 9.
        /// </summary>
        public const byte FlagSkipNext = 1, FlagOfferOne = 2, FlagMythicServed = 4, FlagBoneBook = 8;

        /// <summary>
        /// A missing actor reads as 0 and no entry is added.
        /// </summary>
        public static byte Flags(int actor) => PickFlags.TryGetValue(actor, out var f) ? f : (byte)0;

        public static void SetFlag(int actor, byte flag, bool on = true)
        {
            var f = Flags(actor);
            // Setting ORs the bit in and clearing ANDs with its complement. For example, f = 6
            // with flag 2 cleared gives 4. Either way this writes an entry for the actor.
            PickFlags[actor] = on ? (byte)(f | flag) : (byte)(f & ~flag);
        }

        /// <summary>
        /// live is false when cards are being restored. That skips the once-per-run Mythic check
        /// and the DoubleDown flag, but OnAcquired still runs for the local actor with live =
        /// false.
        /// </summary>
        public static bool AddCard(int actor, byte cardId, bool live = true)
        {
            var cards = CardsOf(actor);
            var def = CardSettings.Current.Card(cardId);
            if (def == null) return false;
            // A Mythic is never doubled inside one actor's list, even when duplicates are allowed.
            if (cards.Contains(cardId) &&
                (!CardSettings.Current.AllowDuplicates || def.Rarity == CardRarity.Mythic))
            {
                Plugin.Log.LogWarning($"Ignored duplicate card {def.Name} for actor {actor}");
                return false;
            }
            // MythicOwner searches every actor, this one included. Because the check runs only for
            // live adds, a restore can put the same Mythic on several actors.
            if (def.Rarity == CardRarity.Mythic && live && MythicOwner(cardId) != int.MinValue)
            {
                Plugin.Log.LogWarning($"Ignored {def.Name} for actor {actor}: a Mythic is once per run");
                return false;
            }
            cards.Add(cardId);
            // Taking DoubleDown live with drawbacks on marks the actor so their next offer shows
            // one card.
            if (live && def.Ability == "DoubleDown" && CardSettings.Current.DrawbacksEnabled)
                SetFlag(actor, FlagOfferOne, true);
            if (actor == NetSend.LocalActor) LocalCards.OnAcquired(def, live);
            Hud.RefreshMyCards();
            if (!_bulkChange) CollectionChanged?.Invoke(actor);
            return true;
        }

        /// <summary>
        /// Removes a single copy. OnRemoved fires only once no copy is left, so a duplicated card
        /// keeps its local effect until its last copy goes.
        /// </summary>
        public static void RemoveCard(int actor, byte cardId)
        {
            var cards = CardsOf(actor);
            // An absent card is a no-op and raises no events.
            if (!cards.Remove(cardId)) return;
            var def = CardSettings.Current.Card(cardId);
            if (actor == NetSend.LocalActor && def != null && !cards.Contains(cardId))
                LocalCards.OnRemoved(def);
            Hud.RefreshMyCards();
            if (!_bulkChange) CollectionChanged?.Invoke(actor);
        }

        /// <summary>
        /// Merges one actor's state into another. The source's cards are appended after the
        /// target's, the penalty lists are concatenated and the flags are ORed (target 1 and source
        /// 4 give 5). The source keeps an empty entry.
        /// </summary>
        public static void TransferActorState(int from, int to)
        {
            if (from == to) return;
            var cards = new List<byte>(CardsOf(to));
            cards.AddRange(CardsOf(from));
            var penalties = new List<byte>(Penalties.Of(to));
            penalties.AddRange(Penalties.Of(from));
            var flags = (byte)(Flags(to) | Flags(from));
            // The merged cards go back in through SetAll and AddCard, so a card held by both
            // actors is dropped as a duplicate unless duplicates are allowed. A Mythic is always
            // kept once.
            CardsByActor[from] = new List<byte>();
            PickFlags[from] = 0;
            Penalties.Restore(from, new List<byte>());
            SetAll(to, cards, flags);
            Penalties.Restore(to, penalties);
            // SetAll has already raised the event for the target, so this second event covers the
            // emptied source.
            CollectionChanged?.Invoke(from);
        }

        /// <summary>
        /// Replaces the actor's cards and overwrites their flags instead of merging them. Every
        /// kept card is re-added through AddCard with live = false, so unknown ids and disallowed
        /// duplicates drop out.
        /// </summary>
        public static void SetAll(int actor, IEnumerable<byte> cards, byte flags)
        {
            // Copied once, so the Contains checks below and the re-add loop see the same items
            // even if the input is lazy or is the actor's current list.
            var restored = cards.ToList();
            if (actor == NetSend.LocalActor)
            {
                // For the local actor, each distinct card that is missing from the new set gets
                // OnRemoved before the list is cleared. Cards that are kept get OnAcquired again
                // through AddCard.
                foreach (var cardId in CardsOf(actor).Distinct().Where(id => !restored.Contains(id)).ToList())
                {
                    var def = CardSettings.Current.Card(cardId);
                    if (def != null) LocalCards.OnRemoved(def);
                }
            }
            CardsByActor[actor] = new List<byte>();
            _bulkChange = true;
            try
            {
                foreach (var cardId in restored) AddCard(actor, cardId, false);
            }
            finally
            {
                // Reset in finally, so an exception in AddCard cannot leave per-card events
                // switched off.
                _bulkChange = false;
            }
            // Written after the re-adds, so the given flags replace whatever state the actor had.
            PickFlags[actor] = flags;
            CollectionChanged?.Invoke(actor);
        }

        /// <summary>
        /// Returns the first actor, in dictionary order, whose list contains the id, or
        /// int.MinValue if none does. It works for any id, not only Mythics.
        /// </summary>
        public static int MythicOwner(byte cardId)
        {
            foreach (var kv in CardsByActor)
                if (kv.Value.Contains(cardId)) return kv.Key;
            return int.MinValue;
        }

        /// <summary>
        /// Collects the Mythic ids held by anyone. Ids unknown to the current settings are skipped.
        /// </summary>
        public static HashSet<byte> ClaimedMythics()
        {
            var claimed = new HashSet<byte>();
            foreach (var kv in CardsByActor)
            {
                foreach (var id in kv.Value)
                {
                    var d = CardSettings.Current.Card(id);
                    if (d != null && d.Rarity == CardRarity.Mythic) claimed.Add(id);
                }
            }
            return claimed;
        }

        /// <summary>
        /// Counts entries, not cards, so an actor left with an empty list still makes this true.
        /// </summary>
        public static bool HasAnyState => CardsByActor.Count > 0;

        // ----- mod recompute over the bag -----

        public static readonly ModResult Local = new ModResult();
        /// <summary>
        /// Holds the mods gathered by the latest Recompute. It is cleared and rebuilt on every
        /// call.
        /// </summary>
        public static IReadOnlyList<ActiveMod> ActiveMods => _mods;

        public static void FoldAlways(ModResult into) => FoldAlwaysOf(NetSend.LocalActor, into);

        /// <summary>
        /// Folds the actor's condition-free mods into the given result, ignoring distance. It
        /// includes teamAndSelf mods but excludes team-only ones, and adds the actor's penalties.
        /// </summary>
        public static void FoldAlwaysOf(int actor, ModResult into)
        {
            var mods = new List<ActiveMod>();
            var settings = CardSettings.Current;
            if (CardsByActor.TryGetValue(actor, out var cards))
            {
                foreach (var id in cards)
                {
                    var def = settings.Card(id);
                    if (def == null) continue;
                    for (int i = 0; i < def.Mods.Length; i++)
                    {
                        var mod = def.Mods[i];
                        // team mods are skipped. self and teamAndSelf mods with an always
                        // condition are kept without any distance check.
                        if (mod.Target == ModTarget.team || mod.When != CardCondition.always) continue;
                        mods.Add(new ActiveMod
                        {
                            CardId = def.Id,
                            ModIndex = i,
                            Channel = mod.Channel,
                            Op = mod.Op,
                            Value = settings.ModValue(def, i),
                            Rarity = def.Rarity
                        });
                    }
                }
            }
            AddPenalties(mods, actor);
            into.Fold(mods, settings);
        }

        /// <summary>
        /// The actor whose SharedBurden card was nearest in the latest Recompute, or int.MinValue
        /// when there is none.
        /// </summary>
        public static int SharedBurdenOwner = int.MinValue;

        /// <summary>
        /// The mod value of that nearest SharedBurden. Each Recompute sets it back to 1 before
        /// searching.
        /// </summary>
        public static float SharedBurdenFactor = 1f;

        /// <summary>
        /// Always evaluated against the local character, whatever card asks. Conditions not listed
        /// here are false.
        /// </summary>
        private static bool Condition(Condition c, Character me, CardDef def)
        {
            var data = me.data;
            var afflictions = me.refs.afflictions;
            switch (c)
            {
                case CardCondition.always:
                    return true;
                case CardCondition.hangingStill:
                    // A magnitude below 0.1 here and a squared magnitude below 0.01 for crouching
                    // set the same stick threshold.
                    return data.isClimbing && me.input.movementInput.magnitude < 0.1f;
                case CardCondition.crouchStill:
                    return data.isCrouching && me.input.movementInput.sqrMagnitude < 0.01f;
                case CardCondition.grounded:
                    return data.isGrounded;
                case CardCondition.injury20:
                    // 0.1999 accepts a status of 20% that has float rounding. poisonAbove20 uses a
                    // strict > 0.2 instead.
                    return afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury) >= 0.1999f;
                case CardCondition.poisonOrSpores20:
                    return afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Poison) >= 0.1999f ||
                           afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Spores) >= 0.1999f;
                case CardCondition.poisonAbove20:
                    return afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Poison) > 0.2f;
                case CardCondition.climbingColdSurface:
                    return data.isClimbing && data.climbMod != null && data.climbMod.applyStatus &&
                           data.climbMod.statusType == CharacterAfflictions.STATUSTYPE.Cold;
                case CardCondition.climbingWithItem:
                    return data.isClimbingAnything && data.currentItem != null;
                case CardCondition.noBackpack:
                    return !WearingBackpack(me);
                case CardCondition.wearingBackpack:
                    return WearingBackpack(me);
                case CardCondition.teammateNear:
                    // The radius comes from the card's "radius" setting, default 6.
                    // separatedFromTeam reads "separation", default 8.
                    return TeammatesWithin(me, CardSettings.Current.Param(def, "radius", 6f)) > 0;
                case CardCondition.noTeammateNear:
                    return TeammatesWithin(me, CardSettings.Current.Param(def, "radius", 6f)) == 0;
                case CardCondition.separatedFromTeam:
                    return TeammatesWithin(me, CardSettings.Current.Param(def, "separation", 8f)) == 0;
                case CardCondition.momentumActive:
                    // These read LocalCards state, so they only describe the local player.
                    return LocalCards.Flag(CardCondition.momentumActive);
                case CardCondition.pulseActive:
                    return LocalCards.Flag(CardCondition.pulseActive);
                default:
                    return false;
            }
        }

        public static bool WearingBackpack(Character c)
        {
            try
            {
                var slot = c.player != null ? c.player.backpackSlot : null;
                // An empty slot, or a backpack type equal to the enum default, counts as no
                // backpack. Any exception also gives false.
                return slot != null && !slot.IsEmpty() && slot.backpackType != default;
            }
            catch
            {
                return false;
            }
        }

        public static int TeammatesWithin(Character me, float radius)
        {
            int count = 0;
            foreach (var c in Character.AllCharacters)
            {
                // Skips the caller, bots, characters without data, and dead characters.
                if (c == null || c == me || c.isBot || c.data == null || c.data.dead) continue;
                // The radius is inclusive and measured between Center points.
                if (Vector3.Distance(c.Center, me.Center) <= radius) count++;
            }
            return count;
        }

        /// <summary>
        /// Binds CharacterAfflictions' "UpdateWeight" by name through Harmony AccessTools, once
        /// when the class initialises. ApplyFields calls it when the weight channels change.
        /// </summary>
        private static readonly Action<CharacterAfflictions> UpdateWeight =
            AccessTools.MethodDelegate<Action<CharacterAfflictions>>(
                AccessTools.Method(typeof(CharacterAfflictions), "UpdateWeight"));

        /// <summary>
        /// Clears all state and Local, then reapplies fields so the character goes back to its
        /// baseline. CollectionChanged is not raised.
        /// </summary>
        public static void Reset()
        {
            LocalCards.Reset();
            CardsByActor.Clear();
            PickFlags.Clear();
            Penalties.Reset();
            Local.Reset();
            SharedBurdenOwner = int.MinValue;
            var me = Character.localCharacter;
            // SharedBurdenFactor is not reset here.
            if (me != null) ApplyFields(me);
            Hud.RefreshMyCards();
        }

        /// <summary>
        /// Composes one channel for any actor from only self-targeted, always-on mods plus that
        /// channel's penalties. An actor with no entry gets the neutral value, 1 for multiplicative
        /// channels and 0 otherwise.
        /// </summary>
        public static float ActorChannel(int actor, Channel channel)
        {
            if (!CardsByActor.TryGetValue(actor, out var cards))
                return ChannelTable.Defs[(int)channel].IsMul ? 1f : 0f;
            var mods = new List<ActiveMod>();
            var settings = CardSettings.Current;
            foreach (var id in cards)
            {
                var def = settings.Card(id);
                if (def == null) continue;
                for (int i = 0; i < def.Mods.Length; i++)
                {
                    var mod = def.Mods[i];
                    if (mod.Channel != channel || mod.Target != ModTarget.self || mod.When != CardCondition.always)
                        continue;
                    mods.Add(new ActiveMod
                    {
                        CardId = def.Id,
                        ModIndex = i,
                        Channel = mod.Channel,
                        Op = mod.Op,
                        Value = settings.ModValue(def, i),
                        Rarity = def.Rarity
                    });
                }
            }
            AddPenalties(mods, actor, channel);
            _scratch.Fold(mods, settings);
            return _scratch[channel];
        }

        /// <summary>
        /// Shared by every ActorChannel call. Only the requested channel's value is read from it
        /// before returning.
        /// </summary>
        private static readonly ModResult _scratch = new ModResult();

        /// Applies the composed stat channels to the character's movement, climbing and weight.
        /// Baselines are captured once per character so repeated calls never compound.
        public static void ApplyFields(Character me)
        {
            if (me == null || me.refs == null || me.refs.movement == null) return;
            // The component is added on the first call and reused afterwards, so the baselines
            // stay on the character.
            var baseline = me.GetComponent<CharacterBaseline>() ?? me.gameObject.AddComponent<CharacterBaseline>();
            var movement = me.refs.movement;
            // The originals are stored once, and later calls scale from them. For example, base
            // jump 10 with jumpHeight 1.2 gives 12, and a later 1.5 gives 15, not 18.
            if (!baseline.Captured)
            {
                baseline.BaseSprintMult = movement.sprintMultiplier;
                baseline.BaseJump = movement.jumpImpulse;
                baseline.BaseSprintStamina = movement.sprintStaminaUsage;
                baseline.Captured = true;
            }
            movement.sprintMultiplier = baseline.BaseSprintMult * Local[Channel.sprintSpeed];
            movement.jumpImpulse = baseline.BaseJump * Local[Channel.jumpHeight];
            movement.sprintStaminaUsage = baseline.BaseSprintStamina * Local[Channel.sprintStamina];

            // Climb speed is pushed as an additive change to climbSpeedMod. For example, a channel
            // of 1.25 gives a delta of 0.25. If 0.1 was applied before, 0.15 is added to each
            // present climbing component.
            float climbDelta = Local[Channel.climbSpeed] - 1f;
            float change = climbDelta - baseline.AppliedClimbDelta;
            if (Mathf.Abs(change) > 1e-05f)
            {
                if (me.refs.climbing != null) me.refs.climbing.climbSpeedMod += change;
                if (me.refs.ropeHandling != null) me.refs.ropeHandling.climbSpeedMod += change;
                if (me.refs.vineClimbing != null) me.refs.vineClimbing.climbSpeedMod += change;
                // Recorded even when some climbing components are null.
                baseline.AppliedClimbDelta = climbDelta;
            }

            // Packs the five weight channels, quantised to thousandths, into one integer that
            // serves only to detect a change. Arithmetic wraps on overflow.
            int weightKey = (int)(Local[Channel.itemWeight] * 1000f) * 31
                            + (int)(Local[Channel.heldItemWeight] * 1000f) * 17
                            + (int)(Local[Channel.carryScoutWeight] * 1000f) * 7;
            weightKey = weightKey * 31
                        + (int)(Local[Channel.totalWeight] * 1000f) * 13
                        + (int)(Local[Channel.backpackItemWeight] * 1000f);
            if (weightKey != baseline.LastWeightKey && me.refs.afflictions != null)
            {
                // Stored before the call, so a failing UpdateWeight is not retried until the key
                // changes.
                baseline.LastWeightKey = weightKey;
                try
                {
                    UpdateWeight(me.refs.afflictions);
                }
                catch
                {
                }
            }
        }

        private static readonly List<ActiveMod> _mods = new List<ActiveMod>();
        /// <summary>
        /// Holds team mods already applied in this Recompute, keyed by card id shifted 8 bits with
        /// the mod index in the low bits. For example, card 3, mod 2 gives 770.
        /// </summary>
        private static readonly HashSet<long> _seenTeamMods = new HashSet<long>();

        // ------------------------------------------------------------- stat channels read by patches

        public static float StatusGainMultiplier(CharacterAfflictions.STATUSTYPE type, bool isFall)
        {
            // Injury uses a composite that depends on whether it came from a fall. Crab, Thorns
            // and GroupEffect share negativeStatusRate, and any other type is unscaled at 1.
            switch (type)
            {
                case CharacterAfflictions.STATUSTYPE.Injury: return StatComposites.Injury(Local, isFall);
                case CharacterAfflictions.STATUSTYPE.Hunger: return StatComposites.StatusGain(Local, Channel.hungerRate);
                case CharacterAfflictions.STATUSTYPE.Cold: return StatComposites.StatusGain(Local, Channel.coldRate);
                case CharacterAfflictions.STATUSTYPE.Hot: return StatComposites.StatusGain(Local, Channel.heatRate);
                case CharacterAfflictions.STATUSTYPE.Poison: return StatComposites.StatusGain(Local, Channel.poisonRate);
                case CharacterAfflictions.STATUSTYPE.Spores: return StatComposites.StatusGain(Local, Channel.sporesRate);
                case CharacterAfflictions.STATUSTYPE.Drowsy: return StatComposites.StatusGain(Local, Channel.drowsyRate);
                case CharacterAfflictions.STATUSTYPE.Curse: return StatComposites.StatusGain(Local, Channel.curseRate);
                case CharacterAfflictions.STATUSTYPE.Crab:
                case CharacterAfflictions.STATUSTYPE.Thorns:
                case CharacterAfflictions.STATUSTYPE.GroupEffect:
                    return Local[Channel.negativeStatusRate];
                default: return 1f;
            }
        }

        public static float NaturalDecayMultiplier(CharacterAfflictions.STATUSTYPE type)
        {
            // Only these four statuses have decay channels. All others return 1.
            switch (type)
            {
                case CharacterAfflictions.STATUSTYPE.Cold: return Local[Channel.coldDecay];
                case CharacterAfflictions.STATUSTYPE.Hot: return Local[Channel.heatDecay];
                case CharacterAfflictions.STATUSTYPE.Poison: return Local[Channel.poisonDecay];
                case CharacterAfflictions.STATUSTYPE.Spores: return Local[Channel.sporesDecay];
                default: return 1f;
            }
        }

        // ------------------------------------------------------------- persistence

        public static StateSync BuildStateSync(int sessionId)
        {
            // Writes one count, one flag byte and one penalty count per actor, with cards and
            // penalties concatenated in actor order. For example, actor 1 holding [4,7] and actor
            // 2 holding [9] give counts [2,1] and cards [4,7,9].
            var actors = new List<int>();
            var counts = new List<byte>();
            var cards = new List<byte>();
            var flags = new List<byte>();
            var penaltyCounts = new List<byte>();
            var penaltyVariants = new List<byte>();
            foreach (var kv in CardsByActor)
            {
                actors.Add(kv.Key);
                // Both the count and the cards are capped at 255, so the byte count always matches
                // the cards emitted.
                counts.Add((byte)Math.Min(255, kv.Value.Count));
                cards.AddRange(kv.Value.Take(255));
                flags.Add(Flags(kv.Key));
                var penalties = Penalties.Of(kv.Key).Take(255).ToList();
                penaltyCounts.Add((byte)penalties.Count);
                penaltyVariants.AddRange(penalties);
            }
            return new StateSync
            {
                actors = actors.ToArray(),
                counts = counts.ToArray(),
                cards = cards.ToArray(),
                pickFlags = flags.ToArray(),
                sessionId = sessionId,
                penaltyCounts = penaltyCounts.ToArray(),
                penaltyVariants = penaltyVariants.ToArray()
            };
        }

        /// <summary>
        /// Walks the concatenated arrays with running indexes. A missing count reads as 0 and
        /// missing flags as 0. The penalty arrays may be null, and actors not in the message keep
        /// their current state.
        /// </summary>
        public static void ApplyStateSync(StateSync m)
        {
            int cardIndex = 0;
            int penaltyIndex = 0;
            for (int i = 0; i < m.actors.Length; i++)
            {
                int count = i < m.counts.Length ? m.counts[i] : 0;
                var cards = new List<byte>();
                for (int k = 0; k < count && cardIndex < m.cards.Length; k++)
                    cards.Add(m.cards[cardIndex++]);
                // The indexes advance by the full count even if AddCard then drops duplicates, so
                // later actors still read their own cards.
                SetAll(m.actors[i], cards, i < m.pickFlags.Length ? m.pickFlags[i] : (byte)0);

                int penaltyCount = m.penaltyCounts != null && i < m.penaltyCounts.Length ? m.penaltyCounts[i] : 0;
                var penalties = new List<byte>();
                for (int k = 0; k < penaltyCount && m.penaltyVariants != null && penaltyIndex < m.penaltyVariants.Length; k++)
                    penalties.Add(m.penaltyVariants[penaltyIndex++]);
                // Penalties are restored after SetAll, replacing the actor's previous penalty
                // list.
                Penalties.Restore(m.actors[i], penalties);
            }
        }

        /// <summary>
        /// Each penalty variant becomes a multiplicative mod on its channel, credited to the
        /// DoubleDeal card with ModIndex -1. Nothing is added when drawbacks are off or no
        /// DoubleDeal card exists. channel restricts the output to one channel for ActorChannel.
        /// </summary>
        private static void AddPenalties(List<ActiveMod> mods, int actor, Channel? channel = null)
        {
            if (!CardSettings.Current.DrawbacksEnabled) return;
            var penalties = Penalties.Of(actor);
            if (penalties.Count == 0) return;
            var doubleDeal = DoubleDealCard();
            if (doubleDeal == null) return;
            foreach (var variant in penalties)
            {
                var penaltyChannel = CardPenaltyRules.ChannelFor(variant);
                if (channel != null && penaltyChannel != channel.Value) continue;
                mods.Add(new ActiveMod
                {
                    CardId = doubleDeal.Id,
                    ModIndex = -1,
                    Channel = penaltyChannel,
                    Op = ModOp.mul,
                    Value = PenaltyValue(doubleDeal, variant),
                    Rarity = doubleDeal.Rarity
                });
            }
        }

        /// <summary>
        /// The setting name depends on the variant. Without a setting, variants 0–2 default to 1.15
        /// and higher ones to 1.2, so variant 3 gives 1.2.
        /// </summary>
        public static float PenaltyValue(CardDef doubleDeal, byte variant) =>
            CardSettings.Current.Param(doubleDeal, CardPenaltyRules.Parameter(variant),
                variant <= 2 ? 1.15f : 1.2f);

        public static CardDef DoubleDealCard()
        {
            // Finds the card by ability in the static table and then resolves it through the
            // current settings, giving null if either lookup fails.
            var def = Array.Find(CardTable.Cards, c => c.Ability == "DoubleDeal");
            return def == null ? null : CardSettings.Current.Card(def.Id);
        }

        public static CardDef DoubleDownCard()
        {
            var def = Array.Find(CardTable.Cards, c => c.Ability == "DoubleDown");
            return def == null ? null : CardSettings.Current.Card(def.Id);
        }

        /// Rebuilds Local from every card currently held by anyone: self-targeted mods when their
        /// condition holds, team-targeted mods only from others and only if within radius, SharedBurden
        /// is the single nearest-other-climber contribution. Then pushes the stat fields onto me.
        public static void Recompute(Character me)
        {
            // Everything Recompute produces is reset here, so holders who have left the range or
            // the game stop contributing.
            _mods.Clear();
            _seenTeamMods.Clear();
            SharedBurdenOwner = int.MinValue;
            SharedBurdenFactor = 1f;
            float nearestBurden = float.MaxValue;
            var settings = CardSettings.Current;
            int localActor = NetSend.LocalActor;
            foreach (var kv in CardsByActor)
            {
                bool isSelf = kv.Key == localActor;
                // Stays at MaxValue for the local actor and for others who are missing or dead, so
                // their team mods never pass a finite radius check.
                float distance = float.MaxValue;
                if (!isSelf && PlayerHandler.TryGetCharacter(kv.Key, out Character other) && other != null &&
                    other.data != null && !other.data.dead)
                    distance = Vector3.Distance(other.Center, me.Center);

                foreach (var id in kv.Value)
                {
                    var def = settings.Card(id);
                    if (def == null) continue;
                    // Read per card with a default of 6, and shared by all of that card's team
                    // mods.
                    float radius = settings.Param(def, "radius", 6f);
                    for (int i = 0; i < def.Mods.Length; i++)
                    {
                        var mod = def.Mods[i];
                        bool active = false;
                        switch (mod.Target)
                        {
                            case ModTarget.self:
                                active = isSelf && Condition(mod.When, me, def);
                                break;
                            case ModTarget.team:
                                // Conditions are not checked for team targets. Only distance
                                // decides, and team mods never apply to their own holder.
                                active = !isSelf && distance <= radius;
                                break;
                            case ModTarget.teamAndSelf:
                                // For the holder, teamAndSelf is active with no condition or
                                // distance check.
                                active = isSelf || distance <= radius;
                                break;
                        }
                        if (!active) continue;
                        if (mod.Target != ModTarget.self)
                        {
                            if (def.Ability == "SharedBurden")
                            {
                                // Strict <, so ties keep the holder met first. The local holder's
                                // distance is MaxValue, which never beats the starting MaxValue,
                                // so only other players can win.
                                if (distance < nearestBurden)
                                {
                                    nearestBurden = distance;
                                    SharedBurdenOwner = kv.Key;
                                    SharedBurdenFactor = settings.ModValue(def, i);
                                }
                                // SharedBurden adds no mod. Only its owner and factor are
                                // recorded.
                                continue;
                            }
                            long key = (long)def.Id << 8 | (uint)i;
                            // Duplicate team mods from several holders apply once. Self mods are
                            // not deduplicated, so duplicated cards stack.
                            if (!_seenTeamMods.Add(key)) continue;
                        }
                        _mods.Add(new ActiveMod
                        {
                            CardId = def.Id,
                            ModIndex = i,
                            Channel = mod.Channel,
                            Op = mod.Op,
                            Value = settings.ModValue(def, i),
                            Rarity = def.Rarity
                        });
                    }
                }
            }
            // Only the local actor's penalties are added, after every card mod.
            AddPenalties(_mods, localActor);
            Local.Fold(_mods, settings);
            ApplyFields(me);
        }
    }
}

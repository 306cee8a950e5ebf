/*
 * Keeps a per-run record, on each client, of which cards each player holds, keyed by cleaned
 * nickname, in a text file under the BepInEx config folder, and on request gives each player in
 * the room back the saved cards they no longer hold. Subscribe ties Save to every card-collection
 * change, and Save writes only after OnRunStarted has marked a run active whose id matches the
 * local run seed. OnRunStarted moves a record left by a different run into a second file, so
 * RestoreAll, which reads both files, can still use it. OnRunEnded deletes both files. Restoring
 * sends one grant event per player to all clients.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using CampfireCards.Core;
using CampfireCards.Generated;
using CampfireCards.Net;
using CampfireCards.Ui;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace CampfireCards.Cards;

// F8 "back to where we were": gives each scout back the cards it had, matched by name. Runs on every client.
// Mythic stays once per run.
public static class RunMemoryFile
{
    /// <summary>
    /// Set by OnRunStarted and cleared by OnRunEnded; while false, Save writes nothing.
    /// </summary>
    static bool _runActive;
    /// <summary>
    /// Run id stamped into the saved file; Save also compares it with LocalCards.RunSeed so a card
    /// change from another run is not written under this id.
    /// </summary>
    static int _activeRun;
    /// <summary>
    /// Unscaled time before which another restore is refused; RestoreAll sets it 3 seconds ahead
    /// only when at least one card was sent.
    /// </summary>
    static float _nextRestore;

    static string RunPath => Path.Combine(BepInEx.Paths.ConfigPath, "selremex.campfirecards.run.txt");
    static string LastRunPath => Path.Combine(BepInEx.Paths.ConfigPath, "selremex.campfirecards.lastrun.txt");

    // Every client records. Save merges with what is on disk: a reconnect can hand us fewer cards than the run held.
    public static void Subscribe() => Effects.CollectionChanged += static _ => Save();

    /// <summary>
    /// A record is kept when its run id equals runId, so rejoining the same run keeps what was
    /// saved. A non-empty record from another run is copied to the last-run file and then removed.
    /// A failed copy or delete is only logged, and the run is still marked active.
    /// </summary>
    public static void OnRunStarted(int runId)
    {
        try
        {
            string raw = ReadSafe(RunPath);
            if (RunMemory.Parse(raw).Count > 0 && RunMemory.RunIdOf(raw) != runId)
            {
                try { File.Copy(RunPath, LastRunPath, overwrite: true); File.Delete(RunPath); }
                catch (Exception ex) { Plugin.Log.LogWarning("Run memory rotate: " + ex.Message); }
            }
        }
        catch (Exception ex) { Plugin.Log.LogWarning("Run memory rotate: " + ex.Message); }

        _activeRun = runId;
        _runActive = true;
    }

    // The player chose to start over, so the memory must not outlive the run.
    public static void OnRunEnded()
    {
        _runActive = false;
        try { File.Delete(RunPath); } catch (Exception ex) { Plugin.Log.LogWarning("Run memory clear: " + ex.Message); }
        try { File.Delete(LastRunPath); } catch (Exception ex) { Plugin.Log.LogWarning("Run memory clear: " + ex.Message); }
    }

    static void Save()
    {
        try
        {
            // Also leaves the file alone between OnRunEnded and the next OnRunStarted.
            if (!_runActive || LocalCards.RunSeed != _activeRun) return;
            int seed = _activeRun;

            // Starts from the record on disk, so players who are absent now keep their saved entry
            // and only players still present are replaced.
            Dictionary<string, string[]> merged = RunMemory.Parse(ReadSafe(RunPath));
            foreach (KeyValuePair<int, List<byte>> kv in Effects.CardsByActor)
            {
                if (kv.Value == null || kv.Value.Count == 0) continue;
                string name = NameFor(kv.Key);
                if (name == null) continue; // not in the room any more, so nothing to restore to
                var keys = new List<string>();
                foreach (byte c in kv.Value)
                {
                    CardDef d = CardSettings.Current.Card(c);
                    if (d != null) keys.Add(d.Key);
                }
                // A player whose card ids all fail to resolve keeps the entry already on disk.
                if (keys.Count > 0) merged[name] = keys.ToArray();
            }
            // An empty result writes nothing, so an existing file is never overwritten with an
            // empty record.
            if (merged.Count > 0) File.WriteAllText(RunPath, RunMemory.Serialize(seed, merged));
        }
        catch (Exception ex) { Plugin.Log.LogWarning("Run memory save: " + ex.Message); }
    }

    public static void RestoreAll()
    {
        try
        {
            // Blocks a second press while the grant events from the last one may still be
            // arriving.
            if (Time.unscaledTime < _nextRestore)
            {
                Hud.Toast("Card restore: already on its way");
                return;
            }

            // Both the previous-run file and the current file are read, so cards saved before a
            // run id change can still be restored.
            Dictionary<string, string[]> saved = RunMemory.Merge(
                RunMemory.Parse(ReadSafe(LastRunPath)), RunMemory.Parse(ReadSafe(RunPath)));
            if (saved.Count == 0) { Hud.Toast("Card restore: no saved run found"); return; }

            // A card still on offer in a live pick stays where it is.
            var busy = new HashSet<byte>();
            if (PickSession.Active)
                foreach (byte c in PickSession.Turns.CardsStillOffered()) busy.Add(c);

            int given = 0, people = 0, skippedOffer = 0;
            Room room = PhotonNetwork.CurrentRoom;
            var who = new List<int>();
            if (room != null) foreach (Photon.Realtime.Player pl in room.Players.Values) if (pl != null) who.Add(pl.ActorNumber);
            // Outside a room, or with an empty player list, only the local player is considered.
            if (who.Count == 0) who.Add(NetSend.LocalActor);

            foreach (int actor in who)
            {
                string name = NameFor(actor);
                // Players whose name cannot be resolved or has no saved entry are skipped.
                if (name == null || !saved.TryGetValue(name, out string[] keys)) continue;

                var held = new List<string>();
                foreach (byte c in Effects.CardsOf(actor))
                {
                    CardDef d = CardSettings.Current.Card(c);
                    if (d != null) held.Add(d.Key);
                }

                var missing = new List<byte>();
                foreach (string key in RunMemory.Missing(keys, held))
                {
                    // A record written by another version can name a card we do not have; it is skipped with a warning.
                    CardDef def = Array.Find(CardTable.Cards, c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
                    // Saved keys are matched to the card table ignoring case.
                    if (def == null) { Plugin.Log.LogWarning($"Card restore: no card with key \"{key}\" (saved by another version?)"); continue; }
                    if (busy.Contains(def.Id)) { skippedOffer++; continue; }
                    if (def.Rarity == CardRarity.Mythic)
                    {
                        int owner = Effects.MythicOwner(def.Id);
                        // The Mythic is withheld only when another player who is in the room now
                        // holds it. If its owner has left, or no owner is recorded (int.MinValue),
                        // it is granted.
                        if (owner != int.MinValue && owner != actor && who.Contains(owner))
                        {
                            Plugin.Log.LogInfo($"Card restore: {name} does not get {Deck.NameOf(def.Id)}: {NetSend.NameOf(owner)} already holds this Mythic this run");
                            continue;
                        }
                    }
                    missing.Add(def.Id);
                }
                if (missing.Count == 0) continue;

                Plugin.Log.LogInfo($"Card restore: {name} gets {string.Join(", ", missing.ConvertAll(Deck.NameOf))}");
                // Sent to all receivers, one event per player, carrying the current pick session
                // id.
                NetSend.Raise(new CardsGranted
                {
                    sessionId = PickSession.SessionId,
                    actor = actor,
                    cards = missing.ToArray(),
                    reason = 9,
                }, ReceiverGroup.All);
                given += missing.Count;
                people++;
            }

            if (given > 0) _nextRestore = Time.unscaledTime + 3f;
            string note = skippedOffer > 0 ? $" ({skippedOffer} on offer in the current pick: press F8 again after it)" : "";
            // For example, 3 cards to one player with 2 held back by a live pick reads "3 cards
            // back to 1 scout (2 on offer in the current pick: press F8 again after it)".
            Hud.Toast(given > 0
                ? $"Card restore: {given} {(given == 1 ? "card" : "cards")} back to {people} {(people == 1 ? "scout" : "scouts")}{note}"
                : "Card restore: everyone already holds their saved cards" + note);
        }
        catch (Exception ex) { Plugin.Log.LogWarning("Card restore: " + ex.Message); }
    }

    /// <summary>
    /// A missing or unreadable file counts as empty text, so callers never see an IO exception from
    /// reading.
    /// </summary>
    static string ReadSafe(string path) { try { return File.Exists(path) ? File.ReadAllText(path) : ""; } catch { return ""; } }

    /// <summary>
    /// The room's player list is tried first, then the local nickname when the actor is the local
    /// player. A name that cleans to empty gives null, so that player is neither saved nor
    /// restored. Any exception also gives null.
    /// </summary>
    static string NameFor(int actor)
    {
        try
        {
            Room room = PhotonNetwork.CurrentRoom;
            if (room != null && room.Players.TryGetValue(actor, out Photon.Realtime.Player p) && p != null && !string.IsNullOrEmpty(p.NickName))
            {
                string n = RunMemory.CleanName(p.NickName);
                // Remember the name exactly as the player set it, and also the cleaned form.
                NetSend.RememberName(p.NickName);
                NetSend.RememberName(n);
                return n.Length > 0 ? n : null;
            }
            if (actor == NetSend.LocalActor && !string.IsNullOrEmpty(PhotonNetwork.NickName))
            {
                string n = RunMemory.CleanName(PhotonNetwork.NickName);
                return n.Length > 0 ? n : null;
            }
        }
        catch { }
        return null;
    }
}

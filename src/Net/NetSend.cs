/*
 * Wraps Photon for the add-on: role and identity checks, display names for toasts, and sending of
 * INetEvent messages. Each send serializes the event with Write and goes out reliably through
 * RaiseRaw to a receiver group, the master client or one actor. A send addressed to the local
 * actor skips the network and is dispatched in-process. Names resolved for display are also
 * collected in a bounded set.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace CampfireCards.Net
{
    public static class NetSend
    {
        /// <summary>
        /// Outside a room or offline, the local player acts as host.
        /// </summary>
        public static bool IsHost => PhotonNetwork.IsMasterClient || PhotonNetwork.OfflineMode || !PhotonNetwork.InRoom;
        /// <summary>
        /// Falls back to actor 1 when there is no local player.
        /// </summary>
        public static int LocalActor => PhotonNetwork.LocalPlayer != null ? PhotonNetwork.LocalPlayer.ActorNumber : 1;
        public static bool IsSolo => PhotonNetwork.OfflineMode || PhotonNetwork.CurrentRoom == null || PhotonNetwork.CurrentRoom.PlayerCount <= 1;

        // Actor number for a character: the owner of its photon view.
        // Falls back to the local actor only for a local character with no network identity.
        public static int ActorOf(Character c)
        {
            // int.MinValue is the "no actor" result for null input or a remote character without
            // an owner; exceptions from the view lookup are swallowed.
            if (c == null) return int.MinValue;
            try
            {
                PhotonView pv = c.photonView;
                if (pv != null && pv.Owner != null) return pv.Owner.ActorNumber;
            }
            catch { }
            return c.IsLocal ? LocalActor : int.MinValue;
        }

        /// <summary>
        /// Tries the character's name, then the room nickname, and otherwise falls back to "You" or
        /// "Player 7" for actor 7; each found name is remembered and has its tags broken.
        /// </summary>
        public static string NameOf(int actor)
        {
            try
            {
                if (PlayerHandler.TryGetCharacter(actor, out Character c) && c != null && ! string.IsNullOrEmpty(c.characterName))
                {
                    RememberName(c.characterName);
                    return NoTags(c.characterName); // characterName may carry rich text for the nameplate
                }
                Room room = PhotonNetwork.CurrentRoom;
                if (room != null && room.Players.TryGetValue(actor, out Photon.Realtime.Player p) && !string.IsNullOrEmpty(p.NickName))
                {
                    RememberName(p.NickName);
                    return NoTags(p.NickName);
                }
            }
            catch { }
            return actor == LocalActor ? "You" : $"Player {actor}";
        }

        // Peers' names collected from the game itself.
        private static readonly HashSet<string> _seenNames = new HashSet<string>();

        public static void RememberName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return;
            name = name.Trim();
            // Names shorter than two characters are ignored, and adding stops once the set holds
            // more than 512 entries.
            if (name.Length < 2 || _seenNames.Count > 512) return;
            _seenNames.Add(name);
            // Both the raw and the tag-broken form are kept, so either spelling is found later.
            _seenNames.Add(NoTags(name));
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the collected set.
        /// </summary>
        public static List<string> SeenNames() => new List<string>(_seenNames);

        // The name goes to text controls (the toasts), and a "<" in a nickname can
        // otherwise flip them into rich-text mode.
        private static string NoTags(string s) =>
            string.IsNullOrEmpty(s) ? s : s.Replace("<", "<\u200B");

        private static void RaiseRaw(byte code, byte[] payload, RaiseEventOptions options)
        {
            // Without a networking client the event is dropped without error.
            if (PhotonNetwork.NetworkingClient == null) return;
            PhotonNetwork.RaiseEvent(code, payload, options, ExitGames.Client.Photon.SendOptions.SendReliable);
        }

        public static void Raise(INetEvent e, ReceiverGroup g)
        {
            RaiseRaw(e.EventCode, e.Write(), new RaiseEventOptions { Receivers = g });
        }

        public static void RaiseToMaster(INetEvent e)
        {
            RaiseRaw(e.EventCode, e.Write(), new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient });
        }

        public static void RaiseTo(INetEvent e, int actor)
        {
            // The local case skips Photon and runs the matching handler right away, with
            // LocalActor as sender.
            if (actor == LocalActor) { NetDispatcher.Dispatch(e.EventCode, e.Write(), LocalActor); return; }
            RaiseRaw(e.EventCode, e.Write(), new RaiseEventOptions { TargetActors = new[] { actor } });
        }
    }
}

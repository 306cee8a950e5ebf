// Stand-in for Photon (PUN, Realtime and ExitGames.Client.Photon), not Photon itself: the members the
// plug-in calls. There is no server. A client joins the one room in this process with
// PhotonNetwork.JoinRoom; the room list is kept in AppDomain data, so clients loaded side by side
// (each in its own AssemblyLoadContext) see the same room. Raised events are queued at each
// receiving client and handed to EventReceived on that client's next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public int Sender;
        public object CustomData;
    }

    public struct SendOptions
    {
        public bool Reliability;
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others, All, MasterClient }
    public static class EventCode { public const byte Leave = 254; }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    public class Player
    {
        public int ActorNumber;
        public string NickName;
        public string UserId;
        public bool IsMasterClient => Photon.Pun.PhotonNetwork.MasterClient == this;
        public bool IsLocal => Photon.Pun.PhotonNetwork.LocalPlayer == this;
    }

    public class Room
    {
        public string Name = "room";
        public Dictionary<int, Player> Players => Photon.Pun.PhotonNetwork.Members().ToDictionary(p => p.ActorNumber);
        public int PlayerCount => Players.Count;
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;
        internal void Receive(EventData e) => EventReceived?.Invoke(e);
    }
}

namespace Photon.Pun
{
    using Player = Photon.Realtime.Player;

    public enum RpcTarget { All, Others, MasterClient }

    public class PhotonView : MonoBehaviour
    {
        static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
        int _viewId;
        public Player Owner;
        public int ViewID { get => _viewId; set { _viewId = value; Views[value] = this; } }
        /// <summary>
        /// A view with no owner counts as mine on every client; in PUN a room object is mine only
        /// on the master client.
        /// </summary>
        public bool IsMine => Owner == null || Owner == PhotonNetwork.LocalPlayer;
        public readonly List<string> SentRpcs = new List<string>();
        public static PhotonView Find(int viewId) => Views.TryGetValue(viewId, out var v) && v != null ? v : null;
        /// <summary>
        /// This only records the method name, and no client runs the method; PUN calls it on the
        /// targeted clients.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters) => SentRpcs.Add(methodName);
    }

    public static class PhotonNetwork
    {
        // One entry per client in the process: actor, nick name, user id and its event queue.
        const string RoomKey = "PhotonStandIn.Room";
        static List<(int actor, string nick, string user, Queue<object[]> inbox)> Shared
        {
            get
            {
                var list = AppDomain.CurrentDomain.GetData(RoomKey) as List<(int, string, string, Queue<object[]>)>;
                if (list == null) AppDomain.CurrentDomain.SetData(RoomKey, list = new List<(int, string, string, Queue<object[]>)>());
                return list;
            }
        }
        static readonly Dictionary<int, Player> _players = new Dictionary<int, Player>();
        static Queue<object[]> _inbox;
        static readonly DateTime _epoch = DateTime.UtcNow;

        public static bool OfflineMode;
        public static string NickName = "";
        public static Player LocalPlayer { get; private set; }
        public static bool InRoom => LocalPlayer != null;
        public static Room CurrentRoom => InRoom ? new Room() : null;
        public static readonly LoadBalancingClient NetworkingClient = new LoadBalancingClient();
        /// <summary>
        /// Each client's clock starts when its own copy of this class loads, so clients do not
        /// share one time as they do with PUN's server time.
        /// </summary>
        public static double Time => (DateTime.UtcNow - _epoch).TotalSeconds;

        internal static IEnumerable<Player> Members()
        {
            foreach (var m in Shared)
            {
                if (!_players.TryGetValue(m.actor, out var p)) _players[m.actor] = p = new Player { ActorNumber = m.actor, UserId = m.user };
                p.NickName = m.nick;
                yield return p;
            }
        }
        public static Player[] PlayerList => InRoom ? Members().ToArray() : new Player[0];
        public static Player MasterClient => InRoom ? Members().OrderBy(p => p.ActorNumber).FirstOrDefault() : null;
        public static bool IsMasterClient => InRoom && MasterClient == LocalPlayer;

        /// <summary>Joins the process-wide room as the next actor number; the first to join is master.</summary>
        public static Player JoinRoom(string nickName, string userId = null)
        {
            NickName = nickName;
            int actor = Shared.Count == 0 ? 1 : Shared.Max(m => m.actor) + 1;
            _inbox = new Queue<object[]>();
            Shared.Add((actor, nickName, userId ?? nickName, _inbox));
            LocalPlayer = Members().First(p => p.ActorNumber == actor);
            return LocalPlayer;
        }

        public static void LeaveRoom()
        {
            if (!InRoom) return;
            RaiseEvent(EventCode.Leave, null, new RaiseEventOptions { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
            Shared.RemoveAll(m => m.actor == LocalPlayer.ActorNumber);
            LocalPlayer = null;
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            int me = LocalPlayer.ActorNumber, master = MasterClient.ActorNumber;
            foreach (var m in Shared)
            {
                bool to = options.TargetActors != null ? options.TargetActors.Contains(m.actor)
                    : options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.Others ? m.actor != me : m.actor == master);
                if (to) m.inbox.Enqueue(new object[] { eventCode, eventContent is byte[] b ? b.Clone() : eventContent, me });
            }
            return true;
        }

        /// <summary>Hands queued events to EventReceived; Engine.Frame calls it once a frame.</summary>
        public static void Dispatch()
        {
            while (_inbox != null && _inbox.Count > 0)
            {
                var e = _inbox.Dequeue();
                NetworkingClient.Receive(new EventData { Code = (byte)e[0], CustomData = e[1], Sender = (int)e[2] });
            }
        }

        public static GameObject InstantiateItemRoom(string prefabName, Vector3 position, Quaternion rotation, bool dummy = false)
        {
            var go = new GameObject(prefabName);
            go.transform.position = position;
            go.AddComponent<Item>();
            return go;
        }
    }
}

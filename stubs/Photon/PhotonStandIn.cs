// Stand-in for Photon's cloud side (the phones' web page and the other players): what the start's phone commands and the tests drive, and the log of what this app sends.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static partial class PhotonStandIn
    {
        public partial class SentEvent
        {
            public byte Code;
            public object Content;
            public int[] TargetActors;
        }

        public partial class SentRpc
        {
            public string Method;
            public RpcTarget Target;
            public object[] Args;
        }

        public static readonly List<SentEvent> SentEvents = new List<SentEvent>();
        public static readonly List<SentRpc> SentRpcs = new List<SentRpc>();
        public static readonly HashSet<string> TakenRoomNames = new HashSet<string>();
        public static bool RefuseConnections;
        public static DisconnectCause RefusalCause = DisconnectCause.ExceptionOnConnect;

        public static Player Join(string nickName, string userId = null, Hashtable props = null)
        {
            Room room = PhotonNetwork.CurrentRoom;
            if (room == null || (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers))
            {
                Log(nickName + " could not join: " + (room == null ? "no room" : "room full"));
                return null;
            }
            var player = room.AddPlayer(new Player(0, nickName, false));
            // Unless a UserId is given, it is made from the nickname and actor number, so "Ana" as
            // actor 2 gets "ana-2".
            player.UserId = userId ?? nickName.ToLowerInvariant() + "-" + player.ActorNumber;
            if (props != null)
            {
                Room.Merge(player.CustomProperties, props);
            }
            Log(player + " joined");
            PhotonNetwork.Enqueue(() => PhotonNetwork.Dispatch<IInRoomCallbacks>(x => x.OnPlayerEnteredRoom(player)));
            return player;
        }

        public static Player Find(string nickName)
        {
            Room room = PhotonNetwork.CurrentRoom;
            return room == null ? null : room.Players.Values.FirstOrDefault(x => !x.IsLocal && x.NickName == nickName);
        }

        public static bool Leave(string nickName)
        {
            Player player = Find(nickName);
            if (player == null)
            {
                return false;
            }
            Leave(player);
            return true;
        }

        public static void Leave(Player player)
        {
            Room room = PhotonNetwork.CurrentRoom;
            if (room == null || !room.Players.Remove(player.ActorNumber))
            {
                return;
            }
            player.RoomReference = null;
            Log(player + " left");
            PhotonNetwork.Enqueue(() => PhotonNetwork.Dispatch<IInRoomCallbacks>(x => x.OnPlayerLeftRoom(player)));
            if (room.MasterClientId == player.ActorNumber && room.Players.Count > 0)
            {
                SetMaster(room.Players.Keys.Min());
            }
        }

        public static void RaiseFromPlayer(Player sender, byte code, object content)
        {
            Log("event " + code + " from " + sender + ": " + Describe(content));
            var data = new EventData { Code = code, CustomData = content, Sender = sender.ActorNumber };
            // The event is delivered to this client whatever targets the sender might have chosen,
            // because no receiver filtering is done.
            PhotonNetwork.Enqueue(() => PhotonNetwork.Dispatch<IOnEventCallback>(x => x.OnEvent(data)));
        }

        public static void SetPlayerProperties(Player player, Hashtable props)
        {
            Room.Merge(player.CustomProperties, props);
            var changed = new Hashtable(props);
            PhotonNetwork.Enqueue(() => PhotonNetwork.Dispatch<IInRoomCallbacks>(x => x.OnPlayerPropertiesUpdate(player, changed)));
        }

        public static void DropConnection(DisconnectCause cause = DisconnectCause.ServerTimeout)
        {
            if (PhotonNetwork.IsConnected)
            {
                PhotonNetwork.Enqueue(() => PhotonNetwork.EndConnection(cause));
            }
        }

        public static Player MakeLocalMaster(string roomName, string nickName)
        {
            EnterRoomDirectly(roomName, nickName);
            return PhotonNetwork.LocalPlayer;
        }

        public static Player JoinAsClient(string roomName, string nickName, string masterNickName)
        {
            var room = new Room(roomName, null);
            var master = room.AddPlayer(new Player(0, masterNickName, false));
            master.UserId = masterNickName.ToLowerInvariant() + "-" + master.ActorNumber;
            EnterRoomDirectly(room, nickName);
            return master;
        }

        public static void SetMaster(int actorNumber)
        {
            Room room = PhotonNetwork.CurrentRoom;
            // No OnMasterClientSwitched callback is dispatched here, unlike PUN, which calls it on
            // in-room callback targets when the master changes.
            room.MasterClientId = actorNumber;
            Player master = room.Players[actorNumber];
            Log("master client is now " + master);
        }

        public static void CallRpcFromPlayer(Player sender, string method, params object[] args)
        {
            Log("rpc " + method + " from " + sender + ": " + Describe(args));
            PhotonNetwork.Enqueue(() =>
            {
                // The first view that has an RPC of that name runs it, whichever view the sender
                // meant, while PUN routes each RPC to the view with the matching view ID.
                var views = PhotonView.Views
                    .Concat(PhotonNetwork.CallbackTargets.OfType<MonoBehaviourPun>().Where(x => x != null).Select(x => x.photonView))
                    .Where(x => x != null)
                    .Distinct()
                    .ToList();
                PhotonView view = views.FirstOrDefault(x => x.HasRpc(method));
                if (view == null)
                {
                    Debug.LogError("[photon] no PhotonView has an RPC named " + method);
                    return;
                }
                view.Execute(method, args, sender);
            });
        }

        public static void Reset()
        {
            PhotonNetwork.ExitRoom();
            PhotonNetwork.State = ClientState.PeerCreated;
            PhotonNetwork.LocalPlayer = new Player(-1, "", true);
            PhotonNetwork.GameVersion = null;
            PhotonNetwork.CallbackTargets.Clear();
            PhotonNetwork.Pending.Clear();
            PhotonView.Views.Clear();
            SentEvents.Clear();
            SentRpcs.Clear();
            TakenRoomNames.Clear();
            RefuseConnections = false;
            RefusalCause = DisconnectCause.ExceptionOnConnect;
        }

        internal static void RecordEvent(byte code, object content, int[] targetActors)
        {
            SentEvents.Add(new SentEvent { Code = code, Content = content, TargetActors = targetActors });
            Log("sent event " + code + " to [" + string.Join(",", targetActors) + "]: " + Describe(content));
        }

        internal static void RecordRpc(string method, RpcTarget target, object[] args)
        {
            SentRpcs.Add(new SentRpc { Method = method, Target = target, Args = args });
            Log("sent rpc " + method + " to " + target + ": " + Describe(args));
        }

        internal static void Log(string line)
        {
            Debug.Log("[photon] " + line);
        }

        internal static string Describe(object content)
        {
            return content is string text ? text : JsonConvert.SerializeObject(content);
        }

        private static void EnterRoomDirectly(string roomName, string nickName)
        {
            EnterRoomDirectly(new Room(roomName, null), nickName);
        }

        private static void EnterRoomDirectly(Room room, string nickName)
        {
            PhotonNetwork.LocalPlayer.NickName = nickName;
            PhotonNetwork.LocalPlayer.UserId = PhotonNetwork.LocalPlayer.UserId ?? nickName.ToLowerInvariant() + "-local";
            PhotonNetwork.EnterRoom(room);
            Log("in room " + room.Name + " as " + PhotonNetwork.LocalPlayer + (PhotonNetwork.IsMasterClient ? " (master)" : ""));
        }
    }
}

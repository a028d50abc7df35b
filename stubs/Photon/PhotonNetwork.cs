// Stand-in for Photon PUN (cloud game server): PhotonNetwork - connect, create and leave rooms, raise events, callbacks delivered on the engine's frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static partial class PhotonNetwork
    {
        internal static readonly List<object> CallbackTargets = new List<object>();
        internal static readonly Queue<Action> Pending = new Queue<Action>();
        internal static ClientState State = ClientState.PeerCreated;
        private static PhotonHandler _handler;

        public static string GameVersion { get; set; }
        public static Room CurrentRoom { get; internal set; }
        public static Player LocalPlayer { get; internal set; } = new Player(-1, "", true);

        public static bool IsConnected
        {
            get { return State != ClientState.PeerCreated && State != ClientState.Disconnected; }
        }

        public static bool InRoom
        {
            get { return CurrentRoom != null; }
        }

        public static bool IsMasterClient
        {
            get { return LocalPlayer.IsMasterClient; }
        }

        /// <summary>
        /// No server is contacted: on a later frame the connection either goes straight to the
        /// master state, or ends with PhotonStandIn.RefusalCause when
        /// PhotonStandIn.RefuseConnections is set. PUN instead reaches the master through the name
        /// server.
        /// </summary>
        public static bool ConnectUsingSettings(AppSettings appSettings)
        {
            if (IsConnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + State);
                return false;
            }
            GameVersion = appSettings.AppVersion ?? GameVersion;
            State = ClientState.ConnectingToMasterServer;
            PhotonStandIn.Log("connecting (app version " + GameVersion + ", region " + appSettings.FixedRegion + ")");
            Enqueue(() =>
            {
                if (PhotonStandIn.RefuseConnections)
                {
                    EndConnection(PhotonStandIn.RefusalCause);
                    return;
                }
                State = ClientState.ConnectedToMasterServer;
                LocalPlayer.UserId = LocalPlayer.UserId ?? Guid.NewGuid().ToString();
                PhotonStandIn.Log("connected to master");
                Dispatch<IConnectionCallbacks>(x => x.OnConnectedToMaster());
            });
            return true;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            if (State != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError("CreateRoom failed. Client is on " + State + " (must be Master Server for matchmaking)");
                return false;
            }
            State = ClientState.Joining;
            roomName = roomName ?? Guid.NewGuid().ToString();
            Enqueue(() =>
            {
                if (State != ClientState.Joining)
                {
                    return;
                }
                // A name fails only if it was put into PhotonStandIn.TakenRoomNames, while PUN
                // learns this from the server.
                if (PhotonStandIn.TakenRoomNames.Contains(roomName))
                {
                    State = ClientState.ConnectedToMasterServer;
                    PhotonStandIn.Log("create room " + roomName + " failed: taken");
                    Dispatch<IMatchmakingCallbacks>(x => x.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                    return;
                }
                EnterRoom(new Room(roomName, roomOptions));
                PhotonStandIn.Log("created room " + roomName);
                Dispatch<IMatchmakingCallbacks>(x => x.OnJoinedRoom());
            });
            return true;
        }

        public static bool LeaveRoom()
        {
            if (!InRoom)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: not in a room.");
                return false;
            }
            State = ClientState.Leaving;
            Enqueue(() =>
            {
                ExitRoom();
                State = ClientState.ConnectedToMasterServer;
                PhotonStandIn.Log("left room");
                // After leaving, only OnConnectedToMaster is called, while PUN also calls
                // OnLeftRoom on matchmaking callbacks.
                Dispatch<IConnectionCallbacks>(x => x.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }
            State = ClientState.Disconnecting;
            Enqueue(() => EndConnection(DisconnectCause.DisconnectByClientLogic));
        }

        public static bool CloseConnection(Player kickPlayer)
        {
            if (!IsMasterClient)
            {
                Debug.LogError("CloseConnection: Only the masterclient can kick another player.");
                return false;
            }
            PhotonStandIn.SentEvents.Add(new PhotonStandIn.SentEvent { Code = 203, TargetActors = new[] { kickPlayer.ActorNumber } });
            PhotonStandIn.Log("close connection of " + kickPlayer);
            // The kicked player is removed from the room here, on a later frame. In PUN this event
            // only asks that client to leave, and the server then drops it.
            Enqueue(() => PhotonStandIn.Leave(kickPlayer));
            return true;
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom || eventCode >= 200)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room and the eventCode is lower than 200.");
                return false;
            }
            var options = raiseEventOptions ?? RaiseEventOptions.Default;
            int[] targets = options.TargetActors ?? CurrentRoom.Players.Keys
                .Where(x => x != LocalPlayer.ActorNumber)
                .ToArray();
            PhotonStandIn.RecordEvent(eventCode, eventContent, targets);
            if (targets.Contains(LocalPlayer.ActorNumber))
            {
                var data = new EventData { Code = eventCode, CustomData = eventContent, Sender = LocalPlayer.ActorNumber };
                Enqueue(() => Dispatch<IOnEventCallback>(x => x.OnEvent(data)));
            }
            return true;
        }

        public static void AddCallbackTarget(object target)
        {
            if (!CallbackTargets.Contains(target))
            {
                CallbackTargets.Add(target);
            }
        }

        public static void RemoveCallbackTarget(object target)
        {
            CallbackTargets.Remove(target);
        }

        internal static void EnterRoom(Room room)
        {
            CurrentRoom = room;
            room.AddPlayer(LocalPlayer);
            State = ClientState.Joined;
        }

        internal static void ExitRoom()
        {
            if (CurrentRoom != null)
            {
                CurrentRoom.Players.Remove(LocalPlayer.ActorNumber);
            }
            CurrentRoom = null;
            LocalPlayer.RoomReference = null;
            LocalPlayer.ActorNumber = -1;
        }

        internal static void EndConnection(DisconnectCause cause)
        {
            ExitRoom();
            State = ClientState.Disconnected;
            PhotonStandIn.Log("disconnected: " + cause);
            Dispatch<IConnectionCallbacks>(x => x.OnDisconnected(cause));
        }

        internal static void Enqueue(Action action)
        {
            Pending.Enqueue(action);
            if (_handler == null)
            {
                var go = new GameObject("PhotonMono");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _handler = go.AddComponent<PhotonHandler>();
            }
        }

        internal static void DispatchPending()
        {
            for (int count = Pending.Count; count > 0 && Pending.Count > 0; count--)
            {
                Pending.Dequeue()();
            }
        }

        internal static void Dispatch<T>(Action<T> call) where T : class
        {
            foreach (object target in CallbackTargets.ToArray())
            {
                if (target is UnityEngine.Object unityObject && unityObject == null)
                {
                    CallbackTargets.Remove(target);
                    continue;
                }
                if (target is T callbacks && CallbackTargets.Contains(target))
                {
                    call(callbacks);
                }
            }
        }
    }

    public partial class PhotonHandler : MonoBehaviour
    {
        private void Update()
        {
            PhotonNetwork.DispatchPending();
        }
    }
}

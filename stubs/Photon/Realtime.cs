// Stand-in for Photon Realtime (cloud game server client): Player, Room, options, causes and the callback interfaces.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public partial class Player
    {
        internal Room RoomReference;

        public Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public string UserId { get; internal set; }
        public bool IsLocal { get; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        public bool IsMasterClient
        {
            get { return RoomReference != null && RoomReference.MasterClientId == ActorNumber; }
        }

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            Room.Merge(CustomProperties, propertiesToSet);
            if (RoomReference == null)
            {
                return true;
            }
            PhotonStandIn.Log("player properties " + this + " " + PhotonStandIn.Describe(propertiesToSet));
            var changed = new Hashtable(propertiesToSet);
            PhotonNetwork.Enqueue(() => PhotonNetwork.Dispatch<IInRoomCallbacks>(x => x.OnPlayerPropertiesUpdate(this, changed)));
            return true;
        }

        public override string ToString()
        {
            return $"#{ActorNumber:00} '{NickName}'";
        }
    }

    public partial class Room
    {
        internal int NextActorNumber = 1;

        public Room(string name, RoomOptions options)
        {
            Name = name;
            MaxPlayers = options == null ? 0 : options.MaxPlayers;
        }

        public string Name { get; }
        public int MaxPlayers { get; set; }
        public int MasterClientId { get; internal set; }
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public Hashtable CustomProperties { get; } = new Hashtable();

        public int PlayerCount
        {
            get { return Players.Count; }
        }

        /// <summary>
        /// Unlike Photon Realtime, where the change goes through the server and raises
        /// OnRoomPropertiesUpdate, this stub only merges the keys locally and logs them, and no
        /// callback follows.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            Merge(CustomProperties, propertiesToSet);
            PhotonStandIn.Log("room properties " + PhotonStandIn.Describe(propertiesToSet));
            return true;
        }

        internal Player AddPlayer(Player player)
        {
            player.ActorNumber = NextActorNumber++;
            player.RoomReference = this;
            Players[player.ActorNumber] = player;
            if (MasterClientId == 0)
            {
                MasterClientId = player.ActorNumber;
            }
            return player;
        }

        internal static void Merge(Hashtable target, Hashtable source)
        {
            foreach (var pair in source)
            {
                if (pair.Value == null)
                {
                    target.Remove(pair.Key);
                }
                else
                {
                    target[pair.Key] = pair.Value;
                }
            }
        }
    }

    public partial class RoomOptions
    {
        public int MaxPlayers { get; set; }
        public bool PublishUserId { get; set; }
    }

    public partial class AppSettings
    {
        public string AppIdRealtime;
        public string AppVersion;
        public string FixedRegion;
    }

    public partial class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();

        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    /// <summary>
    /// Only Others is defined here; Photon's ReceiverGroup also has All and MasterClient.
    /// </summary>
    public enum ReceiverGroup : byte
    {
        Others = 0,
    }

    public enum ClientState
    {
        PeerCreated,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        Joining,
        Joined,
        Leaving,
        Disconnecting,
        Disconnected,
    }

    /// <summary>
    /// Photon's DisconnectCause has many more causes than these three.
    /// </summary>
    public enum DisconnectCause
    {
        ExceptionOnConnect,
        ServerTimeout,
        DisconnectByClientLogic,
    }

    public interface IConnectionCallbacks
    {
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
    }

    /// <summary>
    /// Declares three of the five callbacks of Photon's IInRoomCallbacks; OnRoomPropertiesUpdate
    /// and OnMasterClientSwitched are absent.
    /// </summary>
    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}

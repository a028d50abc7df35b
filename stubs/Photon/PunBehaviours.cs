// Stand-in for Photon PUN (cloud game server): MonoBehaviourPun(Callbacks), PhotonView with RPCs run by reflection, PunRPC, RpcTarget, PhotonMessageInfo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public partial class PunRPC : Attribute
    {
    }

    /// <summary>
    /// Only two targets exist here, while PUN also has Others and the buffered and via-server
    /// targets.
    /// </summary>
    public enum RpcTarget
    {
        All,
        MasterClient,
    }

    public partial struct PhotonMessageInfo
    {
        public PhotonMessageInfo(Player player)
        {
            Sender = player;
        }

        public Player Sender { get; }
    }

    public partial class PhotonView : MonoBehaviour
    {
        internal static readonly List<PhotonView> Views = new List<PhotonView>();

        private void Awake()
        {
            Register(this);
        }

        private void OnDestroy()
        {
            Views.Remove(this);
        }

        internal static void Register(PhotonView view)
        {
            if (!Views.Contains(view))
            {
                Views.Add(view);
            }
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogWarning("RPC method " + methodName + " shouldn't be called when not in a room.");
                return;
            }
            PhotonStandIn.RecordRpc(methodName, target, parameters);
            // No other client runs the call, which is only recorded. It runs on this client for
            // All, and for MasterClient only when this client is master.
            if (target == RpcTarget.All || PhotonNetwork.IsMasterClient)
            {
                Execute(methodName, parameters, PhotonNetwork.LocalPlayer);
            }
        }

        internal bool HasRpc(string methodName)
        {
            return FindRpcs(methodName).Any();
        }

        internal void Execute(string methodName, object[] parameters, Player sender)
        {
            parameters = parameters ?? new object[0];
            bool found = false;
            foreach (var (component, method) in FindRpcs(methodName))
            {
                var declared = method.GetParameters();
                object[] args = parameters;
                if (declared.Length == parameters.Length + 1 && declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo))
                {
                    args = parameters.Concat(new object[] { new PhotonMessageInfo(sender) }).ToArray();
                }
                if (declared.Length != args.Length)
                {
                    continue;
                }
                found = true;
                method.Invoke(component, args);
            }
            if (!found)
            {
                Debug.LogError("PhotonView on " + gameObject.name + " has no (fitting) method \"" + methodName + "\" marked with the [PunRPC](C#) attribute! Args: " + PhotonStandIn.Describe(parameters));
            }
        }

        private IEnumerable<(MonoBehaviour, MethodInfo)> FindRpcs(string methodName)
        {
            foreach (var component in GetComponents<MonoBehaviour>())
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                foreach (var method in component.GetType().GetMethods(flags))
                {
                    if (method.Name == methodName && method.IsDefined(typeof(PunRPC), true))
                    {
                        yield return (component, method);
                    }
                }
            }
        }
    }

    public partial class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView _pvCache;

        public PhotonView photonView
        {
            get
            {
                if (_pvCache == null)
                {
                    _pvCache = GetComponent<PhotonView>();
                    if (_pvCache == null)
                    {
                        // A missing PhotonView is added here, while PUN's getter only looks one
                        // up, also on parents, and gives null if none is found.
                        _pvCache = gameObject.AddComponent<PhotonView>();
                    }
                    PhotonView.Register(_pvCache);
                }
                return _pvCache;
            }
        }
    }

    public partial class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        public virtual void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        public virtual void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnDisconnected(DisconnectCause cause)
        {
        }

        public virtual void OnCreateRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnJoinedLobby()
        {
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }

        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
        {
        }
    }
}

/*
 * Plain stand-in for the network library (Photon PUN), offline: this client is the master unless
 * set otherwise. PhotonView.RPC runs the [PunRPC] methods of that name on the view's game object
 * when the target includes this client, and keeps the buffered ones as the server would for
 * players who join later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public readonly struct BufferedRpc
    {
        public readonly PhotonView View;
        public readonly string MethodName;
        public readonly object[] Parameters;

        public BufferedRpc(PhotonView view, string methodName, object[] parameters)
        {
            View = view;
            MethodName = methodName;
            Parameters = parameters;
        }
    }

    public static class PhotonNetwork
    {
        public static bool IsMasterClient { get; set; } = true;

        /// <summary>The buffered RPCs the server keeps for players who join later.</summary>
        public static readonly List<BufferedRpc> BufferedRpcs = new List<BufferedRpc>();
    }

    public class PhotonView : MonoBehaviour
    {
        private MonoBehaviour[] _rpcBehaviours;

        public bool isRuntimeInstantiated { get; set; }

        public static PhotonView Get(Component component) => component.GetComponent<PhotonView>();

        /// <summary>Rebuilds the list of behaviours that RPCs are sent to; PUN caches it.</summary>
        public void RefreshRpcMonoBehaviourCache() => _rpcBehaviours = gameObject.GetComponents<MonoBehaviour>();

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered)
                PhotonNetwork.BufferedRpcs.Add(new BufferedRpc(this, methodName, parameters));
            bool toThisClient = target == RpcTarget.All || target == RpcTarget.AllBuffered
                || (target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient);
            if (!toThisClient) return;
            if (_rpcBehaviours == null) RefreshRpcMonoBehaviourCache();
            foreach (MonoBehaviour mb in _rpcBehaviours)
            {
                MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == methodName && x.GetCustomAttribute<PunRPC>() != null);
                m?.Invoke(mb, parameters);
            }
        }
    }
}

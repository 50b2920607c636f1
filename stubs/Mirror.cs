// Stand-in for Mirror in host mode: the server and the local client are one process, so commands
// and target RPCs run as plain calls and SyncVars are plain fields. No transport, no code weaver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    public class ServerAttribute : Attribute { }

    public class TargetRpcAttribute : Attribute { }

    public class SyncVarAttribute : Attribute { }

    public class SceneAttribute : Attribute { }

    public class NetworkConnection
    {
        public int connectionId { get; set; }
        public NetworkIdentity identity { get; set; }
    }

    public class NetworkConnectionToClient : NetworkConnection { }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public bool isOwned => connectionToClient != null && connectionToClient == NetworkClient.connection;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public uint netId => netIdentity.netId;
        public bool isOwned => netIdentity.isOwned;
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        protected virtual void OnValidate() { }
    }

    /// <summary>
    /// An empty class in this stub; Mirror's NetworkManager starts and runs the server and the
    /// client.
    /// </summary>
    public class NetworkManager : MonoBehaviour { }

    public static class NetworkServer
    {
        private static uint _lastNetId;
        public static bool active { get; set; }
        public static Dictionary<uint, NetworkIdentity> spawned { get; } = new Dictionary<uint, NetworkIdentity>();

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = ++_lastNetId;
            identity.connectionToClient = ownerConnection;
            spawned[identity.netId] = identity;
            foreach (NetworkBehaviour behaviour in obj.Components.OfType<NetworkBehaviour>().ToList()) behaviour.OnStartClient();
        }

        public static void Destroy(GameObject obj)
        {
            foreach (NetworkBehaviour behaviour in obj.Components.OfType<NetworkBehaviour>().ToList()) behaviour.OnStopClient();
            spawned.Remove(obj.GetComponent<NetworkIdentity>().netId);
            UnityEngine.Object.Destroy(obj);
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; set; }
        public static NetworkConnection connection { get; set; }
        /// <summary>
        /// The client's table is the server's own dictionary in this stub, so both sides see the
        /// same entries; Mirror keeps a separate dictionary for the client.
        /// </summary>
        public static Dictionary<uint, NetworkIdentity> spawned => NetworkServer.spawned;
    }

    public class SyncDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
        public Action<TKey> OnAdd;
        public Action<TKey, TValue> OnSet;
        public Action<TKey, TValue> OnRemove;
        public Action OnClear;

        public ICollection<TKey> Keys => _items.Keys;
        public ICollection<TValue> Values => _items.Values;

        public void Add(TKey key, TValue value)
        {
            _items.Add(key, value);
            OnAdd?.Invoke(key);
        }

        public bool Remove(TKey key)
        {
            if (!_items.Remove(key, out TValue old)) return false;
            OnRemove?.Invoke(key, old);
            return true;
        }

        public void Clear()
        {
            OnClear?.Invoke();
            _items.Clear();
        }

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

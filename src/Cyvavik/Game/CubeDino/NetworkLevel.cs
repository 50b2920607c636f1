/*
 * Keeps the identities connected to one level and moves an identity between levels.
 * SrvConnectToScene takes the identity off this level's list, firing OnServerDisconnect only if it
 * was there, then adds it to the level whose netId is given and fires that level's
 * OnServerConnect.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Cyvavik.Game.CubeDino
{
    /// <summary>
    /// One per scene: the identities connected to it. SceneId is the level's own netId.
    /// </summary>
    public class NetworkLevel : NetworkBehaviour
    {
        public List<NetworkIdentity> Connections = new List<NetworkIdentity>();
        public uint SceneId => netId;

        public UnityEvent<NetworkIdentity> OnServerConnect = new UnityEvent<NetworkIdentity>();
        public UnityEvent<NetworkIdentity> OnServerDisconnect = new UnityEvent<NetworkIdentity>();

        [Server]
        public void SrvConnectToScene(NetworkIdentity networkIdentity, uint sceneId)
        {
            if (Connections.Remove(networkIdentity))
                OnServerDisconnect.Invoke(networkIdentity);

            // sceneId must be the netId of a spawned object that carries a NetworkLevel, or this
            // lookup fails.
            NetworkLevel level = NetworkServer.spawned[sceneId].GetComponent<NetworkLevel>();
            level.Connections.Add(networkIdentity);
            level.OnServerConnect.Invoke(networkIdentity);
        }
    }
}

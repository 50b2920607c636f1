/*
 * On the server, ties a Round to its level's events. Each identity that connects gets a Player
 * copied from the prefab, named after its Profile, spawned with that identity's connection as
 * owner, and recorded in Players. Each disconnect destroys the recorded Player. SrvStartRound only
 * fires OnServerStartRound, which Program ties to the day cycle.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Cyvavik.Game.CubeDino
{
    /// <summary>
    /// Spawns a Player for each identity that joins the level and removes it when it leaves.
    /// Players maps connectionId to the Player's netId.
    /// </summary>
    public class Round : NetworkBehaviour
    {
        [Inject] public NetworkLevel NetworkLevel;
        [SerializeField] private Player _playerPrefab;

        public SyncDictionary<int, uint> Players = new SyncDictionary<int, uint>();

        public UnityEvent OnServerStartRound = new UnityEvent();
        public UnityEvent<NetworkIdentity> OnServerSpawnPlayer = new UnityEvent<NetworkIdentity>();

        private void Start()
        {
            if (NetworkServer.active)
            {
                NetworkLevel.OnServerConnect.AddListener(SrvSpawnPlayer);
                NetworkLevel.OnServerDisconnect.AddListener(SrvRemovePlayer);
            }
        }

        [Server]
        public void SrvStartRound()
        {
            OnServerStartRound.Invoke();
        }

        [Server]
        private void SrvSpawnPlayer(NetworkIdentity networkIdentity)
        {
            // The joining identity needs a Profile and a connection; Connect gives it both.
            Player player = Instantiate(_playerPrefab);
            player.Name = networkIdentity.GetComponent<Profile>().Name;
            NetworkServer.Spawn(player.gameObject, networkIdentity.connectionToClient);

            // The netId exists only after Spawn, so the entry is added after it. Add fails on a
            // connection id that already has an entry.
            Players.Add(networkIdentity.connectionToClient.connectionId, player.netId);
            OnServerSpawnPlayer.Invoke(player.netIdentity);
        }

        [Server]
        private void SrvRemovePlayer(NetworkIdentity networkIdentity)
        {
            int connectionId = networkIdentity.connectionToClient.connectionId;
            // An identity with no recorded Player is ignored, for example one that connected
            // before Start hooked these events.
            if (!Players.TryGetValue(connectionId, out uint playerId)) return;

            Players.Remove(connectionId);
            NetworkServer.Destroy(NetworkServer.spawned[playerId].gameObject);
        }
    }
}

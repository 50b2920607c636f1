/*
 * Marks a level as a room with a code and a player cap. On the server, each connect to its level
 * makes the lobby recheck that code. Leaving moves the identity back to the lobby's level through
 * this level, so this level's disconnect event fires.
 */
using Mirror;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Cyvavik.Game.CubeDino
{
    /// <summary>
    /// Sits on the room scene's NetworkLevel; the lobby fills in Lobby, Code and Scene.
    /// </summary>
    public class Room : NetworkBehaviour
    {
        public Lobby Lobby;
        public string Code;
        public Scene Scene;
        public int MaxPlayers = 4;

        public NetworkLevel NetworkLevel => GetComponent<NetworkLevel>();
        /// <summary>
        /// With MaxPlayers 4, the fourth connection makes the room full.
        /// </summary>
        public bool IsFull => NetworkLevel.Connections.Count >= MaxPlayers;

        private void Start()
        {
            if (NetworkServer.active)
                NetworkLevel.OnServerConnect.AddListener(identity => Lobby.SrvCheckOnline(Code));
        }

        [Server]
        public void SrvLeaveRoom(NetworkIdentity networkIdentity)
        {
            NetworkLevel.SrvConnectToScene(networkIdentity, Lobby.NetworkLevel.SceneId);
            Lobby.SrvCheckOnline(Code);
        }
    }
}

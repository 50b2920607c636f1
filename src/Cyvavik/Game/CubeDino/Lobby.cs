/*
 * Server-side matchmaking for rooms, each loaded as a networked sub-scene and keyed by a
 * four-character code. Client calls (Connect, Create) send commands carrying the caller's
 * identity. The server checks the sender, then the Srv methods create, join or remove rooms. Rooms
 * holds every room, and ActiveRooms holds only the public ones open to random joining.
 * SrvCheckOnline keeps both in step with occupancy.
 */
using Mirror;
using System.Linq;
using UnityEngine;
using Zenject;
using UnityEngine.SceneManagement;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Cyvavik.Game.CubeDino
{
    public class Lobby : NetworkBehaviour
    {        
        [Inject] public DiContainer _diContainer;
        [Inject] public NetworkManager _networkManager;

        /// <summary>
        /// Scene path used as the template for every room's sub-scene.
        /// </summary>
        [Scene] public string Room; 

        public System.Collections.Generic.Dictionary<string, Room> ActiveRooms = new System.Collections.Generic.Dictionary<string, Room>();
        public System.Collections.Generic.Dictionary<string, Room> Rooms = new System.Collections.Generic.Dictionary<string, Room>();

        /// <summary>
        /// Draws length characters at random from the 21-letter alphabet. Random.Range excludes its
        /// upper bound here, so the index runs from 0 to 20.
        /// </summary>
        public static string RandomString(int length)
        {
            const string characters = "ACDEFHJKLMNPTUXYZ2379";
            return new string(Enumerable.Repeat(characters, length).Select(s => s[Random.Range(0, s.Length)]).ToArray());
        }

        [Inject] public NetworkLevel NetworkLevel;

        public void Connect()
        {
            CmdOpen(NetworkClient.connection.identity, NetworkClient.connection as NetworkConnectionToClient);
        }

        [Command(requiresAuthority = false)] 
        private void CmdOpen(NetworkIdentity networkIdentity, NetworkConnectionToClient sender = null)
        {
            // The commands skip the authority check, so this line keeps a client from acting for
            // an identity that another connection owns.
            if (networkIdentity.connectionToClient != sender) return;
            SrvOpen(networkIdentity);
        }

        [Server]
        public void SrvOpen(NetworkIdentity networkIdentity)
        {
            // With no public room open, a random join creates a new public room, and SrvCreate
            // then joins the caller to it.
            if (ActiveRooms.Count <= 0)
            {
                SrvCreate(networkIdentity, false);
                return;
            }

            // Picks uniformly among public rooms. Full rooms are expected to have left ActiveRooms
            // through SrvCheckOnline.
            Room room = ActiveRooms.ElementAt(Random.Range(0, ActiveRooms.Count)).Value;
            NetworkLevel.SrvConnectToScene(networkIdentity, room.NetworkLevel.SceneId);
        }

        public void Connect(string code)
        {
            CmdOpen(NetworkClient.connection.identity, code, NetworkClient.connection as NetworkConnectionToClient);
        }

        [Command(requiresAuthority = false)]
        private void CmdOpen(NetworkIdentity networkIdentity, string code, NetworkConnectionToClient sender = null)
        {
            if (networkIdentity.connectionToClient != sender) return;
            SrvOpen(networkIdentity, code);
        }

        [Server] 
        public void SrvOpen(NetworkIdentity networkIdentity, string code)
        {
            // A join by code is ignored when the code is empty, unknown or belongs to a full room.
            if (string.IsNullOrEmpty(code)) return;
            if (!Rooms.ContainsKey(code)) return;
            if (Rooms[code].IsFull) return;
            NetworkLevel.SrvConnectToScene(networkIdentity, Rooms[code].NetworkLevel.SceneId);
        }

        public void Create()
        {
            Create(false);
        }

        public void Create(bool isPrivate)
        {
            CmdCreate(NetworkClient.connection.identity, isPrivate, NetworkClient.connection as NetworkConnectionToClient);
        }

        [Command(requiresAuthority = false)]
        private void CmdCreate(NetworkIdentity networkIdentity, bool isPrivate, NetworkConnectionToClient sender = null)
        {
            if (networkIdentity.connectionToClient != sender) return;
            SrvCreate(networkIdentity, isPrivate);
        }

        [Server]
        public void SrvCreate(NetworkIdentity networkIdentity, bool isPrivate) 
        {
            // Four characters from 21 give 194481 possible codes. The loop checks at most five
            // times and stops at the first unused code.
            string code = RandomString(4);
            for(int i = 0; i < 5; i++)
            {
                if (!Rooms.ContainsKey(code)) break;
                code = RandomString(4);
            }

            // The room is registered only after the sub-scene finishes loading, inside this
            // callback. The callback captures code and isPrivate.
            _networkManager.LoadSubScene(Room, (scene, networkLevel) =>
            {
                Room room = networkLevel.gameObject.GetComponent<Room>();
                // The Room on the level's object gets a back-reference to this lobby, its code and
                // its scene, for later removal.
                room.Lobby = this;
                room.Code = code;
                room.Scene = scene;

                Rooms.Add(code, room);
                if (!isPrivate) ActiveRooms.Add(code, room);
                
                // The creator joins through the code path, so the IsFull check applies to them
                // too.
                SrvOpen(networkIdentity, code);
            });
        }

        [Server]
        public void SrvCheckOnline(string code)
        {
            if (!Rooms.ContainsKey(code)) return;
            // A full room is delisted from random matching but stays reachable by code.
            if (Rooms[code].IsFull) ActiveRooms.Remove(code);
            // A room with no connections is unloaded and forgotten.
            if (Rooms[code].NetworkLevel.Connections.Count < 1) SrvRemove(code);
        }

        [Server]
        public void SrvRemove(string code)
        {
            // Removes the code from both maps and unloads the room's scene. An unknown code does
            // nothing.
            if (ActiveRooms.ContainsKey(code)) ActiveRooms.Remove(code);
            if (!Rooms.ContainsKey(code)) return;
            _networkManager.UnloadSubScene(Rooms[code].Scene);
            Rooms.Remove(code);
        }
    }   
}

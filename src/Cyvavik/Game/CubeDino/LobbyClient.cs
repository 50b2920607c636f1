/*
 * UI-facing entry points that forward private creation, joining by code and random joining to the
 * Lobby.
 */
using Mirror;
using UnityEngine;
using Zenject;
using UnityEngine.SceneManagement;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Cyvavik.Game.CubeDino
{
    public class LobbyClient : NetworkBehaviour
    {
        [SerializeField] Lobby Lobby;

        /// <summary>
        /// Starts empty, so ConnectByCode before a code is set is ignored by the server.
        /// </summary>
        string _code = "";
        public string Code { get => _code; set => _code = value; } 

        public void CreatePrivate()
        {
            Lobby.Create(true);
        }

        public void ConnectByCode()
        {
            Lobby.Connect(Code);
        }

        public void ConnectRandom()
        {
            Lobby.Connect();
        }
    }
}

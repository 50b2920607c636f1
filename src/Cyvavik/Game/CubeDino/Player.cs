/*
 * Per-player state held in SyncVars: name, ghost flag and ready flag. Values set on the server
 * replicate to clients.
 */
using Mirror;
using UnityEngine;

namespace Cyvavik.Game.CubeDino
{
    public class Player : NetworkBehaviour
    {
        [SerializeField, SyncVar] string _name;
        public string Name { get => _name; set => _name = value; }

        [SerializeField, SyncVar] bool _isGhost;
        public bool IsGhost { get => _isGhost; set => _isGhost = value; }

        [SerializeField, SyncVar] bool _isReady;
        public bool IsReady { get => _isReady; set => _isReady = value; }
    }
}

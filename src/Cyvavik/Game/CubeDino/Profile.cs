/*
 * Networked profile whose name and numeric id are SyncVars. Values set on the server replicate to
 * clients.
 */
using Mirror;
using UnityEngine;

namespace Cyvavik.Game.CubeDino
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class Profile : NetworkBehaviour
    {
        [SerializeField, SyncVar] string _name;
        public string Name { get => _name; set => _name = value; }

        [SerializeField, SyncVar] int _id;
        public int Id { get => _id; set => _id = value; }
    }
}

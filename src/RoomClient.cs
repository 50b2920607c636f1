/*
 * Lets a client ask the server for the Room and leave it, without owning this object. The server
 * replies through TargetRpc calls.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using UnityEngine;
using Zenject;

public class RoomClient : NetworkBehaviour
{
    [Inject] public NetworkLevel NetworkLevel;
    [Inject] public Room Room;


    public void GetRoom()
    {
        CmdGetRoom();    
    }

    [Command(requiresAuthority = false)]
    public void CmdGetRoom()
    {
        // Every connection listed in NetworkLevel gets the reply, not only the caller.
        foreach (var connection in NetworkLevel.Connections)
        {
            RpcGetRoom(connection.connectionToClient, Room.GetComponent<NetworkIdentity>());
        }
    }
    
    [TargetRpc]
    private void RpcGetRoom(NetworkConnection networkConnection, NetworkIdentity networkIdentity)
    {
        // Replaces the injected Room with the one resolved from the sent identity.
        Room = networkIdentity.GetComponent<Room>();
    }

    public void LeaveRoom()
    {
        CmdLeaveRoom(NetworkClient.connection as NetworkConnectionToClient);
    }
    
    [Command(requiresAuthority = false)]
    public void CmdLeaveRoom(NetworkConnectionToClient sender = null)
    {
        // Mirror fills sender on the server with the calling connection, and its identity is the
        // player object removed from the room.
        Room.SrvLeaveRoom(sender.identity);
    }
}

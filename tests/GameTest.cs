/*
 * Base for all test classes: xUnit builds a new instance per test, so the constructor restarts the
 * shared static world, which is also why the assembly runs tests one at a time.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a fresh world as the start builds it: Ann in the lobby.
public abstract class GameTest
{
    protected GameTest() => Program.Start("Ann");

    protected static Room Create()
    {
        Program.Lobby.Create();
        PlayerLoop.Frame(Program.FrameTime);
        return Program.CurrentRoom;
    }

    protected static NetworkIdentity Join(Room room, string name)
    {
        NetworkIdentity identity = Program.Connect(name);
        Program.Lobby.SrvOpen(identity, room.Code);
        return identity;
    }

    protected static Player PlayerOf(Room room, NetworkIdentity identity)
    {
        // An unknown connection leaves id at 0; the leave test then expects null from the lookup.
        room.GetComponent<Round>().Players.TryGetValue(identity.connectionToClient.connectionId, out uint id);
        return NetworkServer.spawned.TryGetValue(id, out NetworkIdentity player) ? player.GetComponent<Player>() : null;
    }
}

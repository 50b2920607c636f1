/*
 * Tests for the lobby: creating rooms, joining by code or at random, and leaving. Each is checked
 * by which network level holds each connection and which room lists name the room.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using System.Linq;
using UnityEngine;
using Xunit;

public class LobbyTests : GameTest
{
    [Fact]
    public void CreateLoadsARoomAndMovesTheCreatorIn()
    {
        Room room = Create();
        Assert.Matches("^[ACDEFHJKLMNPTUXYZ2379]{4}$", room.Code);
        Assert.Same(room, Program.Lobby.ActiveRooms[room.Code]);
        Assert.Contains(room.gameObject, room.Scene.GetRootGameObjects());
        // The creator's connection moves from the lobby's network level to the room's.
        Assert.Equal(new[] { Program.Local }, room.NetworkLevel.Connections);
        Assert.Empty(Program.Lobby.NetworkLevel.Connections);

        room.GetComponent<RoomClient>().LeaveRoom();
        // A private room is listed in Rooms but not in ActiveRooms.
        Program.LobbyClient.CreatePrivate();
        PlayerLoop.Frame(Program.FrameTime);
        Assert.True(Program.Lobby.Rooms.ContainsKey(Program.CurrentRoom.Code));
        Assert.Empty(Program.Lobby.ActiveRooms);
    }

    [Fact]
    public void JoinByCodeOnlyIntoAKnownRoomWithSpace()
    {
        NetworkIdentity bob = Program.Connect("Bob");
        Program.Lobby.SrvCreate(bob, false);
        PlayerLoop.Frame(Program.FrameTime);
        Room room = Program.Lobby.Rooms.Values.Single();
        // With MaxPlayers 2, Bob and Ann fill the room, so Cid later stays in the lobby.
        room.MaxPlayers = 2;

        // Neither an empty code nor one that no room has puts Ann into a room.
        foreach (string code in new[] { "", "BBBB" })
        {
            Program.LobbyClient.Code = code;
            Program.LobbyClient.ConnectByCode();
            Assert.Null(Program.CurrentRoom);
        }
        Program.LobbyClient.Code = room.Code;
        Program.LobbyClient.ConnectByCode();
        Assert.Same(room, Program.CurrentRoom);
        Assert.Empty(Program.Lobby.ActiveRooms);

        NetworkIdentity cid = Join(room, "Cid");
        Assert.Contains(cid, Program.Lobby.NetworkLevel.Connections);
        Assert.Equal(new[] { bob, Program.Local }, room.NetworkLevel.Connections);
    }

    [Fact]
    public void RandomJoinsAnOpenRoomOrCreatesOne()
    {
        Program.Lobby.SrvCreate(Program.Connect("Bob"), true);
        PlayerLoop.Frame(Program.FrameTime);
        Program.LobbyClient.ConnectRandom();
        PlayerLoop.Frame(Program.FrameTime);
        Room room = Program.CurrentRoom;
        // Bob's room is not taken, so ConnectRandom makes a second room, which is the only active
        // one; a code-less SrvOpen then places Cid in it.
        Assert.Equal(2, Program.Lobby.Rooms.Count);
        Assert.Same(room, Program.Lobby.ActiveRooms.Values.Single());

        NetworkIdentity cid = Program.Connect("Cid");
        Program.Lobby.SrvOpen(cid);
        Assert.Contains(cid, room.NetworkLevel.Connections);
    }

    [Fact]
    public void GetRoomAndLeaveUntilTheRoomIsRemoved()
    {
        Room room = Create();
        NetworkIdentity bob = Join(room, "Bob");
        RoomClient client = room.GetComponent<RoomClient>();
        client.GetRoom();
        Assert.Same(room, client.Room);

        client.LeaveRoom();
        Assert.Equal(new[] { Program.Local }, Program.Lobby.NetworkLevel.Connections);
        // Bob is still inside, so the room stays listed after Ann leaves.
        Assert.True(Program.Lobby.Rooms.ContainsKey(room.Code));

        room.SrvLeaveRoom(bob);
        Assert.Empty(Program.Lobby.Rooms);
        // After the last player leaves, the room is destroyed, so Unity's bool check is false, and
        // it is unspawned.
        Assert.False(room);
        Assert.DoesNotContain(room.netId, NetworkServer.spawned.Keys);
    }
}

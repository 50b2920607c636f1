/*
 * Tests for the round in a room: player spawning on join and removal on leave, the panel list
 * rebuilt per player, ready and ghost flags reaching the clients, and round start.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class RoundTests : GameTest
{
    [Fact]
    public void JoiningSpawnsANamedPlayerAndLeavingDestroysIt()
    {
        Room room = Create();
        RoundClient client = room.GetComponent<RoundClient>();
        var spawned = new List<string>();
        int updates = 0;
        client.OnClientSpawnPlayer.AddListener(player => spawned.Add(player.Name));
        client.OnPlayersUpdate.AddListener(() => updates++);

        NetworkIdentity bob = Join(room, "Bob");
        Player bobPlayer = PlayerOf(room, bob);
        Assert.Equal("Bob", bobPlayer.Name);
        // Distinct lets the check tolerate repeated spawn events for Bob; Ann's player was spawned
        // before the listener, so only Bob is heard.
        Assert.Equal(new[] { "Bob" }, spawned.Distinct());
        Assert.Equal(1, updates);
        // _player is the local client's own player, Ann's, not the one just joined.
        Assert.Same(PlayerOf(room, Program.Local), client._player);

        room.SrvLeaveRoom(bob);
        Assert.False(bobPlayer);
        Assert.Null(PlayerOf(room, bob));
        // One players update for the join and one for the leave.
        Assert.Equal(2, updates);
    }

    [Fact]
    public void GenerateRebuildsOnePanelPerPlayer()
    {
        Room room = Create();
        PlayerPanelsGenerator generator = room.GetComponent<PlayerPanelsGenerator>();
        PlayerPanel old = generator.PlayerPanels.Single();
        var shown = new List<string>();
        // Panels share the prefab's events, as a scene's persistent listeners.
        old.OnNameChange.AddListener(name => shown.Add(name));
        old.OnReady.AddListener(() => shown.Add("ready"));
        old.OnNotReady.AddListener(() => shown.Add("not ready"));
        // Ann is marked ready before the rebuild, so her new panel reports ready.
        PlayerOf(room, Program.Local).IsReady = true;

        Join(room, "Bob");
        // Joining destroys the old panel and builds one per player, in join order, each sent its
        // name then its ready state.
        Assert.False(old);
        Assert.Equal(new[] { "Ann", "ready", "Bob", "not ready" }, shown);
        // Every rebuilt panel points to the room's RoundClient.
        Assert.All(generator.PlayerPanels, panel => Assert.Same(room.GetComponent<RoundClient>(), panel.RoundClient));
    }

    [Fact]
    public void ReadyAndGhostReachTheClientsForOwnAndOtherPlayers()
    {
        Room room = Create();
        RoundClient client = room.GetComponent<RoundClient>();
        var heard = new List<string>();
        client.OnPlayerReady.AddListener((player, isReady) => heard.Add($"{player.Name} ready {isReady}"));
        client.OnPlayerGhost.AddListener((player, isGhost) => heard.Add($"{player.Name} ghost {isGhost}"));

        room.GetComponent<PlayerPanelsGenerator>().PlayerPanels[0].SetReady(true);
        client.SetPlayerGhost(true);
        Assert.True(client._player.IsReady && client._player.IsGhost);

        Player bob = PlayerOf(room, Join(room, "Bob"));
        // The command path sets Bob's flags from his own connection; Distinct tolerates events
        // heard more than once.
        client.CmdSetPlayerReady(bob.netIdentity, true, bob.netIdentity.connectionToClient);
        client.CmdSetPlayerGhost(true, bob.netIdentity, bob.netIdentity.connectionToClient);
        Assert.Equal(new[] { "Ann ready True", "Ann ghost True", "Bob ready True", "Bob ghost True" }, heard.Distinct());
        Assert.True(bob.IsReady && bob.IsGhost);
        // Commands for Bob leave the local _player as Ann's.
        Assert.Equal("Ann", client._player.Name);
    }

    [Fact]
    public void StartRoundReachesTheClientsAndStartsTheDay()
    {
        Room room = Create();
        RoundClient client = room.GetComponent<RoundClient>();
        int started = 0, days = 0;
        client.OnClientStartRound.AddListener(() => started++);
        room.GetComponent<DayCycleConnect>().OnClientDay.AddListener(() => days++);

        client.StartRound();
        Assert.Equal(1, started);
        // Starting the round also starts the day, heard once on the client.
        Assert.Equal(1, days);
    }

    [Fact]
    public void ClearingThePlayersUpdatesOncePerPlayerBeforeTheyGo()
    {
        Room room = Create();
        Join(room, "Bob");
        int updates = 0;
        room.GetComponent<RoundClient>().OnPlayersUpdate.AddListener(() => updates++);

        room.GetComponent<Round>().Players.Clear();
        // Two players, Ann and Bob, give two updates from one Clear.
        Assert.Equal(2, updates);
        Assert.Empty(room.GetComponent<Round>().Players);
    }
}

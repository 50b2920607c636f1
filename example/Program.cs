// The start: the host's part that the Unity engine, its scene files and Zenject play. It builds the
// scenes, connects clients, runs frames and turns each typed line into a call of the game's own.
using Cyvavik.Game.CubeDino;
using Cyvavik.Game.GravityRave;
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;
using NetworkManager = Cyvavik.Game.CubeDino.NetworkManager;

public static class Program
{
    /// <summary>
    /// One simulated frame lasts 0.02 seconds, and Wait counts in these frames, so "wait 1" runs 50
    /// frames.
    /// </summary>
    public const float FrameTime = 0.02f;
    /// <summary>
    /// The names are padded with spaces, and Run searches for the typed word with spaces around it,
    /// so only a whole name matches: " spawn " is found, and "spa" is not. These commands are
    /// refused outside a room, and LobbyCommands are refused inside one. Commands in neither list,
    /// such as wait or show, run anywhere.
    /// </summary>
    private const string RoomCommands = " room leave ready notready ghost start spawn ability move look anim sound ";
    private const string LobbyCommands = " create private random join ";
    /// <summary>
    /// The first word of each entry is the command name; Main finds the usage line to print by
    /// matching it against the typed first word.
    /// </summary>
    private static readonly string[] _usage =
    {
        "create", "private", "random", "join CODE", "guest NAME CODE", "room", "leave", "ready", "notready", "ghost",
        "start", "wait SECONDS", "spawn N", "ability KEYS", "move H V", "look X Y", "anim N", "sound", "save", "load", "show"
    };

    public static Lobby Lobby;
    public static LobbyClient LobbyClient;
    public static NetworkIdentity Local;
    /// <summary>
    /// These are built once per Start and taken out of the player loop, so they never run
    /// themselves. BuildRoom and Round copy them.
    /// </summary>
    private static GameObject _playerPrefab, _panelPrefab, _enemyPrefab;
    private static AudioClip _clip;
    /// <summary>
    /// _rooms counts the rooms built and places each one, and _connections hands out the ids 0, 1,
    /// 2 and so on. Start sets both back to zero.
    /// </summary>
    private static int _rooms, _connections;

    /// <summary>
    /// Null while Local is in no room's level, that is, while it is in the lobby.
    /// </summary>
    public static Room CurrentRoom => Lobby.Rooms.Values.FirstOrDefault(room => room.NetworkLevel.Connections.Contains(Local));

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "Player");
        Console.WriteLine("commands: " + string.Join(", ", _usage));
        string line;
        // Reads until standard input ends, so a piped file of commands runs line by line and the
        // program then exits.
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces give no empty words, so "move  1   0" works. A blank line gives no
            // words and is skipped.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // A missing argument makes words[1] or words[2] throw IndexOutOfRangeException, and a
            // non-number makes Parse throw FormatException. Both print that command's usage, so
            // "wait" alone prints "usage: wait SECONDS". Any other error prints its message, and
            // the loop goes on.
            try
            {
                Run(words);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine("usage: " + _usage.First(usage => usage.Split(' ')[0] == words[0]));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    // A fresh world: the prefabs, the room scene, the lobby scene and the local client in it.
    public static void Start(string name)
    {
        // Reset must come first, because each new GameObject adds itself to the list that Reset
        // clears. Clearing spawned drops every netId of an earlier world.
        PlayerLoop.Reset();
        NetworkServer.spawned.Clear();
        // Both flags are on, so server-only and client-only code both run in this one process.
        // Room and Round hook their level's events only while NetworkServer.active is true.
        NetworkServer.active = NetworkClient.active = true;
        _rooms = _connections = 0;
        _clip = new AudioClip { name = "Roar" };

        // Asset removes the prefab from the player loop, so no Start or Update runs on it and
        // Physics.OverlapSphere never finds it. An Instantiate copy is a new GameObject, so it
        // joins the world.
        _playerPrefab = PlayerLoop.Asset(new GameObject("Player"));
        _playerPrefab.AddComponent<NetworkIdentity>();
        _playerPrefab.AddComponent<Player>();
        MovementConnect movementConnect = _playerPrefab.AddComponent<MovementConnect>();
        movementConnect.Owned = _playerPrefab.AddComponent<Owned>();
        movementConnect.Movement = _playerPrefab.AddComponent<Movement>();
        _playerPrefab.AddComponent<PlayerAnimator>().Animator = _playerPrefab.AddComponent<Animator>();
        SoundPlayer soundPlayer = _playerPrefab.AddComponent<SoundPlayer>();
        soundPlayer.AudioSource = _playerPrefab.AddComponent<AudioSource>();
        soundPlayer.ReloadTime = 1;

        _panelPrefab = PlayerLoop.Asset(new GameObject("PlayerPanel"));
        PlayerPanel panel = _panelPrefab.AddComponent<PlayerPanel>();
        // The name listener writes without a line break and the ready listeners end the line, so a
        // name followed by a ready change prints as one line, such as "panel: Player, ready".
        panel.OnNameChange.AddListener(playerName => Console.Write("panel: " + playerName));
        panel.OnReady.AddListener(() => Console.WriteLine(", ready"));
        panel.OnNotReady.AddListener(() => Console.WriteLine(", not ready"));

        // The enemy is a Plant on layer 9 that aims at layer 8, deals 5 and starts in Attack. The
        // room's plant sits on layer 8, aims at 9 and deals 25, so the two layer masks point at
        // each other.
        _enemyPrefab = PlayerLoop.Asset(new GameObject("Enamy"));
        _enemyPrefab.AddComponent<Enamy>();
        AddPlant(_enemyPrefab, 9, 8, 5).State = Plant.StateEnum.Attack;

        SceneManager.Register("Room", BuildRoom);

        var lobbyObject = new GameObject("Lobby");
        lobbyObject.AddComponent<NetworkIdentity>();
        Lobby = lobbyObject.AddComponent<Lobby>();
        Lobby.Room = "Room";
        Lobby._diContainer = new DiContainer();
        Lobby._networkManager = lobbyObject.AddComponent<NetworkManager>();
        Lobby.NetworkLevel = lobbyObject.AddComponent<NetworkLevel>();
        LobbyClient = lobbyObject.AddComponent<LobbyClient>();
        Set(LobbyClient, "Lobby", Lobby);
        // Spawning gives the lobby its netId, which Lobby.NetworkLevel.SceneId returns. Connect
        // looks the lobby's level up by that netId, so this spawn must come before it.
        NetworkServer.Spawn(lobbyObject);

        // With NetworkClient.connection set to Local's connection, isOwned is true only on objects
        // spawned with that connection, such as the Player that Round spawns for Local. The frame
        // then runs each behaviour's first Start.
        Local = Connect(name);
        NetworkClient.connection = Local.connectionToClient;
        PlayerLoop.Frame(FrameTime);
    }

    // A client joins the lobby's level with its own connection and a Profile named as given.
    public static NetworkIdentity Connect(string name)
    {
        var connection = new NetworkConnectionToClient { connectionId = _connections++ };
        var client = new GameObject(name);
        NetworkIdentity identity = client.AddComponent<NetworkIdentity>();
        client.AddComponent<Profile>().Name = name;
        NetworkServer.Spawn(client, connection);
        connection.identity = identity;
        // Called on the lobby's level with the lobby's own SceneId: the identity is not in that
        // list yet, so no disconnect fires. It is then added, and OnServerConnect fires.
        Lobby.NetworkLevel.SrvConnectToScene(identity, Lobby.NetworkLevel.SceneId);
        return identity;
    }

    public static void Wait(float seconds)
    {
        // Rounded to whole frames: "wait 0.5" gives 0.5 / 0.02 = 25 frames, and zero or a negative
        // time gives none.
        for (int frame = (int)MathF.Round(seconds / FrameTime); frame > 0; frame--)
            PlayerLoop.Frame(FrameTime);
    }

    /// <summary>
    /// Searches only the scene's roots, which are fixed when the scene is built. Enemies spawned
    /// later are therefore not searched, and InRoom&lt;Plant&gt; returns the room's own plant. If
    /// nothing matches, First throws, and Main prints the error.
    /// </summary>
    public static T InRoom<T>(Room room) => room.Scene.GetRootGameObjects().Select(o => o.GetComponent<T>()).First(c => c != null);

    public static void Run(string[] words)
    {
        // The room is read before the command runs, so the check at the end compares against the
        // room the command started in. player is null when there is no room or no player yet.
        Room room = CurrentRoom;
        RoundClient roundClient = room ? room.GetComponent<RoundClient>() : null;
        Player player = roundClient ? roundClient._player : null;
        if (!room && RoomCommands.Contains($" {words[0]} "))
        {
            Console.WriteLine("join a room first");
            return;
        }
        if (room && LobbyCommands.Contains($" {words[0]} "))
        {
            Console.WriteLine("leave the room first");
            return;
        }

        switch (words[0])
        {
            case "create": Lobby.Create(); break;
            case "private": LobbyClient.CreatePrivate(); break;
            case "random": LobbyClient.ConnectRandom(); break;
            case "join":
                LobbyClient.Code = words[1];
                LobbyClient.ConnectByCode();
                break;
            // The guest goes through Connect, which first puts it in the lobby's level, and is
            // then passed with its code to Lobby.SrvOpen.
            case "guest": Lobby.SrvOpen(Connect(words[1]), words[2]); break;
            case "room":
                room.GetComponent<RoomClient>().GetRoom();
                Console.WriteLine("room: " + room.GetComponent<RoomClient>().Room.Code);
                break;
            case "leave": room.GetComponent<RoomClient>().LeaveRoom(); break;
            case "ready":
            case "notready": room.GetComponent<PlayerPanelsGenerator>().PlayerPanels[0].SetReady(words[0] == "ready"); break;
            case "ghost": roundClient.SetPlayerGhost(!player.IsGhost); break;
            case "start": roundClient.StartRound(); break;
            case "wait": Wait(float.Parse(words[1])); break;
            case "spawn": InRoom<EnamySpawner>(room).SrvSpawn(int.Parse(words[1])); break;
            // The words after "ability" are joined with single spaces to form the key, so "ability
            // J K L Space" finds the ability that BuildRoom tied to SrvControlAttack.
            case "ability": InRoom<Plant>(room).Abilities[string.Join(' ', words.Skip(1))].OnActive.Invoke(); break;
            // move holds its axes for one second, 50 frames; look holds them for a single frame.
            case "move": Hold("Horizontal", "Vertical", words[1], words[2], 1); break;
            case "look": Hold("Mouse X", "Mouse Y", words[1], words[2], FrameTime); break;
            case "anim": player.GetComponent<PlayerAnimator>().SrvSetState(int.Parse(words[1])); break;
            case "sound": player.GetComponent<SoundPlayer>().Play(_clip); break;
            case "save":
                JSONController.Save(Local.GetComponent<Profile>(), "Profile");
                Console.WriteLine("saved to " + Application.persistentDataPath + "/Profile.json");
                break;
            case "load":
                Profile profile = Local.GetComponent<Profile>();
                JSONController.Load(ref profile, "Profile");
                Console.WriteLine($"profile: {profile.Name}, id {profile.Id}");
                break;
            case "show": Show(); break;
            // An unknown word prints the command list and returns before the frame below, so
            // nothing advances.
            default: Console.WriteLine("commands: " + string.Join(", ", _usage)); return;
        }

        // One frame after each command lets new behaviours start and due coroutines step.
        // ReferenceEquals compares the rooms by identity rather than through Object's ==, which
        // treats a destroyed room as null. A message prints only when the room changed, including
        // a move to or from the lobby.
        PlayerLoop.Frame(FrameTime);
        if (!ReferenceEquals(CurrentRoom, room))
            Console.WriteLine(CurrentRoom ? "you are in room " + CurrentRoom.Code : "you are in the lobby");
    }

    private static void Hold(string xAxis, string yAxis, string x, string y, float seconds)
    {
        Input.SetAxis(xAxis, float.Parse(x));
        Input.SetAxis(yAxis, float.Parse(y));
        Wait(seconds);
        // The axes go back to zero, so the input stops acting after this command.
        Input.SetAxis(xAxis, 0);
        Input.SetAxis(yAxis, 0);
    }

    private static void Show()
    {
        Console.WriteLine("rooms: " + string.Join(", ", Lobby.Rooms.Keys.Select(code => Lobby.ActiveRooms.ContainsKey(code) ? code + " (open)" : code)));
        Room room = CurrentRoom;
        if (!room)
        {
            Console.WriteLine("you are in the lobby");
            return;
        }

        RoundClient roundClient = room.GetComponent<RoundClient>();
        // Players maps connection ids to Player netIds, and NetworkClient.spawned is the server's
        // table here, so each netId resolves to its spawned Player.
        IEnumerable<Player> players = roundClient.Round.Players.Values.Select(id => NetworkClient.spawned[id].GetComponent<Player>());
        Console.WriteLine($"room {room.Code}, {(room.GetComponent<DayCycle>().IsDay ? "day" : "night")}, players: "
            + string.Join(", ", players.Select(p => p.Name + (p.IsReady ? " ready" : "") + (p.IsGhost ? " ghost" : ""))));
        Transform body = roundClient._player.transform;
        Console.WriteLine($"you: position {body.position}, rotation {body.eulerAngles}, animator state {body.GetComponent<Animator>().GetInteger("State")}");
        // Every spawned Plant is listed across all rooms, enemies included, because the enemy
        // prefab carries a Plant.
        foreach (Plant plant in NetworkServer.spawned.Values.Select(identity => identity.GetComponent<Plant>()).Where(plant => plant))
            Console.WriteLine($"{plant.gameObject.name}: health {plant.Health}, {plant.State}, target {(plant.Target ? plant.Target.gameObject.name : "none")}");
    }

    // The room scene: its level, an enemy spawner and a plant. Each room lies apart from the
    // others, so one room's plants never see another's enemies.
    private static void BuildRoom()
    {
        // Room n sits at x = 1000·n, so the second room is at 1000, far beyond the plants' radius
        // of 15.
        var origin = new Vector3(1000 * _rooms++, 0, 0);
        var levelObject = new GameObject("Level");
        levelObject.AddComponent<NetworkIdentity>();
        NetworkLevel level = levelObject.AddComponent<NetworkLevel>();
        Room room = levelObject.AddComponent<Room>();
        Round round = levelObject.AddComponent<Round>();
        round.NetworkLevel = level;
        Set(round, "_playerPrefab", _playerPrefab.GetComponent<Player>());
        RoundClient roundClient = levelObject.AddComponent<RoundClient>();
        roundClient.NetworkLevel = level;
        roundClient.Round = round;
        RoomClient roomClient = levelObject.AddComponent<RoomClient>();
        roomClient.NetworkLevel = level;
        roomClient.Room = room;
        DayCycle dayCycle = levelObject.AddComponent<DayCycle>();
        dayCycle.NetworkLevel = level;
        DayCycleConnect dayCycleConnect = levelObject.AddComponent<DayCycleConnect>();
        dayCycleConnect.DayCycle = dayCycle;
        PlayerPanelsGenerator panels = levelObject.AddComponent<PlayerPanelsGenerator>();
        panels.RoundClient = roundClient;
        Set(panels, "_playerPanel", _panelPrefab.GetComponent<PlayerPanel>());
        Set(panels, "_playerPanelsParent", levelObject.transform);

        var spawnerObject = new GameObject("EnamySpawner");
        spawnerObject.transform.position = origin;
        spawnerObject.AddComponent<NetworkIdentity>();
        EnamySpawner spawner = spawnerObject.AddComponent<EnamySpawner>();
        spawner.EnamyVariant.Add(_enemyPrefab.GetComponent<Enamy>());

        var plantObject = new GameObject("Plant");
        plantObject.transform.position = origin;
        // The position is set before this call because AddPlant reads it as the plant's start
        // position.
        Plant plant = AddPlant(plantObject, 8, 9, 25);
        // Keys are ability samples. An ability whose Sample matches a key gets that server control
        // as the only listener on its fresh event; any other ability is left with an empty event.
        var controls = new Dictionary<string, Action>
        {
            ["J K L Space"] = plant.SrvControlAttack,
            ["U I O Space"] = plant.SrvControlBack,
            ["J K O Space"] = plant.SrvControlGroup
        };
        var abilities = (List<Plant.Ability>)Field(plant, "_abilities").GetValue(plant);
        for (int i = 0; i < abilities.Count; i++)
        {
            // The element is written back after the change, which keeps the change even if Ability
            // is a value type.
            Plant.Ability ability = abilities[i];
            ability.OnActive = new UnityEvent();
            if (controls.TryGetValue(ability.Sample, out Action control)) ability.OnActive.AddListener(control);
            abilities[i] = ability;
        }

        // A round's start starts the day cycle, and each server night spawns three enemies through
        // this room's spawner.
        round.OnServerStartRound.AddListener(dayCycle.SrvStartCycle);
        dayCycleConnect.OnServerNight.AddListener(() => spawner.SrvSpawn(3));
        roundClient.OnPlayersUpdate.AddListener(panels.Generate);
        roundClient.OnClientStartRound.AddListener(() => Console.WriteLine("round started"));
        roundClient.OnClientSpawnPlayer.AddListener(p => Console.WriteLine($"player {p.Name} spawned"));
        roundClient.OnPlayerReady.AddListener((p, isReady) => Console.WriteLine($"{p.Name} {(isReady ? "is ready" : "is not ready")}"));
        roundClient.OnPlayerGhost.AddListener((p, isGhost) => Console.WriteLine($"{p.Name} {(isGhost ? "is a ghost" : "is no ghost")}"));
        dayCycleConnect.OnClientDay.AddListener(() => Console.WriteLine("day"));
        dayCycleConnect.OnClientNight.AddListener(() => Console.WriteLine("night"));
    }

    /// <summary>
    /// The mask holds only the target layer's bit: layer 9 gives 1 &lt;&lt; 9 = 512. StartPosition
    /// is read from the transform at this call, so the caller must place the object first.
    /// </summary>
    private static Plant AddPlant(GameObject obj, int layer, int targetLayer, float damage)
    {
        obj.layer = layer;
        obj.AddComponent<NetworkIdentity>();
        obj.AddComponent<Collider>();
        Plant plant = obj.AddComponent<Plant>();
        NavMeshWalker walker = obj.AddComponent<NavMeshWalker>();
        // NavMeshAgent, NavMeshWalker and Plant are linked through private fields; on an
        // Instantiate copy, these links point at the copy's own components.
        Set(walker, "_agent", obj.AddComponent<NavMeshAgent>());
        Set(plant, "_agent", walker);
        Set(plant, "_locatePoint", obj.transform);
        plant.StartPosition = obj.transform.position;
        plant.TargebleRadius = 15;
        plant.TargebleLayer = 1 << targetLayer;
        plant.Damage = damage;
        plant.Distance = 15;
        plant.TimeAttack = 1;
        return plant;
    }

    /// <summary>
    /// Searches the runtime type only. A private field declared on a base class is not found, so
    /// GetField returns null and Set then throws.
    /// </summary>
    private static FieldInfo Field(object target, string name) => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    // Sets a serialized field, as a scene file does.
    public static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);
}

/*
 * Relays round and player state between a Mirror server and its clients. Client calls such as
 * StartRound, SetPlayerGhost and SetPlayerReady send commands. The server applies them to Round or
 * the Player, then sends a targeted RPC to each identity in NetworkLevel.Connections, and each RPC
 * raises a UnityEvent on that client. On the server, Start subscribes to Round's spawn and start
 * events so they go out the same way. Clients also hook Round.Players sync callbacks and turn
 * every change into OnPlayersUpdate.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class RoundClient : NetworkBehaviour
{
    [Inject]
    public NetworkLevel NetworkLevel;
    
    #region Events

    public UnityEvent OnClientStartRound = new UnityEvent();
    public UnityEvent<Player> OnClientSpawnPlayer = new UnityEvent<Player>();
    public UnityEvent<Player, bool> OnPlayerReady = new UnityEvent<Player, bool>();
    public UnityEvent<Player, bool> OnPlayerGhost = new UnityEvent<Player, bool>();
    public UnityEvent OnPlayersUpdate = new UnityEvent();

    #endregion
    #region Networked variables

    // Reference to round
    private Round _round;
    [Inject]
    public Round Round 
    { 
        get
        {
            // Clients get Round through the synced identity: once _roundIdentity arrives, the
            // component is fetched and cached.
            if (!_round && _roundIdentity)
            {
                _round = _roundIdentity.GetComponent<Round>();
            }

            return _round;
        }
        set
        {
            _round = value;

            // Only the server may write the SyncVar; clients keep the value synced from the
            // server.
            if (NetworkServer.active)
            {
                _roundIdentity = value.GetComponent<NetworkIdentity>();
            }
        }
    } 
    
    [SerializeField][SyncVar] private NetworkIdentity _roundIdentity;

    // Current player
    [SerializeField] public Player _player;
    
    #endregion
    #region Flow

    private void Start()
    {
        if (NetworkServer.active)
        {
            // Writing the SyncVar here is what lets clients resolve Round through the getter.
            _roundIdentity = Round.GetComponent<NetworkIdentity>();
            Round.OnServerStartRound.AddListener(SrvStartRound);
            Round.OnServerSpawnPlayer.AddListener(SrvAddPlayer);
        }
    }

    public void StartRound()
    {
        CmdStartRound();
    }
    
    #endregion
    #region Networking

    // Commands

    [Command(requiresAuthority = false)]
    public void CmdStartRound()
    {
        Round.SrvStartRound();
    }
    
    public void SetPlayerGhost(bool isGhost)
    {
        // _player must already be set, which happens in RpcAddPlayer for this client's own player;
        // before that this dereference fails.
        CmdSetPlayerGhost(isGhost, _player.netIdentity, NetworkClient.connection as NetworkConnectionToClient);
    }

    [Command(requiresAuthority = false)]
    public void CmdSetPlayerGhost(bool isGhost, NetworkIdentity playerIdentity, NetworkConnectionToClient sender = null)
    {
        // Mirror fills sender on the server with the real calling connection, so only the client
        // that owns the player object can change its ghost flag.
        if (playerIdentity.connectionToClient != sender) return;
        // Get player data
        var player = playerIdentity.GetComponent<Player>();

        // Set player data
        player.IsGhost = isGhost;
        
        // Send 
        foreach (var connectedPlayerIdentity in NetworkLevel.Connections)
        {
            // Each connection gets its own TargetRpc, so every client, including the sender,
            // raises OnPlayerGhost with the value the server now holds.
            RpcSetPlayerGhost(connectedPlayerIdentity.connectionToClient, playerIdentity, player.IsGhost);
        }
    }
    
    public void SetPlayerReady(bool isReady)
    {
        CmdSetPlayerReady(_player.GetComponent<NetworkIdentity>(), isReady, NetworkClient.connection as NetworkConnectionToClient);
    }
    
    [Command(requiresAuthority = false)]
    public void CmdSetPlayerReady(NetworkIdentity playerIdentity, bool isReady, NetworkConnectionToClient sender = null)
    {
        // Same ownership check as for ghost state: a request naming someone else's player is
        // dropped.
        if (playerIdentity.connectionToClient != sender) return;
        // Get player data
        var player = playerIdentity.GetComponent<Player>();

        // Set player data
        player.IsReady = isReady;
        
        // Send 
        foreach (var connectedPlayerIdentity in NetworkLevel.Connections)
        {
            RpcSetPlayerReady(connectedPlayerIdentity.connectionToClient, playerIdentity, player.IsReady);
        }
    }
    
    // Rpcs

    [TargetRpc]
    void RpcSetPlayerGhost(NetworkConnection networkConnection, NetworkIdentity networkIdentity, bool isGhost)
    {
        OnPlayerGhost.Invoke(networkIdentity.GetComponent<Player>(), isGhost);
    }
    
    [TargetRpc]
    void RpcSetPlayerReady(NetworkConnection networkConnection, NetworkIdentity networkIdentity, bool isReady)
    {
        OnPlayerReady.Invoke(networkIdentity.GetComponent<Player>(), isReady);
    }
    
    [Server]
    void SrvAddPlayer(NetworkIdentity networkIdentity)
    {
        foreach (var connectedPlayerIdentity in NetworkLevel.Connections)
        {
            RpcAddPlayer(connectedPlayerIdentity.connectionToClient, networkIdentity);
        }
    }
    
    [TargetRpc]
    void RpcAddPlayer(NetworkConnection networkConnection, NetworkIdentity networkIdentity)
    {
        // isOwned is true only on the owning client, so each client stores just its own Player
        // here while still raising the spawn event for everyone.
        if (networkIdentity.isOwned) _player = networkIdentity.GetComponent<Player>();
        OnClientSpawnPlayer.Invoke(networkIdentity.GetComponent<Player>());
    }

    [Server]
    void SrvStartRound()
    {
        // Runs from Round.OnServerStartRound and fans the start out to each listed connection.
        foreach (var connectedPlayerIdentity in NetworkLevel.Connections)
        {
            RpcStartRound(connectedPlayerIdentity.connectionToClient);
        }
    }

    [TargetRpc]
    void RpcStartRound(NetworkConnection networkConnection)
    {
        OnClientStartRound.Invoke();
    }
    
    #endregion
    #region Events

    public override void OnStartClient()
    {
        Round.Players.OnAdd += OnItemAdded;
        Round.Players.OnSet += OnItemChanged;
        Round.Players.OnRemove += OnItemRemoved;
        Round.Players.OnClear += OnDictionaryCleared;

        // Entries synced before these handlers were attached raise no OnAdd, so they are replayed
        // here; with three players already present, OnPlayersUpdate fires three times.
        foreach (var key in Round.Players.Keys)
        {
            Round.Players.OnAdd.Invoke(key);
        }
    }

    public override void OnStopClient()
    {
        // Detaching keeps a stopped client from reacting to later dictionary changes.
        Round.Players.OnAdd -= OnItemAdded;
        Round.Players.OnSet -= OnItemChanged;
        Round.Players.OnRemove -= OnItemRemoved;
        Round.Players.OnClear -= OnDictionaryCleared;
    }

    private void OnItemAdded(int key)
    {
        OnPlayersUpdate.Invoke();
    }
	
    private void OnItemChanged(int key, uint oldValue)
    {
        OnPlayersUpdate.Invoke();
    }
    
    private void OnItemRemoved(int key, uint oldValue)
    {
        OnPlayersUpdate.Invoke();
    }

    private void OnDictionaryCleared()
    {
        // Raises OnPlayersUpdate once for each entry still present in Round.Players when the
        // callback runs.
        foreach (var player in Round.Players)
        {
            OnPlayersUpdate.Invoke();
        }
    }
    #endregion
}

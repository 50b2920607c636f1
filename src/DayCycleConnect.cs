/*
 * Passes a DayCycle's four phase events on through its own events, so other components can listen
 * here. The server stores the cycle's NetworkIdentity in a SyncVar, and clients use it to look up
 * the cycle in the DayCycle getter when none was injected. Start subscribes to the server events
 * on a server and to the client events on a client, so a host subscribes to both.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using UnityEngine;
using Zenject;
using UnityEngine.Events;

public class DayCycleConnect : NetworkBehaviour
{
    private DayCycle _dayCycle;

    [SerializeField] [SyncVar] private NetworkIdentity _dayCycleIdentity;

    [Inject]
    public DayCycle DayCycle
    {
        get
        {
            // The lookup is cached after its first success, and the getter returns null if nothing
            // was injected or synced.
            if (!_dayCycle && _dayCycleIdentity)
            {
                _dayCycle = _dayCycleIdentity.GetComponent<DayCycle>();
            }
            return _dayCycle;
        }
        set
        {
            _dayCycle = value;
            if (NetworkServer.active)
            {
                _dayCycleIdentity = value.GetComponent<NetworkIdentity>();
            }
        }
    }

    private void Start()
    {
        if (NetworkServer.active)
        {
            // On the server the cycle must be injected before Start, because the getter has no
            // synced identity to fall back on.
            _dayCycleIdentity = DayCycle.GetComponent<NetworkIdentity>();
            DayCycle.OnServerNight.AddListener(ServerNight);
            DayCycle.OnServerDay.AddListener(ServerDay);
        }

        if (NetworkClient.active)
        {
            DayCycle.OnClientNight.AddListener(ClientNight);
            DayCycle.OnClientDay.AddListener(ClientDay);
        }
    }

    public UnityEvent OnServerNight = new UnityEvent();
    public UnityEvent OnClientNight = new UnityEvent();
    public UnityEvent OnServerDay = new UnityEvent();
    public UnityEvent OnClientDay = new UnityEvent();

    public void ServerNight() => OnServerNight.Invoke();

    public void ClientNight() => OnClientNight.Invoke();

    public void ServerDay() => OnServerDay.Invoke();

    public void ClientDay() => OnClientDay.Invoke();
}

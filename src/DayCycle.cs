/*
 * Runs an alternating day and night timer on the server and announces each phase change to
 * listeners on the server and, through targeted RPCs, on each connection listed by NetworkLevel.
 * SrvStartCycle starts a coroutine that takes the phase length from IsDay, fires the server event,
 * sends the RPCs and counts the time down. It then flips IsDay, which syncs to clients, and starts
 * again if auto restart is on.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.Events;

public class DayCycle : NetworkBehaviour
{
    [Inject] public NetworkLevel NetworkLevel;
    [SyncVar] public bool IsDay = true;

    [SerializeField] private float _dayTime = 180;
    [SerializeField] private float _nightTime = 300;
    /// <summary>
    /// Seconds left in the current phase, reset at the start of each phase.
    /// </summary>
    [SerializeField] private float _diffTime;
    [SerializeField] private bool _isAutoRestartCycle = true;

    public UnityEvent OnServerNight = new UnityEvent();
    public UnityEvent OnClientNight = new UnityEvent();
    public UnityEvent OnServerDay = new UnityEvent();
    public UnityEvent OnClientDay = new UnityEvent();

    [Server]
    public void SrvStartCycle()
    {
        StartCoroutine(StartCycle());
    }

    private IEnumerator StartCycle()
    {
        if (IsDay)
        {
            _diffTime = _dayTime;
            OnServerDay.Invoke();
            foreach (NetworkIdentity item in NetworkLevel.Connections)
            {
                RpcDay(item.connectionToClient);
            }
        }
        else
        {
            _diffTime = _nightTime;
            OnServerNight.Invoke();
            foreach (NetworkIdentity item in NetworkLevel.Connections)
            {
                RpcNight(item.connectionToClient);
            }
        }

        while (_diffTime > 0)
        {
            // After each end-of-frame wait the frame time is subtracted, so with _dayTime 180 the
            // day ends once about 180 seconds have passed.
            yield return new WaitForEndOfFrame();
            _diffTime -= Time.deltaTime;
        }

        IsDay = !IsDay;

        // Each new phase runs in a fresh coroutine started from the finished one.
        if (_isAutoRestartCycle)
            StartCoroutine(StartCycle());
    }

    [TargetRpc]
    public void RpcNight(NetworkConnection networkConnection)
    {
        OnClientNight.Invoke();
    }

    [TargetRpc]
    public void RpcDay(NetworkConnection networkConnection)
    {
        OnClientDay.Invoke();
    }
}

/*
 * A Mirror networked unit: the server drives movement and melee damage each frame according to
 * State, while clients look for the nearest object in range and ask the server to set it as
 * Target. Abilities indexes the serialized ability list by its Sample key sequence and is rebuilt
 * in OnValidate and Start. Health only changes on the server and destroys the networked object at
 * zero or below. SrvAttack runs a coroutine guarded by _isAttacked, so at most one hit lands per
 * TimeAttack interval.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Plant : NetworkBehaviour
{
    [System.Serializable]
    public struct Ability
    {
        public UnityEvent OnActive;
        public string Name;
        public string Sample;
    }
    /// <summary>
    /// Sample becomes the dictionary key, so every entry needs a distinct Sample, or Dictionary.Add
    /// throws.
    /// </summary>
    [SerializeField] private List<Ability> _abilities = new List<Ability>()
    {
        new Ability { Name = "Фонарь", Sample = "I J U Space" },
        new Ability { Name = "Солнечный луч", Sample = "I J K L Space" },
        new Ability { Name = "Бросок", Sample = "K I U O Space" },
        new Ability { Name = "Взрыв", Sample = "L O J I K U Space" },
        new Ability { Name = "Рёв", Sample = "O U I Space" },
        new Ability { Name = "Буйство", Sample = "O K U L I J Space" },
        new Ability { Name = "Выпад", Sample = "L I J Space" },
        new Ability { Name = "Барраж", Sample = "L O J U Space" },
        new Ability { Name = "Наступаем!", Sample = "J K L Space" },
        new Ability { Name = "Отступаем!", Sample = "U I O Space" },
        new Ability { Name = "Сгруппироваться!", Sample = "J K O Space" }
    };
    /// <summary>
    /// Keyed by Sample, so "J K L Space" returns the entry whose Sample is that string.
    /// </summary>
    public Dictionary<string, Ability> Abilities = new Dictionary<string, Ability>();
    /// <summary>
    /// Assigned on the server and replicated to clients, which keep searching while it is null.
    /// </summary>
    [SyncVar]
    public NetworkIdentity Target;
    [SyncVar]
    [SerializeField] private float _health = 100;
    public float Health
    {
        get { return _health; }
        set {
            // Client-side writes are ignored; the replicated _health comes only from the server.
            if (!NetworkServer.active)
                return;
            _health = value;
            // For example, 100 health hit four times by Damage 30 reaches -20 and is destroyed
            // across the network.
            if (_health <= 0)
            {
                NetworkServer.Destroy(gameObject);
            }
        }
    }
    [SerializeField] private Cyvavik.Game.GravityRave.NavMeshWalker _agent;
    public Vector3 StartPosition;

    public enum StateEnum
    {
        Back,
        Attack,
        Group
    }

    public StateEnum State;
    [SerializeField] private Transform _locatePoint;
    public float TargebleRadius;
    public LayerMask TargebleLayer;
    public float Damage;
    public float Distance;
    public float TimeAttack;
    [SerializeField] private bool _isAttacked;

    protected override void OnValidate()
    {
        // Clearing first keeps repeated validation from re-adding existing keys.
        Abilities.Clear();

        foreach (var item in _abilities)
        {
            Abilities.Add(item.Sample, item);
        }
    }

    private void Start()
    {
        Abilities.Clear();

        foreach (var item in _abilities)
        {
            Abilities.Add(item.Sample, item);
        }
    }

    [Server]
    public void SrvControlAttack()
    {
        State = StateEnum.Attack;
    }
    [Server]
    public void SrvControlBack()
    {
        State = StateEnum.Back;
    }
    [Server]
    public void SrvControlGroup()
    {
        State = StateEnum.Group;
    }

    private void Update()
    {
        if (NetworkServer.active)
        {
            // Attack chases and hits; Group hits without moving, so it only lands when the target
            // is already within Distance.
            switch (State)
            {
                case StateEnum.Attack:
                    if (Target)
                    {
                        SrvMove(Target.transform.position);
                        SrvAttack(Target.gameObject);
                    }
                    break;
                case StateEnum.Back:
                    SrvMove(StartPosition);
                    break;
                case StateEnum.Group:
                    if (Target)
                    {
                        SrvAttack(Target.gameObject);
                    }
                    break;
            }
        }
        // On a host both blocks run in the same frame.
        if (NetworkClient.active)
        {
            // While no target is set, this sends a Command every frame that finds a candidate.
            if (!Target)
            {
                // Find target
                FindTarget();
            }
        }
    }

    [Server]
    public void SrvMove(Vector3 target)
    {
        _agent.SrvMoveTarget(target);
    }

    public void FindTarget()
    {
        // Find the closest opponent
        Transform closest = null;
        var distance = float.MaxValue;
        foreach (var collider in Physics.OverlapSphere(_locatePoint.position, TargebleRadius, TargebleLayer))
        {
            float distanceObject = Vector3.Distance(_locatePoint.position, collider.transform.position);
            // Strict comparison keeps the first of equally distant colliders.
            if (distanceObject < distance) {
                closest = collider.transform;
                distance = distanceObject;
            }
        }
        if (closest)
        {
            CmdFindTarget(closest.GetComponent<NetworkIdentity>());
        }
    }

    /// <summary>
    /// Any client may call this, so the server repeats the range check with its own physics before
    /// accepting.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdFindTarget(NetworkIdentity networkIdentity)
    {
        if (!IsInTargetRange(networkIdentity))
            return;
        Target = networkIdentity;
    }

    private bool IsInTargetRange(NetworkIdentity networkIdentity)
    {
        if (networkIdentity == null)
            return false;
        foreach (var collider in Physics.OverlapSphere(_locatePoint.position, TargebleRadius, TargebleLayer))
        {
            // Matches only a collider on the same transform as the NetworkIdentity, not one on a
            // child.
            if (collider.transform == networkIdentity.transform)
                return true;
        }
        return false;
    }

    [Server]
    public void SrvAttack(GameObject target)
    {
        // Update calls this every frame; the flag keeps coroutines from stacking.
        if (_isAttacked) return;
        StartCoroutine(Process());

        IEnumerator Process()
        {
            // A non-Plant or out-of-range target clears the flag at once, so the attempt repeats
            // next frame; damage goes through the server-only Health setter.
            if (target.TryGetComponent(out Plant plant) && Vector3.Distance(_locatePoint.position, plant.transform.position) < Distance)
            {
                plant.Health -= Damage;
                _isAttacked = true;
                yield return new WaitForSeconds(TimeAttack);
            }
            _isAttacked = false;
            yield return null;
        }
    }
}

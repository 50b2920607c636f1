/*
 * On the server, SrvMoveTarget hands a target position to the object's NavMeshAgent as its
 * destination.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;

namespace Cyvavik.Game.GravityRave
{
    public class NavMeshWalker : NetworkBehaviour
    {
        [SerializeField] private NavMeshAgent _agent;

        [Server]
        public void SrvMoveTarget(Vector3 target)
        {
            _agent.SetDestination(target);
        }
    }
}

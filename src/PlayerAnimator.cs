/*
 * Sets the Animator's integer State parameter, only from server code.
 */
using Mirror;
using UnityEngine;

public class PlayerAnimator : NetworkBehaviour
{
    public Animator Animator;

    [Server]
    public void SrvSetState(int id)
    {
        Animator.SetInteger("State", id);
    }
}

/*
 * Feeds local mouse and keyboard input into Movement, but only when Owned reports ownership and
 * IsActive is true. Mouse look is applied every frame and movement every physics step.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using UnityEngine;
using Zenject;

public class MovementConnect : NetworkBehaviour
{
    public Owned Owned;
    [Inject] public NetworkLevel NetworkLevel;
    [SerializeField] public Movement Movement;
    [SerializeField] public bool _isActive = true;

    public bool IsActive
    {
        get => _isActive;
        set => _isActive = value;
    }

    private void Update()
    {
        if (!Owned.IsOwned || !IsActive)
        {
            return;
        }

        // Mouse axes are per-frame deltas, so rotation is read in Update rather than FixedUpdate.
        Movement.Rotate(new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")));
    }

    private void FixedUpdate()
    {
        if (!Owned.IsOwned || !IsActive)
        {
            return;
        }

        // Raw axes give unsmoothed -1, 0 or 1; vertical input goes in z, with y always zero.
        Movement.Move(new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical")));
    }
}

/*
 * Exposes the identity's isOwned, which MovementConnect reads through its Owned field.
 */
using Mirror;

public class Owned : NetworkBehaviour
{
    public bool IsOwned => isOwned;
}

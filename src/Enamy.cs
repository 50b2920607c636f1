using Mirror;

/// <summary>
/// Marks an enemy. The prefab carries a Plant beside it, so enemies fight through Plant.
/// </summary>
public class Enamy : NetworkBehaviour
{
}

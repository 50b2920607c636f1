/*
 * Spawns a given number of randomly chosen enemy prefabs near this object on the server and
 * registers each one with the network.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class EnamySpawner : NetworkBehaviour
{
    public List<Enamy> EnamyVariant = new List<Enamy>();
    public float RangeSpawn = 10;

    [Server]
    public void SrvSpawn(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // The integer Random.Range excludes its upper bound, so every index is valid.
            Enamy enamy = Instantiate(EnamyVariant[Random.Range(0, EnamyVariant.Count)], transform);
            enamy.transform.parent = null;
            // Offsets are never negative, so enemies land in a square reaching from the spawner to
            // RangeSpawn along positive X and Z.
            enamy.transform.position += new Vector3(Random.Range(0, RangeSpawn), 0, Random.Range(0, RangeSpawn));
            NetworkServer.Spawn(enamy.gameObject);
        }
    }
}

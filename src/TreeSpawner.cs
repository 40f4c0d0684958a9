/*
 * Grows a tree group by spawning sprout trees near its members in repeated cycles, each with a
 * random wait and count taken from the global parameters. One coroutine runs the cycle; OnSpawned
 * starts or restarts it and OnDespawned stops it. The timer only advances while the group meets
 * its minimum size, and each sprout waits for a clear spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreeSpawner : MonoBehaviour
{
    public GameObject treeEntityPrefab;
    public EntityGroup group;
    public float spawnCooldown;
    public float spawnCooldownGoal;
    public float newSpawnCount;


    IEnumerator spawnCoroutine;
    /// <summary>
    /// Stops any running cycle before starting a fresh one, so one coroutine drives this spawner;
    /// the coroutine also calls it to restart from a zeroed timer.
    /// </summary>
    private void OnSpawned()
    {
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
        }
        spawnCoroutine = SpawnCooldownIenumator();
        StartCoroutine(spawnCoroutine);
    }

    private void OnDespawned()
    {
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
        }
    }
    IEnumerator SpawnCooldownIenumator()
    {
        while (true)
        {
            spawnCooldown = 0;
            spawnCooldownGoal = Random.Range(GameManager.Instance.globalParameter.TreeSpawnCooldownRange.x, GameManager.Instance.globalParameter.TreeSpawnCooldownRange.y);
            // The int overload excludes its upper bound, hence the +1: an entity range of (2, 4)
            // yields 2, 3 or 4 sprouts.
            newSpawnCount = Random.Range((int)GameManager.Instance.globalParameter.TreeSpawnEntityRange.x, (int)GameManager.Instance.globalParameter.TreeSpawnEntityRange.y + 1);

            while (spawnCooldown < spawnCooldownGoal)
            {
                // While the group is under the minimum, the timer is held at zero, so the wait
                // starts over once the group recovers.
                while (group.entities.Count < GameManager.Instance.globalParameter.TreeMinimiumGroup)
                {
                    spawnCooldown = 0;
                    yield return null;
                }

                spawnCooldown += Time.deltaTime;
                yield return null;

            }

            for (int i = 0; i < newSpawnCount; i++)
            {
                Vector2 newVector = (Random.insideUnitCircle * GameManager.Instance.globalParameter.TreeDistanceGroup);
                Vector3 positionToSpawn = group.entities[Random.Range(0, group.entities.Count)].transform.position + new Vector3(newVector.x, 0, newVector.y);
                // A hit on layer mask 512 within 10 units upward from one unit below the point
                // counts as occupied, and a new point is drawn each frame until one is free. If
                // the group shrinks below its minimum meanwhile, the cycle restarts instead.
                while (Physics.Raycast(positionToSpawn + Vector3.down, Vector3.up, 10, 512))
                {
                    if(group.entities.Count < GameManager.Instance.globalParameter.TreeMinimiumGroup)
                    {
                        OnSpawned();
                        yield break;
                    }

                    newVector = (Random.insideUnitCircle * GameManager.Instance.globalParameter.TreeDistanceGroup);
                    positionToSpawn = group.entities[Random.Range(0, group.entities.Count)].transform.position + new Vector3(newVector.x, 0, newVector.y);
                    yield return null;
                }

                EntityManager.Instance.SpawnNewEntity(eEntityType.sproutTree, positionToSpawn, Quaternion.identity);
                yield return null;
            }
        }
    }
}

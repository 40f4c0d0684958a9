/*
 * Spawns batches of wolves at a fixed point on a repeating timer, optionally shown by a cooldown
 * interface above the cave wolf. Update recomputes a stop flag each frame. The coroutine started
 * in Start reads that flag: while it is set, the timer does not advance and, after a grace period,
 * runs backwards. Once the timer completes, one wolf spawns per frame when the spot is clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WolfSpawner : MonoBehaviour
{
    public Transform spawnPosition;
    public Entity caveWolfEntity;
    public bool showCooldown;
    public bool cooldownIsStopped;
    public float spawnCooldown;
    public float stopCooldown;
    IEnumerator spawnCoroutine;
    CooldownInterface cooldownInterface;

    private void Start()
    {
        DoSpawnCooldown();
    }

    /// <summary>
    /// The timer stops whenever any entity in the wolf type lists has subtype wolf and a hunger
    /// score at or above the search-food step; break only leaves the inner loop, but the flag is
    /// already set.
    /// </summary>
    private void Update()
    {
        cooldownIsStopped = false;
        for (int i = 0; i < EntityManager.Instance.entitiesByTypes.Count; i++)
        {
            if (EntityManager.Instance.entitiesByTypes[i].type == eEntityType.wolf)
            {
                for (int j = 0; j < EntityManager.Instance.entitiesByTypes[i].entities.Count; j++)
                {
                    Entity wolf = EntityManager.Instance.entitiesByTypes[i].entities[j];
                    if (wolf.stat.subType == eEntityType.wolf && wolf.hungerScore >= GameManager.Instance.globalParameter.StepAlimentationToSearchFood)
                    {
                        cooldownIsStopped = true;
                        break;
                    }
                }
            }
        }
    }

    void DoSpawnCooldown()
    {
        spawnCoroutine = SpawnCooldownIenumator();
        StartCoroutine(spawnCoroutine);
    }

    IEnumerator SpawnCooldownIenumator()
    {
        while (true)
        {
            if (showCooldown)
            {
                cooldownInterface = PoolManager.Instance.SpawnCooldownInterface(caveWolfEntity.selectionEntity.infoDisplayParent, GameManager.Instance.globalParameter.WolfSpawnCooldown, false);
            }
            spawnCooldown = 0;
            while (spawnCooldown < GameManager.Instance.globalParameter.WolfSpawnCooldown)
            {
                stopCooldown = 0;
                // stopCooldown is reset on each frame the flag is off, so only an unbroken stop
                // counts. With a stop duration of 5 and a decrease of 2 per second, each further
                // second after the first 5 removes 2 seconds of progress.
                while (cooldownIsStopped)
                {
                    stopCooldown += Time.deltaTime;
                    yield return null;
                    if (stopCooldown >= GameManager.Instance.globalParameter.WolfSpawnCooldownStopDuration)
                    {
                        spawnCooldown -= Time.deltaTime * GameManager.Instance.globalParameter.WolfSpawnCooldownDecreasePerSecond;
                        spawnCooldown = Mathf.Clamp(spawnCooldown, 0, Mathf.Infinity);
                    }
                    if (showCooldown)
                    {
                        cooldownInterface.cooldown = spawnCooldown;
                    }
                }

                if (showCooldown)
                {
                    cooldownInterface.cooldown = spawnCooldown;
                }
                spawnCooldown += Time.deltaTime;
                yield return null;
            }
            if (showCooldown)
            {
                PoolManager.Instance.Despawn(cooldownInterface.transform);
            }

            // The count is a float, so fractional values round up: a count of 2.5 runs for i = 0,
            // 1 and 2 and spawns three wolves.
            for (int i = 0; i < GameManager.Instance.globalParameter.WolfSpawnCount; i++)
            {
                while (Physics.Raycast(spawnPosition.position + Vector3.down, Vector3.up, 10, 512))
                {
                    // DoSpawnCooldown starts a new coroutine with a fresh timer and interface, and
                    // yield break ends this one, so the rest of the batch is not spawned.
                    if (cooldownIsStopped)
                    {
                        DoSpawnCooldown();
                        yield break;
                    }
                    yield return null;

                }
                EntityManager.Instance.SpawnNewEntity(eEntityType.wolf, spawnPosition.position, spawnPosition.rotation);
                yield return null;
            }
        }
    }
}

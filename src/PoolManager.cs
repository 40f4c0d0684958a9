/*
 * Keeps copies of the prefabs assigned in the inspector for reuse, instead of instantiating and
 * destroying them each time. Spawn pops the most recently despawned copy of a prefab, or
 * instantiates a new one and records which prefab it came from. Despawn looks that prefab up and
 * pushes the copy back onto the prefab's idle list. Particle systems are tracked while they play,
 * so Update can hand them back once they stop. The named Spawn helpers only fix the prefab and
 * whether the given position is world or local.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses despawned copies of pooled prefabs. Spawning activates a copy and sends OnSpawned;
/// despawning sends OnDespawned, deactivates it and keeps it under the pool. Particles play when
/// spawned and go back to the pool once they stop.
/// </summary>
public class PoolManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so code that runs before this object wakes reads null; with several
    /// PoolManagers, the last one to wake is kept.
    /// </summary>
    public static PoolManager Instance;

    [Header("Interface")]
    public GameObject logPrefab;
    public GameObject cooldownInterfacePrefab;
    public GameObject treeSpawnerPrefab;

    [Header("Tools")]
    public GameObject lumberjackToolPrefab;
    public GameObject hunterToolPrefab;
    public GameObject gathererToolPrefab;
    public GameObject bouquetToolPrefab;
    public GameObject fadedBouquetToolPrefab;
    public GameObject pumpkinPrefab;

    [Header("Particles")]
    public GameObject cardAffectionParticlePrefab;
    public GameObject cardAffectionPartialParticlePrefab;
    public GameObject newRuleAppliedParticlePrefab;
    public GameObject selectionParticlePrefab;
    public GameObject layParticlePrefab;
    public GameObject hungryParticlePrefab;
    public GameObject veryHungryParticlePrefab;
    public GameObject fleeParticlePrefab;
    public GameObject loveParticlePrefab;
    public GameObject deathParticlePrefab;
    public GameObject scaredParticlePrefab;
    public GameObject cheerParticlePrefab;

    /// <summary>
    /// Idle copies per prefab; Despawn checks for duplicates before adding, so a copy sits in its
    /// list at most once.
    /// </summary>
    private Dictionary<GameObject, List<Transform>> despawnedByPrefab = new Dictionary<GameObject, List<Transform>>();
    /// <summary>
    /// Every copy this pool instantiated, keyed to its prefab; entries are never removed, and
    /// Despawn ignores any Transform missing from here.
    /// </summary>
    private Dictionary<Transform, GameObject> prefabOfInstance = new Dictionary<Transform, GameObject>();
    private List<ParticleSystem> playingParticles = new List<ParticleSystem>();

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        // Walks backward so that RemoveAt does not shift the entries still to visit.
        for (int i = playingParticles.Count - 1; i >= 0; i--)
        {
            ParticleSystem particle = playingParticles[i];
            // A destroyed ParticleSystem compares equal to null through Unity's overloaded ==, so
            // it is dropped without being despawned.
            if (particle == null)
            {
                playingParticles.RemoveAt(i);
            }
            else if (!particle.isPlaying)
            {
                playingParticles.RemoveAt(i);
                Despawn(particle.transform);
            }
        }
    }

    /// <summary>
    /// Places a copy under the parent, at a world position or, with worldPosition false, a local one.
    /// </summary>
    public Transform Spawn(GameObject prefab, Transform parent, Vector3 position, bool worldPosition = true, float scale = 1)
    {
        // Without a parent, the copy goes under the pool object itself.
        if (parent == null)
            parent = transform;

        Transform instance = null;
        if (despawnedByPrefab.TryGetValue(prefab, out List<Transform> pool))
        {
            // Copies destroyed while idle are purged, so a dead object is never handed out.
            pool.RemoveAll(x => x == null);
            if (pool.Count > 0)
            {
                // Takes the last idle copy, so reuse is last-in first-out and removal needs no
                // shifting.
                instance = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
                instance.SetParent(parent, false);
            }
        }
        if (instance == null)
        {
            instance = Instantiate(prefab, parent).transform;
            // Only new copies are registered; a reused copy already has its entry.
            prefabOfInstance[instance] = prefab;
        }

        if (worldPosition)
            instance.position = position;
        else
            instance.localPosition = position;
        // Scale is relative to the prefab's own scale and overwrites any scale left from a
        // previous use; e.g. a prefab at 2 spawned with scale 0.5 ends at 1.
        instance.localScale = prefab.transform.localScale * scale;

        instance.gameObject.SetActive(true);
        // Sent after activation, so the copy is live for its receivers; DontRequireReceiver lets
        // prefabs with no OnSpawned method pass without an error.
        instance.gameObject.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);

        ParticleSystem particle = instance.GetComponent<ParticleSystem>();
        if (particle != null)
        {
            // Update later checks whether the system is still playing; once isPlaying turns false,
            // the copy is despawned.
            particle.Play();
            playingParticles.AddDistinct(particle);
        }
        return instance;
    }

    public void Despawn(Transform instance)
    {
        // A Transform not created by Spawn is left untouched, neither pooled nor destroyed.
        if (instance == null || !prefabOfInstance.TryGetValue(instance, out GameObject prefab))
            return;
        List<Transform> pool;
        if (!despawnedByPrefab.TryGetValue(prefab, out pool))
        {
            pool = new List<Transform>();
            despawnedByPrefab[prefab] = pool;
        }
        // A second despawn of the same copy stops here; otherwise the copy would appear twice in
        // the list and two spawns could return the same object.
        if (pool.Contains(instance))
            return;

        // OnDespawned is sent while the copy is still active, before it is deactivated.
        instance.gameObject.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
        instance.gameObject.SetActive(false);
        // Moving the idle copy under the pool keeps it alive if its former parent is later
        // destroyed.
        instance.SetParent(transform, false);
        // Keeps Update from despawning a particle again; for a copy without a ParticleSystem this
        // removes nothing.
        playingParticles.Remove(instance.GetComponent<ParticleSystem>());
        pool.Add(instance);
    }

    #region Interface
    public Log SpawnLog(Transform parent)
    {
        return Spawn(logPrefab, parent, Vector3.zero, false).GetComponent<Log>();
    }

    /// <summary>
    /// The target, goal and mode are set after OnSpawned; the widget reads them a frame later.
    /// </summary>
    public CooldownInterface SpawnCooldownInterface(Transform target, float cooldownGoal, bool autoCooldown)
    {
        // Parented to the pool object itself rather than to the target.
        CooldownInterface cooldownInterface = Spawn(cooldownInterfacePrefab, transform, Vector3.zero, false).GetComponent<CooldownInterface>();
        cooldownInterface.target = target;
        cooldownInterface.cooldownGoal = cooldownGoal;
        cooldownInterface.autoCooldown = autoCooldown;
        return cooldownInterface;
    }

    public TreeSpawner SpawnTreeSpawner(Transform parent)
    {
        return Spawn(treeSpawnerPrefab, parent, Vector3.zero, false).GetComponent<TreeSpawner>();
    }
    #endregion

    #region Tools
    /// <summary>
    /// Each tool sits at the parent's local origin with the prefab's own scale.
    /// </summary>
    public Transform SpawnLumberjackTool(Transform parent)
    {
        return Spawn(lumberjackToolPrefab, parent, Vector3.zero, false);
    }

    public Transform SpawnHunterTool(Transform parent)
    {
        return Spawn(hunterToolPrefab, parent, Vector3.zero, false);
    }

    public Transform SpawnGathererTool(Transform parent)
    {
        return Spawn(gathererToolPrefab, parent, Vector3.zero, false);
    }

    public Transform SpawnBouquetTool(Transform parent)
    {
        return Spawn(bouquetToolPrefab, parent, Vector3.zero, false);
    }

    public Transform SpawnFadedBouquetTool(Transform parent)
    {
        return Spawn(fadedBouquetToolPrefab, parent, Vector3.zero, false);
    }

    public Transform SpawnPumpkin(Transform parent)
    {
        return Spawn(pumpkinPrefab, parent, Vector3.zero, false);
    }
    #endregion

    #region Particles
    public ParticleSystem SpawnCardAffectionParticlePrefab(Transform parent, Vector3 position, float scale)
    {
        return Spawn(cardAffectionParticlePrefab, parent, position, true, scale).GetComponent<ParticleSystem>();
    }

    public ParticleSystem SpawnCardAffectionPartialParticlePrefab(Transform parent, Vector3 position, float scale)
    {
        return Spawn(cardAffectionPartialParticlePrefab, parent, position, true, scale).GetComponent<ParticleSystem>();
    }

    public ParticleSystem SpawnSelectionParticle(Transform parent, Vector3 position, float scale)
    {
        return Spawn(selectionParticlePrefab, parent, position, true, scale).GetComponent<ParticleSystem>();
    }

    public Transform SpawnNewRuleAppliedParticle(Vector3 position, float scale)
    {
        // Parented to the pool, so the effect stays where it was spawned whatever moves
        // afterwards.
        return Spawn(newRuleAppliedParticlePrefab, transform, position, true, scale);
    }

    public Transform SpawnLayParticle(Vector3 position)
    {
        return Spawn(layParticlePrefab, transform, position);
    }

    public Transform SpawnDeathParticle(Vector3 position)
    {
        return Spawn(deathParticlePrefab, transform, position);
    }

    public Transform SpawnHungryParticle(Transform parent, Vector3 localPosition)
    {
        // The position is local, so the effect follows the parent as it moves.
        return Spawn(hungryParticlePrefab, parent, localPosition, false);
    }

    public ParticleSystem SpawnVeryHungryParticle(Transform parent, Vector3 localPosition)
    {
        return Spawn(veryHungryParticlePrefab, parent, localPosition, false).GetComponent<ParticleSystem>();
    }

    public Transform SpawnLoveParticle(Transform parent, Vector3 localPosition)
    {
        return Spawn(loveParticlePrefab, parent, localPosition, false);
    }

    public Transform SpawnFleeParticle(Transform parent)
    {
        return Spawn(fleeParticlePrefab, parent, Vector3.zero, false);
    }

    public Transform SpawnScaredParticle(Transform parent)
    {
        return Spawn(scaredParticlePrefab, parent, Vector3.zero, false);
    }

    public Transform SpawnCheerParticle(Transform parent)
    {
        return Spawn(cheerParticlePrefab, parent, Vector3.zero, false);
    }
    #endregion
}

/*
 * Keeps the registry of live entities and the links between them. AddToManager files each entity
 * into the full list, a per-subType bucket and the meat and vegetal food lists, then links it in
 * both directions. Existing entities whose job can act on it take it as a fight or stock target,
 * and if its own job acts on others it takes the matching existing entities. Trees are also
 * clustered by distance into EntityGroups, each mirrored by a pooled TreeSpawner. RemoveToManager
 * undoes the list entries and reclusters trees, the lookup methods return the nearest match within
 * a radius, and the spawn methods instantiate prefabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static GameManager;

/*
    Manage all entities prefab to spawn and group and info about all existing Entity scripts.
*/

/// <summary>
/// Group entities by the same ID.
/// </summary>
[Serializable]
public struct EntityGroup
{
    /// <summary>
    /// Tree spawners are matched to their groups by this ID, not by the list.
    /// </summary>
    public int ID;
    /// <summary>
    /// A reference inside a struct: copies of an EntityGroup share this list, so adding to or
    /// clearing it through any copy changes every copy.
    /// </summary>
    public List<Entity> entities;

    public EntityGroup(int _ID, List<Entity> _entities)
    {
        ID = _ID;
        entities = _entities;
    }
}

/// <summary>
/// Group entities by the same type.
/// </summary>
[Serializable]
public struct EntitiesByType
{
    public eEntityType type;
    public List<Entity> entities;

    public EntitiesByType(eEntityType type, List<Entity> entities)
    {
        this.type = type;
        this.entities = entities;
    }
}

/// <summary>
/// Group entities by the same job.
/// </summary>
[Serializable]
public struct EntitiesByResearchByJob
{
    public eEntityJob job;
    public List<Entity> entities;

    public EntitiesByResearchByJob(eEntityJob job, List<Entity> entities)
    {
        this.job = job;
        this.entities = entities;
    }
}

public class EntityManager : MonoBehaviour
{
    public static EntityManager Instance;

    /// <summary>
    /// Searched in order by the subType in each prefab's entityStatSetup; the first match is used.
    /// </summary>
    public List<Entity> entityPrefabList;
    public Transform treeSpawnerParent;
    /// <summary>
    /// Prefabs that a new house picks from at random when it spawns its inhabitants.
    /// </summary>
    public List<Entity> humanEntities;

    [Header("Debug")]
    public List<Color> colorList;

    [Header("On game value")]
    public List<Entity> allEntities;
    public List<EntitiesByType> entitiesByTypes;
    public List<Entity> entitiesByMeatFood;
    public List<Entity> entitiesByVegetalFood;
    public List<EntityGroup> treeGroupList;

    /// <summary>
    /// One pooled spawner per tree group, brought in line with treeGroupList at the end of
    /// AddTreeOnGroupList.
    /// </summary>
    List<TreeSpawner> treeSpawnerList;
    /// <summary>
    /// Next ID for a new tree group; it only ever increases.
    /// </summary>
    int newID = 0;
    /// <summary>
    /// Copied into each entity's isEnabled when it registers, so entities added after
    /// EnableAllEntities or DisableAllEntities match the rest.
    /// </summary>
    bool enabledEntity;

    #region BASE_METHODS
    public void Awake()
    {
        // AddToManager and the lookups depend on the lists built here.
        Instance = this;
        entitiesByTypes = new List<EntitiesByType>();
        // One bucket per enum value, indexed by (int)subType; this assumes eEntityType has no more
        // than 24 values in order from 0, or lookups go out of range.
        for (int i = 0; i < 24; i++)
        {
            entitiesByTypes.Add(new EntitiesByType((eEntityType)i, new List<Entity>()));
        }
        entitiesByMeatFood = new List<Entity>();
        entitiesByVegetalFood = new List<Entity>();
        treeGroupList = new List<EntityGroup>();
        treeSpawnerList = new List<TreeSpawner>();
    }

    #endregion

    #region MAIN_METHODS
    public void AddToManager(Entity entity)
    {
        // None of these lists checks for duplicates, so each entity must be registered only once.
        allEntities.Add(entity);
        entitiesByTypes[(int)entity.stat.subType].entities.Add(entity);
        if (entity.stat.isMeatFood)
            entitiesByMeatFood.Add(entity);
        if (entity.stat.isVegetalFood)
            entitiesByVegetalFood.Add(entity);

        entity.transform.SetParent(transform);
        entity.isEnabled = enabledEntity;

        // First pass: the new entity is offered as a target to the existing entities whose job can
        // act on it. Living subtypes become fight targets, and meat, berry and wood subtypes
        // become stock targets. The scan includes the new entity itself, because it is already in
        // allEntities.
        switch (entity.stat.subType)
        {
            case eEntityType.human:
                foreach (Entity hunter in allEntities)
                {
                    if (hunter.stat.job == eEntityJob.predator)
                    {
                        AddEntityToFightList(hunter, entity);
                    }
                    else if (hunter.stat.job == eEntityJob.superPredator || hunter.stat.job == eEntityJob.omnivore)
                    {
                        AddEntityToFightList(hunter, entity);
                    }
                }
                break;
            case eEntityType.tree:
                foreach (Entity lumberjack in allEntities)
                {
                    if (lumberjack.stat.job == eEntityJob.lumberjack)
                    {
                        AddEntityToFightList(lumberjack, entity);
                    }
                }
                // Trees also join or form a proximity group.
                AddTreeOnGroupList(entity);
                break;
            case eEntityType.rabbit:
                foreach (Entity hunter in allEntities)
                {
                    if (hunter.stat.job == eEntityJob.hunter)
                    {
                        AddEntityToFightList(hunter, entity);
                    }
                    else if (hunter.stat.job == eEntityJob.predator)
                    {
                        AddEntityToFightList(hunter, entity);
                    }
                    else if (hunter.stat.job == eEntityJob.superPredator || hunter.stat.job == eEntityJob.omnivore)
                    {
                        AddEntityToFightList(hunter, entity);
                    }
                }
                break;
            case eEntityType.meatRabbit:
                foreach (Entity hunter in allEntities)
                {
                    if (hunter.stat.job == eEntityJob.hunter)
                    {
                        AddEntityToStockList(hunter, entity);
                    }
                }
                break;
            case eEntityType.chicken:
                foreach (Entity hunter in allEntities)
                {
                    if (hunter.stat.job == eEntityJob.predator)
                    {
                        AddEntityToFightList(hunter, entity);
                    }
                    else if (hunter.stat.job == eEntityJob.superPredator || hunter.stat.job == eEntityJob.omnivore)
                    {
                        AddEntityToFightList(hunter, entity);
                    }
                }
                break;
            case eEntityType.meatChicken:
                foreach (Entity hunter in allEntities)
                {
                    if (hunter.stat.job == eEntityJob.hunter)
                    {
                        AddEntityToStockList(hunter, entity);
                    }
                }
                break;
            case eEntityType.bushBerry:
                foreach (Entity gatherer in allEntities)
                {
                    if (gatherer.stat.job == eEntityJob.gatherer)
                    {
                        AddEntityToFightList(gatherer, entity);
                    }
                    else if (gatherer.stat.job == eEntityJob.herbivore || gatherer.stat.job == eEntityJob.omnivore || gatherer.stat.job == eEntityJob.superPredator)
                    {
                        AddEntityToFightList(gatherer, entity);
                    }
                }
                break;
            case eEntityType.berry:
                foreach (Entity gatherer in allEntities)
                {
                    if (gatherer.stat.job == eEntityJob.gatherer)
                    {
                        AddEntityToStockList(gatherer, entity);
                    }
                }
                break;
            case eEntityType.wolf:
                foreach (Entity predator in allEntities)
                {
                    if (predator.stat.job == eEntityJob.superPredator)
                    {
                        AddEntityToFightList(predator, entity);
                    }
                }
                break;
            case eEntityType.meatWolf:
                foreach (Entity hunter in allEntities)
                {
                    if (hunter.stat.job == eEntityJob.hunter)
                    {
                        AddEntityToStockList(hunter, entity);
                    }
                }
                break;
            case eEntityType.bear:
                foreach (Entity predator in allEntities)
                {
                    if (predator.stat.job == eEntityJob.superPredator)
                    {
                        AddEntityToFightList(predator, entity);
                    }
                }
                break;
            case eEntityType.meatBear:
                foreach (Entity hunter in allEntities)
                {
                    if (hunter.stat.job == eEntityJob.hunter)
                    {
                        AddEntityToStockList(hunter, entity);
                    }
                }
                break;
            case eEntityType.wood:
                foreach (Entity lumberjack in allEntities)
                {
                    if (lumberjack.stat.job == eEntityJob.lumberjack)
                    {
                        AddEntityToStockList(lumberjack, entity);
                    }
                }
                break;
            case eEntityType.house:
                // Houses register with the Village, and a house with doSpawnNewEntity set spawns
                // its inhabitants at this point.
                Village.Instance.houseList.Add(entity);

                if (entity.doSpawnNewEntity)
                {
                    // Integer Random.Range excludes its upper bound, hence the + 1: a range of (1,
                    // 3) yields 1, 2 or 3 humans.
                    int count = UnityEngine.Random.Range((int)GameManager.Instance.globalParameter.HouseSpawnNewHumanRange.x, (int)GameManager.Instance.globalParameter.HouseSpawnNewHumanRange.y + 1);
                    for (int i = 0; i < count; i++)
                    {
                        // Each human is a random humanEntities prefab placed 1.5 units in front of
                        // the house, under the manager's transform.
                        SpawnNewEntity(humanEntities[UnityEngine.Random.Range(0, humanEntities.Count)], entity.transform.position + entity.transform.forward * 1.5f, Quaternion.Euler(0, 180, 0));
                    }
                }
                break;
        }

        // Second pass, in the reverse direction: if the new entity's job acts on others, it
        // collects every existing match. The Contains guards skip targets the first pass already
        // added, which happens when the entity is itself a match.
        switch (entity.stat.job)
        {
            case eEntityJob.lumberjack:
                foreach (Entity possibleEntity in allEntities)
                {
                    if (possibleEntity.stat.subType == eEntityType.tree && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.wood && !entity.stat.jobEntityToStock.Contains(possibleEntity))
                    {
                        AddEntityToStockList(entity, possibleEntity);
                    }
                }
                break;
            case eEntityJob.hunter:
                // Hunters fight only rabbits here, but they stock all four meat subtypes.
                foreach (Entity possibleEntity in allEntities)
                {
                    if (possibleEntity.stat.subType == eEntityType.rabbit && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if ((possibleEntity.stat.subType == eEntityType.meatRabbit || possibleEntity.stat.subType == eEntityType.meatChicken || possibleEntity.stat.subType == eEntityType.meatWolf || possibleEntity.stat.subType == eEntityType.meatBear) && !entity.stat.jobEntityToStock.Contains(possibleEntity))
                    {
                        AddEntityToStockList(entity, possibleEntity);
                    }
                }
                break;
            case eEntityJob.gatherer:
                foreach (Entity possibleEntity in allEntities)
                {
                    if (possibleEntity.stat.subType == eEntityType.bushBerry && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.berry && !entity.stat.jobEntityToStock.Contains(possibleEntity))
                    {
                        AddEntityToStockList(entity, possibleEntity);
                    }
                }
                break;
            case eEntityJob.predator:
                foreach (Entity possibleEntity in allEntities)
                {
                    if (possibleEntity.stat.subType == eEntityType.human && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.rabbit && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.chicken && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                }
                break;
            case eEntityJob.herbivore:
                foreach (Entity possibleEntity in allEntities)
                {
                    if (possibleEntity.stat.subType == eEntityType.bushBerry && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                }
                break;
            case eEntityJob.omnivore:
                foreach (Entity possibleEntity in allEntities)
                {
                    if (possibleEntity.stat.subType == eEntityType.human && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.rabbit && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.chicken && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.bushBerry && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                }
                break;
            case eEntityJob.superPredator:
                foreach (Entity possibleEntity in allEntities)
                {
                    if (possibleEntity.stat.subType == eEntityType.human && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.rabbit && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.chicken && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.bushBerry && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.wolf && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                    else if (possibleEntity.stat.subType == eEntityType.bear && !entity.stat.jobEntityToFight.Contains(possibleEntity))
                    {
                        AddEntityToFightList(entity, possibleEntity);
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Reverses the list entries made by AddToManager. The fight and stock lists of other entities
    /// are not touched here.
    /// </summary>
    public void RemoveToManager(Entity entity)
    {
        allEntities.Remove(entity);
        entitiesByTypes[(int)entity.stat.subType].entities.Remove(entity);
        if (entity.stat.isMeatFood)
            entitiesByMeatFood.Remove(entity);
        if (entity.stat.isVegetalFood)
            entitiesByVegetalFood.Remove(entity);

        // Removing a tree can break a chain of nearby trees, so its group is dissolved and the
        // remaining members are re-added one by one with the old ID offered. Example: trees A-B-C
        // in group 4 lose B; A finds no group and takes ID 4 again, and C, too far from A, gets a
        // fresh ID. The group splits in two.
        if (entity.stat.subType == eEntityType.tree)
        {
            List<Entity> groupEntities = new List<Entity>();
            int groupID = -1;
            foreach (EntityGroup group in treeGroupList)
            {
                if (group.entities.Contains(entity))
                {
                    groupEntities.AddRange(group.entities);
                    // Clearing through the struct copy empties the shared list, so the group is
                    // dropped as empty on the next AddTreeOnGroupList.
                    group.entities.Clear();
                    groupID = group.ID;
                    break;
                }
            }
            groupEntities.RemoveAll((x) => x == entity);
            foreach (Entity e in groupEntities)
            {
                AddTreeOnGroupList(e, groupID);
            }
        }
    }

    public void EnableAllEntities()
    {
        enabledEntity = true;

        foreach (Entity entity in allEntities)
        {
            entity.isEnabled = enabledEntity;
        }
    }

    public void DisableAllEntities()
    {
        enabledEntity = false;

        foreach (Entity entity in allEntities)
        {
            entity.isEnabled = enabledEntity;
        }
    }

    /// <summary>
    /// Get a list of all entity with the same type.
    /// </summary>
    /// <param name="typeToSearch"></param>
    /// <returns>A list base on the type we are searching.</returns>
    public List<Entity> GetEntityWithSpecificType(eEntityType typeToSearch)
    {
        // Returns the live bucket, not a copy, so changes made to the result change the registry.
        return entitiesByTypes[(int)typeToSearch].entities;
    }

    /// <summary>
    /// Get an entity with the same type as we search. This searching method sort the list to get the nearest entity.
    /// </summary>
    /// <param name="typeToSearch"></param>
    /// <param name="position"></param>
    /// <param name="radiusMax"></param>
    /// <returns>Entity of the same base on type we are searching.</returns>
    public Entity GetNearEntityWithSpecificType(eEntityType typeToSearch, Vector3 position, float radiusMax, bool canGetOnStockage, bool canGetCarryEntity = false)
    {
        // OrderBy with ToList builds a new sorted list and leaves the bucket's order untouched.
        // The first, and so nearest, entity strictly closer than radiusMax that passes both
        // filters is returned. A candidate passes if it is not on stockage or canGetOnStockage is
        // set, and it is not carried or canGetCarryEntity is set.
        List<Entity> entitiesToSearch = entitiesByTypes[(int)typeToSearch].entities;
        if (entitiesToSearch.Count > 0)
        {
            entitiesToSearch = entitiesToSearch.OrderBy(x => Vector3.Distance(position, x.transform.position)).ToList();
            for (int i = 0; i < entitiesToSearch.Count; i++)
            {
                if (Vector3.Distance(position ,entitiesToSearch[i].transform.position) < radiusMax)
                {
                    if (!entitiesToSearch[i].isOnStockage || (entitiesToSearch[i].isOnStockage && canGetOnStockage))
                    {
                        if (!entitiesToSearch[i].isCarried || (entitiesToSearch[i].isCarried && canGetCarryEntity))
                        {
                            return entitiesToSearch[i];
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Find an entity for feed. This method sort the list to give us a closest valid entity to eat.
    /// </summary>
    /// <param name="entityToFeed">Entity to feed.</param>
    /// <param name="radiusMax">The max distance to get.</param>
    /// <returns>Valid entity found or null.</returns>
    public Entity GetNearEntityMeatFood(Entity entityToFeed, float radiusMax)
    {
        // Returns the nearest meat food entry within radiusMax whose mainType differs from the
        // eater's, so an entity is never offered food of its own mainType. Returns null if the
        // list is empty or nothing qualifies.
        List<Entity> entitiesToSearch = entitiesByMeatFood;

        if (entitiesToSearch.Count > 0)
        {
            entitiesToSearch = entitiesToSearch.OrderBy(x => Vector3.Distance(entityToFeed.transform.position, x.transform.position)).ToList();
            for (int i = 0; i < entitiesToSearch.Count; i++)
            {
                if (Vector3.Distance(entityToFeed.transform.position, entitiesToSearch[i].transform.position) < radiusMax)
                {
                    if (entitiesToSearch[i].stat.mainType != entityToFeed.stat.mainType || (entitiesToSearch[i].stat.mainType != entityToFeed.stat.mainType && entityToFeed.hungerScore <= 100f))
                    {
                        return entitiesToSearch[i];
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Find an entity for feed. This method sort the list to give us a closest valid entity to eat.
    /// </summary>
    /// <param name="entityToFeed">Entity to feed.</param>
    /// <param name="radiusMax">The max distance to get.</param>
    /// <returns>Valid entity found or null.</returns>
    public Entity GetNearEntityVegetalFood(Entity entityToFeed, float radiusMax)
    {
        // Same search as GetNearEntityMeatFood, run over the vegetal food list.
        List<Entity> entitiesToSearch = entitiesByVegetalFood;

        if (entitiesToSearch.Count > 0)
        {
            entitiesToSearch = entitiesToSearch.OrderBy(x => Vector3.Distance(entityToFeed.transform.position, x.transform.position)).ToList();
            for (int i = 0; i < entitiesToSearch.Count; i++)
            {
                if (Vector3.Distance(entityToFeed.transform.position, entitiesToSearch[i].transform.position) < radiusMax)
                {
                    if (entitiesToSearch[i].stat.mainType != entityToFeed.stat.mainType || (entitiesToSearch[i].stat.mainType != entityToFeed.stat.mainType && entityToFeed.hungerScore <= 100f))
                    {
                        return entitiesToSearch[i];
                    }
                }
            }
        }

        return null;
    }
    #endregion

    #region SPAWN_METHODS
    /// <summary>
    /// The parent defaults to the manager's transform. With instanciate false, the matching prefab
    /// itself is returned rather than a scene copy.
    /// </summary>
    public Entity SpawnNewEntity(eEntityType entityType, Vector3 position, Quaternion rotation, Transform parent = null, bool instanciate = true)
    {
        if (parent == null)
            parent = transform;

        for (int i = 0; i < entityPrefabList.Count; i++)
        {
            if (entityPrefabList[i].entityStatSetup.entityStat.subType == entityType)
            {
                if (instanciate)
                    return Instantiate(entityPrefabList[i], position, rotation, parent).GetComponent<Entity>();
                else
                    return entityPrefabList[i];
            }
        }
        // An unknown type logs an error and returns null, so callers must handle null.
        Debug.LogError($"No entry for the entity type : \"{entityType}\" on EntityManager. Please add this.");
        return null;
    }

    public Entity SpawnNewEntity(Entity entity, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        if (parent == null)
            parent = transform;
        // This overload instantiates the given prefab directly, with no lookup in
        // entityPrefabList.
        return Instantiate(entity, position, rotation, parent).GetComponent<Entity>();

    }
    #endregion

    #region ENTITY_ACTIONS_LIST_METHODS
    /// <summary>
    /// Register when we can fight the target entity.
    /// </summary>
    /// <param name="original">The entity who can fight target entity.</param>
    /// <param name="target">The target entity we can fight.</param>
    public static void AddEntityToFightList(Entity original, Entity target)
    {
        // There is no duplicate check here; AddToManager's second pass uses Contains guards where
        // needed. The closure captures original and target, and it is attached to target's
        // onDisableActions; when invoked, it calls TryRemoveFromList with a ref to original's
        // fight list.
        original.stat.jobEntityToFight.Add(target);
        target.onDisableActions += () => target.TryRemoveFromList(original, ref original.stat.jobEntityToFight);
    }

    /// <summary>
    /// Register when we can stock the target entity.
    /// </summary>
    /// <param name="original">The entity who can stock target entity.</param>
    /// <param name="target">The target entity we can stock.</param>
    public static void AddEntityToStockList(Entity original, Entity target)
    {
        // Works like AddEntityToFightList, but for the stock list.
        original.stat.jobEntityToStock.Add(target);
        target.onDisableActions += () => target.TryRemoveFromList(original, ref original.stat.jobEntityToStock);
    }
    #endregion
    #region TREE_GROUP

    /// <summary>
    /// Reorganize a group.
    /// </summary>
    public void CheckTreeGroup(Entity entity)
    {
        // Does the same dissolve-and-re-add as the tree branch of RemoveToManager, but the entity
        // keeps its place and is re-added too. An entity in no group gives an empty list, and
        // nothing changes.
        List<Entity> groupEntities = new List<Entity>();
        int groupID = -1;
        foreach (EntityGroup group in treeGroupList)
        {
            if (group.entities.Contains(entity))
            {
                groupEntities.AddRange(group.entities);
                group.entities.Clear();
                groupID = group.ID;
                break;
            }
        }
        foreach (Entity e in groupEntities)
        {
            AddTreeOnGroupList(e, groupID);
        }
    }

    /// <summary>
    /// Reorganize tree by group.
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="forceID"></param>
    void AddTreeOnGroupList(Entity entity , int forceID = -1)
    {
        // Groups emptied by a dissolve or merge are dropped first, which also frees their IDs for
        // forceID. The early return below stops a tree from being listed twice.
        treeGroupList.RemoveAll((x) => x.entities.Count == 0);

        foreach (EntityGroup group in treeGroupList)
        {
            if (group.entities.Contains(entity))
            {
                return;
            }
        }

        bool joinedGroup = false;
        // The tree joins the first group that has any member within TreeDistanceGroup, and
        // joinedGroup stops the scan of later groups. A tree close to two groups joins only one
        // here; the merge loop below then combines the two.
        foreach (EntityGroup group in treeGroupList)
        {
            for (int j = 0; j < group.entities.Count && !joinedGroup; j++)
            {
                if (Vector3.Distance(group.entities[j].transform.position, entity.transform.position) <= GameManager.Instance.globalParameter.TreeDistanceGroup)
                {
                    group.entities.Add(entity);
                    joinedGroup = true;
                }
            }
        }

        // forceID is used only if no current group holds it; otherwise a fresh newID is taken.
        if (!joinedGroup && forceID != -1)
        {
            bool idAlreadyUsed = false;
            foreach (EntityGroup group in treeGroupList)
            {
                if (group.ID == forceID)
                {
                    treeGroupList.Add(new EntityGroup(newID, new List<Entity>() { entity }));
                    newID += 1;
                    idAlreadyUsed = true;
                    break;
                }
            }
            if (!idAlreadyUsed)
                treeGroupList.Add(new EntityGroup(forceID, new List<Entity>() { entity }));
        }
        else if (!joinedGroup)
        {
            treeGroupList.Add(new EntityGroup(newID, new List<Entity>() { entity }));
            newID += 1;
        }

        // Merge passes repeat until no two groups have members within TreeDistanceGroup. Each
        // false pass empties one non-empty group, so the group count drops every time and the loop
        // ends.
        do { } while (!TreeGroupListIsSorted());

        // Walks backwards so that removing a spawner does not shift indices still to be visited. A
        // spawner whose group ID no longer exists goes back to the pool, and the others take the
        // group's current list.
        for (int i = treeSpawnerList.Count - 1; i > -1; i--)
        {
            bool canDespawn = true;
            foreach (EntityGroup group in treeGroupList)
            {
                if (treeSpawnerList[i].group.ID == group.ID)
                {
                    // Assigning the list reference points the spawner at the same list object as
                    // treeGroupList, so later changes to the group show up in the spawner too.
                    treeSpawnerList[i].group.entities = group.entities;
                    canDespawn = false;
                    break;
                }
            }
            if (canDespawn)
            {
                PoolManager.Instance.Despawn(treeSpawnerList[i].transform);
                treeSpawnerList.RemoveAll((x) => x == treeSpawnerList[i]);
            }
        }
        // Every group without a spawner gets one from the pool; the struct copy given to the
        // spawner shares the group's entity list.
        foreach (EntityGroup entitygroup in treeGroupList)
        {
            bool shouldSpawn = true;
            foreach (TreeSpawner spawner in treeSpawnerList)
            {
                if (entitygroup.ID == spawner.group.ID)
                {
                    spawner.group.entities = entitygroup.entities;
                    shouldSpawn = false;
                    break;
                }
            }
            if (shouldSpawn)
            {
                TreeSpawner newSpawner = PoolManager.Instance.SpawnTreeSpawner(treeSpawnerParent);
                newSpawner.group = entitygroup;
                treeSpawnerList.Add(newSpawner);
            }
        }
    }
    /// <summary>
    /// Besides checking, this method changes the groups. It finds the first pair of distinct groups
    /// with two members within TreeDistanceGroup, moves the second group's members into the first,
    /// clears the second and returns false. It returns true only when no such pair remains.
    /// Example: group 1 {A} and group 2 {B}, with A and B close, become 1 {A, B}, and group 2 is
    /// removed on the next call.
    /// </summary>
    bool TreeGroupListIsSorted()
    {
        treeGroupList.RemoveAll((x) => x.entities.Count == 0);

        foreach (EntityGroup group in treeGroupList)
        {
            for (int i = 0; i < group.entities.Count; i++)
            {
                foreach (EntityGroup otherGroup in treeGroupList)
                {
                    if (group.ID != otherGroup.ID)
                        for (int j = 0; j < otherGroup.entities.Count; j++)
                        {
                            if (Vector3.Distance(group.entities[i].transform.position, otherGroup.entities[j].transform.position) <= GameManager.Instance.globalParameter.TreeDistanceGroup)
                            {
                                // Returning right after the merge means the loops never go on over
                                // lists that have just changed.
                                group.entities.AddRange(otherGroup.entities);
                                otherGroup.entities.Clear();
                                return false;
                            }
                        }
                }
            }
        }
        return true;
    }
    #endregion
}

using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Narrows a set of entities by the criteria selected in targetChoice; each selected criterion must
/// match.
/// </summary>
[Serializable]
public class EntityFilter
{
    /// <summary>
    /// Flags can be combined, and each set flag adds one more condition an entity must pass.
    /// </summary>
    [Flags]
    public enum TargetChoice { Name = 1, Type = 2, Job = 4, Gender = 8, Alimentation = 16 } // Planification d'autres filtres
    public TargetChoice targetChoice;

    public eEntityType[] typeFilter;
    public eEntityJob[] jobFilter;
    public eEntityGender[] genderFilter;
    public eEntityAlimentation alimentationFilter;
    public EntityFilter[] possessionsFilter;
    public EntityFilter[] possessedFilter;

    [HideInInspector]
    public Entity targetEntity;


    public EntityFilter()
    {
        possessionsFilter = new EntityFilter[0];
        possessedFilter = new EntityFilter[0];
        typeFilter = new eEntityType[0];
        jobFilter = new eEntityJob[0];
        genderFilter = new eEntityGender[0];
    }

    /// <summary>
    /// Return a list of entities that meets the criterias of this filter
    /// </summary>
    /// <param name="additionalFilter"></param>
    /// <param name="entitiesList"></param>
    /// <returns></returns>
    public Entity[] GetEntities(EntityFilter additionalFilter = null, params Entity[] entitiesList)
    {
        // A null or empty list means filtering over all entities.
        if (entitiesList == null || entitiesList.Length == 0)
            entitiesList = EntityManager.Instance.allEntities.ToArray();

        // With no flags the input is returned unfiltered, including dead entities.
        if (targetChoice == 0)
        {
            // Return whole array
            return entitiesList;
        }

        List<Entity> entities = new List<Entity>(entitiesList);

        if (targetChoice.HasFlag(TargetChoice.Type))
        {
            // Iterating backwards keeps RemoveAt from skipping the element after each removed one.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                if (!typeFilter.Contains(entities[i].stat.subType))
                {
                    entities.RemoveAt(i);
                }
            }
        }

        if (targetChoice.HasFlag(TargetChoice.Job))
        {
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                if (!jobFilter.Contains(entities[i].stat.job))
                {
                    entities.RemoveAt(i);
                }
            }
        }

        if (targetChoice.HasFlag(TargetChoice.Gender))
        {
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                if (!genderFilter.Contains(entities[i].stat.gender))
                {
                    entities.RemoveAt(i);
                }
            }
        }

        if (targetChoice.HasFlag(TargetChoice.Alimentation))
        {
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                // Alimentation is a single value that must match exactly, unlike the array-based
                // criteria above.
                if (entities[i].stat.alimentation != alimentationFilter)
                {
                    entities.RemoveAt(i);
                }
            }
        }

        // Dead entities are removed before the Name pick, so the named target is alive when it is
        // chosen.
        entities = entities.Where(x => !x.isDead).ToList();

        if (targetChoice.HasFlag(TargetChoice.Name))
        {
            // The named target is kept across calls while it lives; when it is gone another live
            // match is picked, and it is cleared when no entity matches.
            if (targetEntity == null || targetEntity.isDead)
            {
                // Pick a random entity and keep it as the named target
                targetEntity = entities.Count > 0 ? entities.GetRandomValue() : null;
            }
            // The filter stands for its one target only.
            return entities.Contains(targetEntity) ? new Entity[] { targetEntity } : new Entity[0];
        }

        // Add additionnalFilter
        if (additionalFilter != null)
        {
            // The guard is needed because an empty array would make the additional filter start
            // over from all entities.
            if (entities.Count > 0)
                return additionalFilter.GetEntities(entities.ToArray());
        }
        
        return entities.ToArray();
    }

    /// <summary>
    /// Return a list of entities from all the entities in the game that
    /// meets the criterias of this filter
    /// </summary>
    /// <returns></returns>
    public Entity[] GetEntities()
    {
        return GetEntities(EntityManager.Instance.allEntities.ToArray());
    }

    public Entity[] GetEntities(params Entity[] entitiesList)
    {
        return GetEntities(null, entitiesList);
    }

    /// <summary>
    /// Return true if the entity meets the criterias of this filter
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    public bool IsEntityInFilter(Entity entity)
    {
        // Runs the whole filter on this one entity; with the Name flag set, this call can make it
        // the targetEntity.
        return GetEntities(entity).Length > 0;
    }
}

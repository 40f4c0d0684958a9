/*
 * Describes one kind of entity as a serializable bundle of settings: types and height, health,
 * movement, attack, food and hunger, social traits, job targets, and what it carries, drops or
 * turns into, plus egg laying, scare, fire, scale and selectability. Copy builds a new instance
 * field by field. Transmission passes a chosen subset of identity fields on to another instance.
 * In both, only references are assigned, so lists and entity references end up shared rather than
 * duplicated.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Marked serializable so Unity can store it inside other serialized objects, such as the asset
/// wrapper, and edit it in the Inspector.
/// </summary>
[System.Serializable]
public class EntityStat
{

    [Header("Main Stats")]
    public eEntityType mainType;
    public eEntityType subType;
    public eEntityHeight height;
    public string myName;
    public float heathMax;

    [Header("Movements")]
    public float moveSpeed;
    public bool isTraversable;

    [Header("Attacks")]
    public bool canAttack;
    public float attackDamage;

    [Header("Foods")]
    public bool isMeatFood;
    public bool isVegetalFood;
    [Header("Alimentations")]

    public bool needToEat;
    public eEntityAlimentation alimentation;
    public float hungerSpeed;
    public float hungerDamage;
    public float hungerRatio;

    [Header("Social Relations")]
    public bool canTalk;
    public eEntityGender gender;
    public List<eEntityGender> sexualOrientation;

    [Header("Jobs")]
    public eEntityJob job;
    public List<Entity> jobEntityToFight;
    public List<Entity> jobEntityToStock;

    [Header("Possessions")]
    public Entity entityCarried;
    public bool transmissionDataToSpawnedEntityOnDeath;
    public Entity spawnedEntityOnDeath;
    public Entity spawnedEntityOnDeathBurned;

    public List<Entity> entitiesDroppedOnDeath;
    [Header("Transformation")]
    public float transformationTimer;
    public bool showTransformationCooldown;
    public Entity transformationEntityAferTimer;
    public eEntityHeight heightWhoPauseTransformation;
    [Header("Egg Laying & Scare")]
    public bool canLay;
    public Entity entityToLay;
    public bool isScaryForAll;
    public List<Entity> scaryEntities;
    public List<eEntityType> scaryTypes;
    public bool canBurn;
    public bool onFire;
    /// <summary>
    /// Returns a new instance with each field declared in the class assigned from this one,
    /// including scale and canBeSelected declared further down. Value fields become independent,
    /// but the lists (sexual orientation, job targets, drops, scary entities and types) are the
    /// same List objects, so adding to one instance's list changes the other's too.
    /// </summary>
    public EntityStat Copy()
    {
        return new EntityStat()
        {
            mainType = mainType,
            subType=subType,
            height = height,
            myName = myName,
            heathMax = heathMax,
            moveSpeed = moveSpeed,
            canAttack = canAttack,
            attackDamage = attackDamage,
            isTraversable = isTraversable,
            isMeatFood = isMeatFood,
            isVegetalFood = isVegetalFood,
            needToEat = needToEat,
            hungerSpeed = hungerSpeed,
            hungerDamage = hungerDamage,
            hungerRatio = hungerRatio,
            alimentation = alimentation,
            canTalk = canTalk,
            gender = gender,
            sexualOrientation = sexualOrientation,
            job = job,
            jobEntityToFight = jobEntityToFight,
            jobEntityToStock= jobEntityToStock,
            entityCarried = entityCarried,
            transmissionDataToSpawnedEntityOnDeath = transmissionDataToSpawnedEntityOnDeath,
            spawnedEntityOnDeath = spawnedEntityOnDeath,
            spawnedEntityOnDeathBurned = spawnedEntityOnDeathBurned,
            entitiesDroppedOnDeath = entitiesDroppedOnDeath,
            transformationTimer = transformationTimer,
            transformationEntityAferTimer = transformationEntityAferTimer,
            showTransformationCooldown = showTransformationCooldown,
            heightWhoPauseTransformation = heightWhoPauseTransformation,
            canLay = canLay,
            entityToLay = entityToLay,
            isScaryForAll = isScaryForAll,
            scaryEntities = scaryEntities,
            scaryTypes = scaryTypes,
            scale = scale,
            canBurn =  canBurn,
            onFire = onFire,
            canBeSelected = canBeSelected
        };
    }
    /// <summary>
    /// Overwrites six identity fields of the given instance with this one's values: name, gender,
    /// orientation, job, scary entities and scary types. Its other fields are left as they were,
    /// and the same instance is returned rather than a new one. Passing null throws a
    /// NullReferenceException at the first assignment.
    /// </summary>
    public EntityStat Transmission(EntityStat transmission)
    {
        transmission.myName = myName;
        transmission.gender = gender;
        transmission.sexualOrientation = sexualOrientation;
        transmission.job = job;
        transmission.scaryEntities = scaryEntities;
        transmission.scaryTypes = scaryTypes;
        return transmission;
    }

    [Header("Others")]
    public float scale = 1;
    public bool canBeSelected = true;
}

/*
 * A Rule links a subject filter, a verb and an optional complement filter, and applies the verb's
 * effect to the entities it selects. ActivateRule drives each run: BuildRule turns the verb into
 * stat flags and values, UpdateLimitedTargets tops up capped target arrays, BuildFilters selects
 * or trims subjects and complements, and ApplyRule edits stats and applies each verb's behaviour
 * to the subjects. The target arrays persist between runs, so a capped rule keeps the entities it
 * chose and only refills gaps left by null entries. Entities record the rules that touched them,
 * which blocks repeat transformations, and DeactivateRule resets every entity the rule has
 * touched.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

// ReSharper disable Unity.RedundantSerializeFieldAttribute

[CreateAssetMenu(fileName = "NewRule", menuName = "VelreMex/Rule")]
public class Rule : ScriptableObject
{
    public EntityFilter       subjectFilter           = new EntityFilter();
    /// <summary>
    /// Zero or less means no cap and every entity passing the filter is taken; a positive amount
    /// keeps at most that many, picked at random.
    /// </summary>
    public int                subjectTargetAmount     = -1;

    public EntityFilter       complementFilter        = new EntityFilter();
    public int                complementTargetAmount  = -1;
                              
    public Verb               action                  = new Verb();

    public EntityStat         entityStat              = new EntityStat();

    /// <summary>
    /// Selects which entityStat values EditEntityProperties writes onto targets; BuildRule adds
    /// flags for some verbs when the rule runs.
    /// </summary>
    public TargetFields       targetFields;

    public ListChangeEntityGender                     sexualOrientationListChange = new ListChangeEntityGender();

    public List<EntityFilter> entitiesToFightListChange          = new List<EntityFilter>();
    public List<EntityFilter> entitiesToGatherListChange         = new List<EntityFilter>();
    public ListChangeEntities entitiesDroppedOnDeathListChange   = new ListChangeEntities();

    /// <summary>
    /// Each member is its own power of two, so fields combine into one value; MoveSpeed and Social
    /// together are 32770.
    /// </summary>
    [Flags]
    public enum TargetFields
    {
        HealthMax                   = 1,
        MoveSpeed                   = 2,
        Gender                      = 4,
        SexualOrientation           = 8,
        Alimentation                = 16,
        Job                         = 32,
        FoughtByJob                 = 64,
        GatheredByJobs              = 128,
        DataTransmissionOnDeath     = 256,
        SpawnedOnDeath              = 512,
        SpawnedOnDeathBurned        = 1024,
        DropsOnDeath                = 2048,
        TransformationOverTime      = 4096,
        Attack                      = 8192,
        FireParameters              = 16384,
        Social                      = 32768,
    }

    public string ruleName;

    private bool isRuleBuilt         = false;

    public Entity[] subjectTargets;
    
    public Entity[] complementTargets;

    /// <summary>
    /// This list is not serialized, so it is not stored with the asset. It gathers every subject
    /// ever affected, so DeactivateRule and RulesManager.RemoveRule can reset those entities and
    /// reapply rules to them.
    /// </summary>
    [NonSerialized] public List<Entity> targetedEntities = new List<Entity>();

    public enum TypeOfConstraint { None, Job, Type, Alimentation }
    
    public bool            useConstraints;
    public TypeOfConstraint subjectConstraint;
    public eEntityJob       jobConstraint;
    public eEntityType      typeConstraint;
    public eEntityAlimentation alimentationConstraint;
        
    /// <summary>
    /// In the shown code, EditEntityProperties reads changeAlimentationFood and changeCanTalk to
    /// gate the Alimentation and Social groups.
    /// </summary>
    public bool changeAlimentationFood;
    public bool isAlimentationAdditive;
    public bool changeNeedToEat;
    public bool changeHungerSpeed;
    public bool changeHungerDamage;
    public bool changeHungerRatio;
    public bool changeCanTalk;
    public bool changeSocialFrequency;
    public bool changeMinToTalk;
    public bool changeMaxToFight;
    public bool changeMinToGreet;
    public bool changeMaxToInsult;
    public bool changeCanAttack;
    public bool changeAttackDamage;
    public bool changeAttackRange;
    public bool changeCanBurn;
    public bool changeOnFireCurrentState;
    
    /// <summary>
    /// Copies the filters, caps and verb from the cards and joins the card names with spaces.
    /// Subject, verb and complement cards named A, B and C give the name "A B C". Without a
    /// complement, a verb that requires one throws after the subject fields are already set.
    /// </summary>
    public void InitRule(SubjectCard subject, VerbCard verb, SubjectCard complement = null)
    {
        subjectFilter       = subject.filter;
        subjectTargetAmount = subject.targetAmount;
        action              = verb.verb;

        ruleName            = subject.cardName + ' ' + verb.cardName;
        
        if (complement != null)
        {
            complementFilter        = complement.filter;
            complementTargetAmount  = complement.targetAmount;
            ruleName                += ' ' + complement.cardName;
        }
        else if (verb.verb.requiresComplement)
        {
            throw new ArgumentException("This verb requires a complement!");
        }
    }

    /// <summary>
    /// An uncapped side is chosen again from its filter on every call, and on the subject side the
    /// choice is limited to the given targets. A capped side keeps the array prepared by
    /// UpdateLimitedTargets and is only trimmed. Shuffling before the resize keeps a random subset,
    /// so 8 matches with a cap of 3 leave 3 random entities. Complements are resolved here only
    /// when they name entities; otherwise complementTargets stays as BuildRule left it. With
    /// applyEffect, each chosen subject gets a particle one unit above it and a transformation
    /// sound.
    /// </summary>
    private void BuildFilters(bool applyEffect, Entity[] targets = null)
    {
        if (subjectTargetAmount <= 0)
            subjectTargets = subjectFilter.GetEntities(action.subjectConstraint, targets);
        
        if (subjectTargetAmount > 0 && subjectTargets.Length > subjectTargetAmount)
        {
            subjectTargets.Shuffle();
            Array.Resize(ref subjectTargets,subjectTargetAmount);
        }

        if (IsComplementTargetingEntities())
        {
            if (complementTargetAmount <= 0)
                complementTargets = complementFilter.GetEntities(action.complementConstraint);
            
            if (complementTargetAmount > 0 && complementTargets.Length > complementTargetAmount)
            {
                complementTargets.Shuffle();
                Array.Resize(ref complementTargets,complementTargetAmount);
            }
        }

        if (applyEffect)
        {
            foreach (var subjectEntity in subjectTargets)
            {
                PoolManager.Instance.SpawnNewRuleAppliedParticle(subjectEntity.transform.position + Vector3.up, 1);
                subjectEntity.entitySoundManager.Transformation();
            }
        }
    }
    
    /// <summary>
    /// Take the limited targets and complete them if n is too low
    /// </summary>
    private void UpdateLimitedTargets(ref Entity[] targets, int amount, EntityFilter filter, EntityFilter constraints)
    {
        // An uncapped side needs no top-up, because BuildFilters chooses it again in full.
        if (amount <= 0)
            return;
        
        //on retire les valeurs null de la liste de target afin qu'on puisse la completer
        targets = targets.ClearEmptyValues();

        if (targets.Length >= amount)
            return;
        
        // No targets list is passed here, so top-up candidates can be any entity that both the
        // filter and the verb's constraint accept.
        var newTargets = new List<Entity>(filter.GetEntities(constraints).Except(targets));

        // Example: amount 5 with 3 live targets gives 2 missing; candidates already targeted are
        // left out, so 2 of the shuffled new candidates are added.
        var missingTargets = amount - targets.Length;
        //on mélange puis on retire les entités de la liste si il y en a trop
        if (newTargets.Count > amount)
        {
            newTargets.Shuffle();
            // The candidate list is cut to the cap rather than to the missing count; the loop
            // below takes at most missingTargets of the candidates.
            newTargets.RemoveRange(amount,newTargets.Count - amount);
        }

        Debug.Log("found " + newTargets.Count + " potential targets");
        
        //on ajoute les ennité manquantes à la fin
        for (var i = Mathf.Min(newTargets.Count,missingTargets) - 1; i >= 0; i--)
        {
            // Counting down from min(candidates, missing) minus 1 takes the first shuffled
            // candidates, so with 2 missing and 4 candidates, index 1 and then index 0 are
            // appended.
            var newValue = newTargets[i];
            
            targets = targets.AddDistinct(newValue);
            Debug.Log("Added target");

            if (targets.Length >= amount)
                break;
        }
    }

    /// <summary>
    /// Turns verbs that change stats into targetFields flags and entityStat values before ApplyRule
    /// runs. For Be with a complement that does not name entities, the first listed type, job,
    /// gender or alimentation of the complement filter becomes the new value. A Type choice points
    /// complementTargets at that type's prefab entities, so ApplyRule can transform subjects into
    /// one of them. CanWalk sets move speed to 1 and CanTalk enables talking; the other verbs act
    /// only in ApplyRule.
    /// </summary>
    private void BuildRule()
    {
        switch (action.verb)
        {
            case VerbCard.VerbList.Be:
                if (!IsComplementTargetingEntities())
                {
                    if (complementFilter.targetChoice.HasFlag(EntityFilter.TargetChoice.Type))
                        complementTargets = GameManager.Instance.entityPrefabs[complementFilter.typeFilter[0]].entities;
                    if (complementFilter.targetChoice.HasFlag(EntityFilter.TargetChoice.Job))
                    {
                        targetFields.AddFlag(TargetFields.Job);
                        entityStat.job = complementFilter.jobFilter[0];
                    }
                    if (complementFilter.targetChoice.HasFlag(EntityFilter.TargetChoice.Gender))
                    {
                        targetFields.AddFlag(TargetFields.Gender);
                        entityStat.gender = complementFilter.genderFilter[0];
                    }
                    if (complementFilter.targetChoice.HasFlag(EntityFilter.TargetChoice.Alimentation))
                    {
                        targetFields.AddFlag(TargetFields.Alimentation);
                        changeAlimentationFood = true;
                        entityStat.alimentation = complementFilter.alimentationFilter;
                    }
                }
                break;
            
            // L'entité peut marcher
            case VerbCard.VerbList.CanWalk:
                targetFields.AddFlag(TargetFields.MoveSpeed);
                entityStat.moveSpeed = 1f;
                break;
            case VerbCard.VerbList.CanTalk:
                targetFields.AddFlag(TargetFields.Social);
                entityStat.canTalk = true;
                changeCanTalk = true;
                break;
        }

        isRuleBuilt = true;
    }

    /// <summary>
    /// An empty targets list stands for every entity, and a given list limits only uncapped subject
    /// selection. The order matters: capped arrays are topped up before BuildFilters trims and uses
    /// them, and ApplyRule runs on the final subject array. Each affected subject is then added to
    /// targetedEntities.
    /// </summary>
    public void ActivateRule(bool applyEffect,params Entity[] targets)
    {
        BuildRule();
        
        if (targets.Length == 0)
            targets = EntityManager.Instance.allEntities.ToArray();
        
        if (subjectTargetAmount > 0)
            UpdateLimitedTargets(ref subjectTargets,subjectTargetAmount,subjectFilter,action.subjectConstraint);
        if (complementTargetAmount > 0)
            UpdateLimitedTargets(ref complementTargets,complementTargetAmount,complementFilter,action.complementConstraint);
        
        BuildFilters(applyEffect,targets);

        ApplyRule(subjectTargets);
        targetedEntities.AddRangeDistinct(subjectTargets);
    }

    /// <summary>
    /// Stats flagged in targetFields are first written onto all targets at once. Then each verb's
    /// per-entity effect is applied, from the last target to the first. Be transforms a subject
    /// into a random prefab entity when the complement is a type, or copies a random named entity
    /// otherwise. Eat forces the subtype of the first complement as food. Hunt and Target add each
    /// complement not yet in the fight list. Lay spawns an entity of a random complement's main
    /// type at the origin as the egg. Fear adds complements to scary entities.
    /// </summary>
    private void ApplyRule(params Entity[] targets)
    {
        EditEntityProperties(targets);

        for (var i = targets.Length - 1; i >= 0; i--)
        {
            var subjectEntity = targets[i];
            switch (action.verb)
            {
                case VerbCard.VerbList.Be:
                    if (!IsComplementTargetingEntities() && complementFilter.targetChoice.HasFlag(EntityFilter.TargetChoice.Type))
                    {
                        //on crée il y a une transformation
                        CreateDuplicate(subjectEntity,true);
                    }
                    //l'entité doit se transformer en une certaine entité en donnéer
                    else if (IsComplementTargetingEntities())
                    {
                        //on crée il y a copie uniquement
                        CreateDuplicate(subjectEntity,false);
                    }
                    break;
                case VerbCard.VerbList.Eat:
                    // on former l'enitté à mangé qu'un type d'entité ( complement )
                    if (complementTargets.Length > 0)
                        subjectEntity.typeToEatForcedByRule = complementTargets[0].stat.subType;
                    break;
                case VerbCard.VerbList.Love:
                    subjectEntity.LoveWithEntity(complementTargets);
                    break;
                case VerbCard.VerbList.Hate:
                    foreach (var complementEntity in complementTargets)
                    {
                    }
                    break;
                case VerbCard.VerbList.Hunt:
                    foreach (var complementEntity in complementTargets)
                    {
                        if (!subjectEntity.stat.jobEntityToFight.Contains(complementEntity))
                            EntityManager.AddEntityToFightList(subjectEntity,complementEntity);
                    }
                    break;
                case VerbCard.VerbList.Target:
                    foreach (var complementEntity in complementTargets)
                    {
                        if (!subjectEntity.stat.jobEntityToFight.Contains(complementEntity))
                            EntityManager.AddEntityToFightList(subjectEntity,complementEntity);
                    }
                    break;
                case VerbCard.VerbList.Lay:
                    if (complementTargets.Length == 0)
                        break;
                    subjectEntity.stat.canLay = true;
                    subjectEntity.stat.entityToLay = EntityManager.Instance.SpawnNewEntity(complementTargets.GetRandomValue().stat.mainType , Vector3.zero, Quaternion.identity, null,false);
                    break;
                case VerbCard.VerbList.Fear:
                {
                    subjectEntity.stat.scaryEntities.AddRangeDistinct(complementTargets);
                    break;
                }
                case VerbCard.VerbList.IsFrightening:
                    subjectEntity.stat.isScaryForAll = true;
                    subjectEntity.SetPumpkin();
                    break;
            }
            
            // The rule is recorded after the switch, so CreateDuplicate treats the entity as new
            // on its first pass and skips it on later ones.
            subjectEntity.referencedInRules.AddDistinct(this);
        }
    }
    /// <summary>
    /// Each set flag copies the matching entityStat value onto every target, naming the stat field
    /// as a string, for example "heathMax". FoughtByJob and GatheredByJobs first merge the entities
    /// of every listed filter without repeats, then add them to the fight or stock lists. With no
    /// flags set, the method returns at once.
    /// </summary>
    private void EditEntityProperties(params Entity[] targets)
    {
        if (targetFields == 0)
            return;
        
        if (targetFields.HasFlag(TargetFields.HealthMax))
        {
            targets.EditProperties(entityStat.heathMax,"heathMax");
        }
        if (targetFields.HasFlag(TargetFields.MoveSpeed))
        {
            targets.EditProperties(entityStat.moveSpeed,"moveSpeed");
        }
        if (targetFields.HasFlag(TargetFields.Gender))
        {
            targets.EditProperties(entityStat.gender,"gender");
        }
        if (targetFields.HasFlag(TargetFields.SexualOrientation))
        {
            targets.UpdateList(sexualOrientationListChange,"sexualOrientation");
        }

        if (targetFields.HasFlag(TargetFields.Job))
        {
            targets.EditProperties(entityStat.job,"job");
        }
        if (targetFields.HasFlag(TargetFields.Alimentation) && changeAlimentationFood)
        {
            targets.EditProperties(entityStat.alimentation,"alimentation");
        }
        if (targetFields.HasFlag(TargetFields.FoughtByJob))
        {
            var filtersToFightList = new List<Entity>();
            foreach (var entityFilter in entitiesToFightListChange)
            {
                filtersToFightList.AddRangeDistinct(entityFilter.GetEntities());
            }
            targets.AddToListDistinct(filtersToFightList,"jobEntityToFight");
        }
        if (targetFields.HasFlag(TargetFields.GatheredByJobs))
        {
            var filtersToGatherList = new List<Entity>();
            foreach (var entityFilter in entitiesToGatherListChange)
            {
                filtersToGatherList.AddRangeDistinct(entityFilter.GetEntities());
            }
            targets.AddToListDistinct(filtersToGatherList,"jobEntityToStock");
        }
        if (targetFields.HasFlag(TargetFields.Social) && changeCanTalk)
        {
            targets.EditProperties(entityStat.canTalk,"canTalk");
        }
    }
    /// <summary>
    /// dataTransmission is true for Be with a type complement and false when a named entity is
    /// copied; it goes to DoTransformOnEntity along with a random complement entity.
    /// </summary>
    private void CreateDuplicate(Entity subjectEntity, bool dataTransmission)
    {
        // An entity already carrying this rule was transformed before, so periodic reapplication
        // does not transform it again; with no complement entity there is nothing to become.
        if (subjectEntity.referencedInRules.Contains(this) || complementTargets.Length == 0)
            return;
        
        var newEntity = subjectEntity.DoTransformOnEntity(complementTargets.GetRandomValue() , dataTransmission);
        // Every rule that referenced the old entity, this one included, is pointed at the
        // replacement so later updates and limited-target counts follow it.
        subjectEntity.referencedInRules.AddDistinct(this);
        foreach (var rule in subjectEntity.referencedInRules.Where(rule => rule != null))
        {
            rule.subjectTargets.Replace(subjectEntity,newEntity);
        }
    }

    /// <summary>
    /// A complement names concrete entities when the verb requires a complement and is not Be, or
    /// when the verb is Be and its complement filter chooses by Name. Be with a Type choice is a
    /// transformation that BuildRule prepares instead.
    /// </summary>
    private bool IsComplementTargetingEntities()
    {
        var type = action.verb;
        return (action.requiresComplement && type != VerbCard.VerbList.Be) || (type == VerbCard.VerbList.Be && complementFilter.targetChoice.HasFlag(EntityFilter.TargetChoice.Name));
    }

    /// <summary>
    /// When no RulesManager has set itself as instance, this only logs; otherwise the manager
    /// activates a copy of this rule.
    /// </summary>
    public void AddRuleToManager()
    {
        if (RulesManager.instance != null)
        {
            RulesManager.instance.AddRule(this);
            Debug.Log("Applied rule: " + name);
        }
        else
            Debug.Log("Couldn't apply rule");
    }
    /// <summary>
    /// The null check skips entities destroyed since they were targeted; RulesManager.RemoveRule
    /// then reapplies the remaining rules to the same entities.
    /// </summary>
    public void DeactivateRule()
    {
        foreach (var targetedEntity in targetedEntities)
        {
            if (targetedEntity != null)
                targetedEntity.InitEntity();
        }
    }
}

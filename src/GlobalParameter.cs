/*
 * Holds game-wide tuning values as a ScriptableObject asset, with each setting stored in a private
 * serialized field and read through a getter-only property. Values are grouped by system: card
 * hands, world generation, tree, bush, wolf and house spawning, health regeneration, hunger,
 * movement radii, social scoring, and egg laying and scare. Two methods pick a random social score
 * for a relation status. They choose a weighted list by status and pass it to one private helper
 * that performs the weighted draw.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "GlobalParameter", menuName = "VelreMex/GlobalParameter")]
public class GlobalParameter : ScriptableObject
{
    /// <summary>
    /// Fields are only assigned through serialization in this class, so each holds its type's
    /// default until the asset is edited in the Inspector.
    /// </summary>
    [Header("Card Parameter")]
    [SerializeField] int verbHandSize;
    [SerializeField] int nounHandSize;
    [SerializeField] int timeBeforeDiscardingARule;

    public int VerbHandSize { get { return verbHandSize; } }
    public int NounHandSize { get { return nounHandSize; } }
    public int TimeBeforeDiscardingARule { get { return timeBeforeDiscardingARule; } }

    [Header("World Generation")]
    [SerializeField] int chunkGenerationScopeX;
    [SerializeField] int chunkGenerationScopeZ;
    [SerializeField] eVillageGeneration villageGeneration;

    public int ChunkGenerationScopeX { get { return chunkGenerationScopeX; } }
    public int ChunkGenerationScopeZ { get { return chunkGenerationScopeZ; } }
    public eVillageGeneration VillageGeneration { get { return villageGeneration; } }


    [Header("TREE Spawn Parameter")]
    [SerializeField] float treeDistanceGroup;
    /// <summary>
    /// TreeSpawner holds its timer at zero while a group has fewer entities than this, and abandons
    /// a pending sprout placement if the group falls below it.
    /// </summary>
    [SerializeField] int treeMinimiumGroup;
    /// <summary>
    /// Read as a float range from x to y for the wait before a tree group's next spawn batch.
    /// </summary>
    [SerializeField] Vector2 treeSpawnCooldownRange;
    /// <summary>
    /// Both ends are truncated to int and y is made inclusive, so (2.9, 4.2) yields 2, 3 or 4
    /// sprouts per batch.
    /// </summary>
    [SerializeField] Vector2 treeSpawnEntityRange;

    public float TreeDistanceGroup { get { return treeDistanceGroup; } }
    public int TreeMinimiumGroup { get { return treeMinimiumGroup; } }
    public Vector2 TreeSpawnCooldownRange { get { return treeSpawnCooldownRange; } }
    public Vector2 TreeSpawnEntityRange { get { return treeSpawnEntityRange; } }

    [Header("BUSH Spawn Parameter")]
    [SerializeField] float bushSpawnCooldown;
    [SerializeField] float bushSpawnChance;

    public float BushSpawnCooldown { get { return bushSpawnCooldown; } }
    public float BushSpawnChance { get { return bushSpawnChance; } }

    [Header("WOLF Spawn Parameter")]
    [SerializeField] float wolfSpawnCooldown;
    /// <summary>
    /// WolfSpawner leaves its timer paused this many seconds of unbroken stop before it starts
    /// winding it back.
    /// </summary>
    [SerializeField] float wolfSpawnCooldownStopDuration;
    /// <summary>
    /// Seconds of spawn progress removed per second of stop once the stop duration has passed;
    /// progress never drops below zero.
    /// </summary>
    [SerializeField] float wolfSpawnCooldownDecreasePerSecond;
    /// <summary>
    /// Used as a loop bound against an int counter, so a fractional count spawns the next whole
    /// number of wolves.
    /// </summary>
    [SerializeField] float wolfSpawnCount;

    public float WolfSpawnCooldown { get { return wolfSpawnCooldown; } }
    public float WolfSpawnCooldownStopDuration { get { return wolfSpawnCooldownStopDuration; } }
    public float WolfSpawnCooldownDecreasePerSecond { get { return wolfSpawnCooldownDecreasePerSecond; } }
    public float WolfSpawnCount { get { return wolfSpawnCount; } }

    [Header("HOUSE Spawn Parameter")]
    [SerializeField] float houseSpawnDistance;
    [SerializeField] int houseSpawnWoodRequisite;
    [SerializeField] Vector2 houseSpawnNewHumanRange;
    
    public float HouseSpawnDistance { get { return houseSpawnDistance; } }
    public int HouseSpawnWoodRequisite { get { return houseSpawnWoodRequisite; } }
    public Vector2 HouseSpawnNewHumanRange { get { return houseSpawnNewHumanRange; } }


    [Header("Entity Heath Renegeration")]
    [SerializeField] float hungerScoreToHeathRegeneration;
    [SerializeField] float heathRegenerationCooldown;
    [SerializeField] float heathRegenerationValue;
    [SerializeField] float noDamageCooldownNeededToHeathRegeneration;

    public float HungerScoreToHeathRegeneration { get { return hungerScoreToHeathRegeneration; } }
    public float HeathRegenerationCooldown { get { return heathRegenerationCooldown; } }
    public float HeathRegenerationValue { get { return heathRegenerationValue; } }
    public float NoDamageCooldownNeededToHeathRegeneration { get { return noDamageCooldownNeededToHeathRegeneration; } }

    [Header("Entity Alimentation")]
    [SerializeField] float stepAlimentationToSearchFood;
    [SerializeField] float stepAlimentationToReturnVillage;

    public float StepAlimentationToSearchFood { get { return stepAlimentationToSearchFood; } }
    public float StepAlimentationToReturnVillage { get { return stepAlimentationToReturnVillage; } }

    [Header("Entity Movement Parameter")]
    [SerializeField] float displacementMaxDistanceOnNothing;
    [SerializeField] float maximumDistanceFromStartChunkOnNothing;
    [SerializeField] float radiusToDetectFood;
    [SerializeField] float radiusToDetectJobEntity;
    [SerializeField] float minAttackDistance;
    public float DisplacementMaxDistanceOnNothing { get { return displacementMaxDistanceOnNothing; } }
    public float MaximumDistanceFromStartChunkOnNothing { get { return maximumDistanceFromStartChunkOnNothing; } }
    public float RadiusToDetectFood { get { return radiusToDetectFood; } }
    public float RadiusToDetectJobEntity { get { return radiusToDetectJobEntity; } }
    public float MinAttackDistance { get { return minAttackDistance; } }

    [Header("Entity Social Parameter")]
    [SerializeField] float socialScoreToNemesis;
    [SerializeField] float socialScoreToAntagonist;
    [SerializeField] float socialScoreToEnemy;
    [SerializeField] float socialScoreToNeutral;
    [SerializeField] float socialScoreToFriend;
    [SerializeField] float socialScoreNeedToGetMarried;
    [SerializeField] float socialActionFrequency;
    [SerializeField] float socialBonusActionTalk;
    [SerializeField] float socialTalkDuration;
    [SerializeField] float socialFightDuration;
    [SerializeField] float socialMainRadius;
    [SerializeField] float socialProximityRadius;
    [SerializeField] float socialCheerDurationCooldown;
    [SerializeField] float socialChanceToCheersToNemesis;
    [SerializeField] List<WeightFloat> socialCheersScoresToNemesis;
    [SerializeField] float socialChanceToCheersToAntagonist;
    [SerializeField] List<WeightFloat> socialCheersScoresToAntagonist;
    [SerializeField] float socialChanceToCheersToEnemy;
    [SerializeField] List<WeightFloat> socialCheersScoresToEnemy;
    [SerializeField] float socialChanceToCheersToNeutral;
    [SerializeField] List<WeightFloat> socialCheersScoresToNeutral;
    [SerializeField] float socialChanceToCheersToFriend;
    [SerializeField] List<WeightFloat> socialCheersScoresToFriend;

    [SerializeField] List<WeightFloat> socialTalkScoresToEnemy;
    [SerializeField] List<WeightFloat> socialTalkScoresToNeutral;
    [SerializeField] List<WeightFloat> socialTalkScoresToFriend;
    [SerializeField] float socialFightScore;
    [SerializeField] float socialEatAndRewardByJobScore;
    [SerializeField] float socialHungryAndSeeOtherWhoEatsScore;

    public float SocialScoreToNemesis { get { return socialScoreToNemesis; } }
    public float SocialScoreToAntagonist { get { return socialScoreToAntagonist; } }
    public float SocialScoreToEnemy { get { return socialScoreToEnemy; } }
    public float SocialScoreToNeutral { get { return socialScoreToNeutral; } }
    public float SocialScoreToFriend { get { return socialScoreToFriend; } }
    public float SocialScoreNeedToGetMarried { get { return socialScoreNeedToGetMarried; } }
    public float SocialActionFrequency { get { return socialActionFrequency; } }
    public float SocialBonusActionTalk { get { return socialBonusActionTalk; } }
    public float SocialTalkDuration => socialTalkDuration;
    public float SocialFightDuration => socialFightDuration;
    public float SocialMainRadius { get { return socialMainRadius; } }
    public float SocialProximityRadius { get { return socialProximityRadius; } }
    public float SocialCheerDurationCooldown => socialCheerDurationCooldown;
    public float SocialChanceToCheersToNemesis => socialChanceToCheersToNemesis;
    /// <summary>
    /// The list getters hand out the serialized List itself, so a caller that edits the returned
    /// list edits the asset's data.
    /// </summary>
    public List<WeightFloat> SocialCheersScoresToNemesis => socialCheersScoresToNemesis;
    public float SocialChanceToCheersToAntagonist => socialChanceToCheersToAntagonist;
    public List<WeightFloat> SocialCheersScoresToAntagonist => socialCheersScoresToAntagonist;
    public float SocialChanceToCheersToEnemy => socialChanceToCheersToEnemy;
    public List<WeightFloat> SocialCheersScoresToEnemy => socialCheersScoresToEnemy;
    public float SocialChanceToCheersToNeutral => socialChanceToCheersToNeutral;
    public List<WeightFloat> SocialCheersScoresToNeutral => socialCheersScoresToNeutral;
    public float SocialChanceToCheersToFriend => socialChanceToCheersToFriend;
    public List<WeightFloat> SocialCheersScoresToFriend => socialCheersScoresToFriend;

    public List<WeightFloat> SocialTalkScoresToEnemy => socialTalkScoresToEnemy;
    public List<WeightFloat> SocialTalkScoresToNeutral => socialTalkScoresToNeutral;
    public List<WeightFloat> SocialTalkScoresToFriend => socialTalkScoresToFriend;
    public float SocialFightScore => socialFightScore;
    public float SocialEatAndRewardByJobScore => socialEatAndRewardByJobScore;
    public float SocialHungryAndSeeOtherWhoEatsScore => socialHungryAndSeeOtherWhoEatsScore;

    [Header("Egg Laying & Scare")]
    [SerializeField] Vector2 layCooldownRange;
    [SerializeField] float hungerScoreToLay;
    [SerializeField] float laysWhenScaredChance;
    [SerializeField] float minimumTimeBetweenLays;
    [SerializeField] float scareChance;
    [SerializeField] float scareRadius;

    public Vector2 LayCooldownRange => layCooldownRange;
    public float HungerScoreToLay => hungerScoreToLay;
    public float LaysWhenScaredChance => laysWhenScaredChance;
    public float MinimumTimeBetweenLays { get { return minimumTimeBetweenLays; } }
    public float ScareChance { get { return scareChance; } }
    public float ScareRadius { get { return scareRadius; } }
    /// <summary>
    /// One entry of a weighted list: weight sets how many times value is entered into the draw, and
    /// value is what the draw returns.
    /// </summary>
    [System.Serializable]
    public struct WeightFloat
    {
        public float weight;
        public float value;
    }

    /// <summary>
    /// Explicit numbers keep serialized choices stable, since Unity stores enum fields by their
    /// integer value.
    /// </summary>
    public enum eVillageGeneration
    {
        random = 0,
        center = 1,
    }


    /// <summary>
    /// Draws a talk score from the list for enemy, neutral or friend relations; any other status,
    /// such as nemesis or antagonist, gets 0 without drawing.
    /// </summary>
    public float GetSocialTalkScores(eRelationStatus _relationStatus)
    {
        switch(_relationStatus)
        {
            case eRelationStatus.enemy:
                return ReturnDistributionValueWeightFloat(SocialTalkScoresToEnemy);
            case eRelationStatus.neutral:
                return ReturnDistributionValueWeightFloat(SocialTalkScoresToNeutral);
            case eRelationStatus.friend:
                return ReturnDistributionValueWeightFloat(SocialTalkScoresToFriend);
        }

        return 0;
    }
    /// <summary>
    /// Draws a cheer score from the list matching one of the five handled statuses; any other value
    /// of the enum returns 0.
    /// </summary>
    public float GetSocialCheerScores(eRelationStatus _relationStatus)
    {
        switch (_relationStatus)
        {
            case eRelationStatus.nemesis:
                return ReturnDistributionValueWeightFloat(SocialCheersScoresToNemesis);
            case eRelationStatus.antagonist:
                return ReturnDistributionValueWeightFloat(SocialCheersScoresToAntagonist);
            case eRelationStatus.enemy:
                return ReturnDistributionValueWeightFloat(SocialCheersScoresToEnemy);
            case eRelationStatus.neutral:
                return ReturnDistributionValueWeightFloat(SocialCheersScoresToNeutral);
            case eRelationStatus.friend:
                return ReturnDistributionValueWeightFloat(SocialCheersScoresToFriend);
        }

        return 0;
    }

    /// <summary>
    /// Expands each entry into as many copies as its weight allows, then picks one copy uniformly,
    /// so an entry's chance is its copy count over the total. Weights 1 and 3 give 1 and 3 copies,
    /// so the chances are 25% and 75%.
    /// </summary>
    private float ReturnDistributionValueWeightFloat(List<WeightFloat> _weightFloat)
    {
        List<WeightFloat> newList = new List<WeightFloat>();
        for (int i = 0; i < _weightFloat.Count; i++)
        {
            var w = _weightFloat[i].weight;
            // A fractional weight rounds up and a zero or negative weight adds nothing: weight 2.5
            // passes the test at 2.5, 1.5 and 0.5, adding three copies.
            while (w > 0)
            {
                w--;
                newList.Add(_weightFloat[i]);
            }
        }

        // The int overload of Random.Range excludes its maximum, so every drawn index is in range.
        // The list needs at least one positive weight, because an empty list leaves index 0 out of
        // range and the access throws.
        return newList[Random.Range(0, newList.Count)].value;
    }
}

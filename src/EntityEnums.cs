/// <summary>
/// Kinds of entities. nothing is 0 so an unset stat reads as nothing; something marks "no forced
/// food". EntityManager keeps one bucket per value, so there must be no more than 24.
/// </summary>
public enum eEntityType
{
    nothing,
    human,
    rabbit,
    chicken,
    wolf,
    bear,
    tree,
    sproutTree,
    bushBerry,
    sproutBushBerry,
    berry,
    wood,
    meatRabbit,
    meatChicken,
    meatWolf,
    meatBear,
    house,
    something,
}

public enum eEntityJob
{
    nothing,
    lumberjack,
    hunter,
    gatherer,
    predator,
    superPredator,
    herbivore,
    omnivore,
    lover,
    wander,
}

/// <summary>
/// The two genders are 1 and 2, so (int)gender - 1 picks name list 0 or 1.
/// </summary>
public enum eEntityGender
{
    nothing,
    male,
    female,
    other,
}

public enum eEntityAlimentation
{
    carnivorous,
    omnivorous,
    vegetarian,
}

public enum eEntityHeight
{
}

public enum eEntityAction
{
    nothing,
    goToEntity,
    goToFightEntity,
    fightEntity,
    goToCarryEntity,
    goToStockage,
    goToEatEntity,
    flee,
    followLoverEntity,
}

public enum eRelationStatus
{
    nemesis,
    antagonist,
    enemy,
    neutral,
    friend,
}

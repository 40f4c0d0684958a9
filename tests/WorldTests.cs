/*
 * Checks village work, the entity registry, tree groups and their spawners, the wolf cave and the
 * log panel by booting the level through the World helpers and steering single entities. Tests
 * that tune behaviour overwrite GlobalParameter fields with SetParameter before StartLevel, so the
 * level boots with those values. Only(...) leaves just the entity under test enabled. Each
 * Host.RunUntil wait has a time limit, and its result is asserted true.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Village work, the registry, the wolf cave and the relation log.</summary>
public class WorldTests : World
{
    [Fact]
    public void WorkersCarryTheirGoodsToTheNearestFreeStockage()
    {
        StartLevel();
        var lumberjack = Worker(eEntityJob.lumberjack);
        var wood = Place("Wood", lumberjack.transform.position.x + 1, lumberjack.transform.position.z);
        Only(lumberjack);
        Assert.Contains(wood, lumberjack.stat.jobEntityToStock);
        // Resetting the action to nothing lets the lumberjack act again, and it takes the wood
        // placed one unit away to a stockage within 20 s.
        lumberjack.currentAction = eEntityAction.nothing;
        Assert.True(Host.RunUntil(() => wood.isOnStockage, 20));
        // Nearest is measured from where the lumberjack stands after delivery; that stockage holds
        // the wood, is no longer free and has the wood at its x.
        var nearest = Village.Instance.stockages.OrderBy(s => Vector3.Distance(s.transform.position, lumberjack.transform.position)).First();
        Assert.Same(nearest, wood.myStockage);
        Assert.False(nearest.isFree);
        Assert.Same(wood, nearest.entityOnMe);
        Assert.Null(lumberjack.stat.entityCarried);
        Assert.Equal(nearest.transform.position.x, wood.transform.position.x, 2);

        // Goods picked from a stockage free it.
        var other = Worker(eEntityJob.hunter);
        // Another worker picking up the goods frees the stockage and clears wood.myStockage.
        other.DoCarryEntity(wood);
        Assert.True(nearest.isFree);
        Assert.Null(wood.myStockage);
    }

    [Fact]
    public void WorkersDropTheirGoodsWhenNoStockageIsFree()
    {
        StartLevel();
        // Every stockage is marked taken, so the gatherer has nowhere to store the berry.
        foreach (var s in Village.Instance.stockages) s.isFree = false;
        var gatherer = Worker(eEntityJob.gatherer);
        var berry = Place("Berry", 0, 0);
        Only(gatherer);
        gatherer.DoCarryEntity(berry);
        gatherer.currentAction = eEntityAction.nothing;
        // Three frames after the action resets, the berry has been dropped: it is neither carried
        // nor stored.
        Host.Step(3);
        Assert.Null(gatherer.stat.entityCarried);
        Assert.False(berry.isCarried);
        Assert.False(berry.isOnStockage);
    }

    [Fact]
    public void AHouseJoinsTheVillageAndBringsHumansOutOfItsDoor()
    {
        // A range of 2 to 2 makes each new house bring exactly two humans.
        SetParameter("{\"houseSpawnNewHumanRange\": {\"x\": 2, \"y\": 2}}");
        StartLevel();
        int humans = All(eEntityType.human).Length;
        var house = Place("House", 5, 8);
        Assert.Contains(house, Village.Instance.houseList);
        Host.Step();
        var added = All(eEntityType.human).Skip(humans).ToArray();
        Assert.Equal(2, added.Length);
        // Each newcomer stands within half a unit of the point 1.5 units in front of the house.
        Assert.All(added, h => Assert.True(Vector3.Distance(h.transform.position, house.transform.position + house.transform.forward * 1.5f) < 0.5f));
    }

    [Fact]
    public void TheRegistryKeepsTypesFoodAndJobListsBothWaysAndCleansThemOnDeath()
    {
        StartLevel();
        var manager = EntityManager.Instance;
        // Every entity is listed under the index of its subType.
        Assert.All(manager.allEntities, e => Assert.Contains(e, manager.entitiesByTypes[(int)e.stat.subType].entities));
        var meat = Place("MeatRabbit", 0, 0);
        var berry = Place("Berry", 1, 0);
        Assert.Contains(meat, manager.entitiesByMeatFood);
        Assert.Contains(berry, manager.entitiesByVegetalFood);

        var hunter = Worker(eEntityJob.hunter);
        var rabbit = Place("Rabbit", 2, 2);
        // A new rabbit joins the existing hunter's fight list, and the meat placed earlier is in
        // its stock list.
        Assert.Contains(rabbit, hunter.stat.jobEntityToFight);
        Assert.Contains(meat, hunter.stat.jobEntityToStock);
        var omnivore = All(eEntityType.wolf)[1];
        // Job changes are made before the new hunter is placed, so its registration is seen by
        // entities of those jobs.
        omnivore.stat.job = eEntityJob.omnivore;
        var superPredator = Place("Wolf", 4, 4);
        superPredator.stat.job = eEntityJob.superPredator;
        var bush = Place("BushBerry", 6, 2);
        var chickenMeat = Place("MeatChicken", 5, 2);
        var newHunter = Place("Hunter", 3, 3);
        Assert.Superset(All(eEntityType.rabbit).ToHashSet(), newHunter.stat.jobEntityToFight.ToHashSet());
        Assert.Contains(chickenMeat, newHunter.stat.jobEntityToStock);
        var wolf = All(eEntityType.wolf)[0];
        Assert.Contains(newHunter, wolf.stat.jobEntityToFight);
        Assert.Contains(newHunter, omnivore.stat.jobEntityToFight);
        // The berry bush is a fight target for both the omnivore and the super predator.
        Assert.Contains(bush, omnivore.stat.jobEntityToFight);
        Assert.Contains(bush, superPredator.stat.jobEntityToFight);

        Only();
        // Within 0.3 s of death the rabbit is gone from the hunter's list and from allEntities,
        // and the meat leaves the meat food list.
        rabbit.DoKill();
        Host.Run(0.3f);
        Assert.DoesNotContain(rabbit, hunter.stat.jobEntityToFight);
        Assert.DoesNotContain(rabbit, manager.allEntities);
        meat.DoKill();
        Host.Run(0.3f);
        Assert.DoesNotContain(meat, manager.entitiesByMeatFood);
    }

    [Fact]
    public void TreesGroupMergeAndSplitWithOneSpawnerAGroup()
    {
        StartLevel();
        var manager = EntityManager.Instance;
        Only();
        // Only groups that still have trees are counted.
        int Groups() => manager.treeGroupList.Count(g => g.entities.Count > 0);
        int Spawners() => manager.treeSpawnerParent.GetComponentsInChildren<TreeSpawner>().Length;
        Assert.Equal(2, Groups());
        Assert.Equal(2, Spawners());
        // A tree placed away from the others forms a third group with its own spawner.
        var lone = Place("Tree", 0, 8);
        Assert.Equal(3, Groups());
        Assert.Equal(3, Spawners());
        Place("Tree", -2, 8);
        Place("Tree", -5, 8);
        // A tree in range of two groups merges them.
        var bridge = Place("Tree", -3.5f, 8);
        Assert.Equal(2, Groups());

        lone.DoKill();
        Host.Run(0.3f);
        Assert.Equal(2, Groups());
        // Removing the bridging tree splits its group again, and each resulting group has a
        // spawner.
        bridge.DoKill();
        Host.Run(0.3f);
        Assert.Equal(3, Groups());
        Assert.Equal(3, Spawners());
        // Each spawner's group matches a listed group by ID and by the same entity list instance.
        Assert.All(manager.treeSpawnerParent.GetComponentsInChildren<TreeSpawner>(), t => Assert.Contains(manager.treeGroupList, g => g.ID == t.group.ID && g.entities == t.group.entities));
    }

    [Fact]
    public void ATreeSpawnerGrowsSproutsNearABigEnoughGroup()
    {
        // Cooldown and sprout count are pinned at 1 s and 2.
        SetParameter("{\"treeSpawnCooldownRange\": {\"x\": 1, \"y\": 1}, \"treeSpawnEntityRange\": {\"x\": 2, \"y\": 2}}");
        StartLevel();
        Only();
        var big = EntityManager.Instance.treeGroupList.First(g => g.entities.Count >= 3);
        Host.Run(1.3f);
        var sprouts = All(eEntityType.sproutTree);
        Assert.Equal(2, sprouts.Length);
        // Each sprout lies within TreeDistanceGroup, plus 0.01, of a tree in the big group, and no
        // two share a position.
        Assert.All(sprouts, s => Assert.Contains(big.entities, t => Vector3.Distance(t.transform.position, s.transform.position) <= GameManager.Instance.globalParameter.TreeDistanceGroup + 0.01f));
        Assert.Equal(2, sprouts.Select(s => s.transform.position).Distinct().Count());
    }

    [Fact]
    public void SpawnNewEntityByTypeOrPrefabAndAnUnknownTypeLogsTheError()
    {
        StartLevel();
        // Spawning by type parents the new entity under EntityManager.
        var rabbit = EntityManager.Instance.SpawnNewEntity(eEntityType.rabbit, new Vector3(1, 0, 1), Quaternion.identity);
        Assert.Equal(eEntityType.rabbit, rabbit.stat.subType);
        Assert.Same(EntityManager.Instance.transform, rabbit.transform.parent);
        // With the last flag false, the call returns the prefab itself instead of an instance.
        Assert.Same(Assets.entities["Rabbit"], EntityManager.Instance.SpawnNewEntity(eEntityType.rabbit, Vector3.zero, Quaternion.identity, null, false));
        // A type without a prefab returns null and logs an error that names it.
        Assert.Null(EntityManager.Instance.SpawnNewEntity(eEntityType.bear, Vector3.zero, Quaternion.identity));
        Assert.Contains(Host.Errors, e => e.Contains("bear"));
    }

    [Fact]
    public void TheCaveSpawnsItsWolvesOnItsCooldown()
    {
        // Three-second cooldown, two wolves per spawn.
        SetParameter("{\"wolfSpawnCooldown\": 3, \"wolfSpawnCount\": 2}");
        StartLevel();
        foreach (var w in All(eEntityType.wolf)) w.DoKill();
        Host.Step(2);
        var spawner = Find<WolfSpawner>();
        Assert.False(spawner.cooldownIsStopped);
        // Exactly one pooled cooldown widget tracks the cave's display point.
        var widget = PoolManager.Instance.GetComponentsInChildren<CooldownInterface>().Single(c => c.target == spawner.caveWolfEntity.selectionEntity.infoDisplayParent);
        // The first wolf appears within 4 s and the second within 2 s more, the second within half
        // a unit of the spawn point.
        Assert.True(Host.RunUntil(() => All(eEntityType.wolf).Length > 0, 4));
        Assert.Single(All(eEntityType.wolf));
        Assert.True(Host.RunUntil(() => All(eEntityType.wolf).Length == 2, 2));
        Assert.True(Vector3.Distance(spawner.spawnPosition.position, All(eEntityType.wolf)[1].transform.position) < 0.5f);
    }

    [Fact]
    public void AHungryWolfStopsTheCaveAndALongStopDrainsIt()
    {
        // A 30 s cooldown keeps wolves from spawning here. The stop may last 1 s before draining
        // at 2 per second.
        SetParameter("{\"wolfSpawnCooldown\": 30, \"wolfSpawnCooldownStopDuration\": 1, \"wolfSpawnCooldownDecreasePerSecond\": 2}");
        StartLevel();
        var spawner = Find<WolfSpawner>();
        var wolf = All(eEntityType.wolf)[0];
        Only();
        Host.Run(3);
        float progress = spawner.spawnCooldown;
        // spawnCooldown counts up, so it passes 2.5 after 3 s.
        Assert.True(progress > 2.5f);
        // A hunger score of 80 stops the cave on the next frame.
        wolf.hungerScore = 80;
        Host.Step();
        Assert.True(spawner.cooldownIsStopped);
        Host.Run(0.9f);
        // For 0.9 s the progress holds. After the 1 s stop it drains by more than 1.5 within a
        // second, and zero hunger restarts it.
        Assert.Equal(progress, spawner.spawnCooldown, 1);
        Host.Run(1);
        Assert.True(spawner.spawnCooldown < progress - 1.5f);
        wolf.hungerScore = 0;
        Host.Run(1);
        Assert.False(spawner.cooldownIsStopped);
    }

    [Fact]
    public void AKillInAFightLogsItAndLogsFadeAndSlideUp()
    {
        StartLevel();
        var logs = LogManager.Instance;
        var human = All(eEntityType.human)[0];
        var wolf = All(eEntityType.wolf)[0];
        var rabbit = All(eEntityType.rabbit)[0];
        logs.PrintLog(LogType.Fight, human, wolf);
        Host.Step();
        // A friend entry is not printed, while the enemy entry appears at once without a frame
        // step.
        logs.PrintLog(LogType.Friend, wolf, rabbit);
        Host.Step();
        Assert.Single(logs.logList);
        logs.PrintLog(LogType.Enemy, human, rabbit);
        Assert.Equal(2, logs.logList.Count);

        var first = logs.logList[0];
        // A fight entry reads as one of two phrasings, with the loser's type in italics.
        Assert.Matches($"^{human.stat.myName} (killed|got the better of) <i>Wolf</i>\\.$", first.text.text);
        Assert.Equal("FightIcon", first.image.sprite.name);
        Assert.Equal("FriendIcon", logs.logList[1].image.sprite.name);
        Assert.Equal($"{human.stat.myName} and <i>Rabbit</i> are enemies now.", logs.logList[1].text.text);
        // Rows are a tenth of the screen apart, 108 pixels at 1080; the first sits half a row
        // below the panel and the second one and a half rows below.
        float step = Screen.height / 10f;
        Assert.Equal(logs.transform.position.y - step / 2, first.transform.position.y, 2);
        Assert.Equal(logs.transform.position.y - step * 1.5f, logs.logList[1].transform.position.y, 2);

        // A zero lifeDuration removes the entry within half a second, and the remaining one slides
        // up to the first row 0.3 s later.
        logs.logList[0].lifeDuration = 0;
        Host.Run(0.5f);
        Assert.Single(logs.logList);
        Assert.False(first.gameObject.activeSelf);
        Host.Run(0.3f);
        Assert.Equal(logs.transform.position.y - step / 2, logs.logList[0].transform.position.y, 2);

        // The pool hands the removed log out again, shown and timed afresh.
        first.lifeDuration = 30;
        // The removed entry comes back from the pool as the newest, fully opaque after half a
        // second.
        logs.PrintLog(LogType.Fight, human, wolf);
        Assert.Same(first, logs.logList.Last());
        Host.Run(0.5f);
        Assert.Equal(1, first.group.alpha);
        first.lifeDuration = 0;
        Host.Run(0.5f);
        Assert.DoesNotContain(first, logs.logList);

        // With logging disabled no entry is added.
        logs.isEnabled = false;
        logs.PrintLog(LogType.Fight, human, wolf);
        Assert.Single(logs.logList);
    }

    [Fact]
    public void AFighterKillingItsTargetPrintsTheLog()
    {
        StartLevel();
        var hunter = Worker(eEntityJob.hunter);
        var rabbit = Place("Rabbit", hunter.transform.position.x + 0.5f, hunter.transform.position.z);
        Only(hunter);
        // One health point and a target set directly make a single hit fatal, which must print a
        // log naming the hunter and the rabbit within 3 s.
        rabbit.heathCurrent = 1;
        hunter.entityTarget = rabbit;
        hunter.currentAction = eEntityAction.fightEntity;
        Assert.True(Host.RunUntil(() => LogManager.Instance.logList.Count > 0, 3));
        Assert.Contains(hunter.stat.myName, LogManager.Instance.logList[0].text.text);
        Assert.Contains("<i>Rabbit</i>", LogManager.Instance.logList[0].text.text);
    }
}

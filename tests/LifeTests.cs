/*
 * Exercises the entity simulation in a started level: spawn setup, wandering, eating, starvation,
 * regeneration, fear and fighting, death drops, sprouts, laying, cheering and love. Each test may
 * change Assets templates or global values through SetParameter, then place entities with Place
 * and pass the ones under test to Only. It then advances time with Host.Step, Host.Run or
 * Host.RunUntil and asserts on entity fields, spawned counts and attached child objects. Counts
 * taken before an action are compared with counts after it, so entities placed by the level itself
 * do not affect the result.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Entity life.</summary>
public class LifeTests : World
{

    [Fact]
    public void EntitiesInitialiseGenderNameToolCarriedEntityAndPumpkin()
    {
        // Gives the Hunter template a carried entity, so the last assertions can check that the
        // spawned hunter holds a copy and not the template object itself.
        Assets.entities["Hunter"].entityStatSetup.entityStat.entityCarried = Assets.entities["MeatRabbit"];
        // Wolves are made scary here; the pumpkin check further down expects each wolf to have
        // exactly one child under its pumpkin parent.
        Assets.entities["Wolf"].entityStatSetup.entityStat.isScaryForAll = true;
        StartLevel();
        // Enough humans that an empty entry of the name lists would be drawn.
        for (int i = 0; i < 15; i++) Place("Hunter", i - 5, 2);
        // Both name files are read from the build output folder and joined into one sequence, so a
        // human passes if its name appears in either list, whatever its gender.
        var names = System.IO.File.ReadAllLines(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources/NameList/human_0.txt"))
            .Concat(System.IO.File.ReadAllLines(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources/NameList/human_1.txt")));
        // Each human must be male or female, carry a listed name and have exactly one tool object
        // under its tool parent.
        foreach (var human in All(eEntityType.human))
        {
            Assert.True(human.stat.gender == eEntityGender.male || human.stat.gender == eEntityGender.female);
            Assert.Contains(human.stat.myName, names);
            Assert.Equal(1, human.jobToolObjectParent.childCount);
        }
        // Rabbits always get a gender; wolves get no gender, an empty name and one pumpkin.
        Assert.All(All(eEntityType.rabbit), r => Assert.NotEqual(eEntityGender.nothing, r.stat.gender));
        Assert.All(All(eEntityType.wolf), w => Assert.Equal(eEntityGender.nothing, w.stat.gender));
        Assert.All(All(eEntityType.wolf), w => Assert.Equal("", w.stat.myName));
        Assert.All(All(eEntityType.wolf), w => Assert.Equal(1, w.pumpkinObjectParent.childCount));
        var hunter = Worker(eEntityJob.hunter);
        // The carried entity is flagged as carried and is a different object from the MeatRabbit
        // template, so carrying works on an instance.
        Assert.True(hunter.stat.entityCarried.isCarried);
        Assert.NotSame(Assets.entities["MeatRabbit"], hunter.stat.entityCarried);
    }

    [Fact]
    public void IdleEntitiesWanderToFreeGround()
    {
        StartLevel();
        var rabbit = All(eEntityType.rabbit)[0];
        Only(rabbit);
        // Waits up to 20 for a ground target more than 2 units from the rabbit; a target at or
        // next to its current spot does not count as a wander.
        Assert.True(Host.RunUntil(() => rabbit.groundTarget != null && Vector3.Distance(rabbit.groundTarget.transform.position, rabbit.transform.position) > 2, 20));
        var start = rabbit.transform.position;
        // A ray cast upward from one unit below the target, over 2 units, against the mask (1 <<
        // 8) | 1 (layers 8 and 0), must hit nothing, so the chosen ground is free.
        Assert.False(Physics.Raycast(rabbit.groundTarget.transform.position + Vector3.down, Vector3.up, 2, (1 << 8) | 1));
        // The target must lie within DisplacementMaxDistanceOnNothing of the start, with one unit
        // of slack.
        Assert.True(Vector3.Distance(rabbit.groundTarget.transform.position, start) <= GameManager.Instance.globalParameter.DisplacementMaxDistanceOnNothing + 1);
        // Half a second of running is enough for the rabbit to leave its start position.
        Host.Run(0.5f);
        Assert.NotEqual(start, rabbit.transform.position);
    }

    [Fact]
    public void HungryEntitiesEatByDietWithTheForcedTypeFirst()
    {
        StartLevel();
        var wolf = All(eEntityType.wolf)[0];
        // The chicken is placed 3 units away and the meat 2 units away, so the meat is nearer;
        // choosing the chicken shows the forced type wins over distance.
        var chicken = Place("Chicken", wolf.transform.position.x - 3, wolf.transform.position.z);
        var meat = Place("MeatRabbit", wolf.transform.position.x, wolf.transform.position.z + 2);
        Only(wolf);
        wolf.typeToEatForcedByRule = eEntityType.chicken;
        // A hunger score of 80 makes the wolf go for food on the next step, as the following
        // assertion checks.
        wolf.hungerScore = 80;
        Host.Step();
        Assert.Equal(eEntityAction.goToEatEntity, wolf.currentAction);
        Assert.Same(chicken, wolf.entityTarget);

        // Setting the forced type to something clears the preference; resetting currentAction lets
        // the wolf choose again, and it now takes the nearer meat (2 units against 3).
        wolf.typeToEatForcedByRule = eEntityType.something;
        wolf.currentAction = eEntityAction.nothing;
        Host.Step();
        Assert.Same(meat, wolf.entityTarget);
        Assert.True(Host.RunUntil(() => meat == null, 10));
        // Eating the meat must bring hunger from 80 down below 5.
        Assert.True(wolf.hungerScore < 5);
    }

    [Fact]
    public void EatingABerryMaySproutABush()
    {
        StartLevel();
        // A spawn chance of 1 and a cooldown of 1 make the sprout certain and quick, so the test
        // does not depend on chance.
        SetParameter("{\"bushSpawnChance\": 1, \"bushSpawnCooldown\": 1}");
        var rabbit = All(eEntityType.rabbit)[0];
        var berry = Place("Berry", rabbit.transform.position.x + 1, rabbit.transform.position.z);
        Only(rabbit);
        rabbit.hungerScore = 80;
        Assert.True(Host.RunUntil(() => berry == null, 10));
        // Exactly one berry sprout must appear within 3 after the berry is eaten.
        Assert.True(Host.RunUntil(() => All(eEntityType.sproutBushBerry).Length == 1, 3));
    }

    [Fact]
    public void StarvingHurtsEverySecondAndSwitchesToAHuntingJobUntilFed()
    {
        StartLevel();
        var wolf = All(eEntityType.wolf)[0];
        Only(wolf);
        // Hunger at 100 means starving; a single step switches the wolf to the superPredator job.
        wolf.hungerScore = 100;
        Host.Step();
        Assert.Equal(eEntityJob.superPredator, wolf.stat.job);
        float health = wolf.heathCurrent;
        // 2.05 covers two one-second damage ticks with a small margin; with health 20 and
        // hungerDamage 3 the wolf ends at 14, compared to one decimal place.
        Host.Run(2.05f);
        Assert.Equal(health - 2 * wolf.stat.hungerDamage, wolf.heathCurrent, 1);

        // Meat half a unit away, with the action reset, lets the wolf eat at once; once fed it
        // returns to predator and rabbits are back in its fight list.
        var meat = Place("MeatRabbit", wolf.transform.position.x + 0.5f, wolf.transform.position.z);
        wolf.currentAction = eEntityAction.nothing;
        Assert.True(Host.RunUntil(() => meat == null, 10));
        Assert.Equal(eEntityJob.predator, wolf.stat.job);
        Assert.Contains(All(eEntityType.rabbit)[0], wolf.stat.jobEntityToFight);

        // A born herbivore at full hunger keeps its job and its lists.
        Assets.entities["Rabbit"].entityStatSetup.entityStat.job = eEntityJob.herbivore;
        var rabbit = Place("Rabbit", 0, 0);
        Only(rabbit);
        rabbit.hungerScore = 100;
        Host.Step();
        // The fight list is the same instance after another step, so a starving herbivore does not
        // have its lists rebuilt.
        var fightList = rabbit.stat.jobEntityToFight;
        Host.Step();
        Assert.Same(fightList, rabbit.stat.jobEntityToFight);
    }

    [Fact]
    public void HealthRegeneratesAfterTimeWithoutDamage()
    {
        StartLevel();
        var rabbit = All(eEntityType.rabbit)[0];
        Only(rabbit);
        // Hunger 0 keeps starvation damage out, so any change in health comes from regeneration
        // alone.
        rabbit.hungerScore = 0;
        rabbit.heathCurrent = 10;
        // No health comes back within 4 seconds, some comes back by 7, and health is full by 17.
        Host.Run(4);
        Assert.Equal(10, rabbit.heathCurrent);
        Host.Run(3);
        Assert.True(rabbit.heathCurrent > 10);
        Host.Run(10);
        Assert.Equal(rabbit.stat.heathMax, rabbit.heathCurrent);
    }

    [Fact]
    public void AScaryEntityMakesItFleeAndDamageMakesItFleeOrFightBack()
    {
        StartLevel();
        var rabbit = All(eEntityType.rabbit)[0];
        var wolf = All(eEntityType.wolf)[0];
        Only(rabbit);
        // The wolf is moved 1 unit from the rabbit, close enough for its scariness to make the
        // rabbit flee on the next step with the wolf as its aggressor.
        wolf.transform.position = rabbit.transform.position + new Vector3(1, 0, 0);
        Host.Step();
        Assert.Equal(eEntityAction.flee, rabbit.currentAction);
        Assert.Same(wolf, rabbit.agressiveEntityTarget);

        var human = All(eEntityType.human)[0];
        Only(human);
        int fled = 0, fought = 0;
        // Eight rounds each reset the human, set the wolf as aggressor and take 1 health; every
        // round must end in a flee or a fight against the wolf, and both outcomes must show up
        // across the rounds.
        for (int i = 0; i < 8; i++)
        {
            human.currentAction = eEntityAction.nothing;
            human.agressiveEntityTarget = wolf;
            human.heathCurrent -= 1;
            Host.Step();
            if (human.currentAction == eEntityAction.flee) fled++;
            if (human.currentAction == eEntityAction.goToFightEntity && human.entityTarget == wolf) fought++;
        }
        Assert.Equal(8, fled + fought);
        Assert.True(fled > 0 && fought > 0);
    }

    [Fact]
    public void DeathDropsItsSpawnCarriedAndDroppedEntitiesAndFreesItsStockage()
    {
        StartLevel();
        var tree = All(eEntityType.tree)[0];
        int wood = All(eEntityType.wood).Length;
        // A plain tree death adds exactly one wood within half a second.
        tree.DoKill();
        Host.Run(0.5f);
        Assert.Equal(wood + 1, All(eEntityType.wood).Length);

        // A burning tree uses spawnedEntityOnDeathBurned instead of its usual spawn, so wood stays
        // the same while one berry and one wolf meat appear.
        var burning = All(eEntityType.tree)[0];
        burning.stat.onFire = true;
        burning.stat.spawnedEntityOnDeathBurned = Assets.entities["Berry"];
        burning.stat.entitiesDroppedOnDeath.Add(Assets.entities["MeatWolf"]);
        int berries = All(eEntityType.berry).Length;
        burning.DoKill();
        Host.Run(0.5f);
        Assert.Equal(wood + 1, All(eEntityType.wood).Length);
        Assert.Equal(berries + 1, All(eEntityType.berry).Length);
        Assert.Single(All(eEntityType.meatWolf));
        // The loot burns, not the shared template.
        Assert.True(All(eEntityType.berry).Last().stat.onFire && All(eEntityType.meatWolf)[0].stat.onFire);
        Assert.False(Assets.entities["Berry"].stat.onFire);

        var hunter = Worker(eEntityJob.hunter);
        var meat = Place("MeatRabbit", 0, 0);
        Only();
        // The hunter carries the meat and holds a stockage marked as taken, so the test can check
        // that death releases both.
        hunter.DoCarryEntity(meat);
        var stockage = Village.Instance.stockages[0];
        stockage.isFree = false;
        hunter.myStockage = stockage;
        // A death spawn that takes no data over does not take the stockage either.
        hunter.stat.spawnedEntityOnDeath = Assets.entities["Berry"];
        hunter.DoKill();
        Host.Run(0.5f);
        // Assert.False on a Unity object checks that it has been destroyed.
        Assert.False(hunter);
        Assert.False(meat.isCarried);
        // The meat is no longer carried and no longer parented under the hunter's carry parent.
        Assert.NotSame(hunter.carryObjectParent, meat.transform.parent);
        Assert.True(stockage.isFree);
    }

    [Fact]
    public void SproutsTransformAfterTheirTimerWithTheWidgetWhenShown()
    {
        // This value and the 10-second sprout timer are set before StartLevel, so the level is
        // built with them.
        SetParameter("{\"treeMinimiumGroup\": 100}");
        Assets.entities["SproutTree"].entityStatSetup.entityStat.transformationTimer = 10;
        StartLevel();
        var sproutBush = Place("SproutBushBerry", 0, 0);
        var sproutTree = Place("SproutTree", 2, 0);
        Only();
        Host.Step(2);
        // Finds the single cooldown widget whose target is the tree sprout's info display parent.
        var widget = PoolManager.Instance.GetComponentsInChildren<CooldownInterface>().Single(c => c.target == sproutTree.selectionEntity.infoDisplayParent);
        Assert.True(widget.autoCooldown);
        int bushes = All(eEntityType.bushBerry).Length, trees = All(eEntityType.tree).Length;
        // At 9 seconds the sprout still exists and its widget shows more than 8.5; by 10.5 it has
        // become one new tree and the widget is hidden.
        Host.Run(9);
        Assert.True(sproutTree);
        Assert.True(widget.cooldown > 8.5f);
        Host.Run(1.5f);
        Assert.False(sproutTree);
        Assert.Equal(trees + 1, All(eEntityType.tree).Length);
        Assert.False(widget.gameObject.activeSelf);
        // The bush sprout outlives the 10-second tree timer but has turned into a berry bush by
        // 15.5.
        Assert.True(sproutBush);
        Host.Run(5);
        Assert.False(sproutBush);
        Assert.Equal(bushes + 1, All(eEntityType.bushBerry).Length);
    }

    [Fact]
    public void LayersLayOnTheirCooldownAndWhenScared()
    {
        StartLevel();
        // A lay cooldown range of 2 to 2 fixes the interval at 2, a minimum gap of 0.5 allows an
        // early lay, and a scared-lay chance of 1 makes the fright lay certain.
        SetParameter("{\"layCooldownRange\": {\"x\": 2, \"y\": 2}, \"minimumTimeBetweenLays\": 0.5, \"laysWhenScaredChance\": 1}");
        var chicken = All(eEntityType.chicken)[0];
        Only(chicken);
        chicken.stat.entityToLay = Assets.entities["Chicken"];
        chicken.stat.canLay = true;
        int count = All(eEntityType.chicken).Length;
        // First lay after two steps, second after 2.2 more seconds; Only is called again after
        // each lay, once the new chickens exist.
        Host.Step(2);
        Only(chicken);
        Assert.Equal(count + 1, All(eEntityType.chicken).Length);
        Host.Run(2.2f);
        Only(chicken);
        Assert.Equal(count + 2, All(eEntityType.chicken).Length);
        Host.Run(1);
        // One second after the second lay, well past the 0.5 minimum but short of the 2-second
        // cooldown, a fright must cause a third lay and make the chicken flee.
        chicken.ScaredBy(All(eEntityType.wolf)[0]);
        Host.Step(2);
        Assert.Equal(count + 3, All(eEntityType.chicken).Length);
        Assert.Equal(eEntityAction.flee, chicken.currentAction);
    }

    [Fact]
    public void TalkersNextToEachOtherCheer()
    {
        // Set before StartLevel so a 0.5 cheer cooldown applies for the whole level.
        SetParameter("{\"socialCheerDurationCooldown\": 0.5}");
        StartLevel();
        var humans = All(eEntityType.human).Take(2).ToArray();
        Only(humans);
        // The two humans stand 1 unit apart, so within one second at least one cheer sound starts
        // and the first human shows a cheer particle.
        humans[1].transform.position = humans[0].transform.position + new Vector3(1, 0, 0);
        var cheers = FMODUnity.RuntimeManager.Instances.Where(i => i.path == "event:/Entity/Cheers").ToList();
        Host.Run(1);
        Assert.Contains(cheers, c => c.startCount > 0);
        // Passing true includes inactive particle systems in the search.
        Assert.Contains(humans[0].visualFeedbackParent.GetComponentsInChildren<ParticleSystem>(true), p => p.name.StartsWith("CheerParticle"));
    }

    [Fact]
    public void LoversFollowAndWanderWhenTheLoverIsGone()
    {
        StartLevel();
        var human = All(eEntityType.human)[0];
        var chicken = All(eEntityType.chicken)[0];
        Only(human);
        // Loving the chicken makes the human follow it within half a second and show a love
        // particle.
        human.LoveWithEntity(new[] { chicken });
        Host.Run(0.5f);
        Assert.Equal(eEntityAction.followLoverEntity, human.currentAction);
        Assert.Same(chicken, human.loverEntityToFollow);
        Assert.Contains(human.visualFeedbackParent.GetComponentsInChildren<ParticleSystem>(), p => p.name.StartsWith("LoveParticle"));
        Host.Run(4);
        // After 4 more seconds of following, the human is within 3.1 units of the chicken.
        Assert.True(Vector3.Distance(human.transform.position, chicken.transform.position) < 3.1f);
        // Once the lover is dead, the human switches to wander within a second and its tool
        // becomes a faded bouquet; Unity adds "(Clone)" to instantiated object names.
        chicken.DoKill();
        Host.Run(1);
        Assert.Equal(eEntityJob.wander, human.stat.job);
        Assert.Equal("FadedBouquetTool(Clone)", human.jobToolObjectParent.GetChild(0).name);
    }
}

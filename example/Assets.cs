// The prefabs and assets that the scenes reference, as the project's asset files would hold them.
// Art is a blank placeholder: sprites carry only a name.
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.RVO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds once the entity prefabs, the subject and verb cards with their decks and objective
/// sequence, and the interface and pooled prefabs that the scenes read. Build runs the entity step
/// first, then cards, then interface, and only then publishes the finished set in the static
/// Current. Several entity setups point at prefabs made earlier in the same step, so the order of
/// calls inside BuildEntities matters as much as the order in Build. Prefabs and cards are kept in
/// dictionaries keyed by name, or by enum value for verbs, and registering a key again replaces the
/// earlier entry. Child, Text and Image are small helpers that add a named child and put one
/// component on it.
/// </summary>
public class Assets
{
    /// <summary>
    /// Assigned only at the end of Build, so it is null before Build runs. Scenes.BuildLevel and
    /// Scenes.Spawn read every prefab and card through it.
    /// </summary>
    public static Assets Current;

    /// <summary>
    /// Keyed by the name passed to EntityPrefab, such as "Wolf" or "Lumberjack". Several names can
    /// share one eEntityType: all three human jobs use human.
    /// </summary>
    public readonly Dictionary<string, Entity> entities = new Dictionary<string, Entity>();
    /// <summary>
    /// Keyed by card name; the deck lists below look cards up by these exact strings, so a
    /// misspelled name throws KeyNotFoundException.
    /// </summary>
    public readonly Dictionary<string, SubjectCard> subjectCards = new Dictionary<string, SubjectCard>();
    /// <summary>
    /// Holds one card for every VerbCard.VerbList value, filled by the loop in BuildCards.
    /// </summary>
    public readonly Dictionary<VerbCard.VerbList, VerbCard> verbCards = new Dictionary<VerbCard.VerbList, VerbCard>();
    /// <summary>
    /// deck is the one DeckManager receives; startDeck and objectiveDeck are only reachable through
    /// the first two objectives' deckToAddOnObjective.
    /// </summary>
    public Deck deck, startDeck, objectiveDeck;
    public ObjectiveSequence objectiveSequence;
    public GameObject uiCardPrefab, ruleUiPrefab, logPrefab, cooldownInterfacePrefab, treeSpawnerPrefab, damageTextPrefab;
    /// <summary>
    /// Tool and particle prefabs keyed by name. Scenes.BuildLevel copies each into a PoolManager
    /// field by these exact keys, so renaming one here breaks that lookup.
    /// </summary>
    public readonly Dictionary<string, GameObject> poolPrefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// One sprite shared by every card, as subject background and as verb background and icon.
    /// </summary>
    public readonly Sprite blank = new Sprite("Blank");

    public static Assets Build()
    {
        var a = new Assets();
        a.BuildEntities();
        a.BuildCards();
        a.BuildInterface();
        // Current is set only after all three steps, so code reading it sees every table filled;
        // calling Build again replaces it with a fresh set.
        Current = a;
        return a;
    }

    public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default) => Host.Child(parent, name, localPosition);

    /// <summary>
    /// T selects the TMP_Text subclass to add; Scenes always asks for TextMeshProUGUI. The text is
    /// set right after the component is added.
    /// </summary>
    public static T Text<T>(GameObject parent, string name, string text = "") where T : TMP_Text
    {
        var t = Child(parent, name).AddComponent<T>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// Passing enabled false gives an image that starts hidden, as used for the combiner slot
    /// outlines, the cancel feedback and three of the four time outlines.
    /// </summary>
    public static Image Image(GameObject parent, string name, bool enabled = true)
    {
        var image = Child(parent, name).AddComponent<Image>();
        image.enabled = enabled;
        return image;
    }

    #region Entities
    /// <summary>
    /// Returns a named EntityStatSetup whose main and sub type are both type, with the given health
    /// and move speed and isTraversable false. more runs last on the stat, so it can override any
    /// of these defaults, as the resources and sprouts do by setting isTraversable back to true;
    /// null more keeps the defaults. Example: Setup(eEntityType.wolf, 60, 2, ...) gives an asset
    /// named "wolfStat" with heathMax 60 and moveSpeed 2.
    /// </summary>
    static EntityStatSetup Setup(eEntityType type, float health, float speed, System.Action<EntityStat> more = null)
    {
        var setup = ScriptableObject.CreateInstance<EntityStatSetup>();
        setup.name = type + "Stat";
        var s = setup.entityStat;
        s.mainType = type;
        s.subType = type;
        s.heathMax = health;
        s.moveSpeed = speed;
        s.isTraversable = false;
        more?.Invoke(s);
        return setup;
    }

    /// <summary>
    /// Collider on layer 9, selection box on layer 10, a model with a renderer, the parents and
    /// objects Entity wires, the pathfinding agent and the entity's sounds.
    /// </summary>
    Entity EntityPrefab(string name, EntityStatSetup setup, float size = 0.8f)
    {
        var root = Host.Prefab(name);
        root.layer = 9;
        // The root collider measures size by 1 by size and is centered half a unit up, so its base
        // sits at y 0. size defaults to 0.8 and no caller here passes another value.
        var box = root.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 0.5f, 0);
        box.size = new Vector3(size, 1, size);
        // A second, slightly lower collider on its own child, handed to Entity below as
        // obstacleColliderObject.
        var obstacle = Child(root, "Obstacle");
        var obstacleBox = obstacle.AddComponent<BoxCollider>();
        obstacleBox.center = new Vector3(0, 0.4f, 0);
        obstacleBox.size = new Vector3(0.9f, 0.8f, 0.9f);
        var model = Child(root, "Model");
        model.AddComponent<MeshRenderer>().material.color = Color.white;
        var selection = Child(root, "Selection");
        selection.layer = 10;
        var selectionBox = selection.AddComponent<BoxCollider>();
        selectionBox.center = new Vector3(0, 0.5f, 0);
        selectionBox.size = new Vector3(1, 1, 1);
        // SelectionEntity and Entity get references to each other, with myEntity set after the
        // Entity exists, so each side can reach the other.
        var selectionEntity = selection.AddComponent<SelectionEntity>();
        selectionEntity.boxCollider = selectionBox;
        selectionEntity.infoDisplayParent = Child(selection, "InfoDisplay").transform;

        // Animator and the pathfinding agent come before Entity is added; Entity then takes the
        // Animator through GetComponent.
        root.AddComponent<Animator>();
        root.AddComponent<Seeker>();
        root.AddComponent<AIDestinationSetter>();
        root.AddComponent<AIPath>();
        root.AddComponent<RVOController>();
        var sound = root.AddComponent<EntitySoundManager>();
        sound.cheersEvent = "event:/Entity/Cheers";
        sound.insultEvent = "event:/Entity/Insult";
        sound.talkEvent = "event:/Entity/Talk";
        sound.panicEvent = "event:/Entity/Panic";
        sound.eatEvent = "event:/Entity/Eat";
        sound.walkEvent = "event:/Entity/Walk";
        sound.fightEvent = "event:/Entity/Fight";
        sound.transformationEvent = "event:/Entity/Transformation";
        // The index is the numeric value of subType, so reordering eEntityType changes the index
        // each entity's sounds use.
        sound.entityTypeIndex = (int)setup.entityStat.subType;

        var entity = root.AddComponent<Entity>();
        entity.entityStatSetup = setup;
        entity.obstacleColliderObject = obstacle;
        entity.modelParent = model.transform;
        entity.visualFeedbackParent = Child(root, "Feedback", Vector3.up * 1.5f).transform;
        entity.carryObjectParent = Child(root, "Carry", new Vector3(0, 1, 0.5f)).transform;
        entity.jobToolObjectParent = Child(root, "Tool", new Vector3(0.4f, 0.6f, 0)).transform;
        entity.pumpkinObjectParent = Child(root, "Pumpkin", Vector3.up * 1.2f).transform;
        entity.animator = root.GetComponent<Animator>();
        entity.selectionEntity = selectionEntity;
        entity.ratio_job = 50;
        selectionEntity.myEntity = entity;
        // Stored under its name; a repeated name would replace the earlier prefab in entities.
        entities[name] = entity;
        return entity;
    }

    /// <summary>
    /// Each prefab that another setup names must exist first: wood, berry and the three meats come
    /// before the tree, bush, rabbit, chicken and wolf that drop them, the tree before SproutTree,
    /// and the bush before SproutBushBerry. Prefabs that nothing else names are built without
    /// keeping the return value.
    /// </summary>
    void BuildEntities()
    {
        var wood = EntityPrefab("Wood", Setup(eEntityType.wood, 10, 0, s => s.isTraversable = true));
        var berry = EntityPrefab("Berry", Setup(eEntityType.berry, 10, 0, s => { s.isTraversable = true; s.isVegetalFood = true; }));
        var meatRabbit = EntityPrefab("MeatRabbit", Setup(eEntityType.meatRabbit, 10, 0, s => { s.isTraversable = true; s.isMeatFood = true; }));
        var meatChicken = EntityPrefab("MeatChicken", Setup(eEntityType.meatChicken, 10, 0, s => { s.isTraversable = true; s.isMeatFood = true; }));
        var meatWolf = EntityPrefab("MeatWolf", Setup(eEntityType.meatWolf, 10, 0, s => { s.isTraversable = true; s.isMeatFood = true; }));

        // A tree drops the wood prefab on death. The sprout tree below turns into this tree prefab
        // once its timer of 20 runs out, with the cooldown shown; the berry sprout uses 15 and
        // does not set showTransformationCooldown.
        var tree = EntityPrefab("Tree", Setup(eEntityType.tree, 30, 0, s => s.spawnedEntityOnDeath = wood));
        EntityPrefab("SproutTree", Setup(eEntityType.sproutTree, 10, 0, s =>
        {
            s.isTraversable = true; s.transformationTimer = 20; s.showTransformationCooldown = true; s.transformationEntityAferTimer = tree;
        }));
        var bush = EntityPrefab("BushBerry", Setup(eEntityType.bushBerry, 20, 0, s => s.spawnedEntityOnDeath = berry));
        EntityPrefab("SproutBushBerry", Setup(eEntityType.sproutBushBerry, 10, 0, s =>
        {
            s.isTraversable = true; s.transformationTimer = 15; s.transformationEntityAferTimer = bush;
        }));

        // Shared human stats; each job prefab runs them and then sets its own job. All three
        // humans therefore differ only in job and prefab name, with health 100 and speed 1.5 each.
        System.Action<EntityStat> human = s =>
        {
            s.canAttack = true; s.attackDamage = 10; s.needToEat = true; s.alimentation = eEntityAlimentation.omnivorous;
            s.hungerSpeed = 1; s.hungerDamage = 5; s.hungerRatio = 1; s.canTalk = true;
            s.sexualOrientation = new List<eEntityGender> { eEntityGender.male, eEntityGender.female };
        };
        EntityPrefab("Lumberjack", Setup(eEntityType.human, 100, 1.5f, s => { human(s); s.job = eEntityJob.lumberjack; }));
        EntityPrefab("Hunter", Setup(eEntityType.human, 100, 1.5f, s => { human(s); s.job = eEntityJob.hunter; }));
        EntityPrefab("Gatherer", Setup(eEntityType.human, 100, 1.5f, s => { human(s); s.job = eEntityJob.gatherer; }));

        // Rabbits list wolf in scaryTypes and drop meatRabbit on death. Chickens below eat at half
        // the rabbit's hungerSpeed.
        EntityPrefab("Rabbit", Setup(eEntityType.rabbit, 20, 1.2f, s =>
        {
            s.needToEat = true; s.alimentation = eEntityAlimentation.vegetarian; s.hungerSpeed = 1; s.hungerDamage = 2; s.hungerRatio = 1;
            s.spawnedEntityOnDeath = meatRabbit; s.scaryTypes = new List<eEntityType> { eEntityType.wolf };
        }));
        var chicken = EntityPrefab("Chicken", Setup(eEntityType.chicken, 20, 1, s =>
        {
            s.needToEat = true; s.alimentation = eEntityAlimentation.vegetarian; s.hungerSpeed = 0.5f; s.hungerDamage = 2; s.hungerRatio = 1;
            s.spawnedEntityOnDeath = meatChicken;
        }));
        // The wolf is the only carnivore, with the highest hungerSpeed and hungerRatio of the
        // animals here, and the predator job.
        EntityPrefab("Wolf", Setup(eEntityType.wolf, 60, 2, s =>
        {
            s.canAttack = true; s.attackDamage = 10; s.needToEat = true; s.alimentation = eEntityAlimentation.carnivorous;
            s.hungerSpeed = 2; s.hungerDamage = 5; s.hungerRatio = 1.5f; s.job = eEntityJob.predator; s.spawnedEntityOnDeath = meatWolf;
        }));
        // EntityPrefab returns the Entity, so doSpawnNewEntity can be set on the house prefab
        // directly.
        EntityPrefab("House", Setup(eEntityType.house, 200, 0)).doSpawnNewEntity = true;
        // The cave uses type nothing and cannot be selected; Scenes spawns one and hands it to
        // WolfSpawner.
        EntityPrefab("Cave", Setup(eEntityType.nothing, 500, 0, s => s.canBeSelected = false));
    }

    /// <summary>Every entity prefab, in the order EntityManager looks a type up.</summary>
    public List<Entity> EntityPrefabList() => new List<Entity>(entities.Values);
    #endregion

    #region Cards
    /// <summary>
    /// Creates a subject card whose asset name and cardName are both name, sets the filter's target
    /// choice, then lets filter fill in the criteria. amount defaults to -1; only the "Name" and "A
    /// Rabbit" cards pass 1. The card is stored by name, so Subject("Wolves", ...) is later found
    /// as subjectCards["Wolves"].
    /// </summary>
    SubjectCard Subject(string name, EntityFilter.TargetChoice choice, System.Action<EntityFilter> filter, int amount = -1)
    {
        var card = ScriptableObject.CreateInstance<SubjectCard>();
        card.name = name;
        card.cardName = name;
        card.backgroundCardSprite = blank;
        card.canBeComplement = true;
        card.targetAmount = amount;
        card.filter.targetChoice = choice;
        // filter runs after targetChoice is set and may overwrite any filter field; a null filter
        // throws here.
        filter(card.filter);
        subjectCards[name] = card;
        return card;
    }

    void BuildCards()
    {
        // T shortens the Type choice that most subject cards use.
        var T = EntityFilter.TargetChoice.Type;
        Subject("Wolves", T, f => f.typeFilter = new[] { eEntityType.wolf });
        Subject("Rabbits", T, f => f.typeFilter = new[] { eEntityType.rabbit });
        Subject("Chickens", T, f => f.typeFilter = new[] { eEntityType.chicken });
        Subject("Humans", T, f => f.typeFilter = new[] { eEntityType.human });
        Subject("Trees", T, f => f.typeFilter = new[] { eEntityType.tree });
        Subject("Hunters", EntityFilter.TargetChoice.Job, f => f.jobFilter = new[] { eEntityJob.hunter });
        Subject("Females", EntityFilter.TargetChoice.Gender, f => f.genderFilter = new[] { eEntityGender.female });
        Subject("Vegetarians", EntityFilter.TargetChoice.Alimentation, f => f.alimentationFilter = eEntityAlimentation.vegetarian);
        // Two choices are combined with |, so the card filters on both name and human type, with a
        // target amount of 1; it goes only into objectiveDeck.
        Subject("Name", EntityFilter.TargetChoice.Name | T, f => f.typeFilter = new[] { eEntityType.human }, 1);
        Subject("A Rabbit", T, f => f.typeFilter = new[] { eEntityType.rabbit }, 1);

        // Verbs listed here get requiresComplement false and every other verb true. Example: Eat
        // is absent, IndexOf returns -1, and requiresComplement becomes true, which is why Program
        // fills the complement slot for it.
        var noComplement = new[] { VerbCard.VerbList.CanWalk, VerbCard.VerbList.CanTalk, VerbCard.VerbList.IsFrightening };
        // One card per enum value, so a new VerbList member gets a card without any change here.
        foreach (VerbCard.VerbList v in System.Enum.GetValues(typeof(VerbCard.VerbList)))
        {
            var card = ScriptableObject.CreateInstance<VerbCard>();
            card.name = card.cardName = v.ToString();
            card.backgroundCardSprite = blank;
            card.iconCardSprite = blank;
            card.verb.verb = v;
            card.verb.requiresComplement = System.Array.IndexOf(noComplement, v) < 0;
            verbCards[v] = card;
        }

        deck = ScriptableObject.CreateInstance<Deck>();
        deck.name = "MainDeck";
        // cardsInDeck maps a card to its count: six subjects and five verbs at 2 each make 22
        // cards. A missing name throws KeyNotFoundException.
        foreach (var c in new[] { "Wolves", "Rabbits", "Chickens", "Humans", "Trees", "Hunters" }) deck.cardsInDeck[subjectCards[c]] = 2;
        foreach (var v in new[] { VerbCard.VerbList.Eat, VerbCard.VerbList.Hunt, VerbCard.VerbList.Fear, VerbCard.VerbList.CanWalk, VerbCard.VerbList.Be }) deck.cardsInDeck[verbCards[v]] = 2;

        startDeck = ScriptableObject.CreateInstance<Deck>();
        startDeck.name = "StartDeck";
        // Three subjects and three verbs at 1 each, 6 cards, attached below to the first
        // objective.
        foreach (var c in new[] { "Wolves", "Rabbits", "Humans" }) startDeck.cardsInDeck[subjectCards[c]] = 1;
        foreach (var v in new[] { VerbCard.VerbList.Eat, VerbCard.VerbList.Fear, VerbCard.VerbList.CanWalk }) startDeck.cardsInDeck[verbCards[v]] = 1;

        objectiveDeck = ScriptableObject.CreateInstance<Deck>();
        objectiveDeck.name = "ObjectiveDeck";
        // One "Name" subject and one Love verb, attached below to the second objective.
        objectiveDeck.cardsInDeck[subjectCards["Name"]] = 1;
        objectiveDeck.cardsInDeck[verbCards[VerbCard.VerbList.Love]] = 1;

        objectiveSequence = ScriptableObject.CreateInstance<ObjectiveSequence>();
        // Objectives in sequence order. Each description holds format placeholders {0} and {2};
        // the minimum counts are 4 wolves, 8 trees and 1 human. Only the first two carry a deck to
        // add.
        objectiveSequence.objectives = new[]
        {
            new Objective { objectiveDescription = "Raise the pack! Wolves: {0} of {2}", targetEntity = eEntityType.wolf, useMinimalAmount = true, minimalAmountAlive = 4, deckToAddOnObjective = startDeck },
            new Objective { objectiveDescription = "Plant the forest! Trees: {0} of {2}", targetEntity = eEntityType.tree, useMinimalAmount = true, minimalAmountAlive = 8, deckToAddOnObjective = objectiveDeck },
            new Objective { objectiveDescription = "Keep the village! Humans: {0} of {2}", targetEntity = eEntityType.human, useMinimalAmount = true, minimalAmountAlive = 1 },
        };
    }
    #endregion

    #region Interface and pooled objects
    /// <summary>
    /// A prefab holding only a particle system with its loop flag and duration set. duration
    /// defaults to 1 and every caller here keeps it.
    /// </summary>
    static GameObject Particle(string name, bool loop, float duration = 1)
    {
        var go = Host.Prefab(name);
        var p = go.AddComponent<ParticleSystem>();
        p.loop = loop;
        p.duration = duration;
        return go;
    }

    /// <summary>
    /// Fills the interface prefab fields and poolPrefabs. Each component gets its references to the
    /// children made under it here, so the prefabs are complete before any scene instantiates them.
    /// </summary>
    void BuildInterface()
    {
        // Hand card: a slot in the hand layout, with the card under it.
        uiCardPrefab = Host.Prefab("CardSlot");
        // CardUI sits on the Card child, not on the slot root, so finding it from the hand needs a
        // search of children, as Program does.
        var card = Child(uiCardPrefab, "Card");
        card.AddComponent<LayoutElement>();
        var cardUI = card.AddComponent<CardUI>();
        cardUI.cardNameField = Text<TextMeshProUGUI>(card, "CardName");
        cardUI.cardBackground = Image(card, "Background");
        cardUI.cardIcon = Image(card, "Icon");

        ruleUiPrefab = Host.Prefab("RuleEntry");
        var ruleUI = ruleUiPrefab.AddComponent<RuleUI>();
        ruleUI.ruleGo = Child(ruleUiPrefab, "Rule");
        ruleUI.text = Text<TextMeshProUGUI>(ruleUI.ruleGo, "RuleName");
        ruleUI.buttonRemove = Child(ruleUI.ruleGo, "RemoveButton");
        ruleUI.lockIcon = Child(ruleUI.ruleGo, "LockIcon");
        // The lock icon starts inactive. The entry waits 0.3 before its animation, which lasts
        // 0.5.
        ruleUI.lockIcon.SetActive(false);
        ruleUI.timeBeforeAnimation = 0.3f;
        ruleUI.animationDuration = 0.5f;

        logPrefab = Host.Prefab("Log");
        var log = logPrefab.AddComponent<Log>();
        log.group = logPrefab.AddComponent<CanvasGroup>();
        log.image = Image(logPrefab, "Icon");
        log.text = Child(logPrefab, "Text").AddComponent<Text>();
        // Only Friend and Fight log types are given icons, each with its own sprite.
        log.icons = new[]
        {
            new Log.AssociatedIcons { type = LogType.Friend, texture = new Sprite("FriendIcon") },
            new Log.AssociatedIcons { type = LogType.Fight, texture = new Sprite("FightIcon") },
        };
        log.lifeDuration = 30;

        cooldownInterfacePrefab = Host.Prefab("CooldownInterface");
        var cooldown = cooldownInterfacePrefab.AddComponent<CooldownInterface>();
        cooldown.parent = Child(cooldownInterfacePrefab, "Widget").transform;
        cooldown.cooldownSlider = Child(cooldown.parent.gameObject, "Slider").AddComponent<Slider>();
        // The curve's keys go from 0 at 0 to 0.5 at 1; Scenes gives EntityInfoDisplay a curve with
        // the same keys.
        cooldown.scaleOnZoomCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0.5f));

        treeSpawnerPrefab = Host.Prefab("TreeSpawner");
        treeSpawnerPrefab.AddComponent<TreeSpawner>();

        // Spawned under the holder that it lifts.
        damageTextPrefab = Host.Prefab("DamageText");
        var damageText = damageTextPrefab.AddComponent<DamageTextTMP>();
        damageText.tmp = damageTextPrefab.AddComponent<TextMeshPro>();

        // Tool objects are bare prefabs with no components added here.
        foreach (var tool in new[] { "LumberjackTool", "HunterTool", "GathererTool", "BouquetTool", "FadedBouquetTool", "Pumpkin" })
            poolPrefabs[tool] = Host.Prefab(tool);
        // These six particles loop; the six below play once. Each key maps to a PoolManager field
        // in Scenes.BuildLevel.
        foreach (var loop in new[] { "CardAffectionParticle", "CardAffectionPartialParticle", "SelectionParticle", "VeryHungryParticle", "LoveParticle", "FleeParticle" })
            poolPrefabs[loop] = Particle(loop, true);
        foreach (var once in new[] { "NewRuleAppliedParticle", "LayParticle", "HungryParticle", "DeathParticle", "ScaredParticle", "CheerParticle" })
            poolPrefabs[once] = Particle(once, false);
    }
    #endregion
}

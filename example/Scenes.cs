// The host's part: what the scene files would hold for the boot scene (0), the menu (1) and the
// level (2). Objects made here belong to the scene being built and awake once it is built.
using Funly.SkyStudio;
using Pathfinding;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the objects of each scene through builders registered with Host under scene indices 0, 1
/// and 2. Register must run first: it builds Assets, and BuildLevel reads Assets.Current for every
/// prefab, card and deck. BuildMenu and BuildLevel also publish Menu and LevelCamera in static
/// fields for Program to reach. Each builder only creates objects and sets fields; all wiring
/// between components happens here, before any of them wakes.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Set by BuildMenu; Program waits on its main group and calls its click handlers.
    /// </summary>
    public static MenuManager Menu;
    /// <summary>
    /// Set by BuildLevel and also given to EntityInfoDisplay as its camera.
    /// </summary>
    public static Camera LevelCamera;

    /// <summary>Builds the assets and registers the three scenes with the stand-in SceneManager.</summary>
    public static void Register()
    {
        // Assets are built before any scene is registered, so Assets.Current is ready by the time
        // BuildLevel runs.
        Assets.Build();
        Host.RegisterScene(0, BuildBoot);
        Host.RegisterScene(1, BuildMenu);
        Host.RegisterScene(2, BuildLevel);
    }

    /// <summary>
    /// Makes a root object at a world position, unlike Child, which places a child at a local
    /// position.
    /// </summary>
    static GameObject Go(string name, Vector3 position = default)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition = default) => Assets.Child(parent, name, localPosition);
    static TextMeshProUGUI Text(GameObject parent, string name, string text = "") => Assets.Text<TextMeshProUGUI>(parent, name, text);

    /// <summary>
    /// The MainCamera tag is what Unity's Camera.main looks for.
    /// </summary>
    static Camera MainCamera(Vector3 position, Vector3 euler)
    {
        var go = Go("Main Camera", position);
        go.tag = "MainCamera";
        go.transform.rotation = Quaternion.Euler(euler);
        return go.AddComponent<Camera>();
    }

    /// <summary>
    /// A LoadingManager with its own camera and a loading screen holding a progress bar and text;
    /// Program reads progressText and loadingScreen.activeSelf while the level loads.
    /// </summary>
    public static void BuildBoot()
    {
        var loading = Go("LoadingManager").AddComponent<LoadingManager>();
        loading.camera = Go("LoadingCamera").AddComponent<Camera>();
        var canvas = Go("LoadingCanvas");
        loading.loadingScreen = Child(canvas, "LoadingScreen");
        loading.progressBar = Child(loading.loadingScreen, "ProgressBar").AddComponent<Slider>();
        loading.progressText = Text(loading.loadingScreen, "ProgressText");
    }

    public static void BuildMenu()
    {
        var levelManager = Go("LevelManager").AddComponent<LevelManager>();
        // 2 is the index BuildLevel is registered under.
        levelManager.currentLevel = 2;
        levelManager.lastLevelSelected = 2;
        MainCamera(new Vector3(0, 10, -20), new Vector3(20, 0, 0));

        var sky = Go("Sky");
        var profile = ScriptableObject.CreateInstance<SkyProfile>();
        // Two color groups, each with a single white keyframe, stored in profile.groups under
        // their key names.
        foreach (var key in new[] { "SkyMiddleColorKey", "SkyUpperColorKey" })
        {
            var group = new ColorKeyframeGroup { name = key };
            group.keyframes.Add(new ColorKeyframe { color = Color.white });
            profile.groups[key] = group;
        }
        sky.AddComponent<TimeOfDayController>().skyProfile = profile;
        sky.AddComponent<ModifySkyAtRuntime>();
        Go("RandomText").AddComponent<RandomText>();

        var canvas = Go("MenuCanvas");
        var menu = Go("MenuManager").AddComponent<MenuManager>();
        Menu = menu;
        menu.mainMenuGroup = Child(canvas, "MainMenu").AddComponent<CanvasGroup>();
        // The menu buttons are only text labels under the main group.
        foreach (var label in new[] { "Puzzle", "Credits", "Exit" }) Text(menu.mainMenuGroup.gameObject, label + "Button", label);
        menu.creditGroup = Child(canvas, "Credits").AddComponent<CanvasGroup>();
        Text(menu.creditGroup.gameObject, "CreditText", "Credits: the island team");
        menu.selectLevelMenuGroup = Child(canvas, "SelectLevel").AddComponent<CanvasGroup>();
        var select = menu.selectLevelMenuGroup.gameObject;
        menu.levelSelectLeftButton = Child(select, "LeftButton").AddComponent<Button>();
        menu.levelSelectRightButton = Child(select, "RightButton").AddComponent<Button>();
        var panel = Child(select, "LevelPanel");
        menu.levelPanelTransform = panel.transform;
        menu.levelTitleTMP = Text(panel, "LevelTitle");
        menu.levelPitchTMP = Text(panel, "LevelPitch");
        menu.levelImage = Assets.Image(panel, "LevelImage");
        menu.playLevelButton = Child(panel, "PlayButton").AddComponent<Button>();
        Text(menu.playLevelButton.gameObject, "PlayLabel", "Play");
        menu.completeMark = Child(panel, "CompleteMark");
        // Three levels, titled "Island 1" to "Island 3", each with a pitch and a sprite; the
        // title, pitch and image lists stay index-aligned.
        for (int i = 0; i < 3; i++)
        {
            menu.levelTitleStringList.Add("Island " + (i + 1));
            menu.levelPitchStringList.Add(new[] { "Wolves and rabbits.", "The village grows.", "Feed the island, raise the pack." }[i]);
            menu.levelImageSpriteList.Add(new Sprite("IslandImage" + (i + 1)));
        }

        menu.entitySceneParent = Go("EntityScenes").transform;
        menu.entitySceneObject = menu.entitySceneParent.gameObject;
        Child(menu.entitySceneObject, "WolvesScene");
        Child(menu.entitySceneObject, "VillageScene");

        menu.islandLevelParent = Go("Islands").transform;
        menu.distanceBetweenIslandLevels = 30;
        menu.heightPinsIsland = 10;
        var pins = Child(canvas, "Pins");
        // Islands are placed 30 units apart along x: i = 0, 1, 2 gives x = -60, -30, 0, matching
        // distanceBetweenIslandLevels. Each island gets a pin whose levelID is its index.
        for (int i = 0; i < 3; i++)
        {
            Child(menu.islandLevelParent.gameObject, "Island" + (i + 1), new Vector3((i - 2) * 30, 0, 0));
            var pin = Child(pins, "Pin" + (i + 1)).AddComponent<PinLevel>();
            pin.levelID = i;
            // The first two pins (i < 2) are marked completed, the third not.
            pin.wasCompleted = i < 2;
            pin.completeColor = Color.white;
            pin.incompleteColor = Color.red;
            pin.parent = Child(pin.gameObject, "PinParent").transform;
            pin.pinImage = Assets.Image(pin.parent.gameObject, "PinImage");
            pin.levelTMP = Text(pin.parent.gameObject, "PinLevel");
            menu.pinLevelList.Add(pin);
        }
        // The main menu target matches the menu camera's start position and 20 degree pitch.
        menu.mainMenuCameraTarget = Go("MainMenuCameraTarget", new Vector3(0, 10, -20)).transform;
        menu.mainMenuCameraTarget.rotation = Quaternion.Euler(20, 0, 0);
        menu.selectLevelCameraTarget = Go("SelectLevelCameraTarget", new Vector3(0, 25, -40)).transform;
        menu.selectLevelCameraTarget.rotation = Quaternion.Euler(30, 0, 0);
    }

    /// <summary>
    /// Instantiates a registered entity prefab at (x, 0, z) with no rotation; an unknown name
    /// throws KeyNotFoundException.
    /// </summary>
    static Entity Spawn(string prefab, float x, float z) =>
        Object.Instantiate(Assets.Current.entities[prefab], new Vector3(x, 0, z), Quaternion.identity);

    public static void BuildLevel()
    {
        var assets = Assets.Current;
        var gameManager = Go("GameManager").AddComponent<GameManager>();
        // Loaded from Resources by the path "GlobalParameter".
        gameManager.globalParameter = Resources.Load<GlobalParameter>("GlobalParameter");
        // Keeps only the first prefab per subType. The three human jobs share human, so only
        // whichever of them the dictionary yields first is kept for that type.
        foreach (var e in assets.entities.Values)
        {
            var type = e.entityStatSetup.entityStat.subType;
            if (!gameManager.entityPrefabs.ContainsKey(type)) gameManager.entityPrefabs[type] = new EntityArray { entities = new[] { e } };
        }

        var pool = Go("PoolManager").AddComponent<PoolManager>();
        pool.logPrefab = assets.logPrefab;
        pool.cooldownInterfacePrefab = assets.cooldownInterfacePrefab;
        pool.treeSpawnerPrefab = assets.treeSpawnerPrefab;
        // Each field takes the prefab under its exact key in Assets.poolPrefabs.
        var p = assets.poolPrefabs;
        pool.lumberjackToolPrefab = p["LumberjackTool"]; pool.hunterToolPrefab = p["HunterTool"]; pool.gathererToolPrefab = p["GathererTool"];
        pool.bouquetToolPrefab = p["BouquetTool"]; pool.fadedBouquetToolPrefab = p["FadedBouquetTool"]; pool.pumpkinPrefab = p["Pumpkin"];
        pool.cardAffectionParticlePrefab = p["CardAffectionParticle"]; pool.cardAffectionPartialParticlePrefab = p["CardAffectionPartialParticle"];
        pool.newRuleAppliedParticlePrefab = p["NewRuleAppliedParticle"]; pool.selectionParticlePrefab = p["SelectionParticle"];
        pool.layParticlePrefab = p["LayParticle"]; pool.hungryParticlePrefab = p["HungryParticle"]; pool.veryHungryParticlePrefab = p["VeryHungryParticle"];
        pool.fleeParticlePrefab = p["FleeParticle"]; pool.loveParticlePrefab = p["LoveParticle"]; pool.deathParticlePrefab = p["DeathParticle"];
        pool.scaredParticlePrefab = p["ScaredParticle"]; pool.cheerParticlePrefab = p["CheerParticle"];

        // The ground grid: cells on layer 8 whose boxes reach down from y 0.
        var ground = Go("Ground");
        // 21 by 21 cells from -10 to 10 on x and z, 441 in all. Each box is 1 by 2 by 1 centered
        // at y -1, so it spans y -2 to 0 and its top is the ground surface.
        for (int x = -10; x <= 10; x++)
            for (int z = -10; z <= 10; z++)
            {
                var cell = Child(ground, $"Cell {x} {z}", new Vector3(x, 0, z));
                cell.layer = 8;
                cell.AddComponent<Ground>();
                var box = cell.AddComponent<BoxCollider>();
                box.center = new Vector3(0, -1, 0);
                box.size = new Vector3(1, 2, 1);
            }

        // Created at the origin and moved under the camera rig below.
        LevelCamera = MainCamera(Vector3.zero, Vector3.zero);
        var entityManager = Go("EntityManager").AddComponent<EntityManager>();
        // A fresh list from Assets, so EntityManager may change it without touching the asset
        // tables.
        entityManager.entityPrefabList = assets.EntityPrefabList();
        // The three job prefabs, all of type human.
        entityManager.humanEntities = new System.Collections.Generic.List<Entity> { assets.entities["Lumberjack"], assets.entities["Hunter"], assets.entities["Gatherer"] };
        entityManager.treeSpawnerParent = Child(entityManager.gameObject, "TreeSpawners").transform;

        var village = Go("Village", new Vector3(-5, 0, 0)).AddComponent<Village>();
        // Three stockages at z -1, 1 and 3 on the village's x of -5, each marked free, parented
        // under the village and added to its list.
        foreach (var z in new[] { -1, 1, 3 })
        {
            var stockage = Go("Stockage", new Vector3(-5, 0, z)).AddComponent<Stockage>();
            stockage.transform.SetParent(village.transform);
            stockage.isFree = true;
            village.stockages.Add(stockage);
        }

        Go("AstarPath").AddComponent<AstarPath>();
        // Program waits for UpdateAstarPath.isDone before treating the level as loaded.
        Go("UpdateAstarPath").AddComponent<UpdateAstarPath>();

        var sound = Go("SoundManager").AddComponent<SoundManager>();
        sound.mouseClickEvent = "event:/UI/Click";
        sound.cardDropEvent = "event:/UI/CardDrop";
        sound.cardPickupEvent = "event:/UI/CardPickup";
        sound.musicEvent = "event:/Music";
        sound.ambianceEvent = "event:/Ambiance";
        sound.musicState = 1;

        // Camera rig: the main camera sits under it, pitched down toward the rig.
        var rig = Go("CameraRig");
        rig.AddComponent<SmoothTransformConstraint>();
        var bending = Child(rig, "BendingManager").AddComponent<BendingManager>();
        // With false the camera keeps its local position, zero, so it sits at the rig's origin,
        // then is pitched 50 degrees down.
        LevelCamera.transform.SetParent(rig.transform, false);
        LevelCamera.transform.localRotation = Quaternion.Euler(50, 0, 0);
        var camera = rig.AddComponent<CameraController>();
        camera.bendingManager = bending;
        camera.transformConstraint = rig.GetComponent<SmoothTransformConstraint>();
        camera.sensiblityMove = 1; camera.dampingMove = 5;
        camera.sensiblityRotation = 10; camera.dampingRotation = 5;
        camera.initialZoomRatio = 0.5f;
        // Zoom height runs from 5 to 15 and forward distance from -5 to -10; the forward curve is
        // 1 at both ends.
        camera.minHeightDistanceZoom = 5; camera.maxHeightDistanceZoom = 15;
        camera.minForwardDistanceZoom = -5; camera.maxForwardDistanceZoom = -10;
        camera.forwardZoomCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        camera.sensiblityZoom = 1; camera.dampingZoom = 5;
        camera.minBending = 0.001f; camera.maxBending = 0.01f;
        // The rig is limited to 15 units on world x and z, a little beyond the 10-unit ground
        // grid.
        camera.limitMoveOnWorldX = 15; camera.limitMoveOnWorldZ = 15;

        var canvas = Go("Canvas");
        var ui = Go("UIManager").AddComponent<UIManager>();
        ui.canvasUI = canvas;
        // Canvas positions are in the 1920 by 1080 space that Program sets with SetScreen; 960 is
        // the horizontal center.
        ui.ruleUIStartPos = Child(canvas, "RuleStartPoint", new Vector3(960, 200, 0));
        var ruleButton = Child(canvas, "RuleListButton", new Vector3(1800, 900, 0)).AddComponent<RuleListButton>();
        ruleButton.buttonIcon = Child(ruleButton.gameObject, "Icon").transform;
        ruleButton.listObject = Child(canvas, "RuleList", new Vector3(1700, 700, 0));
        // The list is pushed 300 units along x when disabled.
        ruleButton.disabledOffset = new Vector3(300, 0, 0);
        ruleButton.animAmplitude = 1; ruleButton.animPeriod = 0.3f;
        ui.showListButton = ruleButton;

        var rules = Go("RulesManager").AddComponent<RulesManager>();
        // RulesManager keeps the RuleUI component of the prefab, not the GameObject.
        rules.ruleUiPrefab = assets.ruleUiPrefab.GetComponent<RuleUI>();
        rules.rulesParentUI = Child(ruleButton.listObject, "Content").transform;

        var objectives = Go("ObjectiveManager").AddComponent<ObjectiveManager>();
        objectives.objectiveSequence = assets.objectiveSequence;
        objectives.UIObjectiveGroup = Child(canvas, "ObjectivePanel").AddComponent<CanvasGroup>();
        objectives.UIObjectiveText = Text(objectives.UIObjectiveGroup.gameObject, "ObjectiveText");
        objectives.UIObjectiveStep = Text(objectives.UIObjectiveGroup.gameObject, "ObjectiveStep");
        objectives.nextObjectiveGroup = Child(canvas, "NextObjective").AddComponent<CanvasGroup>();
        objectives.nextObjectiveNameTMP = Text(objectives.nextObjectiveGroup.gameObject, "NextObjectiveName");
        objectives.nextObjectiveCountTMP = Text(objectives.nextObjectiveGroup.gameObject, "NextObjectiveCount");

        var hand = Child(canvas, "Hand", new Vector3(960, 100, 0));
        var deck = Go("DeckManager").AddComponent<DeckManager>();
        // Only the main deck is given; startDeck and objectiveDeck are attached to objectives in
        // Assets instead.
        deck.decks = new[] { assets.deck };
        deck.uiCardPrefab = assets.uiCardPrefab;
        deck.cardHand = hand;
        deck.enableSandboxDraw = true;

        var combiner = Child(canvas, "CardCombiner", new Vector3(960, 540, 0)).AddComponent<CardCombiner>();
        // Makes a combiner slot at an x offset: a hidden outline and cancel feedback, a
        // background, an inactive card child with a name label, and frames at -95 and +95.
        CardCombinerElement Slot(string name, bool isVerb, float x)
        {
            var slot = Child(combiner.gameObject, name, new Vector3(x, 0, 0)).AddComponent<CardCombinerElement>();
            slot.isVerb = isVerb;
            slot.outline = Assets.Image(slot.gameObject, "Outline", false);
            slot.cancelCardFb = Assets.Image(slot.gameObject, "CancelFeedback", false);
            slot.combinerBackgroundObject = Child(slot.gameObject, "Background");
            slot.cardObject = Child(slot.gameObject, "Card");
            slot.cardObject.SetActive(false);
            slot.cardNameText = Text(slot.cardObject, "SlotCardName");
            slot.frameLeft = Child(slot.gameObject, "FrameLeft", new Vector3(-95, 0, 0)).transform;
            slot.frameRight = Child(slot.gameObject, "FrameRight", new Vector3(95, 0, 0)).transform;
            return slot;
        }
        // Subject at -300, verb at 0, complement at +300; only the verb slot has isVerb true.
        // Program drags cards into these three.
        combiner.subject = Slot("SubjectSlot", false, -300);
        combiner.verb = Slot("VerbSlot", true, 0);
        combiner.complement = Slot("ComplementSlot", false, 300);
        combiner.createButton = Child(combiner.gameObject, "CreateButton", new Vector3(0, -200, 0));
        Text(combiner.createButton, "CreateLabel", "Create");

        var delete = Child(canvas, "DeleteCard", new Vector3(1800, 100, 0)).AddComponent<DeleteCard>();
        delete.outline = Assets.Image(delete.gameObject, "Outline", false);

        var info = Go("EntityInfoDisplay").AddComponent<EntityInfoDisplay>();
        info.mainCamera = LevelCamera;
        info.infoParent = Child(canvas, "EntityInfo").transform;
        info.nameText = Text(info.infoParent.gameObject, "EntityName");
        info.typeText = Text(info.infoParent.gameObject, "EntityType");
        info.heathText = Text(info.infoParent.gameObject, "EntityHealth");
        info.healthSlider = Child(info.infoParent.gameObject, "HealthSlider").AddComponent<Slider>();
        info.hungrySlider = Child(info.infoParent.gameObject, "HungrySlider").AddComponent<Slider>();
        info.scaleOnZoomCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0.5f));

        var logs = Child(canvas, "Logs", new Vector3(200, 1000, 0)).AddComponent<LogManager>();
        logs.isEnabled = true;
        logs.backgroundImage = Assets.Image(logs.gameObject, "Background");
        // Each message is a format string taking two names; fights have two variants.
        logs.friendLogMessage = new[] { "{0} and {1} became friends." };
        logs.enemyLogMessage = new[] { "{0} and {1} are enemies now." };
        logs.nemesisLogMessage = new[] { "{0} swore to end {1}." };
        logs.mariageLogMessage = new[] { "{0} married {1}." };
        logs.fightLogMessage = new[] { "{0} killed {1}.", "{0} got the better of {1}." };

        var time = Child(canvas, "TimeManager").AddComponent<TimeManager>();
        time.outlinePause = Assets.Image(time.gameObject, "PauseOutline", false);
        // Only the play outline starts enabled.
        time.outlinePlay = Assets.Image(time.gameObject, "PlayOutline", true);
        time.outlineFast = Assets.Image(time.gameObject, "FastOutline", false);
        time.outlineSuperFast = Assets.Image(time.gameObject, "SuperFastOutline", false);

        var debug = Go("DebugManager").AddComponent<DebugManager>();
        // Debug keys are enabled, with R, F1, F2, F11 and F12 bound.
        debug.DEBUG_KEY_ACTIVE = true;
        debug.RestartSceneKey = KeyCode.R;
        debug.ToggleDebugDisplayKey = KeyCode.F1;
        debug.ToggleDebugGizmosDisplayKey = KeyCode.F2;
        debug.ToggleFullScreenKey = KeyCode.F11;
        debug.takeScreenshotKey = KeyCode.F12;

        // Creatures.
        Spawn("House", -3, -4);
        Spawn("Lumberjack", -2, 0);
        Spawn("Hunter", -1, -1);
        Spawn("Gatherer", -2, 2);
        // Six trees, three berry bushes and five rabbits at fixed positions.
        foreach (var (x, z) in new[] { (4, 4), (5, 4), (4, 5), (6, 6), (-8, 8), (-7, 8) }) Spawn("Tree", x, z);
        foreach (var (x, z) in new[] { (3, -5), (4, -6), (-6, -6) }) Spawn("BushBerry", x, z);
        foreach (var (x, z) in new[] { (2, -2), (3, -1), (1, -3), (5, -2), (2, 1) }) Spawn("Rabbit", x, z);
        Spawn("Chicken", -4, 5);
        Spawn("Chicken", -3, 6);
        Spawn("Wolf", 7, -7);
        Spawn("Wolf", 8, -5);
        Spawn("Berry", 0, 4);

        // The spawner sits at the cave's position and its SpawnPosition child is offset by (-1, 0,
        // 1), so the spawn point lies at (8, 0, -8).
        var cave = Spawn("Cave", 9, -9);
        var wolves = Go("WolfSpawner", new Vector3(9, 0, -9)).AddComponent<WolfSpawner>();
        wolves.caveWolfEntity = cave;
        wolves.spawnPosition = Child(wolves.gameObject, "SpawnPosition", new Vector3(-1, 0, 1)).transform;
        wolves.showCooldown = true;
    }
}

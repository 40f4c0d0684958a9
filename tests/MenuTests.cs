/*
 * Drives the menu, loading and level flow through scene build indices 0, 1 and 2: 0 stays loaded
 * throughout, 1 holds the main menu and level select, and 2 the level. Tests go from boot to the
 * menu, through credits, level selection and island pins, then play, reload, leave and reset the
 * level. They also cover the pathfinding scan that holds time at zero, the speed buttons and the
 * debug keys. Transitions are checked at chosen time points with Host.Run, so they depend on the
 * fade and move durations the UI uses. PlayFromMenu waits until a level is fully loaded and
 * scanned before its callers go on.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Menus, loading, level start, game speed and debug.</summary>
public class MenuTests : World
{
    /// <summary>
    /// Returns the active flag of each of the first three island children; the main menu view shows
    /// only the last, as { false, false, true }.
    /// </summary>
    static bool[] IslandsActive(MenuManager menu) => Enumerable.Range(0, 3).Select(i => menu.islandLevelParent.GetChild(i).gameObject.activeSelf).ToArray();

    [Fact]
    public void BootShowsTheMainMenu()
    {
        var menu = BootToMenu();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.True(SceneManager.GetSceneByBuildIndex(0).isLoaded);
        Assert.True(menu.mainMenuGroup.gameObject.activeSelf);
        Assert.False(menu.creditGroup.gameObject.activeSelf);
        Assert.False(menu.selectLevelMenuGroup.gameObject.activeSelf);
        // Exactly one of the first two children of entitySceneParent is active.
        Assert.Equal(1, Enumerable.Range(0, 2).Count(i => menu.entitySceneParent.GetChild(i).gameObject.activeSelf));
        Assert.Equal(menu.mainMenuCameraTarget.position, Camera.main.transform.position);
        Assert.Equal(new[] { false, false, true }, IslandsActive(menu));
        Assert.Contains("Puzzle", Host.ScreenText());
    }

    [Fact]
    public void MenuOpenedWithoutTheBootSceneLoadsItFirst()
    {
        // Booting straight into scene 1 must still bring scene 0 up and end with scene 1 active
        // and the main menu shown.
        Host.Boot(1);
        Assert.True(Host.RunUntil(() => LoadingManager.Instance != null && SceneManager.GetActiveScene().buildIndex == 1 && Scenes.Menu.mainMenuGroup.gameObject.activeSelf, 5));
        Assert.True(SceneManager.GetSceneByBuildIndex(0).isLoaded);
    }

    [Fact]
    public void CreditsFadeInAndOutAndExitQuits()
    {
        var menu = BootToMenu();
        menu.OnClickCredit();
        Assert.True(menu.creditGroup.gameObject.activeSelf);
        // The credits panel appears at alpha 0 and is fully shown by 0.35 seconds.
        Assert.Equal(0, menu.creditGroup.alpha);
        Host.Run(0.35f);
        Assert.Equal(1, menu.creditGroup.alpha);
        menu.OnClickExitCredit();
        // On exit it is still active at 0.1 seconds and hidden by 0.25.
        Host.Run(0.1f);
        Assert.True(menu.creditGroup.gameObject.activeSelf);
        Host.Run(0.15f);
        Assert.False(menu.creditGroup.gameObject.activeSelf);
        Assert.False(Host.QuitRequested);
        menu.OnClickExit();
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void LevelSelectShowsThePanelAndMovesTheSelection()
    {
        var menu = BootToMenu();
        menu.OnClickPuzzle();
        // 0.7 seconds lets the move to level select finish, so the camera is within 0.01 of its
        // target and every island is shown.
        Host.Run(0.7f);
        Assert.True(menu.selectLevelMenuGroup.gameObject.activeSelf);
        Assert.False(menu.mainMenuGroup.gameObject.activeSelf);
        Assert.True((Camera.main.transform.position - menu.selectLevelCameraTarget.position).magnitude < 0.01f);
        Assert.Equal(new[] { true, true, true }, IslandsActive(menu));
        Assert.Equal(1f, menu.islandLevelParent.GetChild(0).localScale.x, 3);
        Assert.Equal(0f, menu.islandLevelParent.GetChild(0).position.y, 3);
        // Selection starts on index 2, shown as Island 3, which is playable and not marked
        // complete.
        Assert.Equal("Island 3", menu.levelTitleTMP.text);
        Assert.True(menu.playLevelButton.interactable);
        Assert.False(menu.completeMark.activeSelf);

        // Right at the end: only the button is disabled.
        menu.OnClickSelectLevelRight();
        Assert.False(menu.levelSelectRightButton.interactable);
        Assert.Equal(2, LevelManager.Instance.lastLevelSelected);

        // Going left to index 1 re-enables the right button, shows Island 2 with its image and
        // complete mark, disables play and centres island child 1 at x 0.
        menu.OnClickSelectLevelLeft();
        Host.Run(0.4f);
        Assert.Equal(1, LevelManager.Instance.lastLevelSelected);
        Assert.True(menu.levelSelectRightButton.interactable);
        Assert.Equal("Island 2", menu.levelTitleTMP.text);
        Assert.Equal("IslandImage2", menu.levelImage.sprite.name);
        Assert.False(menu.playLevelButton.interactable);
        Assert.True(menu.completeMark.activeSelf);
        Assert.Equal(0f, menu.islandLevelParent.GetChild(1).position.x, 3);

        // Two presses from index 1 stop at 0, and the left button is disabled there.
        menu.OnClickSelectLevelLeft();
        menu.OnClickSelectLevelLeft();
        Assert.Equal(0, LevelManager.Instance.lastLevelSelected);
        Assert.False(menu.levelSelectLeftButton.interactable);
    }

    [Fact]
    public void PinsSitOverTheirIslandsLowerPerStep()
    {
        var menu = BootToMenu();
        menu.OnClickPuzzle();
        Host.Run(0.7f);
        for (int i = 0; i < 3; i++)
        {
            var pin = menu.pinLevelList[i];
            // Each pin is raised heightPinsIsland minus 3 per step from index 2, e.g. index 0 sits
            // 6 lower than index 2; pins are compared in screen space.
            float height = menu.heightPinsIsland - 3 * Mathf.Abs(i - 2);
            var expected = Camera.main.WorldToScreenPoint(menu.islandLevelParent.GetChild(i).position + Vector3.up * height);
            Assert.True((pin.transform.position - expected).magnitude < 0.01f);
            // The selected pin (index 2) has scale 1 and the others 0.9; labels count from 1, and
            // pins before index 2 use the complete colour.
            Assert.Equal(i == 2 ? 1f : 0.9f, pin.transform.localScale.x, 3);
            Assert.Equal((i + 1).ToString(), pin.levelTMP.text);
            Assert.Equal(i < 2 ? pin.completeColor : pin.incompleteColor, pin.pinImage.color);
        }
    }

    [Fact]
    public void ReturningToTheMainMenuSinksAndHidesTheOtherIslands()
    {
        var menu = BootToMenu();
        menu.OnClickPuzzle();
        Host.Run(0.7f);
        menu.OnClickReturnMainMenu();
        // At 0.3 seconds all islands are still shown while sinking; by 0.5 only the last is active
        // and the main menu is back.
        Host.Run(0.3f);
        Assert.Equal(new[] { true, true, true }, IslandsActive(menu));
        Host.Run(0.2f);
        Assert.Equal(new[] { false, false, true }, IslandsActive(menu));
        Assert.True(menu.mainMenuGroup.gameObject.activeSelf);
    }

    [Fact]
    public void PlayLoadsTheLevelBehindTheLoadingScreen()
    {
        var menu = BootToMenu();
        menu.OnClickPayLevel();
        // One step after Play, the loading screen and its camera are on.
        Host.Step();
        Assert.True(LoadingManager.Instance.loadingScreen.activeSelf);
        Assert.True(LoadingManager.Instance.camera.gameObject.activeSelf);
        var texts = new System.Collections.Generic.List<string>();
        // Progress text is recorded on every check, so passing texts such as the island and
        // pathfinding stages are caught before the screen closes.
        Assert.True(Host.RunUntil(() =>
        {
            texts.Add(LoadingManager.Instance.progressText.text);
            return !LoadingManager.Instance.loadingScreen.activeSelf;
        }, 10));
        Assert.Contains(texts, t => t.StartsWith("Loading Island: "));
        Assert.Contains(texts, t => t.StartsWith("Loading Pathfinding: "));
        Assert.True(UpdateAstarPath.Instance.isDone);
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        // After loading, scene 2 is active, the menu scene is gone, and both current and last
        // selected level are 2.
        Assert.False(SceneManager.GetSceneByBuildIndex(1).isLoaded);
        Assert.Equal(2, LevelManager.Instance.currentLevel);
        Assert.Equal(2, LevelManager.Instance.lastLevelSelected);
    }

    static void PlayFromMenu()
    {
        Scenes.Menu.OnClickPayLevel();
        // Checks that Instance is not null before reading isDone, since it only exists once the
        // level has loaded.
        Assert.True(Host.RunUntil(() => UpdateAstarPath.Instance != null && UpdateAstarPath.Instance.isDone && !LoadingManager.Instance.loadingScreen.activeSelf, 10));
    }

    [Fact]
    public void LeavingTheLevelAndPlayingAgainLoadsTheLevelOverTheBootScene()
    {
        BootToMenu();
        PlayFromMenu();
        LoadingManager.Instance.LoadMenu();
        // Waits for the menu to return with scene 1 loaded and scene 2 unloaded; a few steps then
        // pass before playing again.
        Assert.True(Host.RunUntil(() => Scenes.Menu.mainMenuGroup != null && SceneManager.GetSceneByBuildIndex(1).isLoaded && !SceneManager.GetSceneByBuildIndex(2).isLoaded, 5));
        Host.Step(3);
        PlayFromMenu();
        Assert.True(SceneManager.GetSceneByBuildIndex(0).isLoaded);
        Assert.False(SceneManager.GetSceneByBuildIndex(1).isLoaded);
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void ResetLevelReloadsTheActiveLevel()
    {
        BootToMenu();
        PlayFromMenu();
        var oldManager = EntityManager.Instance;
        TimeManager.instance.ResetLevel();
        // A new EntityManager instance shows the level was reloaded rather than kept, and the wait
        // lasts until scanning and loading are done.
        Assert.True(Host.RunUntil(() => EntityManager.Instance != oldManager && UpdateAstarPath.Instance.isDone && !LoadingManager.Instance.loadingScreen.activeSelf, 10));
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        Assert.True(SceneManager.GetSceneByBuildIndex(0).isLoaded);
        Assert.True(EntityManager.Instance.allEntities.Count > 0);
    }

    [Fact]
    public void TimeStaysAtZeroUntilTheFirstScanThenEntitiesAreEnabled()
    {
        // Booting straight into the level: after two steps the scan is not done, time scale is 0
        // and every entity is disabled.
        Host.Boot(2);
        Host.Step(2);
        Assert.False(UpdateAstarPath.Instance.isDone);
        Assert.Equal(0, Time.timeScale);
        Assert.All(EntityManager.Instance.allEntities, e => Assert.False(e.isEnabled));
        Assert.True(Host.RunUntil(() => UpdateAstarPath.Instance.isDone, 5));
        // Once the scan is done every entity is enabled, progress is reported, and time scale
        // later reaches 1.
        Assert.All(EntityManager.Instance.allEntities, e => Assert.True(e.isEnabled));
        Assert.True(UpdateAstarPath.Instance.progress > 0);
        Assert.Contains("Scanning ground", DebugManager.Instance.pathfindingProgress);
        Assert.True(Host.RunUntil(() => Time.timeScale == 1, 5));
    }

    [Fact]
    public void AStoppedOrDeadEntityAsksForARescan()
    {
        StartLevel();
        var wolf = All(eEntityType.wolf)[0];
        // A wolf with zero move speed makes the next step start a rescan, which finishes within 3.
        wolf.stat.moveSpeed = 0;
        Host.Step();
        Assert.False(UpdateAstarPath.Instance.isDone);
        Assert.True(Host.RunUntil(() => UpdateAstarPath.Instance.isDone, 3));
        var tree = All(eEntityType.tree)[0];
        // A tree death also starts a rescan within three steps.
        tree.DoKill();
        Host.Step(3);
        Assert.False(UpdateAstarPath.Instance.isDone);
    }

    [Fact]
    public void SpeedButtonsSetTheTimeScaleOutlineAndSoundTime()
    {
        StartLevel();
        var time = TimeManager.instance;
        var outlines = new[] { time.outlinePause, time.outlinePlay, time.outlineFast, time.outlineSuperFast };
        // Presses a button, then checks the time scale, that exactly one outline is enabled at the
        // expected index, and the FMOD global time_speed value; for example FastSpeed gives scale
        // 3, outline 2 and time_speed 2.
        void Check(System.Action press, float scale, int outline, float sfx)
        {
            press();
            Assert.Equal(scale, Time.timeScale);
            Assert.Equal(outline, System.Array.FindIndex(outlines, o => o.enabled));
            Assert.Single(outlines, o => o.enabled);
            Assert.Equal(sfx, FMODUnity.RuntimeManager.StudioSystem.parameters["time_speed"]);
        }
        Check(time.PauseGame, 0, 0, 1);
        Check(time.PlayGame, 1, 1, 0);
        Check(time.FastSpeed, 3, 2, 2);
        Check(time.SuperFastSpeed, 10, 3, 2);
    }

    [Fact]
    public void DebugKeysToggleOnlyWhenActive()
    {
        StartLevel();
        var debug = DebugManager.Instance;
        int gizmoEvents = 0;
        debug.OnToggleDebugGizmosDisplay.AddListener(() => gizmoEvents++);
        // Holds the key for one step, then releases it for another, so each press is one down and
        // one up.
        void Press(KeyCode key) { Host.SetKey(key, true); Host.Step(); Host.SetKey(key, false); Host.Step(); }

        // With debug keys off, neither toggle changes anything and no gizmo event fires.
        debug.DEBUG_KEY_ACTIVE = false;
        Press(debug.ToggleDebugDisplayKey);
        Press(debug.ToggleDebugGizmosDisplayKey);
        Assert.False(debug.DEBUG_DISPLAY);
        Assert.Equal(0, gizmoEvents);

        debug.DEBUG_KEY_ACTIVE = true;
        // With debug keys on, the display turns on and the screen shows build, data path, entity
        // count, pathfinding and frame rate text.
        Press(debug.ToggleDebugDisplayKey);
        Assert.True(debug.DEBUG_DISPLAY);
        var screen = Host.ScreenText();
        Assert.Contains("inDev", screen);
        Assert.Contains("DataPath: ", screen);
        Assert.Contains($"Entities: {EntityManager.Instance.allEntities.Count}", screen);
        Assert.Contains("Pathfinding: ", screen);
        Assert.Contains(" fps (", screen);
        Press(debug.ToggleDebugGizmosDisplayKey);
        Assert.True(debug.DEBUG_GIZMOS_DISPLAY);
        Assert.Equal(1, gizmoEvents);
        bool full = Screen.fullScreen;
        // The fullscreen key flips the current fullscreen state.
        Press(debug.ToggleFullScreenKey);
        Assert.NotEqual(full, Screen.fullScreen);

        var oldManager = EntityManager.Instance;
        // The restart key reloads scene 2, seen through a new EntityManager instance.
        Press(debug.RestartSceneKey);
        Assert.True(Host.RunUntil(() => EntityManager.Instance != oldManager, 5));
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void TheScreenshotKeyWritesAPngEvenWithDebugKeysOff()
    {
        StartLevel();
        // A fresh temporary folder is used as the persistent data path, so exactly one new file
        // can be found and then deleted.
        var dir = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = dir;
        // Debug keys are off, yet the screenshot key still works.
        DebugManager.Instance.DEBUG_KEY_ACTIVE = false;
        Host.SetKey(DebugManager.Instance.takeScreenshotKey, true);
        Host.Step();
        var files = Directory.GetFiles(dir, "*.png");
        Assert.Single(files);
        var bytes = File.ReadAllBytes(files[0]);
        // The first four bytes of the file are compared with a fixed header.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, bytes.Take(4).ToArray());
        Directory.Delete(dir, true);
    }
}

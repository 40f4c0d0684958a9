/*
 * Switches between the menu and level scenes with additive async loads behind a loading screen and
 * its own camera. LoadGame and LoadMenu fill scenesLoading and start two coroutines.
 * GetSceneLoadProgress averages the operations into totalSceneProgress. GetTotalProgress averages
 * that with pathfinding progress for the bar, and hides the screen once UpdateAstarPath reports
 * done. Additive loading keeps this manager's scene loaded across switches.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingManager : MonoBehaviour
{
    public static LoadingManager Instance;
    public Camera camera;
    public GameObject loadingScreen;
    public Slider progressBar;
    public TextMeshProUGUI progressText;
    private List<AsyncOperation> scenesLoading;
    /// <summary>
    /// Percent, 0 to 100, shared between the two progress coroutines.
    /// </summary>
    private float totalSceneProgress;
    private float totalPathfindingProgress;

    private void Awake()
    {
        Instance = this;

        loadingScreen.SetActive(false);
        camera.gameObject.SetActive(false);

        LoadMenuScene();
    }

    /// <summary>
    /// Loads the menu scene and makes it active once done, so later GetActiveScene calls return
    /// the menu rather than the boot scene, and the next LoadGame unloads the menu.
    /// </summary>
    private AsyncOperation LoadMenuScene()
    {
        AsyncOperation loadMenu = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
        loadMenu.completed += (operation) =>
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(1));
        };
        return loadMenu;
    }

    public void LoadGame(int sceneToLoad)
    {
        loadingScreen.SetActive(true);
        camera.gameObject.SetActive(true);
        TimeManager.instance?.PlayGame();

        scenesLoading = new List<AsyncOperation>();

        // The menu is the active scene, set by LoadMenuScene, so it is unloaded before the level
        // load starts in the callback.
        AsyncOperation unloadLevel = SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
        unloadLevel.completed += (operation) =>
        {
            AsyncOperation loadLevel = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);
            loadLevel.completed += (op) =>
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(sceneToLoad));
            };

            // Appended only once the unload completes; GetSceneLoadProgress re-reads Count on each
            // pass, so this load is waited on too.
            scenesLoading.Add(loadLevel);
        };

        scenesLoading.Add(unloadLevel);

        StartCoroutine(GetSceneLoadProgress());
        StartCoroutine(GetTotalProgress());
    }

    public void LoadMenu()
    {
        loadingScreen.SetActive(true);
        camera.gameObject.SetActive(true);

        scenesLoading = new List<AsyncOperation>();
        // The unload and the menu load run at once, so both are listed from the start.
        scenesLoading.Add(SceneManager.UnloadSceneAsync(2));
        scenesLoading.Add(LoadMenuScene());

        StartCoroutine(GetSceneLoadProgress());
        StartCoroutine(GetTotalProgress());
    }

    public IEnumerator GetSceneLoadProgress()
    {
        for (int i = 0; i < scenesLoading.Count; i++)
        {
            while (!scenesLoading[i].isDone)
            {
                totalSceneProgress = 0;

                foreach (AsyncOperation operation in scenesLoading)
                {
                    totalSceneProgress += operation.progress;
                }

                // Example: operations at 0.9 and 0.5 give (1.4 / 2) * 100 = 70.
                totalSceneProgress = (totalSceneProgress / scenesLoading.Count) * 100f;

                progressText.text = string.Format("Loading Island: {0}%", Mathf.RoundToInt(totalSceneProgress));

                yield return null;
            }
        }
    }

    public IEnumerator GetTotalProgress()
    {
        float totalProgress = 0;

        // Until an UpdateAstarPath instance exists, pathfinding counts as 0.
        while (UpdateAstarPath.Instance == null || !UpdateAstarPath.Instance.isDone)
        {
            if (UpdateAstarPath.Instance != null)
            {
                totalPathfindingProgress = UpdateAstarPath.Instance.progress * 100;
                progressText.text = string.Format("Loading Pathfinding: {0}%", Mathf.RoundToInt(totalPathfindingProgress));
            }
            else totalPathfindingProgress = 0;

            // Example: scenes at 100 and pathfinding at 40 give 70, so the slider gets 0.7.
            totalProgress = (totalSceneProgress + totalPathfindingProgress) / 2;

            progressBar.value = totalProgress / 100;

            yield return null;
        }

        loadingScreen.SetActive(false);
        camera.gameObject.SetActive(false);
    }
    /// <summary>
    /// WaitForSeconds uses scaled time; setting allowSceneActivation lets an operation held back by
    /// it finish.
    /// </summary>
    private IEnumerator DelaySceneActivation(float time, AsyncOperation loadOperation)
    {
        yield return new WaitForSeconds(time);
        loadOperation.allowSceneActivation = true;
    }
}

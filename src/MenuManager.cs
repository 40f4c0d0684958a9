/*
 * Runs the menu scene: the main menu with a random decor set, a credits overlay, and a level
 * selection where island objects sit in a row centred on LevelManager.Instance.lastLevelSelected.
 * Awake collects decor and islands from their parents in hierarchy order, so island i, pin i and
 * entry i of the title, pitch and sprite lists describe the same level. Button handlers swap
 * canvas groups, move the camera between two target transforms and animate islands and pins with
 * DOTween. LateUpdate keeps the pins over their islands on screen. Playing goes through LoadLevel
 * to LoadingManager.LoadGame.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    [Header("Menus Group")]
    public CanvasGroup mainMenuGroup;
    public CanvasGroup creditGroup;
    public CanvasGroup selectLevelMenuGroup;

    [Header("")]
    public GameObject entitySceneObject;
    public Transform entitySceneParent;
    public Transform islandLevelParent;
    private List<GameObject> entitySceneList;
    private List<GameObject> islandLevelList;
    public Button levelSelectLeftButton;
    public Button levelSelectRightButton;

    [Header("Pins")]
    public List<PinLevel> pinLevelList;
    /// <summary>
    /// Pin height in world units above the selected island; each step away from it lowers a pin by
    /// 3.
    /// </summary>
    public float heightPinsIsland;

    [Header("Level Panel")]
    public Transform levelPanelTransform;
    public TextMeshProUGUI levelTitleTMP;
    public TextMeshProUGUI levelPitchTMP;
    public Image levelImage;
    public Button playLevelButton;

    public GameObject completeMark;
    public List<string> levelTitleStringList;
    public List<string> levelPitchStringList;
    public List<Sprite> levelImageSpriteList;

    [Header("Camera Target Transform")]
    public Transform mainMenuCameraTarget;
    public Transform selectLevelCameraTarget;

    [Header("Other Value")]
    public float distanceBetweenIslandLevels;

    private Camera mainCamera;

    private Transform mainCameraT;

    /// <summary>
    /// Pending call from RemoveIslandNoLastSelected that hides the islands after they sink.
    /// </summary>
    private Tween removeIslandDelay;

    private void Awake()
    {
        // With no LoadingManager, the menu scene was opened without the boot scene at build index
        // 0, so that scene is loaded instead.
        if (LoadingManager.Instance == null)
        {
            SceneManager.LoadScene(0);
            // Start and LateUpdate must not run on the unset lists before the scene goes.
            enabled = false;
            return;
        }

        mainCamera = Camera.main;
        mainCameraT = mainCamera.transform;

        islandLevelList = new List<GameObject>();
        entitySceneList = new List<GameObject>();

        for (int i = 0; i < entitySceneParent.childCount; i++)
        {
            entitySceneList.Add(entitySceneParent.GetChild(i).gameObject);
        }

        for (int i = 0; i < islandLevelParent.childCount; i++)
        {
            islandLevelList.Add(islandLevelParent.GetChild(i).gameObject);
        }
    }

    private void Start()
    {
        SetMenuToShow("MainMenu");

        SetCameraTarget(mainMenuCameraTarget);

        SetMainMenuEntityScene();

        SetOnlyActiveLastSelectedIsland();
    }

    private void LateUpdate()
    {
        // Runs after Update, so the pins use this frame's island and camera positions.
        for (int i = 0; i < pinLevelList.Count; i++)
        {
            // Example: heightPinsIsland 10 and selection 2 put pin 2 at 10, pins 1 and 3 at 7, and
            // pins 0 and 4 at 4. islandLevelList is indexed with each pin index, so there must be
            // at least as many islands as pins.
            float height = heightPinsIsland - (3 * Mathf.Abs(i - LevelManager.Instance.lastLevelSelected));

            // The world point above the island is turned into screen pixels for the pin.
            pinLevelList[i].transform.position = mainCamera.WorldToScreenPoint(islandLevelList[i].transform.position + (Vector3.up * height));
            pinLevelList[i].transform.localScale = Vector3.one * (i == LevelManager.Instance.lastLevelSelected ? 1f : 0.9f);
        }
    }

    private void SetCameraTarget(Transform target)
    {
        // Stops any smooth move so it cannot keep pulling the camera after this snap.
        mainCameraT.DOKill();

        mainCameraT.position = target.position;
        mainCameraT.rotation = target.rotation;
    }

    private void SetCameraTargetSmooth(Transform target, float duration)
    {
        // Killing first lets a new target replace a move still in progress.
        mainCameraT.DOKill();

        mainCameraT.DOMove(target.position, duration);
        mainCameraT.DORotateQuaternion(target.rotation, duration);
    }

    /// <summary>
    /// Unrecognised names change nothing; both known menus hide the credits.
    /// </summary>
    private void SetMenuToShow(string menu)
    {
        if (menu == "MainMenu")
        {
            mainMenuGroup.gameObject.SetActive(true);
            mainMenuGroup.alpha = 1f;

            creditGroup.gameObject.SetActive(false);
            creditGroup.alpha = 0f;

            selectLevelMenuGroup.gameObject.SetActive(false);
            selectLevelMenuGroup.alpha = 0f;
        }
        else if (menu == "SelectLevel")
        {
            mainMenuGroup.gameObject.SetActive(false);
            mainMenuGroup.alpha = 0f;

            creditGroup.gameObject.SetActive(false);
            creditGroup.alpha = 0f;

            selectLevelMenuGroup.gameObject.SetActive(true);
            selectLevelMenuGroup.alpha = 1f;
        }
    }

    private void SetMainMenuEntityScene()
    {
        foreach (GameObject item in entitySceneList)
        {
            item.SetActive(false);
        }

        // Random.Range with ints excludes the maximum, so any child can be picked; the parent
        // needs at least one child.
        entitySceneList[Random.Range(0, entitySceneList.Count)].SetActive(true);
    }

    private void SetOnlyActiveLastSelectedIsland()
    {
        for (int i = 0; i < islandLevelList.Count; i++)
        {
            islandLevelList[i].SetActive(i == LevelManager.Instance.lastLevelSelected);

            // Example: selection 2 and spacing 20 put island 0 at x -40 and island 3 at x 20.
            // Non-selected islands also drop 5 below their current height.
            islandLevelList[i].transform.position = new Vector3((i - LevelManager.Instance.lastLevelSelected) * distanceBetweenIslandLevels,
                islandLevelList[i].transform.position.y - (i == LevelManager.Instance.lastLevelSelected ? 0f : 5f),
                islandLevelList[i].transform.position.z);
        }
    }

    private void EnabledIslandLevel()
    {
        // A pending hide from RemoveIslandNoLastSelected must not run while the islands are shown.
        removeIslandDelay.Kill();
        for (int i = 0; i < islandLevelList.Count; i++)
        {
            // The selected island is skipped because it is already shown.
            if (i != LevelManager.Instance.lastLevelSelected)
            {
                islandLevelList[i].SetActive(true);
                // Starts from zero scale so the DOScale below grows it in.
                islandLevelList[i].transform.localScale = Vector3.zero;

                islandLevelList[i].transform.DOKill();
                islandLevelList[i].transform.DOMoveY(0f, 0.6f);
                islandLevelList[i].transform.DOScale(1f, 0.6f);
            }

            pinLevelList[i].parent.DOKill();
            pinLevelList[i].parent.localPosition = Vector3.zero;
            // From() makes the pin start 30 units lower and rise back to 0 with an overshoot.
            pinLevelList[i].parent.DOLocalMoveY(-30f, 0.5f).From().SetEase(Ease.OutBack);
        }
    }

    private void RemoveIslandNoLastSelected()
    {
        for (int i = 0; i < islandLevelList.Count; i++)
        {
            if (i != LevelManager.Instance.lastLevelSelected)
            {
                islandLevelList[i].transform.DOKill();
                // Sinks and shrinks over 0.4 seconds, the same time as the delayed call below.
                islandLevelList[i].transform.DOMoveY(-5f, 0.4f);
                islandLevelList[i].transform.DOScale(0f, 0.4f);
            }

            pinLevelList[i].parent.DOKill();
            // Pins are snapped back, cancelling any rise still running.
            pinLevelList[i].parent.localPosition = Vector3.zero;
        }

        // After the sink, SetOnlyActiveLastSelectedIsland hides and repositions the islands; the
        // true argument makes the delay ignore time scale.
        removeIslandDelay = DOVirtual.DelayedCall(0.4f, () =>
        {
            SetOnlyActiveLastSelectedIsland();
        }, true);
    }

    private void DoMoveIslandBySelection()
    {
        for (int i = 0; i < islandLevelList.Count; i++)
        {
            // Kills every tween on the island, then slides only x to the row position for the new
            // selection.
            islandLevelList[i].transform.DOKill();
            islandLevelList[i].transform.DOMoveX((i - LevelManager.Instance.lastLevelSelected) * distanceBetweenIslandLevels, 0.3f);
        }
    }

    private void ChangeLevelPanelInfo()
    {
        // Only index 2 can be played, and indices below 2 show the complete mark.
        playLevelButton.interactable = LevelManager.Instance.lastLevelSelected == 2;

        // The three lists need an entry for every selectable index.
        levelTitleTMP.text = levelTitleStringList[LevelManager.Instance.lastLevelSelected];
        levelPitchTMP.text = levelPitchStringList[LevelManager.Instance.lastLevelSelected];
        levelImage.sprite = levelImageSpriteList[LevelManager.Instance.lastLevelSelected];

        completeMark.SetActive(LevelManager.Instance.lastLevelSelected < 2);

        levelPanelTransform.DOKill();
        levelPanelTransform.localScale = Vector3.one;
        // From() pops the panel from 0.8 back to full scale.
        levelPanelTransform.DOScale(0.8f, 0.6f).From().SetEase(Ease.OutBack);

    }

    #region Buttons Received Func
    public void OnClickPuzzle()
    {
        // Menu, camera, islands and panel change together; the panel reads the stored selection,
        // so it opens on the last chosen level.
        SetMenuToShow("SelectLevel");

        SetCameraTargetSmooth(selectLevelCameraTarget, 0.5f);

        EnabledIslandLevel();

        ChangeLevelPanelInfo();
    }

    public void OnClickReturnMainMenu()
    {
        SetMenuToShow("MainMenu");

        SetCameraTargetSmooth(mainMenuCameraTarget, 0.5f);

        SetMainMenuEntityScene();

        // The islands sink after the menu switch, and the row is rebuilt around the selection
        // after 0.4 seconds.
        RemoveIslandNoLastSelected();
    }

    public void OnClickExit()
    {
        Application.Quit();
    }

    public void OnClickCredit()
    {
        creditGroup.gameObject.SetActive(true);

        creditGroup.alpha = 0f;
        // Killing the fade also drops a pending fade-out whose OnComplete would deactivate the
        // group.
        creditGroup.DOKill();
        creditGroup.DOFade(1f, 0.3f);
    }

    public void OnClickExitCredit()
    {
        creditGroup.alpha = 1f;
        creditGroup.DOKill();
        creditGroup.DOFade(0f, 0.2f).OnComplete(() =>
        {
            creditGroup.gameObject.SetActive(false);
        });
    }

    public void OnClickPayLevel()
    {
        // Always loads build index 2, whatever island is selected.
        LoadLevel(2);
    }

    #endregion

    #region Select Level Control
    public void OnClickSelectLevelLeft()
    {
        // At the first index the click only disables the left button and keeps the value at 0; the
        // panel is not refreshed.
        if (LevelManager.Instance.lastLevelSelected <= 0)
        {
            levelSelectLeftButton.interactable = false;
            LevelManager.Instance.lastLevelSelected = 0;
            return;
        }
        else
        {
            // A step re-enables both buttons, even when it lands on an end index.
            LevelManager.Instance.lastLevelSelected--;
            levelSelectLeftButton.interactable = true;
            levelSelectRightButton.interactable = true;

            DoMoveIslandBySelection();
        }

        ChangeLevelPanelInfo();
    }

    public void OnClickSelectLevelRight()
    {
        // Mirrors the left case, with the last island index as the bound.
        if (LevelManager.Instance.lastLevelSelected >= islandLevelList.Count - 1)
        {
            levelSelectRightButton.interactable = false;
            LevelManager.Instance.lastLevelSelected = islandLevelList.Count - 1;
            return;
        }
        else
        {
            LevelManager.Instance.lastLevelSelected++;
            levelSelectLeftButton.interactable = true;
            levelSelectRightButton.interactable = true;

            DoMoveIslandBySelection();
        }

        ChangeLevelPanelInfo();
    }

    public void LoadLevel(int lvl)
    {
        // Start reads lastLevelSelected to centre the islands when the menu is loaded again.
        LevelManager.Instance.currentLevel = lvl;
        LevelManager.Instance.lastLevelSelected = lvl;
        LoadingManager.Instance.LoadGame(lvl);
    }
    #endregion

    #region Editor Debug

    /// <summary>
    /// These context menu commands fill the camera and lists themselves, because Awake has not run
    /// in the editor, and they use index 2 as the selection.
    /// </summary>
    [ContextMenu("MainMenu")]
    private void Debug_MainMenu()
    {
        if (mainCamera == null)
            mainCamera = Camera.main;

        if (mainCameraT == null)
            mainCameraT = Camera.main.transform;

        SetCameraTarget(mainMenuCameraTarget);
        SetMenuToShow("MainMenu");

        entitySceneList = new List<GameObject>();
        for (int i = 0; i < entitySceneParent.childCount; i++)
        {
            entitySceneList.Add(entitySceneParent.GetChild(i).gameObject);
        }

        SetMainMenuEntityScene();

        islandLevelList = new List<GameObject>();
        for (int i = 0; i < islandLevelParent.childCount; i++)
        {
            islandLevelList.Add(islandLevelParent.GetChild(i).gameObject);
        }

        for (int i = 0; i < islandLevelList.Count; i++)
        {
            islandLevelList[i].SetActive(i == 2);

            // Unlike SetOnlyActiveLastSelectedIsland, heights here are set outright: 0 for index 2
            // and 5 for the others.
            islandLevelList[i].transform.position = new Vector3((i - 2) * distanceBetweenIslandLevels,
                i == 2 ? 0f : 5f,
                islandLevelList[i].transform.position.z);
        }
    }

    /// <summary>
    /// Places every island at y 0 in the row around index 2 and positions the pins with the same
    /// height rule as LateUpdate.
    /// </summary>
    [ContextMenu("SelectLevel")]
    private void Debug_CameraTargetSelectLevel()
    {
        if (mainCamera == null)
            mainCamera = Camera.main;

        if (mainCameraT == null)
            mainCameraT = Camera.main.transform;

        SetCameraTarget(selectLevelCameraTarget);
        SetMenuToShow("SelectLevel");

        islandLevelList = new List<GameObject>();
        for (int i = 0; i < islandLevelParent.childCount; i++)
        {
            islandLevelList.Add(islandLevelParent.GetChild(i).gameObject);
        }

        for (int i = 0; i < islandLevelList.Count; i++)
        {
            islandLevelList[i].SetActive(true);

            islandLevelList[i].transform.position = new Vector3((i - 2) * distanceBetweenIslandLevels,
                0f,
                islandLevelList[i].transform.position.z);
        }

        for (int i = 0; i < pinLevelList.Count; i++)
        {
            float height = heightPinsIsland - (3 * Mathf.Abs(i - 2));

            pinLevelList[i].transform.position = mainCamera.WorldToScreenPoint(islandLevelList[i].transform.position + (Vector3.up * height));
            pinLevelList[i].transform.localScale = Vector3.one * (i == 2 ? 1f : 0.9f);
        }
    }
    #endregion
}

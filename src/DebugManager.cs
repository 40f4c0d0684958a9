/*
 * Adds runtime debug tools. Awake registers the static Instance, builds a half-transparent 1x1
 * background, and makes a label style sized to the screen height. Update handles the restart,
 * overlay, fullscreen and gizmo hotkeys only while DEBUG_KEY_ACTIVE is set. OnGUI draws the
 * overlay: product and version, data path, smoothed FPS, entity count, and the pathfinding
 * progress string written by UpdateAstarPath. The screenshot key is checked in LateUpdate without
 * that gate. It renders the main camera into a RenderTexture and saves a PNG to
 * persistentDataPath.
 */
using System.IO;
using UnityEngine;

public class DebugManager : MonoBehaviour
{
    //Class that manage debug mode in engine and change vars at runtime
    public static DebugManager Instance;
    public bool DEBUG_KEY_ACTIVE;

    [HideInInspector]
    public bool DEBUG_DISPLAY;
    [HideInInspector]
    public bool DEBUG_GIZMOS_DISPLAY;

    //Debug Key
    public KeyCode RestartSceneKey;
    public KeyCode ToggleDebugDisplayKey, ToggleDebugGizmosDisplayKey, ToggleFullScreenKey;
    public KeyCode takeScreenshotKey;

    Camera mainCamera;

    /// <summary>
    /// Cached screen size, used to notice resolution changes and rebuild the style.
    /// </summary>
    Vector2 resolution;
    Texture2D debugBackground;
    GUIStyle debugDisplayStyle;
    string textProduct, textApplicationPath, textFPS, textEntities, textPathfindingProgress;
    float deltaTime;
    float msec;
    float fps;
    float entities;
    [HideInInspector]
    public string pathfindingProgress;
    [HideInInspector]
    public UnityEngine.Events.UnityEvent OnToggleDebugGizmosDisplay;

    void Awake()
    {
        Instance = this;
        mainCamera = Camera.main;

        resolution = new Vector2(Screen.width,
            Screen.height);

        debugBackground = new Texture2D(1, 1);
        // Black at half alpha, so the labels stay readable over the scene.
        debugBackground.SetPixel(0, 0, new Color(0, 0, 0, .5f));
        debugBackground.Apply();

        ApplyGUIStyle();

        textProduct = string.Format("{0} {1} inDev", Application.productName, Application.version);

        textApplicationPath = string.Format("DataPath: {0}", Application.persistentDataPath);
    }

    void Update()
    {
        if (!DEBUG_KEY_ACTIVE)
            return;

        // Restart Current Scene
        if (Input.GetKeyDown(RestartSceneKey))
        {
            Utils.ReloadCurrentScene(true);
        }

        // Enable Debug Displays
        if (Input.GetKeyDown(ToggleDebugDisplayKey))
        {
            DEBUG_DISPLAY = !DEBUG_DISPLAY;
        }

        // Toggle FullScreen
        if (Input.GetKeyDown(ToggleFullScreenKey))
        {
            Screen.fullScreen = !Screen.fullScreen;
        }

        // Enable Debug Gismos
        if (Input.GetKeyDown(ToggleDebugGizmosDisplayKey))
        {
            DEBUG_GIZMOS_DISPLAY = !DEBUG_GIZMOS_DISPLAY;
            OnToggleDebugGizmosDisplay?.Invoke();
        }
    }

    void OnGUI()
    {
        // DEBUG DISPLAY
        if (DEBUG_DISPLAY)
        {
            //Recalculat GUI style based on resolution if change
            if (resolution.x != Screen.width || resolution.y != Screen.height)
            {
                resolution = new Vector2(Screen.width,
                    Screen.height);

                ApplyGUIStyle();
            }

            // Moving average with weight 0.1. With deltaTime 0.020 and a 0.030 s frame, the new
            // value is 0.020 + 0.001 = 0.021.
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;

            msec = deltaTime * 1000f;
            // deltaTime starts at 0, so the first figure is high. A 0.016 s first frame gives
            // 0.0016, which shows 625 fps before it settles.
            fps = 1.0f / deltaTime;

            entities = EntityManager.Instance.allEntities.Count;

            // The format "0." shows fps with no decimals; msec keeps one.
            textFPS = string.Format("{0:0.} fps ({1:0.0} msec)", fps, msec);
            textEntities = string.Format("Entities: {0}", entities);
            textPathfindingProgress = string.Format("Pathfinding: {0}", pathfindingProgress);


            GUILayout.Label(textProduct, debugDisplayStyle);
            GUILayout.Label(textApplicationPath, debugDisplayStyle);
            // An empty label adds a blank spacer row between the two groups.
            GUILayout.Label("", debugDisplayStyle);

            GUILayout.Label(textFPS, debugDisplayStyle);
            GUILayout.Label(textEntities, debugDisplayStyle);
            GUILayout.Label(textPathfindingProgress, debugDisplayStyle);


        }
    }

    void LateUpdate()
    {
        if (Input.GetKeyDown(takeScreenshotKey))
        {
            TakeScreenshot(Screen.width, Screen.height);
        }
    }

    void ApplyGUIStyle()
    {
        debugDisplayStyle = new GUIStyle();
        debugDisplayStyle.normal.background = debugBackground;
        // Font size is 2.3% of the screen height, so 1080 pixels gives 24.84, cut to 24.
        debugDisplayStyle.fontSize = (int)(resolution.y * 2.3f / 100.0f);
        debugDisplayStyle.normal.textColor = Color.white;
        debugDisplayStyle.margin = new RectOffset(0, 0, 0, 0);
        debugDisplayStyle.padding = new RectOffset(3, 3, 1, 1);
        debugDisplayStyle.stretchWidth = false;
    }

    public void TakeScreenshot(int width, int height)
    {
        // 16-bit depth buffer, so the scene renders with depth testing.
        RenderTexture rt = new RenderTexture(width, height, 16);
        // The camera renders into rt instead of the screen for this one Render call.
        mainCamera.targetTexture = rt;
        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGBA32, false);
        mainCamera.Render();
        // ReadPixels copies from RenderTexture.active, so rt has to be active before the read.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        // Resets the target so the camera draws to the screen again.
        mainCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        // Create the final name of the file to save
        string fileName = string.Format("{0}.png", System.DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss_fff"));
        // Create the file into Application.persistentDataPath
        File.WriteAllBytes(Application.persistentDataPath + string.Format("/{0}", fileName), bytes);
        //Log a message
        Debug.Log(string.Format("Saved screenshot \"{0}\" to {1}", fileName, Application.persistentDataPath));
        mainCamera.targetTexture = null;
    }
}

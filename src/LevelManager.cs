/*
 * Keeps one persistent LevelManager holding current and last selected level numbers; a duplicate
 * destroys its GameObject.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public static LevelManager Instance;
    public int currentLevel;
    public int lastLevelSelected;
    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this);
    }
}

/*
 * A log line that is spawned from a pool. Each spawn resets its timer and fades it in; after
 * lifeDuration seconds it fades out once, leaves LogManager's list and despawns itself. Initialize
 * sets the text and the icon that matches the log type.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public enum LogType
{
    None,
    Friend,
    Enemy,
    Nemesis,
    Mariage,
    Fight
}
public class Log : MonoBehaviour
{
    [System.Serializable]
    public struct AssociatedIcons
    {
        public LogType type;
        public Sprite texture;
    }

    public AssociatedIcons[] icons;

    public float lifeDuration = 30;
    public Image image;
    public Text text;
    public CanvasGroup group;

    float timer;
    /// <summary>
    /// Stops the fade-out from being started again every frame after the timer expires.
    /// </summary>
    bool isOnDisable;

    /// <summary>
    /// Fades in from transparent each time the pool spawns the log, with its life restarted.
    /// </summary>
    void OnSpawned()
    {
        timer = 0;
        isOnDisable = false;
        group.alpha = 1;
        group.DOFade(0, .4f).From();
    }

    void Update()
    {
        timer += Time.deltaTime;

        if(timer >= lifeDuration && !isOnDisable)
        {
            isOnDisable = true;
            group.DOFade(0, .4f).OnComplete(() => RemoveMeFromList());

        }
    }

    public void Initialize(LogType type, string logContent)
    {
        text.text = logContent;
        image.sprite = GetSpriteFromType(type);
    }

    public void RemoveMeFromList()
    {
        LogManager.Instance.RemoveFromList(this);
        PoolManager.Instance.Despawn(transform);
    }


    Sprite GetSpriteFromType(LogType type)
    {
        foreach (AssociatedIcons icon in icons)
        {
            if (icon.type == type)
            {
                return icon.texture;
            }
        }

        // if nothing is found
        return icons[0].texture;

    }
}

/*
 * Colours a level pin by its completion flag and labels it with its one-based level number, once
 * in Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PinLevel : MonoBehaviour
{
    public int levelID;
    public bool wasCompleted;
    public Color completeColor, incompleteColor;
    public Transform parent;
    public Image pinImage;
    public TextMeshProUGUI levelTMP;

    private void Awake()
    {
        pinImage.color = wasCompleted ? completeColor : incompleteColor;
        levelTMP.text = (levelID + 1) + "";
    }
}

/*
 * Holds scene UI references in a static instance set in Awake, for RuleUI to read.
 */
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public GameObject canvasUI;
    public RuleListButton showListButton;
    public GameObject ruleUIStartPos;

    public static UIManager instance;

    void Awake()
    {
        instance = this;
    }
}

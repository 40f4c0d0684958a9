/*
 * Shows one rule in the list. Start sets its text, asks the list button to stay open while the
 * entry animates, and starts a coroutine. The coroutine places the entry at ruleUIStartPos under
 * the canvas, waits, moves it back under its parent, and tweens it to its slot. RemoveRule tells
 * RulesManager and destroys the row, and LockRule swaps the remove button for the lock icon.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class RuleUI : MonoBehaviour
{
    [HideInInspector] public Rule rule;

    public TextMeshProUGUI text;
    public GameObject buttonRemove;
    public GameObject lockIcon;

    public GameObject ruleGo;
    public float timeBeforeAnimation;
    public float animationDuration;

    [HideInInspector] public bool isRuleLocked;


    void Start()
    {
        text.text = rule.ruleName;
        UIManager.instance.showListButton.ShowNewRule( timeBeforeAnimation + animationDuration);

        StartCoroutine(MoveRuleToPosition());
    }

    IEnumerator MoveRuleToPosition()
    {
        Transform originParent = ruleGo.transform.parent;
        // Setting parent keeps the world position. The entry can therefore be placed at the start
        // marker here, and when it is moved back under its parent the tween starts from that
        // marker.
        ruleGo.transform.parent = UIManager.instance.canvasUI.transform;
        ruleGo.transform.position = UIManager.instance.ruleUIStartPos.transform.position;

        // Realtime wait, so the animation runs even when timeScale is zero.
        yield return new WaitForSecondsRealtime(timeBeforeAnimation);

        ruleGo.transform.parent = originParent;
        ruleGo.transform.DOLocalMove(Vector3.zero, animationDuration).SetEase(Ease.InOutQuart).SetUpdate(UpdateType.Late, true);
    }

    public void RemoveRule()
    {
        RulesManager.instance.RemoveRule(rule);
        Destroy(gameObject);
        SoundManager.instance.Click();
    }

    public void LockRule()
    {
        isRuleLocked = true;
        buttonRemove.SetActive(false);
        lockIcon.SetActive(true);
    }
}

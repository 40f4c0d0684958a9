/*
 * Slides a rule list panel between its starting local position and that position plus
 * disabledOffset, using an elastic tween, and mirrors the button icon. Start records the open
 * position and then toggles once, so the list starts hidden. ShowNewRule opens a hidden list for
 * the length of an entry animation and then closes it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RuleListButton : MonoBehaviour
{
    public float animDuration = .3f;
    public float aditionalTimeForNewRulesAnim = .3f;

    public Transform buttonIcon;

    public GameObject listObject;

    public Vector3 disabledOffset;
    Vector3 enabledPos;

    public float animAmplitude;
    public float animPeriod;

    bool state = true;

    void Start()
    {
        enabledPos = listObject.transform.localPosition;
        ToggleRuleList();
    }

    public void ToggleRuleList()
    {
        state = !state;

        var targetRotation = buttonIcon.localScale;
        // Negating the x scale mirrors the icon, so its arrow points the other way.
        targetRotation.x *= -1;
        buttonIcon.localScale = targetRotation;

        var targetPos = (state) ? enabledPos : enabledPos + disabledOffset;
        listObject.transform.DOLocalMove(targetPos, animDuration).SetEase(Ease.InOutElastic, animAmplitude, animPeriod).SetUpdate(UpdateType.Late, true);
    }

    public void ShowNewRule(float animTime)
    {
        StartCoroutine(NewRuleRoutine(animTime));
    }

    IEnumerator NewRuleRoutine(float animTime)
    {
        if (!state)
        {
            ToggleRuleList();
            yield return new WaitForSecondsRealtime(animTime + aditionalTimeForNewRulesAnim);
            // Closes only if the list is still open, so a manual close during the wait is not
            // reversed.
            if (state)
                ToggleRuleList();
        }
    }
}

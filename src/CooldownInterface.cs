/*
 * Places a cooldown bar over a world target each frame, scaled by camera zoom, and fills it from a
 * timer run by a coroutine. OnSpawned resets the timer and starts a fresh coroutine, and
 * OnDespawned stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CooldownInterface : MonoBehaviour
{
    public Transform        parent;
    public Slider           cooldownSlider;
    public AnimationCurve   scaleOnZoomCurve;

    [Space(20)]
    public bool         autoCooldown;
    public Transform    target;
    public bool         ended;
    public float        cooldown;
    public float        cooldownGoal;

    private IEnumerator cooldownCoco;
    private Camera      mainCamera;

    private void Start()
    {
        mainCamera = Camera.main;
    }

    private void OnSpawned()
    {
        ended      = false;
        cooldown   = 0;
        // Only one coroutine should advance cooldown, so any earlier run is stopped before a new
        // one starts.
        if(cooldownCoco != null)
            StopCoroutine(cooldownCoco);
        cooldownCoco = Cooldown();
        StartCoroutine(cooldownCoco);
    }
    private void OnDespawned()
    {
        ended      = false;
        cooldown   = 0;
        if(cooldownCoco != null)
            StopCoroutine(cooldownCoco);
    }

    private void LateUpdate()
    {
        parent.position   = mainCamera.WorldToScreenPoint(target.position);
        // The scale grows as the zoom ratio falls; a curve value of 0.5 gives a scale of 1.5.
        parent.localScale = Vector3.one * (1 + scaleOnZoomCurve.Evaluate(1 - CameraController.Instance.zoomRatioDistance));
        cooldownSlider.value = cooldown / cooldownGoal;
    }

    private IEnumerator Cooldown()
    {
        // Waiting one frame lets autoCooldown be set after spawning before it is read.
        yield return null;
        if (!autoCooldown)
            yield break;
        while (cooldown < cooldownGoal)
        {
            cooldown += Time.deltaTime;
            yield return null;
        }
        ended = true;
    }  
}

/*
 * Shows a pooled damage number that follows the camera's bending each frame, rises by half a unit,
 * fades out and despawns itself.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DamageTextTMP : MonoBehaviour
{
    public Transform    parent;
    public TextMeshPro  tmp;

    [HideInInspector] public float _damageValue;
    [HideInInspector] public float y;

    public float damageValue
    {
        get { return _damageValue; }
        set
        {
            // Setting a value also restores full alpha, so a reused instance that faded out is
            // visible again.
            _damageValue = value;
            UpdateTextValue();
        }
    }

    private void UpdateTextValue()
    {
        tmp.text = damageValue.ToString();
        tmp.color = new Color(tmp.color.r,tmp.color.g,tmp.color.b,1);
    }

    private void OnSpawned()
    {
        CameraController.Instance.BendingPosition(transform,true,y);
        transform.parent.localPosition = Vector3.up * 0.5f;
        transform.parent.DOMoveY(0.5f, 0.5f, false).SetRelative();
        // The fade starts after the rise finishes, then lasts 0.2 seconds, and despawning comes
        // from its completion callback.
        tmp.DOFade(0, 0.2f).SetDelay(0.5f).OnComplete(()=>PoolManager.Instance.Despawn(transform));
    }

    private void OnDespawned()
    {
        // Killing both tweens stops a pending fade callback from despawning this instance after it
        // has already been despawned.
        transform.parent.DOKill();
        tmp.DOKill();
    }

    private void Update()
    {
        CameraController.Instance.BendingPosition(transform,true,y);
    }
}

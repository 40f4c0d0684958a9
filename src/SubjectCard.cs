/*
 * Keeps a subject card's label in step with the entity its filter picks by Name. When that entity
 * is missing or dead, the card looks for a new one, names itself after it and listens for its
 * disabling. Otherwise it reverts to its base name and tries again two seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "NewSubject", menuName = "VelreMex/Cards/Subject Cards")]
public class SubjectCard : Card
{
    public EntityFilter filter;
    public int          targetAmount    = -1;
    public bool         canBeComplement;

    private string      baseName        = "";

    public override void UpdateTarget()
    {
        if (baseName == "") baseName = cardName;
        
        // && binds before ||, so this returns when the current target is alive or when the filter
        // does not choose by Name.
        if(filter.targetEntity != null && !filter.targetEntity.isDead || !filter.targetChoice.HasFlag(EntityFilter.TargetChoice.Name))
            return;
        
        filter.GetEntities();
        
        if (filter.targetEntity != null)
        {
            cardName = filter.targetEntity.stat.myName + "\nthe " + filter.targetEntity.stat.subType;
            filter.targetEntity.onDisableActions += OnTargetDisabled;
        }
        else
        {
            // The retry runs on GameManager because a ScriptableObject cannot start coroutines
            // itself.
            GameManager.Instance.StartCoroutine(ReUpdate());
            cardName = baseName;
        }
        
        Debug.Log("name update end " + cardName);
        
        nameUpdate?.Invoke();
    }

    IEnumerator ReUpdate()
    {
        yield return new WaitForSeconds(2);
        UpdateTarget();
    }

    private void OnTargetDisabled()
    {
        UpdateTarget();
    }
}

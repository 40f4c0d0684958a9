/*
 * Owns the live copies of rules: it adds and activates them, runs capped rules again at a fixed
 * interval and removes rules by resetting their entities. Rules listed as unmanaged are added
 * after a two-second delay. Each added rule also gets a UI element under rulesParentUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// This class summons the new rules requested by the player and remove the old ones
/// </summary>
public class RulesManager : MonoBehaviour
{
    public List<Rule>       currentRules    = new List<Rule>();
    public List<Rule>       updatableRules  = new List<Rule>();
    public List<Rule>       unmanagedRules  = new List<Rule>();

    public float            updateTime      = 5;
    
    [NonSerialized] private float timer;

    public static RulesManager instance;

    public RuleUI ruleUiPrefab;
    public Transform rulesParentUI;

    private void Awake()
    {
        // Only one manager is kept; a new one destroys the previous component and takes over
        // instance.
        if (instance != null)
            Destroy(instance);
        instance = this;

        currentRules    = new List<Rule>();
        updatableRules  = new List<Rule>();
        unmanagedRules  = new List<Rule>();
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(2f);
        if (unmanagedRules.Count > 0)
        {
            // Each rule is removed once added, so the unmanaged list ends up empty.
            for (var i = unmanagedRules.Count-1; i >= 0; i--)
            {
                var rule = unmanagedRules[i];
                AddRule(rule);
                unmanagedRules.RemoveAt(i);
            }
        }
    }

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer >= updateTime)
        {
            // Subtracting keeps the overshoot, so with updateTime 5, a timer of 5.02 leaves 0.02
            // for the next period.
            timer -= updateTime;
            UpdateRules();
        }
    }

    private void OnDestroy()
    {
        foreach (var rule in currentRules)
        {
            Destroy(rule);
        }
    }

    #region API Methods

    public void ApplyRulesToEntity(params Entity[] entities)
    {
        foreach (var entity in entities)
        {
            foreach (var rule in currentRules)
            {
                rule.ActivateRule(false, entity);
            }
        }
    }
    
    public void AddRule(Rule newRule)
    {
        // Working on a copy leaves the source asset untouched. Only capped rules are run again
        // periodically, so they can refill missing targets.
        var instantiatedRule = Instantiate(newRule);
        instantiatedRule.ActivateRule(true);
        
        currentRules.Add(instantiatedRule);
        
        if (instantiatedRule.subjectTargetAmount > 0)
            updatableRules.Add(instantiatedRule);

        var newRuleUI = Instantiate(ruleUiPrefab, rulesParentUI);
        newRuleUI.rule = instantiatedRule;
    }

    public Rule[] GetCurrentRules()
    {
        return currentRules.ToArray();
    }

    #endregion

    #region Updates

    private void UpdateRules()
    {
        foreach (var rule in updatableRules)
        {
            rule.ActivateRule(false);           
        }
    }

    #endregion
    
    #region Privates Methods

    public void CreateRule(SubjectCard subjectCard, VerbCard verbCard, SubjectCard complementCard = null)
    {
        var newRule = ScriptableObject.CreateInstance<Rule>();

        newRule.InitRule(subjectCard,verbCard,complementCard);

        AddRule(newRule);
    }
    public void RemoveRule(Rule rule)
    {
        if(currentRules.Contains(rule))
            currentRules.Remove(rule);

        if (updatableRules.Contains(rule))
            updatableRules.Remove(rule);
        if (unmanagedRules.Contains(rule))
            unmanagedRules.Remove(rule);
        
        // The rule is dropped from every list first, so reapplying current rules does not bring
        // its effects back.
        rule.DeactivateRule();
        ApplyRulesToEntity(rule.targetedEntities.ToArray());
    }

    public void LockCurrentRules()
    {
        rulesParentUI.BroadcastMessage("LockRule", SendMessageOptions.DontRequireReceiver);
    }

    #endregion
}

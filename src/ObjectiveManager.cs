/*
 * Walks an ObjectiveSequence one objective at a time, tracking live entities of the objective's
 * target type. Start freezes time, waits for UpdateAstarPath to finish, then opens the first
 * objective. After that, every RegisterEntity or UnregisterEntity call rechecks the tracked count
 * against the objective's bounds. NextObjective rebuilds the tracked list, locks rules, empties
 * the hand and deals the objective's deck. It then shows a three-second announcement at time scale
 * 0 and restores the saved scale when the announcement fades out.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using TMPro;
using DG.Tweening;

public class ObjectiveManager : MonoBehaviour
{
    public static ObjectiveManager Instance;
    public ObjectiveSequence objectiveSequence;
    public TextMeshProUGUI UIObjectiveText, UIObjectiveStep;
    public CanvasGroup UIObjectiveGroup;

    [Header("Next Objective")]
    public CanvasGroup nextObjectiveGroup;
    public TextMeshProUGUI nextObjectiveNameTMP;
    public TextMeshProUGUI nextObjectiveCountTMP;

    public bool objectiveActive = true;
    [HideInInspector]
    public List<Entity> trackedEntities = new List<Entity>();
    /// <summary>
    /// -1 until the first objective opens; reaching objectives.Length ends the sequence.
    /// </summary>
    public int currentStep = -1;
    public bool isOnNextObjectiveDisplay;
    /// <summary>
    /// Time scale restored when an announcement ends.
    /// </summary>
    private float lastScaleTime;

    public Objective[] objectives { get { return objectiveSequence.objectives; } }
    /// <summary>
    /// Step -1 reads the first objective, so this can be used before NextObjective runs.
    /// </summary>
    public Objective currentObjective { get { return objectiveSequence.objectives[currentStep == -1 ? 0 : currentStep]; } }
    public void Awake()
    {
        Instance = this;
    }

    IEnumerator Start()
    {
        nextObjectiveGroup.gameObject.SetActive(true);
        nextObjectiveGroup.alpha = 0;
        UIObjectiveGroup.alpha = 0;

        lastScaleTime = Time.timeScale;
        Time.timeScale = 0;

        while (UpdateAstarPath.Instance == null || !UpdateAstarPath.Instance.isDone)
            yield return null;
        NextObjective(false);
    }

    public void RegisterEntity(Entity entity)
    {
        if (objectiveActive == false)
            return;

        // Only the target subtype is tracked, yet every call rechecks progression.
        if (currentObjective.targetEntity == entity.stat.subType)
            trackedEntities.AddDistinct(entity);

        UpdateObjectiveProgression();
    }

    public void UnregisterEntity(Entity entity)
    {
        if (objectiveActive == false)
            return;

        if (trackedEntities.Contains(entity))
            trackedEntities.Remove(entity);

        UpdateObjectiveProgression();
    }

    public void UpdateObjectiveProgression()
    {
        // Each bound counts only if its flag is set. Example: a maximum of 3 waits with 4 tracked
        // and advances with 3. With neither flag set, the objective advances on the first check.
        if ((currentObjective.useMaximalAmount && currentObjective.maximalAmountAlive >= trackedEntities.Count)
            || !currentObjective.useMaximalAmount)
        {
            if ((currentObjective.useMinimalAmount && currentObjective.minimalAmountAlive <= trackedEntities.Count)
                || !currentObjective.useMinimalAmount)
            {
                NextObjective(true);
                SoundManager.instance.MusicProgress();
            }
        }

        UpdateObjectiveUI();
    }

    public void UpdateObjectiveUI()
    {
        if (!objectiveActive)
            return;

        // The description is a format string: {0} is the tracked count, {1} the maximum and {2}
        // the minimum.
        string text = string.Format(currentObjective.objectiveDescription, trackedEntities.Count.ToString(), currentObjective.maximalAmountAlive.ToString(), currentObjective.minimalAmountAlive.ToString());
        UIObjectiveText.text = text;
        UIObjectiveStep.text = (currentStep + 1).ToString() + "/" + objectives.Length.ToString();
    }

    public void NextObjective(bool getUnscaleTime)
    {
        currentStep++;

        // Example: with 3 objectives, step 3 is past the last, so the sequence ends.
        if (currentStep + 1 > objectives.Length)
        {
            objectiveActive = false;
            UIObjectiveText.text = "Done";
            return;
        }

        EntityFilter entityFilter = new EntityFilter();
        entityFilter.typeFilter = entityFilter.typeFilter.Add(currentObjective.targetEntity);
        ExtensionMethods.AddFlag(ref entityFilter.targetChoice, EntityFilter.TargetChoice.Type);

        // Tracking restarts from the entities that match the new target type, found through the
        // filter.
        trackedEntities = new List<Entity>(entityFilter.GetEntities());

        RulesManager.instance.LockCurrentRules();
        DeckManager.instance.EmptyHand();

        if (currentObjective.deckToAddOnObjective != null)
        {
            // Each deck entry's key is picked as many times as its value.
            foreach (var c in currentObjective.deckToAddOnObjective.cardsInDeck)
                for (int i = 0; i < c.Value; i++)
                    DeckManager.instance.PickCard(c.Key);
        }

        ShowNextObjective(getUnscaleTime);
    }

    private void ShowNextObjective(bool getUnscaleTime)
    {
        // Pausing game time during objective display
        if (getUnscaleTime && !isOnNextObjectiveDisplay && currentStep > 0)
        {
            // Only saves the scale when called at runtime; on the first objective Start already
            // saved it before forcing 0, and during an announcement the scale is already 0, so
            // saving then would store 0.
            lastScaleTime = Time.timeScale;
        }
        Time.timeScale = 0;

        isOnNextObjectiveDisplay = true;

        nextObjectiveGroup.gameObject.SetActive(true);

        // The true argument makes these tweens run on unscaled time, which they need while time
        // scale is 0.
        UIObjectiveGroup.DOFade(0, 0.5f).SetUpdate(UpdateType.Late, true);

        nextObjectiveGroup.DOFade(1, 0.5f).SetUpdate(UpdateType.Late, true);
        // Only the text before the first '!' is announced.
        nextObjectiveNameTMP.text = string.Format(currentObjective.objectiveDescription.Split('!')[0], trackedEntities.Count.ToString(), currentObjective.maximalAmountAlive.ToString(), currentObjective.minimalAmountAlive.ToString());
        nextObjectiveCountTMP.text = (currentStep + 1).ToString() + "/" + objectives.Length.ToString();

        UIObjectiveGroup.DOFade(1, 0.5f).SetDelay(3f).SetUpdate(UpdateType.Late, true);
        nextObjectiveGroup.DOFade(0, 0.5f).SetDelay(3f).SetUpdate(UpdateType.Late, true).OnComplete(() =>
        {
            // After the 3-second hold and the fade, time resumes at the saved scale.
            Time.timeScale = lastScaleTime;
            isOnNextObjectiveDisplay = false;
            nextObjectiveGroup.gameObject.SetActive(false);
        });
    }
}

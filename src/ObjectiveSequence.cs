/*
 * Asset holding the ordered objectives ObjectiveManager walks; each sets a target entity type,
 * optional alive-count bounds and a deck dealt on start.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewObjectiveSequence", menuName = "VelreMex/Objective Sequence")]
public class ObjectiveSequence : ScriptableObject
{
    public Objective[] objectives;
}

[System.Serializable]
public class Objective
{
    public string objectiveDescription;
    public eEntityType targetEntity;
    public bool useMinimalAmount;
    public bool useMaximalAmount;
    public int minimalAmountAlive = -1;
    public int maximalAmountAlive = -1;
    public Deck deckToAddOnObjective;
}

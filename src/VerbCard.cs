/*
 * Defines the verbs a rule can use, with the filters and the requirement for a subject or
 * complement that go with each verb.
 */
using System;

using UnityEngine;

// Object represent the verb card containing class verb

[CreateAssetMenu(fileName = "NewVerb", menuName = "VelreMex/Cards/Verb Cards")]
public class VerbCard : Card
{
    public enum VerbList 
    { 
        Be, 
        Have,
        Eat,
        Love,
        Hate,
        Hunt,
        Target,
        CanWalk,
        CanTalk,
        IsFrightening,
        Fear,
        Lay,
    }

    public Verb verb;
}

/// <summary>
/// Serializable, so a verb card's settings can be edited in the Inspector and copied into a Rule by
/// InitRule.
/// </summary>
[Serializable]
public class Verb
{
    public VerbCard.VerbList verb;
    public EntityFilter      subjectConstraint;
    public EntityFilter      complementConstraint;
    public bool              requiresSubject = true;
    public bool              requiresComplement = true;
}

/*
 * Tracks one relationship with another entity as a score kept between 0 and 100, with a status
 * derived from it. AddNewEntry starts the score at 50, and CheckStatus clamps the score and picks
 * the first status whose GameManager threshold it reaches, from friend down to nemesis.
 */
using System;
using UnityEngine;
using static GameManager;

/*
    Define a relationship with another entity. Actually use only for human entities.
*/

[Serializable]
public class EntityRelation
{
    public Entity entity;
    public float score;
    public eRelationStatus status;

    public float Score
    {
        get { return score; }
        set {
            score = value;
        }
    }

    public void AddNewEntry(Entity entity)
    {
        this.entity = entity;
        Score = 50;

        CheckStatus();
    }
    public void CheckStatus()
    {
        Score = Mathf.Clamp(Score, 0, 100);
        // The thresholds are checked in descending order, and a score below all of them leaves the
        // previous status unchanged.
        if (Score >= GameManager.Instance.globalParameter.SocialScoreToFriend)
        {
            status = eRelationStatus.friend;
        }
        else if (Score >= GameManager.Instance.globalParameter.SocialScoreToNeutral)
        {
            status = eRelationStatus.neutral;
        }
        else if (Score >= GameManager.Instance.globalParameter.SocialScoreToEnemy)
        {
            status = eRelationStatus.enemy;
        }
        else if (Score >= GameManager.Instance.globalParameter.SocialScoreToAntagonist)
        {
            status = eRelationStatus.antagonist;
        }
        else if (Score >= GameManager.Instance.globalParameter.SocialScoreToNemesis)
        {
            status = eRelationStatus.nemesis;
        }
    }
}

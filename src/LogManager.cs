/*
 * Spawns log entries from the pool and stacks them below this transform. The message is a random
 * template for the log type, filled with the two entities' names. Entries sit a tenth of the
 * screen height apart, and when one is removed the rest tween up to close the gap.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LogManager : MonoBehaviour
{
    public static LogManager Instance;

    public bool isEnabled;
    public Image backgroundImage;

    [HideInInspector] public List<Log> logList;
    public string[] friendLogMessage;
    public string[] enemyLogMessage;
    public string[] nemesisLogMessage;
    public string[] mariageLogMessage;
    public string[] fightLogMessage;
    float spaceBetweenLog;

    void Start()
    {
        // A second manager destroys only its own component and keeps the first Instance.
        if (Instance == null) { Instance = this; }
        else if (Instance != this) { Destroy(this); }

        logList = new List<Log>();
        backgroundImage.enabled = isEnabled;
    }

    public void PrintLog(LogType type, Entity entityOne, Entity entityTwo)
    {
        // Nothing is logged while disabled or when the first entity cannot talk.
        if (!isEnabled || !entityOne.stat.canTalk) return;
        var logMessage = ProcessString(type, entityOne, entityTwo);

        var newLog = PoolManager.Instance.SpawnLog(transform);
        logList.Add(newLog);
        newLog.transform.SetAsFirstSibling();

        newLog.Initialize(type, logMessage);
        spaceBetweenLog = Screen.height / 10f;
        // The newest entry is placed lowest. With a screen height of 1000 the spacing is 100, so
        // the third entry moves 2 * 100 + 50 = 250 down.
        newLog.transform.position -= Vector3.up * (logList.Count - 1) * spaceBetweenLog + Vector3.up * spaceBetweenLog / 2;
    }

    string ProcessString(LogType type, Entity entityOne, Entity entityTwo)
    {
        // LogType.None matches no case and leaves the template empty, so the message comes out
        // empty.
        string m = string.Empty;

        switch (type)
        {
            case LogType.Friend:
                // The upper bound is exclusive for ints, so each array used here needs at least
                // one template.
                m = friendLogMessage[Random.Range(0, friendLogMessage.Length)];
                break;
            case LogType.Enemy:
                m = enemyLogMessage[Random.Range(0, enemyLogMessage.Length)];
                break;
            case LogType.Nemesis:
                m = nemesisLogMessage[Random.Range(0, nemesisLogMessage.Length)];
                break;
            case LogType.Mariage:
                m = mariageLogMessage[Random.Range(0, mariageLogMessage.Length)];
                break;
            case LogType.Fight:
                m = fightLogMessage[Random.Range(0, fightLogMessage.Length)];
                break;
        }

        var entityOneName = entityOne.stat.myName;
        // An entity with an empty name shows its subtype instead, in italic rich-text tags.
        if (entityOneName == string.Empty)
        {
            var entityType = Utils.AddSpacesToSentence(Utils.FirstCharToUpper(entityOne.stat.subType.ToString()));
            entityOneName = string.Format("<i>{0}</i>", entityType);
        }
        var entityTwoName = entityTwo.stat.myName;
        if (entityTwoName == string.Empty)
        {
            var entityType = Utils.AddSpacesToSentence(Utils.FirstCharToUpper(entityTwo.stat.subType.ToString()));
            entityTwoName = string.Format("<i>{0}</i>", entityType);
        }
        // Templates use {0} for the first entity and {1} for the second.
        return string.Format(m, entityOneName, entityTwoName);
    }

    public void RemoveFromList(Log log)
    {
        // Removes every copy of the log, then restacks the rest.
        logList.RemoveAll(x => x == log);
        ReordererLogList();
    }

    void ReordererLogList()
    {
        spaceBetweenLog = Screen.height / 10f;
        for (int i = 0; i < logList.Count; i++)
        {
            logList[i].transform.DOKill();
            // Index 0 settles half a spacing below the manager, and each later entry one spacing
            // lower.
            logList[i].transform.DOMoveY(transform.position.y - i * spaceBetweenLog - spaceBetweenLog / 2, .2f);
        }
    }
}

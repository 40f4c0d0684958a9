/*
 * Runs the pathfinding graph scan as a coroutine over AstarPath's async scan. It records the
 * progress value, passes the progress text to DebugManager, then waits 0.5 s of real time, sets
 * isDone and calls the callback. Start runs a scan that enables all entities when it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class UpdateAstarPath : MonoBehaviour
{
    public static UpdateAstarPath Instance;

    public bool isDone;
    public float progress;

    IEnumerator ScanGraphsEnum;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        ApplyNewScan(() => { EntityManager.Instance.EnableAllEntities(); });
    }

    [ContextMenu("Scan")]
    public void ApplyNewScan(Action action = null)
    {
        // A request made during a scan is ignored, and its callback never runs.
        if (AstarPath.active.isScanning)
        {
            return;
        }
        isDone = false;
        ScanGraphsEnum = ScanGraphs(action);
        StartCoroutine(ScanGraphsEnum);

    }

    public IEnumerator ScanGraphs(Action action = null)
    {
        foreach (Progress p in AstarPath.active.ScanAsync())
        {
            progress = p.progress;
            DebugManager.Instance.pathfindingProgress = p.ToString();
            yield return null;
        }
        yield return new WaitForSecondsRealtime(.5f);
        isDone = true;

        // Runs after isDone is set, so the callback already sees the scan as finished.
        if (action != null) action();
    }


}

/*
 * Holds the village's house entities and stockages behind a static Instance set in Awake, and
 * picks the closest stockage whose isFree is true.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The village's houses and stockages; workers bring their goods to the nearest free stockage.
/// </summary>
public class Village : MonoBehaviour
{
    public static Village Instance;

    public List<Entity> houseList = new List<Entity>();
    public List<Stockage> stockages = new List<Stockage>();

    void Awake()
    {
        Instance = this;
    }

    public bool CheckAvailableStockage()
    {
        return stockages.Exists(x => x != null && x.isFree);
    }

    public Stockage GetFreeStockage(Vector3 position)
    {
        Stockage nearest = null;
        foreach (Stockage stockage in stockages)
        {
            // Null entries are skipped; on equal distances, the earlier stockage in the list is
            // kept.
            if (stockage != null && stockage.isFree && (nearest == null || Vector3.Distance(position, stockage.transform.position) < Vector3.Distance(position, nearest.transform.position)))
                nearest = stockage;
        }
        // Null when no stockage is free, the same case in which CheckAvailableStockage returns
        // false.
        return nearest;
    }
}

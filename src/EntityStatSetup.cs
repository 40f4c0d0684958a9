/*
 * Wraps one EntityStat as an asset creatable from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EntityStat", menuName = "VelreMex/EntityStat", order = 0)]

public class EntityStatSetup : ScriptableObject
{
    public EntityStat entityStat;
}

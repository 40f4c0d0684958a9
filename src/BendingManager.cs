using UnityEngine;

/// <summary>
/// Holds the world bending set by the camera; in planet mode both horizontal axes bend.
/// </summary>
public class BendingManager : MonoBehaviour
{
    public float bendingAmount;
    public bool enablePlanet;
}

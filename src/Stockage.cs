/*
 * Holds a free flag and the entity currently placed on it.
 */
using UnityEngine;

public class Stockage : MonoBehaviour
{
    public bool isFree;
    public Entity entityOnMe;
}

/*
 * Places the info display above the entity and applies the camera's bending routine to this
 * transform every frame.
 */
using UnityEngine;

public class SelectionEntity : MonoBehaviour
{
    public Entity myEntity;
    public BoxCollider boxCollider;
    public Transform infoDisplayParent;

    private void Awake()
    {
        // Uses twice the height from entity pivot to collider center: center at y 1.5 and pivot at
        // y 0.5 give local y 2.
        infoDisplayParent.localPosition = Vector3.up * (boxCollider.bounds.center.y - myEntity.transform.position.y ) * 2;
    }

    void Update()
    {
        CameraController.Instance.BendingPosition(transform, false, 0);
    }
}

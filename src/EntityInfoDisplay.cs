/*
 * Shows a floating info panel for one selected entity. A left click that hits a layer 10 collider
 * selects that entity through its SelectionEntity component, and a click that hits neither layer
 * 10 nor layer 5 clears the selection. Enable and Disable switch the selection and keep each
 * entity's isSelected flag in step. LateUpdate places the panel at the target's screen point and
 * refreshes its name, type, health and hunger every frame. Pressing T, or selecting the same
 * entity twice, locks the camera on the entity through CameraController.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/*
    Display info about current selected entity.
*/

public class EntityInfoDisplay : MonoBehaviour
{
    public static EntityInfoDisplay Instance;

    public Camera mainCamera;
    public Transform infoParent;
    [Header("Current Entity")]
    public Entity entityTarget;
    public Transform displayPositionTarget;
    [Header("Info Display")]
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI typeText;
    public TextMeshProUGUI heathText;
    public Slider healthSlider;
    public Slider hungrySlider;
    [Header("Camera")]
    public AnimationCurve scaleOnZoomCurve;
    public bool isLocked;
    public bool isDisplayed;

    Entity lastEntity;
    /// <summary>
    /// Display form of the target's subType, built once in Enable instead of every frame.
    /// </summary>
    string typeToName;

    void Awake()
    {
        Instance = this;
        // The panel stays hidden until an entity is selected.
        infoParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Enable entity info to display the target.
    /// </summary>
    /// <param name="entity"> The target's entity script. </param>
    /// <param name="target"> The target's position. Can be the gameObject's transform or a child transform. </param>
    public void Enable(Entity entity, Transform target, bool isTransmission = false)
    {
        // Clears the old selection's flag. A held camera lock is released unless isTransmission is
        // set, in which case the lock is left in place.
        if (lastEntity != null)
        {
            lastEntity.isSelected = false;

            if (isLocked && !isTransmission)
                SetCameraConstraintOnEntity(false);
        }

        // Selecting the entity that is already selected locks the camera on it; entityTarget still
        // points at that entity here, so the lock uses it.
        if (lastEntity == entity)
            CameraConstraintOnEntity();

        entity.isSelected = true;
        infoParent.gameObject.SetActive(true);
        entityTarget = entity;
        displayPositionTarget = target;
        typeToName = Utils.AddSpacesToSentence(Utils.FirstCharToUpper(entity.stat.subType.ToString()));
        lastEntity = entity;
        isDisplayed = true;
    }

    /// <summary>
    /// Disable entity info to hide the last target.
    /// </summary>
    public void Disable()
    {
        isDisplayed = false;

        if (isLocked)
            SetCameraConstraintOnEntity(false);

        if (lastEntity != null)
            lastEntity.isSelected = false;

        infoParent.gameObject.SetActive(false);
        entityTarget = null;
        displayPositionTarget = null;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

            // Only layer 10 colliders count as selectable, and the hit object must carry a
            // SelectionEntity, which supplies both the entity and the panel anchor.
            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, 1 << 10))
            {
                SelectionEntity selectedEntity = hit.transform.GetComponent<SelectionEntity>();

                Enable(selectedEntity.myEntity, selectedEntity.infoDisplayParent);
            }
            else
            {
                // A click over a layer 5 collider keeps the current selection; any other miss
                // deselects.
                if (!Physics.Raycast(ray, out _, Mathf.Infinity, 1 << 5))
                    Disable();
            }
        }
    }

    void LateUpdate()
    {
        // Deselects once the target is destroyed or can no longer be selected; isDisplayed stops
        // Disable from running again every frame after that.
        if (entityTarget != null && entityTarget.stat.canBeSelected)
        {
            if (Input.GetKeyDown(KeyCode.T))
            {
                CameraConstraintOnEntity();
            }

            // A negative dot product means the entity is behind the camera, where
            // WorldToScreenPoint still returns a point, so the panel is hidden instead.
            if (Vector3.Dot((entityTarget.transform.position - mainCamera.transform.position).normalized, mainCamera.transform.forward) < 0)
            {
                infoParent.gameObject.SetActive(false);
                return;
            }

            infoParent.gameObject.SetActive(true);
            infoParent.position = mainCamera.WorldToScreenPoint(displayPositionTarget.position);
            hungrySlider.gameObject.SetActive(entityTarget.stat.needToEat);

            if (entityTarget.stat.myName != string.Empty)
            {
                nameText.gameObject.SetActive(true);
                nameText.text = entityTarget.stat.myName;
                
            }
            else
            {
                nameText.gameObject.SetActive(false);
            }

            typeText.text = typeToName;
            heathText.text = $"{entityTarget.heathCurrent} / {entityTarget.stat.heathMax}";

            healthSlider.value = entityTarget.heathCurrent / entityTarget.stat.heathMax;

            // The hunger bar is inverted: it is full at a hungerScore of 0 and empty at 100.
            if (entityTarget.stat.needToEat)
                hungrySlider.value = 1 - entityTarget.hungerScore / 100;

            // Scale is 1 plus the curve's value at 1 - zoomRatioDistance, so the panel size
            // follows the camera zoom; a curve value of 0 keeps the scale at 1.
            infoParent.localScale = Vector3.one * (1 + scaleOnZoomCurve.Evaluate(1 - CameraController.Instance.zoomRatioDistance));
        }
        else
        {
            if (isDisplayed)
                Disable();
        }
    }

    public void CameraConstraintOnEntity()
    {
        SetCameraConstraintOnEntity(true);
    }

    public void SetCameraConstraintOnEntity(bool _isLoked)
    {
        isLocked = _isLoked;

        // Locking needs a current target; with no target, or when false is passed, the camera is
        // unlocked.
        if (isLocked && entityTarget != null)
            CameraController.Instance.LockPositionOn(entityTarget.transform);
        else
            CameraController.Instance.UnlockPosition();
    }
}

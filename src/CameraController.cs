/*
 * Drives a pan, rotate and zoom camera rig every frame. This component's transform is the pivot
 * that slides on the ground plane and turns, while the main camera's local position sets zoom
 * height and forward distance. Awake caches the camera and the pan button, then Init places the
 * camera at the starting zoom. Update turns scroll, drag and middle-button input into velocities
 * that decay with damping over unscaled time, keeps the pivot inside the world limits and the
 * pitch inside a range, and pushes a zoom-derived bending amount to bendingManager, which
 * BendingPosition also uses.
 */
using PathologicalGames;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several instances exist the last one to wake wins.
    /// </summary>
    public static CameraController Instance;
    public BendingManager bendingManager;
    
    public SmoothTransformConstraint transformConstraint;

    public enum eInputMouseToMove
    {
        rightClick,
        leftClick,
    }

    [Header("Move")]
    public eInputMouseToMove _inputMouseToMove = eInputMouseToMove.rightClick;
    /// <summary>
    /// keyToMove is derived from this value only in Awake, so setting it later does not change
    /// which button pans.
    /// </summary>
    public eInputMouseToMove inputMouseToMove
    {
        get { return _inputMouseToMove; }
        set { _inputMouseToMove = value; }
    }

    public float sensiblityMove;
    public float dampingMove;

    [Header("Rotation")]
    public float sensiblityRotation;
    public float dampingRotation;


    [Header("Zoom")]
    public float initialZoomRatio = 0.5f;
    /// <summary>
    /// Height is min plus max times the zoom ratio, so max is added on top of min: min 10, max 30
    /// and ratio 0.5 give 25.
    /// </summary>
    public float minHeightDistanceZoom;
    public float minForwardDistanceZoom;
    public float maxHeightDistanceZoom;
    public float maxForwardDistanceZoom;
    /// <summary>
    /// Maps the zoom ratio to the forward fraction, and also moves the lower pitch limit in Update.
    /// </summary>
    public AnimationCurve forwardZoomCurve;
    public float sensiblityZoom;
    public float dampingZoom;

    /// <summary>
    /// Bending is interpolated between these two by the smoothed zoom ratio.
    /// </summary>
    public float minBending;
    public float maxBending;
    

    private Camera Cam;
    private Transform camTransform;

    private KeyCode keyToMove;

    private Vector3 currentMousePositon;
    private Vector3 deltaMousePositon;
    private Vector3 lastMousePositon;
    private Vector3 movementDirection;

    public float limitMoveOnWorldX;
    public float limitMoveOnWorldZ;

    private float rotationX;
    private float rotationY;

    private float zoomRatio;
    [HideInInspector] public float zoomRatioDistance;

    [HideInInspector] public float bendingAmount;

    private bool isOnScene = false;
    
    
    /// <summary>
    /// Fetches Camera.main again whenever the cached camera is null or destroyed.
    /// </summary>
    private Camera cam
    {
        get
        {
            if (Cam == null)
            {
                Cam = Camera.main;
            }

            return Cam;
        }
        set
        {
            Cam = value;
        }
    }


    private void Awake()
    {
        Instance = this;

        cam = Camera.main;
        camTransform = cam.transform;

        switch (_inputMouseToMove)
        {
            case eInputMouseToMove.rightClick:
                keyToMove = KeyCode.Mouse1;
                break;

            case eInputMouseToMove.leftClick:
                keyToMove = KeyCode.Mouse0;
                break;
        }

        Init();
    }

    public void Init()
    {
        zoomRatio = initialZoomRatio;
        zoomRatioDistance = initialZoomRatio;

        // Snaps to the target zoom with no smoothing, e.g. ratio 0.5, height min 10 and max 30 put
        // y at 25.
        camTransform.localPosition = (Vector3.up * (minHeightDistanceZoom + maxHeightDistanceZoom * zoomRatio))
                                    + (Vector3.forward * (minForwardDistanceZoom + maxForwardDistanceZoom * forwardZoomCurve.Evaluate(zoomRatio)));
    }
    
    void Update()
    {
        // Scrolling up lowers the ratio, which brings the camera closer; the clamp below keeps it
        // in 0..1.
        zoomRatio -= Input.GetAxis("Mouse ScrollWheel") * sensiblityZoom;

        zoomRatio = Mathf.Clamp(zoomRatio, 0, 1);

        // Each axis moves a damped step toward its target; if unscaledDeltaTime times dampingZoom
        // reaches 1, Lerp lands on the target at once. Local x is reset to 0.
        camTransform.localPosition = (Vector3.up * (Mathf.Lerp(camTransform.localPosition.y, minHeightDistanceZoom + maxHeightDistanceZoom * zoomRatio, Time.unscaledDeltaTime * dampingZoom)))
                                          + (Vector3.forward * (Mathf.Lerp(camTransform.localPosition.z, minForwardDistanceZoom + maxForwardDistanceZoom * forwardZoomCurve.Evaluate(zoomRatio), Time.unscaledDeltaTime * dampingZoom)));

        // Smoothed ratio so the bending follows zoom at the same rate as the camera.
        zoomRatioDistance = Mathf.Lerp(zoomRatioDistance, zoomRatio, Time.unscaledDeltaTime * dampingZoom);
        if (!isOnScene) bendingAmount = Mathf.Lerp(minBending, maxBending, zoomRatioDistance);
        else bendingAmount = 0f;

        bendingManager.bendingAmount = bendingAmount;

        if (Input.GetKeyDown(keyToMove))
        {
            lastMousePositon = Input.mousePosition;
            // Starting a drag releases the camera's lock on an entity.
            EntityInfoDisplay.Instance.SetCameraConstraintOnEntity(false);
        }

        if (Input.GetKey(keyToMove))
        {
            currentMousePositon = Input.mousePosition;
            // lastMousePositon was reset on key down, so the first delta is not a jump from an old
            // position.
            deltaMousePositon = currentMousePositon - lastMousePositon;
            lastMousePositon = currentMousePositon;

            // Negated so the map follows the cursor, and scaled by 1 + zoomRatio: a delta of (10,
            // 0) with sensitivity 1 at ratio 1 gives (-20, 0, 0).
            movementDirection = new Vector3(-deltaMousePositon.x, 0, -deltaMousePositon.y) * sensiblityMove * (1 + zoomRatio);
        }
        
        // Movement is in local space and may pick up pitch, so the next line puts the pivot back
        // at height 0.
        transform.Translate(movementDirection * Time.unscaledDeltaTime, Space.Self);
        
        transform.position = new Vector3(transform.position.x, 0, transform.position.z);

        // The velocity keeps decaying after release, so the pan glides to a stop.
        movementDirection = Vector3.Lerp(movementDirection, Vector3.zero, Time.unscaledDeltaTime * dampingMove);

        // Keeps the pivot within -limit..limit on x and z.
        if (transform.position.x < -limitMoveOnWorldX)
        {
            transform.position = new Vector3(-limitMoveOnWorldX, transform.position.y, transform.position.z);
        }
        else if (transform.position.x > limitMoveOnWorldX)
        {
            transform.position = new Vector3(limitMoveOnWorldX, transform.position.y, transform.position.z);
        }
        if (transform.position.z < -limitMoveOnWorldZ)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, -limitMoveOnWorldZ);
        }
        else if (transform.position.z > limitMoveOnWorldZ)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, limitMoveOnWorldZ);
        }

        if (Input.GetMouseButtonDown(2))
        {
            lastMousePositon = Input.mousePosition;
        }

        if (Input.GetMouseButton(2))
        {
            currentMousePositon = Input.mousePosition;
            deltaMousePositon = currentMousePositon - lastMousePositon;
            lastMousePositon = currentMousePositon;

            // These values stay set after the button is released and decay below, so rotation
            // keeps gliding.
            rotationX = -deltaMousePositon.x * sensiblityRotation * Mathf.Deg2Rad;
            rotationY = deltaMousePositon.y * sensiblityRotation * Mathf.Deg2Rad;
        }
        
        #region Rotation

        // Yaw turns about world up and pitch about local right, so the horizon never rolls.
        transform.Rotate(Vector3.up, -rotationX, Space.World);
        transform.Rotate(Vector3.right, -rotationY, Space.Self);

        rotationX = Mathf.Lerp(rotationX, 0, Time.unscaledDeltaTime * dampingRotation);
        rotationY = Mathf.Lerp(rotationY, 0, Time.unscaledDeltaTime * dampingRotation);

        // Clamp rotation on X axis
        if(transform.eulerAngles.x <= Mathf.Lerp(325f, 340f, (1f-forwardZoomCurve.Evaluate(zoomRatio))) && transform.eulerAngles.x > 180)
        {
            // eulerAngles.x runs 0..360, so values above 180 mean tilting up. The limit lies
            // between 325 and 340: 325 with a curve value of 1, 340 with 0. Zeroing rotationY
            // stops the leftover glide from pushing against the limit.
            rotationY = 0;
            transform.eulerAngles = new Vector3(Mathf.Lerp(325f, 340f, (1f-forwardZoomCurve.Evaluate(zoomRatio))), transform.eulerAngles.y, transform.eulerAngles.z);
        } else if(transform.eulerAngles.x >= 40 && transform.eulerAngles.x < 180)
        {
            // Downward pitch stops at 40 degrees.
            rotationY = 0;
            transform.eulerAngles = new Vector3(40, transform.eulerAngles.y, transform.eulerAngles.z);
        }

        #endregion
    }

    /// <summary>
    /// The constraint follows the target until UnlockPosition clears it.
    /// </summary>
    public void LockPositionOn(Transform _target)
    {
        transformConstraint.target = _target;
    }

    public void UnlockPosition()
    {
        transformConstraint.target = null;
    }

    /// <summary>
    /// Resets local height to y, then adds minus bendingAmount times the squared z distance to the
    /// camera (x and z squared when the planet mode is on). For example, a z distance of 10 with
    /// bending 0.01 lowers t by 1.
    /// </summary>
    public void BendingPosition(Transform t, bool lookAtCamera = false, float y = 0)
    {
        if(lookAtCamera) t.rotation = cam.transform.rotation;
        t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
        Vector3 translationToCam = t.position - cam.transform.position;
        translationToCam = new Vector3( Mathf.Pow(translationToCam.x, 2f) * -bendingAmount, 0, Mathf.Pow(translationToCam.z, 2f) * -bendingAmount);
        float dzToAdd = translationToCam.z;

        if (bendingManager.enablePlanet)
        {
            dzToAdd = translationToCam.x + translationToCam.z;
        }
        t.position += Vector3.up * dzToAdd;
    }
}

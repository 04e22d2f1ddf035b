/*
 * Moves a camera rig's rigidbody from three kinds of input: right-mouse drag with inertia after
 * release, mouse-wheel zoom along the camera's forward axis, and trackpad pan and zoom values read
 * from the game manager's trackpad utilities. Update reads input, switches between mouse and
 * trackpad modes, turns the trackpad plugin on or off depending on whether the pointer is over the
 * active webview, and writes targetPosition. FixedUpdate then eases the rigidbody toward that
 * target, or applies drag and inertia directly. GetFloorClamp and GetMaxZDistance stop motion at
 * the floor and in front of windows. The collider is switched off on a facing contact and switched
 * back on when movement resumes.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraController : MonoBehaviour
{
    public InputState inputState = InputState.Trackpad;
    private Ray ray;
    private int headerMask = 0;
    /// <summary>
    /// Set to the Webview layer in Awake, so the hover raycast only hits webview colliders.
    /// </summary>
    private int webviewMask = 0;

    GameManager gameManager;
    public PlayerInputAction inputActions;
    public Camera mainCamera;
    public Rigidbody rb;
    private Collider playerCollider;

    /// <summary>
    /// FixedUpdate eases the rigidbody toward this point. Drag and inertia also write their clamped
    /// result here, so the easing step does not pull the rig back once they stop.
    /// </summary>
    public Vector3 targetPosition;
    private bool isDragging;
    /// <summary>
    /// World-space velocity applied after a drag is released. A new drag, a mouse or trackpad zoom,
    /// and any collision contact all reset it to zero.
    /// </summary>
    private Vector3 panInertia;
    public float panInertiaThreshold = 1.5f;
    /// <summary>
    /// Rate of the exponential decay. With 10 and a 0.02 s step, 1 - e^-0.2 ≈ 0.18, so each step
    /// covers about 18% of the remaining distance or velocity.
    /// </summary>
    public float scrollDecay = 10f;
    private Vector2 lastMousePos;
    /// <summary>
    /// Sum of drag movement and drag time since the press began; on release they give the average
    /// drag velocity.
    /// </summary>
    private Vector3 totalDragDelta;
    private float totalDragTime;

    /// <summary>
    /// Only the y component moves the rig, along the camera's forward axis.
    /// </summary>
    public Vector2 scrollVelocity;
    public ZoomState zoomState = ZoomState.ZoomIdle;

    /// <summary>
    /// Last trackpad zoom value applied. A different value triggers a new zoom step, a negative
    /// value turns the collider back on, and trackpad panning needs it to be zero.
    /// </summary>
    public float lastZoom = 0f;
    /// <summary>
    /// Selects the mouse-wheel branch of Update instead of the trackpad branch.
    /// </summary>
    public bool isMouseScroll = false;

    void OnEnable()
    {
        // Awake creates inputActions, and Unity runs Awake before OnEnable, so the instance exists
        // here.
        inputActions.Enable();
    }

    void OnDisable()
    {
        inputActions.Disable();
    }

    void Awake()
    {
        // Needs a scene object named GameManager that has a GameManager component; otherwise this
        // line throws.
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        inputActions = new PlayerInputAction();
        rb = GetComponent<Rigidbody>();
        playerCollider = GetComponent<BoxCollider>();

        // No gravity and locked rotation keep physics contacts from tipping the camera rig.
        // Continuous detection helps fast zoom steps register window colliders. Interpolation
        // smooths rendering between fixed steps.
        rb.useGravity = false;
        rb.freezeRotation = true;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        if (mainCamera == null)
            mainCamera = Camera.main;

        // Starting the target at the current position keeps FixedUpdate from moving the rig on the
        // first step.
        targetPosition = transform.position;

        webviewMask = LayerMask.GetMask("Webview");
        inputState = InputState.Trackpad;
    }

    /// <summary>
    /// The net result: a positive value gives ZoomIn, a negative value gives ZoomOut, and zero
    /// gives ZoomIdle.
    /// </summary>
    public void SetZoomState(float scrollValue)
    {
        zoomState = (scrollValue > 0f) ? ZoomState.ZoomIn : ZoomState.ZoomOut;

        // Zero first falls into ZoomOut on the line above, so this branch is what makes it idle.
        if (scrollValue == 0 && (zoomState != ZoomState.ZoomIdle))
        {
            zoomState = ZoomState.ZoomIdle;
        }
        else if (scrollValue > 0f && zoomState != ZoomState.ZoomIn)
        {
            zoomState = ZoomState.ZoomIn;
        }
        else if (scrollValue < 0f && zoomState != ZoomState.ZoomOut)
        {
            zoomState = ZoomState.ZoomOut;
        }
    }

    /// <summary>
    /// Unity does not wait on an async void Update. Code after each await runs when the awaited
    /// reset completes, and by then later frames' Update calls may already have started.
    /// </summary>
    async void Update()
    {
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            // The hover check is skipped while a mouse window drag is in progress.
            if (!gameManager.mouseWindowRules.isDragging)
            {
                // Check if we hover anything that is a webview
                if (Physics.Raycast(ray, out RaycastHit webviewHit, Mathf.Infinity, webviewMask) && !gameManager.trackpadWindowRules.isDoubleTap && !gameManager.mouseWindowRules.isDoubleClick && gameManager.activeWindow != null)
                {
                    // Check if there is any active window
                    if (gameManager.trackpadWindowRules.activeWindow != null || gameManager.mouseWindowRules.activeWindow != null)
                    {
                        // Check if the webview the mouse is hovering is actually the active window
                        WebviewController webviewController = webviewHit.collider.transform.parent.parent.GetComponent<WebviewController>();
                        // The collider's grandparent must carry a WebviewController. The webview
                        // is activated, and the trackpad plugin stopped so gestures reach the
                        // page, only when the hovered webview is the active window.
                        if (webviewController.windowEntity == gameManager.activeWindow)
                        {
                            gameManager.activeWindow.webviewController.SetWebviewActive(true);
                            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(false));
                        }
                    }
                    else
                    {
                        // Over a webview with no active window, the plugin keeps running so
                        // trackpad gestures still move the camera.
                        StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true));
                    }
                }
                else
                {
                    StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true));
                }
            }

            // The wheel value is read every frame because both the mouse and trackpad branches use
            // it.
            Vector2 scroll = inputActions.Player.MouseWheel.ReadValue<Vector2>();

            // A new trackpad zoom is applied only when the value differs from the last one applied
            // and no window is active in either input mode.
            if (lastZoom != gameManager.trackpadUtilities.zoom && gameManager.mouseWindowRules.activeWindow == null && gameManager.trackpadWindowRules.activeWindow == null)
            {
                gameManager.trackpadWindowRules.SetWorkspaceParent();
                await gameManager.mouseWindowRules.ResetMouseWindow();

                // Reset the panInertia
                panInertia = Vector3.zero;

                // Set the input state to trackpad
                if (inputState != InputState.Trackpad)
                {
                    inputState = InputState.Trackpad;
                }

                scrollVelocity = Vector2.zero;
                // Replaces any leftover velocity, for example zoom 0.02 gives y = 20.
                scrollVelocity += gameManager.trackpadUtilities.zoom * Vector2.up * 1000f;
                // X and Y sensitivity are fixed at 1 here; only the Z setting scales the zoom
                // offset.
                targetPosition -= gameManager.trackpadUtilities.GetTargetPosition(false, lastZoom, gameObject, 1f, 1f, GetSensitivityInvertZ());

                // Calculate max Z Distance
                targetPosition = new Vector3(targetPosition.x, targetPosition.y, GetMaxZDistance(rb.position, targetPosition));

                // Storing the value stops the same zoom reading from being applied on the next
                // frame.
                lastZoom = gameManager.trackpadUtilities.zoom;

                // Set zoom state
                SetZoomState(lastZoom);

                // Add zoom through walls
                if (lastZoom < 0f && !playerCollider.enabled)
                {
                    // A negative zoom restores the collider that OnCollisionStay switched off.
                    playerCollider.enabled = true;
                }
            }

            // Smooth current pan toward target with decay
            scrollVelocity = Vector2.Lerp(scrollVelocity, Vector2.zero, 1 - Mathf.Exp(-scrollDecay * Time.deltaTime));

            if (isMouseScroll)
            {
                // Wheel zoom is ignored while any window is active or a double click is in
                // progress.
                if (gameManager.mouseWindowRules.activeWindow == null && gameManager.trackpadWindowRules.activeWindow == null && !gameManager.mouseWindowRules.isDoubleClick)
                {
                    await gameManager.trackpadWindowRules.ResetTrackpadWindow();

                    if (inputState != InputState.Mouse)
                    {
                        inputState = InputState.Mouse;
                    }
                    // The target restarts from the current position each frame, so it sits only
                    // this frame's zoom step ahead of the rig.
                    targetPosition = transform.position;

                    // The 0.01 dead zone filters wheel noise. The sign is negated, so a positive
                    // wheel y is recorded as ZoomOut.
                    if (Mathf.Abs(scroll.y) > 0.01f)
                    {
                        // Accumulate scroll into velocity 
                        scrollVelocity += scroll;

                        // SetZoom state
                        SetZoomState(scroll.y * -1f);

                        // Add zoom through walls
                        if (scroll.y < 0f && !playerCollider.enabled)
                        {
                            playerCollider.enabled = true;
                        }
                    }

                    // A squared threshold of 0.001 is a speed of about 0.032.
                    if (scrollVelocity.sqrMagnitude > 0.001f)
                    {
                        panInertia = Vector3.zero;
                        // Example: y = 1, zoom speed 10, 0.016 s frame and Z factor 1 give 0.16
                        // units along the camera's forward axis.
                        Vector3 forwardZDistance = (mainCamera.transform.forward * scrollVelocity.y * gameManager.trackpadUtilities.trackpadZoomSpeed * Time.deltaTime) * GetSensitivityInvertZ();
                        targetPosition = targetPosition + forwardZDistance;

                        // Calculate max Z Distance
                        targetPosition = new Vector3(targetPosition.x, targetPosition.y, GetMaxZDistance(rb.position, targetPosition));

                        // The velocity also decays before this branch, so in mouse mode it decays
                        // twice per frame.
                        scrollVelocity = Vector2.Lerp(scrollVelocity, Vector2.zero, 1 - Mathf.Exp(-scrollDecay * Time.deltaTime));
                    }
                }
            }
            else
            {
                // Add zoom through walls
                if (!playerCollider.enabled)
                {
                    // Any downward wheel value or trackpad pan above 0.01 restores the collider.
                    if (scroll.y < 0f || Mathf.Abs(gameManager.trackpadUtilities.panDeltaX) > 0.01f || Mathf.Abs(gameManager.trackpadUtilities.panDeltaY) > 0.01f)
                    {
                        playerCollider.enabled = true;
                    }
                }

                // Check if trackpad swipe or pan
                if (Mathf.Abs(gameManager.trackpadUtilities.panDeltaX) > 1f || Mathf.Abs(gameManager.trackpadUtilities.panDeltaY) > 1f)
                {
                    // Pan needs a trackpad delta above 1 on some axis, no active window, and no
                    // zoom pending (lastZoom of zero).
                    if (gameManager.mouseWindowRules.activeWindow == null && gameManager.trackpadWindowRules.activeWindow == null && lastZoom == 0f)
                    {
                        await gameManager.mouseWindowRules.ResetMouseWindow();

                        // Set the input state to trackpad
                        inputState = InputState.Trackpad;

                        // If there is no window active, set the parent of the camera to the player so we can move
                        gameManager.trackpadWindowRules.SetCameraParent();

                        Vector3 pos = gameManager.trackpadUtilities.GetTargetPosition(true, lastZoom, gameObject, GetSensitivityInvertX(), GetSensitivityInvertY(), GetSensitivityInvertZ());
                        // The pan target is clamped along the path from the current rigidbody
                        // position.
                        targetPosition = GetFloorClamp(rb.position, pos);
                    }
                }

                // Reset window
                if (gameManager.trackpadWindowRules.activeWindow != null && !gameManager.trackpadWindowRules.isDoubleTap && gameManager.trackpadUtilities.zoom < 0f)
                {
                    // The camera is snapped back before the windows are reset, which drops any
                    // pending target movement.
                    ResetCamera();
                    await gameManager.trackpadWindowRules.ResetTrackpadWindow();
                    await gameManager.mouseWindowRules.ResetMouseWindow();
                }
            }
        }
    }

    /// <summary>
    /// Only one branch runs per step, in this order of priority: active drag, drag release,
    /// inertia, easing toward the target, then idling the zoom state.
    /// </summary>
    void FixedUpdate()
    {
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            // Handle drag with right mouse button
            if (Mouse.current.rightButton.isPressed && !gameManager.mouseWindowRules.isDragging)
            {
                // Dragging clears the zoom state, which inertia later needs in order to run.
                zoomState = ZoomState.ZoomIdle;
                Vector2 mousePos = Mouse.current.position.ReadValue();

                // Add zoom through walls
                if (!playerCollider.enabled)
                {
                    playerCollider.enabled = true;
                }

                if (!isDragging)
                {
                    // The first step of a press only records the start point, so the first delta
                    // is not measured from an old mouse position.
                    ResetDragging(mousePos);
                }
                else
                {
                    Vector2 deltaMouse = mousePos - lastMousePos;
                    lastMousePos = mousePos;

                    Vector3 right = mainCamera.transform.right * GetSensitivityInvertX();
                    Vector3 up = mainCamera.transform.up * GetSensitivityInvertY();

                    // The rig moves opposite to the mouse. For example, dx 10 px, sensitivity 1,
                    // panSpeed 0.5 and a 0.02 s step give 0.1 units along -right.
                    Vector3 moveDelta = (-right * deltaMouse.x - up * deltaMouse.y) * gameManager.trackpadUtilities.panSpeed * Time.fixedDeltaTime;
                    Vector3 newPos = rb.position + moveDelta;

                    rb.MovePosition(GetFloorClamp(rb.position, newPos));
                    // Setting the target to the same clamped point stops the easing branch from
                    // pulling the rig back after release.
                    targetPosition = GetFloorClamp(rb.position, newPos);

                    // Accumulate for inertia
                    totalDragDelta += moveDelta;
                    totalDragTime += Time.fixedDeltaTime;
                }
            }
            else if (isDragging)
            {
                // On release compute final velocity (average)
                isDragging = false;
                // Example: 3 units dragged over 0.5 s gives 6 units/s, which is above the 1.5
                // threshold, so inertia starts. The Max guard avoids dividing by zero when no drag
                // step was recorded.
                Vector3 avgVelocity = totalDragDelta / Mathf.Max(totalDragTime, 0.0001f);
                if (avgVelocity.magnitude > panInertiaThreshold)
                {
                    panInertia = avgVelocity;
                }
                else
                {
                    panInertia = Vector3.zero;
                }
            }
            else if (!isDragging && panInertia.sqrMagnitude > 0.001f && zoomState == ZoomState.ZoomIdle)
            {
                // Apply inertia with decay
                Vector3 newPos = rb.position + panInertia * Time.fixedDeltaTime;
                rb.MovePosition(GetFloorClamp(rb.position, newPos));
                targetPosition = GetFloorClamp(rb.position, newPos);
                // With the defaults, inertia keeps about 82% of its value each fixed step.
                panInertia = Vector3.Lerp(panInertia, Vector3.zero, 1 - Mathf.Exp(-scrollDecay * Time.fixedDeltaTime));
            }

            // Smooth zoom and pan apply to the position
            else if (targetPosition != rb.position)
            {
                // Exponential easing by 1 - e^(-k·dt) gives the same approach rate whatever the
                // step length.
                Vector3 smoothedPos = Vector3.Lerp(rb.position, targetPosition, 1 - Mathf.Exp(-scrollDecay * Time.fixedDeltaTime));
                rb.MovePosition(GetFloorClamp(rb.position, smoothedPos));
            }

            // Set the zoom state to idle stop when there is no zoom update
            else if (zoomState != ZoomState.ZoomIdle)
            {
                // The rig reaches this branch only when it sits exactly at the target.
                zoomState = ZoomState.ZoomIdle;
            }
        }
    }

    public void ResetCamera()
    {
        targetPosition = transform.position;
        // Setting rb.position directly moves the body at once, with no interpolated movement, and
        // clears any pending target offset.
        rb.position = transform.position;
    }

    /// <summary>
    /// Returns the hit point if the path from the current position hits Ground, and newPosition
    /// unchanged if it hits any other collider. With no hit, y is raised to at least 10 above the
    /// workspace floor; for example, floor y 0 and new y 4 give 10.
    /// </summary>
    public Vector3 GetFloorClamp(Vector3 rbPosition, Vector3 newPosition)
    {
        if (Physics.Linecast(rbPosition, newPosition, out RaycastHit linecastHit))
        {
            if (linecastHit.collider.CompareTag("Ground"))
            {
                return linecastHit.point;
            }
            return newPosition;
        }

        // Needs a current workspace that has a WorkspaceEntity with a floor.
        float floorHeight = gameManager.workspaceController.currentWorkspace.GetComponent<WorkspaceEntity>().floor.transform.position.y + 10;
        return new Vector3(newPosition.x, Mathf.Clamp(newPosition.y, floorHeight, Mathf.Infinity), newPosition.z);
    }

    /// <summary>
    /// If the path hits a non-Ground collider, returns that collider's bounds-center z minus its
    /// local z scale; for example, 50 − 2 gives 48. Otherwise it returns newPosition.z.
    /// </summary>
    public float GetMaxZDistance(Vector3 rbPosition, Vector3 newPosition)
    {
        if (Physics.Linecast(rbPosition, newPosition, out RaycastHit linecastHit))
        {
            Collider attachedWindow = linecastHit.collider;
            if (!linecastHit.collider.CompareTag("Ground"))
            {
                // This also overwrites targetPosition with the current x and y, so the x and y of
                // a zoom that hits a window are dropped.
                targetPosition = new Vector3(rb.position.x, rb.position.y, attachedWindow.bounds.center.z - attachedWindow.transform.localScale.z);
                return attachedWindow.bounds.center.z - attachedWindow.transform.localScale.z;
            }
            else
            {
                return newPosition.z;
            }
        }
        else
        {
            return newPosition.z;
        }
    }

    /// <summary>
    /// A sensitivity above 50 scales by 0.07, otherwise it divides by 25: 25 gives 1, 50 gives 2,
    /// and 51 gives 3.57. Inversion flips the sign. The Y and Z versions use Item2 and Item3 the
    /// same way.
    /// </summary>
    public float GetSensitivityInvertX()
    {
        SensitivityController sensitivityController = gameManager.homebarController.sensitivityController;
        return (sensitivityController.invertXYZ.Item1 ? -1 : 1) * ((sensitivityController.sensitivity.Item1 > 50) ? (sensitivityController.sensitivity.Item1 * 0.07f) : (sensitivityController.sensitivity.Item1 / 25f));
    }

    public float GetSensitivityInvertY()
    {
        SensitivityController sensitivityController = gameManager.homebarController.sensitivityController;
        return (sensitivityController.invertXYZ.Item2 ? -1 : 1) * ((sensitivityController.sensitivity.Item2 > 50) ? (sensitivityController.sensitivity.Item2 * 0.07f) : (sensitivityController.sensitivity.Item2 / 25f));
    }

    public float GetSensitivityInvertZ()
    {
        SensitivityController sensitivityController = gameManager.homebarController.sensitivityController;
        return (sensitivityController.invertXYZ.Item3 ? -1 : 1) * ((sensitivityController.sensitivity.Item3 > 50) ? (sensitivityController.sensitivity.Item3 * 0.07f) : (sensitivityController.sensitivity.Item3 / 25f));
    }

    public void TeleportTo(Vector3 position)
    {
        transform.position = position;
        rb.position = position;
        targetPosition = position;
        panInertia = Vector3.zero;
        scrollVelocity = Vector2.zero;
    }

    /// <summary>
    /// Starts a drag. Clearing inertia, the accumulators and scroll velocity keeps earlier momentum
    /// from mixing into the new drag.
    /// </summary>
    private void ResetDragging(Vector2 mousePos)
    {
        isDragging = true;
        lastMousePos = mousePos;
        panInertia = Vector3.zero;
        totalDragDelta = Vector3.zero;
        totalDragTime = 0f;
        scrollVelocity = Vector2.zero;
    }

    /// <summary>
    /// Runs on every physics step with contact and always clears inertia. A contact normal pointing
    /// along the rig's forward axis turns the collider off so the rig can pass the window; the
    /// input checks in Update and FixedUpdate turn it back on.
    /// </summary>
    void OnCollisionStay(Collision collision)
    {
        panInertia = Vector3.zero;
        foreach (var contact in collision.contacts)
        {
            Vector3 collisionNormal = contact.normal;
            float dot = Vector3.Dot(transform.forward, collisionNormal);

            // Facing the window - dot > 0
            if (dot > 0f)
            {
                playerCollider.enabled = false;
            }
        }
    }
}

/*
 * Handles mouse selection, dragging and depth movement of windows in the 3D scene. On a left
 * click, Update raycasts against the Header and Webview layers and, through a traced
 * SetActiveWindow, makes the hit window active, captures drag offsets and checks for a header
 * double click; a click on nothing runs ResetMouseWindow. FixedUpdate moves the active window with
 * the cursor while the header is held, or eases it toward targetPosition in double-click mode,
 * where the scroll wheel pushes it along its forward axis. ResetMouseWindow undoes the active
 * state and saves the window, clearing references last.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseWindowRules : MonoBehaviour
{
    private CameraController cameraController;
    private GameManager gameManager;

    private Ray ray;

    private int headerBorderMask;
    private int webviewBorderMask;

    /// <summary>
    /// lastTapTime is compared with timeThreshold (in seconds) in SetDoubleClick; decay sets how
    /// fast the camera catches up while dragging.
    /// </summary>
    private float lastTapTime = 0f;
    private float timeThreshold = 0.5f;
    private float decay = 3f;

    public WindowEntity activeWindow;
    public bool isDragging;
    public bool isDoubleClick;

    /// <summary>
    /// Both are set in SetActiveWindow on a single click: dragOffset keeps the grab point on the
    /// window and cameraDistance keeps the camera's offset from the cursor, so they must be taken
    /// before a drag starts.
    /// </summary>
    private Vector3 dragOffset;
    private Vector3 cameraDistance;

    public bool isHeaderHit;

    /// <summary>
    /// Window position when it became active or was last reset, compared on release to decide
    /// whether the header hit is dropped.
    /// </summary>
    private Vector3 previousPosition;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        headerBorderMask = LayerMask.GetMask("Header");
        webviewBorderMask = LayerMask.GetMask("Webview");
    }

    async void Update()
    {
        // While full screen is on, clicks neither select nor reset a window here, though the wheel
        // and Escape below still act on an already active window.
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);

            // Clicks only count with the default cursor; the combined mask lets one raycast hit
            // either a header or a webview, and the collider's tag tells which.
            if (Mouse.current.leftButton.wasPressedThisFrame && gameManager.cursorController.isDefaultCursor)
            {
                if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, headerBorderMask | webviewBorderMask))
                {
                    isHeaderHit = hit.collider.tag == "Header";

                    await Telemetry.TracingUtility.TraceOperationAsync("mouse.window.activate", async activity =>
                    {
                        await SetActiveWindow(activity, hit);
                    }, new System.Collections.Generic.Dictionary<string, object>
                    {
                        ["component"] = "MouseWindowRules",
                        ["operation.type"] = "set_active_window",
                        ["service.name"] = "oa-app"
                    });
                }
                else
                {
                    await ResetMouseWindow();
                }
            }
        }

        if (activeWindow != null)
        {
            // Double-click mode turns the wheel into a push along the window's forward axis: the
            // wheel adds to scrollVelocity, the velocity moves targetPosition, and FixedUpdate
            // eases the body there.
            if (isDoubleClick && cameraController.inputState == InputState.Mouse)
            {
                Vector2 scroll = cameraController.inputActions.Player.MouseWheel.ReadValue<Vector2>();

                if (Mathf.Abs(scroll.y) > 0.01f)
                {
                    cameraController.scrollVelocity += scroll;
                    cameraController.SetZoomState(scroll.y * -1);
                }

                if (cameraController.scrollVelocity.sqrMagnitude > 0.001f)
                {
                    Vector3 forward = activeWindow.transform.forward;
                    Vector3 delta = forward * cameraController.scrollVelocity.y * gameManager.trackpadUtilities.trackpadZoomSpeed * Time.deltaTime;
                    // Subtracting means a positive scroll.y moves the window against its forward
                    // direction; the speed comes from the trackpad zoom setting, so both inputs
                    // share it.
                    activeWindow.targetPosition -= delta;

                    // Frame-rate independent decay: with a scrollDecay of 5 and a 0.02 s frame the
                    // factor is 1 - e^-0.1, about 0.095, so the velocity loses roughly 9.5% toward
                    // zero.
                    cameraController.scrollVelocity = Vector2.Lerp(cameraController.scrollVelocity, Vector2.zero, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.deltaTime));
                }

                cameraController.scrollVelocity = Vector2.Lerp(cameraController.scrollVelocity, Vector2.zero, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.deltaTime));
            }

            // Escape recentres the camera and fully releases the active window, including the save
            // in ResetMouseWindow.
            if (Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                cameraController.ResetCamera();
                await ResetMouseWindow();
            }
        }
    }

    public async void FixedUpdate()
    {
        // A header drag runs only while the button is held after a header hit outside double-click
        // mode.
        if (Mouse.current.leftButton.IsPressed() && activeWindow != null && isHeaderHit && !isDoubleClick)
        {
            // && binds tighter than ||, so the test passes when the header ray lands on the active
            // window's header or when the hit has no collider; a missed Raycast leaves the out
            // value default, so dragging continues when the cursor slips off the header.
            if (Physics.Raycast(ray, out RaycastHit raycastHit, Mathf.Infinity, headerBorderMask)
                && raycastHit.collider.transform.parent.gameObject.GetComponent<WindowEntity>() == activeWindow
                || raycastHit.collider == null)
            {
                isDragging = true;

                gameManager.cursorController.SetCursorImage(9);

                // The cursor is projected onto the plane at the window's depth and the stored grab
                // offset is added, so the window does not jump to the cursor; targetPosition is
                // synced so the double-click easing does not pull it back.
                Vector3 planeMouse = WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
                activeWindow.transform.position = planeMouse + dragOffset;
                activeWindow.targetPosition = activeWindow.transform.position;

                // The camera keeps its z and follows only when the window comes within 10% of a
                // viewport edge, e.g. a viewport x of 0.05 or 0.95; decay 3 over a 0.02 s step
                // gives a factor of about 0.058.
                Vector3 desiredCameraPos = cameraDistance + planeMouse;
                Vector3 target = new Vector3(desiredCameraPos.x, desiredCameraPos.y, cameraController.targetPosition.z);
                float margin = 0.1f;
                Vector3 windowViewportPos = cameraController.mainCamera.WorldToViewportPoint(activeWindow.transform.position);

                if (windowViewportPos.x < margin || windowViewportPos.x > 1 - margin || windowViewportPos.y < margin || windowViewportPos.y > 1 - margin)
                {
                    cameraController.targetPosition = Vector3.Lerp(cameraController.targetPosition, target, 1f - Mathf.Exp(-decay * Time.deltaTime));
                }

                activeWindow.rb.transform.position = cameraController.GetFloorClamp(activeWindow.rb.position, activeWindow.targetPosition);
                activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.transform.position, activeWindow.targetPosition);
            }
        }

        if (isDoubleClick && activeWindow != null)
        {
            // In double-click mode the body eases toward targetPosition with the same exponential
            // factor over the fixed step, and MovePosition keeps the motion inside the physics
            // engine.
            Vector3 smoothed = Vector3.Lerp(activeWindow.rb.position, activeWindow.targetPosition, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.fixedDeltaTime));
            activeWindow.rb.MovePosition(cameraController.GetFloorClamp(activeWindow.rb.position, smoothed));
            activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.transform.position, smoothed);
        }

        // On release the drag ends; if the window has moved since it became active, isHeaderHit is
        // dropped, so the next drag needs a fresh header hit.
        if (!Mouse.current.leftButton.IsPressed() && isDragging && activeWindow != null)
        {
            isDragging = false;

            if (activeWindow != null && previousPosition != activeWindow.transform.position)
            {
                isHeaderHit = false;
            }
        }
    }

    /// <summary>
    /// Makes the window behind a raycast hit, or the passed windowEntity when there is no hit, the
    /// active one and tags the activity with its id and title. Switching first resets the old
    /// window. A fresh click then feeds the double-click check: double-click mode turns off the
    /// webview and restarts the trackpad plugin after 0.5 s, otherwise the buttons show selected
    /// and the drag offsets are captured. Errors are logged, tagged on the activity and rethrown.
    /// </summary>
    public async Task SetActiveWindow(
        System.Diagnostics.Activity activity,
        RaycastHit? hit = null,
        WindowEntity windowEntity = null)
    {
        try
        {
            // Add attributes specific to this method
            activity?.SetTag("input.device", "mouse");

            WindowEntity newEntity = windowEntity;

            if (hit.HasValue)
            {
                // Looks for the window first on the collider's parent (a header), then on the
                // WebviewController two levels up (a webview), then on the collider itself.
                newEntity = hit.Value.collider.transform.parent.gameObject.GetComponent<WindowEntity>()
                         ?? hit.Value.collider.transform.parent.parent.GetComponent<WebviewController>().windowEntity
                         ?? hit.Value.collider.transform.GetComponent<WindowEntity>();
            }

            if (newEntity == null)
            {
                activity?.SetTag("window.not.found", false);
                activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
                return;
            }

            // Add window details to the current activity
            activity?.SetTag("window.id", newEntity.windowSettings.guid);
            activity?.SetTag("window.title", newEntity.windowSettings?.title);

            if (activeWindow != newEntity)
            {
                // Record an event for resetting the previous window
                if (activeWindow != null)
                {
                    Telemetry.TracingUtility.AddEvent("mouse.window.reset_previous");
                    await ResetMouseWindow();
                }

                activeWindow = newEntity;
                Telemetry.TracingUtility.AddEvent("mouse.new.active_window");

                previousPosition = activeWindow.transform.position;
                Telemetry.TracingUtility.AddEvent("mouse.set.previous.position");

                gameManager.activeWindow = activeWindow;
                activeWindow.webviewController.webViewPrefab.isActive = true;
                Telemetry.TracingUtility.AddEvent("webview.activated");

                activeWindow.headerEntity.headerUi.SetHeaderColor(true);
                Telemetry.TracingUtility.AddEvent("window.header.changed");
            }

            // The double-click check runs only for a click in this frame while not already in
            // double-click mode; otherwise isDoubleClick is left unchanged.
            if (Mouse.current.leftButton.wasPressedThisFrame && activeWindow != null && isDoubleClick == false)
            {
                SetDoubleClick();
            }

            if (isDoubleClick)
            {
                // Record that we're entering navigation mode
                Telemetry.TracingUtility.AddEvent("mouse.window.navigation_mode");
                activeWindow.webviewController.SetWebviewActive(false);
                Telemetry.TracingUtility.AddEvent("webview.deactivated");
                StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
                Telemetry.TracingUtility.AddEvent("trackpad.plugin.started");

                // Clearing these stops FixedUpdate from dragging the window while the wheel
                // controls it.
                isHeaderHit = false;
                isDragging = false;
            }
            else
            {
                activeWindow.controlWindow.controlWindowUi.SetSelectedButtons();
                Telemetry.TracingUtility.AddEvent("window.ui.changed");

                Vector3 planeMouse = WindowHelper.GetMouseWorldOnPlane(
                    activeWindow.transform.position.z,
                    cameraController.mainCamera
                );

                // For example, a window at x 2 clicked at plane x 1.5 gets an offset of 0.5 and
                // stays half a unit to the right of the cursor while dragged.
                dragOffset = activeWindow.transform.position - planeMouse;
                cameraDistance =
                    cameraController.transform.position
                    - WindowHelper.GetMouseWorldOnPlane(
                        activeWindow.transform.position.z,
                        cameraController.mainCamera
                    );

                // Mark the operation as successful
                activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error in SetActiveWindow: {ex.Message}");
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "mouse.window.activate");
            throw;
        }
    }

    /// <summary>
    /// Wraps ExecuteResetMouseWindow in its own traced operation, so every reset, including one
    /// started from SetActiveWindow, gets an activity.
    /// </summary>
    public async Task ResetMouseWindow()
    {
        // Start a parent activity that will encompass all operations in this method
        await Telemetry.TracingUtility.TraceOperationAsync("reset.mouse.window", async activity =>
        {
            await ExecuteResetMouseWindow(activity);
        }, new System.Collections.Generic.Dictionary<string, object>
        {
            ["component"] = "MouseWindowRules",
            ["operation.type"] = "reset_mouse_window",
            ["service.name"] = "oa-app"
        });
    }

    /// <summary>
    /// Returns the active window to its idle state: default buttons, full screen off, webview
    /// disabled, trackpad plugin restarted after 0.5 s, webview prefab inactive and header
    /// uncoloured. With no active window it only ends the trace with Ok.
    /// </summary>
    public async Task ExecuteResetMouseWindow(System.Diagnostics.Activity activity)
    {
        try
        {
            // Validate input
            if (activeWindow == null)
            {
                activity?.SetTag("window.not.found", false);
                activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
                return;
            }

            // Add window details to the current activity
            activity?.SetTag("window.id", activeWindow.windowSettings.guid);
            activity?.SetTag("window.title", activeWindow.windowSettings?.title);

            // Reset UI controls
            activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();
            Telemetry.TracingUtility.AddEvent("window.ui.reset");

            // Disable full screen mode
            gameManager.controlHeaderState.isFullScreen = false;
            Telemetry.TracingUtility.AddEvent("fullscreen.disabled");

            // Disable web view
            activeWindow.webviewController.SetWebviewActive(false);
            Telemetry.TracingUtility.AddEvent("webview.disabled");

            // Start the trackpad plugin
            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
            Telemetry.TracingUtility.AddEvent("mouse.plugin.started");

            activeWindow.webviewController.webViewPrefab.isActive = false;
            Telemetry.TracingUtility.AddEvent("disable.webview");

            // Update header appearance
            activeWindow.headerEntity.headerUi.SetHeaderColor(false);
            Telemetry.TracingUtility.AddEvent("window.header.changed.inactive");

            // Only save window state if we're in a workspace
            if (gameManager.initHttp.workspaces != null)
            {
                // Save window state
                activeWindow.SetWindowSettings(activeWindow,
                    activeWindow.windowSettings.workspaceId, "", "", activeWindow.webviewController.contentResolution);
                // The call above passes an empty appId and id, so SetWindowSettings keeps the
                // stored appId and guid while position, scale, resolution and title are read fresh
                // for the queued save.
                Telemetry.TracingUtility.AddEvent("window.state.persisted");

                await gameManager.persistencyManager.queueHttpController
                    .QueueSaveRequest(activeWindow);
                Telemetry.TracingUtility.AddEvent("window.state.saved");
            }

            // Store previous position for drag detection
            previousPosition = activeWindow.transform.position;

            // Reset state for next interactions
            isDoubleClick = false;
            isDragging = false;

            // Clear window references last (after all operations complete)
            activeWindow = null;
            gameManager.activeWindow = null;

            // Mark the operation as successful
            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error in ResetMouseWindow: {ex.Message}");
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "mouse.window.reset");
            throw;
        }
    }

    /// <summary>
    /// Only header clicks count, and two of them within 0.5 s set double-click mode. E.g. a click
    /// at 10.0 s long after the last gives false, then a click at 10.3 s gives a gap of 0.3 and
    /// true; other clicks leave lastTapTime untouched.
    /// </summary>
    void SetDoubleClick()
    {
        if (isHeaderHit)
        {
            float currentTime = Time.time;
            float deltaTime = currentTime - lastTapTime;

            isDoubleClick = deltaTime <= timeThreshold;

            lastTapTime = currentTime;
        }
    }
}

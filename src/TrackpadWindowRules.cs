/*
 * Drives trackpad selection and movement of windows. A left click that ray-hits a header or
 * webview collider activates that window, and a second header tap within half a second enters
 * double-tap mode. In that mode, trackpad pan deltas move the window and zoom changes drive the
 * camera. Update sets the window's targetPosition, and FixedUpdate eases the rigidbody and
 * transform toward it each physics step. Escape, or a click hitting no header or webview, sets
 * escPressed, which blocks panning and, once pan deltas drop below one, resets both camera and
 * window. Activation and reset run as traced operations that log, tag and rethrow any exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Telemetry;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Debug = UnityEngine.Debug;

public class TrackpadWindowRules : MonoBehaviour
{
    private CameraController cameraController;
    private GameManager gameManager;
    private Ray ray;
    /// <summary>
    /// The two masks are OR-ed in every raycast, so only colliders on the Header or Webview layers
    /// count as hits.
    /// </summary>
    private int headerBorderMask;
    private int webviewBorderMask;
    /// <summary>
    /// Holds the Time.time of the last header tap. A reset sets it to 0, so the first tap
    /// afterwards is measured against time zero.
    /// </summary>
    private float lastTapTime = 0f;
    public WindowEntity activeWindow;
    public bool isDoubleTap = false;
    public bool escPressed = false;
    public float panSpeed = 2f;
    /// <summary>
    /// This is the z that WaitForOldPosition pushes a window back to on reset. It is captured on a
    /// single tap in a workspace or by SetPositionZ.
    /// </summary>
    private float positionZ;
    public bool isOverlapped;
    /// <summary>
    /// Sets the longest gap in seconds between two header taps that still counts as a double tap.
    /// </summary>
    private float timeThreshold = 0.5f;
    private float decay = 3f;
    private bool isHeaderHit;
    private Vector3 cameraDistance;

    private void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        headerBorderMask = LayerMask.GetMask("Header");
        webviewBorderMask = LayerMask.GetMask("Webview");
    }

    /// <summary>
    /// Unity calls this async method without awaiting it, so later frames can run before an awaited
    /// activation or reset has finished.
    /// </summary>
    private async void Update()
    {
        if (Mouse.current.leftButton.wasPressedThisFrame)
        {
            EventSystem.current.SetSelectedGameObject(null); // Clears UI selection of Windows.
        }

        // Window clicks, panning, zooming and escape are all ignored while the header state is
        // fullscreen.
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);

            if (Mouse.current.leftButton.wasPressedThisFrame && cameraController.inputState == InputState.Trackpad &&
                gameManager.cursorController.isDefaultCursor)
            {
                if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, headerBorderMask | webviewBorderMask))
                {
                    // The header flag is stored before activation because SetDoubleTap, called
                    // inside SetActiveWindow, reads it.
                    this.isHeaderHit = hit.collider.tag == "Header";
                    await TracingUtility.TraceOperationAsync(
                        "trackpad.window.activate",
                        async activity => await SetActiveWindow(activity, hit),
                        new Dictionary<string, object>
                        {
                            ["component"] = "TrackpadWindowRules",
                            ["operation.type"] = "set_active_window",
                            ["service.name"] = "oa-app"
                        }
                    );
                }
            }

            if (this.activeWindow)
            {
                if (Mouse.current.leftButton.wasPressedThisFrame && cameraController.inputState == InputState.Trackpad &&
                    gameManager.cursorController.isDefaultCursor)
                {
                    if (!Physics.Raycast(ray, out RaycastHit firstHit, Mathf.Infinity, headerBorderMask | webviewBorderMask))
                    {
                        // When double tapping a window, and clicking outside the header/webview, releases the ESC key.
                        this.escPressed = true;
                    }
                }

                // Panning needs a delta above 1 on either axis, and the reset branch below needs
                // both deltas under 1. If the larger delta is exactly 1, neither runs that frame.
                if (Mathf.Abs(gameManager.trackpadUtilities.panDeltaX) > 1 || Mathf.Abs(gameManager.trackpadUtilities.panDeltaY) > 1)
                {
                    if (Keyboard.current.escapeKey.wasPressedThisFrame)
                    {
                        this.escPressed = true;
                    }

                    if (escPressed)
                    {
                        // Returning here also skips the zoom step and the release handling below,
                        // so escPressed stays set into later frames.
                        return;
                    }

                    if (isDoubleTap)
                    {
                        // Move Active Window
                        var targetPosition = gameManager.trackpadUtilities.GetTargetPosition(
                            true,
                            cameraController.lastZoom,
                            activeWindow.gameObject,
                            1f,
                            1f,
                            1f
                        );

                        // Set PositionZ Early To Prevent Popping.
                        SetPositionZ();

                        // The target is clamped against the rigidbody's current position;
                        // FixedUpdate clamps again while easing toward it.
                        this.activeWindow.targetPosition = cameraController.GetFloorClamp(
                            this.activeWindow.rb.position,
                            targetPosition
                        );

                        // Move Window Relative To Camera
                        var targetPositionRelativeToCamera = gameManager.trackpadUtilities.GetTargetPosition(
                            true,
                            cameraController.lastZoom,
                            cameraController.gameObject,
                            1f,
                            1f,
                            1f
                        );

                        // Only x and y come from the pan; the camera keeps its own target z.
                        var focalPointFinal = new Vector3(
                            targetPositionRelativeToCamera.x,
                            targetPositionRelativeToCamera.y,
                            cameraController.targetPosition.z
                        );

                        // The camera follows the dragged window only when the window is at a
                        // viewport edge and the pan heads outward.
                        if (IsWindowAtBorder(focalPointFinal))
                        {
                            cameraController.targetPosition = focalPointFinal;
                        }
                    }
                }

                // Camera Zooming
                if ((cameraController.lastZoom != gameManager.trackpadUtilities.zoom) && isDoubleTap)
                {
                    // Clears earlier scroll motion so the zoom change alone sets the velocity. For
                    // example, a zoom of 0.2 gives (0, 200).
                    cameraController.scrollVelocity = Vector2.zero;

                    // Set Focal Point Based On Active Window
                    cameraController.scrollVelocity += gameManager.trackpadUtilities.zoom * Vector2.up * 1000f;

                    // The offset is added to the existing target, and it is computed with the
                    // previous lastZoom because lastZoom is only updated after this call.
                    activeWindow.targetPosition += gameManager.trackpadUtilities.GetTargetPosition(
                            false,
                            cameraController.lastZoom,
                            activeWindow.gameObject,
                            1f,
                            1f,
                            1f
                    );

                    // Storing the new zoom makes this branch false until the trackpad zoom changes
                    // again.
                    cameraController.lastZoom = gameManager.trackpadUtilities.zoom;

                    cameraController.SetZoomState(cameraController.lastZoom);
                }

                if (Mathf.Abs(gameManager.trackpadUtilities.panDeltaX) < 1 && Mathf.Abs(gameManager.trackpadUtilities.panDeltaY) < 1)
                {
                    // Escape Taps
                    if (this.escPressed || Keyboard.current.escapeKey.wasPressedThisFrame)
                    {
                        if (activeWindow != null)
                        {
                            // The camera reset is issued before the window reset is awaited.
                            cameraController.ResetCamera();
                            await ResetTrackpadWindow();
                        }
                    }
                }

                // A button release clears both flags, ending the escape state from an outside
                // click.
                if (Mouse.current.leftButton.wasReleasedThisFrame)
                {
                    this.escPressed = false;
                    this.isHeaderHit = false;
                }
            }
        }
    }

    public void FixedUpdate()
    {
        if (activeWindow != null && activeWindow.targetPosition != activeWindow.rb.position)
        {
            // The easing factor is 1 - e^(-scrollDecay·dt). With scrollDecay 10 and dt 0.02, it is
            // about 0.18, so each step closes roughly 18% of the remaining gap.
            var smoothPosition = Vector3.Lerp(activeWindow.rb.position, activeWindow.targetPosition, 1f - Mathf.Exp(-cameraController.scrollDecay * Time.fixedDeltaTime));

            // The rigidbody and the transform are each clamped from their own current position
            // toward the same eased point.
            activeWindow.rb.MovePosition(cameraController.GetFloorClamp(activeWindow.rb.position, smoothPosition));
            activeWindow.transform.position = cameraController.GetFloorClamp(activeWindow.transform.position, smoothPosition);
        }
    }

    /// <summary>
    /// Takes the window from windowEntity when one is given. Otherwise it tries the hit collider's
    /// parent WindowEntity, then the WebviewController on its grandparent, then a WindowEntity on
    /// the collider itself.
    /// </summary>
    public async Task SetActiveWindow(Activity activity, RaycastHit? hit = null, WindowEntity windowEntity = null)
    {
        try
        {
            activity?.SetTag("input.device", "trackpad");
            WindowEntity newActiveWindow = windowEntity;

            if (hit.HasValue && !windowEntity)
            {
                newActiveWindow = hit?.collider.transform.parent?.gameObject?.GetComponent<WindowEntity>() ??
                                  hit?.collider.transform.parent?.parent?.GetComponent<WebviewController>()?.windowEntity ??
                                  hit?.collider?.transform?.GetComponent<WindowEntity>();
            }

            if (newActiveWindow == null)
            {
                // No matching window is not an error: the span is marked Ok and the current active
                // window stays unchanged.
                activity?.SetTag("window.not.found", false);
                activity?.SetStatus(ActivityStatusCode.Ok);
                return;
            }

            activity?.SetTag("window.id", newActiveWindow.windowSettings.guid);
            activity?.SetTag("window.title", newActiveWindow?.windowSettings?.title);

            if (activeWindow != newActiveWindow)
            {
                // The previous window's reset is awaited before the swap, so only one window holds
                // the active header colour and webview flag.
                if (this.activeWindow != null) // If previous active window isn't null
                {
                    TracingUtility.AddEvent("trackpad.window.reset_previous");

                    await ResetTrackpadWindow();
                }

                activeWindow = newActiveWindow;
                TracingUtility.AddEvent("trackpad.new.active_window");

                gameManager.activeWindow = this.activeWindow;

                activeWindow.webviewController.webViewPrefab.isActive = true;
                TracingUtility.AddEvent("webview.activated");

                activeWindow.headerEntity.headerUi.SetHeaderColor(true);
                TracingUtility.AddEvent("window.header.changed.active");
            }

            // Disabling takes effect at once because SetCollider only waits when enabling.
            StartCoroutine(SetCollider(activeWindow, false));

            // wasPressedThisFrame makes tap counting happen only when activation runs in the
            // click's own frame.
            if (Mouse.current.leftButton.wasPressedThisFrame && this.activeWindow != null && !isDoubleTap)
            {
                this.SetDoubleTap();
            }

            // Changes To The Trackpad Window When Navigating And Interacting
            if (isDoubleTap)
            {
                TracingUtility.AddEvent("trackpad.window.navigation_mode");

                activeWindow.webviewController.SetWebviewActive(false);
                TracingUtility.AddEvent("webview.deactivated");

                StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
                TracingUtility.AddEvent("trackpad.plugin.started");

                await gameManager.mouseWindowRules.ResetMouseWindow();
                TracingUtility.AddEvent("mouse.window.reset");
            }
            else if (activeWindow.transform.parent.CompareTag(activeWindow.workspaceEntity.tag) && !isDoubleTap)
            {
                this.positionZ = activeWindow.transform.position.z;
            }

            cameraDistance = cameraController.transform.position - WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);

            activeWindow.controlWindow.controlWindowUi.SetSelectedButtons();
            TracingUtility.AddEvent("window.ui.changed");
            activity?.SetStatus(ActivityStatusCode.Ok);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error in SetActiveWindow: " + ex.Message);
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "trackpad.window.activate");
            throw;
        }
    }

    public void SetWorkspaceParent()
    {
    }

    public void SetCameraParent()
    {
    }

    public void SetPositionZ()
    {
        if (activeWindow != null)
        {
            this.positionZ = activeWindow.transform.position.z;
        }
    }

    public async Task ResetTrackpadWindow()
    {
        await TracingUtility.TraceOperationAsync(
                "reset.trackpad.window",
                async activity => await ExecuteResetTrackpadWindow(activity),
                new Dictionary<string, object>
                {
                    ["component"] = "TrackpadWindowRules",
                    ["operation.type"] = "reset_trackpad_window",
                    ["service.name"] = "oa-app"
                }
            );
    }

    public async Task ExecuteResetTrackpadWindow(Activity activity)
    {
        try
        {
            // Resetting with no active window does nothing and is traced as Ok.
            if (this.activeWindow == null)
            {
                activity?.SetTag("window.not.found", false);
                activity?.SetStatus(ActivityStatusCode.Ok);
                return;
            }

            this.lastTapTime = 0f;
            activity?.SetTag("window.id", this.activeWindow.windowSettings.guid);
            activity?.SetTag("window.title", this.activeWindow.windowSettings?.title);

            // Adjust Position If There Is An Intersection With Parent Window.
            StartCoroutine(WaitForOldPosition(this.activeWindow));
            StartCoroutine(SetCollider(this.activeWindow, true));
            TracingUtility.AddEvent("colliders.enabled");

            this.activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();
            TracingUtility.AddEvent("window.ui.reset");

            this.gameManager.controlHeaderState.isFullScreen = false;
            TracingUtility.AddEvent("fullscreen.disabled");

            this.activeWindow.webviewController.SetWebviewActive(false);
            TracingUtility.AddEvent("webview.disabled");

            StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(true, 0.5f));
            TracingUtility.AddEvent("trackpad.plugin.started");

            this.activeWindow.webviewController.webViewPrefab.isActive = false;
            TracingUtility.AddEvent("disable.webview");

            this.activeWindow.headerEntity.headerUi.SetHeaderColor(false);
            TracingUtility.AddEvent("window.header.changed.inactive");

            // The window's state is rewritten and queued for saving only once the workspaces list
            // has been loaded.
            if (this.gameManager.initHttp.workspaces != null)
            {
                this.activeWindow.SetWindowSettings(this.activeWindow, this.activeWindow.windowSettings.workspaceId, "", "", this.activeWindow.webviewController.contentResolution);
                TracingUtility.AddEvent("window.state.persisted");

                await this.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(this.activeWindow);
                TracingUtility.AddEvent("window.state.saved");
            }

            this.isDoubleTap = false;
            this.escPressed = false;
            this.isOverlapped = false;

            // Both references are cleared last, after the save is awaited.
            this.activeWindow = null;
            gameManager.activeWindow = null;
            activity?.SetStatus(ActivityStatusCode.Ok);

        }
        catch (Exception e)
        {
            Debug.LogError("Error in ResetTrackpadWindow: " + e.Message);
            TelemetryHelper.SetCatchExceptionTag(activity, e, "trackpad.window.reset");
            throw;
        }
    }

    IEnumerator WaitForOldPosition(WindowEntity window)
    {
        while (window != null)
        {
            // Stop once the window is back at its stored z.
            if (Mathf.FloorToInt(window.transform.position.z) == Mathf.FloorToInt(this.positionZ))
            {
                break;
            }

            window.transform.position = new Vector3(window.transform.position.x, window.transform.position.y, this.positionZ);
            // The z is reapplied every 0.1 s until it matches or the window becomes null.
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator SetCollider(WindowEntity activeWindow, bool status)
    {
        if (status)
        {
            // Re-enabling waits 0.25 s, while disabling happens immediately.
            yield return new WaitForSeconds(0.25f);
        }

        activeWindow.boxCollider.enabled = status;

        foreach (var border in activeWindow.borders)
        {
            // Each border is expected to carry a BoxCollider.
            border.GetComponent<BoxCollider>().enabled = status;
        }
    }

    private void SetDoubleTap()
    {
        // Only Persist The Double Taps On The Header
        if (this.isHeaderHit)
        {
            // Taps at 3.0 s and 3.4 s differ by 0.4, which is within 0.5, so they set double tap.
            // Taps 0.6 s apart clear it. Only header taps update lastTapTime.
            var timeDifference = Time.time - lastTapTime;

            this.isDoubleTap = timeDifference <= timeThreshold;
            lastTapTime = Time.time;
        }
    }

    private void OverlappedWindow()
    {
        // Only applies to a single-tapped window parented under the player; it casts 100 units
        // backward from the window's centre.
        if (activeWindow != null && !isDoubleTap && activeWindow.transform.parent.CompareTag("Player"))
        {
            var rayOrigin = activeWindow.transform.position;

            Debug.DrawRay(rayOrigin, -activeWindow.transform.forward * 100, Color.red);

            if (Physics.Raycast(rayOrigin, -activeWindow.transform.forward, out RaycastHit hit, 100) && hit.collider.CompareTag("Window") && hit.collider.gameObject != activeWindow.gameObject)
            {
                if (!isOverlapped)
                {
                    // Puts the active window 10 units in front of the hit window. If that is
                    // within 15 of the camera's absolute z, it uses the camera z + 10 instead. For
                    // example, hit z 50 and camera z -30 give 40, then -20.
                    var overlappedZ = hit.transform.position.z - 10f;

                    if (Mathf.Abs(cameraController.transform.position.z) - Mathf.Abs(overlappedZ) < 15f)
                    {
                        overlappedZ = cameraController.transform.position.z + 10f;
                    }

                    activeWindow.transform.position = new Vector3(
                        activeWindow.transform.position.x,
                        activeWindow.transform.position.y,
                        overlappedZ
                    );
                    // The window behind is pushed back 2 units, and isOverlapped keeps this from
                    // repeating until the ray no longer hits another window.
                    hit.transform.position = new Vector3(
                        hit.transform.position.x,
                        hit.transform.position.y,
                        hit.transform.position.z + 2f
                    );
                    isOverlapped = true;
                }
            }
            else
            {
                if (isOverlapped)
                {
                    isOverlapped = false;
                }
            }
        }
    }

    private bool IsWindowAtBorder(Vector3 finalPosition)
    {
        var tolerance = 0.05f;
        // A viewport coordinate within 0.05 of either edge counts as a border. For example, x 0.97
        // with a rightward pan returns true.
        var windowInViewport = cameraController.mainCamera.WorldToViewportPoint(activeWindow.transform.position);

        // Determine panning direction and check against borders.
        var panDirection = (finalPosition - cameraController.targetPosition).normalized;

        var isLeftBorder = windowInViewport.x < tolerance;
        var isRightBorder = windowInViewport.x > 1 - tolerance;
        var isBottomBorder = windowInViewport.y < tolerance;
        var isTopBorder = windowInViewport.y > 1 - tolerance;

        if (isLeftBorder && panDirection.x < 0
            || isRightBorder && panDirection.x > 0
            || isBottomBorder && panDirection.y < 0
            || isTopBorder && panDirection.y > 0)
        {
            return true;
        }

        return false;
    }
}

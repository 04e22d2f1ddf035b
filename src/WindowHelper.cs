/*
 * Lets the user resize windows in the 3D workspace by dragging their border colliders. Each frame
 * WindowResizing casts the mouse ray at the Border layer and uses BorderHelper to turn the hit
 * collider's name into a side. On a left press it records the drag start point on the window's Z
 * plane, along with the window's starting scale and position. While the button is held it turns
 * mouse movement into a clamped scale and a matching shift, then rescales the header, buttons and
 * loader and realigns the top borders. On release it saves the window settings and fits the page
 * resolution to the new size.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region Window Helper
public class WindowHelper : MonoBehaviour
{
    /// <summary>
    /// Measures the mouse on the plane z = zValue, so drag distances are taken at the window's own
    /// depth; if the ray is parallel to the plane or points away from it, Vector3.zero is returned.
    /// </summary>
    public static Vector3 GetMouseWorldOnPlane(float zValue, Camera mainCamera)
    {
        Plane dragPlane = new Plane(Vector3.forward, new Vector3(0, 0, zValue));
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        if (dragPlane.Raycast(ray, out float distance))
        {
            return ray.GetPoint(distance);
        }
        return Vector3.zero;
    }
}
#endregion

#region Border Helper
public class BorderHelper
{
    /// <summary>
    /// Sign of growth per side: x is -1 on the left and +1 on the right, y is +1 on top and -1 at
    /// the bottom, and corners carry both, so dragging any border outward gives a positive change;
    /// a 0 component leaves that axis and its position alone.
    /// </summary>
    public static readonly Dictionary<Border, Vector2> sideDirections = new Dictionary<Border, Vector2>
    {
        { Border.Left, new Vector2(-1, 0) },
        { Border.Right, new Vector2(1, 0) },
        { Border.Top, new Vector2(0, 1) },
        { Border.Bottom, new Vector2(0, -1) },
        { Border.TopLeft, new Vector2(-1, 1) },
        { Border.TopRight, new Vector2(1, 1) },
        { Border.BottomLeft, new Vector2(-1, -1) },
        { Border.BottomRight, new Vector2(1, -1) },
    };

    /// <summary>
    /// Names must match exactly, case included; any other name gives Border.None, which has no
    /// entry in sideDirections, so ResizeWindow returns without changing anything.
    /// </summary>
    public static Border GetBorder(string colliderName)
    {
        switch (colliderName)
        {
            case "Top": return Border.Top;
            case "Bottom": return Border.Bottom;
            case "Left": return Border.Left;
            case "Right": return Border.Right;
            case "TopLeft": return Border.TopLeft;
            case "TopRight": return Border.TopRight;
            case "BottomLeft": return Border.BottomLeft;
            case "BottomRight": return Border.BottomRight;
            default: return Border.None;
        }
    }
}
#endregion

#region Window Resizing
public class WindowResizing : MonoBehaviour
{
    /// <summary>
    /// Read from this same GameObject in Awake, so this component must sit next to GameManager.
    /// </summary>
    private GameManager gameManager;
    public Camera mainCamera;
    /// <summary>
    /// Set from a left press on a border until release; while set, side is frozen and ResizeWindow
    /// runs every frame.
    /// </summary>
    private bool isResizing;
    private Border side;
    /// <summary>
    /// Each frame's result is computed from these press-time values rather than the current ones,
    /// so changes do not compound across frames.
    /// </summary>
    private Vector3 initialScale;
    private Vector3 initialPos;
    public WindowEntity windowEntity;
    /// <summary>
    /// Limits for normal windows; portfolio windows use three times these, 1.5 to 9 on X and Y.
    /// </summary>
    private Vector3 minimumScale = new Vector3(0.5f, 0.5f, 1f);
    private Vector3 maximumScale = new Vector3(3f, 3f, 1f);
    private Vector3 dragStartPosition;
    private Ray ray;
    private int borderMask;

    private void Awake()
    {
        gameManager = GetComponent<GameManager>();
        borderMask = LayerMask.GetMask("Border");
    }

    private async void Update()
    {
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = mainCamera.ScreenPointToRay(Input.mousePosition);

            // Check if the mouse is hovering over a border collider
            if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, borderMask) && hit.collider.CompareTag("Border")
                && !gameManager.mouseWindowRules.isDragging)
            {
                // The side is read only while idle, so passing over another border mid-drag does
                // not change which edge moves.
                if (!isResizing)
                    side = BorderHelper.GetBorder(hit.collider.name); // Get the border side

                gameManager.cursorController.SetCursorImage((int)side); // Set the cursor image

                if (UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame)
                {
                    // Borders must be grandchildren of their WindowEntity.
                    windowEntity = hit.collider.transform.parent.parent.gameObject.GetComponent<WindowEntity>();

                    // Store the initial positions
                    dragStartPosition = WindowHelper.GetMouseWorldOnPlane(windowEntity.transform.position.z, mainCamera);
                    initialScale = windowEntity.transform.localScale;
                    initialPos = windowEntity.transform.position;

                    isResizing = true;
                }
            }
            else
            {
                // Also runs mid-resize once the pointer leaves the border strip or while a window
                // is being dragged.
                gameManager.cursorController.SetCursorImage(0); // Set the cursor image to default
            }

            // Check if the left mouse button was released
            if (UnityEngine.InputSystem.Mouse.current.leftButton.wasReleasedThisFrame)
            {
                WindowEntity resizedWindow = isResizing ? windowEntity : null;

                // Reset the state before the save is awaited, so that the window stops following
                // the pointer and a drag started meanwhile goes on.
                isResizing = false;

                if (resizedWindow != null)
                {
                    resizedWindow.targetPosition = resizedWindow.transform.position;

                    // Set the window settings
                    if (gameManager.initHttp.workspaces != null)
                    {
                        // Settings keep the window's own workspace; with no workspaces loaded
                        // nothing is saved, but the page resolution is still updated.
                        resizedWindow.SetWindowSettings(resizedWindow, resizedWindow.windowSettings.workspaceId, "", "", resizedWindow.webviewController.contentResolution, "");

                        // Save the window data
                        await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(resizedWindow);
                    }

                    // Runs once per drag, after the awaited save, so the page is resized to the
                    // final scale rather than on every frame.
                    ResizeContentResolution(resizedWindow);
                }
            }

            // Resize the window if resizing
            if (isResizing && !gameManager.mouseWindowRules.isDragging)
            {
                // Release is handled earlier in the frame, so no resize step runs on the frame the
                // button comes up.
                ResizeWindow(windowEntity);
            }
        }
    }

    public void ResizeWindow(WindowEntity windowEntity)
    {
        if (windowEntity.boxCollider != null && windowEntity.boxCollider.enabled)
        {
            Vector3 newScale = initialScale;
            Vector3 newPos = initialPos;

            // Get size of window
            Bounds windowBounds = windowEntity.GetComponent<Collider>().bounds;
            Vector3 windowSize = windowBounds.size;

            // Calculate the ratio between the size and the global scale of the game object (in order to get the size of the object without the scale)
            Vector3 ratio = new Vector3(
                     windowSize.x / windowEntity.transform.localScale.x * initialScale.x,
                     windowSize.y / windowEntity.transform.localScale.y * initialScale.y,
                     1
                 );

            Vector3 dragCurrentPos = WindowHelper.GetMouseWorldOnPlane(windowEntity.transform.position.z, mainCamera);
            Vector3 dragDelta = dragCurrentPos - dragStartPosition;

            Vector3 dragVector = Vector3.zero;

            if (!BorderHelper.sideDirections.TryGetValue(side, out var sideMultipliers)) // Get the side multipliers
                return;

            // ratio is the window's world size at its initial scale (size / current scale ×
            // initial scale), so the drag becomes a fraction of the starting size: 2 units wide at
            // scale 1, mouse 0.5 right on the Right border gives 0.5 / 2 × 1 = 0.25 and newScale.x
            // = 1.25.
            dragVector.x = dragDelta.x / ratio.x * sideMultipliers.x;
            dragVector.y = dragDelta.y / ratio.y * sideMultipliers.y;

            Vector3 minScale = windowEntity.isPortfolio ? minimumScale * 3 : minimumScale;
            Vector3 maxScale = windowEntity.isPortfolio ? maximumScale * 3 : maximumScale;

            // Calculate the new scale and position
            newScale.x = Mathf.Clamp(initialScale.x * (1 + dragVector.x), minScale.x, maxScale.x);
            // The shifts below use the clamped scale and move the center by half the growth toward
            // the dragged side: once the window reaches 1.25 its bounds are 2.5 wide, and 2.5 /
            // 1.25 / 2 × 0.25 = 0.25, half the 0.5 growth, so the left edge stays put.
            newScale.y = Mathf.Clamp(initialScale.y * (1 + dragVector.y), minScale.y, maxScale.y);

            // There's a change on the X axis, we need to adjust the position
            if (sideMultipliers.x != 0)
            {
                // By default the size increases by half of the size of the object, we need to adjust the position
                newPos.x = initialPos.x + (sideMultipliers.x * windowSize.x / newScale.x / 2 * (newScale.x - initialScale.x));
            }

            // There's a change on the Y axis, we need to adjust the position
            if (sideMultipliers.y != 0)
            {
                // By default the size increases by half of the size of the object, we need to adjust the position
                newPos.y = initialPos.y + (sideMultipliers.y * windowSize.y / newScale.y / 2 * (newScale.y - initialScale.y));
            }

            // Set the new scale and position
            SetHeaderParentSize(newScale, newPos);
            // Header parts are rescaled after the window so they read its new scale.
            SetHeaderChildSize(windowEntity);
            // Runs last because the top borders follow the header's children, whose positions move
            // with the window.
            SetBorderTopPosition(windowEntity);
        }
    }

    public void SetHeaderParentSize(Vector3 newScale, Vector3 newPos)
    {
        // Acts on the windowEntity field set in Update, not on a parameter.
        Vector3 scale = windowEntity.transform.localScale;
        Vector3 pos = windowEntity.transform.position;

        // Lerp the scale and position to the new values
        scale = Vector3.Lerp(scale, newScale, Time.deltaTime * 100);
        // Lerp clamps t to 1: at 60 fps t ≈ 1.67 and the target is reached at once, while above
        // 100 fps t < 1 and the window eases toward it.
        pos = Vector3.Lerp(pos, newPos, Time.deltaTime * 100);

        windowEntity.transform.localScale = scale;
        windowEntity.transform.position = pos;
    }

    public void SetHeaderChildSize(WindowEntity windowEntity)
    {
        // Set the Y scale of the header child object
        float headerYScale = (!windowEntity.isPortfolio && !windowEntity.isActionWindow)
            ? 1 / windowEntity.transform.localScale.y
            : 3 / windowEntity.transform.localScale.y;
        // Dividing by the window's Y scale cancels the parent stretch, so the header keeps a fixed
        // height: at Y scale 2 it gets 0.5, and 2 × 0.5 = 1; portfolio and action windows use 3
        // instead of 1.
        windowEntity.headerEntity.transform.localScale = new Vector3(1, headerYScale, windowEntity.transform.localScale.z);

        // Set the X scale of each button in the header child object     
        float headerXScale = (!windowEntity.isPortfolio && !windowEntity.isActionWindow)
            ? 1 / windowEntity.transform.localScale.x
            : 3 / windowEntity.transform.localScale.x;
        foreach (Transform button in windowEntity.headerEntity.transform)
        {
            // Buttons take the inverse X scale so they keep their width as the window widens.
            button.transform.localScale = new Vector3(headerXScale, 1, windowEntity.transform.localScale.z);
        }

        // Set the scale of the panel loader object
        float xScale = 1f / windowEntity.transform.localScale.x;
        float yScale = 1f / windowEntity.transform.localScale.y;

        // With window scale 3 × 1.5, minScale is 0.5 and the loader gets about (0.0167, 0.0333),
        // which the window stretches back to 0.05 on both axes, so the spinner stays square and
        // follows the shorter side.
        float minScale = Mathf.Min(windowEntity.transform.localScale.x / 3f, windowEntity.transform.localScale.y / 3f);

        // Set the scale of the panel loader object
        windowEntity.webviewController.panelLoader.transform.GetChild(0).transform.localScale = new Vector3(
            xScale * 0.1f * minScale, yScale * 0.1f * minScale, windowEntity.transform.localScale.z
        );
    }

    public void ResizeContentResolution(WindowEntity windowEntity)
    {
        if (windowEntity != null)
        {
            Vector2Int resolution = new Vector2Int(1920, 1080); // default resolution

            // A non-empty array must hold at least two entries, read as width then height.
            if (windowEntity.windowSettings.contentResolution != null  && windowEntity.windowSettings.contentResolution.Length > 0)
            {
                resolution = new Vector2Int(windowEntity.windowSettings.contentResolution[0], windowEntity.windowSettings.contentResolution[1]);
            }

            // Set the size of the window
            Vector2Int windowSize = new Vector2Int(
                (int)(resolution.x * windowEntity.transform.localScale.x),
                (int)(resolution.y * windowEntity.transform.localScale.y)
            );

            windowSize = windowEntity.isPortfolio ? new Vector2Int(windowSize.x / 3, windowSize.y / 3) : windowSize;

            // Example: scale 0.5 gives 960 × 540, raised to 1280 × 720; scale 1.5 gives 2880 ×
            // 1620, kept; a portfolio at scale 3 gives 5760 / 3 = 1920 by 1080.
            Vector2Int finalResolution = new Vector2Int(
                Mathf.Clamp(windowSize[0], 1280, 3840),
                Mathf.Clamp(windowSize[1], 720, 3240)
            );

            // Set the resolution of the webview
            windowEntity.webviewController.webViewPrefab.WebView.Resize(finalResolution.x, finalResolution.y);
        }
    }

    public void SetBorderTopPosition(WindowEntity windowEntity)
    {
        // Set the position of the top border to the header object
        foreach (GameObject border in windowEntity.borders)
        {
            // Top borders go to the Y of the header's last child, so that child must stay last in
            // the hierarchy.
            if (border.name == "Top" || border.name == "TopLeft" || border.name == "TopRight")
            {
                border.transform.position = new Vector3(
                    border.transform.position.x,
                    windowEntity.headerEntity.transform.GetChild(windowEntity.headerEntity.transform.childCount - 1).position.y,
                    border.transform.position.z
                );
            }
        }

        windowEntity.headerCollider.transform.position = new Vector3(
            windowEntity.headerCollider.transform.position.x,
            windowEntity.headerEntity.title.transform.position.y,
            windowEntity.headerCollider.transform.position.z
        );
    }
}
#endregion

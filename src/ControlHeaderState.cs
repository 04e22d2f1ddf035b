/*
 * Tracks which control window the cursor is over and keeps its header buttons in the hovered,
 * selected or default look. Each frame Update raycasts from the cursor; when the hover moves to
 * another window, the one left behind goes back to selected if the trackpad or mouse rules hold it
 * as active, and to default otherwise. isFullScreen is read and cleared by the mouse window rules.
 */
using UnityEngine;

public class ControlHeaderState : MonoBehaviour
{
    private CameraController cameraController;
    private GameManager gameManager;

    private Ray ray;

    /// <summary>
    /// Bit mask from LayerMask.GetMask, so the raycast only sees colliders on the ControlWindow
    /// layer.
    /// </summary>
    private int controlBorderMask;

    public WindowEntity currentWindowEntity;
    public bool isFullScreen;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        controlBorderMask = LayerMask.GetMask("ControlWindow");
    }

    void Update()
    {
        ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, controlBorderMask))
        {
            ControlWindow controlWindow = hit.collider.GetComponent<ControlWindow>();

            if (controlWindow != null && currentWindowEntity != controlWindow.windowEntity)
            {
                if (currentWindowEntity != null)
                {
                    if (currentWindowEntity == gameManager.trackpadWindowRules.activeWindow || currentWindowEntity == gameManager.mouseWindowRules.activeWindow)
                    {
                        currentWindowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
                    }
                    else
                    {
                        currentWindowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
                    }
                }

                currentWindowEntity = controlWindow.windowEntity;
            }

            if (controlWindow != null)
            {
                // Skips re-applying the hover look when it is already set, so SetHoverButtons runs
                // once per entry rather than every frame.
                if (controlWindow.controlWindowUi.controlWindowState != ControlWindowState.Hovered)
                {
                    controlWindow.controlWindowUi.SetHoverButtons();
                }
            }
        }
        else
        {
            if (currentWindowEntity != null)
            {
                if (gameManager.activeWindow != null)
                {
                    // When either input mode still holds an active window, the last hovered window
                    // keeps the selected look and currentWindowEntity is not cleared, so this
                    // branch repeats each frame until that changes.
                    if (gameManager.trackpadWindowRules.activeWindow != null || gameManager.mouseWindowRules.activeWindow != null)
                    {
                        currentWindowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
                        return;
                    }
                }

                currentWindowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
                currentWindowEntity = null;
            }
        }
    }
}
